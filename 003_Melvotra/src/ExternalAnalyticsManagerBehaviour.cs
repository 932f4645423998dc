/*
 * Turns each user, purchase or subscription event into either a form POST to a named web hook or a
 * single log line naming the service, the event and its parameters. Most public methods fill a
 * string dictionary or a list of name-value pairs and pass it to StartWebHook or LogServiceEvent.
 * StartWebHook runs the request as a coroutine on the singleton Instance, because static callers
 * have no MonoBehaviour of their own. User data such as email, instrument, level, language and
 * platform is read at call time from the settings manager, VOCABULARY and MyPlatform. Mailing-list
 * updates go through the attached MailChimpManager instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Reports user, purchase and subscription events to the outside services: the mailing list, the
/// web hooks of the team's automations, and the Facebook, Firebase, AppsFlyer and Crashlytics
/// SDKs. The SDKs are not part of this build, so their events are written to the log with what
/// they would send.
/// </summary>
public class ExternalAnalyticsManagerBehaviour : PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>
{
    /// <summary>
    /// Base of every hook. The hook name is appended with no separator added, so the trailing slash
    /// is what keeps the two apart.
    /// </summary>
    private const string WebHookURL = "https://hooks.sheetmusic.example/";

    /// <summary>
    /// Set in the prefab or by CustomAwake. StartWebHookCoroutine dereferences it without a check.
    /// </summary>
    public MailChimpManagerBehaviour MailChimpManager;

    /// <summary>
    /// The prefab wires the mailing-list manager; an instance created at run time adds its own.
    /// </summary>
    protected override void CustomAwake()
    {
        base.CustomAwake();
        // Unity's overloaded == also counts a destroyed component as null, so a lost reference is
        // replaced here as well.
        if (MailChimpManager == null)
        {
            MailChimpManager = gameObject.AddComponent<MailChimpManagerBehaviour>();
        }
    }

    #region Web hooks

    /// <summary>
    /// Sends the user's language, platform, level and instrument to the mailing list; callers wait
    /// on MailChimpManager.MailchimpRequestInProgress.
    /// </summary>
    public static void StartWebHookCoroutine(bool updateAfterOfflineChange)
    {
        // Nothing is posted from this class. The flag is passed through unchanged to the
        // mailing-list manager.
        Instance.MailChimpManager.SendUserPutRequest(updateAfterOfflineChange);
    }

    public static void StartWebHookStudentCoroutine(string teacherName, string studentEmail, bool resending)
    {
        // The form carries only strings, so booleans travel as "1" or "0". The teacher email is
        // read from settings at the moment of the call.
        StartWebHook("student-invitation", new Dictionary<string, string>
        {
            { "teacherEmail", BasicObjects.Instance.SettingsManager.GetUserEmail() },
            { "teacherName", teacherName },
            { "studentEmail", studentEmail },
            { "resending", resending ? "1" : "0" },
            { "language", VOCABULARY.GetCurrentWebLangCode() }
        });
    }

    /// <summary>
    /// noConcerts is the count the server returned with the invitation.
    /// </summary>
    public static void StartWebHookColleagueCoroutine(string colleagueEmail, bool resending, int noConcerts)
    {
        // Invariant culture keeps the number's text, such as 12 or -1, the same whatever the
        // device locale.
        StartWebHook("colleague-invitation", new Dictionary<string, string>
        {
            { "email", BasicObjects.Instance.SettingsManager.GetUserEmail() },
            { "colleagueEmail", colleagueEmail },
            { "resending", resending ? "1" : "0" },
            { "concerts", noConcerts.ToString(CultureInfo.InvariantCulture) },
            { "language", VOCABULARY.GetCurrentWebLangCode() }
        });
    }

    public static void StartWebHookSubscriptionCoroutine(string productId, bool freeTrialUsed)
    {
        StartWebHook("subscription", new Dictionary<string, string>
        {
            { "email", BasicObjects.Instance.SettingsManager.GetUserEmail() },
            { "product", productId },
            { "freeTrial", freeTrialUsed ? "1" : "0" },
            { "platform", MyPlatform.GetCurrentPlatformString() }
        });
    }

    public static void StartWebHookTeacherStatusCoroutine(bool isTeacher, string teacherName)
    {
        StartWebHook("teacher-status", new Dictionary<string, string>
        {
            { "email", BasicObjects.Instance.SettingsManager.GetUserEmail() },
            { "isTeacher", isTeacher ? "1" : "0" },
            { "name", teacherName }
        });
    }

    public static void StartWebHookRegistarionEmailCoroutine()
    {
        // Both ids go out as invariant-culture text, as in the colleague hook.
        StartWebHook("registration-email", new Dictionary<string, string>
        {
            { "email", BasicObjects.Instance.SettingsManager.GetUserEmail() },
            { "instrumentId", BasicObjects.Instance.SettingsManager.GetUserInstrumentId().ToString(CultureInfo.InvariantCulture) },
            { "userLevelId", BasicObjects.Instance.SettingsManager.GetUserLevelId().ToString(CultureInfo.InvariantCulture) },
            { "language", VOCABULARY.GetCurrentWebLangCode() }
        });
    }

    /// <summary>
    /// Each call starts an independent request. Nothing queues or merges them, so two calls for the
    /// same hook post twice.
    /// </summary>
    private static void StartWebHook(string hookName, Dictionary<string, string> fields)
    {
        Instance.StartCoroutine(WebHookCoroutine(hookName, fields));
    }

    /// <summary>
    /// A hook is sent once; a failure is only logged.
    /// </summary>
    private static IEnumerator WebHookCoroutine(string hookName, Dictionary<string, string> fields)
    {
        // The using block disposes the UnityWebRequest once the response or the failure has been
        // handled, which UnityWebRequest needs in order to free its native resources.
        using (UnityWebRequest request = UnityWebRequest.Post(WebHookURL + hookName, MelvotraRequest.GetForm(fields)))
        {
            yield return request.SendWebRequest();

            // Any non-success result (connection, protocol or data-processing error) is logged
            // with the hook name. The response body is never read.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("Web hook " + hookName + " failed: " + request.error);
            }
        }
    }

    #endregion

    #region Crashlytics

    public static void CrashlyticsLog(string message)
    {
        // Each Crashlytics method becomes one log line. For example, CrashlyticsLog("x") writes
        // "Crashlytics Log: message=x".
        LogServiceEvent("Crashlytics", "Log", ("message", message));
    }

    public static void CrashlyticsSetCustomKey(string key, string value)
    {
        // The caller's key becomes the parameter name. For example, SetCustomKey("tier", "2") logs
        // "Crashlytics SetCustomKey: tier=2".
        LogServiceEvent("Crashlytics", "SetCustomKey", (key, value));
    }

    public static void CrashlyticsSetUserId(string userId)
    {
        LogServiceEvent("Crashlytics", "SetUserId", ("userId", userId));
    }

    #endregion

    #region Firebase

    public static void SubmitFirebaseUserProperties()
    {
        // The ids are passed boxed, and LogServiceEvent formats them with the invariant culture.
        LogServiceEvent("Firebase", "SetUserProperties",
            ("instrumentId", BasicObjects.Instance.SettingsManager.GetUserInstrumentId()),
            ("userLevelId", BasicObjects.Instance.SettingsManager.GetUserLevelId()),
            ("language", VOCABULARY.GetCurrentWebLangCode()),
            ("platform", MyPlatform.GetCurrentPlatformString()));
    }

    public static void SetFirebaseUserSuccessfulLogin(string email, int instrumentId, int userLevelId, bool isRegistration)
    {
        // true gives the event sign_up and false gives login. The same three parameters go with
        // both.
        LogServiceEvent("Firebase", isRegistration ? "sign_up" : "login",
            ("email", email), ("instrumentId", instrumentId), ("userLevelId", userLevelId));
    }

    public static void SetFirebaseProductPurchase(string productId, float price, string currency, string productName, string location)
    {
        // Invariant formatting writes a price such as 4.99f as "price=4.99", with a dot in every
        // locale.
        LogServiceEvent("Firebase", "purchase",
            ("productId", productId), ("price", price), ("currency", currency), ("productName", productName), ("location", location));
    }

    public static void SetFirebaseSubscriptionPurchase(string productId, float price, string currency, string priceString, bool freeTrialUsed, string location)
    {
        // freeTrialUsed picks start_trial or subscribe, but it is not itself logged as a
        // parameter.
        LogServiceEvent("Firebase", freeTrialUsed ? "start_trial" : "subscribe",
            ("productId", productId), ("price", price), ("currency", currency), ("priceString", priceString), ("location", location));
    }

    public static void SetFirebaseSubscriptionConversion(string productId, float price, string currency, string priceString)
    {
        LogServiceEvent("Firebase", "subscription_conversion",
            ("productId", productId), ("price", price), ("currency", currency), ("priceString", priceString));
    }

    /// <summary>
    /// Called on an instance, though it reads no instance state. isBundle is logged as True or
    /// False, unlike the "1"/"0" of the hooks.
    /// </summary>
    public void SetFirebaseIndividualPurchase(string productId, float price, string currency, string productName, string songId, bool isBundle, string location)
    {
        LogServiceEvent("Firebase", "individual_purchase",
            ("productId", productId), ("price", price), ("currency", currency), ("productName", productName),
            ("songId", songId), ("isBundle", isBundle), ("location", location));
    }

    public void SetFirebase4PrintPackPurchaseEvent()
    {
        // The pack size is fixed at 4 in the event.
        LogServiceEvent("Firebase", "print_pack_purchase", ("printings", 4));
    }

    #endregion

    #region AppsFlyer

    public static void TrackAppsFlyerAppOpen()
    {
        // With no parameters, the line is just "AppsFlyer af_app_open", with no colon.
        LogServiceEvent("AppsFlyer", "af_app_open");
    }

    public static void TrackAppsFlyerLogin(string email, int instrumentId, int userLevelId, bool isRegistration, string platform)
    {
        // The platform comes from the caller here, whereas the Firebase properties read it from
        // MyPlatform.
        LogServiceEvent("AppsFlyer", isRegistration ? "af_complete_registration" : "af_login",
            ("email", email), ("instrumentId", instrumentId), ("userLevelId", userLevelId), ("platform", platform));
    }

    public static void SetAppsFlyerSubscriptionPurchase(string productId, float price, string currency, bool freeTrialUsed, bool isAnnual, string location)
    {
        // isAnnual is logged. Unlike the Firebase and Facebook subscription events, no price
        // string is.
        LogServiceEvent("AppsFlyer", freeTrialUsed ? "af_start_trial" : "af_subscribe",
            ("productId", productId), ("price", price), ("currency", currency), ("isAnnual", isAnnual), ("location", location));
    }

    public void SetAppsFlyerIndividualPurchase(string productId, float price, string currency, string productName, string songId, bool isBundle, string location)
    {
        LogServiceEvent("AppsFlyer", "af_purchase",
            ("productId", productId), ("price", price), ("currency", currency), ("productName", productName),
            ("songId", songId), ("isBundle", isBundle), ("location", location));
    }

    #endregion

    #region Facebook

    public void FacebookRequestAppTrackingTransparency()
    {
        LogServiceEvent("Facebook", "RequestAppTrackingTransparency");
    }

    public void LogUserSuccessfulLoginToFacebook(bool isRegistration, string method)
    {
        // true gives fb_mobile_complete_registration and false gives Login. method is logged as
        // given.
        LogServiceEvent("Facebook", isRegistration ? "fb_mobile_complete_registration" : "Login", ("method", method));
    }

    public void LogProductPurchaseToFacebook(string productId, float price, string currency, string productName)
    {
        LogServiceEvent("Facebook", "fb_mobile_purchase",
            ("productId", productId), ("price", price), ("currency", currency), ("productName", productName));
    }

    public void LogIndividualProductPurchaseToFacebook(string productId, float price, string currency, string productName, string songId, bool isBundle)
    {
        LogServiceEvent("Facebook", "IndividualPurchase",
            ("productId", productId), ("price", price), ("currency", currency), ("productName", productName),
            ("songId", songId), ("isBundle", isBundle));
    }

    public void LogSubscriptionPurchaseEventToFacebook(string productId, float price, string currency, string priceString, bool freeTrialUsed)
    {
        LogServiceEvent("Facebook", freeTrialUsed ? "StartTrial" : "Subscribe",
            ("productId", productId), ("price", price), ("currency", currency), ("priceString", priceString));
    }

    public void LogSubscriptionConversionEventToFacebook(string productId, float price, string currency, string priceString)
    {
        LogServiceEvent("Facebook", "SubscriptionConversion",
            ("productId", productId), ("price", price), ("currency", currency), ("priceString", priceString));
    }

    public void Log4PrintPackPurchaseEventToFacebook()
    {
        // Same fixed count of 4 as the Firebase pack event.
        LogServiceEvent("Facebook", "PrintPackPurchase", ("printings", 4));
    }

    #endregion

    private static void LogServiceEvent(string service, string eventName, params (string name, object value)[] parameters)
    {
        // Joins name=value pairs with ", ", formatting each value with the invariant culture. A
        // null value becomes an empty string. For example, ("price", 4.99f) and ("isBundle", true)
        // give "price=4.99, isBundle=True".
        string parameterText = string.Join(", ", parameters.Select(p => p.name + "=" + Convert.ToString(p.value, CultureInfo.InvariantCulture)));
        // An empty join means there were no parameters, so the colon is left off.
        Debug.Log(service + " " + eventName + (parameterText == "" ? "" : ": " + parameterText));
    }
}
