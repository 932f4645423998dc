/*
 * Previews a just-finished recording before it is saved or discarded. OnOpened restores saved
 * volumes and latency into the native audio preview, formats the duration and sizes the layout.
 * With video recording on, it also loads the webcam clip into a render texture. The play button
 * drives native audio and video together. The position slider seeks audio at once and video on
 * release, and the video's seek-completed event resumes playback. IsPlayingAudio,
 * StartAudioOnPosSliderPointerUp and willSaveOnClose carry state between these handlers.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using Melvotra.Studio.StudioPanels;
using Melvotra.Framework;
using Object = UnityEngine.Object;
public class RecordFinishPopupBehaviour : MonoBehaviour
{
    public InputField Name;
    public Text NamePlaceholder;
    public Button SaveButton;
    public Slider TrackPosition;
    public Slider BackVolume;
    public Slider RecVolume;
    public InputField LatencyIF;
    public Text CurrentAudioPos;
    public Text TotalAudioPos;
    private bool IsPlayingAudio;
    public int CurrentLatency;
    int MaxLatencyValue = 5000;
    public Image PlayButtonImage;
    public Sprite PlayTexture;
    public Sprite VideoPlayTexture;
    public Sprite PauseTexture;
    private float CurrentRecordingDurationMs;
    private TimeSpan RecordingDuration;
    private bool willSaveOnClose;
    private bool StartAudioOnPosSliderPointerUp;

    float SmallHeight = 1214;
    float BigHeight = 1707;
    float VideoPlayerHeight = 382;

    public RectTransform TopPart;
    
    public RectTransform Background;
    public RectTransform Scaler;

    public Canvas ShareVideoCanvas;
    public VideoPlayer MyVideoPlayer;
    public RawImage MyVideoPlayerScreen;
    public GameObject VideoPreloader;
    public GameObject CloseConfirmation;

    public GameObject PlayButtonBigTouchZone;

    void Start()
    {

    }

    void OnOpened()
    {
        // Phone layouts overwrite both height fields for the rest of this instance's life.
        if (SETTINGS.PhoneMode)
        {
            BigHeight = 683;
            SmallHeight = 484;
        }
        IsPlayingAudio = false;
        PlayButtonImage.sprite = RecordingSettingsBehaviour.VideoRecordingOn ? VideoPlayTexture : PlayTexture;
        PlayButtonImage.color = new Color(1, 1, 1, 1);

        CloseConfirmation.SetActive(false);
        willSaveOnClose = false;
        Name.text = "";
        if(MyPlatform.PC||MyPlatform.MAC||MyPlatform.EDITOR)
            Name.caretWidth = 4;
        TrackPosition.value = 0;
        BackVolume.value = PlayerPrefs.GetFloat("BackTrackVolume", 0.5f);
        RecVolume.maxValue = 2;
        RecVolume.value = PlayerPrefs.GetFloat("RecordingTrackVolume", 1f);
        // Calling the change handlers pushes the restored slider values into the native mixer and
        // writes them back to PlayerPrefs.
        OnBackTrackVolumeChanged();
        OnRecordingVolumeChanged();
        CurrentLatency = PlayerPrefs.GetInt("BluetoothAudioLatency", 0);
        UpdateLatency();
        CurrentRecordingDurationMs = NativeWrapper.NativeAudioRecordingGetRecordingDurationMs();
        // TimeSpan.FromMilliseconds rejects NaN, so NaN and negative durations become 0 first.
        CurrentRecordingDurationMs = float.IsNaN(CurrentRecordingDurationMs) ? 0 : Math.Max(0, CurrentRecordingDurationMs);
        RecordingDuration = TimeSpan.FromMilliseconds(CurrentRecordingDurationMs);
        // For example, 75000 ms shows as "01:15".
        TotalAudioPos.text = RecordingDuration.ToString(@"mm\:ss");
        UpdatePositionText();
        // The taller background is used when audio accompaniment is selected.
        Background.sizeDelta = new Vector2(Background.sizeDelta.x, Melvotra.Framework.SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.AudioAccompanimentSelected ? BigHeight : SmallHeight);

        if (!SETTINGS.PhoneMode)
        {
            if (RecordingSettingsBehaviour.VideoRecordingOn)
            {
                MyVideoPlayer.gameObject.SetActive(true);
                TopPart.sizeDelta = new Vector2(TopPart.sizeDelta.x, 1072f);

            }

            else
            {
                MyVideoPlayer.gameObject.SetActive(false);

                TopPart.sizeDelta = new Vector2(TopPart.sizeDelta.x, 600f);

                // The top part shrinks from 1072 to 600, which is 472 less, so the background
                // shrinks by the same amount; 1707 becomes 1235.
                Background.sizeDelta = new Vector2(Background.sizeDelta.x,Background.sizeDelta.y - 472f);
            }
        }

        if (PlayButtonBigTouchZone != null)
        {
            PlayButtonBigTouchZone.SetActive(RecordingSettingsBehaviour.VideoRecordingOn);
        }

        // The scaler is kept 40 units taller than the background, after every height change above.
        Scaler.sizeDelta = new Vector2(Scaler.sizeDelta.x, Background.sizeDelta.y + 40f);

        // On phones the player's visibility is set only here, because the block above is skipped.
        if (RecordingSettingsBehaviour.VideoRecordingOn)
        {
            MyVideoPlayer.gameObject.SetActive(true);
            StartCoroutine(InitVideoCoroutine());
        }
        else
        {
            MyVideoPlayer.gameObject.SetActive(false);
            VideoPreloader.SetActive(false);
            PlayButtonImage.enabled = true;
        }
       
    }

    /// <summary>
    /// Hides the play button behind a preloader until the webcam manager finishes recording and
    /// processing. It then waits one frame per check before reading the last video path.
    /// </summary>
    IEnumerator InitVideoCoroutine()
    {
        if(BasicObjects.Instance.WebCamManager ==null)
            yield break;

      
        VideoPreloader.SetActive(true);
        PlayButtonImage.enabled = false;
        while (BasicObjects.Instance.WebCamManager.IsRecording || BasicObjects.Instance.WebCamManager.IsProcessing) yield return null;
Debug.Log("BasicObjects.Instance.WebCamManager.LastVideoPath = " 
          + BasicObjects.Instance.WebCamManager.LastVideoPath);
        // If the path is empty, the player is left unset, but the preloader and play button are
        // still restored below.
        if (BasicObjects.Instance.WebCamManager.LastVideoPath !="")
        {
            // The render texture and the aspect fitter both take the clip's resolution, so the
            // preview keeps its proportions.
            MyVideoPlayerScreen.texture = new RenderTexture(
                Mathf.RoundToInt(BasicObjects.Instance.WebCamManager.LastVideoResolution.x),
                Mathf.RoundToInt(BasicObjects.Instance.WebCamManager.LastVideoResolution.y), 30);
            MyVideoPlayerScreen.GetComponent<AspectRatioFitter>().aspectRatio =
                BasicObjects.Instance.WebCamManager.LastVideoResolution.x /
                BasicObjects.Instance.WebCamManager.LastVideoResolution.y;
            MyVideoPlayer.targetTexture = MyVideoPlayerScreen.texture as RenderTexture;
            // This handler later hides the preloader and resumes playback after a slider seek.
            MyVideoPlayer.seekCompleted += VideoSeekCompleted;
            MyVideoPlayer.url =  BasicObjects.Instance.WebCamManager.LastVideoPath;
            // Play followed at once by Pause leaves the clip loaded and held, ready for the play
            // button.
            MyVideoPlayer.Play();
            MyVideoPlayer.Pause();
        }

        VideoPreloader.SetActive(false);
            PlayButtonImage.enabled = true;


    }

    /// <summary>
    /// The argument is a 0–1 fraction of the total: 0.25 of 80000 ms is 20000 ms, shown as "00:20".
    /// </summary>
    private void UpdatePositionText(float posInPercent = 0)
    {
        TimeSpan currentRecording = TimeSpan.FromMilliseconds(posInPercent * CurrentRecordingDurationMs);
        CurrentAudioPos.text = currentRecording.ToString(@"mm\:ss");
    }

    /// <summary>
    /// Toggles native audio preview and video playback together. Other handlers call it to pause or
    /// resume, so IsPlayingAudio must stay in step with the native state.
    /// </summary>
    public void OnPlayRecordingButtonClick()
    {
        if(!IsPlayingAudio)
        {
            IsPlayingAudio = true;
            NativeWrapper.NativeAudioRecordingPreviewStart();
            if (RecordingSettingsBehaviour.VideoRecordingOn)
            {
                MyVideoPlayer.Play();
            }
            PlayButtonImage.sprite = PauseTexture;
            if (RecordingSettingsBehaviour.VideoRecordingOn)
            {
                // While video plays, the button icon is made transparent so it does not cover the
                // picture; pausing restores full alpha.
                PlayButtonImage.color = new Color(1, 1, 1, 0);
            }

        }
        else
        {
            IsPlayingAudio = false;
            NativeWrapper.NativeAudioRecordingPreviewStop();
            if (RecordingSettingsBehaviour.VideoRecordingOn)
            {
                MyVideoPlayer.Pause();
            }
            PlayButtonImage.sprite = RecordingSettingsBehaviour.VideoRecordingOn ? VideoPlayTexture : PlayTexture;
            if (RecordingSettingsBehaviour.VideoRecordingOn)
            {
                PlayButtonImage.color = new Color(1, 1, 1, 1);
            }
        }
    }
    public void OnBackTrackVolumeChanged()
    {
        NativeWrapper.NativeAudioRecordingSetBackingTrackVolume(BackVolume.value);
        PlayerPrefs.SetFloat("BackTrackVolume", BackVolume.value);
        PlayerPrefs.Save();
    }
    public void OnRecordingVolumeChanged()
    {
        // The slider's gain is squared before it reaches native audio: a maximum of 2 gives 4, and
        // 1.5 gives 2.25. The raw slider value is what gets saved, so reopening restores the same
        // slider position.
        float volume_square = RecVolume.value * RecVolume.value;
        NativeWrapper.NativeAudioRecordingSetMicrophoneTrackVolume(volume_square);
        PlayerPrefs.SetFloat("RecordingTrackVolume", RecVolume.value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Pauses playback while the user drags and sets a flag so playback can resume later.
    /// VideoSeekCompleted is the only place that reads the flag.
    /// </summary>
    public void OnPositionSliderPointerDown()
    {
        if (RecordingSettingsBehaviour.VideoRecordingOn)
        {
            VideoPreloader.SetActive(true);
            PlayButtonImage.enabled = false;
        }
        if (IsPlayingAudio)
        {
            StartAudioOnPosSliderPointerUp = true;
            OnPlayRecordingButtonClick();
        }
    }

    public void OnPositionSliderPointerUp()
    {
        if (RecordingSettingsBehaviour.VideoRecordingOn)
        {
            // The fraction is scaled by the clip length. The seek ends in VideoSeekCompleted,
            // which clears the preloader shown on pointer down.
            MyVideoPlayer.time = TrackPosition.value * (float)MyVideoPlayer.length;
        }
    }

    public void OnPositionSliderValueChanged()
    {
        // Audio follows every slider change. Update and OnRecordingPlaybackFinished use
        // SetValueWithoutNotify, so their own updates do not seek the audio again.
        NativeWrapper.NativeAudioRecordingSetPreviewPosition(TrackPosition.value);
        UpdatePositionText(TrackPosition.value);
    }

    void VideoSeekCompleted(VideoPlayer source)
    {
        VideoPreloader.SetActive(false);
        PlayButtonImage.enabled = true;
        if (StartAudioOnPosSliderPointerUp)
        {
            StartAudioOnPosSliderPointerUp = false;
            OnPlayRecordingButtonClick();
        }
    }
    
    public void OnRecordingPlaybackFinished()
    {
        IsPlayingAudio = false;
        PlayButtonImage.sprite =RecordingSettingsBehaviour.VideoRecordingOn ? VideoPlayTexture : PlayTexture;
        PlayButtonImage.color = new Color(1, 1, 1, 1);
        // The slider goes back to 0 without notifying, so the native preview position is not
        // moved.
        TrackPosition.SetValueWithoutNotify(0f);
        UpdatePositionText(TrackPosition.value);
    }
    public void OnLatencyPlusClick()
    {
        CurrentLatency += 10;
        // Each press adds 10 ms, capped at 5000.
        CurrentLatency = CurrentLatency > MaxLatencyValue ? MaxLatencyValue : CurrentLatency;
        UpdateLatency();
    }
    public void OnLatencyMinusClick()
    {
        CurrentLatency -= 10;
        // The lower bound is -MaxLatencyValue/10, which is -500 under integer division.
        CurrentLatency = CurrentLatency < -MaxLatencyValue / 10 ? -MaxLatencyValue / 10 : CurrentLatency;
        UpdateLatency();
    }
    /// <summary>
    /// An empty or unparsable entry becomes 0. Other values are clamped to [-500, 5000], so "7000"
    /// becomes 5000 and "-900" becomes -500.
    /// </summary>
    public void OnLatencyInputFieldEndEdit()
    {
        int val;
        if (LatencyIF.text == "")
            CurrentLatency = 0;
        else if (int.TryParse(LatencyIF.text, out val))
            CurrentLatency = Mathf.Min(MaxLatencyValue, Mathf.Max(-MaxLatencyValue / 10, val));
        else
            CurrentLatency = 0;
        UpdateLatency();
    }
    private void UpdateLatency()
    {
        // Rewrites the field with the clamped value in invariant format and sends it to native
        // audio. Every latency change ends here.
        LatencyIF.text = CurrentLatency.ToString(CultureInfo.InvariantCulture);
        NativeWrapper.NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(CurrentLatency);
    }

    public void OnCrossClick()
    {
        CloseConfirmation.SetActive(true);
    }

    public void OnCloseConfirmationClose()
    {
        ClosePopUp();
    }

    public void OnCloseConfirmationBack()
    {
        CloseConfirmation.SetActive(false);
    }

    /// <summary>
    /// Stops the preview through the recording manager. Unless a save is pending, it also unloads
    /// the native recording. With video on, it stops and clears the player, deletes the clip and
    /// logs a not-saved event, then closes this popup's canvas.
    /// </summary>
    private void ClosePopUp()
    {
        FindObjectOfType<RecordingManagerBehaviour>().OnPreviewPopUpStopButtonClick();

        if (!willSaveOnClose)
        {
            NativeWrapper.NativeAudioRecordingUnload();
            if (RecordingSettingsBehaviour.VideoRecordingOn)
            {
                MyVideoPlayer.Stop();
                MyVideoPlayer.clip = null;
                Resources.UnloadUnusedAssets();
                BasicObjects.Instance.WebCamManager.DeleteCurrentVideo();
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.VideoRecordingNotSaved,
                    new System.Collections.Generic.Dictionary<string, string>()
                    {
                        {"ScoreId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentScoreId.ToString()},
                        {"SongId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString()},
                        {"Reason", $"Closed Preview Pop Up"}
                    });
            }
        }

        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }

    public void OnSaveButtonClick()
    {
        FindObjectOfType<RecordingManagerBehaviour>().OnPreviewPopUpSaveButonClick(RecordingDuration.ToString(@"mm\:ss"));
        // The flag must be set before ClosePopUp, or the recording would be unloaded and the video
        // deleted before the save can use them.
        willSaveOnClose = true;
        ClosePopUp();
        
        if (RecordingSettingsBehaviour.VideoRecordingOn)
        {
            // With video on, the share popup opens after this one closes and starts its webcam
            // preloader.
            BasicObjects.Instance.PopupInitializer.OpenPopup(ShareVideoCanvas);
            ShareVideoCanvas.GetComponent<ShareVideoStudioPanelBehaviour>().InitWebCamManagerPreloader();
        }

    }

    void Update()
    {
        if (IsPlayingAudio)
        {
            // While playing, it keeps rendering and pulls the native preview position into the
            // slider and time text each frame.
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
            TrackPosition.SetValueWithoutNotify(NativeWrapper.NativeAudioRecordingGetPreviewPosition());
            UpdatePositionText(TrackPosition.value);
        }

        if (Name.isFocused)
        {
            // The 0.5 alpha threshold means the placeholder colour is reassigned only when its
            // visibility flips, not every frame.
            if(NamePlaceholder.color.a>0.5f)
                NamePlaceholder.color = new Color(NamePlaceholder.color.r, NamePlaceholder.color.g, NamePlaceholder.color.b, 0f);
        }
        else 
        {
            if (NamePlaceholder.color.a < 0.5f)
                NamePlaceholder.color = new Color(NamePlaceholder.color.r, NamePlaceholder.color.g, NamePlaceholder.color.b, 1f);
        }

        if (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return))
        {
            // Enter or Return sends a submit event to the save button, so it takes the same path
            // as a click.
            ExecuteEvents.Execute(SaveButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus or pausing the app stops playback through the toggle, so the flag and
        // button state stay consistent.
        if (!hasFocus && IsPlayingAudio)
        {
            OnPlayRecordingButtonClick();
        }
    }
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && IsPlayingAudio)
        {
            OnPlayRecordingButtonClick();
        }
    }

}
