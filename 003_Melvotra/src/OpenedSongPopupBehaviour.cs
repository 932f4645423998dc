using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Band details popup: the band's parts, a conductor preview of the whole band, and the bundles
/// that contain it. Buying the band, or owning it, downloads all its parts into one folder.
/// </summary>
public class OpenedSongPopupBehaviour : MonoBehaviour
{
    /// <summary>
    /// The bundle line clicked inside this popup; the bundle popup opened over it reads its item
    /// from here and clears it on close.
    /// </summary>
    public static ShoppingItemBehaviour SelectedPreviewLine { get; set; }

    public ShopBehaviour Shop;
    public Animator BundlePopup;

    public Text TitleTxt;
    public Text ComposerTxt;
    public Text LicenseTxt;
    public Text PriceTxt;
    public GameObject DownloadAllButton;
    public GameObject BuyButton;
    public GameObject DetailsPreloader;

    public RectTransform PartsContent;
    public BundleItemLineBehaviour PartLinePrefab;
    public BundleItemPreviewBehaviour Preview;

    public RectTransform BundlesContent;
    public ShoppingItemBehaviour BundleLinePrefab;

    private ShoppingItemBehaviour currentShoppingItem;

    /// <summary>
    /// Literal "\r" sequences are already line breaks here; blank lines and the spaces around each
    /// line are dropped, so "A \n\n B" becomes "A\nB".
    /// </summary>
    public static string ProcessCredits(string credits)
    {
        if (string.IsNullOrEmpty(credits))
            return "";

        var lines = credits.Split('\n').Select(line => line.Trim()).Where(line => line != "");
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Label of the premium offer for a priced item: its price brought to zero. A known currency
    /// gives the store's zero layout; otherwise the digits of the shown price become one 0, so
    /// "€4.99" reads "€0". Without a price (store not ready) it is the plain premium label.
    /// </summary>
    public static string ProcessZeroPrice(decimal price, string priceString, string currency)
    {
        if (price <= 0)
            return VOCABULARY.GoPremium.Get();

        string zeroPrice = string.IsNullOrEmpty(currency) ? "" : PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraZeroPriceString(currency);
        if (string.IsNullOrEmpty(zeroPrice))
            zeroPrice = Regex.Replace(priceString ?? "", @"\d+([.,]\d+)*", "0");

        return string.Format(VOCABULARY.WithPremiumSubscription.Get(), zeroPrice);
    }

    public void OnOpened()
    {
        currentShoppingItem = Shop.SelectedShoppingItemBehaviour;
        SelectedPreviewLine = null;
        Preview.gameObject.SetActive(false);

        FillData();
        StartCoroutine(DownloadDetailsCoroutine());
    }

    public void OnClosed()
    {
        PreviewPlayerBehaviour.Stop();
        StopAllCoroutines();
        TransformUtils.DestroyChildren(PartsContent);
        TransformUtils.DestroyChildren(BundlesContent);
    }

    public void ClosePopup()
    {
        BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());
    }

    private IEnumerator DownloadDetailsCoroutine()
    {
        if (!currentShoppingItem.Item.HasDetails)
        {
            DetailsPreloader.SetActive(true);
            currentShoppingItem.DownloadSongDetails();
            while (!currentShoppingItem.Item.HasDetails)
                yield return null;
            DetailsPreloader.SetActive(false);

            FillData();
        }

        if (currentShoppingItem.Item.IsPartOfBundle)
            yield return StartCoroutine(DownloadContainingBundlesCoroutine());
    }

    /// <summary>
    /// Lists the bundles that contain the band. For a band the reply is the bundle array itself.
    /// </summary>
    private IEnumerator DownloadContainingBundlesCoroutine()
    {
        var form = new MelvotraWWWForm("iGetSongBundles");
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("id", currentShoppingItem.Item.SongId);

        var tr = new MelvotraRequest(this, form.Form, "", 35, "iGetSongBundles", true);
        yield return tr.coroutine;

        var resultJson = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var response, false);
        tr.Dispose();
        if (resultJson == null)
            yield break;

