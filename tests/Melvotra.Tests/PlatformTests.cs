using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Melvotra.Framework;
using UnityEngine;
using WebService;
using Xunit;
using static MelvotraRun;
using static StoredScores;

public class PlatformTests
{
	// A deep link from a desktop user without a subscription goes to the web shop, signed in with the user's token.
	[Fact]
	public void DeepLinkOfANonSubscriberOnDesktopOpensTheWebShopForItsInstrument() => FreshApp.Run(GetType(), nameof(DeepLinkToWebShop));

	// With an active subscription the same kind of link stays in the app: search with its text, and a post id opens its score page.
	[Fact]
	public void DeepLinksOfASubscriberOpenTheInAppSearchAndTheScorePage() => FreshApp.Run(GetType(), nameof(DeepLinksOfASubscriber));

	// Rule: a link that arrived before the shop existed (parked by the link callback) is handled once when the shop starts.
	[Fact]
	public void ADeepLinkParkedBeforeTheShopIsHandledOnceWhenTheShopStarts() => FreshApp.Run(GetType(), nameof(ParkedDeepLink));

	// A profile change made offline is pushed at the next start to the mail list and to the analytics profile.
	[Fact]
	public void PendingOfflineProfileChangeReachesTheMailListAndTheAnalyticsProfileAtStart() => FreshApp.RunAfter(GetType(), nameof(OfflineProfileChange), nameof(PendingProfileChange));

	// Opening a score from My Scores logs the open; the session a previous run backed up is reported to its open.
	[Fact]
	public void OpeningAScoreLogsTheOpenAndReportsThePreviousRunsBackedUpSession() => FreshApp.RunAfter(GetType(), nameof(EarlierSession), nameof(ScoreOpenLog), false);

	// Rule: the backup a previous run resends is older than the report that ended its session: it does not shorten the stored figures.
	[Fact]
	public void AResentSessionReportDoesNotShortenTheStoredSession() => FreshApp.RunAfter(GetType(), nameof(EarlierSession), nameof(ResentSessionReport), true);

	// Error path: a token the server refuses logs the user out.
	[Fact]
	public void ATokenTheServerRefusesLogsTheUserOutAtStart() => FreshApp.Run(GetType(), nameof(RefusedToken));

	// Error path: signed out by a refused token, a return from the web imports nothing and the app goes on.
	[Fact]
	public void AReturnFromTheWebWhileSignedOutImportsNothing() => FreshApp.Run(GetType(), nameof(ReturnFromWebSignedOut));

	// Error path: without internet (the connectivity check fails twice) the app tells its panels and opens the no-internet blocker.
	[Fact]
	public void WithoutInternetTheShopOpensTheNoInternetBlocker() => FreshApp.Run(GetType(), nameof(NoInternet));

	// Desktop window: the windowed size the user left, kept when going fullscreen, is the window's size again at the next start.
	[Fact]
	public void TheWindowedSizeIsKeptForTheNextStart() => FreshApp.RunAfter(GetType(), nameof(ResizeWindow), nameof(WindowAgain));

	private const string Email = "ann@example.com";
	private const string Ws = "POST ws.sheetmusic.example/desktop/index.php ";

