/// <summary>
/// Shared enums, small interfaces and a table of string constants used across the app. Every enum
/// keeps the default int backing with no explicit values except two zero anchors, so members number
/// from 0 in declaration order, and an unassigned field or default(T) reads as the first member.
/// Unity serializes enum fields by their integer value, so inserting or reordering members changes
/// the meaning of values already saved in scenes or assets. ImsRequest holds const strings that are
/// copied into each caller at compile time.
/// </summary>
[System.Serializable]
public enum CABINET_SORTING
{
    /// <summary>
    /// Value 0, so a sort field that is never assigned reads as COMPOSER.
    /// </summary>
    COMPOSER,
    STYLE,
    DIFFICULTY,
    INSTRUMENT,
    SONG,
    DOWNLOAD_DATE,
    /// <summary>
    /// Value 6, the last of the seven sort modes.
    /// </summary>
    CUSTOM
};

public enum ImagePreloaderStates
{
    /// <summary>
    /// Value 0, so an unassigned preloader state starts here; FadeIn, Waiting and FadeOut follow as
    /// 1 to 3.
    /// </summary>
    Inactice,
    FadeIn,
    Waiting,
    FadeOut,
}

public enum POSTER_LOCATION
{
    /// <summary>
    /// Cabinet is 0 and Shop is 1.
    /// </summary>
    Cabinet,
    Shop
};

public enum POSTER_SIZE
{
    /// <summary>
    /// S is 0 and M is 1, so M is the default only if set explicitly.
    /// </summary>
    S,
    M
};

public enum DefaultInstrumentNames
{
    /// <summary>
    /// The explicit 0 anchors the run, so the six instruments map to 0 through 5 in the order
    /// listed; int casts in either direction depend on this order.
    /// </summary>
    Trumpet = 0,
    Flute,
    Saxophone,
    Clarinet,
    Recorder,
    Oboe,
}

public enum GUITAR_TYPE
{
    /// <summary>
    /// The explicit 0 makes Classic 0, Bass 1 and Ukulele 2.
    /// </summary>
    Classic = 0,
    Bass,
    Ukulele
}

public enum METRONOME_STATE
{
    /// <summary>
    /// Value 0, so a metronome field that is never set reads as OFF.
    /// </summary>
    OFF,
    COUNTDOWN,
    LOOP
};

public enum MIC_ACCESS_STATE
{
    /// <summary>
    /// Seven states valued 0 to 6 with DISABLED as the default; NO_ACCESS comes last, so any
    /// ordered comparison treats it as greater than RECORDING.
    /// </summary>
    DISABLED,
    PENDING,
    READY,
    WAITING_FOR_MICROPHONE_START_DELAY,
    WAITING_FOR_METRONOME,
    RECORDING,
    NO_ACCESS
}




/// <summary>
/// Lets one item type receive its data object through Set; unlike IView, TData carries no
/// constraint here.
/// </summary>
public interface IDynamicScrollViewItem<TData>
{
    void Set(TData data);
}

public enum INTER_GUIDE_MODES
{
    /// <summary>
    /// MusicTheory is 0 and Drums is 1.
    /// </summary>
    MusicTheory,
    Drums
};

public enum FINGER_GESTURES
{
    None,     // no gesture
    Swipe,      // swipe occurred
    Pinch,       // pinch occurred
    /// <summary>
    /// Value 3; the gestures run from None at 0 to ManyFingers at 3.
    /// </summary>
    ManyFingers
}

public enum FilterType
{
    /// <summary>
    /// Eleven filter kinds valued 0 to 10, from MusicStyles at 0 to Instrument at 10.
    /// </summary>
    MusicStyles,
    Difficulty,
    Accompaniments,
    Composers,
    TomFilters,
    Duration,
    Tempo,
    Key,
    Tag,
    OriginalComposition,
    Instrument
}

public interface ISelectButtonController
{
    /// <summary>
    /// Implementers receive the SelectOptionButtonBehaviour instance itself, so they can tell which
    /// button was chosen.
    /// </summary>
    void OnButtonSelected(SelectOptionButtonBehaviour button);
}

public enum MT_SONG_TYPE
{
    /// <summary>
    /// Value 0 is the default; Rythm, Sing, Read and Poly follow as 1 to 4.
    /// </summary>
    None,

    Rythm,
    Sing,
    Read,
    Poly
}

public enum DifficultyLevelEnum
{
    /// <summary>
    /// Ten levels valued 0 to 9: Undefined is 0, Baginer is 1 and Progressive is 9, so numeric
    /// comparisons between levels follow declaration order.
    /// </summary>
    Undefined,
    Baginer,
    Very_easy,
    Easy,
    Easy_to_intermediate,
    Intermediate,
    Intermediate_to_advanced,
    Advanced,
    Upper_advanced,
    Progressive
}

