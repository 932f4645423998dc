/*
 * Finishes account setup once the user has picked styles: it sends the chosen style ids to the
 * server together with the stored instrument ids, then, on success, resets local user state and
 * rebuilds the main screens. CompleteRegistration starts the coroutine, which reads
 * SelectedUserLevel, SelectedInstrumentId and SelectedSubInstrumentId at its start; a level of -1
 * marks a teacher. A preloader covers the screen from the request until the outcome is handled,
 * and each outcome is reported as an analytics event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class CompleteRegistrationBehaviour : MonoBehaviour
{
    public MyCabinetMenuBehaviour MyCabinetMenu;
    public SelectStylesPanelBehaviour SelectStylesPanel;
    public Button DoneButton;
    public Color DoneButtonDisabledTextColor;
    public GridLayoutGroup InstrumentsGrid;
    public Animator InstructionsPanel;
    public Animator NewPurchasesPanel;
    public RectTransform ChooseInstrumentsScroll;
    public ScrollRect InstrumentsScroll;
    public ToggleGroup InstrumentsToggleGroup;
    public ToggleGroup UserLevelsToggleGroup;
    public GameObject InstrumentSelectionBorders;

    private int SelectedInstrumentTileNumber = -1;
    private int SelectedLevelTileNumber = -1;
    public int SelectedInstrumentId = -1;
    public int SelectedSubInstrumentId = -1;
    /// <summary>
    /// Starts at -2. Only -1 is singled out below, where it maps to a non-verified teacher account;
    /// every other value becomes a student.
    /// </summary>
    public int SelectedUserLevel = -2;
    private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);
    private bool DeviceIsLandscape = false;

    /// <summary>
    /// Fire-and-forget entry point. The coroutine runs on this component, so disabling or
    /// destroying its GameObject stops it partway.
    /// </summary>
    public void CompleteRegistration()
    {
        StartCoroutine(CompleteRegistrationCoroutine());
    }

    /// <summary>
    /// Style ids sent to the server. It must be non-null, since string.Join throws on a null
    /// collection.
    /// </summary>
    public List<int> SelectedStyles;

    public IEnumerator CompleteRegistrationCoroutine()
    {
        // Selections are copied into locals up front. Changes to the public fields while the
        // request is pending therefore do not affect the analytics or the user type set after it.
        var userLevelId = SelectedUserLevel;
        var newInstrumentId = SelectedInstrumentId;
        var newSubInstrumentId = SelectedSubInstrumentId;
        var email = BasicObjects.Instance.SettingsManager.GetUserEmail();

        // Set before the network check, so the teacher flag stays raised even when the coroutine
        // exits for a missing connection.
        if (userLevelId == -1) // select "teacher" from Select Profile panel
        {
            TeacherVerificatorBehaviour.OpenedAfterRegistration = true;
        }

        // No preloader has been opened yet, so this early exit needs only the alert.
        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.NoInternetConnection.Get());
            yield break;
        }
        // Style ids are joined with the configured separator. For ids 4 and 9 the field holds "4",
        // the separator, then "9"; an empty list yields an empty string.
        string SetStyles = string.Join(new string(SETTINGS.Separator), SelectedStyles);

        // The instrument fields come from the stored settings, not from SelectedInstrumentId or
        // SelectedSubInstrumentId. Those selections feed only the analytics calls on success.
        MelvotraWWWForm twwwf = new MelvotraWWWForm("iSetUserPreferredStyles");
        twwwf.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        twwwf.AddField("instrument", BasicObjects.Instance.SettingsManager.GetUserInstrumentId());
        twwwf.AddField("subInstrument", BasicObjects.Instance.SettingsManager.GetUserSubInstrumentId());
        twwwf.AddField("styles", SetStyles);

        if (debug.IsVerbose)
            Debug.Log(twwwf.Serialize());

        MelvotraRequest tr = new MelvotraRequest(this, twwwf.Form, "", 15f,
            "iSetUserPreferredStyles");

        // The preloader stays open across the wait. It is closed on the failure path, and on the
        // success path after the screens reload.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
        yield return tr.coroutine;

        string error;

        // A null result means the response could not be read as an error-free JSON object. The
        // failure event name then depends on whether the flow was sign-up or login.
        if (ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out error,
                verbose: debug.IsVerbose, hideNoInternetMessage: false) == null)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.NoInternetConnection.Get());

            var eventName = AuthenticationPanelBehaviour.IsRegistration
                ? MixPanelEvents.SignUpFail
                : MixPanelEvents.LoginFail;

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(eventName, new Dictionary<string, string>()
            {
                ["Email"] = email,
                ["Platform"] = AuthenticationPanelBehaviour.CurrentSocialPlatform.ToString(),
                ["Reason"] = "Styles Configuration Failed"
            });
            Debug.Log("CompleteRegistrationBehaviour/CompleteRegistrationCoroutine Error: " + tr.Error);
            tr.Dispose();
        }
        else
        {
            tr.Dispose();

            if (debug.IsVerbose)
            {
                Debug.Log($"iSetUserPreferredStyles:\n{error}");
            }

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
                MixPanelEvents.ForcedTutorialFinished,
                new Dictionary<string, string>
                {
                    ["Action"] = "Registration",
                    ["Total time"] = Time.time.ToString(CultureInfo.InvariantCulture)
                });

            ExternalAnalyticsManagerBehaviour.SetFirebaseUserSuccessfulLogin(PlayerPrefs.GetString("UserEmail"),
                newInstrumentId, userLevelId, true);

            ExternalAnalyticsManagerBehaviour.TrackAppsFlyerLogin(PlayerPrefs.GetString("UserEmail"), newInstrumentId, userLevelId, true, AuthenticationPanelBehaviour.CurrentSocialPlatform.ToString());

            // Local user data, banners, downloaded storage and cached purchase ids are cleared
            // before the user info reload, so the screens rebuilt below start from the new account
            // state.
            AuthenticationPanelBehaviour.ClearUserSettings();
            BasicObjects.Instance.BannerManager.Clear();
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.OnClearLocalStorageButtonClick(true);
            AccessManager.Instance.UserType = userLevelId == -1
                ? AccessManager.UserTypes.TeacherNonVerified
                : AccessManager.UserTypes.Student;

            // These flags record that setup is finished. Save writes them to disk now rather than
            // waiting for application quit.
            PlayerPrefs.SetInt("ForceRegisterPopupPassed", 1);
            PlayerPrefs.SetInt("IsConfigurationInProcess", 0);
            PlayerPrefs.Save();

            PersistentSingletonPrefab<IAPManager>.Instance.PurchasedProductIds = null;

            if (userLevelId == -1) // select "teacher" from Select Profile panel
            {
                TeacherVerificatorBehaviour.OpenedAfterRegistration = true;
            }

            // The screen refreshes below wait for this coroutine, so they see the user info it
            // loaded.
            yield return StartCoroutine(FindObjectOfType<ShopBehaviour>().CheckUserInfoCoroutine(true, true));
            // ↑only for changing AccessManager.Instance.UserType, since it's different in registration process:
            // userLevelId == -1 means AccessManager.Instance.UserType = AccessManager.UserTypes.TeacherNonVerified;

            BasicObjects.Instance.ScreenManager.Scores.CheckForPoster();
            BasicObjects.Instance.BannerManager.UpdateBannerData();
            BasicObjects.Instance.ScreenManager.Search.UpdateGoPremiumButtonVisibility();
            BasicObjects.Instance.ScreenManager.Search.UpdateStorePrices();
            BasicObjects.Instance.ScreenManager.Search.ReloadShop(true);
            BasicObjects.Instance.ScreenManager.Scores.AddMissingFreeScores(false);
            BasicObjects.Instance.ScreenManager.Scores.Reload();
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

            // Only one landing panel opens: music theory when the shop instrument is the music
            // theory id, otherwise Discover, which is also refreshed.
            if (BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == InstrumentDataConverter.MusicTheoryID)
            {
                BasicObjects.Instance.ScreenManager.ReOpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, animate: true, add: false);
            }
            else
            {
                BasicObjects.Instance.ScreenManager.ReOpenPanel(BasicObjects.Instance.ScreenManager.Discover, animate: true, add: false);
                BasicObjects.Instance.ScreenManager.Discover.Refresh();
            }

            // Teachers go to verification. Other users see the notification popup only if a
            // request is needed and the popup has not been shown before.
            if (userLevelId == -1) // select "teacher" from Select Profile panel
            {
                BasicObjects.Instance.SettingsManager.OpenTeacherVerificationPanel();
            }
            else if (NotificationManagerBehaviour.IsRequestNeeded &&
                     PlayerPrefs.GetInt("IsNotificationPopupShown", 0) == 0)
            {
                BasicObjects.Instance.Shop.ShowNotificationPopup(new PurchaseSource(UILocation.AccountSetup));
            }

            var eventName = MixPanelEvents.AccountConfigurationComplete;

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(eventName,
                new Dictionary<string, string>
                {
                    ["Email"] = email,
                    ["Platform"] = AuthenticationPanelBehaviour.CurrentSocialPlatform.ToString()
                });
        }
    }
}
