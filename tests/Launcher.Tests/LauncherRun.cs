/*
 * Sets up one isolated launcher start. A unique temp root holds the server data plus tmp, user and
 * home folders, and environment variables point the launcher at them and at a loopback port. A
 * Unity log hook copies every message into Log. A test constructs it, may add server files, then
 * calls Start and RunUntil. Dispose unhooks the log, stops the server, restores TMPDIR and HOME,
 * and deletes the root. Test parallelization is disabled because the environment and the engine
 * loop are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using WebService;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// One launcher start as start/Launcher makes it, with its own folders, against the web service
// stand-in on a free loopback port (or, with server false, against a closed one).
public sealed class LauncherRun : IDisposable
{
	/// <summary>
	/// The folder name is unique per run, so runs never share files; everything else lives under it
	/// and is deleted in Dispose.
	/// </summary>
	public readonly string Root = Directory.CreateTempSubdirectory("launcher-test-").FullName;
	/// <summary>
	/// Holds every Unity log message in order, filled by OnLog between construction and Dispose.
	/// </summary>
	public readonly List<string> Log = new List<string>();
	public LauncherManagerBehaviour Manager;
	public string ServerData => Path.Combine(Root, "server");
	private WebApplication server;
	/// <summary>
	/// TMPDIR and HOME are captured at construction so that Dispose can restore them; the other
	/// variables set here are not restored.
	/// </summary>
	private readonly string oldTemp = Environment.GetEnvironmentVariable("TMPDIR"), oldHome = Environment.GetEnvironmentVariable("HOME");

	public LauncherRun(bool server = true)
	{
		// A port is picked even without a server, so in that case the launcher gets an address
		// that nothing listens on.
		int port = FreePort();
		if (server)
		{
			// A constructor cannot await, so the host is started on a pool thread and waited on
			// synchronously.
			this.server = System.Threading.Tasks.Task.Run(() => WebServiceHost.StartAsync(ServerData, "http://127.0.0.1:" + port)).GetAwaiter().GetResult();
		}
		Environment.SetEnvironmentVariable("MELVOTRA_SERVER", "http://127.0.0.1:" + port);
		Environment.SetEnvironmentVariable("MELVOTRA_HOME", Path.Combine(Root, "home"));
		Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
		Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "user"));
		Directory.CreateDirectory(Path.Combine(Root, "tmp"));
		Directory.CreateDirectory(Path.Combine(Root, "user", "Documents"));
		EngineLoop.Reset();
		Application.logMessageReceived += OnLog;
	}

	public LauncherManagerBehaviour Start()
	{
		Manager = LauncherScene.Build();
		return Manager;
	}

	public PreloaderBehaviour Preloader => Manager.Preloader;

	public void AddInstaller(string version, string content)
	{
		File.WriteAllText(Path.Combine(ServerData, "desktop", "MelvotraInstall-" + version + ".exe"), content);
	}

	public void SetMinLauncherVersion(int version)
	{
		File.WriteAllText(Path.Combine(ServerData, "desktop", "launcher.json"),
			"{\"minLauncherVersion\": " + version + ", \"launcherUpdateUrl\": \"/files/launcher/update.html\"}");
	}

	/// <summary>
	/// Steps the engine loop until done returns true, with a limit of 30; the tests assert on the
	/// returned result.
	/// </summary>
	public bool RunUntil(Func<bool> done) => EngineLoop.RunUntil(done, 30);

	private void OnLog(string condition, string stackTrace, LogType type) => Log.Add(condition);

	private static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// Binding to port 0 lets the OS choose a free port, which is read back before the listener
		// is released so that the server can bind it.
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		EngineLoop.Reset();
		if (server != null)
		{
			// Stopping and disposing are both awaited on a pool thread, because Dispose is
			// synchronous.
			System.Threading.Tasks.Task.Run(async () => { await server.StopAsync(); await server.DisposeAsync(); }).GetAwaiter().GetResult();
		}
		Environment.SetEnvironmentVariable("TMPDIR", oldTemp);
		Environment.SetEnvironmentVariable("HOME", oldHome);
		// The recursive delete removes the server data, downloads and user folders of this run.
		Directory.Delete(Root, true);
	}
}
