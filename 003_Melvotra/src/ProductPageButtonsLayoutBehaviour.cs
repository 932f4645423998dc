/*
 * Arranges the optional share button and wishlist toggle in one container from their current
 * active state. When both are visible they are spread apart with a separator in a wide container,
 * when one is visible it is centred in a narrow container, and when neither is visible the
 * container is hidden.
 */
using UnityEngine;

public class ProductPageButtonsLayoutBehaviour : MonoBehaviour
{
    #region Fields

    public RectTransform Container;

    public GameObject Separator;

    public RectTransform ShareButton;
    public float PositionX = 85.5f;
    public float SoloWidth = 168;

    public RectTransform WishlistToggle;
    public float DualWidth = 339;
    #endregion

    #region Functions

    public void UpdateLayout()
    {
        var shareIsVisible = ShareButton != null && ShareButton.gameObject.activeSelf;
        var wishlistIsVisible = WishlistToggle != null && WishlistToggle.gameObject.activeSelf;

        Separator.SetActive(shareIsVisible && wishlistIsVisible);
        Container.gameObject.SetActive(shareIsVisible || wishlistIsVisible);

        // With both shown they get -PositionX and PositionX (defaults -85.5 and 85.5) inside a
        // DualWidth of 339, and one alone gets 0 in a SoloWidth of 168. When neither is shown,
        // nothing is repositioned.
        if (shareIsVisible && wishlistIsVisible)
        {
            ShareButton.anchoredPosition = ShareButton.anchoredPosition.GetChanged(-PositionX);
            WishlistToggle.anchoredPosition = WishlistToggle.anchoredPosition.GetChanged(PositionX);
            Container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, DualWidth);
        }
        else if (shareIsVisible)
        {
            ShareButton.anchoredPosition = ShareButton.anchoredPosition.GetChanged(0);
            Container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, SoloWidth);
        }
        else if (wishlistIsVisible)
        {
            WishlistToggle.anchoredPosition = WishlistToggle.anchoredPosition.GetChanged(0);
            Container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, SoloWidth);
        }
    }
    #endregion
}
