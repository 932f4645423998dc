/*
 * Sizes its own RectTransform, on each enabled axis, to the largest preferred size among its
 * direct children. Unity's layout system calls SetLayoutHorizontal and SetLayoutVertical during
 * rebuilds; enabling or resizing marks the layout for a rebuild, and the tracker flags the driven
 * size so the inspector shows it as controlled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteAlways]
[RequireComponent(typeof(RectTransform))]
public class ChildrenSizeFitter : UIBehaviour, ILayoutSelfController
{
    public bool isHorizontalFit, isVerticalFit;
    public RectOffset Paddings;

    private DrivenRectTransformTracker m_Tracker;

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDirty();
    }

    protected override void OnDisable()
    {
        // Drops the driven-property flags and requests a rebuild so the layout is recomputed
        // without this fitter.
        m_Tracker.Clear();
        LayoutRebuilder.MarkLayoutForRebuild(this.transform as RectTransform);
        base.OnDisable();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        SetDirty();
    }

    public void SetLayoutHorizontal()
    {
        HandleSelfFittingAlongAxis(RectTransform.Axis.Horizontal);
    }

    public void SetLayoutVertical()
    {
        HandleSelfFittingAlongAxis(RectTransform.Axis.Vertical);
    }

    private void HandleSelfFittingAlongAxis(RectTransform.Axis axis)
    {
        bool isFitting = axis == RectTransform.Axis.Horizontal ? isHorizontalFit : isVerticalFit;
        if (!isFitting)
        {
            // An axis that isn't fitted is registered with no driven properties, so its size stays
            // editable.
            m_Tracker.Add(this, this.transform as RectTransform, DrivenTransformProperties.None);
            return;
        }

        m_Tracker.Add(this, this.transform as RectTransform,
            axis == RectTransform.Axis.Horizontal ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY
            );

        // Starting at zero sizes a childless object to 0; children preferring 80 and 120 give 120.
        float maxSize = 0;
        foreach (Transform rectChild in this.transform)
        {
            maxSize = Mathf.Max(maxSize, LayoutUtility.GetPreferredSize(rectChild as RectTransform, (int)axis));
        }

        (this.transform as RectTransform).SetSizeWithCurrentAnchors(axis, maxSize);
    }

    protected void SetDirty()
    {
        if (!IsActive())
            return;
        LayoutRebuilder.MarkLayoutForRebuild(this.transform as RectTransform);
    }
}
