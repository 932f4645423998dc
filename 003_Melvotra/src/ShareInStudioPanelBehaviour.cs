/*
 * Drives a popup for sharing either an annotation sheet or a recording with other users. SetData
 * stores what is being shared, sets the localized texts and, for recordings, creates an Amazon S3
 * client, then starts a coroutine that fetches candidate recipients and builds sorted rows:
 * teachers get student and colleague sections, students get their teachers. ApplyFilter hides and
 * re-stacks those rows as the search text changes. OnShareClick splits the selected rows into
 * regular and friend recipients and starts a share coroutine, which uploads a recording that has
 * no server URL yet while Update reports progress and watches connectivity.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Melvotra.Utils;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


/**
 * Behaviour of the share in studio panel.
 * */
public class ShareInStudioPanelBehaviour : MonoBehaviour
{
    public Text Title;
    public Text ShareNameLabel;
    public Text MainText;
    public InputField ShareNameIF;
    public Text ShareNamePlaceholder;
    public InputField FilterIF;
    public Text NoFilterOptionsText;
    /// <summary>
    /// Spinner shown while the recipient list loads or annotations are being shared; Update keeps
    /// requesting renders while it is active.
    /// </summary>
    public GameObject Preloader;

    /// <summary>
    /// Name sent with the share; SetData fills it, and OnShareNameChanged replaces it with the
    /// processed text the user types.
    /// </summary>
    public string ShareName = "";
    /// <summary>
    /// Selects between the annotation flow and the recording flow everywhere in this class: titles,
    /// request fields, and which share coroutine runs.
    /// </summary>
    public bool SharingAnnotations = true;

    public GameObject Uploader;
    public Text UploadRecordingName;
    /// <summary>
    /// True from the start of ShareRecordingCoroutine until it finishes, fails or is cancelled;
    /// OnClosed, OnCancelUploadClick and Update read it to decide whether an upload must be aborted
    /// or watched.
    /// </summary>
    bool UploadingNow;
    public CirclePreloaderBehaviour CircleUploadPreloader;
    /// <summary>
    /// Last progress value pushed to the circle preloader, so Update only forwards and logs a value
    /// when it changes.
    /// </summary>
    float lastPercentage;
    /// <summary>
    /// Set only when sharing a recording, and set back to null if client setup fails;
    /// ShareRecordingCoroutine treats null as "cannot upload" and closes the panel.
    /// </summary>
    AWSS3Manager awsS3Manager;
    /// <summary>
    /// Guards against creating a second client on repeated SetData calls; OnClosed clears it so the
    /// next opening builds a fresh client.
    /// </summary>
    bool IsAWSS3ManagerInitialized = false;

    public void OnOpened()
    {
        // The loading spinner stays up until FetchUsersToShareCoroutine finishes building the
        // rows.
        Preloader.SetActive(true);
        Uploader.SetActive(false);
        UploadingNow = false;
        NoFilterOptionsText.gameObject.SetActive(false);
    }

    public void OnClosed()
    {
        // SetTextWithoutNotify clears both fields without firing their change callbacks, so
        // closing does not re-run the name processing or the filter.
        ShareNameIF.SetTextWithoutNotify("");
        FilterIF.SetTextWithoutNotify("");

        if (UploadingNow)
        {
            // Forced cancel aborts even while the finish animation is playing, which a normal
            // cancel ignores.
            OnCancelUploadClick(true);
        }

        IsAWSS3ManagerInitialized = false;
        // Stops any recipient fetch or share coroutine still running, so none of them touches the
        // panel after it closes.
        StopAllCoroutines();
    }

    public RectTransform Content;
    public RectTransform UserToSharePrefab;
    public RectTransform RoleTitlePrefab;
    /// <summary>
    /// All rows that can be selected; OnShareClick reads selection only from this list. For
    /// teachers it holds students first and then colleagues, each part sorted by name.
    /// </summary>
    public List<UserToShareLineBehaviour> UserLines;
    /// <summary>
    /// Derived from the access manager in SetData; a user who is neither a verified teacher nor a
    /// student gets the panel closed immediately by FetchUsersToShareCoroutine.
    /// </summary>
    bool IsTeacher = false;
    bool IsStudent = false;
    /// <summary>
    /// Rebuilt on each share click: selected non-friend rows go here, friend rows go to
    /// FriendEmailsToShareWith, and each list becomes one request.
    /// </summary>
    public List<string> EmailsToShareWith;
    public List<string> FriendEmailsToShareWith;
    public int ShareId;
    /// <summary>
    /// An empty RecServerURL means the recording exists only locally, and ShareRecordingCoroutine
    /// uploads it before sending invites.
    /// </summary>
    public string RecAddress, RecServerURL;
    public int SongId, ScoreId;


    /// <summary>
    /// Section headers created by FetchStudentsCoroutine only when their section has entries;
    /// ApplyFilter shows, hides and moves them.
    /// </summary>
    public RectTransform StudentsRoleTile, ColleaguesRoleTile;
    /// <summary>
    /// Kept apart from UserLines so ApplyFilter can lay out each section under its own header.
    /// </summary>
    public List<UserToShareLineBehaviour> ColleagueLines;
    public List<UserToShareLineBehaviour> StudentLines;

