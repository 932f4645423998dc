using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using WebService;
using Xunit;
using static MelvotraRun;

// The shop (jobs C1-C7), purchases (D1-D8) and deep links (A3) on the desktop build, from the start, through what the shop scene holds.
public class ShopTests
{
	[Fact] public void ProductPageOfAScoreShowsItsDetails() => FreshApp.Run(GetType(), nameof(ProductPage));

	const string Email = "ann@example.com", Action = "POST ws.sheetmusic.example/desktop/index.php ";
	const int Free = 76489, Minuet = 80101, Greensleeves = 80102;

	/// <summary>Starts the app with a signed-in account and runs until the shop has settled.</summary>
	static MelvotraRun SignedIn(Action<Account> account = null, Action<State> state = null)
	{
		MelvotraRun run = new MelvotraRun();
		var a = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		account?.Invoke(a);
		SignIn(run, a, state);
		StartInShop(run, () => Sent(run, "iGetFullSubscriptionStatus") && Sent(run, "iGetQuickSections") && BasicObjects.Instance?.ScreenManager != null, settle: 3);
		Screens.ClosePanel(Screens.PosterPanel);
		run.RunFor(1);
		return run;
	}

	static ScreenManager Screens => BasicObjects.Instance.ScreenManager;
	static bool Sent(MelvotraRun run, string action) => run.Requests.Contains(Action + action + " -> 200");
	static int Count(MelvotraRun run, string action) => run.Requests.Count(r => r == Action + action + " -> 200");
	static Account Ann(MelvotraRun run) => run.Store.Read(s => s.Accounts.Single(a => a.Email == Email));

	/// <summary>Opens a score's page as the shop does (the masterpiece product page on the desktop build) and waits for its details.</summary>
	static ProductPagePanelBehaviour OpenScore(MelvotraRun run, int id)
	{
		BasicObjects.Instance.Shop.OpenScoreDetailsById(id, ShopStateBehaviour.ScoreType.Regular, new PurchaseSource(UILocation.Discover));
		ProductPagePanelBehaviour page = Screens.ScoreMasterpieceProductPage.ProductPagePanel;
		Until(run, () => page.CurrentShoppingItem?.SongId == id && page.HasDetails);
		run.RunFor(1);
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
}
