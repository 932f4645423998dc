/// <summary>
/// Plain data holder for an accompaniment set: an id, a name, and an array of audio clip ids for
/// tempos.
/// </summary>
public class AccompanimentSet
{
    public string Name;
    public int Id;
    public int[] AudioClipsForTemposIds;

    public AccompanimentSet(int id, string name, int[] audioClipsForTempos)
    {
        Id = id;
        Name = name;
        AudioClipsForTemposIds = audioClipsForTempos;
    }
}
