/*
 * Drives the piano settings popup, where the user picks a note naming style and can hide the
 * captions drawn on the visual piano. The naming style lives in PlayerPrefs under one key, and the
 * hide flag under another; the static get and set methods are also what the piano and its keys
 * read. Every handler first writes to PlayerPrefs, then resets the visual instrument, then
 * repaints the popup's sample captions and mode buttons from the saved values.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class PianoSettingsBehaviour : MonoBehaviour {
    public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;

    public Toggle HideCaptions;

    public Text[] NamesModeTexts;
    public Image[] NamesModeBGs;
    public RectTransform DarkBackground;

    public Text[] PianoVisualCaptions;
    public GameObject[] BlackNoteCaptionBackgrounds;
    /// <summary>
    /// Background colour for the mode buttons that are not selected.
    /// </summary>
    Color NavBtnGrey = new Color(0.9647059f, 0.9647059f, 0.9647059f);

    public static int GetCaptionsMode() {
        // -1 is the sentinel for "never chosen", so the first call picks a default from the
        // interface language.
        int captionsMode = PlayerPrefs.GetInt("VisualPianoCaptionsMode",-1);
        if (captionsMode==-1) {
            // French gets mode 2 (DO/RE/MI names), German gets mode 1 (H for B), and all others
            // get mode 0 (letter names); the choice is saved so it is made only once.
            switch (VOCABULARY.GetCurrentLangCode()) {
                case LANGUAGE_CODE.Fr:
                PlayerPrefs.SetInt("VisualPianoCaptionsMode", 2);
                PlayerPrefs.Save();
                break;
                case LANGUAGE_CODE.De:
                PlayerPrefs.SetInt("VisualPianoCaptionsMode", 1);
                PlayerPrefs.Save();
                break;
                default:
                PlayerPrefs.SetInt("VisualPianoCaptionsMode", 0);
                PlayerPrefs.Save();
                break;
            }
            captionsMode = PlayerPrefs.GetInt("VisualPianoCaptionsMode", 0);
        }
        return captionsMode;
    }
    public static void SetCaptionsMode(int captionsMode) {
        PlayerPrefs.SetInt("VisualPianoCaptionsMode", captionsMode);
        PlayerPrefs.Save();
    }
    public void OnOpened() {
        // The toggle mirrors the stored hide flag, where 1 means hidden.
        int hideCaptions = PlayerPrefs.GetInt("VisualPianoHideNames", 0);
        int captionsMode = GetCaptionsMode();
        HideCaptions.isOn = (hideCaptions==1);

        VisualInstrumentsManager.ResetVisualInstrument();
        UpdatePopupImage();
		// Raising the bottom edge of the dark overlay by the instrument's height leaves the
		// instrument itself uncovered.
		DarkBackground.offsetMin = new Vector2(0, VisualInstrumentsManager.GetVisualInstrumentHeight());
    }
    public void UpdatePopupImage() {
        // The repaint runs only when there is exactly one caption per semitone name, so the
        // indexing below stays in range.
        if (PianoVisualCaptions.Length == VisualPianoBehaviour.LongNoteNames.Length) {
            int hideCaptions = PlayerPrefs.GetInt("VisualPianoHideNames", 0);
            int captionsMode = GetCaptionsMode();
            for (int i = 0; i < PianoVisualCaptions.Length; i++) {
                if (hideCaptions == 1) {
                    PianoVisualCaptions[i].text = "";
                } else {
                    // Caption i shows key code i + 3; for i = 0 that gives (3 + 9) % 12 = 0, which
                    // is C or DO.
                    PianoVisualCaptions[i].text = VisualPianoBehaviour.GetKeyName(i + 3, captionsMode,0);
                }
            }
            for (int i = 0; i < BlackNoteCaptionBackgrounds.Length; i++) {
                if (hideCaptions == 1) {
                    BlackNoteCaptionBackgrounds[i].SetActive(false);
                } else {
                    BlackNoteCaptionBackgrounds[i].SetActive(true);
                }
            }
            // The selected mode button gets white text on green and the others get black on grey;
            // NamesModeBGs must be at least as long as NamesModeTexts.
            for (int i = 0; i < NamesModeTexts.Length; i++) {
                NamesModeTexts[i].color = (i ==captionsMode) ? Color.white : Color.black;
                NamesModeBGs[i].color = (i ==captionsMode) ? SETTINGS.MelvotraGreen : NavBtnGrey;
            }
        }

    }

    public void OnClosed() {
        VisualInstrumentsManager.ResetVisualInstrument();
    }

    // buttons
    public void OnCaptionNamesModeSelected(int mode) {
        Debug.Log("OnCaptionNamesModeSelected");
        // The choice is saved before the reset so that keys reading the mode during the reset see
        // the new value.
        SetCaptionsMode(mode);
        VisualInstrumentsManager.ResetVisualInstrument();
        UpdatePopupImage();
    }
    public void OnHideCaptionsToggleClick() {
        int hideCaptions = PlayerPrefs.GetInt("VisualPianoHideNames", 0);
        PlayerPrefs.SetInt("VisualPianoHideNames", HideCaptions.isOn ? 1 : 0);
        PlayerPrefs.Save();
        VisualInstrumentsManager.ResetVisualInstrument();
        UpdatePopupImage();
    }
}
