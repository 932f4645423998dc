using System;
using System.Runtime.InteropServices;
using Melvotra.Audio.MelvotraAudio;

namespace Melvotra.Audio
{
    /// <summary>
    /// Wraps a native tuner. Its configuration is derived from the NoteRecognizer configuration of
    /// the same instrument.
    /// </summary>
    public class Tuner : AudioNode
    {
        public InstrumentInfo.InstrumentID InstrumentID;
        /// <summary>
        /// Holds the cancel action returned by EnableInput while a Start is pending, and a no-op
        /// otherwise.
        /// </summary>
        private Action CancelEnableInput = () => { };

        #region Struct definitions

        /// <summary>
        /// The field order and Pack = 1 must match the native tuner struct. It has no
        /// note-splitting fields, unlike the NoteRecognizer Configuration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Configuration
        {
            public double minFrequency;                             // lower bound for frequency range in which notes are detected
            public double maxFrequency;                             // upper bound for frequency range in which notes are detected

            // Settings for pitch detection
            public float detectionThreshold;                        // value between 0 and 1: the higher the more "unperiodic" signal is allowed to be considered a note rather than noise
            public uint frequencyDetectionAlgorithm;                // pitch detection algorithm: 0 = Harmonic product spectrum, 1 = Weighted harmonic sum, 2 = Spectrum autocorrelation, 3 = Bitstream autocorrelation
            public uint periodicityAnalysisType;                    // input for pitch detection: 0 = raw input, 1 = high pass filtered, 2 = envelope extracted, 3 = difference function (see paper for details and figures)
            public double periodicitiesFilterHalfDecayTime;         // half decay time of the periodicity analysis results filter (in seconds) to reduce confusion between full frequency and subharmonics (e.g. 1st and 3rd harmonic) happening for some instruments. Use 0.0 to disable periodicity analysis results filtering
            public uint smoothingFilterType;                        // outlier reduction filter: 0 = disabled, 1 = median smoother, 2 = majority smoother
            public uint smoothingFilterLength;                     // history length of the outlier reduction filter (in frames)

            // Settings for RMS/loudness analysis used for note splitting
            public float rmsThreshold;                              // RMS/loudness threshold for note detection (in dB)
            public uint rmsHistoryLength;                           // window length in frames, ignored if useDynamicRmsDropNoteSplits is set, needs to be less than smoothingFilterLength, as otherwise the history will not correctly drop to low values fast enough
            public float rmsDropForNoteSplit;                       // drop between previous and current RMS/loudness required to detect a new note:

            // Settings for note and tuning properties
            public uint notesPerOctave;                             // number of notes in each octave (nonuniform tuning with uneven number of notes is possible, but not recommended)
            public double referenceTuningFrequency;                 // reference tuning frequency
            public uint referencePitchClassNumber;                  // index position of pitch class a ndex position doenst change
            public int referenceOctaveNumber;                       // octave of reference tuning frequency
            public int referenceNoteNumber;                         // nearest note number of reference tuning frequency
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
            public string noteLabels;                               // note labels related to chosen tuning, e.g. 'c,c#,d,d#,e,f,f#,g,g#,a,a#,b' or 'c,d,e,f,g,h,j,i'
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public double[] noteFrequencyRatios;                    // frequency ratio for each note related to chosen tuning, e.g. [1, 2^(1/12), 2^(2/12), ... , 2^(11/12)] or 2^ [0, 1/128, 2/128, ..., 127/128]
            public int transposition;

            public class Defaults
            {
                // Defaults for pitch detection
                public const float DetectionThreshold = 0.87f;    // value between 0 and 1: the higher the more "unperiodic" signal is allowed to be considered a note rather than noise
                public const uint FrequencyDetectionAlgorithm = 3;// pitch detection algorithm: 0 = Harmonic product spectrum, 1 = Weighted harmonic sum, 2 = Spectrum autocorrelation, 3 = Bitstream autocorrelation
                public const uint PeriodicityAnalysisType = 3;    // input for pitch detection: 0 = raw input, 1 = high pass filtered, 2 = envelope extracted, 3 = difference function (see paper for details and figures)
                public const double PeriodicitiesFilterHalfDecayTime = 0.0;// half decay time of the periodicity analysis results filter (in seconds) to reduce confusion between full frequency and subharmonics (e.g. 1st and 3rd harmonic) happening for some instruments. Use 0.0 to disable periodicity analysis results filtering
                public const uint SmoothingFilterType = 0;        // outlier reduction filter: 0 = disabled, 1 = median smoother, 2 = majority smoother
                public const uint SmoothingFilterLength = 5;      // history length of the outlier reduction filter (in frames)

                // Settings for RMS/loudness analysis used for note splitting
                public const float RMSThreshold = -40;            // RMS/loudness threshold for note detection (in dB)
                public const uint RMSHistoryLength = 8;           // window length in frames, ignored if useDynamicRmsDropNoteSplits is set
                public const float RMSDropForNoteSplit = -5.4f;   // drop between previous and current RMS/loudness required to detect a new note:
            }
        };

