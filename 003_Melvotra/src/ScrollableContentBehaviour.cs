/*
 * Enables scrolling only when the content is taller than its viewport, and fades the top and
 * bottom gradient images by scroll position. Awake measures once and subscribes to the
 * ScrollRect's value changes, and OnDestroy unsubscribes. SoloChildContentFitter calls
 * UpdateScrolling again after resizing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollableContentBehaviour : MonoBehaviour
{
    public ScrollRect Scroll;
    public RectTransform ViewportMask;
    public Image TopGradient;
    public Image BottomGradient;

    private bool isScrolling;

    public void Awake()
    {
        UpdateScrolling();
        Scroll.onValueChanged.AddListener(UpdateGradients);
    }

    public void OnDestroy()
    {
        if (Scroll != null)
        {
            Scroll.onValueChanged.RemoveListener(UpdateGradients);
        }
    }

    /// <summary>
    /// Height needed to show all the content: the content height plus the sizeDelta.y of the
    /// viewport and, if set, of the mask, so their offsets from their anchors are included.
    /// </summary>
    public float PreferredHeight
    {
        get
        {
            var height = Scroll.viewport.sizeDelta.y + Scroll.content.rect.height;
            if (ViewportMask != null)
            {
                height += ViewportMask.sizeDelta.y;
            }

            return height;
        }
    }
    

    [ContextMenu("FitScrollToContent")]
    public void FitScrollToContent()
    {
        Scroll.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, PreferredHeight);
    }

    [ContextMenu("UpdateScrolling")]
    public void UpdateScrolling()
    {
        isScrolling = Scroll.viewport.rect.height < Scroll.content.rect.height;
        Scroll.enabled = isScrolling;
        if (TopGradient != null)
        {
            TopGradient.gameObject.SetActive(isScrolling);
        }

        if (BottomGradient != null)
        {
            BottomGradient.gameObject.SetActive(isScrolling);
        }

        // Without scrolling, the view returns to the top and the vertical scrollbar is hidden.
        if (!isScrolling)
        {
            Scroll.verticalNormalizedPosition = 1.0f;
            Scroll.verticalScrollbar.gameObject.SetActive(false);
        }
        else
        {
            UpdateGradients();
        }
    }

    /// <summary>
    /// Overload matching onValueChanged; the position argument is ignored and the values are read
    /// from Scroll.
    /// </summary>
    public void UpdateGradients(Vector2 normalizedPosition)
    {
        UpdateGradients();
    }

    /// <summary>
    /// verticalNormalizedPosition is 1 at the top and 0 at the bottom, so the top gradient is clear
    /// at the top and fully visible at the bottom, and the bottom gradient does the reverse.
    /// </summary>
    public void UpdateGradients()
    {
        if (isScrolling)
        {
            if (TopGradient != null)
            {
                SetAlpha(TopGradient, 1 - Scroll.verticalNormalizedPosition);
            }

            if (BottomGradient != null)
            {
                SetAlpha(BottomGradient, Scroll.verticalNormalizedPosition);
            }
        }
    }

    /// <summary>
    /// Clamped because an elastic scroll can push the normalized position outside 0 to 1.
    /// </summary>
    private void SetAlpha(Image image, float alpha = 1.0f)
    {
        alpha = Mathf.Clamp01(alpha);

        var startColor = image.color;
        startColor.a = alpha;
        image.color = startColor;
    }
}
