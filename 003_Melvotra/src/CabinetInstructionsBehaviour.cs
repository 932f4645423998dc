/*
 * Arranges the cabinet instructions overlay whenever it opens or its situation changes. With no
 * active subscription and the countdown promo hidden, it makes room for the free-trial
 * instructions; otherwise it restores the plain layout. OnOpened records the orientation and promo
 * visibility it laid out for. LateUpdate compares them each frame and calls OnOpened again when
 * either differs.
 */
using UnityEngine;
using UnityEngine.UI; // Required when Using UI elements.

public class CabinetInstructionsBehaviour : MonoBehaviour
{
    bool PortraitMode = true;
    public RectTransform InstructionsBottomPart;
    public RectTransform InstructionsRightPart;
    public RectTransform InstructionsRightTop;
    public RectTransform DismissButton;
    public GameObject InstructionsFreeTrial;
    public GameObject InstructionsFreeTrial2;
    public GameObject LandscapeInstructionsFreeTrial;

    public GameObject CountdownPromo;
    /// <summary>
    /// Promo visibility as of the last OnOpened call, which LateUpdate compares with
    /// CountdownPromo.activeSelf.
    /// </summary>
    bool CountdownPromoVisible;

    private void Start()
    {
        PortraitMode = ScreenManager.DeviceIsPortrait();
    }

    public void OnOpened()
    {
        PortraitMode = ScreenManager.DeviceIsPortrait();
        CountdownPromoVisible = CountdownPromo.activeSelf;
        if (!AccessManager.Instance.Subscription.IsSubscriptionActive && !CountdownPromoVisible)
        {
            if (!SETTINGS.PhoneMode)
            {
                // The tablet branch is chosen from Screen height against width, while PortraitMode
                // comes from ScreenManager.DeviceIsPortrait. Portrait keeps the right parts at
                // zero offset and shows both free-trial objects. Landscape pulls the right-side
                // parts 426 units in and shows the landscape free-trial object instead.
                if (Screen.height > Screen.width)
                {
                    InstructionsBottomPart.offsetMin = new Vector2(0, 175);
                    InstructionsBottomPart.offsetMax = new Vector2(0, -1422);
                    InstructionsRightPart.offsetMin = new Vector2(0, 0);
                    InstructionsRightTop.offsetMax = new Vector2(0, 0);
                    InstructionsFreeTrial.SetActive(true);
                    InstructionsFreeTrial2.SetActive(true);
                    LandscapeInstructionsFreeTrial.SetActive(false);
                }
                else
                {
                    InstructionsBottomPart.offsetMin = new Vector2(0, 0);
                    InstructionsBottomPart.offsetMax = new Vector2(-426, -1422);
                    InstructionsRightPart.offsetMin = new Vector2(-426, 141);
                    InstructionsRightTop.offsetMax = new Vector2(-426, 0);
                    InstructionsFreeTrial.SetActive(false);
                    InstructionsFreeTrial2.SetActive(false);
                    LandscapeInstructionsFreeTrial.SetActive(true);
                }
            }
            else
            {
                // Phone mode only changes the bottom part's lower offset and the dismiss button.
                // The free-trial variant pins the button to the top-left corner at (205, -94.5).
                InstructionsBottomPart.offsetMin = new Vector2(0, 98.3f);
                InstructionsFreeTrial.SetActive(true);
                DismissButton.anchorMin = new Vector2(0, 1);
                DismissButton.anchorMax = new Vector2(0, 1);
                DismissButton.anchoredPosition = new Vector2(205, -94.5f);
            }
        }
        else
        {
            if (!SETTINGS.PhoneMode)
            {
                InstructionsBottomPart.offsetMin = new Vector2(0, 0);
                InstructionsBottomPart.offsetMax = new Vector2(0, -1422);
                InstructionsRightPart.offsetMin = new Vector2(0, 0);
                InstructionsRightTop.offsetMax = new Vector2(0, 0);
                InstructionsFreeTrial.SetActive(false);
                InstructionsFreeTrial2.SetActive(false);
                LandscapeInstructionsFreeTrial.SetActive(false);
            }
            else
            {
                InstructionsBottomPart.offsetMin = new Vector2(0, 0);
                InstructionsFreeTrial.SetActive(false);
                // Without the free trial, the button moves to the bottom-right anchor, 235 in from
                // the right and 125 up.
                DismissButton.anchorMin = new Vector2(1, 0);
                DismissButton.anchorMax = new Vector2(1, 0);
                DismissButton.anchoredPosition = new Vector2(-235, 125);
            }
        }
    }

    private void LateUpdate()
    {
        // A promo visibility change redoes the layout in any mode and returns. Because OnOpened
        // stores the new visibility, this fires once per change.
        if (CountdownPromo.activeSelf != CountdownPromoVisible)
        {
            OnOpened();
            return;
        }

        // Phone mode ignores orientation changes.
        if (SETTINGS.PhoneMode)
        {
            return;
        }
        
        if (PortraitMode != ScreenManager.DeviceIsPortrait())
        {
            OnOpened();
        }
    }
}
