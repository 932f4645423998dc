/*
 * Sizes and places the shop's bottom toggle bar so its toggles split the canvas reference width
 * evenly. It uses three zones when the shop instrument is the band and four otherwise. In phone
 * mode a second set of safe-area toggles is laid out the same way against the width of their
 * parent rect. SetMode reruns the layout on a tablet orientation change, asking the settings
 * manager which instrument the shop shows.
 */
using UnityEngine;
using UnityEngine.UI; // Required when Using UI elements.

public class BottomPanelBehaviour : MonoBehaviour
{
    public RectTransform MyTransform;

    public RectTransform Toggle0;
    public RectTransform Toggle1;
    public RectTransform Toggle2;
    public RectTransform Toggle3;

    public RectTransform PhoneSafeAreaToggle0;
    public RectTransform PhoneSafeAreaToggle1;
    public RectTransform PhoneSafeAreaToggle2;
    public RectTransform PhoneSafeAreaToggle3;

    public CanvasScaler ShopCanvasScaler;

    public bool PortraitMode = true;

    /// <summary>
    /// Each toggle's height is copied from Toggle0 (or PhoneSafeAreaToggle0), so only widths and x
    /// positions change. Toggle0 keeps whatever position it already has.
    /// </summary>
    public void SetZones(bool isBand)
    {
        var width = ShopCanvasScaler.referenceResolution.x;
        MyTransform.sizeDelta = new Vector2(width, 120);
        // Band example with a reference width of 1536: Toggle0 to Toggle2 become 512 wide at x 0,
        // 512 and 1024. Toggle3 is moved to x 3072, twice the width, outside the bar, and its size
        // is left as it was.
        if (isBand)
        {
            Toggle0.sizeDelta = new Vector2(width / 3, Toggle0.sizeDelta.y);
            Toggle1.sizeDelta = new Vector2(width / 3, Toggle0.sizeDelta.y);
            Toggle2.sizeDelta = new Vector2(width / 3, Toggle0.sizeDelta.y);

            Toggle1.anchoredPosition = new Vector2(width / 3, 0);
            Toggle2.anchoredPosition = new Vector2(width * 2 / 3, 0);
            Toggle3.anchoredPosition = new Vector2(width * 2, 0);

            if (SETTINGS.PhoneMode)
            {
                // The safe-area toggles use their parent's sizeDelta.x rather than the canvas
                // width, so they follow whatever size that parent has been given.
                var parentWidth = PhoneSafeAreaToggle0.parent.GetComponent<RectTransform>().sizeDelta.x;

                PhoneSafeAreaToggle0.sizeDelta = new Vector2(parentWidth / 3, PhoneSafeAreaToggle0.sizeDelta.y);
                PhoneSafeAreaToggle1.sizeDelta = new Vector2(parentWidth / 3, PhoneSafeAreaToggle0.sizeDelta.y);
                PhoneSafeAreaToggle2.sizeDelta = new Vector2(parentWidth / 3, PhoneSafeAreaToggle0.sizeDelta.y);

                PhoneSafeAreaToggle1.anchoredPosition = new Vector2(parentWidth / 3, 0);
                PhoneSafeAreaToggle2.anchoredPosition = new Vector2(parentWidth * 2 / 3, 0);
                PhoneSafeAreaToggle3.anchoredPosition = new Vector2(parentWidth * 2, 0);
            }
        }
        else
        {
            // Four-zone example with width 1536: each toggle is 384 wide, at x 0, 384, 768 and
            // 1152.
            Toggle0.sizeDelta = new Vector2(width / 4, Toggle0.sizeDelta.y);
            Toggle1.sizeDelta = new Vector2(width / 4, Toggle0.sizeDelta.y);
            Toggle2.sizeDelta = new Vector2(width / 4, Toggle0.sizeDelta.y);
            Toggle3.sizeDelta = new Vector2(width / 4, Toggle0.sizeDelta.y);

            Toggle1.anchoredPosition = new Vector2(width / 4, 0);
            Toggle2.anchoredPosition = new Vector2(width * 2 / 4, 0);
            Toggle3.anchoredPosition = new Vector2(width * 3 / 4, 0);

            if (SETTINGS.PhoneMode)
            {
                var parentWidth = PhoneSafeAreaToggle0.parent.GetComponent<RectTransform>().sizeDelta.x;

                PhoneSafeAreaToggle0.sizeDelta = new Vector2(parentWidth / 4, PhoneSafeAreaToggle0.sizeDelta.y);
                PhoneSafeAreaToggle1.sizeDelta = new Vector2(parentWidth / 4, PhoneSafeAreaToggle0.sizeDelta.y);
                PhoneSafeAreaToggle2.sizeDelta = new Vector2(parentWidth / 4, PhoneSafeAreaToggle0.sizeDelta.y);
                PhoneSafeAreaToggle3.sizeDelta = new Vector2(parentWidth / 4, PhoneSafeAreaToggle0.sizeDelta.y);

                PhoneSafeAreaToggle1.anchoredPosition = new Vector2(parentWidth / 4, 0);
                PhoneSafeAreaToggle2.anchoredPosition = new Vector2(parentWidth * 2 / 4, 0);
                PhoneSafeAreaToggle3.anchoredPosition = new Vector2(parentWidth * 3 / 4, 0);
            }
        }
    }

    public void SetMode(bool portrait)
    {
        // Phone mode returns before PortraitMode is touched, so the flag only tracks tablet
        // orientation changes. An unchanged orientation skips the relayout.
        if (SETTINGS.PhoneMode)
        {
            return;
        }
        if (PortraitMode == portrait)
        {
            return;
        }
        PortraitMode = portrait;
        var isBand = BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == InstrumentDataConverter.BandID; // Band
        SetZones(isBand);
    }

    public float GetPanelHeight()
    {
        return 120;
    }
}
