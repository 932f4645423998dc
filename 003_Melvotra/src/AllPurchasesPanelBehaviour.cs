/*
 * Drives a purchases list panel: on opening it fetches the user's purchases from the server,
 * parses folder and song entries into id-keyed dictionaries, and adds the default free scores
 * built from local XML. FillPurchasesDataCoroutine filters both dictionaries by the search text,
 * sorts them into FolderDataList and LineDataList, and sizes the scroll content. Each row index
 * maps to folders first, then songs, and rows come from a pool or are instantiated. Selection
 * lives in static id sets that GetLineState reads for each created row. Delete mode sends the
 * selected ids to the server as deleted; import mode hands them to the song importer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System.IO;
using System;
using System.Globalization;
using System.Xml.Serialization;


public class AllPurchasesPanelBehaviour : PanelBase
{
    public ImportBannerBehaviour ImportBanner;

    [Header("Internal")]
    public Text SubTitle;
    public InputField SearchIF;
    public GameObject SelectAllContainer;
    public ImageCheckerBehaviour SelectAllChecker;
    public Text SelectAllText;

    public ScrollRect Scroll;
    public SynchronisationLinesManagerBehaviour LinesManager;

    public GameObject NoScoresAvailable; 

    /// <summary>
    /// Cached list of all folders; filled from server json. 
    /// Refiltered by sorched string.
    /// </summary>
    private readonly Dictionary<int, PurchaseFolderData> AllFolderDataDict = new Dictionary<int, PurchaseFolderData>();

    /// <summary>
    /// List of all shown folders. 
    /// Filled after filtering AllFolderDataDict.
    /// LinesManager refers to this list.
    /// </summary>
    private readonly List<PurchaseFolderData> FolderDataList = new List<PurchaseFolderData>();

    /// <summary>
    /// Row behaviours currently on screen; SetAllSelected, OnItemAddedToCabinet and
    /// UpdateCreatedSongsImportedState update only these, so rows created later take their state
    /// from GetLineState instead.
    /// </summary>
    private readonly HashSet<FolderLineBehaviour> FoldersLines = new HashSet<FolderLineBehaviour>();
    /// <summary>
    /// Inactive folder row objects kept for reuse by GetInstance; RemoveFolderLine pushes here only
    /// while the count is below folderLinesPoolSize.
    /// </summary>
    private readonly Stack<GameObject> FolderLinesPool = new Stack<GameObject>();
    /// <summary>
    /// Overwritten in Awake, so this initial value only stands until then.
    /// </summary>
    private int folderLinesPoolSize = 5;

    /// <summary>
    /// Cached list of all songs; filled from server json.
    /// Refiltered by sorched string.
    /// </summary>
    private readonly Dictionary<int, PurchaseLineData> AllLineDataDict = new Dictionary<int, PurchaseLineData>();

    /// <summary>
    /// List of all shown songs. 
    /// Filled after filtering AllLineDataDict.
    /// LinesManager refers to this list.
    /// </summary>
    private readonly List<PurchaseLineData> LineDataList = new List<PurchaseLineData>();

    /// <summary>
    /// Song rows currently created; same role as FoldersLines for songs.
    /// </summary>
    private readonly HashSet<PurchaseLineBehaviour> PurchaseLines = new HashSet<PurchaseLineBehaviour>();
    private readonly Stack<GameObject> PurchaseLinesPool = new Stack<GameObject>();
    /// <summary>
    /// Upper bound on pooled song rows; Awake sets it to 70 or 35 depending on the device flag.
    /// </summary>
    private int purchaseLinesPoolSize = 30;

    [Space]
    private bool DataReady;

    [Header("Prefabs")]
    public RectTransform PurchaseLinePrefab;
    public RectTransform FolderSynchPrefab;
    
    public GameObject DeleteModeButton;
    public GameObject CancelDeleteButton;

    public ButtonDisableBehaviour ImportSelectedButton;
    public ButtonDisableBehaviour DeleteSelectedButton;
    public Text ImportInstructionsText;

    /// <summary>
    /// Number of rows after filtering: filtered folders plus filtered songs, e.g. 3 folders and 40
    /// songs give 43.
    /// </summary>
    public int SynchronisationLinesCount { get; private set; }

    private bool _isInDeleteMode;
    public bool IsInDeleteMode
    {
        get { return _isInDeleteMode; }
        // Switching mode swaps the visible action buttons and texts, then clears the whole
        // selection so that rows are restated under the new mode's rules.
        set
        {
            _isInDeleteMode = value;

            DeleteModeButton.SetActive(!value);
            CancelDeleteButton.SetActive(value);

            SubTitle.text = IsInDeleteMode ?
                VOCABULARY.AllPurchasesSubTitleDelete.Get() : VOCABULARY.AllPurchasesSubTitleImport.Get();

            ImportSelectedButton.gameObject.SetActive(!IsInDeleteMode);
            DeleteSelectedButton.gameObject.SetActive(IsInDeleteMode);

            if (ImportInstructionsText != null)
            {
                ImportInstructionsText.text = IsInDeleteMode ? VOCABULARY.AllPurchasesDeleteMode.Get() : VOCABULARY.AllPurchasesImportMode.Get();
            }

            // Needed because GetLineState treats imported items differently per mode: in import
            // mode they show as Imported, in delete mode they can be selected.
            SetAllSelected(false);
        }
    }

    /// <summary>
    /// Static, so the selection is shared by every instance of this panel; cleared on each open.
    /// </summary>
    public static HashSet<int> SelectedSongIds = new HashSet<int>();
    public static HashSet<int> SelectedFolderIds = new HashSet<int>();
    /// <summary>
    /// Songs the server flagged as deleted, plus songs deleted here; the parser skips them,
    /// including matching default XML entries.
    /// </summary>
    public static HashSet<int> SongIdsDeletedFromJson = new HashSet<int>();
    /// <summary>
    /// Ids already present locally; used only in import mode to show rows as Imported and to keep
    /// them out of select all.
    /// </summary>
    private HashSet<int> importedSongIds = new HashSet<int>();
    private HashSet<int> importedFolderIds = new HashSet<int>();

    /// <summary>
    /// Pool sizes depend on the device flag; with 0 folder pool slots every removed folder row is
    /// destroyed instead of reused.
    /// </summary>
    private void Awake()
    {
        folderLinesPoolSize = SETTINGS.IOS_DEVICE_NEW ? 5 : 0;
        purchaseLinesPoolSize = SETTINGS.IOS_DEVICE_NEW ? 70 : 35;
    }

    /// <summary>
    /// Resets all selection and import state, hides the empty and select-all UI, and starts the
    /// server fetch; the preloader stays up until that fetch finishes.
    /// </summary>
    [ContextMenu("OnOpened")]
    public override void OnOpened()
    {
        base.OnOpened();

        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AllPurchasesOpened);

        if (ImportBanner != null)
        {
            ImportBanner.Hide();
        }

        SongIdsDeletedFromJson.Clear();
        SelectedSongIds.Clear();
        SelectedFolderIds.Clear();

        importedFolderIds.Clear();
        importedSongIds.Clear();

        SearchIF.text = "";
        NoScoresAvailable.SetActive(false);
        SelectAllContainer.SetActive(false);

        // Setting the mode here also runs SetAllSelected(false) and refreshes the buttons for
        // import mode.
        IsInDeleteMode = false;

        LinesManager.Reset();
        LinesManager.enabled = false;
        // The lines manager gets the row height from the prefab before any rows exist.
        LinesManager.LineHeight = PurchaseLinePrefab.sizeDelta.y;

        StartCoroutine(GetAllPurchasesCoroutine());
    }

    public override void OnClosed()
    {
        base.OnClosed();
        Clear();
    }

    /// <summary>
    /// Refreshes the action buttons and the select-all label from the combined count of selected
    /// songs and folders; only the button that is active in the current mode is updated.
    /// </summary>
    public void OnSelectedChanged()
    {
        var totalSelected = SelectedSongIds.Count + SelectedFolderIds.Count;
        if (DeleteSelectedButton.gameObject.activeSelf)
        {
            DeleteSelectedButton.IsInteractable = (totalSelected > 0);
        }
        if (ImportSelectedButton.gameObject.activeSelf)
        {
            ImportSelectedButton.IsInteractable = (totalSelected > 0);
        }

        // The checker shows checked whenever anything is selected, so OnSelectAllClicked clears
        // everything when even one item is selected.
        SelectAllChecker.IsChecked = (totalSelected > 0);
        var selectText = VOCABULARY.SelectAll.Get();
        if (totalSelected > 0)
        {
            // With 2 songs and 1 folder selected, the count passed to the format string is 3.
            selectText = string.Format(VOCABULARY.SelectedNItems.Get(), totalSelected);
        }
        SelectAllText.text = selectText;
    }

    /// <summary>
    /// Analytics are recorded only when entering delete mode, not when leaving it.
    /// </summary>
    public void OnChangeModeButtonClick()
    {
        IsInDeleteMode = !IsInDeleteMode;
        if(IsInDeleteMode){
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AllPurchasesSwitchedToDeleteMode,
                new Dictionary<string, string>()
                {
                    {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()}
                }
            );
        }
    }

    /// <summary>
    /// Selecting all takes every filtered id, not every loaded id, so items hidden by the search
    /// stay unselected.
    /// </summary>
    private void SetAllSelected(bool isSelected)
    {
        if (isSelected)
        {
            // These assignments replace the static sets with new instances instead of filling the
            // existing ones.
            SelectedSongIds = new HashSet<int>(LineDataList.Select(d => d.SongId));
            SelectedFolderIds = new HashSet<int>(FolderDataList.Select(d => d.FolderId));

            // In import mode, items already imported are removed from the selection; e.g. 10
            // visible songs with 4 imported leave 6 selected.
            if (!IsInDeleteMode)
            {
                SelectedSongIds.ExceptWith(importedSongIds);
                SelectedFolderIds.ExceptWith(importedFolderIds);
            }
        }
        else
        {
            SelectedSongIds.Clear();
            SelectedFolderIds.Clear();
        }

        // Only existing rows are restated here; GetLineState still returns Imported for imported
        // ids in import mode even when isSelected is true.
        foreach (var folder in FoldersLines)
        {
            folder.State = GetLineState(true, folder.FolderId, isSelected);
        }

        foreach (var line in PurchaseLines)
        {
            line.State = GetLineState(false, line.SongId, isSelected);
        }

        OnSelectedChanged();
    }

    /// <summary>
    /// Used in scene.
    /// </summary>
    public void OnSelectAllClicked()
    {
        // Toggles from the checker state: if anything is selected, everything is cleared,
        // otherwise all filtered items are selected.
        SetAllSelected(!SelectAllChecker.IsChecked);
    }

    /// <summary>
    /// Does nothing when the selection is empty; otherwise it opens a confirmation popup whose
    /// confirm button calls OnDeleteConfirmed and whose cancel button has no callback.
    /// </summary>
    public void OnDeleteSelectedClick()
    {
        if (SelectedSongIds.Count == 0 && SelectedFolderIds.Count == 0)
            return;

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
            VOCABULARY.AllPurchasesConfirmDeleteTitle.Get(),
            VOCABULARY.AllPurchasesConfirmDeleteMessage.Get(),
            new UniversalPopupBehaviour.ButtonData
            {
                caption = VOCABULARY.Cancel.Get(),
                isHighlighted = true
            },
            new UniversalPopupBehaviour.ButtonData
            {
                caption = VOCABULARY.AllPurchasesConfirmDeleteButton.Get(),
                callback = OnDeleteConfirmed
            });
    }

    /// <summary>
    /// Removes the selected items from the local dictionaries before the server call, so the refill
    /// in MarkAsDeletedCoroutine no longer shows them.
    /// </summary>
    public void OnDeleteConfirmed()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);

        // The id strings are built while the selection still holds them; the selection is cleared
        // only after the server request returns.
        var foldersToDelete = string.Join(new string(SETTINGS.Separator), SelectedFolderIds);
        foreach (var id in SelectedFolderIds)
        {
            AllFolderDataDict.Remove(id);
        }

        var songsToDelete = string.Join(new string(SETTINGS.Separator), SelectedSongIds);
        // Recording the songs as deleted also keeps the parser from adding them back from the
        // default XML on a later parse during this opening.
        SongIdsDeletedFromJson.UnionWith(SelectedSongIds);
        foreach (var id in SelectedSongIds)
        {
            AllLineDataDict.Remove(id);
        }

        StartCoroutine(MarkAsDeletedCoroutine(foldersToDelete, songsToDelete));

        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
            MixPanelEvents.AllPurchasesDeleteConfirmed,
            new Dictionary<string, string>()
            {
                {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()},
                {"Song Ids", songsToDelete},
                {"Folder Ids", foldersToDelete}
            }
        );
    }

    private static DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);
    /// <summary>
    /// Posts the deleted ids, then clears the selection and refilters the lists, closing the
    /// preloader at the end of the refill.
    /// </summary>
    IEnumerator MarkAsDeletedCoroutine(string FoldersToDelete, string SongsToDelete)
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        WWWForm form = new WWWForm();
        form.AddField("action", "iMarkAsDeleted");
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());

        form.AddField("songIds", SongsToDelete);
        form.AddField("folderIds", FoldersToDelete);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 10, "iMarkAsDeleted", true);
        yield return tr.coroutine;

        ProductDownloaderBehaviour.WWWRHasError(tr, true);

        // This step runs whether or not the request reported an error.
        SetAllSelected(false);
        StartCoroutine(FillPurchasesDataCoroutine(CurrentInstrumentId, true));
    }

    public void CloseMyself()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    /// <summary>
    /// Runs on close: stops every coroutine, releases row textures before the rows go back to the
    /// pool or are destroyed, then destroys the pools as well.
    /// </summary>
    private void Clear()
    {
        IsKeepingPreloader = false;
        StopAllCoroutines();

        LinesManager.enabled = false;
        LinesManager.Reset();

        AllLineDataDict.Clear();
        LineDataList.Clear();

        AllFolderDataDict.Clear();
        FolderDataList.Clear();

        // Textures are unloaded while the rows are still tracked, since
        // ClearAllSynchronisationLines empties PurchaseLines.
        foreach (var line in PurchaseLines)
        {
            line.UnloadTextures();
        }
        ClearAllSynchronisationLines();

        ClearPools();

        SearchIF.SetTextWithoutNotify("");

        Resources.UnloadUnusedAssets();

        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
    }
    
    /// <summary>
    /// Set from the user's instrument once the server responds; used for default XML entries and
    /// for refills.
    /// </summary>
    private int CurrentInstrumentId;

    /// <summary>
    /// When true, GetAllPurchasesCoroutine leaves the preloader open after loading; Clear resets it
    /// to false.
    /// </summary>
    public bool IsKeepingPreloader = false;

    /// <summary>
    /// Fetches all purchases with folders and deleted items included, parses them, and fills the
    /// list. On a request error only an alert is shown, the dictionaries stay as they were and
    /// jsonText stays empty for analytics.
    /// </summary>
    private IEnumerator GetAllPurchasesCoroutine()
    {
        var time = Time.time;
        DataReady = false;

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        yield return new WaitForEndOfFrame();

        // Subscribed items are requested when either subscription check is active.
        int includeSubscribed = (AccessManager.Instance.Subscription.IsSubscriptionActive || AccessManager.Instance.Subscription.IsMusicTheoryActive) ? 1 : 0;

        MelvotraWWWForm tform = new MelvotraWWWForm("iGetAllPurchases");

        tform.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());

        tform.AddField("includeSubscribed", includeSubscribed);
        tform.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        tform.AddField("includeFolders", 1);
        tform.AddField("includeDeleted", 1);

        if(debug.IsVerbose){
            Debug.Log(tform.Serialize());
        }

        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 40f, "iGetAllPurchases");
        yield return tr.coroutine;

        yield return null;

        yield return null;

        string jsonText = "";

        if (!string.IsNullOrEmpty(tr.Error))
        {
          NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
          Debug.LogError(tform.ActionName + " error: " + tr.Error);
        }
        else
        {
            var instrumentId = BasicObjects.Instance.SettingsManager.GetUserInstrumentId();

           jsonText = DownloadManager.FixCharacterEncoding(tr.Response);

            if(debug.IsVerbose)
                Debug.Log("iGetAllPurchases\n" + CustomDebug.Truncate(jsonText));

            // Must be set before parsing, since default XML entries take CurrentInstrumentId as
            // their instrument.
            CurrentInstrumentId = instrumentId;

            yield return ParseAllPurchasesJson(jsonText);

            yield return FillPurchasesDataCoroutine(CurrentInstrumentId);

            // Records the current UTC time in invariant culture using the settings date format.
            AutoSynchManagerBehaviour.ResetNewPurchasesSynchTime(DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture));
        }
        
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AllPurchasesLoaded, new Dictionary<string, string>()
        {
            {"email",BasicObjects.Instance.SettingsManager.GetUserEmail()},
            {"includeSubscribed",(AccessManager.Instance.Subscription.IsSubscriptionActive ? "1" : "0")},    
            {"Data",DownloadManager.MakeFriendlyURL(jsonText, false)}
        });

        tr.Dispose();

        // The preloader is closed here unless a caller asked to keep it.
        if (!IsKeepingPreloader)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }

        DataReady = true;
    }

    /// <summary>
    /// Skips the refilter when nothing has been loaded yet.
    /// </summary>
    public void OnSearchEndEdit()
    {
        if (AllFolderDataDict.Count == 0 && AllLineDataDict.Count == 0)
            return;

        // Stops any fill still running so two fills never change the lists at once; this also
        // stops every other coroutine on this behaviour.
        StopAllCoroutines();

        StartCoroutine(FillPurchasesDataCoroutine(CurrentInstrumentId, true));
    }

    

    /// <summary>
    /// Rebuilds both dictionaries and the imported id sets from the response. The third element of
    /// the root holds folder entries and the second holds song entries; every 201 entries the loop
    /// yields a frame.
    /// </summary>
    private IEnumerator ParseAllPurchasesJson(string json)
    {
        LinesManager.enabled = false;
        var scoreCreationIterator = 0;        
        SongIdsDeletedFromJson.Clear();

        // Each folder node is read as a list: name at index 0, numeric id at 1, and an optional
        // delete flag at 2.
        var scoreGetter = new JSONObject(json).list[2];

        AllFolderDataDict.Clear();
        importedFolderIds.Clear();
        foreach (var node in scoreGetter.list)
        {
            var scoreId = node.list[0].str;

            // Only entries that FolderNode.IsRootFolder accepts become folder rows; other entries
            // in this list are ignored.
            if (FolderNode.IsRootFolder(scoreId))
            {
                // The id arrives as a number and is rounded to int; a repeated id overwrites the
                // earlier entry.
                int FolderId = Mathf.RoundToInt(node.list[1].n);

                // Nodes with only two elements are treated as not flagged.
                var isInDeleteData = node.list.Count > 2 ? node.list[2].b : false;

                AllFolderDataDict[FolderId] = new PurchaseFolderData(FolderId, scoreId, isInDeleteData);

                if (BasicObjects.Instance.FoldersManager.CheckIfThisFolderIsInCabinet(scoreId))
                {
                    importedFolderIds.Add(FolderId);
                }

                // Yields after the 201st counted folder, then after each further 201, keeping one
                // frame's work bounded.
                if (++scoreCreationIterator > 200)
                {
                    yield return null;
                    scoreCreationIterator = 0;
                }
            }
        }

        yield return null;

        scoreCreationIterator = 0;

        JSONObject scoreData = new JSONObject(json).list[1];

        AllLineDataDict.Clear();
        importedSongIds.Clear();
        HashSet<int> processedIds = new HashSet<int>();
        List<int> instrumentsWithPurchases = new List<int>();
        foreach (var node in scoreData.list)
        {
            int songId;
            
            // Entries whose first element is not an integer or whose third element has no string
            // value are skipped entirely.
            if(int.TryParse(node.list[0].str, out songId) && node.list[2].str != null){

                // The seventh element "1" marks the song deleted; it is recorded and skipped even
                // if the same id was already processed.
                if (node.list[6].str == "1")
                {
                    SongIdsDeletedFromJson.Add(songId);
                    continue;
                }


                string songName = node.list[2].str;
                string composerName = node.list[1].str;
                int instrumentId = int.Parse(node.list[3].str);

                // The first occurrence of an id wins; later duplicates are ignored.
                if (processedIds.Contains(songId) || SongIdsDeletedFromJson.Contains(songId))
                {
                    continue;
                }

                // The fifth element "0" is read as subscribed.
                bool isSubscribed = (node.list[4].str == "0");

                // Instruments are collected only from songs that are neither subscribed nor free,
                // each instrument once.
                if (!isSubscribed && !instrumentsWithPurchases.Contains(instrumentId) && !FreeScoresManager.CheckIfScoreIsFree(songId))
                    instrumentsWithPurchases.Add(instrumentId);

                PurchaseLineData lineData = new PurchaseLineData(songId, composerName, songName, instrumentId, isSubscribed);
                AllLineDataDict[songId] = lineData;
                processedIds.Add(songId);
                // test if song is already in local cabinet and is to be shown as selected 
                if (Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(songId))
                {
                    importedSongIds.Add(songId);
                }

                if (++scoreCreationIterator > 200)
                {
                    scoreCreationIterator = 0;
                    yield return null;
                }
            }
        }

        // Adds the default free scores for the user's level, instrument and sub-instrument, unless
        // the server already returned them or they are marked deleted.
        var loadedLocalScores = new XmlSerializer(typeof(XMLCabinetData));

        TextReader textReader = new StringReader(FreeScoresManager.GenerateDefaultXml(
            BasicObjects.Instance.SettingsManager.GetUserLevelId(),
            BasicObjects.Instance.SettingsManager.GetUserInstrumentId(),
            BasicObjects.Instance.SettingsManager.GetUserSubInstrumentId()));

        var xml = (XMLCabinetData)loadedLocalScores.Deserialize(textReader);
        textReader.Close();

        foreach (XMLShoppingItem shoppingItem in xml.ShoppingItems)
        {
            if (processedIds.Contains(shoppingItem.SongId) || SongIdsDeletedFromJson.Contains(shoppingItem.SongId))
            {
                continue;
            }

            // Default entries are never marked subscribed and use the user's current instrument
            // id.
            PurchaseLineData lineData = new PurchaseLineData(shoppingItem.SongId, shoppingItem.ComposerName.Get(), shoppingItem.SongName.Get(), CurrentInstrumentId, false);

            AllLineDataDict.Add(lineData.SongId, lineData);

            // test if song is already in local cabinet and is to be shown as selected 
            if (Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(lineData.SongId))
            {
                importedSongIds.Add(lineData.SongId);
            }
        }


        // The instrument list is stored only when at least one purchased instrument was found.
        if (instrumentsWithPurchases.Count > 0)
        {
            Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.StoreLocalInstrumentPurchaseList(instrumentsWithPurchases);
        }
    }

    /// <summary>
    /// Filters both dictionaries by the processed search text, sorts them, and hands the result to
    /// the lines manager. Folders take row indices 0 to FolderDataList.Count − 1 and songs follow
    /// them.
    /// </summary>
    private IEnumerator FillPurchasesDataCoroutine(int instrumentId, bool closePreloader = false)
    {
        // Existing rows are released first because their indices refer to the previous filter.
        ClearAllSynchronisationLines();


        var scoreCreationIterator = 0;

        // The query and every compared field pass through the same ProcessSearch, so matching is a
        // substring test on processed text; an empty result keeps everything.
        string filter = SETTINGS.ProcessSearch(SearchIF.text);

        yield return null;

        // filter folder list
        FolderDataList.Clear();
        SynchronisationLinesCount = 0;

        foreach (var folderData in AllFolderDataDict.Values)
        {
            if (filter == "" || SETTINGS.ProcessSearch(folderData.FolderName).Contains(filter))
            {
                FolderDataList.Add(folderData);

                if (++scoreCreationIterator > 200)
                {
                    yield return null;
                    scoreCreationIterator = 0;
                }
            }
        }

        // Reset to 0 earlier and set here, so the count briefly misses songs until they are added
        // further down.
        SynchronisationLinesCount = FolderDataList.Count;

        // Folders are sorted by name after filtering.
        yield return null;

        // sort folders
        FolderDataList.Sort((a, b) => a.FolderName.CompareTo(b.FolderName));

        yield return null;

        scoreCreationIterator = 0;

        LineDataList.Clear();
        HashSet<int> processedIds = new HashSet<int>();
        foreach (var line in AllLineDataDict.Values)
        {
            // A song matches on its name, composer, or instrument name in the current language.
            if (filter == "" 
                || SETTINGS.ProcessSearch(line.SongName).Contains(filter) 
                || SETTINGS.ProcessSearch(line.ComposerName).Contains(filter)
                || SETTINGS.ProcessSearch(InstrumentDataConverter.GetInstrumentName(line.InstrumentId, VOCABULARY.GetCurrentLangCode())).Contains(filter)
                )
            {
                LineDataList.Add(line);
                processedIds.Add(line.SongId);
                if (++scoreCreationIterator > 200)
                {
                    scoreCreationIterator = 0;
                    yield return null;
                }
            }
        }

        yield return null;
        scoreCreationIterator = 0;
        SynchronisationLinesCount += LineDataList.Count;
        yield return null;
        scoreCreationIterator = 0;

        // Songs sort by composer and name joined together; e.g. "Bach" with "Air" compares as
        // "BachAir".
        LineDataList.Sort((a, b) => string.Compare(a.ComposerName + a.SongName, b.ComposerName + b.SongName));

        yield return null;

        // Content height is row height times row count; e.g. 43 rows of 80 units give 3440.
        Scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, PurchaseLinePrefab.rect.height * SynchronisationLinesCount);

        // The lines manager is re-enabled only after both lists are complete and the content is
        // sized.
        LinesManager.Reset();
        LinesManager.UpdatePurchaseItems();
        LinesManager.enabled = true;

        // Exactly one of the empty notice and the select-all bar is shown.
        NoScoresAvailable.SetActive(SynchronisationLinesCount == 0);
        SelectAllContainer.SetActive(SynchronisationLinesCount > 0);

        Scroll.verticalNormalizedPosition = 1;

        if (closePreloader)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }

        OnSelectedChanged();
    }

    /// <summary>
    /// Reuses a pooled row when one exists, reactivating it; otherwise instantiates the prefab
    /// under the scroll content. The pool is a stack, so the most recently released row is reused
    /// first.
    /// </summary>
    private RectTransform GetInstance(bool isFolder)
    {
        if (isFolder)
        {
            if (FolderLinesPool.Count > 0)
            {
                var item = FolderLinesPool.Pop().GetComponent<RectTransform>();
                item.gameObject.SetActive(true);
                return item;
            }
            return Instantiate(FolderSynchPrefab, Scroll.content);
        }

        if (PurchaseLinesPool.Count > 0)
        {
            var item = PurchaseLinesPool.Pop().GetComponent<RectTransform>();
            item.gameObject.SetActive(true);
            return item;
        }
        return Instantiate(PurchaseLinePrefab, Scroll.content);
    }

    /// <summary>
    /// Returns every live row to its pool or destroys it, after stopping the lines manager.
    /// </summary>
    public void ClearAllSynchronisationLines()
    {
        Scroll.verticalNormalizedPosition = 1;
        LinesManager.enabled = false;
        LinesManager.Reset();

        // Removes rows one at a time through First() because RemoveFolderLine also removes from
        // the set, which a foreach over that set would not allow.
        while (FoldersLines.Count > 0)
        {
            RemoveFolderLine(FoldersLines.First());
        }
        FoldersLines.Clear();

        while (PurchaseLines.Count > 0)
        {
            RemovePurchaseLine(PurchaseLines.First());
        }
        PurchaseLines.Clear();
    }

    /// <summary>
    /// Builds every filtered row at once rather than on request, yielding every 101 rows; the
    /// content height is based on the total created.
    /// </summary>
    [Obsolete]
    public IEnumerator CreateAllPurchaseItems(bool closePreloader)
    {
        var scoreCreationIterator = 0;

        int numberOfItemsCreated = 0;
        foreach (var folderData in FolderDataList)
        {
            FoldersLines.Add(CreatePurchaseFolder(folderData, numberOfItemsCreated));
            numberOfItemsCreated++;

            if (++scoreCreationIterator > 100)
            {
                scoreCreationIterator = 0;
                yield return null;
            }
        }

        yield return null;
        scoreCreationIterator = 0;

        foreach (var lineData in LineDataList)
        {
            CreatePurchaseLine(lineData, numberOfItemsCreated);
            numberOfItemsCreated++;
            if (++scoreCreationIterator > 100)
            {
                scoreCreationIterator = 0;
                yield return null;
            }
        }

        Scroll.content.sizeDelta = new Vector2(Scroll.content.sizeDelta.x, PurchaseLinePrefab.sizeDelta.y * numberOfItemsCreated);

        yield return null;

        NoScoresAvailable.SetActive(numberOfItemsCreated == 0);

        SelectAllContainer.SetActive(numberOfItemsCreated > 0);

        Scroll.verticalNormalizedPosition = 1;

        if (closePreloader)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }
    }

    /// <summary>
    /// Maps a flat row index onto the two lists: with 3 folders, index 2 is the last folder and
    /// index 5 is song 2. It returns null past the end.
    /// </summary>
    public SynchronisationLineBehaviour CreatePurchaseItemByIndex(int itemIndex)
    {
        if (itemIndex < FolderDataList.Count)
        {
            var folderData = FolderDataList[itemIndex];
            return CreatePurchaseFolder(folderData, itemIndex);
        }

        var folderCount = FolderDataList.Count;
        var purchaseIndex = itemIndex - folderCount;
        if (purchaseIndex < LineDataList.Count)
        {
            var lineData = LineDataList[purchaseIndex];
            return CreatePurchaseLine(lineData, itemIndex);
        }

        return null;
    }

    /// <summary>
    /// Places a pooled or new folder row at its index, fills it and sets its state from the current
    /// mode and selection before tracking it.
    /// </summary>
    public FolderLineBehaviour CreatePurchaseFolder(PurchaseFolderData folderData, int itemIndex)
    {
        RectTransform synchLine = GetInstance(true);
        SetLineTransform(synchLine, itemIndex);

        var behaviour = synchLine.GetComponent<FolderLineBehaviour>();
        behaviour.FillData(folderData, this);
        behaviour.State = GetLineState(true, folderData.FolderId);
        FoldersLines.Add(behaviour);
        return behaviour;
    }

    public PurchaseLineBehaviour CreatePurchaseLine(PurchaseLineData lineData, int itemIndex)
    {
        RectTransform synchLine = GetInstance(false);
        SetLineTransform(synchLine, itemIndex);

        var behaviour = synchLine.GetComponent<PurchaseLineBehaviour>();
        behaviour.FillData(lineData, this);
        behaviour.State = GetLineState(false, lineData.SongId);
        PurchaseLines.Add(behaviour);
        return behaviour;
    }

    /// <summary>
    /// The local position is reset to zero before the anchored y position is set.
    /// </summary>
    public void SetLineTransform(RectTransform rectTransform, int itemIndex)
    {
        rectTransform.localPosition = Vector3.zero;
        SetLinePosition(rectTransform, itemIndex);
    }

    public void SetLinePosition(RectTransform rectTransform, int itemIndex)
    {
        // Rows stack downward from the top: with an 80-unit row, index 4 sits at y = −320.
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, -itemIndex * rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// Returns false for any line that is neither a folder row nor a song row, leaving it
    /// untouched.
    /// </summary>
    public bool RemoveLine(SynchronisationLineBehaviour line)
    {
        if(line is FolderLineBehaviour){
            RemoveFolderLine(line as FolderLineBehaviour);
            return true;
        }
        if(line is PurchaseLineBehaviour){
            RemovePurchaseLine(line as PurchaseLineBehaviour);
            return true;
        }
        return false;
    }

    private void RemoveFolderLine(FolderLineBehaviour line)
    {
        // Rows beyond the pool limit are destroyed; in both cases the row stops being tracked.
        if (FolderLinesPool.Count < folderLinesPoolSize)
        {
            line.gameObject.SetActive(false);
            FolderLinesPool.Push(line.gameObject);
        }
        else
        {
            Destroy(line.gameObject);
        }

        FoldersLines.Remove(line);
    }
    private void RemovePurchaseLine(PurchaseLineBehaviour line)
    {
        if (PurchaseLinesPool.Count < purchaseLinesPoolSize)
        {
            line.gameObject.SetActive(false);
            PurchaseLinesPool.Push(line.gameObject);
        }
        else
        {
            Destroy(line.gameObject);
        }

        PurchaseLines.Remove(line);
    }

    /// <summary>
    /// Destroys the pooled, inactive rows; live rows must already have been released by
    /// ClearAllSynchronisationLines.
    /// </summary>
    private void ClearPools()
    {
        foreach (var item in FolderLinesPool)
        {
            Destroy(item);
        }

        FolderLinesPool.Clear();

        foreach (var item in PurchaseLinesPool)
        {
            Destroy(item);
        }

        PurchaseLinesPool.Clear();
    }

    /// <summary>
    /// Sends copies of the selected id sets to the song importer with the preloader shown;
    /// ImportSelectedFinished runs when it reports completion.
    /// </summary>
    public void ImportSelected()
    {
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ImportSelectedPurchasesClick,
        new Dictionary<string, string>()
        {
            { "Selected score ids", string.Join(", ", SelectedSongIds) },
            { "Selected folder ids", string.Join(", ", SelectedFolderIds) }
        });

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        Melvotra.Framework.PersistentSingletonPrefab<SongImporterBehaviour>.Instance.ImportToCabinet(
            SelectedSongIds.ToList(), SelectedFolderIds.ToList(),
            null, ImportSelectedFinished);
    }

    /// <summary>
    /// Marks what was selected as imported, reloads the scores screen, and then clears the
    /// selection, which restates the visible rows as Imported.
    /// </summary>
    public void ImportSelectedFinished()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        BasicObjects.Instance.ScreenManager.Scores.Reload();

        // Must come before SetAllSelected(false), which empties the sets being merged here.
        importedFolderIds.UnionWith(SelectedFolderIds);
        importedSongIds.UnionWith(SelectedSongIds);

        SetAllSelected(false);
    }

    /// <summary>
    /// Counts running ImportToCabinetCoroutine instances; OnInternetNotAvailable checks it.
    /// </summary>
    public int numberOfImportCoroutinesWorking = 0;
    /// <summary>
    /// Takes songs from songsToImport one at a time, waits for each save to finish, and unloads
    /// unused assets between saves.
    /// </summary>
    private IEnumerator ImportToCabinetCoroutine()
    {
        numberOfImportCoroutinesWorking++;

        while (songsToImport.Count > 0)
        {
            var song = songsToImport.First();
            songsToImport.Remove(song);

            yield return StartCoroutine(Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveSongToCabinetCoroutine(song.SongId,
                song.BySubscription, OnItemAddedToCabinet));

            yield return Resources.UnloadUnusedAssets();
        }

        numberOfImportCoroutinesWorking--;
    }

    /// <summary>
    /// Callback for each saved song: it records the song as imported and deselects it whatever the
    /// success flag says.
    /// </summary>
    public void OnItemAddedToCabinet(bool success, bool isBundle, int songId)
    {
        importedSongIds.Add(songId);
        SelectedSongIds.Remove(songId);

        // In import mode the first live row with this id is set to Imported and the method returns
        // there; otherwise every live row is checked and the selection text is refreshed.
        if (!IsInDeleteMode)
        {
            foreach (var line in PurchaseLines)
            {
                if (line.SongId == songId)
                {
                    line.State = SynchronisationLineBehaviour.SelectState.Imported;
                    return;
                }
            }
        }
        
        UpdateCreatedSongsImportedState();

        OnSelectedChanged();
    }

    /// <summary>
    /// Stops all coroutines in every case, but closes the panel and alerts the user only when an
    /// import is in progress.
    /// </summary>
    public void OnInternetNotAvailable()
    {
        StopAllCoroutines();

        if (songsToImport.Count > 0 || numberOfImportCoroutinesWorking > 0 || importingFolderNow != "")
        {
            songsToImport.Clear();

            numberOfImportCoroutinesWorking = 0;
            importingFolderNow = "";

            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());

            BasicObjects.Instance.ScreenManager.ClosePanel(this);
            BasicObjects.Instance.ScreenManager.Scores.Reload();
        }
    }

    /// <summary>
    /// Restates only live rows and does nothing in delete mode, where imported items stay
    /// selectable.
    /// </summary>
    public void UpdateCreatedSongsImportedState()
    {
        if(IsInDeleteMode)
        {
            return;
        }

        foreach (var line in PurchaseLines)
        {
            if (importedSongIds.Contains(line.SongId))
            {
                line.State = SynchronisationLineBehaviour.SelectState.Imported;
            }
        }
    }

    /// <summary>
    /// Pairs a stored flag with an index.
    /// </summary>
    public struct StoredAndIndex
    {
        public bool IsStored;
        public int Index;

        public StoredAndIndex(bool isStored, int index)
        {
            Index = index;
            IsStored = isStored;
        }
    }

    /// <summary>
    /// Queue drained by ImportToCabinetCoroutine; importingFolderNow is checked against "" in
    /// OnInternetNotAvailable.
    /// </summary>
    HashSet<PurchaseLineData> songsToImport = new HashSet<PurchaseLineData>();
    string importingFolderNow = "";

    /// <summary>
    /// Computes a row's state in priority order: Imported wins in import mode, then an explicit
    /// override, then membership in the selection set. E.g. in import mode an imported song with
    /// override true still returns Imported.
    /// </summary>
    SynchronisationLineBehaviour.SelectState GetLineState(bool isFolder, int id, bool? overrideSelected = null)
    {
        if (isFolder)
        {
            if (!IsInDeleteMode && importedFolderIds.Contains(id))
            {
                return SynchronisationLineBehaviour.SelectState.Imported;
            }

            if (overrideSelected.HasValue)
            {
                return overrideSelected.Value ? SynchronisationLineBehaviour.SelectState.Selected : SynchronisationLineBehaviour.SelectState.UnSelected;
            }

            return SelectedFolderIds.Contains(id) ?
                SynchronisationLineBehaviour.SelectState.Selected :
                SynchronisationLineBehaviour.SelectState.UnSelected;
        }
        else
        {
            if (!IsInDeleteMode && importedSongIds.Contains(id))
            {
                return SynchronisationLineBehaviour.SelectState.Imported;
            }

            if (overrideSelected.HasValue)
            {
                return overrideSelected.Value ? SynchronisationLineBehaviour.SelectState.Selected : SynchronisationLineBehaviour.SelectState.UnSelected;
            }

            return SelectedSongIds.Contains(id) ?
                SynchronisationLineBehaviour.SelectState.Selected :
                SynchronisationLineBehaviour.SelectState.UnSelected;
        }
    }

    /// <summary>
    /// Each frame the preloader is open, a render is requested from the frame rate manager with
    /// 0.55f.
    /// </summary>
    public void Update()
    {
        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.MainPreloader))
        {
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        }
    }
}
