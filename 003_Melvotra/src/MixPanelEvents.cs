/*
 * Central list of string labels for app events and for a few operation keywords, grouped by
 * comments into areas such as accounts, scores, shop, notifications, subscriptions, folders,
 * sharing, profile and onboarding. Keeping the fields here means each label's text is spelled in
 * one place. Only the first two members are const, and the rest are static string fields. The
 * values are not uniform in form: some are spaced phrases and others are joined words, so any
 * comparison must use the exact field value.
 */
using UnityEngine;

public static class MixPanelEvents
{
    /// <summary>
    /// These two are compile-time constants, so their text is copied into callers when those are
    /// compiled, and they can appear as switch case labels or attribute arguments.
    /// </summary>
    public const string BySubscription503Fixed = "BySubscription503Fixed";
    public const string WebShopRedirect = "WebShopRedirect";

    /// <summary>
    /// Unlike the two constants above, these are ordinary static fields read at run time. Any code
    /// can assign a new value, and every later reader then gets it.
    /// </summary>
    public static string AppOpen = "App opened";

    /// <summary>
    /// The sign-up labels are a base text plus Start, Fail and Success variants that repeat the
    /// base with a suffix.
    /// </summary>
    public static string SignUp = "Sign-up";
    public static string SignUpStart = "Sign-up Start";
    public static string SignUpFail = "Sign-up Fail";
    public static string SignUpSuccess = "Sign-up Success";

    /// <summary>
    /// The log-in group follows the same base-plus-suffix pattern as sign-up.
    /// </summary>
    public static string Login = "Log in";
    public static string LoginStart = "Log in Start";
    public static string LoginFail = "Log in Fail";
    public static string LoginSuccess = "Log in Success";

    /// <summary>
    /// Kept apart from both groups above: its text names a log-in that happens inside the sign-up
    /// flow.
    /// </summary>
    public static string LoginDuringSignUp = "Log in during Sign-up";

    public static string NewAccountCreated = "New Account Created";
    public static string AccountConfigurationStart = "Account Configuration Start";
    public static string AccountConfigurationComplete = "Account Configuration Complete";

    public static string LogOut = "Log out"; 

    //ScoresList
    public static string NewScoreDownloadPressed = "New Score Download Pressed";
    public static string NewScoreDownloaded = "New Score Downloaded";

    public static string ScoreOpened = "Score Opened";
    public static string ScoreClosed = "Score Closed";

    public static string TempoSet = "TempoSet";
    /// <summary>
    /// Field names and values can differ. ScoreButton's text speaks of a score part button, so
    /// match recorded labels by value, not by field name.
    /// </summary>
    public static string ScoreButton = "Score part button pressed";

    /// <summary>
    /// Like TempoSet, this value is joined words with no spaces, unlike its spaced neighbours.
    /// </summary>
    public static string RecordingSaved = "RecordingSaved";

    public static string ScoreDeleted = "Score deleted";

    //Store List
    public static string ShopOpened = "Shop opened";
    public static string ShopClosed = "Shop closed";
    /// <summary>
    /// Shop and music theory each get a paired opened and closed label.
    /// </summary>
    public static string MusicTheoryOpened = "Music Theory opened";
    public static string MusicTheoryClosed = "Music Theory closed";

    public static string ShopBuyButton = "Shop buy button click";
    public static string ShopAudioPlayer = "Shop audioplayer used";
    public static string ShopBundleAudioPlayer = "Shop bundle audioplayer used";

    public static string ShopBottomMenu = "Shop bottom menu pressed";
    public static string ShopBrowse = "Shop browse used";
    public static string ShopBundles = "Shop bundles used";

    public static string ShopBanner = "Shop banner pressed";
    public static string ShopScoreImage = "Shop score image pressed";
    public static string ShopBundleImage = "Shop bundle image pressed";
    /// <summary>
    /// These two field names end in Image, while their text says "line pressed".
    /// </summary>
    public static string ShopBundleLineImage = "Shop bundle line pressed";
    public static string ShopBandLineImage = "Shop band line pressed";
    public static string MusicTheoryImage = "Music Theory image pressed";

    public static string InstrumentShop = "Instrument shop";

