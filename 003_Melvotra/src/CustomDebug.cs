using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes the app log to a file under persistentDataPath. Each run starts a new file; the one of
/// the run before is kept as PrevLogFilePath, so the user can open it from the app.
/// </summary>
public static class CustomDebug
{
    private const string LogFolderName = "Logs";
    private const string LogFileName = "log.txt";
    private const string PrevLogFileName = "log_prev.txt";

    private static StreamWriter logWriter;

    public static string PrevLogFilePath { get; private set; }

    /// <summary>
    /// Only the first call of a run opens the file; later calls (every scene that starts) do
    /// nothing.
    /// </summary>
    public static void Initialize()
    {
        if (logWriter != null)
        {
            return;
        }

        string folder = Path.Combine(Application.persistentDataPath, LogFolderName);
        Directory.CreateDirectory(folder);
        string logFilePath = Path.Combine(folder, LogFileName);
        PrevLogFilePath = Path.Combine(folder, PrevLogFileName);
        if (File.Exists(logFilePath))
        {
            File.Copy(logFilePath, PrevLogFilePath, true);
        }

        logWriter = new StreamWriter(logFilePath, false) { AutoFlush = true };
        logWriter.WriteLine("Log started " + DateTime.UtcNow.ToString("s") + " UTC, version " + Application.version);
        Application.logMessageReceived += OnLogMessageReceived;
    }

    private static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
    {
        logWriter.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + type + "] " + condition);
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
        {
            logWriter.WriteLine(stackTrace);
        }
    }

    /// <summary>
    /// Shortens long text for the log. With includeMidle the start and the end are kept around a
    /// marker; without it only the start is kept.
    /// </summary>
    public static string Truncate(string text, int maxLength = 2000, bool includeMidle = true)
    {
        if (text == null || text.Length <= maxLength)
        {
            return text;
        }

        string marker = " ...(" + (text.Length - maxLength) + " chars cut)... ";
        if (includeMidle)
        {
            int head = maxLength / 2;
            return text.Substring(0, head) + marker + text.Substring(text.Length - (maxLength - head));
        }
        return text.Substring(0, maxLength) + marker;
    }
}
