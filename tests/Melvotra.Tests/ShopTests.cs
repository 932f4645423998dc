using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WebService;
using Xunit;
using static MelvotraRun;

// The shop (jobs C1-C7) and purchases (D1-D8) on the desktop build, against the web service stand-in.
public class ShopTests
{
	[Fact] public void DiscoverListsTheServersSectionsAndLoadsEachOne() => FreshApp.Run(GetType(), nameof(DiscoverFeed));
	[Fact] public void SearchWithKeywordsAndAStyleFilterFindsTheMatchingScores() => FreshApp.Run(GetType(), nameof(SearchKeywordsAndFilters));
	[Fact] public void BannersPosterAndBottomBannerFollowTheAccountsSubscription() => FreshApp.Run(GetType(), nameof(BannersAndPosters));
	[Fact] public void ProductPageOfAScoreShowsItsDetails() => FreshApp.Run(GetType(), nameof(ProductPage));
	[Fact] public void MasterpiecePageListsEveryArrangementOfThePiece() => FreshApp.Run(GetType(), nameof(MasterpiecePage));
	[Fact] public void WishlistToggleOnTheProductPageIsStoredOnTheServer() => FreshApp.Run(GetType(), nameof(Wishlist));
	[Fact] public void ASubscribersSearchShowsTheWishlistButtonWhenTheServerKeepsAWishlist() => FreshApp.Run(GetType(), nameof(WishlistButton));
	[Fact] public void TheMusicTheoryPanelListsTheServersBundlesAndItsSubscriptionDownloadsOne() => FreshApp.Run(GetType(), nameof(MusicTheoryBundle));
	[Fact] public void ShareRateAndNotificationPromptsReachTheirTargets() => FreshApp.Run(GetType(), nameof(ShareRateNotify));
	[Fact] public void AFreeScoreIsAddedToMyScoresAndRecordedAsAFreeTake() => FreshApp.Run(GetType(), nameof(AddFreeScore));
	[Fact] public void ASubscriberTakesAPaidScoreWithTheSubscription() => FreshApp.Run(GetType(), nameof(AddSubscriptionScore));
	[Fact] public void OnDesktopAPaidScoreIsNeverBoughtInTheStoreEvenWhenItWouldPay() => FreshApp.Run(GetType(), nameof(DesktopHasNoStorePurchase));
	[Fact] public void AScoreBoughtInTheWebShopIsImportedWhenTheAppRegainsFocus() => FreshApp.Run(GetType(), nameof(WebShopPurchase));
	[Fact] public void ASubscriptionTakenOnTheWebIsPickedUpOnReturn() => FreshApp.Run(GetType(), nameof(WebSubscription));
	[Fact] public void SubscriptionStatusAndOwnedPurchasesAreRefreshedFromTheServer() => FreshApp.Run(GetType(), nameof(RefreshStatus));
	[Fact] public void RestorePurchasesOnDesktopSendsNothing() => FreshApp.Run(GetType(), nameof(RestoreOnDesktop));
	[Fact] public void APromoCodeGivesPremiumDays() => FreshApp.Run(GetType(), nameof(RedeemPromo));
	[Fact] public void ReferralLinkIsShownAndCopied() => FreshApp.Run(GetType(), nameof(ReferralLink));
	[Fact] public void PromoCodesAreRefusedWhenUnknownExpiredOrUsedAgain() => FreshApp.Run(GetType(), nameof(PromoRules));
	[Fact] public void PaidAndSubscriptionTakesAreRefusedWithoutPaymentOrSubscription() => FreshApp.Run(GetType(), nameof(PurchaseRules));

	const string Email = "ann@example.com", Action = "POST ws.sheetmusic.example/desktop/index.php ";
	const int Free = 76489, Minuet = 80101, Greensleeves = 80102;

	/// <summary>Starts the app with a signed-in account (as StartTests.SignedInStart) and runs until the shop has settled.</summary>
	static MelvotraRun SignedIn(Action<Account> account = null, Action<State> state = null)
	{
		MelvotraRun run = new MelvotraRun();
		var a = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		account?.Invoke(a);
		SignIn(run, a, state);
		StartInShop(run, () => Sent(run, "iGetFullSubscriptionStatus") && Sent(run, "iGetQuickSections") && BasicObjects.Instance?.ScreenManager != null, settle: 3);
		Screens.ClosePanel(Screens.PosterPanel);
		// The popup lies on the shop's canvas in the scene (its layout reads its parent's size).
		if (Screens.UniversalPopup.transform.parent == null) Screens.UniversalPopup.transform.SetParent(Screens.transform, false);
		run.RunFor(1);
		return run;
	}

