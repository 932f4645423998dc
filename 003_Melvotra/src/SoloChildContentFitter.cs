/*
 * Sizes this object around one child plus paddings on each enabled axis, clamped by optional
 * minimum and maximum sizes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoloChildContentFitter : MonoBehaviour, ICustomLayout
{
    public RectTransform Child;
    public RectOffset Paddings;
    public bool canFitVertically;
    public bool canFitHorizontally;
    public bool useMinHeight;
    public bool useMinWidth;
    public Vector2 MinDimensions;
    public Vector2 MaxDimmensions;

    public void UpdateLayout()
    {
        UpdateSize();
    }

    [ContextMenu("UpdateSize")]
    public void UpdateSize()
    {
        if (canFitVertically)
        {
            // For a scrollable child, its preferred height (the full content height) is used
            // rather than its current rect height, so the fitter grows until the maximum caps it.
            ScrollableContentBehaviour scrollable = null;
            Child.TryGetComponent(out scrollable);

            float height = Paddings.vertical;
            if (scrollable != null)
            {
                height += scrollable.PreferredHeight;
            }
            else
            {
                height += Child.rect.height;
            }

            if (useMinHeight)
            {
                height = Mathf.Max(height, MinDimensions.y);
            }
            
            // A maximum of zero or less means no cap. The maximum is applied after the minimum, so
            // it wins when they conflict.
            if (MaxDimmensions.y > 0)
            {
                height = Mathf.Min(height, MaxDimmensions.y);
            }

            this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            // Scrolling is rechecked after the resize, because the content may now fit or
            // overflow.
            if (scrollable != null)
            {
                scrollable.UpdateScrolling();
            }
        }

        if (canFitHorizontally)
        {
            // Width uses the child's current width, with the same min-then-max clamping.
            float width = Child.rect.width + Paddings.horizontal;
            if (useMinWidth)
            {
                width = Mathf.Max(width, MinDimensions.x);
            }

            if (MaxDimmensions.x > 0)
            {
                width = Mathf.Min(width, MaxDimmensions.x);
            }

            this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
    }
}
