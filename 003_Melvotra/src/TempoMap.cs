using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-measure time signature, beat unit and tempo arrays derived from measure durations and the
/// timing-file tempo; every array has one entry per measure.
/// </summary>
public class TempoMap
{
	public int[] Beats; // length = measures.Count
	public int[] BeatType; // length = measures.Count
	public float[] BeatUnit; // length = measures.Count
	public float[] ConsolidatedTempos; // length = measures.Count
	public float[] CountInTempos; // length = measures.Count
	public int[] DisplayTempos; // length = measures.Count
	public float[] EstimatedTempos; // length = measures.Count
	public bool HasPreMeasure;
    public bool[] HasTimingFileTempo; // length = measures.Count
	private int[] isPartOfTempoGroup; // length = measures.Count, used as bool
    public float[] MeasureTempos; // length = measures.Count
	public float[] MergedTempos; // length = measures.Count
	public int[] NumberOfBeatsPerMeasure; // length = measures.Count
    /// <summary>
    /// Each measure points to the shared start and end indices of the tempo group it belongs to.
    /// </summary>
    public System.Tuple<int, int>[] TempoGroupMeasures; // length = measures.Count, when Item1 == Item2 it's a tempo group with only 1 measure
	public int TimingFileBeats;
	public int TimingFileBeatType;
	public float TimingFileBeatUnit;
	public int TimingFileNumberOfBeatsPerMeasure;
	public float TimingFileTempo;

    private readonly List<System.Tuple<int, int>> tempoGroupIndices = new List<System.Tuple<int, int>>(); // Item1 = groupIndexStart, Item2 = groupIndexEnd

    /// <summary>
    /// Measures count as one tempo group when each is within ±15% of the group average.
    /// </summary>
    private const float RatioTolerance = 0.15f;


    /// <summary>
    /// The order matters: beat counts are needed for measure tempos, which are needed for grouping.
    /// </summary>
    public TempoMap(List<Measure> measures, float timingFileTempo, int numberOfBeatsPerMeasure, float preMeasureTimeInBeats, int instrumentId)
    {
        this.TimingFileTempo = timingFileTempo;
        this.TimingFileNumberOfBeatsPerMeasure = numberOfBeatsPerMeasure;
        // Only the sign of the pre-measure length is used; it widens how far into the piece the
        // timing-file tempo can apply.
        this.HasPreMeasure = preMeasureTimeInBeats > 0f;

        this.MeasureTempos = new float[measures.Count];
        this.EstimatedTempos = new float[measures.Count];
        this.ConsolidatedTempos = new float[measures.Count];
        this.MergedTempos = new float[measures.Count];
        this.CountInTempos = new float[measures.Count];
        this.DisplayTempos = new int[measures.Count];
        this.TempoGroupMeasures = new System.Tuple<int, int>[measures.Count];
        this.Beats = new int[measures.Count];
        this.BeatType = new int[measures.Count];
        this.BeatUnit = new float[measures.Count];
        this.NumberOfBeatsPerMeasure = new int[measures.Count];
        this.HasTimingFileTempo = new bool[measures.Count];

        this.HandleTimeSignature(measures);
        this.CalculateMeasureTempos(measures);
		this.GenerateTempoMap(measures, instrumentId);
	}

    private void HandleTimeSignature(List<Measure> measures)
    {
        for (int i = 0; i < measures.Count; i++)
        {
            if (measures[i].MusicalAttributes.TimeSignatureIsValid == true)
            {
                this.Beats[i] = measures[i].MusicalAttributes.Beats;
                this.BeatType[i] = measures[i].MusicalAttributes.BeatType;
            }
            else
            {
                this.Beats[i] = this.TimingFileNumberOfBeatsPerMeasure;
                this.BeatType[i] = 4;
            }
            
            // The first measure's signature becomes the reference signature for the whole piece.
            if (i == 0) {
                this.TimingFileBeats = this.Beats[i];
                this.TimingFileBeatType = this.BeatType[i];
                this.TimingFileBeatUnit = CalculateBeatUnit(this.TimingFileBeats, this.TimingFileBeatType, this.TimingFileNumberOfBeatsPerMeasure);
            }
        }
    }

