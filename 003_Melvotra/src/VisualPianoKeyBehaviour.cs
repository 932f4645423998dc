/*
 * Holds the state of one key of the visual piano: its key code, its white or black type, and the
 * caption mode it read at its last reset. Display tints the key and, unless names are hidden,
 * writes its note name in that colour. Hide makes the tint and caption background fully
 * transparent. A mode change reaches a key only after ResetKey runs again.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisualPianoKeyBehaviour : MonoBehaviour
{
    int KeyCode;
    public Text CaptionText;
    public RawImage CaptionBackground;
    public RawImage NoteHighlighter;
    /// <summary>
    /// Cached here, so names shown by Display follow the mode as it was at the last reset.
    /// </summary>
    int CaptionsMode=-1;
    public bool IsWhite=true;
    public void SetKeyCode(int keyCode, bool isWhite) {
        KeyCode = keyCode;
        IsWhite = isWhite;
        ResetKey();
    }
    public void ResetKey() {
        CaptionsMode = PianoSettingsBehaviour.GetCaptionsMode();
        CaptionText.color = Color.white;
        Hide();
    }
    public void Display(Color col, int alter) {
        NoteHighlighter.color = col;
        // The hide flag is read on every Display, so it takes effect without a reset.
        if (PlayerPrefs.GetInt("VisualPianoHideNames", 0) == 0) {
            if (CaptionBackground!=null) {
                CaptionBackground.color = col;
            }
            CaptionText.text = VisualPianoBehaviour.GetKeyName(KeyCode, CaptionsMode, alter);
            CaptionText.gameObject.SetActive(true);
        }
    }
    public void Hide() {
        NoteHighlighter.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        if (CaptionBackground!=null) {
            CaptionBackground.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }
        CaptionText.gameObject.SetActive(false);
    }


}
