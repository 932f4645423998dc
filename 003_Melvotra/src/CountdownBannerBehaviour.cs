/*
 * Shows a time-limited promotional banner with a live countdown and handles its click and close
 * actions. All banner views of type Main share the static MainData: each view subscribes through
 * RegisterHandlers, and every change to the data raises onUpdated, which makes each view re-check
 * whether it should be visible. A view is visible only when the data is open, its Location passes
 * the data's screen check, and the status is Active against the current UTC time. Closing
 * increments a per-end-date counter in PlayerPrefs, and a change away from Active asks the banner
 * manager to refresh the banners it shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class CountdownBannerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Once the stored close count for an end date reaches this value, the banner is marked closed
    /// when Set next receives that end date as a new one. For example, after a restart counts of 1
    /// to 4 let it show again, while 5 keeps it hidden.
    /// </summary>
    public const int MAX_TIMES_CLOSED = 5;

    /// <summary>
    /// Single shared data instance. It outlives the views, so each view must unsubscribe from its
    /// event when destroyed.
    /// </summary>
    public static CountdownBannerData MainData = new CountdownBannerData();

    /// <summary>
    /// None makes GetData return null, so such a view treats itself as having no data and stays
    /// hidden.
    /// </summary>
    public enum Type
    {
        None,
        Main
    }

    public class CountdownBannerData : BannerManagerBehaviour.BannerData
    {
        private CountdownStatus _currentStatus;
        /// <summary>
        /// Set and Reset leave this untouched, so the shown event is tracked at most once while
        /// MainData exists.
        /// </summary>
        public bool IsShown;

        public CountdownStatus CurrentStatus
        {
            get => _currentStatus;

            // Assigning the status always raises onUpdated, even when the value is unchanged.
            // Internal code writes _currentStatus directly where it must avoid that.
            set
            {
                _currentStatus = value;
                onUpdated?.Invoke();
            }
        }

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public string Title { get; private set; }
        public string Discount { get; private set; }
        private bool _isClosed;
        public override bool IsClosed
        {
            get => _isClosed;
            // Every assignment raises onUpdated, but OnCloseHandler runs only on a change from
            // open to closed. Repeated closes and reopening therefore do not refresh the banner
            // manager.
            set
            {
                var isClosedChanged = false;
                if (!_isClosed && value)
                {
                    isClosedChanged = true;
                }

                _isClosed = value;
                onUpdated?.Invoke();

                if (isClosedChanged)
                {
                    OnCloseHandler();
                }
            }
        }
        
        /// <summary>
        /// Raised by status and closed-state assignments, by Set and by Refresh. Views respond by
        /// re-running UpdateBanner.
        /// </summary>
        public event Action onUpdated;

        // The user may close this banner only 5 times per banner end date.
        public string CloseCounterKey => $"CountdownBannerCountDate{EndTime.ToString(SETTINGS.DATE_ONLY_FORMAT)}";

        public enum CountdownStatus
        {
            Unset,
            Unknown,
            Waiting,
            Active,
            Expired
        }

        /// <summary>
        /// Copies another instance's content through the full Set, so the same end-date and status
        /// rules apply.
        /// </summary>
        public void Set(CountdownBannerData data)
        {
            Set(data.LangCode, data.StartTime, data.EndTime, data.Title, data.Message, data.Discount, data.ButtonText,
                data.RedirectType, data.RedirectUrl, data.Screens, data.CanClose);
        }

        public void Set(LANGUAGE_CODE langCode, DateTime startTime, DateTime endTime, string title, string message,
            string discount, string buttonText,
            BannerManagerBehaviour.RedirectType redirectType, string url, HashSet<UILocation> screens, bool canClose)
        {
            // Compared before EndTime is overwritten. Only a new end date reloads the closed state
            // from PlayerPrefs, so a banner closed this session stays closed when the same
            // campaign is set again.
            var wasSameEndDate = endTime == EndTime;

            LangCode = langCode;
            StartTime = startTime;
            EndTime = endTime;
            Title = title;
            Message = message;
            Discount = discount;
            ButtonText = buttonText;
            RedirectType = redirectType;
            RedirectUrl = url;
            Screens = screens;
            CanClose = canClose;
            // Written to the field so no event fires yet. Unknown is used so the UpdateStatus call
            // below is not stopped by an earlier Unset or Expired status.
            _currentStatus = CountdownStatus.Unknown;
            if (!wasSameEndDate)
            {
                UpdateIsClosedFromPlayerPrefs();
            }
            UpdateStatus();
            // One notification, sent after all fields and the status are consistent.
            onUpdated?.Invoke();
        }

        /// <summary>
        /// Identity is by end time only: two banners ending at the same moment count as the same
        /// even if their text differs.
        /// </summary>
        public bool CheckIfSame(CountdownBannerData other)
        {
            return EndTime == other.EndTime;
        }

        public void Refresh()
        {
            onUpdated?.Invoke();
        }
        
        public void UpdateIsClosedFromPlayerPrefs()
        {
            IsClosed = PlayerPrefs.GetInt(CloseCounterKey, 0) >= MAX_TIMES_CLOSED;
        }
        
        /// <summary>
        /// Recomputes Waiting, Active or Expired from StartTime and EndTime against UTC now. Unset,
        /// closed or Expired data is left as is, so Expired only changes again through Set or
        /// Reset. Example: with start 10:00 and end 12:00, now 11:00 gives Active; now 12:30 gives
        /// Expired, and because the banner was Active before, OnCloseHandler refreshes the banner
        /// manager. This method does not raise onUpdated itself.
        /// </summary>
        public void UpdateStatus()
        {
            // Captured before the early return so that a transition out of Active can be detected.
            var wasActive = CurrentStatus == CountdownStatus.Active && !IsClosed;
            if(CurrentStatus == CountdownStatus.Unset || IsClosed || CurrentStatus == CountdownStatus.Expired)
                return;

            if (StartTime > DateTime.UtcNow)
            {
                _currentStatus = CountdownStatus.Waiting;
            }
            else if (EndTime < DateTime.UtcNow)
            {
                _currentStatus = CountdownStatus.Expired;
            }
            else
            {
                _currentStatus = CountdownStatus.Active;
            }
            if((CurrentStatus != CountdownStatus.Active || IsClosed) && wasActive)
            {
                OnCloseHandler();
            }
        }

        /// <summary>
        /// The counter is cleared while EndTime still names the current campaign. The status and
        /// closed assignments each raise onUpdated, and reopening does not call OnCloseHandler.
        /// </summary>
        public void Reset()
        {
            ClearCloseCounter();
            CurrentStatus = CountdownStatus.Unset;
            IsClosed = false;
        }

        public void ClearCloseCounter()
        {
            PlayerPrefs.DeleteKey(CloseCounterKey);
        }

        /// <summary>
        /// Only the shared MainData triggers the banner manager refresh. Other instances, such as
        /// ones passed to Set, do not.
        /// </summary>
        public void OnCloseHandler()
        {
            if(this == MainData)
                BasicObjects.Instance.BannerManager.UpdateCurrentBanners();
        }
    }

    public Type bannerType = Type.Main;
    public UILocation Location;

    [Header("UI")]
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI MessageText;
    public Text DiscountText;
    public TextWrapperBehaviour ButtonWithText;
    public TextMeshProUGUI ButtonText;
    public GameObject CloseButton;

    [Header("Layout")]
    public bool IsHorizontalLayout;
    public float Spacing;
    public RectTransform Timer;
    public RectTransform Button;
    public RectTransform TopLeftImage;
    public RectTransform BottomRightImage;
    
    [Header("Countdown")]
    public Text DaysLeftText;
    public Text HoursLeftText;
    public Text MinutesLeft;
    public Text SecondsLeftText;
    private float timerUpdateTime;
    private RectTransform _rectTransform;
    private RectTransform MyRectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = TransformUtils.GetRectTransform(this);
            }
            return _rectTransform;
        }
    }

    /// <summary>
    /// Forces every subscribed view to re-evaluate without changing the data.
    /// </summary>
    public static void UpdateAllBanners()
    {
        MainData.Refresh();
    }

    public static void ClearAllData()
    {
        MainData.Reset();
    }
    
    /// <summary>
    /// Subscribes to the shared data and draws the banner immediately. Calling it twice subscribes
    /// twice, so every update would run the handler twice.
    /// </summary>
    public void RegisterHandlers()
    {
        GetData().onUpdated += OnUpdateHandler;
        UpdateBanner();
    }

    private CountdownBannerData GetData()
    {
        if (bannerType == Type.Main)
        {
            return MainData;
        }

        return null;
    }
    
    private void OnUpdateHandler()
    {
        UpdateBanner();
    }

    /// <summary>
    /// The view is hidden when data is missing, closed, or rejected by CheckScreen for this
    /// Location. Otherwise the status is recomputed first, so visibility matches the current time.
    /// </summary>
    public void UpdateBanner()
    {
        var data = GetData();
        if (data == null || data.IsClosed || !data.CheckScreen(Location))
        {
            Show(false);
            return;
        }

        data.UpdateStatus();
        Show(data.CurrentStatus == CountdownBannerData.CountdownStatus.Active);
    }

    public void Show(bool state)
    {
        // Unity's overloaded equality reports a destroyed component as null, so a late call after
        // destruction returns without touching the GameObject.
        if (this == null || gameObject == null)
            return;

        gameObject.SetActive(state);

        if (state)
        {
            var data = GetData();
            if (data != null)
            {
                UpdateContent();
                UpdateTimer();
                if (!data.IsShown)
                {
                    data.IsShown = true;
                    PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
                        MixPanelEvents.CountdownBannerShown,
                        new Dictionary<string, string>
                        {
                            ["Email"] = BasicObjects.Instance.SettingsManager.GetUserEmail(),
                            ["End Time"] = data.EndTime.ToString(SETTINGS.DATE_FORMAT),
                            ["Title"] = data.Title,
                            ["Message"] = data.Message,
                            ["Discount"] = data.Discount,
                            ["Button Text"] = data.ButtonText,
                            ["Seconds Left"] =
                                (data.EndTime - DateTime.UtcNow).TotalSeconds.ToString("F0",
                                    CultureInfo.InvariantCulture),
                            ["Closing Counter"] = PlayerPrefs.GetInt(data.CloseCounterKey).ToString()
                        });
                }
            }
        }

        // Layout is recalculated whether the banner is shown or hidden.
        UpdateLayout();
    }

    [ContextMenu("UpdateLayout")]
    public void UpdateLayout()
    {
        // Only horizontal layouts move the title: its right offset is pulled in by Spacing plus
        // the button width read from the button's left offset. Example: Spacing 20 and
        // Button.offsetMin.x of -150 give 170, passed to GetChanged as -170. With the button
        // inactive, only the spacing is used.
        if (IsHorizontalLayout)
        {
            float buttonWidth = Spacing;
            if (Button.gameObject.activeSelf)
            {
                if (ButtonWithText != null)
                {
                    // Resized before offsetMin is read, so the width reflects the current button
                    // text.
                    ButtonWithText.UpdateWidth();
                }
                
                buttonWidth += -Button.offsetMin.x;
            }
            TitleText.rectTransform.offsetMax =
                TitleText.rectTransform.offsetMax.GetChanged(-buttonWidth);
        }
    }

    private void UpdateContent()
    {
        var data = GetData();
        if (data != null)
        {
            SetText(TitleText, data.Title);
            SetText(MessageText, data.Message);
            SetText(DiscountText, data.Discount);
            SetText(ButtonText, data.ButtonText);
            if (ButtonWithText != null)
            {
                ButtonWithText.UpdateWidth();
            }

            // The close button is offered only when the data allows closing.
            if (CloseButton != null)
            {
                CloseButton.SetActive(data.CanClose);
            }
        }
    }

    /// <summary>
    /// Null or whitespace text hides the element instead of showing an empty label. The overload
    /// below does the same for TextMeshPro labels.
    /// </summary>
    void SetText(Text text, string message)
    {
        if (text != null)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                text.gameObject.SetActive(false);
            }
            else
            {
                text.gameObject.SetActive(true);
                text.text = message;
            }
        }
    }
    
    void SetText(TextMeshProUGUI text, string message)
    {
        if (text != null)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                text.gameObject.SetActive(false);
            }
            else
            {
                text.gameObject.SetActive(true);
                text.text = message;
            }
        }
    }

    /// <summary>
    /// Ticks about once per second. realtimeSinceStartup ignores Time.timeScale, and because
    /// timerUpdateTime starts at 0 the first frame updates immediately. Update does not run while
    /// the banner is inactive.
    /// </summary>
    private void Update()
    {
        if (Time.realtimeSinceStartup >= timerUpdateTime)
        {
            timerUpdateTime = Time.realtimeSinceStartup + 1;
            UpdateTimer();
        }
    }

    private void UpdateTimer()
    {
        var myData = GetData();

        // Days come from the floored total; the other fields come from the remaining components.
        // Each is padded to at least two digits. Example: 1 day 2 h 3 min 4 s left shows 01, 02,
        // 03, 04; 123 days shows 123.
        if (myData.EndTime > DateTime.UtcNow)
        {
            var timeLeft = myData.EndTime - DateTime.UtcNow;
            DaysLeftText.text = Mathf.FloorToInt((float)timeLeft.TotalDays).ToString("D2");
            HoursLeftText.text = timeLeft.Hours.ToString("D2");
            MinutesLeft.text = timeLeft.Minutes.ToString("D2");
            SecondsLeftText.text = timeLeft.Seconds.ToString("D2");
        }
        else
        {
            // Set through the property, so onUpdated fires. UpdateBanner then finds the Expired
            // status, which UpdateStatus leaves in place, and hides the view.
            myData.CurrentStatus = CountdownBannerData.CountdownStatus.Expired;
        }
    }

    public float GetPanelHeight()
    {
        return MyRectTransform.rect.height;
    }
    
    /// <summary>
    /// Picks one action by priority: a web redirect when the type is Url or any URL is present; on
    /// desktop builds, the web premium trial page with the stored auth token; then subscription
    /// management; and otherwise the premium flow. redirectType starts as the enum name and is
    /// replaced by a label for the chosen branch before the click event is tracked.
    /// </summary>
    public void OnClick()
    {
        var data = GetData();
        if (data != null)
        {
            var redirectType = data.RedirectType.ToString();
            var purchaseSource = PurchaseSource.FromBanner(Location, PurchaseSource.BannerType.Countdown);
            if (data.RedirectType == BannerManagerBehaviour.RedirectType.Url
                || !string.IsNullOrWhiteSpace(data.RedirectUrl))
            {
                BasicObjects.Instance.BackgroundCoroutines.IsWaitingForReturnFromWeb = true;
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, animate: false, add: true);
                BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(data.RedirectUrl);
            }
            else if (MyPlatform.PC || MyPlatform.MAC)
            {
                var url = "https://www.sheet-music-app.example/" + VOCABULARY.GetCurrentWebLangCode() +
                          "/desktop/login/?token=" + PlayerPrefs.GetString("AuthToken", "") + "&platform=" +
                          MyPlatform.GetCurrentPlatformString().ToLower() +
                          "&redirectUrl=premium/details/free-trial";

                BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(url);
            }
            else if (data.RedirectType == BannerManagerBehaviour.RedirectType.SubscriptionSettings)
            {
                redirectType = "Subsciption Settings";
                NativeWrapper.OpenManageSubscriptions();
            }
            else
            {
                // Source is assigned before the inner branches. When the store is not ready,
                // nothing opens and only the tracked event records the click.
                GoPremiumPanelBehaviour.Source = purchaseSource;

                if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
                {
                    redirectType = "GoPremium";
                    BasicObjects.Instance.ScreenManager.Scores.OnGoPremiumClick();
                }
                else if (PersistentSingletonPrefab<IAPManager>.Instance.StoreInitState < STORE_INITIALIZATION_STATE.Ready)
                {
                    redirectType = "IAP Manager is not ready";
                }
                else if (AccessManager.Instance.Subscription.IsFreeTrialAvailable())
                {
                    redirectType = "FreeTrialPopUp";
                    OpenGoPremium();
                }
                else
                {
                    redirectType = "GoPremium";
                    BasicObjects.Instance.ScreenManager.Scores.OnGoPremiumClick();
                }
            }

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.CountdownBannerClick,
                new Dictionary<string, string>
                {
                    ["Email"] = BasicObjects.Instance.SettingsManager.GetUserEmail(),
                    ["End Time"] = data.EndTime.ToString(SETTINGS.DATE_FORMAT),
                    ["Title"] = data.Title,
                    ["Message"] = data.Message,
                    ["Discount"] = data.Discount,
                    ["Button Text"] = data.ButtonText,
                    ["Redirect type"] = data.RedirectType.ToString(),
                    ["Redirect URL"] = data.RedirectUrl,
                    ["Redirect"] = redirectType,
                    ["Location"] = Location.ToString(),
                    ["Seconds Left"] =
                        (data.EndTime - DateTime.UtcNow).TotalSeconds.ToString("F0", CultureInfo.InvariantCulture),
                    ["Closing Counter"] = PlayerPrefs.GetInt(data.CloseCounterKey).ToString(),
                });
        }
    }

    /// <summary>
    /// Desktop and editor builds go to the web premium page; other platforms open the in-app panel.
    /// </summary>
    private void OpenGoPremium()
    {
        if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
        {
            var url = "https://www.sheet-music-app.example/" + VOCABULARY.GetCurrentWebLangCode() +
                      "/desktop/login/?token=" + PlayerPrefs.GetString("AuthToken", "") + "&platform=" +
                      MyPlatform.GetCurrentPlatformString().ToLower() + "&redirectUrl=premium";
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(url);
        }
        else
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.GoPremium, false, false);
        }
    }

    /// <summary>
    /// Marking the data closed first hides every subscribed view and, on the first close, refreshes
    /// the banner manager. The counter is then raised under the same end-date key and saved. The
    /// closed state lasts for this session; after a restart the banner stays hidden only once the
    /// count reaches MAX_TIMES_CLOSED.
    /// </summary>
    public void OnClose()
    {
        var data = GetData();
        if (data != null)
        {
            data.IsClosed = true;
            PlayerPrefs.SetInt(data.CloseCounterKey, PlayerPrefs.GetInt(data.CloseCounterKey, 0) + 1);
            PlayerPrefs.Save();
                        
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.CountdownBannerClosed,
                new Dictionary<string, string>
                {
                    ["Email"] = BasicObjects.Instance.SettingsManager.GetUserEmail(),
                    ["End Time"] = data.EndTime.ToString(SETTINGS.DATE_FORMAT),
                    ["Title"] = data.Title,
                    ["Message"] = data.Message,
                    ["Discount"] = data.Discount,
                    ["Button Text"] = data.ButtonText,
                    ["Location"] = Location.ToString(),
                    ["Seconds Left"] =
                        (data.EndTime - DateTime.UtcNow).TotalSeconds.ToString("F0", CultureInfo.InvariantCulture),
                    ["Closing Counter"] = PlayerPrefs.GetInt(data.CloseCounterKey).ToString(),
                });
        }
        else
        {
            Show(false);
        }
    }

    /// <summary>
    /// MainData is static and would otherwise keep calling into this destroyed view.
    /// </summary>
    private void OnDestroy()
    {
        var data = GetData();
        if (data != null)
        {
            data.onUpdated -= OnUpdateHandler;
        }
    }
}
