using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using WebService;
using Xunit;
using static MelvotraRun;

// The shop, purchases and deep links on the desktop build, from the start, through what the shop scene holds.
public class ShopTests
{
	[Fact] public void ProductPageOfAScoreShowsItsDetails() => FreshApp.Run(GetType(), nameof(ProductPage));
	[Fact] public void ASubscribersSearchShowsTheWishlistButtonWhenTheServerKeepsAWishlist() => FreshApp.Run(GetType(), nameof(WishlistButton));
	[Fact] public void TheMusicTheoryPanelListsTheServersBundlesAndItsSubscriptionDownloadsOne() => FreshApp.Run(GetType(), nameof(MusicTheoryBundle));
	[Fact] public void MasterpiecePageSwitchesToTheChosenArrangement() => FreshApp.Run(GetType(), nameof(MasterpiecePage));
	[Fact] public void PreviewPlaysAndTheWishlistToggleIsStoredOnTheServer() => FreshApp.Run(GetType(), nameof(PreviewAndWishlist));
	[Fact] public void AFreeScoreAddedOnItsPageIsStoredAndRecordedAsAFreeTake() => FreshApp.Run(GetType(), nameof(AddFreeScore));
	[Fact] public void AScoreBoughtInTheWebShopOpensOnItsPageOnReturn() => FreshApp.Run(GetType(), nameof(WebShopPurchase));
	[Fact] public void ASubscriptionTakenOnTheWebIsPickedUpOnReturn() => FreshApp.Run(GetType(), nameof(WebSubscription));
	[Fact] public void APostIdDeepLinkOpensTheScoresPage() => FreshApp.Run(GetType(), nameof(DeepLinkToScore));
	[Fact] public void DiscoverRowsListTheirScoresAndSeeAllAsksForTheWholeRow() => FreshApp.Run(GetType(), nameof(DiscoverFeed));
	[Fact] public void SeeAllOnAFeaturedRowListsTheScoresOfItsBannersUnderItsTitle() => FreshApp.Run(GetType(), nameof(FeaturedSeeAll));
	[Fact] public void ABundleInAScoresPageOpensAsABundleAndListsItsScores() => FreshApp.Run(GetType(), nameof(BundlePages));
	[Fact] public void RatePromptIsRememberedAndTheNotificationPromptOpensWithoutThrowing() => FreshApp.Run(GetType(), nameof(RateAndNotify));
	[Fact] public void SearchListsTheMatchingScoresOrCollectionsInItsGridAndAResultOpensItsPage() => FreshApp.Run(GetType(), nameof(SearchKeywords));
	[Fact] public void AFiltersPanelRowSearchesByItsChoiceAndATagSearchesByTheTag() => FreshApp.Run(GetType(), nameof(SearchFilters));
	[Fact] public void AOneLetterKeywordSearchesNothingAndNoResultsAreSaid() => FreshApp.Run(GetType(), nameof(SearchRules));
	[Fact] public void BackFromTheStudioTheSavedSearchIsRestoredAndAPageThatFailsEndsItsWait() => FreshApp.Run(GetType(), nameof(RestoreWithAFailingPage));
	[Fact] public void AFreeScoreTakenFromASearchResultIsRecordedAsAFreeTakeAndBundlesFromDiscoverGoIntoTheirOwnFolders() => FreshApp.RunAfter(GetType(), nameof(FreeTakeFromSearch), nameof(SubscribersTakesFromDiscover));
	[Fact] public void APromoCodeFromTheProfileGivesPremiumDays() => FreshApp.Run(GetType(), nameof(RedeemPromo));
	[Fact] public void PromoCodesAreRefusedWhenUnknownOrUsedAgainOrSwitchedOff() => FreshApp.Run(GetType(), nameof(PromoRules));
	[Fact] public void BannersPosterAndBottomBannerFollowTheServerAndTheSubscription() => FreshApp.Run(GetType(), nameof(BannersAndPosters));
	[Fact] public void PickingMusicTheoryInDiscoverSwitchesToTheMusicTheoryTab() => FreshApp.Run(GetType(), nameof(MusicTheory));
	[Fact] public void AnInstrumentPickedInDiscoverIsShownOnItsButtonAndItsSectionsAreAskedFor() => FreshApp.Run(GetType(), nameof(DiscoverInstrument));
	[Fact] public void ADeepLinkToAnotherInstrumentsSearchListsThatInstrumentsFiltersAndSelectsItsOwn() => FreshApp.Run(GetType(), nameof(DeepLinkToAnotherInstrument));
	[Fact] public void OnDesktopAPaidScoreIsNeverTakenThroughTheStoreEvenWhenItWouldPay() => FreshApp.Run(GetType(), nameof(DesktopHasNoStorePurchase));
	[Fact] public void RestorePurchasesOnDesktopSendsNothing() => FreshApp.Run(GetType(), nameof(RestoreOnDesktop));
	[Fact] public void TheReferralLinkIsShownAndCopied() => FreshApp.Run(GetType(), nameof(ReferralLink));
	[Fact] public void AnUnknownOrZeroScoreIdOpensNothingAndThrowsNothing() => FreshApp.Run(GetType(), nameof(UnknownScoreId));
	[Fact] public void ABundlesGoPremiumOffersTheFreeTrialWhichIsTakenOnTheWeb() => FreshApp.Run(GetType(), nameof(FreeTrial));

	const string Email = "ann@example.com", Action = "POST ws.sheetmusic.example/desktop/index.php ";
	const int Free = 76489, Minuet = 80101, Greensleeves = 80102;

	/// <summary>Starts the app with a signed-in account and runs until the shop has settled.</summary>
	static MelvotraRun SignedIn(Action<Account> account = null, Action<State> state = null, string root = null)
	{
		MelvotraRun run = new MelvotraRun(root);
		var a = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		account?.Invoke(a);
		try
		{
			SignIn(run, a, state);
			run.Start();
			Until(run, () => Sent(run, "iGetFullSubscriptionStatus") && Sent(run, "iGetQuickSections") && BasicObjects.Instance?.ScreenManager != null, 90); // generous: the machine is shared
			run.RunFor(3);
			Screens.ClosePanel(Screens.PosterPanel);
			run.RunFor(1);
			return run;
		}
		catch
		{
			run.Dispose(); // the next test starts with this one's settings undone
			throw;
		}
	}

