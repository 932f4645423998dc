using System.Diagnostics;
using System.IO; 


using UnityEngine;



using Melvotra.Audio;
using Melvotra.Framework;
using Debug = UnityEngine.Debug;
using Melvotra.Utils;
using TMPro;




public class NativeWrapper
{
    // If you debug on Windows, you can ignore iOS + Android builds that will not run 
    // in the editor and won't compile in build. Also useful to debug on Windows by 
    // ignoring the native audio plugins that are not supported.
    // BEWARE: This MUST be disabled when building the IPA!
    public static bool IGNORE_AUDIO = false;

    // The native calls will call OnNativeAudioRecordingCallback() with the
    // results. Since OnNativeAudioRecordingCallback() is static
    // it can not call back into the non-static RecordingManager instance!
    public static RecordingManagerBehaviour RecordingManager;

    public static bool IsVerbose = false;

    private static bool isNativeAudioInitialized = false;
    public static void InitializeNativeCallbacksAndAudioIfNeeded()
    {
        if (IsVerbose)
        {
            Debug.Log("InitializeNativeCallbacksAndAudioIfNeeded");
        }

        if (IGNORE_AUDIO)
        {
            isNativeAudioInitialized = true;
        }

        if (isNativeAudioInitialized == false)
        {
            Debug.Log("Initializing audio plugin...");

            // Debug Log Callback
            InitializePluginDebugLogCallback();

            // Mixpanel Event Sending Callback
            InitializePluginMixpanelEventCallback();

            // Initialize AudioStream Callback
            InitializeAudioStreamCallback();

            // Initialize RecordingManager callback
            InitializeNativeAudioRecordingCallback();

            // Initialize sharing callback
            InitializePluginSharingCallback();


            // Initialize Native Audio
            bool enableAAudio = GetSelectedAndroidAaudioSupport();

            string temporaryFolderPath = Path.Combine(Application.temporaryCachePath, "MelvotraTemp");
            if (Directory.Exists(temporaryFolderPath))
            {
                Directory.Delete(temporaryFolderPath, true);
            }
            Directory.CreateDirectory(temporaryFolderPath);
            Debug.Log("temporaryFolderPath=" + temporaryFolderPath);
            NativeAudioInitialize(temporaryFolderPath, enableAAudio);

            //Pitch Shift Quality
            Debug.Log("Operating System: " + SystemInfo.operatingSystem);
            int systemMemorySizeMB = SystemInfo.systemMemorySize;
            Debug.Log("systemMemorySizeMB=" + systemMemorySizeMB);
            if (systemMemorySizeMB > 8000)
            {
                NativeAudioSetPitchQualityBehaviour(true, true);
            }
            else
            {
                NativeAudioSetPitchQualityBehaviour(false, false);
            }

            AudioStartIO();
            isNativeAudioInitialized = true;
        }
    }

    public static bool GetDefaultAndroidAAaudioSupport()
    {
        return false;
    }

    public static bool GetSelectedAndroidAaudioSupport()
    {
        int isAAudioEnabledInt = PlayerPrefs.GetInt("AndroidAAudio", -1);
        if (isAAudioEnabledInt == -1)
        {
            return GetDefaultAndroidAAaudioSupport();
        }
        else
        {
            return (isAAudioEnabledInt == 1);
        }
    }

