using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the three pages page mode keeps alive (previous, current, next). A page shows its
/// score lines, measure buttons and the annotations that fall on it inside a container scaled by
/// the zoom. Children are anchored to the container's top-left corner: a whole-score y becomes
/// page-local by subtracting the unscaled heights of this page and every page after it.
/// </summary>
public class PPageBehaviour : MonoBehaviour
{
    public PScrollerBehaviour PScroller;
    public RectTransform Me;
    public RectTransform ScalableContainer;
    public RectTransform ScoreLineImagePrefab;
    public Button MeasureButtonPrefab;

    /// <summary>
    /// Page number; pages before the first or after the last stay empty.
    /// </summary>
    public int PageId = -1;
    public bool FillingPageNow;
    public bool FillingAnnotationLinesNow;

    public List<RectTransform> ScoreLinesInside = new List<RectTransform>();
    public List<MeasureButtonBehaviour> MeasuresInside = new List<MeasureButtonBehaviour>();
    public List<AnnotationBehaviour> AnnotationsInside = new List<AnnotationBehaviour>();
    public List<LineBehaviour> AnnotationLinesInside = new List<LineBehaviour>();
    public List<TextAnnotationBehaviour> TextAnnotationsInside = new List<TextAnnotationBehaviour>();
    public List<CommentBoxBehaviour> CommentBoxesInside = new List<CommentBoxBehaviour>();
    public List<NoteNameBehaviour> NoteNamesInside = new List<NoteNameBehaviour>();

    public float ContainerScale => ScalableContainer.localScale.x;

    private bool IsRealPage => PageId >= 0 && PageId < PScroller.NumberOfLinesInPages.Count;

    /// <summary>
    /// Whole-score y of the page's top edge.
    /// </summary>
    private float PageTopY => PagingImageLoaderBehaviour.GetPosOfPage(PageId, PScroller.NumberOfLinesInPages) + PScroller.PageContainerUnscaledHeight[PageId];

    private bool IsOnPage(float scoreY)
    {
        float top = PageTopY;
        return scoreY < top && scoreY >= top - PScroller.PageContainerUnscaledHeight[PageId];
    }

    public void ResetScale()
    {
        ScalableContainer.localScale = Vector3.one * PScroller.CurrentScale;
        Me.sizeDelta = new Vector2(SETTINGS.SCORE_IMAGE_WIDTH, PScroller.OnePageHeight);
    }

    /// <summary>
    /// Empties the page and fills it again as page pageId: lines and measures first, spread over
    /// frames, then the annotations.
    /// </summary>
    public void FillPage(int pageId)
    {
        CleanUpAnnotationsOnPage();
        CleanUpPage();

        PageId = pageId;
        Me.anchoredPosition = new Vector2(pageId * SETTINGS.SCORE_IMAGE_WIDTH, 0);
        ResetScale();

        if (!IsRealPage)
            return;

        ScalableContainer.sizeDelta = new Vector2(SETTINGS.SCORE_IMAGE_WIDTH, PScroller.PageContainerUnscaledHeight[PageId]);
        StartCoroutine(FillPageCoroutine());
    }

    private IEnumerator FillPageCoroutine()
    {
        FillingPageNow = true;

        var score = PScroller.CurrentScore;
        float top = PageTopY;
        int firstLine = 0;
        for (int i = 0; i < PageId; i++)
            firstLine += PScroller.NumberOfLinesInPages[i];
        int lastLine = firstLine + PScroller.NumberOfLinesInPages[PageId];

        for (int lineId = firstLine; lineId < lastLine; lineId++)
        {
            RectTransform line = Instantiate(ScoreLineImagePrefab, ScalableContainer);
            PlaceTopLeft(line, new Vector2(0, PagingImageLoaderBehaviour.GetPosOfScoreLine(lineId) - top), new Vector2(0, 0));
            line.sizeDelta = new Vector2(score.ScoreOnScreenWidth, score.ScoreOnScreenHeight[lineId]);
            line.GetComponent<RawImage>().texture = ProductDownloaderBehaviour.Instance.LoadLocalTexture2D(score.ScoreLines[lineId]);
            // Lines go to the back so buttons and annotations stay on top.
            line.SetAsFirstSibling();
            ScoreLinesInside.Add(line);
            yield return null;
        }

        for (int i = 0; i < score.Measures.Count; i++)
        {
            var measure = score.Measures[i];
            if (measure.LineId < firstLine || measure.LineId >= lastLine)
                continue;

            Button measureButton = Instantiate(MeasureButtonPrefab, ScalableContainer);
            var rect = measureButton.GetComponent<RectTransform>();
            PlaceTopLeft(rect, new Vector2(measure.PosStartX, measure.PosY - top), new Vector2(0, 0));
            rect.sizeDelta = new Vector2(measure.PosEndX - measure.PosStartX, measure.Height);
            rect.SetSiblingIndex(ScoreLinesInside.Count);

            var measureBehaviour = measureButton.GetComponent<MeasureButtonBehaviour>();
            measureBehaviour.CorrespondingMeasureId = i;
            measureBehaviour.StudioPlayer = PScroller.StudioPlayer;
            // While annotations are not frozen, measure buttons take no clicks, as in scroll mode.
            if (!PScroller.AnnotationManager.CurrentFreezeState)
            {
                measureButton.GetComponent<CanvasGroup>().interactable = false;
                measureButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
            }
            measureButton.onClick.AddListener(() => PScroller.StudioPlayer.OnMeasureButtonClick(measureButton));
            MeasuresInside.Add(measureBehaviour);
        }

        FillingPageNow = false;
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        FillingAnnotationLinesNow = true;
        UpdatePageAnnotations();
        FillingAnnotationLinesNow = false;

        if (PScroller.StudioPlayer.IsPlaying)
            AddLoopBracketsIfNeeded();
    }