	static ScreenManager Screens => BasicObjects.Instance.ScreenManager;
	static bool Sent(MelvotraRun run, string action) => run.Requests.Contains(Action + action + " -> 200");
	static int Count(MelvotraRun run, string action) => run.Requests.Count(r => r == Action + action + " -> 200");
	static Account Ann(MelvotraRun run) => run.Store.Read(s => s.Accounts.Single(a => a.Email == Email));
	static string PopupTitle => Screens.UniversalPopup.Title.text;
	static string Future(int days) => DateTime.UtcNow.AddDays(days).ToString(Store.DateFormat);
	static string CabinetXml => File.Exists(Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Cabinet.xml")) ? File.ReadAllText(Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Cabinet.xml")) : "";
	/// <summary>The text of Melvotra's VOCABULARY term (the launcher holds a class of the same name).</summary>
	static string Term(string name)
	{
		object term = typeof(ShopBehaviour).Assembly.GetType("VOCABULARY").GetField(name).GetValue(null);
		return (string)term.GetType().GetMethod("Get", Type.EmptyTypes).Invoke(term, null);
	}
	static void Click(GameObject button) => button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
	static ProductPageBottomButtonsBehaviour Bottom => Screens.ScoreMasterpieceProductPage.ProductPagePanel.PPBottomButtons;

	/// <summary>Opens a score's page as the shop does (the masterpiece product page on the desktop build) and waits for its details.</summary>
	static ProductPagePanelBehaviour OpenScore(MelvotraRun run, int id)
	{
		BasicObjects.Instance.Shop.OpenScoreDetailsById(id, ShopStateBehaviour.ScoreType.Regular, new PurchaseSource(UILocation.Discover));
		ProductPagePanelBehaviour page = PageOf(run, id);
		run.RunFor(1);
		return page;
	}

	/// <summary>Waits until the desktop product page shows the score with its details.</summary>
	static ProductPagePanelBehaviour PageOf(MelvotraRun run, int id)
	{
		ProductPagePanelBehaviour page = Screens.ScoreMasterpieceProductPage.ProductPagePanel;
		Until(run, () => page.CurrentShoppingItem?.SongId == id && page.HasDetails);
		return page;
	}

	static void ProductPage()
	{
		using MelvotraRun run = SignedIn();
		ProductPagePanelBehaviour page = OpenScore(run, Minuet);
		Assert.True(Screens.ScoreMasterpieceProductPage.IsOpened);
		Assert.Equal("Minuet in G", page.SongName.text);
		Assert.Equal("Christian Petzold", page.ComposerName.text);
		NoExceptions(run);
	}

	static void MasterpiecePage()
	{
		using MelvotraRun run = SignedIn(state: s => s.Scores.AddRange(new[] { new Score { Id = 80200, PostId = 80200, Title = "Ode to Joy", Composer = "Ludwig van Beethoven", InstrumentId = 42,
			LevelId = 2, Accompaniment = "Piano and orchestra", Style = "Classical", PriceCode = "5", Price = "499", Date = "2024-05-01 09:00:00" }, new Score { Id = 80201, PostId = 80201,
			Title = "Ode to Joy", Composer = "Ludwig van Beethoven", InstrumentId = 43, LevelId = 1, Accompaniment = "Violin and piano", Style = "Classical", Date = "2024-05-02 09:00:00" } }));
		ProductPagePanelBehaviour page = OpenScore(run, Free);
		MasterpieceSelectorGroupBehaviour arrangements = Screens.ScoreMasterpieceProductPage.MasterpiecePanel.ArrangementSelectorGroup;
		var selectors = arrangements.Layout.GetComponentsInChildren<MasterSelectorBehaviour>().ToDictionary(x => x.Text);
		Assert.Equal(new[] { "Piano and orchestra", "Piano solo" }, selectors.Keys.OrderBy(k => k));
		selectors["Piano and orchestra"].AdvancedToggle.NativeToggle.isOn = true;
		Until(run, () => page.CurrentShoppingItem.SongId == 80200 && page.HasDetails);
		Assert.Equal("Ode to Joy", page.SongName.text);
		Assert.Equal(2, page.CurrentShoppingItem.DifficultyLevelId); // the arrangement's level, shown as its level icon
		// The instrument selectors are one choice: Violin alone is picked, a second click keeps it, one click on Piano picks Piano again.
		var instruments = Screens.ScoreMasterpieceProductPage.MasterpiecePanel.SubInstrumentSelectorGroup.Layout.GetComponentsInChildren<MasterSelectorBehaviour>()
			.ToDictionary(x => x.Text, x => x.AdvancedToggle.NativeToggle);
		instruments["Violin"].OnPointerClick(null);
		Until(run, () => page.CurrentShoppingItem.SongId == 80201 && page.HasDetails);
		instruments["Violin"].OnPointerClick(null);
		Assert.Equal((false, true), (instruments["Piano"].isOn, instruments["Violin"].isOn));
		instruments["Piano"].OnPointerClick(null);
		Until(run, () => page.CurrentShoppingItem.SongId == Free && page.HasDetails);
		Assert.Equal((true, false), (instruments["Piano"].isOn, instruments["Violin"].isOn));
		NoExceptions(run);
	}

	static void PreviewAndWishlist()
	{
		using MelvotraRun run = SignedIn(state: s => (s.Scores.Single(x => x.Id == Greensleeves).Audio, s.Scores.Single(x => x.Id == Free).Audio) = ("scores/80102/801020.wav", "scores/76489/764890.wav"));
		OpenScore(run, Minuet); // it has no preview
		ProductPagePanelBehaviour page = OpenScore(run, Greensleeves);
		Until(run, () => page.AudioStreamButton.MyState == AudioButtonState.Play);
		page.WishlistToggle.NativeToggle.isOn = true;
		Until(run, () => Ann(run).Wishlist.Contains(Greensleeves));
		run.RunFor(1);
		page.WishlistToggle.NativeToggle.isOn = false;
		Until(run, () => Ann(run).Wishlist.Count == 0 && Sent(run, "iRemoveFromWishlist"));
		OpenScore(run, Free);
		int Heard() => run.Requests.Count(r => r.EndsWith("/files/scores/76489/764890.wav -> 200"));
		Until(run, () => Heard() == 1);
		// Opened from search results, a page plays its own score's preview; one without a preview plays nothing of the page before it.
		Search(run, "Ode to").CustomGrid.GetComponentInChildren<ShoppingItemBehaviour>().OnImageClick();
		Until(run, () => Heard() == 2 && page.AudioStreamButton.MyState == AudioButtonState.Play);
		Search(run, "Minuet").CustomGrid.GetComponentInChildren<ShoppingItemBehaviour>().OnImageClick();
		PageOf(run, Minuet);
		run.RunFor(2);
		Click(page.AudioStreamButton.gameObject);
		Click(page.AudioStreamButton.gameObject);
		run.RunFor(2);
		Assert.Equal(2, Heard());
		NoExceptions(run);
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
		PickInDiscover(run, 291);
		Assert.True(run.RunUntil(() => panel.shoppingItems.Count == 1 && panel.shoppingItems[0].MusicTheoryBundleBehaviour != null));
		ShoppingItem bundle = panel.shoppingItems[0];
		Assert.Equal((91001, true), (bundle.SongId, bundle.IsBundle));
		Assert.Equal(new[] { 91011, 91012 }, bundle.BundleItemsData.Select(b => b.SongId));
		Assert.True(bundle.MusicTheoryBundleBehaviour.gameObject.activeInHierarchy);

		// Its details popup asks for the bundle's details and lists its scores.
		bundle.MusicTheoryBundleBehaviour.OnOpenClick();
		MusicTheoryDetailsPopupBehaviour details = Screens.MusicTheoryBundlePreviewPopup;
		Until(run, () => details.IsOpened && Sent(run, "iGetQuickSongDetails") && details.GetComponentsInChildren<MusicTheorySongLineBehaviour>().Length == 2);
		run.RunFor(1);
		Assert.Empty(run.Exceptions);
		details.ClosePopup();

		// With the music theory subscription the bundle's scores are added and downloaded, the tutorial videos with them.
		bundle.MusicTheoryBundleBehaviour.OnBuyButtonClick();
		ProductDownloaderBehaviour downloader = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
		Assert.True(run.RunUntil(() => new[] { 91011, 91012 }.All(id => downloader.GetShoppingItem(id)?.IsProductDownloaded == true), 30));
		Assert.Contains(run.Requests, r => r == Action + "iCheckForBundle -> 200");
		Assert.Contains(run.Requests, r => r == "GET content.example/MusicTheoryVideos/TutorialVideos.zip -> 200");
		Assert.True(downloader.GetComponent<MTTutorialVideoDownloaderBehaviour>().CheckIfVideosAreStored(91011));
		Assert.Equal(new[] { 91001, 91011, 91012 }, Ann(run).Purchases.Where(p => p.BySubscription).Select(p => p.SongId).OrderBy(id => id));
		Assert.Empty(run.Exceptions);
	}

	static void AddFreeScore()
	{
		using MelvotraRun run = SignedIn();
		OpenScore(run, Free);
		Click(Bottom.DownloadButton);
		Until(run, () => Ann(run).Purchases.Any(p => p.SongId == Free) && CabinetXml.Contains("76489"));
		Purchase taken = Ann(run).Purchases.Single();
		Assert.Equal("0", taken.Price);
		Assert.False(taken.BySubscription);
		NoExceptions(run);
	}

	/// <summary>Clicks a button of the paid score's page that leaves for the web; the URL opened.</summary>
	static string ToTheWeb(MelvotraRun run, GameObject button)
	{
		OpenScore(run, Minuet);
		Click(button);
		return Assert.Single(Application.OpenedURLs);
	}

	static void WebShopPurchase()
	{
		using MelvotraRun run = SignedIn();
		string url = ToTheWeb(run, Bottom.BuyButton);
		string token = PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken);
		Assert.StartsWith("https://webshop.example/en/desktop/login/?token=" + token + "&platform=", url);
		Assert.EndsWith("&instrumentId=42&postId=80101&score-action=add-to-cart", url);
		// The web shop records the purchase for the account the token names; back in the app, the alert shows and the score opens on its page.
		run.Store.Update(s => s.Accounts.Single(a => a.Email == s.Tokens[token].Email).Purchases
			.Add(new Purchase { SongId = Minuet, Date = Store.Now, Price = "4.99", Currency = "EUR", Store = "web", TransactionId = "web-1" }));
		Screens.ClosePanel(Screens.ScoreMasterpieceProductPage);
		EngineLoop.SendApplicationFocus(true);
		Until(run, () => Screens.UniversalPopup.IsOpened && PopupTitle == Term("FromWebShopScoresTitle"));
		Until(run, () => CabinetXml.Contains("80101") && Screens.ScoreMasterpieceProductPage.IsOpened && Screens.ScoreMasterpieceProductPage.ProductPagePanel.CurrentShoppingItem?.SongId == Minuet);
		NoExceptions(run);
	}

	static void WebSubscription()
	{
		using MelvotraRun run = SignedIn();
		string url = ToTheWeb(run, Bottom.GoPremiumButton);
		Assert.EndsWith("&redirectUrl=premium", url);
		run.Store.Update(s => s.Accounts.Single(a => a.Email == Email).Subscription = new Subscription { Expires = Future(30), Platform = "web", BeenSubscribed = true });
		EngineLoop.SendApplicationFocus(true);
		Until(run, () => Screens.UniversalPopup.IsOpened && PopupTitle == Term("FromWebShopSubscriptionTitle"));
		Assert.True(AccessManager.Instance.Subscription.IsSubscriptionActive);
		Until(run, () => Bottom.DownloadButton.activeSelf && !Bottom.BuyButton.activeSelf);
		NoExceptions(run);
	}

	static void DeepLinkToScore()
	{
		using MelvotraRun run = SignedIn(a => a.Subscription = new Subscription { Expires = Future(30), Platform = "web", BeenSubscribed = true });
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>42|postId>80102");
		Assert.Equal("Greensleeves", PageOf(run, Greensleeves).SongName.text);
		NoExceptions(run);
	}

	static void FreeTrial()
	{
		using MelvotraRun run = SignedIn(state: s => s.Sections.Single(x => x.Id == 2).ScoreIds.Add(90001));
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnDiscoverClick();
		Until(run, () => Count(run, "iGetSection") >= 5);
		run.RunFor(2);
		ShoppingItemBehaviour favourites = Screens.Discover.GetComponentsInChildren<ShoppingItemBehaviour>().Single(i => i.Item.SongId == 90001);
		favourites.OnImageClick();
		// The bundle's popup (opened over the band popup, its opener), then its Go Premium button: an account never subscribed is offered the free trial.
		OpenedBundlePopupBehaviour bundle = UnityEngine.Object.FindObjectOfType<OpenedBundlePopupBehaviour>(true);
		bundle.OpenedSongPopUp.OnBundleLineClick(favourites);
		run.RunFor(1);
		Assert.True(bundle.gameObject.activeInHierarchy);
		// Its wishlist heart, clicked with the popup closed before the answer, adds the bundle when clicked again in the reopened popup.
		Assert.True(bundle.WishlistToggle.gameObject.activeSelf);
		bundle.OnWishlistClick();
		bundle.ClosePopup();
		run.RunFor(1);
		int sent = Count(run, "iAddToWishlist");
		bundle.OpenedSongPopUp.OnBundleLineClick(favourites);
		run.RunFor(1);
		bundle.OnWishlistClick();
		Until(run, () => Count(run, "iAddToWishlist") == sent + 1 && Ann(run).Wishlist.Contains(90001));
		Click(bundle.GoPremiumText.transform.parent.gameObject);
		PanelBase trial = Screens.Search.FreeTrialPopup;
		Assert.True(trial.IsOpened && trial.gameObject.activeInHierarchy);
		run.RunFor(1);
		Click(trial.GetComponent<FreeTrialPopupBehaviour>().BottomGoPremiumButton.gameObject);
		Assert.StartsWith("https://melvotra.example/en/desktop/login/?token=" + PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken) + "&platform=", Assert.Single(Application.OpenedURLs));
		Assert.EndsWith("&redirectUrl=premium/details/free-trial", Application.OpenedURLs[0]);
		Assert.False(trial.gameObject.activeSelf);
		NoExceptions(run);
	}

	static void UnknownScoreId()
	{
		using MelvotraRun run = SignedIn();
		BasicObjects.Instance.Shop.OpenScoreDetailsById(0, ShopStateBehaviour.ScoreType.Regular, new PurchaseSource(UILocation.Discover));
		Assert.False(Screens.ScoreMasterpieceProductPage.IsOpened);
		BasicObjects.Instance.Shop.OpenScoreDetailsById(99999, ShopStateBehaviour.ScoreType.Regular, new PurchaseSource(UILocation.Discover));
		Until(run, () => Sent(run, "iGetSongMaster"));
		run.RunFor(2);
		Assert.Null(Screens.ScoreMasterpieceProductPage.ProductPagePanel.CurrentShoppingItem);
		NoExceptions(run);
	}

	static void DiscoverFeed()
	{
		using MelvotraRun run = SignedIn();
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnDiscoverClick();
		Until(run, () => Count(run, "iGetSection") >= 5);
		run.RunFor(2);
		var rows = Screens.Discover.GetComponentsInChildren<Melvotra.Discover.ShoppingItemSectionBehaviour>();
		Assert.Equal(new[] { Minuet }, rows.Single(r => r.Id == "2").GetComponentsInChildren<ShoppingItemBehaviour>().Select(i => i.Item.SongId));
		// "See all" on the category row asks for the whole category; the section panel lists it in its own grid.
		Melvotra.Discover.CategorySectionBehaviour categories = Screens.Discover.GetComponentInChildren<Melvotra.Discover.CategorySectionBehaviour>();
		categories.OnSeeAllClick();
		Until(run, () => Screens.Discover.SectionPanel.grid.GetComponentsInChildren<ShoppingItemBehaviour>().Any(i => i.Item.SongId == Minuet));
		Assert.True(Sent(run, "iGetFullCategory"));
		NoExceptions(run);
	}

	static void FeaturedSeeAll()
	{
		// An operator adds a second featured row, its banner leading to Beethoven's scores.
		using MelvotraRun run = SignedIn(state: s =>
		{
			s.Banners.Add(new Banner { Id = 8, Kind = "discover", Title = "Beethoven", Filters = { ["composer"] = "Ludwig van Beethoven" } });
			s.Sections.Add(new Section { Id = 7, Title = "Beethoven's best", Type = "banners", BannerIds = { 8 } });
		});
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnDiscoverClick();
		Until(run, () => Screens.Discover.GetComponentsInChildren<Melvotra.Discover.BannerSectionBehaviour>().Length == 2);
		run.RunFor(2);
		SectionPanelBehaviour panel = Screens.Discover.SectionPanel;
		foreach ((string row, string title, int score) in new[] { ("1", "Featured", Minuet), ("7", "Beethoven's best", Free) })
		{
			Screens.Discover.GetComponentsInChildren<Melvotra.Discover.BannerSectionBehaviour>().Single(r => r.Id == row).OnSeeAllClick();
			Until(run, () => panel.TitleText == title && panel.grid.GetComponentsInChildren<ShoppingItemBehaviour>().Length > 0);
			Assert.Equal(new[] { score }, panel.grid.GetComponentsInChildren<ShoppingItemBehaviour>().Select(i => i.Item.SongId));
			Screens.ClosePanel(panel);
			run.RunFor(1);
		}
		NoExceptions(run);
	}

	static void BundlePages()
	{
		// The catalogue's bundle and one an operator adds both hold the minuet; its page lists them, and each opens on the bundle's page with its scores' lines.
		using MelvotraRun run = SignedIn(state: s => s.Scores.Add(new Score { Id = 90002, PostId = 90002, Title = "Baroque and folk", Composer = "Various", InstrumentId = 42,
			PriceCode = "9", Price = "999", BundleIds = { Minuet, Greensleeves }, Date = "2024-05-01 09:00:00" }));
		ProductPageDetailsBigBehaviour details = OpenScore(run, Minuet).ContentExpanded;
		Until(run, () => details.InBundlesBlock.GetComponentsInChildren<ShoppingItemBehaviour>().Length == 2);
		MasterpieceProductPanelBehaviour bundlePage = Screens.BundleMasterpieceProductPage;
		foreach ((int bundle, string[] lines) in new[] { (90001, new[] { "Ode to Joy", "Minuet in G" }), (90002, new[] { "Minuet in G", "Greensleeves" }) })
		{
			details.InBundlesBlock.GetComponentsInChildren<ShoppingItemBehaviour>().Single(i => i.Item.SongId == bundle).OnImageClick();
			Until(run, () => bundlePage.ProductPagePanel.CurrentShoppingItem?.SongId == bundle && bundlePage.ProductPagePanel.HasDetails);
			Assert.True(bundlePage.ProductPagePanel.CurrentShoppingItem.IsBundle);
			Assert.Equal(lines, bundlePage.ProductPagePanel.BundleLinesLayout.GetComponentsInChildren<BundleItemLineRedesignBehaviour>().Select(l => l.SongNameText.text));
			bundlePage.OnCloseClicked();
			run.RunFor(1);
		}
		Assert.Equal(2, Count(run, "iGetQuickSongDetails"));
		NoExceptions(run);
	}

	static void RateAndNotify()
	{
		using MelvotraRun run = SignedIn();
		BasicObjects.Instance.Shop.ShowRateAppPopup(false, new PurchaseSource(UILocation.Discover));
		Assert.Equal(Term("RateTitle"), PopupTitle);
		Screens.UniversalPopup.OnButton1Click();
		run.RunFor(1);
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserRatedApp));
		BasicObjects.Instance.Shop.ShowNotificationPopup(new PurchaseSource(UILocation.Discover));
		Assert.Equal(Term("NotificationTitle"), PopupTitle);
		Screens.UniversalPopup.OnButton1Click();
		run.RunFor(1);
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.IsNotificationPopupShown));
		NoExceptions(run);
	}

	/// <summary>Types the keyword into the search panel's field (the search tab open) and waits for the search it runs.</summary>
	static SearchPanelBehaviour Search(MelvotraRun run, string keyword)
	{
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		run.RunFor(1);
		int before = Count(run, "iGetQuickMasters");
		Screens.Search.SearchInput.Input.text = keyword;
		run.RunFor(2);
		Until(run, () => Count(run, "iGetQuickMasters") > before || keyword.Length == 1);
		run.RunFor(1);
		return Screens.Search;
	}

	static ShoppingItemBehaviour[] Results => Screens.Search.CustomGrid.GetComponentsInChildren<ShoppingItemBehaviour>();

	static void SearchKeywords()
	{
		using MelvotraRun run = SignedIn();
		Search(run, "Ode to");
		Assert.Equal(new[] { Free }, Results.Select(i => i.Item.SongId));
		// The collections toggle, shown, searches the collections (none holds the keyword), and off again the scores.
		VisualToggleBehaviour collections = Screens.Search.CollectionsOnlyToggle;
		Assert.True(collections.gameObject.activeInHierarchy);
		int masters = Count(run, "iGetQuickMasters");
		collections.OnClick();
		Until(run, () => Count(run, "iGetQuickCollections") == 1 && Screens.Search.NoResultsFoundTxt.activeInHierarchy);
		Assert.Empty(Results);
		// A collection that holds the keyword comes back as a row.
		Screens.Search.SearchInput.Input.text = "favourites";
		Until(run, () => Results.Length == 1);
		Assert.Equal((90001, true), (Results[0].Item.SongId, Results[0].Item.IsBundle));
		Screens.Search.SearchInput.Input.text = "Ode to";
		Until(run, () => Count(run, "iGetQuickCollections") == 3 && Screens.Search.NoResultsFoundTxt.activeInHierarchy);
		collections.OnClick();
		Until(run, () => Count(run, "iGetQuickMasters") == masters + 1 && Results.Length == 1);
		Assert.Equal(3, Count(run, "iGetQuickCollections"));
		Results[0].OnImageClick();
		Assert.Equal("Ode to Joy", PageOf(run, Free).SongName.text);
		NoExceptions(run);
	}

	static FilterLineBehaviour Row(string choice) => Screens.Search.FiltersPanel.GetComponentsInChildren<FilterLineBehaviour>().Single(r => r.MyText.text == choice);

	static void SearchFilters()
	{
		using MelvotraRun run = SignedIn();
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		Until(run, () => Screens.Search.FiltersManager.FiltersLoaded);
		Screens.Search.OpenFiltersClickHandler();
		run.RunFor(1);
		// A style replaces the style chosen before it; a second click takes a choice off; levels add up.
		Row("Baroque").OnClick();
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { Minuet }));
		Row("Classical").OnClick();
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { Free }));
		Assert.False(Row("Baroque").CheckImage.activeSelf);
		Row("Classical").OnClick();
		Row("Beginner").OnClick();
		Row("Intermediate").OnClick();
		Until(run, () => Results.Length == 2);
		// A tag on a score's page searches by that tag alone.
		Results.Single(i => i.Item.SongId == Minuet).OnImageClick();
		ProductPagePanelBehaviour page = PageOf(run, Minuet);
		page.ContentExpanded.OnTagClick(page.CurrentShoppingItem.Tags.Single(t => t.Value == "Baroque"));
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { Minuet }));
		NoExceptions(run);
	}

	static void SearchRules()
	{
		using MelvotraRun run = SignedIn();
		Search(run, "Ode to");
		int sent = Count(run, "iGetQuickMasters");
		Search(run, "M");
		Assert.Equal(sent, Count(run, "iGetQuickMasters"));
		Search(run, "Nocturne");
		Assert.Empty(Results);
		Assert.True(Screens.Search.NoResultsFoundTxt.activeInHierarchy);
		NoExceptions(run);
	}

	static void RestoreWithAFailingPage()
	{
		using MelvotraRun run = SignedIn();
		// A longer keyword with no match keeps the shorter one's results (a derivative cache), which a restore asks for again.
		Search(run, "Ode to");
		Search(run, "Ode to Jazz");
		Results.Single().OnImageClick();
		PageOf(run, Free);
		Click(Bottom.DownloadButton);
		Until(run, () => Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsInCabinetAndGetDownloadProgress(Free) == 100, 60);
		// Opened from its page, the score plays in the studio (the search is saved); back in the shop, the server fails the search's pages.
		Click(Bottom.DownloadButton);
		Until(run, () => run.Log.Any(l => l.StartsWith("Scene loaded: Studio")), 40);
		run.RunFor(3);
		run.Store.Update(s => s.FailingActions.Add("iGetQuickMasters"));
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
		Until(run, () => run.Requests.Contains(Action + "iGetQuickMasters -> 500"), 60);
		// Its retries given up (about two minutes), the restore ends and the preloader closes.
		Until(run, () => !Screens.MainPreloader.IsOpened && Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectShopTab == SearchTab.None, 200);
		NoExceptions(run);
	}

	static void FreeTakeFromSearch(string root)
	{
		using MelvotraRun run = SignedIn(state: s => s.Sections.Single(x => x.Id == 3).ScoreIds.Add(90003), root: root);
		run.NextStart = true;
		Search(run, "Ode to");
		Results.Single().OnBuyButtonClick(false);
		Until(run, () => Ann(run).Purchases.Any(p => p.SongId == Free && p.Price == "0") && CabinetXml.Contains("76489"));
		// Bundles taken from their Discover cells, each into a folder named after it: the free one from the free scores row (whose cells hold no
		// bundle contents) is recorded as a free take; a subscriber's paid one from the new scores row as a subscription download (next start).
		BundleFromDiscover(run, 90003, "First Beethoven pieces", 76491, 76492, 76493);
		Assert.True(Ann(run).Purchases.Single(p => p.SongId == 90003).Price == "0" && Count(run, "iSetTomProductPurchase") == 2);
		// Its folder is on the server with its scores, under the id it holds here; renamed at once in its panel, it keeps them, also when opened.
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		Folder Held() => run.Store.Read(s => s.Folders.Single(f => f.Owner == Email && !f.Deleted));
		Assert.Equal((PlayerPrefs.GetString("FoldersId"), "76491|76492|76493"), (Held().Id.ToString(System.Globalization.CultureInfo.InvariantCulture), string.Join("|", Held().ScoreIds)));
		folders.OnOpenRenameFolderClick();
		((RenameFolderPanelBehaviour)folders.RenameFolderPanel).FolderNameIF.text = "Beethoven";
		((RenameFolderPanelBehaviour)folders.RenameFolderPanel).OnConfirmedHandler();
		Until(run, () => Sent(run, "iRenameFolder") && !Screens.MainPreloader.IsOpened);
		Assert.Equal(("Beethoven", "Beethoven", "Beethoven"), (PlayerPrefs.GetString("FoldersName"), folders.ViewFolderMenu.FolderName.text, Held().Name));
		folders.OpenFolder("Beethoven");
		Until(run, () => Count(run, "iGetUpdatedFolder") == 2 && !Screens.MainPreloader.IsOpened);
		run.RunFor(2);
		Assert.All(new[] { 76491, 76492, 76493 }, id => Assert.Equal(new[] { "Beethoven" }, Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(id).Folders.Select(f => f.FolderName)));
		NoExceptions(run);
	}

	/// <summary>The next start, with a subscription: the renamed bundle folder shows once, under its new name; the subscriber's takes from Discover cells.</summary>
	static void SubscribersTakesFromDiscover(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		run.Store.Update(s => { s.Accounts.Single(a => a.Email == Email).Subscription = new Subscription { Expires = Future(30), Platform = "web", BeenSubscribed = true };
			s.Sections.Single(x => x.Id == 2).ScoreIds.Add(90001); });
		StartInShop(run);
		Until(run, () => AccessManager.Instance.Subscription.IsSubscriptionActive && !Screens.Scores.CreatingCabinetItems);
		Assert.Equal(new[] { "Beethoven" }, Screens.Scores.ScrollManager.FoldersCells.Select(c => c.FolderName));
		BundleFromDiscover(run, 90001, "Piano favourites", Minuet);
		Assert.True(Ann(run).Purchases.Single(p => p.SongId == 90001).BySubscription && Count(run, "iLogSubscriptionScoreDownload") == 1);
		// A paid score from its cell (the violin's new scores row) is a subscription download too, not a free take.
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnDiscoverClick();
		PickInDiscover(run, InstrumentDataConverter.ViolinID);
		Until(run, ViolinRows);
		Screens.Discover.GetComponentsInChildren<ShoppingItemBehaviour>().Single(i => i.Item.SongId == Greensleeves).OnBuyButtonClick(false);
		Until(run, () => Count(run, "iLogSubscriptionScoreDownload") == 2 && Ann(run).Purchases.Single(p => p.SongId == Greensleeves).BySubscription);
		Assert.Equal(0, Count(run, "iSetTomProductPurchase"));
		NoExceptions(run);
	}

	/// <summary>
	/// Taps Buy on the bundle's Discover cell: its scores come into a folder named after it, none at the root. A second
	/// tap opens that folder in My Scores and sends nothing to the web service but the opened folder's sync.
	/// </summary>
	static void BundleFromDiscover(MelvotraRun run, int bundle, string name, params int[] scores)
	{
		ProductDownloaderBehaviour downloader = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
		ShoppingItemBehaviour Cell() => Screens.Discover.GetComponentsInChildren<ShoppingItemBehaviour>().Single(i => i.Item.SongId == bundle);
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnDiscoverClick();
		Until(run, () => Count(run, "iGetSection") >= 5 && Screens.Discover.GetComponentsInChildren<ShoppingItemBehaviour>().Any(i => i.Item.SongId == bundle));
		run.RunFor(2);
		Cell().OnBuyButtonClick(false);
		Until(run, () => scores.All(downloader.CheckIfThisItemIsStored) && Ann(run).Purchases.Any(p => p.SongId == bundle) && !Screens.MainPreloader.IsOpened);
		run.RunFor(2);
		Assert.All(scores, id => Assert.Equal(new[] { name }, downloader.GetShoppingItem(id).Folders.Select(f => f.FolderName)));
		int sent = run.Requests.Count();
		Cell().OnBuyButtonClick(false);
		run.RunFor(2);
		Assert.True(Screens.Scores.IsOpened && BasicObjects.Instance.FoldersManager.ViewFolderMenu.IsOpened);
		Assert.Equal(name, BasicObjects.Instance.FoldersManager.ViewFolderMenu.CurrentFolderName);
		Assert.Equal(new[] { Action + "iGetUpdatedFolder -> 200" }, run.Requests.Skip(sent).Where(r => r.StartsWith(Action)));
	}

	/// <summary>Enters the code in the profile's redeem popup and submits it; waits for the server's answer.</summary>
	static void Redeem(MelvotraRun run, string code)
	{
		int before = Count(run, "iActivatePromoCode");
		Screens.ClosePanel(Screens.UniversalPopup);
		Screens.Profile.OnRedeemCodeClick();
		run.RunFor(0.5f);
		RedeemCodePanelBehaviour panel = (RedeemCodePanelBehaviour)Screens.Profile.RedeemCodePanel;
		panel.CodeInput.text = code;
		panel.OnSubmit();
		Until(run, () => Count(run, "iActivatePromoCode") > before && Screens.UniversalPopup.IsOpened);
	}

	static void RedeemPromo()
	{
		using MelvotraRun run = SignedIn(state: s =>
		{
			s.Settings.EnablePromocodes = true;
			s.PromoCodes.Add(new PromoCode { Code = "SPRING30", Name = "Spring", SubscriptionDays = 30, Expires = Future(10) });
		});
		Redeem(run, "spring30");
		Assert.Equal("Code redeemed", PopupTitle);
		Until(run, () => AccessManager.Instance.Subscription.IsSubscriptionActive);
		Assert.Equal("Spring", Ann(run).Subscription.Promos.Single().Name);
		NoExceptions(run);
	}

	static void PromoRules()
	{
		using MelvotraRun run = SignedIn(state: s =>
		{
			s.Settings.EnablePromocodes = true;
			s.PromoCodes.Add(new PromoCode { Code = "SCORES", ScoreIds = new List<int> { Greensleeves }, Expires = Future(3) });
		});
		Redeem(run, "NOPE");
		Assert.Equal("Invalid code", PopupTitle);
		Redeem(run, "SCORES");
		Until(run, () => CabinetXml.Contains("80102"));
		Redeem(run, "SCORES");
		Assert.Equal("Already used", PopupTitle);
		Assert.Single(Ann(run).Purchases);
		// Switched off on the server (the app read it on at start): a code is refused.
		Assert.True(SETTINGS.IsPromoCodeEnabled);
		run.Store.Update(s => { s.Settings.EnablePromocodes = false; s.PromoCodes.Add(new PromoCode { Code = "LATE", SubscriptionDays = 30, Expires = Future(3) }); });
		Redeem(run, "LATE");
		Assert.Equal("Not available", PopupTitle);
		Assert.Empty(Ann(run).Subscription.Promos);
		NoExceptions(run);
	}

	static void BannersAndPosters()
	{
		using MelvotraRun run = SignedIn();
		// The poster was shown once, as often as the server allows: a later check shows it no more.
		Assert.Equal(1, PlayerPrefs.GetInt("PosterCountId1"));
		Screens.Scores.CheckForPoster();
		run.RunFor(3);
		Assert.Equal(1, PlayerPrefs.GetInt("PosterCountId1"));
		// Discover's bottom banner offers Premium to an account without it.
		FreeTrialBannerBehaviour bottom = Screens.Discover.BottomBanner;
		Until(run, () => bottom.IsSet && bottom.gameObject.activeInHierarchy);
		Assert.Equal("Try Premium free for 7 days", bottom.MainText.text);
		// My Scores shows it too, in its own banner.
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnScoresClick();
		FreeTrialBannerBehaviour scores = Screens.Scores.FreeTrialBanner;
		Until(run, () => scores.gameObject.activeInHierarchy && scores.MainText.text == bottom.MainText.text);
		// The search panel shows the shop's banners; a click searches with the banner's filters.
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		Until(run, () => Sent(run, "iGetBanners") && Screens.Search.Banners[0].Filters != null);
		Click(Screens.Search.Banners[0].gameObject);
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { Free }));
		// With Premium, the next refresh drops the bottom banner.
		run.Store.Update(s => s.Accounts.Single(a => a.Email == Email).Subscription = new Subscription { Expires = Future(30), Platform = "web", BeenSubscribed = true });
		IAPManager.Instance.StartCoroutine(IAPManager.Instance.CheckSubscriptionStatusCoroutine(true));
		Until(run, () => AccessManager.Instance.Subscription.IsSubscriptionActive);
		BasicObjects.Instance.BannerManager.UpdateBannerData();
		Until(run, () => !bottom.gameObject.activeSelf && !scores.gameObject.activeSelf);
		// A countdown sale marked for Discover shows on Discover alone.
		run.Store.Update(s => s.Banners.Add(new Banner { Id = 9, Kind = "countdown", Title = "Spring sale", End = Future(2), Screens = { "discover" } }));
		BasicObjects.Instance.BannerManager.UpdateBannerData();
		Until(run, () => Screens.Discover.CountdownBanner.gameObject.activeSelf);
		Assert.False(Screens.Scores.CountdownBanner.gameObject.activeSelf);
		NoExceptions(run);
	}

	static void MusicTheory()
	{
		using MelvotraRun run = SignedIn();
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnDiscoverClick();
		run.RunFor(1);
		PickInDiscover(run, 291);
		// The tabs switch: discover gives way to the music-theory panel, which asks for the music-theory bundles.
		Until(run, () => ScreenManager.IsOpened(Screens.MusicTheory) && Sent(run, "iGetQuickSongs"));
		Assert.Equal(291, BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
		// Its own button's picker lists the instruments; the violin takes the tabs back to discover, with the violin's rows.
		Screens.MusicTheory.OnSelectInstrumentClick();
		run.RunFor(0.5f);
		SelectInstrumentPanelBehaviour pick = Screens.MusicTheory.SelectInstrumentPanel;
		Assert.NotEmpty(pick.GetComponentsInChildren<InstrumentOptionBehaviour>());
		pick.Controller.OnButtonSelected(InstrumentDataConverter.ViolinID);
		pick.OnNextClicked();
		Until(run, () => ScreenManager.IsOpened(Screens.Discover) && ViolinRows());
		NoExceptions(run);
	}

	// Discover's instrument button, then the instrument picked and confirmed.
	static void PickInDiscover(MelvotraRun run, int id)
	{
		Screens.Discover.OnInstrumentClick();
		run.RunFor(0.5f);
		Screens.Discover.SelectInstrumentPanel.Controller.OnButtonSelected(id);
		Screens.Discover.SelectInstrumentPanel.OnNextClicked();
	}

	// Discover lists the violin's rows: its row "2" holds only Greensleeves.
	static bool ViolinRows() => Screens.Discover.GetComponentsInChildren<Melvotra.Discover.ShoppingItemSectionBehaviour>()
		.Any(r => r.Id == "2" && r.GetComponentsInChildren<ShoppingItemBehaviour>().Select(i => i.Item.SongId).SequenceEqual(new[] { Greensleeves }));

	static void DiscoverInstrument()
	{
		using MelvotraRun run = SignedIn();
		NavigationBarBehaviour tabs = UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>();
		// Picked before the Search tab was ever opened: Discover alone is open.
		int sent = Count(run, "iGetQuickSections");
		PickInDiscover(run, InstrumentDataConverter.ViolinID);
		Until(run, () => Count(run, "iGetQuickSections") > sent);
		Assert.Equal(InstrumentDataConverter.GetInstrumentData(InstrumentDataConverter.ViolinID).Name.Get(), Screens.Discover.instrumentButton.ButtonText.text);
		Assert.True(Screens.Discover.IsOpened && !Screens.Search.IsOpened);
		// The Search tab follows: the violin's scores and filter choices, not the piano's.
		tabs.OnSearchClick();
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { Greensleeves }) && Screens.Search.FiltersManager.FiltersLoaded);
		Screens.Search.OpenFiltersClickHandler();
		run.RunFor(1);
		Assert.NotNull(Row("Folk"));
		Assert.DoesNotContain(Screens.Search.FiltersPanel.GetComponentsInChildren<FilterLineBehaviour>(), r => r.MyText.text == "Baroque");
		// A word searched, then the piano picked in Discover: the Search tab lists the piano's scores, with no word in its field.
		Screens.Search.SearchInput.Input.text = "Greensleeves";
		Until(run, () => Screens.Search.FiltersManager.GetKeywordFilter() == "Greensleeves");
		tabs.OnDiscoverClick();
		PickInDiscover(run, 42);
		Assert.True(Screens.Discover.IsOpened && !Screens.Search.IsOpened);
		tabs.OnSearchClick();
		Until(run, () => Results.Length > 1);
		Assert.Equal("", Screens.Search.SearchInput.Input.text);
		// A Discover link to the violin while Discover shows: the violin's rows, still there after the Discover tab.
		tabs.OnDiscoverClick();
		run.RunFor(2);
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>43|discover>1");
		Until(run, ViolinRows);
		tabs.OnDiscoverClick();
		run.RunFor(1);
		Assert.True(ViolinRows());
		NoExceptions(run);
	}

	static Score Lantern(int id, int instrument, string composer, string style, int level) => new Score { Id = id, PostId = id, Title = "Lantern " + id, Composer = composer,
		InstrumentId = instrument, LevelId = level, Style = style, Accompaniment = "Solo", Cover = "covers/80102.png", Date = "2024-04-01 09:00:00" };

	static void DeepLinkToAnotherInstrument()
	{
		using MelvotraRun run = SignedIn(a => a.Subscription = new Subscription { Expires = Future(30), Platform = "web", BeenSubscribed = true },
			s => s.Scores.AddRange(new[] { Lantern(90211, 43, "Traditional", "Romantic", 1), Lantern(90212, 43, "Traditional", "Folk", 2), Lantern(90213, 42, "Aksel Vinter", "Classical", 1), Lantern(90214, 42, "Traditional", "Celtic", 2) }));
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		Until(run, () => Screens.Search.FiltersManager.FiltersLoaded);
		Screens.Search.OpenFiltersClickHandler();
		run.RunFor(1);
		Assert.NotNull(Row("Baroque"));
		// A subscriber's link to the violin's search with a keyword, a style and a level: the piano's rows give way to the violin's (fewer rows),
		// whose style and level are selected once they are in, and searched.
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>43|search-string>Lantern|style>Folk|difficulty-level>2");
		Until(run, () => Count(run, "iGetFilters") == 5 && Screens.Search.FiltersManager.FiltersLoaded);
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { 90212 }));
		Assert.Equal("Lantern", Screens.Search.SearchInput.Input.text);
		Screens.Search.OpenFiltersClickHandler();
		run.RunFor(1);
		Assert.Equal(43, BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
		Assert.True(Row("Folk").CheckImage.activeSelf && Row("Advanced").CheckImage.activeSelf);
		Assert.DoesNotContain(Screens.Search.FiltersPanel.GetComponentsInChildren<FilterLineBehaviour>(), r => r.MyText.text == "Baroque");
		// Back to the piano's search by a composer.
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>42|search_all>1|composer>Aksel Vinter");
		Until(run, () => Count(run, "iGetFilters") == 8 && Screens.Search.FiltersManager.FiltersLoaded);
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { 90213 }));
		Screens.Search.OpenFiltersClickHandler();
		run.RunFor(1);
		Assert.True(Row("Aksel Vinter").CheckImage.activeSelf);
		// A link whose style waits for the violin's filters, then a newer link with a keyword alone: the newer one is searched.
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>43|search-string>Lantern|style>Folk");
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>43|search-string>90211");
		Until(run, () => Count(run, "iGetFilters") >= 13 && Screens.Search.FiltersManager.FiltersLoaded);
		run.RunFor(3);
		Assert.Equal(new[] { 90211 }, Results.Select(i => i.Item.SongId));
		// That link again while nothing answers: its filters fail to load, its keyword is searched once the server is back, its style is dropped.
		string server = Environment.GetEnvironmentVariable("MELVOTRA_SERVER");
		Program.UseServer("http://127.0.0.1:9");
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>43|search-string>Lantern|style>Folk");
		Until(run, () => run.Log.Any(l => l.StartsWith("iGetFilters:")), 300);
		Program.UseServer(server);
		Until(run, () => Screens.Search.FiltersManager.FiltersLoaded, 60);
		run.RunFor(3);
		Assert.Equal(new[] { 90211, 90212 }, Results.Select(i => i.Item.SongId).OrderBy(i => i));
		Screens.Search.OpenFiltersClickHandler();
		run.RunFor(1);
		Assert.False(Row("Folk").CheckImage.activeSelf);
		// Offline, a link to the piano's search and a word typed after it: once the network is back, the link's keys wait for the piano's choices
		// and are searched with the typed word.
		Program.UseServer("http://127.0.0.1:9");
		Until(run, () => Screens.NoInternetBlocker.IsOpened, 120);
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>42|search-string>Ode|style>Celtic|difficulty-level>2");
		run.RunFor(1);
		Assert.Equal("Ode", Screens.Search.SearchInput.Input.text);
		Screens.Search.SearchInput.Input.text = "90214";
		Until(run, () => Screens.Search.FiltersManager.GetKeywordFilter() == "90214");
		Program.UseServer(server);
		Until(run, () => Results.Select(i => i.Item.SongId).SequenceEqual(new[] { 90214 }), 120);
		Screens.Search.OpenFiltersClickHandler();
		run.RunFor(1);
		Assert.True(Row("Celtic").CheckImage.activeSelf && Row("Advanced").CheckImage.activeSelf);
		// With the Search tab open, a link to the violin's Discover: Discover alone shows; the Search tab then lists the violin's scores.
		BasicObjects.Instance.Shop.HandleDeepLinkString("instrumentId>43");
		run.RunFor(1);
		Assert.True(Screens.Discover.IsOpened && !Screens.Search.IsOpened);
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnSearchClick();
		Until(run, () => Results.Length == 3);
		NoExceptions(run);
	}

	static void DesktopHasNoStorePurchase()
	{
		using MelvotraRun run = SignedIn();
		UnityEngine.Purchasing.UnityPurchasing.TestPurchasesSucceed = true;
		ToTheWeb(run, Bottom.BuyButton);
		run.RunFor(3);
		Assert.DoesNotContain(run.Requests, r => r.Contains("iSetTomProductPurchase"));
		Assert.Empty(Ann(run).Purchases);
		Assert.DoesNotContain("80101", CabinetXml);
	}

	static void RestoreOnDesktop()
	{
		using MelvotraRun run = SignedIn();
		Screens.Scores.OnRestorePurchaseClick();
		run.RunFor(3);
		Assert.DoesNotContain(run.Requests, r => r.Contains("iRestoreTomProducts"));
		Assert.Empty(Application.OpenedURLs);
	}

	static void ReferralLink()
	{
		using MelvotraRun run = SignedIn();
		ReferPanelBehaviour refer = Screens.Profile.ReferPanel;
		Screens.Profile.OnReferClick();
		Until(run, () => refer.LinkIF.text != "");
		Assert.Equal("https://scores.example/r/77", refer.LinkIF.text);
		refer.OnShareClick();
		Assert.Equal("https://scores.example/r/77", GUIUtility.systemCopyBuffer);
		NoExceptions(run);
	}
}