    /// <summary>
    /// Quarter notes per counted beat, e.g. 6/8 counted in 2 beats: 6 / 2 / (8/4) = 1.5.
    /// </summary>
    private float CalculateBeatUnit(int beats, int beatType, int knownNumberOfBeatsPerMeasure)
    {
        float noteValue = (float)beatType / 4f;
        return (float)beats / (float)knownNumberOfBeatsPerMeasure / noteValue;
    }

    private void CalculateMeasureTempos(List<Measure> measures)
    {
        for (int i = 0; i < measures.Count; i++)
        {
            bool isFallbackTimeSignature = false;

            // --- Set Measure BeatUnit ---
            if (this.Beats[i] == this.TimingFileBeats && this.BeatType[i] == this.TimingFileBeatType)
            {
                this.BeatUnit[i] = this.TimingFileBeatUnit;
            }
            // --- Guess Compound Time Signature ---
            else if (this.BeatType[i] == this.TimingFileBeatType)
            {
                float noteValue = (float)this.BeatType[i] / 4f;
                // Keeps the reference beat unit only when the signature still divides into a whole
                // number of beats, e.g. 3/4 against a 4/4 reference with unit 1 gives 3 beats.
                float numberOfBeatsPerMeasure = (float)this.Beats[i] / (this.TimingFileBeatUnit * noteValue);
                int numberOfBeatsPerMeasureAsInt = Mathf.RoundToInt(numberOfBeatsPerMeasure);

                if (Mathf.Abs(numberOfBeatsPerMeasure - numberOfBeatsPerMeasureAsInt) < 0.01f) // Account for Floating Point Precision Errors
                {
                    this.BeatUnit[i] = this.TimingFileBeatUnit;
                }
                else
                {
                    isFallbackTimeSignature = true;
                }
            }
            else
            {
                isFallbackTimeSignature = true;
            }
            // ---          --- //

            // --- Handle Fallback Time Signature ---
            if (isFallbackTimeSignature)
            {
                this.BeatUnit[i] = 0;
                // Fallback: 3, 6, 9 or 12 eighths are counted in dotted quarters (1.5); 2, 4 or 5
                // eighths in eighths (0.5). The same pattern holds for sixteenths.
                if (this.BeatType[i] == 8)
                {
                    if (this.Beats[i] == 3 || this.Beats[i] == 6 || this.Beats[i] == 9 || this.Beats[i] == 12)
                    {
                        this.BeatUnit[i] = 1.5f;
                    }
                    else if (this.Beats[i] == 2 || this.Beats[i] == 4 || this.Beats[i] == 5)
                    {
                        this.BeatUnit[i] = 0.5f;
                    }
                }
                else if (this.BeatType[i] == 16)
                {
                    if (this.Beats[i] == 3 || this.Beats[i] == 6 || this.Beats[i] == 9 || this.Beats[i] == 12)
                    {
                        this.BeatUnit[i] = 0.75f;
                    }
                    else if (this.Beats[i] == 2 || this.Beats[i] == 4 || this.Beats[i] == 5)
                    {
                        this.BeatUnit[i] = 0.25f;
                    }
                }

                // Any other signature falls back to counting quarters.
                if (this.BeatUnit[i] == 0)
                {
                    this.BeatUnit[i] = 1f;
                    Debug.Log("ATTENTION: Unknown fallback time signature " + this.Beats[i] + "/" + this.BeatType[i] + ", taking default beat unit (1.0)");
                }
            }
            // ---                      --- //
        }

        for (int i = 0; i < measures.Count; i++)
        {
            // --- Calc numberOfBeatsPerMeasure ---
            float noteValue = (float)this.BeatType[i] / 4f;
            // E.g. 6/8 with unit 1.5: 6 / (2 × 1.5) = 2 beats per measure.
            float numberOfBeatsPerMeasure = this.Beats[i] / (noteValue * this.BeatUnit[i]);
            this.NumberOfBeatsPerMeasure[i] = Mathf.RoundToInt(numberOfBeatsPerMeasure);
            // A zero count would divide by zero in the beat duration below, so it is clamped to 1.
            if (this.NumberOfBeatsPerMeasure[i] <= 0) {
                Debug.Log("ATTENTION: NumberOfBeatsPerMeasure=" + this.NumberOfBeatsPerMeasure[i] + " is invalid. Setting to 1. Most probably caused by time signature (" + this.Beats[i] + "/" + this.BeatType[i] + ") and/or beat unit (" + this.BeatUnit[i] + ").");
                this.NumberOfBeatsPerMeasure[i] = 1;
            }
            // ---                              ---

            // --- Calc measureTempo ---
            float durationOfBeat = measures[i].TempoAttributes.MeasureDuration / this.NumberOfBeatsPerMeasure[i];
            float measureTempo;
            if (durationOfBeat > 0f)
            {
                // Beats per minute from beat length, e.g. 2.0 s measure / 4 beats = 0.5 s gives
                // 120.
                measureTempo = 60f / durationOfBeat;
            }
            else // durationOfBeat is 0f when measure is invisible, invisible measure has no timing info
            {
                Debug.LogError("TempoAttributes: durationOfBeat <= 0");
                measureTempo = 60f;
            }

            this.MeasureTempos[i] = measureTempo;
            // ---                 ---
        }
    }

