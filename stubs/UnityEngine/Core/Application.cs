/*
 * The static Application class with fixed identity values. It routes log callbacks to the loop
 * thread, and Quit runs the wantsToQuit handlers in order before asking the engine loop to stop.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, FlashPlayer = 15,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, MetroPlayerX86 = 18, WSAPlayerX86 = 18, MetroPlayerX64 = 19,
        WSAPlayerX64 = 19, MetroPlayerARM = 20, WSAPlayerARM = 20, WP8Player = 21, BlackBerryPlayer = 22, TizenPlayer = 23,
        PSP2 = 24, PS4 = 25, PSM = 26, XboxOne = 27, SamsungTVPlayer = 28, WiiU = 30, tvOS = 31, Switch = 32, Lumin = 33,
        Stadia = 34, CloudRendering = 35, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38, EmbeddedLinuxArm64 = 39,
        EmbeddedLinuxArm32 = 40, EmbeddedLinuxX64 = 41, EmbeddedLinuxX86 = 42, LinuxServer = 43, WindowsServer = 44, OSXServer = 45,
        VisionOS = 47,
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }
    public enum ApplicationSandboxType { Unknown = 0, NotSandboxed = 1, Sandboxed = 2, SandboxBroken = 3 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42, Hindi = 43,
        [Obsolete("Use SystemLanguage.Hungarian instead")] Hugarian = 18,
    }

    /// <summary>
    /// Paths are folders under MELVOTRA_HOME (default: &lt;temp&gt;/melvotra-home), read at each access and created
    /// when read. OpenURL records the URL in <see cref="OpenedURLs"/>; Quit asks the EngineLoop to stop.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        /// <summary>Stand-in only: every URL passed to OpenURL, in order (cleared by EngineLoop.Reset).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        private static readonly Dictionary<LogType, StackTraceLogType> s_StackTraceTypes = new Dictionary<LogType, StackTraceLogType>();
        private static LogCallback s_LogHandler;
        private static LogCallback s_LogHandlerThreaded;

        public static event LogCallback logMessageReceived { add => s_LogHandler += value; remove => s_LogHandler -= value; }
        public static event LogCallback logMessageReceivedThreaded { add => s_LogHandlerThreaded += value; remove => s_LogHandlerThreaded -= value; }
        public static event LowMemoryCallback lowMemory;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event Action unloading;
        public static event Action<bool> focusChanged;
        public static event Action<string> deepLinkActivated;
        public static event Action onBeforeRender;

        internal static bool HasLogListeners => s_LogHandler != null || s_LogHandlerThreaded != null;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var threaded = s_LogHandlerThreaded;
            if (threaded != null)
                foreach (LogCallback cb in threaded.GetInvocationList())
                {
                    try { cb(condition, stackTrace, type); } catch (Exception) { }
                }
            var handler = s_LogHandler;
            if (handler == null) return;
            // As in Unity, logMessageReceived is raised on the main (loop) thread only: a log written on
            // another thread reaches it at the start of the next frame.
            var loop = Engine.s_LoopThread;
            if (loop != null && loop != System.Threading.Thread.CurrentThread)
            {
                Engine.s_Context.Post(_ => RaiseMain(condition, stackTrace, type), null);
                return;
            }
            RaiseMain(condition, stackTrace, type);
        }

        private static void RaiseMain(string condition, string stackTrace, LogType type)
        {
            var handler = s_LogHandler;
            if (handler == null) return;
            foreach (LogCallback cb in handler.GetInvocationList())
            {
                try { cb(condition, stackTrace, type); } catch (Exception) { }
            }
        }

        // ---- paths ----

        /// <summary>The root folder: MELVOTRA_HOME or &lt;temp&gt;/melvotra-home.</summary>
        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("MELVOTRA_HOME");
                if (string.IsNullOrWhiteSpace(root)) root = Path.Combine(Path.GetTempPath(), "melvotra-home");
                return Path.GetFullPath(root);
            }
        }

        private static string Ensure(string path)
        {
            try { Directory.CreateDirectory(path); } catch (Exception) { }
            return path;
        }

        public static string persistentDataPath => Ensure(Path.Combine(Root, "persistent"));
        public static string dataPath => Ensure(Path.Combine(Root, "App", "Data"));
        public static string temporaryCachePath => Ensure(Path.Combine(Root, "cache"));
        public static string streamingAssetsPath => Ensure(Path.Combine(dataPath, "StreamingAssets"));
        public static string consoleLogPath => Path.Combine(Root, "Player.log");
        public static string absoluteURL => "";

        // ---- identity ----

        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isBatchMode => false;
        public static bool isFocused => true;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => true;
        public static string version => "5.1.13.1";
        public static string identifier => "com.melvotra.app";
        public static string productName => "Melvotra";
        public static string companyName => "Melvotra";
        public static string unityVersion => "2022.3.20f1";
        public static string buildGUID => "00000000000000000000000000000000";
        public static string cloudProjectId => "";
        public static string installerName => "";
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
        public static ApplicationSandboxType sandboxType => ApplicationSandboxType.NotSandboxed;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>
        /// Always reports a local network in this stub, and never checks the connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>From MELVOTRA_LANGUAGE (a SystemLanguage name, case-insensitive), else English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("MELVOTRA_LANGUAGE");
                if (!string.IsNullOrWhiteSpace(v) && Enum.TryParse(v.Trim(), true, out SystemLanguage lang) && !int.TryParse(v.Trim(), out _))
                    return lang;
                return SystemLanguage.English;
            }
        }

        // ---- actions ----

        /// <summary>Logs "OpenURL: url" and records it in OpenedURLs; no browser is started.</summary>
        public static void OpenURL(string url)
        {
            lock (OpenedURLs) OpenedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            var w = wantsToQuit;
            if (w != null)
                foreach (Func<bool> f in w.GetInvocationList())
                {
                    bool ok = true;
                    try { ok = f(); } catch (Exception e) { Debug.LogException(e); }
                    if (!ok) return;
                }
            ExitCode = exitCode;
            Engine.RequestQuit();
        }

        /// <summary>Stand-in only: the exit code passed to Quit.</summary>
        public static int ExitCode { get; private set; }

        /// <summary>
        /// In this stub this takes the full Quit path, including wantsToQuit and the exit request.
        /// Unity's Unload unloads the runtime without quitting the process.
        /// </summary>
        public static void Unload() => Quit();

        private static System.Threading.CancellationTokenSource s_ExitCts = new System.Threading.CancellationTokenSource();

        /// <summary>Cancelled when the application quits (and, in the stand-in, at EngineLoop.Reset).</summary>
        public static System.Threading.CancellationToken exitCancellationToken => s_ExitCts.Token;

        internal static void CancelExitToken()
        {
            var old = s_ExitCts;
            s_ExitCts = new System.Threading.CancellationTokenSource();
            try { old.Cancel(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void RaiseQuitting()
        {
            try { s_ExitCts.Cancel(); } catch (Exception e) { Debug.LogException(e); }
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        [Obsolete("Application.ExternalCall is deprecated. See https://docs.unity3d.com/Manual/webgl-interactingwithbrowserscripting.html for alternatives.")]
        public static void ExternalCall(string functionName, params object[] args) { }

        [Obsolete("Application.ExternalEval is deprecated.")]
        public static void ExternalEval(string script) { }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation(true);
        /// <summary>
        /// Every authorization is reported as granted here. No advertising ID request is ever
        /// started.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => true;
        public static bool IsPlaying(Object obj) => true;
        public static string[] GetBuildTags() => new string[0];
        public static bool HasProLicense() => true;

        public static StackTraceLogType GetStackTraceLogType(LogType logType)
        {
            lock (s_StackTraceTypes)
                return s_StackTraceTypes.TryGetValue(logType, out var t) ? t : StackTraceLogType.ScriptOnly;
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            lock (s_StackTraceTypes) s_StackTraceTypes[logType] = stackTraceType;
        }

        /// <summary>
        /// This leaves stack-trace settings, event subscribers and runInBackground as they are.
        /// </summary>
        internal static void ResetState()
        {
            lock (OpenedURLs) OpenedURLs.Clear();
            targetFrameRate = -1;
            ExitCode = 0;
        }
    }
}
