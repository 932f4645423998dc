/*
 * Defines preference key strings as public const string members of a static class outside any
 * namespace, so callers write PlayerPrefsKeys.Name with no instance and no using directive. Banner
 * comments and one region group the keys into personal settings, tutorials, subscription,
 * onboarding, other and note-name settings, but the grouping does not change any value. The string
 * value, not the member name, identifies an entry, and several members use a string that differs
 * from their name. Some members carry Obsolete with a replacement hint, which is what the System
 * import serves.
 */
using System;

/// <summary>
/// This static class handles all playerpref keys. This is to ensure we won't use the same key twice and get into trouble
/// </summary>
public static class PlayerPrefsKeys
{
    //########################################### PERSONAL SETTINGS #########################################################

    public const string DistinctId = "DistinctId";
    /// <summary>
    /// As for most members, the string equals the member name, so renaming the member alone changes
    /// no stored entry, while editing the string points every caller at a different one.
    /// </summary>
    public const string UserLoggedIn = "UserLoggedIn";
    public const string DistinctIdIsEmail = "DistinctIdIsEmail";
    /// <summary>
    /// Obsolete is applied without its error argument, so remaining references still build and only
    /// warn; deleting the constant would instead break them until they move to
    /// SettingsManagerBehaviour.
    /// </summary>
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string InstrumentId = "InstrumentId";
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string UserInstrumentId = "UserInstrumentId";
    public const string UserLevelId = "UserLevelId";
    public const string TecherVerificationStatus = "TecherVerificationStatus";
    public const string UserEmail = "UserEmail";
    public const string UserAppleId = "UserAppleId";
    public const string SavedAppleEmail = "SavedAppleEmail";
    /// <summary>
    /// These two flags point callers to AccessManager.Instance.UserType instead; like the settings
    /// entries above, using them raises a warning, not an error.
    /// </summary>
    [Obsolete("Use AccessManager.Instance.UserType instead")]
    public const string UserIsVerifiedTeacher = "UserIsVerifiedTeacher";
    [Obsolete("Use AccessManager.Instance.UserType instead")]
    public const string UserIsVerifiedStudent = "UserIsVerifiedStudent";
    public const string ShowedAllowPushNotificationsPopup = "IOSPushNotificationToken";
    public const string NumberOfShopOpens = "NumberOfShopOpens";
    public const string UserPlayedEnoughToShowRatePopup = "UserPlayedEnoughToShowRatePopup";
    public const string AndroidLastRatePopUpDate = "AndroidLastRatePopUpDate";
    public const string LastReviewDate = "LastReviewDate";
    public const string UserRatedApp = "UserRatedApp";
    /// <summary>
    /// The two iOS rating keys are independent entries; nothing in this class couples the
    /// first-rate date to the request count.
    /// </summary>
    public const string UserRatedIOSAppFirstRateDateThisYear = "UserRatedIOSAppFirstRateDateThisYear";
    public const string UserRatedIOSAppAmountOfRatingRequestsShownThisYear = "UserRatedIOSAppAmountOfRatingRequestsShownThisYear"; 
    public const string IsNotificationPopupShown = "IsNotificationPopupShown";
    /// <summary>
    /// The stored key is the short string Lang rather than the member name, so code using a literal
    /// must write Lang to reach the same entry.
    /// </summary>
    public const string Language = "Lang";
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string SaxSubInstrument = "SaxSubInstrument3";        // 'Alt', 'Baritone', 'Bass', 'Soprano', 'Tenor'
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string RecorderSubInstrument = "RecorderSubInstrument";  // '' other types are not available yet so only one should be possible
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string ClarinetSubInstrument = "ClarinetSubInstrument";  // 'Bb', 'Eb'
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string TrumpetSubInstrument = "TrumpetSubInstrument";  // 'Bb', 'Piccolo'
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string TromboneSubInstrument = "TromboneSubInstrument";  // 'Alto', 'Bass', 'Contrabass', 'Tenor'
    /// <summary>
    /// Built from the same suffixed base as SaxSubInstrument plus Name, so both strings begin with
    /// SaxSubInstrument3.
    /// </summary>
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string SaxSubInstrumentName = "SaxSubInstrument3Name";
    /// <summary>
    /// The remaining sub-instrument name keys append Name to their instrument key unchanged, for
    /// example RecorderSubInstrument becomes RecorderSubInstrumentName.
    /// </summary>
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string RecorderSubInstrumentName = "RecorderSubInstrumentName";
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string ClarinetSubInstrumentName = "ClarinetSubInstrumentName";
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string TrumpetSubInstrumentName = "TrumpetSubInstrumentName";
    [Obsolete("Use SettingsManagerBehaviour instead")]
    public const string TromboneSubInstrumentName = "TromboneSubInstrumentName";

