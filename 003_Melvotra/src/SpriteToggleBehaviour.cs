/*
 * Shows SpriteOn or SpriteOff on the toggle's image to match isOn.
 */
using UnityEngine;

public class SpriteToggleBehaviour : AdvancedToggleBehaviour
{
    public Sprite SpriteOn;
    public Sprite SpriteOff;

    public override void UpdateView()
    {
        NativeToggle.image.sprite = NativeToggle.isOn ? SpriteOn : SpriteOff;
    }
}
