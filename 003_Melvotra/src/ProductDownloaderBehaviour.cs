using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps My Scores (the cabinet): the stored items in Cabinet.xml under the root folder, their
/// folders, covers, recordings and videos. It downloads a score's files into the root folder
/// (one folder per song, described by its StudioData.xml), opens scores in the studio, and holds
/// the score that is open. It also gives every web call its error checks.
/// </summary>
public class ProductDownloaderBehaviour : PersistentSingletonPrefab<ProductDownloaderBehaviour>
{
    public delegate void ItemAddedToCabinetCallback(bool success, bool isBundle, int songId);

    private const string CabinetFileName = "Cabinet.xml";
    private const string StudioDataFileName = "StudioData.xml";
    private const int MusicTheoryInstrumentId = 291;

    private DebugConfig debug = new DebugConfig();

    /// <summary>
    /// Shown for a cover that is not stored.
    /// </summary>
    public Texture2D ComposerUnknown;

    /// <summary>
    /// The records written to Cabinet.xml; each item of CurrentShoppingItems wraps one of them.
    /// </summary>
    public List<XMLShoppingItem> CurrentXMLShoppingItems;
    public Dictionary<int, ShoppingItem> CurrentShoppingItems = new Dictionary<int, ShoppingItem>();

    // The song open in the studio (set by LoadSong) and its score (set by PreloadLocalScoreCoroutine).
    public int CurrentSongId = -1;
    public bool CurrentSongBySubscription;
    public int CurrentInstrumentId = -1;
    public ShoppingItem CurrentShoppingItem;
    public bool CurrentSongPrintingBlocked;
    public int CurrentScoreId = -1;
    public int CurrentScoreNumberInScoresList = -1;

    private MTTutorialVideoDownloaderBehaviour tutorialVideoDownloader;
    private readonly List<int> downloadQueue = new List<int>();
    private Coroutine downloadCoroutine;
    private UnityWebRequest activeDownload;

    protected override void CustomAwake()
    {
        base.CustomAwake();
        // The tutorial video downloader lives on the same object and reports back through it.
        tutorialVideoDownloader = GetComponent<MTTutorialVideoDownloaderBehaviour>();
        if (tutorialVideoDownloader == null)
        {
            tutorialVideoDownloader = gameObject.AddComponent<MTTutorialVideoDownloaderBehaviour>();
        }
        GenerateCabinetItemsFromXML();
    }

    #region Web replies

    /// <summary>
    /// A reply is an error when the request failed or timed out, or when the server answered
    /// something that is not a JSON object or list (an empty page or an error text). The status
    /// value inside a JSON reply is left to the caller. A failed connection also lets the network
    /// manager show its offline notice again, unless the caller shows its own.
    /// </summary>
    public static bool WWWRHasError(MelvotraRequest tr, bool log = false, bool showNoInternetMessage = true)
    {
        bool connectionFailed = tr.Result != UnityWebRequest.Result.Success;
        if (!connectionFailed && IsJsonReply(tr.Response))
        {
            return false;
        }

        if (log)
        {
            Debug.LogError("ProductDownloaderBehaviour: request error: " + (connectionFailed ? tr.Error : "reply \"" + tr.Response + "\""));
        }
        if (connectionFailed && showNoInternetMessage && BasicObjects.Instance != null && BasicObjects.Instance.ScreenManager != null)
        {
            PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.ResendNoInternetMessage();
        }
        return true;
    }

    public static JSONObject GetJSONObjectIfNoErrors(MelvotraRequest tr)
    {
        return GetJSONObjectIfNoErrors(tr, out _);
    }

    public static JSONObject GetJSONObjectIfNoErrors(MelvotraRequest tr, out string responseText, bool isVerbose = false, bool saveTodiskIfSuccess = false)
    {
        return GetJSONObjectIfNoErrors(tr, out responseText, isVerbose, false, saveTodiskIfSuccess);
    }

    /// <summary>
    /// Returns the parsed reply, or null on an error as WWWRHasError sees it. responseText holds
    /// the reply text either way; with saveTodiskIfSuccess a good reply is also kept as
    /// LastReply.json in the temporary cache folder.
    /// </summary>
    public static JSONObject GetJSONObjectIfNoErrors(MelvotraRequest tr, out string responseText, bool verbose, bool hideNoInternetMessage, bool saveTodiskIfSuccess = false)
    {
        responseText = DownloadManager.FixCharacterEncoding(tr.Response);
        if (WWWRHasError(tr, verbose, !hideNoInternetMessage))
        {
            return null;
        }

        if (saveTodiskIfSuccess)
        {
            File.WriteAllText(Path.Combine(Application.temporaryCachePath, "LastReply.json"), responseText);
        }
        return new JSONObject(responseText);
    }

    private static bool IsJsonReply(string text)
    {
        JSONObject json = new JSONObject(text);
        return json.type == JSONObject.Type.OBJECT || json.type == JSONObject.Type.ARRAY;
    }

    /// <summary>
    /// True when date a (SETTINGS.DATE_FORMAT) is later than date b; a date that does not parse
    /// counts as the earliest.
    /// </summary>
    public static bool CompareScoreDates(string a, string b)
    {
        return ParseDate(a) > ParseDate(b);
    }

    private static DateTime ParseDate(string date)
    {
        return DateTime.TryParseExact(date, SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result) ? result : DateTime.MinValue;
    }

    #endregion

    #region Files

    /// <summary>
    /// Deletes every file and folder inside the directory and keeps the directory.
    /// </summary>
    public static void ClearInsideDirectory(string directory)
    {
        DirectoryInfo info = new DirectoryInfo(directory);
        foreach (FileInfo file in info.GetFiles())
        {
            file.Delete();
        }
        foreach (DirectoryInfo subDirectory in info.GetDirectories())
        {
            subDirectory.Delete(true);
        }
    }

    /// <summary>
    /// The folder the native audio engine gets at start-up, emptied at every start.
    /// </summary>
    public static string GetWindowsTempDirectory()
    {
        return Path.Combine(Application.temporaryCachePath, "MelvotraTemp");
    }

    /// <summary>
    /// On Windows the native engine keeps the files it plays open, so the studio plays copies in
    /// the temporary folder and the stored files stay free to be replaced or deleted.
    /// </summary>
    public static bool ShouldPreloadAudioFileToTempFolder()
    {
        return MyPlatform.PC;
    }

    /// <summary>
    /// The absolute path of a file stored under the root folder (addresses in the studio data are
    /// relative to it).
    /// </summary>
    public string GetMP3SongAddress(string localAddress)
    {
        return Path.Combine(FileUtils.GetRootAddress(), localAddress);
    }

