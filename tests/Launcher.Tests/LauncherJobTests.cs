/*
 * Drives the launcher end to end through LauncherRun, one fresh run per test, each with its own
 * temp folders and server data. A test may add server files, then calls Start to build the
 * launcher scene and RunUntil to step the engine loop until a condition holds. It then checks
 * written files, captured log lines, UI texts and whether a quit was requested. The launcher reads
 * its language from the environment once per run, so the module initializer sets French before any
 * test runs. The last test reaches a private comparison method by reflection.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LauncherJobTests
{
	// The launcher takes its language from the system once per run; these runs use French.
	[ModuleInitializer]
	internal static void UseFrench() => System.Environment.SetEnvironmentVariable("MELVOTRA_LANGUAGE", "French");

	[Fact]
	public void NewerVersionIsDownloadedWrittenAndRunThenTheLauncherQuits()
	{
		using LauncherRun run = new LauncherRun();
		run.AddInstaller("5.1.14.0", "installer 5.1.14.0");
		run.Start();
		List<string> progress = new List<string>();
		// The predicate runs once per engine step, so progress records the sequence of labels as
		// they change, not one entry per step.
		Assert.True(run.RunUntil(() =>
		{
			string text = run.Preloader.ProgressText.text;
			// Null texts are skipped, and a text is added only when it differs from the last one
			// recorded, so a label shown for many steps appears once.
			if (text != null && (progress.Count == 0 || progress[^1] != text)) progress.Add(text);
			return EngineLoop.QuitRequested;
		}));
		// The first label shown is 2%, in French because of the module initializer.
		Assert.Equal("Chargement 2%", progress[0]);
		Assert.Contains("Chargement 97%", progress);
		// The download lands under the run's TMPDIR, which LauncherRun points at Root/tmp.
		Assert.Equal("installer 5.1.14.0", File.ReadAllText(Path.Combine(run.Root, "tmp", "MelvotraInstall.exe")));
		// A Windows installer can't run here: the Documents fallback is written and tried too.
		Assert.Equal("installer 5.1.14.0", File.ReadAllText(Path.Combine(run.Root, "user", "Documents", "MelvotraInstall", "MelvotraInstall.exe")));
		Assert.Contains(run.Log, line => line.StartsWith("Cannot run installer from Documents folder"));
	}

	[Fact]
	public void AnInstallerWhoseDownloadFailsIsNeitherWrittenNorRunAndTheCheckStartsAgain()
	{
		using LauncherRun run = new LauncherRun();
		// This is the newer installer's path on the server; deleting it once its download has
		// started makes the server answer 404.
		string pulled = Path.Combine(run.ServerData, "desktop", "MelvotraInstall-5.1.14.0.exe");
		run.AddInstaller("5.1.14.0", "installer 5.1.14.0");
		run.Start();
		// The newer version is withdrawn from the server as its download starts: the download fails (404).
		Assert.True(run.RunUntil(() => run.Log.Any(line => line.StartsWith("DownloadPCInstalerCoroutine: "))));
		File.Delete(pulled);
		Assert.True(run.RunUntil(() => EngineLoop.QuitRequested));
		Assert.Equal(2, run.Log.Count(line => line == "CheckForUpdatesCoroutine"));
		Assert.Equal(File.ReadAllText(Path.Combine(run.ServerData, "desktop", "MelvotraInstall-5.1.13.1.exe")), File.ReadAllText(Path.Combine(run.Root, "tmp", "MelvotraInstall.exe")));
	}

	[Fact]
	public void WithNoNewerVersionTheInstalledAppIsStarted()
	{
		using LauncherRun run = new LauncherRun();
		// The launcher looks for the installed app in a fixed folder under the parent of
		// Application.dataPath.
		string app = Path.Combine(Directory.GetParent(Application.dataPath).ToString(), "MelvotraDownload", "MelvotraPC.exe");
		string started = Path.Combine(run.Root, "started");
		Directory.CreateDirectory(Path.GetDirectoryName(app));
		// The app is a shell script that touches the started file, so the file's existence proves
		// that the launcher executed it.
		File.WriteAllText(app, "#!/bin/sh\ntouch '" + started + "'\n");
		// Without the user execute bit, the script could not be started as a program.
		File.SetUnixFileMode(app, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		run.Start();
		Assert.True(run.RunUntil(() => EngineLoop.QuitRequested));
		// The app runs on its own after the launcher quits, so the loop keeps stepping until the
		// file shows up.
		Assert.True(run.RunUntil(() => File.Exists(started)));
		// With an installed app and no newer version, no installer is downloaded.
		Assert.False(File.Exists(Path.Combine(run.Root, "tmp", "MelvotraInstall.exe")));
	}

	[Fact]
	public void WithNoNewerVersionAndNoInstalledAppTheServersInstallerIsDownloaded()
	{
		using LauncherRun run = new LauncherRun();
		run.Start();
		Assert.True(run.RunUntil(() => EngineLoop.QuitRequested));
		// With no app in that folder, the launcher logs the failed lookup and falls back to
		// downloading the server's installer.
		Assert.Contains(run.Log, line => line.StartsWith("Cannot find local file to start at"));
		Assert.True(File.Exists(Path.Combine(run.Root, "tmp", "MelvotraInstall.exe")));
	}

	[Fact]
	public void ForcedLauncherUpdateShowsTheBlockerAndTheButtonOpensTheUpdatePage()
	{
		using LauncherRun run = new LauncherRun();
		// A minimum of 9 is above the launcher's own version, which forces the full-screen
		// blocker.
		run.SetMinLauncherVersion(9);
		run.Start();
		Assert.True(run.RunUntil(() => run.Manager.FullScreenLauncherBlocker.activeSelf));
		// While the blocker is up, the progress label is hidden and the launcher keeps running
		// until the button is pressed.
		Assert.False(run.Preloader.ProgressText.enabled);
		Assert.False(EngineLoop.QuitRequested);
		run.Manager.FullScreenLauncherBlocker.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.True(EngineLoop.QuitRequested);
		// Exactly one URL was opened, and it ends in the launcherUpdateUrl path that
		// SetMinLauncherVersion wrote to launcher.json.
		Assert.EndsWith("/files/launcher/update.html", Assert.Single(Application.OpenedURLs));
	}

	[Fact]
	public void WithNoServerTheNetworkErrorShowsAndTheCheckRetries()
	{
		using LauncherRun run = new LauncherRun(server: false);
		run.Start();
		// At least two checks in the log show that the launcher retries after the error instead of
		// quitting.
		Assert.True(run.RunUntil(() => run.Log.FindAll(line => line == "CheckForUpdatesCoroutine").Count >= 2));
		Assert.StartsWith("Erreur réseau : ", run.Preloader.ExtraText.text);
		Assert.EndsWith("Contactez Melvotra pour que nous vous aidions.", run.Preloader.ExtraText.text);
		Assert.False(EngineLoop.QuitRequested);
	}

	[Fact]
	public void TheBlockersTextsFollowTheSystemLanguage()
	{
		using LauncherRun run = new LauncherRun();
		run.SetMinLauncherVersion(9);
		run.Start();
		Assert.True(run.RunUntil(() => run.Manager.FullScreenLauncherBlocker.activeSelf));
		EngineLoop.Step();
		Text[] texts = run.Manager.FullScreenLauncherBlocker.GetComponentsInChildren<Text>();
		// The texts come in hierarchy order: the message first, then the button label.
		Assert.Equal(new[] { "Ce lanceur n'est plus à jour. Installez le nouveau pour continuer.", "Mettre à jour" }, texts.Select(t => t.text));
	}

	[Theory]
	[InlineData("5.1.13.1", false)]
	[InlineData("5.1.12.99", false)]
	[InlineData("5.1.13.2", true)]
	[InlineData("5.2.0.0", true)]
	[InlineData("6.0", true)]
	public void NewVersionAvailableComparesTheFourPartsWithTheLaunchersOwnVersion(string serverVersion, bool newer)
	{
		using LauncherRun run = new LauncherRun(server: false);
		LauncherManagerBehaviour manager = run.Start();
		EngineLoop.Step();
		// NewVersionAvailable is private, so it is found by name through reflection; renaming it
		// or changing its parameters breaks this test.
		MethodInfo compare = typeof(LauncherManagerBehaviour).GetMethod("NewVersionAvailable", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.Equal(newer, (bool)compare.Invoke(manager, new object[] { serverVersion }));
	}
}
