using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WebService;
using Xunit;
using static MelvotraRun;
using Sheet = Melvotra.Model.Studio.AnnotationSheet;

public class AnnotationsTests
{
	[Fact]
	public void ClosingTheAnnotationMenuUploadsTheSheetAndKeepsTheServersIdInTheStoredScore() => FreshApp.Run(GetType(), nameof(SaveSyncsTheSheet));

	[Fact]
	public void OpeningAScorePullsTheServersSheetsAndDeletingOneRemovesItOnTheServer() => FreshApp.Run(GetType(), nameof(OpenSyncAndDelete));

	[Fact]
	public void PrintingASubscriptionScoreTakesOnePrintAndWritesThePagesWithTheSheetsAnnotations() => FreshApp.Run(GetType(), nameof(PrintWithAnnotations));

	[Fact]
	public void PrintingPastTheMonthsAllowanceIsRefusedAndAReprintWaitsForConfirmation() => FreshApp.Run(GetType(), nameof(PrintingLimits));

	[Fact]
	public void TheNewPlayerSceneBakesTheSheetsStampsIntoTheScoreLinesAndStoresTheBakesMetadata() => FreshApp.Run(GetType(), nameof(BakeInNewPlayer));

	[Fact]
	public void CreatingASheetCopiesTheShownStampsStoresItLocallyAndOpensTheAnnotationMenu() => FreshApp.Run(GetType(), nameof(CreateSheet));

	[Fact]
	public void EditsAndDeletionsMadeOfflineAreQueuedAndReachTheServerAtTheNextOpen() => FreshApp.Run(GetType(), nameof(OfflineEditsReplayed));

	[Fact]
	public void DrawingAStrokeWithThePointerAddsALineThatEraseRemovesAndUndoBringsBack() => FreshApp.Run(GetType(), nameof(DrawEraseAndUndo));

	[Fact]
	public void ClickingTheScoreInTextModeAndSavingTheTypedTextAddsATextAnnotation() => FreshApp.Run(GetType(), nameof(AddTextAnnotation));

	[Fact]
	public void AddingANoteInCommentBoxModeAddsTheNextNumberedCommentBox() => FreshApp.Run(GetType(), nameof(AddCommentBox));

	const string Email = "ann@example.com";
	const int SongId = 76489, ScoreId = 5001;

	private static void CreateSheet()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		AnnotationsManagerBehaviour manager = OpenBench(run, bySubscription: false);
		// A stamp shown on the score (without a sheet) is copied into the new sheet.
		manager.currentAnnotations.Add(new Annotation(3, new Vector2(300, -120)));
		manager.currentAnnotationBehaviours.Add(null);

		manager.AnnotationSheetName.text = "Fingering";
		manager.OnCreateAnnotationSheetSaveButtonClick(Blank<PopUpCanvasBackgroundButton>(typeof(Canvas)).gameObject);
		Until(run, () => manager.StudioMenu.CurrentState == STUDIO_MENUS.Main);

		Sheet sheet = manager.CurrentScore.AnnotationSheets.Single();
		Assert.Equal(("Fingering", 0, "Fingering"), (sheet.Name.Get(), manager.CurrentAnnotationSheetId, manager.SelectedAnnotationsText.text));
		Assert.Equal(new Vector2(300, -120), sheet.Annotations.Single().Position);
		XMLAnnotationSheet local = ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets.Single();
		Assert.Equal(("Fingering", 0, 300f), (local.Name.Get(), local.ServerId, local.Annotations.Single().PositionX));
		Assert.Contains(manager.StudioInitializer.ChooseAnnotationsContainer.GetComponentsInChildren<ChooseInPopUpButtonBehaviour>(true), b => b.NameTxt.text == "Fingering");

