/*
 * Drives the shop screen's startup and navigation. Awake migrates and repairs stored preferences.
 * Start then either plays the launch movie and refreshes account data on first entry, or restores
 * the previous shop page on later entries. Deep links, push notification data, redirects saved in
 * the persistent ShopStateBehaviour and direct calls end in OpenScoreDetailsById, OpenDiscover or
 * the filtered-search coroutine, which drive ScreenManager panels. Much of the state lives in
 * PlayerPrefs keys, which decide the welcome, login, notification and rate popups, while the
 * user-info coroutine reads a positional JSON array from the server and applies instrument and
 * level changes locally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


using Melvotra;
using Melvotra.Framework;
using DG.Tweening;

public class ShopBehaviour : MonoBehaviour {
    /// <summary>
    /// Post id handed to the search flow as a string. OpenShopWithPostId sets it to the id, or to
    /// "0" for SkipSetInstrumentId. The search coroutine then overwrites it with postId.ToString(),
    /// which is "0" when no post is requested.
    /// </summary>
    public static string DeepLinkPostIdToSarch = "";
    /// <summary>
    /// Activated in Awake only when assigned in the Inspector; a null reference is skipped.
    /// </summary>
    public GameObject LagTrackingPreloader;
    /// <summary>
    /// Launch-movie backdrops. DestroyVideoBackground removes them on later Start calls, or once
    /// the movie coroutine has started playback; null entries are skipped.
    /// </summary>
    public RawImage[] VideoBackgrounds;

    [NonSerialized] public ShoppingItemBehaviour SelectedShoppingItemBehaviour;
    /// <summary>
    /// Assigned in Awake from ScreenManager.Scores. Used for free-score top-ups and poster checks,
    /// and to wait until cabinet items have been created.
    /// </summary>
    [NonSerialized] public MyCabinetMenuBehaviour MyCabinetCanvas;
    /// <summary>
    /// Not serialized and not set anywhere in this class. It must be assigned before the
    /// notification popup's Enable button is pressed, since OnEnableNotificationsClicked calls it.
    /// </summary>
    [NonSerialized] public NotificationManagerBehaviour NotificationManager;

    //Custom Sprites below
    public Sprite RateUsPopupIllustration;
    /// <summary>
    /// This sprite and the one above are the illustrations that ShowNotificationPopup and
    /// ShowRateAppPopup pass to UniversalPopup.SetData.
    /// </summary>
    public Sprite NotificationPopupIllustration;

    /// <summary>
    /// Static, so one value is shared by every instance; it starts at Unknown.
    /// </summary>
    public static CountdownBanerState CountdownBanerCurrentState = CountdownBanerState.Unknown;

    //MixPanel event variables
    [NonSerialized] private PushNotificationData currentPushNotificationData;
    /// <summary>
    /// Threshold compared with the UserPlayedEnoughToShowRatePopup counter. At 5 or more counted
    /// sessions, TryOpenRatePopupWithCooldown goes on to check the cooldown date.
    /// </summary>
    private const int NumberOfLongSessionsToShowRatePopUp = 5;
    /// <summary>
    /// Instrument id that routes navigation to the MusicTheory panel instead of Discover or Search.
    /// In the search coroutine it triggers a bundle lookup instead of filters.
    /// </summary>
    private const int SkipSetInstrumentId = 291;

    /// <summary>
    /// These panels are opened by CheckForFirstTimeOpen. WelcomeRegisterPanel is for new or
    /// unregistered users, ContinueRegistrationPanel for users whose configuration is in process,
    /// and LoginPanel for users who are logged out.
    /// </summary>
    [Header("Login Panels")]
    public PanelBase WelcomeRegisterPanel;
    public PanelBase LoginPanel;
    public PanelBase ContinueRegistrationPanel;

    /// <summary>
    /// Length in seconds of a session that counts as long, 3 * 60 = 180 by default. It is public
    /// and static, so other code reads one shared value.
    /// </summary>
    public static float LongSessionDuration = 3 * 60;
    /// <summary>
    /// Minimum gap between two rate popups, 31 days by default. It is compared against the date
    /// stored under AndroidLastRatePopUpDate.
    /// </summary>
    private static TimeSpan StudioRatePopupCooldown = new TimeSpan(31, 0, 0, 0);

    #region Initialization
    /// <summary>
    /// Runs before Start and makes the stored state consistent: debug setup, frame rate, PC timing
    /// overrides, migration of the stored instrument id, and repair of a login flag that has no
    /// email. Start reads these prefs.
    /// </summary>
    void Awake()
    {
        CustomDebug.Initialize();
        // MyCabinetCanvas is not serialized and nothing else sets it: it is the scene's My Scores panel.
        MyCabinetCanvas = BasicObjects.Instance.ScreenManager.Scores;

        if (SETTINGS.IOS_DEVICE_NEW)
        {
            Application.targetFrameRate = 60; //To make sure that the game runs at 60 FPS when the iPhone 12 and iPad Pro 11-inch are put in low power mode
        }

        // With the PC token type both static values are replaced for the rest of the process: a
        // long session becomes 15 seconds and the rate cooldown 15 minutes.
        if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.PC)
        {
            LongSessionDuration = 15;
            StudioRatePopupCooldown = new TimeSpan(0, 15, 0);
        }
        
        VOCABULARY.GetCurrentLangCode(); //For proper ru- and en- font addition
        if (LagTrackingPreloader != null)
        {
            LagTrackingPreloader.SetActive(true);
        }

        //Old instrument ids convert to new ids
        int oldInstrumentId = int.Parse(PlayerPrefs.GetString(PlayerPrefsKeys.InstrumentId, 42.ToString(CultureInfo.InvariantCulture)));
        // The stored id is a string read with "42" as the fallback. The new value is written and
        // saved only when the converter maps it to a different id, so an id that is already
        // current leaves prefs untouched.
        int newInstrumentId = InstrumentDataConverter.ConvertOldToNew(oldInstrumentId);
        if (oldInstrumentId != newInstrumentId)
        {
            PlayerPrefs.SetString(PlayerPrefsKeys.InstrumentId, newInstrumentId.ToString(CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }

        //First user instrument order
        if (PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId, "") == "")
        {
            // Runs only when no user instrument was ever stored. The shop instrument is seeded
            // from what the settings getters return at this point, so shop and user start aligned.
            BasicObjects.Instance.SettingsManager.SetShopInstrument(BasicObjects.Instance.SettingsManager.GetUserInstrumentId(),
                BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId(), UILocation.None);
        }

        // A logged-in flag with no stored email is treated as inconsistent. The user is marked
        // logged out and the level id is reset to "-2" before Start checks UserLoggedIn.
        if (PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn, 0) == 1 && PlayerPrefs.GetString(PlayerPrefsKeys.UserEmail, "") == "")
        {
            PlayerPrefs.SetInt(PlayerPrefsKeys.UserLoggedIn, 0);
            PlayerPrefs.SetString(PlayerPrefsKeys.UserLevelId, "-2");
            PlayerPrefs.Save();
        }

        NativeWrapper.InitializeNativeCallbacksAndAudioIfNeeded();
    }

    /// <summary>
    /// Chooses the launch path from IsMoviePlayed. It then, in order, restores the shop page, shows
    /// any first-run or login panel, refreshes banners, consumes a pending Firebase deep link and
    /// resends the no-internet message.
    /// </summary>
    void Start()
    {
        InstrumentDataConverter.GetInstrumentName(int.Parse(PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId, 42.ToString())), LANGUAGE_CODE.En);
        UserLevelDataConverter.GetUserLevelName(int.Parse(PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId, "0")), LANGUAGE_CODE.En);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        // True until this method sets IsMoviePlayed below. While BasicObjects keeps that flag,
        // later Start calls skip the movie, the settings fetch and the account refresh.
        bool isFirstAppLaunch = !BasicObjects.Instance.IsMoviePlayed;
        if (isFirstAppLaunch)
        {
            // when the app first launches, we play a movie, so as to mask the loading of our user icons
            StartCoroutine(BasicObjects.Instance.BackgroundCoroutines.GetSettingsCoroutine());

            // set cabinet start scroll position
            PlayerPrefs.SetFloat("LastCabinetScrollPosition", 1);
            PlayerPrefs.Save();
            // The movie coroutine also consumes push notification data after it finishes, so push
            // navigation happens only on this first-launch path.
            StartCoroutine(PlayMovieInAFewFrames());
            BasicObjects.Instance.IsMoviePlayed = true;

            // Online and logged in, the app fetches fresh user info or, when an offline change is
            // pending, sends that change instead; purchases and device limits are checked in both
            // cases. Online but logged out, the user type becomes Unknown.
            if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
            {
                if (PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 1)
                {
                    if (PlayerPrefs.GetInt(PlayerPrefsKeys.InformationUpdatePending) != 1)
                    {
                        UpdateLocalUserInfo();
                    }
                    else
                    {
                        PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.UpdateInformationAfterOfflineChange();
                    }
                    BasicObjects.Instance.BackgroundCoroutines.CheckForNewPurchasesAndDeviceLimitation();
                }
                else
                {
                    AccessManager.Instance.UserType = AccessManager.UserTypes.Unknown;
                }
            }
            else
            {
                // Offline, the last saved user type is reused. A missing key gives -1, which is
                // cast to the enum as is.
                AccessManager.Instance.UserType = (AccessManager.UserTypes)PlayerPrefs.GetInt(PlayerPrefsKeys.UserType, -1);
            }
            ExternalAnalyticsManagerBehaviour.TrackAppsFlyerAppOpen();
        }
        else
        {
            // Later entries have no movie, so the backdrop is removed at once and the purchase
            // check is started as a coroutine.
            DestroyVideoBackground();
            StartCoroutine(BasicObjects.Instance.BackgroundCoroutines.CheckForNewPurchasesCoroutine(false));
        }

        // HandleShopRedirect opens the Scores panel and the saved page first. Only then may
        // CheckForFirstTimeOpen open the welcome, login or registration panel.
        HandleShopRedirect();
        CheckForFirstTimeOpen(isFirstAppLaunch);

        // Banner data is refreshed only for users who have passed the forced registration popup
        // (value 1) and are not in the middle of configuration.
        if (PlayerPrefs.GetInt(PlayerPrefsKeys.ForceRegisterPopupPassed, -1) == 1 && PlayerPrefs.GetInt(PlayerPrefsKeys.IsConfigurationInProcess) != 1)
        {
            BasicObjects.Instance.BannerManager.UpdateBannerData();
        }

        // Deep link data captured by Firebase before Start runs is handled here once. Setting the
        // static field to null stops a later Start from replaying it.
        if (FirebaseInitBehaviour.DeepLinkDataDictionary != null)
        {
            HandleDeepLinkDictionary(FirebaseInitBehaviour.DeepLinkDataDictionary);
            FirebaseInitBehaviour.DeepLinkDataDictionary = null;
        }

        PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.ResendNoInternetMessage();
    }

    /// <summary>
    /// Restores the shop page chosen before leaving the screen, then resets RedirectPage to None. A
    /// Url redirect opens the web page, and clearing RedirectUrl resets RedirectPage.
    /// </summary>
    public void HandleShopRedirect()
    {
        // A Url redirect only opens the web page; the Scores panel and the tab logic below are
        // skipped for it.
        if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage == ShopStateBehaviour.ShopPage.Url)
        {
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectUrl);
            PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectUrl = "";
        }
        else
        {
            // The Scores value means the user left from My Scores. The panel then opens without
            // the first-background state, and no other tab is opened over it.
            bool isDetailsPageOpen = PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage == ShopStateBehaviour.ShopPage.Scores;
            BasicObjects.Instance.ScreenManager.Scores.IsFirstBackgroundOpen = !isDetailsPageOpen;
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true);

            if (!isDetailsPageOpen)
            {
                // Each explicit page opens its own panel. ContactUs and GoPremium use
                // OpenPanel(panel, false, true), as the other popups in this class do.
                switch (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage)
                {
                    case ShopStateBehaviour.ShopPage.Search:
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Search, true);
                        break;
                    case ShopStateBehaviour.ShopPage.Discover:
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover, true);
                        break;
                    case ShopStateBehaviour.ShopPage.ContactUs:
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.ContactUsPanel, false, true);
                        break;
                    case ShopStateBehaviour.ShopPage.GoPremium:
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.GoPremium, false, true);
                        break;
                    case ShopStateBehaviour.ShopPage.Profile:
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Profile, true);
                        break;
                    default:
                        // With no explicit page, the last opened tab decides. Search reopens
                        // Search and MyScores keeps only the Scores panel. Any other tab opens
                        // MusicTheory when the shop instrument is SkipSetInstrumentId, and
                        // Discover otherwise.
                        if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.LastOpenedTab == UILocation.Search)
                        {
                            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Search, true);
                        }
                        else if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.LastOpenedTab != UILocation.MyScores)
                        {
                            if (BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == SkipSetInstrumentId)
                            {
                                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, true);
                            }
                            else
                            {
                                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover, true);
                            }
                        }
                        break;
                }
            }

            // Reset so that the same redirect is not replayed the next time the shop is entered.
            PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.None;
        }    
    }

    /// <summary>
    /// Picks one panel from a chain of PlayerPrefs states, checked in order: first launch,
    /// registration configuration in process, forced registration still pending
    /// (ForceRegisterPopupPassed 0), then normal users. isAppStart separates the launch-time
    /// notification and poster checks from the rate popup used on later entries.
    /// </summary>
    public void CheckForFirstTimeOpen(bool isAppStart = false)
    {
        // GetInt returns 0 for a missing key, so a first launch takes this branch. Setting
        // ForceRegisterPopupPassed to 0 sends later calls to the third branch while it stays 0,
        // unless configuration is in process.
        if (PlayerPrefs.GetInt(PlayerPrefsKeys.AppOpenedFirstTime) != 1)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(WelcomeRegisterPanel);
            PlayerPrefs.SetInt(PlayerPrefsKeys.AppOpenedFirstTime, 1);
            PlayerPrefs.SetInt(PlayerPrefsKeys.ForceRegisterPopupPassed, 0);
            // This flag is also set in the next two branches. AddMissingFreeScores in the last
            // branch therefore runs only when none of these branches has set it.
            PlayerPrefs.SetInt(PlayerPrefsKeys.HasPersonalizedFreeScores, 1);
            PlayerPrefs.Save();
        }
        else if (PlayerPrefs.GetInt(PlayerPrefsKeys.IsConfigurationInProcess) == 1)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(ContinueRegistrationPanel);
            PlayerPrefs.SetInt(PlayerPrefsKeys.HasPersonalizedFreeScores, 1);
            PlayerPrefs.Save();
        }
        else if (PlayerPrefs.GetInt(PlayerPrefsKeys.ForceRegisterPopupPassed, -1) == 0)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(WelcomeRegisterPanel);
            PlayerPrefs.SetInt(PlayerPrefsKeys.HasPersonalizedFreeScores, 1);
            PlayerPrefs.Save();
        }
        else
        {
            if (PlayerPrefs.GetInt(PlayerPrefsKeys.HasPersonalizedFreeScores) != 1)
            {
                MyCabinetCanvas.AddMissingFreeScores(false);
                PlayerPrefs.SetInt(PlayerPrefsKeys.HasPersonalizedFreeScores, 1);
                PlayerPrefs.Save();
            }

            // Registration is done but the user is logged out: the login panel opens and nothing
            // else in this method runs.
            if (PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) != 1)
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(LoginPanel);
            }
            else
            {
                if (isAppStart)
                {
                    Debug.Log("Notifications permission status: " + NotificationManagerBehaviour.GetPermissionStatus() + "\nIsNotificationPopupShown: " + PlayerPrefs.GetInt(PlayerPrefsKeys.IsNotificationPopupShown, 0).ToString());

                    //Show notifications popup
                    if (NotificationManagerBehaviour.IsRequestNeeded && PlayerPrefs.GetInt(PlayerPrefsKeys.IsNotificationPopupShown, 0) == 0)
                    {
                        // ShowNotificationPopup stores IsNotificationPopupShown = 1, so this popup
                        // appears only once while that pref holds. When the popup is shown, the
                        // poster check is skipped for this launch.
                        ShowNotificationPopup(new PurchaseSource(UILocation.AppStart));
                    }
                    else
                    {
                        if (PlayerPrefs.GetInt(PlayerPrefsKeys.ForceRegisterPopupPassed, -1) == 1 && PlayerPrefs.GetInt(PlayerPrefsKeys.IsConfigurationInProcess) != 1)
                        {
                            // The poster check uses the same registration conditions as the banner
                            // refresh in Start.
                            MyCabinetCanvas.CheckForPoster();
                        }
                    }
                }
                else
                {
                    // On returns to the shop rather than app start, Android and iOS may show the
                    // rate popup if its counter and cooldown allow.
                    if (MyPlatform.ANDROID || MyPlatform.IOS)
                    {
                        TryOpenRatePopupWithCooldown();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tracks the welcome-screen event when the registration info view opens; no parameters are
    /// attached.
    /// </summary>
    public void OnRegistrationInfoOpened()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.WelcomeScreen2023, null);
    }

    /// <summary>
    /// Destroys each assigned backdrop immediately. Unity's overloaded null check makes destroyed
    /// entries compare equal to null, so a second call skips them.
    /// </summary>
    private void DestroyVideoBackground()
    {
        for (int i = 0; i < VideoBackgrounds.Length; i++)
        {
            if (VideoBackgrounds[i] != null)
            {
                if (VideoBackgrounds[i].gameObject != null)
                    DestroyImmediate(VideoBackgrounds[i].gameObject);
            }
        }
    }
    #endregion

    #region Navigation

    public void CloseCurrentPopup()
    {
        BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
    }

    /// <summary>
    /// Stores push data for PlayMovieInAFewFrames, which reads it after the launch movie and a
    /// one-second wait; it must be set before then to take effect. The instrument name is looked up
    /// in the current language at the time it is stored.
    /// </summary>
    public void SetPushNotificationData(int newInstrumentId, string searchRequest)
    {
        string newInstrumentName = InstrumentDataConverter.GetInstrumentName(newInstrumentId, VOCABULARY.GetCurrentLangCode());
        currentPushNotificationData = new PushNotificationData(newInstrumentId, newInstrumentName, searchRequest);
    }

    /// <summary>
    /// On desktop without an active subscription or music theory access, the web shop opens and no
    /// panel is touched. Both ids arrive as strings and are parsed with int.Parse, so both must be
    /// numeric.
    /// </summary>
    [Obsolete("Use OpenScoreDetailsById instead")]
    public void OpenShopWithPostId(string postId, string instrumentId)
    {
        if (MyPlatform.PC || MyPlatform.MAC)
        {
            if (!AccessManager.Instance.Subscription.IsSubscriptionActive && !AccessManager.Instance.Subscription.IsMusicTheoryActive)
            {
                BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop(instrumentId, int.Parse(postId));
                return;
            }
        }

        // The id is compared as text with SkipSetInstrumentId.ToString(). For that instrument the
        // search post id becomes "0", because the music theory path matches by postId directly.
        if (instrumentId != SkipSetInstrumentId.ToString())
        {
            DeepLinkPostIdToSarch = postId;
        }
        else
        {
            DeepLinkPostIdToSarch = "0";
        }
        // All filters are empty strings and isBrowse is true, so only the post id drives the
        // search.
        StartCoroutine(OpenShopBrowseOrBundlesWithSearchRequestCoroutine(int.Parse(instrumentId), true, "", "", "", "", "", "", "", "", "", "", "", int.Parse(postId)));
    }

    //Tag
    public void OpenShopWithTag(int instrumentId, string tagId, string tagValue)
    {
        // Tag links browse all items with no keyword or filters; only the tag pair reaches
        // SetTagFilter.
        OpenShopWithFilters(instrumentId, true, "", "", "", "", "", "", "", "", "", tagId, tagValue);
    }

    //All other filters
    public void OpenShopWithFilters(int instrumentId, bool isBrowse, string searchRequest, string composerFilter, string accompanimentFilter,
                                    string difficultyFilter, string styleFilter, string tomFilter, string durationFilter, string tempoFilter, string keyFilter,
                                    string tagId, string tagValue, int postId = 0)
    {
        // Same desktop gate as OpenShopWithPostId. postId, 0 by default, is passed to the web shop
        // as is.
        if (MyPlatform.PC || MyPlatform.MAC)
        {
            if (!AccessManager.Instance.Subscription.IsSubscriptionActive && !AccessManager.Instance.Subscription.IsMusicTheoryActive)
            {
                BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop(instrumentId.ToString(), postId);
                return;
            }
        }

        // The coroutine waits a frame before it touches any panel, so this method returns before
        // any filter is applied.
        StartCoroutine(OpenShopBrowseOrBundlesWithSearchRequestCoroutine(instrumentId, isBrowse, searchRequest, composerFilter, accompanimentFilter, difficultyFilter, styleFilter, tomFilter, durationFilter, tempoFilter, keyFilter, tagId, tagValue, postId));
    }

    /// <summary>
    /// Uses the current shop instrument when the caller supplies none.
    /// </summary>
    public void OpenScoreDetailsById(int scoreId, ShopStateBehaviour.ScoreType type, PurchaseSource source)
    {
        OpenScoreDetailsById(scoreId, type, BasicObjects.Instance.SettingsManager.GetShopInstrumentId(), source);
    }

    /// <summary>
    /// Ids of 0 or below are ignored, which lets callers pass -1 as "no score". Phone mode opens
    /// the MasterpieceDetails panel and then a product page; other modes open a single masterpiece
    /// product panel. Bundle and Bands each have their own page, and Regular or Unknown use the
    /// score page.
    /// </summary>
    public void OpenScoreDetailsById(int scoreId, ShopStateBehaviour.ScoreType type, int instrumentId, PurchaseSource source)
    {
        if (scoreId <= 0)
        {
            return;
        }

        if (SETTINGS.PhoneMode)
        {
            // Source is assigned before each panel opens, and its data is loaded after opening.
            BasicObjects.Instance.ScreenManager.MasterpieceDetails.Source = source;
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MasterpieceDetails, false, true);
            BasicObjects.Instance.ScreenManager.MasterpieceDetails.SetDataByScoreId(scoreId, instrumentId);

            ProductPagePanelBehaviour productPageToOpen = BasicObjects.Instance.ScreenManager.ScoreProductPage;
            if (type == ShopStateBehaviour.ScoreType.Bundle)
            {
                productPageToOpen = BasicObjects.Instance.ScreenManager.BundleProductPage;
            }
            else if (type == ShopStateBehaviour.ScoreType.Bands)
            {
                productPageToOpen = BasicObjects.Instance.ScreenManager.BandProductPage;
            }
            productPageToOpen.Source = source;

            BasicObjects.Instance.ScreenManager.OpenPanel(productPageToOpen, false);
            productPageToOpen.SetShoppingItem(scoreId);
        }
        else
        {
            MasterpieceProductPanelBehaviour productPageToOpen = BasicObjects.Instance.ScreenManager.ScoreMasterpieceProductPage;
            if (type == ShopStateBehaviour.ScoreType.Bundle)
            {
                productPageToOpen = BasicObjects.Instance.ScreenManager.BundleMasterpieceProductPage;
            }
            else if (type == ShopStateBehaviour.ScoreType.Bands)
            {
                productPageToOpen = BasicObjects.Instance.ScreenManager.BandMasterpieceProductPage;
            }
            productPageToOpen.Source = source;

            BasicObjects.Instance.ScreenManager.OpenPanel(productPageToOpen, false);
            productPageToOpen.SetDataByScoreId(scoreId, instrumentId);
        }
    }

    /// <summary>
    /// Closes only the first open page in the order score, bundle, band, so one call closes one
    /// page. Outside phone mode the outer masterpiece page is tested, but its inner
    /// ProductPagePanel is the one closed.
    /// </summary>
    public void CloseScoreDetails()
    {
        if (SETTINGS.PhoneMode)
        {
            if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.ScoreProductPage))
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.ScoreProductPage);
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BundleProductPage))
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.BundleProductPage);
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BandProductPage))
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.BandProductPage);
            }
        }
        else
        {
            if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.ScoreMasterpieceProductPage))
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.ScoreMasterpieceProductPage.ProductPagePanel);
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BundleMasterpieceProductPage))
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.BundleMasterpieceProductPage.ProductPagePanel);
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BandMasterpieceProductPage))
            {
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.BandMasterpieceProductPage.ProductPagePanel);
            }
        }
    }

    /// <summary>
    /// Same lookup with the score type discarded.
    /// </summary>
    public int GetCurrentProductPageScoreId()
    {
        return GetCurrentProductPageScoreId(out ShopStateBehaviour.ScoreType scoreType);
    }

    /// <summary>
    /// Checks pages in the same order as CloseScoreDetails. With the bundle page open on a regular
    /// item whose SongId is 120, it returns 120 and Bundle; with no page open it returns -1 and
    /// Unknown. For a masterpiece item it returns -1 but still reports the page's type.
    /// </summary>
    public int GetCurrentProductPageScoreId(out ShopStateBehaviour.ScoreType scoreType)
    {
        ShoppingItem shoppingItem = null;
        scoreType = ShopStateBehaviour.ScoreType.Unknown;

        if (SETTINGS.PhoneMode)
        {
            if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.ScoreProductPage))
            {
                shoppingItem = BasicObjects.Instance.ScreenManager.ScoreProductPage.CurrentShoppingItem;
                scoreType = ShopStateBehaviour.ScoreType.Regular;
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BundleProductPage))
            {
                shoppingItem = BasicObjects.Instance.ScreenManager.BundleProductPage.CurrentShoppingItem;
                scoreType = ShopStateBehaviour.ScoreType.Bundle;
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BandProductPage))
            {
                shoppingItem = BasicObjects.Instance.ScreenManager.BandProductPage.CurrentShoppingItem;
                scoreType = ShopStateBehaviour.ScoreType.Bands;
            }
        }
        else
        {
            if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.ScoreMasterpieceProductPage))
            {
                shoppingItem = BasicObjects.Instance.ScreenManager.ScoreMasterpieceProductPage.ProductPagePanel.CurrentShoppingItem;
                scoreType = ShopStateBehaviour.ScoreType.Regular;
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BundleMasterpieceProductPage))
            {
                shoppingItem = BasicObjects.Instance.ScreenManager.BundleMasterpieceProductPage.ProductPagePanel.CurrentShoppingItem;
                scoreType = ShopStateBehaviour.ScoreType.Bundle;
            }
            else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BandMasterpieceProductPage))
            {
                shoppingItem = BasicObjects.Instance.ScreenManager.BandMasterpieceProductPage.ProductPagePanel.CurrentShoppingItem;
                scoreType = ShopStateBehaviour.ScoreType.Bands;
            }
        }

        return (shoppingItem != null && !shoppingItem.IsMasterpiece) ? shoppingItem.SongId : -1;
    }

    /// <summary>
    /// Only one tab is saved; Discover wins when both report open.
    /// </summary>
    public void SaveTabAndDetailsPageState()
    {
        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Discover))
        {
            BasicObjects.Instance.ScreenManager.Discover.SaveDiscoverState();
        }
        else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Search))
        {
            BasicObjects.Instance.ScreenManager.Search.SaveShopState();
        }
    }

    /// <summary>
    /// Stores the open page's score id and type on the persistent ShopStateBehaviour. When no page
    /// or a masterpiece is open, -1 is stored, which RestoreOnlyDetailsPageState treats as nothing
    /// to reopen.
    /// </summary>
    public void SaveOnlyDetailsPageState()
    {
        int scoreId = GetCurrentProductPageScoreId(out ShopStateBehaviour.ScoreType type);
        PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectScoreId = scoreId;
        PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectScoreType = type;
    }

    /// <summary>
    /// One-shot: reopens the saved page with the current shop instrument and the basic purchase
    /// source. It then clears the saved id to -1 and the type to Unknown, whether or not a page was
    /// opened.
    /// </summary>
    public void RestoreOnlyDetailsPageState()
    {
        if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectScoreId > 0)
        {
            OpenScoreDetailsById(PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectScoreId,
                PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectScoreType, BasicObjects.Instance.SettingsManager.GetShopInstrumentId(),
                BasicObjects.Instance.ScreenManager.GetBasicPurchaseSource());
        }

        PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectScoreId = -1;
        PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectScoreType = ShopStateBehaviour.ScoreType.Unknown;
    }

    #endregion Navigation

    #region Android rating Logic
    /// <summary>
    /// Returns true only when it shows the popup. It needs UserRatedApp unset, at least five
    /// counted long sessions and a last-shown date older than the cooldown. A missing date defaults
    /// to 60 days ago, so the first eligible check passes. Example: counter 6, last shown 40 days
    /// ago, 40 &gt; 31 days, so the date is set to now, the counter reset to 0, and the
    /// forced-native popup shown.
    /// </summary>
    private bool TryOpenRatePopupWithCooldown()
    {
        if (PlayerPrefs.GetInt(PlayerPrefsKeys.UserRatedApp, 0) == 1)
            return false;

        if (PlayerPrefs.GetInt(PlayerPrefsKeys.UserPlayedEnoughToShowRatePopup) >= NumberOfLongSessionsToShowRatePopUp)
        {

            DateTime lastDate;
            string lastFavDateString = PlayerPrefs.GetString(PlayerPrefsKeys.AndroidLastRatePopUpDate, (DateTime.UtcNow - new TimeSpan(60, 0, 0, 0)).ToString(SETTINGS.DATE_FORMAT));
            var provider = new CultureInfo("en-us");
            // Parsing uses the en-us culture with SETTINGS.DATE_FORMAT. If parsing fails, resultOk
            // is false and no popup appears, leaving the counter and date unchanged.
            bool resultOk = DateTime.TryParseExact(lastFavDateString, SETTINGS.DATE_FORMAT, provider, DateTimeStyles.None, out lastDate);

            if (resultOk && (DateTime.UtcNow - lastDate) > StudioRatePopupCooldown)
            {
                PlayerPrefs.SetString(PlayerPrefsKeys.AndroidLastRatePopUpDate, DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT));
                PlayerPrefs.SetInt(PlayerPrefsKeys.UserPlayedEnoughToShowRatePopup, 0);
                PlayerPrefs.Save();
                BasicObjects.Instance.Shop.ShowRateAppPopup(true, new PurchaseSource(UILocation.Studio));
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Waits for three end-of-frame points, then shows the forced-native popup with the given
    /// source.
    /// </summary>
    private IEnumerator ShowRatePopUpInAFrame(PurchaseSource source)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ShowRateAppPopup(true, source);
    }

    public void ShowRateAppPopup(bool isForceNative, PurchaseSource source) //isForceNative - skip rate custom popup
    {
        // Tracks the show and adds 1 to the profile's popup counter. UniversalPopup then gets two
        // closing buttons: the highlighted one records the rating and opens the store unless
        // isForceNative is true, and the other opens Contact Us from the profile panel.
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.RatePopupShow, source.AppendParameters("Source"));
        //Number of Rate Popup shown
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string> { { "Number of Rate Popup shown", "1" } });

        // The popup is opened before SetData fills it, the same order ShowNotificationPopup uses.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.RateTitle.Get(), VOCABULARY.RateText.Get(), RateUsPopupIllustration,
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.Rate1.Get(), isHighlighted = true, callback = isForceNative ? ShowNativeRatePopUp : RateMelvotraAtStore, isClosingPopup = true },
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.Rate2.Get(), callback = BasicObjects.Instance.ScreenManager.Profile.OnContactUsClick, isClosingPopup = true });
    }

    /// <summary>
    /// Both callbacks of the highlighted rate button end here. UserRatedApp = 1 makes
    /// TryOpenRatePopupWithCooldown return false from then on.
    /// </summary>
    private void TrackAppRate()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.UserReview);
        PlayerPrefs.SetString(PlayerPrefsKeys.LastReviewDate, DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT));
        PlayerPrefs.SetInt(PlayerPrefsKeys.UserRatedApp, 1);
        PlayerPrefs.Save();
    }

    private void RateMelvotraAtStore()
    {
        TrackAppRate();
        BasicObjects.Instance.BackgroundCoroutines.NavigateStore();
    }
    /// <summary>
    /// Records the rating without opening the store.
    /// </summary>
    private void ShowNativeRatePopUp()
    {
        TrackAppRate();
    }
    #endregion

    #region Notifications
    /// <summary>
    /// Marks the popup as shown and saves before displaying it. The app-start check in
    /// CheckForFirstTimeOpen therefore will not offer it again, even if the user leaves without
    /// choosing. The tracked event carries the current permission status.
    /// </summary>
    public void ShowNotificationPopup(PurchaseSource source)
    {
        PlayerPrefs.SetInt(PlayerPrefsKeys.IsNotificationPopupShown, 1);
        PlayerPrefs.Save();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PushNotificationOpened, source.AppendParameters(new Dictionary<string, string> {
            {"Permission status", NotificationManagerBehaviour.GetPermissionStatus()}
        }, "Source"));

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
        // Enable has no isClosingPopup flag, so its handler closes the popup itself; Cancel only
        // closes it.
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.NotificationTitle.Get(), VOCABULARY.NotificationMessage.Get(), NotificationPopupIllustration,
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.NotificationEnable.Get(), isHighlighted = true, callback = OnEnableNotificationsClicked },
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.NotificationCancel.Get(), isClosingPopup = true });
    }

    /// <summary>
    /// Closes the popup first, then asks NotificationManager for permission or the settings page,
    /// with UpdateNotificationSettings as the completion callback.
    /// </summary>
    private void OnEnableNotificationsClicked()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        NotificationManager.RequestPermissionOrOpenSettings(UpdateNotificationSettings);
    }

    /// <summary>
    /// Refreshes the two places that show notification state: the profile elements and the Discover
    /// banner.
    /// </summary>
    private void UpdateNotificationSettings()
    {
        BasicObjects.Instance.ScreenManager.Profile.UpdateElements();
        BasicObjects.Instance.ScreenManager.Discover.UpdateNotificationBanner();
    }

    #endregion

    #region Movie Playback

    //This coroutine creates a little delay between Awake and the LaunchMovie,
    //thus masking the ios movietexture bug that appears as flickering when a movie is played in the awake.
    private IEnumerator PlayMovieInAFewFrames()
    {
        // Editor and desktop builds skip the native movie, so the backdrops are removed at once.
        if (MyPlatform.EDITOR || MyPlatform.PC || MyPlatform.MAC)
        {
            DestroyVideoBackground();
        }
        else
        {
            // Two end-of-frame waits come before playback; then the native movie starts and a
            // render is requested.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            NativeWrapper.PlayFullScreenMovie();
            BasicObjects.Instance.FrameRateManager.RequestRender();

            // Android waits three more frames before the backdrops are removed.
            if (MyPlatform.ANDROID)
            {
                yield return 0;
                yield return 0;
                yield return 0;
            }

            DestroyVideoBackground();
        }

        // After a further second the tracking-transparency request is made, and only then is
        // pending push data handled.
        yield return new WaitForSeconds(1.0f);
        PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.FacebookRequestAppTrackingTransparency();

        // we must wait for cabinet to initialize before opening the push shop page
        if (currentPushNotificationData != null && PlayerPrefs.GetInt(PlayerPrefsKeys.IsConfigurationInProcess) == 0)
        {
            // Configuration must not be in process; a missing key reads as 0. Filters are passed
            // as null, which the search coroutine skips through IsNullOrEmpty just as it skips
            // empty strings.
            OpenShopWithFilters(currentPushNotificationData.InstrumentId, true, currentPushNotificationData.SearchRequest, null, null, null, null, null, null, null, null, null, null);
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PushNotificationOpened,
                new Dictionary<string, string> {
                    {"Instrument ID", currentPushNotificationData.InstrumentId.ToString(CultureInfo.InvariantCulture)},
                    {"Instrument Name", currentPushNotificationData.InstrumentName},
                    {"Search Request", currentPushNotificationData.SearchRequest}
                }
            );

            // Cleared so that the push navigation runs once.
            currentPushNotificationData = null;
        }
    }
    #endregion MoviePlayback

    #region Get User Info

    /// <summary>
    /// Its IsVerbose flag decides whether the raw iGetUserInfo response is logged.
    /// </summary>
    public DebugConfig debug = new DebugConfig();

    /// <summary>
    /// Starts the user-info refresh with the default arguments: reload true and no forced change.
    /// </summary>
    public void UpdateLocalUserInfo()
    {
        StartCoroutine(CheckUserInfoCoroutine());
    }

    /// <summary>
    /// Posts the email with the iGetUserInfo action and reads the reply as a JSON array by
    /// position. [0] is the status (1 means success), [1] and [2] are the instrument and level ids
    /// as strings, [5] and [6] are verification flags, [7] is a flag that forces logout, and an
    /// optional [8] is the sub-instrument. Local values are read before the request so they can be
    /// compared with the reply.
    /// </summary>
    public IEnumerator CheckUserInfoCoroutine(bool doReloadShop = true, bool isForceChange = false)
    {
        string email = BasicObjects.Instance.SettingsManager.GetUserEmail();
        WWWForm postForm = new WWWForm();

        int curInstrumentId = BasicObjects.Instance.SettingsManager.GetUserInstrumentId();
        string instrument = curInstrumentId.ToString();
        int subInstrumentId = BasicObjects.Instance.SettingsManager.GetUserSubInstrumentId();
        int curUserLevelId = BasicObjects.Instance.SettingsManager.GetUserLevelId();
        string userLevel = curUserLevelId.ToString();

        postForm.AddField("action", WebAPIReturnCodes.iGetUserInfo);
        postForm.AddField("email", email);

        var tr = new MelvotraRequest(this, postForm, "", 15f, WebAPIReturnCodes.iGetUserInfo);
        yield return tr.coroutine;

        if (debug.IsVerbose) // note: iGetUserInfo could be rather verbose
        {
            Debug.Log("iGetUserInfo:\n" + DownloadManager.FixCharacterEncoding(tr.Response));
        }

        // A transport failure and a non-1 status both leave the user type Unknown. On a non-1
        // status, element [1] is logged as the message when present.
        if (tr.Result == UnityWebRequest.Result.Success)
        {
            JSONObject generalJsonResult = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));

            if (generalJsonResult.list[0].n == 1f)
            {
                // When the flag is set, the device details are logged and tracked, and the
                // coroutine waits until the cabinet finishes creating items. It then logs out and
                // shows an alert; nothing else from the reply is applied.
                if (generalJsonResult.list[7].b)
                {
                    Debug.Log("CHEATER FOUND");
                    PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.CheaterFound,
                        new Dictionary<string, string>
                        {
                            {"email", email},
                            {"deviceName", SystemInfo.deviceName},
                            {"deviceModel", SystemInfo.deviceModel},
                            {"deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier},
                            {"iGetUserInfo", tr.Response},
                        }
                    );
                    while (MyCabinetCanvas.CreatingCabinetItems)
                    {
                        yield return null;
                    }

                    BasicObjects.Instance.ScreenManager.Profile.ForceLogOut();
                    NativeWrapper.ShowAlert("Suspicious activity detected", "Please contact Melvotra support");
                    yield break;
                }

                bool isVerifiedTeacher = generalJsonResult.list[5].b;
                bool isVerifiedStudent = generalJsonResult.list[6].b;

                //IsVerifiedTeacher and IsVerifiedStudent from PHP
                PlayerPrefs.SetInt(PlayerPrefsKeys.UserIsVerifiedTeacher, isVerifiedTeacher ? 1 : 0);
                PlayerPrefs.SetInt(PlayerPrefsKeys.UserIsVerifiedStudent, isVerifiedStudent ? 1 : 0);
                PlayerPrefs.Save();

                string instrumentOnWeb = generalJsonResult.list[1].str;
                string levelOnWeb = generalJsonResult.list[2].str;
                // The user type is derived from the web level string and both verification flags
                // before the ids are validated.
                AccessManager.Instance.UserType = AccessManager.GetUserType(levelOnWeb, isVerifiedTeacher, isVerifiedStudent);

                // Element 8 may be a string or a number. A string that fails TryParse leaves 0, a
                // number is floored (3.0 gives 3), and a missing element also leaves 0.
                int subInstrumentOnWeb = 0;
                if (generalJsonResult.list.Count > 8)
                {
                    if (generalJsonResult.list[8].IsString)
                    {
                        int.TryParse(generalJsonResult.list[8].str, out subInstrumentOnWeb);
                    }
                    else if (generalJsonResult.list[8].IsNumber)
                    {
                        subInstrumentOnWeb = Mathf.FloorToInt(generalJsonResult.list[8].n);
                    }
                }

                int newInstrumentId = 42;
                int newLevelId = -2;
                // Both web ids must parse as integers, otherwise the user is logged out and
                // nothing is changed. Because || stops at the first failure, the level is not
                // parsed when the instrument fails.
                if (!int.TryParse(instrumentOnWeb, out newInstrumentId) || !int.TryParse(levelOnWeb, out newLevelId))
                {
                    BasicObjects.Instance.ScreenManager.Profile.ForceLogOut();
                    yield break;
                }

                // Any difference, or isForceChange, is tracked and halts Search's item creation
                // before settings are rewritten.
                if ((instrument != instrumentOnWeb || subInstrumentId != subInstrumentOnWeb || userLevel != levelOnWeb) || isForceChange)
                {
                    PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.UserInfoChangedFromWeb,
                        new Dictionary<string, string>
                        {
                            {"Old instrument", instrument},
                            {"New web instrument", instrumentOnWeb},
                            {"Old user level", userLevel},
                            {"New web user level", levelOnWeb}
                        }
                    );

                    if (BasicObjects.Instance.ScreenManager.Search != null)
                    {
                        BasicObjects.Instance.ScreenManager.Search.StopCreatingCoroutine();
                    }
                }

                // && binds tighter than ||, so this reads ((instrument or sub-instrument changed)
                // and level changed) or forced. Example: local 42/level 1 against web 42/level 3,
                // same sub-instrument, skips the first two branches and only updates the level.
                // Web 7/level 1 updates the instrument and tops up free scores.
                if ((instrument != instrumentOnWeb || subInstrumentId != subInstrumentOnWeb) && userLevel != levelOnWeb || isForceChange)
                {
                    BasicObjects.Instance.SettingsManager.SetUserInstrumentWithoutRequest(int.Parse(instrumentOnWeb), subInstrumentOnWeb, UILocation.None);
                    BasicObjects.Instance.SettingsManager.SetUserLevelWithoutRequest(int.Parse(levelOnWeb));
                    MyCabinetCanvas.AddMissingFreeScores(false);
                }
                else if (instrument != instrumentOnWeb || subInstrumentId != subInstrumentOnWeb)
                {
                    BasicObjects.Instance.SettingsManager.SetUserInstrumentWithoutRequest(int.Parse(instrumentOnWeb), subInstrumentOnWeb, UILocation.None);
                    MyCabinetCanvas.AddMissingFreeScores(false);
                }
                else if (userLevel != levelOnWeb)
                {
                    BasicObjects.Instance.SettingsManager.SetUserLevelWithoutRequest(int.Parse(levelOnWeb));
                }

                //SOS It is possible that there is no saved instrument if user did not change settings but had uninstalled app before
                if (!PlayerPrefs.HasKey(PlayerPrefsKeys.InstrumentId))
                {
                    PlayerPrefs.SetString(PlayerPrefsKeys.InstrumentId, instrumentOnWeb);
                }

                PlayerPrefs.Save();
                // One Save covers all the pref writes above; Firebase user properties are then
                // resubmitted with the new values.
                ExternalAnalyticsManagerBehaviour.SubmitFirebaseUserProperties();
            }
            else
            {
                Debug.LogError("iGetUserInfo ERROR: " + (generalJsonResult.list.Count > 1 ? generalJsonResult.list[1].str : "no error message"));
                AccessManager.Instance.UserType = AccessManager.UserTypes.Unknown;
            }

            tr.Dispose();
        }
        else
        {
            Debug.LogError("iGetUserInfo ERROR: " + tr.Error);
            AccessManager.Instance.UserType = AccessManager.UserTypes.Unknown;
        }
    }

    #endregion GetUserinfo        

    #region FireBase
    /// <summary>
    /// Parses "key&gt;value" pairs separated by '|'. "instrumentId&gt;5|postId&gt;120" gives two
    /// entries. A piece with no '&gt;' or with more than one is dropped, and a repeated key makes
    /// Dictionary.Add throw.
    /// </summary>
    public void HandleDeepLinkString(string deepLinkData)
    {
        //Convert string to dictionary
        Debug.Log("HandleDeepLinkString: " + deepLinkData);

        Dictionary<string, string> objects = new Dictionary<string, string>();
        foreach (var item in deepLinkData.Split('|'))
        {
            var objectSplitItem = item.Split('>');
            if (objectSplitItem.Length == 2)
            {
                objects.Add(objectSplitItem[0], objectSplitItem[1]);
            }
        }
        HandleDeepLinkDictionary(objects);
    }

    /// <summary>
    /// Collects the instrument, search, filter and shortcut keys, then picks one navigation by
    /// priority. A numeric postId with an instrument opens that score's details. An instrument
    /// alone opens Discover for the highlights, popular or discover keys, a filtered search for
    /// search_all, shop_bundles or a search request, and Discover otherwise. Without an instrument,
    /// free-trial-banner opens the trial popup; with neither, nothing opens.
    /// </summary>
    public void HandleDeepLinkDictionary(Dictionary<string, string> deepLinkDataDictionary)
    {
        Debug.Log("Retrieved deep link with data:" + (deepLinkDataDictionary != null ? "" : " null"));

        // deeplinks are intended to send the user somewhere inside shop
        // if that is the case, after retrieving the required parameters, we just call "OpenShopWith..."
        // and pass an optional parameter with a webfilter tag

        // music instruments are required for this to work
        int instrumentId = -1;
        foreach (KeyValuePair<string, string> pair in deepLinkDataDictionary)
        {
            Debug.Log("Key = {" + pair.Key + "} + Value = {" + pair.Value + "}");
            // Any key containing "nstrumentId" counts, so "instrumentId" and "InstrumentId" both
            // match. When several match, the last one enumerated wins. The value is parsed with
            // int.Parse.
            if (pair.Key.Contains("nstrumentId"))
            {
                instrumentId = int.Parse(pair.Value);
            }
        }

        string searchRequest = null;
        // search-string takes precedence; searchRequest is used only when search-string is absent.
        if (deepLinkDataDictionary.ContainsKey("search-string"))
        {
            searchRequest = deepLinkDataDictionary["search-string"];
        }
        if (searchRequest == null && deepLinkDataDictionary.ContainsKey("searchRequest"))
        {
            searchRequest = deepLinkDataDictionary["searchRequest"];
        }

        //Filters
        string composerFilter = null;
        // Each filter key fills one parameter, and missing keys stay null, which the search
        // coroutine skips. feature fills tomFilter and fifths fills keyFilter.
        if (deepLinkDataDictionary.ContainsKey("composer"))
        {
            composerFilter = deepLinkDataDictionary["composer"];
        }

        string accompanimentFilter = null;
        if (deepLinkDataDictionary.ContainsKey("accompaniment"))
        {
            accompanimentFilter = deepLinkDataDictionary["accompaniment"];
        }

        string difficultyFilter = null;
        if (deepLinkDataDictionary.ContainsKey("difficulty-level"))
        {
            difficultyFilter = deepLinkDataDictionary["difficulty-level"];
        }

        string styleFilter = null;
        if (deepLinkDataDictionary.ContainsKey("style"))
        {
            styleFilter = deepLinkDataDictionary["style"];
        }

        string tomFilter = null;
        if (deepLinkDataDictionary.ContainsKey("feature"))
        {
            tomFilter = deepLinkDataDictionary["feature"];
        }

        string durationFilter = null;
        if (deepLinkDataDictionary.ContainsKey("duration"))
        {
            durationFilter = deepLinkDataDictionary["duration"];
        }

        string tempoFilter = null;
        if (deepLinkDataDictionary.ContainsKey("tempo"))
        {
            tempoFilter = deepLinkDataDictionary["tempo"];
        }

        string keyFilter = null;
        if (deepLinkDataDictionary.ContainsKey("fifths"))
        {
            keyFilter = deepLinkDataDictionary["fifths"];
        }

        // Tag filter
        string tagId = null;
        if (deepLinkDataDictionary.ContainsKey("tag-id"))
        {
            tagId = deepLinkDataDictionary["tag-id"];
        }

        string tagValue = null;
        if (deepLinkDataDictionary.ContainsKey("tag-value"))
        {
            tagValue = deepLinkDataDictionary["tag-value"];
        }

        //end filters

        //Open with type (collection or bundle)
        // search all is now the same as search collections
        string searchAll = null;
        // When both keys exist, search_all overrides shop_browse; search_collections overrides
        // shop_bundles in the same way below.
        if (deepLinkDataDictionary.ContainsKey("shop_browse"))
        {
            searchAll = deepLinkDataDictionary["shop_browse"];
        }
        if (deepLinkDataDictionary.ContainsKey("search_all"))
        {
            searchAll = deepLinkDataDictionary["search_all"];
        }

        // bundles are now the same as collections
        string searchBundles = null;
        if (deepLinkDataDictionary.ContainsKey("shop_bundles"))
        {
            searchBundles = deepLinkDataDictionary["shop_bundles"];
        }
        if (deepLinkDataDictionary.ContainsKey("search_collections"))
        {
            searchBundles = deepLinkDataDictionary["search_collections"];
        }
        //End - Open with type (collection or bundle)

        // highlights and popular are now the same as discover
        string highlights = null;
        if (deepLinkDataDictionary.ContainsKey("shop_highlights"))
        {
            highlights = deepLinkDataDictionary["shop_highlights"];
        }

        string popular = null;
        if (deepLinkDataDictionary.ContainsKey("shop_popular"))
        {
            popular = deepLinkDataDictionary["shop_popular"];
        }

        string discoverWildTalents = null;
        if (deepLinkDataDictionary.ContainsKey("discover"))
        {
            discoverWildTalents = deepLinkDataDictionary["discover"];
        }

        // open details page of a specific song
        string postIdString = null;
        if (deepLinkDataDictionary.ContainsKey("postId"))
        {
            postIdString = deepLinkDataDictionary["postId"];
        }

        // special shortcuts that are independent from instrument or filter data
        string freeTrialBanner = null;
        if (deepLinkDataDictionary.ContainsKey("free-trial-banner"))
        {
            freeTrialBanner = deepLinkDataDictionary["free-trial-banner"];
        }

        //Open score page
        if (!string.IsNullOrEmpty(postIdString) && int.TryParse(postIdString, out int postId) && instrumentId != -1)
        {
            // The type is Unknown, so phone mode opens the regular score product page. A postId
            // that is not numeric falls through to the instrument-only navigation.
            Debug.Log("OpenShopWithPostId=" + postIdString);

            OpenScoreDetailsById(postId, ShopStateBehaviour.ScoreType.Unknown, instrumentId, new PurchaseSource(UILocation.DeepLink));
        }
        else if (instrumentId != -1)
        {
            // navigations with instrument ids

            if (highlights != null)
            {
                OpenDiscover(instrumentId, -1, UILocation.DeepLink);
            }
            else if (popular != null)
            {
                OpenDiscover(instrumentId, -1, UILocation.DeepLink);
            }
            else if (discoverWildTalents != null)
            {
                OpenDiscover(instrumentId, -1, UILocation.DeepLink);
            }
            else if (searchAll != null)
            {
                // search all is now the same as search collections
                OpenShopWithFilters(instrumentId, true, searchRequest, composerFilter, accompanimentFilter, difficultyFilter, styleFilter,
                  tomFilter, durationFilter, tempoFilter, keyFilter, tagId, tagValue);
            }
            else if (searchBundles != null)
            {
                // bundles are now the same as collections
                OpenShopWithFilters(instrumentId, false, searchRequest, composerFilter, accompanimentFilter, difficultyFilter, styleFilter,
                  tomFilter, durationFilter, tempoFilter, keyFilter, tagId, tagValue);
            }
            else if (searchRequest != null)
            {
                // A search request without search_all or shop_bundles still browses all items, as
                // search_all does.
                OpenShopWithFilters(instrumentId, true, searchRequest, composerFilter, accompanimentFilter, difficultyFilter, styleFilter,
                   tomFilter, durationFilter, tempoFilter, keyFilter, tagId, tagValue);
            }
            else
            {
                OpenDiscover(instrumentId, -1, UILocation.DeepLink);
            }
        }
        else if (freeTrialBanner != null)
        {
            // special case: open free trial popup
            FreeTrialBannerBehaviour banner = FindObjectOfType<FreeTrialBannerBehaviour>();
            // The banner is looked up among loaded objects. Without one, Discover opens with
            // OpenDiscover's default instrument 1.
            if (banner != null)
            {
                Debug.Log("Will show free trial banner. ftb=" + banner);
                StartCoroutine(banner.OpenFreeTrialPopupWhenReadyCoroutine());
            }
            else
            {
                //Unknown banner, just open Discover
                OpenDiscover();
            }

        }
    }

    /// <summary>
    /// A positive instrumentId becomes the shop instrument; 0 or less keeps the current one. The
    /// panel then follows the resulting shop instrument: MusicTheory for SkipSetInstrumentId,
    /// Discover otherwise.
    /// </summary>
    private void OpenDiscover(int instrumentId = 1, int sectionId = -1, UILocation source = UILocation.DeepLink)
    {
        if (instrumentId > 0)
        {
            BasicObjects.Instance.SettingsManager.SetShopInstrument(instrumentId, source);
        }

        if (BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == SkipSetInstrumentId)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, true);
        }
        else
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover, true);
        }

        //No direct link to section is available since data is loaded am async way
        if (sectionId > 0)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover.SectionPanel, false);
        }
    }

    /// <summary>
    /// Unlike the other paths, this writes the id straight to the InstrumentId pref through
    /// SetInstrument rather than through the settings manager. The music theory check uses the
    /// passed id, so -1 always goes to the shop.
    /// </summary>
    [Obsolete("Use OpenDiscover instead")]
    private IEnumerator OpenShopHighlightsOrPopularCoroutine(int instrumentId, bool isHighlights)
    {
        Debug.Log("Open Shop Highlights or Popular instrumentId=" + instrumentId + ", isHighlights=" + isHighlights);

        yield return new WaitForEndOfFrame(); //Allow shopview's awake to process

        if (instrumentId != -1)
        {
            SetInstrument(instrumentId);
        }

        if (instrumentId == SkipSetInstrumentId)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, false, true);
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MusicTheoryOpened);
        }
        else
        {
            // OpenShopScene reloads and opens Search; the download list is cleared one frame
            // later.
            OpenShopScene();

            yield return new WaitForEndOfFrame();

            PersistentSingletonPrefab<DownloadManager>.Instance.ClearDownloadList();
        }
    }

    /// <summary>
    /// Waits a frame and sets the shop instrument, then either opens a music theory bundle or
    /// configures Search. The tag defaults to empty and postId to 0.
    /// </summary>
    private IEnumerator OpenShopBrowseOrBundlesWithSearchRequestCoroutine(int instrumentId, bool isBrowse, string searchRequest, string composerFilter, string accompanimentFilter,
                                                               string difficultyFilter, string styleFilter, string tomFilter, string durationFilter, string tempoFilter, string keyFilter, string tagId = "", string tagValue = "", int postId = 0)
    {
        yield return new WaitForEndOfFrame(); //Allow shopview's awake to process

        BasicObjects.Instance.SettingsManager.SetShopInstrument(instrumentId, UILocation.DeepLink);

        // For music theory, the bundle holding an item whose title equals searchRequest or whose
        // SongId equals postId is opened. Only the first match counts and the coroutine ends
        // there; with no match, only the panel stays open.
        if (instrumentId == SkipSetInstrumentId)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, false, true);
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MusicTheoryOpened);

            // We have to find a link to the details page and open it
            MusicTheoryPanelBehaviour mtLink = BasicObjects.Instance.ScreenManager.MusicTheory;

            //Wait for mt to load
            while (mtLink.MusicTheoryLoadingState < MusicTheoryPanelBehaviour.MusicTheoryLoadingStates.WebDataReady)
            {
                yield return null;
            }

            // The wait relies on the loading states being ordered, so any state at or past
            // WebDataReady ends it.
            for (int bundleIndex = 0; bundleIndex < mtLink.shoppingItems.Count; ++bundleIndex)
            {
                for (int collectionIndex = 0; collectionIndex < mtLink.shoppingItems[bundleIndex].BundleItemsData.Count; ++collectionIndex)
                {
                    if (mtLink.shoppingItems[bundleIndex].BundleItemsData[collectionIndex].Title == searchRequest
                        || mtLink.shoppingItems[bundleIndex].BundleItemsData[collectionIndex].SongId == postId)
                    {
                        // A bundle without a behaviour is not opened, but the search still stops
                        // at the match.
                        if (mtLink.shoppingItems[bundleIndex].MusicTheoryBundleBehaviour != null)
                        {
                            mtLink.shoppingItems[bundleIndex].MusicTheoryBundleBehaviour.OnOpenClick();
                        }

                        yield break;
                    }
                }
            }

        }
        else
        {
            //Open specified tab
            DeepLinkPostIdToSarch = postId.ToString();

            // The post id was stored as text just above, "0" when none, before the shop reloads.
            // The Search panel reference comes from OpenShopScene.
            SearchPanelBehaviour _shopLink = OpenShopScene();

            yield return new WaitForEndOfFrame();

            // The toggle shows collections only when isBrowse is false.
            BasicObjects.Instance.ScreenManager.Search.CollectionsOnlyToggle.IsOn = !isBrowse;

            //All other webfilters
            List<KeyValuePair<FilterType, string>> webIdFilters = new List<KeyValuePair<FilterType, string>>();
            // Filters are collected in a fixed order, and null or empty values are skipped.
            if (!string.IsNullOrEmpty(composerFilter))
            {
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Composers, composerFilter));
            }
            if (!string.IsNullOrEmpty(accompanimentFilter))
            {
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Accompaniments, accompanimentFilter));
            }
            if (!string.IsNullOrEmpty(difficultyFilter))
            {
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Difficulty, difficultyFilter));
            }
            if (!string.IsNullOrEmpty(styleFilter))
            {
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.MusicStyles, styleFilter));
            }
            if (!string.IsNullOrEmpty(tomFilter))
            {
                // title was changed to "Featuring"
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.TomFilters, tomFilter));
            }
            if (!string.IsNullOrEmpty(durationFilter))
            {
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Duration, durationFilter));
            }
            if (!string.IsNullOrEmpty(tempoFilter))
            {
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Tempo, tempoFilter));
            }
            if (!string.IsNullOrEmpty(keyFilter))
            {
                webIdFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Key, keyFilter));
            }

            // Filters are reset before the tag is applied, so filters from the previous search do
            // not carry over. tagValue is passed even when null.
            _shopLink.FiltersManager.ResetAllFilters();
            if (!string.IsNullOrEmpty(tagId))
            {
                _shopLink.FiltersManager.SetTagFilter(tagId, tagValue);
            }

            // If we have some webIdFilters, use those filters first
            // else if we have a deep link search request, use that
            // else just search
            // note that SetFiltersByIds will trigger a search if it's needed
            if (webIdFilters.Count > 0)
            {
                _shopLink.FiltersManager.SetFiltersByIds(webIdFilters, searchRequest);
            }
            else if (!string.IsNullOrEmpty(searchRequest))
            {
                _shopLink.FiltersManager.SetKeywordFilter(searchRequest);
            }
            else
            {
                _shopLink.OnSearchClick();
            }

            // there are 3 possible outcomes
            // either SetFiltersByIds didn't trigger a search, or
            // we're using searchRequest string, or
            // we're opening a detail page
            if (!string.IsNullOrEmpty(searchRequest) || postId > 0)
            {
                // Example: a composer filter with search "x" goes through SetFiltersByIds, while
                // search "x" alone goes through SetKeywordFilter; both then get this extra
                // OnSearchClick. With no filters, search or post id, only the earlier
                // OnSearchClick runs.
                _shopLink.OnSearchClick();
            }
        }
    }

    /// <summary>
    /// Tracks the tuner opening with the basic purchase source and the profile instrument id, then
    /// opens the tuner panel.
    /// </summary>
    public void OpenTuner()
    {
        // Mixpanel event
        PurchaseSource source = BasicObjects.Instance.ScreenManager.GetBasicPurchaseSource();
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.TunerOpen, source.AppendParameters(new Dictionary<string, string> {
            {"Profile Instrument", BasicObjects.Instance.SettingsManager.GetUserInstrumentId().ToString(CultureInfo.InvariantCulture)}
        }, "Source"));
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.TunerPanel, false, true);
    }
    #endregion FireBase

    /// <summary>
    /// Only the stored InstrumentId pref changes; the settings manager is not called.
    /// </summary>
    void SetInstrument(int instrumentId)
    {
        string newId = instrumentId.ToString(CultureInfo.InvariantCulture);
        PlayerPrefs.SetString(PlayerPrefsKeys.InstrumentId, newId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reloads Search, opens it and tracks the event. The instrument name falls back to the stored
    /// InstrumentId string when the lookup returns an empty string. The Search panel is returned so
    /// the caller can set filters on it.
    /// </summary>
    SearchPanelBehaviour OpenShopScene()
    {
        BasicObjects.Instance.ScreenManager.Search.ReloadShop();
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Search, true);

        string instrumentName = "";
        instrumentName = InstrumentDataConverter.GetInstrumentName(BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopOpened, new Dictionary<string, string> {
            {"Instrument", instrumentName == "" ? PlayerPrefs.GetString(PlayerPrefsKeys.InstrumentId) : instrumentName}
        });
        return BasicObjects.Instance.ScreenManager.Search;
    }
}
