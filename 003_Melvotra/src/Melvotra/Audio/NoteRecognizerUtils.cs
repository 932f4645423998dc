using System;
using System.Linq;
using UnityEngine;

namespace Melvotra.Audio
{
    /// <summary>
    /// Builds native recognizer configurations for each instrument from its tuner preset and a
    /// detection preset.
    /// </summary>
    public static class NoteRecognizerUtils
    {
        /// <summary>
        /// Combines the instrument's tuning with one of the detection presets. Instruments not
        /// listed in the switch use the default preset, but GetConfigSettingsForInstrument throws
        /// for any instrument it does not know.
        /// </summary>
        public static NoteRecognizer.Configuration GetConfiguration(InstrumentInfo.InstrumentID instrumentID)
        {
            GetConfigSettingsForInstrument(instrumentID, out var preset, out var minFreq, out var maxFreq);

            // The size must equal the 128-element SizeConst of noteFrequencyRatios. A tuning with
            // more than 128 ratios would make the loop throw IndexOutOfRangeException.
            double[] frequencyRatios = new double[128];

            for (var i = 0; i < preset.Tuning.NoteFrequencyRatios.Length; i++)
            {
                frequencyRatios[i] = preset.Tuning.NoteFrequencyRatios[i];
            }

            ConfigurationPreset configurationPreset;
            switch (instrumentID)
            {
                case InstrumentInfo.InstrumentID.Violin:
                case InstrumentInfo.InstrumentID.Viola:
                case InstrumentInfo.InstrumentID.Cello:
                    configurationPreset = ConfigurationPreset.Violin();
                    break;
                case InstrumentInfo.InstrumentID.FluteWesternConcert:
                case InstrumentInfo.InstrumentID.ClarinetSopranoA:
                case InstrumentInfo.InstrumentID.ClarinetSopranoBb:
                case InstrumentInfo.InstrumentID.ClarinetSopranoC:
                case InstrumentInfo.InstrumentID.SaxophoneSoprano:
                case InstrumentInfo.InstrumentID.SaxophoneAlto:
                case InstrumentInfo.InstrumentID.SaxophoneTenor:
                case InstrumentInfo.InstrumentID.SaxophoneBaritone:
                case InstrumentInfo.InstrumentID.TrumpetBb:
                case InstrumentInfo.InstrumentID.TrumpetC:
                    configurationPreset = ConfigurationPreset.Saxophone();
                    break;
                case InstrumentInfo.InstrumentID.Piano:
                case InstrumentInfo.InstrumentID.Piano_A1ToC7:
                    configurationPreset = ConfigurationPreset.Piano();
                    break;
                default:
                    configurationPreset = ConfigurationPreset.Default();
                    break;
            }

            // Widens the range by five semitones on each side so that notes played slightly out of
            // tune at the edges are still detected. For example, 196 Hz × 2^(-5/12) ≈ 146.8 Hz.
            var c = new NoteRecognizer.Configuration
            {
                minFrequency = minFreq * Math.Pow(2.0, -5.0 / 12),
                maxFrequency = maxFreq * Math.Pow(2.0, 5.0 / 12),
                detectionThreshold = configurationPreset.DetectionThreshold,
                frequencyDetectionAlgorithm = configurationPreset.FrequencyDetectionAlgorithm,
                periodicityAnalysisType = configurationPreset.PeriodicityAnalysisType,
                periodicitiesFilterHalfDecayTime = configurationPreset.PeriodicitiesFilterHalfDecayTime,
                smoothingFilterType = configurationPreset.SmoothingFilterType,
                smoothingFilterLength = configurationPreset.SmoothingFilterLength,
                rmsThreshold = configurationPreset.RMSThreshold,
                rmsHistoryLength = configurationPreset.RMSHistoryLength,
                rmsDropForNoteSplit = configurationPreset.RMSDropForNoteSplit,
                useDynamicRmsDropNoteSplits = configurationPreset.UseDynamicRmsDropNoteSplits,
                enablePeakBackTracking = configurationPreset.EnablePeakBackTracking,
                peakStrengthSimilarityFactor = configurationPreset.PeakStrengthSimilarityFactor,
                hpFilterCutoffFrequency = configurationPreset.hpFilterCutoffFrequency,
                hpFilterOrder = configurationPreset.hpFilterOrder,
                notesPerOctave = preset.Tuning.NotesPerOctave,
                referenceTuningFrequency = preset.Tuning.ReferenceTuningFrequency,
                referencePitchClassNumber = preset.Tuning.ReferencePitchClassNumber,
                referenceOctaveNumber = preset.Tuning.ReferenceOctaveNumber,
                referenceNoteNumber = preset.Tuning.ReferenceNoteNumber,
                noteLabels = (string.Join(",", preset.Tuning.NoteLabels) + '\0').PadRight(2047, '\0'),
                noteFrequencyRatios = frequencyRatios,
                transposition = preset.Tuning.Transposition
            };
            return c;
        }

