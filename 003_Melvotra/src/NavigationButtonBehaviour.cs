/*
 * Visual state of one navigation tab (highlighted, normal or disabled), shown through the alpha of
 * the icon and label and through the label's font.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationButtonBehaviour : MonoBehaviour
{
    private bool isEnabled = true;

    [Header("UI")]
    public Image image;
    public Text text;

    public Font onFont;
    public Font offFont;

    [Header("Settings")]
    public float onAlpha = 1;
    public float offAlpha = .6f;

    public float disabledAlpha = .2f;

    private void Awake()
    {
        SetHighlighted(false);
    }

    public void SetHighlighted(bool state)
    {
        // While disabled, highlight requests are ignored, so the button keeps its disabled alpha.
        if (isEnabled)
        {
            Color color = image.color;
            color.a = state ? onAlpha : offAlpha;
            image.color = color;
            text.color = color;
            text.font = state ? onFont : offFont;
        }
    }

    public void SetEnabled(bool isEnabled)
    {
        // Enabling a button that is already enabled does nothing. Re-enabling a disabled button
        // resets it to the non-highlighted look.
        if (this.isEnabled && isEnabled)
            return;

        this.isEnabled = isEnabled;

        if (isEnabled)
        {
            SetHighlighted(false);
        }
        else
        {
            Color color = image.color;
            color.a = disabledAlpha;
            image.color = color;
            text.color = color;
            text.font = offFont;
        }
    }
}
