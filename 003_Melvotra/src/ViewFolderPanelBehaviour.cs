/*
 * Shows the contents of one cabinet folder as a scrolling list: subfolder rows first, then song
 * rows, with search filtering, drag-to-reorder and per-folder autoplay toggles. Opening a folder
 * calls SynchFolder, which can push pending offline edits, ask the server for changes, apply
 * renames, subfolder changes and song membership, and download missing songs. Every path that
 * reaches the end of that sync calls FillPopUp, which rebuilds the rows from local data.
 * FoldersGroupHeight, set while building folder rows, is shared by item placement, content sizing
 * and the drag code, so folder rows must be built before song rows. Per-folder scroll position and
 * autoplay flags live in PlayerPrefs, keyed by the folder name code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class
    ViewFolderPanelBehaviour : PanelBase
{
    /// <summary>
    /// Written as a folder's synch time when local position data looks inconsistent, when the built
    /// list fails its index check, or when the connection drops during a sync.
    /// </summary>
    private const string OldDate = "2020-01-01";

    public List<CabinetItemBehaviour> ItemsInside = new();

    public List<CabinetFolderBehaviour> FoldersInside = new();

    public List<DraggableItemBehaviour> DraggableItems = new();

    public MyCabinetMenuBehaviour MyCabinetMenu;

    public ScoresHeaderBehaviour Header;

    public TextMeshProUGUI FolderName;

    /// <summary>
    /// SettingsButton and FinishEditButton are swapped according to the selection mode;
    /// BottomGradient may be left unassigned.
    /// </summary>
    public GameObject SettingsButton, FinishEditButton, BottomGradient;

    public CabinetItemBehaviour CabinetItemInFolderPrefab;

    public CabinetFolderBehaviour CabinetFolderInFolderPrefab;

    public Text IFPlaceholder;

    /// <summary>
    /// Left, right and top padding and Spacing are used by the row layout maths in
    /// CreateFoldersInFolders, CreateCabinetItemInFolder, FillPopUp and the drag code.
    /// </summary>
    public RectOffset Paddings;
    public float Spacing;

    public ScrollRect Scroll;

    public Animator AddToFolderPopUp;

    public ShareInCabinetPanelBehaviour ShareFolderPopUp;

    public Animator PhoneAutoPlaySettings;

    public PanelBase SettingsMenu;

    public GameObject ShareButton;

    public string CurrentFolderName = "";

    /// <summary>
    /// Cached row heights from the two prefabs, read once in Awake and used for every row offset.
    /// </summary>
    private float folderHeight;

    private float scoreHeight;
    /// <summary>
    /// Set during syncs, drags and adds; OnClosed reads them to decide how much of the cabinet menu
    /// to refresh.
    /// </summary>
    public bool NeedCabinetReload, NeedFolderCoverReload;
    /// <summary>
    /// Passed to the rows' SetState while a drag is active; the start-drag clamp also keeps the
    /// dragged row 2 × BorderIncrease away from the content edges.
    /// </summary>
    private readonly float BorderIncrease = 4f;

    private readonly float ItemUpscale = 1.015f;

    public GameObject Preloader;

    public GameObject NoScoresText;

    public Camera MyCabinetCamera;

    /// <summary>
    /// Non-null only between OnStartItemDrag and OnStopDragCoroutine; LateUpdate does its drag and
    /// auto-scroll work only while it is set.
    /// </summary>
    private DraggableItemBehaviour Selected;

    /// <summary>
    /// Pointer position and row local position at drag start; the row follows their difference, and
    /// auto-scroll shifts LocalPositionOnStart so that the difference stays valid.
    /// </summary>
    private Vector3 MousePosOnStart, LocalPositionOnStart;

    public CanvasScaler MainCanvasScaler;
    private float ItemHeight;
    /// <summary>
    /// Fraction of the per-frame edge distance used as auto-scroll speed; OnStartItemDrag sets it
    /// to 0.15 in phone mode and 0.2 otherwise.
    /// </summary>
    private float SpeedK = 0.15f;
    /// <summary>
    /// True while SynchFolderCoroutine runs; OnInternetNotAvailable only reacts while it is set.
    /// </summary>
    private bool FolderUpdateInProgress;

    public string FolderSeparatorSubstitute = "<sprite=0> ";

    public InputField SearchText;

    private bool isEmpty = true;
    /// <summary>
    /// Distance from the content top to the bottom of the last folder row, or just the top padding
    /// when there are no folders.
    /// </summary>
    private float FoldersGroupHeight;

    public SelectCabinetSongsButtonBehaviour SelectModeButton;

    public void Awake()
    {
        // Row heights come from the prefabs' own rects, so every row of a kind is laid out at the
        // same height regardless of content.
        folderHeight = CabinetFolderInFolderPrefab.GetComponent<RectTransform>().rect.height;
        scoreHeight = CabinetItemInFolderPrefab.GetComponent<RectTransform>().rect.height;
    }

    public override void OnOpened()
    {
        base.OnOpened();
        // Collapses the sorting header, fits the scroll under it, clears any search, and resets
        // content height and scroll to the top before data arrives.
        Header.SetCollapsed(true);
        UpdateLayout();
        ResetView();
        Scroll.content.sizeDelta = new Vector2(Scroll.content.sizeDelta.x, 0);
        Scroll.verticalNormalizedPosition = 1;
        // The main preloader stays up until FillPopUp or OnClosed closes it.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false);
        NoScoresText.SetActive(false);
        FolderUpdateInProgress = false;

        if (ShareButton != null)
        {
            var isTeacher = AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified;
            var isStudent = AccessManager.Instance.UserType == AccessManager.UserTypes.Student;
            // Sharing is offered only to verified teachers and students; any other user type hides
            // the button.
            ShareButton.SetActive(isTeacher || isStudent);
        }
    }

    public override void UpdateLayout(bool hasResolutionChanged = false, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
        Header.UpdateLayout();
        // Moves the scroll view's top edge to the header's bottom edge so the list starts directly
        // under the header at any resolution.
        Scroll.GetComponent<RectTransform>().offsetMax = new Vector2(
            Scroll.GetComponent<RectTransform>().offsetMax.x,
            Header.GetComponent<RectTransform>().offsetMin.y);
    }

    public void UpdateFolderName()
    {
        // Turns the folder code into display text: underscores become spaces and each ">" becomes
        // FolderSeparatorSubstitute, so "A>B_C" shows as "A<sprite=0> B C".
        FolderName.text = CurrentFolderName.Replace("_", " ").Replace(">", FolderSeparatorSubstitute);
    }

    public void ResetView()
    {
        // Clears the search box without firing its change handler, so no refill is triggered.
        SearchText.SetTextWithoutNotify("");
    }

    public void CloseMyself()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    public void OnCloseClick()
    {
        CloseMyself();
    }

    public void OnBackClick()
    {
        // A pending shop redirect takes priority over folder navigation and ends the click.
        if (Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage !=
            ShopStateBehaviour.ShopPage.None)
        {
            BasicObjects.Instance.Shop.HandleShopRedirect();
            return;
        }

        var parentFolder = FolderNode.GetParentFolderName(CurrentFolderName);

        // Any active selection mode is turned off before leaving this folder.
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelecting)
        {
            SelectModeButton.OnClick();
        }

        // When GetParentFolderName returns an empty string the panel closes; otherwise the parent
        // folder is opened through FoldersManager.
        if (parentFolder == "")
        {
            CloseMyself();
        }
        else
        {
            BasicObjects.Instance.FoldersManager.OpenFolder(parentFolder);
        }
    }


    public void SaveFolderScrollViewPosition()
    {
        // The position is clamped to 0..1, and an empty folder is stored as 1 (the top), so a
        // later restore never starts below the content.
        var normalizedPosition = Scroll.verticalNormalizedPosition;
        normalizedPosition = Mathf.Clamp01(normalizedPosition);
        var count = ItemsInside.Count + FoldersInside.Count;
        if (count == 0)
        {
            normalizedPosition = 1;
        }

        // Stored per folder name code; FillPopUp reads the same key, defaulting to 1, after
        // rebuilding the rows.
        PlayerPrefs.SetFloat($"LastScrollPositionForFolder{CurrentFolderName}", normalizedPosition);
        PlayerPrefs.Save();
    }

    public override void OnClosed()
    {
        base.OnClosed();
        // The scroll position must be saved before ClearFolderCabinetItems empties the lists,
        // because the empty-folder check counts them.
        SaveFolderScrollViewPosition();
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelecting)
        {
            BasicObjects.Instance.FoldersManager.SelectCabinetSongsButton.OnClick();
        }

        // Stops any running sync, download or drag coroutine started by this panel.
        StopAllCoroutines();

        ClearFolderCabinetItems();

        // Refresh priority: a non-empty cabinet search is cleared and the cabinet reloaded;
        // otherwise a full reload if one was requested; otherwise only this folder's cover is
        // refreshed.
        if (MyCabinetMenu.SearchText.text != "")
        {
            MyCabinetMenu.SearchText.text = "";
            MyCabinetMenu.Reload();
        }
        else if (NeedCabinetReload)
        {
            MyCabinetMenu.Reload();
        }
        else if (NeedFolderCoverReload)
        {
            MyCabinetMenu.UpdateFolderCover(CurrentFolderName);
        }

        NeedCabinetReload = false;
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
    }

    void UpdateAutoPlayGraphics()
    {
    }

    public void OnAutoPlayClick()
    {
        // Flips the stored 0/1 flag; a missing key counts as 0, so the first click stores 1.
        var newValue = PlayerPrefs.GetInt($"AutoPlayForFolder{CurrentFolderName}", 0) == 1 ? 0 : 1;
        PlayerPrefs.SetInt($"AutoPlayForFolder{CurrentFolderName}", newValue);
        PlayerPrefs.Save();
        UpdateAutoPlayGraphics();
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
            MixPanelEvents.FolderAutoPlay,
            new Dictionary<string, string>
            {
                {"Email", PlayerPrefs.GetString("UserEmail")},
                {"Folder Id", BasicObjects.Instance.FoldersManager.GetFolderIdString(CurrentFolderName)},
                {"New Name", CurrentFolderName},
                {"Auto Play Value", newValue.ToString()}
            });

        // Turning autoplay off also turns auto-start off, because auto-start is only kept on while
        // autoplay is on. The nested call cannot loop back, since it is switching auto-start to 0.
        if (newValue == 0 && PlayerPrefs.GetInt($"AutoPlayStartForFolder{CurrentFolderName}", 0) == 1)
        {
            OnAutoPlayStartClick();
        }
    }

    void UpdateAutoPlayStartGraphics()
    {
    }

    public void OnAutoPlayStartClick()
    {
        var newValue = PlayerPrefs.GetInt($"AutoPlayStartForFolder{CurrentFolderName}", 0) == 1 ? 0 : 1;
        PlayerPrefs.SetInt($"AutoPlayStartForFolder{CurrentFolderName}", newValue);
        PlayerPrefs.Save();
        UpdateAutoPlayStartGraphics();
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
            MixPanelEvents.FolderAutoPlayStart,
            new Dictionary<string, string>
            {
                {"Email", PlayerPrefs.GetString("UserEmail")},
                {"Folder Id", BasicObjects.Instance.FoldersManager.GetFolderIdString(CurrentFolderName)},
                {"New Name", CurrentFolderName},
                {"Auto Play Start Value", newValue.ToString()}
            });
        // Turning auto-start on also turns autoplay on; the nested toggle switches autoplay to 1,
        // so its own auto-start check does not fire.
        if (newValue == 1 && PlayerPrefs.GetInt($"AutoPlayForFolder{CurrentFolderName}", 0) == 0)
        {
            OnAutoPlayClick();
        }
    }

    public void UpdateSelectionModeGraphics()
    {
        // In selection mode the settings button gives way to the finish-edit button, and the
        // bottom gradient is hidden.
        SettingsButton.SetActive(!SelectCabinetSongsButtonBehaviour.CurrentlySelecting);
        FinishEditButton.SetActive(SelectCabinetSongsButtonBehaviour.CurrentlySelecting);
        if (BottomGradient != null)
        {
            BottomGradient.SetActive(!SelectCabinetSongsButtonBehaviour.CurrentlySelecting);
        }

        SearchText.SetTextWithoutNotify("");
        if (IsOpened)
        {
            // The rows are rebuilt only while the panel is open, so that they pick up the new
            // selection state.
            RefillPopUp();
        }
    }

    public void RefillPopUp()
    {
        // Saves the current scroll first, because FillPopUp restores the scroll from PlayerPrefs
        // at its end.
        SaveFolderScrollViewPosition();
        FillPopUp(CurrentFolderName);
    }

    private void ValidateFolderPositionsData()
    {
        // Gathers the PositionInFolder of every locally stored song that belongs to this folder.
        var positions = new List<int>();
        foreach (var si in PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentShoppingItems.Values)
        {
            foreach (var f in si.Folders)
            {
                if (f.FolderName == CurrentFolderName)
                {
                    positions.Add(f.PositionInFolder);
                }
            }
        }

        // Positions must cover 0..count-1 exactly. For example, {0,1,3} lacks 2, so the folder's
        // synch time is reset to OldDate.
        for (var i = 0; i < positions.Count; i++)
        {
            if (!positions.Contains(i))
            {
                BasicObjects.Instance.FoldersManager.SetFolderSynchTime(CurrentFolderName, OldDate);
                Debug.Log("Need Folder reload - incompatible data");
            }
        }
    }

    public void SynchFolder(string folderNameCode)
    {
        // The name and autoplay graphics are updated at once; the rows wait until the sync
        // coroutine finishes and calls FillPopUp.
        CurrentFolderName = folderNameCode;
        UpdateAutoPlayGraphics();
        UpdateAutoPlayStartGraphics();
        UpdateFolderName();
        StartCoroutine(SynchFolderCoroutine(CurrentFolderName));
    }

    IEnumerator SynchFolderCoroutine(string folderNameCode)
    {
        FolderUpdateInProgress = true;
        // Checks local position data before contacting the server; a failed check resets the
        // stored synch time before it is read for editDate below.
        ValidateFolderPositionsData();

        yield return null;

        // When offline, the whole server exchange is skipped and the folder is filled from local
        // data only.
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            if (BasicObjects.Instance.FoldersManager.OfflineChangesPending)
            {
                // Offline edits are pushed first and awaited frame by frame until
                // OfflineSynchInProgress clears, so the server sees them before this folder is
                // fetched.
                NeedCabinetReload = true;
                BasicObjects.Instance.FoldersManager.SynchOfflineChanges();
                yield return null;
                while (BasicObjects.Instance.FoldersManager.OfflineSynchInProgress)
                {
                    yield return null;
                }
            }

            var form = new WWWForm();
            form.AddField("action", "iGetUpdatedFolder");
            form.AddField("email", PlayerPrefs.GetString("UserEmail"));
            form.AddField("folderId", BasicObjects.Instance.FoldersManager.GetFolderIdString(folderNameCode));

            var folderNode = FoldersManagerBehaviour.GetFolderNode(folderNameCode);
            // The last synch time is sent as editDate only when the folder already has local songs
            // or subfolders; an empty local folder asks without one.
            if (folderNode.Values.Count > 0 || folderNode.Nodes.Count > 0)
            {
                form.AddField("editDate", BasicObjects.Instance.FoldersManager.GetFolderSynchTime(folderNameCode));
            }

            var tr = new MelvotraRequest(this, form, "", 7, "iGetUpdatedFolder", false);
            yield return tr.coroutine;

            // A failed request is only logged; the panel still falls through to FillPopUp with
            // local data.
            if (tr.Result != UnityWebRequest.Result.Success)
            {
                Debug.Log($"FoldersManagerBehaviour: iGetUpdatedFolder error: {tr.Error}");
            }
            else
            {
                var newData = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));

                // The first response element is a number; an empty response or a value below 0.1
                // is treated as no server changes.
                if (string.IsNullOrEmpty(tr.Response) || newData.list[0].n < 0.1f)
                {
                    PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
                        MixPanelEvents.FolderSynched,
                        new Dictionary<string, string>
                        {
                            {"Email", PlayerPrefs.GetString("UserEmail")},
                            {"Folder Name", folderNameCode},
                            {"Folder Id", BasicObjects.Instance.FoldersManager.GetFolderIdString(folderNameCode)},
                            {"Changes Found", "false"}
                        });
                    //nothing changed on the server
                }
                else
                {
                    PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
                        MixPanelEvents.FolderSynched,
                        new Dictionary<string, string>
                        {
                            {"Email", PlayerPrefs.GetString("UserEmail")},
                            {"Folder Name", folderNameCode},
                            {"Folder Id", BasicObjects.Instance.FoldersManager.GetFolderIdString(folderNameCode)},
                            {"Changes Found", "true"}
                        });
                    NeedFolderCoverReload = true;
                    var newIds = new List<int>();
                    var newBySubscription = new List<bool>();


                    // The second element is the folder's name relative to its parent; it is joined
                    // to the current parent to get the full name code.
                    var newName = newData.list[1].str;
                    newName = FolderNode.Combine(FolderNode.GetParentFolderName(CurrentFolderName), newName);

                    // When the server name differs, a local rename is started without waiting and
                    // the sync restarts under the new name; the restarted sync calls FillPopUp, so
                    // this one ends here.
                    if (newName != CurrentFolderName)
                    {
                        NeedCabinetReload = true;
                        StartCoroutine(BasicObjects.Instance.FoldersManager.RenameFolderCoroutine(newName, false, false,
                            false));
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader,
                            false);
                        SynchFolder(newName);
                        yield break;
                    }

                    // The third element lists songs as [id string, flag] pairs in folder order; a
                    // flag of "0" marks the song as by subscription. Repeated ids keep only their
                    // first entry, and ids that fail to parse are logged and dropped, so newIds
                    // and newBySubscription stay aligned by index.
                    foreach (var o in newData.list[2].list)
                    {
                        if (int.TryParse(o.list[0].str, out var n))
                        {
                            if (!newIds.Contains(n))
                            {
                                newIds.Add(n);
                                newBySubscription.Add(o.list[1].str == "0");
                            }
                        }
                        else
                        {
                            Debug.Log("ERROR: cannot parse song id in folder " + CurrentFolderName);
                        }
                    }


                    // The optional fourth element lists subfolders as [id, name relative to this
                    // folder]; each one is added to local storage or has its local tree renamed
                    // when its full name changed.
                    if (newData.list.Count > 3)
                    {
                        var newSubfolderIds = new HashSet<int>();
                        foreach (var n in newData.list[3].list)
                        {
                            // int.Parse throws on a non-numeric subfolder id, which ends the
                            // coroutine before FillPopUp.
                            var songId = int.Parse(n.list[0].str);
                            var parentRelativeFolderName = n.list[1].str;
                            var ownFolderName = FolderNode.Combine(CurrentFolderName, parentRelativeFolderName);
                            var prevFolderName = BasicObjects.Instance.FoldersManager.GetFolderNameById(songId);
                            newSubfolderIds.Add(songId);
                            if (prevFolderName != ownFolderName)
                            {
                                if (prevFolderName == "")
                                {
                                    BasicObjects.Instance.FoldersManager.AddFolderToLocalStorage(ownFolderName, songId);
                                }
                                else
                                {
                                    BasicObjects.Instance.FoldersManager.LocalRenameFolderTree(prevFolderName,
                                        ownFolderName);
                                }
                            }
                        }

                        // Any local subfolder whose id is missing from the server list is deleted
                        // locally and marked as deleted on the server.
                        var FolderData = FoldersManagerBehaviour.GetOneFolderData(CurrentFolderName);
                        foreach (var folderName in FolderData.Keys)
                        {
                            var folderIdString =
                                BasicObjects.Instance.FoldersManager.GetFolderIdString(folderName);
                            var folderId = int.Parse(folderIdString);
                            if (!newSubfolderIds.Contains(folderId))
                            {
                                StartCoroutine(BasicObjects.Instance.FoldersManager.DeleteFolderCoroutine(
                                    BasicObjects.Instance.FoldersManager.GetFolderNameById(folderId)));
                                BasicObjects.Instance.FoldersManager.MarkFolderAsDeletedOnServer(
                                    folderIdString);
                            }
                        }
                    }

                    // Waits for the song membership update, including downloads, before the count
                    // check below.
                    yield return StartCoroutine(UpdateFolderWithNewDataCoroutine(newIds, newBySubscription));


                    yield return null;
                    yield return Resources.UnloadUnusedAssets();

                    // The sync counts as complete only if the local count for this folder equals
                    // the server's song count; otherwise it retries while online, or alerts and
                    // closes when offline.
                    if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetFolderCount(
                            CurrentFolderName) == newIds.Count)
                    {
                        Debug.Log("Success");
                    }
                    else
                    {
                        Debug.Log("Cannot synch. NetworkManagerBehaviour.Instance.IsInternetAvailable = " +
                                  PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable);
                        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
                        {
                            BasicObjects.Instance.ScreenManager.OpenPanel(
                                BasicObjects.Instance.ScreenManager.MainPreloader, false);
                            // newName equals CurrentFolderName here, since a differing name
                            // already exited above, so this retries the same folder.
                            SynchFolder(newName);
                        }
                        else
                        {
                            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(),
                                VOCABULARY.NoInternetConnection.Get());
                            CloseMyself();
                        }

                        yield break;
                    }
                }


                // Reached after a no-change response or a completed update; it records a new synch
                // time value for this folder code.
                BasicObjects.Instance.FoldersManager.SetFolderSynchTime(folderNameCode, "");
            }
        }

        FolderUpdateInProgress = false;
        FillPopUp(folderNameCode);
    }

    IEnumerator UpdateFolderWithNewDataCoroutine(List<int> newIds, List<bool> newBySubscription)
    {
        // Shows the full-screen preloader and hides this panel's own one for the duration of the
        // update.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false);
        if (Preloader != null)
        {
            Preloader.SetActive(false);
        }

        var idsToRemoveFromFolder = new List<int>();
        yield return null;
        //finding out children relations to that folder, which were deleted
        foreach (var si in PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentShoppingItems.Values)
        {
            foreach (var f in si.Folders)
            {
                if (f.FolderName == CurrentFolderName && !newIds.Contains(si.SongId))
                {
                    idsToRemoveFromFolder.Add(si.SongId);
                }
            }
        }

        yield return null;
        if (idsToRemoveFromFolder.Count > 0) //removing deleted relations
        {
            // Those relations are removed and the cabinet list is refreshed before any positions
            // are rewritten.
            yield return StartCoroutine(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance
                .SafeRemoveSongsFromFolderCoroutine(idsToRemoveFromFolder, CurrentFolderName));
            yield return null;
            MyCabinetMenu.UpdateCabinetItems();
            yield return null;
        }

        //updating folder positions and adding folders, that were already downloaded and stored locally
        var alreadyStoredSongIds = new List<int>();
        // Songs already stored locally get their folder position set to their index in the server
        // order. For example, newIds [12, 7, 30] with 12 and 30 stored gives 12 position 0 and 30
        // position 2.
        foreach (var songId in newIds)
        {
            var si = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(songId);
            if (si != null)
            {
                si.AddToFolder(CurrentFolderName, newIds.IndexOf(songId));
                alreadyStoredSongIds.Add(si.SongId);
            }
        }

        yield return null;
        // The updated items are written to the XML store and the cabinet items are rebuilt from
        // it, so the stored state matches memory before downloads begin.
        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.UpdateXMLWithCurrentXMLShoppingItems();
        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GenerateCabinetItemsFromXML(false);
        MyCabinetMenu.UpdateCabinetItems();
        yield return null;
        //downloading new songs
        if (newIds.Count > alreadyStoredSongIds.Count)
        {
            // An alert is shown only when at least two songs need downloading.
            if (newIds.Count > alreadyStoredSongIds.Count + 1)
            {
                NativeWrapper.ShowAlert(VOCABULARY.DownloadingBundleTitle.Get(),
                    VOCABULARY.DownloadingFolderSongsText.Get());
            }

            // Missing songs are downloaded one at a time, in server order, and only while the
            // connection is up; any skipped song makes the later count check in
            // SynchFolderCoroutine fail.
            for (var i = 0; i < newIds.Count; i++)
            {
                if (!alreadyStoredSongIds.Contains(newIds[i]) &&
                    PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
                {
                    yield return StartCoroutine(PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance
                        .SaveSongToCabinetCoroutine(newIds[i], newBySubscription[i], OnFolderItemAddedToCabinet, "",
                            sendSnackPopUp: false));
                    yield return Resources.UnloadUnusedAssets();
                }
            }

            // Newly downloaded songs get their server-order position in this folder, and
            // RemoveFromFolder is called with an empty folder name; songs that were already stored
            // are left as placed above.
            foreach (var si in PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentShoppingItems
                         .Values)
            {
                var newly = newIds.IndexOf(si.SongId);
                if (newly != -1 && !alreadyStoredSongIds.Contains(si.SongId))
                {
                    si.AddToFolder(CurrentFolderName, newly);
                    si.RemoveFromFolder("");
                }
            }

            yield return null;

            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.UpdateXMLWithCurrentXMLShoppingItems();
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GenerateCabinetItemsFromXML(false);
            MyCabinetMenu.UpdateCabinetItems();
            yield return null;
        }
    }

    public void OnInternetNotAvailable()
    {
        if (FolderUpdateInProgress)
        {
            // A drop during a sync resets the synch time to OldDate, shows the no-connection alert
            // and closes the panel.
            BasicObjects.Instance.FoldersManager.SetFolderSynchTime(CurrentFolderName, OldDate);
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            CloseMyself();
        }
    }

    public void OnFolderItemAddedToCabinet(bool success, bool isBundle, int songId)
    {
        Debug.Log("OnFolderItemAddedToCabinet " + songId + ": " + success);
    }

    /// <summary>
    /// Destroys every song and folder row and empties all three row lists; DraggableItems holds
    /// components on the same objects as ItemsInside, so it is only cleared.
    /// </summary>
    public void ClearFolderCabinetItems()
    {
        foreach (var si in ItemsInside)
        {
            Destroy(si.gameObject);
        }

        foreach (var si in FoldersInside)
        {
            Destroy(si.gameObject);
        }

        ItemsInside.Clear();
        DraggableItems.Clear();
        FoldersInside.Clear();
    }

    public void FillPopUp(string folderNameCode)
    {
        // Rebuilds the whole list from local data. It sets the folder name text and the rename
        // placeholder, sorts the folder, applies the search, creates folder rows and then song
        // rows, sizes the content, and restores the saved scroll.
        BasicObjects.Instance.FrameRateManager.RequestRender();
        CurrentFolderName = folderNameCode;
        FolderName.text = CurrentFolderName.Replace("_", " ").Replace(">", FolderSeparatorSubstitute);
        IFPlaceholder.text = FolderNode.GetShortFolderName(CurrentFolderName).Replace("_", " ");
        ClearFolderCabinetItems();

        var sortedFolderNode = FoldersManagerBehaviour.GetSortedFolderNode(CurrentFolderName);
        var skippedLines = new List<int>();
        int count = 0;
        var skippedPositions = new List<int>();
        var selectedNodes = new List<FolderNode>();

        // Maps each SongId to its index in the sorted list; that index becomes the row's
        // IndexInFolder. Add throws if two songs share a SongId.
        var inverseIndices = new Dictionary<int, int>();
        for (var j = 0; j < sortedFolderNode.Values.Count; j++)
        {
            var si = sortedFolderNode.Values[j];
            inverseIndices.Add(si.SongId, j);
        }

        // With a search, songs outside the filtered node go into skippedPositions (sorted) and are
        // not drawn; only subfolders whose keys appear in the filtered node are shown. A null
        // filter result hides every song and subfolder.
        var searchStr = SETTINGS.ProcessSearch(SearchText.text);
        if (searchStr != "")
        {
            var filteredNode = FoldersManagerBehaviour.FilterNodes(sortedFolderNode, searchStr, false);
            HashSet<string> selectedFolders;
            HashSet<int> selectedSongIds;
            if (filteredNode != null)
            {
                selectedFolders = new HashSet<string>(filteredNode.Nodes.Keys);
                selectedSongIds = new HashSet<int>(filteredNode.Values.Select(si => si.SongId));
            }
            else
            {
                selectedFolders = new HashSet<string>();
                selectedSongIds = new HashSet<int>();
            }

            for (var j = 0; j < sortedFolderNode.Values.Count; j++)
            {
                var si = sortedFolderNode.Values[j];
                var inverseIndex = inverseIndices[si.SongId];
                if (inverseIndex >= 0 && !selectedSongIds.Contains(si.SongId))
                {
                    skippedPositions.Add(inverseIndex);
                }
            }

            skippedPositions.Sort();

            if (selectedFolders.Count > 0)
            {
                foreach (var si in sortedFolderNode.Nodes.Values)
                {
                    if (selectedFolders.Contains(si.Key))
                    {
                        selectedNodes.Add(si);
                    }
                }
            }
        }
        else
        {
            selectedNodes = new List<FolderNode>(sortedFolderNode.Nodes.Values); //все папки включ.в selectedNodes
        }


        // Folder rows must be created first, because they set FoldersGroupHeight, which song row
        // placement reads.
        var addedFoldesrsCount = CreateFoldersInFolders(
            selectedNodes);
        // Each sorted index is recorded in skippedLines and counted, including songs hidden by the
        // search, so NoScoresText only appears when the folder has no songs and no folder rows are
        // shown.
        for (var j = 0; j < sortedFolderNode.Values.Count; j++)
        {
            var si = sortedFolderNode.Values[j];
            var inverseIndex = inverseIndices[si.SongId];
            if (inverseIndex >= 0)
            {
                skippedLines.Add(inverseIndex);
                CreateCabinetItemInFolder(si, inverseIndex, skippedPositions);
                if (si.IsDownloadingNow)
                {
                    // A song still downloading asks for a full cabinet reload when the panel
                    // closes.
                    NeedCabinetReload = true;
                }

                count++;
            }
        }

        var isValid = true; //полнота списка песен из всех индексов
        // Checks that the recorded indices cover 0..count-1; any gap resets the synch time to
        // OldDate.
        for (var i = 0; i < skippedLines.Count; i++)
        {
            if (!skippedLines.Contains(i))
            {
                isValid = false;
                break;
            }
        }

        if (!isValid)
        {
            BasicObjects.Instance.FoldersManager.SetFolderSynchTime(CurrentFolderName, OldDate);
        }

        var offset = FoldersGroupHeight;
        if (skippedLines.Count > 0)
        {
            skippedLines.Sort();
            // c is the number of visible song rows: the highest index plus 1, minus the hidden
            // ones. For example, FoldersGroupHeight 190, scoreHeight 100 and Spacing 10 with 5
            // songs, 2 hidden: c = 3 and height = 190 + 10 + 300 + 20 = 530.
            var c = skippedLines[skippedLines.Count - 1] + 1 -
                    skippedPositions.Count;
            if (c > 0)
            {
                if (offset > 0.0f)
                {
                    offset += Spacing;
                }

                offset += scoreHeight * c + Spacing * (c - 1);
            }
        }

        Scroll.content.sizeDelta = new Vector2(Scroll.content.sizeDelta.x, offset);
        NoScoresText.SetActive(count == 0 && addedFoldesrsCount == 0);

        //retrieving autoplay settings
        UpdateAutoPlayGraphics();
        UpdateAutoPlayStartGraphics();
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        // The saved scroll is restored after the content size is set, since a normalized position
        // depends on the content height.
        Scroll.verticalNormalizedPosition = PlayerPrefs.GetFloat($"LastScrollPositionForFolder{CurrentFolderName}", 1);
    }

    private int CreateFoldersInFolders(List<FolderNode> folderNodes)
    {
        // Folder rows are stacked from the top padding down. Each row's offsets are measured from
        // its anchors, and FoldersGroupHeight ends at the bottom of the last row.
        FoldersGroupHeight = Paddings.top;
        if (folderNodes.Count == 0)
        {
            return 0;
        }

        var ic = 0;
        for (var i = 0; i < folderNodes.Count; i++)
        {
            var node = folderNodes[i];
            var cabinetElement =
                Instantiate(CabinetFolderInFolderPrefab,
                    Scroll.content.transform);
            var rectTransform = cabinetElement.gameObject.GetComponent<RectTransform>();
            cabinetElement.Set(node);
            // Row i spans from -(folderHeight + Spacing)·i - top down by folderHeight. With top
            // 20, height 80 and spacing 10, row 1 spans -110 to -190, leaving FoldersGroupHeight
            // at 190.
            rectTransform.offsetMax = new Vector2(-Paddings.right, -(folderHeight + Spacing) * i - Paddings.top);
            rectTransform.offsetMin = new Vector2(Paddings.left, rectTransform.offsetMax.y - folderHeight);

            FoldersGroupHeight = -rectTransform.offsetMin.y;
            cabinetElement.UpdateSelectionMode();
            FoldersInside.Add(cabinetElement); // присоединить папки во View
            ic++;
        }

        return ic;
    }

    private void CreateCabinetItemInFolder(ShoppingItem si, int lineNum, List<int> skippedLines)
    {
        // Rows hidden by the search are not created at all.
        if (skippedLines.Contains(lineNum))
        {
            return;
        }

        // Counts hidden positions before lineNum; the early break relies on skippedLines being
        // sorted ascending. The visible slot is lineNum minus that count.
        var skipped = 0;
        for (var i = 0; i < skippedLines.Count; i++)
        {
            if (skippedLines[i] >= lineNum)
            {
                break;
            }

            skipped++;
        }

        var cabinetElement = Instantiate(CabinetItemInFolderPrefab);
        var rectTransform = cabinetElement.GetComponent<RectTransform>();
        rectTransform.SetParent(Scroll.content.transform);
        // The scale and position are reset after reparenting, before the offsets place the row.
        rectTransform.localScale = Vector3.one;
        rectTransform.localPosition = Vector3.zero;
        // Song rows start below the folder block, with an extra Spacing gap only when at least one
        // folder row exists (FoldersGroupHeight is above the top padding).
        var actualFoldersGroupHeight = -FoldersGroupHeight;
        if (FoldersGroupHeight > Paddings.top)
        {
            actualFoldersGroupHeight -= Spacing;
        }

        // For example, FoldersGroupHeight 190, Spacing 10, height 100, lineNum 4 with hidden
        // [1,3]: slot 2, top edge -200 - 110·2 = -420.
        rectTransform.offsetMax = new Vector2(-Paddings.right,
            actualFoldersGroupHeight - (scoreHeight + Spacing) * (lineNum - skipped));
        rectTransform.offsetMin = new Vector2(Paddings.left, rectTransform.offsetMax.y - scoreHeight);

        cabinetElement.Set(si, true);
        // IndexInFolder keeps the sorted index, not the visible slot; the drag code and
        // UpdateFolderIndexesAfterDrag rely on it.
        cabinetElement.IndexInFolder = lineNum;
        si.CabinetItemBeh = cabinetElement;
        si.UpdateTexture();
        cabinetElement.UpdateSelectionMode();
        cabinetElement.GetComponent<DraggableItemBehaviour>().Set(lineNum, this);

        ItemsInside.Add(cabinetElement);
        DraggableItems.Add(cabinetElement.GetComponent<DraggableItemBehaviour>());
    }

    public void OnShareFolderClick()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(ShareFolderPopUp, false);
        // int.Parse throws if the folder id string is not numeric, after the share popup has
        // already been opened.
        ShareFolderPopUp.SetFolderData(
            int.Parse(BasicObjects.Instance.FoldersManager.GetFolderIdString(CurrentFolderName)), CurrentFolderName);
    }

    public void OnAddToFolderClick()
    {
        NeedFolderCoverReload = true;
        BasicObjects.Instance.FoldersManager.AddToOpenedFolder(CurrentFolderName);
    }

    public void OnRenameEndEdit(string rawFolderName)
    {
        BasicObjects.Instance.FoldersManager.OnRenameConfirmedHandler(rawFolderName);
    }

    public void SelectFolderInAFrame(string name)
    {
        StartCoroutine(SelectFolderInAFrameCoroutine(name));
    }

    IEnumerator SelectFolderInAFrameCoroutine(string name)
    {
        // Waits one frame, then selects the first folder row whose name matches; nothing happens
        // if none matches.
        yield return null;
        for (var i = 0; i < FoldersInside.Count; i++)
        {
            if (FoldersInside[i].FolderName == name)
            {
                FoldersInside[i].OnSelectClick();
                break;
            }
        }
    }

    public void SelectItemInAFrame(int idToSelect)
    {
        StartCoroutine(SelectItemInAFrameCoroutine(idToSelect));
    }

    IEnumerator SelectItemInAFrameCoroutine(int idToSelect)
    {
        // Waits one frame, then selects the first row holding the given SongId; rows without an
        // item are skipped.
        yield return null;
        for (var i = 0; i < ItemsInside.Count; i++)
        {
            if (ItemsInside[i].Item != null && ItemsInside[i].Item.SongId == idToSelect)
            {
                ItemsInside[i].OnSelectClick();
                break;
            }
        }
    }

    public void UpdateSelectionMode()
    {
        foreach (var item in ItemsInside)
        {
            item.UpdateSelectionMode();
        }

        foreach (var item in FoldersInside)
        {
            item.UpdateSelectionMode();
        }
    }

    public void OnInfoClick()
    {
        NativeWrapper.ShowAlert(VOCABULARY.PlaylistModeTitle.Get(), VOCABULARY.PlaylistModeText.Get());
    }

    public void OnInfoStartClick()
    {
        NativeWrapper.ShowAlert(VOCABULARY.AutoPlayModeTitle.Get(), VOCABULARY.AutoPlayModeText.Get());
    }

    public void OpenSettingMenu()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(SettingsMenu, false);
    }

    public void OpenSortings()
    {
        Header.SetCollapsed(false);
        Header.HighlightSortOption(FoldersManagerBehaviour.GetFolderSorting(CurrentFolderName));
    }

    public void SetSorting(CABINET_SORTING sorting)
    {
        BasicObjects.Instance.FoldersManager.SetFolderSorting(CurrentFolderName, sorting);
        // RefillPopUp saves the scroll and rebuilds the rows in the newly stored order.
        RefillPopUp();
    }

    public void OnStartItemDrag(DraggableItemBehaviour selected)
    {
        // Auto-scroll is slower in phone mode.
        SpeedK = SETTINGS.PhoneMode ? 0.15f : 0.2f;
        // Moving the row to the last sibling draws it above its neighbours while it is dragged.
        selected.MyRect.SetAsLastSibling();
        ItemHeight = selected.MyRect.sizeDelta.y;
        Selected = selected;
        MousePosOnStart = Input.mousePosition;
        LocalPositionOnStart = selected.MyRect.localPosition;
        // The dragged row gets the Dragging state and every other row gets Under, with border and
        // scale effects.
        for (var i = 0; i < DraggableItems.Count; i++)
        {
            var state = DraggableItems[i] == Selected
                ? DraggableItemBehaviour.DragState.Dragging
                : DraggableItemBehaviour.DragState.Under;
            DraggableItems[i].SetState(state, BorderIncrease, ItemUpscale);
        }

        // Clamps the row inside the content, 2 × BorderIncrease away from the top and bottom
        // edges, with the row's pivot taken into account.
        Selected.MyRect.localPosition = new Vector3(
            Selected.MyRect.localPosition.x,
            Mathf.Clamp(Selected.MyRect.localPosition.y,
                -Scroll.content.sizeDelta.y + ItemHeight * Selected.MyRect.pivot.y + BorderIncrease * 2,
                -ItemHeight * (1f - Selected.MyRect.pivot.y) - BorderIncrease * 2),
            Selected.MyRect.localPosition.z);
    }

    public void OnStopDrag()
    {
        StartCoroutine(OnStopDragCoroutine());
    }

    IEnumerator OnStopDragCoroutine()
    {
        for (var i = 0; i < DraggableItems.Count; i++)
        {
            DraggableItems[i].SetState(DraggableItemBehaviour.DragState.Idle, 0, 1.015f);
        }

        // The target slot is derived from the final IndexInFolder, measured below
        // FoldersGroupHeight with the row's pivot taken into account.
        var newPos = new Vector3(
            Selected.MyRect.localPosition.x,
            -FoldersGroupHeight - ItemHeight * (1f - Selected.MyRect.pivot.y) -
            (ItemHeight + Spacing) * Selected.MyCabinetItem.IndexInFolder,
            Selected.MyRect.localPosition.z);

        // Selected is cleared before the wait, which stops LateUpdate from moving the row during
        // the 0.1 s tween.
        Selected.MyRect.DOLocalMove(newPos, 0.1f);
        Selected = null;
        yield return new WaitForSeconds(0.1f);
        yield return null;
        // After the tween plus one frame, the new order is saved, the cabinet refreshed, the list
        // rebuilt, and the order sent to the server.
        UpdateFolderIndexesAfterDrag();
        MyCabinetMenu.UpdateCabinetItems();
        RefillPopUp();
        NeedFolderCoverReload = true;
        BasicObjects.Instance.FoldersManager.SendFolderUpdateRequest(CurrentFolderName, "");
    }

    void UpdateFolderIndexesAfterDrag()
    {
        // Any manual reorder switches this folder to CUSTOM sorting, so the saved positions decide
        // the order on rebuild.
        BasicObjects.Instance.FoldersManager.SetFolderSorting(CurrentFolderName, CABINET_SORTING.CUSTOM);
        Header.HighlightSortOption(CABINET_SORTING.CUSTOM);
        var IDs = new List<int>();
        var newPositions = new List<int>();
        // Pairs each row's SongId with its IndexInFolder as changed by the drag.
        for (var i = 0; i < ItemsInside.Count; i++)
        {
            IDs.Add(ItemsInside[i].Item.SongId);
            newPositions.Add(ItemsInside[i].IndexInFolder);
        }

        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.UpdatePositionsInFolderAfterDrag(
            CurrentFolderName, IDs, newPositions);
    }

    public void UpdateFolderCover(string folderName)
    {
        UpdateFolderCovers(new[] {folderName});
    }

    public void UpdateFolderCovers(IEnumerable<string> folderNames)
    {
        // Only existing folder rows whose names are in the set are refreshed from the current
        // node; names with no node are logged.
        var set = new HashSet<string>(folderNames);
        foreach (var item in FoldersInside)
        {
            var folder = item.FolderName;
            if (set.Contains(item.FolderName))
            {
                var node = FoldersManagerBehaviour.GetFolderNode(folder);
                if (node != null)
                {
                    item.Set(node);
                }
                else
                {
                    Debug.LogError($"{folder} not found");
                }
            }
        }
    }

    void LateUpdate()
    {
        if (Selected != null)
        {
            // The pointer offset since drag start is scaled by the reference width over the screen
            // width to convert pixels to canvas units.
            var mouseWorldPos = (Input.mousePosition - MousePosOnStart);
            var scale = MainCanvasScaler.referenceResolution.x / Screen.width;
            var p = LocalPositionOnStart.y + mouseWorldPos.y * scale;
            // yLimitMax is the topmost centre position of a song row, just below the folder block,
            // including the extra gap when folders exist.
            var yLimitMax = -FoldersGroupHeight - ItemHeight * (1f - Selected.MyRect.pivot.y);
            if (FoldersGroupHeight > Paddings.top)
            {
                yLimitMax -= Spacing;
            }

            // Only the vertical position follows the pointer, clamped between the content bottom
            // and yLimitMax.
            Selected.MyRect.localPosition = new Vector3(Selected.MyRect.localPosition.x,
                Mathf.Clamp(p, -Scroll.content.sizeDelta.y + ItemHeight * Selected.MyRect.pivot.y,
                    yLimitMax), 0);

            // If the row rises more than one row height above its own slot, it swaps with the row
            // at IndexInFolder - 1. That row moves down, its index rises, and when its tween ends
            // it snaps to its exact slot; at most one swap happens per frame.
            if (p > yLimitMax - (ItemHeight + Spacing) * Selected.MyCabinetItem.IndexInFolder + ItemHeight &&
                Selected.MyCabinetItem.IndexInFolder > 0)
            {
                for (var i = 0; i < DraggableItems.Count; i++)
                {
                    if (DraggableItems[i].MyCabinetItem.IndexInFolder == Selected.MyCabinetItem.IndexInFolder - 1)
                    {
                        DraggableItems[i].MyCabinetItem.IndexInFolder++;
                        DraggableItems[i].MyRect
                            .DOLocalMove(
                                DraggableItems[i].MyRect.localPosition -
                                new Vector3(0, ItemHeight, 0),
                                0.1f).OnComplete(() =>
                            {
                                var v = DraggableItems[i].MyRect.localPosition;
                                v.y = yLimitMax -
                                      (ItemHeight + Spacing) * DraggableItems[i].MyCabinetItem.IndexInFolder;
                                DraggableItems[i].MyRect.localPosition = v;
                            });
                        break;
                    }
                }

                Selected.MyCabinetItem.IndexInFolder--;
            }
            else if (p < yLimitMax - (ItemHeight + Spacing) * Selected.MyCabinetItem.IndexInFolder - ItemHeight &&
                     Selected.MyCabinetItem.IndexInFolder < DraggableItems.Count - 1)
            {
                for (var i = 0; i < DraggableItems.Count; i++)
                {
                    if (DraggableItems[i].MyCabinetItem.IndexInFolder == Selected.MyCabinetItem.IndexInFolder + 1)
                    {
                        DraggableItems[i].MyCabinetItem.IndexInFolder--;
                        DraggableItems[i].MyRect
                            .DOLocalMove(
                                DraggableItems[i].MyRect.localPosition +
                                new Vector3(0, ItemHeight, 0),
                                0.1f).OnComplete(() =>
                            {
                                var v = DraggableItems[i].MyRect.localPosition;
                                v.y = yLimitMax -
                                      (ItemHeight + Spacing) * DraggableItems[i].MyCabinetItem.IndexInFolder;
                                DraggableItems[i].MyRect.localPosition = v;
                            });
                        break;
                    }
                }

                Selected.MyCabinetItem.IndexInFolder++;
            }

            // Auto-scroll runs only when the content is taller than the viewport.
            if (Scroll.content.sizeDelta.y >
                Scroll.GetComponent<RectTransform>().rect.height)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    Scroll.GetComponent<RectTransform>(),
                    Input.mousePosition,
                    MyCabinetCamera,
                    out var localPoint);
                var delta = 0f;
                // These comparisons treat the scroll rect's local origin as its centre. A pointer
                // within half a row of the top edge scrolls by up to half a row times SpeedK per
                // frame; with a row height of 100 and SpeedK 0.15 that is at most 7.5 units.
                if (localPoint.y > Scroll.GetComponent<RectTransform>().rect.height / 2 -
                    Selected.MyRect.sizeDelta.y / 2)
                {
                    delta = Mathf.Min(Selected.MyRect.sizeDelta.y / 2,
                        localPoint.y - (Scroll.GetComponent<RectTransform>().rect.height / 2 -
                                        Selected.MyRect.sizeDelta.y / 2));
                    delta *= SpeedK;
                    Debug.Log("Scroll up");
                }
                else if (localPoint.y < -Scroll.GetComponent<RectTransform>().rect.height / 2 +
                         Selected.MyRect.sizeDelta.y / 2)
                {
                    delta = Math.Max(-Selected.MyRect.sizeDelta.y / 2, localPoint.y -
                                                                       (-Scroll.GetComponent<RectTransform>().rect
                                                                           .height / 2 +
                                                                        Selected.MyRect.sizeDelta.y / 2));
                    delta *= SpeedK;
                    Debug.Log("Scroll down");
                }
                else
                {
                    delta = 0;
                }

                if (delta != 0)
                {
                    // Delta is limited so the content's local y stays between 0 and content height
                    // minus viewport height.
                    var targetNewPos = Scroll.content.localPosition.y - delta;
                    if (targetNewPos < 0)
                    {
                        delta = Scroll.content.localPosition.y;
                    }
                    else if (targetNewPos >
                             Scroll.content.sizeDelta.y -
                             Scroll.GetComponent<RectTransform>().rect.height)
                    {
                        delta = Scroll.content.localPosition.y - (Scroll.content.sizeDelta.y -
                                                                  Scroll.GetComponent<RectTransform>().rect.height);
                    }

                    // The content and the dragged row move by equal and opposite amounts, and
                    // LocalPositionOnStart shifts too, so the row stays under the pointer next
                    // frame.
                    Scroll.content.localPosition -= new Vector3(0, delta, 0);
                    Selected.MyRect.localPosition += new Vector3(0, delta, 0);
                    LocalPositionOnStart += new Vector3(0, delta, 0);
                }
            }
        }
    }
}
