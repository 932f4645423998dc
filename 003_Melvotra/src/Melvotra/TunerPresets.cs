/*
 * Builds the catalogue of tuner presets, each pairing a display name and description with a
 * frequency range, a tuning system and the note names a player tunes to. Every group method
 * creates a new list on each call, and GetAllTunerPresets joins them in a fixed order, which sets
 * each preset's position in the combined list. Most presets take their range and notes from static
 * fields on TunerPreset and their tuning from GetStandard12TETTuning. The drop tunings derive
 * theirs from a standard preset, and the special group builds a seven-note equal-tempered tuning
 * by hand.
 */
using System;
using System.Collections.Generic;

namespace Melvotra
{
	public class TunerPresets
	{
		/// <summary>
		/// The group order here differs from the order in which the group methods are declared; for
		/// example, saxophone and clarinet come before viola. Inserting a group shifts the index of
		/// every later preset.
		/// </summary>
		public static List<TunerPreset> GetAllTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.AddRange(GetViolinTunerPresets());
			tunerPresets.AddRange(GetSaxophonePresets());
			tunerPresets.AddRange(GetClarinetPresets());
			tunerPresets.AddRange(GetViolaTunerPresets());
			tunerPresets.AddRange(GetCelloTunerPresets());
			tunerPresets.AddRange(GetFlutePresets());
			tunerPresets.AddRange(GetTrumpetPresets());
			tunerPresets.AddRange(GetPianoPresets());
			tunerPresets.AddRange(GetUkuleleTunerPresets());
			tunerPresets.AddRange(GetGuitarTunerPresets());
			tunerPresets.AddRange(GetBassGuitarTunerPresets());
			tunerPresets.AddRange(GetSpecialTunerPresets());
			return tunerPresets;
		}

