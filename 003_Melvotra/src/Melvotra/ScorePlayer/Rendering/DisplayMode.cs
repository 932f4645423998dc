namespace Melvotra.ScorePlayer.Rendering
{
    public enum DisplayMode
    {
        /// <summary>
        /// Only NormalMode skips the capture; both BakedMode and EditMode create one.
        /// </summary>
        NormalMode,  // Normal - A capture is not made, loads original images
        BakedMode,   // Capture is made - Capture is created, loads capture images
        EditMode     // Capture is made - Capture is created, loads original images
    }
}
