/*
 * Runs a launcher that asks a web service for the latest desktop build. It then does one of three
 * things: launches the installed executable, downloads and installs or unpacks a newer build, or
 * covers the window with a launcher-update prompt. Start shrinks the window and starts two
 * coroutines: the version check, and one that reveals the UI once the intro video ends. The check
 * posts a form and reads a three-entry JSON list (version, download URL, launcher-update URL),
 * then hands off to a download coroutine or the launch coroutine. The www and MyCoroutine fields
 * are shared, so CheckForUpdates disposes and stops the old ones before any restart, and every
 * launch or installer path ends by quitting.
 */
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
public class LauncherManagerBehaviour : MonoBehaviour
{
	public PreloaderBehaviour Preloader;

	public UnityEngine.Video.VideoPlayer IntroVideo;

	public Canvas MainCanvas;

	/// <summary>
	/// Sent to the service as testFlight, 1 when true and 0 otherwise.
	/// </summary>
	public static bool TestVersion = false;

	public static string DesktopWebServiceUrl = "https://launcher.example/ims/desktop/index.php";

	/// <summary>
	/// Sent as launcherVersion with every version request.
	/// </summary>
	private int LauncherVersion = 8;

	/// <summary>
	/// PlayerPrefs key holding the installed version on Mac, written after a successful unpack and
	/// read back by NewVersionAvailable.
	/// </summary>
	private string CurrentVersionPP = "CurrentVersionPP";

	/// <summary>
	/// Handle of the running check, kept so CheckForUpdates can stop it before starting another.
	/// </summary>
	private Coroutine MyCoroutine;

	/// <summary>
	/// One request object shared by the check and both download coroutines; each disposes the
	/// previous one before replacing it.
	/// </summary>
	private WWW www;

	public GameObject FullScreenLauncherBlocker;

	/// <summary>
	/// PlayerPrefs keys for the launch path and executable name, written after a Mac unpack and
	/// read back when the service cannot be reached.
	/// </summary>
	private string AppAddressPP = "AppAddressPP";

	private string AppNamePP = "AppNamePP";

	private string MacExeName = "MelvotraMac.app";

	private bool Mac = true;

	/// <summary>
	/// Filled from the third JSON entry and opened by OnLauncherUpdateClick.
	/// </summary>
	private string launcherUpdateURL = "";

	/// <summary>
	/// Resolved against the parent of Application.dataPath when the check builds the launch path.
	/// </summary>
	private string PCRelativeExeAddressAndName = Path.Combine("MelvotraDownload", "MelvotraPC.exe");

	private string PCExeName = "MelvotraPC.exe";

	private string PCInstallerName = "MelvotraInstall.exe";

	private string PCInstallerAddressAndName;

	/// <summary>
	/// Used three ways: as the version sent to the service, as the local version in
	/// NewVersionAvailable, and as the name passed to the launch coroutine on PC.
	/// </summary>
	private string MelvotraPCVersion = "5.1.13.1";

	/// <summary>
	/// Set by the launch coroutine so HideVideoCoroutine leaves the canvas hidden once a launch has
	/// begun.
	/// </summary>
	private bool ReadyToLaunch;

	private void Start()
	{
		Debug.Log("Device model: " + UnityEngine.SystemInfo.deviceModel);
		Debug.Log("Device name: " + UnityEngine.SystemInfo.deviceName);
		Debug.Log("Operating system: " + UnityEngine.SystemInfo.operatingSystemFamily.ToString() + " - " + UnityEngine.SystemInfo.operatingSystem);
		Debug.Log("Screen width: " + Screen.currentResolution.width.ToString());
		Debug.Log("Application.persistentDataPath: " + UnityEngine.Application.persistentDataPath);
		// Set to false before any request is built, so the form, the paths and the version compare
		// take their PC values.
		Mac = false;
		MainCanvas.enabled = false;
		FullScreenLauncherBlocker.SetActive(false);
		Resolution currentResolution = Screen.currentResolution;
		// Gives a square window half the smaller screen side; a 1920x1080 display yields 540x540.
		int windowSize = Mathf.RoundToInt(Mathf.Min(currentResolution.width, currentResolution.height) / 2f);
		Screen.SetResolution(windowSize, windowSize, fullscreen: false);
		MyCoroutine = StartCoroutine(CheckForUpdatesCoroutine());
		StartCoroutine(HideVideoCoroutine());
	}