    private void GenerateTempoMap(List<Measure> measures, int instrumentId)
    {
        for (int i = 0; i < measures.Count; i++) {
            this.HasTimingFileTempo[i] = false;
        }

        // Find tempo groups (tempo loops) in measure tempos
        this.isPartOfTempoGroup = new int[measures.Count];
        for (int i = 0; i < measures.Count; i++) {
            this.isPartOfTempoGroup[i] = 0;
        }
        // Each pass claims one group of still unassigned measures, so the loop ends after at most
        // one pass per measure.
        while (true) {
            // Check if all measures are already part of a tempo group
            int assignedGroupCount = 0;
            for (int i = 0; i < this.MeasureTempos.Length; i++) {
                assignedGroupCount += this.isPartOfTempoGroup[i];
            }
            if (assignedGroupCount == this.MeasureTempos.Length) {
                break;
            }


            // measureIndices[0] = groupStartIndex, last element = groupEndIndex
            List<int> measureIndices = findTempoGroupBase(this.MeasureTempos, this.isPartOfTempoGroup, RatioTolerance);

            // When tempo group not found or last measure (the only element in the group) is part of group already, break loop
            if (measureIndices.Count == 0) {
                break;
            }

            int groupIndexStart = measureIndices[0];
            int groupIndexEnd = measureIndices[measureIndices.Count - 1];
            int adjustedGroupIndexStart = groupIndexStart;
            int adjustedGroupIndexEnd = groupIndexEnd;
            // Stays empty if neither pass widens the group.
            float[] adjustedGroupDotTempos = new float[0];

            // Backwards pass loop
            for (int i = groupIndexStart; i >= 0; i--) {
                if (this.isPartOfTempoGroup[i] == 1) { break; }

                Tuple<bool, float[]> newTuple = validateTempoGroup(i, adjustedGroupIndexEnd, this.MeasureTempos, RatioTolerance);
                bool validated = newTuple.Item1;
                float[] dotTempos = newTuple.Item2;
                if (validated) {
                    adjustedGroupIndexStart = i;
                    adjustedGroupDotTempos = dotTempos;
                }
                else {
                    break;
                }
            }


            // Forwards pass loop
            for (int i = groupIndexEnd + 1; i < this.MeasureTempos.Length; i++) {
                if (this.isPartOfTempoGroup[i] == 1) { break; }

                Tuple<bool, float[]> newTuple = validateTempoGroup(adjustedGroupIndexStart, i, this.MeasureTempos, RatioTolerance);
                bool validated = newTuple.Item1;
                float[] dotTempos = newTuple.Item2;
                if (validated) {
                    adjustedGroupIndexEnd = i;
                    adjustedGroupDotTempos = dotTempos;
                }
                else {
                    break;
                }
            }


            // Store groupIndices into tempoGroupIndices and group tempos into EstimatedTempos
            Tuple<int, int> groupIndices = Tuple.Create(adjustedGroupIndexStart, adjustedGroupIndexEnd);
            this.tempoGroupIndices.Add(groupIndices);

            int dotTemposIndex = 0;
            for (int i = adjustedGroupIndexStart; i <= adjustedGroupIndexEnd; i++) {
                // Every measure in the group gets the group average.
                this.EstimatedTempos[i] = adjustedGroupDotTempos[dotTemposIndex];
                this.isPartOfTempoGroup[i] = 1;
                this.TempoGroupMeasures[i] = groupIndices;
                dotTemposIndex++;
            }
        }

        // To hopefully merge some of the tempo groups, sort tempo group indices by first index
        List<System.Tuple<int, int>> sortedTempoGroupIndices = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(tempoGroupIndices, obj => obj.Item1));