        TransformUtils.DestroyChildren(BundlesContent);
        foreach (JSONObject container in resultJson.list)
        {
            var bundle = ShoppingItem.FromIGetQuickSongs(container);
            var line = Instantiate(BundleLinePrefab, BundlesContent);
            line.Set(bundle, false, true);
            bundle.ShoppingItemBeh = line;
            line.GetComponent<Button>().onClick.AddListener(() => OnBundleLineClick(line));
        }
    }

    private bool IsEntitled()
    {
        var item = currentShoppingItem.Item;
        return item.IsFree || FreeScoresManager.CheckIfScoreIsFree(item.SongId) || IAPManager.IsPurchased(item.SongId)
               || AccessManager.Instance.Subscription.IsSubscriptionActive;
    }

    private void FillData()
    {
        var item = currentShoppingItem.Item;
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        TitleTxt.text = item.SongName.Get().Trim();
        ComposerTxt.text = item.ComposerName.Get();
        LicenseTxt.text = item.Credits != null ? ProcessCredits(item.Credits.Get().Replace("\\r", "\n").Replace("℗", "(P)")) : "";
        PriceTxt.text = currentShoppingItem.PriceTxt.text;

        bool isEntitled = IsEntitled();
        DownloadAllButton.SetActive(isEntitled);
        BuyButton.SetActive(!isEntitled);

        TransformUtils.DestroyChildren(PartsContent);
        if (item.BundleItemsData != null)
        {
            for (int i = 0; i < item.BundleItemsData.Count; i++)
            {
                var line = Instantiate(PartLinePrefab, PartsContent);
                line.SetData(item.BundleItemsData[i], i == 0, Preview, currentShoppingItem.GetPurchaseSource(true).Location);
            }
        }
    }

    /// <summary>
    /// Shows the band as a whole in the preview: its own audio preview and score image.
    /// </summary>
    public void OpenConductorPreview()
    {
        var item = currentShoppingItem.Item;
        Preview.Set(new BundleItemData(item.SongId, item.SongName.Get(), item.ComposerName.Get(), item.AudioPreviewUrl, item.ImageURL, item.ScoreImageUrl));
    }

    /// <summary>
    /// Opens the bundle popup for a bundle that contains this band.
    /// </summary>
    public void OnBundleLineClick(ShoppingItemBehaviour line)
    {
        SelectedPreviewLine = line;
        BasicObjects.Instance.ScreenManager.OpenAnimator(BundlePopup);
    }

    /// <summary>
    /// Desktop buys on the web shop; elsewhere the store purchase calls OnDownloadAllBandSongsClick
    /// once it is confirmed.
    /// </summary>
    public void OnBuyButtonClick()
    {
        var item = currentShoppingItem.Item;
        if (IsEntitled())
        {
            OnDownloadAllBandSongsClick();
        }
        else if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
        {
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop(InstrumentDataConverter.GetInstrumentId(item.Instrument.English).ToString(CultureInfo.InvariantCulture), item.SongId);
        }
        else
        {
            PersistentSingletonPrefab<IAPManager>.Instance.BuyConsumable(item.PriceCode, item.SongId, InstrumentDataConverter.GetInstrumentId(item.Instrument.Get()),
                item.ComposerName.English + " - " + item.SongName.English, item.IsBundle, this, item.IsInWishlist, currentShoppingItem.GetPurchaseSource(true));
        }
    }

    /// <summary>
    /// Imports every part of the band into a folder named after it.
    /// </summary>
    public void OnDownloadAllBandSongsClick()
    {
        var item = currentShoppingItem.Item;
        var songIds = new List<int>();
        foreach (var part in item.BundleItemsData)
            songIds.Add(part.SongId);

        PreviewPlayerBehaviour.Stop();
        ClosePopup();
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveListOfSongsInFolderAndImport(songIds, item.SongName.Get(), OnBandSongsAddedToCabinet);
    }

    public void OnBandSongsAddedToCabinet(bool success, bool isBundle, int songId)
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        BasicObjects.Instance.ScreenManager.Scores.Reload();
    }
}
