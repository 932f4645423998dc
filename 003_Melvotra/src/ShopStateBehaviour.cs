/*
 * Caches shop search results for one tab at a time: JSON pages keyed by page number, plus a search
 * hash and the filters they were fetched with. It also carries redirect targets for the shop and
 * remembers the last opened tab. Every cache getter and setter first calls the parameterless
 * CheckIfCacheIsValid, which wipes everything once the language, the instrument (with
 * sub-instrument) or the user level differs from the stored snapshot. Moving to another tab
 * soft-clears the pages. The filter-aware CheckIfCacheIsValid tells callers whether the cached
 * pages match their filters (Valid), came from a broader or narrower search (Deriavate) or must be
 * refetched (Invalid).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using Melvotra.Framework;

public class ShopStateBehaviour : PersistentSingletonPrefab<ShopStateBehaviour>
{
    /// <summary>
    /// Page number to raw JSON; all entries belong to the tab in CachedTabCollectionsOnly.
    /// </summary>
    private Dictionary<int, string> CachedShopTabPages = new Dictionary<int, string>();
    public string IGetFilters;
    public ShopSearchHash? SearchHash = null;
    /// <summary>
    /// Snapshot fields compared against live values by CheckIfCacheIsValid() and overwritten
    /// whenever they differ.
    /// </summary>
    private string instrumentId;
    private int userLevel;
    private LANGUAGE_CODE language;
    public ShopPage RedirectPage = ShopPage.None;
    public SearchTab RedirectShopTab = SearchTab.None;
    public int RedirectScoreId;
    public ScoreType RedirectScoreType = ScoreType.Unknown;
    public string RedirectDiscoverSectionId = "";
    public DiscoverPanelBehaviour.SectionType RedirectDiscoverSectionType = DiscoverPanelBehaviour.SectionType.Unknown;
    public string RedirectDiscoverSectionTitle = "";
    private string _redirectUrl;
    public string RedirectUrl
    {
        get { return _redirectUrl; }
        // A non-blank URL forces RedirectPage to Url; a blank one resets RedirectPage only if it
        // was Url, so another page chosen earlier is kept.
        set
        {
            _redirectUrl = value;
            if (string.IsNullOrWhiteSpace(RedirectUrl))
            {
                if (RedirectPage == ShopPage.Url)
                {
                    RedirectPage = ShopPage.None;
                }
            }
            else
            {
                RedirectPage = ShopPage.Url;
            }
        }
    }
    public ShopFilterState? SavedFilters = null;
    /// <summary>
    /// True once the cache holds results from a derivative search, i.e. a filter set that differs
    /// from the one first cached only by a prefix-related song name.
    /// </summary>
    public bool HasPrimarySearchCache = false;

    /// <summary>
    /// The only tab whose pages and hash are currently cached; a request for any other tab
    /// soft-clears first.
    /// </summary>
    private SearchTab CachedTabCollectionsOnly = SearchTab.None;
    public float SavedScrollProgress;
    public int NumberOfCachedPages
    {
        get { return CachedShopTabPages.Count; }
    }

    public UILocation LastOpenedTab
    {
        get {
            // Falls back to Discover when the key is missing, blank or no longer parses as a
            // UILocation.
            var locationStr = PlayerPrefs.GetString("LastOpenedTab", "");
            if (!string.IsNullOrWhiteSpace(locationStr))
            {
                UILocation location;
                if (Enum.TryParse(locationStr, out location))
                {
                    return location;
                }
            }
            return UILocation.Discover;
        }
        set { 
            PlayerPrefs.SetString("LastOpenedTab", value.ToString());
            // Saved immediately so the value survives the app being killed.
            PlayerPrefs.Save();
        }
    }

    public void ClearFilter()
    {
        ClearPages();
        SavedFilters = null;
        HasPrimarySearchCache = false;
    }

    /// <summary>
    /// Unlike SoftClear, also empties IGetFilters; this is the path taken when the context snapshot
    /// changes.
    /// </summary>
    public void Clear()
    {
        IGetFilters = "";
        ClearFilter();
    }
    public void SoftClear()
    {
        ClearFilter();
    }
    public void ClearPages()
    {
        CachedShopTabPages.Clear();
        SearchHash = null;
    }
   
    public bool CheckIfCacheIsValid()
    {
        var currentLanguage = VOCABULARY.GetCurrentLangCode();
        var currentInstrument = GetInstrumentIdWithSubId();
        var currentLevel = PlayerPrefs.GetInt("UserLevelId", -2);
        // The music theory instrument always counts as changed, so nothing cached for it outlives
        // a single call. A missing level key reads as -2.
        if (language != currentLanguage
            || instrumentId != currentInstrument
            || currentInstrument == InstrumentDataConverter.MusicTheoryID.ToString(CultureInfo.InvariantCulture)
            || userLevel != currentLevel)
        {
            Clear();

            language = currentLanguage;
            instrumentId = currentInstrument;
            userLevel = currentLevel;
            return false;
        }
        return true;
    }

    public string GetInstrumentIdWithSubId()
    {
        // Defaults to "42" when no instrument is stored. int.Parse throws if the stored value is
        // not an integer.
        var currentInstrument = PlayerPrefs.GetString("InstrumentId", 42.ToString(CultureInfo.InvariantCulture));
        if (SubInstrumentSelectionBehaviour.InstrumentIdsWithSubInstruments.Contains(int.Parse(currentInstrument)))
        {
            
            // The sub-instrument id is appended with no separator, so each sub-instrument gets its
            // own cache key.
            currentInstrument += SubInstrumentSelectionBehaviour.GetSelectedSubInstrumentId(currentInstrument, "");
        }
        return currentInstrument;
    }

    public ValidationResult CheckIfCacheIsValid(ShopFilterState? filterState, SearchTab tab, bool isDerivativeSearchSensitive = true)
    {
        // If the context changed, Clear has already set SavedFilters to null and filterState is
        // not stored on that path.
        if (CheckIfCacheIsValid())
        {
            if (CachedTabCollectionsOnly != tab)
            {
                SoftClear();
                CachedTabCollectionsOnly = tab;
            }
            // For identical filters the flag is just carried over. Example: saved song "pia" and
            // requested "piano" with the same filter set are prefix-related, so isDerivative is
            // true.
            var isDerivative = (SavedFilters == filterState) ?
            HasPrimarySearchCache
            : (SavedFilters != null && SavedFilters.Value.IsDerivativeSearch(filterState));
            // Sensitive callers accept only an exact filter match on a non-derivative cache. Other
            // callers also accept derivative matches.
            if ((isDerivativeSearchSensitive && SavedFilters == filterState && !HasPrimarySearchCache)
                || (!isDerivativeSearchSensitive && (SavedFilters == filterState || isDerivative)))
            {
                // Continuing the example: HasPrimarySearchCache becomes true, SavedFilters becomes
                // "piano" and Deriavate is returned. A later sensitive call with "piano" then
                // fails because of the flag and clears the cache.
                HasPrimarySearchCache |= isDerivative;
                if (isDerivative)
                {
                    SavedFilters = filterState;
                }

                return isDerivative ? ValidationResult.Deriavate : ValidationResult.Valid;
            }
            else
            {
                // The new filters are saved after clearing, so the next identical request can
                // match.
                ClearFilter();
                SavedFilters = filterState;
                return ValidationResult.Invalid;
            }
        }
        else
        {
            return ValidationResult.Invalid;
        }
    }

    public void SetCachedPage(SearchTab tab, int pageNumber, string json)
    {
        // Runs first so the instrumentId field below holds the current instrument.
        CheckIfCacheIsValid();
        if (instrumentId != InstrumentDataConverter.MusicTheoryID.ToString(CultureInfo.InvariantCulture))
        {
            if (CachedTabCollectionsOnly != tab)
            {
                SoftClear();
                CachedTabCollectionsOnly = tab;
            }
            // Overwrites any page already stored under that number.
            CachedShopTabPages[pageNumber] = json;
        }
    }

    public string GetCachedPage(SearchTab tab, int pageNumber, bool includeDerivativeSearch = false)
    {
        CheckIfCacheIsValid();
        // Derivative results are served only to callers that opt in with includeDerivativeSearch.
        // Any miss returns "", which callers must treat as no cache.
        if (CachedTabCollectionsOnly == tab
            && CachedShopTabPages.ContainsKey(pageNumber) && (!HasPrimarySearchCache || includeDerivativeSearch))
        {
            return CachedShopTabPages[pageNumber];
        }
        else
        {
            return "";
        }
    }

    public void SetSearchHash(SearchTab tab, ShopSearchHash? hash)
    {
        CheckIfCacheIsValid();
        if (instrumentId != InstrumentDataConverter.MusicTheoryID.ToString(CultureInfo.InvariantCulture))
        {
            if (CachedTabCollectionsOnly != tab)
            {
                SoftClear();
                CachedTabCollectionsOnly = tab;
            }
            SearchHash = hash;
        }
    }

    public ShopSearchHash? GetSearchHash(SearchTab tab)
    {
        CheckIfCacheIsValid();
        if (CachedTabCollectionsOnly == tab)
        {
            return SearchHash;
        }
        else
        {
            return null;
        }
    }

    public enum ShopPage
    {
        None,
        Scores,
        Search,
        ContactUs,
        GoPremium,
        Discover,
        Profile,
        Url
    }

    public enum ValidationResult
    {
        Invalid,
        Deriavate,
        Valid
    }

    public enum ScoreType
    {
        Unknown,
        Regular,
        Bands,
        Bundle,
        TomTheory,
    }

    /// <summary>
    /// Equality ignores the order and duplicates of SelectedFilters because it compares them as
    /// sets. SongName is compared exactly.
    /// </summary>
    public struct ShopFilterState
    {

        public string SongName;
        public List<KeyValuePair<FilterType, string>>  SelectedFilters;

        public ShopFilterState(string songName, IEnumerable<KeyValuePair<FilterType, string>> selectedFilters = null)
        {
            SongName = songName;
            SelectedFilters = selectedFilters == null ? new List<KeyValuePair<FilterType, string>>() : new List<KeyValuePair<FilterType, string>>(selectedFilters);
        }

        public static bool operator !=(ShopFilterState a, ShopFilterState b)
        {
            return !(a == b);
        }

        public static bool operator ==(ShopFilterState a, ShopFilterState b)
        {
            return a.CustomEquals(b);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a ShopFilterState becomes null here and so compares unequal.
            return CustomEquals(obj as ShopFilterState?);
        }

        private bool CustomEquals(ShopFilterState? other, bool isIgnoringSongName = false)
        {
            if (other == null)
            {
                return false;
            }
            var setSelected = new HashSet<KeyValuePair<FilterType, string>>(SelectedFilters);
            var areSelectedEqual = setSelected.SetEquals(other.Value.SelectedFilters);
            return areSelectedEqual
                && (isIgnoringSongName || SongName == other.Value.SongName);
        }

        /// <summary>
        /// Same filter set required. An empty other name is never derivative, an empty own name
        /// always is, and otherwise either name must start with the other.
        /// </summary>
        public bool IsDerivativeSearch(ShopFilterState? other)
        {
            if (other == null)
            {
                return false;
            }
            else if (other == this)
            {
                return true;
            }
            else if (CustomEquals(other, true))
            {
                var otherSearch = other.Value.SongName;
                if (string.IsNullOrEmpty(otherSearch))
                {
                    return false;
                }
                else if (string.IsNullOrEmpty(SongName))
                {
                    return true;
                }
                else
                {
                    return SongName.StartsWith(otherSearch) || otherSearch.StartsWith(SongName);
                }
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Stored and returned whole by this class; none of its fields are read here.
    /// </summary>
    public struct ShopSearchHash
    {
        public string LastSolarComponent;
        public string LastQueryString;
        public int start;
        public int[] excludeIds;
    }
}
