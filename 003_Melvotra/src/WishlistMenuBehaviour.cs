/*
 * Shows the user's wishlist: it fetches the list from the server, turns each returned entry into a
 * ShoppingItem and hands the items to a WishlistScrollBehaviour, which creates and removes
 * WishlistItemBehaviour rows. OnOpened and OnClosed must be called in pairs. Opening subscribes to
 * the scroll's create and remove events and starts the fetch, while closing unsubscribes and
 * clears both rows and data. Each created row is linked to its data, and its remove event is
 * routed to RemoveItem. RemoveItem drops the entry locally at once and, when asked, confirms the
 * removal with the server afterwards, restoring the item's wishlist flag if that fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

[System.Obsolete("Not used anymore")]
public class WishlistMenuBehaviour : MonoBehaviour
{
    public WishlistScrollBehaviour Scroll;

    [Header("Items")]
    public ScrollRect ItemsScrollRect;
    public GameObject EmptyContent;

    [Header("Bottom Banner")]
    public FreeTrialBannerBehaviour FreeTrialBanner;
    public CountdownBannerBehaviour CountdownBanner;

    public RectTransform FreeTrialBannerSafeArea;

    /// <summary>
    /// Null until a removal sets it: true when the last item is removed, and false again when a
    /// server removal fails. Because it is static, every instance shares it.
    /// </summary>
    public static bool? IsWishlistEmpty;

    /// <summary>
    /// Hides the search content behind the wishlist. Each call adds the scroll listeners again, so
    /// it must be matched by OnClosed, or handlers would fire twice.
    /// </summary>
    public void OnOpened()
    {
        BasicObjects.Instance.ScreenManager.Search.ShowContent(false);

        Scroll.OnCreated.AddListener(OnWishlistItemCreated);
        Scroll.OnRemoved.AddListener(OnWishlistItemRemoved);
        StartCoroutine(GetData());
        UpdateLayout();
        
    }

    /// <summary>
    /// Undoes OnOpened: the scroll state is reset before the listeners are dropped, and the search
    /// content is shown again last.
    /// </summary>
    public void OnClosed()
    {
        Scroll.ResetState();
        Scroll.OnCreated.RemoveListener(OnWishlistItemCreated);
        Scroll.OnRemoved.RemoveListener(OnWishlistItemRemoved);
        // In phone mode, the free trial banner safe area is hidden if it was left active.
        if (SETTINGS.PhoneMode && FreeTrialBannerSafeArea.gameObject.activeSelf)
        {
            FreeTrialBannerSafeArea.gameObject.SetActive(false);
        }
        ClearItems();
        ClearData();
        BasicObjects.Instance.ScreenManager.Search.ShowContent(true);
        

    }

    /// <summary>
    /// Lifts the bottom edge of the items scroll area by the free trial banner's height when either
    /// banner is active, and otherwise pins it to 0. It then lets the scroll recompute its size for
    /// the new viewport. Example: an active banner with sizeDelta.y 150 gives offsetMin.y 150.
    /// </summary>
    public void UpdateLayout()
    {
        var scrollRT = ItemsScrollRect.GetComponent<RectTransform>();
        var freeTrialRT = FreeTrialBanner.GetComponent<RectTransform>();
        var bottomOffset = scrollRT.offsetMin;
        bottomOffset.y = 0;
        if (CountdownBanner != null && CountdownBanner.gameObject.activeSelf)
        {
            bottomOffset.y = freeTrialRT.sizeDelta.y;
        }
        else if (FreeTrialBanner != null && FreeTrialBanner.gameObject.activeSelf)
        {
            bottomOffset.y = freeTrialRT.sizeDelta.y;
        }
        scrollRT.offsetMin = bottomOffset;
        Scroll.UpdateScrollSize();
    }

    /// <summary>
    /// The preloader covers the whole request and is closed before the result is checked. A failed
    /// request therefore leaves the current data untouched and the empty hint hidden.
    /// </summary>
    public IEnumerator GetData()
    {
        EmptyContent.SetActive(false);

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        WWWForm form = new WWWForm();
        form.AddField("action", "iGetWishlist");
        form.AddField("email", PlayerPrefs.GetString("UserEmail"));
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 35, "iGetWishlist");
        yield return tr.coroutine;

        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        if (tr.Result != UnityWebRequest.Result.Success)
        {
            yield break;
        }

        string response = tr.Response;

        // The response is read as an array: element 0 is a numeric status, where 1 means success,
        // and element 1 is the list of entries. Each entry is a positional array of string fields
        // indexed 0 to 15. Any other status leaves the list as it was.
        JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(response), -2, false, false);

        if (json.list[0].n == 1)
        {
            // Extracting elements and create items
            Scroll.DataItems.Clear();

            foreach (JSONObject elem in json.list[1].list)
            {
                // A non-numeric id is reported as an unavailable song and only that entry is
                // skipped. The later numeric fields use int.Parse, which throws on bad text and
                // ends the coroutine.
                if (!int.TryParse(elem.list[0].str, out int SongId))
                {
                    PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SongUnavailable, new Dictionary<string, string>() { { "Song ID", elem.list[0].str } });
                    Debug.Log("Wishlist: Cannot Extract song id: " + elem.list[0].str);
                    Debug.Log("Wishlist: " + elem.ToString());
                    continue;
                }

                bool isStored = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(SongId);

                string SongNameId = elem.list[1].str;
                string CatalogueNameId = elem.list[2].str;
                string Instrument = elem.list[3].str;
                InstrumentDataConverter.GetInstrumentId(Instrument);
                int CategoryId = int.Parse(elem.list[4].str);
                string Arranger = elem.list[5].str;
                string Composer = elem.list[6].str;
                string Genre = elem.list[7].str;
                string ReleaseDateString = elem.list[8].str;
                bool IsBundle = elem.list[9].str == "1";
                int[] containedScores = null;

                if (!string.IsNullOrWhiteSpace(elem.list[10].str))
                {
                    // Comma-separated ids are split, empty pieces are dropped and each piece is
                    // trimmed before parsing, e.g. "12, 15,,20" gives [12, 15, 20].
                    containedScores = elem.list[10].str.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToArray();
                }

                var bundleItems = new List<BundleItemData>();
                // A bundle counts as stored only when every contained score is stored. A bundle
                // with no contained ids gets a single placeholder entry with id -1 and keeps the
                // stored state of its own id.
                if (IsBundle)
                {
                    if (containedScores != null && containedScores.Length > 0)
                    {
                        bool allStored = true;
                        foreach(var contained in containedScores)
                        {
                            bundleItems.Add(new BundleItemData(contained,"","","","",""));
                            if (!PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(contained))
                            {
                                allStored = false;
                            }
                        }
                        if (allStored)
                        {
                            isStored = true;
                        }
                    }
                    else
                    {
                        bundleItems.Add(new BundleItemData(-1,"","","","",""));
                    }
                }
                

                // Owned items are left out of the wishlist.
                if (isStored)
                {
                    Debug.Log("Skipping stored wishlist item " + SongId);
                    continue;
                }

                // With an active subscription, every item gets price 0 and the price field is not
                // read.
                int Price = AccessManager.Instance.Subscription.IsSubscriptionActive ? 0 : int.Parse(elem.list[11].str);
                string Currency = elem.list[12].str;
                // A currency of "-1" or a blank value falls back to a fixed default code.
                if (Currency == "-1" || string.IsNullOrWhiteSpace(Currency))
                {
                    Currency = "45";
                }

                int Origin = int.Parse(elem.list[13].str);

                var freeTrial = elem.list[14].str == "1";
                var comingSoon = elem.list[15].str == "1";

                ShoppingItem item = new ShoppingItem(SongId, Currency, SongNameId, CatalogueNameId, Arranger, Composer, Genre, ReleaseDateString, "", "", "", Instrument, false, Origin, false, false, IsBundle, bundleItems, "0", "", Price, false);
                
                item.IsInWishlist = true;

                item.DownloadId = -1;

                Scroll.DataItems.Add(item);
            }

            // The scroll is refreshed once after all entries are added. The empty hint and the
            // analytics profile count then follow the final number of items.
            Scroll.UpdateDataItems();
            EmptyContent.SetActive(Scroll.DataItems.Count == 0);

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet,
                new Dictionary<string, string>() { { MixPanelEvents.ProfileWishlistItemCount, Scroll.DataItems.Count.ToString() } });
        }
    }

    public void ClearItems()
    {
        Scroll.ClearViewItems();
    }

    /// <summary>
    /// Called by the scroll for each row it creates. It fills the row, links the data and the row
    /// both ways, and routes the row's remove event to OnRemoveClicked.
    /// </summary>
    public void OnWishlistItemCreated(WishlistItemBehaviour wishlistItem, ShoppingItem shoppingItem, int index)
    {
        wishlistItem.Set(shoppingItem, false);
        shoppingItem.ShoppingItemBeh = wishlistItem;

        wishlistItem.onRemoveClicked.AddListener(OnRemoveClicked);
    }

    /// <summary>
    /// Reverses OnWishlistItemCreated when the scroll removes a row. StopDownload is sent without
    /// requiring a receiver, so rows lacking such a method raise no error.
    /// </summary>
    public void OnWishlistItemRemoved(WishlistItemBehaviour wishlistItem, ShoppingItem shoppingItem, int index)
    {
        wishlistItem.onRemoveClicked.RemoveListener(OnRemoveClicked);
        wishlistItem.gameObject.SendMessage("StopDownload", SendMessageOptions.DontRequireReceiver);
        wishlistItem.Item.ShoppingItemBeh = null;
    }

    private void ClearData()
    {
        Scroll.DataItems.Clear();
        Scroll.UpdateDataItems();
    }

    public void OnBackClick()
    {

    }

    /// <summary>
    /// The flag comes from the row: true from the remove button, false from UpdatePrice when the
    /// item is already stored.
    /// </summary>
    public void OnRemoveClicked(WishlistItemBehaviour item, bool doSendRequest)
    {
        RemoveItem(item, doSendRequest);
    }

    /// <summary>
    /// Removes the entry locally before any server reply. All of the row's listeners are cleared
    /// first, so the same row cannot start a second removal. Shop page state is cleared through
    /// ShopStateBehaviour on every removal.
    /// </summary>
    public void RemoveItem(WishlistItemBehaviour item, bool doSendRequest = true)
    {
        item.onRemoveClicked.RemoveAllListeners();

        item.Item.IsInWishlist = false;

        Scroll.RemoveDataItem(item.Item);

        if (Scroll.DataItems.Count == 0)
        {
            IsWishlistEmpty = true;
            EmptyContent.SetActive(true);
        }

        PersistentSingletonPrefab<ShopStateBehaviour>.Instance.ClearPages();

        if (doSendRequest)
        {
            StartCoroutine(RemoveItemCoroutine(item.Item));
        }
    }

    /// <summary>
    /// Counts as success only when the request succeeds and the JSON status element equals 1. On
    /// failure, the item is marked as in the wishlist again and IsWishlistEmpty is set to false;
    /// the row is not re-added to the scroll. On success, the removal is tracked and the profile
    /// count is set to the already reduced number of items.
    /// </summary>
    private IEnumerator RemoveItemCoroutine(ShoppingItem item)
    {
        string method = "iRemoveFromWishlist";

        WWWForm form = new WWWForm();
        form.AddField("action", method);

        form.AddField("email", PlayerPrefs.GetString("UserEmail"));
        form.AddField("scoreId", item.SongId);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 5, method);
        yield return tr.coroutine;

        bool success = true;

        if (tr.Result != UnityWebRequest.Result.Success)
        {
            success = false;
        }

        if (success)
        {
            string response = tr.Response;

            // The response is parsed only after a successful request.
            JSONObject json = new JSONObject(DownloadManager.FixCharacterEncoding(response), -2, false, false);

            if (json.list[0].n != 1)
            {
                success = false;
            }
        }

        if (!success)
        {
            item.IsInWishlist = true;
            IsWishlistEmpty = false;
        }
        else
        {
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.RemovedFromWishlist,
                new Dictionary<string, string>() { { "Email", PlayerPrefs.GetString("UserEmail") }, { "Song Id", item.SongId.ToString() } });


            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet,
               new Dictionary<string, string>() { { MixPanelEvents.ProfileWishlistItemCount, (Scroll.DataItems.Count).ToString() } });
        }

        // Search is told about the removal whether or not the server accepted it.
        BasicObjects.Instance.ScreenManager.Search.OnRemovedFromWishlist(item.SongId);
        
    }
}
