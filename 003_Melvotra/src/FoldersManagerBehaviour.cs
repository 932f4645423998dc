using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Stored folder lists are positional: entry i of FoldersName, FoldersId and FoldersSort describe
/// the same folder, so every method that rewrites one list by index has to keep the others aligned.
/// </summary>
public class FoldersManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// These are serialized scene references. Panels are opened and closed through
    /// BasicObjects.Instance.ScreenManager. ViewFolderMenu.CurrentFolderName is the folder that
    /// rename, nested creation and in-folder deletion act on.
    /// </summary>
    public MyCabinetMenuBehaviour MyCabinetMenu;
    public ViewFolderPanelBehaviour ViewFolderMenu;
    public SelectCabinetSongsButtonBehaviour SelectCabinetSongsButton;
    public AllPurchasesPanelBehaviour AllPurchasesPanel;
    public PanelBase CreateFolderPanel;
    public PanelBase RenameFolderPanel;
    public PanelBase CopyToFolderPanel;
    public AddToFolderPanelBehaviour AddToFolderPanel;

    /// <summary>
    /// This reference is fetched in Start and stays null before then. The rename, create and delete
    /// paths that call into it depend on Start having run.
    /// </summary>
    private ProductDownloaderBehaviour productDownloader;

    /// <summary>
    /// Awake sets this flag from the stored created and modified queues, and every
    /// AddFolderToOffline* call sets it. It is cleared only when SynchOfflineChangesCoroutine gets
    /// through all three of its stages.
    /// </summary>
    public bool OfflineChangesPending;
    /// <summary>
    /// This flag is true from the moment a sync finds a connection until the sync either finishes
    /// or stops on its first failed request.
    /// </summary>
    public bool OfflineSynchInProgress;

    /// <summary>
    /// This is a one-shot flag. OpenFolderCreationPanel sets it, and OnCreateFolderClick consumes
    /// it and resets it to false. While it is set, the new folder is created at top level even when
    /// a folder view is open.
    /// </summary>
    private bool isCreatingRootFolder;
    /// <summary>
    /// This value records which screen started the creation. It is only reported in the
    /// FolderCreated analytics event.
    /// </summary>
    private FolderCreationLocation CreationLocation;
    /// <summary>
    /// OnCreateFolderClick captures the name as built from user input, including any parent prefix,
    /// together with the name after duplicate suffixing. CreateFolderCoroutine sends both with its
    /// analytics events.
    /// </summary>
    private string userFolderName;
    private string locallyCorrectedFolderName;
    private string remotelyCorrectedFolderName;

    /// <summary>
    /// This is the cached folder tree. It is null until the first RootFolderNode read and is set
    /// back to null by ResetFolderNodes, which forces the next read to rebuild it from PlayerPrefs
    /// and the cabinet items.
    /// </summary>
    private static FolderNode _rootFolderNode;
    public static FolderNode RootFolderNode
    {
        // Callers get CloneNode() of the cached tree, not the cache itself. Sorting or filtering
        // the returned node therefore works on the returned object, while later reads start again
        // from the cache.
        get
        {
            if (_rootFolderNode == null)
                _rootFolderNode = ExtractRootFolderNode();
            return _rootFolderNode.CloneNode();
        }
    }

    /// <summary>
    /// IsVerbose on this config decides whether SendFolderUpdateRequestCoroutine logs its form and
    /// the server response.
    /// </summary>
    public DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);

    // Where the folder and data actions are posted; empty is MelvotraRequest's web service.
    private readonly (string FoldersEndpoint, string DataEndpoint) serverConfig = ("", "");

    /// <summary>
    /// Marks where a folder creation started, for analytics. OnOpenFolderCreationClick picks
    /// MyScores when the call comes from the cabinet and Folder otherwise, and the parameterless
    /// overloads pass None.
    /// </summary>
    public enum FolderCreationLocation
    {
        None,
        MyScores,
        Folder,
        CopyTo,
        MoveTo
    }

    /// <summary>
    /// Call this after any change to FoldersName, FoldersId or the folders that cabinet items
    /// belong to. Otherwise RootFolderNode keeps serving the tree built before the change.
    /// </summary>
    public static void ResetFolderNodes()
    {
        _rootFolderNode = null;
    }

    /// <summary>
    /// Offline changes queued in an earlier session survive in PlayerPrefs. This step reads them
    /// before Start, so that InitCoroutine already knows whether a replay is needed.
    /// </summary>
    private void Awake()
    {
        OfflineSynchInProgress = false;
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("OfflineCreatedFolders", "")) ||
            !string.IsNullOrEmpty(PlayerPrefs.GetString("OfflineModifiedFolders", "")))
        {
            OfflineChangesPending = true;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The downloader singleton is resolved here rather than in Awake. The local rename, create
        // and delete paths below read it through this field.
        productDownloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
        //Synch local folders with server
        StartCoroutine(InitCoroutine());
    }

    /// <summary>
    /// Binding runs to completion before the replay starts. Folders that cannot be bound are pushed
    /// onto OfflineCreatedFolders, so the replay that follows gets a chance to create them on the
    /// server.
    /// </summary>
    IEnumerator InitCoroutine()
    {
        //Bind folders removed from SharedPrefs
        yield return StartCoroutine(BindLostOfflineFolders());
        if (OfflineChangesPending && PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
            SynchOfflineChanges();
    }

    /// <summary>
    /// Edit mode is switched off before the rename panel opens, so the selection UI is not left
    /// active behind the panel.
    /// </summary>
    public void OnOpenRenameFolderClick()
    {
        SelectCabinetSongsButton.SetEditMode(false);
        BasicObjects.Instance.ScreenManager.OpenPanel(RenameFolderPanel);
    }

    /// <summary>
    /// Renaming requires a connection and is never queued. When offline, the panel is closed and an
    /// alert is shown instead.
    /// </summary>
    public void OnRenameConfirmedHandler(string rawFolderName)
    {
        if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.FoldersManager.RenameFolderPanel);
            NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.CannotRenameFolderOffline.Get());
            return;
        }

        // Input made only of spaces is ignored. The panel stays open, and nothing is sent.
        if (rawFolderName.Replace(" ", "") == "")
            return;

        // The short name is cleaned by CorrectFolderName and then re-prefixed with the current
        // parent. For example, renaming "Piano>Old" to "New" yields "Piano>New", while a top-level
        // folder gets no prefix.
        var inputFolderName = BasicObjects.Instance.FoldersManager.CorrectFolderName(rawFolderName);
        var newFolderName = inputFolderName;
        var parentFolderName = FolderNode.GetParentFolderName(ViewFolderMenu.CurrentFolderName);
        if (parentFolderName != "")
            newFolderName = parentFolderName + ">" + inputFolderName;

        // A clash with any stored full name gets a numeric suffix. With "Piano>New" and
        // "Piano>New_1" already stored, the result is "Piano>New_2".
        newFolderName = BasicObjects.Instance.FoldersManager.ValidateFolderRename(newFolderName);

        Debug.Log("CurrentFolderName: " + ViewFolderMenu.CurrentFolderName);
        Debug.Log("RenameIF.text: " + rawFolderName);
        Debug.Log("ValidateFolderRename: " + newFolderName);

        // The rename starts only when a name came back and the typed text, with spaces turned into
        // underscores, differs from the current full name.
        if (!string.IsNullOrEmpty(newFolderName) && rawFolderName.Replace(" ", "_") != ViewFolderMenu.CurrentFolderName)
        {
            // The cabinet is flagged for a reload before the coroutine starts, because the rename
            // changes folder names that cabinet items point to.
            ViewFolderMenu.NeedCabinetReload = true;
            StartCoroutine(RenameFolderCoroutine(newFolderName, true, true, true));
        }
    }

    /// <summary>
    /// The rename sends iRenameFolder with the folder's stored id and the new short name, takes the
    /// name the server returns, and then renames the folder and its subfolders locally. When
    /// needServerSynch is false, the given name is applied locally without a request. The main
    /// preloader is always opened, but it is closed only when closePreloader is true.
    /// </summary>
    public IEnumerator RenameFolderCoroutine(string newFolderName, bool needServerSynch = true, bool closePreloader = true, bool setSynchTime = true)
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        if (needServerSynch)
        {
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("action", "iRenameFolder");
            wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail"));
            // The id is looked up from the old full name, so this has to happen before
            // LocalRenameFolderTree changes FoldersName.
            wwwForm.AddField("folderId", BasicObjects.Instance.FoldersManager.GetFolderIdString(ViewFolderMenu.CurrentFolderName));
            wwwForm.AddField("newFolderName", FolderNode.GetShortFolderName(newFolderName));
            MelvotraRequest request = new MelvotraRequest(this, wwwForm, serverConfig.FoldersEndpoint, 7.0f, "iRenameFolder");
            yield return request.coroutine;
            // If the request fails, nothing is changed locally. The panel and preloader are closed
            // and the offline-rename alert is shown.
            if (ProductDownloaderBehaviour.WWWRHasError(request))
            {
                Debug.Log("FoldersManagerBehaviour: iRenameFolder error: " + request.Error);
                BasicObjects.Instance.ScreenManager.ClosePanel(RenameFolderPanel);
                NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.CannotRenameFolderOffline.Get());
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
                yield break;
            }

            // The response is read by position. Element 1 is the short name the server settled on,
            // which can differ from the one sent, and it is joined back onto the parent path with
            // FolderNode.Combine.
            JSONObject renameFolderResultObject = new JSONObject(DownloadManager.FixCharacterEncoding(request.Response));
            newFolderName = renameFolderResultObject.list[1].str; //new_folder_name
            newFolderName = FolderNode.Combine(FolderNode.GetParentFolderName(ViewFolderMenu.CurrentFolderName), newFolderName);

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderRenamed,
                new Dictionary<string, string>
                {
                    {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()},
                    {"Folder Id", GetFolderIdString(ViewFolderMenu.CurrentFolderName)},
                    {"New Folder Name", newFolderName},
                });
        }

        // The local rename runs while CurrentFolderName still holds the old name. Only afterwards
        // is the view switched to the new one, so the tree lookup in LocalRenameFolderTree still
        // finds the old node.
        LocalRenameFolderTree(ViewFolderMenu.CurrentFolderName, newFolderName);
        ViewFolderMenu.CurrentFolderName = newFolderName;
        ViewFolderMenu.UpdateFolderName();
        if (closePreloader)
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        // The synch time is stored under the id looked up from the new name.
        // LocalRenameFolderBatch replaces the name in place, so the id at that position is
        // unchanged.
        if (setSynchTime)
            BasicObjects.Instance.FoldersManager.SetFolderSynchTime(ViewFolderMenu.CurrentFolderName);
        BasicObjects.Instance.ScreenManager.ClosePanel(RenameFolderPanel);
    }

    /// <summary>
    /// When the call comes from the cabinet, the creation is tagged as MyScores; otherwise it is
    /// tagged as Folder. Neither case marks the new folder as top-level.
    /// </summary>
    public void OnOpenFolderCreationClick(bool isFromCabinet = false)
    {
        SelectCabinetSongsButton.SetEditMode(false);
        OpenFolderCreationPanel(false, isFromCabinet ? FolderCreationLocation.MyScores : FolderCreationLocation.Folder);
    }

    public void OpenFolderCreationPanel()
    {
        OpenFolderCreationPanel(false);
    }

    public void OpenFolderCreationPanel(bool isRootFolder)
    {
        OpenFolderCreationPanel(isRootFolder, FolderCreationLocation.None);
    }

    /// <summary>
    /// Both fields are consumed later by OnCreateFolderClick and CreateFolderCoroutine once the
    /// user confirms in the panel, so they must be set before the panel opens.
    /// </summary>
    public void OpenFolderCreationPanel(bool isRootFolder, FolderCreationLocation location)
    {
        isCreatingRootFolder = isRootFolder;
        CreationLocation = location;
        BasicObjects.Instance.ScreenManager.OpenPanel(CreateFolderPanel);
    }

    /// <summary>
    /// This is a fire-and-forget wrapper. Callers that need to wait for the request use the
    /// coroutine directly, as the delete flow does.
    /// </summary>
    public void MarkFolderAsDeletedOnServer(string folderId)
    {
        StartCoroutine(MarkFolderAsDeletedOnServerCoroutine(folderId));
    }

    /// <summary>
    /// With a connection, iMarkAsDeleted is posted to the data endpoint with an empty songIds
    /// field, and the outcome is only logged. Without a connection, the id is queued in
    /// OfflineDeletedFolderIds for SynchOfflineChangesCoroutine.
    /// </summary>
    IEnumerator MarkFolderAsDeletedOnServerCoroutine(string folderId)
    {
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            var deleteFolderForm = new WWWForm();
            deleteFolderForm.AddField("action", "iMarkAsDeleted");
            deleteFolderForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
            deleteFolderForm.AddField("songIds", "");
            deleteFolderForm.AddField("folderIds", folderId);
            Debug.Log("MarkFolderAsDeletedOnServerCoroutine. email: " + PlayerPrefs.GetString("UserEmail", "") + ", folderIds: " + folderId);

            MelvotraRequest deleteFolderRequest = new MelvotraRequest(this, deleteFolderForm, serverConfig.DataEndpoint, 10, "iMarkAsDeleted", true);
            yield return deleteFolderRequest.coroutine;
            if (ProductDownloaderBehaviour.WWWRHasError(deleteFolderRequest))
            {
                // A non-Success transport result is logged as a network error. When the transport
                // succeeded but WWWRHasError still reports a problem, it is logged as a status
                // error.
                if (deleteFolderRequest.Result != UnityWebRequest.Result.Success)
                    Debug.Log("iMarkAsDeleted NETWORK ERROR: " + deleteFolderRequest.Error);
                else
                    Debug.Log("iMarkAsDeleted STATUS ERROR: " + deleteFolderRequest.Error);
            }
            else
                Debug.Log("iMarkAsDeleted success:\n" + deleteFolderRequest.Response);
        }
        else
            AddFolderToOfflineDeleted(folderId);
    }

    /// <summary>
    /// Any "|" in the name is replaced with a space before DownloadManager.ProcessFolderName runs,
    /// because "|" is the character used to join the stored folder lists.
    /// </summary>
    public void OnCreateFolderClick(string rawFolderShortName)
    {
        var inputShortFolderName = DownloadManager.ProcessFolderName(rawFolderShortName.Replace("|", " "), true);
        var currentFolders = PlayerPrefs.GetString("FoldersName", "");

        var inputFolderName = inputShortFolderName;
        // When a folder view is open, the new folder becomes its child. For example, "Jazz" typed
        // inside "Piano" becomes "Piano>Jazz". Without an open view, or when isCreatingRootFolder
        // was set, the folder is created at top level and the flag is reset.
        if (!isCreatingRootFolder)
            inputFolderName = (ViewFolderMenu.gameObject.activeSelf ? ViewFolderMenu.CurrentFolderName + ">" : "") + inputShortFolderName;
        else
            isCreatingRootFolder = false;

        userFolderName = inputFolderName;

        if (!string.IsNullOrEmpty(currentFolders))
        {
            var folders = currentFolders.Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
            // Duplicate full names get the first free numeric suffix. If "Jazz" and "Jazz_1"
            // exist, the new folder becomes "Jazz_2". Names are compared exactly, so differences
            // in case do not count as clashes.
            if (folders.Contains(inputFolderName))
            {
                var suffix = 1;
                while (folders.Contains(inputFolderName + "_" + suffix))
                    suffix++;

                inputFolderName += "_" + suffix;
            }
        }

        locallyCorrectedFolderName = inputFolderName;
        StartCoroutine(CreateFolderCoroutine(inputFolderName));
    }

    /// <summary>
    /// This appends several name/id pairs with a single PlayerPrefs write and cache reset. On empty
    /// storage, the first pair starts both lists without a leading "|".
    /// </summary>
    public void AddFoldersToLocalStorage(List<KeyValuePair<int, string>> foldersToAdd)
    {
        var folderNames = PlayerPrefs.GetString("FoldersName", "");
        var folderIds = PlayerPrefs.GetString("FoldersId", "");

        for (int i = 0; i < foldersToAdd.Count; i++)
        {
            if (string.IsNullOrEmpty(folderNames))
            {
                folderNames = foldersToAdd[i].Value;
                folderIds = foldersToAdd[i].Key.ToString();
            }
            else
            {
                folderNames += "|" + foldersToAdd[i].Value;
                folderIds += "|" + foldersToAdd[i].Key;
            }
        }
        PlayerPrefs.SetString("FoldersName", folderNames);
        PlayerPrefs.SetString("FoldersId", folderIds);
        PlayerPrefs.Save();
        ResetFolderNodes();
    }

    /// <summary>
    /// This appends one name/id pair to the parallel FoldersName and FoldersId lists. An id of 0
    /// marks a folder the server has not yet confirmed.
    /// </summary>
    public void AddFolderToLocalStorage(string folderName, int folderId)
    {
        var folderNames = PlayerPrefs.GetString("FoldersName", "");
        var folderIds = PlayerPrefs.GetString("FoldersId", "");
        if (string.IsNullOrEmpty(folderNames))
        {
            folderNames = folderName;
            folderIds = folderId.ToString();
        }
        else
        {
            folderNames += "|" + folderName;
            folderIds += "|" + folderId;
        }
        PlayerPrefs.SetString("FoldersName", folderNames);
        PlayerPrefs.SetString("FoldersId", folderIds);
        PlayerPrefs.Save();
        ResetFolderNodes();
    }

    /// <summary>
    /// With a connection, the folder is created on the server, and the stored name and id come from
    /// its reply. Without a connection, or when the request fails, the folder is kept locally with
    /// id 0 and queued in OfflineCreatedFolders. In either case the folder is then stored, stamped
    /// with a synch time and opened in ViewFolderMenu.
    /// </summary>
    private IEnumerator CreateFolderCoroutine(string newFolderName)
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        // This id stays 0 unless the server replies. That zero is what BindLostOfflineFolders
        // later looks for when a folder is missing from the offline queue.
        var newFolderId = 0;
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("action", "iCreateFolder");
            wwwForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
            wwwForm.AddField("folderName", newFolderName);
            MelvotraRequest tr = new MelvotraRequest(this, wwwForm, serverConfig.FoldersEndpoint, 7.0f, "iCreateFolder");

            yield return tr.coroutine;
            if (ProductDownloaderBehaviour.WWWRHasError(tr))
            {
                Debug.Log("FoldersManagerBehaviour: iCreateFolder error: " + tr.Error);
                AddFolderToOfflineCreated(newFolderName);
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderCreated,
                    new Dictionary<string, string>
                    {
                        {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()},
                        {"Creation Location", CreationLocation.ToString()},
                        {"User Folder Name", userFolderName},
                        {"Locally Corrected Folder Name", locallyCorrectedFolderName},
                        {"Offline Folder", "1"},
                        {"Result", tr.Error},
                    });
            }
            else
            {
                JSONObject createFolderResultObject = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
                // Element 1 of the reply is the name the server chose, which may differ from the
                // locally suffixed one. Element 2 is a number that is rounded to the integer id,
                // so a reply value of 42.0 stores id 42.
                newFolderName = createFolderResultObject.list[1].str;
                newFolderId = Mathf.RoundToInt(createFolderResultObject.list[2].n);

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderCreated,
                    new Dictionary<string, string>
                    {
                        {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()},
                        {"Creation Location", CreationLocation.ToString()},
                        {"User Folder Name", userFolderName},
                        {"Locally Corrected Folder Name", locallyCorrectedFolderName},
                        {"Result Folder Name", newFolderName},
                        {"Offline Folder", "0"},
                        {"Result", "Success"},
                    });
            }
        }
        else
        {
            AddFolderToOfflineCreated(newFolderName);
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderCreated,
                new Dictionary<string, string>
                {
                    {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()},
                    {"Creation Location", CreationLocation.ToString()},
                    {"User Folder Name", userFolderName},
                    {"Locally Corrected Folder Name", locallyCorrectedFolderName},
                    {"IOffline Folder", "1"},
                    {"Result", "No Internet Available"},
                });
        }
        // The created-folders counter is increased on every path, online or offline, before the
        // folder is written to local storage.
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string> { { MixPanelEvents.NumberOfFoldersCreated, "1" } });
        AddFolderToLocalStorage(newFolderName, newFolderId);
        SetFolderSynchTime(newFolderName);
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        BasicObjects.Instance.ScreenManager.ClosePanel(CreateFolderPanel);

        var openAddToFolderPanel = true;
        // When songs are selected, they go straight into the new folder and the add-to-folder
        // panel is not opened. In move mode, set by OnCopyBottomPanelClick, the songs are also
        // removed from StudioDataHolder's MoveFrom folder. That source folder gets its own update
        // request only when it is not the cabinet root, which is stored as "".
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds.Count > 0 ||
            SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents.Count > 0)
        {
            openAddToFolderPanel = false;
            productDownloader.AddStoredSongsToFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds, newFolderName);
            productDownloader.AddStoredSongsToFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents, newFolderName);
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MoveNotCopy)
            {
                productDownloader.RemoveSongsFromFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MoveFrom);
                productDownloader.RemoveSongsFromFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents, PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MoveFrom);
                if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MoveFrom != "")
                    SendFolderUpdateRequest(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MoveFrom);
            }
            // The new folder's contents are pushed with iUpdateFolder, or queued as modified when
            // offline, and the cabinet list is rebuilt.
            SendFolderUpdateRequest(newFolderName);
            MyCabinetMenu.Reload();
        }

        SelectCabinetSongsButton.SetEditMode(false);
        // The view is filled with the final name, which may have been changed by the server, so
        // later actions in this view use the stored full name.
        BasicObjects.Instance.ScreenManager.OpenPanel(ViewFolderMenu, false, false);
        ViewFolderMenu.FillPopUp(newFolderName);
        ViewFolderMenu.NeedCabinetReload = true;
        if (openAddToFolderPanel)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(AddToFolderPanel);
            AddToFolderPanel.FillPopUp(newFolderName);
        }
    }

    /// <summary>
    /// This is a fire-and-forget wrapper. Batch callers can use CopyFolderCoroutine directly, with
    /// isInBatch set, to wait for each folder and skip the per-folder UI refresh.
    /// </summary>
    public void CopyFolder(string folderName, string destinationFolderName, bool doMoveNotCopy, bool isInBatch = false)
    {
        StartCoroutine(CopyFolderCoroutine(folderName, destinationFolderName, doMoveNotCopy, isInBatch));
    }

    /// <summary>
    /// Copies or moves folderName, with its subfolders, under destinationFolderName through
    /// iCopyFolder or iMoveFolder. Both the source and the destination are sent as stored ids, and
    /// the destination id is "0" for the cabinet root "". Without a connection, only an alert is
    /// shown and nothing is queued.
    /// </summary>
    public IEnumerator CopyFolderCoroutine(string folderName, string destinationFolderName, bool doMoveNotCopy, bool isInBatch = false)
    {
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            // An empty source name refers to the cabinet root, which cannot be copied or moved, so
            // the coroutine ends without a request.
            if (folderName == "")
                yield break;

            var folderId = GetFolderIdString(folderName);
            var destFolderId = GetFolderIdString(destinationFolderName);

            var action = doMoveNotCopy ? "iMoveFolder" : "iCopyFolder";

            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("action", action);
            wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail"));
            wwwForm.AddField("folderId", folderId);
            wwwForm.AddField("folderName", FolderNode.GetShortFolderName(folderName));
            wwwForm.AddField("destFolderId", destFolderId);

            MelvotraRequest tr = new MelvotraRequest(this, wwwForm, serverConfig.FoldersEndpoint, 7.0f, action);

            // This default name is overwritten on success by the name the server returns. A failed
            // request exits before the name is used.
            var newFolderName = FolderNode.Combine(destinationFolderName, folderName);
            var newFolderId = -1;
            yield return tr.coroutine;
            Debug.Log("Response " + action + ":\n" + tr.Response);
            if (ProductDownloaderBehaviour.WWWRHasError(tr))
            {
                Debug.Log("FoldersManagerBehaviour: " + action + " error: " + tr.Error);
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
                NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.NoInternetConnection.Get());

                yield break;
            }

            var resultObject = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
            // For a move, element 1 of the reply is the short name used at the destination. The
            // whole local subtree is renamed under the destination path, and its ids are kept
            // because only names change.
            if (doMoveNotCopy)
            {
                //new_name
                newFolderName = resultObject.list[1].str;
                newFolderName = FolderNode.Combine(destinationFolderName, newFolderName);

                LocalRenameFolderTree(folderName, newFolderName);
            }
            else
            {
                // For a copy, the reply has the new id as a string at element 1 and the short name
                // at element 2. Songs are at element 3 and optional subfolders at element 4, and
                // ProcessImportFolder builds the local copy from these.
                newFolderId = int.Parse(resultObject.list[1].str);
                newFolderName = resultObject.list[2].str; //new_name
                newFolderName = FolderNode.Combine(destinationFolderName, newFolderName);
                if (resultObject.list.Count > 3) //songs
                    yield return StartCoroutine(ProcessImportFolder(newFolderName, newFolderId, false, resultObject.list[3], resultObject.list.Count > 4 ? resultObject.list[4] : null));
            }
            ViewFolderMenu.NeedCabinetReload = true;
            // Outside a batch, the cabinet is reloaded and the destination folder is shown right
            // away. In a batch, only the reload flag is set, leaving the refresh to the caller.
            if (!isInBatch)
            {
                MyCabinetMenu.Reload();
                ViewFolderMenu.FillPopUp(destinationFolderName);
                ViewFolderMenu.NeedCabinetReload = true;
            }
        }
        else
            NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.NoInternetConnection.Get());
    }

    /// <summary>
    /// Builds a local folder from a server folder description. Each song entry carries its id as a
    /// string at element 0, and only songs already stored on the device are placed. The folder
    /// itself is then stored, and its subfolders are processed recursively. Parents are always
    /// stored before their children.
    /// </summary>
    IEnumerator ProcessImportFolder(string folderName, int folderId, bool showDownloadSongsMessage, JSONObject songs, JSONObject folders = null)
    {
        var bundleSongIds = new Dictionary<int, int>();
        const int totalSongsToBundle = 0;
        foreach (var songObject in songs.list)
        {
            int songId;
            // Ids that do not parse, repeat, or are not stored locally are skipped. The remaining
            // songs keep their server order.
            if (int.TryParse(songObject.list[0].str, out songId) &&
                !bundleSongIds.ContainsKey(songId) &&
                PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(songId))
            {
                // The value is the song's position among accepted songs. For example, accepted ids
                // 12, 40 and 7 get positions 0, 1 and 2, and AddToFolder uses that position as the
                // song's index in the folder.
                bundleSongIds.Add(songId, bundleSongIds.Count);
            }
        }
        if (totalSongsToBundle > 1 & showDownloadSongsMessage)
        {
            NativeWrapper.ShowAlert(VOCABULARY.DownloadingBundleTitle.Get(), VOCABULARY.DownloadingFolderSongsText.Get());
        }
        foreach (var songId in bundleSongIds.Keys)
        {
            var item = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(songId);
            if (item != null)
            {
                var index = bundleSongIds[songId];
                item.AddToFolder(folderName, index);
            }
        }
        // The folder is stored with the id from the server rather than 0, so it never enters the
        // unbound-folder binding at start-up.
        AddFolderToLocalStorage(folderName, folderId);
        SetFolderSynchTime(folderName);
        // The shopping-item XML is rewritten and the cabinet items are regenerated from it before
        // the UI refresh, so the newly added folder memberships appear in the cabinet.
        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.UpdateXMLWithCurrentXMLShoppingItems();
        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GenerateCabinetItemsFromXML(false);
        MyCabinetMenu.UpdateCabinetItems();
        yield return null;
        // Each subfolder entry is read as id string at 0, short name at 1, songs at 2 and optional
        // subfolders at 3. The short name is joined onto the parent's full name, so nesting is
        // preserved at any depth.
        if (folders != null)
            foreach (var folderObject in folders.list)
                yield return StartCoroutine(ProcessImportFolder(FolderNode.Combine(folderName, folderObject.list[1].str), int.Parse(folderObject.list[0].str), false, folderObject.list[2], folderObject.list.Count > 3 ? folderObject.list[3] : null));
    }

    /// <summary>
    /// "|" is turned into a space first, because it would split the stored folder lists, and
    /// DownloadManager.ProcessFolderName is applied afterwards.
    /// </summary>
    public string CorrectFolderName(string input)
    {
        return DownloadManager.ProcessFolderName(input.Replace("|", " "), true);
    }

    /// <summary>
    /// Returns the name unchanged when no stored full name equals it. Otherwise it appends the
    /// first free numeric suffix: with "A&gt;B" and "A&gt;B_1" stored, "A&gt;B" becomes "A&gt;B_2".
    /// The check runs against every stored name, including the folder being renamed.
    /// </summary>
    public string ValidateFolderRename(string newFolderName)
    {
        var currentFolders = PlayerPrefs.GetString("FoldersName", "");
        var folders = currentFolders.Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        if (folders.Contains(newFolderName))
        {
            var suffix = 1;
            while (folders.Contains(newFolderName + "_" + suffix))
                suffix++;

            newFolderName += "_" + suffix;
        }

        return newFolderName;
    }

    /// <summary>
    /// Maps each folder in the old node's plain data through FolderNode.RenameChildFolder and
    /// applies all the resulting pairs in one batch, so a folder and its subfolders are renamed
    /// together.
    /// </summary>
    public void LocalRenameFolderTree(string oldFolderName, string newFolderName)
    {
        List<Tuple<string, string>> renameFoldersInMemory = new List<Tuple<string, string>>();
        var plainFolderData = GetFolderNode(oldFolderName).GetPlainData();
        foreach (var kvp in plainFolderData)
        {
            var entryFolderName = kvp.Key;
            var newEntryFolderName = FolderNode.RenameChildFolder(entryFolderName, oldFolderName, newFolderName);
            renameFoldersInMemory.Add(new Tuple<string, string>(entryFolderName, newEntryFolderName));
        }
        LocalRenameFolderBatch(renameFoldersInMemory.ToArray());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rebuilds FoldersName with every entry equal to oldName replaced. For example, "A|B|C" with B
    /// renamed to X becomes "A|X|C". The stored autoplay flag is moved to the new name, and the
    /// downloader and cabinet are notified.
    /// </summary>
    private void LocalRenameFolder(string oldName, string newName)
    {
        var foldersNameString = PlayerPrefs.GetString("FoldersName", "");
        var foldersName = foldersNameString.Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var newFoldersName = "";

        // A stored string that is exactly oldName is a single folder, so it is replaced as a whole
        // without splitting.
        if (foldersNameString == oldName)
            newFoldersName = newName;
        else
        {
            for (int i = 0; i < foldersName.Length - 1; i++)
            {
                newFoldersName += foldersName[i] == oldName ? newName : foldersName[i];
                newFoldersName += "|";
            }

            newFoldersName += foldersName[foldersName.Length - 1] == oldName ? newName : foldersName[foldersName.Length - 1];
        }
        PlayerPrefs.SetString("FoldersName", newFoldersName);
        PlayerPrefs.SetInt("AutoPlayForFolder" + newName, PlayerPrefs.GetInt("AutoPlayForFolder" + oldName, 0));
        PlayerPrefs.DeleteKey("AutoPlayForFolder" + oldName);

        productDownloader.OnFolderRename(oldName, newName);
        MyCabinetMenu.UpdateCabinetItems();
    }

    /// <summary>
    /// Applies a list of old→new name pairs to FoldersName in one pass. For each pair, the autoplay
    /// flag is carried over and the downloader's items are renamed. Then the list is saved once,
    /// the tree cache is reset and the cabinet items are refreshed.
    /// </summary>
    private void LocalRenameFolderBatch(Tuple<string, string>[] folderNamesBatch)
    {
        var foldersNameString = PlayerPrefs.GetString("FoldersName", "");
        var folderNames = foldersNameString.Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        // With no stored folders, nothing is renamed and the downloader is not notified.
        if (folderNames.Length == 0)
            return;

        // A name→index map lets each rename be applied in place. It needs unique names in
        // FoldersName, because a repeated name makes Dictionary.Add throw.
        Dictionary<string, int> folderNameToIndexDict = new Dictionary<string, int>();
        for (int i = 0; i < folderNames.Length; i++)
            folderNameToIndexDict.Add(folderNames[i], i);

        foreach (var tuple in folderNamesBatch)
        {
            var oldFolderName = tuple.Item1;
            var newFolderName = tuple.Item2;
            // Pairs whose name did not change are skipped entirely, including the autoplay key
            // copy, which would otherwise delete the key it had just written.
            if (oldFolderName == newFolderName)
                continue;
            if (folderNameToIndexDict.ContainsKey(oldFolderName))
                folderNames[folderNameToIndexDict[oldFolderName]] = newFolderName;
            // The autoplay setting is copied and the old key is removed even when the old name was
            // not found in FoldersName.
            PlayerPrefs.SetInt("AutoPlayForFolder" + newFolderName, PlayerPrefs.GetInt("AutoPlayForFolder" + oldFolderName, 0));
            PlayerPrefs.DeleteKey("AutoPlayForFolder" + oldFolderName);

            productDownloader.OnFolderRename(oldFolderName, newFolderName);
        }

        // Names are rewritten at their original positions, so FoldersId and FoldersSort stay
        // aligned with them.
        var newFoldersNames = string.Join(new string(SETTINGS.Separator), folderNames);
        PlayerPrefs.SetString("FoldersName", newFoldersNames);
        PlayerPrefs.Save();
        ResetFolderNodes();
        MyCabinetMenu.UpdateCabinetItems();
    }

    /// <summary>
    /// Opens the add-to-folder panel for the given folder, after leaving edit mode.
    /// </summary>
    public void AddToOpenedFolder(string folderName)
    {
        SelectCabinetSongsButton.SetEditMode(false);
        BasicObjects.Instance.ScreenManager.OpenPanel(AddToFolderPanel);
        AddToFolderPanel.GetComponent<AddToFolderPanelBehaviour>().FillPopUp(folderName);
    }

    /// <summary>
    /// Stores the move/copy choice and its source folder in StudioDataHolder, with "" meaning the
    /// cabinet root when no folder view is open. CreateFolderCoroutine reads both values if the
    /// user ends up creating a new destination. When no folders exist yet, creation starts
    /// directly.
    /// </summary>
    public void OnCopyBottomPanelClick(bool moveNotCopy)
    {
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MoveNotCopy = moveNotCopy;
        var moveFrom = ViewFolderMenu.gameObject.activeSelf ? ViewFolderMenu.CurrentFolderName : "";
        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MoveFrom = moveFrom;
        if (!PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).Any())
        {
            OpenFolderCreationPanel();
        }
        else
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(CopyToFolderPanel);
        }
    }

    public void OnDeleteBottomPanelClick()
    {
        StartCoroutine(OnDeleteBottomPanelClickCoroutine());
    }

    /// <summary>
    /// Deletes everything selected in the cabinet. Selected folders and their subfolders are marked
    /// on the server and removed locally. Outside a folder view, selected songs and recents are
    /// removed from the cabinet; inside a folder view, selected songs are only removed from that
    /// folder. The preloader covers the whole run.
    /// </summary>
    IEnumerator OnDeleteBottomPanelClickCoroutine()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        // The preloader gets a frame to appear before the blocking work begins.
        yield return null;

        // The tree is read once up front. Each deletion calls ResetFolderNodes, and this snapshot
        // keeps the nodes for the remaining selected folders available.
        var rootNode = RootFolderNode;
        HashSet<string> deletedFolders = new HashSet<string>();
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders.Count > 0)
        {
            foreach (var folder in SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders)
            {
                // The server mark is sent only for folders that FolderNode.IsRootFolder does not
                // accept, and it is awaited before the local removal.
                if (!FolderNode.IsRootFolder(folder))
                    yield return StartCoroutine(MarkFolderAsDeletedOnServerCoroutine(GetFolderIdString(folder)));
                var node = rootNode.GetFolderNode(folder);
                var plainDict = node.GetPlainData();
                foreach (var subFolderName in plainDict.Keys)
                {
                    // When both a folder and one of its subfolders are selected, the subfolder
                    // appears twice in the plain data. This set removes it only once.
                    if (deletedFolders.Contains(subFolderName))
                        continue;
                    deletedFolders.Add(subFolderName);
                    yield return StartCoroutine(DeleteFolderCoroutine(subFolderName, plainDict[subFolderName]));
                    yield return null;
                }
            }
            SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders.Clear();
        }
        // Inside a folder view, delete means removing songs from that folder, so recents and
        // cabinet songs are left untouched.
        if (!ViewFolderMenu.gameObject.activeSelf) //avoid removing values when deleting folder
        {
            //remove recents
            if (SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents.Count > 0)
            {
                var allRecentSongs = PlayerPrefs.GetString("CabinetRecentSongs", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
                var newRecentSongs = new List<string>();
                // Keeps each stored recent id that parses and is not selected. For example,
                // "3|7|9" with 7 selected becomes "3|9". Entries that do not parse are dropped as
                // well.
                for (int i = 0; i < allRecentSongs.Length; i++)
                    if (int.TryParse(allRecentSongs[i], out int res) && !SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents.Contains(res))
                        newRecentSongs.Add(allRecentSongs[i]);
                var recentSongs = "";
                if (newRecentSongs.Count == 0)
                {
                    PlayerPrefs.SetString("CabinetRecentSongs", "");
                    PlayerPrefs.Save();
                }
                else
                {
                    foreach (var song in newRecentSongs)
                        recentSongs += song + "|";
                    // The trailing "|" added by the loop is removed, so the list has no empty last
                    // entry.
                    recentSongs = recentSongs.Remove(recentSongs.Length - 1, 1);
                    PlayerPrefs.SetString("CabinetRecentSongs", recentSongs);
                    PlayerPrefs.Save();
                }

                yield return null;
            }
            // Regular and recent selections are merged without duplicates and removed in one call.
            if (SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds.Count +
                SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents.Count > 0)
            {
                var songsToRemove = new List<int>();
                foreach (var si in SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds)
                    if (!songsToRemove.Contains(si))
                        songsToRemove.Add(si);
                foreach (var si in SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents)
                    if (!songsToRemove.Contains(si))
                        songsToRemove.Add(si);

                yield return StartCoroutine(productDownloader.SafeRemoveSongsFromFolderCoroutine(songsToRemove));
                SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds.Clear();
                SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents.Clear();

                //Set old scroll position
                var lastScrollPosition = BasicObjects.Instance.ScreenManager.Scores.ScrollManager.Scroll.verticalNormalizedPosition;
                PlayerPrefs.SetFloat("LastCabinetScrollPosition", lastScrollPosition);
                PlayerPrefs.Save();
            }

            yield return null;
            // Frames are yielded around the edit-mode toggle and the reload. The loop below then
            // waits for cabinet item creation to finish before the preloader closes.
            FindObjectOfType<SelectCabinetSongsButtonBehaviour>().OnClick();

            yield return null;
            MyCabinetMenu.Reload();
            while (MyCabinetMenu.CreatingCabinetItems)
                yield return null;
        }
        else
        {
            // Only the selected songs are taken out of the open folder. The folder view is
            // refilled and its cover is marked for reload, and the new contents are pushed to the
            // server or queued as modified.
            var folderName = ViewFolderMenu.CurrentFolderName;
            yield return StartCoroutine(productDownloader.SafeRemoveSongsFromFolderCoroutine(SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds, folderName));
            SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds.Clear();
            MyCabinetMenu.UpdateCabinetItems();
            FindObjectOfType<SelectCabinetSongsButtonBehaviour>().OnClick();
            ViewFolderMenu.RefillPopUp();
            ViewFolderMenu.NeedFolderCoverReload = true;
            SendFolderUpdateRequest(ViewFolderMenu.CurrentFolderName);
        }
        yield return null;
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
    }

    /// <summary>
    /// Removes the given items from the folder, then removes the folder's entry from local storage.
    /// The songs are removed first while the folder name is still stored.
    /// </summary>
    public IEnumerator DeleteFolderCoroutine(string folderName, List<ShoppingItem> shoppingItems)
    {
        var songIds = shoppingItems.Select(si => si.SongId).ToList();
        yield return StartCoroutine(productDownloader.SafeRemoveSongsFromFolderCoroutine(songIds, folderName));
        RemoveFolderFromLocalStorage(folderName);
    }

    /// <summary>
    /// This overload finds the folder's songs by scanning every current shopping item for
    /// membership, for callers that do not hold the item list.
    /// </summary>
    public IEnumerator DeleteFolderCoroutine(string folderName)
    {
        List<int> songsIds = new List<int>();
        foreach (var item in productDownloader.CurrentShoppingItems.Values)
            if (item.CheckIfInFolder(folderName))
                songsIds.Add(item.SongId);

        yield return StartCoroutine(productDownloader.SafeRemoveSongsFromFolderCoroutine(songsIds, folderName));
        RemoveFolderFromLocalStorage(folderName);
    }

    /// <summary>
    /// Rebuilds FoldersName and FoldersId without every entry equal to folderName, taking each id
    /// from the same position as its name. This needs FoldersId to be at least as long as
    /// FoldersName. FoldersSort is not rewritten here.
    /// </summary>
    public void RemoveFolderFromLocalStorage(string folderName)
    {
        var existingFolderNames = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var existingFolderIds = PlayerPrefs.GetString("FoldersId", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);

        List<string> newFolderNames = new List<string>();
        List<string> newFolderIds = new List<string>();

        for (int i = 0; i < existingFolderNames.Length; i++)
        {
            if (existingFolderNames[i] != folderName)
            {
                newFolderNames.Add(existingFolderNames[i]);
                newFolderIds.Add(existingFolderIds[i]);
            }
        }

        // Zero and one remaining folders are written without separators, and longer lists are
        // joined with "|". All three cases produce the same format that AddFolderToLocalStorage
        // appends to.
        if (newFolderNames.Count == 0)
        {
            PlayerPrefs.SetString("FoldersName", "");
            PlayerPrefs.SetString("FoldersId", "");
        }
        else if (newFolderNames.Count == 1)
        {
            PlayerPrefs.SetString("FoldersName", newFolderNames[0]);
            PlayerPrefs.SetString("FoldersId", newFolderIds[0]);
        }
        else
        {
            var folderName1 = "";
            var folderId1 = "";
            for (int i = 0; i < newFolderNames.Count - 1; i++)
            {
                folderName1 += newFolderNames[i] + "|";
                folderId1 += newFolderIds[i] + "|";
            }
            folderName1 += newFolderNames[newFolderNames.Count - 1];
            folderId1 += newFolderIds[newFolderIds.Count - 1];

            PlayerPrefs.SetString("FoldersName", folderName1);
            PlayerPrefs.SetString("FoldersId", folderId1);
        }
        PlayerPrefs.Save();
        ResetFolderNodes();
    }

    /// <summary>
    /// Returns the first folder, in plain-data order, whose items include this song id, or "" when
    /// no folder holds the song.
    /// </summary>
    public string GetItemFolder(ShoppingItem si)
    {
        var foldersData = GetAllRootFoldersPlainData();
        foreach (var folderKVP in foldersData)
            foreach (var item in folderKVP.Value)
                if (item.SongId == si.SongId)
                    return folderKVP.Key;
        return "";
    }

    /// <summary>
    /// Checks only the entry whose key equals folderName and matches songs by id.
    /// </summary>
    public bool IsInThisFoler(Dictionary<string, List<ShoppingItem>> data, int songId, string folderName)
    {
        foreach (var kvp in data)
        {
            if (kvp.Key != folderName)
                continue;
            foreach (var si in kvp.Value)
                if (songId == si.SongId)
                    return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false when the folder is not found in the given tree, rather than failing.
    /// </summary>
    public bool IsInThisFoler(FolderNode rootFolderNode, int songId, string folderName)
    {
        var folderNode = rootFolderNode.GetFolderNode(folderName);
        if (folderNode == null)
            return false;
        return folderNode.Values.Any(si => si.SongId == songId);
    }

    /// <summary>
    /// An empty editDate is replaced with the current UTC time. When offline, the folder is queued
    /// as modified and null is returned, so callers that yield on the result get no coroutine. The
    /// queue entry carries its own UTC time, not this editDate.
    /// </summary>
    public Coroutine SendFolderUpdateRequest(string folderName, string editDate = "")
    {
        editDate = editDate == "" ? DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT) : editDate;
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
            return StartCoroutine(SendFolderUpdateRequestCoroutine(folderName, editDate));
        else
        {
            AddFolderToOfflineModified(folderName);
            return null;
        }
    }

    /// <summary>
    /// The cabinet root "" and unknown names both give "0". When FoldersId is shorter than
    /// FoldersName, a local copy is padded with "0". For example, names "A|B" with ids "5" give "0"
    /// for B, and the stored list stays unchanged.
    /// </summary>
    public string GetFolderIdString(string folderName)
    {
        if (folderName == "")
            return "0";

        var foldersName = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var foldersId = PlayerPrefs.GetString("FoldersId", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < foldersName.Length; i++)
            if (foldersName[i] == folderName)
            {
                if (i >= foldersId.Length)
                    EnlargeArray(ref foldersId, foldersName.Length, "0");
                return foldersId[i];
            }
        return "0";
    }

    public string GetFolderNameById(int folderId)
    {
        return GetFolderNameById(folderId.ToString());
    }

    /// <summary>
    /// Returns the name at the first position whose id string matches exactly, or "" when none
    /// matches. Several unbound folders share id "0", so a lookup of "0" returns the first of them.
    /// </summary>
    public string GetFolderNameById(string folderId)
    {
        var foldersName = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var foldersId = PlayerPrefs.GetString("FoldersId", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < foldersId.Length; i++)
            if (foldersId[i] == folderId)
                return foldersName[i];
        return "";
    }

    /// <summary>
    /// Sets the id at every position whose name matches, padding FoldersId with "0" up to the
    /// length of FoldersName when needed. Both lists are then written back.
    /// </summary>
    public void SetFolderId(string folderName, string folderId)
    {
        var foldersName = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var foldersId = PlayerPrefs.GetString("FoldersId", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < foldersName.Length; i++)
            if (foldersName[i] == folderName)
            {
                if (i >= foldersId.Length)
                    EnlargeArray(ref foldersId, foldersName.Length, "0");
                foldersId[i] = folderId;
            }

        PlayerPrefs.SetString("FoldersName", String.Join(new string(SETTINGS.Separator), foldersName));
        PlayerPrefs.SetString("FoldersId", String.Join(new string(SETTINGS.Separator), foldersId));
        PlayerPrefs.Save();
        ResetFolderNodes();
    }

    /// <summary>
    /// Grows the array and fills only the new slots. For example, ["5"] with newSize 3 becomes
    /// ["5","0","0"] when the default is "0". A newSize smaller than the current length truncates,
    /// and the loop then writes nothing.
    /// </summary>
    private static void EnlargeArray(ref string[] source, int newSize, string defaultValue)
    {
        var oldSize = source.Length;
        Array.Resize(ref source, newSize);
        for (int i = oldSize; i < source.Length; i++)
            source[i] = defaultValue;
    }

    public static OrderedDictionary<string, List<ShoppingItem>> GetAllRootFoldersPlainData()
    {
        return RootFolderNode.GetPlainData();
    }

    public static Dictionary<string, List<ShoppingItem>> GetOneFolderData(string fullFolderName = "", FolderNode rootFolderNode = null)
    {
        // Maps each direct child of the folder to its items. The folder's own items are not
        // included.
        return GetFolderNode(fullFolderName, rootFolderNode).Nodes.ToDictionary(e => e.Key, e => e.Value.Values);
    }

    public static FolderNode GetFolderNode(string fullFolderName = "", FolderNode rootFolderNode = null)
    {
        if (rootFolderNode == null)
            rootFolderNode = RootFolderNode;
        // With no tree passed, a fresh RootFolderNode is read. Callers that look up many folders
        // can pass one tree to avoid building a clone on every call.
        return rootFolderNode.GetFolderNode(fullFolderName);
    }

    /// <summary>
    /// Returns the given node and all its descendants, each parent before its subtree.
    /// </summary>
    public static List<FolderNode> GetAllFolderNodes(FolderNode node = null)
    {
        if (node == null)
            node = RootFolderNode;
        var folders = new List<FolderNode>() { node };
        foreach (var folder in node.Nodes.Values)
            folders.AddRange(GetAllFolderNodes(folder));

        return folders;
    }

    /// <summary>
    /// Creates a node for every stored folder name, including empty ones, then adds each cabinet
    /// item to every folder it lists. Folder names that an item lists but FoldersName does not
    /// contain are skipped.
    /// </summary>
    private static FolderNode ExtractRootFolderNode()
    {
        var rootFolderNode = new FolderNode();
        var folders = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
        foreach (var folder in folders)
            AddToFolderTree(rootFolderNode, folder);

        foreach (var item in PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetCabinetItems())
        {
            foreach (var folderData in item.Folders)
            {
                if (folders.Contains(folderData.FolderName))
                {
                    AddToFolderTree(rootFolderNode, folderData.FolderName, item);
                }
            }
        }
        return rootFolderNode;
    }

    private static void AddToFolderTree(FolderNode folderTree, string fullFolderName, ShoppingItem item = null)
    {
        // The true argument lets GetFolderNode create missing nodes along the path, so each name
        // can be added independently of the order the names are stored in.
        var node = folderTree.GetFolderNode(fullFolderName, true);
        if (item != null)
            node.AddValue(item);
    }

    /// <summary>
    /// Returns a copy of the subtree that keeps only matching branches, or null when nothing under
    /// the node matches. A node is kept if any child is kept, if any of its scores matches the
    /// search, or if its processed short name contains the search text. With isIgnoringScores, only
    /// folder names are matched.
    /// </summary>
    public static FolderNode FilterNodes(FolderNode node, string search, bool isIgnoringScores = false)
    {
        var filteredNode = new FolderNode();
        filteredNode.Key = node.Key;
        filteredNode.Parent = node.Parent;
        var anyScoreFound = false;
        foreach (var child in node.Nodes.Values)
        {
            var filteredChild = FilterNodes(child, search, isIgnoringScores);
            if (filteredChild != null)
            {
                filteredNode.Nodes.Add(filteredChild.Key, filteredChild);
                anyScoreFound = true;
            }
        }
        if (!isIgnoringScores)
            foreach (var si in node.Values)
            {
                if (MyCabinetMenuBehaviour.CheckIfSearchMatch(si, search))
                {
                    filteredNode.AddValue(si);
                    anyScoreFound = true;
                }
            }

        // Matching on the folder's own name keeps an empty folder, or one whose scores do not
        // match, when its name does.
        if (!anyScoreFound && SETTINGS.ProcessSearch(FolderNode.GetShortFolderName(node.Key)).Contains(search))
            anyScoreFound = true;

        if (!anyScoreFound)
            return null;
        else
            return filteredNode;
    }

    /// <summary>
    /// Returns the deepest level among the folder and every stored folder that
    /// FolderNode.CheckIfChildFolder places under it. A folder with no children returns its own
    /// level.
    /// </summary>
    public static int GetSubfoldersMaxLevel(string folderName)
    {
        var folders = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var maxLevel = FolderNode.GetFolderLevel(folderName);
        foreach (var otherFolderName in folders)
            if (FolderNode.CheckIfChildFolder(folderName, otherFolderName))
                maxLevel = Math.Max(maxLevel, FolderNode.GetFolderLevel(otherFolderName));
        return maxLevel;
    }

    /// <summary>
    /// Returns the sort mode stored at the folder's position in FoldersSort. Falls back to CUSTOM
    /// when no matching entry parses.
    /// </summary>
    public static CABINET_SORTING GetFolderSorting(string folderName)
    {
        var foldersName = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var foldersSort = PlayerPrefs.GetString("FoldersSort", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < foldersSort.Length; i++)
            if (foldersName[i] == folderName)
            {
                if (i >= foldersSort.Length)
                    EnlargeArray(ref foldersSort, i, ((int)CABINET_SORTING.CUSTOM).ToString());
                if (int.TryParse(foldersSort[i], out int result))
                    return (CABINET_SORTING)result;
            }
        return CABINET_SORTING.CUSTOM;
    }

    /// <summary>
    /// Writes the mode at the folder's position in FoldersSort. Missing entries are padded with
    /// CUSTOM up to the length of FoldersName, so the lists stay aligned.
    /// </summary>
    public void SetFolderSorting(string folderName, CABINET_SORTING sorting)
    {
        var foldersName = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var foldersSort = PlayerPrefs.GetString("FoldersSort", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < foldersName.Length; i++)
            if (foldersName[i] == folderName)
            {
                if (i >= foldersSort.Length)
                    EnlargeArray(ref foldersSort, foldersName.Length, ((int)CABINET_SORTING.CUSTOM).ToString());
                foldersSort[i] = ((int)sorting).ToString();
            }

        PlayerPrefs.SetString("FoldersSort", String.Join(new string(SETTINGS.Separator), foldersSort));
        PlayerPrefs.Save();
    }

    public static FolderNode GetSortedFolderNode(string folderName)
    {
        var folderNode = GetFolderNode(folderName);
        // The cabinet root "" has no stored sort mode and is returned in tree order.
        if (folderName != "")
        {
            CABINET_SORTING sorting = GetFolderSorting(folderName);
            SortItems(folderNode, sorting);
        }
        return folderNode;
    }

    private static void SortItems(FolderNode folderNode, CABINET_SORTING sorting)
    {
        // Child folders are ordered by recency for DOWNLOAD_DATE and CUSTOM, and by key for any
        // other mode. Items follow their stored in-folder index under CUSTOM and
        // MyCabinetMenuBehaviour.SortShoppingItems otherwise.
        if (sorting == CABINET_SORTING.DOWNLOAD_DATE || sorting == CABINET_SORTING.CUSTOM)
            folderNode.SortNodesByRecent(true, true);
        else
            folderNode.SortNodesByKeys(true, true);
        if (sorting == CABINET_SORTING.CUSTOM)
            folderNode.Values.Sort((a, b) => a.GetIndexInFolder(folderNode.Key).CompareTo(b.GetIndexInFolder(folderNode.Key)));
        else
            MyCabinetMenuBehaviour.SortShoppingItems(folderNode.Values, sorting);
    }

    public ShoppingItem GetPrevScoreInStudio()
    {
        return GetNeighbourScoreInStudio(false);
    }

    public ShoppingItem GetNextScoreInStudio()
    {
        return GetNeighbourScoreInStudio(true);
    }

    /// <summary>
    /// The studio navigates within the folder its song was started from, and only scores that pass
    /// CheckIfCanPlay are chosen.
    /// </summary>
    public static ShoppingItem GetNeighbourScoreInStudio(bool isNext)
    {
        return GetNeighbourScore(
            folderName: PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName,
            currentScoreId: PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentScoreId,
            isNext: isNext,
            isValidOnly: true);
    }

    private static ShoppingItem GetNeighbourScore(string folderName, int currentScoreId, bool isNext, bool isValidOnly)
    {
        return GetScoreFromStudio(
            scores: new List<ShoppingItem>(GetSortedFolderNode(folderName).Values),
            isBefore: !isNext,
            isClosest: true);
    }

    /// <summary>
    /// Returns two flags: whether any playable score comes before the current song, and whether any
    /// comes after it. Both come from the same sorted list.
    /// </summary>
    public static (bool, bool) CheckIfHasNeighboursInStudio()
    {
        var scores = new List<ShoppingItem>(GetSortedFolderNode(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.StartingSongFromFolderName).Values);
        return (GetScoreFromStudio(
            scores: scores,
            isBefore: true,
            isClosest: false) != null,
            GetScoreFromStudio(
            scores: scores,
            isBefore: false,
            isClosest: false) != null);
    }

    /// <summary>
    /// Walks toward the current song and stops when it reaches it. With isBefore, the walk starts
    /// at index 0; otherwise it starts from the end. With isClosest, the last playable score seen
    /// wins; otherwise the first one does. For [A,B,C,D] with C current, before/closest gives B and
    /// after/closest gives D. If the current song is absent, the walk covers the whole list.
    /// </summary>
    private static ShoppingItem GetScoreFromStudio(List<ShoppingItem> scores, bool isBefore, bool isClosest)
    {
        var currentSongId = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId;
        ShoppingItem closestScore = null;
        for (int i = (isBefore ? 0 : scores.Count - 1); isBefore ? i < scores.Count : i >= 0; i += (isBefore ? 1 : -1))
        {
            var shoppingItem = scores[i];
            if (shoppingItem.SongId == currentSongId)
                break;
            else if (CheckIfCanPlay(shoppingItem))
            {
                closestScore = shoppingItem;
                if (!isClosest)
                    break;
            }
        }
        return closestScore;
    }

    /// <summary>
    /// A score is playable when it is downloaded, when its subscription is active if it came by
    /// subscription, and when the downloader allows the song.
    /// </summary>
    private static bool CheckIfCanPlay(ShoppingItem shoppingItem)
    {
        return (shoppingItem.IsProductDownloaded &&
            (!shoppingItem.BySubscription || AccessManager.Instance.Subscription.IsSubscriptionActive) &&
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CanPlaySong(shoppingItem.SongId));
    }

    /// <summary>
    /// Two frames pass before the folder id and song ids are read, so the request carries the
    /// folder's state as of that later frame. A transport error, or a reply whose element 0 is
    /// below 0.5, queues the folder as modified for the offline replay.
    /// </summary>
    IEnumerator SendFolderUpdateRequestCoroutine(string folderName, string editDate)
    {
        yield return null;
        yield return null;
        var folderId = GetFolderIdString(folderName);
        var ids = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetFolderSynchIdsString(folderName);
        MelvotraWWWForm wwwForm = new MelvotraWWWForm("iUpdateFolder");
        wwwForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        wwwForm.AddField("folderId", folderId);
        wwwForm.AddField("ids", ids);
        wwwForm.AddField("editDate", editDate);

        if (debug.IsVerbose)
            Debug.Log(wwwForm.Serialize());
        MelvotraRequest tr = new MelvotraRequest(this, wwwForm.Form, serverConfig.FoldersEndpoint, 7.0f, "iUpdateFolder");
        yield return tr.coroutine;
        if (ProductDownloaderBehaviour.WWWRHasError(tr) ||
            new JSONObject(tr.Response).list[0].n < 0.5f)
        {
            Debug.Log("FoldersManagerBehaviour: iUpdateFolder error: " + tr.Error);
            AddFolderToOfflineModified(folderName);
        }
        else
        {
            if (debug.IsVerbose)
                Debug.Log("iUpdateFolder:\n" + tr.Response);
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderUpdated,
                new Dictionary<string, string>
                {
                    {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()},
                    {"Folder Id", GetFolderIdString(folderName)},
                    {"Ids inside", ids},
                    {"Edit Date", editDate},
                    {"After Offline changes", "false"},
                });
            // On success, the synch time is set to the current UTC time, not to the editDate that
            // was sent.
            SetFolderSynchTime(folderName);
        }
    }

    /// <summary>
    /// Returns the first stored full name that contains bundleName anywhere as a substring, or ""
    /// when none does. For example, "Rock" matches "Classic&gt;Rock Ballads".
    /// </summary>
    public string CheckIfFolderThatContainsThisNameIsInCabinet(string bundleName)
    {
        var currentFolders = PlayerPrefs.GetString("FoldersName", "");

        var folders = currentFolders.Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < folders.Length; i++)
        {
            if (folders[i].Contains(bundleName))
                return folders[i];
        }

        return "";
    }

    /// <summary>
    /// Uses an exact comparison against stored full names, so a parent name does not match its
    /// children.
    /// </summary>
    public bool CheckIfThisFolderIsInCabinet(string folderName)
    {
        var currentFolders = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);

        foreach (var folder in currentFolders)
            if (folder == folderName)
                return true;

        return false;
    }

    /// <summary>
    /// The time is stored under the folder's id, not its name. A rename therefore keeps the time,
    /// while every folder with id "0", and the cabinet root, share one key.
    /// </summary>
    public void SetFolderSynchTime(string folderName, string editDate = "")
    {
        editDate = editDate == "" ? DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT) : editDate;
        PlayerPrefs.SetString("FolderSynchTime" + GetFolderIdString(folderName), editDate);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// When no time is stored, the current UTC time is returned.
    /// </summary>
    public string GetFolderSynchTime(string folderName)
    {
        return PlayerPrefs.GetString("FolderSynchTime" + GetFolderIdString(folderName), DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT));
    }

    /// <summary>
    /// Looks for stored folders with id "0" that are not queued as offline creations and asks the
    /// server for their ids by name and parent id. Folders found on the server get their id written
    /// locally and their contents pushed. Folders not found on the server are queued for creation.
    /// A transport error skips the folder.
    /// </summary>
    private IEnumerator BindLostOfflineFolders()
    {
        var folderNames = PlayerPrefs.GetString("FoldersName", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var folderIds = PlayerPrefs.GetString("FoldersId", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var offlineCreatedFolders = PlayerPrefs.GetString("OfflineCreatedFolders", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
        var unboundFolders = new List<string>();
        // Indexes FoldersId by the position of each name, so FoldersId must be at least as long as
        // FoldersName here.
        for (int i = 0; i < folderNames.Length; i++)
            if (folderIds[i] == "0" && folderNames[i] != "" && !offlineCreatedFolders.Contains(folderNames[i]))
                unboundFolders.Add(folderNames[i]);

        if (unboundFolders.Count > 0)
        {
            // Lower levels are sent first, with ties in string.Compare order. A parent bound
            // earlier in this loop already has its id when GetFolderIdString is read for its
            // children.
            unboundFolders.Sort((a, b) =>
            {
                var folderLevelDiff = FolderNode.GetFolderLevel(a) - FolderNode.GetFolderLevel(b);
                if (folderLevelDiff == 0)
                    return string.Compare(a, b);
                else if (folderLevelDiff > 0)
                    return 1;
                else
                    return -1;
            });

            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            foreach (var folderName in unboundFolders)
            {
                var parentFolderName = FolderNode.GetParentFolderName(folderName);
                var parentFolderId = GetFolderIdString(parentFolderName);
                //send folderName to server to get the folder Id:
                WWWForm wwwForm = new WWWForm();
                wwwForm.AddField("action", "iGetFolderIdByName");
                wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail"));
                wwwForm.AddField("folderName", folderName);
                wwwForm.AddField("parentFolderId", parentFolderId);
                MelvotraRequest tr = new MelvotraRequest(this, wwwForm, serverConfig.FoldersEndpoint, 7.0f, "iGetFolderIdByName");
                yield return tr.coroutine;
                if (ProductDownloaderBehaviour.WWWRHasError(tr))
                {
                    Debug.LogError("FoldersManagerBehaviour: iGetFolderIdByName error: " + tr.Error);
                    continue;
                }
                JSONObject createFolderResultObject = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
                // Element 0 below 0.5 means the server did not resolve the name. Element 1 then
                // holds a message, and the folder is queued for creation on the next replay.
                if (createFolderResultObject.list[0].n < 0.5f)
                {
                    Debug.Log("FoldersManagerBehaviour: iGetFolderIdByName error: " + createFolderResultObject.list[1].str);
                    AddFolderToOfflineCreated(folderName); //    retry later
                    continue;
                }
                var newFolderId = createFolderResultObject.list[1].str;

                Debug.Log("iGetFolderIdByName:\nemail: " + PlayerPrefs.GetString("UserEmail") + "\nfolderName: " + folderName + "\nparentFolderId: " + parentFolderId + "\nnewFolderId: " + newFolderId + "\n" + tr.Response);

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderRestoredId,
                    new Dictionary<string, string>
                    {
                        {"Email", PlayerPrefs.GetString("UserEmail")},
                        {"Folder Name", folderName},
                        { "Parent Folder Id", parentFolderId },
                        {"Folder Id", newFolderId},
                    });
                SetFolderId(folderName, newFolderId);
                SendFolderUpdateRequest(folderName);
            }

            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }
    }

    public void SynchOfflineChanges()
    {
        StartCoroutine(SynchOfflineChangesCoroutine());
    }

    /// <summary>
    /// Replays the queues in order: creations first, then edits, then deletions. Created folders
    /// thereby get ids before their edits send GetFolderIdString. The first failed request stops
    /// the whole run and leaves the remaining entries queued, with OfflineChangesPending still
    /// true.
    /// </summary>
    public IEnumerator SynchOfflineChangesCoroutine()
    {
        Debug.Log("SynchOfflineChanges");
        if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
            yield break;
        else
            OfflineSynchInProgress = true;

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("OfflineCreatedFolders", "")))
        {
            // Repeated entries are collapsed here. Entries whose folder no longer exists in
            // FoldersName are dropped without a request.
            var foldersToCreate = PlayerPrefs.GetString("OfflineCreatedFolders", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
            for (int i = 0; i < foldersToCreate.Length; i++)
            {
                if (foldersToCreate[i] == "" || !CheckIfThisFolderIsInCabinet(foldersToCreate[i]))
                {
                    RemoveFolderFromOfflineCreated(foldersToCreate[i]);
                    continue;
                }

                WWWForm wwwForm = new WWWForm();
                wwwForm.AddField("action", "iCreateFolder");
                wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail"));
                wwwForm.AddField("folderName", foldersToCreate[i]);
                MelvotraRequest tr = new MelvotraRequest(this, wwwForm, serverConfig.FoldersEndpoint, 7.0f, "iCreateFolder");

                yield return tr.coroutine;
                if (ProductDownloaderBehaviour.WWWRHasError(tr))
                {
                    Debug.Log("FoldersManagerBehaviour: iCreateFolder error: " + tr.Error);
                    OfflineSynchInProgress = false;
                    yield break;
                }

                // The entry is dequeued as soon as the server accepts it, before the reply is
                // parsed.
                RemoveFolderFromOfflineCreated(foldersToCreate[i]);

                JSONObject createFolderResultObject = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
                var newFolderName = createFolderResultObject.list[1].str; //new_folder_name
                var newFolderId = Mathf.FloorToInt(createFolderResultObject.list[2].n); //new_folder_id
                // If the server chose another name, the local subtree and the cabinet scroll view
                // are renamed first. The id is then set under the server's name, which is the one
                // FoldersName now holds.
                if (newFolderName != foldersToCreate[i])
                {
                    LocalRenameFolderTree(foldersToCreate[i], newFolderName);
                    MyCabinetMenu.ScrollManager.RenameFolder(foldersToCreate[i], newFolderName);
                }
                SetFolderId(newFolderName, newFolderId.ToString());
            }
        }

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("OfflineModifiedFolders", "")))
        {
            // These are parallel lists, with entry i being the edit time of folder i. Dequeuing
            // rewrites storage but not these local copies, so index i stays aligned for the rest
            // of the loop.
            var offlineModifiedFolders = PlayerPrefs.GetString("OfflineModifiedFolders", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
            var offlineModifiedFoldersEditDates = PlayerPrefs.GetString("OfflineModifiedFolderEditDates", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (int i = 0; i < offlineModifiedFolders.Count; i++)
            {
                if (offlineModifiedFolders[i] == "" || !CheckIfThisFolderIsInCabinet(offlineModifiedFolders[i]))
                {
                    RemoveFolderFromOfflineModified(offlineModifiedFolders[i]);
                    continue;
                }

                WWWForm wwwForm = new WWWForm();
                wwwForm.AddField("action", "iUpdateFolder");
                wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail"));
                wwwForm.AddField("folderId", GetFolderIdString(offlineModifiedFolders[i]));
                wwwForm.AddField("ids", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetFolderSynchIdsString(offlineModifiedFolders[i]));
                wwwForm.AddField("editDate", offlineModifiedFoldersEditDates[i]);
                MelvotraRequest tr = new MelvotraRequest(this, wwwForm, serverConfig.FoldersEndpoint, 7.0f, "iUpdateFolder");

                yield return tr.coroutine;
                if (ProductDownloaderBehaviour.WWWRHasError(tr))
                {
                    Debug.Log("FoldersManagerBehaviour: iUpdateFolder error: " + tr.Error);
                    OfflineSynchInProgress = false;
                    yield break;
                }

                var serverResponse = new JSONObject(tr.Response);
                // A reply whose element 0 is below 0.5 counts as a failure and stops the replay
                // like a transport error.
                if (serverResponse.list[0].n < 0.5f)
                {
                    Debug.Log("FoldersManagerBehaviour: iUpdateFolder error: " + tr.Error);
                    OfflineSynchInProgress = false;
                    yield break;
                }

                RemoveFolderFromOfflineModified(offlineModifiedFolders[i]);
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderUpdated,
                    new Dictionary<string, string>
                    {
                        {"Email", PlayerPrefs.GetString("UserEmail")},
                        {"Folder Id", GetFolderIdString(offlineModifiedFolders[i])},
                        {"Ids inside", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetFolderSynchIdsString(offlineModifiedFolders[i])},
                        {"Edit Date", offlineModifiedFoldersEditDates[i]},
                        {"After Offline changes", "true"},
                    });
                // The synch time is set to the queued edit time, not to the time of sending.
                SetFolderSynchTime(offlineModifiedFolders[i], offlineModifiedFoldersEditDates[i]);
            }
        }

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("OfflineDeletedFolderIds", "")))
        {
            var foldersToCreate = PlayerPrefs.GetString("OfflineDeletedFolderIds", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < foldersToCreate.Length; i++)
            {
                // Before sending, ids that are empty, or that GetFolderNameById maps to a folder
                // still in FoldersName, are dequeued. The remaining stored list is then sent in
                // one request.
                if (foldersToCreate[i] == "" || CheckIfThisFolderIsInCabinet(GetFolderNameById(foldersToCreate[i])))
                    RemoveFolderFromOfflineDeleted(foldersToCreate[i]);
            }

            var foldersIds = PlayerPrefs.GetString("OfflineDeletedFolderIds", "");
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("action", "iMarkAsDeleted");
            wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail"));
            wwwForm.AddField("songIds", "");
            wwwForm.AddField("folderIds", foldersIds);
            MelvotraRequest tr = new MelvotraRequest(this, wwwForm, serverConfig.FoldersEndpoint, 7.0f, "iMarkAsDeleted");

            yield return tr.coroutine;
            if (ProductDownloaderBehaviour.WWWRHasError(tr))
            {
                Debug.Log("FoldersManagerBehaviour: iMarkAsDeleted error: " + tr.Error);
                OfflineSynchInProgress = false;
                yield break;
            }

            // This loop dequeues every id read at the start of the stage, including those already
            // removed above.
            for (int j = 0; j < foldersToCreate.Length; j++)
                RemoveFolderFromOfflineDeleted(foldersToCreate[j]);
        }

        OfflineChangesPending = false;
        OfflineSynchInProgress = false;
    }

    /// <summary>
    /// Appends the name without checking for duplicates, which the replay later collapses with
    /// Distinct.
    /// </summary>
    public void AddFolderToOfflineCreated(string folderName)
    {
        OfflineChangesPending = true;
        var offlineCreatedFolders = PlayerPrefs.GetString("OfflineCreatedFolders", "");

        if (offlineCreatedFolders.Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).Length == 0)
        {
            PlayerPrefs.SetString("OfflineCreatedFolders", folderName);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetString("OfflineCreatedFolders", offlineCreatedFolders + "|" + folderName);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Removes every entry equal to folderName. A single stored entry is cleared only when it
    /// matches.
    /// </summary>
    private void RemoveFolderFromOfflineCreated(string folderName)
    {
        var offlineCreatedFolders = PlayerPrefs.GetString("OfflineCreatedFolders", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);

        if (offlineCreatedFolders.Length == 0)
            return;
        else if (offlineCreatedFolders.Length == 1)
        {
            if (offlineCreatedFolders[0] == folderName)
            {
                PlayerPrefs.SetString("OfflineCreatedFolders", "");
                PlayerPrefs.Save();
            }
        }
        else
        {
            List<string> newFolders = new List<string>();
            for (int i = 0; i < offlineCreatedFolders.Length; i++)
                if (offlineCreatedFolders[i] != folderName)
                    newFolders.Add(offlineCreatedFolders[i]);

            var folders = "";
            for (int i = 0; i < newFolders.Count - 1; i++)
                folders += newFolders[i] + "|";
            if (newFolders.Count > 0)
                folders += newFolders[newFolders.Count - 1];

            PlayerPrefs.SetString("OfflineCreatedFolders", folders);
            PlayerPrefs.Save();
        }
    }

    private void AddFolderToOfflineDeleted(int folderId)
    {
        AddFolderToOfflineDeleted(folderId.ToString());
    }

    /// <summary>
    /// Appends the id to OfflineDeletedFolderIds, starting the list without a leading "|" when it
    /// is empty.
    /// </summary>
    private void AddFolderToOfflineDeleted(string folderId)
    {
        OfflineChangesPending = true;
        var offlineDeletedFolders = PlayerPrefs.GetString("OfflineDeletedFolderIds", "");

        if (offlineDeletedFolders.Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).Length == 0)
        {
            PlayerPrefs.SetString("OfflineDeletedFolderIds", folderId);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetString("OfflineDeletedFolderIds", offlineDeletedFolders + "|" + folderId);
            PlayerPrefs.Save();
        }
    }

    private void RemoveFolderFromOfflineDeleted(int folderId)
    {
        RemoveFolderFromLocalStorage(folderId.ToString());
    }

    /// <summary>
    /// Removes every entry equal to folderId, and writes "" when none remain.
    /// </summary>
    private void RemoveFolderFromOfflineDeleted(string folderId)
    {
        var offlineDeletedFolders = PlayerPrefs.GetString("OfflineDeletedFolderIds", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);

        if (offlineDeletedFolders.Length == 0)
            return;
        else if (offlineDeletedFolders.Length == 1)
        {
            if (offlineDeletedFolders[0] == folderId)
            {
                PlayerPrefs.SetString("OfflineDeletedFolderIds", "");
                PlayerPrefs.Save();
            }
        }
        else
        {
            List<string> newFolders = new List<string>();
            for (int i = 0; i < offlineDeletedFolders.Length; i++)
                if (offlineDeletedFolders[i] != folderId)
                    newFolders.Add(offlineDeletedFolders[i]);

            var folders = "";
            for (int i = 0; i < newFolders.Count - 1; i++)
                folders += newFolders[i] + "|";
            if (newFolders.Count > 0)
                folders += newFolders[newFolders.Count - 1];

            PlayerPrefs.SetString("OfflineDeletedFolderIds", folders);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Keeps one entry per folder. Queuing the same folder again only refreshes its edit time to
    /// now, so the replay sends the latest time.
    /// </summary>
    private void AddFolderToOfflineModified(string folderName)
    {
        OfflineChangesPending = true;
        var offlineModifiedFolders = PlayerPrefs.GetString("OfflineModifiedFolders", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
        var offlineModifiedFolderEditDates = PlayerPrefs.GetString("OfflineModifiedFolderEditDates", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();

        var existingNdx = offlineModifiedFolders.IndexOf(folderName);
        if (existingNdx >= 0)
            offlineModifiedFolderEditDates[existingNdx] = DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT);
        else
        {
            offlineModifiedFolders.Add(folderName);
            offlineModifiedFolderEditDates.Add(DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT));
        }

        StoreOfflineModifiedFolders(offlineModifiedFolders, offlineModifiedFolderEditDates);
    }

    /// <summary>
    /// Removes the name and its edit time at the same index. An unknown name is logged and nothing
    /// changes.
    /// </summary>
    private void RemoveFolderFromOfflineModified(string folderName)
    {
        var offlineModifiedFolders = PlayerPrefs.GetString("OfflineModifiedFolders", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
        var offlineModifiedFolderEditDates = PlayerPrefs.GetString("OfflineModifiedFolderEditDates", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();

        var existingNdx = offlineModifiedFolders.IndexOf(folderName);
        if (existingNdx == -1)
        {
            Debug.Log("ERROR: " + folderName + " is not in the list");
            return;
        }
        offlineModifiedFolders.RemoveAt(existingNdx);
        offlineModifiedFolderEditDates.RemoveAt(existingNdx);

        StoreOfflineModifiedFolders(offlineModifiedFolders, offlineModifiedFolderEditDates);
    }

    /// <summary>
    /// Writes both lists in the same form: empty, a single entry, or entries joined with "|". The
    /// lists must have equal length, since the last edit time is paired with the last name.
    /// </summary>
    private void StoreOfflineModifiedFolders(List<string> folderNames, List<string> folderEditDates)
    {
        if (folderNames.Count == 0)
        {
            PlayerPrefs.SetString("OfflineModifiedFolders", "");
            PlayerPrefs.SetString("OfflineModifiedFolderEditDates", "");
            PlayerPrefs.Save();
        }
        else if (folderNames.Count == 1)
        {
            PlayerPrefs.SetString("OfflineModifiedFolders", folderNames[0]);
            PlayerPrefs.SetString("OfflineModifiedFolderEditDates", folderEditDates[0]);
            PlayerPrefs.Save();
        }
        else
        {
            var folderNamesString = "";
            var folderNamesEditDatesString = "";
            for (int i = 0; i < folderNames.Count - 1; i++)
            {
                folderNamesString += folderNames[i] + "|";
                folderNamesEditDatesString += folderEditDates[i] + "|";
            }
            folderNamesString += folderNames[folderNames.Count - 1];
            folderNamesEditDatesString += folderEditDates[folderEditDates.Count - 1];

            PlayerPrefs.SetString("OfflineModifiedFolders", folderNamesString);
            PlayerPrefs.SetString("OfflineModifiedFolderEditDates", folderNamesEditDatesString);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The current folder's scroll position is saved before the view is reopened, and the search
    /// field is cleared before SynchFolder loads the new folder, so the new folder opens
    /// unfiltered.
    /// </summary>
    public void OpenFolder(string folderName)
    {
        if (ViewFolderMenu.gameObject.activeInHierarchy)
            ViewFolderMenu.SaveFolderScrollViewPosition();
        BasicObjects.Instance.ScreenManager.ReOpenPanel(ViewFolderMenu, false, false);
        ViewFolderMenu.SearchText.text = "";
        ViewFolderMenu.SynchFolder(folderName);
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderOpened,
            new Dictionary<string, string>
            {
                {"Email", BasicObjects.Instance.SettingsManager.GetUserEmail()},
                {"Folder Name", folderName},
            });
    }
}