    /// <summary>
    /// These instrument and level labels name where the change was made: the account popup, the
    /// web, or the welcome guide.
    /// </summary>
    public static string InstrumentAccount = "Instrument changed in view account popup";
    public static string LevelAccount = "Level changed in view account popup";
    public static string UserInfoChangedFromWeb = "User info changed from web";

    public static string InstrumentTutorial = "Instrument selected in welcome guide";

    /// <summary>
    /// Differs from the three labels above by naming no screen in its text.
    /// </summary>
    public static string UserInstrumentChange = "User Instrument Change";

    public static string StoreInitialized = "Store Initialized";

    public static string ScorePurchaseClick = "Score Purchase Click";
    public static string ScorePurchased = "Score Purchased";

    public static string BundlePurchaseClick = "Bundle Purchase Click";
    public static string BundlePurchased = "Bundle Purchased";

    /// <summary>
    /// One label is for a restore of all purchases and one for each single product.
    /// </summary>
    public static string PurchasesRestored = "Purchases restored";
    public static string ProductRestored = "Product restored";

    public static string WebPurchases = "Web purchases imported";
    public static string WebPurchasesExported = "Web purchases exported";

    public static string LanguageChanged = "Language changed";

    public static string LocalStorageCleared = "Local storage cleared";
    public static string TutorialViewed = "Tutorial viewed";

    public static string WelcomeScreen2023 = "WelcomeScreen2023";
    public static string LoginScreen2023 = "LoginScreen2023";
    public static string RegisterScreen2023 = "RegisterScreen2023";

    /// <summary>
    /// The field names say Tutorial, while the text says welcome guide.
    /// </summary>
    public static string ForcedTutorialProceed = "Forced Welcome guide proceed";
    public static string ForcedTutorialFinished = "Forced Welcome guide finished";

    //Rate
    public static string RatePopupShow = "Rate Popup Show";
    /// <summary>
    /// Rate labels cover showing the popup and a submitted review.
    /// </summary>
    public static string UserReview = "User review";

    //Notifications
    public static string NotificationsPopupShow = "Notifications Popup Show";
    public static string NotificationsEnableClick = "Notifications Enable Click";
    /// <summary>
    /// Two notification-permission labels: one for a change and one for the current status.
    /// </summary>
    public static string NotificationsPermissionChanged = "Notifications Permission Changed";
    public static string NotificationsPermissionStatus = "Notifications Permission Status";

    public static string OurValues = "Our values";

    public static string ContactUs = "Contact us";
    public static string ContactUsWrongInput = "Contact us Wrong Input";

    public static string ViewLog = "View log";


    public static string PushNotificationOpened = "Push notification opened";
    public static string InitializePurchasesFailed = "Initialize Purchases Failed";

    public static string SongUnavailable = "Song Unavailable";
    public static string UnapprovedProducts = "Unapproved products";

    public static string PosterShowed = "Poster showed";
    public static string PosterClosed = "Poster closed";
    public static string PosterButtonClicked = "Poster button clicked";

    /// <summary>
    /// The field name says last session, while the text says previous session.
    /// </summary>
    public static string LastSessionTime = "Previous Session Time";

    /// <summary>
    /// The text carries a suffix that the field name lacks.
    /// </summary>
    public static string StudioMode = "Studio Mode Fixed";

    /// <summary>
    /// These three values are short lowercase words, one with an underscore, unlike the event
    /// phrases around them. The field names call them actions: set once, set and add.
    /// </summary>
    public static string ActionSetOnce = "set_once";
    public static string ActionSet = "set";
    public static string ActionAdd = "add";

    //SaveUserDataOnZapier
    public static string ZapierRequestSuccess = "ZapierRequestSuccess";
    /// <summary>
    /// Each request group here has Sent, Success and Error entries for the stages of one request.
    /// </summary>
    public static string ZapierRequestError = "ZapierRequestError";
    public static string ZapierRequestSent = "ZapierRequestSent";

    //Mailchimp
    public static string MailchimpRequestSuccess = "ZapierRequestSuccess";
    public static string MailchimpRequestError = "ZapierRequestError";
    public static string MailchimpRequestSent = "ZapierRequestSent";

