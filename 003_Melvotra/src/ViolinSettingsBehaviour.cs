/*
 * Runs the settings popup shared by the violin, viola and cello displays, and keeps a separate
 * caption mode for each instrument. Opening the popup works out which instrument is shown from
 * which visual the manager holds, then titles the popup to match and fills in demo note images.
 * UpdatePopUpVisuals reads that instrument's stored mode, ticks the matching checkbox and rewrites
 * the demo note names. A caption click stores the new mode under the current instrument's
 * PlayerPrefs key and repaints the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class ViolinSettingsBehaviour : MonoBehaviour
{
    enum ViolinType {
        Violin,
        Viola,
        Cello
    }

    public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;

    public Text TitleText;
    /// <summary>
    /// Set by OnOpened; every later read of a prefs key, and every sprite or text query, depends on
    /// it.
    /// </summary>
    ViolinType MyType = ViolinType.Violin;

    public Texture2D CheckedTexture;
    public Texture2D UncheckedTexture;

    public List<RawImage> CaptionToggleImages;
    public List<Text> DemoNoteNames;
    public List<Image> DemoNoteTextures;

    public void OnOpened() {
        // Viola is checked before cello, so if both visuals exist the popup treats the instrument
        // as a viola.
        if (VisualInstrumentsManager.VisualViola!=null) {
            MyType = ViolinType.Viola;
        } else if (VisualInstrumentsManager.VisualCello != null) {
            MyType = ViolinType.Cello;
        } else {
            MyType = ViolinType.Violin;
        }
        switch (MyType) {
            case ViolinType.Viola:
            TitleText.text = VOCABULARY.VISettingsTitleViola.Get();
            break;
            case ViolinType.Cello:
            TitleText.text = VOCABULARY.VISettingsTitleCello.Get();
            break;
            default:
            TitleText.text = VOCABULARY.VISettingsTitleViolin.Get();
            break;
        }
        VisualInstrumentsManager.ResetVisualInstrument();
        // Demo cells run across the four strings first, then step down a finger: i = 5 gives
        // string 1 and finger 2.
        for (int i=0;i< DemoNoteTextures.Count;i++) {
            int stringIndex = i % 4;
            int fingerIndex = (i / 4) + 1;
            switch (MyType) {
                case ViolinType.Viola:
                DemoNoteTextures[i].sprite = VisualInstrumentsManager.VisualViola.GetKeySprite(stringIndex, fingerIndex,1,true);
                break;
                case ViolinType.Cello:
                DemoNoteTextures[i].sprite = VisualInstrumentsManager.VisualCello.GetKeySprite(stringIndex, fingerIndex, 1, true);
                break;
                default:
                DemoNoteTextures[i].sprite = VisualInstrumentsManager.VisualViolin.GetKeySprite(stringIndex, fingerIndex, 1, true);
                break;
            }
        }        
        // The sprites are set only here, while the names are refreshed again on every caption
        // change.
        UpdatePopUpVisuals();
    }
    void UpdatePopUpVisuals() {
        // Each instrument keeps its own mode key, and 1 is the default when nothing has been
        // stored.
        int captionMode = PlayerPrefs.GetInt("VisualViolinCaptionsMode", 1);
        if (MyType == ViolinType.Viola) {
            captionMode = PlayerPrefs.GetInt("VisualViolaCaptionsMode", 1);
        } if (MyType == ViolinType.Cello) {
            captionMode = PlayerPrefs.GetInt("VisualCelloCaptionsMode", 1);
        }
        for (int i=0;i<CaptionToggleImages.Count;i++) {
            // The checkbox whose index equals the stored mode is shown checked, and all the others
            // unchecked.
            CaptionToggleImages[i].texture = (i == captionMode) ? CheckedTexture : UncheckedTexture;
        }
        for (int i=0;i< DemoNoteNames.Count;i++) {
            int stringIndex = i % 4;
            int fingerIndex = (i / 4) + 1;
            switch (MyType) {
                case ViolinType.Viola:
                DemoNoteNames[i].text = VisualInstrumentsManager.VisualViola.GetKeyText(stringIndex, fingerIndex, 1, true);
                break;
                case ViolinType.Cello:
                DemoNoteNames[i].text = VisualInstrumentsManager.VisualCello.GetKeyText(stringIndex, fingerIndex, 1, true);
                break;
                default:
                DemoNoteNames[i].text = VisualInstrumentsManager.VisualViolin.GetKeyText(stringIndex, fingerIndex, 1, true);
                break;
            }
        }
    }
    public  void ClosePopUp() {
        VisualInstrumentsManager.ResetVisualInstrument();
        // The popup closes the Canvas on its own GameObject, so this component must sit next to
        // that Canvas.
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }
    /// <summary>
    /// Stores the mode under the key for the current MyType only, leaving the other instruments'
    /// settings unchanged.
    /// </summary>
    public  void OnSetCaptionClick(int captionMode) {
        switch (MyType) {
            case ViolinType.Viola:
            PlayerPrefs.SetInt("VisualViolaCaptionsMode", captionMode);
            break;
            case ViolinType.Cello:
            PlayerPrefs.SetInt("VisualCelloCaptionsMode", captionMode);
            break;
            default:
            PlayerPrefs.SetInt("VisualViolinCaptionsMode", captionMode);
            break;
        }
        PlayerPrefs.Save();
        UpdatePopUpVisuals();
    }
}
