// Stand-in web service: shop banners, bottom banners, posters, discover sections and the shared-content date.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace WebService
{
	public partial class DesktopService
	{
		static readonly string[] LevelNames = { "Beginner", "Intermediate", "Advanced", "Virtuoso", "Amateur", "Professional" };

		void RegisterShopActions()
		{
			On("iGetBanners", ShopBanners);
			On("iGetBottomBanner", BottomBanners);
			On("iGetLastPoster", LastPoster);
			On("iGetQuickSections", QuickSections);
			On("iGetSection", (s, r) => SectionReply(s, r, r.Int("sectionId"), false));
			On("iGetFullSection", (s, r) => SectionReply(s, r, r.Int("sectionId"), true));
			On("iGetBanner", (s, r) => RowScores(s, r, r.Int("bannerId"), "banners"));
			On("iGetFullCategory", (s, r) => RowScores(s, r, r.Int("categoryId"), "categories"));
			On("iGetLastShareDate", LastShareDate);
			On("iGetQuickMasters", (s, r) => Search(s, r, false));
			// The newest masterpieces: the search sends no filters with it.
			On("iGetQuickNewMasters", (s, r) => Search(s, r, false));
			On("iGetQuickCollections", (s, r) => Search(s, r, true));
			On("CrossInstrumentSearch", (s, r) => Search(s, r, false));
			On("iGetFilters", Filters);
		}

		// Whether the request's user is subscribed: the stored subscription when the account is known, else what the app says.
		static bool Subscribed(State s, Req r, string field) =>
			User(s, r) is Account a ? PaidActive(a.Subscription) || PromoActive(a.Subscription) : r.Bool(field);

		static bool ForAudience(string audience, bool subscribed) =>
			audience == "subscribed" ? subscribed : audience == "unsubscribed" ? !subscribed : true;

		static bool ForInstrument(int itemInstrument, int instrument) => itemInstrument == 0 || instrument == 0 || itemInstrument == instrument;

		IEnumerable<Banner> Banners(State s, Req r, string kind, int instrument, string subscribedField) =>
			s.Banners.Where(b => b.Kind == kind && (!b.Hidden || r.Bool("includeHidden")) && Active(b.Start, b.End)
				&& ForInstrument(b.InstrumentId, instrument) && ForAudience(b.Audience, Subscribed(s, r, subscribedField)));

		// [0] id, [1] slot, [2] image URL, [3] title, [4] text, [5] instrument, [6] filters [{key: value}], [7] section ("0" all, "1" collections), [8] poster ("" = none), [9] redirect URL
		static JsonObject BannerJson(Req r, Banner b) => O("id", Str(b.Id), "slot", Str(b.Slot), "image", FileUrl(r, b.Image), "title", b.Title, "text", b.Text,
			"instrumentId", b.InstrumentId, "filters", L(b.Filters.Select(f => O(f.Key, f.Value))), "section", b.Section, "poster", "", "url", b.Url);

		JsonNode ShopBanners(State s, Req r) => A(1, L(Banners(s, r, "shop", r.Int("instrument"), "subscriptionActive").OrderBy(b => b.Slot).Select(b => BannerJson(r, b))));

		// [status, [banner]]: countdown banners (kind "countdown") as [2, start, end, message, finish message, url, id, button, redirect type, screens, can close];
		// the others (kind "bottom", style 0 pink / 1 orange) as [style, message, close message, redirect type, url, screens, can close].
		JsonNode BottomBanners(State s, Req r)
		{
			var items = s.Banners.Where(b => (b.Kind == "bottom" || b.Kind == "countdown") && (!b.Hidden || r.Bool("includeHidden"))
				&& (b.Kind == "countdown" || Active(b.Start, b.End)) && ForAudience(b.Audience, Subscribed(s, r, "subscriptionActive")))
				.Select(b => b.Kind == "countdown"
					? A(2, b.Start, b.End, b.Title, b.Text, b.Url, Str(b.Id), b.ButtonText, b.RedirectType, L(b.Screens), b.CanClose)
					: A(b.Style, b.Title, b.Text, b.RedirectType, b.Url, L(b.Screens), b.CanClose));
			return A(1, L(items));
		}

		// [status, [id, title, text colour, picture URL, background URL, max open count, tracking id, [{property: value}], target, text, vertical size]]; status 0 when none applies.
		JsonNode LastPoster(State s, Req r)
		{
			bool subscribed = Subscribed(s, r, "subscriptionActive");
			var p = s.Posters.Where(x => (!x.Hidden || r.Bool("includeHidden")) && Active(x.Start, x.End) && ForInstrument(x.InstrumentId, r.Int("instrument"))
				&& ForAudience(x.Audience, subscribed)).OrderByDescending(x => x.Id).FirstOrDefault();
			if (p == null) return A(0, "No poster");
			return A(1, A(Str(p.Id), p.Title, p.TextColor, FileUrl(r, p.Image), FileUrl(r, p.Background), Str(p.MaxOpenCount), "poster-" + p.Id,
				L(p.Properties.Select(kv => O(kv.Key, kv.Value))), p.Target, p.Text, p.VerticalSize));
		}

		// [status, [[id, type, title]]]
		JsonNode QuickSections(State s, Req r)
		{
			int instrument = r.Int("instrumentId");
			return A(1, L(s.Sections.Where(x => ForInstrument(x.InstrumentId, instrument)).Select(x => A(Str(x.Id), x.Type, x.Title))));
		}

		List<Score> SectionScores(State s, Req r, Section x)
		{
			int instrument = r.Int("instrumentId");
			var ids = x.Type == "wishlist" ? (User(s, r)?.Wishlist ?? new List<int>()) : x.ScoreIds;
			return ids.Select(id => s.Scores.FirstOrDefault(sc => sc.Id == id)).Where(sc => sc != null && !sc.Hidden
				&& (x.Type == "masterpieces" || ForInstrument(sc.InstrumentId, instrument))).ToList();
		}

		// iGetSection: [status, type, [id, title, items]]; iGetFullSection: [status, type, [id, title, search filters, items of the page]].
		JsonNode SectionReply(State s, Req r, int id, bool full)
		{
			var x = s.Sections.FirstOrDefault(v => v.Id == id);
			if (x == null) return Error("Unknown section");
			int take = r.Int("take", 20), page = Math.Max(1, r.Int("page", 1));
			var account = User(s, r);
			JsonArray items;
			if (x.Type == "banners" || x.Type == "categories")
				items = L(x.BannerIds.Select(b => s.Banners.FirstOrDefault(v => v.Id == b)).Where(b => b != null && !b.Hidden).Skip(full ? (page - 1) * take : 0).Take(take).Select(b => BannerJson(r, b)));
			else
			{
				var scores = SectionScores(s, r, x).Skip(full ? (page - 1) * take : 0).Take(take);
				bool masterpiece = x.Type == "masterpieces" || (x.Type == "free_scores" && !full);
				items = L(scores.Select(sc => masterpiece ? (JsonNode)Masterpiece(r, sc) : QuickSong(s, r, sc, account)));
			}
			return full ? A(1, x.Type, A(Str(x.Id), x.Title, new JsonArray(), items)) : A(1, x.Type, A(Str(x.Id), x.Title, items));
		}

		// The scores a banner or category leads to: [status, "songs_and_bundles", [id, title, its filters, items of the page]].
		JsonNode BannerScores(State s, Req r, int id)
		{
			var b = s.Banners.FirstOrDefault(v => v.Id == id);
			if (b == null) return Error("Unknown banner");
			return MatchingScores(s, r, b.Id, b.Title, L(b.Filters.Select(f => O(f.Key, f.Value))), new[] { b });
		}

		// "See all" on a discover banners (featured) or categories row sends the row's section id, as bannerId or categoryId: the row under its title,
		// the scores of its banners or categories. Any other id (or a category's own) is a banner's or category's.
		JsonNode RowScores(State s, Req r, int id, string type)
		{
			var row = s.Sections.FirstOrDefault(v => v.Id == id && v.Type == type);
			if (row == null || type == "categories" && s.Banners.Any(b => b.Id == id && b.Kind == "category")) return BannerScores(s, r, id);
			var banners = row.BannerIds.Select(b => s.Banners.FirstOrDefault(v => v.Id == b)).Where(b => b != null && !b.Hidden).ToList();
			return MatchingScores(s, r, row.Id, row.Title, new JsonArray(), banners);
		}

		// One page of the visible scores of the instrument that match the filters of any of the banners.
		JsonNode MatchingScores(State s, Req r, int id, string title, JsonArray filters, IEnumerable<Banner> banners)
		{
			int take = r.Int("take", 60), page = Math.Max(1, r.Int("page", 1)), instrument = r.Int("instrumentId");
			var account = User(s, r);
			var scores = s.Scores.Where(sc => !sc.Hidden && ForInstrument(sc.InstrumentId, instrument) && banners.Any(b => Matches(sc, b.Filters))).Skip((page - 1) * take).Take(take);
			return A(1, "songs_and_bundles", A(Str(id), title, filters, L(scores.Select(sc => QuickSong(s, r, sc, account)))));
		}

		static bool Matches(Score sc, Dictionary<string, string> filters) => filters.All(f => f.Key switch
		{
			"composer" => sc.Composer.Equals(f.Value, StringComparison.OrdinalIgnoreCase),
			"style" => sc.Style.Equals(f.Value, StringComparison.OrdinalIgnoreCase),
			"level" => Str(sc.LevelId) == f.Value,
			"type" => sc.Accompaniment.Equals(f.Value, StringComparison.OrdinalIgnoreCase),
			"keywords" => (sc.Title + " " + sc.Composer).Contains(f.Value, StringComparison.OrdinalIgnoreCase),
			_ => true
		});

		static string LevelName(int id) => id >= 0 && id < LevelNames.Length ? LevelNames[id] : "";

		static JsonObject Level(int id) => O("id", Str(id), "name", LevelName(id), "short", LevelName(id) is string n && n != "" ? n.Substring(0, 3) : "");

		// ShoppingItem.FromIGetQuickSongs, by index: [0] id, [1] image, [2] title, [3] composer, [4] accompaniment, [5] style, [6] difficulty {id, name, short}, [7] post id,
		// [8] bundle, [9] price code, [10] partner, [11] price, [12] bundle ids, [13] duration, [14] date, [15] "has details" (the app passes it as the item's
		// isPartOfBundle: a visible bundle holds it), [16] in wishlist, [17] instrument; sub_instrument_id.
		static JsonObject QuickSong(State s, Req r, Score x, Account a) => O("id", Str(x.Id), "image", FileUrl(r, x.Cover), "title", x.Title, "composer", x.Composer,
			"accompaniment", x.Accompaniment, "style", x.Style, "difficulty", Level(x.LevelId), "postId", Str(x.PostId), "isBundle", x.BundleIds.Count > 0, "priceCode", x.PriceCode,
			"partner", "0", "price", x.Price, "bundleIds", L(x.BundleIds.Select(Str)), "duration", x.Duration, "date", x.Date, "hasDetails", InBundle(s, x),
			"inWishlist", a != null && a.Wishlist.Contains(x.Id), "instrumentId", x.InstrumentId, "sub_instrument_id", x.SubInstrumentId);

		static bool InBundle(State s, Score x) => s.Scores.Any(b => !b.Hidden && b.BundleIds.Contains(x.Id));

		// ShoppingItem.FromIQuickMasterpiece, by index: [0] id, [1] title, [2] composer, [3] image, [4] sub-instruments, [5] levels [[id, name, short]],
		// [6] arrangements, [7] features, [8] arrangement count; then song_id, is_bundle, selected_score, free, publishers, instruments {instrument: [sub]}.
		static JsonObject Masterpiece(Req r, Score x) => O("id", Str(x.Id), "title", x.Title, "composer", x.Composer, "image", FileUrl(r, x.Cover),
			"subInstruments", x.SubInstrumentId > 0 ? A(Str(x.SubInstrumentId)) : new JsonArray(),
			"levels", A(A(Str(x.LevelId), LevelName(x.LevelId), LevelName(x.LevelId) is string n && n != "" ? n.Substring(0, 3) : "")),
			"arrangements", A(x.Accompaniment), "features", new JsonArray(), "arrangementCount", 1, "song_id", Str(x.Id), "is_bundle", x.BundleIds.Count > 0, "selected_score", Str(x.Id),
			"free", x.Free, "publishers", new JsonArray(), "instruments", O(Str(x.InstrumentId), x.SubInstrumentId > 0 ? A(x.SubInstrumentId) : new JsonArray()));

		// {status, items: [masterpiece]}: the catalogue's visible scores (not bundles: a masterpiece is one piece), or its collections (bundles) when
		// those are asked for, for the instrument (all instruments when none is sent) that match the filters, one page.
		JsonNode Search(State s, Req r, bool collectionsOnly)
		{
			int instrument = r.Int("instrument"), take = r.Int("take", 20), page = Math.Max(1, r.Int("page", 1));
			string[] Keys(string field) => r[field].Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			bool Any(string field, string value) => Keys(field).Length == 0 || Keys(field).Any(k => k.Equals(value, StringComparison.OrdinalIgnoreCase));
			string keywords = r["keywords"].Trim();
			var scores = s.Scores.Where(x => (!x.Hidden || r.Bool("includeHidden")) && collectionsOnly == (x.BundleIds.Count > 0) && ForInstrument(x.InstrumentId, instrument)
				&& (r.Int("postId") <= 0 || x.PostId == r.Int("postId"))
				&& (keywords == "" || (x.Title + " " + x.Composer).Contains(keywords, StringComparison.OrdinalIgnoreCase))
				&& Any("composer", x.Composer) && Any("style", x.Style) && Any("level", Str(x.LevelId)) && Any("type", x.Accompaniment)
				&& Keys("tags").All(Tags(x).ContainsKey))
				.OrderByDescending(x => Store.ParseDate(x.Date)).Skip((page - 1) * take).Take(take);
			return O("status", 1, "items", L(scores.Select(x => Masterpiece(r, x))));
		}

		// A score's tags {id: name}: its style and its composer; a tag's id names its kind and value, so that a search by tag ids finds them.
		static JsonObject Tags(Score x) => O("style:" + x.Style, x.Style, "composer:" + x.Composer, x.Composer);

		// The instruments' English names from the app's own list (InstrumentDataConverter matches an instrument by its name).
		static string InstrumentName(int id) => InstrumentDataConverter.InstrumentNames.TryGetValue(id, out var n) ? n.English : "";

		// [status, {composer, style, level, type, instruments: [[key, label(, parent)]]}]: the values the visible catalogue scores of the instrument
		// have (as the search finds them: without bundles).
		JsonNode Filters(State s, Req r)
		{
			int instrument = r.Int("instrument");
			var scores = s.Scores.Where(x => !x.Hidden && x.BundleIds.Count == 0 && ForInstrument(x.InstrumentId, instrument)).ToList();
			JsonArray Rows(IEnumerable<string> values) => L(values.Where(v => v != "").Distinct().OrderBy(v => v).Select(v => A(v, v)));
			return A(1, O("composer", Rows(scores.Select(x => x.Composer)), "style", Rows(scores.Select(x => x.Style)),
				"level", L(scores.Select(x => x.LevelId).Distinct().OrderBy(l => l).Select(l => A(Str(l), l >= 0 && l < LevelNames.Length ? LevelNames[l] : Str(l)))),
				"type", Rows(scores.Select(x => x.Accompaniment)),
				"instruments", L(s.Scores.Where(x => !x.Hidden).Select(x => x.InstrumentId).Distinct().OrderBy(i => i)
					.Select(i => A(Str(i), InstrumentName(i) is string n && n != "" ? n : "Instrument " + i, "")))));
		}

		// The newest date of content shared with the user: a quoted date, or [from teachers/students, from friends] when includeFriends=1; "" when none.
		JsonNode LastShareDate(State s, Req r)
		{
			var a = User(s, r);
			var mine = a == null ? new List<Share>() : s.Shares.Where(x => !x.Deleted && x.To.Equals(a.Email, StringComparison.OrdinalIgnoreCase)).ToList();
			string Latest(IEnumerable<Share> xs) => xs.Select(x => x.Date).OrderByDescending(d => Store.ParseDate(d)).FirstOrDefault() ?? "";
			string teacher = Latest(mine.Where(x => x.Sender != "friend")), friend = Latest(mine.Where(x => x.Sender == "friend"));
			return r.Bool("includeFriends") ? A(teacher, friend) : JsonValue.Create(teacher);
		}
	}
}
