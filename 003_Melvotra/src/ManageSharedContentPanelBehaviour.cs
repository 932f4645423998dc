/*
 * Drives a popup that lists the people the signed-in user shares content with. A verified teacher
 * sees students, or colleagues when the static ColleaguesModeOn flag is set, and a student sees
 * teachers. OnOpened resets the view and starts one fetch coroutine, which posts a form, turns
 * each JSON entry into a ManagedUserLineBehaviour under Content, sorts the lines by name and calls
 * ResetContentLines. ResetContentLines is the one layout pass: it applies the filter, stacks the
 * visible lines and decides what to show when nothing is listed. Edit mode, deletion and search
 * all end by calling it again, and OnClosed stops coroutines and destroys every line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;


public class ManageSharedContentPanelBehaviour : MonoBehaviour
{
    public MyCabinetMenuBehaviour MyCabinetMenu;
    public FoldersManagerBehaviour FoldersManager;
    public SendInvitationPanelBehaviour SendInvitationsPanel;

    public GameObject Preloader;

    public Text TitleText;
    public RectTransform Content;
    public InputField FilterIF;
    public Text NoUsersText;
    public GameObject NoUsersInviteButtonGO;
    public GameObject NoUsersClearButtonGO;
    public ManagedUserLineBehaviour ManagedUserLinePrefab;

    public GameObject InviteStudentsButton;
    public GameObject InviteColleaguesButton;
    public GameObject EditModeButton;
    public GameObject EditModeTopBlocker;
    public GameObject EditModeTopBlockerStudentText;
    
    /// <summary>
    /// Set by OnOpenEditModeClick and cleared by OnCloseEditModeClick and OnOpened; while it is
    /// true, CloseMyself leaves edit mode instead of closing the popup.
    /// </summary>
    public bool IsInEditMode = false;
    /// <summary>
    /// Every ResetContentLines call reads this and resets it to false. It only matters when a
    /// teacher's list is empty: true sends the teacher back to My Account instead of opening the
    /// invitation popup.
    /// </summary>
    public bool RedirectFromInsvitations = false;
    /// <summary>
    /// Static, so it keeps its value between openings until OnClosed clears it. It chooses the
    /// colleague fetch, the remove action and the edit-mode text, and it is copied to
    /// SendInvitationPanelBehaviour when inviting.
    /// </summary>
    public static bool ColleaguesModeOn = false;
    public void OnOpened()
    {
        // The preloader stays up until a fetch coroutine finishes; Update keeps requesting renders
        // while it is active.
        Preloader.SetActive(true);
        ClearContent();
        ClearFilterText();
        NoUsersText.gameObject.SetActive(false);
        EditModeTopBlocker.SetActive(false);
        IsInEditMode = false;
        // The user type decides which list is fetched and which buttons appear; any other type
        // closes the popup at once.
        if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
        {
            if (!ColleaguesModeOn)
            {
                InviteStudentsButton.SetActive(true);
                InviteColleaguesButton.SetActive(false);
                EditModeButton.SetActive(true);
                StartCoroutine(FetchStudentsCoroutine());
            }
            else
            {
                InviteColleaguesButton.SetActive(true);
                InviteStudentsButton.SetActive(false);
                EditModeButton.SetActive(true);
                StartCoroutine(FetchColleaguessCoroutine());
            }


        }
        else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
        {
            InviteColleaguesButton.SetActive(false);
            InviteStudentsButton.SetActive(false);
            EditModeButton.SetActive(false);
            StartCoroutine(FetchTeachersCoroutine());
        }
        else
        {
            CloseMyself();
            return;
        }
    }

    private IEnumerator FetchColleaguessCoroutine()
    {
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>
            .Instance.TrackEvent(MixPanelEvents.SharedContentPopupOpened, new Dictionary<string, string>()
            {
                { "Email", PlayerPrefs.GetString("UserEmail","")}, 
                { "Account Type", "Teacher"},
            });
        TitleText.text = VOCABULARY.ManageColleaguesTitle.Get();

        WWWForm form = new WWWForm();
        form.AddField("action", "iGetFriends");
        form.AddField("email", PlayerPrefs.GetString("UserEmail",""));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("includeAnnotationSheetsSharedByMe", 1);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15, "iGetFriends");
        yield return tr.coroutine;


        // On a failed request the user gets a network alert and is sent back to My Account, so no
        // lines are built.
        if (ProductDownloaderBehaviour.WWWRHasError(tr, true))
        {
            Debug.Log("iGetFriends error: " + tr.Error);
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            OnBackToMyAccountClick();
            yield break;
        }
        string jsonStr = DownloadManager.FixCharacterEncoding(tr.Response);
        JSONObject getStudentsJson = new JSONObject(jsonStr);

        // The second top-level element holds the users. Each user is a positional array: 0 email,
        // 1 picture version number, 2 name, 3 picture.
        JSONObject list = getStudentsJson.list[1];

        Debug.Log("iGetFriends:\n" + tr.Response);

        int index = 1;
        UserLines = new List<ManagedUserLineBehaviour>();
        for (int i = 0; i < list.list.Count; i++)
        {
            ManagedUserLineBehaviour cln = Instantiate(ManagedUserLinePrefab);
            cln.MyRect.SetParent(Content);
            cln.MyRect.localScale = Vector3.one;
            cln.MyRect.localPosition = Vector3.zero;
            // This index-based position is temporary; ResetContentLines repositions every line
            // after sorting and filtering.
            cln.MyRect.anchoredPosition = new Vector2(0, - i * cln.MyRect.sizeDelta.y );

            // A blank name, or one that is only a comma, gets a numbered placeholder. The index
            // counts only these, so the second unnamed colleague gets 2 wherever it sits in the
            // list.
            string name = list[i].list[2].str.Trim() == "" || list[i].list[2].str.Trim() == "," ? VOCABULARY.Colleague_0.Get() + (index++).ToString() + VOCABULARY.Colleague_1.Get() : list[i].list[2].str.Trim();
            string email = list[i].list[0].str;
            string pic = list[i].list[3].str;
            bool isPictureExists = !string.IsNullOrEmpty(pic);
            int picVersion = Mathf.RoundToInt(list[i].list[1].n);

            cln.Set(name, email, picVersion, isPictureExists, pic, ManagedUserType.Friend, this);
            UserLines.Add(cln);
        }
        // Sorting by Name puts placeholders and real names in one order. Only UserLines is
        // reordered; positions come from the ResetContentLines call below.
        UserLines.Sort((x, y) => x.Name.CompareTo(y.Name));
        tr.Dispose();
        ResetContentLines();

        Preloader.SetActive(false);
    }
    
    /// <summary>
    /// Same flow as the colleague fetch, with action iGetInvitations, the same field positions and
    /// lines tagged ManagedUserType.Student.
    /// </summary>
    private IEnumerator FetchStudentsCoroutine()
    {
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>
            .Instance.TrackEvent(MixPanelEvents.SharedContentPopupOpened, new Dictionary<string, string>()
            {
                { "Email", PlayerPrefs.GetString("UserEmail","")}, 
                { "Account Type", "Teacher"},
            });
        TitleText.text = VOCABULARY.ManageStudentsTitle.Get();

        WWWForm form = new WWWForm();
        form.AddField("action", "iGetInvitations");
        form.AddField("email", PlayerPrefs.GetString("UserEmail",""));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("includeAnnotationSheetsSharedByMe", 1);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15, "iGetInvitations");
        yield return tr.coroutine;


        if (ProductDownloaderBehaviour.WWWRHasError(tr, true))
        {
            Debug.Log("iGetInvitations error: " + tr.Error);
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            OnBackToMyAccountClick();
            yield break;
        }
        string jsonStr = DownloadManager.FixCharacterEncoding(tr.Response);
        JSONObject getStudentsJson = new JSONObject(jsonStr);

        JSONObject list = getStudentsJson.list[1];

        int index = 1;
        UserLines = new List<ManagedUserLineBehaviour>();
        for (int i = 0; i < list.list.Count; i++)
        {
            ManagedUserLineBehaviour cln = Instantiate(ManagedUserLinePrefab);
            cln.MyRect.SetParent(Content);
            cln.MyRect.localScale = Vector3.one;
            cln.MyRect.localPosition = Vector3.zero;
            cln.MyRect.anchoredPosition = new Vector2(0, - i * cln.MyRect.sizeDelta.y );

            // Only an empty name is replaced here; two unnamed students become the Student word
            // followed by 1 and 2.
            string name = list[i].list[2].str.Trim() == "" ? VOCABULARY.Student.Get() + " " + (index++).ToString() : list[i].list[2].str.Trim();
            string email = list[i].list[0].str;
            string pic = list[i].list[3].str;
            bool isPictureExists = !string.IsNullOrEmpty(pic);
            int picVersion = Mathf.RoundToInt(list[i].list[1].n);

            cln.Set(name, email, picVersion, isPictureExists, pic, ManagedUserType.Student, this);
            UserLines.Add(cln);
        }
        UserLines.Sort((x, y) => x.Name.CompareTo(y.Name));
        tr.Dispose();
        ResetContentLines();

        Preloader.SetActive(false);
    }

    /// <summary>
    /// Student view, action iGetMyTeachers. Teacher entries are shorter (0 email, 1 name, 2
    /// picture) and carry no picture version, so every line is given version 1.
    /// </summary>
    private IEnumerator FetchTeachersCoroutine()
    {
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>
            .Instance.TrackEvent(MixPanelEvents.SharedContentPopupOpened, new Dictionary<string, string>()
            {
                { "Email", PlayerPrefs.GetString("UserEmail","")}, 
                { "Account Type", "Student"},
            });
        TitleText.text = VOCABULARY.ManageTeachersTitle.Get();

        WWWForm form = new WWWForm();
        form.AddField("action", "iGetMyTeachers");
        form.AddField("email", PlayerPrefs.GetString("UserEmail",""));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("includeAnnotationSheetsSharedByMe", 1);
        
        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15, "iGetMyTeachers");
        yield return tr.coroutine;


        if (ProductDownloaderBehaviour.WWWRHasError(tr, true))
        {
            Debug.Log("iGetMyTeachers error: " + tr.Error);
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            OnBackToMyAccountClick();
            yield break;
        }
        string jsonStr = DownloadManager.FixCharacterEncoding(tr.Response);
        JSONObject getStudentsJson = new JSONObject(jsonStr);

        JSONObject list = getStudentsJson.list[1];

        Debug.Log("iGetMyTeachers: " + list);
        
        int index = 1;
        UserLines = new List<ManagedUserLineBehaviour>();
        for (int i = 0; i < list.list.Count; i++)
        {
            ManagedUserLineBehaviour cln = Instantiate(ManagedUserLinePrefab);
            cln.MyRect.SetParent(Content);
            cln.MyRect.localScale = Vector3.one;
            cln.MyRect.localPosition = Vector3.zero;
            cln.MyRect.anchoredPosition = new Vector2(0, - i * cln.MyRect.sizeDelta.y );

            string name = list[i].list[1].str.Trim() == "" ? VOCABULARY.Teacher.Get() + " " + (index++).ToString() : list[i].list[1].str.Trim();
            string email = list[i].list[0].str;
            string pic = list[i].list[2].str;
            bool isPictureExists = !string.IsNullOrEmpty(pic);
            
            cln.Set(name, email, 1, isPictureExists, pic, ManagedUserType.Teacher, this);
            UserLines.Add(cln);
        }
        UserLines.Sort((x, y) => x.Name.CompareTo(y.Name));
        tr.Dispose();
        ResetContentLines();

        Preloader.SetActive(false);
    }

    public void ClearFilterText()
    {
        FilterIF.text = "";
    }
    public void ResetContentLines()
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(.55f);
        float h = 0;
        string flt = SETTINGS.ProcessSearch(FilterIF.text);
        foreach (ManagedUserLineBehaviour line in UserLines)
        {
            if (SETTINGS.ProcessSearch(line.NameText.text).Contains(flt) || SETTINGS.ProcessSearch(line.Email).Contains(flt))
            {
                line.gameObject.SetActive(true);
                line.MyRect.anchoredPosition = new Vector2(0, -h);
                line.ResetItem();
                h += line.GetHeight();
            }
            else
            {
                line.gameObject.SetActive(false);
            }
        }

        Content.sizeDelta = new Vector2(Content.sizeDelta.x, h);

        // An empty UserLines means nobody came back from the server, or the last line was deleted;
        // it does not mean the filter hid everyone. A teacher then goes to the invitation popup,
        // or back to My Account when arriving from the invitations, and a student's popup closes.
        if (UserLines.Count == 0)
        {
            if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
            {
                if (RedirectFromInsvitations)
                {
                    RedirectFromInsvitations = false;
                    OnBackToMyAccountClick();
                }
                else
                {
                    RedirectFromInsvitations = false;
                    OnSendStudentInvitationsClick();
                }
            }
            else
            {
                RedirectFromInsvitations = false;
                CloseMyself();
            }
        }
        else
        {
            RedirectFromInsvitations = false;
            // Lines exist but none passed the filter, so the total height is 0. Teachers get the
            // invite button; everyone else gets the clear button and a message with the processed
            // filter in bold.
            if (h < 1)
            {
                NoUsersText.gameObject.SetActive(true);
                if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
                {
                    NoUsersInviteButtonGO.SetActive(true);
                    NoUsersClearButtonGO.SetActive(false);
                    NoUsersText.text = VOCABULARY.EmptyTeacherList1.Get();
                }
                else
                {
                    NoUsersInviteButtonGO.SetActive(false);
                    NoUsersClearButtonGO.SetActive(true);
                    NoUsersText.text = VOCABULARY.EmptyStudentList1.Get() + "<b>" + flt + "</b>" + VOCABULARY.EmptyStudentList2.Get();
                }
            }
            else
            {
                NoUsersText.gameObject.SetActive(false);
            }
        }


    }

    /// <summary>
    /// Copies the colleague or student mode into the invitation panel's own static flag before
    /// opening it, and hands the panel this popup's Animator as BackButtonPopUp.
    /// </summary>
    public void OnSendStudentInvitationsClick()
    {
        SendInvitationPanelBehaviour.ColleaguesModeOn = ColleaguesModeOn;
        MyCabinetMenu.OpenStudentInvitationsPopUp();
        SendInvitationsPanel.BackButtonPopUp = GetComponent<Animator>();
    }

    public void OnOpenEditModeClick()
    {
        IsInEditMode = true;
        EditModeTopBlocker.SetActive(true);
        // Colleague mode writes EditColleagueName into this same Text, so student mode re-runs the
        // attached TranslateBehaviour's Awake instead of setting the text directly.
        if (!ColleaguesModeOn) {
            EditModeTopBlockerStudentText.GetComponent<TranslateBehaviour>().Awake();
        } else {
            EditModeTopBlockerStudentText.GetComponent<Text>().text = VOCABULARY.EditColleagueName.Get();
        }
        foreach (var line in UserLines)
        {
            line.SwitchToEditMode();
        }
        // Each line's mode is switched before the relayout, so ResetContentLines stacks the lines
        // in their new state.
        ResetContentLines();
    }
    public void OnCloseEditModeClick()
    {
        IsInEditMode = false;
        EditModeTopBlocker.SetActive(false);
        foreach (var line in UserLines)
        {
            line.SwitchToRegularMode();
        }
        ResetContentLines();
    }

    /// <summary>
    /// Also the error exit of every fetch: it closes the current popup and opens My Account through
    /// the cabinet menu.
    /// </summary>
    public void OnBackToMyAccountClick()
    {
        BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
        MyCabinetMenu.OnMyAccountButtonClick();
    }
    /// <summary>
    /// In edit mode the first close only leaves edit mode; a second call closes the popup.
    /// </summary>
    public void CloseMyself()
    {
        if (IsInEditMode)
        {
            OnCloseEditModeClick();
        }
        else
        {
            BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
        }
    }
    /// <summary>
    /// Lines in display order after sorting. ClearContent replaces the list and
    /// DeleteStudentCoroutine removes entries one at a time.
    /// </summary>
    List<ManagedUserLineBehaviour> UserLines = new List<ManagedUserLineBehaviour>();
    void ClearContent()
    {
        foreach (var line in UserLines)
        {
            // Line coroutines are stopped first, so no pending work runs against lines that are
            // about to be destroyed.
            line.StopAllCoroutines();
            line.ClearSharedDataItems();
        }
        // DestroyImmediate is needed here: Destroy is deferred to the end of the frame, so
        // childCount would never drop and the loop would never end.
        while (Content.childCount > 0)
        {
            DestroyImmediate(Content.GetChild(0).gameObject);
        }
        UserLines = new List<ManagedUserLineBehaviour>();
    }
    
    public void OnClosed()
    {
        // Clearing the static flag makes the next opening default to students unless the flag is
        // set again before OnOpened.
        ColleaguesModeOn = false;
        StopAllCoroutines();
        ClearContent();
    }
    public void OnSearchClick()
    {
        ResetContentLines();
    }

    public void DeleteStudent(ManagedUserLineBehaviour toDelete)
    {
        StartCoroutine(DeleteStudentCoroutine(toDelete));
    }
    /// <summary>
    /// Removes a student, or a colleague in colleague mode, by posting iRemoveStudent with
    /// studentEmail or iRemoveFriend with friendEmail.
    /// </summary>
    IEnumerator DeleteStudentCoroutine(ManagedUserLineBehaviour toDelete)
    {
        Preloader.SetActive(true);
        WWWForm form = new WWWForm();
        var action = ColleaguesModeOn ? "iRemoveFriend" : "iRemoveStudent";
        form.AddField("action", action);
        form.AddField("email", PlayerPrefs.GetString("UserEmail",""));
        form.AddField(ColleaguesModeOn ? "friendEmail" : "studentEmail", toDelete.Email);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15, action);
        yield return tr.coroutine;

        // On failure the line stays in place and only an alert is shown.
        if (ProductDownloaderBehaviour.WWWRHasError(tr, true))
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
        }

        else
        {

            Debug.Log(action+": " + tr.Response);

            // The line leaves UserLines before the relayout, so its space closes up. Removing the
            // last line empties the list, which triggers the empty-list redirect in
            // ResetContentLines.
            UserLines.Remove(toDelete);
            Destroy(toDelete.gameObject);
            ResetContentLines();
        }

        tr.Dispose();
        Preloader.SetActive(false);

    }

    /// <summary>
    /// While the preloader is visible, a render is requested from FrameRateManager every frame;
    /// ResetContentLines makes the same call once per layout.
    /// </summary>
    public void Update()
    {
        if (Preloader.activeSelf)
        {
            BasicObjects.Instance.FrameRateManager.RequestRender(.55f);
        }
    }
}
