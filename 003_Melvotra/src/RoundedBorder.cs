/*
 * Passes the rect size, twice the corner radius and the border thickness to the rounded-corner
 * material. A negative radius means half the shorter side, which gives fully rounded ends.
 */
using UnityEngine;
using Nobi.UiRoundedCorners;

public class RoundedBorder : ImageWithRoundedCorners
{
    public float thickness;
    public override void Refresh()
    {
        var rect = (transform as RectTransform).rect;

        var usedRadius = radius;
        if (radius < 0)
        {
            var size = (gameObject.transform as RectTransform).rect.size;
            usedRadius = Mathf.Min(size.x, size.y) / 2;
        }

        // Outside phone mode, the thickness passed is one larger.
        image.materialForRendering.SetVector(Props, new Vector4(rect.width, rect.height, usedRadius * 2, SETTINGS.PhoneMode ? thickness : thickness + 1));
    }
}
