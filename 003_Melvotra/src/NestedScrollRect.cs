using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scroll view inside another scroll view: a drag along an axis this view does not scroll is
/// handed to the enclosing scroll view, so the outer list still scrolls when the drag starts on
/// this one.
/// </summary>
public class NestedScrollRect : ScrollRect
{
    private ScrollRect parentScroll;
    private bool isRoutingToParent;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (parentScroll == null && transform.parent != null)
            parentScroll = transform.parent.GetComponentInParent<ScrollRect>();

        bool isHorizontalDrag = Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y);
        isRoutingToParent = parentScroll != null && (isHorizontalDrag ? !horizontal : !vertical);

        if (isRoutingToParent)
            parentScroll.OnBeginDrag(eventData);
        else
            base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (isRoutingToParent)
            parentScroll.OnDrag(eventData);
        else
            base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (isRoutingToParent)
            parentScroll.OnEndDrag(eventData);
        else
            base.OnEndDrag(eventData);

        isRoutingToParent = false;
    }
}
