/*
 * Builds one FilterData for every FilterType value and keeps them keyed by type, along with a
 * free-text keyword. Visibility and multi-select for each filter are decided up front from the
 * type and an instrument id string. Callers then fill a filter's lines by type, or set and clear
 * the Tag lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class AllFiltersData
{
    public Dictionary<FilterType, FilterData> AllSelectableFilters;
    public string KeywordFilter = "";

    public AllFiltersData(string instrumentId)
    {
        AllSelectableFilters = new Dictionary<FilterType, FilterData>();
        // Every enum value gets an entry here, so the later indexer lookups by type never miss for
        // a defined FilterType.
        foreach (FilterType filterType in Enum.GetValues(typeof(FilterType)))
        {
            AllSelectableFilters.Add(filterType, new FilterData(filterType, FilterVisibleByDefault(filterType, instrumentId), FilterIsMultiSelect(filterType)));
        }
    }

    public bool FilterIsMultiSelect(FilterType type)
    {
        switch (type)
        {
            case FilterType.Difficulty:
            case FilterType.TomFilters:
            case FilterType.Duration:
            case FilterType.Tempo:
            case FilterType.Key:
            case FilterType.Instrument:
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Key is hidden for the drums or band id, Tag is always hidden, and Instrument is shown only
    /// when instrumentId is "0". For example, "0" shows every filter but Tag, while any other id
    /// also hides Instrument.
    /// </summary>
    private bool FilterVisibleByDefault(FilterType type, string instrumentId)
    {
        if (type == FilterType.Key)
        {
            if (instrumentId == InstrumentDataConverter.DrumsID.ToString(CultureInfo.InvariantCulture) || instrumentId == InstrumentDataConverter.BandID.ToString(CultureInfo.InvariantCulture))
            {
                return false;
            }
        }

        if (type == FilterType.Tag)
        {
            return false;
        }

        if (type == FilterType.Instrument)
        {
            if (instrumentId != 0.ToString(CultureInfo.InvariantCulture))
            {
                return false;
            }
        }

        return true;
    }

    public void AddFilterLineDatas(FilterType type,List<FilterLineData> data)
    {
        // This replaces the filter's whole line list, and an empty list also hides the filter.
        AllSelectableFilters[type].AddLines(data);
    }

    public void AddTagFilter(string key, string value)
    {
        FilterData filterData = AllSelectableFilters[FilterType.Tag];
        List<FilterLineData> filterLineDatas = new List<FilterLineData>();
        filterLineDatas.Add(new FilterLineData(key, value, FilterType.Tag));
        // Because AddLines replaces the list, each call leaves the Tag filter holding only this
        // one line.
        filterData.AddLines(filterLineDatas);
    }

    public void ClearTagFilters()
    {
        AllSelectableFilters[FilterType.Tag].ClearLines();
    }
}
