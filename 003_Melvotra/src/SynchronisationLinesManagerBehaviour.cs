/*
 * Virtualises the purchases scroll list. Only rows for a window of indices around the viewport
 * centre exist; the panel creates them with CreatePurchaseItemByIndex and destroys them with
 * RemoveLine. ItemList always holds the rows for indexMin through indexMax in order. Update marks
 * the window dirty on scrolling or a resolution change and, with smooth scrolling, waits until
 * motion has stopped plus one frame before rebuilding. LineHeight must be positive before
 * numberOfLinesToCreate means anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class SynchronisationLinesManagerBehaviour : MonoBehaviour
{
    public AllPurchasesPanelBehaviour AllPurchasesPanel;


    public readonly LinkedList<SynchronisationLineBehaviour> ItemList = new LinkedList<SynchronisationLineBehaviour>();
    bool isDirty = true;
    float extraPages;
    public float LineHeight {
        get { return _lineHeight; }
        set {
            if(_lineHeight != value)
            {
                _lineHeight = value;
                UpdateSizes();
            }
        }
    }

    private int indexMin, indexMax; // n; indexMin <= n <= indexMax
    float viewPortHeight;
    float _lineHeight;            // line height
    int numberOfLinesToCreate; // number of lines to fit viewport + extra pages
    bool isDelayFrame;

    public bool IsSmoothScrolling = true;

    private bool IsScrolling
    {
        get { return AllPurchasesPanel.Scroll.velocity.magnitude > float.Epsilon; }
    }

    float prevScrollNormalizedPosition = 0f; // used by HasScrolled
    /// <summary>
    /// Reading this property stores the new position, so a second read in the same frame returns
    /// false.
    /// </summary>
    private bool HasScrolled
    {
        get {
            var verticalNormalizedPosition = AllPurchasesPanel.Scroll.verticalNormalizedPosition;
            bool valueHasChanged = verticalNormalizedPosition != prevScrollNormalizedPosition;
            if(valueHasChanged)
                prevScrollNormalizedPosition = verticalNormalizedPosition;

            return valueHasChanged;
        }
    }

    private bool HasScreenResolutionChanged {
        get {
            bool changed = 
                    savedScreenResolution == Vector2.zero
                    || savedScreenResolution.y != Screen.height
                    || savedScreenResolution.x != Screen.width;
            
            if(changed)
                savedScreenResolution = new Vector2(Screen.width, Screen.height);

            return changed;
        }
    }

    Vector2 savedScreenResolution = Vector2.zero;

    void Awake()
    {
        // The fraction of a viewport height kept alive above and below the visible area.
        extraPages = SETTINGS.IOS_DEVICE_NEW ? 0.2f : 0.1f;
    }

    public void UpdateSizes()
    {
        if (LineHeight > 0)
        {
            // Example: extraPages 0.1 gives 1.2 viewport heights; with a 1000 viewport and a
            // LineHeight of 100 that rounds to 12 rows. A non-positive LineHeight leaves the
            // previous count untouched.
            float screenHeightPages = extraPages * 2 + 1;
            viewPortHeight = AllPurchasesPanel.Scroll.viewport.rect.height;
            numberOfLinesToCreate = Mathf.RoundToInt((viewPortHeight * screenHeightPages) / LineHeight);
        }

        isDirty = true;
    }


    public void Reset()
    {
        // Only forgets the tracked rows and indices; RemoveLine is not called for them here.
        indexMin = indexMax = 0; // n; indexMin <= n <= indexMax
        ItemList.Clear();
        isDirty = true;
    }

    void Update()
    {
        if (HasScreenResolutionChanged)
        {
            UpdateSizes();
        }

        // When motion is only a position change, HasScrolled is consumed here, so the check below
        // sees false and does not return early. The delay flag still postpones the rebuild by a
        // frame.
        if (IsScrolling || HasScrolled)
        {
            isDirty = true;
            isDelayFrame = true;
        }

        if ((IsScrolling || HasScrolled) && IsSmoothScrolling)
            return;

        // With smooth scrolling, the first still frame only clears isDelayFrame; the rebuild
        // happens on the frame after.
        if (isDirty && (!isDelayFrame || !IsSmoothScrolling)) {
            UpdatePurchaseItems();
        }

        if (isDelayFrame)
        {
            isDelayFrame = false;
        }
    }

    public void UpdatePurchaseItems()
    {
        if (AllPurchasesPanel.SynchronisationLinesCount == 0)
        {
            return;
        }


        int indexBegin, indexEnd;

        if (AllPurchasesPanel.SynchronisationLinesCount <= numberOfLinesToCreate)
        {
            indexBegin = 0;
            indexEnd = AllPurchasesPanel.SynchronisationLinesCount;
        }
        else
        {
            // calculate indices of needed items
            int dHalfCount = Mathf.FloorToInt(numberOfLinesToCreate / 2f);

            int centralItemIndex = GetCentralLineIndex();

            indexBegin = centralItemIndex - dHalfCount;
            indexEnd = indexBegin + numberOfLinesToCreate;

            indexBegin = Mathf.Max(indexBegin, 0);
            indexEnd = Mathf.Min(indexEnd, AllPurchasesPanel.SynchronisationLinesCount - 1);
        }


        // if indices changed - modify item list
        if (indexBegin != indexMin || indexEnd != indexMax)
        {
            // A window that does not overlap the old one gets no shared rows, so every existing
            // row is removed and the list is seeded again.
            if (indexBegin > indexMax || indexEnd < indexMin)
            {
                // delete all list items - completely out of new bounds
                foreach (var item in ItemList)
                    RemoveItem(item);
                ItemList.Clear();
            }

            if (ItemList.Count == 0)
            {
                // Seeding sets indexMin and indexMax to indexBegin, so below deltaMin is 0 and
                // deltaMax covers the whole window.
                AddFirstItem(indexBegin);
            }

            int deltaMin = indexMin - indexBegin;
            int deltaMax = indexEnd - indexMax;

            // The more negative delta runs first, so removals come before additions. Scrolling
            // down from 44 to 56 toward 46 to 58 gives deltaMin -2 and deltaMax 2: two rows are
            // removed at the top, then two are added at the bottom.
            if (deltaMin <= deltaMax)
            {
                ModifyItems(deltaMin, true);
                ModifyItems(deltaMax, false);
            }
            else
            {
                ModifyItems(deltaMax, false);
                ModifyItems(deltaMin, true);
            }
        }

        isDirty = false;
    }

    SynchronisationLineBehaviour AddFirstItem(int itemIndex = 0)
    {
        Reset();

        // An out-of-range index leaves the list empty and returns null.
        if (itemIndex >= 0 && itemIndex < AllPurchasesPanel.SynchronisationLinesCount)
        {
            var item = AllPurchasesPanel.CreatePurchaseItemByIndex(itemIndex);
            ItemList.AddLast(item);

            indexMin = indexMax = itemIndex;
            return item;
        }

        return null;
    }
    // methods add and remove return null (or false) if there picked index is out of allowable range
    SynchronisationLineBehaviour AddUpperItem()
    {
        if (ItemList.Count == 0)
        {
            // An empty list is seeded at the current edge index instead of growing from it.
            return AddFirstItem(indexMin);
        }
        else if (indexMin > 0)
        {
            indexMin--;
            var item = AllPurchasesPanel.CreatePurchaseItemByIndex(indexMin);
            ItemList.AddFirst(item);
            return item;
        }
        else
            return null;
    }


    SynchronisationLineBehaviour AddLowerItem()
    {
        if (ItemList.Count == 0)
        {
            return AddFirstItem(indexMax);
        }
        else if (indexMax < AllPurchasesPanel.SynchronisationLinesCount - 1)
        {
            indexMax++;
            var item = AllPurchasesPanel.CreatePurchaseItemByIndex(indexMax);
            ItemList.AddLast(item);
            return item;
        }
        else
            return null;
    }


    bool RemoveUpperItem()
    {
        // At least one row is always kept, so the removal loops stop at a single remaining row.
        if (ItemList.Count > 1)
        {
            RemoveItem(ItemList.First.Value);
            ItemList.RemoveFirst();
            indexMin++;
            return true;
        }
        else
            return false;
    }


    bool RemoveLowerItem()
    {
        if (ItemList.Count > 1)
        {
            RemoveItem(ItemList.Last.Value);
            ItemList.RemoveLast();
            indexMax--;
            return true;
        }
        else
            return false;
    }


    void ModifyItems(int deltaIndex, bool isUpper)
    {
        // delta > 0 - add items (items count increasing)
        // delta < 0 - remove items (items count decreasing)

        if (deltaIndex == 0)
            return; // nothing to change

        // The add loops stop early when the list edge is reached and Add returns null.
        if (deltaIndex > 0)
        {
            // add item loop
            if (isUpper)
                for (int i = 0; i < deltaIndex; i++)
                {
                    if (AddUpperItem() == null)
                        return;
                }
            else
                for (int i = 0; i < deltaIndex; i++)
                {
                    if (AddLowerItem() == null)
                        return;
                }
        }
        else
        {
            // remove item loop
            deltaIndex = -deltaIndex;
            if (isUpper)
                for (int i = 0; i < deltaIndex; i++)
                {
                    if (!RemoveUpperItem()) // item wasn't removed - cause removal invoked on edge of list
                        return;
                }
            else
                for (int i = 0; i < deltaIndex; i++)
                {
                    if (!RemoveLowerItem()) // item wasn't removed - cause removal invoked on edge of list
                        break;
                }
        }
    }


    int GetCentralLineIndex()
    {
        float viewpartHeight = AllPurchasesPanel.Scroll.GetRectTransform().rect.height;
        // ScrollRect reports 1 at the top, so this is the fraction scrolled downward.
        float normalizedScrollPosition = 1f - AllPurchasesPanel.Scroll.verticalNormalizedPosition;
        float contentHeight = AllPurchasesPanel.Scroll.content.rect.height - viewpartHeight;
        // Example: content 5000, rect 1000, normalized position 0.5 gives 0.5 * 4000 + 500 = 2500,
        // which with a LineHeight of 100 is index 25.
        float offset = normalizedScrollPosition * contentHeight + viewpartHeight / 2f;

        int index = Mathf.RoundToInt(offset / this.LineHeight);
        index = Mathf.Clamp(index, 0, AllPurchasesPanel.SynchronisationLinesCount - 1);
        return index;
    }

    void RemoveItem(SynchronisationLineBehaviour item)
    {
        AllPurchasesPanel.RemoveLine(item);
    }
}
