/*
 * Chooses and labels the product page's bottom buttons and sizes their panel. SetData picks one of
 * two layouts: a single download button when the item is already available to the user, or a pair
 * of go-premium and buy buttons otherwise. It records the choice in IsOneButton and then runs
 * UpdateLayout, which rearranges the pair on tablets by orientation. Clicks are forwarded to the
 * owning ProductPagePanelBehaviour, and SetDownloadProgress overwrites the download label with a
 * percentage.
 */
using System.Globalization;
using System.Linq;
using Melvotra.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductPageBottomButtonsBehaviour : MonoBehaviour
{
    #region Fields

    public ProductPagePanelBehaviour ProductPage;

    public GameObject GoPremiumButton;
    public Text GoPremiumButtonText;
    public GameObject BuyButton;
    public Text BuyButtonText;
    public GameObject DownloadButton;
    public Text DownloadButtonText;

    #region Sizes from Figma
    /// <summary>
    /// Panel heights for each layout and device class; OneButtonTabletHeight also serves as the
    /// height of a landscape tablet's two-button row.
    /// </summary>
    private float OneButtonPhoneHeight = 324;
    private float TwoButtonsPhoneHeight = 519;
    private float TwoButtonsTabletHeight = 618;
    private float OneButtonTabletHeight = 330;
    #endregion

    /// <summary>
    /// Set by SetData and read by UpdateLayout, so UpdateLayout reflects the item passed to the
    /// last SetData.
    /// </summary>
    private bool IsOneButton = true;
    #endregion

    #region Properties

    #endregion

    #region Functions
    public void SetData(ShoppingItem shoppingItem)
    {
        var itemInCabinet = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(shoppingItem.SongId);

        // The item counts as available if it is free (price code "0" or listed as free),
        // purchased, covered by an active subscription, or already in the cabinet other than by
        // subscription.
        if (shoppingItem.PriceCode == "0" || FreeScoresManager.CheckIfScoreIsFree(shoppingItem.SongId) || IAPManager.IsPurchased(shoppingItem.SongId) || AccessManager.Instance.Subscription.IsSubscriptionActive || (itemInCabinet !=null && itemInCabinet.BySubscription==false))
        {
            IsOneButton = true;
            GoPremiumButton.SetActive(false);
            BuyButton.SetActive(false);
            DownloadButton.SetActive(true);
            // Label precedence: free items read PlayForFree, purchased ones Restore and others
            // Download; if the item is stored locally, bundles read Open and single songs are
            // relabelled from their cabinet progress.
            string title = VOCABULARY.Download.Get();
            if (shoppingItem.PriceCode == "0" || FreeScoresManager.CheckIfScoreIsFree(shoppingItem.SongId))
            {
                title = VOCABULARY.PlayForFree.Get();
            }
            else if (IAPManager.IsPurchased(shoppingItem.SongId))
            {
                title = VOCABULARY.Restore.Get();
            }
            if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfItemStored(shoppingItem))
            {
                if (shoppingItem.IsBundle)
                {
                    title = VOCABULARY.Open.Get();
                }

                else if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsInCabinetAndGetDownloadProgress(shoppingItem.SongId) == -1)
                {
                    title = VOCABULARY.Download.Get();
                }
                else if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsInCabinetAndGetDownloadProgress(shoppingItem.SongId) == 100)//if it's downloaded, the button says "Play" (it will say "%" during download progress).
                {
                    title = VOCABULARY.Play.Get();
                }
            }  
            DownloadButtonText.text = title;

            // Only the top offset changes, raising the panel to fit one button.
            TransformUtils.GetRectTransform(this).offsetMax = new Vector2(TransformUtils.GetRectTransform(this).offsetMax.x, SETTINGS.PhoneMode ? OneButtonPhoneHeight : OneButtonTabletHeight);
        }
        else
        {
            IsOneButton = false;
            GoPremiumButton.SetActive(true);
            BuyButton.SetActive(true);
            DownloadButton.SetActive(false);
            if (MyPlatform.PC || MyPlatform.MAC)
            {
                if (AccessManager.Instance.Subscription.IsFreeTrialAvailable())
                {
                    GoPremiumButtonText.text = VOCABULARY.WebShopFreeTrial.Get();
                    BuyButtonText.text = VOCABULARY.WebShopBuy.Get();
                }
                else
                {
                    if (SETTINGS.PhoneMode)
                    {
                        BuyButtonText.text = VOCABULARY.WebShopBuy.Get();
                    }
                    else
                    {
                        BuyButtonText.text = VOCABULARY.WebShopBuy.Get();
                    }

                    GoPremiumButtonText.text = VOCABULARY.WebShopSubscribe.Get();
                }
            }
            else
            {
                // The store product id is a fixed prefix plus the item's price code, used to look
                // up the localised price and currency.
                string productId = "com.rensavia.melvotra.ism" + shoppingItem.PriceCode;
                string melvotraPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(productId);
                decimal price = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(productId);
                string melvotraPriceString = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(productId);

                BuyButtonText.text = string.Format(VOCABULARY.SinglePurchase.Get(), melvotraPriceString);
                if (AccessManager.Instance.Subscription.IsFreeTrialAvailable())
                {
                    GoPremiumButtonText.text = VOCABULARY.WithFreeTrialSubscription.Get();
                }
                else
                {
                    // With no free trial, the go-premium label comes from the go-premium screen's
                    // price formatting, given the decimal price, the price string and the
                    // currency.
                    GoPremiumButtonText.text = BasicObjects.Instance.ScreenManager.GoPremium.ProcessZeroPriceString(price, melvotraPrice, PersistentSingletonPrefab<IAPManager>.Instance.GetCurrency(productId));
                }
            }

            if (SETTINGS.PhoneMode)
            {
                TransformUtils.GetRectTransform(this).offsetMax = new Vector2(TransformUtils.GetRectTransform(this).offsetMax.x, TwoButtonsPhoneHeight);

            }
            else
            {
                // On tablets the two buttons stack in portrait, which needs the taller panel, and
                // sit side by side in landscape, which uses the one-button height.
                TransformUtils.GetRectTransform(this).offsetMax = new Vector2(TransformUtils.GetRectTransform(this).offsetMax.x, Screen.height > Screen.width ? TwoButtonsTabletHeight: OneButtonTabletHeight);
            }
        }

        UpdateLayout();
    }

    public void OnGoPremiumClick()
    {
        ProductPage.OnGoPremiumClick(); 
    }

    public void OnBuyButtonClick()
    {
        ProductPage.OnBuyButtonClick();
    }

    public void OnDownloadButtonClick()
    {
        ProductPage.OnDownloadClick();

    }

    public void UpdateLayout()
    {
        // Only tablets showing two buttons are rearranged; phones and single-button layouts keep
        // what SetData set. Portrait stacks go-premium at y 402 above buy at 114, and landscape
        // places them side by side at x -604 and 604 on one row at y 114.
        if(!SETTINGS.PhoneMode && !IsOneButton)
        {
            if(Screen.height > Screen.width)
            {
                TransformUtils.GetRectTransform(this).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, TwoButtonsTabletHeight);
                TransformUtils.GetRectTransform(GoPremiumButton).anchoredPosition = new Vector2(0, 402);
                TransformUtils.GetRectTransform(BuyButton).anchoredPosition = new Vector2(0, 114);
            }
            else
            {
                TransformUtils.GetRectTransform(this).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, OneButtonTabletHeight); ;
                TransformUtils.GetRectTransform(GoPremiumButton).anchoredPosition = new Vector2(-302 * 2, 114);
                TransformUtils.GetRectTransform(BuyButton).anchoredPosition = new Vector2(302 * 2, 114);
            }
        }
    }

    public void SetDownloadProgress(int progress)
    {
        // Uses the invariant culture so the number has no locale formatting, e.g. 42 gives "42%".
        DownloadButtonText.text = progress.ToString(CultureInfo.InvariantCulture) + "%";
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
    }

    private void Update()
    {

    }
    #endregion
}