    //############################################# TUTORIALS ###########################################################

    public const string ShopOpenedFirstTime = "ShopOpenedFirstTime";
    /// <summary>
    /// Tutorial keys keep each string equal to its member name, one entry per member.
    /// </summary>
    public const string WishlistTutorialShown = "WishlistTutorialShown";
    public const string WishlistMessageDismissed = "WishlistMessageDismissed";
    /// <summary>
    /// The Studio keys differ only in their middle word, so a slip in that word would address a
    /// separate entry rather than the intended one.
    /// </summary>
    public const string StudioOpenedFirstTime = "StudioOpenedFirstTime";
    public const string StudioMTRythmOpenedFirstTime = "StudioMTRythmOpenedFirstTime";
    public const string StudioMTReadOpenedFirstTime = "StudioMTReadOpenedFirstTime";
    public const string StudioMTPolyOpenedFirstTime = "StudioMTPolyOpenedFirstTime";
    public const string StudioMTSingOpenedFirstTime = "StudioMTSingOpenedFirstTime";
    public const string StudioDrumsOpenedFirstTime = "StudioDrumsOpenedFirstTime";
    public const string StudioWebCamOpenedFirstTime = "StudioWebCamOpenedFirstTime";

    //########################################### SUBSCRIPTION ##########################################################

    public const string MTSubscriptionActive = "MTSubscriptionActive";
    /// <summary>
    /// Differs from MTSubscriptionActive only by the MT prefix; the two are separate entries and
    /// reading one never returns the other.
    /// </summary>
    public const string SubscriptionActive = "SubscriptionActive";
    public const string SubscriptionPlatform = "SubscriptionPlatform";
    public const string SubscriptionCancellationDate = "SubscriptionCancellationDate";
    public const string FreeTrialActive = "FreeTrialActive";
    public const string BeenSubscribed = "BeenSubscribed";
    public const string LastTimeSubscriptionStatusUpdated = "LastTimeSubscriptionStatusUpdated";
    public const string YamahaPromoExpireDate = "YamahaPromoExpireDate";
    public const string ThomannPromoExpireDate = "ThomannPromoExpireDate";

    //#################################################### ONBOARDING #####################################################

    public const string UserType = "UserType";
    public const string TeacherName = "TeacherName";
    /// <summary>
    /// The key string is LastBundleID, not the member name, so the entry is reached only through
    /// that text.
    /// </summary>
    public const string HighestBundleID = "LastBundleID";
    public const string ForceRegisterPopupPassed = "ForceRegisterPopupPassed";
    public const string IsRegistrationVar = "IsRegistrationVar";
    public const string SocialPlatformVar = "SocialPlatformVar";
    public const string IsConfigurationInProcess = "IsConfigurationInProcess";
    public const string AppOpenedFirstTime = "AppOpenedFirstTime";

    //#################################################### OTHER ###########################################################

