/*
 * Runs the recording-settings popup. OnOpened restores the saved video choice and starts a
 * coroutine that waits for the microphone permission result, which OnMicrophoneInitCallback
 * delivers through AudioIsInitialized. The coroutine then restores three toggles from PlayerPrefs,
 * starts or restarts the camera stream and fits its preview into the popup. While the popup is
 * open, Update keeps the preview matched to the screen size, orientation and camera mirroring. The
 * mode selector calls TurnOnVideo and TurnOffVideo, and starting a recording puts the stream over
 * the scores before the popup closes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class RecordingSettingsBehaviour : MonoBehaviour
{
    public StudioPlayerBehaviour StudioPlayer;
    public RecordingManagerBehaviour RecordingManager;
    public GameObject Preloader;
    public WebCameraManagerBehaviour WebCamManager;
    public RawImage WebCamStreamScreenInSettings;
    public RectTransform WebCamStreamScreenInSettingsRect;
    public RectTransform WebCamStreamScreenInSettingsParentRect;
    public RectTransform PopupContainerRect;
    public RectTransform PopupScalerRect;
    public RawImage WebCamStreamScreenOnScores;
    public RectTransform WebCamStreamScreenOnScoresRect;
    public Toggle ShowVideoWhileRecordingToggle;
    public Toggle ShowScoresStreamOnVideoVideoWhileRecordingToggle;
    public Toggle InvertCameraStreamToggle;
    public RecordingSettingsModeSelectorBehaviour RecordingSettingsModeSelector;
    /// <summary>
    /// These static flags are shared with other components; ScrollModeCursorWebCamTrackerBehaviour
    /// reads ShowVideoWhileRecording every frame. They hold the last restored or toggled values.
    /// </summary>
    public static bool VideoRecordingOn = true;
    public static bool ShowVideoWhileRecording = true;
    public static bool ShowScoresStreamOnVideoWhileRecording = true;
    public static bool InvertCameraStream = false;

    /// <summary>
    /// Both fields are three-state: 0 means pending, 1 ready and -1 failed. VideoIsInitialized
    /// copies WebCamManager.IsInitialized once the camera coroutine finishes, and Update checks
    /// mirroring only when it is 1.
    /// </summary>
    public int VideoIsInitialized = 0;
    public int AudioIsInitialized = 0;

    /// <summary>
    /// Gates Update. OnOpened sets it and OnClosed clears it.
    /// </summary>
    private bool IsOpened = false;

    void Start()
    {

    }

    IEnumerator OnOpenedCoroutine()
    {
        // The preloader stays up until the camera either succeeds or fails; both of those paths
        // hide it again below.
        Preloader.SetActive(true);

        // The placeholders are set instantly, with no tween, to match the restored mode: fully
        // opaque and active when video is off, transparent and inactive when it is on.
        foreach (RawImage item in NoVideoImages) {
            item.color = new Color(1, 1, 1, VideoRecordingOn ? 0 : 1);
            item.gameObject.SetActive(!VideoRecordingOn);
        }

        // Reset before the request so the loop below waits for a fresh callback rather than
        // reusing an earlier result.
        AudioIsInitialized = 0;
        NativeWrapper.NativeAudioRecordingRequestPermission();
        
        // Polls once per frame with no timeout, so the coroutine keeps waiting until
        // OnMicrophoneInitCallback runs.
        while(AudioIsInitialized == 0)
            yield return null;
        // When the microphone is denied, the coroutine closes this popup and opens the
        // microphone-permission popup, and the camera is never started.
        if(AudioIsInitialized == -1)
        {
            AudioIsInitialized = 0;
            RedirectToMicrophoneAccessPopUp();
            yield break;
        }

        // Cleared so the preview does not show a stale frame while the camera starts.
        WebCamStreamScreenInSettings.texture = null;

        // The prefs are stored as 1 or 0; by default the stream and the scores overlay are on and
        // inversion is off. SetIsOnWithoutNotify stops the toggle handlers from firing and writing
        // the prefs back during the restore.
        ShowVideoWhileRecordingToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("ShowCameraStreamWhileRecording", 1) == 1);
        ShowVideoWhileRecording = ShowVideoWhileRecordingToggle.isOn;

        ShowScoresStreamOnVideoVideoWhileRecordingToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("ShowScoresOnCameraStreamWhileRecording", 1) == 1);
        ShowScoresStreamOnVideoWhileRecording = ShowScoresStreamOnVideoVideoWhileRecordingToggle.isOn;
        
        InvertCameraStreamToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("InvertCameraStream", 0) == 1);
        InvertCameraStream = InvertCameraStreamToggle.isOn;

        // An IsInitialized value of 0 or -1 triggers a full initialization; otherwise only the
        // stream is restarted, because ClosePopUp stopped it.
        if(WebCamManager.IsInitialized < 1)
        {
            yield return StartCoroutine(WebCamManager.InitializeCoroutine());
        }
        else
        {
            yield return StartCoroutine(WebCamManager.RestartCameraStreamCoroutine());
        }

        VideoIsInitialized = WebCamManager.IsInitialized;

        // When the camera fails, the selector switches to no-video mode. Its TurnOffVideo does
        // nothing if VideoRecordingOn is already false.
        if(VideoIsInitialized == -1)
        {
            RecordingSettingsModeSelector.TurnOffVideo();
            Preloader.SetActive(false);
            yield break;
        }
        
        SetupWebCamScreenInSettings();

        Preloader.SetActive(false);
    }

    /// <summary>
    /// Stops the camera stream, unlike OnStartRecordingClick, which closes the popup but leaves the
    /// stream running for the recording.
    /// </summary>
    public void ClosePopUp()
    {
        WebCamManager.StopCameraStream();
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }

    /// <summary>
    /// Gives the preview the stream's pixel size, then scales it uniformly into the parent. A
    /// portrait stream, or any stream in phone mode, is fitted to the parent's height; otherwise it
    /// is fitted to the width. For example, a 1280x720 stream in a parent 1000 wide gets a scale of
    /// 1000/1280 = 0.78125. ScalePopUpComponents runs first so the parent's height is current.
    /// </summary>
    void SetupWebCamScreenInSettings()
    {
        WebCamStreamScreenInSettings.texture = WebCamManager.ResultingStream;
        WebCamStreamScreenInSettingsRect.sizeDelta = new Vector2(WebCamManager.ResultingStream.width, WebCamManager.ResultingStream.height); ;
        ScalePopUpComponents();

        if (WebCamStreamScreenInSettingsRect.sizeDelta.x < WebCamStreamScreenInSettingsRect.sizeDelta.y ||  SETTINGS.PhoneMode)
            WebCamStreamScreenInSettingsRect.localScale = Vector3.one * WebCamStreamScreenInSettingsParentRect.sizeDelta.y / WebCamStreamScreenInSettingsRect.sizeDelta.y;
        else
            WebCamStreamScreenInSettingsRect.localScale = Vector3.one * WebCamStreamScreenInSettingsParentRect.sizeDelta.x / WebCamStreamScreenInSettingsRect.sizeDelta.x;
    }

    public void OnOpened()
    {
        IsOpened = true;
        ScalePopUpComponents();
        var video = PlayerPrefs.GetInt("LastRecordingWithVideo", 1) == 1;
        RecordingSettingsModeSelector.Init(video);
        VideoRecordingOn = video;

        adjustedScreenSize = new Vector2(Screen.width, Screen.height);
        adjustedOrientation = Screen.orientation;

        StartCoroutine(OnOpenedCoroutine());
    }

    /// <summary>
    /// Applies only outside phone mode. Landscape screens get a shorter preview (586) and container
    /// (1354) than portrait screens (900 and 1656), and the scaler is kept 30 taller than the
    /// container.
    /// </summary>
    void ScalePopUpComponents()
    {
        if (!SETTINGS.PhoneMode)
        {
            WebCamStreamScreenInSettingsParentRect.sizeDelta = new Vector2(WebCamStreamScreenInSettingsParentRect.sizeDelta.x, Screen.width > Screen.height ? 586 : 900);
            PopupContainerRect.sizeDelta = new Vector2(PopupContainerRect.sizeDelta.x, Screen.width > Screen.height ? 1354 : 1656);
            PopupScalerRect.sizeDelta = new Vector2(PopupScalerRect.sizeDelta.x, PopupContainerRect.sizeDelta.y + 30);
        }
    }

    
    public void OnClosed()
    {
        IsOpened = false;
    }

    void Update()
    {
        if(IsOpened)
        {
            // Mirroring is compared only while the camera texture exists and is playing.
            if (VideoIsInitialized == 1)
            {
                if(!(WebCamManager.MyWebCamTexture == null) && WebCamManager.MyWebCamTexture.isPlaying)
                    if(WebCamManager.VerticallyMirrored != WebCamManager.GetVideoVerticallyMirrored())
                    {
                        WebCamManager.UpdateVerticalMirroring();
                    }
            }    

            // The stored size is compared after rounding. On any change the camera data is
            // recalibrated and the preview is refitted, which refreshes the stored values.
            if(Screen.width != Mathf.RoundToInt(adjustedScreenSize.x) || Screen.height != Mathf.RoundToInt(adjustedScreenSize.y) || Screen.orientation != adjustedOrientation)
            {
                adjustedScreenSize = new Vector2(Screen.width, Screen.height);
                adjustedOrientation = Screen.orientation;
                WebCamManager.RecalibrateVideoData();
                SetupWebCamScreenInSettings();
            }
        }
    }

    /// <summary>
    /// Each toggle handler saves its value immediately, so the next OnOpened restores it.
    /// </summary>
    public void OnShowVideoToggle()
    {
        ShowVideoWhileRecording = ShowVideoWhileRecordingToggle.isOn;
        PlayerPrefs.SetInt("ShowCameraStreamWhileRecording", ShowVideoWhileRecording ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void OnShowScoresStreamToggle()
    {
        ShowScoresStreamOnVideoWhileRecording = ShowScoresStreamOnVideoVideoWhileRecordingToggle.isOn;
        PlayerPrefs.SetInt("ShowScoresOnCameraStreamWhileRecording", ShowScoresStreamOnVideoWhileRecording ? 1 : 0);
        PlayerPrefs.Save();
        // Also pushes the new visibility to the camera manager so it takes effect right away.
        WebCamManager.SetScoresStreamVisibility(ShowScoresStreamOnVideoWhileRecording);
    }

    public void OnInvertCameraStreamToggle()
    {
        InvertCameraStream = InvertCameraStreamToggle.isOn;
        PlayerPrefs.SetInt("InvertCameraStream", InvertCameraStream ? 1 : 0);
        PlayerPrefs.Save();
        // Inversion changes the stream's scale, so the camera manager recomputes it.
        WebCamManager.UpdateWebCamScreenScale();
    }

    public void OnSwitchCameraClick()
    {
        WebCamManager.OnChangeCameraClick();
    }

    /// <summary>
    /// Turns the native callback result into the value that OnOpenedCoroutine polls.
    /// </summary>
    public void OnMicrophoneInitCallback(bool success)
    {
        AudioIsInitialized = success ? 1 : -1;
    }

    public void OnStartRecordingClick()
    {
        RecordingManager.OnRecordButtonClick();

        // The overlay is shown only when video is on and showing the stream is enabled.
        if(VideoRecordingOn && ShowVideoWhileRecording)
        {
            WebCamStreamScreenOnScores.gameObject.SetActive(true);
            WebCamStreamScreenOnScores.texture = WebCamManager.ResultingStream;
            WebCamStreamScreenOnScores.SetNativeSize();

            // Fits the stream's native size into a box a quarter of CAMERA_SCREEN_WIDTH wide,
            // whose height follows the screen's height-to-width ratio. For example, with a box 400
            // wide on a 1080x1920 screen and a 1280x720 stream: widthScale = 400/1280 = 0.3125,
            // heightScale = 400/1080*1920/720 ≈ 0.988, so the smaller value, 0.3125, is used.
            var widthScale = SETTINGS.CAMERA_SCREEN_WIDTH/4F / WebCamStreamScreenOnScoresRect.sizeDelta.x;
            var heightScale = SETTINGS.CAMERA_SCREEN_WIDTH/4f / Screen.width * Screen.height / WebCamStreamScreenOnScoresRect.sizeDelta.y;
            var scale =  widthScale < heightScale ?  widthScale : heightScale;

            WebCamStreamScreenOnScoresRect.localScale = Vector3.one * scale;
        }

        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }

    /// <summary>
    /// Closes this popup, which stops the camera, logs a permission event typed "Camera", and opens
    /// the default studio popup linked to the camera settings.
    /// </summary>
    public void RedirectToCameraAccessPopUp()
    {
        ClosePopUp();
        

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PermissionRequired, new Dictionary<string, string>{{"Type", "Camera"}});

        BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
        BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>().FillDataWithUrl(VOCABULARY.CameraAccessRequired.Get(), VOCABULARY.AllowCameraInSettings.Get(), VOCABULARY.Settings.Get(), DefaultStudioPopupBehaviour.Settings_Camera, false);
    }

    /// <summary>
    /// Does the same as the camera version, but for the microphone.
    /// </summary>
    public void RedirectToMicrophoneAccessPopUp()
    {
        ClosePopUp();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PermissionRequired, new Dictionary<string, string>{{"Type", "Microphone"}});

        BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
        BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>().FillDataWithUrl(VOCABULARY.MicorphoneAccessRequired.Get(), VOCABULARY.AllowMicrophoneInSettings.Get(), VOCABULARY.Settings.Get(), DefaultStudioPopupBehaviour.Settings_Microphone, false);
    }

    /// <summary>
    /// Returns false when the camera is not initialized; the selector then opens the camera-access
    /// popup. Otherwise it fades the placeholders out over 0.25s and deactivates them after that
    /// same delay.
    /// </summary>
    public bool TurnOnVideo()
    {
        if(WebCamManager.IsInitialized < 1)        
            return false;
        
        VideoRecordingOn = true;

        foreach (RawImage NoVideoImage in NoVideoImages)
        {
            NoVideoImage.DOColor(new Color(1, 1, 1, 0), 0.25f);
        }
        
        PlayerPrefs.SetInt("LastRecordingWithVideo", 1);
        PlayerPrefs.Save();

        StartCoroutine(EnableNoVideoImagesCoroutine(false, 0.25f));

        return true;
    }
    /// <summary>
    /// Always returns true. Each placeholder is activated at alpha 0 and faded in, and the choice
    /// is saved for the next OnOpened.
    /// </summary>
    public bool TurnOffVideo()
    {
        foreach (RawImage NoVideoImage in NoVideoImages)
        {
            NoVideoImage.color = new Color(1,1,1,0);
            NoVideoImage.gameObject.SetActive(true);
            NoVideoImage.DOColor(new Color(1, 1, 1, 1), 0.25f);
        }

        PlayerPrefs.SetInt("LastRecordingWithVideo", 0);
        PlayerPrefs.Save();

        VideoRecordingOn = false;

        return true;
    }

    /// <summary>
    /// The deactivation waits for the fade so the placeholders stay visible until it ends.
    /// </summary>
    IEnumerator EnableNoVideoImagesCoroutine(bool enabled, float time)
    {
        yield return new WaitForSeconds(time);

        foreach (RawImage NoVideoImage in NoVideoImages)
        {
            NoVideoImage.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Placeholder images shown when video is off.
    /// </summary>
    public RawImage[] NoVideoImages;

    /// <summary>
    /// The screen size and orientation the preview was last fitted to.
    /// </summary>
    Vector2 adjustedScreenSize;
    ScreenOrientation adjustedOrientation;
}