        // Make an array containing length of each tempo group
        int tempoGroupCount = tempoGroupIndices.Count; // for convenience
        var tempoGroupLengths = new int[tempoGroupCount];
        var tempoGroupLengthsZero = new bool[tempoGroupCount]; // for easier calculations, length is 0
        var tempoGroupNoLeftNeighbour = new bool[tempoGroupCount]; // for easier calculations, group has no left neighbour
        var tempoGroupNoRightNeighbour = new bool[tempoGroupCount]; // for easier calculations, group has no right neighbour
        for (int i = 0; i < tempoGroupCount; i++) {
            tempoGroupLengths[i] = sortedTempoGroupIndices[i].Item2 - sortedTempoGroupIndices[i].Item1 + 1;

            if (tempoGroupLengths[i] <= 1) {
                tempoGroupLengthsZero[i] = true;
            }
        }
        // Check left and right neighbours
        for (int i = 0; i < tempoGroupCount; i++) {
            if (i > 0 && !tempoGroupLengthsZero[i - 1]) { // left neighbour has length > 0
                tempoGroupNoLeftNeighbour[i] = true;
            }
            if (i < tempoGroupCount - 1 && !tempoGroupLengthsZero[i + 1]) { // right neighbour has length > 0
                tempoGroupNoRightNeighbour[i] = true;
            }
        }


        // Merge split tempo groups into bigger tempo groups (sometimes needed due to composition and/or incomplete timing file)
        //  - mergableGroups = all tempo groups, sorted by first index
        int tempoGroupIndex = 0;
        var mergableGroups = new List<System.Tuple<int, int>>();
        var tempoGroupLengthsMergable = new List<int>();
        int tempoGroupMergableCount = 0;
        // Every group is treated as mergable, so ConsolidatedTempos equals EstimatedTempos and
        // mergableGroups equals the sorted groups.
        EstimatedTempos.CopyTo(ConsolidatedTempos, 0);
        for (int i = 0; i < tempoGroupCount; i++) {
            bool groupIsMergable = true;
            if (groupIsMergable) {
                tempoGroupMergableCount++;
                mergableGroups.Add(sortedTempoGroupIndices[i]);
                tempoGroupIndex = 0;
            }
        }


        // Loop through mergable tempo groups and merge when neighbour is close
        // mergableGroups = measure ranges for merging
        var tempoGroupIsMerged = new bool[tempoGroupMergableCount]; // true for groups that were merged into their left neighbour
        var mergedIndices = new List<System.Tuple<int, int>>(mergableGroups); // copy for calculation, alter

        ConsolidatedTempos.CopyTo(MergedTempos, 0);
        
