using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvotra.Framework;
using Melvotra.Utils;
using UnityEngine;
using WebService;
using Xunit;
using static MelvotraRun;

public class MyScoresTests
{
	[Fact]
	public void AutoSyncImportsTheNewPurchasesAndFoldersWithTheirCovers() => FreshApp.Run(GetType(), nameof(AutoSync));

	[Fact]
	public void ClickingAScoreNotDownloadedStoresItsFilesFromTheServer() => FreshApp.Run(GetType(), nameof(DownloadOwnedScore));

	[Fact]
	public void MyScoresSortsBySongNameShowsAListAndFindsByTitle() => FreshApp.Run(GetType(), nameof(BrowseSortSearch));

	[Fact]
	public void FoldersAreCreatedWithTheSelectedScoresRenamedReorderedAndEmptiedOnTheServer() => FreshApp.Run(GetType(), nameof(Folders));

	[Fact]
	public void OpeningAFolderTakesTheServersChangesAndItsAutoplaySwitchesAreKept() => FreshApp.Run(GetType(), nameof(OpenFolder));

	[Fact]
	public void AFolderCopiedIntoAnotherGetsItsOwnServerFolderAndAMovedOneGoesUnderIt() => FreshApp.Run(GetType(), nameof(CopyAndMoveFolders));

	[Fact]
	public void DeletingASubfolderInAFolderDeletesItOnTheServerAndKeepsItsScores() => FreshApp.Run(GetType(), nameof(DeleteSubfolder));

	// Rules the jobs rest on.
	[Fact]
	public void TheServerRefusesTheFilesOfAScoreTheAccountNoLongerOwns() => FreshApp.Run(GetType(), nameof(RefusedDownload));

	[Fact]
	public void AnActiveSubscriptionDownloadsAScoreNotBoughtAndMarksItBySubscription() => FreshApp.Run(GetType(), nameof(SubscriptionDownload));

	[Fact]
	public void AutoSyncLeavesOutPurchasesFromBeforeTheLastCheckAndHiddenOnes() => FreshApp.Run(GetType(), nameof(SyncSinceLastCheck));

	private const string Email = "ann@example.com";