	private IEnumerator HideVideoCoroutine()
	{
		// Polls once per frame until at least four seconds of play time have passed and the intro
		// video has stopped.
		while (UnityEngine.Time.time < 4f || IntroVideo.isPlaying)
		{
			yield return null;
		}
		if (!ReadyToLaunch)
		{
			MainCanvas.enabled = true;
			IntroVideo.enabled = false;
		}
	}

	private void CheckForUpdates()
	{
		// Stopping and disposing first keeps only one request alive in the shared fields. Called
		// from inside the check coroutine, this also stops the caller, so each such call is that
		// coroutine's last step.
		if (MyCoroutine != null)
		{
			StopCoroutine(MyCoroutine);
		}
		if (www != null)
		{
			www.Dispose();
			www = null;
		}
		MyCoroutine = StartCoroutine(CheckForUpdatesCoroutine());
	}

	private bool CheckExecutablePresence(string fullAddressAndName)
	{
		if (File.Exists(fullAddressAndName))
		{
			return true;
		}
		return false;
	}

	private IEnumerator CheckForUpdatesCoroutine()
	{
		Debug.Log("CheckForUpdatesCoroutine");
		Preloader.SetProgress(0.02f);
		yield return Resources.UnloadUnusedAssets();
		WWWForm form = new WWWForm();
		form.AddField("action", "GetLatestDesktopVersion");
		form.AddField("testFlight", TestVersion ? 1 : 0);
		form.AddField("launcherVersion", LauncherVersion);
		form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
		if (Mac)
		{
			form.AddField("platform", "mac");
		}
		else
		{
			form.AddField("platform", "pc");
			form.AddField("downloadInstaller", 1);
			form.AddField("currentDesktopVersion", MelvotraPCVersion);
		}
		www = new WWW(DesktopWebServiceUrl, form);
		yield return www;
		Preloader.SetProgress(0.05f);
		// On PC the path is built from the install folder. On Mac it is whatever the last
		// successful unpack saved, or empty.
		string appAddress = ((!Mac) ? Path.Combine(Directory.GetParent(UnityEngine.Application.dataPath).ToString(), PCRelativeExeAddressAndName) : PlayerPrefs.GetString(AppAddressPP, ""));
		string appName = (Mac ? PlayerPrefs.GetString(AppNamePP, "") : MelvotraPCVersion);
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("GetLatestDesktopVersion error: " + www.error);
			Debug.LogException(new System.Exception("GetLatestDesktopVersion error: " + www.error));
			if (www.error.ToString().Contains("SSL"))
			{
				Preloader.SetExtraText(VOCABULARY.SSLError.Get());
			}
			else
			{
				Preloader.SetExtraText(VOCABULARY.NoInternetTitle.Get() + ": " + www.error.ToString() + ". " + VOCABULARY.ContactMelvotra.Get());
			}
			// With no saved path there is no fallback, so a new check starts at once. With a saved
			// executable that exists, the old build is launched without the server.
			if (appAddress == "" || appName == "")
			{
				Debug.Log("No old address saved");
				CheckForUpdates();
			}
			else if (CheckExecutablePresence(appAddress))
			{
				StartCoroutine(StartMelvotra(appAddress, appName));
			}
			else
			{
				CheckForUpdates();
			}
		}
		else
		{
			Debug.Log("GetLatestDesktopVersion: " + www.text);
			// The response is cleaned of escapes and HTML before parsing, and entries are read by
			// position: 0 is the version, 1 the download URL, 2 the launcher-update URL.
			JSONObject json = new JSONObject(FixCharacterEncoding(www.text));
			// A non-empty update URL takes precedence: the blocker covers the launcher, the
			// progress UI is hidden, and nothing is downloaded or launched.
			if (json.list[2].str != "")
			{
				FullScreenLauncherBlocker.SetActive(true);
				launcherUpdateURL = json.list[2].str;
				Preloader.ProgressText.enabled = false;
				Preloader.Cursor.gameObject.SetActive(false);
			}
			else
			{
				// When no newer version exists but the local executable is missing, control falls
				// through and downloads the server's version anyway.
				if (!NewVersionAvailable(json.list[0].str))
				{
					Debug.Log("!NewVersionAvailable");
					// Both are checked because the path may name a file or a directory.
					if (File.Exists(appAddress) || Directory.Exists(appAddress))
					{
						StartCoroutine(StartMelvotra(appAddress, appName));
						yield break;
					}
					Debug.Log("Cannot find local file to start at " + appAddress);
				}
				string url = json.list[1].str;
				Preloader.SetExtraText("This might take a few minutes. Version: " + json.list[0].str);
				DownloadNewVersion(url, json.list[0].str);
			}
		}
	}

	private void DownloadNewVersion(string URL, string version)
	{
		if (Mac)
		{
			StartCoroutine(DownloadMacZipCoroutine(URL, version));
		}
		else
		{
			StartCoroutine(DownloadPCInstalerCoroutine(URL));
		}
	}

	private IEnumerator DownloadMacZipCoroutine(string URL, string version)
	{
		Debug.Log("DownloadMacZipCoroutine: " + URL + ", Version: " + version);
		yield return null;
		if (www != null)
		{
			www.Dispose();
		}
		www = new WWW(URL);
		while (!www.isDone)
		{
			// Maps download progress 0–1 onto 0.05–0.95; halfway (0.5) shows 0.5.
			Preloader.SetProgress(www.progress * 0.9f + 0.05f);
			yield return null;
		}
		string filename = "MelvotraDownload.zip";
		string zipAddressAndName = Path.Combine(UnityEngine.Application.persistentDataPath, filename);
		// Holds the file write until three seconds of play time have passed and the intro video
		// has stopped.
		while (UnityEngine.Time.time < 3f || IntroVideo.isPlaying)
		{
			Debug.Log("Waiting for the video");
			yield return null;
		}
		yield return null;
		yield return null;
		if (File.Exists(zipAddressAndName))
		{
			File.Delete(zipAddressAndName);
		}
		yield return null;
		File.WriteAllBytes(zipAddressAndName, www.bytes);
		Debug.Log("Locally stored zip " + zipAddressAndName);
		yield return null;
		Preloader.SetProgress(0.97f);
		yield return null;
		string executableName = "";
		string executableAddressAndName = "";
		// The unpack folder is the zip path without its extension, inside persistentDataPath.
		string melvotraDownloadFolder = zipAddressAndName.Replace(".zip", "");
		if (Directory.Exists(melvotraDownloadFolder))
		{
			// Empties the previous unpack so old files do not mix with the new build.
			ClearInsideDirectory(melvotraDownloadFolder);
			yield return null;
		}
		// A negative result from decompress_File counts as failure and restarts the whole check.
		if (lzip.decompress_File(zipAddressAndName, melvotraDownloadFolder, new int[1], null, null, "ZIP_PASSWORD_PLACEHOLDER") < 0)
		{
			CheckForUpdates();
			yield break;
		}
		yield return null;
		yield return null;
		executableName = MacExeName;
		executableAddressAndName = Path.Combine(melvotraDownloadFolder, executableName);
		System.Collections.Generic.List<int> permissionResults = new System.Collections.Generic.List<int>();
		// Execute permission is set on the bundle and on every file in Contents/MacOS. Any nonzero
		// result restarts the check before anything is saved.
		permissionResults.Add(lzip.setFilePermissions(executableAddressAndName, "rwx", "rwx", "rwx"));
		string[] files = Directory.GetFiles(Path.Combine(Path.Combine(executableAddressAndName, "Contents"), "MacOS"));
		for (int i = 0; i < files.Length; i++)
		{
			permissionResults.Add(lzip.setFilePermissions(files[i], "rwx", "rwx", "rwx"));
		}
		foreach (int result in permissionResults)
		{
			if (result != 0)
			{
				CheckForUpdates();
				yield break;
			}
		}
		if (File.Exists(zipAddressAndName))
		{
			File.Delete(zipAddressAndName);
		}
		yield return null;
		// Prefs are written only after a full unpack and permission pass, so a failed attempt
		// leaves the previous launch path in place.
		PlayerPrefs.SetString(CurrentVersionPP, version);
		PlayerPrefs.SetString(AppAddressPP, executableAddressAndName);
		PlayerPrefs.SetString(AppNamePP, executableName);
		PlayerPrefs.Save();
		StartCoroutine(StartMelvotra(PlayerPrefs.GetString(AppAddressPP), PlayerPrefs.GetString(AppNamePP)));
	}

	private IEnumerator DownloadPCInstalerCoroutine(string URL)
	{
		Debug.Log("DownloadPCInstalerCoroutine: " + URL);
		yield return null;
		if (www != null)
		{
			www.Dispose();
		}
		www = new WWW(URL);
		while (!www.isDone)
		{
			Preloader.SetProgress(www.progress * 0.9f + 0.05f);
			yield return null;
		}
		while (UnityEngine.Time.time < 3f || IntroVideo.isPlaying)
		{
			Debug.Log("Waiting for the video");
			yield return null;
		}
		yield return null;
		yield return null;
		// An error or an empty body restarts the check instead of writing a zero-length installer.
		if (!string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0)
		{
			Debug.Log("DownloadPCInstalerCoroutine error: " + www.error);
			CheckForUpdates();
			yield break;
		}
		// The first attempt writes to the system temp folder and starts the installer through the
		// shell with the "runas" verb, which requests elevation on Windows.
		string temporaryCachePath = System.IO.Path.GetTempPath();
		string installerAddressAndName = System.IO.Path.Combine(temporaryCachePath, PCInstallerName);
		Debug.Log("Trying to extract and run from " + installerAddressAndName);
		bool workedWithTemp = true;
		if (System.IO.File.Exists(installerAddressAndName))
		{
			System.IO.File.Delete(installerAddressAndName);
			yield return null;
		}
		System.IO.File.WriteAllBytes(installerAddressAndName, www.bytes);
		Debug.Log("Extracted installer: " + installerAddressAndName);
		yield return null;
		Preloader.SetProgress(0.97f);
		yield return null;
		try
		{
			PCInstallerAddressAndName = installerAddressAndName;			
			new Process
			{
				StartInfo = 
				{
					FileName = PCInstallerAddressAndName,
					UseShellExecute = true,
					Verb = "runas"
				}
			}.Start();
		}
		catch (System.Exception exception)
		{
			Debug.Log("Cannot run installer from Local/Temp folder: " + exception.Message);
			workedWithTemp = false;
		}
		// Runs only when starting from temp threw. It writes the same bytes into a Documents
		// subfolder, creating the folder if absent, and tries once more; a second failure is only
		// logged.
		if (!workedWithTemp)
		{
			Debug.Log("Trying with Documents");
			Preloader.SetProgress(0.98f);
			yield return null;
			string directory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "MelvotraInstall");
			installerAddressAndName = System.IO.Path.Combine(directory, PCInstallerName);
			if (!System.IO.Directory.Exists(directory))
			{
				Debug.Log("Creating directory: " + directory);
				System.IO.Directory.CreateDirectory(directory);
				yield return null;
			}
			if (System.IO.File.Exists(installerAddressAndName))
			{
				System.IO.File.Delete(installerAddressAndName);
				yield return null;
			}
			System.IO.File.WriteAllBytes(installerAddressAndName, www.bytes);
			Debug.Log("Extracted installer: " + installerAddressAndName);
			yield return null;
			Preloader.SetProgress(0.99f);
			yield return null;
			try
			{
				PCInstallerAddressAndName = installerAddressAndName;				
				new Process
				{
					StartInfo = 
					{
						FileName = PCInstallerAddressAndName,
						UseShellExecute = true,
						Verb = "runas"
					}
				}.Start();
			}
			catch (System.Exception exception2)
			{
				Debug.Log("Cannot run installer from Documents folder: " + exception2.Message); 
			}
		}
		// Reached whether or not either start succeeded, so the launcher quits after every
		// installer attempt.
		Debug.Break();
		UnityEngine.Application.Quit();
	}

	/// <summary>
	/// Recursively empties a folder but keeps files whose path or name starts with output_log and
	/// skips subfolders ending in Unity. Every other subfolder is emptied first, then deleted.
	/// </summary>
	private void ClearInsideDirectory(string address)
	{
		string[] files = Directory.GetFiles(address);
		for (int i = 0; i < files.Length; i++)
		{
			if (!files[i].StartsWith("output_log") && !Path.GetFileName(files[i]).StartsWith("output_log"))
			{
				File.Delete(files[i]);
			}
		}
		string[] directories = Directory.GetDirectories(address);
		for (int j = 0; j < directories.Length; j++)
		{
			if (!directories[j].EndsWith("Unity"))
			{
				ClearInsideDirectory(directories[j]);
				Directory.Delete(directories[j]);
			}
		}
	}

	private bool NewVersionAvailable(string versionCode)
	{
		// An empty local version means nothing is recorded as installed, so any server version
		// counts as new.
		string localVersion = ((!Mac) ? MelvotraPCVersion : PlayerPrefs.GetString(CurrentVersionPP, ""));
		if (localVersion == "")
		{
			return true;
		}
		string[] serverVersionParts = versionCode.Split('.');
		if (serverVersionParts.Length == 4)
		{
			int localVersionInt = 0;
			if (localVersion.Split('.').Length == 4)
			{
				localVersionInt = int.Parse(localVersion.Split('.')[0]) * 100 * 100 * 100 + int.Parse(localVersion.Split('.')[1]) * 100 * 100 + int.Parse(localVersion.Split('.')[2]) * 100 + int.Parse(localVersion.Split('.')[3]);
			}
			int serverVersionInt = int.Parse(serverVersionParts[0]) * 100 * 100 * 100 + int.Parse(serverVersionParts[1]) * 100 * 100 + int.Parse(serverVersionParts[2]) * 100 + int.Parse(serverVersionParts[3]);
			Debug.Log("localVersionInt = " + localVersionInt.ToString() + ", serverVersionInt = " + serverVersionInt.ToString());
			if (serverVersionInt > localVersionInt)
			{
				return true;
			}
			return false;
		}
		// A server version without four parts is logged and treated as newer, which leads to a
		// download.
		Debug.LogException(new System.Exception("GetLatestDesktopVersion wrong version code: " + versionCode));
		return true;
	}

	private IEnumerator StartMelvotra(string address, string filename)
	{
		Debug.Log("StartMelvotra: " + address + ", " + filename);
		Preloader.SetProgress(0.99f);
		// Set before the first yield so HideVideoCoroutine, if it is still waiting, will not show
		// the canvas.
		ReadyToLaunch = true;
		yield return null;
		Process process = new Process();
		process.StartInfo.FileName = address;
		process.StartInfo.UseShellExecute = true;
		while (UnityEngine.Time.time < 3f || IntroVideo.isPlaying)
		{
			Debug.Log("Waiting for the video");
			yield return null;
		}		
		// Only the address is started; the filename argument is only logged.
		process.Start();
		Debug.Break();
		UnityEngine.Application.Quit();
	}

	/// <summary>
	/// Opens the launcher-update URL taken from the server response, then quits.
	/// </summary>
	public void OnLauncherUpdateClick()
	{
		UnityEngine.Application.OpenURL(launcherUpdateURL);
		UnityEngine.Application.Quit();
		Debug.Break();
	}

	private string FixCharacterEncoding(string input)
	{
		if (input == null)
		{
			return "";
		}
		return new Regex("\\\\[uU]([0-9A-Fa-f]{4})").Replace(input, (Match match) => ((char)int.Parse(match.Value.Substring(2), NumberStyles.HexNumber)).ToString()).Replace("&#8211;", "-").Replace("&rsquo;", "'")
			.Replace("&lsquo;", "'")
			.Replace("&laquo;", "\"")
			.Replace("&raquo;", "\"")
			.Replace("&nbsp;", " ")
			.Replace("<p>", "")
			.Replace("\\/", "/")
			.Replace("<br />", "\n")
			.Replace("<br/>", "\n")
			.Replace("<br>", "\n")
			.Replace("</p>", "\n")
			.Replace("\\n", "");
	}
}
