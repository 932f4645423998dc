/*
 * Holds pitch arithmetic and tuner preset data. InstrumentInfo maps a pair of integer ids to an
 * InstrumentID and moves between concert pitch, written pitch and key codes by adding fixed
 * semitone offsets. TuningSystem anchors a tuning on one reference note and converts between note
 * numbers, (pitch class, octave) pairs and text such as "A4". TunerPreset bundles a name,
 * frequency range, tuning and target note strings, and supplies static note lists and ranges per
 * instrument. All the static arrays and ranges are readonly only as references, so their contents
 * stay writable and are shared by every user.
 */
using System;

namespace Melvotra
{
    /************************************************************************/

    public class InstrumentInfo
    {
        /// <summary>
        /// The members run 0 to 14 in order. GetTranspositionForInstrument has a case for each, so
        /// only an integer cast to a value outside them reaches its throwing default.
        /// </summary>
        public enum InstrumentID
        {
            Cello = 0,
            Viola,
            Violin,
            SaxophoneBaritone,
            SaxophoneTenor,
            SaxophoneAlto,
            SaxophoneSoprano,
            ClarinetSopranoA,
            ClarinetSopranoBb,
            ClarinetSopranoC,
            FluteWesternConcert,
            TrumpetBb,
            TrumpetC,
            Piano,
            Piano_A1ToC7,
        }

        /// <summary>
        /// The sub id matters only for first ids 97, 46 and 198. Every first id not listed falls
        /// back to Piano, so this method never throws, and Piano_A1ToC7 is never returned.
        /// </summary>
        public static InstrumentID GetAudioRecognitionInstumentIDfromMelvotraInstrumentId(int melvotraInstrumentId, int melvotraSubInstrumentId)
        {
            switch (melvotraInstrumentId)
            {
                case 42:
                    return InstrumentID.Piano;
                case 100:
                    return InstrumentID.Cello;
                case 233:
                    return InstrumentID.Viola;
                case 43:
                    return InstrumentID.Violin;
                // Sub ids 3, 1 and 2 pick soprano, alto and tenor; any other sub id, including 0
                // or a negative one, gives baritone.
                case 97: // sax
                    if (melvotraSubInstrumentId == 3)
                    {
                        return InstrumentID.SaxophoneSoprano;
                    }
                    else if (melvotraSubInstrumentId == 1)
                    {
                        return InstrumentID.SaxophoneAlto;
                    }
                    else if (melvotraSubInstrumentId == 2)
                    {
                        return InstrumentID.SaxophoneTenor;
                    }
                    else
                    {
                        return InstrumentID.SaxophoneBaritone;
                    }
                // Only sub ids 55 and 56 are recognised here; every other value gives the C
                // clarinet.
                case 46: // clarinet
                    if (melvotraSubInstrumentId == 55)
                    {
                        return InstrumentID.ClarinetSopranoA;
                    }
                    else if (melvotraSubInstrumentId == 56)
                    {
                        return InstrumentID.ClarinetSopranoBb;
                    }
                    else
                    {
                        return InstrumentID.ClarinetSopranoC;
                    }
                case 44:
                    return InstrumentID.FluteWesternConcert;
                // Only sub id 59 yields TrumpetBb; every other value gives TrumpetC.
                case 198: // trum
                    if (melvotraSubInstrumentId == 59)
                    {
                        return InstrumentID.TrumpetBb;
                    }
                    else
                    {
                        return InstrumentID.TrumpetC;
                    }
                default:
                    return InstrumentID.Piano;
            };
        }