		/// <summary>
		/// The 442 Hz preset is added first, so it comes before the 440 Hz one. The two differ only
		/// in the first argument of GetStandard12TETTuning, the A4 reference frequency named in the
		/// description.
		/// </summary>
		public static List<TunerPreset> GetViolinTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "violin, standard, 442 Hz",
				Description = "standard 12 tone equal temperament, but with reference tuning frequency A4 = 442 Hz",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Violin_4String,
				Tuning = TuningSystem.GetStandard12TETTuning(442L, 0),
				TuningNotes = TunerPreset.TuningNotes_Violin_4String_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "violin, standard",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Violin_4String,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Violin_4String_Standard,
			});
			return tunerPresets;
		}

		/// <summary>
		/// Viola and cello each have one standard 440 Hz preset, built the same way as the violin
		/// ones.
		/// </summary>
		public static List<TunerPreset> GetViolaTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "viola, standard",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Viola_4String,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Viola_4String_Standard,
			});
			return tunerPresets;
		}

		public static List<TunerPreset> GetCelloTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "cello, standard",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Cello_4String,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Cello_4String_Standard,
			});
			return tunerPresets;
		}

		/// <summary>
		/// Both ukulele presets share the 440 Hz tuning; the low G one differs only in its own
		/// frequency range and note list fields.
		/// </summary>
		public static List<TunerPreset> GetUkuleleTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "ukulele, standard",
				Description = "standard 12 tone equal temperament, gCEA (high G), reentrant",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Ukulele_4String,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Ukulele_4String_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "ukulele, low G",
				Description = "standard 12 tone equal temperament, GCEA (low G)",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Ukulele_4String_LowG,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Ukulele_4String_LowG,
			});
			return tunerPresets;
		}

		/// <summary>
		/// The drop D preset reuses the standard guitar tuning and note list, changing only the
		/// lowest note and the lower bound of the range.
		/// </summary>
		public static List<TunerPreset> GetGuitarTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "guitar, standard",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Guitar_6String,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Guitar_6String_Standard,
			});

			var dropDPreset = new TunerPreset
			{
				Name = "guitar, drop D",
				Description = "standard 12 tone equal temperament, with low E string dropped to D",
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
			};
			// The shared standard array is cloned before editing, because writing D2 into it
			// directly would also change the standard preset and every other user of that static
			// array.
			dropDPreset.TuningNotes = (string[]) TunerPreset.TuningNotes_Guitar_6String_Standard.Clone();
			dropDPreset.TuningNotes[0] = "D2";
			// Math.Pow(2, -1/6) equals 2 to the power -2/12, two equal-tempered semitones down, a
			// factor of about 0.8909. A minimum of 100 Hz, for instance, becomes about 89.09 Hz,
			// while the maximum is kept.
			dropDPreset.FundamentalFreqRange = new FrequencyRange
			{
				Minimum = TunerPreset.TuningFreqRange_Guitar_6String.Minimum * Math.Pow(2.0, -1.0 / 6.0),
				Maximum = TunerPreset.TuningFreqRange_Guitar_6String.Maximum,
			};
			tunerPresets.Add(dropDPreset);
			return tunerPresets;
		}

		public static List<TunerPreset> GetBassGuitarTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "bass guitar, standard",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_BassGuitar_4String,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_BassGuitar_4String_Standard,
			});

			// Follows the same pattern as the guitar drop D, with D1 replacing the first note of a
			// cloned bass array.
			var dropDPreset = new TunerPreset
			{
				Name = "bass guitar, drop D",
				Description = "standard 12 tone equal temperament, with E string dropped to D",
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
			};
			dropDPreset.TuningNotes = (string[]) TunerPreset.TuningNotes_BassGuitar_4String_Standard.Clone();
			dropDPreset.TuningNotes[0] = "D1";
			// The bass minimum is lowered by the same two-semitone factor of about 0.8909.
			dropDPreset.FundamentalFreqRange = new FrequencyRange
			{
				Minimum = TunerPreset.TuningFreqRange_BassGuitar_4String.Minimum * Math.Pow(2.0, -1.0 / 6.0),
				Maximum = TunerPreset.TuningFreqRange_BassGuitar_4String.Maximum,
			};
			tunerPresets.Add(dropDPreset);
			return tunerPresets;
		}

		/// <summary>
		/// The saxophone presets differ from a plain 440 Hz tuning only in the second argument of
		/// GetStandard12TETTuning: 21, 14, 9 and 2, from baritone to soprano.
		/// </summary>
		public static List<TunerPreset> GetSaxophonePresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "saxophone (baritone Eb)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_SaxophoneBaritone,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 21),
				TuningNotes = TunerPreset.TuningNotes_SaxophoneBaritone_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "saxophone (tenor Bb)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_SaxophoneTenor,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 14),
				TuningNotes = TunerPreset.TuningNotes_SaxophoneTenor_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "saxophone (alto Eb)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_SaxophoneAlto,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 9),
				TuningNotes = TunerPreset.TuningNotes_SaxophoneAlto_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "saxophone (soprano Bb)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_SaxophoneSoprano,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 2),
				TuningNotes = TunerPreset.TuningNotes_SaxophoneSoprano_Standard,
			});
			return tunerPresets;
		}

		/// <summary>
		/// The clarinet tunings pass 3, 2 and 0 as that second argument, and each preset uses its
		/// own range and note list.
		/// </summary>
		public static List<TunerPreset> GetClarinetPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "clarinet (soprano A)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_ClarinetSopranoA,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 3),
				TuningNotes = TunerPreset.TuningNotes_ClarinetSopranoA_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "clarinet (soprano Bb)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_ClarinetSopranoBb,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 2),
				TuningNotes = TunerPreset.TuningNotes_ClarinetSopranoBb_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "clarinet (soprano C)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_ClarinetSopranoC,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_ClarinetSopranoC_Standard,
			});
			return tunerPresets;
		}

		public static List<TunerPreset> GetFlutePresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "flute (western concert)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_FluteWesternConcert,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_FluteWesternConcert_Standard,
			});
			return tunerPresets;
		}

		/// <summary>
		/// Trumpet Bb passes 2 as the second argument and trumpet C passes 0, the same values as
		/// the Bb and C clarinet presets.
		/// </summary>
		public static List<TunerPreset> GetTrumpetPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "trumpet (Bb)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_TrumpetBb,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 2),
				TuningNotes = TunerPreset.TuningNotes_TrumpetBb_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "trumpet (C)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_TrumpetC,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_TrumpetC_Standard,
			});
			return tunerPresets;
		}

		/// <summary>
		/// The two piano presets share one tuning and differ only in range and note list: the full
		/// 88-key set and the narrower A1 to C7 set.
		/// </summary>
		public static List<TunerPreset> GetPianoPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			tunerPresets.Add(new TunerPreset
			{
				Name = "piano (88 keys, A0 to C8)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Piano,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Piano_Standard,
			});
			tunerPresets.Add(new TunerPreset
			{
				Name = "piano (64 keys, A1 to C7)",
				Description = "standard 12 tone equal temperament",
				FundamentalFreqRange = TunerPreset.TuningFreqRange_Piano_A1ToC7,
				Tuning = TuningSystem.GetStandard12TETTuning(440L, 0),
				TuningNotes = TunerPreset.TuningNotes_Piano_A1ToC7,
			});
			return tunerPresets;
		}

		/// <summary>
		/// Builds the tuning by hand instead of calling GetStandard12TETTuning, using seven equal
		/// steps per octave.
		/// </summary>
		public static List<TunerPreset> GetSpecialTunerPresets()
		{
			var tunerPresets = new List<TunerPreset>();
			// The range runs from 440 times 2^(-45/60), about 261.63 Hz, up to 440 times
			// 2^(15/60), about 523.25 Hz, which is one octave starting at the C4 of 440 Hz 12-TET.
			// The reference frequency equals that minimum, and ReferenceNoteNumber works out to
			// 48. The five tuning notes are labels 1, 2, 3, 5 and 6 with octave 4 added, leaving
			// out F(+) and Bb(+).
			tunerPresets.Add(new TunerPreset
			{
				Name = "generic 7 TET, C ref., 1110110 / 4",
				Description = "7 tone equal temperament, with same C4 as 12-TET, tuning notes 1, 2, 3, 5 and 6 in octave 4",
				FundamentalFreqRange = new FrequencyRange
				{
					Minimum = 440.0 * Math.Pow(2.0, -45.0 / 60.0),
					Maximum = 440.0 * Math.Pow(2.0, 15.0 / 60.0),
				},
				Tuning = new TuningSystem
				{
					NotesPerOctave = 7,
					ReferenceTuningFrequency = 440.0 * Math.Pow(2.0, -45.0 / 60.0),
					ReferencePitchClassNumber = 0,
					ReferenceOctaveNumber = 4,
					ReferenceNoteNumber = 4 * 12 + 0, // octave number * 12 + pitch class number
					NoteLabels = new string[] {"C", "D(-)", "Eb(+)", "F(+)", "G(-)", "A(-)", "Bb(+)"},
					NoteFrequencyRatios = TuningSystem.GetEqualTemperamentNoteFrequencyRatios(7u),
				},
				TuningNotes = new string[] {"C4", "D(-)4", "Eb(+)4", "G(-)4", "A(-)4"},
			});
			return tunerPresets;
		}
	}
}
