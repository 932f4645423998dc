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
		Root<ScreenManager>();
		Root<ShopBehaviour>().WelcomeRegisterPanel = WelcomePanel();
		Root<SettingsManagerBehaviour>();
		Root<PopupInitializerBehaviour>();
		Root<FrameRateManagerBehaviour>(typeof(RawImage));
		Root<FoldersManagerBehaviour>();
		BlankTextures(Root<IconsManagerBehaviour>(), InstrumentDataConverter.GetAllInstrumentIds().Count);
		Root<BackgroundCoroutinesBehaviour>();
		Root<BannerManagerBehaviour>();
		Root<AutoSynchManagerBehaviour>();
		Root<SongDetailsDownloaderBehaviour>();
		Root<CoverImageLoaderBehaviour>();
		Root<MyCabinetMenuBehaviour>().IsAlwaysActive = true; // the poster check and cabinet reloads run on it while another tab is open
		Root<SearchPanelBehaviour>().DownloadMoreTxtPrefab = Blank<Text>().gameObject;
		Root<FiltersManagerBehaviour>();
		With(Root<DiscoverPanelBehaviour>(), d => { d.CategorySectionPrefab = Blank<CategorySectionBehaviour>(); d.ScrollManager = Blank<DisablingScrollBehaviour>(); });
		Root<NavigationBarBehaviour>();
	}

	public static void ChooseLevel()
	{
		Root<ChooseLevelControllerBehaviour>();
	}

	/// <summary>The studio (Studio, StudioPhoneNew and the page mode StudioPage).</summary>
	public static void Studio()
	{
		Root<BasicObjects>();
		Root<StudioInitializerBehaviour>();
		Root<StudioPlayerBehaviour>();
		Root<VisualInstrumentsManagerBehaviour>();
		Root<StudioMenuBehaviour>();
		Root<PopupInitializerBehaviour>();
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
		Root<WaitModeControllerBehaviour>();
	}

	public static void Tuner()
	{
		Root<TunerControllerBehaviour>();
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
