using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Visual violin, viola or cello under the score: four strings, each showing where the sounding
/// note is stopped on it. Strings are counted from the lowest (0) to the highest (3); a position
/// is the number of semitones above the open string.
/// </summary>
public class VisualViolinBehaviour : MonoBehaviour
{
    public ViolinType MyViolinType;
    public float InstrumentHeight;
    public int HighestFretNumber;

    public RectTransform MyRect;
    public Canvas VisualViolinSettingsCanvas;
    public PScrollerBehaviour PScroller;
    public RectTransform VisualViolinHighlighter;
    public CanvasScaler MenuCanvasScaler;
    public List<VisualGuitarStringBehaviour> GStrings;
    public RectTransform SettingsButton;
    /// <summary>
    /// Same 18-entry order as VisualGuitarBehaviour.AllKeyTexts; entry 17 is "not active".
    /// </summary>
    public List<Sprite> AllKeySprites;
    /// <summary>
    /// Board length from the nut to the highest position shown, in board units.
    /// </summary>
    public float FingerboardLength = 1400f;

    private List<int> GStringStates = new List<int>();

    const int MinFretsNumber = 7;
    const int MaxFretsNumber = 24;
    const float PhoneScale = 0.75f;

    /// <summary>
    /// Open strings from lowest to highest, as MIDI numbers (a key code + 21): violin G3 D4 A4 E5,
    /// viola C3 G3 D4 A4, cello C2 G2 D3 A3.
    /// </summary>
    static readonly Dictionary<ViolinType, int[]> OpenStrings = new Dictionary<ViolinType, int[]>
    {
        { ViolinType.Violin, new[] { 55, 62, 69, 76 } },
        { ViolinType.Viola, new[] { 48, 55, 62, 69 } },
        { ViolinType.Cello, new[] { 36, 43, 50, 57 } },
    };

    /// <summary>
    /// Semitones above the open string for fingers 0 (open) to 4 in first position.
    /// </summary>
    static readonly int[] FirstPositionFingers = { 0, 2, 4, 5, 7 };

    /// <summary>
    /// Score instrument ids: 43 violin, 233 viola, 100 cello.
    /// </summary>
    public static ViolinType GetViolinType(int instrumentId)
    {
        switch (instrumentId)
        {
            case 233: return ViolinType.Viola;
            case 100: return ViolinType.Cello;
            default: return ViolinType.Violin;
        }
    }

    /// <summary>
    /// The highest string whose open note is not above the key, in the lowest position, e.g. A4
    /// (key code 48) on a violin gives string 2, position 0 and B4 (50) string 2, position 2. Notes
    /// below the lowest string give (-1, -1).
    /// </summary>
    public static Vector2 GetStringFretByKeyCode(int keyCode, ViolinType violinType)
    {
        keyCode += 21;
        int[] openStrings = OpenStrings[violinType];
        for (int stringId = openStrings.Length - 1; stringId >= 0; stringId--)
        {
            if (keyCode >= openStrings[stringId])
                return new Vector2(stringId, keyCode - openStrings[stringId]);
        }
        return new Vector2(-1, -1);
    }

    public void SetupVisualViolin(ViolinType violinType, int highestFretNumber, CanvasScaler menuCanvasScaler, Canvas settingsCanvas, PScrollerBehaviour pScroller, RectTransform highlighter)
    {
        MyViolinType = violinType;
        HighestFretNumber = Mathf.Clamp(highestFretNumber, MinFretsNumber, MaxFretsNumber);
        MenuCanvasScaler = menuCanvasScaler;
        VisualViolinSettingsCanvas = settingsCanvas;
        PScroller = pScroller;
        VisualViolinHighlighter = highlighter;

        GStringStates = new List<int>();
        for (int i = 0; i < GStrings.Count; i++)
        {
            GStrings[i].SetString(i);
            GStringStates.Add(0);
        }

        ResetViolin();
    }

    public void Stop()
    {
        if (gameObject == null || !gameObject.activeSelf)
            return;

        StopAllCoroutines();
        ResetViolin();
    }

    /// <summary>
    /// As the visual guitar: landscape uses 0.75 of the height, and on desktop the instrument
    /// takes at most a quarter of the screen height.
    /// </summary>
    public void UpdateScale()
    {
        var phoneScale = Screen.width > Screen.height ? PhoneScale : 1f;

        if (MyPlatform.EDITOR || MyPlatform.PC || MyPlatform.MAC)
        {
            var newYRes = (float)Screen.height / Screen.width * MenuCanvasScaler.referenceResolution.x;
            if (phoneScale * MyRect.sizeDelta.y > newYRes / 4)
                phoneScale = newYRes / 4 / MyRect.sizeDelta.y;
        }

        MyRect.localScale = new Vector3(1, phoneScale, 1);

        // Labels keep their proportions inside the squeezed instrument.
        var v = new Vector3(phoneScale, 1.0f, 1.0f);
        for (int i = 0; i < GStrings.Count; i++)
            GStrings[i].MyImage.GetComponent<RectTransform>().localScale = v;
        SettingsButton.localScale = v;
    }

    public void ResetViolin()
    {
        for (int i = 0; i < GStrings.Count; i++)
        {
            GStrings[i].ResetString();
            if (i < GStringStates.Count)
                GStringStates[i] = 0;
        }

        if (VisualViolinHighlighter != null)
            VisualViolinHighlighter.gameObject.SetActive(false);
    }