    private static void PlaceTopLeft(RectTransform rect, Vector2 position, Vector2 pivot)
    {
        rect.localScale = Vector3.one;
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(0, 1);
        rect.pivot = pivot;
        rect.anchoredPosition = position;
    }

    /// <summary>
    /// Moves a game object made by the annotations manager from the score container into this
    /// page, at its page-local position.
    /// </summary>
    private void AddToPage(RectTransform rect, Vector2 scorePosition)
    {
        Vector3 localPosition = rect.localPosition;
        rect.SetParent(ScalableContainer, false);
        rect.localScale = Vector3.one;
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(0, 1);
        rect.localPosition = new Vector3(0, 0, localPosition.z);
        rect.anchoredPosition = new Vector2(scorePosition.x, scorePosition.y - PageTopY);
    }

    /// <summary>
    /// Creates the annotations of the open sheet that fall on this page and have no game object
    /// yet, for example ones just added.
    /// </summary>
    public void UpdatePageAnnotations()
    {
        if (!IsRealPage)
            return;

        var manager = PScroller.AnnotationManager;

        for (int i = 0; i < manager.currentAnnotations.Count; i++)
        {
            if (manager.currentAnnotationBehaviours[i] == null && IsOnPage(manager.currentAnnotations[i].Position.y))
            {
                var behaviour = manager.CreateAnnotationGameObject(manager.currentAnnotations[i]);
                AddToPage(behaviour.GetComponent<RectTransform>(), manager.currentAnnotations[i].Position);
                manager.currentAnnotationBehaviours[i] = behaviour;
                AnnotationsInside.Add(behaviour);
            }
        }

        for (int i = 0; i < manager.currentLines.Count; i++)
        {
            if (manager.currentLineBehaviours[i] == null && IsOnPage(manager.currentLines[i].Position.y))
            {
                var behaviour = manager.CreateLineGameObject(manager.currentLines[i], AnnotationsManagerBehaviour.DefaultLineZPos + i * AnnotationsManagerBehaviour.LineZPosOffset);
                AddToPage(behaviour.GetComponent<RectTransform>(), manager.currentLines[i].Position);
                manager.currentLineBehaviours[i] = behaviour;
                AnnotationLinesInside.Add(behaviour);
            }
        }

        for (int i = 0; i < manager.currentTextAnnotations.Count; i++)
        {
            if (manager.currentTextAnnotationBehaviours[i] == null && IsOnPage(manager.currentTextAnnotations[i].Position.y))
            {
                var behaviour = manager.CreateTextAnnotationGameObject(manager.currentTextAnnotations[i]);
                AddToPage(behaviour.GetComponent<RectTransform>(), manager.currentTextAnnotations[i].Position);
                manager.currentTextAnnotationBehaviours[i] = behaviour;
                TextAnnotationsInside.Add(behaviour);
            }
        }

        for (int i = 0; i < manager.currentCommentBoxes.Count; i++)
        {
            if (manager.currentCommentBoxBehaviours[i] == null && IsOnPage(manager.currentCommentBoxes[i].Position.y))
            {
                var behaviour = manager.CreateCommentBoxGameObject(manager.currentCommentBoxes[i]);
                AddToPage(behaviour.GetComponent<RectTransform>(), manager.currentCommentBoxes[i].Position);
                manager.currentCommentBoxBehaviours[i] = behaviour;
                CommentBoxesInside.Add(behaviour);
                // The box whose details were open before the page was rebuilt opens again.
                if (i == manager.CommentBoxIndexToOpen)
                    behaviour.OpenDetails();
            }
        }

        // Note names (while shown) sit on their notes: the measure's y is made page-local, as a line's own names are placed on it.
        for (int i = 0; i < manager.currentNoteNames.Count; i++)
        {
            var noteName = manager.currentNoteNames[i];
            if (AnnotationsManagerBehaviour.NoteNamesOn && manager.currentNoteNameBehaviours[i] == null && IsOnPage(noteName.Position.y))
            {
                var behaviour = manager.CreateNoteNameGameObject(noteName);
                AddToPage(behaviour.MyRect, noteName.Position);
                behaviour.SetData(noteName.KeyCode, noteName.Alter, noteName.PosX, noteName.MeasurePosY - PageTopY, noteName.MeasureHeight, noteName.InstrumentId);
                behaviour.SetMinNeighbourDistance(noteName.MinNeighbourDistance);
                manager.currentNoteNameBehaviours[i] = behaviour;
                NoteNamesInside.Add(behaviour);
            }
        }
        if (!AnnotationsManagerBehaviour.NoteNamesOn)
            ReleaseNoteNames();

        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
    }

