using System;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using WebService;
using Xunit;
using static MelvotraRun;
using static StoredScores;

public class StudioTests
{
	[Fact]
	public void OpeningAStoredScoreFromMyScoresReachesTheStudioAndPlaysIt() => FreshApp.Run(GetType(), nameof(OpenAndPlay));

	[Fact]
	public void AScoreDownloadedFromTheServerOpensInTheStudioAndPlays() => FreshApp.Run(GetType(), nameof(DownloadedScore));

	[Fact]
	public void AScoreWithLevelsOpensTheChosenLevel() => FreshApp.Run(GetType(), nameof(ChooseLevel));

	[Fact]
	public void TempoAndAccompanimentChangesApplyAndAreKeptForTheScore() => FreshApp.Run(GetType(), nameof(PlaybackAdjustments));

	[Fact]
	public void SwitchingToScrollModeReloadsTheStudioInThatModeAndIsRemembered() => FreshApp.Run(GetType(), nameof(SwitchPageMode));

	[Fact]
	public void TheRatingPopupOpensOnTheFifthSessionAndSubmitsTheRating() => FreshApp.Run(GetType(), nameof(RateSong));

	[Fact]
	public void TheTunerListensShowsPlayANoteAndKeepsItsReferenceTuning() => FreshApp.Run(GetType(), nameof(Tuner));

	[Fact]
	public void TheGuideButtonOpensThePlayGuideWhosePinsTurnItsPages() => FreshApp.Run(GetType(), nameof(Guide));

	[Fact]
	public void ASongAlreadyRatedOnTheServerIsMarkedRatedWithoutThePopup() => FreshApp.Run(GetType(), nameof(AlreadyRated));

	[Fact]
	public void TheNextScoreButtonOfAScoreOpenedFromAFolderOpensTheFoldersNextScore() => FreshApp.Run(GetType(), nameof(NextInFolder));

	// Rules the jobs rest on.
	[Fact]
	public void ASubscriptionScoreWithoutAnActiveSubscriptionIsNotOpenedAsTheNextInAFolder() => FreshApp.Run(GetType(), nameof(NextInFolderNeedsSubscription));



