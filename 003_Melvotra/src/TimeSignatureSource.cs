/// <summary>
/// Four time signature sources with fixed values zero through three.
/// </summary>
public enum TimeSignatureSource
{
    TimingFile = 0,
    VisualNotes = 1,
    HiddenNotes = 2,
    Score = 3
}
