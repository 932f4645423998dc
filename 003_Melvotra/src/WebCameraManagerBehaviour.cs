/*
 * Shows the front camera on a UI canvas, composites it with a live render of the score view,
 * records that composite to a video-only MP4, and later transcodes it into a final MP4 with mixed
 * audio. Start stores the initial state. InitializeCoroutine then gets permission, builds the
 * scores render texture, picks a device and calls CalculateCameraStreamData to size the canvas,
 * logo, scores inset and the ResultingStream recording target. StartRecording opens a recorder
 * that Update feeds whenever the webcam delivers a frame. StopRecording finishes that file, and
 * TranscodeVideo with FinishTranscoding copies its frames plus native audio to fullAddress.
 * Callers can poll the status flags and TranscodingProgress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NatSuite.Recorders;
using NatSuite.Recorders.Clocks;
using NatSuite.Readers;
using TMPro;
using UnityEngine.UI;
using Melvotra.Framework;

public class WebCameraManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// InitializeCoroutine sets this to -1 when permission is denied or no camera exists. It sets 1
    /// only after the stream has been sized.
    /// </summary>
    public int IsInitialized = 0; // 0 not initialized, 1 initialized, -1 failed
    public bool IsRecording = false;
    public bool IsProcessing = false;
    public bool IsTranscoding = false;
    public Camera MyCamera;
    public RenderTexture ResultingStream;
    public Texture2D ResultingTexture2D;
    [HideInInspector]

    public RectTransform WebCamCanvas;
    public RectTransform MelvotraLogo;
    public Camera ScoresCamera;
	public RawImage ScoresStreamScreen;
	public RectTransform ScoresScreenParent;
    [HideInInspector]
    public WebCamTexture MyWebCamTexture;
	public RawImage WebCamStreamScreen;
	public RectTransform WebCamScreenRect;
	public RectTransform WebCamScreenParentRect;
	private WebCamDevice[] WebCams;
	private int WebCamDeviceIndex = 0;
	/// <summary>
	/// Used both as the requested webcam frame rate and as the recording frame rate, and it enters
	/// the bitrate calculation in StartRecording.
	/// </summary>
	private const int frameRate = 30;
	private const int channelCount = 2;
    /// <summary>
    /// Samples per channel pulled from native audio in each buffer during transcoding; at
    /// sampleRate each buffer spans 2048 / 44100 ≈ 0.0464 s.
    /// </summary>
    private const int frameSize = 2048;
    private const int sampleRate = 44100;
	/// <summary>
	/// Computed in StartRecording and reused by the transcoding recorder, so transcoding relies on
	/// a recording having been started first.
	/// </summary>
	private int videoBitrate;
	private MP4Recorder recorder;
    private Color32[] pixelBuffer;
    private IClock videoClock;
    [HideInInspector]
    public Vector2 LastVideoResolution;
    [HideInInspector]
    public string LastVideoPath = "";
    private IClock audioClock;
    private float LogoMargin = 20;
    /// <summary>
    /// Captured in Start and multiplied in CalculateCameraStreamData. Start must run before the
    /// stream is sized, otherwise this is a zero vector and the canvas scale collapses.
    /// </summary>
    private Vector3 WebCamCanvasInitialScale;
    public bool VerticallyMirrored = true;
    [HideInInspector]
    public RenderTexture SceneScoresRenderTexture;
    [HideInInspector]
    public RawImage SceneScoresDisplay;
    /// <summary>
    /// Screen size and orientation last used to build SceneScoresRenderTexture; Update compares the
    /// live screen against these to decide when to rebuild it.
    /// </summary>
    private Vector2 adjustedScreenSize;
    private ScreenOrientation adjustedOrientation;
    [HideInInspector]
	public GameObject ScoresDisplayCamera;
    [HideInInspector]
	public GameObject ScoresDisplayCanvas;
    [HideInInspector]
    public float TranscodingProgress = 0;
    private float RecordingStartTime = 0;
    private float TranscodingStartTime = 0;

    // Use this for initialization
    public void Start()
    {
	    // Leaving the display camera inactive also keeps Update from checking screen changes
	    // before any scores texture exists.
	    ScoresDisplayCamera.SetActive(false);
	    ScoresDisplayCanvas.SetActive(false);
        WebCamCanvasInitialScale = WebCamCanvas.localScale;
        adjustedScreenSize = new Vector2(Screen.width, Screen.height);
        adjustedOrientation = Screen.orientation;
    }

    private void SetupSceneScoresRenderTexture()
    {
        adjustedScreenSize = new Vector2(Screen.width, Screen.height);
        adjustedOrientation = Screen.orientation;
        UpdateWebCamScreenScale();
	    ScoresDisplayCamera.SetActive(true);
	    ScoresDisplayCanvas.SetActive(true);
        // A screen-sized texture gives the scores camera a full-resolution image;
        // CalculateScoresStreamSize scales the inset down from this size.
        SceneScoresRenderTexture = new RenderTexture(Screen.width, Screen.height, 0);
        ScoresCamera.targetTexture = SceneScoresRenderTexture;
        SceneScoresDisplay.texture = SceneScoresRenderTexture;
    }

    private void UpdateSceneScoresRenderTexture()
    {
        adjustedScreenSize = new Vector2(Screen.width, Screen.height);
        adjustedOrientation = Screen.orientation;
        UpdateWebCamScreenScale();
        // The texture made before is released once replaced (destroyed at the end of the frame).
        Destroy(SceneScoresRenderTexture);
        SceneScoresRenderTexture = new RenderTexture(Screen.width, Screen.height, 0);
        ScoresCamera.targetTexture = SceneScoresRenderTexture;
        SceneScoresDisplay.texture = SceneScoresRenderTexture;
    }

    public void UpdateWebCamScreenScale()
    {
        bool isLandscape = Screen.width > Screen.height;
		// Example: landscape without inversion gives (-1, 1, 1), a horizontal flip, while portrait
		// gives (1, -1, 1); InvertCameraStream negates only the x factor.
		WebCamScreenRect.localScale = new Vector3((isLandscape ? -1 : 1) * (RecordingSettingsBehaviour.InvertCameraStream ? -1 : 1), isLandscape ? 1 : -1, 1);
    }

    public void StopCameraStream()
    {
        if (MyWebCamTexture != null)
        {
            MyWebCamTexture.Stop();
        }
    }

	public IEnumerator InitializeCoroutine()
    {
        // On refusal the coroutine ends with IsInitialized at -1, before any texture or device
        // work.
        var authorizationStatus = Application.RequestUserAuthorization(UserAuthorization.WebCam);
        yield return authorizationStatus;
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            IsInitialized = -1;
            yield break;
        }

        // Built before device selection so the scores texture exists when
        // CalculateCameraStreamData assigns it to the inset.
        SetupSceneScoresRenderTexture();
        yield return null;

        WebCams = WebCamTexture.devices;
        if (WebCams == null || WebCams.Length == 0)
        {
            IsInitialized = -1;
            yield break;
        }

		string webCamName = "";
        // Takes the first front-facing device; if none is found, the name stays empty and the code
        // below falls back to device 0.
        for (int index = 0; index < WebCams.Length; index++)
        {
            Debug.Log(index.ToString() + ": " + WebCams[index].name);
            if (WebCams[index].isFrontFacing == true)
            {
                webCamName = WebCams[index].name;
				WebCamDeviceIndex = index;
                break;
            }
        }

        if (webCamName == "")
        {
            webCamName = WebCams[0].name;
			WebCamDeviceIndex = 0;
        }

        // The requested 1920x1080 may not be what the device delivers, so all later sizing reads
        // the width and height back from the texture.
        MyWebCamTexture = new WebCamTexture(webCamName, 1920, 1080, frameRate);
        MyWebCamTexture.Play();
        // Before its first frame a WebCamTexture reports a 16x16 size, so sizing waits for real
        // dimensions.
        yield return new WaitUntil(() => MyWebCamTexture.width != 16 && MyWebCamTexture.height != 16);
        yield return null;
        yield return null;

        if (MyWebCamTexture == null)
        {
            Debug.Log("MyWebCamTexture == null");
        }

        if (WebCamStreamScreen == null)
        {
            Debug.Log("WebCamStreamScreen == null");
        }
        
        CalculateCameraStreamData();
        IsInitialized = 1;
    }

	public void UpdateVerticalMirroring()
	{
		VerticallyMirrored = GetVideoVerticallyMirrored();
    	// Flips the parent of the stream image vertically when the device reports a mirrored
    	// image; this is separate from the flips set on the child in UpdateWebCamScreenScale.
    	WebCamScreenParentRect.localScale = new Vector3(1, VerticallyMirrored == true ? -1 : 1, 1);
	}

    private void CalculateCameraStreamData()
    {
		float angle = GetVideoRotationAngle();
		// Quarter-turn angles of either sign swap width and height, so a 1920x1080 texture at 90
		// degrees gives a 1080x1920 canvas.
		bool isRotated = Mathf.RoundToInt(Mathf.Abs(angle)) == 90 || Mathf.RoundToInt(Mathf.Abs(angle)) == 270;
		WebCamCanvas.sizeDelta = new Vector2(isRotated ? MyWebCamTexture.height : MyWebCamTexture.width, isRotated ? MyWebCamTexture.width : MyWebCamTexture.height);
        // Scales the canvas relative to its initial scale so that its height maps to 1080 units; a
        // 720-high stream gets 1.5 times the initial scale.
        WebCamCanvas.localScale = WebCamCanvasInitialScale * 1080 / WebCamCanvas.sizeDelta.y;
        
        // The image keeps the unrotated texture size, and its parent is turned by the negative
        // angle to undo the device rotation.
        WebCamScreenRect.sizeDelta = new Vector2(MyWebCamTexture.width, MyWebCamTexture.height);
        WebCamStreamScreen.texture = MyWebCamTexture;

        WebCamScreenParentRect.sizeDelta = new Vector2(MyWebCamTexture.width, MyWebCamTexture.height);
		WebCamScreenParentRect.localEulerAngles = new Vector3(0, 0, -GetVideoRotationAngle());

		UpdateVerticalMirroring();

		// With LogoMargin at 20, the logo sits 10 units in from the corner.
		MelvotraLogo.anchoredPosition = new Vector2(1, 1) * LogoMargin / 2;

		// The logo plus four times its offset must fit within a third of the canvas width.
		// Example: a 1080-wide canvas allows 360; a 400-wide logo needs 440, so it is scaled by
		// (360 - 40) / 400 = 0.8.
		if (MelvotraLogo.sizeDelta.x + MelvotraLogo.anchoredPosition.x * 4 > WebCamCanvas.sizeDelta.x / 3f)
		{
			MelvotraLogo.localScale = Vector3.one * (((WebCamCanvas.sizeDelta.x / 3f) - MelvotraLogo.anchoredPosition.x * 4) / MelvotraLogo.sizeDelta.x);
		}
		else
		{
			MelvotraLogo.localScale = Vector3.one;
		}

		CalculateScoresStreamSize(isRotated);

        // The recording target is rebuilt at the rounded canvas size on every call, so
        // ResultingStream and ResultingTexture2D follow the current camera size.
        ResultingStream = new RenderTexture (Mathf.RoundToInt(WebCamCanvas.sizeDelta.x), Mathf.RoundToInt(WebCamCanvas.sizeDelta.y), 0);
        MyCamera.targetTexture = ResultingStream;
        ResultingTexture2D = new Texture2D(ResultingStream.width, ResultingStream.height);
        
        // The scores inset is visible by default when the preference has never been saved.
        SetScoresStreamVisibility(PlayerPrefs.GetInt("ShowScoresOnCameraStreamWhileRecording", 1) == 1);
    }

    private void CalculateScoresStreamSize(bool videoIsRotated)
    {
        ScoresStreamScreen.texture = SceneScoresRenderTexture;
        Vector2 scoresStreamScreenSize = new Vector2(ScoresStreamScreen.texture.width, ScoresStreamScreen.texture.height);
        Vector2 desiredScoresStreamScreenSize = WebCamCanvas.sizeDelta / 2 - 
            new Vector2(ScoresScreenParent.anchoredPosition.x, ScoresScreenParent.anchoredPosition.y);

        // Target inset: half the canvas width and a third of its height times 1.16, each reduced
        // by the parent's anchored offset.
        desiredScoresStreamScreenSize = new Vector2(WebCamCanvas.sizeDelta.x / 2 - ScoresScreenParent.anchoredPosition.x,
            (WebCamCanvas.sizeDelta.y / 3 - ScoresScreenParent.anchoredPosition.y) * 1.16f);

        // Shrinks by the smaller of the two ratios and never enlarges. Example: a 1920x1080 canvas
        // with zero offset targets 960x417.6; a 1920x1080 scores texture gives ratios of 0.5 and
        // about 0.387, so the inset becomes about 742x418.
        if (scoresStreamScreenSize.x > desiredScoresStreamScreenSize.x || scoresStreamScreenSize.y > desiredScoresStreamScreenSize.y)
        {
            float scaleX = desiredScoresStreamScreenSize.x / scoresStreamScreenSize.x;
            float scaleY = desiredScoresStreamScreenSize.y / scoresStreamScreenSize.y;
            float minScale = scaleX < scaleY ? scaleX : scaleY;
            scoresStreamScreenSize = new Vector2(scoresStreamScreenSize.x * minScale, scoresStreamScreenSize.y * minScale);
        }
        // The size is applied to the parent rect of the image, not to the image itself.
        ScoresStreamScreen.transform.gameObject.transform.parent.GetComponent<RectTransform>().sizeDelta = 
            new Vector2(scoresStreamScreenSize.x, scoresStreamScreenSize.y);
    }
    
    public void RecalibrateVideoData()
    {
		CalculateCameraStreamData();
    }

    /// <summary>
    /// After Play, waits for real dimensions and re-runs the sizing, which recreates the recording
    /// target. It finishes only once a new camera frame has arrived.
    /// </summary>
    public IEnumerator RestartCameraStreamCoroutine()
    {
        MyWebCamTexture.Play();
        yield return new WaitUntil(() => MyWebCamTexture.width != 16 && MyWebCamTexture.height != 16);

        RecalibrateVideoData();

        while (!MyWebCamTexture.didUpdateThisFrame)
        {
            yield return null;
        }
    }

    public int GetVideoRotationAngle()
    {
        if (MyPlatform.EDITOR)
        {
            // In the editor the angle is derived from the screen shape: 0 for landscape and 90 for
            // portrait, which makes the sizing swap dimensions in portrait.
            return Screen.width > Screen.height ? 0 : 90;
        }
        
        return MyWebCamTexture.videoRotationAngle;
    }

	public bool GetVideoVerticallyMirrored()
	{
        if (MyPlatform.EDITOR)
        {
            return false;
        }
        
        return MyWebCamTexture.videoVerticallyMirrored;
	}

	public void OnChangeCameraClick()
	{
        bool frontCamera = false;
        // Steps backwards through the devices, wrapping from index 0 to the last one, and keeps
        // stepping past ultra-wide devices. Example: with three devices, starting at 0 with device
        // 2 ultra-wide, it wraps to 2, skips it and selects 1.
        while (!frontCamera)
        {
            frontCamera = true;
            WebCamDeviceIndex--;

            if (WebCamDeviceIndex < 0)
            {
                WebCamDeviceIndex = WebCams.Length - 1;
            }

            frontCamera = WebCams[WebCamDeviceIndex].kind != WebCamKind.UltraWideAngle;
        }
        NativeWrapper.ShowAlert("Switching camera to", WebCams[WebCamDeviceIndex].name);
		// The same texture is reused by changing its device name between Stop and Play, and sizing
		// is not recalculated here.
		MyWebCamTexture.Stop();
		MyWebCamTexture.deviceName = WebCams[WebCamDeviceIndex].name;
		MyWebCamTexture.Play();
	}

    public void StartRecording()
    {
        // Start time for the duration reported when the recording stops.
        RecordingStartTime = Time.realtimeSinceStartup;

        // Sends an analytics event through the tracking singleton with the score, song,
        // instrument, output size and recording settings.
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent
        (
            MixPanelEvents.VideoRecordingStarted,
            new Dictionary<string, string>
            {
                {"ScoreId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentScoreId.ToString()},
                {"SongId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString()},
                {"InstrumentName", InstrumentDataConverter.GetInstrumentName(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentInstrumentId, LANGUAGE_CODE.En)},
                {"Width", ResultingStream.width.ToString()},
                {"Height", ResultingStream.height.ToString()},
                {"Orientation", Screen.orientation.ToString()},
                {"VideoRecordingOn", RecordingSettingsBehaviour.VideoRecordingOn.ToString()},
                {"ShowVideoWhileRecording", RecordingSettingsBehaviour.ShowVideoWhileRecording.ToString()},
                {"ShowScoresStreamOnVideoWhileRecording", RecordingSettingsBehaviour.ShowScoresStreamOnVideoWhileRecording.ToString()}
            }
        );

		double frameDuration = 1.0 / frameRate;
        double bitsPerPixel = 0.095; // This value seems to work OK, no (noticeable) compression artifacts
        // Example: 1920x1080 at 30 fps gives 1920 * 1080 * 30 * 0.095 ≈ 5,909,760 bits per second.
        videoBitrate = (int)System.Math.Round((double)ResultingStream.width * ResultingStream.height * frameRate * bitsPerPixel);
        videoClock = new RealtimeClock();
        Debug.Log("Melvotra::StartRecording creating MP4Recorder: ResultingStream.width=" + ResultingStream.width.ToString() + ", ResultingStream.height=" + ResultingStream.height.ToString() + 
            ", frameDuration=" + frameDuration.ToString() + ", bitsPerPixel=" + bitsPerPixel.ToString() + ", videoBitrate=" + videoBitrate.ToString());
        // Sample rate and channel count are 0, so this file carries video only; audio is added
        // during transcoding.
        recorder = new MP4Recorder(ResultingStream.width, ResultingStream.height, frameRate, 0, 0, videoBitrate, 3);
        
        // ReadPixels copies from whichever render texture is active, so ResultingStream is made
        // active for the read and then cleared.
        RenderTexture.active = ResultingStream;
        ResultingTexture2D.ReadPixels(new Rect(0, 0, ResultingStream.width, ResultingStream.height), 0, 0);
        ResultingTexture2D.Apply();
        RenderTexture.active = null;
        // The canvas size at the start of recording is kept as the resolution of this video.
        LastVideoResolution = WebCamCanvas.sizeDelta;
        
        pixelBuffer = ResultingTexture2D.GetPixels32();
        IsRecording = true;
    }

    public async void StopRecording()
    {
        // Clearing IsRecording first stops Update from committing frames to the recorder that is
        // being finished.
        IsRecording = false;
        IsProcessing = true;
        // Because the method is async void, callers regain control before this completes.
        // IsProcessing stays true until the path of the video-only file is known.
        LastVideoPath = await recorder.FinishWriting();
        IsProcessing = false;
        print($"Saved recording to: {LastVideoPath}");

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent
        (
            MixPanelEvents.VideoRecordingFinished,
            new Dictionary<string, string>
            {
                { "ScoreId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentScoreId.ToString() },
                { "SongId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() },
                { "Temporary Path", LastVideoPath },
                { "Recording Duration", (Time.realtimeSinceStartup - RecordingStartTime).ToString() }
            }
        );

        // The camera is stopped only after writing completes; RestartCameraStreamCoroutine plays
        // it again.
        StopCameraStream();
    }

	public IEnumerator TranscodeVideo(string fullAddress)
    {
        IsTranscoding = true;
        TranscodingStartTime = Time.realtimeSinceStartup;
        // Progress runs from 0.1 at the start, through 0.1 to 0.9 while video frames are copied,
        // to 0.95 before finishing, and returns to 0 when done.
        TranscodingProgress = 0.1f;

        float test = Time.realtimeSinceStartup;
		Debug.Log("TranscodeVideo start");
        yield return new WaitForEndOfFrame();

        MP4Reader transcodingReader = new MP4Reader(LastVideoPath);
        Debug.Log("Melvotra::TranscodeVideo creating MP4Recorder: transcodingReader.frameSize.width=" + transcodingReader.frameSize.Item1.ToString() + ", transcodingReader.frameSize.height=" + transcodingReader.frameSize.Item2.ToString() + 
            ", frameRate=" + frameRate.ToString() + ", sampleRate=" + sampleRate.ToString() + ", channelCount=" + channelCount.ToString());
        // Same frame size and rate as the recorded file, now with 44.1 kHz stereo audio and the
        // bitrate chosen in StartRecording.
        MP4Recorder transcodingRecorder = new MP4Recorder(transcodingReader.frameSize.Item1, transcodingReader.frameSize.Item2, transcodingReader.frameRate, sampleRate, channelCount, videoBitrate, 3);

		yield return null;
        Debug.Log("MP4Recorder created : " + (Time.realtimeSinceStartup - test).ToString());
        test = Time.realtimeSinceStartup;

        int iterator = 0;
		// Estimated frame count, used only for progress.
		float numberOfFrames = transcodingReader.frameRate * transcodingReader.duration;
		foreach (var (imagePixelBuffer, timestamp) in transcodingReader.Read())
        {
            ++iterator;
            // Yields every 10 frames so the copy is spread over many rendered frames.
            if (iterator % 10 == 0)
            {
                yield return null;
            }

			// Example: at 30 fps for 10 s, numberOfFrames is 300, and after frame 150 progress is
			// 0.1 + 0.5 * 0.8 = 0.5.
			TranscodingProgress = 0.1f + (iterator / numberOfFrames) * 0.8f;
			transcodingRecorder.CommitFrame(imagePixelBuffer, timestamp);
        }
        Debug.Log("Video frames commited: " + (Time.realtimeSinceStartup - test).ToString());
        test = Time.realtimeSinceStartup;

        double singleSampleDurationInSeconds = frameSize / (double)sampleRate;
		// Each read of the clock advances it by one buffer duration, so audio timestamps are
		// evenly spaced however long the loop takes.
		audioClock = new FixedIntervalClock(singleSampleDurationInSeconds, true);

        // Holds frameSize samples for each of the two channels.
        float[] audioBuffer = new float[frameSize * channelCount];
        int currentSample = 0;
        while (true)
        {
            int filledAmount = 0;
			NativeWrapper.NativeAudioRecordingFillFrameWithRecordedAndMixedAudioSamples(audioBuffer, frameSize, out filledAmount, currentSample);

            // The counter carries over from the video loop, so the first audio pass usually yields
            // at once; after the reset it yields once every 21 buffers.
            ++iterator;
            if (iterator > 20)
            {
                iterator = 0;
                yield return null;
            }

            long timestamp = audioClock.timestamp;
			transcodingRecorder.CommitSamples(audioBuffer, timestamp);

            // A short buffer ends the loop, but only after it has been committed, so the final
            // partial buffer is kept. currentSample is advanced only for full buffers.
            if (filledAmount != frameSize || filledAmount == 0)
            {
                break;
            }
            currentSample += filledAmount;
        }
        Debug.Log("Audio frames commited: " + (Time.realtimeSinceStartup - test).ToString());
        test = Time.realtimeSinceStartup;

		yield return new WaitForEndOfFrame();
		TranscodingProgress = 0.95f;

        // FinishTranscoding is async void, so this coroutine ends before the file is moved;
        // IsTranscoding stays true until that method completes.
        FinishTranscoding(transcodingRecorder, fullAddress);
    }

    private async void FinishTranscoding(MP4Recorder transcodingRecorder, string fullAddress)
    {
		Debug.Log("FinishTranscoding start");
        float test = Time.realtimeSinceStartup;

		// Saved before LastVideoPath is overwritten, so the video-only recording can be deleted
		// afterwards.
		string noAudioPath = LastVideoPath;
		// File.Move throws if a file already exists at fullAddress.
		System.IO.File.Move(await transcodingRecorder.FinishWriting(), fullAddress);
        
        if (System.IO.File.Exists(noAudioPath))
        {
            Debug.Log("Deleting old video at " + noAudioPath);
            System.IO.File.Delete(noAudioPath);
        }

        Debug.Log("Final transcoding: " + (Time.realtimeSinceStartup - test).ToString());
		// From here on, LastVideoPath names the final file, which DeleteCurrentVideo removes.
		LastVideoPath = fullAddress;
        Debug.Log("Transcoded recording in path: " + LastVideoPath);

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent
        (
            MixPanelEvents.VideoRecordingTranscoded,
            new Dictionary<string, string>
            {
                { "ScoreId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentScoreId.ToString() },
                { "SongId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() },
                { "Path", LastVideoPath },
                { "Transcoding Duration", (Time.realtimeSinceStartup - TranscodingStartTime).ToString() }
            }
        );

		TranscodingProgress = 0;
        IsTranscoding = false;
    }

    public void DeleteCurrentVideo()
    {
        // File.Exists is false for an empty path, so a second call only resets the fields.
        if (System.IO.File.Exists(LastVideoPath) == true)
        {
	        System.IO.File.Delete(LastVideoPath);
        }
        LastVideoPath = "";
        LastVideoResolution = Vector2.zero;
    }

    public void SetScoresStreamVisibility(bool visible)
    {
        // The inset is hidden through alpha 0, and its object stays active.
        ScoresStreamScreen.color = new Color(1, 1, 1, visible == true ? 0.9f : 0);
    }

    // Update is called once per frame
    void Update()
    {
        // Checked only once the scores display is active; a change of size or orientation rebuilds
        // the scores texture at the new screen size.
        if (ScoresDisplayCamera.activeSelf == true)
        {
            if (Screen.width != Mathf.RoundToInt(adjustedScreenSize.x) || 
                Screen.height != Mathf.RoundToInt(adjustedScreenSize.y) || 
                Screen.orientation != adjustedOrientation)
            {
                UpdateSceneScoresRenderTexture();
            }
        }

        // One composite frame is committed per new webcam frame, so the video's frame timing
        // follows the camera, stamped by the realtime clock created in StartRecording.
        if (IsRecording && MyWebCamTexture.didUpdateThisFrame)
        {
            RenderTexture.active = ResultingStream;
            ResultingTexture2D.ReadPixels(new Rect(0, 0, ResultingStream.width, ResultingStream.height), 0, 0);
            RenderTexture.active = null;
            
            long timestamp = videoClock.timestamp;
            recorder.CommitFrame(ResultingTexture2D.GetPixels32(), timestamp);
        }
    }
}
