/*
 * Text wrapper that can show an icon beside the text; UpdateWidth picks left and right text
 * offsets from whether the icon is active and on which side, then runs the base width calculation.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class IconTextWrapperBehaviour : TextWrapperBehaviour
{
    public RawImage Icon;
    public float LeftOffsetWithoutIcon, RightOffsetWithoutIcon, OffsetWithIcon;
    public bool IsIconLeft = true;

    public void SetIcon(Texture2D texture)
    {
        Icon.texture = texture;
        Icon.gameObject.SetActive(texture != null);
        UpdateWidth();
    }

    public void SetTextAndIcon(string text, Texture2D texture, float maxWidth)
    {
        this.maxWidth = maxWidth;
        SetTextAndIcon(text, texture);
    }

    public void SetTextAndIcon(string text, Texture2D texture)
    {
        Icon.texture = texture;
        // Icon visibility is set before the text so any width update that follows sees it.
        Icon.gameObject.SetActive(texture != null);

        SetText(text);
    }

    public override void UpdateWidth()
    {
        if (Icon != null && Icon.gameObject.activeSelf)
        {
            // A left icon gives the left side OffsetWithIcon and keeps the right side's no-icon
            // offset; a right icon mirrors this.
            LeftOffset = IsIconLeft ? OffsetWithIcon : LeftOffsetWithoutIcon;
            RightOffset = IsIconLeft ? RightOffsetWithoutIcon : OffsetWithIcon;
        }
        else
        {
            LeftOffset = LeftOffsetWithoutIcon;
            RightOffset = RightOffsetWithoutIcon;
        }

        base.UpdateWidth();
    }
}
