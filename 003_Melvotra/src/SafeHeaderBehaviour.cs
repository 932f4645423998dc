/*
 * Moves MainPart down by the safe zone's top padding and then sizes this header vertically to
 * MainPart's bottom edge, so the header grows with the top inset.
 */
using UnityEngine;
using UnityEngine.UI;

public class SafeHeaderBehaviour : MonoBehaviour
{
    public SafeZoneBehaviour SafeZone;
    public RectTransform MainPart;

    [ContextMenu("UpdateLayout")]
    public void UpdateLayout()
    {
        float offset = 0;
        if (SafeZone != null)
        {
            offset = -SafeZone.LocalSafeZonePaddings.top;
        }
        // Very important - do it before measuring header height
        MainPart.anchoredPosition = new Vector2(
            MainPart.anchoredPosition.x,
            offset
        );

        // The shift moves offsetMin with it; for example, a 40 top padding puts MainPart at y -40,
        // and an offsetMin.y of -160 then gives a height of 160.
        float height = - MainPart.offsetMin.y;
        TransformUtils.GetRectTransform(this)
            .SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

}
