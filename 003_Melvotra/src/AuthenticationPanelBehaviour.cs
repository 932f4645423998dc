/*
 * Runs account sign-up and sign-in: it checks a typed email and password, gets an email and user
 * id from the Google, Facebook or Apple SDK where the platform allows, or opens a browser page and
 * later polls the server with a random login id. Every path posts an encrypted "email password"
 * string, or that id, through RegisterNewAccountCoroutine, LoginCoroutine or CheckWebLogin.
 * Replies go through ProcessLogin to OnSuccessfulLoginOrRegistration, which resets local data on
 * an account switch and opens the next screen. The registration flag and platform are statics
 * saved in PlayerPrefs and shared by the SDK callbacks and Relogin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DG.Tweening;
using Facebook.Unity;
using Melvotra.Framework;
using Google;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using AppleAuth.Extensions;

/// <summary>
/// One component serves both the register layout and the login layout. Which one it is follows from
/// which input fields are assigned, so OnOpened and Update check CreateEmail, CreatePassword,
/// LoginEmail and LoginPassword for null before touching them.
/// </summary>
public class AuthenticationPanelBehaviour : PanelBase
{
    /// <summary>
    /// Verbose mode is on, so every debug.IsVerbose check below passes. Request fields, including
    /// the encrypted data and the device identifiers, are then written to the log.
    /// </summary>
    private readonly DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);

    /// <summary>
    /// Read only by IsUsingSocialSdk and only for Facebook. It lets the Facebook SDK run in the
    /// editor, while PC and Mac builds still go to the web login.
    /// </summary>
    public bool UseFacebookSDKInEditor;
    /// <summary>
    /// Shortcuts that CheckEmail accepts as valid emails when the Mixpanel token type is Test. Each
    /// one also needs a matching branch in LoginCoroutine, which swaps a shortcut typed as both
    /// email and password for a full test account.
    /// </summary>
    [NonSerialized]
    public static HashSet<string> devAccountsShortcuts = new HashSet<string>{"a", "b","c","d","mda","mdb","mde","mdy","mdye","mdt","mdf","mp"};

    /// <summary>
    /// Cached in _isRegistration after the first read from PlayerPrefs; 1 means true, and a missing
    /// key reads as 0, so false. The setter writes through and saves at once, so the flag survives
    /// the app losing focus or restarting while a browser login is pending. SDK callbacks,
    /// ProcessLogin and Relogin later pick register or login from it.
    /// </summary>
    public static bool IsRegistration
    {
        get
        {
            if (!_isRegistration.HasValue)
            {
                _isRegistration = PlayerPrefs.GetInt("IsRegistrationVar", 0) == 1;
            }

            return _isRegistration.Value;
        }
        private set
        {
            _isRegistration = value;
            PlayerPrefs.SetInt("IsRegistrationVar", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Stored as the enum's integer, so the order of the SocialPlatform members is part of the
    /// saved data. A missing key reads as 0, which is Melvotra, and reordering the members would
    /// make saved values name another platform.
    /// </summary>
    public static SocialPlatform CurrentSocialPlatform
    {
        get
        {
            if (!_currentSocialPlatform.HasValue)
            {
                _currentSocialPlatform = (SocialPlatform)PlayerPrefs.GetInt("SocialPlatformVar", 0);
            }

            return _currentSocialPlatform.Value;
        }
        private set
        {
            _currentSocialPlatform = value;
            PlayerPrefs.SetInt("SocialPlatformVar", (int)value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// GetSocialPlatformString lowercases these names for the server's platform field and for the
    /// web-login query. Renaming a member therefore changes what is sent; for example Google is
    /// sent as "google".
    /// </summary>
    [Serializable]
    public enum SocialPlatform
    {
        Melvotra,
        Google,
        Facebook,
        Apple
    }

    public SelectInstrumentsMenuBehaviour SelectInstrumentsMenu;

    [Header("UI")]
    public OrientationScaleBehaviour Scaler;
    public InputField CreateEmail, CreatePassword, LoginEmail, LoginPassword;
    public Text MessageText;
    public GameObject WarningStripe;
    public Text WarningText;
    public RectTransform facebookButton, googleButton, appleButton;
    public ControlButtonsBehaviour ControlButtons;
    [Header("Panels")]
    public Animator ViewAccountPanel;
    public Animator NewPurchasesPanel;
    public PanelBase RegistrationInstrumentPanel;
    public ActiveDevicesPanelBehaviour ActiveDevicesPanel;

    [Header("Debug")]
    public bool areDeleteButtonsEnabled = false;
    public GameObject DeleteAccountFacebook;
    public GameObject DeleteAccountGoogle;
    public GameObject DeleteAccountApple;

    /// <summary>
    /// Holds the latest Graph API result. FBGetInfoCallback stores into it and reads back from it,
    /// and OnLogout clears it when Facebook is logged in.
    /// </summary>
    static IResult lastFBResult;
    static GoogleSignInUser googleUser;
    /// <summary>
    /// Created on the first native Apple login and kept for the rest of the run. Update pumps it
    /// every frame while the panel is open, and that per-frame call is how the Apple sign-in
    /// library delivers its success and failure callbacks.
    /// </summary>
    static IAppleAuthManager appleAuthManager;
    
    /// <summary>
    /// Null means the value has not been read from PlayerPrefs yet in this run.
    /// </summary>
    static bool? _isRegistration;
    static SocialPlatform? _currentSocialPlatform;

    /// <summary>
    /// Credentials of the last request, kept so Relogin can repeat it after the user frees a slot
    /// in the active-devices panel. For social platforms the password slot holds the provider's
    /// user id. ClearReloginData blanks them on every outcome except the device-limit popup.
    /// </summary>
    string reloginEmail;
    string reloginPassword;

    /// <summary>
    /// Put in place of a blank or null email when the encrypted string is built, so the string
    /// always has the form "email password". For example, a null email and user id "u1" become
    /// "NO_EMAIL u1".
    /// </summary>
    private const string NO_EMAIL_STUB = "NO_EMAIL";

    void Awake()
    {
        // Login::Delete buttons
        if (DeleteAccountFacebook != null)
        {
            // The three delete-account buttons show only when areDeleteButtonsEnabled is set and
            // Mixpanel uses the Test token. Each button is optional and is skipped when it is not
            // assigned.
            DeleteAccountFacebook.SetActive(areDeleteButtonsEnabled && MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test);
        }

        if (DeleteAccountGoogle != null)
        {
            DeleteAccountGoogle.SetActive(areDeleteButtonsEnabled && MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test);
        }

        if (DeleteAccountApple != null)
        {
            DeleteAccountApple.SetActive(areDeleteButtonsEnabled && MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test);
        }

        if (ControlButtons != null)
        {
            ControlButtons.Initialize();
        }
    }

    /// <summary>
    /// Resets the form each time the panel opens. The tracked event is chosen by whether
    /// CreateEmail is assigned, which tells the register layout from the login layout. The login
    /// email is prefilled from "UserEmail", which OnSuccessfulLoginOrRegistration writes, while
    /// both password fields are always cleared.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();
        ResetMessage();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(CreateEmail != null ? MixPanelEvents.RegisterScreen2023 : MixPanelEvents.LoginScreen2023);

        if (CreateEmail != null)
        {
            CreateEmail.text = "";
        }

        if (CreatePassword != null)
        {
            CreatePassword.text = "";
        }

        if (LoginEmail != null)
        {
            LoginEmail.text = PlayerPrefs.GetString("UserEmail", "");
        }

        if (LoginPassword != null)
        {
            LoginPassword.text = "";
        }

        // Forces both a resolution pass and an orientation pass, so the Scaler is refreshed even
        // though no rotation happened.
        UpdateLayout(true, true);

        // A saved WebLoginGuid means a browser login was started earlier and not yet cleared, so
        // the server is asked at once whether it has finished.
        if (PlayerPrefs.HasKey("WebLoginGuid"))
        {
            StartCoroutine(CheckWebLogin());
        }
    }

    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

        // The scaler runs only on orientation changes, while the fullscreen button is refreshed on
        // every call.
        if (Scaler != null & hasOrientationChanged)
        {
            Scaler.UpdateOrientation();
        }
        if (ControlButtons != null)
        {
            ControlButtons.UpdateFullscreenButton();
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();

        // Dropping WebLoginGuid stops a later OnOpened, focus change or Relogin from polling for a
        // browser login that was started before the panel closed.
        ClearWebLogin();
    }

    public void ResetMessage()
    {
        // Hides the error stripe and shows MessageText again. It then calls Awake of the
        // TranslateBehaviour on MessageText directly, so that component runs its start-up logic on
        // the text once more.
        WarningStripe.SetActive(false);
        MessageText.gameObject.SetActive(true);
        MessageText.GetComponent<TranslateBehaviour>().Awake();
    }

    /// <summary>
    /// Afterwards exactly one of the two areas is visible: errors go into WarningText on the
    /// stripe, other messages go into MessageText, and the hidden area keeps its old text.
    /// </summary>
    public void SetMessage(string message, bool isError = false)
    {
        WarningStripe.SetActive(isError);
        MessageText.gameObject.SetActive(!isError);
        if (isError)
        {
            WarningText.text = message;
        }
        else
        {
            MessageText.text = message;
        }
    }

    public void OnCreateButtonClick()
    {
        // IsRegistration is set before any check, so it is saved even when the attempt stops
        // early. SignUpStart is tracked before validation, so invalid input still counts as a
        // started sign-up.
        IsRegistration = true;

        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            SetMessage(VOCABULARY.NoInternetConnection.Get(), true);
            return;
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.SignUpStart, new Dictionary<string, string>
        { 
            { "Email", CreateEmail.text },
            { "Platform", SocialPlatform.Melvotra.ToString() }
        });

        // The email is checked by CheckEmail before the empty-password check. The email is
        // lowercased for the request, while the password is sent exactly as typed.
        if (!CheckEmail(CreateEmail.text))
        {
            SetMessage(VOCABULARY.WrongEmailFormat.Get(), true);
            return;
        }
        if (CreatePassword.text == "")
        {
            SetMessage(VOCABULARY.PasswordEmpty.Get(), true);
            CreatePassword.text = "";
            return;
        }
        StartCoroutine(
            RegisterNewAccountCoroutine(CreateEmail.text.ToLower(), CreatePassword.text, false, SocialPlatform.Melvotra)
        );
    }

    public void OnLoginButtonClick()
    {
        IsRegistration = false;

        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            SetMessage(VOCABULARY.NoInternetConnection.Get(), true);
            return;
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.LoginStart, new Dictionary<string, string>
        { 
            { "Email", LoginEmail.text },
            { "Platform", SocialPlatform.Melvotra.ToString() }
        });

        if (!CheckEmail(LoginEmail.text))
        {
            SetMessage(VOCABULARY.WrongEmailFormat.Get(), true);
            return;
        }
        // An empty password on login shows the incorrect-data title and text joined by ": ",
        // rather than the password-empty message used on registration.
        if (LoginPassword.text == "")
        {
            SetMessage(VOCABULARY.IncorrectDataTitle.Get() + ": " + VOCABULARY.IncorrectDataText.Get(), true);
            return;
        }
        StartCoroutine(
            LoginCoroutine(LoginEmail.text.ToLower(), LoginPassword.text, false, SocialPlatform.Melvotra)
        );
    }

    /// <summary>
    /// Chooses between the native SDK and RedirectToWebLogin. Melvotra never uses an SDK. Google
    /// uses one only outside PC, Mac and the editor; Facebook outside PC and Mac, and in the editor
    /// only with UseFacebookSDKInEditor; Apple only on iOS. For example, an Android build returns
    /// true for Google and Facebook and false for Apple.
    /// </summary>
    bool IsUsingSocialSdk(SocialPlatform socialPlatform)
    {
        switch (socialPlatform)
        {
            case SocialPlatform.Melvotra:
                return false;
            case SocialPlatform.Google:
                // can only use socials sdk directly on mobile
                return !MyPlatform.PC && !MyPlatform.MAC && !MyPlatform.EDITOR;
            case SocialPlatform.Facebook:
                // can only use socials sdk directly on mobile (and on pc if UseFacebookSDKInEditor enabled, for testing standalone builds)
                return !MyPlatform.PC && !MyPlatform.MAC && (!MyPlatform.EDITOR || UseFacebookSDKInEditor);
            case SocialPlatform.Apple:
                return MyPlatform.IOS;
            default:
                return false;
        }
    }

    public void OnLoginByGoogle(bool isRegistration = false)
    {
        IsRegistration = isRegistration;

        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            SetMessage(VOCABULARY.NoInternetConnection.Get(), true);
            return;
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(isRegistration ? MixPanelEvents.SignUpStart : MixPanelEvents.LoginStart, new Dictionary<string, string>
        {
            { "Platform", SocialPlatform.Google.ToString() }
        });

        // The preloader opens before a path is chosen. The cancel, fault and unknown branches
        // below close it, and on success the register or login coroutine takes it over.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        if (!IsUsingSocialSdk(SocialPlatform.Google))
        {
            RedirectToWebLogin(SocialPlatform.Google);
        }
        else
        {
            // can only use socials sdk directly on mobile

            if (GoogleSignIn.Configuration == null)
            {
                // Configuration is a static on GoogleSignIn and is set only once per run. It asks
                // for an id token, an auth code and the email, and the email is what the server
                // receives.
                GoogleSignIn.Configuration = new GoogleSignInConfiguration
                {
                    RequestIdToken = true,
                    UseGameSignIn = false,
                    RequestAuthCode = true,
                    RequestEmail = true
                };
                Debug.Log("Google sign-in Initialized");
            }
            Debug.Log("Google sign-in Starting autentication");

            // The continuation tests IsCanceled and IsFaulted before IsCompleted because a Task
            // reports IsCompleted as true for every final state, canceled and faulted included.
            // Moving the IsCompleted branch up would treat failures as successes and read
            // task.Result.
            GoogleSignIn.DefaultInstance.SignIn().ContinueWith(
            task =>
            {
                if (task.IsCanceled)
                {
                    Debug.Log("Authentication canceled");
                    BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
                    MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
                    {
                        { "Platform", SocialPlatform.Google.ToString() },
                        { "Reason", "User Canceled" }
                    });
                }
                else if (task.IsFaulted)
                {
                    Debug.Log("Authentication failed");
                    SetMessage(isRegistration ? VOCABULARY.CantRegisterWithSocial.Get() : VOCABULARY.CantLoginWithSocial.Get(), true);

                    BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

                    string errorString = "";
                    // Only the first inner exception is inspected, and it is cast to
                    // GoogleSignIn.SignInException. Its Status and Message become the errorString
                    // sent with the fail event, while Source, Data, the stack trace and the inner
                    // exception go only to the log.
                    using (IEnumerator<Exception> enumerator = task.Exception.InnerExceptions.GetEnumerator())
                    {
                        if (enumerator.MoveNext())
                        {
                            GoogleSignIn.SignInException error = (GoogleSignIn.SignInException)enumerator.Current;
                            errorString += "Status: " + error.Status.ToString() + "\n";
                            Debug.Log("Got Exception.\nStatus: " + error.Status.ToString());
                            try
                            {
                                errorString += "Message: " + error.Message + "\n";
                                Debug.Log("Got Exception.\nMessage: " + error.Message);
                                Debug.Log("Got Exception.\nSource: " + error.Source);
                                Debug.Log("Got Exception.\nData: " + error.Data.ToString());
                                Debug.Log("Got Exception Stack Trace.\n " + error.StackTrace);
                            }
                            catch (Exception e)
                            {
                                Debug.Log("Nested exception: " + e.Message);
                            }
                            // Each diagnostic read sits in its own try, so one failing read, such
                            // as a null InnerException, still lets the rest be logged and the fail
                            // event be tracked.
                            try
                            {
                                Debug.Log("Got Exception.\nToString: " + error.InnerException.ToString());
                            }
                            catch (Exception e)
                            {
                                Debug.Log("Nested exception: " + e.Message);
                            }
                        }
                        else
                        {
                            Debug.Log("Got Unexpected Exception?!?" + task.Exception);
                        }
                    }

                    MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
                    {
                        { "Platform", SocialPlatform.Google.ToString() },
                        { "Reason", "SDK Authentication Fail" },
                        { "Message", errorString }
                    });
                }
                else if (task.IsCompleted)
                {
                    Debug.Log("Google user authenticated " + task.Result.Email);
                    if (IsRegistration)
                    {
                        // On success the lowercased Google email and user id are sent as email and
                        // password, so the user id stands in for a password on this platform.
                        StartCoroutine(RegisterNewAccountCoroutine(task.Result.Email.ToLower(), task.Result.UserId.ToLower(), false, SocialPlatform.Google));
                    }
                    else
                    {
                        StartCoroutine(LoginCoroutine(task.Result.Email.ToLower(), task.Result.UserId.ToLower(), false, SocialPlatform.Google));
                    }
                }
                else
                {
                    BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
                    Debug.Log("Google SDK unknown response type");
                    MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
                    {
                        { "Platform", SocialPlatform.Google.ToString() },
                        { "Reason", "SDK Authentication Fail" },
                        { "Message", "Unexpected Task Type" }
                    });
                }
            },
            new CancellationTokenSource().Token);
        }
    }

    public void OnLoginWithFacebook(bool isRegistration = false)
    {
        IsRegistration = isRegistration;

        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            SetMessage(VOCABULARY.NoInternetConnection.Get(), true);
            return;
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(isRegistration ? MixPanelEvents.SignUpStart : MixPanelEvents.LoginStart, new Dictionary<string, string>
        {
            { "Platform", SocialPlatform.Facebook.ToString() }
        });

        // Same start as the Google path: set the flag, check the connection, track the start
        // event, open the preloader, then run either the SDK coroutine or the browser page.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        if (IsUsingSocialSdk(SocialPlatform.Facebook))
        {
            StartCoroutine(OnLoginWithFacebookCoroutine(isRegistration));
        }
        else
        {
            RedirectToWebLogin(SocialPlatform.Facebook);
        }
    }

    IEnumerator OnLoginWithFacebookCoroutine(bool isRegistration = false)
    {
        Debug.Log("Started Facebook login");
        // Polls once per frame until the SDK reports it is initialised, so the login call never
        // runs before FB.Init has finished. If initialisation never completes, the coroutine keeps
        // waiting.
        if (!FB.IsInitialized) FB.Init(FBInitCallback);
        while (!FB.IsInitialized) yield return null;

        // iOS uses Limited Login with a fresh Guid as the nonce and reads its data from the
        // profile in OnFacebookLimitedAuthenticationFinished. Other platforms ask for the email
        // read permission and then query the Graph API.
        if (MyPlatform.IOS)
        {
            Debug.Log("Starting Facebook Limited Login");
            FB.Mobile.LoginWithTrackingPreference(
                                                  LoginTracking.LIMITED,
                                                  new List<string> { "email" },
                                                  Guid.NewGuid().ToString(),
                                                  OnFacebookLimitedAuthenticationFinished
                                                 );
        }
        else
        {
            FB.LogInWithReadPermissions(new List<string> { "email" }, OnFacebookAuthenticationFinished);
        }
    }

    void FBInitCallback()
    {
        if (FB.IsInitialized)
        {
            Debug.Log("Facebook SDK Init done.");
        }
        else
        {
            Debug.LogError("Failed to Initialize the Facebook SDK");
        }
    }

    void FBAPICallBack(IResult result)
    {
        lastFBResult = result;
    }

    /// <summary>
    /// Handles three outcomes. A cancel tracks the fail event and closes the preloader without a
    /// message. Not being logged in shows the error, closes the preloader and tracks result.Error.
    /// A login requests me?fields=email, whose reply goes to FBGetInfoCallback. User ids are logged
    /// only with the Test Mixpanel token.
    /// </summary>
    void OnFacebookAuthenticationFinished(IResult result)
    {
        if (result.Cancelled == false)
        {
            if (FB.IsLoggedIn == true)
            {
                if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
                {
                    Debug.Log("Facebook login successed. User ID: " + AccessToken.CurrentAccessToken.UserId);
                }
                else
                {
                    Debug.Log("Facebook login successed. Got User ID");
                }
                FB.API("me?fields=email", HttpMethod.GET, FBGetInfoCallback);
            }
            else
            {
                SetMessage(IsRegistration ? VOCABULARY.CantRegisterWithSocial.Get() : VOCABULARY.CantLoginWithSocial.Get(), true);
                Debug.LogError("Facebook authentication: " + result.Error);

                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

                MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
                {
                    { "Platform", SocialPlatform.Facebook.ToString() },
                    { "Reason", "SDK Authentication Fail" },
                    { "Message", result.Error }
                });
            }
        }
        else
        {
            MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
            {
                { "Platform", SocialPlatform.Facebook.ToString() },
                { "Reason", "User Canceled" }
            });

            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }
    }

    void OnFacebookLimitedAuthenticationFinished(ILoginResult result)
    {
        Debug.Log("Facebook Limited Login callback reached: " + result);
        if (result.Cancelled == false)
        {
            Profile profile = FB.Mobile.CurrentProfile();
            if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
            {
                Debug.Log("Facebook login successed. User ID: " + profile.UserID);
            }
            else
            {
                Debug.Log("Facebook login successed. Got User ID");
            }

            // Both the email and the user id from the current profile must be non-blank to
            // continue. Unlike the Graph path, these values are passed on without lowercasing.
            if (profile != null && !string.IsNullOrWhiteSpace(profile.Email) && !string.IsNullOrWhiteSpace(profile.UserID))
            {
                var email = profile.Email;
                var userID = profile.UserID;
                if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
                {
                    Debug.Log("Facebook user email: " + email + " and user ID: " + userID);
                }
                else
                {
                    Debug.Log("Facebook authentication: Got email");
                }

                if (IsRegistration)
                {
                    StartCoroutine(RegisterNewAccountCoroutine(email, userID, false, SocialPlatform.Facebook));
                }
                else
                {
                    StartCoroutine(LoginCoroutine(email, userID, false, SocialPlatform.Facebook));
                }
            }
            else
            {
                Debug.LogError("Facebook authentication: can't get email or user ID ");
                SetMessage(IsRegistration ? VOCABULARY.CantRegisterWithSocial.Get() : VOCABULARY.CantLoginWithSocial.Get(), true);

                MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
            {
            { "Platform", SocialPlatform.Facebook.ToString() },
            { "Reason", "Email not accessible" }
            });

                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            }
        }
        else
        {
            MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
        {
            { "Platform", SocialPlatform.Facebook.ToString() },
            { "Reason", "User Canceled" }
        });

            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }
    }

    /// <summary>
    /// The Graph reply is stored through FBAPICallBack into the static lastFBResult and then read
    /// back. An "error" key fails the attempt. "email" plus "id" continue with both lowercased, the
    /// id serving as the password. Any other reply means the email permission was not granted.
    /// </summary>
    void FBGetInfoCallback(IResult result)
    {
        FBAPICallBack(result);
        if (lastFBResult != null)
        {
            if (lastFBResult.ResultDictionary.ContainsKey("error"))
            {
                var errorValue = result.ResultDictionary["error"].ToString();

                Debug.LogError("Facebook authentication: Error: " + errorValue);

                if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
                {
                    Debug.Log("Facebook authentication: result = " + result);
                    Debug.Log("Facebook authentication: Error = " + result.Error);
                    Debug.Log("Facebook authentication: RawResult = " + result.RawResult);
                    Debug.Log("Facebook authentication: ResultDictionary = " + result.ResultDictionary);
                }

                SetMessage(IsRegistration ? VOCABULARY.CantRegisterWithSocial.Get() : VOCABULARY.CantLoginWithSocial.Get(), true);

                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

                MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
                {
                    { "Platform", SocialPlatform.Facebook.ToString() },
                    { "Reason", "SDK Authentication Fail" },
                    { "Message", errorValue }
                });
            }
            else if (lastFBResult.ResultDictionary.ContainsKey("email") && lastFBResult.ResultDictionary.ContainsKey("id"))
            {
                var email = lastFBResult.ResultDictionary["email"].ToString().ToLower();
                var id = lastFBResult.ResultDictionary["id"].ToString().ToLower();

                if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
                {
                    Debug.Log("Facebook user email: " + email + " and user ID: " + id);
                }
                else
                {
                    Debug.Log("Facebook authentication: Got email");
                }
                if (IsRegistration)
                {
                    StartCoroutine(RegisterNewAccountCoroutine(email, id, false, SocialPlatform.Facebook));
                }
                else
                {
                    StartCoroutine(LoginCoroutine(email, id, false, SocialPlatform.Facebook));
                }
            }
            else
            {
                Debug.LogError("Facebook authentication: Not enough permissions. No email.");
                SetMessage(IsRegistration ? VOCABULARY.CantRegisterWithSocial.Get() : VOCABULARY.CantLoginWithSocial.Get(), true);

                MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
                {
                    { "Platform", SocialPlatform.Facebook.ToString() },
                    { "Reason", "Email not accessible" }
                });

                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            }
        }
        else
        {
            // A null result only logs and tracks the failure; this branch shows no message to the
            // user.
            Debug.LogError("Facebook authentication: Fail: Empty Result");
            MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
            {
                { "Platform", SocialPlatform.Facebook.ToString() },
                { "Reason", "SDK Authentication Fail" },
                { "Message", "Empty Result" }
            });
        }
    }

    public void OnLoginByApple(bool isRegistration)
    {
        IsRegistration = isRegistration;

        if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
        {
            SetMessage(VOCABULARY.NoInternetConnection.Get(), true);
            return;
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(isRegistration ? MixPanelEvents.SignUpStart : MixPanelEvents.LoginStart, new Dictionary<string, string>
        {
            { "Platform", SocialPlatform.Apple.ToString() }
        });

        // Same start as the other social paths; LoginByApple then decides between the native
        // sign-in and the browser page.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        LoginByApple();
    }

    void LoginByApple()
    {
        // Platforms other than iOS go to the browser page. On iOS the library's own support check
        // can still stop the attempt, which closes the preloader and reports the failure.
        if (!IsUsingSocialSdk(SocialPlatform.Apple))
        {
            RedirectToWebLogin(SocialPlatform.Apple);
            return;
        }

        if (!AppleAuthManager.IsCurrentPlatformSupported)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            SetMessage(IsRegistration ? VOCABULARY.CantRegisterWithSocial.Get() : VOCABULARY.CantLoginWithSocial.Get(), true);
            Debug.LogError("Apple sign in: This Platfotm is not supported");
            MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
            {
                { "Platform", SocialPlatform.Apple.ToString() },
                { "Reason", "This platform is not supported" }
            });
            return;
        }

        if (debug.IsVerbose) Debug.Log("Apple sign in: Try to log in");

        // The manager is built once with a PayloadDeserializer and reused by later attempts, since
        // Update keeps pumping this same instance.
        if (appleAuthManager == null)
        {
            var deserializer = new PayloadDeserializer();
            appleAuthManager = new AppleAuthManager(deserializer);
        }

        // IncludeEmail asks Apple for the address, but Apple sends it only on the first
        // authorisation for an app. That is why OnAppleAuthenticationSuccess keeps a saved copy.
        var loginArgs = new AppleAuthLoginArgs(LoginOptions.IncludeEmail);

        appleAuthManager.LoginWithAppleId(
            loginArgs,
            OnAppleAuthenticationSuccess,
            OnAppleAuthenticationFail
        );
    }

    void OnAppleAuthenticationSuccess(ICredential credential)
    {
        // Only IAppleIDCredential carries the user id and email. Any other credential type closes
        // the preloader and tracks the failure without showing a message.
        var appleIDCredential = credential as IAppleIDCredential;
        if (appleIDCredential == null)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            Debug.LogError(string.Format("Apple sign in: Can't cast credential <{0}>\nUser: {1} \nRAW: {2}", credential.GetType().FullName, credential.User, credential.ToString()));
            MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
            {
                { "Platform", SocialPlatform.Apple.ToString() },
                { "Reason", "Wrong credential type" }
            });
            return;
        }

        if (debug.IsVerbose) Debug.Log("Apple sign in: Credentials got");

        // The saved email is tied to the Apple user id. Example: a first sign-in gives id U with
        // address A, so A is saved. A later sign-in with id U and no email restores A. A sign-in
        // with id V and no email deletes the saved copy and goes on with a blank email, which the
        // request turns into NO_EMAIL.
        var userID = appleIDCredential.User;
        var email = appleIDCredential.Email;
        if (!string.IsNullOrWhiteSpace(email))
        {
            PlayerPrefs.SetString("SavedAppleEmail", email);
            Debug.Log("Apple Sign in: User Authenticated " + userID + " with email \"" + email + "\"");
        }
        else
        {
            Debug.Log("Apple Sign in: Email is missing");
            if (userID == PlayerPrefs.GetString("UserAppleId"))
            {
                email = PlayerPrefs.GetString("SavedAppleEmail");
                Debug.Log("Apple Sign in: Restored saved email " + email);
            }
            else
            {
                Debug.Log("Apple Sign in: Can't restore apple email");
                PlayerPrefs.DeleteKey("SavedAppleEmail");
            }
        }
        // UserAppleId is written only after the comparison above, so that check always sees the id
        // from the previous sign-in.
        PlayerPrefs.SetString("UserAppleId", userID);
        var identityToken = Encoding.UTF8.GetString(appleIDCredential.IdentityToken, 0, appleIDCredential.IdentityToken.Length);
        var authorizationCode = Encoding.UTF8.GetString(appleIDCredential.AuthorizationCode, 0, appleIDCredential.AuthorizationCode.Length);

        // The Apple user id is sent as the password, and the email may be blank at this point.
        if (IsRegistration)
        {
            StartCoroutine(RegisterNewAccountCoroutine(email, userID, false, SocialPlatform.Apple));
        }
        else
        {
            StartCoroutine(LoginCoroutine(email, userID, false, SocialPlatform.Apple));
        }
    }

    void OnAppleAuthenticationFail(IAppleError error)
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        SetMessage(IsRegistration ? VOCABULARY.CantRegisterWithSocial.Get() : VOCABULARY.CantLoginWithSocial.Get(), true);
        // Recovery options are optional and are joined one per line. The full error detail goes to
        // the log, and only the localized description goes to analytics.
        string options = "";
        if (error.LocalizedRecoveryOptions != null)
        {
            options = string.Join("\n", error.LocalizedRecoveryOptions);
        }
        Debug.LogError(
            string.Format("Apple sign in error: [{0}] {1}\n", error.Code, error.LocalizedDescription) +
            "Domain: " + error.Domain + "\n" +
            "Reason: " + error.LocalizedFailureReason + "\n" +
            "Suggestion: " + error.LocalizedRecoverySuggestion + "\n" +
            "Options: " + options
        );
        MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
        {
            { "Platform", SocialPlatform.Apple.ToString() },
            { "Reason", "SDK Fail" },
            { "Message", error.LocalizedDescription }
        });
    }

    private void RedirectToWebLogin(SocialPlatform platform)
    {
        // Saves the platform and a fresh random login id before leaving the app, and any older id
        // is replaced. The page gets the id encrypted with SETTINGS.EncryptRJ128, while
        // CheckWebLogin later sends the same id unencrypted, so both must come from the one
        // WebLoginGuid value.
        CurrentSocialPlatform = platform;

        string url = "https://musicapp.example/";
        string loginId = System.Guid.NewGuid().ToString(); // random id, to protect against web request interception
        PlayerPrefs.SetString("WebLoginGuid", loginId);

        // The query carries the web language code as a path segment, the lowercased platform,
        // is_registration as 1 or 0 from IsRegistration, and the login id. The encrypted id is
        // escaped so that it stays one query value whatever characters it contains. For a Google
        // registration this gives platform=google&is_registration=1.
        string webUrl = $"{url}{VOCABULARY.GetCurrentWebLangCode()}/login/desktop/social-authentication?platform={GetSocialPlatformString(platform)}&is_registration={(IsRegistration ? 1 : 0)}&login_id={Uri.EscapeDataString(SETTINGS.EncryptRJ128(loginId))}";

        if (debug.IsVerbose)
        {
            Debug.Log($"Social authentication standalone web redirect url: {webUrl}");
        }

        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(webUrl, false);
    }

    private void ClearWebLogin()
    {
        PlayerPrefs.DeleteKey("WebLoginGuid");
    }

    /// <summary>
    /// Coming back from the browser page returns focus to the app, and that triggers a poll. The
    /// poll is skipped while the panel is closed or when no login id is saved.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!IsOpened)
            return;

        if (focus && PlayerPrefs.HasKey("WebLoginGuid"))
        {
            StartCoroutine(CheckWebLogin());
        }
    }

    /// <summary>
    /// Asks the server, with a 15 second timeout, whether the browser login for the saved id has
    /// finished. The reply goes to ProcessLogin with no email, so the email must come from the
    /// response. ProcessLogin drops WebLoginGuid on failure and on success, and keeps it in the
    /// device-limit case so Relogin can poll again.
    /// </summary>
    private IEnumerator CheckWebLogin()
    {
        WWWForm postDataL = new WWWForm();
        postDataL.AddField("action", "iCheckSocialLogin");
        postDataL.AddField("data", PlayerPrefs.GetString("WebLoginGuid"));
        postDataL.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        postDataL.AddField("deviceName", SystemInfo.deviceName);
        postDataL.AddField("deviceModel", SystemInfo.deviceModel);
        postDataL.AddField("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        if (debug.IsVerbose)
        {
            Debug.Log(""
                + $"action = iCheckSocialLogin\n"
                + $"data = {PlayerPrefs.GetString("WebLoginGuid")}\n"
                + $"langCode = {VOCABULARY.GetCurrentWebLangCode()}\n"
                + $"deviceName = {SystemInfo.deviceName}\n"
                + $"deviceModel = {SystemInfo.deviceModel}\n"
                + $"deviceUniqueIdentifier = {SystemInfo.deviceUniqueIdentifier}\n"
            );
        }

        var tr = new MelvotraRequest(this, postDataL, "", 15f, "iCheckSocialLogin", true);
        yield return tr.coroutine;

        if (debug.IsVerbose)
        {
            Debug.Log($"iCheckSocialLogin response = {tr.Response}");
        }

        // StartCoroutine runs ProcessLogin up to its first yield before returning, and
        // ProcessLogin reads tr only before that yield.
        StartCoroutine(ProcessLogin(tr));
    }

    /// <summary>
    /// Static, so other code can sign out of the SDKs without a panel instance. Each SDK is signed
    /// out only when it holds a session, and the login state saved in PlayerPrefs is not touched
    /// here.
    /// </summary>
    public static void OnLogout()
    {
        if (FB.IsLoggedIn)
        {
            lastFBResult = null;
            FB.LogOut();
        }
        if (googleUser != null)
        {
            googleUser = null;
            GoogleSignIn.DefaultInstance.SignOut();
        }
    }

    public void OnDeleteAccountByFacebook()
    {
        OnDeleteAccountClick(SocialPlatform.Facebook);
    }

    public void OnDeleteAccountByGoogle()
    {
        OnDeleteAccountClick(SocialPlatform.Google);
    }

    public void OnDeleteAccountByApple()
    {
        OnDeleteAccountClick(SocialPlatform.Apple);
    }

    /// <summary>
    /// Shows a confirmation popup. Only the DELETE button starts DeleteAccount; Cancel uses the
    /// popup's default callback.
    /// </summary>
    void OnDeleteAccountClick(SocialPlatform platform)
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, true, false);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
            "Delete confirmation",
            "Are you sure you want to completely delete your account from the server?\n" +
            "You won't be able to recover it after that.",
            new UniversalPopupBehaviour.ButtonData { caption = "DELETE", isHighlighted = false, callback = () =>
            {
                StartCoroutine(DeleteAccount(platform));
            }},
            new UniversalPopupBehaviour.ButtonData { caption = "Cancel", isHighlighted = true, callback = BasicObjects.Instance.ScreenManager.UniversalPopup.DefaultCallback }
        );
    }

    IEnumerator DeleteAccount(SocialPlatform platform)
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        // The account is named by "Platform email": the enum name as written, such as "Google", a
        // space, then the lowercased text of CreateEmail. The whole string is encrypted before it
        // is sent.
        string securityBaseString = platform.ToString() + " " + CreateEmail.text.ToLower();

        WWWForm postData = new WWWForm();
        postData.AddField("action", "zRemoveSocialUser");
        postData.AddField("data", SETTINGS.EncryptRJ128(securityBaseString));
        var tr = new MelvotraRequest(this, postData, "", 15f, "zRemoveSocialUser", true);
        yield return tr.coroutine;

        var www = DownloadManager.FixCharacterEncoding(tr.Response);
        if (debug.IsVerbose)
        {
            Debug.Log(www);
        }

        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        // The reply must be JSON whose first element is a number. The popup closes only when that
        // number is 1; otherwise it stays open after the preloader has closed.
        JSONObject j = new JSONObject(www);
        if (j.list[0].n == 1f)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        }
    }

    /// <summary>
    /// Removes the per-user preferences and caches that must not carry over to another account;
    /// OnSuccessfulLoginOrRegistration calls it whenever the signed-in email changes. A new
    /// per-user PlayerPrefs key must be added here or it survives an account switch. It also resets
    /// the user type, clears local score storage and drops the wishlist and settings caches.
    /// </summary>
    public static void ClearUserSettings()
    {
        PlayerPrefs.DeleteKey("SaxSubInstrument3");
        PlayerPrefs.DeleteKey("RecorderSubInstrument");
        PlayerPrefs.DeleteKey("ClarinetSubInstrument");
        PlayerPrefs.DeleteKey("TrumpetSubInstrument");
        PlayerPrefs.DeleteKey("TromboneSubInstrument");
        PlayerPrefs.DeleteKey("SaxSubInstrument3Name");
        PlayerPrefs.DeleteKey("RecorderSubInstrumentName");
        PlayerPrefs.DeleteKey("ClarinetSubInstrumentName");
        PlayerPrefs.DeleteKey("TrumpetSubInstrumentName");
        PlayerPrefs.DeleteKey("TromboneSubInstrumentName");
        PlayerPrefs.DeleteKey("UseVisualMetronome");
        PlayerPrefs.DeleteKey("BluetoothAudioLatency");
        PlayerPrefs.DeleteKey("LastCabinetScrollPosition");
        PlayerPrefs.DeleteKey("CabinetSorting");
        PlayerPrefs.DeleteKey("CabinetRecentSongs");
        PlayerPrefs.DeleteKey("OfflineDeletedScoreIds");
        PlayerPrefs.DeleteKey("OfflineDeletedScoreIsShared");
        PlayerPrefs.DeleteKey("OfflineModifiedScoreIds");
        PlayerPrefs.DeleteKey("LoopDoNotShow2");
        PlayerPrefs.DeleteKey("DisplayVisualInstrument");
        PlayerPrefs.DeleteKey("StudioPageMode");
        PlayerPrefs.DeleteKey("VisualPianoCaptionsMode");
        PlayerPrefs.DeleteKey("VisualPianoHideNames");
        PlayerPrefs.DeleteKey("VisualViolinCaptionsMode");
        PlayerPrefs.DeleteKey("VisualGuitarCaptionsMode");
        PlayerPrefs.DeleteKey("VisualGuitarHandMode");
        PlayerPrefs.DeleteKey("FoldersId");
        PlayerPrefs.DeleteKey("FoldersSort");
        PlayerPrefs.DeleteKey("FoldersName");
        PlayerPrefs.DeleteKey("AutoPlayForFolder");
        PlayerPrefs.DeleteKey("OfflineCreatedFolders");
        PlayerPrefs.DeleteKey("OfflineModifiedFolders");
        PlayerPrefs.DeleteKey("OfflineModifiedFolderEditDates");
        PlayerPrefs.DeleteKey("LastShareLoadWith");
        PlayerPrefs.DeleteKey("LastShareDate2");
        PlayerPrefs.DeleteKey("LastFriendShareDate");
        PlayerPrefs.DeleteKey("ShopOpenedFirstTime");
        PlayerPrefs.DeleteKey("WishlistTutorialShown");
        PlayerPrefs.DeleteKey("WishlistMessageDismissed");
        PlayerPrefs.DeleteKey("ImportBannerShowTimesLeft");
        PlayerPrefs.DeleteKey("StudioOpenedFirstTime");
        PlayerPrefs.DeleteKey("StudioMTRythmOpenedFirstTime");
        PlayerPrefs.DeleteKey("StudioMTReadOpenedFirstTime");
        PlayerPrefs.DeleteKey("StudioMTPolyOpenedFirstTime");
        PlayerPrefs.DeleteKey("StudioMTSingOpenedFirstTime");
        PlayerPrefs.DeleteKey("StudioDrumsOpenedFirstTime");
        PlayerPrefs.DeleteKey("InstrumentsWithPurchases");
        PlayerPrefs.DeleteKey("NewPurchasesLastCheckDate");
        PlayerPrefs.DeleteKey("SelectedHiddenCursorGlobal");
        PlayerPrefs.DeleteKey("MTSubscriptionActive");
        PlayerPrefs.DeleteKey("YamahaPromoExpireDate");
        PlayerPrefs.DeleteKey("ThomannPromoExpireDate");
        PlayerPrefs.DeleteKey("BeenSubscribed");
        PlayerPrefs.DeleteKey("UserIsVerifiedTeacher");
        PlayerPrefs.DeleteKey("UserIsVerifiedStudent");
        CountdownBannerBehaviour.ClearAllData();
        AccessManager.Instance.UserType = AccessManager.UserTypes.Unknown;
        BasicObjects.Instance.ScreenManager.Scores.OnClearLocalStorageButtonClick();

        WishlistMenuBehaviour.IsWishlistEmpty = null;
        BasicObjects.Instance.SettingsManager.ClearCachedData();
    }

    /// <summary>
    /// Keys embed the song id and the group index. For song 42 with 2 groups it removes
    /// "SelectedScoreForSong42", "SelectedBigPitchShiftForSong_Group42_0" and
    /// "SelectedBigPitchShiftForSong_Group42_1". Groups at or past numberOfPitchGroups are left
    /// alone, and a count of 0 or less skips the loop.
    /// </summary>
    public static void ClearUserSettingsForSong(int songId, int numberOfPitchGroups)
    {
        if (PlayerPrefs.HasKey("SelectedScoreForSong" + songId.ToString()))
        {
            PlayerPrefs.DeleteKey("SelectedScoreForSong" + songId.ToString());
        }

        for (int i = 0; i < numberOfPitchGroups; i++)
        {
            if (PlayerPrefs.HasKey("SelectedBigPitchShiftForSong_Group" + songId.ToString() + "_" + i.ToString()))
            {
                PlayerPrefs.DeleteKey("SelectedBigPitchShiftForSong_Group" + songId.ToString() + "_" + i.ToString());
            }
        }
    }

    /// <summary>
    /// Removes six per-score keys, each named with the score id appended, such as
    /// "SelectedTempoForScore17". For multitrack scores it also removes one slider key per
    /// accompaniment.
    /// </summary>
    public static void ClearUserSettingsForScore(int scoreId, bool isMultitrack, int numberOfAccompaniments)
    {
        if (PlayerPrefs.HasKey("SelectedLandscapePagingScaleForScore" + scoreId.ToString()))
        {
            PlayerPrefs.DeleteKey("SelectedLandscapePagingScaleForScore" + scoreId.ToString());
        }

        if (PlayerPrefs.HasKey("SelectedPortraitPagingScaleForScore" + scoreId.ToString()))
        {
            PlayerPrefs.DeleteKey("SelectedPortraitPagingScaleForScore" + scoreId.ToString());
        }

        if (PlayerPrefs.HasKey("SelectedAccompanimentIndexForScore" + scoreId.ToString()))
        {
            PlayerPrefs.DeleteKey("SelectedAccompanimentIndexForScore" + scoreId.ToString());
        }

        if (PlayerPrefs.HasKey("SelectedTempoForScore" + scoreId.ToString()))
        {
            PlayerPrefs.DeleteKey("SelectedTempoForScore" + scoreId.ToString());
        }

        if (PlayerPrefs.HasKey("SelectedHiddenCursorForScore" + scoreId.ToString()))
        {
            PlayerPrefs.DeleteKey("SelectedHiddenCursorForScore" + scoreId.ToString());
        }

        if (PlayerPrefs.HasKey("SelectedSmallPitchShiftForScore" + scoreId.ToString()))
        {
            PlayerPrefs.DeleteKey("SelectedSmallPitchShiftForScore" + scoreId.ToString());
        }

        if (isMultitrack)
        {
            for (int i = 0; i < numberOfAccompaniments; i++)
            {
                // The slider key puts the index before the score id: accompaniment 0 of score 17
                // is "SelectedSliderWithIndexForScore0_17".
                if (PlayerPrefs.HasKey("SelectedSliderWithIndexForScore" + i.ToString() + "_" + scoreId.ToString()))
                {
                    PlayerPrefs.DeleteKey("SelectedSliderWithIndexForScore" + i.ToString() + "_" + scoreId.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Example: SocialPlatform.Apple gives "apple". The result is used both as the platform field
    /// in requests and in the web-login query.
    /// </summary>
    public static string GetSocialPlatformString(SocialPlatform socialPlatform)
    {
        return socialPlatform.ToString().ToLower();
    }

    /// <summary>
    /// Sends iPlatformRegister with the encrypted "email password" string, the lowercased platform
    /// and device details. A failed or rejected reply signs out of the SDKs and shows the server's
    /// message. A success either continues through ProcessLogin or, when the reply is short, goes
    /// straight to OnSuccessfulLoginOrRegistration as a new account that is not yet configured.
    /// </summary>
    public IEnumerator RegisterNewAccountCoroutine(string email, string password, bool openAccountPopup, SocialPlatform socialPlatform)
    {
        // A register attempt cancels any pending browser login, so that login is not polled again.
        ClearWebLogin();

        // Saved before the request so Relogin can repeat it.
        reloginEmail = email;
        reloginPassword = password;
        CurrentSocialPlatform = socialPlatform;

        var securityBaseString = (string.IsNullOrWhiteSpace(email) ? NO_EMAIL_STUB : email) + " " + password;
        
        string encodedEmailPassword = SETTINGS.EncryptRJ128(securityBaseString);

        WWWForm postData = new WWWForm();
        postData.AddField("action", "iPlatformRegister");
        postData.AddField("platform", GetSocialPlatformString(socialPlatform));
        postData.AddField("data", encodedEmailPassword);
        postData.AddField("deviceName", SystemInfo.deviceName);
        postData.AddField("deviceModel", SystemInfo.deviceModel);
        postData.AddField("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        postData.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        if (debug.IsVerbose)
        {
            string output = "";
            output += "_email = " + email + "\n\n";
            output += "action = iPlatformRegister\n";
            output += "platform = " + GetSocialPlatformString(socialPlatform) + "\n";
            output += "data = " + encodedEmailPassword + "\n";
            output += "deviceName = " + SystemInfo.deviceName + "\n";
            output += "deviceModel = " + SystemInfo.deviceModel + "\n";
            output += "deviceUniqueIdentifier = " + SystemInfo.deviceUniqueIdentifier + "\n";
            output += "langCode = " + VOCABULARY.GetCurrentWebLangCode() + "\n";
            Debug.Log(output);
        }

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        var tr = new MelvotraRequest(this, postData, "", 15f, "iPlatformRegister", true);
        yield return tr.coroutine;

        string errorMessage;
        // GetJSONObjectIfNoErrors gives null when the request failed. A parsed reply whose first
        // number is not 1 is a rejection, and its second element then holds the server's message.
        JSONObject json = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out errorMessage, debug.IsVerbose);
        bool wrongCredentials = json != null && json.list[0].n != 1;
        if (json == null || wrongCredentials)
        {
            string message = "";
            if (!string.IsNullOrEmpty(tr.Error))
            {
                message = tr.Error;
                Debug.LogException(new Exception("iPlatformRegister error: " + message));
            }
            else
            {
                if (debug.IsVerbose)
                {
                    Debug.Log($"iPlatformRegister:\n" + errorMessage);
                }
                if (json != null && json.IsObject && json.list.Count > 1)
                {
                    message = json.list[1].str;
                }
            }
            // With no message the generic network error is shown; otherwise the message is
            // prefixed with the localized Error text.
            SetMessage(string.IsNullOrEmpty(message) ? VOCABULARY.NetworkError.Get() : VOCABULARY.Error.Get() + message, true);
            OnLogout();
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

            MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
            {
                { "Email", email },
                { "Platform", CurrentSocialPlatform.ToString() },
                { "Reason", "Website fail" },
                { "Message", string.IsNullOrEmpty(message) ? VOCABULARY.NetworkError.English : message }
            });
        }
        else
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

            // More than four elements means the reply also carries subscription data. It is then
            // handed to ProcessLogin as a login reply with isJustCreatedAccount false, so it is
            // read with the login reply's positional layout.
            if (json.list.Count > 4)
            {
                // subscription info was attached, which means subscription check failed, but registration was successfully completed
                MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.LoginDuringSignUp, new Dictionary<string, string>
                    {
                        { "Email", email },
                        { "Platform", CurrentSocialPlatform.ToString() }
                    });

                //we need to re-login here to initialise missing production point alias and token generation
                StartCoroutine(ProcessLogin(tr, email, false, false));
            }
            else
            {
                // In the short reply the third element is the auth token. It is saved only when it
                // is not empty, so a blank token leaves the earlier one in place.
                if (!String.IsNullOrEmpty(json.list[2].str))
                {
                    var authToken = json.list[2].str;
                    PlayerPrefs.SetString("AuthToken", authToken);
                    PlayerPrefs.Save();
                }

                if (debug.IsVerbose)
                {
                    Debug.Log($"iPlatformRegister:\n" + DownloadManager.FixCharacterEncoding(tr.Response));
                }
                var loginSucceeded = json.list[1].b;

                //we didn't do accelerated login in this case - launch the app normally
                StartCoroutine(OnSuccessfulLoginOrRegistration(email, false, true));
            }
        }

        // ProcessLogin, when started above, has already read tr before StartCoroutine returned, so
        // disposing here does not cut it off. A yield added to ProcessLogin before it reads tr
        // would change that.
        tr.Dispose();
    }

    /// <summary>
    /// Sends iLogin with the same encrypted "email password" string, asks the server to skip
    /// subscription data, and hands the reply to ProcessLogin. It allows 50 seconds, against the 15
    /// used by the other requests.
    /// </summary>
    public IEnumerator LoginCoroutine(string email, string password, bool openAccountPopup, SocialPlatform socialPlatform = SocialPlatform.Melvotra)
    {
        ClearWebLogin();

        // The shortcut as typed, not the expanded test account, is what Relogin will resend, so a
        // resent shortcut goes through the mapping below again.
        reloginEmail = email;
        reloginPassword = password;
        CurrentSocialPlatform = socialPlatform;

        // The pair is replaced by a test account only with the Test Mixpanel token and the
        // Melvotra platform, and only when email and password both equal the same shortcut. For
        // example "mdt"/"mdt" is swapped, while "mdt"/"x" is sent as typed. Each shortcut here
        // should also be in devAccountsShortcuts, or CheckEmail rejects it first.
        if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test && socialPlatform == SocialPlatform.Melvotra)
        {
            if (email == "a" && password == "a")
            {
                email = "dev.a@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "b" && password == "b")
            {
                email = "dev.b@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "c" && password == "c")
            {
                email = "dev.c@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "d" && password == "d")
            {
                email = "dev.nosub@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mda" && password == "mda")
            {
                email = "dev.mda@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mdb" && password == "mdb")
            {
                email = "sub.devtest@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mde" && password == "mde")
            {
                email = "empty.devtest@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mdy" && password == "mdy")
            {
                email = "promo.devtest@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mdye" && password == "mdye")
            {
                email = "promo.expired.devtest@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mdt" && password == "mdt")
            {
                email = "teacher.devtest@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mdf" && password == "mdf")
            {
                email = "trial.devtest@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
            else if (email == "mp" && password == "mp")
            {
                email = "dev.mp@devtest.example";
                password = "<DEV_ACCOUNT_PASSWORD>";
            }
        }

        // Social logins with no email, such as an Apple sign-in whose saved address was dropped,
        // reach the server as NO_EMAIL followed by the user id.
        var securityBaseString = (string.IsNullOrWhiteSpace(email) ? NO_EMAIL_STUB : email) + " " + password;
        
        string encodedEmailPassword = SETTINGS.EncryptRJ128(securityBaseString);

        WWWForm postData = new WWWForm();
        postData.AddField("action", "iLogin");
        postData.AddField("platform", GetSocialPlatformString(socialPlatform));
        postData.AddField("data", encodedEmailPassword);
        postData.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        postData.AddField("deviceName", SystemInfo.deviceName);
        postData.AddField("deviceModel", SystemInfo.deviceModel);
        postData.AddField("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        postData.AddField("skipSubscriptionData", 1);
        if (debug.IsVerbose)
        {
            string output = "";
            output += "_email = " + email + "\n\n";
            output += "action = iLogin\n";
            output += "platform = " + GetSocialPlatformString(socialPlatform) + "\n";
            output += "data = " + encodedEmailPassword + "\n";
            output += "langCode = " + VOCABULARY.GetCurrentWebLangCode() + "\n";
            output += "deviceName = " + SystemInfo.deviceName + "\n";
            output += "deviceModel = " + SystemInfo.deviceModel + "\n";
            output += "deviceUniqueIdentifier = " + SystemInfo.deviceUniqueIdentifier + "\n";
            output += "skipSubscriptionData = " + 1 + "\n";

            Debug.Log(output);
        }

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        var tr = new MelvotraRequest(this, postData, "", 50f, "iLogin", true);
        yield return tr.coroutine;
        
        StartCoroutine(ProcessLogin(tr, email, openAccountPopup, false));

        tr.Dispose();
    }

    /// <summary>
    /// Reads a login-shaped reply from iLogin, iCheckSocialLogin or iPlatformRegister by position.
    /// Element 0 is 1 on success, 4 says whether this device may connect, 7 is the auth token, 8
    /// flags included purchases, 10 flags a new account, and 1 and 2 hold the instrument and level
    /// ids. An empty email is taken from the reply. The whole body runs before its only yield.
    /// </summary>
    public IEnumerator ProcessLogin(MelvotraRequest tr, string email = "", bool openAccountPopup = false, bool? isJustCreatedAccount = null)
    {
        string errorMessage;
        JSONObject json = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out errorMessage, debug.IsVerbose);
        bool wrongCredentials = json != null && json.list[0].n != 1;
        if (json == null || wrongCredentials)
        {
            // On failure the relogin data and any pending browser login are dropped, so the user
            // must start the attempt again.
            ClearReloginData();

            string message = "";
            if (!string.IsNullOrEmpty(tr.Error))
            {
                message = tr.Error;
                Debug.LogException(new Exception("iLoginType error: " + message));
            }
            else if (json != null && json.IsObject && json.list.Count > 1)
            {
                message = json.list[1].str;
            }
            SetMessage(string.IsNullOrEmpty(message) ? VOCABULARY.NetworkError.Get() : VOCABULARY.Error.Get() + message, true);
            OnLogout();
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

            MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
            {
                { "Platform", CurrentSocialPlatform.ToString() },
                { "Reason", "Website fail" },
                { "Message", message }
            });
        }
        else
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

            // In the device-limit case element 7 holds the account email, and element 8 is an
            // object keyed by device id. Each entry is a list whose second and first strings go
            // into UserActiveDeviceData around the key. Relogin is passed as the panel's callback,
            // so the attempt can be repeated once a device is removed.
            if (!json.list[4].b) // UserCanConnectNewDevice = false (show popup with active devices)
            {
                if (debug.IsVerbose)
                {
                    Debug.Log("iLoginType:\n" + errorMessage);
                }
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
                
                OnLogout();

                MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.DeviceLimitReached, new Dictionary<string, string>
                {
                    { "deviceName", SystemInfo.deviceName },
                    { "deviceModel", SystemInfo.deviceModel },
                    { "deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier },
                    { "State", "On Login" },
                });
                MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>
                {
                    { "Platform", CurrentSocialPlatform.ToString() },
                    { "Reason", MixPanelEvents.DeviceLimitReached }
                });
                
                // With eight or fewer elements there is no device list to show, so the relogin
                // data is cleared and only the fail events remain.
                if (json.list.Count > 7)
                {
                    email = json.list[7].str;
                    var connectedDevices = json.list[8];
                    var connectedDevicesList = new List<UserActiveDeviceData>();
                    foreach (var deviceKey in connectedDevices.keys)
                    {
                        connectedDevicesList.Add(new UserActiveDeviceData(
                            connectedDevices[deviceKey].list[1].str,
                            deviceKey,
                            connectedDevices[deviceKey].list[0].str
                        ));
                    }
                    BasicObjects.Instance.ScreenManager.OpenPanel(ActiveDevicesPanel, false, true);
                    ActiveDevicesPanel.SetActiveDevicesForLogin(email, connectedDevicesList, Relogin);
                }
                else
                {
                    ClearReloginData();
                }
            }
            else //UserCanConnectNewDevice = true
            { 
                // A device slot is free, so nothing needs repeating and the relogin data is
                // cleared before going on.
                ClearReloginData();
            
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

                if (debug.IsVerbose)
                {
                    Debug.Log("iLoginType:\n" + DownloadManager.FixCharacterEncoding(tr.Response));
                }

                if (!String.IsNullOrEmpty(json.list[7].str))
                {
                    var authToken = json.list[7].str;
                    PlayerPrefs.SetString("AuthToken", authToken);
                    PlayerPrefs.Save();
                }

                // An empty email comes from CheckWebLogin, which knows only the login id, so the
                // reply supplies the address.
                if (String.IsNullOrEmpty(email))
                {
                    email = json.list[9].str;
                }
                // arePurchasesIncluded is read only when the reply has a ninth element, and it is
                // false otherwise.
                bool arePurchasesIncluded = json.list.Count > 8 && json.list[8].b;
                bool deviceLimitReached = json.list.Count > 9 && json.list[9].b;
                deviceLimitReached = true;
                var isAccountConfigured = arePurchasesIncluded && deviceLimitReached;
                // A caller that already knows, such as the register path passing false, overrides
                // the reply's flag. Otherwise element 10 decides, and the flag is false when that
                // element is absent.
                if (isJustCreatedAccount == null)
                {
                    isJustCreatedAccount = (json.list.Count > 10 && json.list[10].b);
                }
                if (isAccountConfigured)
                {

                    // int.Parse requires the instrument and level elements to be digit strings and
                    // throws otherwise. subInstrumentId is optional and stays 0 when the key is
                    // absent or does not parse.
                    var newInstrumentId = int.Parse(json.list[1].str);
                    var userLevelId = int.Parse(json.list[2].str);
                    int subInstrumentId = 0;
                    if (json.keys.Contains("subInstrumentId"))
                    {
                        int.TryParse(json["subInstrumentId"].str, out subInstrumentId);
                    }
                    StartCoroutine(OnSuccessfulLoginOrRegistration(email, openAccountPopup, (bool)isJustCreatedAccount, true, newInstrumentId, subInstrumentId, userLevelId));
                }
                else
                {
                    //we didn't do accelerated login in this case - launch the app normally
                    StartCoroutine(OnSuccessfulLoginOrRegistration(email, openAccountPopup, (bool)isJustCreatedAccount));
                }
            }
        }

        tr.Dispose();
        yield return null;
    }

    private void ClearReloginData()
    {
        ClearWebLogin();

        reloginEmail = "";
        reloginPassword = "";
    }

    /// <summary>
    /// Callback for the active-devices panel. Email and SDK-based platforms resend the saved pair,
    /// choosing register or login from the saved IsRegistration, and do nothing if either value is
    /// empty. Web-based platforms poll again with the saved login id instead, because the app never
    /// saw their credentials.
    /// </summary>
    private void Relogin()
    {
        Debug.Log("Relogin");
        if (CurrentSocialPlatform == SocialPlatform.Melvotra || IsUsingSocialSdk(CurrentSocialPlatform))
        {
            if (!String.IsNullOrEmpty(reloginEmail) && !String.IsNullOrEmpty(reloginPassword))
            {
                if (IsRegistration)
                {
                    StartCoroutine(RegisterNewAccountCoroutine(reloginEmail, reloginPassword, false, CurrentSocialPlatform));
                }
                else
                {
                    StartCoroutine(LoginCoroutine(reloginEmail, reloginPassword, false, CurrentSocialPlatform));
                }
            }
        }
        else
        {
            if (!String.IsNullOrEmpty(PlayerPrefs.GetString("WebLoginGuid", "")))
            {
                StartCoroutine(CheckWebLogin());
            }
        }
    }

    /// <summary>
    /// Finishes every successful attempt. It resets local data when the account changed, updates
    /// the analytics identity, saves the logged-in state and checks the subscription. It then opens
    /// either the main screens or the instrument registration panel. The -1 and -2 defaults for
    /// instrument and level are applied only when isAccountConfigured is true, which never happens
    /// with the defaults from the callers above.
    /// </summary>
    public IEnumerator OnSuccessfulLoginOrRegistration(string email, bool OpenAccountPopup, bool isJustCreatedAccount = false, bool isAccountConfigured = false, int newInstrumentId = -1, int subInstrumentId = 0, int userLevelId = -2)
    {
        ClearReloginData();

        bool loginWithTheSameAccount = !isJustCreatedAccount && (PlayerPrefs.GetString("UserEmail", "") == email);
    
        var distinctId = PlayerPrefs.GetString("DistinctId");
    
        MixPanelManagerBehaviour.Instance.TrackEvent(IsRegistration ? MixPanelEvents.SignUpSuccess : MixPanelEvents.LoginSuccess, new Dictionary<string, string>
        {
            { "Email", email },
            { "Platform", CurrentSocialPlatform.ToString() }
        });
    
        // On an account switch all user settings and banners go. The level and instrument from the
        // server are applied without a request when known, and local storage is cleared before any
        // new data loads.
        if (!loginWithTheSameAccount)
        {
            ClearUserSettings();
            BasicObjects.Instance.BannerManager.Clear();
    
            if (isAccountConfigured)
            {
                BasicObjects.Instance.SettingsManager.SetUserLevelWithoutRequest(userLevelId);
                BasicObjects.Instance.SettingsManager.SetUserInstrumentWithoutRequest(newInstrumentId, subInstrumentId);
            }
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.OnClearLocalStorageButtonClick(isAccountConfigured);
        }
        else if (isAccountConfigured)
        {
            BasicObjects.Instance.ScreenManager.Scores.AddMissingFreeScores(false);
        }

        if(isJustCreatedAccount)
        {
            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.NewAccountCreated, new Dictionary<string, string>
            {
                { "Email", email },
                { "Platform", CurrentSocialPlatform.ToString() }
            });
        }
        // An alias is made only for a new account while DistinctIdIsEmail is still empty. Further
        // down, that key is set to "1" on every success, so the alias branch can run at most once
        // per install.
        if (isJustCreatedAccount && PlayerPrefs.GetString("DistinctIdIsEmail") == "")
        {
            MixPanelManagerBehaviour.Instance.CreateAliasAndSignUp(email);

            PlayerPrefs.SetString("DistinctIdIsEmail", "1");
            PlayerPrefs.Save();
        }
        else
        {
            // On an account switch the old identity gets a LogOut event, and the email becomes the
            // stored DistinctId before the profile updates below.
            if (!loginWithTheSameAccount)
            {
                MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.LogOut, new Dictionary<string, string>
                {
                    { "Changed distinct id", "true" }
                });
                PlayerPrefs.SetString("DistinctId", email);
            }

            MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSetOnce, new Dictionary<string, string>
            {
                { "First Login", MixPanelManagerBehaviour.GetCurrentTime() }
            });
            MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
            {
                { "Last Login", MixPanelManagerBehaviour.GetCurrentTime() },
                { "$email", email }
            });
            if (isAccountConfigured)
            {
                MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
                {
                    { "$instrument", newInstrumentId.ToString() },
                    { "$level", userLevelId.ToString() }
                });
            }
            if (isJustCreatedAccount)
            {
                MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
                {
                    { "$created", MixPanelManagerBehaviour.GetCurrentTime() }
                });
            }
            MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>
            {
                { "Number of Login", "1" }
            });
            MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
            {
                { "Language", VOCABULARY.GetCurrentWebLangCode() }
            });
            
            MixPanelManagerBehaviour.Instance.TrackEvent(isJustCreatedAccount ? MixPanelEvents.SignUp : MixPanelEvents.Login, new Dictionary<string, string>
            {
                { "distinct_id", email },
                { "Platform", CurrentSocialPlatform.ToString() }
            });
        }

        PersistentSingletonPrefab<IAPManager>.Instance.PurchasedProductIds = null;
        PlayerPrefs.SetString("DistinctIdIsEmail", "1");
        PlayerPrefs.SetString("UserEmail", email);
        PlayerPrefs.SetInt("UserLoggedIn", 1);
        // These two keys mirror isAccountConfigured: a configured account stores 0 and 1, an
        // unconfigured one stores 1 and 0. A new account also starts with both subscription flags
        // cleared.
        PlayerPrefs.SetInt("IsConfigurationInProcess", isAccountConfigured ? 0 : 1);
        PlayerPrefs.SetInt("ForceRegisterPopupPassed", isAccountConfigured ? 1 : 0);

        if (isJustCreatedAccount)
        {
            PlayerPrefs.SetInt("SubscriptionActive", 0);
            PlayerPrefs.SetString("MTSubscriptionActive", "");
        }
        PlayerPrefs.Save();
    
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        // The subscription check is awaited with yield return StartCoroutine, so it finishes
        // before the user-info check, sync and shop refresh that follow.
        yield return StartCoroutine(PersistentSingletonPrefab<IAPManager>.Instance.CheckSubscriptionStatusCoroutine(true));
        
        if (isAccountConfigured)
        {
            // FindObjectOfType needs a ShopBehaviour in the loaded scene. Sync runs only on an
            // account switch, since the same account keeps its local data.
            yield return StartCoroutine(FindObjectOfType<ShopBehaviour>().CheckUserInfoCoroutine(false, true));
            if (!loginWithTheSameAccount)
            {
                yield return BasicObjects.Instance.AutoSynchManager.AutoSynch();
            }
            BasicObjects.Instance.ScreenManager.Scores.CheckForPoster(); // poster wouldn't appear if the user simply changed account, since app's already loaded
            BasicObjects.Instance.BannerManager.UpdateBannerData();
        }
        
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdatePushNotificationTokenToCurrentAccount();

        ExternalAnalyticsManagerBehaviour.CrashlyticsSetUserId(email);
    
        if (isAccountConfigured)
        {
            BasicObjects.Instance.ScreenManager.Search.UpdateGoPremiumButtonVisibility();
            BasicObjects.Instance.ScreenManager.Search.UpdateStorePrices();
            BasicObjects.Instance.ScreenManager.Search.ReloadShop(true);

            BasicObjects.Instance.ScreenManager.Scores.Reload();

            // The shop and score lists are refreshed first, then this panel closes and Scores
            // opens. Profile opens on top only when it was requested and the account changed.
            BasicObjects.Instance.ScreenManager.ClosePanel(this);
            BasicObjects.Instance.ScreenManager.Discover.Refresh();
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores);
    
            if (OpenAccountPopup && !loginWithTheSameAccount)
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Profile);
            }
        }
        else
        {
            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.AccountConfigurationStart, new Dictionary<string, string>
            {
                { "Email", email },
                { "Platform", CurrentSocialPlatform.ToString() }
            });
            // An unconfigured account is sent to instrument selection instead of the main screens,
            // and this panel is swapped out rather than just closed.
            SwapPanel(RegistrationInstrumentPanel, false);
        }

        ExternalAnalyticsManagerBehaviour.StartWebHookCoroutine(false);
        // The Melvotra platform is reported to the Facebook event logger as "Email"; other
        // platforms are reported by their lowercased names.
        if (CurrentSocialPlatform == SocialPlatform.Melvotra)
        {
            PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.LogUserSuccessfulLoginToFacebook(IsRegistration, "Email");
        }
        else
        {
            PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.LogUserSuccessfulLoginToFacebook(IsRegistration, GetSocialPlatformString(CurrentSocialPlatform));
        }

        if (isAccountConfigured)
        {
            ExternalAnalyticsManagerBehaviour.SetFirebaseUserSuccessfulLogin(email, newInstrumentId, userLevelId, IsRegistration);
            ExternalAnalyticsManagerBehaviour.TrackAppsFlyerLogin(email, newInstrumentId, userLevelId, IsRegistration, CurrentSocialPlatform.ToString());
        }
    }
    
    public static bool CheckEmail(string email)
    {
        if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
        {
            if (devAccountsShortcuts.Contains(email))
                return true;
        }

        if (email.IndexOf('@') == -1 || email.IndexOf('@') != email.LastIndexOf('@') || email.IndexOf('@') == email.Length - 1 || email.IndexOf('@') == 0 || email.LastIndexOf('.') < email.IndexOf('@') || email.LastIndexOf('.') == email.Length - 1)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Does work only while the panel is open. Each frame it asks the frame rate manager to keep
    /// rendering, handles Tab and pumps the Apple manager, so Apple callbacks arrive only while
    /// this panel is open.
    /// </summary>
    void Update()
    {
        if (IsOpened)
        {
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
            // Tab moves focus to a password field. When both password fields are assigned,
            // LoginPassword is selected last and ends up with the focus.
            if (Input.GetKeyUp(KeyCode.Tab))
            {
                if (CreatePassword != null)
                {
                    CreatePassword.Select();
                    CreatePassword.ActivateInputField();
                }
                if (LoginPassword != null)
                {
                    LoginPassword.Select();
                    LoginPassword.ActivateInputField();
                }
            }

            if (appleAuthManager != null)
            {
                appleAuthManager.Update();
            }
        }
    }
}
