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
		Shown<SelectCabinetSongsButtonBehaviour>(null); // the header's select button, which the edit bar's actions look up
		Root<FoldersManagerBehaviour>();
		BlankTextures(Root<IconsManagerBehaviour>(), InstrumentDataConverter.GetAllInstrumentIds().Count);
		Root<BackgroundCoroutinesBehaviour>();
		Root<BannerManagerBehaviour>();
		Root<AutoSynchManagerBehaviour>();
		Root<SongDetailsDownloaderBehaviour>();
		Root<CoverImageLoaderBehaviour>();
		Root<MyCabinetMenuBehaviour>().IsAlwaysActive = true; // the poster check and cabinet reloads run on it while another tab is open
		Root<SearchPanelBehaviour>().DownloadMoreTxtPrefab = Prefab<Text>().gameObject;
		Root<FiltersManagerBehaviour>();
		With(Root<DiscoverPanelBehaviour>(), d => { d.CategorySectionPrefab = Prefab<CategorySectionBehaviour>(); d.ScrollManager = Blank<DisablingScrollBehaviour>(); });
		Root<NavigationBarBehaviour>();
		ProductPages();
		ShopParts(canvas);
	}

	/// <summary>The shop's other parts: the notification manager, the promo code popup, discover's instrument picker; discover's rows (a category row lays out its own banners), the section panel and the search panel, each in its own layout or grid.</summary>
	private static void ShopParts(RectTransform canvas)
	{
		UnityEngine.Object.FindObjectOfType<ShopBehaviour>(true).NotificationManager = Root<NotificationManagerBehaviour>();
		DiscoverPanelBehaviour discover = UnityEngine.Object.FindObjectOfType<DiscoverPanelBehaviour>(true);
		RedeemCodePanelBehaviour redeem = Popup<RedeemCodePanelBehaviour>(canvas);
		// Discover's own instrument picker (the profile has another): its choice sets the shop instrument.
		SelectInstrumentPanelBehaviour pick = discover.SelectInstrumentPanel = Blank<SelectInstrumentPanelBehaviour>();
		pick.Controller = Shown<SelectInstrumentControllerBehaviour>(pick.transform);
		pick.Controller.InstrumentType = SelectInstrumentControllerBehaviour.InstrumentSelectType.Search;
		(pick.Controller.onSelectedEvent = new SelectInstrumentControllerBehaviour.UnitySelectEvent()).AddListener(pick.UpdateSubInstrument);
		OnLoaded(() =>
		{
			// The profile's redeem button opens the promo code popup.
			UnityEngine.Object.FindObjectOfType<ScreenManager>(true).Profile.RedeemCodePanel = redeem;
			Parts(discover, "layout");
			Parts(discover.CategorySectionPrefab, "Layout");
			Parts(discover.SectionPanel, nameof(discover.SectionPanel.grid));
			// The search panel: its field (typing searches), its scroll and its own results grid.
			SearchPanelBehaviour search = UnityEngine.Object.FindObjectOfType<SearchPanelBehaviour>(true);
			Parts(search, nameof(search.SearchInput), nameof(search.SongsScroll), nameof(search.CustomGrid));
			search.SearchInput.Input.onValueChanged.AddListener(_ => search.OnKeywordValueChangedHandler());
			// Its banner slots (a picture each; a click searches with the banner's filters).
			search.Banners = Enumerable.Range(0, 3).Select(i =>
			{
				BannerBehaviour banner = Shown<BannerBehaviour>(search.transform);
				banner.Image = banner.gameObject.AddComponent<RawImage>();
				Clicks(banner.gameObject, () => search.OnBannerClick(banner));
				return banner;
			}).ToArray();
			// The bottom banners: discover's is the banner manager's discover slot; the countdown sales show on discover and my scores.
			BannerManagerBehaviour banners = UnityEngine.Object.FindObjectOfType<BannerManagerBehaviour>(true);
			Parts(discover, nameof(discover.BottomBanner));
			banners.DiscoverBottomBanner = discover.BottomBanner;
			MyCabinetMenuBehaviour scores = UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>(true);
			banners.CountdownBanners = new[] { discover.CountdownBanner, scores.CountdownBanner };
			// A new shop instrument (music theory or another) switches the navigation's tabs.
			UnityEngine.Object.FindObjectOfType<SettingsManagerBehaviour>(true).onShopInstrumentChanged.AddListener(UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>(true).OnShopInstrumentChanged);
		});
	}

	private static void ProductPages()
	{
		ScreenManager screens = UnityEngine.Object.FindObjectOfType<ScreenManager>(true);
		screens.ScoreMasterpieceProductPage = ProductPage(ShopStateBehaviour.ScoreType.Regular);
		screens.BundleMasterpieceProductPage = ProductPage(ShopStateBehaviour.ScoreType.Bundle);
		screens.BandMasterpieceProductPage = ProductPage(ShopStateBehaviour.ScoreType.Bands);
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
			// The piece's selectors (sub-instrument, arrangement, level): each lays out copies of its selector prefab, a label with a toggle.
			Parts(master, nameof(master.SelectorsLayout), nameof(master.SubInstrumentSelectorGroup), nameof(master.ArrangementSelectorGroup), nameof(master.LevelSelectorGroup),
				nameof(master.FreeScoreMarker), nameof(master.ViewDetailsButton), nameof(master.BottomPanelFitter));
			foreach (MasterpieceSelectorGroupBehaviour group in new[] { master.SubInstrumentSelectorGroup, master.ArrangementSelectorGroup, master.LevelSelectorGroup })
			{
				Parts(group, nameof(group.Layout));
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
			// The page's controls: the wishlist toggle, the bottom buttons (subscribe, buy, add) and the preview buttons, which show their progress on a ring.
			(product.WishlistToggle = Shown<GameObjectToggleBehaviour>(product.transform)).NativeToggle.onValueChanged.AddListener(_ => product.OnWishlistClick());
			ProductPageBottomButtonsBehaviour bottom = product.PPBottomButtons;
			bottom.ProductPage = product;
			Clicks(bottom.GoPremiumButton, bottom.OnGoPremiumClick);
			Clicks(bottom.BuyButton, bottom.OnBuyButtonClick);
			Clicks(bottom.DownloadButton, bottom.OnDownloadButtonClick);
			foreach (Component owner in new Component[] { master, product })
			{
				Parts(owner, "AudioStreamButton");
				AudioStreamButtonWithProgressBehaviour audio = (AudioStreamButtonWithProgressBehaviour)owner.GetType().GetField("AudioStreamButton").GetValue(owner);
				CircleProgressBarBehaviour ring = Shown<CircleProgressBarBehaviour>(audio.transform);
				ring.fillImage = ring.gameObject.AddComponent<Image>();
				audio.ProgressBar = ring;
				Clicks(audio.gameObject, audio.OnClick);
			}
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
			Component part = (Component)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
			part.transform.SetParent(owner.transform, false);
			part.gameObject.SetActive(true);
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

	private static void With<T>(T behaviour, Action<T> wire) => wire(behaviour);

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
				Environment.SetEnvironmentVariable("MELVOTRA_SERVER", args[i + 1]);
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
}