    private static string GetStudioDataPath(int songId)
    {
        return Path.Combine(FileUtils.GetRootAddress(), songId.ToString(CultureInfo.InvariantCulture), StudioDataFileName);
    }

    /// <summary>
    /// Null when the song's files are not stored.
    /// </summary>
    public static XMLStudioData LoadLocalStudioDataById(int songId)
    {
        string path = GetStudioDataPath(songId);
        return File.Exists(path) ? FileUtils.LoadXmlFile<XMLStudioData>(path) : null;
    }

    public static void SaveXmlStudioDataFromSongWithId(XMLStudioData studioData, int songId)
    {
        SaveXml(studioData, GetStudioDataPath(songId));
    }

    private static void SaveXml<T>(T data, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (StreamWriter writer = new StreamWriter(path))
        {
            new XmlSerializer(typeof(T)).Serialize(writer, data);
        }
    }

    private static string ReadLocalText(string localAddress)
    {
        string path = Path.Combine(FileUtils.GetRootAddress(), localAddress ?? "");
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    public bool TextureExists(string localAddress)
    {
        return !string.IsNullOrEmpty(localAddress) && File.Exists(Path.Combine(FileUtils.GetRootAddress(), localAddress));
    }

    /// <summary>
    /// A missing file gives the shared ComposerUnknown texture, which callers must not destroy.
    /// </summary>
    public Texture2D LoadLocalTexture2D(string localAddress)
    {
        if (!TextureExists(localAddress))
        {
            return ComposerUnknown;
        }
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(Path.Combine(FileUtils.GetRootAddress(), localAddress)));
        return texture;
    }