    public static void ShowAlert(string title, string message)
    {
        if (BasicObjects.Instance.ScreenManager != null)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
            BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(title, message);
        }
        else if (BasicObjects.Instance.PopupInitializer != null)
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
            BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>().FillData(title, message);
        }
    }

    public static void ShowRedirectionAlert(string title, string message, string buttonCaption, string url)
    {
        if (BasicObjects.Instance.ScreenManager != null)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
            BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(title, message, new UniversalPopupBehaviour.ButtonData
            {
                caption = buttonCaption,
                callback = () =>
                {
                    BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
                    if (BasicObjects.Instance.BackgroundCoroutines != null)
                    {
                        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(url, false);
                    }
                    else
                    {
                        // redirect here in complete case ...
                        Application.OpenURL(url);
                    }
                }
            });
        }
    }

    public static void ShowCustomAlert(string title, string message, string iosMessage = "", string androidMessage = "", string PCMessage = "", string macMessage = "")
    {
        ShowAlert(title, PCMessage);
    }



    public static void ShareUrl(string url)
    {
    }

    public static void ShareVideo(string localPath)
    {
    }

    private static void InitializePluginSharingCallback()
    {
        if (IGNORE_AUDIO)
           return;
    }



    public static void RedirectToCameraAccessInSettings()
    {
    }




    public static void RedirectToMicrophoneAccessInSettings()
    {
    }



    public static void OpenManageSubscriptions()
    {
    }
    public static void InitializePluginMixpanelEventCallback()
    {
        if (IsVerbose)
        {
            Debug.Log("InitializePluginMixpanelEventCallback");
        }
        if (IGNORE_AUDIO)
           return;
    }



    private static void NativeAudioSetPitchQualityBehaviour(bool pitchHighQualityCaseDefault, bool pitchHighQualityCaseTimeStretchingAndPitchShifting)
    {
#if UNITY_IOS
        if (IsVerbose)
        {
            Debug.Log("NativeAudioSetPitchQualityBehaviour");
        }
        if (IGNORE_AUDIO)
           return;
        NativeiOS.NativeAudioSetPitchQualityBehaviour(pitchHighQualityCaseDefault, pitchHighQualityCaseTimeStretchingAndPitchShifting);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetPitchQualityBehaviour(pitchHighQualityCaseDefault, pitchHighQualityCaseTimeStretchingAndPitchShifting);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetPitchQualityBehaviour(pitchHighQualityCaseDefault, pitchHighQualityCaseTimeStretchingAndPitchShifting);
#else
        // no op
#endif
    }

    public static void NativeAudioInitialize(string temporaryFolderPath, bool enableAAudio)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioInitialize");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioInitialize(temporaryFolderPath, enableAAudio);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioInitialize(temporaryFolderPath, enableAAudio);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioInitialize(temporaryFolderPath, enableAAudio);
#else
        // No op
#endif
    }

    public static void NativeAudioRecordingRequestPermission()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingRequestPermission");
        }
        if (IGNORE_AUDIO)
        {
            NativeAudioRecordingCallback(RecordingManagerBehaviour.AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_PERMISSION_OK, "");
            return;
        }
        PersistentSingletonPrefab<AudioEngineBehaviour>.Instance.EnableInput((success) =>
        {
            if (success)
            {
                NativeAudioRecordingCallback(RecordingManagerBehaviour.AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_PERMISSION_OK, "RecordingPermissionGranted");
            }
            else
            {
                NativeAudioRecordingCallback(RecordingManagerBehaviour.AUDIOPLAYER_CALLBACK_EVENT.EVENT_RECORDING_PERMISSION_NOK, "RecordingPermissionDenied");
            }
        });
    }

    public static void NativeAudioRecordingInitialize(float recordingLengthSeconds)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingInitialize");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingInitialize(recordingLengthSeconds);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingInitialize(recordingLengthSeconds);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingInitialize(recordingLengthSeconds);
#else
        // no op
#endif
    }

    public static void NativeAudioRecordingUnload()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingUnload");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingUnload();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingUnload();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingUnload();
#else
        // no op
#endif
    }

    public static void NativeAudioRecordingStart()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingStart");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingStart();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingStart();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingStart();
#else
        // no op
#endif
    }

    public static void NativeAudioRecordingStop()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingStop");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingStop();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingStop();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingStop();
#else
        // no op
#endif
    }
    public static void NativeAudioRecordingDeactivateMicrophone()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingDeactivateMicrophone");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingDeactivateMicrophone();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingDeactivateMicrophone();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingDeactivateMicrophone();
#else
        // no op
#endif
    }

    public static void NativeAudioRecordingPreviewStart()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingPreviewStart");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingPreviewStart();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingPreviewStart();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingPreviewStart();
#else
       // no op
#endif
    }

    public static void NativeAudioRecordingPreviewStop()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingPreviewStop");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingPreviewStop();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingPreviewStop();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingPreviewStop();
#else
        // no op
#endif
    }

    public static void NativeAudioRecordingSetPreviewPosition(float percent)
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingSetPreviewPosition(percent);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingSetPreviewPosition(percent);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingSetPreviewPosition(percent);
#else
       // no op
#endif
    }

    public static float NativeAudioRecordingGetPreviewPosition()
    {
        if (IGNORE_AUDIO)
            return 0;
#if UNITY_IOS
        return NativeiOS.NativeAudioRecordingGetPreviewPosition();
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioRecordingGetPreviewPosition();
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioRecordingGetPreviewPosition();
#else
        // no op
        return 0;
#endif
    }

    public static void NativeAudioRecordingSetBackingTrackVolume(float volume)
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingSetBackingTrackVolume(volume);
#elif UNITY_ANDROID
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingSetBackingTrackVolume(volume);
#else
       //no op