        /// <summary>
        /// Filled by the native GetLastResult, so its layout must match the native struct exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnalysisResultInternal
        {
            // timestamp of analysis result (that is, the current play out time), which can be used to compute a drift compensation in case no input is detected
            public double timeStamp;

            // RMS/loudness analysis results
            public float maxAmplitudeLevel;                                 // max amplitude level in current audio interval

            private byte _noteDetected;                                  // true if note is currently held, i.e. input has not fallen below threshold yet (is also true for new note event)
            public bool noteDetected { get => _noteDetected != 0; set => _noteDetected = (byte)(value ? 1 : 0); }

            // Periodicity analysis results
            public double noteFrequency;                        // fundamental frequency of currently detected note event, see _noteDetected

            // Nearest note analysis results
            public uint nearestNotePitchClass;                          // index of pitch class of nearest detected note
            public int nearestNoteOctave;                       // octave of nearest detected note
            public int nearestNoteNumber;                       // note number of nearest detected note
            public double deviationFromNearestNote;             // deviation of currently detected note frequency from reference tuning frequency of nearest detected note in cents: detected_note_frequency = reference_tuning_frequency * 2^(deviationFromNearestNote/1200)
            public double nearestNoteFrequency;                 // reference tuning frequency of nearest detected note
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string nearestNoteString;                    // closest note string
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string nearestNoteStringTransposed;          // closest note string tranposed
        };

        /// <summary>
        /// A managed copy of the result that also carries the instrument, so KeyCode can be
        /// resolved.
        /// </summary>
        public class AnalysisResult
        {
            public double timeStamp;
            public float maxAmplitudeLevel;
            private byte _noteDetected;
            public bool noteDetected { get => _noteDetected != 0; set => _noteDetected = (byte)(value ? 1 : 0); }
            public double noteFrequency;
            public uint nearestNotePitchClass;
            public int nearestNoteOctave;
            public int nearestNoteNumber;
            public double deviationFromNearestNote;
            public double nearestNoteFrequency;
            public string nearestNoteString;
            public string nearestNoteStringTransposed;
            private InstrumentInfo.InstrumentID InstrumentID;
            public AnalysisResult(AnalysisResultInternal resultInternal, InstrumentInfo.InstrumentID instrumentID)
            {
                timeStamp = resultInternal.timeStamp;
                maxAmplitudeLevel = resultInternal.maxAmplitudeLevel;
                noteDetected = resultInternal.noteDetected;
                noteFrequency = resultInternal.noteFrequency;
                nearestNotePitchClass = resultInternal.nearestNotePitchClass;
                nearestNoteOctave = resultInternal.nearestNoteOctave;
                nearestNoteNumber = resultInternal.nearestNoteNumber;
                deviationFromNearestNote = resultInternal.deviationFromNearestNote;
                nearestNoteFrequency = resultInternal.nearestNoteFrequency;
                nearestNoteString = string.Copy(resultInternal.nearestNoteString);
                nearestNoteStringTransposed = string.Copy(resultInternal.nearestNoteStringTransposed);
                InstrumentID = instrumentID;
            }

            /// <summary>
            /// Converts the concert-pitch note number into an instrument-specific key code.
            /// </summary>
            public int KeyCode
            {
                get
                {
                    return InstrumentInfo.ConvertNoteNumberInConcertPitchToMelvotraKeyCode(nearestNoteNumber, InstrumentID);
               }
            }
        }
        #endregion

        /// <summary>
        /// Creates a Tuner Node. Node has to be connected with Connect() before Update() is called.
        /// </summary>
        public Tuner(InstrumentInfo.InstrumentID instrumentID) : base(MelvotraAudio.Tuner.Create(TunerConfigFromNoteRecognizerConfig(NoteRecognizerUtils.GetConfiguration(instrumentID))))
        {
            this.InstrumentID = instrumentID;
        }

        /// <summary>
        /// Cancels a pending input request so its callback cannot fire on a disposed node.
        /// </summary>
        public override void Dispose()
        {
            CancelEnableInput();
            base.Dispose();
        }

        public void Connect()
        {
            MelvotraAudio.Tuner.Connect(Handle);
        }

        public void Disconnect()
        {
            MelvotraAudio.Tuner.Disconnect(Handle);
        }

        public void Start(Action<bool> onFinished)
        {
            CancelEnableInput = AudioEngineBehaviour.Instance.EnableInput((success) =>
            {
                // Clears the cancel action once the request has completed, so a later Stop or
                // Dispose does not cancel something that has already finished.
                CancelEnableInput = () => { };
                if (success)
                {
                    Connect();
                    MelvotraAudio.Tuner.Start(Handle);
                }
                onFinished(success);
            });
        }

        public void Stop()
        {
            // Cancels a pending start before stopping, in case input has not been granted yet.
            CancelEnableInput();
            MelvotraAudio.Tuner.Stop(Handle);
            Disconnect();
            AudioEngineBehaviour.Instance.DisableInput();
        }