    /// <summary>
    /// Stores a downloaded cover as "songId.png" (the item's ImageAddress), kept as JPEG data when
    /// the source was a JPEG, and refreshes the cached copy.
    /// </summary>
    public void SaveTextureFromCabinet(Texture2D texture, string songId, string url)
    {
        string localAddress = songId + ".png";
        bool isJpeg = url.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || url.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase);
        File.WriteAllBytes(Path.Combine(FileUtils.GetRootAddress(), localAddress), isJpeg ? texture.EncodeToJPG() : texture.EncodeToPNG());
        if (BasicObjects.Instance != null && BasicObjects.Instance.CoverImageLoader != null)
        {
            BasicObjects.Instance.CoverImageLoader.ReloadTexture(localAddress);
        }
    }

    public Texture2D GetFreeScoreCover(string imageAddress)
    {
        return LoadLocalTexture2D(imageAddress);
    }

    public Texture2D GetCoverBySongId(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        return item != null ? LoadLocalTexture2D(item.ImageURL) : ComposerUnknown;
    }

    /// <summary>
    /// Deletes the recording's file and its entry in the song's item.
    /// </summary>
    public bool DeleteRecordingFile(int songId, int recordingId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        RecordingData recording = item?.RecordingsDatas.Find(r => r.Id == recordingId);
        if (recording == null)
        {
            return false;
        }
        DeleteFile(recording.GetAbsoluteLocalAddress());
        item.RecordingsDatas.Remove(recording);
        UpdateXMLWithCurrentXMLShoppingItems();
        return true;
    }

    public bool DeleteVideoFile(int songId, int videoId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        VideoData video = item?.VideosDatas.Find(v => v.Id == videoId);
        if (video == null)
        {
            return false;
        }
        DeleteFile(video.GetAbsoluteLocalAddress());
        item.VideosDatas.Remove(video);
        UpdateXMLWithCurrentXMLShoppingItems();
        return true;
    }

    private static void DeleteFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    #endregion

    #region Cabinet

    /// <summary>
    /// Builds CurrentShoppingItems from the cabinet records, reading Cabinet.xml the first time.
    /// Items already built keep their object (and their views). With checkLocalFiles, download
    /// marks left by an interrupted session are cleared and items whose files are gone count as
    /// not downloaded.
    /// </summary>
    public void GenerateCabinetItemsFromXML(bool checkLocalFiles = true)
    {
        if (CurrentXMLShoppingItems == null)
        {
            CurrentXMLShoppingItems = LoadCabinetFile();
        }

        Dictionary<int, ShoppingItem> items = new Dictionary<int, ShoppingItem>();
        foreach (XMLShoppingItem xmlItem in CurrentXMLShoppingItems)
        {
            // Empty lists are not written to the file, so they come back null.
            xmlItem.Recordings ??= new List<RecordingData>();
            xmlItem.Videos ??= new List<VideoData>();
            xmlItem.Folders ??= new List<ItemFolderData>();
            if (xmlItem.Folders.Count == 0)
            {
                xmlItem.AddToFolder(BasicObjects.DefaultFolderName, 0);
            }
            if (!int.TryParse(xmlItem.Partnership, out _))
            {
                xmlItem.Partnership = "0";
            }

            items[xmlItem.SongId] = CurrentShoppingItems.TryGetValue(xmlItem.SongId, out ShoppingItem existing) && existing.XML == xmlItem
                ? existing
                : new ShoppingItem(xmlItem);
        }
        CurrentShoppingItems.Clear();
        foreach (ShoppingItem item in items.Values)
        {
            CurrentShoppingItems[item.SongId] = item;
        }

        if (!checkLocalFiles)
        {
            return;
        }
        bool changed = false;
        foreach (ShoppingItem item in CurrentShoppingItems.Values)
        {
            if (item.IsDownloadingNow && !downloadQueue.Contains(item.SongId) && tutorialVideoDownloader.DownloadingTutorialVideosForSongId != item.SongId)
            {
                item.IsDownloadingNow = false;
                changed = true;
            }
            if (item.IsProductDownloaded && !File.Exists(GetStudioDataPath(item.SongId)))
            {
                item.IsProductDownloaded = false;
                changed = true;
            }
        }
        if (changed)
        {
            UpdateXMLWithCurrentXMLShoppingItems();
        }
    }

    private static List<XMLShoppingItem> LoadCabinetFile()
    {
        string path = Path.Combine(FileUtils.GetRootAddress(), CabinetFileName);
        if (!File.Exists(path))
        {
            return new List<XMLShoppingItem>();
        }
        try
        {
            return FileUtils.LoadXmlFile<XMLCabinetData>(path).ShoppingItems ?? new List<XMLShoppingItem>();
        }
        catch (InvalidOperationException e)
        {
            // The unreadable file is kept aside rather than overwritten by the next save.
            Debug.LogError("ProductDownloaderBehaviour: cannot read " + path + ": " + e.Message);
            File.Copy(path, path + ".bak", true);
            return new List<XMLShoppingItem>();
        }
    }

    /// <summary>
    /// Writes the cabinet records to Cabinet.xml; every change to a stored item goes through here.
    /// </summary>
    public void UpdateXMLWithCurrentXMLShoppingItems()
    {
        SaveXml(new XMLCabinetData(CurrentXMLShoppingItems), Path.Combine(FileUtils.GetRootAddress(), CabinetFileName));
    }

    public List<ShoppingItem> GetCabinetItems()
    {
        return new List<ShoppingItem>(CurrentShoppingItems.Values);
    }

    public ShoppingItem GetShoppingItem(int songId)
    {
        return CurrentShoppingItems.TryGetValue(songId, out ShoppingItem item) ? item : null;
    }

    public bool CheckIfThisItemIsStored(int songId)
    {
        return CurrentShoppingItems.ContainsKey(songId);
    }

    /// <summary>
    /// A bundle counts as stored when all of its scores are; one whose scores are not known (a
    /// shop cell's in the masterpiece form) when the folder named after it is in the cabinet.
    /// </summary>
    public bool CheckIfItemStored(ShoppingItem item)
    {
        return item.IsBundle ? CheckIfBundleStored(item) : CheckIfThisItemIsStored(item.SongId);
    }

    public bool CheckIfBundleStored(ShoppingItem bundle)
    {
        if (bundle.BundleItemsData == null || bundle.BundleItemsData.Count == 0)
            return BasicObjects.Instance.FoldersManager.CheckIfThisFolderIsInCabinet(bundle.SongName.Get());
        return bundle.BundleItemsData.All(b => CheckIfThisItemIsStored(b.SongId));
    }

    /// <summary>
    /// -1 when the score is not in the cabinet or not downloaded, 0 to 99 while it downloads, 100
    /// when its files are stored.
    /// </summary>
    public int CheckIfThisItemIsInCabinetAndGetDownloadProgress(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        if (item == null)
        {
            return -1;
        }
        if (item.IsDownloadingNow)
        {
            return Mathf.Clamp(Mathf.FloorToInt(item.DownloadProgress * 100), 0, 99);
        }
        return item.IsProductDownloaded && HasLocalFiles(item) ? 100 : -1;
    }

    public VocabularyTerm GetSongNameBySongId(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        return item != null ? item.SongName : new VocabularyTerm();
    }

    public VocabularyTerm GetComposerNameBySongId(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        return item != null ? item.ComposerName : new VocabularyTerm();
    }

    /// <summary>
    /// Adds the free scores offered for the user's instrument, sub-instrument and level that are
    /// not in the cabinet yet. With clearOtherScores, free scores not downloaded are removed first.
    /// </summary>
    public void AddFreeScoresForNewInstrument(bool clearOtherScores)
    {
        if (clearOtherScores)
        {
            foreach (ShoppingItem item in GetCabinetItems().Where(i => FreeScoresManager.CheckIfScoreIsFree(i.SongId) && !i.IsProductDownloaded && !i.IsDownloadingNow))
            {
                RemoveItemFromCabinet(item);
            }
        }

        SettingsManagerBehaviour settings = BasicObjects.Instance.SettingsManager;
        string freeScoresXml = FreeScoresManager.GenerateDefaultXml(settings.GetUserLevelId(), settings.GetUserInstrumentId(), settings.GetUserSubInstrumentId(), CurrentShoppingItems.Keys);
        XMLCabinetData freeScores;
        try
        {
            using (StringReader reader = new StringReader(freeScoresXml))
            {
                freeScores = (XMLCabinetData)new XmlSerializer(typeof(XMLCabinetData)).Deserialize(reader);
            }
        }
        catch (InvalidOperationException e)
        {
            Debug.LogError("ProductDownloaderBehaviour: free scores are not cabinet data: " + e.Message);
            return;
        }

        foreach (XMLShoppingItem xmlItem in freeScores.ShoppingItems.Where(i => !CheckIfThisItemIsStored(i.SongId)))
        {
            xmlItem.BySubscription = false;
            xmlItem.IsProductDownloaded = false;
            xmlItem.IsDownloadingNow = false;
            xmlItem.DownloadDate = DateTime.Now.ToString(SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture);
            CurrentXMLShoppingItems.Add(xmlItem);
        }
        GenerateCabinetItemsFromXML(false);
        UpdateXMLWithCurrentXMLShoppingItems();
    }

    /// <summary>
    /// With removeDownloadedScores every score is undownloaded: its files are deleted and it stays
    /// in the cabinet. Without it, the scores that came with a subscription (not purchased) are
    /// removed from the cabinet.
    /// </summary>
    public void OnClearLocalStorageButtonClick(bool removeDownloadedScores)
    {
        StopDownloads();
        foreach (ShoppingItem item in GetCabinetItems())
        {
            if (removeDownloadedScores)
            {
                DeleteSongFolder(item.SongId);
                item.IsProductDownloaded = false;
                item.DownloadProgress = 0;
            }
            else if (item.BySubscription)
            {
                RemoveItemFromCabinet(item);
            }
        }
        UpdateXMLWithCurrentXMLShoppingItems();
    }

    /// <summary>
    /// Removes the item with all its files and its per-song settings.
    /// </summary>
    private void RemoveItemFromCabinet(ShoppingItem item)
    {
        XMLStudioData studioData = LoadLocalStudioDataById(item.SongId);
        int pitchGroups = studioData == null ? 1 : studioData.Scores.Max(s => GetPitchInfo(s.Name, 1)) + 1;
        AuthenticationPanelBehaviour.ClearUserSettingsForSong(item.SongId, pitchGroups);

        DeleteSongFolder(item.SongId);
        DeleteFile(Path.Combine(FileUtils.GetRootAddress(), item.ImageURL ?? ""));
        foreach (RecordingData recording in item.RecordingsDatas)
        {
            DeleteFile(recording.GetAbsoluteLocalAddress());
        }
        foreach (VideoData video in item.VideosDatas)
        {
            DeleteFile(video.GetAbsoluteLocalAddress());
        }

        CurrentXMLShoppingItems.Remove(item.XML);
        CurrentShoppingItems.Remove(item.SongId);
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreDeleted, new Dictionary<string, string> { { "Song Id", item.SongId.ToString(CultureInfo.InvariantCulture) } });
    }

    private static void DeleteSongFolder(int songId)
    {
        FileUtils.DeleteFolderIfExists(Path.Combine(FileUtils.GetRootAddress(), songId.ToString(CultureInfo.InvariantCulture)));
    }

    #endregion

    #region Folders

    public int GetFolderCount(string folderName)
    {
        return CurrentShoppingItems.Values.Count(i => i.CheckIfInFolder(folderName));
    }

    private List<ShoppingItem> GetFolderItems(string folderName)
    {
        return CurrentShoppingItems.Values.Where(i => i.CheckIfInFolder(folderName)).OrderBy(i => i.GetIndexInFolder(folderName)).ToList();
    }

    /// <summary>
    /// The folder's song ids in folder order, as "id|id|…", the way the server stores a folder.
    /// </summary>
    public string GetFolderSynchIdsString(string folderName)
    {
        return string.Join("|", GetFolderItems(folderName).Select(i => i.SongId.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Appends the stored songs that are not in the folder yet at its end. They keep their other
    /// folders (a copy); a move also calls RemoveSongsFromFolder for the source.
    /// </summary>
    public void AddStoredSongsToFolder(IEnumerable<int> songIds, string folderName)
    {
        foreach (int songId in songIds)
        {
            ShoppingItem item = GetShoppingItem(songId);
            if (item != null && !item.CheckIfInFolder(folderName))
            {
                item.AddToFolder(folderName, GetFolderCount(folderName));
            }
        }
        UpdateXMLWithCurrentXMLShoppingItems();
        FoldersManagerBehaviour.ResetFolderNodes();
    }

    /// <summary>
    /// The songs left in the folder are renumbered 0..n-1 in their order. A song in no folder any
    /// more shows at the root.
    /// </summary>
    public void RemoveSongsFromFolder(IEnumerable<int> songIds, string folderName)
    {
        foreach (int songId in songIds)
        {
            GetShoppingItem(songId)?.RemoveFromFolder(folderName);
        }
        int position = 0;
        foreach (ShoppingItem item in GetFolderItems(folderName))
        {
            item.AddToFolder(folderName, position++);
        }
        UpdateXMLWithCurrentXMLShoppingItems();
        FoldersManagerBehaviour.ResetFolderNodes();
    }

    /// <summary>
    /// Without a folder name the songs are removed from the cabinet with their files; with one,
    /// only from that folder. A song is touched only once its running download has ended.
    /// </summary>
    public IEnumerator SafeRemoveSongsFromFolderCoroutine(IEnumerable<int> songIds, string folderName = null)
    {
        List<int> ids = new List<int>(songIds);
        foreach (int songId in ids)
        {
            ShoppingItem item = GetShoppingItem(songId);
            while (item != null && item.IsDownloadingNow)
            {
                yield return null;
            }
            if (item != null && folderName == null)
            {
                RemoveItemFromCabinet(item);
                yield return null;
            }
        }

        if (folderName != null)
        {
            RemoveSongsFromFolder(ids, folderName);
        }
        else
        {
            UpdateXMLWithCurrentXMLShoppingItems();
        }
    }

    public void OnFolderRename(string oldFolderName, string newFolderName)
    {
        foreach (ShoppingItem item in CurrentShoppingItems.Values)
        {
            foreach (ItemFolderData folder in item.Folders.Where(f => f.FolderName == oldFolderName))
            {
                folder.FolderName = newFolderName;
            }
        }
        UpdateXMLWithCurrentXMLShoppingItems();
    }

    /// <summary>
    /// Stores the order dragged in the folder view and sends the folder to the server.
    /// </summary>
    public void UpdatePositionsInFolderAfterDrag(string folderName, List<int> songIds, List<int> newPositions)
    {
        for (int i = 0; i < songIds.Count; i++)
        {
            GetShoppingItem(songIds[i])?.AddToFolder(folderName, newPositions[i]);
        }
        UpdateXMLWithCurrentXMLShoppingItems();
        BasicObjects.Instance.FoldersManager.SendFolderUpdateRequest(folderName);
    }

    #endregion

    #region Adding to the cabinet

    /// <summary>
    /// Adds a score (or, with isBundle, every score of the bundle) to the cabinet without
    /// downloading its files; the callback gets the result.
    /// </summary>
    public void SaveSongToCabinet(int songId, bool bySubscription, ItemAddedToCabinetCallback callback, bool isBundle = false, string folderName = "")
    {
        StartCoroutine(isBundle
            ? SaveBundleToCabinetCoroutine(songId, folderName, callback)
            : SaveSongToCabinetCoroutine(songId, bySubscription, callback, folderName));
    }

    /// <summary>
    /// The score's data comes from the server through SongImporterBehaviour. A new item is by
    /// subscription when the server or the caller says so (a free score never is); an item
    /// already stored keeps its state. With a folder name the score goes into that folder instead
    /// of the root. sendSnackPopUp shows the failure to the user; bulk callers handle it
    /// themselves.
    /// </summary>
    public IEnumerator SaveSongToCabinetCoroutine(int songId, bool bySubscription, ItemAddedToCabinetCallback callback, string folderName = "", bool sendSnackPopUp = true)
    {
        bool isNew = !CheckIfThisItemIsStored(songId);
        if (isNew)
        {
            yield return ImportCoroutine(new List<int> { songId });
        }

        ShoppingItem item = GetShoppingItem(songId);
        if (item == null)
        {
            if (sendSnackPopUp)
            {
                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            }
            callback?.Invoke(false, false, songId);
            yield break;
        }

        if (isNew)
        {
            item.BySubscription = (item.BySubscription || bySubscription) && !FreeScoresManager.CheckIfScoreIsFree(songId);
            if (!string.IsNullOrEmpty(folderName))
            {
                item.AddToFolder(folderName, GetFolderCount(folderName));
                item.RemoveFromFolder(BasicObjects.DefaultFolderName);
            }
            UpdateXMLWithCurrentXMLShoppingItems();
        }
        callback?.Invoke(true, false, songId);
    }

    /// <summary>
    /// Asks the server for the bundle's scores (iCheckForBundle) and adds them all.
    /// </summary>
    private IEnumerator SaveBundleToCabinetCoroutine(int bundleId, string folderName, ItemAddedToCabinetCallback callback)
    {
        MelvotraWWWForm form = new MelvotraWWWForm("iCheckForBundle");
        form.AddField("id", bundleId);
        form.AddField("retina", SETTINGS.THIS_IS_RETINA_SCREEN.ToString(CultureInfo.InvariantCulture));
        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15f, form.ActionName, true);
        yield return tr.coroutine;

        JSONObject json = GetJSONObjectIfNoErrors(tr, out _, debug.IsVerbose);
        tr.Dispose();
        if (json == null)
        {
            callback?.Invoke(false, true, bundleId);
            yield break;
        }
        // [status, is a bundle, [song ids as strings]]
        List<int> songIds = json.list[2].list.Select(id => int.Parse(id.str, CultureInfo.InvariantCulture)).ToList();
        SaveListOfSongsInFolderAndImport(songIds, folderName, callback);
    }

    /// <summary>
    /// Adds the scores to the cabinet and to the folder (created locally when missing and on the
    /// server through the folders manager's queue of offline-created folders), sends the folder's
    /// scores to the server, then downloads the ones not downloaded yet. The callback reports a
    /// bundle.
    /// </summary>
    public void SaveListOfSongsInFolderAndImport(List<int> songIds, string folderName, ItemAddedToCabinetCallback callback)
    {
        StartCoroutine(SaveListOfSongsInFolderAndImportCoroutine(songIds, folderName, callback));
    }

    private IEnumerator SaveListOfSongsInFolderAndImportCoroutine(List<int> songIds, string folderName, ItemAddedToCabinetCallback callback)
    {
        if (songIds.Count > 1)
        {
            NativeWrapper.ShowAlert(VOCABULARY.DownloadingBundleTitle.Get(), VOCABULARY.DownloadingBundleText.Get());
        }

        FoldersManagerBehaviour foldersManager = BasicObjects.Instance.FoldersManager;
        bool useFolder = !string.IsNullOrEmpty(folderName) && foldersManager != null;
        if (useFolder && !foldersManager.CheckIfThisFolderIsInCabinet(folderName))
        {
            foldersManager.AddFolderToLocalStorage(folderName, 0);
            foldersManager.AddFolderToOfflineCreated(folderName);
            yield return foldersManager.SynchOfflineChangesCoroutine();
        }

        List<int> newIds = songIds.Where(id => !CheckIfThisItemIsStored(id)).ToList();
        if (newIds.Count > 0)
        {
            yield return ImportCoroutine(newIds);
        }

        bool success = true;
        foreach (int songId in songIds)
        {
            ShoppingItem item = GetShoppingItem(songId);
            if (item == null)
            {
                success = false;
                continue;
            }
            if (useFolder && !item.CheckIfInFolder(folderName))
            {
                item.AddToFolder(folderName, GetFolderCount(folderName));
                if (newIds.Contains(songId))
                {
                    item.RemoveFromFolder(BasicObjects.DefaultFolderName);
                }
            }
            if (!item.IsProductDownloaded)
            {
                DownloadFullSongAsync(songId);
            }
        }
        UpdateXMLWithCurrentXMLShoppingItems();
        if (useFolder)
            yield return foldersManager.SendFolderUpdateRequest(folderName);
        callback?.Invoke(success, true, songIds.Count > 0 ? songIds[0] : 0);
    }

    /// <summary>
    /// Runs the song importer and waits for its data; without a folders manager it imports
    /// nothing.
    /// </summary>
    private IEnumerator ImportCoroutine(List<int> songIds)
    {
        bool imported = false;
        PersistentSingletonPrefab<SongImporterBehaviour>.Instance.ImportToCabinet(songIds, new List<int>(), () => imported = true, null);
        while (!imported && BasicObjects.Instance != null && BasicObjects.Instance.FoldersManager != null)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Reports a score taken with the subscription (iLogSubscriptionScoreDownload).
    /// </summary>
    public void LogSubscriptionDownload(int songId)
    {
        StartCoroutine(LogSubscriptionDownloadCoroutine(songId));
    }

    private IEnumerator LogSubscriptionDownloadCoroutine(int songId)
    {
        MelvotraWWWForm form = new MelvotraWWWForm(ImsRequest.iLogSubscriptionScoreDownload);
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("songId", songId);
        form.AddField("platform", MyPlatform.GetCurrentPlatformString());
        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15f, form.ActionName, true);
        yield return tr.coroutine;
        WWWRHasError(tr, true, false);
        tr.Dispose();
    }

    #endregion

    #region Downloading

    /// <summary>
    /// Queues the stored score for download; scores download one after another. A score that came
    /// with a subscription downloads only while the subscription is active.
    /// </summary>
    public void DownloadFullSongAsync(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        if (item == null || item.IsDownloadingNow)
        {
            return;
        }
        if (!HasAccess(item))
        {
            NativeWrapper.ShowAlert(VOCABULARY.SubscriptionExpiredTitle.Get(), VOCABULARY.SubscriptionExpiredText.Get());
            return;
        }

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.NewScoreDownloadPressed, new Dictionary<string, string> { { "Song Id", songId.ToString(CultureInfo.InvariantCulture) } });
        MarkItemAsBeingDownloadedNow(songId);
        SetItemDownloadProgress(songId, 0);
        UpdateXMLWithCurrentXMLShoppingItems();
        downloadQueue.Add(songId);
        if (downloadCoroutine == null)
        {
            downloadCoroutine = StartCoroutine(DownloadQueueCoroutine());
        }
    }

    private IEnumerator DownloadQueueCoroutine()
    {
        while (downloadQueue.Count > 0)
        {
            yield return DownloadSongCoroutine(downloadQueue[0]);
            downloadQueue.RemoveAt(0);
        }
        downloadCoroutine = null;
    }

    /// <summary>
    /// iGetSongFiles lists the song's files as [relative path, url]; each is stored under the
    /// root folder, StudioData.xml last, so that a stored StudioData.xml means a complete
    /// download. Music theory scores then fetch the tutorial videos (the second half of the
    /// progress), which mark the item loaded themselves.
    /// </summary>
    private IEnumerator DownloadSongCoroutine(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        if (item == null)
        {
            yield break;
        }
        bool isMusicTheory = item.InstrumentId == MusicTheoryInstrumentId;
        float filesShare = isMusicTheory ? 0.5f : 1f;

        if (!File.Exists(GetStudioDataPath(songId)))
        {
            MelvotraWWWForm form = new MelvotraWWWForm(ImsRequest.iGetSongFiles);
            form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
            form.AddField("songId", songId);
            form.AddField("retina", SETTINGS.THIS_IS_RETINA_SCREEN.ToString(CultureInfo.InvariantCulture));
            form.AddField("platform", MyPlatform.GetCurrentPlatformString());
            MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15f, form.ActionName, true);
            yield return tr.coroutine;

            JSONObject json = GetJSONObjectIfNoErrors(tr, out _, debug.IsVerbose);
            tr.Dispose();
            if (json == null || Mathf.RoundToInt(json.list[0].n) != 1)
            {
                OnDownloadFailed(item, json == null ? VOCABULARY.NoInternetConnection.Get() : json.list[1].str);
                yield break;
            }

            List<JSONObject> files = json.list[1].list.OrderBy(f => f.list[0].str.EndsWith(StudioDataFileName) ? 1 : 0).ToList();
            for (int i = 0; i < files.Count; i++)
            {
                string path = Path.Combine(FileUtils.GetRootAddress(), files[i].list[0].str);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (UnityWebRequest wwwr = new UnityWebRequest(files[i].list[1].str, UnityWebRequest.kHttpVerbGET))
                {
                    DownloadHandlerFile handler = new DownloadHandlerFile(path);
                    handler.removeFileOnAbort = true;
                    wwwr.downloadHandler = handler;
                    wwwr.disposeDownloadHandlerOnDispose = true;
                    activeDownload = wwwr;
                    wwwr.SendWebRequest();
                    while (!wwwr.isDone)
                    {
                        SetItemDownloadProgress(songId, filesShare * (i + wwwr.downloadProgress) / files.Count);
                        yield return null;
                    }
                    activeDownload = null;
                    if (wwwr.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError("ProductDownloaderBehaviour: cannot download " + files[i].list[1].str + ": " + wwwr.error);
                        OnDownloadFailed(item, VOCABULARY.NoInternetConnection.Get());
                        yield break;
                    }
                }
            }
        }

        if (isMusicTheory && !tutorialVideoDownloader.CheckIfVideosAreStored(songId) && tutorialVideoDownloader.DownloadingTutorialVideosForSongId < 0)
        {
            tutorialVideoDownloader.DownloadTutorialVideos(songId, filesShare);
            yield break;
        }

        MarkItemAsLoaded(songId);
        UpdateXMLWithCurrentXMLShoppingItems();
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.NewScoreDownloaded, new Dictionary<string, string> { { "Song Id", songId.ToString(CultureInfo.InvariantCulture) } });
    }

    private void OnDownloadFailed(ShoppingItem item, string message)
    {
        item.IsDownloadingNow = false;
        item.DownloadProgress = 0;
        UpdateXMLWithCurrentXMLShoppingItems();
        RefreshCabinetItem(item);
        // The user is told only in My Scores and while nothing plays, as the tutorial videos do.
        if (FindObjectOfType<MyCabinetMenuBehaviour>() != null && (StudioPlayerBehaviour.Instance == null || !StudioPlayerBehaviour.Instance.IsPlaying))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), message);
        }
    }

    /// <summary>
    /// Stops the running and queued downloads and clears their marks.
    /// </summary>
    private void StopDownloads()
    {
        if (downloadCoroutine != null)
        {
            StopCoroutine(downloadCoroutine);
            downloadCoroutine = null;
        }
        if (activeDownload != null)
        {
            activeDownload.Dispose();
            activeDownload = null;
        }
        foreach (int songId in downloadQueue)
        {
            ShoppingItem item = GetShoppingItem(songId);
            if (item != null)
            {
                item.IsDownloadingNow = false;
            }
        }
        downloadQueue.Clear();
        tutorialVideoDownloader.OnInternetNotAvailableBool();
    }

    public void MarkItemAsBeingDownloadedNow(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        if (item != null)
        {
            item.IsDownloadingNow = true;
            RefreshCabinetItem(item);
        }
    }

    public void SetItemDownloadProgress(int songId, float progress)
    {
        ShoppingItem item = GetShoppingItem(songId);
        if (item != null)
        {
            item.DownloadProgress = progress;
        }
    }

    /// <summary>
    /// Ends the download mark; the caller saves the cabinet.
    /// </summary>
    public void MarkItemAsLoaded(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        if (item != null)
        {
            item.IsDownloadingNow = false;
            item.IsProductDownloaded = true;
            item.DownloadProgress = 1;
            RefreshCabinetItem(item);
        }
    }

    private static void RefreshCabinetItem(ShoppingItem item)
    {
        if (item.CabinetItemBeh != null)
        {
            item.CabinetItemBeh.Set(item, item.CabinetItemBeh.IsInFolder);
        }
    }

    /// <summary>
    /// A score that came with a subscription needs the subscription (or, for music theory, the
    /// music theory subscription).
    /// </summary>
    private static bool HasAccess(ShoppingItem item)
    {
        return !item.BySubscription
            || AccessManager.Instance.Subscription.IsSubscriptionActive
            || (item.InstrumentId == MusicTheoryInstrumentId && AccessManager.Instance.Subscription.IsMusicTheoryActive);
    }

    private bool HasLocalFiles(ShoppingItem item)
    {
        return File.Exists(GetStudioDataPath(item.SongId))
            && (item.InstrumentId != MusicTheoryInstrumentId || tutorialVideoDownloader.CheckIfVideosAreStored(item.SongId));
    }

    #endregion

    #region Opening a score

    /// <summary>
    /// Downloaded, its files complete and allowed to the user.
    /// </summary>
    public bool CanPlaySong(int songId)
    {
        ShoppingItem item = GetShoppingItem(songId);
        return item != null && item.IsProductDownloaded && !item.IsDownloadingNow && HasLocalFiles(item) && HasAccess(item);
    }

    /// <summary>
    /// Opens a stored score: its levels are chosen in the ChooseLevel scene, which then calls
    /// PreloadAndStartLocalScore. Callers log the opening with the royalty tracker.
    /// </summary>
    public void PlaySong(int songId, bool bySubscription, int instrumentId)
    {
        if (!CanPlaySong(songId))
        {
            Debug.LogError("ProductDownloaderBehaviour: song " + songId + " cannot be played");
            return;
        }

        PreviewPlayerBehaviour.Stop();
        LoadSong(songId, bySubscription, instrumentId);
        if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            PlayerPrefs.SetInt(PlayerPrefsKeys.OfflineScoreOpensCount, PlayerPrefs.GetInt(PlayerPrefsKeys.OfflineScoreOpensCount, 0) + 1);
            PlayerPrefs.Save();
        }
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreOpened, new Dictionary<string, string>
        {
            { "Song Id", songId.ToString(CultureInfo.InvariantCulture) },
            { "By Subscription", bySubscription.ToString(CultureInfo.InvariantCulture) },
            { "Instrument Id", instrumentId.ToString(CultureInfo.InvariantCulture) }
        });
        SceneManager.LoadScene(SCENE_NAMES.ChooseLevel.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Makes the song the current one without opening a scene; its score is loaded by
    /// PreloadLocalScoreCoroutine.
    /// </summary>
    public void LoadSong(int songId, bool bySubscription, int instrumentId)
    {
        CurrentSongId = songId;
        CurrentSongBySubscription = bySubscription;
        CurrentInstrumentId = instrumentId;
        CurrentShoppingItem = GetShoppingItem(songId);
        CurrentSongPrintingBlocked = CurrentShoppingItem != null && CurrentShoppingItem.IsPrintingBlocked;
        CurrentScoreId = -1;
        CurrentScoreNumberInScoresList = -1;

        StudioDataHolderBehaviour holder = StudioDataHolderBehaviour.Instance;
        holder.InstrumentId = instrumentId;
        holder.SubscriptionProduct = bySubscription;
        holder.SubInstrumentIds = CurrentShoppingItem != null && CurrentShoppingItem.XML != null
            ? new List<int>(CurrentShoppingItem.XML.SubInstrumentIds)
            : new List<int>();
    }

    public void PreloadAndStartLocalScore(XMLStudioData xmlStudioData, int scoreIndex)
    {
        StartCoroutine(PreloadAndStartLocalScoreCoroutine(xmlStudioData, scoreIndex));
    }

    private IEnumerator PreloadAndStartLocalScoreCoroutine(XMLStudioData xmlStudioData, int scoreIndex)
    {
        yield return PreloadLocalScoreCoroutine(xmlStudioData, scoreIndex);
        SceneManager.LoadScene(SETTINGS.PhoneMode
            ? SCENE_NAMES.StudioPhoneNew.ToString(CultureInfo.InvariantCulture)
            : SCENE_NAMES.Studio.ToString(CultureInfo.InvariantCulture) + (StudioInitializerBehaviour.PPagingOn ? "Page" : ""));
    }

    /// <summary>
    /// Builds the studio's Score from the level's stored data (timing file, accompaniments,
    /// annotation sheets, parts) and sets the studio data holder for it: pitch group, music theory
    /// type and the visual instrument the score supports.
    /// </summary>
    public IEnumerator PreloadLocalScoreCoroutine(XMLStudioData xmlStudioData, int scoreIndex)
    {
        StudioDataHolderBehaviour holder = StudioDataHolderBehaviour.Instance;
        XMLScore xmlScore = xmlStudioData.Scores[scoreIndex];
        int instrumentId = holder.InstrumentId;

        string timingXml = ReadLocalText(xmlScore.TimingXMLAddress);
        List<VisualPart> parts = xmlScore.ScoreParts == null
            ? new List<VisualPart>()
            : xmlScore.ScoreParts.Parts.Select(p => new VisualPart(p.Id, p.Name, p.ShowVisualPiano)).ToList();
        List<Accompaniment> accompaniments = OrEmpty(xmlScore.Accompaniments)
            .Select(a => new Accompaniment(a.Name, a.Audio100Address, ReadLocalText(a.TimingXMLAddress), a.DefaultVolume, a.PitchShiftBlocked, a.BasePitchShift))
            .ToList();
        List<Content> contents = xmlScore.TableOfContents == null
            ? new List<Content>()
            : xmlScore.TableOfContents.Contents.Select(c => new Content(c.Name, c.MeasureId)).ToList();
        yield return null;

        // The score is made current before its measures and annotations are read, because both
        // place themselves on the score lines through SETTINGS.SCORE_IMAGE_HEIGHTS.
        Score score = new Score(xmlScore.ScoreId, xmlScore.Name, xmlScore.NumberOfBeatsPerMeasure, xmlScore.PreMeasureTimeInBeats,
            xmlScore.NumberOfMeasuresBeforeStart, xmlScore.NumberOfMeasuresBeforeStartNormal, xmlScore.NumberOfMeasuresBeforeStartFast,
            timingXml, xmlScore.ScoreOnScreenWidth, OrEmpty(xmlScore.ScoreLineAddresses), OrEmpty(xmlScore.ScoreOnScreenHeight), 0,
            new List<Measure>(), accompaniments, new List<AnnotationSheet>(), xmlScore.MultiTrack, parts, contents, new List<TempoDirective>());
        holder.CurrentScore = score;
        CurrentScoreId = score.ScoreId;
        CurrentScoreNumberInScoresList = scoreIndex;

        score.Measures = XMLParser.GetMeasureListAndProcessNoteNames(timingXml, parts, score.NumberOfBeatsPerMeasure, instrumentId);
        score.TempoDirectives = XMLParser.GetTempoDirectives(timingXml);
        // Lines below the last measure hold the credits.
        score.NumberOfCreditLines = score.Measures.Count == 0 ? 0 : Mathf.Max(0, score.ScoreOnScreenHeight.Count - 1 - score.Measures.Max(m => m.LineId));
        score.AnnotationSheets.AddRange(OrEmpty(xmlScore.AnnotationSheets).Select(ToAnnotationSheet));
        yield return null;

        holder.MultiScore = xmlStudioData.Scores.Count > 1;
        holder.DefaultPitch = xmlStudioData.PitchScore ?? "";
        holder.AvailablePitches = new List<int>();
        holder.SelectedPitchGroup = 0;
        if (holder.DefaultPitch != "")
        {
            holder.SelectedPitchGroup = GetPitchInfo(xmlScore.Name, 1);
            holder.AvailablePitches = xmlStudioData.Scores
                .Where(s => GetPitchInfo(s.Name, 1) == holder.SelectedPitchGroup)
                .Select(s => GetPitchInfo(s.Name, 0))
                .ToList();
        }

        if (xmlStudioData.MusicTheoryRythmsNumber < 0)
            holder.MusicTheoryRythmsType = MT_SONG_TYPE.None;
        else if (MusicTheoryPanelBehaviour.SongIsMTReading(CurrentSongId))
            holder.MusicTheoryRythmsType = MT_SONG_TYPE.Read;
        else if (MusicTheoryPanelBehaviour.SongIsMTPoly(CurrentSongId))
            holder.MusicTheoryRythmsType = MT_SONG_TYPE.Poly;
        else
            // The first MusicTheoryRythmsNumber levels are rhythm exercises, the others singing.
            holder.MusicTheoryRythmsType = scoreIndex < xmlStudioData.MusicTheoryRythmsNumber ? MT_SONG_TYPE.Rythm : MT_SONG_TYPE.Sing;

        // The parts marked for the visual piano drive the visual instrument of the user's
        // instrument: guitars and the violin family get their highest fret (place), the piano its full keyboard (2).
        holder.SupportsVisualNotes = parts.Any(p => p.ShowVisualPiano == 1);
        holder.VisualInstrumentStates = XMLParser.GetVisualInstrumentStates(timingXml, instrumentId);
        holder.VisualGuitarCapoFret = XMLParser.GetCapoFret(timingXml);
        int highestFret = score.Measures.SelectMany(m => m.SelectedVisualNotes).Select(n => n.GFret).DefaultIfEmpty(0).Max();
        int Supported(int visualInstrumentId, int value) => holder.SupportsVisualNotes && instrumentId == visualInstrumentId ? value : -1;
        holder.VisualPianoSupported = Supported(42, 2);
        holder.VisualGuitarSupported = Supported(185, highestFret);
        holder.VisualUkuleleSupported = Supported(300, highestFret);
        holder.VisualBassSupported = Supported(297, highestFret);
        holder.VisualViolinSupported = Supported(43, highestFret);
        holder.VisualViolaSupported = Supported(233, highestFret);
        holder.VisualCelloSupported = Supported(100, highestFret);
        holder.VisualDrumsSupported = Supported(287, 1);
        holder.VisualTrumpetSupported = Supported(198, 1);
        holder.VisualFluteSupported = Supported(44, 1);
        holder.VisualSaxophoneSupported = Supported(97, 1);
        holder.VisualClarinetSupported = Supported(46, 1);
        holder.VisualRecorderSupported = Supported(295, 1);
        holder.VisualOboeSupported = Supported(45, 1);

        // Read back by the level choice when auto-play returns to this song.
        PlayerPrefs.SetInt(PlayerPrefsKeys.SelectedScoreForSong + CurrentSongId.ToString(CultureInfo.InvariantCulture), score.ScoreId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Leaves the studio (or the level choice) for My Scores.
    /// </summary>
    public void ReturnFromStudioToCabinet(string scoreName, string songId)
    {
        PreviewPlayerBehaviour.Stop();
        ExternalAnalyticsManagerBehaviour.CrashlyticsLog("Closed song: " + songId + ", score: " + scoreName);
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreClosed, new Dictionary<string, string> { { "Song Id", songId } });
        SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.ShopPhone : SCENE_NAMES.ShopRedesign).ToString(CultureInfo.InvariantCulture));
    }

    #endregion

    #region Stored score data

    /// <summary>
    /// Writes the open score's annotation sheets into its stored data.
    /// </summary>
    public void SaveAnnotationsSheetsToLocalStorage(int scoreId)
    {
        Score score = StudioDataHolderBehaviour.Instance.CurrentScore;
        XMLStudioData studioData = LoadLocalStudioDataById(CurrentSongId);
        if (score == null || score.ScoreId != scoreId || studioData == null)
        {
            return;
        }
        foreach (XMLScore xmlScore in studioData.Scores.Where(s => s.ScoreId == scoreId))
        {
            xmlScore.AnnotationSheets = score.AnnotationSheets.Select(ToXMLAnnotationSheet).ToList();
        }
        SaveXmlStudioDataFromSongWithId(studioData, CurrentSongId);
    }

    /// <summary>
    /// Stores the open score's count-in measures, so they apply offline too; with allPitch to
    /// every pitch of its level (its pitch group).
    /// </summary>
    public void UpdateXmlStudioDataForCurrentSong(bool allPitch)
    {
        Score score = StudioDataHolderBehaviour.Instance.CurrentScore;
        XMLStudioData studioData = LoadLocalStudioDataById(CurrentSongId);
        if (score == null || studioData == null)
        {
            return;
        }
        foreach (XMLScore xmlScore in studioData.Scores)
        {
            if (xmlScore.ScoreId == score.ScoreId || (allPitch && GetPitchInfo(xmlScore.Name, 1) == GetPitchInfo(score.Name, 1)))
            {
                xmlScore.NumberOfMeasuresBeforeStart = score.NumberOfMeasuresBeforeStart;
                xmlScore.NumberOfMeasuresBeforeStartNormal = score.NumberOfMeasuresBeforeStartNormal;
                xmlScore.NumberOfMeasuresBeforeStartFast = score.NumberOfMeasuresBeforeStartFast;
            }
        }
        SaveXmlStudioDataFromSongWithId(studioData, CurrentSongId);
    }

    /// <summary>
    /// Pitched levels are named "pitch shift|pitch group|pitch score|name" (index 0 and 1); a part
    /// that is missing counts as 0.
    /// </summary>
    private static int GetPitchInfo(VocabularyTerm levelName, int index)
    {
        string[] info = levelName.English.Split('|');
        return info.Length > index && int.TryParse(info[index], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
    }

    private static List<T> OrEmpty<T>(List<T> list)
    {
        return list ?? new List<T>();
    }

    private static AnnotationSheet ToAnnotationSheet(XMLAnnotationSheet sheet)
    {
        return new AnnotationSheet(sheet.ServerId, sheet.Name, sheet.IsOfficial, sheet.ShareEmail ?? "", sheet.ShareName ?? "", sheet.SharingStatus, sheet.LastSynchDate,
            OrEmpty(sheet.Annotations).Select(a => new Annotation(a.ImageId, new Vector2(a.PositionX, a.PositionY))).ToList(),
            OrEmpty(sheet.Lines).Select(l => new Line(new Vector2(l.PositionX, l.PositionY), l.LineWidth, l.LineColor, OrEmpty(l.Points))).ToList(),
            OrEmpty(sheet.TextAnnotations).Select(t => new TextAnnotation(t.Text, new Vector2(t.PositionX, t.PositionY), t.FontSize, t.TextColor)).ToList(),
            OrEmpty(sheet.CommentBoxes).Select(c => new CommentBox(new Vector2(c.PositionX, c.PositionY), c.NumericTitle, c.Title, c.Description, c.FontSize, c.TextColor,
                c.TitleFontSize, c.TitleTextColor, c.Width, c.NeedHighlight, c.EditDate ?? "")).ToList());
    }

    private static XMLAnnotationSheet ToXMLAnnotationSheet(AnnotationSheet sheet)
    {
        return new XMLAnnotationSheet(sheet.ServerId, sheet.Name, sheet.IsOfficial, sheet.ShareEmail, sheet.ShareName, sheet.SharingStatus, sheet.LastEditDate,
            sheet.Annotations.Select(a => new XMLAnnotation(a.ImageId, a.Position.x, a.Position.y)).ToList(),
            sheet.Lines.Select(l => new XMLLine(l.Position.x, l.Position.y, l.LineWidth, new XMLColor(l.LineColor), l.Points.Select(p => new XMLPoint(p.x, p.y)).ToList())).ToList(),
            sheet.TextAnnotations.Select(t => new XMLTextAnnotation(t.Text, t.Position.x, t.Position.y, t.FontSize, new XMLColor(t.TextColor))).ToList(),
            sheet.CommentBoxes.Select(c => new XMLCommentBox(c.Position.x, c.Position.y, c.NumericTitle, c.Title, c.Description, c.FontSize, new XMLColor(c.TextColor),
                c.TitleFontSize, new XMLColor(c.TitleTextColor), c.Width, c.NeedHighlight, c.EditDate)).ToList());
    }

    #endregion
}
