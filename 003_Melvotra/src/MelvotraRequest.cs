using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using Melvotra.Framework;

/// <summary>
/// Each instance starts its coroutine on the owner as soon as it is built, so construction sends
/// the request.
/// </summary>
public class MelvotraRequest
{
	/// <summary>
	/// Values used for the number of requests we'll try to make (in cases of timeout)
	/// </summary>
	private const int DefaultTimeout = 45;
	/// <summary>
	/// With auto restart, the total time limit is the per-attempt timeout times this count, e.g. 45
	/// s times 5 gives 225 s.
	/// </summary>
	private static int MaxNumberOfRequestRestarts = 5;

	/// <summary>
	/// The web server used for general requests
	/// </summary>
	private const string WebServerURL = "https://ws.sheetmusic.example/desktop/index.php";

	/// <summary>
	/// State of the initial token refresh
	/// If set to 1 it means the token has been refreshed, any request should start by checking this value
	/// </summary>
	public static int TokenUpdateState = -1;

	// TokenUpdateState values: an error leaves it as before any refresh, so the next request retries.
	public const int STATE_ERROR_UPDATING_TOKEN = -1, STATE_TOKEN_UPDATED = 1;

	/// <summary>
	/// The www request object
	/// </summary>
	private UnityWebRequest wwwr;

	/// <summary>
	/// The post data when it's an actual POST, otherwise set to null
	/// </summary>
	private WWWForm form = null;

	/// <summary>
	/// The coroutine used for the POST, can be local or global depending if update is necessary or not
	/// </summary>
	public Coroutine coroutine { get; private set; }

	/// <summary>
	/// This is the URL passed to the request
	/// </summary>
	protected string url = "";

	/// <summary>
	/// This is the actual URL being called, usually the base postURL (but not when a GET call is being made directly)
	/// </summary>
	protected string resURL = "";

	/// <summary>
	/// <para>Time allowed for each individual request</para>
	/// </summary>
	private float timeout = DefaultTimeout;

	/// <summary>
	/// <para>Max number of seconds that the coroutine should call itself
	/// Use negative values to specify that we'll never call the coroutine twice</para>
	/// </summary>
	private float maxCoroutineTime;

	/// <summary>
	/// <para>The start time, used for completion as well as when resuming from a failed attempt
	/// (to account for the previous attempts time)</para>
	/// </summary>
	private float startCoroutineTime;
	private float startRequestTime;

	/// <summary>
	/// The owner is our local monobehaviour, set when the constructor is called
	/// </summary>
	private MonoBehaviour owner;

	/// <summary>
	/// This is where we tell if the request is running so that we don't launch it again
	/// </summary>
	public bool IsRunning { get; private set; }

	/// <summary>
	/// The amount of time for this request, calculated in seconds, independent of the start & end times
	/// (ie: does not include re-tries)
	/// theoretically configured to avoid timeouts or delays due to pauses
	/// </summary>
	public TimeSpan RequestDuration { get; private set; }