// IMS

public static class ImsRequest
{
    /// <summary>
    /// Action through Take are the only constants whose text is the name with a lowercase first
    /// letter, for example LangCode gives "langCode"; from iGetSong on, each value repeats its
    /// identifier exactly.
    /// </summary>
    public const string Action = "action";
    public const string Email = "email";
    public const string Platform = "platform";
    public const string LangCode = "langCode";
    public const string TestFlight = "testFlight";
    public const string IncludeHidden = "includeHidden";
    public const string Take = "take";
    /// <summary>
    /// Because these are const, every calling assembly compiles in its own copy of the text, so a
    /// changed value takes effect only where callers are rebuilt.
    /// </summary>
    public const string iGetSong = "iGetSong";
    public const string iGetSongs = "iGetSongs";
    public const string iGetSongFiles = "iGetSongFiles";
    public const string iCheckSongStructure = "iCheckSongStructure";
    public const string iGetCurrentVersion = "iGetCurrentVersion";
    public const string iCheckForBundle = "iCheckForBundle";
    public const string DownloadCompleted = "DownloadCompleted";
    public const string iGetFullSubscriptionStatus = "iGetFullSubscriptionStatus";
    public const string iAddExtraPrintings = "iAddExtraPrintings";
    public const string iSetTomProductPurchase = "iSetTomProductPurchase";
    public const string iSetSubscriptionReceipt = "iSetSubscriptionReceipt";
    public const string iSetUserInstrument = "iSetUserInstrument";
    public const string iSetUserLevel = "iSetUserLevel";
    public const string iGetUserInfo = "iGetUserInfo";
    public const string iGetLastPoster = "iGetLastPoster";
    public const string iGetUpcomingEvent = "iGetUpcomingEvent";
    public const string iRestoreTomProducts = "iRestoreTomProducts";
    public const string iGetQuickSongs = "iGetQuickSongs";
    public const string iGetQuickPopularSongs = "iGetQuickPopularSongs";
    public const string iGetNextSongs = "iGetNextSongs";
    public const string iGetFilters = "iGetFilters";
    public const string iGetBanners = "iGetBanners";
    public const string iGetQuickNewMasters = "iGetQuickNewMasters";
    public const string iGetQuickMasters = "iGetQuickMasters";
    public const string iGetQuickCollections = "iGetQuickCollections";
    public const string CrossInstrumentSearch = "CrossInstrumentSearch";
    public const string iGetQuickSongDetails = "iGetQuickSongDetails";
    public const string iGetQuickBandDetails = "iGetQuickBandDetails";
    public const string iGetSongBundles = "iGetSongBundles";
    public const string iLogSubscriptionScoreDownload = "iLogSubscriptionScoreDownload";
    public const string iGetPostUrl = "iGetPostUrl";
    public const string iRegister = "iRegister";
    public const string iPlatformRegister = "iPlatformRegister";
    public const string iLogin = "iLogin";
    public const string iCheckSocialLogin = "iCheckSocialLogin";
    public const string iSetUserLevelInstrument = "iSetUserLevelInstrument";
    public const string iGetInstrumentMusicStyles = "iGetInstrumentMusicStyles";
    public const string iSetUserPreferredStyles = "iSetUserPreferredStyles";
    public const string iCheckDeviceLimitationWithMessage = "iCheckDeviceLimitationWithMessage";
    public const string iCheckNewPurchases = "iCheckNewPurchases";
    public const string iGetAccountData = "iGetAccountData";
    public const string iRemoveUserDevice = "iRemoveUserDevice";
    public const string iCreateFolder = "iCreateFolder";
    public const string iUpdateFolder = "iUpdateFolder";
    public const string iMoveFolder = "iMoveFolder";
    public const string iCopyFolder = "iCopyFolder";
    public const string iGetFolderIdByName = "iGetFolderIdByName";
    public const string iGetUpdatedFolder = "iGetUpdatedFolder";
    public const string iRenameFolder = "iRenameFolder";
    public const string iCheckDiscount = "iCheckDiscount";
    public const string iCheckWebSubscriptionDiscount = "iCheckWebSubscriptionDiscount";
    public const string iGetBottomBanner = "iGetBottomBanner";
    public const string iGetAllPurchases = "iGetAllPurchases";
    public const string iMarkAsDeleted = "iMarkAsDeleted";
    public const string iGetFolder = "iGetFolder";
    public const string iGetFullFolders = "iGetFullFolders";
    public const string iGetQuickAllPurchases = "iGetQuickAllPurchases";
    public const string RefreshToken = "RefreshToken";
    public const string iLogSubscriptionScoreOpen = "iLogSubscriptionScoreOpen";
    public const string iLogScoreOpen = "iLogScoreOpen";
    public const string iLogOpenSession = "iLogOpenSession";
    public const string iGetAnnotationSheet = "iGetAnnotationSheet";
    public const string iDeleteAnnotationSheet = "iDeleteAnnotationSheet";
    public const string iSetAnnotationSheet = "iSetAnnotationSheet";
    public const string iGetQuickAnnotationSheets = "iGetQuickAnnotationSheets";
    public const string iCanPrint = "iCanPrint";
    public const string iCheckPrintings = "iCheckPrintings";
    public const string iVerifyTeacherStatus = "iVerifyTeacherStatus";
    public const string iCheckTeacherStatus = "iCheckTeacherStatus";
    public const string iGetInvitations = "iGetInvitations";
    public const string iSendInvitation = "iSendInvitation";
    public const string iGetFriends = "iGetFriends";
    public const string iSendFriendRequest = "iSendFriendRequest";
    public const string iGetMyTeachers = "iGetMyTeachers";
    public const string iGetTeacherSharedData = "iGetTeacherSharedData";
    public const string iGetFriendSharedData = "iGetFriendSharedData";
    public const string iGetStudentSharedData = "iGetStudentSharedData";
    public const string iDeleteSharedRecording = "iDeleteSharedRecording";
    public const string iDeleteSharedAnnotationSheet = "iDeleteSharedAnnotationSheet";
    public const string iShareRecording = "iShareRecording";
    public const string iShareAnnotationSheet = "iShareAnnotationSheet";
    public const string iRenameStudent = "iRenameStudent";
    public const string iRenameFriend = "iRenameFriend";
    public const string iRemoveStudent = "iRemoveStudent";
    public const string iRemoveFriend = "iRemoveFriend";
    public const string iGetLastShareDate = "iGetLastShareDate";
    public const string iShareFolder = "iShareFolder";
    public const string iGetSharedRecordings = "iGetSharedRecordings";
    public const string iGetReferralLink = "iGetReferralLink";
    public const string iSetScoreRating = "iSetScoreRating";
    public const string iCheckSongRating = "iCheckSongRating";
    public const string iSetInstitution = "iSetInstitution";
    public const string iSkipWebFreeTrial = "iSkipWebFreeTrial";
    public const string iDeleteUser = "iDeleteUser";
    public const string iGetWishlist = "iGetWishlist";
    public const string iAddToWishlist = "iAddToWishlist";
    public const string iRemoveFromWishlist = "iRemoveFromWishlist";
    public const string iGetQuickSections = "iGetQuickSections";
    public const string iGetSection = "iGetSection";
    public const string iGetFullSection = "iGetFullSection";
    public const string iGetFullCategory = "iGetFullCategory";
    public const string iGetBanner = "iGetBanner";
    public const string iGetMaster = "iGetMaster";
    public const string iGetSongMaster = "iGetSongMaster";
    public const string iActivatePromoCode = "iActivatePromoCode";
    public const string iGetAppSettings = "iGetAppSettings";
}

