/*
 * Chooses a time signature for each measure and records where the choice came from. Each measure
 * is tagged as timing-file, visual-note or hidden-note based. The file's own signatures are used
 * only when more than 80% of measures have a valid one, and every other measure gets the caller's
 * beats per measure over 4.
 */
using System.Collections.Generic;
using UnityEngine;


public class TimeSignatureMap
{
    public int[] MeasureBeats;
    public int[] MeasureBeatType;
    public TimeSignatureSource[] MeasureTimeSignatureSource;


    /// <summary>
    /// numberOfBeatsPerMeasure is the fallback numerator, and the fallback denominator is always 4.
    /// </summary>
    public TimeSignatureMap(List<Measure> measures, int numberOfBeatsPerMeasure)
    {
        this.MeasureBeats = new int[measures.Count];
        this.MeasureBeatType = new int[measures.Count];
        this.MeasureTimeSignatureSource = new TimeSignatureSource[measures.Count];

        generateTimeSignatureMap(measures, numberOfBeatsPerMeasure);
    }

    private void generateTimeSignatureMap(List<Measure> measures, int numberOfBeatsPerMeasure)
    {
        int countValidTimeSignatures = 0;
        int countVisualNotes = 0;
        int countHiddenNotes = 0;
        for (int i = 0; i < measures.Count; i++)
        {
            if (measures[i].MusicalAttributes.TimeSignatureIsValid) {
                this.MeasureTimeSignatureSource[i] = TimeSignatureSource.TimingFile;
                countValidTimeSignatures++;
            }
            else if (measures[i].VisualNotes.Count > 0) {
                // The tag only records the source. Measures tagged VisualNotes or HiddenNotes get
                // the fallback signature either way.
                this.MeasureTimeSignatureSource[i] = TimeSignatureSource.VisualNotes;
                countVisualNotes++;
            }
            else {
                this.MeasureTimeSignatureSource[i] = TimeSignatureSource.HiddenNotes;
                countHiddenNotes++;
            }
        }

        // With 9 valid measures out of 10 the ratio is 0.9, so the file's signatures are used.
        // With 8 out of 10 it is 0.8, which is not above the limit, so every measure falls back.
        // With no measures the division gives NaN, the comparison is false, and the loops do
        // nothing.
        float percentageTimingFileBased = (float)countValidTimeSignatures / (float)measures.Count;

        if (percentageTimingFileBased > 0.8f)
        {
            // use timing file
            for (int i = 0; i < measures.Count; i++)
            {
                if (this.MeasureTimeSignatureSource[i] == TimeSignatureSource.TimingFile)
                {
                    this.MeasureBeats[i] = measures[i].MusicalAttributes.Beats;
                    this.MeasureBeatType[i] = measures[i].MusicalAttributes.BeatType;
                }
                else
                {
                    this.MeasureBeats[i] = numberOfBeatsPerMeasure;
                    this.MeasureBeatType[i] = 4;
                }
            }
        }
        else
        {
            // set default
            for (int i = 0; i < measures.Count; i++)
            {
                this.MeasureBeats[i] = numberOfBeatsPerMeasure;
                this.MeasureBeatType[i] = 4;
            }
        }

    }
}
