/*
 * Panel that collects a teacher's first name, last name and description and submits them for
 * verification. Submitting checks the fields, shows the main preloader, stores the name, posts a
 * form and, on a result of 1, marks the user as a verified teacher and records analytics; the
 * Profile panel then opens. Closing or skipping reports a non-teacher status, closes the panel and
 * may show the notification popup. Update maps Enter to submit and Tab or Shift+Tab to moving
 * focus between the three fields.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

public class TeacherVerificatorBehaviour : PanelBase
{
    [Header("UI")]
    public OrientationScaleBehaviour Scaler;
    public InputField FirstNameIF;
    public InputField LastNameIF;
    public InputField DescriptionIF;

    /// <summary>
    /// Static flag reset on every close.
    /// </summary>
    public static bool OpenedAfterRegistration = false;

    [ContextMenu("OnOpened")]
    override public void OnOpened()
    {
        base.OnOpened();
        Clear();

        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.TeacherVerificationOpened, null);

        UpdateLayout(true, true);
    }
    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged );
        if(Scaler != null)
        {
            Scaler.UpdateOrientation();
        }

    }

    public void Clear()
    {
        FirstNameIF.text = "";
        LastNameIF.text = "";
        DescriptionIF.text = "";
    }

    override public void OnClosed()
    {
        base.OnClosed();
        Debug.Log("TeacherVerificatorBehaviour OnClosed");

        OpenedAfterRegistration = false;
    }

    public void OnCloseClickedHandler()
    {
        SkipTeacherVerification();
    }


    public void SkipTeacherVerification()
    {
        ExternalAnalyticsManagerBehaviour.StartWebHookTeacherStatusCoroutine(false, "");
        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.TeacherVerificationSkipped, null);
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        // The notification popup is shown only when a request is needed and the popup has never
        // been flagged as shown.
        if (NotificationManagerBehaviour.IsRequestNeeded && PlayerPrefs.GetInt("IsNotificationPopupShown", 0) == 0)
        {
            BasicObjects.Instance.Shop.ShowNotificationPopup(new PurchaseSource(UILocation.AccountSetup, false));
        }
    }

    public void SubmitTeacherVerification()
    {
        // Spaces become underscores before the empty check, so a name of only spaces passes as
        // underscores. The description is not altered.
        var firstName = FirstNameIF.text.Replace(" ", "_");
        var lastName = LastNameIF.text.Replace(" ", "_");
        var description = DescriptionIF.text;

        if (firstName == "" || lastName == "" || description == "")
        {
            NativeWrapper.ShowAlert(VOCABULARY.IncorrectDataTitle.Get(), VOCABULARY.IncorrectDataText.Get());
            return;
        }

        StartCoroutine(SubmitTeacherVerificationCoroutine(firstName, lastName, description));
    }

    IEnumerator SubmitTeacherVerificationCoroutine(string firstName, string lastName, string description)
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
        // Waits for the end of the frame so the preloader is drawn before the work starts.
        yield return new WaitForEndOfFrame();

        // The name is saved before the request, so it is kept even when the request fails.
        PlayerPrefs.SetString("TeacherName", firstName + " " + lastName);
        PlayerPrefs.Save();

        WWWForm form = new WWWForm();
        form.AddField("action", "iVerifyTeacherStatus");
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("firstName", firstName);
        form.AddField("lastName", lastName);
        form.AddField("description", description);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 15f, "iVerifyTeacherStatus");
        yield return tr.coroutine;

        // On failure the preloader and this panel both close and the coroutine stops; the Profile
        // panel is not opened.
        if (tr.Result != UnityEngine.Networking.UnityWebRequest.Result.Success)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            BasicObjects.Instance.ScreenManager.ClosePanel(this);
            yield break;
        }

        // Reads the first element of the JSON response as a number. Only a rounded value of 1
        // counts as verified; any other value still goes on to the Profile panel with no status
        // change.
        int result = Mathf.RoundToInt(new JSONObject(tr.Response).list[0].n);
        tr.Dispose();

        if (result == 1)
        {
            PlayerPrefs.SetString("TecherVerificationStatus", "1");
            PlayerPrefs.Save();
            AccessManager.Instance.UserType = AccessManager.UserTypes.TeacherVerified;

            ExternalAnalyticsManagerBehaviour.StartWebHookTeacherStatusCoroutine(true, firstName + " " + lastName);
            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.TeacherVerified, new System.Collections.Generic.Dictionary<string, string>()
            {
                { "Email", BasicObjects.Instance.SettingsManager.GetUserEmail() },
                { "Name",  firstName + " " + lastName },
                { "Description", description }
            });
        }

        yield return new WaitForEndOfFrame();
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Profile);
        // Waits one frame so the Profile panel is open before the banner data and profile level
        // are refreshed.
        yield return null;

        BasicObjects.Instance.BannerManager.UpdateBannerData();
        BasicObjects.Instance.ScreenManager.Profile.OnLevelChanged();
    }

    void Update()
    {
        if (!IsOpened)
            return;

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            SubmitTeacherVerification();
        }

        if (Input.GetKeyUp(KeyCode.Tab))
        {
            // Only the left Shift key reverses the order. Focus does not wrap at either end of the
            // three fields.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (LastNameIF.isFocused)
                {
                    FirstNameIF.Select();
                    FirstNameIF.ActivateInputField();
                }
                else if (DescriptionIF.isFocused)
                {
                    LastNameIF.Select();
                    LastNameIF.ActivateInputField();
                }
            }
            else
            {
                if (FirstNameIF.isFocused)
                {
                    LastNameIF.Select();
                    LastNameIF.ActivateInputField();
                }
                else if (LastNameIF.isFocused)
                {
                    DescriptionIF.Select();
                    DescriptionIF.ActivateInputField();
                }
            }
        }
    }
}