	static ScreenManager Screens => BasicObjects.Instance.ScreenManager;
	static bool Sent(MelvotraRun run, string action) => run.Requests.Contains(Action + action + " -> 200");
	static int Count(MelvotraRun run, string action) => run.Requests.Count(r => r == Action + action + " -> 200");
	static Account Ann(MelvotraRun run) => run.Store.Read(s => s.Accounts.Single(a => a.Email == Email));
	/// <summary>The text of Melvotra's VOCABULARY term (the launcher holds a class of the same name).</summary>
	static string Term(string name)
	{
		object term = typeof(ShopBehaviour).Assembly.GetType("VOCABULARY").GetField(name).GetValue(null);
		return (string)term.GetType().GetMethod("Get", Type.EmptyTypes).Invoke(term, null);
	}
	static string PopupTitle => Screens.UniversalPopup.Title.text;
	static string Future(int days) => DateTime.UtcNow.AddDays(days).ToString(Store.DateFormat);
	static bool Stored(int id) => Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(id);
	static string CabinetXml => File.Exists(Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Cabinet.xml")) ? File.ReadAllText(Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Cabinet.xml")) : "";

	/// <summary>Opens a score's page as the shop does (the masterpiece product page on the desktop build) and waits for its details.</summary>
	static ProductPagePanelBehaviour OpenScore(MelvotraRun run, int id)
	{
		CombinedPage(Screens.ScoreMasterpieceProductPage);
		BasicObjects.Instance.Shop.OpenScoreDetailsById(id, ShopStateBehaviour.ScoreType.Regular, new PurchaseSource(UILocation.Discover));
		ProductPagePanelBehaviour page = Screens.ScoreMasterpieceProductPage.ProductPagePanel;
		Assert.True(run.RunUntil(() => page.CurrentShoppingItem?.SongId == id && page.HasDetails));
		run.RunFor(1);
		return page;
	}

	/// <summary>The desktop product page as its scene holds it: the masterpiece part and the score page are children of the combined page.</summary>
	static void CombinedPage(MasterpieceProductPanelBehaviour page)
	{
		foreach (Component part in new Component[] { page.MasterpiecePanel, page.ProductPagePanel })
		{
			part.transform.SetParent(page.transform, false);
			part.gameObject.SetActive(true);
		}
		page.MasterpiecePanel.IsCombinedPanel = true;
		page.ProductPagePanel.IsCombinedPanel = true;
		page.MasterpiecePanel.onSelectedShoppingItemChanged.RemoveAllListeners();
		page.MasterpiecePanel.onSelectedShoppingItemChanged.AddListener(page.OnMasterpieceSelectorsChanged);
		// The selector prefabs' toggles lie deeper than the stand-in's blank references reach.
		foreach (MasterpieceSelectorGroupBehaviour group in new[] { page.MasterpiecePanel.SubInstrumentSelectorGroup, page.MasterpiecePanel.ArrangementSelectorGroup, page.MasterpiecePanel.LevelSelectorGroup })
			Fill(group.SelectorPrefab, 3);
		Fill(page.MasterpiecePanel.AudioStreamButton, 2);
		Fill(page.ProductPagePanel.AudioStreamButton, 2);
	}

	/// <summary>Gives a prefab's empty component references blank objects, as its prefab file would have them wired.</summary>
	static void Fill(Component c, int depth)
	{
		if (depth == 0) return;
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null))
			f.SetValue(c, Activator.CreateInstance(f.FieldType));
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(GameObject) && f.GetValue(c) as GameObject == null))
		{
			GameObject go = new GameObject(f.Name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(c.transform, false);
			f.SetValue(c, go);
		}
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
		{
			if (f.GetValue(c) is Component v && v != null) { Fill(v, depth - 1); continue; }
			GameObject go = new GameObject(f.Name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(c.transform, false);
			// An abstract type stands for one of its product classes (the prefab holds a concrete one).
			Type type = f.FieldType.IsAbstract ? f.FieldType.Assembly.GetTypes().First(t => !t.IsAbstract && f.FieldType.IsAssignableFrom(t)) : f.FieldType;
			Component added = go.AddComponent(type);
			f.SetValue(c, added);
			Fill(added, depth - 1);
		}
	}

	static void DiscoverFeed()
	{
		using MelvotraRun run = SignedIn();
		run.Store.Update(s => s.Sections.RemoveAll(x => x.Id == 4));
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		run.RunFor(1);
		DiscoverPanelBehaviour discover = Screens.Discover;
		discover.ClearContent();
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnDiscoverClick();
		discover.Refresh();
		Transform layout = ((Component)typeof(DiscoverPanelBehaviour).GetField("layout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(discover)).transform;
		Assert.True(run.RunUntil(() => Count(run, "iGetQuickSections") >= 2 && layout.GetComponentsInChildren<Melvotra.Discover.SectionBehaviour>(true).Length == 5));
		run.RunFor(1);
		Assert.True(discover.IsOpened);
		// One section per section the server lists for the account's instrument, in its order, with its title.
		Assert.Equal(new[] { "Featured", "New scores", "Free scores", "Categories", "Your wishlist" },
			layout.GetComponentsInChildren<Melvotra.Discover.SectionBehaviour>(true).Select(x => (string)x.GetType().GetProperty("TitleCaption").GetValue(x)));
		Assert.NotNull(discover.BannerSection);
		Assert.NotNull(discover.WishlistSection);
		Assert.Empty(run.Exceptions);
	}

	static void SearchKeywordsAndFilters()
	{
		using MelvotraRun run = SignedIn();
		SearchPanelBehaviour search = Screens.Search;
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		run.RunFor(2);
		search.SearchInput.Input.text = "minuet";
		search.ExecuteSearch();
		search.OnSearchClick();
		Assert.True(run.RunUntil(() => Results(search).Count == 1));
		Assert.Equal(new[] { Minuet }, Results(search).Select(i => i.SongId));
		// A style picked in the filters (from the server's filter values), without keywords.
		search.FiltersManager.SetFiltersByIds(new List<KeyValuePair<FilterType, string>> { new(FilterType.MusicStyles, "Classical") }, "");
		Assert.True(run.RunUntil(() => Results(search).Count == 1 && Results(search)[0].SongId == Free));
		Assert.Equal("Classical", search.FiltersManager.GetSelectedKeysString(FilterType.MusicStyles));
		Assert.Empty(run.Exceptions);
	}

	static List<ShoppingItem> Results(SearchPanelBehaviour search) =>
		(List<ShoppingItem>)typeof(SearchPanelBehaviour).GetField("shoppingItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(search);

	static void BannersAndPosters()
	{
		using MelvotraRun run = SignedIn();
		BannerManagerBehaviour banners = BasicObjects.Instance.BannerManager;
		// The scene holds one banner object per slot (the stand-in's blank references share one).
		foreach (FieldInfo f in typeof(BannerManagerBehaviour).GetFields().Where(f => f.FieldType == typeof(FreeTrialBannerBehaviour)))
		{
			GameObject go = new GameObject(f.Name, typeof(RectTransform));
			go.SetActive(false);
			Fill(go.AddComponent<FreeTrialBannerBehaviour>(), 2);
			f.SetValue(banners, go.GetComponent<FreeTrialBannerBehaviour>());
		}
		banners.UpdateBannerData();
		// The server's poster was shown once; the bottom banner for accounts without Premium fills the discover slot.
		Assert.Equal(1, PlayerPrefs.GetInt("PosterCountId1"));
		Assert.True(run.RunUntil(() => banners.DiscoverBottomBanner.IsSet && banners.DiscoverBottomBanner.gameObject.activeSelf));
		Assert.Equal("Try Premium free for 7 days", banners.DiscoverBottomBanner.MainText.text);
		// Once the account has Premium, the next refresh drops that banner.
		run.Store.Update(s => s.Accounts.Single(a => a.Email == Email).Subscription = new Subscription { Expires = Future(30), Platform = "web", BeenSubscribed = true });
		banners.UpdateBannerData();
		Assert.True(run.RunUntil(() => Count(run, "iGetBottomBanner") >= 2 && !banners.DiscoverBottomBanner.gameObject.activeSelf));
		Assert.Empty(run.Exceptions);
	}

	static void ProductPage()
	{
		using MelvotraRun run = SignedIn();
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		Assert.True(Screens.ScoreMasterpieceProductPage.IsOpened);
		Assert.Equal("Minuet in G", page.CurrentShoppingItem.SongName.Get());
		Assert.Equal("Christian Petzold", page.CurrentShoppingItem.ComposerName.Get());
		Assert.Equal("5", page.CurrentShoppingItem.PriceCode);
		Assert.False(page.CurrentShoppingItem.IsFree);
		// The bundles that hold the score.
		Assert.True(run.RunUntil(() => Sent(run, "iGetSongBundles") && page.ContentExpanded.InBundlesBlock.gameObject.activeSelf));
		Assert.Equal(new[] { 90001 }, page.ContentExpanded.InBundlesBlock.GetComponentsInChildren<ShoppingItemBehaviour>(true).Select(b => b.Item.SongId));
		Assert.Empty(run.Exceptions);
	}

	static void MasterpiecePage()
	{
		using MelvotraRun run = SignedIn(state: s => s.Scores.Add(new Score { Id = 80200, PostId = 80200, Title = "Ode to Joy", Composer = "Ludwig van Beethoven", InstrumentId = 43, LevelId = 2,
			Accompaniment = "Violin solo", Style = "Classical", PriceCode = "5", Price = "499", Date = "2024-05-01 09:00:00" }));
		ProductPagePanelBehaviour page = OpenScore(run, Free);
		MasterpiecePanelBehaviour master = Screens.ScoreMasterpieceProductPage.MasterpiecePanel;
		Assert.True(Sent(run, "iGetSongMaster") && Sent(run, "iGetMaster"));
		Assert.Equal(Free, page.CurrentShoppingItem.SongId);
		Assert.Equal(Free, master.MasterItem.MasterpieceId);
		// Both arrangements of the piece (piano, violin) are offered; the one for the account's instrument is selected.
		var items = (Dictionary<int, ShoppingItem>)typeof(MasterpiecePanelBehaviour).GetField("items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(master);
		Assert.Equal(new[] { Free, 80200 }, items.Keys.OrderBy(k => k));
		Assert.Equal("Ode to Joy", master.SongNameText.text);
		Assert.Empty(run.Exceptions);
	}

	static void Wishlist()
	{
		using MelvotraRun run = SignedIn();
		ProductPagePanelBehaviour page = OpenScore(run, Greensleeves);
		page.OnWishlistClick();
		Assert.True(run.RunUntil(() => Ann(run).Wishlist.Contains(Greensleeves)));
		run.RunFor(1);
		Assert.True(page.CurrentShoppingItem.IsInWishlist);
		page.OnWishlistClick();
		Assert.True(run.RunUntil(() => Ann(run).Wishlist.Count == 0 && Sent(run, "iRemoveFromWishlist")));
		Assert.Empty(run.Exceptions);
	}

	static void WishlistButton()
	{
		using MelvotraRun run = SignedIn(a =>
		{
			a.Subscription = new Subscription { Expires = Future(20), Platform = "web", BeenSubscribed = true };
			a.Wishlist.Add(Greensleeves);
		});
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		Assert.True(run.RunUntil(() => Sent(run, "iGetWishlist")));
		run.RunFor(1);
		Assert.False(WishlistMenuBehaviour.IsWishlistEmpty);
		Assert.True(Screens.Search.WishlistButton.activeSelf);
		Assert.Empty(run.Exceptions);
	}

	static void MusicTheoryBundle()
	{
		using MelvotraRun run = SignedIn(a => a.Subscription = new Subscription { MusicTheoryExpires = Future(20) });
		MusicTheoryPanelBehaviour panel = Screens.MusicTheory;
		Screens.OpenPanel(panel);
		Assert.True(run.RunUntil(() => panel.shoppingItems.Count == 1 && panel.shoppingItems[0].MusicTheoryBundleBehaviour != null));
		ShoppingItem bundle = panel.shoppingItems[0];
		Assert.Equal((91001, true), (bundle.SongId, bundle.IsBundle));
		Assert.Equal(new[] { 91011, 91012 }, bundle.BundleItemsData.Select(b => b.SongId));

		// With the music theory subscription the bundle's scores are added and downloaded, the tutorial videos with them.
		bundle.MusicTheoryBundleBehaviour.OnBuyButtonClick();
		ProductDownloaderBehaviour downloader = PersistentSingletonPrefabOf.Downloader;
		Assert.True(run.RunUntil(() => new[] { 91011, 91012 }.All(id => downloader.GetShoppingItem(id)?.IsProductDownloaded == true), 30));
		Assert.Contains(run.Requests, r => r == Action + "iCheckForBundle -> 200");
		Assert.Contains(run.Requests, r => r == "GET content.example/MusicTheoryVideos/TutorialVideos.zip -> 200");
		Assert.True(downloader.GetComponent<MTTutorialVideoDownloaderBehaviour>().CheckIfVideosAreStored(91011));
		Assert.Equal(new[] { 91001, 91011, 91012 }, Ann(run).Purchases.Where(p => p.BySubscription).Select(p => p.SongId).OrderBy(id => id));
		Assert.Empty(run.Exceptions);
	}

	static void ShareRateNotify()
	{
		using MelvotraRun run = SignedIn();
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		page.OnShareClick();
		Assert.True(run.RunUntil(() => Sent(run, "iGetPostUrl") && run.Log.Any(l => l.StartsWith("webScoreURL = https://webshop.example/en/score/80101"))));
		Assert.Empty(Application.OpenedURLs);
		// Rate: the highlighted button records the rating (the desktop build has no store page to open).
		BasicObjects.Instance.Shop.ShowRateAppPopup(false, new PurchaseSource(UILocation.Discover));
		Assert.True(Screens.UniversalPopup.IsOpened);
		Assert.Equal(Term("RateTitle"), PopupTitle);
		Screens.UniversalPopup.OnButton1Click();
		run.RunFor(1);
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserRatedApp));
		Assert.Empty(Application.OpenedURLs);
		// Notification prompt: shown once and remembered.
		BasicObjects.Instance.Shop.ShowNotificationPopup(new PurchaseSource(UILocation.Discover));
		Assert.True(Screens.UniversalPopup.IsOpened);
		Assert.Equal(Term("NotificationTitle"), PopupTitle);
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.IsNotificationPopupShown));
		Assert.Empty(run.Exceptions);
	}

	static void AddFreeScore()
	{
		using MelvotraRun run = SignedIn();
		ProductPagePanelBehaviour page = OpenScore(run, Free);
		page.OnBuyButtonClick();
		Assert.True(run.RunUntil(() => Ann(run).Purchases.Any(p => p.SongId == Free)));
		Purchase taken = Ann(run).Purchases.Single();
		Assert.Equal("0", taken.Price);
		Assert.False(taken.BySubscription);
		Assert.True(run.RunUntil(() => Stored(Free)));
		Assert.Contains("76489", CabinetXml);
		Assert.Empty(Application.OpenedURLs);
		Assert.Empty(run.Exceptions);
	}

	static void AddSubscriptionScore()
	{
		using MelvotraRun run = SignedIn(a => a.Subscription = new Subscription { Expires = Future(20), Platform = "web", BeenSubscribed = true });
		Assert.True(AccessManager.Instance.Subscription.IsSubscriptionActive);
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		page.OnBuyButtonClick();
		Assert.True(run.RunUntil(() => Ann(run).Purchases.Any(p => p.SongId == Minuet)));
		Assert.True(Ann(run).Purchases.Single().BySubscription);
		Assert.True(run.RunUntil(() => Stored(Minuet)));
		Assert.Contains("80101", CabinetXml);
		Assert.Empty(Application.OpenedURLs);
		Assert.Empty(run.Exceptions);
	}

	static void DesktopHasNoStorePurchase()
	{
		using MelvotraRun run = SignedIn();
		UnityEngine.Purchasing.UnityPurchasing.TestPurchasesSucceed = true;
		Assert.True(IAPManager.Instance.StoreInitState >= STORE_INITIALIZATION_STATE.Ready);
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		page.OnBuyButtonClick();
		run.RunFor(3);
		Assert.DoesNotContain(run.Requests, r => r.Contains("iSetTomProductPurchase"));
		Assert.Empty(Ann(run).Purchases);
		Assert.Single(Application.OpenedURLs);
		Assert.DoesNotContain("80101", CabinetXml);
	}

	static void WebShopPurchase()
	{
		using MelvotraRun run = SignedIn();
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		page.OnBuyButtonClick();
		string url = Assert.Single(Application.OpenedURLs);
		string token = PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken);
		Assert.StartsWith("https://webshop.example/en/desktop/login/?token=" + token + "&platform=", url);
		Assert.EndsWith("&instrumentId=42&postId=80101&score-action=add-to-cart", url);
		Assert.True(Screens.MainPreloader.IsOpened);
		// The web shop records the purchase for the account the token names.
		run.Store.Update(s => s.Accounts.Single(a => a.Email == run.Store.Read(x => x.Tokens[token].Email)).Purchases
			.Add(new Purchase { SongId = Minuet, Date = Store.Now, Price = "4.99", Currency = "EUR", Store = "web", TransactionId = "web-1" }));
		EngineLoop.SendApplicationFocus(true);
		Assert.True(run.RunUntil(() => Screens.UniversalPopup.IsOpened && PopupTitle == Term("FromWebShopScoresTitle")));
		Assert.True(IAPManager.IsPurchased(Minuet));
		Assert.True(run.RunUntil(() => CabinetXml.Contains("80101")));
		Assert.False(Screens.MainPreloader.IsOpened);
		Assert.Empty(run.Exceptions);
	}

	static void WebSubscription()
	{
		using MelvotraRun run = SignedIn();
		Assert.False(AccessManager.Instance.Subscription.IsSubscriptionActive);
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		page.OnGoPremiumClick();
		string url = Assert.Single(Application.OpenedURLs);
		Assert.Contains("/desktop/login/?token=" + PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken), url);
		Assert.EndsWith("&redirectUrl=premium", url);
		run.Store.Update(s => s.Accounts.Single(a => a.Email == Email).Subscription = new Subscription { Expires = Future(30), Platform = "web", BeenSubscribed = true });
		EngineLoop.SendApplicationFocus(true);
		Assert.True(run.RunUntil(() => Screens.UniversalPopup.IsOpened && PopupTitle == Term("FromWebShopSubscriptionTitle")));
		Assert.True(AccessManager.Instance.Subscription.IsSubscriptionActive);
		Assert.Equal(1, PlayerPrefs.GetInt("SubscriptionActive"));
	}

	static void RefreshStatus()
	{
		using MelvotraRun run = SignedIn();
		Assert.False(AccessManager.Instance.Subscription.IsSubscriptionActive);
		Assert.False(IAPManager.IsPurchased(Greensleeves));
		run.Store.Update(s =>
		{
			var a = s.Accounts.Single(x => x.Email == Email);
			a.Purchases.Add(new Purchase { SongId = Greensleeves, Date = Store.Now, Price = "4.99", Store = "web" });
			a.Subscription.Promos.Add(new PromoEntry { Name = "Partner", Expires = Future(5) });
		});
		bool done = false;
		IAPManager.Instance.StartCoroutine(Done(IAPManager.Instance.CheckSubscriptionStatusCoroutine(true), () => done = true));
		Assert.True(run.RunUntil(() => done));
		Assert.True(IAPManager.IsPurchased(Greensleeves));
		Assert.True(AccessManager.Instance.Subscription.IsSubscriptionActive);
		Assert.True(AccessManager.Instance.Subscription.IsPromo);
		Assert.False(AccessManager.Instance.Subscription.IsPaidSubscription);
	}

	static System.Collections.IEnumerator Done(System.Collections.IEnumerator inner, Action done)
	{
		yield return inner;
		done();
	}

	static void RestoreOnDesktop()
	{
		using MelvotraRun run = SignedIn();
		Screens.Scores.OnRestorePurchaseClick();
		run.RunFor(3);
		Assert.DoesNotContain(run.Requests, r => r.Contains("iRestoreTomProducts"));
		Assert.False(Screens.UniversalPopup.IsOpened);
		Assert.Empty(Application.OpenedURLs);
	}

	static RedeemCodePanelBehaviour RedeemPanel()
	{
		ProfilePanelBehaviour profile = Screens.Profile;
		if (profile.RedeemCodePanel is not RedeemCodePanelBehaviour)
		{
			GameObject go = new GameObject("RedeemCodePanel", typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(profile.transform.parent, false);
			Fill(go.AddComponent<RedeemCodePanelBehaviour>(), 2);
			profile.RedeemCodePanel = go.GetComponent<RedeemCodePanelBehaviour>();
		}
		return (RedeemCodePanelBehaviour)profile.RedeemCodePanel;
	}

	static void Redeem(MelvotraRun run, string code)
	{
		int before = Count(run, "iActivatePromoCode");
		Screens.ClosePanel(Screens.UniversalPopup);
		run.RunFor(0.5f);
		RedeemCodePanelBehaviour panel = RedeemPanel();
		Screens.Profile.OnRedeemCodeClick();
		run.RunFor(0.5f);
		panel.CodeInput.text = code;
		panel.OnSubmit();
		Assert.True(run.RunUntil(() => Count(run, "iActivatePromoCode") > before && Screens.UniversalPopup.IsOpened));
	}

	static void RedeemPromo()
	{
		using MelvotraRun run = SignedIn(state: s =>
		{
			s.Settings.EnablePromocodes = true;
			s.PromoCodes.Add(new PromoCode { Code = "SPRING30", Name = "Spring", SubscriptionDays = 30, Expires = Future(10) });
		});
		Assert.False(AccessManager.Instance.Subscription.IsSubscriptionActive);
		Redeem(run, "spring30");
		Assert.Equal("Code redeemed", PopupTitle);
		// The panel asks for the subscription status again, which reports the new Premium access.
		Assert.True(run.RunUntil(() => AccessManager.Instance.Subscription.IsSubscriptionActive && PopupTitle == Term("FromWebShopSubscriptionTitle")));
		Assert.True(AccessManager.Instance.Subscription.IsPromo);
		Assert.Equal("Spring", Ann(run).Subscription.Promos.Single().Name);
		Assert.Empty(run.Exceptions);
	}

	static void PromoRules()
	{
		using MelvotraRun run = SignedIn(state: s =>
		{
			s.Settings.EnablePromocodes = true;
			s.PromoCodes.Add(new PromoCode { Code = "OLD", SubscriptionDays = 30, Expires = Future(-1) });
			s.PromoCodes.Add(new PromoCode { Code = "SCORES", ScoreIds = new List<int> { Greensleeves }, Expires = Future(3) });
		});
		Redeem(run, "NOPE");
		Assert.Equal("Invalid code", PopupTitle);
		Redeem(run, "OLD");
		Assert.Equal("Expired code", PopupTitle);
		Assert.Empty(Ann(run).Subscription.Promos);
		Redeem(run, "SCORES");
		Assert.Equal("Code redeemed", PopupTitle);
		Assert.True(run.RunUntil(() => CabinetXml.Contains("80102")));
		Redeem(run, "SCORES");
		Assert.Equal("Already used", PopupTitle);
		Assert.Single(Ann(run).Purchases);
		Assert.False(AccessManager.Instance.Subscription.IsSubscriptionActive);
	}

	static void ReferralLink()
	{
		using MelvotraRun run = SignedIn();
		ProfilePanelBehaviour profile = Screens.Profile;
		if (profile.ReferPanel is not ReferPanelBehaviour)
		{
			GameObject go = new GameObject("ReferPanel", typeof(RectTransform));
			go.SetActive(false);
			Fill(go.AddComponent<ReferPanelBehaviour>(), 2);
			profile.ReferPanel = go.GetComponent<ReferPanelBehaviour>();
		}
		ReferPanelBehaviour refer = (ReferPanelBehaviour)profile.ReferPanel;
		profile.OnReferClick();
		Assert.True(run.RunUntil(() => refer.LinkIF.text != ""));
		Assert.Equal("https://scores.example/r/77", refer.LinkIF.text);
		refer.OnShareClick();
		Assert.Equal("https://scores.example/r/77", GUIUtility.systemCopyBuffer);
		Assert.True(refer.Toast.activeSelf);
		Assert.Empty(run.Exceptions);
	}

	static void PurchaseRules()
	{
		using MelvotraRun run = SignedIn();
		// Without a subscription, a paid score sent as a free take or as a subscription take is refused.
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		page.OnDownloadClick();
		Assert.True(run.RunUntil(() => Sent(run, "iSetTomProductPurchase")));
		// The app keeps the score as a subscription score and refuses its download without a subscription.
		Assert.True(run.RunUntil(() => Screens.UniversalPopup.IsOpened && PopupTitle == Term("SubscriptionExpiredTitle")));
		Assert.False(Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(Minuet).IsProductDownloaded);
		PersistentSingletonPrefabOf.Downloader.LogSubscriptionDownload(Greensleeves);
		Assert.True(run.RunUntil(() => Sent(run, "iLogSubscriptionScoreDownload")));
		Assert.Empty(Ann(run).Purchases);
		Assert.False(IAPManager.IsPurchased(Minuet));
	}

	static class PersistentSingletonPrefabOf
	{
		public static ProductDownloaderBehaviour Downloader => Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
	}
}
