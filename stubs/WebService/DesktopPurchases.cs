// Stand-in web service: subscription status, owned purchases and the import of new purchases and folders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace WebService
{
	public partial class DesktopService
	{
		void RegisterPurchaseActions()
		{
			On("iGetQuickAllPurchases", (s, r) => User(s, r) is Account a ? A(1, L(Owned(a))) : Error("Unknown user"));
			On("iGetFullSubscriptionStatus", FullSubscriptionStatus);
			On("iCheckNewPurchases", CheckNewPurchases);
			On("iGetFullFolders", GetFullFolders);
			On("iGetSongs", GetSongs);
		}

		static IEnumerable<int> Owned(Account a) => a.Purchases.Where(p => !p.Deleted && !p.BySubscription).Select(p => p.SongId).Distinct();

		static bool PaidActive(Subscription sub) => Store.ParseDate(sub.Expires) > DateTime.UtcNow;

		static bool PromoActive(Subscription sub) => sub.Promos.Any(p => Store.ParseDate(p.Expires) > DateTime.UtcNow);

		// Read by index and passed to AccessManager.SubscriptionState: [0] active, [1] free trial, [2] music-theory expiry, [3] promos [[name, expiry]],
		// [4] been subscribed, [5] subscription platform, [6] cancellation pending, [7] seconds until the subscription ends.
		JsonNode FullSubscriptionStatus(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(false, false, "", new JsonArray(), false, "", false, 0);
			var sub = a.Subscription;
			bool paid = PaidActive(sub);
			bool cancelling = paid && !sub.AutoRenew;
			int secondsLeft = cancelling ? (int)Math.Min(int.MaxValue, (Store.ParseDate(sub.Expires).Value - DateTime.UtcNow).TotalSeconds) : 0;
			return A(paid || PromoActive(sub), paid && sub.FreeTrial, sub.MusicTheoryExpires, L(sub.Promos.Select(p => A(p.Name, p.Expires))),
				sub.BeenSubscribed || paid, paid ? sub.Platform : "", cancelling, secondsLeft);
		}

		// [status, count, [song ids as strings], [{folderId: name}], has more]: purchases (a bundle's scores, not the bundle) and root folders added after
		// lastCheckDate, oldest first, at most take songs (nothing, in that shape, for an unknown user).
		JsonNode CheckNewPurchases(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(0, 0, new JsonArray(), new JsonArray(), false);
			var since = Store.ParseDate(r["lastCheckDate"]) ?? DateTime.MinValue;
			int take = r.Int("take", 20);
			var songs = a.Purchases.Where(p => !p.Deleted && (Store.ParseDate(p.Date) ?? DateTime.MinValue) > since)
				.OrderBy(p => Store.ParseDate(p.Date)).Select(p => p.SongId).Distinct().Where(id => !s.Scores.Any(x => x.Id == id && x.BundleIds.Count > 0)).ToList();
			var folders = r.Bool("includeFolders")
				? s.Folders.Where(f => f.Owner == a.Email && !f.Deleted && f.ParentId == 0 && (Store.ParseDate(f.Created) ?? DateTime.MinValue) > since).ToList()
				: new List<Folder>();
			return A(1, songs.Count, L(songs.Take(take).Select(Str)), L(folders.Select(f => O(Str(f.Id), f.Name))), songs.Count > take);
		}

		// [status, [[id, name, [[songId]], [subfolders…]]]] for the account's folders among folderIds.
		JsonNode GetFullFolders(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			var ids = r.Ids("folderIds");
			return A(1, L(s.Folders.Where(f => ids.Contains(f.Id) && f.Owner == a.Email && !f.Deleted).Select(f => FolderTree(s, f))));
		}

		static JsonArray FolderTree(State s, Folder f) =>
			A(Str(f.Id), f.Name, L(f.ScoreIds.Select(id => A(Str(id)))), L(s.Folders.Where(c => c.ParentId == f.Id && !c.Deleted).Select(c => FolderTree(s, c))));

		// [status, [song]] for the catalogue scores among ids; each song is read by index (see Song) plus bySubscription/printingBlocked keys.
		JsonNode GetSongs(State s, Req r)
		{
			var a = User(s, r);
			var ids = r.Ids("ids");
			return A(1, L(ids.Select(id => s.Scores.FirstOrDefault(x => x.Id == id)).Where(x => x != null).Select(x => Song(r, x, a))));
		}

		static JsonArray Term(string text) => L(Enumerable.Repeat(text ?? "", 9));

		// Read by index as SongImporterBehaviour passes them to XMLShoppingItem: [0] id, [1] cover URL, [2] song name, [3] composer, [4] accompaniment,
		// [5] music style, [6] difficulty (terms: 9 languages), [7] date, [8] instrument id, [9] tracks, [10] credits, [11] instrument (term), [12] partnership,
		// [13] sub-instrument ids; then bySubscription, printingBlocked, data (score file URL), audio.
		static JsonObject Song(Req r, Score x, Account a) => O(
			"id", Str(x.Id), "cover", FileUrl(r, x.Cover), "title", Term(x.Title), "composer", Term(x.Composer), "accompaniment", Term(x.Accompaniment), "style", Term(x.Style),
			"difficulty", Term(LevelName(x.LevelId)), "date", x.Date, "instrumentId", x.InstrumentId, "tracks", x.Tracks,
			"credits", Term(x.Arranger), "instrument", Term(InstrumentName(x.InstrumentId)), "partnership", "0",
			"subInstruments", x.SubInstrumentId > 0 ? A(x.SubInstrumentId) : new JsonArray(),
			"bySubscription", !x.Free && (a == null || !Owned(a).Contains(x.Id)), "printingBlocked", x.PrintingBlocked,
			"data", FileUrl(r, x.DataFile), "audio", FileUrl(r, x.Audio));
	}
}
