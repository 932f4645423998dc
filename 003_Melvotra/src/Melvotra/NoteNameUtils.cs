/*
 * Turns a key number and an alteration into a displayed note name in one of three notations,
 * chosen from the MelvotraNotationType preference or, when that is unset, from the interface
 * language. Names come from twelve-entry tables indexed by key number modulo 12, where index 0 is
 * A and the empty entries are reached only through an altered neighbour; sharp and flat signs are
 * added as TextMeshPro sprite tags.
 */
using System;
using System.Collections.Generic;

namespace Melvotra
{
	public static class NoteNameUtils
	{
		public static List<String> AmericanNoteNames = new List<string>
		{
			"A",
			"",
			"B",
			"C",
			"",
			"D",
			"",
			"E",
			"F",
			"",
			"G",
			"",
		};
		
		public static String GermanB = "H";
		public static String GermanBb = "B";
		
		public static List<String> SpanishNoteNames = new List<string>
		{
			"la",
			"",
			"si",
			"do",
			"",
			"ré",
			"",
			"mi",
			"fa",
			"",
			"sol",
			"",
		};
		
		/// <summary>
		/// The values 0, 1 and 2 are what the preference stores, and the settings panel compares
		/// them with button positions, so their order matters.
		/// </summary>
		public enum NotationTypes
		{
			American,
			German,
			Spanish,
		}

		public static NotationTypes GetDefaultNotation()
		{
			switch (VOCABULARY.GetCurrentLangCode())
			{
				case LANGUAGE_CODE.En: return NotationTypes.American;
				case LANGUAGE_CODE.Fr: return NotationTypes.Spanish;
				case LANGUAGE_CODE.De: return NotationTypes.German;
				case LANGUAGE_CODE.Ja: return NotationTypes.American;
				case LANGUAGE_CODE.Zh: return NotationTypes.American;
				case LANGUAGE_CODE.Es: return NotationTypes.Spanish;
				case LANGUAGE_CODE.Pt: return NotationTypes.Spanish;
				case LANGUAGE_CODE.It: return NotationTypes.Spanish;
				case LANGUAGE_CODE.Ko: return NotationTypes.American;
			}

			return NotationTypes.American;
		}

		public static bool IsNoteNameUpperCase()
		{
			return UnityEngine.PlayerPrefs.GetInt("MelvotraNotationType", (int)GetDefaultNotation()) != (int)NotationTypes.Spanish;
		}
		
		public static string GetNoteName(int keyCode, int alter)
		{
			// upper case / lower case doesn't work for Spanish noteNames
			bool useBold = true;

			NotationTypes notationType = (NotationTypes) UnityEngine.PlayerPrefs.GetInt("MelvotraNotationType", (int)GetDefaultNotation());
			
			// Example: key 14 gives index 2, which is B, or H in German notation.
			int noteNameIdx = keyCode % 12;
			
			if (alter == 0)
			{
				if (notationType == NotationTypes.American)
				{
					return AmericanNoteNames[noteNameIdx];
				}
				else if (notationType == NotationTypes.Spanish)
				{
					return SpanishNoteNames[noteNameIdx];
				}
				else if (notationType == NotationTypes.German)
				{
					string noteName = AmericanNoteNames[noteNameIdx];

					if (noteNameIdx == 2)
						noteName = GermanB;

					return noteName;
				}
			}
			else
			{
				// The name is read from the neighbour that the alteration points away from: index
				// 1 with alter 1 reads index 0 and gives A with a sharp, while with alter -1 it
				// reads index 2 and gives B with a flat; index 11 with alter -1 gives 12, which is
				// reset to 0.
				int alteredNoteNameIdx = noteNameIdx - alter;
				if (alteredNoteNameIdx >= SpanishNoteNames.Count)
					alteredNoteNameIdx = 0; // repair for BUG-3919
				if (alteredNoteNameIdx < 0)
					alteredNoteNameIdx += SpanishNoteNames.Count;

				string sharpIcon = useBold ? "<sprite name=SharpPinkBold>" : "<sprite name=SharpPink>";
				string flatIcon = useBold ? "<sprite name=FlatPinkBold>" : "<sprite name=FlatPink>";

				if (notationType == NotationTypes.American)
				{
					return AmericanNoteNames[alteredNoteNameIdx] + (alter > 0 ? sharpIcon : flatIcon);
				}
				else if (notationType == NotationTypes.Spanish)
				{
					return SpanishNoteNames[alteredNoteNameIdx] + (alter > 0 ? sharpIcon : flatIcon);
				}
				else if (notationType == NotationTypes.German)
				{
					// In German notation, index 1 returns B with no sign, whatever the alteration.
					if (noteNameIdx == 1)
					{
						return GermanBb;
					}
					else
					{
						return AmericanNoteNames[alteredNoteNameIdx] + (alter > 0 ? sharpIcon : flatIcon);
					}
				}
			}

			return "";
		}
	}
}