        bool wasGroupMerged;
        // Merges at most one pair per pass and then rescans, until no neighbouring groups are
        // within 5% of each other.
        do // if groups were merged, try to merge again
        {
            wasGroupMerged = false;

            for (int i = 1; i < tempoGroupMergableCount; i++)
            {
                if (tempoGroupIsMerged[i]) { continue; }
                int neighbourIndex = i - 1;
                for (int j = neighbourIndex; j >= 0; j--)
                {
                    if (!tempoGroupIsMerged[j])
                    {
                        neighbourIndex = j;
                        break;
                    }
                }
                if (tempoGroupIsMerged[neighbourIndex]) { continue; }

                // Group tempos are read from their first measure, because every measure in a group
                // holds the same estimate.
                float leftTempo = ConsolidatedTempos[mergableGroups[neighbourIndex].Item1];
                float rightTempo = ConsolidatedTempos[mergableGroups[i].Item1];
                
                float difference = Mathf.Abs(rightTempo - leftTempo);
                float avg = (rightTempo + leftTempo) * 0.5f;
                // E.g. 100 and 104: 4 / 102 ≈ 3.9%, so they merge.
                float percentage = difference / avg;

                bool mergeCondition = percentage < 0.05f; // if tempo difference less than 5% of average tempo, merge

                if (mergeCondition) {
                    // Merge right group into left
                    mergedIndices[neighbourIndex] = Tuple.Create(mergedIndices[neighbourIndex].Item1, mergedIndices[i].Item2);
                    tempoGroupIsMerged[i] = true;

                    // Update mergedTempos
                    int tempoLengthOfLeftGroup = mergableGroups[neighbourIndex].Item2 - mergableGroups[neighbourIndex].Item1 + 1;
                    int tempoLengthOfRightGroup = mergableGroups[i].Item2 - mergableGroups[i].Item1 + 1;
                    // Length-weighted average, e.g. 3 measures at 100 and 1 at 104 give 101.
                    float avgTempo = ((tempoLengthOfLeftGroup * leftTempo) + (tempoLengthOfRightGroup * rightTempo)) / (tempoLengthOfLeftGroup + tempoLengthOfRightGroup);

                    for (var j = mergedIndices[neighbourIndex].Item1; j < mergedIndices[neighbourIndex].Item2 + 1; j++) {
                        MergedTempos[j] = avgTempo;
                    }

                    wasGroupMerged = true;
                    break;
                }
            }
        }
        while (wasGroupMerged);       


        // Convert merged tempos to int, prepare for next step
        for (int i = 0; i < MergedTempos.Length; i++)
        {
            DisplayTempos[i] = Mathf.RoundToInt(MergedTempos[i]);
        }
        // Count-in tempos start from the raw per-measure tempos, not the merged ones.
        MeasureTempos.CopyTo(CountInTempos, 0);


        // Detect if timing file tempo is valid and replace displayTempos
        bool tempoGroupIsTimingFileTempo = false;
        int timingFileTempoGroupIndex = -1;
        int maxLengthForTimingFileTempoGroup = 1; // don't apply to very first ground => +1, can be 2 because of Bach Cello Suite 1
        // Only groups starting at measure 0 or 1, or up to 2 with a pre-measure, are checked
        // against the timing-file tempo.
        int upperBoundForTimingFileTempoGroup = (HasPreMeasure ? 3 /* +1 */ : 2 /* +1 */) - 1; // don't apportion count-in that far

        // Tolerance is based on comparing MenuTestSkill and MenuTestMelody
        // Tempos are 104/120, 73/85, 104/120, 79/95, example: 73/85 = 0.8588 (relative to MenuTestMelody)
        float timingTempoRelativeTolerance = 0.175f; // 0.16 makes problems 73/85, 0.17 is tolerable
        // E.g. a timing tempo of 100 accepts group tempos from 82.5 to 117.5.
        float timingTempoRelativeMin = (1.0f - timingTempoRelativeTolerance) * this.TimingFileTempo;
        float timingTempoRelativeMax = (1.0f + timingTempoRelativeTolerance) * this.TimingFileTempo;

