using System.Collections.Generic;
using System.IO;
using Melvotra.Framework;
using Melvotra.Utils;
using UnityEngine;

/// <summary>
/// Records the user over the score: asks for the microphone, starts the take when the count-in
/// ends (with the webcam when video is on), stops it, and saves the reviewed take to the score's
/// recordings.
/// </summary>
public class RecordingManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Status codes of the native recorder's callback; the permission codes are raised here on the
    /// managed side.
    /// </summary>
    public static class AUDIOPLAYER_CALLBACK_EVENT
    {
        public const int EVENT_RECORDING_MAX_LENGTH_REACHED = 12;
        public const int EVENT_RECORDING_PREVIEW_FINISHED = 15;
        public const int EVENT_RECORDING_EXPORTED = 16;
        public const int EVENT_RECORDING_EXPORT_FAILED = 17;
        public const int EVENT_RECORDING_PERMISSION_OK = 20;
        public const int EVENT_RECORDING_PERMISSION_NOK = 21;
    }

    public StudioPlayerBehaviour StudioPlayer;
    public StudioInitializerBehaviour StudioInitializer;
    public RecordingSettingsBehaviour RecordingSettings;
    public RecordFinishPopupBehaviour RecordFinishPopup;
    /// <summary>
    /// The native recorder stops by itself at this length.
    /// </summary>
    public float MaxRecordingSeconds = 1200f;

    public bool IsRecording { get; private set; }

    private bool isStartRequested;
    private bool isCountingIn;
    private bool isSavingVideo;

    void Awake()
    {
        // Native callbacks are static and reach the recorder through this reference.
        NativeWrapper.RecordingManager = this;
    }

    void OnDestroy()
    {
        if (NativeWrapper.RecordingManager == this)
            NativeWrapper.RecordingManager = null;
    }

    /// <summary>
    /// Starts a take once the microphone is granted, or stops the take (or its count-in) that is
    /// running.
    /// </summary>
    public void OnRecordButtonClick()
    {
        if (IsRecording || isCountingIn)
        {
            StopRecording();
            return;
        }

        isStartRequested = true;
        NativeWrapper.NativeAudioRecordingRequestPermission();
    }

    public void AudioRecordingCallback(int status, string data)
    {
        switch (status)
        {
            case AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_PERMISSION_OK:
                RecordingSettings.OnMicrophoneInitCallback(true);
                if (isStartRequested)
                    BeginRecording();
                break;
            case AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_PERMISSION_NOK:
                RecordingSettings.OnMicrophoneInitCallback(false);
                if (isStartRequested)
                {
                    isStartRequested = false;
                    NativeWrapper.ShowAlert(VOCABULARY.NoMicrophone.Get(), VOCABULARY.AllowMicrophoneInSettings.Get());
                }
                break;
            case AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_MAX_LENGTH_REACHED:
                if (IsRecording)
                    StopRecording();
                break;
            case AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_PREVIEW_FINISHED:
                RecordFinishPopup.OnRecordingPlaybackFinished();
                break;
            case AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_EXPORTED:
                // A video take still needs the recorded audio for transcoding.
                if (!isSavingVideo)
                    NativeWrapper.NativeAudioRecordingUnload();
                break;
            case AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_EXPORT_FAILED:
                Debug.LogError("RecordingManager: export failed for " + data);
                break;
        }
    }

    /// <summary>
    /// Playback starts with its count-in; the take itself starts when the count-in ends.
    /// </summary>
    private void BeginRecording()
    {
        isStartRequested = false;
        isCountingIn = true;
        StudioPlayer.PrepareForRecordingDelay();
        NativeWrapper.NativeAudioRecordingInitialize(MaxRecordingSeconds);
        StudioPlayer.OnRecordingManagerClick(true);
    }

    /// <summary>
    /// Called at the end of every count-in; only a count-in started for a take begins recording.
    /// </summary>
    public void OnMetronomeCountdownEnd()
    {
        if (!isCountingIn)
            return;

        isCountingIn = false;
        IsRecording = true;
        NativeWrapper.NativeAudioRecordingStart();

        if (RecordingSettingsBehaviour.VideoRecordingOn && BasicObjects.Instance.WebCamManager.IsInitialized == 1)
            BasicObjects.Instance.WebCamManager.StartRecording();
    }

    /// <summary>
    /// A finished take opens the review popup; a take stopped during its count-in is dropped.
    /// </summary>
    private void StopRecording()
    {
        bool hasTake = IsRecording;
        IsRecording = false;
        isCountingIn = false;

        NativeWrapper.NativeAudioRecordingStop();
        if (BasicObjects.Instance.WebCamManager != null && BasicObjects.Instance.WebCamManager.IsRecording)
            BasicObjects.Instance.WebCamManager.StopRecording();

        StudioPlayer.OnRecordingManagerClick(false);

        if (hasTake)
            BasicObjects.Instance.PopupInitializer.OpenPopup(RecordFinishPopup.GetComponent<Canvas>());
        else
            NativeWrapper.NativeAudioRecordingUnload();
    }

    public void OnPreviewPopUpStopButtonClick()
    {
        NativeWrapper.NativeAudioRecordingPreviewStop();
        NativeWrapper.NativeAudioRecordingDeactivateMicrophone();
    }

    /// <summary>
    /// Saves the take under the app's local storage and adds it to the current score: a video
    /// take is transcoded with the mixed audio, an audio take is exported as a WAV file. An empty
    /// name becomes the default recording name with the take's length.
    /// </summary>
    public void OnPreviewPopUpSaveButonClick(string recordingDuration)
    {
        var downloader = ProductDownloaderBehaviour.Instance;
        ShoppingItem item = downloader.CurrentShoppingItem;
        int songId = downloader.CurrentSongId;
        int scoreId = downloader.CurrentScoreId;

        string name = RecordFinishPopup.Name.text.Trim() == ""
            ? VOCABULARY.DefaultRecordingName.Get() + " " + recordingDuration
            : DownloadManager.ProcessRecordingName(RecordFinishPopup.Name.text, true, "Name");

        // Ids are unique per song over both recordings and videos, as deletion looks them up by
        // song and id.
        int id = 1;
        foreach (var recording in item.RecordingsDatas)
            id = Mathf.Max(id, recording.Id + 1);
        foreach (var video in item.VideosDatas)
            id = Mathf.Max(id, video.Id + 1);

        isSavingVideo = RecordingSettingsBehaviour.VideoRecordingOn && BasicObjects.Instance.WebCamManager.LastVideoPath != "";
        string folder = isSavingVideo ? "Videos" : "Recordings";
        string relativeAddress = Path.Combine(folder, songId + "_" + scoreId + "_" + id + (isSavingVideo ? ".mp4" : ".wav"));
        string fullAddress = Path.Combine(FileUtils.GetRootAddress(), relativeAddress);
        FileUtils.EnsureFolderExists(Path.GetDirectoryName(fullAddress));

        if (isSavingVideo)
        {
            var webCam = BasicObjects.Instance.WebCamManager;
            item.VideosDatas.Add(new VideoData(id, name, relativeAddress, scoreId, webCam.LastVideoResolution, ""));
            webCam.StartCoroutine(webCam.TranscodeVideo(fullAddress));
        }
        else
        {
            NativeWrapper.NativeAudioRecordingExportAudioFile(fullAddress);
            item.RecordingsDatas.Add(new RecordingData(id, name, relativeAddress, scoreId, ""));
        }

        downloader.UpdateXMLWithCurrentXMLShoppingItems();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.RecordingSaved, new Dictionary<string, string>
        {
            { "ScoreId", scoreId.ToString() },
            { "SongId", songId.ToString() },
            { "Duration", recordingDuration },
            { "Video", isSavingVideo ? "1" : "0" }
        });

        StudioInitializer.FetchLocalRecordingData();
    }
}
