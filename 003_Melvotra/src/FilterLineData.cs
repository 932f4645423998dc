/*
 * Holds one selectable filter entry: Key identifies it, Value is the shown text and IsSelected
 * tracks the choice. SubKey and Icon are set only by the second constructor, which defaults the
 * type to Instrument.
 */
using UnityEngine;

public class FilterLineData
{
    public string Key;
    public string SubKey;
    public string Value;
    public bool IsSelected;
    public FilterType MyType;
    public bool IsAllButton;
    public Texture2D Icon;

    /// <summary>
    /// SubKey stays null with this constructor, so FilterData's SubKey outputs skip these lines
    /// when blanks are skipped.
    /// </summary>
    public FilterLineData(string key, string value, FilterType myType, bool isSelected = false, bool isAllButton = false)
    {
        Key = key;
        Value = value;
        IsSelected = isSelected;
        MyType = myType;
        IsAllButton = isAllButton;
    }
    
    public FilterLineData(string key, string subKey, string value, Texture2D icon = null, FilterType myType = FilterType.Instrument, bool isSelected = false, bool isAllButton = false)
    {
        Key = key;
        Value = value;
        IsSelected = isSelected;
        MyType = myType;
        IsAllButton = isAllButton;
        SubKey = subKey;
        Icon = icon;
    }
}
