/// <summary>
/// Playback status; Loading is distinct from both Playing and NotPlaying.
/// </summary>
public enum PlayingState
{
    Playing, 
    NotPlaying, 
    Loading
}
