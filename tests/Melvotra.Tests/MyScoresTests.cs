/*
 * Runs the My Scores features of the app end to end. Each xUnit fact hands the name of a private
 * scenario to FreshApp.Run, or to RunAfter when it must follow EarlierStart. A scenario follows a
 * set order: SignedIn (with Buy) seeds the server's account and folders, StartInShop launches the
 * app, and Sync waits for the start's auto-sync. Only after that does it drive the UI behaviours
 * directly. The checks look at the shared state the app leaves behind: Cabinet.xml and the score
 * files under FileUtils.GetRootAddress(), PlayerPrefs keys, run.Store on the server side, and the
 * run.Requests log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvotra.Framework;
using Melvotra.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WebService;
using Xunit;
using static MelvotraRun;

public class MyScoresTests
{
	/// <summary>
	/// Scenarios are passed by nameof together with the test's own type, so renaming a scenario
	/// method keeps its fact pointing at it.
	/// </summary>
	[Fact]
	public void ASignedInStartImportsTheNewPurchasesAndFoldersWithTheirCovers() => FreshApp.Run(GetType(), nameof(AutoSync));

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

	[Fact]
	public void TheAllPurchasesListImportsAPurchaseAndHidesAnother() => FreshApp.Run(GetType(), nameof(AllPurchases));

	// Rules the jobs rest on.
	[Fact]
	public void WithAutoSyncSwitchedOffInTheSettingsAStartImportsNothing() => FreshApp.RunAfter(GetType(), nameof(EarlierStart), nameof(AutoSyncOff), true);

	/// <summary>
	/// Covers the offline queues: a new folder and its scores are held back while offline, and are
	/// sent only when a folder is opened with the network back.
	/// </summary>
	[Fact]
	public void AFolderMadeOfflineIsQueuedAndReachesTheServerWithItsScoresWhenAFolderIsOpenedOnline() => FreshApp.Run(GetType(), nameof(OfflineFolder));

	[Fact]
	public void TheServerRefusesTheFilesOfAScoreTheAccountNoLongerOwns() => FreshApp.Run(GetType(), nameof(RefusedDownload));

	[Fact]
	public void AnActiveSubscriptionDownloadsAScoreNotBoughtAndMarksItBySubscription() => FreshApp.Run(GetType(), nameof(SubscriptionDownload));

	/// <summary>
	/// The false argument leaves auto-sync on in the earlier start, so that start's stored
	/// last-check date is what filters the purchases seen by the second start.
	/// </summary>
	[Fact]
	public void AutoSyncLeavesOutPurchasesFromBeforeTheLastCheckAndHiddenOnes() => FreshApp.RunAfter(GetType(), nameof(EarlierStart), nameof(SyncSinceLastCheck), false);

	/// <summary>A signed-in start with nothing bought yet (its sync is the last check), auto-sync switched off in its settings or not; the next start runs on its folders.</summary>
	private static void EarlierStart(string root, bool autoSyncOff)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		// No purchases and no folder, so this sync finds nothing and only records the check date.
		// The run shares its root with the later start, which reopens it through new
		// MelvotraRun(root).
		SignedIn(run, a => { });
		StartInShop(run);
		// The later scenarios depend on this key being set: SyncSinceLastCheck dates purchases on
		// either side of it.
		Assert.NotEqual("", PlayerPrefs.GetString("NewPurchasesLastCheckDate"));
		// Switching the toggle off is the whole setup for AutoSyncOff, which later finds the
		// toggle still off.
		if (autoSyncOff) OpenSettings(run).AutoSynchToggleLine.AdvancedToggle.NativeToggle.isOn = false;
		NoExceptions(run);
	}

	/// <summary>
	/// Folder ownership in the store is matched against this address in every folder query below.
	/// </summary>
	private const string Email = "ann@example.com";

	private static void AutoSync()
	{
		using MelvotraRun run = new MelvotraRun();
		// The folder holds only 80102, so 80101 has to land in the default folder. That difference
		// is what the folder assertions below check.
		int folderId = SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); }, "Lessons", 80102);
		StartInShop(run);

		string root = FileUtils.GetRootAddress();
		// The cover images sit next to Cabinet.xml at the root. The run waits for both scores and
		// both covers before reading the file.
		Assert.True(run.RunUntil(() => Downloader.CheckIfThisItemIsStored(80101) && Downloader.CheckIfThisItemIsStored(80102)
			&& File.Exists(Path.Combine(root, "80101.png")) && File.Exists(Path.Combine(root, "80102.png"))));

		// Cabinet.xml holds both purchases, bought (not by subscription); the folder's score sits in the folder, the other at the root.
		XElement cabinet = XElement.Load(Path.Combine(root, "Cabinet.xml"));
		// Single also fails if a purchase was written twice, so each lookup doubles as a duplicate
		// check.
		XElement Item(int id) => cabinet.Elements("ShoppingItems").Single(e => (int)e.Element("SongId") == id);
		Assert.Equal("Minuet in G", Item(80101).Element("SongName").Element("English").Value);
		Assert.Equal("Christian Petzold", Item(80101).Element("ComposerName").Element("English").Value);
		Assert.Equal("false", Item(80101).Element("BySubscription").Value);
		Assert.Equal(new[] { "Lessons" }, Item(80102).Elements("Folders").Select(f => f.Element("FolderName").Value));
		// A score outside every server folder is listed under the default folder's name rather
		// than having no folder element.
		Assert.Equal(new[] { BasicObjects.DefaultFolderName }, Item(80101).Elements("Folders").Select(f => f.Element("FolderName").Value));
		Assert.Equal("Lessons", PlayerPrefs.GetString("FoldersName"));
		// The folder id is written with the invariant culture so the comparison does not depend on
		// the machine's number format.
		Assert.Equal(folderId.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetString("FoldersId"));
		Assert.NotEqual("", PlayerPrefs.GetString("NewPurchasesLastCheckDate"));
		// Each request log entry takes the form "METHOD url action -> status", so matching its
		// tail checks both the cover URL and a 200 reply.
		Assert.Contains(run.Requests, r => r.StartsWith("GET ") && r.Contains("covers/80101.png -> 200"));
		Assert.Empty(run.Exceptions);
	}

	private static void DownloadOwnedScore()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => Buy(a, 80101));
		StartInShop(run);
		Sync(run, 80101);

		// The score is known from the sync but its files are not local yet, so the play click has
		// to start a download.
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(80101);
		Until(run, () => Downloader.CanPlaySong(80101));

		string folder = Path.Combine(FileUtils.GetRootAddress(), "80101");
		// The score file is compared byte for byte with the one in the server data folder.
		Assert.Equal(File.ReadAllBytes(Path.Combine(run.ServerData, "scores/80101/801010.xml")), File.ReadAllBytes(Path.Combine(folder, "801010.xml")));
		Assert.Equal("Minuet in G", ProductDownloaderBehaviour.LoadLocalStudioDataById(80101).SongName.English);
		XElement item = XElement.Load(Path.Combine(FileUtils.GetRootAddress(), "Cabinet.xml")).Elements("ShoppingItems").Single(e => (int)e.Element("SongId") == 80101);
		Assert.Equal("true", item.Element("IsProductDownloaded").Value);
		// After a finished download the item must be marked downloaded and no longer downloading.
		// Both flags live in Cabinet.xml.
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

		// Picks the sort button whose Sorting value is SONG. The sorting's integer value is then
		// expected in PlayerPrefs.
		scores.Header.OnSortClickHandler(scores.Header.SortButtons.Single(b => b.Sorting == CABINET_SORTING.SONG));
		// False selects the list view. The assertion below reads CabinetGridView with a default of
		// 1, so 0 proves that a value was actually stored.
		scores.Header.OnViewModeClickHandler(false);
		// Cells are rebuilt asynchronously, so the run waits until creation ends and exactly three
		// cells exist before it reads their order.
		Until(run, () => !scores.CreatingCabinetItems && scores.ScrollManager.SongsCells.Count == 3);
		Assert.Equal(new[] { "Greensleeves", "Minuet in G", "Ode to Joy" }, scores.ScrollManager.SongsCells.Select(c => c.Item.SongName.Get()));
		Assert.All(scores.ScrollManager.SongsCells, c => Assert.True(c.gameObject.activeInHierarchy));
		Assert.Equal((int)CABINET_SORTING.SONG, PlayerPrefs.GetInt("CabinetSorting"));
		Assert.Equal(0, PlayerPrefs.GetInt("CabinetGridView", 1));

		// A lowercase query has to match the title "Minuet in G", so the search does not depend on
		// case.
		scores.SearchText.text = "minuet";
		scores.OnSearchClick();
		Until(run, () => !scores.CreatingCabinetItems && scores.ScrollManager.SongsCells.Count == 1);
		Assert.Equal("Minuet in G", scores.ScrollManager.SongsCells.Single().Item.SongName.Get());
		Assert.False(scores.NoResultsFound.activeSelf);
		Assert.Empty(run.Exceptions);
	}

	private static void Folders()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); Buy(a, 91011); Buy(a, 91012); Buy(a, 76489); });
		StartInShop(run);
		Sync(run, 80101, 80102, 91011, 91012, 76489);
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		// Single throws unless the account has exactly one live folder, so every later read also
		// checks that no extra folder was created.
		Folder Stored() => run.Store.Read(s => s.Folders.Single(f => f.Owner == Email && !f.Deleted));

		// Settings, New folder: its panel takes the name, then the new folder's list adds the five scores.
		OpenSettings(run).OnCreateFolderClick();
		var create = (CreateFolderPanelBehaviour)folders.CreateFolderPanel;
		Assert.True(create.IsOpened);
		create.FolderNameIF.text = "Recital";
		create.OnConfirmedHandler();
		Until(run, () => folders.AddToFolderPanel.IsOpened);
		// The toggles follow the order of the purchases, which is the order Buy added them in
		// SignedIn.
		Toggle[] lines = folders.AddToFolderPanel.Content.GetComponentsInChildren<Toggle>();
		Assert.Equal(new[] { "Christian Petzold - Minuet in G", "Traditional - Greensleeves", "Melvotra - Steady beats", "Melvotra - First notes to read", "Ludwig van Beethoven - Ode to Joy" },
			lines.Select(t => t.GetComponentInChildren<Text>().text));
		foreach (Toggle line in lines)
		{
			line.isOn = true;
		}
		folders.AddToFolderPanel.OnAddClick();
		// The folder is created on the server before its scores arrive, so the run waits for all
		// five ids rather than for the folder alone.
		Until(run, () => run.Store.Read(s => s.Folders.Any(f => f.Owner == Email && f.ScoreIds.Count == 5)));
		Assert.Equal("Recital", Stored().Name);
		Assert.Equal(new[] { 80101, 80102, 91011, 91012, 76489 }, Stored().ScoreIds);
		Assert.Equal("Recital", PlayerPrefs.GetString("FoldersName"));
		Assert.Equal(Stored().Id.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetString("FoldersId"));
		Assert.Equal("Recital", folders.ViewFolderMenu.CurrentFolderName);

		// Rename the open folder in its panel.
		folders.OnOpenRenameFolderClick();
		var rename = (RenameFolderPanelBehaviour)folders.RenameFolderPanel;
		Assert.Equal("Recital", rename.FolderNameIF.text);
		rename.FolderNameIF.text = "Spring";
		rename.OnConfirmedHandler();
		Until(run, () => PlayerPrefs.GetString("FoldersName") == "Spring");
		Assert.Equal("Spring", Stored().Name);
		// Cabinet items record folder membership by name, so a rename must also update the name
		// stored on each score.
		Assert.True(Downloader.GetShoppingItem(80101).CheckIfInFolder("Spring"));

		// The open folder shows its scores in its view. Reorder: the row under a point of the screen (where a row stands, or the screen's middle) is pressed there and the pointer
		// moved a little over a row's height up or down, one place; the folder shows and sends the new order. Then the selected score is removed from the folder.
		ViewFolderPanelBehaviour view = folders.ViewFolderMenu;
		// Screen y grows upward, so sorting by descending y gives the rows from top to bottom.
		int[] Shown() => view.DraggableItems.OrderByDescending(d => d.MyRect.position.y).Select(d => d.MyCabinetItem.Item.SongId).ToArray();
		// Turns a rect's center into a screen point through the view's camera, which is where the
		// raycast and mouse positions below expect it.
		Vector3 Center(RectTransform rect) => RectTransformUtility.WorldToScreenPoint(view.MyCabinetCamera, rect.TransformPoint(rect.rect.center));
		// Presses the row under the screen point and moves the pointer in ten steps of 0.05 s
		// each. The total offset is rows times the row height: with 1.2 and an 80-unit row the
		// pointer ends 96 units up, a little over one place. A negative count drags downward.
		void Drag(Vector3 at, float rows, params int[] order)
		{
			var hits = new List<RaycastResult>();
			EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = at }, hits);
			// The first hit under the view is its topmost graphic. Its DraggableItemBehaviour
			// parent is the row that will be dragged.
			DraggableItemBehaviour dragged = hits.First(h => h.gameObject.transform.IsChildOf(view.transform)).gameObject.GetComponentInParent<DraggableItemBehaviour>(); // the view's topmost graphic
			// Guards against pressing a row that has scrolled outside the viewport.
			Assert.True(dragged != null && Inside(dragged.MyRect, view.Scroll.viewport));
			// Both the simulated input state and the row's own pointer handlers are driven, since
			// the drag reads the mouse position while the button is held.
			Input.mousePosition = at;
			Input.PressMouseButton(0);
			dragged.OnPointerDown();
			for (int i = 1; i <= 10; i++)
			{
				Input.mousePosition = at + new Vector3(0, i * rows / 10 * dragged.MyRect.sizeDelta.y, 0);
				run.RunFor(0.05f);
			}
			Input.ReleaseMouseButton(0);
			dragged.OnPointerUp();
			// Waits for the server and the screen to agree on the new order, so a change sent but
			// not shown fails, and so does one shown but not sent.
			Until(run, () => Stored().ScoreIds.SequenceEqual(order) && Shown().SequenceEqual(order));
		}
		Assert.Equal(new[] { 80101, 80102, 91011, 91012, 76489 }, Shown());
		DraggableItemBehaviour Row(int index) => view.DraggableItems.Single(d => d.MyCabinetItem.IndexInFolder == index);
		// Row 1 (80102) is dragged up one place and swaps with 80101. The next line drags the new
		// row 0 back down, restoring the original order.
		Drag(Center(Row(1).MyRect), 1.2f, 80102, 80101, 91011, 91012, 76489);
		Drag(Center(Row(0).MyRect), -1.2f, 80101, 80102, 91011, 91012, 76489);
		// The row at the middle of the view is 76489 in this layout. Moving it up one place swaps
		// it with 91012.
		Drag(Center(view.GetComponent<RectTransform>()), 1.2f, 80101, 80102, 91011, 76489, 91012);
		folders.SelectCabinetSongsButton.OnClick();
		// Only 80101 is removed. The check that it is still stored shows that removing a score
		// from a folder keeps its files.
		SelectCabinetSongsButtonBehaviour.ChangeSelectionForItem(80101, false);
		folders.OnDeleteBottomPanelClick();
		Until(run, () => Stored().ScoreIds.SequenceEqual(new[] { 80102, 91011, 76489, 91012 }));
		Assert.False(Downloader.GetShoppingItem(80101).CheckIfInFolder("Spring"));
		Assert.True(Downloader.CheckIfThisItemIsStored(80101));
		Assert.Empty(run.Exceptions);
	}

	private static void OfflineFolder()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => Buy(a, 80101));
		StartInShop(run);
		Sync(run, 80101);
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		// Offline, a new folder and the score added to it wait in the queues.
		NetworkManagerBehaviour.Instance.IsInternetAvailable = false;
		OpenSettings(run).OnCreateFolderClick();
		var create = (CreateFolderPanelBehaviour)folders.CreateFolderPanel;
		create.FolderNameIF.text = "Travel";
		create.OnConfirmedHandler();
		Until(run, () => folders.AddToFolderPanel.IsOpened);
		folders.AddToFolderPanel.Content.GetComponentInChildren<Toggle>().isOn = true;
		folders.AddToFolderPanel.OnAddClick();
		run.RunFor(1);
		// The new folder appears in both queues: once for being created and once for having a
		// score added.
		Assert.Equal(("Travel", "Travel"), (PlayerPrefs.GetString("OfflineCreatedFolders"), PlayerPrefs.GetString("OfflineModifiedFolders")));
		Assert.DoesNotContain(run.Requests, r => r.Contains("iCreateFolder"));

		// Online again, opening a folder sends the creation, then the folder's scores.
		NetworkManagerBehaviour.Instance.IsInternetAvailable = true;
		folders.OpenFolder("Travel");
		Until(run, () => run.Store.Read(s => s.Folders.Any(f => f.Owner == Email && f.Name == "Travel" && f.ScoreIds.SequenceEqual(new[] { 80101 }))));
		// Both queues are emptied only after the server has taken the changes, which the previous
		// wait confirms.
		Until(run, () => PlayerPrefs.GetString("OfflineCreatedFolders") == "" && PlayerPrefs.GetString("OfflineModifiedFolders") == "");
		Assert.False(folders.OfflineChangesPending);
		Assert.Empty(run.Exceptions);

		// Offline, a folder made, deleted and made again under the same name is queued twice; the sync creates it once.
		NetworkManagerBehaviour.Instance.IsInternetAvailable = false;
		folders.ViewFolderMenu.OnCloseClick();
		// On the first pass the folder is created and then deleted from Edit scores. On the second
		// it is created again, so the created queue ends up holding the name twice.
		for (int i = 0; i < 2; i++)
		{
			OpenSettings(run).OnCreateFolderClick();
			create.FolderNameIF.text = "Trip";
			create.OnConfirmedHandler();
			Until(run, () => folders.AddToFolderPanel.IsOpened);
			folders.AddToFolderPanel.OnCloseClick();
			run.RunFor(1);
			if (i == 0)
			{
				folders.ViewFolderMenu.OnCloseClick();
				OpenSettings(run).OnEditScoresClick();
				SelectCabinetSongsButtonBehaviour.ChangeSelectionForFolder("Trip");
				folders.OnDeleteBottomPanelClick();
				Until(run, () => !PlayerPrefs.GetString("FoldersName").Contains("Trip"));
			}
		}
		// Queue entries are joined with '|'. Deleting the folder did not remove its first creation
		// from the queue.
		Assert.Equal("Trip|Trip", PlayerPrefs.GetString("OfflineCreatedFolders"));
		NetworkManagerBehaviour.Instance.IsInternetAvailable = true;
		folders.OpenFolder("Trip");
		Until(run, () => PlayerPrefs.GetString("OfflineCreatedFolders") == "" && !folders.OfflineSynchInProgress);
		// Exactly two live names are expected. A duplicate Trip created from the doubled queue
		// entry would make the array longer and fail the test.
		Assert.Equal(new[] { "Trip", "Travel" }, run.Store.Read(s => s.Folders.Where(f => f.Owner == Email && !f.Deleted).Select(f => f.Name).OrderByDescending(n => n).ToArray()));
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
		// The folder's score ids are joined with '|' in folder order, so the string also checks
		// the new order.
		Until(run, () => Downloader.GetFolderSynchIdsString("Lessons") == "80101|80102");
		Assert.Contains("POST ws.sheetmusic.example/desktop/index.php iGetUpdatedFolder -> 200", run.Requests);
		Assert.True(folders.ViewFolderMenu.IsOpened);

		// Switching auto-play start on also switches auto-play on. Switching auto-play off clears
		// both. The keys are the folder name appended to a fixed prefix.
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
		// The lambda assigns the new ids to these locals, so they can be used after the update
		// returns.
		int etudes = 0, recital = 0;
		run.Store.Update(s =>
		{
			s.Folders.Add(new Folder { Id = etudes = s.NextId++, Owner = Email, Name = "Etudes", ScoreIds = { 80102 }, Created = Store.Now, EditDate = Store.Now });
			s.Folders.Add(new Folder { Id = recital = s.NextId++, Owner = Email, Name = "Recital", Created = Store.Now, EditDate = Store.Now });
		});
		StartInShop(run);
		Sync(run, 80101, 80102);
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		// FoldersName lists root folders joined with '|': Lessons, Etudes and Recital.
		Assert.Equal(3, PlayerPrefs.GetString("FoldersName").Split('|').Length);

		CopyInto(run, "Etudes", "Lessons", false);
		// The app names a child folder "parent>child". The ?? -1 keeps the lookup running until
		// the server has the child.
		Until(run, () => folders.GetFolderNameById(run.Store.Read(s => s.Folders.FirstOrDefault(f => f.ParentId == lessons)?.Id ?? -1)) == "Lessons>Etudes");
		Folder copy = run.Store.Read(s => s.Folders.Single(f => f.ParentId == lessons));
		Assert.Equal("Etudes", copy.Name);
		Assert.Equal(new[] { 80102 }, copy.ScoreIds);
		// A copy gets a new server folder, while the original stays where it was, as the next
		// assertions show.
		Assert.NotEqual(etudes, copy.Id);
		Assert.True(Downloader.GetShoppingItem(80102).CheckIfInFolder("Lessons>Etudes"));
		Assert.True(Downloader.GetShoppingItem(80102).CheckIfInFolder("Etudes"));

		// A move keeps the folder's id but sets its ParentId to Lessons, and the folder leaves the
		// root list.
		CopyInto(run, "Recital", "Lessons", true);
		Until(run, () => folders.GetFolderNameById(recital) == "Lessons>Recital");
		Assert.Equal(lessons, run.Store.Read(s => s.Folders.Single(f => f.Id == recital).ParentId));
		Assert.DoesNotContain("Recital", PlayerPrefs.GetString("FoldersName").Split('|'));
		Assert.Empty(run.Exceptions);
	}

	private static void DeleteSubfolder()
	{
		using MelvotraRun run = new MelvotraRun();
		int lessons = SignedIn(run, a => { Buy(a, 80101); Buy(a, 80102); }, "Lessons", 80101);
		// The id is read before NextId is incremented, so the folder and the returned value share
		// the same number.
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
		Until(run, () => run.Store.Read(s => s.Folders.Single(f => f.Id == etudes).Deleted));
		// The app's id-to-name lookup returns an empty string once the subfolder is gone.
		Until(run, () => folders.GetFolderNameById(etudes) == "");
		Assert.False(run.Store.Read(s => s.Folders.Single(f => f.Id == lessons).Deleted));
		Assert.False(Downloader.GetShoppingItem(80102).CheckIfInFolder("Lessons>Etudes"));
		// Deleting the subfolder keeps its score downloaded.
		Assert.True(Downloader.CheckIfThisItemIsStored(80102));
		Assert.Empty(run.Exceptions);
	}

	private static void AllPurchases()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => { });
		StartInShop(run);
		// Bought on the web since the start's sync, 18 lines, more than a screen holds: 2 web folders, 10 own scores, 4 catalogue purchases and the 2 free scores offered for the user's instrument.
		run.Store.Update(s =>
		{
			// The ten scores use the account's instrument id 42, the same one SignedIn gives the
			// account.
			s.Scores.AddRange(Enumerable.Range(1, 10).Select(i => new Score { Id = 95000 + i, PostId = 95000 + i, Title = "Study " + i, Composer = "Ann", InstrumentId = 42 }));
			// Four catalogue scores plus ten own scores make 14 purchases. With 2 folders and 2
			// free scores that gives the 18 lines checked below.
			new[] { 80101, 80102, 91011, 91012 }.Concat(Enumerable.Range(95001, 10)).ToList().ForEach(id => Buy(s.Accounts.Single(), id));
			s.Folders.AddRange(new[] { "Duets", "Etudes" }.Select(name => new Folder { Id = s.NextId++, Owner = Email, Name = name, Created = Store.Now }));
		});
		// Settings, Sync: the list holds them all, not imported yet.
		OpenSettings(run).OnSynchClick();
		AllPurchasesPanelBehaviour all = BasicObjects.Instance.ScreenManager.Scores.AllPurchasesPanel;
		PurchaseLineBehaviour[] Lines() => all.Scroll.content.GetComponentsInChildren<PurchaseLineBehaviour>();
		// Lines are filled in after the panel opens, so the run waits for at least one line and
		// for the preloader to close.
		Until(run, () => all.IsOpened && Lines().Any() && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened);
		run.RunFor(1);
		Assert.Equal(18, all.SynchronisationLinesCount);

		// Scrolled to the end, the last line, Greensleeves, stands in view; it is selected and imported.
		all.Scroll.verticalNormalizedPosition = 0;
		run.RunFor(1);
		PurchaseLineBehaviour last = Lines().Single(l => l.SongId == 80102);
		Assert.True(Inside(last.GetComponent<RectTransform>(), all.Scroll.viewport));
		// The chosen line is the lowest on screen, which is what makes it the last one.
		Assert.All(Lines(), l => Assert.True(last.transform.position.y <= l.transform.position.y));
		last.OnMyButtonClick();
		Assert.True(all.ImportSelectedButton.IsInteractable);
		all.ImportSelected();
		Until(run, () => Downloader.CheckIfThisItemIsStored(80102));
		run.RunFor(1);
		// Only the selected purchase is imported. 80101 stays in the list and is used again below.
		Assert.False(Downloader.CheckIfThisItemIsStored(80101));
		Assert.Equal(new[] { 76489, 76490 }, Search(run, all, "Free Demo").Select(l => l.SongId).Order());

		// Delete mode: another purchase is hidden from the list on the server.
		all.OnChangeModeButtonClick();
		Search(run, all, "Minuet").Single().OnMyButtonClick();
		all.OnDeleteSelectedClick();
		// The popup's second button is the confirmation.
		BasicObjects.Instance.ScreenManager.UniversalPopup.OnButton2Click(); // Delete
		Until(run, () => run.Store.Read(s => s.Accounts.Single().Purchases.Single(p => p.SongId == 80101).Deleted));
		// Only the selected purchase is hidden.
		Assert.False(run.Store.Read(s => s.Accounts.Single().Purchases.Single(p => p.SongId == 80102).Deleted));
		NoExceptions(run);
	}

	private static void AutoSyncOff(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		// Dated now, the purchase falls after the earlier start's last check, so auto-sync would
		// import it if it were on.
		run.Store.Update(s => Buy(s.Accounts.Single(), 80101, Store.Now)); // bought since
		// Waits for the log line that auto-sync reports being off and for the preloader to close.
		MelvotraRun.StartInShop(run, () => run.Log.Contains("A U T O  S Y N C H  OFF") && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened, 3);
		Assert.False(Downloader.CheckIfThisItemIsStored(80101));

		// The settings show it off; switched on again there.
		Toggle autoSynch = OpenSettings(run).AutoSynchToggleLine.AdvancedToggle.NativeToggle;
		// The off state set in EarlierStart survived the restart.
		Assert.False(autoSynch.isOn);
		autoSynch.isOn = true;
		Assert.True(BasicObjects.Instance.AutoSynchManager.IsAutoSynch());
		NoExceptions(run);
	}

	private static void RefusedDownload()
	{
		using MelvotraRun run = new MelvotraRun();
		SignedIn(run, a => Buy(a, 80101));
		StartInShop(run);
		Sync(run, 80101);
		// Clearing the server's purchases makes the account no longer own the score already listed
		// in My Scores.
		run.Store.Update(s => s.Accounts.Single().Purchases.Clear()); // refunded

		BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(80101);
		// The files request still gets a 200 status. The refusal shows in what follows: no score
		// files are fetched and no folder is written.
		Until(run, () => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iGetSongFiles -> 200") && !Downloader.GetShoppingItem(80101).IsDownloadingNow);
		run.RunFor(1);
		Assert.False(Directory.Exists(Path.Combine(FileUtils.GetRootAddress(), "80101")));
		Assert.False(Downloader.GetShoppingItem(80101).IsProductDownloaded);
		Assert.False(Downloader.CanPlaySong(80101));
		Assert.DoesNotContain(run.Requests, r => r.Contains("scores/80101/"));
	}

	private static void SubscriptionDownload()
	{
		using MelvotraRun run = new MelvotraRun();
		// The expiry is twenty days ahead in the store's date format, so the subscription counts
		// as active.
		SignedIn(run, a => a.Subscription = new Subscription { Expires = DateTime.UtcNow.AddDays(20).ToString(Store.DateFormat), Platform = "web", BeenSubscribed = true });
		StartInShop(run);
		Until(run, () => AccessManager.Instance.Subscription.IsSubscriptionActive);

		// The second argument is true, and the callback starts the full download with the id it
		// receives.
		Downloader.SaveSongToCabinet(80102, true, (ok, bundle, id) => Downloader.DownloadFullSongAsync(id));
		Until(run, () => Downloader.CanPlaySong(80102));
		// The item records that it came through the subscription and not from a purchase.
		Assert.True(Downloader.GetShoppingItem(80102).BySubscription);
		Assert.True(File.Exists(Path.Combine(FileUtils.GetRootAddress(), "80102", "801020.xml")));
		Assert.Empty(run.Exceptions);
	}

	private static void SyncSinceLastCheck(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		run.Store.Update(s =>
		{
			Account a = s.Accounts.Single();
			// Three days back falls before the earlier start's last check, so auto-sync must skip
			// this purchase.
			Buy(a, 80101, DateTime.UtcNow.AddDays(-3).ToString(Store.DateFormat));
			Buy(a, 80102, Store.Now);
			// The purchase just added, 80102, is hidden, so it is skipped even though it is new.
			a.Purchases.Last().Deleted = true;
			Buy(a, 76489, Store.Now);
		});
		StartInShop(run);

		Sync(run, 76489);
		Assert.False(Downloader.CheckIfThisItemIsStored(80101));
		Assert.False(Downloader.CheckIfThisItemIsStored(80102));
		// Cabinet.xml must hold exactly one item: the single new, visible purchase.
		Assert.Single(XElement.Load(Path.Combine(FileUtils.GetRootAddress(), "Cabinet.xml")).Elements("ShoppingItems"));
	}

	/// <summary>The all-purchases list searched for the text: the lines it shows.</summary>
	private static PurchaseLineBehaviour[] Search(MelvotraRun run, AllPurchasesPanelBehaviour all, string text)
	{
		all.SearchIF.text = text;
		all.OnSearchEndEdit();
		PurchaseLineBehaviour[] Lines() => all.Scroll.content.GetComponentsInChildren<PurchaseLineBehaviour>();
		// Waits until every shown line's composer and name contain the text as typed, which is a
		// case-sensitive match. An empty result never satisfies the wait.
		Until(run, () => Lines().Length > 0 && Lines().All(l => (l.ComposerName + " " + l.SongName).Contains(text)) && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened);
		return Lines();
	}

	/// <summary>Whether the rect stands wholly inside the other, on the screen.</summary>
	private static bool Inside(RectTransform rect, RectTransform view)
	{
		Vector3[] r = new Vector3[4], v = new Vector3[4];
		rect.GetWorldCorners(r);
		view.GetWorldCorners(v);
		// GetWorldCorners puts the bottom-left corner at index 0 and the top-right at index 2. The
		// 0.01 slack absorbs float rounding on shared edges.
		return r[0].x >= v[0].x - 0.01f && r[0].y >= v[0].y - 0.01f && r[2].x <= v[2].x + 0.01f && r[2].y <= v[2].y + 0.01f;
	}

	/// <summary>My Scores' settings, opened from the header.</summary>
	private static MyScoresSettingsBehaviour OpenSettings(MelvotraRun run)
	{
		MyCabinetMenuBehaviour scores = BasicObjects.Instance.ScreenManager.Scores;
		scores.OnOpenMyScoresSettings();
		// Opening the settings panel has to happen synchronously, because callers use it at once.
		Assert.True(scores.MyScoresSettingsPanel.IsOpened);
		NoExceptions(run);
		return scores.MyScoresSettingsPanel;
	}

	/// <summary>Settings, Edit scores: the folder is selected, then copied or moved into the target chosen in the copy panel.</summary>
	private static void CopyInto(MelvotraRun run, string folder, string target, bool move)
	{
		OpenSettings(run).OnEditScoresClick();
		SelectCabinetSongsButtonBehaviour.ChangeSelectionForFolder(folder);
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		folders.OnCopyBottomPanelClick(move);
		var panel = (CopyToFolderPanelBehaviour)folders.CopyToFolderPanel;
		Assert.True(panel.IsOpened);
		// Picks the target by the folder name shown on its line. Single fails if the name is
		// missing or appears twice.
		panel.OnFolderClick(panel.Scroll.content.GetComponentsInChildren<ChooseFolderLineBehaviour>().Single(l => l.FolderName == target));
		panel.OnSelectedClickHandler();
		Until(run, () => !panel.IsOpened);
		// After a copy or move the app shows the target folder, so it is closed to return to the
		// list.
		folders.ViewFolderMenu.OnCloseClick(); // the copy shows its target: back to My Scores
	}

	/// <summary>
	/// The app's single downloader instance, which keeps the local cabinet that the checks read.
	/// </summary>
	private static ProductDownloaderBehaviour Downloader => PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;

	/// <summary>A signed-in account (as StartTests makes it) with its purchases and, when named, one root folder holding the given scores; returns the folder's id.</summary>
	private static int SignedIn(MelvotraRun run, Action<Account> purchases, string folder = null, params int[] folderScores)
	{
		// Stays 0 when no folder is named.
		int folderId = 0;
		// Instrument 42 is the one the AllPurchases web scores use.
		Account a = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		// Purchases are added before SignIn, so they are on the account when it is seeded.
		purchases(a);
		SignIn(run, a, s =>
		{
			if (folder == null) return;
			// The folder takes the store's next id, keeping it apart from folders added later
			// through NextId.
			folderId = s.NextId++;
			s.Folders.Add(new Folder { Id = folderId, Owner = Email, Name = folder, ScoreIds = folderScores.ToList(), Created = Store.Now, EditDate = Store.Now });
		});
		return folderId;
	}

	private static void Buy(Account a, int songId, string date = null) =>
		a.Purchases.Add(new Purchase { SongId = songId, Date = date ?? DateTime.UtcNow.AddHours(-1).ToString(Store.DateFormat), Price = "499", Currency = "USD", Store = "web" });

	/// <summary>Starts the app and runs it until the shop is up and has the subscription status.</summary>
	private static void StartInShop(MelvotraRun run) =>
		MelvotraRun.StartInShop(run, () => run.ShopIsUp && run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iGetFullSubscriptionStatus -> 200"));

	/// <summary>Waits until the start's auto-sync has brought the account's new purchases into My Scores.</summary>
	private static void Sync(MelvotraRun run, params int[] songIds)
	{
		Until(run, () => songIds.All(Downloader.CheckIfThisItemIsStored));
		// One more second lets the rest of the sync, such as covers and PlayerPrefs, finish after
		// the scores are stored.
		run.RunFor(1);
	}
}