        public void SetReferenceTuningFrequency(double referenceTuningFrequency)
        {
            MelvotraAudio.Tuner.SetReferenceTuningFrequency(Handle, referenceTuningFrequency);
        }

        public AnalysisResult GetLastResult(out bool receivedInput, out uint overflowCount)
        {
            MelvotraAudio.Tuner.GetLastResult(Handle, out var result, out receivedInput, out overflowCount);
            return new AnalysisResult(result, InstrumentID);
        }

        // Adaption of the Tuner analysis to the Note Recognizer analysis.

        public static Configuration TunerConfigFromNoteRecognizerConfig(NoteRecognizer.Configuration noteRecognizerConf)
        {
            var tunerConf = new Tuner.Configuration
            {
                minFrequency = noteRecognizerConf.minFrequency,
                maxFrequency = noteRecognizerConf.maxFrequency,
                detectionThreshold = Configuration.Defaults.DetectionThreshold,
                frequencyDetectionAlgorithm = 2,
                periodicityAnalysisType = Configuration.Defaults.PeriodicityAnalysisType,
                periodicitiesFilterHalfDecayTime = DecentSettings.periodicitiesFilterHalfDecayTime,
                smoothingFilterType = 1,
                smoothingFilterLength = 10,
                rmsThreshold = -50,
                rmsHistoryLength = Configuration.Defaults.RMSHistoryLength,
                rmsDropForNoteSplit = -999,
                notesPerOctave = noteRecognizerConf.notesPerOctave,
                referenceTuningFrequency = noteRecognizerConf.referenceTuningFrequency,
                referencePitchClassNumber = noteRecognizerConf.referencePitchClassNumber,
                referenceOctaveNumber = noteRecognizerConf.referenceOctaveNumber,
                referenceNoteNumber = noteRecognizerConf.referenceNoteNumber,
                noteLabels = noteRecognizerConf.noteLabels,
                noteFrequencyRatios = noteRecognizerConf.noteFrequencyRatios,
                transposition = noteRecognizerConf.transposition
            };
            return tunerConf;
        }

        public struct DecentSettings
        {
            /// <summary>
            /// Threshold for mapping combined detection belief to no detection: in [0,1], the higher the more "unperiodic" a signal is allowed to be considered a note rather than noise.
            /// If unsure, it is suggested to keep the defaults. 
            /// </summary>
            public const float detectionThreshold = 0.87f;

            /// <summary>
            /// Frequency detection algorithm (also called "method" above). Available algorithms:
            /// 0 = Harmonic product spectrum https://en.wikipedia.org/wiki/Harmonic_product_spectrum  
            /// 1 = Weighted harmonic sum algorithm: https://doi.org/10.1186/s13636-019-0152-1 
            /// 2 = Spectrum autocorrelation, implementing weighted sum of shifted autocorrelations
            /// 3 = Bitstream autocorrelation algorithm https://doi.org/10.1186/s13636-019-0155-y  
            /// If unsure, we'd suggest to keep the default (probably just a matter of taste anyway).
            /// </summary>
            public const uint frequencyDetectionAlgorithm = 2;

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
            public const uint periodicityAnalysisType = 3;

            /// <summary>
            /// Half decay time of the periodicity analysis results filter (in seconds) to reduce confusion between full frequency and subharmonics (e.g. 1st and 3rd harmonic) happening for some instruments.
            /// If PeriodicityAnalysisResultsFilterHalfDecayTime=0.0, then confusion reduction filter is deactivated. 
            /// If unsure, we suggest to keep PeriodicityAnalysisResultsFilterHalfDecayTime~0.1 for the default setup (sax+tuba)
            /// </summary>
            public const double periodicitiesFilterHalfDecayTime = 0.1;

            /// <summary>
            /// Type of outlier reduction filter: 
            /// 0 = no filtering, 
            /// 1 = Median smoother, removes outliers within a sliding window of frames depending on the ordering of the frames 
            /// 2 = Majority smoother, removes outliers within a sliding window of frames depending on the frequency of the values in the window
            /// </summary>
            public const uint smoothingFilterType = 1;

            /// <summary>
            ///  Length of the window of consecutive event frames used for smoothing in the outlier removal filter.
            /// </summary>
            public const uint smoothingFilterLength = 10;

            /// <summary>
            /// RMS/loudness threshold for note detection.
            /// </summary>
            public const float rmsThreshold = -50f;

            /// <summary>
            ///  RMS history length: window length for RMS based note on/off detection.
            /// 
            /// if useDynamicRmsDropNoteSplits is set, rms_history_length can by ignored
            /// 
            /// rms_history_length needs to be smaller than smoothingFilterLength, as otherwise the history will not correctly drop to low values fast enough
            /// </summary>
            public const uint rmsHistoryLength = 8;

            /// <summary>
            /// RMS/loudness drop threshold required to detect a note-off event.
            /// </summary>
            public const float rmsDropForNoteSplit = -999f;

        }
    }
}
