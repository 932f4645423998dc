// Stand-in of the launcher's update service (GetLatestDesktopVersion), computed from the data folder's desktop/ files.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace WebService
{
	public static class Launcher
	{
		public static async Task<IResult> Handle(HttpRequest c, Store store)
		{
			var form = await c.ReadFormAsync();
			if (form["action"] != "GetLatestDesktopVersion") return Results.Text("[]", "application/json");
			string dir = Path.Combine(store.DataDir, "desktop");
			bool mac = form["platform"] == "mac";
			string prefix = mac ? "MelvotraMac-" : "MelvotraInstall-", ext = mac ? ".zip" : ".exe";
			var newest = (Directory.Exists(dir) ? Directory.GetFiles(dir, prefix + "*" + ext) : new string[0])
				.Select(f => Path.GetFileName(f))
				.Select(n => (name: n, ver: n.Substring(prefix.Length, n.Length - prefix.Length - ext.Length)))
				.Where(x => ParseVersion(x.ver) != null)
				.OrderByDescending(x => ParseVersion(x.ver), VersionComparer).FirstOrDefault();
			string baseUrl = c.Scheme + "://" + c.Host;
			var settings = ReadSettings(dir);
			long minLauncher = settings?["minLauncherVersion"]?.GetValue<long>() ?? 0;
			string updateUrl = settings?["launcherUpdateUrl"]?.GetValue<string>() ?? "";
			if (updateUrl.StartsWith("/")) updateUrl = baseUrl + updateUrl;
			long.TryParse(form["launcherVersion"], out long launcherVersion);
			var reply = new JsonArray(
				newest.name == null ? "" : newest.ver,
				newest.name == null ? "" : baseUrl + "/files/desktop/" + Uri.EscapeDataString(newest.name),
				launcherVersion >= minLauncher ? "" : updateUrl);
			return Results.Text(reply.ToJsonString(Store.Wire), "application/json");
		}

		static JsonNode ReadSettings(string dir)
		{
			string f = Path.Combine(dir, "launcher.json");
			return File.Exists(f) ? JsonNode.Parse(File.ReadAllText(f)) : null;
		}

		static int[] ParseVersion(string v)
		{
			var parts = v.Split('.');
			if (parts.Length != 4) return null;
			var n = new int[4];
			for (int i = 0; i < 4; i++) if (!int.TryParse(parts[i], out n[i])) return null;
			return n;
		}

		static readonly System.Collections.Generic.Comparer<int[]> VersionComparer = System.Collections.Generic.Comparer<int[]>.Create((a, b) =>
		{
			for (int i = 0; i < 4; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
			return 0;
		});
	}
}
