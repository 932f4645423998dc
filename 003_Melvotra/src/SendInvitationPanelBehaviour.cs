/*
 * Runs an invitation popup that sends either a student invitation or a colleague friend request,
 * chosen by the static ColleaguesModeOn flag, which callers set before OnOpened. OnOpened sets the
 * texts for the mode. The send button validates the email and name, and a coroutine then posts a
 * form, parses the reply and shows an alert. On success it clears the inputs and fires webhook and
 * analytics calls, and in colleague mode a finished request navigates back. Update keeps frames
 * rendering while the preloader is shown.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SendInvitationPanelBehaviour : MonoBehaviour
{
    public Animator BackButtonPopUp;//Animator that will open when back button is clicked

    public GameObject LocalPreloader;

    public InputField EmailIF;
    public InputField StudentNameIF;
    public GameObject NameBackground;

    public Text Title;
    public Text MainText;
    public Text NamePlaceholder;
    public Text EmailPlaceholder;


    /// <summary>
    /// Static, so it outlives the panel; CloseMyself resets it to false, but OnBackButtonClick does
    /// not.
    /// </summary>
    public static bool ColleaguesModeOn = false;

    public void OnOpened()
    {
        LocalPreloader.SetActive(false);

        ResetInputFields();

        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.StudentInvitationsOpened);

        Title.text = ColleaguesModeOn ? VOCABULARY.InviteYourColleague.Get() : VOCABULARY.InviteYourStudents.Get();
        MainText.text = ColleaguesModeOn ? VOCABULARY.InviteColleaguesText.Get() : VOCABULARY.InviteStudentsText.Get();
        if (ColleaguesModeOn)
        {
            NamePlaceholder.text = VOCABULARY.ColleagueName.Get();
            EmailPlaceholder.text = VOCABULARY.ColleagueEmail.Get();
        }
        else
        {
            // In student mode the placeholders are not set here; Awake is run again on their
            // TranslateBehaviour components instead.
            NamePlaceholder.GetComponent<TranslateBehaviour>().Awake();
            EmailPlaceholder.GetComponent<TranslateBehaviour>().Awake();
        }
    }

    void ResetInputFields()
    {
        EmailIF.text = "";
        StudentNameIF.text = "";
    }

    public void OnSendInvitationButtonClick()
    {
        string email = EmailIF.text;
        string name = StudentNameIF.text;

        if (!email.Contains("@") || !email.Contains(".") || email.Length < 5 || (email == PlayerPrefs.GetString("UserEmail", "")))
        {
            NativeWrapper.ShowAlert(VOCABULARY.IncorrectData.Get(), VOCABULARY.EnterValidEmail.Get());
            return;
        }

        // A name made only of whitespace is rejected, and the field is cleared.
        if (string.IsNullOrEmpty(name.Trim()))
        {
            StudentNameIF.text = "";
            NativeWrapper.ShowAlert(VOCABULARY.IncorrectData.Get(), VOCABULARY.EnterValidName.Get());
            return;
        }

        // resending is false for every send started from this button.
        StartCoroutine(SendInvitationCoroutine(email, name, false));
    }

    IEnumerator SendInvitationCoroutine(string email, string name, bool resending)
    {
        LocalPreloader.SetActive(true);
        // The email field is emptied before the request, and a failed request does not refill it.
        EmailIF.text = "";
        // Waiting for the end of the frame lets the preloader be drawn before the request is
        // built.
        yield return new WaitForEndOfFrame();

        WWWForm form = new WWWForm();
        string action = ColleaguesModeOn ? "iSendFriendRequest" : "iSendInvitation";
        form.AddField("action", action);
        // Field names differ by mode: invitations send teacher and student fields, friend requests
        // send email and friend fields, and the user's own email comes from PlayerPrefs.
        if (!ColleaguesModeOn)
        {
            form.AddField("teacherEmail", PlayerPrefs.GetString("UserEmail", ""));
            form.AddField("studentEmail", email);
            form.AddField("studentName", name);
        }
        else
        {
            form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
            form.AddField("friendEmail", email);
            form.AddField("friendName", name);
        }

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15f, action);
        yield return tr.coroutine;

        // Any result other than Success ends the coroutine here, so in colleague mode the panel
        // does not navigate back after a network failure.
        if (tr.Result != UnityWebRequest.Result.Success)
        {
            Debug.Log(tr.Error);

            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
            LocalPreloader.SetActive(false);
            yield break;
        }

        JSONObject jsonObject = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));

        var ingredientsDownloadedFromColleague = 0;
        // In colleague mode a second reply value, when present, is rounded and passed on as
        // ingredientsDownloadedFromColleague; otherwise 0 is passed.
        if (ColleaguesModeOn && jsonObject.list.Count > 1)
        {
            ingredientsDownloadedFromColleague = Mathf.RoundToInt(jsonObject.list[1].n);
        }

        // Success means the first reply number rounds to 1. For example 1.0 succeeds, while 0
        // shows the failure alert.
        bool serverResponse = Mathf.RoundToInt(jsonObject.list[0].n) == 1;

        tr.Dispose();

        if (serverResponse)
        {
            ResetInputFields();

            NativeWrapper.ShowAlert(VOCABULARY.InvSuccessTitle.Get(), ColleaguesModeOn ? VOCABULARY.InvFriendSuccessText.Get() : VOCABULARY.InvSuccessText.Get());

            if(!ColleaguesModeOn)
                ExternalAnalyticsManagerBehaviour.StartWebHookStudentCoroutine(PlayerPrefs.GetString("TeacherName", ""), email, resending);
            else
                ExternalAnalyticsManagerBehaviour.StartWebHookColleagueCoroutine(email, resending, ingredientsDownloadedFromColleague);

            if (ColleaguesModeOn)
                Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ColleagueInvited, new Dictionary<string, string>() { { "ColleagueInvited email", email }, { "Teacher email", PlayerPrefs.GetString("UserEmail", "") }, { "Teacher name", PlayerPrefs.GetString("TeacherName", "") } });
            else
                Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.StudentInvited, new Dictionary<string, string>() { { "Student email", email }, { "Teacher email", PlayerPrefs.GetString("UserEmail", "") }, { "Teacher name", PlayerPrefs.GetString("TeacherName", "") } });
        }
        else
        {
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
        }

        LocalPreloader.SetActive(false);

        // Colleague mode navigates back after both a successful and a refused reply.
        if (ColleaguesModeOn)
            OnBackButtonClick();
    }

    public void CloseMyself()
    {
        ColleaguesModeOn = false;
        BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
    }

    /// <summary>
    /// When the back target has a ManageSharedContentPanelBehaviour, the mode is copied into its
    /// static flag before the popup opens, and RedirectFromInsvitations is set after it opens.
    /// Without a target, the current popup closes.
    /// </summary>
    public void OnBackButtonClick()
    {
        if (BackButtonPopUp != null)
        {
            var manageScript = BackButtonPopUp.GetComponent<ManageSharedContentPanelBehaviour>();
            if (manageScript != null)
            {
                ManageSharedContentPanelBehaviour.ColleaguesModeOn = ColleaguesModeOn;
            }
            BasicObjects.Instance.ScreenManager.OpenPopup(BackButtonPopUp);

            if (manageScript != null)
                manageScript.RedirectFromInsvitations = true;
        }
        else
        {
            BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
        }
    }

    /// <summary>
    /// While the preloader is visible, a render is requested every frame.
    /// </summary>
    public void Update()
    {
        if (LocalPreloader.activeSelf)
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
    }
}
