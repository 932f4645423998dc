/*
 * Displays one wishlisted product as a shop row and reports removal requests through
 * onRemoveClicked, whose bool argument tells the listener whether to ask the server to remove the
 * entry. The remove button calls OnRemoveClicked with true. UpdatePrice fires the same event with
 * false once the product, or every score of a bundle, is already stored, so an owned item drops
 * out of the list without a server call. Set adds wishlist-specific text to the base setup and,
 * outside phone mode, runs a delayed layout pass. OnImageClick records analytics for the click.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using System.Globalization;

[System.Obsolete("Not used anymore")]
public class WishlistItemBehaviour : ShoppingItemBehaviour
{
    /// <summary>
    /// Carries the row and a flag that WishlistMenuBehaviour.RemoveItem uses as its doSendRequest
    /// argument.
    /// </summary>
    public class UnityWishlistEvent : UnityEvent<WishlistItemBehaviour, bool> { }

    public UnityWishlistEvent onRemoveClicked = new UnityWishlistEvent();

    public Button RemoveButton;
    public bool isAddingColon;
    public float AccompanimentSpacing;

    /// <summary>
    /// Wired to the remove button; passing true makes the listener also send the server removal
    /// request after removing the row locally.
    /// </summary>
    public void OnRemoveClicked()
    {
        onRemoveClicked?.Invoke(this, true);
    }

    public override void UpdatePrice()
    {
        if (Item == null)
        {
            return;
        }

        // An already stored product or fully stored bundle is dropped with false, so the listener
        // removes it locally without a server request and the base price update is skipped.
        if ((Item.IsBundle && CheckIfBundleIsStored()) || PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(Item.SongId))
        {
            onRemoveClicked?.Invoke(this, false);
            return;
        }

        base.UpdatePrice();
    }

    public override void Set(ShoppingItem item, bool isBundlePreviewLine = false, bool isBandPreviewLine = false)
    {
        base.Set(item, isBundlePreviewLine, isBandPreviewLine);
        IsFromWishlist = true;

        if (isAddingColon)
        {
            // The colon is appended after base.Set has written the band/instrument text.
            BandInstrumentText.text += ":";
        }

        if (!SETTINGS.PhoneMode)
        {
            StartCoroutine(AlignAccompaniment());
        }
    }

    public override void OnImageClick()
    {
        // The scene's ShopBehaviour is looked up on every click and told that this row is the
        // selected one.
        FindObjectOfType<ShopBehaviour>().SelectedShoppingItemBehaviour = this;

        UILocation currentUILocation = UILocation.Wishlist;

        if (this is WishlistItemBehaviour)
        {
            currentUILocation = UILocation.Wishlist;
        }
        else
        {
            currentUILocation = UILocation.Search;
        }
        

        if (Item.IsBundle)
        {
            var subscription = AccessManager.Instance.Subscription;
            // Every flag is written as a "1" or "0" string because the analytics dictionaries only
            // hold string values.
            var dict =
                new Dictionary<string, string>()
                {
                        { "Bundle Name", Item.SongName.Get() },
                        { "Bundle ID", Item.SongId.ToString(CultureInfo.InvariantCulture) },
                        { "User Type", AccessManager.Instance.UserType.ToString() },
                        { "Subscription Active", subscription.IsSubscriptionActive ? "1": "0" },
                        { "Free Trial", subscription.IsFreeTrial ? "1": "0" },
                        { "Free Trial Available", subscription.IsFreeTrialAvailable() ? "1": "0" },
                        { "Promo", subscription.IsPromo ? "1" : "0" },
                        { "Location", currentUILocation.ToString() }
                };


            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopBundleImage, dict);


            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd,
                new Dictionary<string, string>() { { "Number of Shop bundle image pressed", "1" } });

            // Bundle clicks stop here, so only the bundle event and its profile counter are
            // recorded, never the score ones.
            return;
        }

        InstrumentDataConverter.GetInstrumentId(Item.Instrument.Get());

        var subscriptionScore = AccessManager.Instance.Subscription;
        var dictScore =
            new Dictionary<string, string>()
            {
                { "Score Name", Item.SongName.Get() },
                { "Score ID", Item.SongId.ToString(CultureInfo.InvariantCulture) },
                { "User Type", AccessManager.Instance.UserType.ToString() },
                { "Subscription Active", subscriptionScore.IsSubscriptionActive ? "1": "0" },
                { "Free Trial", subscriptionScore.IsFreeTrial ? "1": "0" },
                { "Free Trial Available", subscriptionScore.IsFreeTrialAvailable() ? "1": "0" },
                { "Promo", subscriptionScore.IsPromo ? "1" : "0" },
                { "Location", currentUILocation.ToString() }
            };

        if (currentUILocation == UILocation.Search)
        {
            // The search tab id is attached only when the location is Search.
            dictScore.Add("Search Tab", BasicObjects.Instance.ScreenManager.Search.GetSearchTabId());
        }

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopScoreImage, dictScore);

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd,
            new Dictionary<string, string>() { { "Number of Shop score image pressed", "1" } });
    }

    /// <summary>
    /// Waits for two end-of-frame points so the UI layout has sized the band/instrument text before
    /// its right edge is read, then starts the accompaniment text that much further right. Example:
    /// bandInstRT.offsetMax.x 120 and AccompanimentSpacing 8 give accRT.offsetMin.x 128, with its
    /// bottom offset unchanged.
    /// </summary>
    public IEnumerator AlignAccompaniment()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        var accRT = AccompanimentText.GetComponent<RectTransform>();
        var bandInstRT = BandInstrumentText.GetComponent<RectTransform>();

        accRT.offsetMin = new Vector2(bandInstRT.offsetMax.x + AccompanimentSpacing, accRT.offsetMin.y);
    }
}
