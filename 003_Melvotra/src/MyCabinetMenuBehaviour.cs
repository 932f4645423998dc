/*
 * Drives the score library screen. It loads the owned items from the product downloader, sorts
 * them in place, and rebuilds a scrolling list of recent songs, folders and grouped songs in a
 * coroutine that yields every few items. Opening the panel restores the sort order and view mode
 * from PlayerPrefs, then calls Reload, which refreshes the items, leaves edit mode, rebuilds the
 * list and may run a one-shot shared-content check. Closing saves the scroll position before
 * clearing the list. Only one build runs at a time, and other coroutines poll CreatingCabinetItems
 * to wait for it to finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MyCabinetMenuBehaviour : PanelBase, IGoToTop
{
    /// <summary>
    /// Highlighted on every open so the Scores tab shows as active while this panel is visible.
    /// </summary>
    [SerializeField] NavigationBarBehaviour navigationBar;
    public ScoresHeaderBehaviour Header;
    public SelectCabinetSongsButtonBehaviour SelectCabinetManager;
    public InputField SearchText;
    public CabinetScrollManagerBehaviour ScrollManager;
    public RectTransform ScrollMask;
    /// <summary>
    /// Extra gap added to a visible banner's height when UpdateLayout computes the bottom inset of
    /// the scroll area.
    /// </summary>
    public float ScrollPadding = 48;
    public GameObject NoResultsFound;
    public Text NoResultsFoundText;
    public GameObject BottomGradient;
    /**************************** FOLDERS **************************/
    [Header("Panels")]
    public ViewFolderPanelBehaviour ViewFolderPanel;
    public PanelBase TeacherVerificationPanel;
    public AllPurchasesPanelBehaviour AllPurchasesPanel;
    public MyScoresSettingsBehaviour MyScoresSettingsPanel;
    /// <summary>
    /// One-shot request consumed by Reload: when true, Reload clears it and starts
    /// CheckForNewSharedContent, so the check runs on one reload only.
    /// </summary>
    public static bool CheckForNewSharedContentOnStart;

    /// <summary>
    /// Shared list of the user's items. UpdateCabinetItems replaces it and SortShoppingItems
    /// reorders it in place. The build coroutine, the tuner check and recording deletion all read
    /// it. While it is null, CreateCabinetItemsCoroutine does nothing.
    /// </summary>
    public List<ShoppingItem> CabinetItems;

    private bool SongDownloadInProgress = false;
    
    /**************************** SETTINGS **************************/
    [Space]
    private System.Collections.Generic.HashSet<int> tunerBannedInstruments = new HashSet<int> { 42, 299, 287, 296 };

    /******************** PREVIOUS CABINET *********************/
    [Header("Previous Cabinet")] public Animator SendStudentInvitationsPopUP;
    public Animator ManageSharedContentPopUP;
    public Animator CreateAccountPopUp;
    public Animator NewSharedContentPopUp;
    public Animator ReferPopUp;
    public Animator DeleteAccountConfirmation;
    public Animator RegisterPushNotificationsShopPopUp;
    public Animator RegisterPushNotificationsMTPopUp;
    public Text[] RegisterPushNotificationsInstrumentTexts;

    private int localSongToDeleteId = -1;
    /// <summary>
    /// Set by PrepareForRecordingDeletion and read by OnDeleteRecordingConfirmYesPress. They carry
    /// the chosen recording across the confirmation popup, because the popup callbacks take no
    /// arguments.
    /// </summary>
    private int localRecordingToDeleteId = -1;
    private int localRecordingToDeleteSongId = -1;
    private bool localRecordingToDeleteIsVideo;

    public Animator DeleteSongConfirmPopUp;
    public Animator DeleteRecordingConfirmPopUp;
    public PopUpOpenButtonBehaviour HelpButton;

    public Button RestorePurchasesBtn;
    public RectTransform ShareLogsBtn;
    public RectTransform SettingsPanelBackground;

    // mac/pc
    public GameObject RateUsButton;
    public RectTransform HelpMenuContainer;
    private bool CabinetResolutionIsPortrait;

    /// <summary>
    /// Number of entries placed by the last build. Set to the folder count, then raised by one per
    /// listed song. When zero, the no-results message is shown and SaveCabinetScrollViewPosition
    /// stores the top position.
    /// </summary>
    private int ItemCountInCabinet;
    /// <summary>
    /// Persisted as its int value under "CabinetSorting" by OnSortingValueChanged. OnOpened reads
    /// it back whenever the key exists.
    /// </summary>
    public CABINET_SORTING SortingType = CABINET_SORTING.DOWNLOAD_DATE;
    
    /******************** View mode *********************/
    public bool IsGridView
    {
        // Loaded lazily from PlayerPrefs on first read. A missing key defaults to 1, so a new
        // install starts in grid view.
        get
        {
            if(!_isGridView.HasValue)
                _isGridView = PlayerPrefs.GetInt("CabinetGridView", 1) != 0;
            return _isGridView.Value;
        }
        // The header highlight is updated even when the value is unchanged. A real change is
        // saved, the scroll size is recomputed, and the list is rebuilt because grid and list
        // cells differ.
        set
        {
            Header.HighlightViewMode(value);
            if (_isGridView != null && _isGridView.Value == value)
                return;
            
            _isGridView = value;
            PlayerPrefs.SetInt("CabinetGridView", value ? 1 : 0);
            PlayerPrefs.Save();
            ScrollManager.UpdateScrollSize();
            StartCreateCabinetItemsCoroutine();
        }
    }
    /// <summary>
    /// Null until the first read or write. This lets the setter tell "never loaded" apart from a
    /// stored false.
    /// </summary>
    private bool? _isGridView;
    /// <summary>
    /// True from the start of a build until its last step. CheckForNewSharedContentCoroutine,
    /// FocusCabinetOnItemCoroutine and OnSearchClick check it so they don't act on a half-built
    /// list.
    /// </summary>
    public bool CreatingCabinetItems;
    /// <summary>
    /// Handle of the running build. StartCreateCabinetItemsCoroutine uses it to stop the previous
    /// build before starting a new one.
    /// </summary>
    private Coroutine CabinetItemsCreationCoroutine;
    /// <summary>
    /// Set when a build opened the preloader itself. It tells the end of the build to close the
    /// preloader.
    /// </summary>
    private bool ClosePreloaderAfterCoroutine;

    public CountdownBannerBehaviour CountdownBanner;
    public FreeTrialBannerBehaviour FreeTrialBanner;
    public GameObject ViewLogButton;

    // show dialog for instrument notifications
    private readonly List<int> ShopOpensToOpenPushNotificationRegistration = new List<int>{ 3, 13, 63 };
    /// <summary>
    /// Holds an auto-synch notice that arrived while the panel was closed. OnOpened shows it after
    /// Reload.
    /// </summary>
    private bool HasMoreSongsMessage = false;

    /// <summary>
    /// Starts with a collapsed header and an empty list. On desktop, or in the editor outside phone
    /// mode, it hides the rate button and moves the help menu to a fixed vertical position.
    /// </summary>
    private void Start()
    {
        Header.SetCollapsed(true);
        ClearScrollContent();

        if ((MyPlatform.PC || MyPlatform.MAC || (MyPlatform.EDITOR && !SETTINGS.PhoneMode)))
        {
            if(RateUsButton != null)
                RateUsButton.SetActive(false);
            if (HelpMenuContainer != null)
                HelpMenuContainer.anchoredPosition = new Vector2(HelpMenuContainer.anchoredPosition.x, 568);
        }
    }
    
    /// <summary>
    /// Empties the scroll manager and hides the no-results message. The build coroutine calls this
    /// before adding entries, and OnClosed calls it after saving the scroll position.
    /// </summary>
    public void ClearScrollContent()
    {
        ScrollManager.ResetState();
        ItemCountInCabinet = 0;
        NoResultsFound.SetActive(false);
    }

    /// <summary>
    /// UI hook that goes through the IsGridView setter, so a change is saved and triggers a
    /// rebuild.
    /// </summary>
    public void OnViewModeChanged(bool isGrid)
    {
        IsGridView = isGrid;
    }

    /// <summary>
    /// Returns null when no list element has been created for the id, for example when the item
    /// sits in a folder or is filtered out.
    /// </summary>
    public CabinetItemBehaviour GetExistingCabinetItem(int scoreId)
    {
        var data = ScrollManager.GetCreatedSongElementById(scoreId);
        return data != null ? data.Item.CabinetItemBeh : null;
    }

    public void OnOpenMyScoresSettings()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(MyScoresSettingsPanel);
    }

    /// <summary>
    /// If the panel is open, the notice shows at once. Otherwise it is deferred through
    /// HasMoreSongsMessage until the next OnOpened.
    /// </summary>
    public void ShowAutoSynchMessageWhenInCabinet()
    {
        if (this.IsOpened)
            ShowAutoSynchMessageNow();
        else
            HasMoreSongsMessage = true;
    }

    /// <summary>
    /// Clears the deferred flag first so the notice appears once. The highlighted button opens the
    /// all-purchases panel and closes this popup; the other button uses the popup's default
    /// callback.
    /// </summary>
    private void ShowAutoSynchMessageNow()
    {
        HasMoreSongsMessage = false;
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.AutoSynchLoadMoreTitle.Get(), VOCABULARY.AutoSynchLoadMoreMessage.Get(), 
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.AutoSynchLoadMoreYes.Get(), isHighlighted = true, callback =  delegate { this.OpenAllPurchasesPopup(); BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup); } }, 
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.AutoSynchLoadMoreNo.Get(), callback = BasicObjects.Instance.ScreenManager.UniversalPopup.DefaultCallback });
    }
    
    /// <summary>
    /// Starts the poster request as a coroutine owned by this panel, so it stops if the panel's
    /// object is disabled.
    /// </summary>
    public void CheckForPoster()
    {
        StartCoroutine(CheckForPosterCoroutine());
    }

    /// <summary>
    /// Posts the user's context to the server action iGetLastPoster and hands the response to
    /// ExtractPoster. A failed request ends the coroutine without showing anything.
    /// </summary>
    public IEnumerator CheckForPosterCoroutine()
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "iGetLastPoster");
        form.AddField("instrument", BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("userLevel", PlayerPrefs.GetString("UserLevelId", "-2"));
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("subscriptionActive", AccessManager.Instance.Subscription.IsSubscriptionActive ? 1 : 0);
        form.AddField("includeHidden", SearchPanelBehaviour.IncludeHidden ? 1 : 0);
        form.AddField("testFlight", (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.PC) ? 0 : 1);
        // In verbose mode, logs the same field values the form carries, one per line.
        if (debug.IsVerbose)
        {
            string log = "";
            log += "action: iGetLastPoster\n";
            log += "instrument: " + BasicObjects.Instance.SettingsManager.GetShopInstrumentId() + "\n";
            log += "langCode: " + VOCABULARY.GetCurrentWebLangCode() + "\n";
            log += "userLevel: " + PlayerPrefs.GetString("UserLevelId", "-2") + "\n";
            log += "email: " + BasicObjects.Instance.SettingsManager.GetUserEmail() + "\n";
            log += "subscriptionActive: " + (AccessManager.Instance.Subscription.IsSubscriptionActive ? 1 : 0) + "\n";
            log += "includeHidden: " + (SearchPanelBehaviour.IncludeHidden ? 1 : 0) + "\n";
            log += "testFlight: " + ((MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.PC) ? 0 : 1) + "\n";
            Debug.Log(log);
        }

	    var tr = new MelvotraRequest(this, form, "", "iGetLastPoster");
	    yield return tr.coroutine;
	    // WWWRHasError decides failure; verbose mode is passed on so it can log details.
	    if (ProductDownloaderBehaviour.WWWRHasError(tr, debug.IsVerbose))
		    yield break;

	    // The raw response is re-encoded by FixCharacterEncoding before JSON parsing.
	    var wwwText = DownloadManager.FixCharacterEncoding(tr.Response);
        ExtractPoster(wwwText);
        tr.Dispose();
    }

    /// <summary>
    /// Parses the poster response and opens the poster panel, subject to a per-poster show limit
    /// stored in PlayerPrefs. It returns early when the user is not logged in, while configuration
    /// is in progress, or when the status element is not 1.
    /// </summary>
    private void ExtractPoster(string wwwText)
    {
        if (PlayerPrefs.GetInt("UserLoggedIn") != 1 || 
            PlayerPrefs.GetInt("IsConfigurationInProcess") == 1){
            return;
        }

        // The response is read positionally. Element 0 is a numeric status, and element 1 is an
        // array of poster fields in a fixed order.
        JSONObject jsonData = new JSONObject(wwwText);
        if(debug.IsVerbose)
            Debug.Log("iGetLastPoster: "+ wwwText);
        if (jsonData.list[0].n != 1)
        {
            Debug.Log("ExtractPoster Wrong status");
            return;
        }

        JSONObject posterData = jsonData.list[1];

        // Indices 0 to 9 of the poster array are read by position, with index 7 held back for the
        // analytics properties. A response with fewer than ten entries makes these lookups fail,
        // and non-numeric id or limit strings make int.Parse throw.
        int posterId = int.Parse(posterData.list[0].str);
        string title = posterData.list[1].str;
        string bannerTextColorHex = posterData.list[2].str;
        string pictUrl = posterData.list[3].str;
        string backgroundUrl = posterData.list[4].str;
        int maxOpenPosterCount = int.Parse(posterData.list[5].str);
        string mixPanelId = posterData.list[6].str;
        string target = posterData.list[8].str;
        string bannerText = posterData.list[9].str;
        // Index 10 is optional. It is parsed with the invariant culture, so "1.2" reads the same
        // on any locale, and it falls back to 1.05 when missing.
        float bannerVerticalSize = posterData.list.Count > 10 ? float.Parse(posterData.list[10].str, System.Globalization.CultureInfo.InvariantCulture) : 1.05f;

        PosterData poster = new PosterData(posterId, title, POSTER_LOCATION.Cabinet, bannerTextColorHex, pictUrl, backgroundUrl, maxOpenPosterCount, mixPanelId, target, bannerVerticalSize);

        // Attention: PlayerPrefs.GetInt returns int, not bool!
        // If there is pop up limit for the poster, check how many times it has been shown already
        int showCount = PlayerPrefs.GetInt("PosterCountId" + posterId.ToString(System.Globalization.CultureInfo.InvariantCulture), 0);
        // Once the stored count reaches the limit, the poster is skipped unless hidden content is
        // included. For example, a limit of 3 with a stored count of 3 returns here, while a count
        // of 2 goes on to show it and stores 3.
        if (showCount >= maxOpenPosterCount && !SearchPanelBehaviour.IncludeHidden)
        {
            return;
        }
        // The counter is raised and saved before the panel opens. A poster therefore counts as
        // shown even if the user closes it at once.
        showCount++;
        PlayerPrefs.SetInt("PosterCountId" + posterId.ToString(System.Globalization.CultureInfo.InvariantCulture), showCount);
        PlayerPrefs.Save();

        // fill mixpanel properties
        Dictionary<string, string> properties = new Dictionary<string, string>();
        // Index 7 is an array of objects. Each key/value pair is copied into a flat dictionary,
        // and a nested object contributes its own pairs one level down. A repeated key keeps the
        // value read last.
        if (posterData.list[7].type == JSONObject.Type.ARRAY)
        {
            foreach (JSONObject property in posterData.list[7].list)
            {
                for (int propertyIndex = 0; propertyIndex < property.keys.Count; propertyIndex++)
                {
                    if (property.list[propertyIndex].IsObject)
                    {
                        var propertyData = property.list[propertyIndex];
                        for(int propObj = 0; propObj < propertyData.keys.Count; propObj++)
                        {
                            properties[propertyData.keys[propObj]] = propertyData.list[propObj].str;
                        }
                    }
                    else
                    {
                        properties[property.keys[propertyIndex]] = property.list[propertyIndex].str;
                    }
                }
            }
        }

        // Opens the poster panel, then gives it the poster, the analytics properties and the
        // banner text.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.PosterPanel);
        BasicObjects.Instance.ScreenManager.PosterPanel.SetPoster(poster, properties, bannerText, true);
    }
    
    /// <summary>
    /// Lets the user see the previous session's log file. On phones, a renamed copy is shared
    /// through the native share sheet. On other platforms, the file is opened with the system's
    /// default handler. If the path is empty or the file is missing, an alert is shown.
    /// </summary>
    public void ViewLogFile()
    {
        // log click
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ViewLog, new Dictionary<string, string>
        {
            { "Time Since Start in sec", Mathf.RoundToInt(Time.time).ToString(System.Globalization.CultureInfo.InvariantCulture) },
            { "Email", BasicObjects.Instance.SettingsManager.GetUserEmail() }
        });

        string path = CustomDebug.PrevLogFilePath;
        if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
        {
            if (MyPlatform.ANDROID || MyPlatform.IOS)
            {
                // ChangeExtension replaces the extension with the app version, a UTC sortable
                // timestamp and ".txt". Each share therefore creates a new file name, so File.Copy
                // does not hit an existing target.
                string newPath = System.IO.Path.ChangeExtension(path,
                    "v" + Application.version + "_" + System.DateTime.UtcNow.ToString("s") + ".txt");
                System.IO.File.Copy(path, newPath);
                NativeWrapper.ShareVideo(newPath);
            }
            else
            {
                System.Diagnostics.Process.Start(path);
            }
        }
        else
        {
            NativeWrapper.ShowAlert("Cannot find log file", "Please restart Melvotra and try again");
        }
    }

    /*********************** SORTING **********************/
    public void SetSortingType(CABINET_SORTING sortingType)
    {
        // Shares the save-sort-rebuild path with UI changes made directly to SortingType.
        SortingType = sortingType;
        OnSortingValueChanged();
    }

    /// <summary>
    /// Saves the sort choice, reorders CabinetItems in place, and rebuilds the list so the section
    /// headers follow the new order.
    /// </summary>
    public void OnSortingValueChanged()
    {
        PlayerPrefs.SetInt("CabinetSorting", (int)SortingType);
        PlayerPrefs.Save();

        SortCabinetItems();
        StartCreateCabinetItemsCoroutine();
    }
    
    /// <summary>
    /// Opens the same address both through Application.OpenURL and through RedirectToWeb.
    /// </summary>
    public void OnPrivacyButtonClick()
    {
        Application.OpenURL("https://ws.vendor.example/ApplePrivacy/");
        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("https://ws.vendor.example/ApplePrivacy/");
    }

    public void OnTermsButtonClick()
    {
        Application.OpenURL("https://ws.vendor.example/AppleTerms/");
        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("https://ws.vendor.example/AppleTerms/");
    }
    
    /// <summary>
    /// Without internet, shows an alert and stops. Otherwise it ends selection mode first, then
    /// opens the profile panel for a logged-in user or the create-account popup for anyone else.
    /// </summary>
    [Obsolete("Use Profile tab")]
    public void OnMyAccountButtonClick()
    {
        if (!Melvotra.Framework.PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.MANoInternetText.Get());
            return;
        }

        // exit edit mode
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelecting)
            UnityEngine.Object.FindObjectOfType<SelectCabinetSongsButtonBehaviour>().OnClick();

        // A user counts as logged in only when the login flag is 1 and configuration is not in
        // progress. The same test gates the posters and the reload in OnOpened.
        if (PlayerPrefs.GetInt("UserLoggedIn", 0) == 1 && PlayerPrefs.GetInt("IsConfigurationInProcess") != 1) {
            BasicObjects.Instance.ScreenManager.OpenPanel(
                BasicObjects.Instance.ScreenManager.Profile, true, false);
        }
        else {
            BasicObjects.Instance.ScreenManager.OpenPopup(CreateAccountPopUp);
        }
    }

    /// <summary>
    /// UI entry point with no purchase source; it forwards a default PurchaseSource.
    /// </summary>
    public void OnGoPremiumClick()
    {
        OnGoPremiumClick(new PurchaseSource());
    }

    /// <summary>
    /// Requires internet. Desktop users are sent to the web shop. A mobile user with a paid
    /// subscription goes to the profile, and everyone else goes to the premium panel, with the
    /// source stored in a static field first.
    /// </summary>
    public void OnGoPremiumClick(PurchaseSource source)
    {
        if(!Melvotra.Framework.PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.InternetConnectionRequired.Get());
            return;
        }

        if (MyPlatform.PC || MyPlatform.MAC)
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop();
        else
        {
            if (AccessManager.Instance.Subscription.IsPaidSubscription)
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Profile, true, false);
            else
            {
                GoPremiumPanelBehaviour.Source = source;
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.GoPremium, false, false);
            }
        }
    }

    /// <summary>
    /// Opens the all-purchases panel only when online; otherwise shows a cannot-perform alert.
    /// </summary>
    public void OpenAllPurchasesPopup()
    {
	    if (Melvotra.Framework.PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
		    BasicObjects.Instance.ScreenManager.OpenPanel(AllPurchasesPanel);
	    else
		    NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
    }

    public void OpenTeacherVerificationPopup()
    {
	    BasicObjects.Instance.SettingsManager.OpenTeacherVerificationPanel();
    }

	/// <summary>
	/// The static colleagues flag is only ever set to true here, never cleared, before the
	/// shared-content popup opens.
	/// </summary>
	public void ManageSharedContent(bool colleaguesModeOn = false)
    {
	    if (colleaguesModeOn)
		    ManageSharedContentPanelBehaviour.ColleaguesModeOn = true;
	    BasicObjects.Instance.ScreenManager.OpenPopup(ManageSharedContentPopUP);
    }

    public void OpenStudentInvitationsPopUp()
    {
	    BasicObjects.Instance.ScreenManager.OpenPopup(SendStudentInvitationsPopUP);
    }

    /// <summary>
    /// Shop button handler; it goes through the same path as GoToSearch.
    /// </summary>
    public void OnShopClick()
    {
	    GoToSearch();
    }

    /// <summary>
    /// Leaves selection mode, clears the search box, counts the shop open, and opens either the
    /// music-theory panel or the search panel depending on the shop instrument. It also records
    /// analytics and, on iOS or in the editor, may ask the user to register for push notifications.
    /// </summary>
    public void GoToSearch()
    {
        // cancel editing when going to shop
        SelectCabinetManager.SetEditMode(false);

        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        SearchText.text = "";
        // increment  open shops number
        int numberOpenShops = PlayerPrefs.GetInt("NumberOfShopOpens", 0);
        // Only online opens are counted. Offline visits leave NumberOfShopOpens unchanged, so they
        // never trigger the push prompt below.
        numberOpenShops += Melvotra.Framework.PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable ? 1 : 0;
        PlayerPrefs.SetInt("NumberOfShopOpens", numberOpenShops);
        PlayerPrefs.Save();


        if (BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == InstrumentDataConverter.MusicTheoryID)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory);
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MusicTheoryOpened, null);
        }
        else
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Search, true, false);

            // The shop event uses the English instrument name and falls back to the numeric
            // instrument id when the name is empty.
            string instrumentName = "";
            instrumentName = InstrumentDataConverter.GetInstrumentName(BasicObjects.Instance.SettingsManager.GetShopInstrumentId(), LANGUAGE_CODE.En);
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopOpened, new Dictionary<string, string>
		    {
			    { "Instrument", instrumentName == "" ? BasicObjects.Instance.SettingsManager.GetShopInstrumentId().ToString() : instrumentName }
		    });
        }

        if (MyPlatform.IOS || MyPlatform.EDITOR)
        {
            // The prompt appears only when the saved open count exactly equals one of the listed
            // values, and only while the stored push token is not "1". For example, the third
            // counted open shows it, and the fourth does not.
            if (ShopOpensToOpenPushNotificationRegistration.Contains(numberOpenShops) &&
                PlayerPrefs.GetString("IOSPushNotificationToken", "") != "1")
            {
                // Every prompt label is filled with the user's instrument name in the current
                // language. The popup itself is chosen by the shop instrument, so the two can
                // differ.
                for (int i = 0; i < RegisterPushNotificationsInstrumentTexts.Length; i++)
                {
                    RegisterPushNotificationsInstrumentTexts[i].text = VOCABULARY.PushText1.Get() +
                                                      InstrumentDataConverter.GetInstrumentName(
                                                          BasicObjects.Instance.SettingsManager.GetUserInstrumentId(),
                                                          VOCABULARY.GetCurrentLangCode()) +
                                                      VOCABULARY.PushText2.Get();
                }

                BasicObjects.Instance.ScreenManager.OpenPopup(
                    BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == InstrumentDataConverter.MusicTheoryID
                        ? RegisterPushNotificationsMTPopUp
                        : RegisterPushNotificationsShopPopUp);
            }
        }

        // mixpanel updates
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSetOnce,new Dictionary<string, string>
		{
			{ "First Shop Open", MixPanelManagerBehaviour.GetCurrentTime() },
		});
        
        // Updates the user's analytics profile with the last open time (set) and adds 1 to the
        // shop-open count (add). The first-open time above is set once and later calls do not
        // overwrite it.
        MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
		{
			{ "Last Shop Open", MixPanelManagerBehaviour.GetCurrentTime() },
		});

        MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
		{
			{ "Number of Shop Open", "1" },
		});
    }

    /// <summary>
    /// Starts the server check for new shares as a coroutine on this panel.
    /// </summary>
    public void CheckForNewSharedContent()
    {
        StartCoroutine(CheckForNewSharedContentCoroutine());
    }

    /// <summary>
    /// Asks the server for the latest share date or dates and opens the new-shared-content popup
    /// when a server date is newer than the one stored locally, or when no local date is stored
    /// yet.
    /// </summary>
    IEnumerator CheckForNewSharedContentCoroutine()
    {
        // Waits two frames before checking whether the panel is still open, then waits until any
        // list build has finished so the popup does not appear over a half-built list.
        yield return null;

        yield return null;

        if (!this.IsOpened)
            yield break;

        while (this.CreatingCabinetItems)
            yield return null;

        WWWForm form = new WWWForm();

        // The sender type follows the user role: verified teachers send "teacher" plus
        // includeFriends=1 and receive two dates, students send "student", and everyone else sends
        // "friend".
        string sender = "friend";
        bool withFriendsMode = false;
        if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
        {
            sender = "teacher";
            form.AddField("includeFriends", 1);
            withFriendsMode = true;
        }
        else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
        {
            sender = "student";
        }

        form.AddField("action", "iGetLastShareDate");
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("sender", sender);

	    var tr = new MelvotraRequest(this, form, "", "iGetLastShareDate");
	    yield return tr.coroutine;
	    // Requests that fail are skipped silently, with no popup and no alert.
	    if (tr.Result == UnityWebRequest.Result.Success)
	    {
            string fromTeacherServerDate = "";
            string fromFriendServerDate = "";

            // Without friends mode, the reply is a single JSON string, and its quotes are
            // stripped. With friends mode, the reply is a two-element array of teacher date and
            // friend date.
            if (!withFriendsMode)
            {
                fromTeacherServerDate = tr.Response.Replace("\"", "");
            }
            else
            {

                JSONObject summaryData = new JSONObject(tr.Response);
                fromTeacherServerDate = summaryData.list[0].str;
                fromFriendServerDate = summaryData.list[1].str;

            }

            // The branches below give a non-empty server date one of two outcomes. An empty stored
            // date opens the popup at once. Otherwise the server date must parse with DATE_FORMAT,
            // and the popup opens when CompareScoreDates(server, stored) returns true. Teacher
            // dates are compared with "LastShareDate2" and friend dates with
            // "LastFriendShareDate".
            if (fromTeacherServerDate != "" || fromFriendServerDate != "")
            {
                string localDateString = PlayerPrefs.GetString("LastShareDate2", "");
                string myFriendsDateString = PlayerPrefs.GetString("LastFriendShareDate", "");

                if (!withFriendsMode)
                {
                    // just check last share date against what is in PP

                    if (localDateString == "")
                    {
                        // everything is empty, this can only happen for fresh file system
                        StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: false, serverDate: fromTeacherServerDate));
                    }
                    else
                    {
                        // make sure server date is not empty
                        if (DateTime.TryParseExact(fromTeacherServerDate, SETTINGS.DATE_FORMAT, null,
                            System.Globalization.DateTimeStyles.None, out _))
                        {
                            // server date is correct, and pp is not empty, check if pp is older
                            if (ProductDownloaderBehaviour.CompareScoreDates(fromTeacherServerDate, PlayerPrefs.GetString("LastShareDate2", "")))
                            {
                                // show popup
                                StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: false, serverDate: fromTeacherServerDate));
                            }
                        }
                    }
                }
                else
                {
                    // check teacher and student parts

                    // case 1

                    if (fromFriendServerDate == "")
                    {
                        // only include teacher, friends part is empty
                        if (localDateString == "")
                        {
                            // everything is empty, this can only happen for fresh file system
                            StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: false, serverDate: fromTeacherServerDate));
                        }
                        else
                        {
                            // make sure server date is not empty
                            if (DateTime.TryParseExact(fromTeacherServerDate, SETTINGS.DATE_FORMAT, null,
                                System.Globalization.DateTimeStyles.None, out _))
                            {
                                // server date for teacher part is correct, and pp from teacher part is not empty, check if pp is older
                                if (ProductDownloaderBehaviour.CompareScoreDates(fromTeacherServerDate, PlayerPrefs.GetString("LastShareDate2", "")))
                                {
                                    // show popup
                                    StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: false, serverDate: fromTeacherServerDate));
                                }
                            }
                        }
                    }
                    else if (fromTeacherServerDate == "")
                    {
                        // only include friends, teacher part is empty

                        // repeat the check for friends part from case 1
                        if (myFriendsDateString == "")
                        {
                            // everything is empty, this can only happen for fresh file system
                            StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: true, serverDate: fromFriendServerDate));
                        }
                        else
                        {
                            // make sure server date is not empty
                            if (DateTime.TryParseExact(fromFriendServerDate, SETTINGS.DATE_FORMAT, null,
                                System.Globalization.DateTimeStyles.None, out _))
                            {
                                // server date for friend part is correct, and pp from friend part is not empty, check if pp is older
                                if (ProductDownloaderBehaviour.CompareScoreDates(fromFriendServerDate, PlayerPrefs.GetString("LastFriendShareDate", "")))
                                {
                                    // show popup
                                    StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: true, serverDate: fromFriendServerDate));
                                }
                            }
                        }
                    }
                    else if (fromFriendServerDate != "" && fromTeacherServerDate != "")
                    {
                        // combine cases 2 and 3
                        
                        var popupOpened = false;
                        
                        //first check teacher part exactly like case 2
                        if (localDateString == "")
                        {
                            // everything is empty, this can only happen for fresh file system
                            StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: false, serverDate: fromTeacherServerDate));
                            // Marks that a teacher popup has been queued, so the friend check
                            // below is skipped. At most one popup is started per check, and the
                            // teacher part wins.
                            popupOpened = true;
                        }
                        else
                        {
                            // make sure server date is not empty
                            if (DateTime.TryParseExact(fromTeacherServerDate, SETTINGS.DATE_FORMAT, null,
                                System.Globalization.DateTimeStyles.None, out _))
                            {
                                // server date for teacher part is correct, and pp from teacher part is not empty, check if pp is older
                                if (ProductDownloaderBehaviour.CompareScoreDates(fromTeacherServerDate, PlayerPrefs.GetString("LastShareDate2", "")))
                                {
                                    // show popup
                                    StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: false, serverDate: fromTeacherServerDate));
                                    popupOpened = true;
                                }
                            }
                        }


                        // Runs only when the teacher part queued nothing. A friend share can then
                        // still be announced in the same check.
                        if (!popupOpened)
                        {
                            // check friends part exactly like case 3


                            // repeat the check for friends part from case 1
                            if (myFriendsDateString == "")
                            {
                                // everything is empty, this can only happen for fresh file system
                                StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: true, serverDate: fromFriendServerDate));
                            }
                            else
                            {
                                // make sure server date is not empty
                                if (DateTime.TryParseExact(fromFriendServerDate, SETTINGS.DATE_FORMAT, null,
                                    System.Globalization.DateTimeStyles.None, out _))
                                {
                                    // server date for friend part is correct, and pp from friend part is not empty, check if pp is older
                                    if (ProductDownloaderBehaviour.CompareScoreDates(fromFriendServerDate, PlayerPrefs.GetString("LastFriendShareDate", "")))
                                    {
                                        // show popup
                                        StartCoroutine(OpenNewSharedContentPopupWhenEverythingClosedCoroutine(friendsModeOn: true, serverDate: fromFriendServerDate));
                                    }
                                }
                            }
                        }
                    }
                        
                }
            }
	    }

	    // Disposed on both the success and failure paths.
	    tr.Dispose();
    }

    /// <summary>
    /// Announces the new shared content once no panel is open; the server's date is kept so that
    /// the same shares are not announced again.
    /// </summary>
    IEnumerator OpenNewSharedContentPopupWhenEverythingClosedCoroutine(bool friendsModeOn, string serverDate)
    {
        // Polls once per frame until the screen manager reports no opened panels, so the popup
        // never stacks on another panel.
        while (BasicObjects.Instance.ScreenManager.CheckIfHasOpenedPanels())
            yield return null;
        // The key is chosen by mode, so teacher and friend dates are stored separately. The date
        // is saved before the popup opens.
        PlayerPrefs.SetString(friendsModeOn ? PlayerPrefsKeys.LastFriendShareDate : PlayerPrefsKeys.LastShareDate, serverDate);
        PlayerPrefs.Save();
        // The static mode flag is set before OpenPopup so the popup sees the right mode when it
        // opens.
        NewSharedConentPopUpBehaviour.IsInFriendMode = friendsModeOn;
        BasicObjects.Instance.ScreenManager.OpenPopup(NewSharedContentPopUp);
    }

    /// <summary>
    /// Requires internet before it opens the refer popup.
    /// </summary>
    public void OnReferClick()
    {
	    if (!Melvotra.Framework.PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
	    {
		    NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.MANoInternetText.Get());
		    return;
	    }

        BasicObjects.Instance.ScreenManager.OpenPopup(ReferPopUp);
    }

    /// <summary>
    /// Clears every PlayerPrefs key but keeps the OldPurchasesRestored flag. It then pauses the
    /// editor with Debug.Break and quits the application.
    /// </summary>
    public void OnTestButtonClick()
    {
        bool oldPurchasesRestored = PlayerPrefs.GetInt("OldPurchasesRestored", 0) == 1;
        PlayerPrefs.DeleteAll();
        if (oldPurchasesRestored)
        {
            PlayerPrefs.SetInt("OldPurchasesRestored", 1);
            PlayerPrefs.Save();
        }
        Debug.Break();
        Application.Quit();
    }

    /// <summary>
    /// Builds a sort key by putting a single digit for the English difficulty name in front of the
    /// text. For example, ("Bach Minuet", "Easy") gives "2 Bach Minuet", which sorts after "0 …"
    /// and "1 …" and before "4 …". An unknown difficulty leaves the text without a prefix.
    /// </summary>
    public static string GetDifficultyComparisonString(string composerName, string englishDifficulty)
    {
        string result = composerName;
        switch (englishDifficulty)
        {
            case "Beginner":
                result = "0 " + result;
                break;
            case "Very easy":
                result = "1 " + result;
                break;
            case "Easy":
                result = "2 " + result;
                break;
            case "Easy to intermediate":
                result = "3 " + result;
                break;
            case "Intermediate":
                result = "4 " + result;
                break;
            case "Intermediate to advanced":
                result = "5 " + result;
                break;
            case "Advanced":
                result = "6 " + result;
                break;
            case "Upper advanced":
                result = "7 " + result;
                break;
            case "Progressive":
                result = "8 " + result;
                break;
        }

        return result;
    }

    /// <summary>
    /// Sorts the shared CabinetItems list in place by the current SortingType.
    /// </summary>
    private void SortCabinetItems()
    {
        SortShoppingItems(CabinetItems, SortingType);
    }
    
    /// <summary>
    /// Sorts the list in place. Each text mode compares a joined "field field field" string, so
    /// ties on the first field are broken by the following fields. Download date sorts newest
    /// first, and any other value falls back to the items' own default comparison.
    /// </summary>
    public static void SortShoppingItems(List<ShoppingItem> list, CABINET_SORTING sorting)
    {
        switch (sorting)
        {
            case CABINET_SORTING.INSTRUMENT:
                list.Sort((a, b) => (a.Instrument.Get() + " " + a.ComposerName.Get() + " " + a.SongName.Get())
                    .CompareTo(b.Instrument.Get() + " " + b.ComposerName.Get() + " " + b.SongName.Get()));
                break;
            case CABINET_SORTING.SONG:
                list.Sort((a, b) => (a.SongName.Get() + " " + a.ComposerName.Get())
                    .CompareTo(b.SongName.Get() + " " + b.ComposerName.Get()));
                break;
            case CABINET_SORTING.DIFFICULTY:
                list.Sort((a, b) =>
                {
                    // Both sides get a digit prefix from GetDifficultyComparisonString, so items
                    // compare first by difficulty and then by composer and song name.
                    string first = GetDifficultyComparisonString(a.ComposerName.Get() + " " + a.SongName.Get(),
                        a.DifficultyLevel.English);
                    string second = GetDifficultyComparisonString(b.ComposerName.Get() + " " + b.SongName.Get(),
                        b.DifficultyLevel.English);
                    return first.CompareTo(second);
                });
                break;
            case CABINET_SORTING.STYLE:
                list.Sort((a, b) => (a.MusicStyle.Get() + " " + a.ComposerName.Get() + " " + a.SongName.Get())
                    .CompareTo(b.MusicStyle.Get() + " " + b.ComposerName.Get() + " " + b.SongName.Get()));
                break;
            case CABINET_SORTING.DOWNLOAD_DATE:
                // The GetCabinetItems() already sorts dates, but this branch can be executed if we changed
                // sorting to download date and then back to recent
                list.Sort((a, b) =>
                {
                    // A missing or unparsable date becomes DateTime.MinValue, so such items sort
                    // after every dated item.
                    DateTime dateAValue;
                    if (string.IsNullOrEmpty(a.DownloadDate))
                        dateAValue = DateTime.MinValue;
                    else if (!DateTime.TryParseExact(a.DownloadDate, SETTINGS.DATE_FORMAT, null, System.Globalization.DateTimeStyles.None, out dateAValue))
                        dateAValue = DateTime.MinValue;

                    DateTime dateBValue;
                    if (string.IsNullOrEmpty(b.DownloadDate))
                        dateBValue = DateTime.MinValue;
                    else if (!DateTime.TryParseExact(b.DownloadDate, SETTINGS.DATE_FORMAT, null, System.Globalization.DateTimeStyles.None, out dateBValue))
                        dateBValue = DateTime.MinValue;

                    // Arguments are reversed (b, a) to get descending order, so the most recent
                    // download comes first.
                    return DateTime.Compare(dateBValue, dateAValue);
                });
                break;
            default:
                list.Sort();
                break;
        }
    }

    /// <summary>
    /// Ignored while a build is running. Otherwise the rebuild starts one frame later, at end of
    /// frame.
    /// </summary>
    public void OnSearchClick()
    {
        if (CreatingCabinetItems)
            return;

        StartCoroutine(SearchCoroutine());
    }

    IEnumerator SearchCoroutine()
    {
        yield return new WaitForEndOfFrame(); // just in case

        StartCreateCabinetItemsCoroutine();
    }

    /// <summary>
    /// Changes the app language, carries the instrument id through BasicObjects.Initialize, logs
    /// the change, then reloads the active scene behind the preloader.
    /// </summary>
    [Obsolete]
    public void OnLanguageSelected(string webLangCode)
    {
		// When offline, the InformationUpdatePending flag is set so the update can happen later.
		if (!UnityEngine.Object.FindObjectOfType<NetworkManagerBehaviour>().IsInternetAvailable)
		{
			PlayerPrefs.SetInt("InformationUpdatePending", 1);
			PlayerPrefs.Save();
		}

		string previousWebLangCode = VOCABULARY.GetCurrentWebLangCode();
        // The instrument id is read before Initialize and written back after it, so it keeps its
        // value across the reset. A missing key defaults to 42.
        int instrumentId = int.Parse(PlayerPrefs.GetString("InstrumentId", 42.ToString(System.Globalization.CultureInfo.InvariantCulture)));
		VOCABULARY.SetLanguageCode(webLangCode);
	    BasicObjects.Instance.Initialize();
        PlayerPrefs.SetString("InstrumentId", instrumentId.ToString(System.Globalization.CultureInfo.InvariantCulture));
        PlayerPrefs.Save();

        //log click and update profile
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.LanguageChanged, new Dictionary<string, string>
		{
			{ "Previous language", previousWebLangCode },
			{ "Language chosen", VOCABULARY.GetCurrentWebLangCode() }
		});

	    Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet,new Dictionary<string, string>
		{
			{ "Language", VOCABULARY.GetCurrentWebLangCode() }
		});

        //preload everything for new language
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        // The preloader is opened here and again at the start of the coroutine. The scene reload
        // comes only after the analytics request has finished.
        StartCoroutine(LogLanguageChangeAndReloadCoroutine());
	}

    [Obsolete]
    IEnumerator LogLanguageChangeAndReloadCoroutine()
    {
	    BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

	    // Starts the external webhook and then waits frame by frame until its mailing request is
	    // no longer in progress, so the scene reload does not cut it off.
	    ExternalAnalyticsManagerBehaviour.StartWebHookCoroutine(false);

        yield return null;

        while (Melvotra.Framework.PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.MailChimpManager.MailchimpRequestInProgress)
        {
            yield return null;
	    }

	    yield return null;
	    // Reloads the current scene by build index, which rebuilds every object with the new
	    // language.
	    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Tracks the review event, then opens the store review page on iOS or Android. Other platforms
    /// only get the event.
    /// </summary>
    [Obsolete]
    public void OnEvaluateClicked()
    {
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.UserReview, null);
        if (MyPlatform.IOS)
        {
            Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_ID?action=write-review&mt=8");
        }
        else if (MyPlatform.ANDROID)
        {
            Application.OpenURL("market://details?id=YOUR_ANDROID_PACKAGE_ID");
        }
    }

    [Obsolete]
    public void OnRatePopUpClick(string buttonId)
    {
        // buttonId must be numeric, because int.Parse throws otherwise. 1 marks the app as rated
        // and opens the store page. 2 marks it as rated and, on Android only, opens the contact
        // form. 0 does nothing. Every case logs the pressed id.
        switch (int.Parse(buttonId))
        {
            case 1:
                PlayerPrefs.SetInt("UserRatedApp", 1);
                PlayerPrefs.Save();


                if (MyPlatform.IOS)
                {
                    UnityEngine.Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_ID");

                }
                else if (MyPlatform.ANDROID)
                {
                    UnityEngine.Application.OpenURL("market://details?id=YOUR_ANDROID_PACKAGE_ID");
                }

                break;
            case 2:
                PlayerPrefs.SetInt("UserRatedApp", 1);
                PlayerPrefs.Save();

                if (!MyPlatform.IOS && MyPlatform.ANDROID)
                {
                    HelpButton.ClosePopup();
                    BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Profile.ContactUsForm);
                }
                break;
            case 0:
                break;
        }

        //log click
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.UserReview, new Dictionary<string, string>
        {
            { "Button Pressed", buttonId }
        });
    }

    /// <summary>
    /// Checks for internet and for an initialized store before starting a restore. The restore
    /// itself runs only on iOS.
    /// </summary>
    public void OnRestorePurchaseClick()
    {
        //Restore
        if (!Melvotra.Framework.PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetMsg.Get());
            return;
        }

        // A store that is not initialized (None) blocks the restore. The restore itself runs
        // only on iOS.
        if (Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.StoreInitState <= STORE_INITIALIZATION_STATE.None)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get());
            return;
        }

        if (MyPlatform.IOS)
        {
            StartCoroutine(NewRestorePurchasesCoroutine());
        }
    }

    /// <summary>
    /// Shows the preloader, asks the store to restore, waits for the restoration flag to clear plus
    /// two seconds, and then reports the restored ids to the server. It finishes by opening the
    /// all-purchases panel whether or not the request succeeded.
    /// </summary>
    IEnumerator NewRestorePurchasesCoroutine()
    {
        yield return null;
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        yield return null;
        Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.RestoreIOSPurchases();

        yield return null;
        while (Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.WaitingForPurchaseRestoration)
        {
            yield return null;
        }
        yield return new WaitForSeconds(2);

        // Joins the restored ids with "|", for example [12, 34, 56] gives "12|34|56". An empty
        // list sends an empty string.
        string idsToRestore = "";
        for (int i = 0; i < Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.PurchasesToRestore.Count; i++)
        {
            idsToRestore += Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.PurchasesToRestore[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (i != Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.PurchasesToRestore.Count - 1)
                idsToRestore += "|";
        }

        // The list is released after it is read, so a later restore starts from a fresh list.
        Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.PurchasesToRestore = null;

        WWWForm form = new WWWForm();
        form.AddField("action", "iRestoreTomProducts");
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("songIds", idsToRestore);
        form.AddField("store", "Apple");
		form.AddField("testFlight", (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.PC) ? 0 : 1);

		
		var tr = new MelvotraRequest(this, form, "", "iRestoreTomProducts");
		yield return tr.coroutine;

		if (tr.Result == UnityWebRequest.Result.Success)
		{
			DateTime result;
			// Only a reply that parses as a date resets the new-purchases synch time. The date is
			// saved again in DATE_FORMAT. Any other reply leaves the synch time as it was.
			if (DateTime.TryParse(tr.Response, out result))
			{
				// need to set new date for autosynchs
				AutoSynchManagerBehaviour.ResetNewPurchasesSynchTime(result.ToString(SETTINGS.DATE_FORMAT));
			}

            // mixpanel
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.PurchasesRestored, new Dictionary<string, string>(){
                { "IDs", idsToRestore },
            });
		}

        tr.Dispose();
        
        // The preloader closes before the purchases panel opens, after both success and failure.
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        BasicObjects.Instance.ScreenManager.OpenPanel(AllPurchasesPanel);
    }

    /// <summary>
    /// Refuses to run while any item is still downloading. Otherwise it tracks the event, has the
    /// product downloader clear local storage including downloaded scores, and reloads the list.
    /// </summary>
    public void OnClearLocalStorageButtonClick()
    {
        string containsDownloadingNow = "";
        if (CabinetItems != null) //hack for test.
        {
            // Scans every item. The name shown in the alert is the last downloading item found,
            // and "Song" is used when that item's name is empty.
            foreach (var si in CabinetItems)
            {
                if (si.IsDownloadingNow)
                    containsDownloadingNow = si.SongName.Get() == "" ? "Song" : si.SongName.Get();
            }
        }

        if (containsDownloadingNow != "")
        {
            // The loading label has its "..." replaced by ": " and the song name appended, forming
            // the wait message.
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.Loading.Get().Replace("...", ": ") + containsDownloadingNow);
            return;
        }

        // now we need to undownload all scores in cabinet to make sure all files are removed and updated
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.LocalStorageCleared, null);
	    PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.OnClearLocalStorageButtonClick(removeDownloadedScores: true);
        Reload();
    }

    /// <summary>
    /// The product downloader adds free scores for the instrument, optionally clearing other
    /// scores, and the list is then reloaded to show them.
    /// </summary>
    public void AddMissingFreeScores(bool clearOtherScores = false)
    {
        Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.AddFreeScoresForNewInstrument(clearOtherScores);
        Reload();
    }

    /// <summary>
    /// Resets the folder tree, fetches a fresh item list, recomputes the tuner button from the new
    /// list, and sorts it. Every Reload starts here before the list is rebuilt.
    /// </summary>
    public void UpdateCabinetItems()
    {
        FoldersManagerBehaviour.ResetFolderNodes();
        CabinetItems = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetCabinetItems();

        UpdateTunerButton();

        SortCabinetItems();
    }

    /// <summary>
    /// Lets the first open skip analytics when it is not a redirect back to Scores.
    /// </summary>
    public bool IsFirstBackgroundOpen = true;
    [ContextMenu("OnOpened")]
    public override void OnOpened()
    {
        // The first open without a Scores redirect only clears the flag. Later opens, or a
        // redirect, log the open and remember this tab, but only when the panel was not already
        // open.
        if (IsFirstBackgroundOpen &&
            Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage != ShopStateBehaviour.ShopPage.Scores)
        {
            IsFirstBackgroundOpen = false;
        }
        else if(!IsOpened){
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MyScoresOpen, null);
		    Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.AddCounterToUserProperty(MixPanelEvents.NumberOfOpenMyScores);
            Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.LastOpenedTab = UILocation.MyScores;
        }
	    
        // base.OnOpened runs after the IsOpened check above, so that check sees the state from
        // before this open.
        base.OnOpened();

        navigationBar.HighlightTab(NavigationBarBehaviour.NavigationTab.Scores);
        
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.NoInternetBlocker);
        if (PlayerPrefs.HasKey("CabinetSorting"))
            SortingType = (CABINET_SORTING)PlayerPrefs.GetInt("CabinetSorting");
       
        // A redirect back to Scores restores the scroll position saved by SaveCabinetState, and
        // RestoreCabinetState clears the redirect.
        if (Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage == ShopStateBehaviour.ShopPage.Scores)
            RestoreCabinetState();

        Header.SetCollapsed(true);
        Header.HighlightSortOption(SortingType);
        Header.HighlightViewMode(IsGridView);

        // Everything after this runs only for a logged-in user whose configuration is finished.
        // Otherwise the panel opens without loading items.
        if (PlayerPrefs.GetInt("UserLoggedIn") != 1 || PlayerPrefs.GetInt("IsConfigurationInProcess") == 1) {
            // do nothing
        }
        else {
            ExternalAnalyticsManagerBehaviour.CrashlyticsLog("Opened My Cabinet");
            
		    // Starts a subscription status check when the subscription needs an update and no
		    // check is running yet.
		    if (AccessManager.Instance.Subscription.IsUpdateRequired && !Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.IsCheckingSubscriptionStatus && PlayerPrefs.GetInt("UserLoggedIn") == 1) {
			    Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.CheckSubscriptionStatus();
		    }

            Reload();
            
            // Shows an auto-synch notice that was deferred while the panel was closed, after the
            // list reload has started.
            if (HasMoreSongsMessage)
                ShowAutoSynchMessageNow();
        }
    }
    
    /// <summary>
    /// Moves the scroll view to the very top, where a normalized position of 1 is the top.
    /// </summary>
    public void GoToTop(){
        ScrollManager.Scroll.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Full refresh, run on open and after storage or score changes: it rebuilds item data and the
    /// list, and handles any pending folder open and shared-content check.
    /// </summary>
    public void Reload()
    {
        // The folder panel's reload flags are cleared because the full reload below covers them.
        ViewFolderPanel.NeedCabinetReload = false;
        ViewFolderPanel.NeedFolderCoverReload = false;

        UpdateCabinetItems();
        // Edit mode is left before the rebuild so new cells are not created in selection mode.
        SelectCabinetManager.SetEditMode(false);
        StartCreateCabinetItemsCoroutine();
        UpdateLayout();
        
        // A folder named when starting a song is opened once after the reload, then cleared so
        // later reloads do not reopen it.
        if (!string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.StartingSongFromFolderName))
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(ViewFolderPanel, false, false);
            ViewFolderPanel.FillPopUp(StudioDataHolderBehaviour.Instance.StartingSongFromFolderName);
            StudioDataHolderBehaviour.Instance.StartingSongFromFolderName = "";
        }

        if (CheckForNewSharedContentOnStart)
        {
            CheckForNewSharedContentOnStart = false;
            CheckForNewSharedContent();
        }
    }

    /// <summary>
    /// Blocks deletion for paid subscribers and while any item is still downloading. Otherwise it
    /// starts the server request.
    /// </summary>
    public void OnDeleteAccountClick()
    {
        // if user bought teacher verification, he can't request delete account
        if (AccessManager.Instance.Subscription.IsPaidSubscription)
        {
            NativeWrapper.ShowAlert(VOCABULARY.CannotPerformAction.Get(), VOCABULARY.CannotDeleteAccount.Get());
            return;
        }
        // we can't reset prefs while downloading something. so checking
        string containsDownloadingNow = "";
        // Checks downloads the same way as clearing local storage: the last downloading item's
        // name, or "Song" when empty, goes in the alert.
        if (CabinetItems != null) //hack for test.
        {
            foreach (var si in CabinetItems)
            {
                if (si.IsDownloadingNow)
                    containsDownloadingNow = si.SongName.Get() == "" ? "Song" : si.SongName.Get();
            }

            if (containsDownloadingNow != "")
            {
                NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.Loading.Get().Replace("...", ": ") + containsDownloadingNow);
                return;
            }
        }


       StartCoroutine(DeleteAccountCoroutine());
    }
    
    /// <summary>
    /// Sends the encrypted user email to the server action iDeleteUser behind the preloader. On
    /// failure an alert is shown and nothing else changes. On success the profile is logged out and
    /// a thank-you alert is shown.
    /// </summary>
    IEnumerator DeleteAccountCoroutine()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        // Only the encrypted email is sent, in the "data" field.
        string Encrypted = SETTINGS.EncryptRJ128(BasicObjects.Instance.SettingsManager.GetUserEmail());

        WWWForm form = new WWWForm();
        form.AddField("action", "iDeleteUser");
        form.AddField("data", Encrypted);

	    var tr = new MelvotraRequest(this, form, "", "iDeleteUser");
	    yield return tr.coroutine;
	    BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
	    if (tr.Result != UnityWebRequest.Result.Success)
	    {
		    NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.CannotPerformAction.Get());
		    yield break;
	    }
        Debug.Log("iDeleteUser\n" + tr.Response);

        //set Profile data
        BasicObjects.Instance.ScreenManager.Profile.ForceLogOut();

        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        NativeWrapper.ShowAlert(VOCABULARY.Thanks.Get(), VOCABULARY.AccountSuccessfullyDeleted.Get());
    }

    /// <summary>
    /// Switches to the Scores panel, then either scrolls to the item or opens the folder holding
    /// it. Only the first folder entry is checked.
    /// </summary>
    public void FocusCabinetOnItem(int songId){
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);

        // This assumes the item exists. No folder entries or an empty folder name means the
        // item sits at the root, so the code scrolls to it instead of opening a folder.
        var folders = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(songId).Folders;
        string folderName = folders.Count > 0 ? folders[0].FolderName : "";

        // check if the score has a folder. if it doesn't, just focus and if it has, open the folder
        if(folderName == ""){
            StartCoroutine(FocusCabinetOnItemCoroutine(songId));
        }else{
            BasicObjects.Instance.FoldersManager.OpenFolder(folderName);
        }
    }

    /// <summary>
    /// Opens the Scores panel and then the folder whose name the folders manager matches to the
    /// bundle. Nothing more happens when it returns an empty name.
    /// </summary>
    public void OpenBundleLocalFolder(string bundleName){
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);

        // check if we have the folder and focus on it
        string folderName = BasicObjects.Instance.FoldersManager.CheckIfFolderThatContainsThisNameIsInCabinet(bundleName);

        if(folderName != ""){
            BasicObjects.Instance.FoldersManager.OpenFolder(folderName);
        }
    }

    /// <summary>
    /// Plays through the item's existing cell when it has one. Otherwise it creates a cell just for
    /// this. An unknown id does nothing.
    /// </summary>
    public void ClickPlayOnExistingOrCreated(int songId)
    {
        ShoppingItem shoppingItem = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(songId);

        if (shoppingItem != null)
        {
            if (shoppingItem.CabinetItemBeh != null)
            {
                shoppingItem.CabinetItemBeh.OnPlayClick();
                return;
            }

            // Song not created yet, just create dummy object to trigger logic
            ClickPlayButtonOnCabinetItem(songId);
        }
    }

    /// <summary>
    /// Instantiates a song cell straight under the scroll content, not through
    /// ScrollManager.AddSong, binds it to the item, matches the current selection mode and presses
    /// play on it.
    /// </summary>
    public void ClickPlayButtonOnCabinetItem(int songId)
    {
        ShoppingItem shoppingItem = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(songId);

        if (shoppingItem != null)
        {
            CabinetItemBehaviour songObject = Instantiate(ScrollManager.SongPrefab, ScrollManager.Scroll.content);

            songObject.Set(shoppingItem, false);
            // The new cell is stored on the item, so later calls such as
            // ClickPlayOnExistingOrCreated reuse it.
            shoppingItem.CabinetItemBeh = songObject;

            songObject.UpdateSelectionMode();
            songObject.OnPlayClick();
        }
    }

    /// <summary>
    /// Moves the header, the bottom gradient and every cell in all three cell groups into or out of
    /// selection mode, plus the folder panel when it is open.
    /// </summary>
    public void UpdateSelectionMode()
    {
        Header.SetEditMode(SelectCabinetSongsButtonBehaviour.CurrentlySelecting);
        // The bottom gradient is hidden while selecting and shown otherwise.
        BottomGradient.SetActive(!SelectCabinetSongsButtonBehaviour.CurrentlySelecting);
        foreach (var cabinetItem in ScrollManager.RecentCells)
        {
            cabinetItem.UpdateSelectionMode();
        }
        foreach (var cabinetItem in ScrollManager.SongsCells)
        {
            cabinetItem.UpdateSelectionMode();
        }
        foreach (var cabinetItem in ScrollManager.FoldersCells)
        {
            cabinetItem.UpdateSelectionMode();
        }

        if(ViewFolderPanel.IsOpened){
            ViewFolderPanel.UpdateSelectionMode();
        }
    }
    
    /// <summary>
    /// Saves the scroll position before clearing. Clearing sets ItemCountInCabinet to 0, which
    /// would make the save store the top position instead.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();
        
        SaveCabinetScrollViewPosition();
        ClearScrollContent();
    }
    
    /// <summary>
    /// Recomputes whether the header shows the tuner button. UpdateCabinetItems calls this after
    /// each item refresh.
    /// </summary>
    public void UpdateTunerButton()
    {
        Header.IsTunerEnabled = CheckIfTunerEnabled();
    }

    /// <summary>
    /// Once enabled, the tuner stays on through a saved flag. A user whose instrument is in the
    /// excluded set gets it only when some cabinet item's instrument is outside that set. For
    /// example, user instrument 42 with items only on 42 and 299 returns false and saves nothing,
    /// while any other user enables it and saves the flag.
    /// </summary>
    private bool CheckIfTunerEnabled()
    {
        if (PlayerPrefs.GetInt("IsCabinetTunerEnabled", 0) == 1)
        {
            return true;
        }

        if (tunerBannedInstruments.Contains(BasicObjects.Instance.SettingsManager.GetUserInstrumentId()))
        {
            var songInCabinet = false;

            if (CabinetItems != null)
            {
                foreach (var item in CabinetItems)
                {
                    if (!tunerBannedInstruments.Contains(item.InstrumentId))
                    {
                        songInCabinet = true;
                        break;
                    }
                }
            }

            if (!songInCabinet)
            {
                return false;
            }
        }

        PlayerPrefs.SetInt("IsCabinetTunerEnabled", 1);
        PlayerPrefs.Save();

        return true;
    }

    /// <summary>
    /// Saves the current position clamped to 0..1. An empty list saves 1, the top.
    /// ResetScrollRectCoroutine reads this value after the next build.
    /// </summary>
    public void SaveCabinetScrollViewPosition()
    {
        float verticalPosition = Mathf.Clamp01(ScrollManager.Scroll.verticalNormalizedPosition);

        if(ItemCountInCabinet == 0){
            verticalPosition = 1f;
        }

        PlayerPrefs.SetFloat("LastCabinetScrollPosition", verticalPosition);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// The search text and each field go through SETTINGS.ProcessSearch before a substring test. An
    /// empty processed query matches every item. Otherwise a match in song, composer, accompaniment
    /// or instrument is enough.
    /// </summary>
    public static bool CheckIfSearchMatch(ShoppingItem si, string text)
    {
        text = SETTINGS.ProcessSearch(text);

        return string.IsNullOrEmpty(text) ||
               SETTINGS.ProcessSearch(si.SongName.Get()).Contains(text) ||
               SETTINGS.ProcessSearch(si.ComposerName.Get()).Contains(text) ||
               SETTINGS.ProcessSearch(si.AccompanimentName.Get()).Contains(text) ||
               SETTINGS.ProcessSearch(si.Instrument.Get()).Contains(text);
    }

    /// <summary>
    /// Single-name form of UpdateFolderCovers.
    /// </summary>
    public void UpdateFolderCover(string folderName)
    {
        UpdateFolderCovers(new[] { folderName });
    }

    /// <summary>
    /// Rebinds every folder cell whose name is in the set to its current folder node and logs an
    /// error for names with no node. The same set is passed on to the folder panel when it is open.
    /// </summary>
    public void UpdateFolderCovers(IEnumerable<string> folderNames)
    {
        var set = new HashSet<string>(folderNames);

        foreach (var cell in ScrollManager.FoldersCells)
        {
            var name = cell.FolderName;
            if (set.Contains(cell.FolderName))
            {
                var node = FoldersManagerBehaviour.GetFolderNode(name);
                if (node != null)
                {
                    cell.Set(node);
                }
                else
                {
                    Debug.LogError(name + " not found");
                }
            }
        }

        if (ScreenManager.IsOpened(ViewFolderPanel))
        {
            ViewFolderPanel.UpdateFolderCovers(set);
        }
    }

    /// <summary>
    /// Adds a Folders header and one folder entry per top-level node that passes the search filter,
    /// and returns how many were added. It returns 0 when there are no folders or nothing matches.
    /// </summary>
    private int CreateFolders()
    {
        int ret = 0;

        string search = SETTINGS.ProcessSearch(SearchText.text);

        var root = FoldersManagerBehaviour.RootFolderNode;
        if (root.Nodes.Count == 0)
            return 0;

        HashSet<string> filteredKeys = null;
        // With a search, only the top-level keys returned by FilterNodes are kept. A null result
        // means nothing matched.
        if (search != "")
        {
            var f = FoldersManagerBehaviour.FilterNodes(root, search);
            if (f != null)
            {
                filteredKeys = new HashSet<string>(f.Nodes.Select(n => n.Key));
            }
            else
            {
                return 0;
            }
        }

        // Folders follow name order for every sort mode except download date, which uses the
        // recent order.
        if (SortingType != CABINET_SORTING.DOWNLOAD_DATE)
            root.SortNodesByKeys();
        else
            root.SortNodesByRecent();

        var createdNodes = new List<FolderNode>();
        foreach (var node in root.Nodes.Values)
        {
            if (filteredKeys != null && !filteredKeys.Contains(node.Key))
                continue;

            createdNodes.Add(node);
            ret++;
        }

        // The header is added only when at least one folder passes, so an empty folder section
        // shows nothing.
        if (ret > 0)
        {
            ScrollManager.AddHeader(VOCABULARY.FoldersHeader.Get(), CabinetScrollManagerBehaviour.ElementType.Folder);
            foreach (var node in createdNodes)
            {
                ScrollManager.AddFolder(node.Key, node.Values);
            }
        }

        return ret;
    }

    /// <summary>
    /// Stops any build still running before starting a new one, so two builds never add to the same
    /// scroll content.
    /// </summary>
    private void StartCreateCabinetItemsCoroutine()
    {
	    if (CabinetItemsCreationCoroutine != null) {
		    StopCoroutine(CabinetItemsCreationCoroutine);
	    }
	    CabinetItemsCreationCoroutine = StartCoroutine(CreateCabinetItemsCoroutine());
    }

    /// <summary>
    /// Rebuilds the whole list: the recent section, then folders, then root-level songs grouped
    /// under headers. It yields at intervals to keep frames responsive, then restores the scroll
    /// position, unloads unused assets and closes a preloader it opened.
    /// </summary>
    private IEnumerator CreateCabinetItemsCoroutine()
    {
        if (CabinetItems == null)
            yield break;

        CreatingCabinetItems = true;

        // A build counts as slow when the cover cache is empty or there are more than 400 items.
        // In that case it shows the preloader, if none is open yet, and yields more often.
        bool longLoadingTime = BasicObjects.Instance.CoverImageLoader.GetNumberOfTexturesInCache() == 0 || CabinetItems.Count > 400;
        if (longLoadingTime && !ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.MainPreloader))
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            ClosePreloaderAfterCoroutine = true;
            yield return null;
        }

        ClearScrollContent();
        // Invisible cells are kept enabled while the list is filled. This is switched back on
        // after the final section is complete.
        ScrollManager.IsDisableInvisible = false;

        if(CabinetItems.Count > 50)
        {
            yield return null;
        }

        string currentLetter = "n/a";
        var recentItemIds = new List<ShoppingItem>();
        var recentItemsString = PlayerPrefs.GetString("CabinetRecentSongs", "");
        // The recent ids are stored as one string split by SETTINGS.Separator. Empty pieces are
        // dropped.
        string[] splittedRecentItemsString = recentItemsString == "" ? new string[0] : PlayerPrefs.GetString("CabinetRecentSongs", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < splittedRecentItemsString.Length; i++)
        {
            // Grid view keeps up to 10 recent items and list view up to 3. Ids that have no item
            // are skipped and do not count toward the limit.
            int limit = IsGridView ? 10 : 3;
            if (!SETTINGS.PhoneMode)
                limit = IsGridView ? 10 : 3;


            if (recentItemIds.Count >= limit)
                break;

            if (splittedRecentItemsString[i] != "")  
            {
                int songId = int.Parse(splittedRecentItemsString[i]);
                // HEALTHCHECK should exist
                var item = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(songId);
                if (item != null)
                {
                    recentItemIds.Add(item);
                }
            }
        }

        // The recent section appears only when the search box is empty, so a search shows only
        // matching folders and songs.
        if (recentItemIds.Count > 0 && SearchText.text.ToLower() == "")
        {
            ScrollManager.AddHeader(VOCABULARY.Recent.Get(), CabinetScrollManagerBehaviour.ElementType.Recent);
            foreach (var recent in recentItemIds)
            {
                ++ItemCountInCabinet;
                ScrollManager.AddSong(recent, true);
            }
        }

        // The count is set to the number of folders created and then grows by one per song added
        // below.
        ItemCountInCabinet = CreateFolders();
        if (ItemCountInCabinet > 10)
        {
            yield return null;
        }

        // The loop yields when i % pauseEvery == 24. A slow build therefore pauses at items 24,
        // 49, 74 and so on, and a normal build at 24, 224, 424 and so on.
        int pauseEvery = longLoadingTime ? 25 : 200;
        for (int i = 0; i < CabinetItems.Count; i++)
        {
            ShoppingItem cabinetItemData = CabinetItems[i];
            // give time to process between 
            if (i % pauseEvery == 24)
                yield return null;

            // Items that are null, or have no composer or song name, are logged and left out,
            // because the header symbol below reads their first character.
            if (CabinetItems[i] == null)
            {
                Debug.Log("MyCabinetMenuBehaviour: Fuck");
            }
            else if (CabinetItems[i].ComposerName == null || CabinetItems[i].ComposerName.Get().Length == 0)
            {
                Debug.Log("MyCabinetMenuBehaviour: Fuck");
            }
            else if (CabinetItems[i].SongName.Get().Length == 0)
            {
                Debug.Log("MyCabinetMenuBehaviour: Fuck");
            }
            else
            {
                string search = SETTINGS.ProcessSearch(SearchText.text);
                if (CheckIfSearchMatch(cabinetItemData, search))
                {
                    // Only items with no folder, or with a folder entry whose name is empty, are
                    // listed at the root. Items in named folders appear through their folder.
                    if (cabinetItemData.Folders.Count <= 0 ||
                        cabinetItemData.Folders.Any(x => x.FolderName == ""))
                    {

                        // The header symbol follows the sort mode. A new header is added whenever
                        // the symbol differs from the one before, so headers group correctly only
                        // when the list is sorted by the same key.
                        string symbol = "";
                        switch (SortingType) {
                            case CABINET_SORTING.INSTRUMENT:
                                symbol = cabinetItemData.Instrument.Get().ToString(System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case CABINET_SORTING.SONG:
                                symbol = cabinetItemData.SongName.Get()[0].ToString(System.Globalization.CultureInfo.InvariantCulture); ;
                                break;
                            case CABINET_SORTING.DIFFICULTY:
                                symbol = cabinetItemData.DifficultyLevel.Get().ToString(System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case CABINET_SORTING.STYLE:
                                symbol = cabinetItemData.MusicStyle.Get().ToString(System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            // Dates are placed in one bucket, checked in order: after the start of
                            // this week (Monday), same month, same year, then older. A missing or
                            // unparsable date goes to Older. For example, a date earlier this
                            // month but before Monday falls into This Month.
                            case CABINET_SORTING.DOWNLOAD_DATE:
                                if (string.IsNullOrEmpty(cabinetItemData.DownloadDate))
                                {
                                    symbol = VOCABULARY.Older.Get();
                                    break;
                                }

                                DateTime cabinetItemDate;
                                if (!DateTime.TryParseExact(cabinetItemData.DownloadDate, SETTINGS.DATE_FORMAT, null,
                                    System.Globalization.DateTimeStyles.None, out cabinetItemDate))
                                    symbol = VOCABULARY.Older.Get();
                                else
                                {
                                    var currentDateTime = DateTime.Now;
                                    var firstDateOfThisWeek = currentDateTime.StartOfWeek(DayOfWeek.Monday);
                                    if (cabinetItemDate > firstDateOfThisWeek){
                                        symbol = VOCABULARY.ThisWeek.Get();
                                    }else if(cabinetItemDate.Year == currentDateTime.Year && cabinetItemDate.Month == currentDateTime.Month){
                                        symbol = VOCABULARY.ThisMonth.Get();
                                    }else if(cabinetItemDate.Year == currentDateTime.Year){
                                        symbol = VOCABULARY.ThisYear.Get();
                                    }else{
                                        symbol = VOCABULARY.Older.Get();
                                    }
                                }
                                break;
                            default:
                                symbol = cabinetItemData.ComposerName.Get()[0].ToString(System.Globalization.CultureInfo.InvariantCulture);
                                break;
                        }
                        

                        if (currentLetter != symbol)
                        {
                            ScrollManager.AddHeader(symbol);
                            currentLetter = symbol;
                        }

                        ++ItemCountInCabinet;
                        ScrollManager.AddSong(cabinetItemData);
                    }
                }
            }
        }
        
        ScrollManager.IsDisableInvisible = true;
        ScrollManager.CompleteSection();

        ScrollManager.UpdateViewItems();
        // The no-results message tells an empty cabinet apart from an empty search result by
        // whether the search box has text.
        if (ItemCountInCabinet == 0)
        {
            NoResultsFound.SetActive(true);
            NoResultsFoundText.text = (SearchText.text == "" ?  VOCABULARY.NoScores.Get() : VOCABULARY.NoScoresWithFilter.Get());
        }
        else
        {
            NoResultsFound.SetActive(false);
        }

        yield return null;

        // Waits for the scroll position to be restored before unloading assets and clearing the
        // build flag.
        yield return StartCoroutine(ResetScrollRectCoroutine());

        yield return Resources.UnloadUnusedAssets();

        // Closes the preloader only when a build set the flag. A newer build that replaces one
        // which opened it also sees the flag and closes it.
        if (ClosePreloaderAfterCoroutine)
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        // Cleared last, so callers waiting on this flag see a finished list with its scroll
        // position restored.
        CreatingCabinetItems = false;
    }


    /// <summary>
    /// Restores the saved scroll position after layout at end of frame, then stores 1 so the next
    /// build starts at the top unless a position is saved again.
    /// </summary>
    IEnumerator ResetScrollRectCoroutine()
    {
        // make sure cabinet is ready to position scroll
        yield return new WaitForEndOfFrame();

        ScrollManager.Scroll.verticalNormalizedPosition = PlayerPrefs.GetFloat("LastCabinetScrollPosition");
        PlayerPrefs.SetFloat("LastCabinetScrollPosition", 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Jumps to the top without touching the saved position.
    /// </summary>
    public void ResetScrollRect()
    {
        ScrollManager.Scroll.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Waits for the end of frame and then for any build to finish, so the song's position exists
    /// before scrolling. An id with no position leaves the scroll where it is.
    /// </summary>
    IEnumerator FocusCabinetOnItemCoroutine(int songId)
    {
        yield return new WaitForEndOfFrame();

        while (CreatingCabinetItems)
        {
            yield return null;
        }

        var pos = ScrollManager.GetSongPosition(songId);
        if (pos != null)
        {
            ScrollManager.ScrollToPosition(pos.Value);
        }
    }

    public void OnTunerClick()
    {
        BasicObjects.Instance.Shop.OpenTuner();
    }


    /// <summary>
    /// Stores the recording's song id, recording id and kind for the confirm handler, unloads the
    /// preview player, and shows a popup where Cancel is the highlighted button.
    /// </summary>
    public void PrepareForRecordingDeletion (int songId, int recordingId, bool isVideo = false){

        localRecordingToDeleteId = recordingId;
        localRecordingToDeleteSongId = songId;
        localRecordingToDeleteIsVideo = isVideo;

        PreviewPlayerBehaviour.Unload();

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.DeleteRecordingTitle.Get(), VOCABULARY.DeleteRecordingText.Get(),
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.Cancel.Get(), isHighlighted = true, callback = OnDeleteRecordingConfirmNoPress }, 
            new UniversalPopupBehaviour.ButtonData { caption = VOCABULARY.DeleteUpperCase.Get(), callback = OnDeleteRecordingConfirmYesPress });

    }

    /// <summary>
    /// Deletes the stored recording's file, then removes its entry from the song's video or audio
    /// list and refreshes the song cell, the recordings panel and any matching recent cells. When
    /// the file delete reports failure, only a log line is written. The popup closes in all cases.
    /// </summary>
    public void OnDeleteRecordingConfirmYesPress()
    {
        if (localRecordingToDeleteIsVideo)
        {
            // Attempt to delete recording file
            if (!Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DeleteVideoFile(localRecordingToDeleteSongId, localRecordingToDeleteId))
            {
                Debug.Log("MyCabinetMenuBehaviour: No video to delete with id " + localRecordingToDeleteId);

            }
            else
            {
                // update recording entries in all matching cabinet items
                foreach (var songData in CabinetItems)
                {
                    // Every cabinet entry with the song id is updated, in case the same song
                    // appears more than once.
                    if (songData.SongId == localRecordingToDeleteSongId)
                    {
                        foreach (var dataVideo in songData.VideosDatas)
                        {
                            if (dataVideo.Id == localRecordingToDeleteId)
                            {
                                // The loop breaks right after Remove, because continuing a foreach
                                // over a list that was just changed would throw.
                                songData.VideosDatas.Remove(dataVideo);
                                break;
                            }
                        }

                        // NOTE: Refresh can only be activated here after we call DeleteRecording above
                        songData.CabinetItemBeh.Set(songData, songData.CabinetItemBeh.IsInFolder);
                        BasicObjects.Instance.ScreenManager.RecordingsPanel.GetComponent<RecordingsPanelBehaviour>().Set(songData);
                        // The recordings panel is told to reload the cabinet when it closes.
                        BasicObjects.Instance.ScreenManager.RecordingsPanel.GetComponent<RecordingsPanelBehaviour>().ReloadCabinetOnClose = true;

                        // find song in recently used and update it
                        foreach (var cabinetItem in ScrollManager.RecentCells)
                        {
                            // Recent cells are separate objects from the main song cell, so each
                            // one showing this song is rebound as well.
                            if (cabinetItem.Item.SongId == localRecordingToDeleteSongId)
                            {
                                cabinetItem.Set(songData, cabinetItem.IsInFolder);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Attempt to delete recording file
            if (!Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DeleteRecordingFile(localRecordingToDeleteSongId, localRecordingToDeleteId))
            {
                Debug.Log("MyCabinetMenuBehaviour: No recordign to delete with id " + localRecordingToDeleteId);

            }
            else
            {
                // update recording entries in all matching cabinet items
                foreach (var songData in CabinetItems)
                {
                    if (songData.SongId == localRecordingToDeleteSongId)
                    {
                        foreach (var dataRecording in songData.RecordingsDatas)
                        {
                            if (dataRecording.Id == localRecordingToDeleteId)
                            {
                                songData.RecordingsDatas.Remove(dataRecording);
                                break;
                            }
                        }

                        // NOTE: Refresh can only be activated here after we call DeleteRecording above
                        songData.CabinetItemBeh.Set(songData, songData.CabinetItemBeh.IsInFolder);
                        BasicObjects.Instance.ScreenManager.RecordingsPanel.GetComponent<RecordingsPanelBehaviour>().Set(songData);
                        BasicObjects.Instance.ScreenManager.RecordingsPanel.GetComponent<RecordingsPanelBehaviour>().ReloadCabinetOnClose = true;

                        // find song in recently used and update it
                        foreach (var cabinetItem in ScrollManager.RecentCells)
                        {
                            if (cabinetItem.Item.SongId == localRecordingToDeleteSongId)
                            {
                                cabinetItem.Set(songData, cabinetItem.IsInFolder);
                            }
                        }
                    }
                }
            }
        }

        // The confirm popup closes after the delete whether or not it succeeded.
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);

    }

    /// <summary>
    /// Cancels the delete by clearing the stored recording id and closing the popup.
    /// </summary>
    public void OnDeleteRecordingConfirmNoPress()
    {
        localRecordingToDeleteId = -1;
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
    }

    /// <summary>
    /// Clears local storage but keeps downloaded scores (removeDownloadedScores is false), then
    /// reloads the list.
    /// </summary>
    public void ResetCabinetScores()
    {
        // need to make sure we delete unpurchased scores only
        Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.OnClearLocalStorageButtonClick(removeDownloadedScores: false);
        Reload();
    }

    /// <summary>
    /// Places the scroll area below the collapsed header and above any visible banner, with the
    /// countdown banner taking priority over the free-trial banner. When the resolution changes, it
    /// rebuilds the list so cells match the new size.
    /// </summary>
    public override void UpdateLayout(bool hasResolutionChanged = false, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
        
        Header.UpdateLayout();

        var content = ScrollManager.Scroll.GetComponent<RectTransform>();
        // The top edge is inset by the collapsed header height.
        content.offsetMax = new Vector2(content.offsetMin.x, -Header.CollapsedHeaderHeight);
        
        float bannerOffset = 0f;
        // The bottom inset is the banner's top edge plus ScrollPadding. With no visible banner, it
        // stays 0.
        if (CountdownBanner != null && CountdownBanner.gameObject.activeSelf)
        {
            CountdownBanner.UpdateLayout();
            bannerOffset = CountdownBanner.GetRectTransform().offsetMax.y + ScrollPadding;
        }else if (FreeTrialBanner != null && FreeTrialBanner.gameObject.activeSelf)
        {
            FreeTrialBanner.UpdateLayout();
            bannerOffset = FreeTrialBanner.GetRectTransform().offsetMax.y + ScrollPadding;
        }

        content.offsetMin = content.offsetMin.GetChanged(y: bannerOffset);
        
        // The mask's bottom is moved by the same amount in the opposite sign.
        if(ScrollMask != null)
            ScrollMask.offsetMin = ScrollMask.offsetMin.GetChanged(y: -bannerOffset);

        ScrollManager.UpdateScrollSize();
        
        if (hasResolutionChanged)
        {
            CabinetResolutionIsPortrait = ScreenManager.DeviceIsPortrait();
            StartCreateCabinetItemsCoroutine();
        }
    }

    /// <summary>
    /// Sends mobile users to the store page and editor users to the iOS store address. Desktop
    /// builds quit.
    /// </summary>
    public void OnForceUpdateButtonClick()
    {
        if (MyPlatform.IOS)
        {
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("itms-apps://itunes.apple.com/app/idYOUR_APP_ID");
        }
        else if (MyPlatform.ANDROID)
        {
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("market://details?id=YOUR_ANDROID_PACKAGE_ID");
        }
        else if (MyPlatform.EDITOR)
        {
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("itunes.apple.com/app/idYOUR_APP_ID");
        }
        else if (MyPlatform.PC || MyPlatform.MAC)
        {
            Application.Quit();
        }
    }
    

    /// <summary>
    /// Applies a scroll position saved by SaveCabinetState and clears the redirect, so it is
    /// applied only once.
    /// </summary>
    private void RestoreCabinetState()
    {
        Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.None;
        ScrollManager.Scroll.verticalNormalizedPosition = Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedScrollProgress;
    }

    /// <summary>
    /// Marks Scores as the page to return to and stores the current scroll position for
    /// RestoreCabinetState.
    /// </summary>
    public void SaveCabinetState()
    {
        Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.Scores;
        Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedScrollProgress = ScrollManager.Scroll.verticalNormalizedPosition;
    }


    private void ScrollOneTime(bool up)
    {
        ScrollManager.ScrollOneTime(up);
    }

    /// <summary>
    /// Keyboard navigation, all acting on key release. Home and End jump to the ends, Page keys and
    /// arrows scroll one step, and arrows held with Command jump to the ends. Ctrl+L or Ctrl+F
    /// focuses the search box.
    /// </summary>
    private void TrackKeyboard()
    {
        // keyboard start and end
        if (Input.GetKeyUp(KeyCode.Home))
        {
            ScrollManager.Scroll.verticalNormalizedPosition = 1;
        }
        if (Input.GetKeyUp(KeyCode.End))
        {
            ScrollManager.Scroll.verticalNormalizedPosition = 0;
        }
        if (Input.GetKeyUp(KeyCode.PageUp))
        {
            ScrollOneTime(true);
        }
        if (Input.GetKeyUp(KeyCode.PageDown))
        {
            ScrollOneTime(false);
        }

        // Without Command held, the arrows scroll one step. With Command held, they jump to the
        // top or bottom.
        if (!(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)))
        {
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                ScrollOneTime(true);
            }
            if (Input.GetKeyUp(KeyCode.DownArrow))
            {
                ScrollOneTime(false);
            }
        }
        else
        {
            //jump over rows on cmd go to top/bottom
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                ScrollManager.Scroll.verticalNormalizedPosition = 1;
            }
            if (Input.GetKeyUp(KeyCode.DownArrow))
            {
                ScrollManager.Scroll.verticalNormalizedPosition = 0;
            }
        }
        if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && (Input.GetKeyUp(KeyCode.L) || Input.GetKeyUp(KeyCode.F)))
        {
            SearchText.Select();
            SearchText.ActivateInputField();
        }
    }
    
    private void Update()
    {
        // Keys are handled only while the panel is open, the ForceRegisterPopupPassed flag is not
        // 1, and configuration is not in progress.
        if (IsOpened && PlayerPrefs.GetInt("ForceRegisterPopupPassed") != 1 && 
            (PlayerPrefs.GetInt("IsConfigurationInProcess") == 0))
        {
            TrackKeyboard();
        }
    }

    private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto); 
}
