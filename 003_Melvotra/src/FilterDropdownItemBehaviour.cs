using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of a filter dropdown. Single-select entries select on click; multi-select entries
/// toggle. The dropdown is told about every click and keeps the other entries consistent.
/// </summary>
public class FilterDropdownItemBehaviour : MonoBehaviour
{
    public Text Label;
    public Image Background;
    public GameObject CheckMark;
    public Color SelectedTextColor = Color.white;
    public Color NormalTextColor = new Color(0.196f, 0.196f, 0.196f);
    public Color SelectedBackgroundColor = new Color(0.573f, 0.624f, 0.667f);
    public Color NormalBackgroundColor = Color.white;

    [HideInInspector] public FilterDropdownBehaviour Dropdown;
    [HideInInspector] public string Key;
    [HideInInspector] public string Value;
    [HideInInspector] public bool IsSelected;
    /// <summary>
    /// Set by the dropdown's text search; filtered-out entries are hidden.
    /// </summary>
    [HideInInspector] public bool isFilteredOut;

    public bool MultipleSelectionMode { get; private set; }

    public void SetText(string text)
    {
        Label.text = text;
    }

    public void SetMultipleSelectionMode()
    {
        MultipleSelectionMode = true;
        ChangeColor();
    }

    public void OnClick()
    {
        IsSelected = MultipleSelectionMode ? !IsSelected : true;
        ChangeColor();
        Dropdown.OnItemClick(this);
    }

    public void Unselect()
    {
        IsSelected = false;
        ChangeColor();
    }

    public void ChangeColor()
    {
        Label.color = IsSelected ? SelectedTextColor : NormalTextColor;
        if (Background != null)
            Background.color = IsSelected ? SelectedBackgroundColor : NormalBackgroundColor;
        // Only multi-select entries show a check mark.
        if (CheckMark != null)
            CheckMark.SetActive(MultipleSelectionMode && IsSelected);
    }
}
