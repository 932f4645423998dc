/*
 * Sends analytics events and user-profile updates to Mixpanel's HTTP API from a persistent
 * singleton. Each sender builds a JSON string by hand, embedding ProjectToken and the DistinctId
 * stored in PlayerPrefs, then passes it to MixPanelRequestCoroutine, which Base64-encodes it into
 * a form field, posts it to the track or engage endpoint and reports success through an optional
 * callback. CustomAwake picks the token, makes sure a DistinctId exists, reports the previous
 * session length and app-open data, and starts a coroutine that keeps saving the current session
 * length. Every sender returns without sending when NetworkManagerBehaviour reports no internet,
 * so offline events are dropped, not queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Melvotra.Framework;

///  A singleton class which manages everything mixpanel events.
public class MixPanelManagerBehaviour : PersistentSingletonPrefab<MixPanelManagerBehaviour>
{	
	/// <summary>
	/// One of these is copied into ProjectToken by CustomAwake, chosen by MixpanelTokenType.
	/// </summary>
	public const string IOSToken		= "YOUR_MIXPANEL_IOS_TOKEN";
	public const string AndroidToken	= "YOUR_MIXPANEL_ANDROID_TOKEN";
	public const string PCToken			= "YOUR_MIXPANEL_PC_TOKEN";
	public const string MacToken		= "YOUR_MIXPANEL_MAC_TOKEN";

	/// <summary>
	/// CustomAwake treats any value other than PC as a live token and pauses the editor if it is
	/// used there.
	/// </summary>
	public static MIXPANEL_TOKEN MixpanelTokenType = MIXPANEL_TOKEN.PC;
    
    public static string ApplicationVersion = "5.1.13.1";

	/// <summary>
	/// Embedded in every payload; CustomAwake overwrites this serialized value for each enum case
	/// its switch lists.
	/// </summary>
	public string ProjectToken = "YOUR_MIXPANEL_DEFAULT_TOKEN";
	/// <summary>
	/// IsVerbose adds the verbose form field and switches MixPanelRequestCoroutine to parsing a
	/// JSON response instead of a plain status.
	/// </summary>
	public DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);

	private bool WaitingForPushNotificationsToken;
	private string hexToken = "";

	/// <summary>
	/// Receives true when the request succeeded and the response reported success, false otherwise.
	/// </summary>
	public delegate void RequestSuccessDelegate(bool success);

	/// <summary>
	/// Order matters here: the token and DistinctId must be settled before the first profile
	/// update, because every payload embeds them.
	/// </summary>
	protected override void CustomAwake()
	{
		base.CustomAwake();

		if(!MyPlatform.EDITOR)
			Debug.Log("ApplicationVersion = " + ApplicationVersion);
		// Debug.Break pauses play mode so a live token is noticed before events are sent.
		if(MixpanelTokenType != MIXPANEL_TOKEN.PC && MyPlatform.EDITOR)
		{
			Debug.LogError("YOU ARE USING LIVE TOKEN IN EDITOR !!!");
			Debug.LogError("DO NOT MESS UP THE DATA !!!");
			Debug.Break();
		}		

		// Enum values with no case here keep whatever ProjectToken already holds.
		switch (MixpanelTokenType)
		{
			case MIXPANEL_TOKEN.IOS:
				ProjectToken = IOSToken;
				break;
			case MIXPANEL_TOKEN.Android:
				ProjectToken = AndroidToken;
				break;
			case MIXPANEL_TOKEN.Mac:
				ProjectToken = MacToken;
				break;
			case MIXPANEL_TOKEN.PC:
				ProjectToken = PCToken;
				break;
		}

		// Transfer the instrument id to its new place in storage
		if(PlayerPrefs.GetString("UserInstrumentId", "") != "")
		{
			// Copies both old keys into their new names; the cached settings are cleared only when
			// the manager already exists.
			PlayerPrefs.SetString("InstrumentId", PlayerPrefs.GetString("UserInstrumentId"));
			PlayerPrefs.SetString("ShopSubInstrumentId", PlayerPrefs.GetString("UserSubInstrumentId"));
			if(BasicObjects.Instance.SettingsManager != null)
				BasicObjects.Instance.SettingsManager.ClearCachedData();
		}
		
		// GetString returns its "" default when the key was never written, so a first launch
		// generates a fresh GUID here.
		if(PlayerPrefs.GetString("DistinctId") == "")
		{
			ResetDistinctId();
		}

		UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
					  {
						  {
							  "Language", VOCABULARY.GetCurrentWebLangCode()
						  }
					  });

		UpdateProfile(MixPanelEvents.ActionSetOnce, new Dictionary<string, string>
					  {
						  {
							  "First App Open", GetCurrentTime()
						  }
					  });

		// Read before TrackSessionTimeCoroutine starts, because that coroutine overwrites
		// SessionTime. A stored 0, including a session that rounded below half a second, sends
		// nothing.
		if(PlayerPrefs.GetInt("SessionTime", 0) != 0)
		{
			var prevSessionTimeInSeconds = (float)PlayerPrefs.GetInt("SessionTime", 0);
			// Rounds to two decimals: 150 seconds gives 150 * 100 / 60 = 250, rounded 250, divided
			// by 100 = 2.5 minutes.
			var prevSessionTimeInMinutes = Mathf.Round(prevSessionTimeInSeconds * 100/60) / 100;

			TrackEvent(MixPanelEvents.LastSessionTime, new Dictionary<string, string>
					  {
						  {
							  "Time in seconds", prevSessionTimeInSeconds.ToString(CultureInfo.InvariantCulture)
						  },
						  {
							  "Time in minutes", prevSessionTimeInMinutes.ToString(CultureInfo.InvariantCulture)
						  }
					  });
		}

		// The coroutine's first iteration runs synchronously inside StartCoroutine, so from here
		// on SessionTime holds this session's time.
		StartCoroutine(TrackSessionTimeCoroutine());

		UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
					  {
						  {
							  "Last App Open", GetCurrentTime()
						  }
					  });
		
		UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
					  {
						  {
							  "Application Version", ApplicationVersion
						  }
					  });

		// Sent with ActionAdd and the value "1", so each launch increments the counter by one.
		UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
					  {
						  {
							  "Number of App Open", "1"
						  }
					  });

		// Each platform gets its own property set; memory sizes from SystemInfo are in megabytes,
		// so 8192 becomes "8 GB".
		if(MyPlatform.EDITOR)
		{
			TrackEvent(MixPanelEvents.AppOpen, new Dictionary<string, string>
				{
					{"Device type", "Unity Editor"},
					{"Application version", ApplicationVersion},
				});
		}
		else if(MyPlatform.IOS)
		{
			TrackEvent(MixPanelEvents.AppOpen, new Dictionary<string, string>
				{
					{"Device type", "iOS"},
					{"System Memory", (SystemInfo.systemMemorySize / 1024f).ToString(CultureInfo.InvariantCulture) + " GB"},
					{MixPanelEvents.NotificationsPermissionStatus, NotificationManagerBehaviour.GetPermissionStatus()},
					{"Application version", ApplicationVersion},
				});

		}
		else if(MyPlatform.ANDROID)
		{
			TrackEvent(MixPanelEvents.AppOpen, new Dictionary<string, string>
				{
					{"Device type", "Android"},
					{"System Memory", (SystemInfo.systemMemorySize / 1024f).ToString(CultureInfo.InvariantCulture) + " GB"},
					{"Device model", SystemInfo.deviceModel},
					{"Operating System", SystemInfo.operatingSystem},
					{MixPanelEvents.NotificationsPermissionStatus, NotificationManagerBehaviour.GetPermissionStatus()},
					{"Application version", ApplicationVersion},
				});			
		}
		else if(MyPlatform.PC || MyPlatform.MAC)
		{
			TrackEvent(MixPanelEvents.AppOpen, new Dictionary<string, string>
				{
					{"Device type", "Standalone"},
					{"Device model", SystemInfo.deviceModel},
					{"System Memory", (SystemInfo.systemMemorySize / 1024f).ToString(CultureInfo.InvariantCulture) + " GB"},
					{"System graphics memory", (SystemInfo.graphicsMemorySize / 1024f).ToString(CultureInfo.InvariantCulture) + " GB"},
					{"Operating system", SystemInfo.operatingSystemFamily.ToString(CultureInfo.InvariantCulture) + " - " + SystemInfo.operatingSystem},
					{"Screen width", Screen.currentResolution.width.ToString(CultureInfo.InvariantCulture)},
					{"Screen height", Screen.currentResolution.height.ToString(CultureInfo.InvariantCulture)},
					{"Application version", ApplicationVersion},
				});
		}
	}

	// We track email here since we need to check the one that got saved on disk
	public void Start()
	{
		if(PlayerPrefs.GetString("UserEmail", "") != "")
		{
			UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
				{
					{
						"Language", VOCABULARY.GetCurrentWebLangCode()
					},
					{
						"$email", PlayerPrefs.GetString("UserEmail", "")
					}
				});
		}
	}

	/// <summary>
	/// Runs for the lifetime of this object, so after the app quits the stored value is the last
	/// session length, short by at most one interval.
	/// </summary>
	private IEnumerator TrackSessionTimeCoroutine()
	{
		// One second on devices flagged as new, five seconds otherwise.
		var trackingAccuracy = SETTINGS.IOS_DEVICE_NEW ? 1f : 5f;//reducing cpu consumption for old devices
		while(true)
		{
			// Time.time is seconds since startup; Save flushes it to disk so it survives the app
			// being killed.
			PlayerPrefs.SetInt("SessionTime", Mathf.RoundToInt(Time.time));
			PlayerPrefs.Save();
			yield return new WaitForSeconds(trackingAccuracy);
		}
	}

	/// Handles initial registration for push notifications
	public void RegisterForPushNotifications()
    {
        // The coroutine only waits two frames and then ends.
        StartCoroutine(RegisterForPushNotificationsCoroutine());
    }

	/// This is called when we login and need to update the device token to the current account
	public Coroutine UpdatePushNotificationTokenToCurrentAccount()
	{
		// Returns the Coroutine so a caller can yield on it; the coroutine logs and finishes in
		// the same frame.
		return StartCoroutine(UpdatePushNotificationTokenToCurrentAccountCoroutine()); 
	}

	public IEnumerator UpdatePushNotificationTokenToCurrentAccountCoroutine()
	{
		Debug.Log("MixPanelManagerBehaviour: trying to UpdatePushNotificationTokenToCurrentAccount");
		yield break;
	}


	private IEnumerator RegisterForPushNotificationsCoroutine()
    {      
        yield return null;
		yield return null;


    }

	/// <summary>
	/// Unity calls this on focus changes; only gaining focus sends an event, with no extra
	/// properties.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if(focus)
		{
			TrackEvent(MixPanelEvents.OnApplicationFocus, null);
		}
	}

	/// <summary>
	/// Static so it can run before or without the instance; Save writes the new id at once, and
	/// later payloads read it back from PlayerPrefs.
	/// </summary>
	public static void ResetDistinctId()
	{
		string guid = Guid.NewGuid().ToString();

		PlayerPrefs.SetString("DistinctId", guid);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Sends a profile union on the engage endpoint and forwards fn to report the outcome.
	/// </summary>
	public void UpdateProfileWithUnion(string key, List<string> values, RequestSuccessDelegate fn = null)
	{
		if(!NetworkManagerBehaviour.Instance.IsInternetAvailable)
			return;

		// The key is inserted as passed, while each value is escaped and quoted by
		// JsonConvert.ToString.
		string newJson = "{\"$token\": \"" + ProjectToken + "\", \"$distinct_id\": \"" + PlayerPrefs.GetString("DistinctId") + "\", \"$union\": {\"" + key + "\": [";

		bool isFirstValue = true;
		// Values "a" and "b" for key Tags produce "$union": {"Tags": ["a", "b"]}; an empty list
		// produces an empty array.
		foreach(var value in values)
		{
			if(!isFirstValue)
				newJson += ", ";
			else
				isFirstValue = false;

			newJson += Newtonsoft.Json.JsonConvert.ToString(value);
		}

		newJson += "]}}";

		StartCoroutine(MixPanelRequestCoroutine(newJson, MIX_PANEL_REQUEST_TYPE.Engage, fn));
	}

	/// <summary>
	/// Sends one profile operation whose name is actionName prefixed with "$", holding all
	/// parameters as string values, with no callback.
	/// </summary>
	public void UpdateProfile(string actionName, Dictionary<string, string> parameters)
	{
		if(!NetworkManagerBehaviour.Instance.IsInternetAvailable)
			return;

		// An empty dictionary is logged and nothing is sent; parameters must not be null, since
		// Count is read directly.
		if(parameters.Count < 1)
		{
			Debug.Log("MixPanelManagerBehaviour: ADD PARAMETERS");
			return;
		}

		// Keys go into the JSON exactly as passed, so they must not contain quotes or backslashes;
		// values are escaped.
		string newJson = "{\"$token\": \"" + ProjectToken + "\", \"$distinct_id\": \"" +
							  PlayerPrefs.GetString("DistinctId") + "\", \"$" + actionName + "\": {";

		bool isFirstParameter = true;
		foreach(KeyValuePair<string, string> parameter in parameters)
		{
			if(!isFirstParameter)
				newJson += ", ";
			else
				isFirstParameter = false;

			// A pair ("Level", "3") becomes "Level": "3"; the comma is written before every pair
			// except the first.
			newJson += "\"" + parameter.Key + "\": " + Newtonsoft.Json.JsonConvert.ToString(parameter.Value);
		}

		newJson += "}}";


		StartCoroutine(MixPanelRequestCoroutine(newJson, MIX_PANEL_REQUEST_TYPE.Engage));
	}

	/// <summary>
	/// Appends one transaction with the current time to the profile; amountInUsd is inserted
	/// unquoted, so it must be a JSON number such as "4.99".
	/// </summary>
	public void TrackRevenue(string amountInUsd)
	{
		if(!NetworkManagerBehaviour.Instance.IsInternetAvailable)
			return;

		string newJson = "{ \"$append\": {\"$transactions\": {\"$time\": \"" + GetCurrentTime() + "\", \"$amount\": " + amountInUsd + "}}, \"$token\": \"" +
							  ProjectToken +
							  "\", \"$distinct_id\": \"" + PlayerPrefs.GetString("DistinctId") + "\"}";

		// OnRevenueTracked only logs when the request fails.
		StartCoroutine(MixPanelRequestCoroutine(newJson, MIX_PANEL_REQUEST_TYPE.Engage, OnRevenueTracked));
	}

	/// <summary>
	/// Each later log is added only if every earlier one is non-empty, so log1 "" with log2 "x"
	/// sends only Log.
	/// </summary>
	public void DebugLog(string log0, string log1 = "", string log2 = "", string log3 = "", string log4 = "")
	{
		var params_ = new Dictionary<string, string>() 	{	{"Log", log0}};

		if (log1 != ""){
			params_.Add ("Log1", log1);

			if (log2 != ""){
				params_.Add ("Log2", log2);

				if (log3 != ""){
					params_.Add ("Log3", log3);

					if (log4 != "")
						params_.Add ("Log4", log4);
				}
			}
		}

		TrackEvent(MixPanelEvents.DebugLog, params_);
	}

	/// <summary>
	/// Increments the named profile property by one through ActionAdd.
	/// </summary>
	public void AddCounterToUserProperty(string userPropertyName)
	{
		MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
					  {
							{userPropertyName, "1"}
					  });
	}

	public void TrackEvent(string eventName, string parameterName, string paramenterValue)
	{
		TrackEvent(eventName, new Dictionary<string, string>{{parameterName, paramenterValue}});
	}

	/// <summary>
	/// Builds the track payload: with null or empty parameters, properties holds only token and
	/// distinct_id.
	/// </summary>
	public void TrackEvent(string eventName, Dictionary<string, string> parameters = null)
	{
		if(!NetworkManagerBehaviour.Instance.IsInternetAvailable)
			return;

		// The event name and parameter keys go in unescaped, while values are escaped; ("Mode",
		// "Play") adds , "Mode": "Play".
		string json = "{\"event\": \"" + eventName + "\",\"properties\": {\"token\": \"" + ProjectToken +
					  "\", \"distinct_id\": \"" + PlayerPrefs.GetString("DistinctId") + "\"";

		if(parameters != null && parameters.Count > 0)
		{
			foreach(KeyValuePair<string, string> parameter in parameters)
			{
				json += ", \"" + parameter.Key + "\": " + Newtonsoft.Json.JsonConvert.ToString(parameter.Value);
			}
		}

		json += "}}";

		// Uses the default Track request type and no callback.
		StartCoroutine(MixPanelRequestCoroutine(json));
	}

	/// <summary>
	/// Refuses to alias the current DistinctId to itself; otherwise the alias work runs as a
	/// coroutine.
	/// </summary>
	public void CreateAliasAndSignUp(string emailDistincsId)
	{
		if(PlayerPrefs.GetString("DistinctId") == emailDistincsId)
		{
			Debug.LogError("Do not create alias for the same distinct ID !!!");
			return;
		}
		StartCoroutine(CreateAliasAndSignUpCoroutine(emailDistincsId));
	}
	
	private IEnumerator CreateAliasAndSignUpCoroutine(string emailDistincsId)
	{
		if(!NetworkManagerBehaviour.Instance.IsInternetAvailable)
			yield break;
		Debug.Log("MixPanelManagerBehaviour: CreateAlias");

		// Built from the old DistinctId before it is replaced below, so the alias links the
		// previous id to the new one.
		string json = "{\"event\": \"$create_alias\", \"properties\": {\"distinct_id\": \"" +
					  PlayerPrefs.GetString("DistinctId") + "\", \"alias\": \"" +
					  emailDistincsId + "\", \"token\": \"" + ProjectToken + "\"}}";

		// From here every payload, including the sign-up event and profile updates below, uses the
		// new id.
		PlayerPrefs.SetString("DistinctId", emailDistincsId);
		PlayerPrefs.Save();

		// Waiting for the alias request means the sign-up event is only sent after it has
		// finished.
		yield return StartCoroutine(MixPanelRequestCoroutine(json));

		//SignUp event
		string newJson = "{\"event\": \"" + MixPanelEvents.SignUp + "\",\"properties\": {\"token\": \"" + ProjectToken +
									  "\", \"distinct_id\": \"" + PlayerPrefs.GetString("DistinctId") + "\"}}";

		yield return StartCoroutine(MixPanelRequestCoroutine(newJson));


		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSetOnce, new Dictionary<string, string>
						  {
							  {
								  "First Login", GetCurrentTime()
							  }
						  });

		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
						  {
							  {
								  "Number of Login", "1"
							  }
						  });

		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
		  {
			 {
				 "Language", VOCABULARY.GetCurrentWebLangCode()
			 }
		});
	}


	public void UpdateUserSettingCoroutine(string newInstrumentIdFrench, string userLevel)
	{
		// $email is filled from DistinctId, which after CreateAliasAndSignUp holds the id passed
		// there; Last Login and $created both get the current time.
		MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
					   {
							{"Last Login", GetCurrentTime()},
							{"$email", PlayerPrefs.GetString("DistinctId")},
							{"$instrument", newInstrumentIdFrench},
							{"$level", userLevel},
							{"$created", GetCurrentTime()}
					   });
	}

	/// <summary>
	/// Sends one prepared JSON payload and reports through fn: false on transport failure or a
	/// failure status, true otherwise.
	/// </summary>
	private IEnumerator MixPanelRequestCoroutine(string json, 
	                                             MIX_PANEL_REQUEST_TYPE requestType = MIX_PANEL_REQUEST_TYPE.Track,
	                                             RequestSuccessDelegate fn = null)
	{
		if(!NetworkManagerBehaviour.Instance.IsInternetAvailable)
			yield break;

		// The payload is sent Base64-encoded in the data form field.
		string base64Json = SETTINGS.UTF8ToBase64String(json);

		WWWForm form = new WWWForm();
		form.AddField("data", base64Json);
		
		// With verbose set, the reply is a JSON object instead of a bare status.
		if(debug.IsVerbose)
			form.AddField("verbose", 1);

		// Track requests go to the track endpoint, Engage requests to the engage endpoint.
		string url = "https://api.mixpanel.com/track/";
		if(requestType == MIX_PANEL_REQUEST_TYPE.Engage)
			url = "https://api.mixpanel.com/engage/";

		MelvotraRequest tr = new MelvotraRequest(this, form, url, 15, "", true);

		yield return tr.coroutine;

		// Transport failures report false and release the request before anything else is read.
		if( tr.Result != UnityEngine.Networking.UnityWebRequest.Result.Success)
		{
            if (fn != null)
                fn(false);
			tr.Dispose();
			yield break;
		}

		if(!debug.IsVerbose)
		{
			// In non-verbose mode a response of exactly "0" is the failure status; any other body
			// counts as success.
			if(tr.Response == "0")
			{
				Debug.Log("MixPanelManagerBehaviour: Error in Mixpanel request: " + json);
				if(fn != null)
					fn(false);
			} else {
				if(fn != null)
					fn(true);
			}

			tr.Dispose();
			yield break;
		}
	
		// Verbose replies are parsed; anything that is not a JSON object counts as failure.
		JSONObject resultJson = new JSONObject(tr.Response);

		if(resultJson.type != JSONObject.Type.OBJECT)
		{
			Debug.Log("MixPanelManagerBehaviour: wrong type json: " + json + " answer: " + tr.Response);
			if(fn != null)
				fn(false);
			tr.Dispose();
			yield break;
		}
		
		// The first field's number must be 1 for success; otherwise the second field's string is
		// logged as the error.
		if(resultJson.list[0].n != 1)
		{
			Debug.Log("MixPanelManagerBehaviour: Wrong status. Error: " + resultJson.list[1].str);
			Debug.Log("MixPanelManagerBehaviour: json: " + json);
			if(fn != null)
				fn(false);
		}else {
			Debug.Log("MixPanelManagerBehaviour: Good request: " + tr.Response);
			if(fn != null)
				fn(true);
		}
		
		tr.Dispose();
	}
	
	public void OnRevenueTracked(bool success)
	{
		if(!success)
			Debug.Log("MixPanelManagerBehaviour: PROBLEMS with revenue tracking");
	}

	public void OnIOSDeviceTokenAdded(bool success)
	{
		if(success)
			Debug.Log("MixPanelManagerBehaviour: SUCCESS: Added device to push notifications");
		else
			Debug.Log("MixPanelManagerBehaviour: FAILURE: Didn't add device to push notifications");
	}

	/// <summary>
	/// Formats local time as year-month-day, a T, then hours, minutes and seconds, zero padded, so
	/// 7 hours 5 minutes gives "07:05", with no time-zone offset.
	/// </summary>
	public static string GetCurrentTime()
	{
		DateTime now = DateTime.Now;
		return now.Year.ToString("0000") + "-" + now.Month.ToString("00") + "-" + now.Day.ToString("00") + 'T' +
			   now.Hour.ToString("00") + ":" + now.Minute.ToString("00") + ":" + now.Second.ToString("00");
	}


	/// <summary>
	/// Runs the purchase logging as a coroutine because it waits for a server request.
	/// </summary>
	public void LogPurchaseToMixPanel(int songId, string productId, string songName, PurchaseSource purchaseSource)
	{
		StartCoroutine(LogPurchaseToMixPanelCoroutine(songId, productId, songName, purchaseSource));
	}

	private IEnumerator LogPurchaseToMixPanelCoroutine(int songId, string productId, string songName, PurchaseSource purchaseSource)
	{
		if(!NetworkManagerBehaviour.Instance.IsInternetAvailable)
			yield break;

		// A null source is replaced with an empty one so AppendParameters can be called below.
		if(purchaseSource == null)
			purchaseSource = new PurchaseSource();

		float price = (float)IAPManager.Instance.GetLocalisedPriceDecimal(productId);
		string currency = IAPManager.Instance.GetCurrency(productId);

		// An empty result is treated as a failed conversion: revenue and lifetime value are
		// skipped, though the events below still send an empty USD price.
		string usdPrice = CurrencyConverter.ConvertToUSD(price.ToString(CultureInfo.InvariantCulture), currency);
		if(usdPrice != "")
		{
			MixPanelManagerBehaviour.Instance.TrackRevenue(usdPrice);

			MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
			{		
				{
					"Lifetime Value", usdPrice
			    },
			});                   
		}
		
		// An id of -1 stops after revenue; LogExtraPrintingPurchaseToMixpanel uses it for printing
		// packs.
		if(songId == -1)//printing pack purchased
			yield break;

		// Asks the server whether the purchased id is a bundle; the answer decides which counters
		// and event are sent.
		WWWForm form = new WWWForm();
		form.AddField("action", "iCheckForBundle");
		form.AddField("id", songId.ToString(CultureInfo.InvariantCulture));
		form.AddField("retina", SETTINGS.THIS_IS_RETINA_SCREEN.ToString(CultureInfo.InvariantCulture));
		
		MelvotraRequest tr = new MelvotraRequest(this, form, "", 15, "iCheckForBundle", true);
		
		yield return tr.coroutine;
		
		// On a request error the purchase event and counters are not sent.
		if(ProductDownloaderBehaviour.WWWRHasError(tr, true, false))
		{
			Debug.Log("MixPanelManagerBehaviour: WWW error: " + tr.Error);
			yield break;
		}
		
		JSONObject resultJson = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
		tr.Dispose();
	
		// The second field of the reply is read as a boolean: true means a bundle, false a single
		// score.
		if(resultJson.list[1].b) //we have bundle
		{
			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
							  {
									{"Last Bundle Purchased", GetCurrentTime()}
							  });

			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
							  {
									{"Number of Bundles Purchased", "1"}
							  });

			// AppendParameters adds the purchase source fields to the listed properties before
			// tracking.
			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.BundlePurchased, purchaseSource.AppendParameters(new Dictionary<string, string>()
			{
				{"email", PlayerPrefs.GetString("UserEmail")},
				{"Bundle ID", songId.ToString(CultureInfo.InvariantCulture)},
				{"Price", price.ToString(CultureInfo.InvariantCulture)},
				{"Currency", currency},
				{"USD price", usdPrice}
			}));
		}
		else // score purchase
		{
			// Score purchases update last, count and first-time profile fields, then track the
			// score event with session time in seconds.
			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
							  {
								  {"Last Score Purchased", GetCurrentTime()}
							  });

			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
							  {
								  {"Number of Score Purchased", "1"}
							  });

			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSetOnce, new Dictionary<string, string>
							  {
								  {"First Score Purchased 2018", GetCurrentTime()}
							  });

			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScorePurchased, purchaseSource.AppendParameters(new Dictionary<string, string>()
			{
				{"email", PlayerPrefs.GetString("UserEmail")},
				{"Score Name", songName},
				{"Song ID", songId.ToString(CultureInfo.InvariantCulture)},
				{ "Price", price.ToString(CultureInfo.InvariantCulture) },
				{ "Currency", currency },
				{ "USD price", usdPrice },
				{ "Time in sec", Mathf.RoundToInt(Time.time).ToString(CultureInfo.InvariantCulture) },
			}));
		}

	}

	/// <summary>
	/// Tracks the raw receipt first, then a trial or paid event and profile counters;
	/// purchaseSource must be non-null here, as it is used directly.
	/// </summary>
	public void LogSubscriptionPurchaseToMixpanel(string productId, string receipt, bool freeTrialUsed, PurchaseSource purchaseSource)
	{
		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SubscriptionReceipt, new Dictionary<string, string>()
		{
			{"Subscription ID", productId},
			{"Receipt", receipt},
		});

		// A used free trial is reported as a trial event, otherwise as a paid purchase.
		var eventName = freeTrialUsed ? MixPanelEvents.SubscriptionFreeTrial : MixPanelEvents.SubscriptionPurchased;	

		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(eventName, purchaseSource.AppendParameters(new Dictionary<string, string>()
		{
			{"email", PlayerPrefs.GetString("UserEmail")},
			{"Subscription ID", productId},
			{ "Price", IAPManager.Instance.GetMelvotraPriceString(productId) },
		}));
							  
		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSetOnce, new Dictionary<string, string>
						  {
							  {"First Subscription Purchased", GetCurrentTime()}
						  });

		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
						  {
							  {
								  "Last Subscription Purchased", GetCurrentTime()
							  }
						  });

		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
						  {
							  {
								  "Number of Subscriptions Purchased", "1"
							  }
						  });
	}

	/// <summary>
	/// Sends two events for a trial turning paid, then records when it happened on the profile.
	/// </summary>
	public void LogSubscriptionConversionToMixpanel(string productId)
	{
		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.LocalStoreSubscriptionFromTrialToPaid);

		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SubscriptionConverted, new Dictionary<string, string>()
		{
			{"email", PlayerPrefs.GetString("UserEmail")},
			{"Subscription ID", productId},
			{ "Price", IAPManager.Instance.GetMelvotraPriceString(productId) },
		});

		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
						  {
							  {
								  "Local Subscription Converted", GetCurrentTime()
							  }
						  });
	}

	/// <summary>
	/// StudioDataHolderBehaviour must hold a CurrentScore, since its id is read for the event.
	/// </summary>
	public void LogExtraPrintingPurchaseToMixpanel(string productId)
	{
		Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.Extra4PrintingsPurchased, new Dictionary<string, string>()
		{
			{"email", PlayerPrefs.GetString("UserEmail")},
			{"Product ID", productId},
			{ "Price", IAPManager.Instance.GetMelvotraPriceString(productId) },
			{ "Score ID", StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture) },
		});

		// The -1 id makes LogPurchaseToMixPanel record only revenue and lifetime value, skipping
		// the bundle check.
		LogPurchaseToMixPanel(-1, IAPManager.Instance.ExtraPrintingsProductId, "", new PurchaseSource());

		UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
						  {
							  {"Number of 4 Print Packs Purchased", "1"}
						  });
	}


	/// <summary>
	/// Updates the profile's notification permission status only on Android and iOS.
	/// </summary>
	public void UpdateProfileNotificationasPermissionStatus()
	{
		if(MyPlatform.ANDROID || MyPlatform.IOS)//fixing "Mac player doesn't have permissions for push notifications" error
		{
			Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
							  {
								  {MixPanelEvents.NotificationsPermissionStatus, NotificationManagerBehaviour.GetPermissionStatus()}
							  });
		}
	}
	
}
