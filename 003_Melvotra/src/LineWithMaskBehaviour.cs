/*
 * Slides a preview of the next score line in from the edge of the current line during playback,
 * then slides the old line out once the cursor wraps. OnPlay arms the effect and starts
 * ReloadTexturesCoroutine, which loads the current and next line textures, builds the next line's
 * annotations and sorts line annotations by the line they overlap. Update runs a state machine on
 * the cursor's x: State 0 waits, State 1 grows the masked panel to half the score width, and State
 * 2 swaps in the old line's texture and runs OutAnimationCoroutine, which shrinks the panel and
 * calls OnPlay again. ChangeWidthToCoroutine calls UpdateAnnotationLines every frame so line
 * annotations track the moving mask edge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class LineWithMaskBehaviour : MonoBehaviour
{
    public RawImage ScoreImage;
    /// <summary>
    /// Cached in Start; later code re-anchors and resizes it on each phase change.
    /// </summary>
    private RectTransform ScoreImageRect;
    public RectTransform Me;
    public RectTransform MaskRect;
    public RectTransform ScoresContainer;
    public ScrollRect ScoresScroller;
    public RectTransform Cursor;
    public StudioPlayerBehaviour StudioPlayer;
    public PagingImageLoaderBehaviour PagingLoader;
    public RawImage EdgeGraphics;
    private RectTransform EdgeGraphicsRect;
    public Texture NextTexture;
    public Texture CurrentTexture;
    /// <summary>
    /// Heights come from SETTINGS.SCORE_IMAGE_HEIGHTS for the two line ids; they size the image and
    /// balance the mask offsets.
    /// </summary>
    private float NextTextureHeight;
    private float CurrentTextureHeight;
    /// <summary>
    /// Line id that CurrentTexture was loaded for; State 2 rebuilds annotations for this id because
    /// the player's current measure may already be on the next line.
    /// </summary>
    private int currentTextureLineId;
    /// <summary>
    /// Score-space y of the line's top, subtracted from annotation y so line annotations sit
    /// relative to the image.
    /// </summary>
    private float CurrentLineStart;
    private float NextLineStart;
    private bool OneLineLoopOn;
    /// <summary>
    /// -1 idle, 0 waiting for the cursor, 1 showing the next line, 2 sliding the old line out;
    /// Update acts only on 0 and 1.
    /// </summary>
    private int State = -1;
    /// <summary>
    /// Static, so shared by every instance; seconds used for both the grow and the shrink
    /// animation.
    /// </summary>
    public static float EdgeAnimationTime = 0.5f;

    /// <summary>
    /// Objects built by CreteAnnotationsForLineCoroutine under the score image; each run destroys
    /// and replaces them.
    /// </summary>
    private List<GameObject> MaskedAnnotations = new List<GameObject>();
    /// <summary>
    /// Index-aligned with NextLineAnnotations in states 0 and 1 and with CurrentLineAnnotations in
    /// State 2; a null slot means that line has not been instantiated yet.
    /// </summary>
    private List<GameObject> MaskedLineAnnotations = new List<GameObject>();
    private List<Melvotra.Model.Studio.Line> NextLineAnnotations = new List<Melvotra.Model.Studio.Line>();
    private List<Melvotra.Model.Studio.Line> CurrentLineAnnotations = new List<Melvotra.Model.Studio.Line>();
    public RectTransform ImagePrefab;
    public RectTransform LinePrefab;
    public RectTransform TextAnnotationPrefab;
    public RectTransform CommentBoxPrefab;
    public AnnotationsManagerBehaviour AnnotationsManager;
    public GameObject TopBlocker, BottomBlocker, LeftBlocker, RightBlocker;
    void Start()
    {
        // Zero width keeps the panel hidden until playback grows it.
        Me.sizeDelta = new Vector2(0, SETTINGS.SCORE_IMAGE_HEIGHTS[0]);
        EdgeGraphics.enabled = false;
        State = -1;
        ScoreImage.texture = null;
        ScoreImageRect = ScoreImage.GetComponent<RectTransform>();
        EdgeGraphicsRect = EdgeGraphics.GetComponent<RectTransform>();
        ScoreImageRect.sizeDelta = new Vector2(SETTINGS.SCORE_IMAGE_WIDTH, SETTINGS.SCORE_IMAGE_HEIGHTS[0]);

        TopBlocker.SetActive(false);
        BottomBlocker.SetActive(false);
        LeftBlocker.SetActive(false);
        RightBlocker.SetActive(false);
    }
    public void OnStop()
    {
        // Coroutines stop first so a running width animation or annotation build cannot reassign
        // fields after the reset below.
        this.StopAllCoroutines();
        State = -1;
        Me.sizeDelta = new Vector2(0, this.StudioPlayer.CurrentScore.Measures[this.StudioPlayer.CurrentMeasureId].Height);
        EdgeGraphics.enabled = false;

        TopBlocker.SetActive(false);
        BottomBlocker.SetActive(false);
        LeftBlocker.SetActive(false);
        RightBlocker.SetActive(false);

        foreach (var go in MaskedAnnotations)
        {
            Destroy(go);
        }
        MaskedAnnotations = new List<GameObject>();
        foreach (var go in MaskedLineAnnotations)
        {
            if (go != null)
            {
                Destroy(go);
            }
        }
        MaskedLineAnnotations = new List<GameObject>();
    }

    private bool CheckIfThisIsLastScoreLine()
    {
        // A cursor y below 1 counts as the last line, so OnPlay arms nothing.
        if (Cursor.localPosition.y < 1)
        {
            return true;
        }
        bool last = true;
        for (int j = StudioPlayer.CurrentMeasureId; j < StudioPlayer.CurrentScore.Measures.Count; j++)
        {
            // With the current measure at PosY 500, a later measure at 380 is more than 1 below
            // it, so last becomes false; one at 499.5 counts as the same line.
            if (StudioPlayer.CurrentScore.Measures[j].PosY < StudioPlayer.CurrentScore.Measures[StudioPlayer.CurrentMeasureId].PosY - 1)
            {
                last = false;
                break;
            }
        }
        if (last)
        {
            return true;
        }

        return false;
    }
    public void OnPlay()
    {
        // Top-left pivot and anchors with zero width make later width growth extend rightward from
        // the left edge.
        Me.sizeDelta = new Vector2(0, this.StudioPlayer.CurrentScore.Measures[this.StudioPlayer.CurrentMeasureId].Height);
        Me.pivot = new Vector2(0, 1);
        Me.anchorMin = new Vector2(0, 1);
        Me.anchorMax = new Vector2(0, 1);
        Me.anchoredPosition = new Vector2(0, 0);

        TopBlocker.SetActive(true);
        BottomBlocker.SetActive(true);
        LeftBlocker.SetActive(true);
        RightBlocker.SetActive(false);

        // Matching the container's scale keeps panel units aligned with score units.
        Me.localScale = ScoresContainer.localScale;
     
        for (int j = 0; j < MaskedLineAnnotations.Count; j++)
        {
            if (MaskedLineAnnotations[j] != null)
            {
                Destroy(MaskedLineAnnotations[j]);
            }
        }
        MaskedLineAnnotations = new List<GameObject>();
        // A loop whose open and close brackets lie within 1 unit vertically stays on one line, so
        // no next-line preview is armed.
        if (StudioPlayer.LoopIsOn && Mathf.Abs(StudioPlayer.LoopBracketOpen.localPosition.y - StudioPlayer.LoopBracketClose.localPosition.y) < 1)
        {
            return;
        }
        if (CheckIfThisIsLastScoreLine())
        {
            return;
        }
        State = 0;

        EdgeGraphics.enabled = false;
        // The edge graphic is pinned to the panel's right edge, the side that moves while the
        // panel grows.
        EdgeGraphicsRect.anchorMin = new Vector2(1, 0);
        EdgeGraphicsRect.anchorMax = new Vector2(1, 1);
        EdgeGraphicsRect.anchoredPosition = new Vector2(0, 0);

        // Pinning the image top-left shows the left part of the next line as the width grows.
        ScoreImageRect.pivot = new Vector2(0, 1);
        ScoreImageRect.anchorMin = new Vector2(0, 1);
        ScoreImageRect.anchorMax = new Vector2(0, 1);
        ScoreImageRect.anchoredPosition = new Vector2(0, 0);

        StartCoroutine(ReloadTexturesCoroutine());
    }

    private IEnumerator ReloadTexturesCoroutine()
    {
        // Each old texture is destroyed one frame apart before reloading.
        if (NextTexture != null)
        {
            Destroy(NextTexture);
            yield return null;
        }
        if (CurrentTexture != null)
        {
            Destroy(CurrentTexture);
            yield return null;
        }
        int currentLineId = StudioPlayer.CurrentScore.Measures[StudioPlayer.CurrentMeasureId].LineId;
        CurrentTexture = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadLocalTexture2D(StudioPlayer.CurrentScore.ScoreLines[currentLineId]);
        CurrentTextureHeight = SETTINGS.SCORE_IMAGE_HEIGHTS[currentLineId];
        currentTextureLineId = currentLineId;
        yield return null;
        // A next line exists only up to the second-to-last id: with 5 lines, ids 0 to 3 load a
        // successor.
        if (currentLineId <= StudioPlayer.CurrentScore.ScoreLines.Count - 2)
        {

            NextTexture = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LoadLocalTexture2D(StudioPlayer.CurrentScore.ScoreLines[currentLineId + 1]);
            // In states 0 and 1 the panel shows the next line, not the current one.
            ScoreImage.texture = NextTexture;
            NextTextureHeight = SETTINGS.SCORE_IMAGE_HEIGHTS[currentLineId + 1];
            ScoreImageRect.sizeDelta = new Vector2(ScoreImageRect.sizeDelta.x, NextTextureHeight);
            // With current height 200 and next height 240, offsetMax.y is 20 and offsetMin.y is
            // -20, so the mask grows 20 above and 20 below.
            MaskRect.offsetMax = new Vector2(0, (NextTextureHeight - CurrentTextureHeight) / 2);
            MaskRect.offsetMin = new Vector2(0, (CurrentTextureHeight - NextTextureHeight) / 2);

            // Runs alongside this coroutine; the objects are parented to the score image so they
            // move and mask with it.
            StartCoroutine(CreteAnnotationsForLineCoroutine(currentLineId + 1));
        }
        CurrentLineAnnotations = new List<Melvotra.Model.Studio.Line>();
        NextLineAnnotations = new List<Melvotra.Model.Studio.Line>();
        MaskedLineAnnotations = new List<GameObject>();
        if (AnnotationsManager.CurrentAnnotationSheetId < StudioPlayer.CurrentScore.AnnotationSheets.Count)
        {
            var lineStart = PagingImageLoaderBehaviour.GetPosOfScoreLine(currentLineId);
            var lineEnd = lineStart + SETTINGS.SCORE_IMAGE_HEIGHTS[currentLineId];
            var currentAnnotationSheet = StudioPlayer.CurrentScore.AnnotationSheets[AnnotationsManager.CurrentAnnotationSheetId];
            var currentAnnotations = currentAnnotationSheet.Lines;

            for (int j = 0; j < currentAnnotations.Count; j++)
            {
                // Overlap test: with a line spanning 1000 to 1200, an annotation at y 990 with
                // TopHeight 15 reaches 1005, which is at least 1000, so it is kept.
                var minY = currentAnnotations[j].Position.y - currentAnnotations[j].BottomHeight;
                var maxY = currentAnnotations[j].Position.y + currentAnnotations[j].TopHeight;
                if (minY < lineEnd && maxY >= lineStart)
                {
                    CurrentLineAnnotations.Add(currentAnnotations[j]);
                }
                // Assigned inside the loop, so CurrentLineStart changes only when the sheet has at
                // least one line annotation.
                CurrentLineStart = lineStart;
            }

            if (currentLineId <= StudioPlayer.CurrentScore.ScoreLines.Count - 2)
            {
                lineStart = PagingImageLoaderBehaviour.GetPosOfScoreLine(currentLineId + 1);
                lineEnd = lineStart + SETTINGS.SCORE_IMAGE_HEIGHTS[currentLineId + 1];
                for (int j = 0; j < currentAnnotations.Count; j++)
                {
                    var minY = currentAnnotations[j].Position.y - currentAnnotations[j].BottomHeight;
                    var maxY = currentAnnotations[j].Position.y + currentAnnotations[j].TopHeight;
                    if (minY < lineEnd && maxY >= lineStart)
                    {
                        NextLineAnnotations.Add(currentAnnotations[j]);
                    }
                }
                NextLineStart = lineStart;
            }
            // One null slot per next-line annotation keeps MaskedLineAnnotations index-aligned for
            // UpdateAnnotationLines.
            for (int j = 0; j < NextLineAnnotations.Count; j++)
            {
                MaskedLineAnnotations.Add(null);
            }
        }
    }


    private IEnumerator CreteAnnotationsForLineCoroutine(int lineId)
    {
        foreach (var go in MaskedAnnotations)
        {
            Destroy(go);
        }
        MaskedAnnotations = new List<GameObject>();
        var lineStart = PagingImageLoaderBehaviour.GetPosOfScoreLine(lineId);
        var lineEnd = lineStart + SETTINGS.SCORE_IMAGE_HEIGHTS[lineId];
        if (AnnotationsManagerBehaviour.NoteNamesOn)
        {
            var currentNoteNames = StudioPlayer.AnnotationsManager.currentNoteNames;
            for (int j = 0; j < currentNoteNames.Count; j++)
            {
                // Both bounds are strict and use MeasurePosY plus 1, so a note name exactly 1
                // below lineStart is excluded.
                if (currentNoteNames[j].MeasurePosY + 1 > lineStart && currentNoteNames[j].MeasurePosY + 1 < lineEnd)
                {
                    var newNoteName = GameObject.Instantiate(StudioPlayer.AnnotationsManager.NoteNamePrefab, ScoreImageRect);
                    newNoteName.SetData(currentNoteNames[j].KeyCode, currentNoteNames[j].Alter, currentNoteNames[j].PosX, 0, currentNoteNames[j].MeasureHeight, currentNoteNames[j].InstrumentId);
                    newNoteName.SetMinNeighbourDistance(currentNoteNames[j].MinNeighbourDistance);
                    MaskedAnnotations.Add(newNoteName.gameObject);

                    // Yields after each note name to spread instantiation over frames.
                    yield return null;
                }
            }
        }
        if (AnnotationsManager.CurrentAnnotationSheetId < StudioPlayer.CurrentScore.AnnotationSheets.Count)
        {
            var currentAnnotationSheet = StudioPlayer.CurrentScore.AnnotationSheets[AnnotationsManager.CurrentAnnotationSheetId];
            var currentAnnotations = currentAnnotationSheet.Annotations;
            for (int j = 0; j < currentAnnotations.Count; j++)
            {
                // The sprite's height estimates vertical extent, with the annotation centred on
                // Position.
                var imageHeight = AnnotationsManager.GetSpriteForAnnotation(currentAnnotations[j].ImageId).rect.height;
                var minY = currentAnnotations[j].Position.y - imageHeight / 2;
                var maxY = currentAnnotations[j].Position.y + imageHeight / 2;
                if (minY < lineEnd && maxY >= lineStart)
                {
                    RectTransform newAnnotation = Instantiate(ImagePrefab);
                    newAnnotation.SetParent(ScoreImageRect);
                    newAnnotation.localScale = Vector3.one;
                    newAnnotation.GetComponent<RawImage>().texture = AnnotationsManager.GetSpriteForAnnotation(currentAnnotations[j].ImageId).texture;
                    newAnnotation.GetComponent<RawImage>().SetNativeSize();
                    newAnnotation.sizeDelta = newAnnotation.sizeDelta;
                    newAnnotation.pivot = new Vector2(0.5f, 0.5f);
                    // Y is made relative to lineStart so the object lands on the right row of the
                    // line image.
                    newAnnotation.anchoredPosition = new Vector2(currentAnnotations[j].Position.x, currentAnnotations[j].Position.y - lineStart);
                    newAnnotation.name = "Annotation" + j.ToString(CultureInfo.InvariantCulture);
                    MaskedAnnotations.Add(newAnnotation.gameObject);
                    // Yields on the index, not on the count created, so a pause happens only when
                    // index 19, 39 and so on overlaps the line.
                    if (j % 20 == 19)
                    {
                        yield return null;
                    }
                }
            }
            var currentTextAnnotations = StudioPlayer.CurrentScore.AnnotationSheets[AnnotationsManager.CurrentAnnotationSheetId].TextAnnotations;
            for (int j = 0; j < currentTextAnnotations.Count; j++)
            {
                var minY = currentTextAnnotations[j].Position.y;
                // A text annotation's extent is taken as one line height downward from its y, not
                // its rendered size.
                var maxY = minY + SETTINGS.SCORE_IMAGE_HEIGHTS[lineId];
                if (minY < lineEnd && maxY >= lineStart)
                {
                    RectTransform newTextAnnotation = Instantiate(TextAnnotationPrefab);
                    newTextAnnotation.SetParent(ScoreImageRect);
                    newTextAnnotation.localScale = Vector3.one;
                    newTextAnnotation.GetComponent<TextAnnotationBehaviour>().SetData(currentTextAnnotations[j].Text, Mathf.RoundToInt((float)currentTextAnnotations[j].FontSize), currentTextAnnotations[j].TextColor);
                    newTextAnnotation.localPosition = Vector3.zero;
                    newTextAnnotation.anchoredPosition = new Vector2(currentTextAnnotations[j].Position.x, currentTextAnnotations[j].Position.y - lineStart);
                    newTextAnnotation.name = "TextAnnotation" + j.ToString(CultureInfo.InvariantCulture);
                    MaskedAnnotations.Add(newTextAnnotation.gameObject);
                    yield return null;
                }
            }
            var currentCommentBoxes = StudioPlayer.CurrentScore.AnnotationSheets[AnnotationsManager.CurrentAnnotationSheetId].CommentBoxes;
            for (int j = 0; j < currentCommentBoxes.Count; j++)
            {
                // Comment boxes use the same one-line-height extent as text annotations.
                var minY = currentCommentBoxes[j].Position.y;
                var maxY = minY + SETTINGS.SCORE_IMAGE_HEIGHTS[lineId];
                if (minY < lineEnd && maxY >= lineStart)
                {
                    RectTransform newCommentBox = Instantiate(CommentBoxPrefab);
                    newCommentBox.SetParent(ScoreImageRect);
                    newCommentBox.localScale = Vector3.one;
                    newCommentBox.GetComponent<CommentBoxBehaviour>().SetData(currentCommentBoxes[j].NumericTitle, currentCommentBoxes[j].Title, currentCommentBoxes[j].Description,
                        currentCommentBoxes[j].FontSize, currentCommentBoxes[j].TextColor, currentCommentBoxes[j].TitleFontSize, currentCommentBoxes[j].TitleTextColor, currentCommentBoxes[j].Width,
                        currentCommentBoxes[j].NeedHighlight, currentCommentBoxes[j].EditDate);
                    newCommentBox.localPosition = Vector3.zero;
                    newCommentBox.anchoredPosition = new Vector2(currentCommentBoxes[j].Position.x, currentCommentBoxes[j].Position.y - lineStart);
                    newCommentBox.name = "CommentBox" + j.ToString(CultureInfo.InvariantCulture);
                    MaskedAnnotations.Add(newCommentBox.gameObject);
                    yield return null;
                }
            }
        }
    }

    private IEnumerator ChangeWidthToCoroutine(float to, float time)
    {
        // Shows the edge graphic for the duration of either animation.
        EdgeGraphics.enabled = true;
        float startTime = Time.time;
        var from = Me.sizeDelta.x;
        // Linear interpolation: from 0 to 1000 over 0.5 seconds gives width 500 at 0.25 seconds.
        while (Time.time - startTime < time)
        {
            // While no texture is set, the width is not advanced but time still elapses, so the
            // final assignment below snaps to the target.
            if (ScoreImage.texture != null)
            {
                Me.sizeDelta = new Vector2(from + (to - from) * (Time.time - startTime) / time, Me.sizeDelta.y);
            }

            // Called every frame so line annotations follow the mask edge during the animation.
            UpdateAnnotationLines();

            yield return null;
        }
        // Guarantees the exact target width, since the last loop frame stops short of it.
        Me.sizeDelta = new Vector2(to, Me.sizeDelta.y);
    }
    private void UpdateAnnotationLines()
    {
        if (State == 1)
        {
            for (int j = 0; j < NextLineAnnotations.Count; j++)
            {
                // The panel grows from the left, so the visible x range is 0 up to the current
                // width; each line is created once when its x enters it.
                if (NextLineAnnotations[j].Position.x < Me.sizeDelta.x)
                {
                    if (MaskedLineAnnotations[j] == null)
                    {
                        RectTransform newLine = Instantiate(LinePrefab);
                        newLine.SetParent(ScoreImageRect);
                        newLine.localScale = Vector3.one;
                        var newPoints = new List<Vector2>();
                        // The line id is re-read from the player each time a line is created; the
                        // next line is this id plus 1.
                        int currentLine = StudioPlayer.CurrentScore.Measures[StudioPlayer.CurrentMeasureId].LineId;
                        float lineStart = PagingImageLoaderBehaviour.GetPosOfScoreLine(currentLine + 1);
                        float lineEnd = lineStart + SETTINGS.SCORE_IMAGE_HEIGHTS[currentLine + 1];
                        foreach (var point in NextLineAnnotations[j].Points)
                        {
                            // Only points whose score-space y lies strictly inside the next line's
                            // span are kept, clipping parts that spill onto other lines.
                            if (NextLineAnnotations[j].Position.y + point.y < lineEnd && NextLineAnnotations[j].Position.y + point.y > lineStart)
                            {
                                newPoints.Add(point);
                            }
                        }
                        newLine.GetComponent<LineBehaviour>().SetData(newPoints, NextLineAnnotations[j].LineWidth, NextLineAnnotations[j].LineColor, true);
                        newLine.GetComponent<LineRenderer>().sortingLayerName = "PhoneMasking";
                        // Z steps by 0.001 per index so overlapping lines draw in a fixed order.
                        newLine.localPosition = new Vector3(0, 0, -2 + j * 0.001f);
                        newLine.anchoredPosition = new Vector2(NextLineAnnotations[j].Position.x, NextLineAnnotations[j].Position.y - NextLineStart);
                        newLine.name = "Line" + j.ToString(CultureInfo.InvariantCulture);
                        MaskedLineAnnotations[j] = newLine.gameObject;
                    }
                }
            }
        }
        if (State == 2)
        {
            for (int j = 0; j < CurrentLineAnnotations.Count; j++)
            {
                // The panel is anchored right, so the visible region starts at SCORE_IMAGE_WIDTH
                // minus width: with width 2000 and panel 600, lines with x above 1400 are shown.
                if (CurrentLineAnnotations[j].Position.x > SETTINGS.SCORE_IMAGE_WIDTH - Me.sizeDelta.x)
                {
                    if (MaskedLineAnnotations[j] == null)
                    {
                        RectTransform newLine = Instantiate(LinePrefab);
                        newLine.SetParent(ScoreImageRect);
                        newLine.localScale = Vector3.one;
                        var newPoints = new List<Vector2>();
                        // Unlike State 1, all points are kept.
                        foreach (var point in CurrentLineAnnotations[j].Points)
                        {
                            newPoints.Add(point);
                        }
                        newLine.GetComponent<LineBehaviour>().SetData(newPoints, CurrentLineAnnotations[j].LineWidth, CurrentLineAnnotations[j].LineColor, true);
                        newLine.GetComponent<LineRenderer>().sortingLayerName = "PhoneMasking";
                        newLine.localPosition = new Vector3(0, 0, -2 + j * 0.001f);
                        newLine.anchoredPosition = new Vector2(CurrentLineAnnotations[j].Position.x, CurrentLineAnnotations[j].Position.y - CurrentLineStart);
                        newLine.name = "Line" + j.ToString(CultureInfo.InvariantCulture);
                        MaskedLineAnnotations[j] = newLine.gameObject;
                    }
                }
                else
                {
                    // Lines leave as the shrinking panel's left edge passes them.
                    if (MaskedLineAnnotations[j] != null)
                    {
                        Destroy(MaskedLineAnnotations[j]);
                    }
                }
            }
        }
    }

    IEnumerator OutAnimationCoroutine(float time)
    {
        // Re-anchoring to the right makes the shrink move the left edge rightward while the right
        // edge stays put.
        Me.pivot = new Vector2(1, 1);
        Me.anchorMin = new Vector2(1, 1);
        Me.anchorMax = new Vector2(1, 1);
        Me.anchoredPosition = new Vector2(0, 0);

        // The edge graphic now marks the moving left edge.
        EdgeGraphicsRect.anchorMin = new Vector2(0, 0);
        EdgeGraphicsRect.anchorMax = new Vector2(0, 1);
        EdgeGraphicsRect.anchoredPosition = new Vector2(0, 0);

        ScoreImageRect.pivot = new Vector2(1, 1);
        ScoreImageRect.anchorMin = new Vector2(1, 1);
        ScoreImageRect.anchorMax = new Vector2(1, 1);
        ScoreImageRect.anchoredPosition = new Vector2(0, 0);
        // Waits for the shrink to finish, then OnPlay arms the effect for the new current line.
        yield return StartCoroutine(ChangeWidthToCoroutine(0, time));
        OnPlay();
    }

    void Update()
    {
        if (State > -1)
        {
            switch (State)
            {
                case 2:
                    break;
                case 0:
                    // Triggers once the cursor passes 2.7 quarters of the width: with width 2000
                    // that is 1350, 67.5%.
                    if (Cursor.localPosition.x > SETTINGS.SCORE_IMAGE_WIDTH / 4 * 2.7f)
                    {
                        State = 1;
                        StartCoroutine(ChangeWidthToCoroutine(SETTINGS.SCORE_IMAGE_WIDTH / 2, EdgeAnimationTime));
                    }
                    break;
                case 1:
                    // The cursor falling below half width means it has wrapped onto the next line.
                    if (Cursor.localPosition.x < SETTINGS.SCORE_IMAGE_WIDTH / 2)
                    {
                        State = 2;
                        // Next-line objects are dropped and the slots re-sized to
                        // CurrentLineAnnotations for State 2.
                        foreach (var go in MaskedLineAnnotations)
                        {
                            if (go != null)
                            {
                                Destroy(go);
                            }
                        }
                        MaskedLineAnnotations = new List<GameObject>();
                        for (int j = 0; j < CurrentLineAnnotations.Count; j++)
                        {
                            MaskedLineAnnotations.Add(null);
                        }

                        // The panel keeps the next line's height while the image switches to the
                        // old line at its own height.
                        Me.sizeDelta = new Vector2(Me.sizeDelta.x, NextTextureHeight);
                        ScoreImage.texture = CurrentTexture;
                        ScoreImageRect.sizeDelta = new Vector2(ScoreImageRect.sizeDelta.x, CurrentTextureHeight);
                        // Negating the offsets rebalances the mask for the old line's texture
                        // instead of the next line's.
                        MaskRect.offsetMax = new Vector2(0, -MaskRect.offsetMax.y);
                        MaskRect.offsetMin = new Vector2(0, -MaskRect.offsetMin.y);

                        LeftBlocker.SetActive(false);
                        RightBlocker.SetActive(true);



                        // Rebuilds annotations for the line that just ended, matching the texture
                        // now shown.
                        StartCoroutine(CreteAnnotationsForLineCoroutine(currentTextureLineId));
                        StartCoroutine(OutAnimationCoroutine(EdgeAnimationTime));

                        // Scrolls the main scores view to the cursor's new line while the old line
                        // slides out.
                        StudioPlayer.SetScoresScrollerToCursor();
                    }
                    break;
            }
        }
    }
}
