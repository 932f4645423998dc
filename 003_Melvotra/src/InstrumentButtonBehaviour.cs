/*
 * A menu button for one instrument that reports clicks to the SelectInstrumentsMenuBehaviour it
 * was given. SetInstrument stores the instrument, its display name, the owning menu and whether
 * sub-instruments are offered. SetSelection then colours the text and image, and shows the
 * settings icon only on a selected button that offers sub-instruments. A click goes to the menu by
 * one of two routes. The icon is assigned directly or taken from a finished web request.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Obsolete]
public class InstrumentButtonBehaviour : MonoBehaviour
{
    public Text InstrumentText;
    public RectTransform TextRect;
    public RawImage InstrumentImage;
    public GameObject SettingsIcon;
    public SelectInstrumentsMenuBehaviour SelectInstrumentsMenu;
    public Instrument Instrument;
    public bool SupportsSubInstrument;

    // Use this for initialization
    void Start ()
    {
        // The settings icon stays hidden until SetSelection selects a button that supports
        // sub-instruments.
        SettingsIcon.SetActive(false);
    }

    /// <summary>
    /// Sets the selection color of the button
    /// </summary>
    /// <param name="isSelected"></param>
    /// 
    public void SetSelection(bool isSelected)
    {
        InstrumentText.color = isSelected ? SETTINGS.MelvotraPink : SETTINGS.GreyText;
        InstrumentImage.color = isSelected ? SETTINGS.MelvotraPink : SETTINGS.DefaultInstrumentGrey;

        if (isSelected)
        {
            SettingsIcon.SetActive(SupportsSubInstrument);
        }
		else
		{
            SettingsIcon.SetActive(false);
        }
    }

    public void OnTextureDownloaded(UnityEngine.Networking.UnityWebRequest data)
    {
        // Unity's null check is also true for a destroyed image, so a download that finishes late
        // is dropped instead of throwing.
        if(InstrumentImage == null)
        {
            return;
        }

        InstrumentImage.texture = UnityEngine.Networking.DownloadHandlerTexture.GetContent(data);
        // SetNativeSize resizes the image to the texture's pixel size, so a differently sized icon
        // changes the button's layout.
        InstrumentImage.SetNativeSize();
    }

    public void SetTexture(Texture2D texture)
    {
        InstrumentImage.texture = texture;
        InstrumentImage.SetNativeSize();
    }

    public void SetInstrument(Instrument instrument, SelectInstrumentsMenuBehaviour selectInstrumentsMenu, bool supportsSubInstrument)
    {
        Instrument = instrument;
        InstrumentText.text = instrument.Name;
        SelectInstrumentsMenu = selectInstrumentsMenu;
        SupportsSubInstrument = supportsSubInstrument;
    }

    public void SetTextWidth(float w)
    {
        TextRect.sizeDelta = new Vector2(w, TextRect.sizeDelta.y);
    }

	public void OnInstrumentButtonClick()
	{
		// Instruments with sub-instruments open sub-instrument selection by their ID. Every other
		// instrument is passed to the menu whole, as the chosen instrument.
		if (SupportsSubInstrument)
		{
			SelectInstrumentsMenu.SelectSubInstrument(Instrument.Id);
		}
		else
		{
			SelectInstrumentsMenu.OnInstrumentButtonClick(Instrument);
		}
	}
}
