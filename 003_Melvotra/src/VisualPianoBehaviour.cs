/*
 * Builds and animates an on-screen piano keyboard that lights keys while music plays. Setup picks
 * one of three keyboard layouts, sizes the background image to the canvas width, and creates a key
 * object for each entry in that layout's white/black table, storing it in an 88-slot Keys list.
 * Notes arrive through DisplayNote, which starts a coroutine: after a delay it raises that key's
 * counter, colours the key, can place a highlighter on the score, and after an adjusted time
 * lowers the counter again. A key stays lit while its counter is above zero, so notes on the same
 * key can overlap. The static name tables and GetKeyName are also used by the settings popup and
 * the key objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class VisualPianoBehaviour : MonoBehaviour {
    public CanvasScaler MenuCanvasScaler;
    public Canvas VisualPianoSettingsCanvas;

	public PScrollerBehaviour PScroller;
    public RectTransform VisualPianoHighlighter;

    public RawImage VisualPianoImage;
    public RectTransform VisualPianoRect;

    public Texture VisualKeyboardEasy;
    public Texture VisualKeyboardNormal;
    public Texture VisualKeyboardFull;

    public RectTransform BaseIndicator;
    public float InstrumentHeight;

    /// <summary>
    /// One counter per key, holding how many display coroutines are currently lighting that key.
    /// </summary>
    public List<int> NoteStates = new List<int>();
    /// <summary>
    /// Holds 88 slots indexed by key code; slots the chosen layout does not cover stay null.
    /// </summary>
    List<VisualPianoKeyBehaviour> Keys = new List<VisualPianoKeyBehaviour>();

    Vector2 EWhiteKeySize = new Vector2(49.45454f,174.5455f);
    Vector2 EFirstWhiteKeyPos = new Vector2(-732.62f, -2f);
    Vector2 EBlackKeySize = new Vector2(23.5f, 113.4f);
    float EDistX = 52.36500f;
    /// <summary>
    /// In each layout table, 1 is a white key and 2 is a black key, listed from left to right.
    /// </summary>
    int[] EWhites = new int[] { 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 2,
        1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1};
    /// <summary>
    /// EWhites[0] is key code 15; the normal layout starts at code 3, and the full layout at code
    /// 0.
    /// </summary>
    int EStartIndex = 15;
    float EBaseStart = 157.8f;
    float EBasewidth = 366.99f;

    Vector2 NWhiteKeySize = new Vector2(33.65f, 117.37f);
    Vector2 NFirstWhiteKeyPos = new Vector2(-744.14f, -1.5f);
    Vector2 NBlackKeySize = new Vector2(15.848f, 76.763f);
    float NDistX = 35.42857f;
    int[] NWhites = new int[]{1,2,1,2,1,1,2,1,2,1,2,1,1,2,1,2,1,1,2,1,2,1,2,1,1,2,1,2,1,1,2,1,2,1,2,1,1,2,1,2,1,1,2,1,2,1,2,1,1,2,1,2,1,1,2,1,2,1,2,1,1,2,1,2,1,1,2,1,2,1,2,1,1};
    int NStartIndex = 3;
    float NBaseStart = 106.82f;
    float NBasewidth = 248.27f;

    Vector2 FWhiteKeySize = new Vector2(28f, 98.6f);
    Vector2 FFirstWhiteKeyPos = new Vector2(-748f, -1);
    Vector2 FBlackKeySize = new Vector2(13.5f, 63.5f);
    int[] FWhites = new int[] { 1, 2, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1,
        1, 2, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1,
        2, 1, 2, 1, 1, 2, 1, 2, 1, 2, 1, 1 };
    float FDistX = 29.347f;
    float FBaseStart = 15.21f;
    float FBasewidth = 205.21f;

    /// <summary>
    /// Rows are indexed by part and columns by staff, each wrapped with modulo in UpdateNote.
    /// </summary>
    Color[,] KeyboardColors;
    public RectTransform KeyPrefab;
    public RectTransform BlackKeyPrefab;
    public Transform WhiteNotesContainer;
    public Transform BlackNotesContainer;

    /// <summary>
    /// Each index is a semitone counted from C; black-key entries carry both spellings on two
    /// lines.
    /// </summary>
    public static string[] LongNoteNames = new string[] { "DO", "DO#\nRE♭", "RE", "RE#\nMI♭", "MI", "FA", "FA#\nSO♭", "SO", "SO#\nLA♭", "LA", "LA#\nSI♭", "SI" };
    public static string[] ShortNoteNames = new string[] { "C", "C#\nD♭", "D", "D#\nE♭", "E", "F", "F#\nG♭", "G", "G#\nA♭", "A", "A#\nB♭", "B" };

    public void SetupVisualPiano(int mode
        , CanvasScaler menuCanvasScaler
        , Canvas vpSettings
		, PScrollerBehaviour pScroller
        , RectTransform highlighter)
    {
        MenuCanvasScaler = menuCanvasScaler;
        VisualPianoSettingsCanvas = vpSettings;
		PScroller = pScroller;
        VisualPianoHighlighter = highlighter;
        // The lists grow by 88 on every call, so Setup is meant to run once per instance.
        for (int i=0;i<88;i++) {
            NoteStates.Add(0);
            Keys.Add(null);
        }

        // Both rows are the same, so only the staff picks the colour: staff 0 is green and staff 1
        // is pink, whatever the part.
        KeyboardColors = new Color[,] { { SETTINGS.MelvotraGreen, SETTINGS.MelvotraPink }, { SETTINGS.MelvotraGreen, SETTINGS.MelvotraPink} };
        if (mode == 1) {
            VisualPianoImage.texture = VisualKeyboardEasy;
            // The keyboard fills the reference width and keeps the texture's aspect ratio: a
            // 2000x500 texture on a width of 1080 gives a height of 270.
            VisualPianoRect.sizeDelta = new Vector2(MenuCanvasScaler.referenceResolution.x, MenuCanvasScaler.referenceResolution.x / VisualKeyboardEasy.width * VisualKeyboardEasy.height);

            float curX = EFirstWhiteKeyPos.x;
            for (int i = 0; i < EWhites.Length; i++) {
                if (EWhites[i] == 1) {
                    RectTransform newKey = Instantiate(KeyPrefab);
                    newKey.SetParent(WhiteNotesContainer);
                    newKey.localScale = Vector3.one;
                    newKey.sizeDelta = EWhiteKeySize;
                    newKey.anchoredPosition = new Vector2(curX, EFirstWhiteKeyPos.y);
                    // curX moves only past white keys, so each black key is placed from the white
                    // key just before it.
                    curX += EDistX;
                    Keys[EStartIndex +i] = newKey.GetComponent<VisualPianoKeyBehaviour>();
                    Keys[EStartIndex + i].SetKeyCode(EStartIndex + i, true);
                } else {
                    RectTransform newKey = Instantiate(BlackKeyPrefab);
                    newKey.SetParent(BlackNotesContainer);
                    newKey.localScale = Vector3.one;
                    newKey.sizeDelta = EBlackKeySize;
                    // This puts the black key half a step back, between its neighbours: the first
                    // white key sits at -732.62, curX moves to -680.255, and the black key lands
                    // at -706.4375.
                    newKey.anchoredPosition = new Vector2(curX - EDistX / 2.0f, EFirstWhiteKeyPos.y);
                    Keys[EStartIndex + i] = newKey.GetComponent<VisualPianoKeyBehaviour>();
                    Keys[EStartIndex + i].SetKeyCode(EStartIndex + i, false);
                }
            }
            BaseIndicator.anchoredPosition=new Vector2(EBaseStart, BaseIndicator.anchoredPosition.y);
            BaseIndicator.sizeDelta = new Vector2(EBasewidth, BaseIndicator.sizeDelta.y);
        } else if (mode == 2) {
            VisualPianoImage.texture = VisualKeyboardNormal;
            VisualPianoRect.sizeDelta = new Vector2(MenuCanvasScaler.referenceResolution.x, MenuCanvasScaler.referenceResolution.x / VisualKeyboardNormal.width * VisualKeyboardNormal.height);

            float curX = NFirstWhiteKeyPos.x;
            for (int i = 0; i < NWhites.Length; i++) {
                if (NWhites[i] == 1) {
                    RectTransform newKey = Instantiate(KeyPrefab);
                    newKey.SetParent(WhiteNotesContainer);
                    newKey.localScale = Vector3.one;
                    newKey.sizeDelta = NWhiteKeySize;
                    newKey.anchoredPosition = new Vector2(curX, NFirstWhiteKeyPos.y);
                    curX += NDistX;
                    Keys[NStartIndex + i] = newKey.GetComponent<VisualPianoKeyBehaviour>();
                    Keys[NStartIndex + i].SetKeyCode(NStartIndex + i, true);
                } else {
                    RectTransform newKey = Instantiate(BlackKeyPrefab);
                    newKey.SetParent(BlackNotesContainer);
                    newKey.localScale = Vector3.one;
                    newKey.sizeDelta = NBlackKeySize;
                    newKey.anchoredPosition = new Vector2(curX - NDistX / 2.0f, NFirstWhiteKeyPos.y);
                    Keys[NStartIndex + i] = newKey.GetComponent<VisualPianoKeyBehaviour>();
                    Keys[NStartIndex + i].SetKeyCode(NStartIndex + i, false);
                }
            }
            BaseIndicator.anchoredPosition = new Vector2(NBaseStart, BaseIndicator.anchoredPosition.y);
            BaseIndicator.sizeDelta = new Vector2(NBasewidth, BaseIndicator.sizeDelta.y);
        } else {
            VisualPianoImage.texture = VisualKeyboardFull;
            VisualPianoRect.sizeDelta = new Vector2(MenuCanvasScaler.referenceResolution.x, MenuCanvasScaler.referenceResolution.x / VisualKeyboardFull.width * VisualKeyboardFull.height);
            float curX = FFirstWhiteKeyPos.x;
            for (int i = 0; i < FWhites.Length; i++) {
                if (FWhites[i] == 1) {
                    RectTransform newKey = Instantiate(KeyPrefab);
                    newKey.SetParent(WhiteNotesContainer);
                    newKey.localScale = Vector3.one;
                    newKey.sizeDelta = FWhiteKeySize;
                    newKey.anchoredPosition = new Vector2(curX, FFirstWhiteKeyPos.y);
                    curX += FDistX;
                    // The full table uses its own index as the key code, with no start offset.
                    Keys[i] = newKey.GetComponent<VisualPianoKeyBehaviour>();
                    Keys[i].SetKeyCode(i, true);
                } else {
                    RectTransform newKey = Instantiate(BlackKeyPrefab);
                    newKey.SetParent(BlackNotesContainer);
                    newKey.localScale = Vector3.one;
                    newKey.sizeDelta = FBlackKeySize;
                    newKey.anchoredPosition = new Vector2(curX - FDistX / 2.0f, FFirstWhiteKeyPos.y);
                    Keys[i] = newKey.GetComponent<VisualPianoKeyBehaviour>();
                    Keys[i].SetKeyCode(i, false);
                }
            }
            BaseIndicator.anchoredPosition = new Vector2(FBaseStart, BaseIndicator.anchoredPosition.y);
            BaseIndicator.sizeDelta = new Vector2(FBasewidth, BaseIndicator.sizeDelta.y);
        }
        ResetNotes();
    }
    public void Stop() {
        if (gameObject == null || !gameObject.activeSelf) {
            return;
        }
        // Coroutines are stopped before the reset so that none of them can lower a counter that
        // was just set to zero.
        StopAllCoroutines();
        ResetNotes();

    }
    public void ResetNotes() {
        for (int i=0;i<NoteStates.Count;i++) {
            NoteStates[i] = 0;
        }
        for (int i=0;i<Keys.Count;i++) {
            if (Keys[i]!=null) { 
                Keys[i].ResetKey();
            }
        }
        if (VisualPianoHighlighter!= null ) {
            VisualPianoHighlighter.gameObject.SetActive(false);
        }
    }
    public void DisplayNote(float startingDelay,int keyCode, float displayTime, bool tied, int part, int staff, int alter = 0, bool highlightInScore = false, float posX = 0.0f, float posY = 0.0f, float measureHeight = 0.0f) {
        // Unity cannot start a coroutine on an inactive object, so notes sent while the piano is
        // hidden are dropped.
        if (!gameObject.activeSelf) {
            return;
        }
        StartCoroutine(DisplayNoteCoroutine(startingDelay,keyCode,displayTime,tied,part,staff, alter, highlightInScore,posX,posY,measureHeight));
    }
    float AdjustVisualNoteLength(float displayTime, bool tied = false) {
        float calculatedDisplayTime = 0.0f;
        if (tied) {
            // if note is tied then we adjust it so as it keeps its color and don't blink, which would be wrong if the note is only slightly displayed (not much time until the next note beat)
            calculatedDisplayTime = displayTime + 0.06f;
        } else {
            // A note that is not tied is shortened by BlinkTime so that repeated notes on one key
            // show a visible gap. The result never drops below 40% of the length: for 1.0 s, the
            // result is max(1.0 - BlinkTime, 0.4).
            float calculatedDisplayTimeA = displayTime - VisualInstrumentsManagerBehaviour.BlinkTime;

            float blinkingLimit = 0.4f ; // if too small blinking times then we keep the visual note colored
            float calculatedDisplayTimeB = blinkingLimit * displayTime;
            calculatedDisplayTime = Mathf.Max(calculatedDisplayTimeA, calculatedDisplayTimeB);
        }
        return calculatedDisplayTime;

    }

    IEnumerator DisplayNoteCoroutine(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, int alter, bool highlightInScore = false, float posX = 0.0f, float posY = 0.0f, float measureHeight = 0.0f) {
        // Codes at or beyond the list size, for example before Setup has run, skip the whole
        // display.
        if (NoteStates.Count>keyCode) { 
            yield return new WaitForSeconds(startingDelay);
            // The counter goes up, not to a fixed value, so an earlier note still running on this
            // key does not switch it off too soon.
            NoteStates[keyCode]++;
            UpdateNote(keyCode,part,staff,alter);
            if (highlightInScore) {
                VisualPianoHighlighter.gameObject.SetActive(true);
                // Without paging, the highlighter is placed in local coordinates. With paging, it
                // is scaled by the current page's scale, and its position is mapped to the pages
                // by the cursor's converter.
                if (!StudioInitializerBehaviour.PPagingOn) {
                    VisualPianoHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight);
                    VisualPianoHighlighter.localPosition = new Vector3(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY, 0.0f);
                } else {
					VisualPianoHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight)*PScroller.CurPage.ContainerScale;
					VisualPianoHighlighter.anchoredPosition=PScroller.PCursor.GetComponent<PCursorBehaviour>().TranslateCursorAnchoredPosToPages(new Vector2(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY));
                }
            }
            float calculatedDisplayTime=AdjustVisualNoteLength(displayTime, tied);
            yield return new WaitForSeconds(calculatedDisplayTime);
            NoteStates[keyCode]--;
            UpdateNote(keyCode, part,staff,alter);
            // The highlighter is hidden when any note ends, even one that did not turn it on.
            VisualPianoHighlighter.gameObject.SetActive(false);
        }
        yield return null;
    }
    public static string GetKeyName(int keycode, int captionsMode,int alter) {
        // The code is shifted by 9 so that code 0 names A, and alter is taken off so that the base
        // letter is the written note. For example, code 4 with alter -1 gives (4 + 9 + 1) % 12 =
        // 2, so D becomes D♭.
        int i = (keycode + 9 - alter)%LongNoteNames.Length;
        string alterString = "";
        for (int j = 0; j < Mathf.Abs(alter); j++) {
            alterString += (alter<0)?"♭":"#";
        }
        switch(captionsMode) {
            case 0:
            return ShortNoteNames[i]+alterString;
            case 1:
            string noteName=ShortNoteNames[i] + alterString;
            // Mode 1 follows the German naming: a plain B becomes H, and B♭ becomes B.
            if (noteName=="B") {
                noteName = "H";
            } else if (noteName=="B♭") {
                noteName = "B";
            }
            return noteName;
            case 2:
            return LongNoteNames[i] + alterString;
            default:
            // Any mode other than 0, 1 or 2 gives an empty caption.
            return "";
        }
    }
    void UpdateNote(int keyCode, int part, int staff, int alter) {
        if (Keys[keyCode] != null) {            
            // Keys that no layout created are skipped; a key is coloured while its counter is
            // positive and hidden at zero.
            if (NoteStates[keyCode] > 0) {
                int partIndex =part % KeyboardColors.GetLength(0);
                int staffindex =staff% KeyboardColors.GetLength(1);
                Keys[keyCode].Display(KeyboardColors[partIndex,staffindex],alter);
            } else {
                Keys[keyCode].Hide();
            }
        }
    }
    // user requests settings
    public void OpenSettings() {
        // The settings popup can be opened only while playback is stopped.
        if(!StudioPlayerBehaviour.Instance.IsPlaying) {
            BasicObjects.Instance.PopupInitializer.OpenPopup(VisualPianoSettingsCanvas);
        }
    }
    void Update()
    {
        
    }
}
