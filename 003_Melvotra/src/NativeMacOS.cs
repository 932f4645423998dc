using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using UnityEngine;

public class NativeMacOS
{
#if UNITY_IPHONE
    // Importing native library function SetDebugFunction
    [DllImport("__Internal")] public static extern void SetDebugFunction(IntPtr fp);
#elif UNITY_ANDROID
    // Importing native library function SetDebugFunction
    [DllImport("melvotraaudio")] public static extern void SetDebugFunction(IntPtr fp);
#else
    // Importing native library function SetDebugFunction
    [DllImport("MelvotraAudio")] public static extern void SetDebugFunction(IntPtr fp);
#endif

    // Callback delegate which will be called during the execution of MelvotraLib
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MyDelegate(string str);

    // Instance of the created delegate. Must be static, otherwise will fail on IOS (IL2CPP)
    static IntPtr log_delegate_ptr;
    static MyDelegate log_delegate;


    // Native audio

#if UNITY_IPHONE
    // Importing native library functions with custom delegate callback marshalling for parameters
    [DllImport("__Internal")] public static extern void NativeAudioInitialize(string temporaryFolderPath, bool enableAAudio);
    [DllImport("__Internal")] public static extern void NativeAudioLoadSingleTrack(string path);
    [DllImport("__Internal")] public static extern void NativeAudioLoadMultiTrack(string path_00, string path_01, string path_02, string path_03, string path_04, string path_05, string path_06, string path_07, string path_08, string path_09, string path_10, string path_11, string path_12, string path_13, string path_14, string path_15);
    [DllImport("__Internal")] public static extern void NativeAudioUnload();
    [DllImport("__Internal")] public static extern void NativeAudioResetIO();
    [DllImport("__Internal")] public static extern void NativeAudioStartIO();
    [DllImport("__Internal")] public static extern void NativeAudioStopIO();
    [DllImport("__Internal")] public static extern void NativeAudioDestroyIO();
    [DllImport("__Internal")] public static extern void NativeAudioSetRate(float rate);
    [DllImport("__Internal")] public static extern void NativeAudioSetPitchShift(int pitchShift);
    [DllImport("__Internal")] public static extern void NativeAudioSetAudioFileConcertPitch(float audioFileConcertPitch);
    [DllImport("__Internal")] public static extern void NativeAudioSetPlaybackConcertPitch(float playbackConcertPitch);
    [DllImport("__Internal")] public static extern void NativeAudioSetTime(float time);
    [DllImport("__Internal")] public static extern void NativeAudioUpdateState(int audioAccompanimentEnabled, int audioCountInEnabled);
    [DllImport("__Internal")] public static extern void NativeAudioPlay();
    [DllImport("__Internal")] public static extern void NativeAudioPause();
    [DllImport("__Internal")] public static extern float NativeAudioSyncTime(float time);
    [DllImport("__Internal")] public static extern float NativeAudioMetronomeSyncTime(float time);
    [DllImport("__Internal")] public static extern void NativeAudioSetLatency(float latency);
    [DllImport("__Internal")] public static extern void NativeAudioSetLoop(float loopStartTime, float loopEndTime);
    [DllImport("__Internal")] public static extern void NativeAudioChangeLoopState(int state);
    [DllImport("__Internal")] public static extern void NativeAudioSetVolumeOfTrack(int track, float volume);
    [DllImport("__Internal")] public static extern int NativeAudioPollTriggerEvent();
    [DllImport("__Internal")] public static extern void NativeAudioSetCountInParameters(float tempo, int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInCountInLoop, float countInDuration, float preMeasureTimeInBeats, float initialCountInDuration, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);
    [DllImport("__Internal")] public static extern int NativeAudioPollCountInEnd();
    [DllImport("__Internal")] public static extern int NativeAudioPollCountInBeat();
    [DllImport("__Internal")] public static extern void NativeAudioSetMetronomeParameters(int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInMetronomeLoop, float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);
    [DllImport("__Internal")] public static extern void NativeAudioUpdateMetronomeParameters(float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats);
    [DllImport("__Internal")] public static extern void NativeAudioToggleLoopingMetronome(int enabled);
    [DllImport("__Internal")] public static extern void NativeAudioStartMetronomePlayback(bool intelligentStartPositionAndNotNextPossible, bool initialAndNotLoopedStart);
    [DllImport("__Internal")] public static extern void NativeAudioUpdateMetronomeDurationOfBeat(float durationOfBeat);
    [DllImport("__Internal")] public static extern int NativeAudioPollMetronomeLoopEnd();
    [DllImport("__Internal")] public static extern void NativeAudioStreamLoad(string path);
    [DllImport("__Internal")] public static extern void NativeAudioStreamUnload();
    [DllImport("__Internal")] public static extern void NativeAudioStreamStart();
    [DllImport("__Internal")] public static extern void NativeAudioStreamStop();
    [DllImport("__Internal")] public static extern float NativeAudioStreamGetDurationMs();
    [DllImport("__Internal")] public static extern float NativeAudioStreamGetPositionMs();
    [DllImport("__Internal")] public static extern void NativeAudioStreamSetCallbackFunction(IntPtr fp);
    [DllImport("__Internal")] public static extern void NativeAudioRecordingInitialize(float recordingLengthSeconds);
    [DllImport("__Internal")] public static extern void NativeAudioRecordingUnload();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingStart();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingStop();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingDeactivateMicrophone();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingPreviewStart();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingPreviewStop();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingSetPreviewPosition(float percent);
    [DllImport("__Internal")] public static extern float NativeAudioRecordingGetPreviewPosition();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingSetBackingTrackVolume(float volume);
    [DllImport("__Internal")] public static extern void NativeAudioRecordingSetMicrophoneTrackVolume(float volume);
    [DllImport("__Internal")] public static extern void NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(float latencyMs);
    [DllImport("__Internal")] public static extern float NativeAudioRecordingGetRecordingDurationMs();
    [DllImport("__Internal")] public static extern void NativeAudioRecordingExportAudioFile(string audioFile);
    [DllImport("__Internal")] public static extern void NativeAudioRecordingSetCallbackFunction(IntPtr fp);
#elif UNITY_ANDROID
    // Importing native library functions with custom delegate callback marshalling for parameters
    [DllImport("melvotraaudio")] public static extern void NativeAudioInitialize(string temporaryFolderPath, bool enableAAudio);
    [DllImport("melvotraaudio")] public static extern void NativeAudioLoadSingleTrack(string path);
    [DllImport("melvotraaudio")] public static extern void NativeAudioLoadMultiTrack(string path_00, string path_01, string path_02, string path_03, string path_04, string path_05, string path_06, string path_07, string path_08, string path_09, string path_10, string path_11, string path_12, string path_13, string path_14, string path_15);
    [DllImport("melvotraaudio")] public static extern void NativeAudioUnload();
    [DllImport("melvotraaudio")] public static extern void NativeAudioResetIO();
    [DllImport("melvotraaudio")] public static extern void NativeAudioStartIO();
    [DllImport("melvotraaudio")] public static extern void NativeAudioStopIO();
    [DllImport("melvotraaudio")] public static extern void NativeAudioDestroyIO();
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetRate(float rate);
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetPitchShift(int pitchShift);
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetAudioFileConcertPitch(float audioFileConcertPitch);
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetPlaybackConcertPitch(float playbackConcertPitch);
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetTime(float time);
    [DllImport("melvotraaudio")] public static extern void NativeAudioUpdateState(int audioAccompanimentEnabled, int audioCountInEnabled);
    [DllImport("melvotraaudio")] public static extern void NativeAudioPlay();
    [DllImport("melvotraaudio")] public static extern void NativeAudioPause();
    [DllImport("melvotraaudio")] public static extern float NativeAudioSyncTime(float time);
    [DllImport("melvotraaudio")] public static extern float NativeAudioMetronomeSyncTime(float time);
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetLatency(float latency);
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetLoop(float loopStartTime, float loopEndTime);
    [DllImport("melvotraaudio")] public static extern void NativeAudioChangeLoopState(int state);
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetVolumeOfTrack(int track, float volume);
    [DllImport("melvotraaudio")] public static extern int NativeAudioPollTriggerEvent();
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetCountInParameters(float tempo, int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInCountInLoop, float countInDuration, float preMeasureTimeInBeats, float initialCountInDuration, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);
    [DllImport("melvotraaudio")] public static extern int NativeAudioPollCountInEnd();
    [DllImport("melvotraaudio")] public static extern int NativeAudioPollCountInBeat();
    [DllImport("melvotraaudio")] public static extern void NativeAudioSetMetronomeParameters(int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInMetronomeLoop, float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);
    [DllImport("melvotraaudio")] public static extern void NativeAudioUpdateMetronomeParameters(float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats);
    [DllImport("melvotraaudio")] public static extern void NativeAudioToggleLoopingMetronome(int enabled);
    [DllImport("melvotraaudio")] public static extern void NativeAudioStartMetronomePlayback(bool intelligentStartPositionAndNotNextPossible, bool initialAndNotLoopedStart);
    [DllImport("melvotraaudio")] public static extern void NativeAudioUpdateMetronomeDurationOfBeat(float durationOfBeat);
    [DllImport("melvotraaudio")] public static extern int NativeAudioPollMetronomeLoopEnd();
    [DllImport("melvotraaudio")] public static extern void NativeAudioStreamLoad(string path);
    [DllImport("melvotraaudio")] public static extern void NativeAudioStreamUnload();
    [DllImport("melvotraaudio")] public static extern void NativeAudioStreamStart();
    [DllImport("melvotraaudio")] public static extern void NativeAudioStreamStop();
    [DllImport("melvotraaudio")] public static extern float NativeAudioStreamGetDurationMs();
    [DllImport("melvotraaudio")] public static extern float NativeAudioStreamGetPositionMs();
    [DllImport("melvotraaudio")] public static extern void NativeAudioStreamSetCallbackFunction(IntPtr fp);
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingInitialize(float recordingLengthSeconds);
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingUnload();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingStart();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingStop();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingDeactivateMicrophone();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingPreviewStart();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingPreviewStop();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingSetPreviewPosition(float percent);
    [DllImport("melvotraaudio")] public static extern float NativeAudioRecordingGetPreviewPosition();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingSetBackingTrackVolume(float volume);
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingSetMicrophoneTrackVolume(float volume);
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(float latencyMs);
    [DllImport("melvotraaudio")] public static extern float NativeAudioRecordingGetRecordingDurationMs();
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingExportAudioFile(string audioFile);
    [DllImport("melvotraaudio")] public static extern void NativeAudioRecordingSetCallbackFunction(IntPtr fp);
#else
    // Importing native library functions with custom delegate callback marshalling for parameters
    [DllImport("MelvotraAudio")] public static extern void NativeAudioInitialize(string temporaryFolderPath, bool enableAAudio);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioLoadSingleTrack(string path);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioLoadMultiTrack(string path_00, string path_01, string path_02, string path_03, string path_04, string path_05, string path_06, string path_07, string path_08, string path_09, string path_10, string path_11, string path_12, string path_13, string path_14, string path_15);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioUnload();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioResetIO();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStartIO();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStopIO();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioDestroyIO();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetRate(float rate);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetPitchShift(int pitchShift);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetAudioFileConcertPitch(float audioFileConcertPitch);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetPlaybackConcertPitch(float playbackConcertPitch);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetTime(float time);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioUpdateState(int audioAccompanimentEnabled, int audioCountInEnabled);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioPlay();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioPause();
    [DllImport("MelvotraAudio")] public static extern float NativeAudioSyncTime(float time);
    [DllImport("MelvotraAudio")] public static extern float NativeAudioMetronomeSyncTime(float time);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetLatency(float latency);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetLoop(float loopStartTime, float loopEndTime);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioChangeLoopState(int state);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetVolumeOfTrack(int track, float volume);
    [DllImport("MelvotraAudio")] public static extern int NativeAudioPollTriggerEvent();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetCountInParameters(float tempo, int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInCountInLoop, float countInDuration, float preMeasureTimeInBeats, float initialCountInDuration, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);
    [DllImport("MelvotraAudio")] public static extern int NativeAudioPollCountInEnd();
    [DllImport("MelvotraAudio")] public static extern int NativeAudioPollCountInBeat();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioSetMetronomeParameters(int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInMetronomeLoop, float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioUpdateMetronomeParameters(float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioToggleLoopingMetronome(int enabled);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStartMetronomePlayback(bool intelligentStartPositionAndNotNextPossible, bool initialAndNotLoopedStart);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioUpdateMetronomeDurationOfBeat(float durationOfBeat);
    [DllImport("MelvotraAudio")] public static extern int NativeAudioPollMetronomeLoopEnd();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStreamLoad(string path);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStreamUnload();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStreamStart();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStreamStop();
    [DllImport("MelvotraAudio")] public static extern float NativeAudioStreamGetDurationMs();
    [DllImport("MelvotraAudio")] public static extern float NativeAudioStreamGetPositionMs();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioStreamSetCallbackFunction(IntPtr fp);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingInitialize(float recordingLengthSeconds);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingUnload();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingStart();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingStop();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingDeactivateMicrophone();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingPreviewStart();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingPreviewStop();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingSetPreviewPosition(float percent);
    [DllImport("MelvotraAudio")] public static extern float NativeAudioRecordingGetPreviewPosition();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingSetBackingTrackVolume(float volume);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingSetMicrophoneTrackVolume(float volume);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(float latencyMs);
    [DllImport("MelvotraAudio")] public static extern float NativeAudioRecordingGetRecordingDurationMs();
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingExportAudioFile(string audioFile);
    [DllImport("MelvotraAudio")] public static extern void NativeAudioRecordingSetCallbackFunction(IntPtr fp);
#endif


    // Callback functions for native audio

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AudioStreamCallbackDelegate(int status, string data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NativeAudioRecordingCallbackDelegate(int status, string data);

    static AudioStreamCallbackDelegate audio_stream_delegate;
    static NativeAudioRecordingCallbackDelegate native_audio_recording_delegate;


#if UNITY_IPHONE
    // Importing native library function SetMixpanelCallbackFunction
    [DllImport("__Internal")] public static extern void SetMixpanelCallbackFunction(IntPtr fp);
#elif UNITY_ANDROID
    // Importing native library function SetMixpanelCallbackFunction
    [DllImport("melvotraaudio")] public static extern void SetMixpanelCallbackFunction(IntPtr fp);
#else
    // Importing native library function SetMixpanelCallbackFunction
    [DllImport("MelvotraAudio")] public static extern void SetMixpanelCallbackFunction(IntPtr fp);
#endif

    // Callback delegate which will be called during the execution of MelvotraLib
    public delegate void MixpanelCallbackDelegate(int eventType, string eventData);
    static MixpanelCallbackDelegate mixpanel_delegate;



    [MonoPInvokeCallback(typeof(MyDelegate))]
    private static void CallBackFunction(string str)
    {
        UnityEngine.Debug.Log("MelvotraAudio: " + str);
    }

    // Method which will be called on the IL2CPP or Mono bridge side.
    // Sets a function pointer to the MelvotraLib side of the bridge.
    //
    // IMPORTANT: Do not forget to call the SetDebugFunction method as early as possible at the start of the application.
    // ON UNITY EDITOR: this method should be called each time the editor reload the scripts or exit play mode
    public static void InitializePluginDebugLogCallback()
    {
        UnityEngine.Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        log_delegate = new MyDelegate(CallBackFunction);
        log_delegate_ptr = Marshal.GetFunctionPointerForDelegate(log_delegate);
        SetDebugFunction(log_delegate_ptr);
    }


    // Native audio


    [MonoPInvokeCallback(typeof(AudioStreamCallbackDelegate))]
    private static void AudioStreamCallback(int status, string data)
    {
        UnityEngine.Debug.Log("AudioStreamCallback: status=" + status + ", data=" + data);

        PreviewPlayerBehaviour.AudioStateCallback(status, data);
    }

    public static void InitializeAudioStreamCallback()
    {
        UnityEngine.Debug.Log("Initializing audio stream callback.");

        audio_stream_delegate = new AudioStreamCallbackDelegate(AudioStreamCallback);
        IntPtr callbackPtr = Marshal.GetFunctionPointerForDelegate(audio_stream_delegate);
        NativeAudioStreamSetCallbackFunction(callbackPtr);
    }


    [MonoPInvokeCallback(typeof(NativeAudioRecordingCallbackDelegate))]
    private static void NativeAudioRecordingCallback(int status, string data)
    {
        NativeWrapper.NativeAudioRecordingCallback(status, data);
    }

    public static void InitializeNativeAudioRecordingCallback()
    {
        UnityEngine.Debug.Log("Initializing audio recording callback.");

        native_audio_recording_delegate = new NativeAudioRecordingCallbackDelegate(NativeAudioRecordingCallback);
        IntPtr callbackPtr = Marshal.GetFunctionPointerForDelegate(native_audio_recording_delegate);
        NativeAudioRecordingSetCallbackFunction(callbackPtr);
    }


    

    [MonoPInvokeCallback(typeof(MixpanelCallbackDelegate))]
    private static void MixpanelCallbackFunction(int eventType, string eventData)
    {
        if (eventType == (int)MixPanelEventRegistry.MixPanelPublicEvent.AudioInitializationCompleted) _ = MixPanelEvents.AudioInitializationCompleted;
        else
        {
            UnityEngine.Debug.Log("Unknown eventType=" + eventType);
            return;
        }

        Dictionary<string, string> propertiesDictionary = new Dictionary<string, string>();
        string[] eventDataKeyValues = eventData.Split(';');
        foreach (string eventDataKeyValue in eventDataKeyValues)
        {
            string[] eventDataKeyValueSplit = eventDataKeyValue.Split('=');
            if (eventDataKeyValueSplit.Length == 2) propertiesDictionary.Add(eventDataKeyValueSplit[0], eventDataKeyValueSplit[1]);
        }

        UnityEngine.Debug.Log("Tracking event of type {" + eventType + "} with data:");
        foreach (KeyValuePair<string, string> kvp in propertiesDictionary)
        {
            UnityEngine.Debug.Log("Key = {" + kvp.Key + "} + Value = {" + kvp.Value + "}");
        }
    }

    public static void InitializePluginMixpanelCallback()
    {
        UnityEngine.Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        mixpanel_delegate = new MixpanelCallbackDelegate(MixpanelCallbackFunction);
        SetMixpanelCallbackFunction(Marshal.GetFunctionPointerForDelegate(mixpanel_delegate));
    }
}
