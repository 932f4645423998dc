/*
 * Shows a shop instructions popup whose top image and layout follow the device orientation, which
 * LateUpdate checks every frame. Closing it records in PlayerPrefs that the shop and the wishlist
 * tutorial have been seen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopInstructionsBehaviour : MonoBehaviour
{
    public RawImage TopImage;
    public RectTransform TopImageRect;
    public RectTransform TopSigns;
    public RectTransform MiddleImageRect;
    public RectTransform MiddleRightImageRect;
    public Texture2D TopImagePortrait;
    public Texture2D TopImageLandscape;
    bool PortraitMode = true;
    float TomImageHeightPortrait = 1102f;
    float TomImageHeightLandscape = 866f;

    public void ClosePopup()
    {
        ClosePopup(true);
    }

    /// <summary>
    /// Both flags are saved at once; passing false stores them without closing the popup.
    /// </summary>
    public void ClosePopup(bool doCloseAnimator)
    {
        PlayerPrefs.SetInt("ShopOpenedFirstTime", 1);
        PlayerPrefs.SetInt("WishlistTutorialShown", 1);
        PlayerPrefs.Save();

        if (doCloseAnimator)
            BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
    }

    /// <summary>
    /// Every reference is optional. The middle image's top offset is the negative of the top image
    /// height, so it starts below that image: -1102 in portrait and -866 in landscape.
    /// </summary>
    public void SwitchMode(bool portraitMode)
    {
        PortraitMode = portraitMode;

        if (PortraitMode)
        {
            if (TopImage != null)
                TopImage.texture = TopImagePortrait;
            if (TopImageRect != null)
                TopImageRect.sizeDelta = new Vector2(TopImageRect.sizeDelta.x, TomImageHeightPortrait);
            if (TopSigns != null)
                TopSigns.anchoredPosition = new Vector2(0f, 0f);
            if (MiddleRightImageRect != null)
                MiddleRightImageRect.sizeDelta = new Vector2(MiddleRightImageRect.sizeDelta.x, TomImageHeightPortrait);
            if (MiddleImageRect)
            {
                MiddleImageRect.offsetMin = new Vector2(0f, MiddleImageRect.offsetMin.y);
                MiddleImageRect.offsetMax = new Vector2(0f, -TomImageHeightPortrait);
            }
        }
        else
        {
            if (TopImage != null)
                TopImage.texture = TopImageLandscape;
            if (TopImageRect != null)
                TopImageRect.sizeDelta = new Vector2(TopImageRect.sizeDelta.x, TomImageHeightLandscape);
            if (TopSigns != null)
                TopSigns.anchoredPosition = new Vector2(-25F, 241f);
            if (MiddleRightImageRect != null)
                MiddleRightImageRect.sizeDelta = new Vector2(MiddleRightImageRect.sizeDelta.x, TomImageHeightLandscape);
            if (MiddleImageRect != null)
            {
                MiddleImageRect.offsetMin = new Vector2(0f, MiddleImageRect.offsetMin.y);
                MiddleImageRect.offsetMax = new Vector2(0f, -TomImageHeightLandscape);
            }
        }
    }

    /// <summary>
    /// PortraitMode starts true, so a popup opened in portrait keeps its authored layout until the
    /// orientation first changes.
    /// </summary>
    private void LateUpdate()
    {
        if (PortraitMode != ScreenManager.DeviceIsPortrait())
            SwitchMode(ScreenManager.DeviceIsPortrait());
    }
}