        for (int i = 0; i < mergedIndices.Count; i++)
        {
            if (mergedIndices[i].Item1 > upperBoundForTimingFileTempoGroup) { break; }

            float groupTempo = MergedTempos[mergedIndices[i].Item1];
            if (timingTempoRelativeMin <= groupTempo && groupTempo <= timingTempoRelativeMax)
            {
                tempoGroupIsTimingFileTempo = true;
                timingFileTempoGroupIndex = i;
                break;
            }

            // The search goes past a group only if it has a single measure.
            if (mergedIndices[i].Item2 - mergedIndices[i].Item1 + 1 > maxLengthForTimingFileTempoGroup) { break; }
        }

        if (tempoGroupIsTimingFileTempo)
        {
            // When it matches, every measure up to the end of that group takes the timing-file
            // tempo.
            for (int i = mergedIndices[timingFileTempoGroupIndex].Item2, j = 0; j <= i; j++) {
                DisplayTempos[j] = Mathf.RoundToInt(this.TimingFileTempo);
                CountInTempos[j] = this.TimingFileTempo;
                HasTimingFileTempo[j] = true;
            }
        }
        else
        {
            // Otherwise only the first measure uses the timing-file tempo.
            DisplayTempos[0] = Mathf.RoundToInt(this.TimingFileTempo);
            CountInTempos[0] = this.TimingFileTempo;
            HasTimingFileTempo[0] = true;
        }


        // --- Detect partial measure (measure.Count >= 2) ---
        // If partial measure is at the end, the last final that is hit (at least when speed is faster) is before measure.TimeEnd
        // In such case (time difference between last hit and measure.TimeEnd is more than 1.75 x typical note duration), take the count-in spin
        // duration from the second last measure, so the countin is adjusted (shortened-to typical note value).
        if (measures.Count >= 2)
        {
            int lastMeasureIndex = measures.Count - 1;
            Measure lastMeasure = measures[lastMeasureIndex];
            if (lastMeasure.Notes.Count >= 2)
            {
                // Compare time between last note hit and last measure end with time between the first two note hits
                float track2lastHitTime = lastMeasure.TimeEnd + 0.1f;
                float lastNoteTime = lastMeasure.Notes[lastMeasure.Notes.Count - 1].Timing;
                float lastMeasureTimeDiff = (track2lastHitTime - lastNoteTime);
                // The gap between the first two notes stands for a typical note length, e.g. 0.5
                // s; a gap of more than 0.875 s after the last note means a shortened final
                // measure.
                float typicalNoteValue = lastMeasure.Notes[1].Timing - lastMeasure.Notes[0].Timing;

                // ratio tolerance = 1.75
                bool ratioIsOverTolerance = lastMeasureTimeDiff > 1.75f * typicalNoteValue;

                if (ratioIsOverTolerance)
                {
                    // Apportion tempoCount from second last measure to last measure
                    int secondLastMeasureIndex = lastMeasureIndex - 1;
                    // A shortened final measure would give a wrong tempo, so it copies the
                    // previous measure's values.
                    DisplayTempos[lastMeasureIndex] = DisplayTempos[secondLastMeasureIndex];
                    CountInTempos[lastMeasureIndex] = CountInTempos[secondLastMeasureIndex];
                }
            }
        }


        // --- Tempo adjustment at fermatas ---
        // Prevent change of CountIn-Tempo when fermata note is not at the start of the measure
        for (int i = 1; i < measures.Count; i++) {
            if (measures[i].TempoAttributes.MeasureHasFermataNotOnMeasureStart) {
                DisplayTempos[i] = DisplayTempos[i - 1];
                CountInTempos[i] = CountInTempos[i - 1];
            }
        }