    public const string WebLoginGuid = "WebLoginGuid";
    public const string PosterCountId = "PosterCountId";
    public const string CountdownBannerCountDate = "CountdownBannerCountDate";
    public const string InformationUpdatePending = "InformationUpdatePending";
    public const string SubscriptionPrintingsDoneIn = "SubscriptionPrintingsDoneIn";
    public const string SubscriptionScoresPrintedBefore = "SubscriptionScoresPrintedBefore";
    public const string PrintedBySubscriptionScoreId = "PrintedBySubscriptionScoreId";
    public const string HasPersonalizedFreeScores = "HasPersonalizedFreeScores";
    public const string UseVisualMetronome = "UseVisualMetronome";
    public const string BluetoothAudioLatency = "BluetoothAudioLatency";
    /// <summary>
    /// Cabinet and folder scroll positions use separate keys; the ForFolder string contains no
    /// folder id, so any per-folder split must be made by the caller.
    /// </summary>
    public const string LastCabinetScrollPosition = "LastCabinetScrollPosition";
    public const string LastScrollPositionForFolder = "LastScrollPositionForFolder";
    public const string CabinetSorting = "CabinetSorting";
    public const string CabinetGridView = "CabinetGridView";
    public const string CabinetRecentSongs = "CabinetRecentSongs";
    public const string IsCabinetTunerEnabled = "IsCabinetTunerEnabled";
    /// <summary>
    /// Deleted score ids, their shared flag and modified score ids sit under three separate keys;
    /// nothing here keeps them in step.
    /// </summary>
    public const string OfflineDeletedScoreIds = "OfflineDeletedScoreIds";
    public const string OfflineDeletedScoreIsShared = "OfflineDeletedScoreIsShared";
    public const string OfflineModifiedScoreIds = "OfflineModifiedScoreIds";
    public const string OldPurchasesRestored = "OldPurchasesRestored";
    public const string NewPurchasesLastCheckDate = "NewPurchasesLastCheckDate";
    public const string ImportBannerShowTimesLeft = "ImportBannerShowTimesLeft";
    public const string SessionTime = "SessionTime";
    /// <summary>
    /// The only member whose name and string contain an underscore; it is used as written, and the
    /// string holds no song id itself.
    /// </summary>
    public const string SelectedBigPitchShiftForSong_Group = "SelectedBigPitchShiftForSong_Group";
    public const string SelectedScoreForSong = "SelectedScoreForSong";
    /// <summary>
    /// Landscape and portrait scales sit under distinct keys, so a value saved for one orientation
    /// is never read for the other through these constants.
    /// </summary>
    public const string SelectedLandscapePagingScaleForScore = "SelectedLandscapePagingScaleForScore";
    public const string SelectedPortraitPagingScaleForScore = "SelectedPortraitPagingScaleForScore";
    public const string SelectedSmallPitchShiftForScore = "SelectedSmallPitchShiftForScore";
    public const string TunerReferenceTuning = "TunerReferenceTuning";
    public const string SelectedAccompanimentIndexForScore = "SelectedAccompanimentIndexForScore";
    public const string SelectedTempoForScore = "SelectedTempoForScore";
    /// <summary>
    /// The per-score and global hidden-cursor keys are distinct strings, so writing one leaves the
    /// other untouched.
    /// </summary>
    public const string SelectedHiddenCursorForScore = "SelectedHiddenCursorForScore";
    public const string SelectedHiddenCursorGlobal = "SelectedHiddenCursorGlobal";
    public const string SelectedSliderWithIndexForScore = "SelectedSliderWithIndexForScore";
    /// <summary>
    /// Five keys share the ConsumablePurchase prefix; each is its own entry, so writing one does
    /// not update the other four.
    /// </summary>
    public const string ConsumablePurchaseSongId = "ConsumablePurchaseSongId";
    public const string ConsumablePurchaseSongName = "ConsumablePurchaseSongName";
    public const string ConsumablePurchaseIsBundle = "ConsumablePurchaseIsBundle";
    public const string ConsumablePurchaseInstrumentId = "ConsumablePurchaseInstrumentId";
    public const string ConsumablePurchaseIsInWishlist = "ConsumablePurchaseIsInWishlist";
    /// <summary>
    /// Eight purchase-source keys run from PurchaseSource to PurchaseBannerType, each with a string
    /// equal to its name.
    /// </summary>
    public const string PurchaseSource = "PurchaseSource";
    public const string PurchaseSearchTab = "PurchaseSearchTab";
    public const string PurchaseDiscoverIsSection = "PurchaseDiscoverIsSection";
    public const string PurchaseDiscoverSectionId = "PurchaseDiscoverSectionId";
    public const string PurchaseDiscoverSectionType = "PurchaseDiscoverSectionType";
    public const string PurchaseDiscoverSectionSubType = "PurchaseDiscoverSectionSubType";
    public const string PurchaseFromDetailsPopup = "PurchaseFromDetailsPopup";
    public const string PurchaseBannerType = "PurchaseBannerType";
    public const string SubscriptionPurchaseStarted = "SubscriptionPurchaseStarted";
    public const string PreviousSubscriptionStatus = "PreviousSubscriptionStatus";
    /// <summary>
    /// The key string ends in 2, absent from the member name; an entry stored under plain
    /// LoopDoNotShow is not read through this constant.
    /// </summary>
    public const string LoopDoNotShow = "LoopDoNotShow2";
    public const string AuthToken = "AuthToken";
    /// <summary>
    /// Same pattern as LoopDoNotShow: the string carries a trailing 2 that the member name lacks.
    /// </summary>
    public const string HidePanelByDefault = "HidePanelByDefault2";
    public const string HideTitle = "HideTitle";
    /// <summary>
    /// Both window keys add a Saved prefix missing from the member names, giving SavedWindowHeight
    /// and SavedWindowWidth.
    /// </summary>
    public const string WindowHeight = "SavedWindowHeight";
    public const string WindowWidth = "SavedWindowWidth";
    public const string HasForcedFullScreen = "HasForcedFullScreen";
    public const string StudioPageMode = "StudioPageMode";
    public const string DisplayVisualInstrument = "DisplayVisualInstrument";
    public const string LastFreeTrialBannerText = "LastFreeTrialBannerText";
    public const string VisualPianoCaptionsMode = "VisualPianoCaptionsMode";
    public const string VisualPianoHideNames = "VisualPianoHideNames";
    public const string MelvotraNotationType = "MelvotraNotationType";
    public const string ShowNoteNames = "ShowNoteNames";
    public const string VisualViolinCaptionsMode = "VisualViolinCaptionsMode";
    public const string VisualViolaCaptionsMode = "VisualViolaCaptionsMode";
    public const string VisualCelloCaptionsMode = "VisualCelloCaptionsMode";
    public const string VisualGuitarCaptionsMode = "VisualGuitarCaptionsMode";
    /// <summary>
    /// Guitar, bass and ukulele each pair a CaptionsMode key with a HandMode key, while drums below
    /// have a hand key only.
    /// </summary>
    public const string VisualGuitarHandMode = "VisualGuitarHandMode";
    public const string VisualBassCaptionsMode = "VisualBassCaptionsMode";
    public const string VisualBassHandMode = "VisualBassHandMode";
    public const string VisualUkuleleCaptionsMode = "VisualUkuleleCaptionsMode";
    public const string VisualUkuleleHandMode = "VisualUkuleleHandMode";
    public const string VisualDrumsHandMode = "VisualDrumsHandMode";
    /// <summary>
    /// From here the strings use the singular CaptionMode, unlike the CaptionsMode keys above, so a
    /// pattern written for one spelling misses the other.
    /// </summary>
    public const string VisualClarinetCaptionMode = "VisualClarinetCaptionMode";
    public const string VisualFluteCaptionMode = "VisualFluteCaptionMode";
    public const string VisualOboeCaptionMode = "VisualOboeCaptionMode";
    public const string VisualRecorderCaptionMode = "VisualRecorderCaptionMode";
    public const string VisualSaxophoneCaptionMode = "VisualSaxophoneCaptionMode";
    public const string VisualTrumpetCaptionMode = "VisualTrumpetCaptionMode";
    public const string VisualRecorderSelectedMode = "VisualRecorderSelectedMode";
    public const string TunerCaptionMode = "TunerCaptionMode";  
    /// <summary>
    /// Folder ids, names and sort order use three separate keys; this class does not tie their
    /// entries together.
    /// </summary>
    public const string FoldersId = "FoldersId";
    public const string FoldersName = "FoldersName";
    public const string FoldersSort = "FoldersSort";
    public const string AutoPlayForFolder = "AutoPlayForFolder";
    public const string AutoPlayStartForFolder = "AutoPlayStartForFolder";
    public const string FolderSynchTime = "FolderSynchTime";
    /// <summary>
    /// Created folders, deleted folder ids, modified folders and their edit dates are four separate
    /// offline entries.
    /// </summary>
    public const string OfflineCreatedFolders = "OfflineCreatedFolders";
    public const string OfflineDeletedFolderIds = "OfflineDeletedFolderIds";
    public const string OfflineModifiedFolders = "OfflineModifiedFolders";
    public const string OfflineModifiedFolderEditDates = "OfflineModifiedFolderEditDates";
    public const string LastShareLoadWith = "LastShareLoadWith";
    /// <summary>
    /// The string ends in 2 while the member name does not, so the entry differs from a plain
    /// LastShareDate.
    /// </summary>
    public const string LastShareDate = "LastShareDate2";
    public const string LastFriendShareDate = "LastFriendShareDate";
    public const string OldRecordingsFixed = "OldRecordingsFixed";
    /// <summary>
    /// Keys ending in WithId hold only this fixed text; no id is part of any string defined here.
    /// </summary>
    public const string SharedAnnotationSheetLocalSynchDateWithId = "SharedAnnotationSheetLocalSynchDateWithId";
    public const string SharedFolderShownWithId = "SharedFolderShownWithId";
    public const string AnnotationSheetNotificationWithId = "AnnotationSheetNotificationWithId";
    public const string RecordingStreamedWithId = "RecordingStreamedWithId";
    public const string RecordingFetchedWithId = "RecordingFetchedWithId";
    public const string RatedSongWithId = "RatedSongWithId";
    public const string NumberOfOpeningsForSongWithId = "NumberOfOpeningsForSongWithId";
    public const string SongRateAllowDate = "SongRateAllowDate";
    /// <summary>
    /// The string adds a final 2 after the WithId text, so it is not equal to the member name.
    /// </summary>
    public const string OpenedTomContest2021ForSongWithId = "OpenedTomContest2021ForSongWithId2";
    public const string FirebaseDataSubmitted = "FirebaseDataSubmitted";
    public const string BackTrackVolume = "BackTrackVolume";
    public const string RecordingTrackVolume = "RecordingTrackVolume";
    public const string ShowCameraStreamWhileRecording = "ShowCameraStreamWhileRecording";
    public const string ShowScoresOnCameraStreamWhileRecording = "ShowScoresOnCameraStreamWhileRecording";
    public const string InvertCameraStream = "InvertCameraStream";
    public const string LastRecordingWithVideo = "LastRecordingWithVideo";
    /// <summary>
    /// The key string ends in Counter, not the member's Count, so a literal must use the longer
    /// text.
    /// </summary>
    public const string OfflineScoreOpensCount = "OfflineScoreOpensCounter";
    public const string LastMyConnectionsHeight = "LastMyConnectionsHeight";    
    public const string InstrumentsWithPurchases = "InstrumentsWithPurchases";
    public const string RoyaltyTrackerData = "RoyaltyTrackerData";
    public const string AutoSynchMyScores = "AutoSynchMyScores";
    public const string IsProductPageMuted = "IsProductPageMuted";
    public const string SongsImporterIDs = "SongsImporterIDs";
    public const string SongsImporterURLs = "SongsImporterURLs";
    public const string LastOpenedTab = "LastOpenedTab";
    public const string IsBySubscription503Fixed = "IsBySubscription503Fixed";
    public const string AndroidAAudio = "AndroidAAudio";

    #region Note Names Preferences
    /// <summary>
    /// Note-name display settings grouped in a region; each string equals its member name.
    /// </summary>
    public const string NoteNameVerticalPos = "NoteNameVerticalPos";
    /// <summary>
    /// The label and font maximum scales are stored under distinct keys, as are the two
    /// transparencies below.
    /// </summary>
    public const string NoteNameMaxScale = "NoteNameMaxScale";
    public const string NoteNameFontMaxScale = "NoteNameFontMaxScale";
    public const string NoteNameScalindMode = "NoteNameScalindMode";
    public const string NoteNameTransparency = "NoteNameTransparency";
    public const string NoteNameFontTransparency = "NoteNameFontTransparency";
    public const string NoteNameFont = "NoteNameFont";
    /// <summary>
    /// Last key in the class; a new key needs a string not already used above, since nothing here
    /// rejects repeats.
    /// </summary>
    public const string NoteNameColorMode = "NoteNameColorMode"; 
    #endregion
}
