/*
 * Drives one row in a shared-content management list, representing a managed student, teacher or
 * friend. Set fills the row, ResetItem applies either the edit-mode or the regular layout, and
 * OnArrowClick fetches the user's shared recordings, annotation sheets and folders once, then
 * toggles their child lines. SharedDataDownloadProgress tracks the fetch: 0 means not fetched, 0.5
 * means in flight and 1 means loaded. The delete, rename and invite coroutines post forms through
 * MelvotraRequest, rebuild the child lines and call the owning panel's ResetContentLines. Row
 * height comes from GetHeight, which depends on how many child lines currently exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class ManagedUserLineBehaviour : MonoBehaviour
{
	/// <summary>
	/// Owning panel, assigned in Set; used to relayout after fetches and deletes, to delete this
	/// user, and to reach the folders manager and cabinet menu.
	/// </summary>
	public ManageSharedContentPanelBehaviour ManageSharedContentPanel;
	public RectTransform MyRect;
	public Text NameText;
	public Text EmailText;
	/// <summary>
	/// Only one of the active and pending status objects is shown at a time in regular mode; both
	/// are hidden in edit mode.
	/// </summary>
	public GameObject ActiveStatusText;
	public GameObject PendingStatusText;
	public GameObject ResendButton;
	public GameObject NotificationIcon;
	public RawImage Arrow;
	public GameObject Preloader;

	public RectTransform SharedDataContainer;
	public SharedRecordingLineBehaviour SharedRecordingLinePrefab;
	public SharedAnnotationSheetLineBehaviour SharedAnnotationSheetLinePrefab;
	public SharedFolderLineBehaviour SharedFolderLinePrefab;

	/// <summary>
	/// Child line instances currently in SharedDataContainer. A non-empty list means the row is
	/// expanded, and their total count drives GetHeight.
	/// </summary>
	public List<SharedRecordingLineBehaviour> SharedRecordingLines = new List<SharedRecordingLineBehaviour>();
	public List<SharedAnnotationSheetLineBehaviour> SharedAnnotationSheetLines = new List<SharedAnnotationSheetLineBehaviour>();
	public List<SharedFolderLineBehaviour> SharedFolderLines = new List<SharedFolderLineBehaviour>();

	public string Name = "";
	public string Email = "";
	/// <summary>
	/// 1 means the account is active; any other value, including the default -1, is treated as
	/// pending.
	/// </summary>
	public int IsActive = -1;
	public bool HasSharedData = false;
	public string LastShareDateStr = "";
	/// <summary>
	/// Compared by exact equality against 0, 0.5 and 1. This works because only those literal
	/// values are ever assigned.
	/// </summary>
	private float SharedDataDownloadProgress = 0f;

	/// <summary>
	/// True when the server's last share date is newer than the last time this device loaded this
	/// user's shared data; drives the notification icon.
	/// </summary>
	public bool HasRecentUpdates = false;

	public ManagedUserType UserType = ManagedUserType.Student;

	/// <summary>
	/// Data received from the server, separate from the line instances above. These lists are
	/// appended to by the fetch, and InstantiateSharedDataItems builds one line per entry.
	/// </summary>
	public List<SharedRecordingData> SharedRecordings = new List<SharedRecordingData>();
	public List<SharedAnnotationSheetData> SharedAnnotationSheets = new List<SharedAnnotationSheetData>();
	public List<SharedFolderData> SharedFolders = new List<SharedFolderData>();

	/// <summary>
	/// Name label height used when a named teacher's email is hidden, so the name fills the freed
	/// space.
	/// </summary>
	const float NoEmailNameHeight = 90.0f;
	const float NoEmailNameHeightPhone = 65.0f;

	public bool IsInEditMode = false;
	public GameObject DeleteButtonGO;
	public GameObject EditNameGO;
	public InputField EditNameIF;
	public Text EditNameIFPlaceholder;

	private float BaseHeight = 100.0f;       //user info containers + admin menu containers
	private float SharedDataLineHeight = 120.0f;    //shared recording + shared annotation sheet

	/// <summary>
	/// Phone sizes must be in place before GetHeight is first called. Example: three child lines
	/// give 100 + 3 × 120 = 460 on tablet and 108 + 3 × 151 = 561 on phone.
	/// </summary>
	private void Awake()
	{
		if (SETTINGS.PhoneMode)
		{
			BaseHeight = 108.0f;
			SharedDataLineHeight = 151.0f;
		}
	}

	/// <summary>
	/// Resets all per-user state, including download progress and edit mode, so a reused row starts
	/// collapsed and unfetched.
	/// </summary>
	public void Set(string name, string email, int isActive, bool hasSharedData, string lastShareDateStr, ManagedUserType userType,
		ManageSharedContentPanelBehaviour manageSharedContentPanel)
	{
		Name = name;
		Email = email;
		IsActive = isActive;
		HasSharedData = hasSharedData;
		// HasSharedData and Email must be assigned before this call, because CheckRecentUpdates
		// reads both.
		LastShareDateStr = lastShareDateStr;
		HasRecentUpdates = CheckRecentUpdates(LastShareDateStr);
		UserType = userType;
		ManageSharedContentPanel = manageSharedContentPanel;
		SharedDataDownloadProgress = 0.0f;
		IsInEditMode = false;

		NameText.text = Name;
		// A teacher with a name shows no email, and both the label and the rename field are
		// resized to one height (65 on phone, 90 otherwise).
		if (UserType == ManagedUserType.Teacher && !string.IsNullOrEmpty(Name))
		{
			EmailText.text = "";
			NameText.GetComponent<RectTransform>().sizeDelta = new Vector2(NameText.GetComponent<RectTransform>().sizeDelta.x,
				SETTINGS.PhoneMode ? NoEmailNameHeightPhone : NoEmailNameHeight);
			EditNameIF.GetComponent<RectTransform>().sizeDelta = new Vector2(EditNameIF.GetComponent<RectTransform>().sizeDelta.x,
				SETTINGS.PhoneMode ? NoEmailNameHeightPhone : NoEmailNameHeight);
		}
		else
			EmailText.text = Email;

		ActiveStatusText.SetActive(isActive == 1);
		PendingStatusText.SetActive(isActive != 1);
		// Resend is offered only for pending users who are not teachers.
		ResendButton.SetActive(IsActive != 1 && UserType != ManagedUserType.Teacher);
		Preloader.SetActive(false);
		DeleteButtonGO.SetActive(false);
		EditNameGO.SetActive(false);
	}

	/// <summary>
	/// Returns true only when HasSharedData is set and either no load date is stored for this
	/// email, or the stored date is earlier than lastShareDateStr. Example: stored date Jan 1 and
	/// share date Jan 5 gives true. Either date failing to parse gives false.
	/// </summary>
	private bool CheckRecentUpdates(string lastShareDateStr)
	{
		bool res = false;

		if (HasSharedData)
		{
			string playerPrefsKey = "LastShareLoadWith" + Email.ToLower().Replace("@", "_");
			string lastSharedDataDateStr = PlayerPrefs.GetString(playerPrefsKey, "");
			if (lastSharedDataDateStr == "")
				res = true; //ti nikogda ne zagruzhal eti shared data s etim useram
			else
			{
				DateTime lastSharedDataDate;
				DateTime lastShareDate;
				if (DateTime.TryParse(lastSharedDataDateStr, out lastSharedDataDate))
				{
					if (DateTime.TryParse(lastShareDateStr, out lastShareDate))
					{
						if (lastSharedDataDate < lastShareDate)
							res = true;
					}
				}
			}
		}
		return res;
	}


	/// <summary>
	/// Records the time of the current load in UTC under the same key CheckRecentUpdates reads. The
	/// value must stay parseable by DateTime.TryParse, or that comparison always yields false.
	/// </summary>
	private void SaveLoadDate()
	{
		string playerPrefsKey = "LastShareLoadWith" + Email.ToLower().Replace("@", "_");
		PlayerPrefs.SetString(playerPrefsKey, DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Applies the layout for the current mode. Callers set IsInEditMode first through
	/// SwitchToEditMode or SwitchToRegularMode, which only flip the flag.
	/// </summary>
	public void ResetItem()
	{
		if (IsInEditMode)
		{
			Arrow.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f); //left
			Arrow.color = SETTINGS.GreyText;
			// Keeps the grey RGB but sets alpha to 0.35 so the arrow looks disabled.
			Arrow.color = new Color(Arrow.color.r, Arrow.color.g, Arrow.color.b, 0.35f);
			// Edit mode collapses the shared lines, so the height set below is just BaseHeight.
			ClearSharedDataItems();
			NotificationIcon.SetActive(false);
			MyRect.sizeDelta = new Vector2(MyRect.sizeDelta.x, GetHeight());
			ActiveStatusText.SetActive(false);
			PendingStatusText.SetActive(false);
			ResendButton.SetActive(false);
			DeleteButtonGO.SetActive(true);
			// Renaming is offered only to students and friends, matching RenameStudentCoroutine's
			// two actions.
			if (UserType == ManagedUserType.Student ||
				UserType == ManagedUserType.Friend)
			{
				EditNameGO.SetActive(true);
				EditNameIF.text = "";
				EditNameIFPlaceholder.text = Name;
			}
		}
		else
		{
			if (!HasSharedData)
			{
				Arrow.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f); //left
				Arrow.color = SETTINGS.GreyText;
				Arrow.color = new Color(Arrow.color.r, Arrow.color.g, Arrow.color.b, 0.35f);
			}
			else
			{
				Arrow.color = SETTINGS.MelvotraPink;
				// The arrow points down only while child lines exist, meaning the row is expanded.
				if (SharedRecordingLines.Count > 0 || SharedAnnotationSheetLines.Count > 0 || SharedFolderLines.Count > 0)
					Arrow.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, -90.0f); //down
				else
					Arrow.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f); //left
			}

			ActiveStatusText.SetActive(true);
			PendingStatusText.SetActive(true);
			ResendButton.SetActive(IsActive != 1 && UserType != ManagedUserType.Teacher);
			// These two calls override the unconditional true just above, so exactly one status
			// object stays visible.
			ActiveStatusText.SetActive(IsActive == 1);
			PendingStatusText.SetActive(IsActive != 1);

			// When this comparison with the notifications start date returns true, the icon stays
			// hidden regardless of HasRecentUpdates.
			if (ProductDownloaderBehaviour.CompareScoreDates(SETTINGS.NotificationsStartDate, LastShareDateStr))
				NotificationIcon.SetActive(false);
			else
				NotificationIcon.SetActive(HasRecentUpdates);

			MyRect.sizeDelta = new Vector2(MyRect.sizeDelta.x, GetHeight());
			DeleteButtonGO.SetActive(false);
			EditNameGO.SetActive(false);
		}
	}

	public void SetSharedRecordings(List<SharedRecordingData> sharedRecordings)
	{
		SharedRecordings = sharedRecordings;
	}

	public void SetSharedAnnotationSheets(List<SharedAnnotationSheetData> sharedAnnotationSheets)
	{
		SharedAnnotationSheets = sharedAnnotationSheets;
	}

	/// <summary>
	/// Ignored in edit mode. Without shared data it only shows an alert chosen by user type; a
	/// pending teacher gets none. Otherwise it starts the first fetch, ignores clicks while the
	/// fetch is in flight, and after loading toggles between building and clearing the child lines.
	/// </summary>
	public void OnArrowClick()
	{
		if (IsInEditMode)
			return;
		NotificationIcon.SetActive(false);

		if (!HasSharedData)    //pokazyvaet nuzhnoe soobchshenie
		{
			Debug.Log("UserType = " + UserType.ToString());
			if (UserType == ManagedUserType.Student)
			{
				if (IsActive == 1)
					NativeWrapper.ShowAlert(VOCABULARY.NoContentSharedTitle.Get(), VOCABULARY.NoContentSharedStudentText.Get());
				else
					NativeWrapper.ShowAlert(VOCABULARY.NoStudentAccountTitle.Get(), VOCABULARY.NoStudentAccountText.Get());
			}
			else if (UserType == ManagedUserType.Teacher)
			{
				if (IsActive == 1)
					NativeWrapper.ShowAlert(VOCABULARY.NoContentSharedTitle.Get(), VOCABULARY.NoContentSharedTeacherText.Get());
			}
			else if (UserType == ManagedUserType.Friend)
				NativeWrapper.ShowAlert(VOCABULARY.NoContentSharedTitle.Get(), VOCABULARY.NoContentSharedColleagueText.Get());
			return;
		}

		if (SharedDataDownloadProgress == 0.0f)
		{
			StartCoroutine(FetchSharedDataCoroutine());
			return;
		}

		if (SharedDataDownloadProgress == 0.5f)
			return;

		if (SharedDataDownloadProgress == 1.0f)
		{
			// No lines means the row is collapsed, so the click expands it from the
			// already-downloaded data without another request.
			if (SharedRecordingLines.Count == 0 && SharedAnnotationSheetLines.Count == 0 && SharedFolderLines.Count == 0)
				InstantiateSharedDataItems();
			else
				ClearSharedDataItems();

			ManageSharedContentPanel.ResetContentLines();
		}
	}

	/// <summary>
	/// Sets progress to 0.5 first so repeated clicks are ignored until the request finishes. The
	/// action and email field name depend on UserType; any other type leaves the action empty.
	/// </summary>
	IEnumerator FetchSharedDataCoroutine()
	{
		SharedDataDownloadProgress = 0.5f;
		Preloader.SetActive(true);
		WWWForm form = new WWWForm();
		string action = "";
		if (UserType == ManagedUserType.Teacher)
		{
			action = "iGetTeacherSharedData";
			form.AddField("teacherEmail", Email);
		}
		else if (UserType == ManagedUserType.Student)
		{
			action = "iGetStudentSharedData";
			form.AddField("studentEmail", Email);
		}
		else if (UserType == ManagedUserType.Friend)
		{
			action = "iGetFriendSharedData";
			form.AddField("friendEmail", Email);
			Debug.Log("action = " + action);
		}
		form.AddField("action", action);
		form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
		form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
		form.AddField("includeAnnotationSheetsSharedByMe", 1);
		MelvotraRequest tr = new MelvotraRequest(this, form, "", 15.0f, action, true);
		yield return tr.coroutine;

		if (ProductDownloaderBehaviour.WWWRHasError(tr))
		{
			// Resetting progress and clearing HasSharedData means a later click shows the
			// no-content alert instead of retrying.
			SharedDataDownloadProgress = 0.0f;
			HasSharedData = false;
		}
		else
		{
			Debug.Log("iGetTeacher/Student/FriendSharedData: " + tr.Response);
			JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
			// The response is read by position: list[1] holds recordings, list[2] annotation
			// sheets and list[3] folders. Each element's fields are also positional.
			foreach (JSONObject el in json.list[1].list)
			{
				int recId, noSongIds, hasSharedRecording, recordingFlag;
				// A recording is kept only if fields 0, 6, 7 and 8 all parse as integers;
				// otherwise it is silently skipped.
				if (Int32.TryParse(el.list[0].str, out recId) &&
					Int32.TryParse(el.list[6].str, out noSongIds) &&
					Int32.TryParse(el.list[7].str, out hasSharedRecording) &&
					Int32.TryParse(el.list[8].str, out recordingFlag))
					SharedRecordings.Add(new SharedRecordingData(recId, el.list[1].str, el.list[2].str, el.list[3].str, el.list[4].str, el.list[5].str,
						Email, noSongIds, hasSharedRecording, recordingFlag));
			}

			foreach (JSONObject el in json.list[2].list)
			{
				int sheetId, songId, isAccPatternAnnotationSheet, instrumentId;
				// A sheet is kept only if fields 0, 3, 6 and 7 parse and the instrument id passes
				// IsValidInstrumentId. Field 8 is read as a number and rounded.
				if (Int32.TryParse(el.list[0].str, out sheetId) &&
					Int32.TryParse(el.list[3].str, out songId) &&
					Int32.TryParse(el.list[6].str, out instrumentId) &&
					Int32.TryParse(el.list[7].str, out isAccPatternAnnotationSheet) &&
					InstrumentDataConverter.IsValidInstrumentId(instrumentId))
				{
					SharedAnnotationSheets.Add(new SharedAnnotationSheetData(sheetId, el.list[1].str, el.list[2].str, songId, isAccPatternAnnotationSheet, el.list[4].str, el.list[5].str, 
					instrumentId, Mathf.RoundToInt(el.list[8].n)));
				}
			}

            // A folder needs only an integer id in field 0.
            foreach (JSONObject el in json.list[3].list)
            {
                int folderId;
                string folderName = el.list[1].str;
                if (Int32.TryParse(el.list[0].str, out folderId))
                {
                    SharedFolders.Add(new SharedFolderData(folderId, folderName, el.list[2].str, "", "", ""));
                }
            }

            SharedDataDownloadProgress = 1.0f;

			// An empty result clears HasSharedData, so the arrow greys out on the next ResetItem.
			if (SharedRecordings.Count == 0 && SharedAnnotationSheets.Count == 0 && SharedFolders.Count == 0)
				HasSharedData = false;

			// A successful fetch expands the row immediately, marks the data as seen for
			// CheckRecentUpdates, and clears the recent-update flag.
			InstantiateSharedDataItems();
			SaveLoadDate();
			HasRecentUpdates = false;

			MixPanelManagerBehaviour mp = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
			string eventName = MixPanelEvents.SharedDataFetched;
			Dictionary<string, string> eventParams = new Dictionary<string, string>();
			eventParams.Add("Email", PlayerPrefs.GetString("UserEmail", ""));
			eventParams.Add("Account Type", UserType.ToString());
			eventParams.Add("Action", action);
			eventParams.Add("Recordings Count", SharedRecordings.Count.ToString());
			eventParams.Add("Annotations Count", SharedAnnotationSheets.Count.ToString());
			mp.TrackEvent(eventName, eventParams);
		}
		// Runs after both outcomes: the request is disposed, the preloader hidden, and the panel's
		// ResetContentLines called.
		tr.Dispose();
		Preloader.SetActive(false);
		ManageSharedContentPanel.ResetContentLines();
	}

	/// <summary>
	/// Recording lines get Unload before destruction. Every child of the container is then removed,
	/// and the line lists are replaced, so GetHeight falls back to BaseHeight.
	/// </summary>
	public void ClearSharedDataItems()
	{

		foreach (SharedRecordingLineBehaviour recLine in SharedRecordingLines)
		{
			if (recLine != null)
				recLine.Unload();
		}
		

		while (SharedDataContainer.childCount > 0)
		{
			// Must be DestroyImmediate. Destroy is deferred to the end of the frame, so childCount
			// would never drop and this loop would not end.
			DestroyImmediate(SharedDataContainer.GetChild(0).gameObject);
		}

		SharedRecordingLines = new List<SharedRecordingLineBehaviour>();
		SharedAnnotationSheetLines = new List<SharedAnnotationSheetLineBehaviour>();
		SharedFolderLines = new List<SharedFolderLineBehaviour>();

       
    }

    /// <summary>
    /// Rebuilds all lines from scratch, stacked top to bottom in the order recordings, sheets,
    /// folders. Example: three lines each 120 tall are placed at y 0, −120 and −240, and the
    /// container height becomes 360.
    /// </summary>
    private void InstantiateSharedDataItems()
	{
		ClearSharedDataItems();
		float position = 0;

		for (int i = 0; i < SharedRecordings.Count; i++)
		{
			SharedRecordingLineBehaviour recLine = Instantiate<SharedRecordingLineBehaviour>(SharedRecordingLinePrefab);
			recLine.MyRect.SetParent(SharedDataContainer);
			recLine.MyRect.localScale = Vector3.one;
			// Resetting local position after reparenting clears any offset the new parent would
			// introduce before the anchored position is set.
			recLine.MyRect.localPosition = Vector3.zero;
			recLine.MyRect.anchoredPosition = new Vector2(0, -position);
			position = position + recLine.MyRect.sizeDelta.y;
			SharedRecordingLines.Add(recLine);
		}

		for (int i = 0; i < SharedAnnotationSheets.Count; i++)
		{
			SharedAnnotationSheetLineBehaviour androidAnnotationLine = Instantiate<SharedAnnotationSheetLineBehaviour>(SharedAnnotationSheetLinePrefab);
			RectTransform sheetRect = androidAnnotationLine.GetComponent<RectTransform>();
			sheetRect.SetParent(SharedDataContainer);
			sheetRect.localScale = Vector3.one;
			sheetRect.localPosition = Vector3.zero;
			sheetRect.anchoredPosition = new Vector2(0, -position);
			position = position + sheetRect.sizeDelta.y;
			SharedAnnotationSheetLines.Add(androidAnnotationLine);
		}

        for (int i = 0; i < SharedFolders.Count; i++)
        {
            SharedFolderLineBehaviour androidSharedFolderLine = Instantiate<SharedFolderLineBehaviour>(SharedFolderLinePrefab);
            RectTransform folderRect = androidSharedFolderLine.GetComponent<RectTransform>();
            folderRect.SetParent(SharedDataContainer);
            folderRect.localScale = Vector3.one;
            folderRect.localPosition = Vector3.zero;
            folderRect.anchoredPosition = new Vector2(0, -position);
            position = position + folderRect.sizeDelta.y;
            SharedFolderLines.Add(androidSharedFolderLine);
        }

        SharedDataContainer.sizeDelta = new Vector2(SharedDataContainer.sizeDelta.x, position);
	}

	/// <summary>
	/// Uses the fixed SharedDataLineHeight per child line rather than the prefabs' actual sizes,
	/// which InstantiateSharedDataItems uses for the container.
	/// </summary>
	public float GetHeight()
	{
		return BaseHeight + (SharedRecordingLines.Count + SharedAnnotationSheetLines.Count + SharedFolderLines.Count) * SharedDataLineHeight;
	}

	/// <summary>
	/// Sends the delete request only when the id is present in SharedRecordings; unknown ids do
	/// nothing.
	/// </summary>
	public void DeleteSharedRecording(int recId)
	{
		for (int i = 0; i < SharedRecordings.Count; i++)
		{
			if (SharedRecordings[i].RecordingId == recId)
			{
				StartCoroutine(DeleteSharedRecordingCoroutine(recId));
				return;
			}
		}
	}

	IEnumerator DeleteSharedRecordingCoroutine(int recId)
	{
		Preloader.SetActive(true);
		string friendOrTeacherOrStudent = "friend";
		// The sender role comes from the signed-in account, not from this row's UserType, and
		// defaults to "friend" for any other account type.
		if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
			friendOrTeacherOrStudent = "teacher";
		else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
			friendOrTeacherOrStudent = "student";

		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("action", "iDeleteSharedRecording");
		wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
		wwwForm.AddField("recordingId", recId.ToString());
		wwwForm.AddField("sender", friendOrTeacherOrStudent);
		Debug.Log("iDeleteSharedRecording for " + PlayerPrefs.GetString("UserEmail", "") + " with recordingId " +
			recId.ToString() + ", sender: " + friendOrTeacherOrStudent);

		MelvotraRequest tr = new MelvotraRequest(this, wwwForm, "", 15.0f, "iDeleteSharedRecording", true);
		yield return tr.coroutine;

		// On failure, the local lists and lines are left unchanged.
		if (ProductDownloaderBehaviour.WWWRHasError(tr))
		{
			NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
			Preloader.SetActive(false);
			Debug.Log("iDeleteSharedRecording error: " + tr.Error);
		}
		else
		{
			// The local entry is removed only after the server confirms the deletion; the lines
			// are then rebuilt and the panel relaid out.
			int removeIndex = 0;
			for (int i = 0; i < SharedRecordings.Count; i++)
			{
				if (SharedRecordings[i].RecordingId == recId)
				{
					removeIndex = i;
					break;
				}
			}
			SharedRecordings.RemoveAt(removeIndex);
			Preloader.SetActive(false);
			if (SharedRecordings.Count == 0 && SharedAnnotationSheets.Count == 0 && SharedFolders.Count == 0)
				HasSharedData = false;
			InstantiateSharedDataItems();
			ManageSharedContentPanel.ResetContentLines();
		}
		tr.Dispose();
	}

	/// <summary>
	/// songId is not used for the lookup; it is passed through so the coroutine can clean the
	/// matching local studio data.
	/// </summary>
	public void DeleteSharedAnnotationSheet(int sheetId, int songId)
	{
		for (int i = 0; i < SharedAnnotationSheets.Count; i++)
		{
			if (SharedAnnotationSheets[i].SheetId == sheetId)
			{
				StartCoroutine(DeleteSharedAnnotationSheetCoroutine(sheetId, songId));
				return;
			}
		}
	}

	IEnumerator DeleteSharedAnnotationSheetCoroutine(int sheetId, int songId)
	{
		Preloader.SetActive(true);
		string friendOrTeacherOrStudent = "friend";
		if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
		{
			friendOrTeacherOrStudent = "teacher";
		}
		else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
		{
			friendOrTeacherOrStudent = "student";
		}

		WWWForm wwwForm = new WWWForm();
		wwwForm.AddField("action", "iDeleteSharedAnnotationSheet");
		wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
		wwwForm.AddField("sheetId", sheetId.ToString());
		wwwForm.AddField("sender", friendOrTeacherOrStudent);

		MelvotraRequest tr = new MelvotraRequest(this, wwwForm, "", 15.0f, "iDeleteSharedAnnotationSheet", true);
		yield return tr.coroutine;

		if (ProductDownloaderBehaviour.WWWRHasError(tr))
		{
			NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
			Preloader.SetActive(false);
			Debug.Log("iDeleteSharedAnnotationSheet error: " + tr.Error);
		}
		else
		{
			Debug.Log("iDeleteSharedAnnotationSheet: " + tr.Response);

			int removeIndex = 0;
			for (int i = 0; i < SharedAnnotationSheets.Count; i++)
			{
				if (SharedAnnotationSheets[i].SheetId == sheetId)
				{
					removeIndex = i;
					break;
				}
			}
			SharedAnnotationSheets.RemoveAt(removeIndex);

			Preloader.SetActive(false);
			if (SharedRecordings.Count == 0 && SharedAnnotationSheets.Count == 0 && SharedFolders.Count == 0)
				HasSharedData = false;
			InstantiateSharedDataItems();
			ManageSharedContentPanel.ResetContentLines();

			// Also removes the deleted sheet from the song's locally stored studio data. Each
			// score is searched for a sheet whose ServerId matches, and the data is saved after a
			// removal. A null result means nothing is stored locally for that song.
			XMLStudioData xmlStudioData = ProductDownloaderBehaviour.LoadLocalStudioDataById(songId);
			if (xmlStudioData != null)
			{
				bool alreadyProcessed = false;
				for (int i = 0; !alreadyProcessed && i < xmlStudioData.Scores.Count; i++)
				{
					for (int j = 0; !alreadyProcessed && j < xmlStudioData.Scores[i].AnnotationSheets.Count; j++)
					{
						if (xmlStudioData.Scores[i].AnnotationSheets[j].ServerId == sheetId)
						{
							Debug.Log("Found the sheet stored");
							xmlStudioData.Scores[i].AnnotationSheets.RemoveAt(j);
							ProductDownloaderBehaviour.SaveXmlStudioDataFromSongWithId(xmlStudioData, songId);
						}
					}
				}
			}
		}
		tr.Dispose();
	}

	public void DeleteSharedFolder(int folderId, string folderName)
	{
		StartCoroutine(DeleteSharedFolderCoroutine(folderId, folderName));
	}

	/// <summary>
	/// Sends no request of its own. If the folder name is in the cabinet, it waits for the folders
	/// manager's delete coroutine and reloads the cabinet menu before removing the folder from this
	/// row's list.
	/// </summary>
	IEnumerator DeleteSharedFolderCoroutine(int folderId, string folderName)
	{
		Preloader.SetActive(true);

        // check if this folder is selected in cabinet and shown in right panel
        if (ManageSharedContentPanel.FoldersManager.CheckIfThisFolderIsInCabinet(folderName))
        {
            yield return StartCoroutine(ManageSharedContentPanel.FoldersManager.DeleteFolderCoroutine(folderName));
            ManageSharedContentPanel.MyCabinetMenu.Reload();
        }

        // remove from list
        int removeIndex = 0;
	    for (int i = 0; i < SharedFolders.Count; i++)
	    {
		    if (SharedFolders[i].FolderId == folderId)
		    {
			    removeIndex = i;
			    break;
		    }
	    }
	    Debug.Log("removedFolderIndex = " + removeIndex.ToString());
	    SharedFolders.RemoveAt(removeIndex);
	    Preloader.SetActive(false);
	    if (SharedRecordings.Count == 0 && SharedAnnotationSheets.Count == 0 && SharedFolders.Count == 0)
            HasSharedData = false;
        InstantiateSharedDataItems();
        ManageSharedContentPanel.ResetContentLines();
	}

	/// <summary>
	/// Only sets the flag; ResetItem applies the visual changes.
	/// </summary>
	public void SwitchToEditMode()
	{
		if (!IsInEditMode)
		{
			IsInEditMode = true;
		}
	}

	public void SwitchToRegularMode()
	{
		if (IsInEditMode)
		{
			IsInEditMode = false;
		}
	}

	/// <summary>
	/// Prefills the empty field with the current name when the user starts editing.
	/// </summary>
	public void OnRenameIFSelected()
	{
		EditNameIF.text = Name;
	}

	public void OnDeleteClick()
	{
		ManageSharedContentPanel.DeleteStudent(this);
	}

	/// <summary>
	/// Blank or whitespace-only input is discarded without a request. Otherwise the placeholder
	/// shows the new name at once, and Name changes only when the server confirms.
	/// </summary>
	public void OnRenameIFEndEdit()
	{
		if (EditNameIF.text.Trim() == "")
		{
			EditNameIF.text = "";
			return;
		}

		string newName = EditNameIF.text;
		EditNameIFPlaceholder.text = newName;

		EditNameIF.text = "";

		StartCoroutine(RenameStudentCoroutine(newName));
	}

	IEnumerator RenameStudentCoroutine(string newName)
	{
		WWWForm wwwForm = new WWWForm();

		// Students use the student action and fields; every other type uses the friend ones, since
		// ResetItem shows renaming only for students and friends.
		string action = UserType == ManagedUserType.Student ? "iRenameStudent" : "iRenameFriend";
		wwwForm.AddField("action", action);
		wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
		if (UserType == ManagedUserType.Student)
		{
			wwwForm.AddField("studentEmail", Email);
			wwwForm.AddField("studentName", newName);
		}
		else
		{
			wwwForm.AddField("friendEmail", Email);
			wwwForm.AddField("friendName", newName);
		}

		MelvotraRequest tr = new MelvotraRequest(this, wwwForm, "", 15.0f, action, true);
		yield return tr.coroutine;

		if (ProductDownloaderBehaviour.WWWRHasError(tr))
		{
			NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
		}
		else
		{
			Name = newName;
			NameText.text = Name;
		}
		tr.Dispose();
	}

	/// <summary>
	/// Sends the invitation again with the stored email and name, flagging it as a resend for the
	/// webhook calls.
	/// </summary>
	public void OnResendClick()
    {
		StartCoroutine(SendInvitationCoroutine(Email, Name, true));
    }

	public void OnStatusInfoClick()
	{
		NativeWrapper.ShowAlert(VOCABULARY.Pending.Get(), VOCABULARY.PendingInfo.Get());
    }

    /// <summary>
    /// Waits one frame after showing the preloader so it is drawn before the request is built.
    /// Friends get a friend request; every other type gets a student invitation that carries the
    /// teacher's email.
    /// </summary>
    IEnumerator SendInvitationCoroutine(string email, string name, bool resending)
	{
		Preloader.SetActive(true);
		yield return new WaitForEndOfFrame();

		WWWForm wwwForm = new WWWForm();

		string action = UserType == ManagedUserType.Friend ? "iSendFriendRequest" : "iSendInvitation";
		wwwForm.AddField("action", action);
		if (UserType != ManagedUserType.Friend)
		{
			wwwForm.AddField("teacherEmail", PlayerPrefs.GetString("UserEmail", ""));
			wwwForm.AddField("studentEmail", email);
			wwwForm.AddField("studentName", name);
		}
		else
		{
			wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
			wwwForm.AddField("friendEmail", email);
		}

		MelvotraRequest tr = new MelvotraRequest(this, wwwForm, "", 15.0f, action, true);
		yield return tr.coroutine;

		// Checks the raw result here rather than WWWRHasError; a transport failure shows an alert
		// and ends early after disposing the request.
		if (tr.Result != UnityEngine.Networking.UnityWebRequest.Result.Success)
		{
			Debug.Log(tr.Error);
			NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
			Preloader.SetActive(false);
			tr.Dispose();
			yield break;
		}

		JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
		// The first response element equal to 1 means success. For non-students, a second element,
		// when present, is read as a count passed to the colleague webhook.
		bool success = json.list[0].n == 1;
		Debug.Log(tr.Response);
		int noConcerts = 0;
		if (UserType != ManagedUserType.Student && json.list.Count > 1)
			noConcerts = Mathf.RoundToInt(json.list[1].n);
		
		tr.Dispose();

		// On success, students trigger the student webhook with the stored teacher name; every
		// other type triggers the colleague webhook. The analytics event is then tracked.
		if (success)
		{
			NativeWrapper.ShowAlert(VOCABULARY.InvSuccessTitle.Get(), VOCABULARY.InvSuccessText.Get());
			if (UserType == ManagedUserType.Student)
				ExternalAnalyticsManagerBehaviour.StartWebHookStudentCoroutine(PlayerPrefs.GetString("TeacherName", ""), email, resending); //email - studentEmail
			else
				ExternalAnalyticsManagerBehaviour.StartWebHookColleagueCoroutine(email, resending, noConcerts);

			MixPanelManagerBehaviour mp = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
			string eventName = MixPanelEvents.StudentInvited;
			Dictionary<string, string> eventParams = new Dictionary<string, string>();
			eventParams.Add("Student email", email);
			eventParams.Add("Teacher email", PlayerPrefs.GetString("UserEmail", ""));
			eventParams.Add("Teacher name", PlayerPrefs.GetString("TeacherName", ""));
			mp.TrackEvent(eventName, eventParams);
		}
		else
		{
			NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.CannotPerformAction.Get());
		}
		Preloader.SetActive(false);
	}

	/// <summary>
	/// While the preloader is visible, asks the frame-rate manager for a render every frame so the
	/// row keeps being redrawn.
	/// </summary>
	private void Update()
	{
		if (Preloader.activeSelf)
		{
			BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
		}
	}
}
