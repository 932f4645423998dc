using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents About Us popup.
/// </summary>
public class AboutUsPopupBehaviour : MonoBehaviour
{    
    /// <summary>
    /// Authors text component.
    /// </summary>
    public Text MyText;

    /// <summary>
    /// Authors translation.
    /// </summary>
    public TranslateBehaviour MyTranslation;

    public ScrollRect MainScroll;

    public bool IsOpened;

    // Use this for initialization
    void Start()
    {
    }
    
    /// <summary>
    /// Called when panel was opened.
    /// </summary>
    public void OnOpened()
    {
        IsOpened = true;
        
        //reset scroll rect to the top of the text
        if (MainScroll != null)
        {
            MainScroll.verticalNormalizedPosition = 1;
        }
    }

    /// <summary>
    /// Called when panel was closed.
    /// </summary>
    public void OnClosed()
    {
        IsOpened = false;
    }

    /// <summary>
    /// Lays out the authors text depending on the device orientation.
    /// </summary>
    void Update()
    {
        if(IsOpened)
        {
            // The text is rebuilt every frame while open, so a rotation takes effect at once.
            if (ScreenManager.DeviceIsPortrait())
            {
                MyText.text = MyTranslation.GetLocalizedText();
            }
            else
            {
                string s = MyTranslation.GetLocalizedText();
                string text = "";
                string[] lines = s.Split('\n');
                // Texts under 10 lines are shown unchanged in landscape.
                if (lines.Length < 10)
                {
                    text = s;
                }
                else
                {
                    // In landscape the last 7 lines are joined on one row, separated by four
                    // spaces; e.g. 12 lines give 5 normal lines and one joined row.
                    for (int i = 0; i < lines.Length - 7; i++)
                    {
                        text = text + lines[i] + "\n";
                    }

                    for (int i = lines.Length - 7; i < lines.Length; i++)
                    {
                        text = text + lines[i] + "    ";
                    }
                }
                MyText.text = text;
            }
        }
    }
}