	private static void OpenAndPlay()
	{
		using MelvotraRun run = new MelvotraRun();
		StoreScore(run, 76489, levels: 1);
		StudioPlayerBehaviour player = OpenInStudio(run, 76489);

		// The one level opened at once: the studio shows the score of the stored files.
		Assert.Equal(764890, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.Equal("Ludwig van Beethoven - Ode to Joy", UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().SongNameText.text);
		Assert.Equal(4, player.CurrentPartitionData.Measures.Count);
		Assert.Contains(run.Requests, r => r.Contains("iLogScoreOpen -> 200"));
		Assert.Equal(1, run.Store.Read(s => s.ScoreOpens.Count(o => o.SongId == 76489)));

		// Play: the native player runs the accompaniment past its count-in; pause stops it.
		Click(player.PlayToggle, player.OnPlayToggleClick);
		Assert.True(player.IsPlaying);
		Assert.True(run.RunUntil(() => NativeWrapper.NativeAudioSyncTime(0) > 100, 20));
		Click(player.PlayToggle, player.OnPlayToggleClick);
		Assert.False(player.IsPlaying);
		float position = NativeWrapper.NativeAudioSyncTime(0);
		run.RunFor(1);
		Assert.Equal(position, NativeWrapper.NativeAudioSyncTime(0));
		NoExceptions(run);
	}

	private static void DownloadedScore()
	{
		using MelvotraRun run = new MelvotraRun();
		Account ann = new Account { Id = 77, Email = "ann@example.com", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		ann.Purchases.Add(new Purchase { SongId = 80101, Date = Store.Now, Price = "4.99", Currency = "EUR", Store = "web" });
		SignIn(run, ann, withProfile: true);
		// An earlier run imported the purchase into My Scores; its play button downloads its files from the server first.
		StoreScore(run, 80101, downloaded: false);
		StartInShop(run);
		ProductDownloaderBehaviour downloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(80101);
		Assert.True(run.RunUntil(() => downloader.GetShoppingItem(80101).IsProductDownloaded, 20));
		Assert.Contains(run.Requests, r => r.EndsWith(" iGetSongFiles -> 200"));

		StudioPlayerBehaviour player = OpenInStudio(run, 80101, started: true);
		Assert.Equal(801010, player.CurrentScore.ScoreId);
		Assert.Equal(4, player.CurrentPartitionData.Measures.Count);
		Click(player.PlayToggle, player.OnPlayToggleClick);
		Assert.True(run.RunUntil(() => NativeWrapper.NativeAudioSyncTime(0) > 100, 20));
		NoExceptions(run);
	}

	private static void ChooseLevel()
	{
		using MelvotraRun run = new MelvotraRun();
		StoreScore(run, 76489, levels: 2);
		StartInShop(run);
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(76489);
		Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectsOfType<ChooseLevelButtonBehaviour>(true).Length == 3), string.Join("\n", run.Exceptions));

		// One button per level, numbered and named from the score's data; the second one opens the second level.
		ChooseLevelButtonBehaviour[] buttons = UnityEngine.Object.FindObjectOfType<ChooseLevelControllerBehaviour>().ScrollViewContent.GetComponentsInChildren<ChooseLevelButtonBehaviour>(true).OrderBy(b => b.CorrenpondingScoreId).ToArray();
		Assert.Equal(new[] { "Level 1", "Level 2" }, buttons.Select(b => b.NameTextField.text));
		Assert.Equal(new[] { "1", "2" }, buttons.Select(b => b.NumberTextField.text));
		buttons[1].OnClickMe();
		Assert.True(run.RunUntil(() => StudioPlayerBehaviour.Instance != null && run.Log.Any(l => l.StartsWith("Scene loaded: Studio"))));
		run.RunFor(2);
		Assert.Equal(764891, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.Equal(764891, PlayerPrefs.GetInt(PlayerPrefsKeys.SelectedScoreForSong + "76489"));
		NoExceptions(run);
	}

	private static void PlaybackAdjustments()
	{
		using MelvotraRun run = new MelvotraRun();
		StoreScore(run, 76489, levels: 1);
		StudioPlayerBehaviour player = OpenInStudio(run, 76489);
		Assert.Equal(120, player.EffectiveDisplayTempo);
		Assert.Equal("Piano solo", player.ChooseAccompanimentButton.GetComponentInChildren<UnityEngine.UI.Text>().text);

		// Two steps faster, then the accompaniment off ("no accompaniment" is the entry after the last one).
		player.OnTempoPlusButtonClick();
		player.OnTempoPlusButtonClick();
		Assert.Equal(122, player.EffectiveDisplayTempo);
		player.OnChooseAccompanimentButtonClick(1);
		Assert.Equal(1, player.CurrentAccompanimentId);
		ChooseInPopUpButtonBehaviour none = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().ChooseAccompanimentContainer
			.GetComponentsInChildren<ChooseInPopUpButtonBehaviour>().Single(b => b.CorrespondingElementId == 1);
		Assert.Equal(none.GetComponentInChildren<UnityEngine.UI.Text>().text, player.ChooseAccompanimentButton.GetComponentInChildren<UnityEngine.UI.Text>().text);
		Assert.Equal(1, PlayerPrefs.GetInt("SelectedAccompanimentIndexForScore764890"));
		Assert.Equal(122f / 120f, PlayerPrefs.GetFloat("SelectedTempoForScore764890"), 3);

		// Back to My Scores and in again: the score opens with the same tempo and without accompaniment.
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
		Assert.True(run.RunUntil(() => run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2));
		player = OpenInStudio(run, 76489, started: true);
		Assert.Equal(122, player.EffectiveDisplayTempo);
		Assert.Equal(1, player.CurrentAccompanimentId);
		NoExceptions(run);
	}

	private static void SwitchPageMode()
	{
		using MelvotraRun run = new MelvotraRun();
		StoreScore(run, 76489, levels: 1);
		OpenInStudio(run, 76489);
		Assert.Contains("Scene loaded: StudioPage", run.Log);

		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnSwitchToPageMode();
		Assert.True(run.RunUntil(() => run.Log.Contains("Scene loaded: Studio")));
		run.RunFor(2);
		Assert.False(StudioInitializerBehaviour.PPagingOn);
		Assert.Equal(0, PlayerPrefs.GetInt("StudioPageMode"));
		StudioPlayerBehaviour player = StudioPlayerBehaviour.Instance;
		Assert.Equal(764890, player.CurrentScore.ScoreId);

		// The scroll view plays the score too.
		Click(player.PlayToggle, player.OnPlayToggleClick);
		Assert.True(run.RunUntil(() => NativeWrapper.NativeAudioSyncTime(0) > 500, 20));
		NoExceptions(run);
	}

	private static void RateSong()
	{
		using MelvotraRun run = new MelvotraRun();
		SignIn(run, Rita());
		StoreScore(run, 76489, levels: 1);
		PlayerPrefs.SetInt("NumberOfOpeningsForSongWithId76489", 5);
		OpenInStudio(run, 76489);
		Assert.True(run.RunUntil(() => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iCheckSongRating -> 200")));
		run.RunFor(1);

		// Not rated yet: the popup opens and holds the next one back for ten days.
		StudioInitializerBehaviour studio = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
		Assert.True(studio.SongRatingPopUpCanvas.gameObject.activeSelf);
		Assert.True(DateTime.UtcNow.AddDays(9) < AccessManager.ParseDate(PlayerPrefs.GetString("SongRateAllowDate")));
		studio.SongRatingPopUpCanvas.GetComponent<SongReviewPopUpBehaviour>().OnSubmitClick();
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt("RatedSongWithId76489") == 1));
		Rating rating = run.Store.Read(s => s.Ratings.Single());
		Assert.Equal(("rita@example.com", 76489, 5), (rating.Email, rating.SongId, rating.Value));
		NoExceptions(run);
	}

	private static void Tuner()
	{
		using MelvotraRun run = new MelvotraRun();
		StartInShop(run);
		BasicObjects.Instance.ScreenManager.Scores.OnTunerClick();
		Assert.True(run.RunUntil(() => BasicObjects.Instance.ScreenManager.TunerPanel.ShouldProcessAnalysis, 10), string.Join("\n", run.Exceptions));
		run.RunFor(1);

		// The microphone is listening; the stand-in hears no pitch, so the tuner asks for a note at concert pitch.
		var tuner = BasicObjects.Instance.ScreenManager.TunerPanel;
		Assert.True(tuner.IsOpened);
		Assert.True(tuner.ShouldProcessAnalysis);
		Assert.True(tuner.Tuner.PlayANoteGO.activeSelf);
		Assert.Equal("440 HZ", tuner.ReferenceTuningText.text);

		// One hertz up is kept for the next time.
		tuner.OnTuningReferenceAdjustmentClick(true);
		Assert.Equal("441 HZ", tuner.ReferenceTuningText.text);
		Assert.Equal(441, PlayerPrefs.GetInt("TunerReferenceTuning"));
		NoExceptions(run);
	}

	private static void Guide()
	{
		using MelvotraRun run = new MelvotraRun();
		StoreScore(run, 76489, levels: 1);
		StudioPlayerBehaviour player = OpenInStudio(run, 76489);
		player.OnGuideButtonClick();
		run.RunFor(1);

		// The play guide opens on its first page; the second pin slides to the second page.
		GuidePlayPhoneBehaviour guide = player.GuidePopUp.GetComponent<GuidePlayPhoneBehaviour>();
		Assert.True(player.GuidePopUp.gameObject.activeInHierarchy);
		Assert.Equal(new[] { guide.ActivePin, guide.InactivePin, guide.InactivePin }, guide.Pins.Select(p => p.sprite));
		guide.NavigateToPage(1);
		run.RunFor(1);
		Assert.Equal(new[] { guide.InactivePin, guide.ActivePin, guide.InactivePin }, guide.Pins.Select(p => p.sprite));
		Assert.Equal(-800, guide.Slider.anchoredPosition.x, 1);
		NoExceptions(run);
	}

	private static void AlreadyRated()
	{
		using MelvotraRun run = new MelvotraRun();
		SignIn(run, Rita());
		run.Store.Update(s => s.Ratings.Add(new Rating { Email = "rita@example.com", SongId = 76489, Value = 4, Date = Store.Now }));
		StoreScore(run, 76489, levels: 1);
		PlayerPrefs.SetInt("NumberOfOpeningsForSongWithId76489", 5);
		OpenInStudio(run, 76489);
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt("RatedSongWithId76489") == 1));
		run.RunFor(1);

