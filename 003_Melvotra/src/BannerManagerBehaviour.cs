/*
 * Fetches banner definitions from the server and shows at most one main and one warning banner per
 * screen. UpdateBannerData replays the cached response (or clears everything), then posts
 * iGetBottomBanner. ProcessData turns the reply into two ordered static lists, BannerOrder for
 * countdown and pink banners and WarningBannerOrder for orange ones, keeping closed flags from the
 * previous lists. UpdateCurrentBanners then picks the first unclosed, screen-matching entry for
 * Discover, MyScores and Profile. It activates or hides the matching FreeTrialBannerBehaviour, or
 * publishes a countdown through CountdownBannerBehaviour.MainData, and has the open screen redo
 * its layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;
using DateTime = System.DateTime;

public class BannerManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Verbose mode is on, so the request form and the raw response text are logged.
    /// </summary>
    private readonly DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);
    /// <summary>
    /// When set, hidden banners are requested even if the search panel does not ask for them.
    /// </summary>
    public bool IsGettingHiddedCountdown;
    public bool IsFakeBannerResponse;
    /// <summary>
    /// Closed when the app regains focus after RedirectToUrl.
    /// </summary>
    public PanelBase Preloader;

    [Header("Banners")]
    public FreeTrialBannerBehaviour CabinetBanner;
    public FreeTrialBannerBehaviour WishlistBanner;
    public FreeTrialBannerBehaviour DiscoverWarningBanner;

    public FreeTrialBannerBehaviour DiscoverBottomBanner;
    public FreeTrialBannerBehaviour ProfileWarningBanner;

    /// <summary>
    /// Each registers its handlers once in Start; countdown content is published to the static
    /// CountdownBannerBehaviour.MainData rather than passed to them here.
    /// </summary>
    public CountdownBannerBehaviour[] CountdownBanners;
    public RawImage BottomBannerUnsafeZone;

    [Header("Sprites")]
    public Texture CountdownBackground;

    /// <summary>
    /// Set by RedirectToUrl and cleared by the next focus gain, so the subscription check runs once
    /// per redirect.
    /// </summary>
    private bool isWaitingFromRedirect;

    /// <summary>
    /// Forgets the cached response and main list, resets the countdown status, hides the banner
    /// objects, then refreshes the open screen's layout. CabinetBanner and DiscoverBottomBanner
    /// must be assigned; the other three are optional. WarningBannerOrder is not emptied here; it
    /// is replaced on the next ProcessData.
    /// </summary>
    public void Clear()
    {
        prevJson = "";
        BannerOrder.Clear();

        CountdownBannerBehaviour.MainData.CurrentStatus = CountdownBannerBehaviour.CountdownBannerData.CountdownStatus.Unset;

        CabinetBanner.gameObject.SetActive(false);

        if (WishlistBanner != null)
            WishlistBanner.gameObject.SetActive(false);

        DiscoverBottomBanner.gameObject.SetActive(false);

        if (DiscoverWarningBanner != null)
            DiscoverWarningBanner.gameObject.SetActive(false);

        if (ProfileWarningBanner != null)
            ProfileWarningBanner.gameObject.SetActive(false);

        UpdatePage();
    }

    public void Start()
    {
        foreach (var countdownBanner in CountdownBanners)
            countdownBanner.RegisterHandlers();       
    }

    /// <summary>
    /// The context menu entry lets the refresh be run from the inspector; the returned Coroutine
    /// lets callers yield until the request finishes.
    /// </summary>
    [ContextMenu("UpdateBannerData")]
    public Coroutine UpdateBannerData()
    {
        return StartCoroutine(UpdateBannerDataCoroutine());
    }


    public IEnumerator UpdateBannerDataCoroutine()
    {
        // Nothing happens while the UserLoggedIn preference is 0 or missing.
        if (PlayerPrefs.GetInt("UserLoggedIn", 0) == 0)
        {
            yield break;
        }

        int flag = 1;

        // The last good response is shown again at once, so banners appear before the network
        // reply; with no cache, everything is hidden first.
        if (!string.IsNullOrWhiteSpace(prevJson))
            ProcessData(prevJson);
        else Clear();

        if (flag == 1)
        {
            var lang = VOCABULARY.GetCurrentLangCode();

            MelvotraWWWForm wwwForm = new MelvotraWWWForm("iGetBottomBanner");
            wwwForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
            wwwForm.AddField("platform", MyPlatform.GetCurrentPlatformString());
            wwwForm.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
            // testFlight is true only when Mixpanel uses the test token.
            wwwForm.AddField("testFlight", MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test);
            wwwForm.AddField("includeHidden", SearchPanelBehaviour.IncludeHidden || IsGettingHiddedCountdown);
            wwwForm.AddField("subscriptionActive", AccessManager.Instance.Subscription.IsSubscriptionActive);
            wwwForm.AddField("bannerVersion", 1);

            if (debug.IsVerbose)
                Debug.Log(wwwForm.Serialize());

            var tr = new MelvotraRequest(this, wwwForm.Form, "", 15f, "iGetBottomBanner");
            yield return tr.coroutine;

            string outParam;
            // Null means the request or its JSON failed; outParam receives the response text,
            // which is cached below.
            JSONObject jsonObject = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out outParam, debug.IsVerbose);
            tr.Dispose();

            // On failure the banners already shown stay, but the countdown status is reset to
            // Unset.
            if (jsonObject == null)
            {
                Debug.LogError("UpdateBannerDataCoroutine iGetBottomBanner: Error = " + tr.Error);
                CountdownBannerBehaviour.MainData.CurrentStatus = CountdownBannerBehaviour.CountdownBannerData.CountdownStatus.Unset;
                yield break;
            }

            if (debug.IsVerbose)
                Debug.Log("iGetBottomBanner: " + outParam);

            ProcessData(jsonObject);
            // Cached only after processing succeeds, so a later call can replay it.
            prevJson = outParam;
        }
    }

    /// <summary>
    /// Returns IsClosed of the first bottom banner in the old list that CheckIfSame matches, so a
    /// banner the user closed stays closed after a refresh; countdown entries are skipped and no
    /// match gives false.
    /// </summary>
    private bool CheckIfBannerIsClosed(FreeTrialBannerBehaviour.BottomBannerData bottomBannerData, IEnumerable<BannerData> sourceBannerDataList)
    {
        foreach(var sourceBannerData in sourceBannerDataList)
        {
            if (sourceBannerData is FreeTrialBannerBehaviour.BottomBannerData)
            {
                var sourceBottomBannerData = sourceBannerData as FreeTrialBannerBehaviour.BottomBannerData;

                if(sourceBottomBannerData.CheckIfSame(bottomBannerData))
                {
                    return sourceBottomBannerData.IsClosed;
                }
            }
        }

        return false;
    }

    private void ProcessData(string json)
    {
        ProcessData(new JSONObject(json));        
    }

    /// <summary>
    /// Expects jo.list[1] to be an array of banners, each a positional array whose element 0 is the
    /// BannerType number. Both lists are swapped for new ones before parsing so closed flags can be
    /// read from the old ones, which are emptied afterward.
    /// </summary>
    private void ProcessData(JSONObject jo)
    {
        var currLang = VOCABULARY.GetCurrentLangCode();
        var countdownBannerFound = false;

        var oldBannerOrder = BannerOrder;
        BannerOrder = new LinkedList<BannerData>();

        var oldWarningOrder = WarningBannerOrder;
        WarningBannerOrder = new LinkedList<FreeTrialBannerBehaviour.BottomBannerData>();

        for (var i = 0; i < jo.list[1].Count; i++)
        {
            var bannerJo = jo.list[1].list[i];

            // The number is floored, so 2.0 gives Countdown; a value that is neither countdown nor
            // pink/orange matches no branch and the entry is dropped.
            var bannerType = (BannerType)Mathf.FloorToInt(bannerJo.list[0].n);

            if (bannerType == BannerType.Countdown)
            {
                countdownBannerFound = true;

                // Countdown layout: 1 start, 2 finish, 3 countdown message, 4 finish message, 5
                // button URL, 6 id, 7 button text, 8 redirect type, 9 screens, 10 closable flag.
                var startTimeString = bannerJo.list[1].str;
                var finishTimeString = bannerJo.list[2].str;
                var messageCountdown = bannerJo.list[3].str;
                var messageFinish = bannerJo.list[4].str;
                var buttonUrl = bannerJo.list[5].str;
                // The id may arrive as a string or another JSON value; non-strings use their JSON
                // text.
                var id = bannerJo.list[6].IsString ? bannerJo.list[6].str : bannerJo.list[6].ToString();
                var buttonText = bannerJo.list[7].str;

                var redirectType = ParseRedirectType(bannerJo.list[8].str);
                var screensJo = bannerJo.list[9];
                var canClose = bannerJo.list[10].b;

                var screens = ParseToScreensHashSet(screensJo);

                var startTime = AccessManager.ParseDate(startTimeString);
                var finishTime = AccessManager.ParseDate(finishTimeString);

                // A missing or unparseable finish time skips only this banner and resets the
                // status; a missing start time instead falls back to default(DateTime) below.
                if (!finishTime.HasValue)
                {
                    Debug.LogError("UpdateBannerDataCoroutine: Can't parse end time.");
                    CountdownBannerBehaviour.MainData.CurrentStatus = CountdownBannerBehaviour.CountdownBannerData.CountdownStatus.Unset;
                    continue;
                }

                messageCountdown = EmojiParser.ProcessEmoji(messageCountdown);
                messageFinish = EmojiParser.ProcessEmoji(messageFinish);
                buttonText = EmojiParser.ProcessEmoji(buttonText);

                var countdownBannerData = new CountdownBannerBehaviour.CountdownBannerData();
                countdownBannerData.Set(currLang, startTime ?? default(DateTime), finishTime.Value, messageCountdown, messageFinish, id, buttonText, redirectType, buttonUrl, screens, canClose);

                // Countdowns share BannerOrder with pink banners in server order, which is the
                // priority order GetUnclosedBannerNode walks; their closed flag is restored later
                // from PlayerPrefs, not from the old list.
                BannerOrder.AddLast(countdownBannerData);

            }

            // Default layout: 1 button message, 2 close message, 3 redirect type, 4 button URL,
            // then optionally 5 screens and 6 closable flag; without those the banner shows on
            // every screen and can be closed.
            if ((bannerType == BannerType.DefaultOrange) || bannerType == BannerType.DefaultPink)
            {
                var buttonMessage = bannerJo.list[1].str;
                var closeMessage = bannerJo.list[2].str;
                var redirectType = bannerJo.list[3].str;
                var buttonUrl = bannerJo.list[4].str;

                var isPink = bannerType == BannerType.DefaultPink;

                var screens = new HashSet<UILocation>();

                var canClose = true;

                if (bannerJo.Count > 5)
                {
                    screens = ParseToScreensHashSet(bannerJo.list[5]);
                    canClose = bannerJo.list[6].b;
                }

                buttonMessage = EmojiParser.ProcessEmoji(buttonMessage);
                closeMessage = EmojiParser.ProcessEmoji(closeMessage);

                var bannerInstance = new FreeTrialBannerBehaviour.BottomBannerData(currLang, isPink, buttonMessage, closeMessage, ParseRedirectType(redirectType), buttonUrl, screens, canClose);

                // Pink banners compete with countdowns for the main slot while orange ones go to
                // the warning list; each looks up its closed flag only in its own old list.
                if (isPink)
                {
                    bannerInstance.IsClosed = CheckIfBannerIsClosed(bannerInstance, oldBannerOrder);
                    BannerOrder.AddLast(bannerInstance);
                }
                else
                {
                    bannerInstance.IsClosed = CheckIfBannerIsClosed(bannerInstance, oldWarningOrder);
                    WarningBannerOrder.AddLast(bannerInstance);
                }
                
            }
        }        

        oldWarningOrder.Clear();
        oldWarningOrder = null;

        oldBannerOrder.Clear();
        oldBannerOrder = null;

        // Reset to Unset only when the response held no countdown at all.
        if (!countdownBannerFound)
            CountdownBannerBehaviour.MainData.CurrentStatus = CountdownBannerBehaviour.CountdownBannerData.CountdownStatus.Unset;

        UpdateCurrentBanners();
    }

    /// <summary>
    /// Any text other than the two known values, null included, maps to BuySubscription.
    /// </summary>
    private RedirectType ParseRedirectType(string text)
    {
        switch (text)
        {
            case "subscriptionSettings": return RedirectType.SubscriptionSettings;
            case "url": return RedirectType.Url;            
        }

        return RedirectType.BuySubscription;
    }

    /// <summary>
    /// Null or non-array input gives an empty set, which CheckScreen treats as every screen.
    /// Unknown names are dropped: ["profile","foo"] gives {Profile}, but ["foo"] gives an empty set
    /// and the banner shows everywhere.
    /// </summary>
    private HashSet<UILocation> ParseToScreensHashSet(JSONObject screensJo)
    {
        var screens = new HashSet<UILocation>();

        if (screensJo != null && screensJo.IsArray)
        {
            foreach (var screenJo in screensJo.list)
            {
                var screen = ParseScreen(screenJo.str);

                if (screen != UILocation.None)
                    screens.Add(screen);
            }
        }

        return screens;
    }

    private UILocation ParseScreen(string text)
    {
        switch (text)
        {
            case "discover": return UILocation.Discover;
            case "my_scores": return UILocation.MyScores;
            case "search": return UILocation.Search;
            case "profile": return UILocation.Profile;
        }

        return UILocation.None;
    }

    /// <summary>
    /// Only these three screens have banner slots; each call also runs UpdatePage, which re-lays
    /// out whatever screen is open.
    /// </summary>
    public void UpdateCurrentBanners()
    {
        UpdateBanners(UILocation.Discover);
        UpdateBanners(UILocation.MyScores);
        UpdateBanners(UILocation.Profile);
    }

    /// <summary>
    /// Walks BannerOrder front to back and returns the first unclosed node allowed on the screen. A
    /// countdown first reloads its closed flag from PlayerPrefs, ORs in MainData's flag when it is
    /// the same banner, and recomputes its status, so only an Active one qualifies. With
    /// isIgnoringCountdown, countdowns are skipped and a later pink banner can win.
    /// </summary>
    private LinkedListNode<BannerData> GetUnclosedBannerNode(UILocation screen = UILocation.None, bool isIgnoringCountdown = false)
    {
        for(var band = BannerOrder.First; band != null; band = band.Next)
        {
            if(band.Value is CountdownBannerBehaviour.CountdownBannerData)
            {
                if (!isIgnoringCountdown)
                {
                    var countdownData = band.Value as CountdownBannerBehaviour.CountdownBannerData;
                    countdownData.UpdateIsClosedFromPlayerPrefs();

                    if (countdownData.CheckIfSame(CountdownBannerBehaviour.MainData))
                        countdownData.IsClosed |= CountdownBannerBehaviour.MainData.IsClosed;

                    countdownData.UpdateStatus();

                    if (countdownData.CurrentStatus == CountdownBannerBehaviour.CountdownBannerData.CountdownStatus.Active && !countdownData.IsClosed && countdownData.CheckScreen(screen))
                        return band;
                }
            }
            else if(band.Value is FreeTrialBannerBehaviour.BottomBannerData)
            {
                var bottomBannerData = band.Value as FreeTrialBannerBehaviour.BottomBannerData;

                if (!bottomBannerData.IsClosed && bottomBannerData.CheckScreen(screen))
                    return band;
            }
        }        

        return null;
    }

    /// <summary>
    /// The same first-match search over the warning list, without countdown handling.
    /// </summary>
    private LinkedListNode<FreeTrialBannerBehaviour.BottomBannerData> GetUnclosedWarningBannerNode(UILocation screen = UILocation.None)
    {
        for (var band = WarningBannerOrder.First; band != null; band = band.Next)
        {
            var warningBannerData = band.Value;

            if (!warningBannerData.IsClosed && warningBannerData.CheckScreen(screen))
                return band;
        }

        return null;
    }

    /// <summary>
    /// Discover has both slots, MyScores only the main one, Profile only the warning one;
    /// countdowns are ignored where no main slot is wanted. Example: BannerOrder = [active
    /// countdown, pink] on Discover gives the countdown, so MainData is set and
    /// DiscoverBottomBanner is hidden.
    /// </summary>
    private void UpdateBanners(UILocation location)
    {        
        FreeTrialBannerBehaviour warningBanner = null, trialBanner = null;
        var needsTrial = false;

        switch (location)
        {
            case UILocation.Discover: warningBanner = DiscoverWarningBanner; trialBanner = DiscoverBottomBanner; needsTrial = true; break;
            case UILocation.Profile: warningBanner = ProfileWarningBanner; break;
            case UILocation.MyScores: trialBanner = CabinetBanner; needsTrial = true; break;
        }

        var unclosedBandNode = GetUnclosedBannerNode(location, !needsTrial);

        var trialBannerData = unclosedBandNode?.Value;

        if (trialBannerData == null)
        {
            SetFreeTrialBanner(location, trialBanner, null);
        }
        else if (trialBannerData is CountdownBannerBehaviour.CountdownBannerData)
        {
            var countdownBandData = trialBannerData as CountdownBannerBehaviour.CountdownBannerData;

            // A winning countdown is published through the static MainData, and the bottom slot is
            // hidden while it holds the slot.
            CountdownBannerBehaviour.MainData.Set(countdownBandData);

            SetFreeTrialBanner(location, trialBanner, null);
        }
        else if (trialBannerData is FreeTrialBannerBehaviour.BottomBannerData)
        {
            var freeTrialBannerData = trialBannerData as FreeTrialBannerBehaviour.BottomBannerData;

            SetFreeTrialBanner(location, trialBanner, freeTrialBannerData);            
        }

        // Warning data is looked up for every location but applied only where a warning slot
        // exists.
        var warningBannerData = GetUnclosedWarningBannerNode(location)?.Value;
        if (warningBanner != null)
            SetFreeTrialBanner(location, warningBanner, warningBannerData);

        UpdatePage();
    }

    /// <summary>
    /// Shows the banner and fills it through SetContent only when data exists and is allowed on
    /// this location; otherwise hides it. A null banner is ignored.
    /// </summary>
    private void SetFreeTrialBanner(UILocation location, FreeTrialBannerBehaviour banner, FreeTrialBannerBehaviour.BottomBannerData bannerData)
    {
        if (banner != null)
        {
            if (bannerData != null && bannerData.CheckScreen(location))
            {
                banner.gameObject.SetActive(true);
                banner.SetContent(bannerData);
            }
            else banner.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-lays out only the screen that is currently open; Profile is notified of a warning banner
    /// change instead.
    /// </summary>
    public void UpdatePage(bool doUpdateCountdownBanners = true)
    {
        var currentLocation = GetCurrentLocation();

        if (currentLocation == UILocation.Discover)
        {
            BasicObjects.Instance.ScreenManager.Discover.UpdateLayout();
        }
        else if (currentLocation == UILocation.MusicTheory)
        {
            BasicObjects.Instance.ScreenManager.MusicTheory.UpdateLayout();
        }
        else if (currentLocation == UILocation.Search)
        {
            BasicObjects.Instance.ScreenManager.Search.UpdateLayout();
        }
        else if (currentLocation == UILocation.MyScores)
        {
            BasicObjects.Instance.ScreenManager.Scores.UpdateLayout();
        }
        else if (currentLocation == UILocation.Wishlist)
        {
            BasicObjects.Instance.Wishlist.UpdateLayout();
        }
        else if (currentLocation == UILocation.Profile)
        {
            BasicObjects.Instance.ScreenManager.Profile.OnWarningBannerChanged();
        }
    }
    
    /// <summary>
    /// Returns the first open screen in this order, or None when none of these is open.
    /// </summary>
    private UILocation GetCurrentLocation()
    {
        var currentLocation = UILocation.None;

        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Discover))
            currentLocation = UILocation.Discover;        
        else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Search))
            currentLocation = UILocation.Search;
        else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Scores))
            currentLocation = UILocation.MyScores;
        else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Profile))
            currentLocation = UILocation.Profile;
        else if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.MusicTheory))
            currentLocation = UILocation.MusicTheory;

        return currentLocation;
    }

    /// <summary>
    /// Marks a pending redirect so the next focus gain closes the preloader and rechecks the
    /// subscription.
    /// </summary>
    public void RedirectToUrl(string url)
    {
        isWaitingFromRedirect = true;
        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(url);
    }

    /// <summary>
    /// Unity calls this on every focus change; without a pending redirect, or on focus loss,
    /// nothing happens.
    /// </summary>
    public void OnApplicationFocus(bool focus)
    {
        if (focus && isWaitingFromRedirect)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(Preloader);
            isWaitingFromRedirect = false;
            IAPManager.Instance.CheckSubscriptionStatus(false);
        }
    }

    /// <summary>
    /// Holds the fields shared by countdown and bottom banners; subclasses set the protected
    /// properties, while IsClosed can be changed from outside.
    /// </summary>
    public class BannerData
    {
        public virtual bool IsClosed { get; set; }
        public LANGUAGE_CODE LangCode { get; protected set; }
        public string Message { get; protected set; }
        public string ButtonText { get; protected set; }
        public RedirectType RedirectType { get; protected set; }
        public string RedirectUrl { get; protected set; }
        public HashSet<UILocation> Screens { get; protected set; }
        public bool CanClose { get; protected set; }

        /// <summary>
        /// None matches any banner, and a null or empty screen set matches any location. Example:
        /// Screens = {Profile} passes Profile and None but not Discover.
        /// </summary>
        public bool CheckScreen(UILocation location)
        {
            return location == UILocation.None || Screens == null || Screens.Count == 0 || Screens.Contains(location);
        }
    }

    public enum BannerType
    {
        /// <summary>
        /// These values match element 0 of each banner array in the response.
        /// </summary>
        None = -1, DefaultPink = 0, DefaultOrange = 1, Countdown = 2
    }

    public enum RedirectType
    {
        BuySubscription = 0, Url = 1, SubscriptionSettings = 2
    }

    /// <summary>
    /// Static, so every manager instance shares the cached response and both lists until Clear or
    /// ProcessData replaces them.
    /// </summary>
    private static string prevJson = "";
    private static LinkedList<BannerData> BannerOrder = new LinkedList<BannerData>();
    private static LinkedList<FreeTrialBannerBehaviour.BottomBannerData> WarningBannerOrder = new LinkedList<FreeTrialBannerBehaviour.BottomBannerData>();
}