	// The earlier start: the user leaves fullscreen, drags the window to 1280x800 and goes fullscreen again.
	private static void ResizeWindow(string root)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		SignedIn(run, subscribed: false);
		StartInShop(run);
		ControlButtonsBehaviour buttons = UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().ControlButtons;
		buttons.OnFullScreenToggled();
		run.RunFor(0.5f);
		Screen.SetResolution(1280, 800, FullScreenMode.Windowed);
		run.RunFor(0.5f);
		buttons.OnFullScreenToggled();
		run.RunFor(0.5f);
		Assert.True(Screen.fullScreen);
	}

	private static void WindowAgain(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		StartInShop(run);
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().ControlButtons.OnFullScreenToggled();
		run.RunFor(0.5f);
		Assert.Equal((1280, 800, false), (Screen.width, Screen.height, Screen.fullScreen));
		NoExceptions(run);
	}

	private static void DeepLinkToWebShop()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, subscribed: false);
		StartInShop(run);
		ShopBehaviour shop = BasicObjects.Instance.Shop;
		string token = PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken);

		shop.HandleDeepLinkString("instrumentId>43|search-string>Greensleeves|composer>12");
		run.RunFor(1);

		Assert.Equal(new[] { "https://webshop.example/en/desktop/login/?token=" + token + "&platform=pc&instrumentId=43" }, Application.OpenedURLs);
		Assert.Equal(Email, run.Store.Read(s => s.Tokens[token].Email));
		Assert.True(BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened);
		Assert.False(BasicObjects.Instance.ScreenManager.Search.IsOpened);
		Assert.True(BasicObjects.Instance.BackgroundCoroutines.IsWaitingForReturnFromWeb);
		Assert.Empty(run.Exceptions);
	}

	private static void DeepLinksOfASubscriber()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, subscribed: true);
		StartInShop(run);
		Assert.True(AccessManager.Instance.Subscription.IsSubscriptionActive);
		ShopBehaviour shop = BasicObjects.Instance.Shop;
		ScreenManager screens = BasicObjects.Instance.ScreenManager;

		shop.HandleDeepLinkString("instrumentId>43|search-string>Greensleeves");
		Assert.True(run.RunUntil(() => screens.Search.IsOpened && SearchResults(screens.Search).Count > 0, 10));
		run.RunFor(2);
		Assert.Equal(new[] { 80102 }, SearchResults(screens.Search).Select(i => i.SongId));
		Assert.Equal(43, BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
		Assert.Empty(Application.OpenedURLs);

		shop.HandleDeepLinkString("instrumentId>42|postId>80101");
		Assert.True(run.RunUntil(() => screens.ScoreMasterpieceProductPage.IsOpened, 10));
		run.RunFor(1);
		Assert.Equal(UILocation.DeepLink, screens.ScoreMasterpieceProductPage.Source.Location);
		Assert.Empty(Application.OpenedURLs);
		// The search panel's wishlist check reads iGetWishlist, which the web service stand-in does not answer yet.
		Assert.True(run.Exceptions.All(e => e.Contains("SearchPanelBehaviour.UpdateWishlistVisibility")), string.Join("\n", run.Exceptions));
	}

	private static void ParkedDeepLink()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, subscribed: false);
		Melvotra.FirebaseInitBehaviour.DeepLinkDataDictionary = new Dictionary<string, string> { { "instrumentId", "42" }, { "discover", "1" } };
		StartInShop(run);

		Assert.Null(Melvotra.FirebaseInitBehaviour.DeepLinkDataDictionary);
		Assert.True(BasicObjects.Instance.ScreenManager.Discover.IsOpened);
		// The shop shows the link's instrument; the user's own instrument is unchanged. Discover is open to non-subscribers.
		Assert.Equal(42, BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
		Assert.Equal(43, BasicObjects.Instance.SettingsManager.GetUserInstrumentId());
		Assert.Empty(Application.OpenedURLs);
		Assert.Empty(run.Exceptions);
	}

	// The earlier start, offline: in her profile Ann changes her level from 1 to 2 (the server keeps 1) and her language to German; the language
	// change made offline marks the profile update pending (a level change alone does not), and the next start pushes both.
	private static void OfflineProfileChange(string root)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		SignedIn(run, subscribed: false, level: 1);
		StartOffline(run);
		ProfilePanelBehaviour profile = BasicObjects.Instance.ScreenManager.Profile;
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnProfileClick();
		profile.OnChangeLevelClick();
		var levelPanel = (SelectUserLevelProfilePanelBehaviour)profile.SelectUserLevelPanel;
		levelPanel.SelectLevelController.Buttons.Single(b => b.Id == 2).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		levelPanel.OnNextClicked();
		profile.OnChangeLanguageClick();
		profile.ChangeLanguagePanel.OnButtonSelected(profile.ChangeLanguagePanel.Content.GetComponentsInChildren<SelectOptionButtonBehaviour>(true).Single(b => b.MyText.text == "Deutsch"));
		Until(run, () => run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2);
		run.RunFor(2);
		Assert.Equal((1, "2"), (PlayerPrefs.GetInt(PlayerPrefsKeys.InformationUpdatePending), PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId)));
		Assert.Equal(1, run.Store.Read(s => s.Accounts[0].LevelId));
		NoExceptions(run);
	}

	private static void PendingProfileChange(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		string member = "7beb58ac62/" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Email))).ToLowerInvariant();
		run.Start();
		Assert.True(run.RunUntil(() => run.Store.Read(s => s.MailList.ContainsKey(member)) && PlayerPrefs.GetInt(PlayerPrefsKeys.InformationUpdatePending) == 0, 20));
		run.RunFor(2);

		// The list member: subscribed, with exactly the user's language, platform, level and instrument ticked.
		JsonNode body = JsonNode.Parse(run.Store.Read(s => s.MailList[member]));
		Assert.Equal(Email, (string)body["email_address"]);
		Assert.Equal("subscribed", (string)body["status"]);
		string[] ticked = body["interests"].AsObject().Where(kv => (bool)kv.Value).Select(kv => kv.Key).OrderBy(k => k).ToArray();
		Assert.Equal(new[] { "e9430cca0c" /* de */, "66bdfe1202" /* PC */, "1772b306db" /* level 2 */, "a78fb2e434" /* violin */ }.OrderBy(k => k), ticked);
		// The local change reached the account instead of being overwritten by the server's.
		Assert.True(run.RunUntil(() => run.Store.Read(s => s.Accounts[0].LevelId) == 2, 10));
		Assert.Equal("2", PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId));

		// Analytics: the app's own distinct id, the app open, and the pushed instrument and level on the profile.
		string distinctId = PlayerPrefs.GetString("DistinctId");
		List<JsonNode> events = Analytics(run);
		Assert.Contains(events, e => (string)e["event"] == MixPanelEvents.AppOpen && (string)e["properties"]["distinct_id"] == distinctId && (string)e["properties"]["Device type"] == "Standalone");
		Assert.Contains(events, e => (string)e["event"] == MixPanelEvents.MailchimpRequestSuccess && (string)e["properties"]["email"] == Email);
		Assert.Contains(events, e => (string)e["$distinct_id"] == distinctId && (string)e["$set"]?["$instrument"] == "43" && (string)e["$set"]["$level"] == "2");
		Assert.Empty(run.Exceptions);
	}

	/// <summary>
	/// Ann signed in, owning score 76491 (two levels) and 76489, both downloaded into My Scores; she opens 76489 and plays in the studio; then she
	/// leaves the studio while it plays (its session reported, the tracker's last backup older) or pauses and the run ends there (a crash: only the backup is left).
	/// </summary>
	private static void EarlierSession(string root, bool leaveStudio)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		SignedIn(run, subscribed: false);
		run.Store.Update(s => { OwnScore(s, Email, 76491); OwnScore(s, Email, 76489); });
		StartInShop(run);
		DownloadScore(run, 76491);
		DownloadScore(run, 76489);
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(76489);
		Until(run, () => StudioPlayerBehaviour.Instance != null && run.Log.Any(l => l.StartsWith("Scene loaded: Studio")));
		run.RunFor(3);
		StudioPlayerBehaviour.Instance.PlayToggle.isOn = true;
		run.RunFor(3);
		if (leaveStudio) UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
		else StudioPlayerBehaviour.Instance.PlayToggle.isOn = false;
		run.RunFor(3);
		Assert.Equal(leaveStudio, run.Requests.Contains(Ws + "iLogOpenSession -> 200"));
		NoExceptions(run);
	}

	private static void ScoreOpenLog(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		StartInShop(run);
		// The previous run left the backup of its last session, whose open the server had logged: its duration and play time were never reported.
		double[] backup = Backup();
		Assert.Equal((backup[0], 0.0, 0.0), run.Store.Read(s => ((double)s.ScoreOpens[0].Id, s.ScoreOpens[0].Duration, s.ScoreOpens[0].PlayTime)));

		// The score has two levels: its play button logs the open and goes on to choosing the level.
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(76491);
		Assert.True(run.RunUntil(() => run.Log.Contains("Scene loaded: ChooseLevel") && run.Store.Read(s => s.ScoreOpens.Count == 2 && s.ScoreOpens[0].Duration > 0), 20),
			string.Join("\n", run.Exceptions));
		run.RunFor(2);

		ScoreOpen open = run.Store.Read(s => s.ScoreOpens[1]);
		Assert.Equal((Email, 76491, false, false), (open.Email, open.SongId, open.BySubscription, open.FromFolder));
		Assert.Equal(1, run.Requests.Count(r => r == Ws + "iLogScoreOpen -> 200"));
		// The previous run's session reached its own open, with its backed-up duration and play time.
		Assert.True(backup[2] > 0);
		Assert.Equal((backup[1], backup[2]), run.Store.Read(s => (s.ScoreOpens[0].Duration, s.ScoreOpens[0].PlayTime)));
		Assert.Equal(1, run.Requests.Count(r => r == Ws + "iLogOpenSession -> 200"));
		// Once resent, the backup is gone: later starts do not send it again.
		Assert.Equal("", PlayerPrefs.GetString("RoyaltyTrackerData"));
		Assert.True(run.Exceptions.Count == 0, string.Join("\n", run.Exceptions));
	}

	private static void ResentSessionReport(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		StartInShop(run);
		// The session ended with its figures reported; the last backup, older and shorter, is still there.
		(double, double) reported = run.Store.Read(s => (s.ScoreOpens[0].Duration, s.ScoreOpens[0].PlayTime));
		double[] backup = Backup();
		Assert.True(backup[1] < reported.Item1 && backup[2] < reported.Item2);
		// The royalty tracker starts with the next score opened and resends the backup.
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(76491);
		Assert.True(run.RunUntil(() => run.Requests.Contains(Ws + "iLogOpenSession -> 200"), 20));
		run.RunFor(1);

		Assert.Equal(reported, run.Store.Read(s => (s.ScoreOpens[0].Duration, s.ScoreOpens[0].PlayTime)));
		Assert.Empty(run.Exceptions);
	}

	private static void RefusedToken()
	{
		using MelvotraRun run = new MelvotraRun();
		string token = StartWithExpiredToken(run);

		Assert.Contains(Ws + "RefreshToken -> 200", run.Requests);
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		Assert.Equal(0, PlayerPrefs.GetInt("SubscriptionActive"));
		// The server issued no new token for the account.
		Assert.Equal(new[] { token }, run.Store.Read(s => s.Tokens.Keys.ToArray()));
		// The analytics event carries the server's answer, quotes and all, as valid JSON (the analytics service refuses any other).
		Assert.Contains(Analytics(run), e => (string)e["event"] == MixPanelEvents.LogOutWrongToken && (string)e["properties"]["Answer"] == "[0,\"\"]");
		Assert.Empty(run.Exceptions);
	}

	private static void ReturnFromWebSignedOut()
	{
		using MelvotraRun run = new MelvotraRun();
		StartWithExpiredToken(run);
		// The web shop opened (as a buy button does on the desktop build) and the app gets the focus back.
		BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop();
		EngineLoop.SendApplicationFocus(true);
		Assert.True(run.RunUntil(() => run.Requests.Contains(Ws + "iCheckNewPurchases -> 200") && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened, 20));
		run.RunFor(1);

		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		Assert.Empty(run.Exceptions);
	}

	private static void NoInternet()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, subscribed: false);
		StartOffline(run);

		Assert.True(BasicObjects.Instance.ScreenManager.NoInternetBlocker.IsOpened);
		Assert.Empty(run.Requests);
		// Still signed in: a failed connection is not a refused token.
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		Assert.Empty(run.Exceptions);
	}

	// ---- helpers ----

	/// <summary>Ann's account on the server (violin, level 2 unless given), signed in on this machine as a previous run left it; returns her token.</summary>
	private static string SignedIn(MelvotraRun run, bool subscribed, int level = 2)
	{
		Account a = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 43, LevelId = level, Created = Store.Now };
		if (subscribed) a.Subscription = new Subscription { Expires = DateTime.UtcNow.AddDays(20).ToString(Store.DateFormat, CultureInfo.InvariantCulture), Platform = "web", BeenSubscribed = true };
		SignIn(run, a, withProfile: true);
		return SignedInToken;
	}

	/// <summary>The royalty tracker's backup of its session (open id, duration, play time) that a previous run left.</summary>
	private static double[] Backup() => PlayerPrefs.GetString("RoyaltyTrackerData").Split('|').Select(double.Parse).ToArray();

	/// <summary>Starts the app signed in with a token that has expired on the server and runs it until the refresh has logged the user out; returns the token.</summary>
	private static string StartWithExpiredToken(MelvotraRun run)
	{
		string token = SignedIn(run, subscribed: false);
		run.Store.Update(s => s.Tokens[token].Expires = DateTime.UtcNow.AddDays(-1).ToString(Store.DateFormat, CultureInfo.InvariantCulture));
		run.Start();
		Assert.True(run.RunUntil(() => run.Requests.Contains("POST api.mixpanel.com/track/ " + MixPanelEvents.LogOut + " -> 200") && PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 0
			&& BasicObjects.Instance?.ScreenManager?.Scores != null, 20));
		run.RunFor(2);
		return token;
	}

	/// <summary>Starts the app without internet (nothing answers on this machine's port 9: every request fails to connect) and runs it until the shop has opened the no-internet blocker.</summary>
	private static void StartOffline(MelvotraRun run)
	{
		Environment.SetEnvironmentVariable("MELVOTRA_SERVER", "http://127.0.0.1:9");
		run.Start();
		Until(run, () => NetworkManagerBehaviour.Instance != null && !NetworkManagerBehaviour.Instance.IsInternetAvailable
			&& BasicObjects.Instance?.ScreenManager?.NoInternetBlocker != null && BasicObjects.Instance.ScreenManager.NoInternetBlocker.IsOpened);
		run.RunFor(3);
	}

	/// <summary>Starts the app and runs it until the shop has its start requests answered.</summary>
	private static void StartInShop(MelvotraRun run) =>
		MelvotraRun.StartInShop(run, () => run.Requests.Contains(Ws + "iGetFullSubscriptionStatus -> 200") && run.Requests.Contains(Ws + "iGetUserInfo -> 200")
			&& BasicObjects.Instance?.ScreenManager?.Scores != null, settle: 3);

	/// <summary>The scores the search panel lists.</summary>
	private static List<ShoppingItem> SearchResults(SearchPanelBehaviour search) =>
		(List<ShoppingItem>)typeof(SearchPanelBehaviour).GetField("shoppingItems", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(search);

	/// <summary>The analytics events and profile updates the server received, decoded.</summary>
	private static List<JsonNode> Analytics(MelvotraRun run) =>
		File.ReadAllLines(Path.Combine(run.ServerData, "analytics.jsonl"))
			.Select(l => JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)JsonNode.Parse(l)["data"])))).ToList();
}
