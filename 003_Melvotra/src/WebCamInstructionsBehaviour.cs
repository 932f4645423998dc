/*
 * Sets the layout of the webcam instructions panel when it opens. Phone mode widens the bottom
 * text. When a visual instrument is available, the circle and the bottom background move to
 * positions that depend on phone mode; otherwise they keep their existing layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class WebCamInstructionsBehaviour : MonoBehaviour
{
    public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;

    public RectTransform CircleRect;
    public RectTransform BottomBG;
    public RectTransform BottomText;

    public void OnOpened()
    {
        if (SETTINGS.PhoneMode)
        {
            BottomText.sizeDelta = new Vector2(966, BottomText.sizeDelta.y);
        }

        if (VisualInstrumentsManager.VisualInstrumentAvailable() == true)
        {
            if (!SETTINGS.PhoneMode)
            {
                CircleRect.anchoredPosition = new Vector2(138, 47);
                BottomBG.offsetMax = new Vector2(0, -105);
            }
            else
            {
                CircleRect.anchoredPosition = new Vector2(92, 27);
                BottomBG.offsetMax = new Vector2(0, -125);
            }
        }
    }
}
