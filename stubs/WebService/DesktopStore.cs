// Stand-in web service: product pages, bundles, masterpieces, wishlist, free and subscription takes, store receipts (scores, subscriptions,
// printings) and restores, the free trial's discount, share links, promo codes and referral links.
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
			On("iGetQuickSongDetails", (s, r) => StoreSongDetails(s, r, false));
			On("iGetQuickBandDetails", (s, r) => StoreSongDetails(s, r, true));
			// [status, [quick song]]: the visible bundles holding the song.
			On("iGetSongBundles", (s, r) => A(1, L(s.Scores.Where(x => !x.Hidden && x.BundleIds.Contains(r.Int("id"))).Select(x => QuickSong(s, r, x, User(s, r))))));
			// [status, is a bundle, [song ids as strings]]: a bundle's scores, or the score itself.
			On("iCheckForBundle", (s, r) => s.Scores.FirstOrDefault(x => x.Id == r.Int("id")) is Score sc
				? A(1, sc.BundleIds.Count > 0, L((sc.BundleIds.Count > 0 ? sc.BundleIds : new List<int> { sc.Id }).Select(Str))) : Error("Unknown score"));
			On("iGetSongMaster", (s, r) => s.Scores.FirstOrDefault(x => x.Id == r.Int("songId") && !x.Hidden) is Score sc ? Masterpiece(r, sc) : Error("Unknown score"));
			On("iGetMaster", StoreMaster);
			OnWrite("iAddToWishlist", (s, r) => StoreWishlist(s, r, true));
			OnWrite("iRemoveFromWishlist", (s, r) => StoreWishlist(s, r, false));
			On("iGetWishlist", (s, r) => User(s, r) is Account a ? A(1, L(a.Wishlist.Select(id => s.Scores.FirstOrDefault(x => x.Id == id)).Where(x => x != null).Select(x => WishlistRow(s, r, x))))
				: A(0, new JsonArray()));
			OnWrite("iSetTomProductPurchase", StoreSetPurchase);
			OnWrite("iRestoreTomProducts", StoreRestore);
			On("iCheckDiscount", StoreCheckDiscount);
			OnWrite("iLogSubscriptionScoreDownload", StoreSubscriptionDownload);
			OnWrite("iSetSubscriptionReceipt", StoreSubscriptionReceipt);
			OnWrite("iAddExtraPrintings", StoreExtraPrintings);
			OnWrite("iSkipWebFreeTrial", StoreSkipTrial);
			On("iGetPostUrl", (s, r) => s.Scores.FirstOrDefault(x => x.PostId == r.Int("postId")) is Score sc
				? JsonValue.Create("https://webshop.example/" + (r["lang"] == "" ? "en" : r["lang"]) + "/score/" + sc.PostId) : Error("Unknown post"));
			OnWrite("iActivatePromoCode", StoreActivatePromo);
			On("iGetReferralLink", (s, r) => User(s, r) is Account a ? A(1, "https://scores.example/r/" + a.Id) : Error("Unknown user"));
		}

		// {status, items: [quick song]}: the visible scores of the post (bundles with includeBundles); bundlesOnly (the music theory panel): the
		// instrument's bundles as that panel reads them.
		JsonNode StoreQuickSongs(State s, Req r)
		{
			var a = User(s, r);
			bool bundlesOnly = r.Bool("bundlesOnly");
			var scores = s.Scores.Where(x => (!x.Hidden || r.Bool("includeHidden")) && (x.BundleIds.Count > 0 ? r.Bool("includeBundles") : !bundlesOnly)
				&& (r["postId"] == "" || Str(x.PostId) == r["postId"]) && (!bundlesOnly || ForInstrument(x.InstrumentId, r.Int("instrument"))));
			return O("status", 1, "items", L(scores.Select(x => bundlesOnly ? (JsonNode)MusicTheoryBundle(s, r, x) : QuickSong(s, r, x, a))));
		}

		// MusicTheoryPanelBehaviour.ExtractMusicTheoryBundles, by index: [0] id, [1] image, [2] title, [3] composer, [4] accompaniment, [5] style,
		// [6] level name, [7] post id, [8] bundle, [9] price code, [10] partner, [11] price, [12] its scores' ids, [13] price code of one of its
		// scores, [14] "1" when its scores are also sold alone.
		static JsonArray MusicTheoryBundle(State s, Req r, Score x)
		{
			var members = x.BundleIds.Select(id => s.Scores.FirstOrDefault(m => m.Id == id)).ToList();
			return A(Str(x.Id), FileUrl(r, x.Cover), x.Title, x.Composer, x.Accompaniment, x.Style, LevelName(x.LevelId), Str(x.PostId), true, x.PriceCode, "0", x.Price,
				L(x.BundleIds.Select(Str)), members.FirstOrDefault()?.PriceCode ?? "-1", members.All(m => m != null && !m.Hidden) ? "1" : "0");
		}

		// WishlistMenuBehaviour reads a row by index into ShoppingItem(id, price code, image, title, composer, accompaniment, style, level, …):
		// [0] id, [1] image, [2] title, [3] instrument name, [4] category, [5] composer, [6] accompaniment, [7] style, [8] level name, [9] "1" bundle,
		// [10] its scores' ids "a,b", [11] price, [12] price code, [13] partner, [14] "1" free trial, [15] "1" coming soon.
		static JsonArray WishlistRow(State s, Req r, Score x) => A(Str(x.Id), FileUrl(r, x.Cover), x.Title, InstrumentName(x.InstrumentId), "0", x.Composer,
			x.Accompaniment, x.Style, LevelName(x.LevelId), x.BundleIds.Count > 0 ? "1" : "0", string.Join(",", x.BundleIds), x.Price, x.PriceCode, "0", "0", "0");

		// ShoppingItem.ParseDetails, by index: [0] audio URL, [1] score image, [2] credits, [3] bundle items, [4] information, [5] features, [6] duration,
		// [7] key, [8] range, [9] key range, [10] tags {key: value}. A band score (instrument 298, iGetQuickBandDetails): [0] audio URL, [1] score image,
		// [2] credits, [3] information, [4] features, [5] bundle items (its parts), [6] duration, [7] tags. A bundle item is [id, title, composer, audio
		// URL, cover URL, score preview URL] of one of the bundle's catalogue scores.
		JsonNode StoreSongDetails(State s, Req r, bool band)
		{
			var x = s.Scores.FirstOrDefault(v => v.Id == r.Int("id"));
			if (x == null) return Error("Unknown score");
			var items = L(x.BundleIds.Select(id => s.Scores.FirstOrDefault(m => m.Id == id)).Where(m => m != null)
				.Select(m => A(Str(m.Id), m.Title, m.Composer, FileUrl(r, m.Audio), FileUrl(r, m.Cover), FileUrl(r, m.Cover))));
			string information = x.Title + " by " + x.Composer;
			var tags = Tags(x);
			return band ? A(FileUrl(r, x.Audio), FileUrl(r, x.Cover), x.Arranger, information, "", items, x.Duration, tags)
				: A(FileUrl(r, x.Audio), FileUrl(r, x.Cover), x.Arranger, items, information, "", x.Duration, "", "", "", tags);
		}

		// A masterpiece is a piece (title and composer) and its arrangements, the visible catalogue scores of that piece.
		// [status, title, [child], preselected id]; a child is read by index (ShoppingItem.FromMasterChildren and MasterpiecePanel.ParseData): [13] bundle,
		// [15] "has details" (passed as the item's isPartOfBundle: a visible bundle holds it), [16] a bundle's scores' ids; a bundle's lines come with its details.
		JsonNode StoreMaster(State s, Req r)
		{
			var master = s.Scores.FirstOrDefault(v => v.Id == r.Int("masterId"));
			if (master == null) return Error("Unknown masterpiece");
			var a = User(s, r);
			var children = s.Scores.Where(x => !x.Hidden && x.Title == master.Title && x.Composer == master.Composer).OrderBy(x => x.Id).ToList();
			int instrument = r.Int("instrumentId");
			var pre = children.FirstOrDefault(x => x.InstrumentId == instrument) ?? children.First();
			return A(1, master.Title, L(children.Select(x => StoreMasterChild(s, r, x, a))), Str(pre.Id));
		}

		static JsonObject StoreMasterChild(State s, Req r, Score x, Account a) => O(
			"id", Str(x.Id), "image", FileUrl(r, x.Cover), "audio", FileUrl(r, x.Audio), "scoreImage", FileUrl(r, x.Cover), "title", x.Title, "composer", x.Composer,
			"styles", A(A(x.Style)), "instruments", A(O(Str(x.SubInstrumentId), "")), "levels", A(O(Str(x.LevelId), LevelName(x.LevelId))),
			"accompaniment", x.Accompaniment, "arrangement", "", "duration", x.Duration, "price", x.Price, "isBundle", x.BundleIds.Count > 0, "priceCode", x.PriceCode,
			"hasDetails", InBundle(s, x), "bundleIds", L(x.BundleIds.Select(Str)), "partner", "0", "credits", x.Arranger, "information", x.Title + " by " + x.Composer, "features", "",
			"durationValue", x.Duration, "key", "", "range", "", "keyRange", "", "tags", Tags(x), "inWishlist", a != null && a.Wishlist.Contains(x.Id),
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

		// A store receipt (transactionID) is paid only when a test's own call has marked its transaction paid (State.PaidTransactions) and no other
		// account has used it: (paid, this account used it before). Its first use takes it.
		static (bool paid, bool again) Receipt(State s, Account a, Req r)
		{
			string tid = r["transactionID"];
			if (a == null || tid == "" || !s.PaidTransactions.TryGetValue(tid, out var usedBy) || usedBy != "" && !Same(usedBy, a.Email)) return (false, false);
			s.PaidTransactions[tid] = a.Email;
			return (true, usedBy != "");
		}

		// A free score is taken at price 0; a paid one (a bundle with its scores) needs a paid receipt, which counts for the score or bundle it paid
		// for: sent again, it is taken only for that one. Replied as IAPManager reads it: the date of the purchase (the app's next check for new
		// purchases starts there), or false when refused.
		JsonNode StoreSetPurchase(State s, Req r)
		{
			var a = User(s, r);
			var x = s.Scores.FirstOrDefault(v => v.Id == r.Int("songId"));
			bool free = x != null && IsFreeScore(x) && r["price"] == "0";
			if (a == null || x == null) return JsonValue.Create(false);
			var (paid, again) = free ? (true, false) : Receipt(s, a, r);
			if (!paid || again && !a.Purchases.Any(p => p.SongId == x.Id && p.TransactionId == r["transactionID"])) return JsonValue.Create(false);
			Purchase first = null;
			foreach (int id in x.BundleIds.Prepend(x.Id))
			{
				var owned = a.Purchases.FirstOrDefault(p => p.SongId == id && !p.Deleted && !p.BySubscription);
				if (owned == null)
				{
					a.Purchases.RemoveAll(p => p.SongId == id && p.BySubscription);
					a.Purchases.Add(owned = new Purchase { SongId = id, Date = Store.Now, Price = free ? "0" : r["price"], Currency = r["currency"], Store = r["store"], TransactionId = r["transactionID"] });
				}
				first ??= owned;
			}
			return JsonValue.Create(first.Date);
		}

		// {email, songIds "a|b"} after an App Store restore (no receipt is sent): the account's purchases among songIds that it bought with a paid
		// receipt (State.PaidTransactions) and hid are shown again; nothing else is restored or bought. Replied as the app reads it: the server's
		// date, as plain text (its next check for new purchases starts there), or false for an unknown user.
		JsonNode StoreRestore(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return JsonValue.Create(false);
			var ids = r.Ids("songIds");
			foreach (var p in a.Purchases.Where(p => p.Deleted && !p.BySubscription && ids.Contains(p.SongId)
				&& s.PaidTransactions.TryGetValue(p.TransactionId, out var usedBy) && Same(usedBy, a.Email)))
				p.Deleted = false;
			return JsonValue.Create(Store.Now);
		}

		// [status, user type, free trial available, button caption (9 languages)], read by FreeTrialPopupBehaviour: a verified student (1) or
		// verified teacher (3) is offered the discounted yearly price, a regular user (0) or unverified teacher (2) the full one; the trial is
		// there for an account that has never been subscribed.
		JsonNode StoreCheckDiscount(State s, Req r)
		{
			var a = User(s, r);
			bool trial = a != null && !a.Subscription.BeenSubscribed && !PaidActive(a.Subscription);
			return A(a == null ? 0 : 1, a == null ? 0 : UserType(a), trial, Term(trial ? "Start your free trial" : "Go Premium"));
		}

		// [subscription end (Unix seconds), valid, processed before]: a paid receipt gives a month of Premium from the current end (or now), once.
		JsonNode StoreSubscriptionReceipt(State s, Req r)
		{
			var a = User(s, r);
			var (paid, again) = Receipt(s, a, r);
			if (!paid) return A(0, false, false);
			var sub = a.Subscription;
			if (!again)
			{
				var from = PaidActive(sub) ? Store.ParseDate(sub.Expires).Value : DateTime.UtcNow;
				(sub.Expires, sub.Platform, sub.Period, sub.FreeTrial, sub.AutoRenew, sub.BeenSubscribed) = (from.AddMonths(1).ToString(Store.DateFormat), r["store"], "monthly", false, true, true);
			}
			return A(new DateTimeOffset(Store.ParseDate(sub.Expires).Value).ToUnixTimeSeconds(), true, again);
		}

		// [status]: a paid receipt adds its printings (num) to the account's extra printings, once.
		JsonNode StoreExtraPrintings(State s, Req r)
		{
			var a = User(s, r);
			var (paid, again) = Receipt(s, a, r);
			if (!paid) return A(0);
			if (!again) s.ExtraPrintings[a.Email] = s.ExtraPrintings.GetValueOrDefault(a.Email) + Math.Max(0, r.Int("num"));
			return A(1);
		}

		// data = Enc("email stripe"); [status, skipped]: a Stripe free trial ends at once when the web store holds the subscription's card (charged);
		// [1, false] when it has none (the app sends the user to the site to pay); [0, false] when there is no Stripe trial.
		JsonNode StoreSkipTrial(State s, Req r)
		{
			var sub = Owner(s, r).a?.Subscription;
			if (sub == null || !PaidActive(sub) || !sub.FreeTrial || sub.Platform != "stripe") return A(0, false);
			if (!sub.CardOnFile) return A(1, false);
			sub.FreeTrial = false;
			return A(1, true);
		}

		// [status, message]: a score (a bundle with its scores) taken with the subscription is recorded while a subscription (or a promo) that covers it is active.
		JsonNode StoreSubscriptionDownload(State s, Req r)
		{
			var a = User(s, r);
			var x = s.Scores.FirstOrDefault(v => v.Id == r.Int("songId"));
			if (a == null || x == null) return A(0, "Unknown user or score");
			if (!Covered(a, x)) return A(0, "No active subscription");
			foreach (int id in x.BundleIds.Prepend(x.Id).Where(id => !a.Purchases.Any(p => p.SongId == id && !p.Deleted)))
				a.Purchases.Add(new Purchase { SongId = id, Date = Store.Now, Store = r["platform"], BySubscription = true });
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
