/*
 * Every Debug call goes through one shared Logger, which filters by log type and passes the text
 * to DebugLogHandler. DebugLogHandler writes a prefixed line to standard output, then raises
 * Application's log event.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum LogOption { None = 0, NoStacktrace = 1 }
    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        /// <summary>
        /// When filterLogType is set to Exception, every log type passes here, whereas Unity then
        /// lets only exceptions through.
        /// </summary>
        public bool IsLogTypeAllowed(LogType logType)
            => logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);
        private static string S(object message) => message == null ? "Null" : (message is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : message.ToString());
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", S(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", S(message)); }
        public void Log(LogType logType, string tag, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}: {1}", tag, S(message)); }
        public void Log(LogType logType, string tag, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}: {1}", tag, S(message)); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag, message);
        public void Log(string tag, object message, Object context) => Log(LogType.Log, tag, message, context);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag, message);
        public void LogWarning(string tag, object message, Object context) => Log(LogType.Warning, tag, message, context);
        public void LogError(string tag, object message) => Log(LogType.Error, tag, message);
        public void LogError(string tag, object message, Object context) => Log(LogType.Error, tag, message, context);
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) { if (logEnabled) logHandler.LogException(exception, null); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    internal sealed class DebugLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
            => Debug.Write(logType, args == null || args.Length == 0 ? format : string.Format(format, args), null);

        public void LogException(Exception exception, Object context) => Debug.WriteException(exception);
    }

    /// <summary>Writes to the console (stdout) and raises Application.logMessageReceived(Threaded).</summary>
    public static class Debug
    {
        private static readonly object s_Lock = new object();
        [ThreadStatic] private static int s_Depth;
        private static readonly Logger s_Logger = new Logger(new DebugLogHandler());

        public static ILogger unityLogger => s_Logger;
        /// <summary>
        /// Always false here, while Unity reports true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }
        public static bool developerConsoleEnabled { get; set; }

        private static string ToText(object message)
        {
            if (message == null) return "Null";
            if (message is IFormattable f) return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            return message.ToString();
        }

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Log, context, format, args);
        /// <summary>
        /// The logOptions argument is ignored, so NoStacktrace does not suppress the stack trace as
        /// it does in Unity.
        /// </summary>
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => s_Logger.LogFormat(logType, context, format, args);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);
        public static void LogAssertion(object message) => s_Logger.Log(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => s_Logger.Log(LogType.Assert, message, context);
        public static void LogAssertionFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Assert, format, args);

        [Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        [Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        [Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, string message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        [Conditional("UNITY_ASSERTIONS")] public static void Assert(bool condition, object message, Object context) { if (!condition) s_Logger.Log(LogType.Assert, message, context); }
        [Conditional("UNITY_ASSERTIONS")] public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) s_Logger.LogFormat(LogType.Assert, format, args); }

        /// <summary>Pauses the editor in Unity; does nothing in a player.</summary>
        public static void Break() { }
        public static void DebugBreak() { }
        public static void ClearDeveloperConsole() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }

        internal static void WriteException(Exception exception)
        {
            if (exception == null) { Write(LogType.Exception, "NullReferenceException: exception is null", ""); return; }
            string condition = exception.GetType().Name + ": " + exception.Message;
            string stack = exception.StackTrace ?? "";
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                stack += "\nRethrow as " + inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace;
            Write(LogType.Exception, condition, stack);
        }

        internal static void Write(LogType type, string message, string stackTrace)
        {
            message ??= "Null";
            string prefix = type switch
            {
                LogType.Warning => "[Warning] ",
                LogType.Error => "[Error] ",
                LogType.Assert => "[Assert] ",
                LogType.Exception => "[Exception] ",
                _ => "",
            };
            lock (s_Lock)
            {
                try
                {
                    Console.Out.WriteLine(prefix + message);
                    if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
                }
                catch (Exception) { }
            }
            if (s_Depth > 2) return;
            s_Depth++;
            try
            {
                if (stackTrace == null && Application.HasLogListeners && Application.GetStackTraceLogType(type) != StackTraceLogType.None)
                    stackTrace = new StackTrace(3, false).ToString();
                Application.RaiseLog(message, stackTrace ?? "", type);
            }
            finally
            {
                s_Depth--;
            }
        }
    }
}