        /// <summary>
        /// Picks the tuner preset and the fundamental frequency range for an instrument. Throws
        /// ArgumentException for any instrument it does not know.
        /// </summary>
        public static void GetConfigSettingsForInstrument(InstrumentInfo.InstrumentID instrumentID, out TunerPreset preset, out double minFreq, out double maxFreq)
        {
            switch (instrumentID)
            {
                case InstrumentInfo.InstrumentID.Viola:
                    preset = TunerPresets.GetViolaTunerPresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    // Raises the upper bound by 19/12 octaves, which is 19 semitones, about ×2.99.
                    // Violin and cello use two octaves instead, ×4.
                    maxFreq = preset.FundamentalFreqRange.Maximum * Math.Pow(2, 1.5833333333333333);
                    break;
                case InstrumentInfo.InstrumentID.Violin:
                    preset = TunerPresets.GetViolinTunerPresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum * Math.Pow(2, 2.0);
                    break;
                case InstrumentInfo.InstrumentID.Cello:
                    preset = TunerPresets.GetCelloTunerPresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum * Math.Pow(2, 2.0);
                    break;
                case InstrumentInfo.InstrumentID.TrumpetC:
                    // The trumpet presets are ordered with Bb at index 0 and C at index 1.
                    preset = TunerPresets.GetTrumpetPresets()[1];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.TrumpetBb:
                    preset = TunerPresets.GetTrumpetPresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.FluteWesternConcert:
                    preset = TunerPresets.GetFlutePresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.ClarinetSopranoA:
                    preset = TunerPresets.GetClarinetPresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.ClarinetSopranoBb:
                    preset = TunerPresets.GetClarinetPresets()[1];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.ClarinetSopranoC:
                    preset = TunerPresets.GetClarinetPresets()[2];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.SaxophoneBaritone:
                    preset = TunerPresets.GetSaxophonePresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.SaxophoneTenor:
                    preset = TunerPresets.GetSaxophonePresets()[1];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.SaxophoneAlto:
                    preset = TunerPresets.GetSaxophonePresets()[2];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.SaxophoneSoprano:
                    // The saxophone presets are ordered baritone, tenor, alto, soprano.
                    preset = TunerPresets.GetSaxophonePresets()[3];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.Piano:
                    preset = TunerPresets.GetPianoPresets()[0];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                case InstrumentInfo.InstrumentID.Piano_A1ToC7:
                    preset = TunerPresets.GetPianoPresets()[1];
                    minFreq = preset.FundamentalFreqRange.Minimum;
                    maxFreq = preset.FundamentalFreqRange.Maximum;
                    break;
                default:
                    throw new ArgumentException("Unknown instrument type.");
            }
        }
        #region PresetsV2
        /// <summary>
        /// The detection settings that GetConfiguration copies into the native Configuration.
        /// </summary>
        public struct ConfigurationPreset
        {

            /// <summary>
            /// Threshold for mapping combined detection belief to no detection: in [0,1], the higher the more "unperiodic" a signal is allowed to be considered a note rather than noise.
            /// If unsure, it is suggested to keep the defaults. 
            /// </summary>
            public float DetectionThreshold;

            /// <summary>
            /// Frequency detection algorithm (also called "method" above). Available algorithms:
            /// 0 = Harmonic product spectrum https://en.wikipedia.org/wiki/Harmonic_product_spectrum  
            /// 1 = Weighted harmonic sum algorithm: https://doi.org/10.1186/s13636-019-0152-1 
            /// 2 = Spectrum autocorrelation, implementing weighted sum of shifted autocorrelations
            /// 3 = Bitstream autocorrelation algorithm https://doi.org/10.1186/s13636-019-0155-y  
            /// If unsure, we'd suggest to keep the default (probably just a matter of taste anyway).
            /// </summary>
            public uint FrequencyDetectionAlgorithm;

            /// <summary>
            /// Variable which allows you to switch between four possible input variable for the frequency detection. Options are:
            /// 0 use raw input
            /// 1 use highpass filtered signal as input for frequency detection
            /// 2 use envelope extracted signal as input for frequency detection https://doi.org/10.1121/1.5110555 
            /// 3 use the difference/tail function as input for frequency detection 
            /// Typically, "Bitstream autocorrelation" (id=3) algorithm works well with both of 
            /// 2 (envelope extraction) and  3 (tail/difference function), while "spectral autocorrelation" (id=2)
            /// and "weighted harmonic sum" algorithm (id=1) work best with 1 (highpass)
            /// </summary>
            public uint PeriodicityAnalysisType;

            /// <summary>
            /// Half decay time of the periodicity analysis results filter (in seconds) to reduce confusion between full frequency and subharmonics (e.g. 1st and 3rd harmonic) happening for some instruments.
            /// If PeriodicityAnalysisResultsFilterHalfDecayTime=0.0, then confusion reduction filter is deactivated. 
            /// If unsure, we suggest to keep PeriodicityAnalysisResultsFilterHalfDecayTime~0.1 for the default setup (sax+tuba)
            /// </summary>
            public double PeriodicitiesFilterHalfDecayTime;

