// Stand-in of the app's web service (desktop/index.php): one handler per action, computed from the stored state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace WebService
{
	public partial class DesktopService
	{
		readonly Store store;
		readonly ILogger log;
		readonly Dictionary<string, (bool write, Func<State, Req, JsonNode> run)> actions = new Dictionary<string, (bool, Func<State, Req, JsonNode>)>();

		public DesktopService(Store store, ILogger log)
		{
			this.store = store;
			this.log = log;
			RegisterAccountActions();
			RegisterAccount2Actions();
			RegisterPurchaseActions();
			RegisterShopActions();
			RegisterMyScoresActions();
			RegisterStudioActions();
			RegisterStoreActions();
			RegisterAnnotationsActions();
			RegisterSharingActions();
		}

		// Actions whose text reply the app reads as it is, not as JSON.
		static readonly HashSet<string> PlainText = new HashSet<string> { "iSetTomProductPurchase", "iRestoreTomProducts" };

		void On(string action, Func<State, Req, JsonNode> run) => actions[action] = (false, run);
		void OnWrite(string action, Func<State, Req, JsonNode> run) => actions[action] = (true, run);

		public async Task<IResult> Handle(HttpRequest c)
		{
			var form = c.HasFormContentType ? await c.ReadFormAsync() : null;
			var req = new Req(form, c.Scheme + "://" + c.Host);
			string action = req["action"];
			c.HttpContext.Items["action"] = action;
			if (store.Read(s => s.FailingActions.Contains(action))) return Results.StatusCode(500);
			JsonNode reply;
			if (!actions.TryGetValue(action, out var a))
			{
				log?.LogWarning("Unknown action {Action}: {Fields}", action, string.Join(", ", form?.Keys ?? (ICollection<string>)new string[0]));
				reply = new JsonArray();
			}
			else reply = a.write ? store.Update(s => a.run(s, req)) : store.Read(s => a.run(s, req));
			string text = PlainText.Contains(action) && reply is JsonValue v && v.TryGetValue(out string plain) ? plain : reply?.ToJsonString(Store.Wire) ?? "[]";
			return Results.Text(text, "application/json");
		}

		// The account a request acts for: the one its token names, or (when it sends no token) the one its email field names.
		static Account User(State s, Req r)
		{
			string token = r["token"];
			if (token != "")
				return s.Tokens.TryGetValue(token, out var t) && Store.ParseDate(t.Expires) > DateTime.UtcNow ? Find(s, t.Email) : null;
			return Find(s, r["email"]);
		}

		static Account Find(State s, string email) => string.IsNullOrWhiteSpace(email) ? null : s.Accounts.FirstOrDefault(a => string.Equals(a.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

		// Fields sent as SETTINGS.EncryptRJ128(text): AES (Rijndael, 128-bit block), CBC, PKCS7, base64; key = MELVOTRA_AES_KEY (32 ASCII chars), IV = its first 16 bytes.
		public static string DecryptRJ128(string data)
		{
			try
			{
				byte[] key = Encoding.ASCII.GetBytes(Environment.GetEnvironmentVariable("MELVOTRA_AES_KEY") is string k && k != "" ? k : "melvotra-standin-key-0123456789a");
				using var aes = Aes.Create();
				aes.Key = key;
				return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(data), key.AsSpan(0, 16).ToArray(), PaddingMode.PKCS7));
			}
			catch (Exception) { return null; }
		}

		// "a b…" encrypted pairs: first word, then the rest of the text.
		static (string first, string rest) Pair(string data)
		{
			string plain = DecryptRJ128(data);
			if (plain == null) return (null, null);
			int i = plain.IndexOf(' ');
			return i < 0 ? (plain, "") : (plain.Substring(0, i), plain.Substring(i + 1));
		}

		static string Hash(string email, string secret) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant() + ":" + secret)));

		static int NextId(State s) => s.NextId++;

		static JsonObject O(params object[] kv)
		{
			var o = new JsonObject();
			for (int i = 0; i < kv.Length; i += 2) o[(string)kv[i]] = N(kv[i + 1]);
			return o;
		}

		static JsonArray A(params object[] items) => new JsonArray(items.Select(N).ToArray());
		static JsonArray L<T>(IEnumerable<T> items) => new JsonArray(items.Select(x => N(x)).ToArray());

		static JsonNode N(object v) => v switch
		{
			null => null,
			JsonNode n => n.Parent == null ? n : n.DeepClone(),
			string str => JsonValue.Create(str),
			bool b => JsonValue.Create(b),
			int i => JsonValue.Create(i),
			long l => JsonValue.Create(l),
			double d => JsonValue.Create(d),
			float f => JsonValue.Create(f),
			System.Collections.IEnumerable e => new JsonArray(e.Cast<object>().Select(N).ToArray()),
			_ => JsonValue.Create(v.ToString())
		};

		static JsonObject Error(string message) => O("status", 0, "message", message);

		static string Str(int v) => v.ToString(CultureInfo.InvariantCulture);

		static bool Active(string start, string end)
		{
			var now = DateTime.UtcNow;
			var s = Store.ParseDate(start);
			var e = Store.ParseDate(end);
			return (s == null || s <= now) && (e == null || e > now);
		}

		static string FileUrl(Req r, string path) => string.IsNullOrEmpty(path) || path.StartsWith("http") ? path ?? "" : r.BaseUrl + "/files/" + path.TrimStart('/');
	}

	public class Req
	{
		readonly IFormCollection form;
		public string BaseUrl { get; }
		public Req(IFormCollection form, string baseUrl) { this.form = form; BaseUrl = baseUrl; }
		public string this[string key] => form == null ? "" : form[key].FirstOrDefault() ?? "";
		public int Int(string key, int def = 0) => int.TryParse(this[key], out var v) ? v : def;
		public double Number(string key) => double.TryParse(this[key], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
		public bool Bool(string key) => this[key] == "1" || this[key].Equals("true", StringComparison.OrdinalIgnoreCase);
		public List<int> Ids(string key) => this[key].Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var v) ? v : -1).Where(v => v >= 0).ToList();
	}
}
