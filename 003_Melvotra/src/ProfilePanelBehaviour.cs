/*
 * Shows and edits the signed-in user's profile: account date, email, instrument, level or teacher
 * status, subscription, active devices, language and app version. Opening the panel shows an
 * opaque preloader and starts GetDataCoroutine, which waits for SettingsManager.UpdateUserData,
 * fills the view through SetData and then fades the preloader out. Phone and tablet layouts share
 * many fields but are filled by separate branches chosen by SETTINGS.PhoneMode.
 * GettingDataInProgress is the shared flag that stops the change callbacks from writing into the
 * view while a fetch is running. The remaining handlers log an analytics event and open a panel, a
 * popup or a web page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfilePanelBehaviour : PanelBase, IGoToTop
{
	public static DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);

	[SerializeField, Header("External")]
	private NavigationBarBehaviour navigationBar;

	public SafeZoneBehaviour SafeZone;

	public PanelBase SelectInstruemntPanel;
	public PanelBase SelectUserLevelPanel;

	public PanelBase TeacherVerificationPanel;

	public PanelBase ContactUsForm;

	public ReferPanelBehaviour ReferPanel;
	public PanelBase RedeemCodePanel;

	[Header("Internal")]
	public LayoutBuilderBehaviour MainLayoutBuilder;
	public RectTransform SafeAreaFiller;

	public ScrollRect MainScroll;

	public GameObject MainPreloaderContainer;
	public RawImage MainPreloader;
	public ImagePreloaderBehaviourWithAphaLimitBehaviour MainPreloaderAnimation;

	/// <summary>
	/// Distance from the panel top to the preloader's top edge when there is no safe zone;
	/// UpdateLayout adds the safe-zone top padding to it.
	/// </summary>
	private const float PreloaderTopOffsetWithoutSafeZone = 989;

	public Text HeaderSubtitle;
	public Text UserEmailText;

	public RawImage UserInstrumentIcon;
	public Text UserInstrumentText;

	// User Level
	[Header("User Level")]
	public GameObject RegularLevelContainer;
	public RawImage RegularLevelIcon;
	public Text RegularLevelText;

	public GameObject StudentLevelContainer;
	public RawImage StudentLevelIcon;
	public Text StudentLevelText;
	public TMP_Text StudentLevelInfo;
	public RectTransform StudentVerifiedGraphics;

	public GameObject TeacherLevelContainer;
	public RawImage TeacherLevelIcon;
	public Text TeacherLevelText;
	public TMP_Text TeacherLevelInfo;
	public GameObject VerifiedTeacherGraphics;
	public GameObject NonVerifiedTeacherGraphics;

	public SoloChildContentFitter TabletTeacherBlock;
	public Text TabletStudentNumberIndicator;
	public Text TabletColleaguesNumberIndicator;
	public SoloChildContentFitter TabletStudentBlock;
	public Text TabletTeacherNumberIndicator;

	// Subscribtion
	[Header("Subscribtion")]
	public GameObject NoSubscriptionContainer;

	public GameObject SubscriptionContainer;
	public GameObject SubscriptionButton;
	public TMP_Text SubscriptionButtonText;
	public TMP_Text SubscriptionMainText;

	// Active Devices
	[Header("Active Devices")]
	public ActiveDevicesPanelBehaviour ActiveDevicesPanel;

	public TextWrapperBehaviour ActiveDevicePrefab;
	public NestedScrollRect ActiveDevicesScroll;
	public RectTransform ActiveDevicesContainer;
	public LayoutBuilderBehaviour ActiveDevicesLayoutBuilder;

	public SoloChildContentFitter TabletActiveDevicesBlock;
	public TabletActiveDeviceLineBehaviour TabletActiveDeviceLinePrefab;
	public GameObject TabletActiveDevicesPreloader;

	/// <summary>
	/// Floor for the tablet device block height. A block that fits its rows in 300 units is
	/// stretched to 385; one that needs 500 keeps 500.
	/// </summary>
	private const float TabletActiveDevicesBlockMinHeight = 385;

	[Space]
	public MyConnectionsPanelBehaviour MyConnectionsPanel;

	public ChangeLanguagePanelBehaviour ChangeLanguagePanel;

	public Text AppVersionText;
	public Text LanguageIndicator;
	public GameObject ResetAppButton;

	/// <summary>
	/// Maps the current language code to the vocabulary term shown in LanguageIndicator by SetData.
	/// </summary>
	private readonly Dictionary<LANGUAGE_CODE, VocabularyTerm> LanguageNames = new Dictionary<LANGUAGE_CODE, VocabularyTerm>
	{
		{LANGUAGE_CODE.Fr, VOCABULARY.French},
		{LANGUAGE_CODE.En, VOCABULARY.English},
		{LANGUAGE_CODE.De, VOCABULARY.German},
		{LANGUAGE_CODE.Ja, VOCABULARY.Japanese},
		{LANGUAGE_CODE.Zh, VOCABULARY.Chinese},
		{LANGUAGE_CODE.Es, VOCABULARY.Spanish},
		{LANGUAGE_CODE.Pt, VOCABULARY.Portuguese},
		{LANGUAGE_CODE.It, VOCABULARY.Italian},
	};

	[Space]
	public SoloChildContentFitter TabletAboutBlock;
	public LayoutBuilderBehaviour TabletAboutBlockLayoutBuilder;
	public GameObject RateUsButton;
	public Sprite RateUsIllustration;

	[Space]
	public SoloChildContentFitter SupportSoloChildFitter;
	public LayoutBuilderBehaviour SupportSectionLayout;
	public GameObject NotificationButton;
	public Sprite NotificationIllustration;

	[Space]
	public SoloChildContentFitter GiftSectionSoloChildFitter;
	public LayoutBuilderBehaviour GiftSectionLayout;
	public GameObject RedeemCodeButton;

	public static int TitlePhoneFontSize = 60;
	public static int TitleTabletFontSize = 85;

	public List<RectTransform> IgnoredByLayout;

	/// <summary>
	/// Fade length in seconds for the main preloader. At 0 the fade loop never runs, so there is no
	/// division by zero and the preloader is simply hidden.
	/// </summary>
	[Range(0, 1)]
	public float PreloaderFadeOutDuration = 0.15f;

	/// <summary>
	/// True only between the start of the user data request and its completion in GetDataCoroutine.
	/// OnInstrumentChanged and OnLevelChanged do nothing while it is set, because SetData will
	/// redraw everything once the request finishes.
	/// </summary>
	public bool GettingDataInProgress;

	/// <summary>
	/// Phone width shared by the level info text and its badge;
	/// UpdateInfoTextWidthInAFrameCoroutine gives the text whatever the badge leaves over.
	/// </summary>
	private float PhoneStudentInfoTextMaxWidth = 1096;

	public override void OnOpened()
	{
		// Analytics are recorded only if the panel was not already open on entry, so re-running
		// OnOpened on an open panel does not count again.
		if (!IsOpened)
		{
			MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileOpen);
			MixPanelManagerBehaviour.Instance.AddCounterToUserProperty(MixPanelEvents.NumberOfOpenProfile);
		}

		base.OnOpened();

		navigationBar.HighlightTab(NavigationBarBehaviour.NavigationTab.Profile);

		// Shows or hides the no-internet blocker on each open, using the connection state at that
		// moment.
		if (NetworkManagerBehaviour.Instance.IsInternetAvailable)
		{
			BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.NoInternetBlocker);
		}
		else
		{
			BasicObjects.Instance.ScreenManager.OpenPanelAsSecond(BasicObjects.Instance.ScreenManager.NoInternetBlocker, false);
		}

		UpdateElements();

		// Resets the scroll to the top, where 1 is the top in ScrollRect's normalized coordinates.
		MainScroll.verticalNormalizedPosition = 1;

		// Makes the preloader fully opaque again before the fetch. FadeOutCoroutine lowers both
		// the background alpha and AlphaLimit, so a second open would otherwise start from a faded
		// state.
		MainPreloaderContainer.SetActive(true);
		MainPreloader.color = new Color(MainPreloader.color.r, MainPreloader.color.g, MainPreloader.color.b, 1);
		MainPreloaderAnimation.AlphaLimit = 1;

		StartCoroutine(GetDataCoroutine());
	}

	/// <summary>
	/// Sets which optional buttons are visible, then recomputes the layout so the hidden buttons
	/// take no space.
	/// </summary>
	public void UpdateElements()
	{
		// The reset button is visible only when the analytics token type is the test one.
		ResetAppButton.SetActive(MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test);

		RateUsButton.SetActive(MyPlatform.IOS || MyPlatform.ANDROID || MyPlatform.EDITOR);

		NotificationButton.SetActive(NotificationManagerBehaviour.IsRequestNeeded);

		RedeemCodeButton.SetActive(SETTINGS.IsPromoCodeEnabled);

		UpdateLayout();

		// Null-checked here because the reference may be unassigned; the tablet branch of
		// SetActiveDevices uses it without a check.
		if (TabletActiveDevicesPreloader != null)
		{
			TabletActiveDevicesPreloader.SetActive(false);
		}
	}

	[ContextMenu("UpdateLayout")]
	public void UpdateLayoutInspector()
	{
		UpdateLayout();
	}

	/// <summary>
	/// Rebuilds the nested blocks before MainLayoutBuilder so the main layout reads their final
	/// sizes. The gift and support sections come first, and the tablet about block follows only in
	/// tablet mode.
	/// </summary>
	public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
	{
		base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

		float safeZonePadding = 0;
		// Safe-zone padding counts only when a filler exists. With a top padding of 44, the
		// filler's bottom edge moves down 44 and the preloader top goes to -(989 + 44) = -1033.
		if (SafeAreaFiller != null)
		{
			SafeAreaFiller.offsetMin = new Vector2(SafeAreaFiller.offsetMin.x, -SafeZone.LocalSafeZonePaddings.top);
			safeZonePadding = SafeZone.LocalSafeZonePaddings.top;
		}

		GiftSectionLayout.UpdateAllChildren();

		if (GiftSectionSoloChildFitter != null)
		{
			GiftSectionSoloChildFitter.UpdateLayout();
		}

		SupportSectionLayout.UpdateAllChildren();

		if (SupportSoloChildFitter != null)
		{
			SupportSoloChildFitter.UpdateLayout();
		}

		if (!SETTINGS.PhoneMode)
		{
			TabletAboutBlockLayoutBuilder.UpdateAllChildren();
			TabletAboutBlock.UpdateSize();
		}

		MainPreloader.GetRectTransform().offsetMax = new Vector2(MainPreloader.GetRectTransform().offsetMax.x,
			-(PreloaderTopOffsetWithoutSafeZone + safeZonePadding));

		MainLayoutBuilder.UpdateAllChildren();
	}

	public void GoToTop()
	{
		MainScroll.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Waits for the user data request, then formats the account month and year in the culture of
	/// the current web language code, which gives a localized month name.
	/// </summary>
	IEnumerator GetDataCoroutine()
	{
		GettingDataInProgress = true;

		yield return BasicObjects.Instance.SettingsManager.UpdateUserData();

		GettingDataInProgress = false;

		var culture = new CultureInfo(VOCABULARY.GetCurrentWebLangCode());
		string accountCreationDate = BasicObjects.Instance.SettingsManager.CreationMonth.ToString("Y", culture);

		SetData(
			accountCreationDate,
			BasicObjects.Instance.SettingsManager.GetUserEmail(),
			BasicObjects.Instance.SettingsManager.GetUserInstrumentId(),
			BasicObjects.Instance.SettingsManager.GetUserSubInstrumentId(),
			BasicObjects.Instance.SettingsManager.GetUserLevelId(),
			(int)AccessManager.Instance.UserType,
			BasicObjects.Instance.SettingsManager.Devices,
			BasicObjects.Instance.SettingsManager.SubscriptionData);

		// The container is hidden only after the fade ends. The fade may stop just short of zero
		// alpha, and hiding the container covers that.
		yield return StartCoroutine(FadeOutCoroutine(MainPreloader, MainPreloaderAnimation, PreloaderFadeOutDuration));

		MainPreloaderContainer.SetActive(false);
	}

	/// <summary>
	/// The background alpha falls as 1 - progress, while the spinner's AlphaLimit falls three times
	/// as fast. With a duration of 0.15 s, the spinner is gone after 0.05 s; at progress 0.2 the
	/// background is at 0.8 and the spinner at 0.4. Progress is read before the yield, so each
	/// frame applies the previous frame's value.
	/// </summary>
	private IEnumerator FadeOutCoroutine(RawImage preloaderBg, ImagePreloaderBehaviourWithAphaLimitBehaviour imagePreloader, float duration)
	{
		var startTime = Time.time;
		while (Time.time < startTime + duration)
		{
			var progress = (Time.time - startTime) / duration;
			yield return null;

			preloaderBg.color = new Color(preloaderBg.color.r, preloaderBg.color.g, preloaderBg.color.b, 1 - progress);
			imagePreloader.AlphaLimit = Mathf.Max(0, 1 - progress * 3);
		}
	}

	private void SetData(string accountCreationDate,
		string email,
		int userInstrumentId,
		int subInstrumentId,
		int userLevelId,
		int accountType,
		List<UserActiveDeviceData> userDevices,
		ProfileSubscriptionBlockData subscriptionData)
	{
		// A level id of -1 selects the teaching text instead of the playing text; the formatted
		// date fills its placeholder.
		HeaderSubtitle.text = String.Format(userLevelId == -1 ? VOCABULARY.TeachingSince.Get() : VOCABULARY.PlayingSince.Get(),
			accountCreationDate);

		UserEmailText.text = email;

		SetUserInstrument(userInstrumentId, subInstrumentId);
		SetUserLevel(accountType, userLevelId);

		SetSubscription(subscriptionData);

		SetActiveDevices(userDevices);

		if (LanguageIndicator != null)
		{
			LanguageIndicator.text = LanguageNames[VOCABULARY.GetCurrentLangCode()].Get();
		}

		AppVersionText.text = VOCABULARY.MelvotraVersion.Get() + MixPanelManagerBehaviour.ApplicationVersion;

		// The sections above change size, so the main layout is rebuilt once after all of them are
		// filled.
		MainLayoutBuilder.UpdateAllChildren();

		if (SETTINGS.PhoneMode)
		{
			StartCoroutine(UpdateInfoTextWidthInAFrameCoroutine());
		}
	}

	/// <summary>
	/// Waits one frame so the badge widths are read after that frame's layout update. The text
	/// width is then 1096 minus the badge width; a 120-wide badge leaves 976.
	/// </summary>
	IEnumerator UpdateInfoTextWidthInAFrameCoroutine()
	{
		yield return null;

		StudentLevelInfo.GetRectTransform()
			.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, PhoneStudentInfoTextMaxWidth - StudentVerifiedGraphics.sizeDelta.x);

		var teacherMaxWidthTextPhone = PhoneStudentInfoTextMaxWidth;

		// Uses the badge that SetUserLevel turned on for this user type, so the text fills exactly
		// the space that badge leaves.
		teacherMaxWidthTextPhone -= AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherNonVerified
			? NonVerifiedTeacherGraphics.GetRectTransform().sizeDelta.x
			: VerifiedTeacherGraphics.GetRectTransform().sizeDelta.x;

		TeacherLevelInfo.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, teacherMaxWidthTextPhone);
	}

	/// <summary>
	/// The no-subscription container is always hidden. A null subscription also hides the
	/// subscription block, so neither block is shown in that case.
	/// </summary>
	public void SetSubscription(ProfileSubscriptionBlockData subscriptionData)
	{
		NoSubscriptionContainer.SetActive(false);

		if (subscriptionData == null)
		{
			SubscriptionContainer.SetActive(false);
			return;
		}

		SubscriptionContainer.SetActive(true);

		if (subscriptionData.ButtonAction == ProfileSubscriptionButtonAction.None)
		{
			SubscriptionButton.SetActive(false);
		}
		else
		{
			SubscriptionButton.SetActive(true);
			SubscriptionButtonText.text = subscriptionData.ButtonText;
		}

		// The title and subtitle are joined into one rich-text string, with bold, color and size
		// tags on the title and a grey color on the subtitle, separated by a newline.
		SubscriptionMainText.text = "<b><color=#141414><size=54>" + subscriptionData.Title + "</size></color></b>\n" +
		                            "<color=#8C8C8C>" + subscriptionData.Subtitle + "</color>";
		// The text rect is set to its preferred height first, so the container fitter below sizes
		// the container to the wrapped text.
		SubscriptionMainText.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, SubscriptionMainText.preferredHeight);

		SubscriptionContainer.GetComponent<SoloChildContentFitter>().UpdateSize();
	}

	void SetActiveDevices(List<UserActiveDeviceData> userDevices)
	{
		// Each call clears the previous items and rebuilds from the list, so repeated calls do not
		// pile up duplicates. An empty list leaves the container empty.
		if (SETTINGS.PhoneMode)
		{
			ActiveDevicesContainer.DestroyChildren();
			ActiveDevicesLayoutBuilder.Clear(false);

			for (int d = 0; d < userDevices.Count; d++)
			{
				var deviceItem = Instantiate(ActiveDevicePrefab, ActiveDevicesContainer);
				deviceItem.SetText(userDevices[d].DeviceName);
				ActiveDevicesLayoutBuilder.Add(deviceItem.GetRectTransform(), true);
			}

			ActiveDevicesLayoutBuilder.UpdateAddedItems();

			// Horizontal scrolling is allowed only when the device labels are wider than the
			// scroll viewport.
			ActiveDevicesScroll.horizontal =
				(ActiveDevicesContainer.rect.width > ActiveDevicesScroll.GetRectTransform().rect.width);
		}
		else //Tablet
		{
			TabletActiveDevicesPreloader.SetActive(false);
			ActiveDevicesContainer.DestroyChildren();
			ActiveDevicesLayoutBuilder.Clear(false);

			for (int d = 0; d < userDevices.Count; d++)
			{
				var deviceItem = Instantiate(TabletActiveDeviceLinePrefab, ActiveDevicesContainer);
				// Passes whether the entry is a device other than this one, compared by
				// SystemInfo.deviceUniqueIdentifier, and whether another entry follows it. With 3
				// devices, the entries at indexes 0 and 1 get true and index 2 gets false.
				deviceItem.SetData(this, userDevices[d],
					userDevices[d].DeviceUniqueIdentifier != SystemInfo.deviceUniqueIdentifier, d < userDevices.Count - 1);

				ActiveDevicesLayoutBuilder.Add(deviceItem.GetRectTransform(), true);
			}

			ActiveDevicesLayoutBuilder.UpdateAddedItems();

			TabletActiveDevicesBlock.UpdateSize();

			if (TabletActiveDevicesBlock.GetRectTransform().rect.height < TabletActiveDevicesBlockMinHeight)
			{
				TabletActiveDevicesBlock.GetRectTransform()
					.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, TabletActiveDevicesBlockMinHeight);
			}

			MainLayoutBuilder.UpdateAllChildren();
		}
	}

	public void OnTabletRemoveDeviceClick(UserActiveDeviceData deviceToRemove)
	{
		StartCoroutine(RemoveActiveDeviceCoroutine(deviceToRemove));
	}

	/// <summary>
	/// Shows the tablet preloader while the device is removed, then redraws from
	/// SettingsManager.Devices. The tablet branch of SetActiveDevices hides the preloader itself;
	/// the final line also covers phone mode.
	/// </summary>
	IEnumerator RemoveActiveDeviceCoroutine(UserActiveDeviceData deviceToRemove)
	{
		TabletActiveDevicesPreloader.SetActive(true);

		yield return BasicObjects.Instance.SettingsManager.RemoveUserDevice(deviceToRemove, "");

		SetActiveDevices(BasicObjects.Instance.SettingsManager.Devices);
		TabletActiveDevicesPreloader.SetActive(false);
	}

	public void UpdateActiveDevices()
	{
		SetActiveDevices(BasicObjects.Instance.SettingsManager.Devices);
	}

	/// <summary>
	/// The account type is compared by its numeric order against Student: lower values show the
	/// regular block, Student shows the student block, and higher values show the teacher block.
	/// </summary>
	public void SetUserLevel(int accountType, int userLevelId)
	{
		if (SETTINGS.PhoneMode)
		{
			RegularLevelContainer.SetActive(accountType < (int)AccessManager.UserTypes.Student);
			StudentLevelContainer.SetActive(accountType == (int)AccessManager.UserTypes.Student);
			TeacherLevelContainer.SetActive(accountType > (int)AccessManager.UserTypes.Student);

			if (accountType == (int)AccessManager.UserTypes.Student)
			{
				StudentLevelIcon.texture = BasicObjects.Instance.IconsManager.GetUserLevelIcon(userLevelId);
				StudentLevelText.text = UserLevelDataConverter.GetUserLevelName(userLevelId, VOCABULARY.GetCurrentLangCode());
				StudentLevelInfo.text = VOCABULARY.MAText22S.Get();
			}
			else if (accountType > (int)AccessManager.UserTypes.Student)
			{
				TeacherLevelIcon.texture = BasicObjects.Instance.IconsManager.GetUserLevelIcon(userLevelId);
				TeacherLevelText.text = UserLevelDataConverter.GetUserLevelName(userLevelId, VOCABULARY.GetCurrentLangCode());
				TeacherLevelInfo.text = accountType == (int)AccessManager.UserTypes.TeacherNonVerified
					? VOCABULARY.NonVerifiedTeacher.Get() : VOCABULARY.VerifiedTeacher.Get();

				// Exactly one teacher badge is shown when the type is verified or non-verified;
				// any other teacher-range value leaves both badges off.
				VerifiedTeacherGraphics.SetActive(accountType == (int)AccessManager.UserTypes.TeacherVerified);
				NonVerifiedTeacherGraphics.SetActive(accountType == (int)AccessManager.UserTypes.TeacherNonVerified);
			}
			else
			{
				RegularLevelIcon.texture = BasicObjects.Instance.IconsManager.GetUserLevelIcon(userLevelId);
				RegularLevelText.text = UserLevelDataConverter.GetUserLevelName(userLevelId, VOCABULARY.GetCurrentLangCode());
			}
		}
		else //Tablet
		{
			// On tablets the regular level icon and text are filled for every account type, and
			// the student or teacher block is shown in addition.
			RegularLevelIcon.texture = BasicObjects.Instance.IconsManager.GetUserLevelIcon(userLevelId);
			RegularLevelText.text = UserLevelDataConverter.GetUserLevelName(userLevelId, VOCABULARY.GetCurrentLangCode());

			if (accountType < (int)AccessManager.UserTypes.Student)
			{
				TabletTeacherBlock.gameObject.SetActive(false);
				TabletStudentBlock.gameObject.SetActive(false);
			}
			else if (accountType == (int)AccessManager.UserTypes.Student)
			{
				TabletTeacherBlock.gameObject.SetActive(false);
				TabletStudentBlock.gameObject.SetActive(true);

				StudentLevelInfo.text = VOCABULARY.MAText22S.Get();

				// A student sees the count of their teachers, while a teacher sees counts of
				// students and colleagues.
				TabletTeacherNumberIndicator.text = BasicObjects.Instance.SettingsManager.NumberOfTeachers + " " + VOCABULARY.Teachers.Get();
			}
			else
			{
				TabletTeacherBlock.gameObject.SetActive(true);
				TabletStudentBlock.gameObject.SetActive(false);

				TeacherLevelInfo.text = accountType == (int)AccessManager.UserTypes.TeacherNonVerified
					? VOCABULARY.NonVerifiedTeacher.Get() : VOCABULARY.VerifiedTeacher.Get();

				VerifiedTeacherGraphics.SetActive(accountType == (int)AccessManager.UserTypes.TeacherVerified);
				NonVerifiedTeacherGraphics.SetActive(accountType == (int)AccessManager.UserTypes.TeacherNonVerified);

				TabletStudentNumberIndicator.text = BasicObjects.Instance.SettingsManager.NumberOfStudents + " " + VOCABULARY.Students.Get();
				TabletColleaguesNumberIndicator.text = BasicObjects.Instance.SettingsManager.NumberOfColleagues + " " + VOCABULARY.Colleagues.Get();
			}
		}
	}

	private void SetUserInstrument(int userInstrumentId, int subInstrumentId)
	{
		// A sub-instrument id of 0 means none is chosen, so the main instrument's localized name
		// and icon are shown. Otherwise the sub-instrument's full name and icon are shown.
		if (subInstrumentId == 0)
		{
			UserInstrumentText.text = InstrumentDataConverter.GetInstrumentName(userInstrumentId, VOCABULARY.GetCurrentLangCode());
			UserInstrumentIcon.texture = BasicObjects.Instance.IconsManager.GetInstrumentIconById(userInstrumentId);
		}
		else
		{
			UserInstrumentText.text = InstrumentDataConverter.GetSubInstrumentFullName(userInstrumentId, subInstrumentId);
			UserInstrumentIcon.texture = BasicObjects.Instance.IconsManager.GetSubInstrumentIconById(userInstrumentId, subInstrumentId);
		}
	}

	/// <summary>
	/// Runs only while this panel is open and no fetch is running; otherwise the next SetData shows
	/// the new instrument.
	/// </summary>
	public void OnInstrumentChanged()
	{
		if (ScreenManager.IsOpened(this) && !GettingDataInProgress)
		{
			Debug.Log("BasicObjects.Instance.SettingsManager.GetUserInstrumentId() = " +
			          BasicObjects.Instance.SettingsManager.GetUserInstrumentId());
			SetUserInstrument(BasicObjects.Instance.SettingsManager.GetUserInstrumentId(),
				BasicObjects.Instance.SettingsManager.GetUserSubInstrumentId());
		}
	}

	public void OnLevelChanged()
	{
		if (ScreenManager.IsOpened(this) && !GettingDataInProgress)
		{
			SetUserLevel((int)AccessManager.Instance.UserType, BasicObjects.Instance.SettingsManager.GetUserLevelId());

			// Phones need only a relayout and the deferred width fix. Tablets rerun OnOpened,
			// which fetches the data again and rebuilds the whole panel, including the connection
			// counts.
			if (SETTINGS.PhoneMode)
			{
				MainLayoutBuilder.UpdateAllChildren();
				StartCoroutine(UpdateInfoTextWidthInAFrameCoroutine());
			}
			else
			{
				OnOpened();
			}
		}
	}

	public void OnWarningBannerChanged()
	{
		if (IsOpened)
		{
			MainLayoutBuilder.UpdateAllChildren();
		}
	}

	public void OnManageSubscriptionClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileManageSubscription);

		// None returns without acting. The Apple case shows an instruction popup instead of a
		// link, and the Google Play case opens a fixed subscriptions web page.
		switch (BasicObjects.Instance.SettingsManager.SubscriptionData.ButtonAction)
		{
			case ProfileSubscriptionButtonAction.None:
				return;
			case ProfileSubscriptionButtonAction.MelvotraWebsite:
				BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(VOCABULARY.MelvotraSubUrl.Get(), true);
				break;
			case ProfileSubscriptionButtonAction.Settings:
			{
				NativeWrapper.OpenManageSubscriptions();
			}
				break;
			case ProfileSubscriptionButtonAction.AppleWebsite:
				BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
				BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
					VOCABULARY.ManageSubscription.Get(),
					VOCABULARY.ManageIOSSubscription.Get()
				);

				break;
			case ProfileSubscriptionButtonAction.GooglePlayWebsite:
				BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(
					"https://myaccount.google.com/subscriptions?payments-and-subscriptions", true);
				break;
		}
	}

	public void OnResetPasswordClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileChangePassword);

		BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(VOCABULARY.ResetPasswordLink.Get(), false);
	}

	public void OnChangeInstrumentClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileChangeInstrument);

		BasicObjects.Instance.ScreenManager.OpenPanel(SelectInstruemntPanel);
	}

	public void OnChangeLevelClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileChangeLevel);

		BasicObjects.Instance.ScreenManager.OpenPanel(SelectUserLevelPanel);
	}

	public void OnMyTeachersClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileMyTeachers);

		BasicObjects.Instance.ScreenManager.OpenPanel(MyConnectionsPanel);
		MyConnectionsPanel.SetData(BasicObjects.Instance.SettingsManager.GetUserEmail(), ManagedUserType.Teacher);
	}

	public void OnMyStudentsClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileMyStudents);

		BasicObjects.Instance.ScreenManager.OpenPanel(MyConnectionsPanel);
		MyConnectionsPanel.SetData(BasicObjects.Instance.SettingsManager.GetUserEmail(), ManagedUserType.Student);
	}

	public void OnMyColleaguesClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileMyColleagues);

		BasicObjects.Instance.ScreenManager.OpenPanel(MyConnectionsPanel);
		MyConnectionsPanel.SetData(BasicObjects.Instance.SettingsManager.GetUserEmail(), ManagedUserType.Friend);
	}

	public void OnTeacherVerificationClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileTeacherVerification);

		BasicObjects.Instance.ScreenManager.OpenPanel(TeacherVerificationPanel, false, false);
	}

	public void OnFAQClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileFAQ);

		BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(VOCABULARY.FAQUrl.Get(), false);
	}

	/// <summary>
	/// Logs its own event, then OnContactUsClick logs the contact event too, so two events are
	/// recorded for one tap.
	/// </summary>
	public void OnChangeEmailClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileChangeEmail);

		OnContactUsClick();
	}

	public void OnContactUsClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileContactUs);

		// An open universal popup is closed first so the contact form is not stacked behind it.
		if (BasicObjects.Instance.ScreenManager.UniversalPopup.IsOpened)
		{
			BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
		}

		BasicObjects.Instance.ScreenManager.OpenPanel(ContactUsForm);
	}

	public void OnEditActiveDevicesClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileEditActiveDevices);

		BasicObjects.Instance.ScreenManager.OpenPanel(ActiveDevicesPanel);
		ActiveDevicesPanel.SetActiveDevicesForProfile(BasicObjects.Instance.SettingsManager.Devices);
	}

	public void OnGiftCardClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileGiftCard);

		BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(VOCABULARY.GiftCardUrl.Get(), false);
	}

	public void OnReferClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileReferFriend);

		BasicObjects.Instance.ScreenManager.OpenPanel(ReferPanel, false, false);
	}

	public void OnRedeemCodeClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileRedeemCode);

		BasicObjects.Instance.ScreenManager.OpenPanel(RedeemCodePanel);
	}

	public void OnChangeLanguageClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileChangeLanguage);

		BasicObjects.Instance.ScreenManager.OpenPanel(ChangeLanguagePanel);
	}

	public void OnPrivacyButtonClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfilePrivacy);

		BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(VOCABULARY.PrivacyLink.Get(), false);
	}

	public void OnTermsButtonClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileTerms);

		BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(VOCABULARY.TermsUrl.Get(), false);
	}

	/// <summary>
	/// Clears every PlayerPrefs key and saves. Application.Quit has no effect in the editor, so
	/// Debug.Break pauses play mode there.
	/// </summary>
	public void OnResetAppClick()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();

		Application.Quit();

		Debug.Break();
	}

	public void OnViewLogClick()
	{
		BasicObjects.Instance.ScreenManager.Scores.ViewLogFile();
	}

	public void OnRateAppClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileRateApp);

		BasicObjects.Instance.Shop.ShowRateAppPopup(false, new PurchaseSource(UILocation.Profile));
	}

	public void ShowNotificationPopup()
	{
		BasicObjects.Instance.Shop.ShowNotificationPopup(new PurchaseSource(UILocation.Profile));
	}

	/// <summary>
	/// Asks for confirmation: Yes runs ForceLogOut, and the highlighted No uses the popup's default
	/// callback.
	/// </summary>
	public void OnLogOutClick()
	{
		BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
		BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.Warning.Get(), VOCABULARY.LogoutWarning.Get(),
			new UniversalPopupBehaviour.ButtonData()
			{
				caption = VOCABULARY.Yes.Get(),
				callback = ForceLogOut
			}, new UniversalPopupBehaviour.ButtonData()
			{
				caption = VOCABULARY.No.Get(),
				isHighlighted = true,
				callback = BasicObjects.Instance.ScreenManager.UniversalPopup.DefaultCallback
			});
	}

	public void ForceLogOut()
	{
		PreviewPlayerBehaviour.Unload();

		//check for downloading songs
		var song = "";
		// If any score is still downloading, an alert names it and the method returns without
		// logging out. When several are downloading, the last one in the list is named, and an
		// empty name shows as "Song". The loading text has "..." replaced by ": " before the name.
		if (BasicObjects.Instance.ScreenManager.Scores.CabinetItems != null)
		{
			foreach (var item in BasicObjects.Instance.ScreenManager.Scores.CabinetItems)
			{
				if (item.IsDownloadingNow)
				{
					song = item.SongName.Get() == "" ? "Song" : item.SongName.Get();
				}
			}

			if (song != "") //show warning
			{
				NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.Loading.Get().Replace("...", ": ") + song);
				return;
			}
		}

		//begin logout

		SongImporterBehaviour.Instance.OnLogOut();
		AuthenticationPanelBehaviour.OnLogout();

		// Clears the stored login and subscription flags and saves them before
		// Subscription.LoadState runs, then clears cached banner and settings data.
		PlayerPrefs.SetInt("UserLoggedIn", 0);

		PlayerPrefs.SetString("MTSubscriptionActive", "");

		PlayerPrefs.SetInt("SubscriptionActive", 0);

		PlayerPrefs.Save();

		AccessManager.Instance.Subscription.LoadState();

		BasicObjects.Instance.BannerManager.Clear();

		BasicObjects.Instance.SettingsManager.ClearCachedData();

		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.LogOut,
			new Dictionary<string, string> { { "Changed distinct id", "false" } });

		// The login panel opens last, after all user state above has been reset.
		BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.LoginPanel, true, false);
	}

	/// <summary>
	/// Same confirmation pattern as log out; only the delete button calls DeleteAccount.
	/// </summary>
	public void OnDeleteAccountClick()
	{
		MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ProfileDeleteAccount);

		BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
		BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.DeleteMyAccount.Get(),
			VOCABULARY.DeleteMyAccountConfirmaition.Get(),
			new UniversalPopupBehaviour.ButtonData()
			{
				caption = VOCABULARY.DeleteUpperCase.Get(),
				callback = DeleteAccount
			}, new UniversalPopupBehaviour.ButtonData()
			{
				caption = VOCABULARY.Cancel.Get(),
				isHighlighted = true,
				callback = BasicObjects.Instance.ScreenManager.UniversalPopup.DefaultCallback
			});
	}

	/// <summary>
	/// Closes the confirmation popup before handing account deletion to the scores screen.
	/// </summary>
	public void DeleteAccount()
	{
		BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
		BasicObjects.Instance.ScreenManager.Scores.OnDeleteAccountClick();
	}

	/// <summary>
	/// Confirms before clearing downloaded scores; only the delete button calls ClearLocalStorage.
	/// </summary>
	public void OnProfileClearLocalStorageClick()
	{
		BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
		BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.ResetDownloadedScores.Get(),
			VOCABULARY.ResetDownloadedScoresText.Get(),
			new UniversalPopupBehaviour.ButtonData()
			{
				caption = VOCABULARY.DeleteUpperCase.Get(),
				callback = ClearLocalStorage
			}, new UniversalPopupBehaviour.ButtonData()
			{
				caption = VOCABULARY.Cancel.Get(),
				isHighlighted = true,
				callback = BasicObjects.Instance.ScreenManager.UniversalPopup.DefaultCallback
			});
	}

	/// <summary>
	/// Closes the popup first, then hands the clearing of downloaded scores to the scores screen.
	/// </summary>
	public void ClearLocalStorage()
	{
		BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
		BasicObjects.Instance.ScreenManager.Scores.OnClearLocalStorageButtonClick();
	}
}