public enum MIX_PANEL_REQUEST_TYPE
{
    /// <summary>
    /// Track is 0 and Engage is 1.
    /// </summary>
    Track,
    Engage
}

public enum MIXPANEL_TOKEN
{
    /// <summary>
    /// Seven tokens valued 0 to 6, with Test as the default and NOT_IN_USE as 6.
    /// </summary>
    Test,
    IOS,
    Android,
    PC,
    Mac,
    Students,
    NOT_IN_USE,
}

public enum JUSTTRACK_CATEGORY
{
    /// <summary>
    /// Five categories valued 0 to 4, with Login as the default.
    /// </summary>
    Login,
    Registration,
    SongDownload,
    SongOpen,
    SongClose,
}

public enum CountdownBanerState
{
    /// <summary>
    /// Value 0, so a banner state that is never set reads as Unknown rather than Disabled.
    /// </summary>
    Unknown,
    Disabled,
    Pending,
    Shown,
    Closed,
}

public enum ManagedUserType
{
    /// <summary>
    /// Teacher is 0 and therefore the default user type.
    /// </summary>
    Teacher,
    Student,
    Friend
}

public enum AudioButtonState
{
    /// <summary>
    /// Value 0, so a button state that is never set reads as Loading.
    /// </summary>
    Loading,
    Play,
    Pause,
}

public enum ImageLoadingState
{
    /// <summary>
    /// Value 0; Loading and Loaded follow as 1 and 2.
    /// </summary>
    Default,
    Loading,
    Loaded,
}
