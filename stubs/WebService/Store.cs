// Stand-in server's stored state: one JSON file (state.json) in the data folder, seeded from catalogue/ on first start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebService
{
	public class State
	{
		public Settings Settings { get; set; } = new Settings();
		public List<Score> Scores { get; set; } = new List<Score>();
		public List<Banner> Banners { get; set; } = new List<Banner>();
		public List<Poster> Posters { get; set; } = new List<Poster>();
		public List<Section> Sections { get; set; } = new List<Section>();
		public List<Account> Accounts { get; set; } = new List<Account>();
		public Dictionary<string, Token> Tokens { get; set; } = new Dictionary<string, Token>();
		public Dictionary<string, string> WebLogins { get; set; } = new Dictionary<string, string>();
		public List<Folder> Folders { get; set; } = new List<Folder>();
		public List<AnnotationSheet> AnnotationSheets { get; set; } = new List<AnnotationSheet>();
		public List<Share> Shares { get; set; } = new List<Share>();
		public List<Rating> Ratings { get; set; } = new List<Rating>();
		public Dictionary<string, string> MailList { get; set; } = new Dictionary<string, string>();
		public int NextId { get; set; } = 1000;
		public List<ScoreOpen> ScoreOpens { get; set; } = new List<ScoreOpen>();
		public List<PromoCode> PromoCodes { get; set; } = new List<PromoCode>();
		public List<Printing> Printings { get; set; } = new List<Printing>();
		public Dictionary<string, int> ExtraPrintings { get; set; } = new Dictionary<string, int>();
		// Store transactions that a test's own call has marked paid (there is no store to ask here): transaction id -> the email of the account
		// whose receipt has used it, "" while unused. A receipt whose transaction is not here is refused.
		public Dictionary<string, string> PaidTransactions { get; set; } = new Dictionary<string, string>();
		// Actions that a test's own call makes fail: they are answered with HTTP 500, as by a server in trouble.
		public List<string> FailingActions { get; set; } = new List<string>();
		public int MonthlyPrintings { get; set; } = 4;
		public string ExtraPrintingsPrice { get; set; } = "4.99";
	}

	public class Settings
	{
		public bool EnablePromocodes { get; set; }
		public int MaxDevices { get; set; } = 3;
		public int TokenDays { get; set; } = 30;
		public string MonthlyPrice { get; set; } = "9.99";
	}

	public class Score
	{
		public int Id { get; set; }
		public int PostId { get; set; }
		public string Title { get; set; } = "";
		public string Composer { get; set; } = "";
		public string Arranger { get; set; } = "";
		public int InstrumentId { get; set; }
		public int SubInstrumentId { get; set; }
		public int LevelId { get; set; }
		public string Accompaniment { get; set; } = "";
		public string Style { get; set; } = "";
		public string PriceCode { get; set; } = "0";
		public string Price { get; set; } = "0";
		public bool Free { get; set; }
		public bool Hidden { get; set; }
		public string Duration { get; set; } = "60";
		public string Tracks { get; set; } = "";
		public bool PrintingBlocked { get; set; }
		public string DataFile { get; set; } = "";
		public string Cover { get; set; } = "";
		public string Audio { get; set; } = "";
		public string Date { get; set; } = "";
		// A bundle holds these catalogue scores (it has no files of its own).
		public List<int> BundleIds { get; set; } = new List<int>();
	}

	public class Banner
	{
		public int Id { get; set; }
		public string Kind { get; set; } = "shop";
		public int Style { get; set; }
		public int Slot { get; set; }
		public string Title { get; set; } = "";
		public string Text { get; set; } = "";
		public string ButtonText { get; set; } = "";
		public string Image { get; set; } = "";
		public string Url { get; set; } = "";
		public string RedirectType { get; set; } = "url";
		public List<string> Screens { get; set; } = new List<string>();
		public bool CanClose { get; set; } = true;
		public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();
		public string Section { get; set; } = "0";
		public int InstrumentId { get; set; }
		public string Audience { get; set; } = "all";
		public bool Hidden { get; set; }
		public string Start { get; set; } = "";
		public string End { get; set; } = "";
	}

	public class Poster
	{
		public int Id { get; set; }
		public string Title { get; set; } = "";
		public string TextColor { get; set; } = "#FFFFFF";
		public string Image { get; set; } = "";
		public string Background { get; set; } = "";
		public int MaxOpenCount { get; set; } = 1;
		public string Target { get; set; } = "";
		public string Text { get; set; } = "";
		public string VerticalSize { get; set; } = "1.05";
		public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
		public int InstrumentId { get; set; }
		public string Audience { get; set; } = "all";
		public bool Hidden { get; set; }
		public string Start { get; set; } = "";
		public string End { get; set; } = "";
	}

	public class Section
	{
		public int Id { get; set; }
		public string Title { get; set; } = "";
		public string Type { get; set; } = "songs_and_bundles";
		public int InstrumentId { get; set; }
		public List<int> ScoreIds { get; set; } = new List<int>();
		public List<int> BannerIds { get; set; } = new List<int>();
	}

	public class Token
	{
		public string Email { get; set; } = "";
		public string Expires { get; set; } = "";
	}

	public class Account
	{
		public int Id { get; set; }
		public string Email { get; set; } = "";
		public string Platform { get; set; } = "melvotra";
		public string PasswordHash { get; set; } = "";
		public Dictionary<string, string> SocialIds { get; set; } = new Dictionary<string, string>();
		public string Name { get; set; } = "";
		public string LangCode { get; set; } = "en";
		public int InstrumentId { get; set; }
		public int SubInstrumentId { get; set; }
		public int LevelId { get; set; } = -2;
		public List<string> Styles { get; set; } = new List<string>();
		public bool VerifiedTeacher { get; set; }
		// The last teacher verification request, waiting for a person to review it (only they set VerifiedTeacher).
		public TeacherRequest TeacherRequest { get; set; }
		public bool VerifiedStudent { get; set; }
		public bool Cheater { get; set; }
		public bool Blocked { get; set; }
		public string BlockedMessage { get; set; } = "";
		public string Created { get; set; } = "";
		public List<Device> Devices { get; set; } = new List<Device>();
		public List<Purchase> Purchases { get; set; } = new List<Purchase>();
		public Subscription Subscription { get; set; } = new Subscription();
		public List<int> Wishlist { get; set; } = new List<int>();
		public List<Connection> Connections { get; set; } = new List<Connection>();
		public string InvitedBy { get; set; } = "";
	}

	public class TeacherRequest
	{
		public string FirstName { get; set; } = "";
		public string LastName { get; set; } = "";
		public string Description { get; set; } = "";
		public string Date { get; set; } = "";
	}

	public class Connection
	{
		public string Email { get; set; } = "";
		public string Name { get; set; } = "";
		public string Kind { get; set; } = "friend";
	}

	public class Device
	{
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public string Model { get; set; } = "";
		public string UniqueId { get; set; } = "";
		public string LastSeen { get; set; } = "";
	}

	public class Purchase
	{
		public int SongId { get; set; }
		public string Date { get; set; } = "";
		public string Price { get; set; } = "0";
		public string Currency { get; set; } = "";
		public string Store { get; set; } = "";
		public string TransactionId { get; set; } = "";
		public bool BySubscription { get; set; }
		public bool Deleted { get; set; }
	}

	public class Subscription
	{
		public string Expires { get; set; } = "";
		public bool FreeTrial { get; set; }
		public bool AutoRenew { get; set; } = true;
		public string Platform { get; set; } = "";
		public string Period { get; set; } = "monthly";
		public bool BeenSubscribed { get; set; }
		public string MusicTheoryExpires { get; set; } = "";
		// The web store holds a card for this subscription: skipping its free trial charges it at once.
		public bool CardOnFile { get; set; }
		public List<PromoEntry> Promos { get; set; } = new List<PromoEntry>();
	}

	public class PromoEntry
	{
		public string Name { get; set; } = "";
		public string Expires { get; set; } = "";
	}

	public class Folder
	{
		public int Id { get; set; }
		public string Owner { get; set; } = "";
		public int ParentId { get; set; }
		public string Name { get; set; } = "";
		public List<int> ScoreIds { get; set; } = new List<int>();
		public string EditDate { get; set; } = "";
		public string Created { get; set; } = "";
		public bool Deleted { get; set; }
	}

	public class AnnotationSheet
	{
		public int Id { get; set; }
		public string Owner { get; set; } = "";
		public int ScoreId { get; set; }
		public string Name { get; set; } = "";
		public string Data { get; set; } = "";
		public string SetId { get; set; } = "";
		public string LastSynchDate { get; set; } = "";
		public bool Deleted { get; set; }
	}

	public class Share
	{
		public int Id { get; set; }
		public string Kind { get; set; } = "";
		public string From { get; set; } = "";
		public string To { get; set; } = "";
		public string Sender { get; set; } = "";
		public int ItemId { get; set; }
		public string Name { get; set; } = "";
		public string Url { get; set; } = "";
		public string Date { get; set; } = "";
		public bool Deleted { get; set; }
		public int SongId { get; set; }
		public int ScoreId { get; set; }
	}

	public class Rating
	{
		public string Email { get; set; } = "";
		public int SongId { get; set; }
		public double Value { get; set; }
		public string Date { get; set; } = "";
	}

	public class Store
	{
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true };
		public static readonly JsonSerializerOptions Wire = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		public string DataDir { get; }
		string StatePath => Path.Combine(DataDir, "state.json");
		readonly object gate = new object();
		// The requests answered since the start (see WebServiceHost.Build), oldest first.
		public readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
		State state;

		Store(string dir) { DataDir = Path.GetFullPath(dir); }

		public static Store Open(string dir)
		{
			Seed(dir);
			var s = new Store(dir);
			s.state = JsonSerializer.Deserialize<State>(File.ReadAllText(s.StatePath), Json) ?? new State();
			return s;
		}

		public static void Seed(string dir)
		{
			Directory.CreateDirectory(dir);
			string statePath = Path.Combine(dir, "state.json");
			if (File.Exists(statePath)) return;
			string cat = WebServiceHost.CatalogueDir;
			foreach (var f in Directory.GetFiles(cat, "*", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(cat, f);
				if (rel == "seed.json") continue;
				string dest = Path.Combine(dir, rel);
				if (File.Exists(dest)) continue;
				Directory.CreateDirectory(Path.GetDirectoryName(dest));
				File.Copy(f, dest);
			}
			var seed = JsonSerializer.Deserialize<State>(File.ReadAllText(Path.Combine(cat, "seed.json")), Json);
			foreach (var score in seed.Scores.Where(x => x.Cover != ""))
			{
				string png = Path.Combine(dir, score.Cover.TrimStart('/'));
				if (!File.Exists(png)) { Directory.CreateDirectory(Path.GetDirectoryName(png)); File.WriteAllBytes(png, Png.Blank(300, 400)); }
			}
			foreach (var img in seed.Banners.Select(b => b.Image).Concat(seed.Posters.SelectMany(p => new[] { p.Image, p.Background })).Where(x => x != ""))
			{
				string png = Path.Combine(dir, img.TrimStart('/'));
				if (!File.Exists(png)) { Directory.CreateDirectory(Path.GetDirectoryName(png)); File.WriteAllBytes(png, Png.Blank(600, 200)); }
			}
			File.WriteAllText(statePath, JsonSerializer.Serialize(seed, Json));
		}

		public T Read<T>(Func<State, T> f) { lock (gate) return f(state); }

		public T Update<T>(Func<State, T> f)
		{
			lock (gate)
			{
				var r = f(state);
				File.WriteAllText(StatePath + ".tmp", JsonSerializer.Serialize(state, Json));
				File.Move(StatePath + ".tmp", StatePath, true);
				return r;
			}
		}

		public void Update(Action<State> f) => Update<int>(s => { f(s); return 0; });

		// Analytics events go to analytics.jsonl (one JSON line each) rather than the state file.
		public void AppendAnalytics(string kind, string data)
		{
			string line = JsonSerializer.Serialize(new { date = Now, kind, data }) + "\n";
			lock (gate) File.AppendAllText(Path.Combine(DataDir, "analytics.jsonl"), line);
		}

		public string FilePath(string rel)
		{
			if (string.IsNullOrEmpty(rel)) return null;
			string full = Path.GetFullPath(Path.Combine(DataDir, rel));
			return full.StartsWith(DataDir + Path.DirectorySeparatorChar) ? full : null;
		}

		public static string Now => DateTime.UtcNow.ToString(DateFormat, System.Globalization.CultureInfo.InvariantCulture);

		public static DateTime? ParseDate(string s) =>
			DateTime.TryParseExact(s ?? "", DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d : null;
	}
}
