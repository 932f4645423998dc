using System;
using System.Linq;
using System.Runtime.InteropServices;
using Melvotra.Audio.MelvotraAudio;

namespace Melvotra.Audio
{
    /// <summary>
    /// Wraps a native note recognizer and checks the notes played against a score event sequence.
    /// The native node is created in the constructor from the instrument's configuration, so the
    /// instrument cannot be changed afterwards.
    /// </summary>
    public class NoteRecognizer:AudioNode
    {
        #region Struct definitions

        /// <summary>
        /// The field order and Pack = 1 must match the native struct byte for byte. Adding,
        /// removing or reordering a field shifts every field after it on the native side.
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
            public uint smoothingFilterLength;                      // history length of the outlier reduction filter (in frames)

            // Settings for RMS/loudness analysis used for note splitting
            public float rmsThreshold;                              // RMS/loudness threshold for note detection (in dB)
            public uint rmsHistoryLength;                           // window length in frames, ignored if useDynamicRmsDropNoteSplits is set, needs to be less than smoothingFilterLength, as otherwise the history will not correctly drop to low values fast enough
            public float rmsDropForNoteSplit;                       // drop between previous and current RMS/loudness required to detect a new note:

            /// <summary>
            /// Stored as a single byte rather than a bool. A C# bool marshals as four bytes by
            /// default, which would break the packed layout.
            /// </summary>
            private byte _useDynamicRmsDropNoteSplits;
            public bool useDynamicRmsDropNoteSplits
            {
                get => _useDynamicRmsDropNoteSplits != 0;
                set => _useDynamicRmsDropNoteSplits = (byte)(value ? 1 : 0);
            }                                                                 // dynamically calculate drop between previous and current RMS/loudness to detect a new note
            /// <summary>
            /// A single byte for the same reason as _useDynamicRmsDropNoteSplits.
            /// </summary>
            private byte _enablePeakBackTracking;
            public bool enablePeakBackTracking
            {
                get => _enablePeakBackTracking != 0;
                set => _enablePeakBackTracking = (byte)(value ? 1 : 0);
            }                                                                 // note events happen at the last minimal RMS window before a peak of RMS drop
            public double peakStrengthSimilarityFactor;                            // factor in [0,1] modifying the internal similarity threshold used to merge events

            // Runtime parameters
            public double hpFilterCutoffFrequency;                  // filter cut frequency of internal high pass filter in Hz, e.g. 140 or 40 or 0, better to be INVISIBLE to/invoked only by preset update
            public uint hpFilterOrder;                              // filter order of internal high pas filter, 0 will bypass the filter

            // Settings for note and tuning properties
            public uint notesPerOctave;                             // number of notes in each octave (nonuniform tuning with uneven number of notes is possible, but not recommended)
            public double referenceTuningFrequency;                 // reference tuning frequency
            public uint referencePitchClassNumber;                  // index position of pitch class a ndex position doenst change
            public int referenceOctaveNumber;                       // octave of reference tuning frequency
            public int referenceNoteNumber;                         // nearest note number of reference tuning frequency
            /// <summary>
            /// A fixed 2048-character inline buffer. NoteRecognizerUtils pads the labels to 2047
            /// characters plus a terminator so the string always fits.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
            public string noteLabels;                               // note labels related to chosen tuning, e.g. 'c,c#,d,d#,e,f,f#,g,g#,a,a#,b' or 'c,d,e,f,g,h,j,i'
            /// <summary>
            /// Always exactly 128 entries when marshalled. Tunings with fewer notes per octave
            /// leave the remaining entries at zero.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public double[] noteFrequencyRatios;                    // frequency ratio for each note related to chosen tuning, e.g. [1, 2^(1/12), 2^(2/12), ... , 2^(11/12)] or 2^ [0, 1/128, 2/128, ..., 127/128]
            public int transposition;
        };

        /// <summary>
        /// Filled in place by the native GetLastResult, so its layout must match the native result
        /// struct exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AnalysisResult
        {
            public double timeStamp;                            // timestamp of analysis result (that is, the current play out time), which can be used to compute a drift compensation in case no input is detected

            // RMS/loudness analysis results
            public float maxAmplitudeLevel;                                 // max amplitude level in current audio interval
            public int eventIndex;                              // index of event active beginning at the last note input event (newly detected note) in event sequence, index=-1 of no active event
            public int newEventIndex;                           // index of event beginning at the newly detected note in event sequence, ignored if no new note is detected

            /// <summary>
            /// A single byte so that it matches the packed native layout.
            /// </summary>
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
            /// <summary>
            /// Holds at most 16 characters, including the native terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string nearestNoteString;                    // closest note string
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string nearestNoteStringTransposed;          // closest note string transposed
        };

        #endregion

        /// <summary>
        /// Keeps the managed copy of the array that was passed to native code.
        /// </summary>
        private EventSequence.Event[] events;
        /// <summary>
        /// Reused as the ref target of every GetLastResult call, so it always holds the most recent
        /// result.
        /// </summary>
        public AnalysisResult analysisResult;

        /// <summary>
        /// Creates a NoteRecognizer Node. Node has to be connected with Connect() before Update() is called.
        /// </summary>
        public NoteRecognizer(InstrumentInfo.InstrumentID instrumentID) : base(
            MelvotraAudio.NoteRecognizer.Create(NoteRecognizerUtils.GetConfiguration(instrumentID)))
        {
        }

        public void Connect()
        {
            MelvotraAudio.NoteRecognizer.Connect(Handle);
        }

        public void Disconnect()
        {
            MelvotraAudio.NoteRecognizer.Disconnect(Handle);
        }

        /// <summary>
        /// Starts asynchronously. Input is enabled first, and only when that succeeds is the node
        /// connected and the native recognizer started. onFinished is called in both cases.
        /// </summary>
        public void Start(Action<bool> onFinished)
        {
            AudioEngineBehaviour.Instance.EnableInput((success) =>
            {
                if (success)
                {
                    Connect();
                    MelvotraAudio.NoteRecognizer.Start(Handle);
                }
                onFinished(success);
            });
        }

        /// <summary>
        /// Reverses Start in the opposite order: the recognizer stops, then disconnects, then input
        /// is released.
        /// </summary>
        public void Stop()
        {
            MelvotraAudio.NoteRecognizer.Stop(Handle);
            Disconnect();
            AudioEngineBehaviour.Instance.DisableInput();
        }

        /// <summary>
        /// The score is copied into an array first because the native call needs a contiguous
        /// buffer and the element count.
        /// </summary>
        public void SetScoreEventSequence(EventSequence sequence)
        {
            events = sequence.Events.ToArray();
            MelvotraAudio.NoteRecognizer.SetScoreEventSequence(Handle, events, (uint)events.Length);
        }

        /// <summary>
        /// The native call writes into the analysisResult field, and the method then hands out a
        /// copy. Its return value is passed through unchanged.
        /// </summary>
        public bool GetLastResult(out AnalysisResult analysisResult_out, out bool receivedInput_out, out uint overflowCount_out)
        {
            var receivedInput = false;
            uint overflowCount = 0;
            var result = MelvotraAudio.NoteRecognizer.GetLastResult(Handle, ref analysisResult, ref receivedInput, ref overflowCount);
            analysisResult_out = analysisResult;
            receivedInput_out = receivedInput;
            overflowCount_out = overflowCount;
            return result;
        }
    }
}