        // --- Make tempo constant for beginner modus ---
        if (instrumentId == InstrumentDataConverter.MusicTheoryID) {
            for (int i = 0; i < measures.Count; i++) {
                DisplayTempos[i] = Mathf.RoundToInt(this.TimingFileTempo);
                CountInTempos[i] = this.TimingFileTempo;
            }
        }



        #region Helper methods

        List<int> findTempoGroupBase(float[] measureTempos, int[] isPartOfTempoGroup, float ratioTolerance)
        {
            // Ratio tolerance handling
            List<int> measureIndices = new List<int>();

            // Thresholds are required for exclusion of hardcoded accelerando exceptions in violoncello1.musicxml (e.g. measures 47-73):
            //   - brahms-violin-concerto-op77-solo-part-measures-53-to-59.musicxml: bars 53-54 are nearly equal, e.g.: 1.02 vs. 1.023, measure 59 has 1.11, accelerando starts at 55
            //   - complete-blues-scale-in-all-12-keys-for-guitar-guitar-tab-measures-76-to-82.musicxml: time signature change 4/4 --> 3/4 --> 4/4 etc.
            // Do not set lower than 0.6, else wrong tempo-group of two measures that are 25% different instead of 7% will be selected
            for (int loopRun = 1; loopRun <= 4; loopRun++) {
                float thresholdRatio = 0f;
                int thresholdSize = 0;
                switch (loopRun) {
                    case 1: // run-0, same speed, three equal-speeded measures needed
                        thresholdRatio = 0.6f * ratioTolerance; // if value 1.0 of loopRun: nearly equal values (+- 3%) will not be detected
                        thresholdSize = 3; // if value 2.0 of loopRun: bass-stradella1.musicxml will have one measure tempo too high (and it seems that 1 measure 2 is better as tempo measure measure)
                        break;
                    case 2: // run-1, less strict, three equal-speeded measures needed
                        thresholdRatio = ratioTolerance;
                        thresholdSize = 3;
                        break;
                    case 3: // run-2, same speed, two equal-speeded measures needed
                        thresholdRatio = 0.6f * ratioTolerance; // if value 1.0 of loopRun: nearly equal values (+- 3%) will not be detected
                        thresholdSize = 2;
                        break;
                    case 4: // run-3, less strict, two equal-speeded measures needed
                        thresholdRatio = ratioTolerance;
                        thresholdSize = 2;
                        break;
                    default:
                        Debug.LogError("Unspecified run parameters for finding tempo group base.");
                        break;
                }

                measureIndices = findTempoGroupWithRatioToleranceAndSize(measureTempos, isPartOfTempoGroup, thresholdRatio, thresholdSize);
                if (measureIndices.Count != 0) { return measureIndices; }
            }

            // No tempo group found, take first index that is not part of group
            for (var i = 0; i < measureTempos.Length; ++i) {
                if (isPartOfTempoGroup[i] != 1) {
                    measureIndices.Add(i);
                    return measureIndices;
                }
            }

            Debug.LogWarning("Should never reach here: returning empty measureIndices.");

            return measureIndices;
        }

