/*
 * Streams score-line images and measure buttons in and out of the scroll container, keeping only
 * those near the visible area. Start fills lists with one null slot per line and per measure, then
 * runs UpdateViewCoroutine, which creates or destroys objects by comparing their scaled Y with the
 * viewport. Update detects scrolling by comparing the normalized position with the last seven
 * samples. It reruns the coroutine when scrolling stops, and periodically when not playing.
 * updatingViewNow stops overlapping runs, although the annotation coroutine is started on every
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Melvotra;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PagingImageLoaderBehaviour : MonoBehaviour
{
    public StudioPlayerBehaviour StudioPlayer;
    public ScrollRect ScoresScroller;
    public RectTransform ScoresScrollerTransform;
    public RectTransform ScoresContainerTransform; 
    public RectTransform ScoreLineImagePrefab;
    public Button MeasureButtonPrefab;
    public AnnotationsManagerBehaviour AnnotationManager;

    /// <summary>
    /// This is true while the current position differs from any of the last seven samples, so it
    /// stays true for several frames after movement ends.
    /// </summary>
    public static bool ScoresScrollerIsMoving = false;
    private float[] lastScrollerPositions;
    private bool scoresScrollerWasMoving = false;
    public static float LineInPageVisibilityMargin = 0.1f;

    public Score CurrentScore;
    private bool DeviceIsPowerful = false;

    void Awake()
    {
        lastScrollerPositions = new float[7];
        for (int i = 0; i < 7; i++)
        {
            lastScrollerPositions[i] = 0;
        }

        // The editor always counts as powerful, and iOS does when SETTINGS.IOS_DEVICE_NEW is set.
        // Android counts when memory is above 2 GB: systemMemorySize is in MB, so 3072 / 1024 = 3
        // > 2.
        if (MyPlatform.EDITOR) DeviceIsPowerful = true;
        else if (MyPlatform.IOS)
        {
            if (SETTINGS.IOS_DEVICE_NEW) DeviceIsPowerful = true;
        }
        else if (MyPlatform.ANDROID)
        {
            if (SystemInfo.systemMemorySize / 1024f > 2) DeviceIsPowerful = true;
        }
    }

    void Start()
    {
        ScoreLines = new List<RectTransform>();
        for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
            ScoreLines.Add(null);
        MeasureButtons = new List<Button>();
        for (int i = 0; i < CurrentScore.Measures.Count; i++)
            MeasureButtons.Add(null);
        StartCoroutine(UpdateViewCoroutine());
        // This is set after the lists exist, so OnRectTransformDimensionsChange ignores calls made
        // before Start.
        StartPassed = true;
    }

    private List<RectTransform> ScoreLines;
    private List<Button> MeasureButtons;
    private int updateCounter = 0;
    private bool StartPassed = false;

    public int GetFirstVisibleMeasureId()
    {
        // Returns the Id of the first measure whose scaled bottom edge (PosY + Height) lies
        // between −y and the viewport height − y + 1. If none qualifies, it returns 0.
        float y = ScoresContainerTransform.localPosition.y;
        float height = ScoresScrollerTransform.rect.size.y;
        float scale = ScoresContainerTransform.localScale.x;

        for (int i = 0; i < CurrentScore.Measures.Count; i++)
        {
            float measurePosY = CurrentScore.Measures[i].PosY * scale;
            float measureHeight = CurrentScore.Measures[i].Height * scale;

            if (measurePosY + measureHeight < height - y + 1 && measurePosY + measureHeight > -y)
            {
                return CurrentScore.Measures[i].Id;
            }
        }

        return 0;
    }

    public void UpdateView()
    {
        StartCoroutine(UpdateViewCoroutine());
    }

    /// <summary>
    /// Sums the heights of every line in pages after pageId, walking the height list from its end.
    /// With pages of [2, 3] and pageId 0, it adds the last three heights.
    /// </summary>
    public static float GetPosOfPage(int pageId, List<int> numberOfLinesInPages)
    {
        float offset = 0;
        int curInd = SETTINGS.SCORE_IMAGE_HEIGHTS.Count - 1;
        for (int i = numberOfLinesInPages.Count - 1; i > pageId; i--)
        {
            for (int line = 0; line < numberOfLinesInPages[i]; line++)
            {
                offset += SETTINGS.SCORE_IMAGE_HEIGHTS[curInd];
                curInd--;
            }
        }

        return offset;
    }

    public static float GetPosOfScoreLine(int index)
    {
        if (index > SETTINGS.SCORE_IMAGE_HEIGHTS.Count - 1) return 0;
        
        float offset = 0;
        for (int i = SETTINGS.SCORE_IMAGE_HEIGHTS.Count - 1; i > index; i--)
            offset += SETTINGS.SCORE_IMAGE_HEIGHTS[i];

        return offset;
    }

    public void CleanUpScoreLinesBeforeQuit()
    {
        int numberOfLinesCleanedUp = 0;
        for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
        {
            if (ScoreLines[i] != null)
            {
                // The loaded texture is destroyed explicitly, because destroying the GameObject
                // does not release a texture that it references.
                Destroy(ScoreLines[i].GetComponent<RawImage>().texture);
                Destroy(ScoreLines[i].gameObject);
                numberOfLinesCleanedUp++;
            }
        }
    }
    
    private IEnumerator UpdateViewCoroutine(bool skipOne=false)
    {
        if (skipOne) yield return null;
        
        // This starts on every call, even when the guard below ends the run.
        AnnotationManager.MyCoroutine = AnnotationManager.UpdateAnnotationAndLineGameObjects(DeviceIsPowerful);
        StartCoroutine(AnnotationManager.MyCoroutine);

        if (updatingViewNow) yield break;
        updatingViewNow = true;

        // The position and scale are read once, so a run that yields over several frames still
        // uses the viewport from its start.
        float ScoresContainerPositionY = ScoresContainerTransform.localPosition.y;
        float ScoresScrollerHeight = ScoresScrollerTransform.rect.size.y;
        float ScoresContainerScale = ScoresContainerTransform.localScale.x;

        for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
        {
            float pos = GetPosOfScoreLine(i) * ScoresContainerScale;
            float height = SETTINGS.SCORE_IMAGE_HEIGHTS[i] * ScoresContainerScale;
            // Using the line's own height as a margin keeps a line alive until it is two of its
            // heights past the lower bound.
            float marginMagicNumCoef = height;
            if (pos < ScoresScrollerHeight - ScoresContainerPositionY && (pos + height + marginMagicNumCoef >= -ScoresContainerPositionY))
            {
                if (ScoreLines[i] == null)
                {
                    RectTransform rectTransform = Instantiate(ScoreLineImagePrefab);
                    rectTransform.SetParent(ScoresContainerTransform);
                    rectTransform.localScale = new Vector3(1, 1, 1);
                    rectTransform.sizeDelta = new Vector2(CurrentScore.ScoreOnScreenWidth,
                        CurrentScore.ScoreOnScreenHeight[i]);
                    rectTransform.localPosition = new Vector3(0, GetPosOfScoreLine(i), 0);
                    rectTransform.GetComponent<RawImage>().texture =
                        ProductDownloaderBehaviour.Instance.LoadLocalTexture2D(CurrentScore.ScoreLines[i]);
                    ScoreLines[i] = rectTransform;

                    // As first sibling, the line draws behind everything already in the container.
                    rectTransform.SetAsFirstSibling();

                    // Waiting a frame after each load or destroy spreads texture work across
                    // frames.
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                // The slot is not reset to null. Unity's == treats a destroyed object as null, so
                // a later pass can recreate it.
                if (ScoreLines[i] != null)
                {
                    Destroy(ScoreLines[i].GetComponent<RawImage>().texture);
                    Destroy(ScoreLines[i].gameObject);
                    
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        for (int i = 0; i < CurrentScore.Measures.Count; i++)
        {
            float pos = CurrentScore.Measures[i].PosY * ScoresContainerScale;
            float height = CurrentScore.Measures[i].Height * ScoresContainerScale;
            // Measures use no extra margin beyond the viewport.
            if (pos < ScoresScrollerHeight - ScoresContainerPositionY && (pos + height > -ScoresContainerPositionY))
            {
                if (MeasureButtons[i] == null)
                {
                    var measureButton = Instantiate(MeasureButtonPrefab);
                    measureButton.transform.SetParent(ScoresContainerTransform);
                    measureButton.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                    measureButton.GetComponent<RectTransform>().sizeDelta = new Vector2(
                        CurrentScore.Measures[i].PosEndX - CurrentScore.Measures[i].PosStartX,
                        CurrentScore.Measures[i].Height);
                    measureButton.GetComponent<RectTransform>().localPosition =
                        new Vector3(CurrentScore.Measures[i].PosStartX, CurrentScore.Measures[i].PosY);
                    measureButton.GetComponent<RectTransform>().SetAsFirstSibling();
                    // This stores the list index i, not Measures[i].Id.
                    measureButton.GetComponent<MeasureButtonBehaviour>().CorrespondingMeasureId = i;
                    if (SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
                    {
                        measureButton.GetComponent<CanvasGroup>().ignoreParentGroups = true;
                        measureButton.GetComponent<CanvasGroup>().ignoreParentGroups = false;
                    }
                    // Buttons accept clicks and raycasts only while the annotation freeze state is
                    // true.
                    if (!SingletonMonoBehavior<AnnotationsManagerBehaviour>.Instance.CurrentFreezeState)
                    {
                        measureButton.GetComponent<CanvasGroup>().interactable = false;
                        measureButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
                    }
                    measureButton.onClick.AddListener(() =>
                    {
                        StudioPlayer.OnMeasureButtonClick(measureButton);
                    });

                    measureButton.GetComponent<MeasureButtonBehaviour>().StudioPlayer = StudioPlayer;

                    MeasureButtons[i] = measureButton;
                }
            }
            else
            {
                if (MeasureButtons[i] != null)
                {
                    Destroy(MeasureButtons[i].gameObject);
                }
            }
        }

        updatingViewNow = false;
    }

    public bool updatingViewNow;

    /// <summary>
    /// Unity calls this when the RectTransform's size changes. After Start, it refreshes the view
    /// if the scroller is active.
    /// </summary>
    public void OnRectTransformDimensionsChange()
    {
        if (StartPassed)
        {
            if (ScoresScroller.IsActive())
            {
                StartCoroutine(UpdateViewCoroutine());
            }
        }
    }

    private void Update()
    {
        float prevScrollerPos = ScoresScroller.verticalNormalizedPosition;
        ScoresScrollerIsMoving = false;
        for (int i = 0; i < lastScrollerPositions.Length; i++)
        {
            if (prevScrollerPos != lastScrollerPositions[i])
            {
                ScoresScrollerIsMoving = true;
                break;
            }
        }

        // Shifts the seven-sample window left and appends this frame's position.
        for (int i = 0; i < lastScrollerPositions.Length - 1; i++)
            lastScrollerPositions[i] = lastScrollerPositions[i + 1];
        lastScrollerPositions[lastScrollerPositions.Length - 1] = prevScrollerPos;

        // update score only when scrolling ended
        if (StudioPlayerBehaviour.Instance.IsPlaying)
        {
            if (scoresScrollerWasMoving && !ScoresScrollerIsMoving)
            {
                StartCoroutine(UpdateViewCoroutine());
            }
        }
        else
        {
            // When not playing, a powerful device refreshes every 16th frame, because the counter
            // must exceed 15. Other devices refresh when scrolling stops, or else every 61st
            // frame.
            if (DeviceIsPowerful)
            {
                if (++updateCounter > 15)
                {
                    updateCounter = 0;
                    StartCoroutine(UpdateViewCoroutine());
                }
            }
            else
            {
                if (scoresScrollerWasMoving && !ScoresScrollerIsMoving)
                {
                    updateCounter = 0;
                    StartCoroutine(UpdateViewCoroutine());
                }
                else if (++updateCounter > 60)
                {
                    updateCounter = 0;
                    StartCoroutine(UpdateViewCoroutine());
                }
            }
        }

        // This is kept for next frame's stopped-scrolling edge test.
        scoresScrollerWasMoving = ScoresScrollerIsMoving;
    }
}
