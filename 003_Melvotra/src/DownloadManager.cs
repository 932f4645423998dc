using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Downloads images (covers, masterpiece and product headers) in a queue, a few at a time, and
/// hands each texture to the callback given with it; a failed download hands null. Recently
/// downloaded textures are kept for reuse. Also holds the text helpers that clean server replies
/// and user input.
/// </summary>
public class DownloadManager : PersistentSingletonPrefab<DownloadManager>
{
    private const int MaxParallelDownloads = 4;
    private const int DefaultCacheSize = 100;

    private class DownloadItem
    {
        public int Id;
        public string Url;
        public Action<Texture2D> Callback;
        public Coroutine Coroutine;
        public TextureRequest Request;
    }

    private readonly List<DownloadItem> waitingDownloads = new List<DownloadItem>();
    private readonly List<DownloadItem> runningDownloads = new List<DownloadItem>();
    /// <summary>
    /// Cached textures by URL; the order list holds the URLs from the oldest to the newest.
    /// </summary>
    private readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();
    private readonly List<string> cacheOrder = new List<string>();
    private int nextDownloadId;
    private int minCacheSize = DefaultCacheSize;
    private bool isInternetAvailable = true;

    /// <summary>
    /// How many of the latest textures stay cached; -1 keeps none and drops the cache at once,
    /// as the shop does when it closes.
    /// </summary>
    public int MinCacheSize
    {
        get => minCacheSize;
        set
        {
            minCacheSize = value;
            TrimCache();
        }
    }

    /// <summary>
    /// Queues the download and returns its id (0 or more), which StopDownload takes. The callback
    /// runs in a later frame, also for a cached texture.
    /// </summary>
    public int Download(string url, Action<Texture2D> callback)
    {
        var item = new DownloadItem { Id = nextDownloadId++, Url = url, Callback = callback };
        waitingDownloads.Add(item);
        StartWaitingDownloads();
        return item.Id;
    }

    /// <summary>
    /// The callback of a stopped download never runs. Unknown or finished ids are ignored.
    /// </summary>
    public void StopDownload(int downloadId)
    {
        waitingDownloads.RemoveAll(item => item.Id == downloadId);
        var runningItem = runningDownloads.Find(item => item.Id == downloadId);
        if (runningItem != null)
        {
            CancelRunningDownload(runningItem);
            StartWaitingDownloads();
        }
    }

    /// <summary>
    /// Drops every queued and running download, e.g. before a new search fills the shop again.
    /// </summary>
    public void ClearDownloadList()
    {
        waitingDownloads.Clear();
        foreach (var item in runningDownloads.ToArray())
        {
            CancelRunningDownload(item);
        }
    }

    /// <summary>
    /// Sent by NetworkManagerBehaviour; queued downloads wait while the connection is lost.
    /// </summary>
    private void OnInternetNotAvailable()
    {
        isInternetAvailable = false;
    }

    private void OnInternetAvailable()
    {
        isInternetAvailable = true;
        StartWaitingDownloads();
    }

    private void StartWaitingDownloads()
    {
        while (isInternetAvailable && waitingDownloads.Count > 0 && runningDownloads.Count < MaxParallelDownloads)
        {
            var item = waitingDownloads[0];
            waitingDownloads.RemoveAt(0);
            runningDownloads.Add(item);
            item.Coroutine = StartCoroutine(DownloadCoroutine(item));
        }
    }

    private IEnumerator DownloadCoroutine(DownloadItem item)
    {
        Texture2D texture;
        if (cache.TryGetValue(item.Url, out texture))
        {
            yield return null;
        }
        else
        {
            item.Request = new TextureRequest(this, item.Url, "DownloadManager");
            yield return item.Request.coroutine;

            texture = item.Request.Result == UnityWebRequest.Result.Success ? item.Request.Texture : null;
            if (texture == null)
            {
                Debug.Log("DownloadManager: could not download " + item.Url + ": " + item.Request.Error);
            }
            else
            {
                AddToCache(item.Url, texture);
            }
            item.Request.Dispose();
        }

        runningDownloads.Remove(item);
        StartWaitingDownloads();
        item.Callback(texture);
    }

    private void CancelRunningDownload(DownloadItem item)
    {
        if (item.Coroutine != null)
        {
            StopCoroutine(item.Coroutine);
        }
        item.Request?.Dispose();
        runningDownloads.Remove(item);
    }

