/*
 * Virtualized vertical list: DataItems holds every entry, while ViewItems is a parallel list
 * holding a view only for indices inside the created window and null elsewhere. UpdateViewItems
 * centres that window on the line at the viewport's middle, creating views for new indices and
 * returning leaving ones to a bounded pool; a narrower window decides which created views stay
 * active. Views sit one fixed height apart below FirstViewItemPosition, so inserting or removing
 * an entry shifts the window bounds and repositions the views after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DynamicScrollBehaviour<TView, TData> : BasicScrollBehaviour where TView : MonoBehaviour
{
    [Serializable] public class BindingEvent : UnityEvent<TView, TData, int> { }

    [HideInInspector] public List<TView> ViewItems = new List<TView>();
    public List<TData> DataItems = new List<TData>();
    /// <summary>
    /// Bounds of the created window as data indices; -1 in both means no views exist.
    /// </summary>
    private int minIndexShown = -1, maxIndexShown = -1;

    [Header("Scroll UI")]
    private int numberOfViewItemsToShow;
    private int numberOfVisibleViewItems;

    [Header("View Item")]
    public TView ViewItemPrefab;
    public bool IsManualViewItemHeight;
    [ShowIf(ActionOnConditionFail.JustDisable, "IsManualViewItemHeight")]
    public float ViewItemHeight;
    public Vector2 FirstViewItemPosition;

    [Header("Recycling Pool")]
    public int ViewItemsPoolSizeBasic;
    public int ViewItemsPoolSizeAdvanced;
    /// <summary>
    /// Released views beyond this count are destroyed instead of pooled.
    /// </summary>
    private int viewItemsPoolMaxSize;
    private Stack<TView> viewItemsPool = new Stack<TView>();

    [Header("Events")]
    public BindingEvent OnCreated;
    public BindingEvent OnRemoved;

    protected override void Awake()
    {
        OnValidate();
    }

    protected override void OnValidate()
    {
        base.OnValidate();
        viewItemsPoolMaxSize = SETTINGS.IOS_DEVICE_NEW ? ViewItemsPoolSizeAdvanced : ViewItemsPoolSizeBasic;

        // Without a manual height, or with it left at 0, the height is read from the prefab's
        // rect.
        if (!IsManualViewItemHeight || ViewItemHeight == 0)
        {
            ViewItemHeight = ViewItemPrefab.GetComponent<RectTransform>().rect.height;
        }

        if (ViewItemHeight == 0 && ViewItemPrefab != null)
        {
            Debug.LogError("View item can't have zero height");
        }
    }

    public override void UpdateScrollSize()
    {
        base.UpdateScrollSize();

        // Active window: viewport lines rounded up plus 2, so a 600 viewport over 100-high items
        // gives 8; HeightToCreate 1200 makes a created window of 12.
        numberOfVisibleViewItems = Mathf.CeilToInt(ViewportHeight / ViewItemHeight) + 2;
        numberOfViewItemsToShow = Mathf.CeilToInt(HeightToCreate / ViewItemHeight);
    }

    public override void ClearViewItems()
    {
        for (int dataIndex = ViewItems.Count - 1; dataIndex >= 0; dataIndex--)
        {
            RemoveViewItem(dataIndex);
        }

        minIndexShown = -1;
        maxIndexShown = -1;
    }

    public void UpdateDataItems()
    {
        // Views go back to the pool before the list is emptied and refilled with nulls matching
        // DataItems.
        ClearViewItems();
        ViewItems.Clear();
        SetViewListSize(DataItems.Count);
        UpdateContentSize();
        UpdateViewItems(true);
    }

    public override void ResetState()
    {
        ClearViewItems();
        ViewItems.Clear();
        DataItems.Clear();
        UpdateContentSize();
    }

    public override void UpdateViewItems(bool doModify = true)
    {
        if (DataItems.Count > 0)
        {
            int beginIndex = 0;
            int endIndex = DataItems.Count - 1;

            int activeBeginIndex = beginIndex;
            int activeEndIndex = endIndex;
            int centralLineIndex = GetCentralLineIndex();

            // A window only narrows when the list is longer than it; otherwise every index is
            // created or active.
            if (DataItems.Count > numberOfViewItemsToShow)
            {
                beginIndex = Mathf.Max(centralLineIndex - numberOfViewItemsToShow / 2, 0);
                endIndex = Mathf.Min(centralLineIndex + numberOfViewItemsToShow / 2, DataItems.Count - 1);
            }

            if (DataItems.Count > numberOfVisibleViewItems)
            {
                activeBeginIndex = Mathf.Max(centralLineIndex - numberOfVisibleViewItems / 2, 0);
                activeEndIndex = Mathf.Min(centralLineIndex + numberOfVisibleViewItems / 2, DataItems.Count - 1);
            }

            // A window not overlapping the old one releases every view first, which also resets
            // the bounds to -1.
            if (beginIndex > maxIndexShown || endIndex < minIndexShown)
            {
                ClearViewItems();
            }

            int showBeginIndex;
            int showEndIndex;

            if (minIndexShown == -1 && maxIndexShown == -1)
            {
                showBeginIndex = beginIndex;
                showEndIndex = endIndex;
            }
            else
            {
                // Walking the union of old and new windows reaches both the indices to release and
                // those to create.
                showBeginIndex = Mathf.Min(minIndexShown, beginIndex);
                showEndIndex = Mathf.Max(maxIndexShown, endIndex);
            }

            for (int dataIndex = showBeginIndex; dataIndex <= showEndIndex; dataIndex++)
            {
                TView viewItem = ViewItems[dataIndex];
                if (doModify)
                {
                    // Views are created or released only when the window moved; otherwise the loop
                    // only updates activity.
                    if (beginIndex != minIndexShown || endIndex != maxIndexShown)
                    {
                        if (dataIndex < beginIndex)
                        {
                            RemoveViewItem(dataIndex);
                        }
                        else if (dataIndex <= endIndex)
                        {
                            if (viewItem == null)
                            {
                                CreateViewItem(dataIndex);
                            }
                        }
                        else if (dataIndex > endIndex)
                        {
                            RemoveViewItem(dataIndex);
                        }
                    }
                }

                viewItem = ViewItems[dataIndex];
                if (IsDisableInvisible && viewItem != null)
                {
                    viewItem.gameObject.SetActive(dataIndex >= activeBeginIndex && dataIndex <= activeEndIndex);
                }
            }

            // Without doModify the window bounds stay as they were.
            if (doModify)
            {
                minIndexShown = beginIndex;
                maxIndexShown = endIndex;
            }
        }
        else
        {
            ClearViewItems();
        }

        if (doModify)
        {
            isDirty = false;
        }
    }

    /// <summary>
    /// Moving all view items after edit of one of them (add/remove)
    /// </summary>
    /// <param name="startIndex"></param>
    private void UpdateViewItemsPos(int startIndex = 0)
    {
        // Positions depend only on the index, so only views from startIndex onward need moving.
        for (int i = startIndex; i < ViewItems.Count; i++)
        {
            TView viewItem = ViewItems[i];
            if (viewItem != null)
            {
                viewItem.transform.localPosition = GetViewItemPositionByIndex(i);
            }
        }

        UpdateContentSize();
    }

    private TView GetViewItemInstance()
    {
        if (viewItemsPool.Count > 0)
        {
            // Pooled views were deactivated on release and are reactivated here; with an empty
            // pool a new one is made under the scroll content.
            TView viewItem = viewItemsPool.Pop();
            viewItem.gameObject.SetActive(true);

            return viewItem;
        }

        return Instantiate<TView>(ViewItemPrefab, Scroll.content);
    }

    private Vector2 GetViewItemPositionByIndex(int index)
    {
        // With FirstViewItemPosition (0, -50) and height 100, index 3 sits at (0, -350).
        return FirstViewItemPosition + new Vector2(0, -ViewItemHeight * index);
    }

    /// <summary>
    /// Recreate view item
    /// </summary>
    private TView CreateViewItem(int index)
    {
        TData dataItem = DataItems[index];
        TView viewItem = GetViewItemInstance();

        if (ViewItemHeight != 0)
        {
            viewItem.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ViewItemHeight);
        }

        viewItem.transform.localPosition = GetViewItemPositionByIndex(index);
        // The slot is filled before Set and OnCreated run, so handlers can find the view in
        // ViewItems.
        ViewItems[index] = viewItem;
        if (viewItem is IDynamicScrollViewItem<TData>)
        {
            (viewItem as IDynamicScrollViewItem<TData>).Set(dataItem);
        }

        OnCreated?.Invoke(viewItem, dataItem, index);
        return viewItem;
    }

    public void InsertDataItem(TData dataItem, int index = -1)
    {
        if (index < 0)
        {
            // Negative indices count from the end: with 5 items, -1 becomes 5 (append) and -2
            // becomes 4.
            index = DataItems.Count + index + 1;
        }

        DataItems.Insert(index, dataItem);
        // The null slot keeps ViewItems index-aligned with DataItems.
        ViewItems.Insert(index, null);

        // Если новый элемент по сдвигу попадает в сектор видимых объектов
        if (index <= minIndexShown)
        {
            minIndexShown++;
        }

        if (index < maxIndexShown)
        {
            maxIndexShown++;
        }

        // A view is made only if the index falls inside the shifted window; while nothing is shown
        // both bounds are -1 and none is made.
        if (index >= minIndexShown && index <= maxIndexShown)
        {
            CreateViewItem(index);
        }

        UpdateContentSize();
        UpdateViewItemsPos(index + 1);
    }

    public void RemoveDataItem(TData itemData)
    {
        int dataIndex = DataItems.IndexOf(itemData);
        if (dataIndex >= 0)
        {
            RemoveDataItem(dataIndex);
        }
        else
        {
            throw new ArgumentException("Argument data not found", nameof(itemData));
        }
    }

    public void RemoveDataItem(int index)
    {
        // The view is released while both lists still hold the entry, because DestroyViewItem
        // finds its index and data by searching ViewItems.
        RemoveViewItem(index);
        ViewItems.RemoveAt(index);
        DataItems.RemoveAt(index);

        if (index < minIndexShown)
        {
            minIndexShown--;
        }

        if (index <= maxIndexShown)
        {
            maxIndexShown--;
        }

        UpdateContentSize();
        // Views from index onward move up one line to close the gap.
        UpdateViewItemsPos(index);
    }

    private void RemoveViewItem(int index)
    {
        TView viewItem = ViewItems[index];
        if (viewItem != null)
        {
            DestroyViewItem(viewItem);
            ViewItems[index] = null;
        }
    }

    private void DestroyViewItem(TView viewItem)
    {
        int viewIndex = ViewItems.IndexOf(viewItem);
        // A view not found reports index -1 and a default data item to OnRemoved.
        TData dataItem = viewIndex < 0 ? default : DataItems[viewIndex];

        OnRemoved?.Invoke(viewItem, dataItem, viewIndex);
        if (viewItemsPool.Count < viewItemsPoolMaxSize)
        {
            viewItemsPool.Push(viewItem);
            viewItem.gameObject.SetActive(false);
        }
        else
        {
            Destroy(viewItem.gameObject);
        }
    }

    public override void UpdateContentSize()
    {
        // One line per data item: 100 items of height 100 make content 10000 high.
        Scroll.content.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ViewItemHeight * DataItems.Count);
    }

    private int GetCentralLineIndex()
    {
        if (DataItems.Count > 0)
        {
            // verticalNormalizedPosition is 1 at the top, so this is the scrolled fraction from
            // the top.
            float normalizedScrollValue = 1 - Scroll.verticalNormalizedPosition;
            float scrollRange = Scroll.content.rect.height - (ViewportHeight);

            return Mathf.Clamp(Mathf.RoundToInt((normalizedScrollValue * scrollRange + ViewportHeight / 2) / ViewItemHeight), 0, DataItems.Count - 1);
        }

        return 0;
    }

    private void SetViewListSize(int value)
    {
        if (ViewItems.Count > value)
        {
            // Shrinking drops trailing slots; growing appends null slots.
            ViewItems.RemoveRange(value, ViewItems.Count - value);
        }
        else if (ViewItems.Count < value)
        {
            ViewItems.AddRange(new TView[value - ViewItems.Count]);
        }
    }
}