    //Log Publisher Statistics
    public static string LogPublisherStatisticsSent = "LogPublisherStatisticsSent";
    /// <summary>
    /// Same Sent, Success and Error pattern for a third kind of request.
    /// </summary>
    public static string LogPublisherStatisticsSuccess = "LogPublisherStatisticsSuccess";
    public static string LogPublisherStatisticsError = "LogPublisherStatisticsError";

    /// <summary>
    /// From here through OfflineScoreOpenings, nearly every value is its field name spelled out
    /// verbatim.
    /// </summary>
    public static string MyAccountLoaded = "MyAccountLoaded";
    public static string TeacherVerificationOpened = "TeacherVerificationOpened";
    public static string TeacherVerified = "TeacherVerified";
    public static string TeacherVerificationSkipped = "TeacherVerificationSkipped";
    public static string StudentInvitationsOpened = "StudentInvitationsOpened";
    public static string StudentInvited = "StudentInvited";
    public static string ColleagueInvited = "ColleagueInvited";
    public static string ViewAccountProblem = "ViewAccountProblem";
    public static string AllPurchasesOpened = "AllPurchasesOpened";
    public static string AllPurchasesLoaded = "AllPurchasesLoaded";
    public static string ImportSelectedPurchasesClick = "ImportSelectedPurchasesClick";
    public static string AllPurchasesSwitchedToDeleteMode = "AllPurchasesSwitchedToDeleteMode";
    public static string AllPurchasesDeleteConfirmed = "AllPurchasesDeleteConfirmed";


    /// <summary>
    /// Subscription labels cover the premium screens, trial, purchase, failure and status changes.
    /// </summary>
    public static string GoPremiumOpened = "GoPremiumOpened";
    public static string FreeTrialPopupOpened = "FreeTrialPopupOpened";
    public static string FreeTrialBannerClick = "FreeTrialBannerClick";
    public static string SubscriptionReceipt = "SubscriptionReceipt";
    public static string SubscriptionPurchaseClick = "SubscriptionPurchaseClick";
    public static string SubscriptionPurchased = "SubscriptionPurchased";
    public static string SubscriptionFreeTrial = "SubscriptionFreeTrial";
    public static string SubscriptionConverted = "SubscriptionConverted";
    public static string SubscriptionDetailsOpened = "SubscriptionDetailsOpened";
    public static string SubscriptionChangedFromAnotherDevice = "SubscriptionChangedFromAnotherDevice";
    public static string SubscriptionPurchaseFailed = "SubscriptionPurchaseFailed";
    public static string UserSubscriptionDataDetails = "UserSubscriptionDataDetails";
    public static string LocalStoreSubscriptionStatusChange = "LocalStoreSubscriptionStatusChange";
    public static string LocalStoreSubscriptionFromTrialToPaid = "LocalStoreSubscriptionFromTrialToPaid";
    public static string TestSubscriptionRenewal = "TestSubscriptionRenewal";
    public static string FullSubscriptionStatus = "FullSubscriptionStatus";
    public static string DeviceLimitReached = "DeviceLimitReached";
    public static string OnApplicationFocus = "OnApplicationFocus";
    public static string OnPurchaseFailed = "OnPurchaseFailed";
    public static string AnnotationSynchronizationTiming = "AnnotationSynchronizationTiming";
    public static string AnnotationSynchronizationFailed = "AnnotationSynchronizationFailed";
    public static string AudioInitializationCompleted = "AudioInitializationCompleted";
    public static string AppleSearchAdsAttribution = "AppleSearchAdsAttribution";
    public static string AppTrackingTransparencyAuthorizationStatus = "AppTrackingTransparencyAuthorizationStatus";

