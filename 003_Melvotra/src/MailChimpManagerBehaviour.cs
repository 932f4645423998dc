/*
 * Subscribes or updates the user on a Mailchimp list with one PUT request built as a JSON string.
 * The body sets the email, status "subscribed", and interest flags: one per language, platform,
 * user level and instrument, true only for the user's current values. The member is addressed by
 * the MD5 hex of the lowercased email. Sent, error and success events go to the MixPanel manager,
 * and a failure sets the "InformationUpdatePending" preference so a later call with
 * updateAfterOfflineChange can resend and clear it.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine;
using System.Globalization;
using Melvotra.Framework;

public class MailChimpManagerBehaviour : MonoBehaviour {

    /// <summary>
    /// Body fragments: json0 opens the object up to the email value, json1 closes it and opens
    /// "interests", json2 closes both objects.
    /// </summary>
    string json0 = @"{""email_address"":""";
    string json1 = @""",""status"":""subscribed"", ""interests"": {";
    string json2 = @"}}";

    public bool MailchimpRequestInProgress;

    /// <summary>
    /// Interest ids in the order GetCurrentLanguageHash indexes them.
    /// </summary>
    private List<string> Languages = new List<string>{
        "909517438e", //en
        "008a1f457b", //fr
        "e9430cca0c", //de
        "44ccc961f7", //ja
        "9200b3de94", //zh
        "15f55d7daf", //es
        "f4785a2536", //pt
        "228b3a628c", //it

    };

    /// <summary>
    /// Indexed by GetApplicationHash: 0 iOS, 1 Android, 2 Mac, 3 PC.
    /// </summary>
    private List<string> Application = new List<string>{
        "5460dcf33b", //iOS
        "f2ff6f3a48", //Android
        "4cb6a4e7c7", //Mac
        "66bdfe1202" //PC
    };

    string GetCurrentLanguageHash() {
        switch (VOCABULARY.GetCurrentLangCode()) {
            case LANGUAGE_CODE.En:
                return Languages[0];
            case LANGUAGE_CODE.Fr:
                return Languages[1];
            case LANGUAGE_CODE.De:
                return Languages[2];
            case LANGUAGE_CODE.Ja:
                return Languages[3];
            case LANGUAGE_CODE.Zh:
                return Languages[4];
            case LANGUAGE_CODE.Es:
                return Languages[5];
            case LANGUAGE_CODE.Pt:
                return Languages[6];
            case LANGUAGE_CODE.It:
                return Languages[7];
            default:
                return Languages[0];
        }
    }

	// Use this for initialization
	void Start () {
        MailchimpRequestInProgress = false;
    }

    /// <summary>
    /// Platforms are checked in order and the first true wins; if none is set, the iOS id is used.
    /// </summary>
    public string GetApplicationHash() {
        if (MyPlatform.IOS) {
            return Application[0];
        }
        if (MyPlatform.ANDROID) {
            return Application[1];
        }
        if (MyPlatform.MAC) {
            return Application[2];
        }
        if (MyPlatform.PC) {
            return Application[3];
        }
        return Application[0];
    }

    public void SendUserPutRequest(bool updateAfterOfflineChange) {
        // In the editor no request is made.
        if (MyPlatform.EDITOR) {
            return;
        }

        StartCoroutine(SetdUserPutRequestCoroutine(updateAfterOfflineChange));
    }

    private IEnumerator SetdUserPutRequestCoroutine(bool updateAfterOfflineChange) {
        string json = ""+ json0;

        string email = PlayerPrefs.GetString("UserEmail", "");
        // Without a stored email the coroutine ends before MailchimpRequestInProgress is set.
        if (email == "") {
            Debug.LogError("USER EMAIL NOT SET : " + email);
            yield break;
        }
        json += email;
        json += json1;

        string languageHash = GetCurrentLanguageHash();
        // Each entry ends with a comma so the next group can append directly.
        foreach (var value in Languages) {
            json += "\"" + value + "\":";
            json += (value == languageHash) ? "true," : "false,";
        }

        string applicationHash = GetApplicationHash();
        foreach (var value in Application) {
            json += "\"" + value + "\":";
            json += (value == applicationHash) ? "true," : "false,";
        }
        
        // The default "-2" parses, so a missing level still reaches GetMailchimpHash(-2); only a
        // non-numeric stored value ends the coroutine.
        string userLevelIdStr = PlayerPrefs.GetString("UserLevelId", "-2");
        int userLevelId;
        if (!int.TryParse(userLevelIdStr, out userLevelId)) {
            Debug.LogError("USER LEVEL NOT SET : " + userLevelIdStr);
            yield break;
        }

        string userLevelHash = UserLevelDataConverter.GetMailchimpHash(userLevelId);
        foreach (var value in UserLevelDataConverter.MailChimpHash) {
            json += "\"" + value + "\":";
            json += (value == userLevelHash) ? "true," : "false,";
        }

        int instrumentId = BasicObjects.Instance.SettingsManager.GetUserInstrumentId();

        // Instruments without a hash yield "" and are dropped, so the joined group has no empty
        // entries and no trailing comma before json2.
        json += String.Join(",", 
            InstrumentDataConverter.GetAllInstrumentIds().Select(id => GetInstrumentEntry(id)).Where(str => !String.IsNullOrWhiteSpace(str)));
        
        json += json2;

        // A PUT to a member address adds the member or updates an existing one.
        string url = "https://us10.api.mailchimp.com/3.0/lists/7beb58ac62/members/";
        // The member id in the URL is the MD5 of the lowercased e-mail, so the hash does not
        // depend on the stored casing.
        using (MD5 md5Hash = MD5.Create()) {
            string hash = GetMd5Hash(md5Hash, email.ToLowerInvariant());

            url += hash;
        }

        // The using block disposes the request once the coroutine finishes or is stopped.
        using (var www = UnityWebRequest.Put(url, @json)) {
           string username = "apiuser";
           string passwd = "YOUR_MAILCHIMP_API_KEY";
           // HTTP Basic authentication: ASCII bytes of "user:key", Base64-encoded.
           string encoded = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username+":"+passwd));
           www.SetRequestHeader("Authorization", "Basic "+encoded);

            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MailchimpRequestSent,
                new Dictionary<string, string> { { "email", email },
                        { "instrumentId", instrumentId.ToString(CultureInfo.InvariantCulture) },
                        { "userLevelId", userLevelIdStr },
                        { "language", VOCABULARY.GetCurrentWebLangCode() },
                        { "version", MixPanelManagerBehaviour.ApplicationVersion } });

            // True only while the response is awaited.
            MailchimpRequestInProgress = true;

            yield return www.SendWebRequest();

            MailchimpRequestInProgress = false;

            // On network or HTTP error the pending flag is set to 1 and saved so the update can be
            // resent later.
            if (www == null || www.isNetworkError || www.isHttpError) {
                Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MailchimpRequestError,
                                new Dictionary<string, string> { { "email", email },
                                    { "instrumentId", instrumentId.ToString(CultureInfo.InvariantCulture) },
                                    { "userLevelId", userLevelIdStr },
                                    { "language", VOCABULARY.GetCurrentWebLangCode() },
                                    { "version", MixPanelManagerBehaviour.ApplicationVersion },
                                    { "error", www.error } });

                PlayerPrefs.SetInt("InformationUpdatePending", 1);
                PlayerPrefs.Save();
            } else {
                Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MailchimpRequestSuccess,
                                new Dictionary<string, string> { { "email", email },
                                    { "instrumentId", instrumentId.ToString(CultureInfo.InvariantCulture) },
                                    { "userLevelId", userLevelIdStr },
                                    { "language", VOCABULARY.GetCurrentWebLangCode() },
                                    { "version", MixPanelManagerBehaviour.ApplicationVersion } });

                // Success clears the pending flag only when this call was the resend; otherwise
                // the flag is left as it was.
                if (updateAfterOfflineChange) {
                    PlayerPrefs.SetInt("InformationUpdatePending", 0);
                    PlayerPrefs.Save();
                }
            }
       }
    }

    /// <summary>
    /// Returns "id":true for the user's current instrument, "id":false for others, or "" when the
    /// instrument has no Mailchimp hash.
    /// </summary>
    string GetInstrumentEntry(int instrumentId) {
        if (InstrumentDataConverter.HasMailchimpHash(instrumentId)) {
            var mailChimpHash = InstrumentDataConverter.GetMailchimpHash(instrumentId);
            return "\"" + mailChimpHash + "\":" + (instrumentId == BasicObjects.Instance.SettingsManager.GetUserInstrumentId() ? "true" : "false");
        } else {
            return "";
        }
    }

    string GetMd5Hash(MD5 md5Hash, string input)
    {
        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            // Example: byte 10 becomes "0a"; MD5's 16 bytes give 32 lowercase hex characters.
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

}
