/*
 * Runs the shop search panel. On opening, it builds a request from the current keyword, filters
 * and instrument, and fetches result pages from the server or from ShopStateBehaviour's per-tab
 * page cache. It parses each page into ShoppingItem lists and instantiates grid or list cells into
 * CustomGrid a batch per frame. The `state` field follows a search through GettingRequest,
 * CreatingItems and CreationComplete; Update reads it with IsDownloadingExtra and CanDownloadMore
 * to fetch the next page when the list is pulled past its bottom, appending instead of rebuilding.
 * Separate coroutines fetch banners and wishlist status, and SaveShopState and RestoreShopState
 * record and replay tab, filters, page count and scroll position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public partial class SearchPanelBehaviour : PanelBase, IGoToTop, IInternetSensible
{
	/// <summary>
	/// OnOpened uses navigationBar to highlight the Search tab each time the panel opens.
	/// </summary>
	[Header("References")]
	[SerializeField] private NavigationBarBehaviour navigationBar;
	/// <summary>
	/// Holds the keyword and selected filters that every request, analytics event and filter-state
	/// snapshot reads. Its FiltersLoaded flag gates the restoring of saved filters.
	/// </summary>
	public FiltersManagerBehaviour FiltersManager;

	[Header("Panels")]
	public PanelBase FiltersPanel;
	public PanelBase GoPremiumPopUp;
	/// <summary>
	/// OnGoPremiumClick opens FreeTrialPopup when a free trial is requested and available.
	/// </summary>
	public PanelBase FreeTrialPopup;

	[Header("Header")]
	public SearchHeaderBehaviour Header;
	public SearchInputFieldBehaviour SearchInput;
	/// <summary>
	/// The toggle picks the result tab: on means the CollectionsOnly tab and the
	/// iGetQuickCollections action, off means the All tab. UpdateLayout hides it for the band
	/// instrument and for instrument 0.
	/// </summary>
	public VisualToggleBehaviour CollectionsOnlyToggle;
	/// <summary>
	/// GoPremiumButton may be null; when set, it is shown only while the subscription is not a paid
	/// one.
	/// </summary>
	public Button GoPremiumButton;
	/// <summary>
	/// WishlistButton may be null, in which case UpdateWishlistVisibility skips the wishlist check
	/// entirely.
	/// </summary>
	public GameObject WishlistButton;

	[Header("Content")]
	public GameObject LocalPreloader;
	/// <summary>
	/// NoResultsFoundTxt may be null; each use checks it first.
	/// </summary>
	public GameObject NoResultsFoundTxt;

	[Header("Scroll")]
	public DisablingScrollBehaviour SongsScroll;
	public CustomGridBehaviour CustomGrid;

	[Header("Grid")]
	public ShoppingItemBehaviour ShoppingItemPrefabGrid;
	public RectOffset PaddingsGrid;
	/// <summary>
	/// The grid cell scale in portrait. On non-phone devices in landscape, SpacingsGridLandscape
	/// and ScaleGridLandscape replace the portrait values.
	/// </summary>
	public float ScaleGridPortrait = 1f;
	/// <summary>
	/// Keeps values that were serialized under the field name SpacingsGrid.
	/// </summary>
	[FormerlySerializedAs("SpacingsGrid")]
	public Vector2 SpacingsGridPortrait;
	public Vector2 SpacingsGridLandscape;
	public float ScaleGridLandscape = 1f;

	[Header("List")]
	public ShoppingItemBehaviour ShoppingItemPrefabList;
	public RectOffset PaddingsList;
	public Vector2 SpacingsList;

	[Space]
	public GameObject DownloadMoreTxtPrefab;
	public GameObject DownloadMoreTxt;

	/// <summary>
	/// Sent as the "take" field of every item request.
	/// </summary>
	private const int SongsToTake = 50;
	/// <summary>
	/// Cells are created this many per frame before yielding: 200 when SETTINGS.IOS_DEVICE_NEW is
	/// set, 50 otherwise. With 120 items and the basic value, the loops yield after item 50 and
	/// item 100.
	/// </summary>
	private const int NumberOfItemsToCreatePerFrameBasic = 50;
	private const int NumberOfItemsToCreatePerFrameAdvanced = 200;

	[Header("Internal states")]
	private SearchState state;
	private bool doNotClearSearch;
	/// <summary>
	/// Reset to -1 on opening. On non-phone devices, LateUpdate copies the viewport height into it
	/// whenever the two differ.
	/// </summary>
	private float lastViewportHeight;
	/// <summary>
	/// While true, ExtractShoppingItems leaves LocalPreloader on and KeepPreloaderActive reopens
	/// MainPreloader every frame. LoadShopPages sets it for the length of a restore.
	/// </summary>
	private bool isKeepingPreloader;
	/// <summary>
	/// Set only by the two-argument StartCoroutineIfInternetAvailable, so it tracks the running
	/// page fetch; StopAllGettingSongsCoroutines stops it.
	/// </summary>
	private Coroutine ItemsGettingCoroutine;
	/// <summary>
	/// The running cell-building coroutine. ExtractShoppingItems stops it before starting a new one
	/// if creation is still under way.
	/// </summary>
	private Coroutine ShopItemsCreationCoroutine;

	[Obsolete("Use state instead")]
	private bool CreatingShopItems;
	/// <summary>
	/// True from the start of ResetShoppingItemsCoroutine until the end of that frame. It prevents
	/// a second reset and blocks paging in Update.
	/// </summary>
	private bool ResettingShoppingItems;

	/// <summary>
	/// When false, OnSearchClick and OnCollectionsToggled start no request. Banner filtering and
	/// state restoring clear it while they set several filters, so that only their own final search
	/// runs.
	/// </summary>
	public bool IsAutoSearching = true;
	/// <summary>
	/// The keyword of the last search OnSearchClick started; OnShopSearchValueChanged skips a
	/// search for the same text.
	/// </summary>
	private string LastSolrFetch = "";
	/// <summary>
	/// When true, item and banner requests send includeHidden=1, and item requests then leave out
	/// useSuggester.
	/// </summary>
	public static bool IncludeHidden = false;

	/// <summary>
	/// Masterpiece ids already placed since the last ClearContent. A repeated id is logged as a
	/// duplicate, but its cell is still created.
	/// </summary>
	private readonly HashSet<int> shownMasterIds = new HashSet<int>();
	/// <summary>
	/// The current result list. A new search replaces it, and an extra page is appended to it in
	/// ExtractShoppingItems.
	/// </summary>
	private List<ShoppingItem> shoppingItems = new List<ShoppingItem>();
	/// <summary>
	/// Its IsVerbose flag gates most of the request and response logging below.
	/// </summary>
	static public               DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);

	private void Awake() {
		NativeWrapper.InitializeNativeCallbacksAndAudioIfNeeded();
	}

	private bool ShopResolutionIsPortrait = true;
	/// <summary>
	/// The 1-based page sent as "page". A non-extra fetch resets it to 1, and Update and
	/// DownloadPages advance it before an extra fetch. OnInternetNotAvailable steps it back when an
	/// extra download is cut off.
	/// </summary>
	private int currentPage = 1;
	/// <summary>
	/// Set in OnOpened; OnClosed reports the difference from Time.time as the session length.
	/// </summary>
	private float shopSessionStartTime;

	#region Initalization

	/// <summary>
	/// Clears the grid first, so an empty panel with a fresh DownloadMoreTxt exists even when the
	/// user is not logged in. The first page loads only when no redirect to the Search page is
	/// pending; otherwise the loading is left to a later opening.
	/// </summary>
	private void Start()
	{
		ClearContent();

		if (PlayerPrefs.GetInt("UserLoggedIn") != 1 || PlayerPrefs.GetInt("IsConfigurationInProcess") == 1)
			return;

		FiltersManager.FetchFilters(false);
		if (state == SearchState.Empty && PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage != ShopStateBehaviour.ShopPage.Search)
			StartCoroutineIfInternetAvailable(GetItems, false);
	}

	/// <summary>
	/// Stops the page fetch and sets its handle to null, so a later check sees no fetch running.
	/// </summary>
	public void StopGettingItemsCoroutine() {
		if (ItemsGettingCoroutine != null)
		{
			StopCoroutine(ItemsGettingCoroutine);
			ItemsGettingCoroutine = null;
		}
	}

	/// <summary>
	/// Hides LocalPreloader even when no creation coroutine was running.
	/// </summary>
	public void StopCreatingCoroutine() {
		if (ShopItemsCreationCoroutine != null)
		{
			StopCoroutine(ShopItemsCreationCoroutine);
			ShopItemsCreationCoroutine = null;
		}

		LocalPreloader.gameObject.SetActive(false);
	}

	/// <summary>
	/// ReloadShop calls this with false to return to the All tab before it searches.
	/// </summary>
	public void SetCollectionsOnlyTab(bool state)
	{
		if (state != CollectionsOnlyToggle.IsOn)
		{
			CollectionsOnlyToggle.IsOn = state;
		}
	}

	/// <summary>
	/// Returns "All" or "Collections" from the toggle, the same labels ReportSongOpenFromShop sends
	/// as its Section.
	/// </summary>
	public string GetSearchTabId()
	{
		if (!CollectionsOnlyToggle.IsOn)
			return "All";

		return "Collections";
	}

	/// <summary>
	/// Open panel when other panel is closed.
	/// </summary>
	public override void OnOpened()
	{
		// Checked before base.OnOpened, so the open event and LastOpenedTab are recorded only when
		// the panel was closed. The counter below is added on every call, including the call
		// ReloadShop makes.
		if (!IsOpened)
		{
			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SearchOpen);
			PersistentSingletonPrefab<ShopStateBehaviour>.Instance.LastOpenedTab = UILocation.Search;
		}

		base.OnOpened();

		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.AddCounterToUserProperty(MixPanelEvents.NumberOfOpenSearch);

		navigationBar.HighlightTab(NavigationBarBehaviour.NavigationTab.Search);

		// This block runs before the login check, so the offline blocker follows connectivity even
		// for a user who is not logged in.
		if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
			BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.NoInternetBlocker);
		else
			BasicObjects.Instance.ScreenManager.OpenPanelAsSecond(BasicObjects.Instance.ScreenManager.NoInternetBlocker, false);

		if (PlayerPrefs.GetInt("UserLoggedIn") != 1 || PlayerPrefs.GetInt("IsConfigurationInProcess") == 1)
			return;

		ExternalAnalyticsManagerBehaviour.CrashlyticsLog("Opened Shop");

		shopSessionStartTime = Time.time;
		// With -1, LateUpdate sees a different viewport height on its next run.
		lastViewportHeight = -1;

		UpdateGoPremiumButtonVisibility();
		// Passing true for both flags makes UpdateLayout recompute the grid parameters and re-lay
		// existing cells.
		UpdateLayout(true, true);

		// A pending saved tab is restored first. Otherwise a fresh search starts only when nothing
		// has been loaded (state Empty, for example after ReloadShop went offline or a request
		// failed) and auto-search is on. ReloadShop is passed isFromOnOpen true so it does not
		// call OnOpened again.
		if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectShopTab != SearchTab.None)
			StartCoroutine(RestoreShopState());
		else if (state == SearchState.Empty && IsAutoSearching)
			ReloadShop(true, true);

		BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
		bannersGettingCoroutine = StartCoroutine(GetBannersCoroutine()); // the shown panel's banners, for the shop instrument
		UpdateStorePrices();
		StartCoroutine(UpdateWishlistVisibility());
	}

	public void GoToTop()
	{
		// In a vertical ScrollRect, a normalized position of 1 is the top of the content.
		SongsScroll.Scroll.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Close panel. Next opening panel is underneath.
	/// </summary>
	public override void OnClosed()
	{
		base.OnClosed();

		// Stops a pending debounced keyword search, so it cannot apply a keyword after the panel
		// has closed.
		if (searchCoroutine != null)
			StopCoroutine(searchCoroutine);

		// The closing stops a search on its way too: the next opening makes it again.
		if (state == SearchState.GettingRequest)
			state = SearchState.Empty;

		var showEvent = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
		// The session length in seconds, written with the invariant culture: opened at 12.5 and
		// closed at 40 gives "27.5".
		var sessionTime = (Time.time - shopSessionStartTime).ToString(CultureInfo.InvariantCulture);
		var showData = new Dictionary<string, string>
		{
			{"Shop Session Time", sessionTime},
		};
		showEvent.TrackEvent(MixPanelEvents.ShopClosed, showData);

		PreviewPlayerBehaviour.Stop();
		PersistentSingletonPrefab<DownloadManager>.Instance.MinCacheSize = -1;
	}

	/// <summary>
	/// A tab change runs a new search only while auto-search is on.
	/// </summary>
	public void OnCollectionsToggled()
	{
		if (IsAutoSearching)
		{
			OnSearchClick();
		}
	}

	#endregion

	#region Downolad songs

	/// <summary>
	/// When called from outside OnOpened, this goes on to call OnOpened after reloading.
	/// </summary>
	public void ReloadShop(bool isHardRelaod = true) {
		ReloadShop(isHardRelaod, false);
	}

	/// <summary>
	/// Stops the page fetch and clears the grid. ClearContent does nothing while IsDownloadingExtra
	/// is set.
	/// </summary>
	public void ReloadShop(bool isHardRelaod, bool isFromOnOpen) {
		StopAllGettingSongsCoroutines();
		ClearContent();

		// When the panel is inactive or offline, the state is reset to Empty so the next OnOpened
		// performs the reload; a hard reload's filters count as not loaded until they are fetched
		// again (at that opening or once online), so keys given meanwhile wait for them.
		if (!gameObject.activeInHierarchy || !PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
		{
			state = SearchState.Empty;
			if (isHardRelaod)
				FiltersManager.FiltersLoaded = false;
			return;
		}

		// A hard reload resets every filter and forces a filter fetch before the search below.
		if (isHardRelaod)
		{
			FiltersManager.ResetAllFilters();
			DownloadBannersAndFilters(true);
		}

		SetCollectionsOnlyTab(false);
		// OnSearchClick clears IsDownloadingExtra and starts the first page with the current
		// filters.
		OnSearchClick();

		// The hard reload calls SoftClear on the saved shop state only after the new search has
		// started.
		if (isHardRelaod)
			PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SoftClear();

		// OnOpened refreshes analytics, the layout, banners, prices and the wishlist. It finds
		// state no longer Empty, so it does not search again.
		if (!isFromOnOpen)
			OnOpened();
	}

	#endregion

	public void UpdateHeaderElements()
	{
		// Runs the wishlist check as a coroutine, because it may wait for a network request.
		StartCoroutine(UpdateWishlistVisibility());
	}

	/// <summary>
	/// Check if user has songs in the wish list
	/// </summary>
	private IEnumerator UpdateWishlistVisibility()
	{
		// Stays false without an active subscription, so the wishlist button is shown in that
		// case.
		var isEmpty = false;

		if (WishlistButton != null)
		{
			if (AccessManager.Instance.Subscription.IsSubscriptionActive)
			{
				// IsWishlistEmpty is a static nullable shared with WishlistMenuBehaviour: null
				// means not yet known. Only then is the server asked, with the button hidden while
				// the request runs.
				if (WishlistMenuBehaviour.IsWishlistEmpty == null)
				{
					WishlistButton.gameObject.SetActive(false);
					UpdateGoPremiumButtonVisibility();

					// Send request
					var form = new WWWForm();
					form.AddField("action", "iGetWishlist");
					form.AddField("email", PlayerPrefs.GetString("UserEmail"));
					form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

					MelvotraRequest tr = new MelvotraRequest(this, form, "", 35, "iGetWishlist");
					yield return tr.coroutine;

					// On failure the coroutine ends with the button hidden and IsWishlistEmpty
					// still null, so the next call asks the server again.
					if (tr.Result != UnityWebRequest.Result.Success)
					{
						if (debug.IsVerbose)
							Debug.LogError("UpdateWishlistVisibility iGetWishlist \n" + tr.Error);

						yield break;
					}

					if (debug.IsVerbose)
						Debug.Log("UpdateWishlistVisibility iGetWishlist \n" + tr.Response);

					var resultJson = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));

					var status = resultJson[0].n;

					// The wishlist counts as empty unless the status at index 0 is 1 and index 1
					// holds a non-empty list.
					WishlistMenuBehaviour.IsWishlistEmpty = status != 1 || resultJson[1].list == null || !(resultJson[1].list.Count > 0);
				}

				// A still-unknown value (null) is treated as not empty.
				isEmpty = WishlistMenuBehaviour.IsWishlistEmpty != null && WishlistMenuBehaviour.IsWishlistEmpty.Value;
			}

			WishlistButton.gameObject.SetActive(!isEmpty);
		}

		UpdateGoPremiumButtonVisibility();
	}

	/// <summary>
	/// Clears the wishlist flag on the first shopping item with a matching SongId only, then stops.
	/// </summary>
	public void OnRemovedFromWishlist(int songId)
	{
		foreach (var shoppingItem in shoppingItems)
		{
			if (shoppingItem.SongId == songId)
			{
				shoppingItem.IsInWishlist = false;
				break;
			}
		}
	}

	public void OnShopSearchValueChanged()
	{
		// Skips a keyword of exactly one character and a keyword equal to the last one searched.
		// Typing "a" starts nothing, "ab" starts a search, and "ab" again starts nothing.
		if (!(FiltersManager.GetKeywordFilter().Length == 1) && LastSolrFetch != FiltersManager.GetKeywordFilter())
		{
			OnSearchClick();
		}
	}

	public void UpdateGoPremiumButtonVisibility()
	{
		var show = !AccessManager.Instance.Subscription.IsPaidSubscription;

		if (GoPremiumButton != null)
			GoPremiumButton.gameObject.SetActive(show);
	}

	[ContextMenu("UpdateLayout")]
	public override void UpdateLayout(bool hasResolutionChanged = false, bool hasOrientationChanged = false) {
		base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

		CollectionsOnlyToggle.gameObject.SetActive(BasicObjects.Instance.SettingsManager.GetShopInstrumentId() != InstrumentDataConverter.BandID && BasicObjects.Instance.SettingsManager.GetShopInstrumentId() != 0);
		Header.UpdateLayout();
		SearchInput.SetTextWithoutNotify(FiltersManager.GetKeywordFilter());

		// Sets the scroll view's top edge to the header's bottom: the header's top offset minus
		// its height.
		SongsScroll.GetRectTransform().offsetMax = new Vector2(SongsScroll.GetRectTransform().offsetMax.x, Header.GetRectTransform().offsetMax.y - Header.GetRectTransform().rect.height);

		// After a resolution change, the cell prefab choice, spacing and scale are recomputed with
		// filters counted, and the cells already added are laid out again.
		if (hasResolutionChanged)
		{
			UpdateGridParametersAndGetCellPrefab(false);
			CustomGrid.UpdateAddedCells();
		}
	}

	public void UpdateGridSize() {
		CustomGrid.FitGridSize();
	}

	/// <summary>
	/// Starts new coroutine if internet is available.
	/// </summary>
	public void StartSelectedLoadingCoroutine(bool forceReload = false) {
		if (forceReload)
		{
			StopAllGettingSongsCoroutines();
			isKeepingPreloader = false;
			LocalPreloader.gameObject.SetActive(false);
		}


		if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
			return;

		StartCoroutineIfInternetAvailable(GetItems, false);
	}

	public void UpdateStorePrices()
	{
		// Items whose cell has not been created yet are skipped.
		foreach (var item in shoppingItems)
		{
			if (item.ShoppingItemBeh != null)
				item.ShoppingItemBeh.UpdatePrice();
		}

		BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
	}

	/// <summary>
	/// Returns null when offline, so callers cannot tell an unstarted coroutine from a finished one
	/// by the handle alone.
	/// </summary>
	private Coroutine StartCoroutineIfInternetAvailable(Func<IEnumerator> coroutine) {
		if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable) {
			LocalPreloader.gameObject.SetActive(true);
			return StartCoroutine(coroutine());
		}

		return null;
	}

	/// <summary>
	/// The only place that sets ItemsGettingCoroutine.
	/// </summary>
	private void StartCoroutineIfInternetAvailable(Func<bool, IEnumerator> coroutine, bool value) {
		if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable) {
			LocalPreloader.gameObject.SetActive(true);
			ItemsGettingCoroutine = StartCoroutine(coroutine(value));
		}
	}

	private bool CheckConnection()
	{
		// When online, this opens MainPreloader as a side effect before returning true.
		if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
		{
			BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
			return true;
		}

		return false;
	}

	private bool CheckIfFiltersAreEmpty(bool ignoreFilter) {
		// A keyword shorter than two characters counts as no keyword.
		bool isSearchFilterEmpty = string.IsNullOrEmpty(FiltersManager.GetKeywordFilter()) || FiltersManager.GetKeywordFilter().Length < 2;
		// && binds tighter than ||, so ignoreFilter alone makes the result true. With no selected
		// filters, keyword "a" gives true (grid layout), "ab" gives false (list layout), and any
		// selected filter gives false.
		if (FiltersManager.SelectedFilters.Count == 0 && isSearchFilterEmpty || ignoreFilter)
			return true;

		return false;
	}

	IEnumerator GetItems(bool isIgnoreFilter) {
		// Fetches a single page; this is the Func<bool, IEnumerator> handed to
		// StartCoroutineIfInternetAvailable.
		return GetTabItemsCoroutine(1, isIgnoreFilter);
	}

	IEnumerator GetTabItemsCoroutine(int pagesNumber = 1, bool isIgnoringFilter = false)
	{
		// Set before the auth-token check, so Update starts no paging from this point on.
		state = SearchState.GettingRequest;
		SearchTab tab = CollectionsOnlyToggle.IsOn ? SearchTab.CollectionsOnly : SearchTab.All;

		if (PlayerPrefs.GetString("AuthToken", "") == "")
			yield break;

		// An extra fetch keeps the page number its caller already advanced; any other fetch
		// restarts at page 1.
		if (!IsDownloadingExtra)
			currentPage = 1;

		// When cache validation returns Deriavate, the network is asked first for every page, and
		// the primary cache serves only as a fallback.
		bool hasPrimaryCache = PersistentSingletonPrefab<ShopStateBehaviour>.Instance.CheckIfCacheIsValid(GetFilterState(isIgnoringFilter), tab, false) == ShopStateBehaviour.ValidationResult.Deriavate;
		JSONObject[] jsonObjects = new JSONObject[pagesNumber];
		for (int i = 0; i < pagesNumber; i++)
		{
			string responseJson = PersistentSingletonPrefab<ShopStateBehaviour>.Instance.GetCachedPage(tab, currentPage, false);
			JSONObject tabItems = null;

			// The network is used when the primary cache applies, when no page is cached for this
			// tab and page, or while a deep-link post id is waiting to be searched.
			if (hasPrimaryCache || string.IsNullOrEmpty(responseJson) || !string.IsNullOrWhiteSpace(ShopBehaviour.DeepLinkPostIdToSarch))
			{
				MelvotraRequest tr = GetRequest();

				// Polls the request each frame and requests a render, so frames keep running while
				// it waits.
				while (tr.Result == UnityWebRequest.Result.InProgress) {
					BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
					yield return null;
				}

				if (tr.Result != UnityWebRequest.Result.Success)
				{
					Debug.LogError("GetTabItemsCoroutine tr.www.error = " + tr.Error);
					// A failed request ends the coroutine before ExtractShoppingItems runs, so no
					// items are rebuilt; the state goes back to Empty, so the next opening searches again.
					state = SearchState.Empty;
					yield break;
				}

				if (debug.IsVerbose)
					Debug.Log("Got " + tab + " tab items from request. Page " + currentPage + "\n" + CustomDebug.Truncate(tr.Response));
				responseJson = DownloadManager.FixCharacterEncoding(tr.Response);

				// Null for a response that is not a JSON object or whose index 1 is not a
				// non-empty array.
				tabItems = CheckIfValidItems(responseJson);

				if (tabItems != null)
				{
					// Only a response with at least one item is validated with the last argument
					// true and stored as this tab and page's cached page.
					PersistentSingletonPrefab<ShopStateBehaviour>.Instance.CheckIfCacheIsValid(GetFilterState(isIgnoringFilter), tab, true);
					PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SetCachedPage(tab, currentPage, responseJson);
				}
				else if (hasPrimaryCache)
				{
					responseJson = PersistentSingletonPrefab<ShopStateBehaviour>.Instance.GetCachedPage(tab, currentPage, true);
					tabItems = new JSONObject(responseJson);

					if (debug.IsVerbose)
						Debug.Log("Using prime cache:\n" + CustomDebug.Truncate(responseJson));
				}

				tr.Dispose();
			}
			else
			{
				if (debug.IsVerbose)
					Debug.Log("Got " + tab + " items from cache. Page " + currentPage + "\n" + CustomDebug.Truncate(responseJson));

				if (string.IsNullOrEmpty(responseJson))
				{
					Debug.LogWarning("Cached json response is empty");
				}
				else
				{
					tabItems = new JSONObject(responseJson);
				}
			}

			// A page with items hides the no-results text and clears the deep-link id, so only the
			// first page's request carries postId.
			if (tabItems != null)
			{
				if (NoResultsFoundTxt != null)
					NoResultsFoundTxt.SetActive(false);

				jsonObjects[i]  = tabItems;

				if (ShopBehaviour.DeepLinkPostIdToSarch != "")
				{
					ShopBehaviour.DeepLinkPostIdToSarch = "";
				}
			}

			currentPage++;
		}
		// The loop leaves currentPage one past the last page fetched. Restoring three pages from
		// page 1 fetches pages 1, 2 and 3, and currentPage ends at 3.
		currentPage--;
		// Every fetched page is handed over in one call, so the cells for all of them are built in
		// one pass.
		ExtractShoppingItems(jsonObjects, isIgnoringFilter, BasicObjects.Instance.SettingsManager.GetShopInstrumentId().ToString());
	}

	private JSONObject CheckIfValidItems(string json)
	{
		JSONObject tabItemJson = new JSONObject(json);

		// Index 1 of the object is expected to hold the result array.
		if (tabItemJson.type != JSONObject.Type.OBJECT)
		{
			return null;
		}

		JSONObject masterpieces = tabItemJson[1];
		if (masterpieces.type == JSONObject.Type.ARRAY && masterpieces.list.Count > 0)
		{
			return tabItemJson;
		}
		return null;
	}

	private MelvotraRequest GetRequest(bool ignoreFilter = false)
	{
		// Builds the search form from the shop instrument, the tab toggle and the current filters.
		int instrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
		// Send request

		var state = GetFilterState(ignoreFilter);
		// The local `state` is the filter snapshot and shadows the search-state field within this
		// method.
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.CheckIfCacheIsValid(state, CollectionsOnlyToggle.IsOn ? SearchTab.CollectionsOnly : SearchTab.All, false);

		string action;
		// Instrument 0 searches across all instruments; otherwise the toggle chooses between
		// collections and masters.
		if (BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == 0)
			action = "CrossInstrumentSearch";
		else if (CollectionsOnlyToggle.IsOn)
			action = "iGetQuickCollections";
		else
			action = "iGetQuickMasters";

		var form = new MelvotraWWWForm(action);

		// includeHidden takes precedence; useSuggester is never sent with CrossInstrumentSearch.
		if (IncludeHidden)
			form.AddField("includeHidden", 1);
		else if (action != "CrossInstrumentSearch")
			form.AddField("useSuggester", 1);

		form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
		form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());

		// Instrument-specific fields are sent only when an instrument is chosen. subInstrumentId
		// is added only for instruments that have one.
		if (BasicObjects.Instance.SettingsManager.GetShopInstrumentId() != 0)
		{
			form.AddField("instrument", BasicObjects.Instance.SettingsManager.GetShopInstrumentId());

   			if (InstrumentDataConverter.InstrumentHasSubInstrument(instrumentId))
                form.AddField("subInstrumentId", BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId());

   			form.AddField("includeBundles", 1);
		}

		form.AddField("take", SongsToTake);
		// Time.time is sent as an invariant-culture string, for example "12.5".
		form.AddField("time", Time.time.ToString(CultureInfo.InvariantCulture));
		form.AddField("page", currentPage);

		// Requests made with the test analytics token are marked with testFlight=1.
		if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
		{
			form.AddField("testFlight", 1);
		}

		if (action != "iGetQuickNewMasters")
		{
			// For cross-instrument search, the chosen instruments are sent as JSON, or as an empty
			// string when filters are ignored.
			if (BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == 0)
            {
                var instruments = "";

                if (!ignoreFilter)
                    instruments = FiltersManager.GetSelectedInstrumentsJson().ToString();

                form.AddField("instruments", instruments);
            }

			// With ignoreFilter, each filter field is still sent, but empty.
			form.AddField("keywords", ignoreFilter ? "" : FiltersManager.GetKeywordFilter());
			form.AddField("composer", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.Composers));
			form.AddField("style", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.MusicStyles));
			form.AddField("is_originals_only", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.OriginalComposition));
			form.AddField("level", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.Difficulty));
			form.AddField("type", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.Accompaniments));
			form.AddField("features", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.TomFilters));
			form.AddField("duration", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.Duration));
			form.AddField("tempo", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.Tempo));
			form.AddField("fifths", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.Key));
			form.AddField("tags", ignoreFilter ? "" : FiltersManager.GetSelectedKeysString(FilterType.Tag));

			// The deep-link post id is sent until a page containing items clears it in
			// GetTabItemsCoroutine.
			if (ShopBehaviour.DeepLinkPostIdToSarch != "")
				form.AddField("postId", ShopBehaviour.DeepLinkPostIdToSarch);
		}

		if (debug.IsVerbose)
			Debug.Log(form.Serialize());

		return new MelvotraRequest(this, form.Form, "", 25, "Search request");
	}

	void ExtractShoppingItems(string json, bool isIgnoringFilters, string instrumentId)
	{
		// Wraps the single JSON string as a one-page array.
		ExtractShoppingItems(new [] { new JSONObject(json) }, isIgnoringFilters, instrumentId);
	}

	private void ExtractShoppingItems(string[] jsonPages, bool isIgnoringFilters, string instrumentId)
	{
		// Parses each page string and forwards the pages as JSONObjects.
		ExtractShoppingItems(jsonPages.Select(page => new JSONObject(page)).ToArray(), isIgnoringFilters, instrumentId);
	}

	private void ExtractShoppingItems(JSONObject[] jsonObjects, bool isIgnoringFilters, string instrumentId)
	{
		// A creation still running is stopped, so only one coroutine builds cells into the grid at
		// a time.
		if (state == SearchState.CreatingItems && ShopItemsCreationCoroutine != null)
			StopCoroutine(ShopItemsCreationCoroutine);

		var newShoppingItems = new List<ShoppingItem>();

		var currentInstrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId().ToString();

		// A new search empties the download list, while an extra page keeps it.
		if (!IsDownloadingExtra)
			PersistentSingletonPrefab<DownloadManager>.Instance.ClearDownloadList();

		string json = "";
		for (var i = 0; i < jsonObjects.Length; i++)
		{
            var jsonObject = jsonObjects[i];

			// Pages that are null, not an object, not status 1 at index 0, or without an array at
			// index 1 are skipped. The remaining pages still count.
			if (jsonObject == null)
			{
				Debug.Log("Empty json");
				continue;
			}

			if (jsonObject.type != JSONObject.Type.OBJECT)
			{
				Debug.Log("wrong type 7: " + json);
				continue;
			}

			var status = jsonObject.list[0].n;
			if (status != 1)
			{
				Debug.Log("Wrong status");
				continue;
			}

			JSONObject jsonSongItems = jsonObject.list[1];

			if (jsonSongItems.type != JSONObject.Type.ARRAY)
			{
				Debug.Log("wrong type 8");
				continue;
			}
			int nullCounter = 0;
			foreach (JSONObject songJson in jsonSongItems.list)
			{
				// An entry that cannot be turned into an item is reported to analytics with the id
				// at its index 0 and counted, but it adds no cell.
				ShoppingItem shoppingItem = ShoppingItem.FromIQuickMasterpiece(songJson, instrumentId);

				if (shoppingItem == null)
				{
					PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SongUnavailable,
						new Dictionary<string, string>
						{
							{"Song ID", songJson.list[0].str},
						});

					Debug.Log("ShopMenuBehaviour: Cannot Extract song id: " + songJson.list[0].str);
					Debug.Log("ShopMenuBehaviour: " + songJson);
					nullCounter++;
				}
				else
				{
					newShoppingItems.Add(shoppingItem);

					// In extra mode each new item is appended to shoppingItems at once.
					// extraShoppingItems below receives only the new ones, for the cell builder.
					if (IsDownloadingExtra)
                    { 
						shoppingItems.Add(shoppingItem);
                    }
				}
			}
		}

		// The count covers all pages in this call. A 50-item page allows more paging; a final page
		// of 7 items stops it.
		if (newShoppingItems.Count < 10)
			CanDownloadMore = false;
		else
			CanDownloadMore = true;

		if (IsDownloadingExtra)
			extraShoppingItems = newShoppingItems;
		else
			shoppingItems = newShoppingItems;

		if (!isKeepingPreloader)
			LocalPreloader.gameObject.SetActive(false);

		// The cells are built over later frames; the state moves to CreatingItems there, not here.
		ShopItemsCreationCoroutine = StartCoroutine(CreateShoppingItemsCoroutine(isIgnoringFilters));
		newShoppingItems = null;
	}

	private ShoppingItemBehaviour UpdateGridParametersAndGetCellPrefab(bool isIgnoringFilters)
	{
		// Grid layout applies when CheckIfFiltersAreEmpty is true, and list layout otherwise.
		var simpleFilters = CheckIfFiltersAreEmpty(isIgnoringFilters);

		var prefab = simpleFilters ? ShoppingItemPrefabGrid : ShoppingItemPrefabList;

		CustomGrid.padding = simpleFilters ? PaddingsGrid : PaddingsList;
		CustomGrid.spacing = simpleFilters ? SpacingsGridPortrait : SpacingsList;
		CustomGrid.cellScale = simpleFilters ? ScaleGridPortrait : 1f;

		// Only non-phone devices in landscape swap in the landscape grid spacing and scale; list
		// layout is unaffected.
		if (!SETTINGS.PhoneMode)
		{
			if (simpleFilters && !ScreenManager.DeviceIsPortrait())
			{
				CustomGrid.spacing = SpacingsGridLandscape;
				CustomGrid.cellScale = ScaleGridLandscape;
			}
		}

		// The cell size is taken from the chosen prefab's rect. List cells also stretch across the
		// grid.
		CustomGrid.cellSize = prefab.GetRectTransform().rect.size;
		CustomGrid.isStretching = !simpleFilters;

		return prefab;
	}

	IEnumerator CreateShoppingItemsCoroutine(bool isIgnoringFilters)
	{
		// Used for the verbose build-time log at the end.
		float startTime = Time.time;

		BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
		yield return null;

		// Set after the first yielded frame, so the state is not yet CreatingItems during that
		// frame.
		state = SearchState.CreatingItems;
		int counter = 0;

		{
			// A normal search builds shoppingItems; an extra page builds only extraShoppingItems.
			var itemsToCreate = shoppingItems;

			if (IsDownloadingExtra)
				itemsToCreate = extraShoppingItems;

			UpdateGridSize();

			if (!SETTINGS.IOS_DEVICE_NEW)
				yield return null;

			int numberOfItemsToCreatePerFrame = SETTINGS.IOS_DEVICE_NEW ? NumberOfItemsToCreatePerFrameAdvanced : NumberOfItemsToCreatePerFrameBasic;

			var prefab = UpdateGridParametersAndGetCellPrefab(isIgnoringFilters);

			// ClearContent returns at once in extra mode, so the new cells are added after the
			// existing ones rather than replacing them.
			ClearContent();

			List<ShoppingItemBehaviour> shoppingItemsToSet = new List<ShoppingItemBehaviour>();

			if (itemsToCreate != null)
            {
				for (int i = 0; i < itemsToCreate.Count; i++)
                {
					counter++;

					// A repeated masterpiece id is only logged; its cell is still created and
					// counted.
					if (shownMasterIds.Contains(itemsToCreate[i].MasterpieceId))
                    {
						Debug.LogWarning("Duplicate song id = " + itemsToCreate[i].MasterpieceId);
					}
					else
						shownMasterIds.Add(itemsToCreate[i].MasterpieceId);

					ShoppingItemBehaviour si = Instantiate(prefab, CustomGrid.transform);

					// The horizontal anchors are pinned to the left edge and the width set to the
					// cell width, so the grid positions each cell by its own size.
					si.GetRectTransform().anchorMin = new Vector2(0, si.GetRectTransform().anchorMin.y);	
					si.GetRectTransform().anchorMax = new Vector2(0, si.GetRectTransform().anchorMax.y);	
					si.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CustomGrid.cellSize.x);

					itemsToCreate[i].ShoppingItemBeh = si;
					shoppingItemsToSet.Add(si);

					// The loop yields after every full batch. With 50 per frame, it yields at i =
					// 50, 100 and so on, never at 0.
					if (i % numberOfItemsToCreatePerFrame == 0 && i != 0)
						yield return null;
				}

				// Cells are filled with their items from last to first, with the same per-frame
				// batching.
				for (int i=itemsToCreate.Count-1; i>=0; i--)
                {
					shoppingItemsToSet[i].Set(itemsToCreate[i]);
					if (i % numberOfItemsToCreatePerFrame == 0 && i != 0)
						yield return null;
				}
			}

			CustomGrid.AddCells(shoppingItemsToSet.Select(si => si.GetComponent<RectTransform>()).ToArray());
			shoppingItemsToSet.Clear();
		}
		// Cleared after the cells are built, so the next build of a normal search uses
		// shoppingItems again.
		extraShoppingItems = null;

		BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
		// Waits until unused assets have been unloaded before the final layout steps.
		yield return Resources.UnloadUnusedAssets();
		BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

		if (NoResultsFoundTxt != null)
		{
			// The no-results text shows only when a normal search built zero cells; an empty extra
			// page leaves it hidden.
			if (counter == 0 && !IsDownloadingExtra)
				NoResultsFoundTxt.SetActive(true);
			else
				NoResultsFoundTxt.SetActive(false);
		}

		// Clearing the extra flag lets Update start the next page.
		if (IsDownloadingExtra)
            IsDownloadingExtra = false;

		DownloadMoreTxt.SetActive(CanDownloadMore);

		if (!SETTINGS.IOS_DEVICE_NEW)
			yield return null;

		RectTransform dmt = DownloadMoreTxt.GetComponent<RectTransform>();
		// Places the text just below the grid: a grid height of 2400 gives y = -2400, or -2410 on
		// a phone.
		float x = -CustomGrid.GetComponent<RectTransform>().sizeDelta.y - (SETTINGS.PhoneMode ? 10 : 0);
		dmt.anchoredPosition3D = new Vector3(0, x, 0);
		DownloadMoreTxt.GetComponent<Text>().text = VOCABULARY.PullUpToLoadMore.Get();
		
		SongsScroll.UpdateViewItems(false);

		if (debug.IsVerbose)
			Debug.Log("Page Created: " + (Time.time - startTime) + "s");

		// Reached only when the coroutine runs to the end. DownloadPages and DownloadPagesAtOnce
		// wait for this value or for Empty.
		state = SearchState.CreationComplete;
	}
	#region IInternetSensible

	public void OnInternetAvailable()
	{
		if (!gameObject.activeInHierarchy)
			return;

		// Fetches filters, without forcing.
		DownloadBannersAndFilters();

		// Reloads only when the grid holds no cells, so results already shown are kept once the
		// connection returns.
		if (CustomGrid.CellCount < 1)
		{
			Debug.Log("ShopMenuBehaviour: OnInternetAvailable");

			StartSelectedLoadingCoroutine(true);
		}

		UpdateStorePrices();
	}

	public void OnInternetNotAvailable()
	{
		if (!gameObject.activeInHierarchy)
			return;

		// Stops every coroutine on this behaviour, including banner and wishlist fetches, not only
		// the page fetch.
		StopAllCoroutines();

		BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
		LocalPreloader.gameObject.SetActive(false);

		if (!IsDownloadingExtra)
		{
			if (CustomGrid.CellCount < 1 && NoResultsFoundTxt != null)
				NoResultsFoundTxt.SetActive(false);
		}
		else
		{
			// An interrupted extra download is rolled back: the flag is cleared and the page
			// number stepped back, so the next pull requests the same page again.
			IsDownloadingExtra = false;
			currentPage--;
		}

		UpdateStorePrices();
	}

	#endregion

	public void RemoveBlankSpacesForShoppingItems()
	{
		// A call while a reset is under way is ignored.
		if (!ResettingShoppingItems)
			StartCoroutine(ResetShoppingItemsCoroutine());
	}

	IEnumerator ResetShoppingItemsCoroutine()
	{
		if (debug.IsVerbose)
			Debug.Log("Started restore");

		ResettingShoppingItems = true;

		// With fewer than 10 cells, paging is turned off and the download-more text hidden.
		if (CustomGrid.CellCount < 10)
		{
			CanDownloadMore = false;
			DownloadMoreTxt.SetActive(false);
		}

		CustomGrid.UpdateAddedCells();

		// The flag stays set until the end of the frame, which keeps Update from paging during the
		// re-layout.
		yield return new WaitForEndOfFrame();
		ResettingShoppingItems = false;
	}

	/// <summary>
	/// Moves a tenth of the distance per frame for seven frames, then sets the end. From 1 to 0.5
	/// it passes 1, 0.95, … 0.7 and then jumps to 0.5.
	/// </summary>
	private IEnumerator ScrollRectToCoroutine(float targetNormalizedPosition)
	{
		var start = SongsScroll.Scroll.verticalNormalizedPosition;
		var end = targetNormalizedPosition;

		for (var i = 0; i < 7; i++)
		{
			SongsScroll.Scroll.verticalNormalizedPosition = start + (end - start) / 10 * i;
			yield return null;
		}

		SongsScroll.Scroll.verticalNormalizedPosition = end;
	}

	private void ScrollOneTime(bool up)
	{
		// One step is one viewport height as a share of the content height: a viewport of 800 over
		// content of 4000 gives 0.2. Content that fits in the viewport gives 1 or more, and
		// nothing scrolls.
		var scrollStep = SongsScroll.Scroll.viewport.rect.height / SongsScroll.Scroll.content.rect.height;
		if (scrollStep >= 1)
			return;

		if (!up) scrollStep *= -1;

		var targetNormalizedPosition = SongsScroll.Scroll.verticalNormalizedPosition + scrollStep;
		// The target may overshoot [0, 1] by a tenth of a step. From 0.1 downward with step 0.2 it
		// becomes -0.02, and a position below 0 lets Update start the next page.
		targetNormalizedPosition = Mathf.Clamp(targetNormalizedPosition, -Mathf.Abs(scrollStep) / 10, 1 + Mathf.Abs(scrollStep) / 10);

		StartCoroutine(ScrollRectToCoroutine(targetNormalizedPosition));
	}

	private void TrackKeyboard()
	{
		// Arrow keys scroll on release. Ctrl with L or F on release focuses the search field.
		if (Input.GetKeyUp(KeyCode.UpArrow))
			ScrollOneTime(true);

		if (Input.GetKeyUp(KeyCode.DownArrow))
			ScrollOneTime(false);

		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
		{
			if (Input.GetKeyUp(KeyCode.L) || Input.GetKeyUp(KeyCode.F))
			{
				SearchInput.Input.Select();
				SearchInput.Input.ActivateInputField();
			}
		}
	}

	void Update()
	{
		// Keyboard shortcuts work only while the panel is open.
		if (IsOpened)
			TrackKeyboard();

		// Pulling past the bottom fetches the next page only when no extra download, request, cell
		// build or reset is running, more pages are allowed, and the device is online.
		if (SongsScroll.Scroll.normalizedPosition.y < -0f && !IsDownloadingExtra && CanDownloadMore && state != SearchState.GettingRequest && state != SearchState.CreatingItems
		    && !ResettingShoppingItems && PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
		{
			IsDownloadingExtra = true;
			currentPage++;
			DownloadExtraSongs();
		}

		// With no cells, the download-more text is left unchanged.
		if (CustomGrid.CellCount == 0)
			return;

		if (IsDownloadingExtra)
		{
			DownloadMoreTxt.GetComponent<Text>().text = VOCABULARY.Loading.Get();
			return;
		}

		DownloadMoreTxt.GetComponent<Text>().text = PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable
			? VOCABULARY.PullUpToLoadMore.Get()
			: VOCABULARY.NoInternetConnection.Get();
	}

	void LateUpdate()
	{
		if (!SETTINGS.PhoneMode)
		{
			// Tracked only on non-phone devices.
			if (lastViewportHeight != SongsScroll.Scroll.viewport.rect.height)
				lastViewportHeight = SongsScroll.Scroll.viewport.rect.height;
		}
	}

	public void ShowContent(bool isShow)
	{
		CustomGrid.gameObject.SetActive(isShow);
	}

	public void OpenFiltersClickHandler()
	{
		BasicObjects.Instance.ScreenManager.OpenPanel(FiltersPanel, _bringToFront: true);
	}

	public void SearchByTag(string tagId, string tagValue)
	{
		// Turns auto-search on, then replaces every filter with the single tag.
		IsAutoSearching = true;
		FiltersManager.ResetAllFilters();
		FiltersManager.SetTagFilter(tagId, tagValue);
	}

	/// <summary>
	/// The pending debounced keyword search; OnClosed and each new keystroke stop it.
	/// </summary>
	private Coroutine searchCoroutine;

	public void OnKeywordValueChangedHandler()
	{
		// A single character is ignored, which matches the one-character rule in
		// OnShopSearchValueChanged.
		if (SearchInput.Input.text != null && SearchInput.Input.text.Length == 1)
		{
			return;
		}

		// Clearing the field applies the empty keyword at once, and the debounced search below
		// still runs again afterwards.
		if (string.IsNullOrEmpty(SearchInput.Input.text))
		{
			ExecuteSearch();
		}

		if (searchCoroutine != null)
			StopCoroutine(searchCoroutine);

		// Each change restarts the delay, so fast typing applies the keyword only once after the
		// last change.
		searchCoroutine = StartCoroutine(ExecuteSearchWithDelay());
	}

	const float searchDelay = 0.5f;

	IEnumerator ExecuteSearchWithDelay()
	{
		// Realtime seconds are not affected by Time.timeScale.
		yield return new WaitForSecondsRealtime(searchDelay);
		ExecuteSearch();
		searchCoroutine = null;
	}

	public void ExecuteSearch()
	{
		// Writes the field's text into FiltersManager as the keyword filter.
		FiltersManager.SetKeywordFilter(SearchInput.Input.text);
	}

	public void ReportSongOpenFromShop(ShoppingItem item)
	{
		// The same tab labels as GetSearchTabId.
		string tab = CollectionsOnlyToggle.IsOn ? "Collections" : "All";

		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SongOpenedFromShop, new Dictionary<string, string>
		{
			{ "Song Name", item.SongName.Get() },
			{ "Song ID", item.SongId.ToString(CultureInfo.InvariantCulture) },
			{ "Free Score", item.IsTrial.ToString(CultureInfo.InvariantCulture) },
			{ "Composer", item.ComposerName.Get() },
			{ "Section", tab },
			{ "Text typed", FiltersManager.GetKeywordFilter() },
			{ "Composer filter", FiltersManager.GetSelectedNamesString(FilterType.Composers) },
			{ "Style filter", FiltersManager.GetSelectedNamesString(FilterType.MusicStyles) },
			{ "Original compositions only filter", FiltersManager.GetSelectedNamesString(FilterType.OriginalComposition) },
			{ "Level filter", FiltersManager.GetSelectedNamesString(FilterType.Difficulty) },
			{ "Accompaniment filter", FiltersManager.GetSelectedNamesString(FilterType.Accompaniments) },
			{ "TomFilter filter", FiltersManager.GetSelectedNamesString(FilterType.TomFilters) },
			{ "Duration filter", FiltersManager.GetSelectedNamesString(FilterType.Duration) },
			{ "Tempo filter", FiltersManager.GetSelectedNamesString(FilterType.Tempo) },
			{ "Key filter", FiltersManager.GetSelectedNamesString(FilterType.Key) },
			{ "Tag filter", FiltersManager.GetSelectedNamesString(FilterType.Tag) }
		});
	}


	public void OnSearchClick()
	{
		// The filter keys are read before anything is reset, for the analytics event below.
		string keyword = FiltersManager.GetKeywordFilter();
		string composersFilter = FiltersManager.GetSelectedKeysString(FilterType.Composers);
		string stylesFilter = FiltersManager.GetSelectedKeysString(FilterType.MusicStyles);
		string originalCompFilter = FiltersManager.GetSelectedKeysString(FilterType.OriginalComposition);
		string difficultyFilter = FiltersManager.GetSelectedKeysString(FilterType.Difficulty);
		string accompanimentFilter = FiltersManager.GetSelectedKeysString(FilterType.Accompaniments);
		string tomFilter = FiltersManager.GetSelectedKeysString(FilterType.TomFilters);
		string durationFilter = FiltersManager.GetSelectedKeysString(FilterType.Duration);
		string tempoFilter = FiltersManager.GetSelectedKeysString(FilterType.Tempo);
		string keyFilter = FiltersManager.GetSelectedKeysString(FilterType.Key);
		string tagFilter = FiltersManager.GetSelectedKeysString(FilterType.Tag);



		// These two steps run even when auto-search is off, so a search in progress is dropped and
		// paging starts over.
		IsDownloadingExtra = false;
		StopAllGettingSongsCoroutines();

		if (!IsAutoSearching)
			return;

		LastSolrFetch = keyword;
		// Echoes the searched keyword into the field without raising its change handlers.
		SearchInput.SetTextWithoutNotify(keyword);

		StartCoroutineIfInternetAvailable(GetItems, false);
		string currentInstrumentName = "";
		currentInstrumentName = InstrumentDataConverter.GetInstrumentName(BasicObjects.Instance.SettingsManager.GetShopInstrumentId(), LANGUAGE_CODE.En);



		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopBrowse, new Dictionary<string, string>
		{
			{ "Text typed", keyword.Replace("\"", "") },
			{ "Composer filter", composersFilter },
			{ "Style filter", stylesFilter },
			{ "Level filter", difficultyFilter },
			{ "Accompaniment filter", accompanimentFilter },
			{ "Instrument", currentInstrumentName == "" ? BasicObjects.Instance.SettingsManager.GetShopInstrumentId().ToString() : currentInstrumentName },
			{ "Composer filter name", FiltersManager.GetSelectedNamesString(FilterType.Composers) },
			{ "Style filter name", FiltersManager.GetSelectedNamesString(FilterType.MusicStyles) },
			{ "Original compositions only filter", FiltersManager.GetSelectedNamesString(FilterType.OriginalComposition) },
			{ "Level filter name", FiltersManager.GetSelectedNamesString(FilterType.Difficulty) },
			{ "Accompaniment filter name", FiltersManager.GetSelectedNamesString(FilterType.Accompaniments) },
			{ "TomFilter filter name", FiltersManager.GetSelectedNamesString(FilterType.TomFilters) },
			{ "Duration filter name", FiltersManager.GetSelectedNamesString(FilterType.Duration) },
			{ "Tempo filter name", FiltersManager.GetSelectedNamesString(FilterType.Tempo) },
			{ "Key filter name", FiltersManager.GetSelectedNamesString(FilterType.Key) },
			{ "Tag filter name", FiltersManager.GetSelectedNamesString(FilterType.Tag) }            
		});
	}

	public void OnBannerClick(BannerBehaviour banner)
	{
		// A redirection URL takes precedence over the banner's filters; the banner analytics event
		// is sent only on the filter path.
		if (!string.IsNullOrEmpty(banner.RedirectionURL))
        {
			BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(banner.RedirectionURL, true);
        }
		else if (banner.Filters != null)
		{
			GetBannerShoppingItems(banner.Filters, banner.PosterInfo, banner.Section);

			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopBanner, new Dictionary<string, string>
			{
				{ "Banner ID", banner.BannerId.ToString(CultureInfo.InvariantCulture) }
			});
		}
	}

	public void OnGoPremiumClick(bool displayFreeTrialIfAvailable = false)
	{
		OnGoPremiumClick(displayFreeTrialIfAvailable, null);
	}

	public void OnGoPremiumClick(bool displayFreeTrialIfAvailable, PurchaseSource source)
	{
		// Without a free-trial offer, the premium purchase flow gets the given source, or a new
		// PurchaseSource when none is given.
		if (displayFreeTrialIfAvailable && AccessManager.Instance.Subscription.IsFreeTrialAvailable())
			BasicObjects.Instance.ScreenManager.OpenPanel(FreeTrialPopup);
		else
			BasicObjects.Instance.ScreenManager.Scores.OnGoPremiumClick(source ?? new PurchaseSource());
	}

	#region Extended list, banners, instruments

	/// <summary>
	/// While true, item fetches append rather than replace, ClearContent does nothing, and Update
	/// starts no further page.
	/// </summary>
	public bool IsDownloadingExtra;

	/// <summary>
	/// Set from the item count of the last extraction and cleared by a reset of fewer than 10
	/// cells.
	/// </summary>
	private bool CanDownloadMore;
	/// <summary>
	/// Holds only the items of the page being appended; the cell builder sets it back to null.
	/// </summary>
	private List<ShoppingItem> extraShoppingItems;

	private void DownloadExtraSongs()
	{
		// Update has already set IsDownloadingExtra and advanced currentPage before calling this.
		StopAllGettingSongsCoroutines();
		StartCoroutineIfInternetAvailable(GetItems, false);
	}

	/// <summary>
	/// Loads pages one after another, each waiting until its cells are built or its request fails.
	/// From the second page on, results are appended because IsDownloadingExtra is set after each
	/// page.
	/// </summary>
	IEnumerator DownloadPages(int pagesNumber)
	{
		StopAllGettingSongsCoroutines();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		for (int i = 0; i < pagesNumber; i++)
		{
			// On the first pass, IsDownloadingExtra is usually false, so GetTabItemsCoroutine
			// resets the page to 1 whatever this increment gave.
			currentPage++;
			yield return StartCoroutine(GetItems(false));

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			// Empty means the request failed, so the loop goes on with the next page instead of
			// waiting forever.
			while (state != SearchState.CreationComplete && state != SearchState.Empty)
				yield return null;

			IsDownloadingExtra = true;
		}
	}

	/// <summary>
	/// Fetches all pages in one request loop and builds them in one pass, then waits until creation
	/// completes or a request fails.
	/// </summary>
	IEnumerator DownloadPagesAtOnce(int pagesNumber)
	{
		StopAllGettingSongsCoroutines();

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Filters are applied (isIgnoringFilter defaults to false), and currentPage restarts at 1
		// unless an extra download is running.
		yield return StartCoroutine(GetTabItemsCoroutine(pagesNumber));

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		while (state != SearchState.CreationComplete && state != SearchState.Empty)
			yield return null;
	}

	public IEnumerator KeepPreloaderActive()
	{
		// Reopens MainPreloader every frame so nothing else can close it while isKeepingPreloader
		// holds; it is closed once the flag drops.
		while (isKeepingPreloader)
		{
			BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, _bringToFront: true);
			yield return null;
		}

		BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
	}

	public void DownloadBannersAndFilters(bool forceUpdate = false)
	{
		// Fetches filters through FiltersManager and passes forceUpdate on.
		BasicObjects.Instance.SettingsManager.GetShopInstrumentId();

		FiltersManager.FetchFilters(forceUpdate);
	}

	public Coroutine bannersGettingCoroutine;
	/// <summary>
	/// gettingBanners is set while a banner fetch runs; bannersReady becomes true after the banners
	/// are parsed or when the instrument has none to fetch.
	/// </summary>
	public bool gettingBanners;
	public bool bannersReady;

	public BannerBehaviour[] Banners;

	IEnumerator GetBannersCoroutine()
	{
		// Without an auth token, neither flag changes and the banners keep their images.
		if (PlayerPrefs.GetString("AuthToken", "") == "")
			yield break;

		gettingBanners = true;
		bannersReady = false;

		for (int i = 0; i < Banners.Length; i++)
		{
			Banners[i].ClearImage();
		}

		int instrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();
		// The music theory instrument gets no banners: the images are cleared and the fetch is
		// marked ready without a request.
		if (instrumentId == InstrumentDataConverter.MusicTheoryID)
		{
			gettingBanners = false;
			bannersReady = true;
			yield break;
		}

		// The last bundle id is stored per instrument under "LastBundleID" plus the id, with 0
		// when none is stored.
		int lastBundleId = PlayerPrefs.GetInt("LastBundleID" + instrumentId, 0);

		MelvotraWWWForm tform = new MelvotraWWWForm("iGetBanners");
		tform.AddField("instrument", instrumentId);
		tform.AddField("lastBandleId", lastBundleId);
		tform.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
		tform.AddField("userLevel", PlayerPrefs.GetString("UserLevelId", "-2"));
		tform.AddField("subscriptionActive", AccessManager.Instance.Subscription.IsSubscriptionActive ? 1 : 0);

		if (InstrumentDataConverter.InstrumentHasSubInstrument(instrumentId))
			tform.AddField("subInstrumentId", BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId());

		if (IncludeHidden)
			tform.AddField("includeHidden", 1);

		MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 15, "GetBanners");
		yield return tr.coroutine;

		if (debug.IsVerbose)
			Debug.Log(tform.Serialize());

		if (tr.Result == UnityWebRequest.Result.Success)
		{
			if (debug.IsVerbose)
				Debug.Log(tr.Response);

			ExtractBanners(DownloadManager.FixCharacterEncoding(tr.Response));
		}
		else
		{
			if (debug.IsVerbose)
				Debug.LogError(tr.Error);
		}

		tr.Dispose();
	}

	void ExtractBanners(string json)
	{
		Debug.Log("ShopMenuBehaviour: Extract banners:\n" + json);
		JSONObject bannerJson = new JSONObject(json);

		// Index 0 holds the status and index 1 the banner list; only status 1 is parsed.
		var status = bannerJson[0].n;
		if (status != 1)
		{
			Debug.Log("Wrong status");
			return;
		}

		foreach (JSONObject jsonObject in bannerJson[1].list)
		{
			if (jsonObject.isContainer)
			{
				var filters = new Dictionary<string, string>();
				// Index 6 holds an array of filter objects. Their keys are merged into one
				// dictionary, with nested objects flattened one level, and a key seen again
				// overwrites the earlier value.
				if (jsonObject[6].type == JSONObject.Type.ARRAY)
				{
					foreach (var f in jsonObject[6].list)
					{
						for (int i = 0; i < f.keys.Count; i++)
						{
							if (f[i].IsObject)
							{
								var fo = f[i];
								for (int j = 0; j < fo.keys.Count; j++)
								{
									filters[fo.keys[j]] = fo[j].str;
								}
							}
							else
							{
								filters[f.keys[i]] = f[i].str;
							}
						}
					}
				}

				PosterData posterData = null;

				// Index 8 holds the poster, read by position. Its eighth entry, the scale, is
				// optional and defaults to 1.05.
				if (jsonObject[8].type == JSONObject.Type.OBJECT)
				{
					var cj = jsonObject[8];
					// int.Parse and float.Parse throw on text they cannot read, which ends the
					// extraction with the flags below unset.
					int id = int.Parse(cj[0].str);
					string mediaType = cj[1].str;
					string layout = cj[2].str;
					string text = cj[3].str;
					string theme = cj[4].str;
					int duration = int.Parse(cj[5].str);
					string posterUrl = cj[6].str;
					float posterScale = cj.list.Count > 7 ? float.Parse(cj[7].str, CultureInfo.InvariantCulture) : 1.05f;

					posterData = new PosterData(id, mediaType, POSTER_LOCATION.Shop, layout, text, theme, duration, posterUrl, "", posterScale);
				}

				int i2 = 0;
				// Index 1 holds the banner's slot. A slot that is not a number, or is beyond the
				// Banners array, is ignored.
				if (int.TryParse(jsonObject[1].str, out i2))
				{
					if (Banners.Length > i2)
					{
						Banners[i2].Set(i2, jsonObject[2].str, filters, jsonObject[7].str, posterData, jsonObject[9].str);
					}
				}
			}
		}

		gettingBanners = false;
		bannersReady = true;
	}

	public void GetBannerShoppingItems(Dictionary<string, string> filters, PosterData posterInfo = null, SHOP_SECTION section = SHOP_SECTION.All)
	{
		// Runs as a coroutine because it waits frames between the filter changes.
		StartCoroutine(GetBannerShoppingItemsCoroutine(filters, posterInfo, section));
	}

	IEnumerator GetBannerShoppingItemsCoroutine(Dictionary<string, string> filters, PosterData posterInfo = null, SHOP_SECTION section = SHOP_SECTION.All)
	{
		IsDownloadingExtra = false;
		// The extra mode is cleared and all filters reset before the banner's own filters are
		// applied.
		FiltersManager.ResetAllFilters();

		yield return null;

		CollectionsOnlyToggle.IsOn = section == SHOP_SECTION.Collections;

		bool wasAutoSearching = IsAutoSearching;
		// Auto-search is paused so that the tab change and the filter setters below start no
		// search of their own.
		IsAutoSearching = false;

		yield return null;
		yield return null;

		var tagId = "";
		var tagValue = "";
		var keyword = "";

		var selectedFilters = new List<KeyValuePair<FilterType, string>>();
		// Known keys are mapped to filter types. The tag id, tag value and keyword are kept apart,
		// and any other key is ignored.
		foreach (var filterTextData in filters)
		{

			if (filterTextData.Key == "composer") selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Composers, filterTextData.Value));
			if (filterTextData.Key == "style") selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.MusicStyles, filterTextData.Value));
			if (filterTextData.Key == "level")selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Difficulty, filterTextData.Value));
			if (filterTextData.Key == "type") selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Accompaniments, filterTextData.Value));
			if (filterTextData.Key == "feature") selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.TomFilters, filterTextData.Value));
			if (filterTextData.Key == "duration") selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Duration, filterTextData.Value));
			if (filterTextData.Key == "tempo") selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Tempo, filterTextData.Value));
			if (filterTextData.Key == "fifths") selectedFilters.Add(new KeyValuePair<FilterType, string>(FilterType.Key, filterTextData.Value));
			if (filterTextData.Key == "tagValue") tagValue = filterTextData.Value;
			if (filterTextData.Key == "tagId") tagId = filterTextData.Value;
			if (filterTextData.Key == "keywords") keyword = filterTextData.Value;
		}
		// The banner's filters are selected (the search below runs with them).
		FiltersManager.SetFiltersByIds(selectedFilters, keyword);

		if (!string.IsNullOrWhiteSpace(tagId))
		{
			FiltersManager.SetTagFilter(tagId, tagValue);
		}

		if (!string.IsNullOrEmpty(keyword))
		{
			FiltersManager.SetKeywordFilter(keyword);
		}

		// Auto-search is forced on for the single search below, then set back to what it was.
		IsAutoSearching = true;
		OnSearchClick();

		IsAutoSearching = wasAutoSearching;
	}

	#endregion

	#region Persistancy

	/// <summary>
	/// Returns null when filters are ignored. Otherwise it returns the keyword with each selected
	/// filter as a (type, key) pair, or with null pairs when the selection list itself is null.
	/// </summary>
	private ShopStateBehaviour.ShopFilterState? GetFilterState(bool isIgnoreFilter) {
		if (!isIgnoreFilter)
		{
			List<FilterLineData> selectedFilters = FiltersManager.GetSelectedFilters();
			if (selectedFilters != null)
			{
				return new ShopStateBehaviour.ShopFilterState(FiltersManager.GetKeywordFilter(), selectedFilters.Select(st => new KeyValuePair<FilterType, string>(st.MyType, st.Key)));
			}
			else
			{
				return new ShopStateBehaviour.ShopFilterState(FiltersManager.GetKeywordFilter(), null);
			}
		}
		else
		{
			return null;
		}
	}

	public void SaveShopState()
	{
		SaveShopState(CollectionsOnlyToggle.IsOn ? SearchTab.CollectionsOnly : SearchTab.All);
	}

	/// <summary>
	/// Records the redirect page and tab, the filter snapshot and the scroll position that
	/// RestoreShopState later reads.
	/// </summary>
	void SaveShopState(SearchTab tab)
	{
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage   = ShopStateBehaviour.ShopPage.Search;
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectShopTab = tab;
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedFilters    = GetFilterState(false);
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedScrollProgress = SongsScroll.Scroll.verticalNormalizedPosition;

		BasicObjects.Instance.Shop.SaveOnlyDetailsPageState();
	}

	IEnumerator RestoreShopState() {
		StopAllGettingSongsCoroutines();
		// Marks the restore as running; ReloadShop and OnOpened start a fresh search only from
		// Empty.
		state = SearchState.Restoring;

		isKeepingPreloader = false;
		BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
		LocalPreloader.gameObject.SetActive(true);

		// Auto-search stays off while the tab and filters are put back, so only LoadShopPages
		// loads items.
		IsAutoSearching = false;

		OpenSavedTab();
		BasicObjects.Instance.Shop.RestoreOnlyDetailsPageState();
		yield return StartCoroutine(LoadFilterState());
		yield return StartCoroutine(LoadShopPages());

		// The redirect is cleared afterwards, so the next OnOpened does not restore again.
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.None;
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectShopTab = SearchTab.None;

		IsAutoSearching = true;
	}

	private void OpenSavedTab() {
		if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectShopTab != SearchTab.None)
		{
			CollectionsOnlyToggle.IsOn = (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectShopTab == SearchTab.CollectionsOnly);
			// The toggle is set from the saved tab, and any extra mode is dropped so the restore
			// rebuilds the list from the start.
			IsDownloadingExtra = false;
		}
	}

	private IEnumerator LoadFilterState()
	{
		// Without saved filters, the current filters are kept.
		if (!PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedFilters.HasValue)
			yield break;

		var filter = PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedFilters.Value;
		// Waits until filters are fetched; a hard reload made offline marks them as not loaded, so
		// this waits for the next fetch.
		while (!FiltersManager.FiltersLoaded)
		{
			yield return null;
		}

		yield return new WaitForEndOfFrame();

		FiltersManager.SetFiltersByIds(filter.SelectedFilters, filter.SongName);
	}

	private IEnumerator LoadShopPages()
	{
		// The saved pages are reloaded in one pass only when a tab was saved and at least one page
		// is cached; offline, nothing is loaded here.
		if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectShopTab != SearchTab.None
		    && PersistentSingletonPrefab<ShopStateBehaviour>.Instance.NumberOfCachedPages > 0)
		{
			if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
			{
				float startTime = Time.time;

				isKeepingPreloader = true;
				StartCoroutine(KeepPreloaderActive());
				yield return StartCoroutine(DownloadPagesAtOnce(PersistentSingletonPrefab<ShopStateBehaviour>.Instance.NumberOfCachedPages));

				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				// Three frames pass before the saved scroll position is applied.
				yield return new WaitForEndOfFrame();

				SongsScroll.Scroll.verticalNormalizedPosition = PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedScrollProgress;

				isKeepingPreloader = false;
				LocalPreloader.gameObject.SetActive(false);

				var t = Time.time - startTime;

				if (debug.IsVerbose)
					Debug.Log(PersistentSingletonPrefab<ShopStateBehaviour>.Instance.NumberOfCachedPages + " pages loaded in " + t + "s");
			}
		}
		else
		{
			// With nothing saved to replay, a fresh forced load of page one runs.
			StartSelectedLoadingCoroutine(true);
		}
	}
	#endregion

	public void StopAllGettingSongsCoroutines()
	{
		// Stops only the page fetch; a cell build already started keeps running, and the handle
		// keeps its value.
		if (ItemsGettingCoroutine != null)
			StopCoroutine(ItemsGettingCoroutine);
	}


	public void ClearContent()
	{
		// Does nothing during an extra download, so the cells appended to earlier pages stay.
		if (IsDownloadingExtra)
			return;

		// Every child is destroyed, including the previous DownloadMoreTxt, after a StopDownload
		// message that children without a receiver ignore.
		foreach (Transform t in CustomGrid.transform)
		{
			GameObject go = t.gameObject;
			go.SendMessage("StopDownload", SendMessageOptions.DontRequireReceiver);
			Destroy(go);
		}

		CustomGrid.Clear();

		// Scrolls back to the top (y = 1) before the new download-more text is created.
		SongsScroll.Scroll.normalizedPosition = new Vector2(1, 1);
		DownloadMoreTxt = Instantiate(DownloadMoreTxtPrefab, CustomGrid.transform);
		DownloadMoreTxt.SetActive(false);

		if (NoResultsFoundTxt != null)
			NoResultsFoundTxt.SetActive(false);

		PreviewPlayerBehaviour.Reset();
		Resources.UnloadUnusedAssets();
		// Clears the seen-id set, so duplicates are only counted within one fill of the grid.
		shownMasterIds.Clear();
	}
}
