/*
 * Holds the lines of one filter with its type, visibility and multi-select flag. It turns the
 * selected lines into comma-joined strings or a JSON object for requests. AddLines swaps the whole
 * list and hides the filter when that list is empty, but never sets IsVisible back to true.
 * ClearLines empties the list without touching visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FilterData
{
    public FilterType MyType;
    public List<FilterLineData> MyLines;
    public bool IsVisible;
    public bool IsMultiSelect;

    /// <summary>
    /// This is a linear scan, so with duplicate keys the first match wins, and it returns null when
    /// nothing matches.
    /// </summary>
    public FilterLineData GetFilterLineByKey(string key)
    {
        for (int i = 0; i < MyLines.Count; i++)
        {
            if (MyLines[i].Key == key)
            {
                return MyLines[i];
            }
        }

        return null;
    }

    public FilterData(FilterType myType, bool isVisible, bool isMultiSelect)
    {
        MyType = myType;
        IsVisible = isVisible;
        IsMultiSelect = isMultiSelect;
        MyLines = new List<FilterLineData>();
    }

    public void AddLines(List<FilterLineData> myLines)
    {
        MyLines = myLines;
        if (MyLines.Count == 0)
        {
            IsVisible = false;
        }
    }

    public void ClearLines()
    {
        MyLines = new List<FilterLineData>();
    }

    public string GetSelectedKeysString()
    {
        return String.Join(",", MyLines.Where(l => l.IsSelected).Select(l => l.Key));
    }
    
    /// <summary>
    /// With skipEmpty true, selected lines whose SubKey is blank are dropped. With false they stay
    /// as empty entries, so selected subkeys "a", "", "b" give "a,,b" instead of "a,b".
    /// </summary>
    public string GetSelectedSubKeysString(bool skipEmpty = true)
    {
        return String.Join(",", MyLines.Where(l => l.IsSelected).Where(l => !skipEmpty || !string.IsNullOrWhiteSpace(l.SubKey)).Select(l => l.SubKey));
    }

    public string GetSelectedNamesString()
    {
        return String.Join(",", MyLines.Where(l => l.IsSelected).Select(l => l.Value));
    }
    
    /// <summary>
    /// Groups the selected lines by Key into arrays of their SubKeys. A selected line with a blank
    /// SubKey still creates its key with an empty array. For example, (k1,s1), (k1,s2), (k2,"")
    /// give {"k1":["s1","s2"],"k2":[]}.
    /// </summary>
    public JSONObject GetSelectedInstrumentsJson()
    {
        var forRequestJSON = JSONObject.Create(JSONObject.Type.OBJECT);
        foreach (FilterLineData filterLine in MyLines)
        {
            if (filterLine.IsSelected)
            {
                if (!forRequestJSON.HasField(filterLine.Key))
                {
                    forRequestJSON.AddField(filterLine.Key, JSONObject.Create(JSONObject.Type.ARRAY));
                }

                if (!string.IsNullOrWhiteSpace(filterLine.SubKey))
                {
                    forRequestJSON[filterLine.Key].Add(filterLine.SubKey);
                }
            }
        }

        return forRequestJSON;
    }

    /// <summary>
    /// Returns true at the first selected line, and false for an empty list.
    /// </summary>
    public bool HasSelectedItems()
    {
        foreach (FilterLineData i in MyLines)
        {
            if (i.IsSelected)
            {
                return true;
            }
        }

        return false;
    }
}