    public static string UploadedAnnotationSheet = "UploadedAnnotationSheet";
    public static string LogOutWrongToken = "LogOutWrongToken";
    public static string InconsistentTimingXML = "InconsistentTimingXML";
    public static string PlaySettingUsed = "PlaySettingUsed";
    public static string PlayGuideNavigation = "PlayGuideNavigation";
    public static string PushNotificationsPopupClosed = "PushNotificationsPopupClosed";
    public static string Extra4PrintingsPurchased = "Extra4PrintingsPurchased";
    public static string ScorePrintConfirmationShown = "ScorePrintConfirmationShown";
    public static string Extra4PrintingsShown = "Extra4PrintingsShown";
    public static string SkipFreeTrialShown = "SkipFreeTrialShown";
    public static string ScorePrintGenerated = "ScorePrintGenerated";
    public static string AnnotationSheetEdited = "AnnotationSheetEdited";

    /// <summary>
    /// Folder labels cover creation, syncing, import, renaming, autoplay and restore.
    /// </summary>
    public static string FolderCreated = "FolderCreated";
    public static string FolderOpened = "FolderOpened";
    public static string FolderSynched = "FolderSynched";
    public static string FolderUpdated = "FolderUpdated";
    public static string FolderImported = "FolderImported";
    public static string FolderImportFailed = "FolderImportFailed";
    public static string FolderRenamed = "FolderRenamed";
    public static string FolderAutoPlay = "FolderAutoPlay";
    public static string FolderAutoPlayStart = "FolderAutoPlayStart";
    public static string FolderRestoredId = "FolderRestoredId";
    /// <summary>
    /// Breaks the joined-word pattern of the folder labels around it with a spaced value.
    /// </summary>
    public static string NumberOfFoldersCreated = "Number of Folders Created";

    /// <summary>
    /// Sharing labels, one for each kind of content shared and one for the popup that announces new
    /// shared content.
    /// </summary>
    public static string SharedContentPopupOpened = "SharedContentPopupOpened";
    public static string SharedDataFetched = "SharedDataFetched";
    public static string AnnotationsShared = "AnnotationsShared";
    public static string RecordingShareStarted = "RecordingShareStarted";
    public static string RecordingShared = "RecordingShared";
    public static string FolderShared = "FolderShared";
    public static string NewSharedContentPopUpShowed = "NewSharedContentPopUpShowed";

    public static string VideoRecordingShared = "VideoRecordingShared";
    public static string ScoreShared = "ScoreShared";

    
    public static string SongRatingSubmitted = "SongRatingSubmitted";
    public static string SongRatingError = "SongRatingError";
    public static string CheaterFound = "CheaterFound";
    public static string MaxNumberOfRequestRestartsReached = "MaxNumberOfRequestRestartsReached";
    public static string SongOpenedFromShop = "SongOpenedFromShop";
    public static string PermissionRequired = "PermissionRequired";
    /// <summary>
    /// Video recording labels run from start through finish, transcoding, unsaved and sharing
    /// error.
    /// </summary>
    public static string VideoRecordingStarted = "VideoRecordingStarted";
    public static string VideoRecordingFinished = "VideoRecordingFinished";
    public static string VideoRecordingNotSaved = "VideoRecordingNotSaved";
    public static string VideoRecordingTranscoded = "VideoRecordingTranscoded";
    public static string VideoRecordingSharingError = "VideoRecordingSharingError";
    public static string OfflineScoreOpenings = "OfflineScoreOpenings";

    public static string DebugLog = "DebugLog";
    /// <summary>
    /// The wishlist labels return to spaced text.
    /// </summary>
    public static string AddedToWishlist = "Added To Wishlist";
    public static string RemovedFromWishlist = "Removed From Wishlist";
    /// <summary>
    /// The field name starts with Profile, but the text does not.
    /// </summary>
    public static string ProfileWishlistItemCount = "Wishlist Item Count";

    public static string CTAGoPremium = "CTA Go Premium";

    /// <summary>
    /// Countdown banner labels for shown, click and closed.
    /// </summary>
    public static string CountdownBannerShown = "Countdown Banner Shown";
    public static string CountdownBannerClick = "Countdown Banner Click";
    public static string CountdownBannerClosed = "Countdown Banner Closed";

    /// <summary>
    /// These "Number of Open" labels are distinct from ProfileOpen, MyScoresOpen, DiscoverOpen and
    /// SearchOpen below, whose text differs.
    /// </summary>
    public static string NumberOfOpenProfile = "Number of Open Profile";
    public static string NumberOfOpenMyScores = "Number of Open My Scores";
    public static string NumberOfOpenDiscover = "Number of Open Discover";
    public static string NumberOfOpenSearch = "Number of Open Search";

