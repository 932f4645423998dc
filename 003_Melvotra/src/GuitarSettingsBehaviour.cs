/*
 * Drives a settings popup for a classic guitar, bass or ukulele, where the user picks a caption
 * mode and a hand mode. The choices are stored in PlayerPrefs under keys chosen by GuitarType.
 * OnOpened fills the demo note sprites and then redraws the popup. The caption and hand click
 * handlers write and save their preference before redrawing. UpdatePopUpVisuals reads both
 * preferences back, ticks the matching toggles, mirrors the visuals for a non-zero hand mode and
 * refreshes the demo note names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuitarSettingsBehaviour : MonoBehaviour
{
    public GUITAR_TYPE GuitarType;
    public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;

    public RectTransform GuitarVisual;

    public Texture2D CheckedTexture;
    public Texture2D UncheckedTexture;

    public List<RawImage> CaptionToggleImages;
    public List<RawImage> HandToggleImages;

    public List<Text> DemoNoteNames;
    public List<Image> DemoNoteTextures;

    public List<RectTransform> FretNumberTexts;

    public void OnOpened()
    {
        VisualInstrumentsManager.ResetVisualInstrument();

        for(int i = 0; i < DemoNoteTextures.Count; i++)
        {
            // Classic lays out 6 demo notes per string row and the other types 4. For example,
            // Classic index 7 gives fret 2 and string 2, while Bass index 7 gives fret 4 and
            // string 2.
            int noteInFretCount 
                = GuitarType == GUITAR_TYPE.Classic ? 6 : 4;

            int fret = i % noteInFretCount + 1;
            int string_ = i / noteInFretCount + 1;

            switch (GuitarType)
            {
                case GUITAR_TYPE.Classic:
                    DemoNoteTextures[i].sprite = VisualInstrumentsManager.VisualGuitar.GetKeySprite(fret, string_, 1, true);
                    break;
                case GUITAR_TYPE.Bass:
                    DemoNoteTextures[i].sprite = VisualInstrumentsManager.VisualBass.GetKeySprite(fret, string_, 1, true);
                    break;
                case GUITAR_TYPE.Ukulele:
                    DemoNoteTextures[i].sprite = VisualInstrumentsManager.VisualUkulele.GetKeySprite(fret, string_, 1, true);
                    break;
            }
        }

        UpdatePopUpVisuals();
    }

    private void UpdatePopUpVisuals()
    {
        // These defaults match the PlayerPrefs defaults below and are kept if GuitarType matches
        // no case.
        int captionMode = 1, handMode = 0;

        switch (GuitarType)
        {
            case GUITAR_TYPE.Classic:
                handMode = PlayerPrefs.GetInt("VisualGuitarHandMode", 0);
                captionMode = PlayerPrefs.GetInt("VisualGuitarCaptionsMode", 1);
                break;
            case GUITAR_TYPE.Bass:
                handMode = PlayerPrefs.GetInt("VisualBassHandMode", 0);
                captionMode = PlayerPrefs.GetInt("VisualBassCaptionsMode", 1);
                break;
            case GUITAR_TYPE.Ukulele:
                handMode = PlayerPrefs.GetInt("VisualUkuleleHandMode", 0);
                captionMode = PlayerPrefs.GetInt("VisualUkuleleCaptionsMode", 1);
                break;
        }

        // Each toggle's list index is the mode value it stands for, so a stored mode with no
        // matching index leaves every toggle unchecked.
        for (int i = 0; i < CaptionToggleImages.Count; i++)
        {
            CaptionToggleImages[i].texture = i == captionMode ? CheckedTexture : UncheckedTexture;
        }

        for (int i = 0; i < HandToggleImages.Count; i++)
        {
            HandToggleImages[i].texture = i == handMode ? CheckedTexture : UncheckedTexture;
        }

        // Any hand mode other than 0 flips the guitar visual horizontally by negating its X scale.
        GuitarVisual.localScale = new Vector3(handMode == 0 ? 1 : -1, 1);

        for(int i = 0; i < DemoNoteNames.Count; i++)
        {
            // Each note name gets the same X sign as the guitar visual.
            DemoNoteNames[i].GetComponent<RectTransform>().localScale = new Vector3(handMode == 0 ? 1 : -1, 1);
            // This uses the same index-to-fret and string mapping as OnOpened, so each name lines
            // up with its sprite.
            int noteInFretCount
                = GuitarType == GUITAR_TYPE.Classic ? 6 : 4;

            int fret = i % noteInFretCount + 1;
            int string_ = i / noteInFretCount + 1;

            string text = "";

            switch (GuitarType)
            {
                case GUITAR_TYPE.Classic:
                    text = VisualInstrumentsManager.VisualGuitar.GetKeyText(fret, string_, 1, true);
                    break;
                case GUITAR_TYPE.Bass:
                    text = VisualInstrumentsManager.VisualBass.GetKeyText(fret, string_, 1, true);
                    break;
                case GUITAR_TYPE.Ukulele:
                    text = VisualInstrumentsManager.VisualUkulele.GetKeyText(fret, string_, 1, true);
                    break;
            }

            DemoNoteNames[i].text = text;
        }

        // The fret numbers take the same flip as the guitar visual and the note names.
        for(int i = 0; i < FretNumberTexts.Count; i++)
            FretNumberTexts[i].localScale = new Vector3(handMode == 0 ? 1 : -1, 1);
    }

    public void ClosePopUp()
    {
        VisualInstrumentsManager.ResetVisualInstrument();
        // The popup is closed through the Canvas on this same GameObject.
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }

    public void OnSetCaptionClick(int captionMode)
    {
        // The guitar key is the fallback, covering Classic and any type not listed below.
        string captionPrefs = "VisualGuitarCaptionsMode";

        switch (GuitarType)
        {
            case GUITAR_TYPE.Bass:
                captionPrefs = "VisualBassCaptionsMode";
                break;
            case GUITAR_TYPE.Ukulele:
                captionPrefs = "VisualUkuleleCaptionsMode";
                break;
        }

        PlayerPrefs.SetInt(captionPrefs, captionMode);
        // Saving right away means the preference is already written when UpdatePopUpVisuals reads
        // it back.
        PlayerPrefs.Save();

        UpdatePopUpVisuals();
    }

    public void OnSetHandClick(int handMode)
    {
        string handPrefs = "VisualGuitarHandMode";

        switch (GuitarType)
        {
            case GUITAR_TYPE.Bass:
                handPrefs = "VisualBassHandMode";
                break;
            case GUITAR_TYPE.Ukulele:
                handPrefs = "VisualUkuleleHandMode";
                break;
        }

        PlayerPrefs.SetInt(handPrefs, handMode);
        PlayerPrefs.Save();

        UpdatePopUpVisuals();
    }
}
