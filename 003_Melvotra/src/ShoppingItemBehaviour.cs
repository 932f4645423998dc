using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop cell for one score, bundle, band or masterpiece: cover, names, price label, and the click
/// that opens its product page or buys it.
/// </summary>
public class ShoppingItemBehaviour : MonoBehaviour, IView<ShoppingItem>
{
    public ShoppingItem Item;

    public RawImage Cover;
    public GradientPreloaderBehaviour Preloader;
    public Text TitleText;
    public Text ComposerText;
    public Text SongNameText;
    public Text BandInstrumentText;
    public Text AccompanimentText;
    public Text LevelText;
    public Text PriceTxt;
    public GameObject FreeScoreIndicator;

    public Image Partnership;
    /// <summary>
    /// Partner logos by 1-based partnership id: partnership 3 uses element 2.
    /// </summary>
    public Sprite[] PartnershipImages;
    public Sprite[] PartnershipImagesBig;

    /// <summary>
    /// The store price string last shown, "" when the label shows no price.
    /// </summary>
    public string CurrencyPriceDisplayed { get; private set; } = "";

    public bool IsFromWishlist { get; set; }

    protected bool IsBundlePreviewLine;
    protected bool IsBandPreviewLine;

    public void Set(ShoppingItem item)
    {
        Set(item, false, false);
    }

    /// <summary>
    /// Preview lines are cells shown inside another item's details (the bundles holding a song, the
    /// parts of a band); their purchase source counts as coming from a details popup.
    /// </summary>
    public virtual void Set(ShoppingItem item, bool isBundlePreviewLine = false, bool isBandPreviewLine = false)
    {
        Item = item;
        IsBundlePreviewLine = isBundlePreviewLine;
        IsBandPreviewLine = isBandPreviewLine;

        if (TitleText != null)
            TitleText.text = Item.IsBundle && !Item.IsBand ? Item.SongName.Get() : CombineTitle(Item.ComposerName.Get(), Item.SongName.Get());
        if (ComposerText != null)
            ComposerText.text = Item.ComposerName.Get();
        if (SongNameText != null)
            SongNameText.text = Item.SongName.Get();
        if (BandInstrumentText != null)
            BandInstrumentText.text = Item.IsBand ? Item.MasterInstrumentsTagLabel : Item.Instrument.Get();
        if (AccompanimentText != null)
            AccompanimentText.text = Item.AccompanimentNameShort.Get();
        if (LevelText != null)
            LevelText.text = Item.DifficultyLevelShort.Get();
        if (FreeScoreIndicator != null)
            FreeScoreIndicator.SetActive(Item.IsFree || FreeScoresManager.CheckIfScoreIsFree(Item.SongId));

        SetPartnership();
        DownloadCover();
        UpdatePrice();
    }

    /// <summary>
    /// Composer and title as one line, "Composer - Title"; a missing part leaves only the other.
    /// </summary>
    public static string CombineTitle(string composerName, string songName)
    {
        if (string.IsNullOrWhiteSpace(composerName))
            return songName;
        if (string.IsNullOrWhiteSpace(songName))
            return composerName;
        return composerName + " - " + songName;
    }

    private void SetPartnership()
    {
        if (Partnership == null)
            return;

        bool hasLogo = Item.Partnership > 0 && PartnershipImages != null && PartnershipImages.Length >= Item.Partnership && PartnershipImages[Item.Partnership - 1] != null;
        Partnership.gameObject.SetActive(hasLogo);
        if (hasLogo)
            Partnership.sprite = PartnershipImages[Item.Partnership - 1];
    }

    private void DownloadCover()
    {
        if (Cover != null)
            Cover.texture = null;
        if (Preloader != null)
            Preloader.gameObject.SetActive(true);

        // The item's callback forwards the texture to SetTexture and fades the preloader out.
        if (!string.IsNullOrEmpty(Item.ImageURL))
            Item.DownloadId = PersistentSingletonPrefab<DownloadManager>.Instance.Download(DownloadManager.MakeFriendlyURL(Item.ImageURL, true), Item.OnDowloadCompleted);
    }

    public void SetTexture(Texture2D texture)
    {
        if (Cover != null)
        {
            Cover.texture = texture;
            BasicObjects.Instance.FrameRateManager.RequestRender();
        }
    }

    public void StopDownload()
    {
        if (Item != null)
            Item.StopDownload();
    }

