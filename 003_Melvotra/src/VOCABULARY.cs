public static partial class VOCABULARY
{
    /// <summary>
    /// Starts false at type initialization. A static bool would be false anyway, so the initializer
    /// only spells out the starting state. Being private and static, it is a single flag for the
    /// whole process, shared by every thread and every caller. Setting it once changes what every
    /// later reader inside VOCABULARY sees.
    /// </summary>
    static bool Initialized = false;
    /// <summary>
    /// Has no initializer, so until it is assigned it holds default(LANGUAGE_CODE). Any read before
    /// the first assignment gets that default rather than a chosen language. Being private, only
    /// members of VOCABULARY, across all of its partial parts, can read or replace it.
    /// </summary>
    static LANGUAGE_CODE CurrentLanguage;

    /// <summary>
    /// Every public term below is a static field without readonly. All callers share one slot per
    /// term, any code can overwrite it, and a read returns whatever was stored last. Only eight
    /// terms carry an initializer in this file: PlayingSince, TeachingSince and the six WebPage
    /// links. Every other term holds the default VocabularyTerm value (null if VocabularyTerm is a
    /// class) until a value is stored, so reading one too early yields that default instead of
    /// text.
    /// </summary>
    public static VocabularyTerm NetworkError;
    public static VocabularyTerm NoInternetMsg;
    public static VocabularyTerm RestoringPurchasesTitle;
    public static VocabularyTerm RestoringPurchasesMsg;
    public static VocabularyTerm PleaseWaitTitle;
    public static VocabularyTerm PleaseWaitCantRestorePurchasesMsg;
    public static VocabularyTerm PullUpToLoadMore;
    public static VocabularyTerm Downloading;
    /// <summary>
    /// NoInternetConnection and NoInternetMsg above are two independent slots, even though their
    /// names overlap. Downloading here and Download further down are likewise separate. Each must
    /// be assigned on its own, and renaming one breaks only references to that exact identifier.
    /// </summary>
    public static VocabularyTerm NoInternetConnection;
    /// <summary>
    /// All is its own field and shares no storage with AllInstruments, AllInstrumentsOption,
    /// AllSubInstrumentsShortText or per-family fields such as AllSax. C# resolves each by its full
    /// identifier, so a reference to All never reaches any of them.
    /// </summary>
    public static VocabularyTerm All;

    public static VocabularyTerm Loading;

    /// <summary>
    /// Score and the plural Scores further down are two distinct fields. So are NoScores,
    /// TotalScores and the three score-count fields. Assigning one leaves the others holding
    /// whatever they held before.
    /// </summary>
    public static VocabularyTerm Score;
    public static VocabularyTerm Accompaniment;


    /// <summary>
    /// C# identifiers are case-sensitive, so references must spell bpm in lower case exactly as
    /// declared. A spelling with a capital letter would not compile against this field.
    /// </summary>
    public static VocabularyTerm bpm;
    public static VocabularyTerm Tempo;
    public static VocabularyTerm Play;
    public static VocabularyTerm Rec;
    public static VocabularyTerm Loop;
    public static VocabularyTerm Cursor;
    public static VocabularyTerm Metronome;

    public static VocabularyTerm CreateScore;
    public static VocabularyTerm EditScore;

    public static VocabularyTerm Print;


    public static VocabularyTerm Guide;

    public static VocabularyTerm WithoutAnnotations;

    public static VocabularyTerm NoAccompaniment;
    public static VocabularyTerm ChooseAudio;

    public static VocabularyTerm SureChangeLevel;
    public static VocabularyTerm SureDeleteScore;

    /// <summary>
    /// Cancel is a general field. RateCancel and NotificationCancel further down are separate
    /// slots, so replacing Cancel leaves both of them unchanged.
    /// </summary>
    public static VocabularyTerm Cancel;
    public static VocabularyTerm DeleteUpperCase;



    public static VocabularyTerm NewScore;
    public static VocabularyTerm ScoreName;
    public static VocabularyTerm FindScore;
    public static VocabularyTerm ThanksChoosingName;

    public static VocabularyTerm Close;

    public static VocabularyTerm Save;

    public static VocabularyTerm CreatingScore;

    public static VocabularyTerm LoopInstructions;


    public static VocabularyTerm RecordInLibrary;
    public static VocabularyTerm RecordTitle;

    public static VocabularyTerm NoMicrophone;
    public static VocabularyTerm EnterText;
    public static VocabularyTerm Preview;
    public static VocabularyTerm Pause;

    public static VocabularyTerm ChangeLevel;
    public static VocabularyTerm SoundedAccompaniments;
    public static VocabularyTerm Scores;

    /// <summary>
    /// Yes and No are a general pair. AutoSynchLoadMoreYes and AutoSynchLoadMoreNo further down are
    /// independent fields, so readers of those keep their own values even after Yes or No is
    /// replaced.
    /// </summary>
    public static VocabularyTerm Yes;
    public static VocabularyTerm No;

    public static VocabularyTerm WrongEmailFormat;
    public static VocabularyTerm PasswordsDontMatch;
    public static VocabularyTerm PasswordEmpty;
    /// <summary>
    /// Error and ErrorTitle are two independent slots, as are IncorrectDataTitle and
    /// IncorrectDataText further down. Nothing links a title field to a message field, so assigning
    /// one says nothing about whether the other has been assigned.
    /// </summary>
    public static VocabularyTerm Error;
    public static VocabularyTerm ErrorTitle;

    public static VocabularyTerm CantRegisterWithSocial;
    public static VocabularyTerm CantLoginWithSocial;

    public static VocabularyTerm Level;

    public static VocabularyTerm Hello;
    public static VocabularyTerm Buy;
    public static VocabularyTerm PleaseWait;
    public static VocabularyTerm StoreNotInitialized;
    public static VocabularyTerm CannotPurchase;

    /// <summary>
    /// RateTitle through RateCancel are five separate fields, and Rate1 and Rate2 are plain
    /// numbered names. Nothing in their declarations orders or links them, so any pairing of title,
    /// text and buttons exists only in the code that reads them.
    /// </summary>
    public static VocabularyTerm RateTitle;
    public static VocabularyTerm RateText;
    public static VocabularyTerm Rate1;
    public static VocabularyTerm Rate2;
    public static VocabularyTerm RateCancel;

    /// <summary>
    /// The four Notification fields (Title, Message, Enable, Cancel) are independent.
    /// NotificationCancel in particular is distinct from Cancel and RateCancel.
    /// </summary>
    public static VocabularyTerm NotificationTitle;
    public static VocabularyTerm NotificationMessage;
    public static VocabularyTerm NotificationEnable;
    public static VocabularyTerm NotificationCancel;

    public static VocabularyTerm CannotRestorePurchase;
    public static VocabularyTerm PleaseRestart;

    public static VocabularyTerm ScoreAlreadyBoughtTitle;
    public static VocabularyTerm ScoreAlreadyBoughtMsg;

    /// <summary>
    /// Download, Import and Imported are three separate fields. Present and past forms, such as
    /// Import and Imported, never share a slot.
    /// </summary>
    public static VocabularyTerm Download;
    public static VocabularyTerm Import;
    public static VocabularyTerm Imported;
    public static VocabularyTerm PercentsLoaded;

    public static VocabularyTerm Restore;

    public static VocabularyTerm Free;

    public static VocabularyTerm PlayForFree;
    public static VocabularyTerm Open;

    /// <summary>
    /// BundleDiscount1 and BundleDiscount2 split one pair across two numbered fields. The same
    /// split appears in YouSave1/YouSave2, SaveMoney1/SaveMoney2, FTBanner1/FTBanner2 and
    /// PrintSubFirstText1/PrintSubFirstText2. The digits are part of each identifier, not an index,
    /// so code reaches each part by its own name.
    /// </summary>
    public static VocabularyTerm BundleDiscount1;
    public static VocabularyTerm BundleDiscount2;

    public static VocabularyTerm ChooseYourLevel;
    public static VocabularyTerm ChooseYourInstrument;

    public static VocabularyTerm DownloadInProgressTitle;
    public static VocabularyTerm DownloadInProgressText;

    public static VocabularyTerm CannotPerformAction;

    public static VocabularyTerm SubscriptionExpiredTitle;
    public static VocabularyTerm SubscriptionExpiredText;
    public static VocabularyTerm LoginForSubTitle;
    public static VocabularyTerm LoginForSubText;

    public static VocabularyTerm YouSave1;
    public static VocabularyTerm YouSave2;
    /// <summary>
    /// SavingPercent0 and SavingPercent1 are numbered from 0, while the YouSave pair just above is
    /// numbered from 1. Numbering differs by family, so a reference must copy the exact digits of
    /// the field it wants.
    /// </summary>
    public static VocabularyTerm SavingPercent0;
    public static VocabularyTerm SavingPercent1;

    //Go Premium related    

    public static VocabularyTerm GPCheckmark4;
    /// <summary>
    /// GPCheckmark4 just above carries no letter suffix, while the fields from here on end in R.
    /// The R family has six fields: GPText1R, GPText2R, GPCheckmark2R_1, GPCheckmark2R_2,
    /// GPCheckmark3R and GPCheckmark5R. It has no Checkmark1R or Checkmark4R.
    /// </summary>
    public static VocabularyTerm GPText1R;
    public static VocabularyTerm GPText2R;
    public static VocabularyTerm GPCheckmark2R_1;
    public static VocabularyTerm GPCheckmark2R_2;
    public static VocabularyTerm GPCheckmark3R;
    public static VocabularyTerm GPCheckmark5R;

    /// <summary>
    /// PGRedesignCheck2 starts with PG rather than GP, so a search for identifiers beginning with
    /// GP misses it. It sits between the R and S families but carries neither suffix.
    /// </summary>
    public static VocabularyTerm PGRedesignCheck2;

    /// <summary>
    /// The S family has seven fields: GPText1S, GPText2S, the unsuffixed GPCheckmark1,
    /// GPCheckmark2S_1, GPCheckmark2S_2, GPCheckmark3S and GPCheckmark5S. GPCheckmark1 and
    /// GPCheckmark4 are the only GP checkmark fields without a letter suffix.
    /// </summary>
    public static VocabularyTerm GPText1S;
    public static VocabularyTerm GPText2S;
    public static VocabularyTerm GPCheckmark1;
    public static VocabularyTerm GPCheckmark2S_1;
    public static VocabularyTerm GPCheckmark2S_2;
    public static VocabularyTerm GPCheckmark3S;
    public static VocabularyTerm GPCheckmark5S;

    /// <summary>
    /// The T family has only four fields. There is no split checkmark pair like the _1/_2 fields of
    /// the R, S and V families, so a reference to GPCheckmark2T_1 would not compile.
    /// </summary>
    public static VocabularyTerm GPText1T;
    public static VocabularyTerm GPText2T;
    public static VocabularyTerm GPCheckmark3T;
    public static VocabularyTerm GPCheckmark5T;

    /// <summary>
    /// The V family mirrors the R family field for field: Text1, Text2, Checkmark2 split into _1
    /// and _2, Checkmark3 and Checkmark5, six fields in all.
    /// </summary>
    public static VocabularyTerm GPText1V;
    public static VocabularyTerm GPText2V;
    public static VocabularyTerm GPCheckmark2V_1;
    public static VocabularyTerm GPCheckmark2V_2;
    public static VocabularyTerm GPCheckmark3V;
    public static VocabularyTerm GPCheckmark5V;

    /// <summary>
    /// SaveMoneyGoPremium and GoPremium are separate from GoPremiumBuyTrial, GoPremiumBuyNoTrial
    /// and the other GoPremium fields near the end. Changing one of them leaves the rest untouched.
    /// </summary>
    public static VocabularyTerm SaveMoneyGoPremium;
    public static VocabularyTerm GoPremium;

    //MA Sub
    public static VocabularyTerm InternetConnectionRequired;
    /// <summary>
    /// MANoInternetText and InternetConnectionRequired above are separate from NoInternetMsg and
    /// NoInternetConnection at the top. Each offline message is its own slot.
    /// </summary>
    public static VocabularyTerm MANoInternetText;

    public static VocabularyTerm MAText1PartnerTrial;

    /// <summary>
    /// MAText1R1 and MAText1R2 are the only MA fields ending in an R suffix. Unlike the S, T and V
    /// groups, there is no numbered MAText2 field for R.
    /// </summary>
    public static VocabularyTerm MAText1R1;
    public static VocabularyTerm MAText1R2;

    /// <summary>
    /// The S group numbers its fields 11, 12, 21, 22, 231 and 232. MAText231S and MAText232S are
    /// two ordinary flat fields, not entries of any nested structure.
    /// </summary>
    public static VocabularyTerm MAText11S;
    public static VocabularyTerm MAText12S;
    public static VocabularyTerm MAText21S;
    public static VocabularyTerm MAText22S;
    public static VocabularyTerm MAText231S;
    public static VocabularyTerm MAText232S;

    /// <summary>
    /// The T group starts at 21 and has no MAText11T or MAText12T. The V group below has 11, 12, 22
    /// and 23 but no 21. The groups do not share one field set, so a reference copied from one
    /// group may not exist in another.
    /// </summary>
    public static VocabularyTerm MAText21T;
    public static VocabularyTerm MAText22T;
    public static VocabularyTerm MAText23T;

    public static VocabularyTerm MAText11V;
    public static VocabularyTerm MAText12V;
    public static VocabularyTerm MAText22V;
    public static VocabularyTerm MAText23V;

    //subs end

    public static VocabularyTerm InvSuccessTitle;
    /// <summary>
    /// InvSuccessText and InvFriendSuccessText are two separate messages under the single
    /// InvSuccessTitle. One title field serves for both texts in name only; nothing ties them here.
    /// </summary>
    public static VocabularyTerm InvSuccessText;
    public static VocabularyTerm InvFriendSuccessText;
    /// <summary>
    /// IncorrectData stands apart from the IncorrectDataTitle and IncorrectDataText pair below it.
    /// EnterValidEmail and EnterValidName are two more independent slots.
    /// </summary>
    public static VocabularyTerm IncorrectData;
    public static VocabularyTerm EnterValidEmail;
    public static VocabularyTerm EnterValidName;
    public static VocabularyTerm IncorrectDataTitle;
    public static VocabularyTerm IncorrectDataText;
    /// <summary>
    /// This invite set (InviteYourStudents, InviteYourColleague and their texts) is independent of
    /// the later InviteStudent, InviteColleague and the two Redesign texts. Replacing one set
    /// leaves the other as it was.
    /// </summary>
    public static VocabularyTerm InviteYourStudents;
    public static VocabularyTerm InviteYourColleague;
    public static VocabularyTerm InviteStudentsText;
    public static VocabularyTerm InviteColleaguesText;
    /// <summary>
    /// ColleagueName and ColleagueEmail are separate from StudentName and StudentEmail further
    /// down, even though the two pairs have the same shape.
    /// </summary>
    public static VocabularyTerm ColleagueName;
    public static VocabularyTerm ColleagueEmail;


    /// <summary>
    /// The print-subscription group has a title and three numbered texts, followed by two unrelated
    /// single fields. PrintSubFirstText1 and PrintSubFirstText2 below form a second numbered set
    /// that is independent of this one.
    /// </summary>
    public static VocabularyTerm PrintSubTitle;
    public static VocabularyTerm PrintSubText1;
    public static VocabularyTerm PrintSubText2;
    public static VocabularyTerm PrintSubText3;
    public static VocabularyTerm PrintNotAvailable;
    public static VocabularyTerm InternetForPrinting;

    public static VocabularyTerm FreeTrialLimit;
    public static VocabularyTerm PrintSubFirstText1;
    public static VocabularyTerm PrintSubFirstText2;


    /// <summary>
    /// There are six Filter fields: Composer, Style, Level, Instrument, Song and DownloadDate.
    /// FilterLevel is separate from Level, LevelCount and ChooseYourLevel, and FilterInstrument
    /// from ChooseYourInstrument, so relabelling a filter touches only its own field.
    /// </summary>
    public static VocabularyTerm FilterComposer;
    public static VocabularyTerm FilterStyle;
    public static VocabularyTerm FilterLevel;
    public static VocabularyTerm FilterInstrument;
    public static VocabularyTerm FilterSong;
    public static VocabularyTerm FilterDownloadDate;


    public static VocabularyTerm Recent;
    public static VocabularyTerm FoldersHeader;

    /// <summary>
    /// AppUpdateDefault and AppUpdateStandalone are two distinct slots; nothing here selects
    /// between them.
    /// </summary>
    public static VocabularyTerm AppUpdateDefault;
    public static VocabularyTerm AppUpdateStandalone;

    /// <summary>
    /// DownloadingBundleTitle, DownloadingBundleText and DownloadingFolderSongsText are independent
    /// of DownloadInProgressTitle and DownloadInProgressText above. None of them shares storage
    /// with Downloading.
    /// </summary>
    public static VocabularyTerm DownloadingBundleTitle;
    public static VocabularyTerm DownloadingBundleText;

    public static VocabularyTerm DownloadingFolderSongsText;

    public static VocabularyTerm ManageMyDevices;

    /// <summary>
    /// Like the other terms, these three default-name fields start at the default VocabularyTerm
    /// value. A caller using one as a fallback name before it is assigned gets that default instead
    /// of a name.
    /// </summary>
    public static VocabularyTerm DefaultFolderName;
    public static VocabularyTerm DefaultRecordingName;
    public static VocabularyTerm DefaultVideoName;

    public static VocabularyTerm FTBMainText;
    public static VocabularyTerm FTBanner1;
    public static VocabularyTerm FTBanner2;

    public static VocabularyTerm FTBannerNoPrice;
    public static VocabularyTerm FTBannerNoPriceDicounted;

    public static VocabularyTerm FTBResubscribe;

    /// <summary>
    /// The check fields run from FTCheck1 to FTCheck4 and then jump to FTCheck51 and FTCheck52.
    /// There is no FTCheck5, so references must use the two-digit names exactly.
    /// </summary>
    public static VocabularyTerm FTCheck1;
    public static VocabularyTerm FTCheck2;
    public static VocabularyTerm FTCheck3;
    public static VocabularyTerm FTCheck4;
    public static VocabularyTerm FTCheck51;
    public static VocabularyTerm FTCheck52;

    /// <summary>
    /// FTBottom1 to FTBottom3 are three numbered slots. The numbers belong to the identifiers, so
    /// adding a fourth means declaring FTBottom4 here.
    /// </summary>
    public static VocabularyTerm FTBottom1;
    public static VocabularyTerm FTBottom2;
    public static VocabularyTerm FTBottom3;

    public static VocabularyTerm FreeTrialAdditionalText;

    public static VocabularyTerm SaveMoney1;
    public static VocabularyTerm SaveMoney2;

    /// <summary>
    /// FTBCancel2Days and FTBCancelDays are different fields despite their near-identical names,
    /// and FTBCancelDate is a third. A change to one leaves the others as they were.
    /// </summary>
    public static VocabularyTerm FreeTrialIndicator;
    public static VocabularyTerm FTBCancel2Days;
    public static VocabularyTerm FTBCancelDays;
    public static VocabularyTerm FTBCancelDate;

    /// <summary>
    /// The three partner-trial fields are separate from MAText1PartnerTrial,
    /// SkipFreeTrialTextPartner and SkipFreeTrialButtonPartner, which sit in other groups.
    /// </summary>
    public static VocabularyTerm FTBPartnerTrialActive;
    public static VocabularyTerm FTBPartnerTrialExpired;
    public static VocabularyTerm FTBPartnerTrialButton;
    /// <summary>
    /// The feature fields are FeatureVisualGuide plus Feature1 through Feature22, twenty-three
    /// fields in all. Each number is part of its identifier, so a Feature23 would need its own
    /// declaration here.
    /// </summary>
    public static VocabularyTerm FeatureVisualGuide;
    public static VocabularyTerm Feature1;
    public static VocabularyTerm Feature2;
    public static VocabularyTerm Feature3;
    public static VocabularyTerm Feature4;
    public static VocabularyTerm Feature5;
    public static VocabularyTerm Feature6;
    public static VocabularyTerm Feature7;
    public static VocabularyTerm Feature8;
    public static VocabularyTerm Feature9;
    public static VocabularyTerm Feature10;
    public static VocabularyTerm Feature11;
    public static VocabularyTerm Feature12;
    public static VocabularyTerm Feature13;
    public static VocabularyTerm Feature14;
    public static VocabularyTerm Feature15;
    public static VocabularyTerm Feature16;
    public static VocabularyTerm Feature17;
    public static VocabularyTerm Feature18;
    public static VocabularyTerm Feature19;
    public static VocabularyTerm Feature20;
    public static VocabularyTerm Feature21;
    public static VocabularyTerm Feature22;
    /// <summary>
    /// Description fields exist only for the visual guide and for feature numbers 1, 8, 13, 14, 17,
    /// 18, 19 and 22. The other fourteen feature numbers have no FeatureDescription field, so a
    /// reference such as FeatureDescription2 would not compile.
    /// </summary>
    public static VocabularyTerm FeatureDescriptionVisualGuide;
    public static VocabularyTerm FeatureDescription1;
    public static VocabularyTerm FeatureDescription8;
    public static VocabularyTerm FeatureDescription13;
    public static VocabularyTerm FeatureDescription14;
    public static VocabularyTerm FeatureDescription17;
    public static VocabularyTerm FeatureDescription18;
    public static VocabularyTerm FeatureDescription19;
    public static VocabularyTerm FeatureDescription22;

    /// <summary>
    /// Try0ForFree and TryForFree are two independent fields; the 0 is part of the first name.
    /// </summary>
    public static VocabularyTerm Try0ForFree;
    public static VocabularyTerm TryForFree;

    public static VocabularyTerm MTSub1;
    public static VocabularyTerm MTSub2;
    public static VocabularyTerm MTSub3;

    public static VocabularyTerm MTSongLineBuyToAccess1;
    public static VocabularyTerm MTSongLineBuyToAccess2;

    /// <summary>
    /// The level prompts come in Pink and Grey pairs: Rythm 1 and 2, Read 1 and 2, and Poly.
    /// MTChooseLevelPink2RythmSingOnly is the one Pink field without a Grey partner, which gives
    /// six Pink fields and five Grey ones.
    /// </summary>
    public static VocabularyTerm MTChooseLevelPink1Rythm;
    public static VocabularyTerm MTChooseLevelGrey1Rythm;
    public static VocabularyTerm MTChooseLevelPink2Rythm;
    public static VocabularyTerm MTChooseLevelPink2RythmSingOnly;
    public static VocabularyTerm MTChooseLevelGrey2Rythm;

    public static VocabularyTerm MTChooseLevelPink1Read;
    public static VocabularyTerm MTChooseLevelGrey1Read;
    public static VocabularyTerm MTChooseLevelPink2Read;
    public static VocabularyTerm MTChooseLevelGrey2Read;

    public static VocabularyTerm MTChooseLevelPinkPoly;
    public static VocabularyTerm MTChooseLevelGreyPoly;

    /// <summary>
    /// BundleNameBeginning and Parts are two standalone fields. Their declarations do not combine
    /// them; any joining happens in the code that reads them.
    /// </summary>
    public static VocabularyTerm BundleNameBeginning;
    public static VocabularyTerm Parts;

    public static VocabularyTerm IntermediateGuideDTitle;
    public static VocabularyTerm IntermediateGuideDText;
    public static VocabularyTerm IntermediateGuideDButton;

    public static VocabularyTerm PushText1;
    public static VocabularyTerm PushText2;
    public static VocabularyTerm AirPlaySettings;

    /// <summary>
    /// The three AndroidAdvancedAudio fields (Title, Text, Button) form one group with no
    /// counterpart for other platforms in this class.
    /// </summary>
    public static VocabularyTerm AndroidAdvancedAudioTitle;
    public static VocabularyTerm AndroidAdvancedAudioText;
    public static VocabularyTerm AndroidAdvancedAudioButton;

    public static VocabularyTerm CountOffTitle;
    public static VocabularyTerm CountOffText;

    /// <summary>
    /// CopyToFolderMainText and MoveToFolderMainText are declared apart, with a blank line between.
    /// They pair up only by name, and each is its own slot.
    /// </summary>
    public static VocabularyTerm CopyToFolderMainText;

    public static VocabularyTerm MoveToFolderMainText;

    public static VocabularyTerm FolderImportedTitle;
    public static VocabularyTerm FolderImportedText;
    public static VocabularyTerm FolderCopy;
    public static VocabularyTerm FolderIn;
    public static VocabularyTerm Copy;

    public static VocabularyTerm Move;

    /// <summary>
    /// Three move fields (MoveToAnotherFolder, MoveToFolder, MoveToNewFolder) and three copy fields
    /// (CopyToAnotherFolder, CopyToFolder, CopyToNewFolder) are interleaved rather than grouped.
    /// When adding or renaming one, check both verbs; CreateFolder closes the block.
    /// </summary>
    public static VocabularyTerm MoveToAnotherFolder;
    public static VocabularyTerm MoveToFolder;
    public static VocabularyTerm CopyToNewFolder;
    public static VocabularyTerm MoveToNewFolder;
    public static VocabularyTerm CopyToAnotherFolder;
    public static VocabularyTerm CopyToFolder;
    public static VocabularyTerm CreateFolder;

    /// <summary>
    /// PlaylistModeTitle/PlaylistModeText and AutoPlayModeTitle/AutoPlayModeText are two title/text
    /// pairs. Each of the four fields is set independently.
    /// </summary>
    public static VocabularyTerm PlaylistModeTitle;

    public static VocabularyTerm PlaylistModeText;

    public static VocabularyTerm AutoPlayModeTitle;

    public static VocabularyTerm AutoPlayModeText;

    public static VocabularyTerm CannotRenameFolderOffline;

    /// <summary>
    /// AutoSynch has a title/text pair plus a four-field load-more prompt with its own Yes and No.
    /// Those two buttons stay independent of the general Yes and No fields.
    /// </summary>
    public static VocabularyTerm AutoSynchModeTitle;
    public static VocabularyTerm AutoSynchModeText;

    public static VocabularyTerm AutoSynchLoadMoreTitle;
    public static VocabularyTerm AutoSynchLoadMoreMessage;
    public static VocabularyTerm AutoSynchLoadMoreYes;
    public static VocabularyTerm AutoSynchLoadMoreNo;

    /// <summary>
    /// The three score-count fields are independent, and nothing here selects among them. If they
    /// are chosen by a number, each of the cases 0, 1 and 2 or more needs its own branch.
    /// </summary>
    public static VocabularyTerm NoScoresCount;
    public static VocabularyTerm OneScoreCount;
    public static VocabularyTerm ScoreCount;

    public static VocabularyTerm FolderAndSubfolderCount;

    /// <summary>
    /// Student and Teacher each have a singular and plural pair (Student/Students,
    /// Teacher/Teachers). The colleague forms are instead two numbered fields, Colleague_0 and
    /// Colleague_1, plus Colleagues. A reference built by analogy with Student would name a field
    /// that does not exist.
    /// </summary>
    public static VocabularyTerm Student;
    public static VocabularyTerm Colleague_0;
    public static VocabularyTerm Colleague_1;
    public static VocabularyTerm Students;
    public static VocabularyTerm Colleagues;
    public static VocabularyTerm Teachers;
    public static VocabularyTerm Teacher;

    public static VocabularyTerm EditColleagueName;
    public static VocabularyTerm NoSelectionTitle;
    public static VocabularyTerm NoSelectionText;

    /// <summary>
    /// UploadCanceled has a title/text pair. UploadSuccessful has one title field and three text
    /// fields: recording, annotation sheet and folder share.
    /// </summary>
    public static VocabularyTerm UploadCanceledTitle;
    public static VocabularyTerm UploadCanceledText;

    public static VocabularyTerm UploadSuccessfulTitle;
    public static VocabularyTerm RecordingUploadSuccessfulText;
    public static VocabularyTerm AnnotationSheetUploadSuccessfulText;
    public static VocabularyTerm FolderShareSuccessfulText;

    /// <summary>
    /// These nine fields cover three targets (folder, recording, annotations) times three audiences
    /// (teacher, students, students and colleagues). In the annotation trio the teacher field comes
    /// last rather than first; this changes only declaration order, not behaviour.
    /// </summary>
    public static VocabularyTerm ChooseTeacherForFolder;
    public static VocabularyTerm ChooseStudentsForFolder;
    public static VocabularyTerm ChooseStudentsColleaguesForFolder;
    public static VocabularyTerm ChooseTeacherForRecording;
    public static VocabularyTerm ChooseStudentsForRecording;
    public static VocabularyTerm ChooseStudentsColleaguesForRecording;
    public static VocabularyTerm ChooseStudentsForAnnotations;
    public static VocabularyTerm ChooseStudentsColleaguesForAnnotations;
    public static VocabularyTerm ChooseTeacherForAnnotations;
    /// <summary>
    /// Active, Pending and PendingInfo are three separate slots; PendingInfo does not derive from
    /// Pending.
    /// </summary>
    public static VocabularyTerm Active;
    public static VocabularyTerm Pending;
    public static VocabularyTerm PendingInfo;

    /// <summary>
    /// There are three Manage titles, for teachers, students and colleagues. EmptyTeacherList1 has
    /// no second part, while EmptyStudentList has two, 1 and 2, so the lists are not parallel.
    /// </summary>
    public static VocabularyTerm ManageTeachersTitle;
    public static VocabularyTerm ManageStudentsTitle;
    public static VocabularyTerm ManageColleaguesTitle;
    public static VocabularyTerm EmptyTeacherList1;
    public static VocabularyTerm EmptyStudentList1;
    public static VocabularyTerm EmptyStudentList2;
    public static VocabularyTerm NoStudentsTitle;
    public static VocabularyTerm NoStudentsText;
    /// <summary>
    /// ContactUsEmailTitle and ContactUsIncompleteInfo are separate from the ContactUsSub subject
    /// fields and the ContactUsError fields near the end.
    /// </summary>
    public static VocabularyTerm ContactUsEmailTitle;
    public static VocabularyTerm ContactUsIncompleteInfo;

    /// <summary>
    /// Annotations and recordings each get their own title/label pair, making four independent
    /// fields.
    /// </summary>
    public static VocabularyTerm ShareAnnotationsTitle;
    public static VocabularyTerm ShareAnnotationsLabel;
    public static VocabularyTerm ShareRecordingsTitle;
    public static VocabularyTerm ShareRecordingsLabel;

    /// <summary>
    /// NewAS and ModAS each have a title and four texts numbered 0 to 3. NewRec below follows the
    /// same 0-to-3 numbering but has no Mod counterpart.
    /// </summary>
    public static VocabularyTerm NewASTitle;
    public static VocabularyTerm NewASText0;
    public static VocabularyTerm NewASText1;
    public static VocabularyTerm NewASText2;
    public static VocabularyTerm NewASText3;
    public static VocabularyTerm ModASTitle;
    public static VocabularyTerm ModASText0;
    public static VocabularyTerm ModASText1;
    public static VocabularyTerm ModASText2;
    public static VocabularyTerm ModASText3;

    /// <summary>
    /// GroupASStudentText uses singular Student, while GroupRecStudentsText below uses plural
    /// Students. When copying one reference to make the other, that word has to change too.
    /// </summary>
    public static VocabularyTerm GroupASTitle;
    public static VocabularyTerm GroupASStudentText;
    public static VocabularyTerm GroupASTeacherText;

    public static VocabularyTerm NewRecTitle;
    public static VocabularyTerm NewRecText0;
    public static VocabularyTerm NewRecText1;
    public static VocabularyTerm NewRecText2;
    public static VocabularyTerm NewRecText3;

    public static VocabularyTerm GroupRecTitle;
    public static VocabularyTerm GroupRecStudentsText;
    public static VocabularyTerm GroupRecTeacherText;


    /// <summary>
    /// Three shared-content fields (teachers, students, colleagues) are followed by one
    /// NoContentShared title and three matching texts. The title field is single while the texts
    /// are per audience.
    /// </summary>
    public static VocabularyTerm TeachersSharedContent;
    public static VocabularyTerm StudentsSharedContent;
    public static VocabularyTerm ColleaguesSharedContent;
    public static VocabularyTerm NoContentSharedTitle;
    public static VocabularyTerm NoContentSharedStudentText;
    public static VocabularyTerm NoContentSharedTeacherText;
    public static VocabularyTerm NoContentSharedColleagueText;
    public static VocabularyTerm NoStudentAccountTitle;
    public static VocabularyTerm NoStudentAccountText;
    /// <summary>
    /// SharedByMe and SharedWithMe are two independent slots; nothing here links them.
    /// </summary>
    public static VocabularyTerm SharedByMe;
    public static VocabularyTerm SharedWithMe;

    /// <summary>
    /// UserNotFound1 and UserNotFound2 split one message across two numbered fields, so each part
    /// must be assigned separately.
    /// </summary>
    public static VocabularyTerm UserNotFound1;
    public static VocabularyTerm UserNotFound2;

    /// <summary>
    /// The AllPurchases fields cover two modes (import and delete), each with its own subtitle,
    /// plus a three-field delete confirmation. All of them are independent slots.
    /// </summary>
    public static VocabularyTerm AllPurchasesImportMode;
    public static VocabularyTerm AllPurchasesSubTitleImport;
    public static VocabularyTerm AllPurchasesSubTitleDelete;
    public static VocabularyTerm AllPurchasesDeleteMode;

    public static VocabularyTerm AllPurchasesConfirmDeleteTitle;
    public static VocabularyTerm AllPurchasesConfirmDeleteMessage;
    public static VocabularyTerm AllPurchasesConfirmDeleteButton;

    /// <summary>
    /// SelectAll and SelectedNItems are separate fields. The N in SelectedNItems belongs to the
    /// identifier and carries no value here.
    /// </summary>
    public static VocabularyTerm SelectAll;
    public static VocabularyTerm SelectedNItems;

    public static VocabularyTerm Back;

    public static VocabularyTerm MelvotraVersion;

    /// <summary>
    /// VITitle heads fourteen instrument descriptions, from piano to oboe. Settings titles exist
    /// only for violin, viola and cello, so the other eleven described instruments have no
    /// VISettingsTitle field.
    /// </summary>
    public static VocabularyTerm VITitle;
    public static VocabularyTerm VIPianoDescription;
    public static VocabularyTerm VIGuitarDescription;
    public static VocabularyTerm VIUkuleleDescription;
    public static VocabularyTerm VIBassDescription;
    public static VocabularyTerm VIDrumsDescription;
    public static VocabularyTerm VITrumpetDescription;
    public static VocabularyTerm VIFluteDescription;
    public static VocabularyTerm VISaxophoneDescription;
    public static VocabularyTerm VIClarinetDescription;
    public static VocabularyTerm VIViolinDescription;
    public static VocabularyTerm VIViolaDescription;
    public static VocabularyTerm VICelloDescription;
    public static VocabularyTerm VIRecorderDescription;
    public static VocabularyTerm VIOboeDescription;
    public static VocabularyTerm VISettingsTitleViolin;
    public static VocabularyTerm VISettingsTitleViola;
    public static VocabularyTerm VISettingsTitleCello;

    /// <summary>
    /// ShareEmailTitle and ShareEmailBody form a pair, with only a blank line between them; they
    /// are still two separate slots.
    /// </summary>
    public static VocabularyTerm ShareEmailTitle;

    public static VocabularyTerm ShareEmailBody;

    public static VocabularyTerm View;

    /// <summary>
    /// There are four age buckets: ThisWeek, ThisMonth, ThisYear and Older. No ranges or boundaries
    /// are attached to them in this class; they are plain terms.
    /// </summary>
    public static VocabularyTerm ThisWeek;
    public static VocabularyTerm ThisMonth;
    public static VocabularyTerm ThisYear;
    public static VocabularyTerm Older;

    /// <summary>
    /// TitleArrangement, TitleDifficulty, Instrumentation and TypeOfAnsamble are independent
    /// headings. Reference them exactly as spelled here.
    /// </summary>
    public static VocabularyTerm TitleArrangement;
    public static VocabularyTerm TitleDifficulty;
    public static VocabularyTerm Instrumentation;
    public static VocabularyTerm TypeOfAnsamble;

    public static VocabularyTerm CopyLink;
    public static VocabularyTerm LinkColied;

    /// <summary>
    /// ChooseDifficulty is separate from ChooseYourLevel and the Difficulty_ fields, even though
    /// all of them touch the same idea by name.
    /// </summary>
    public static VocabularyTerm ChooseDifficulty;

    public static VocabularyTerm LastShared;

    public static VocabularyTerm Settings;

    /// <summary>
    /// Camera and microphone each get a pair of fields: one saying access is required and one about
    /// allowing it in settings. All four fields are independent.
    /// </summary>
    public static VocabularyTerm CameraAccessRequired;
    public static VocabularyTerm AllowCameraInSettings;
    public static VocabularyTerm MicorphoneAccessRequired;
    public static VocabularyTerm AllowMicrophoneInSettings;

    /// <summary>
    /// This print block has thirteen fields. GoPrintOnAndroid and GoPrintOniOS are separate
    /// per-platform slots. ContactUs, ContactSupport and GoPrintContactSupport are three distinct
    /// fields, so changing one contact label leaves the other two unchanged.
    /// </summary>
    public static VocabularyTerm PrintAccess;
    public static VocabularyTerm SkipFreeTrialCantPrint;
    public static VocabularyTerm SkipFreeTrialPrice;
    public static VocabularyTerm SkipFreeTrialPrintingCountFeature;
    public static VocabularyTerm SkipFreeTrialButtonCharge;
    public static VocabularyTerm GoPrintOnAndroid;
    public static VocabularyTerm GoPrintOniOS;
    public static VocabularyTerm SubscriptionInFreeTrialNoPrinting;
    public static VocabularyTerm GoPrintContactSupport;
    public static VocabularyTerm ContactUs;
    public static VocabularyTerm ContactSupport;
    public static VocabularyTerm SkipStripeFreeTrial;
    public static VocabularyTerm SkipAppleFreeTrialText;

    public static VocabularyTerm Thanks;
    public static VocabularyTerm YouCanPrintNow;

    /// <summary>
    /// SkipFreeTrial here is distinct from the SkipFreeTrial-prefixed fields above, such as
    /// SkipFreeTrialCantPrint, and from the two Partner variants just after it.
    /// </summary>
    public static VocabularyTerm ActionRequired;
    public static VocabularyTerm ProceedToSite;
    public static VocabularyTerm SkipFreeTrial;
    public static VocabularyTerm SkipFreeTrialTextPartner;
    public static VocabularyTerm SkipFreeTrialButtonPartner;
    public static VocabularyTerm AccountSuccessfullyDeleted;
    public static VocabularyTerm CannotDeleteAccount;
    public static VocabularyTerm OK;
    public static VocabularyTerm CollectionOfScores;

    public static VocabularyTerm SelectSubInstrumentSubTitle;

    /// <summary>
    /// There are twenty-seven instrument fields, from Piano to Band. Singer is separate from
    /// Singer1 to Singer7, and Percussions, in plural, is separate from Percussion1 to Percussion3
    /// and AllPercussion.
    /// </summary>
    public static VocabularyTerm Piano;
    public static VocabularyTerm Violin;
    public static VocabularyTerm Saxophone;
    public static VocabularyTerm Flute;
    public static VocabularyTerm Recorder;
    public static VocabularyTerm Clarinet;
    public static VocabularyTerm Guitar;
    public static VocabularyTerm Bass;
    public static VocabularyTerm Ukulele;
    public static VocabularyTerm Drums;
    public static VocabularyTerm Percussions;
    public static VocabularyTerm Cello;
    public static VocabularyTerm Trumpet;
    public static VocabularyTerm Trombone;
    public static VocabularyTerm FrenchHorn;
    public static VocabularyTerm Tuba;
    public static VocabularyTerm Euphonium;
    public static VocabularyTerm TenorHorn;
    public static VocabularyTerm Basson;
    public static VocabularyTerm Oboe;
    public static VocabularyTerm Viola;
    public static VocabularyTerm DoubleBass;
    public static VocabularyTerm Harp;
    public static VocabularyTerm Singer;
    public static VocabularyTerm Accordion;
    public static VocabularyTerm MusicTheory;
    public static VocabularyTerm Band;

    /// <summary>
    /// AllInstruments and AllInstrumentsOption are two slots, and both are distinct from All at the
    /// top.
    /// </summary>
    public static VocabularyTerm AllInstruments;
    public static VocabularyTerm AllInstrumentsOption;

    /// <summary>
    /// Saxophone has four sub-instrument fields, each with a short form and a Full form, plus
    /// AllSax: nine fields, the most of any short/Full family below.
    /// </summary>
    public static VocabularyTerm SaxSub1;
    public static VocabularyTerm SaxSub2;
    public static VocabularyTerm SaxSub3;
    public static VocabularyTerm SaxSub4;
    public static VocabularyTerm SaxSub1Full;
    public static VocabularyTerm SaxSub2Full;
    public static VocabularyTerm SaxSub3Full;
    public static VocabularyTerm SaxSub4Full;
    public static VocabularyTerm AllSax;

    /// <summary>
    /// Recorder has three short/Full pairs plus AllRecorder, which makes seven fields.
    /// </summary>
    public static VocabularyTerm RecorderSub1;
    public static VocabularyTerm RecorderSub2;
    public static VocabularyTerm RecorderSub3;
    public static VocabularyTerm RecorderSub1Full;
    public static VocabularyTerm RecorderSub2Full;
    public static VocabularyTerm RecorderSub3Full;
    public static VocabularyTerm AllRecorder;

    /// <summary>
    /// Clarinet declares its Full forms before the short ones, the reverse of the saxophone and
    /// recorder blocks. Declaration order of these uninitialized fields has no effect on behaviour.
    /// </summary>
    public static VocabularyTerm ClarinetSub1Full;
    public static VocabularyTerm ClarinetSub2Full;
    public static VocabularyTerm ClarinetSub3Full;
    public static VocabularyTerm ClarinetSub1;
    public static VocabularyTerm ClarinetSub2;
    public static VocabularyTerm ClarinetSub3;
    public static VocabularyTerm AllClarinet;

    /// <summary>
    /// Trumpet and the trombone block below each have two short/Full pairs and one All field.
    /// Trumpet lists Full first, while trombone lists short first.
    /// </summary>
    public static VocabularyTerm TrumpetSub1Full;
    public static VocabularyTerm TrumpetSub2Full;
    public static VocabularyTerm TrumpetSub1;
    public static VocabularyTerm TrumpetSub2;
    public static VocabularyTerm AllTrumpet;

    public static VocabularyTerm TromboneSub1;
    public static VocabularyTerm TromboneSub2;
    public static VocabularyTerm TromboneSub1Full;
    public static VocabularyTerm TromboneSub2Full;
    public static VocabularyTerm AllTrombone;

    /// <summary>
    /// The guitar fields leave Sub out of their names (Guitar1, Guitar2), unlike SaxSub1 or
    /// TromboneSub1. A reference built by pattern from another family must drop that part.
    /// </summary>
    public static VocabularyTerm Guitar1;
    public static VocabularyTerm Guitar2;
    public static VocabularyTerm Guitar1Full;
    public static VocabularyTerm Guitar2Full;
    public static VocabularyTerm AllGuitar;

    /// <summary>
    /// Singer1 to Singer7 have no Full variants, unlike most families here, so a reference to
    /// Singer1Full would not compile. AllSinger closes the set of eight fields.
    /// </summary>
    public static VocabularyTerm Singer1;
    public static VocabularyTerm Singer2;
    public static VocabularyTerm Singer3;
    public static VocabularyTerm Singer4;
    public static VocabularyTerm Singer5;
    public static VocabularyTerm Singer6;
    public static VocabularyTerm Singer7;
    public static VocabularyTerm AllSinger;

    /// <summary>
    /// Tuba has three short/Full pairs plus AllTuba, the same shape as the recorder block.
    /// </summary>
    public static VocabularyTerm Tuba1;
    public static VocabularyTerm Tuba2;
    public static VocabularyTerm Tuba3;
    public static VocabularyTerm Tuba1Full;
    public static VocabularyTerm Tuba2Full;
    public static VocabularyTerm Tuba3Full;
    public static VocabularyTerm AllTuba;

    public static VocabularyTerm FrenchHorn1;
    public static VocabularyTerm FrenchHorn2;
    public static VocabularyTerm FrenchHorn1Full;
    public static VocabularyTerm FrenchHorn2Full;
    public static VocabularyTerm AllFrenchHorn;

    /// <summary>
    /// Percussion1 to Percussion3 have no Full variants, like the singer block, and end with
    /// AllPercussion.
    /// </summary>
    public static VocabularyTerm Percussion1;
    public static VocabularyTerm Percussion2;
    public static VocabularyTerm Percussion3;
    public static VocabularyTerm AllPercussion;

    /// <summary>
    /// Euphonium has two short/Full pairs plus AllEuphonium, the same shape as French horn above.
    /// </summary>
    public static VocabularyTerm Euphonium1;
    public static VocabularyTerm Euphonium2;
    public static VocabularyTerm Euphonium1Full;
    public static VocabularyTerm Euphonium2Full;
    public static VocabularyTerm AllEuphonium;

    public static VocabularyTerm AllSubInstrumentsShortText;

    /// <summary>
    /// There are nine difficulty fields, from Beginner to Progressive. The DifficultyShort_ set
    /// below repeats the same nine suffixes in the same order, so adding a level means adding a
    /// field to both sets, or one set has no match for it.
    /// </summary>
    public static VocabularyTerm Difficulty_Beginner;
    public static VocabularyTerm Difficulty_VeryEasy;
    public static VocabularyTerm Difficulty_Easy;
    public static VocabularyTerm Difficulty_EasyToIntermediate;
    public static VocabularyTerm Difficulty_Intermediate;
    public static VocabularyTerm Difficulty_IntermediateToAdvanced;
    public static VocabularyTerm Difficulty_Advanced;
    public static VocabularyTerm Difficulty_UpperAdvanced;
    public static VocabularyTerm Difficulty_Progressive;

    public static VocabularyTerm DifficultyShort_Beginner;
    public static VocabularyTerm DifficultyShort_VeryEasy;
    public static VocabularyTerm DifficultyShort_Easy;
    public static VocabularyTerm DifficultyShort_EasyToIntermediate;
    public static VocabularyTerm DifficultyShort_Intermediate;
    public static VocabularyTerm DifficultyShort_IntermediateToAdvanced;
    public static VocabularyTerm DifficultyShort_Advanced;
    public static VocabularyTerm DifficultyShort_UpperAdvanced;
    public static VocabularyTerm DifficultyShort_Progressive;

    /// <summary>
    /// Arrangement fields are named ArrangementShort_, then a first number, a second number and a
    /// label. They are declared sorted by the first number (42, 43, 44 … 300) and by the second
    /// within each group. The numbers are part of each identifier, so two fields may share a label
    /// while their numbers differ.
    /// </summary>
    public static VocabularyTerm ArrangementShort_42_2_PianoWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_42_3_PianoAccompaniment;
    public static VocabularyTerm ArrangementShort_42_4_PianoFourHands;
    public static VocabularyTerm ArrangementShort_42_7_Duet;
    public static VocabularyTerm ArrangementShort_42_10_Duet2Pianos;
    public static VocabularyTerm ArrangementShort_42_28_PianoWithOrchestralAccompanimentOrSoloPiano;
    public static VocabularyTerm ArrangementShort_42_29_PianoWithNatureSounds;

    public static VocabularyTerm ArrangementShort_43_2_ViolinWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_43_3_ViolinWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_43_7_DuetViolinPiano;
    public static VocabularyTerm ArrangementShort_43_10_Duet2Violins;
    public static VocabularyTerm ArrangementShort_43_13_DuetViolinViola;
    public static VocabularyTerm ArrangementShort_43_21_DuetViolinGuitar;
    public static VocabularyTerm ArrangementShort_43_31_DuetViolinHarp;

    /// <summary>
    /// ArrangementShort_44_0_DuetFluteCello and ArrangementShort_44_21_DuetFluteCello share a label
    /// but are two fields that differ only in the second number. References must carry the right
    /// digits.
    /// </summary>
    public static VocabularyTerm ArrangementShort_44_0_DuetFluteCello;
    public static VocabularyTerm ArrangementShort_44_2_FluteWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_44_3_FluteWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_44_7_DuetFlutePiano;
    public static VocabularyTerm ArrangementShort_44_10_Duet2Flutes;
    public static VocabularyTerm ArrangementShort_44_13_DuetFluteHarp;
    public static VocabularyTerm ArrangementShort_44_21_DuetFluteCello;

    public static VocabularyTerm ArrangementShort_45_2_OboeWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_45_3_OboeWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_45_7_DuetOboePiano;
    public static VocabularyTerm ArrangementShort_45_8_Trio;
    public static VocabularyTerm ArrangementShort_45_10_Duet2Oboes;
    public static VocabularyTerm ArrangementShort_45_21_DuetOboeGuitar;

    public static VocabularyTerm ArrangementShort_46_0_ClarinetWithBandAccompaniment;
    public static VocabularyTerm ArrangementShort_46_2_ClarinetWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_46_3_ClarinetWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_46_7_DuetClarinetPiano;
    public static VocabularyTerm ArrangementShort_46_10_Duet2Clarinets;
    public static VocabularyTerm ArrangementShort_46_19_Septet;
    public static VocabularyTerm ArrangementShort_46_21_DuetClarinetGuitar;

    public static VocabularyTerm ArrangementShort_93_2_HarpWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_93_3_HarpWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_93_7_DuetHarpPiano;
    public static VocabularyTerm ArrangementShort_93_10_Duet2Harps;
    public static VocabularyTerm ArrangementShort_93_36_DuetHarpFlute;

    public static VocabularyTerm ArrangementShort_97_1_SaxophoneSolo;
    public static VocabularyTerm ArrangementShort_97_2_SaxophoneWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_97_3_SaxophoneWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_97_7_DuetSaxophonePiano;
    public static VocabularyTerm ArrangementShort_97_10_Duet2Sax;
    public static VocabularyTerm ArrangementShort_97_21_DuetSaxophoneGuitar;

    /// <summary>
    /// In the 100 group, _0_DuetCelloFlute and _44_DuetCelloFlute likewise share a label under
    /// different second numbers. With nine fields, this group ties with the 185 group for the most
    /// of any.
    /// </summary>
    public static VocabularyTerm ArrangementShort_100_0_DuetCelloFlute;
    public static VocabularyTerm ArrangementShort_100_2_CelloWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_100_3_CelloWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_100_7_DuetCelloPiano;
    public static VocabularyTerm ArrangementShort_100_10_Duet2Cellos;
    public static VocabularyTerm ArrangementShort_100_21_DuetCelloGuitar;
    public static VocabularyTerm ArrangementShort_100_34_DuetCelloHarp;
    public static VocabularyTerm ArrangementShort_100_35_DuetCelloViola;
    public static VocabularyTerm ArrangementShort_100_44_DuetCelloFlute;

    public static VocabularyTerm ArrangementShort_185_2_MelodicGuitarWithBandOrchestra;
    public static VocabularyTerm ArrangementShort_185_3_GuitarWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_185_7_DuetGuitarPiano;
    public static VocabularyTerm ArrangementShort_185_10_Duet2Guitars;
    public static VocabularyTerm ArrangementShort_185_14_AccompanimentGuitar;
    public static VocabularyTerm ArrangementShort_185_24_LeadGuitar;
    public static VocabularyTerm ArrangementShort_185_37_DuetGuitarViolin;
    public static VocabularyTerm ArrangementShort_185_38_DuetGuitarFlute;
    public static VocabularyTerm ArrangementShort_185_39_DuetGuitarTrumpet;

    /// <summary>
    /// The labels in the 191 group name no instrument. The label _2_WithOrchestralAccompaniment
    /// also appears under 291, 296, 298 and 300, so five fields differ only in their first number.
    /// </summary>
    public static VocabularyTerm ArrangementShort_191_1_WithoutAccompaniment;
    public static VocabularyTerm ArrangementShort_191_2_WithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_191_3_WithAccompanimentDuet;
    public static VocabularyTerm ArrangementShort_191_5_WithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_191_10_Duet2Singers;
    public static VocabularyTerm ArrangementShort_191_12_WithAccompanimentPianoOrchestra;
    public static VocabularyTerm ArrangementShort_191_14_AccompanimentGuitar;
    public static VocabularyTerm ArrangementShort_191_16_ACappella;

    public static VocabularyTerm ArrangementShort_198_0_TrumpetWithBandAccompaniment;
    public static VocabularyTerm ArrangementShort_198_2_TrumpetWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_198_3_TrumpetWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_198_7_DuetTrumpetPiano;
    public static VocabularyTerm ArrangementShort_198_10_Duet2Trumpets;
    public static VocabularyTerm ArrangementShort_198_21_DuetTrumpetGuitar;

    public static VocabularyTerm ArrangementShort_220_2_TromboneWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_220_3_TromboneWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_220_7_DuetTrombonePiano;
    public static VocabularyTerm ArrangementShort_220_10_Duet2Trombones;

    public static VocabularyTerm ArrangementShort_233_2_ViolaWithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_233_3_ViolaWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_233_7_DuetViolaPiano;
    public static VocabularyTerm ArrangementShort_233_10_Duet2Violas;
    public static VocabularyTerm ArrangementShort_233_13_DuetViolaViolin;
    public static VocabularyTerm ArrangementShort_233_21_DuetViolaGuitar;
    public static VocabularyTerm ArrangementShort_233_32_DuetViolaCello;
    public static VocabularyTerm ArrangementShort_233_33_DuetViolaHarp;

    /// <summary>
    /// The 287, 291 and 297 groups each hold a single field, all with second number 2.
    /// </summary>
    public static VocabularyTerm ArrangementShort_287_2_DrumsWithOrchestralAccompaniment;

    public static VocabularyTerm ArrangementShort_288_2_BassoonWithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_288_3_BassoonWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_288_7_DuetBassoonPiano;
    public static VocabularyTerm ArrangementShort_288_10_Duet2Bassoons;

    public static VocabularyTerm ArrangementShort_289_2_TubaWithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_289_3_TubaWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_289_7_DuetTubaPiano;
    public static VocabularyTerm ArrangementShort_289_10_Duet2Tubas;

    public static VocabularyTerm ArrangementShort_290_2_DoubleBassWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_290_3_DoubleBassWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_290_7_DuetDoubleBassPiano;
    public static VocabularyTerm ArrangementShort_290_10_Duet2DoubleBasses;

    public static VocabularyTerm ArrangementShort_291_2_WithOrchestralAccompaniment;

    public static VocabularyTerm ArrangementShort_292_2_FrenchHornWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_292_3_FrenchHornWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_292_7_DuetFrenchHornPiano;
    public static VocabularyTerm ArrangementShort_292_10_Duet2FrenchHorns;

    public static VocabularyTerm ArrangementShort_293_2_EuphoniumWithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_293_3_EuphoniumWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_293_7_DuetEuphoniumPiano;
    public static VocabularyTerm ArrangementShort_293_10_Duet2Euphoniums;

    public static VocabularyTerm ArrangementShort_294_2_TenorHornWithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_294_3_TenorHornWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_294_7_DuetTenorHornPiano;
    public static VocabularyTerm ArrangementShort_294_10_Duet2TenorHorns;

    public static VocabularyTerm ArrangementShort_295_2_RecorderWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_295_3_RecorderWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_295_7_DuetRecorderPiano;
    public static VocabularyTerm ArrangementShort_295_10_Duet2Recorders;

    /// <summary>
    /// The 296 group repeats the first three labels of the 191 group with the same second numbers,
    /// 1, 2 and 3. They are separate fields, and swapping a 191 reference for a 296 one changes
    /// which slot is read.
    /// </summary>
    public static VocabularyTerm ArrangementShort_296_1_WithoutAccompaniment;
    public static VocabularyTerm ArrangementShort_296_2_WithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_296_3_WithAccompanimentDuet;

    public static VocabularyTerm ArrangementShort_297_2_BassWithBandAccompaniment;

    public static VocabularyTerm ArrangementShort_298_2_WithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_298_7_Duet;
    public static VocabularyTerm ArrangementShort_298_25_LargeEnsemble;

    public static VocabularyTerm ArrangementShort_299_2_AccordionWithOrchestralAccomp;
    public static VocabularyTerm ArrangementShort_299_3_AccordionWithPianoAccompaniment;
    public static VocabularyTerm ArrangementShort_299_7_DuetAccordionPiano;
    public static VocabularyTerm ArrangementShort_299_10_Duet2Accordions;

    public static VocabularyTerm ArrangementShort_300_2_WithOrchestralAccompaniment;
    public static VocabularyTerm ArrangementShort_300_26_UkuleleAccompaniment;

    /// <summary>
    /// SinglePurchase, WithFreeTrialSubscription and WithPremiumSubscription are three independent
    /// fields; nothing here chooses among them.
    /// </summary>
    public static VocabularyTerm SinglePurchase;
    public static VocabularyTerm WithFreeTrialSubscription;
    public static VocabularyTerm WithPremiumSubscription;

    public static VocabularyTerm SelectComposer;
    public static VocabularyTerm ShowAll;

    /// <summary>
    /// NoScoresWithFilter and NoScores are two slots, so the filtered and unfiltered empty cases
    /// each read their own field.
    /// </summary>
    public static VocabularyTerm NoScoresWithFilter;
    public static VocabularyTerm NoScores;
    /// <summary>
    /// Unlike most terms here, this one is set during type initialization, so it holds text before
    /// any other assignment. The literal contains a {0} item in .NET composite-format syntax, so it
    /// reads fully only once a value is substituted there. If the wording is edited in that style,
    /// a literal brace has to be doubled as {{ or }}.
    /// </summary>
    public static VocabularyTerm PlayingSince = new VocabularyTerm("Playing since {0}");
    /// <summary>
    /// Same shape as PlayingSince: an initializer with one {0} slot, and a public writable field
    /// that other code can overwrite with a different term at any time.
    /// </summary>
    public static VocabularyTerm TeachingSince = new VocabularyTerm("Teaching since {0}");
    public static VocabularyTerm VerifiedTeacher;
    public static VocabularyTerm NonVerifiedTeacher;
    /// <summary>
    /// SubscriptionActiveUntil is separate from ValidUntil and NextBilling further down, even
    /// though all three relate to subscription timing by name.
    /// </summary>
    public static VocabularyTerm SubscriptionActiveUntil;
    public static VocabularyTerm ActiveDevicesNumber;
    public static VocabularyTerm MyStudents;
    public static VocabularyTerm MyTeachers;
    public static VocabularyTerm MyColleagues;
    public static VocabularyTerm InviteStudent;
    public static VocabularyTerm InviteColleague;
    public static VocabularyTerm InviteStudentTextRedesign;
    public static VocabularyTerm InviteColleagueTextRedesign;
    public static VocabularyTerm StudentName;
    public static VocabularyTerm StudentEmail;
    public static VocabularyTerm ActiveDevicesLoginSubtitle;
    public static VocabularyTerm ActiveDevicesStartSubtitle;
    public static VocabularyTerm AnnualSubscription;
    public static VocabularyTerm MonthlySubscription;
    public static VocabularyTerm ManageSubscription;
    public static VocabularyTerm UpgradeSubscription;
    public static VocabularyTerm PaymentFailed;
    public static VocabularyTerm ValidUntil;
    public static VocabularyTerm NextBilling;
    public static VocabularyTerm UpgradeToAuualAndSave;
    /// <summary>
    /// AppleTrial, GoogleTrial and FreeTrialViaMelvotra form one trio, and ActiveViaMelvotra,
    /// ActiveViaApple and ActiveViaGoogle another. The management fields exist only for iOS and
    /// Google Play.
    /// </summary>
    public static VocabularyTerm AppleTrial;
    public static VocabularyTerm GoogleTrial;
    public static VocabularyTerm FreeTrialViaMelvotra;
    public static VocabularyTerm ActiveViaMelvotra;
    public static VocabularyTerm ActiveViaApple;
    public static VocabularyTerm ActiveViaGoogle;
    public static VocabularyTerm ManageIOSSubscription;
    public static VocabularyTerm ManageGooglePlaySubscription;
    /// <summary>
    /// These six link fields are filled by calling WebPage in their initializers. C# runs static
    /// field initializers in textual order within a file, once during type initialization, so each
    /// WebPage call runs once per field rather than on every read.
    /// </summary>
    public static VocabularyTerm ResetPasswordLink = WebPage("reset-password");
    public static VocabularyTerm PrivacyLink = WebPage("privacy");
    public static VocabularyTerm TermsUrl = WebPage("terms");
    public static VocabularyTerm MelvotraSubUrl = WebPage("premium");
    public static VocabularyTerm FAQUrl = WebPage("faq");
    /// <summary>
    /// If any WebPage call in these initializers throws, the runtime raises
    /// TypeInitializationException. Every later access to any static member of VOCABULARY then
    /// fails too, not just the link fields.
    /// </summary>
    public static VocabularyTerm GiftCardUrl = WebPage("gift-card");
    /// <summary>
    /// ContactUsSubNotSelected plus ContactUsSub0 to ContactUsSub5 make seven subject fields,
    /// numbered from 0. Adding a subject means declaring ContactUsSub6.
    /// </summary>
    public static VocabularyTerm ContactUsSubNotSelected;
    public static VocabularyTerm ContactUsSub0;
    public static VocabularyTerm ContactUsSub1;
    public static VocabularyTerm ContactUsSub2;
    public static VocabularyTerm ContactUsSub3;
    public static VocabularyTerm ContactUsSub4;
    public static VocabularyTerm ContactUsSub5;
    /// <summary>
    /// There are five ContactUsError fields: name, email, phone, message and subject. Each is its
    /// own slot.
    /// </summary>
    public static VocabularyTerm ContactUsErrorName;
    public static VocabularyTerm ContactUsErrorEmail;
    public static VocabularyTerm ContactUsErrorPhone;
    public static VocabularyTerm ContactUsErrorMessage;
    public static VocabularyTerm ContactUsErrorSubject;
    public static VocabularyTerm TotalScores;
    /// <summary>
    /// DeleteMyAccount and DeleteMyAccountConfirmaition sit beside the ResetDownloadedScores pair.
    /// AccountSuccessfullyDeleted and CannotDeleteAccount, further up, are separate fields.
    /// </summary>
    public static VocabularyTerm DeleteMyAccount;
    public static VocabularyTerm DeleteMyAccountConfirmaition;
    public static VocabularyTerm ResetDownloadedScores;
    public static VocabularyTerm ResetDownloadedScoresText;
    public static VocabularyTerm Warning;
    public static VocabularyTerm LogoutWarning;
    /// <summary>
    /// GoPremiumBuyTrial and GoPremiumBuyNoTrial are two independent slots, as are PricePerMonth
    /// and PricePerYearNoTrial; nothing in this class selects between the trial and no-trial forms.
    /// </summary>
    public static VocabularyTerm GoPremiumBuyTrial;
    public static VocabularyTerm GoPremiumBuyNoTrial;
    public static VocabularyTerm PricePerMonth;
    public static VocabularyTerm PricePerYearNoTrial;
    public static VocabularyTerm GoPremiumTrialSubtitle;
    public static VocabularyTerm GoPremiumSaveText;
    /// <summary>
    /// GPSubRenew and GPSubPluralRenew are separate singular and plural fields. Code that needs
    /// both forms reads two slots.
    /// </summary>
    public static VocabularyTerm GPFreeTrialForNewSubscribers;
    public static VocabularyTerm GPSubRenew;
    public static VocabularyTerm GPSubPluralRenew;
    public static VocabularyTerm GPGoolePlayOffer;
    public static VocabularyTerm GPSeeTerms;
    public static VocabularyTerm DeleteRecordingTitle;
    public static VocabularyTerm DeleteRecordingText;
    /// <summary>
    /// There are nine language-name fields, English to Korean. Each is a term like the rest,
    /// separate from CurrentLanguage, which has its own type.
    /// </summary>
    public static VocabularyTerm English;
    public static VocabularyTerm French;
    public static VocabularyTerm German;
    public static VocabularyTerm Japanese;
    public static VocabularyTerm Chinese;
    public static VocabularyTerm Spanish;
    public static VocabularyTerm Portuguese;
    public static VocabularyTerm Italian;
    public static VocabularyTerm Korean;
    public static VocabularyTerm ViewScoreDetails;
    public static VocabularyTerm ViewBundleDetails;
    /// <summary>
    /// ShowMore and ShowLess are independent fields; toggling between them is left to whoever reads
    /// them.
    /// </summary>
    public static VocabularyTerm ShowMore;
    public static VocabularyTerm ShowLess;
    public static VocabularyTerm SelectStylesMessage;
    public static VocabularyTerm StylesSelectedCountMessage;
    public static VocabularyTerm MasterpieceSelectorInstruments;
    public static VocabularyTerm MasterpieceSelectorSubInstruments;
    public static VocabularyTerm SelectClefType;
    public static VocabularyTerm AddedToWishlistTitle;
    public static VocabularyTerm AddedToWishlistText;
    public static VocabularyTerm DoNotShowAgain;
    /// <summary>
    /// LevelCount, ArrangementCount and SubInstrumentCount are three count fields.
    /// AllArrangementsSelector and AllLevelsSelector are separate from AllInstruments and the
    /// per-family All fields.
    /// </summary>
    public static VocabularyTerm LevelCount;
    public static VocabularyTerm ArrangementCount;
    public static VocabularyTerm SubInstrumentCount;
    public static VocabularyTerm AllArrangementsSelector;
    public static VocabularyTerm AllLevelsSelector;
    
    /// <summary>
    /// The three WebShop action fields are followed by two title/message pairs, one for
    /// subscriptions and one for scores.
    /// </summary>
    public static VocabularyTerm WebShopBuy;
    public static VocabularyTerm WebShopSubscribe;
    public static VocabularyTerm WebShopFreeTrial;
    public static VocabularyTerm FromWebShopSubscriptionTitle;
    public static VocabularyTerm FromWebShopSubscriptionMessage;
    public static VocabularyTerm FromWebShopScoresTitle;
    public static VocabularyTerm FromWebShopScoresMessage;
    /// <summary>
    /// QuitAppTitle, QuitAppMessage and QuitAppConfirm form a three-field prompt whose confirm
    /// field is separate from Yes and OK.
    /// </summary>
    public static VocabularyTerm QuitAppTitle;
    public static VocabularyTerm QuitAppMessage;
    public static VocabularyTerm QuitAppConfirm;
    public static VocabularyTerm PartnerPrintBlockedTitle;
    public static VocabularyTerm PartnerPrintBlockedText;
    
    /// <summary>
    /// These four redeem-code fields form a success/error by title/message grid. Despite the
    /// Default in their names, they hold only the default VocabularyTerm value until a value is
    /// assigned.
    /// </summary>
    public static VocabularyTerm RedeemCodeDefaultSuccessTitle;
    public static VocabularyTerm RedeemCodeDefaultSuccessMessage;
    public static VocabularyTerm RedeemCodeDefaultErrorTitle;
    public static VocabularyTerm RedeemCodeDefaultErrorMessage;
}
