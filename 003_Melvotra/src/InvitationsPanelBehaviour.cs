/*
 * Runs the invite form for adding a student or a colleague. SetType picks the texts and resizes
 * the panel to fit the subtitle. The send button checks the input before SendInvitationCoroutine
 * posts the invitation, reports the result and records analytics. Closing always goes through
 * OnCloseClick, which also refreshes the connections panel if that panel is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class InvitationsPanelBehaviour : PanelBase
{
    public MyConnectionsPanelBehaviour MyConnectionsPanel;
    public ManagedUserType PopUpType;
    public PreloaderWithDelayBehaviour MyPreloader;

    /// <summary>
    /// Fixed height added to the measured subtitle height to give the panel's top offset.
    /// </summary>
    const float PanelMargins = 1089;
    public RectTransform PanelRect;
    public Text Title, Subtitle;
    public Text NamePlaceholder, EmailPlaceholder;
    public SearchInputFieldBehaviour NameIF, EmailIF;

    void Start()
    {

    }

    /// <summary>
    /// Every opening starts with empty fields and no preloader.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();
        ResetInputFields();
        MyPreloader.Disable();
    }

    void ResetInputFields()
    {
        NameIF.SetTextWithoutNotify("");
        EmailIF.SetTextWithoutNotify("");
    }

    /// <summary>
    /// Must be called before showing the panel. Student selects the student texts; any other type
    /// gets the colleague texts.
    /// </summary>
    public void SetType(ManagedUserType popUpType)
    {
        this.PopUpType = popUpType;

        Title.text = PopUpType == ManagedUserType.Student ? VOCABULARY.InviteStudent.Get() : VOCABULARY.InviteColleague.Get();
        Subtitle.text = PopUpType == ManagedUserType.Student ? VOCABULARY.InviteStudentTextRedesign.Get() : VOCABULARY.InviteColleagueTextRedesign.Get();

        NamePlaceholder.text = PopUpType == ManagedUserType.Student ? VOCABULARY.StudentName.Get() : VOCABULARY.ColleagueName.Get();
        EmailPlaceholder.text = PopUpType == ManagedUserType.Student ? VOCABULARY.StudentEmail.Get() : VOCABULARY.ColleagueEmail.Get();

        // Force a layout rebuild so the subtitle's rect height reflects the new text before it is
        // used for the panel size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(TransformUtils.GetRectTransform(Subtitle));
        PanelRect.offsetMax = new Vector2(PanelRect.offsetMax.x, TransformUtils.GetRectTransform(Subtitle).rect.height + PanelMargins);
    }

    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        // Reopens and reloads the connections panel's data, so a newly invited connection can
        // appear.
        if (MyConnectionsPanel.IsOpened)
        {
            MyConnectionsPanel.OnOpened();
            MyConnectionsPanel.SetData(MyConnectionsPanel.UserEmail, MyConnectionsPanel.PopUpType);
        }
    }

    public void OnSendInvitationButtonClick()
    {
        string tEmail = EmailIF.Input.text;
        string tName = NameIF.Input.text;

        if (!tEmail.Contains("@") || !tEmail.Contains(".") || tEmail.Length < 5 || tEmail == PlayerPrefs.GetString("UserEmail"))
        {
            NativeWrapper.ShowAlert(VOCABULARY.IncorrectData.Get(), VOCABULARY.EnterValidEmail.Get());
            return;
        }

        if (String.IsNullOrEmpty(tName.Trim()))
        {
            NameIF.SetTextWithoutNotify("");
            NativeWrapper.ShowAlert(VOCABULARY.IncorrectData.Get(), VOCABULARY.EnterValidName.Get());
            return;
        }

        StartCoroutine(SendInvitationCoroutine(tEmail, tName, false));
    }

    /// <summary>
    /// Fields are cleared as soon as sending starts. The resending flag is passed straight on to
    /// the external webhook calls.
    /// </summary>
    IEnumerator SendInvitationCoroutine(string email, string name, bool resending = false)
    {
        MyPreloader.StartWithDelay(PreloaderDelayType.NoDelay);
        EmailIF.SetTextWithoutNotify("");
        NameIF.SetTextWithoutNotify("");

        // Students are invited with teacher and student fields. Any other type is sent as a friend
        // request.
        string action = (this.PopUpType == ManagedUserType.Student) ? "iSendInvitation" : "iSendFriendRequest";
        MelvotraWWWForm form = new MelvotraWWWForm(action);

        if (this.PopUpType == ManagedUserType.Student)
        {
            form.AddField("teacherEmail", BasicObjects.Instance.SettingsManager.GetUserEmail());
            form.AddField("studentEmail", email);
            form.AddField("studentName", name);
        }
        else
        {
            form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
            form.AddField("friendEmail", email);
            form.AddField("friendName", name);
        }

        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 15, action);
        yield return tr.coroutine;

        // On transport failure the panel stays open, so the user can try again.
        if (tr.Result != UnityWebRequest.Result.Success)
        {
            Debug.Log(tr.Error);
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
            MyPreloader.FadeOutAndDisable();
            yield break;
        }

        JSONObject response = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response), -2);

        int friendId = 0;
        // For friend requests a second reply element, if present, is read as the new friend id for
        // the colleague webhook; otherwise 0 is used.
        if (PopUpType == ManagedUserType.Friend && response.list.Count > 1)
        {
            friendId = Mathf.RoundToInt(response.list[1].n);
        }

        // The first reply element is a numeric status, and only the value 1 counts as success.
        bool wasSuccessfull = Mathf.RoundToInt(response.list[0].n) == 1;
        tr.Dispose();

        if (wasSuccessfull)
        {
            // Finished successfully
            ResetInputFields();
            NativeWrapper.ShowAlert(VOCABULARY.InvSuccessTitle.Get(),
                PopUpType == ManagedUserType.Friend ? VOCABULARY.InvFriendSuccessText.Get() : VOCABULARY.InvSuccessText.Get());

            // Tracking
            // Check if student or colleage and set tracking accordingly.
            if (PopUpType == ManagedUserType.Student)
            {
                ExternalAnalyticsManagerBehaviour.StartWebHookStudentCoroutine(PlayerPrefs.GetString("TeacherName"), email, resending);
            }
            else
            {
                ExternalAnalyticsManagerBehaviour.StartWebHookColleagueCoroutine(email, resending, friendId);
            }
            // Tracking
            if (PopUpType == ManagedUserType.Friend)
            {
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ColleagueInvited, new Dictionary<string, string>() {
                    {"ColleagueInvited email", email },
                    {"Teacher email", PlayerPrefs.GetString("UserEmail") },
                    {"Teacher name", PlayerPrefs.GetString("TeacherName") },
                });
            }
            else
            {
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.StudentInvited, new Dictionary<string, string>() {
                    {"Student email", email },
                    {"Teacher email", PlayerPrefs.GetString("UserEmail") },
                    {"Teacher name", PlayerPrefs.GetString("TeacherName") },
                });
            }
        }
        else
        {
            // A reply that arrives but has a status other than 1 shows the same generic alert as a
            // network error.
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
        }

        MyPreloader.FadeOutAndDisable();
        // Closes and refreshes the connections panel after both success and a rejected reply.
        OnCloseClick();
    }
}
