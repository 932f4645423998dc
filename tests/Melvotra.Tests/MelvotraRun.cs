using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using WebService;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// One Melvotra start as start/Melvotra makes it, with its own folders, against the web service stand-in
// on a free loopback port. Use it inside FreshApp.Run, so that each start has the static state of a new process.
public sealed class MelvotraRun : IDisposable
{
	public readonly string Root;
	/// <summary>The folders stay for the next start, which is given them.</summary>
	public bool NextStart;
	public readonly List<string> Log = new List<string>();
	public readonly List<string> Exceptions = new List<string>();
	public string ServerData => Path.Combine(Root, "server");
	public Store Store => WebServiceHost.StoreOf(server);
	private readonly WebApplication server;
	private readonly string oldTemp = Environment.GetEnvironmentVariable("TMPDIR"), oldHome = Environment.GetEnvironmentVariable("HOME");

	/// <summary>A start on new folders, or on those that a previous start left (the app's home and the server's data).</summary>
	public MelvotraRun(string root = null)
	{
		Root = root ?? NewRoot();
		int port = FreePort();
		server = System.Threading.Tasks.Task.Run(() => WebServiceHost.StartAsync(ServerData, "http://127.0.0.1:" + port)).GetAwaiter().GetResult();
		Program.UseServer("http://127.0.0.1:" + port);
		Environment.SetEnvironmentVariable("MELVOTRA_HOME", Path.Combine(Root, "home"));
		Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
		Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "user"));
		Directory.CreateDirectory(Path.Combine(Root, "tmp"));
		Directory.CreateDirectory(Path.Combine(Root, "user", "Documents"));
		EngineLoop.Reset();
		Application.logMessageReceived += OnLog;
	}

	public void Start() => MelvotraScenes.Start();

	public bool RunUntil(Func<bool> done, double seconds = 30) => EngineLoop.RunUntil(done, seconds);

	/// <summary>Runs the loop for the given game seconds.</summary>
	public void RunFor(float seconds)
	{
		float end = Time.time + seconds;
		EngineLoop.RunUntil(() => Time.time >= end, 60);
	}

	public string[] Requests => Store.Requests.ToArray();

	// ---- helpers the job tests share (import them with `using static MelvotraRun;`) ----

	/// <summary>The token the signed-in accounts hold.</summary>
	public const string SignedInToken = "0123456789abcdef0123456789abcdef01234567";

	/// <summary>
	/// The account on the server (unless it has one of that email already), the rest of the server's state set by seed, and signed in on this device
	/// as a previous run left it: its token in PlayerPrefs, past the welcome, the forced registration and the free scores' offer; withProfile also keeps its instrument and level there.
	/// </summary>
	public static void SignIn(MelvotraRun run, Account account, Action<State> seed = null, bool withProfile = false)
	{
		run.Store.Update(s =>
		{
			if (!s.Accounts.Any(a => a.Email == account.Email)) s.Accounts.Add(account);
			s.Tokens[SignedInToken] = new Token { Email = account.Email, Expires = DateTime.UtcNow.AddDays(10).ToString(Store.DateFormat, CultureInfo.InvariantCulture) };
			seed?.Invoke(s);
		});
		PlayerPrefs.SetString(PlayerPrefsKeys.AuthToken, SignedInToken);
		PlayerPrefs.SetInt(PlayerPrefsKeys.UserLoggedIn, 1);
		PlayerPrefs.SetString(PlayerPrefsKeys.UserEmail, account.Email);
		if (withProfile)
		{
			PlayerPrefs.SetString(PlayerPrefsKeys.UserInstrumentId, account.InstrumentId.ToString(CultureInfo.InvariantCulture));
			PlayerPrefs.SetString(PlayerPrefsKeys.UserLevelId, account.LevelId.ToString(CultureInfo.InvariantCulture));
		}
		PlayerPrefs.SetInt(PlayerPrefsKeys.AppOpenedFirstTime, 1);
		PlayerPrefs.SetInt(PlayerPrefsKeys.ForceRegisterPopupPassed, 1);
		PlayerPrefs.SetInt(PlayerPrefsKeys.HasPersonalizedFreeScores, 1);
		PlayerPrefs.Save();
	}

	/// <summary>The shop scene is loaded, its screens are there and a signed-in start's sync of new purchases is over.</summary>
	public bool ShopIsUp => Log.Contains("Scene loaded: ShopRedesign") && BasicObjects.Instance?.ScreenManager?.Scores != null && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened
		&& (PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) != 1 || Requests.Any(r => r.Contains(" iCheckNewPurchases ")));

	/// <summary>Starts the app, runs it until ready (by default: until the shop is up), then the given seconds more.</summary>
	public static void StartInShop(MelvotraRun run, Func<bool> ready = null, float settle = 2)
	{
		run.Start();
		Until(run, ready ?? (() => run.ShopIsUp));
		run.RunFor(settle);
	}

	/// <summary>Runs the loop until done, else fails with the exceptions and the log's end.</summary>
	public static void Until(MelvotraRun run, Func<bool> done, double seconds = 30) =>
		Assert.True(run.RunUntil(done, seconds), "Timed out; exceptions:\n" + string.Join("\n----\n", run.Exceptions) + "\nlog tail:\n" + string.Join("\n", run.Log.TakeLast(40)));

	public static void NoExceptions(MelvotraRun run) => Assert.True(run.Exceptions.Count == 0, string.Join("\n----\n", run.Exceptions));

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		Log.Add(condition);
		if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stackTrace);
	}

	private static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		EngineLoop.Reset();
		System.Threading.Tasks.Task.Run(async () => { await server.StopAsync(); await server.DisposeAsync(); }).GetAwaiter().GetResult();
		Environment.SetEnvironmentVariable("TMPDIR", oldTemp);
		Environment.SetEnvironmentVariable("HOME", oldHome);
		if (!NextStart) Directory.Delete(Root, true);
	}

	public static string NewRoot() => Directory.CreateTempSubdirectory("melvotra-test-").FullName;
}

// Runs a test body (a static method of this assembly) in a fresh copy of the app's assemblies (product,
// stand-ins, start, this one) in their own AssemblyLoadContext: the classes' static state is that of a new process.
public static class FreshApp
{
	/// <summary>Runs the body with the arguments (strings, numbers) in its fresh copy of the app.</summary>
	public static void Run(Type type, string bodyName, params object[] args)
	{
		Assembly tests = new Context().LoadFromAssemblyPath(typeof(FreshApp).Assembly.Location);
		try
		{
			tests.GetType(type.FullName).GetMethod(bodyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}

	/// <summary>An earlier start's body (given new folders and the arguments), then the next start's body on the folders it left (given them).</summary>
	public static void RunAfter(Type type, string earlier, string next, params object[] earlierArgs)
	{
		string root = MelvotraRun.NewRoot();
		Run(type, earlier, earlierArgs.Prepend(root).ToArray());
		Run(type, next, root);
	}

	private sealed class Context : AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
		}
	}
}