        /// <summary>
        /// Returns the semitone offset added to a concert-pitch note number to get the written note
        /// number, where 0 means the instrument sounds as written.
        /// </summary>
        public static int GetTranspositionForInstrument(InstrumentID instrumentID)
        {
            switch (instrumentID)
            {
                case InstrumentID.Cello:
                    return 0;
                case InstrumentID.Viola:
                    return 0;
                case InstrumentID.Violin:
                    return 0;

                // The baritone offset of 21 means concert 48 is written 69.
                case InstrumentID.SaxophoneBaritone:
                    return 21;
                case InstrumentID.SaxophoneTenor:
                    return 14;
                case InstrumentID.SaxophoneAlto:
                    return 9;
                case InstrumentID.SaxophoneSoprano:
                    return 2;

                case InstrumentID.ClarinetSopranoA:
                    return 3;
                case InstrumentID.ClarinetSopranoBb:
                    return 2;
                case InstrumentID.ClarinetSopranoC:
                    return 0;

                case InstrumentID.FluteWesternConcert:
                    return 0;

                case InstrumentID.TrumpetBb:
                    return 2;
                case InstrumentID.TrumpetC:
                    return 0;

                case InstrumentID.Piano:
                    return 0;

                case InstrumentID.Piano_A1ToC7:
                    return 0;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Written equals concert plus the transposition, so for SaxophoneAlto (9) concert 60
        /// becomes written 69. The result is not range checked.
        /// </summary>
        public static int ConvertNoteNumberFromConcertToWrittenPitch(int noteNumberCP, InstrumentID instrumentID)
        {
            return noteNumberCP + GetTranspositionForInstrument(instrumentID);
        }

        /// <summary>
        /// This is the exact inverse of the method above, so converting concert to written and back
        /// returns the starting number for any instrument.
        /// </summary>
        public static int ConvertNoteNumberFromWrittenToConcertPitch(int noteNumberWP, InstrumentID instrumentID)
        {
            return noteNumberWP - GetTranspositionForInstrument(instrumentID);
        }

        /// <summary>
        /// Key codes differ from written note numbers by a constant 21, whatever the instrument:
        /// key code 0 is written 21 and key code 48 is written 69. Negative results are not
        /// rejected.
        /// </summary>
        public static int ConvertMelvotraKeyCodeToNoteNumberInWrittenPitch(int keyCode)
        {
            return keyCode + 21;
        }

        public static int ConvertNoteNumberInWrittenPitchToMelvotraKeyCode(int noteNumberWP)
        {
            return noteNumberWP - 21;
        }

        /// <summary>
        /// The conversion goes through written pitch: for TrumpetBb (2), key code 48 becomes
        /// written 69 and then concert 67.
        /// </summary>
        public static int ConvertMelvotraKeyCodeToNoteNumberInConcertPitch(int keyCode, InstrumentID instrumentID)
        {
            int noteNumberWP = ConvertMelvotraKeyCodeToNoteNumberInWrittenPitch(keyCode);
            return ConvertNoteNumberFromWrittenToConcertPitch(noteNumberWP, instrumentID);
        }

        /// <summary>
        /// This reverses the method above: concert 67 on TrumpetBb becomes written 69 and then key
        /// code 48, so the two are inverses.
        /// </summary>
        public static int ConvertNoteNumberInConcertPitchToMelvotraKeyCode(int noteNumberCP, InstrumentID instrumentID)
        {
            int noteNumberWP = ConvertNoteNumberFromConcertToWrittenPitch(noteNumberCP, instrumentID);
            return ConvertNoteNumberInWrittenPitchToMelvotraKeyCode(noteNumberWP);
        }

    }

    /************************************************************************/

    public class FrequencyRange
    {
        /// <summary>
        /// Nothing enforces Minimum &lt;= Maximum, though every preset range below sets Minimum
        /// lower.
        /// </summary>
        public double   Minimum;
        public double   Maximum;
    }

    /************************************************************************/

    public class TuningSystem
    {
        /// <summary>
        /// The array index is the pitch class, so index 0 is C and index 9 is A, matching
        /// ReferencePitchClassNumber 9 in GetStandard12TETTuning. Label lookup is exact and
        /// case-sensitive, so a tuning using these labels rejects "Db4" and "c#4".
        /// </summary>
        public static readonly string[] NoteLabels_Standard12_Sharps = new string[]
        {
            "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"
        };

        /// <summary>
        /// Same pitch classes spelled with flats; a tuning using these labels parses "Db4" but
        /// rejects "C#4".
        /// </summary>
        public static readonly string[] NoteLabels_Standard12_Flats = new string[]
        {
            "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B"
        };

        /// <summary>
        /// Returns one ratio per step within an octave, 2^(i/n). For n = 12, index 0 is 1.0, index
        /// 9 is about 1.682 and index 11 about 1.888; the octave ratio 2 itself is not included,
        /// and n = 0 gives an empty array.
        /// </summary>
        public static double[] GetEqualTemperamentNoteFrequencyRatios(uint notesPerOctave = 12)
        {
            var ratios = new double[notesPerOctave];

            for (uint i = 0; i < notesPerOctave; ++i)
            {
                ratios[i] = Math.Pow(2, (double)i / (double)notesPerOctave);
            }

            return ratios;
        }

        /// <summary>
        /// Static fields initialise in textual order, but this one only calls a method and so does
        /// not depend on the label arrays above it.
        /// </summary>
        public static readonly double[] NoteFrequencyRatios_12TET = GetEqualTemperamentNoteFrequencyRatios(12);

        /// <summary>
        /// Builds a 12-step equal tempered tuning whose reference is note number 69, which is pitch
        /// class 9 in octave 4, at refTuningFrequency. NoteLabels and NoteFrequencyRatios receive
        /// the shared static arrays, not copies, so writing into them changes every tuning built
        /// here.
        /// </summary>
        public static TuningSystem GetStandard12TETTuning(double refTuningFrequency = 440, int transposition = 0)
        {
            return new TuningSystem
            {
                NotesPerOctave = 12,
                ReferenceTuningFrequency = refTuningFrequency,
                ReferencePitchClassNumber = 9,
                ReferenceOctaveNumber = 4,
                ReferenceNoteNumber = 69,
                NoteLabels = NoteLabels_Standard12_Sharps,
                NoteFrequencyRatios = NoteFrequencyRatios_12TET,
                Transposition = transposition,
            };
        }

        /// <summary>
        /// ConvertNoteNumberToNote divides by NotesPerOctave, so it must be non-zero. It should
        /// also match the lengths of NoteLabels and NoteFrequencyRatios, which are indexed by pitch
        /// class.
        /// </summary>
        public uint         NotesPerOctave;
        public double       ReferenceTuningFrequency;
        public uint         ReferencePitchClassNumber;
        public int          ReferenceOctaveNumber;
        /// <summary>
        /// These three reference fields pin one note number to one (pitch class, octave) pair, and
        /// every other note is counted from there.
        /// </summary>
        public int          ReferenceNoteNumber;
        public string[]     NoteLabels;
        public double[]     NoteFrequencyRatios;
        /// <summary>
        /// None of the conversion methods in this class read Transposition.
        /// </summary>
        public int          Transposition;

        /// <summary>
        /// Splits the string by scanning back for the last character that is not a digit, '-' or
        /// '+'. For "C#4" that is '#' at index 1, so the label is "C#" (pitch class 1) and the
        /// octave 4; "C-1" gives C and -1.
        /// </summary>
        public (uint pitchClass, int octaveNumber) ConvertNoteStringToNote(string noteString)
        {
            char[] validOctaveNumberChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '-', '+' };
            var firstOctaveDigitIndex = FindLastCharNotInCharSet(noteString, validOctaveNumberChars);

            // -1 means the string is empty or holds only digits and signs, so it has no label. An
            // index at the last character means there is no octave part, as in "C#".
            if (firstOctaveDigitIndex == -1 || firstOctaveDigitIndex == noteString.Length - 1)
            {
                throw new ArgumentException("Invalid string \"" + noteString + "\" specified as note string (should be note label followed by an octave number).");
            }

            var noteLabelLength = firstOctaveDigitIndex + 1;
            var noteLabel = noteString.Substring(0, noteLabelLength);
            // The label must equal an entry exactly, so the first match's index becomes the pitch
            // class.
            var pitchClass = Array.IndexOf(NoteLabels, noteLabel);

            if (pitchClass == -1)
            {
                throw new ArgumentException("Invalid note label \"" + noteLabel + "\" used in note string \"" + noteString + "\".");
            }

            var octaveNumberString = noteString.Substring(noteLabelLength);
            // This rejects suffixes that are not a plain signed integer, such as "C+-" or "C4-",
            // where the scan stops at 'C' and leaves "+-" or "4-".
            if (!int.TryParse(octaveNumberString, out var octaveNumber))
            {
                throw new ArgumentException("Invalid octave number \"" + octaveNumberString + "\" used in note string \"" + noteString + "\".");
            }

            return ((uint)pitchClass, octaveNumber);
        }

        /// <summary>
        /// This is the inverse of ConvertNoteStringToNote for valid notes. A pitch class at or
        /// beyond NoteLabels.Length throws IndexOutOfRangeException.
        /// </summary>
        public string ConvertNoteToNoteString((uint pitchClass, int octaveNumber) note)
        {
            return string.Format("{0}{1}", NoteLabels[note.pitchClass], note.octaveNumber);
        }

        /// <summary>
        /// Shifts the note number so that 0 means pitch class 0 of octave 0, then splits it into
        /// pitch class and octave. With the standard tuning, 69 gives 69 - 69 + 9 + 12*4 = 57,
        /// which is pitch class 9 in octave 4 (A4), and 60 gives 48, which is C4.
        /// </summary>
        public (uint pitchClass, int octaveNumber) ConvertNoteNumberToNote(int noteNumber)
        {
            var tuningNotesPerOctave = (int)NotesPerOctave;
            var rebasedNoteNumber = noteNumber - ReferenceNoteNumber + (int)ReferencePitchClassNumber + (tuningNotesPerOctave * ReferenceOctaveNumber);

            var note = new ValueTuple<uint, int>();
            // A non-negative value splits with a plain remainder and division.
            if (rebasedNoteNumber >= 0)
            {
                note.Item1 = (uint)(rebasedNoteNumber % tuningNotesPerOctave);
                note.Item2 = rebasedNoteNumber / 12;
            }
            else
            {
                // C# % and / truncate toward zero, so negative values need adjusting to round
                // down. Note number 0 rebases to -12, giving pitch class ((-12 % 12) + 12) % 12 =
                // 0 and octave (-12 - 11) / 12 = -1, which is C-1; a rebased -1 gives pitch class
                // 11 in octave -1.
                note.Item1 = (uint)(((rebasedNoteNumber % tuningNotesPerOctave) + tuningNotesPerOctave) % tuningNotesPerOctave);
                note.Item2 = (rebasedNoteNumber - (tuningNotesPerOctave - 1)) / tuningNotesPerOctave;
            }

            return note;
        }

        /// <summary>
        /// Chains the two conversions: with the standard tuning, 61 rebases to 49, giving (1, 4)
        /// and then "C#4".
        /// </summary>
        public string ConvertNoteNumberToNoteString(int noteNumber)
        {
            var note = ConvertNoteNumberToNote(noteNumber);
            return ConvertNoteToNoteString(note);
        }

        /// <summary>
        /// Scans from the end and returns the index of the first character met that is not in
        /// charSet, which is the last such character in the text. It returns -1 when the text is
        /// empty or every character is in the set.
        /// </summary>
        private static int FindLastCharNotInCharSet(string text, char[] charSet)
        {
            var firstIndex = -1;
            for (var i = text.Length - 1; i >= 0; --i)
            {
                if (Array.IndexOf(charSet, text[i]) == -1)
                {
                    firstIndex = i;
                    break;
                }
            }
            return firstIndex;
        }
    }

