using System;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;

/// <summary>
/// Manages user subscription state and app promos:
/// whether user's subscription is active, was not expired or cancelled (expired subscription), and is it by free trial
/// </summary>
public class AccessManager
{
    /// <summary>
    /// List of possible platforms for buying subscription
    /// </summary>
    public enum SubscriptionPlatforms
    {
        None = 0,
        Google,
        Apple,
        Other
    }

    public enum UserTypes
    {
        Unknown = -1,
        Regular,
        Student,
        TeacherNonVerified,
        TeacherVerified
    }

    public const string YAMAHA_PROMO_NAME = "yamaha";
    public const string THOMANN_PROMO_NAME = "thomann";

    private UserTypes userType = UserTypes.Unknown;
    private SubscriptionState subscription;

    /// <summary>
    /// Provides information about user's subscription state and promo details.
    /// <para>
    /// If state was not initialized, e.g. if user was offline during subscription check, it will get the previous state.
    /// </para>
    /// </summary>
    public SubscriptionState Subscription
    {
        get
        {
            // A cached state is kept only once initialized; otherwise a new one is built from the
            // values saved in PlayerPrefs, so offline launches see the last known state.
            if (subscription == null || !subscription.IsInited)
            {
                subscription = new SubscriptionState();
            }
            return subscription;
        }
        // Assigning a state built from server data replaces the cached one; setting null makes the
        // next read fall back to PlayerPrefs.
        set { subscription = value; }
    }

