using System;
using System.IO;
using System.Linq;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Editing;
using Melvotra.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WebService;
using Xunit;
using static MelvotraRun;
using static StoredScores;
using Sheet = Melvotra.Model.Studio.AnnotationSheet;

public class AnnotationsTests
{
	[Fact]
	public void CreatingASheetFromTheStudioStoresItAndListsItsRowWithItsButtons() => FreshApp.Run(GetType(), nameof(CreateSheet));

	[Fact]
	public void DrawingAStrokeAddsALineThatEraseRemovesUndoBringsBackAndClosingTheMenuUploads() => FreshApp.Run(GetType(), nameof(DrawEraseUndoAndUpload));

	[Fact]
	public void ClickingTheScoreInTextModeAndSavingTheTypedTextAddsATextAnnotation() => FreshApp.Run(GetType(), nameof(AddTextAnnotation));

	[Fact]
	public void AddingNotesInCommentBoxModeAddsNumberedCommentBoxes() => FreshApp.Run(GetType(), nameof(AddCommentBoxes));

	[Fact]
	public void OpeningAScorePullsTheServersSheetsShowsTheirStampsAndARowsDeleteRemovesThatSheetOnTheServer() => FreshApp.Run(GetType(), nameof(OpenSyncAndDelete));

	[Fact]
	public void AStampAddedAndASheetDeletedOfflineAreQueuedAndReachTheServerAtTheNextOpen() => FreshApp.Run(GetType(), nameof(OfflineEditsReplayed));

	[Fact]
	public void PrintingABoughtScoreWritesItsPagesWithTheSheetsStampsOpensThemAndReportsAPaidPrint() => FreshApp.Run(GetType(), nameof(PrintBoughtScore));

	[Fact]
	public void PrintingASubscriptionScoreTakesAPrintAndAReprintWaitsForConfirmation() => FreshApp.Run(GetType(), nameof(PrintAndReprintBySubscription));

	[Fact]
	public void PrintingPastTheMonthsAllowanceOffersFourMorePrintsAtTheServersPriceBoughtOnTheWeb() => FreshApp.Run(GetType(), nameof(ExtraPrintings));

	[Fact]
	public void PrintingInAStripeFreeTrialOffersToSkipTheTrialAfterWhichTheScorePrints() => FreshApp.Run(GetType(), nameof(SkipFreeTrial));

	[Fact]
	public void GoingBackToTheNewPlayerBakesTheSheetsStampIntoItsScoreLine() => FreshApp.Run(GetType(), nameof(BakeInNewPlayer));

	[Fact]
	public void TheNewPlayerEditsTheStudiosSheetWithMarkersTextsAndCommentsUndoRedoAndStoresAndSendsIt() => FreshApp.RunAfter(GetType(), nameof(EditInNewPlayer), nameof(StampInStudio));

	// Rules the jobs rest on.
	[Fact]
	public void ANewPlayerMarkerStrokeOffTheScoreAddsNothingAndLeavingEditModeUnchangedSendsNothing() => FreshApp.Run(GetType(), nameof(StrokeOffTheScore));

	const string Email = "ann@example.com";
	const int SongId = 76489, ScoreId = 764890, Minuet = 80101;