    /************************************************************************/

    public class TunerPreset
    {
        /// <summary>
        /// Every field starts out null, and nothing in this class fills them.
        /// </summary>
        public string               Name;
        public string               Description;
        public FrequencyRange       FundamentalFreqRange;
        public TuningSystem         Tuning;
        /// <summary>
        /// Entries use the label-plus-octave form that TuningSystem.ConvertNoteStringToNote
        /// accepts, such as "G3".
        /// </summary>
        public string[]             TuningNotes;


        /// <summary>
        /// Every note in these arrays is a natural, so each parses with either the sharp or the
        /// flat label set. Entries keep their listed order, which is not always ascending in pitch,
        /// as the standard ukulele array shows.
        /// </summary>
        public static readonly string[] TuningNotes_Violin_4String_Standard = new string[]
            { "G3", "D4", "A4", "E5" };
        public static readonly string[] TuningNotes_Viola_4String_Standard = new string[]
            { "C3", "G3", "D4", "A4" };
        public static readonly string[] TuningNotes_Cello_4String_Standard = new string[]
            { "C2", "G2", "D3", "A3" };
        public static readonly string[] TuningNotes_Ukulele_4String_Standard = new string[]
            { "G4", "C4", "E4", "A4" };
        public static readonly string[] TuningNotes_Ukulele_4String_LowG = new string[]
            { "G3", "C4", "E4", "A4" };
        public static readonly string[] TuningNotes_Guitar_6String_Standard = new string[]
            { "E2", "A2", "D3", "G3", "B3", "E4" };
        public static readonly string[] TuningNotes_BassGuitar_4String_Standard = new string[]
            { "E1", "A1", "D2", "G2" };
        /// <summary>
        /// The wind, brass and piano arrays each hold a single note.
        /// </summary>
        public static readonly string[] TuningNotes_SaxophoneBaritone_Standard = new string[]
            { "A3" };
        public static readonly string[] TuningNotes_SaxophoneTenor_Standard = new string[]
            { "A3" };
        public static readonly string[] TuningNotes_SaxophoneAlto_Standard = new string[]
            { "A3" };
        public static readonly string[] TuningNotes_SaxophoneSoprano_Standard = new string[]
            { "A3" };
        public static readonly string[] TuningNotes_ClarinetSopranoA_Standard = new string[]
            { "A3" };
        public static readonly string[] TuningNotes_ClarinetSopranoBb_Standard = new string[]
            { "A3" };
        public static readonly string[] TuningNotes_ClarinetSopranoC_Standard = new string[]
            { "A3" };
        public static readonly string[] TuningNotes_FluteWesternConcert_Standard = new string[]
            { "A4" };
        public static readonly string[] TuningNotes_TrumpetBb_Standard = new string[]
            { "A4" };
        public static readonly string[] TuningNotes_TrumpetC_Standard = new string[]
            { "A4" };
        public static readonly string[] TuningNotes_Piano_Standard = new string[]
            { "A4" };
        public static readonly string[] TuningNotes_Piano_A1ToC7 = new string[]
            { "A4" };

