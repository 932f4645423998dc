/*
 * Persistent singleton whose public fields hold studio session state: per-instrument visual
 * support values, the current score, pitch settings, instrument ids, and flags about moving
 * content and how auto play finished. Awake creates the SubInstrumentIds list, and Start copies
 * the saved paging preference into a static field on the studio initializer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Melvotra.Model.Studio;
using Melvotra.Framework;

public class StudioDataHolderBehaviour : PersistentSingletonPrefab<StudioDataHolderBehaviour>
{
    /// <summary>
    /// These integer settings start at -1 until a value is assigned.
    /// </summary>
    public int VisualPianoSupported = -1;
    public int VisualGuitarSupported = -1;
    public int VisualGuitarCapoFret = -1;
    public int VisualBassSupported = -1;
    public int VisualUkuleleSupported = -1;
    public int VisualViolinSupported = -1;
    public int VisualViolaSupported = -1;
    public int VisualCelloSupported = -1;
    public int VisualDrumsSupported = -1;
    public int VisualTrumpetSupported = -1;
    public int VisualFluteSupported = -1;
    public int VisualSaxophoneSupported = -1;
    public int VisualClarinetSupported = -1;
    public int VisualRecorderSupported = -1;
    public int VisualOboeSupported = -1;
    public Score CurrentScore;

    public bool MultiScore = false;
    public bool SubscriptionProduct = false;
    public List<int> AvailablePitches = new List<int>();

    public string DefaultPitch = "";

    public List<VisualInstrumentState> VisualInstrumentStates;

    public int SelectedPitchGroup = 0;

    public MT_SONG_TYPE MusicTheoryRythmsType;

    public string StartingSongFromFolderName = "";
    public int InstrumentId = -1;
    public List<int> SubInstrumentIds;

    public bool SupportsVisualNotes = false;
    public bool SupportsNoteNames = false;


    public bool MoveNotCopy = true;
    public string MoveFrom = "";
    public bool FinishedWithAutoPlay = false;
    public bool FinishedWithAutoPlayAtTheEnd = false;
    
    protected override void CustomAwake()
    {
        base.CustomAwake();

        // SubInstrumentIds has no initializer, so it is null until this runs after the base Awake
        // logic.
        SubInstrumentIds = new List<int>();
    }

    private void Start()
    {
        // When the preference has never been saved, the default of 1 turns paging on.
        StudioInitializerBehaviour.PPagingOn = PlayerPrefs.GetInt("StudioPageMode", 1) == 1;
    }
}