    /// <summary>
    /// Same choice as the product page buttons: owned, free and subscription-covered items show
    /// what clicking does; the rest show the store price (desktop shows the web shop wording).
    /// </summary>
    public virtual void UpdatePrice()
    {
        if (Item == null || PriceTxt == null)
            return;

        BasicObjects.Instance.FrameRateManager.RequestRender();
        CurrencyPriceDisplayed = "";
        var downloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;

        if (downloader.CheckIfItemStored(Item))
        {
            PriceTxt.text = Item.IsBundle ? VOCABULARY.Open.Get() : VOCABULARY.Play.Get();
        }
        else if (Item.IsFree || FreeScoresManager.CheckIfScoreIsFree(Item.SongId))
        {
            PriceTxt.text = VOCABULARY.Free.Get();
        }
        else if (IAPManager.IsPurchased(Item.SongId))
        {
            PriceTxt.text = VOCABULARY.Restore.Get();
        }
        else if (AccessManager.Instance.Subscription.IsSubscriptionActive)
        {
            PriceTxt.text = VOCABULARY.Download.Get();
        }
        else if (MyPlatform.PC || MyPlatform.MAC)
        {
            PriceTxt.text = VOCABULARY.WebShopBuy.Get();
        }
        else
        {
            CurrencyPriceDisplayed = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString("com.rensavia.melvotra.ism" + Item.PriceCode);
            PriceTxt.text = CurrencyPriceDisplayed;
        }
    }

    public bool CheckIfBundleIsStored()
    {
        return PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfBundleStored(Item);
    }

    /// <summary>
    /// Where this cell sits: the wishlist, the search tab, a discover row or the discover "see
    /// all" panel; otherwise the screen manager's default.
    /// </summary>
    public PurchaseSource GetPurchaseSource(bool isFromDetailsPopup = false)
    {
        isFromDetailsPopup |= IsBundlePreviewLine || IsBandPreviewLine;
        var screenManager = BasicObjects.Instance.ScreenManager;

        if (IsFromWishlist)
            return new PurchaseSource(UILocation.Wishlist, isFromDetailsPopup);

        if (ScreenManager.IsOpened(screenManager.Search))
            return PurchaseSource.FromSearch(screenManager.Search.CollectionsOnlyToggle.IsOn, isFromDetailsPopup);

        if (ScreenManager.IsOpened(screenManager.Discover))
        {
            var sectionPanel = screenManager.Discover.SectionPanel;
            if (ScreenManager.IsOpened(sectionPanel))
                return PurchaseSource.FromDiscover(true, sectionPanel.CurrentSectionType, sectionPanel.CurrentSectionId, isFromDetailsPopup);

            var section = GetComponentInParent<Melvotra.Discover.SectionBehaviour<ShoppingItemBehaviour, ShoppingItem>>();
            if (section != null)
                return PurchaseSource.FromDiscover(false, section.CurrentSectionType, section.Id, isFromDetailsPopup);
        }

        var source = screenManager.GetBasicPurchaseSource();
        source.IsFromDetailsPopup = isFromDetailsPopup;
        return source;
    }

    private ShopStateBehaviour.ScoreType GetScoreType()
    {
        if (Item.IsBand)
            return ShopStateBehaviour.ScoreType.Bands;
        return Item.IsBundle ? ShopStateBehaviour.ScoreType.Bundle : ShopStateBehaviour.ScoreType.Regular;
    }

    /// <summary>
    /// Opens the item's product page: masterpieces through the masterpiece panels, other items by
    /// song id through the shop.
    /// </summary>
    public virtual void OnImageClick()
    {
        if (Item == null)
            return;

        BasicObjects.Instance.Shop.SelectedShoppingItemBehaviour = this;
        var source = GetPurchaseSource();
        var subscription = AccessManager.Instance.Subscription;

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(Item.IsBundle ? MixPanelEvents.ShopBundleImage : MixPanelEvents.ShopScoreImage, source.AppendParameters(new Dictionary<string, string>
        {
            { Item.IsBundle ? "Bundle Name" : "Score Name", Item.SongName.Get() },
            { Item.IsBundle ? "Bundle ID" : "Score ID", Item.SongId.ToString(CultureInfo.InvariantCulture) },
            { "User Type", AccessManager.Instance.UserType.ToString() },
            { "Subscription Active", subscription.IsSubscriptionActive ? "1" : "0" },
            { "Free Trial", subscription.IsFreeTrial ? "1" : "0" },
            { "Free Trial Available", subscription.IsFreeTrialAvailable() ? "1" : "0" },
            { "Promo", subscription.IsPromo ? "1" : "0" }
        }, "Location"));

        if (!Item.IsMasterpiece)
        {
            BasicObjects.Instance.Shop.OpenScoreDetailsById(Item.SongId, GetScoreType(), InstrumentDataConverter.GetInstrumentId(Item.Instrument.English), source);
            return;
        }

        var screenManager = BasicObjects.Instance.ScreenManager;
        if (SETTINGS.PhoneMode)
        {
            screenManager.MasterpieceDetails.Source = source;
            screenManager.OpenPanel(screenManager.MasterpieceDetails, false, true);
            screenManager.MasterpieceDetails.SetData(Item, Item.PreselectedScoreId);
        }
        else
        {
            var page = screenManager.ScoreMasterpieceProductPage;
            if (GetScoreType() == ShopStateBehaviour.ScoreType.Bundle)
                page = screenManager.BundleMasterpieceProductPage;
            else if (GetScoreType() == ShopStateBehaviour.ScoreType.Bands)
                page = screenManager.BandMasterpieceProductPage;

            page.Source = source;
            screenManager.OpenPanel(page, false);
            page.SetData(Item, Item.PreselectedScoreId);
        }
    }