    public UserTypes UserType
    {
        get
        {
            return userType;
        }
        set
        {
            userType = value;
            // The enum value is stored as an int under "UserType" and saved right away, so it
            // persists even if the app is killed.
            PlayerPrefs.SetInt("UserType", (int)userType);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
	public static AccessManager Instance { get; private set; }

    /// <summary>
    /// Initializes the <see cref="AccessManager" /> class.
    /// </summary>
    static AccessManager()
    {
        // Created once when the type is first touched; the instance lives for the whole process.
        Instance = new AccessManager();
    }

    /// <summary>
    /// Struct that stores Promo Name and Promo Expire Date
    /// </summary>
    public struct Promo
    {
        public string Name { get; private set; }
        public string ExpireDateString { get; private set; }
        public DateTime? ExpireDate { get; private set; }

        public bool IsActive
        {
            get
            {
                // A promo with no date or an unparseable date is never active.
                if (ExpireDate == null)
                {
                    return false;
                }
                else
                {
                    return ExpireDate > DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Gets number of days left till promo is expired.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                if (ExpireDate == null)
                {
                    return 0;
                }
                else
                {
                    // Floor rounds toward negative infinity: 1.9 days left gives 1, and a promo
                    // expired half a day ago gives -1, not 0.
                    return (int)Math.Floor((ExpireDate.Value - DateTime.UtcNow).TotalDays);
                }
            }
        }

        public Promo(string name, string expireDateString)
        {
            Name = name;
            ExpireDateString = expireDateString;
            // A string that does not match SETTINGS.DATE_FORMAT leaves ExpireDate null rather than
            // throwing.
            ExpireDate = AccessManager.ParseDate(ExpireDateString);
        }
    }

    /// <summary>
    /// Class that store user subscription state loaded from the server
    /// </summary>
    public class SubscriptionState
    {        
        private bool _isFreeTrial;
        private bool _isSubscriptionAutoRenewal;

        public bool IsInited { get; private set; }
        public bool IsSubscriptionActive { get; private set; }

        /// <summary>
        /// Is active subscription a free trial
        /// </summary>
        public bool IsFreeTrial
        {
            get
            {
                // A trial flag alone is not enough; it counts only while the subscription is
                // active and not covered by a promo.
                return IsPaidSubscription && _isFreeTrial;
            }
            private set
            {
                _isFreeTrial = value;
            }
        }

        /// <summary>
        /// Platform that was used to buy a subscription
        /// </summary>
        public SubscriptionPlatforms SubscriptionPlatform { get; private set; }

        /// <summary>
        /// Is the active subscription should automatically renew
        /// </summary>
        public bool IsSubscriptionAutoRenewal
        {
            get
            {
                return _isSubscriptionAutoRenewal;
            }
            private set
            {
                _isSubscriptionAutoRenewal = value;

                // Turning auto-renewal on clears any cancellation date, so the two never disagree.
                if (value)
                {
                    SubscriptionCancellationDate = default(DateTime);
                }
            }
        }

        /// <summary>
        /// If subscription is not auto renewal, this value stores date when subscription will be cancelled
        /// </summary>
        public DateTime SubscriptionCancellationDate { get; private set; }

        /// <summary>
        /// Gets number of days left till subscription is cancelled.
        /// </summary>
        public int SubscriptionCancellationDaysLeft
        {
            get
            {
                // -1 means "no cancellation pending", either because the subscription renews or
                // because it is not a paid one.
                if (IsSubscriptionAutoRenewal || !IsPaidSubscription)
                {
                    return -1;
                }

                return (int)Math.Floor((SubscriptionCancellationDate - DateTime.UtcNow).TotalDays);
            }
        }

        public AccessManager.Promo[] Promos { get; private set; }
        public AccessManager.Promo? MusicTheory { get; private set; }

        /// <summary>
        /// Has the user ever been subscribed
        /// </summary>
        public bool BeenSubscribed { get; private set; }

        /// <summary>
        /// Get the time of the last subscription state update
        /// </summary>
        public DateTime LastTimeUpdated { get; private set; }

        /// <summary>
        /// Should subscription state be updated from the server (every 1 day by default)
        /// </summary>
        public bool IsUpdateRequired
        {
            get
            {
                // LastTimeUpdated is only set by the server constructor; a state loaded from
                // PlayerPrefs keeps default(DateTime), so it always asks for an update.
                return (DateTime.UtcNow - LastTimeUpdated).TotalDays >= 1;
            }
        }

        /// <summary>
        /// Returns promo that has the longest expire date.
        /// </summary>
        /// <returns>The longest promo.</returns>
        public AccessManager.Promo? GetLongestPromo()
        {
            DateTime? expireDate = null;
            AccessManager.Promo? promo = null;
            foreach(AccessManager.Promo p in Promos)
            {
                // Promos without a valid date are skipped; an empty array yields null.
                if( p.ExpireDate != null && (expireDate == null || expireDate < p.ExpireDate) )
                {
                    expireDate = p.ExpireDate;
                    promo = p;
                }
            }
            return promo;
        }

        /// <summary>
        /// Is any promo active.
        /// </summary>
        /// <value><c>true</c> if is promo; otherwise, <c>false</c>.</value>
        public bool IsPromo
        {
            get
            {
                AccessManager.Promo? p = GetLongestPromo();
                // A promo only counts while the subscription itself is reported active.
                if (IsSubscriptionActive && p != null)
                {
                    return p.Value.IsActive;
                }
                return false;
            }
        }

        /// <summary>
        /// Is user has a subscription that is not a free trial or a promo
        /// </summary>
        public bool IsPaidSubscription
        {
            get
            {
                return IsSubscriptionActive && !IsPromo;
            }
        }

        /// <summary>
        /// Has the user ever had any promo
        /// </summary>
        public bool BeenPromo
        {
            get
            {
                return Promos.Length != 0;
            }
        }

        /// <summary>
        /// Is user currently has any access to the paid content
        /// </summary>
        public bool IsFreeAccess
        {
            get
            {
                return IsFreeTrial || IsPromo;
            }
        }

        public bool IsFreeTrialAvailable()
        {
            // Trial availability depends on the store region only on Android and in the Editor.
            if (MyPlatform.ANDROID || MyPlatform.EDITOR)
            {
                bool india = IAPManager.Instance.IsIndia();
                if(india)
                {
                    return false;
                }
            }
            return !BeenSubscribed && !BeenPromo;
        }

        /// <summary>
        /// Gets number of days left till promo is over
        /// </summary>
        public int PromoDaysLeft
        {
            get
            {
                if (!IsPromo)
                {
                    return 0;
                }

                return GetLongestPromo().Value.DaysLeft;
            }
        }

        public bool IsMusicTheoryActive
        {
            get
            {
                if (MusicTheory != null)
                {
                    return MusicTheory.Value.IsActive;
                }
                return false;
            }
        }

        /// <summary>
        /// Creates empty state that needs to be initialized
        /// </summary>
        public SubscriptionState()
        {
            // The parameterless constructor never contacts the server; it rebuilds the state from
            // the last values written to PlayerPrefs.
            LoadState();
        }

        /// <summary>
        /// Loads the state of the subscription.
        /// </summary>
        /// <param name="isSubscriptionActive">If set to <c>true</c> user has an active subscription.</param>
        /// <param name="isFreeTrial">If set to <c>true</c> is subscription free trial.</param>
        /// <param name="promosJson">Promos json.</param>
        /// <param name="musicTheoryExpireDate">Music theory expire date</param>
        /// <param name="beenSubscribed">If set to <c>true</c> user was subscribed at least once.</param>
        /// <param name="subscriptionSecondsLeft">Optional value of seconds till subscription cancellation (if was cancelled and not expired).</param>
        public SubscriptionState(bool isSubscriptionActive, bool isFreeTrial, JSONObject promosJson, string musicTheoryExpireDate, bool beenSubscribed = false, string subscriptionPlatform = "", int subscriptionSecondsLeft = -1)
        {
            IsSubscriptionActive = isSubscriptionActive;
            // Each field is written to PlayerPrefs as it is set, so LoadState can rebuild the same
            // state on the next launch.
            PlayerPrefs.SetInt("SubscriptionActive", IsSubscriptionActive ? 1 : 0);
            _isFreeTrial = isFreeTrial;
            PlayerPrefs.SetInt("FreeTrialActive", isFreeTrial ? 1 : 0);

            if (isSubscriptionActive)
            {
                PlayerPrefs.SetString("SubscriptionPlatform", subscriptionPlatform);
                SubscriptionPlatform = AccessManager.GetSubscriptionPlatform(subscriptionPlatform);
            }
            else
            {
                // The platform key is removed when inactive so a later load maps the missing
                // string to None.
                PlayerPrefs.DeleteKey("SubscriptionPlatform");
                SubscriptionPlatform = AccessManager.SubscriptionPlatforms.None;
            }

            // Zero or a negative value, including the default -1, means no cancellation is
            // pending.
            if (subscriptionSecondsLeft > 0)
            {
                IsSubscriptionAutoRenewal = false;
                // Seconds are turned into an absolute UTC date, e.g. 172800 seconds left gives now
                // plus 2 days.
                SubscriptionCancellationDate = DateTime.UtcNow.AddSeconds(subscriptionSecondsLeft);
                PlayerPrefs.SetString("SubscriptionCancellationDate", SubscriptionCancellationDate.ToString(SETTINGS.DATE_FORMAT));
            }
            else
            {
                IsSubscriptionAutoRenewal = IsSubscriptionActive;
                SubscriptionCancellationDate = default(DateTime);
                PlayerPrefs.DeleteKey("SubscriptionCancellationDate");
            }

            if (promosJson == null)
            {
                Promos = new AccessManager.Promo[0];
            }
            else
            {
                List<AccessManager.Promo> promos = new List<AccessManager.Promo>();
                // Each entry is expected to be a two-element array: name, then expire date string.
                foreach (JSONObject promo in promosJson.list)
                {
                    //first element is the promo name
                    string promoName = promo[0].str.ToLower();
                    //second is an expire date
                    string promoExpireDate = promo[1].str;

                    promos.Add(new AccessManager.Promo(promoName, promoExpireDate));

                    // Only these two promo names are persisted; any other promo exists for this
                    // session only and is lost on the next offline load.
                    switch (promoName)
                    {
                        case YAMAHA_PROMO_NAME:
                            PlayerPrefs.SetString("YamahaPromoExpireDate", promoExpireDate);
                            break;

                        case THOMANN_PROMO_NAME:
                            PlayerPrefs.SetString("ThomannPromoExpireDate", promoExpireDate);
                            break;
                    }
                }
                Promos = promos.ToArray();
            }

            if (string.IsNullOrWhiteSpace(musicTheoryExpireDate))
            {
                MusicTheory = null;
            }
            else
            {
                MusicTheory = new AccessManager.Promo("musicTheory", musicTheoryExpireDate);
                // The key name suggests a flag, but it holds the music theory expire date string.
                PlayerPrefs.SetString("MTSubscriptionActive", musicTheoryExpireDate);
            }
            
            BeenSubscribed = beenSubscribed;
            PlayerPrefs.SetInt("BeenSubscribed", beenSubscribed ? 1 : 0);

            LastTimeUpdated = DateTime.UtcNow;
            PlayerPrefs.SetString("LastTimeSubscriptionStatusUpdated", LastTimeUpdated.ToString(SETTINGS.DATE_FORMAT));
            // Save is called once after all keys are written, so a crash before it loses the whole
            // update, not half of it.
            PlayerPrefs.Save();

            // Marks the state as loaded so the Subscription getter keeps it instead of reloading.
            IsInited = true;
        }

        /// <summary>
        /// Loads the state of the subscription.
        /// </summary>
        public void LoadState()
        {
            //load promos
            Dictionary<string, string> promos = new Dictionary<string, string>();
            if (PlayerPrefs.HasKey("YamahaPromoExpireDate"))
            {
                promos[AccessManager.YAMAHA_PROMO_NAME] = PlayerPrefs.GetString("YamahaPromoExpireDate");
            }
            if (PlayerPrefs.HasKey("ThomannPromoExpireDate"))
            {
                promos[AccessManager.THOMANN_PROMO_NAME] = PlayerPrefs.GetString("ThomannPromoExpireDate");
            }

            //load subscription state
            IsSubscriptionActive = PlayerPrefs.GetInt("SubscriptionActive", 0) == 1;
            IsFreeTrial = PlayerPrefs.GetInt("FreeTrialActive", 0) == 1;
            SubscriptionPlatform = AccessManager.GetSubscriptionPlatform(PlayerPrefs.GetString("SubscriptionPlatform"));

            // A missing or malformed saved date is treated as no cancellation pending.
            DateTime? expireDate = ParseDate(PlayerPrefs.GetString("SubscriptionCancellationDate", ""));
            if (expireDate != null)
            {
                IsSubscriptionAutoRenewal = false;
                SubscriptionCancellationDate = expireDate.Value;
            }
            else
            {
                IsSubscriptionAutoRenewal = IsSubscriptionActive;
                SubscriptionCancellationDate = default(DateTime);
            }

            List<AccessManager.Promo> promosList = new List<Promo>();
            foreach (KeyValuePair<string, string> promo in promos)
            {
                // Keys come from the two constants, so the loaded promo names match the ones used
                // when saving.
                promosList.Add(new AccessManager.Promo(promo.Key.ToLower(), promo.Value));
            }
            Promos = promosList.ToArray();
            
            string musicTheoryString = PlayerPrefs.GetString("MTSubscriptionActive");
            if (string.IsNullOrWhiteSpace(musicTheoryString))
            {
                MusicTheory = null;
            }
            else
            {
                MusicTheory = new AccessManager.Promo("musicTheory", musicTheoryString);
            }
            
            BeenSubscribed = PlayerPrefs.GetInt("BeenSubscribed", 0) == 1;

            IsInited = true;
        }

        public void OnSubscriptionBought(bool isFreeTrial)
        {
            // Applied locally right after a store purchase, before the server confirms it, and
            // saved immediately.
            IsSubscriptionActive = true;
            PlayerPrefs.SetInt("SubscriptionActive", 1);
            IsFreeTrial = isFreeTrial;
            PlayerPrefs.SetInt("FreeTrialActive", IsFreeTrial ? 1 : 0);

            IsSubscriptionAutoRenewal = true;
            PlayerPrefs.DeleteKey("SubscriptionCancellationDate");

            // A bought subscription drops all promos, so IsPromo turns false and
            // IsPaidSubscription turns true.
            Promos = new AccessManager.Promo[0];
            PlayerPrefs.DeleteKey("YamahaPromoExpireDate");
            PlayerPrefs.DeleteKey("ThomannPromoExpireDate");

            PlayerPrefs.Save();
        }
    }

    public static DateTime? ParseDate(string date)
    {
        DateTime d = default;
        bool ok = !String.IsNullOrWhiteSpace(date) &&
                  DateTime.TryParseExact(date, SETTINGS.DATE_FORMAT, new CultureInfo("en-us"), DateTimeStyles.None, out d);
        return ok ? (DateTime?)d : null;
    }

    /// <summary>
    /// Gets the user type from the string and boolean teacher/student flags.
    /// </summary>
    /// <returns>The user type.</returns>
    /// <param name="userLevel">User level</param>
    /// <param name="isVerifiedTeacher">Is verified teacher</param>
    /// <param name="isVerifiedStudent">Is verified student</param>
    public static UserTypes GetUserType(string userLevel, bool isVerifiedTeacher, bool isVerifiedStudent)
    {
        int levelValue;
        if (string.IsNullOrWhiteSpace(userLevel) || !int.TryParse(userLevel, out levelValue))
        {
            return UserTypes.Unknown;
        }
        
        // Numbers outside UserLevel map to Unknown instead of casting to an undefined enum value.
        if (!Enum.IsDefined(typeof(UserLevel), levelValue))
        {
            return UserTypes.Unknown;
        }

        return GetUserType((UserLevel)levelValue, isVerifiedTeacher, isVerifiedStudent);
    }

    /// <summary>
    /// Gets the user type from the string and boolean teacher/student flags.
    /// </summary>
    /// <returns>The user type.</returns>
    /// <param name="userLevel">User level</param>
    /// <param name="isVerifiedTeacher">Is verified teacher</param>
    public static UserTypes GetUserType(UserLevel userLevel, bool isVerifiedTeacher, bool isVerifiedStudent)
    {
        if (userLevel == UserLevel.Unknown)
        {
            return UserTypes.Unknown;
        }

        if (userLevel == UserLevel.Teacher)
        {
            if (isVerifiedTeacher)
            {
                return UserTypes.TeacherVerified;
            }
            else
            {
                return UserTypes.TeacherNonVerified;
            }
        }
        else
        {
            // Every level other than Unknown and Teacher is treated as a student or regular user.
            if (isVerifiedStudent)
            {
                return UserTypes.Student;
            }
            else
            {
                return UserTypes.Regular;
            }
        }
    }

    /// <summary>
    /// Gets the subscription platform.
    /// </summary>
    /// <returns>The subscription platform.</returns>
    public static SubscriptionPlatforms GetSubscriptionPlatform(string platform = "")
    {
        if (String.IsNullOrWhiteSpace(platform))
        {
            return SubscriptionPlatforms.None;
        }
        
        platform = platform.ToLower();
        // Matching is case-insensitive; any non-empty unrecognized name maps to Other.
        if (platform == "AppleAppStore".ToLower())
        {
            return SubscriptionPlatforms.Apple;
        }
        else if (platform == "GooglePlay".ToLower())
        {
            return SubscriptionPlatforms.Google;
        }
        else
        {
            return SubscriptionPlatforms.Other;
        }
    }

    public static string GetAccountTypeString(int type)
    {
        // Numbers follow UserTypes: 1 Student, 2 unverified teacher, 3 verified teacher; anything
        // else, including -1, is a regular user.
        switch (type)
        {
            case 1: return "Student";
            case 2: return "Unverified Teacher";
            case 3: return "Verified Teacher";
            default: return "Regular user";
        }
    }
}