    private void AddToCache(string url, Texture2D texture)
    {
        cache[url] = texture;
        cacheOrder.Remove(url);
        cacheOrder.Add(url);
        TrimCache();
    }

    /// <summary>
    /// Dropped textures are not destroyed, since an image may still show them.
    /// </summary>
    private void TrimCache()
    {
        while (cacheOrder.Count > Mathf.Max(minCacheSize, 0))
        {
            cache.Remove(cacheOrder[0]);
            cacheOrder.RemoveAt(0);
        }
    }

    #region Text helpers

    /// <summary>
    /// Turns \uXXXX escapes into their characters and the HTML entities and tags the server sends
    /// into plain text; null gives "".
    /// </summary>
    public static string FixCharacterEncoding(string input)
    {
        if (input == null)
        {
            return "";
        }
        return new Regex("\\\\[uU]([0-9A-Fa-f]{4})").Replace(input, (Match match) => ((char)int.Parse(match.Value.Substring(2), NumberStyles.HexNumber)).ToString()).Replace("&#8211;", "-").Replace("&rsquo;", "'")
            .Replace("&lsquo;", "'")
            .Replace("&laquo;", "\"")
            .Replace("&raquo;", "\"")
            .Replace("&nbsp;", " ")
            .Replace("<p>", "")
            .Replace("\\/", "/")
            .Replace("<br />", "\n")
            .Replace("<br/>", "\n")
            .Replace("<br>", "\n")
            .Replace("</p>", "\n")
            .Replace("\\n", "");
    }

    /// <summary>
    /// For a URL, percent-encodes spaces and non-ASCII characters and keeps its structure, so
    /// names like "Für Elise.jpg" can be requested; existing escapes stay, so a second call changes
    /// nothing. Any other text is escaped whole, so it can go into a URL or a quoted value. Null
    /// and "" come back as they are: requests are built from them before their own blank check.
    /// </summary>
    public static string MakeFriendlyURL(string url, bool isURL = true)
    {
        if (string.IsNullOrEmpty(url))
        {
            return url;
        }
        if (!isURL)
        {
            return Uri.EscapeDataString(url);
        }

        var result = new StringBuilder(url.Length);
        for (int i = 0; i < url.Length; i++)
        {
            char c = url[i];
            if (c > ' ' && c < 127 && c != '"')
            {
                result.Append(c);
                continue;
            }

            // A surrogate pair is one character and is encoded as one.
            int length = char.IsSurrogatePair(url, i) ? 2 : 1;
            foreach (byte b in Encoding.UTF8.GetBytes(url.Substring(i, length)))
            {
                result.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            i += length - 1;
        }
        return result.ToString();
    }

    /// <summary>
    /// Comment box titles and descriptions go into a JSON string written by hand, so backslashes
    /// and quotes are escaped.
    /// </summary>
    public static string ProcessCBDescription(string text)
    {
        return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// Characters a folder path or a file name cannot hold are removed; "&gt;" separates nested
    /// folders. Stored folder names use "_" for spaces, which the views turn back into spaces.
    /// </summary>
    public static string ProcessFolderName(string folderName, bool replaceSpaces)
    {
        string result = RemoveCharacters(folderName, "><\\/:*?\"").Trim();
        return replaceSpaces ? result.Replace(" ", "_") : result;
    }

    /// <summary>
    /// Cleans a recording or annotation sheet name: characters a file name cannot hold are removed,
    /// spaces become "_" when asked (recording names become part of file names) and an empty
    /// result gives the default name.
    /// </summary>
    public static string ProcessRecordingName(string recordingName, bool replaceSpaces, string defaultName)
    {
        string result = RemoveCharacters(recordingName, "|><\\/:*?\"").Trim();
        if (result == "")
        {
            return defaultName;
        }
        return replaceSpaces ? result.Replace(" ", "_") : result;
    }

    /// <summary>
    /// The shown text is what gets stored, and the sheet JSON is written by hand, so double quotes
    /// become single quotes and backslashes are removed.
    /// </summary>
    public static string ProcessTextAnnotation(string text)
    {
        return text.Replace("\"", "'").Replace("\\", "");
    }

    private static string RemoveCharacters(string text, string characters)
    {
        var result = new StringBuilder(text.Length);
        foreach (char c in text)
        {
            if (characters.IndexOf(c) < 0 && !char.IsControl(c))
            {
                result.Append(c);
            }
        }
        return result.ToString();
    }

    #endregion
}