    /// <summary>
    /// Loads the item's details (preview, credits, bundle contents); the shared downloader skips
    /// items that have them or are already loading.
    /// </summary>
    public void DownloadSongDetails()
    {
        StartCoroutine(BasicObjects.Instance.SongDetailsDownloader.DownloadShoppingItemDetailsCoroutine(Item));
    }

    /// <summary>
    /// Free, owned, subscription-covered and stored items go to the cabinet; the rest are bought,
    /// on the web shop on desktop and in the store elsewhere.
    /// </summary>
    public void OnBuyButtonClick(bool isFromDetailsPopup)
    {
        if (Item == null)
            return;

        var source = GetPurchaseSource(isFromDetailsPopup);
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopBuyButton, source.AppendParameters(new Dictionary<string, string>
        {
            { "Song ID", Item.SongId.ToString(CultureInfo.InvariantCulture) },
            { "Song Name", Item.SongName.Get() },
            { "Composer Name", Item.ComposerName.Get() },
            { "Instrument", Item.Instrument.Get() }
        }, "Source"));

        var downloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
        bool isFree = Item.IsFree || FreeScoresManager.CheckIfScoreIsFree(Item.SongId);
        bool isCovered = isFree || IAPManager.IsPurchased(Item.SongId) || AccessManager.Instance.Subscription.IsSubscriptionActive;

        if (downloader.CheckIfItemStored(Item))
        {
            if (Item.IsBundle)
                BasicObjects.Instance.ScreenManager.Scores.OpenBundleLocalFolder(Item.SongName.Get());
            else
                BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(Item.SongId);
        }
        else if (isCovered)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            if (Item.IsBundle && !Item.IsBand && Item.BundleItemsData != null)
            {
                var songIds = new List<int>();
                foreach (var bundleItem in Item.BundleItemsData)
                    songIds.Add(bundleItem.SongId);
                downloader.SaveListOfSongsInFolderAndImport(songIds, Item.SongName.Get(), OnShoppingItemAddedToCabinet);
            }
            else
                downloader.SaveSongToCabinet(Item.SongId, AccessManager.Instance.Subscription.IsSubscriptionActive, OnShoppingItemAddedToCabinet, Item.IsBundle, Item.IsBundle ? Item.SongName.Get() : "");
            // As on the product page: while a subscription is active the download is logged as a
            // subscription download, else a score not bought is recorded as a free take.
            if (AccessManager.Instance.Subscription.IsSubscriptionActive)
                downloader.LogSubscriptionDownload(Item.SongId);
            else if (!IAPManager.IsPurchased(Item.SongId))
                ProductPagePanelBehaviour.RecordFreeTake(this, Item.SongId);
        }
        else if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
        {
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop(InstrumentDataConverter.GetInstrumentId(Item.Instrument.English).ToString(CultureInfo.InvariantCulture), Item.SongId);
        }
        else
        {
            PersistentSingletonPrefab<IAPManager>.Instance.BuyConsumable(Item.PriceCode, Item.SongId, InstrumentDataConverter.GetInstrumentId(Item.Instrument.Get()),
                Item.ComposerName.English + " - " + Item.SongName.English, Item.IsBundle, null, Item.IsInWishlist, source);
        }
    }

    public void OnShoppingItemAddedToCabinet(bool success, bool isBundle, int songId)
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        if (!isBundle)
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DownloadFullSongAsync(songId);
        else
            BasicObjects.Instance.ScreenManager.Scores.Reload();

        UpdatePrice();
    }
}