	private static void CreateSheet()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run);

		// The create button opens the name popup; its save button stores the sheet and opens the annotation menu.
		Sheet sheet = NewSheet(run, manager, "Fingering");
		Assert.Equal(("Fingering", "Fingering"), (sheet.Name.Get(), manager.SelectedAnnotationsText.text));
		Assert.Equal("Fingering", ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets.Single().Name.Get());
		ChooseInPopUpButtonBehaviour row = Rows(manager).Single(r => r.NameTxt.text == "Fingering");
		Assert.True(row.DeleteButton.activeSelf && row.CopyButton.activeSelf);
		Assert.Contains(Rows(manager), r => r.NameTxt.text == "Without annotations");
		NoExceptions(run);
	}

	private static void DrawEraseUndoAndUpload()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run);
		Sheet sheet = NewSheet(run, manager, "Pencil");
		StudioMenuBehaviour menu = manager.StudioMenu;
		menu.OnSelectMenu((int)STUDIO_MENUS.Draw);
		menu.DrawToggleGroup.GetComponentsInChildren<Toggle>()[1].isOn = true; // red
		run.RunFor(0.2f);

		// A stroke: press, drag right, release.
		VectorDrawerBehaviour drawer = menu.VectorDrawer;
		Input.mousePosition = new Vector3(100, 450);
		Input.PressMouseButton(0);
		drawer.OnPointerDown();
		run.RunFor(0.1f);
		foreach (float x in new[] { 140f, 180f })
		{
			Input.mousePosition = new Vector3(x, 450);
			drawer.OnDrad();
			run.RunFor(0.1f);
		}
		Input.ReleaseMouseButton(0);
		drawer.OnPointerUp();
		run.RunFor(0.5f);
		Line line = manager.currentLines.Single();
		Assert.Equal((Color.red, 6f, 4), (line.LineColor, line.LineWidth, line.Points.Count));

		// Erase: the pointer held down passes over the line's object on the score; undo brings the line back.
		menu.OnStartErase();
		Until(run, () => manager.currentLineBehaviours.Single() != null);
		Input.PressMouseButton(0);
		manager.currentLineBehaviours.Single().OnPointerEnter();
		Input.ReleaseMouseButton(0);
		run.RunFor(0.1f);
		Assert.Empty(manager.currentLines);
		menu.OnUndoButtonClick();
		menu.OnStopErase();

		// Done saves the sheet and closes the menu, which uploads it; the server's id is kept in the stored score.
		Click(menu, "Done");
		Until(run, () => sheet.ServerId > 0 && !AnnotationSynchronizerBehaviour.Instance.NeedPreloader);
		WebService.AnnotationSheet stored = run.Store.Read(s => s.AnnotationSheets.Single());
		Assert.Equal((sheet.ServerId, Email, ScoreId, "Pencil"), (stored.Id, stored.Owner, stored.ScoreId, stored.Name));
		Assert.Contains("\"lines\":[{", stored.Data);
		Assert.Equal(stored.Id, ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets.Single().ServerId);
		NoExceptions(run);
	}

	private static void AddTextAnnotation()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run);
		NewSheet(run, manager, "Words");
		StudioMenuBehaviour menu = manager.StudioMenu;
		menu.OnSelectMenu((int)STUDIO_MENUS.Text);
		menu.TextToggleGroup.GetComponentsInChildren<Toggle>()[2].isOn = true; // blue
		run.RunFor(0.2f);

		// A click on the score opens the text field there; the text is typed and saved.
		TextAnnotationCreatorBehaviour creator = menu.TextAnnotationCreator;
		Input.mousePosition = new Vector3(200, 450);
		Input.PressMouseButton(0);
		creator.OnPointerDown();
		run.RunFor(0.1f);
		Input.ReleaseMouseButton(0);
		creator.OnPointerUp();
		run.RunFor(0.1f);
		TextAnnotationCreationBehaviour field = creator.GetComponentInChildren<TextAnnotationCreationBehaviour>(true);
		field.MyInputField.text = "dolce";
		field.OnInputFieldValueChanged();
		field.OnSaveButtonClick();
		run.RunFor(0.5f);

		TextAnnotation text = manager.currentTextAnnotations.Single();
		Assert.Equal(("dolce", 30, Color.blue), (text.Text, text.FontSize, text.TextColor));
		NoExceptions(run);
	}

	private static void AddCommentBoxes()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run);
		NewSheet(run, manager, "Notes");
		StudioMenuBehaviour menu = manager.StudioMenu;
		menu.OnSelectMenu((int)STUDIO_MENUS.CommentBox);
		CommentBoxPanelBehaviour panel = menu.CommentBoxPanel.GetComponent<CommentBoxPanelBehaviour>();
		panel.OnAddNoteButtonClick();
		panel.OnAddNoteButtonClick();
		run.RunFor(0.5f);

		Assert.Equal(new[] { 1, 2 }, manager.currentCommentBoxes.Select(c => c.NumericTitle));
		CommentBox box = manager.currentCommentBoxes[0];
		Assert.Equal((35, 29, Color.black), (box.TitleFontSize, box.FontSize, box.TitleTextColor));

		// Titled (an empty box is dropped when it closes), the boxes are listed, a line each; a line's click closes the list and opens its box.
		foreach (CommentBoxBehaviour titled in manager.currentCommentBoxBehaviours)
		{
			titled.Title.text = "Forte";
			titled.OnTitleIFChanged();
		}
		panel.OpenNotesListPopUp();
		CommentBoxListLineBehaviour[] lines = panel.CommentBoxListPopUp.GetComponentsInChildren<CommentBoxListLineBehaviour>();
		Assert.Equal(new[] { "1", "2" }, lines.Select(l => l.NumericTitle.text));
		lines[1].OnClick();
		run.RunFor(0.2f);
		Assert.False(panel.CommentBoxListPopUp.gameObject.activeSelf);
		Assert.True(manager.currentCommentBoxBehaviours[1].IsOpen);
		NoExceptions(run);
	}

	private static void OpenSyncAndDelete()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run, false, ServerSheet(900, Email, "From the web", "[{\"i\":\"3\",\"x\":\"40\",\"y\":\"75\"}]"),
			ServerSheet(901, Email, "Second", "[]"), ServerSheet(902, "bob@example.com", "Bob's", "[]"));

		// Ann's two sheets are pulled (Bob's is not shared with her) and listed; picking one in the list closes it and shows the sheet's stamp on the page.
		Assert.Equal(new[] { 900, 901 }, manager.CurrentScore.AnnotationSheets.Select(x => x.ServerId).OrderBy(x => x));
		StudioInitializerBehaviour studio = manager.StudioInitializer;
		ChooseInPopUpButtonBehaviour web = Row(manager, "From the web");
		Assert.True(studio.ChooseAnnotationsPopUpCanvas.gameObject.activeSelf);
		web.GetComponent<Button>().onClick.Invoke();
		Assert.False(studio.ChooseAnnotationsPopUpCanvas.gameObject.activeSelf);
		Until(run, () => manager.currentAnnotationBehaviours.SingleOrDefault() != null);
		Assert.Equal(new Vector2(80, 150), manager.currentAnnotations.Single().Position);
		Assert.Same(manager.PScroller.CurPage.ScalableContainer, manager.currentAnnotationBehaviours.Single().transform.parent);
		Assert.Same(manager.AnnotationCreationsOnPanel[2].GetComponent<Image>().sprite, manager.currentAnnotationBehaviours.Single().GetComponent<Image>().sprite);

		// The other sheet's delete button, confirmed, deletes that sheet.
		Row(manager, "Second").DeleteButton.GetComponent<Button>().onClick.Invoke();
		studio.DeleteAnnotationSheetPopUpCanvas.GetComponentInChildren<Button>(true).onClick.Invoke();
		Assert.False(studio.DeleteAnnotationSheetPopUpCanvas.gameObject.activeSelf);
		Until(run, () => run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 901).Deleted));
		Assert.False(run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 900).Deleted));
		Assert.Equal(900, ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets.Single().ServerId);
		Assert.DoesNotContain(Rows(manager), r => r.NameTxt.text == "Second");
		NoExceptions(run);
	}

	private static void OfflineEditsReplayed()
	{
		using MelvotraRun run = new MelvotraRun();
		run.Store.Update(s => s.Shares.Add(new Share { Id = 903, Kind = "annotation", From = "bob@example.com", To = Email, Sender = "friend", ItemId = 902, Name = "Bob's", Date = Store.Now, SongId = SongId, ScoreId = ScoreId }));
		AnnotationsManagerBehaviour manager = InStudio(run, false, ServerSheet(900, Email, "Kept", "[]"), ServerSheet(901, Email, "Dropped", "[]"), ServerSheet(902, "bob@example.com", "Bob's", "[]"));
		// The connection drops while the deletion of one sheet waits for confirmation.
		Row(manager, "Dropped").DeleteButton.GetComponent<Button>().onClick.Invoke();
		NetworkManagerBehaviour.Instance.IsInternetAvailable = false;
		manager.StudioInitializer.DeleteAnnotationSheetPopUpCanvas.GetComponentInChildren<Button>(true).onClick.Invoke();
		run.RunFor(0.1f);

		// A stamp of the annotate panel, pressed where it stands and dragged onto the score, is stored and shown where it is let go (drawn its touch offset, in the panel's units, above the pointer).
		Vector3 dropped = default;
		void Drop(Vector3 at)
		{
			manager.EditAnnotationSheetButton.onClick.Invoke();
			manager.StudioMenu.OnSelectMenu((int)STUDIO_MENUS.Annotate);
			run.RunFor(0.5f);
			AnnotationCreationBehaviour stamp = manager.AnnotationCreationsOnPanel[2];
			Vector3 from = Input.mousePosition = stamp.transform.position;
			stamp.OnPointerDown();
			for (int i = 1; i <= 10; i++)
			{
				Input.mousePosition = Vector3.Lerp(from, at, i / 10f);
				stamp.OnObjectDrag();
				run.RunFor(0.05f);
			}
			stamp.OnPointerUp();
			Until(run, () => manager.currentAnnotationBehaviours.LastOrDefault() != null);
			Assert.Equal(Vector2Int.RoundToInt(dropped = at + manager.StudioMenu.AnnotatePanel.TransformVector(SETTINGS.ANNOTATION_DRAG_OFFSET)), Vector2Int.RoundToInt(manager.currentAnnotationBehaviours.Last().transform.position));
		}

		// A point on a measure of the shown score: its button's bottom left corner and the parts of its width and height given, in whole pixels.
		Vector3 On(int measure, float x, float y)
		{
			Vector3[] corners = new Vector3[4];
			UnityEngine.Object.FindObjectsOfType<MeasureButtonBehaviour>().Single(b => b.CorrespondingMeasureId == measure).GetComponent<RectTransform>().GetWorldCorners(corners);
			return (Vector3)(Vector2)Vector2Int.RoundToInt(corners[0] + Vector3.Scale(corners[2] - corners[0], new Vector3(x, y)));
		}

		// Then (on the next measure) a text typed where the score is clicked, shown there, and a stroke drawn across it, shown where the pointer went; a comment box added by its panel (titled), and the edit is done.
		void Place(int measure)
		{
			Drop(On(measure, 0.2f, 0.3f));
			manager.StudioMenu.OnSelectMenu((int)STUDIO_MENUS.Text);
			run.RunFor(0.2f);
			TextAnnotationCreatorBehaviour creator = manager.StudioMenu.TextAnnotationCreator;
			Input.mousePosition = On(measure + 1, 0.5f, 0.5f);
			creator.OnPointerDown();
			creator.OnPointerUp();
			TextAnnotationCreationBehaviour field = creator.GetComponentInChildren<TextAnnotationCreationBehaviour>(true);
			field.MyInputField.text = "dolce";
			field.OnInputFieldValueChanged();
			field.OnSaveButtonClick();
			Until(run, () => manager.currentTextAnnotationBehaviours.LastOrDefault() != null);
			Assert.Equal(Vector2Int.RoundToInt(Input.mousePosition), Vector2Int.RoundToInt(manager.currentTextAnnotationBehaviours.Last().transform.position));
			manager.StudioMenu.OnSelectMenu((int)STUDIO_MENUS.Draw);
			run.RunFor(0.2f);
			Vector3[] drawn = new[] { 0.2f, 0.5f, 0.8f }.Select(x => On(measure + 1, x, 0.3f)).ToArray();
			Input.mousePosition = drawn[0];
			Input.PressMouseButton(0);
			manager.StudioMenu.VectorDrawer.OnPointerDown();
			foreach (Vector3 point in drawn.Skip(1))
			{
				Input.mousePosition = point;
				manager.StudioMenu.VectorDrawer.OnDrad();
			}
			Input.ReleaseMouseButton(0);
			manager.StudioMenu.VectorDrawer.OnPointerUp();
			Until(run, () => manager.currentLineBehaviours.LastOrDefault() != null);
			LineBehaviour stroke = manager.currentLineBehaviours.Last();
			Assert.Equal(drawn.Select(p => Vector2Int.RoundToInt(p)), Enumerable.Range(0, stroke.MyLineRenderer.positionCount).Select(i => Vector2Int.RoundToInt(stroke.transform.TransformPoint(stroke.MyLineRenderer.GetPosition(i)))).Distinct());
			manager.StudioMenu.OnSelectMenu((int)STUDIO_MENUS.CommentBox);
			manager.StudioMenu.CommentBoxPanel.GetComponent<CommentBoxPanelBehaviour>().OnAddNoteButtonClick();
			run.RunFor(0.5f);
			manager.currentCommentBoxBehaviours.Last().Title.text = "Forte";
			manager.currentCommentBoxBehaviours.Last().OnTitleIFChanged();
			Click(manager.StudioMenu, "Done");
		}

		// Where the sheet's stamps, strokes, texts and comment boxes show on the score: their offsets from the bottom left corner of the first measure's button (the one button of the score shown),
		// in its page's or scroll content's units.
		Vector2[] OnScore()
		{
			Component[] Shown() => manager.currentAnnotationBehaviours.Concat<Component>(manager.currentLineBehaviours.Where(l => l != null)).Concat(manager.currentTextAnnotationBehaviours).Concat(manager.currentCommentBoxBehaviours).ToArray();
			Until(run, () => Shown().All(c => c != null));
			RectTransform first = UnityEngine.Object.FindObjectsOfType<MeasureButtonBehaviour>().Single(b => b.CorrespondingMeasureId == 0).GetComponent<RectTransform>();
			return Shown()
				.Select(c => first.parent.InverseTransformPoint(c.transform.position) - first.localPosition - (Vector3)first.rect.min).Select(v => new Vector2(Mathf.Round(v.x), Mathf.Round(v.y))).ToArray();
		}

		// Offline, a stamp, a text, a stroke and a comment box are placed on the other sheet's page.
		Row(manager, "Kept").GetComponent<Button>().onClick.Invoke();
		Place(1);
		Vector2[] placed = OnScore();
		Assert.Equal(("900|", "901|"), (PlayerPrefs.GetString("OfflineModifiedScoreIds"), PlayerPrefs.GetString("OfflineDeletedScoreIds")));
		Assert.DoesNotContain(run.Requests, r => r.Contains("iSetAnnotationSheet") || r.Contains("iDeleteAnnotationSheet"));

		// The sheet Bob shared with her is deleted offline too (its delete button is clicked while the connection is there).
		NetworkManagerBehaviour.Instance.IsInternetAvailable = true;
		Row(manager, "Bob's").DeleteButton.GetComponent<Button>().onClick.Invoke();
		NetworkManagerBehaviour.Instance.IsInternetAvailable = false;
		manager.StudioInitializer.DeleteAnnotationSheetPopUpCanvas.GetComponentInChildren<Button>(true).onClick.Invoke();
		run.RunFor(0.1f);

		// Back online, the next open of the score sends both.
		NetworkManagerBehaviour.Instance.IsInternetAvailable = true;
		manager.StudioInitializer.OnReturnToShopButtonClick();
		Until(run, () => run.ShopIsUp && run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2);
		manager = OpenScore(run);
		Assert.True(run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 901).Deleted));
		Assert.True(run.Store.Read(s => s.Shares.Single(x => x.Id == 903).Deleted)); // withdrawn as a shared sheet
		Assert.DoesNotContain(manager.CurrentScore.AnnotationSheets, x => x.ServerId == 902);
		Assert.Contains("\"i\":\"3\"", run.Store.Read(s => s.AnnotationSheets.Single(x => x.Id == 900).Data));
		Assert.Equal(("", ""), (PlayerPrefs.GetString("OfflineModifiedScoreIds"), PlayerPrefs.GetString("OfflineDeletedScoreIds")));
		Until(run, () => manager.currentAnnotationBehaviours.SingleOrDefault() != null);
		Assert.Equal(Vector2Int.RoundToInt(dropped), Vector2Int.RoundToInt(manager.currentAnnotationBehaviours.Single().transform.position));

		// In scroll mode (switched to in the studio) they show on their notes, and a stamp, a text and a stroke land where the pointer puts them on the score too.
		manager.StudioInitializer.OnSwitchToPageMode();
		Until(run, () => run.Log.Contains("Scene loaded: Studio") && !StudioInitializerBehaviour.PPagingOn && AnnotationsManagerBehaviour.Instance != null);
		run.RunFor(1);
		manager = AnnotationsManagerBehaviour.Instance;
		Assert.Equal(placed, OnScore());
		Place(0);
		placed = OnScore();

		// Back in page mode, those placed in scroll mode show on their notes too.
		manager.StudioInitializer.OnSwitchToPageMode();
		Until(run, () => run.Log.Count(l => l == "Scene loaded: StudioPage") == 3 && AnnotationsManagerBehaviour.Instance != null);
		run.RunFor(1);
		manager = AnnotationsManagerBehaviour.Instance;
		Assert.Equal(placed, OnScore());
		Assert.Equal(2, manager.currentLineBehaviours.Count(l => l != null)); // a stroke of each mode
		NoExceptions(run);
	}

	private static void PrintBoughtScore()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run, false, ServerSheet(900, Email, "Stamps", "[{\"i\":\"3\",\"x\":\"40\",\"y\":\"100\"}]"));
		Row(manager, "Stamps").GetComponent<Button>().onClick.Invoke();

		// The print button: the pages are written as jpg with an html page that the browser opens (and prints), and the server counts a paid print.
		manager.StudioMenu.PrintButton.GetComponent<Button>().onClick.Invoke();
		Until(run, () => Application.OpenedURLs.Any(u => u.EndsWith(".html")) && run.Store.Read(s => s.Printings.Count) == 1);
		string html = Application.OpenedURLs.Last().Substring("file://".Length), guid = Path.GetFileNameWithoutExtension(html);
		Assert.Equal(Path.Combine(FileUtils.GetRootAddress(), "Print"), Path.GetDirectoryName(html));
		Assert.Contains("<title>Level 1</title>", File.ReadAllText(html));
		Assert.Contains("<img src=\"" + guid + "0.jpg\"", File.ReadAllText(html));
		Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(html), guid + "0.jpg")));
		Printing print = run.Store.Read(s => s.Printings.Single());
		Assert.Equal((Email, ScoreId, SongId, true), (print.Email, print.ScoreId, print.PostId, print.Paid));
		NoExceptions(run);
	}

	private static void PrintAndReprintBySubscription()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run, subscribed: true);
		PrintingManagerBehaviour printing = UnityEngine.Object.FindObjectOfType<PrintingManagerBehaviour>();
		Button print = manager.StudioMenu.PrintButton.GetComponent<Button>();

		// The server counts the first print of the score, then the pages are written and opened.
		print.onClick.Invoke();
		Until(run, () => Application.OpenedURLs.Count == 1);
		Printing first = run.Store.Read(s => s.Printings.Single());
		Assert.Equal((Minuet * 10, Minuet, false), (first.ScoreId, first.PostId, first.Paid));

		// A reprint asks first; confirming takes a second print.
		print.onClick.Invoke();
		Until(run, () => printing.PrintingConfirmationCanvas.gameObject.activeSelf);
		Assert.Contains("3 printings left", printing.PrintingConfirmationText.text);
		Assert.Single(Application.OpenedURLs);
		printing.PrintingConfirmationCanvas.GetComponentInChildren<Button>().onClick.Invoke();
		Until(run, () => Application.OpenedURLs.Count == 2);
		Assert.Equal(2, run.Store.Read(s => s.Printings.Count));
		NoExceptions(run);
	}

	private static void ExtraPrintings()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run, subscribed: true);
		run.Store.Update(s => s.MonthlyPrintings = 0);
		PrintingManagerBehaviour printing = UnityEngine.Object.FindObjectOfType<PrintingManagerBehaviour>();

		// No print left: no print, the pack of four is offered at the server's price; its button goes to the web shop's payment.
		manager.StudioMenu.PrintButton.GetComponent<Button>().onClick.Invoke();
		Until(run, () => printing.ExtraPrintingsPopUp.gameObject.activeSelf);
		StudioNotesButtonPopUpBehaviour extra = printing.ExtraPrintingsPopUp.GetComponent<StudioNotesButtonPopUpBehaviour>();
		Assert.Equal(("4.99", "Buy 4 more printings"), (extra.BigPinkText.text, extra.MainText.text));
		extra.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Equal("https://melvotra.example/cart/printings/pay-info", Application.OpenedURLs.Single());
		Assert.False(printing.ExtraPrintingsPopUp.gameObject.activeSelf);
		Assert.Empty(run.Store.Read(s => s.Printings));
		NoExceptions(run);
	}

	private static void SkipFreeTrial()
	{
		using MelvotraRun run = new MelvotraRun();
		AnnotationsManagerBehaviour manager = InStudio(run, subscribed: true);
		run.Store.Update(s => (s.Accounts.Single(a => a.Email == Email).Subscription.FreeTrial, s.Accounts.Single(a => a.Email == Email).Subscription.CardOnFile) = (true, true));
		PrintingManagerBehaviour printing = UnityEngine.Object.FindObjectOfType<PrintingManagerBehaviour>();

		// In the trial: the skip-trial popup; its button has the server end the trial (charging the card it holds), and the score prints.
		Button print = manager.StudioMenu.PrintButton.GetComponent<Button>();
		print.onClick.Invoke();
		Until(run, () => printing.SkipFreeTrialPricePopUp.gameObject.activeSelf);
		SkipFreeTrialPricedPopupBehaviour skip = printing.SkipFreeTrialPricePopUp.GetComponent<SkipFreeTrialPricedPopupBehaviour>();
		Assert.NotEqual("", skip.CenterText.text);
		skip.Button.GetComponent<Button>().onClick.Invoke();
		Until(run, () => !run.Store.Read(s => s.Accounts.Single(a => a.Email == Email).Subscription.FreeTrial) && !printing.SkipFreeTrialPricePopUp.gameObject.activeSelf);
		print.onClick.Invoke();
		Until(run, () => Application.OpenedURLs.Count == 1);
		NoExceptions(run);
	}

	private static void BakeInNewPlayer()
	{
		using MelvotraRun run = new MelvotraRun();
		InStudio(run, false, ServerSheet(900, Email, "Stamps", "[{\"i\":\"3\",\"x\":\"100\",\"y\":\"75\"}]"));

		// Back in the shop, the studio's overlay back to the new player: its baker bakes the score last opened with its sheet.
		AnnotationsManagerBehaviour.Instance.StudioInitializer.OnReturnToShopButtonClick();
		Until(run, () => run.ShopIsUp && run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2);
		GoBackToNewPlayer(run);
		string Metadata() => Directory.GetFiles(FileUtils.GetRootAddress(), "baked_annotations_metadata.xml", SearchOption.AllDirectories).SingleOrDefault();
		Until(run, () => Metadata() != null && new FileInfo(Metadata()).Length > 0);
		run.RunFor(1);

		Melvotra.ScorePlayer.Storage.BakedAnnotationsMetadata metadata = FileUtils.LoadXmlFile<Melvotra.ScorePlayer.Storage.BakedAnnotationsMetadata>(Metadata());
		Assert.Equal(StudioDataHolderBehaviour.Instance.CurrentScore.AnnotationSheets.Single().GetAnnotationsHash(AnnotationTypeFlags.Bakeable), metadata.AnnotationsHash);
		// The baked line is the stored line with the stamp's square over it, in the middle of its height; its corners are as they were.
		(Texture2D line, Texture2D baked) = PlainAndBakedLine(Path.Combine(Path.GetDirectoryName(Metadata()), metadata.ContainedAnnotations.Single()));
		Assert.Equal((line.width, line.height), (baked.width, baked.height));
		Assert.NotEqual(line.GetPixel(200, line.height / 2), baked.GetPixel(200, line.height / 2)); // the line is as wide as the score on screen
		Assert.Equal(line.GetPixel(0, 0), baked.GetPixel(0, 0));
		NoExceptions(run);
	}

	// The studio's overlay back to the new player on Ode to Joy with the first of Ann's two sheets (its list holds both); in edit mode its stamp shows where the studio shows it,
	// two marker strokes (stored where drawn), two text fields dragged onto the score and typed, and two comment boxes; an undo and a redo; a stamp of the palette dropped on the line;
	// leaving edit mode stores the sheet, sends it to the server and bakes its line with the strokes where they were drawn; the list's second sheet is then shown.
	private static void EditInNewPlayer(string root)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		// The studio's list chooses the first of the score's two sheets, whose stamp shows on the page.
		AnnotationsManagerBehaviour manager = InStudio(run, false, ServerSheet(900, Email, "Edits", "[{\"i\":\"3\",\"x\":\"450\",\"y\":\"25\"}]"), ServerSheet(901, Email, "Second", "[]"));
		Row(manager, "Edits").GetComponent<Button>().onClick.Invoke();
		Until(run, () => manager.currentAnnotationBehaviours.SingleOrDefault() != null);
		var inStudio = Shown(manager.PScroller.CurPage.ScalableContainer, manager.PScroller.CurPage.ScoreLinesInside[0], manager.currentAnnotationBehaviours.Single().transform.position);
		int[] studioStamps = manager.AnnotationCreationsOnPanel.Select(s => s.ImageId).ToArray();
		ScorePlayerManager player = GoBackToNewPlayer(run);
		Until(run, () => player.Score != null);
		AnnotationEditingUiManager ui = AnnotationEditingUiManager.Instance;
		T Part<T>(string name) => ui.transform.Find(name).GetComponent<T>();
		// The new player's sheet list holds both, the studio's chosen.
		TMPro.TMP_Dropdown sheets = Part<TMPro.TMP_Dropdown>("_annotationsSheetsDropdown");
		Assert.Equal(("Edits Second", 0), (string.Join(" ", sheets.options.Select(o => o.text)), sheets.value));
		int Undos() => AnnotationUndoManager.Instance.AmountOfUndoDiffs;
		PointerEventData At(Vector2 position)
		{
			Input.mousePosition = position;
			run.RunFor(0.05f);
			return new PointerEventData(EventSystem.current) { position = position };
		}
		// Where a screen point shows on the new player's score and its line (the score's only line).
		(Vector2Int score, Vector2Int line) InPlayer(Vector3 point) => Shown(player.ScoreRenderer.ContainerRectTransform,
			(RectTransform)UnityEngine.Object.FindObjectOfType<Melvotra.ScorePlayer.Drawing.ScoreLineImageRenderingBehaviour>().transform, point);
		Part<Toggle>("_editModeToggle").isOn = true;
		run.RunFor(1);

		// The stamp, stored at (900, 50) (from the score's left, up from its bottom; the server's (450, 25) in web units), shows where the studio shows it, on the score and on its line.
		Assert.Equal((new Vector2Int(900, 50), new Vector2Int(900, 50)), inStudio);
		Assert.Equal(inStudio, InPlayer(UnityEngine.Object.FindObjectOfType<BasicAnnotationBehaviour>().transform.position));

		// Two marker strokes across the score's first line (the screen's top 300 pixels): press, drag right, release.
		Part<Toggle>("_markerToggle").isOn = true;
		run.RunFor(0.1f);
		Stroke(run, 1000);
		Stroke(run, 900);
		Assert.Equal((2, 4), (player.CurrentAnnotationSheet.Lines.Count, Undos())); // each stroke: its creation and its points
		Assert.Equal(InPlayer(new Vector2(600, 1000)).line, Vector2Int.RoundToInt(player.CurrentAnnotationSheet.Lines[0].Position)); // stored where it was drawn
		Part<Toggle>("_markerToggle").isOn = false;
		run.RunFor(0.1f);

		// Two text fields and two comment boxes dragged from the palette onto the score; each text field clicked, typed and left.
		void Drop(DraggableAnnotationBase item, Vector2 at)
		{
			item.OnBeginDrag(At(item.RectTransform.position));
			item.OnDrag(At(at));
			item.OnEndDrag(At(at));
		}
		foreach ((DraggableAnnotationBase item, float left) in ui.GetComponentsInChildren<DraggableAnnotationBase>().Where(i => i is not BasicDraggableAnnotation).SelectMany(i => new[] { (i, 700f), (i, 1100f) }))
			Drop(item, new Vector2(left, 950));
		Assert.Equal((2, 2, 8), (player.CurrentAnnotationSheet.TextAnnotations.Count, player.CurrentAnnotationSheet.CommentBoxes.Count, Undos()));
		TMPro.TMP_InputField[] fields = UnityEngine.Object.FindObjectsOfType<TextFieldAnnotationBehaviour>().Select(t => t.GetComponentInChildren<TMPro.TMP_InputField>()).ToArray();
		foreach ((TMPro.TMP_InputField field, string typed) in fields.Zip(new[] { "dolce", "forte" }))
		{
			field.GetComponentInParent<TextFieldAnnotationBehaviour>().OnPointerClick(At(field.transform.position));
			field.text = typed;
			EventSystem.current.SetSelectedGameObject(null);
		}
		Assert.Equal(10, Undos());

		// Undo takes the last typing back; a click on the other text field that types nothing keeps it to redo; redo brings it again.
		Part<Button>("_undoButton").onClick.Invoke();
		Assert.Equal((9, 1, ""), (Undos(), AnnotationUndoManager.Instance.AmountOfRedoDiffs, fields[1].text));
		fields[0].GetComponentInParent<TextFieldAnnotationBehaviour>().OnPointerClick(At(fields[0].transform.position));
		EventSystem.current.SetSelectedGameObject(null);
		Assert.Equal((9, 1), (Undos(), AnnotationUndoManager.Instance.AmountOfRedoDiffs));
		Part<Button>("_redoButton").onClick.Invoke();
		Assert.Equal((10, 0, "forte"), (Undos(), AnnotationUndoManager.Instance.AmountOfRedoDiffs, fields[1].text));

		// The palette holds the studio's stamps; the last, dragged onto the line, is stored where it is dropped: (900, 150) on the line.
		BasicDraggableAnnotation[] stamps = ui.GetComponentsInChildren<BasicDraggableAnnotation>();
		Assert.Equal(studioStamps, stamps.Select(s => s.ImageId));
		Drop(stamps.Last(), new Vector2(1092, 930));
		var dropped = player.CurrentAnnotationSheet.Annotations.Last();
		Assert.Equal((stamps.Last().ImageId, new Vector2Int(900, 150), new Vector2Int(900, 150)), (dropped.ImageId, Vector2Int.RoundToInt(dropped.Position), InPlayer(new Vector2(1092, 930)).line));

		// Leaving edit mode stores the sheet, sends it to the server and bakes the score's line with its new annotations.
		Part<Toggle>("_editModeToggle").isOn = false;
		string metadata = Path.Combine(FileUtils.GetRootAddress(), SongId.ToString(), "annotation_900", "baked_annotations_metadata.xml");
		Until(run, () => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iSetAnnotationSheet -> 200") && File.Exists(metadata) && new FileInfo(metadata).Length > 0);
		run.RunFor(1);
		XMLAnnotationSheet stored = ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets[0];
		Assert.Equal((2, "dolce forte", 2), (stored.Lines.Count, string.Join(" ", stored.TextAnnotations.Select(t => t.Text)), stored.CommentBoxes.Count));
		string sent = run.Store.Read(s => s.AnnotationSheets.Single(a => a.Id == 900)).Data;
		Assert.True(sent.Contains("\"lines\":[{") && sent.Contains("dolce") && sent.Contains("forte") && sent.Contains("\"commentBoxes\":[{"), sent);
		Assert.Equal(player.CurrentAnnotationSheet.GetAnnotationsHash(AnnotationTypeFlags.Bakeable),
			FileUtils.LoadXmlFile<Melvotra.ScorePlayer.Storage.BakedAnnotationsMetadata>(metadata).AnnotationsHash);
		// The baked line has the first stroke where it was drawn over the line and the plain one has none.
		(Texture2D line, Texture2D baked) = PlainAndBakedLine(Path.Combine(Path.GetDirectoryName(metadata), ScoreId + "_0.png"));
		Vector2Int drawn = Vector2Int.RoundToInt((Vector2)InPlayer(new Vector2(700, 1000)).line * line.width / player.Score.ScoreOnScreenWidth);
		Assert.NotEqual(line.GetPixel(drawn.x, drawn.y), baked.GetPixel(drawn.x, drawn.y));

		// Picking the second sheet in the list shows that sheet.
		sheets.value = 1;
		Until(run, () => player.ScoreRenderer.AnnotationIndex == 1);
		Assert.Equal(901, player.CurrentAnnotationSheet.ServerId);

		// In edit mode a stroke on it, the first sheet picked again and a stroke on that: leaving edit mode, each sheet has its own strokes, stored and sent.
		Part<Toggle>("_editModeToggle").isOn = true;
		Part<Toggle>("_markerToggle").isOn = true;
		run.RunFor(1);
		Stroke(run, 1000);
		sheets.value = 0;
		Until(run, () => player.ScoreRenderer.AnnotationIndex == 0);
		Stroke(run, 1000);
		Part<Toggle>("_editModeToggle").isOn = false;
		Until(run, () => run.Requests.Count(r => r.Contains("iSetAnnotationSheet -> 200")) == 3);
		int SentLines(int id) => Newtonsoft.Json.Linq.JObject.Parse(run.Store.Read(s => s.AnnotationSheets.Single(a => a.Id == id)).Data)["lines"].Count();
		Assert.Equal(new[] { (900, 3, 3), (901, 1, 1) }, ProductDownloaderBehaviour.LoadLocalStudioDataById(SongId).Scores[0].AnnotationSheets.Select(l => (l.ServerId, l.Lines.Count, SentLines(l.ServerId))));
		NoExceptions(run);
	}

	// The next start: in the studio, the sheet's stamp dropped in the new player shows where it was dropped, on the score and on its line.
	private static void StampInStudio(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		StartInShop(run);
		AnnotationsManagerBehaviour manager = OpenScore(run);
		Row(manager, "Edits").GetComponent<Button>().onClick.Invoke();
		Until(run, () => manager.currentAnnotationBehaviours.Count == 2 && manager.currentAnnotationBehaviours.All(a => a != null));
		Assert.Equal((new Vector2Int(900, 150), new Vector2Int(900, 150)), Shown(manager.PScroller.CurPage.ScalableContainer, manager.PScroller.CurPage.ScoreLinesInside[0],
			manager.currentAnnotationBehaviours[manager.currentAnnotations.FindIndex(a => a.ImageId == 6)].transform.position));
		NoExceptions(run);
	}

	// A marker stroke from x 600 to 800 at the height given, as the mouse draws it on the new player.
	private static void Stroke(MelvotraRun run, float top)
	{
		PointerEventData At(float x)
		{
			Input.mousePosition = new Vector3(x, top);
			run.RunFor(0.05f);
			return new PointerEventData(EventSystem.current) { position = Input.mousePosition };
		}
		Input.PressMouseButton(0);
		ScoreAnnotationsEditor.Instance.OnPointerDown(At(600));
		ScoreAnnotationsEditor.Instance.OnDrag(At(700));
		ScoreAnnotationsEditor.Instance.OnDrag(At(800));
		Input.ReleaseMouseButton(0);
		ScoreAnnotationsEditor.Instance.OnPointerUp(At(800));
	}

	private static void StrokeOffTheScore()
	{
		using MelvotraRun run = new MelvotraRun();
		InStudio(run, false, ServerSheet(900, Email, "Edits", "[]"));
		ScorePlayerManager player = GoBackToNewPlayer(run);
		Until(run, () => player.Score != null);
		Transform ui = AnnotationEditingUiManager.Instance.transform;
		ui.Find("_editModeToggle").GetComponent<Toggle>().isOn = true;
		ui.Find("_markerToggle").GetComponent<Toggle>().isOn = true;
		run.RunFor(0.1f);

		// Below the score's line (the screen's top 300 pixels) the blocker takes the stroke: no marker.
		Input.mousePosition = new Vector3(300, 500);
		Input.PressMouseButton(0);
		ScoreAnnotationsEditor.Instance.OnPointerDown(new PointerEventData(EventSystem.current) { position = Input.mousePosition });
		run.RunFor(0.2f);
		Input.ReleaseMouseButton(0);
		run.RunFor(0.2f);
		Assert.Equal((0, 0), (player.CurrentAnnotationSheet.Lines.Count, AnnotationUndoManager.Instance.AmountOfUndoDiffs));

		// A stroke across the score's line, every step of it undone: leaving edit mode, the sheet is as it was.
		Stroke(run, 1000);
		Assert.Equal(1, player.CurrentAnnotationSheet.Lines.Count);
		while (AnnotationUndoManager.Instance.AmountOfUndoDiffs > 0)
			ui.Find("_undoButton").GetComponent<Button>().onClick.Invoke();

		ui.Find("_editModeToggle").GetComponent<Toggle>().isOn = false;
		run.RunFor(2);
		Assert.Empty(player.CurrentAnnotationSheet.Lines);
		Assert.DoesNotContain(run.Requests, r => r.Contains("iSetAnnotationSheet"));
		NoExceptions(run);
	}

	// ----- helpers -----

	/// <summary>
	/// Where a point shows on a shown score: its offset from the bottom left of its line as shown, in the score's units across the score's shown width (the studio's score is
	/// SETTINGS.SCORE_IMAGE_WIDTH wide) and across the line's shown size (its ScoreOnScreenWidth by its height).
	/// </summary>
	private static (Vector2Int score, Vector2Int line) Shown(RectTransform score, RectTransform line, Vector3 point)
	{
		Vector3[] s = new Vector3[4], l = new Vector3[4];
		score.GetWorldCorners(s);
		line.GetWorldCorners(l);
		Vector2 offset = point - l[0];
		Melvotra.Model.Studio.Score shown = StudioDataHolderBehaviour.Instance.CurrentScore;
		return (Vector2Int.RoundToInt(offset / (s[2].x - s[0].x) * SETTINGS.SCORE_IMAGE_WIDTH),
			Vector2Int.RoundToInt(offset / (Vector2)(l[2] - l[0]) * new Vector2(shown.ScoreOnScreenWidth, shown.ScoreOnScreenHeight[0])));
	}

	/// <summary>The score's first line image as stored, and its baked copy (the file given).</summary>
	private static (Texture2D line, Texture2D baked) PlainAndBakedLine(string bakedFile)
	{
		Texture2D line = new Texture2D(2, 2), baked = new Texture2D(2, 2);
		Assert.True(line.LoadImage(File.ReadAllBytes(Path.Combine(FileUtils.GetRootAddress(), SongId.ToString(), ScoreId + "_0.png"))));
		Assert.True(baked.LoadImage(File.ReadAllBytes(bakedFile)));
		return (line, baked);
	}

	/// <summary>A sheet of the score on the server: its owner, name and stamps (no lines, texts or comment boxes).</summary>
	private static WebService.AnnotationSheet ServerSheet(int id, string owner, string name, string stamps) => new WebService.AnnotationSheet
	{
		Id = id, Owner = owner, ScoreId = ScoreId, Name = name, LastSynchDate = "2026-02-02 09:00:0" + (id % 10),
		Data = "{\"name\":\"" + name + "\",\"annotations\":" + stamps + ",\"lines\":[],\"texts\":[],\"commentBoxes\":[]}",
	};

	/// <summary>The sheet's row in the sheet list, opened by its button.</summary>
	private static ChooseInPopUpButtonBehaviour Row(AnnotationsManagerBehaviour manager, string name)
	{
		manager.StudioInitializer.ChooseAnnotationsButton.GetComponent<Button>().onClick.Invoke();
		return Rows(manager).Single(r => r.NameTxt.text == name);
	}

	/// <summary>
	/// Ann (signed in, with the score's sheets on the server) opens a score, imported by the start's auto-sync and downloaded by its click, from My Scores (the studio opens in page mode): Ode to Joy, bought, or Minuet in G,
	/// taken by her subscription; waits for the sheets' sync.
	/// </summary>
	private static AnnotationsManagerBehaviour InStudio(MelvotraRun run, bool subscribed = false, params WebService.AnnotationSheet[] sheets)
	{
		int song = subscribed ? Minuet : SongId;
		Account ann = new Account { Id = 77, Email = Email, Name = "Ann", InstrumentId = 42, LevelId = 2, Created = Store.Now };
		if (subscribed) ann.Subscription = new Subscription { Expires = DateTime.UtcNow.AddDays(20).ToString(Store.DateFormat), Platform = "stripe", BeenSubscribed = true };
		SignIn(run, ann, s => { OwnScore(s, Email, song, subscribed); s.AnnotationSheets.AddRange(sheets); });
		StartInShop(run, () => run.Requests.Contains("POST ws.sheetmusic.example/desktop/index.php iGetFullSubscriptionStatus -> 200") && NetworkManagerBehaviour.Instance.IsInternetAvailable);
		DownloadScore(run, song);
		return OpenScore(run, song);
	}

	/// <summary>The score's play button in My Scores; waits for the studio and the sheets' sync.</summary>
	private static AnnotationsManagerBehaviour OpenScore(MelvotraRun run, int song = SongId)
	{
		int syncs = run.Requests.Count(r => r.Contains("iGetQuickAnnotationSheets"));
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(song);
		Until(run, () => run.Requests.Count(r => r.Contains("iGetQuickAnnotationSheets")) > syncs
			&& StudioPlayerBehaviour.Instance != null && !AnnotationSynchronizerBehaviour.Instance.NeedPreloader);
		run.RunFor(1);
		return AnnotationsManagerBehaviour.Instance;
	}

	/// <summary>A new sheet by the create button, its name typed and the popup's save button.</summary>
	private static Sheet NewSheet(MelvotraRun run, AnnotationsManagerBehaviour manager, string name)
	{
		manager.CreateAnnotationSheetButton.onClick.Invoke();
		Assert.True(manager.CreateAnnotationPopUpCanvas.gameObject.activeSelf);
		manager.AnnotationSheetName.text = name;
		manager.CreateAnnotationPopUpCanvas.GetComponentInChildren<Button>().onClick.Invoke();
		Until(run, () => !manager.CreateAnnotationPopUpCanvas.gameObject.activeSelf);
		run.RunFor(0.2f); // the menu opens a few frames later
		Assert.Equal(STUDIO_MENUS.Main, manager.StudioMenu.CurrentState);
		return manager.CurrentScore.AnnotationSheets[manager.CurrentAnnotationSheetId];
	}

	/// <summary>The pointer pressed and released over the studio's overlay button back to the new player (at the screen's bottom left); waits for the new player.</summary>
	private static ScorePlayerManager GoBackToNewPlayer(MelvotraRun run)
	{
		Input.mousePosition = new Vector3(175, 70);
		Input.PressMouseButton(0);
		run.RunFor(0.05f);
		Input.ReleaseMouseButton(0);
		Until(run, () => run.Log.Contains("Scene loaded: NewSheetRendering"));
		return ScorePlayerManager.Instance;
	}

	private static void Click(StudioMenuBehaviour menu, string button) => menu.transform.Find(button).GetComponent<Button>().onClick.Invoke();

	private static ChooseInPopUpButtonBehaviour[] Rows(AnnotationsManagerBehaviour manager) =>
		manager.StudioInitializer.ChooseAnnotationsContainer.GetComponentsInChildren<ChooseInPopUpButtonBehaviour>(true).Where(r => r != null).ToArray();
}
