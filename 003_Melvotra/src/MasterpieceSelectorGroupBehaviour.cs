/*
 * Builds a single-choice list of selectors, keyed by label text, and tracks which one is selected.
 * Entries come from AddSong, which merges songs with equal text into one selector and needs a
 * later LayoutSelectors call to place them. SetSelectors instead rebuilds the list and lays it out
 * in one call. Each selector's onSelected feeds OnSelectionChanged, which re-raises
 * onSelectionChanged only on a real change. Silent paths set the toggle and selectedSelector
 * directly and raise nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Melvotra;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MasterpieceSelectorGroupBehaviour : MonoBehaviour
{
    public Text Title;
    public MasterSelectorBehaviour SelectorPrefab;
    public LayoutBuilderBehaviour Layout;
    public ToggleGroup SelectorToggleGroup;

    /// <summary>
    /// Keyed by label text, so two songs with the same text share one selector.
    /// </summary>
    private readonly Dictionary<string, MasterSelectorBehaviour> selectors = new Dictionary<string, MasterSelectorBehaviour>();
    private MasterSelectorBehaviour selectedSelector = null;
    public MasterSelectorBehaviour.UnitySelectorEvent onSelectionChanged;

    public bool IsEmpty => selectors.Count == 0;

    /// <summary>
    /// Detaches OnSelectionChanged from each selector before dropping them, so no selector keeps a
    /// link back to this group.
    /// </summary>
    public void Clear()
    {
        Layout.Clear();
        TransformUtils.DestroyChildren(Layout.transform);

        foreach (var item in selectors.Values)
        {
            item.onSelected.RemoveListener(OnSelectionChanged);
        }

        selectors.Clear();
        selectedSelector = null;
    }

    public void AddSong(string text, int songId, int index = -1, bool isSelected = false)
    {
        AddSong(text, null, songId, index, isSelected);
    }

    /// <summary>
    /// Creates a selector only for new text. For text already present, this call's index and
    /// texture are ignored and only the song id is added. New selectors are parented under the
    /// layout but not placed until LayoutSelectors runs.
    /// </summary>
    public void AddSong(string text, Texture2D texture, int songId, int index = -1,
        bool isSelected = false)
    {
        MasterSelectorBehaviour selector;

        if (selectors.ContainsKey(text))
        {
            selector = selectors[text];
        }
        else
        {
            selector = CreateSelector();
            selector.Index = index;

            selector.SetData(text, Layout.GetRectTransform().rect.width, texture);
            selectors[text] = selector;
        }

        selector.SongIds.Add(songId);

        // Only the first song marked as selected wins. It is set without notifying, so
        // onSelectionChanged does not fire while the list is built.
        if (isSelected && selectedSelector == null)
        {
            selector.AdvancedToggle.SetIsOnWithoutNotify(true);
            selectedSelector = selector;
        }
    }

    public void LayoutSelectors()
    {
        // Places selectors by ascending Index, so those left at the default of -1 come before ones
        // given positive indexes. Ties keep dictionary order.
        foreach (var selector in selectors.Values.OrderBy(s => s.Index))
        {
            selector.SetMaxWidth(Layout.GetRectTransform().rect.width);
            Layout.Add(selector.GetRectTransform());
        }

        Layout.UpdateContainerSize();

        UpdateOwnSize();
    }

    /// <summary>
    /// Selectors are added with Dictionary.Add, keyed by the text each selector reports after
    /// SetData, so two equal entries in the array throw an ArgumentException.
    /// </summary>
    public void SetSelectors(string[] selectors, string selected = "")
    {
        Clear();

        float maxWidth = Layout.GetRectTransform().rect.width;

        foreach (var item in selectors)
        {
            var selector = Instantiate(SelectorPrefab, Layout.transform);
            selector.SetData(item, maxWidth);
            selector.SetToggleGroup(SelectorToggleGroup);
            selector.onSelected.AddListener(OnSelectionChanged);

            Layout.Add(selector.transform as RectTransform);
            this.selectors.Add(selector.Text, selector);

            if (!string.IsNullOrWhiteSpace(selected) && item == selected)
            {
                selector.AdvancedToggle.SetIsOnWithoutNotify(true);
                selectedSelector = selector;
            }
        }

        Layout.UpdateContainerSize();

        UpdateOwnSize();
    }

    /// <summary>
    /// Sets this group's height to reach the bottom of the layout: the layout's offset below the
    /// group's top plus its own height. Example: a layout anchored at y = -40 with height 300 gives
    /// a group height of 340.
    /// </summary>
    private void UpdateOwnSize()
    {
        RectTransform lrt = Layout.GetRectTransform();

        this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            -lrt.anchoredPosition.y + lrt.rect.height);
    }

    private MasterSelectorBehaviour CreateSelector()
    {
        var selector = Instantiate(SelectorPrefab, Layout.transform);
        selector.AdvancedToggle.NativeToggle.group = SelectorToggleGroup;
        selector.TextWrapper.MaxWidth = Layout.GetRectTransform().rect.width;
        selector.onSelected.AddListener(OnSelectionChanged);
        return selector;
    }

    /// <summary>
    /// Setting isOn fires the toggle event, then onSelected, then OnSelectionChanged, which updates
    /// selectedSelector and raises onSelectionChanged. The silent path updates selectedSelector
    /// itself and raises nothing.
    /// </summary>
    public void SelectByText(string text, bool isSilent = false)
    {
        foreach (var sr in selectors.Values)
        {
            if (sr.Text == text)
            {
                if (isSilent)
                {
                    sr.AdvancedToggle.SetIsOnWithoutNotify(true);
                    selectedSelector = sr;
                }
                else
                {
                    sr.AdvancedToggle.NativeToggle.isOn = true;

                }

                return;
            }
        }
        Debug.LogError("Can't find masterpiece selector: \"" + text + "\"");
    }

    /// <summary>
    /// Works like SelectByText but matches Index. Several selectors can share an index, and the
    /// first in dictionary order is taken.
    /// </summary>
    public void SelectByIndex(int index, bool isSilent = false)
    {
        foreach (var sr in selectors.Values)
        {
            if (sr.Index == index)
            {
                if (isSilent)
                {
                    sr.AdvancedToggle.SetIsOnWithoutNotify(true);
                    selectedSelector = sr;
                }
                else
                {
                    sr.AdvancedToggle.NativeToggle.isOn = true;
                }

                return;
            }
        }
        Debug.LogError($"Can't find masterpiece selector index: \"{index}\"");
    }

    public MasterSelectorBehaviour GetSelected() => selectedSelector;

    public void ResetFilter()
    {
        foreach (var item in selectors.Values)
        {
            item.gameObject.SetActive(true);
        }

        Layout.UpdateAddedItems();
        UpdateOwnSize();
    }

    /// <summary>
    /// A selector stays visible when at least one of its song ids is in songIds. An empty set hides
    /// every selector and, if one was selected, logs an error.
    /// </summary>
    public void FilterSelectorsBySongIds(HashSet<int> songIds)
    {
        bool newSelectionNeeded = false;

        foreach (var selector in selectors.Values)
        {
            bool hasAtLeastOneSong = false;
            foreach (var id in selector.SongIds)
            {
                if (songIds.Contains(id))
                {
                    hasAtLeastOneSong = true;
                    break;
                }
            }

            if (!hasAtLeastOneSong && selectedSelector == selector)
            {
                newSelectionNeeded = true;
            }

            selector.gameObject.SetActive(hasAtLeastOneSong);
        }

        if (newSelectionNeeded)
        {
            // Falls back to the first visible selector in dictionary order, not Index order. It is
            // set silently, so listeners are not told about this change.
            var firstSeletor = selectors.Values.Where(s => s.gameObject.activeSelf).FirstOrDefault();

            if (firstSeletor != null)
            {
                firstSeletor.AdvancedToggle.SetIsOnWithoutNotify(true);
                selectedSelector = firstSeletor;
            }
            else
            {
                Debug.LogError("Selector switch failed at " + gameObject.name);
            }
        }

        // A hidden selector, such as the old selection, may still have its toggle on. Such toggles
        // are switched off silently so no hidden toggle is left on after filtering.
        foreach (var selector in selectors.Values)
        {
            if (!selector.gameObject.activeSelf && selector.AdvancedToggle.NativeToggle.isOn)
            {
                selector.AdvancedToggle.SetIsOnWithoutNotify(false);

            }
        }

        Layout.UpdateAddedItems();
        UpdateOwnSize();
    }

    public void OnSelectionChanged(MasterSelectorBehaviour selector)
    {
        // Ignores repeated notifications for the current selection, so listeners see each change
        // once.
        if (selector != selectedSelector)
        {
            selectedSelector = selector;
            onSelectionChanged?.Invoke(selector);
        }
    }

    public void OnDestroy()
    {
        Clear();
    }
}
