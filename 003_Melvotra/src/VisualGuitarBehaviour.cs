/*
 * Drives an on-screen fretboard for classic guitar, bass or ukulele that shows the notes of a
 * playing score on its strings. SetupVisualGuitar must run first: it clamps the fret count, picks
 * the matching background and fret layout, places the capo, fret numbers and markers, and creates
 * the per-string counters that ResetGuitar and the note coroutines rely on. Each DisplayNote call
 * starts a coroutine that waits, shows the note's sprite and caption on its string at the fret's x
 * position, updates the barre marker from VisualInstrumentStates, and hides the string again once
 * no overlapping note on it remains. Sprites and captions share one key id, computed per
 * instrument from string, sounding fret and alter. Stop, UpdateScale and ResetGuitar cancel
 * running notes, fit the view to the screen and reapply the hand mode stored in PlayerPrefs, while
 * the captions mode is read again for every note.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class VisualGuitarBehaviour : MonoBehaviour
{
    /// <summary>
    /// Selects the fret limits, marker table, key-id function and the PlayerPrefs keys for hand and
    /// caption modes; wherever the code tests only for Bass and Ukulele, any other value is handled
    /// as the classic guitar.
    /// </summary>
    public GUITAR_TYPE GuitarType;
    public float InstrumentHeight;
    /// <summary>
    /// Set by SetupVisualGuitar to a count that has a layout in FretPositions; it indexes
    /// FretPositions and GuitarBackgrounds and bounds the frets a note may use.
    /// </summary>
    public int HighestFretNumber;
    /// <summary>
    /// Capo fret passed to SetupVisualGuitar; 0 means no capo.
    /// </summary>
    int CapoFret;
    /// <summary>
    /// Added to every incoming fret, so fret column 1 holds the capo and every played fret moves
    /// one column to the right.
    /// </summary>
    int IsCapo;    // 0 or 1 -- indicator if capo is set

    public RectTransform MyRect;
    public RawImage MyBackground;
    public Canvas VisualGuitarSettingsCanvas;
    public PScrollerBehaviour PScroller;
    public RectTransform VisualGuitarHighlighter;

    public CanvasScaler MenuCanvasScaler;
    public List<Text> FretNumberTexts;
    public List<VisualGuitarStringBehaviour> GStrings;
    /// <summary>
    /// One counter per string, counting the notes currently shown on it; a string is hidden only
    /// when its counter is back at 0. The list is created in SetupVisualGuitar, so ResetGuitar and
    /// the note coroutines need that call first.
    /// </summary>
    public List<int> GStringStates;

    public RectTransform CapoRect;    // if original song contains capo instruction, this rect marks the capo value
    public Text CapoText;


    /// <summary>
    /// The guitar fret limits are also the ones applied to the ukulele in SetupVisualGuitar.
    /// </summary>
    const int NumberOfGuitarStrings = 6;
    const int MinGuitarFretsNumber = 7;
    const int MaxGuitarFretsNumber = 18;
    const int NumberOfBassStrings = 4;
    const int MinBassFretsNumber = 7;
    const int MaxBassFretsNumber = 24;
    /// <summary>
    /// Used by the ukulele key id; the string check in DisplayNoteCoroutine uses
    /// NumberOfBassStrings for the ukulele, which has the same value.
    /// </summary>
    const int NumberOfUkuleleStrings = 4;

    /// <summary>
    /// Vertical scale used when the screen is wider than it is tall; see UpdateScale.
    /// </summary>
    const float PhoneScale = 0.75f;


    /// <summary>
    /// Indexed by the key id 0 to 17 returned by the key-id functions, the same ids that select a
    /// column of AllKeyTexts.
    /// </summary>
    public List<Sprite> AllKeySprites;
    /// <summary>
    /// Rows are the captions modes 0 to 3 read in GetKeyText; columns are key ids, with sharp and
    /// flat spellings at separate ids and id 17 giving an empty caption in every row. Example: id 7
    /// gives "D" in row 1 and "RE" in row 3.
    /// </summary>
    public static List<List<string>> AllKeyTexts = new List<List<string>>
    {
        new List<string> {
            // none
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        },
        new List<string> {
            // pitch
            "A", "Ab", "A#",
            "B", "Bb",
            "C", "C#",
            "D", "Db", "D#",
            "E", "Eb",
            "F", "F#",
            "G", "Gb", "G#", ""
        },
        new List<string> {
            // pitch / letters
            "A", "Ab", "A#",
            "H", "B",
            "C", "C#",
            "D", "Db", "D#",
            "E", "Eb",
            "F", "F#",
            "G", "Gb", "G#", ""
        },
        new List<string> {
            // solmization
            "LA", "LAb", "LA#",
            "SI", "SIb",
            "DO", "DO#",
            "RE", "REb", "RE#",
            "MI", "MIb",
            "FA", "FA#",
            "SOL", "SOLb", "SOL#",""
        }
    };


    // Guitar -- Classic
    List<List<float>> FretPositions = new List<List<float>>
    {
        null,
        null,
        null,
        null,
        null,
        null,
        null,
        new List<float> {0f, 137f, 385f, 611f, 831f, 1028f, 1221f, 1402f },
        null,
        new List<float> {0f, 115f, 314f, 507f, 680f, 847f, 1004f, 1149f, 1288f, 1425f },
        null,
        new List<float> {0f, 101f, 268f, 437f, 584f, 727f, 858f, 983f, 1102f, 1215f, 1326f, 1437f },
        null,
        new List<float> {0f, 93f, 250f, 403f, 534f, 659f, 770f, 881f, 986f, 1085f, 1184f, 1281f, 1370f, 1451f },
        null,
        new List<float> {0f, 91, 234f, 375f, 498f, 609f, 712f, 813, 910f, 1001f, 1092f, 1179f, 1262f, 1335f, 1401.3f, 1461f },
        null,
        null,
        new List<float> {0f, 79f, 215f, 338f, 449f, 545f, 635f, 725f, 811f, 892f, 972f, 1050f, 1124f, 1192f, 1254f, 1312f, 1366.5f, 1416.5f, 1466.3f },
        null,
        null,
        new List<float> {0f, 73f, 192.6f, 303.3f, 406.3f, 491.6f, 574.6f, 659.7f, 739.5f, 815.4f, 889.3f, 961.1f, 1030.9f, 1096.9f, 1157.2f, 1213f, 1265f, 1313.0f, 1360.3f, 1404f, 1442f, 1484f },
        null,
        null,
        new List<float> {0f, 72f, 185.9f, 293.4f, 392f, 474.5f, 552.4f, 630.4f, 704f, 774f, 842.3f, 908f, 971.7f, 1032.4f, 1085.6f, 1135.7f, 1182.1f, 1225f, 1266f, 1307f, 1345f, 1382f, 1418f, 1453f, 1487f }
    };
    /// <summary>
    /// Indexed by HighestFretNumber like FretPositions; after setup only the texture for the chosen
    /// count remains in the list.
    /// </summary>
    public List<Texture2D> GuitarBackgrounds;
    /// <summary>
    /// Marker i is placed from entry i of the instrument's marker position list.
    /// </summary>
    public List<RectTransform> FretNumberIndicators;
    public RectTransform SettingsButton;

    /// <summary>
    /// Each entry holds a fret number in x and an anchored y; frets 12 and 24 have two entries with
    /// different y, giving a pair of markers at that fret.
    /// </summary>
    List<Vector2> FretClassicIndPositions = new List<Vector2>{ new Vector2(3, 185.2f), new Vector2(5, 185.2f), new Vector2(7, 185.2f), new Vector2(9, 185.2f), new Vector2(12, 235.3f), new Vector2(12, 135.3f), new Vector2(15, 185.2f), new Vector2(17, 185.2f), new Vector2(19, 185.2f), new Vector2(21, 185.2f), new Vector2(24, 235.3f), new Vector2(24, 135.3f) };
    List<Vector2> FretBassIndPositions = new List<Vector2>{ new Vector2(3, 150f), new Vector2(5, 150f), new Vector2(7, 150f), new Vector2(9, 150f), new Vector2(12, 211f), new Vector2(12, 90f), new Vector2(15, 150f), new Vector2(17, 150f), new Vector2(19, 150f) };
    List<Vector2> FretUkuleleIndPositions = new List<Vector2>{ new Vector2(5, 125f), new Vector2(7, 125f), new Vector2(10, 125f), new Vector2(12, 76f), new Vector2(12, 173f), new Vector2(15, 125f), new Vector2(17, 125f) };

    /// <summary>
    /// Barre marker, placed and sized per note in UpdateString; it is hidden at setup and never
    /// shown for bass.
    /// </summary>
    public RectTransform Bare;
    /// <summary>
    /// Entries are matched by time in UpdateString; StateId is used as a fret column and StateValue
    /// scales the marker height.
    /// </summary>
    public List<VisualInstrumentState> VisualInstrumentStates;       // The range of values of Bare. Needs to be updated everytime a new song has been loaded.



    #region VG prep

    /// <summary>
    /// Must run before any note is shown: clamps and rounds the fret count, stores the scene
    /// references, then lays out background, capo, markers, fret labels and strings from that
    /// count, and ends with ResetGuitar.
    /// </summary>
    public void SetupVisualGuitar(int highestFretNumber, int capo, CanvasScaler menuCanvasScaler, Canvas vgSettings, PScrollerBehaviour pScroller, RectTransform vgHighlighter, List<VisualInstrumentState> visualInstrumentStates)
    {
        CapoFret = capo;
        IsCapo = CapoFret > 0 ? 1 : 0;

        // set highest fret number
        // Classic Guitar and Ukulele can have 7 to 18 frets
        // Bass Guitar can have 7 to 24 frets
        if(GuitarType == GUITAR_TYPE.Bass)
            HighestFretNumber = Mathf.Min(MaxBassFretsNumber, Mathf.Max(MinBassFretsNumber, highestFretNumber));
        else
            HighestFretNumber = Mathf.Min(MaxGuitarFretsNumber, Mathf.Max(MinGuitarFretsNumber, highestFretNumber + IsCapo));

        // Clamp examples: bass 30 gives 24; guitar 5 with a capo gives max(7, 6) = 7.
        // FretPositions has layouts only at 7, 9, 11, 13, 15, 18, 21 and 24, so the count is
        // rounded up to the next one, e.g. 16 becomes 18 and 12 plus a capo stays 13; every
        // clamped value reaches a layout before the list ends.
        while(FretPositions[HighestFretNumber] == null)
        {
            ++HighestFretNumber;
        }

        // The highlighter and PScroller are used by the note coroutines, the settings canvas by
        // OpenSettings.
        MenuCanvasScaler = menuCanvasScaler;
        VisualGuitarSettingsCanvas = vgSettings;
        PScroller = pScroller;
        VisualGuitarHighlighter = vgHighlighter;

        // The caller's list is stored by reference, so the barre lookup reads whatever it holds
        // when a note plays.
        VisualInstrumentStates = visualInstrumentStates;


        // The texture is shown only if one exists for this count; all other entries are then set
        // to null, leaving only the chosen texture in the list.
        if (GuitarBackgrounds.Count > HighestFretNumber && GuitarBackgrounds[HighestFretNumber] != null)
        {
            MyBackground.texture = GuitarBackgrounds[HighestFretNumber];

            for (int i = 0; i < GuitarBackgrounds.Count; i++)
            {
                if (i != HighestFretNumber && GuitarBackgrounds[i] != null)
                {
                    GuitarBackgrounds[i] = null;    // to free/unload unused VisualGuitar backgrounds
                }
            }
        }
        else
            Debug.LogError("Guitar Background missing for HighestFretNumber = " + HighestFretNumber);


        // CapoRect is optional here and shown only when a capo is set.
        if(CapoRect != null)
            CapoRect.gameObject.SetActive(CapoFret > 0);
        if (CapoFret > 0)
        {
            // The capo sits on fret column 1, the column IsCapo reserves; CapoRect and CapoText
            // must be assigned whenever a capo is passed, since this block uses them directly.
            CapoRect.anchoredPosition = new Vector2(GetFretXPos(1), CapoRect.anchoredPosition.y);
            CapoText.text = CapoFret.ToString();
        }


        // for hiding
        if (Bare != null)
            Bare.gameObject.SetActive(false);

        // set fret number indicators
        for (int i = 0; i < FretNumberIndicators.Count; i++)
        {
            // Converts the marker's fret to a column: minus the capo, plus the capo column.
            // Example: marker at fret 5 with capo 2 lands in column 5 − 2 + 1 = 4; bass markers
            // ignore the capo.
            int FretNumberIndicatorXPositionInOrigFrets = Mathf.RoundToInt(FretClassicIndPositions[i].x) - CapoFret + IsCapo;        // in which fret number is the indicator located in
            if (GuitarType == GUITAR_TYPE.Bass)
                FretNumberIndicatorXPositionInOrigFrets = Mathf.RoundToInt(FretBassIndPositions[i].x);      // no capo or indication of it in the original score
            else if (GuitarType == GUITAR_TYPE.Ukulele)
                FretNumberIndicatorXPositionInOrigFrets = Mathf.RoundToInt(FretUkuleleIndPositions[i].x) - CapoFret + IsCapo;        // in which fret number is the indicator located in

            // Markers that end up at or before the nut, or past the last fret of the layout, are
            // hidden instead of placed, e.g. a fret 15 marker on a 13-fret layout.
            if (FretNumberIndicatorXPositionInOrigFrets > 0 && FretNumberIndicatorXPositionInOrigFrets <= HighestFretNumber)
            {
                float yPosition = 0.0f;
                switch (GuitarType)
                {
                    case GUITAR_TYPE.Bass:
                        yPosition = FretBassIndPositions[i].y;
                        break;
                    case GUITAR_TYPE.Ukulele:
                        yPosition = FretUkuleleIndPositions[i].y;
                        break;
                    default:
                        yPosition= FretClassicIndPositions[i].y;
                        break;
                }

                // Y comes from the instrument's own table, X from the layout, so the same marker
                // index can sit at different heights per instrument.
                FretNumberIndicators[i].anchoredPosition = new Vector2(GetFretXPos(FretNumberIndicatorXPositionInOrigFrets), yPosition);
            }
            else
            {
                FretNumberIndicators[i].gameObject.SetActive(false);
            }
        }

        // set fret indicators
        for (int i = 0; i < FretNumberTexts.Count; i++)
        {
            // Labels skip the capo column and count from it: with a capo, text 1 is hidden and
            // text 2 reads "1"; without one, text i reads i. Text 0 and texts past
            // HighestFretNumber are hidden.
            if (i > IsCapo && i <= HighestFretNumber)
            {
                FretNumberTexts[i].text = (i - IsCapo).ToString();
                FretNumberTexts[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(GetFretXPos(i), FretNumberTexts[i].GetComponent<RectTransform>().anchoredPosition.y);
            }
            else
            {
                FretNumberTexts[i].gameObject.SetActive(false);
            }
        }


        // set guitar strings
        GStringStates = new List<int>();
        // SetString gets the 0-based index, while notes address strings 1-based; counters start at
        // 0 so no string counts as playing.
        for (int i = 0; i < GStrings.Count; i++)
        {
            GStrings[i].SetString(i);
            GStringStates.Add(0);
        }

        // Applies the stored hand mode and hides strings and highlighter; this needs
        // GStringStates, created just above.
        ResetGuitar();
    }
    #endregion

    #region Stop Actions

    /// <summary>
    /// Cancels every pending note coroutine, then resets; without the reset the counters of notes
    /// cut off mid-way would stay above 0 and their strings would keep showing the note.
    /// </summary>
    public void Stop()
    {
        if (gameObject == null || !gameObject.activeSelf)
            return;

        StopAllCoroutines();

        ResetGuitar();
    }



    /// <summary>
    /// Landscape screens start from 0.75; on editor and desktop the scale is further capped so the
    /// view takes at most a quarter of the screen height.
    /// </summary>
    public void UpdateScale()
    {
        var phoneScale = Screen.width > Screen.height ? PhoneScale : 1f;

        if (MyPlatform.EDITOR || MyPlatform.PC || MyPlatform.MAC)
        {
            //let's change the scale so that the visual guitar takes at most one fourth of the height of the screen
            var newYRes = (float) Screen.height / Screen.width * MenuCanvasScaler.referenceResolution.x;
            // newYRes is the screen height in canvas reference units, taking the width as the
            // reference width. Example: reference width 1920, screen 1920×1080 gives 1080 and a
            // quarter of 270; with a 400 high rect, 0.75 × 400 = 300 > 270, so the scale becomes
            // 270 / 400 = 0.675.
            if (phoneScale * MyRect.sizeDelta.y > newYRes / 4)
            {
                phoneScale = newYRes / 4 / MyRect.sizeDelta.y;
            }
        }

        // Only Y is scaled; X stays 1.
        MyRect.localScale = new Vector3(1, phoneScale, 1);

        // make the strings visually thinner
        var v = new Vector3(phoneScale, 1.0f, 1.0f);
        // Each child gets the same factor on X that the parent got on Y.
        for (int i = 0; i < GStrings.Count; i++)
            GStrings[i].MyImage.GetComponent<RectTransform>().localScale = v;
        for (int i = 0; i < FretNumberTexts.Count; i++)
            FretNumberTexts[i].GetComponent<RectTransform>().localScale = v;
        for (int i = 0; i < FretNumberIndicators.Count; i++)
            FretNumberIndicators[i].localScale = v;

        if (CapoText != null)
            CapoText.GetComponent<RectTransform>().localScale = v;

        if (Bare != null)
            Bare.localScale = v;

        SettingsButton.localScale = v;
    }

    /// <summary>
    /// Hides every string and the highlighter, zeroes the note counters and reapplies the stored
    /// hand mode; repeated calls give the same result, since the flips below keep each absolute
    /// scale and only set its sign.
    /// </summary>
    public void ResetGuitar()
    {
        for (int i = 0; i < GStrings.Count; i++)
        {
            GStrings[i].ResetString();
            GStringStates[i] = 0;
        }

        if (VisualGuitarHighlighter != null)
            VisualGuitarHighlighter.gameObject.SetActive(false);


        // get hand mode
        string handModeKey = "VisualGuitarHandMode";
        // Each instrument stores its hand mode under its own key, with 0 as default.
        if (GuitarType == GUITAR_TYPE.Bass)
            handModeKey = "VisualBassHandMode";
        else if (GuitarType == GUITAR_TYPE.Ukulele)
            handModeKey = "VisualUkuleleHandMode";

        // 0 keeps the normal orientation; any other value mirrors the background, strings and
        // texts.
        int handMode = PlayerPrefs.GetInt(handModeKey, 0);

        // update guitar image
        MyBackground.GetComponent<RectTransform>().localScale = new Vector3(handMode == 0 ? 1 : -1, 1);

        // update guitar string images
        for (int i = 0; i < GStrings.Count; i++)
            GStrings[i].SetHandMode(handMode);

        // update fret numbers
        for (int i = 0; i < FretNumberTexts.Count; i++)
        {
            // Keeps the magnitude set by UpdateScale and only sets the sign from the hand mode, so
            // calling this after UpdateScale does not undo the phone scale.
            float ls = Mathf.Abs(FretNumberTexts[i].GetComponent<RectTransform>().localScale.x);
            FretNumberTexts[i].GetComponent<RectTransform>().localScale = new Vector3(handMode == 0 ? ls : -ls, 1);
        }

        // update capo text
        if (CapoText != null)
        {
            // Same sign flip as the fret labels, keeping CapoText's scale magnitude.
            float ls = Mathf.Abs(CapoText.GetComponent<RectTransform>().localScale.x);
            CapoText.GetComponent<RectTransform>().localScale = new Vector3(handMode == 0 ? ls : -ls, 1);
        }
    }
    #endregion



    #region DisplayNote

    /// <summary>
    /// Returns at once when the object is inactive, since Unity can't start a coroutine on an
    /// inactive GameObject; otherwise each note runs in its own coroutine, so notes may overlap.
    /// </summary>
    public void DisplayNote(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, int gFret, int gString, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore)
    {
        if (!gameObject.activeSelf)
            return;

        StartCoroutine(DisplayNoteCoroutine(startingDelay, keyCode, displayTime, tied, part, staff, gFret, gString, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore));
    }

    /// <summary>
    /// Tied notes run 0.06 s past their time so they join the next note; other notes end BlinkTime
    /// early but keep at least 40 % of their time. Example: for displayTime 0.5 the result is
    /// max(0.5 − BlinkTime, 0.2).
    /// </summary>
    float AdjustVisualNoteLength(float displayTime, bool tied = false)
    {
        float animTime = 0;
        if (tied)
        {
            animTime = displayTime + 0.06f;   // to connect tied notes
        }
        else
        {
            float extraDisplayTime1 = displayTime - VisualInstrumentsManagerBehaviour.BlinkTime;
            float extraDisplayTime2 = 0.4f * displayTime;
            animTime = Mathf.Max(extraDisplayTime1, extraDisplayTime2);

        }

        return animTime;
    }

    IEnumerator DisplayNoteCoroutine(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, int gFret, int gString, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore)
    {
        // Moves the fret one column right when a capo is set, matching the layout; an open string
        // with a capo thus lands on the capo column.
        gFret += IsCapo;

        int NumberOfStrings = GuitarType == GUITAR_TYPE.Classic ? NumberOfGuitarStrings : NumberOfBassStrings;
        // Both checks run before any wait, so a rejected note never touches the counters; gString
        // is 1-based, up to 6 for the classic guitar and 4 otherwise.
        if (gString > NumberOfStrings || gString < 0)
        {
            Debug.LogError("Cannot display string " + gString);
            yield break;
        }
        if (gFret > HighestFretNumber || gFret < 0)
        {
            Debug.LogError("Cannot display fret " + gFret);
            yield break;
        }

        yield return new WaitForSeconds(startingDelay);

        // Counts this note as active on its string before it is shown, so an earlier note ending
        // later won't hide it.
        GStringStates[gString - 1]++;   // see it as true

        // noteHead != null draws the note half transparent.
        UpdateString(gString, gFret, alter, noteHead != null, noteTimeInScore);

        if (highlightInScore)
        {
            VisualGuitarHighlighter.gameObject.SetActive(true);
            // Without paging the highlighter takes score coordinates directly; with paging its
            // size is scaled by the current page and its position translated through the page
            // cursor.
            if (!StudioInitializerBehaviour.PPagingOn)
            {
                VisualGuitarHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight);
                VisualGuitarHighlighter.localPosition = new Vector3(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY, 0);
            }
            else
            {
                VisualGuitarHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight) * PScroller.CurPage.ContainerScale;
                VisualGuitarHighlighter.anchoredPosition = PScroller.PCursor.GetComponent<PCursorBehaviour>().TranslateCursorAnchoredPosToPages(new Vector2(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY));
            }
        }


        float adjustedDisplayTime = AdjustVisualNoteLength(displayTime, tied);

        yield return new WaitForSeconds(adjustedDisplayTime);

        // The string is hidden only when no other note on it is still active; otherwise the newer
        // note stays visible.
        GStringStates[gString - 1]--;   // see it as false

        // update string only if no note is being played OR previously played note is no longer active
        if (GStringStates[gString - 1] == 0)
        {
            // Passes the time at the end of the note, so the barre marker follows the state valid
            // at that moment.
            UpdateString(gString, -1, alter, noteHead != null, noteTimeInScore + adjustedDisplayTime);
        }

        // The highlighter is a single shared object and is turned off at the end of each note.
        VisualGuitarHighlighter.gameObject.SetActive(false);
    }

    /// <summary>
    /// A negative fret hides the string; otherwise sprite, caption and x position all come from the
    /// same string, fret and alter. For non-bass instruments it then moves or hides the barre
    /// marker.
    /// </summary>
    void UpdateString(int gString, int gFret, int alter, bool halfTransparent, float noteTimeInScore)
    {
        if (gFret < 0)
        {
            GStrings[gString - 1].Hide();
        }
        else
        {
            GStrings[gString - 1].Display(GetKeySprite(gString, gFret, alter), GetKeyText(gString, gFret, alter), GetFretXPos(gFret), halfTransparent);
        }

        // Update Bare Indicator if not bass
        bool foundState = false;
        int stateId = 0;
        float stateValue = 0.0f;
        if (GuitarType != GUITAR_TYPE.Bass)
        {
            for (int i = 0; i < VisualInstrumentStates.Count; i++)
            {
                // The first state whose open interval strictly contains the time wins; a time
                // equal to TimeStart or TimeEnd matches none.
                if (noteTimeInScore > VisualInstrumentStates[i].TimeStart && noteTimeInScore < VisualInstrumentStates[i].TimeEnd)
                {
                    foundState = true;
                    stateId = VisualInstrumentStates[i].StateId;
                    stateValue = VisualInstrumentStates[i].StateValue;
                    break;
                }
            }

            if (!foundState)
            {
                Bare.gameObject.SetActive(false);
                return;
            }

            // StateId is used as the fret column; the height grows linearly from 43 by StateValue
            // × 300, e.g. StateValue 0.5 gives 193.
            Bare.anchoredPosition = new Vector2(GetFretXPos(stateId), Bare.anchoredPosition.y);
            Bare.sizeDelta = new Vector2(Bare.sizeDelta.x, MIN_BARRE_VERTICAL_DIM + stateValue * MAX_BARRE_VERTICAL_DIM_VAR);
            Bare.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Reads the per-instrument captions mode on every call, so a changed setting shows on the next
    /// note; the key id then picks the column, e.g. mode 2 and id 3 give "H".
    /// </summary>
    public string GetKeyText(int gString, int gFret, int alter, bool ignoreCapo = false)
    {
        string handModeKey = "VisualGuitarCaptionsMode";
        if (GuitarType == GUITAR_TYPE.Bass)
            handModeKey = "VisualBassCaptionsMode";
        else if (GuitarType == GUITAR_TYPE.Ukulele)
            handModeKey = "VisualUkuleleCaptionsMode";

        int captionsMode = PlayerPrefs.GetInt(handModeKey, 1); // 0 = none, 1 = pitch, 2 = pitch / letters, 3 = solmization
        int keyImageId = 0;

        switch(GuitarType)
        {
            case GUITAR_TYPE.Bass: keyImageId = GetBassKeyImageId(gString, gFret, alter); break;
            case GUITAR_TYPE.Ukulele: keyImageId = GetUkuleleKeyImageId(gString, gFret, alter, ignoreCapo); break;
            default: keyImageId = GetGuitarKeyImageId(gString, gFret, alter, ignoreCapo); break;
        }
        // Id 17 gives an empty caption in every row.
        return AllKeyTexts[captionsMode][keyImageId];
    }



    /// <summary>
    /// Barre marker height: 43 at StateValue 0, 343 at 1.
    /// </summary>
    const float MIN_BARRE_VERTICAL_DIM = 43.0f;
    const float MAX_BARRE_VERTICAL_DIM_VAR = 300.0f;
    #endregion



    /// <summary>
    /// Returns the x of fret column gFret in the layout chosen by HighestFretNumber; entry n of
    /// FretPositions holds n + 1 values for columns 0 to n. When a guard below triggers it logs an
    /// error and returns 0 instead of an x.
    /// </summary>
    float GetFretXPos(int gFret)
    {
        if (FretPositions.Count < HighestFretNumber)
        {
            Debug.LogError("FretPositions not set for HighestFretNumber = " + HighestFretNumber);
            return 0;
        }
        else if (FretPositions[HighestFretNumber].Count < gFret)
        {
            Debug.LogError("FretPositions[" + HighestFretNumber + "] not set for gFret = " + gFret);
            return 0;
        }
        else
        {
            return FretPositions[HighestFretNumber][gFret];
        }
    }


    #region TAB helper functions

    /// <summary>
    /// Key id = sounding fret × 6 + string index, where sounding fret = column − capo column +
    /// capo. Example: no capo, string 2, fret 3 gives 3 × 6 + 1 = 19, which returns 7 ("D" in the
    /// pitch row); with capo 2, column 2 sounds fret 2 + 2 − 1 = 3. With ignoreCapo the raw fret is
    /// used and the capo column is not blocked.
    /// </summary>
    int GetGuitarKeyImageId(int gString, int gFret, int alter, bool ignoreCapo)
    {
        int keyImageId = (gFret + CapoFret - IsCapo) * NumberOfGuitarStrings + (gString - 1);
        if (ignoreCapo)
            keyImageId = gFret * NumberOfGuitarStrings + (gString - 1);
        else if (gFret <= IsCapo)
            return 17;      // "not active"

        // Sharp or flat cases return the sharp id when alter > 0, else the flat id; e.g. id 10
        // returns 2 ("A#") with alter 1 and 4 ("Bb") otherwise. Listed ids reach 149, i.e.
        // sounding fret 24 on string 6.
        switch (keyImageId)
        {
            // zero notes
            case 0:
            // Fret 0 on any string maps to 17, like an inactive column.
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
                return 17;

            // A
            case 14:
            case 30:
            case 35:
            case 45:
            case 61:
            case 76:
            case 86:
            case 102:
            case 107:
            case 117:
            case 133:
            case 148:
                return 0;

            // A# or Bb based on alter
            case 10:
            case 20:
            case 36:
            case 41:
            case 51:
            case 67:
            case 82:
            case 92:
            case 108:
            case 113:
            case 123:
            case 139:
                return alter > 0 ? 2 : 4;

            // B
            case 16:
            case 26:
            case 42:
            case 47:
            case 57:
            case 73:
            case 88:
            case 98:
            case 114:
            case 119:
            case 129:
            case 145:
                return 3;

            // C
            case 7:
            case 22:
            case 32:
            case 48:
            case 53:
            case 63:
            case 79:
            case 94:
            case 104:
            case 120:
            case 125:
            case 135:
                return 5;


            // C# or Db based on alter
            case 13:
            case 28:
            case 38:
            case 54:
            case 59:
            case 69:
            case 85:
            case 100:
            case 110:
            case 126:
            case 131:
            case 141:
                return alter > 0 ? 6 : 8;

            // D
            case 19:
            case 34:
            case 44:
            case 60:
            case 65:
            case 75:
            case 91:
            case 106:
            case 116:
            case 132:
            case 137:
            case 147:
                return 7;

            // D# or Eb based on alter
            case 9:
            case 25:
            case 40:
            case 50:
            case 66:
            case 71:
            case 81:
            case 97:
            case 112:
            case 122:
            case 138:
            case 143:
                return alter > 0 ? 9 : 11;

            // E
            case 15:
            case 31:
            case 46:
            case 56:
            case 72:
            case 77:
            case 87:
            case 103:
            case 118:
            case 128:
            case 144:
            case 149:
                return 10;

            // F
            case 6:
            case 11:
            case 21:
            case 37:
            case 52:
            case 62:
            case 78:
            case 83:
            case 93:
            case 109:
            case 124:
            case 134:
                return 12;


            // F# or Gb based on alter
            case 12:
            case 17:
            case 27:
            case 43:
            case 58:
            case 68:
            case 84:
            case 89:
            case 99:
            case 115:
            case 130:
            case 140:
                return alter > 0 ? 13 : 15;

            // G
            case 18:
            case 23:
            case 33:
            case 49:
            case 64:
            case 74:
            case 90:
            case 95:
            case 105:
            case 121:
            case 136:
            case 146:
                return 14;

            // G# or Ab based on alter
            case 8:
            case 24:
            case 29:
            case 39:
            case 55:
            case 70:
            case 80:
            case 96:
            case 101:
            case 111:
            case 127:
            case 142:
                return alter > 0 ? 16 : 1;

            // Ids not listed, such as anything above 149, are logged and fall back to 17.
            default:
                Debug.Log("COULDN'T FIND IMAGE ID FOR VISUAL GUITAR keyId: " + keyImageId + ", alter: " + alter);
                return 17;
        }
    }

    /// <summary>
    /// Same scheme with 4 strings: id = sounding fret × 4 + string index. Example: no capo, string
    /// 1, fret 3 gives 12, which returns 5 ("C"). Listed ids reach 75, i.e. sounding fret 18.
    /// </summary>
    int GetUkuleleKeyImageId(int gString, int gFret, int alter, bool ignoreCapo)
    {
        int keyImageId = (gFret + CapoFret - IsCapo) * NumberOfUkuleleStrings + (gString - 1);
        if (ignoreCapo)
            keyImageId = gFret * NumberOfUkuleleStrings + (gString - 1);
        else if (gFret <= IsCapo)
            return 17;      // "not active"

        switch (keyImageId)
        {
            // zero notes
            case 0:
            case 1:
            case 2:
            case 3:
                return 17;

            // A
            case 11:
            case 21:
            case 38:
            case 48:
            case 59:
            case 69:
                return 0;

            // A# or Bb based on alter
            case 4:
            case 15:
            case 25:
            case 42:
            case 52:
            case 63:
            case 73:
                return alter > 0 ? 2 : 4;

            // B
            case 8:
            case 19:
            case 29:
            case 46:
            case 56:
            case 67:
                return 3;

            // C
            case 12:
            case 23:
            case 33:
            case 50:
            case 60:
            case 71:
                return 5;


            // C# or Db based on alter
            case 6:
            case 16:
            case 27:
            case 37:
            case 54:
            case 64:
            case 75:
                return alter > 0 ? 6 : 8;

            // D
            case 10:
            case 20:
            case 31:
            case 41:
            case 58:
            case 68:
                return 7;

            // D# or Eb based on alter
            case 14:
            case 24:
            case 35:
            case 45:
            case 62:
            case 72:
                return alter > 0 ? 9 : 11;

            // E
            case 18:
            case 28:
            case 39:
            case 49:
            case 66:
                return 10;

            // F
            case 5:
            case 22:
            case 32:
            case 43:
            case 53:
            case 70:
                return 12;


            // F# or Gb based on alter
            case 9:
            case 26:
            case 36:
            case 47:
            case 57:
            case 74:
                return alter > 0 ? 13 : 15;

            // G
            case 13:
            case 30:
            case 40:
            case 51:
            case 61:
                return 14;

            // G# or Ab based on alter
            case 7:
            case 17:
            case 34:
            case 44:
            case 55:
            case 65:
                return alter > 0 ? 16 : 1;

            // Ids not listed, such as anything above 75, are logged and fall back to 17.
            default:
                Debug.Log("COULDN'T FIND IMAGE ID FOR VISUAL UKULELE keyId: " + keyImageId + ", alter: " + alter);
                return 17;
        }
    }

    /// <summary>
    /// No capo term: id = fret × 4 + string index, using the fret as passed in. Example: string 1,
    /// fret 5 gives 20, which returns 5 ("C"). Listed ids reach 99, i.e. fret 24 on string 4.
    /// </summary>
    int GetBassKeyImageId(int gString, int gFret, int alter)
    {
        int keyImageId = gFret * NumberOfBassStrings + (gString - 1);

        // no capo (checked in the music score) = no need to handle capo states

        switch (keyImageId)
        {
            // zero notes
            case 0:
            case 1:
            case 2:
            case 3:
                return 17;

            // A
            case 8:
            case 23:
            case 29:
            case 50:
            case 56:
            case 71:
            case 77:
            case 98:
                return 0;

            // A# or Bb based on alter
            case 6:
            case 12:
            case 27:
            case 33:
            case 54:
            case 60:
            case 75:
            case 81:
                return alter > 0 ? 2 : 4;

            // B
            case 10:
            case 16:
            case 31:
            case 37:
            case 58:
            case 64:
            case 79:
            case 85:
                return 3;

            // C
            case 14:
            case 20:
            case 35:
            case 41:
            case 62:
            case 68:
            case 83:
            case 89:
                return 5;


            // C# or Db based on alter
            case 18:
            case 24:
            case 39:
            case 45:
            case 66:
            case 72:
            case 87:
            case 93:
                return alter > 0 ? 6 : 8;

            // D
            case 22:
            case 28:
            case 43:
            case 49:
            case 70:
            case 76:
            case 91:
            case 97:
                return 7;

            // D# or Eb based on alter
            case 5:
            case 26:
            case 32:
            case 47:
            case 53:
            case 74:
            case 80:
            case 95:
                return alter > 0 ? 9 : 11;

            // E
            case 9:
            case 30:
            case 36:
            case 51:
            case 57:
            case 78:
            case 84:
            case 99:
                return 10;

            // F
            case 7:
            case 13:
            case 34:
            case 40:
            case 55:
            case 61:
            case 82:
            case 88:
                return 12;


            // F# or Gb based on alter
            case 11:
            case 17:
            case 38:
            case 44:
            case 59:
            case 65:
            case 86:
            case 92:
                return alter > 0 ? 13 : 15;

            // G
            case 15:
            case 21:
            case 42:
            case 48:
            case 63:
            case 69:
            case 90:
            case 96:
                return 14;

            // G# or Ab based on alter
            case 4:
            case 19:
            case 25:
            case 46:
            case 52:
            case 67:
            case 73:
            case 94:
                return alter > 0 ? 16 : 1;

            // Ids not listed, such as anything above 99, are logged and fall back to 17.
            default:
                Debug.Log("COULDN'T FIND IMAGE ID FOR VISUAL GUITAR keyId: " + keyImageId + ", alter: " + alter);
                return 17;
        }
    }
    #endregion

    /// <summary>
    /// Uses the same key-id function as GetKeyText, so for the same arguments sprite and caption
    /// share one id; id 17 selects entry 17. Bass ignores ignoreCapo.
    /// </summary>
    public Sprite GetKeySprite(int gString, int gFret, int alter, bool ignoreCapo = false)
    {
        int keyImageId = 0;
        switch (GuitarType)
        {
            case GUITAR_TYPE.Bass: keyImageId = GetBassKeyImageId(gString, gFret, alter); break;
            case GUITAR_TYPE.Ukulele: keyImageId = GetUkuleleKeyImageId(gString, gFret, alter, ignoreCapo); break;
            default: keyImageId = GetGuitarKeyImageId(gString, gFret, alter, ignoreCapo); break;
        }

        return AllKeySprites[keyImageId];
    }


    /// <summary>
    /// Opens the settings popup only while the player is not playing; during playback the call does
    /// nothing.
    /// </summary>
    public void OpenSettings()
    {
        if (!SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
            BasicObjects.Instance.PopupInitializer.OpenPopup(VisualGuitarSettingsCanvas);
    }
}
