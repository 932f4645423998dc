/*
 * Holds the fixed catalogue of instruments and their sub-instruments, and converts between
 * instrument IDs, localized names, icon textures and per-instrument hash strings. InstrumentNames
 * is the master table: validity checks, ID lists, name lookups and GetInstrumentData all consult
 * it. GetInstrumentData adds an icon from BasicObjects.Instance.IconsManager and the visible
 * sub-instrument list. Sub-instrument lists are rebuilt on every call by GetSubInstrumentsData,
 * gated by InstrumentHasSubInstrument, and the single-entry lookups and band texture mapping
 * search those lists. Several lookups that miss fall back to piano, the band icon, a catch-all
 * entry with ID 0 or the text "Default"; GetInstrumentData and the last step of
 * GetSubInstrumentData throw instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

/// <summary>
/// Value bundle returned by GetInstrumentData: the catalogue ID, its vocabulary term, the icon
/// texture and the visible sub-instrument list. SubInstruments is a list reference, so copies of
/// the struct share one list.
/// </summary>
public struct InstrumentData
{
    public int Id;
    public VocabularyTerm Name;
    public Texture2D Texture;
    public List<SubInstrumentData> SubInstruments;

    public InstrumentData (int id, VocabularyTerm name, Texture2D texture, List<SubInstrumentData> subInstruments)
	{
        Id = id;
        Name = name;
        Texture = texture;
        SubInstruments = subInstruments;
    }
}

/// <summary>
/// One selectable variant of an instrument. Ids are unique inside each list built by
/// GetSubInstrumentsData, but every list reuses 0 for its catch-all entry. IsInvisible is true
/// exactly for entries of instruments that are listed only when invisible sub-instruments are
/// requested.
/// </summary>
public struct SubInstrumentData
{
    public int Id;
    public VocabularyTerm ShortName;
    public VocabularyTerm FullName;
    public Texture2D Texture;
    public bool IsInvisible;

    public SubInstrumentData(int id, VocabularyTerm shortName, VocabularyTerm fullName, Texture2D texture, bool isInvisible)
    {
        Id = id;
        ShortName = shortName;
        FullName = fullName;
        Texture = texture;
        IsInvisible = isInvisible;
    }
}

public static class InstrumentDataConverter
{
    #region INSTRUMENT ID's
    /// <summary>
    /// These values are the keys of every table and switch below, so changing one changes what any
    /// stored ID resolves to. 0 is both the all-instruments entry of InstrumentNames and, in
    /// GetSubInstrumentData, the ID searched for each list's catch-all entry.
    /// </summary>
    public const int AllInstrumentsID = 0;
    public const int PianoID = 42;
	public const int MusicTheoryID = 291;
    public const int DrumsID = 287;
    public const int GuitarID = 185;
    public const int UkuleleID = 300;
	public const int BassID = 297;
	public const int ViolinID = 43;
	public const int TrumpetID = 198;
	public const int TromboneID = 220;
    public const int FluteID = 44;
    public const int SaxophoneID = 97;
    public const int ClarinetID = 46;
	public const int RecorderID = 295;
    public const int OboeID = 45;
    public const int SingerID = 191;
    public const int BandID = 298;
    public const int TubaID = 289;
    public const int FrenchHornID = 292;
	public const int PercussionsID = 296;
    public const int ViolaID = 233;
    public const int CelloID = 100;
    public const int HarpID = 93;
    public const int BassonID = 288;
    public const int DoubleBassID = 290;
    public const int EuphoniumID = 293;
    public const int TenorHornID = 294;
    public const int AccordionID = 299;

	public const int BandConductorSubInstrumentID = 14;
    #endregion

	/// <summary>
	/// Gets all instruments available on the Melvotra platform.
	/// </summary>
	/// <returns>Map with all available instruments using their id's as keys, instrument names as values.</returns>
	public static readonly OrderedDictionary<int, VocabularyTerm> InstrumentNames = new OrderedDictionary<int, VocabularyTerm>
	{
		{AllInstrumentsID, VOCABULARY.AllInstruments},
		{PianoID, VOCABULARY.Piano},
		{ViolinID, VOCABULARY.Violin},
		{SaxophoneID, VOCABULARY.Saxophone},
		{FluteID , VOCABULARY.Flute},
		{RecorderID, VOCABULARY.Recorder},
		{ClarinetID ,VOCABULARY.Clarinet },
		{GuitarID ,VOCABULARY.Guitar},
		{BassID, VOCABULARY.Bass},
		{UkuleleID, VOCABULARY.Ukulele},
		{DrumsID , VOCABULARY.Drums},
		{PercussionsID, VOCABULARY.Percussions},
		{CelloID , VOCABULARY.Cello},
		{TrumpetID ,VOCABULARY.Trumpet},
		{TromboneID ,VOCABULARY.Trombone},
		{FrenchHornID ,VOCABULARY.FrenchHorn},
		{TubaID, VOCABULARY.Tuba},
		{EuphoniumID, VOCABULARY.Euphonium},
		{TenorHornID, VOCABULARY.TenorHorn},
		{BassonID, VOCABULARY.Basson},
		{OboeID , VOCABULARY.Oboe},
		{ViolaID ,VOCABULARY.Viola},
		{DoubleBassID ,VOCABULARY.DoubleBass},
		{HarpID, VOCABULARY.Harp},
		{SingerID, VOCABULARY.Singer},
		{AccordionID, VOCABULARY.Accordion},
		{MusicTheoryID, VOCABULARY.MusicTheory},
		{BandID, VOCABULARY.Band},
	};

	/// <summary>
	/// Copied once when the class is initialized. Static initializers run in declaration order, so
	/// this field must stay below InstrumentNames or it would read a null table. Later edits to
	/// InstrumentNames' contents are not reflected in this list.
	/// </summary>
	[Obsolete("Use InstrumentNames.Keys instead")]
	public static readonly List<int> NewIds = InstrumentNames.Keys.ToList();

	/// <summary>
	/// Defines the order of instruments that are used in the instrument menu.
	/// </summary>
	public static readonly int[] InstrumentsPopularityOrder =
	{
		PianoID,
		SaxophoneID,
		ViolinID,
		GuitarID,
		DrumsID,
		FluteID,
		ClarinetID,
		TrumpetID,
		SingerID,
        CelloID,
        BassID,
		MusicTheoryID,
		RecorderID,
		TromboneID,
        ViolaID,
        AccordionID,
        UkuleleID,
        PercussionsID,
        OboeID,
        BandID,
        FrenchHornID,
        EuphoniumID,
        TubaID,
        TenorHornID,
        DoubleBassID,
        HarpID,
        BassonID ,
        AllInstrumentsID
	};
        
    /// <summary>
    /// Maps alternative names to replacement names that TryGetInstrumentId searches again,
    /// recursively. Entries may therefore chain, as "Alto saxhorn" to "Tenor Saxhorn" to "Tenor
    /// Horn", but must never form a cycle, or the retry recurses until the stack overflows. Keys
    /// use the default string comparer, so matching is exact and case-sensitive.
    /// </summary>
    public static readonly Dictionary<string, string> InstrumentNameChanges = new Dictionary<string, string>
    {
        { "Saxofon", "Saxophon" },
        { "Flöte", "Querflöte" },
        { "Alto saxhorn", "Tenor Saxhorn" },
        { "Tenor Saxhorn", "Tenor Horn" },
        { "Percussions", "Percussion" },
        { "Schlaginstrumente", "Percussion" },
        { "Percusiones", "Percusión" },
        { "太鼓", "ドラム" },
        { "Accordeón", "Acordeón" },
    };

	/// <summary>
	/// Opaque per-instrument strings. The table has every InstrumentNames key except
	/// AllInstrumentsID, so GetMailchimpHash(0) yields the piano value and HasMailchimpHash(0) is
	/// false.
	/// </summary>
	private static readonly Dictionary<int, string> MailChimpHash = new Dictionary<int, string>()
	{
        {PianoID, "e07bf98c86"},
        {ViolinID, "a78fb2e434"},
        {SaxophoneID, "532a72c65a"},
        {FluteID, "3e7ce67ba8"},
        {RecorderID, "25c0179412"},
        {ClarinetID, "11155f05d9"},
        {GuitarID, "19dee8df34"},
        {BassID, "9f825d162a"},
        {UkuleleID, "f9378a01d6"},
        {DrumsID, "47d4f9b5a8"},
        {PercussionsID, "076baca49b"},
        {CelloID, "88fc740b9b"},
        {TrumpetID, "3de8adc752"},
        {TromboneID, "536e8350a8"},
        {FrenchHornID, "573ced8888"},
        {TubaID, "e4cdff2fd8"},
        {EuphoniumID, "bc6870a8dd"},
        {TenorHornID, "107e18719c"},
        {BassonID, "689eeec6e2"},
        {OboeID, "23c5d54d2b"},
        {ViolaID, "9c40ff8ec3"},
        {DoubleBassID, "955dc72a72"},
        {HarpID, "942b9b2d16"},
        {SingerID, "ae0184c716"},
        {AccordionID, "2608e4ddbf"},
        {MusicTheoryID, "302b0e2ce7"},
        {BandID, "7418e595f7"},
    };

    /// <summary>
    /// Checks if provided instrument id is valid. (Instrument has to be visible in the app's instrument menu).
    /// </summary>
    /// <param name="instrumentId">Instrument id.</param>
    /// <returns>True if instrument id is valid.</returns>
    public static bool IsValidInstrumentId(int instrumentId)
    {
        // Only checks membership in InstrumentNames, so AllInstrumentsID counts as valid. Band
        // sub-instrument numbers overlap this range: 42 passes here as PianoID even though
        // GetBandSubInstrumentTexture maps 42 to a piano variant.
        return InstrumentNames.ContainsKey(instrumentId);
    }
        
    /// <summary>
    /// Gets all instruments available on the Melvotra platform.
    /// </summary>
    /// <returns>List of all instrument ids (excluding hidden instruments).</returns>
    public static List<int> GetAllInstrumentIds()
    {
        // Returns a new list on each call, so callers may modify it without touching the table.
        // The order is whatever InstrumentNames.Keys yields, not InstrumentsPopularityOrder.
        return InstrumentNames.Keys.ToList();
    }
        
    /// <summary>
    /// Gets instrument data for a specific ID.
    /// </summary>
    /// <param name="instrumentId">ID of the instrument.</param>
    public static InstrumentData GetInstrumentData(int instrumentId)
    {
        // Unknown IDs throw here rather than falling back, unlike ConvertOldToNew and
        // GetInstrumentId. Pass the value through one of those first when the ID may not be in the
        // table.
        if(!InstrumentNames.ContainsKey(instrumentId))
        {
            throw new ArgumentException("Cannot find instrument " + instrumentId);
        }
        
        VocabularyTerm name = InstrumentNames[instrumentId];
        // This call and each caller of GetInstrumentData need BasicObjects.Instance and its
        // IconsManager to exist.
        Texture2D texture = BasicObjects.Instance.IconsManager.GetInstrumentIconById(instrumentId);
        // Only visible sub-instruments are attached, because the default false is used. For
        // guitar, singer, tuba, French horn and percussion this list is empty.
        List<SubInstrumentData> subInstruments = GetSubInstrumentsData(instrumentId);

        return new InstrumentData(instrumentId, name, texture, subInstruments);
    }

    /// <summary>
    /// Saxophone, recorder, clarinet, trumpet, trombone and euphonium always qualify. Guitar,
    /// singer, tuba, French horn and percussion qualify only when includeInvisible is true. Every
    /// other ID, unknown ones included, returns false. These sets must match the cases of
    /// GetSubInstrumentsData, otherwise that method returns an empty list for an instrument
    /// reported here as having sub-instruments.
    /// </summary>
    public static bool InstrumentHasSubInstrument(int instrumentId, bool includeInvisible = false)
    {
        switch(instrumentId)
        {
            case SaxophoneID:
            case RecorderID:
            case ClarinetID:
            case TrumpetID:
            case TromboneID:
            case EuphoniumID:
                return true;
            default:
                {
                    // The inner switch runs only after the visible set missed, so the five IDs
                    // below add to the six above rather than replacing them.
                    if(includeInvisible)
                    {
                        switch(instrumentId)
                        {
                            case GuitarID:
                            case SingerID:
                            case TubaID:
                            case FrenchHornID:
                            case PercussionsID:
                                return true;
                        }
                    }

                    return false;
                }
        }
    }

    /// <summary>
    /// True only for trombone and euphonium. It is decided separately from
    /// InstrumentHasSubInstrument, though both IDs are in its visible set.
    /// </summary>
    public static bool CheckIfClefTypeSubInstruments(int instrumentId)
    {
        return instrumentId == TromboneID || instrumentId == EuphoniumID;
    }

    /// <summary>
    /// Builds a new list with fresh texture lookups on every call, so edits to a returned list
    /// never affect later calls. Instruments rejected by InstrumentHasSubInstrument get an empty
    /// list, never null. In each list the specific variants come first and the catch-all entry with
    /// ID 0 comes last.
    /// </summary>
    public static List<SubInstrumentData> GetSubInstrumentsData(int instrumentId, bool isIncludingInvisible = false)
    {
        List<SubInstrumentData> subInstruments = new List<SubInstrumentData>();

        if(InstrumentHasSubInstrument(instrumentId, isIncludingInvisible))
        {
            switch(instrumentId)
            {
                case SaxophoneID:
                    // Texture indexes count up with list position and are unrelated to the IDs: ID
                    // 3 takes SaxSubTextures[0] and ID 1 takes SaxSubTextures[1]. Each
                    // IconsManager array needs at least as many slots as entries here, five for
                    // saxophone, or the indexing throws.
                    subInstruments.Add(new SubInstrumentData(3, VOCABULARY.SaxSub1, VOCABULARY.SaxSub1Full, BasicObjects.Instance.IconsManager.SaxSubTextures[0], false));
                    subInstruments.Add(new SubInstrumentData(1, VOCABULARY.SaxSub2, VOCABULARY.SaxSub2Full, BasicObjects.Instance.IconsManager.SaxSubTextures[1], false));
                    subInstruments.Add(new SubInstrumentData(2, VOCABULARY.SaxSub3, VOCABULARY.SaxSub3Full, BasicObjects.Instance.IconsManager.SaxSubTextures[2], false));
                    subInstruments.Add(new SubInstrumentData(53, VOCABULARY.SaxSub4, VOCABULARY.SaxSub4Full, BasicObjects.Instance.IconsManager.SaxSubTextures[3], false));
                    // Catch-all entry: its ID 0 equals AllInstrumentsID, the ID
                    // GetSubInstrumentData retries when a requested sub-instrument is missing. Its
                    // texture is the last slot of the instrument's array.
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllSax, BasicObjects.Instance.IconsManager.SaxSubTextures[4], false));
                    
                    break;
                case RecorderID:
                    subInstruments.Add(new SubInstrumentData(13, VOCABULARY.RecorderSub1, VOCABULARY.RecorderSub1Full, BasicObjects.Instance.IconsManager.RecorderSubTextures[0], false));
                    subInstruments.Add(new SubInstrumentData(12, VOCABULARY.RecorderSub2, VOCABULARY.RecorderSub2Full, BasicObjects.Instance.IconsManager.RecorderSubTextures[1], false));
                    subInstruments.Add(new SubInstrumentData(54, VOCABULARY.RecorderSub3, VOCABULARY.RecorderSub3Full, BasicObjects.Instance.IconsManager.RecorderSubTextures[2], false));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllRecorder, BasicObjects.Instance.IconsManager.RecorderSubTextures[3], false));

                    break;
                case ClarinetID:
                    subInstruments.Add(new SubInstrumentData(55, VOCABULARY.ClarinetSub1, VOCABULARY.ClarinetSub1Full, BasicObjects.Instance.IconsManager.ClarinetSubTextures[0], false));
                    subInstruments.Add(new SubInstrumentData(56, VOCABULARY.ClarinetSub2, VOCABULARY.ClarinetSub2Full, BasicObjects.Instance.IconsManager.ClarinetSubTextures[1], false));
                    subInstruments.Add(new SubInstrumentData(57, VOCABULARY.ClarinetSub3, VOCABULARY.ClarinetSub3Full, BasicObjects.Instance.IconsManager.ClarinetSubTextures[2], false));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllClarinet, BasicObjects.Instance.IconsManager.ClarinetSubTextures[3], false));

                    break;
                case TrumpetID:
                    subInstruments.Add(new SubInstrumentData(59, VOCABULARY.TrumpetSub1, VOCABULARY.TrumpetSub1Full, BasicObjects.Instance.IconsManager.TrumpetSubTextures[0], false));
                    subInstruments.Add(new SubInstrumentData(58, VOCABULARY.TrumpetSub2, VOCABULARY.TrumpetSub2Full, BasicObjects.Instance.IconsManager.TrumpetSubTextures[1], false));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllTrumpet, BasicObjects.Instance.IconsManager.TrumpetSubTextures[2], false));

                    break;
                case TromboneID:
                    subInstruments.Add(new SubInstrumentData(60, VOCABULARY.TromboneSub1, VOCABULARY.TromboneSub1Full, BasicObjects.Instance.IconsManager.TromboneSubTextures[0], false));
                    subInstruments.Add(new SubInstrumentData(61, VOCABULARY.TromboneSub2, VOCABULARY.TromboneSub2Full, BasicObjects.Instance.IconsManager.TromboneSubTextures[1], false));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllTrombone, BasicObjects.Instance.IconsManager.TromboneSubTextures[2], false));

                    break;
                case EuphoniumID:
                    subInstruments.Add(new SubInstrumentData(83, VOCABULARY.Euphonium1, VOCABULARY.Euphonium1Full, BasicObjects.Instance.IconsManager.EuphoniumSubTextures[0], false));
                    subInstruments.Add(new SubInstrumentData(84, VOCABULARY.Euphonium2, VOCABULARY.Euphonium2Full, BasicObjects.Instance.IconsManager.EuphoniumSubTextures[1], false));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllEuphonium, BasicObjects.Instance.IconsManager.EuphoniumSubTextures[2], false));

                    break;
                // From here on, entries belong to instruments listed only when invisible
                // sub-instruments are requested, and each is created with IsInvisible set to true.
                case GuitarID:
                    subInstruments.Add(new SubInstrumentData(69, VOCABULARY.Guitar1, VOCABULARY.Guitar1Full, BasicObjects.Instance.IconsManager.GuitarSubTextures[0], true));
                    subInstruments.Add(new SubInstrumentData(70, VOCABULARY.Guitar2, VOCABULARY.Guitar2Full, BasicObjects.Instance.IconsManager.GuitarSubTextures[1], true));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllGuitar, BasicObjects.Instance.IconsManager.GuitarSubTextures[2], true));

                    break;
                case SingerID:
                    // Singer and percussion entries pass the same term as ShortName and FullName,
                    // so both names show the same text.
                    subInstruments.Add(new SubInstrumentData(7, VOCABULARY.Singer1, VOCABULARY.Singer1, BasicObjects.Instance.IconsManager.SingerSubTextures[0], true));
                    subInstruments.Add(new SubInstrumentData(4, VOCABULARY.Singer2, VOCABULARY.Singer2, BasicObjects.Instance.IconsManager.SingerSubTextures[1], true));
                    subInstruments.Add(new SubInstrumentData(8, VOCABULARY.Singer3, VOCABULARY.Singer3, BasicObjects.Instance.IconsManager.SingerSubTextures[2], true));
                    subInstruments.Add(new SubInstrumentData(5, VOCABULARY.Singer4, VOCABULARY.Singer4, BasicObjects.Instance.IconsManager.SingerSubTextures[3], true));
                    subInstruments.Add(new SubInstrumentData(9, VOCABULARY.Singer5, VOCABULARY.Singer5, BasicObjects.Instance.IconsManager.SingerSubTextures[4], true));
                    subInstruments.Add(new SubInstrumentData(6, VOCABULARY.Singer6, VOCABULARY.Singer6, BasicObjects.Instance.IconsManager.SingerSubTextures[5], true));
                    subInstruments.Add(new SubInstrumentData(10, VOCABULARY.Singer7, VOCABULARY.Singer7, BasicObjects.Instance.IconsManager.SingerSubTextures[6], true));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllSinger, BasicObjects.Instance.IconsManager.SingerSubTextures[7], true));

                    break;
                case TubaID:
                    subInstruments.Add(new SubInstrumentData(74, VOCABULARY.Tuba1, VOCABULARY.Tuba1Full, BasicObjects.Instance.IconsManager.TubaSubTextures[0], true));
                    subInstruments.Add(new SubInstrumentData(75, VOCABULARY.Tuba2, VOCABULARY.Tuba2Full, BasicObjects.Instance.IconsManager.TubaSubTextures[1], true));
                    subInstruments.Add(new SubInstrumentData(76, VOCABULARY.Tuba3, VOCABULARY.Tuba3Full, BasicObjects.Instance.IconsManager.TubaSubTextures[2], true));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllTuba, BasicObjects.Instance.IconsManager.TubaSubTextures[3], true));

                    break;
                case FrenchHornID:
                    subInstruments.Add(new SubInstrumentData(77, VOCABULARY.FrenchHorn1, VOCABULARY.FrenchHorn1Full, BasicObjects.Instance.IconsManager.FrenchHornSubTextures[0], true));
                    subInstruments.Add(new SubInstrumentData(78, VOCABULARY.FrenchHorn2, VOCABULARY.FrenchHorn2Full, BasicObjects.Instance.IconsManager.FrenchHornSubTextures[1], true));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllFrenchHorn, BasicObjects.Instance.IconsManager.FrenchHornSubTextures[2], true));

                    break;
                case PercussionsID:
                    subInstruments.Add(new SubInstrumentData(71, VOCABULARY.Percussion1, VOCABULARY.Percussion1, BasicObjects.Instance.IconsManager.PercussionsSubTextures[0], true));
                    subInstruments.Add(new SubInstrumentData(72, VOCABULARY.Percussion2, VOCABULARY.Percussion2, BasicObjects.Instance.IconsManager.PercussionsSubTextures[1], true));
                    subInstruments.Add(new SubInstrumentData(73, VOCABULARY.Percussion3, VOCABULARY.Percussion3, BasicObjects.Instance.IconsManager.PercussionsSubTextures[2], true));
                    subInstruments.Add(new SubInstrumentData(0, VOCABULARY.AllSubInstrumentsShortText, VOCABULARY.AllPercussion, BasicObjects.Instance.IconsManager.PercussionsSubTextures[3], true));

                    break;
            }
        }

        return subInstruments;
    }

    /// <summary>
    /// Includes invisible sub-instruments by default, unlike GetSubInstrumentsData. A miss logs an
    /// error and retries with ID 0, returning the catch-all entry. For example, saxophone with ID
    /// 99 logs and returns the entry with ID 0 and SaxSubTextures[4].
    /// </summary>
    public static SubInstrumentData GetSubInstrumentData(int instrumentId, int subInstrumentId, bool isIncludingInvisible = true)
    {
        if (TryGetSubInstrumentData(out var subInstrumentData, instrumentId, subInstrumentId, isIncludingInvisible))
        {
            return subInstrumentData;
        }
        else
        {
            // The label joins the IDs with the visibility mode: instrument 185, sub-instrument 5,
            // including invisible gives "185.5(invisible)".
            var infoString = $"{instrumentId}.{subInstrumentId}({(isIncludingInvisible ? "invisible" : "visible")})";
            
            Debug.LogError($"Can't find sub instrument data for id={infoString}. Make sure instruemnt has sub instruments.");

            // Try to retrieve general sub instrument data
            if (TryGetSubInstrumentData(out var defaultSubInstrumentData, instrumentId, AllInstrumentsID, isIncludingInvisible))
            {
                return defaultSubInstrumentData;
            }
            else
            {
                // Reached when even ID 0 is absent, meaning the list was empty. Piano, or guitar
                // with invisible entries excluded, ends here and throws.
                throw new Exception($"Can't find sub instrument data for id={instrumentId}. Make sure instruemnt has sub instruments.");
            }
        }
    }

    /// <summary>
    /// Linear search over a freshly built list that returns the first entry whose Id matches. On a
    /// miss the out value is default, with every field at its default and Id 0, which looks like
    /// the catch-all ID. Check the return value rather than the data.
    /// </summary>
    public static bool TryGetSubInstrumentData
        (out SubInstrumentData subInstrumentData, int instrumentId, int subInstrumentId, bool isIncludingInvisible = true)
    {
        var subInstruments = GetSubInstrumentsData(instrumentId, isIncludingInvisible);

        foreach (var subInstrument in subInstruments)
        {
            if (subInstrument.Id == subInstrumentId)
            {
                subInstrumentData = subInstrument;
                return true;
            }
        }

        subInstrumentData = default;
        return false;
    }

    /// <summary>
    /// Maps band sub-instrument numbers, which overlap the instrument ID range, to an instrument or
    /// sub-instrument icon. Several numbers share one icon (41 to 44 all give the violin icon). Any
    /// unlisted number, including 20 and BandConductorSubInstrumentID (14), gets the band icon.
    /// Each case builds full instrument data, so every call also builds that instrument's
    /// sub-instrument list.
    /// </summary>
    public static Texture2D GetBandSubInstrumentTexture(int bandSubInstrumentId)
    {
        Texture2D texture;

        switch(bandSubInstrumentId)
        {
            case 15: texture = GetInstrumentData(PianoID).Texture; break;
            case 16: texture = GetInstrumentData(ViolinID).Texture; break;
            case 17: texture = GetInstrumentData(FluteID).Texture; break;
            case 18: texture = GetInstrumentData(OboeID).Texture; break;
            case 19: texture = GetInstrumentData(ClarinetID).Texture; break;
            // Saxophone variants go through GetSubInstrumentData, which includes invisible entries
            // by default. 38 gives sub-instrument 1, whose texture is SaxSubTextures[1].
            case 38: texture = GetSubInstrumentData(SaxophoneID, 1).Texture; break;
            case 39: texture = GetSubInstrumentData(SaxophoneID, 2).Texture; break;
            case 40: texture = GetSubInstrumentData(SaxophoneID, 3).Texture; break;
            case 21: texture = GetInstrumentData(CelloID).Texture; break;
            case 22: texture = GetInstrumentData(GuitarID).Texture; break;
            case 23: texture = GetInstrumentData(TrumpetID).Texture; break;
            case 24: texture = GetInstrumentData(TromboneID).Texture; break;
            case 25: texture = GetInstrumentData(DrumsID).Texture; break;
            case 26: texture = GetInstrumentData(SingerID).Texture; break;
            case 27: texture = GetInstrumentData(BassID).Texture; break;
            case 28: texture = GetInstrumentData(ViolaID).Texture; break;
            case 29: texture = GetInstrumentData(HarpID).Texture; break;
            case 30: texture = GetInstrumentData(BassonID).Texture; break;
            case 31: texture = GetInstrumentData(TubaID).Texture; break;
            case 32: texture = GetInstrumentData(DoubleBassID).Texture; break;
            case 33: texture = GetInstrumentData(FrenchHornID).Texture; break;
            case 34: texture = GetInstrumentData(EuphoniumID).Texture; break;
            case 35: texture = GetInstrumentData(TenorHornID).Texture; break;
            // Recorder variants work the same way: 36 gives sub-instrument 12
            // (RecorderSubTextures[1]), 67 gives 54 ([2]) and 68 gives 13 ([0]).
            case 36: texture = GetSubInstrumentData(RecorderID, 12).Texture; break;
            case 67: texture = GetSubInstrumentData(RecorderID, 54).Texture; break;
            case 68: texture = GetSubInstrumentData(RecorderID, 13).Texture; break;
            case 37: texture = GetInstrumentData(PercussionsID).Texture; break;
            case 41: texture = GetInstrumentData(ViolinID).Texture; break;
            case 42: texture = GetInstrumentData(ViolinID).Texture; break;
            case 43: texture = GetInstrumentData(ViolinID).Texture; break;
            case 44: texture = GetInstrumentData(ViolinID).Texture; break;
            case 45: texture = GetInstrumentData(ViolaID).Texture; break;
            case 46: texture = GetInstrumentData(ViolaID).Texture; break;
            case 47: texture = GetInstrumentData(ViolaID).Texture; break;
            case 48: texture = GetInstrumentData(ViolaID).Texture; break;
            case 49: texture = GetInstrumentData(CelloID).Texture; break;
            case 50: texture = GetInstrumentData(CelloID).Texture; break;
            case 51: texture = GetInstrumentData(CelloID).Texture; break;
            case 52: texture = GetInstrumentData(CelloID).Texture; break;
            case 63: texture = GetInstrumentData(PianoID).Texture; break;
            case 64: texture = GetInstrumentData(PianoID).Texture; break;
            case 65: texture = GetInstrumentData(PianoID).Texture; break;
            case 66: texture = GetInstrumentData(PianoID).Texture; break;
            case 79: texture = GetInstrumentData(UkuleleID).Texture; break;
            default: texture = GetInstrumentData(BandID).Texture; break;
        }

        return texture;
    }

    /// <summary>
    /// Keeps IDs that are keys of InstrumentNames and replaces any other with PianoID: 185 stays
    /// 185, while 7 becomes 42.
    /// </summary>
    public static int ConvertOldToNew(int oldId)
    {
        return InstrumentNames.Keys.Contains(oldId) ? oldId : PianoID;
    }

    [Obsolete("Use GetAllInstrumentIds instead")]
    public static List<int> GetNewIds()
    {
        return GetAllInstrumentIds();
    }
        

    /// <summary>
    /// Never fails. A name that matches nothing, directly or through InstrumentNameChanges, gives
    /// PianoID, which cannot be told apart from a real piano match. Use TryGetInstrumentId when the
    /// difference matters.
    /// </summary>
    public static int GetInstrumentId(string name)
    {
        if (TryGetInstrumentId(name, out int instrumentIdWithValidName))
        {
            return instrumentIdWithValidName;
        }
        else return PianoID;
    }

    /// <summary>
    /// Scans InstrumentNames in key order and returns the first instrument whose term reports
    /// containing the name through VocabularyTerm.Contains with false as its second argument.
    /// Because the first hit wins, table order decides between instruments whose terms both match.
    /// </summary>
    public static bool TryGetInstrumentId(string name, out int instrumentId)
    {
        foreach (var instrument in InstrumentNames.Keys)
        {
            var term = InstrumentNames[instrument];
            if (term != null && term.Contains(name, false))
            {
                instrumentId = instrument;
                return true;
            }
        }

        // Check if any instrument was renamed
        var instrumentNameInEnglish = "";
        // When no term matches, a name listed in InstrumentNameChanges is replaced and the whole
        // search runs again. For "Percussions" the retry searches "Percussion"; for "Alto saxhorn"
        // it searches "Tenor Saxhorn" and, if that misses too, "Tenor Horn".
        if (InstrumentNameChanges.Keys.Contains(name))
        {
            if (InstrumentNameChanges.TryGetValue(name, out instrumentNameInEnglish))
            {
                if (TryGetInstrumentId(instrumentNameInEnglish, out int instrumentIdCorrectedFromOldName))
                {
                    instrumentId = instrumentIdCorrectedFromOldName;
                    return true;
                }
            }
        }

        // Even on failure the out value is PianoID, the same fallback GetInstrumentId returns.
        instrumentId = PianoID;
        return false;
    }

    /// <summary>
    /// IDs without an entry, AllInstrumentsID included, get the piano value. HasMailchimpHash lets
    /// a caller detect that case beforehand.
    /// </summary>
    public static string GetMailchimpHash(int instrumentId)
    {
        if (MailChimpHash.TryGetValue(instrumentId, out var hashedName))
        {
            return hashedName;
        }

        return MailChimpHash[PianoID];
    }

    public static bool HasMailchimpHash(int instrumentId)
    {
        return MailChimpHash.ContainsKey(instrumentId);
    }

    /// <summary>
    /// Searches only visible sub-instruments, because GetSubInstrumentsData is called with its
    /// default. A hit returns the variant's FullName.Get(). A miss returns the instrument's own
    /// name in the current language, or "Default" for an unknown instrument; this covers any
    /// sub-instrument of guitar, singer, tuba, French horn or percussion.
    /// </summary>
    public static string GetSubInstrumentFullName(int instrumentId, int subInstrumentId)
    {
        var subInstrumentsData = GetSubInstrumentsData(instrumentId);

        for (int i = 0; i < subInstrumentsData.Count; i++)
        {
            if (subInstrumentsData[i].Id == subInstrumentId)
            {
                return subInstrumentsData[i].FullName.Get();
            }
        }

        return GetInstrumentName(instrumentId, VOCABULARY.GetCurrentLangCode());
    }

    public static string GetInstrumentName(int newInstrumentId)
    {
        // The language is read from VOCABULARY.GetCurrentLangCode() at the moment of each call.
        return GetInstrumentName(newInstrumentId, VOCABULARY.GetCurrentLangCode());
    }
        

    /// <summary>
    /// Gets name of the instrument with the ID given.
    /// </summary>
    /// <returns>Instrument name.</returns>
    public static string GetInstrumentName(int newInstrumentId, LANGUAGE_CODE language)
    {
        // Unknown IDs return the literal "Default" rather than throwing, unlike GetInstrumentData.
        if (!InstrumentNames.ContainsKey(newInstrumentId))
        {
            return "Default";
        }
        
        return InstrumentNames[newInstrumentId].Get(language);
    }

    /// <summary>
    /// Gets instrument names of all available instruments.
    /// </summary>
    /// <returns>List of instrument names.</returns>
    [Obsolete]
    public static List<string> GetInstrumentNames(LANGUAGE_CODE language)
    {
        // One name per entry in the order of InstrumentNames.Values, including the all-instruments
        // entry.
        return InstrumentNames.Values.Select(vt => vt.Get(language)).ToList();
    }
}