#endif
    }

    public static void NativeAudioRecordingSetMicrophoneTrackVolume(float volume)
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingSetMicrophoneTrackVolume(volume);
#elif UNITY_ANDROID
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingSetMicrophoneTrackVolume(volume);
#else
       //no op
#endif
    }

    public static void NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(float latencyMs)
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(latencyMs);
#elif UNITY_ANDROID
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(latencyMs);
#else
       //no op
#endif
    }

    public static float NativeAudioRecordingGetRecordingDurationMs()
    {
        if (IGNORE_AUDIO)
            return 5000;
#if UNITY_IOS
        return NativeiOS.NativeAudioRecordingGetRecordingDurationMs();
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioRecordingGetRecordingDurationMs();
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioRecordingGetRecordingDurationMs();
#else
        // no op
        return 5000;
#endif
    }

    public static void NativeAudioRecordingFillFrameWithRecordedAndMixedAudioSamples(
        float[] audioSamples,
        int frameSize,
        out int filledSamples,
        long currentRecordedSample)
    {
        filledSamples = 0;
    }

    public static void NativeAudioRecordingExportAudioFile(string audioFile)
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioRecordingExportAudioFile(audioFile);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioRecordingExportAudioFile(audioFile);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioRecordingExportAudioFile(audioFile);
#else
        // no op
#endif
    }

    public static void NativeAudioRecordingCallback(int status, string data)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioRecordingCallback: status=" + status + ", data=" + data);
        }
        if (RecordingManager)
        {
            RecordingManager.AudioRecordingCallback(status, data);
        }
    }

    public static void InitializeNativeAudioRecordingCallback()
    {
        if (IsVerbose)
        {
            Debug.Log("InitializeNativeAudioRecordingCallback");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.InitializeNativeAudioRecordingCallback();
#endif
#if UNITY_ANDROID
        NativeAndroid.InitializeNativeAudioRecordingCallback();
#endif
#if UNITY_STANDALONE_WIN
        NativeWindows.InitializeNativeAudioRecordingCallback();
#endif
    }

    public static void PrintHtml(string printDir, string printFileName, string scoreName, string html)
    {
    }

    public static void AudioSetDeviceIsPowerful(bool isPowerful)
    {
    }

    // Loads everything from scratch
    public static void AudioLoadSingleTrack(string path)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioLoadSingleTrack");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioLoadSingleTrack(path);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioLoadSingleTrack(path);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioLoadSingleTrack(path);
#else
        // No op
#endif
    }

    public static void AudioLoadMultiTrack(string path_00,
         string path_01,
         string path_02,
         string path_03,
         string path_04,
         string path_05,
         string path_06,
         string path_07,
         string path_08,
         string path_09,
         string path_10,
         string path_11,
         string path_12,
         string path_13,
         string path_14,
         string path_15)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioLoadMultiTrack");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioLoadMultiTrack(path_00,
             path_01,
             path_02,
             path_03,
             path_04,
             path_05,
             path_06,
             path_07,
             path_08,
             path_09,
             path_10,
             path_11,
             path_12,
             path_13,
             path_14,
             path_15);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioLoadMultiTrack(path_00,
             path_01,
             path_02,
             path_03,
             path_04,
             path_05,
             path_06,
             path_07,
             path_08,
             path_09,
             path_10,
             path_11,
             path_12,
             path_13,
             path_14,
             path_15);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioLoadMultiTrack(
             path_00,
             path_01,
             path_02,
             path_03,
             path_04,
             path_05,
             path_06,
             path_07,
             path_08,
             path_09,
             path_10,
             path_11,
             path_12,
             path_13,
             path_14,
             path_15);
            
#else
        // No op
