/*
 * Synchronizes a score's annotation sheets with the server from a persistent singleton that runs
 * Unity coroutines. ScoreOpenSynch first replays work queued in PlayerPrefs while offline
 * (deletions, then never-uploaded sheets, then modified sheets). It then fetches the server's
 * sheet list, re-downloads changed or unknown sheets and merges them into
 * StudioDataHolderBehaviour's current score. Edits are sent through UploadSheetChangesCoroutine,
 * which falls back to the offline queue on failure. NeedPreloader is raised while this runs, and
 * UpdateAnnotationSheetPopupAndSelectLast rebuilds the sheet popup once data changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.Utils;
using UnityEngine;
using UnityEngine.Networking;

public class AnnotationSynchronizerBehaviour : PersistentSingletonPrefab<AnnotationSynchronizerBehaviour>
{
    /// <summary>
    /// Set to true while a sync coroutine is running; ScoreOpenSynchCoroutine sets it back to false
    /// before each of its exits.
    /// </summary>
    public bool NeedPreloader = false;

    /// <summary>
    /// Cached lookup result, filled lazily by AnnotationsManager() the first time it is needed.
    /// </summary>
    private AnnotationsManagerBehaviour annotationsManager = null;
    /// <summary>
    /// Returns the cached manager, searching the scene with FindObjectOfType only while the cache
    /// is null, so a destroyed manager is looked up again.
    /// </summary>
    public AnnotationsManagerBehaviour AnnotationsManager()
    {
        if (annotationsManager == null)
        {
            annotationsManager = FindObjectOfType<AnnotationsManagerBehaviour>();
        }
        return annotationsManager;
    }

    /// <summary>
    /// Starts the full open-time sync only when the network manager reports internet; offline it
    /// does nothing, and the queued offline work waits for a later call.
    /// </summary>
    public void ScoreOpenSynch(int scoreId)
    {
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            StartCoroutine(ScoreOpenSynchCoroutine(scoreId));
        }
    }

    /// <summary>
    /// Linear scan of the current score's sheets comparing Name.Get() exactly, so the comparison is
    /// case-sensitive and depends on the current language.
    /// </summary>
    private bool AnnotationNameExists(string name)
    {
        for (int i = 0; i < PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets.Count; i++)
        {
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets[i].Name.Get() == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs in fixed phases, each timed for analytics, and checks connectivity between phases so a
    /// lost connection stops the run without clearing the queues not yet processed.
    /// </summary>
    IEnumerator ScoreOpenSynchCoroutine(int scoreId)
    {
        NeedPreloader = true;
        MelvotraRequest tr;
        JSONObject quickSheets;

        float requestStartTime = Time.time;
        // The four phase durations and d are reported together in the
        // AnnotationSynchronizationTiming event near the end.
        float offlineDeletedTime = 0;
        float offlineCreatedTime = 0;
        float offlineModifiedTime = 0;
        float gettingChangesTime = 0;
        float d = 0;

        if (PlayerPrefs.GetString("OfflineDeletedScoreIds", "") != "")
        {
            // The two queues are parallel lists: the shared flag at index i belongs to the id at
            // index i of the raw id array.
            string[] sheetsToDeleteArray = PlayerPrefs.GetString("OfflineDeletedScoreIds", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
            string[] isSharedArray = PlayerPrefs.GetString("OfflineDeletedScoreIsShared", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
            List<string> sheetsToDeleteList = new List<string>();
            List<bool> sheetsToDeleteIsSharedList = new List<bool>();
            // Removes duplicate ids, keeping the first occurrence and its flag; for example ids
            // "7|7|9" with flags "1|0|0" become 7 (shared) and 9 (personal). A missing flag counts
            // as personal.
            for (int i = 0; i < sheetsToDeleteArray.Length; i++)
            {
                if (!sheetsToDeleteList.Contains(sheetsToDeleteArray[i]) && sheetsToDeleteArray[i] != "")
                {
                    sheetsToDeleteList.Add(sheetsToDeleteArray[i]);
                    sheetsToDeleteIsSharedList.Add(i < isSharedArray.Length && isSharedArray[i] == "1");
                }
            }
            for (int i = 0; i < sheetsToDeleteList.Count; i++)
            {
                // int.Parse throws on a non-numeric entry, which would end the coroutine with
                // NeedPreloader still true.
                int sheetToDelete = int.Parse(sheetsToDeleteList[i]);
                if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
                {
                    NeedPreloader = false;
                    yield break;
                }
                // Yielding the IEnumerator directly makes Unity run the deletion to completion
                // before the next one starts, so deletions go out one at a time.
                yield return DeleteSheetSynchCoroutine(sheetToDelete, sheetsToDeleteIsSharedList[i]);
            }
            // Both queues are cleared only after every queued deletion has been attempted; a
            // failed delete request is not re-queued.
            PlayerPrefs.SetString("OfflineDeletedScoreIds", "");
            PlayerPrefs.SetString("OfflineDeletedScoreIsShared", "");
            PlayerPrefs.Save();
        }

        // Each phase stores its duration and restarts the clock, so every value covers only its
        // own phase.
        offlineDeletedTime = Time.time - requestStartTime; requestStartTime = Time.time;

        if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            NeedPreloader = false;
            yield break;
        }

        for (int i = 0; i < PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets.Count; i++)
        {
            AnnotationSheet ans = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets[i];
            // A sheet with no name in any of the six languages is treated as new: it is reset so
            // the upload check below sends it as a fresh sheet.
            if (
                string.IsNullOrEmpty(ans.Name.English) == true &&
                string.IsNullOrEmpty(ans.Name.French) == true &&
                string.IsNullOrEmpty(ans.Name.German) == true &&
                string.IsNullOrEmpty(ans.Name.Japanese) == true &&
                string.IsNullOrEmpty(ans.Name.Chinese) == true &&
                string.IsNullOrEmpty(ans.Name.Spanish))
            {
                ans.ServerId = 0;
                ans.IsOfficial = false;
                ans.LastEditDate = "";
                // Japanese and Chinese users get the English word as the base title.
                string hardTitle = VOCABULARY.Scores.Get();

                if (VOCABULARY.GetCurrentLangCode() == LANGUAGE_CODE.Ja || VOCABULARY.GetCurrentLangCode() == LANGUAGE_CODE.Zh)
                {
                    hardTitle = VOCABULARY.Scores.English;
                }
                // Picks the first free numbered title; with "Scores" and "Scores 1" taken, the
                // loop tries "Scores 1", then "Scores 2", and uses "Scores 2".
                if (AnnotationNameExists(hardTitle))
                {
                    bool foundEmptyName = false;
                    int nameExtender = 1;
                    while (!foundEmptyName)
                    {
                        if (AnnotationNameExists(hardTitle + " " + nameExtender))
                        {
                            nameExtender++;
                        }
                        else
                        {
                            hardTitle = hardTitle + " " + nameExtender;
                            foundEmptyName = true;
                        }
                    }
                }
                ans.Name = new VocabularyTerm(hardTitle);
            }
            // Sheets without a server id that are not official have never reached the server,
            // including those saved offline by SaveOfflineModifiedSheet, and are uploaded here; a
            // successful upload assigns their ServerId.
            if (ans.ServerId <= 0 && ans.IsOfficial == false)
            {
                yield return StartCoroutine(UploadSheetChangesCoroutine(scoreId, ans));
                // UploadSheetChangesCoroutine clears NeedPreloader when it finishes, so it is
                // raised again because this sync is still running.
                NeedPreloader = true;
                yield return null;
            }
        }

        offlineCreatedTime = Time.time - requestStartTime; requestStartTime = Time.time;

        if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            NeedPreloader = false;
            yield break;
        }

        if (PlayerPrefs.GetString("OfflineModifiedScoreIds", "") != "")
        {
            string[] sheetsToUploadArray = PlayerPrefs.GetString("OfflineModifiedScoreIds", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);
            // Counts the raw queue entries before uploading, duplicates included, so the
            // comparison below can detect entries appended during this phase.
            int numberToDelete = sheetsToUploadArray.Length;
            List<string> sheetsToUploadList = new List<string>();
            for (int i = 0; i < sheetsToUploadArray.Length; i++)
            {
                if (sheetsToUploadArray[i] != "" && !sheetsToUploadList.Contains(sheetsToUploadArray[i]))
                {
                    sheetsToUploadList.Add(sheetsToUploadArray[i]);
                }
            }
            foreach (string sheetToUploadStr in sheetsToUploadList)
            {
                int sheetToUpload = int.Parse(sheetToUploadStr);
                if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
                {
                    NeedPreloader = false;
                    yield break;
                }

                // Queued ids are matched to local sheets by ServerId; an id with no local sheet is
                // skipped without any request.
                for (int j = 0; j < PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets.Count; j++)
                {
                    AnnotationSheet ans = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets[j];
                    if (ans.ServerId == sheetToUpload)
                    {
                        yield return StartCoroutine(UploadSheetChangesCoroutine(scoreId, ans));
                        NeedPreloader = true;
                        yield return null;
                    }
                }
            }
            // A failed upload calls SaveOfflineModifiedSheet, which appends to this queue, so a
            // changed entry count keeps the whole queue for the next sync; duplicates are removed
            // again on replay.
            if (numberToDelete == PlayerPrefs.GetString("OfflineModifiedScoreIds", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).Length)
            {
                PlayerPrefs.SetString("OfflineModifiedScoreIds", "");
                PlayerPrefs.Save();
            }
        }

        offlineModifiedTime = Time.time - requestStartTime; requestStartTime = Time.time;

        if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            NeedPreloader = false;
            yield break;
        }

        bool thereAreChanges = false;
        // Requests the server's list of sheets for this score, including sheets shared with and by
        // the user, to compare against the local copies.
        WWWForm form = new WWWForm();
        form.AddField("action", "iGetQuickAnnotationSheets");
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("scoreId", scoreId);
        form.AddField("includeShared", 1);
        form.AddField("includeSharedByMe", 1);
        if (!string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.DefaultPitch))
        {
            form.AddField("setId", scoreId);
        }
        // Only a timeout against this five-second limit is reported to analytics; other errors are
        // just logged. Either way the sync ends here.
        float iGetQuickAnnotationSheetsTimeLimit = 5; //sec
        tr = new MelvotraRequest(this, form, "", iGetQuickAnnotationSheetsTimeLimit, "iGetQuickAnnotationSheets");
        yield return tr.coroutine;
        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            if (!tr.IsTimeout)
            {
                Debug.Log("AnnotationSynchronizerBehaviour: iGetQuickAnnotationSheets error: " + tr.Error);
            }
            else
            {
                //MIXPANEL
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AnnotationSynchronizationFailed, new Dictionary<string, string>()
                    {
                       { "iGetQuickAnnotationSheets limit", iGetQuickAnnotationSheetsTimeLimit.ToString(CultureInfo.InvariantCulture) + " sec" }
                    });
            }
            NeedPreloader = false;
            yield break;
        }
        else
        {
            gettingChangesTime = Time.time - requestStartTime; requestStartTime = Time.time;

            JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
            // Each entry of quickSheets holds the sheet id as a string at index 0 and the server's
            // last sync date at index 1.
            quickSheets = json.list[1];

            // These track the latest new and modified shared sheets for the alert; a second sheet
            // of the same kind sets showGroupUpdateMessage instead of naming one sheet.
            string newASSharedEmail = "";
            string newASSharedName = "";
            string modASSharedEmail = "";
            string modASSharedName = "";
            bool showGroupUpdateMessage = false;
            //REDOWNLOAD MODIFIED SHARED SHEETS:
            for (int i = 0; i < quickSheets.Count; i++)
            {
                int sheetToUpload = int.Parse(quickSheets[i].list[0].str);
                string lastSynchDate = quickSheets[i].list[1].str;
                bool foundLocalMatch = false;
                foreach (AnnotationSheet annotationSheet in PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets)
                {
                    if (annotationSheet.ServerId == sheetToUpload)
                    {
                        foundLocalMatch = true;
                        // A sheet is fetched again whenever the dates differ as strings, in either
                        // direction, unless it still waits in the offline upload queue.
                        if (annotationSheet.LastEditDate != lastSynchDate && !PlayerPrefs.GetString("OfflineModifiedScoreIds", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).Contains(sheetToUpload.ToString(CultureInfo.InvariantCulture)))
                        {
                            Debug.Log("AnnotationSynchronizerBehaviour: Updating sheet " + sheetToUpload);
                            thereAreChanges = true;
                            //redownload and replace this sheet
                            WWWForm form1 = new WWWForm();
                            form1.AddField("action", "iGetAnnotationSheet");
                            form1.AddField("sheetId", sheetToUpload);
                            form1.AddField("includeShared", 1);
                            form1.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
                            float iGetAnnotationSheetTimeLimit = 10; //sec
                            MelvotraRequest tr1 = new MelvotraRequest(this, form1, "", iGetAnnotationSheetTimeLimit, "iGetAnnotationSheet");
                            yield return tr1.coroutine;
                            // A failed re-download only stops the sync when the connection is
                            // gone; otherwise this sheet keeps its old content and the loop moves
                            // on.
                            if (ProductDownloaderBehaviour.WWWRHasError(tr1))
                            {
                                if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
                                {
                                    NeedPreloader = false;
                                    yield break;
                                }
                            }
                            else
                            {
                                JSONObject jsonn = new JSONObject(DownloadManager.FixCharacterEncoding(tr1.Response));
                                // Highlighting defaults to off here because the loop below decides
                                // per comment box which ones are new.
                                AnnotationSheet newSheet = ExtractOneAnnotationSheet(jsonn.list[1], defaultCommentBoxHighlight: false);
                                // A sheet with SharingStatus above zero (1 is shared by me, 2 is
                                // shared with me, as mapped in UploadSheetChangesCoroutine) raises
                                // a notification flag and records its local sync date.
                                if (newSheet.SharingStatus > 0)
                                {
                                    if (modASSharedName != "")
                                    {
                                        showGroupUpdateMessage = true;
                                    }
                                    modASSharedName = newSheet.Name.Get().Trim();
                                    // Uses the sharer's display name when present, otherwise the
                                    // sharer's email.
                                    modASSharedEmail = (newSheet.ShareName.Trim() == "") ? newSheet.ShareEmail.Trim() : newSheet.ShareName.Trim();
                                    PlayerPrefs.SetInt("AnnotationSheetNotificationWithId" + newSheet.ServerId, 1);
                                    PlayerPrefs.SetString("SharedAnnotationSheetLocalSynchDateWithId" + newSheet.ServerId, lastSynchDate);
                                    PlayerPrefs.Save();
                                }
                                annotationSheet.Name = newSheet.Name;
                                annotationSheet.LastEditDate = newSheet.LastEditDate;
                                annotationSheet.ShareEmail = newSheet.ShareEmail;
                                annotationSheet.ShareName = newSheet.ShareName;
                                // Highlights only comment boxes whose title and description both
                                // differ from every existing box; a box edited only in position or
                                // color therefore stays unhighlighted.
                                for (int m = 0; m < newSheet.CommentBoxes.Count; m++)
                                {
                                    bool isLike = false;
                                    for (int n = 0; n < annotationSheet.CommentBoxes.Count; n++)
                                    {
                                        if (newSheet.CommentBoxes[m].Title == annotationSheet.CommentBoxes[n].Title &&
                                            newSheet.CommentBoxes[m].Description == annotationSheet.CommentBoxes[n].Description)
                                        {
                                            isLike = true;
                                            break;
                                        }
                                    }
                                    newSheet.CommentBoxes[m].NeedHighlight = !isLike;
                                }
                                // The existing sheet object is emptied and refilled rather than
                                // replaced, so references to it stay valid; the highlight check
                                // above must run first because it reads the old boxes.
                                annotationSheet.RemoveEverything();
                                foreach (Annotation annotation in newSheet.Annotations)
                                {
                                    annotationSheet.AddAnnotation(annotation);
                                }
                                foreach (Line line in newSheet.Lines)
                                {
                                    annotationSheet.AddLine(line);
                                }
                                foreach (TextAnnotation textAnnotation in newSheet.TextAnnotations)
                                {
                                    annotationSheet.AddTextAnnotation(textAnnotation);
                                }
                                foreach (CommentBox commentBox in newSheet.CommentBoxes)
                                {
                                    annotationSheet.AddCommentBox(commentBox);
                                }
                            }
                        }
                    }
                }
                // A server sheet with no local match is downloaded and added. The add happens
                // after the foreach over AnnotationSheets has ended, so the enumeration is not
                // modified while it runs.
                if (!foundLocalMatch)
                {
                    thereAreChanges = true;

                    //REDOWNLOAD AND ADD NEW SHEET:
                    WWWForm form1 = new WWWForm();
                    form1.AddField("action", "iGetAnnotationSheet");
                    form1.AddField("sheetId", sheetToUpload);
                    form1.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
                    form1.AddField("includeShared", 1);

                    MelvotraRequest tr1 = new MelvotraRequest(this, form1, "", 10, "iGetAnnotationSheet");
                    yield return tr1.coroutine;
                    // Unlike the update path, any error here ends the whole sync, whether or not
                    // internet is still available.
                    if (ProductDownloaderBehaviour.WWWRHasError(tr1))
                    {
                        NeedPreloader = false;
                        yield break;
                    }
                    JSONObject json1 = new JSONObject(DownloadManager.FixCharacterEncoding(tr1.Response));
                    // All comment boxes of a newly added sheet start highlighted.
                    AnnotationSheet newSheet = ExtractOneAnnotationSheet(json1.list[1], defaultCommentBoxHighlight: true);
                    // Only sheets shared with the user (status 2) trigger the new-sheet
                    // notification; sheets shared by the user are added silently.
                    if (newSheet.SharingStatus > 1)
                    {
                        PlayerPrefs.SetInt("AnnotationSheetNotificationWithId" + newSheet.ServerId, 1);
                        PlayerPrefs.SetString("SharedAnnotationSheetLocalSynchDateWithId" + newSheet.ServerId, newSheet.LastEditDate);
                        PlayerPrefs.Save();

                        if (newASSharedEmail != "")
                        {
                            showGroupUpdateMessage = true;
                        }
                        newASSharedEmail = (newSheet.ShareName.Trim() == "") ? newSheet.ShareEmail.Trim() : newSheet.ShareName.Trim();
                        newASSharedName = newSheet.Name.Get().Trim();
                    }
                    PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets.Add(newSheet);
                }
            }
            //DELETE SHEETS
            foreach (AnnotationSheet annotationSheet in PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets)
            {
                if (annotationSheet.IsOfficial == false)
                {
                    bool foundLocalMatch = false;
                    for (int i = 0; i < quickSheets.Count; i++)
                    {
                        int sheetToUpload = int.Parse(quickSheets[i].list[0].str);
                        if (annotationSheet.ServerId == sheetToUpload)
                        {
                            foundLocalMatch = true;
                            break;
                        }
                    }
                    if (!foundLocalMatch)
                    {
                        Debug.Log("Time to delete this annotation sheet: " + annotationSheet.ServerId + ", " + annotationSheet.Name.English);
                    }
                }
            }

            // Alerts are suppressed when the song was started from a folder whose
            // AutoPlayStartForFolder flag is 1.
            if (StudioDataHolderBehaviour.Instance.StartingSongFromFolderName == "" || PlayerPrefs.GetInt("AutoPlayStartForFolder" + StudioDataHolderBehaviour.Instance.StartingSongFromFolderName, 0) != 1)
            {
                // The group alert is chosen when several sheets of one kind arrived or when both
                // new and modified sheets exist, and it is shown only to verified teachers and
                // students; other user types see no alert in that case.
                if (showGroupUpdateMessage || (newASSharedEmail != "" && modASSharedEmail != ""))
                {
                    if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
                            NativeWrapper.ShowAlert(VOCABULARY.GroupASTitle.Get(), VOCABULARY.GroupASTeacherText.Get());
                    else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
                        NativeWrapper.ShowAlert(VOCABULARY.GroupASTitle.Get(), VOCABULARY.GroupASStudentText.Get());
                }
                else
                if (newASSharedEmail != "")
                {
                    NativeWrapper.ShowAlert(VOCABULARY.NewASTitle.Get(),
                        VOCABULARY.NewASText0.Get() + newASSharedEmail + VOCABULARY.NewASText1.Get() + newASSharedName + VOCABULARY.NewASText2.Get() + VOCABULARY.NewASText3.Get());
                }
                else
                if (modASSharedEmail != "")
                {
                    Debug.Log("ASDASDASDASD");
                    NativeWrapper.ShowAlert(VOCABULARY.ModASTitle.Get(),
                        VOCABULARY.ModASText0.Get() + modASSharedEmail + VOCABULARY.ModASText1.Get() + modASSharedName + VOCABULARY.ModASText2.Get() + VOCABULARY.ModASText3.Get());
                }
            }

            // d covers the reconcile phase, from the end of the list request to here.
            d = Time.time - requestStartTime; requestStartTime = Time.time;

            //MIXPANEL
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AnnotationSynchronizationTiming, new Dictionary<string, string>()
            {
               { "Offline deleted scores", offlineDeletedTime.ToString(CultureInfo.InvariantCulture) },
               { "Offline created scores", offlineCreatedTime.ToString(CultureInfo.InvariantCulture) },
               { "Offline modified scores", offlineModifiedTime.ToString(CultureInfo.InvariantCulture) },
               { "Getting changes", gettingChangesTime.ToString(CultureInfo.InvariantCulture) },
               { "Downloading changes", d.ToString(CultureInfo.InvariantCulture) }
            });

            // Local storage and the popup are refreshed only when a sheet was added or
            // re-downloaded, so a run with no server changes leaves the UI as it was.
            if (thereAreChanges)
            {
                PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveAnnotationsSheetsToLocalStorage(scoreId);
                UpdateAnnotationSheetPopupAndSelectLast();
            }
            // Waits three frames before lowering NeedPreloader, after the popup rebuild above.
            yield return null;
            yield return null;
            yield return null;
            NeedPreloader = false;
        }
    }

    /// <summary>
    /// Rebuilds the sheet popup and selects a sheet: the one with asServerIdToOpen if it is found,
    /// otherwise the last sheet with SharingStatus 0, otherwise the "without annotations" entry at
    /// index Count. For example, statuses [0, 0, 2] select index 1.
    /// </summary>
    void UpdateAnnotationSheetPopupAndSelectLast(int asServerIdToOpen = 0)
    {
        // Without paging, records the index of an open comment box so it can be reopened after the
        // rebuild; when several are open, the last one wins.
        if (!StudioInitializerBehaviour.PPagingOn)
        {
            for (int i = 0; i < AnnotationsManager().currentCommentBoxBehaviours.Count; i++)
            {
                if (AnnotationsManager().currentCommentBoxBehaviours[i] != null)
                {
                    if (AnnotationsManager().currentCommentBoxBehaviours[i].IsOpen == true)
                    {
                        AnnotationsManager().CommentBoxIndexToOpen = i;
                    }
                }
            }
        }
        StudioInitializerBehaviour studioInitializer = FindObjectOfType<StudioInitializerBehaviour>();
        // Does nothing when no StudioInitializerBehaviour is in the scene, for example outside the
        // studio view.
        if (studioInitializer != null)
        {
            studioInitializer.CreateAnnotationSheetPopUp();
            bool reselected = false;
            if (asServerIdToOpen != 0)
            {
                for (int i = 0; i < studioInitializer.CurrentScore.AnnotationSheets.Count; i++)
                {
                    if (studioInitializer.CurrentScore.AnnotationSheets[i].ServerId == asServerIdToOpen)
                    {
                        Debug.Log("Setting asServerIdToOpen = " + asServerIdToOpen);
                        AnnotationsManager().SetAnnotationSheet(i, studioInitializer.CurrentScore.AnnotationSheets[i].Name.Get());
                        reselected = true;
                        break;
                    }
                }
            }
            if (!reselected)
            {
                if (studioInitializer.CurrentScore.AnnotationSheets.Count > 0)
                {
                    // Scans from the end so the most recently added personal sheet is chosen.
                    for (int i = studioInitializer.CurrentScore.AnnotationSheets.Count - 1; i >= 0; i--)
                    {
                        if (studioInitializer.CurrentScore.AnnotationSheets[i].SharingStatus == 0)
                        {
                            reselected = true;
                            AnnotationsManager().SetAnnotationSheet(i, studioInitializer.CurrentScore.AnnotationSheets[i].Name.Get());
                            break;
                        }
                    }
                }
            }
            if (!reselected)
            {
                // Index Count is one past the last sheet and stands for "no sheet selected".
                AnnotationsManager().SetAnnotationSheet(studioInitializer.CurrentScore.AnnotationSheets.Count, VOCABULARY.WithoutAnnotations.Get());
            }
            if (StudioInitializerBehaviour.PPagingOn)
            {
                FindObjectOfType<PScrollerBehaviour>().UpdateAnnotations();
            }
        }
    }

    /// <summary>
    /// An id of 0 means the sheet never reached the server, so there is nothing to delete remotely.
    /// </summary>
    public void DeleteSheetSynch(int sheetServerId, bool isShared)
    {
        Debug.Log("AnnotationSynchronizerBehaviour: DeleteSheetSynch for " + sheetServerId + ", isShared: " + isShared);
        if (sheetServerId == 0)
        {
            return;
        }
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            StartCoroutine(DeleteSheetSynchCoroutine(sheetServerId, isShared));
        }
        else
        {
            // The id and its shared flag are queued offline. On replay, ids with no entry in
            // OfflineDeletedScoreIsShared are deleted as personal sheets.
            PlayerPrefs.SetString("OfflineDeletedScoreIds", PlayerPrefs.GetString("OfflineDeletedScoreIds", "") + (sheetServerId).ToString(CultureInfo.InvariantCulture) + "|");
            PlayerPrefs.SetString("OfflineDeletedScoreIsShared", PlayerPrefs.GetString("OfflineDeletedScoreIsShared", "") + (isShared ? "1" : "0") + "|");
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Shared sheets use a separate action that also sends the user's role as sender. Failures are
    /// only logged and are not re-queued.
    /// </summary>
    IEnumerator DeleteSheetSynchCoroutine(int sheetServerId, bool isShared)
    {
        Debug.Log("AnnotationSynchronizerBehaviour: DeleteSheetSynchCoroutine for " + sheetServerId);
        WWWForm form = new WWWForm();
        string requestType = "";

        if (isShared)
        {
            string sender = "friend";
            if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
            {
                sender = "teacher";
            }
            else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
            {
                sender = "student";
            }
            form.AddField("sender", sender);
            Debug.Log("sender = " + sender);

            form.AddField("action", "iDeleteSharedAnnotationSheet");
            requestType = "iDeleteSharedAnnotationSheet";
            Debug.Log("iDeleteSharedAnnotationSheet");
        }
        else
        {
            form.AddField("action", "iDeleteAnnotationSheet");
            requestType = "iDeleteAnnotationSheet";
        }

        Debug.Log("sheetId = " + sheetServerId);
        form.AddField("sheetId", sheetServerId);
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        MelvotraRequest tr = new MelvotraRequest(this, form, "", 10, requestType);
        yield return tr.coroutine;
        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            string result;
            // When the transfer itself succeeded, the response body is logged instead of the
            // transport error.
            if (tr.Result == UnityWebRequest.Result.Success)
                result = tr.Response;
            else
                result = tr.Error;
            Debug.Log(((isShared) ? "iDeleteSharedAnnotationSheet error" : "iDeleteAnnotationSheet error") + " = " + result);
        }
        else
        {
            Debug.Log("AnnotationSynchronizerBehaviour: iDeleteAnnotationSheet result: " + tr.Response);
        }
    }

    /// <summary>
    /// Online, the sheet is uploaded right away; offline, the edited-sheet id is taken and reset
    /// exactly as UploadSheetChangesCoroutine does, then the sheet is queued.
    /// </summary>
    public void ClosePanelSynch(int scoreId, AnnotationSheet annotationSheetToSynch)
    {
        if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            StartCoroutine(UploadSheetChangesCoroutine(scoreId, annotationSheetToSynch));
        }
        else
        {
            int asServerIdToOpen = SingletonMonoBehavior<AnnotationsManagerBehaviour>.Instance.EditedAnnotationSheetServerId;
            SingletonMonoBehavior<AnnotationsManagerBehaviour>.Instance.EditedAnnotationSheetServerId = 0;
            SaveOfflineModifiedSheet(annotationSheetToSynch, asServerIdToOpen);
        }
    }

    /// <summary>
    /// Stamps the sheet with the current UTC time in SETTINGS.DATE_FORMAT. Only sheets with a
    /// server id are queued by id; sheets without one are found and uploaded by the ServerId check
    /// in ScoreOpenSynchCoroutine.
    /// </summary>
    void SaveOfflineModifiedSheet(AnnotationSheet annotationSheetToSynch, int asServerIdToOpen = 0)
    {
        annotationSheetToSynch.LastEditDate = System.DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT);
        if (annotationSheetToSynch.ServerId > 0)
        {
            PlayerPrefs.SetString("OfflineModifiedScoreIds", PlayerPrefs.GetString("OfflineModifiedScoreIds", "") + (annotationSheetToSynch.ServerId).ToString(CultureInfo.InvariantCulture) + "|");
            PlayerPrefs.Save();
        }
        UpdateAnnotationSheetPopupAndSelectLast(asServerIdToOpen);
    }

    /// <summary>
    /// Sends the whole encoded sheet with its last sync date. On success, the sheet's id, name and
    /// date are replaced with the server's values; on any failure the sheet is queued offline
    /// instead.
    /// </summary>
    IEnumerator UploadSheetChangesCoroutine(int scoreId, AnnotationSheet annotationSheetToSynch)
    {
        // The edited sheet id is read and reset before the request, so a later edit does not reuse
        // it; it picks the sheet to reselect at the end.
        int serverIdToOpenAtTheEnd = SingletonMonoBehavior<AnnotationsManagerBehaviour>.Instance.EditedAnnotationSheetServerId;
        SingletonMonoBehavior<AnnotationsManagerBehaviour>.Instance.EditedAnnotationSheetServerId = 0;

        NeedPreloader = true;
        float uploadRequestStartTime = Time.time;
        // requestinfo mirrors every form field for the debug log only and is not sent.
        string requestinfo = "";
        WWWForm form = new WWWForm();
        form.AddField("action", "iSetAnnotationSheet");
        requestinfo += "action" + " " + "iSetAnnotationSheet" + "\n";
        form.AddField("scoreId", scoreId);
        requestinfo += "scoreId" + " " + scoreId.ToString() + "\n";
        form.AddField("sheetId", annotationSheetToSynch.ServerId);
        requestinfo += "sheetId" + " " + annotationSheetToSynch.ServerId.ToString() + "\n";
        form.AddField("lastSynchDate", annotationSheetToSynch.LastEditDate);
        requestinfo += "lastSynchDate" + " " + annotationSheetToSynch.LastEditDate + "\n";
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        requestinfo += "email" + " " + PlayerPrefs.GetString("UserEmail", "") + "\n";
        string data = AnnotationSheetUtils.GetEncodedAnnotationSheetData(annotationSheetToSynch);
        form.AddField("data", data);
        requestinfo += "data" + " " + data + "\n";
        // Only shared sheets send a sender role, derived from the user type the same way as in
        // DeleteSheetSynchCoroutine.
        if (annotationSheetToSynch.SharingStatus > 0)
        {
            string sender = "friend";
            if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
            {
                sender = "teacher";
            }
            else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
            {
                sender = "student";
            }
            form.AddField("sender", sender);
            requestinfo += "sender" + " " + sender + "\n";
        }

        if (!string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.DefaultPitch))
        {
            form.AddField("setId", scoreId);
        }

        Debug.Log("iSetAnnotationSheet:\n" + requestinfo);

        // The 45-second limit is much longer than the other requests because the full sheet data
        // is uploaded.
        MelvotraRequest tr = new MelvotraRequest(this, form, "", 45, "iSetAnnotationSheet");
        yield return tr.coroutine;
        // Success needs both no request error and a response that parses as a JSON array; anything
        // else goes to the offline queue.
        if (!ProductDownloaderBehaviour.WWWRHasError(tr) && new JSONObject(tr.Response).IsArray)
        {
            string scoreType = "Personal";
            if (annotationSheetToSynch.SharingStatus == 1)
            {
                scoreType = "Shared by me";
            }
            else if (annotationSheetToSynch.SharingStatus == 2)
            {
                scoreType = "Shared with me";
            }

            //MIXPANEL
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AnnotationSheetEdited, new Dictionary<string, string>()
            {
               { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString() },
               { "Song Id", ProductDownloaderBehaviour.Instance.CurrentSongId.ToString() },
               { "Sheet Id", annotationSheetToSynch.ServerId.ToString() },
               { "Sheet Name", annotationSheetToSynch.Name.Get() },
               { "Sheet Sharing Status", scoreType },
               { "Numebr of annotations", annotationSheetToSynch.Annotations.Count.ToString() },
               { "Numebr of texts", annotationSheetToSynch.TextAnnotations.Count.ToString() },
               { "Numebr of lines", annotationSheetToSynch.Lines.Count.ToString() },
               { "Numebr of notes", annotationSheetToSynch.CommentBoxes.Count.ToString() }
            });

            //MIXPANEL
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AnnotationSynchronizationTiming, new Dictionary<string, string>()
                    {
                       { "Upload sheet changes time", (Time.time - uploadRequestStartTime).ToString(CultureInfo.InvariantCulture) }
                    });

            JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
            // The response array holds the server id, the server's name for the sheet and the new
            // sync date, in that order.
            int remoteAnnotationSheetId = int.Parse(json.list[0].str);
            string serverName = json.list[1].str;
            string newSynchDate = json.list[2].str;

            annotationSheetToSynch.ServerId = remoteAnnotationSheetId;
            annotationSheetToSynch.Name = new VocabularyTerm(serverName);
            annotationSheetToSynch.LastEditDate = newSynchDate;
            PlayerPrefs.SetString("SharedAnnotationSheetLocalSynchDateWithId" + annotationSheetToSynch.ServerId, annotationSheetToSynch.LastEditDate);
            PlayerPrefs.Save();

            //REFRESH DATA
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveAnnotationsSheetsToLocalStorage(scoreId);
        }
        else
        {
            Debug.Log("ERROR !!!");
            Debug.Log("AnnotationSynchronizerBehaviour: iSetAnnotationSheet error: " + tr.Error);
            // SaveOfflineModifiedSheet overwrites LastEditDate with the current time and rebuilds
            // the popup before the preloader is cleared.
            SaveOfflineModifiedSheet(annotationSheetToSynch, serverIdToOpenAtTheEnd);
            NeedPreloader = false;
            yield break;
        }

        // One frame passes before the popup rebuild and three more before NeedPreloader is
        // cleared.
        yield return null;
        UpdateAnnotationSheetPopupAndSelectLast(serverIdToOpenAtTheEnd);
        yield return null;
        yield return null;
        yield return null;
        NeedPreloader = false;
    }


    /// <summary>
    /// Builds a sheet from the server's positional JSON array. Index 0 is the id, 1 the name, 2
    /// annotations, 4 lines, 5 text annotations, 7 and 8 the sharer's email and name, 9 comment
    /// boxes and 10 the sharing status. Every coordinate and size is multiplied by
    /// SETTINGS.WEB_TO_IPAD_SCALE_KOEF.
    /// </summary>
    public AnnotationSheet ExtractOneAnnotationSheet(JSONObject sheet, bool defaultCommentBoxHighlight = false)
    {
        string sheetShareEmail = sheet.list[7].str.Trim();
        string sheetShareName = sheet.list[8].str.Trim();
        // The sharing status arrives as a JSON number and is rounded to the nearest int.
        int sheetSharingStatus = Mathf.RoundToInt(sheet.list[10].n);
        AnnotationSheet newSheet = new AnnotationSheet(int.Parse(sheet.list[0].str), new VocabularyTerm(sheet.list[1].str), sheet.list[3].b, sheetShareEmail, sheetShareName, sheetSharingStatus, sheet.list[6].str, -1);
        foreach (JSONObject annotation in sheet.list[2].list)
        {
            newSheet.AddAnnotation(new Annotation(int.Parse(annotation.list[0].str),
                new Vector2(float.Parse(annotation.list[1].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF,
                float.Parse(annotation.list[2].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF), -1));
        }
        foreach (JSONObject line in sheet.list[4].list)
        {
            // Colors are four components in red, green, blue, alpha order, passed to Unity's Color
            // as they are.
            Color lineColor = new Color(float.Parse(line.list[3].list[0].str, CultureInfo.InvariantCulture),
                float.Parse(line.list[3].list[1].str, CultureInfo.InvariantCulture),
                float.Parse(line.list[3].list[2].str, CultureInfo.InvariantCulture),
                float.Parse(line.list[3].list[3].str, CultureInfo.InvariantCulture));
            List<Vector2> edgePoints = new List<Vector2>();
            foreach (JSONObject point in line.list[4].list)
            {
                edgePoints.Add(new Vector2(float.Parse(point.list[0].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF,
                    float.Parse(point.list[1].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF));
            }
            newSheet.AddLine(new Line(new Vector2(float.Parse(line.list[0].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF,
                float.Parse(line.list[1].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF),
                float.Parse(line.list[2].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF, lineColor, edgePoints, -1));
        }
        foreach (JSONObject textAnnotation in sheet.list[5].list)
        {
            Color textColor = new Color(float.Parse(textAnnotation.list[4].list[0].str, CultureInfo.InvariantCulture),
                float.Parse(textAnnotation.list[4].list[1].str, CultureInfo.InvariantCulture),
                float.Parse(textAnnotation.list[4].list[2].str, CultureInfo.InvariantCulture),
                float.Parse(textAnnotation.list[4].list[3].str, CultureInfo.InvariantCulture));

            newSheet.AddTextAnnotation(new TextAnnotation(textAnnotation.list[0].str, new Vector2(float.Parse(textAnnotation.list[1].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF,
                float.Parse(textAnnotation.list[2].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF), Mathf.RoundToInt(float.Parse(textAnnotation.list[3].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF), textColor, -1));
        }

        // Comment boxes are read only when the array has an entry at index 9.
        if (sheet.list.Count > 9)
        {
            foreach (JSONObject commentBox in sheet.list[9].list)
            {
                Color commentBoxBackgroundColor = new Color(float.Parse(commentBox.list[7].list[0].str, CultureInfo.InvariantCulture),
                    float.Parse(commentBox.list[7].list[1].str, CultureInfo.InvariantCulture),
                    float.Parse(commentBox.list[7].list[2].str, CultureInfo.InvariantCulture),
                    float.Parse(commentBox.list[7].list[3].str, CultureInfo.InvariantCulture));
                Color commentBoxTextColor = new Color(float.Parse(commentBox.list[9].list[0].str, CultureInfo.InvariantCulture),
                    float.Parse(commentBox.list[9].list[1].str, CultureInfo.InvariantCulture),
                    float.Parse(commentBox.list[9].list[2].str, CultureInfo.InvariantCulture),
                    float.Parse(commentBox.list[9].list[3].str, CultureInfo.InvariantCulture));

                // The font sizes at indexes 6 and 8 are scaled and then rounded to whole numbers;
                // the value at index 10 is scaled but stays a float.
                newSheet.AddCommentBox(new CommentBox(new Vector2(float.Parse(commentBox.list[0].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF,
                    float.Parse(commentBox.list[1].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF),
                    int.Parse(commentBox.list[2].str), commentBox.list[3].str, commentBox.list[4].str, Mathf.RoundToInt(float.Parse(commentBox.list[6].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF), commentBoxBackgroundColor,
                Mathf.RoundToInt(float.Parse(commentBox.list[8].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF), commentBoxTextColor,
                float.Parse(commentBox.list[10].str, CultureInfo.InvariantCulture) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF,
                defaultCommentBoxHighlight, commentBox.list[5].str, -1));
            }
        }

        // Every extracted sheet also records its sync date in PlayerPrefs under its server id, as
        // a side effect of parsing.
        PlayerPrefs.SetString("SharedAnnotationSheetLocalSynchDateWithId" + newSheet.ServerId, newSheet.LastEditDate);
        PlayerPrefs.Save();

        return newSheet;
    }
}
