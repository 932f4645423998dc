/*
 * Base for scroll views that build only the items near the visible area. UpdateScrollSize measures
 * the viewport, or an optional mask, and works out how much area to create. LateUpdate then calls
 * the abstract UpdateViewItems as scrolling starts, continues and settles. It decides when to
 * refresh from isDirty and isDelayFrame, which scroll events and the scroll coroutines set.
 * Subclasses supply the item handling and can use the range and center helpers to place items
 * against the scroll position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class BasicScrollBehaviour : MonoBehaviour
{
    [Header("Scroll UI")]
    public ScrollRect Scroll;
    [Tooltip("Mask inside the viewport (if any)")]
    public RectTransform ViewportMask;
    protected Vector2 maskSize;
    protected Vector2 maskCenterOffset;

    protected Vector2 viewportSize;
    protected Vector2 sizeToCreate;

    [Space]
    public bool IsDisableInvisible = false;
    public float PagesToCreateBasic = 1;
    public float PagesToCreateAdvanced = 1;
    public bool IsSmoothScrolling = true;

    /// <summary>
    /// isDelayFrame makes LateUpdate skip one idle frame before refreshing, isDirty asks for a
    /// refresh, and isUpdatingResolution defers resizing until the scroll view is active.
    /// </summary>
    protected bool isDelayFrame = false;
    protected bool isDirty = true;
    protected bool isUpdatingResolution = false;

    Vector2 savedResolution = Vector2.zero;
    protected Vector2 savedScrollPos = Vector2.zero;

    protected float ViewportHeight
    {
        get
        {
            return viewportSize.y;
        }
    }

    protected float HeightToCreate
    {
        get
        {
            return sizeToCreate.y;
        }
    }

    /// <summary>
    /// Reading this has a side effect: a change is reported once and the new screen size is stored.
    /// The first read always reports a change because savedResolution starts at zero.
    /// </summary>
    protected bool HasResolutionChanged
    {
        get
        {
            bool isChanged = savedResolution == Vector2.zero
                || savedResolution.y != Screen.height
                || savedResolution.x != Screen.width;
            if (isChanged)
            {
                savedResolution = new Vector2(Screen.width, Screen.height);
            }
            return isChanged;
        }
    }

    /// <summary>
    /// Reading this also stores the current content position, so a second read in the same frame
    /// returns false; read it once per frame, as LateUpdate does.
    /// </summary>
    protected bool IsScrolling
    {
        get
        {
            var currentPosition = Scroll.content.localPosition;
            if (savedScrollPos != (Vector2)currentPosition)
            {
                var isSamePosition = (savedScrollPos - (Vector2)currentPosition).magnitude < float.Epsilon;
                savedScrollPos = currentPosition;
                return !isSamePosition;
            }

            return false;
        }
    }
    protected virtual void Awake()
    {
        OnValidate();
        Scroll.onValueChanged.AddListener(OnScrolled);

    }

    protected virtual void OnValidate()
    {

    }

    protected virtual void Start()
    {
        UpdateScrollSize();
    }

    protected virtual void LateUpdate()
    {
        // NOTE: If ScrollView is disabled, it won't have an approriate size
        // Therefore we need to update each time we enable the element
        if (isUpdatingResolution && Scroll.gameObject.activeInHierarchy)
        {
            isUpdatingResolution = false;
            UpdateScrollSize();
        }
        if (HasResolutionChanged)
        {
            isUpdatingResolution = true;
        }
        // With smooth scrolling, moving frames call UpdateViewItems with doModify false and set
        // the flags that force a full refresh once motion stops; otherwise each moving frame does
        // a full refresh.
        if (IsScrolling)
        {
            if (IsSmoothScrolling)
            {
                isDirty = isDelayFrame = true;
            }

            UpdateViewItems(!IsSmoothScrolling);
        }
        else
        {
            // The first idle frame after scrolling or a scroll event is skipped; the next idle
            // frame refreshes if still dirty.
            if (isDelayFrame)
            {
                isDelayFrame = false;
            }
            else if (isDirty)
            {
                UpdateViewItems();
            }
        }
    }

    private void OnScrolled(Vector2 value)
    {
        isDirty = true;
        isDelayFrame = true;
    }

    public virtual void UpdateScrollSize()
    {
        viewportSize = Scroll.viewport.rect.size;

        // A mask that fails these parent checks is dropped, so the sizing below falls back to the
        // viewport.
        if (ViewportMask != null && ViewportMask.parent != Scroll.viewport && ViewportMask.parent != Scroll)
        {
            ViewportMask = null;
        }

        if (ViewportMask != null)
        {
            // Average of the edge offsets, e.g. offsetMin (10, 20) and offsetMax (-10, -40) give a
            // center offset of (0, -10).
            maskCenterOffset = (ViewportMask.offsetMin + ViewportMask.offsetMax) / 2;
            maskSize = ViewportMask.rect.size;

        }
        else
        {
            maskCenterOffset = Vector2.zero;
            maskSize = viewportSize;

        }
        // Creates the visible size plus the chosen page count on each side: with one page and a
        // mask 800 tall, 800 * 3 = 2400 is created.
        sizeToCreate = maskSize * (((SETTINGS.IOS_DEVICE_NEW) ? PagesToCreateAdvanced : PagesToCreateBasic) * 2 + 1);
        isDirty = true;

    }
    /// <summary>
    /// Scrolls one time visible content height percentage
    /// </summary>
    /// <param name="up"></param>
    public void ScrollOneTime(bool up)
    {
        // Visible fraction of the content, e.g. 500 / 2000 = 0.25. Normalized 1 is the top, so
        // scrolling up adds it. Nothing moves when the content already fits.
        float percentage = Scroll.viewport.rect.height / Scroll.content.rect.height;
        if (percentage >= 1) return;
        if (!up)
        {
            percentage = -percentage;
        }
        StartCoroutine(ScrollRectToCoroutine(Scroll.verticalNormalizedPosition + percentage, 10));
    }

    public void ScrollToPosition(Vector2 position, bool isImmedaite = false)
    {
        ScrollToPosition(position.y, isImmedaite);
    }

    public void ScrollToPosition(float posY, bool isImmediate = false)
    {
        if (ViewportHeight >= Scroll.content.rect.height)
        {
            return;
        }
        // Invert value (Passed from content perspective)
        var maxboundExtra = Scroll.content.rect.height - ViewportHeight;
        // Puts posY, measured down from the content top, in the middle of the viewport. With
        // content 2000, viewport 500 and posY 750: (750 - 250) / 1500 = 0.333, passed as 1 - 0.333
        // because the normalized position counts from the bottom.
        var target = (posY - ViewportHeight / 2) / maxboundExtra;

        if (isImmediate)
        {

            StartCoroutine(ScrollRectToCoroutine(1 - target, 0));
            return;
        }

        StartCoroutine(ScrollRectToCoroutine(1 - target, 10));
    }

    /// <summary>
    /// Moves linearly over framesCount frames, marking dirty each step, and ends exactly on the
    /// clamped target. With zero frames the loop is skipped and the target is set at once inside
    /// StartCoroutine.
    /// </summary>
    IEnumerator ScrollRectToCoroutine(float targetNormalizedVerticalPosition, int framesCount = 10)
    {
        var start = Scroll.verticalNormalizedPosition;
        var end = Mathf.Clamp01(targetNormalizedVerticalPosition);
        Scroll.verticalNormalizedPosition = start;
        float deltaPosition = (end - start) / framesCount;

        isDirty = true;
        for (int i = 0; i < framesCount; i++)
        {
            yield return null;
            Scroll.verticalNormalizedPosition += deltaPosition;
            isDirty = true;
        }
        Scroll.verticalNormalizedPosition = end;
    }

    public static bool CheckIfInRange(float value, float min, float max)
    {
        return value >= min && value <= max;
    }

    public static bool CheckIfInRange(Vector2 value, Vector2 min, Vector2 max)
    {
        return CheckIfInRange(value.x, min.x, max.x)
            && CheckIfInRange(value.y, min.y, max.y);
    }

    /// <summary>
    /// True when the child rectangle, in content-local coordinates, overlaps the range at all;
    /// touching edges count as overlap.
    /// </summary>
    protected bool CheckIfInRange(RectTransform rectTransform, Vector2 minPos, Vector2 maxPos)
    {
        var childRect = new Rect(rectTransform.localPosition + (Vector3)rectTransform.rect.position, rectTransform.rect.size);
        return minPos.x <= childRect.xMax && childRect.xMin <= maxPos.x
            && minPos.y <= childRect.yMax && childRect.yMin <= maxPos.y;
    }
    protected float GetScrollViewCenterY()
    {
        return GetScrollViewCenter().y;
    }

    protected Vector2 GetScrollViewCenter()
    {
        // Vertical is flipped so 0 is the top, and the scrollable extra is clamped at zero. E.g.
        // content 2000, viewport 500, at the top: 0 * 1500 + 250 = 250, returned as y = -250
        // because content y grows downward.
        var vertical = 1 - Mathf.Clamp01(Scroll.verticalNormalizedPosition);
        var horizontal = Mathf.Clamp01(Scroll.horizontalNormalizedPosition);

        var normalized = new Vector2(horizontal, vertical);

        var boundaries = Scroll.content.rect.size - viewportSize;
        boundaries.x = Mathf.Max(0, boundaries.x);
        boundaries.y = Mathf.Max(0, boundaries.y);
        var scrollPosistion = normalized * boundaries + viewportSize / 2;

        scrollPosistion = new Vector2(Mathf.Clamp(scrollPosistion.x, 0, Scroll.content.rect.width)
                                        , -Mathf.Clamp(scrollPosistion.y, 0, Scroll.content.rect.height));

        return scrollPosistion;
    }

    public abstract void UpdateViewItems(bool doModify = true);

    public abstract void ResetState();

    public abstract void ClearViewItems();

    public abstract void UpdateContentSize();

}