#endif
            }

    public static void AudioUnload()
    {
        if (IsVerbose)
        {
            Debug.Log("AudioUnload");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioUnload();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioUnload();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioUnload();
#else
        // No op
#endif
    }

    public static void SetAudioFileConcertPitch(float audioFileConcertPitch)
    {
        if (IsVerbose)
        {
            Debug.Log("SetAudioFileConcertPitch");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetAudioFileConcertPitch(audioFileConcertPitch);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetAudioFileConcertPitch(audioFileConcertPitch);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetAudioFileConcertPitch(audioFileConcertPitch);
#else
        // No op
#endif
    }

    public static void SetPlaybackConcertPitch(float playbackConcertPitch)
    {
        if (IsVerbose)
        {
            Debug.Log("SetPlaybackConcertPitch");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetPlaybackConcertPitch(playbackConcertPitch);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetPlaybackConcertPitch(playbackConcertPitch);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetPlaybackConcertPitch(playbackConcertPitch);
#else
        // No op
#endif
            }
    public static void AudioSetRate(float rate)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioSetRate");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetRate(rate);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetRate(rate);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetRate(rate);
#else
        // No op
#endif
    }

    public static void AudioSetPitchShift(int pitchShift)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioSetPitchShift");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetPitchShift(pitchShift);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetPitchShift(pitchShift);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetPitchShift(pitchShift);
#else
        // No op
#endif
    }

    public static void AudioSetTime(float time)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioSetTime");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetTime(time);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetTime(time);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetTime(time);
#else
        // No op
#endif
    }

    public static void AudioUpdateState(int audioAccompanimentEnabled, int audioCountInEnabled)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioUpdateState");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioUpdateState(audioAccompanimentEnabled, audioCountInEnabled);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioUpdateState(audioAccompanimentEnabled, audioCountInEnabled);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioUpdateState(audioAccompanimentEnabled, audioCountInEnabled);
#else
        // No op
#endif
    }

    public static void AudioPlay()
    {
        if (IsVerbose)
        {
            Debug.Log("AudioPlay");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioPlay();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioPlay();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioPlay();
#else
        // No op
#endif
    }

    public static void AudioPause()
    {
        if (IsVerbose)
        {
            Debug.Log("AudioPause");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioPause();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioPause();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioPause();
#else
        // No op
#endif
    }


    public static float NativeAudioSyncTime(float time)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioSyncTime: " + time);
        }
        if (IGNORE_AUDIO)
            return 0;
#if UNITY_IOS
        return NativeiOS.NativeAudioSyncTime(time);
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioSyncTime(time);
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioSyncTime(time);
#else
        // No op
        return 0;
#endif
    }

    public static float NativeAudioMetronomeSyncTime(float time)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioMetronomeSyncTime: " + time);
        }
        if (IGNORE_AUDIO)
            return 0;
#if UNITY_IOS
        return NativeiOS.NativeAudioMetronomeSyncTime(time);
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioMetronomeSyncTime(time);
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioMetronomeSyncTime(time);
#else
        // No op
        return 0;
#endif
    }


    public static void AudioSetLatency(float latency)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioSetLatency: " + latency);
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetLatency(latency);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetLatency(latency);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetLatency(latency);
#else
        // No op
#endif
    }

    public static void AudioSetLoop(float loopStartTime, float loopEndTime)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioSetLoop");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetLoop(loopStartTime, loopEndTime);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetLoop(loopStartTime, loopEndTime);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetLoop(loopStartTime, loopEndTime);
#else
        // No op
#endif
    }

    public static void AudioChangeLoopState(int state)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioChangeLoopState: " + state);
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioChangeLoopState(state);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioChangeLoopState(state);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioChangeLoopState(state);
#else
        // No op
