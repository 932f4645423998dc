using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One local recording of a score, in the studio's list or in My Scores' recordings panel: play
/// and stop through the preview player, share (studio only) and delete.
/// </summary>
public class RecordingBehaviour : MonoBehaviour, IPreviewPlayerClient
{
    /// <summary>
    /// Names for the playing states of a recording line.
    /// </summary>
    public static class PlayingState
    {
        public const global::PlayingState Play = global::PlayingState.Playing;
    }

    public RecordingData MyRecordingData;
    public global::PlayingState MyPlayingState = global::PlayingState.NotPlaying;

    public Text Name;
    public RawImage PlayButton;
    public Texture PlayButtonTexture;
    public Texture PauseButtonTexture;
    public GameObject LoadingIndicator;
    public GameObject ShareButton;

    /// <summary>
    /// Exactly one of these is set: the panel in My Scores, the initializer in the studio.
    /// </summary>
    private RecordingsPanelBehaviour RecordingPanel;
    private StudioInitializerBehaviour StudioInitializer;
    private int SongId;

    public void Set(RecordingData recordingData, int songId, bool canShare, RecordingsPanelBehaviour recordingPanel, StudioInitializerBehaviour studioInitializer)
    {
        MyRecordingData = recordingData;
        SongId = songId;
        RecordingPanel = recordingPanel;
        StudioInitializer = studioInitializer;

        // Underscores in stored names are shown as spaces.
        Name.text = MyRecordingData.Name.Replace("_", " ");
        ShareButton.SetActive(canShare && StudioInitializer != null);
        StoppedPlaying();
    }

    /// <summary>
    /// A second click stops the recording. The local file is played when it exists, otherwise its
    /// uploaded copy.
    /// </summary>
    public void OnPlayClick()
    {
        if (MyPlayingState != global::PlayingState.NotPlaying)
        {
            PreviewPlayerBehaviour.Stop();
            return;
        }

        PreviewPlayerBehaviour.Stop();
        string localPath = MyRecordingData.GetAbsoluteLocalAddress();
        string url = File.Exists(localPath) || string.IsNullOrEmpty(MyRecordingData.ServerURL) ? localPath : MyRecordingData.ServerURL;
        PreviewPlayerBehaviour.Instance.Play(url, this, null);
    }

    public void OnShareClick()
    {
        PreviewPlayerBehaviour.Stop();
        StudioInitializer.OnShareLocalRecording(this);
    }

    public void OnDeleteClick()
    {
        if (MyPlayingState != global::PlayingState.NotPlaying)
            PreviewPlayerBehaviour.Stop();

        if (RecordingPanel != null)
            BasicObjects.Instance.ScreenManager.Scores.PrepareForRecordingDeletion(SongId, MyRecordingData.Id);
        else
            StudioInitializer.OnDeleteLocalRecording(this);
    }

    public void StartedLoading()
    {
        MyPlayingState = global::PlayingState.Loading;
        LoadingIndicator.SetActive(true);
    }

    public void LoadingSuccessful()
    {
        LoadingIndicator.SetActive(false);
    }

    public void StartedPlaying()
    {
        MyPlayingState = global::PlayingState.Playing;
        LoadingIndicator.SetActive(false);
        PlayButton.texture = PauseButtonTexture;
    }

    public void StoppedPlaying()
    {
        MyPlayingState = global::PlayingState.NotPlaying;
        LoadingIndicator.SetActive(false);
        PlayButton.texture = PlayButtonTexture;
    }

    void Update()
    {
        // Keeps frames coming while the loading indicator animates.
        if (MyPlayingState == global::PlayingState.Loading)
            BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
    }
}
