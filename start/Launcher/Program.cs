// The host's part for the launcher (Unity loads the scene and runs the loop): builds the launcher
// scene's objects as its scene holds them and runs the engine loop until Application.Quit.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class LauncherScene
{
	public static LauncherManagerBehaviour Build()
	{
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
		GameObject preloaderObject = new GameObject("Preloader", typeof(RectTransform));
		preloaderObject.transform.SetParent(canvas.transform);
		PreloaderBehaviour preloader = preloaderObject.AddComponent<PreloaderBehaviour>();
		preloader.Cursor = (RectTransform)Child(preloaderObject, "Cursor").transform;
		preloader.ProgressText = Child(preloaderObject, "ProgressText").AddComponent<Text>();
		preloader.ExtraText = Child(preloaderObject, "ExtraText").AddComponent<Text>();
		// The blocker shown to a launcher that is too old: its message and its update button, each labelled in the four languages.
		GameObject blocker = Child(canvas, "FullScreenLauncherBlocker");
		Label(Child(blocker, "Text"), "This launcher is out of date. Please install the new one to go on.", "Ce lanceur n'est plus à jour. Installez le nouveau pour continuer.",
			"Dieser Launcher ist veraltet. Bitte installieren Sie den neuen, um fortzufahren.", "このランチャーは古くなっています。続けるには新しいランチャーをインストールしてください。");
		GameObject button = Child(blocker, "UpdateButton");
		Label(Child(button, "Text"), "Update", "Mettre à jour", "Aktualisieren", "アップデート");
		LauncherManagerBehaviour manager = new GameObject("LauncherManager").AddComponent<LauncherManagerBehaviour>();
		button.AddComponent<Button>().onClick.AddListener(manager.OnLauncherUpdateClick);
		manager.Preloader = preloader;
		manager.MainCanvas = canvas.GetComponent<Canvas>();
		manager.IntroVideo = new GameObject("IntroVideo").AddComponent<VideoPlayer>();
		manager.FullScreenLauncherBlocker = blocker;
		return manager;
	}

	private static void Label(GameObject label, string english, string french, string german, string japanese)
	{
		label.AddComponent<Text>();
		TranslateBehaviour translate = label.AddComponent<TranslateBehaviour>();
		(translate.Eng, translate.Fr, translate.De, translate.Jp) = (english, french, german, japanese);
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(parent.transform);
		return child;
	}
}

public static class Program
{
	// Usage: StartLauncher [--server http://127.0.0.1:5080] [--seconds N]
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
		LauncherScene.Build();
		EngineLoop.Run(seconds);
		return 0;
	}
}