#endif
    }

    public static void AudioSetVolumeOfTrack(int track, float volume)
    {
        if (IsVerbose)
        {
            Debug.Log("AudioSetVolumeOfTrack");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetVolumeOfTrack(track, volume);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetVolumeOfTrack(track, volume);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetVolumeOfTrack(track, volume);
#else
        // No op
#endif
    }

    public static int NativeAudioPollTriggerEvent()
    {
        if (IGNORE_AUDIO)
            return 1;
#if UNITY_IOS
        return NativeiOS.NativeAudioPollTriggerEvent();
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioPollTriggerEvent();
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioPollTriggerEvent();
#else
        return 1; // No op
#endif
    }

    public static void NativeAudioSetCountInParameters(
        float tempo,
        int numberOfBeatsPerMeasure,
        float durationOfBeat,
        int numberOfMeasuresInCountInLoop,
        float countInDuration,
        float preMeasureTimeInBeats,
        float initialCountInDuration,
        float initialPreMeasureTimeInBeats,
        string tickPath,
        string tockPath)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioSetCountInParameters");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetCountInParameters(
                                      tempo,
                                      numberOfBeatsPerMeasure,
                                      durationOfBeat,
                                      numberOfMeasuresInCountInLoop,
                                      countInDuration,
                                      preMeasureTimeInBeats,
                                      initialCountInDuration,
                                      initialPreMeasureTimeInBeats,
                                      tickPath,
                                      tockPath
                                   );
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetCountInParameters(
                                      tempo,
                                      numberOfBeatsPerMeasure,
                                      durationOfBeat,
                                      numberOfMeasuresInCountInLoop,
                                      countInDuration,
                                      preMeasureTimeInBeats,
                                      initialCountInDuration,
                                      initialPreMeasureTimeInBeats,
                                      tickPath,
                                      tockPath
                                   );
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetCountInParameters(
                                      tempo,
                                      numberOfBeatsPerMeasure,
                                      durationOfBeat,
                                      numberOfMeasuresInCountInLoop,
                                      countInDuration,
                                      preMeasureTimeInBeats,
                                      initialCountInDuration,
                                      initialPreMeasureTimeInBeats,
                                      tickPath,
                                      tockPath
);
#else
//no op
#endif
    }

    public static bool NativeAudioPollCountInEnd()
    {
        if (IGNORE_AUDIO)
            return true;
#if UNITY_IOS
        return NativeiOS.NativeAudioPollCountInEnd() == 1;
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioPollCountInEnd() == 1;
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioPollCountInEnd() == 1;
#else
        return true; // No op
#endif
    }

    public static int NativeAudioPollCountInBeat()
    {
        if (IGNORE_AUDIO)
            return 0;
#if UNITY_IOS
        return NativeiOS.NativeAudioPollCountInBeat();
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioPollCountInBeat();
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioPollCountInBeat();
#else
        return 0; // No op
#endif
    }

    public static void NativeAudioSetMetronomeParameters(
          int numberOfBeatsPerMeasure,
          float durationOfBeat,
          int numberOfMeasuresInMetronomeLoop,
          float preMeasureTimeInBeats,
          float initialPreMeasureTimeInBeats,
          string tickPath,
          string tockPath)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioSetMetronomeParameters");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioSetMetronomeParameters(
                                      numberOfBeatsPerMeasure,
                                      durationOfBeat,
                                      numberOfMeasuresInMetronomeLoop,
                                      preMeasureTimeInBeats,
                                      initialPreMeasureTimeInBeats,
                                      tickPath,
                                      tockPath
                                  );
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioSetMetronomeParameters(
                                      numberOfBeatsPerMeasure,
                                      durationOfBeat,
                                      numberOfMeasuresInMetronomeLoop,
                                      preMeasureTimeInBeats,
                                      initialPreMeasureTimeInBeats,
                                      tickPath,
                                      tockPath
                                  );
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioSetMetronomeParameters(
                                      numberOfBeatsPerMeasure,
                                      durationOfBeat,
                                      numberOfMeasuresInMetronomeLoop,
                                      preMeasureTimeInBeats,
                                      initialPreMeasureTimeInBeats,
                                      tickPath,
                                      tockPath
);
#else
// No op
#endif
    }

    public static void NativeAudioUpdateMetronomeParameters(
          float preMeasureTimeInBeats,
          float initialPreMeasureTimeInBeats)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioUpdateMetronomeParameters");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioUpdateMetronomeParameters(
                                      preMeasureTimeInBeats,
                                      initialPreMeasureTimeInBeats
                                  );
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioUpdateMetronomeParameters(
                                      preMeasureTimeInBeats,
                                      initialPreMeasureTimeInBeats
                                  );
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioUpdateMetronomeParameters(
                                      preMeasureTimeInBeats,
                                      initialPreMeasureTimeInBeats
);
#else
// No op
#endif
    }

    public static void NativeAudioToggleLoopingMetronome(int enabled)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioToggleLoopingMetronome");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioToggleLoopingMetronome(enabled);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioToggleLoopingMetronome(enabled);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioToggleLoopingMetronome(enabled);
#else
        // No op
#endif
    }

    public static void NativeAudioStartMetronomePlayback(bool intelligentStartPositionAndNotNextPossible, bool initialAndNotLoopedStart)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioStartMetronomePlayback");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioStartMetronomePlayback(intelligentStartPositionAndNotNextPossible, initialAndNotLoopedStart);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioStartMetronomePlayback(intelligentStartPositionAndNotNextPossible, initialAndNotLoopedStart);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioStartMetronomePlayback(intelligentStartPositionAndNotNextPossible, initialAndNotLoopedStart);
#else
        // No op