	private static void AutoSync()
	{
		using MelvotraRun run = new MelvotraRun();
		int folderId = SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); }, "Lessons", 80102);
		StartInShop(run);

		BasicObjects.Instance.AutoSynchManager.AutoSynch();
		string root = FileUtils.GetRootAddress();
		Assert.True(run.RunUntil(() => Downloader.CheckIfThisItemIsStored(80101) && Downloader.CheckIfThisItemIsStored(80102)
			&& File.Exists(Path.Combine(root, "80101.png")) && File.Exists(Path.Combine(root, "80102.png"))));

		// Cabinet.xml holds both purchases, bought (not by subscription); the folder's score sits in the folder, the other at the root.
		XElement cabinet = XElement.Load(Path.Combine(root, "Cabinet.xml"));
		XElement Item(int id) => cabinet.Elements("ShoppingItems").Single(e => (int)e.Element("SongId") == id);
		Assert.Equal("Minuet in G", Item(80101).Element("SongName").Element("English").Value);
		Assert.Equal("Christian Petzold", Item(80101).Element("ComposerName").Element("English").Value);
		Assert.Equal("false", Item(80101).Element("BySubscription").Value);
		Assert.Equal(new[] { "Lessons" }, Item(80102).Elements("Folders").Select(f => f.Element("FolderName").Value));
		Assert.Equal(new[] { BasicObjects.DefaultFolderName }, Item(80101).Elements("Folders").Select(f => f.Element("FolderName").Value));
		Assert.Equal("Lessons", PlayerPrefs.GetString("FoldersName"));
		Assert.Equal(folderId.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetString("FoldersId"));
		Assert.NotEqual("", PlayerPrefs.GetString("NewPurchasesLastCheckDate"));
		Assert.Contains(run.Requests, r => r.StartsWith("GET ") && r.Contains("covers/80101.png -> 200"));
		Assert.Empty(run.Exceptions);
	}

	private static void DownloadOwnedScore()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => Buy(a, 80101));
		StartInShop(run);
		Sync(run, 80101);

		BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(80101);
		Assert.True(run.RunUntil(() => Downloader.CanPlaySong(80101)));

		string folder = Path.Combine(FileUtils.GetRootAddress(), "80101");
		Assert.Equal(File.ReadAllBytes(Path.Combine(run.ServerData, "scores/80101/801010.xml")), File.ReadAllBytes(Path.Combine(folder, "801010.xml")));
		Assert.Equal("Minuet in G", ProductDownloaderBehaviour.LoadLocalStudioDataById(80101).SongName.English);
		XElement item = XElement.Load(Path.Combine(FileUtils.GetRootAddress(), "Cabinet.xml")).Elements("ShoppingItems").Single(e => (int)e.Element("SongId") == 80101);
		Assert.Equal("true", item.Element("IsProductDownloaded").Value);
		Assert.Equal("false", item.Element("IsDownloadingNow").Value);
		Assert.Empty(run.Exceptions);
	}

	private static void BrowseSortSearch()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); Buy(a, 76489); });
		StartInShop(run);
		Sync(run, 80101, 80102, 76489);
		MyCabinetMenuBehaviour scores = BasicObjects.Instance.ScreenManager.Scores;
		BasicObjects.Instance.ScreenManager.OpenPanel(scores);
		run.RunFor(1);

		scores.SetSortingType(CABINET_SORTING.SONG);
		scores.OnViewModeChanged(false);
		Assert.True(run.RunUntil(() => !scores.CreatingCabinetItems && scores.ScrollManager.SongsCells.Count == 3));
		Assert.Equal(new[] { "Greensleeves", "Minuet in G", "Ode to Joy" }, scores.ScrollManager.SongsCells.Select(c => c.Item.SongName.Get()));
		Assert.Equal((int)CABINET_SORTING.SONG, PlayerPrefs.GetInt("CabinetSorting"));
		Assert.Equal(0, PlayerPrefs.GetInt("CabinetGridView", 1));

		scores.SearchText.text = "minuet";
		scores.OnSearchClick();
		Assert.True(run.RunUntil(() => !scores.CreatingCabinetItems && scores.ScrollManager.SongsCells.Count == 1));
		Assert.Equal("Minuet in G", scores.ScrollManager.SongsCells.Single().Item.SongName.Get());
		Assert.False(scores.NoResultsFound.activeSelf);
		Assert.Empty(run.Exceptions);
	}

	private static void Folders()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); });
		StartInShop(run);
		Sync(run, 80101, 80102);
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		Folder Stored() => run.Store.Read(s => s.Folders.Single(f => f.Owner == Email && !f.Deleted));

		// Create with the two selected scores.
		folders.SelectCabinetSongsButton.OnClick();
		SelectCabinetSongsButtonBehaviour.ChangeSelectionForItem(80101, false);
		SelectCabinetSongsButtonBehaviour.ChangeSelectionForItem(80102, false);
		folders.OnCreateFolderClick("Recital");
		Assert.True(run.RunUntil(() => run.Store.Read(s => s.Folders.Any(f => f.Owner == Email && f.ScoreIds.Count == 2))));
		Assert.Equal("Recital", Stored().Name);
		Assert.Equal(new[] { 80101, 80102 }, Stored().ScoreIds);
		Assert.Equal("Recital", PlayerPrefs.GetString("FoldersName"));
		Assert.Equal(Stored().Id.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetString("FoldersId"));
		Assert.Equal("Recital", folders.ViewFolderMenu.CurrentFolderName);

		// Rename the open folder.
		folders.OnRenameConfirmedHandler("Spring");
		Assert.True(run.RunUntil(() => PlayerPrefs.GetString("FoldersName") == "Spring"));
		Assert.Equal("Spring", Stored().Name);
		Assert.True(Downloader.GetShoppingItem(80101).CheckIfInFolder("Spring"));

		// Reorder by dragging, then remove the selected score from the folder.
		Downloader.UpdatePositionsInFolderAfterDrag("Spring", new List<int> { 80102, 80101 }, new List<int> { 0, 1 });
		Assert.True(run.RunUntil(() => Stored().ScoreIds.SequenceEqual(new[] { 80102, 80101 })));
		folders.SelectCabinetSongsButton.OnClick();
		SelectCabinetSongsButtonBehaviour.ChangeSelectionForItem(80101, false);
		folders.OnDeleteBottomPanelClick();
		Assert.True(run.RunUntil(() => Stored().ScoreIds.SequenceEqual(new[] { 80102 })));
		Assert.False(Downloader.GetShoppingItem(80101).CheckIfInFolder("Spring"));
		Assert.True(Downloader.CheckIfThisItemIsStored(80101));
		Assert.Empty(run.Exceptions);
	}

	private static void OpenFolder()
	{
		using MelvotraRun run = new MelvotraRun();
		int folderId = SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); }, "Lessons", 80102);
		StartInShop(run);
		Sync(run, 80101, 80102);
		// Another device put Minuet first in the folder.
		run.Store.Update(s => { Folder f = s.Folders.Single(x => x.Id == folderId); f.ScoreIds = new List<int> { 80101, 80102 }; f.EditDate = Store.Now; });

		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		folders.OpenFolder("Lessons");
		Assert.True(run.RunUntil(() => Downloader.GetFolderSynchIdsString("Lessons") == "80101|80102"));
		Assert.Contains("POST ws.sheetmusic.example/desktop/index.php iGetUpdatedFolder -> 200", run.Requests);
		Assert.True(folders.ViewFolderMenu.IsOpened);

		folders.ViewFolderMenu.OnAutoPlayStartClick();
		Assert.Equal(1, PlayerPrefs.GetInt("AutoPlayStartForFolderLessons"));
		Assert.Equal(1, PlayerPrefs.GetInt("AutoPlayForFolderLessons"));
		folders.ViewFolderMenu.OnAutoPlayClick();
		Assert.Equal(0, PlayerPrefs.GetInt("AutoPlayForFolderLessons"));
		Assert.Equal(0, PlayerPrefs.GetInt("AutoPlayStartForFolderLessons"));
		Assert.Empty(run.Exceptions);
	}

	private static void CopyAndMoveFolders()
	{
		using MelvotraRun run = new MelvotraRun();
		int lessons = SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); }, "Lessons", 80101);
		int etudes = 0, recital = 0;
		run.Store.Update(s =>
		{
			s.Folders.Add(new Folder { Id = etudes = s.NextId++, Owner = Email, Name = "Etudes", ScoreIds = { 80102 }, Created = Store.Now, EditDate = Store.Now });
			s.Folders.Add(new Folder { Id = recital = s.NextId++, Owner = Email, Name = "Recital", Created = Store.Now, EditDate = Store.Now });
		});
		StartInShop(run);
		Sync(run, 80101, 80102);
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		Assert.Equal(3, PlayerPrefs.GetString("FoldersName").Split('|').Length);

		folders.CopyFolder("Etudes", "Lessons", false);
		Assert.True(run.RunUntil(() => folders.GetFolderNameById(run.Store.Read(s => s.Folders.FirstOrDefault(f => f.ParentId == lessons)?.Id ?? -1)) == "Lessons>Etudes"));
		Folder copy = run.Store.Read(s => s.Folders.Single(f => f.ParentId == lessons));
		Assert.Equal("Etudes", copy.Name);
		Assert.Equal(new[] { 80102 }, copy.ScoreIds);
		Assert.NotEqual(etudes, copy.Id);
		Assert.True(Downloader.GetShoppingItem(80102).CheckIfInFolder("Lessons>Etudes"));
		Assert.True(Downloader.GetShoppingItem(80102).CheckIfInFolder("Etudes"));

		folders.CopyFolder("Recital", "Lessons", true);
		Assert.True(run.RunUntil(() => folders.GetFolderNameById(recital) == "Lessons>Recital"));
		Assert.Equal(lessons, run.Store.Read(s => s.Folders.Single(f => f.Id == recital).ParentId));
		Assert.DoesNotContain("Recital", PlayerPrefs.GetString("FoldersName").Split('|'));
		Assert.Empty(run.Exceptions);
	}

	private static void DeleteSubfolder()
	{
		using MelvotraRun run = new MelvotraRun();
		int lessons = SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); }, "Lessons", 80101);
		int etudes = run.Store.Update(s =>
		{
			s.Folders.Add(new Folder { Id = s.NextId, Owner = Email, ParentId = lessons, Name = "Etudes", ScoreIds = { 80102 }, Created = Store.Now, EditDate = Store.Now });
			return s.NextId++;
		});
		StartInShop(run);
		Sync(run, 80101, 80102);
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		Assert.Equal("Lessons>Etudes", folders.GetFolderNameById(etudes));

		folders.OpenFolder("Lessons");
		run.RunFor(1);
		folders.SelectCabinetSongsButton.OnClick();
		SelectCabinetSongsButtonBehaviour.ChangeSelectionForFolder("Lessons>Etudes");
		folders.OnDeleteBottomPanelClick();
		Assert.True(run.RunUntil(() => run.Store.Read(s => s.Folders.Single(f => f.Id == etudes).Deleted)));
		Assert.True(run.RunUntil(() => folders.GetFolderNameById(etudes) == ""));
		Assert.False(run.Store.Read(s => s.Folders.Single(f => f.Id == lessons).Deleted));
		Assert.False(Downloader.GetShoppingItem(80102).CheckIfInFolder("Lessons>Etudes"));
		Assert.True(Downloader.CheckIfThisItemIsStored(80102));
		Assert.Empty(run.Exceptions);
	}

	private static void RefusedDownload()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => Buy(a, 80101));
		StartInShop(run);
		Sync(run, 80101);
		run.Store.Update(s => s.Accounts.Single().Purchases.Clear()); // refunded

		BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(80101);
		Assert.True(run.RunUntil(() => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iGetSongFiles -> 200") && !Downloader.GetShoppingItem(80101).IsDownloadingNow));
		run.RunFor(1);
		Assert.False(Directory.Exists(Path.Combine(FileUtils.GetRootAddress(), "80101")));
		Assert.False(Downloader.GetShoppingItem(80101).IsProductDownloaded);
		Assert.False(Downloader.CanPlaySong(80101));
		Assert.DoesNotContain(run.Requests, r => r.Contains("scores/80101/"));
	}

	private static void SubscriptionDownload()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => a.Subscription = new Subscription { Expires = DateTime.UtcNow.AddDays(20).ToString(Store.DateFormat), Platform = "web", BeenSubscribed = true });
		StartInShop(run);
		Assert.True(run.RunUntil(() => AccessManager.Instance.Subscription.IsSubscriptionActive));

		Downloader.SaveSongToCabinet(80102, true, (ok, bundle, id) => Downloader.DownloadFullSongAsync(id));
		Assert.True(run.RunUntil(() => Downloader.CanPlaySong(80102)));
		Assert.True(Downloader.GetShoppingItem(80102).BySubscription);
		Assert.True(File.Exists(Path.Combine(FileUtils.GetRootAddress(), "80102", "801020.xml")));
		Assert.Empty(run.Exceptions);
	}

	private static void SyncSinceLastCheck()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a =>
		{
			a.Purchases.Add(new Purchase { SongId = 80101, Date = DateTime.UtcNow.AddDays(-3).ToString(Store.DateFormat) });
			Buy(a, 80102);
			a.Purchases.Last().Deleted = true;
			Buy(a, 76489);
		});
		PlayerPrefs.SetString("NewPurchasesLastCheckDate", DateTime.UtcNow.AddDays(-1).ToString(SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture));
		StartInShop(run);

		Sync(run, 76489);
		Assert.False(Downloader.CheckIfThisItemIsStored(80101));
		Assert.False(Downloader.CheckIfThisItemIsStored(80102));
		Assert.Single(XElement.Load(Path.Combine(FileUtils.GetRootAddress(), "Cabinet.xml")).Elements("ShoppingItems"));
	}

	private static ProductDownloaderBehaviour Downloader => PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;

	/// <summary>A signed-in account (as StartTests makes it) with its purchases and, when named, one root folder holding the given scores; returns the folder's id.</summary>
	private static int SignedIn(MelvotraRun run, Action<Account> purchases, string folder = null, params int[] folderScores)
	{
		int folderId = 0;
		Account a = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		purchases(a);
		SignIn(run, a, s =>
		{
			if (folder == null) return;
			folderId = s.NextId++;
			s.Folders.Add(new Folder { Id = folderId, Owner = Email, Name = folder, ScoreIds = folderScores.ToList(), Created = Store.Now, EditDate = Store.Now });
		});
		return folderId;
	}

	private static void Buy(Account a, int songId) =>
		a.Purchases.Add(new Purchase { SongId = songId, Date = DateTime.UtcNow.AddHours(-1).ToString(Store.DateFormat), Price = "499", Currency = "USD", Store = "web" });

	/// <summary>Starts the app and runs it until the shop is up and has the subscription status.</summary>
	private static void StartInShop(MelvotraRun run) =>
		MelvotraRun.StartInShop(run, () => run.ShopIsUp && run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iGetFullSubscriptionStatus -> 200"));

	/// <summary>Brings the account's new purchases into My Scores as the auto-sync does.</summary>
	private static void Sync(MelvotraRun run, params int[] songIds)
	{
		BasicObjects.Instance.AutoSynchManager.AutoSynch();
		Assert.True(run.RunUntil(() => songIds.All(Downloader.CheckIfThisItemIsStored)));
		run.RunFor(1);
	}
}
