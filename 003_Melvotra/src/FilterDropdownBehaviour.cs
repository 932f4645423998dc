/*
 * Builds a scrollable list of selectable filter entries under Content, always starting from an
 * "All" entry with an empty key that is selected by default. AddItem creates entries from the
 * prefab, and RedrawItems stacks the visible ones top-down at ElementHeight spacing while resizing
 * Content to fit. FilterItems hides entries whose Value has no word starting with the typed text.
 * OnItemClick applies single or multiple selection, then reruns the search and refreshes the
 * filters panel. Selections are read back as comma-joined keys or names and restored with
 * SelectByKey or MultiSelectByKeys.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class FilterDropdownBehaviour : MonoBehaviour
{
    /// <summary>
    /// Holds every created entry in display order; after Clear, index 0 is the All entry.
    /// </summary>
    protected List<FilterDropdownItemBehaviour> items = new List<FilterDropdownItemBehaviour>();
    public float ElementHeight = 50;
    public RectTransform Content;
    public FilterDropdownItemBehaviour DropdownItemPrefab;
    public FiltersPanelBehaviour FiltersPanel;
    /// <summary>
    /// The All entry made by Clear: FilterItems never hides it, and OnItemClick reselects it when
    /// no multi-mode entry is left selected.
    /// </summary>
    FilterDropdownItemBehaviour ItemAll;

    public const string KEYS_SEPARATOR = ",";

    // Use this for initialization
    private void Start()
    {
        Clear();
    }

    public void SelectByKey(string key)
    {
        // Scans from last to first, so every entry whose Key or Value equals key is clicked and
        // the view ends focused on the earliest match.
        for (int i = items.Count - 1; i >= 0; i--) {
            if (items[i].Key == key || items[i].Value == key) {
                items[i].OnClick();
                FocusViewOnItem(items[i]);
            }
        }
    }

    public void MultiSelectByKeys(string keys)
    {
        // Example: "a, b" gives {"a","b"}; a whitespace-only entry survives RemoveEmptyEntries and
        // trims to "", which equals the All entry's key.
        HashSet<string> inputValues = new HashSet<string>(keys.Split(new[] { KEYS_SEPARATOR }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()));
        for (int i = items.Count - 1; i >= 0; i--) {
            if (inputValues.Contains(items[i].Key)) {
                items[i].OnClick();
                FocusViewOnItem(items[i]);

                // Scanning from the end, this stops at the first single-selection entry matched.
                if (!items[i].MultipleSelectionMode) {
                    // exit loop as filter only supports single selection
                    return;
                }
            }
        }
    }

    public void FocusViewOnItem(FilterDropdownItemBehaviour item)
    {
        if (item != null) {
            // A normalized position of 1 is the top; entries sit at y = -ElementHeight*index, so
            // -y is the distance from the top, divided by the scrollable range. Example: 5 entries
            // of 50 give height 250; index 2 gives 1 - 100/200 = 0.5.
            Content.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1 - (-item.GetComponent<RectTransform>().localPosition.y) /
                (Content.rect.height - item.GetComponent<RectTransform>().rect.height);
        }
    }

    public void FocusViewOnSelectedItem()
    {
        FocusViewOnItem(GetSelectedItem());
    }

    /// <summary>
    /// Returns the first selected single-mode key at once; otherwise joins selected multi-mode keys
    /// in list order, e.g. "a,b", or "" when none is selected.
    /// </summary>
    public string GetSelectedItemKey()
    {
        string res = "";
        for (int i = 0; i < items.Count; i++) {
            if (items[i].IsSelected) {
                if (!items[i].MultipleSelectionMode) {
                    return items[i].Key;
                }

                res = (res == "") ? items[i].Key : (res + "," + items[i].Key);
            }
        }
        return res;
    }

    public string GetSelectedItemName()
    {
        string res = "";
        for (int i = 0; i < items.Count; i++) {
            if (items[i].IsSelected) {
                if (!items[i].MultipleSelectionMode) {
                    return items[i].Value;
                }

                res = (res == "") ? items[i].Value : (res + "," + items[i].Value);
            }
        }
        return res;
    }

    /// <summary>
    /// In multi mode only the first selected entry in list order is returned.
    /// </summary>
    public FilterDropdownItemBehaviour GetSelectedItem()
    {
        for (int i = 0; i < items.Count; i++) {
            if (items[i].IsSelected)
                return items[i];
        }
        return null;
    }

    public void OnItemClick(FilterDropdownItemBehaviour item)
    {
        // The clicked entry's own state is left to the entry; only the others are cleared.
        if (!item.MultipleSelectionMode) { // Select one from many 
            for (int i = 0; i < items.Count; i++) {
                if (items[i] != item) {
                    items[i].Unselect();
                }
            }
        } else { // Check if any selected
            // Single-mode entries, the All entry among them, are cleared, and isAnySelected
            // records whether any multi-mode entry stays selected.
            bool isAnySelected = false;
            for (int i = 0; i < items.Count; i++) {
                if (!items[i].MultipleSelectionMode) {
                    items[i].Unselect();
                } else {
                    isAnySelected |= items[i].IsSelected;
                }
            }

            if (ItemAll != null && !isAnySelected) {
                ItemAll.IsSelected = true;
                ItemAll.ChangeColor();
            }
        }

        BasicObjects.Instance.ScreenManager.Search.OnSearchClick();
        FiltersPanel.UpdatePhoneFilterButtons();

        // A multi-mode click keeps the filter open for further picks.
        if (!item.MultipleSelectionMode) { // Select one from many
            FiltersPanel.CloseCurrentFilter();
        }
    }

    /// <summary>
    /// Pass doRedraw false while adding many entries and call RedrawItems once afterwards.
    /// </summary>
    public FilterDropdownItemBehaviour AddItem(string key, string value, bool multipleSelection, bool doRedraw)
    {
        FilterDropdownItemBehaviour item = Instantiate(DropdownItemPrefab);
        item.GetComponent<RectTransform>().SetParent(Content);
        item.Dropdown = this;
        item.Key = key;
        item.Value = value;
        item.SetText(value);
        if (multipleSelection) {
            item.SetMultipleSelectionMode();
        }
        // SetParent keeps world transform by default, so scale is reset to 1 and size to the
        // content width by ElementHeight.
        item.GetRectTransform().localScale = new Vector3(1, 1, 1);
        item.GetRectTransform().sizeDelta = new Vector2(Content.sizeDelta.x, ElementHeight);
        items.Add(item);

        if (doRedraw) {
            RedrawItems();
        }

        return item;
    }

    /// <summary>
    /// Hidden entries take no slot. Example: four entries with the second filtered out and height
    /// 50 get y 0, -50, -100 and Content height 150.
    /// </summary>
    public virtual void RedrawItems() {
        int actualIndex = 0;

        // Update visible elements and reset positions
        foreach (FilterDropdownItemBehaviour item in items) {
            bool visible = !item.isFilteredOut;

            if (visible) {
                item.GetRectTransform().anchoredPosition3D = new Vector3(0, -ElementHeight * actualIndex++, 0);
            }

            if (visible != item.gameObject.activeSelf) {
                item.gameObject.SetActive(visible);
            }
        }

        Content.sizeDelta = new Vector2(Content.sizeDelta.x, ElementHeight * actualIndex);
    }

    public void FilterItems(string text)
    {
        foreach (FilterDropdownItemBehaviour item in items) {
            // Skipping the All entry keeps it visible for any text.
            if (item == ItemAll) {
                continue;
            }

            item.isFilteredOut = !CheckIfFilterMatch(item.Value, text);
        }

        RedrawItems();
    }
    
    public bool CheckIfFilterMatch(string text, string filter) {
        if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(filter)) {
            // empty text or filter -> no need for pattern matching
            return true;
        }

        // The word boundary makes "cel" match "Cello" and "Solo Cello" but not "Excellent"; Escape
        // makes characters such as "+" literal.
        string filterPattern = @"\b" + System.Text.RegularExpressions.Regex.Escape(filter);
        return System.Text.RegularExpressions.Regex.IsMatch(text, filterPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    public void Clear()
    {
        if (items == null) {
            return;
        }

        for (int i = 0; i < items.Count; i++)
            Destroy(items[i].gameObject);
        // Destroy takes effect later in the frame, but the list is emptied now so later calls see
        // only the new All entry.
        items.Clear();

        ItemAll = AddItem("", VOCABULARY.All.Get(), false, true);
        items[0].IsSelected = true;
        items[0].ChangeColor();
    }

    public void ClearSelection()
    {
        // The empty key matches the All entry, whose click resets the selection.
        SelectByKey("");
    }
}
