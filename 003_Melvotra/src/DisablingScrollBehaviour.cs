/*
 * Keeps every content child but deactivates those outside an activation area around the scroll
 * view's center, leaving listed items untouched. UpdateScrollSize sizes that area from the mask
 * size and a page multiplier chosen by SETTINGS.IOS_DEVICE_NEW; UpdateViewItems then toggles
 * children against it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DisablingScrollBehaviour : BasicScrollBehaviour
{
    private Vector2 sizeToActivate;
    public float PagesToActivateBasic = 1;
    public float PagesToActivateAdvanced = 1;

    public RectTransform[] _IgnoringItems;
    protected HashSet<RectTransform> ignoringItemsSet;

    protected override void Awake()
    {
        base.Awake();
        // UpdateViewItems looks each child up in this set, so Awake must have run first.
        ignoringItemsSet = new HashSet<RectTransform>(_IgnoringItems);
    }

    public override void ClearViewItems()
    {
        TransformUtils.DestroyChildren(Scroll.content, false);
    }

    public override void ResetState()
    {
        ClearViewItems();
    }

    public override void UpdateContentSize()
    {
    }

    [ContextMenu("UpdateScrollSize")]
    public override void UpdateScrollSize()
    {
        base.UpdateScrollSize();
        // A 400 by 800 mask with 1.5 pages gives an activation area of 600 by 1200.
        sizeToActivate = maskSize * (SETTINGS.IOS_DEVICE_NEW ? PagesToActivateAdvanced : PagesToActivateBasic);
    }

    public override void UpdateViewItems(bool doModify = true)
    {
        if (IsDisableInvisible)
        {
            Vector2 centerPos = GetScrollViewCenter();
            Rect rangeRect = new Rect(Vector2.zero, sizeToActivate);
            rangeRect.center = centerPos + maskCenterOffset;

            foreach (Transform child in Scroll.content.transform)
            {
                if (ignoringItemsSet.Contains(child as RectTransform))
                {
                    continue;
                }

                // A child outside the area is deactivated, and reactivated once it comes back in
                // range.
                bool doBeActive = this.CheckIfInRange(child as RectTransform, rangeRect.min, rangeRect.max);
                if (child.gameObject.activeSelf != doBeActive)
                {
                    child.gameObject.SetActive(doBeActive);
                }
            }
        }

        // Only modifying passes clear isDirty.
        if (doModify)
        {
            isDirty = false;
        }
    }
}
