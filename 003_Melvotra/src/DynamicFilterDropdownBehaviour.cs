/*
 * Keeps a long filter dropdown cheap by activating only the items whose y falls inside a window
 * around the scroll view's current centre. The window spans VisiblePageCountAdvanced or
 * VisiblePageCountBasic viewport heights, depending on SETTINGS.IOS_DEVICE_NEW. UpdateScrollSize
 * computes that window, and RedrawItems restacks the items that pass the filter and sizes the
 * content. LateUpdate refreshes visibility while the list moves. Items, Content and ElementHeight
 * come from the base class.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicFilterDropdownBehaviour : FilterDropdownBehaviour 
{
    public ScrollRect Scroll;
    public Vector2 FirstItemPosition = Vector2.zero;

    public float VisiblePageCountBasic = 1.1f;
    public float VisiblePageCountAdvanced = 2.0f;
    protected float viewportHeight;
    private float visiblePageCount;
    protected float savedScrollPos = -1;

    private float minYToShow;
    private float maxYToShow;

    protected bool isUpdatingSizes;

    private bool isSavedOrientationPortrait;
    protected bool HasOrientationChanged
    {
        get
        {
            var IsSameOrienration = this.isSavedOrientationPortrait == ScreenManager.DeviceIsPortrait();
            if (IsSameOrienration)
                this.isSavedOrientationPortrait = ScreenManager.DeviceIsPortrait();
            return IsSameOrienration;
        }
    }

    /// <summary>
    /// This property has a side effect. A changed normalized position is recorded and reported as
    /// not scrolling, so LateUpdate refreshes visibility only on a frame where the position matches
    /// the previous check and the velocity is still above float.Epsilon.
    /// </summary>
    protected bool IsScrolling {
        get 
        {
            if (this.savedScrollPos != Scroll.verticalNormalizedPosition) 
            {
                this.savedScrollPos = Scroll.verticalNormalizedPosition;
                return false;
            }
            else
            {
                return Scroll.velocity.magnitude > float.Epsilon;
            }
        }
    }

    protected void Start () 
    {
        UpdateScrollSize();
    }

    public void UpdateScrollSize() 
    {
        this.isSavedOrientationPortrait = ScreenManager.DeviceIsPortrait();
        this.viewportHeight = Scroll.viewport.rect.height;
        this.visiblePageCount = SETTINGS.IOS_DEVICE_NEW ? VisiblePageCountAdvanced : VisiblePageCountBasic;
        // Example: viewport 1000, page count 1.1, content 5000, scrolled to the top. The centre is
        // -500, so minYToShow is max(-5000, -1050) = -1050 and maxYToShow is min(0, 50) = 0.
        this.minYToShow = Mathf.Max(-Scroll.content.rect.height, GetScrollViewCenterY() - (viewportHeight * visiblePageCount / 2f));
        this.maxYToShow = Mathf.Min(0f, GetScrollViewCenterY() + (viewportHeight * visiblePageCount / 2f));
        this.UpdateItemsVisibility();
    }

    protected virtual void LateUpdate() 
    {
        // The flag is consumed only while the scroll view is active in the hierarchy, so a
        // remeasure requested while it is hidden waits until it is shown.
        if (isUpdatingSizes && Scroll.gameObject.activeInHierarchy) 
        {
            isUpdatingSizes = false;
            this.UpdateScrollSize();
        }
        if (this.HasOrientationChanged)
        {
            this.isUpdatingSizes = true;
        }
         
        // Content shorter than the viewport is not culled while scrolling.
        if (Scroll.content.rect.height < Scroll.viewport.rect.height) 
        {
            return;
        }
 
        if (this.IsScrolling) 
        {
            this.UpdateItemsVisibility();
        }
    }

    /// <summary>
    /// Here isFilteredOut holds the negation of item.isFilteredOut. Those items are stacked from y
    /// 0 downward, one ElementHeight apart in list order, and only they can be shown. Example with
    /// ElementHeight 100 and the middle of three items marked: the others land at 0 and -100, and
    /// the content becomes 200 tall. The window is the one from the last UpdateScrollSize.
    /// </summary>
    public override void RedrawItems() 
    {
        int filterOutCounter = 0;
        foreach (FilterDropdownItemBehaviour item in items) 
        {
            bool isFilteredOut = !item.isFilteredOut;
            if (isFilteredOut) 
            {
                item.GetRectTransform().anchoredPosition3D = new Vector3(0f, -(ElementHeight * filterOutCounter), 0f);
                filterOutCounter++;
            }
            bool visible = CheckIfItemIsVisible(item.GetRectTransform());
            bool showItem = isFilteredOut && visible;
            if (showItem != item.gameObject.activeSelf) 
            {
                item.gameObject.SetActive(showItem);
            }
        }
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, ElementHeight * filterOutCounter);
    }

    private void UpdateItemsVisibility() 
    {
        foreach (FilterDropdownItemBehaviour item in items) 
        {
            // Items with isFilteredOut set are skipped, so they keep the state RedrawItems gave
            // them.
            if (!item.isFilteredOut) 
            {
                bool visible = CheckIfItemIsVisible(item.GetRectTransform());
                if (visible != item.gameObject.activeSelf) 
                {
                    item.gameObject.SetActive(visible);
                }
            }
        }
    }

    protected bool CheckIfItemIsVisible(RectTransform item) 
    {
        return (item.anchoredPosition.y >= minYToShow) && (item.anchoredPosition.y <= maxYToShow);
    }

    protected float GetScrollViewCenterY() 
    {
        // verticalNormalizedPosition is 1 at the top, so posY is the fraction scrolled down. The
        // centre is that share of the overflow plus half a viewport, clamped to the content height
        // and negated because items sit at negative y.
        float posY = 1.0f - Scroll.verticalNormalizedPosition;
        float freeSpaceInScroll = Scroll.content.rect.height - viewportHeight;
        return -Mathf.Clamp(posY * freeSpaceInScroll + (viewportHeight / 2f), 0f, Scroll.content.rect.height);
    }
}
