/*
 * Shows what has been shared with one connection (a teacher, student or friend) and lets the user
 * rename that connection or remove shared items. SetData fills the header, sizes it, and starts
 * FetchSharedDataCoroutine. That coroutine posts a request, parses the positional JSON reply into
 * the three Shared* data lists, and has CreateSharedLines rebuild the scroll content from them.
 * The delete and rename coroutines change those same lists or the Name field, then rebuild the
 * lines or refresh the header. Every network coroutine shows MyPreloader at its start and fades it
 * out when it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Line prefabs built here receive this panel through their Set call, so they can call back into
/// the Delete* methods and GetSharedElementDateString.
/// </summary>
public class ConnectionDetailsPanelBehaviour : PanelBase
{
    public MyConnectionsPanelBehaviour MyConnectionsPanel;
    public RectTransform Header;
    public Text NameText, EmailText;
    public bool IsInEditMode = false;
    public RawImage EditNameButton;
    public SearchInputFieldBehaviour EditNameIF;
    public Text EditNameIFPlaceholder;
    public Texture2D EditButtonEditIcon, EditButtonCloseIcon;
    public LayoutBuilderBehaviour MyLayoutBuilder;
    public RectTransform MyContent;
    public ScrollRect MyScroll;
    /// <summary>
    /// Header heights in canvas units; the shorter one is used whenever the email label ends up
    /// empty.
    /// </summary>
    private float HeaderFullHeight = 515f;
    private float HeaderNoEmailHeight = 420f;
    public PreloaderWithDelayBehaviour MyPreloader;
    public SharedRecordingLineBehaviour SharedRecordingLinePrefab;
    public SharedAnnotationSheetLineBehaviour SharedAnnotationSheetLinePrefab;
    public SharedFolderLineBehaviour SharedFolderLinePrefab;

    private readonly DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);

    public string Name = "", Email = "";
    public ManagedUserType PopUpType = ManagedUserType.Student;

    public List<SharedRecordingData> SharedRecordings = new List<SharedRecordingData>();
    public List<SharedAnnotationSheetData> SharedAnnotationSheets = new List<SharedAnnotationSheetData>();
    public List<SharedFolderData> SharedFolders = new List<SharedFolderData>();

    /// <summary>
    /// Instantiated line objects, added to whenever CreateSharedLines builds a line.
    /// </summary>
    public List<SharedRecordingLineBehaviour> SharedRecordingLines = new List<SharedRecordingLineBehaviour>();
    public List<SharedAnnotationSheetLineBehaviour> SharedAnnotationSheetLines = new List<SharedAnnotationSheetLineBehaviour>();
    public List<SharedFolderLineBehaviour> SharedFolderLines = new List<SharedFolderLineBehaviour>();

    public override void OnOpened()
    {
        base.OnOpened();
    }

    public override void OnClosed()
    {
        base.OnClosed();
        // Stops any preview playback that a shared-recording line may have started, so audio does
        // not continue after the panel closes.
        PreviewPlayerBehaviour.Stop();
    }

    /// <summary>
    /// Entry point before showing the panel. It always leaves edit mode, resizes the header, and
    /// refetches everything shared with this connection.
    /// </summary>
    public void SetData(string name, string email, ManagedUserType popUpType)
    {
        Name = name;
        Email = email;
        this.PopUpType = popUpType;
        IsInEditMode = false;

        NameText.text = Name;
        EmailText.text = Email;
        MyLayoutBuilder.Paddings.bottom = SETTINGS.PhoneMode ? MyConnectionsPanelBehaviour.LayoutBuilderPhoneBottomPadding : MyConnectionsPanelBehaviour.LayoutBuilderTabletBottomPadding;

        // Teachers are shown by a single label: the name, or the email when the name is empty. The
        // email label is blanked, which also selects the short header below.
        if (PopUpType == ManagedUserType.Teacher)
        {
            EmailText.text = "";
            NameText.text = string.IsNullOrEmpty(Name) ? Email : Name;
        }

        //CHANGE HEADER RECT
        float headerHeight = string.IsNullOrEmpty(EmailText.text) ? HeaderNoEmailHeight : HeaderFullHeight;
        Header.offsetMin = new Vector2(Header.offsetMin.x, -headerHeight);
        TransformUtils.GetRectTransform(MyScroll).offsetMax = new Vector2(TransformUtils.GetRectTransform(MyScroll).offsetMax.x, -headerHeight);

        // Renaming is offered only for students and friends, which matches RenameStudentCoroutine
        // choosing between only those two actions.
        EditNameButton.gameObject.SetActive(PopUpType != ManagedUserType.Teacher);
        UpdateEditModeVisuals();

        StartCoroutine(FetchSharedDataCoroutine());
    }

    IEnumerator FetchSharedDataCoroutine()
    {
        MyPreloader.StartWithDelay(PreloaderDelayType.NoDelay);

        // Set only after lines are built; it decides whether the preloader is faded at the end.
        bool wasSuccessfull = false;
        // Fresh lists so results from a previously shown connection never mix with this one.
        SharedRecordings = new List<SharedRecordingData>();
        SharedAnnotationSheets = new List<SharedAnnotationSheetData>();
        SharedFolders = new List<SharedFolderData>();
        MelvotraWWWForm form = new MelvotraWWWForm();
        string action = "";

        // The action name and the field carrying the connection's email both depend on the
        // connection type. Any other type leaves the action empty.
        if (PopUpType == ManagedUserType.Teacher)
        {
            action = "iGetTeacherSharedData";
            form.AddField("teacherEmail", Email);
        }
        else if (PopUpType == ManagedUserType.Student)
        {
            action = "iGetStudentSharedData";
            form.AddField("studentEmail", Email);
        }
        else if (PopUpType == ManagedUserType.Friend)
        {
            action = "iGetFriendSharedData";
            form.AddField("friendEmail", Email);
        }

        form.AddField("action", action);
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("includeAnnotationSheetsSharedByMe", 1);

        if (debug.IsVerbose)
        {
            Debug.Log(form.Serialize());
        }

        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15, action);
        // Wait for the request, with a timeout argument of 15.
        yield return tr.coroutine;

        // On failure the user is alerted and the panel closes instead of showing a partial list.
        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
            OnCloseClik();
            yield break;
        }

        Debug.Log("iGetTeacher/Student/FriendSharedData: " + tr.Response);
        JSONObject resultJson = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response), -2);
        // The reply is a positional array: index 1 holds recording rows, 2 annotation sheet rows
        // and 3 folder rows.
        JSONObject recordingsJson = resultJson.list[1];
        JSONObject animationSheetJson = resultJson.list[2];

        // Recording row: 0 id, 1 name, 2 note, 3 date, 4 state, 5 link, 6 server id, 7 song id, 8
        // sheet id. A row is skipped if any of the four numeric fields fails to parse. The
        // connection's email is stored as the sender.
        foreach (JSONObject item in recordingsJson.list)
        {
            if (int.TryParse(item.list[0].str, out int recordingId)
                && int.TryParse(item.list[6].str, out int serverId)
                && int.TryParse(item.list[7].str, out int songId)
                && int.TryParse(item.list[8].str, out int sheetId))
            {
                SharedRecordings.Add(new SharedRecordingData(
                    recordingId, item.list[1].str, //  Id, Name
                    item.list[2].str, item.list[3].str, //  Note, Date
                    item.list[4].str, item.list[5].str, //  State, Link
                    Email, serverId, songId, sheetId)); //  Sender, ServerId, SongId, SheetId
            }
        }

        // Each sheet row is positional: 0 id, 1 name, 2 date, 3 song id, 4 composer, 5 song name,
        // 6 instrument id, 7 score id, 8 sharing status. The status is numeric and rounded; the
        // other fields are strings.
        foreach (JSONObject item in animationSheetJson.list)
        {
            // A sheet is also dropped when its instrument id is not one the instrument converter
            // accepts.
            if (int.TryParse(item.list[0].str, out int id) &&
                int.TryParse(item.list[3].str, out int songId) &&
                int.TryParse(item.list[6].str, out int instrumentId) &&
                int.TryParse(item.list[7].str, out int scoreId) &&
                InstrumentDataConverter.IsValidInstrumentId(instrumentId))
            {
                SharedAnnotationSheets.Add(new SharedAnnotationSheetData(
                    id, item.list[1].str, item.list[2].str, //  Id, Name, Date
                    songId, scoreId, item.list[4].str, item.list[5].str,   //  SongId, ScoreId, ComposerName, SongName
                    instrumentId, Mathf.RoundToInt(item.list[8].n)));  //  InstrumentId, SharingStatus
            }
        }

        // Folder row: 0 id, 1 name, 2 note, 3 serialised sheet ids. Rows with a non-numeric id are
        // skipped.
        foreach (JSONObject item in resultJson.list[3].list)
        {
            int    folderId = 0;
            string name   = item.list[1].str;
            string note   = item.list[2].str;
            // We can't determine the separate parts/instruments in the structure required for this, so we leave it blank.
            // We provide the annotation sheet list instead.
            string parts              = "";
            string notes              = "";
            string serialisedSheetIds = item.list[3].str;

            if(int.TryParse(item.list[0].str, out folderId))
            {
                SharedFolders.Add(new SharedFolderData(
                    folderId,
                    name,
                    note,
                    parts,
                    notes,
                    serialisedSheetIds
                    ));
            }
        }

        // Returns false when all three lists are empty. In that case CreateSharedLines has already
        // closed this panel and handed over to the empty-connection view.
        wasSuccessfull = CreateSharedLines();
        // Records the time of this load, even when nothing was shared.
        SaveLoadDate();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SharedDataFetched, new Dictionary<string, string>() {
            {"Email", PlayerPrefs.GetString("UserEmail") },
            {"Account Type", PopUpType.ToString() },
            {"Action", action },
            {"Recordings Count", SharedRecordings.Count.ToString() },
            {"Annotations Count", SharedAnnotationSheets.Count.ToString() },
        });

        tr.Dispose();

        // In the empty case the panel was already closed, so the preloader is left alone.
        if (wasSuccessfull) MyPreloader.FadeOutAndDisable();
    }

    void SaveLoadDate()
    {
        PlayerPrefs.SetString("LastShareLoadWith" + Email.ToLower().Replace("@", "_"), DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rebuilds the scroll content from the three data lists: recordings first, then sheets, then
    /// folders. The delete coroutines call it again after changing a list.
    /// </summary>
    bool CreateSharedLines()
    {
        // Clear the old children and layout entries first, so a rebuild never duplicates lines.
        TransformUtils.DestroyChildren(MyContent, false);
        MyLayoutBuilder.Clear(false);

        // Nothing left to show: close and let the connections panel show this user as an empty
        // line instead.
        if (SharedRecordings.Count == 0 && SharedAnnotationSheets.Count == 0 && SharedFolders.Count == 0)
        {
            OnCloseClik();
            MyConnectionsPanel.OnEmptyUserLineOpened(Name, Email);
            return false;
        }

        for (int i = 0; i < SharedRecordings.Count; i++)
        {
            var tLine = Instantiate(SharedRecordingLinePrefab, MyContent);
            tLine.Set(SharedRecordings[i], this);

            SharedRecordingLines.Add(tLine);
            MyLayoutBuilder.Add(TransformUtils.GetRectTransform(tLine), true);
        }

        for (int i = 0; i < SharedAnnotationSheets.Count; i++)
        {
            var tLine = Instantiate(SharedAnnotationSheetLinePrefab, MyContent);
            tLine.Set(SharedAnnotationSheets[i], this);

            SharedAnnotationSheetLines.Add(tLine);
            MyLayoutBuilder.Add(TransformUtils.GetRectTransform(tLine), true);
        }

        for (int i = 0; i < SharedFolders.Count; i++)
        {
            var tLine = Instantiate(SharedFolderLinePrefab, MyContent);
            tLine.Set(SharedFolders[i], this);

            SharedFolderLines.Add(tLine);
            MyLayoutBuilder.Add(TransformUtils.GetRectTransform(tLine), true);
        }

        // Lay out the added items before reading the content height.
        MyLayoutBuilder.UpdateAddedItems();
        // Scrolling is enabled only when the content is taller than the visible viewport.
        MyScroll.vertical = MyContent.rect.height > TransformUtils.GetRectTransform(MyScroll).rect.height;
        return true;
    }

    /// <summary>
    /// Toggles between showing the labels and showing the rename field. Focus is given only when
    /// entering edit mode.
    /// </summary>
    public void OnEditModeClick()
    {
        IsInEditMode = !IsInEditMode;
        UpdateEditModeVisuals();
        if (IsInEditMode) EditNameIF.SetFocus();
    }

    /// <summary>
    /// Called when editing of the rename field ends. Blank or whitespace-only input is discarded
    /// and edit mode stays on.
    /// </summary>
    public void OnRenameIFEndEdit()
    {
        if (EditNameIF.Input.text.Trim() == "")
        {
            EditNameIF.SetTextWithoutNotify("");
            return;
        }

        string newName = EditNameIF.Input.text;
        // The placeholder shows the new name right away while the request runs. The field itself
        // is emptied.
        EditNameIFPlaceholder.text = newName;
        EditNameIF.SetTextWithoutNotify("");

        StartCoroutine(RenameStudentCoroutine(newName));
    }

    /// <summary>
    /// Sends the rename for a student or, for any other type, a friend. Name and its label change
    /// only if the request succeeds.
    /// </summary>
    IEnumerator RenameStudentCoroutine(string newName)
    {
        MyPreloader.StartWithDelay(PreloaderDelayType.NoDelay);

        string action = PopUpType == ManagedUserType.Student ? "iRenameStudent" : "iRenameFriend";
        MelvotraWWWForm form = new MelvotraWWWForm(action);
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());

        if (PopUpType == ManagedUserType.Student)
        {
            form.AddField("studentEmail", Email);
            form.AddField("studentName", newName);
        }
        else
        {
            form.AddField("friendEmail", Email);
            form.AddField("friendName", newName);
        }

        if (debug.IsVerbose)
        {
            Debug.Log(form.Serialize());
        }

        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15, action);
        yield return tr.coroutine;

        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
        }
        else
        {
            Name = newName;
            NameText.text = Name;
        }

        tr.Dispose();

        // Toggles edit mode back off, which also resets the placeholder to the current Name.
        OnEditModeClick();

        // Told about the rename even when it failed; in that case it receives the unchanged name.
        MyConnectionsPanel.OnConnectionRenamed(Email, Name);

        MyPreloader.FadeOutAndDisable();
    }

    void UpdateEditModeVisuals()
    {
        EditNameButton.texture = IsInEditMode ? EditButtonCloseIcon : EditButtonEditIcon;
        EmailText.gameObject.SetActive(!IsInEditMode);
        NameText.gameObject.SetActive(!IsInEditMode);
        EditNameIF.gameObject.SetActive(IsInEditMode);
        // The placeholder always mirrors the confirmed name whenever visuals are refreshed.
        EditNameIFPlaceholder.text = Name;
    }

    public void OnCloseClik()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    /// <summary>
    /// Starts a delete request only if a recording with this id is in the list; otherwise nothing
    /// happens.
    /// </summary>
    public void DeleteSharedRecording(int recId)
    {
        for (int i = 0; i < SharedRecordings.Count; i++)
            if (SharedRecordings[i].RecordingId == recId)
            {
                StartCoroutine(DeleteSharedRecordingCoroutine(recId));
                return;
            }
    }

    IEnumerator DeleteSharedRecordingCoroutine(int recId)
    {
        MyPreloader.StartWithDelay(PreloaderDelayType.NoDelay);
        // The sender role comes from the current user's own account type. Anything other than a
        // verified teacher or a student is sent as "friend".
        string tSender = "friend";

        if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
            tSender = "teacher";

        else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
            tSender = "student";

        MelvotraWWWForm form = new MelvotraWWWForm("iDeleteSharedRecording");
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("recordingId", recId.ToString());
        form.AddField("sender", tSender);

        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15, "iDeleteSharedRecording");
        yield return tr.coroutine;

        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            MyPreloader.FadeOutAndDisable();
            Debug.Log("iDeleteSharedRecording error: " + tr.Error);
        }
        else
        {
            // The local entry is removed and the lines are rebuilt only after the server accepts
            // the delete.
            int index = 0;
            for (int i = 0; i < SharedRecordings.Count; i++)
                if (SharedRecordings[i].RecordingId == recId)
                {
                    index = i;
                    break;
                }

            SharedRecordings.RemoveAt(index);
            MyPreloader.FadeOutAndDisable();
            CreateSharedLines();
        }
        tr.Dispose();
    }

    /// <summary>
    /// Looks the sheet up by sheet id only. The song id is passed on so the matching local studio
    /// data can be cleaned up.
    /// </summary>
    public void DeleteSharedAnnotationSheet(int sheetId, int songId)
    {
        for (int i = 0; i < SharedAnnotationSheets.Count; i++)
            if (SharedAnnotationSheets[i].SheetId == sheetId)
            {
                StartCoroutine(DeleteSharedAnnotationSheetCoroutine(sheetId, songId));
                return;
            }
    }

    IEnumerator DeleteSharedAnnotationSheetCoroutine(int sheetId, int songId)
    {
        MyPreloader.StartWithDelay(PreloaderDelayType.NoDelay);

        string tSender = "friend";
        if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
            tSender = "teacher";
        else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
            tSender = "student";

        MelvotraWWWForm form = new MelvotraWWWForm("iDeleteSharedAnnotationSheet");
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("sheetId", sheetId.ToString());
        form.AddField("sender", tSender);

        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15, "iDeleteSharedAnnotationSheet");
        yield return tr.coroutine;

        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            MyPreloader.FadeOutAndDisable();
            Debug.Log("iDeleteSharedAnnotationSheet error: " + tr.Error);
        }
        else
        {
            Debug.Log("iDeleteSharedAnnotationSheet: " + tr.Response);

            int index = 0;
            for (int i = 0; i < SharedAnnotationSheets.Count; i++)
                if (SharedAnnotationSheets[i].SheetId == sheetId)
                {
                    index = i;
                    break;
                }

            SharedAnnotationSheets.RemoveAt(index);
            MyPreloader.FadeOutAndDisable();
            CreateSharedLines();

            // Also removes the sheet from the locally saved studio data of that song, matching on
            // its server id. The loops stop after the first match, and the file is saved only when
            // a match was found.
            XMLStudioData studioData = ProductDownloaderBehaviour.LoadLocalStudioDataById(songId);
            if (studioData != null)
            {
                bool found = false;
                for(int i = 0 ; !found && i < studioData.Scores.Count ; i++)
                {
                    for (int j = 0 ; !found && j < studioData.Scores[i].AnnotationSheets.Count ; j++)
                    {
                        if(studioData.Scores[i].AnnotationSheets[j].ServerId == sheetId)
                        {
                            Debug.Log("Found the sheet stored");
                            studioData.Scores[i].AnnotationSheets.RemoveAt(j);
                            ProductDownloaderBehaviour.SaveXmlStudioDataFromSongWithId(studioData, songId);
                        }
                    }
                }
            }
        }
        tr.Dispose();
    }

    /// <summary>
    /// Removing a shared folder deletes the same-named folder from the local cabinet and drops it
    /// from this list. No server request is made here.
    /// </summary>
    public void DeleteSharedFolder(int folderId, string folderName)
    {
        StartCoroutine(DeleteSharedFolderCoroutine(folderId, folderName));
    }

    IEnumerator DeleteSharedFolderCoroutine(int folderId, string folderName)
    {
        MyPreloader.StartWithDelay(PreloaderDelayType.NoDelay);

        if(BasicObjects.Instance.FoldersManager.CheckIfThisFolderIsInCabinet(folderName))
        {
            // Wait for the cabinet deletion to finish before reloading the scores view that lists
            // it.
            yield return StartCoroutine(BasicObjects.Instance.FoldersManager.DeleteFolderCoroutine(folderName));
            BasicObjects.Instance.ScreenManager.Scores.Reload();
        }

        int removedFolderIndex = 0;
        for (int i = 0; i < SharedFolders.Count; i++)
            if (SharedFolders[i].FolderId == folderId)
            {
                removedFolderIndex = i;
                break;
            }
        Debug.Log("removedFolderIndex = " + removedFolderIndex.ToString());

        SharedFolders.RemoveAt(removedFolderIndex);
        MyPreloader.FadeOutAndDisable();
        CreateSharedLines();
    }

    /// <summary>
    /// Converts a UTC timestamp to local time and formats the date and the time separately with the
    /// current web language culture, joined as "date, time".
    /// </summary>
    public string GetSharedElementDateString(DateTime utcDate)
    {
        CultureInfo ci = new CultureInfo(VOCABULARY.GetCurrentWebLangCode());
        DateTime localDate = TimeZone.CurrentTimeZone.ToLocalTime(utcDate);
        return localDate.ToString(SETTINGS.SHARED_CONNECTION_LINES_DATE_Format, ci) + ", " + localDate.ToString(SETTINGS.SHARED_CONNECTION_LINES_TIME_Format, ci);
    }
}
