/*
 * Tints a button's border, icon and text with the active or inactive color, following the
 * interactable state kept by the base class; any of the three may be left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonColorDisableBehaviour : ButtonDisableBehaviour
{
    public Image Border;
    public Image Icon;
    public Text MyText;
    public Color ActiveColor;
    public Color InactiveColor;

    protected override void UpdateView()
    {
        var color = IsInteractable ? ActiveColor : InactiveColor;

        if (Border != null)
        {
            Border.color = color;
        }

        if (Icon != null)
        {
            Icon.color = color;
        }

        if (MyText != null)
        {
            MyText.color = color;
        }
    }
}
