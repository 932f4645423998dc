/*
 * Drives a play/pause button with a progress bar for one streamed audio preview. The shared
 * PreviewPlayerBehaviour plays the URL and reports back through the IPreviewPlayerClient
 * callbacks. Those callbacks call SetState to swap icons and to reset or restore progress, and
 * while in Play, Update polls the native stream position each frame to fill the bar. A static mute
 * flag, persisted in PlayerPrefs, is shared by every button: pressing stop mutes, pressing play
 * unmutes, and a muted flag keeps SetAudioURL from auto-playing.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class AudioStreamButtonWithProgressBehaviour : MonoBehaviour, IPreviewPlayerClient
{
    #region Fields

    public AudioButtonState MyState = AudioButtonState.Pause;
    public string MyUrl = "";

    public GameObject PlayIcon;
    public GameObject PauseIcon;
    public GameObject LoadingIcon;

    public ProgressBarAbstract ProgressBar;

    private static bool? _productPageIsMuted;
    #endregion

    #region Properties
    /// <summary>
    /// Read lazily once from PlayerPrefs and cached in the static field; the setter writes and
    /// saves at once so the choice survives restarts.
    /// </summary>
    public static bool ProductPageIsMuted
    {
        get
        {
            if (!_productPageIsMuted.HasValue)
            {
                _productPageIsMuted = PlayerPrefs.GetInt("IsProductPageMuted", 0) == 1;//false by default
            }
            return _productPageIsMuted.Value;
        }
        set
        {
            _productPageIsMuted = value;
            PlayerPrefs.SetInt("IsProductPageMuted", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// SongDuration holds the native stream duration in milliseconds, and CurrentProgress holds
    /// position divided by that duration.
    /// </summary>
    private float SongDuration;
    private float CurrentProgress;

    #endregion

    #region Functions
    public void SetAudioURL(string url, bool playInstantly = false)
    {
        MyUrl = url;
        if (playInstantly)
        {
            if (!ProductPageIsMuted)
            {
                PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance.Play(MyUrl, this, null);
            }
            else
            {
                // Going through Loading zeroes the progress, so the Pause state that follows shows
                // a full bar (a CurrentProgress of 0 is drawn as 1) instead of the previous song's
                // progress.
                SetState(AudioButtonState.Loading);
                SetState(AudioButtonState.Pause);
            }
        }
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
    }

    public void OnClick()
    {
        // Stopping during Loading as well as during Play also mutes, so later auto-play requests
        // stay silent until the user presses play again.
        switch (MyState)
        {
            case AudioButtonState.Play:
                PreviewPlayerBehaviour.Stop();
                ProductPageIsMuted = true;
                break;
            case AudioButtonState.Loading:
                PreviewPlayerBehaviour.Stop();
                ProductPageIsMuted = true;
                break;
            case AudioButtonState.Pause:
                ProductPageIsMuted = false;
                PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance.Play(MyUrl, this, null);
                break;
        }
    }

    
    public void SetState(AudioButtonState state)
    {
		switch(state)
        {
            case AudioButtonState.Loading:
                PlayIcon.SetActive(false);
                PauseIcon.SetActive(false);
                LoadingIcon.SetActive(true);
                ProgressBar.gameObject.SetActive(true);
                ProgressBar.Value = 0;
                SongDuration = 0;
                CurrentProgress = 0;
                break;
            case AudioButtonState.Play:
                ProgressBar.gameObject.SetActive(true);
                ProgressBar.Value = CurrentProgress;
                PauseIcon.SetActive(true);
                PlayIcon.SetActive(false);
                LoadingIcon.SetActive(false);
                SongDuration = NativeWrapper.NativeAudioStreamGetDurationMs();
                break;
            case AudioButtonState.Pause:
                ProgressBar.gameObject.SetActive(true);
                // A zero progress, as after Loading or before any playback, shows a full bar
                // rather than an empty one.
                ProgressBar.Value = CurrentProgress == 0 ? 1 : CurrentProgress;
                PlayIcon.SetActive(true);
                PauseIcon.SetActive(false);
                LoadingIcon.SetActive(false);
                break;
        }
        MyState = state;
		BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
    }

    void IPreviewPlayerClient.StartedLoading()
    {
        SetState(AudioButtonState.Loading);
    }

    void IPreviewPlayerClient.LoadingSuccessful()
    {
        SongDuration = NativeWrapper.NativeAudioStreamGetDurationMs();
        CurrentProgress = 0;
    }

    void IPreviewPlayerClient.StartedPlaying()
    {
        SetState(AudioButtonState.Play);
    }

    void IPreviewPlayerClient.StoppedPlaying()
    {
        SetState(AudioButtonState.Pause);
    }


    /// <summary>
    /// Returns position over duration, e.g. 30000 ms into a 120000 ms stream gives 0.25; returns 0
    /// while the duration is unknown to avoid dividing by zero.
    /// </summary>
    private float GetAudioStreamProgress()
    {
        if (SongDuration == 0)
        {
            return 0;
        }
        return (NativeWrapper.NativeAudioStreamGetPositionMs() )/ SongDuration;
    }

    private void Update()
    {
        // Only Play polls the native position; Loading just keeps requesting renders, and Pause
        // requests none, leaving the bar where it stopped.
        if(MyState==AudioButtonState.Play)
        {
            CurrentProgress = GetAudioStreamProgress();
            ProgressBar.Value =CurrentProgress;

            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        }
        else if(MyState==AudioButtonState.Loading)
        {
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        }
    }

    #endregion
}
