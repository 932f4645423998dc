using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;

/// <summary>
/// Holds the search filters: the choices of every filter type, loaded from the server per shop
/// instrument, which of them are selected, and the keyword. Changes that should search call the
/// search panel, which searches only while auto-search is on.
/// </summary>
public class FiltersManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Reply fields of iGetFilters, by filter type. They are the names the search request uses for
    /// the same filters; each holds rows of [key, name] ([key, sub key, name] for instruments).
    /// </summary>
    private static readonly Dictionary<FilterType, string> ReplyFields = new Dictionary<FilterType, string>
    {
        { FilterType.Composers, "composer" },
        { FilterType.MusicStyles, "style" },
        { FilterType.OriginalComposition, "is_originals_only" },
        { FilterType.Difficulty, "level" },
        { FilterType.Accompaniments, "type" },
        { FilterType.TomFilters, "features" },
        { FilterType.Duration, "duration" },
        { FilterType.Tempo, "tempo" },
        { FilterType.Key, "fifths" },
        { FilterType.Instrument, "instruments" },
    };

    private readonly DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);

    private AllFiltersData data;
    private Coroutine fetchCoroutine;
    private Action pendingFilters;

    /// <summary>
    /// The filters panel's rows: one per choice of the shown filter types. A row's click toggles
    /// its choice and searches again.
    /// </summary>
    public FilterLineScrollBehaviour FilterLines;

    private AllFiltersData Data => data ??= new AllFiltersData(GetShopInstrumentId());

    private static SearchPanelBehaviour Search => BasicObjects.Instance.ScreenManager.Search;

    public bool FiltersLoaded { get; set; }

    public List<FilterLineData> SelectedFilters => GetSelectedFilters();

    private static string GetShopInstrumentId()
    {
        return BasicObjects.Instance.SettingsManager.GetShopInstrumentId().ToString(CultureInfo.InvariantCulture);
    }

    public string GetKeywordFilter()
    {
        return Data.KeywordFilter;
    }

    public string GetSelectedKeysString(FilterType type)
    {
        return Data.AllSelectableFilters[type].GetSelectedKeysString();
    }

    public string GetSelectedNamesString(FilterType type)
    {
        return Data.AllSelectableFilters[type].GetSelectedNamesString();
    }

    public bool HasSelectedItems(FilterType type)
    {
        return Data.AllSelectableFilters[type].HasSelectedItems();
    }

    public JSONObject GetSelectedInstrumentsJson()
    {
        return Data.AllSelectableFilters[FilterType.Instrument].GetSelectedInstrumentsJson();
    }

    /// <summary>
    /// Every selected choice of every type, tags included; empty when nothing is selected.
    /// </summary>
    public List<FilterLineData> GetSelectedFilters()
    {
        var selected = new List<FilterLineData>();
        foreach (var filter in Data.AllSelectableFilters.Values)
        {
            foreach (var line in filter.MyLines)
            {
                if (line.IsSelected)
                    selected.Add(line);
            }
        }
        return selected;
    }

    /// <summary>
    /// Clears every selection, the tag, the keyword and the keys waiting for the choices, without searching.
    /// </summary>
    public void ResetAllFilters()
    {
        foreach (var filter in Data.AllSelectableFilters.Values)
        {
            foreach (var line in filter.MyLines)
                line.IsSelected = false;
        }
        Data.ClearTagFilters();
        Data.KeywordFilter = "";
        pendingFilters = null;
        ShowSelection();
    }

    /// <summary>
    /// The search panel skips one-character keywords and keywords equal to the last search.
    /// </summary>
    public void SetKeywordFilter(string keyword)
    {
        Data.KeywordFilter = keyword ?? "";
        Search.OnShopSearchValueChanged();
    }

    /// <summary>
    /// Replaces the tag filter with this one, selected, and searches.
    /// </summary>
    public void SetTagFilter(string tagId, string tagValue)
    {
        Data.AddTagFilter(tagId, tagValue);
        Data.AllSelectableFilters[FilterType.Tag].MyLines[0].IsSelected = true;
        Search.OnSearchClick();
    }

    /// <summary>
    /// Selects choices by key, as saved filter states and deep links give them; a value may hold
    /// several keys separated by commas. A tag key with no known name keeps the key as its name.
    /// Searches once at the end. While the shop instrument's choices are still loading, the keyword
    /// is kept at once (a word typed meanwhile replaces it) and the keys wait for them.
    /// </summary>
    public void SetFiltersByIds(List<KeyValuePair<FilterType, string>> filters, string keyword)
    {
        if (!FiltersLoaded)
        {
            Data.KeywordFilter = keyword ?? "";
            pendingFilters = () => SetFiltersByIds(filters, Data.KeywordFilter);
            return;
        }
        if (filters != null)
        {
            foreach (var filter in filters)
            {
                var filterData = Data.AllSelectableFilters[filter.Key];
                foreach (var key in filter.Value.Split(new[] { FilterDropdownBehaviour.KEYS_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var line = filterData.GetFilterLineByKey(key.Trim());
                    if (line == null && filter.Key == FilterType.Tag)
                    {
                        Data.AddTagFilter(key.Trim(), key.Trim());
                        line = filterData.MyLines[0];
                    }
                    if (line != null)
                        line.IsSelected = true;
                }
            }
        }

        Data.KeywordFilter = keyword ?? "";
        ShowSelection();
        Search.OnSearchClick();
    }

    /// <summary>
    /// FilterLines' row events: a shown row's click reaches OnFilterLineClick.
    /// </summary>
    public void OnFilterLineCreated(FilterLineBehaviour row, FilterLineData line, int index)
    {
        row.OnClickEvent.AddListener(OnFilterLineClick);
    }

    public void OnFilterLineRemoved(FilterLineBehaviour row, FilterLineData line, int index)
    {
        row.OnClickEvent.RemoveListener(OnFilterLineClick);
    }

    /// <summary>
    /// A choice of a single-select type replaces the type's other choice; one of a multi-select
    /// type is added or removed.
    /// </summary>
    private void OnFilterLineClick(FilterLineData line)
    {
        var filter = Data.AllSelectableFilters[line.MyType];
        bool select = !line.IsSelected;
        if (!filter.IsMultiSelect)
        {
            foreach (var other in filter.MyLines)
                other.IsSelected = false;
        }
        line.IsSelected = select;
        ShowSelection();
        Search.OnSearchClick();
    }

    private void ShowSelection()
    {
        foreach (var row in FilterLines.ViewItems)
        {
            if (row != null)
                row.UpdateSelectionMode();
        }
    }

    public void FetchFilters(bool forceUpdate)
    {
        if (fetchCoroutine != null)
            StopCoroutine(fetchCoroutine);
        fetchCoroutine = StartCoroutine(FetchFiltersCoroutine(forceUpdate));
    }

    /// <summary>
    /// The reply is cached in the shop state, which is cleared when the shop instrument changes,
    /// so a cached reply always belongs to the current instrument. Selections whose keys still
    /// exist survive a reload; keys given while it loaded are selected then (a failed load drops them).
    /// </summary>
    private IEnumerator FetchFiltersCoroutine(bool forceUpdate)
    {
        FiltersLoaded = false;
        var shopState = PersistentSingletonPrefab<ShopStateBehaviour>.Instance;
        string response = shopState.IGetFilters;

        if (forceUpdate || string.IsNullOrEmpty(response))
        {
            var form = new MelvotraWWWForm(ImsRequest.iGetFilters);
            form.AddField("instrument", BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
            form.AddField("subInstrumentId", BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId());
            form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
            form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());

            if (debug.IsVerbose)
                Debug.Log(form.Serialize());

            var tr = new MelvotraRequest(this, form.Form, "", 15f, ImsRequest.iGetFilters);
            yield return tr.coroutine;

            var jo = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var message, debug.IsVerbose);
            tr.Dispose();
            if (jo == null)
            {
                Debug.LogError(ImsRequest.iGetFilters + ":\n" + message);
                fetchCoroutine = null;
                pendingFilters = null;
                yield break;
            }

            response = jo.ToString();
            shopState.IGetFilters = response;
        }

        ApplyFilters(new JSONObject(response));
        FiltersLoaded = true;
        fetchCoroutine = null;
        pendingFilters?.Invoke();
        pendingFilters = null;
    }

    private void ApplyFilters(JSONObject reply)
    {
        var previouslySelected = GetSelectedFilters();
        var tagLines = Data.AllSelectableFilters[FilterType.Tag].MyLines;
        string keyword = Data.KeywordFilter;

        data = new AllFiltersData(GetShopInstrumentId());
        data.KeywordFilter = keyword;
        data.AddFilterLineDatas(FilterType.Tag, tagLines);

        JSONObject filters = reply.list[1];
        foreach (var field in ReplyFields)
        {
            if (!filters.HasField(field.Value))
                continue;

            var lines = new List<FilterLineData>();
            foreach (JSONObject row in filters[field.Value].list)
            {
                if (field.Key == FilterType.Instrument)
                    lines.Add(new FilterLineData(row.list[0].str, row.list[1].str, row.list[2].str));
                else
                    lines.Add(new FilterLineData(row.list[0].str, row.list[1].str, field.Key));
            }
            data.AddFilterLineDatas(field.Key, lines);
        }

        foreach (var selected in previouslySelected)
        {
            if (selected.MyType == FilterType.Tag)
                continue;
            var line = data.AllSelectableFilters[selected.MyType].GetFilterLineByKey(selected.Key);
            if (line != null)
                line.IsSelected = true;
        }

        FilterLines.ClearViewItems();
        FilterLines.DataItems = data.AllSelectableFilters.Values.Where(filter => filter.IsVisible).SelectMany(filter => filter.MyLines).ToList();
        FilterLines.UpdateDataItems();
    }
}
