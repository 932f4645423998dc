/*
 * Tracks the metronome state (OFF, COUNTDOWN, LOOP), draws an optional row of visual count-in
 * dots, and computes count-in timing that it hands to the native audio layer through
 * NativeWrapper. Each frame Update polls the native side for the current count-in beat and lights
 * the matching dot, while PlayToggleClick, OnCountInEnd and DestroyVisualCountIn create and remove
 * the dots. Tempo, beats per measure, pre-measure offsets and the number of lead-in measures are
 * derived on demand from the StudioPlayerBehaviour's tempo map, score, cursor selection and loop
 * bracket. RestartMetronomeIfNeeded caches the last parameters sent to native audio in the
 * Metronome_ fields and restarts playback only when they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class MetronomeBehaviour : MonoBehaviour
{
    private METRONOME_STATE State;
    public StudioPlayerBehaviour StudioPlayer;
    public static float TempoInPercentAtLastMeasuresBeforeStartUserChange = 1f;
    public static int NumberOfMeasuresBeforeStartAtLastMeasuresBeforeStartUserChange = 1;
    public RawImage VisualMetronomePrefab;

    /// <summary>
    /// Index of the polled beat that began the current count-in measure; dot positions are counted
    /// from it.
    /// </summary>
    private int PreviousMeasureStartCountInBeat = 0;
    private Color MelvotraPink = new Color(223f / 255f, 3f / 255f, 111f / 255f);
    private Color OriginalDotColor = new Color(240f / 255f, 240f / 255f, 240f / 255f);
    /// <summary>
    /// Set when the count-in leads into the start measure with a non-zero pre-measure, so the dots
    /// past the pre-measure length get removed in the last count-in measure.
    /// </summary>
    private bool CurrentCountInIsWithPreMeasure = false;
    /// <summary>
    /// True until OnCountInEnd. While it is set, looping count-ins size the dots from the current
    /// measure rather than from the loop start.
    /// </summary>
    private bool CurrentCountInIsInFirstLoop = false;
    private List<RawImage> VisualCountInBeats = new List<RawImage>();

    private const float COUNT_IN_DURATION_THRESHOLD_SECONDS = 1.5f;
    private const float COUNT_IN_DURATION_LONG_THRESHOLD_SECONDS = 6f;
    private const float REQUIRED_TEMPO_IN_PERCENT_CHANGE_FOR_MEASURES_BEFORE_START_RESET = 0.2f;

    // Metronome parameters used by native audio
    private int Metronome_numberOfBeatsPerMeasure;
    public float Metronome_durationOfBeat;
    private int Metronome_numberOfMeasuresInMetronomeLoop;
    private float Metronome_preMeasureTimeInBeats;
    private float Metronome_initialPreMeasureTimeInBeats;
    private string Metronome_tickPath = "";
    private string Metronome_tockPath = "";

    public bool MetronomePlaying = false;

    // Use this for initialization
	void Awake ()
    {
    }

    // Use this for initialization
	void Start ()
    {
        State = METRONOME_STATE.OFF;
	}

	void Update ()
    {
        // Zero means no new beat since the last poll. Otherwise the value is a 1-based beat number
        // plus a flag offset: 2000003 becomes beat 3, highlighted and in the last count-in
        // measure, and 1000005 becomes beat 5, highlighted.
        int countInBeat = NativeWrapper.NativeAudioPollCountInBeat();
        if (countInBeat != 0)
        {
            // The range between 1000000 and 2000000 indicates that we should highlight the given beat
            bool highlightBeat = false;
            // The range above 2000000 indicates that this is the last count-in measure
            bool isLastCountInMeasure = false;

            if (countInBeat > 2000000)
            {
                countInBeat -= 2000000;
                highlightBeat = true;
                isLastCountInMeasure = true;
            }
            else if (countInBeat > 1000000)
            {
                countInBeat -= 1000000;
                highlightBeat = true;
            }

            UpdateCountInWithBeat(countInBeat, highlightBeat, isLastCountInMeasure);
        }
    }

    public METRONOME_STATE GetMetronomeState()
    {
        return State;
    }

    /// <summary>
    /// Only two transitions happen here: OFF to COUNTDOWN on play and COUNTDOWN to OFF on stop.
    /// While the loop metronome runs, both directions leave the state as it is. Starting a count-in
    /// builds the dots for the player's current measure.
    /// </summary>
    public void PlayToggleClick(bool isOn)
    {
        if (isOn)
        {
            if (State == METRONOME_STATE.OFF)
            {
                State = METRONOME_STATE.COUNTDOWN;

                CurrentCountInIsInFirstLoop = true;
                GenerateVisualCountIn(StudioPlayer.CurrentMeasureId);
            }
            else if (State == METRONOME_STATE.LOOP)
            {
                //do nothing?
            }
        }
        else
        {
            if (State == METRONOME_STATE.COUNTDOWN)
            {
                State = METRONOME_STATE.OFF;
                DestroyVisualCountIn();
            }
            else if (State == METRONOME_STATE.LOOP)
            {
                //do nothing?
            }
        }
    }

    /// <summary>
    /// Overrides any state, including an ongoing COUNTDOWN, without creating or removing dots.
    /// </summary>
    public void MetronomeToggleClick(bool isOn)
    {
        if (isOn)
        {
            State = METRONOME_STATE.LOOP;
        }
        else
        {
            State = METRONOME_STATE.OFF;
        }
    }

    /// <summary>
    /// Builds one dot per beat of the measure, centered on this RectTransform at 100-unit spacing.
    /// For 4 beats the x positions are -150, -50, 50 and 150; for 3 beats they are -100, 0 and 100.
    /// Nothing is built when the visual metronome preference is off.
    /// </summary>
    private void GenerateVisualCountIn(int measureId)
    {
        if (UseVisualMetronome())
        {
            int numberOfBeatsPerMeasure = GetNumberOfBeatsPerMeasure(measureId);
            for (int i = 0; i < numberOfBeatsPerMeasure; i++)
            {
                RawImage visualCountInBeat = Instantiate(VisualMetronomePrefab);
                visualCountInBeat.GetComponent<RectTransform>().SetParent(GetComponent<RectTransform>());
                visualCountInBeat.GetComponent<RectTransform>().localScale = Vector3.one;
                visualCountInBeat.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * 100 - numberOfBeatsPerMeasure * 100 / 2 + 50, 0);
                VisualCountInBeats.Insert(i, visualCountInBeat);
            }
            PreviousMeasureStartCountInBeat = 0;
            CurrentCountInIsWithPreMeasure = GetIsFirstMeasure(measureId, false) && GetPreMeasureTimeInBeats(measureId, false) > 0;
        }
    }

    private void UpdateCountInWithBeat(int currentBeat, bool isHighlighted, bool isLastCountInMeasure)
    {
        // Polled beats are 1-based and keep counting across count-in measures, so the dot is found
        // relative to the index where the current measure started.
        int index = (currentBeat - 1);

        if (UseVisualMetronome())
        {
            int measureIdToUpdate = StudioPlayer.CurrentMeasureId;
            // In later loop passes the count-in leads into the loop start, so the dot count comes
            // from that measure.
            if (StudioPlayer.LoopIsOn && !CurrentCountInIsInFirstLoop)
            {
                measureIdToUpdate = StudioPlayer.loopStartMeasureId;
            }

            // Dots are rebuilt lazily when a new count-in begins after OnCountInEnd cleared them.
            if (VisualCountInBeats.Count == 0)
            {
                GenerateVisualCountIn(measureIdToUpdate);
            }

            if(isLastCountInMeasure && CurrentCountInIsWithPreMeasure)
            {
                float preMeasureStartTimeInBeats = GetPreMeasureTimeInBeats(measureIdToUpdate, false);
                int lastBeat = VisualCountInBeats.Count;
                int firstBeat = (int)Mathf.Ceil(preMeasureStartTimeInBeats);
                // Drops dots from index ceil(preMeasureBeats) upward. Example: 4 dots with a
                // 1.5-beat pre-measure keep only dots 0 and 1.
                for (int i = lastBeat - 1; i >= firstBeat; i--)
                {
                    Destroy(VisualCountInBeats[i].gameObject);
                    VisualCountInBeats.RemoveAt(i);
                }
            }

            // A highlighted beat starts a new measure: the first dot turns pink and the rest
            // return to the base color.
            if (isHighlighted)
            {
                PreviousMeasureStartCountInBeat = index;
                for (int i = 0; i < VisualCountInBeats.Count; i++)
                {
                    if (i == 0)
                    {
                        VisualCountInBeats[i].color = MelvotraPink;
                    }
                    else
                    {
                        VisualCountInBeats[i].color = OriginalDotColor;
                    }
                }
            }
            else
            {
                // Example: a measure that started at polled beat 5 (index 4) lights dot 2 on beat
                // 7. Indexes past a trimmed row are ignored.
                int dotToUpdateIndex = (index - PreviousMeasureStartCountInBeat);
                if (dotToUpdateIndex >= 0 && dotToUpdateIndex < VisualCountInBeats.Count)
                {
                    VisualCountInBeats[dotToUpdateIndex].color = MelvotraPink;
                }
            }
        }
    }

    private void DestroyVisualCountIn()
    {
        if (UseVisualMetronome())
        {
            // Iterating backwards keeps indices valid while removing, and the gameObject check
            // skips dots Unity already destroyed. The list is left untouched when the visual
            // metronome preference is off.
            for (int i = VisualCountInBeats.Count - 1; i >= 0; i--)
            {
                if (VisualCountInBeats[i].gameObject)
                {
                    Destroy(VisualCountInBeats[i].gameObject);
                }
                VisualCountInBeats.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// After this, count-ins in a running loop size their dots from the loop start measure.
    /// </summary>
    public void OnCountInEnd()
    {
        CurrentCountInIsInFirstLoop = false;
        DestroyVisualCountIn();
    }

    public bool UseVisualMetronome()
    {
        return (PlayerPrefs.GetInt("UseVisualMetronome", 0) == 1);
    }

    /// <summary>
    /// Compound meters count dotted beats: 6 gives 2, 9 gives 3 and 12 gives 4. Every other value
    /// is returned unchanged, and beatType does not affect the result.
    /// </summary>
    public static int GetNumberOfBeatsPerMeasure(int beats, int beatType)
    {
        if (beats == 6 || beats == 9 || beats == 12)
        {
            return beats / 3;
        }
        else
        {
            return beats;
        }
    }

    /// <summary>
    /// True only for 2 to 9 or 12 beats over 2, 4, 8 or 16. For example, 12/8 passes, while 10/4
    /// and 3/3 do not.
    /// </summary>
    public static bool IsTimeSignatureSpecified(int beats, int beatType)
    {
        bool isBeatsSpecified = false;
        if (beats >= 2 && beats <= 9)
        {
            isBeatsSpecified = true;
        }
        if (beats == 12)
        {
            isBeatsSpecified = true;
        }

        bool isBeatTypeSpecified = false;
        if (beatType == 2 || beatType == 4 || beatType == 8 || beatType == 16)
        {
            isBeatTypeSpecified = true;
        }

        return isBeatsSpecified && isBeatTypeSpecified;
    }

    /// <summary>
    /// Reads the per-measure beat count from the tempo map; an out-of-range measureId throws.
    /// </summary>
    public int GetNumberOfBeatsPerMeasure(int measureId)
    {
        return StudioPlayer.ScoreTempoMap.NumberOfBeatsPerMeasure[measureId];
    }

    /// <summary>
    /// Seconds per beat as 60 / bpm. Example: a count-in tempo of 120 at a tempo percent of 0.5
    /// gives 60 bpm and 1 s. In LOOP state both flags are ignored and EffectiveDisplayTempo is used
    /// as is. A bpm of 0 yields float infinity.
    /// </summary>
    public float GetDurationOfBeat(int measureId, bool useDisplayTempoInsteadOfCountInTempo = false, bool ignoreTimestretching = false)
    {
        float bpm;
        if (GetMetronomeState() == METRONOME_STATE.LOOP)
        {
            // direct tempo control, no % tempo timestretching
            bpm = StudioPlayer.EffectiveDisplayTempo;
        }
        else
        {
            float currentTempo = (useDisplayTempoInsteadOfCountInTempo ? StudioPlayer.ScoreTempoMap.DisplayTempos[measureId] : StudioPlayer.ScoreTempoMap.CountInTempos[measureId]);

            // The tempo percent is read from the StudioPlayerBehaviour singleton instance, not
            // from the StudioPlayer field.
            bpm = (ignoreTimestretching ? currentTempo : currentTempo * SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.EffectiveTempoInPercent);
        }

        return 60 / bpm;
    }

    /// <summary>
    /// A measure counts as the start when it is measure 0, holds a cursor-selected note (unless
    /// alwaysFromLoopStart is set), or holds the note at which an active loop bracket opens.
    /// </summary>
    public bool GetIsFirstMeasure(int measureId, bool alwaysFromLoopStart)
    {
        bool isFirstMeasure = measureId == 0;

        // Update if we selected a certain cursor
        if (!alwaysFromLoopStart && (StudioPlayer.SelectedMeasureId == measureId && StudioPlayer.SelectedVisualNoteIndex != -1))
        {
            isFirstMeasure = true;
        }

        // Update if we want to start from a loop
        if (StudioPlayer.LoopIsOn && StudioPlayer.LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId != -1 && StudioPlayer.LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyMeasureId == measureId)
        {
            isFirstMeasure = true;
        }

        return isFirstMeasure;
    }

    /// <summary>
    /// Returns the beats from the measure start to the starting position, or 0 when the score has
    /// no measures before start.
    /// </summary>
    public float GetPreMeasureTimeInBeats(int measureId, bool alwaysFromLoopStart)
    {
        if(StudioPlayer.CurrentScore.NumberOfMeasuresBeforeStart == 0)
        {
            return 0;
        }

        int visualNoteIndex = -1;

        // Update if we selected a certain cursor
        if (!alwaysFromLoopStart && (StudioPlayer.SelectedMeasureId == measureId && StudioPlayer.SelectedVisualNoteIndex != -1))
        {
            visualNoteIndex = StudioPlayer.SelectedVisualNoteIndex;
        }

        // Update if we want to start from a loop
        if (StudioPlayer.LoopIsOn && StudioPlayer.LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId != -1 && StudioPlayer.LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyMeasureId == measureId)
        {
            // Assigned after the cursor check, so a loop bracket in the same measure takes
            // precedence over the cursor.
            visualNoteIndex = StudioPlayer.LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
        }

        // If we should start from a specific note
        if (visualNoteIndex != -1)
        {
            float durationOfBeat = GetDurationOfBeat(measureId, false);
            // Whether the data holder supports visual notes decides whether the timing comes from
            // the selected visual notes or from the plain notes. Both lists are indexed by the
            // same visualNoteIndex.
            float noteTiming = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SupportsVisualNotes
                ? StudioPlayer.CurrentPartitionData.Measures[measureId].SelectedVisualNotes[visualNoteIndex].Timing
                : StudioPlayer.CurrentPartitionData.Measures[measureId].Notes[visualNoteIndex].Timing;

            // Round timeInBeats down to a multiple of 0.25
            float timeInBeats = (noteTiming - StudioPlayer.CurrentPartitionData.Measures[measureId].TimeStart) / durationOfBeat;
            // Example: a note 1.3 s after the measure start with 0.5 s beats gives 2.6 beats,
            // which becomes floor(10.4) / 4 = 2.5.
            float roundMultiple = 4.0f;
            return Mathf.Floor(timeInBeats * roundMultiple) / roundMultiple;
        }

        // Otherwise either use the predefined value if we start at the beginning
        if (measureId == 0)
        {
            return StudioPlayer.CurrentScore.PreMeasureTimeInBeats;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Total count-in seconds: the lead-in measures times the measure length, plus the pre-measure
    /// beats when counting into the start measure. Example: 4 beats of 0.5 s, 2 lead-in measures
    /// and a 1.5-beat pre-measure give 4 + 0.75 = 4.75 s.
    /// </summary>
    public float GetCountInDuration(int measureId, bool alwaysFromLoopStart)
    {
        int numberOfBeatsPerMeasure = GetNumberOfBeatsPerMeasure(measureId);
        bool isFirstMeasure = GetIsFirstMeasure(measureId, alwaysFromLoopStart);
        float durationOfBeat = GetDurationOfBeat(measureId);
        float preMeasureTimeInBeats = GetPreMeasureTimeInBeats(measureId, alwaysFromLoopStart);
        int numberOfMeasuresBeforeStart = GetNumberOfMeasuresBeforeStart(measureId);

        return GetFullCountInDuration(numberOfBeatsPerMeasure, durationOfBeat, numberOfMeasuresBeforeStart, preMeasureTimeInBeats, false, isFirstMeasure);
    }

    /// <summary>
    /// A score value of 0 disables lead-in measures. Otherwise the fast or normal setting applies,
    /// depending on IsMeasureFast, and -1 in that setting means compute the count automatically.
    /// </summary>
    public int GetNumberOfMeasuresBeforeStart(int measureId)
    {
        if(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStart == 0)
        {
            return 0;
        }

        int numberOfMeasuresBeforeStart = IsMeasureFast(measureId) ? PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartFast : PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStartNormal;
        if (numberOfMeasuresBeforeStart == -1)
        {
            numberOfMeasuresBeforeStart = CalculateAutomaticNumberOfMeasuresBeforeStart(measureId);
        }
        return numberOfMeasuresBeforeStart;
    }

    /// <summary>
    /// Starts from the score's base count and changes it only when that count gives a count-in
    /// shorter than 1.5 s or longer than 6 s at the time-stretched display tempo. Example: 0.6 s
    /// measures with a base of 1 give 0.6 s, so the count becomes ceil(2.5) = 3; 4 s measures with
    /// a base of 2 give 8 s, so it becomes floor(1.5) = 1. Max keeps at least one measure when a
    /// single measure exceeds 6 s.
    /// </summary>
    public int CalculateAutomaticNumberOfMeasuresBeforeStart(int measureId)
    {
        int numberOfMeasuresBeforeStart = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.NumberOfMeasuresBeforeStart;
        int numberOfBeatsPerMeasure = GetNumberOfBeatsPerMeasure(measureId);
        float durationOfBeat = GetDurationOfBeat(measureId, true);
        float totalMeasureDuration = numberOfBeatsPerMeasure * durationOfBeat;

        bool isCountInDurationShort = IsCountInDurationShort(measureId, numberOfMeasuresBeforeStart);
        bool isCountInDurationLong = IsCountInDurationLong(measureId, numberOfMeasuresBeforeStart);

        // Automatic number of measures before start
        if (isCountInDurationShort)
        {
            numberOfMeasuresBeforeStart = Mathf.CeilToInt(COUNT_IN_DURATION_THRESHOLD_SECONDS / totalMeasureDuration);
        }
        else if (isCountInDurationLong)
        {
            numberOfMeasuresBeforeStart = Mathf.Max(1, Mathf.FloorToInt(COUNT_IN_DURATION_LONG_THRESHOLD_SECONDS / totalMeasureDuration));
        }

        return numberOfMeasuresBeforeStart;
    }

    /// <summary>
    /// A measure is fast when one measure at the unstretched display tempo lasts under 1.5 s. For
    /// example, 4 beats at 180 bpm take about 1.33 s.
    /// </summary>
    public bool IsMeasureFast(int measureId)
    {
        int numberOfBeatsPerMeasure = GetNumberOfBeatsPerMeasure(measureId);
        float durationOfBeat = GetDurationOfBeat(measureId, true, true);
        float totalMeasureDuration = numberOfBeatsPerMeasure * durationOfBeat;

        bool measureIsFast = false;
        if (1 * totalMeasureDuration < COUNT_IN_DURATION_THRESHOLD_SECONDS)
        {
            measureIsFast = true;
        }

        return measureIsFast;
    }

    /// <summary>
    /// Unlike IsMeasureFast, this check and IsCountInDurationLong include tempo-percent stretching.
    /// </summary>
    public bool IsCountInDurationShort(int measureId, int currentMeasuresBeforeStart)
    {
        int numberOfBeatsPerMeasure = GetNumberOfBeatsPerMeasure(measureId);
        float durationOfBeat = GetDurationOfBeat(measureId, true);
        float totalMeasureDuration = numberOfBeatsPerMeasure * durationOfBeat;

        bool isShort = false;
        if (currentMeasuresBeforeStart * totalMeasureDuration < COUNT_IN_DURATION_THRESHOLD_SECONDS)
        {
            isShort = true;
        }

        return isShort;
    }

    public bool IsCountInDurationLong(int measureId, int currentMeasuresBeforeStart)
    {
        int numberOfBeatsPerMeasure = GetNumberOfBeatsPerMeasure(measureId);
        float durationOfBeat = GetDurationOfBeat(measureId, true);
        float totalMeasureDuration = numberOfBeatsPerMeasure * durationOfBeat;

        bool isLong = false;
        if (currentMeasuresBeforeStart * totalMeasureDuration > COUNT_IN_DURATION_LONG_THRESHOLD_SECONDS)
        {
            isLong = true;
        }

        return isLong;
    }

    public bool IsCurrentMeasureFast()
    {
        return IsMeasureFast(StudioPlayer.CurrentMeasureId);
    }

    public int GetCurrentNumberOfMeasuresBeforeStart()
    {
        return GetNumberOfMeasuresBeforeStart(StudioPlayer.CurrentMeasureId);
    }

    /// <summary>
    /// onlyPreMeasure drops the lead-in measures, and the pre-measure part is added only for the
    /// start measure.
    /// </summary>
    private static float GetFullCountInDuration(int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInCountInLoop, float preMeasureTimeInBeats, bool onlyPreMeasure, bool isFirstMeasure)
    {
        float fullLoopDuration = durationOfBeat * numberOfBeatsPerMeasure * numberOfMeasuresInCountInLoop;

        if (onlyPreMeasure)
        {
            fullLoopDuration = 0;
        }

        if (isFirstMeasure)
        {
            fullLoopDuration += preMeasureTimeInBeats * durationOfBeat;
        }

        return fullLoopDuration;
    }

    public bool IsInMetronomeMode()
    {
        return State == METRONOME_STATE.LOOP;
    }

    /// <summary>
    /// Uses the time-stretched display tempo and always a one-measure loop. When beat count, loop
    /// length and sound paths match the cached values, only the beat duration is pushed to native
    /// audio. Any other change stops playback, re-sends all parameters and restarts. Because
    /// StopMetronome resets the cached loop length to 0, the first call after a stop always takes
    /// the full path.
    /// </summary>
    public void RestartMetronomeIfNeeded(int currentMeasureId, bool loopIsOn, int loopStartMeasureId)
    {
        int newNumberOfBeatsPerMeasure = GetNumberOfBeatsPerMeasure(currentMeasureId);

        // Instead of a tickPath we always use persistentTickPath, since we support uploading a custom recording of tick and tock.
        float newDurationOfBeat = GetDurationOfBeat(currentMeasureId, true); // this is used for fast tempo tap, because Display tempo can also change when the tempo tap tempo percent is changed, if we use Scoremap countInTempos, then Display tempo should always stay the same
        int newNumberOfMeasuresInMetronomeLoop = 1;
        string newTickPath = StudioPlayer.persistentTickPath;
        string newTockPath = StudioPlayer.persistentTockPath;

        // If nothing has changed
        if(newNumberOfBeatsPerMeasure == Metronome_numberOfBeatsPerMeasure && newNumberOfMeasuresInMetronomeLoop == Metronome_numberOfMeasuresInMetronomeLoop && 
            newTickPath == Metronome_tickPath && newTockPath == Metronome_tockPath)
        {
            Metronome_durationOfBeat = newDurationOfBeat;
            NativeWrapper.NativeAudioUpdateMetronomeDurationOfBeat(Metronome_durationOfBeat);
            return;
        }

        if (newNumberOfBeatsPerMeasure == Metronome_numberOfBeatsPerMeasure && newDurationOfBeat == Metronome_durationOfBeat && newNumberOfMeasuresInMetronomeLoop == Metronome_numberOfMeasuresInMetronomeLoop &&
            newTickPath == Metronome_tickPath && newTockPath == Metronome_tockPath)
        {
            return;
        }

        StopMetronome();

        Metronome_numberOfBeatsPerMeasure = newNumberOfBeatsPerMeasure;
        Metronome_durationOfBeat = newDurationOfBeat;
        Metronome_numberOfMeasuresInMetronomeLoop = newNumberOfMeasuresInMetronomeLoop;

        Metronome_tickPath = newTickPath;
        Metronome_tockPath = newTockPath;

        // A missing sound file is only logged; the parameters are still sent and playback still
        // starts.
        if (!File.Exists(StudioPlayer.persistentTickPath))
        {
            Debug.Log("ERROR: no audio file present at persistentTickPath=" + StudioPlayer.persistentTickPath);
        }

        if (!File.Exists(StudioPlayer.persistentTockPath))
        {
            Debug.Log("ERROR: no audio file present at persistentTockPath=" + StudioPlayer.persistentTockPath);
        }

        // The pre-measure fields must be refreshed before the parameter call that sends them.
        UpdateMetronomePreMeasureValues(currentMeasureId, loopIsOn, loopStartMeasureId);
        NativeWrapper.NativeAudioSetMetronomeParameters(Metronome_numberOfBeatsPerMeasure, Metronome_durationOfBeat, Metronome_numberOfMeasuresInMetronomeLoop, Metronome_initialPreMeasureTimeInBeats, Metronome_preMeasureTimeInBeats, Metronome_tickPath, Metronome_tockPath);
        StudioPlayer.UpdateNativeAudioState();

        StartMetronome();
    }

    private void StartMetronome()
    {
        NativeWrapper.NativeAudioToggleLoopingMetronome(1);
        MetronomePlaying = true;
    }

    public void StopMetronome()
    {
        MetronomePlaying = false;
        NativeWrapper.NativeAudioToggleLoopingMetronome(0);
        Metronome_numberOfMeasuresInMetronomeLoop = 0;
    }

    /// <summary>
    /// Pushes only the pre-measure offsets and starts playback, without comparing cached values or
    /// restarting the looping metronome.
    /// </summary>
    public void UpdateMetronomeParamaters(int currentMeasureId, bool loopIsOn, int loopStartMeasureId)
    {
        UpdateMetronomePreMeasureValues(currentMeasureId, loopIsOn, loopStartMeasureId);
        NativeWrapper.NativeAudioUpdateMetronomeParameters(Metronome_preMeasureTimeInBeats, Metronome_initialPreMeasureTimeInBeats);
        NativeWrapper.NativeAudioStartMetronomePlayback(true, true);
    }

    /// <summary>
    /// The initial offset honours a cursor selection at the current measure. While looping, later
    /// passes use the loop start measure with the cursor ignored.
    /// </summary>
    private void UpdateMetronomePreMeasureValues(int currentMeasureId, bool loopIsOn, int loopStartMeasureId)
    {
        Metronome_initialPreMeasureTimeInBeats = GetPreMeasureTimeInBeats(currentMeasureId, false);
        Metronome_preMeasureTimeInBeats = loopIsOn ? GetPreMeasureTimeInBeats(loopStartMeasureId, true) : Metronome_initialPreMeasureTimeInBeats;
    }
}
