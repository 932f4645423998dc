/*
 * Shows one discover section as a scrolling grid of shopping items, loaded from the server page by
 * page. SetData stores the section id, type and any items the caller already has. A refresh then
 * clears the grid, requests page 1 and sends an analytics event with the loading time and item
 * count. Each response is parsed by position and its items become grid cells, skipping any already
 * among the starting items. Scrolling to the bottom asks for the next page, but only while no
 * request is running and the last page was full enough; currentPage, isGettingItems and
 * canDownloadMore carry this paging state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using Melvotra;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class SectionPanelBehaviour : PanelBase
{
    public SafeZoneBehaviour SafeZone;

    /// <summary>
    /// Cell scale applied to the grid when the device is in portrait or landscape; it is chosen
    /// only when the orientation changes.
    /// </summary>
    public float scalePortrait = 1;
    public float scaleLandscape = 1;

    public CustomGridBehaviour grid;

    [SerializeField] private ShoppingItemBehaviour itemPrefab;

    public RectTransform Header;
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] Button searchButton;
    public ScrollRect Scroll;
    public GameObject LocalPreloader;

    public string CurrentSectionId { get; protected set; } = "";

    public string TitleText { get; private set; }

    public DiscoverPanelBehaviour.SectionType CurrentSectionType { get; protected set; }

    public bool IsWishlistSection { get; private set; } = false;

    /// <summary>
    /// Items the caller already has. They go in front of page 1, and their ids are used to drop the
    /// same items from every server page.
    /// </summary>
    private List<ShoppingItem> startingItems;
    private HashSet<int> startingIds;

    private List<ShoppingItemBehaviour> createdItems = new List<ShoppingItemBehaviour>();

    /// <summary>
    /// Stops each item's download before its object is destroyed. It then resets paging to page 1
    /// and the cell size to the prefab's size, so a refresh starts from an empty grid.
    /// </summary>
    public void Clear()
    {
        foreach (var cr in createdItems)
        {
            cr.StopDownload();
        }
        grid.Clear();
        TransformUtils.DestroyChildren(grid.transform);
        createdItems.Clear();

        IsWishlistSection = false;

        currentPage = 1;

        grid.cellSize = TransformUtils.GetRectTransform(itemPrefab).rect.size;
        grid.Clear();
    }

    public override void OnOpened()
    {
        base.OnOpened();
        Clear();
        // Hides the discover screen's scroll view while this panel is open, and OnClosed shows it
        // again. The normalized position 1 on the next line puts the scroll at its top.
        BasicObjects.Instance.ScreenManager.Discover.Scroll.gameObject.SetActive(false);
        Scroll.verticalNormalizedPosition = 1;
        UpdateLayout(true, true);
    }

    public override void OnClosed()
    {
        base.OnClosed();
        Clear();
        BasicObjects.Instance.ScreenManager.Discover.Scroll.gameObject.SetActive(true);
    }

    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

        if (SafeZone != null)
        {
            // Moves the header down by the safe-zone top padding. It then sets the scroll view's
            // top edge to the header's bottom edge, so content starts below the header.
            Header.anchoredPosition = Header.anchoredPosition.GetChanged(y: -SafeZone.LocalSafeZonePaddings.top);

            TransformUtils.GetRectTransform(Scroll).offsetMax =
                TransformUtils.GetRectTransform(Scroll).offsetMax.GetChanged(y: Header.offsetMin.y);
        }

        if (hasOrientationChanged)
        {
            grid.cellScale = ScreenManager.DeviceIsPortrait() ? scalePortrait : scaleLandscape;
        }

        grid.UpdateAddedCells();
    }

    public void SetData(string sectionId, string title, DiscoverPanelBehaviour.SectionType sectionType, IEnumerable<ShoppingItem> startingItems = null)
    {
        CurrentSectionId = sectionId;

        TitleText = title;
        this.title.text = EmojiParser.ProcessEmoji(TitleText);

        CurrentSectionType = sectionType;

        // Wishlist sections ignore any starting items passed in. For Songs the ids come from
        // SongId, and for other types from MasterpieceId; ProcessData compares server items
        // against these ids.
        if (startingItems == null || sectionType == DiscoverPanelBehaviour.SectionType.Wishlist)
        {
            this.startingItems = new List<ShoppingItem>();
            startingIds = new HashSet<int>();
        }
        else
        {
            this.startingItems = new List<ShoppingItem>(startingItems);

            if (sectionType == DiscoverPanelBehaviour.SectionType.Songs ||
                sectionType == DiscoverPanelBehaviour.SectionType.Wishlist)
            {

                startingIds = new HashSet<int>(
                    startingItems.Select(si => si.SongId));
            }
            else
            {
                startingIds = new HashSet<int>(
                    startingItems.Select(si => si.MasterpieceId));
            }
        }

        StartCoroutine(RefreshCoroutine(true));
    }

    public void Refresh()
    {
        StartCoroutine(RefreshCoroutine(false));
    }

    /// <summary>
    /// Clears the grid first, which resets paging to 1, and hides the search button until a
    /// response shows whether it applies. It waits for page 1 to finish before measuring the
    /// loading time. Item Count counts the cells created by that first page, starting items
    /// included.
    /// </summary>
    public IEnumerator RefreshCoroutine(bool isTrackingEvent)
    {
        Clear();

        if (searchButton != null)
            searchButton.gameObject.SetActive(false);

        var startTime = Time.realtimeSinceStartup;

        yield return StartCoroutine(GetSectionDataCoroutine(CurrentSectionType));

        if (isTrackingEvent)
        {
            var mixpanelArgs = new Dictionary<string, string>()
            {
                ["Section ID"] = CurrentSectionId,
                ["Title"] = TitleText,

                ["Section Type Raw"] = CurrentSectionType.ToString(),
                ["Loading Time"] = (Time.realtimeSinceStartup - startTime).ToString(CultureInfo.InvariantCulture),
                ["Item Count"] = createdItems.Count.ToString(),
                ["Section Type"] = PurchaseSource.GetGeneralSectionType(CurrentSectionType),
            };

            var generalSectionSubType = PurchaseSource.GetGeneralSectionSubType(CurrentSectionType);

            if (!string.IsNullOrWhiteSpace(generalSectionSubType))
                mixpanelArgs.Add("Section Subtype", generalSectionSubType);


            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.DiscoverSection, mixpanelArgs);
        }
    }

    protected void GetSectionData(DiscoverPanelBehaviour.SectionType sectionType, int page = 1)
    {
        StartCoroutine(GetSectionDataCoroutine(sectionType, page));
    }

    /// <summary>
    /// Sets isGettingItems before its first yield. StartCoroutine runs the body up to that point at
    /// once, so OnScrolled cannot start a second request in the meantime.
    /// </summary>
    protected IEnumerator GetSectionDataCoroutine(DiscoverPanelBehaviour.SectionType sectionType, int page = 1)
    {
        isGettingItems = true;
        LocalPreloader.gameObject.SetActive(true);

        // Banners and categories use their own action and id field. Every other type, songs and
        // wishlists included, asks for a full section by sectionId.
        string action = "iGetFullSection";
        string idField = "sectionId";

        switch (sectionType)
        {
            case DiscoverPanelBehaviour.SectionType.Banners:
                action = "iGetBanner";
                idField = "bannerId";
                break;

            case DiscoverPanelBehaviour.SectionType.Categories:
                action = "iGetFullCategory";
                idField = "categoryId";
                break;
        }

        var instrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
        var subInstrumentId = BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId();

        var wwwForm = new MelvotraWWWForm(action);
        wwwForm.AddField(idField, CurrentSectionId);
        wwwForm.AddField("page", page);
        // Requests up to 60 items per page; page numbers start at 1.
        wwwForm.AddField("take", 60);

        wwwForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        wwwForm.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

        wwwForm.AddField("instrumentId", instrumentId);
        wwwForm.AddField("subInstrumentId", subInstrumentId);
        // -2 is sent when no user level is stored.
        wwwForm.AddField("userLevelId", PlayerPrefs.GetString("UserLevelId", "-2"));
        wwwForm.AddField("isSubscribed", AccessManager.Instance.Subscription.IsSubscriptionActive, false);

        if (debug.IsVerbose)
            Debug.Log(wwwForm.Serialize());

        var tr = new MelvotraRequest(this, wwwForm.Form);
        yield return tr.coroutine;

        var jo = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var error, debug.IsVerbose, false);
        if (jo == null)
        {
            Debug.LogError(action + ":\n" + error + "\nError = " + tr.Error);
            tr.Dispose();

            // The failed page is asked for again on the next scroll.
            if (page > 1 && page == currentPage)
                currentPage--;
        }
        else
        {
            tr.Dispose();
            if (debug.IsVerbose)
                Debug.Log(action + ":\n" + error);

            ProcessData(jo);
        }

        isGettingItems = false;
        LocalPreloader.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads the response by position, not by key. Entry 1 is the section type, and entry 2 is the
    /// section: id, title, a list whose non-emptiness shows the search button, and the item list.
    /// The server's title replaces the one passed to SetData.
    /// </summary>
    private void ProcessData(JSONObject jo)
    {
        var type = jo.list[1].str;

        var cellRects = new List<RectTransform>();

        var section = jo.list[2];

        var id = section.list[0].str;
        TitleText = section.list[1].str;
        title.text = EmojiParser.ProcessEmoji(TitleText);

        var list1 = section.list[2];

        if (searchButton != null)
            searchButton.gameObject.SetActive(list1.list != null && list1.list.Count > 0);

        var list2 = section.list[3];

        if (type == "masterpieces" || type == "free_scores")
        {
            var isMasterpieces = type == "masterpieces";

            IsWishlistSection = type == "wishlist";

            var listItems = new List<ShoppingItem>();

            // Starting items appear only on page 1, ahead of the server's items.
            if (currentPage == 1)
                listItems.AddRange(startingItems);

            foreach (var item in list2.list)
            {
                var quickItem = isMasterpieces
                     ? ShoppingItem.FromIQuickMasterpiece(item)
                     : ShoppingItem.FromIGetQuickSongs(item);

                // Masterpieces are compared by MasterpieceId and free scores by SongId, so an item
                // already among the starting ones is not shown twice.
                if (!startingIds.Contains(isMasterpieces ? quickItem.MasterpieceId : quickItem.SongId))
                    listItems.Add(quickItem);
            }

            foreach (var item in listItems)
            {
                var newItem = Instantiate(itemPrefab, grid.transform);
                newItem.Set(item);
                item.ShoppingItemBeh = newItem;

                createdItems.Add(newItem);
                cellRects.Add(TransformUtils.GetRectTransform(newItem));
            }
        }
        else if (type == "songs_and_bundles" || type == "wishlist")
        {
            IsWishlistSection = type == "wishlist";

            var listItems = new List<ShoppingItem>();

            if (currentPage == 1)
                listItems.AddRange(startingItems);

            foreach (var item in list2.list)
            {
                var quickItem = ShoppingItem.FromIGetQuickSongs(item);

                if (!startingIds.Contains(quickItem.SongId))
                    listItems.Add(quickItem);
            }

            foreach (var item in listItems)
            {
                var newItem = Instantiate(itemPrefab, grid.transform);
                newItem.Set(item);
                item.ShoppingItemBeh = newItem;

                createdItems.Add(newItem);
                cellRects.Add(TransformUtils.GetRectTransform(newItem));
            }
        }
        else
        {
            Debug.LogError("Section id " + id + ": Unknown type " + type);
        }

        grid.AddCells(cellRects);

        // Fewer than 10 new cells ends paging. Example: a page with 7 items sets canDownloadMore
        // to false, and an unknown type adds no cells, which also stops paging. On page 1 the
        // starting items count toward the 10.
        if (cellRects.Count < 10)
        {
            canDownloadMore = false;
        }
        else
        {
            canDownloadMore = true;
        }
    }

    /// <summary>
    /// Page most recently requested. GetNextPage raises it before asking, and a failed request
    /// lowers it back.
    /// </summary>
    int currentPage = 1;

    bool canDownloadMore = true;
    bool isGettingItems = false;

    public void GetNextPage()
    {
        currentPage++;

        GetSectionData(CurrentSectionType, currentPage);
    }

    DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);

    /// <summary>
    /// A normalized vertical position of 0 means the scroll is at its bottom. The request is
    /// skipped while one is running or after a short page.
    /// </summary>
    public void OnScrolled()
    {
        if (Scroll.verticalNormalizedPosition <= 0 && !isGettingItems && canDownloadMore)
        {
            GetNextPage();
        }
    }

    public void OnSearchButtonClick()
    {
    }

    public void OnBackButtonClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
