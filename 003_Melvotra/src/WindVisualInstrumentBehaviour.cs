/*
 * Shows which keys of a wind instrument are pressed for each note played in the score, and can
 * also highlight that note in the score and print its name. A caller first runs
 * SetupDefaultVisualInstrumentVisual, which builds a KeyStates list parallel to Keys and, for the
 * clarinet or oboe, the context rule lists. Each DisplayNote call then starts a coroutine that
 * waits, turns the note's key code into key indices, and shows exactly those keys while hiding all
 * the others. Key indices come from a per-instrument table, but the clarinet and oboe first try
 * rules that look at neighbouring key codes, and the recorder shifts codes when alto mode is
 * selected. Stop and ResetNotes cancel pending notes and clear every key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvotra;
using UnityEngine;
using UnityEngine.UI;

public class WindVisualInstrumentBehaviour : MonoBehaviour
{
    /// <summary>
    /// Picks the key table and rule set used by GetKeyIds and gates the clarinet-only steps; an
    /// instrument not matched in GetKeyIds yields an empty key list, so every key is hidden.
    /// </summary>
    public DefaultInstrumentNames SelectedInstrument;

    /// <summary>
    /// Pair rules for the clarinet, checked after the triple rules; only SetupClarinetRules fills
    /// this, and it is only read on the clarinet path.
    /// </summary>
    private List<ClarinetDisplayRule> ClarinetRules;
    /// <summary>
    /// Three-note rules for the clarinet, scanned before the pair rules so that a matching
    /// three-note pattern wins over a two-note one.
    /// </summary>
    private List<ClarinetTripleDisplayRule> ClarinetTripleRules;
    /// <summary>
    /// Previous-note rules for the oboe, filled only by SetupOboeRules and read only on the oboe
    /// path.
    /// </summary>
    private List<OboeDisplayRule> OboeRules;

    /// <summary>
    /// Height applied to MyRect in phone mode; UpdateScale does nothing in phone mode, so this
    /// height stays fixed there.
    /// </summary>
    public float PhoneHeight = 250f;
    public Vector2 PhoneOffset = new Vector2(10f, -30f);
    public Vector2 BackgroundPhoneScale = new Vector3(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Upper bound for the scaled background on PC and Mac, as a fraction of the canvas height
    /// computed in UpdateScale.
    /// </summary>
    public float MaxPCHeightPercentage = 0.25f;
    public float InstrumentHeight;
    public RectTransform MyRect;
    public RectTransform MyBackground;
    public Canvas VisualSettingsCanvas;
    public Text NoteDisplayText;
    
    /// <summary>
    /// Used only when score paging is on, to scale and place the highlighter on the current page.
    /// </summary>
    public PScrollerBehaviour PScroller;
    public RectTransform VisualInstrumentHighlighter;
    /// <summary>
    /// Its reference resolution sets the PC height cap in UpdateScale, so UpdateScale needs setup
    /// to have stored it first.
    /// </summary>
    public CanvasScaler MenuCanvasScaler;
    
    public List<DefaultVisualInstrumentKeyBehaviour> Keys;
    /// <summary>
    /// Parallel to Keys, with the same count and order: 1 means the key is shown and 0 means it is
    /// hidden. Setup rebuilds it, so ResetNotes and the display coroutine assume setup has already
    /// run.
    /// </summary>
    public List<int> KeyStates;
    /// <summary>
    /// Background scale used when the screen is wider than it is tall and phone mode is off.
    /// </summary>
    public float LandscapeScale = 0.75f;

    /// <summary>
    /// Time windows in score time; the flute path checks whether a note's score time falls inside
    /// any of them.
    /// </summary>
    public List<VisualInstrumentState> VisualInstrumentStates;

    /// <summary>
    /// Enabled only for the clarinet when a key at index 24 or above is shown, and disabled again
    /// by ResetNotes.
    /// </summary>
    public RawImage ClarinetAlternateBackground;
    
    public int VisualRecorderMode = 0; // 0 for Soprano, 1 for Alto, 2 for both
    /// <summary>
    /// Recorder mode actually used for lookups, 0 or 1. It equals VisualRecorderMode when that mode
    /// is fixed; when it is 2, the value is loaded from and saved to PlayerPrefs so the user's
    /// choice persists.
    /// </summary>
    public int VisualRecorderSelectedMode;
    public GameObject VisualRecorderSwitchModeButton;
    public Text RecorderSopranoText;
    public Text RecorderAltoText;
    public RectTransform RecorderButtonHighlighter;
    /// <summary>
    /// Seconds added to each note's start delay (so it starts earlier), divided by the tempo
    /// factor; a resulting negative delay is clamped to zero in DisplayNote.
    /// </summary>
    private float ExtraVisualLatency = -0.01f;

    /// <summary>
    /// Maps a note key code to the indices in Keys to show for the recorder. Soprano mode looks
    /// codes up as given; alto mode subtracts 5 first, so both modes read these same rows. A code
    /// with no row gives an empty list.
    /// </summary>
    private Dictionary<int, List<int>> RecorderNotes = new Dictionary<int, List<int>>()
        { 
            { 39, new List<int>() { 0,  1,  2,  3,  4,  5,  6,  7,  8,  9 } },
            { 40, new List<int>() { 0,  1,  2,  3,  4,  5,  6,  7,  8 } },
            { 41, new List<int>() { 0,  1,  2,  3,  4,  5,  6,  7  } },
            { 42, new List<int>() { 0,  1,  2,  3,  4,  5,  6 } },
            { 43, new List<int>() { 0,  1,  2,  3,  4,  5 } },
            { 44, new List<int>() { 0,  1,  2,  3,  4,  6,  7,  8,  9 } },
            { 45, new List<int>() { 0,  1,  2,  3,  5,  6,  7 } },
            { 46, new List<int>() { 0,  1,  2,  3  } },
            { 47, new List<int>() { 0,  1,  2,  4,  5,  6,  7 } },
            { 48, new List<int>() { 0,  1,  2  } },
            { 49, new List<int>() { 0,  1,  3,  4  } },
            { 50, new List<int>() { 0,  1 } },
            { 51, new List<int>() { 0,  2 } },
            { 52, new List<int>() { 1,  2 } },
            { 53, new List<int>() { 2 } },
            { 54, new List<int>() { 2,  3,  4,  5,  6,  7 } },
            { 55, new List<int>() { 11,  1,  2,  3,  4,  5 } },
            { 56, new List<int>() { 11,  1,  2,  3,  4,  6,  7 } },
            { 57, new List<int>() { 11,  1,  2,  3,  5 } },
            { 58, new List<int>() { 11,  1,  2,  3 } },
            { 59, new List<int>() { 11,  1,  2,  4 } },
            { 60, new List<int>() { 11,  1,  2 } },
            { 61, new List<int>() { 11,  1,  2,  5,  6,  7,  8 } },
            { 62, new List<int>() { 11,  1,  2,  4,  5 } },
            { 63, new List<int>() { 11,  1,  4,  5 } },
            { 64, new List<int>() { 11,  1,  3,  4,  6,  7,  8,  9,  10 } },
            { 65, new List<int>() { 11,  1,  3,  4,  6,  7,  8,  9 } }
        };
    
    /// <summary>
    /// Clarinet fallback table, used only when no context rule matched and the code lies in 31..72.
    /// Each list holds indices into Keys, and the empty list hides all keys.
    /// </summary>
    private Dictionary<int, List<int>> ClarinetNotes = new Dictionary<int, List<int>>() 
        {
            { 31, new List<int> { 2,  3,  5,  8,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43,  46 } },
            { 32, new List<int> { 2,  3,  5,  11,  12,  17,  19,  23,  26,  27,  29,  31,  35,  36,  41,  43 } },
            { 33, new List<int> { 2,  3,  5,  9,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43,  44 } },
            { 34, new List<int> { 2,  3,  5,  11,  12,  17,  19 } },
            { 35, new List<int> { 2,  3,  5,  11,  12,  17,  19,  21 } },
            { 36, new List<int> { 2,  3,  5,  11,  12,  17 } },
            { 37, new List<int> { 2,  3,  5,  11,  12 } },
            { 38, new List<int> { 2,  3,  5,  11,  12,  18 } },
            { 39, new List<int> { 2,  3,  5,  11 } },
            { 40, new List<int> { 2,  3,  5,  6,  11 } },
            { 41, new List<int> { 2,  3,  11 } },
            { 42, new List<int> { 2,  3,  11,  16 } },
            { 43, new List<int> { 2,  11 } },
            { 44, new List<int> { 11 } },
            { 45, new List<int> { 2 } },
            { 46, new List<int> { } },
            { 47, new List<int> { 1 } },
            { 48, new List<int> { 0 } },
            { 49, new List<int> { 0,  10 } },
            { 50, new List<int> { 2,  3,  5,  8,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43,  46 } },
            { 51, new List<int> { 2,  3,  5,  10,  11,  12,  17,  19,  23,  26,  27,  29,  31,  34,  35,  36,  41,  43 } },
            { 52, new List<int> { 2,  3,  5,  9,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43,  44 } },
            { 53, new List<int> { 2,  3,  5,  10,  11,  12,  17,  19 } },
            { 54, new List<int> { 2,  3,  5,  10,  11,  12,  17,  19,  21 } },
            { 55, new List<int> { 2,  3,  5,  10,  11,  12,  17 } },
            { 56, new List<int> { 2,  3,  5,  10,  11,  12 } },
            { 57, new List<int> { 2,  3,  5,  10,  11,  17,  26,  27,  29,  34,  35,  36,  42 } },
            { 58, new List<int> { 2,  3,  5,  10,  11 } },
            { 59, new List<int> { 2,  3,  5,  6,  10,  11 } },
            { 60, new List<int> { 2,  3,  10,  11 } },
            { 61, new List<int> { 2,  3,  10,  11,  16 } },
            { 62, new List<int> { 2,  10,  11 } },
            { 63, new List<int> { 10,  11 } },
            { 64, new List<int> { 3,  5,  10,  11,  12,  17 } },
            { 65, new List<int> { 3,  5,  10,  11,  12,  21 } },
            { 66, new List<int> { 3,  5,  10,  11,  12,  18,  21 } },
            { 67, new List<int> { 3,  5,  10,  11,  21 } },
            { 68, new List<int> { 3,  5,  6,  10,  11,  21 } },
            { 69, new List<int> { 3,  10,  11,  21 } },
            { 70, new List<int> { 3,  10,  11,  12,  17,  21 } },
            { 71, new List<int> { 3,  5,  10,  11,  12,  18,  21 } },
            { 72, new List<int> { 3,  5,  9,  10,  11,  21 } },
        };

    /// <summary>
    /// Trumpet table. Several codes map to empty lists, which still clear every key because the
    /// coroutine hides any key that is not listed. Codes outside the table also give an empty list.
    /// </summary>
    private Dictionary<int, List<int>> TrumpetNotes = new Dictionary<int, List<int>>() 
        {
            { 33, new List<int> { 0,  1,  2 } },
            { 34, new List<int> { 0,  2 } },
            { 35, new List<int> { 1,  2 } },
            { 36, new List<int> { 0,  1 } },
            { 37, new List<int> { 0} },
            { 38, new List<int> { 1 } },
            { 39, new List<int> {  } },
            { 40, new List<int> { 0,  1,  2,  3 } },
            { 41, new List<int> { 0,  2,  4 } },
            { 42, new List<int> { 1,  2 } },
            { 43, new List<int> { 0,  1 } },
            { 44, new List<int> { 0 } },
            { 45, new List<int> { 1 } },
            { 46, new List<int> { } },
            { 47, new List<int> { 1,  2 } },
            { 48, new List<int> { 0,  1 } },
            { 49, new List<int> { 0 } },
            { 50, new List<int> { 1 } },
            { 51, new List<int> { } },
            { 52, new List<int> { 0,  1 } },
            { 53, new List<int> { 0 } },
            { 54, new List<int> { 1 } },
            { 55, new List<int> { } },
            { 56, new List<int> { 0 } },
            { 57, new List<int> { 1 } },
            { 58, new List<int> { } },
            { 59, new List<int> { 1,  2 } },
            { 60, new List<int> { 0,  1 } },
            { 61, new List<int> { 0 } },
            { 62, new List<int> { 1 } },
            { 63, new List<int> { } },
        };

    /// <summary>
    /// Flute table, read by GetFluteKeyCodes for every code except 49; codes that are missing give
    /// an empty list.
    /// </summary>
    private Dictionary<int, List<int>> FluteNotes = new Dictionary<int, List<int>>() 
        {
            { 39, new List<int> {  0,  1,  2,  3,  4,  5,  7,  12,  13 } },
            { 40, new List<int> {  0,  1,  2,  3,  4,  5,  7,  13 } },
            { 41, new List<int> {  0,  1,  2,  3,  4,  5,  7 } },
            { 42, new List<int> {  0,  1,  2,  3,  4,  5,  7,  11 } },
            { 43, new List<int> {  0,  1,  2,  3,  4,  7,  11 } },
            { 44, new List<int> {  0,  1,  2,  3,  7,  11 } },
            { 45, new List<int> {  0,  1,  2,  5,  7,  11 } },
            { 46, new List<int> {  0,  1,  2,  7,  11 } },
            { 47, new List<int> {  0,  1,  2,  7,  8,  11 } },
            { 48, new List<int> {  0,  1,  7,  11 } },
            { 49, new List<int> {  0,  3,  7,  11 } },
            { 50, new List<int> {  0,  7,  11 } },
            { 51, new List<int> {  0,  11 } },
            { 52, new List<int> {  11 } },
            { 53, new List<int> {  1,  2,  3,  4,  5,  7 } },
            { 54, new List<int> {  1,  2,  3,  4,  5,  7,  11 } },
            { 55, new List<int> {  0,  1,  2,  3,  4,  7,  11 } },
            { 56, new List<int> {  0,  1,  2,  3,  7,  11 } },
            { 57, new List<int> {  0,  1,  2,  5,  7,  11 } },
            { 58, new List<int> {  0,  1,  2,  7,  11 } },
            { 59, new List<int> {  0,  1,  2,  7,  8,  11 } },
            { 60, new List<int> {  0,  1,  7,  11 } },
            { 61, new List<int> {  0,  3,  7,  11 } },
            { 62, new List<int> {  0,  7,  11 } },
            { 63, new List<int> {  0,  11 } },
            { 64, new List<int> {  11 } },
            { 65, new List<int> {  1,  2,  7,  11 } },
            { 66, new List<int> {  0,  1,  2,  3,  4,  5,  7,  8,  11 } },
            { 67, new List<int> {  0,  1,  3,  4,  7,  11 } },
            { 68, new List<int> {  0,  2,  3,  7,  11 } },
            { 69, new List<int> {  0,  2,  5,  7,  8,  11 } },
            { 70, new List<int> {  0,  1,  2,  11 } },
            { 71, new List<int> {  1,  2,  8,  11 } },
            { 72, new List<int> {  1,  3,  7,  11 } },
            { 73, new List<int> {  3,  7,  9,  11 } },
            { 74, new List<int> {  0,  2,  7,  10 } },
            { 75, new List<int> {  0,  1,  2,  3,  8 } },
        };

    /// <summary>
    /// Saxophone table. Unlike the clarinet and oboe, there is no range check or context rule, so
    /// any code not listed falls through to an empty list.
    /// </summary>
    private Dictionary<int, List<int>> SaxophoneNotes = new Dictionary<int, List<int>>()
        {
            { 37, new List<int> { 0,  2,  3,  4,  10,  14, 15, 17 } },
            { 38, new List<int> { 0,  2,  3,  4,  11,  14, 15, 17 } },
            { 39, new List<int> { 0,  2,  3,  4,  14, 15, 17 } },
            { 40, new List<int> { 0,  2,  3,  4,  12,  14, 15, 17 } },
            { 41, new List<int> { 2,  3,  4,  14, 15, 17 } },
            { 42, new List<int> { 1,  2,  3, 4,  14, 15, 17 } },
            { 43, new List<int> {  3,  4,  14, 15, 17 } },
            { 44, new List<int> { 4,  14, 15, 17 } },
            { 45, new List<int> { 3,  14, 15, 17, 23 } },
            { 46, new List<int> { 14, 15, 17 } },
            { 47, new List<int> { 13, 14, 15, 17 } },
            { 48, new List<int> { 15,  17} },
            { 49, new List<int> { 16, 17,  24} },
            { 50, new List<int> { 17  } },
            { 51, new List<int> { 15 } },
            { 52, new List<int> {} },
            { 53, new List<int> { 2,  3, 4,  14, 15, 17, 22  } },
            { 54, new List<int> { 1, 2, 3,  4,  14, 15, 17, 22  } },
            { 55, new List<int> { 3, 4,  14, 15, 17, 22 } },
            { 56, new List<int> {  4, 14, 15, 17, 22 } },
            { 57, new List<int> { 3,  14, 15, 17, 22, 25} },
            { 58, new List<int> { 14, 15, 17, 22  } },
            { 59, new List<int> { 13, 14, 15, 17, 22  } },
            { 60, new List<int> { 15,  17,  22}  },
            { 61, new List<int> { 16, 17,  22, 26 } },
            { 62, new List<int> { 17,  22 } },
            { 63, new List<int> { 15, 22  } },
            { 64, new List<int> { 22} },
            { 65, new List<int> { 20, 22 } },
            { 66, new List<int> { 20, 21, 22 } },
            { 67, new List<int> {  9, 20, 21, 22} },
            { 68, new List<int> { 9, 19, 20, 21, 22, } },
            { 69, new List<int> { 6,  9, 19, 20, 21, 22 } },
            { 70, new List<int> {  4, 7, 14, 17, 22 } },
            { 71, new List<int> {  4, 8, 14, 17, 22 } },
            { 72, new List<int> { 2, 3, 4, 14, 15, 22} },
            { 73, new List<int> { 3, 4, 14, 22 } },
            { 74, new List<int> { 8, 20, 22 } },
            { 75, new List<int> { 20, 21, 22 } },
            { 76, new List<int> { 9, 20, 21, 22} },
            { 77, new List<int> { 9, 19, 20, 21, 22 } },
            { 78, new List<int> { 6, 19, 20, 21, 22 } },
        };

    /// <summary>
    /// Oboe fallback table for codes 37..69, consulted after CheckOboeRules finds no previous-note
    /// match.
    /// </summary>
    private Dictionary<int, List<int>> OboeNotes = new Dictionary<int, List<int>>()
    {
        { 37, new List<int>() { 1, 2, 3, 4, 5, 6, 7, 12 } },
        { 38, new List<int>() { 1, 2, 3, 4, 5, 6, 7, 11 } },
        { 39, new List<int>() { 1, 2, 3, 4, 5, 6, 7 } },
        { 40, new List<int>() { 1, 2, 3, 4, 5, 6, 8 } },
        { 41, new List<int>() { 1, 2, 3, 4, 5, 6 } },
        { 42, new List<int>() { 1, 2, 3, 4, 5, 6, 9 } },
        { 43, new List<int>() { 1, 2, 3, 4, 5 } },
        { 44, new List<int>() { 1, 2, 3, 4, 5, 13 } },
        { 45, new List<int>() { 1, 2, 3, 4 } },
        { 46, new List<int>() { 1, 2, 3 } },
        { 47, new List<int>() { 1, 2, 3, 14 } },
        { 48, new List<int>() { 1, 2 } },
        { 49, new List<int>() { 1, 2, 4 } },
        { 50, new List<int>() { 1 } },
        { 51, new List<int>() { 1, 4 } },
        { 52, new List<int>() { 0, 2, 3, 4, 5, 6, 8 } },
        { 53, new List<int>() { 0, 2, 3, 4, 5, 6 } },
        { 54, new List<int>() { 0, 2, 3, 4, 5, 6, 9 } },
        { 55, new List<int>() { 1, 2, 3, 4, 5, 15 } },
        { 56, new List<int>() { 1, 2, 3, 4, 5, 13, 15 } },
        { 57, new List<int>() { 1, 2, 3, 4, 15 } },
        { 58, new List<int>() { 1, 2, 3, 15 } },
        { 59, new List<int>() { 1, 2, 3, 14, 15 } },
        { 60, new List<int>() { 1, 2, 16 } },
        { 61, new List<int>() { 1, 2, 4, 16 } },
        { 62, new List<int>() { 1, 16 } },
        { 63, new List<int>() { 1, 4, 16 } },
        { 64, new List<int>() { 2, 3, 4, 7 } },
        { 65, new List<int>() { 2, 3, 7 } },
        { 66, new List<int>() { 2, 3, 14 } },
        { 67, new List<int>() { 2, 3, 14, 15 } },
        { 68, new List<int>() { 1, 2, 14, 15 } },
        { 69, new List<int>() { 1, 2, 4, 7, 15 } },
    };

    /// <summary>
    /// Must run before any other call. It stores the shared scene references, builds KeyStates to
    /// match Keys, and builds the clarinet or oboe rules that the lookups read. visualRecorderMode
    /// stays -1 for non-recorder instruments, so the recorder fields are left untouched.
    /// </summary>
    public void SetupDefaultVisualInstrumentVisual(CanvasScaler menuCanvasScaler, Canvas visualSettingsCanvas, PScrollerBehaviour pScroller, RectTransform viHighlighter, List<VisualInstrumentState> visualInstrumentStates, int visualRecorderMode = -1)
    {
        MenuCanvasScaler = menuCanvasScaler;
        VisualSettingsCanvas = visualSettingsCanvas;
        PScroller = pScroller;
        VisualInstrumentHighlighter = viHighlighter;
        VisualInstrumentStates = visualInstrumentStates;

        // Special code for recorder visual instrument (switching between Soprano & Alto, as they use same keys)
        if (visualRecorderMode != -1) {
            VisualRecorderMode = visualRecorderMode;
            // Mode 2 lets the user switch, so the last choice is restored from PlayerPrefs
            // (default 0); a fixed mode 0 or 1 is used directly.
            VisualRecorderSelectedMode = VisualRecorderMode == 2 ? PlayerPrefs.GetInt("VisualRecorderSelectedMode", 0) : VisualRecorderMode;

            if (visualRecorderMode == 2) {
                UpdateRecorderSwitchButton();
            } else {
                // With a fixed mode the switch button has nothing to toggle, so it is hidden.
                VisualRecorderSwitchModeButton.SetActive(false);
            }
        }

        // The phone layout is applied once here; UpdateScale skips phone mode, so these values are
        // not overwritten later.
        if (SETTINGS.PhoneMode) {
            // set height
            MyRect.sizeDelta = new Vector2(MyRect.sizeDelta.x, PhoneHeight);

            // set background and offset
            MyBackground.localScale = BackgroundPhoneScale;
            MyBackground.anchoredPosition = PhoneOffset;
        }

        // set keys
        KeyStates = new List<int>();
        // Each key is given its own index so that it matches its position in Keys, and KeyStates
        // gets one zero per key; ResetNotes and the display loop rely on both lists having the
        // same length.
        for (int i = 0; i < Keys.Count; i++)
        {
            Keys[i].SetKeyId(i);
            KeyStates.Add(0);
        }
        
        NoteDisplayText.text = "";
        
        // The note-name panel starts hidden. ResetNotes can only hide a panel that is already
        // active, so the panel is shown again only when a note is displayed.
        NoteDisplayText.transform.parent.gameObject.SetActive(false);
        
        // Only these two instruments use context rules, and their lists must exist before
        // GetKeyIds runs for them.
        if (SelectedInstrument == DefaultInstrumentNames.Clarinet) 
        {
            SetupClarinetRules();
        }
        else if (SelectedInstrument == DefaultInstrumentNames.Oboe)
        {
            SetupOboeRules();
        }

        // Runs after KeyStates is built, so every key is reset and the highlighter is hidden from
        // the start.
        ResetNotes();
    }

    public void Stop()
    {

        // There is nothing to cancel or clear when the object is inactive, since no coroutine can
        // run on it.
        if (gameObject == null || !gameObject.activeSelf) return;

        // Cancels every pending DisplayNoteCoroutine, including notes still waiting on their start
        // delay, before the keys are cleared.
        StopAllCoroutines();
        ResetNotes();
    }
    
    /// <summary>
    /// Resizes the instrument for the current screen when phone mode is off. Example on PC in
    /// landscape, with a 1920x1080 screen, a reference width of 1920, a background 600 tall and the
    /// default fields: refWidth = 1080/1920*1920 = 1080, and the cap is 1080*0.25 = 270. Since
    /// 0.75*600 = 450 exceeds the cap, the scale becomes 270/600 = 0.45 and MyRect's height becomes
    /// 270.
    /// </summary>
    public void UpdateScale()
    {
        if (!SETTINGS.PhoneMode) {
            // Landscape uses LandscapeScale; portrait keeps full size.
            var newScale = Screen.width > Screen.height ? LandscapeScale : 1f;

            if (MyPlatform.PC || MyPlatform.MAC)
            {
                // The reference width times the screen's height-to-width ratio gives the canvas
                // height in reference units.
                var refWidth = Screen.height / (float)Screen.width * MenuCanvasScaler.referenceResolution.x;
                
                if(newScale * MyBackground.sizeDelta.y > refWidth * MaxPCHeightPercentage)
                {
                    newScale = refWidth * MaxPCHeightPercentage / MyBackground.sizeDelta.y;
                }
                
            }

            MyBackground.localScale = new Vector3(newScale, newScale, 1f);
            // MyRect's height follows the scaled background, so the layout reserves exactly the
            // visible instrument height.
            MyRect.sizeDelta = new Vector2(MyRect.sizeDelta.x, MyBackground.sizeDelta.y * MyBackground.localScale.y);
        }
    }
    
    /// <summary>
    /// Clears every key and its state. It iterates KeyStates, so it expects setup to have built
    /// that list to the same length as Keys.
    /// </summary>
    public void ResetNotes()
    {
        for (int i = 0; i < KeyStates.Count; i++)
        {
            KeyStates[i] = 0;
            
            Keys[i].ResetKey();
        }

        NoteDisplayText.text = "";
        // Only an already visible panel is updated: it is hidden if this instrument's saved
        // setting is 0, and a hidden panel stays hidden.
        if(NoteDisplayText.transform.parent.gameObject.activeSelf){
            NoteDisplayText.transform.parent.gameObject.SetActive(PlayerPrefs.GetInt(VisualWindInstrumentSettingsBehaviour.GetSelectedPP(SelectedInstrument), 1) != 0);
        }

        if (SelectedInstrument == DefaultInstrumentNames.Clarinet) {
            // ClarinetAlternateBackground is only touched for the clarinet, so other instruments
            // need not assign it.
            ClarinetAlternateBackground.enabled = false;
        }

        // The highlighter may be unassigned, so it is checked before it is hidden.
        if (VisualInstrumentHighlighter != null)
        {
            VisualInstrumentHighlighter.gameObject.SetActive(false);
        }
    }

    public void OpenSettings()
    {
		if (StudioPlayerBehaviour.Instance.IsPlaying) return; //Don't allow settings change while playing.
		
        // The popup is opened first, and then the settings behaviour on the same canvas is told
        // which instrument's settings to show.
        BasicObjects.Instance.PopupInitializer.OpenPopup(VisualSettingsCanvas);
        VisualSettingsCanvas.GetComponent<VisualWindInstrumentSettingsBehaviour>().SetMenuInstrument(SelectedInstrument);
    }

    /// <summary>
    /// Schedules one note. Each call starts its own coroutine, so several notes can be pending at
    /// once and Stop cancels them all. The neighbouring key codes default to -1 when unknown, and
    /// -1 matches no rule.
    /// </summary>
    public void DisplayNote(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore,
            int prevKeyCode = -1, int nextKeyCode = -1, int nextNextKeyCode = -1)
    {
        // Unity cannot start a coroutine on an inactive object, so the note is dropped.
        if (!gameObject.activeSelf) return;

        // Example: with a tempo factor of 1, a 0.5 second delay becomes 0.49; with a factor of 0.5
        // the shift doubles to 0.02 and the delay is 0.48. A delay smaller than the shift becomes
        // 0.
        startingDelay = Mathf.Max(0, startingDelay + ExtraVisualLatency / StudioPlayerBehaviour.Instance.CurrentTempoInPercent);

        StartCoroutine(DisplayNoteCoroutine(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore, prevKeyCode, nextKeyCode, nextNextKeyCode));
    }

    /// <summary>
    /// Picks the note name by pitch class from a row of VisualGuitarBehaviour.AllKeyTexts, chosen
    /// by this instrument's saved setting (default 1). For five pitch classes, alter decides
    /// between two entries; for example, keycode 49 gives 49 % 12 = 1, so entry 2 is used when
    /// alter &gt; 0 and entry 4 otherwise. A negative keycode leaves a negative remainder, matches
    /// no case and returns an empty string.
    /// </summary>
    private string GetNoteName(int keycode, int alter) {
        int KEY = keycode % 12;
        int PP_SP = PlayerPrefs.GetInt(VisualWindInstrumentSettingsBehaviour.GetSelectedPP(SelectedInstrument), 1);
        switch (KEY) {
            case 0: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][0];
            case 1: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][alter > 0 ? 2 : 4];
            case 2: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][3];
            case 3: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][5];
            case 4: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][alter > 0 ? 6 : 8];
            case 5: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][7];
            case 6: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][alter > 0 ? 9 : 11];
            case 7: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][10];
            case 8: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][12];
            case 9: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][alter > 0 ? 13 : 15];
            case 10: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][14];
            case 11: return VisualGuitarBehaviour.AllKeyTexts[PP_SP][alter > 0 ? 16 : 1];
        }
        return "";
    }
    
    /// <summary>
    /// Dispatches on SelectedInstrument. Only the clarinet uses the next two codes, the oboe uses
    /// the previous code, and the flute uses the score time. The returned list may be a table's own
    /// list, and callers in this class only read it.
    /// </summary>
    private List<int> GetKeyIds(int keyCode, string noteHead, int alter, float noteTimeInScore, 
        int prevKeyCode = -1, int nextKeyCode = -1, int nextNextKeyCode = -1)
    {
        List<int> keyIds = new List<int>();

        if (SelectedInstrument == DefaultInstrumentNames.Recorder) {
            keyIds = GetRecorderKeyCodes(keyCode); /* Soprano & Alto */
        } else if (SelectedInstrument == DefaultInstrumentNames.Clarinet) {
            keyIds = GetClarinetKeyCodes(keyCode, prevKeyCode, nextKeyCode, nextNextKeyCode);
        } else if (SelectedInstrument == DefaultInstrumentNames.Oboe) {
            keyIds = GetOboeKeyCodes(keyCode, prevKeyCode);
        } else if (SelectedInstrument == DefaultInstrumentNames.Trumpet) {
            keyIds = GetTrumpetKeyCodes(keyCode);
        } else if (SelectedInstrument == DefaultInstrumentNames.Flute) {
            keyIds = GetFluteKeyCodes(keyCode, noteTimeInScore);
        } else if (SelectedInstrument == DefaultInstrumentNames.Saxophone) {
            keyIds = GetSaxophoneKeyCodes(keyCode);
        }


        return keyIds;
    }

    /// <summary>
    /// Runs one note after its delay. It resolves the key ids and aborts if any id falls outside
    /// Keys. It then optionally moves the score highlighter and sets every key to shown or hidden.
    /// Finally it updates the note name and, for the clarinet, the alternate background.
    /// </summary>
    private IEnumerator DisplayNoteCoroutine(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore, 
        int prevKeyCode = -1, int nextKeyCode = -1, int nexNextKeyCode = -1)
    {
        // at which delay we show the note
        yield return new WaitForSeconds(startingDelay);
        
        // from key code (midi notation) to list of key ids
        List<int> keyIds = GetKeyIds(keyCode, noteHead, alter, noteTimeInScore, prevKeyCode, nextKeyCode, nexNextKeyCode);

        // The check runs before anything is changed, so one out-of-range id leaves the previous
        // note's keys, name and highlighter as they were.
        for (int i = 0; i < keyIds.Count; i++) {
            if (Keys.Count <= keyIds[i]) {
                Debug.LogError("CANNOT DISPLAY VISUAL NOTE WITH KEY CODE " + keyCode);
                yield break;
            }
        }



        if (highlightInScore) {
            VisualInstrumentHighlighter.gameObject.SetActive(true);

            // Without paging, the position is used directly. With paging, the size is multiplied
            // by the current page's container scale and the position is translated into page
            // coordinates by the cursor.
            if (!StudioInitializerBehaviour.PPagingOn) {
                VisualInstrumentHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight);
                VisualInstrumentHighlighter.localPosition = new Vector3(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY, 0);
            } else {
                VisualInstrumentHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight) * PScroller.CurPage.ContainerScale;
                VisualInstrumentHighlighter.anchoredPosition = PScroller.PCursor.GetComponent<PCursorBehaviour>().TranslateCursorAnchoredPosToPages(new Vector2(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY));
            }
        }
        
        // set keys
        for (int i = 0; i < Keys.Count; i++)
        {
            // Every key is written, not only the listed ones, so keys left over from the previous
            // note are hidden; an empty id list hides all keys.
            if (keyIds.Contains(i))
            {
                KeyStates[i] = 1;
            }
            else
            {
                KeyStates[i] = 0;
            }
            
            UpdateNote(i);
        }
        
        NoteDisplayText.text = GetNoteName(keyCode, alter);
        // The panel's visibility follows the same saved setting that picks the name row, and a
        // value of 0 hides it.
        NoteDisplayText.transform.parent.gameObject.SetActive(PlayerPrefs.GetInt(VisualWindInstrumentSettingsBehaviour.GetSelectedPP(SelectedInstrument), 1) != 0);

        if (SelectedInstrument == DefaultInstrumentNames.Clarinet) {
            // check key states from 24 on (upper part)
            bool shouldEnable = false;
            // For example, a key list containing 26, such as the table row for 31, enables the
            // alternate background, while a list whose highest index is 19 disables it.
            for (int i = 24; i < Keys.Count; i++) {
                if (KeyStates[i] == 1) {
                    shouldEnable = true;
                    break;
                }
            }
            ClarinetAlternateBackground.enabled = shouldEnable;
        }
    }

    /// <summary>
    /// Applies KeyStates[keyId] to one key. A null key is logged rather than dereferenced, so the
    /// remaining keys still update.
    /// </summary>
    private void UpdateNote(int keyId)
    {
        if (Keys[keyId] != null)
        {
            if (KeyStates[keyId] > 0)
            {
                Keys[keyId].Display();
            }
            else
            {
                Keys[keyId].Hide();
            }
        }
        else
        {
            Debug.LogError("Cannot find Keys[" + keyId);
        }
    }

    /// <summary>
    /// Picks up to three distinct key indices. Because f is in [1.1, 3.9), the loop runs 1 to 3
    /// times, and a repeated index is skipped, which can leave fewer. The random factor stays below
    /// 1, so n stays below Keys.Count.
    /// </summary>
    private List<int> GetRandomKeyCodes(int keyCode)
    {
        List<int> keyCodes = new List<int>();
        
        var f = UnityEngine.Random.Range(1.1f, 3.9f);

        for (int i = 0; i < Mathf.FloorToInt(f); i++)
        {
            int n = Mathf.FloorToInt(UnityEngine.Random.Range(0f, .9999f) * Keys.Count);

            if(!keyCodes.Contains(n))
                keyCodes.Add(n);
        }

        return keyCodes;
    }

    /// <summary>
    /// Stops first so that notes already scheduled are not shown after the mode flips. It then
    /// toggles between 0 and 1, saves the choice and redraws the button.
    /// </summary>
    public void OnVisualRecorderModeChangeClick() {
        Stop();
        VisualRecorderSelectedMode = VisualRecorderSelectedMode == 0 ? 1 : 0;
        PlayerPrefs.SetInt("VisualRecorderSelectedMode", VisualRecorderSelectedMode);
        PlayerPrefs.Save();

        UpdateRecorderSwitchButton();
    }

    /// <summary>
    /// The selected label turns black and the other grey. The highlighter moves to x 0 with width
    /// 100 for soprano, or to x 93 with width 77 for alto, and keeps its height.
    /// </summary>
    private void UpdateRecorderSwitchButton() {
        RecorderSopranoText.color = VisualRecorderSelectedMode == 0 ? Color.black : new Color(0.5882353f, 0.6156863f, 0.6588236f, 1f);
        RecorderAltoText.color = VisualRecorderSelectedMode == 1 ? Color.black : new Color(0.5882353f, 0.6156863f, 0.6588236f, 1f);
        RecorderButtonHighlighter.anchoredPosition = new Vector2(VisualRecorderSelectedMode == 0 ? 0 : 93f, 0);
        RecorderButtonHighlighter.sizeDelta = new Vector2(VisualRecorderSelectedMode == 0 ? 100f : 77f, RecorderButtonHighlighter.sizeDelta.y);
    }

    /// <summary>
    /// Codes outside 37..69 give no keys before any rule is checked. A previous-note rule wins over
    /// the table; for example, a previous 40 followed by 44 yields 1, 2, 3, 4, 6 instead of the
    /// table row 1, 2, 3, 4, 5, 13.
    /// </summary>
    private List<int> GetOboeKeyCodes(int key, int prevKey) {
        if (key < 37 || key > 69)
        {
            return new List<int>();
        }
        List<int> triple_rules = CheckOboeRules(prevKey, key);
        if (triple_rules != null) return triple_rules;

        if (OboeNotes.TryGetValue(key, out List<int> notes))
        {
            return notes;
        }

        return new List<int>();
    }

    /// <summary>
    /// Codes outside 31..72 give no keys. Otherwise the context rules come first and the table is
    /// the fallback, so a matching rule's list replaces the table row for that note.
    /// </summary>
    private List<int> GetClarinetKeyCodes(int keyCode, int prevKeyCode, int nextKeyCode, int nextNextKeyCode)
    {
        if (keyCode < 31 || keyCode > 72) {
            return new List<int>();
        }

        // null means no rule matched, which differs from an empty list that hides every key.
        List<int> triple_rules = CheckClarinetRules(prevKeyCode, keyCode, nextKeyCode, nextNextKeyCode);
        if (triple_rules != null) return triple_rules;

        if (ClarinetNotes.TryGetValue(keyCode, out List<int> notes))
        {
            return notes;
        }

        return new List<int>();
    }

    /// <summary>
    /// Plain table lookup with no range check or neighbouring notes.
    /// </summary>
    private List<int> GetSaxophoneKeyCodes(int keyCode)
    {
        if (SaxophoneNotes.TryGetValue(keyCode, out List<int> notes))
        {
            return notes;
        }

        return new List<int>();
    }

    /// <summary>
    /// Code 49 chooses between two fixed key sets according to the score time; every other code
    /// uses FluteNotes.
    /// </summary>
    private List<int> GetFluteKeyCodes(int keyCode, float noteTimeInScore)
    {
        if (keyCode == 49) { // G5 = Multiple: Alt. Keys
            for (int i = 0; i < VisualInstrumentStates.Count; i++) {
                // Both ends of the window are inclusive, so a note exactly at TimeStart or TimeEnd
                // of any state takes the alternate set; the first matching state returns.
                if (noteTimeInScore >= VisualInstrumentStates[i].TimeStart && noteTimeInScore <= VisualInstrumentStates[i].TimeEnd) {
                    List<int> res = new List<int>();
                    // If datetime is in sequence of G5->G5 (alt pitch)
                    res.Add(0);
                    res.Add(6);
                    res.Add(11);
                    return res;
                }
            }
            
            // Default G5
            List<int> res2 = new List<int>();
            // Outside every window, 49 gets keys 0, 3, 7 and 11.
            res2.Add(0);
            res2.Add(3);
            res2.Add(7); 
            res2.Add(11); 
            return res2;
        }

        if (FluteNotes.TryGetValue(keyCode, out List<int> notes))
        {
            return notes;
        }

        return new List<int>();
    }

    private List<int> GetTrumpetKeyCodes(int keyCode)
    {
        if (TrumpetNotes.TryGetValue(keyCode, out List<int> notes))
        {
            return notes;
        }

        return new List<int>();
    }

    
    /// <summary>
    /// Triple rules are scanned first, then pair rules, and within each list the first matching
    /// rule wins. In each rule the current note matches either as the second code, preceded by the
    /// first, returning Res1, or as the first code, followed by the rest, returning Res0. In a
    /// triple rule, the note matching KeyCode2 gets nothing and falls through to the pair rules or
    /// the table. Example: for codes 38, 42, 39 in a row, the note 38 matches the first triple rule
    /// as its first note and gets its Res0.
    /// </summary>
    private List<int> CheckClarinetRules(int prevKC, int kC, int nextKC, int nextNextKC) {
        foreach (var r in ClarinetTripleRules) {
            if (prevKC == r.KeyCode0 && kC == r.KeyCode1 && nextKC == r.KeyCode2) return r.Res1;
            if (kC == r.KeyCode0 && nextKC == r.KeyCode1 && nextNextKC == r.KeyCode2) return r.Res0;
        }
        foreach (var r in ClarinetRules) {
            if (prevKC == r.KeyCode0 && kC == r.KeyCode1) return r.Res1;
            if (kC == r.KeyCode0 && nextKC == r.KeyCode1) return r.Res0;
        }
        return null;
    }

    /// <summary>
    /// Only the previous note is considered. A rule applies when both prevKey and key match, and
    /// its Res replaces the table row.
    /// </summary>
    private List<int> CheckOboeRules(int prevKey, int key) {
        if (OboeRules.Count == 0) {
            return null;
        }
        foreach (var r in OboeRules) {
            if (prevKey == r.PrevKey && key == r.Key) return r.Res;
        }
        return null;
    }

    /// <summary>
    /// Alto mode shifts the code down by 5 and reuses the soprano rows; for example, code 44 reads
    /// row 39. Codes without a row, in either mode, give an empty list.
    /// </summary>
    private List<int> GetRecorderKeyCodes(int keyCode)
    {
        if (VisualRecorderSelectedMode == 0) {
            if (RecorderNotes.TryGetValue(keyCode, out List<int> notes)) {
                return notes;
            }
        } else {
            keyCode = keyCode - 5;
            if (RecorderNotes.TryGetValue(keyCode, out List<int> notes)) {
                return notes;
            }
        }

        return new List<int>();
    }

    /// <summary>
    /// Each rule pairs a previous key code with the current one. The list is rebuilt on each setup
    /// call, and its order would only matter if two rules shared the same pair.
    /// </summary>
    private void SetupOboeRules() {
        OboeRules = new List<OboeDisplayRule>() {

            // F# 6 -> Bb 6
            new OboeDisplayRule(39, 42, new List<int>() { 1,  2,  3,  4,  5,  6,  10 }),
            // G6 -> Bb 6
            new OboeDisplayRule(40, 42, new List<int>() { 1,  2,  3,  4,  5,  6,  10 }),
            // G6 -> C#
            new OboeDisplayRule(40, 44, new List<int>() { 1,  2,  3,  4,  6 }),
            // A6 -> C#
            new OboeDisplayRule(41, 44, new List<int>() { 1,  2,  3,  4,  6 }),
            // Bb6 -> C#
            new OboeDisplayRule(42, 44, new List<int>() { 1,  2,  3,  4,  6 }),
            // F# 6 -> A 7
            new OboeDisplayRule(39, 54, new List<int>() { 0,  2,  3,  4,  5,  6,  10}),
            // G6 -> A 7
            new OboeDisplayRule(40, 54, new List<int>() { 0,  2,  3,  4,  5,  6,  10}),
            // Bb 6 -> A 7
            new OboeDisplayRule(52, 54, new List<int>() { 0,  2,  3,  4,  5,  6,  10}),
            // Bb 6 -> C 8
            new OboeDisplayRule(52, 56, new List<int>{ 1,  2,  3,  4,  6,  15}),
            // C#7 -> C8
            new OboeDisplayRule(53, 56, new List<int>{ 1,  2,  3,  4,  6,  15}),
            // A7 -> C8
            new OboeDisplayRule(54, 56, new List<int>{ 1,  2,  3,  4,  6,  15}),
        };
    }

    /// <summary>
    /// Builds both clarinet rule lists. CheckClarinetRules reads them on every clarinet note in
    /// range, so this must run during setup, before any note is displayed.
    /// </summary>
    private void SetupClarinetRules()
    {
        // Both triple rules begin with 38 then 42 and differ only in the third code, so either 39
        // or 40 after that pair selects one of them.
        ClarinetTripleRules = new List<ClarinetTripleDisplayRule>() {
            // A3 -> B3 -> A3
            new ClarinetTripleDisplayRule(38,42,39,
                new List<int> { 11, 2,  3,  5,  17},    // F# on ± A3 B3
                new List<int> { 11, 2,  17 }), // F#
            new ClarinetTripleDisplayRule(38,42,40,
                new List<int> { 11, 2,  3,  5,  17},    // F# on ± A3 B3
                new List<int> { 11, 2,  17 }) // F#
        };

        // Each pair rule carries one list for when the note is the first of the pair and one for
        // when it is the second. CheckClarinetRules tries both checks rule by rule, so a note
        // whose previous and next neighbours both match rules takes the rule that appears first in
        // this list.
        ClarinetRules = new List<ClarinetDisplayRule>() {
            
            // 31 (C#) => 32 (D)
            new ClarinetDisplayRule(31, 32,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 22 ,  32},     
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 7,  47}),   // F4 Trill on ± D C#

            // 31 (C#) => 33 (E)
            new ClarinetDisplayRule(31, 33,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 22 ,  32},     
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 9,  44}),   // F4 Trill on ± E C#
            
            // 31 (C#) => 35 (F)
            new ClarinetDisplayRule(31, 35,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  8}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  21}),
            
            // 32 (D) => 31 (C#)
            new ClarinetDisplayRule(32, 31,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 7,  47}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 22 ,  32}),
            
            // 32 (D) => 33 (E)
            new ClarinetDisplayRule(32, 33,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 7,  47}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 20 ,  33}),                 

            // 32 (D) => 35 (F)
            new ClarinetDisplayRule(32, 35,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  7}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  21}),
            
            // 33 (E) => 31 (C#)
            new ClarinetDisplayRule(33, 31,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 9,  44}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 22 ,  32}),

            // 33 (E) => 32 (D)
            new ClarinetDisplayRule(33, 32,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 9,  44}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  26,  27,  29,  35,  36,  41,  43, 23 ,  31}),

            // 33 (E) => 35 (F)
            new ClarinetDisplayRule(33, 35,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  9}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  21}),
            
            // 35 (F) => 33 (E)
            new ClarinetDisplayRule(35, 33,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  21}, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  9  }),

            // 35 (F) => 32 (D)
            new ClarinetDisplayRule(35, 32,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  21  }, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  7  }), 

            // 35 (F) => 31 (C#)
            new ClarinetDisplayRule(35, 31,
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  21  }, 
                new List<int> {  2,  3,  5,  11,  12,  17,  19,  8 }),   

            // 37 (G) => 38 (A)
            new ClarinetDisplayRule(37, 38,
                new List<int> {  2,  3,  5,  11,  12},
                new List<int> {  2,  3,  5,  11,  12,  18}),
            // 37 (G) => 42 (B)
            new ClarinetDisplayRule(37, 42,
                new List<int> {  2,  3,  5,  11,  12},
                new List<int> {  2,  11,  12}),
            // 38 (A) => 37 (G)
            new ClarinetDisplayRule(38, 37,
                new List<int> {  2,  3,  5,  11,  12,  18},
                new List<int> {  2,  3,  5,  11,  12}),
            // 38 (A) => 42 (B)
            new ClarinetDisplayRule(38, 42,
                new List<int> {  2,  3,  5,  11,  12,  18},
                new List<int> {  2, 11 , 12}),
            // 42 (B) => 37 (G)
            new ClarinetDisplayRule(42, 37,
                new List<int> {  2, 11, 12},
                new List<int> {  2,  3,  5,  11,  12}),
            // 42 (B) => 38 (A)
            new ClarinetDisplayRule(42, 38,
                new List<int> {  2, 11, 12},
                new List<int> { 2,  3,  5,  11,  12, 18}),
            
            // 50 (C4) => 51 (C#4)
            new ClarinetDisplayRule(50, 51,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43,  22 ,  32},     
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43,  7,  47}),   // F4 Trill on ± D C#

            // 50 (C4) => 52 (D)
            new ClarinetDisplayRule(50, 52,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43,  22 ,  32},     
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 9,  44}),   // F4 Trill on ± E C#
            
            // 50 (C4) => 54 (E)
            new ClarinetDisplayRule(50, 54,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  8},
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  21 }),
            
            // F#4 (51) => C4 (50)
            new ClarinetDisplayRule(51, 50,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 7,  47}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 22 ,  32}),
            
            // F#4 (51) => D4 (52)
            new ClarinetDisplayRule(51, 52,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 7,  47}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 20 ,  33}),                 

            // F#4 (51) => E4 (54)
            new ClarinetDisplayRule(51, 54,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  7}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  21}),
            
            // D4 (52) => C4 (50)
            new ClarinetDisplayRule(52, 50,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 9,  44}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 22 ,  32}),

            // D4 (52) => C#4 (51)
            new ClarinetDisplayRule(52, 51,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 9,  44}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  26,  27,  29,  34,  35,  36,  41,  43, 23 ,  31}),

            // D4 (52) => E4 (54)
            new ClarinetDisplayRule(52, 54,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  9}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  21}),
            
            // E4 (54) => D4 (52)
            new ClarinetDisplayRule(54, 52,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  21}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  9  }),

            // E4 (54) => C#4 (51)
            new ClarinetDisplayRule(54, 51,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  21}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  7  }), 

            // E4 (54) => C4 (50)
            new ClarinetDisplayRule(54, 50,
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  21}, 
                new List<int> {  2,  3,  5,  10,  11,  12,  17,  19,  8  }), 

            // 56 (C5) => 57 (C#5)
            new ClarinetDisplayRule(56, 57,
                new List<int> {  2,  3,  5,  10,  11,  12},
                new List<int> {  2,  3,  5,  10,  11,  12,  18}),
            // 56 (C5) => 61 (C#5)
            new ClarinetDisplayRule(56, 61,
                new List<int> {  2,  3,  5,  10,  11,  12},
                new List<int> {  2,  10,  11,  12}),

            // 57 (C#5) => 56 (C5)
            new ClarinetDisplayRule(57, 56,
                new List<int> {  2,  3,  5,  10,  11,  12,  18},
                new List<int> {  2,  3,  5,  10,  11,  12}),
            // 57 (C#5) => 61 (C#5)
            new ClarinetDisplayRule(57, 61,
                new List<int> {  2,  3,  5,  10,  11,  17},
                new List<int> {  2, 10, 11 , 17}),

            // 61 (D5) => 56 (C5)
            new ClarinetDisplayRule(61, 56,
                new List<int> {  2, 10, 11, 12},
                new List<int> {  2,  3,  5,  10,  11,  12}),
            // 61 (D5) => 57 (C#5)
            new ClarinetDisplayRule(61, 57,
                new List<int> {  2, 10, 11, 17},
                new List<int> { 2,  3,  5,  10,  11,  17}),
        };
    }
}
