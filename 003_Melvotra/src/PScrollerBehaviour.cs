/*
 * Splits a score's line images into horizontal pages that fit the visible height at the current
 * zoom scale, and lets the user move between them by swiping, snapping, pedal or pin clicks. Only
 * three page objects (PrevPage, CurPage, NextPage) are kept; when a page turn ends they are
 * rotated and the freed one is refilled for the new neighbour, so CurrentPageId and the three
 * PageIds have to move together. PrecalculatePages rebuilds NumberOfLinesInPages, which every page
 * lookup, snap position and pin count reads, so it must run before any page is filled or scrolled
 * to. While a drag is active, Update polls the finger count and turns it into OnPointerDown,
 * OnDrag and OnPointerUp calls, which run swipes or a two-finger pinch that drives ZoomSlider. The
 * chosen scale is stored in PlayerPrefs separately for each score and for landscape versus
 * portrait.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using Melvotra.Model.Studio;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System;

public class PScrollerBehaviour : MonoBehaviour
{
    // main important objects
    public AnnotationsManagerBehaviour AnnotationManager;
    public StudioPlayerBehaviour StudioPlayer;
    public ScrollRect Scroll;

    // score and page structure
    public Score CurrentScore;
    public RectTransform PagesContainerTransform;

    /// <summary>
    /// One entry per page giving how many score image lines it holds; its Count is the number of
    /// pages.
    /// </summary>
    public List<int> NumberOfLinesInPages = new List<int>();
    /// <summary>
    /// Sum of the unscaled SETTINGS.SCORE_IMAGE_HEIGHTS of the lines on each page, in the same
    /// order as NumberOfLinesInPages.
    /// </summary>
    public List<float> PageContainerUnscaledHeight = new List<float>();

    // BottomPanel
    public RectTransform BottomPanel;

    // closest pages
    public PPageBehaviour PrevPage;
    /// <summary>
    /// Page objects laid out at pageId * SETTINGS.SCORE_IMAGE_WIDTH; CurPage shows CurrentPageId,
    /// and the other two normally show the pages on either side of it.
    /// </summary>
    public PPageBehaviour CurPage;
    public PPageBehaviour NextPage;

    // mask part
    public PPageMaskBehaviour PPageMask;

    // page number
    public int CurrentPageId;

    // zoom management
    private bool swipeToNextPage = true;
    /// <summary>
    /// Multiplier on a line's scaled height when checking whether it still fits on a page; at 1.0
    /// the whole line must fit, within 1 pixel.
    /// </summary>
    private float allowedVisibility = 1.0f;
    /// <summary>
    /// Doubled in IncreaseBottomOffsetIfNeeded as the spare vertical space left above and below a
    /// page.
    /// </summary>
    private float MaxTopOffset = 90.0f;
    /// <summary>
    /// Lower bound for the automatic scale that puts two lines on each page.
    /// </summary>
    private float MinScaleToAddSecondLine = 0.75f;
    /// <summary>
    /// Scaled height of the tallest page, capped at MaxPageHeight.
    /// </summary>
    public float OnePageHeight;
    /// <summary>
    /// Height of PagesContainerTransform when the pages were last laid out.
    /// </summary>
    public float MaxPageHeight;
    public float CurrentScale = 1.0f;
    /// <summary>
    /// ZoomSlider value at the start of the current pinch gesture.
    /// </summary>
    private float initialScale = 1.0f;

    public PPinsContainerBehaviour PPins;
    private Vector2 TouchBeginPos = Vector2.zero;
    private Vector2 TouchLastPos = Vector2.zero;
    /// <summary>
    /// Minimum horizontal swipe as a fraction of screen width; halved in landscape.
    /// </summary>
    private float SwipeDitance = 0.045f;
    private float lastDragTime;
    private float prevPosInSwipe;
    /// <summary>
    /// +1 or -1 while SnapToPageCoroutine is turning a page forward or back, 0 otherwise; pedal
    /// clicks and finger-count changes in Update wait while it is non-zero.
    /// </summary>
    public int AutoMovement;

    public RectTransform PCursor;
    public GameObject BottomPanelBlocker;
    public LoopBracketBehaviour LoopBracketOpen;
    public LoopBracketBehaviour LoopBracketClose;
    public Slider ZoomSlider;
    public Button ZoomReturnButton;

    #region PinchZoom
    /// <summary>
    /// True while a two-finger pinch is in progress; scrolling is then disabled and finger movement
    /// changes ZoomSlider instead.
    /// </summary>
    private bool IgnoreScrollTouches;
    /// <summary>
    /// Distance in pixels between the first two touches when the pinch baseline was last taken.
    /// </summary>
    private float fingersDistance;
    #endregion


    /// <summary>
    /// Lays out the pages and fills the three page objects for pages -1, 0 and 1. The negative top
    /// offset moves the scroll view down by the main panel height plus the song name panel height.
    /// </summary>
    public void SimulatedStart()
    {
        CurrentPageId = 0;
        Scroll.GetComponent<RectTransform>().offsetMax = new Vector2(Scroll.GetComponent<RectTransform>().offsetMax.x, -StudioPlayer.StudioMainPanel.rect.height - StudioPlayer.StudioInitializer.SongNamePanelHeight);

        PrecalculatePages();
        PagesContainerTransform.anchoredPosition = Vector2.zero;

        FillPage(PrevPage, -1);
        FillPage(CurPage, 0);
        FillPage(NextPage, +1);

        PCursor.GetComponent<PCursorBehaviour>().UpdateCursorPosition();
    }

    /// <summary>
    /// Key is "SelectedLandscape..." when the screen is wider than tall, otherwise
    /// "SelectedPortrait...", followed by the score id. Returns its argument so callers can assign
    /// and store the scale in one expression.
    /// </summary>
    public float SaveScale(float scale)
    {
        if (Screen.width > Screen.height)
            PlayerPrefs.SetFloat("SelectedLandscapePagingScaleForScore" + CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture), scale);
        else
            PlayerPrefs.SetFloat("SelectedPortraitPagingScaleForScore" + CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture), scale);
        PlayerPrefs.Save();

        return scale;
    }


    /// <summary>
    /// Returns -1 when no scale has been stored for this score and orientation; PrecalculatePages
    /// treats any negative value as "no scale chosen yet".
    /// </summary>
    public float GetScale()
    {
        float rScale;
        if (Screen.width > Screen.height)
            rScale = PlayerPrefs.GetFloat("SelectedLandscapePagingScaleForScore" + CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture), -1);
        else
            rScale = PlayerPrefs.GetFloat("SelectedPortraitPagingScaleForScore" + CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture), -1);

        return rScale;
    }

    public void ScaleToFitWithTheSameStructure()
    {
        StartCoroutine(ScaleToFitWithTheSameStructureCoroutine());
    }

    /// <summary>
    /// Changes the scale so the tallest page fits the visible height while keeping each page's line
    /// count. Example: OnePageHeight 600 at scale 1.0 and a visible height of 400 give a new scale
    /// of 400/600 ≈ 0.667, and OnePageHeight becomes 400.
    /// </summary>
    private IEnumerator ScaleToFitWithTheSameStructureCoroutine()
    {
        var viHeight = StudioPlayer.VisualInstrumentsManager.GetVisualInstrumentHeight();
        // Raises the bottom edge above the bottom panel and the visual instruments;
        // IncreaseBottomOffsetIfNeeded later adds to this value.
        GetComponent<RectTransform>().offsetMin = new Vector2(GetComponent<RectTransform>().offsetMin.x, BottomPanel.sizeDelta.y - BottomPanel.anchoredPosition.y + viHeight);
        yield return null;

        // change current scale, so visible area height will be equals to OnePageHeight
        var visibleHeight = (float)PagesContainerTransform.rect.height;
        MaxPageHeight = (float)PagesContainerTransform.rect.height;

        // Unscaled height of the tallest page; a scale of 1 is kept if it already fits.
        var visibleMeasureHeight = OnePageHeight / CurrentScale;

        var NewMeasureOnOnePageScale = 1.0f;
        if (visibleMeasureHeight > visibleHeight)
            NewMeasureOnOnePageScale = visibleHeight / visibleMeasureHeight;

        // Ratio between the new and old scales, used to rescale OnePageHeight without a new layout
        // pass.
        var addScale = NewMeasureOnOnePageScale / CurrentScale;

        OnePageHeight *= addScale;
        CurrentScale = SaveScale(NewMeasureOnOnePageScale);

        CurPage.ResetScale();
        PrevPage.ResetScale();
        NextPage.ResetScale();

        IncreaseBottomOffsetIfNeeded();
        StudioPlayer.SetCursorToMeasure(StudioPlayer.CurrentMeasureId);
        if (StudioPlayer.LoopIsOn)
        {
            LoopBracketOpen.SetBorderToMeasure(StudioPlayer.loopStartMeasureId, -2);
            LoopBracketClose.SetBorderToMeasure(StudioPlayer.loopEndMeasureId, -2);
        }
    }

    /// <summary>
    /// called on resize
    /// </summary>
    public void OnResize(bool sliderScaleChange = false)
    {
        StartCoroutine(OnResizeCoroutine(sliderScaleChange));
    }

    /// <summary>
    /// Setting CurrentPageId to -2 ensures that SetScrollToCursor's call to SetPage matches neither
    /// the current page nor a neighbour, so the page containing the cursor is refilled from
    /// scratch. A slider-driven change skips cleaning the current page and the one-frame wait.
    /// </summary>
    private IEnumerator OnResizeCoroutine(bool sliderScaleChange = false)
    {
        var viHeight = StudioPlayer.VisualInstrumentsManager.GetVisualInstrumentHeight();
        GetComponent<RectTransform>().offsetMin = new Vector2(GetComponent<RectTransform>().offsetMin.x, BottomPanel.sizeDelta.y - BottomPanel.anchoredPosition.y + viHeight);

        CurrentPageId = -2;
        if (!sliderScaleChange)
        {
            CurPage.CleanUpPage();
            CurPage.CleanUpAnnotationsOnPage();
            yield return null;
        }
        PrecalculatePages();

        StudioPlayer.SetCursorToMeasure(StudioPlayer.CurrentMeasureId);
        SetScrollToCursor();
        PCursor.GetComponent<PCursorBehaviour>().UpdateCursorPosition();

        // Two frames pass after the page refill before the loop brackets are placed again.
        yield return null;
        yield return null;

        if (StudioPlayer.LoopIsOn)
        {
            LoopBracketOpen.SetBorderToMeasure(StudioPlayer.loopStartMeasureId, -2);
            LoopBracketClose.SetBorderToMeasure(StudioPlayer.loopEndMeasureId, -2);
        }
    }


    /// <summary>
    /// Stops any fill still running on the page object and clears its in-progress flags before
    /// starting a new fill, so the new page id takes over.
    /// </summary>
    private void FillPage(PPageBehaviour page, int pageId)
    {
        page.FillingAnnotationLinesNow = false;
        page.FillingPageNow = false;
        page.StopAllCoroutines();
        page.FillPage(pageId);
    }

    public void PrecalculatePages()
    {
        CurrentScale = GetScale();
        var scaleShouldBeChangedAutomatically = false;
        // No stored scale: start from 1.0 and allow one automatic rescale further down.
        if (CurrentScale < 0)
        {
            scaleShouldBeChangedAutomatically = true;
            CurrentScale = 1.0f; //just the default value
            SaveScale(CurrentScale);
        }

        NumberOfLinesInPages = new List<int>();
        PageContainerUnscaledHeight = new List<float>();
        OnePageHeight = 0;

        MaxPageHeight = (float)PagesContainerTransform.rect.height;
        var haveMeasuresInLinesWithVariousHeight = false;
        for (var i = 0; i < SETTINGS.SCORE_IMAGE_HEIGHTS.Count - StudioPlayer.StudioDataHolder.CurrentScore.NumberOfCreditLines; i++)
        {
            if (SETTINGS.SCORE_IMAGE_HEIGHTS[i] != SETTINGS.SCORE_IMAGE_HEIGHTS[0])
            {
                haveMeasuresInLinesWithVariousHeight = true;
                break;
            }
        }

        var currentPageId = 0;
        NumberOfLinesInPages.Add(1);
        PageContainerUnscaledHeight.Add(SETTINGS.SCORE_IMAGE_HEIGHTS[0]);

        // Scaled height still free on the current page after its first line.
        var currentUnscaledHeightDownwards = MaxPageHeight - SETTINGS.SCORE_IMAGE_HEIGHTS[0] * CurrentScale;
        // iterate through lines and calculate uni-size pages
        for (var lineId = 1; lineId < SETTINGS.SCORE_IMAGE_HEIGHTS.Count; lineId++)
        {
            if (currentUnscaledHeightDownwards >= SETTINGS.SCORE_IMAGE_HEIGHTS[lineId] * CurrentScale * allowedVisibility - 1f)
            {
                NumberOfLinesInPages[currentPageId]++;
                PageContainerUnscaledHeight[currentPageId] += SETTINGS.SCORE_IMAGE_HEIGHTS[lineId];

                currentUnscaledHeightDownwards -= SETTINGS.SCORE_IMAGE_HEIGHTS[lineId] * CurrentScale;
            }
            else
            {
                currentPageId++;
                NumberOfLinesInPages.Add(1);
                PageContainerUnscaledHeight.Add(SETTINGS.SCORE_IMAGE_HEIGHTS[lineId]);
                currentUnscaledHeightDownwards = MaxPageHeight - SETTINGS.SCORE_IMAGE_HEIGHTS[lineId] * CurrentScale;
            }
        }



        var allLinesAreSingular = true;

        for (var pageId = 0; pageId < NumberOfLinesInPages.Count; pageId++)
            if (NumberOfLinesInPages[pageId] != 1)
            {
                allLinesAreSingular = false;
                break;
            }

        // OnePageHeight becomes the largest scaled page height; a single line taller than the
        // container is capped at MaxPageHeight.
        foreach (var pageHeight in PageContainerUnscaledHeight)
            if (pageHeight * CurrentScale > OnePageHeight)
                OnePageHeight = Mathf.Min(pageHeight * CurrentScale, MaxPageHeight);

        // Example: MaxPageHeight 700 and single-line pages 400 tall give a scale of 700 / 800 =
        // 0.875, which is above 0.75 and below 1.0, so the layout is recomputed with two lines per
        // page. The recursive call reads the saved scale, so it does not try again.
        if (scaleShouldBeChangedAutomatically && allLinesAreSingular && !haveMeasuresInLinesWithVariousHeight)
        {
            //try to set height on 2 lines
            var maxNewScale = MaxPageHeight / (PageContainerUnscaledHeight[0] * 2);
            if (maxNewScale > MinScaleToAddSecondLine &&
                CurrentScale > maxNewScale)
            {
                //try set the new custom scale, so we place 2 lines on the page
                CurrentScale = maxNewScale;
                SaveScale(CurrentScale);
                PrecalculatePages();
                return;
            }
        }

        IncreaseBottomOffsetIfNeeded();

        // prepare the pagination container
        PagesContainerTransform.offsetMax = new Vector2(SETTINGS.SCORE_IMAGE_WIDTH * NumberOfLinesInPages.Count, 0);
        PPins.CreatePins(NumberOfLinesInPages.Count);
        PPins.SetActivePin(CurrentPageId);
    }

    /// <summary>
    /// When pages hold several lines and the free height exceeds 180.5, the scroll view's bottom
    /// edge is raised so exactly 2 * MaxTopOffset stays free. Example: MaxPageHeight 800 and
    /// OnePageHeight 500 raise it by 120. The offset is added to the current value, which both
    /// resize coroutines recompute first.
    /// </summary>
    private void IncreaseBottomOffsetIfNeeded()
    {
        var allLinesAreSingular = true;
        for (var pageId = 0; pageId < NumberOfLinesInPages.Count; pageId++)
            if (NumberOfLinesInPages[pageId] != 1)
            {
                allLinesAreSingular = false;
                break;
            }

        if (!allLinesAreSingular && MaxPageHeight - OnePageHeight > MaxTopOffset * 2 + 0.5f)
        {
            float BottomOffset = MaxPageHeight - OnePageHeight - MaxTopOffset * 2;

            GetComponent<RectTransform>().offsetMin = new Vector2(GetComponent<RectTransform>().offsetMin.x, GetComponent<RectTransform>().offsetMin.y + BottomOffset);
        }
    }

    /// <summary>
    /// Finds which of the three page objects currently holds pageId; returns null for a page that
    /// is not loaded.
    /// </summary>
    public PPageBehaviour GetPage(int pageId)
    {
        if (PrevPage.PageId == pageId)
            return PrevPage;

        if (CurPage.PageId == pageId)
            return CurPage;

        if (NextPage.PageId == pageId)
            return NextPage;

        return null;
    }

    /// <returns>
    /// returns page Id by measureI
    /// </returns>
    public int GetPageOfMeasure(int measureId)
    {
        var lineId = CurrentScore.Measures[measureId].LineId;
        return GetPageOfLine(lineId);
    }

    public UnityEngine.UI.Button GetFirstMeasureButtonOnCurPage()
    {
        if (CurPage.MeasuresInside.Count > 0)
            return CurPage.MeasuresInside[0].GetComponent<UnityEngine.UI.Button>();
        return null;
    }


    public int GetPageOfLine(int lineId)
    {
        var pageId = 0;
        for (int currentLineId = 0; NumberOfLinesInPages[pageId] + currentLineId <= lineId; currentLineId += NumberOfLinesInPages[pageId], pageId++) ;
        return pageId;
    }

    /// <summary>
    /// Uses the first touch, otherwise the mouse while its left button is held, otherwise zero.
    /// </summary>
    private Vector2 Get0TouchPos()
    {
        if (Input.touchCount > 0)
            return Input.touches[0].position;
        else if (Input.GetMouseButton(0))
            return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        return Vector2.zero;
    }

    public bool tIsDraggingNow;
    /// <summary>
    /// Sets the flag that makes Update poll finger counts, and records the swipe start only for a
    /// single finger.
    /// </summary>
    public void OnBeginDrag()
    {
        tIsDraggingNow = true;
        if (GetTouchCount() == 1)
        {
            TouchBeginPos = Get0TouchPos();
            TouchLastPos = TouchBeginPos;
        }
        StudioPlayer.VisualInstrumentsManager.StopVisualInstruments();
    }

    /// <summary>
    /// A held left mouse button counts as one finger.
    /// </summary>
    private int GetTouchCount()
    {
        if (Input.touchCount > 0)
            return Input.touchCount;
        else if (Input.GetMouseButton(0))
            return 1;
        return 0;
    }

    /// <summary>
    /// With one finger this only resets the swipe-speed tracking. With more fingers, the first
    /// entry into a pinch snaps straight back to the current page, disables scrolling, and opens
    /// the layout popup without letting it take input. Every call then takes a new pinch baseline
    /// from the first two touches.
    /// </summary>
    public void OnPointerDown()
    {
        if (GetTouchCount() == 1)
        {
            lastDragTime = Time.time;
            prevPosInSwipe = Scroll.horizontalNormalizedPosition;
            swipeToNextPage = true;
            return;
        }

        StudioPlayer.VisualInstrumentsManager.StopVisualInstruments();
        if (IgnoreScrollTouches == false)
        {
            IgnoreScrollTouches = true;
            Scroll.horizontal = false;
            StartCoroutine(ScrollToPageCoroutine(CurPage.PageId, 0));
            BasicObjects.Instance.PopupInitializer.OpenPopup(StudioPlayer.LayoutPopUp);
            StudioPlayer.LayoutPopUp.GetComponent<CanvasGroup>().interactable = false;
            StudioPlayer.LayoutPopUp.GetComponent<CanvasGroup>().blocksRaycasts = false;
            ZoomSlider.interactable = false;
            ZoomReturnButton.enabled = false;
            StudioPlayer.LayoutPopUp.GetComponent<LayoutPanelBehaviour>().OnZoomSliderPointerDown();
        }
        fingersDistance = (Input.touches[0].position - Input.touches[1].position).magnitude;
        initialScale = ZoomSlider.value;
    }


    /// <summary>
    /// During a swipe, the time and direction are updated only after the normalized position moves
    /// more than one hundredth of a page's share. Example: with 4 pages, that threshold is 0.0025.
    /// During a pinch, spreading the fingers by 200 px on a 1000 px tall screen adds 0.2 to the
    /// slider, clamped to its range.
    /// </summary>
    public void OnDrag()
    {
        if (IgnoreScrollTouches == false)
        {
            TouchLastPos = Get0TouchPos();

            float minScroll = 1.0f / (float)(NumberOfLinesInPages.Count);
            if (Mathf.Abs(Scroll.horizontalNormalizedPosition - prevPosInSwipe) > minScroll / 100.0f)
            {
                lastDragTime = Time.time;
                swipeToNextPage = Scroll.horizontalNormalizedPosition > prevPosInSwipe ? true : false;
                prevPosInSwipe = Scroll.horizontalNormalizedPosition;
            }
        }
        else if (GetTouchCount() == 2)
        {
            var newFingerDistance = (Input.touches[0].position - Input.touches[1].position).magnitude;
            var distancePx = newFingerDistance - fingersDistance;
            ZoomSlider.value = Mathf.Clamp(initialScale + distancePx / Screen.height, ZoomSlider.minValue, ZoomSlider.maxValue);
        }
    }

    /// <summary>
    /// Ignored while a page turn is animating or the pins disallow switching; a target past either
    /// end is ignored too.
    /// </summary>
    public void OnPedalClick(bool turnToNextPage)
    {
        if (AutoMovement != 0 || !PPins.CanSwitchPages)
            return;

        var newPageId = CurrentPageId + (turnToNextPage ? 1 : -1);
        if (newPageId >= 0 && newPageId < NumberOfLinesInPages.Count)
            PPins.OnPinClick(newPageId);
    }

    private int tFingersCount;
    /// <summary>
    /// When every finger is lifted, this ends a pinch, or else decides between a fast swipe and
    /// snapping to the nearest page. A swipe counts only if the last significant movement was under
    /// 0.1 s ago and the finger travelled more than SwipeDitance of screen width (half that in
    /// landscape). Dropping to two fingers takes a new pinch baseline so the zoom does not jump.
    /// </summary>
    public void OnPointerUp()
    {
        if (GetTouchCount() == 0)
        {
            Scroll.horizontal = true && !StudioMenuBehaviour.EraseModeOn;
            if (IgnoreScrollTouches == true)
            {
                IgnoreScrollTouches = false;
                StartCoroutine(EndPinchZoomCoroutine());
            }
            else
            {
                var beginTouchX = TouchBeginPos.x / Screen.width;
                var lastTouchX = TouchLastPos.x / Screen.width;
                var distanceX = Mathf.Abs(lastTouchX - beginTouchX);
                var swipeDist = Screen.width > Screen.height ? SwipeDitance / 2 : SwipeDitance;
                if (Time.time - lastDragTime < 0.1f && distanceX > swipeDist) // make fast swipe
                    StartCoroutine(SnapToPageCoroutine(swipeToNextPage, 0.25f));
                else // if its stopped, get close to closest integer distance.
                    SnapToClosestPage();
            }
        }
        else if (GetTouchCount() == 2)
        {
            fingersDistance = (Input.touches[0].position - Input.touches[1].position).magnitude;
            initialScale = ZoomSlider.value;
        }
    }

    /// <summary>
    /// Undoes the pinch setup in reverse and completes any tweens on Scroll. After one frame it
    /// jumps to the current page's position, computed from the container width at that moment.
    /// </summary>
    private IEnumerator EndPinchZoomCoroutine()
    {
        StudioPlayer.LayoutPopUp.GetComponent<LayoutPanelBehaviour>().OnZoomSliderPointerUp();
        ZoomSlider.interactable = true;
        ZoomReturnButton.enabled = true;
        StudioPlayer.LayoutPopUp.GetComponent<CanvasGroup>().interactable = true;
        StudioPlayer.LayoutPopUp.GetComponent<CanvasGroup>().blocksRaycasts = true;
        BasicObjects.Instance.PopupInitializer.ClosePopup(StudioPlayer.LayoutPopUp);
        Scroll.DOComplete();
        yield return null;
        SetScrollToPage(CurrentPageId);
    }

    /// <summary>
    /// Snap positions are page * W / (containerWidth - W) in normalized scroll units. Example: 4
    /// pages with W 1000 put page 2 at 2000 / 3000 ≈ 0.667. The search starts with page 0, whose
    /// snap point is 0. With a single page, SnapToPageCoroutine exits at once and the scroll is
    /// left as it is.
    /// </summary>
    private void SnapToClosestPage()
    {
        if (NumberOfLinesInPages.Count == 1)
        {
            StartCoroutine(SnapToPageCoroutine(swipeToNextPage, 0.25f));
            return;
        }

        var minDistance = Scroll.horizontalNormalizedPosition;
        var newPageNumber = 0;
        for (var pageNumber = 1; pageNumber < NumberOfLinesInPages.Count; pageNumber++)
        {
            var closestSnap = pageNumber * (SETTINGS.SCORE_IMAGE_WIDTH) / (PagesContainerTransform.rect.width - SETTINGS.SCORE_IMAGE_WIDTH);
            if (Mathf.Abs(Scroll.horizontalNormalizedPosition - closestSnap) < minDistance)
            {
                minDistance = Mathf.Abs(Scroll.horizontalNormalizedPosition - closestSnap);
                newPageNumber = pageNumber;
            }
        }

        SetPage(newPageNumber, 0.25f);
    }

    /// <summary>
    /// Moves forward one page with no animation; the old PrevPage object is reused and refilled as
    /// the new next page.
    /// </summary>
    public void InstantSetToNextPage()
    {
        var newPageId = CurrentPageId + 1;
        if (NumberOfLinesInPages.Count > 1 && newPageId < NumberOfLinesInPages.Count)
        {
            CurrentPageId = newPageId;
            PPins.SetActivePin(CurrentPageId);
            var norPedPos = (CurrentPageId) * (SETTINGS.SCORE_IMAGE_WIDTH) / (PagesContainerTransform.rect.width - SETTINGS.SCORE_IMAGE_WIDTH);
            Scroll.horizontalNormalizedPosition = norPedPos;
            var tEmptyPage = PrevPage;
            PrevPage = CurPage;
            CurPage = NextPage;
            NextPage = tEmptyPage;
            FillPage(NextPage, CurrentPageId + 1);
        }
    }

    /// <summary>
    /// While the turn runs, AutoMovement is set and scrolling is off. A target beyond either end
    /// only scrolls back to the edge page without changing CurrentPageId. Otherwise the page
    /// objects are rotated after the animation and the freed one is refilled for the new neighbour.
    /// </summary>
    private IEnumerator SnapToPageCoroutine(bool toNextPage, float animationTime = 0.25f)
    {
        var newPageId = CurrentPageId + (toNextPage ? 1 : -1);
        if (NumberOfLinesInPages.Count == 1)
            yield break;

        AutoMovement = toNextPage ? 1 : -1;

        Scroll.horizontal = false;

        if (newPageId < 0)
            yield return StartCoroutine(ScrollToPageCoroutine(0, animationTime));
        else if (newPageId >= NumberOfLinesInPages.Count)
            yield return StartCoroutine(ScrollToPageCoroutine(NumberOfLinesInPages.Count - 1, animationTime));
        else
        {
            CurPage.CloseCommentBoxes(false);
            CurrentPageId = newPageId;
            PPins.SetActivePin(CurrentPageId);
            yield return StartCoroutine(ScrollToPageCoroutine(CurrentPageId, animationTime));
            if (toNextPage)
            {
                var tEmptyPage = PrevPage;
                PrevPage = CurPage;
                CurPage = NextPage;
                NextPage = tEmptyPage;
                FillPage(NextPage, CurrentPageId + (toNextPage ? 1 : -1));
            }
            else
            {
                var tEmptyPage = NextPage;
                NextPage = CurPage;
                CurPage = PrevPage;
                PrevPage = tEmptyPage;
                FillPage(PrevPage, CurrentPageId + (toNextPage ? 1 : -1));
            }
            
        }

        // Five frames pass before touch changes are accepted again.
        for (var i = 0; i < 5; i++)
            yield return null;

        AutoMovement = 0;
        Scroll.horizontal = true;
    }

    private void SetScrollToPage(int pageId)
    {
        float norPedPos = (pageId) * (SETTINGS.SCORE_IMAGE_WIDTH) / (PagesContainerTransform.rect.width - SETTINGS.SCORE_IMAGE_WIDTH);
        Scroll.horizontalNormalizedPosition = norPedPos;
    }

    /// <summary>
    /// A duration shorter than one 60 fps frame sets the position at once. Otherwise DOTween eases
    /// a local copy with OutSine, and the loop writes it to the scroll each frame while requesting
    /// renders. The loop then sets the exact target, in case the last frame landed short of it.
    /// </summary>
    private IEnumerator ScrollToPageCoroutine(int pageId, float animationTime)
    {
        var to = (float)(pageId) * (float)(SETTINGS.SCORE_IMAGE_WIDTH) / (PagesContainerTransform.rect.width - SETTINGS.SCORE_IMAGE_WIDTH);
        if (animationTime < 1f / 60f)
            Scroll.horizontalNormalizedPosition = to;
        else
        {
            float finishTime = animationTime;
            float startTime = Time.time;
            float myFloat = Scroll.horizontalNormalizedPosition;
            DOTween.To(() => myFloat, x => myFloat = x, to, finishTime).SetEase(Ease.OutSine);

            while (Time.time < startTime + finishTime)
            {
                Scroll.horizontalNormalizedPosition = myFloat;
                yield return new WaitForEndOfFrame();
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
            }
            Scroll.horizontalNormalizedPosition = to;
        }
    }

    public void SetPageInAFrame(int pageId)
    {
        StartCoroutine(SetPageInAFrameCoroutine(pageId));
    }

    /// <summary>
    /// Delays SetPage by one frame.
    /// </summary>
    private IEnumerator SetPageInAFrameCoroutine(int pageId)
    {
        yield return null;
        SetPage(pageId);
    }

    /// <summary>
    /// The current page and its direct neighbours are reached by animation and page rotation. Any
    /// other page is a jump: CurPage is refilled, the pin is updated, and the scroll moves
    /// instantly, so animationTime is ignored. While the zoom slider is being dragged, the
    /// neighbours are only cleared and given new positions, sizes and scales instead of being
    /// refilled.
    /// </summary>
    public void SetPage(int pageId, float animationTime = 0.25f)
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        if (pageId == CurrentPageId)
            StartCoroutine(ScrollToPageCoroutine(CurrentPageId, animationTime));
        else if (pageId == CurrentPageId - 1)
            StartCoroutine(SnapToPageCoroutine(false, animationTime));
        else if (pageId == CurrentPageId + 1)
            StartCoroutine(SnapToPageCoroutine(true, animationTime));
        else
        {
            CurPage.CloseCommentBoxes(false);
            CurrentPageId = pageId;
            FillPage(CurPage, CurrentPageId);
            if (LayoutPanelBehaviour.SlidingZoomSliderNow)
            {
                PrevPage.CleanUpPage();
                PrevPage.CleanUpAnnotationsOnPage();
                NextPage.CleanUpPage();
                NextPage.CleanUpAnnotationsOnPage();
                PrevPage.PageId = CurrentPageId - 1;
                PrevPage.Me.anchoredPosition = new Vector2((CurrentPageId - 1) * SETTINGS.SCORE_IMAGE_WIDTH, 0);
                PrevPage.Me.sizeDelta = new Vector2(SETTINGS.SCORE_IMAGE_WIDTH, OnePageHeight);
                PrevPage.ScalableContainer.localScale = Vector3.one * CurrentScale;
                NextPage.PageId = CurrentPageId + 1;
                NextPage.Me.anchoredPosition = new Vector2((CurrentPageId + 1) * SETTINGS.SCORE_IMAGE_WIDTH, 0);
                NextPage.Me.sizeDelta = new Vector2(SETTINGS.SCORE_IMAGE_WIDTH, OnePageHeight);
                NextPage.ScalableContainer.localScale = Vector3.one * CurrentScale;
            }
            else
            {
                FillPage(PrevPage, CurrentPageId - 1);
                FillPage(NextPage, CurrentPageId + 1);
            }
            
            PPins.SetActivePin(CurrentPageId);
            SetScrollToPage(CurrentPageId);
        }
    }

    public void OnPlay(bool on)
    {
        BottomPanelBlocker.SetActive(on);
        if (!on)
        {
            PPageMask.HideMask();
            if (StudioPlayer.LoopIsOn)
            {
                LoopBracketOpen.RemoveFromPage();
                LoopBracketClose.RemoveFromPage();
            }
        }
        else
        {
            if (StudioPlayer.LoopIsOn)
            {
                CurPage.AddLoopBracketsIfNeeded();
                PrevPage.AddLoopBracketsIfNeeded();
                NextPage.AddLoopBracketsIfNeeded();
            }
            var lineId = CurrentScore.Measures[StudioPlayer.CurrentMeasureId].LineId;
            for (var pageId = 0; pageId < NumberOfLinesInPages.Count; pageId++)
            {
                if (lineId == NumberOfLinesInPages[pageId] - 1)
                {
                    PPageMask.OnSwitchToLastLine();
                    return;
                }
                else if (lineId < NumberOfLinesInPages[pageId] - 1)
                    break;
                else
                    lineId -= NumberOfLinesInPages[pageId];
            }
        }
    }

    /// <summary>
    /// Uses the same line-count walk as OnPlay: a page's last line reports the end of that page,
    /// and its second-to-last line reports the switch to the last line.
    /// </summary>
    public void OnLineSwitch(int lineId)
    {
        for (var pageId = 0; pageId < NumberOfLinesInPages.Count; pageId++)
        {
            if (lineId == NumberOfLinesInPages[pageId] - 1)
            {
                PPageMask.OnPageEnd(pageId);
                return;
            }
            else if (lineId < NumberOfLinesInPages[pageId] - 1)
            {
                if (lineId == NumberOfLinesInPages[pageId] - 2)
                    PPageMask.OnSwitchToLastLine();
                break;
            }
            else
                lineId -= NumberOfLinesInPages[pageId];
        }
    }

    /// <summary>
    /// Page i covers cursor x positions from i * SCORE_IMAGE_WIDTH up to (i + 1) *
    /// SCORE_IMAGE_WIDTH. Jumps there with no animation; a cursor past the last page leaves the
    /// page unchanged.
    /// </summary>
    public void SetScrollToCursor()
    {
        for (var i = 0; i < NumberOfLinesInPages.Count; i++)
            if (PCursor.anchoredPosition.x < SETTINGS.SCORE_IMAGE_WIDTH * (i + 1))
            {
                SetPage(i, 0f);
                break;
            }
    }

    /// <summary>
    /// Same lookup as SetScrollToCursor, but with a 0.25 s animation when the target page is the
    /// current one or a neighbour.
    /// </summary>
    public void ScrollScrollToCursor()
    {
        for (var i = 0; i < NumberOfLinesInPages.Count; i++)
            if (PCursor.anchoredPosition.x < SETTINGS.SCORE_IMAGE_WIDTH * (i + 1))
            {
                SetPage(i, 0.25f);
                break;
            }
    }

    public void UpdateAnnotations()
    {
        CurPage.UpdatePageAnnotations();
        NextPage.UpdatePageAnnotations();
        PrevPage.UpdatePageAnnotations();
    }

    /// <summary>
    /// While a drag is active, an increase in finger count calls OnPointerDown, a decrease calls
    /// OnPointerUp, and an unchanged count calls OnDrag. Count changes during a page turn are left
    /// unhandled, because tFingersCount is not updated, and are processed once AutoMovement returns
    /// to 0.
    /// </summary>
    private void Update()
    {
        if (tIsDraggingNow)
        {
            if (tFingersCount != GetTouchCount())
            {
                if (AutoMovement == 0)
                {
                    if (tFingersCount < GetTouchCount())
                    {
                        tFingersCount = GetTouchCount();
                        OnPointerDown();
                    }
                    else
                    {
                        tFingersCount = GetTouchCount();
                        OnPointerUp();

                        if (tFingersCount == 0)
                            tIsDraggingNow = false;
                    }
                }
            }
            else
                OnDrag();
        }
    }
}
