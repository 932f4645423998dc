/*
 * Sets a toggle element's look once at start from IsOn. When on, it hides whichever icon images
 * are assigned; when off, it shows them. In each state the background gets one of two fixed
 * colors, chosen by SETTINGS.PhoneMode.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class BackgroundImageToggleElementBehaviour : MonoBehaviour
{
    public bool IsOn = false;
    public Image Background;
    public Image ImageIcon;
    public RawImage RawIcon;

    // Start is called before the first frame update
    void Start()
    {
        // IsOn is only read here within this class, so the appearance reflects its value at Start.
        if (IsOn)
            OnToggleEnabled();
        else OnToggleDisabled();        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnToggleEnabled()
    {
        // Both icons are optional; only the assigned ones are switched.
        if(ImageIcon != null)
            ImageIcon.enabled = false;

        if (RawIcon != null)
            RawIcon.enabled = false;

        if (SETTINGS.PhoneMode)
            Background.color = new Color(0.22745098f, 0.24313726f, 0.28627452f);
        else Background.color = new Color(0.28627452f, 0.3019608f, 0.34901962f);
    }

    void OnToggleDisabled()
    {
        if (ImageIcon != null)
            ImageIcon.enabled = true;

        if (RawIcon != null)
            RawIcon.enabled = true;

        if(SETTINGS.PhoneMode)
            Background.color = new Color(0.28235295f, 0.3019608f, 0.34509805f);
        else Background.color = new Color(0.88235295f, 0.92156863f, 0.9411765f);
    }
}