		// No popup and no quiet period; the stored rating stays as it was.
		Assert.False(UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().SongRatingPopUpCanvas.gameObject.activeSelf);
		Assert.Equal("", PlayerPrefs.GetString("SongRateAllowDate"));
		Assert.Equal(4, run.Store.Read(s => s.Ratings.Single().Value));
		NoExceptions(run);
	}

	private static void NextInFolder()
	{
		using MelvotraRun run = new MelvotraRun();
		StudioInitializerBehaviour studio = OpenFromFolder(run, subscriptionNeighbour: false);
		// The first score of the folder: a next button and no previous one.
		Assert.True(studio.FolderScrollNextButton.activeSelf);
		Assert.False(studio.FolderScrollPrevButton.activeSelf);

		// Next: the server logs the open of the second score, and the studio holds it.
		int studios = run.Log.Count(l => l.StartsWith("Scene loaded: Studio"));
		studio.OnFolderScrollButtonClick(true);
		Assert.True(run.RunUntil(() => run.Log.Count(l => l.StartsWith("Scene loaded: Studio")) > studios && StudioPlayerBehaviour.Instance != null, 20), string.Join("\n", run.Exceptions));
		run.RunFor(2);
		Assert.Equal(801010, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.Equal("Lessons", StudioDataHolderBehaviour.Instance.StartingSongFromFolderName);
		Assert.True(run.RunUntil(() => run.Store.Read(s => s.ScoreOpens.Any(o => o.SongId == 80101))));
		NoExceptions(run);
	}

	private static void NextInFolderNeedsSubscription()
	{
		using MelvotraRun run = new MelvotraRun();
		StudioInitializerBehaviour studio = OpenFromFolder(run, subscriptionNeighbour: true);
		// Minuet is the only neighbour and it is not playable: no next button.
		Assert.False(studio.FolderScrollNextButton.activeSelf);

		// A click anyway opens nothing and logs nothing.
		int requests = run.Requests.Length;
		studio.OnFolderScrollButtonClick(true);
		run.RunFor(3);
		Assert.Equal(764890, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.DoesNotContain(run.Requests.Skip(requests), r => r.Contains("ScoreOpen"));
		Assert.Equal(0, run.Store.Read(s => s.ScoreOpens.Count(o => o.SongId == 80101)));
		NoExceptions(run);
	}

	// ---- helpers ----

	/// <summary>
	/// Rita signed in with the folder Lessons (on the server and on this device) holding Ode to Joy (free) then Minuet in G, both stored; Minuet bought,
	/// or (subscriptionNeighbour) by subscription without one; opens Ode to Joy from the open folder as its row's play button does, and runs the app until the studio is up.
	/// </summary>
	private static StudioInitializerBehaviour OpenFromFolder(MelvotraRun run, bool subscriptionNeighbour)
	{
		int folderId = 0;
		SignIn(run, Rita(), s =>
		{
			folderId = s.NextId++;
			s.Folders.Add(new Folder { Id = folderId, Owner = "rita@example.com", Name = "Lessons", ScoreIds = { 76489, 80101 }, Created = Store.Now, EditDate = Store.Now });
			if (!subscriptionNeighbour) s.Accounts.Single(a => a.Email == "rita@example.com").Purchases.Add(new Purchase { SongId = 80101, Date = Store.Now, Price = "499", Currency = "USD", Store = "web" });
		});
		StoreScore(run, 76489, levels: 1);
		StoreScore(run, 80101, levels: 1, bySubscription: subscriptionNeighbour);
		string cabinet = System.IO.Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Cabinet.xml");
		System.Xml.Linq.XElement data = System.Xml.Linq.XElement.Load(cabinet);
		int position = 0;
		foreach (System.Xml.Linq.XElement folder in data.Elements("ShoppingItems").Select(i => i.Element("Folders")))
		{
			folder.Element("FolderName").Value = "Lessons";
			folder.Element("PositionInFolder").Value = (position++).ToString();
		}
		data.Save(cabinet);
		PlayerPrefs.SetString("FoldersName", "Lessons");
		PlayerPrefs.SetString("FoldersId", folderId.ToString(System.Globalization.CultureInfo.InvariantCulture));
		PlayerPrefs.Save();

		StartInShop(run);
		BasicObjects.Instance.FoldersManager.OpenFolder("Lessons");
		CabinetItemBehaviour Row() => UnityEngine.Object.FindObjectsOfType<CabinetItemBehaviour>(true).FirstOrDefault(c => c.IsInFolder && c.Item?.SongId == 76489);
		Until(run, () => Row() != null, 10);
		Row().OnPlayClick();
		Assert.True(run.RunUntil(() => StudioPlayerBehaviour.Instance != null && run.Log.Any(l => l.StartsWith("Scene loaded: Studio")), 20), string.Join("\n", run.Exceptions));
		run.RunFor(2);
		Assert.Equal(764890, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.Equal("Lessons", StudioDataHolderBehaviour.Instance.StartingSongFromFolderName);
		NoExceptions(run);
		return UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
	}

	/// <summary>Rita's account (instrument 42, level 1), for SignIn.</summary>
	private static Account Rita() => new Account { Id = 90, Email = "rita@example.com", Name = "Rita", InstrumentId = 42, LevelId = 1, Created = Store.Now };

	/// <summary>Opens the stored score from My Scores as its play button does, and runs the app until the studio is up.</summary>
	private static StudioPlayerBehaviour OpenInStudio(MelvotraRun run, int songId, bool started = false)
	{
		if (!started) StartInShop(run);
		int studios = run.Log.Count(l => l.StartsWith("Scene loaded: Studio"));
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(songId);
		Assert.True(run.RunUntil(() => StudioPlayerBehaviour.Instance != null && run.Log.Count(l => l.StartsWith("Scene loaded: Studio")) > studios, 20), string.Join("\n", run.Exceptions));
		run.RunFor(2);
		NoExceptions(run);
		return StudioPlayerBehaviour.Instance;
	}

	/// <summary>A click on a toggle: it flips, and the handler the scene wires to it runs.</summary>
	private static void Click(UnityEngine.UI.Toggle toggle, Action<GameObject> handler)
	{
		toggle.isOn = !toggle.isOn;
		handler(toggle.gameObject);
	}
}
