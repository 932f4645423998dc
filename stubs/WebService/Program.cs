// Stand-in of the product's web service and of every other server the app calls (launcher service, connectivity probe, analytics, mail list, file host).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WebService
{
	public static class WebServiceHost
	{
		public static string DefaultDataDir => Path.Combine(Path.GetTempPath(), "melvotra-webservice");
		public static string CatalogueDir => Path.Combine(AppContext.BaseDirectory, "catalogue");

		public static async Task Main(string[] args)
		{
			var app = Build(args);
			await app.StartAsync();
			Console.WriteLine("WebService listening on " + string.Join(", ", Addresses(app)) + ", data folder " + StoreOf(app).DataDir);
			await app.WaitForShutdownAsync();
		}

		// Started app on url (port 0 picks a free port: read it back with Addresses).
		public static async Task<WebApplication> StartAsync(string dataDir, string url)
		{
			var app = Build(new[] { "--data", dataDir, "--urls", url });
			await app.StartAsync();
			return app;
		}

		public static string[] Addresses(WebApplication app) =>
			app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.ToArray() ?? app.Urls.ToArray();

		public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

		public static WebApplication Build(string[] args)
		{
			string dataDir = ArgValue(args, "--data") ?? Environment.GetEnvironmentVariable("WEBSERVICE_DATA") ?? DefaultDataDir;
			var rest = args.ToList();
			int i = rest.IndexOf("--data");
			if (i >= 0) rest.RemoveRange(i, Math.Min(2, rest.Count - i));
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = rest.ToArray(), ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.ClearProviders();
			builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.Logging.AddFilter("WebService", LogLevel.Information);
			var store = Store.Open(dataDir);
			builder.Services.AddSingleton(store);
			var app = builder.Build();
			var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("WebService");
			var desktop = new DesktopService(store, log);
			// Every request answered, as "METHOD host/path action -> status" (for analytics: the event), in the log and in store.Requests.
			app.Use(async (c, next) =>
			{
				await next();
				string host = c.Request.Headers["X-Original-Host"].ToString();
				string line = c.Request.Method + " " + (host == "" ? c.Request.Host.ToString() : host) + c.Request.Path + (c.Items["action"] is string action ? " " + action : "") + " -> " + c.Response.StatusCode;
				store.Requests.Enqueue(line);
				log.LogInformation("{Request}", line);
			});
			app.MapPost("/ims/desktop/index.php", (HttpRequest r) => Launcher.Handle(r, store));
			app.MapPost("/desktop/index.php", (HttpRequest r) => desktop.Handle(r));
			app.MapGet("/files/{**path}", (string path) => ServeFile(store, path));
			app.MapMethods("/files/{**path}", new[] { "POST", "PUT" }, (HttpRequest r, string path) => SaveFile(r, store, path));
			app.MapPost("/track", (HttpRequest r) => Analytics(r, store, "track"));
			app.MapPost("/engage", (HttpRequest r) => Analytics(r, store, "engage"));
			// Here PUT, POST and PATCH all store the body alike, whereas Mailchimp adds or updates
			// a member only on PUT and answers PATCH for an unknown member with 404.
			app.MapMethods("/3.0/lists/{list}/members/{hash}", new[] { "PUT", "POST", "PATCH" }, (HttpRequest r, string list, string hash) => MailList(r, store, list, hash));
			app.MapGet("/", () => Results.Text("OK"));
			// Any other host's files live under hosts/<original host>/<path> in the data folder: GET serves them, PUT stores them.
			app.MapFallback("{**path}", async (HttpContext c) =>
			{
				string host = c.Request.Headers["X-Original-Host"].ToString().Split(':')[0];
				// The recordings bucket reached straight by the AWS SDK (MELVOTRA_S3_ENDPOINT, path style) is kept where its public address serves it.
				if (host == "" && c.Request.Path.StartsWithSegments("/melvotra-recordings")) host = "s3.eu-central-1.amazonaws.com";
				string rel = host == "" ? null : "hosts/" + host + c.Request.Path.Value;
				if (rel != null && c.Request.Method == "GET" && store.FilePath(rel) is string f && File.Exists(f)) { await ServeFile(store, rel).ExecuteAsync(c); return; }
				// Any PUT here, S3 included, is answered with the text 1 and no ETag header, while
				// S3 answers an object upload with an empty body and an ETag.
				if (rel != null && c.Request.Method == "PUT") { await (await SaveFile(c.Request, store, rel)).ExecuteAsync(c); return; }
				// The team's automation web hooks (https://hooks.sheetmusic.example/<name>): their fields go to analytics.jsonl as "hook <name>".
				if (host == "hooks.sheetmusic.example" && c.Request.HasFormContentType) { store.AppendAnalytics("hook" + c.Request.Path.Value.Replace('/', ' '), System.Text.Json.JsonSerializer.Serialize((await c.Request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString()))); await c.Response.WriteAsync("1"); return; }
				log.LogWarning("Unknown route {Method} {Host}{Path}", c.Request.Method, host, c.Request.Path);
				// A GET for a missing file gets an empty 404 here, where S3 sends an XML NoSuchKey
				// error.
				c.Response.StatusCode = c.Request.Method == "GET" ? 404 : 200;
				await c.Response.WriteAsync(c.Request.Method == "GET" ? "" : "[]");
			});
			return app;
		}

		static string ArgValue(string[] args, string name)
		{
			int i = Array.IndexOf(args, name);
			if (i >= 0 && i + 1 < args.Length) return args[i + 1];
			var eq = args.FirstOrDefault(a => a.StartsWith(name + "="));
			return eq?.Substring(name.Length + 1);
		}

		static IResult ServeFile(Store store, string path)
		{
			string full = store.FilePath(path);
			if (full == null || !File.Exists(full)) return Results.NotFound();
			string type = Path.GetExtension(full).ToLowerInvariant() switch
			{
				".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".json" => "application/json", ".xml" or ".musicxml" => "application/xml",
				".html" => "text/html", ".txt" => "text/plain", ".mp3" => "audio/mpeg", ".zip" => "application/zip", _ => "application/octet-stream"
			};
			return Results.File(full, type);
		}

		static async Task<IResult> SaveFile(HttpRequest c, Store store, string path)
		{
			string full = store.FilePath(path);
			if (full == null) return Results.BadRequest();
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			using (var fs = File.Create(full))
			{
				if (c.ContentType?.StartsWith("multipart/") == true)
				{
					var form = await c.ReadFormAsync();
					if (form.Files.Count > 0) await form.Files[0].CopyToAsync(fs);
				}
				else await c.Body.CopyToAsync(fs);
			}
			return Results.Text("1");
		}

		// MixPanel track/engage: base64 "data" field holding a JSON object; "1" accepted, "0" refused (not base64 or not JSON), or {status, error} in verbose mode.
		// Only accepted payloads are kept (analytics.jsonl).
		static async Task<IResult> Analytics(HttpRequest c, Store store, string kind)
		{
			var form = c.HasFormContentType ? await c.ReadFormAsync() : null;
			string data = form != null ? form["data"].ToString() : await new StreamReader(c.Body).ReadToEndAsync();
			string error = "";
			try
			{
				// Only one JSON object passes and no project token is checked, whereas Mixpanel's
				// track and engage also take an array of events and refuse data without a token.
				var payload = System.Text.Json.Nodes.JsonNode.Parse(Convert.FromBase64String(data)) as System.Text.Json.Nodes.JsonObject ?? throw new FormatException("not a JSON object");
				c.HttpContext.Items["action"] = payload["event"]?.ToString();
				store.AppendAnalytics(kind, data);
			}
			catch (Exception e) { error = "data, missing or invalid: " + e.Message; }
			if (form != null && form["verbose"] == "1")
				return Results.Text(System.Text.Json.JsonSerializer.Serialize(new { status = error == "" ? 1 : 0, error }), "application/json");
			return Results.Text(error == "" ? "1" : "0");
		}

		// MailChimp member upsert: stores the member JSON under list/hash and echoes it.
		static async Task<IResult> MailList(HttpRequest c, Store store, string list, string hash)
		{
			string body = await new StreamReader(c.Body).ReadToEndAsync();
			// The body is stored and echoed exactly as sent, while Mailchimp checks the fields and
			// answers with its own member record instead.
			store.Update(s => s.MailList[list + "/" + hash] = body);
			return Results.Text(body, "application/json");
		}
	}
}
