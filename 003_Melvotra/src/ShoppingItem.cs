/*
 * Holds one catalogue entry for a song or bundle in the shop and cabinet, built from plain values,
 * from an XMLShoppingItem record, or by three static factories that read positional JSON arrays
 * from the server. When an XMLShoppingItem is attached, the download flags, download date,
 * subscription flag, protection state and the recording, video and folder lists read from it or
 * write through to it, so the two stay in step. Without XML, the same values live in private
 * fields. Short difficulty and arrangement labels come from the data when present, and otherwise
 * from static tables keyed by the English full name. ParseDetails later fills preview, score,
 * credits, tags and bundle contents from a second response and sets HasDetails, and
 * OnDowloadCompleted pushes a loaded cover texture to whichever UI behaviours are linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using Melvotra.Audio;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Items sort by composer name then song name through CompareTo, so a List&lt;ShoppingItem&gt; can
/// be ordered with Sort() without a custom comparer.
/// </summary>
public class ShoppingItem : IComparable<ShoppingItem>, IData {
    public int SongId;
    public Texture2D Image;
    public string ImageURL;
    public VocabularyTerm SongName;
    public VocabularyTerm ComposerName;
    public VocabularyTerm AccompanimentName;

    /// <summary>
    /// Backing value for AccompanimentNameShort. A null or empty term here means "derive from
    /// AccompanimentName", not "no short name".
    /// </summary>
    private VocabularyTerm _accompanimentNameShort;

    public VocabularyTerm AccompanimentNameShort {
        get {
            // The fallback is recomputed on every read, not cached. With nothing stored, an
            // AccompanimentName whose English text is "Duet (2 flutes)" returns the
            // ArrangementShort_44_10_Duet2Flutes term. A name not in the table returns a new term
            // built from the full name.
            if (_accompanimentNameShort == null || _accompanimentNameShort.IsEmpty) {
                return GetArrangementShortName(AccompanimentName);
            }

            return _accompanimentNameShort;
        }
        set { _accompanimentNameShort = value; }
    }

    public VocabularyTerm MusicStyle;
    public VocabularyTerm DifficultyLevel;

    private VocabularyTerm _difficultyLevelShort;

    public VocabularyTerm DifficultyLevelShort {
        get {
            // Same fallback as the arrangement label: an empty stored term yields the
            // DifficultyLevelShortNames entry for DifficultyLevel's English text, or a term built
            // from the full name when there is no entry.
            if (_difficultyLevelShort == null || _difficultyLevelShort.IsEmpty) {
                return GetDifficultyShortName(DifficultyLevel);
            }

            return _difficultyLevelShort;
        }
        set { _difficultyLevelShort = value; }
    }

    public float Duration;
    public string AudioPreviewUrl;
    public string ScoreImageUrl;
    public VocabularyTerm Credits;
    public VocabularyTerm Instrument;
    /// <summary>
    /// Publisher id. FromIQuickMasterpiece chooses it from a publishers list; the other paths parse
    /// it from text.
    /// </summary>
    public int Partnership;

    /// <summary>
    /// The constructors assign this field directly instead of using BySubscription, so construction
    /// never writes the flag back into XML.
    /// </summary>
    private bool _bySubscription = false;
    /// <summary>
    /// The text "0" is what IsFree tests. While a subscription is active, the factories replace the
    /// server code with "0". Masterpieces use "0" for free and "-1" otherwise.
    /// </summary>
    public String PriceCode;
    public int MasterInstrumentsTagId;
    public int MasterInstrumentsTagSubId;
    public string MasterInstrumentsTagLabel;
    public bool IsPartOfBundle;
    public bool Purchased;
    /// <summary>
    /// ShoppingItemBeh, CabinetItemBeh and MusicTheoryBundleBehaviour are the UI views currently
    /// showing this item. OnDowloadCompleted and UpdateTexture act only on the ones that are
    /// non-null, and Clone clears all three.
    /// </summary>
    public ShoppingItemBehaviour ShoppingItemBeh;
    public CabinetItemBehaviour CabinetItemBeh;
    public MusicTheoryBundleBehaviour MusicTheoryBundleBehaviour;
    public bool IsBundle;
    /// <summary>
    /// Constructors keep this list only for bundles, so it stays null for a non-bundle item until
    /// ParseDetails replaces it with a list, which may be empty.
    /// </summary>
    public List<BundleItemData> BundleItemsData;
    public string Discount;
    public string Information;
    public int PromotionDiscount;
    /// <summary>
    /// Publisher ids that FromIQuickMasterpiece prefers when a masterpiece names several
    /// publishers. It is not read anywhere else in this class.
    /// </summary>
    private static readonly HashSet<int> PartnersWhiteList = new(new[] { 1, 5, 8, 10, 13 });


    /// <summary>
    /// -1 means the id was never resolved. GetDifficultyLevelId returns -2 for a name that matches
    /// no level, and the factories may overwrite the value with an id sent by the server.
    /// </summary>
    public int DifficultyLevelId = -1;
    public string Key = "";
    public string Range = "";
    public string KeyRange = "";
    /// <summary>
    /// Every constructor assigns IsTrial, so this default only matters for code that reads it
    /// before construction finishes.
    /// </summary>
    public bool IsTrial = true;
    public List<int> Features = new List<int>();
    public List<KeyValuePair<string, string>> Tags = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Only the XMLShoppingItem constructor sets XML. When it is present it is the source of truth
    /// for the list properties and ProtectionState, and it receives every write through the
    /// mirrored setters below.
    /// </summary>
    public XMLShoppingItem XML { get; private set; }
    private bool _isProductDownloaded = false;
    private bool _isDownloadingNow = false;

    /// <summary>
    /// The getter reads the local field, while the setter also copies the value into XML. The two
    /// agree as long as changes go through this property.
    /// </summary>
    public bool IsProductDownloaded {
        get { return _isProductDownloaded; }
        set {
            _isProductDownloaded = value;

            if (XML != null)
                XML.IsProductDownloaded = value;
        }
    }

    public bool IsDownloadingNow {
        get { return _isDownloadingNow; }
        set {
            _isDownloadingNow = value;

            if (XML != null)
                XML.IsDownloadingNow = value;
        }
    }

    /// <summary>
    /// -1 means no active download. StopDownload passes this value to DownloadManager unchanged.
    /// </summary>
    public int DownloadId = -1;

    private string _downloadDate;

    /// <summary>
    /// Mirrors into XML like IsProductDownloaded. The second and third constructors set the backing
    /// field directly, so they do not write back.
    /// </summary>
    public string DownloadDate {
        get { return _downloadDate; }
        set {
            _downloadDate = value;

            if (XML != null)
                XML.DownloadDate = value;
        }
    }

    /// <summary>
    /// Unlike the download flags, DownloadProgress is kept only on this object and is never copied
    /// into XML.
    /// </summary>
    public float DownloadProgress;

    /// <summary>
    /// IsMasterpiece tests for a value of 0 or more. Within this class only FromIQuickMasterpiece
    /// assigns it; every other path leaves -1.
    /// </summary>
    public int MasterpieceId = -1;
    public int PreselectedScoreId = -1;

    /// <summary>
    /// IsMasterpiece is true only for a MasterpieceId of 0 or more, which in this class is set by
    /// FromIQuickMasterpiece alone.
    /// </summary>
    public bool IsMasterpiece => MasterpieceId >= 0;
    public bool IsFree => PriceCode == "0";

    public bool BySubscription {
        get { return _bySubscription; }
        set {
            _bySubscription = value;

            if (XML != null)
                XML.BySubscription = value;
        }
    }

    /// <summary>
    /// IsBand resolves the instrument from its English text. ParseDetails makes the same check with
    /// the localized Get() text instead.
    /// </summary>
    public bool IsBand => InstrumentDataConverter.GetInstrumentId(this.Instrument.English) == InstrumentDataConverter.BandID;

    /// <summary>
    /// Reading gives -1 when Instrument is empty. Writing replaces Instrument with the converter's
    /// name term for that id, discarding the term passed to the constructor.
    /// </summary>
    public int InstrumentId {
        get {
            if (!this.Instrument.IsEmpty)
                return InstrumentDataConverter.GetInstrumentId(this.Instrument.English);
            return -1;
        }
        set { this.Instrument = InstrumentDataConverter.GetInstrumentData(value).Name; }
    }

    public bool IsInWishlist;
    public bool HasDetails;

    /// <summary>
    /// These private lists are used only while XML is null. Once XML is attached, the properties
    /// below return XML's own lists instead.
    /// </summary>
    private readonly List<RecordingData> _recordingsDatas = new List<RecordingData>();
    private readonly List<VideoData> _videosDatas = new List<VideoData>();
    private readonly List<ItemFolderData> _folders = new List<ItemFolderData>();

    public List<RecordingData> RecordingsDatas => XML != null ? XML.Recordings : _recordingsDatas;
    public List<VideoData> VideosDatas => XML != null ? XML.Videos : _videosDatas;
    public List<ItemFolderData> Folders => XML != null ? XML.Folders : _folders;

    private ProtectionStates _protectionState;

    /// <summary>
    /// With XML attached, the state is stored there as an int and cast back on read. The enum
    /// therefore round-trips through its integer value, and the private field is ignored.
    /// </summary>
    public ProtectionStates ProtectionState {
        get {
            if (XML != null)
                return (ProtectionStates)XML.ProtectionState;
            return _protectionState;
        }
        set {
            if (XML != null)
                XML.ProtectionState = (int)value;
            else
                _protectionState = value;
        }
    }
    
    /// <summary>
    /// IsPrintingBlocked is false whenever no XML is attached.
    /// </summary>
    public bool IsPrintingBlocked => XML != null && XML.IsPrintingBlocked;

    /// <summary>
    /// Scans DifficultyLevelNames and returns the first id whose term IsCommon with the given name.
    /// It returns -2 when nothing matches, which is distinct from the -1 "unset" default of
    /// DifficultyLevelId.
    /// </summary>
    public static int GetDifficultyLevelId(VocabularyTerm levelName) {
        foreach (int id in DifficultyLevelNames.Keys) {
            if (DifficultyLevelNames[id].IsCommon(levelName))
                return id;
        }

        return -2;
    }

    /// <summary>
    /// The string overload matches with the term's Contains check instead of IsCommon, and it also
    /// returns -2 when nothing matches.
    /// </summary>
    public static int GetDifficultyLevelId(string levelName) {
        foreach (int id in DifficultyLevelNames.Keys) {
            if (DifficultyLevelNames[id].Contains(levelName, true))
                return id;
        }

        return -2;
    }

    /// <summary>
    /// Ids 0 to 8 run from Beginner up to Progressive. The constructors resolve DifficultyLevelId
    /// against this table, so the table is shared by every item.
    /// </summary>
    public static Dictionary<int, VocabularyTerm> DifficultyLevelNames = new Dictionary<int, VocabularyTerm> {
        { 0, VOCABULARY.Difficulty_Beginner },
        { 1, VOCABULARY.Difficulty_VeryEasy },
        { 2, VOCABULARY.Difficulty_Easy },
        { 3, VOCABULARY.Difficulty_EasyToIntermediate },
        { 4, VOCABULARY.Difficulty_Intermediate },
        { 5, VOCABULARY.Difficulty_IntermediateToAdvanced },
        { 6, VOCABULARY.Difficulty_Advanced },
        { 7, VOCABULARY.Difficulty_UpperAdvanced },
        { 8, VOCABULARY.Difficulty_Progressive }
    };

    /// <summary>
    /// Keyed by the English text of each full difficulty term, so a lookup must pass English text,
    /// not localized text. A collection initializer adds entries one by one, so a repeated key
    /// would throw when the class is first used.
    /// </summary>
    public static Dictionary<string, VocabularyTerm> DifficultyLevelShortNames = new Dictionary<string, VocabularyTerm> {
        { VOCABULARY.Difficulty_Beginner.English, VOCABULARY.DifficultyShort_Beginner },
        { VOCABULARY.Difficulty_VeryEasy.English, VOCABULARY.DifficultyShort_VeryEasy },
        { VOCABULARY.Difficulty_Easy.English, VOCABULARY.DifficultyShort_Easy },
        { VOCABULARY.Difficulty_EasyToIntermediate.English, VOCABULARY.DifficultyShort_EasyToIntermediate },
        { VOCABULARY.Difficulty_Intermediate.English, VOCABULARY.DifficultyShort_Intermediate },
        { VOCABULARY.Difficulty_IntermediateToAdvanced.English, VOCABULARY.DifficultyShort_IntermediateToAdvanced },
        { VOCABULARY.Difficulty_Advanced.English, VOCABULARY.DifficultyShort_Advanced },
        { VOCABULARY.Difficulty_UpperAdvanced.English, VOCABULARY.DifficultyShort_UpperAdvanced },
        { VOCABULARY.Difficulty_Progressive.English, VOCABULARY.DifficultyShort_Progressive },
    };

    /// <summary>
    /// Keyed by the English full arrangement name as sent by the server. The same English text
    /// under different instruments maps to a single entry per key, the first instrument's.
    /// </summary>
    public static Dictionary<string, VocabularyTerm> ArrangemenrShortNames = new Dictionary<string, VocabularyTerm>
    {
        { "Piano with orchestral accomp.", VOCABULARY.ArrangementShort_42_2_PianoWithOrchestralAccomp },
        { "Piano accompaniment", VOCABULARY.ArrangementShort_42_3_PianoAccompaniment },
        { "Piano four hands", VOCABULARY.ArrangementShort_42_4_PianoFourHands },
        { "Duet", VOCABULARY.ArrangementShort_42_7_Duet },
        { "Duet (2 pianos)", VOCABULARY.ArrangementShort_42_10_Duet2Pianos },
        { "Piano with Orchestral accompaniment or Solo piano", VOCABULARY.ArrangementShort_42_28_PianoWithOrchestralAccompanimentOrSoloPiano },
        { "Piano with nature sounds", VOCABULARY.ArrangementShort_42_29_PianoWithNatureSounds },
        { "Violin with orchestral accomp.", VOCABULARY.ArrangementShort_43_2_ViolinWithOrchestralAccomp },
        { "Violin with piano accompaniment", VOCABULARY.ArrangementShort_43_3_ViolinWithPianoAccompaniment },
        { "Duet (Violin-Piano)", VOCABULARY.ArrangementShort_43_7_DuetViolinPiano },
        { "Duet (2 violins)", VOCABULARY.ArrangementShort_43_10_Duet2Violins },
        { "Duet (Violin-Viola)", VOCABULARY.ArrangementShort_43_13_DuetViolinViola },
        { "Duet (Violin-Guitar)", VOCABULARY.ArrangementShort_43_21_DuetViolinGuitar },
        { "Duet (Violin-Harp)", VOCABULARY.ArrangementShort_43_31_DuetViolinHarp },
        { "Duet (Flute-Cello)", VOCABULARY.ArrangementShort_44_0_DuetFluteCello },
        { "Flute with orchestral accomp.", VOCABULARY.ArrangementShort_44_2_FluteWithOrchestralAccomp },
        { "Flute with piano accompaniment", VOCABULARY.ArrangementShort_44_3_FluteWithPianoAccompaniment },
        { "Duet (Flute-Piano)", VOCABULARY.ArrangementShort_44_7_DuetFlutePiano },
        { "Duet (2 flutes)", VOCABULARY.ArrangementShort_44_10_Duet2Flutes },
        { "Duet (Flute-Harp)", VOCABULARY.ArrangementShort_44_13_DuetFluteHarp },
        { "Oboe with orchestral accomp.", VOCABULARY.ArrangementShort_45_2_OboeWithOrchestralAccomp },
        { "Oboe with piano accompaniment", VOCABULARY.ArrangementShort_45_3_OboeWithPianoAccompaniment },
        { "Duet (Oboe-Piano)", VOCABULARY.ArrangementShort_45_7_DuetOboePiano },
        { "Trio", VOCABULARY.ArrangementShort_45_8_Trio },
        { "Duet (2 oboes)", VOCABULARY.ArrangementShort_45_10_Duet2Oboes },
        { "Duet (Oboe-Guitar)", VOCABULARY.ArrangementShort_45_21_DuetOboeGuitar },
        { "Clarinet with band accompaniment", VOCABULARY.ArrangementShort_46_0_ClarinetWithBandAccompaniment },
        { "Clarinet with orchestral accomp.", VOCABULARY.ArrangementShort_46_2_ClarinetWithOrchestralAccomp },
        { "Clarinet with piano accompaniment", VOCABULARY.ArrangementShort_46_3_ClarinetWithPianoAccompaniment },
        { "Duet (Clarinet-Piano)", VOCABULARY.ArrangementShort_46_7_DuetClarinetPiano },
        { "Duet (2 clarinets)", VOCABULARY.ArrangementShort_46_10_Duet2Clarinets },
        { "Septet", VOCABULARY.ArrangementShort_46_19_Septet },
        { "Duet (Clarinet-Guitar)", VOCABULARY.ArrangementShort_46_21_DuetClarinetGuitar },
        { "Harp with orchestral accomp.", VOCABULARY.ArrangementShort_93_2_HarpWithOrchestralAccomp },
        { "Harp with piano accompaniment", VOCABULARY.ArrangementShort_93_3_HarpWithPianoAccompaniment },
        { "Duet (Harp-Piano)", VOCABULARY.ArrangementShort_93_7_DuetHarpPiano },
        { "Duet (2 harps)", VOCABULARY.ArrangementShort_93_10_Duet2Harps },
        { "Duet (Harp-Flute)", VOCABULARY.ArrangementShort_93_36_DuetHarpFlute },
        { "Saxophone solo", VOCABULARY.ArrangementShort_97_1_SaxophoneSolo },
        { "Saxophone with orchestral accomp.", VOCABULARY.ArrangementShort_97_2_SaxophoneWithOrchestralAccomp },
        { "Saxophone with piano accompaniment", VOCABULARY.ArrangementShort_97_3_SaxophoneWithPianoAccompaniment },
        { "Duet (Saxophone-Piano)", VOCABULARY.ArrangementShort_97_7_DuetSaxophonePiano },
        { "Duet (2 sax)", VOCABULARY.ArrangementShort_97_10_Duet2Sax },
        { "Duet (Saxophone-Guitar)", VOCABULARY.ArrangementShort_97_21_DuetSaxophoneGuitar },
        { "Duet (Cello-Flute)", VOCABULARY.ArrangementShort_100_0_DuetCelloFlute },
        { "Cello with orchestral accomp.", VOCABULARY.ArrangementShort_100_2_CelloWithOrchestralAccomp },
        { "Cello with piano accompaniment", VOCABULARY.ArrangementShort_100_3_CelloWithPianoAccompaniment },
        { "Duet (Cello-Piano)", VOCABULARY.ArrangementShort_100_7_DuetCelloPiano },
        { "Duet (2 cellos)", VOCABULARY.ArrangementShort_100_10_Duet2Cellos },
        { "Duet (Cello-Guitar)", VOCABULARY.ArrangementShort_100_21_DuetCelloGuitar },
        { "Duet (Cello-Harp)", VOCABULARY.ArrangementShort_100_34_DuetCelloHarp },
        { "Duet (Cello-Viola)", VOCABULARY.ArrangementShort_100_35_DuetCelloViola },
        { "Melodic Guitar with Band/Orchestra", VOCABULARY.ArrangementShort_185_2_MelodicGuitarWithBandOrchestra },
        { "Guitar with piano accompaniment", VOCABULARY.ArrangementShort_185_3_GuitarWithPianoAccompaniment },
        { "Duet (Guitar-Piano)", VOCABULARY.ArrangementShort_185_7_DuetGuitarPiano },
        { "Duet (2 guitars)", VOCABULARY.ArrangementShort_185_10_Duet2Guitars },
        { "Accompaniment Guitar", VOCABULARY.ArrangementShort_185_14_AccompanimentGuitar },
        { "Lead Guitar", VOCABULARY.ArrangementShort_185_24_LeadGuitar },
        { "Duet (Guitar-Violin)", VOCABULARY.ArrangementShort_185_37_DuetGuitarViolin },
        { "Duet (Guitar-Flute)", VOCABULARY.ArrangementShort_185_38_DuetGuitarFlute },
        { "Duet (Guitar-Trumpet)", VOCABULARY.ArrangementShort_185_39_DuetGuitarTrumpet },
        { "Without accompaniment", VOCABULARY.ArrangementShort_191_1_WithoutAccompaniment },
        { "With orchestral accompaniment", VOCABULARY.ArrangementShort_191_2_WithOrchestralAccompaniment },
        { "With accompaniment (duet)", VOCABULARY.ArrangementShort_191_3_WithAccompanimentDuet },
        { "With piano accompaniment", VOCABULARY.ArrangementShort_191_5_WithPianoAccompaniment },
        { "Duet (2 singers)", VOCABULARY.ArrangementShort_191_10_Duet2Singers },
        { "With accompaniment piano + orchestra", VOCABULARY.ArrangementShort_191_12_WithAccompanimentPianoOrchestra },
        { "A cappella", VOCABULARY.ArrangementShort_191_16_ACappella },
        { "Trumpet with band accompaniment", VOCABULARY.ArrangementShort_198_0_TrumpetWithBandAccompaniment },
        { "Trumpet with orchestral accomp.", VOCABULARY.ArrangementShort_198_2_TrumpetWithOrchestralAccomp },
        { "Trumpet with piano accompaniment", VOCABULARY.ArrangementShort_198_3_TrumpetWithPianoAccompaniment },
        { "Duet (Trumpet-Piano)", VOCABULARY.ArrangementShort_198_7_DuetTrumpetPiano },
        { "Duet (2 trumpets)", VOCABULARY.ArrangementShort_198_10_Duet2Trumpets },
        { "Duet (Trumpet-Guitar)", VOCABULARY.ArrangementShort_198_21_DuetTrumpetGuitar },
        { "Trombone with orchestral accomp.", VOCABULARY.ArrangementShort_220_2_TromboneWithOrchestralAccomp },
        { "Trombone with piano accompaniment", VOCABULARY.ArrangementShort_220_3_TromboneWithPianoAccompaniment },
        { "Duet (Trombone-Piano)", VOCABULARY.ArrangementShort_220_7_DuetTrombonePiano },
        { "Duet (2 trombones)", VOCABULARY.ArrangementShort_220_10_Duet2Trombones },
        { "Viola with orchestral accompaniment", VOCABULARY.ArrangementShort_233_2_ViolaWithOrchestralAccompaniment },
        { "Viola with piano accompaniment", VOCABULARY.ArrangementShort_233_3_ViolaWithPianoAccompaniment },
        { "Duet (Viola-Piano)", VOCABULARY.ArrangementShort_233_7_DuetViolaPiano },
        { "Duet (2 violas)", VOCABULARY.ArrangementShort_233_10_Duet2Violas },
        { "Duet (Viola-Violin)", VOCABULARY.ArrangementShort_233_13_DuetViolaViolin },
        { "Duet (Viola-Guitar)", VOCABULARY.ArrangementShort_233_21_DuetViolaGuitar },
        { "Duet (Viola-Cello)", VOCABULARY.ArrangementShort_233_32_DuetViolaCello },
        { "Duet (Viola-Harp)", VOCABULARY.ArrangementShort_233_33_DuetViolaHarp },
        { "Drums with orchestral accompaniment", VOCABULARY.ArrangementShort_287_2_DrumsWithOrchestralAccompaniment },
        { "Bassoon with orchestral accompaniment", VOCABULARY.ArrangementShort_288_2_BassoonWithOrchestralAccompaniment },
        { "Bassoon with piano accompaniment", VOCABULARY.ArrangementShort_288_3_BassoonWithPianoAccompaniment },
        { "Duet (Bassoon-Piano)", VOCABULARY.ArrangementShort_288_7_DuetBassoonPiano },
        { "Duet (2 bassoons)", VOCABULARY.ArrangementShort_288_10_Duet2Bassoons },
        { "Tuba with orchestral accompaniment", VOCABULARY.ArrangementShort_289_2_TubaWithOrchestralAccompaniment },
        { "Tuba with piano accompaniment", VOCABULARY.ArrangementShort_289_3_TubaWithPianoAccompaniment },
        { "Duet (Tuba-Piano)", VOCABULARY.ArrangementShort_289_7_DuetTubaPiano },
        { "Duet (2 tubas)", VOCABULARY.ArrangementShort_289_10_Duet2Tubas },
        { "Double bass with orchestral accomp.", VOCABULARY.ArrangementShort_290_2_DoubleBassWithOrchestralAccomp },
        { "Double bass with piano accompaniment", VOCABULARY.ArrangementShort_290_3_DoubleBassWithPianoAccompaniment },
        { "Duet (Double bass-Piano)", VOCABULARY.ArrangementShort_290_7_DuetDoubleBassPiano },
        { "Duet (2 double basses)", VOCABULARY.ArrangementShort_290_10_Duet2DoubleBasses },
        { "French horn with orchestral accomp.", VOCABULARY.ArrangementShort_292_2_FrenchHornWithOrchestralAccomp },
        { "French horn with piano accompaniment", VOCABULARY.ArrangementShort_292_3_FrenchHornWithPianoAccompaniment },
        { "Duet (French horn-Piano)", VOCABULARY.ArrangementShort_292_7_DuetFrenchHornPiano },
        { "Duet (2 french horns)", VOCABULARY.ArrangementShort_292_10_Duet2FrenchHorns },
        { "Euphonium with orchestral accompaniment", VOCABULARY.ArrangementShort_293_2_EuphoniumWithOrchestralAccompaniment },
        { "Euphonium with piano accompaniment", VOCABULARY.ArrangementShort_293_3_EuphoniumWithPianoAccompaniment },
        { "Duet (Euphonium-Piano)", VOCABULARY.ArrangementShort_293_7_DuetEuphoniumPiano },
        { "Duet (2 euphoniums)", VOCABULARY.ArrangementShort_293_10_Duet2Euphoniums },
        { "Tenor horn with orchestral accompaniment", VOCABULARY.ArrangementShort_294_2_TenorHornWithOrchestralAccompaniment },
        { "Tenor horn with piano accompaniment", VOCABULARY.ArrangementShort_294_3_TenorHornWithPianoAccompaniment },
        { "Duet (Tenor horn-Piano)", VOCABULARY.ArrangementShort_294_7_DuetTenorHornPiano },
        { "Duet (2 tenor horns)", VOCABULARY.ArrangementShort_294_10_Duet2TenorHorns },
        { "Recorder with orchestral accomp.", VOCABULARY.ArrangementShort_295_2_RecorderWithOrchestralAccomp },
        { "Recorder with piano accompaniment", VOCABULARY.ArrangementShort_295_3_RecorderWithPianoAccompaniment },
        { "Duet (Recorder-Piano)", VOCABULARY.ArrangementShort_295_7_DuetRecorderPiano },
        { "Duet (2 recorders)", VOCABULARY.ArrangementShort_295_10_Duet2Recorders },
        { "Bass with Band accompaniment", VOCABULARY.ArrangementShort_297_2_BassWithBandAccompaniment },
        { "Large Ensemble", VOCABULARY.ArrangementShort_298_25_LargeEnsemble },
        { "Accordion with orchestral accomp.", VOCABULARY.ArrangementShort_299_2_AccordionWithOrchestralAccomp },
        { "Accordion with piano accompaniment", VOCABULARY.ArrangementShort_299_3_AccordionWithPianoAccompaniment },
        { "Duet (Accordion-Piano)", VOCABULARY.ArrangementShort_299_7_DuetAccordionPiano },
        { "Duet (2 accordions)", VOCABULARY.ArrangementShort_299_10_Duet2Accordions },
        { "Ukulele accompaniment", VOCABULARY.ArrangementShort_300_26_UkuleleAccompaniment },
    };

    /// <summary>
    /// Looks up the full name's English text. On a miss it returns a new term built from the full
    /// name, so callers always get a term to display. For example, a level the table does not know
    /// is shown in its full form.
    /// </summary>
    public static VocabularyTerm GetDifficultyShortName(VocabularyTerm difficultyFullName)
    {
        if (DifficultyLevelShortNames.ContainsKey(difficultyFullName.English))
        {
            return DifficultyLevelShortNames[difficultyFullName.English];
        }

        return new VocabularyTerm(difficultyFullName);
    }

    /// <summary>
    /// Same lookup-then-fallback as GetDifficultyShortName, against ArrangemenrShortNames. The key
    /// must match exactly, so "Duet (2 Flutes)" with a capital F misses and falls back to the full
    /// name.
    /// </summary>
    public static VocabularyTerm GetArrangementShortName(VocabularyTerm arrangementFullName)
    {
        if (ArrangemenrShortNames.ContainsKey(arrangementFullName.English))
        {
            return ArrangemenrShortNames[arrangementFullName.English];
        }

        return new VocabularyTerm(arrangementFullName);
    }

    /// <summary>
    /// Removes every occurrence of the localized bundle prefix followed by " - " from the localized
    /// song name. A title of the form "&lt;prefix&gt; - Scales" therefore becomes "Scales"; a title
    /// without the prefix is returned unchanged.
    /// </summary>
    public string GetMusicTheoryShortSongName()
    {
        return SongName.Get().Replace(VOCABULARY.BundleNameBeginning.Get() + " - ", "");
    }

    /// <summary>
    /// Wraps each string in a new VocabularyTerm and resolves DifficultyLevelId from the difficulty
    /// text. Both short names start empty, so their getters derive them until a factory assigns
    /// one. Bundle contents and discount are stored only when isBundle is true.
    /// </summary>
    public ShoppingItem(int songId, string priceCode, string imageURL, string songName, string composerName, string accompanimentName,
		string musicStyle, string difficultyLevel, string audioPreviewUrl, string scoreImageUrl, string credits, string instrument, bool isTrial, int partnership,
		bool purchased, bool isPartOfBundle, bool isBundle = false, List<BundleItemData> bundleItemsData = null, string discount = null, string information = "", int promotionDisc = 0, bool bySubscription = false) {
		// These go through the mirroring setters, but XML is still null at this point, so nothing
		// is written anywhere else.
		IsProductDownloaded = false;
		IsDownloadingNow = false;
		SongId = songId;
		PriceCode = priceCode;
		IsTrial = isTrial;
		ImageURL = imageURL;
		AudioPreviewUrl = audioPreviewUrl;
		ScoreImageUrl = scoreImageUrl;
		Information = information;
		Partnership = partnership;
        IsPartOfBundle = isPartOfBundle;
        _bySubscription = bySubscription;
        DownloadDate = "";
	    PromotionDiscount = promotionDisc;

		SongName = new VocabularyTerm(songName);
		ComposerName = new VocabularyTerm(composerName);
		AccompanimentName = new VocabularyTerm(accompanimentName);
		AccompanimentNameShort = new VocabularyTerm();
		MusicStyle = new VocabularyTerm(musicStyle);
		Credits = new VocabularyTerm(credits);
		DifficultyLevel = new VocabularyTerm(difficultyLevel);
        DifficultyLevelShort = new VocabularyTerm();
        // Must run after DifficultyLevel is assigned above, because the lookup reads that term.
        DifficultyLevelId = GetDifficultyLevelId(DifficultyLevel);
		Instrument = new VocabularyTerm(instrument);
		IsBundle = isBundle;
		// For a non-bundle item, BundleItemsData and Discount stay null even if arguments were
		// passed for them.
		if(IsBundle) {
			this.BundleItemsData = bundleItemsData;
			this.Discount = discount;
		}
	}

	/// <summary>
	/// Builds new terms from the given terms and sets each short name to a term built from its full
	/// name. Because those are non-empty, AccompanimentNameShort and DifficultyLevelShort read back
	/// as the full names rather than table entries. The folders argument must not be null.
	/// </summary>
	public ShoppingItem(int songId, string imageURL, VocabularyTerm songName, VocabularyTerm composerName, VocabularyTerm accompanimentName,
		VocabularyTerm musicStyle, VocabularyTerm difficultyLevel, string audioPreviewUrl, string scoreImageUrl, VocabularyTerm credits, VocabularyTerm instrument, bool isTrial, int pertnership, bool purchased, 
		List<ItemFolderData> folders, bool isBundle, List<BundleItemData> bundleItemsData, string discount, string information, int promotionDisc, bool bySubscription,
        string downloadDate) {
		IsProductDownloaded = false;
		IsDownloadingNow = false;
		SongId = songId;
		ImageURL = imageURL;
		AudioPreviewUrl = audioPreviewUrl;
		ScoreImageUrl = scoreImageUrl;
		SongName = new VocabularyTerm(songName);
		ComposerName = new VocabularyTerm(composerName);
		AccompanimentName = new VocabularyTerm(accompanimentName);
		AccompanimentNameShort = new VocabularyTerm(AccompanimentName);
		MusicStyle = new VocabularyTerm(musicStyle);
		Credits = new VocabularyTerm(credits);
		DifficultyLevel = new VocabularyTerm(difficultyLevel);
		DifficultyLevelShort = new VocabularyTerm(DifficultyLevel);
        DifficultyLevelId = GetDifficultyLevelId(DifficultyLevel);
		Instrument = new VocabularyTerm(instrument);
		IsTrial = isTrial;
		IsBundle = isBundle;
		Information = information;
		Partnership = pertnership;
		_bySubscription = bySubscription;
        _downloadDate = downloadDate;
        PromotionDiscount = promotionDisc;

		if (IsBundle)
		{
			BundleItemsData = bundleItemsData;
			Discount = discount;
		}

		// Folders resolves to the private list here, because this constructor never sets XML.
		foreach(ItemFolderData data in folders) {
			Folders.Add(data);
		}
	}

	/// <summary>
	/// Takes names, flags, download state and partnership from an XMLShoppingItem. Short names are
	/// copied only when the record has a non-empty value; otherwise the getters derive them.
	/// Partnership is parsed with int.Parse, so non-numeric text in the record throws.
	/// </summary>
	public ShoppingItem(XMLShoppingItem xmlShoppingItem, string audioPreviewUrl = "", string scoreImageUrl = "", 
		List<BundleItemData> bundleItemsData = null, string discount = null, string information = "", int promotionDisc = 0) {
		// XML must be assigned first. The setters below then write into the same record, and
		// RecordingsDatas, VideosDatas, Folders and ProtectionState read from it.
		XML = xmlShoppingItem;
		IsProductDownloaded = XML.IsProductDownloaded;
		IsDownloadingNow = XML.IsDownloadingNow;
		SongId = XML.SongId;
		ImageURL = XML.ImageAddress;
		AudioPreviewUrl = audioPreviewUrl;
		ScoreImageUrl = scoreImageUrl;
		SongName = XML.SongName;
		ComposerName = XML.ComposerName;
		AccompanimentName = XML.AccompanimentName;
		
		// An empty term stored in the XML record is treated like a missing one, so the getter's
		// table lookup takes over.
		if(XML.AccompanimentNameShort != null && !XML.AccompanimentNameShort.IsEmpty) {
			AccompanimentNameShort = XML.AccompanimentNameShort;
		} else {
			AccompanimentNameShort = new VocabularyTerm();
		}
		
		MusicStyle = XML.MusicStyle;
		Credits = XML.Credits;
		DifficultyLevel = XML.DifficultyLevel;

        if (XML.DifficultyLevelShort != null && !XML.DifficultyLevelShort.IsEmpty)
        {
            DifficultyLevelShort = XML.DifficultyLevelShort;
        }
        else
        {
            DifficultyLevelShort = new VocabularyTerm();
        }

        DifficultyLevelId = GetDifficultyLevelId(DifficultyLevel);
		Instrument = XML.Instrument;
		IsTrial = XML.IsTrial;
		// This path always marks the item as not a bundle, so the bundleItemsData and discount
		// arguments are not stored.
		IsBundle = false;
		Information = information;
		Partnership = int.Parse(XML.Partnership);
		_bySubscription = XML.BySubscription;
		_downloadDate = XML.DownloadDate;
        PromotionDiscount = promotionDisc;

		if (IsBundle) {
			BundleItemsData = bundleItemsData;
			Discount = discount;
		}
	}

	/// <summary>
	/// Uses the shop's current instrument from the settings as the fallback, for rows that carry no
	/// instrument id of their own.
	/// </summary>
	public static ShoppingItem FromIGetQuickSongs(JSONObject song) {
	    return FromIGetQuickSongs(song, BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
	}
	
	/// <summary>
	/// Reads a song row whose fields sit at fixed indexes: 0 id, 1 image URL, 2 song, 3 composer, 4
	/// arrangement, 5 style, 6 difficulty, 8 bundle flag, 9 price code, 10 publisher, 11 price, 12
	/// bundled ids, 15 details flag, 16 wishlist, and an optional 17 instrument id. It returns null
	/// only when the id isn't an integer; a short row or non-numeric publisher or price throws.
	/// </summary>
	public static ShoppingItem FromIGetQuickSongs(JSONObject song, int defaultInstrumentId) {
	    // get song id from list 0
        if(!Int32.TryParse(song.list[0].str, out int songId))
            return null;
        
        int instrumentId = defaultInstrumentId;
        
        // Index 17 is read only when the row has at least 18 entries. Its numeric value is rounded
        // to the nearest integer, so 42.0 becomes 42.
        if (song.list.Count > 17) {
            instrumentId = Mathf.RoundToInt(song.list[17].n);
        }
        
        // The localized instrument name is passed to the constructor, but the InstrumentId
        // assignment further down replaces Instrument with the converter's term.
        string instrumentName = InstrumentDataConverter.GetInstrumentName(instrumentId, VOCABULARY.GetCurrentLangCode());
        
        // get song & composer name from list
        string songName = song.list[2].str;
        string composerName = song.list[3].str;

        // retrieve accompaniment name from list
        JSONObject accompanimentObject = song.list[4];
        VocabularyTerm accompanimentName = new VocabularyTerm();
        VocabularyTerm accompanimentNameShort = new VocabularyTerm();

        // The arrangement arrives in one of three shapes. A plain string gets its short name from
        // the table. An array whose first element is a single-key object uses that object's first
        // value as the name. An object with at least three children holds id, name and short name
        // in order.
        if (accompanimentObject.IsString)
        {
            accompanimentName = new VocabularyTerm(accompanimentObject.str);
            accompanimentNameShort = GetArrangementShortName(accompanimentName);
        }
        else if( accompanimentObject.isContainer && accompanimentObject.list.Count > 0) {
            if (accompanimentObject.list[0].IsObject && accompanimentObject.list[0].keys.Count > 0) {
                // Int32.Parse throws if the key isn't numeric, so a malformed row fails here
                // rather than later.
                int accompanimentKey = Int32.Parse(accompanimentObject.list[0].keys[0]);
                accompanimentName = new VocabularyTerm(accompanimentObject.list[0].list[0].str); 
                accompanimentNameShort = GetArrangementShortName(new VocabularyTerm(accompanimentName)); 
            }
            else if (accompanimentObject.IsObject && accompanimentObject.list.Count >= 3)
            {
                // In this shape the server supplies the short name itself, so the table is
                // bypassed even when an entry exists.
                int index = Int32.Parse(accompanimentObject.list[0].str);
                accompanimentName = new VocabularyTerm(accompanimentObject.list[1].str);
                accompanimentNameShort = new VocabularyTerm(accompanimentObject.list[2].str);
            }
        }

        // get musicStyle
        string musictStyle = song.list[5].str;
        
        
        // retrieve difficulty object from list
        JSONObject difficultyObject = song.list[6];
        VocabularyTerm difficultyLevelName = new VocabularyTerm();
        VocabularyTerm difficultyLevelNameShort = new VocabularyTerm();
        int difficultyId = -1;
        
        // Difficulty uses the same three shapes as the arrangement. The two object shapes also
        // yield a numeric id, which is applied after construction.
        if (difficultyObject.IsString)
        {
            difficultyLevelName = new VocabularyTerm(difficultyObject.str);
            difficultyLevelNameShort = GetDifficultyShortName(difficultyLevelName);
        }
        else if( difficultyObject.isContainer && difficultyObject.list.Count > 0) {
            if (difficultyObject.list[0].IsObject && difficultyObject.list[0].keys.Count > 0) {
                difficultyId = Int32.Parse(difficultyObject.list[0].keys[0]);
                difficultyLevelName = new VocabularyTerm(difficultyObject.list[0].list[0].str); 
                difficultyLevelNameShort = GetDifficultyShortName(difficultyLevelName); 
            }
            else if (difficultyObject.IsObject && difficultyObject.list.Count >= 3)
            {
                difficultyId = Int32.Parse(difficultyObject.list[0].str);
                difficultyLevelName = new VocabularyTerm(difficultyObject.list[1].str);
                difficultyLevelNameShort = new VocabularyTerm(difficultyObject.list[2].str);
            }
        }
        
        // retrieve partner from list
        int partnershipName = Int32.Parse(song.list[10].str);

        // retrieve bundle flag from list
        bool isBundle = song.list[8].b;
        bool isBand = false;
        // Band items are forced to have no details further down, whatever the details flag at
        // index 15 says.
        if (instrumentId == InstrumentDataConverter.BandID)
        {
            isBand = true;
        }

        // get image url from list
        string previewUrl = song.list[1].str;
        // no active download id
        int downloadId = -1;
        // get price from list
        int price = 
            AccessManager.Instance.Subscription.IsSubscriptionActive 
                ? 0 
                : Int32.Parse(song.list[11].str);
        // get price code from list
        string priceCode = AccessManager.Instance.Subscription.IsSubscriptionActive 
            ? "0" 
            : song.list[9].str;

        // A bundle row with an empty id list still gets a single placeholder entry with id -1, so
        // BundleItemsData is never empty for a bundle built here.
        List<BundleItemData> bundleItemsData = new List<BundleItemData>();
        // if is bundle - , get bundled id's size
        if (isBundle) {
            foreach (JSONObject subData in song.list[12].list) {
                bundleItemsData.Add(new BundleItemData(int.Parse(subData.str), "", "", "", "", ""));
            }

            if (song.list[12].list.Count == 0) {
                bundleItemsData.Add(new BundleItemData(-1, "", "", "", "", ""));
            }
        }

        string durationStr = "0";
        bool hasDetails = false;
        // get duration from list
        durationStr = song.list[13].str;
        if (durationStr == "-1" || song.list[13].str == null) {
            durationStr = "45";
        }

        // The sub-instrument id defaults to 0 when the key is absent. Only a positive id on an
        // instrument that has sub-instruments switches the tag label to the sub-instrument's full
        // name.
        int instrumentSubRootId = JsonExtensions.GetIntByKey(song, "sub_instrument_id", 0);
        var instrumentSubRootFullName = instrumentName;
        hasDetails = song.list[15].b;
        if (InstrumentDataConverter.InstrumentHasSubInstrument(instrumentId, true) && instrumentSubRootId > 0)
        {
            instrumentSubRootFullName = InstrumentDataConverter.GetSubInstrumentFullName(instrumentId, instrumentSubRootId); 
        }
        if (isBand)
        {
            hasDetails = false;
        }

        var isInWishlist = song.list[16].b;
        
        // While a subscription is active, price was set to 0 and the price code to "0" above, so
        // IsFree reads true. The image URL from index 1 fills the imageURL slot.
        ShoppingItem shoppingItem = new ShoppingItem(songId, priceCode, previewUrl, songName, composerName, accompanimentName.Get(),
            musictStyle, difficultyLevelName.Get(), "", "",
            "", instrumentName, false, partnershipName, false,
            hasDetails, isBundle, bundleItemsData, priceCode, "", price, false);
        
        // A server id replaces the constructor's name-based lookup only when one was parsed;
        // otherwise the value from GetDifficultyLevelId stands.
        if (difficultyId >= 0)
        {
            shoppingItem.DifficultyLevelId = difficultyId;
        }
        
        // Assigning a possibly empty term is harmless: an empty short name makes the getter fall
        // back to the table lookup on each read.
        shoppingItem.DifficultyLevelShort = difficultyLevelNameShort;
        shoppingItem.AccompanimentNameShort = accompanimentNameShort;

        shoppingItem.IsInWishlist = isInWishlist;
        shoppingItem.DownloadId = downloadId;
        // The setter replaces Instrument with the converter's name term for this id, overriding
        // the localized name given to the constructor.
        shoppingItem.InstrumentId = instrumentId;

        shoppingItem.MasterInstrumentsTagId = instrumentId;
        shoppingItem.MasterInstrumentsTagSubId = instrumentSubRootId;
        shoppingItem.MasterInstrumentsTagLabel = instrumentSubRootFullName;

        return shoppingItem;
    }
	
    /// <summary>
    /// Reads a masterpiece row with positional fields (0 masterpiece id, 1 song, 2 composer, 3
    /// image, 5 levels, 6 arrangement data, 8 arrangement count) and optional named fields song_id,
    /// is_bundle, selected_score, free, publishers and instruments. When there are several levels,
    /// instruments or arrangements, the labels become formatted counts instead of names.
    /// </summary>
    public static ShoppingItem FromIQuickMasterpiece(JSONObject masterpiece, string instrumentId = "")
    {
        string masterpieceId =  masterpiece.list[0].str;
        string songName = masterpiece.list[1].str;
        string composerName = masterpiece.list[2].str;
        string imageUrl = masterpiece.list[3].str;
        var subInstruments = masterpiece.list[4].list.Select(x => x.str).ToArray();
        JSONObject levels = masterpiece.list[5];
        JSONObject musStyles = masterpiece.list[6];
        var features = masterpiece.list[7].list.Select(x => x.str).ToArray();
        var arrangementCount = Mathf.FloorToInt(masterpiece.list[8].n);
        
        // Without song_id the item keeps -1 as its song id, and IsMasterpiece then depends on
        // MasterpieceId alone.
        int songId = masterpiece.HasField("song_id") ? Int32.Parse(masterpiece["song_id"].str) : -1;
        bool isBundle =  masterpiece.HasField("is_bundle") && masterpiece["is_bundle"].b;
        int preselectedScore = -1;
        if (masterpiece.HasField("selected_score"))
        {
            // When selected_score is present but not numeric, TryParse leaves 0, not -1.
            Int32.TryParse(masterpiece["selected_score"].str, out preselectedScore);
        }
        var isFree = masterpiece.HasField("free") && masterpiece["free"].b;

        JSONObject partnersObject = masterpiece.GetChildByKey("publishers");
        int partner = 0;
        if (partnersObject is not null)
        {
            // Partner starts as the first publisher's id, or 0 when the publishers key is absent.
            partner = partnersObject.GetIntByIndex(0, partner);
        }

        // When the first publisher is not whitelisted, the first whitelisted one in the array
        // wins. For publishers whose first values are 20 then 8, partner ends as 8. If none is
        // whitelisted, the first publisher's id is kept.
        if (partner > 0 && !PartnersWhiteList.Contains(partner) && partnersObject.IsArray)
        {
            foreach (var pub in partnersObject.list)
            {
                var pubId = pub.GetInt(0);
                if (PartnersWhiteList.Contains(pubId))
                {
                    partner = pubId;
                    break;
                }
            }
        }
        
        int masterInstrumentsTagId = -1;
        var instrumentsData = masterpiece.GetChildByKey("instruments");
        string masterInstrumentsTagLabel = "";
        var masterInstrumentsTagSubId = 0;
        if (instrumentsData is not null)
        {
            // Only a single instrument gives a specific tag id and label. Several instruments fall
            // through to the count label below.
            if (instrumentsData.list.Count == 1)
            {
                var instruments = instrumentsData.GetChildByIndex(0);
                if (instruments != null)
                {
                    // The instrument id is the first key of the instruments object; the second
                    // argument is the value used when that key can't be read as an int.
                    masterInstrumentsTagId = instrumentsData.GetIntKeyByIndex(0, 42);
                    if (instruments.list.Count == 1)
                    {
                        masterInstrumentsTagSubId = instruments.GetIntByIndex(0, 0);
                        // With exactly one sub-instrument, the label prefers the sub-instrument's
                        // full name and falls back to its short name when the full name is blank.
                        if (InstrumentDataConverter.TryGetSubInstrumentData(out var subInstrumentData, masterInstrumentsTagId, masterInstrumentsTagSubId, true))
                        {
                            masterInstrumentsTagLabel = subInstrumentData.FullName.Get();
                            
                            if (string.IsNullOrWhiteSpace(masterInstrumentsTagLabel))
                            {
                                masterInstrumentsTagLabel = subInstrumentData.ShortName.Get();
                            }
                        }
                    }

                    // When no sub-instrument label was found, the label falls back to the main
                    // instrument's name.
                    if (string.IsNullOrWhiteSpace(masterInstrumentsTagLabel))
                    {
                        masterInstrumentsTagLabel = InstrumentDataConverter.GetInstrumentData(masterInstrumentsTagId).Name.Get();
                    }
                }
            }
            
            // Reached with several instruments, or when every lookup gave blank text. With three
            // instruments, the SubInstrumentCount pattern is formatted with 3.
            if (string.IsNullOrWhiteSpace(masterInstrumentsTagLabel))
            {
                var numSubInstruments = instrumentsData.list.Count;
                masterInstrumentsTagLabel = string.Format(VOCABULARY.SubInstrumentCount.Get(), numSubInstruments);
            }
        }

        VocabularyTerm accompanimentName = new VocabularyTerm();
        VocabularyTerm accompanimentNameShort = new VocabularyTerm();
        // A single arrangement is named from index 6 using the same shapes as FromIGetQuickSongs,
        // plus an array of strings. More than one arrangement is shown as a count.
        if (arrangementCount <= 1)
        {
            if (musStyles.IsString)
            {
                accompanimentName = new VocabularyTerm(musStyles.str);
            }
            else if (musStyles.isContainer && musStyles.list.Count > 0)
            {
                if (musStyles.list[0].IsString)
                {
                    accompanimentName = new VocabularyTerm(musStyles.list[0].str);
                }
                else if (musStyles.IsArray && musStyles.list.Count > 0)
                {
                    // The single-key object form gives only a name. The form with three or more
                    // children below also gives a short name.
                    if (musStyles.list[0].IsObject && musStyles.list[0].keys.Count == 1)
                    {
                        var index = Int32.Parse(musStyles.list[0].keys[0]);
                        accompanimentName = new VocabularyTerm(musStyles.list[0].list[0].str);
                    }
                    else if (musStyles.list[0].IsObject && musStyles.list[0].list.Count >= 3)
                    {
                        var index = Int32.Parse(musStyles.list[0].list[0].str);
                        accompanimentName = new VocabularyTerm(musStyles.list[0].list[1].str);
                        accompanimentNameShort = new VocabularyTerm(musStyles.list[0].list[2].str);
                    }
                }
            }
        }
        else
        {
            // With an arrangementCount of 4, the ArrangementCount pattern is formatted with 4, and
            // the short name stays empty.
            accompanimentName = new VocabularyTerm(string.Format(VOCABULARY.ArrangementCount.Get(), arrangementCount));
        }

        // -2 is kept when there are several levels. With exactly one level, a non-numeric id makes
        // TryParse set 0 instead.
        int difficultyId = -2;
        VocabularyTerm difficultyLevelName = new VocabularyTerm();
        VocabularyTerm difficultyLevelNameShort = new VocabularyTerm();
        if (levels.list.Count == 1)
        {
            Int32.TryParse(levels.list[0].list[0].str, out difficultyId);
            difficultyLevelName = new VocabularyTerm(levels.list[0].list[1].str);
            difficultyLevelNameShort = new VocabularyTerm(levels.list[0].list[2].str);
        }
        else
        {
            // With several levels, the name becomes the LevelCount pattern formatted with the
            // number of levels, and the short name stays empty.
            difficultyLevelName = new VocabularyTerm(string.Format(VOCABULARY.LevelCount.Get(), levels.list.Count));
        }

        // An empty instrumentId argument falls back to the shop setting. int.Parse below throws if
        // a non-numeric id is passed.
        if (string.IsNullOrWhiteSpace(instrumentId))
        {
            instrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId().ToString();
        }

        var masterInstrumentsTagIdCurrentInstrument = int.Parse(instrumentId);
        var masterpieceInstrumentName =
            InstrumentDataConverter.GetInstrumentName(masterInstrumentsTagIdCurrentInstrument,
                VOCABULARY.GetCurrentLangCode());

        // The current instrument fills the tag id and label only when the instruments data gave no
        // usable value.
        if (masterInstrumentsTagId <= 0)
        {
            masterInstrumentsTagId = masterInstrumentsTagIdCurrentInstrument;
        }
        if (String.IsNullOrWhiteSpace(masterInstrumentsTagLabel))
        {
            masterInstrumentsTagLabel = masterpieceInstrumentName;
        }

        // Price code "0" marks a free masterpiece and "-1" a paid one. The object initializer runs
        // after the constructor, so its DifficultyLevelId overrides the constructor's name lookup,
        // leaving -2 when there are several levels.
        return new ShoppingItem(songId, isFree ? "0" : "-1", imageUrl, songName, composerName, accompanimentName.Get(), "", difficultyLevelName.Get(),
            "", "", "", masterpieceInstrumentName,  false, partner, false, false, isBundle)
        {
            MasterpieceId = int.Parse(masterpieceId),
            PreselectedScoreId = preselectedScore,
            AccompanimentNameShort = accompanimentNameShort,
            MasterInstrumentsTagLabel = masterInstrumentsTagLabel,
            MasterInstrumentsTagId = masterInstrumentsTagId,
            MasterInstrumentsTagSubId = masterInstrumentsTagSubId,
            DifficultyLevelId =  difficultyId,
            DifficultyLevelShort = difficultyLevelNameShort
        };
    }

	/// <summary>
	/// Reads a full song row by fixed indexes 0 to 26 (URLs, names, styles, instruments,
	/// arrangement, price, bundle data, publisher, credits, information, features, duration, key,
	/// range, tags, wishlist), plus the named field instrument_id. Every Int32.Parse call here
	/// throws on malformed text.
	/// </summary>
	public static ShoppingItem FromMasterChildren(JSONObject song)
	{
		string songId = song.list[0].str;
		string imageUrl = song.list[1].str;
		string audioPreviewUrl = song.list[2].str;
		string scoreImageUrl = song.list[3].str;
		string songName = song.list[4].str;
		string composerName = song.list[5].str;
		// Each style entry's first value is joined with ", ", so two styles come out as "Baroque,
		// Classical".
		string musicStyles = string.Join(", ",(from j in song.list[6].list select j.list[0].str).ToArray());
        var instrumentsJson = song.list[8];
		string accompanimentName = song.list[9].str;
		string duration = song.list[11].str;
		string priceStr = song.list[12].str;
		bool isBundle = song.list[13].b;
		string priceCodeStr = song.list[14].str;
		bool hasDetailsFlag = song.list[15].b;
		// The bundled ids are parsed even for non-bundle rows, so a non-numeric entry throws
		// either way.
		int[] bundledIds = (from j in song.list[16].list select Int32.Parse(j.str)).ToArray();

		List<BundleItemData> bundleItemsData = new List<BundleItemData>();
		if(isBundle) {
			foreach(int bundledId in bundledIds) {
				bundleItemsData.Add(new BundleItemData(bundledId, "", "", "", "", ""));
			}

			// A bundle with no ids gets a single -1 placeholder, the same as in
			// FromIGetQuickSongs.
			if (bundleItemsData.Count == 0)
			{
				bundleItemsData.Add(new BundleItemData(-1, "", "", "", "", ""));	
			}
		}

		string partnershipStr = song.list[17].str;
		string credits = song.list[18].str;
		string information = song.list[19].str;
		string featuresStr = song.list[20].str;
		string durationValue = song.list[21].str;
		string key = song.list[22].str;
		string range = song.list[23].str;
		string keyRange = song.list[24].str;
		JSONObject tagsJo = song.list[25];
		List<KeyValuePair<string, string>> tags = new List<KeyValuePair<string, string>>();
		// Index 25 is an object whose keys and values are paired by position into Tags.
		for (int i = 0; i < tagsJo.list.Count; i++)
		{
			tags.Add(new KeyValuePair<string, string>(tagsJo.keys[i], tagsJo.list[i].str));
		}
		bool inWishlist = song.list[26].b;
		// Reading index 27 makes a row shorter than 28 entries throw here.
		_ = song.list[27].n;
		// instrument_id falls back to the given default when absent.
		var instrumentIdStr = JsonExtensions.GetIntByKey(song, "instrument_id", 42);

		var subInstrumentsLabels = new List<string>();
		var bandInstruments = new List<string>();
		var subInstrumentsId = new List<int>();
		// An instruments entry is one of three shapes: an object with one key (the key is the id,
		// the value is the label); an object with more keys (id, label, and a third value when
		// present); or a bare string that adds only a label. Because of the string form, the id
		// list can be shorter than the label list.
		foreach (JSONObject o in instrumentsJson.list) {
			if (o.IsObject)
			{
				if (o.keys.Count == 1)
				{
					subInstrumentsId.Add(Int32.Parse(o.keys[0]));
					subInstrumentsLabels.Add(o.list[0].str);
				}
				else if (o.keys.Count > 1)
				{
					subInstrumentsId.Add(Int32.Parse(o.list[0].str));
					subInstrumentsLabels.Add(o.list[1].str);
					if (o.keys.Count > 2)
					{
						bandInstruments.Add(o.list[2].str);
					}
				}
			}
			else if (o.IsString)
			{
				subInstrumentsLabels.Add(o.str);
			}
		}

		// The labels are joined, so ids 1 and 2 labelled "Violin" and "Viola" give "Violin,
		// Viola".
		var instrument = string.Join(", ", subInstrumentsLabels);
		var instrumentIdCurrentInstrument = instrumentIdStr;
		var masterpieceInstrumentName =
			InstrumentDataConverter.GetInstrumentName(instrumentIdCurrentInstrument, VOCABULARY.GetCurrentLangCode());
		var isBand = instrumentIdCurrentInstrument == InstrumentDataConverter.BandID;

		int price = AccessManager.Instance.Subscription.IsSubscriptionActive ? 0 : Int32.Parse(priceStr);
		string priceCode = AccessManager.Instance.Subscription.IsSubscriptionActive ? "0" : priceCodeStr;
		string durationStr = string.IsNullOrWhiteSpace(duration) || duration == "-1" ? "45" : duration;
		// Band instruments never get the details flag, whatever index 15 says.
		bool hasDetails = isBand ? false : hasDetailsFlag; //force all band to have details false
	    int partnership = -1;
		// If the publisher text isn't numeric, TryParse sets 0, replacing the -1 it started with.
		Int32.TryParse(partnershipStr, out partnership);

		// The joined instrument labels are passed in the difficultyLevel position, so
		// DifficultyLevel holds that text and the constructor's id lookup runs on it.
		ShoppingItem shoppingItem = new ShoppingItem(int.Parse(songId), priceCode, imageUrl, songName, composerName, accompanimentName, musicStyles,
			instrument, audioPreviewUrl, scoreImageUrl, credits, masterpieceInstrumentName, false, partnership,
			false, hasDetails, isBundle, bundleItemsData, priceCode, information, price, false)
		{
            IsInWishlist = inWishlist,
			Features = new List<int>(),
			Tags = tags
		};
		// The first parsed sub-instrument id, when 0 or more, is stored as DifficultyLevelId.
		if (subInstrumentsId.Count > 0 && subInstrumentsId[0] >= 0)
		{
			shoppingItem.DifficultyLevelId = subInstrumentsId[0];
		}
		// Features come as "|"-separated integers, so "3|7" gives [3, 7]. An empty string keeps
		// the empty list, and a non-numeric part throws.
		if (!String.IsNullOrEmpty(featuresStr))
		{
			var keys = featuresStr.Split('|');
			List<int> inidcators = new List<int>();
			for (int i = 0; i < keys.Length; i++)
			{
				inidcators.Add(Int32.Parse(keys[i]));
			}
			shoppingItem.Features = inidcators;
		}

        // Duration is taken from index 21 only when it parses as an integer; otherwise it stays 0.
        if (Int32.TryParse(durationValue, out int tempDuration))
        {
            shoppingItem.Duration = tempDuration;
        }
		shoppingItem.Key = key;
		shoppingItem.Range = range;
		shoppingItem.KeyRange = keyRange;
		// Set last, HasDetails ends up true for every non-bundle row and false for every bundle,
		// whatever the flags read earlier.
		shoppingItem.HasDetails = !isBundle;
		
		return shoppingItem;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the lists, terms and XML record stay shared with
	/// the original. The UI links are cleared so the clone can't drive the original's views.
	/// </summary>
	public ShoppingItem Clone()
	{
		var clone = (ShoppingItem)this.MemberwiseClone();
		clone.ShoppingItemBeh = null;
		clone.CabinetItemBeh = null;
		clone.MusicTheoryBundleBehaviour = null;
		return clone;
	}

	/// <summary>
	/// Fills the detail fields from a second response whose layout depends on whether the item is a
	/// band. Both layouts use 0 for preview, 1 for score and 2 for credits. A band uses 3 for
	/// information, 4 for features, 5 for bundle items and 7 for tags; other items use 3 for bundle
	/// items, 4 for information, 5 for features, 6 to 9 for duration, key, range and key range, and
	/// 10 for tags.
	/// </summary>
	public void ParseDetails(JSONObject jo) {
	    // The band check uses the localized Get() text, unlike the IsBand property, which uses the
	    // English text.
	    bool isBand = InstrumentDataConverter.GetInstrumentId(this.Instrument.Get()) == InstrumentDataConverter.BandID;
		AudioPreviewUrl = jo.list[0].str;
		ScoreImageUrl = jo.list[1].str;
		// Any credits value that is not a string, such as null or a number, becomes empty credits.
		string tempCredits = jo.list[2].type == JSONObject.Type.STRING ? jo.list[2].str : "";
        Credits = new VocabularyTerm(tempCredits);
        Information = jo.list[isBand ? 3 : 4].str;
		Features = new List<int>();
		var indicatorsIndex = isBand ? 4 : 5;
        // The features entry is optional: when the list is too short or the string is empty,
        // Features stays an empty list.
        if (jo.list.Count > indicatorsIndex && !String.IsNullOrEmpty(jo.list[indicatorsIndex].str))
        {
	        var keys = jo.list[indicatorsIndex].str.Split('|');
	        List<int> inidcators = new List<int>();
	        for (int i = 0; i < keys.Length; i++)
	        {
		        inidcators.Add(Int32.Parse(keys[i]));
	        }
	        Features = inidcators;
        }

		int tagsIndex = isBand ? 7 : 10;
		var tags = new List<KeyValuePair<string, string>>();
		for (int i = 0; i < jo.list[tagsIndex].list.Count; i++)
		{
			tags.Add(new KeyValuePair<string, string>(jo.list[tagsIndex].keys[i], jo.list[tagsIndex].list[i].str));
		}
		Tags = tags;

		// BundleItemsData is replaced on every call. A non-bundle item ends with an empty list
		// instead of null.
		List<BundleItemData> subInstruments = new List<BundleItemData>();
		if (isBand)
		{
			if(IsBundle) {
				// Each bundle entry holds six positional values; the first is parsed as the item
				// id and the other five are passed on as text.
				foreach(JSONObject bundleData in jo.list[5].list) {
					subInstruments.Add(new BundleItemData(int.Parse(bundleData.list[0].str), bundleData.list[1].str, 
						bundleData.list[2].str, bundleData.list[3].str, bundleData.list[4].str, bundleData.list[5].str));
				}
			}			
		}
		else
		{
			if(IsBundle) {
				foreach(JSONObject bundleData in jo.list[3].list) {
					subInstruments.Add(new BundleItemData(int.Parse(bundleData.list[0].str), bundleData.list[1].str, 
						bundleData.list[2].str, bundleData.list[3].str, bundleData.list[4].str, bundleData.list[5].str));
				}
			}
			

			// Duration is optional here, and it is overwritten only when the text parses as a
			// float.
			if (jo.list.Count > 6) {
				float duration;
				if (float.TryParse(jo.list[6].str, out duration))
				{
					Duration = duration;
				}
			}

			if (jo.list.Count > 7)
			{
			    Key = jo.list[7].str;
				// Commas in the range become " - ", so "C4,G5" is shown as "C4 - G5".
				Range = jo.list[8].str.Replace(",", " - ");
			}

			if (jo.list.Count > 9)
			{
				KeyRange = jo.list[9].str;
			}
		}

		BundleItemsData = subInstruments;

		// HasDetails is set last, after every field above has been read, so an exception partway
		// through leaves it unchanged.
		HasDetails = true;
	}

	public int CompareTo(ShoppingItem compareShoppingItem)
	{
		// When this or the other item lacks either name, the result is 1 and this item sorts after
		// the other.
		if (compareShoppingItem == null || compareShoppingItem.ComposerName == null || ComposerName == null || SongName == null || compareShoppingItem.SongName == null)
			return 1;
		// Composer and song names are joined with no separator, so composer "Bach" with song "Air"
		// compares as "BachAir". string.CompareTo compares using the current culture.
		string thisName = ComposerName.Get() + SongName.Get();
		return thisName.CompareTo(compareShoppingItem.ComposerName.Get() + compareShoppingItem.SongName.Get());
	}

	public void OnDowloadCompleted(Texture2D t) {
		// A null texture resets the bundle cover state to 0 and passes null to the shop view,
		// leaving the cabinet view untouched.
		if (t == null) {
			if (MusicTheoryBundleBehaviour != null) {
				MusicTheoryBundleBehaviour.BundleCoverLoadingState = 0;
			}
			if (ShoppingItemBeh != null) {
				ShoppingItemBeh.SetTexture(t);
			}
			return;
		}

		try {
			if (ShoppingItemBeh != null) {
				ShoppingItemBeh.SetTexture(t);
				if (ShoppingItemBeh.Preloader != null) {
					ShoppingItemBeh.Preloader.FadeOutAndDisable();
				}
			}

			// Image is stored only when a cabinet view is linked, so GetImage can return null
			// after a successful load that went only to the shop view.
			if (CabinetItemBeh != null) {
				Image = t;
				CabinetItemBeh.SetTexture(Image);
			}
			if (MusicTheoryBundleBehaviour != null) {
				MusicTheoryBundleBehaviour.SetTexture(t);
				// State 2 is set only after the bundle view has taken the texture; any exception
				// in this block leads to the catch, which sets state 0 instead.
				MusicTheoryBundleBehaviour.BundleCoverLoadingState = 2;
			}
		}
		catch (Exception ex) {
			// The exception is logged and the texture is dropped; only the bundle view's state is
			// reset.
			Debug.Log($"ERROR WITH DownloadHandlerTexture.GetContent: {ex}");
			
			if (MusicTheoryBundleBehaviour != null) {
				MusicTheoryBundleBehaviour.BundleCoverLoadingState = 0;
			}
		}
	}

	/// <summary>
	/// Reloads the cabinet cover from ImageURL through the shared loader, and does nothing unless a
	/// cabinet view and its image component are present.
	/// </summary>
	public void UpdateTexture() {
		if (CabinetItemBeh != null && CabinetItemBeh.Image != null) {
			BasicObjects.Instance.CoverImageLoader.SetRawImageTexture(CabinetItemBeh.Image, ImageURL);
		}
	}

	/// <summary>
	/// Passes the current DownloadId, which is -1 when no download was ever started for this item.
	/// </summary>
	public void StopDownload() {
		PersistentSingletonPrefab<DownloadManager>.Instance.StopDownload(DownloadId);
	}

	public Texture2D GetImage() {
		return Image;
	}

	/// <summary>
	/// Folder membership lives only in the XML record, so without XML adding is silently skipped,
	/// even though the Folders property still returns the private list.
	/// </summary>
	public void AddToFolder(string folderName, int positionInFolder) {
		 XML?.AddToFolder(folderName, positionInFolder);
	}

	/// <summary>
	/// Returns null when no XML record is attached, the same result a caller would see when nothing
	/// was removed.
	/// </summary>
	public ItemFolderData RemoveFromFolder(string folderName) {
		if(XML != null) {
			return XML.RemoveFromFolder(folderName);
		} 
		return null;
	}

	public bool CheckIfInFolder(string folderName) {
		return XML != null && XML.CheckIfInFolder(folderName);
	}

	/// <summary>
	/// -1 means no XML record is attached; otherwise the result comes from the XML record.
	/// </summary>
	public int GetIndexInFolder(string folderName) {
		if(XML != null) {
			return XML.GetIndexInFolder(folderName);
		}
		return -1;
	}
}