    /// <summary>
    /// Must run before the panel is used: it records what is shared, derives the user role, sets
    /// texts, prepares the upload client for recordings, and finally starts the recipient fetch
    /// that fills the rows.
    /// </summary>
    public void SetData(bool sharingAnnotations, string name, int id, string recordingAddress, int songId, int scoreId, string recordingServerURL)
    {
        SharingAnnotations = sharingAnnotations;
        ShareName = name;
        ShareId = id;
        RecAddress = recordingAddress;
        RecServerURL = recordingServerURL;
        SongId = songId;
        ScoreId = scoreId;
        // Role is read once here; later branches in this class rely on these two flags, not on
        // fresh reads (OnShareClick reads the role again for the sender value).
        IsTeacher = AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified;
        IsStudent = AccessManager.Instance.UserType == AccessManager.UserTypes.Student;

        if (sharingAnnotations)
        {
            Title.text = VOCABULARY.ShareAnnotationsTitle.Get();
            ShareNameLabel.text = VOCABULARY.ShareAnnotationsLabel.Get();

            if (MainText != null)
            {
                if (IsStudent)
                {
                    MainText.text = VOCABULARY.ChooseTeacherForAnnotations.Get();
                }
                else
                if (IsTeacher)
                {
                    // A teacher's main text is filled later by FetchStudentsCoroutine once it
                    // knows whether any colleagues exist.
                    MainText.text = "";
                }
            }
        }
        else
        {
            Title.text = VOCABULARY.ShareRecordingsTitle.Get();
            ShareNameLabel.text = VOCABULARY.ShareRecordingsLabel.Get();

            if (MainText != null)
            {
                if (IsStudent)
                {
                    MainText.text = VOCABULARY.ChooseTeacherForRecording.Get();
                }
                else
                if (IsTeacher)
                {
                    MainText.text = "";
                }
            }

            Debug.Log("Initializing Amazon S3 Manager...");

            // The S3 client is only needed to upload recordings, so annotation sharing skips this
            // block entirely.
            if (!IsAWSS3ManagerInitialized)
            {
                awsS3Manager = new AWSS3Manager();
                IsAWSS3ManagerInitialized = awsS3Manager.InitializeClient();

                if (!IsAWSS3ManagerInitialized)
                {
                    Debug.Log("Amazon S3 Initialization Failed. IsAWSS3ManagerInitialized=" + IsAWSS3ManagerInitialized);

                    // Test builds show the raw initialization result to help diagnosis; other
                    // builds show the generic no-connection message.
                    if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
                    {
                        NativeWrapper.ShowAlert("Amazon S3 Initialization Failed", "IsAWSS3ManagerInitialized=" + IsAWSS3ManagerInitialized);
                    }
                    else
                    {
                        NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
                    }

                    // Null tells ShareRecordingCoroutine later that uploading is impossible, while
                    // the panel still lets the user pick recipients.
                    awsS3Manager = null;
                }
            }

        }

        // Resets the name field and shows the current share name as its placeholder.
        UpdateASPlaceholder();

        StartCoroutine(FetchUsersToShareCoroutine());
    }

    /// <summary>
    /// Clears old rows, then fills the list for the current role and hides the spinner. Both role
    /// fetches are awaited, so the spinner stays until the rows exist or the panel has closed.
    /// </summary>
    IEnumerator FetchUsersToShareCoroutine()
    {
        Debug.Log("SIS FetchUsersToShareCoroutine");

        // DestroyImmediate is needed here because Destroy is deferred to the end of the frame;
        // childCount would not drop and this loop would never end.
        while (Content.childCount > 0)
        {
            DestroyImmediate(Content.GetChild(0).gameObject);
        }

        UserLines = new List<UserToShareLineBehaviour>();

        if (!IsTeacher && !IsStudent)
        {
            // Only teachers and students have anyone to share with, so any other role gets the
            // panel closed.
            CloseMyself();
            yield break;
        }

        if (IsTeacher)
        {
            yield return StartCoroutine(FetchStudentsCoroutine());
        }
        else
        if (IsStudent)
        {
            yield return StartCoroutine(FetchTeachersCoroutine());
        }

        Preloader.SetActive(false);

    }

