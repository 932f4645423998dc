/// <summary>
/// Four parameterless callbacks for when loading starts, loading succeeds, and playback starts and
/// stops; none reports a failure.
/// </summary>
public interface IPreviewPlayerClient
{
    void StartedLoading();
    void LoadingSuccessful();
    void StartedPlaying();
    void StoppedPlaying();
}
