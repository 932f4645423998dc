using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Newtonsoft.Json.Linq;
 
 #if WIN32 || WIN64 ||UNITY_STANDALONE_WIN

public class NativeWindows
{

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MyDelegate(string str);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AudioStreamCallbackDelegate(int status, string data);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NativeAudioRecordingCallbackDelegate(int status, string data);

    public const string MELVOTRA_AUDIO_LIBRARY_NAME = "MelvotraAudio";

    [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
    public static extern void SetDebugFunction(IntPtr fp);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioInitialize(string temporaryFolderPath, bool enableAAudio);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetPitchQualityBehaviour(bool pitchHighQualityCaseDefault, bool pitchHighQualityCaseTimeStretchingAndPitchShifting);


        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioLoadSingleTrack(string path);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioLoadMultiTrack(string path_00, string path_01, string path_02, string path_03, string path_04, string path_05, string path_06, string path_07, string path_08, string path_09, string path_10, string path_11, string path_12, string path_13, string path_14, string path_15);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioUnload();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioResetIO();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStartIO();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStopIO();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioDestroyIO();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetRate(float rate);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetPitchShift(int pitchShift);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetAudioFileConcertPitch(float audioFileConcertPitch);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetPlaybackConcertPitch(float playbackConcertPitch);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetTime(float time);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioUpdateState(int audioAccompanimentEnabled, int audioCountInEnabled);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioPlay();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioPause();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern float NativeAudioSyncTime(float time);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern float NativeAudioMetronomeSyncTime(float time);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetLatency(float latency);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetLoop(float loopStartTime, float loopEndTime);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioChangeLoopState(int state);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetVolumeOfTrack(int track, float volume);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern int NativeAudioPollTriggerEvent();
        
        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetCountInParameters(float tempo, int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInCountInLoop, float countInDuration, float preMeasureTimeInBeats, float initialCountInDuration, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern int NativeAudioPollCountInEnd();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern int NativeAudioPollCountInBeat();
        
        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioSetMetronomeParameters(int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInMetronomeLoop, float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats, string tickPath, string tockPath);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioUpdateMetronomeParameters(float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioToggleLoopingMetronome(int enabled);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStartMetronomePlayback(bool intelligentStartPositionAndNotNextPossible, bool initialAndNotLoopedStart);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioUpdateMetronomeDurationOfBeat(float durationOfBeat);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern int NativeAudioPollMetronomeLoopEnd();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStreamLoad(string path);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStreamUnload();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStreamStart();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStreamStop();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern float NativeAudioStreamGetDurationMs();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern float NativeAudioStreamGetPositionMs();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioStreamSetCallbackFunction(IntPtr fp);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingInitialize(float recordingLengthSeconds);

    [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
    public static extern void NativeAudioRecordingUnload();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingStart();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingStop();
    [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
    public static extern void NativeAudioRecordingDeactivateMicrophone();


        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingPreviewStart();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingPreviewStop();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingSetPreviewPosition(float percent);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern float NativeAudioRecordingGetPreviewPosition();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingSetBackingTrackVolume(float volume);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingSetMicrophoneTrackVolume(float volume);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(float latencyMs);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern float NativeAudioRecordingGetRecordingDurationMs();

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingExportAudioFile(string audioFile);

        [DllImport(MELVOTRA_AUDIO_LIBRARY_NAME)]
        public static extern void NativeAudioRecordingSetCallbackFunction(IntPtr fp);

    public struct RECT
    {
        public int Left;        // x position of upper-left corner
        public int Top;         // y position of upper-left corner
        public int Right;       // x position of lower-right corner
        public int Bottom;      // y position of lower-right corner
    }

    [DllImport("user32")]
    public static extern int GetClientRect(int hwnd, ref RECT lpRect);
    [DllImport("user32")]
    public static extern int GetWindowRect(int hwnd, ref RECT lpRect);

    [DllImport("user32")]
    public static extern int SetWindowPos(int hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

    [DllImport("user32.dll")]
    public static extern int FindWindow(string lpClassName, string lpWindowName);

    static IntPtr log_delegate_ptr;

    // Native code holds only function pointers, so the delegates are kept alive here.
    static MyDelegate log_delegate;
    static AudioStreamCallbackDelegate audio_stream_delegate;
    static NativeAudioRecordingCallbackDelegate audio_recording_delegate;

    [AOT.MonoPInvokeCallback(typeof(MyDelegate))]
    private static void CallBackFunction(string str)
    {
        Debug.Log("MelvotraAudio: " + str);
    }

    public static void InitializePluginDebugLogCallback()
    {
        Debug.Log("Initializing windows plugin callback.");

        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);

        log_delegate = new MyDelegate(CallBackFunction);
        log_delegate_ptr = Marshal.GetFunctionPointerForDelegate(log_delegate);

        SetDebugFunction(log_delegate_ptr);
    }

    public static Vector2 GetTaskBarSize()
    {
        NativeWindows.RECT notificationBarRect = new NativeWindows.RECT();
        NativeWindows.GetWindowRect(NativeWindows.FindWindow("Shell_traywnd", ""), ref notificationBarRect);

        return new Vector2((float)(notificationBarRect.Right - notificationBarRect.Left), (float)(notificationBarRect.Bottom - notificationBarRect.Top));
    }

    public static int GetWindowTopBarHeight()
    {
        NativeWindows.RECT clientRect = new NativeWindows.RECT();
        NativeWindows.RECT windowRect = new NativeWindows.RECT();

        if (NativeWindows.GetClientRect(NativeWindows.FindWindow(null, "MelvotraPC"), ref clientRect) == 0)
        {
            return 0;
        }

        if (NativeWindows.GetWindowRect(NativeWindows.FindWindow(null, "MelvotraPC"), ref windowRect) == 0)
        {
            return 0;
        }

        return windowRect.Bottom - windowRect.Top - (clientRect.Bottom - clientRect.Top) - (windowRect.Right - windowRect.Left - (clientRect.Right - clientRect.Left)) / 2;
    }

    public static void SetWindowPos(int x, int y, int cx, int cy)
    {
        NativeWindows.RECT rect = new NativeWindows.RECT();
        NativeWindows.GetClientRect(NativeWindows.FindWindow(null, "MelvotraPC"), ref rect);
        NativeWindows.SetWindowPos(NativeWindows.FindWindow(null, "MelvotraPC"), 0, x, y, cx, cy, 0);
    }

    public static void ClientRectTest()
    {
        NativeWindows.RECT clientRect = new NativeWindows.RECT();
        NativeWindows.RECT windowRect = new NativeWindows.RECT();

        NativeWindows.GetClientRect(NativeWindows.FindWindow(null, "MelvotraPC"), ref clientRect);
        NativeWindows.GetWindowRect(NativeWindows.FindWindow(null, "MelvotraPC"), ref windowRect);

        NativeWrapper.ShowAlert(windowRect.Left + ", " + windowRect.Right + ", " + windowRect.Top + ", " + windowRect.Bottom,
            clientRect.Left + ", " + clientRect.Right + ", " + clientRect.Top + ", " + clientRect.Bottom);
    }

    [AOT.MonoPInvokeCallback(typeof(AudioStreamCallbackDelegate))]
    private static void AudioStreamCallback(int status, string data)
    {
        Debug.Log("AudioStreamCallback: status=" + status + ", data=" + data);

        PreviewPlayerBehaviour.AudioStateCallback(status, data);
    }

    public static void InitializeAudioStreamCallback()
    {
        Debug.Log("Initializing audio stream callback.");

        audio_stream_delegate = new AudioStreamCallbackDelegate(AudioStreamCallback);
        NativeAudioStreamSetCallbackFunction(Marshal.GetFunctionPointerForDelegate(audio_stream_delegate));
    }

    [AOT.MonoPInvokeCallback(typeof(NativeAudioRecordingCallbackDelegate))]
    private static void NativeAudioRecordingCallback(int status, string data)
    {
        NativeWrapper.NativeAudioRecordingCallback(status, data);
    }

    public static void InitializeNativeAudioRecordingCallback()
    {
        Debug.Log("Initializing audio recording callback.");

        audio_recording_delegate = new NativeAudioRecordingCallbackDelegate(NativeAudioRecordingCallback);
        NativeAudioRecordingSetCallbackFunction(Marshal.GetFunctionPointerForDelegate(audio_recording_delegate));
    }
}

#endif