        /// <summary>
        /// Each range pairs by name with the note array of the same instrument. Only the reference
        /// is readonly, so Minimum and Maximum on these shared objects can still be written, and a
        /// change affects every user.
        /// </summary>
        public static readonly FrequencyRange TuningFreqRange_Violin_4String = new FrequencyRange
        { Minimum = 195.998, Maximum = 659.255 };
        public static readonly FrequencyRange TuningFreqRange_Viola_4String = new FrequencyRange
        { Minimum = 130.813, Maximum = 440.000 };
        public static readonly FrequencyRange TuningFreqRange_Cello_4String = new FrequencyRange
        { Minimum = 65.406, Maximum = 220.000 };
        public static readonly FrequencyRange TuningFreqRange_Ukulele_4String = new FrequencyRange
        { Minimum = 261.626, Maximum = 440.000 };
        public static readonly FrequencyRange TuningFreqRange_Ukulele_4String_LowG = new FrequencyRange
        { Minimum = 195.998, Maximum = 440.000 };
        public static readonly FrequencyRange TuningFreqRange_Guitar_6String = new FrequencyRange
        { Minimum = 82.407, Maximum = 329.628 };
        public static readonly FrequencyRange TuningFreqRange_BassGuitar_4String = new FrequencyRange
        { Minimum = 41.203, Maximum = 97.999 };

