// Stand-in web service: product pages, masterpieces, wishlist, free and subscription takes, share links, promo codes and referral links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace WebService
{
	public class PromoCode
	{
		public string Code { get; set; } = "";
		public string Name { get; set; } = "";
		public int SubscriptionDays { get; set; }
		public List<int> ScoreIds { get; set; } = new List<int>();
		public string Expires { get; set; } = "";
		public List<string> UsedBy { get; set; } = new List<string>();
	}

	public partial class DesktopService
	{
		void RegisterStoreActions()
		{
			On("iGetQuickSongs", StoreQuickSongs);
			On("iGetQuickSongDetails", StoreSongDetails);
			On("iGetSongBundles", (s, r) => A(1, new JsonArray())); // [status, [quick song]]: the bundles holding the song; the catalogue has none
			On("iGetSongMaster", (s, r) => s.Scores.FirstOrDefault(x => x.Id == r.Int("songId") && !x.Hidden) is Score sc ? Masterpiece(r, sc) : Error("Unknown score"));
			On("iGetMaster", StoreMaster);
			OnWrite("iAddToWishlist", (s, r) => StoreWishlist(s, r, true));
			OnWrite("iRemoveFromWishlist", (s, r) => StoreWishlist(s, r, false));
			OnWrite("iSetTomProductPurchase", StoreSetPurchase);
			OnWrite("iLogSubscriptionScoreDownload", StoreSubscriptionDownload);
			On("iGetPostUrl", (s, r) => s.Scores.FirstOrDefault(x => x.PostId == r.Int("postId")) is Score sc
				? JsonValue.Create("https://webshop.example/" + (r["lang"] == "" ? "en" : r["lang"]) + "/score/" + sc.PostId) : Error("Unknown post"));
			OnWrite("iActivatePromoCode", StoreActivatePromo);
			On("iGetReferralLink", (s, r) => User(s, r) is Account a ? A(1, "https://scores.example/r/" + a.Id) : Error("Unknown user"));
		}

		// [status, [quick song]]: the visible scores of the post (bundlesOnly: none, the catalogue holds no bundles).
		JsonNode StoreQuickSongs(State s, Req r)
		{
			var a = User(s, r);
			var scores = s.Scores.Where(x => (!x.Hidden || r.Bool("includeHidden")) && !r.Bool("bundlesOnly") && (r["postId"] == "" || Str(x.PostId) == r["postId"]));
			return A(1, L(scores.Select(x => QuickSong(r, x, a))));
		}

		// ShoppingItem.ParseDetails, by index: [0] audio URL, [1] score image, [2] credits, [3] bundle items, [4] information, [5] features, [6] duration,
		// [7] key, [8] range, [9] key range, [10] tags {key: value}.
		JsonNode StoreSongDetails(State s, Req r)
		{
			var x = s.Scores.FirstOrDefault(v => v.Id == r.Int("id"));
			if (x == null) return Error("Unknown score");
			return A(FileUrl(r, x.Audio), FileUrl(r, x.Cover), x.Arranger, new JsonArray(), x.Title + " by " + x.Composer, "", x.Duration, "", "", "",
				O("style", x.Style, "composer", x.Composer));
		}

		// A masterpiece is a piece (title and composer) and its arrangements, the visible catalogue scores of that piece.
		// [status, title, [child], preselected id]; a child is read by index (ShoppingItem.FromMasterChildren and MasterpiecePanel.ParseData).
		JsonNode StoreMaster(State s, Req r)
		{
			var master = s.Scores.FirstOrDefault(v => v.Id == r.Int("masterId"));
			if (master == null) return Error("Unknown masterpiece");
			var a = User(s, r);
			var children = s.Scores.Where(x => !x.Hidden && x.Title == master.Title && x.Composer == master.Composer).OrderBy(x => x.Id).ToList();
			int instrument = r.Int("instrumentId");
			var pre = children.FirstOrDefault(x => x.InstrumentId == instrument) ?? children.First();
			return A(1, master.Title, L(children.Select(x => StoreMasterChild(r, x, a))), Str(pre.Id));
		}

		static JsonObject StoreMasterChild(Req r, Score x, Account a) => O(
			"id", Str(x.Id), "image", FileUrl(r, x.Cover), "audio", FileUrl(r, x.Audio), "scoreImage", FileUrl(r, x.Cover), "title", x.Title, "composer", x.Composer,
			"styles", A(A(x.Style)), "instruments", A(O(Str(x.SubInstrumentId), "")), "levels", A(O(Str(x.LevelId), x.LevelId >= 0 && x.LevelId < LevelNames.Length ? LevelNames[x.LevelId] : "")),
			"accompaniment", x.Accompaniment, "arrangement", "", "duration", x.Duration, "price", x.Price, "isBundle", false, "priceCode", x.PriceCode,
			"hasDetails", true, "bundleIds", new JsonArray(), "partner", "0", "credits", x.Arranger, "information", x.Title + " by " + x.Composer, "features", "",
			"durationValue", x.Duration, "key", "", "range", "", "keyRange", "", "tags", O("style", x.Style), "inWishlist", a != null && a.Wishlist.Contains(x.Id),
			"rating", 0, "instrument_id", x.InstrumentId);

		// [status, message]
		JsonNode StoreWishlist(State s, Req r, bool add)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			int id = r.Int("scoreId");
			if (!s.Scores.Any(x => x.Id == id)) return A(0, "Unknown score");
			if (add) { if (!a.Wishlist.Contains(id)) a.Wishlist.Add(id); }
			else a.Wishlist.Remove(id);
			return A(1, add ? "Added to wishlist" : "Removed from wishlist");
		}

		static bool IsFreeScore(Score x) => x.Free || x.PriceCode == "0";

		// [status, valid, already processed]: a free score is taken at price 0; a paid one needs a store receipt (transaction and payload), which a desktop build never has.
		JsonNode StoreSetPurchase(State s, Req r)
		{
			var a = User(s, r);
			var x = s.Scores.FirstOrDefault(v => v.Id == r.Int("songId"));
			if (a == null || x == null) return A(0, false, false);
			bool free = IsFreeScore(x) && r["price"] == "0";
			if (!free && (r["transactionID"] == "" || r["payload"] == "")) return A(1, false, false);
			string tid = r["transactionID"];
			if (tid != "" && a.Purchases.Any(p => p.TransactionId == tid)) return A(1, true, true);
			if (a.Purchases.Any(p => p.SongId == x.Id && !p.Deleted && !p.BySubscription)) return A(1, true, true);
			a.Purchases.RemoveAll(p => p.SongId == x.Id && p.BySubscription);
			a.Purchases.Add(new Purchase { SongId = x.Id, Date = Store.Now, Price = free ? "0" : r["price"], Currency = r["currency"], Store = r["store"], TransactionId = tid });
			return A(1, true, false);
		}

		// [status, message]: a score taken with the subscription is recorded while the subscription (or a promo) is active.
		JsonNode StoreSubscriptionDownload(State s, Req r)
		{
			var a = User(s, r);
			var x = s.Scores.FirstOrDefault(v => v.Id == r.Int("songId"));
			if (a == null || x == null) return A(0, "Unknown user or score");
			if (!PaidActive(a.Subscription) && !PromoActive(a.Subscription)) return A(0, "No active subscription");
			if (!a.Purchases.Any(p => p.SongId == x.Id && !p.Deleted))
				a.Purchases.Add(new Purchase { SongId = x.Id, Date = Store.Now, Store = r["platform"], BySubscription = true });
			return A(1, "Logged");
		}

		static JsonObject PromoPopup(string type, string title, string text) => O("type", type, "title", title, "text", text, "buttons", new JsonArray());

		// {status, data: {action: {type, data}, popup: {type, title, text, buttons}}}: a code gives subscription days (a promo entry) or scores (free purchases), once per account, until it expires.
		JsonNode StoreActivatePromo(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return O("status", 0, "data", O("popup", PromoPopup("error", "Sign in first", "Sign in to redeem a code.")));
			if (!s.Settings.EnablePromocodes) return O("status", 0, "data", O("popup", PromoPopup("error", "Not available", "Promo codes are not available.")));
			var code = s.PromoCodes.FirstOrDefault(c => c.Code.Equals(r["code"].Trim(), StringComparison.OrdinalIgnoreCase));
			if (code == null) return O("status", 0, "data", O("popup", PromoPopup("error", "Invalid code", "This code does not exist.")));
			if (!(Store.ParseDate(code.Expires) > DateTime.UtcNow)) return O("status", 0, "data", O("popup", PromoPopup("error", "Expired code", "This code has expired.")));
			if (code.UsedBy.Contains(a.Email, StringComparer.OrdinalIgnoreCase)) return O("status", 0, "data", O("popup", PromoPopup("error", "Already used", "You have already redeemed this code.")));
			code.UsedBy.Add(a.Email);
			if (code.SubscriptionDays > 0)
			{
				var current = a.Subscription.Promos.Select(p => Store.ParseDate(p.Expires)).Where(d => d > DateTime.UtcNow).DefaultIfEmpty(DateTime.UtcNow).Max().Value;
				a.Subscription.Promos.Add(new PromoEntry { Name = code.Name, Expires = current.AddDays(code.SubscriptionDays).ToString(Store.DateFormat) });
				return O("status", 1, "data", O("action", O("type", "update_subscription_status"), "popup", PromoPopup("success", "Code redeemed", code.SubscriptionDays + " days of Premium")));
			}
			var ids = code.ScoreIds.Where(id => s.Scores.Any(x => x.Id == id)).ToList();
			foreach (int id in ids.Where(id => !a.Purchases.Any(p => p.SongId == id && !p.Deleted && !p.BySubscription)))
				a.Purchases.Add(new Purchase { SongId = id, Date = Store.Now, Store = "promo:" + code.Code });
			return O("status", 1, "data", O("action", O("type", "import_scores", "data", L(ids)), "popup", PromoPopup("success", "Code redeemed", ids.Count + " scores added")));
		}
	}
}
