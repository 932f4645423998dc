/*
 * Checks two app starts, each run through FreshApp.Run on a fresh MelvotraRun. On a first launch
 * with no stored account, it checks the order of scenes, the app settings request, internet
 * availability, the open welcome panel with its analytics event, and the first-launch PlayerPrefs
 * values. On a start with a seeded account, it waits until all ten start actions have been
 * answered with 200 and the poster panel is open. It then checks the refreshed token, the profile
 * values written to PlayerPrefs, that no onboarding panel is open, and the poster count.
 */
using System;
using System.Linq;
using UnityEngine;
using WebService;
using Xunit;
using static MelvotraRun;

public class StartTests
{
	[Fact]
	public void FirstLaunchReachesTheShopWithItsStartRequestsAnsweredAndTheWelcomePanelOpen() => FreshApp.Run(GetType(), nameof(FirstLaunch));

	[Fact]
	public void StartWithASignedInAccountRefreshesItsTokenAndPullsTheProfile() => FreshApp.Run(GetType(), nameof(SignedInStart));

	private static void FirstLaunch()
	{
		using MelvotraRun run = new MelvotraRun();
		// Promo codes are switched on in the store before Start, so waiting for
		// SETTINGS.IsPromoCodeEnabled shows that the app has read the server's settings.
		run.Store.Update(s => s.Settings.EnablePromocodes = true);
		run.Start();
		Assert.True(run.RunUntil(() => SETTINGS.IsPromoCodeEnabled && run.Requests.Any(r => r.StartsWith("GET google.com/ -> 200"))));
		// Running on after the condition holds lets late requests, scene loads or exceptions show
		// up in the assertions below.
		run.RunFor(3);

		// Exactly these two scenes must load, in this order, and no others.
		Assert.Equal(new[] { "Scene loaded: InitScene", "Scene loaded: ShopRedesign" }, run.Log.Where(l => l.StartsWith("Scene loaded: ")));
		Assert.Contains("POST ws.sheetmusic.example/desktop/index.php iGetAppSettings -> 200", run.Requests);
		Assert.True(NetworkManagerBehaviour.Instance.IsInternetAvailable);
		// No account is stored: no token refresh, no profile pull.
		Assert.DoesNotContain(run.Requests, r => r.Contains("RefreshToken") || r.Contains("iGetUserInfo"));

		ShopBehaviour shop = BasicObjects.Instance.Shop;
		Assert.NotNull(shop);
		Assert.Same(BasicObjects.Instance.ScreenManager, UnityEngine.Object.FindObjectOfType<ScreenManager>());
		Assert.True(shop.WelcomeRegisterPanel.IsOpened);
		Assert.True(shop.WelcomeRegisterPanel.gameObject.activeInHierarchy);
		// The analytics event is awaited rather than checked at once, so it may arrive after the
		// panel has opened.
		Assert.True(run.RunUntil(() => run.Requests.Contains("POST api.mixpanel.com/track/ " + MixPanelEvents.WelcomeScreen2023 + " -> 200")));
		Assert.False(shop.LoginPanel.IsOpened);
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.AppOpenedFirstTime));
		// The default of -1 tells a missing key apart from a stored 0, so the key must have been
		// written as 0.
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.ForceRegisterPopupPassed, -1));
		Assert.Empty(run.Exceptions);
	}

	private static void SignedInStart()
	{
		using MelvotraRun run = new MelvotraRun();
		// The token that SignIn stores is kept here so the refresh can be shown to replace it.
		const string email = "ann@example.com", oldToken = SignedInToken;
		SignIn(run, new Account { Id = 77, Email = email, Name = "Ann", InstrumentId = 43, LevelId = 2, VerifiedStudent = true, Created = Store.Now });
		string[] startActions = { "RefreshToken", "iGetUserInfo", "iGetAppSettings", "iGetFullSubscriptionStatus", "iGetQuickAllPurchases", "iGetBottomBanner", "iGetLastPoster", "iGetQuickSections",
			"iCheckDeviceLimitationWithMessage", "iCheckNewPurchases" };
		run.Start();
		Assert.True(run.RunUntil(() => startActions.All(a => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php " + a + " -> 200"))
			&& BasicObjects.Instance.ScreenManager.PosterPanel.IsOpened));
		run.RunFor(3);

		Assert.Equal(new[] { "Scene loaded: InitScene", "Scene loaded: ShopRedesign" }, run.Log.Where(l => l.StartsWith("Scene loaded: ")));
		// The token was refreshed: the app holds a new one that the server issued for this account.
		string token = PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken);
		Assert.NotEqual(oldToken, token);
		// The store's token indexer throws if the new token was never issued, and the token must
		// map to this account's email.
		Assert.Equal(email, run.Store.Read(s => s.Tokens[token].Email));
		// The profile was pulled: instrument, level and verification came from the account.
		Assert.Equal("43", PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId));
		Assert.Equal("2", PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserIsVerifiedStudent));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		// No onboarding panel; the server's poster was shown once.
		ShopBehaviour shop = BasicObjects.Instance.Shop;
		Assert.False(shop.WelcomeRegisterPanel.IsOpened || shop.LoginPanel.IsOpened || shop.ContinueRegistrationPanel.IsOpened);
		// Single requires exactly one visible poster, and its id forms the key "PosterCountId"
		// plus that id, whose count must be 1.
		int posterId = run.Store.Read(s => s.Posters.Single(p => !p.Hidden).Id);
		Assert.Equal(1, PlayerPrefs.GetInt("PosterCountId" + posterId));
		Assert.True(BasicObjects.Instance.ScreenManager.Discover.IsOpened);
		Assert.Empty(run.Exceptions);
	}
}
