/*
 * Imports songs and whole server folders into the local cabinet, then fetches their cover images.
 * ImportToCabinet drops songs and folders that are already known, registers the covers callback
 * and starts ImportToCabinetCoroutine. That coroutine asks the server for folder contents, adds
 * folder memberships to existing items, requests the remaining songs in batches of 50 and builds
 * new shopping items from the replies. Covers of newly created items go into a queue kept in
 * PlayerPrefs as two parallel '|'-joined strings, so CustomAwake resumes a queue left unfinished.
 * One DownloadSongCoverImagesCoroutine drains that queue a cover at a time and then fires the
 * registered covers callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;

public class SongImporterBehaviour : PersistentSingletonPrefab<SongImporterBehaviour> {

    /// <summary>
    /// Verbose mode is on, so requests, server replies and queue contents are written to the log.
    /// </summary>
    private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);
    /// <summary>
    /// Separates ids in request fields and entries in both PlayerPrefs queue strings, so stored ids
    /// and URLs line up index by index.
    /// </summary>
    private const char Separator = '|';
    public delegate void ImportCallback();
    /// <summary>
    /// Covers callbacks collected from ImportToCabinet calls, null ones included, until
    /// FireCoversLoadedCallBack runs them and starts a new list.
    /// </summary>
    private List<ImportCallback> CoversLoadedCallbacks = new List<ImportCallback>();
    /// <summary>
    /// Non-null while the cover downloader runs. DownloadSongCoverImages checks it so that a second
    /// downloader is not started, and the coroutine clears it when it finishes.
    /// </summary>
    private Coroutine SongCoversCoroutine;
    protected override void CustomAwake() {
        base.CustomAwake();
        // A queue that is not empty at startup was left by an earlier session, so its download
        // resumes straight away.
        if (!SongCoversDownloadListEmpty()) {
            SongCoversCoroutine = StartCoroutine(DownloadSongCoverImagesCoroutine());
        }
    }

    /// <summary>
    /// Both lists are edited in place, so the caller's lists lose the ids that are already known.
    /// Songs already in CurrentShoppingItems are not fetched again; they only gain the default
    /// folder at position 0 if they have no entry for it.
    /// </summary>
    public void ImportToCabinet(List<int> songIDs, List<int> folderIDs, ImportCallback dataImportedcallback, ImportCallback coversLoadedCallback = null) {
        for (int id = 0; id < songIDs.Count; id++) {
            if (ProductDownloaderBehaviour.Instance.CurrentShoppingItems.ContainsKey(songIDs[id])) {
                ShoppingItem item = ProductDownloaderBehaviour.Instance.CurrentShoppingItems[songIDs[id]];
                if (!item.Folders.Any((ItemFolderData f) => f.FolderName == BasicObjects.DefaultFolderName)) {
                    item.AddToFolder(BasicObjects.DefaultFolderName, 0);
                }
                // Removing and then stepping id back keeps the next element from being skipped;
                // e.g. with [3, 5] where 3 is known, 5 moves to index 0 and is checked next.
                songIDs.RemoveAt(id);
                --id;
            }
        }

        // Update stored items with possibly new folder data
        ProductDownloaderBehaviour.Instance.UpdateXMLWithCurrentXMLShoppingItems();

        // Folder nodes are rebuilt only when a screen manager exists, so the shown tree matches
        // the changed memberships.
        if (BasicObjects.Instance.ScreenManager != null) {
            FoldersManagerBehaviour.ResetFolderNodes();
        }

        // Without a folders manager nothing further is imported and the covers callback is not
        // registered.
        if (BasicObjects.Instance.FoldersManager == null) {
            return;
        }

        for (int folderId = 0; folderId < folderIDs.Count; folderId++) {
            // A folder whose id already maps to a local name counts as imported and is left out of
            // the server request.
            if (!string.IsNullOrEmpty(BasicObjects.Instance.FoldersManager.GetFolderNameById(folderIDs[folderId]))) {
                folderIDs.RemoveAt(folderId);
                folderId--;
            }
        }

        // The callback is stored before the coroutine starts, so the next
        // FireCoversLoadedCallBack, from this import or another, will call it.
        CoversLoadedCallbacks.Add(coversLoadedCallback);
        StartCoroutine(ImportToCabinetCoroutine(songIDs, folderIDs, dataImportedcallback));
    }
    /// <summary>
    /// Downloads music data and creates any missing cabinet item
    /// </summary>
    /// <param name="dataImportedcallback">To be called after all data is downloaded, cover may still not be available</param>
    IEnumerator ImportToCabinetCoroutine(List<int> songIDs, List<int> folderIDs, ImportCallback dataImportedcallback) {
        if (debug.IsVerbose) {
            Debug.Log("ImportToCabinetCoroutine songs: " + songIDs.Count + ", folders: " + folderIDs.Count);
        }

        // Collects (id, cover URL) pairs only for items this import creates; they are queued for
        // download after all batches.
        List<KeyValuePair<int, string>> MissingCovers = new List<KeyValuePair<int, string>>();
        
        // Maximum number of ids sent in one iGetSongs request.
        int BATCH_MAX_ITEMS_COUNT = 50;

        // Separate songs in folders
        List<int> songIdsToDownload = new List<int>();
        // One entry per song per folder, with its position; it is used both for songs already
        // present and for songs created later.
        List<SongInFolderData> songsInFoldersDatas = new List<SongInFolderData>();

        if (folderIDs.Count > 0) {
            string foldersValuesString = "";
            for (int i = 0; i < folderIDs.Count; i++) {
                // Example: folderIDs [4, 9] gives "4|9", with no separator after the last id.
                foldersValuesString += folderIDs[i] + (i != folderIDs.Count - 1 ? Separator.ToString() : "");
            }
            MelvotraWWWForm tForm = new MelvotraWWWForm("iGetFullFolders");
            tForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
            tForm.AddField("folderIds", foldersValuesString);

            if (debug.IsVerbose)
                Debug.Log(tForm.Serialize());

            MelvotraRequest tr = new MelvotraRequest(this, tForm.Form, "", 15f, tForm.ActionName, true);
            yield return tr.coroutine;

            string responseMessage;
            // GetJSONObjectIfNoErrors gives null for a failed request or error reply; the error is
            // logged and the import goes on with no folder songs.
            JSONObject json = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out responseMessage, debug.IsVerbose);
            if (json == null) {
                Debug.LogError(tr.Error + ": " + responseMessage);
                tr.Dispose();
            } else {
                tr.Dispose();

                // The folders manager is checked again after the request's yield; leaving here
                // skips the song requests, callbacks and cover download.
                if (BasicObjects.Instance.FoldersManager == null) {
                    yield break;
                }

                if (debug.IsVerbose)
                    Debug.Log("iGetFullFolders:\n" + responseMessage);
                {
                    // json.list[1] holds one entry per top-level folder: [0] the id as a string,
                    // [1] the name, [2] its songs and, when present, [3] its subfolders.
                    foreach (JSONObject songJson in json.list[1].list) {
                        int folderId = int.Parse(songJson.list[0].str);
                        string folderName = songJson.list[1].str;
                        BasicObjects.Instance.FoldersManager.AddFolderToLocalStorage(folderName, folderId);
                        // Each imported folder is stored with an empty synch time.
                        BasicObjects.Instance.FoldersManager.SetFolderSynchTime(folderName, "");
                        JSONObject songsJson = songJson.list[2];
                        int positionInFolder = 0;
                        // Positions count from 0 within this folder, and a song listed twice keeps
                        // only its first position. The same song can still be added to
                        // songIdsToDownload again from another folder.
                        HashSet<int> addedSongsIds = new HashSet<int>();
                        foreach (JSONObject sj in songsJson.list) {
                            int songId = int.Parse(sj.list[0].str);
                            if (!addedSongsIds.Contains(songId)) {
                                songIdsToDownload.Add(songId);
                                songsInFoldersDatas.Add(new SongInFolderData(songId, folderName, positionInFolder));
                                addedSongsIds.Add(songId);
                                positionInFolder++;
                            }
                        }
                        // Subfolders are stored under their path joined with '>', e.g. folder "A"
                        // with subfolder "B" becomes "A>B". The same reading repeats one level
                        // further down to give "A>B>C", and no deeper level is read.
                        if (songJson.list.Count >= 4 && songJson.list[3].Count > 0) {
                            foreach (JSONObject subfolderJson in songJson.list[3].list) {
                                int subfolderId = int.Parse(subfolderJson.list[0].str);
                                string subfolderName = subfolderJson.list[1].str;
                                BasicObjects.Instance.FoldersManager.AddFolderToLocalStorage(folderName + ">" + subfolderName, subfolderId);
                                BasicObjects.Instance.FoldersManager.SetFolderSynchTime(folderName + ">" + subfolderName, "");
                                JSONObject songsSubJson = subfolderJson.list[2];
                                int subfolderPositionInFolder = 0;
                                HashSet<int> subfolderAddedSongsIds = new HashSet<int>();
                                foreach (JSONObject ssj in songsSubJson.list) {
                                    int songId = int.Parse(ssj.list[0].str);
                                    if (!subfolderAddedSongsIds.Contains(songId)) {
                                        songIdsToDownload.Add(songId);
                                        songsInFoldersDatas.Add(new SongInFolderData(songId, folderName + ">" + subfolderName, subfolderPositionInFolder));
                                        subfolderAddedSongsIds.Add(songId);
                                        subfolderPositionInFolder++;
                                    }
                                }
                                // Third level: its songs get positions counted from 0 within the
                                // "A>B>C" folder.
                                if (subfolderJson.list.Count >= 4 && subfolderJson.list[3].Count > 0) {
                                    foreach (JSONObject subsubfolderJson in subfolderJson.list[3].list) {
                                        int subsubfolderId = int.Parse(subsubfolderJson.list[0].str);
                                        string subsubfolderName = subsubfolderJson.list[1].str;
                                        BasicObjects.Instance.FoldersManager.AddFolderToLocalStorage(folderName + ">" + subfolderName + ">" + subsubfolderName, subsubfolderId);
                                        BasicObjects.Instance.FoldersManager.SetFolderSynchTime(folderName + ">" + subfolderName + ">" + subsubfolderName, "");
                                        JSONObject songsSubsubJson = subsubfolderJson.list[2];
                                        int subsubfolderPositionInFolder = 0;
                                        HashSet<int> subsubfolderAddedSongsIds = new HashSet<int>();
                                        foreach (JSONObject ssj in songsSubsubJson.list) {
                                            int songId = int.Parse(ssj.list[0].str);
                                            if (!subsubfolderAddedSongsIds.Contains(songId)) {
                                                songIdsToDownload.Add(songId);
                                                songsInFoldersDatas.Add(new SongInFolderData(songId, folderName + ">" + subfolderName + ">" + subsubfolderName, subsubfolderPositionInFolder));
                                                subsubfolderAddedSongsIds.Add(songId);
                                                subsubfolderPositionInFolder++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Songs the cabinet already holds are not requested. Each one gets every folder membership
        // found above and is dropped from the download list with the same remove-and-step-back
        // pattern.
        for (int id = 0; id < songIdsToDownload.Count; id++) {
            if (ProductDownloaderBehaviour.Instance.CurrentShoppingItems.ContainsKey(songIdsToDownload[id])) {
                ShoppingItem item = ProductDownloaderBehaviour.Instance.CurrentShoppingItems[songIdsToDownload[id]];

                for (int j = 0; j < songsInFoldersDatas.Count; j++) {
                    if (songsInFoldersDatas[j].SongId == item.SongId) {
                        item.AddToFolder(songsInFoldersDatas[j].FolderName, songsInFoldersDatas[j].PositionInFolder);                           
                    }
                }

                songIdsToDownload.RemoveAt(id);
                --id;
            }
        }

        // Update stored items with new folder data
        ProductDownloaderBehaviour.Instance.UpdateXMLWithCurrentXMLShoppingItems();
        
        if (BasicObjects.Instance.ScreenManager != null) {
            FoldersManagerBehaviour.ResetFolderNodes();
        }

        // Find song batches
        List<string> songBatches = new List<string>();
        // Builds '|'-joined id strings of at most 50 ids each, songIDs first and then the folder
        // songs; e.g. 120 ids give batches of 50, 50 and 20.
        int batchItemsCount = 0;
        songBatches.Add("");
        for (int id = 0; id < (songIDs.Count + songIdsToDownload.Count); id++) {
            // A full batch loses its trailing separator before a new empty batch is opened.
            if (batchItemsCount >= BATCH_MAX_ITEMS_COUNT) {
                // remove extra char at the end
                songBatches[songBatches.Count - 1] = songBatches[songBatches.Count - 1].Substring(0, songBatches[songBatches.Count - 1].Length - 1);
                batchItemsCount = 0;
                songBatches.Add("");
            }
            // Indexes past songIDs.Count read from songIdsToDownload, so both lists are walked as
            // one sequence.
            string idStr = (id >= songIDs.Count) ? songIdsToDownload[id - songIDs.Count] + "" : songIDs[id] + "";
            songBatches[songBatches.Count - 1] += idStr + Separator;
            batchItemsCount++;
        }
        // remove extra char at the end
        if (!string.IsNullOrEmpty(songBatches[songBatches.Count - 1])) {
            // The last batch is trimmed only when it has content, since with no ids at all it
            // stays empty.
            songBatches[songBatches.Count - 1] = songBatches[songBatches.Count - 1].Substring(0, songBatches[songBatches.Count - 1].Length - 1);
        }

        // An empty first batch means there are no ids at all, so no iGetSongs request is made.
        if (!string.IsNullOrEmpty(songBatches[0])) {
            for (int batchId = 0; batchId < songBatches.Count; batchId++) {
                // Records whether this batch created any item, so the XML and cabinet are rebuilt
                // once per batch and only when needed.
                bool newSongsAvailable = false;

                MelvotraWWWForm tForm = new MelvotraWWWForm("iGetSongs");
                tForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
                tForm.AddField("ids", songBatches[batchId]);
                tForm.AddField("retina", SETTINGS.THIS_IS_RETINA_SCREEN.ToString(CultureInfo.InvariantCulture));

                if (debug.IsVerbose)
                    Debug.Log(tForm.Serialize());

                MelvotraRequest tr = new MelvotraRequest(this, tForm.Form, "", 15f, tForm.ActionName, true);
                yield return tr.coroutine;
                string responseMessage;
                // A batch whose reply has errors is skipped, and the loop moves on to the next
                // batch.
                JSONObject json = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out responseMessage, debug.IsVerbose);
                if (json != null) {
                    if (debug.IsVerbose)
                        Debug.Log(tForm.ActionName + ":\n" + responseMessage);

                    // Each song entry is read by fixed position: [1] cover URL, [2]-[6] vocabulary
                    // terms, [10]-[11] singer and duet, [12] tracks, [13] states.
                    for (int i = 0; i < json.list[1].list.Count; i++) {
                        JSONObject sJson = json.list[1].list[i];
                        int id;
                        // Entries whose id does not parse as an integer are ignored.
                        if (int.TryParse(sJson.list[0].str, out id)) {

                            // Check if this item is already in the cabinet so it doesn't generate a new score, for instance after a base64 update
                            if (ProductDownloaderBehaviour.Instance.GetShoppingItem(id) == null) {
                                
                                {

                                    // 0. songId
                                    string coverUrl = sJson.list[1].str;
                                    VocabularyTerm composer = new VocabularyTerm(sJson.list[2].list);
                                    VocabularyTerm arranger = new VocabularyTerm(sJson.list[3].list);
                                    VocabularyTerm lyricist = new VocabularyTerm(sJson.list[4].list);
                                    VocabularyTerm genre = new VocabularyTerm(sJson.list[5].list);
                                    VocabularyTerm style = new VocabularyTerm(sJson.list[6].list);
                                    VocabularyTerm singer = new VocabularyTerm(sJson.list[10].list);
                                    VocabularyTerm duetDesignation = new VocabularyTerm(sJson.list[11].list);
                                    string tracks = sJson.list[12].str;
                                    List<int> states = new List<int>();
                                    foreach (JSONObject state in sJson.list[13].list) {
                                        // States arrive as numbers and are rounded to ints.
                                        states.Add(Mathf.RoundToInt(state.n)); 
                                    }

                                    // A missing bySubscription counts as true; a free score forces
                                    // it to false below.
                                    bool bySubscription = sJson.HasField("bySubscription") ? sJson["bySubscription"].b : true;

                                    VocabularyTerm keyboardTerm = new VocabularyTerm();
                                    VocabularyTerm microTerm = new VocabularyTerm();
                                    JSONObject arrangementArray = sJson.HasField("arrangement") ? sJson["arrangement"] : null;
                                    JSONObject diffLevels = sJson.HasField("diff_levels") ? sJson["diff_levels"] : null;

                                    // Keyboard and micro terms stay empty unless arrangement has
                                    // more than 8 entries and starts with a string; in that case
                                    // diff_levels supplies the micro term.
                                    if (arrangementArray != null && arrangementArray.list.Count > 8 && arrangementArray.list[0].IsString) {
                                        keyboardTerm = new VocabularyTerm(arrangementArray.list);
                                        microTerm = new VocabularyTerm(diffLevels.list);
                                    }

                                    bool printingBlocked = JsonExtensions.GetBoolByKey(sJson, "printingBlocked");

                                    // The cover cache name is the id plus ".png", e.g. "42.png".
                                    // The URL is queued for download only after all batches.
                                    string cacheId = id + ".png";
                                    MissingCovers.Add(new KeyValuePair<int, string>(id, coverUrl));

                                    bool freeScore = FreeScoresManager.CheckIfScoreIsFree(id);

                                    if (freeScore) {
                                        bySubscription = false;
                                    }

                                    XMLShoppingItem xmlItem = new XMLShoppingItem(
                                        id, 
                                        cacheId, 
                                        composer, 
                                        arranger, 
                                        lyricist, 
                                        keyboardTerm, 
                                        genre, 
                                        style, 
                                        microTerm, 
                                        singer, 
                                        duetDesignation, 
                                        freeScore, 
                                        tracks, 
                                        bySubscription, 
                                        states, 
                                        printingBlocked, 
                                        DateTime.Now.ToString(SETTINGS.DATE_FORMAT)
                                    );

                                    // The item gets every folder listed for it in
                                    // songsInFoldersDatas, and the default folder is removed after
                                    // each add. Only when no folder matches does it go into the
                                    // default folder at position 0.
                                    bool isInAnyFolder = false;
                                    for (int j = 0; j < songsInFoldersDatas.Count; j++) {
                                        if (songsInFoldersDatas[j].SongId == id) {
                                            xmlItem.AddToFolder(songsInFoldersDatas[j].FolderName, songsInFoldersDatas[j].PositionInFolder);
                                            xmlItem.RemoveFromFolder(BasicObjects.DefaultFolderName);
                                            isInAnyFolder = true;
                                        }
                                    }
                                    if(!isInAnyFolder) {
                                        // Add data for the default folder
                                        xmlItem.AddToFolder(BasicObjects.DefaultFolderName, 0);
                                    }
                                    
                                    ShoppingItem item = new ShoppingItem(xmlItem, "", "");
                                    // The item is registered in both the id dictionary and the XML
                                    // list, so the following UpdateXMLWithCurrentXMLShoppingItems
                                    // stores it and later lookups by id find it.
                                    ProductDownloaderBehaviour.Instance.CurrentShoppingItems[item.SongId] = item;
                                    ProductDownloaderBehaviour.Instance.CurrentXMLShoppingItems.Add(xmlItem);

                                    newSongsAvailable = true;
                                }
                            }
                        }
                    }

                    // Storing, regenerating cabinet items and refreshing the screen once per batch
                    // makes new songs visible before all batches finish.
                    if (newSongsAvailable) {
                        ProductDownloaderBehaviour.Instance.UpdateXMLWithCurrentXMLShoppingItems();
                        ProductDownloaderBehaviour.Instance.GenerateCabinetItemsFromXML();
                        if (BasicObjects.Instance.ScreenManager != null) {
                            BasicObjects.Instance.ScreenManager.Scores.UpdateCabinetItems();
                        }
                    }
                }
            }
        }

        // Data is ready to work with
        if (dataImportedcallback != null) {
            // Runs after all batches and before any cover is downloaded.
            dataImportedcallback();
        }
   
        // Download covers
        DownloadSongCoverImages(MissingCovers);
    }

    /// <summary>
    /// Clears the stored queue so that the next start does not resume it, and stops the running
    /// downloader. Nulling the field lets a later import start a new one.
    /// </summary>
    public void OnLogOut() {
        ClearSongCoversLocalStorageList();
        if (SongCoversCoroutine != null) {
            StopCoroutine(SongCoversCoroutine);
            SongCoversCoroutine = null;
        }
    }

    /// <summary>
    /// Merges the covers into the stored queue. A download starts only when the queue has entries
    /// and no downloader is running; otherwise the registered covers callbacks fire at once.
    /// </summary>
    public void DownloadSongCoverImages(List<KeyValuePair<int, string>> missingCovers) {
        if (debug.IsVerbose) {
            Debug.Log("DownloadAutoSynchCoverImages: missingCovers.Count = " + missingCovers.Count);
        }

        List<KeyValuePair<int, string>> songsQueue = AddToSongCoversDownloadList(missingCovers);

        if (songsQueue.Count > 0 && SongCoversCoroutine == null) {
            SongCoversCoroutine = StartCoroutine(DownloadSongCoverImagesCoroutine());
        }
        else {
            FireCoversLoadedCallBack();
        }
    }
    /// <summary>
    /// Downloads song covers sequentially
    /// </summary>
    IEnumerator DownloadSongCoverImagesCoroutine() {
        if (debug.IsVerbose) {
            Debug.Log("DownloadSongCoverImagesCoroutine Start");
            Debug.Log("Song Importer IDs: " + PlayerPrefs.GetString("SongsImporterIDs"));
            Debug.Log("Song Importer URLs: " + PlayerPrefs.GetString("SongsImporterURLs")); 
        }

        // Each pass reads the head of the stored queue and removes it before the next pass,
        // whether the download failed, threw or succeeded. The loop ends once the stored ids
        // string is empty.
        while (!SongCoversDownloadListEmpty()) {

            // Get first song to download
            KeyValuePair<int, string> toDownload = GetSongCoverToDownload();
            int songId = toDownload.Key;
            string url = toDownload.Value;
            
            // A blank URL is logged, and the entry falls through to the removal at the end of the
            // loop.
            if (string.IsNullOrWhiteSpace(url)) {
                Debug.LogError("ProductDownloaderBehaviour: Tried to download texture from missing url for score ID " + songId);
            }
            else {

                TextureRequest tr = new TextureRequest(this, url, 5f, 16f, "GetComposerImage");
                yield return tr.coroutine;
                // On a failed request the entry is removed and the next one is tried, with no
                // retry.
                if (tr.Result != UnityWebRequest.Result.Success) {
                    Debug.LogError("ProductDownloaderBehaviour: Downloading composer image WWW error: " + tr.Error + ", toDownload.Value = " + url);
                    RemoveFromSongCoversDownloadList(songId);
                    continue;
                }
                // Saving waits frame by frame while the studio player is playing.
                while (StudioPlayerBehaviour.Instance && StudioPlayerBehaviour.Instance.IsPlaying)
                    yield return null;
                try {
                    ProductDownloaderBehaviour.Instance.SaveTextureFromCabinet(tr.Texture, toDownload.Key.ToString(CultureInfo.InvariantCulture), url);
                }
                catch (Exception e) {
                    Debug.Log("Cannot download " + songId + " cover: " + url);
                    Debug.Log("ProductDownloaderBehaviour: DownloadAutoSynchCoverImagesCoroutine exception: " + e);
                    // Dispose is called on this path too, because continue skips the later
                    // Dispose.
                    tr.Dispose();
                    RemoveFromSongCoversDownloadList(songId);
                    continue;
                }
                tr.Dispose();

                // Waits one frame after saving before the cabinet item reloads its texture.
                yield return null;
                if (BasicObjects.Instance.ScreenManager != null && BasicObjects.Instance.ScreenManager.Scores.GetExistingCabinetItem(songId) != null) {
                    BasicObjects.Instance.ScreenManager.Scores.GetExistingCabinetItem(songId).Item.UpdateTexture();
                }
            }

            RemoveFromSongCoversDownloadList(songId);
        }

        // Once the queue is drained, the covers of the top-level folders are refreshed using the
        // keys of the root node's children.
        if (BasicObjects.Instance.ScreenManager != null) {
            // Update folders icons
            FolderNode topFolder = FoldersManagerBehaviour.RootFolderNode;
            BasicObjects.Instance.ScreenManager.Scores.UpdateFolderCovers(topFolder.Nodes.Values.Select((FolderNode n) => n.Key));
        }


        if (debug.IsVerbose)
            Debug.Log("DownloadSongCoverImagesCoroutine Finish");

        // Fires the callbacks of every import that registered since the last firing.
        FireCoversLoadedCallBack();
        SongCoversCoroutine = null;
    }

    private void FireCoversLoadedCallBack() {
        // Null entries, such as the default coversLoadedCallback, are skipped. The list is then
        // replaced, so each callback runs once.
        for (int i = 0; i < CoversLoadedCallbacks.Count; i++) {
            if (CoversLoadedCallbacks[i] != null) {
                CoversLoadedCallbacks[i]();
            }
        }
        CoversLoadedCallbacks = new List<ImportCallback>();
    }

    /// <summary>
    /// Checks for empty song covers queue
    /// </summary>
    private bool SongCoversDownloadListEmpty() {
        // Only the ids string decides whether the queue is empty; the URLs string is taken to
        // match it.
        return string.IsNullOrEmpty(PlayerPrefs.GetString("SongsImporterIDs", ""));
    }
    /// <summary>
    /// Get first song and url in the queue
    /// </summary>
    private KeyValuePair<int, string> GetSongCoverToDownload() {
        // Precondition: the queue is not empty, since int.Parse of an empty id would throw.
        // Returns the first id and the URL at the same index without removing them.
        List<string> ids = PlayerPrefs.GetString("SongsImporterIDs").Split(Separator).ToList();
        List<string> urls = PlayerPrefs.GetString("SongsImporterURLs").Split(Separator).ToList();
        return new KeyValuePair<int, string>(int.Parse(ids[0]), urls[0]);
    }
    /// <summary>
    /// Adds a song to the queue
    /// </summary>
    /// <param name="id">song id</param>
    /// <param name="url">song url</param>
    private void AddToSongCoversDownloadList(int id, string url) {
        // An id already queued is ignored even if its URL differs. Otherwise the pair is appended
        // and the whole queue is written again.
        List<KeyValuePair<int, string>> missingCovers = GetSongCoversLocalStorageList();
        for (int i = 0; i < missingCovers.Count; i++) {
            if (missingCovers[i].Key == id) {
                return;
            }
        }

        missingCovers.Add(new KeyValuePair<int, string>(id, url));
        SetSongCoversLocalStorageList(missingCovers);
    }
    /// <summary>
    /// Adds songs to the queue
    /// </summary>
    /// <param name="missingCovers">pairs of song id and url</param>
    private List<KeyValuePair<int, string>> AddToSongCoversDownloadList(List<KeyValuePair<int, string>> missingCovers) {
        // A pair is skipped only when both its id and its URL match, since KeyValuePair equality
        // compares both; e.g. adding (7, b) when (7, a) is queued leaves two entries for 7.
        // Returns the whole stored queue, not just the added pairs.
        List<KeyValuePair<int, string>> missingCoversLocalStorage = GetSongCoversLocalStorageList();
        foreach (KeyValuePair<int, string> missingCover in missingCovers) {        
            if (!missingCoversLocalStorage.Contains(missingCover)) {
                missingCoversLocalStorage.Add(missingCover);
            } 
        }
        SetSongCoversLocalStorageList(missingCoversLocalStorage);
        return missingCoversLocalStorage;
    }
    /// <summary>
    /// Removes song with id in the queue
    /// </summary>
    /// <param name="songId">song id</param>
    private void RemoveFromSongCoversDownloadList(int songId) {
        List<KeyValuePair<int, string>> missingCovers = GetSongCoversLocalStorageList();
        // Only the first entry with this id is removed, and nothing is written when the id is
        // absent.
        int indexToRemove = -1;
        for (int i = 0; i < missingCovers.Count; i++) {
            if (missingCovers[i].Key == songId) {
                indexToRemove = i;
                break;
            }
        }
        if (indexToRemove >= 0) {
            missingCovers.RemoveAt(indexToRemove);
            SetSongCoversLocalStorageList(missingCovers);
        }
    }
    /// <summary>
    /// Get current queue of song covers
    /// </summary>
    private List<KeyValuePair<int, string>> GetSongCoversLocalStorageList() {
        // Rebuilds the pairs by index from the two stored strings, so entry i of the ids goes with
        // entry i of the URLs.
        List<KeyValuePair<int, string>> missingCovers = new List<KeyValuePair<int, string>>();
        if (SongCoversDownloadListEmpty()) {
            return missingCovers;
        }

        List<string> ids = PlayerPrefs.GetString("SongsImporterIDs").Split(Separator).ToList();
        List<string> urls = PlayerPrefs.GetString("SongsImporterURLs").Split(Separator).ToList();

        for (int i = 0; i < ids.Count; i++) {
            missingCovers.Add(new KeyValuePair<int, string>(int.Parse(ids[i]), urls[i]));
        }

        return missingCovers;
    }
    /// <summary>
    /// Saves song covers to queue
    /// </summary> 
    /// <param name="missingCovers">pairs of id url</param>
    private void SetSongCoversLocalStorageList(List<KeyValuePair<int, string>> missingCovers) {
        // Example: [(3, u1), (8, u2)] stores ids "3|8" and URLs "u1|u2". An empty list stores two
        // empty strings, which read back as an empty queue.
        string idsString = "";
        string urlsString = "";

        for (int i = 0; i < missingCovers.Count; i++) {
            idsString += missingCovers[i].Key + (i < missingCovers.Count - 1 ? Separator.ToString() : "");
            urlsString += missingCovers[i].Value + (i < missingCovers.Count - 1 ? Separator.ToString() : "");
        }

        PlayerPrefs.SetString("SongsImporterIDs", idsString);
        PlayerPrefs.SetString("SongsImporterURLs", urlsString);
        // Save writes the preferences to disk at once, so the queue is kept for a later start.
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Empties queue
    /// </summary>
    private void ClearSongCoversLocalStorageList() {
        // Setting both keys to empty strings makes SongCoversDownloadListEmpty return true.
        PlayerPrefs.SetString("SongsImporterIDs", "");
        PlayerPrefs.SetString("SongsImporterURLs", "");
        PlayerPrefs.Save();
    }
}