        List<int> findTempoGroupWithRatioToleranceAndSize(float[] measureTempos, int[] isPartOfTempoGroup, float ratioTolerance, int minGroupSize)
        {
            List<int> tempoGroupIndices = new List<int>();
            // At least one measure more than the group size is needed; e.g. with three measures,
            // groups of three are never searched.
            if (measureTempos.Length <= minGroupSize)
            {
                return tempoGroupIndices;
            }


            float ratioLimitMin = 1f - ratioTolerance;
            float ratioLimitMax = 1f + ratioTolerance;

            // i is the last index of a window of minGroupSize measures; the indices are returned
            // in ascending order.
            for (int i = minGroupSize - 1; i < measureTempos.Length; i++)
            {
                // Check if bar already belongs to other group
                bool groupPartAlreadyExists = false;
                for (int j = 0; j < minGroupSize; j++)
                {
                    if (isPartOfTempoGroup[i - j] == 1)
                    {
                        groupPartAlreadyExists = true;
                        break;
                    }
                }
                if (groupPartAlreadyExists) { continue; }


                // Determine average tempo of group starting at current index going back minGroupSize
                float totalTempo = 0f;
                for (int j = 0; j < minGroupSize; j++)
                {
                    totalTempo = totalTempo + measureTempos[i - j];
                }
                float averageTempo = totalTempo / minGroupSize;

                bool tempoGroupFound = true;
                for (int j = 0; j < minGroupSize; j++)
                {
                    float ratio = measureTempos[i - j] / averageTempo;
                    if (!(ratioLimitMin < ratio && ratio < ratioLimitMax)) // is not inside ratio limits
                    {
                        tempoGroupFound = false;
                        break;
                    }
                }
                if (tempoGroupFound)
                {
                    for (int j = 0; j < minGroupSize; j++)
                    {
                        int mIndex = i - (minGroupSize - j - 1);
                        tempoGroupIndices.Add(mIndex);
                    }
                    return tempoGroupIndices;
                }
            }

            return tempoGroupIndices;
        }

        // Checks that every measure in the range is within tolerance of the range average, and
        // returns that average for each measure.
        Tuple<bool, float[]> validateTempoGroup(int groupIndexStart, int groupIndexEnd, float[] measureTempos, float ratioTolerance)
        {
            int groupIndexCount = groupIndexEnd - groupIndexStart + 1;
            float ratioLimitMin = 1f - ratioTolerance;
            float ratioLimitMax = 1f + ratioTolerance;

            // Calculate averageTempo
            float totalTempo = 0f;
            for (int i = groupIndexStart; i <= groupIndexEnd; i++)
            {
                totalTempo += measureTempos[i];
            }
            float averageTempo = totalTempo / groupIndexCount;

            for (int i = groupIndexStart; i <= groupIndexEnd; i++)
            {
                float ratio = measureTempos[i] / averageTempo;
                if (!(ratioLimitMin < ratio && ratio < ratioLimitMax)) // is not inside ratio limits
                {
                    return new Tuple<bool, float[]>(false, new float[0]);
                }
            }

            // Fill tempos
            var dotTempos = new float[groupIndexCount];
            for (int i = 0; i < groupIndexCount; i++) {
                dotTempos[i] = averageTempo;
            }

            return new Tuple<bool, float[]>(true, dotTempos);
        }

        #endregion
    }

    public void LogTempoArrays(List<Measure> Measures)
    {
        string jArrString = "[";
        foreach (Measure m in Measures) { jArrString += m.TempoAttributes.MeasureDuration.ToString() + ","; }
        // Removes the trailing comma; with no measures this removes the opening bracket.
        jArrString = jArrString.Remove(jArrString.Length - 1);
        jArrString += "]";
        Debug.Log("measureDurations=" + jArrString);

        string measureTemposString = "[";
        for (int i = 0; i < this.MeasureTempos.Length; i++) { measureTemposString += this.MeasureTempos[i].ToString() + ","; }
        measureTemposString = measureTemposString.Remove(measureTemposString.Length - 1);
        measureTemposString += "]";
        Debug.Log("measureTempos=" + measureTemposString);

        string displayTemposString = "[";
        for (int i = 0; i < this.DisplayTempos.Length; i++) { displayTemposString += this.DisplayTempos[i].ToString() + ","; }
        displayTemposString = displayTemposString.Remove(displayTemposString.Length - 1);
        displayTemposString += "]";
        Debug.Log("displayTempos=" + displayTemposString);

        string countInTemposString = "[";
        for (int i = 0; i < this.DisplayTempos.Length; i++) { countInTemposString += this.CountInTempos[i].ToString() + ","; }
        countInTemposString = countInTemposString.Remove(countInTemposString.Length - 1);
        countInTemposString += "]";
        Debug.Log("countInTempos=" + countInTemposString);
    }
}