    /// <summary>
    /// Teacher path, run as two server calls in sequence: first the invited students, then the
    /// colleagues. Each section gets a header and its rows, sorted by name and stacked from the
    /// top. The total height sizes the scroll content, and an empty result closes the panel with an
    /// alert.
    /// </summary>
    IEnumerator FetchStudentsCoroutine()
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "iGetInvitations");
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        // The server is told what is being shared: a sheet id for annotations, or the recording's
        // server URL for recordings (empty when the recording was never uploaded).
        form.AddField(SharingAnnotations ? "sheetId" : "sourceRecording", SharingAnnotations ? ShareId.ToString() : RecServerURL);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15, "iGetInvitations");
        yield return tr.coroutine;

        // Any network or server error aborts the whole list, because a partial list could not be
        // shared properly.
        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            CloseMyself();
            yield break;
        }

        // Recipients are taken from the second top-level JSON value. Each student entry holds the
        // email at index 0, the name at 1, and a third string passed on to the row.
        JSONObject response = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response)).list[1];

        // Counter for placeholder names. It only advances when a name is blank, so two unnamed
        // students among five become the localized word plus 1 and 2.
        int numberOfUnnamedUsers = 1;

        float oneLineHeight = 0f;
        float height = 0f;
        StudentLines = new List<UserToShareLineBehaviour>();

        if (response.list.Count > 0)
        {
            StudentsRoleTile = Instantiate(RoleTitlePrefab);
            StudentsRoleTile.SetParent(Content);
            StudentsRoleTile.localScale = Vector3.one;
            StudentsRoleTile.localPosition = Vector3.zero;
            StudentsRoleTile.anchoredPosition = new Vector2(0f, 0f);
            // The header sits at the top (y = 0), so the student rows start below its height,
            // which startHeight keeps.
            height += StudentsRoleTile.sizeDelta.y;
            float startHeight = StudentsRoleTile.sizeDelta.y;

            // The header borrows its icon from the row prefab's student icon, so header and rows
            // show the same symbol.
            StudentsRoleTile.GetComponentInChildren<Image>().sprite = UserToSharePrefab.GetComponent<UserToShareLineBehaviour>().StudentIcon;
            StudentsRoleTile.GetComponentInChildren<Text>().text = VOCABULARY.Students.Get();


            // Phone layout widens the header to the row width and moves its children to fixed
            // offsets.
            if (SETTINGS.PhoneMode)
            {
                StudentsRoleTile.sizeDelta = new Vector2(UserToSharePrefab.sizeDelta.x, StudentsRoleTile.sizeDelta.y);
                StudentsRoleTile.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().offsetMin = new Vector2(52, 0);
                StudentsRoleTile.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().offsetMax = new Vector2(-52, 2);
                StudentsRoleTile.GetComponentInChildren<Text>().GetComponent<RectTransform>().offsetMin = new Vector2(153.87f, 12f);
                StudentsRoleTile.GetComponentInChildren<Image>().GetComponent<RectTransform>().anchoredPosition = new Vector2(88f, -3.1f);
            }

            for (int l = 0; l < response.list.Count; l++)
            {
                RectTransform rt = Instantiate(UserToSharePrefab);
                rt.SetParent(Content);
                rt.localScale = Vector3.one;
                rt.localPosition = Vector3.zero;

                // Every row comes from the same prefab, so the last height read is used as the
                // uniform row pitch.
                oneLineHeight = rt.sizeDelta.y;
                height += rt.sizeDelta.y;

                string name = response[l].list[1].str.Trim() != ""
                                     ? response[l].list[1].str.Trim()
                                     : VOCABULARY.Student.Get() + " " + (numberOfUnnamedUsers++);
                string email = response[l].list[0].str;

                rt.GetComponent<UserToShareLineBehaviour>().Set(name, email, ManagedUserType.Student, false, response[l].list[2].str);
                UserLines.Add(rt.GetComponent<UserToShareLineBehaviour>());
            }

            tr.Dispose();

            // Rows are created in response order; sorting by the displayed name (culture-aware
            // string comparison) and then repositioning gives alphabetical order.
            UserLines.Sort(delegate (UserToShareLineBehaviour x, UserToShareLineBehaviour y)
            {
                return x.NameText.text.CompareTo(y.NameText.text);
            });


            for (int l = 0; l < UserLines.Count; l++)
            {
                // Row l sits below the header at -(startHeight + l * pitch); with a 40 header and
                // 60 rows, the third row (l = 2) lands at -160.
                UserLines[l].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -startHeight - l * oneLineHeight);
                StudentLines.Add(UserLines[l]);
            }
        }

        // A second request fetches colleagues with the same parameters. It runs even when the
        // student list was empty.
        form = new WWWForm();
        form.AddField("action", "iGetFriends");
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField(SharingAnnotations ? "sheetId" : "sourceRecording", SharingAnnotations ? ShareId.ToString() : RecServerURL);

        tr = new MelvotraRequest(this, form, "", 15, "iGetFriends");
        yield return tr.coroutine;

        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            CloseMyself();
            yield break;
        }

        // Colleague entries differ from students: email at 0, a number at 1, name at 2, and the
        // string handed to the row at 3.
        response = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response)).list[1];

        ColleagueLines = new List<UserToShareLineBehaviour>();
        int numberOfUnnamedFriends = 1;

        if (response.list.Count > 0)
        {
            ColleaguesRoleTile = Instantiate(RoleTitlePrefab);
            ColleaguesRoleTile.SetParent(Content);
            ColleaguesRoleTile.localScale = Vector3.one;
            ColleaguesRoleTile.localPosition = Vector3.zero;
            // The colleague header goes directly below everything laid out so far; with a 40
            // header and 3 students of 60, it sits at -220.
            ColleaguesRoleTile.anchoredPosition = new Vector2(0f, -height);
            height += ColleaguesRoleTile.sizeDelta.y;

            ColleaguesRoleTile.GetComponentInChildren<Image>().sprite = UserToSharePrefab.GetComponent<UserToShareLineBehaviour>().ColleagueIcon;
            ColleaguesRoleTile.GetComponentInChildren<Text>().text = VOCABULARY.Colleagues.Get();

            // Height after the colleague header. It is both the top of the colleague rows and the
            // reference for telling whether any colleague row was added.
            float originalHeightTest = height;

            if (SETTINGS.PhoneMode)
            {
                ColleaguesRoleTile.sizeDelta = new Vector2(UserToSharePrefab.sizeDelta.x, ColleaguesRoleTile.sizeDelta.y);
                ColleaguesRoleTile.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().offsetMin = new Vector2(52, 0);
                ColleaguesRoleTile.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().offsetMax = new Vector2(-52, 2);
                ColleaguesRoleTile.GetComponentInChildren<Text>().GetComponent<RectTransform>().offsetMin = new Vector2(153.87f, 12f);
                ColleaguesRoleTile.GetComponentInChildren<Image>().GetComponent<RectTransform>().anchoredPosition = new Vector2(88f, -3.1f);
            }

            for (int l = 0; l < response.list.Count; l++)
            {
                // Entries whose number at index 1 is below 0.5 are skipped, so they get no row and
                // do not count toward the height.
                if (response[l].list[1].n < 0.5f)
                {
                    continue;
                }

                RectTransform rt = Instantiate(UserToSharePrefab);
                rt.SetParent(Content);
                rt.localScale = Vector3.one;
                rt.localPosition = Vector3.zero;

                oneLineHeight = rt.sizeDelta.y;
                height += rt.sizeDelta.y;

                string name = response[l].list[2].str.Trim() != ""
                                     ? response[l].list[2].str.Trim()
                                     : VOCABULARY.Colleague_0.Get() + (numberOfUnnamedFriends++) + VOCABULARY.Colleague_1.Get();
                string email = response[l].list[0].str;
                rt.GetComponent<UserToShareLineBehaviour>().Set(name, email, ManagedUserType.Friend, false, response[l].list[3].str);
                ColleagueLines.Add(rt.GetComponent<UserToShareLineBehaviour>());
            }

            // Unchanged height means every colleague entry was skipped. The text then asks only
            // for students, and the header's height is taken back out of the content size.
            if (height == originalHeightTest)
            {
                if (MainText != null)
                {
                    if (SharingAnnotations)
                    {
                        MainText.text = VOCABULARY.ChooseStudentsForAnnotations.Get();
                    }
                    else
                    {
                        MainText.text = VOCABULARY.ChooseStudentsForRecording.Get();
                    }
                }


                height -= ColleaguesRoleTile.sizeDelta.y;
                Destroy(ColleaguesRoleTile);
            }
            else
            {
                if (MainText != null)
                {
                    if (SharingAnnotations)
                    {
                        MainText.text = VOCABULARY.ChooseStudentsColleaguesForAnnotations.Get();
                    }
                    else
                    {
                        MainText.text = VOCABULARY.ChooseStudentsColleaguesForRecording.Get();
                    }
                }
            }


            // Colleagues are sorted on their own and then appended after the students in
            // UserLines, so students always come first in the selection list.
            ColleagueLines.Sort(delegate (UserToShareLineBehaviour x, UserToShareLineBehaviour y)
            {
                return x.NameText.text.CompareTo(y.NameText.text);
            });

            for (int l = 0; l < ColleagueLines.Count; l++)
            {
                // Colleague row l sits at -(originalHeightTest + l * pitch), directly under the
                // colleague header.
                ColleagueLines[l].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -originalHeightTest - l * oneLineHeight);
                UserLines.Add(ColleagueLines[l]);
            }
        }
        else
        {
            if (MainText != null)
            {
                if (SharingAnnotations)
                {
                    MainText.text = VOCABULARY.ChooseStudentsForAnnotations.Get();
                }
                else
                {
                    MainText.text = VOCABULARY.ChooseStudentsForRecording.Get();
                }
            }
        }

        // Content height is the sum of the headers and rows actually added, which lets the scroll
        // view size itself.
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, height);
        // Assumes the ScrollRect sits two levels above Content; a value of 1 scrolls the list to
        // the top.
        Content.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

        // No students and no colleague rows means there is nobody to share with, so the panel
        // closes and explains why.
        if (UserLines.Count == 0)
        {
            CloseMyself();
            NativeWrapper.ShowAlert(VOCABULARY.NoStudentsTitle.Get(), VOCABULARY.NoStudentsText.Get());
        }
    }

    /// <summary>
    /// Student path: one request for the student's teachers, rows stacked from the top with no
    /// section header, sorted by name. An empty list closes the panel without an alert.
    /// </summary>
    IEnumerator FetchTeachersCoroutine()
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "iGetMyTeachers");
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField(SharingAnnotations ? "sheetId" : "sourceRecording", SharingAnnotations ? ShareId.ToString() : RecServerURL);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15, "iGetMyTeachers");
        yield return tr.coroutine;

        if (ProductDownloaderBehaviour.WWWRHasError(tr))
        {
            // Unlike the teacher path, the error text is logged before the alert.
            Debug.Log("iGetMyTeachers error: " + tr.Error);
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            CloseMyself();
            yield break;
        }

        JSONObject response = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response)).list[1];

        int numberOfUnnamedUsers = 1;

        float oneLineHeight = 0f;
        float height = 0f;

        for (int i = 0; i < response.list.Count; i++)
        {
            RectTransform rt = Instantiate(UserToSharePrefab);
            rt.SetParent(Content);
            rt.localScale = Vector3.one;
            rt.localPosition = Vector3.zero;

            oneLineHeight = rt.sizeDelta.y;
            // This first position uses response order; it is overwritten after sorting.
            rt.anchoredPosition = new Vector2(0f, -i * oneLineHeight);
            height += rt.sizeDelta.y;

            // Blank names become the localized teacher word plus a counter that only advances for
            // blank names.
            string name = response[i].list[1].str.Trim() != ""
                                 ? response[i].list[1].str.Trim()
                                 : VOCABULARY.Teacher.Get() + " " + (numberOfUnnamedUsers++);
            string email = response[i].list[0].str;
            rt.GetComponent<UserToShareLineBehaviour>().Set(name, email, ManagedUserType.Teacher, false, response[i].list[2].str);
            UserLines.Add(rt.GetComponent<UserToShareLineBehaviour>());
        }

        UserLines.Sort(delegate (UserToShareLineBehaviour x, UserToShareLineBehaviour y)
        {
            return x.NameText.text.CompareTo(y.NameText.text);
        });

        for (int i = 0; i < UserLines.Count; i++)
        {
            // Re-stacks the sorted rows at -i * pitch, so index 0 is at the top.
            UserLines[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -i * oneLineHeight);
        }

        Content.sizeDelta = new Vector2(Content.sizeDelta.x, height);
        Content.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

        if (UserLines.Count == 0)
        {
            CloseMyself();
        }
    }

    /// <summary>
    /// Shows only rows whose processed name or email contains the processed filter text, then
    /// re-stacks the visible rows without gaps and resizes the content. If the processed filter is
    /// empty, string.Contains matches every row, so all rows show again.
    /// </summary>
    public void ApplyFilter()
    {
        // With no rows there is nothing to filter; this also protects the student branch, which
        // reads UserLines[0].
        if (UserLines.Count == 0)
        {
            return;
        }

        if (IsTeacher)
        {
            string filter = SETTINGS.ProcessSearch(FilterIF.text);
            // L counts matching student rows; offset accumulates the height of each visible header
            // and row from the top.
            int L = 0;
            float offset = 0.0f;

            for (int i = 0; i < StudentLines.Count; i++)
            {
                if (SETTINGS.ProcessSearch(StudentLines[i].NameText.text).Contains(filter) ||
                    SETTINGS.ProcessSearch(StudentLines[i].EmailText.text).Contains(filter))
                {
                    StudentLines[i].gameObject.SetActive(true);

                    L++;
                }
                else
                {
                    StudentLines[i].gameObject.SetActive(false);
                }
            }

            //headers for students
            if (L > 0)
            {
                StudentsRoleTile.gameObject.SetActive(true);

                offset += StudentsRoleTile.sizeDelta.y;
                foreach (UserToShareLineBehaviour item in StudentLines)
                {
                    if (item.gameObject.activeSelf)
                    {
                        item.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -offset);
                        offset += item.GetComponent<RectTransform>().sizeDelta.y;
                    }
                }
            }
            else
            if (StudentsRoleTile != null)
            {
                StudentsRoleTile.gameObject.SetActive(false);
            }

            //colleagues
            int ColleaguesCounter = 0;
            for (int i = 0; i < ColleagueLines.Count; i++)
            {
                if (SETTINGS.ProcessSearch(ColleagueLines[i].NameText.text).Contains(filter) ||
                    SETTINGS.ProcessSearch(ColleagueLines[i].EmailText.text).Contains(filter))
                {
                    ColleagueLines[i].gameObject.SetActive(true);

                    ColleaguesCounter++;
                }
                else
                {
                    ColleagueLines[i].gameObject.SetActive(false);
                }
            }

            // The colleague header moves up to the current offset, so it follows directly after
            // any visible students, or sits at the top when no student matches.
            if (ColleaguesCounter > 0)
            {
                ColleaguesRoleTile.gameObject.SetActive(true);
                ColleaguesRoleTile.anchoredPosition = new Vector2(ColleaguesRoleTile.anchoredPosition.x, -offset);

                offset += ColleaguesRoleTile.sizeDelta.y;

                foreach (UserToShareLineBehaviour item in ColleagueLines)
                {
                    if (item.gameObject.activeSelf)
                    {
                        item.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -offset);
                        offset += item.GetComponent<RectTransform>().sizeDelta.y;
                    }
                }
            }
            else
            if (ColleaguesRoleTile != null)
            {
                ColleaguesRoleTile.gameObject.SetActive(false);
            }

            // Content height equals the final offset, i.e. the height of the visible headers and
            // rows only.
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, offset);

            Content.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;

            // The "not found" text embeds the raw filter text the user typed, not the processed
            // search form.
            if ((L + ColleaguesCounter) == 0)
            {
                NoFilterOptionsText.gameObject.SetActive(true);
                NoFilterOptionsText.text = VOCABULARY.UserNotFound1.Get() + FilterIF.text + VOCABULARY.UserNotFound2.Get();
            }
            else
            {
                NoFilterOptionsText.gameObject.SetActive(false);
            }

            return;
        }

        if (IsStudent)
        {
            // Students' rows all share one height, taken from the first row. This is safe because
            // the empty list returned earlier.
            float oneLineHeight = UserLines[0].GetComponent<RectTransform>().sizeDelta.y;
            string filter = SETTINGS.ProcessSearch(FilterIF.text);
            int L = 0;

            for (int i = 0; i < UserLines.Count; i++)
            {
                if (SETTINGS.ProcessSearch(UserLines[i].NameText.text).Contains(filter) ||
                    SETTINGS.ProcessSearch(UserLines[i].EmailText.text).Contains(filter))
                {
                    UserLines[i].gameObject.SetActive(true);
                    // Matching rows are packed by their match count L, so the second match sits at
                    // -pitch whatever its index.
                    UserLines[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -L * oneLineHeight);
                    L++;
                }
                else
                {
                    UserLines[i].gameObject.SetActive(false);
                }
            }

            Content.sizeDelta = new Vector2(Content.sizeDelta.x, L * oneLineHeight);

            Content.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;

            NoFilterOptionsText.gameObject.SetActive(L == 0);
            if (L == 0)
            {
                NoFilterOptionsText.text = VOCABULARY.UserNotFound1.Get() + FilterIF.text + VOCABULARY.UserNotFound2.Get();
            }
        }

    }

    /// <summary>
    /// Clears the name field so the placeholder shows the current ShareName. Recording names are
    /// shown with underscores turned into spaces, while ShareName itself keeps them.
    /// </summary>
    void UpdateASPlaceholder()
    {
        ShareNameIF.text = "";
        ShareNamePlaceholder.text = SharingAnnotations
                                    ? ShareName
                                    : ShareName.Replace("_", " ");
    }

    public void OnShareNameChanged()
    {
        // Blank or whitespace input keeps the previous ShareName. Otherwise the typed text is
        // processed, with a flag telling whether it names a recording.
        if (ShareNameIF.text.Trim() != "")
        {
            ShareName = DownloadManager.ProcessRecordingName(ShareNameIF.text, !SharingAnnotations, "Name");
        }

        UpdateASPlaceholder();
    }

    /// <summary>
    /// Validates connectivity and selection, builds the recipient strings and the sender role, then
    /// starts the share coroutine for the current mode. With no selection it only alerts and leaves
    /// the panel open.
    /// </summary>
    public void OnShareClick()
    {
        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            CloseMyself();
            return;
        }

        EmailsToShareWith = new List<string>();
        FriendEmailsToShareWith = new List<string>();

        // Friend rows are collected apart from all other rows because they are sent in a separate
        // request with sender "friend".
        for (int i = 0; i < UserLines.Count; i++)
        {
            if (UserLines[i].IsSelected)
            {
                if (UserLines[i].UserType == ManagedUserType.Friend)
                {
                    FriendEmailsToShareWith.Add(UserLines[i].Email);
                }
                else
                {
                    EmailsToShareWith.Add(UserLines[i].Email);
                }
            }
        }

        if (EmailsToShareWith.Count == 0 && FriendEmailsToShareWith.Count == 0)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NoSelectionTitle.Get(), VOCABULARY.NoSelectionText.Get());
            return;
        }

        //determine a sender
        string sender = "friend";
        // The sender value reflects the current role and falls back to "friend" for any role other
        // than verified teacher or student.
        if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
        {
            sender = "teacher";
        }
        else
        if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
        {
            sender = "student";
        }

        // Emails are joined with "|" and no trailing separator, e.g. two picks give "a@x|b@y"; an
        // empty list gives "", which makes the coroutines skip that request.
        string emailsTo = EmailsToShareWith.Count == 0 ? "" : EmailsToShareWith[0];
        for (int i = 1; i < EmailsToShareWith.Count; i++)
        {
            emailsTo += "|" + EmailsToShareWith[i];
        }

        string friendEmailsTo = FriendEmailsToShareWith.Count == 0 ? "" : FriendEmailsToShareWith[0];
        for (int i = 1; i < FriendEmailsToShareWith.Count; i++)
        {
            friendEmailsTo += "|" + FriendEmailsToShareWith[i];
        }

        if (SharingAnnotations)
        {
            StartCoroutine(ShareAnnotationsCoroutine(sender, emailsTo, friendEmailsTo));
        }
        else
        {
            StartCoroutine(ShareRecordingCoroutine(sender, emailsTo, friendEmailsTo));
        }
    }


    /// <summary>
    /// Shows the upload overlay, uploads the local recording first if it has no server URL, then
    /// sends one invite request per recipient group and plays the finish animation. Upload progress
    /// is pushed by Update while UploadingNow is true.
    /// </summary>
    IEnumerator ShareRecordingCoroutine(string sender, string emailsTo, string friendEmailsTo)
    {
        float shareStartTime = Time.time;
        Uploader.SetActive(true);
        CircleUploadPreloader.SetPercentage(0f);
        UploadRecordingName.text = ShareName.Replace("_", " ");
        UploadingNow = true;

        string userEmail = PlayerPrefs.GetString("UserEmail", "");

        // A missing server URL means the file must be uploaded before anyone can be invited to it.
        if (string.IsNullOrEmpty(RecServerURL)) // its not stored in our server so we first have to upload it... 
        {
            Debug.Log("Need to upload");

            //recording is only stored locally... Upload first
            int senderUserHash = Animator.StringToHash(userEmail);
            // Shifts the signed string hash into a non-negative range by adding 2147483648, giving
            // 0 to 4294967295; a hash of -5 becomes 2147483643, used as the folder and file id.
            long senderUserHashPositive = System.Math.Abs((long)int.MinValue) + senderUserHash;
            string sharerUserId = senderUserHashPositive.ToString();

            string timeId = ShareInCabinetPanelBehaviour.GetTimeID();

            string recordingLocalPath = Path.Combine(FileUtils.GetRootAddress(), RecAddress);
            string oldExtension = Path.GetExtension(recordingLocalPath);

            // File name is "rec-", sharer id, song id and time id joined by dashes, with the local
            // file's extension kept.
            string fileName = "rec-" + sharerUserId + "-" + SongId + "-" + timeId + oldExtension;
            string pathInS3 = "shared-recordings/" + sharerUserId + "/" + fileName;
            string serverUrlPrefix = "https://s3.eu-central-1.amazonaws.com/melvotra-recordings/";
            string recordingURL = serverUrlPrefix + pathInS3;

            MixPanelManagerBehaviour.Instance.TrackEvent(
                    MixPanelEvents.RecordingShareStarted,
                    new Dictionary<string, string>()
                    {
                        {"Email", userEmail},
                        {"Sharer Id", sharerUserId},
                        {"Recording URL", recordingURL},
                        {"File name", fileName},
                        {"File Path ", recordingLocalPath},
                        {"Scene", "Studio"}
                    });

            // A null client means S3 setup failed in SetData, so the share ends before any upload
            // or invite.
            if (awsS3Manager == null)
            {
                UploadingNow = false;
                Uploader.SetActive(false);

                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
                CloseMyself();

                yield break;
            }

            // The upload runs as its own coroutine; this one waits on the manager's uploading flag
            // and checks the outcome afterwards.
            StartCoroutine(awsS3Manager.UploadObjectCoroutine(recordingLocalPath, pathInS3));

            yield return new WaitUntil(() => !awsS3Manager._uploading);

            if (!awsS3Manager.LastUploadingSuccess())
            {
                Debug.Log("Uploading failed or aborted! Suspicious reason.");
                UploadingNow = false;
                Uploader.SetActive(false);

                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
                CloseMyself();

                yield break;
            }

            Debug.Log("Uploading successful!");

            // From here on the recording counts as stored on the server, and the invite requests
            // below send this URL.
            RecServerURL = recordingURL;

            //update localrecordings & recbehs
            StudioInitializerBehaviour sib = FindObjectOfType<StudioInitializerBehaviour>();
            // The new URL is copied to every in-scene recording object and data entry with the
            // same id, so later shares of this recording skip the upload.
            if (sib != null)
            {
                for (int i = 0; i < sib.LocalRecordings.Count; i++)
                {
                    if (sib.LocalRecordings[i].Id == ShareId)
                    {
                        sib.LocalRecordings[i].ServerURL = RecServerURL;
                    }
                }

                for (int i = 0; i < sib.LocalRecBehaviours.Count; i++)
                {
                    if (sib.LocalRecBehaviours[i].MyRecordingData.Id == ShareId)
                    {
                        sib.LocalRecBehaviours[i].MyRecordingData.ServerURL = RecServerURL;
                    }
                }
            }

            //update shopping item
            ShoppingItem item = ProductDownloaderBehaviour.Instance.GetShoppingItem(SongId);
            if (item != null)
            {
                foreach (var rd in item.RecordingsDatas)
                {
                    if (rd.Id == ShareId)
                    {
                        rd.ServerURL = RecServerURL;
                    }
                }
            }

            //local data needs another save! because of ServerURL chage
            ProductDownloaderBehaviour.Instance.UpdateXMLWithCurrentXMLShoppingItems();
        }
        else
        {
            Debug.Log("No need to upload");

            // No upload is needed, so the progress circle jumps to half to show activity before
            // the invite requests.
            yield return null;
            CircleUploadPreloader.SetPercentage(0.5f);
            yield return null;
        }

        //send invite...
        if (!string.IsNullOrEmpty(emailsTo))
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "iShareRecording");
            form.AddField("email", userEmail);
            form.AddField("postId", SongId);
            form.AddField("scoreId", ScoreId);
            form.AddField("emailsTo", emailsTo);
            form.AddField("recordingName", ShareName);
            form.AddField("recordingURL", RecServerURL);
            form.AddField("sender", sender);
            // The set id is sent, reusing the score id, only when a default pitch is set.
            if (!string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.DefaultPitch))
            {
                form.AddField("setId", ScoreId);
            }

            MelvotraRequest tr = new MelvotraRequest(this, form, "", 75, "iShareRecording");
            yield return tr.coroutine;

            // On failure the panel stays open with the overlay hidden, so the user can retry; a
            // request that already went out is not undone.
            if (ProductDownloaderBehaviour.WWWRHasError(tr))
            {
                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());

                UploadingNow = false;
                Uploader.SetActive(false);
                yield break;
            }

            tr.Dispose();
        }

        //send friend invite...
        if (!string.IsNullOrEmpty(friendEmailsTo))
        {
            // Friend recipients always get sender "friend", whatever the user's role.
            WWWForm form = new WWWForm();
            form.AddField("action", "iShareRecording");
            form.AddField("email", userEmail);
            form.AddField("postId", SongId);
            form.AddField("scoreId", ScoreId);
            form.AddField("emailsTo", friendEmailsTo);
            form.AddField("recordingName", ShareName);
            form.AddField("recordingURL", RecServerURL);
            form.AddField("sender", "friend");
            if (!string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.DefaultPitch))
            {
                form.AddField("setId", ScoreId);
            }

            MelvotraRequest tr = new MelvotraRequest(this, form, "", 75, "iShareRecording");
            yield return tr.coroutine;

            if (ProductDownloaderBehaviour.WWWRHasError(tr))
            {
                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());

                UploadingNow = false;
                Uploader.SetActive(false);
                yield break;
            }

            tr.Dispose();
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(
            MixPanelEvents.RecordingShared,
            new Dictionary<string, string>()
            {
                    {"Email", userEmail},
                    {"Emails To", emailsTo},
                    {"Friend Emails To", friendEmailsTo},
                    {"Recording Name", ShareName},
                    {"Recording URL", RecServerURL},
                    {"Song Id", "" + SongId},
                    {"Score Id", "" + ScoreId},
                    {"sender", sender},
                    {"Scene", "Studio"},
                    {"Upload Time", Mathf.RoundToInt(Time.time - shareStartTime).ToString()}
            });

        // Success waits until the finish animation is nearly complete (VisualProgress at 99)
        // before the alert and closing. During this phase a non-forced cancel is ignored.
        CircleUploadPreloader.PlayFinishAnimation();
        yield return null;

        while (CircleUploadPreloader.VisualProgress < 99f)
        {
            yield return null;
        }

        NativeWrapper.ShowAlert(VOCABULARY.UploadSuccessfulTitle.Get(), VOCABULARY.RecordingUploadSuccessfulText.Get());

        UploadingNow = false;
        CloseMyself();
    }

    /// <summary>
    /// Sends the annotation sheet to regular recipients, then to friends. Each response adds the
    /// returned sheets to the current score, saves them locally and rebuilds the sheet popup. The
    /// spinner stays on until an error or the final close.
    /// </summary>
    IEnumerator ShareAnnotationsCoroutine(string sender, string emailsTo, string friendEmailsTo)
    {
        Preloader.SetActive(true);
        string userEmail = PlayerPrefs.GetString("UserEmail", "");
        AnnotationSynchronizerBehaviour asb = FindObjectOfType<AnnotationSynchronizerBehaviour>();
        StudioInitializerBehaviour sib = FindObjectOfType<StudioInitializerBehaviour>();

        if (!string.IsNullOrEmpty(emailsTo))
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "iShareAnnotationSheet");
            form.AddField("email", userEmail);
            form.AddField("emailsTo", emailsTo);
            form.AddField("sheetName", ShareName);
            form.AddField("sheetId", ShareId);
            form.AddField("sender", sender);

            MelvotraRequest tr = new MelvotraRequest(this, form, "", 75, "iShareAnnotationSheet");
            yield return tr.coroutine;

            if (ProductDownloaderBehaviour.WWWRHasError(tr))
            {
                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
                Preloader.SetActive(false);
                yield break;
            }

            Debug.Log("iShareAnnotationSheet:\n" + tr.Response);

            JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
            tr.Dispose();

            // The second top-level JSON value is a list of sheet entries, each turned into a sheet
            // object by the annotation synchronizer.
            for (int i = 0; i < json.list[1].list.Count; i++)
            {
                StudioDataHolderBehaviour.Instance.CurrentScore.AnnotationSheets.Add(asb.ExtractOneAnnotationSheet(json.list[1].list[i]));
            }

            ProductDownloaderBehaviour.Instance.SaveAnnotationsSheetsToLocalStorage(StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
            sib.CreateAnnotationSheetPopUp();
        }

        // One frame passes between the two requests.
        yield return null;

        if (!string.IsNullOrEmpty(friendEmailsTo))
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "iShareAnnotationSheet");
            form.AddField("email", userEmail);
            form.AddField("emailsTo", friendEmailsTo);
            form.AddField("sheetName", ShareName);
            form.AddField("sheetId", ShareId);
            form.AddField("sender", "friend");

            MelvotraRequest tr = new MelvotraRequest(this, form, "", 75, "iShareAnnotationSheet");
            yield return tr.coroutine;

            if (ProductDownloaderBehaviour.WWWRHasError(tr))
            {
                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
                Preloader.SetActive(false);
                yield break;
            }

            Debug.Log("iShareAnnotationSheet:\n" + tr.Response);

            JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));

            for (int i = 0; i < json.list[1].list.Count; i++)
            {
                StudioDataHolderBehaviour.Instance.CurrentScore.AnnotationSheets.Add(
                    asb.ExtractOneAnnotationSheet(json.list[1].list[i]));
            }

            ProductDownloaderBehaviour.Instance.SaveAnnotationsSheetsToLocalStorage(StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
            sib.CreateAnnotationSheetPopUp();
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(
            MixPanelEvents.AnnotationsShared,
            new Dictionary<string, string>()
            {
                    {"Email", userEmail},
                    {"Emails To", emailsTo},
                    {"Friend Emails To", friendEmailsTo},
                    {"Sheet Name", ShareName},
                    {"Sheet Id", "" + ShareId},
                    {"sender", sender}
            });

        NativeWrapper.ShowAlert(VOCABULARY.UploadSuccessfulTitle.Get(), VOCABULARY.AnnotationSheetUploadSuccessfulText.Get());
        CloseMyself();
    }

    /// <summary>
    /// Acts as a close button when no upload is running. During an upload it aborts the S3
    /// transfer, stops every coroutine of this panel and hides the overlay, but keeps the panel
    /// open.
    /// </summary>
    public void OnCancelUploadClick(bool forceCancel)
    {
        if (UploadingNow)
        {
            // A normal cancel does nothing once the finish animation has started, because the
            // share is already complete at that point.
            if (!forceCancel && CircleUploadPreloader.IsFinishingAnimation)
            {
                return;
            }

            if (awsS3Manager != null)
            {
                awsS3Manager.AbortUploadIfNeeded();
            }

            // Stopping all coroutines also stops the share coroutine, so no invite request is sent
            // after the cancel.
            StopAllCoroutines();

            UploadingNow = false;
            Uploader.SetActive(false);

            NativeWrapper.ShowAlert(VOCABULARY.UploadCanceledTitle.Get(), VOCABULARY.UploadCanceledText.Get());
        }
        else
        {
            CloseMyself();
        }
    }

    void Update()
    {
        if (Preloader.activeSelf)
        {
            // Keeps frames rendering while the spinner animates.
            BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
        }

        if (UploadingNow)
        {
            // Losing connectivity mid-upload triggers the same path as a user cancel, including
            // the cancelled alert.
            if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
            {
                OnCancelUploadClick(false);
                return;
            }
            if (awsS3Manager != null)
            {
                // Progress is polled each frame from the S3 manager and forwarded only when it
                // changes.
                var currentPercentage = awsS3Manager.PercentDone();

                if (currentPercentage != lastPercentage)
                {
                    Debug.Log("currentPercentage=" + currentPercentage);
                    CircleUploadPreloader.SetPercentage(currentPercentage);
                    lastPercentage = currentPercentage;
                }
            }
        }
    }

    /// <summary>
    /// Closes the panel through the shared popup manager, identified by this object's Canvas.
    /// </summary>
    public void CloseMyself()
    {
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }
}
