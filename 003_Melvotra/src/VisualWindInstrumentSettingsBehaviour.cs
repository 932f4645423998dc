/*
 * Drives a settings popup for one wind instrument, storing a per-instrument caption mode in
 * PlayerPrefs and showing it as a row of check images. SetMenuInstrument picks the instrument,
 * titles the popup and refreshes the images, and caption clicks and closing then act on that
 * SelectedInstrument. GetSelectedPP maps the instrument to its PlayerPrefs key. Each change or
 * close calls VisualInstrumentsManager.ResetVisualInstrument.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VisualWindInstrumentSettingsBehaviour : MonoBehaviour
{
    public DefaultInstrumentNames SelectedInstrument;
    public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;
    public Texture2D CheckedTexture;
    public Texture2D UncheckedTexture;

    /// <summary>
    /// List index equals caption mode: the image at index N shows CheckedTexture only when the
    /// stored mode is N.
    /// </summary>
    public List<RawImage> CaptionToggleImages;
    public Text TitleText;
    
    public void SetMenuInstrument(DefaultInstrumentNames selectedInstrument)
    {
        SelectedInstrument = selectedInstrument;

        VisualInstrumentsManager.ResetVisualInstrument();
        TitleText.text = VOCABULARY.Settings.Get() + ": " + GetSelectedInstrumentName();
        UpdatePopUpVisuals();
        
    }
    
    private string GetSelectedInstrumentName()
    {
        switch (SelectedInstrument)
        {
            case DefaultInstrumentNames.Trumpet:
                return InstrumentDataConverter.GetInstrumentName(MelvotraInstruments.Trumpet);
            case DefaultInstrumentNames.Flute:
                return InstrumentDataConverter.GetInstrumentName(MelvotraInstruments.Flute);
            case DefaultInstrumentNames.Saxophone:
                return InstrumentDataConverter.GetInstrumentName(MelvotraInstruments.Saxophone);
            case DefaultInstrumentNames.Clarinet:
                return InstrumentDataConverter.GetInstrumentName(MelvotraInstruments.Clarinet);
            case DefaultInstrumentNames.Recorder:
                return InstrumentDataConverter.GetInstrumentName(MelvotraInstruments.Recorder);
            case DefaultInstrumentNames.Oboe:
                return InstrumentDataConverter.GetInstrumentName(MelvotraInstruments.Oboe);
            default:
                // Instruments outside the six listed give an empty name, so the title ends in ":
                // ".
                return "";
        }
    }

    public void OnSetCaptionClick(int captionMode)
    {
        string playerPrefs = GetSelectedPP(SelectedInstrument);
        
        // Instruments without a key save nothing and leave the images and visual instrument as
        // they are.
        if (playerPrefs == "")
            return;
        
        PlayerPrefs.SetInt(playerPrefs, captionMode);
        PlayerPrefs.Save();
        
        UpdatePopUpVisuals();

        VisualInstrumentsManager.ResetVisualInstrument();
    }

    private void UpdatePopUpVisuals()
    {
        // With no stored value the mode defaults to 1, which checks the second image. For example,
        // a stored 0 checks only the first image, while a value at or beyond the list count checks
        // none.
        int captionMode = PlayerPrefs.GetInt(GetSelectedPP(SelectedInstrument), 1);

        for (int index = 0; index < CaptionToggleImages.Count; index++)
        {
            RawImage image = CaptionToggleImages[index];
            image.texture = index == captionMode ? CheckedTexture : UncheckedTexture;
        }
    }

    public static string GetSelectedPP(DefaultInstrumentNames selectedInstrument)
    {
        switch (selectedInstrument)
        {
            case DefaultInstrumentNames.Trumpet:
                return "VisualTrumpetCaptionMode";
            case DefaultInstrumentNames.Flute:
                return "VisualFluteCaptionMode";
            case DefaultInstrumentNames.Saxophone:
                return "VisualSaxophoneCaptionMode";
            case DefaultInstrumentNames.Clarinet:
                return "VisualClarinetCaptionMode";
            case DefaultInstrumentNames.Recorder:
                return "VisualRecorderCaptionMode";
            case DefaultInstrumentNames.Oboe:
                return "VisualOboeCaptionMode";
            default:
                // The empty key is what OnSetCaptionClick tests for to skip saving.
                return "";
        }
    }
    
    public void ClosePopUp()
    {
        VisualInstrumentsManager.ResetVisualInstrument();
        // Closes through the shared popup initializer, passing this object's Canvas.
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }
}