#endif
    }

    public static void NativeAudioUpdateMetronomeDurationOfBeat(float durationOfBeat)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioUpdateMetronomeDurationOfBeat");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioUpdateMetronomeDurationOfBeat(durationOfBeat);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioUpdateMetronomeDurationOfBeat(durationOfBeat);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioUpdateMetronomeDurationOfBeat(durationOfBeat);
#else
        // No op
#endif
    }

    public static bool NativeAudioPollMetronomeLoopEnd()
    {
        if (IGNORE_AUDIO)
            return true;
#if UNITY_IOS
        return NativeiOS.NativeAudioPollMetronomeLoopEnd() == 1;
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioPollMetronomeLoopEnd() == 1;

#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioPollMetronomeLoopEnd() == 1;
#else
        return true; // No op
#endif
    }

    public static void AudioStartIO()
    {
        if (IsVerbose)
        {
            Debug.Log("AudioStartIO");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioStartIO();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioStartIO();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioStartIO();
#else
        // No op
#endif
    }

    public static void AudioStopIO()
    {
        if (IsVerbose)
        {
            Debug.Log("AudioStopIO");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioStopIO();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioStopIO();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioStopIO();
#else
        // No op
#endif
    }

    public static void AudioResetIO()
    {
        if (IsVerbose)
        {
            Debug.Log("AudioResetIO");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioResetIO();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioResetIO();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioResetIO();
#else
        // No op
#endif
    }

    public static void AudioDestroyIO()
    {
        if (IsVerbose)
        {
            Debug.Log("AudioDestroyIO");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioDestroyIO();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioDestroyIO();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioDestroyIO();
#else
        // No op
#endif
    }

    // Debug log callback
    public static void InitializePluginDebugLogCallback()
    {
        if (IsVerbose)
        {
            Debug.Log("InitializePluginDebugLogCallback");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.InitializePluginDebugLogCallback();
#elif UNITY_ANDROID
#elif UNITY_STANDALONE_WIN
        NativeWindows.InitializePluginDebugLogCallback();
#else
        // No op
#endif
    }

    // Audio Stream API
    public static void NativeAudioStreamLoad(string path)
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioStreamLoad: " + path);
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioStreamLoad(path);
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioStreamLoad(path);
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioStreamLoad(path);
#else
        // No op
#endif
    }

    public static void NativeAudioStreamUnload()
    {
        if (IsVerbose)
        {
            Debug.Log("NativeAudioStreamUnload");
        }
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioStreamUnload();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioStreamUnload();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioStreamUnload();
#else
        // No op
#endif
    }

    public static void NativeAudioStreamStart()
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioStreamStart();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioStreamStart();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioStreamStart();
#else
        // No op
#endif
    }

    public static void NativeAudioStreamStop()
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.NativeAudioStreamStop();
#elif UNITY_ANDROID
        NativeAndroid.NativeAudioStreamStop();
#elif UNITY_STANDALONE_WIN
        NativeWindows.NativeAudioStreamStop();
#else
        // No op
#endif
    }

    public static float NativeAudioStreamGetDurationMs()
    {
        if (IGNORE_AUDIO)
            return -1;
#if UNITY_IOS
        return NativeiOS.NativeAudioStreamGetDurationMs();
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioStreamGetDurationMs();
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioStreamGetDurationMs();
#else
        // No op
        return -1;
#endif
    }

    public static float NativeAudioStreamGetPositionMs()
    {
        if (IGNORE_AUDIO)
            return 0;
#if UNITY_IOS
        return NativeiOS.NativeAudioStreamGetPositionMs();
#elif UNITY_ANDROID
        return NativeAndroid.NativeAudioStreamGetPositionMs();
#elif UNITY_STANDALONE_WIN
        return NativeWindows.NativeAudioStreamGetPositionMs();
#else
        // No op
        return 0;
#endif
    }

    public static void InitializeAudioStreamCallback()
    {
        if (IGNORE_AUDIO)
            return;
#if UNITY_IOS
        NativeiOS.InitializeAudioStreamCallback();
#elif UNITY_ANDROID
        NativeAndroid.RegisterAudioStreamCallback();
#elif UNITY_STANDALONE_WIN
        NativeWindows.InitializeAudioStreamCallback();
#else
        // No op
#endif
    }

    public static void PlayFullScreenMovie()
    {
    }


    public static void ShowStatusBar(bool show)
    {
    }

    public static float GetSafeAreaVerticalPadding()
    {
        return 0;
    }

    public static void ShowOutputRouteButton(float xPos, float yPos)
    {
    }

    public static void HideOutputRouteButton()
    {
    }
}