            /// <summary>
            /// Type of outlier reduction filter: 
            /// 0 = no filtering, 
            /// 1 = Median smoother, removes outliers within a sliding window of frames depending on the ordering of the frames 
            /// 2 = Majority smoother, removes outliers within a sliding window of frames depending on the frequency of the values in the window
            /// </summary>
            public uint SmoothingFilterType;

            /// <summary>
            ///  Length of the window of consecutive event frames used for smoothing in the outlier removal filter.
            /// </summary>
            public uint SmoothingFilterLength; 

            /// <summary>
            /// RMS/loudness threshold for note detection (note events are only detected if RMS is above threshold).
            /// </summary>
            public float RMSThreshold;

            /// <summary>
            /// RMS history length in frames: window length for RMS based note on/off detection.
            /// Needs to be smaller than smoothingFilterLength, as otherwise the history will not correctly drop to low values fast enough
            /// </summary>
            public uint RMSHistoryLength;

            /// <summary>
            /// RMS/loudness drop threshold [in dB] required to detect a note-off event.
            /// </summary>
            public float RMSDropForNoteSplit;

            /// <summary>
            /// dynamically calculate "drop between previous and current RMS/loudness to detect a new note" threshold
            /// </summary>
            public bool UseDynamicRmsDropNoteSplits;

            /// <summary>
            /// Detect new note at start of attack phase each new note: note events are shifted to last RMS window before peak RMS drop
            /// </summary>
            public bool EnablePeakBackTracking;

            /// <summary>
            /// Used for adjustment experiments: Factor in interval [0,1] to modify internal similarity threshold to merge events, 
            /// Higher factor means that typically more concurrent but similar events are merged. Not public documented
            /// </summary>
            public double PeakStrengthSimilarityFactor;

            /// <summary>
            /// filter cut frequency of internal high pass filter in Hz, e.g. 140 for piano or 40 or 0 (bypass), default 0
            /// </summary>
            public double hpFilterCutoffFrequency;

            /// <summary>
            /// filter order of internal high pas filter, 0 will bypass the filter, default 8
            /// </summary>
            
            public uint hpFilterOrder; 


            /// <summary>
            /// The default preset is identical to the violin preset.
            /// </summary>
            public static ConfigurationPreset Default()
            {
                return Violin();
            }

            public static ConfigurationPreset Violin()
            {
                return new ConfigurationPreset
                {
                    DetectionThreshold = 0.87f,   
                    FrequencyDetectionAlgorithm = 3,
                    PeriodicityAnalysisType = 3,
                    PeriodicitiesFilterHalfDecayTime = 0.0,
                    SmoothingFilterType = 1,
                    SmoothingFilterLength = 5,
                    RMSThreshold = -38, 
                    RMSHistoryLength = 8,
                    RMSDropForNoteSplit = -6.4f, 
                    UseDynamicRmsDropNoteSplits = true,
                    EnablePeakBackTracking = true,
                    PeakStrengthSimilarityFactor = 0.97,
                    hpFilterCutoffFrequency = 0.0,
                    hpFilterOrder = 8
                };
            }
            public static ConfigurationPreset Saxophone()
            {
                return new ConfigurationPreset
                {
                    DetectionThreshold = 0.87f,
                    FrequencyDetectionAlgorithm = 3,
                    PeriodicityAnalysisType = 3,
                    PeriodicitiesFilterHalfDecayTime = 0.0,
                    SmoothingFilterType = 1,
                    SmoothingFilterLength = 5,
                    RMSThreshold = -40,
                    RMSHistoryLength = 8,
                    RMSDropForNoteSplit = -3,
                    UseDynamicRmsDropNoteSplits = true,
                    EnablePeakBackTracking = true,
                    PeakStrengthSimilarityFactor = 0.97,
                    hpFilterCutoffFrequency = 0.0,
                    hpFilterOrder = 8
                };
            }
            public static ConfigurationPreset Piano()
            {
                return new ConfigurationPreset
                {
                    DetectionThreshold = 0.87f,
                    FrequencyDetectionAlgorithm = 3,
                    PeriodicityAnalysisType = 3,
                    PeriodicitiesFilterHalfDecayTime = 0.025,
                    SmoothingFilterType = 1,
                    SmoothingFilterLength = 7,
                    RMSThreshold = -38,
                    RMSHistoryLength = 8,
                    RMSDropForNoteSplit = -999f,
                    UseDynamicRmsDropNoteSplits = true,
                    EnablePeakBackTracking = true,
                    PeakStrengthSimilarityFactor = 0.97,
                    hpFilterCutoffFrequency = 140.0,
                    hpFilterOrder = 8
                };
            }
            #endregion
        }
    }
}
