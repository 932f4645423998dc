using System;
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only (Unity has no such class): the frame loop that the start programs and the tests drive.
    /// Single-threaded; installs a SynchronizationContext on the calling thread so await continuations
    /// resume inside the loop, as in Unity.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Game seconds added to Time.time per frame.</summary>
        public static float FrameStep = 0.02f;

        /// <summary>Whether Application.Quit() was called (and not refused by Application.wantsToQuit).</summary>
        public static bool QuitRequested => Engine.s_QuitRequested;

        internal static Action s_Updating;
        internal static Action s_LateUpdating;

        /// <summary>Stand-in hook: raised every frame after the MonoBehaviour Updates, before coroutines resume.</summary>
        public static event Action Updating { add => s_Updating += value; remove => s_Updating -= value; }

        /// <summary>Stand-in hook: raised every frame after the LateUpdates.</summary>
        public static event Action LateUpdating { add => s_LateUpdating += value; remove => s_LateUpdating -= value; }

        /// <summary>Stand-in hook: raised at the end of Reset(), after every object was cleared.</summary>
        public static event Action AfterReset;

        /// <summary>Runs one frame: posted work, Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, deferred Destroy, scene loads; then time advances.</summary>
        public static void Step() => Engine.Step();

        /// <summary>Steps until done() (checked after each frame) or the wall-clock timeout; returns done().</summary>
        public static bool RunUntil(Func<bool> done, double timeoutSeconds = 30)
        {
            if (done == null) throw new ArgumentNullException(nameof(done));
            var sw = Stopwatch.StartNew();
            for (long frames = 1; ; frames++)
            {
                Engine.Step();
                if (done()) return true;
                if (sw.Elapsed.TotalSeconds >= timeoutSeconds) return done();
                Pace(sw, frames);
            }
        }

        /// <summary>Steps until Application.Quit() was called or the wall-clock timeout.</summary>
        public static void Run(double timeoutSeconds = double.PositiveInfinity)
        {
            var sw = Stopwatch.StartNew();
            for (long frames = 1; !Engine.s_QuitRequested; frames++)
            {
                Engine.Step();
                if (Engine.s_QuitRequested) break;
                if (sw.Elapsed.TotalSeconds >= timeoutSeconds) break;
                Pace(sw, frames);
            }
        }

        // Frames keep to real time, as in Unity: a frame starts no sooner than FrameStep after the one before,
        // so game-time waits and timeouts last as long as they say.
        private static void Pace(Stopwatch sw, long frames)
        {
            double ahead = frames * FrameStep - sw.Elapsed.TotalSeconds;
            if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }

        /// <summary>
        /// For tests: destroys every object (DontDestroyOnLoad ones too) without messages; clears coroutines,
        /// the quit flag, Time and the frame count, Application.OpenedURLs, the PlayerPrefs cache, Screen and
        /// the registered scene builders.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
            var h = AfterReset;
            if (h != null)
                foreach (Action a in h.GetInvocationList())
                {
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
        }

        /// <summary>Stand-in helper: sends OnApplicationFocus(hasFocus) to the active behaviours, as the OS focus change would.</summary>
        public static void SendApplicationFocus(bool hasFocus) => Engine.SendToBehaviours(t => t.OnApplicationFocus, new object[] { hasFocus });

        /// <summary>Stand-in helper: sends OnApplicationPause(paused) to the active behaviours.</summary>
        public static void SendApplicationPause(bool paused) => Engine.SendToBehaviours(t => t.OnApplicationPause, new object[] { paused });
    }

    public static class Time
    {
        private static double s_Time;
        private static double s_UnscaledTime;
        private static double s_LevelLoadTime;
        private static int s_FrameCount;
        private static float s_TimeScale = 1f;
        private static Stopwatch s_Clock = Stopwatch.StartNew();
        internal static bool s_InFixedTimeStep;

        public static float time => (float)s_Time;
        public static double timeAsDouble => s_Time;
        public static float deltaTime => s_InFixedTimeStep ? fixedDeltaTime : EngineLoop.FrameStep * s_TimeScale;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float unscaledDeltaTime => EngineLoop.FrameStep;
        public static float smoothDeltaTime => deltaTime;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoadTime);
        public static double timeSinceLevelLoadAsDouble => s_Time - s_LevelLoadTime;
        public static float fixedTime => (float)s_Time;
        public static double fixedTimeAsDouble => s_Time;
        public static float fixedUnscaledTime => (float)s_UnscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        public static int captureFramerate { get; set; }
        public static float captureDeltaTime { get; set; }
        public static bool inFixedTimeStep => s_InFixedTimeStep;
        public static int frameCount => s_FrameCount;
        public static int renderedFrameCount => s_FrameCount;

        /// <summary>Real seconds since the start (or since EngineLoop.Reset).</summary>
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = Math.Max(0f, value);
        }

        internal static void AdvanceFrame()
        {
            double step = (double)(decimal)EngineLoop.FrameStep;
            s_Time += step * s_TimeScale;
            s_UnscaledTime += step;
            s_FrameCount++;
        }

        internal static void MarkLevelLoad() => s_LevelLoadTime = s_Time;

        internal static void ResetTime()
        {
            s_Time = 0;
            s_UnscaledTime = 0;
            s_LevelLoadTime = 0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_InFixedTimeStep = false;
            s_Clock = Stopwatch.StartNew();
        }
    }
}