        public static readonly FrequencyRange TuningFreqRange_SaxophoneBaritone = new FrequencyRange
        { Minimum = 69.296, Maximum = 415.305 };
        public static readonly FrequencyRange TuningFreqRange_SaxophoneTenor = new FrequencyRange
        { Minimum = 103.826, Maximum = 659.255 };
        public static readonly FrequencyRange TuningFreqRange_SaxophoneAlto = new FrequencyRange
        { Minimum = 138.591, Maximum = 880.000 };
        public static readonly FrequencyRange TuningFreqRange_SaxophoneSoprano = new FrequencyRange
        { Minimum = 207.652, Maximum = 1318.51 };

        public static readonly FrequencyRange TuningFreqRange_ClarinetSopranoA = new FrequencyRange
        { Minimum = 138.591, Maximum = 1760.00 };
        public static readonly FrequencyRange TuningFreqRange_ClarinetSopranoBb = new FrequencyRange
        { Minimum = 146.832, Maximum = 1864.655 };
        public static readonly FrequencyRange TuningFreqRange_ClarinetSopranoC = new FrequencyRange
        { Minimum = 164.814, Maximum = 2093.005 };

        public static readonly FrequencyRange TuningFreqRange_FluteWesternConcert = new FrequencyRange
        { Minimum = 246.942, Maximum = 2349.318 };

        public static readonly FrequencyRange TuningFreqRange_TrumpetBb = new FrequencyRange
        { Minimum = 164.814, Maximum = 1046.502 };
        public static readonly FrequencyRange TuningFreqRange_TrumpetC = new FrequencyRange
        { Minimum = 184.997, Maximum = 1174.659 };

        /// <summary>
        /// The Piano and Piano_A1ToC7 ranges differ even though their note arrays are identical.
        /// </summary>
        public static readonly FrequencyRange TuningFreqRange_Piano = new FrequencyRange
        { Minimum = 27.500, Maximum = 4186.009 };
        public static readonly FrequencyRange TuningFreqRange_Piano_A1ToC7 = new FrequencyRange
        { Minimum = 55.000, Maximum = 2093.005 };
    }

    /************************************************************************/
}
