/*
 * Keeps the signed-in user's account settings (email, user instrument and sub-instrument, shop
 * instrument and sub-instrument, and user level) in PlayerPrefs as strings, with nullable cache
 * fields that the getters fill on first use. Most setters come in pairs: a WithoutRequest method
 * validates, saves, caches and raises a UnityEvent, and a coroutine calls it first and then posts
 * the change to the server as an encrypted form. Changing the user instrument also copies it into
 * the shop instrument, and that clears the shop state. UpdateUserData pulls the account record
 * from the server, fills the public profile fields and the device list, and builds the
 * subscription block. It then pushes the instrument and level through the no-request setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// A MonoBehaviour because every server call runs as a coroutine started on this component.
/// UpdateUserDataCoroutine and RemoveUserDeviceCoroutine also reach settings through
/// BasicObjects.Instance.SettingsManager rather than through this.
/// </summary>
public class SettingsManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key for the user sub-instrument. The other keys (UserEmail, UserInstrumentId,
    /// InstrumentId, UserLevelId) are written inline as literals, so renaming one means changing
    /// both its getter and its setter.
    /// </summary>
    public const string UserSubInstrumentIdKey = "UserSubInstrumentId";
    /// <summary>
    /// PlayerPrefs key for the shop sub-instrument, read by GetShopSubInstrumentId and written by
    /// SetShopInstrument.
    /// </summary>
    public const string ShopSubInstrumentIdKey = "ShopSubInstrumentId";
    /// <summary>
    /// Opened by OpenTeacherVerificationPanel, which SetUserLevelCoroutine calls when the server
    /// replies with the non-verified teacher user type.
    /// </summary>
    public PanelBase TeacherVerificationPanel;
    /// <summary>
    /// The three counts are set only by UpdateUserDataCoroutine, from positions 10 to 12 of the
    /// account data list, rounded to the nearest int. They stay 0 until that request succeeds.
    /// </summary>
    public int NumberOfStudents { get; private set; }
    public int NumberOfTeachers { get; private set; }
    public int NumberOfColleagues { get; private set; }
    /// <summary>
    /// Raised by SetUserInstrumentWithoutRequest only when the instrument or sub-instrument
    /// actually changes. Exceptions thrown by listeners are caught and logged.
    /// </summary>
    public UnityEvent onUserInstrumentChanged;
    /// <summary>
    /// Raised by SetShopInstrument after the shop state is cleared, and again only on a real
    /// change.
    /// </summary>
    public UnityEvent onShopInstrumentChanged;
    /// <summary>
    /// Raised by SetUserLevelWithoutRequest on every call, even when the level is unchanged.
    /// SetUserLevelCoroutine raises it a second time after the server replies.
    /// </summary>
    public UnityEvent onUserLevelChanged;
    public UnityEvent onStylesChanged;
    /// <summary>
    /// UpdateUserData rebuilds this list from scratch on each call, and RemoveUserDevice shrinks
    /// it. Entries are matched by their ServerId.
    /// </summary>
    public List<UserActiveDeviceData> Devices = new List<UserActiveDeviceData>();
    /// <summary>
    /// Gates the verbose logging of serialized forms and responses in the request coroutines below.
    /// </summary>
    readonly DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);
	/// <summary>
	/// Empty means not loaded. GetUserEmail re-reads PlayerPrefs whenever this is null, empty or
	/// whitespace, so a stored empty email is read again on every call.
	/// </summary>
	string cachedUserEmail;
    /// <summary>
    /// Each nullable cache is filled on the first getter call and set directly by the setters. Null
    /// means the next getter call reads PlayerPrefs again.
    /// </summary>
    int? cachedUserInstrumentId;
    int? cachedUserSubInstrumentId;
    int? cachedShopInstrumentId;
    int? cachedShopSubInstrumentId;
    int? cachedUserLevel;
    /// <summary>
    /// Written only by UpdateUserDataCoroutine, from position 1 of the account data list; UserName
    /// and MonthlySubscriptionPrice come from positions 2 and 5.
    /// </summary>
    public string InvitedBy;
    public string UserName;
    public string MonthlySubscriptionPrice;
    /// <summary>
    /// Parsed with the format yyyy-M, so only the year and month carry information and the day is
    /// the first of the month.
    /// </summary>
    public DateTime CreationMonth;
    /// <summary>
    /// Null when the server sends an empty subscription block.
    /// </summary>
    public ProfileSubscriptionBlockData SubscriptionData;
    /// <summary>
    /// Drops every cached value so that the next getter call reloads it from PlayerPrefs. The
    /// stored PlayerPrefs values are left untouched.
    /// </summary>
    public void ClearCachedData()
    {
        cachedUserEmail = "";
        cachedUserInstrumentId = null;
        cachedUserSubInstrumentId = null;
        cachedShopInstrumentId = null;
        cachedShopSubInstrumentId = null;
        cachedUserLevel = null;
    }

    /// <summary>
    /// Returns the Coroutine so callers can yield on it and find Devices updated afterwards. An
    /// empty or whitespace email falls back to the stored user email.
    /// </summary>
    public Coroutine RemoveUserDevice(UserActiveDeviceData data, string email = "")
    {
        return StartCoroutine(RemoveUserDeviceCoroutine(data, email));
    }
    
    private IEnumerator RemoveUserDeviceCoroutine(UserActiveDeviceData deviceData, string email = "")
    {
        if (string.IsNullOrWhiteSpace(email))
            email = BasicObjects.Instance.SettingsManager.GetUserEmail();

        string action = "iRemoveUserDevice";
        MelvotraWWWForm tform = new MelvotraWWWForm(action);
        // The payload is the email and the device server id joined by one space, encrypted and
        // sent as the single data field.
        string raw = email + " " + deviceData.ServerId;
        string packedData = SETTINGS.EncryptRJ128(raw);
        tform.AddField("data", packedData);
        // The unencrypted payload is prepended to the log only for the Students analytics token
        // type; otherwise only the serialized form is logged.
        if (debug.IsVerbose)
        {
            string debugString = tform.Serialize();
            if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Students)
                debugString = "raw data: " + raw + "\n\n" + debugString;
            Debug.Log(debugString);
        }

        // The request has a 10 second timeout. Its response is only logged, so the analytics
        // events and the local removal below do not depend on what the server returned.
        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 10f, action, true);
        yield return tr.coroutine;

        // Each removal sends two events: a device-specific one carrying the email, device name and
        // server id, then the generic profile-edit event.
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ActiveDeviceRemoved,
            new Dictionary<string, string>()
            {
                {"Email", email},
                {"DeviceName", deviceData.DeviceName},
                {"ServerId", deviceData.ServerId}
            });

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
            MixPanelEvents.ProfileEditActiveDevices);

        Debug.Log(action + ": " + tr.Response);
        // Removes only the first entry whose ServerId matches, then stops, so the index shift
        // caused by RemoveAt cannot skip an element. If nothing matches, the list is unchanged.
        for (int i = 0; i < Devices.Count; i++)
        {
            if (Devices[i].ServerId == deviceData.ServerId)
            {
                Devices.RemoveAt(i);
                break;
            }
        }
    }
    /// <summary>
    /// ContextMenu lets the request be fired from the component's menu in the Unity editor.
    /// </summary>
    [ContextMenu("UpdateUserData")]
    public Coroutine UpdateUserData()
    {
        return StartCoroutine(UpdateUserDataCoroutine());
    }
    
    /// <summary>
    /// Fetches the account record for the stored email with a 25 second timeout and unpacks it by
    /// position. The order of the server's lists is therefore part of the contract with this code.
    /// </summary>
    private IEnumerator UpdateUserDataCoroutine()
    {
        string action = "iGetAccountData";
        MelvotraWWWForm tform = new MelvotraWWWForm(action);
        tform.AddField("email", GetUserEmail());
        tform.AddField("skipSubscriptionData", 1);
        
        if (debug.IsVerbose)
        {
            Debug.Log(tform.Serialize());
        }

        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 25, action, true);
        yield return tr.coroutine;
        
        // Returns null on a transport or server error. The user then sees a no-connection alert,
        // and nothing is changed locally.
        var json = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var text, debug.IsVerbose, false);
        if (json == null)
        {
            Debug.LogError(tr.Error);
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
            yield break;
        }

        if (debug.IsVerbose)
        {
            Debug.Log(action + ": " + text);
        }

        // handle data and save in config
        JSONObject dataList = json.list[1];

        // Data list positions: 0 user type, 1 inviter, 2 name, 3 level id, 4 instrument id, 5
        // monthly price, 6 creation month, 7 devices, 9 sub-instrument id, 10 to 12 counts.
        // Position 8 is not read.
        int userLevel = Mathf.FloorToInt(dataList.list[0].n);
        InvitedBy = dataList.list[1].str;
        UserName = dataList.list[2].str;
        string userLevelId = dataList.list[3].str;
        string userInstrumentId = dataList.list[4].str;
        MonthlySubscriptionPrice = dataList.list[5].str;
        string creationDateString = dataList.list[6].str;
        JSONObject devices = dataList.list[7];

        // Devices is cleared before the object check, so a devices value that is not an object
        // leaves an empty list.
        Devices.Clear();
        if (devices.IsObject)
        {
            foreach (var key in devices.keys)
            {
                // Each key of the devices object becomes the device's server id, passed as the
                // middle argument. The entries at positions 1 and 0 of its value list fill the
                // first and third arguments.
                Devices.Add(new UserActiveDeviceData(
                    devices[key].list[1].str,
                    key,
                    devices[key].list[0].str));
            }
        }

        string userSubInstrumentIdStr = dataList.list[9].str;

        int newInsturmentId = 42;
        Int32.TryParse(userInstrumentId, out newInsturmentId);
        
        int newSubInsturmentId = 0;
        Int32.TryParse(userSubInstrumentIdStr, out newSubInsturmentId);
        
        
        // int.Parse throws on a missing or non-numeric level id, and ParseExact throws on a
        // creation string that is not year-dash-month. Either ends the coroutine after the name,
        // inviter, price and devices are already set, but before the counts, subscription, user
        // type, instrument and level are updated.
        int newUserLevelId = int.Parse(userLevelId);
        
        CreationMonth = DateTime.ParseExact(creationDateString, "yyyy-M", CultureInfo.InvariantCulture);
        NumberOfStudents = Mathf.RoundToInt(dataList.list[10].n);
        NumberOfTeachers = Mathf.RoundToInt(dataList.list[11].n);
        NumberOfColleagues = Mathf.RoundToInt(dataList.list[12].n);
        // Position 2 of the top-level reply holds the subscription block, keyed by provider.
        SubscriptionData = ParseProfileSubscription(json.list[2]);
        // The numeric user type from position 0 is cast straight to the enum, so the server and
        // the client must agree on its values.
        AccessManager.Instance.UserType = (AccessManager.UserTypes) userLevel;
        // Goes through the no-request setters with UILocation.None, so nothing is posted back and
        // TrackChangeInstrument sends no analytics. An unchanged instrument returns early, while
        // the level setter raises onUserLevelChanged regardless.
        BasicObjects.Instance.SettingsManager.SetUserInstrumentWithoutRequest(newInsturmentId, newSubInsturmentId, UILocation.None);
        BasicObjects.Instance.SettingsManager.SetUserLevelWithoutRequest(newUserLevelId);
    }

    /// <summary>
    /// Builds one display block from the per-provider subscription object, skipping the tomtheory
    /// key. Every other provider overwrites result, so when several are present the last one in key
    /// order wins. An unrecognised provider yields a block with empty plan, status and button, and
    /// action None.
    /// </summary>
    ProfileSubscriptionBlockData ParseProfileSubscription(JSONObject subData)
    {
        if (subData.list.Count == 0)
        {
            return null;
        }
        ProfileSubscriptionBlockData result = null;

        foreach (var prov in subData.keys)
        {
            if (prov == "tomtheory")
            {
                continue;
            }

            var planName = "";
            var status = "";
            var actionButtonName = "";
            var action = ProfileSubscriptionButtonAction.None;
            var prov_data = subData[prov];


            var isFromAppStore = false;


            // The four non-store providers share one branch that uses the ActiveViaMelvotra and
            // FreeTrialViaMelvotra wording and the MelvotraWebsite button.
            if (prov == "web" || prov == "fictive" || prov == "school" || prov == "partner")
            {
                // Dates arrive in SETTINGS.DATE_FORMAT and are reformatted for the current web
                // language. A string that fails to parse, including an empty one, is kept as it
                // is.
                string next_bill = prov_data["next_bill"].str;
                string ends_at = prov_data["ends_at"].str;
                bool past_due = prov_data["past_due"].b;
                bool is_trial = prov_data["is_trial"].b;

                // True when ends_at is empty; next_bill plays no part in this flag.
                bool is_next_bill_empty = String.IsNullOrEmpty(ends_at);

                if (DateTime.TryParseExact(next_bill, SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTime res))
                {
                    next_bill = res.ToString(SETTINGS.SHARED_CONNECTION_LINES_DATE_Format,
                        new CultureInfo(VOCABULARY.GetCurrentWebLangCode()));
                }

                if (DateTime
                    .TryParseExact(ends_at, SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None,
                        out DateTime res2))
                {
                    ends_at = res2.ToString(SETTINGS.SHARED_CONNECTION_LINES_DATE_Format,
                        new CultureInfo(VOCABULARY.GetCurrentWebLangCode()));
                }

                // Any period other than yearly, including a missing one, is handled as monthly.
                if (prov_data["period"].str == "yearly")
                {
                    planName = VOCABULARY.AnnualSubscription.Get();

                    // With no end date, the plan shows as active with no button, and the next
                    // billing date is appended when there is one.
                    if (is_next_bill_empty)
                    {
                        action = ProfileSubscriptionButtonAction.None;
                        actionButtonName = "";
                        status = VOCABULARY.ActiveViaMelvotra.Get() + "\n" +
                                 string.Format(VOCABULARY.NextBilling.Get(), next_bill);

                        if (string.IsNullOrEmpty(next_bill))
                        {
                            status = VOCABULARY.ActiveViaMelvotra.Get();
                        }
                    }
                    else
                    {
                        // With an end date, the status adds the valid-until line and the manage
                        // button opens the website.
                        actionButtonName = VOCABULARY.ManageSubscription.Get();
                        action = ProfileSubscriptionButtonAction.MelvotraWebsite;

                        status = VOCABULARY.ActiveViaMelvotra.Get() + "\n" +
                                 string.Format(VOCABULARY.ValidUntil.Get(), ends_at);

                        if (string.IsNullOrEmpty(ends_at))
                        {
                            status = VOCABULARY.ActiveViaMelvotra.Get();
                        }
                    }

                    // A trial replaces the button chosen above with none and swaps the status for
                    // trial wording, adding the end date when one is present.
                    if (is_trial)
                    {
                        actionButtonName = "";
                        action = ProfileSubscriptionButtonAction.None;

                        // if trial ended
                        if (is_next_bill_empty)
                        {
                            status = VOCABULARY.FreeTrialViaMelvotra.Get();
                        }
                        else
                        {
                            status = VOCABULARY.FreeTrialViaMelvotra.Get() + "\n" +
                                     string.Format(VOCABULARY.ValidUntil.Get(), ends_at);

                            if (string.IsNullOrEmpty(ends_at))
                            {
                                status = VOCABULARY.FreeTrialViaMelvotra.Get();
                            }
                        }
                    }
                }
                else
                {
                    planName = VOCABULARY.MonthlySubscription.Get();
                    // A monthly plan with no end date offers the upgrade button, which links to
                    // the website.
                    if (is_next_bill_empty)
                    {
                        actionButtonName = VOCABULARY.UpgradeSubscription.Get();
                        action = ProfileSubscriptionButtonAction.MelvotraWebsite;
                        status = isFromAppStore ? string.Format(VOCABULARY.UpgradeToAuualAndSave.Get(), GetYearlySaveString()) : "";
                    }
                    else
                    {
                        actionButtonName = VOCABULARY.ManageSubscription.Get();
                        action = ProfileSubscriptionButtonAction.MelvotraWebsite;
                        // The validity line is added only when an end date exists, so the status
                        // can remain empty.
                        if (!string.IsNullOrEmpty(ends_at))
                        {
                            status = string.Format(VOCABULARY.ValidUntil.Get(), ends_at);
                        }

                        if (isFromAppStore)
                        {
                            if (!string.IsNullOrWhiteSpace(status))
                            {
                                status += "\n";
                            }

                            status += string.Format(VOCABULARY.UpgradeToAuualAndSave.Get(), GetYearlySaveString());
                        }
                    }
                }

                // A failed payment overrides everything above, including the trial handling, with
                // the payment-failed message and the manage button.
                if (past_due)
                {
                    status = VOCABULARY.PaymentFailed.Get();
                    actionButtonName = VOCABULARY.ManageSubscription.Get();
                    action = ProfileSubscriptionButtonAction.MelvotraWebsite;
                }
            }
            else if (prov == "apple")
            {
                // The store providers set isFromAppStore only when the app runs on that store's
                // platform. That flag decides whether monthly plans get the yearly-saving line
                // from GetYearlySaveString.
                isFromAppStore = MyPlatform.IOS;
                string next_bill = prov_data["next_bill"].str;
                string ends_at = prov_data["ends_at"].str;
                bool past_due = prov_data["past_due"].b;
                bool is_trial = prov_data["is_trial"].b;

                // The same flag rule as the web branch: it is true when ends_at is empty.
                bool is_next_bill_empty = String.IsNullOrEmpty(ends_at);

                if (DateTime.TryParseExact(next_bill, SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTime res))
                {
                    next_bill = res.ToString(SETTINGS.SHARED_CONNECTION_LINES_DATE_Format,
                        new CultureInfo(VOCABULARY.GetCurrentWebLangCode()));
                }

                if (DateTime
                    .TryParseExact(ends_at, SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None,
                        out DateTime res2))
                {
                    ends_at = res2.ToString(SETTINGS.SHARED_CONNECTION_LINES_DATE_Format,
                        new CultureInfo(VOCABULARY.GetCurrentWebLangCode()));
                }

                // The same yearly, trial, monthly and past-due rules as the web branch, with Apple
                // wording and the Settings button.
                if (prov_data["period"].str == "yearly")
                {
                    planName = VOCABULARY.AnnualSubscription.Get();
                    if (is_next_bill_empty)
                    {
                        action = ProfileSubscriptionButtonAction.None;
                        actionButtonName = "";
                        status = VOCABULARY.ActiveViaApple.Get() + "\n" +
                                 string.Format(VOCABULARY.NextBilling.Get(), next_bill);

                        if (string.IsNullOrEmpty(next_bill))
                        {
                            status = VOCABULARY.ActiveViaApple.Get();
                        }
                    }
                    else
                    {
                        actionButtonName = VOCABULARY.ManageSubscription.Get();
                        action = (MyPlatform.IOS)
                            ? ProfileSubscriptionButtonAction.Settings
                            : ProfileSubscriptionButtonAction.Settings;

                        status = VOCABULARY.ActiveViaApple.Get() + "\n" +
                                 string.Format(VOCABULARY.ValidUntil.Get(), ends_at);

                        if (string.IsNullOrEmpty(ends_at))
                        {
                            status = VOCABULARY.ActiveViaApple.Get();
                        }
                    }

                    if (is_trial)
                    {
                        actionButtonName = "";
                        action = ProfileSubscriptionButtonAction.None;

                        // if trial ended
                        if (is_next_bill_empty)
                        {
                            status = VOCABULARY.AppleTrial.Get();
                        }
                        else
                        {
                            status = VOCABULARY.AppleTrial.Get() + "\n" +
                                     string.Format(VOCABULARY.ValidUntil.Get(), ends_at);

                            if (string.IsNullOrEmpty(ends_at))
                            {
                                status = VOCABULARY.AppleTrial.Get();
                            }
                        }
                    }
                }
                else
                {
                    planName = VOCABULARY.MonthlySubscription.Get();
                    if (is_next_bill_empty)
                    {
                        actionButtonName = VOCABULARY.UpgradeSubscription.Get();
                        action = (MyPlatform.IOS)
                            ? ProfileSubscriptionButtonAction.Settings
                            : ProfileSubscriptionButtonAction.Settings;
                        status = isFromAppStore ? string.Format(VOCABULARY.UpgradeToAuualAndSave.Get(), GetYearlySaveString()) : "";
                    }
                    else
                    {
                        actionButtonName = VOCABULARY.ManageSubscription.Get();
                        action = (MyPlatform.IOS)
                            ? ProfileSubscriptionButtonAction.Settings
                            : ProfileSubscriptionButtonAction.Settings;
                        if (!string.IsNullOrEmpty(ends_at))
                        {
                            status = string.Format(VOCABULARY.ValidUntil.Get(), ends_at);
                        }

                        if (isFromAppStore)
                        {
                            if (!string.IsNullOrWhiteSpace(status))
                            {
                                status += "\n";
                            }

                            status += string.Format(VOCABULARY.UpgradeToAuualAndSave.Get(), GetYearlySaveString());
                        }
                    }
                }

                if (past_due)
                {
                    status = VOCABULARY.PaymentFailed.Get();
                    actionButtonName = VOCABULARY.ManageSubscription.Get();
                    action = (MyPlatform.IOS)
                        ? ProfileSubscriptionButtonAction.Settings
                        : ProfileSubscriptionButtonAction.Settings;
                }
            }
            else if (prov == "google")
            {
                // The same rules again with Google wording. Off Android, the button leads to the
                // Google Play website instead of Settings.
                isFromAppStore = MyPlatform.ANDROID;
                string next_bill = prov_data["next_bill"].str;
                string ends_at = prov_data["ends_at"].str;
                bool past_due = prov_data["past_due"].b;
                bool is_trial = prov_data["is_trial"].b;

                bool is_next_bill_empty = String.IsNullOrEmpty(ends_at);

                if (DateTime.TryParseExact(next_bill, SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTime res))
                {
                    next_bill = res.ToString(SETTINGS.SHARED_CONNECTION_LINES_DATE_Format,
                        new CultureInfo(VOCABULARY.GetCurrentWebLangCode()));
                }

                if (DateTime
                    .TryParseExact(ends_at, SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None,
                        out DateTime res2))
                {
                    ends_at = res2.ToString(SETTINGS.SHARED_CONNECTION_LINES_DATE_Format,
                        new CultureInfo(VOCABULARY.GetCurrentWebLangCode()));
                }

                if (prov_data["period"].str == "yearly")
                {
                    planName = VOCABULARY.AnnualSubscription.Get();
                    if (is_next_bill_empty)
                    {
                        action = ProfileSubscriptionButtonAction.None;
                        actionButtonName = "";
                        status = VOCABULARY.ActiveViaGoogle.Get() + "\n" +
                                 string.Format(VOCABULARY.NextBilling.Get(), next_bill);

                        if (string.IsNullOrEmpty(next_bill))
                        {
                            status = VOCABULARY.ActiveViaGoogle.Get();
                        }
                    }
                    else
                    {
                        actionButtonName = VOCABULARY.ManageSubscription.Get();
                        action = (MyPlatform.ANDROID)
                            ? ProfileSubscriptionButtonAction.Settings
                            : ProfileSubscriptionButtonAction.GooglePlayWebsite;

                        status = VOCABULARY.ActiveViaGoogle.Get() + "\n" +
                                 string.Format(VOCABULARY.ValidUntil.Get(), ends_at);

                        if (string.IsNullOrEmpty(ends_at))
                        {
                            status = VOCABULARY.ActiveViaGoogle.Get();
                        }
                    }

                    // A trial clears the button here as well, even when Settings or the website
                    // was chosen above.
                    if (is_trial)
                    {
                        actionButtonName = "";
                        action = ProfileSubscriptionButtonAction.None;

                        // if trial ended
                        if (is_next_bill_empty)
                        {
                            status = VOCABULARY.GoogleTrial.Get();
                        }
                        else
                        {
                            status = VOCABULARY.GoogleTrial.Get() + "\n" +
                                     string.Format(VOCABULARY.ValidUntil.Get(), ends_at);

                            if (string.IsNullOrEmpty(ends_at))
                            {
                                status = VOCABULARY.GoogleTrial.Get();
                            }
                        }
                    }
                }
                else
                {
                    planName = VOCABULARY.MonthlySubscription.Get();
                    if (is_next_bill_empty)
                    {
                        actionButtonName = VOCABULARY.UpgradeSubscription.Get();
                        action = (MyPlatform.ANDROID)
                            ? ProfileSubscriptionButtonAction.Settings
                            : ProfileSubscriptionButtonAction.GooglePlayWebsite;
                        status = isFromAppStore ? string.Format(VOCABULARY.UpgradeToAuualAndSave.Get(), GetYearlySaveString()) : "";
                    }
                    else
                    {
                        actionButtonName = VOCABULARY.ManageSubscription.Get();
                        action = (MyPlatform.ANDROID)
                            ? ProfileSubscriptionButtonAction.Settings
                            : ProfileSubscriptionButtonAction.GooglePlayWebsite;
                        if (!string.IsNullOrEmpty(ends_at))
                        {
                            status = string.Format(VOCABULARY.ValidUntil.Get(), ends_at);
                        }

                        if (isFromAppStore)
                        {
                            if (!string.IsNullOrWhiteSpace(status))
                            {
                                status += "\n";
                            }

                            status += string.Format(VOCABULARY.UpgradeToAuualAndSave.Get(), GetYearlySaveString());
                        }
                    }
                }

                // A failed payment still wins over every status built above.
                if (past_due)
                {
                    status = VOCABULARY.PaymentFailed.Get();
                    actionButtonName = VOCABULARY.ManageSubscription.Get();
                    action = (MyPlatform.ANDROID)
                        ? ProfileSubscriptionButtonAction.Settings
                        : ProfileSubscriptionButtonAction.GooglePlayWebsite;
                }
            }


            // Created once for each provider that reaches this point, replacing any block built
            // for an earlier provider.
            result = new ProfileSubscriptionBlockData(planName, status, actionButtonName, action);
        }
        return result;
    }

    /// <summary>
    /// Returns, as text, the rounded percentage by which twelve monthly payments exceed the yearly
    /// price. For example, monthly 10 and yearly 100 give 10*12*100/100-100 = 20, so "20". Verified
    /// teachers and students use the discounted product names, and everyone else uses the regular
    /// ones.
    /// </summary>
    string GetYearlySaveString()
    {
        var userType = AccessManager.Instance.UserType;
        bool isStudentOrVerifiedTeacher = userType == AccessManager.UserTypes.TeacherVerified || userType == AccessManager.UserTypes.Student;
        bool withFreeTrial = false;
        if (isStudentOrVerifiedTeacher)
        {
            var yearlyPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(withFreeTrial
                ? PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscSubName
                : PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscNoTrialSubName);
            // Monthly 9.99 and yearly 99.99 give 119.88*100/99.99-100 ≈ 19.89, which Mathf.Round
            // turns into 20. Mathf.Round sends exact halves to the even number, so 12.5 becomes
            // 12.
            var save = Mathf.Round( (float)(PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(PersistentSingletonPrefab<IAPManager>.Instance.MonthlyDiscSubName) * 12) * 100 / (float)yearlyPrice - 100);
            return save.ToString();
        }
        else
        {
            var yearlyPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(withFreeTrial
                ? PersistentSingletonPrefab<IAPManager>.Instance.YearlySubName
                : PersistentSingletonPrefab<IAPManager>.Instance.YearlyNoTrialSubName);
            var save = Mathf.Round( (float)(PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(PersistentSingletonPrefab<IAPManager>.Instance.MonthlySubName) * 12) * 100 / (float)yearlyPrice - 100);
            return save.ToString();
        }
    }
    
    /// <summary>
    /// Returns an empty string when no email has been saved.
    /// </summary>
    public string GetUserEmail()
    {
        if (string.IsNullOrWhiteSpace(cachedUserEmail))
        {
            cachedUserEmail = PlayerPrefs.GetString("UserEmail", "");
        } 
        return cachedUserEmail;
    }


    /// <summary>
    /// Defaults to 42 when the key is absent. The value stays cached until ClearCachedData runs or
    /// a setter replaces it.
    /// </summary>
    public int GetUserInstrumentId()
    {
        if (!cachedUserInstrumentId.HasValue)
        {
            cachedUserInstrumentId = GetIntFromString("UserInstrumentId", 42);
        }
        
        return cachedUserInstrumentId.Value;
    }

    /// <summary>
    /// Defaults to 0 when the key is absent.
    /// </summary>
    public int GetUserSubInstrumentId()
    {
        if (!cachedUserSubInstrumentId.HasValue)
        {
            cachedUserSubInstrumentId = GetIntFromString(UserSubInstrumentIdKey, 0);
        }
        
        return cachedUserSubInstrumentId.Value;
    }

    /// <summary>
    /// The shop instrument lives under the InstrumentId key, separate from the user's
    /// UserInstrumentId, and defaults to 42.
    /// </summary>
    public int GetShopInstrumentId()
    {
        if (!cachedShopInstrumentId.HasValue)
        {
            cachedShopInstrumentId = GetIntFromString("InstrumentId", 42);
        }
        
        return cachedShopInstrumentId.Value;
    }

    /// <summary>
    /// Unlike the other getters, this one validates on every call. If the cached sub-instrument is
    /// not valid for the current shop instrument, the cache becomes 0 and 0 is returned, without
    /// writing PlayerPrefs.
    /// </summary>
    public int GetShopSubInstrumentId()
    {
        if (!cachedShopSubInstrumentId.HasValue)
        {
            cachedShopSubInstrumentId = GetIntFromString(ShopSubInstrumentIdKey, 0);
        }

        // Verify shop sub intrument is valid for saved shop instrument 
        if (!InstrumentDataConverter.TryGetSubInstrumentData(out var subInstrumentData, GetShopInstrumentId(),
                cachedShopSubInstrumentId.Value, true))
        {
            cachedShopSubInstrumentId = 0; // Default
        };

        return cachedShopSubInstrumentId.Value;
    }

    /// <summary>
    /// Returns -2 when no level has been stored.
    /// </summary>
    public int GetUserLevelId()
    {
        if (!cachedUserLevel.HasValue)
        {
            cachedUserLevel = GetIntFromString("UserLevelId", -2);
        }
        
        return cachedUserLevel.Value;
    }

    /// <summary>
    /// Values are stored as strings, so reads go through GetString and TryParse. The given default
    /// is used only when the key is absent.
    /// </summary>
    int GetIntFromString(string playerPrefsKey, int defaultValue)
    {
        int result = defaultValue;
        
        if (PlayerPrefs.HasKey(playerPrefsKey))
        {
            Int32.TryParse(PlayerPrefs.GetString(playerPrefsKey, ""), out result);
        }
        return result;
    }

    /// <summary>
    /// Saves immediately and updates the cache, so GetUserEmail returns the new value without a
    /// reload.
    /// </summary>
    public void SetUserEmail(string email)
    {
        PlayerPrefs.SetString("UserEmail", email);
        PlayerPrefs.Save();
        cachedUserEmail = email;
    }

    /// <summary>
    /// Overload that uses sub-instrument 0.
    /// </summary>
    public void SetUserInstrument(int instrumentId, UILocation location)
    {
        SetUserInstrument(instrumentId, 0, location);
    }
		
    public void SetUserInstrument(int instrumentId, int subInstrumentId, UILocation location)
    {
        // The coroutine is not returned, so callers cannot wait for the server.
        StartCoroutine(SetUserInstrumentCoroutine(instrumentId, subInstrumentId, location));
    }

    private IEnumerator SetUserInstrumentCoroutine(int instrumentId, int subInstrumentId, UILocation location)
    {
        // Local state and events change first, so listeners update even when the request below is
        // skipped or fails.
        SetUserInstrumentWithoutRequest(instrumentId, subInstrumentId, location);
        
        string email = GetUserEmail();

        // Posts only when there is a stored email, a non-negative instrument id and a UserLoggedIn
        // pref of 1. Otherwise the change stays local.
        if (email != "" && instrumentId >= 0 && PlayerPrefs.GetInt("UserLoggedIn", 0) == 1)
        {
            // The payload is the email, instrument id and sub-instrument id separated by spaces,
            // then encrypted. For example, instrument 3 with sub-instrument 1 sends the email
            // followed by " 3 1".
            string packData = email + " " + instrumentId + " " + subInstrumentId;
            string encrypted = SETTINGS.EncryptRJ128(packData);

            // Firebase user properties are resubmitted before the request is built.
            ExternalAnalyticsManagerBehaviour.SubmitFirebaseUserProperties();
            
            MelvotraWWWForm tform = new MelvotraWWWForm("iSetUserInstrument");

            tform.AddField("data", encrypted);

            MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 15f, "iSetUserInstrument", true);
            
            if (debug.IsVerbose)
            {
                Debug.Log(tform.Serialize());
            }

            yield return tr.coroutine;
            if (debug.IsVerbose)
            {
                Debug.Log(tform.ActionName + ":\n" + tr.Response);
            }
        }
    }
    /// <summary>
    /// A sub-instrument that is invalid for the instrument is replaced by 0 before the comparison.
    /// So asking for an invalid sub-instrument when the current instrument is already at
    /// sub-instrument 0 does nothing.
    /// </summary>
    public void SetUserInstrumentWithoutRequest(int instrumentId, int subInstrumentId, UILocation location = UILocation.None)
    {
        // Verify shop sub intrument is valid for saved shop instrument 
        if (!InstrumentDataConverter.TryGetSubInstrumentData(out var subInstrumentData, instrumentId,
                subInstrumentId, true))
        {
            subInstrumentId = 0; // Default
        };
        
        // When nothing changes, there is no save, no analytics, no event and no shop update.
        if (instrumentId == GetUserInstrumentId() && subInstrumentId == GetUserSubInstrumentId())
        {
            return;
        }	
        
        PlayerPrefs.SetString("UserInstrumentId", instrumentId.ToString());
        PlayerPrefs.SetString(UserSubInstrumentIdKey, subInstrumentId.ToString());
        PlayerPrefs.Save();
        cachedUserInstrumentId = instrumentId;
        cachedUserSubInstrumentId = subInstrumentId;

        TrackChangeInstrument(instrumentId, subInstrumentId, location);

        // Listener exceptions are only logged, so they cannot stop the shop instrument from
        // following below.
        try
        {
            onUserInstrumentChanged?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        
        // The shop instrument follows the user instrument. SetShopInstrument runs its own
        // no-change check and tracks the change again with the same location.
        SetShopInstrument(instrumentId, subInstrumentId, location);
    }

    /// <summary>
    /// Overload that uses sub-instrument 0.
    /// </summary>
    public void SetShopInstrument(int instrumentId, UILocation location)
    {
        SetShopInstrument(instrumentId, 0, location);
    }

    /// <summary>
    /// The same validate, compare, persist and cache sequence as the user setter, applied to the
    /// shop keys.
    /// </summary>
    public void SetShopInstrument(int instrumentId, int subInstrumentId, UILocation location)
    {
        // Verify shop sub intrument is valid for saved shop instrument 
        if (!InstrumentDataConverter.TryGetSubInstrumentData(out var subInstrumentData, instrumentId,
                subInstrumentId, true))
        {
            subInstrumentId = 0; // Default
        };
        
        // The cached shop sub-instrument is checked against the stored shop instrument, not the
        // new one.
        if (instrumentId == GetShopInstrumentId() && subInstrumentId == GetShopSubInstrumentId())
        {
            return;
        }	
        
        PlayerPrefs.SetString("InstrumentId", instrumentId.ToString());
        PlayerPrefs.SetString(ShopSubInstrumentIdKey, subInstrumentId.ToString());
        PlayerPrefs.Save();
        cachedShopInstrumentId = instrumentId;
        cachedShopSubInstrumentId = subInstrumentId;
        
        TrackChangeInstrument(instrumentId, subInstrumentId, location);

        // The shop state is cleared only when that singleton exists, and before listeners hear of
        // the change.
        if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance != null)
        {
            PersistentSingletonPrefab<ShopStateBehaviour>.Instance.Clear();
        }
        
        try
        {
            onShopInstrumentChanged?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// The coroutine is not returned here; SetUserLevelCoroutine is public, so callers can yield on
    /// it directly.
    /// </summary>
    public void SetUserLevel(int userLevel)
    {
        StartCoroutine(SetUserLevelCoroutine(userLevel));
    }

    public IEnumerator SetUserLevelCoroutine(int userLevel)
    {
        // The level is saved locally and listeners are notified before the server is asked.
        SetUserLevelWithoutRequest(userLevel);
        
        // There is no login or email check here: the stored email, possibly empty, and the level
        // are sent joined by a space.
        string packedData = GetUserEmail() + " " + userLevel;
        string encrypted = SETTINGS.EncryptRJ128(packedData);

        ExternalAnalyticsManagerBehaviour.SubmitFirebaseUserProperties();
        
        MelvotraWWWForm tform = new MelvotraWWWForm("iSetUserLevel");
        tform.AddField("data", encrypted);
        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 15f, tform.ActionName, true);
        
        if (debug.IsVerbose)
        {
            Debug.Log(tform.Serialize());
        }

        yield return tr.coroutine;

        // On error, the request is disposed and the coroutine ends. The locally saved level stays,
        // and the user type is unchanged.
        var json = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var text, debug.IsVerbose, false);
        if (json == null)
        {
            Debug.LogError("SettingsManagerBehaviour/SetUserLevelCoroutine Error: " + tr.Error);
            tr.Dispose();
            yield break;
        }
		
        tr.Dispose();

        if (debug.IsVerbose)
        {
            Debug.Log(text);
        }

        // Position 3 of the reply holds the resulting user type, which is cast to the enum in the
        // same way as in UpdateUserData.
        int newUserLevelId = Mathf.FloorToInt(json.list[3].n);

        AccessManager.Instance.UserType = (AccessManager.UserTypes) newUserLevelId;
        // A non-verified teacher result opens the verification panel straight away.
        if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherNonVerified)
        {
            OpenTeacherVerificationPanel();
        }

        // This is the second notification for this call, now raised after the user type has been
        // updated.
        onUserLevelChanged?.Invoke();
    }
    
    public void OpenTeacherVerificationPanel()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(TeacherVerificationPanel);
    }

    /// <summary>
    /// Has no change check: it writes, caches and notifies on every call.
    /// </summary>
    public void SetUserLevelWithoutRequest(int userLevel)
    {
        PlayerPrefs.SetString("UserLevelId", userLevel.ToString());
        PlayerPrefs.Save();
        cachedUserLevel = userLevel;
        
        try
        {
            onUserLevelChanged?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// UILocation.None suppresses the event. UpdateUserData, and the default argument of
    /// SetUserInstrumentWithoutRequest, rely on that.
    /// </summary>
    void TrackChangeInstrument(int instrumentId, int subInstrumentId, UILocation location)
    {
        if (location == UILocation.None)
        {
            return;
        }
        
        string instrumentIdString = instrumentId.ToString();
        var mixpanelEventProperties = new Dictionary<string, string>()
        {
            {"Instrument ID", instrumentIdString},
            {"Instrument Name", InstrumentDataConverter.GetInstrumentName(instrumentId)},
            {"Location", location.ToString()},
        };

        // Sub-instrument fields are added only for instruments that have sub-instruments. The name
        // sent is the English full name, whatever the UI language.
        bool instrumentHasSubInstrument =
            InstrumentDataConverter.InstrumentHasSubInstrument(instrumentId);
        if (instrumentHasSubInstrument)
        {
            string subInstrumentIdString = subInstrumentId.ToString();
            string subInstrumentName = InstrumentDataConverter
                .GetSubInstrumentData(instrumentId, subInstrumentId).FullName.English;

            mixpanelEventProperties.Add("Sub Instrument Name", subInstrumentName);
            mixpanelEventProperties.Add("Sub Instrument ID", subInstrumentIdString);
        }

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
            MixPanelEvents.UserInstrumentChange, mixpanelEventProperties);
    }
}