    private void ReleaseNoteNames()
    {
        foreach (var behaviour in NoteNamesInside)
            Release(PScroller.AnnotationManager.currentNoteNameBehaviours, behaviour);
        NoteNamesInside.Clear();
    }

    /// <summary>
    /// Destroys the page's annotation objects; the sheet keeps their data, so they are created
    /// again when their page is filled.
    /// </summary>
    public void CleanUpAnnotationsOnPage()
    {
        var manager = PScroller.AnnotationManager;

        foreach (var behaviour in AnnotationsInside)
            Release(manager.currentAnnotationBehaviours, behaviour);
        foreach (var behaviour in AnnotationLinesInside)
            Release(manager.currentLineBehaviours, behaviour);
        foreach (var behaviour in TextAnnotationsInside)
            Release(manager.currentTextAnnotationBehaviours, behaviour);
        foreach (var behaviour in CommentBoxesInside)
        {
            if (behaviour != null && behaviour.IsOpen)
                behaviour.CloseDetails();
            Release(manager.currentCommentBoxBehaviours, behaviour);
        }

        AnnotationsInside.Clear();
        AnnotationLinesInside.Clear();
        TextAnnotationsInside.Clear();
        CommentBoxesInside.Clear();
        ReleaseNoteNames();
    }

    private static void Release<T>(List<T> managerList, T behaviour) where T : MonoBehaviour
    {
        int index = managerList.IndexOf(behaviour);
        if (index >= 0)
            managerList[index] = null;
        if (behaviour != null)
            Destroy(behaviour.gameObject);
    }

    /// <summary>
    /// Destroys the score lines, with their textures, and the measure buttons.
    /// </summary>
    public void CleanUpPage()
    {
        foreach (var line in ScoreLinesInside)
        {
            Destroy(line.GetComponent<RawImage>().texture);
            Destroy(line.gameObject);
        }
        foreach (var measure in MeasuresInside)
            Destroy(measure.gameObject);

        ScoreLinesInside.Clear();
        MeasuresInside.Clear();
    }

    /// <summary>
    /// Puts the loop brackets that belong to this page inside it, so they move and scale with it.
    /// </summary>
    public void AddLoopBracketsIfNeeded()
    {
        if (!PScroller.StudioPlayer.LoopIsOn)
            return;

        if (PScroller.LoopBracketOpen.MyPageId == PageId)
            PScroller.LoopBracketOpen.AddToPage(this);
        if (PScroller.LoopBracketClose.MyPageId == PageId)
            PScroller.LoopBracketClose.AddToPage(this);
    }

    /// <summary>
    /// Closes the open comment boxes, writing their text back; with reopen, each box that closed
    /// properly opens again.
    /// </summary>
    public void CloseCommentBoxes(bool reopen)
    {
        foreach (var commentBox in CommentBoxesInside)
        {
            if (commentBox != null && commentBox.IsOpen && commentBox.CloseDetails() && reopen)
                commentBox.OpenDetails();
        }
    }
}
