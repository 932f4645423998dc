using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out the price part of a bundle details page: the buy button widens to fit the displayed
/// price, and the details block shows a preloader until the bundle's songs arrive.
/// </summary>
public class SongDetailsRescalerBehaviour : MonoBehaviour
{
    public GameObject DetailsPreloader;
    public RectTransform BuyButton;
    public Text BuyButtonText;
    public float BuyButtonMinWidth = 300f;
    public float BuyButtonPadding = 80f;

    public string CurrentCurrencyPriceDisplayed { get; private set; }

    public void EnableDetailsPreloader(bool isEnabled)
    {
        DetailsPreloader.SetActive(isEnabled);
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
    }

    /// <summary>
    /// The price is remembered so the page can tell when a late price needs a new layout.
    /// </summary>
    public void SetBundlePageLayout(string currencyPriceDisplayed)
    {
        CurrentCurrencyPriceDisplayed = currencyPriceDisplayed;
        float width = Mathf.Max(BuyButtonMinWidth, BuyButtonText.preferredWidth + BuyButtonPadding);
        BuyButton.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }
}
