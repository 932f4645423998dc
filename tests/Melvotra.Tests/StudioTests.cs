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
	public void AStoredScoreOpensFromMyScoresAndPlaysToItsEnd() => FreshApp.Run(GetType(), nameof(OpenAndPlay));

	[Fact]
	public void AScoreDownloadedFromTheServerOpensInTheStudioAndPlays() => FreshApp.Run(GetType(), nameof(DownloadedScore));

	[Fact]
	public void AScoreWithLevelsOpensTheChosenLevel() => FreshApp.Run(GetType(), nameof(ChooseLevel));

	[Fact]
	public void TempoMetronomeLoopAndSettingsApplyAndTheTempoIsKeptForTheScore() => FreshApp.Run(GetType(), nameof(PlaybackAdjustments));

	[Fact]
	public void PagesTurnByPedalFillWithTheirLinesAndJumpFromTheContentsAndZoomOut() => FreshApp.Run(GetType(), nameof(NavigatePages));

	[Fact]
	public void SpacePlaysTheScoreAndLeavingDuringPlaybackLogsTheSessionsPlayTime() => FreshApp.Run(GetType(), nameof(SpaceThenLeave));

	[Fact]
	public void TheChosenPitchReopensTheStudioInThatPitch() => FreshApp.Run(GetType(), nameof(Transpose));

	[Fact]
	public void AScorePlayedToItsEndInAnAutoplayFolderOpensAndPlaysTheNext() => FreshApp.Run(GetType(), nameof(AutoplayNext));

	[Fact]
	public void TheVisualPianoShowsAndLightsTheNotesPlayed() => FreshApp.Run(GetType(), nameof(VisualPiano));

	[Fact]
	public void NoteNamesAreShownInTheChosenNotationAndPlacedFromTheSettings() => FreshApp.Run(GetType(), nameof(NoteNames));

	[Fact]
	public void AMusicTheoryScoresGuideLeadsToTheMusicTheoryGuideWhosePinsTurnItsPagesAndFirstVisitsGuidesAreClosedByTheirButtons() => FreshApp.Run(GetType(), nameof(MusicTheoryGuide));

	[Fact]
	public void TheTuningForkPlaysTheNotePressed() => FreshApp.Run(GetType(), nameof(TuningFork));

	[Fact]
	public void SwitchingToScrollModeReloadsTheStudioInThatModeAndIsRemembered() => FreshApp.Run(GetType(), nameof(SwitchPageMode));

	[Fact]
	public void TheRatingPopupOpensOnTheFifthSessionAndSubmitsAHalfStarRating() => FreshApp.Run(GetType(), nameof(RateSong));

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
	public void ASubscriptionScoreWithoutAnActiveSubscriptionIsNotOpenedAsTheNextInAFolder() => FreshApp.RunAfter(GetType(), nameof(SubscribedStart), nameof(NextInFolderNeedsSubscription));



	private static void OpenAndPlay()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76495);
		StudioPlayerBehaviour player = OpenInStudio(run, 76495);

		// The one level opened at once: the studio shows the score of the stored files.
		Assert.Equal(764950, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.Equal("Ludwig van Beethoven - Ode to Joy in twelve measures", UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().SongNameText.text);
		Assert.Equal(12, player.CurrentPartitionData.Measures.Count);
		Assert.Contains(run.Requests, r => r.Contains("iLogScoreOpen -> 200"));
		Assert.Equal(1, run.Store.Read(s => s.ScoreOpens.Count(o => o.SongId == 76495)));

		// Page mode: its six lines lie on three pages of two lines, measures 1-4, 5-8 and 9-12.
		PScrollerBehaviour pages = player.PScroller;
		Assert.Equal(new[] { 2, 2, 2 }, pages.NumberOfLinesInPages);
		Assert.Equal((0, 1, 2), (pages.GetPageOfMeasure(3), pages.GetPageOfMeasure(4), pages.GetPageOfMeasure(8)));

		// Play: the native player runs the accompaniment past its count-in and the cursor goes through the measures, each on the measure
		// that the audio plays (within 0.25 s of its bounds), also when every tenth frame comes 0.15 s late; at the score's end the toggle goes off by itself.
		// As the cursor enters a page's first measure, the view has turned to that page (scrolled to it), the cursor lies on the screen and the mask is hidden.
		// On the last line of pages 1 and 2 the line mask opens over the page once the cursor is past 0.675 of the line, holding the next page's first line.
		player.PlayToggle.isOn = true;
		Assert.True(player.IsPlaying);
		PLineMaskBehaviour mask = pages.PPageMask.LineMask;
		int frames = 0, measures = 0, turns = 0, opened = 0;
		Vector3[] c = new Vector3[4];
		Rect screen = new Rect(-1, -1, Screen.width + 2, Screen.height + 2);
		Until(run, () =>
		{
			if (++frames % 10 == 0) System.Threading.Thread.Sleep(150);
			// The audio's position: the time (s) whose sync time is 0 (the sync time is a linear function of the time).
			float at0 = NativeWrapper.NativeAudioSyncTime(0), audio = at0 / (at0 - NativeWrapper.NativeAudioSyncTime(1));
			Measure m = player.CurrentPartitionData.Measures[player.CurrentMeasureId];
			int page = player.CurrentMeasureId / 4;
			if (mask.State == 2 && opened == page)
			{
				Assert.True(player.CurrentMeasureId % 4 > 1 && pages.PCursor.anchoredPosition.x - page * SETTINGS.SCORE_IMAGE_WIDTH > 0.675f * SETTINGS.SCORE_IMAGE_WIDTH, $"opened at {pages.PCursor.anchoredPosition.x} in measure {player.CurrentMeasureId}");
				Assert.True(mask.LineInside.texture != null && mask.LineInside.texture == pages.NextPage.ScoreLinesInside[0].GetComponent<UnityEngine.UI.RawImage>().texture);
				// It lies over the shown page, from its top left corner.
				Vector3[] shown = new Vector3[4];
				pages.CurPage.Me.GetWorldCorners(shown);
				mask.Me.GetWorldCorners(c);
				Assert.True(Vector3.Distance(shown[1], c[1]) < 1, $"mask at {c[1]}, page at {shown[1]}");
				opened++;
			}
			if (player.PlayToggle.isOn && player.CurrentMeasureId > measures && player.CurrentMeasureId % 4 == 0)
			{
				Assert.Equal((page, page), (pages.CurrentPageId, pages.CurPage.PageId));
				Assert.Equal(page / 2f, pages.Scroll.horizontalNormalizedPosition, 3);
				foreach (RectTransform r in new[] { pages.CurPage.Me, pages.PCursor })
				{
					r.GetWorldCorners(c);
					Assert.True(screen.Contains(c[0]) && screen.Contains(c[2]), $"{r.name} at {c[0]}{c[2]} in measure {player.CurrentMeasureId}");
				}
				Assert.True(mask.State == 0 && mask.LineInside.texture == null && mask.Me.sizeDelta.x == 0);
				turns++;
			}
			measures = Math.Max(measures, player.CurrentMeasureId);
			Assert.True(!player.PlayToggle.isOn || audio < m.TimeEnd + 0.25f && (audio < 0 || audio > m.TimeStart - 0.25f), $"measure {m.Id} at {audio} s");
			return !player.PlayToggle.isOn;
		}, 40);
		Assert.Equal((11, 2, 2), (measures, turns, opened));

		// The player stops at the first measure, and the played time counts as a session of the song.
		Assert.False(player.IsPlaying);
		Assert.Equal(0, player.CurrentMeasureId);
		Assert.Equal(1, PlayerPrefs.GetInt("NumberOfOpeningsForSongWithId76495"));
		float position = NativeWrapper.NativeAudioSyncTime(0);
		run.RunFor(1);
		Assert.Equal(position, NativeWrapper.NativeAudioSyncTime(0));

		// Played again from page 1, page 3's pin pressed while playing shows page 3; as the cursor leaves page 1's last line, the view turns to page 2, the cursor on the screen.
		player.PlayToggle.isOn = true;
		Until(run, () => player.CurrentMeasureId == 1);
		pages.PPins.Container.GetChild(2).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Until(run, () => pages.CurrentPageId == 2 && pages.PPins.CanSwitchPages);
		Until(run, () => player.CurrentMeasureId == 4 && pages.AutoMovement == 0);
		Assert.Equal((1, 1, 0.5f), (pages.CurrentPageId, pages.CurPage.PageId, pages.Scroll.horizontalNormalizedPosition));
		pages.PCursor.GetWorldCorners(c);
		Assert.True(screen.Contains(c[0]) && screen.Contains(c[2]), $"cursor at {c[0]}{c[2]}");
		NoExceptions(run);
	}

	private static void DownloadedScore()
	{
		using MelvotraRun run = new MelvotraRun();
		Account ann = new Account { Id = 77, Email = "ann@example.com", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		ann.Purchases.Add(new Purchase { SongId = 80101, Date = Store.Now, Price = "4.99", Currency = "EUR", Store = "web" });
		SignIn(run, ann, withProfile: true);
		StartInShop(run);
		// The start's auto-sync imports the purchase into My Scores, not downloaded; its play button downloads its files from the server first.
		ProductDownloaderBehaviour downloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
		Until(run, () => downloader.CheckIfThisItemIsStored(80101));
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(80101);
		Assert.True(run.RunUntil(() => downloader.GetShoppingItem(80101).IsProductDownloaded, 20));
		Assert.Contains(run.Requests, r => r.EndsWith(" iGetSongFiles -> 200"));

		StudioPlayerBehaviour player = OpenInStudio(run, 80101, started: true);
		Assert.Equal(801010, player.CurrentScore.ScoreId);
		Assert.Equal(4, player.CurrentPartitionData.Measures.Count);
		player.PlayToggle.isOn = true;
		Assert.True(run.RunUntil(() => NativeWrapper.NativeAudioSyncTime(0) < -100, 20));
		NoExceptions(run);
	}

	private static void ChooseLevel()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76491);
		StartInShop(run);
		DownloadScore(run, 76491);
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(76491);
		ChooseLevelButtonBehaviour[] Buttons() => UnityEngine.Object.FindObjectOfType<ChooseLevelControllerBehaviour>()?.ScrollViewContent.GetComponentsInChildren<ChooseLevelButtonBehaviour>(true) ?? Array.Empty<ChooseLevelButtonBehaviour>();
		Assert.True(run.RunUntil(() => Buttons().Length == 2), string.Join("\n", run.Exceptions));

		// One button per level, numbered and named from the score's data; the second one opens the second level.
		ChooseLevelButtonBehaviour[] buttons = Buttons().OrderBy(b => b.CorrenpondingScoreId).ToArray();
		Assert.Equal(new[] { "Level 1", "Level 2" }, buttons.Select(b => b.NameTextField.text));
		Assert.Equal(new[] { "1", "2" }, buttons.Select(b => b.NumberTextField.text));
		buttons[1].OnClickMe();
		Assert.True(run.RunUntil(() => StudioPlayerBehaviour.Instance != null && run.Log.Any(l => l.StartsWith("Scene loaded: Studio"))));
		run.RunFor(2);
		Assert.Equal(764911, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.Equal(764911, PlayerPrefs.GetInt(PlayerPrefsKeys.SelectedScoreForSong + "76491"));
		NoExceptions(run);
	}

	private static void PlaybackAdjustments()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76489);
		StudioPlayerBehaviour player = OpenInStudio(run, 76489);
		Assert.Equal(120, player.EffectiveDisplayTempo);

		// The tempo slider dragged to 110 % and let go: the tempo shows 132, and the audio is prepared again at that rate, kept for the score.
		Func<int> loads = () => run.Log.Count(l => l.Contains("PreloadLocalAudioCoroutine with"));
		int before = loads();
		player.OnTempoToggleClick();
		player.TempoSlider.value = 1.1f;
		player.TempoSlider.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerUp(null);
		Assert.Equal("132", player.TempoBigText.text);
		Until(run, () => loads() > before);
		Assert.Equal(1.1f, PlayerPrefs.GetFloat("SelectedTempoForScore764890"), 3);

		// The metronome on (its ticks replace the accompaniment) and off; the loop on at the cursor's measure.
		player.MetronomeToggle.isOn = true;
		Assert.True(player.MetronomeToggleActive);
		Assert.False(player.AudioAccompanimentSelected);
		player.MetronomeToggle.isOn = false;
		Assert.True(player.AudioAccompanimentSelected);
		player.LoopToggle.isOn = true;
		Assert.True(player.LoopIsOn);
		Assert.Equal((0, 0), (player.loopStartMeasureId, player.loopEndMeasureId));

		// The settings: the cursor hidden for every score, a latency, two count-in measures, a small pitch shift, the panel hidden while playing.
		player.OnSettingsButtonClick();
		SettingsPopupBehaviour settings = player.SettingsPopUp.GetComponent<SettingsPopupBehaviour>();
		Assert.True(settings.gameObject.activeInHierarchy);
		player.SettingsCursorToggle.isOn = false;
		Assert.Equal(1, PlayerPrefs.GetInt("SelectedHiddenCursorGlobal"));
		foreach ((UnityEngine.UI.InputField field, string value) in new[] { (settings.LatencyText, "150"), (settings.MeasuresText, "2"), (settings.SmallPitchText, "-7") })
		{
			field.text = value;
			field.onEndEdit.Invoke(value);
		}
		settings.AutoHidePanelToggle.isOn = true;
		Assert.Equal((150, -7, 1), (PlayerPrefs.GetInt("BluetoothAudioLatency"), PlayerPrefs.GetInt("SelectedSmallPitchShiftForScore764890"), PlayerPrefs.GetInt("HidePanelByDefault2")));
		Assert.Equal(2, settings.Metronome.GetCurrentNumberOfMeasuresBeforeStart());

		// Back to My Scores and in again: the score opens at the kept tempo.
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
		Assert.True(run.RunUntil(() => run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2));
		player = OpenInStudio(run, 76489, started: true);
		Assert.Equal(132, player.EffectiveDisplayTempo);
		NoExceptions(run);
	}

	private static void NavigatePages()
	{
		using MelvotraRun run = new MelvotraRun();
		SignIn(run, Rita(), s => { OwnScore(s, RitaEmail, 76493); OwnScore(s, RitaEmail, 76489); });
		StudioPlayerBehaviour player = OpenInStudio(run, 76493);
		PScrollerBehaviour pages = player.PScroller;

		// Page mode: the four lines are laid out on pages; the first page and the next hold their lines and their measures' buttons.
		Assert.True(pages.NumberOfLinesInPages.Count > 1);
		int onFirst = pages.NumberOfLinesInPages[0];
		Until(run, () => pages.CurPage.ScoreLinesInside.Count == onFirst && pages.NextPage.ScoreLinesInside.Count == pages.NumberOfLinesInPages[1]);
		Assert.Equal(Enumerable.Range(0, onFirst), pages.CurPage.MeasuresInside.Select(m => m.CorrespondingMeasureId));
		// The shown page lies on the screen, its measures in view.
		void InView()
		{
			Until(run, () => pages.CurPage.PageId == pages.CurrentPageId && pages.CurPage.MeasuresInside.Count > 0 && pages.AutoMovement == 0);
			Vector3[] c = new Vector3[4];
			foreach (RectTransform r in pages.CurPage.MeasuresInside.Select(m => m.transform).Append(pages.CurPage.Me))
			{
				r.GetWorldCorners(c);
				Assert.True(new Rect(-1, -1, Screen.width + 2, Screen.height + 2) is Rect s && s.Contains(c[0]) && s.Contains(c[2]), r.name + c[0] + c[2]);
			}
		}
		InView();

		// The right pedal (Page Down let go) turns to the second page, the left one back and on again.
		foreach (KeyCode key in new[] { KeyCode.PageDown, KeyCode.PageUp, KeyCode.PageDown })
		{
			Input.ReleaseKey(key);
			Until(run, () => pages.CurrentPageId == (key == KeyCode.PageUp ? 0 : 1));
			InView();
		}

		// The table of contents lists the lines after the first; its first entry jumps to measure 1 on its page.
		player.OnTableOfContentsClick();
		TableOfContentsBehaviour contents = player.TableOfContentsPopUp.GetComponent<TableOfContentsBehaviour>();
		Assert.Equal(new[] { "Line 2", "Line 3", "Line 4" }, contents.CreatedContentLines.Select(l => l.GetComponent<TableOfContentsLineBehaviour>().Name));
		contents.CreatedContentLines[0].GetComponent<TableOfContentsLineBehaviour>().OnClick();
		Assert.Equal(1, player.CurrentMeasureId);
		Assert.False(player.TableOfContentsPopUp.gameObject.activeSelf);
		Until(run, () => pages.CurrentPageId == pages.GetPageOfMeasure(1));
		InView();

		// Zoomed out to half from the layout popup: the scale is kept for the score, and the first page holds more lines.
		player.OnLayoutButtonClick();
		UnityEngine.EventSystems.EventTrigger zoom = pages.ZoomSlider.GetComponent<UnityEngine.EventSystems.EventTrigger>();
		zoom.OnPointerDown(null);
		pages.ZoomSlider.value = 0.5f;
		zoom.OnPointerUp(null);
		Until(run, () => pages.NumberOfLinesInPages[0] > onFirst);
		Assert.Equal(0.5f, PlayerPrefs.GetFloat("SelectedLandscapePagingScaleForScore764930"));
		InView();
		// Then (the layout popup closed by the contents' opening) the contents' last entry jumps to the last page.
		player.OnTableOfContentsClick();
		run.RunFor(0.5f);
		contents.CreatedContentLines[2].GetComponent<TableOfContentsLineBehaviour>().OnClick();
		Until(run, () => pages.CurrentPageId == pages.GetPageOfMeasure(3) && pages.CurrentPageId > 0);
		InView();

		// The one-line Ode is one page: zoomed out to half and back in, its page and its measures lie on the screen.
		BackToShop(run);
		DownloadScore(run, 76489);
		pages = (player = OpenInStudio(run, 76489, started: true)).PScroller;
		player.OnLayoutButtonClick();
		zoom = pages.ZoomSlider.GetComponent<UnityEngine.EventSystems.EventTrigger>();
		foreach (float scale in new[] { 0.5f, 1f })
		{
			zoom.OnPointerDown(null);
			pages.ZoomSlider.value = scale;
			zoom.OnPointerUp(null);
			Assert.Equal(new[] { 1 }, pages.NumberOfLinesInPages);
			InView();
		}
		NoExceptions(run);
	}

	private static void SpaceThenLeave()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76493);
		StudioPlayerBehaviour player = OpenInStudio(run, 76493);

		// Space (let go) plays the score in the page mode the studio opens in: the page's cursor goes over its measure (from its bottom).
		Input.ReleaseKey(KeyCode.Space);
		Vector3[] m = new Vector3[4], c = new Vector3[4];
		bool Over()
		{
			player.PScroller.CurPage.MeasuresInside.Single(b => b.CorrespondingMeasureId == 1).GetComponent<RectTransform>().GetWorldCorners(m);
			player.PScroller.PCursor.GetWorldCorners(c);
			return c[0].x >= m[0].x && c[0].x < m[2].x && Mathf.Abs(c[0].y - m[0].y) < 1 && Mathf.Abs(c[1].y - m[1].y) < 1;
		}
		Until(run, () => player.IsPlaying && player.CurrentMeasureId == 1 && Over(), 20);

		// Leaving during playback: back in the shop, the session with its play time reaches the server, and nothing fails on the way out.
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
		Until(run, () => run.ShopIsUp && run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2);
		Until(run, () => run.Store.Read(s => s.ScoreOpens.Single().PlayTime) > 0);
		run.RunFor(2);
		NoExceptions(run);
	}

	private static void Transpose()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76492);
		StudioPlayerBehaviour player = OpenInStudio(run, 76492);
		Assert.Equal(764920, player.CurrentScore.ScoreId);

		// The score comes in C and a semitone up: the pitch popup offers both, with C chosen; C#/Db reopens the studio in that pitch, kept for the song.
		player.OnPitchButtonClick();
		PitchPopUpBehaviour popup = player.PitchPopUpCanvas.GetComponent<PitchPopUpBehaviour>();
		Assert.Equal("C", popup.LabelOnPanel.text);
		PitchSelectorBehaviour up = popup.PitchButtons.Single(b => b != null && b.Label.text == "C#/Db");
		int studios = run.Log.Count(l => l.StartsWith("Scene loaded: Studio"));
		up.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Until(run, () => run.Log.Count(l => l.StartsWith("Scene loaded: Studio")) > studios && StudioPlayerBehaviour.Instance != null, 40);
		run.RunFor(2);
		Assert.Equal(764921, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Assert.Equal(1, PlayerPrefs.GetInt("SelectedBigPitchShiftForSong_Group76492_0"));
		NoExceptions(run);
	}

	private static void AutoplayNext()
	{
		using MelvotraRun run = new MelvotraRun();
		OpenFromFolder(run, autoplay: true);

		// Played to its end, Ode to Joy hands over to the folder's next score: its open is logged, and the studio opens it and plays it.
		int studios = run.Log.Count(l => l.StartsWith("Scene loaded: Studio"));
		StudioPlayerBehaviour.Instance.PlayToggle.isOn = true;
		Until(run, () => run.Log.Count(l => l.StartsWith("Scene loaded: Studio")) > studios && StudioPlayerBehaviour.Instance != null, 60);
		Assert.Equal(801010, StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId);
		Until(run, () => StudioPlayerBehaviour.Instance.IsPlaying, 20);
		Until(run, () => run.Store.Read(s => s.ScoreOpens.Any(o => o.SongId == 80101)));
		NoExceptions(run);
	}

	private static void VisualPiano()
	{
		using MelvotraRun run = new MelvotraRun();
		SignIn(run, Rita(), s =>
		{
			s.Scores.Add(new Score { Id = 80107, PostId = 80107, Title = "Greensleeves", Composer = "Traditional", InstrumentId = 185, Price = "499", DataFile = "scores/80102/StudioData.xml", Cover = "covers/80102.png" });
			Array.ForEach(new[] { 76489, 80103, 80104, 80102, 80105, 80106, 80107 }, id => OwnScore(s, RitaEmail, id));
		});
		StudioPlayerBehaviour player = OpenInStudio(run, 76489);

		// A piano score with its part on the visual piano: the piano is set up on the studio's canvas; its button shows it, and the choice is kept.
		VisualInstrumentsManagerBehaviour instruments = player.VisualInstrumentsManager;
		Assert.Equal(42, instruments.CurrentVisualInstrumentId);
		Assert.Same(instruments.MenuCanvas, instruments.VisualPiano.transform.parent);
		instruments.ShowHideVisualInstrument();
		Assert.Equal(1, PlayerPrefs.GetInt("DisplayVisualInstrument"));
		Until(run, () => instruments.VisualPiano.gameObject.activeInHierarchy);
		// Its settings button opens its settings, where the German names are chosen and kept; a button closes them.
		instruments.VisualPiano.OpenSettings();
		PianoSettingsBehaviour settings = instruments.VisualPianoSettingsCanvas.GetComponent<PianoSettingsBehaviour>();
		settings.NamesModeBGs[1].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.Equal((true, 1, "H"), (settings.gameObject.activeSelf, PlayerPrefs.GetInt("VisualPianoCaptionsMode"), settings.PianoVisualCaptions[11].text));
		settings.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.False(settings.gameObject.activeSelf);

		// While the score plays, the piano lights the keys of the notes played.
		player.PlayToggle.isOn = true;
		Until(run, () => instruments.VisualPiano.NoteStates.Any(n => n > 0), 20);

		// A drums score (its first visit's guide left open), a flute score, a violin score, a cello score and a viola score open with their visual
		// instrument shown, the choice kept; it lights the pads or keys of the notes played.
		foreach ((int song, int id) in new[] { (80103, 287), (80104, 44), (80102, 43), (80105, 100), (80106, 233) })
		{
			BackToShop(run);
			DownloadScore(run, song);
			player = OpenInStudio(run, song, started: true);
			instruments = player.VisualInstrumentsManager;
			MonoBehaviour shown = id == 287 ? instruments.VisualDrums : id == 44 ? instruments.VisualFlute : id == 100 ? instruments.VisualCello : id == 233 ? instruments.VisualViola : instruments.VisualViolin;
			Assert.Equal((id, true), (instruments.CurrentVisualInstrumentId, shown.gameObject.activeInHierarchy));
			if (shown is WindVisualInstrumentBehaviour flute)
			{
				// The flute's settings button opens its settings, where its note name is hidden (kept), and a button closes them.
				flute.OpenSettings();
				VisualWindInstrumentSettingsBehaviour wind = instruments.VisualWindInstrumentSettingsCanvas.GetComponent<VisualWindInstrumentSettingsBehaviour>();
				wind.CaptionToggleImages[0].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
				Assert.Equal((true, wind.CheckedTexture), (wind.gameObject.activeSelf, wind.CaptionToggleImages[0].texture));
				wind.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
				Assert.Equal((0, false), (PlayerPrefs.GetInt("VisualFluteCaptionMode"), wind.gameObject.activeSelf));
			}
			player.PlayToggle.isOn = true;
			// The violin lights each note's string at its place, named: on each string its open note and a stopped one (marked '), up to D6 (3D');
			// the cello and the viola their open strings.
			if (shown is VisualViolinBehaviour violin)
			{
				string[] expected = (id == 43 ? "0G 0A' 1D 1E' 1F' 1G' 2A 2B' 3E 3F' 3D'" : "0C 1G 2D 3A").Split();
				System.Collections.Generic.HashSet<string> lit = new();
				// A slow frame can show two notes of one string at once: the score plays again until every place was seen.
				Until(run, () => { player.PlayToggle.isOn = true; lit.UnionWith(violin.GStrings.Where(s => s.gameObject.activeSelf).Select(s => s.StringId + s.MyText.text + (s.MyRect.anchoredPosition.x > 0 ? "'" : ""))); return lit.Count >= expected.Length; }, 20);
				Assert.True(lit.SetEquals(expected), string.Join(" ", lit));
			}
			else Until(run, () => shown.GetComponentsInChildren<DefaultVisualInstrumentKeyBehaviour>().Any(k => k.Highlight.gameObject.activeInHierarchy), 20);
			Assert.False(shown is WindVisualInstrumentBehaviour playing && playing.NoteDisplayText.transform.parent.gameObject.activeSelf);
		}

		// A guitar score (Greensleeves' files, its notes without frets) opens with the visual guitar shown; it names string 3 at fret 15 (G + 15) A#, as at fret 3, not B.
		BackToShop(run);
		DownloadScore(run, 80107);
		player = OpenInStudio(run, 80107, started: true);
		VisualGuitarBehaviour guitar = player.VisualInstrumentsManager.VisualGuitar;
		Assert.Equal((185, true, "A#", "A#", "B"), (player.VisualInstrumentsManager.CurrentVisualInstrumentId, guitar.gameObject.activeInHierarchy, guitar.GetKeyText(3, 15, 1, true), guitar.GetKeyText(3, 3, 1, true), guitar.GetKeyText(3, 4, 0, true)));
		NoExceptions(run);
	}

	private static void NoteNames()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 80102);
		StudioPlayerBehaviour player = OpenInStudio(run, 80102);

		// A violin score with its one part on the visual instrument may show note names: the settings hold their group; names on, in German notation.
		player.OnSettingsButtonClick();
		SettingsPopupBehaviour settings = player.SettingsPopUp.GetComponent<SettingsPopupBehaviour>();
		Until(run, () => settings.NoteNamesSettingGroup.gameObject.activeInHierarchy);
		settings.NoteNamesSettingGroup.ShowNoteNames.isOn = true;
		settings.NoteNamesSettingGroup.NoteNamesBGs[(int)Melvotra.NoteNameUtils.NotationTypes.German].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.Equal((1, 1), (PlayerPrefs.GetInt("ShowNoteNames"), PlayerPrefs.GetInt("MelvotraNotationType")));

		// In page mode (a new user's) the page shows them, each centred on its note's highlight, in its measure (its button's place and size: both placed in the page or the scroll view).
		Transform shown = player.PScroller.CurPage.ScalableContainer;
		NoteNameBehaviour[] Names() => shown.GetComponentsInChildren<NoteNameBehaviour>();
		RectTransform Measure(int id) => (RectTransform)shown.GetComponentsInChildren<MeasureButtonBehaviour>().Single(b => b.CorrespondingMeasureId == id).transform;
		bool OnTheirNotes() => Names().Length == 16 && Names().Zip(player.CurrentPartitionData.Measures.SelectMany((m, i) => m.VisualNotes.Select(n => (x: n.PosX - m.PosStartX, measure: Measure(i)))),
			(name, note) => (at: name.transform.localPosition - note.measure.localPosition, note)).All(x => Mathf.Abs(x.at.x - x.note.x - 9.5f) < 0.01f && x.at.y > 0 && x.at.y < x.note.measure.sizeDelta.y);
		Until(run, OnTheirNotes);
		Assert.Equal("E", Names()[0].MyText.text);

		// The names placed lower in their measures, kept when the slider is let go.
		UnityEngine.UI.Slider position = settings.GetComponentInChildren<NoteNamesEditPanelBehaviour>().VerticalPosSlider;
		position.maxValue = 100;
		position.value = 40;
		position.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerUp(null);
		Assert.Equal(40, PlayerPrefs.GetInt("NoteNameVerticalPos"));
		Assert.True(OnTheirNotes());

		// Names off: the page drops them.
		settings.NoteNamesSettingGroup.ShowNoteNames.isOn = false;
		Until(run, () => Names().Length == 0);

		// In scroll mode (switched to in the studio), names on again: the scroll view shows them on their notes too.
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnSwitchToPageMode();
		Until(run, () => run.Log.Contains("Scene loaded: Studio") && StudioPlayerBehaviour.Instance != null);
		(player = StudioPlayerBehaviour.Instance).OnSettingsButtonClick();
		settings = player.SettingsPopUp.GetComponent<SettingsPopupBehaviour>();
		Until(run, () => settings.NoteNamesSettingGroup.gameObject.activeInHierarchy);
		settings.NoteNamesSettingGroup.ShowNoteNames.isOn = true;
		shown = player.ScoresContainer;
		Until(run, OnTheirNotes);
		NoExceptions(run);
	}

	private static void MusicTheoryGuide()
	{
		using MelvotraRun run = new MelvotraRun();
		SignIn(run, Rita(), s => { OwnScore(s, RitaEmail, 76494); OwnScore(s, RitaEmail, 80103); });
		StartInShop(run);
		DownloadScore(run, 80103);
		DownloadScore(run, 76494);
		StudioPlayerBehaviour player = OpenInStudio(run, 76494, started: true);

		// Its first visit opens the music-theory guide, which its exit button closes.
		var guide = player.MTGuidePopUp.GetComponent<Melvotra.Studio.StudioPanels.MusicTheory.MTStudioGuideBehaviour>();
		run.RunFor(1);
		Assert.True(player.MTGuidePopUp.gameObject.activeSelf);
		guide.ExitButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.False(player.MTGuidePopUp.gameObject.activeSelf);

		// A music-theory rhythm exercise: the guide button opens the intermediate guide, whose button opens the music-theory guide on its first page.
		player.OnGuideButtonClick();
		Assert.True(player.IntermediateMTGuidePopUp.gameObject.activeSelf);
		player.IntermediateMTGuidePopUp.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.True(player.MTGuidePopUp.gameObject.activeSelf);
		Assert.False(player.IntermediateMTGuidePopUp.gameObject.activeSelf);
		Assert.Same(guide.ActivePin, guide.Pins[0].sprite);

		// Its second pin slides to the second page.
		run.RunFor(0.5f);
		guide.NavigateToPage(1);
		run.RunFor(1);
		Assert.Same(guide.ActivePin, guide.Pins[1].sprite);
		Assert.Equal(-1024, guide.Slider.anchoredPosition.x, 1);

		// A drums score's first visit: the intermediate guide leads to the drums guide, whose button finishes it for the play guide (one static
		// page on the desktop), which its exit button closes.
		StudioPlayerBehaviour Reopen(int song)
		{
			BackToShop(run);
			return OpenInStudio(run, song, started: true);
		}
		player = Reopen(80103);
		Assert.True(player.IntermediateMTGuidePopUp.gameObject.activeSelf);
		player.IntermediateMTGuidePopUp.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.Equal((false, true), (player.IntermediateMTGuidePopUp.gameObject.activeSelf, player.DrumsGuidePopUp.gameObject.activeSelf));
		player.DrumsGuidePopUp.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.Equal((false, true), (player.DrumsGuidePopUp.gameObject.activeSelf, player.GuidePopUp.gameObject.activeSelf));
		Input.ReleaseKey(KeyCode.Space); // a popup of the studio's: it holds the keys back
		run.RunFor(0.5f);
		Assert.False(player.IsPlaying);
		player.GuidePopUp.GetComponent<GuidePlayPhoneBehaviour>().ExitButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.False(player.GuidePopUp.gameObject.activeSelf);

		// Second visits open no guide.
		foreach (int song in new[] { 76494, 80103 })
		{
			player = Reopen(song);
			Assert.DoesNotContain(new[] { player.IntermediateMTGuidePopUp, player.DrumsGuidePopUp, player.GuidePopUp, player.MTGuidePopUp }, g => g.gameObject.activeSelf);
		}
		NoExceptions(run);
	}

	private static void TuningFork()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76489);
		StudioPlayerBehaviour player = OpenInStudio(run, 76489);

		// The fork's popup opens; a press on its A plays that note's clip.
		player.OnTuningForkClick();
		Assert.True(player.TuningForkPopUp.gameObject.activeSelf);
		TuningForBehaviour fork = player.TuningForkPopUp.GetComponent<TuningForBehaviour>();
		fork.OnTuningForkPress(9);
		Assert.True(fork.MyAudios[0].isPlaying);
		Assert.Same(fork.TuningNotes[9], fork.MyAudios[0].clip);

		// Escape closes it.
		Input.ReleaseKey(KeyCode.Escape);
		Until(run, () => !player.TuningForkPopUp.gameObject.activeSelf);
		NoExceptions(run);
	}

	private static void SwitchPageMode()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76489);
		OpenInStudio(run, 76489);
		Assert.Contains("Scene loaded: StudioPage", run.Log);

		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnSwitchToPageMode();
		Assert.True(run.RunUntil(() => run.Log.Contains("Scene loaded: Studio")));
		run.RunFor(2);
		Assert.False(StudioInitializerBehaviour.PPagingOn);
		Assert.Equal(0, PlayerPrefs.GetInt("StudioPageMode"));
		StudioPlayerBehaviour player = StudioPlayerBehaviour.Instance;
		Assert.Equal(764890, player.CurrentScore.ScoreId);

		// The score view has a real size, so its line and its four measures' buttons are loaded into it.
		Assert.True(player.ScoresScroller.GetComponent<RectTransform>().rect.height > 0);
		Until(run, () => player.ScoresContainer.GetComponentsInChildren<MeasureButtonBehaviour>().Length == 4 && player.ScoresContainer.GetComponentsInChildren<UnityEngine.UI.RawImage>().Length == 1);

		// The scroll view plays the score too.
		player.PlayToggle.isOn = true;
		Assert.True(run.RunUntil(() => NativeWrapper.NativeAudioSyncTime(0) < -500, 20));
		NoExceptions(run);
	}

	private static void RateSong()
	{
		using MelvotraRun run = new MelvotraRun();
		RitaOwns(run, 76489);
		PlayFiveSessions(run, 76489);
		OpenInStudio(run, 76489, started: true);
		Assert.True(run.RunUntil(() => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iCheckSongRating -> 200")));
		run.RunFor(1);

		// Not rated yet: the popup opens and holds the next one back for ten days.
		StudioInitializerBehaviour studio = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
		Assert.True(studio.SongRatingPopUpCanvas.gameObject.activeSelf);
		Assert.True(DateTime.UtcNow.AddDays(9) < AccessManager.ParseDate(PlayerPrefs.GetString("SongRateAllowDate")));
		// The pointer is let go over the fourth star, then over the right half of the third: three and a half stars are sent and stored.
		SongReviewPopUpBehaviour popup = studio.SongRatingPopUpCanvas.GetComponent<SongReviewPopUpBehaviour>();
		foreach ((float x, string shown) in new[] { (100f, "4/5"), (60f, "3.5/5") })
		{
			Input.mousePosition = popup.StarMask.TransformPoint(new Vector3(x, 0, 0));
			popup.OnPointerUp();
			Assert.Equal(shown, popup.StarsText.text);
		}
		popup.OnSubmitClick();
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt("RatedSongWithId76489") == 1));
		Rating rating = run.Store.Read(s => s.Ratings.Single());
		Assert.Equal(("rita@example.com", 76489, 3.5), (rating.Email, rating.SongId, rating.Value));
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
		RitaOwns(run, 76489); // its part is on the visual piano: the tablet guide's pages tell of the visual instrument (without one, it is a single page)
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
		RitaOwns(run, 76489);
		run.Store.Update(s => s.Ratings.Add(new Rating { Email = "rita@example.com", SongId = 76489, Value = 4, Date = Store.Now }));
		PlayFiveSessions(run, 76489);
		OpenInStudio(run, 76489, started: true);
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
		StudioInitializerBehaviour studio = OpenFromFolder(run);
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

	/// <summary>An earlier start: Rita's subscription was active, and Minuet in G was taken with it and downloaded.</summary>
	private static void SubscribedStart(string root)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		RitaOwnsBoth(run, bySubscription: true);
		NoExceptions(run);
	}

	private static void NextInFolderNeedsSubscription(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		run.Store.Update(s => s.Accounts.Single(a => a.Email == RitaEmail).Subscription.Expires = DateTime.UtcNow.AddDays(-1).ToString(Store.DateFormat));
		StartInShop(run);
		StudioInitializerBehaviour studio = OpenFromFolder(run, started: true);
		// Minuet is the only neighbour and, its subscription over, it is not playable: no next button.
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
	/// Rita signed in, owning Ode to Joy (free) and Minuet in G, bought or (bySubscription) taken by her active subscription; the app started, its auto-sync
	/// imports them and their clicks in My Scores download them.
	/// </summary>
	private static void RitaOwnsBoth(MelvotraRun run, bool bySubscription)
	{
		Account rita = Rita();
		if (bySubscription) rita.Subscription = new Subscription { Expires = DateTime.UtcNow.AddDays(20).ToString(Store.DateFormat), Platform = "web", BeenSubscribed = true };
		SignIn(run, rita, s =>
		{
			OwnScore(s, RitaEmail, 76489);
			OwnScore(s, RitaEmail, 80101, bySubscription);
		});
		StartInShop(run);
		if (bySubscription) Until(run, () => AccessManager.Instance.Subscription.IsSubscriptionActive);
		DownloadScore(run, 76489);
		DownloadScore(run, 80101);
	}

	/// <summary>
	/// Rita with both scores (unless started: RitaOwnsBoth with Minuet bought). In My Scores' settings she makes the folder Lessons with both, opens it, switches
	/// its auto-play on in its settings (autoplay), and opens Ode to Joy by its row's play button; runs the app until the studio is up.
	/// </summary>
	private static StudioInitializerBehaviour OpenFromFolder(MelvotraRun run, bool started = false, bool autoplay = false)
	{
		if (!started) RitaOwnsBoth(run, bySubscription: false);
		MyCabinetMenuBehaviour scores = BasicObjects.Instance.ScreenManager.Scores;
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		scores.OnOpenMyScoresSettings();
		scores.MyScoresSettingsPanel.OnCreateFolderClick();
		var create = (CreateFolderPanelBehaviour)folders.CreateFolderPanel;
		create.FolderNameIF.text = "Lessons";
		create.OnConfirmedHandler();
		Until(run, () => folders.AddToFolderPanel.IsOpened);
		foreach (UnityEngine.UI.Toggle line in folders.AddToFolderPanel.Content.GetComponentsInChildren<UnityEngine.UI.Toggle>())
		{
			line.isOn = true;
		}
		folders.AddToFolderPanel.OnAddClick();
		Until(run, () => run.Store.Read(s => s.Folders.Any(f => f.Name == "Lessons" && f.ScoreIds.SequenceEqual(new[] { 76489, 80101 }))));
		folders.OpenFolder("Lessons");
		if (autoplay)
		{
			folders.ViewFolderMenu.OpenSettingMenu();
			((FolderSettingsMenuBehaviour)folders.ViewFolderMenu.SettingsMenu).AutoplayToggleLine.AdvancedToggle.NativeToggle.isOn = true;
		}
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
	private static Account Rita() => new Account { Id = 90, Email = RitaEmail, Name = "Rita", InstrumentId = 42, LevelId = 1, Created = Store.Now };

	private const string RitaEmail = "rita@example.com";

	/// <summary>Rita signed in, owning the catalogue score on the server: the start's auto-sync imports it into My Scores.</summary>
	private static void RitaOwns(MelvotraRun run, int songId) => SignIn(run, Rita(), s => OwnScore(s, RitaEmail, songId));

	/// <summary>
	/// Starts the app (unless started) and downloads the score imported into My Scores , then opens it as its play button
	/// does, and runs the app until the studio is up; a first visit's play guide (which holds the keys back) is left by its exit button.
	/// </summary>
	private static StudioPlayerBehaviour OpenInStudio(MelvotraRun run, int songId, bool started = false)
	{
		if (!started)
		{
			StartInShop(run);
			DownloadScore(run, songId);
		}
		int studios = run.Log.Count(l => l.StartsWith("Scene loaded: Studio"));
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(songId);
		Assert.True(run.RunUntil(() => StudioPlayerBehaviour.Instance != null && run.Log.Count(l => l.StartsWith("Scene loaded: Studio")) > studios, 40), string.Join("\n", run.Exceptions));
		run.RunFor(2);
		NoExceptions(run);
		if (StudioPlayerBehaviour.Instance.GuidePopUp.gameObject.activeSelf)
			StudioPlayerBehaviour.Instance.GuidePopUp.GetComponent<GuidePlayPhoneBehaviour>().ExitButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		return StudioPlayerBehaviour.Instance;
	}

	/// <summary>Goes back to the shop by the studio's button and runs the app until the shop is up again.</summary>
	private static void BackToShop(MelvotraRun run)
	{
		int shops = run.Log.Count(l => l == "Scene loaded: ShopRedesign");
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
		Until(run, () => run.ShopIsUp && run.Log.Count(l => l == "Scene loaded: ShopRedesign") > shops);
	}

	/// <summary>
	/// Starts the app and, in five studio sessions, opens the stored song, plays it with space past the play time that counts a session for its review
	/// (the score's end time, shorter than three minutes), pauses and goes back to the shop: the song's next opening is its rating check's.
	/// </summary>
	private static void PlayFiveSessions(MelvotraRun run, int songId)
	{
		StartInShop(run);
		DownloadScore(run, songId);
		for (int session = 1; session <= 5; session++)
		{
			StudioPlayerBehaviour player = OpenInStudio(run, songId, started: true);
			Input.ReleaseKey(KeyCode.Space);
			Until(run, () => player.IsPlaying);
			run.RunFor(player.CurrentScore.Measures.Last().TimeEnd);
			Input.ReleaseKey(KeyCode.Space);
			Until(run, () => !player.IsPlaying);
			Assert.Equal(session, PlayerPrefs.GetInt("NumberOfOpeningsForSongWithId" + songId));
			BackToShop(run);
		}
	}
}
