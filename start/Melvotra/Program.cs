// The host's part for Melvotra (Unity runs the load-time methods, loads the scenes and runs the loop):
// one builder per scene the code loads, each creating that scene's root behaviours (the stand-in gives
// their empty serialized references blank placeholders), then InitScene and the engine loop.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Melvotra.Discover;
using Melvotra.ScorePlayer;
using Melvotra.ScorePlayer.Debug;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Editing;
using Melvotra.ScorePlayer.Pooling;
using Melvotra.ScorePlayer.Tuner;
using Melvotra.ScorePlayer.WaitMode;
using Melvotra.Studio.StudioPanels.MusicTheory;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class MelvotraScenes
{
	/// <summary>Registers every scene the code loads, SCENE_NAMES first (their build index is the enum's value), then the literal names.</summary>
	public static void Register()
	{
		SceneManager.RegisterScene(nameof(SCENE_NAMES.InitScene), InitScene);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.ShopRedesign), Shop);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.ShopPhone), Shop);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.ChooseLevel), ChooseLevel);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.Studio), Studio);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.StudioPhoneNew), Studio);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.Empty), Empty);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.WaitMode), WaitMode);
		SceneManager.RegisterScene(nameof(SCENE_NAMES.Tuner), Tuner);
		SceneManager.RegisterScene("StudioPage", Studio);
		SceneManager.RegisterScene("NewSheetRendering", NewSheetRendering);
	}

	public static void InitScene()
	{
		Root<InitSceneManagerBehaviour>();
	}

	/// <summary>The shop (tablet ShopRedesign and ShopPhone): the hub, its managers and the panels the code opens at start.</summary>
	public static void Shop()
	{
		Root<BasicObjects>();
		RectTransform canvas = SceneCanvas();
		With(Root<ScreenManager>(), m =>
		{
			m.TunerPanel = Gauge(Blank<TunerControllerBehaviour>());
			m.UniversalPopup = Popup<UniversalPopupBehaviour>(canvas);
			// The fixed-width and the expanding canvas keep their content in the screen's safe zone.
			m.FixedWidthCanvasSafeZone = SceneCanvas().gameObject.AddComponent<SafeZoneBehaviour>();
			m.ExpandCanvasSafeZone = canvas.gameObject.AddComponent<SafeZoneBehaviour>();
		});
		Root<ShopBehaviour>().WelcomeRegisterPanel = WelcomePanel();
		Root<SettingsManagerBehaviour>();
		Root<PopupInitializerBehaviour>();
		Root<FrameRateManagerBehaviour>(typeof(RawImage));
		// The folder view (the cabinet and the folders manager share it): its score rows, a prefab, are dragged to reorder the folder.
		Blank<ViewFolderPanelBehaviour>().CabinetItemInFolderPrefab = Prefab<CabinetItemBehaviour>(typeof(DraggableItemBehaviour));
		Root<FoldersManagerBehaviour>();
		BlankTextures(Root<IconsManagerBehaviour>(), InstrumentDataConverter.GetAllInstrumentIds().Count);
		Root<BackgroundCoroutinesBehaviour>();
		Root<BannerManagerBehaviour>();
		Root<AutoSynchManagerBehaviour>();
		Root<SongDetailsDownloaderBehaviour>();
		Root<CoverImageLoaderBehaviour>();
		// The poster check and cabinet reloads run on it while another tab is open; its object holds the select button, which the edit bar's actions look up.
		Root<MyCabinetMenuBehaviour>(typeof(SelectCabinetSongsButtonBehaviour)).IsAlwaysActive = true;
		Root<SearchPanelBehaviour>().DownloadMoreTxtPrefab = Prefab<Text>().gameObject;
		Root<FiltersManagerBehaviour>();
		With(Root<DiscoverPanelBehaviour>(), d => { d.CategorySectionPrefab = Prefab<CategorySectionBehaviour>(); d.ScrollManager = Blank<DisablingScrollBehaviour>(); });
		Root<NavigationBarBehaviour>();
		// The tabs' panels that the start leaves closed: the screen manager closes them as it wakes (My Scores stays active), the start opens the first.
		UnityEngine.Object.FindObjectOfType<ScreenManager>(true).AllBasePanels = new PanelBase[] { UnityEngine.Object.FindObjectOfType<DiscoverPanelBehaviour>(true),
			UnityEngine.Object.FindObjectOfType<SearchPanelBehaviour>(true), UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>(true) };
		AccountPanels();
		MyScoresPanels(canvas);
		Connections();
		ProductPages();
		ShopParts(canvas);
	}

	/// <summary>My Scores' header (sort and view), folder panels (create, rename, copy or move, add scores), settings and all-purchases list.</summary>
	private static void MyScoresPanels(RectTransform canvas)
	{
		MyCabinetMenuBehaviour cabinet = UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>(true);
		ScoresHeaderBehaviour header = cabinet.Header = Shown<ScoresHeaderBehaviour>(cabinet.transform);
		(header.onSortingChanged = new ScoresHeaderBehaviour.CabinetSortEvent()).AddListener(cabinet.SetSortingType);
		(header.onViewChanged = new BoolUnityEvent()).AddListener(cabinet.OnViewModeChanged);
		header.SortButtons = Enum.GetValues<CABINET_SORTING>().Select(sorting => With(Shown<CabinetSortingButtonBehaviour>(header.transform), b => b.Sorting = sorting)).ToArray();
		// Its cells (a prefab each for scores and folders) are laid out in its own scroll.
		ScrollRect cells = ScrollOver(cabinet);
		(cabinet.ScrollManager = cells.gameObject.AddComponent<CabinetScrollManagerBehaviour>()).Scroll = cells;
		// The folder view has its own header; its rows are dragged by themselves (the pointer's move turned into the units of the shop canvas's scaler).
		ViewFolderPanelBehaviour folder = UnityEngine.Object.FindObjectOfType<ViewFolderPanelBehaviour>(true);
		(folder.Header, folder.MainCanvasScaler) = (Shown<ScoresHeaderBehaviour>(folder.transform), Scaler(canvas));
		// Its header lies across its top, above the rows, as tall as its main part (the code sizes it by that part); the search field (its placeholder text
		// in it) and the folder's name are among the header's controls, so none of them lies over the rows.
		folder.Header.MainPart = AcrossTop(Shown<RectTransform>(AcrossTop(folder.Header).transform));
		folder.SearchText = Shown<InputField>(folder.Header.transform);
		folder.SearchText.placeholder = folder.IFPlaceholder = Shown<Text>(folder.SearchText.transform);
		folder.FolderName = Shown<TMPro.TextMeshProUGUI>(folder.Header.transform);
		With(folder.CabinetItemInFolderPrefab.GetComponent<DraggableItemBehaviour>(), d => (d.MyRect, d.MyCabinetItem) = (d.GetComponent<RectTransform>(), d.GetComponent<CabinetItemBehaviour>()));
		// It is a screen in size with its scroll view over it (the code puts the scroll's top under the header); the viewport's pivot is at its top, so that
		// the content's y is 0 at the top (a drag's auto-scroll keeps it from 0 up); the rows, placed by their offsets from the content's top, span its width.
		(folder.Scroll = ScrollOver(folder)).viewport.pivot = Vector2.up;
		// Its scrollbar lies along the scroll's right edge.
		RectTransform scrollbar = (folder.Scroll.verticalScrollbar = Shown<Scrollbar>(folder.Scroll.transform)).GetComponent<RectTransform>();
		(scrollbar.anchorMin, scrollbar.anchorMax, scrollbar.pivot, scrollbar.sizeDelta) = (Vector2.right, Vector2.one, new Vector2(1, 0.5f), new Vector2(20, 0));
		AcrossTop(folder.CabinetItemInFolderPrefab);
		OnLoaded(() => AcrossTop(folder.CabinetFolderInFolderPrefab));
		FoldersManagerBehaviour folders = UnityEngine.Object.FindObjectOfType<FoldersManagerBehaviour>(true);
		folders.CreateFolderPanel = Blank<CreateFolderPanelBehaviour>();
		folders.RenameFolderPanel = Blank<RenameFolderPanelBehaviour>();
		folders.CopyToFolderPanel = Blank<CopyToFolderPanelBehaviour>();
		// A score line of the add-to-folder list: a toggle with its title.
		Shown<Text>((Blank<AddToFolderPanelBehaviour>().ScoreLinePrefab = Prefab<Toggle>()).transform);
		// The settings' auto-sync line switches with its toggle; so do the folder's settings' playlist and auto-play lines.
		MyScoresSettingsBehaviour settings = Blank<MyScoresSettingsBehaviour>();
		settings.AutoSynchToggleLine = ToggleLine(settings, settings.OnAutoSynchToggledHandler);
		FolderSettingsMenuBehaviour folderSettings = (FolderSettingsMenuBehaviour)(folder.SettingsMenu = Popup<FolderSettingsMenuBehaviour>(folder.transform));
		folderSettings.PlaylistToggleLine = ToggleLine(folderSettings, folderSettings.OnPlaylistModeToggledHandler);
		folderSettings.AutoplayToggleLine = ToggleLine(folderSettings, folderSettings.OnAutoplayToggledHandler);
		// All purchases: its import and delete buttons, its lines (a purchase, a folder), rows across its list's top.
		AllPurchasesPanelBehaviour purchases = Blank<AllPurchasesPanelBehaviour>();
		// Its lines manager builds the lines that come into its scroll's view.
		(purchases.LinesManager = (purchases.Scroll = ScrollOver(purchases)).gameObject.AddComponent<SynchronisationLinesManagerBehaviour>()).AllPurchasesPanel = purchases;
		purchases.ImportSelectedButton = Shown<ButtonColorDisableBehaviour>(purchases.transform);
		purchases.DeleteSelectedButton = Shown<ButtonColorDisableBehaviour>(purchases.transform);
		purchases.PurchaseLinePrefab = AcrossTop(Prefab<PurchaseLineBehaviour>());
		purchases.FolderSynchPrefab = AcrossTop(Prefab<FolderLineBehaviour>());
		OnLoaded(OwnParts);
	}

	/// <summary>A settings line of the owner that switches with its toggle: the handler hears the toggle's changes.</summary>
	private static FolderSettingsToggleLineBehaviour ToggleLine(Component owner, UnityAction<bool> onToggled)
	{
		FolderSettingsToggleLineBehaviour line = Shown<FolderSettingsToggleLineBehaviour>(owner.transform);
		Toggle toggle = Shown<Toggle>(line.transform);
		line.AdvancedToggle = toggle.gameObject.AddComponent<GameObjectToggleBehaviour>();
		toggle.onValueChanged.AddListener(onToggled);
		return line;
	}

	/// <summary>
	/// The shop's parts that the placeholders close at the scene's root but that their owners show as their own: My Scores' and Discover's banners
	/// (the banner manager's My Scores banner is the cabinet's), the copy panel's My Scores line, the instrument pickers' grids of options,
	/// the search panel's header and collections toggle, the layouts of My Scores' and the folder's settings, the all-purchases select-all box, the preloaders' spinners.
	/// </summary>
	private static void OwnParts()
	{
		MyCabinetMenuBehaviour scores = UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>(true);
		Parts(scores, nameof(scores.FreeTrialBanner), nameof(scores.CountdownBanner));
		UnityEngine.Object.FindObjectOfType<BannerManagerBehaviour>(true).CabinetBanner = scores.FreeTrialBanner;
		Parts(UnityEngine.Object.FindObjectOfType<DiscoverPanelBehaviour>(true), nameof(DiscoverPanelBehaviour.CountdownBanner));
		CopyToFolderPanelBehaviour copy = (CopyToFolderPanelBehaviour)UnityEngine.Object.FindObjectOfType<FoldersManagerBehaviour>(true).CopyToFolderPanel;
		Parts(copy, nameof(copy.CabinetCopyMoveLine));
		Parts(copy.CabinetCopyMoveLine, nameof(ChooseFolderLineBehaviour.ImageChecker));
		foreach (SelectInstrumentControllerBehaviour picker in UnityEngine.Object.FindObjectsOfType<SelectInstrumentControllerBehaviour>(true))
		{
			Parts(picker, nameof(picker.ContainerLayout), nameof(picker.Grid));
		}
		SearchPanelBehaviour search = UnityEngine.Object.FindObjectOfType<SearchPanelBehaviour>(true);
		Parts(search, nameof(search.Header), nameof(search.CollectionsOnlyToggle));
		Parts(UnityEngine.Object.FindObjectOfType<MyScoresSettingsBehaviour>(true), nameof(MyScoresSettingsBehaviour.MyLayoutBuilder), nameof(MyScoresSettingsBehaviour.MyContentFitter));
		Parts(UnityEngine.Object.FindObjectOfType<FolderSettingsMenuBehaviour>(true), nameof(FolderSettingsMenuBehaviour.ScrollableConent), nameof(FolderSettingsMenuBehaviour.ItemsLayoutBuilder));
		Parts(UnityEngine.Object.FindObjectOfType<AllPurchasesPanelBehaviour>(true), nameof(AllPurchasesPanelBehaviour.SelectAllChecker));
		// A preloader's spinner (its pictures blank) turns on it, the profile's on the profile.
		foreach (ImagePreloaderBehaviour spinner in UnityEngine.Object.FindObjectsOfType<ImagePreloaderBehaviour>(true).Where(s => s.TexturesToShow is { Count: 0 }))
		{
			spinner.TexturesToShow.Add(new Texture2D(64, 64));
		}
		foreach (PreloaderWithDelayBehaviour preloader in UnityEngine.Object.FindObjectsOfType<PreloaderWithDelayBehaviour>(true).Where(p => p.MyImagePreloaderBehaviourWithAphaLimit != null))
		{
			Parts(preloader, nameof(preloader.MyImagePreloaderBehaviourWithAphaLimit));
		}
		Parts(UnityEngine.Object.FindObjectOfType<ProfilePanelBehaviour>(true), nameof(ProfilePanelBehaviour.MainPreloaderAnimation));
	}

	/// <summary>
	/// The account's panels: the sign-in and registration panel (the login panel of the shop and the screens, the welcome panel's
	/// targets) with its devices list, the onboarding steps, and the profile with its pickers and teacher verification.
	/// </summary>
	private static void AccountPanels()
	{
		ShopBehaviour shop = UnityEngine.Object.FindObjectOfType<ShopBehaviour>(true);
		ScreenManager screens = UnityEngine.Object.FindObjectOfType<ScreenManager>(true);
		// Discover's picker chooses the shop's instrument: it has its own, apart from the user's.
		With(UnityEngine.Object.FindObjectOfType<DiscoverPanelBehaviour>(true), d => (d.SelectInstrumentPanel ??= Blank<SelectInstrumentPanelBehaviour>()).Controller ??= Blank<SelectInstrumentControllerBehaviour>());
		AuthenticationPanelBehaviour auth = Blank<AuthenticationPanelBehaviour>(typeof(Animator));
		shop.LoginPanel = screens.LoginPanel = auth;
		RegistrationInfoBehaviour welcome = shop.WelcomeRegisterPanel.GetComponent<RegistrationInfoBehaviour>();
		welcome.LoginPanel = welcome.RegistrationPanel = auth.GetComponent<Animator>();
		// Its translated hint, and its social buttons (on desktop they open the web sign-in).
		(auth.MessageText = Shown<Text>(auth.transform)).gameObject.AddComponent(typeof(ShopBehaviour).Assembly.GetType("TranslateBehaviour")); // the launcher has one too
		auth.googleButton = SocialButton(auth, () => auth.OnLoginByGoogle());
		auth.facebookButton = SocialButton(auth, () => auth.OnLoginWithFacebook());
		auth.appleButton = SocialButton(auth, () => auth.OnLoginByApple(false));
		// The devices list (also the profile's and the start check's): a line per device, its button removes it.
		Blank<ActiveDevicesPanelBehaviour>().DeviceLinePrefab = Prefab<TextWrapperBehaviour>(typeof(Button));
		// Onboarding: instrument, level, styles, then the registration is completed.
		SelectInstrumentOnBoardingPanelBehaviour onboarding = Blank<SelectInstrumentOnBoardingPanelBehaviour>();
		shop.ContinueRegistrationPanel = auth.RegistrationInstrumentPanel = onboarding;
		onboarding.Controller = InstrumentPicker(onboarding, onboarding.UpdateSubInstrument);
		SelectUserLevelOnBoardingPanelBehaviour level = Blank<SelectUserLevelOnBoardingPanelBehaviour>();
		onboarding.SelectUserLevel = level;
		level.SelectLevelController = LevelPicker(level, level.OnUselLevelChanged);
		Blank<SelectStylesPanelBehaviour>();
		Root<CompleteRegistrationBehaviour>();
		// The profile: the user's instrument and level pickers, its subscription block (fitted to its text), teacher verification.
		ProfilePanelBehaviour profile = screens.Profile = Blank<ProfilePanelBehaviour>();
		profile.SubscriptionContainer = Shown<SoloChildContentFitter>(profile.transform).gameObject;
		// Its device rows are laid out in their container.
		profile.ActiveDevicesContainer = (profile.ActiveDevicesLayoutBuilder = Shown<LayoutBuilderBehaviour>(profile.transform)).GetComponent<RectTransform>();
		SelectInstrumentPanelBehaviour instrument = Blank<SelectInstrumentPanelBehaviour>();
		profile.SelectInstruemntPanel = instrument;
		instrument.Controller = InstrumentPicker(instrument, instrument.UpdateSubInstrument);
		SelectUserLevelProfilePanelBehaviour userLevel = Blank<SelectUserLevelProfilePanelBehaviour>();
		profile.SelectUserLevelPanel = userLevel;
		userLevel.SelectLevelController = LevelPicker(userLevel, userLevel.OnUselLevelChanged);
		profile.TeacherVerificationPanel = UnityEngine.Object.FindObjectOfType<SettingsManagerBehaviour>(true).TeacherVerificationPanel
			= UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>(true).TeacherVerificationPanel = Blank<TeacherVerificatorBehaviour>();
		// The open profile shows the user's new instrument and level.
		OnLoaded(() =>
		{
			SettingsManagerBehaviour settings = UnityEngine.Object.FindObjectOfType<SettingsManagerBehaviour>(true);
			settings.onUserInstrumentChanged.AddListener(profile.OnInstrumentChanged);
			settings.onUserLevelChanged.AddListener(profile.OnLevelChanged);
		});
	}

	private static RectTransform SocialButton(PanelBase panel, UnityAction onClick)
	{
		Button button = Shown<Button>(panel.transform);
		button.onClick.AddListener(onClick);
		return button.GetComponent<RectTransform>();
	}

	/// <summary>The user's instrument picker in its panel: its choice reaches the panel.</summary>
	private static SelectInstrumentControllerBehaviour InstrumentPicker(PanelBase panel, UnityAction<int, int, bool> onSelected)
	{
		SelectInstrumentControllerBehaviour picker = Shown<SelectInstrumentControllerBehaviour>(panel.transform);
		picker.InstrumentType = SelectInstrumentControllerBehaviour.InstrumentSelectType.Profile;
		(picker.onSelectedEvent = new SelectInstrumentControllerBehaviour.UnitySelectEvent()).AddListener(onSelected);
		return picker;
	}

	/// <summary>The user's level picker in its panel: a button per level it offers (the skill levels, then teacher), named in the app's language; its choice reaches the panel.</summary>
	private static SelectUserLevelControllerBehaviour LevelPicker(PanelBase panel, UnityAction<int> onSelected)
	{
		SelectUserLevelControllerBehaviour picker = Shown<SelectUserLevelControllerBehaviour>(panel.transform);
		(picker.onSelectedEvent = new IntUnityEvent()).AddListener(onSelected);
		picker.Buttons = new[] { UserLevel.Beginner, UserLevel.Intermediate, UserLevel.Advanced, UserLevel.Virtuoso, UserLevel.Teacher }.Select(id =>
		{
			LevelButtonRedesignBehaviour button = Shown<LevelButtonRedesignBehaviour>(picker.transform);
			button.Id = (int)id;
			(button.MyText = Shown<Text>(button.transform)).text = UserLevelDataConverter.GetUserLevelName((int)id);
			Clicks(button.gameObject, button.OnClick);
			return (SelectOptionButtonBehaviour)button;
		}).ToList();
		return picker;
	}

	/// <summary>
	/// The profile's connections: the list (its line prefab a button with its name), the invitation panel with its name and email fields,
	/// the connection's details (its rename field); the cabinet's popups of shared content (the managed list, its invitation popup, the new-content notice).
	/// </summary>
	private static void Connections()
	{
		MyConnectionsPanelBehaviour connections = Blank<MyConnectionsPanelBehaviour>();
		connections.InvitationsPanel = Blank<InvitationsPanelBehaviour>();
		connections.ConnectionDetailsPanel = Blank<ConnectionDetailsPanelBehaviour>();
		MyCabinetMenuBehaviour cabinet = UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>();
		cabinet.ManageSharedContentPopUP = Blank<Animator>(typeof(ManageSharedContentPanelBehaviour));
		ManageSharedContentPanelBehaviour managed = cabinet.ManageSharedContentPopUP.GetComponent<ManageSharedContentPanelBehaviour>();
		ManagedUserLineBehaviour line = managed.ManagedUserLinePrefab = Prefab<ManagedUserLineBehaviour>();
		line.MyRect = line.GetComponent<RectTransform>(); // a line is placed by its own rect
		// Edit mode's top text and the invitation's placeholders: labels translated in students mode, set in colleagues mode.
		managed.EditModeTopBlockerStudentText = Label((managed.EditModeTopBlocker = Shown<RectTransform>(managed.transform).gameObject).transform, "Rename or remove your students").gameObject;
		cabinet.SendStudentInvitationsPopUP = Blank<Animator>(typeof(SendInvitationPanelBehaviour));
		SendInvitationPanelBehaviour invitation = managed.SendInvitationsPanel = cabinet.SendStudentInvitationsPopUP.GetComponent<SendInvitationPanelBehaviour>();
		(invitation.NamePlaceholder, invitation.EmailPlaceholder) = (Label(invitation.transform, "Student's name"), Label(invitation.transform, "Student's email"));
		cabinet.NewSharedContentPopUp = Blank<Animator>(typeof(NewSharedConentPopUpBehaviour));
		OnLoaded(ConnectionLists);
	}

	/// <summary>
	/// Each connections list is laid out by the layout builder on its content (it adds the lines to itself), a connection line is a button,
	/// the invitation's name and email fields and the details' rename field are parts of their panels. Done once the placeholders are in:
	/// a layout builder, text wrapper or input field that the builder made would be handed to every empty field of its type.
	/// </summary>
	private static void ConnectionLists()
	{
		MyConnectionsPanelBehaviour connections = UnityEngine.Object.FindObjectOfType<MyConnectionsPanelBehaviour>(true);
		connections.Content = Part(connections.MyLayoutBuilder, connections.transform);
		connections.ConnectionLinePrefab.gameObject.AddComponent<Button>();
		ConnectionDetailsPanelBehaviour details = connections.ConnectionDetailsPanel;
		details.MyContent = details.MyScroll.content = Part(details.MyLayoutBuilder, details.MyScroll.viewport);
		Part(details.EditNameIF, details.transform);
		Part(connections.InvitationsPanel.NameIF, connections.InvitationsPanel.transform);
		Part(connections.InvitationsPanel.EmailIF, connections.InvitationsPanel.transform);
	}

	/// <summary>The placeholder made a shown part of its panel, under the given parent.</summary>
	private static RectTransform Part(Component placeholder, Transform parent)
	{
		placeholder.transform.SetParent(parent, false);
		placeholder.gameObject.SetActive(true);
		return placeholder.GetComponent<RectTransform>();
	}

	/// <summary>The shop's other parts: the notification manager, the promo code popup, discover's instrument picker; discover's rows (a category row lays out its own banners), the section panel and the search panel, each in its own layout or grid.</summary>
	private static void ShopParts(RectTransform canvas)
	{
		UnityEngine.Object.FindObjectOfType<ShopBehaviour>(true).NotificationManager = Root<NotificationManagerBehaviour>();
		DiscoverPanelBehaviour discover = UnityEngine.Object.FindObjectOfType<DiscoverPanelBehaviour>(true);
		RedeemCodePanelBehaviour redeem = Popup<RedeemCodePanelBehaviour>(canvas);
		// Discover's and the music-theory tab's instrument picker (the profile has another): its choice sets the shop instrument.
		SelectInstrumentPanelBehaviour pick = discover.SelectInstrumentPanel = Blank<SelectInstrumentPanelBehaviour>();
		pick.Controller = Shown<SelectInstrumentControllerBehaviour>(pick.transform);
		pick.Controller.InstrumentType = SelectInstrumentControllerBehaviour.InstrumentSelectType.Search;
		(pick.Controller.onSelectedEvent = new SelectInstrumentControllerBehaviour.UnitySelectEvent()).AddListener(pick.UpdateSubInstrument);
		OnLoaded(() =>
		{
			// The profile's redeem button opens the promo code popup; the music-theory tab's instrument button, the shop's picker.
			ScreenManager screens = UnityEngine.Object.FindObjectOfType<ScreenManager>(true);
			(screens.Profile.RedeemCodePanel, screens.MusicTheory.SelectInstrumentPanel) = (redeem, pick);
			Parts(discover, "layout");
			Parts(discover.CategorySectionPrefab, "Layout");
			Parts(discover.SectionPanel, nameof(discover.SectionPanel.grid));
			// The search panel: its field (typing searches), its collections toggle (a flip searches), its scroll and its own results grid.
			SearchPanelBehaviour search = UnityEngine.Object.FindObjectOfType<SearchPanelBehaviour>(true);
			Parts(search, nameof(search.SearchInput), nameof(search.SongsScroll), nameof(search.CustomGrid));
			search.SearchInput.Input.onValueChanged.AddListener(_ => search.OnKeywordValueChangedHandler());
			search.CollectionsOnlyToggle.onValueChanged.AddListener(search.OnCollectionsToggled);
			// Its filters panel lists the filters' rows, a choice each, that the filters manager fills and hears the clicks of.
			FilterLineScrollBehaviour lines = search.FiltersManager.FilterLines;
			Part(lines, search.FiltersPanel.transform);
			(lines.IsManualViewItemHeight, lines.ViewItemHeight, lines.Scroll.viewport.sizeDelta) = (true, 100, new Vector2(600, 1080));
			lines.OnCreated.AddListener(search.FiltersManager.OnFilterLineCreated);
			lines.OnRemoved.AddListener(search.FiltersManager.OnFilterLineRemoved);
			// Its banner slots (a picture each; a click searches with the banner's filters).
			search.Banners = Enumerable.Range(0, 3).Select(i =>
			{
				BannerBehaviour banner = Shown<BannerBehaviour>(search.transform);
				banner.Image = banner.gameObject.AddComponent<RawImage>();
				Clicks(banner.gameObject, () => search.OnBannerClick(banner));
				return banner;
			}).ToArray();
			// The bottom banners: discover's is the banner manager's discover slot; the countdown sales show on discover and my scores, each banner on its own screen.
			BannerManagerBehaviour banners = UnityEngine.Object.FindObjectOfType<BannerManagerBehaviour>(true);
			Parts(discover, nameof(discover.BottomBanner));
			banners.DiscoverBottomBanner = discover.BottomBanner;
			MyCabinetMenuBehaviour scores = UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>(true);
			banners.CountdownBanners = new[] { discover.CountdownBanner, scores.CountdownBanner };
			(discover.CountdownBanner.Location, scores.CountdownBanner.Location) = (UILocation.Discover, UILocation.MyScores);
			// A new shop instrument (music theory or another) switches the navigation's tabs, discover asks for its sections, and the search reloads (at its next opening when hidden).
			UnityEvent instrumentChanged = UnityEngine.Object.FindObjectOfType<SettingsManagerBehaviour>(true).onShopInstrumentChanged;
			instrumentChanged.AddListener(UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>(true).OnShopInstrumentChanged);
			instrumentChanged.AddListener(discover.Refresh);
			instrumentChanged.AddListener(() => search.ReloadShop(true));
		});
	}

	private static void ProductPages()
	{
		ScreenManager screens = UnityEngine.Object.FindObjectOfType<ScreenManager>(true);
		screens.ScoreMasterpieceProductPage = ProductPage(ShopStateBehaviour.ScoreType.Regular);
		screens.BundleMasterpieceProductPage = ProductPage(ShopStateBehaviour.ScoreType.Bundle);
		screens.BandMasterpieceProductPage = ProductPage(ShopStateBehaviour.ScoreType.Bands);
		OnLoaded(() => MusicTheoryBundles(screens));
		FreeTrialPopup(screens.UniversalPopup.transform.parent);
	}

	/// <summary>
	/// The search panel's free-trial popup (its own animator, its buttons take the trial or close it) and the bundle popup that opens it:
	/// its buttons go premium, buy, share, wishlist or close; the band popup over which it opens is its opener.
	/// </summary>
	private static void FreeTrialPopup(Transform canvas)
	{
		TriggerPanelBase trial = Popup<TriggerPanelBase>(canvas, typeof(FreeTrialPopupBehaviour), typeof(Animator));
		UnityEngine.Object.FindObjectOfType<SearchPanelBehaviour>(true).FreeTrialPopup = trial;
		typeof(PanelBase).GetField("animator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(trial, trial.GetComponent<Animator>());
		FreeTrialPopupBehaviour popup = trial.GetComponent<FreeTrialPopupBehaviour>();
		(trial.onOpened = new UnityEvent()).AddListener(popup.OnOpened);
		(trial.onClosed = new UnityEvent()).AddListener(popup.OnClosed);
		Shown<Button>(trial.transform).onClick.AddListener(popup.OnCloseClick);
		OpenedBundlePopupBehaviour bundle = Popup<OpenedBundlePopupBehaviour>(canvas, typeof(Animator));
		(bundle.OpenedSongPopUp = Popup<OpenedSongPopupBehaviour>(canvas, typeof(Animator))).BundlePopup = bundle.GetComponent<Animator>();
		Button premium = Shown<Button>(bundle.transform);
		premium.onClick.AddListener(bundle.OnGoPremiumClick);
		bundle.GoPremiumText = Shown<Text>(premium.transform);
		Clicks(bundle.ShareButton = Shown<Button>(bundle.transform).gameObject, bundle.OnShareClick);
		(bundle.WishlistToggle = Shown<Toggle>(bundle.transform)).onValueChanged.AddListener(_ => bundle.OnWishlistClick());
		Shown<Button>(bundle.transform).onClick.AddListener(bundle.ClosePopup);
		OnLoaded(() =>
		{
			Clicks(popup.BottomGoPremiumButton.gameObject, popup.OnBuySubscriptionClick);
			Parts(bundle, nameof(bundle.SongDetailsRescaler));
			Clicks(bundle.SongDetailsRescaler.BuyButton.gameObject, bundle.OnBuyButtonClick);
		});
	}

	/// <summary>
	/// The music-theory panel's bundle cells are laid out in its grid, which holds them; the bundle's details popup lays out its own parts,
	/// its composer picture and its score lines' covers fade in on their own images.
	/// </summary>
	private static void MusicTheoryBundles(ScreenManager screens)
	{
		MusicTheoryPanelBehaviour theory = screens.MusicTheory;
		Parts(theory, nameof(theory.MainLayoutBuilder), nameof(theory.MTBundlesGrid));
		theory.MTBundlesContainer = theory.MTBundlesGrid.GetComponent<RectTransform>();
		MusicTheoryDetailsPopupBehaviour details = screens.MusicTheoryBundlePreviewPopup;
		Parts(details, nameof(details.MainLayoutBuilder), nameof(details.LevelsLayoutBuilder0), nameof(details.LevelsLayoutBuilder1), nameof(details.InfoBubble),
			nameof(details.BottomButtonsLayoutBuilder), nameof(details.ComposerImage));
		foreach (RawImageFadeInBehaviour image in new[] { details.ComposerImage, details.SongLinePrefab.Cover })
		{
			image.MyRawImage = image.GetComponent<RawImage>();
		}
	}

	private static MasterpieceProductPanelBehaviour ProductPage(ShopStateBehaviour.ScoreType type)
	{
		MasterpieceProductPanelBehaviour page = Blank<MasterpieceProductPanelBehaviour>();
		OnLoaded(() =>
		{
			Parts(page, nameof(page.MasterpiecePanel), nameof(page.ProductPagePanel), nameof(page.LeftScrollLayout), nameof(page.LeftPreloader));
			MasterpiecePanelBehaviour master = page.MasterpiecePanel;
			ProductPagePanelBehaviour product = page.ProductPagePanel;
			master.IsCombinedPanel = product.IsCombinedPanel = true;
			product.ScoreType = type;
			// One name and picture on the page: the masterpiece part fills the score page's own.
			master.ComposerNameText = product.ComposerName;
			master.SongNameText = product.SongName;
			master.BundleNameText = product.CombinedName;
			master.Image = product.SongImage;
			master.onSelectedShoppingItemChanged.AddListener(page.OnMasterpieceSelectorsChanged);
			// The piece's selectors (sub-instrument, arrangement, level): each lays out copies of its selector prefab, a label with a toggle, in its toggle group (one choice).
			Parts(master, nameof(master.SelectorsLayout), nameof(master.SubInstrumentSelectorGroup), nameof(master.ArrangementSelectorGroup), nameof(master.LevelSelectorGroup),
				nameof(master.FreeScoreMarker), nameof(master.ViewDetailsButton), nameof(master.BottomPanelFitter));
			foreach (MasterpieceSelectorGroupBehaviour group in new[] { master.SubInstrumentSelectorGroup, master.ArrangementSelectorGroup, master.LevelSelectorGroup })
			{
				Parts(group, nameof(group.Layout));
				group.SelectorToggleGroup = Shown<ToggleGroup>(group.transform);
				group.onSelectionChanged.AddListener(_ => master.UpdateSelectedSong());
				group.SelectorPrefab.AdvancedToggle = Shown<GameObjectToggleBehaviour>(group.SelectorPrefab.transform);
			}
			Parts(product, nameof(product.LocalPreloader), nameof(product.Header), nameof(product.HeaderTopPart), nameof(product.ButtonsGroup), nameof(product.ContentCollapsed),
				nameof(product.ContentExpanded), nameof(product.BundleLinesLayout), nameof(product.PPBottomButtons));
			// The score's details: their layouts, and the features list (its title and feature rows in the layout's own container).
			ProductPageDetailsBigBehaviour details = product.ContentExpanded;
			details.ProductPage = product;
			Parts(details, nameof(details.MainLayoutBuilder), nameof(details.InfoBlockLayoutBuilder), nameof(details.ConductorBlock), nameof(details.LeftSideLayoutBuilder),
				nameof(details.RightSideLayoutBuilder), nameof(details.FeaturesLayoutBuilder), nameof(details.TagsText), nameof(details.InBundlesLayoutBuilder), nameof(details.CreditsLayoutBuilder));
			details.FeaturesContainer = details.FeaturesLayoutBuilder.gameObject;
			details.FeaturesTitle.transform.SetParent(details.FeaturesLayoutBuilder.transform, false);
			// The page's controls: the wishlist toggle, the bottom buttons (subscribe, buy, add) and the preview button (the masterpiece part plays on the page's own), which shows its progress on a ring.
			(product.WishlistToggle = Shown<GameObjectToggleBehaviour>(product.transform)).NativeToggle.onValueChanged.AddListener(_ => product.OnWishlistClick());
			ProductPageBottomButtonsBehaviour bottom = product.PPBottomButtons;
			bottom.ProductPage = product;
			Clicks(bottom.GoPremiumButton, bottom.OnGoPremiumClick);
			Clicks(bottom.BuyButton, bottom.OnBuyButtonClick);
			Clicks(bottom.DownloadButton, bottom.OnDownloadButtonClick);
			Parts(product, nameof(product.AudioStreamButton));
			AudioStreamButtonWithProgressBehaviour audio = master.AudioStreamButton = product.AudioStreamButton;
			CircleProgressBarBehaviour ring = Shown<CircleProgressBarBehaviour>(audio.transform);
			ring.fillImage = ring.gameObject.AddComponent<Image>();
			audio.ProgressBar = ring;
			Clicks(audio.gameObject, audio.OnClick);
		});
		return page;
	}

	/// <summary>Wiring that needs the scene's placeholders: done once the scene has loaded (a scene file has both at once).</summary>
	private static void OnLoaded(Action wire)
	{
		UnityAction<Scene, LoadSceneMode> once = null;
		once = (scene, mode) =>
		{
			SceneManager.sceneLoaded -= once;
			wire();
		};
		SceneManager.sceneLoaded += once;
	}

	/// <summary>The object becomes a button whose click reaches the handler.</summary>
	private static void Clicks(GameObject target, UnityAction onClick) => (target.GetComponent<Button>() ?? target.AddComponent<Button>()).onClick.AddListener(onClick);

	/// <summary>The owner's own objects for the named fields (the placeholders made for them) become its shown parts, under it.</summary>
	private static void Parts(Component owner, params string[] fields)
	{
		foreach (string name in fields)
		{
			Part((Component)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner), owner.transform);
		}
	}

	public static void ChooseLevel()
	{
		Root<BasicObjects>();
		With(Root<ChooseLevelControllerBehaviour>(), c =>
		{
			// The levels' buttons (a prefab with its number and name) are laid out in a grid.
			c.ScrollViewContent = Shown<GridLayoutGroup>(null).GetComponent<RectTransform>();
			c.ScoreButtonPrefab = Prefab<ChooseLevelButtonBehaviour>();
			c.ScoreButtonPrefab.NumberTextField = Shown<Text>(c.ScoreButtonPrefab.transform);
			c.ScoreButtonPrefab.NameTextField = Shown<Text>(c.ScoreButtonPrefab.transform);
		});
	}

	/// <summary>The studio (Studio, StudioPhoneNew and the page mode StudioPage).</summary>
	public static void Studio()
	{
		Root<BasicObjects>();
		// The score view: a scroller across the studio's canvas (less the menu at its top), whose content holds the score lines, with the cursor and the loop brackets drawn over them.
		// The score is measured from its bottom left: the content's y from the bottom of the scroller (its own viewport), a line's, a measure's and an annotation's from the content's bottom left.
		RectTransform view = SceneCanvas();
		ScrollRect scroller = Stretched(Shown<ScrollRect>(view), new Vector2(0, -200));
		RectTransform scores = scroller.content = Shown<RectTransform>(scroller.viewport = scroller.GetComponent<RectTransform>());
		(scroller.viewport.pivot, scores.anchorMin, scores.anchorMax, scores.pivot) = (Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
		RectTransform cursor = Shown<Image>(scores).rectTransform;
		LoopBracketBehaviour loopOpen = Shown<LoopBracketBehaviour>(scores), loopClose = Shown<LoopBracketBehaviour>(scores);
		// In scroll mode (the Studio scene) the score lines are loaded as they scroll into view.
		PagingImageLoaderBehaviour lines = SceneManager.GetActiveScene().name == "StudioPage" ? null : scores.gameObject.AddComponent<PagingImageLoaderBehaviour>();
		if (lines != null)
		{
			lines.ScoresScroller = scroller;
			lines.ScoresScrollerTransform = scroller.GetComponent<RectTransform>();
			lines.ScoresContainerTransform = scores;
			lines.ScoreLineImagePrefab = Prefab<RawImage>().rectTransform;
			lines.MeasureButtonPrefab = Prefab<Button>(typeof(MeasureButtonBehaviour), typeof(CanvasGroup));
			lines.ScoreLineImagePrefab.pivot = lines.MeasureButtonPrefab.GetComponent<RectTransform>().pivot = Vector2.zero;
		}
		// The page view is the page mode's alone: in scroll mode the studio shows the scroll view.
		PScrollerBehaviour pages = StudioInitializerBehaviour.PPagingOn ? PageView(view, cursor, loopOpen, loopClose) : null;
		// The popup manager starts before the initializer, which opens a first visit's guide once the popups are closed.
		Root<PopupInitializerBehaviour>().DefaultStudioPopup = Popup<Canvas>(SceneCanvas(), typeof(DefaultStudioPopupBehaviour));
		With(Root<StudioInitializerBehaviour>(), s =>
		{
			s.AnnotationManager = Root<AnnotationsManagerBehaviour>();
			s.ScoresScroller = scroller.GetComponent<RectTransform>();
			s.ScoresContainer = scores;
			s.Cursor = cursor;
			s.LoopBracketOpen = loopOpen.GetComponent<RectTransform>();
			s.LoopBracketClose = loopClose.GetComponent<RectTransform>();
			s.PScroller = pages;
			s.PagingImageLoader = lines;
			s.ChooseAccompanimentScrollView = Shown<ScrollRect>(null).gameObject.AddComponent<ScrollViewRenderRequesterBehaviour>().GetComponent<RectTransform>();
			// The popups' rows (a prefab with its label) go into their shown containers.
			s.ChooseInPopUpButtonPrefab = Prefab<Button>(typeof(ChooseInPopUpButtonBehaviour));
			Shown<Text>(s.ChooseInPopUpButtonPrefab.transform);
			s.ChooseAccompanimentContainer = Shown<RectTransform>(null);
			s.SongRatingPopUpCanvas = Blank<Canvas>(typeof(SongReviewPopUpBehaviour));
		});
		With(Root<StudioPlayerBehaviour>(), p =>
		{
			p.ScoresScroller = scroller;
			p.ScoresContainer = scores;
			p.Cursor = cursor;
			p.LoopBracketOpen = loopOpen.GetComponent<RectTransform>();
			p.LoopBracketClose = loopClose.GetComponent<RectTransform>();
			p.PScroller = pages;
			// The accompaniment button shows the chosen accompaniment's name on its label.
			Shown<Text>((p.ChooseAccompanimentButton = Shown<Button>(null)).transform);
			// The play guide, a popup of the studio's canvas: a page per pin, slid sideways in its slider (a page wide); its exit button closes it.
			GuidePlayPhoneBehaviour guide = (p.GuidePopUp = Popup<Canvas>(view, typeof(GuidePlayPhoneBehaviour))).GetComponent<GuidePlayPhoneBehaviour>();
			guide.ExitButton = Shown<PopUpCanvasBackgroundButton>(guide.transform);
			Clicks(guide.ExitButton.gameObject, guide.ExitButton.OnClick);
			guide.Pins = Enumerable.Range(0, 3).Select(i => Shown<Image>(guide.transform)).ToArray();
			guide.ActivePin = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
			guide.InactivePin = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
			guide.TabletExtraStuff = Shown<RectTransform>(guide.transform).gameObject;
			(guide.Slider = Shown<RectTransform>(guide.transform)).sizeDelta = new Vector2(800, 600);
		});
		With(Root<VisualInstrumentsManagerBehaviour>(), v =>
		{
			BlankTextures(v, 12);
			v.RecordButtonText = Blank<Text>().rectTransform;
			// The visual piano (a prefab): its keyboard pictures and its white and black key prefabs.
			VisualPianoBehaviour piano = v.VisualPianoPrefab = Prefab<VisualPianoBehaviour>();
			piano.VisualKeyboardEasy = new Texture2D(1496, 200);
			piano.VisualKeyboardNormal = new Texture2D(1496, 200);
			piano.VisualKeyboardFull = new Texture2D(1496, 200);
			piano.KeyPrefab = Prefab<VisualPianoKeyBehaviour>().GetComponent<RectTransform>();
			piano.BlackKeyPrefab = Prefab<VisualPianoKeyBehaviour>().GetComponent<RectTransform>();
			VisualSettings(v, view);
		});
		Root<StudioMenuBehaviour>(typeof(Canvas));
		PlayerControls(UnityEngine.Object.FindObjectOfType<StudioPlayerBehaviour>(true), view);
		VisualInstruments(UnityEngine.Object.FindObjectOfType<VisualInstrumentsManagerBehaviour>(true), view);
		Root<PrintingManagerBehaviour>();
		Root<WebCameraManagerBehaviour>();
		Root<TomContestControllerBehaviour>();
		OtherPlayers(UnityEngine.Object.FindObjectOfType<StudioMenuBehaviour>(), UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().AnnotationManager);
		Annotations(scroller);
		Recording(UnityEngine.Object.FindObjectOfType<StudioPlayerBehaviour>());
	}

	/// <summary>
	/// The studio's annotation and printing parts: the sheet list's rows (with delete, share and copy) and its popups, the drawing and text
	/// surfaces over the score with the tools' colours and sizes, the comment box panel, the annotate panel's stamps, the prefabs of a stamp,
	/// stroke, text and comment box, and the print container with its camera and canvas and the printing popups.
	/// </summary>
	private static void Annotations(ScrollRect scroller)
	{
		PopupInitializerBehaviour popups = UnityEngine.Object.FindObjectOfType<PopupInitializerBehaviour>();
		RectTransform canvas = (RectTransform)popups.DefaultStudioPopup.transform.parent;
		StudioInitializerBehaviour s = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
		AnnotationsManagerBehaviour m = s.AnnotationManager;
		StudioMenuBehaviour menu = m.StudioMenu = UnityEngine.Object.FindObjectOfType<StudioMenuBehaviour>();
		menu.CurrentState = STUDIO_MENUS.Main; // the studio opens in its main menu
		// The menu is a canvas of its own (the menu camera's) as many units across as the score view: its tools' panels show hanging from its top, over the score (a stamp is dragged down from there onto it).
		Scaler(menu, SETTINGS.CAMERA_SCREEN_WIDTH);
		m.MainCanvas = s.MainCanvasScaler.GetComponent<Canvas>(); // the studio's canvas, whose scaler the placed stamps and comment boxes read
		(m.ScoresContainer, m.ScoresScroller, menu.ScoresScroller, m.PScroller, m.PagingImageLoader) = (scroller.content, scroller.GetComponent<RectTransform>(), scroller, s.PScroller, s.PagingImageLoader);
		// The score view fills the screen's canvas (unless it is in one already): what lies in view gets its objects.
		if (m.ScoresScroller.parent == null)
		{
			m.ScoresScroller.SetParent(SceneCanvas(), false);
			(m.ScoresScroller.anchorMin, m.ScoresScroller.anchorMax, m.ScoresScroller.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
		}
		// A sheet's row: its name, the share line, and its delete, share and copy buttons.
		ChooseInPopUpButtonBehaviour row = s.ChooseInPopUpButtonPrefab.GetComponent<ChooseInPopUpButtonBehaviour>();
		row.NameTxt = row.GetComponentInChildren<Text>(true);
		(row.DeleteButton, row.ShareButton, row.CopyButton) = (Shown<Button>(row.transform).gameObject, Shown<Button>(row.transform).gameObject, Shown<Button>(row.transform).gameObject);
		// The sheet list, opened by its button: the rows go into its scroll view's content, a part of the popup (a row's click closes the popup it is in).
		s.ChooseAnnotationsPopUpCanvas = Popup<Canvas>(canvas);
		Clicks((s.ChooseAnnotationsButton = Shown<RectTransform>(s.transform)).gameObject, () => popups.OpenPopup(s.ChooseAnnotationsPopUpCanvas));
		ScrollRect sheets = Shown<ScrollRect>(s.ChooseAnnotationsPopUpCanvas.transform);
		s.ChooseAnnotationsScrollView = sheets.GetComponent<RectTransform>();
		s.ChooseAnnotationsContainer = sheets.content = Shown<RectTransform>(sheets.viewport = Shown<RectTransform>(sheets.transform));
		// The delete confirmation: its button deletes the sheet and closes it (by its background).
		ClosingButton(s.DeleteAnnotationSheetPopUpCanvas = Popup<Canvas>(canvas), s.OnDeleteAnnotationSheetButtonClick);
		// The new sheet's popup: its name field, its background (which closes it) and its save button.
		m.CreateAnnotationPopUpCanvas = Popup<Canvas>(canvas);
		GameObject background = Shown<PopUpCanvasBackgroundButton>(m.CreateAnnotationPopUpCanvas.transform).gameObject;
		Shown<Button>(m.CreateAnnotationPopUpCanvas.transform).onClick.AddListener(() => m.OnCreateAnnotationSheetSaveButtonClick(background));
		(m.CreateAnnotationSheetButton = Shown<Button>(m.transform)).onClick.AddListener(m.OnCreateAnnotationPopUpOpen);
		(m.EditAnnotationSheetButton = Shown<Button>(m.transform)).onClick.AddListener(m.OnEditAnnotationButtonClick);
		// The menu's done and cancel buttons: the sheet keeps (or drops) the edits and the menu closes, which uploads the sheet.
		Button done = Shown<Button>(menu.transform), cancel = Shown<Button>(menu.transform);
		(done.name, cancel.name) = ("Done", "Cancel");
		done.onClick.AddListener(m.SaveAnnotationChanges);
		cancel.onClick.AddListener(m.DiscardAnnotationChanges);
		foreach (Button close in new[] { done, cancel })
		{
			close.onClick.AddListener(() => menu.OnSelectMenu(0));
		}
		// The drawing and text surfaces stretched over the screen (the studio's canvas), which they measure the pointer from.
		VectorDrawerBehaviour drawer = m.VectorDrawer = menu.VectorDrawer = Shown<VectorDrawerBehaviour>(scroller.transform.parent);
		TextAnnotationCreatorBehaviour creator = menu.TextAnnotationCreator = s.TACreator = Shown<TextAnnotationCreatorBehaviour>(scroller.transform.parent);
		foreach (RectTransform surface in new[] { drawer.GetComponent<RectTransform>(), creator.GetComponent<RectTransform>() })
		{
			Stretched(surface, Vector2.zero).gameObject.AddComponent<RawImage>();
		}
		(drawer.ScoresContainer, creator.ScoresContainer) = (scroller.content, scroller.content);
		// The prefabs: a stamp (its image and touch zone), a stroke (its line and hit area), a text, a comment box, the text being typed.
		m.AnnotationPrefab = Prefab<AnnotationBehaviour>(typeof(Image), typeof(CanvasGroup));
		Shown<RectTransform>(m.AnnotationPrefab.transform);
		m.LinePrefab = drawer.LinePrefab = Prefab<LineBehaviour>(typeof(LineRenderer));
		Shown<RawImage>(m.LinePrefab.transform).rectTransform.pivot = Vector2.zero; // the hit area, placed from its corner about the stroke's points
		m.TextAnnotationPrefab = Prefab<TextAnnotationBehaviour>();
		m.CommentBoxPrefab = creator.CommentBoxPrefab = Prefab<CommentBoxBehaviour>(typeof(RawImage));
		// A stroke, a text and a comment box are placed from the score's bottom left corner (a page places them from its top left).
		m.LinePrefab.GetComponent<RectTransform>().anchorMin = m.LinePrefab.GetComponent<RectTransform>().anchorMax = Vector2.zero;
		m.TextAnnotationPrefab.GetComponent<RectTransform>().anchorMin = m.TextAnnotationPrefab.GetComponent<RectTransform>().anchorMax = Vector2.zero;
		m.CommentBoxPrefab.GetComponent<RectTransform>().anchorMin = m.CommentBoxPrefab.GetComponent<RectTransform>().anchorMax = Vector2.zero;
		creator.TextAnnotationCreationPrefab = Prefab<TextAnnotationCreationBehaviour>();
		creator.TextAnnotationCreationPrefab.GetComponent<RectTransform>().anchorMin = creator.TextAnnotationCreationPrefab.GetComponent<RectTransform>().anchorMax = Vector2.zero; // placed from the surface's corner
		// The tools: stamps on the annotate panel, colours and sizes of the pen, the highlighter and the text.
		// The annotate panel hangs from the menu's top, its centre 110 left of the score's: dragging a stamp keeps it within the score's width measured from there.
		menu.AnnotatePanel = Shown<RectTransform>(menu.transform);
		(menu.AnnotatePanel.anchorMin, menu.AnnotatePanel.anchorMax, menu.AnnotatePanel.pivot, menu.AnnotatePanel.anchoredPosition) = (new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(-110, 0));
		m.AnnotationCreationsOnPanel = Enumerable.Range(1, 6).Select(id => Stamp(menu.AnnotatePanel, id)).ToArray();
		// The menu's and the score's cameras, which a stamp dropped on the score is rendered between.
		(m.ScoresCamera, Camera menuCamera) = (Shown<Camera>(null), Shown<Camera>(null));
		foreach (AnnotationCreationBehaviour stamp in m.AnnotationCreationsOnPanel)
		{
			(stamp.MenuCamera, stamp.ScoresCamera, stamp.ScoresContainer, stamp.AnnotationPanelRectTransform, stamp.MainCanvasScaler) = (menuCamera.transform, m.ScoresCamera.transform, scroller.content, menu.AnnotatePanel, s.MainCanvasScaler);
		}
		(menu.DrawToggleGroup, menu.DrawWidthSlider) = (Colours(menu.transform), Sized(menu.transform, 2, 20, 6));
		(menu.HighlightToggleGroup, menu.HighlighterWidthSlider) = (Colours(menu.transform), Sized(menu.transform, 10, 40, 20));
		(menu.TextToggleGroup, menu.TextFontSizeSlider) = (Colours(menu.transform), Sized(menu.transform, 20, 60, 30));
		// The comment box panel: title and description sizes and colours.
		CommentBoxPanelBehaviour comments = creator.CommentBoxPanel = Shown<CommentBoxPanelBehaviour>(menu.transform);
		(menu.CommentBoxPanel, comments.TextAnnotationCreator) = (comments.GetComponent<RectTransform>(), creator);
		(comments.TitleFS, comments.DescriptionFS) = (Sized(comments.transform, 20, 50, 35), Sized(comments.transform, 20, 50, 29));
		(comments.TitleC, comments.DescriptionC) = (Colours(comments.transform), Colours(comments.transform));
		(comments.TitleColorToggles, comments.DescriptionColorToggles) = (comments.TitleC.GetComponentsInChildren<Toggle>(), comments.DescriptionC.GetComponentsInChildren<Toggle>());
		// Its list of the sheet's comment boxes: a line each (a prefab) in its scroll's content.
		CommentBoxListBehaviour notes = (comments.CommentBoxListPopUp = Popup<Canvas>(canvas, typeof(CommentBoxListBehaviour))).GetComponent<CommentBoxListBehaviour>();
		(notes.AnnotationsManager, notes.CBListLinePrefab, notes.Scroll) = (m, Prefab<CommentBoxListLineBehaviour>(), Shown<ScrollRect>(notes.transform));
		notes.Container = notes.Scroll.content = Shown<RectTransform>(notes.Scroll.viewport = Shown<RectTransform>(notes.Scroll.transform));
		// Printing: the print canvas with the container the pages are laid out in and its camera (turned on for a print), and the popups
		// that offer four more prints (translated labels) or skipping the free trial.
		PrintingManagerBehaviour printing = UnityEngine.Object.FindObjectOfType<PrintingManagerBehaviour>();
		(menu.PrintButton = Shown<Button>(menu.transform).gameObject).GetComponent<Button>().onClick.AddListener(printing.OnPrintButtonClick);
		Canvas print = Root<Canvas>();
		print.gameObject.AddComponent<CanvasScaler>();
		PrintContainerBehaviour container = Shown<PrintContainerBehaviour>(print.transform);
		container.PrintCanvas = print;
		printing.PrintRendering = (container.PrintCamera = Shown<Camera>(print.transform)).gameObject;
		(container.ImagePrefab, container.AnnotationPrefab) = (Prefab<RawImage>().rectTransform, Prefab<RawImage>().rectTransform);
		(container.LinePrefab, container.TextAnnotationPrefab) = (m.LinePrefab.GetComponent<RectTransform>(), m.TextAnnotationPrefab.GetComponent<RectTransform>());
		// The reprint confirmation: its text and confirm button.
		printing.PrintingConfirmationCanvas = Popup<Canvas>(canvas);
		printing.PrintingConfirmationText = Shown<Text>(printing.PrintingConfirmationCanvas.transform);
		Shown<Button>(printing.PrintingConfirmationCanvas.transform).onClick.AddListener(printing.OnPrintConfirmationClicked);
		StudioNotesButtonPopUpBehaviour extra = (printing.ExtraPrintingsPopUp = Popup<Canvas>(canvas, typeof(StudioNotesButtonPopUpBehaviour))).GetComponent<StudioNotesButtonPopUpBehaviour>();
		(extra.Title, extra.MainText, extra.SmallBlackText, extra.ButtonCaptionText) = (Label(extra.transform, "Print access"), Label(extra.transform, "Buy 4 more printings"),
			Label(extra.transform, "4 printings"), Label(extra.transform, "Buy"));
		Shown<Button>(extra.transform).onClick.AddListener(extra.OnButtonClick);
		// The skip-trial popup: its panel, the scrolled text with its layouts, and its charge button.
		SkipFreeTrialPricedPopupBehaviour skip = (printing.SkipFreeTrialPricePopUp = Popup<Canvas>(canvas, typeof(SkipFreeTrialPricedPopupBehaviour))).GetComponent<SkipFreeTrialPricedPopupBehaviour>();
		skip.IsExtraPrintings = false;
		skip.Panel = Shown<RectTransform>(skip.transform);
		(skip.Scroll = Shown<ScrollRect>(skip.Panel)).verticalScrollbar = Shown<Scrollbar>(skip.Scroll.transform);
		(skip.ContentLayout, skip.CenterPartLayout) = (Shown<SoloChildContentFitter>(skip.Panel), Shown<LayoutBuilderBehaviour>(skip.Panel));
		(skip.Button = Shown<TextWrapperBehaviour>(skip.Panel)).gameObject.AddComponent<Button>().onClick.AddListener(skip.OnButtonClick);
		// The studio's alert (where its alerts go, see StudioEmpties): its buttons' captions, translated labels.
		DefaultStudioPopupBehaviour alert = popups.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>();
		alert.ButtonWhiteCaption ??= Label(alert.transform, "OK");
		alert.ButtonPinkCaption ??= Label(alert.transform, "OK");
		// The scene's popups that closing them all closes.
		popups.Canvases = (popups.Canvases ?? Array.Empty<Canvas>()).Concat(new[] { s.ChooseAnnotationsPopUpCanvas, s.DeleteAnnotationSheetPopUpCanvas, m.CreateAnnotationPopUpCanvas,
			comments.CommentBoxListPopUp, printing.PrintingConfirmationCanvas, printing.ExtraPrintingsPopUp, printing.SkipFreeTrialPricePopUp }).ToArray();
	}

	/// <summary>A label under the parent whose text is translated from the English one.</summary>
	private static Text Label(Transform parent, string english)
	{
		Text label = Shown<Text>(parent);
		Type translate = typeof(ShopBehaviour).Assembly.GetType("TranslateBehaviour"); // Melvotra's (the launcher has one of that name too)
		translate.GetField("Eng").SetValue(label.gameObject.AddComponent(translate), english);
		return label;
	}

	/// <summary>A stamp of the annotate panel: its image (a plain dark mark) and id.</summary>
	private static AnnotationCreationBehaviour Stamp(Transform panel, int id)
	{
		Texture2D mark = new Texture2D(40, 60);
		mark.SetPixels32(Enumerable.Repeat(new Color32(20, 20, 20, 255), 40 * 60).ToArray());
		mark.Apply();
		AnnotationCreationBehaviour stamp = Shown<AnnotationCreationBehaviour>(panel);
		RectTransform rect = stamp.GetComponent<RectTransform>();
		rect.anchorMin = rect.anchorMax = Vector2.up; // placed from its container's top left corner, as a page places the stamps it shows
		stamp.GetComponent<Image>().sprite = Sprite.Create(mark, new Rect(0, 0, 40, 60), new Vector2(0.5f, 0.5f));
		stamp.ImageId = id;
		return stamp;
	}

	/// <summary>A toggle group of colour toggles (black, red, blue, green), the first one on.</summary>
	private static ToggleGroup Colours(Transform parent)
	{
		ToggleGroup group = Shown<ToggleGroup>(parent);
		foreach (Color colour in new[] { Color.black, Color.red, Color.blue, Color.green })
		{
			Toggle toggle = Shown<Toggle>(group.transform);
			ColorToggleBehaviour tint = toggle.gameObject.AddComponent<ColorToggleBehaviour>();
			(tint.Image = Shown<Image>(toggle.transform)).color = colour;
			toggle.group = group;
			toggle.isOn = colour == Color.black;
		}
		return group;
	}

	private static Slider Sized(Transform parent, float min, float max, float value)
	{
		Slider slider = Shown<Slider>(parent);
		(slider.minValue, slider.maxValue, slider.value) = (min, max, value);
		return slider;
	}

	/// <summary>
	/// The player's controls, each wired as its scene wires it: the play toggle (greyed out by its canvas group while a recording starts); the tempo popup's
	/// slider (a drag sets the tempo, its release loads the audio at that rate); the metronome, loop and cursor toggles; the settings, layout (zoom),
	/// table of contents and tuning fork popups; the page mode's pedals and swipes.
	/// </summary>
	private static void PlayerControls(StudioPlayerBehaviour p, RectTransform canvas)
	{
		p.PlayToggle = Toggle(canvas, p.OnPlayToggleClick);
		p.PlayToggleCanvasGroup = p.PlayToggle.gameObject.AddComponent<CanvasGroup>();
		p.TempoSliderCanvas = Popup<Canvas>(canvas);
		p.TempoSlider = Slider(p.TempoSliderCanvas.transform, p.OnTempoSliderValueChanged, null, p.PreloadLocalAudio);
		p.MetronomeToggle = Toggle(canvas, p.OnMetronomeToggleClick);
		p.LoopToggle = Toggle(canvas, p.OnLoopToggleClick);
		// The loop's instructions popup: its "don't show again" toggle, and its close button, which keeps that choice and closes it.
		p.LoopDoNotShowToggle = Shown<Toggle>((p.LoopInstructionsPopUp = Popup<Canvas>(canvas)).transform);
		ClosingButton(p.LoopInstructionsPopUp, p.OnLoopPopUpClosed);
		foreach (RectTransform bracket in new[] { p.LoopBracketOpen, p.LoopBracketClose })
		{
			bracket.gameObject.AddComponent<Canvas>();
			bracket.gameObject.AddComponent<CanvasGroup>();
		}
		if (p.PScroller != null)
		{
			p.PCursor = p.PScroller.PCursor.GetComponent<PCursorBehaviour>();
			p.PCursor.gameObject.AddComponent<Image>();
		}
		SettingsPopupBehaviour settings = (p.SettingsPopUp = Popup<Canvas>(canvas, typeof(SettingsPopupBehaviour))).GetComponent<SettingsPopupBehaviour>();
		(p.SettingsCursorToggle = Toggle(settings.transform, p.OnCursorToggleClick)).SetIsOnWithoutNotify(true); // the cursor shows
		settings.AutoHidePanelToggle = Toggle(settings.transform, _ => settings.OnAutoHideToggleClick());
		settings.ShowSongTitleToggle = Toggle(settings.transform, _ => settings.OnDisplaySongNameToggleClick());
		settings.MetronomeToggleInMenu = Toggle(settings.transform, _ => settings.OnMetronomeToggleClick());
		settings.MeasuresText = Shown<InputField>(settings.transform);
		settings.MeasuresText.onEndEdit.AddListener(_ => settings.OnMeasuresInputFieldEndEdit());
		settings.LatencyText = Shown<InputField>(settings.transform);
		settings.LatencyText.onEndEdit.AddListener(_ => settings.OnLatencyInputFieldEndEdit());
		settings.SmallPitchText = Shown<InputField>(settings.transform);
		settings.SmallPitchText.onEndEdit.AddListener(_ => settings.OnSmallPitchInputFieldEndEdit());
		NoteNames(settings);
		MusicTheoryGuides(p, canvas);
		LayoutPanelBehaviour layout = (p.LayoutPopUp = Popup<Canvas>(canvas, typeof(LayoutPanelBehaviour), typeof(CanvasGroup))).GetComponent<LayoutPanelBehaviour>();
		layout.PScroller = p.PScroller;
		layout.ZoomSlider = Slider(layout.transform, layout.OnZoomSliderValueChanged, layout.OnZoomSliderPointerDown, layout.OnZoomSliderPointerUp);
		if (p.PScroller != null) p.PScroller.ZoomSlider = layout.ZoomSlider;
		TableOfContentsBehaviour contents = (p.TableOfContentsPopUp = Popup<Canvas>(canvas, typeof(TableOfContentsBehaviour))).GetComponent<TableOfContentsBehaviour>();
		contents.ContentLinePrefab = Prefab<TableOfContentsLineBehaviour>().GetComponent<RectTransform>();
		TuningForBehaviour fork = (p.TuningForkPopUp = Popup<Canvas>(canvas, typeof(TuningForBehaviour))).GetComponent<TuningForBehaviour>();
		fork.TuningNotes = Enumerable.Range(0, 12).Select(i => AudioClip.Create("Fork" + i, 44100 * 2, 1, 44100, false)).ToArray();
		fork.MyAudios = Enumerable.Range(0, 3).Select(i => fork.gameObject.AddComponent<AudioSource>()).ToList();
		// The transposition popup: a button per pitch the score comes in.
		PitchPopUpBehaviour pitch = (p.PitchPopUpCanvas = Popup<Canvas>(canvas, typeof(PitchPopUpBehaviour))).GetComponent<PitchPopUpBehaviour>();
		pitch.PitchButtons = Enumerable.Range(0, 12).Select(i => Shown<PitchSelectorBehaviour>(pitch.transform)).ToArray();
		foreach (PitchSelectorBehaviour selector in pitch.PitchButtons)
		{
			selector.gameObject.AddComponent<Button>().onClick.AddListener(() => pitch.OnPitchSelectorClick(selector));
		}
		Root<ExternalPedalControllerBehaviour>().PScroller = p.PScroller;
		(p.SwipeDetector = Root<SwipeDetectorBehaviour>()).ScoresScroller = p.ScoresScroller;
		p.SwipeDetector.ScoresContainer = p.ScoresContainer;
		// The popups that the popup manager closes all at once (and that hold the keys back while one is open): those on the studio's canvas.
		PopupInitializerBehaviour popups = UnityEngine.Object.FindObjectOfType<PopupInitializerBehaviour>(true);
		popups.Canvases = Enumerable.Range(0, canvas.childCount).Select(i => canvas.GetChild(i).GetComponent<Canvas>()).Where(c => c != null).ToArray();
		popups.SettingsStudioPopup = p.SettingsPopUp;
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>(true).MainCanvasScaler = Scaler(canvas, SETTINGS.CAMERA_SCREEN_WIDTH); // the studio measures its score view in these units
	}

	/// <summary>A shown toggle (with its icon) whose changes reach the handler, as a click does.</summary>
	private static Toggle Toggle(Transform parent, Action<GameObject> handler)
	{
		Toggle toggle = Shown<Toggle>(parent);
		Shown<Image>(toggle.transform);
		toggle.onValueChanged.AddListener(_ => handler(toggle.gameObject));
		return toggle;
	}

	/// <summary>A shown slider whose changes, and the pointer going down and up on it, reach the handlers.</summary>
	private static Slider Slider(Transform parent, Action changed, Action down, Action up)
	{
		Slider slider = Shown<Slider>(parent);
		slider.onValueChanged.AddListener(_ => changed());
		UnityEngine.EventSystems.EventTrigger trigger = slider.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
		foreach (var (id, handler) in new[] { (UnityEngine.EventSystems.EventTriggerType.PointerDown, down), (UnityEngine.EventSystems.EventTriggerType.PointerUp, up) }.Where(h => h.Item2 != null))
		{
			var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = id };
			entry.callback.AddListener(_ => handler());
			trigger.triggers.Add(entry);
		}
		return slider;
	}

	/// <summary>
	/// The music-theory guides: the intermediate guide whose button leads to the music-theory guide or to the drums guide (whose button finishes it);
	/// the music-theory guide's slides (an image frame, texts and recap buttons each) slide a page wide in its slider, with a pin per page;
	/// its data holds a picture per exercise type; its exit button closes it.
	/// </summary>
	private static void MusicTheoryGuides(StudioPlayerBehaviour p, RectTransform canvas)
	{
		IntermediateGuideBehaviour intermediate = (p.IntermediateMTGuidePopUp = Popup<Canvas>(canvas, typeof(IntermediateGuideBehaviour))).GetComponent<IntermediateGuideBehaviour>();
		Clicks(Shown<Button>(intermediate.transform).gameObject, intermediate.OnOpenExtraGuideClick);
		Clicks(Shown<Button>((p.DrumsGuidePopUp = Popup<Canvas>(canvas)).transform).gameObject, p.OnDrumsGuideFinished);
		MTStudioGuideBehaviour guide = (p.MTGuidePopUp = Popup<Canvas>(canvas, typeof(MTStudioGuideBehaviour))).GetComponent<MTStudioGuideBehaviour>();
		guide.ExitButton = Shown<PopUpCanvasBackgroundButton>(guide.transform);
		Clicks(guide.ExitButton.gameObject, guide.ExitButton.OnClick);
		guide.MTDataHolder = Shown<MTStudioGuideDataBehaviour>(guide.transform);
		foreach (FieldInfo picture in typeof(MTStudioGuideDataBehaviour).GetFields().Where(f => f.FieldType == typeof(Texture2D)))
		{
			picture.SetValue(guide.MTDataHolder, new Texture2D(64, 64));
		}
		(guide.Slider = Shown<RectTransform>(guide.transform)).sizeDelta = new Vector2(1024, 768);
		(guide.ActivePin, guide.InactivePin) = (Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero), Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero));
		guide.PinsContainer = Shown<RectTransform>(guide.transform);
		guide.Pins = Enumerable.Range(0, 8).Select(i => Shown<Image>(guide.PinsContainer)).ToArray();
		guide.AllSlides = Enumerable.Range(0, 8).Select(i =>
		{
			var slide = Shown<MTStudioGuideSlideBehaviour>(guide.Slider);
			slide.MainImage = Shown<RawImage>(Shown<RectTransform>(slide.transform));
			slide.RecapButtons = Enumerable.Range(0, 8).Select(b => Shown<Text>(Shown<RectTransform>(slide.transform)).transform.parent.GetComponent<RectTransform>()).ToArray();
			return slide;
		}).ToArray();
		guide.AllSlideTabletContainers = guide.AllSlides.Select(s => s.GetComponent<RectTransform>()).ToArray();
	}

	/// <summary>
	/// The settings' note names: the toggle that shows them and a button (its background and label) per notation; the edit panel's sliders
	/// apply their value when let go.
	/// </summary>
	private static void NoteNames(SettingsPopupBehaviour settings)
	{
		Melvotra.NoteNamesSettingGroupBehaviour names = settings.NoteNamesSettingGroup = Shown<Melvotra.NoteNamesSettingGroupBehaviour>(settings.transform);
		names.ShowNoteNames = Toggle(names.transform, _ => names.OnShowNoteNamesToggle());
		(names.NoteNamesBGs, names.NoteNamesTexts) = (new System.Collections.Generic.List<RawImage>(), new System.Collections.Generic.List<TMPro.TMP_Text>());
		foreach (int notation in Enum.GetValues(typeof(Melvotra.NoteNameUtils.NotationTypes)))
		{
			RawImage background = Shown<RawImage>(names.transform);
			background.gameObject.AddComponent<Button>().onClick.AddListener(() => names.OnNotationSelected(notation));
			names.NoteNamesBGs.Add(background);
			names.NoteNamesTexts.Add(Shown<TMPro.TextMeshProUGUI>(background.transform));
		}
		// A note name (a prefab) is placed by its own rect, from the score's bottom left corner (a page places it from its top left).
		NoteNameBehaviour name = UnityEngine.Object.FindObjectOfType<AnnotationsManagerBehaviour>(true).NoteNamePrefab = Prefab<NoteNameBehaviour>();
		(name.MyRect = name.GetComponent<RectTransform>()).anchorMin = name.MyRect.anchorMax = Vector2.zero;
		NoteNamesEditPanelBehaviour edit = Shown<NoteNamesEditPanelBehaviour>(settings.transform);
		edit.VerticalPosSlider = Slider(edit.transform, edit.OnVerticalPosValueChanged, null, edit.OnVerticalPosEndSlide);
		edit.FontSlider = Slider(edit.transform, edit.OnFontSliderValueChanged, null, edit.OnFontEndSlide);
		edit.TransparencySlider = Slider(edit.transform, edit.OnTransparencySliderValueChanged, null, edit.OnTransparencyEndSlide);
		edit.FontTransparencySlider = Slider(edit.transform, edit.OnFontTransparencySliderValueChanged, null, edit.OnFontTransparencyEndSlide);
		edit.MaxScaleSlider = Slider(edit.transform, edit.OnMaxScaleSliderValueChanged, null, edit.OnMaxScaleEndSlide);
	}

	/// <summary>The visual instrument shows on the studio's canvas, scaled as the canvas is; the other instruments' prefabs (the piano's is built with the manager).</summary>
	private static void VisualInstruments(VisualInstrumentsManagerBehaviour v, RectTransform canvas)
	{
		(v.MenuCanvas, v.PScroller) = (canvas, UnityEngine.Object.FindObjectOfType<PScrollerBehaviour>(true));
		v.MenuCanvasScaler = canvas.GetComponent<CanvasScaler>();
		// The visual violin (a prefab, also the viola's and the cello's): a key picture per note name and its four strings.
		VisualViolinBehaviour violin = v.VisualViolinPrefab = Prefab<VisualViolinBehaviour>();
		violin.MyRect = violin.GetComponent<RectTransform>();
		System.Collections.Generic.List<Sprite> keys = violin.AllKeySprites = Enumerable.Range(0, 18).Select(i => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero)).ToList();
		violin.GStrings = Enumerable.Range(0, 4).Select(i => Shown<VisualGuitarStringBehaviour>(violin.transform)).ToList();
		violin.GStrings.ForEach(s => s.MyRect = s.GetComponent<RectTransform>());
		// The guitar's, the bass's and the ukulele's (prefabs): a background per number of frets shown, a key picture per note name, their strings,
		// a number per fret and the fret dots.
		VisualGuitarBehaviour Guitar(GUITAR_TYPE type, int strings, int frets, int dots)
		{
			VisualGuitarBehaviour guitar = Prefab<VisualGuitarBehaviour>();
			(guitar.GuitarType, guitar.MyRect, guitar.MyBackground) = (type, guitar.GetComponent<RectTransform>(), Shown<RawImage>(guitar.transform));
			guitar.GuitarBackgrounds = Enumerable.Range(0, frets + 1).Select(i => new Texture2D(8, 8)).ToList();
			guitar.AllKeySprites = keys;
			guitar.GStrings = Enumerable.Range(0, strings).Select(i => Shown<VisualGuitarStringBehaviour>(guitar.transform)).ToList();
			guitar.GStrings.ForEach(s => s.MyRect = s.GetComponent<RectTransform>());
			guitar.FretNumberTexts = Enumerable.Range(0, frets + 1).Select(i => Shown<Text>(guitar.transform)).ToList();
			guitar.FretNumberIndicators = Enumerable.Range(0, dots).Select(i => Shown<RectTransform>(guitar.transform)).ToList();
			return guitar;
		}
		(v.VisualGuitarPrefab, v.VisualBassPrefab, v.VisualUkulelePrefab) = (Guitar(GUITAR_TYPE.Classic, 6, 18, 12), Guitar(GUITAR_TYPE.Bass, 4, 24, 9), Guitar(GUITAR_TYPE.Ukulele, 4, 18, 7));
		// The drums' and the wind instruments' (prefabs): their picture with a key (pad, valve or hole) per place the instrument lights, and the
		// wind instruments' note name in its box.
		System.Collections.Generic.List<DefaultVisualInstrumentKeyBehaviour> Keys(Transform background, int count) =>
			Enumerable.Range(0, count).Select(i => Shown<DefaultVisualInstrumentKeyBehaviour>(background)).ToList();
		VisualDrumsBehaviour drums = v.VisualDrumsPrefab = Prefab<VisualDrumsBehaviour>();
		(drums.MyRect, drums.MyBackground) = (drums.GetComponent<RectTransform>(), Shown<RectTransform>(drums.transform));
		drums.Keys = Keys(drums.MyBackground, 12);
		WindVisualInstrumentBehaviour Wind(DefaultInstrumentNames name, int keys)
		{
			WindVisualInstrumentBehaviour wind = Prefab<WindVisualInstrumentBehaviour>();
			(wind.SelectedInstrument, wind.MyRect, wind.MyBackground) = (name, wind.GetComponent<RectTransform>(), Shown<RectTransform>(wind.transform));
			(wind.Keys, wind.NoteDisplayText) = (Keys(wind.MyBackground, keys), Shown<Text>(Shown<RectTransform>(wind.transform)));
			return wind;
		}
		(v.VisualTrumpetPrefab, v.VisualFlutePrefab, v.VisualSaxophonePrefab) = (Wind(DefaultInstrumentNames.Trumpet, 5), Wind(DefaultInstrumentNames.Flute, 14), Wind(DefaultInstrumentNames.Saxophone, 27));
		(v.VisualClarinetPrefab, v.VisualRecorderPrefab, v.VisualOboePrefab) = (Wind(DefaultInstrumentNames.Clarinet, 48), Wind(DefaultInstrumentNames.Recorder, 12), Wind(DefaultInstrumentNames.Oboe, 17));
	}

	/// <summary>
	/// The visual instruments' settings popups on the studio's canvas (built before the popup manager takes that canvas's popups): a choice (a
	/// button with its checked or unchecked image) per caption or hand mode and a close button; the piano's: a button (with its label) per
	/// names mode, the hide-names toggle, a caption per note and a background per black note, and its background closes it.
	/// </summary>
	private static void VisualSettings(VisualInstrumentsManagerBehaviour v, RectTransform canvas)
	{
		(Texture2D on, Texture2D off) = (new Texture2D(8, 8), new Texture2D(8, 8));
		T Settings<T>(Func<T, UnityAction> close) where T : Component => With(Popup<Canvas>(canvas, typeof(T)).GetComponent<T>(), t => Clicks(Shown<Button>(t.transform).gameObject, close(t)));
		System.Collections.Generic.List<RawImage> Choices(Component popup, int count, UnityAction<int> onClick) =>
			Enumerable.Range(0, count).Select(i => With(Shown<RawImage>(popup.transform), image => Clicks(image.gameObject, () => onClick(i)))).ToList();
		Canvas Guitar(GUITAR_TYPE type) => With(Settings<GuitarSettingsBehaviour>(g => g.ClosePopUp), g =>
			(g.GuitarType, g.CheckedTexture, g.UncheckedTexture, g.CaptionToggleImages, g.HandToggleImages) = (type, on, off, Choices(g, 4, g.OnSetCaptionClick), Choices(g, 2, g.OnSetHandClick))).GetComponent<Canvas>();
		(v.VisualGuitarSettingsCanvas, v.VisualBassSettingsCanvas, v.VisualUkuleleSettingsCanvas) = (Guitar(GUITAR_TYPE.Classic), Guitar(GUITAR_TYPE.Bass), Guitar(GUITAR_TYPE.Ukulele));
		v.VisualViolinSettingsCanvas = With(Settings<ViolinSettingsBehaviour>(s => s.ClosePopUp), s =>
			(s.CheckedTexture, s.UncheckedTexture, s.CaptionToggleImages) = (on, off, Choices(s, 4, s.OnSetCaptionClick))).GetComponent<Canvas>();
		v.VisualDrumsSettingsCanvas = With(Settings<VisualDrumsSettingsBehaviour>(s => s.ClosePopUp), s =>
			(s.CheckedTexture, s.UncheckedTexture, s.HandToggleImages) = (on, off, Choices(s, 2, s.OnSetHandClick))).GetComponent<Canvas>();
		v.VisualWindInstrumentSettingsCanvas = With(Settings<VisualWindInstrumentSettingsBehaviour>(s => s.ClosePopUp), s =>
			(s.CheckedTexture, s.UncheckedTexture, s.CaptionToggleImages) = (on, off, Choices(s, 4, s.OnSetCaptionClick))).GetComponent<Canvas>();
		PianoSettingsBehaviour piano = Settings<PianoSettingsBehaviour>(s => Shown<PopUpCanvasBackgroundButton>(s.transform).OnClick);
		v.VisualPianoSettingsCanvas = piano.GetComponent<Canvas>();
		piano.HideCaptions = Toggle(piano.transform, _ => piano.OnHideCaptionsToggleClick());
		piano.NamesModeBGs = Enumerable.Range(0, 3).Select(i => With(Shown<Image>(piano.transform), bg => Clicks(bg.gameObject, () => piano.OnCaptionNamesModeSelected(i)))).ToArray();
		piano.NamesModeTexts = piano.NamesModeBGs.Select(bg => Shown<Text>(bg.transform)).ToArray();
		piano.PianoVisualCaptions = Enumerable.Range(0, 12).Select(i => Shown<Text>(piano.transform)).ToArray();
		piano.BlackNoteCaptionBackgrounds = Enumerable.Range(0, 5).Select(i => Shown<RectTransform>(piano.transform).gameObject).ToArray();
	}

	/// <summary>
	/// The page mode's view (built when the studio opens in page mode): a scroller across the canvas whose content holds
	/// the three pages it fills in turn (each with its line and measure button prefabs), its pins, its cursor over the score's and its line mask.
	/// </summary>
	private static PScrollerBehaviour PageView(RectTransform view, RectTransform cursor, LoopBracketBehaviour loopOpen, LoopBracketBehaviour loopClose)
	{
		PScrollerBehaviour pages = Stretched(Shown<PScrollerBehaviour>(view), new Vector2(0, -200));
		// Its area (an image) blinks where a tool is used off the page.
		pages.gameObject.AddComponent<Image>();
		pages.gameObject.AddComponent<ImageBlinkerBehaviour>();
		ScrollRect scroll = pages.Scroll = Stretched(Shown<ScrollRect>(pages.transform), Vector2.zero);
		// Its viewport is one page (SETTINGS.SCORE_IMAGE_WIDTH, the studio canvas's width) across, which the pages scroll by.
		RectTransform container = scroll.content = pages.PagesContainerTransform = Shown<RectTransform>(scroll.viewport = Stretched(Shown<RectTransform>(scroll.transform), Vector2.zero));
		container.anchorMin = Vector2.zero;
		container.anchorMax = container.pivot = Vector2.up;
		container.sizeDelta = Vector2.zero;
		RectTransform line = Prefab<RawImage>().rectTransform;
		Button measure = Prefab<Button>(typeof(MeasureButtonBehaviour), typeof(CanvasGroup));
		PPageBehaviour Page()
		{
			PPageBehaviour page = Shown<PPageBehaviour>(container);
			// FillPage places page n at n page widths from the content's left, centred in its height (the cursor is measured from that middle).
			(page.Me = page.GetComponent<RectTransform>()).anchorMin = page.Me.anchorMax = page.Me.pivot = new Vector2(0, 0.5f);
			page.ScalableContainer = Shown<RectTransform>(page.transform);
			page.ScoreLineImagePrefab = line;
			page.MeasureButtonPrefab = measure;
			page.PScroller = pages;
			return page;
		}
		(pages.PrevPage, pages.CurPage, pages.NextPage) = (Page(), Page(), Page());
		(pages.PPins = Shown<PPinsContainerBehaviour>(pages.transform)).PScroller = pages;
		PCursorBehaviour pageCursor = Shown<PCursorBehaviour>(container);
		pageCursor.Scroller = loopOpen.PScroller = loopClose.PScroller = pages;
		(pageCursor.Me, pageCursor.OldCursor) = (pages.PCursor = pageCursor.GetComponent<RectTransform>(), cursor);
		// PCursorBehaviour places the cursor as the pages lie, by its bottom left corner (at its note, on its measure's bottom).
		(pageCursor.Me.anchorMin, pageCursor.Me.anchorMax, pageCursor.Me.pivot) = (new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.zero);
		(pages.LoopBracketOpen, pages.LoopBracketClose) = (loopOpen, loopClose);
		(loopOpen.AnotherBracket, loopClose.AnotherBracket, loopClose.IsOpenBracket) = (loopClose.GetComponent<RectTransform>(), loopOpen.GetComponent<RectTransform>(), false);
		(pages.PPageMask = Shown<PPageMaskBehaviour>(pages.transform)).PScroller = pages;
		// The line mask and its edge lie among the pages, placed (by PLineMaskBehaviour) from a page's top left corner; the next line's picture is inside the mask from its top left.
		PLineMaskBehaviour lineMask = pages.PPageMask.LineMask = Shown<PLineMaskBehaviour>(container);
		(lineMask.Me, lineMask.EdgeTexture, lineMask.PCursor, lineMask.LineInside) = (lineMask.GetComponent<RectTransform>(), Shown<RawImage>(container).rectTransform, pages.PCursor, Shown<RawImage>(lineMask.transform));
		foreach (RectTransform r in new[] { lineMask.Me, lineMask.EdgeTexture })
			(r.anchorMin, r.anchorMax, r.pivot) = (new Vector2(0, 0.5f), new Vector2(0, 0.5f), Vector2.up);
		RectTransform inside = lineMask.LineInside.rectTransform;
		(inside.anchorMin, inside.anchorMax, inside.pivot) = (Vector2.up, Vector2.up, Vector2.up);
		return pages;
	}

	/// <summary>The owner made a screen in size, and a shown scroll view over it: its viewport over the scroll, its content across the viewport's top (the code sets its height).</summary>
	private static ScrollRect ScrollOver(Component owner)
	{
		owner.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
		ScrollRect scroll = Stretched(Shown<ScrollRect>(owner.transform), Vector2.zero);
		RectTransform content = scroll.content = Shown<RectTransform>(scroll.viewport = Stretched(Shown<RectTransform>(scroll.transform), Vector2.zero));
		(content.anchorMin, content.anchorMax, content.pivot, content.sizeDelta) = (Vector2.up, Vector2.one, new Vector2(0.5f, 1), Vector2.zero);
		return scroll;
	}

	/// <summary>A button of the popup that does its action, then closes the popup (by its background).</summary>
	private static void ClosingButton(Canvas popup, UnityAction onClick)
	{
		Button button = Shown<Button>(popup.transform);
		button.onClick.AddListener(onClick);
		button.onClick.AddListener(Shown<PopUpCanvasBackgroundButton>(popup.transform).OnClick);
	}

	/// <summary>A list's row: across its content's top, as wide as it, its pivot at its top (the code places it by its offset from the top).</summary>
	private static RectTransform AcrossTop(Component row)
	{
		RectTransform rect = row.GetComponent<RectTransform>();
		(rect.anchorMin, rect.anchorMax, rect.pivot, rect.sizeDelta) = (Vector2.up, Vector2.one, new Vector2(0.5f, 1), new Vector2(0, rect.sizeDelta.y));
		return rect;
	}

	/// <summary>The object's rect stretched over its parent's, less the margin (a negative size).</summary>
	private static T Stretched<T>(T c, Vector2 margin) where T : Component
	{
		RectTransform rect = c.GetComponent<RectTransform>();
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		rect.sizeDelta = margin;
		return c;
	}

	/// <summary>
	/// The studio's recorder with its settings and review popups on the studio popups' canvas, and the share popup:
	/// its user line and role title prefabs, its list in a scroll view, its upload circle in the uploader.
	/// </summary>
	private static void Recording(StudioPlayerBehaviour player)
	{
		PopupInitializerBehaviour popups = UnityEngine.Object.FindObjectOfType<PopupInitializerBehaviour>();
		Transform canvas = popups.DefaultStudioPopup.transform.parent;
		RecordingManagerBehaviour recorder = Root<RecordingManagerBehaviour>();
		recorder.RecordingSettings = Popup<RecordingSettingsBehaviour>(canvas, typeof(Canvas));
		recorder.RecordFinishPopup = Popup<RecordFinishPopupBehaviour>(canvas, typeof(Canvas));
		player.RecordingSettingsPopUp = recorder.RecordingSettings.GetComponent<Canvas>();

		ShareInStudioPanelBehaviour share = Popup<ShareInStudioPanelBehaviour>(canvas, typeof(Canvas));
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().ShareInStudioPopUpCanvas = share.GetComponent<Canvas>();
		share.UserToSharePrefab = Prefab<UserToShareLineBehaviour>().GetComponent<RectTransform>();
		share.RoleTitlePrefab = Prefab<Image>().rectTransform;
		Shown<Text>(share.RoleTitlePrefab);
		ScrollRect list = Shown<ScrollRect>(share.transform);
		share.Content = list.content = Shown<RectTransform>(list.viewport = Shown<RectTransform>(list.transform));
		share.Uploader = Shown<RectTransform>(share.transform).gameObject;
		share.CircleUploadPreloader = Shown<CirclePreloaderBehaviour>(share.Uploader.transform);
		OnLoaded(StudioEmpties);
	}

	/// <summary>
	/// What the studio leaves empty and the placeholders fill: the hub's screen manager (the studio has none, its alerts go to the studio popup),
	/// the shared recording row's date (the studio's row shows the sharer instead) and, in scroll mode, the page view that the player, the
	/// initializer, the pedals and the loop brackets look for.
	/// </summary>
	private static void StudioEmpties()
	{
		BasicObjects.Instance.ScreenManager = null;
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().SharedRecPrefab.DateText = null;
		if (!StudioInitializerBehaviour.PPagingOn)
		{
			UnityEngine.Object.FindObjectOfType<StudioPlayerBehaviour>().PScroller = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().PScroller = null;
			UnityEngine.Object.FindObjectOfType<ExternalPedalControllerBehaviour>().PScroller = null;
			foreach (LoopBracketBehaviour bracket in UnityEngine.Object.FindObjectsOfType<LoopBracketBehaviour>(true))
			{
				bracket.PScroller = null;
			}
		}
	}

	public static void Empty()
	{
		Root<EmptySceneBehaviour>();
	}

	/// <summary>
	/// The studio's ways to the other players: the menu's wait mode button (wait mode follows the open score, its back button returns to the studio)
	/// and, as a development build's scene holds it, the overlay back to the new player (it stays over the scenes loaded after), which opens the
	/// studio's selected sheet.
	/// </summary>
	private static void OtherPlayers(StudioMenuBehaviour menu, AnnotationsManagerBehaviour sheets)
	{
		Button wait = Shown<Button>(menu.transform);
		wait.name = nameof(SCENE_NAMES.WaitMode);
		wait.onClick.AddListener(() => SceneManager.LoadScene(nameof(SCENE_NAMES.WaitMode)));
		Root<DebugGoBackToNewPlayer>();
		studioSheets = sheets;
	}

	/// <summary>The last studio's sheet list: the new player opens its selected sheet (a number it keeps once the studio's scene is gone).</summary>
	private static AnnotationsManagerBehaviour studioSheets;

	public static void WaitMode()
	{
		With(Root<WaitModeControllerBehaviour>(), w =>
		{
			// The score lines and the note markers (a prefab with its note name) placed on the stage; the tuner's gauge.
			w.ScoreLinePrefab = Prefab<RawImage>().rectTransform;
			w.NoteVisualIndicatorPrefab = Prefab<RawImage>().rectTransform;
			Shown<TMPro.TextMeshProUGUI>(w.NoteVisualIndicatorPrefab);
			w.Tuner = Gauge(Shown<TunerBehaviour>(w.transform));
		});
	}

	/// <summary>
	/// Wait mode's tuner: with no screen manager it is the studio's tuner, a popup on the scene's canvas (it closes itself through the popup
	/// manager), that the popup manager opens once the scene has loaded.
	/// </summary>
	public static void Tuner()
	{
		Root<BasicObjects>();
		Canvas tuner = Gauge(Popup<TunerControllerBehaviour>(SceneCanvas(), typeof(Canvas))).GetComponent<Canvas>();
		OnLoaded(() =>
		{
			BasicObjects.Instance.ScreenManager = null;
			BasicObjects.Instance.PopupInitializer.OpenPopup(tuner);
		});
	}

	/// <summary>The tuner panel's gauge: its centre line and 50 lines a side, with a caption for the centre and each tenth line.</summary>
	private static TunerControllerBehaviour Gauge(TunerControllerBehaviour panel)
	{
		panel.Tuner = Gauge(Shown<TunerBehaviour>(panel.transform));
		return panel;
	}

	private static TunerBehaviour Gauge(TunerBehaviour tuner)
	{
		tuner.ScaleLines = Enumerable.Range(0, 101).Select(i => Shown<Image>(tuner.transform)).ToList();
		tuner.ScaleTexts = Enumerable.Range(0, 11).Select(i => (TMPro.TMP_Text)Shown<TMPro.TextMeshProUGUI>(tuner.transform)).ToList();
		return tuner;
	}

	/// <summary>
	/// The new player, handed the piece last opened (as the studio's overlay leaves it) with the studio's selected sheet. The scene's debug baker is
	/// switched off, as a developer leaves it when the player is handed the piece: the player bakes the piece's sheet itself, and two bakers of one
	/// sheet delete each other's files.
	/// </summary>
	public static void NewSheetRendering()
	{
		ScorePlayerManager player = Root<ScorePlayerManager>();
		Root<ScoreAnnotationsEditor>();
		Root<AnnotationEditingUiManager>();
		Root<DebugScoreBaker>().enabled = false;
		NewPlayerParts(player);
		NewPlayerScreen(player.ScoreRenderer, UnityEngine.Object.FindObjectOfType<ScoreAnnotationsEditor>(), UnityEngine.Object.FindObjectOfType<AnnotationEditingUiManager>(),
			UnityEngine.Object.FindObjectOfType<StudioPoolingManager>());
		ProductDownloaderBehaviour downloader = ProductDownloaderBehaviour.Instance;
		PlayScoreData piece = new PlayScoreData { PieceId = downloader.CurrentSongId, SubPieceId = Math.Max(0, downloader.CurrentScoreNumberInScoresList),
			Instrument = downloader.CurrentShoppingItem?.Instrument.English ?? "", AnnotationIndex = studioSheets.CurrentAnnotationSheetId };
		OnLoaded(() => Play(player, piece).Forget());
	}

	/// <summary>The new player plays the piece once the scene has started (its sheet list listens from its Start): preloaded, then rendered as the open score.</summary>
	private static async Cysharp.Threading.Tasks.UniTask Play(ScorePlayerManager player, PlayScoreData piece)
	{
		await Cysharp.Threading.Tasks.UniTask.Yield();
		await player.PreloadScoreToPlay(piece, player.destroyCancellationToken);
		piece.Score = StudioDataHolderBehaviour.Instance.CurrentScore;
		await player.RenderScore(piece, player.destroyCancellationToken);
	}

	/// <summary>The new player's pools (with their line and annotation prefabs), its score's renderer with its camera, and the annotation sprites.</summary>
	private static void NewPlayerParts(ScorePlayerManager player)
	{
		Root<StudioPoolingManager>();
		// The score's renderer (an auto-property with a private setter, which the placeholders take for a run-time field) and its camera.
		Melvotra.ScorePlayer.Rendering.ScoreRenderer renderer = Root<Melvotra.ScorePlayer.Rendering.ScoreRenderer>();
		typeof(ScorePlayerManager).GetProperty(nameof(ScorePlayerManager.ScoreRenderer)).SetValue(player, renderer);
		typeof(Melvotra.ScorePlayer.Rendering.ScoreRenderer).GetProperty("ScoreRenderingCamera").SetValue(renderer, Shown<Camera>(renderer.transform));
		Root<Melvotra.ScorePlayer.Drawing.AnnotationsRenderingManager>();
	}

	/// <summary>
	/// The new player's screen, a canvas that the renderer's camera renders: the score's lines stacked from its top, centred, as wide as the scores are
	/// on screen (SETTINGS.SCORE_IMAGE_WIDTH, the studio's score width and the scores' ScoreOnScreenWidth: the renderer scales the annotations by the
	/// container's width over it, while the lines keep their on-screen heights), the editor
	/// over it (its blocker the screen, its accepted area the score), and the toolbar with its colours and its palette of a text field, a comment
	/// box and the studio's annotate panel's six stamps at the screen's left; the line prefab (its image, annotations and ray target over the line), the
	/// marker prefab's line and the text prefab's input field with its caret.
	/// </summary>
	private static void NewPlayerScreen(Melvotra.ScorePlayer.Rendering.ScoreRenderer renderer, ScoreAnnotationsEditor editor, AnnotationEditingUiManager ui, StudioPoolingManager pools)
	{
		RectTransform canvas = SceneCanvas();
		canvas.GetComponent<Canvas>().worldCamera = renderer.ScoreRenderingCamera;
		RectTransform scores = Shown<RectTransform>(canvas);
		(scores.anchorMin, scores.anchorMax, scores.pivot, scores.sizeDelta) = (new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(SETTINGS.SCORE_IMAGE_WIDTH, 0));
		Wire(renderer, "_scoresContainer", scores);
		editor.transform.SetParent(canvas, false);
		Wire(editor, "_bgBlocker", Stretched(Shown<Image>(Stretched(editor, Vector2.zero).transform), Vector2.zero));
		RectTransform accepted = Shown<RectTransform>(editor.transform);
		(accepted.anchorMin, accepted.anchorMax, accepted.pivot) = (new Vector2(0.5f, 1), new Vector2(0.5f, 1), new Vector2(0.5f, 1));
		Wire(editor, "_acceptedArea", accepted);
		SingleScoreLineBehaviour line = Prefab<SingleScoreLineBehaviour>();
		Wire(line, "_lineImage", Stretched(Shown<ScoreLineImageRenderingBehaviour>(line.transform), Vector2.zero));
		Stretched(Shown<SingleScoreLineRaycastTarget>(line.transform), Vector2.zero);
		Wire(line, "_annotationsContainer", Stretched(Shown<RectTransform>(line.transform), Vector2.zero));
		Wire(pools, "_singleScoreLinePrefab", line);
		Wire(pools, "_markerAnnotationPrefab", Prefab<MarkerAnnotationBehaviour>(typeof(LineRenderer)));
		TextFieldAnnotationBehaviour text = Prefab<TextFieldAnnotationBehaviour>();
		TMPro.TMP_InputField field = Shown<TMPro.TMP_InputField>(text.transform);
		Shown<TMPro.TMP_SelectionCaret>(field.transform);
		Wire(text, "_textInputField", field);
		Wire(pools, "_textFieldAnnotationPrefab", text);
		Stretched(ui, Vector2.zero).transform.SetParent(canvas, false);
		ColorChoiceProvider colours = Shown<ColorChoiceProvider>(ui.transform);
		Wire(colours, "_availableColors", new System.Collections.Generic.List<Color> { Color.black, Color.red, Color.blue, Color.green });
		Wire(colours, "_colorToggleGroup", Shown<ToggleGroup>(colours.transform));
		Wire(colours, "_colorTogglePrefab", Prefab<Toggle>());
		Wire(ui, "_colorChoiceProvider", colours);
		RectTransform palette = Shown<RectTransform>(ui.transform);
		(palette.anchorMin, palette.anchorMax, palette.pivot, palette.sizeDelta) = (new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(0, 0.5f), new Vector2(100, 800));
		foreach (DraggableAnnotationBase item in new DraggableAnnotationBase[] { Shown<TextFieldDraggableAnnotation>(palette), Shown<CommentDraggableAnnotation>(palette) }
			.Concat(Enumerable.Range(1, 6).Select(id => With(Shown<BasicDraggableAnnotation>(palette), stamp => Wire(stamp, "_imageId", id)))))
		{
			Shown<Image>(item.transform);
			((RectTransform)item.transform).anchoredPosition = new Vector2(0, 350 - 100 * item.transform.GetSiblingIndex());
		}
		Wire(ui, "_draggableAnnotationHolder", palette);
	}

	/// <summary>The behaviour's serialized field of that name set, as its scene sets it.</summary>
	private static void Wire(Component owner, string field, object value) =>
		owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(owner, value);

	/// <summary>A root object holding T (and the other components its object holds in the scene).</summary>
	private static T Root<T>(params Type[] others) where T : Component => new GameObject(typeof(T).Name, others.Prepend(typeof(RectTransform)).ToArray()).AddComponent<T>();

	private static T With<T>(T behaviour, Action<T> wire)
	{
		wire(behaviour);
		return behaviour;
	}

	/// <summary>A scene object or prefab holding T and the other components: inactive until the code shows it (the stand-in fills their references).</summary>
	private static T Blank<T>(params Type[] others) where T : Component
	{
		GameObject blank = new GameObject(typeof(T).Name, others.Prepend(typeof(T)).Prepend(typeof(RectTransform)).ToArray());
		blank.SetActive(false);
		return blank.GetComponent<T>();
	}

	private static GameObject prefabs;

	/// <summary>A prefab holding T and the other components: shown, kept under an inactive holder as an asset is, so that its copies run.</summary>
	private static T Prefab<T>(params Type[] others) where T : Component
	{
		if (prefabs == null)
		{
			prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
		}
		GameObject prefab = new GameObject(typeof(T).Name, others.Prepend(typeof(T)).Prepend(typeof(RectTransform)).ToArray());
		prefab.transform.SetParent(prefabs.transform, false);
		return prefab.GetComponent<T>();
	}

	/// <summary>The canvas's scaler: it scales the canvas to the screen's width to be so many units across (1920, the screen's, unless given) with the screen's aspect; its reference resolution is that size, which the scene is laid out at.</summary>
	private static CanvasScaler Scaler(Component canvas, float width = 1920) => With(canvas.gameObject.AddComponent<CanvasScaler>(), c =>
		(c.uiScaleMode, c.referenceResolution) = (CanvasScaler.ScaleMode.ScaleWithScreenSize, new Vector2(width, width * Screen.height / Screen.width)));

	/// <summary>The scene's canvas, a screen in size, that its popups sit under.</summary>
	private static RectTransform SceneCanvas()
	{
		RectTransform canvas = Root<Canvas>().GetComponent<RectTransform>();
		canvas.sizeDelta = new Vector2(1920, 1080);
		return canvas;
	}

	/// <summary>A popup holding T and the other components under the scene's canvas: closed until the code opens it.</summary>
	private static T Popup<T>(Transform canvas, params Type[] others) where T : Component
	{
		T popup = Blank<T>(others);
		popup.transform.SetParent(canvas, false);
		return popup;
	}

	/// <summary>A shown scene object holding T, under the parent (a scene root without one).</summary>
	private static T Shown<T>(Transform parent) where T : Component
	{
		GameObject shown = new GameObject(typeof(T).Name, typeof(T) == typeof(RectTransform) ? new[] { typeof(RectTransform) } : new[] { typeof(RectTransform), typeof(T) });
		shown.transform.SetParent(parent, false);
		return shown.GetComponent<T>();
	}

	/// <summary>The welcome panel (register or sign in): its opening is reported as the welcome screen.</summary>
	private static PanelBase WelcomePanel()
	{
		TriggerPanelBase panel = Blank<TriggerPanelBase>(typeof(RegistrationInfoBehaviour));
		panel.onOpened = new UnityEvent();
		panel.onOpened.AddListener(panel.GetComponent<RegistrationInfoBehaviour>().OnOpened);
		return panel;
	}

	/// <summary>The scene's texture lists of a behaviour (icons by position): each empty Texture2D[] field gets that many blank textures.</summary>
	private static void BlankTextures(Component c, int count)
	{
		foreach (FieldInfo field in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Texture2D[])))
		{
			if (field.GetValue(c) is not Texture2D[] { Length: > 0 })
			{
				field.SetValue(c, Enumerable.Range(0, count).Select(i => new Texture2D(64, 64)).ToArray());
			}
		}
	}

	/// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of Melvotra's assembly whose load type is one of the given ones, in that order.</summary>
	public static void RunLoadMethods(params RuntimeInitializeLoadType[] loadTypes)
	{
		var methods = typeof(ShopBehaviour).Assembly.GetTypes()
			.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
			.Where(x => x.attribute != null && loadTypes.Contains(x.attribute.loadType))
			.OrderBy(x => Array.IndexOf(loadTypes, x.attribute.loadType)).ToList();
		foreach (var (method, _) in methods)
		{
			method.Invoke(null, null);
		}
	}

	private static void LogSceneLoaded(Scene scene, LoadSceneMode mode) => Debug.Log("Scene loaded: " + scene.name);

	/// <summary>The start as the host makes it: load-time methods, InitScene, and the first frame that loads it.</summary>
	public static void Start()
	{
		Register();
		SceneManager.sceneLoaded -= LogSceneLoaded;
		SceneManager.sceneLoaded += LogSceneLoaded;
		RunLoadMethods(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
			RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
		SceneManager.LoadScene(nameof(SCENE_NAMES.InitScene));
		EngineLoop.Step();
		RunLoadMethods(RuntimeInitializeLoadType.AfterSceneLoad);
	}
}

public static class Program
{
	// Usage: StartMelvotra [--server http://127.0.0.1:5080] [--seconds N]; data folders under MELVOTRA_HOME.
	public static int Main(string[] args)
	{
		double seconds = double.PositiveInfinity;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--server")
			{
				UseServer(args[i + 1]);
			}
			else if (args[i] == "--seconds")
			{
				seconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
			}
		}
		MelvotraScenes.Start();
		EngineLoop.Run(seconds);
		return 0;
	}

	/// <summary>Sends every request to the server, the native audio library's (which reads the process environment) included.</summary>
	public static void UseServer(string url)
	{
		Environment.SetEnvironmentVariable("MELVOTRA_SERVER", url);
		setenv("MELVOTRA_SERVER", url, 1);
	}

	[System.Runtime.InteropServices.DllImport("libc")] private static extern int setenv(string name, string value, int overwrite);
}