    /// <summary>
    /// Each label names one entry on the profile screen, and every value starts with "Profile"
    /// except ActiveDeviceRemoved.
    /// </summary>
    public static string ProfileOpen = "Profile Open";
    public static string ProfileChangeEmail = "Profile Change Email";
    public static string ProfileChangePassword = "Profile Change Password";
    public static string ProfileChangeLevel = "Profile Change Level";
    public static string ProfileChangeInstrument = "Profile Change Instrument";
    public static string ProfileMyTeachers = "Profile My Teachers";
    public static string ProfileMyStudents = "Profile My Students";
    public static string ProfileMyColleagues = "Profile My Colleagues";
    public static string ProfileTeacherVerification = "Profile Teacher Verification";
    public static string ProfileManageSubscription = "Profile Manage Subscription";
    public static string ProfileFAQ = "Profile FAQ";
    public static string ProfileContactUs = "Profile Contact Us";
    public static string ProfileEditActiveDevices = "Profile Edit Active Devices";
    /// <summary>
    /// Its text does not start with "Profile", unlike the rest of the group.
    /// </summary>
    public static string ActiveDeviceRemoved = "Active Device Removed";
    public static string ProfileGiftCard = "Profile Gift Card";
    public static string ProfileReferFriend = "Profile Refer Friend";
    public static string ProfileRedeemCode = "Profile Redeem Code";
    public static string ProfileChangeLanguage = "Profile Change Language";
    public static string ProfilePrivacy = "Profile Privacy";
    public static string ProfileTerms = "Profile Terms";
    public static string ProfileRateApp = "Profile Rate App";
    public static string ProfileDeleteAccount = "Profile Delete Account";

    /// <summary>
    /// Auto synch follows the Set, Start, Finish and Fail pattern.
    /// </summary>
    public static string AutoSynchSet = "Auto Synch Set";
    public static string AutoSynchStart = "Auto Synch Start";
    public static string AutoSynchFinish = "Auto Synch Finish";
    public static string AutoSynchFail = "Auto Synch Fail";

    /// <summary>
    /// Go premium labels for each offer variant, the plan view, the selector and the call to
    /// action.
    /// </summary>
    public static string GoPremiumFreeTrial = "Go Premium Free Trial";
    public static string GoPremiumNoTrial = "Go Premium No Trial";
    public static string GoPremiumViewPlans = "Go Premium View Plans";
    public static string GoPremiumSubscriptionSelector = "Go Premium Subscription Selector";
    public static string GoPremiumCTA = "Go Premium CTA";

    /// <summary>
    /// Settings, tuner, discover, search and product page labels; the discover entries also cover
    /// its sections, banner and category.
    /// </summary>
    public static string MyScoresSettings = "My Scores Settings";
    public static string FolderSettings = "Folder Settings";
    public static string TunerOpen = "Tuner Open";
    public static string DiscoverOpen = "Discover Open";
    public static string DiscoverLoaded = "Discover Loaded";
    public static string DiscoverSection = "Discover Section";
    public static string DiscoverChangeInstrument = "Discover Change Instrument";
    public static string DiscoverBanner = "Discover Banner";
    public static string DiscoverCategory = "Discover Category";
    public static string SearchOpen = "Search Open";
    public static string SearchChangeInstrument = "Search Change Instrument";
    public static string MyScoresOpen = "My Scores Open";
    public static string MasterpieceDetailsOpened = "Masterpiece Details Opened";
    public static string MasterpieceProductPageOpened = "Masterpiece Product Page Opened";
    public static string ProductPageOpened = "Product Page Opened";
    /// <summary>
    /// The field names spell "OnBoarding" while the text spells "Onboarding", so the case differs
    /// between name and value.
    /// </summary>
    public static string OnBoardingInstrumnetSelectionShown = "Onboarding Instrumnet Selection Shown";
    public static string OnBoardingLevelSelectionShown = "Onboarding Level Selection Shown";
    public static string OnBoardingStyleSelectionShown = "Onboarding Style Selection Shown";
}