		NoExceptions(run);
	}

	private static void SaveSyncsTheSheet()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		AnnotationsManagerBehaviour manager = OpenBench(run, bySubscription: false);
		Sheet sheet = new Sheet(0, Term("Fingering"), false, "", "", 0, "2026-01-01 10:00:00");
		sheet.AddAnnotation(new Annotation(3, new Vector2(300, -120)));
		sheet.AddTextAnnotation(new TextAnnotation("dolce", new Vector2(100, -50), 40, Color.red));
		manager.CurrentScore.AnnotationSheets.Add(sheet);
		manager.CurrentAnnotationSheetId = 0;

		manager.StudioMenu.OnSelectMenu(0);
		Until(run, () => sheet.ServerId > 0 && !AnnotationSynchronizerBehaviour.Instance.NeedPreloader);

		WebService.AnnotationSheet stored = run.Store.Read(s => s.AnnotationSheets.Single());
		Assert.Equal((sheet.ServerId, Email, ScoreId, "Fingering"), (stored.Id, stored.Owner, stored.ScoreId, stored.Name));
		Assert.Contains("\"i\":\"3\",\"x\":\"150\",\"y\":\"-60\"", stored.Data);
		Assert.Contains("\"t\":\"dolce\"", stored.Data);
		Assert.Equal(stored.LastSynchDate, sheet.LastEditDate);
		// The score's stored data now holds the sheet with the server's id.
		XMLAnnotationSheet local = ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets.Single();
		Assert.Equal(stored.Id, local.ServerId);
		Assert.Equal(300f, local.Annotations.Single().PositionX);
		NoExceptions(run);
	}

	private static void OpenSyncAndDelete()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		string data = "{\"name\":\"From the web\",\"annotations\":[{\"i\":\"7\",\"x\":\"40\",\"y\":\"-25\"}],\"lines\":[],\"texts\":[],\"commentBoxes\":[{\"x\":\"10\",\"y\":\"-10\",\"n\":\"1\",\"t\":\"Bar 4\",\"d\":\"slower\",\"e\":\"01.01.2026 10:00\",\"s\":\"12\",\"r\":\"0\",\"g\":\"0\",\"b\":\"0\",\"a\":\"1\",\"ts\":\"14\",\"tr\":\"0\",\"tg\":\"0\",\"tb\":\"0\",\"ta\":\"1\",\"w\":\"150\"}]}";
		run.Store.Update(s =>
		{
			s.AnnotationSheets.Add(new WebService.AnnotationSheet { Id = 900, Owner = Email, ScoreId = ScoreId, Name = "From the web", Data = data, LastSynchDate = "2026-02-02 09:00:00" });
			s.AnnotationSheets.Add(new WebService.AnnotationSheet { Id = 901, Owner = "bob@example.com", ScoreId = ScoreId, Name = "Bob's", Data = data, LastSynchDate = "2026-02-02 09:00:00" });
		});
		AnnotationsManagerBehaviour manager = OpenBench(run, bySubscription: false);

		AnnotationSynchronizerBehaviour.Instance.ScoreOpenSynch(ScoreId);
		Until(run, () => manager.CurrentScore.AnnotationSheets.Count > 0 && !AnnotationSynchronizerBehaviour.Instance.NeedPreloader);
		Sheet sheet = manager.CurrentScore.AnnotationSheets.Single(); // Bob's sheet is not shared with this account
		Assert.Equal((900, "From the web", "2026-02-02 09:00:00"), (sheet.ServerId, sheet.Name.Get(), sheet.LastEditDate));
		Assert.Equal(new Vector2(80, -50), sheet.Annotations.Single().Position);
		Assert.Equal(("Bar 4", "slower", 300f), (sheet.CommentBoxes.Single().Title, sheet.CommentBoxes.Single().Description, sheet.CommentBoxes.Single().Width));
		Assert.Equal(900, ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets.Single().ServerId);

		AnnotationSynchronizerBehaviour.Instance.DeleteSheetSynch(sheet.ServerId, false);
		Until(run, () => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iDeleteAnnotationSheet -> 200"));
		Assert.True(run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 900).Deleted));
		Assert.False(run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 901).Deleted));
		NoExceptions(run);
	}

	private static void OfflineEditsReplayed()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		string Data(string name) => "{\"name\":\"" + name + "\",\"annotations\":[],\"lines\":[],\"texts\":[],\"commentBoxes\":[]}";
		run.Store.Update(s =>
		{
			s.AnnotationSheets.Add(new WebService.AnnotationSheet { Id = 900, Owner = Email, ScoreId = ScoreId, Name = "Kept", Data = Data("Kept"), LastSynchDate = "2026-02-02 09:00:00" });
			s.AnnotationSheets.Add(new WebService.AnnotationSheet { Id = 901, Owner = Email, ScoreId = ScoreId, Name = "Dropped", Data = Data("Dropped"), LastSynchDate = "2026-02-02 09:00:00" });
		});
		AnnotationsManagerBehaviour manager = OpenBench(run, bySubscription: false);
		Sheet kept = new Sheet(900, Term("Kept"), false, "", "", 0, "2026-02-02 09:00:00");
		manager.CurrentScore.AnnotationSheets.Add(kept);
		manager.CurrentAnnotationSheetId = 0;

		// Offline: a stamp is added and the menu closed, and the other sheet is deleted.
		NetworkManagerBehaviour.Instance.IsInternetAvailable = false;
		kept.AddAnnotation(new Annotation(3, new Vector2(300, -120)));
		manager.StudioMenu.OnSelectMenu(0);
		AnnotationSynchronizerBehaviour.Instance.DeleteSheetSynch(901, false);
		Assert.Equal(("900|", "901|"), (PlayerPrefs.GetString("OfflineModifiedScoreIds"), PlayerPrefs.GetString("OfflineDeletedScoreIds")));
		Assert.DoesNotContain(run.Requests, r => r.Contains("iSetAnnotationSheet") || r.Contains("iDeleteAnnotationSheet"));

		// Back online, opening the score replays both.
		NetworkManagerBehaviour.Instance.IsInternetAvailable = true;
		AnnotationSynchronizerBehaviour.Instance.ScoreOpenSynch(ScoreId);
		Until(run, () => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iGetQuickAnnotationSheets -> 200") && !AnnotationSynchronizerBehaviour.Instance.NeedPreloader);
		Assert.True(run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 901).Deleted));
		Assert.Contains("\"i\":\"3\",\"x\":\"150\",\"y\":\"-60\"", run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 900).Data));
		Assert.Equal(run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 900).LastSynchDate), kept.LastEditDate);
		Assert.Equal(("", ""), (PlayerPrefs.GetString("OfflineModifiedScoreIds"), PlayerPrefs.GetString("OfflineDeletedScoreIds")));
		NoExceptions(run);
	}

	private static void PrintWithAnnotations()
	{
		using MelvotraRun run = SignedIn(subscribed: true);
		AnnotationsManagerBehaviour manager = OpenBench(run, bySubscription: true);
		Sheet sheet = new Sheet(0, Term("Mine"), false, "", "", 0, "2026-01-01 10:00:00");
		sheet.AddAnnotation(new Annotation(3, new Vector2(300, 100)));
		sheet.AddTextAnnotation(new TextAnnotation("dolce", new Vector2(100, 50), 40, Color.red));
		manager.CurrentScore.AnnotationSheets.Add(sheet);
		manager.CurrentAnnotationSheetId = 0;

		UnityEngine.Object.FindObjectOfType<PrintingManagerBehaviour>().OnPrintButtonClick();
		Until(run, () => Application.OpenedURLs.Any(u => u.EndsWith(".html")));

		string html = Application.OpenedURLs.Last().Substring("file://".Length);
		Assert.Equal(Path.Combine(FileUtils.GetRootAddress(), "Print"), Path.GetDirectoryName(html));
		string page = File.ReadAllText(html);
		string guid = Path.GetFileNameWithoutExtension(html);
		Assert.Contains("<title>Ode to Joy</title>", page);
		Assert.Contains("<img src=\"" + guid + "0.jpg\"", page);
		Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(html), guid + "0.jpg")));
		Printing print = run.Store.Read(s => s.Printings.Single());
		Assert.Equal((Email, ScoreId, SongId, false), (print.Email, print.ScoreId, print.PostId, print.Paid));
		NoExceptions(run);
	}

	private static void PrintingLimits()
	{
		using MelvotraRun run = SignedIn(subscribed: true);
		run.Store.Update(s =>
		{
			s.MonthlyPrintings = 2;
			s.Printings.Add(new Printing { Email = Email, ScoreId = ScoreId, PostId = SongId, Date = Store.Now });
		});
		OpenBench(run, bySubscription: true);
		PrintingManagerBehaviour printing = UnityEngine.Object.FindObjectOfType<PrintingManagerBehaviour>();

		// Printed before: the app asks first; confirming takes the month's second print.
		printing.OnPrintButtonClick();
		Until(run, () => printing.PrintingConfirmationCanvas.gameObject.activeSelf);
		Assert.Contains("1 printings left", printing.PrintingConfirmationText.text);
		Assert.Empty(Application.OpenedURLs);
		printing.OnPrintConfirmationClicked();
		Until(run, () => Application.OpenedURLs.Count == 1);
		Assert.Equal(2, run.Store.Read(s => s.Printings.Count));

		// The allowance is used up: no print, the extra pack is offered at the server's price.
		printing.OnPrintButtonClick();
		Until(run, () => printing.ExtraPrintingsPopUp.gameObject.activeSelf);
		Assert.Equal("4.99", printing.ExtraPrintingsPopUp.GetComponent<StudioNotesButtonPopUpBehaviour>().BigPinkText.text);
		run.RunFor(2);
		Assert.Equal("You have used all your printings.", BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>().MainText.text);
		Assert.Single(Application.OpenedURLs);
		Assert.Equal(2, run.Store.Read(s => s.Printings.Count));
		NoExceptions(run);
	}

	private static void BakeInNewPlayer()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		StoreScore(new XMLAnnotationSheet(0, Term("Mine"), false, "", "", 0, "2026-01-01 10:00:00",
			new List<XMLAnnotation> { new XMLAnnotation(3, 4, 1) }, new List<XMLLine>(), new List<XMLTextAnnotation>(), new List<XMLCommentBox>()));
		// The scene's baker names the piece and instrument in its inspector fields.
		SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (scene.name != "NewSheetRendering") return;
			Melvotra.ScorePlayer.Debug.DebugScoreBaker baker = UnityEngine.Object.FindObjectOfType<Melvotra.ScorePlayer.Debug.DebugScoreBaker>();
			typeof(Melvotra.ScorePlayer.Debug.DebugScoreBaker).GetField("_pieceId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(baker, SongId);
			typeof(Melvotra.ScorePlayer.Debug.DebugScoreBaker).GetField("_instrument", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(baker, "Piano");
		};
		SceneManager.LoadScene("NewSheetRendering");
		string Metadata() => Directory.GetFiles(FileUtils.GetRootAddress(), "baked_annotations_metadata.xml", SearchOption.AllDirectories).SingleOrDefault();
		Until(run, () => Metadata() != null && new FileInfo(Metadata()).Length > 0);
		run.RunFor(1);

		Melvotra.ScorePlayer.Storage.BakedAnnotationsMetadata metadata = FileUtils.LoadXmlFile<Melvotra.ScorePlayer.Storage.BakedAnnotationsMetadata>(Metadata());
		Sheet sheet = StudioDataHolderBehaviour.Instance.CurrentScore.AnnotationSheets.Single();
		Assert.Equal(sheet.GetAnnotationsHash(AnnotationTypeFlags.Bakeable), metadata.AnnotationsHash);
		Assert.Equal(new[] { "line0.png" }, metadata.ContainedAnnotations);
		Texture2D baked = new Texture2D(2, 2);
		Assert.True(baked.LoadImage(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Metadata()), "line0.png"))));
		Assert.Equal((8, 2), (baked.width, baked.height));
		NoExceptions(run);
	}

	private static void DrawEraseAndUndo()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		AnnotationsManagerBehaviour manager = EditingBench(run);
		StudioMenuBehaviour menu = manager.StudioMenu;
		menu.DrawToggleGroup = ColorToggles(Color.red);
		menu.DrawWidthSlider = Blank<Slider>();
		(menu.DrawWidthSlider.maxValue, menu.DrawWidthSlider.value) = (20, 6);
		menu.OnSelectMenu((int)STUDIO_MENUS.Draw);

		// A stroke: press, drag right, release.
		VectorDrawerBehaviour drawer = menu.VectorDrawer;
		Input.mousePosition = new Vector3(100, 300);
		Input.PressMouseButton(0);
		drawer.OnPointerDown();
		run.RunFor(0.1f);
		foreach (float x in new[] { 140f, 180f })
		{
			Input.mousePosition = new Vector3(x, 300);
			drawer.OnDrad();
			run.RunFor(0.1f);
		}
		Input.ReleaseMouseButton(0);
		drawer.OnPointerUp();
		run.RunFor(0.5f);

		Melvotra.Model.Studio.Line line = manager.currentLines.Single();
		Assert.Equal((Color.red, 6f, 4), (line.LineColor, line.LineWidth, line.Points.Count));
		Assert.True(line.Points.Last().x > line.Points.First().x);

		// Erase: the score view (a viewport of 1080) is swiped as StudioPlayerBehaviour's swipe does, which shows the line's object,
		// and the pointer held down passes over it.
		menu.OnStartErase();
		manager.ScoresScroller.sizeDelta = new Vector2(1920, 1080);
		manager.UpdateAnnotationsForSwipe();
		Until(run, () => manager.currentLineBehaviours.Single() != null);
		Input.PressMouseButton(0);
		manager.currentLineBehaviours.Single().OnPointerEnter();
		Input.ReleaseMouseButton(0);
		run.RunFor(0.1f);
		Assert.Empty(manager.currentLines);

		// Undo brings the erased line back, and the sheet keeps it.
		menu.OnUndoButtonClick();
		manager.SaveAnnotationChanges();
		Melvotra.Model.Studio.Line kept = manager.CurrentScore.AnnotationSheets[0].Lines.Single();
		Assert.Equal((line.Position, Color.red, 6f, line.Points), (kept.Position, kept.LineColor, kept.LineWidth, kept.Points));
		NoExceptions(run);
	}

	private static void AddTextAnnotation()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		AnnotationsManagerBehaviour manager = EditingBench(run);
		StudioMenuBehaviour menu = manager.StudioMenu;
		menu.TextToggleGroup = ColorToggles(Color.blue);
		menu.TextFontSizeSlider = Blank<Slider>();
		(menu.TextFontSizeSlider.maxValue, menu.TextFontSizeSlider.value) = (60, 30);
		menu.OnSelectMenu((int)STUDIO_MENUS.Text);

		// A click on the score opens the text field there; the text is typed and saved.
		TextAnnotationCreatorBehaviour creator = menu.TextAnnotationCreator;
		Input.mousePosition = new Vector3(200, 400);
		Input.PressMouseButton(0);
		creator.OnPointerDown();
		run.RunFor(0.1f);
		Input.ReleaseMouseButton(0);
		creator.OnPointerUp();
		run.RunFor(0.1f);
		TextAnnotationCreationBehaviour field = creator.GetComponentInChildren<TextAnnotationCreationBehaviour>(true);
		field.MyInputField.text = "dolce";
		field.OnInputFieldValueChanged();
		run.RunFor(0.1f);
		field.OnSaveButtonClick();
		run.RunFor(0.5f);

		TextAnnotation text = manager.currentTextAnnotations.Single();
		Assert.Equal(("dolce", 30, Color.blue), (text.Text, text.FontSize, text.TextColor));
		manager.SaveAnnotationChanges();
		Assert.Equal("dolce", manager.CurrentScore.AnnotationSheets[0].TextAnnotations.Single().Text);
		NoExceptions(run);
	}

	private static void AddCommentBox()
	{
		using MelvotraRun run = SignedIn(subscribed: false);
		AnnotationsManagerBehaviour manager = EditingBench(run);
		StudioMenuBehaviour menu = manager.StudioMenu;
		CommentBoxPanelBehaviour panel = menu.CommentBoxPanel.GetComponent<CommentBoxPanelBehaviour>();
		menu.OnSelectMenu((int)STUDIO_MENUS.CommentBox);

		panel.OnAddNoteButtonClick();
		panel.OnAddNoteButtonClick();
		run.RunFor(0.5f);

		Assert.Equal(new[] { 1, 2 }, manager.currentCommentBoxes.Select(c => c.NumericTitle));
		CommentBox box = manager.currentCommentBoxes[0];
		Assert.Equal((panel.GetTitleFS(), panel.GetDescriptionFS(), Color.black, Color.gray), (box.TitleFontSize, box.FontSize, box.TitleTextColor, box.TextColor));
		manager.SaveAnnotationChanges();
		Assert.Equal(new[] { 1, 2 }, manager.CurrentScore.AnnotationSheets[0].CommentBoxes.Select(c => c.NumericTitle));
		NoExceptions(run);
	}

	// ----- helpers -----

	/// <summary>The bench in the studio's scroll mode, with an empty sheet of Ann's selected and the annotation menu open.</summary>
	private static AnnotationsManagerBehaviour EditingBench(MelvotraRun run)
	{
		AnnotationsManagerBehaviour manager = OpenBench(run, bySubscription: false);
		StudioInitializerBehaviour.PPagingOn = false;
		manager.CurrentScore.AnnotationSheets.Add(new Sheet(0, Term("Mine"), false, "", "", 0, "2026-01-01 10:00:00"));
		manager.CurrentAnnotationSheetId = 0;
		BasicObjects.Instance.StudioMenu = manager.StudioMenu;
		// The studio's player under the score, there for the tools to find (its accompaniment button has a caption; playback is not run),
		// and the drawing and text surfaces, shown.
		StudioPlayerBehaviour player = manager.StudioInitializer.StudioPlayer;
		Text caption = Root<Text>();
		caption.transform.SetParent(player.ChooseAccompanimentButton.transform, false);
		player.ChooseAccompanimentButton.gameObject.SetActive(true);
		player.enabled = false;
		player.gameObject.SetActive(true);
		manager.StudioMenu.VectorDrawer.gameObject.SetActive(true);
		manager.StudioMenu.TextAnnotationCreator.gameObject.SetActive(true);
		// The studio's prefabs of a stroke (its line and hit area) and of the text field, and its event system.
		LineBehaviour line = new GameObject("Line", typeof(RectTransform), typeof(LineRenderer), typeof(RawImage)).AddComponent<LineBehaviour>();
		line.transform.SetParent(Blank<RawImage>().transform, false);
		VectorDrawerBehaviour drawer = manager.StudioMenu.VectorDrawer;
		(drawer.StudioMenu, drawer.AnnotationManager, drawer.LinePrefab, manager.LinePrefab) = (manager.StudioMenu, manager, line, line);
		TextAnnotationCreationBehaviour field = Blank<TextAnnotationCreationBehaviour>();
		(field.MyInputField, field.MyVisibleText) = (Child<InputField>(field.transform).GetComponent<InputField>(), Child<Text>(field.transform).GetComponent<Text>());
		TextAnnotationCreatorBehaviour creator = manager.StudioMenu.TextAnnotationCreator;
		(creator.AnnotationsManager, creator.StudioMenu, creator.TextAnnotationCreationPrefab) = (manager, manager.StudioMenu, field);
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		// The comment box panel: font sizes, colours (black titles, grey descriptions) and its font holders.
		CommentBoxPanelBehaviour panel = Blank<CommentBoxPanelBehaviour>();
		(panel.StudioMenu, panel.TextAnnotationCreator, panel.TitleFS, panel.DescriptionFS) = (manager.StudioMenu, creator, Blank<Slider>(), Blank<Slider>());
		(panel.TitleFontHolder, panel.DescriptionFontHolder) = (Blank<RawImage>().GetComponent<RectTransform>(), Blank<RawImage>().GetComponent<RectTransform>());
		(panel.TitleC, panel.DescriptionC) = (ColorToggles(Color.black), ColorToggles(Color.gray));
		(panel.TitleColorToggles, panel.DescriptionColorToggles) = (panel.TitleC.ActiveToggles().ToArray(), panel.DescriptionC.ActiveToggles().ToArray());
		manager.StudioMenu.CommentBoxPanel = panel.GetComponent<RectTransform>();
		creator.CommentBoxPanel = panel;
		manager.StudioMenu.OnSelectMenu((int)STUDIO_MENUS.Main);
		run.RunFor(0.5f);
		return manager;
	}

	/// <summary>A toggle group with one colour toggle on.</summary>
	private static ToggleGroup ColorToggles(Color color)
	{
		ToggleGroup group = Root<ToggleGroup>();
		Toggle toggle = Root<Toggle>();
		toggle.gameObject.AddComponent<ColorToggleBehaviour>();
		toggle.GetComponent<ColorToggleBehaviour>().Image = Blank<Image>();
		toggle.GetComponent<ColorToggleBehaviour>().Image.color = color;
		toggle.group = group;
		toggle.isOn = true;
		return group;
	}

	/// <summary>Starts the app signed in as Email (with an active paid subscription or none) and waits for the shop.</summary>
	private static MelvotraRun SignedIn(bool subscribed)
	{
		MelvotraRun run = new MelvotraRun();
		Account a = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 42, LevelId = 2, Created = Store.Now };
		if (subscribed) a.Subscription = new Subscription { Expires = DateTime.UtcNow.AddDays(20).ToString(Store.DateFormat), Platform = "stripe", BeenSubscribed = true };
		a.Purchases.Add(new Purchase { SongId = SongId, Date = Store.Now, BySubscription = subscribed });
		SignIn(run, a);
		StartInShop(run, () => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iGetFullSubscriptionStatus -> 200")
			&& NetworkManagerBehaviour.Instance.IsInternetAvailable);
		return run;
	}

	/// <summary>
	/// The song's stored files (StudioData.xml with one level of one score line, the line image), the song made current and its
	/// score preloaded by the app's own code, then the studio's annotation and printing objects in a scene of their own.
	/// </summary>
	private static AnnotationsManagerBehaviour OpenBench(MelvotraRun run, bool bySubscription)
	{
		XMLStudioData data = StoreScore();
		ProductDownloaderBehaviour downloader = ProductDownloaderBehaviour.Instance;
		downloader.LoadSong(SongId, bySubscription, 42);
		bool loaded = false;
		downloader.StartCoroutine(Then(downloader.PreloadLocalScoreCoroutine(data, 0), () => loaded = true));
		Until(run, () => loaded);

		SceneManager.RegisterScene("AnnotationsBench", Bench);
		SceneManager.LoadScene("AnnotationsBench");
		run.RunFor(1);
		BasicObjects.Instance.ScreenManager = null; // the studio has no shop screens: its alerts go to its own popup
		AnnotationsManagerBehaviour manager = AnnotationsManagerBehaviour.Instance;
		manager.CurrentScore = manager.StudioInitializer.CurrentScore = StudioDataHolderBehaviour.Instance.CurrentScore;
		manager.CurrentAnnotationSheetId = manager.CurrentScore.AnnotationSheets.Count; // "without annotations", as the studio starts with no sheet
		return manager;
	}

	/// <summary>The song's stored files: StudioData.xml with one level (one score line, its timing file, the given sheets) and the line image.</summary>
	private static XMLStudioData StoreScore(params XMLAnnotationSheet[] sheets)
	{
		string line = Path.Combine(SongId.ToString(), "line0.png");
		Directory.CreateDirectory(Path.Combine(FileUtils.GetRootAddress(), SongId.ToString()));
		File.WriteAllBytes(Path.Combine(FileUtils.GetRootAddress(), line), new Texture2D(8, 2).EncodeToPNG());
		// The timing file: one 4/4 measure at 120 beats a minute with one note.
		File.WriteAllText(Path.Combine(FileUtils.GetRootAddress(), SongId.ToString(), "timing.xml"),
			"<score tempo=\"120\"><parts><score-part id=\"1\" name=\"Part 1\"/></parts><measure begin=\"0\" end=\"2\" beginX=\"0\" width=\"200\">"
			+ "<attributes part=\"1\" beats=\"4\" beatType=\"4\"/><note timing=\"0\" pos=\"10\"/><visualNote part=\"1\" staff=\"1\" keyCode=\"64\" step=\"E\" octave=\"4\" pos=\"10\" timing=\"0\" duration=\"2\" voice=\"1\" tied=\"0\"/></measure></score>");
		XMLStudioData data = new XMLStudioData(Term("Ode to Joy"), Term("Ludwig van Beethoven"), "", -1);
		data.AddScore(new XMLScore(ScoreId, Term("Ode to Joy"), 4, 0, 1, -1, -1, Path.Combine(SongId.ToString(), "timing.xml"), 1536, new List<float> { 384 }, new List<string> { line },
			new List<XMLAccompaniment>(), sheets.ToList(), 0, null));
		ProductDownloaderBehaviour.SaveXmlStudioDataFromSongWithId(data, SongId);
		return data;
	}

	private static void Bench()
	{
		Root<BasicObjects>();
		DefaultStudioPopupBehaviour alert = Blank<DefaultStudioPopupBehaviour>(typeof(Canvas));
		Root<PopupInitializerBehaviour>().DefaultStudioPopup = alert.GetComponent<Canvas>();
		(alert.ButtonWhiteCaption, alert.ButtonPinkCaption) = (Label("OK"), Label("OK"));
		AnnotationsManagerBehaviour manager = Root<AnnotationsManagerBehaviour>();
		// The studio's sheet list (a popup of rows, a prefab with its labels) and its menu bar.
		StudioInitializerBehaviour studio = manager.StudioInitializer = Blank<StudioInitializerBehaviour>();
		studio.ChooseInPopUpButtonPrefab = Blank<Button>(typeof(ChooseInPopUpButtonBehaviour));
		ChooseInPopUpButtonBehaviour row = studio.ChooseInPopUpButtonPrefab.GetComponent<ChooseInPopUpButtonBehaviour>();
		(row.DeleteButton, row.ShareButton, row.CopyButton) = (Child<Button>(row.transform), Child<Button>(row.transform), Child<Button>(row.transform));
		(row.NameTxt, row.ShareEmailTxt) = (Child<Text>(row.transform).GetComponent<Text>(), Child<Text>(row.transform).GetComponent<Text>());
		studio.ChooseAnnotationsScrollView = Blank<ScrollRect>().GetComponent<RectTransform>();
		manager.StudioMenu = Blank<StudioMenuBehaviour>();
		// The drawing and text surfaces over the score.
		manager.StudioMenu.VectorDrawer = Blank<VectorDrawerBehaviour>(typeof(RawImage));
		manager.StudioMenu.TextAnnotationCreator = Blank<TextAnnotationCreatorBehaviour>(typeof(RawImage));
		AnnotationCreationBehaviour stamp = Blank<AnnotationCreationBehaviour>(typeof(Image));
		stamp.ImageId = 3;
		stamp.GetComponent<Image>().sprite = Sprite.Create(new Texture2D(40, 60), new Rect(0, 0, 40, 60), new Vector2(0.5f, 0.5f));
		manager.AnnotationCreationsOnPanel = new[] { stamp };
		PrintingManagerBehaviour printing = Root<PrintingManagerBehaviour>();
		printing.AnnotationsManager = manager;
		printing.ExtraPrintingsPopUp = Blank<Canvas>(typeof(StudioNotesButtonPopUpBehaviour));
		StudioNotesButtonPopUpBehaviour extra = printing.ExtraPrintingsPopUp.GetComponent<StudioNotesButtonPopUpBehaviour>();
		// The pack popup's captions are translated labels.
		(extra.Title, extra.MainText, extra.BigPinkText, extra.SmallBlackText, extra.ButtonCaptionText) = (Label("Print access"), Label("Buy 4 more printings"), Blank<Text>(), Label("4 printings"), Label("Buy"));
		PrintContainerBehaviour container = Root<PrintContainerBehaviour>();
		container.ImagePrefab = Blank<RawImage>().GetComponent<RectTransform>();
		container.AnnotationPrefab = Blank<RawImage>().GetComponent<RectTransform>();
		container.LinePrefab = Blank<LineBehaviour>().GetComponent<RectTransform>();
		container.TextAnnotationPrefab = Blank<TextAnnotationBehaviour>().GetComponent<RectTransform>();
		container.PrintCanvas = Blank<Canvas>(typeof(CanvasScaler));
	}

	/// <summary>A VocabularyTerm of Melvotra's (the test project also sees the launcher's class of that name).</summary>
	private static dynamic Term(string text) => Activator.CreateInstance(typeof(XMLStudioData).GetField(nameof(XMLStudioData.SongName)).FieldType, text);

	private static Text Label(string english)
	{
		Type translate = typeof(ShopBehaviour).Assembly.GetType("TranslateBehaviour"); // Melvotra's (the launcher has one too)
		Text text = Blank<Text>(translate);
		translate.GetField("Eng").SetValue(text.GetComponent(translate), english);
		return text;
	}

	private static IEnumerator Then(IEnumerator routine, Action done)
	{
		yield return routine;
		done();
	}

	private static GameObject Child<T>(Transform parent) where T : Component
	{
		T child = Blank<T>();
		child.transform.SetParent(parent, false);
		return child.gameObject;
	}

	private static T Root<T>() where T : Component => new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();

	private static T Blank<T>(params Type[] others) where T : Component
	{
		GameObject blank = new GameObject(typeof(T).Name, others.Prepend(typeof(T)).Prepend(typeof(RectTransform)).ToArray());
		blank.SetActive(false);
		return blank.GetComponent<T>();
	}
}
