/*
 * Shows a button's enabled or disabled state by swapping the image's sprite and tint; both colors
 * default to white, so the tint is unchanged unless set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSpriteDisableBehaviour : ButtonDisableBehaviour
{
    public Image MyImage;

    public Sprite ActiveSprite;
    public Sprite InactiveSprite;

    public Color ActiveColor = Color.white;
    public Color InactiveColor = Color.white;

    protected override void UpdateView()
    {
        // With neither sprite assigned the current sprite is kept; with only one assigned, the
        // other state shows no sprite.
        if (ActiveSprite != null || InactiveSprite != null)
        {
            MyImage.sprite = IsInteractable ? ActiveSprite : InactiveSprite;
        }

        MyImage.color = IsInteractable ? ActiveColor : InactiveColor;
    }
}
