/*
 * Lays out the three banner rects inside the banner panel for tablet portrait or landscape,
 * reports the panel height for each mode, and slides the panel sideways with a DOTween tween.
 * SetMode and GetPanelHeight share PortraitMode, and both put phone mode ahead of the orientation.
 */
using DG.Tweening;
using UnityEngine;

public class BannersPanelBehaviour : MonoBehaviour
{
    public RectTransform MyTransform;

    public RectTransform Banner0;
    public RectTransform Banner1;
    public RectTransform Banner2;

    public bool PortraitMode = true;

    public void SetMode(bool portrait)
    {
        if (PortraitMode == portrait)
        {
            return;
        }

        PortraitMode = portrait;

        if (SETTINGS.PhoneMode)
        {
            return;
        }

        // Portrait stacks Banner0 above Banner2 in the left 1024 units, with Banner2 starting 180
        // down, and gives Banner1 the full 360 height at x 1024. Landscape puts Banner0 and
        // Banner2 side by side and shrinks Banner1 to zero size.
        if (PortraitMode)
        {
            MyTransform.sizeDelta = new Vector2(1536, 360);
            Banner0.anchoredPosition = new Vector2(0, 0);
            Banner1.anchoredPosition = new Vector2(1024, 0);
            Banner2.anchoredPosition = new Vector2(0, -1 * (360f / 2));
            Banner0.sizeDelta = new Vector2(1025, 181);
            Banner1.sizeDelta = new Vector2(512, 360);
            Banner2.sizeDelta = new Vector2(1025, 180);
        }
        else
        {
            MyTransform.sizeDelta = new Vector2(2048, 160);
            Banner0.anchoredPosition = new Vector2(0, 0);
            Banner1.anchoredPosition = new Vector2(0, 0);
            Banner2.anchoredPosition = new Vector2(1024, 0);
            Banner0.sizeDelta = new Vector2(1024, 180);
            Banner1.sizeDelta = new Vector2(0, 0);
            Banner2.sizeDelta = new Vector2(1024, 180);
        }
    }

    public float GetPanelHeight()
    {
        if (SETTINGS.PhoneMode)
        {
            return 116;
        }
        if (PortraitMode)
        {
            return 360;
        }
        return 180;
    }

    public void MoveSlider(bool right)
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        // Flips between x 0 and -660. A panel at or near 0 (x above -1) slides left, and any other
        // position slides back to 0.
        if (MyTransform.anchoredPosition.x > -1)
        {
            MyTransform.DOLocalMoveX(-660, 0.2f).SetEase(Ease.OutSine);
        }
        else
        {
            MyTransform.DOLocalMoveX(0, 0.2f).SetEase(Ease.OutSine);
        }
    }
}
