/*
 * Shows a grid of music theory bundles fetched from the server whenever the panel opens or the
 * connection returns. LoadMusicTheoryBundlesIfNeeded posts a form. ExtractMusicTheoryBundles turns
 * the JSON reply into ShoppingItems, and CreateMusicTheoryShoppingItems instantiates one bundle
 * cell per item into the grid. MusicTheoryLoadingState gates the whole flow: -1 allows a new
 * request, 0 marks one in flight, and 1 means the cells are built. Failed requests, bad replies
 * and lost connections put it back to -1. The static song ID lists let other code classify a song
 * as reading or polyphonic theory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;


public class MusicTheoryPanelBehaviour : PanelBase, IGoToTop, IInternetSensible
{
    [SerializeField] NavigationBarBehaviour navigationBar;

    public SelectInstrumentPanelBehaviour SelectInstrumentPanel;
    public TextWrapperBehaviour InstrumentButton;
    public LayoutBuilderBehaviour MainLayoutBuilder; // automatic vertical layout
    public PreloaderWithDelayBehaviour MainPreloader; // shown in the begining
    public CustomGridBehaviour MTBundlesGrid;

    /// <summary>
    /// Shared by all instances and searched linearly by SongIsMTReading.
    /// </summary>
    public static List<int> ReadingMTSongIDs = new List<int>
    {
        81756, 98753, 103682, 103862, 104116, 104241, 104395, 104505,
        991404, 990834, 991124, 991529, 991349, 1647708, 1646764,
        1927819, 1934562,
        1927830,
        1927841,
        1927852,
        1927863
    };

    public static List<int> PolyMTSongIDs = new List<int>
    {
        84156, 100415, 103882, 103857, 104111, 105445, 990829, 991119, 991524
    };

    float musicTheorySessionStartTime;

    public static class MusicTheoryLoadingStates
    {
        public const int NotRequested = -1, Pending = 0, WebDataReady = 1;
    }

    /// <summary>
    /// The code below compares the state as a raw number (&gt; -1, &lt; 1), so it relies on the
    /// order NotRequested &lt; Pending &lt; WebDataReady.
    /// </summary>
    public int MusicTheoryLoadingState = -1;    // -1 = not requested, 0 = pending, 1 = received data, user can access content
    bool MusicTheoryResolutionIsPortrait = true;

    public RectTransform MTBundlesContainer;
    public ScrollRect ShoppingItemsScrollRect;

    public MusicTheoryBundleBehaviour MusicTheoryBundlePrefab;
    public MusicTheoryBundleBehaviour SelectedMusicTheoryBundleBehaviour;

    public List<ShoppingItem> shoppingItems = new List<ShoppingItem>();

    #region Top Cover
    float TopCoverOffset = 128f;
    float TopCoverPortraitHeight = 448f;

    public Text TopText1;
    public Text TopText2;
    int TopText1PortraitFont = 40;
    int TopText2PortraitFont = 33;

    #endregion

    #region Music Theory Bundles Cells

    Vector2 MTBundlesContainerSpacing = new Vector2(597f, 755f);


    #endregion

    public override void OnOpened()
    {
        base.OnOpened();

        navigationBar.HighlightTab(NavigationBarBehaviour.NavigationTab.Discover);

        if (NetworkManagerBehaviour.Instance.IsInternetAvailable)
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.NoInternetBlocker);
        else
            BasicObjects.Instance.ScreenManager.OpenPanelAsSecond(BasicObjects.Instance.ScreenManager.NoInternetBlocker, false);

        InstrumentButton.SetText(InstrumentDataConverter.GetInstrumentName(291, VOCABULARY.GetCurrentLangCode()));
        // OnClosed subtracts this from Time.time to report how long the panel stayed open.
        musicTheorySessionStartTime = Time.time;

        // Returns at once when the state is 0 or 1, so reopening the panel does not fetch again.
        StartCoroutine(LoadMusicTheoryBundlesIfNeeded());

        // Runs immediately, so it reprices cells left from an earlier load, not the ones this
        // open's coroutine will build.
        UpdateStorePrices();
    }

    public void GoToTop()
    {
        ShoppingItemsScrollRect.verticalNormalizedPosition = 1f;
    }

    public void OnSelectInstrumentClick()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(SelectInstrumentPanel, false, false);
    }

    public static bool SongIsMTReading(int songId)
    {
        return ReadingMTSongIDs.Contains(songId);
    }

    public static bool SongIsMTPoly(int songId)
    {
        return PolyMTSongIDs.Contains(songId);
    }

    /// <summary>
    /// Also called from the failed-request branch, where it restarts the load straight away; it
    /// does nothing while the panel is closed.
    /// </summary>
    public void OnInternetAvailable()
    {
        if (IsOpened)
        {
            StartCoroutine(LoadMusicTheoryBundlesIfNeeded());
            UpdateStorePrices();
        }
    }

    IEnumerator LoadMusicTheoryBundlesIfNeeded()
    {
        // State 0 or 1 means a load is running or finished.
        if (MusicTheoryLoadingState > -1) // when the state was requested bun not necessarily loaded yet
            yield break;
        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            BasicObjects.Instance.ScreenManager.OpenPanelAsSecond(BasicObjects.Instance.ScreenManager.NoInternetBlocker, false);
            yield break;
        }

        MainPreloader.StartWithDelay(PreloaderDelayType.NoDelay);

        // With an empty AuthToken the coroutine ends with the state still -1, so the next open or
        // reconnect tries again.
        if (PlayerPrefs.GetString("AuthToken", "") == "")
        {
            yield break;
        }
        ClearContent();
        // Set before the first yield, so a second call made while the request is pending leaves at
        // the first check.
        MusicTheoryLoadingState = 0;
        WWWForm form = new WWWForm();

        form.AddField("action", "iGetQuickSongs");
        if (SearchPanelBehaviour.IncludeHidden)
            form.AddField("includeHidden", 1);
        form.AddField("includeBundles", 1);
        form.AddField("bundlesOnly", 1);
        form.AddField("orderby", "date");
        form.AddField("order", "DESC");
        form.AddField("retina", SETTINGS.THIS_IS_RETINA_SCREEN.ToString(CultureInfo.InvariantCulture));   // is retina screen? 0=no 1=yes
        // Invariant culture keeps a dot as the decimal separator, e.g. "12.5" rather than "12,5"
        // on some locales.
        form.AddField("time", Time.time.ToString(CultureInfo.InvariantCulture));
        form.AddField("page", 1);
        // Only page 1 is requested; no further pages are fetched here.
        form.AddField("take", 50);
        // The same instrument ID labels the button in OnOpened and names each parsed item.
        form.AddField("instrument", 291);
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        form.AddField("excludePurchasedData", 1);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 35f, "GetBundles", true);
        yield return tr.coroutine;

        // On failure the state returns to -1 so the guard lets the retry through.
        if (tr.Result != UnityEngine.Networking.UnityWebRequest.Result.Success)
        {
            Debug.Log("tr.www.error = " + tr.Error);
            MusicTheoryLoadingState = -1;
            if (NetworkManagerBehaviour.Instance.IsInternetAvailable)
                OnInternetAvailable(); // force reload in case of server troubles
            yield break;
        }
        // A response with an unexpected shape or status resets the state to -1, so the next open
        // or reconnect starts a new load.
        ExtractMusicTheoryBundles(DownloadManager.FixCharacterEncoding(tr.Response));
        yield break;
    }

    /// <summary>
    /// Reads the reply by position: member 0 is the status, member 1 the array of entries, and each
    /// entry is itself read by index. Each rejection path sets the state to -1 and hides the
    /// preloader. An entry becomes an item only if field 0 parses as an int, field 8 is true and
    /// field 12 is non-empty.
    /// </summary>
    void ExtractMusicTheoryBundles(string json)
    {

        List<ShoppingItem> parsedShoppingItems = new List<ShoppingItem>();
        int selectedInstrument = 291;

        JSONObject response = new JSONObject(json);
        if (response.type != JSONObject.Type.OBJECT)
        {
            Debug.Log("ExtractMusicTheoryBundles wrong type: " + json);
            MusicTheoryLoadingState = -1;
            MainPreloader.FadeOutAndDisable();
            return;
        }
        // Any status other than 1 rejects the reply.
        float status = response.list[0].n;
        if (status != 1f)
        {
            Debug.Log("ExtractMusicTheoryBundles Wrong status");
            MusicTheoryLoadingState = -1;
            MainPreloader.FadeOutAndDisable();
            return;
        }

        JSONObject ResultsList = response.list[1];
        if (ResultsList.type != JSONObject.Type.ARRAY)
        {
            Debug.Log("wrong type 8");
            MusicTheoryLoadingState = -1;
            MainPreloader.FadeOutAndDisable();
            return;
        }

        // Sorts by the string at index 2 with culture-sensitive CompareTo, so the cell order
        // follows that field rather than the order the server sent.
        ResultsList.list.Sort(delegate (JSONObject a, JSONObject b) { return a.list[2].str.CompareTo(b.list[2].str); });


        foreach (JSONObject song in ResultsList.list)
        {
            // Only entries with this flag set are turned into items.
            bool IsHidden = (song.list[8].b);
            int SongId;

            if (int.TryParse(song.list[0].str, out SongId))
            {
                if (IsHidden)
                {
                    if (song.list[12].list.Count != 0)
                    {
                        string ArtistName = song.list[1].str;
                        // An active subscription zeroes both prices. Otherwise int.Parse throws on
                        // a non-numeric field 11, ending the parse without changing the state.
                        int BundlePrice = (AccessManager.Instance.Subscription.IsSubscriptionActive) ? 0 : int.Parse(song.list[11].str);
                        string SaleBundlePrice = (AccessManager.Instance.Subscription.IsSubscriptionActive) ? "0" : song.list[9].str;
                        List<BundleItemData> BundleSongs = new List<BundleItemData>();

                        foreach (JSONObject bsong in song.list[12].list)
                        {
                            // Each member of field 12 is parsed as the ID of a song in the bundle;
                            // the other fields stay empty.
                            BundleSongs.Add(new BundleItemData(int.Parse(bsong.str), "", "", "", "", ""));
                        }
                        if (song.list[12].list.Count == 0)
                        {
                            BundleSongs.Add(new BundleItemData(-1, "", "", "", "", ""));
                        }

                        string MemberSongId = song.list[13].str;
                        // A "-1" value is replaced, e.g. "-1" becomes "45"; any other value is
                        // kept.
                        MemberSongId = (MemberSongId == "-1" || song.list[13].str == null) ? "45" : MemberSongId;
                        // Only the exact string "1" enables separate purchase.
                        bool BuySeparatelyEnabled = song.list[14].str == "1";

                        string InstrumentName = InstrumentDataConverter.GetInstrumentName(selectedInstrument, VOCABULARY.GetCurrentLangCode());
                        var NewShopingItem = new ShoppingItem(SongId, MemberSongId, ArtistName, song.list[2].str, song.list[3].str, song.list[4].str, song.list[5].str,
                            song.list[6].str, "", "", "", InstrumentName, false, int.Parse(song.list[10].str), BuySeparatelyEnabled, false, IsHidden, BundleSongs, SaleBundlePrice, "", BundlePrice);

                        NewShopingItem.DownloadId = -1;
                        parsedShoppingItems.Add(NewShopingItem);
                    }
                }
            }
        }

        // The list is replaced only after the whole reply has been parsed.
        shoppingItems = parsedShoppingItems;
        StartCoroutine(CreateMusicTheoryShoppingItems());

    }

    /// <summary>
    /// Yields after every fourth cell to spread instantiation over frames, e.g. with 10 items it
    /// pauses after cells 4 and 8. The extra frame before UpdateLayout comes before sizing. The
    /// state becomes 1 only after every cell exists.
    /// </summary>
    IEnumerator CreateMusicTheoryShoppingItems()
    {
        int i = 0;
        foreach (ShoppingItem shoppingItem in shoppingItems)
        {
            MusicTheoryBundleBehaviour musicTheoryBundleBehaviour = Instantiate(MusicTheoryBundlePrefab, MTBundlesContainer);
            shoppingItem.MusicTheoryBundleBehaviour = musicTheoryBundleBehaviour;

            musicTheoryBundleBehaviour.Set(shoppingItem);
            // Reset after parenting so the grid alone decides the cell's placement and size.
            musicTheoryBundleBehaviour.GetRectTransform().localScale = Vector3.one;
            musicTheoryBundleBehaviour.GetRectTransform().anchoredPosition3D = Vector3.zero;

            MTBundlesGrid.AddCell(musicTheoryBundleBehaviour.GetRectTransform());
            if (i % 4 == 3)
                yield return null;
            i++;
        }

        yield return null;

        UpdateLayout();

        MusicTheoryLoadingState = 1;
        MainPreloader.FadeOutAndDisable();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Resetting to -1 lets the guard pass even after a successful load, forcing a refetch.
    /// </summary>
    public void ForcedUpdateInfo()
    {
        MusicTheoryLoadingState = -1;
        StartCoroutine(LoadMusicTheoryBundlesIfNeeded());
    }

    public void UpdateStorePrices()
    {
        // Finds every active MusicTheoryBundleBehaviour in loaded scenes, not only the children of
        // MTBundlesContainer.
        MusicTheoryBundleBehaviour[] allMusicTheoryBundleBehaviours = FindObjectsOfType<MusicTheoryBundleBehaviour>();
        foreach (MusicTheoryBundleBehaviour musicTheoryBundleBehaviour in allMusicTheoryBundleBehaviours)
        {
            musicTheoryBundleBehaviour.UpdatePrice();
        }
    }



    public void OnInternetNotAvailable()
    {
        if (!gameObject.activeInHierarchy) return;
        // Stops both the request and cell building. An unfinished load drops back to -1, so its
        // partial cells are cleared by ClearContent on the next attempt.
        StopAllCoroutines();
        if (MusicTheoryLoadingState < 1) MusicTheoryLoadingState = -1; // to permit retry
    }

    public override void OnClosed()
    {
        base.OnClosed();

        Dictionary<string, string> eventProperties = new Dictionary<string, string>();
        // E.g. opened at 10.0 s and closed at 42.5 s sends "32.5".
        eventProperties.Add("Music Theory Session Time", (Time.time - musicTheorySessionStartTime).ToString(CultureInfo.InvariantCulture));

        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ShopClosed, eventProperties);
    }

    void ClearContent()
    {
        // Destroy is deferred to the end of the frame, so childCount stays stable while the loop
        // indexes children.
        for (int i = 0; i < MTBundlesContainer.childCount; i++)
        {
            GameObject child = MTBundlesContainer.GetChild(i).gameObject;
            // Lets a child with a StopDownload handler cancel its transfer first; children without
            // one are ignored.
            child.SendMessage("StopDownload", SendMessageOptions.DontRequireReceiver);
            Destroy(child);
        }

        MTBundlesGrid.Clear();
        // Vector2.one puts the vertical scroll at the top.
        ShoppingItemsScrollRect.normalizedPosition = Vector2.one;

        Resources.UnloadUnusedAssets();
    }

    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

        // Landscape cells are drawn 8% larger than portrait ones.
        MTBundlesGrid.cellScale = (ScreenManager.DeviceIsPortrait()) ? 1f : 1.08f;
        MTBundlesGrid.UpdateAddedCells();
        MainLayoutBuilder.UpdateAllChildren();
        // Vertical scrolling is enabled only when the content is taller than the scroll view.
        ShoppingItemsScrollRect.vertical = ShoppingItemsScrollRect.GetRectTransform().rect.height < MainLayoutBuilder.GetRectTransform().rect.height;
    }

    void Update()
    {
    }
}
