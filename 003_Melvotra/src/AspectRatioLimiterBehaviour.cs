/*
 * Narrows the camera viewport on editor, Mac and PC so screens wider than SETTINGS.LANDSCAPE_RATIO
 * get empty side bars of equal width.
 */
using UnityEngine;

public class AspectRatioLimiterBehaviour : MonoBehaviour
{
    public Camera MyCamera;

    public void UpdateSideBorders()
    {
        if (MyPlatform.EDITOR || MyPlatform.MAC || MyPlatform.PC)
        {
            Vector2 resolutionRatio = new Vector2(Screen.width, Screen.height);
            float assetRatio = resolutionRatio.x / resolutionRatio.y;

            if (assetRatio > SETTINGS.LANDSCAPE_RATIO)
            {
                // hidePart is the share of width to hide; if the ratio setting were 1.6 on a 2.0
                // screen, 1 - 0.8 hides 0.2.
                LimitWidth(1 - (SETTINGS.LANDSCAPE_RATIO / assetRatio));
            }
            else
            {
                LimitWidth(0);
            }
        }
    }

    void LimitWidth(float hidePart)
    {
        // Half of hidePart goes on each side, and the vertical placement is left as it was.
        MyCamera.rect = new Rect(hidePart / 2, MyCamera.rect.y, 1 - hidePart, MyCamera.rect.height);
    }
}