    /// <summary>
    /// Notes without a string and position from the score get them from the key code.
    /// </summary>
    public void DisplayNote(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, int gFret, int gString, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore, int nextKeyCode)
    {
        if (!gameObject.activeSelf)
            return;

        if (gString < 0 || gFret < 0)
        {
            Vector2 stringFret = GetStringFretByKeyCode(keyCode, MyViolinType);
            gString = Mathf.RoundToInt(stringFret.x);
            gFret = Mathf.RoundToInt(stringFret.y);
        }

        StartCoroutine(DisplayNoteCoroutine(startingDelay, displayTime, tied, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight));
    }

    IEnumerator DisplayNoteCoroutine(float startingDelay, float displayTime, bool tied, int gFret, int gString, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight)
    {
        if (gString < 0 || gString >= GStrings.Count || gFret < 0 || gFret > HighestFretNumber)
        {
            Debug.LogError("Cannot display string " + gString + ", position " + gFret);
            yield break;
        }

        yield return new WaitForSeconds(startingDelay);

        // A counter, so overlapping notes on one string keep it lit until the last one ends.
        GStringStates[gString]++;
        GStrings[gString].Display(GetKeySprite(gString, gFret, alter), GetKeyText(gString, gFret, alter), GetFretXPos(gFret), noteHead != null);

        if (highlightInScore)
        {
            VisualViolinHighlighter.gameObject.SetActive(true);
            if (!StudioInitializerBehaviour.PPagingOn)
            {
                VisualViolinHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight);
                VisualViolinHighlighter.localPosition = new Vector3(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY, 0);
            }
            else
            {
                VisualViolinHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight) * PScroller.CurPage.ContainerScale;
                VisualViolinHighlighter.anchoredPosition = PScroller.PCursor.GetComponent<PCursorBehaviour>().TranslateCursorAnchoredPosToPages(new Vector2(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY));
            }
        }

        // Tied notes run on slightly to join the next one; others end one blink early, but keep
        // at least 40% of their length.
        float adjustedDisplayTime = tied ? displayTime + 0.06f : Mathf.Max(displayTime - VisualInstrumentsManagerBehaviour.BlinkTime, 0.4f * displayTime);
        yield return new WaitForSeconds(adjustedDisplayTime);

        GStringStates[gString]--;
        if (GStringStates[gString] == 0)
            GStrings[gString].Hide();

        VisualViolinHighlighter.gameObject.SetActive(false);
    }

    /// <summary>
    /// Distance from the nut as on a real string: each semitone is 1/12 of an octave shorter.
    /// </summary>
    float GetFretXPos(int fret)
    {
        float highest = 1f - Mathf.Pow(2f, -HighestFretNumber / 12f);
        return FingerboardLength * (1f - Mathf.Pow(2f, -fret / 12f)) / highest;
    }

    /// <summary>
    /// Pitch class of the stopped note, named by the key image ids of the visual guitar; a sharp
    /// alter names black keys as sharps, otherwise as flats. With isFinger the position is a
    /// first-position finger (1 to 4) instead of a semitone count.
    /// </summary>
    int GetKeyImageId(int gString, int fret, int alter, bool isFinger)
    {
        int[] openStrings = OpenStrings[MyViolinType];
        if (gString < 0 || gString >= openStrings.Length)
            return 17;

        int semitones = isFinger ? FirstPositionFingers[Mathf.Clamp(fret, 0, FirstPositionFingers.Length - 1)] : fret;
        switch ((openStrings[gString] + semitones) % 12)
        {
            case 0: return 5;                       // C
            case 1: return alter > 0 ? 6 : 8;       // C# or Db
            case 2: return 7;                       // D
            case 3: return alter > 0 ? 9 : 11;      // D# or Eb
            case 4: return 10;                      // E
            case 5: return 12;                      // F
            case 6: return alter > 0 ? 13 : 15;     // F# or Gb
            case 7: return 14;                      // G
            case 8: return alter > 0 ? 16 : 1;      // G# or Ab
            case 9: return 0;                       // A
            case 10: return alter > 0 ? 2 : 4;      // A# or Bb
            default: return 3;                      // B
        }
    }

    /// <summary>
    /// Captions follow the instrument's own setting: 0 none, 1 pitch, 2 pitch with letters, 3
    /// solmization.
    /// </summary>
    public string GetKeyText(int gString, int fret, int alter, bool isFinger = false)
    {
        string captionsModeKey = "VisualViolinCaptionsMode";
        if (MyViolinType == ViolinType.Viola)
            captionsModeKey = "VisualViolaCaptionsMode";
        else if (MyViolinType == ViolinType.Cello)
            captionsModeKey = "VisualCelloCaptionsMode";

        int captionsMode = PlayerPrefs.GetInt(captionsModeKey, 1);
        return VisualGuitarBehaviour.AllKeyTexts[captionsMode][GetKeyImageId(gString, fret, alter, isFinger)];
    }

    public Sprite GetKeySprite(int gString, int fret, int alter, bool isFinger = false)
    {
        return AllKeySprites[GetKeyImageId(gString, fret, alter, isFinger)];
    }

    public void OpenSettings()
    {
        if (!SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
            BasicObjects.Instance.PopupInitializer.OpenPopup(VisualViolinSettingsCanvas);
    }
}
