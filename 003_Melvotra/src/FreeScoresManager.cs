/*
 * Supplies built-in free scores without any lookup beyond static tables. GenerateDefaultXml picks
 * the per-instrument id list, narrows it by a sub-instrument whitelist and a user-level blacklist,
 * and keeps only ids that have an entry in xmlScores. It then serializes the remaining ids as
 * XMLCabinetData shopping items. GenerateEmptyXML joins the shared MusicXML header and footer, and
 * CheckIfScoreIsFree tests an id against the free sets. The shown code only reads the static
 * tables and never modifies them, so calls need no particular order.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

public static partial class FreeScoresManager
{
	/// <summary>
	/// Checked separately in CheckIfScoreIsFree because this id is not in AllFreeIds.
	/// </summary>
	public const int FreeMusicTheorySongId = 76491;
	/// <summary>
	/// Only CheckIfScoreIsFree reads this set; GenerateDefaultXml picks ids from FreeScoresDict
	/// instead.
	/// </summary>
	public static readonly HashSet<int> AllFreeIds = new HashSet<int> { 76489, 76492 };
	/// <summary>
	/// Maps instrument id to the ordered list of score ids to offer. Key PianoID also serves as the
	/// fallback for unknown instruments.
	/// </summary>
	private static readonly Dictionary<int, List<int>> FreeScoresDict = new Dictionary<int, List<int>>
	{
		{ InstrumentDataConverter.PianoID, new List<int> { 76489, 76490 } },
		{ InstrumentDataConverter.ViolinID, new List<int> { 76489, 76490 } }
	};

	/// <summary>
	/// Sub-instrument ids listed here restrict the instrument's list to the ids in their set. Any
	/// other sub-instrument id, including the default 0, leaves the list unfiltered.
	/// </summary>
	private static readonly Dictionary<int, HashSet<int>> whitelistBySubInstruments = new Dictionary<int, HashSet<int>>
	{
		{ 68, new HashSet<int>{76490 } },
		{ 69, new HashSet<int>{76490 } },
		{ 70, new HashSet<int>{76490 } },
		{ 71, new HashSet<int>{76490 } },
		{ 72, new HashSet<int>{76490 } }
	};

	/// <summary>
	/// Every level currently maps to an empty set, so the level filter removes nothing. A level
	/// missing from this map only causes an error log.
	/// </summary>
	private static readonly Dictionary<UserLevel, HashSet<int>> blacklistByLevels = new Dictionary<UserLevel, HashSet<int>>
	{
		{ UserLevel.Beginner , new HashSet<int> {} },
		{ UserLevel.Amateur , new HashSet<int>() },
		{ UserLevel.Intermediate , new HashSet<int>() },
		{ UserLevel.Advanced , new HashSet<int>() },
		{ UserLevel.Professional , new HashSet<int>()  }
	};

	/// <summary>
	/// Used both in the MusicXML header's movement title and as the title of every generated
	/// shopping item.
	/// </summary>
	private const string DemoTitle = "Melvotra Free Demo Score";

	/// <summary>
	/// Opens a partwise MusicXML document and declares part P1 in the part list. A caller must
	/// append a part element and then xmlEnding to complete the document.
	/// </summary>
	private static string xmlBeginning = "<?xml version = '1.0' encoding=' UTF-8 ' standalone=' no ' ?>\n\n" +
		"<!DOCTYPE score-partwise PUBLIC\n\"-//Recordare//DTD MusicXML 3.1 Partwise//EN\"\n\"http://www.musicxml.org/dtds/partwise.dtd\">\n\n" +
		"<score-partwise version=\"3.1\">\n" +
		"<work>\n" +
		"<movement-title>" + DemoTitle + "</movement-title>\n" +
		"</work>\n" +
		"<part-list>\n" +
		"<score-part id=\"P1\">\n" +
		"<part-name />\n" +
		"<score-instrument id=\"P1-I2\">\n" +
		"<instrument-name>Acoustic Guitar</instrument-name>\n" +
		"</score-instrument>\n" +
		"<midi-instrument id=\"P1-I2\">\n" +
		"<midi-channel>1</midi-channel>\n" +
		"<midi-program>25</midi-program>\n" +
		"<volume>80</volume>\n" +
		"<pan>0</pan>\n" +
		"</midi-instrument>\n" +
		"</score-part>\n" +
		"</part-list>\n";

	/// <summary>
	/// Closes the root element that xmlBeginning opens.
	/// </summary>
	private static string xmlEnding = "</score-partwise>\n";


	/// <summary>
	/// Maps score id to the part element for that score. In the shown code, GenerateDefaultXml uses
	/// it only to check that an id has a body.
	/// </summary>
	static Dictionary<int, string> xmlScores = new Dictionary<int, string>
	{
		{ 76489, "<part id=\"P1\">\n" +
					 "			  <measure number =\"1\" height=\"180\">\n" +
					 "				<attributes>\n" +
					 "				  <divisions>1</divisions>\n" +
					 "				  <key>\n" +
					 "					<fifths>0</fifths>\n" +
					 "				  </key>\n" +
					 "				  <time>\n" +
					 "					<beats>4</beats>\n" +
					 "					<beat-type>4</beat-type>\n" +
					 "				  </time>\n" +
					 "				  <clef>\n" +
					 "					<sign>G</sign>\n" +
					 "					<line>2</line>\n" +
					 "				  </clef>\n" +
					 "				</attributes>\n" +
					 "				<sound tempo=\"65\"/>\n" +
					 "				<note color=\"#800080\">\n" +
					 "				  <pitch>\n" +
					 "					<step>A</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>2</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>half</type>\n" +
					 "				</note>\n" +
					 "				<note color=\"#800080\">\n" +
					 "				  <pitch>\n" +
					 "					<step>G</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "				<note>\n" +
					 "				  <pitch>\n" +
					 "					<step>F</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "			  </measure>\n" +
					 "			  <measure number =\"2\" height=\"180\">\n" +
					 "				<sound tempo=\"100\"/>\n" +
					 "				<note>\n" +
					 "				  <rest />\n" +
					 "				  <duration>4</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>whole</type>\n" +
					 "				</note>\n" +
					 "			  </measure>\n" +
					 "			  <measure number=\"3\" height=\"180\">\n" +
					 "				<sound tempo=\"120\"/>\n" +
					 "				<note color=\"#0000FF\">\n" +
					 "				  <pitch>\n" +
					 "					<step>F</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>2</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>half</type>\n" +
					 "				</note>\n" +
					 "				<note color=\"#0000FF\">\n" +
					 "				  <pitch>\n" +
					 "					<step>G</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "				<note color=\"#0000FF\">\n" +
					 "				  <pitch>\n" +
					 "					<step>A</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "			  </measure>\n" +
						"</part>" },

		{ 76490, "<part id=\"P1\">\n" +
					 "			  <measure number =\"1\" height=\"180\">\n" +
					 "				<attributes>\n" +
					 "				  <divisions>1</divisions>\n" +
					 "				  <key>\n" +
					 "					<fifths>0</fifths>\n" +
					 "				  </key>\n" +
					 "				  <time>\n" +
					 "					<beats>4</beats>\n" +
					 "					<beat-type>4</beat-type>\n" +
					 "				  </time>\n" +
					 "				  <clef>\n" +
					 "					<sign>G</sign>\n" +
					 "					<line>2</line>\n" +
					 "				  </clef>\n" +
					 "				</attributes>\n" +
					 "				<sound tempo=\"65\"/>\n" +
					 "				<note color=\"#800080\">\n" +
					 "				  <pitch>\n" +
					 "					<step>C</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>2</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>half</type>\n" +
					 "				</note>\n" +
					 "				<note color=\"#800080\">\n" +
					 "				  <pitch>\n" +
					 "					<step>E</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "				<note>\n" +
					 "				  <pitch>\n" +
					 "					<step>D</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "			  </measure>\n" +
					 "			  <measure number =\"2\" height=\"180\">\n" +
					 "				<sound tempo=\"100\"/>\n" +
					 "				<note>\n" +
					 "				  <rest />\n" +
					 "				  <duration>4</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>whole</type>\n" +
					 "				</note>\n" +
					 "			  </measure>\n" +
					 "			  <measure number=\"3\" height=\"180\">\n" +
					 "				<sound tempo=\"120\"/>\n" +
					 "				<note color=\"#0000FF\">\n" +
					 "				  <pitch>\n" +
					 "					<step>D</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>2</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>half</type>\n" +
					 "				</note>\n" +
					 "				<note color=\"#0000FF\">\n" +
					 "				  <pitch>\n" +
					 "					<step>E</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "				<note color=\"#0000FF\">\n" +
					 "				  <pitch>\n" +
					 "					<step>C</step>\n" +
					 "					<octave>4</octave>\n" +
					 "				  </pitch>\n" +
					 "				  <duration>1</duration>\n" +
					 "				  <voice>1</voice>\n" +
					 "				  <type>quarter</type>\n" +
					 "				</note>\n" +
					 "			  </measure>\n" +
					 "</part>" },

		{ 76491, "<part id=\"P1\">\n" +
					 "			  <measure number =\"1\" height=\"180\">\n" +
					 "				<attributes>\n" +
					 "				  <divisions>2</divisions>\n" +
					 "				  <key>\n" +
					 "					<fifths>0</fifths>\n" +
					 "				  </key>\n" +
					 "				  <time>\n" +
					 "					<beats>4</beats>\n" +
					 "					<beat-type>4</beat-type>\n" +
					 "				  </time>\n" +
					 "				  <clef>\n" +
					 "					<sign>G</sign>\n" +
					 "					<line>2</line>\n" +
					 "				  </clef>\n" +
					 "				</attributes>\n" +
					 "					<sound tempo=\"60\"/>\n" +
					 "				  <note name-display=\"show\">\n" +
					 "					<pitch>\n" +
					 "					  <step>A</step>\n" +
					 "					  <octave>4</octave>\n" +
					 "					</pitch>\n" +
					 "					<duration>8</duration>\n" +
					 "					<type>whole</type>\n" +
					 "				  </note>\n" +
					 "				</measure>\n" +
						"</part>"}
	};

	/// <summary>
	/// Yields a document with the title and part list but no part element.
	/// </summary>
	public static string GenerateEmptyXML()
	{
		return xmlBeginning + xmlEnding;
	}	

	/// <summary>
	/// Builds the cabinet data (as its callers read it) of the free scores chosen for the
	/// instrument, sub-instrument and level, minus IdsToExclude: one item per score with its
	/// hardcoded XML, titled as that XML is. If every id is filtered out, it holds no item.
	/// </summary>
	public static string GenerateDefaultXml(int userLevelId, int instrumentId, int subInstrumentId = 0, IEnumerable<int> IdsToExclude = null)
	{
		// Built as a set so each exclusion check in the loop is a hash lookup, and duplicate ids
		// in IdsToExclude collapse.
		HashSet<int> excludedIds;
		if (IdsToExclude == null)
			excludedIds = new HashSet<int>();
		else
			excludedIds = new HashSet<int>(IdsToExclude);
		// Starts with no items; if every id is filtered out, the serialized cabinet has an empty
		// item list.
		XMLCabinetData result = new XMLCabinetData();
		List<int> freeScoresIds;
		// Unknown instruments fall back to the list for PianoID, so this never throws as
		// long as key PianoID stays in FreeScoresDict.
		if (FreeScoresDict.ContainsKey(instrumentId))
			freeScoresIds = FreeScoresDict[instrumentId];
		else
			freeScoresIds = FreeScoresDict[InstrumentDataConverter.PianoID];
		// Whitelist filtering keeps the instrument list's order. For example, ViolinID with
		// sub-instrument 68 starts from [76489, 76490] and ends as [76490].
		if (whitelistBySubInstruments.ContainsKey(subInstrumentId))
		{
			var subInstrumentWhitelist = whitelistBySubInstruments[subInstrumentId];
			// ToList builds a new list, so the shared list in FreeScoresDict is never modified.
			freeScoresIds = freeScoresIds.Where(id => subInstrumentWhitelist.Contains(id)).ToList();
		}
		// Casting any int to the enum succeeds, so unknown level ids reach the ContainsKey check
		// rather than throwing.
		UserLevel levelKey = (UserLevel)userLevelId;
		if (blacklistByLevels.ContainsKey(levelKey))
		{
			var levelBalckList = blacklistByLevels[levelKey];
			// Like the whitelist step, this makes a new list. An empty blacklist returns the same
			// ids in the same order.
			freeScoresIds = freeScoresIds.Where(id => !levelBalckList.Contains(id)).ToList();
		}
		else
			Debug.LogError("User Level unset: " + userLevelId);
		// Item order follows the order in the instrument's list after both filters.
		foreach (var id in freeScoresIds)
		{
			// Ids without a hardcoded body are logged and skipped, even when they were not
			// excluded.
			if (xmlScores.ContainsKey(id))
			{
				// Exclusion is checked only after the body check, so an excluded id that also
				// lacks a body still logs an error.
				if (excludedIds.Contains(id))
				{
					continue;
				}
				// Each item gets only the id and DemoTitle as its title; every other term is empty
				// and every flag is false.
				result.ShoppingItems.Add(new XMLShoppingItem(id, "", new VocabularyTerm(DemoTitle), new VocabularyTerm(), new VocabularyTerm(), new VocabularyTerm(), new VocabularyTerm(),
					new VocabularyTerm(), new VocabularyTerm(), new VocabularyTerm(), new VocabularyTerm(), false, "", false, new List<int>(), false, ""));
			}
			else
			{
				Debug.LogError("Free Score " + id + " hardcoded XML is missing");
			}
		}

		// The using declaration disposes the writer when the method returns, after ToString has
		// captured the text.
		using var writer = new System.IO.StringWriter();
		// StringWriter reports UTF-16, so the XML declaration written by the serializer names
		// utf-16 rather than UTF-8.
		new System.Xml.Serialization.XmlSerializer(typeof(XMLCabinetData)).Serialize(writer, result);
		return writer.ToString();
	}

	public static bool CheckIfScoreIsFree(int songId)
	{
		// Returns true for any id in either free set; every other id, including negative or zero
		// ids, gives false.
		if (songId == FreeMusicTheorySongId)
			return true;
		return AllFreeIds.Contains(songId);
	}
}
