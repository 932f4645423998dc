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
using Melvotra.ScorePlayer.Editing;
using Melvotra.ScorePlayer.Tuner;
using Melvotra.ScorePlayer.WaitMode;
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
		AccountPanels();
		MyScoresPanels();
	}

	/// <summary>My Scores' header (sort and view), folder panels (create, rename, copy or move, add scores), settings and all-purchases list.</summary>
	private static void MyScoresPanels()
	{
		MyCabinetMenuBehaviour cabinet = UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>(true);
		ScoresHeaderBehaviour header = cabinet.Header = Shown<ScoresHeaderBehaviour>(cabinet.transform);
		(header.onSortingChanged = new ScoresHeaderBehaviour.CabinetSortEvent()).AddListener(cabinet.SetSortingType);
		(header.onViewChanged = new BoolUnityEvent()).AddListener(cabinet.OnViewModeChanged);
		header.SortButtons = Enum.GetValues<CABINET_SORTING>().Select(sorting => With(Shown<CabinetSortingButtonBehaviour>(header.transform), b => b.Sorting = sorting)).ToArray();
		// The folder view has its own header; its rows are dragged by themselves.
		ViewFolderPanelBehaviour folder = UnityEngine.Object.FindObjectOfType<ViewFolderPanelBehaviour>(true);
		folder.Header = Shown<ScoresHeaderBehaviour>(folder.transform);
		With(folder.CabinetItemInFolderPrefab.GetComponent<DraggableItemBehaviour>(), d => (d.MyRect, d.MyCabinetItem) = (d.GetComponent<RectTransform>(), d.GetComponent<CabinetItemBehaviour>()));
		FoldersManagerBehaviour folders = UnityEngine.Object.FindObjectOfType<FoldersManagerBehaviour>(true);
		folders.CreateFolderPanel = Blank<CreateFolderPanelBehaviour>();
		folders.RenameFolderPanel = Blank<RenameFolderPanelBehaviour>();
		folders.CopyToFolderPanel = Blank<CopyToFolderPanelBehaviour>();
		// A score line of the add-to-folder list: a toggle with its title.
		Shown<Text>((Blank<AddToFolderPanelBehaviour>().ScoreLinePrefab = Prefab<Toggle>()).transform);
		// The settings' auto-sync line switches with its toggle.
		MyScoresSettingsBehaviour settings = Blank<MyScoresSettingsBehaviour>();
		Toggle autoSynch = Shown<Toggle>((settings.AutoSynchToggleLine = Shown<FolderSettingsToggleLineBehaviour>(settings.transform)).transform);
		settings.AutoSynchToggleLine.AdvancedToggle = autoSynch.gameObject.AddComponent<GameObjectToggleBehaviour>();
		autoSynch.onValueChanged.AddListener(settings.OnAutoSynchToggledHandler);
		// All purchases: its import and delete buttons, its lines (a purchase, a folder).
		AllPurchasesPanelBehaviour purchases = Blank<AllPurchasesPanelBehaviour>();
		purchases.ImportSelectedButton = Shown<ButtonColorDisableBehaviour>(purchases.transform);
		purchases.DeleteSelectedButton = Shown<ButtonColorDisableBehaviour>(purchases.transform);
		purchases.PurchaseLinePrefab = Prefab<PurchaseLineBehaviour>().GetComponent<RectTransform>();
		purchases.FolderSynchPrefab = Prefab<FolderLineBehaviour>().GetComponent<RectTransform>();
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

	/// <summary>The user's level picker in its panel: its choice reaches the panel.</summary>
	private static SelectUserLevelControllerBehaviour LevelPicker(PanelBase panel, UnityAction<int> onSelected)
	{
		SelectUserLevelControllerBehaviour picker = Shown<SelectUserLevelControllerBehaviour>(panel.transform);
		(picker.onSelectedEvent = new IntUnityEvent()).AddListener(onSelected);
		return picker;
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
		// The score view: a scroller whose content holds the score lines, with the cursor and the loop brackets drawn over them.
		ScrollRect scroller = Shown<ScrollRect>(null);
		RectTransform scores = scroller.content = Shown<RectTransform>(scroller.transform);
		RectTransform cursor = Shown<RectTransform>(scores);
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
		}
		// The page mode's scroller and its cursor.
		PScrollerBehaviour pages = Root<PScrollerBehaviour>();
		pages.PCursor = Shown<PCursorBehaviour>(null).GetComponent<RectTransform>();
		pages.LoopBracketOpen = loopOpen;
		pages.LoopBracketClose = loopClose;
		pages.PPageMask = Blank<PPageMaskBehaviour>();
		pages.PPageMask.LineMask = Blank<PLineMaskBehaviour>();
		pages.PPageMask.LineMask.EdgeTexture = Blank<RawImage>().rectTransform;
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
			s.ChooseAnnotationsScrollView = Blank<ScrollRect>().GetComponent<RectTransform>();
			s.ChooseAccompanimentScrollView = Shown<ScrollRect>(null).gameObject.AddComponent<ScrollViewRenderRequesterBehaviour>().GetComponent<RectTransform>();
			// The popups' rows (a prefab with its label) go into their shown containers.
			s.ChooseInPopUpButtonPrefab = Prefab<Button>(typeof(ChooseInPopUpButtonBehaviour));
			Shown<Text>(s.ChooseInPopUpButtonPrefab.transform);
			s.ChooseAccompanimentContainer = Shown<RectTransform>(null);
			s.ChooseAnnotationsContainer = Shown<RectTransform>(null);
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
			(p.TempoSlider = Blank<Slider>()).onValueChanged.AddListener(_ => p.OnTempoSliderValueChanged());
			// The play guide: a page per pin, slid sideways in its slider (a page wide).
			GuidePlayPhoneBehaviour guide = (p.GuidePopUp = Blank<Canvas>(typeof(GuidePlayPhoneBehaviour))).GetComponent<GuidePlayPhoneBehaviour>();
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
		});
		Root<StudioMenuBehaviour>();
		Root<PopupInitializerBehaviour>().DefaultStudioPopup = Popup<Canvas>(SceneCanvas(), typeof(DefaultStudioPopupBehaviour));
		Root<PrintingManagerBehaviour>();
		Root<WebCameraManagerBehaviour>();
		Root<TomContestControllerBehaviour>();
	}

	public static void Empty()
	{
		Root<EmptySceneBehaviour>();
	}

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

	public static void Tuner()
	{
		Gauge(Root<TunerControllerBehaviour>());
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

	public static void NewSheetRendering()
	{
		Root<ScorePlayerManager>();
		Root<ScoreAnnotationsEditor>();
		Root<AnnotationEditingUiManager>();
		Root<DebugScoreBaker>();
	}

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
