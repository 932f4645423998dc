/*
 * Prepares the studio scene for the score held in StudioDataHolderBehaviour and keeps its score
 * view and pop-ups laid out while it is open. Awake shares CurrentScore with the annotation,
 * paging and player components, parses the timing XML into a partition, builds the tempo and
 * time-signature maps, and places the cursor and loop brackets on the first measure. Start then
 * builds the annotation-sheet and accompaniment pop-ups, loads local recordings, asks the server
 * for shared ones and opens any first-run guide. Two display engines are served: scroll mode sizes
 * ScoresContainer and ScoresScroller in this class, while page mode (the static PPagingOn) hands
 * resizing and annotation refresh to PScroller. Pop-up sizes are recomputed whenever sheets or
 * recordings change and whenever Update sees the screen size change, and the return and
 * folder-navigation paths clear score objects before leaving the scene.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using Melvotra;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.Model;
using Melvotra.Studio.StudioPanels;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using Nobi.UiRoundedCorners;




public class StudioInitializerBehaviour : MonoBehaviour
{

    /// <summary>
    /// Filled in Start with one entry per accompaniment, in accompaniment index order. The extra
    /// no-accompaniment row built for non-multitrack scores is not added to this list.
    /// </summary>
    public List<ChooseInPopUpButtonBehaviour> ChooseAccompanimentButtonsInPopUp = new List<ChooseInPopUpButtonBehaviour>();

    /// <summary>
    /// Static, so the page-or-scroll choice survives scene reloads. OnSwitchToPageMode flips it and
    /// loads the matching studio scene. Awake, the fit and zoom code, the annotation refresh calls
    /// and the cleanup path all branch on it.
    /// </summary>
    public static bool PPagingOn = true;

    /// <summary>
    /// Static flag that Awake sets back to false once a score is found. Nothing in this class sets
    /// it to true.
    /// </summary>
    public static bool NeedPreloader = false;

    public RectTransform ScoresScroller;
    public RectTransform Cursor;
    public RectTransform LoopBracketOpen;
    public RectTransform LoopBracketClose;
    public StudioPlayerBehaviour StudioPlayer;
    public MetronomeBehaviour Metronome;
    public AnnotationsManagerBehaviour AnnotationManager;
    public ShareVideoStudioPanelBehaviour ShareVideoPanel;
    public CanvasScaler MainCanvasScaler;
    public Canvas ChooseAccompanimentPopUpCanvas;
    public Canvas ChooseAnnotationsPopUpCanvas;
    public RectTransform ChooseAnnotationsButton;
    public RectTransform ChooseAccompanimentButton;
    public RectTransform TabletAccAnnContainer;
    public Canvas DeleteAnnotationSheetPopUpCanvas;
    public Canvas ShareInStudioPopUpCanvas;
    public Canvas ChangeLevelPopUPCanvas;
    public Canvas SongRatingPopUpCanvas;
    /// <summary>
    /// -1 means no sheet has been picked yet. OnDeleteAnnotationSheetButtonClick indexes
    /// AnnotationSheets with this value directly, so the delete confirmation pop-up must only be
    /// opened by the per-row delete handler, which sets it first.
    /// </summary>
    private int currentAnnotationToDeleteId = -1; // используется для сохранения выбраного листа аннотаций перед открытием окна удаления.
    /// <summary>
    /// These three sizes are applied only in Start, and only when the score has available pitches.
    /// They make room for the pitch and tempo controls: a wider tempo pop-up, narrower annotation
    /// and accompaniment buttons on phone, or a shifted button container on tablet.
    /// </summary>
    private float BigTempoPopUpWidth = 232f;
    private float PhoneAnnotationSmallButtonWidth = 260f;
    private float TabletAnnotationSmallOffset = -30f;
    public RectTransform ChooseAnnotationsContainer;
    public RectTransform ChooseAnnotationsScrollView;
    public RectTransform SharedAnnotationsText;
    public RectTransform SharedAnnotationsDivider;
    public RectTransform ChooseAccompanimentContainer;
    public RectTransform ChooseAccompanimentScrollView;
    public RectTransform LocalRecordingContainer;
    public RectTransform SharedRecordingContainer;
    public Text SelectedAccompanimentText;
    public Button ChangeLevelButton;
    public Button PanelChangeLevelButton;
    public StudioDataHolderBehaviour StudioDataHolder;
    public Score CurrentScore;
    public RectTransform ScoresContainer;
    public TestBehaviour TestDrag;
    public Button ChooseInPopUpButtonPrefab;
    public PagingImageLoaderBehaviour PagingImageLoader;
    /// <summary>
    /// Screen size in pixels that the current layout was built for. Update compares it with
    /// Screen.width and Screen.height every frame to detect a resize or rotation.
    /// </summary>
    public Vector2 adjustedScreenSize;
    /// <summary>
    /// Set in Awake to the negated sizeDelta of ScoresScroller, in scroll mode only; in page mode
    /// both stay 0. The Y value is subtracted from the canvas height as the part of the screen not
    /// used for the score.
    /// </summary>
    float scoresScrollerOriginalSizeDeltaY = 0;
    float scoresScrollerOriginalSizeDeltaX = 0;
    private Resolution ScreenResolution;
    public TextAnnotationCreatorBehaviour TACreator;

    public GameObject LayoutButton;

    public RectTransform StudioMainPanel;

    public GameObject SongNamePanel;
    public Text SongNameText;
    /// <summary>
    /// Height of the title panel while it is shown, and 0 while it is hidden.
    /// ScaleScoresContainerToFitTheScreen subtracts it from the area available to the score.
    /// </summary>
    public float SongNamePanelHeight;

    public GameObject FolderScrollPrevButton;
    public GameObject FolderScrollNextButton;

    public SwipeDetectorBehaviour SwipeDetector;
    public GameObject PitchAndTempo;
    public RectTransform TempoPopUpBackground;
    public Button TableOfContentsOpener;
    public PScrollerBehaviour PScroller;
    public RecordingBehaviour LocalRecPrefab;
    public VideoBehaviour LocalVideoPrefab;
    public SharedRecordingLineBehaviour SharedRecPrefab;

    private void Awake()
    {
        // Without a selected score this goes back to the dashboard and returns, leaving the rest of
        // Awake and Start unrun; every later step assumes CurrentScore is set.
        if (StudioDataHolderBehaviour.Instance.CurrentScore == null)
        {
            Debug.Log("StudioInitializerBehaviour: No CurrentScore selected");
            // Phone builds go back to the phone shop scene and other builds go back to the
            // redesigned shop scene.
            SceneManager.LoadScene(SETTINGS.PhoneMode ? SCENE_NAMES.ShopPhone.ToString(CultureInfo.InvariantCulture) : SCENE_NAMES.ShopRedesign.ToString(CultureInfo.InvariantCulture));
            // Because the component is disabled before Start runs, Unity calls neither Start nor
            // Update for it in this scene.
            enabled = false;
            return;
        }

        NeedPreloader = false;

        // CurrentScore is handed by reference to the annotation manager and, when they are
        // assigned, to the paging image loader and the page scroller. All of them therefore read
        // the same sheets and lines, including the reordering that CreateAnnotationSheetPopUp
        // performs later.
        StudioDataHolder = StudioDataHolderBehaviour.Instance;
        CurrentScore = StudioDataHolder.CurrentScore;
        AnnotationManager.CurrentScore = CurrentScore;
        // PagingImageLoader and PScroller are optional in this method and are skipped when they
        // are not assigned.
        if (PagingImageLoader != null)
        {
            PagingImageLoader.CurrentScore = CurrentScore;
        }
        if (PScroller != null)
        {
            PScroller.CurrentScore = CurrentScore;
        }

        ScreenResolution = Screen.currentResolution;

        if (!SETTINGS.PhoneMode)
        {
            // Records whether the tablet studio opened in page or scroll mode. Phone mode sends no
            // event here.
            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.StudioMode, new Dictionary<string, string> { { "Mode", PPagingOn ? "Page" : "Scroll" } });
        }

        // Writes a crash-log breadcrumb with the song id and score id, so a later crash report
        // shows which score was open.
        ExternalAnalyticsManagerBehaviour.CrashlyticsLog("Opened song: " + ProductDownloaderBehaviour.Instance.CurrentSongId.ToString() + ", score: " + CurrentScore.ScoreId.ToString());

        // The title shows the composer name and then the song name for the current song id, joined
        // by a spaced dash. For example, composer "A" and song "B" give "A - B".
        SongNameText.text = ProductDownloaderBehaviour.Instance.GetComposerNameBySongId(ProductDownloaderBehaviour.Instance.CurrentSongId).Get() + " - " + ProductDownloaderBehaviour.Instance.GetSongNameBySongId(ProductDownloaderBehaviour.Instance.CurrentSongId).Get();
        // The stored HideTitle value defaults to 1, so the panel stays hidden unless the stored
        // value is exactly 0. This call also sets SongNamePanelHeight before the first fit of the
        // score container.
        ShowHideSongNamePanel(PlayerPrefs.GetInt("HideTitle", 1) == 0);
        HandleFolderScrollButtons();

        // Tells the annotation synchronizer which score was opened, using the score id.
        AnnotationSynchronizerBehaviour.Instance.ScoreOpenSynch(CurrentScore.ScoreId);

        // Stores the starting screen size so the first Update does not treat the initial layout as
        // a resize.
        adjustedScreenSize = new Vector2(Screen.width, Screen.height);
        // PConfiguring Scroller
        if (!PPagingOn)
        {
            // Stores the negated scroller sizeDelta. ScaleScoresContainerToFitTheScreen and
            // OnPinchZoom subtract the Y part from the canvas height to get the area left for the
            // score.
            scoresScrollerOriginalSizeDeltaY = -ScoresScroller.sizeDelta.y;
            scoresScrollerOriginalSizeDeltaX = -ScoresScroller.sizeDelta.x;
            // The container height is the sum of every score image height. For example, heights
            // 300, 280 and 320 give 900. The width is fixed at SETTINGS.SCORE_IMAGE_WIDTH.
            float howTallIsScore = 0;
            for (int i = 0; i < SETTINGS.SCORE_IMAGE_HEIGHTS.Count; i++)
            { howTallIsScore += SETTINGS.SCORE_IMAGE_HEIGHTS[i]; };
            ScoresContainer.sizeDelta = new Vector2(SETTINGS.SCORE_IMAGE_WIDTH, howTallIsScore);
            // Places the container at its anchor before the deferred fit runs.
            ScoresContainer.anchoredPosition = new Vector3(0, 0);
        }

        // The fit runs one frame later; the coroutine explains when it is skipped.
        StartCoroutine(RescaleScoresContainerInAFrameCoroutine());

        // Parses the score's timing XML into measures for this instrument and beat count. Each
        // player field gets a Partition constructed from the parsed data rather than the parsed
        // instance itself, so CurrentPartitionData and ScoreOriginalPartitionData are separate
        // objects.
        Partition scorePartitionData = XMLParser.GetPartitionWithXMLData(CurrentScore.TimingXML, CurrentScore.ScoreParts, CurrentScore.NumberOfBeatsPerMeasure, StudioDataHolder.InstrumentId);
        StudioPlayer.ScoreOriginalPartitionData = new Partition(scorePartitionData);
        StudioPlayer.CurrentPartitionData = new Partition(scorePartitionData);

        // Both maps are built from the original partition's measures, together with the beats per
        // measure, the pre-measure beats and the instrument.
        StudioPlayer.ScoreTimeSignatureMap = new TimeSignatureMap(StudioPlayer.ScoreOriginalPartitionData.Measures, CurrentScore.NumberOfBeatsPerMeasure);
        StudioPlayer.ScoreTempoMap = new TempoMap(StudioPlayer.ScoreOriginalPartitionData.Measures, StudioPlayer.ScoreOriginalPartitionData.TimingXmlTempo, CurrentScore.NumberOfBeatsPerMeasure, CurrentScore.PreMeasureTimeInBeats, StudioDataHolder.InstrumentId);

        // The cursor is made as tall as the first score image and starts at the first measure's
        // start X and Y. Moving it to the last sibling index draws it above the other children of
        // its parent.
        Cursor.sizeDelta = new Vector2(Cursor.sizeDelta.x, SETTINGS.SCORE_IMAGE_HEIGHTS[0]);
        Cursor.localPosition = new Vector3(scorePartitionData.Measures[0].PosStartX, scorePartitionData.Measures[0].PosY, 0);
        Cursor.SetSiblingIndex(Cursor.parent.childCount - 1);

        // The opening loop bracket starts at the first measure's start and the closing bracket at
        // that measure's end. Both are hidden and moved to the last sibling index so they draw on
        // top.
        LoopBracketOpen.sizeDelta = new Vector2(LoopBracketOpen.sizeDelta.x, SETTINGS.SCORE_IMAGE_HEIGHTS[0]);
        LoopBracketOpen.localPosition = new Vector3(scorePartitionData.Measures[0].PosStartX, scorePartitionData.Measures[0].PosY, 0);
        LoopBracketOpen.GetComponent<LoopBracketBehaviour>().SetVisibility(false);
        LoopBracketOpen.SetSiblingIndex(LoopBracketOpen.parent.childCount - 1);

        LoopBracketClose.sizeDelta = new Vector2(LoopBracketClose.sizeDelta.x, SETTINGS.SCORE_IMAGE_HEIGHTS[0]);
        LoopBracketClose.localPosition = new Vector3(scorePartitionData.Measures[0].PosEndX, scorePartitionData.Measures[0].PosY, 0);
        LoopBracketClose.GetComponent<LoopBracketBehaviour>().SetVisibility(false);
        LoopBracketClose.SetSiblingIndex(LoopBracketClose.parent.childCount - 1);

        // On platforms other than Android the flag stays false. On Android it is true only when
        // the SDK level read through JNI is 23 or higher.
        bool powerful = false;
        if (MyPlatform.ANDROID == true)
        {
            int apiLevel = 0;
            // The using block disposes of the Java class reference once the static SDK_INT field
            // has been read.
            using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
            {
                apiLevel = version.GetStatic<int>("SDK_INT");
            }
            if (apiLevel >= 23)
            {
                powerful = true;
            }
            else
            {
                powerful = false;
            }
        }
        NativeWrapper.AudioSetDeviceIsPowerful(powerful);
    }

    private void HandleFolderScrollButtons()
    {
        // Both buttons are hidden when StartingSongFromFolderName is empty. Otherwise each button
        // is set from the neighbour check: previous when an earlier score exists, next when a
        // later one exists.
        FolderScrollPrevButton.SetActive(StudioDataHolderBehaviour.Instance.StartingSongFromFolderName != "");
        FolderScrollNextButton.SetActive(StudioDataHolderBehaviour.Instance.StartingSongFromFolderName != "");
        if (StudioDataHolderBehaviour.Instance.StartingSongFromFolderName != "")
        {
            var bothNeighbours = FoldersManagerBehaviour.CheckIfHasNeighboursInStudio();
            bool hasPrevNeighbour = bothNeighbours.Item1;
            bool hasNextNeighbour = bothNeighbours.Item2;
            FolderScrollPrevButton.SetActive(hasPrevNeighbour);
            FolderScrollNextButton.SetActive(hasNextNeighbour);
        }
    }

    public void ShowHideSongNamePanel(bool show)
    {
        SongNamePanel.SetActive(show);
        // The height is read from the panel's rect when the panel is shown and set to 0 when it is
        // hidden. The next fit then gives the freed title space back to the score.
        SongNamePanelHeight = show ? SongNamePanel.GetComponent<RectTransform>().rect.height : 0;
    }
    public void OnFolderScrollButtonClick(bool next)
    {
        // Does nothing when there is no neighbour score in the requested direction. Otherwise it
        // logs the score open under the subscription or purchase action, ends the royalty session,
        // clears the annotation and page objects, sets the auto-play flags and asks the downloader
        // to play the neighbour song.
        var neighbourSong = FoldersManagerBehaviour.GetNeighbourScoreInStudio(next);
        if (neighbourSong != null)
        {
            MelvotraWWWForm form = new MelvotraWWWForm(neighbourSong.BySubscription ? "iLogSubscriptionScoreOpen" : "iLogScoreOpen");
            form.AddField("email", PlayerPrefs.GetString("UserEmail"));
            form.AddField("songId", neighbourSong.SongId);
            form.AddField("platform", MyPlatform.GetCurrentPlatformString());
            form.AddField("openFromFolder", true, false);
            // The current royalty session is ended before the new score open is submitted.
            RoyaltyTrackerBehaviour.Instance.EndSession();
            RoyaltyTrackerBehaviour.Instance.SubmitScoreOpen(form, neighbourSong.BySubscription ? "iLogSubscriptionScoreOpen" : "iLogScoreOpen");
            CleanUpScoresBeforeQuit();
            // With FinishedWithAutoPlay set, the next Start skips the song-rating check.
            // FinishedWithAutoPlayAtTheEnd set to false lets the drums-guide branch run. Start
            // then resets both flags.
            StudioDataHolderBehaviour.Instance.FinishedWithAutoPlay = true;
            StudioDataHolderBehaviour.Instance.FinishedWithAutoPlayAtTheEnd = false;
            ProductDownloaderBehaviour.Instance.PlaySong(neighbourSong.SongId, neighbourSong.BySubscription, InstrumentDataConverter.GetInstrumentId(neighbourSong.Instrument.English));
        }
    }

    public IEnumerator RescaleScoresContainerInAFrameCoroutine()
    {
        // Waits one frame so the layout and screen values set in Awake have settled before
        // fitting.
        yield return null;
        if ((SETTINGS.PhoneMode && StudioPlayerBehaviour.Instance.IsPlaying) || PPagingOn)
        {
            yield break; // Doing nothing, in phone mode auto-scale is used. In Page mode we use a different engine for this
        }
        ScaleScoresContainerToFitTheScreen();
    }

    public void CreateAnnotationSheetPopUp()
    {
        // Sheets with SharingStatus above 0 count as shared and all others as local. Shared rows
        // are taller by SharedAnnotationHeightMultiplier and sit under their own divider.
        float sharedSheetsCount = 0;
        float localSheetsCount = 0;
        bool hasSharedSheets = false;
        for (int i = 0; i < CurrentScore.AnnotationSheets.Count; i++)
        {
            if (CurrentScore.AnnotationSheets[i].SharingStatus > 0)
            {
                sharedSheetsCount++;
                hasSharedSheets = true;
            }
            else
            {
                localSheetsCount++;
            }
        }

        // Fixed sizes in canvas units: padding added to the content height, the pop-up's top
        // offset (20 more on tablet), the divider height, and the margin kept from the screen edge
        // (50 on phone, 10 on tablet).
        float SheetPopUpHeightOffest = 100f;
        float sheetPopUpContainerOffestY = 94 + (SETTINGS.PhoneMode ? 0 : 20);
        float popUpDividerHeight = 41;
        float SheetPopUpMaxHeightOffset = SETTINGS.PhoneMode ? 50 : 10;

        // пересчитываем текущую высоту экрана, т.к. в этот момент времени он отличается
        float _screenHeight = this.MainCanvasScaler.referenceResolution.x / Screen.width * Screen.height;

        // Content height counts the local rows, one row for "without annotations", and the shared
        // rows at 1.15 each, multiplied by the prefab button height. One divider is added, or two
        // when any sheet is shared. Example: 3 local and 2 shared sheets with 80-high buttons give
        // (3+1+2.3)*80 = 504, plus 82 = 586.
        float _desiredHeight = (localSheetsCount + 1 + sharedSheetsCount * SharedAnnotationHeightMultiplier) * ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.height + popUpDividerHeight * (hasSharedSheets ? 2 : 1);
        // The visible height is the smaller of the room left on screen and the content height plus
        // 100. Example on tablet with a screen height of 1000: 1000-114-10 = 876 against 586+100 =
        // 686, so the pop-up is 686 high.
        float _currentHeight = Mathf.Min(_screenHeight - sheetPopUpContainerOffestY - SheetPopUpMaxHeightOffset, _desiredHeight + SheetPopUpHeightOffest);

        float _scrollPanelScrollbarOffset;
        // Vertical scrolling turns on only when the screen limit is smaller than content plus
        // padding. In the example above 686 is not greater than 686, so scrolling stays off. When
        // it is on, 30 units are added to the width for the scrollbar.
        if (_desiredHeight + SheetPopUpHeightOffest > _currentHeight)
        {
            ChooseAnnotationsScrollView.GetComponent<ScrollRect>().vertical = true;
            _scrollPanelScrollbarOffset = 30;
        }
        else
        {
            ChooseAnnotationsScrollView.GetComponent<ScrollRect>().vertical = false;
            _scrollPanelScrollbarOffset = 0;
        }
        // Each row is as wide as the prefab button plus the copy button width.
        float _currentWidth = ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.width + ChooseInPopUpButtonBehaviour.CopyButtonWidth;
        ChooseAnnotationsScrollView.sizeDelta = new Vector2(_currentWidth + _scrollPanelScrollbarOffset, _currentHeight);
        // A normalized position of 1 scrolls the list to the top.
        ChooseAnnotationsScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        ChooseAnnotationsContainer.sizeDelta = new Vector2(_currentWidth, _desiredHeight);

        // Removes every existing row, including inactive ones, so a rebuild after a resize or a
        // deletion starts from an empty container. Unity defers Destroy to the end of the frame,
        // so these objects still exist while the rest of this method runs.
        foreach (ChooseInPopUpButtonBehaviour script in ChooseAnnotationsContainer.GetComponentsInChildren<ChooseInPopUpButtonBehaviour>(true))
            Destroy(script.gameObject);

        // Pairwise exchange sort of AnnotationSheets in place: whenever CompareScoreDates returns
        // true for the pair (i, j), the two sheets swap. The score's list itself is reordered, so
        // the stored CorrespondingElementId values and every later index into AnnotationSheets
        // follow this order, including Start picking the last local sheet.
        for (int i = 0; i < CurrentScore.AnnotationSheets.Count - 1; i++)
        {
            for (int j = i + 1; j < CurrentScore.AnnotationSheets.Count; j++)
            {
                if (ProductDownloaderBehaviour.CompareScoreDates(CurrentScore.AnnotationSheets[i].LastEditDate, CurrentScore.AnnotationSheets[j].LastEditDate))
                {
                    AnnotationSheet inBetweenAnnotationSheet = CurrentScore.AnnotationSheets[i];
                    CurrentScore.AnnotationSheets[i] = CurrentScore.AnnotationSheets[j];
                    CurrentScore.AnnotationSheets[j] = inBetweenAnnotationSheet;
                }
            }
        }

        // Local and shared rows are collected separately so that each group can be stacked in its
        // own band after all rows exist.
        List<RectTransform> localSheetButttons = new List<RectTransform>();
        List<RectTransform> sharedSheetButttons = new List<RectTransform>();
        for (int i = 0; i < CurrentScore.AnnotationSheets.Count; i++)
        {
            // SetParent keeps the world transform by default, so the local scale is reset to 1
            // after parenting.
            Button currentBtn = Instantiate(ChooseInPopUpButtonPrefab);
            RectTransform currentBtnRect = currentBtn.GetComponent<RectTransform>();
            currentBtnRect.SetParent(ChooseAnnotationsContainer);
            currentBtnRect.localScale = new Vector3(1, 1, 1);
            // A shared row's label is a coloured "shared by me" when SharingStatus is 1 and
            // "shared with me" for any other positive status. The share name follows, or the share
            // email when the trimmed name is empty. The name text is made 8.5 units shorter and
            // the row 1.15 times taller.
            if (CurrentScore.AnnotationSheets[i].SharingStatus > 0)
            {
                sharedSheetButttons.Add(currentBtnRect);
                string shareInfoText = "<color=#484848>";
                shareInfoText += (CurrentScore.AnnotationSheets[i].SharingStatus == 1) ? VOCABULARY.SharedByMe.Get() : VOCABULARY.SharedWithMe.Get();
                shareInfoText += "</color> - ";
                shareInfoText += (string.IsNullOrEmpty(CurrentScore.AnnotationSheets[i].ShareName.Trim())) ? CurrentScore.AnnotationSheets[i].ShareEmail.Trim() : CurrentScore.AnnotationSheets[i].ShareName.Trim();
                currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().ShareEmailTxt.text = shareInfoText;
                RectTransform shareNameRect = currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().NameTxt.GetComponent<RectTransform>();
                shareNameRect.sizeDelta = new Vector2(shareNameRect.sizeDelta.x, shareNameRect.sizeDelta.y - 8.5f);
                currentBtnRect.sizeDelta = new Vector2(_currentWidth, currentBtnRect.sizeDelta.y * SharedAnnotationHeightMultiplier);
            }
            else
            {
                currentBtnRect.sizeDelta = new Vector2(_currentWidth, currentBtnRect.sizeDelta.y);
                localSheetButttons.Add(currentBtnRect);
            }
            // The row stores the list index i, not the server id. Every handler reads
            // AnnotationSheets by that position, which is why the sort must be finished before
            // this loop runs.
            currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().NameTxt.text = CurrentScore.AnnotationSheets[i].Name.Get().Trim();
            currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId = i;
            currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().SetServerId(CurrentScore.AnnotationSheets[i].ServerId);

            // On click, the handler clears the stored notification flag and hides the badge if the
            // sheet has a non-zero server id and the flag is 1. It then closes the pop-up that
            // contains the button, selects the sheet by its stored index, and refreshes the page
            // annotations in page mode.
            currentBtn.onClick.AddListener(
                () =>
                {
                    int sheetServerIdForNotifications = currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().ASServerId;
                    if (sheetServerIdForNotifications != 0 && PlayerPrefs.GetInt("AnnotationSheetNotificationWithId" + sheetServerIdForNotifications.ToString(), 0)==1)
                    {
                        PlayerPrefs.SetInt("AnnotationSheetNotificationWithId" + sheetServerIdForNotifications.ToString(), 0);
                        PlayerPrefs.Save();
                        currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().Notification.SetActive(false);
                    }

                    int correspondingElementId = currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId;
                    BasicObjects.Instance.PopupInitializer.ClosePopup(currentBtn.GetComponentInParent<Canvas>());
                    AnnotationManager.SetAnnotationSheet(correspondingElementId, CurrentScore.AnnotationSheets[correspondingElementId].Name.Get());
                    if (PPagingOn)
                    {
                        PScroller.UpdateAnnotations();
                    }
                }
                );


            // not official - shows delete
            if (!CurrentScore.AnnotationSheets[i].IsOfficial)
            {
                // Sheets that are not official get the copy button and a delete handler. Official
                // sheets have their delete button disabled in the else branch.
                currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().EnableCopyButton();
                currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().DeleteButton.GetComponent<Button>().onClick.AddListener(
                    () =>
                    {
                        // Deletion needs a connection. The handler only records which sheet is
                        // meant and opens the confirmation pop-up;
                        // OnDeleteAnnotationSheetButtonClick does the actual removal.
                        if (NetworkManagerBehaviour.Instance.IsInternetAvailable == false)
                        {
                            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.InternetConnectionRequired.Get());
                            return;
                        }
                        currentAnnotationToDeleteId = currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId;
                        BasicObjects.Instance.PopupInitializer.OpenPopup(DeleteAnnotationSheetPopUpCanvas);
                        if (PPagingOn)
                        {
                            PScroller.UpdateAnnotations();
                        }
                    }
                    );

                // not official - shows share
                if ((AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified || AccessManager.Instance.UserType == AccessManager.UserTypes.Student) && (CurrentScore.AnnotationSheets[i].SharingStatus == 0))
                {
                    // The share button appears only for verified teachers and for students, and
                    // only on sheets that are not yet shared (status 0).
                    currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().EnableShareButton();
                    currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().ShareButton.GetComponent<Button>().onClick.AddListener(
                    () =>
                    {
                        if (NetworkManagerBehaviour.Instance.IsInternetAvailable == false)
                        {
                            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.InternetConnectionRequired.Get());
                            return;
                        }
                        // The server id is looked up through the row's stored index at click time.
                        // SetData receives true for a sheet share, the text of the first Text
                        // found under the button, the sheet server id, the song id and the score
                        // id.
                        int sheetServerId = CurrentScore.AnnotationSheets[currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId].ServerId;
                        BasicObjects.Instance.PopupInitializer.OpenPopup(ShareInStudioPopUpCanvas);
                        ShareInStudioPopUpCanvas.GetComponent<ShareInStudioPanelBehaviour>().SetData(true, currentBtn.GetComponentInChildren<Text>().text, sheetServerId, "", ProductDownloaderBehaviour.Instance.CurrentSongId, CurrentScore.ScoreId, "");
                    }
                    );
                }


            }
            else
            {
                currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().DisableDeleteButton();
            }


        }

        // The "without annotations" row sits directly after the local rows. Its element id equals
        // the sheet count, one past the last valid index, and SetAnnotationSheet receives that
        // value as the no-sheet choice. Example: divider 41 and 3 local rows of 80 give y = -41 -
        // 240 = -281.
        Button noneBtn = Instantiate(ChooseInPopUpButtonPrefab);
        RectTransform noneBtnRect = noneBtn.GetComponent<RectTransform>();
        noneBtnRect.SetParent(ChooseAnnotationsContainer);
        noneBtnRect.localScale = new Vector3(1, 1, 1);
        float singleBtnHeight = noneBtnRect.rect.height;
        float noneBtnYPos = -popUpDividerHeight - localSheetsCount * singleBtnHeight;
        noneBtnRect.anchoredPosition = new Vector2(0, noneBtnYPos);
        noneBtn.GetComponent<ChooseInPopUpButtonBehaviour>().NameTxt.text = VOCABULARY.WithoutAnnotations.Get();// "Without annotations";
        noneBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId = CurrentScore.AnnotationSheets.Count;
        noneBtn.GetComponent<ChooseInPopUpButtonBehaviour>().DisableDeleteButton();
        noneBtn.onClick.AddListener(
            () =>
            {

                int correspondingElementId = noneBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId;
                BasicObjects.Instance.PopupInitializer.ClosePopup(noneBtn.GetComponentInParent<Canvas>());
                AnnotationManager.SetAnnotationSheet(correspondingElementId, VOCABULARY.WithoutAnnotations.Get());// "Without annotations");
                if (PPagingOn)
                {
                    PScroller.UpdateAnnotations();
                }
            }
            );

        // Local rows are stacked downwards from below the first divider, one button height apart.
        // Row i sits at -41 - i*80 in the example above.
        for (int i = 0; i < localSheetButttons.Count; i++)
        {
            localSheetButttons[i].anchoredPosition = new Vector2(0, -popUpDividerHeight - i * singleBtnHeight);
        }

        // The shared heading and divider are placed just below the "without annotations" row, with
        // the text 10 units lower than the divider. Both are shown only when at least one sheet is
        // shared.
        SharedAnnotationsText.anchoredPosition = new Vector2(SharedAnnotationsText.anchoredPosition.x, -popUpDividerHeight - (localSheetsCount + 1) * singleBtnHeight - 10);
        SharedAnnotationsDivider.anchoredPosition = new Vector2(SharedAnnotationsDivider.anchoredPosition.x, -popUpDividerHeight - (localSheetsCount + 1) * singleBtnHeight);
        // Moving the divider to the last sibling index draws it above the rows.
        SharedAnnotationsDivider.SetAsLastSibling();
        SharedAnnotationsText.gameObject.SetActive(sharedSheetsCount > 0);
        SharedAnnotationsDivider.gameObject.SetActive(sharedSheetsCount > 0);
        for (int i = 0; i < sharedSheetButttons.Count; i++)
        {
            // Shared rows start below the second divider and step down by 1.15 button heights.
            // Example with 3 local sheets and 80-high buttons: row 0 is at -82 - 320 = -402, and
            // row 1 is at -402 - 92 = -494.
            sharedSheetButttons[i].anchoredPosition = new Vector2(0, -popUpDividerHeight * 2 - (localSheetsCount + 1) * singleBtnHeight - i * singleBtnHeight * SharedAnnotationHeightMultiplier);
        }
    }

    #region Recordings
    /// <summary>
    /// The data lists hold clones filtered to this score, and the behaviour lists hold the row
    /// objects built from them. FetchLocalRecordingData replaces the local lists, and the shared
    /// lists grow in the fetch coroutine.
    /// </summary>
    public List<RecordingData> LocalRecordings = new List<RecordingData>();
    public List<SharedRecordingData> SharedRecordings = new List<SharedRecordingData>();
    public List<VideoData> LocalVideos = new List<VideoData>();
    public List<RecordingBehaviour> LocalRecBehaviours = new List<RecordingBehaviour>();
    public List<SharedRecordingLineBehaviour> SharedRecBehaviours = new List<SharedRecordingLineBehaviour>();
    public List<VideoBehaviour> LocalVidBehaviours = new List<VideoBehaviour>();
    /// <summary>
    /// Height of the heading strip above each recordings block. SetAccompanimentPopUpSize also uses
    /// it as the height of one divider.
    /// </summary>
    float RecordingsIndicatoreHeight = 60;
    /// <summary>
    /// Shared annotation rows, and every recording and video row in the size calculations, count as
    /// 1.15 times a plain button height.
    /// </summary>
    float SharedAnnotationHeightMultiplier = 1.15f;
    public void FetchLocalRecordingData()
    {
        // The container stays hidden unless this score has at least one local recording or video.
        LocalRecordingContainer.gameObject.SetActive(false);
        bool isTeacherRecording = AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified;
        bool isStudentRecording = AccessManager.Instance.UserType == AccessManager.UserTypes.Student;
        // Remembers which local recording was playing before its row is destroyed, so the rebuilt
        // row with the same Id can be handed back to the preview player. If several report Play,
        // the last one in the list wins.
        int recordingPlayingWithId = -1;
        foreach (RecordingBehaviour recBehaviour in LocalRecBehaviours)
        {
            if (recBehaviour.MyPlayingState == RecordingBehaviour.PlayingState.Play)
            {
                recordingPlayingWithId = recBehaviour.MyRecordingData.Id;
            }
            Destroy(recBehaviour.gameObject);
        }
        foreach (VideoBehaviour vidBehaviour in LocalVidBehaviours)
        {
            Destroy(vidBehaviour.gameObject);
        }
        LocalRecBehaviours = new List<RecordingBehaviour>();
        LocalRecordings = new List<RecordingData>();
        LocalVidBehaviours = new List<VideoBehaviour>();
        LocalVideos = new List<VideoData>();

        // Copies in clones of the current shopping item's recordings and videos whose ScoreId
        // matches this score. With no shopping item both lists stay empty and the container stays
        // hidden.
        ShoppingItem item = ProductDownloaderBehaviour.Instance.CurrentShoppingItem;
        if (item != null)
        {
            foreach (RecordingData recData in item.RecordingsDatas)
            {
                if (recData.ScoreId == CurrentScore.ScoreId)
                {
                    LocalRecordings.Add(recData.Clone());
                }
            }

            foreach (VideoData vidData in item.VideosDatas)
            {
                if (vidData.ScoreId == CurrentScore.ScoreId)
                {
                    LocalVideos.Add(vidData.Clone());
                }
            }
        }

        if (LocalRecordings.Count > 0 || LocalVideos.Count > 0)
        {
            LocalRecordingContainer.gameObject.SetActive(true);
            // The block height is rows times button height times 1.15, plus the 60-unit strip.
            // Example: 2 recordings, 1 video and 80-high buttons give 3*80*1.15 = 276, plus 60 =
            // 336. The block's Y offset is its own height, plus the shared block's height when any
            // shared recordings exist.
            LocalRecordingContainer.sizeDelta = new Vector2(LocalRecordingContainer.sizeDelta.x, (LocalRecordings.Count + LocalVideos.Count) * ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.height * SharedAnnotationHeightMultiplier + RecordingsIndicatoreHeight);
            LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y + (SharedRecordings.Count > 0 ? SharedRecordingContainer.sizeDelta.y : 0f));

            for (int i = 0; i < LocalRecordings.Count; i++)
            {
                RecordingBehaviour currentRecBehaviour = Instantiate(LocalRecPrefab);
                RectTransform currentRecRect = currentRecBehaviour.GetComponent<RectTransform>();
                currentRecRect.SetParent(LocalRecordingContainer);
                currentRecRect.localScale = Vector3.one;
                currentRecRect.localPosition = Vector3.zero;
                // Rows are spaced by the prefab row's own height, starting below the strip. Row i
                // is at -60 - h*i.
                currentRecRect.anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - currentRecRect.sizeDelta.y * i);
                // Rows copy ChooseAccompanimentContainer's width. Start calls
                // SetAccompanimentPopUpSize before this method so that width is already set.
                currentRecRect.sizeDelta = new Vector2(ChooseAccompanimentContainer.sizeDelta.x, currentRecRect.sizeDelta.y);
                // The sharing flag passed to Set is true only for verified teachers and for
                // students.
                currentRecBehaviour.Set(LocalRecordings[i], ProductDownloaderBehaviour.Instance.CurrentSongId, isStudentRecording || isTeacherRecording, null, this);
                LocalRecBehaviours.Add(currentRecBehaviour);
                // If this recording was playing before the rebuild, the new row becomes the
                // preview player's client and is told it has started playing.
                if (recordingPlayingWithId == LocalRecordings[i].Id)
                {
                    PreviewPlayerBehaviour.Instance.client = currentRecBehaviour;
                    PreviewPlayerBehaviour.Instance.client.StartedPlaying();
                }
            }
            for (int i = 0; i < LocalVideos.Count; i++)
            {
                VideoBehaviour currentVidBehaviour = Instantiate(LocalVideoPrefab);
                RectTransform currentVidRect = currentVidBehaviour.GetComponent<RectTransform>();
                currentVidRect.SetParent(LocalRecordingContainer);
                currentVidRect.localScale = Vector3.one;
                currentVidRect.localPosition = Vector3.zero;
                // Video rows continue the stack after the recordings, at slot i plus the number of
                // recordings.
                currentVidRect.anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - currentVidRect.sizeDelta.y * (i + LocalRecordings.Count));
                currentVidRect.sizeDelta = new Vector2(ChooseAccompanimentContainer.sizeDelta.x, currentVidRect.sizeDelta.y);
                currentVidBehaviour.Set(LocalVideos[i], ProductDownloaderBehaviour.Instance.CurrentSongId, isStudentRecording || isTeacherRecording, null, this, ShareVideoPanel, null);
                LocalVidBehaviours.Add(currentVidBehaviour);
            }


        }

        // пересчитываем размер окна "Выбор аккомпонемента"
        SetAccompanimentPopUpSize();
    }

    private void FetchSharedRecordingData(bool showPopUpOnNew)
    {
        // The shared block is hidden until a fetch succeeds. The coroutine handle is kept so that
        // OnInternetNotAvailable can stop a pending request.
        SharedRecordingContainer.gameObject.SetActive(false);
        if (NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            FetchSharedRecordingCoroutine = StartCoroutine(FetchSharedRecordingDataCoroutine(showPopUpOnNew));
        }
    }

    Coroutine FetchSharedRecordingCoroutine = null;
    /// <summary>
    /// Set to true on the first successful fetch and never set back to false in this class, so
    /// OnInternetAvailable starts no further fetches after that.
    /// </summary>
    public bool SharedRecordingsLoaded = false;
    IEnumerator FetchSharedRecordingDataCoroutine(bool showPopUpOnNew)
    {
        string newRecAsName = "";
        string newRecSharerName = "";
        bool showMultipleRecsPopUp = false;

        WWWForm _WWWForm = new WWWForm();
        _WWWForm.AddField("action", "iGetSharedRecordings");
        _WWWForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        _WWWForm.AddField("songId", ProductDownloaderBehaviour.Instance.CurrentSongId);
        _WWWForm.AddField("scoreId", CurrentScore.ScoreId);
        _WWWForm.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        // setId, carrying the score id, is sent only when a default pitch is set.
        if (!string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.DefaultPitch))
        {
            _WWWForm.AddField("setId", CurrentScore.ScoreId);
        }
        // The request goes to SETTINGS.SERVER_ADDR with a timeout argument of 15, and the
        // coroutine waits for it to finish.
        MelvotraRequest tr = new MelvotraRequest(this, _WWWForm, SETTINGS.SERVER_ADDR, 15, "iGetSharedRecordings", true);
        yield return tr.coroutine;
        // On error, FetchSharedRecordingData is called again with the same flag. That hides the
        // block and, if the connection is still reported, starts a new attempt whose handle
        // replaces the stored one. The failed coroutine then ends.
        if (ProductDownloaderBehaviour.WWWRHasError(tr, true, false) == true)
        {
            FetchSharedRecordingData(showPopUpOnNew);
            yield break;
        }
        // success
        SharedRecordingsLoaded = true;
        FetchSharedRecordingCoroutine = null;
        // The response is passed through the encoding fix and parsed as JSON. Element 1 of the
        // top-level list is taken as the array of recording rows.
        JSONObject _JSONObject = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
        _JSONObject = _JSONObject.list[1];

        for (int i = 0; i < _JSONObject.list.Count; i++)
        {
            int localRecId;
            // Field 0 of each row must parse as an int recording id, and rows where it does not
            // are skipped. Fields 1 to 4 fill the text arguments in order.
            if (int.TryParse(_JSONObject[i].list[0].str, out localRecId))
            {
                SharedRecordings.Add(new SharedRecordingData(localRecId, _JSONObject[i].list[1].str, _JSONObject[i].list[2].str, _JSONObject[i].list[3].str, "", "", _JSONObject[i].list[4].str, ProductDownloaderBehaviour.Instance.CurrentSongId, CurrentScore.ScoreId, ProductDownloaderBehaviour.Instance.CurrentInstrumentId)); //as we dont send downloadAddress, send empty string
            }
        }

        // если записей нет, ничего не выводим
        if (SharedRecordings.Count > 0)
        {
            SharedRecordingContainer.gameObject.SetActive(true);
            // Uses the same height formula as the local block: count times button height times
            // 1.15, plus 60. The local block is then pushed down by the shared block's height so
            // the two do not overlap.
            SharedRecordingContainer.sizeDelta = new Vector2(SharedRecordingContainer.sizeDelta.x, SharedRecordings.Count * ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.height * SharedAnnotationHeightMultiplier + RecordingsIndicatoreHeight);
            SharedRecordingContainer.anchoredPosition = new Vector2(SharedRecordingContainer.anchoredPosition.x, SharedRecordingContainer.sizeDelta.y);
            LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y + SharedRecordingContainer.sizeDelta.y);

            for (int i = 0; i < SharedRecordings.Count; i++)
            {
                // создаем крнкретный элемент игрока записи
                SharedRecordingLineBehaviour currentRecBehaviour = Instantiate(SharedRecPrefab);
                RectTransform currentRecRect = currentRecBehaviour.GetComponent<RectTransform>();
                currentRecRect.SetParent(SharedRecordingContainer);
                currentRecRect.localScale = Vector3.one;
                currentRecRect.localPosition = Vector3.zero;
                // Rows are spaced by the prefab row's own height below the 60-unit strip.
                currentRecRect.anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - currentRecRect.sizeDelta.y * i);
                currentRecRect.sizeDelta = new Vector2(ChooseAccompanimentContainer.sizeDelta.x, currentRecRect.sizeDelta.y);
                currentRecBehaviour.Set(SharedRecordings[i], null, this);

                SharedRecBehaviours.Add(currentRecBehaviour);

                // A recording counts as new while its per-id flag in PlayerPrefs is still 0. Every
                // row's flag is then set to 1, so each recording can raise the alert only once on
                // this device. A second new recording sets showMultipleRecsPopUp, and the title
                // and sharer kept are those of the last new one.
                if (PlayerPrefs.GetInt("RecordingFetchedWithId" + SharedRecordings[i].RecordingId.ToString(), 0) == 0)
                {
                    if (newRecAsName != "")
                    {
                        showMultipleRecsPopUp = true;
                    }
                    newRecAsName = SharedRecordings[i].RecordingTitle;
                    newRecSharerName = SharedRecordings[i].ShareEmail;
                }
                PlayerPrefs.SetInt("RecordingFetchedWithId" + SharedRecordings[i].RecordingId.ToString(), 1);
                PlayerPrefs.Save();
            }

            // пересчитываем размер окна "Выбор аккомпонемента"
            SetAccompanimentPopUpSize();

        }

        // show popup
        if (showPopUpOnNew)
        {
            // With several new recordings, verified teachers and students each get a group message
            // and other user types get none. A single new recording produces an alert built from
            // the sharer's email and the recording title. Fetches started by OnInternetAvailable
            // pass false and only set the flags, without showing alerts.
            if (showMultipleRecsPopUp)
            {

                if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
                {
                    NativeWrapper.ShowAlert(VOCABULARY.GroupRecTitle.Get(), VOCABULARY.GroupRecTeacherText.Get());
                }
                else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
                {
                    NativeWrapper.ShowAlert(VOCABULARY.GroupRecTitle.Get(), VOCABULARY.GroupRecStudentsText.Get());
                }

            }
            else if (newRecAsName != "")
            {
                NativeWrapper.ShowAlert(VOCABULARY.NewRecTitle.Get(), VOCABULARY.NewRecText0.Get() + newRecSharerName + VOCABULARY.NewRecText1.Get() + newRecAsName + VOCABULARY.NewRecText2.Get() + VOCABULARY.NewRecText3.Get());
            }
        }
    }

    public void OnInternetNotAvailable()
    {
        // Stops only a fetch that is still pending before the first success. OnInternetAvailable
        // later starts a new one with alerts off.
        if (!SharedRecordingsLoaded && FetchSharedRecordingCoroutine != null)
        {
            StopCoroutine(FetchSharedRecordingCoroutine);
        }
    }
    public void OnInternetAvailable()
    {
        if (!SharedRecordingsLoaded)
        {
            FetchSharedRecordingData(false);
        }
    }

    public void OnDeleteSharedRecording(SharedRecordingLineBehaviour recLine)
    {
        StartCoroutine(DeleteSharedRecordingCoroutine(recLine.MyData.RecordingId));
    }

    /// <summary>
    /// A full-screen preloader covers the screen during the request. The sender value is "teacher"
    /// for verified teachers, "student" for students and "friend" for everyone else.
    /// </summary>
    IEnumerator DeleteSharedRecordingCoroutine(int recId)
    {
        BasicObjects.Instance.PopupInitializer.OpenPopup(StudioPlayer.FullScreenPreloaderCanvas);
        string sender = "friend";
        if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
        {
            sender = "teacher";
        }
        else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
        {
            sender = "student";
        }
        WWWForm form = new WWWForm();
        form.AddField("action", "iDeleteSharedRecording");
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("recordingId", recId.ToString());
        form.AddField("sender", sender);
        MelvotraRequest tr = new MelvotraRequest(this, form, SETTINGS.SERVER_ADDR, 15, "iDeleteSharedRecording", true);
        yield return tr.coroutine;
        // On failure the code shows a network alert, disposes of the request and closes the
        // preloader, leaving the list and layout unchanged.
        if (ProductDownloaderBehaviour.WWWRHasError(tr, true, false) == true)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            Debug.Log("iDeleteSharedRecording error: " + tr.Error);
            tr.Dispose();
            BasicObjects.Instance.PopupInitializer.ClosePopup(StudioPlayer.FullScreenPreloaderCanvas);
            yield break;
        }

        // remove from data
        int removedRecIndex = 0;
        // Removes the first data entry whose RecordingId matches, then finds and destroys the row
        // whose data has the same id.
        for (int i = 0; i < SharedRecordings.Count; i++)
        {
            if (SharedRecordings[i].RecordingId == recId)
            {
                removedRecIndex = i;
                break;
            }
        }
        SharedRecordings.RemoveAt(removedRecIndex);

        // remove recording behaviour
        removedRecIndex = 0;
        for (int i = 0; i < SharedRecBehaviours.Count; i++)
        {
            if (SharedRecBehaviours[i].MyData.RecordingId == recId)
            {
                removedRecIndex = i;
                break;
            }
        }
        Destroy(SharedRecBehaviours[removedRecIndex].gameObject);
        yield return null; // giving time to destroy to have an result
        SharedRecBehaviours.RemoveAt(removedRecIndex);

        // recalc layout
        if (SharedRecordings.Count == 0)
        {
            SharedRecordingContainer.gameObject.SetActive(false);
            LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y);
        }
        else
        {
            for (int i = 0; i < SharedRecBehaviours.Count; i++)
            {
                SharedRecBehaviours[i].MyRect.anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - SharedRecBehaviours[i].MyRect.sizeDelta.y * i);
            }
            SharedRecordingContainer.sizeDelta = new Vector2(SharedRecordingContainer.sizeDelta.x, SharedRecordings.Count * ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.height * SharedAnnotationHeightMultiplier + RecordingsIndicatoreHeight);
            SharedRecordingContainer.anchoredPosition = new Vector2(SharedRecordingContainer.anchoredPosition.x, SharedRecordingContainer.sizeDelta.y);
            LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y + SharedRecordingContainer.sizeDelta.y);
        }

        // пересчитываем размер окна "Выбор аккомпонемента"
        SetAccompanimentPopUpSize();

        tr.Dispose();
        BasicObjects.Instance.PopupInitializer.ClosePopup(StudioPlayer.FullScreenPreloaderCanvas);
    }

    /// <summary>
    /// Sharing needs a connection. SetData receives false for a recording, along with the
    /// recording's name, id, file address, song id, score id and server URL.
    /// </summary>
    public void OnShareLocalRecording(RecordingBehaviour recLine)
    {
        if (NetworkManagerBehaviour.Instance.IsInternetAvailable == false)
        {
            NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.InternetConnectionRequired.Get());
            return;
        }
        BasicObjects.Instance.PopupInitializer.OpenPopup(ShareInStudioPopUpCanvas);
        ShareInStudioPopUpCanvas.GetComponent<ShareInStudioPanelBehaviour>().SetData(false, recLine.MyRecordingData.Name, recLine.MyRecordingData.Id, recLine.MyRecordingData.Address, ProductDownloaderBehaviour.Instance.CurrentSongId, CurrentScore.ScoreId, recLine.MyRecordingData.ServerURL);
    }

    public void OnDeleteLocalRecording(RecordingBehaviour recLine)
    {
        // remove from device
        if (!ProductDownloaderBehaviour.Instance.DeleteRecordingFile(ProductDownloaderBehaviour.Instance.CurrentSongId, recLine.MyRecordingData.Id))
        {
            Debug.Log("MyCabinetMenuBehaviour: No recordign to delete with id " + recLine.MyRecordingData.Id.ToString());
            return;
        }

        // remove from data
        int removedRecIndex = 0;
        for (int i = 0; i < LocalRecordings.Count; i++)
        {
            if (LocalRecordings[i].Id == recLine.MyRecordingData.Id)
            {
                removedRecIndex = i;
                break;
            }
        }
        LocalRecordings.RemoveAt(removedRecIndex);

        // remove recordiung behaviour
        LocalRecBehaviours.Remove(recLine);
        Destroy(recLine.gameObject);

        // recalc layout
        if (LocalRecordings.Count + LocalVideos.Count == 0)
        {
            LocalRecordingContainer.gameObject.SetActive(false);
        }
        else
        {
            for (int i = 0; i < LocalRecBehaviours.Count; i++)
            {
                LocalRecBehaviours[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - LocalRecBehaviours[i].GetComponent<RectTransform>().sizeDelta.y * i);
            }
            for (int i = 0; i < LocalVidBehaviours.Count; i++)
            {
                LocalVidBehaviours[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - LocalVidBehaviours[i].GetComponent<RectTransform>().sizeDelta.y * (i + LocalRecBehaviours.Count));
            }
            LocalRecordingContainer.sizeDelta = new Vector2(LocalRecordingContainer.sizeDelta.x, (LocalRecordings.Count + LocalVideos.Count) * ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.height * SharedAnnotationHeightMultiplier + RecordingsIndicatoreHeight);
            if (SharedRecordings.Count == 0)
            {
                LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y);
            }
            else
            {
                LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y + SharedRecordingContainer.sizeDelta.y);
            }
        }
        // пересчитываем размер окна "Выбор аккомпонемента"
        SetAccompanimentPopUpSize();
    }

    public void OnDeleteLocalVideo(VideoBehaviour vidLine)
    {
        // remove from device
        if (!ProductDownloaderBehaviour.Instance.DeleteVideoFile(ProductDownloaderBehaviour.Instance.CurrentSongId, vidLine.MyVideoData.Id))
        {
            Debug.Log("MyCabinetMenuBehaviour: No video to delete with id " + vidLine.MyVideoData.Id.ToString());
            return;
        }

        // remove from data
        int removedVidIndex = 0;
        for (int i = 0; i < LocalVideos.Count; i++)
        {
            if (LocalVideos[i].Id == vidLine.MyVideoData.Id)
            {
                removedVidIndex = i;
                break;
            }
        }
        LocalVideos.RemoveAt(removedVidIndex);

        // remove videooding behaviour
        LocalVidBehaviours.Remove(vidLine);
        Destroy(vidLine.gameObject);

        // recalc layout
        if (LocalRecordings.Count + LocalVideos.Count == 0)
        {
            LocalRecordingContainer.gameObject.SetActive(false);
        }
        else
        {
            for (int i = 0; i < LocalRecBehaviours.Count; i++)
            {
                LocalRecBehaviours[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - LocalRecBehaviours[i].GetComponent<RectTransform>().sizeDelta.y * i);
            }
            for (int i = 0; i < LocalVidBehaviours.Count; i++)
            {
                LocalVidBehaviours[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -RecordingsIndicatoreHeight - LocalVidBehaviours[i].GetComponent<RectTransform>().sizeDelta.y * (i + LocalRecBehaviours.Count));
            }
            LocalRecordingContainer.sizeDelta = new Vector2(LocalRecordingContainer.sizeDelta.x, (LocalRecordings.Count + LocalVideos.Count) * ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.height * SharedAnnotationHeightMultiplier + RecordingsIndicatoreHeight);
            if (SharedRecordings.Count == 0)
            {
                LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y);
            }
            else
            {
                LocalRecordingContainer.anchoredPosition = new Vector2(LocalRecordingContainer.anchoredPosition.x, LocalRecordingContainer.sizeDelta.y + SharedRecordingContainer.sizeDelta.y);
            }
        }
        // пересчитываем размер окна "Выбор аккомпонемента"
        SetAccompanimentPopUpSize();
    }

    // пересчёт размера окна "Выбор аккомпонемента" с данными записями
    public void SetAccompanimentPopUpSize()
    {
        float SheetPopUpHeightOffest = 110; // увеличение окна для отбора ролика
        float SheetPopUpMaxHeightOffset = SETTINGS.PhoneMode ? 186 : 186; // отступ сверху и снизу окна
        float SheetPopUpContainerOffestY = SETTINGS.PhoneMode ? 53 : 10;

        // пересчитываем текущую высоту экрана, т.к. в этот момент времени он отличается
        float _screenHeight = (this.MainCanvasScaler.referenceResolution.x / Screen.width * Screen.height);
        // The row count is the number of accompaniments, plus one for the no-accompaniment row
        // unless MultiTrack is 1, plus every recording and video at 1.15 each. Example: 4
        // accompaniments, not multitrack, 2 recordings give 4 + 1 + 2.3 = 7.3 rows.
        float _desiredHeight = (CurrentScore.Accompaniments.Count + (CurrentScore.MultiTrack == 1 ? 0 : 1) + (LocalRecordings.Count + SharedRecordings.Count + LocalVideos.Count) * SharedAnnotationHeightMultiplier);
        // One 60-unit divider is added for each recordings block that is not empty: local
        // recordings and videos, and shared recordings.
        float dividers = RecordingsIndicatoreHeight * ((LocalRecordings.Count + LocalVideos.Count > 0 ? 1 : 0) + (SharedRecordings.Count > 0 ? 1 : 0));

        // Continuing the example with 80-high buttons and local recordings only: 7.3*80 = 584,
        // plus 60 = 644. The visible height is then the smaller of the screen room and 644 + 110 =
        // 754.
        float desiredHeight = (float)_desiredHeight * ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.height + dividers;
        float currentHeight = Mathf.Min(_screenHeight - SheetPopUpMaxHeightOffset - SheetPopUpContainerOffestY, desiredHeight + (float)SheetPopUpHeightOffest);

        float _scrollPanelScrollbarOffset;
        if ((float)desiredHeight + SheetPopUpHeightOffest >= currentHeight)
        {
            ChooseAccompanimentScrollView.GetComponent<ScrollRect>().vertical = true;
            _scrollPanelScrollbarOffset = 30;
        }
        else
        {
            ChooseAccompanimentScrollView.GetComponent<ScrollRect>().vertical = false;
            _scrollPanelScrollbarOffset = 0;
        }

        // Multitrack rows, which carry volume sliders, are given 1.29 times the prefab width.
        // Other rows use the prefab width.
        float _currentWidth = ((RectTransform)ChooseInPopUpButtonPrefab.transform).rect.width * (CurrentScore.MultiTrack == 1 ? 1.29f : 1f);// пересчитываем текущую ширину
        ChooseAccompanimentScrollView.sizeDelta = new Vector2(_currentWidth + _scrollPanelScrollbarOffset, currentHeight);// пересчитываем ширину и высоту снаружи
        ChooseAccompanimentContainer.sizeDelta = new Vector2(_currentWidth, desiredHeight);// выставляем ширину и высоту внутри
    }

    #endregion
    // Use this for initialization
    void Start()
    {


        // The change-level buttons are kept only for a multi-score song with no available pitches.
        // In every other case both are destroyed.
        if ((StudioDataHolder.MultiScore == false || StudioDataHolder.AvailablePitches.Count > 0))
        {
            Destroy(ChangeLevelButton.gameObject);
            Destroy(PanelChangeLevelButton.gameObject);
        }
        if (StudioDataHolder.AvailablePitches.Count > 0)
        {
            // When pitches are available, the pitch and tempo controls are shown and the tempo
            // pop-up is widened to 232. On phone the annotation and accompaniment buttons shrink
            // to 260 wide; on tablet their container moves 30 units left.
            PitchAndTempo.SetActive(true);
            TempoPopUpBackground.sizeDelta = new Vector2(BigTempoPopUpWidth, TempoPopUpBackground.sizeDelta.y);
            if (SETTINGS.PhoneMode == true)
            {
                ChooseAnnotationsButton.sizeDelta = new Vector2(PhoneAnnotationSmallButtonWidth, ChooseAnnotationsButton.sizeDelta.y);
                ChooseAccompanimentButton.sizeDelta = new Vector2(PhoneAnnotationSmallButtonWidth, ChooseAccompanimentButton.sizeDelta.y);
            }
            else
            {
                TabletAccAnnContainer.anchoredPosition += new Vector2(TabletAnnotationSmallOffset, 0);
            }
        }
        else
        {
            PitchAndTempo.SetActive(false);
        }

        // The sheet pop-up is built first because its sort fixes the indices used in the selection
        // below.
        CreateAnnotationSheetPopUp();
        bool hasLocalSheets = false;
        if (CurrentScore.AnnotationSheets.Count > 0)
        {
            // Selects the last local sheet (SharingStatus 0) in the sorted list, so shared sheets
            // are never chosen automatically. With no local sheet, index AnnotationSheets.Count
            // selects the "without annotations" entry.
            for (int i = CurrentScore.AnnotationSheets.Count - 1; i >= 0; i--)
            {
                if (CurrentScore.AnnotationSheets[i].SharingStatus == 0)
                {
                    hasLocalSheets = true;
                    AnnotationManager.SetAnnotationSheet(i, CurrentScore.AnnotationSheets[i].Name.Get());
                    break;
                }
            }
        }
        if (hasLocalSheets == false)
        {
            AnnotationManager.SetAnnotationSheet(CurrentScore.AnnotationSheets.Count, VOCABULARY.WithoutAnnotations.Get());// "Without annotations");
        }


        ChooseAccompanimentScrollView.GetComponent<ScrollViewRenderRequesterBehaviour>().RemoveListener();
        // Sizing runs before FetchLocalRecordingData because the recording rows copy the
        // accompaniment container's width. The local fetch and later the shared coroutine each
        // resize the pop-up again.
        SetAccompanimentPopUpSize();
        FetchLocalRecordingData();
        FetchSharedRecordingData(true);

        for (int i = 0; i < CurrentScore.Accompaniments.Count; i++)
        {
            // Accompaniment rows are stacked from the top, one button height apart, at -i*height.
            // Each row stores its index, and its click handler passes that index to the player,
            // updates the selected label and closes the pop-up.
            Button currentBtn = Instantiate(ChooseInPopUpButtonPrefab);
            RectTransform currentBtnRect = currentBtn.GetComponent<RectTransform>();
            currentBtnRect.SetParent(ChooseAccompanimentContainer);
            currentBtnRect.localScale = new Vector3(1, 1, 1);
            float _offsetY = -i * currentBtnRect.rect.height;
            currentBtnRect.anchoredPosition = new Vector2(0, _offsetY);
            currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().NameTxt.text = CurrentScore.Accompaniments[i].Name.Get().Trim();
            currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId = i;
            currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().DisableDeleteButton();



            currentBtn.onClick.AddListener(
                () =>
                {

                    int correspondingElementId = currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId;
                    StudioPlayer.OnChooseAccompanimentButtonClick(correspondingElementId);
                    SelectedAccompanimentText.text = CurrentScore.Accompaniments[correspondingElementId].Name.Get().Trim();
                    BasicObjects.Instance.PopupInitializer.ClosePopup(currentBtn.GetComponentInParent<Canvas>());
                }
                );


            //SLIDERS
            if (CurrentScore.MultiTrack == 1)
            {
                // The slider starts from a volume stored per accompaniment index and score id,
                // falling back to the accompaniment's DefaultVolume. Example key pattern: index 2
                // of score 7 reads "SelectedSliderWithIndexForScore2_7".
                float currentSelectedSliderValue = PlayerPrefs.GetFloat("SelectedSliderWithIndexForScore" + i.ToString() + "_" + CurrentScore.ScoreId.ToString(), CurrentScore.Accompaniments[i].DefaultVolume);
                currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>().EnableVolumeSlider(StudioPlayer, currentSelectedSliderValue);
                currentBtn.enabled = false; // БЛОКИРОВКА НАЖАТИЯ ВСЕГО ПОПАПА ПО ЖЕЛАНИЮ ЗАКАЗЧИКА !!!
            }
            ChooseAccompanimentButtonsInPopUp.Add(currentBtn.GetComponent<ChooseInPopUpButtonBehaviour>());
        }
        // Only when MultiTrack is 0, a no-accompaniment row follows the last accompaniment. Its
        // element id equals the accompaniment count.
        if (CurrentScore.MultiTrack == 0)
        {
            Button noneBtn = Instantiate(ChooseInPopUpButtonPrefab);
            RectTransform noneBtnRect = noneBtn.GetComponent<RectTransform>();
            noneBtnRect.SetParent(ChooseAccompanimentContainer);
            noneBtnRect.localScale = new Vector3(1, 1, 1);
            float _offsetYNone = -CurrentScore.Accompaniments.Count * noneBtnRect.rect.height;
            noneBtnRect.anchoredPosition = new Vector2(0, _offsetYNone);
            noneBtn.GetComponentInChildren<Text>().text = VOCABULARY.NoAccompaniment.Get();// "No Accompaniment";
            noneBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId = CurrentScore.Accompaniments.Count;
            noneBtn.GetComponent<ChooseInPopUpButtonBehaviour>().DisableDeleteButton();

            noneBtn.onClick.AddListener(
                () =>
                {

                    int correspondingElementId = noneBtn.GetComponent<ChooseInPopUpButtonBehaviour>().CorrespondingElementId;
                    StudioPlayer.OnChooseAccompanimentButtonClick(correspondingElementId);
                    SelectedAccompanimentText.text = VOCABULARY.NoAccompaniment.Get();// "No Accompaniment";
                    BasicObjects.Instance.PopupInitializer.ClosePopup(noneBtn.GetComponentInParent<Canvas>());
                }
                );
        }
        ChooseAccompanimentScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

        // Guides are considered only when the song was not opened from a folder, or when that
        // folder's auto-play flag is not 1.
        if (StudioDataHolderBehaviour.Instance.StartingSongFromFolderName == "" || PlayerPrefs.GetInt("AutoPlayStartForFolder" + StudioDataHolderBehaviour.Instance.StartingSongFromFolderName, 0) != 1)
        {
            if (StudioDataHolderBehaviour.Instance.MusicTheoryRythmsType == MT_SONG_TYPE.None)
            {
                // Drums scores that did not arrive through auto-play to the end open the
                // intermediate guide on their first drums visit. The guide pop-up is switched to
                // its drums form on every such visit.
                if (StudioDataHolderBehaviour.Instance.InstrumentId == InstrumentDataConverter.DrumsID && StudioDataHolderBehaviour.Instance.FinishedWithAutoPlayAtTheEnd == false)
                {
                    if (PlayerPrefs.GetInt("StudioDrumsOpenedFirstTime") != 1)
                    {
                        StudioPlayer.OpeningExtraGuideForTheFirstTime = true;
                        StudioPlayer.OpenIntermediateGuide();
                        PlayerPrefs.SetInt("StudioDrumsOpenedFirstTime", 1);
                        PlayerPrefs.Save();
                    }
                    StudioPlayer.IntermediateMTGuidePopUp.GetComponent<IntermediateGuideBehaviour>().TransformToDrums();
                }
                else
                {
                    // Other plain scores show the general guide on the first studio visit. On
                    // later visits the webcam guide opens once, on iOS only, provided settings are
                    // not set to open automatically and the settings pop-up is not showing.
                    if (PlayerPrefs.GetInt("StudioOpenedFirstTime") != 1)
                    {
                        StudioPlayer.OnGuideButtonClick();
                        PlayerPrefs.SetInt("StudioOpenedFirstTime", 1);
                        PlayerPrefs.Save();
                    }
                    else
                    {


                        // OnSwitchToPageMode sets AutoStartSettings to true before reloading,
                        // which keeps the webcam guide from opening on top of the reload.
                        if (PopupInitializerBehaviour.AutoStartSettings == false && BasicObjects.Instance.PopupInitializer.SettingsStudioPopup.gameObject.activeSelf == false)
                        {
                            if (PlayerPrefs.GetInt("StudioWebCamOpenedFirstTime") != 1)
                            {
                                if (MyPlatform.IOS == true)
                                {
                                    BasicObjects.Instance.PopupInitializer.OpenPopup(StudioPlayer.WebCamGuidePopUp);
                                    PlayerPrefs.SetInt("StudioWebCamOpenedFirstTime", 1);
                                    PlayerPrefs.Save();
                                }

                            }
                        }
                    }
                }
            }
            else
            {
                // play MT Point Game or other
                switch (StudioDataHolderBehaviour.Instance.MusicTheoryRythmsType)
                {
                    case MT_SONG_TYPE.Rythm:
                        {
                            if (PlayerPrefs.GetInt("StudioMTRythmOpenedFirstTime") != 1)
                            {
                                StudioPlayer.OpeningExtraGuideForTheFirstTime = true;
                                StudioPlayer.OpenMTGuide();
                                PlayerPrefs.SetInt("StudioMTRythmOpenedFirstTime", 1);
                                PlayerPrefs.Save();
                            }
                            break;
                        }
                    case MT_SONG_TYPE.Read:
                        {
                            if (PlayerPrefs.GetInt("StudioMTReadOpenedFirstTime") != 1)
                            {
                                StudioPlayer.OpeningExtraGuideForTheFirstTime = true;
                                StudioPlayer.OpenMTGuide();
                                PlayerPrefs.SetInt("StudioMTReadOpenedFirstTime", 1);
                                PlayerPrefs.Save();
                            }
                            break;
                        }
                    case MT_SONG_TYPE.Poly:
                        {
                            if (PlayerPrefs.GetInt("StudioMTPolyOpenedFirstTime") != 1)
                            {
                                StudioPlayer.OpeningExtraGuideForTheFirstTime = true;
                                StudioPlayer.OpenMTGuide();
                                PlayerPrefs.SetInt("StudioMTPolyOpenedFirstTime", 1);
                                PlayerPrefs.Save();
                            }
                            break;
                        }
                    case MT_SONG_TYPE.Sing:
                        {
                            if (PlayerPrefs.GetInt("StudioMTSingOpenedFirstTime") != 1)
                            {
                                StudioPlayer.OpeningExtraGuideForTheFirstTime = true;
                                StudioPlayer.OpenMTGuide();
                                PlayerPrefs.SetInt("StudioMTSingOpenedFirstTime", 1);
                                PlayerPrefs.Save();
                            }
                            break;
                        }
                }
            }
        }

        if (CurrentScore.TableOfContents.Count < 1)
            TableOfContentsOpener.gameObject.SetActive(false);

        // The rating check is skipped after an auto-play arrival and while the webcam guide is
        // visible. The auto-play flags are then cleared so the next open behaves normally.
        if(StudioDataHolderBehaviour.Instance.FinishedWithAutoPlay == false && StudioPlayer.WebCamGuidePopUp.gameObject.activeSelf == false)
        {
            StartCoroutine(CheckSongRatingPopUpCoroutine());
        }

        StudioDataHolderBehaviour.Instance.FinishedWithAutoPlay = false;
        StudioDataHolderBehaviour.Instance.FinishedWithAutoPlayAtTheEnd = false;
    }

    IEnumerator CheckSongRatingPopUpCoroutine()
    {
        // Stops at once when offline or when this song is already marked as rated on the device.
        if(NetworkManagerBehaviour.Instance.IsInternetAvailable == false || PlayerPrefs.GetInt("RatedSongWithId" + ProductDownloaderBehaviour.Instance.CurrentSongId.ToString(), 0) == 1)
        {
            yield break;
        }

        string allowDateString = PlayerPrefs.GetString("SongRateAllowDate", "");
        if (!string.IsNullOrEmpty(allowDateString))
        {
            // A stored allow date postpones the prompt until that UTC time has passed. If
            // ParseDate returns no value, the date is ignored.
            DateTime? parsedDate = AccessManager.ParseDate(allowDateString);
            if (parsedDate.HasValue && DateTime.UtcNow < parsedDate.Value)
            {
                yield break;
            }
        }

        // The opening counter is only read here. The check passes when the count plus 5 is a
        // multiple of 10, so counts 5, 15, 25 and so on.
        if ((PlayerPrefs.GetInt("NumberOfOpeningsForSongWithId"+ ProductDownloaderBehaviour.Instance.CurrentSongId.ToString(), 0) + 5)%10==0)
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "iCheckSongRating");
            form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
            form.AddField("songId", ProductDownloaderBehaviour.Instance.CurrentSongId);
            MelvotraRequest tr = new MelvotraRequest(this, form, SETTINGS.SERVER_ADDR, 5, "iCheckSongRating", true);
            yield return tr.coroutine;
            // A failed request, or a server reply of "1", ends the check. The reply "1" also
            // stores the rated flag, so later opens stop at the first test.
            if (tr.Result != UnityWebRequest.Result.Success || tr.Response == "1")
            {
                if (tr.Response == "1")
                {
                    PlayerPrefs.SetInt("RatedSongWithId" + ProductDownloaderBehaviour.Instance.CurrentSongId.ToString(), 1);
                    PlayerPrefs.Save();
                }
                yield break;
            }
            // After the pop-up opens, the next allowed date is set 10 days from now in UTC and
            // written with SETTINGS.DATE_FORMAT.
            if (SongRatingPopUpCanvas != null)
            {
                BasicObjects.Instance.PopupInitializer.OpenPopup(SongRatingPopUpCanvas);
                DateTime allowDate = DateTime.UtcNow.AddDays(10);
                PlayerPrefs.SetString("SongRateAllowDate", allowDate.ToString(SETTINGS.DATE_FORMAT));
                PlayerPrefs.Save();
            }
        }
        yield return null;
    }

    // Update is called once per frame
    void Update()
    {        
        // Any change in pixel size stops the visual instruments, pauses playback, resets the
        // camera safe area and cancels text-annotation creation. It then resizes the page scroller
        // in page mode, refits, refocuses the cursor a frame later and stores the new size. The
        // sheet pop-up is rebuilt, which sorts again and recreates every row and handler, and the
        // accompaniment pop-up is resized.
        if (Screen.width != adjustedScreenSize.x || Screen.height != adjustedScreenSize.y)
        {
            StudioPlayer.VisualInstrumentsManager.StopVisualInstruments();
            StudioPlayer.OnFullScreenPauseClick();
            StudioPlayer.VisualInstrumentsManager.ResetCameraSafeArea();
            TACreator.OnCancelButtonClick();            
            if (PPagingOn)
            {
                PScroller.OnResize(false);
                StudioPlayer.VisualInstrumentsManager.ResetCameraSafeArea();
            }
            ScaleScoresContainerToFitTheScreen();
            StartCoroutine(StudioPlayer.FocusOnCursorInAFrameCoroutine());
            adjustedScreenSize = new Vector2(Screen.width, Screen.height);
            CreateAnnotationSheetPopUp();
            SetAccompanimentPopUpSize();
        }
    }

    [Range(0.0f, 1.0f)]
    public float scaleValue = 0.5f;

    [Range(0.1f, 1.0f)]
    public float MinimumScoreScale = 0.5f;

    /// <summary>
    /// Turns an absolute scale into the relative delta that OnPinchZoom expects. Example: current
    /// scale 0.8 and target 1.0 give 1.0/0.8 - 1 = 0.25, and OnPinchZoom multiplies 0.8 by 1.25 to
    /// reach 1.0. The pinch offset is zero, and the edge scale comes from the swipe detector.
    /// </summary>
    public void ScaleTo(float newScale)
    {
        OnPinchZoomStart();
        float _offset = newScale / ScoresContainer.localScale.x - 1;
        OnPinchZoom(_offset, Vector2.zero, SwipeDetector.GetEdgingScale());
        PagingImageLoader.UpdateView();
    }

    public void ScaleToLineWidthEdge()
    {
        ScaleTo(SwipeDetector.GetEdgingScale());
    }


    float PinchZoomStartOffsetX = 0;
    /// <summary>
    /// Stores the scroller's left inset minus half the width lost by scaling below 1. Example:
    /// width 1000 at scale 0.8 loses 100 on each side.
    /// </summary>
    public void OnPinchZoomStart()
    {
        // when zoomOut to standart - а image smaller than screen.
        float _halfWidth = ScoresContainer.rect.width * (1 - ScoresContainer.localScale.x) * 0.5f; // half width of the untested image
        PinchZoomStartOffsetX = ScoresScroller.offsetMin.x - _halfWidth;
    }

    public float GetMinZoomValue()
    {
        // Matches the lower clamp that OnPinchZoom applies.
        return 0.3f;
    }

    public float GetMaxZoomValue()
    {
        // The maximum is twice the scroller height, or in page mode twice the tallest page,
        // divided by the tallest score image. Example: 900 and 600 give 3.0.
        if (!PPagingOn)
        {
            return ScoresScroller.rect.height * 2 / SETTINGS.SCORE_IMAGE_MAX_HEIGHT;
        }
        else
        {
            return PScroller.MaxPageHeight * 2 / SETTINGS.SCORE_IMAGE_MAX_HEIGHT;
        }
    }

    public float GetCurrentZoomValue()
    {
        if (!PPagingOn)
        {
            return ScoresContainer.localScale.x;
        }
        else
        {
            return PScroller.CurrentScale;
        }
    }

    public void OnPinchZoom(float pinchZoomDelta, Vector2 pinchPosDelta, float edgeScale)
    {
        // The current scroll positions are read first, so the new ones can be set relative to them
        // after the scale and the fit change the content size.
        float oldVerticalNormalizedPositon = ScoresScroller.GetComponent<ScrollRect>().verticalNormalizedPosition;
        float newVerticalNormalizedPosition;

        float oldHorizontalNormalizedPositon = ScoresScroller.GetComponent<ScrollRect>().horizontalNormalizedPosition;
        float newHorizontalNormalizedPosition;

        float scoresContainerScaledHeight = ScoresContainer.rect.height * ScoresContainer.localScale.y;
        float scoresContainerScaledWidth = ScoresContainer.rect.width * ScoresContainer.localScale.x;


        float canvasHeight = MainCanvasScaler.referenceResolution.x / Screen.width * Screen.height; // пересчитываем текущую высоту экрана
        float areaHeight = canvasHeight - scoresScrollerOriginalSizeDeltaY;
        float deltaY = areaHeight - scoresContainerScaledHeight;

        // When the scaled content is taller than the area, the vertical pinch offset becomes a
        // fraction of the overflow. Otherwise there is nothing to scroll and the shift is 0.
        if (deltaY < 0)
        {
            newVerticalNormalizedPosition = pinchPosDelta.y / (scoresContainerScaledHeight - areaHeight);
        }
        else
        {
            newVerticalNormalizedPosition = 0;
        }
        float oldScale = ScoresContainer.localScale.x;
        // The new scale is the old scale times (1 + delta). It is clamped so that the tallest
        // score image is at most three scroller heights, and so that the scale is at least 0.3.
        // Example: a 900-high scroller and 300-high images cap the scale at 9.
        float newScale = ScoresContainer.localScale.x * (1 + pinchZoomDelta);
        if (SETTINGS.SCORE_IMAGE_MAX_HEIGHT * newScale > ScoresScroller.rect.height * 3)
        {
            newScale = ScoresScroller.rect.height * 3 / SETTINGS.SCORE_IMAGE_MAX_HEIGHT;
        }
        else if (newScale < 0.3f)
        {
            newScale = 0.3f;
        }


        // Crossing scale 1 upwards, or crossing the edge scale downwards, recentres horizontally
        // at 0.5. While both scales are above the edge scale, the horizontal pinch offset is
        // converted into a normalized shift; in all other cases there is no horizontal shift.
        if ((oldScale <= 1 && newScale >= 1) || (oldScale >= edgeScale && newScale <= edgeScale))// opt 1 - center it
        {
            oldHorizontalNormalizedPositon = 0.5f;
            newHorizontalNormalizedPosition = 0;
        }
        else if (oldScale > edgeScale && newScale > edgeScale)
        {
            newHorizontalNormalizedPosition = pinchPosDelta.x / (SETTINGS.SCORE_IMAGE_WIDTH * (1 - newScale));
        }
        else
        {
            newHorizontalNormalizedPosition = 0;
        }


        // This factor is the scale at which all score lines together fit the scroller height.
        // Example: height 900, tallest image 300 and 5 lines give 0.6. Crossing it upwards makes
        // the final vertical position old - (old - 1) = 1, which is the top.
        float factorToEdgeBottom = ScoresScroller.rect.height / SETTINGS.SCORE_IMAGE_MAX_HEIGHT / StudioDataHolderBehaviour.Instance.CurrentScore.ScoreLines.Count;
        if (oldScale <= factorToEdgeBottom && newScale >= factorToEdgeBottom)
        {
            Debug.Log("GOT THE VERTICAL LIMIT !!!");
            newVerticalNormalizedPosition = oldVerticalNormalizedPositon - 1;
        }


        ScoresContainer.localScale = new Vector3(newScale, newScale, newScale);

        ScaleScoresContainerToFitTheScreen(); // only to fix jump 
        ScoresScroller.GetComponent<ScrollRect>().verticalNormalizedPosition = oldVerticalNormalizedPositon - newVerticalNormalizedPosition;
        ScoresScroller.GetComponent<ScrollRect>().horizontalNormalizedPosition = oldHorizontalNormalizedPositon + newHorizontalNormalizedPosition;
    }

    public void OnScalePlusButtonClick()
    {
        // Raises scaleValue by 0.1 up to 1.0, then refits and scrolls back to the cursor.
        scaleValue += 0.1f;
        if (scaleValue > 1.0f)
        {
            scaleValue = 1.0f;
        }
        ScaleScoresContainerToFitTheScreen();
        StudioPlayer.SetScoresScrollerToCursor();
    }

    public void OnScaleMinusButtonClick()
    {
        // Lowers scaleValue by 0.1 down to 0.1, then refits and scrolls back to the cursor.
        scaleValue -= 0.1f;
        if (scaleValue < 0.1f)
        {
            scaleValue = 0.1f;
        }
        ScaleScoresContainerToFitTheScreen();
        StudioPlayer.SetScoresScrollerToCursor();
    }

    //Select an annotation sheet on annotation sheet list "search"
    public void MarkSelectedAnnotationSheet(int sheetId)
    {
        // Runs only on phone. It marks the active row whose element id matches and unmarks the
        // others, so passing the sheet count marks the "without annotations" row.
        if (SETTINGS.PhoneMode == false)
        {
            return;
        }
        var currentSelectableItems = ChooseAnnotationsContainer.GetComponentsInChildren<ChooseInPopUpButtonBehaviour>();
        for (int i = 0; i < currentSelectableItems.Length; i++)
        {
            if (currentSelectableItems[i].CorrespondingElementId == sheetId)
            {
                currentSelectableItems[i].MarkSelected();
            }
            else
            {
                currentSelectableItems[i].MarkUnSelected();
            }
        }
    }

    // Select current accompaniment on score "search"
    public void MarkSelectedAccompaniment(int accompanimentId)
    {
        // Runs only on phone, for scores without pitch choices that are not multitrack.
        if (SETTINGS.PhoneMode == false || StudioDataHolderBehaviour.Instance.AvailablePitches.Count > 0 || StudioPlayer.CurrentScore.MultiTrack == 1)
        {
            return;
        }
        var currentSelectableItems = ChooseAccompanimentContainer.GetComponentsInChildren<ChooseInPopUpButtonBehaviour>();
        for (int i = 0; i < currentSelectableItems.Length; i++)
        {
            if (currentSelectableItems[i].CorrespondingElementId == accompanimentId)
            {
                currentSelectableItems[i].MarkSelected();
            }
            else
            {
                currentSelectableItems[i].MarkUnSelected();
            }
        }
    }

    void ScaleScoresContainerToFitTheScreen(float xOffset = 0)
    {
        if (!PPagingOn)
        {
            float scoresContainerScaledHeight = ScoresContainer.rect.height * ScoresContainer.localScale.y;
            float scoresContainerScaledWidth = ScoresContainer.rect.width * ScoresContainer.localScale.x;


            // The canvas height is the reference width scaled to the screen's aspect ratio.
            // Example: reference width 1024 on a 2048x1536 screen gives 768.
            float canvasHeight = MainCanvasScaler.referenceResolution.x / Screen.width * Screen.height; // пересчитываем текущую высоту экрана
            float canvasWidth = MainCanvasScaler.referenceResolution.y;
            // The area for the score is the canvas height minus the stored margin, plus the main
            // panel's Y offset, minus the title height. The visual instrument's height is then
            // taken off the spare space.
            float areaHeight = canvasHeight - scoresScrollerOriginalSizeDeltaY + StudioMainPanel.anchoredPosition.y - SongNamePanelHeight;
            float deltaY = areaHeight - scoresContainerScaledHeight;
            if (StudioPlayer.VisualInstrumentsManager.GetVisualInstrumentHeight() > 0)
            {
                deltaY -= StudioPlayer.VisualInstrumentsManager.GetVisualInstrumentHeight();
            }

            float _halfWidth = ScoresContainer.rect.width * (1 - ScoresContainer.localScale.x) / 2; // half width of the untested image
            Debug.Log("scoresContainerScaledHeight = " + scoresContainerScaledHeight.ToString());
            Debug.Log("canvasHeight = " + canvasHeight.ToString());
            Debug.Log("areaHeight = " + areaHeight.ToString());
            Debug.Log("deltaY = " + deltaY.ToString());
            // At scale 1 or below, both sides are inset by half the width lost to scaling; at 1000
            // wide and 0.8 that is 100 each. Above 1 there is no inset. The bottom inset is the
            // spare height, never below 0. Example: area 628 and content 500 give a bottom inset
            // of 128.
            if (ScoresContainer.localScale.x > 1)
            {
                _halfWidth = 0;
            }
            else
            {
                PinchZoomStartOffsetX = 0;
            }
            ScoresScroller.offsetMin = new Vector2(_halfWidth, Mathf.Max(0.0f, deltaY));
            ScoresScroller.offsetMax = new Vector2(-_halfWidth, ScoresScroller.offsetMax.y);
        }
    }

    public void OnDeleteAnnotationSheetButtonClick()
    {
        // The server id and shared state are read before the sheet is removed, because the
        // synchronizer needs them after the entry is gone.
        int deleteServerId = CurrentScore.AnnotationSheets[currentAnnotationToDeleteId].ServerId;
        bool wasShared = CurrentScore.AnnotationSheets[currentAnnotationToDeleteId].SharingStatus > 0;

        CurrentScore.AnnotationSheets.RemoveAt(currentAnnotationToDeleteId);
        // Rebuilding the pop-up sorts the list again and renumbers the rows, and the sheets are
        // then saved for this score. Selection then follows the same rule as Start: the last local
        // sheet, or "without annotations" when none is left.
        CreateAnnotationSheetPopUp();

        ProductDownloaderBehaviour.Instance.SaveAnnotationsSheetsToLocalStorage(CurrentScore.ScoreId);

        bool hasLocalSheets = false;
        if (CurrentScore.AnnotationSheets.Count > 0)
        {
            for (int i = CurrentScore.AnnotationSheets.Count - 1; i >= 0; i--)
            {
                if (CurrentScore.AnnotationSheets[i].SharingStatus == 0)
                {
                    hasLocalSheets = true;
                    AnnotationManager.SetAnnotationSheet(i, CurrentScore.AnnotationSheets[i].Name.Get());
                    break;
                }
            }
        }
        if (hasLocalSheets == false)
        {
            AnnotationManager.SetAnnotationSheet(CurrentScore.AnnotationSheets.Count, VOCABULARY.WithoutAnnotations.Get());// "Without annotations");
        }
        if (PPagingOn)
        {
            PScroller.UpdateAnnotations();
        }


        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string> { { "Button Name", "Delete Annotation Sheet" }, { "Score Id", StudioDataHolderBehaviour.Instance.CurrentScore.ScoreId.ToString() }, { "Song Id", ProductDownloaderBehaviour.Instance.CurrentSongId.ToString() } });

        // The server is told about the deletion last, using the saved id and shared flag.
        AnnotationSynchronizerBehaviour.Instance.DeleteSheetSynch(deleteServerId, wasShared);

    }

    public void OnChangeLevelButtonClick()
    {
        BasicObjects.Instance.PopupInitializer.OpenPopup(ChangeLevelPopUPCanvas);
    }
    public void OnChangeLevelYesButtonClick()
    {
        // Leaves the studio for the level-selection scene.
        SceneManager.LoadScene(SCENE_NAMES.ChooseLevel.ToString(CultureInfo.InvariantCulture));
    }

    public void OnSwitchToPageMode()
    {
        // Has an effect only on tablet. The new mode is stored as 1 or 0, and the scene loaded is
        // the studio scene name with "Page" appended when page mode is on.
        if (!SETTINGS.PhoneMode)
        {
            PopupInitializerBehaviour.AutoStartSettings = true;
            PPagingOn = !PPagingOn;
            PlayerPrefs.SetInt("StudioPageMode", PPagingOn ? 1 : 0);
            PlayerPrefs.Save();
            SceneManager.LoadScene(SCENE_NAMES.Studio.ToString(CultureInfo.InvariantCulture) + (PPagingOn ? "Page" : ""));
        }
    }

    // Wrapping the OnReturnToShopButtonClickCoroutine
    public void OnReturnToShopButtonClick()
    {
        // Starts the return coroutine with forceToCabinet left false.
        StartCoroutine(OnReturnToShopButtonClickCoroutine());
    }


    public void CleanUpScoresBeforeQuit()
    {
        // In scroll mode, every annotation, line, text annotation and comment-box object tracked
        // by the annotation manager is destroyed, skipping entries already destroyed, and the
        // image loader then cleans up its score lines. In page mode, annotations are cleared first
        // and then the current, previous and next pages.
        if (!PPagingOn)
        {
            foreach (AnnotationBehaviour annotationBehaviour in AnnotationManager.currentAnnotationBehaviours)
            {
                if (annotationBehaviour != null)
                {
                    Destroy(annotationBehaviour.gameObject);
                }
            }
            foreach (LineBehaviour lineBehaviour in AnnotationManager.currentLineBehaviours)
            {
                if (lineBehaviour != null)
                {
                    Destroy(lineBehaviour.gameObject);
                }
            }
            foreach (TextAnnotationBehaviour textAnnotationBehaviour in AnnotationManager.currentTextAnnotationBehaviours)
            {
                if (textAnnotationBehaviour != null)
                {
                    Destroy(textAnnotationBehaviour.gameObject);
                }
            }
            foreach (CommentBoxBehaviour commentBoxBehaviour in AnnotationManager.currentCommentBoxBehaviours)
            {
                if (commentBoxBehaviour != null)
                {
                    Destroy(commentBoxBehaviour.gameObject);
                }
            }

            PagingImageLoader.CleanUpScoreLinesBeforeQuit();
        }
        else
        {
            PScroller.CurPage.CleanUpAnnotationsOnPage();
            PScroller.PrevPage.CleanUpAnnotationsOnPage();
            PScroller.NextPage.CleanUpAnnotationsOnPage();

            PScroller.CurPage.CleanUpPage();
            PScroller.PrevPage.CleanUpPage();
            PScroller.NextPage.CleanUpPage();
        }
    }
    public IEnumerator OnReturnToShopButtonClickCoroutine(bool forceToCabinet = false)
    {

        // Ends the royalty session and shows the preloader. Cleanup, closing the score and the
        // scene change each wait a frame, as the existing comments note.
        RoyaltyTrackerBehaviour.Instance.EndSession();

        BasicObjects.Instance.PopupInitializer.OpenPopup(StudioPlayer.FullScreenPreloaderCanvas);
        yield return null; // Means next frame. Giving the chance to pop up window open before kaboom
        CleanUpScoresBeforeQuit();
        yield return null; // Means next frame. Giving the chance to pop up window open before kaboom
        StudioPlayer.OnScoreClosed();
        yield return null; // Means next frame. Giving the chance to pop up window open before kaboom



        // For a multi-score song without pitches, or with pitches when any locally stored score's
        // English name has a second '|' field that is not "0", the user goes to level selection.
        // For example "x|0" gives "0", and "x|2" leads there.
        if (StudioDataHolder.MultiScore == true && forceToCabinet == false)
        {
            if (StudioDataHolder.AvailablePitches.Count == 0)
            {
                OnChangeLevelYesButtonClick();
                yield break;
            }
            else
            {
                XMLStudioData xmlScores = ProductDownloaderBehaviour.LoadLocalStudioDataById(ProductDownloaderBehaviour.Instance.CurrentSongId);
                bool hasUserPitches = false;
                for (int i = 0; i < xmlScores.Scores.Count; i++)
                {
                    if (xmlScores.Scores[i].Name.English.Split('|')[1] != "0")
                    {
                        hasUserPitches = true;
                        break;
                    }
                }
                if (hasUserPitches == true)
                {
                    OnChangeLevelYesButtonClick();
                    yield break;
                }
            }
        }
        // The score name and song id are read before the holder's score, pitch and mode fields are
        // cleared. The cabinet return receives those saved values.
        string scoreAddress = StudioDataHolder.CurrentScore.Name.English;
        string songId = ProductDownloaderBehaviour.Instance.CurrentSongId.ToString();
        StudioDataHolder.CurrentScore = null;
        StudioDataHolder.MultiScore = false;
        StudioDataHolder.DefaultPitch = "";
        StudioDataHolder.MusicTheoryRythmsType = MT_SONG_TYPE.None;
        StudioDataHolder.AvailablePitches = new List<int>();
        ProductDownloaderBehaviour.Instance.ReturnFromStudioToCabinet(scoreAddress, songId);
    }
}