	private int requestId;
	public static int REQUEST_ID = 0;
	private string extraDebug;
	public static DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);

	/// <summary>
	/// The result: success, connection error or protocol error
	/// </summary>
	public UnityWebRequest.Result Result
	{
		get
		{
			// A null request counts as a connection error; a timeout and Dispose both leave it
			// null.
			if (wwwr == null) return UnityWebRequest.Result.ConnectionError;

			if (IsRunning) return UnityWebRequest.Result.InProgress;

			return wwwr.result;
		}
	}

	/// <summary>
	/// Easier to query if it's a timeout
	/// </summary>
	public bool IsTimeout
	{
		get
		{
			// True whenever the request is null, which also holds after Dispose and after a blank
			// texture URL.
			return wwwr == null;
		}
	}

	/// <summary>
	/// The response text
	/// </summary>
	public string Response
	{
		get
		{
			if (wwwr == null) return "";

			return wwwr.downloadHandler.text;
		}
	}

	/// <summary>
	/// The texture being downloaded
	/// </summary>
	public Texture2D Texture
	{
		get
		{
			if (wwwr != null)
			{
				return DownloadHandlerTexture.GetContent(wwwr);
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// When set, we'll use this to indicate a custom error rather than the actual
	/// result returned
	/// </summary>
	public string CustomError;
	public string Error
	{
		get
		{
			if (this.wwwr == null)
			{
				if (string.IsNullOrWhiteSpace(CustomError))
				{
					return "Timeout error";
				}
				else
				{
					return CustomError;
				}
			}
			else
			{
				return wwwr.error;
			}
		}
	}


	/// <summary>
	/// This is to call the main request
	/// </summary>
	/// <param name="_owner">The MonoBehaviour owner of this coroutine</param>
	/// <param name="_form">The data for the form, null if not POST</param>
	/// <param name="url">The URL to the file, null/web server if it's a general request</param>
	public MelvotraRequest(MonoBehaviour _owner, WWWForm _form, string url = "", string _extraDebug = "")
		: this(_owner, _form, url, 15, 45, _extraDebug)
	{
	}

	/// <summary>
	/// A zero total time limit with autoRestart false means the first failure ends the request.
	/// </summary>
	public MelvotraRequest(MonoBehaviour _owner, WWWForm _form, string _url, float _timeout, string _extraDebug = "", bool _autoRestart = true)
		: this(_owner, _form, _url, _timeout, _autoRestart ? _timeout * MaxNumberOfRequestRestarts : 0, _extraDebug)
	{
	}

	Dictionary<string, string> parameters = new Dictionary<string, string>();

	/// <param name="_timeout">Time in seconds for each attempt before failing it</param>
	/// <param name="_maxCoroutineTime">Time in seconds to limit the number of reties of the coroutine for different attempts</param>
	/// <param name="_extraDebug">String that identifies the debug information that comes along</param>
	public MelvotraRequest(MonoBehaviour _owner, WWWForm _form, string _url, float _timeout, float _maxCoroutineTime, string _extraDebug = "")
	{
		// Adds the stored token only to POST forms; GET texture requests are sent without it.
		if (PlayerPrefs.GetString("AuthToken", "") != "" && _form != null)
		{
			_form.AddField("token", PlayerPrefs.GetString("AuthToken", ""));
		}
		owner = _owner;
		form = _form;
		url = _url;

		// An empty URL targets the general web server endpoint; anything else goes through
		// MakeFriendlyURL.
		resURL = url == "" ? WebServerURL : DownloadManager.MakeFriendlyURL(url, true);

		timeout = _timeout;
		maxCoroutineTime = _maxCoroutineTime;

		requestId = REQUEST_ID++;
		extraDebug = _extraDebug;

		//Start the local coroutine
		coroutine = owner.StartCoroutine(RunMelvotraRequestCoroutine());
	}

	public MelvotraRequest(MonoBehaviour _owner, WWWForm _form, string _url, string _extraDebug = "", bool _autoRestart = true)
		: this(_owner, _form, _url, DefaultTimeout, _extraDebug, _autoRestart)
	{
	}

	public void Dispose()
	{
		//Stop Coroutine if we're disposing BEFORE it is completed.
		if (owner != null && coroutine != null)
		{
			owner.StopCoroutine(coroutine);
		}

		if (wwwr != null)
		{
			// The download handler is disposed first; owner and form are cleared only when a
			// request object exists.
			wwwr.downloadHandler.Dispose();
			wwwr.Dispose();
			wwwr = null;
			form = null;
			owner = null;
		}
	}

	/// <summary>
	/// Refreshes the stored token with the server
	/// </summary>
	static IEnumerator InitialTokenUpdateCoroutine()
	{
		Debug.Log("Refreshing token");
		WWWForm form = new WWWForm();
		form.AddField("action", "RefreshToken");
		form.AddField("token", PlayerPrefs.GetString("AuthToken", ""));
		UnityWebRequest wwwr = UnityWebRequest.Post(WebServerURL, form);
		// Runs on the downloader singleton, so it is not stopped when the requesting owner is
		// destroyed.
		yield return wwwr.SendWebRequest();
		if (wwwr.result == UnityWebRequest.Result.ConnectionError ||
			wwwr.result == UnityWebRequest.Result.DataProcessingError ||
			wwwr.result == UnityWebRequest.Result.ProtocolError)
		{
			Debug.Log("Initial Refresh error: " + wwwr.error);
			if (wwwr.result != UnityWebRequest.Result.ConnectionError)
			{
				TokenUpdateState = 1;
			}
		}
		else
		{
			Debug.Log("RefreshToken: response received");
			JSONObject json = new JSONObject(wwwr.downloadHandler.text);
			// Reads the reply by position: the first element is a status number, the second an
			// optional new token.
			if (Mathf.RoundToInt(json.list[0].n) <= 0)
			{
				Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.LogOutWrongToken, new Dictionary<string, string>()
				{
					{"Old token", PlayerPrefs.GetString("AuthToken", "")},
					{"Email", PlayerPrefs.GetString("UserEmail", "")},
					{"Answer", wwwr.downloadHandler.text}
				});
				// Waits one frame after tracking and before the forced log out.
				yield return null;
				Debug.Log("MixPanelEvents.LogOutWrongToken");
				BasicObjects.Instance.ScreenManager.Profile.ForceLogOut();
			}
			else if (!string.IsNullOrEmpty(json.list[1].str))
			{
				string newToken = json.list[1].str;
				Debug.Log("New token received");
				PlayerPrefs.SetString("AuthToken", newToken);
				PlayerPrefs.Save();
			}

			// Only a reply that arrives sets the state to 1; on a network error it stays 0 and
			// waiting requests poll until internet is reported unavailable.
			TokenUpdateState = 1;
		}
	}

	protected virtual UnityWebRequest GetUnityWebRequest()
	{
		return UnityWebRequest.Post(resURL, form);
	}

	/// <summary>
	/// this is the coroutine that runs the request, with its retries
	/// </summary>
	/// <returns></returns>
	IEnumerator RunMelvotraRequestCoroutine()
	{
		//Set to running state
		IsRunning = true;

		startCoroutineTime = Time.time;
		startRequestTime = Time.time;

		// The request object is built before the token wait, so a POST form already holds the
		// token read in the constructor, not one refreshed during the wait.
		wwwr = GetUnityWebRequest();
		if (TokenUpdateState == -1)
		{
			// need to check if tokenr update result has started
			if (PlayerPrefs.GetString("AuthToken", "") == "")
			{
				// no token, it's an initial query
				if (PlayerPrefs.GetInt("UserLoggedIn", 0) == 1)
				{
					// Log off if we don't have a token.
					BasicObjects.Instance.ScreenManager.Profile.ForceLogOut();
				}

				// With no stored token there is nothing to refresh, so requests go ahead at once.
				TokenUpdateState = 1;
			}
			else
			{
				TokenUpdateState = 0;
				PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.StartCoroutine(InitialTokenUpdateCoroutine());
			}
		}

		while (TokenUpdateState < 1)
		{
			//wait for token refresh
			yield return null;
			// A lost connection ends the wait through Dispose, which leaves the request null and
			// reports it as a timeout.
			if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
			{
				//End the request
				this.Dispose();
				IsRunning = false;
				this.RequestDuration = TimeSpan.FromSeconds(Time.time - startRequestTime);
				yield break;
			}

		}

		string debugText = requestId.ToString(System.Globalization.CultureInfo.InvariantCulture) + ": " + extraDebug + " url: " + url;

		if (wwwr == null)
		{
			Debug.LogError("MelvotraRequest Error loading " + resURL + ": wwwr NULL\n" + debugText);
		}
		else
		{
			int requestRestartCounter = 0;
			// The handler is disposed together with the request, so each retry's new request
			// carries its own handler.
			wwwr.disposeDownloadHandlerOnDispose = true;
			wwwr.SendWebRequest();
			if (debug.IsVerbose) Debug.Log("MelvotraRequest: Starting request: " + debugText);

			while (true)
			{
				bool doRestart = false;
				bool immediateRestart = false;
				if (wwwr.result == UnityWebRequest.Result.Success)
				{
					break;
				}
				else if (wwwr.result == UnityWebRequest.Result.InProgress)
				{
					// A timed-out attempt is restarted at once, without the frame delay used after
					// errors.
					if (Time.time - startRequestTime > timeout)
					{
						doRestart = true;
						immediateRestart = true;
					}
				}
				else
				{
					doRestart = true;
					immediateRestart = false;
				}


				if (doRestart)
				{
					//--- Handle re-try
					requestRestartCounter++;
					// A negative time limit disables the limit, zero stops on the first failure,
					// and a positive value bounds time since the first attempt.
					if (maxCoroutineTime >= 0 && (maxCoroutineTime == 0 || Time.time - startCoroutineTime > maxCoroutineTime))
					{
						Debug.Log("STOPPING because of maxCoroutineTime limit: " + debugText);
						Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MaxNumberOfRequestRestartsReached, new Dictionary<string, string>()
						{
							{"Email", PlayerPrefs.GetString("UserEmail", "")},
							{"Request Debug", extraDebug},
							{"Request Time Limit", timeout.ToString()},
							{"Number of Restarts", requestRestartCounter.ToString()},
							{"Coroutine Time", (Time.time - startCoroutineTime).ToString()},
							{"Url", resURL},
							{"Error", wwwr.error}
						});
						// Leaving the request null makes IsTimeout true and Error report the
						// custom or timeout message.
						this.wwwr.Dispose();
						this.wwwr = null;
						break;
					}
					else
					{
						this.wwwr.Dispose();
						//Attempt limited number of requests, with an overall limit so that we don't lock for too long
						if (form == null)
						{
							wwwr = UnityWebRequestTexture.GetTexture(resURL);
						}
						else
						{
							wwwr = UnityWebRequest.Post(resURL, this.form);
						}
						if (!immediateRestart)
						{
							// Wait a few frames before retrying after an error
							yield return null;
							yield return null;
							yield return null;
						}
					}
					wwwr.SendWebRequest();
					// The per-attempt timer restarts only after the retry is sent, so the frame
					// delay is not counted against it.
					startRequestTime = Time.time;
				}
				yield return null;
			}

			yield return null;
		}

		//Set to not running and completed
		IsRunning = false;
		// Measures only the last attempt, from its own start time.
		RequestDuration = TimeSpan.FromSeconds(Time.time - startRequestTime);
	}

	/// <summary>
	/// Builds a form from the dictionary; the verbose log prints one "key: value" line per field.
	/// </summary>
	public static WWWForm GetForm(Dictionary<string, string> fields, bool isVerbose = false)
	{
		var form = new WWWForm();
		var text = "";
		foreach (var kvp in fields)
		{
			form.AddField(kvp.Key, kvp.Value);
			if (!string.IsNullOrWhiteSpace(text)) text += "\n";
			text += kvp.Key + ": " + kvp.Value;
		}
		if (isVerbose) Debug.Log(text);
		return form;
	}
}
