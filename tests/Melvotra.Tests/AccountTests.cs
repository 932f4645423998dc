/*
 * Exercises account flows of the app end to end against the local web service. Each test names a
 * private static job for FreshApp. Run starts one job, and RunAfter runs a first job and then a
 * second on the same root, which is why some jobs take a root and a nextStart flag. A job builds a
 * MelvotraRun, seeds the store with accounts and sign-in state, and starts the app until the shop
 * is up. It then clicks panels through their handlers and steps the engine until requests, store
 * and PlayerPrefs match. Every job ends by checking that no exceptions were logged.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebService;
using Xunit;
using static MelvotraRun;
using static StoredScores;

// Account and onboarding: sign-up, sign-in, profile, devices, log-out and deletion.
public class AccountTests
{
	/// <summary>
	/// Passes a new root with nextStart false, so the registration job also goes through the whole
	/// onboarding.
	/// </summary>
	[Fact]
	public void RegisteringWithEmailCreatesTheAccountSignsInAndItsOnboardingEndsOnDiscoverWithTheWelcomeClosed() => FreshApp.Run(GetType(), nameof(RegisterWithEmail), NewRoot(), false);

	/// <summary>
	/// LogOut runs first and leaves a known user who is signed out; SignInWithEmail then starts on
	/// the same root.
	/// </summary>
	[Fact]
	public void SigningInWithEmailTakesTheServerTokenAndTheAccountsInstrumentAndLevel() => FreshApp.RunAfter(GetType(), nameof(LogOut), nameof(SignInWithEmail), true);

	[Fact]
	public void SocialSignInOnDesktopSendsEachPlatformToTheWebSignInPage() => FreshApp.Run(GetType(), nameof(SocialSignInOnDesktop));

	[Fact]
	public void WebSignInCompletesWhenTheAppRegainsFocus() => FreshApp.Run(GetType(), nameof(WebSignIn));

	[Fact]
	public void PullingTheProfileAppliesTheServersInstrumentLevelAndTeacherStatus() => FreshApp.Run(GetType(), nameof(PullProfile));

	[Fact]
	public void OnboardingStoresInstrumentLevelAndStylesAndOpensDiscover() => FreshApp.RunAfter(GetType(), nameof(RegisterWithEmail), nameof(Onboarding), true); // quit while the onboarding is open

	[Fact]
	public void ChangingInstrumentAndLevelFromTheProfileUpdatesTheAccount() => FreshApp.Run(GetType(), nameof(ChangeInstrumentAndLevel));

	[Fact]
	public void TheProfileShowsTheAccountsDevicesAndRemovesOne() => FreshApp.Run(GetType(), nameof(AccountDataAndDevices));

	[Fact]
	public void DeletingTheAccountRemovesItFromTheServerAndSignsOut() => FreshApp.Run(GetType(), nameof(DeleteAccount));

	[Fact]
	public void ATeacherVerificationRequestIsStoredAndWaitsForAPerson() => FreshApp.Run(GetType(), nameof(TeacherVerification));

	[Fact]
	public void ChoosingALanguageSavesItAndReloadsTheShopAndProfileLinksOpenTheirPages() => FreshApp.Run(GetType(), nameof(LanguageAndLinks));

	// Rules and error paths

	[Fact]
	public void AnInvalidEmailOrAnEmptyPasswordIsRefusedBeforeAnythingIsSent() => FreshApp.Run(GetType(), nameof(InvalidEmailOrEmptyPassword));

	[Fact]
	public void AWrongPasswordIsRefusedWithTheServersMessageAndTheRightOneSignsInWithTheWelcomeClosed() => FreshApp.Run(GetType(), nameof(WrongPassword));

	[Fact]
	public void RegisteringATakenEmailIsRefusedWithTheServersMessage() => FreshApp.Run(GetType(), nameof(TakenEmail));

	/// <summary>
	/// The first job leaves a loop-instructions setting written by another user; the second job
	/// checks that signing in as a different account removes it.
	/// </summary>
	[Fact]
	public void SigningInToAnotherAccountClearsThePreviousUsersSettings() => FreshApp.RunAfter(GetType(), nameof(BobLoopsAndLogsOut), nameof(AnotherAccount));

	[Fact]
	public void SigningInOnOneDeviceTooManyListsTheDevicesAndRemovingOneSignsIn() => FreshApp.Run(GetType(), nameof(DeviceLimitAtSignIn));

	[Fact]
	public void AfterLoggingOutSigningInToAnotherAccountAtItsDeviceLimitRemovesADeviceAndSignsIn() => FreshApp.Run(GetType(), nameof(DeviceLimitAfterLogOut));

	[Fact]
	public void AtStartTheDeviceLimitOpensTheDevicesAndDecliningSignsOut() => FreshApp.Run(GetType(), nameof(DeviceLimitAtStart));

	[Fact]
	public void ABlockedAccountIsSignedOutWithTheServersAlert() => FreshApp.Run(GetType(), nameof(BlockedAtStart));

	[Fact]
	public void TheCheaterFlagSignsOutWithAnAlert() => FreshApp.Run(GetType(), nameof(Cheater));

	[Fact]
	public void APaidSubscriberCannotDeleteTheAccount() => FreshApp.Run(GetType(), nameof(SubscriberDelete));

	/// <summary>
	/// Passes a new root and false, so LogOut runs alone here, while the RunAfter above reuses it
	/// as a first start.
	/// </summary>
	[Fact]
	public void LoggingOutAsksFirstThenOpensTheSignInPanel() => FreshApp.Run(GetType(), nameof(LogOut), NewRoot(), false);

	[Fact]
	public void AVerificationRequestFromANonTeacherChangesNothing() => FreshApp.Run(GetType(), nameof(NonTeacherVerification));

	/// <summary>
	/// These are the credentials of the default account that AddAccount creates and the sign-in
	/// jobs type in.
	/// </summary>
	private const string Email = "ann@example.com", Password = "piano forte";

	// ---------- jobs ----------

	/// <summary>A new user registers from the welcome: the onboarding opens (nextStart: the app is quit there, its folders kept for the next start;
	/// else it is gone through, and at its end Discover is the only open tab panel, the welcome closed).</summary>
	private static void RegisterWithEmail(string root, bool nextStart)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = nextStart };
		StartShop(run);
		AuthenticationPanelBehaviour auth = AuthFromWelcome();
		// The email is mixed-case, so the account must be stored lowercased and its hash computed
		// over the lowercased form.
		Create(auth, "Nina@Example.com", "s3cret pass");
		Assert.True(run.RunUntil(() => auth.RegistrationInstrumentPanel.IsOpened));

		Account account = run.Store.Read(s => s.Accounts.Single(a => a.Email == "nina@example.com"));
		// Hash joins the lowercased email and the password with a colon and applies SHA-256, so a
		// match shows that the server stores the same derivation.
		Assert.Equal(Hash("nina@example.com", "s3cret pass"), account.PasswordHash);
		// Registration adds this machine as the account's only device.
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, account.Devices.Single().UniqueId);
		// The token saved in PlayerPrefs must resolve in the store to the new account.
		Assert.Equal("nina@example.com", run.Store.Read(s => s.Tokens[PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken)].Email));
		Assert.Equal("nina@example.com", PlayerPrefs.GetString(PlayerPrefsKeys.UserEmail));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		// IsConfigurationInProcess stays 1 while the onboarding is unfinished; Onboard waits for
		// it to drop to 0.
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.IsConfigurationInProcess));
		Assert.False(auth.IsOpened);
		// With nextStart the app quits while the onboarding is open, and the Onboarding job
		// resumes it at the next start.
		if (!nextStart)
		{
			Onboard(run);
			AssertWelcomeClosed();
			// Discover must be the only tab panel left open.
			Assert.Equal(new[] { BasicObjects.Instance.ScreenManager.Discover }, TabPanels.Where(p => p.IsOpened));
		}
		NoExceptions(run);
	}

	// After an earlier start that logged out; since then the account's instrument and level were changed on another device.
	private static void SignInWithEmail(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		// The account changes after the earlier start, so instrument 43 and level 2 can only come
		// from the server during this sign-in.
		run.Store.Update(s => (s.Accounts.Single().InstrumentId, s.Accounts.Single().LevelId) = (43, 2));
		StartShop(run);
		AuthenticationPanelBehaviour auth = Auth();
		Assert.True(auth.IsOpened); // a known user who signed out meets the sign-in panel
		auth.LoginEmail.text = Email;
		auth.LoginPassword.text = Password;
		auth.OnLoginButtonClick();
		// Waits for signed-in, the panel closed and the preloader gone together, which marks the
		// sign-in flow as finished.
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 1 && !auth.IsOpened && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));

		Assert.Equal(Email, run.Store.Read(s => s.Tokens[PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken)].Email));
		Assert.Equal("43", PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId));
		Assert.Equal("2", PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId));
		// A returning user skips the onboarding: configuration is not in process and the register
		// popup is marked as passed.
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.IsConfigurationInProcess));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.ForceRegisterPopupPassed));
		Assert.True(BasicObjects.Instance.ScreenManager.Scores.IsOpened);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, run.Store.Read(s => s.Accounts.Single().Devices.Single().UniqueId));
		NoExceptions(run);
	}

	private static void SocialSignInOnDesktop()
	{
		using MelvotraRun run = new MelvotraRun();
		StartShop(run);
		AuthenticationPanelBehaviour auth = AuthFromWelcome(signIn: true);
		// Each platform button opens the web sign-in page in the browser instead of signing in
		// inside the app.
		foreach ((string platform, RectTransform button) in new[] { ("google", auth.googleButton), ("facebook", auth.facebookButton), ("apple", auth.appleButton) })
		{
			Click(button);
			string url = Application.OpenedURLs.Last();
			// The URL names the platform, marks a sign-in rather than a registration, and ends
			// with the escaped, encrypted login id.
			string prefix = "https://musicapp.example/en/login/desktop/social-authentication?platform=" + platform + "&is_registration=0&login_id=";
			Assert.StartsWith(prefix, url);
			// Unescaped and decrypted, the login id equals the WebLoginGuid kept in PlayerPrefs,
			// which later ties the web sign-in back to this app.
			Assert.Equal(PlayerPrefs.GetString("WebLoginGuid"), DesktopService.DecryptRJ128(Uri.UnescapeDataString(url.Substring(prefix.Length))));
			// The preloader stays open while the app waits for the web sign-in.
			Assert.True(BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened);
			run.RunFor(1);
		}
		// No SDK sign-in on this build: nothing was sent to the server yet.
		Assert.DoesNotContain(run.Requests, r => r.Contains(" iLogin ") || r.Contains(" iPlatformRegister ") || r.Contains(" iCheckSocialLogin "));
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		NoExceptions(run);
	}

	private static void WebSignIn()
	{
		using MelvotraRun run = new MelvotraRun();
		// Three devices, none of them this machine, put the account at its limit.
		AddAccount(run, a => { a.InstrumentId = 43; a.LevelId = 0; a.Devices.AddRange(Enumerable.Range(1, 3).Select(i => new Device { Id = i, Name = "Tablet " + i, UniqueId = "tablet-" + i })); });
		StartShop(run);
		AuthenticationPanelBehaviour auth = AuthFromWelcome(signIn: true);
		Click(auth.googleButton);
		string guid = PlayerPrefs.GetString("WebLoginGuid");
		run.Store.Update(s => s.WebLogins[guid] = Email); // the user signed in on the web page
		// Regaining focus is what makes the app ask the server whether the web sign-in has
		// finished.
		EngineLoop.SendApplicationFocus(true);
		Assert.True(run.RunUntil(() => auth.ActiveDevicesPanel.IsOpened)); // at the device limit: the same sign-in is sent again once a device is removed
		auth.ActiveDevicesPanel.OnRemoveDeviceClick(new UserActiveDeviceData("Tablet 2", "2", "tablet-2"));
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 1 && !auth.IsOpened && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));

		// The sign-in went through iCheckSocialLogin, the web sign-in check, rather than a
		// password login.
		Assert.Contains(run.Requests, r => r.Contains(" iCheckSocialLogin -> 200"));
		Assert.Equal(Email, run.Store.Read(s => s.Tokens[PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken)].Email));
		// Once used, the web login is removed from the server and the guid is deleted from
		// PlayerPrefs.
		Assert.Empty(run.Store.Read(s => s.WebLogins));
		Assert.False(PlayerPrefs.HasKey("WebLoginGuid"));
		Assert.Equal("43", PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId));
		Assert.Equal(AuthenticationPanelBehaviour.SocialPlatform.Google, AuthenticationPanelBehaviour.CurrentSocialPlatform);
		// Each tab shows its own panel, and only it.
		NavigationBarBehaviour tabs = UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>();
		PanelBase[] panels = TabPanels;
		// clicks is aligned by index with TabPanels (Discover, Search, Scores, Profile), so
		// reordering either array breaks the check.
		Action[] clicks = { tabs.OnDiscoverClick, tabs.OnSearchClick, tabs.OnScoresClick, tabs.OnProfileClick };
		for (int i = 0; i < panels.Length; i++)
		{
			clicks[i]();
			run.RunFor(1);
			Assert.Equal(new[] { panels[i] }, panels.Where(p => p.IsOpened));
		}
		NoExceptions(run);
	}

	private static void PullProfile()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		SignedInBefore(run);
		StartShop(run);
		// The job waits for the start's own profile pull first, so the server change below can
		// only arrive through the explicit UpdateLocalUserInfo.
		Assert.True(run.RunUntil(() => run.Requests.Any(r => r.Contains(" iGetUserInfo -> 200"))));
		run.RunFor(1);
		run.Store.Update(s => { Account a = s.Accounts.Single(); a.InstrumentId = 43; a.LevelId = -1; a.VerifiedTeacher = true; });
		BasicObjects.Instance.Shop.UpdateLocalUserInfo();
		Assert.True(run.RunUntil(() => PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId) == "43"));
		run.RunFor(1);

		Assert.Equal("-1", PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId));
		// The instrument is written both under the UserInstrumentId key and under the plain
		// InstrumentId key.
		Assert.Equal("43", PlayerPrefs.GetString("InstrumentId"));
		Assert.Equal(1, PlayerPrefs.GetInt("UserIsVerifiedTeacher"));
		// A verified teacher flag together with level -1 gives the TeacherVerified user type.
		Assert.Equal(AccessManager.UserTypes.TeacherVerified, AccessManager.Instance.UserType);
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		NoExceptions(run);
	}

	private static void Onboarding(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		StartShop(run);
		Onboard(run);

		// This is the account registered at the first start, now holding the choices made in
		// Onboard.
		Account account = run.Store.Read(s => s.Accounts.Single(a => a.Email == "nina@example.com"));
		Assert.Equal((43, 2), (account.InstrumentId, account.LevelId));
		Assert.Equal(new[] { "Folk" }, account.Styles);
		Assert.Equal("43", PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId));
		Assert.Equal("2", PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.ForceRegisterPopupPassed));
		NoExceptions(run);
	}

	/// <summary>Goes through the onboarding (violin, Advanced, Folk) until it ends on Discover.</summary>
	private static void Onboard(MelvotraRun run)
	{
		// The onboarding goes on at the start, or after the registration: the instrument first.
		var instrumentPanel = (SelectInstrumentOnBoardingPanelBehaviour)Auth().RegistrationInstrumentPanel;
		// The shop's ContinueRegistrationPanel is this same instrument panel, which is how the
		// onboarding resumes at a new start.
		Assert.Same(instrumentPanel, BasicObjects.Instance.Shop.ContinueRegistrationPanel);
		Assert.True(instrumentPanel.IsOpened);
		// Instrument id 43 is the one the profile shows as Violin.
		instrumentPanel.Controller.OnButtonSelected(43);
		instrumentPanel.OnNextClicked();
		var levelPanel = (SelectUserLevelOnBoardingPanelBehaviour)instrumentPanel.SelectUserLevel;
		Assert.True(levelPanel.IsOpened);
		Assert.Equal("Beginner", ClickLevel(levelPanel.SelectLevelController, 0)); // each level button names its level; the last click is the choice
		Assert.Equal("Advanced", ClickLevel(levelPanel.SelectLevelController, 2));
		levelPanel.OnNextClicked();
		SelectStylesPanelBehaviour stylesPanel = levelPanel.SelectStylesPanel;
		Assert.True(run.RunUntil(() => stylesPanel.IsOpened));
		// Passing true includes inactive buttons, so every style option is found even if some are
		// hidden.
		SelectOptionButtonBehaviour[] styles = stylesPanel.Scroll.content.GetComponentsInChildren<SelectOptionButtonBehaviour>(true);
		Assert.Equal(new[] { 1, 2, 3 }, styles.Select(b => b.Id)); // Baroque, Classical, Folk
		// styles[2] has id 3, Folk, which is the choice stored on the account.
		stylesPanel.OnButtonSelected(styles[2]);
		stylesPanel.OnDoneClick();
		// The onboarding is over when the configuration flag is cleared, Discover is open and the
		// preloader has closed.
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.IsConfigurationInProcess) == 0 && BasicObjects.Instance.ScreenManager.Discover.IsOpened
			&& !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));
	}

	private static void ChangeInstrumentAndLevel()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		profile.OnChangeInstrumentClick();
		// Same instrument picker as in the onboarding, but the profile's own subclass.
		var instrumentPanel = (SelectInstrumentPanelBehaviour)profile.SelectInstruemntPanel;
		Assert.True(instrumentPanel.IsOpened);
		instrumentPanel.Controller.OnButtonSelected(43);
		instrumentPanel.OnNextClicked();
		// The open profile updates its text right away, before the level step and without waiting
		// for the server.
		Assert.Equal("Violin", profile.UserInstrumentText.text); // the open profile shows the new instrument
		profile.OnChangeLevelClick();
		var levelPanel = (SelectUserLevelProfilePanelBehaviour)profile.SelectUserLevelPanel;
		Assert.True(levelPanel.IsOpened);
		// Clicking -1 and then 3 shows that the profile's picker offers the teacher level and that
		// only the last click counts.
		Assert.Equal("I am a teacher", ClickLevel(levelPanel.SelectLevelController, -1));
		Assert.Equal("Virtuoso", ClickLevel(levelPanel.SelectLevelController, 3));
		levelPanel.OnNextClicked();
		// Waits until the store holds both new values and the profile has finished reloading.
		Assert.True(run.RunUntil(() => run.Store.Read(s => s.Accounts.Single().InstrumentId == 43 && s.Accounts.Single().LevelId == 3) && !profile.GettingDataInProgress));
		run.RunFor(1);

		Assert.Equal("Virtuoso", profile.RegularLevelText.text);
		Assert.False(instrumentPanel.IsOpened || levelPanel.IsOpened);
		Assert.Equal("43", PlayerPrefs.GetString(PlayerPrefsKeys.UserInstrumentId));
		Assert.Equal("43", PlayerPrefs.GetString("InstrumentId"));
		Assert.Equal("3", PlayerPrefs.GetString(PlayerPrefsKeys.UserLevelId));
		// Level 3 is not the teacher level, so the user type falls back to Regular.
		Assert.Equal(AccessManager.UserTypes.Regular, AccessManager.Instance.UserType);
		NoExceptions(run);
	}

	private static void AccountDataAndDevices()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run, a =>
		{
			// Device 5 is this machine, so the profile lists it first and the old laptop second.
			a.Devices.Add(new Device { Id = 5, Name = SystemInfo.deviceName, UniqueId = SystemInfo.deviceUniqueIdentifier });
			a.Devices.Add(new Device { Id = 6, Name = "Old laptop", UniqueId = "old-laptop" });
			a.Subscription = MonthlySubscription();
		});
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		NoExceptions(run);
		Assert.Equal(Email, profile.UserEmailText.text);
		// The subtitle uses the English year-month pattern of the account's creation, which
		// AddAccount set to Store.Now, the current month.
		Assert.Equal("Playing since " + DateTime.UtcNow.ToString("Y", new System.Globalization.CultureInfo("en")), profile.HeaderSubtitle.text);
		Assert.Equal(new[] { SystemInfo.deviceName, "Old laptop" }, profile.ActiveDevicesContainer.GetComponentsInChildren<TabletActiveDeviceLineBehaviour>().Select(d => d.Name.text));
		Assert.True(profile.SubscriptionContainer.activeSelf);
		Assert.Contains(Term("MonthlySubscription"), profile.SubscriptionMainText.text);
		profile.OnEditActiveDevicesClick(); // Manage my devices
		Assert.True(profile.ActiveDevicesPanel.IsOpened);
		TextWrapperBehaviour[] lines = profile.ActiveDevicesPanel.Content.GetComponentsInChildren<TextWrapperBehaviour>();
		Assert.Equal(new[] { SystemInfo.deviceName, "Old laptop" }, lines.Select(l => l.ButtonText.text));
		// Clicking the second line removes the old laptop.
		Click(lines[1]);
		// The settings' device list shrinks to one once the server has removed the device.
		Assert.True(run.RunUntil(() => BasicObjects.Instance.SettingsManager.Devices.Count == 1));

		Assert.Equal(new[] { SystemInfo.deviceUniqueIdentifier }, run.Store.Read(s => s.Accounts.Single().Devices.Select(d => d.UniqueId).ToArray()));
		Assert.True(profile.ActiveDevicesPanel.IsOpened);
		// The subscription ends on the server: the Profile tab, opened again after My Scores, shows the profile reloaded.
		run.Store.Update(s => s.Accounts.Single().Subscription.Expires = DateTime.UtcNow.AddDays(-1).ToString(Store.DateFormat));
		NavigationBarBehaviour bar = UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>();
		bar.OnScoresClick();
		bar.OnProfileClick();
		// Reopening the Profile tab reloads the account, so the expired subscription hides its
		// container.
		Assert.True(run.RunUntil(() => !profile.SubscriptionContainer.activeSelf && !profile.GettingDataInProgress));
		// Only the Profile tab is left open, not My Scores.
		Assert.False(BasicObjects.Instance.ScreenManager.Scores.IsOpened);
		NoExceptions(run);
	}

	private static void DeleteAccount()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		profile.OnDeleteAccountClick();
		UniversalPopupBehaviour popup = BasicObjects.Instance.ScreenManager.UniversalPopup;
		Assert.True(popup.IsOpened);
		popup.OnButton1Click(); // DELETE
		// The same popup stays open after sign-out and now carries the deletion message.
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 0 && popup.IsOpened));

		// Deletion removes both the account and all of its tokens on the server.
		Assert.Empty(run.Store.Read(s => s.Accounts));
		Assert.Empty(run.Store.Read(s => s.Tokens));
		Assert.True(Auth().IsOpened);
		Assert.Equal(Term("AccountSuccessfullyDeleted"), popup.Message.text);
		NoExceptions(run);
	}

	private static void TeacherVerification()
	{
		using MelvotraRun run = new MelvotraRun();
		// Level -1 is the teacher level; NonTeacherVerification sends the same request with level
		// 2.
		AddAccount(run, a => a.LevelId = -1);
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		profile.OnTeacherVerificationClick();
		var verification = (TeacherVerificatorBehaviour)profile.TeacherVerificationPanel;
		Assert.True(verification.IsOpened);
		verification.FirstNameIF.text = "Mary Ann";
		verification.LastNameIF.text = "Smith";
		verification.DescriptionIF.text = "Piano teacher at the city school";
		verification.SubmitTeacherVerification();
		Assert.True(run.RunUntil(() => run.Requests.Any(r => r.Contains(" iVerifyTeacherStatus -> 200")) && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));
		run.RunFor(1);

		// A person reviews the request: until the server's data says so, the teacher is not verified (no teacher prices).
		Assert.Same(verification, BasicObjects.Instance.SettingsManager.TeacherVerificationPanel);
		Account account = run.Store.Read(s => s.Accounts.Single());
		// The space inside the first name becomes an underscore in the stored request and in the
		// local teacher name, while the account's name keeps the space.
		Assert.Equal(("Mary_Ann", "Smith", "Piano teacher at the city school"), (account.TeacherRequest.FirstName, account.TeacherRequest.LastName, account.TeacherRequest.Description));
		Assert.False(account.VerifiedTeacher);
		Assert.Equal("Mary Ann Smith", account.Name);
		Assert.Equal("Mary_Ann Smith", PlayerPrefs.GetString(PlayerPrefsKeys.TeacherName));
		Assert.Equal(AccessManager.UserTypes.TeacherNonVerified, AccessManager.Instance.UserType);
		Assert.True(profile.IsOpened);
		NoExceptions(run);
	}

	private static void LanguageAndLinks()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		// Each profile link opens a page under the English site root, named in its pair here.
		foreach ((Action click, string page) in new (Action, string)[] { (profile.OnFAQClick, "faq"), (profile.OnGiftCardClick, "gift-card"), (profile.OnPrivacyButtonClick, "privacy"), (profile.OnTermsButtonClick, "terms"), (profile.OnResetPasswordClick, "reset-password") })
		{
			click();
			Assert.Equal("https://musicapp.example/en/" + page, Application.OpenedURLs.Last());
		}
		profile.OnContactUsClick();
		Assert.True(profile.ContactUsForm.IsOpened);
		// Mailing-list updates are counted before the change, because earlier flows may already
		// have sent some.
		int mailListUpdates = run.Requests.Count(r => r.StartsWith("PUT us10.api.mailchimp.com/"));
		profile.OnChangeLanguageClick();
		Assert.True(profile.ChangeLanguagePanel.IsOpened);
		SelectOptionButtonBehaviour[] languages = profile.ChangeLanguagePanel.Content.GetComponentsInChildren<SelectOptionButtonBehaviour>(true);
		// Passing true includes inactive buttons; the first three are English, French and German,
		// each written in its own language.
		Assert.Equal(new[] { "English", "Français", "Deutsch" }, languages.Take(3).Select(b => b.MyText.text));
		// German comes from the app's LANGUAGE_CODE, found by reflection because the launcher has
		// an enum with the same name.
		profile.ChangeLanguagePanel.OnButtonSelected(languages.Single(b => b.Id == German));
		// Choosing a language reloads the shop scene; the second Scene loaded line for it marks
		// the reload.
		Assert.True(run.RunUntil(() => run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2));
		run.RunFor(2);

		Assert.Equal("de", PlayerPrefs.GetString(PlayerPrefsKeys.Language));
		Assert.True(run.Requests.Count(r => r.StartsWith("PUT us10.api.mailchimp.com/")) > mailListUpdates);
		Assert.True(BasicObjects.Instance.Shop != null && BasicObjects.Instance.Shop.isActiveAndEnabled);
		NoExceptions(run);
	}

	// ---------- rules and error paths ----------

	private static void InvalidEmailOrEmptyPassword()
	{
		using MelvotraRun run = new MelvotraRun();
		StartShop(run);
		AuthenticationPanelBehaviour auth = AuthFromWelcome();
		// The address has no @ sign, so the format check refuses it.
		Create(auth, "nina.example.com", "s3cret pass");
		Assert.Equal(Term("WrongEmailFormat"), auth.WarningText.text);
		// A valid email with an empty password gets the empty-password warning instead.
		Create(auth, "nina@example.com", "");
		Assert.Equal(Term("PasswordEmpty"), auth.WarningText.text);
		// A trailing dot after the domain fails the format check too.
		Create(auth, "leilani.kahale@example.us.", "s3cret pass");
		Assert.Equal(Term("WrongEmailFormat"), auth.WarningText.text);
		run.RunFor(1);

		Assert.True(auth.WarningStripe.activeSelf && auth.IsOpened);
		// All three checks happen locally: no registration request reaches the server and no
		// account is created.
		Assert.DoesNotContain(run.Requests, r => r.Contains(" iPlatformRegister "));
		Assert.Empty(run.Store.Read(s => s.Accounts));
		NoExceptions(run);
	}

	private static void WrongPassword()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		StartShop(run);
		AuthenticationPanelBehaviour auth = AuthFromWelcome(signIn: true);
		auth.LoginEmail.text = Email;
		// The same words in swapped order make a wrong password for an existing email.
		auth.LoginPassword.text = "forte piano";
		auth.OnLoginButtonClick();
		Assert.True(run.RunUntil(() => auth.WarningStripe.activeSelf && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));

		Assert.EndsWith("Wrong email or password", auth.WarningText.text);
		Assert.True(auth.IsOpened);
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		// A failed sign-in leaves no token, neither in PlayerPrefs nor on the server.
		Assert.False(PlayerPrefs.HasKey(PlayerPrefsKeys.AuthToken));
		Assert.Empty(run.Store.Read(s => s.Tokens));
		// The right one signs in: My Scores shows, and the welcome that the sign-in started from is closed.
		auth.LoginPassword.text = Password;
		auth.OnLoginButtonClick();
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 1 && !auth.IsOpened && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));
		Assert.True(BasicObjects.Instance.ScreenManager.Scores.IsOpened);
		AssertWelcomeClosed();
		NoExceptions(run);
	}

	private static void TakenEmail()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		StartShop(run);
		AuthenticationPanelBehaviour auth = AuthFromWelcome();
		Create(auth, Email, "another one");
		Assert.True(run.RunUntil(() => auth.WarningStripe.activeSelf && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));

		Assert.EndsWith("This email is already registered", auth.WarningText.text);
		// The existing account keeps its original password hash.
		Assert.Equal(Hash(Email, Password), run.Store.Read(s => s.Accounts.Single().PasswordHash));
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		NoExceptions(run);
	}

	/// <summary>Bob's earlier start: in the studio he sets a loop, ticks "don't show again" on its instructions and closes them, then logs out.</summary>
	private static void BobLoopsAndLogsOut(string root)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		// A second account with its own id; SignIn signs it in together with its purchased score
		// 80101 and its profile.
		Account bob = new Account { Id = 78, Email = "bob@example.com", Name = "Bob", InstrumentId = 42, LevelId = 1, Created = Store.Now };
		SignIn(run, bob, s => OwnScore(s, bob.Email, 80101), withProfile: true);
		StartShop(run);
		// The start's sync brought his purchase into My Scores; a click downloads its files, its play button then opens it.
		DownloadScore(run, 80101);
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(80101);
		// Until waits for the studio scene to be loaded and its player to exist.
		Until(run, () => StudioPlayerBehaviour.Instance != null && run.Log.Any(l => l.StartsWith("Scene loaded: Studio")));
		run.RunFor(2);
		StudioPlayerBehaviour player = StudioPlayerBehaviour.Instance;
		// Turning the loop on shows its instructions popup.
		player.LoopToggle.isOn = true;
		Assert.True(player.LoopInstructionsPopUp.gameObject.activeSelf);
		// The do-not-show toggle writes LoopDoNotShow2 = 1, the setting that the next start must
		// clear.
		player.LoopDoNotShowToggle.isOn = true;
		Click(player.LoopInstructionsPopUp.GetComponentInChildren<UnityEngine.UI.Button>());
		Assert.False(player.LoopInstructionsPopUp.gameObject.activeSelf);
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
		// Returning to the shop loads the shop scene a second time in this run.
		Until(run, () => run.Log.Count(l => l == "Scene loaded: ShopRedesign") == 2);
		run.RunFor(2);
		OpenProfile(run).OnLogOutClick();
		BasicObjects.Instance.ScreenManager.UniversalPopup.OnButton1Click(); // Yes
		run.RunFor(1);
		// The setting survives the log-out, so it is the next sign-in as another account that has
		// to clear it.
		Assert.Equal((1, 0), (PlayerPrefs.GetInt("LoopDoNotShow2"), PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn)));
		NoExceptions(run);
	}

	private static void AnotherAccount(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		AddAccount(run);
		StartShop(run);
		// The log-out in the first start leaves the sign-in panel open at this start.
		AuthenticationPanelBehaviour auth = Auth();
		auth.LoginEmail.text = Email;
		auth.LoginPassword.text = Password;
		auth.OnLoginButtonClick();
		Assert.True(run.RunUntil(() => PlayerPrefs.GetString(PlayerPrefsKeys.UserEmail) == Email && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));

		Assert.False(PlayerPrefs.HasKey("LoopDoNotShow2"));
		// DistinctId follows the newly signed-in email.
		Assert.Equal(Email, PlayerPrefs.GetString("DistinctId"));
		NoExceptions(run);
	}

	private static void DeviceLimitAtSignIn()
	{
		using MelvotraRun run = new MelvotraRun();
		// Three devices, none of them this machine, make this sign-in one device too many.
		AddAccount(run, a => a.Devices.AddRange(Enumerable.Range(1, 3).Select(i => new Device { Id = i, Name = "Tablet " + i, UniqueId = "tablet-" + i })));
		StartShop(run);
		AuthenticationPanelBehaviour auth = AuthFromWelcome(signIn: true);
		auth.LoginEmail.text = Email;
		auth.LoginPassword.text = Password;
		auth.OnLoginButtonClick();
		Assert.True(run.RunUntil(() => auth.ActiveDevicesPanel.IsOpened));
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		// Passing true includes inactive lines, so every device is listed in store order.
		Assert.Equal(new[] { "Tablet 1", "Tablet 2", "Tablet 3" }, auth.ActiveDevicesPanel.Content.GetComponentsInChildren<TextWrapperBehaviour>(true).Select(t => t.ButtonText.text));

		// UserActiveDeviceData takes a name, an id and a unique id; removing tablet-2 retries the
		// same sign-in.
		auth.ActiveDevicesPanel.OnRemoveDeviceClick(new UserActiveDeviceData("Tablet 2", "2", "tablet-2"));
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 1 && !auth.IsOpened && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));
		// This machine is appended after the remaining devices.
		Assert.Equal(new[] { "tablet-1", "tablet-3", SystemInfo.deviceUniqueIdentifier }, run.Store.Read(s => s.Accounts.Single().Devices.Select(d => d.UniqueId).ToArray()));
		Assert.False(auth.ActiveDevicesPanel.IsOpened);
		NoExceptions(run);
	}

	private static void DeviceLimitAfterLogOut()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		// A second account with id 78 and the same password, already at three devices.
		run.Store.Update(s => s.Accounts.Add(new Account { Id = 78, Email = "bob@example.com", PasswordHash = Hash("bob@example.com", Password), InstrumentId = 42, LevelId = 1,
			Devices = Enumerable.Range(1, 3).Select(i => new Device { Id = i, Name = "Tablet " + i, UniqueId = "tablet-" + i }).ToList() }));
		SignedInBefore(run);
		StartShop(run);
		OpenProfile(run).OnLogOutClick();
		BasicObjects.Instance.ScreenManager.UniversalPopup.OnButton1Click(); // Yes
		run.RunFor(1);
		// Ann's token stays in the app; Bob signs in on this device, one too many for his account.
		AuthenticationPanelBehaviour auth = Auth();
		auth.LoginEmail.text = "bob@example.com";
		auth.LoginPassword.text = Password;
		auth.OnLoginButtonClick();
		Assert.True(run.RunUntil(() => auth.ActiveDevicesPanel.IsOpened));
		auth.ActiveDevicesPanel.OnRemoveDeviceClick(new UserActiveDeviceData("Tablet 1", "1", "tablet-1"));
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 1 && !auth.IsOpened && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));

		Assert.Equal(new[] { "tablet-2", "tablet-3", SystemInfo.deviceUniqueIdentifier }, run.Store.Read(s => s.Accounts.Single(a => a.Id == 78).Devices.Select(d => d.UniqueId).ToArray()));
		// The stored token now belongs to the second account, replacing the token kept from the
		// earlier sign-in.
		Assert.Equal("bob@example.com", run.Store.Read(s => s.Tokens[PlayerPrefs.GetString(PlayerPrefsKeys.AuthToken)].Email));
		NoExceptions(run);
	}

	private static void DeviceLimitAtStart()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run, a => a.Devices.AddRange(Enumerable.Range(1, 3).Select(i => new Device { Id = i, Name = "Tablet " + i, UniqueId = "tablet-" + i })));
		SignedInBefore(run);
		StartShop(run);
		// Triggers the background purchase and device-limit check directly.
		BasicObjects.Instance.BackgroundCoroutines.CheckForNewPurchasesAndDeviceLimitation();
		ActiveDevicesPanelBehaviour devices = BasicObjects.Instance.BackgroundCoroutines.ActiveDevicesPanel;
		Assert.True(run.RunUntil(() => devices.IsOpened));
		// The user is still signed in while the device list is open.
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		devices.OnCloseClick(); // keep the other devices
		run.RunFor(1);

		// Declining signs the user out and leaves all three devices on the server.
		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		Assert.True(Auth().IsOpened);
		Assert.Equal(3, run.Store.Read(s => s.Accounts.Single().Devices.Count));
		NoExceptions(run);
	}

	private static void BlockedAtStart()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run);
		SignedInBefore(run);
		StartShop(run);
		// The block is set after the start, so it is the background check that finds it.
		run.Store.Update(s => { s.Accounts.Single().Blocked = true; s.Accounts.Single().BlockedMessage = "Refund requested"; });
		BasicObjects.Instance.BackgroundCoroutines.CheckForNewPurchasesAndDeviceLimitation();
		UniversalPopupBehaviour popup = BasicObjects.Instance.ScreenManager.UniversalPopup;
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 0 && popup.IsOpened));

		Assert.Equal("Account blocked", popup.Title.text);
		// The popup shows the server's block message unchanged.
		Assert.Equal("Refund requested", popup.Message.text);
		Assert.True(Auth().IsOpened);
		NoExceptions(run);
	}

	private static void Cheater()
	{
		using MelvotraRun run = new MelvotraRun();
		// The flag is set before the start, and the start alone leads to the sign-out, with no
		// explicit check call.
		AddAccount(run, a => a.Cheater = true);
		SignedInBefore(run);
		StartShop(run);
		UniversalPopupBehaviour popup = BasicObjects.Instance.ScreenManager.UniversalPopup;
		Assert.True(run.RunUntil(() => PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn) == 0 && popup.IsOpened));

		Assert.Equal("Suspicious activity detected", popup.Title.text);
		Assert.True(Auth().IsOpened);
		NoExceptions(run);
	}

	private static void SubscriberDelete()
	{
		using MelvotraRun run = new MelvotraRun();
		AddAccount(run, a => a.Subscription = MonthlySubscription());
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		profile.OnDeleteAccountClick();
		UniversalPopupBehaviour popup = BasicObjects.Instance.ScreenManager.UniversalPopup;
		popup.OnButton1Click(); // DELETE
		run.RunFor(2);

		Assert.True(popup.IsOpened);
		Assert.Equal(Term("CannotDeleteAccount"), popup.Message.text);
		// The refusal happens in the app: no delete request is sent and the account stays.
		Assert.DoesNotContain(run.Requests, r => r.Contains(" iDeleteUser "));
		Assert.Single(run.Store.Read(s => s.Accounts));
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		NoExceptions(run);
	}

	private static void LogOut(string root, bool nextStart)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = nextStart };
		// A monthly subscription lets the job see SubscriptionActive set and then cleared by the
		// log-out.
		AddAccount(run, a => a.Subscription = MonthlySubscription());
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		Until(run, () => PlayerPrefs.GetInt("SubscriptionActive") == 1);
		profile.OnLogOutClick();
		UniversalPopupBehaviour popup = BasicObjects.Instance.ScreenManager.UniversalPopup;
		Assert.True(popup.IsOpened);
		Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		popup.OnButton1Click(); // Yes
		run.RunFor(1);

		Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.UserLoggedIn));
		Assert.Equal(0, PlayerPrefs.GetInt("SubscriptionActive"));
		Assert.True(Auth().IsOpened);
		// The sign-in panel is prefilled with the email that just logged out.
		Assert.Equal(Email, Auth().LoginEmail.text);
		// Logging out leaves the account on the server.
		Assert.Single(run.Store.Read(s => s.Accounts));
		NoExceptions(run);
	}

	private static void NonTeacherVerification()
	{
		using MelvotraRun run = new MelvotraRun();
		// Level 2 is not the teacher level.
		AddAccount(run, a => a.LevelId = 2);
		SignedInBefore(run);
		StartShop(run);
		ProfilePanelBehaviour profile = OpenProfile(run);
		profile.OnTeacherVerificationClick();
		var verification = (TeacherVerificatorBehaviour)profile.TeacherVerificationPanel;
		verification.FirstNameIF.text = "Ann";
		verification.LastNameIF.text = "Player";
		verification.DescriptionIF.text = "I teach my sister";
		verification.SubmitTeacherVerification();
		Assert.True(run.RunUntil(() => run.Requests.Any(r => r.Contains(" iVerifyTeacherStatus -> 200")) && !BasicObjects.Instance.ScreenManager.MainPreloader.IsOpened));
		run.RunFor(1);

		Assert.False(run.Store.Read(s => s.Accounts.Single().VerifiedTeacher));
		// No TecherVerificationStatus key is written for this request.
		Assert.False(PlayerPrefs.HasKey("TecherVerificationStatus"));
		Assert.NotEqual(AccessManager.UserTypes.TeacherVerified, AccessManager.Instance.UserType);
		NoExceptions(run);
	}

	// ---------- helpers ----------

	/// <summary>Starts the app and runs it until the shop is up with the app's settings.</summary>
	private static void StartShop(MelvotraRun run) => StartInShop(run, () => run.ShopIsUp && run.Requests.Any(r => r.Contains(" iGetAppSettings ")));

	/// <summary>A new user's welcome panel is open: Register opens the sign-in and registration panel.</summary>
	/// <summary>A new user's welcome: its register button, or its sign-in button, opens the sign-in and registration panel.</summary>
	private static AuthenticationPanelBehaviour AuthFromWelcome(bool signIn = false)
	{
		PanelBase welcome = BasicObjects.Instance.Shop.WelcomeRegisterPanel;
		Assert.True(welcome.IsOpened);
		// Both paths go through the welcome's RegistrationInfoBehaviour and end on the same
		// authentication panel.
		if (signIn) welcome.GetComponent<RegistrationInfoBehaviour>().LoginClickHandler();
		else welcome.GetComponent<RegistrationInfoBehaviour>().RegisterClickHandler();
		Assert.True(Auth().IsOpened);
		return Auth();
	}

	/// <summary>The welcome is closed: not open, inactive, and off the screen manager's stack of open panels.</summary>
	private static void AssertWelcomeClosed()
	{
		PanelBase welcome = BasicObjects.Instance.Shop.WelcomeRegisterPanel;
		Assert.False(welcome.IsOpened || welcome.gameObject.activeSelf);
		// openedPanelsStack is private to ScreenManager, and each entry exposes a public panel
		// field, both read by reflection, so renaming either breaks this check.
		var stack = (System.Collections.IEnumerable)typeof(ScreenManager).GetField("openedPanelsStack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(BasicObjects.Instance.ScreenManager);
		Assert.DoesNotContain(welcome, stack.Cast<object>().Select(e => e.GetType().GetField("panel").GetValue(e)));
	}

	/// <summary>The tab bar's panels: Discover, Search, My Scores, Profile.</summary>
	private static PanelBase[] TabPanels => new PanelBase[] { BasicObjects.Instance.ScreenManager.Discover, BasicObjects.Instance.ScreenManager.Search, BasicObjects.Instance.ScreenManager.Scores, BasicObjects.Instance.ScreenManager.Profile };

	/// <summary>Fills the registration fields and clicks Create.</summary>
	private static void Create(AuthenticationPanelBehaviour auth, string email, string password)
	{
		auth.CreateEmail.text = email;
		auth.CreatePassword.text = password;
		auth.OnCreateButtonClick();
	}

	private static void Click(Component button) => button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

	/// <summary>Clicks the picker's button of that level and gives the name it shows.</summary>
	private static string ClickLevel(SelectUserLevelControllerBehaviour picker, int id)
	{
		// Single throws when the picker has no button, or several buttons, with that id.
		SelectOptionButtonBehaviour button = picker.Buttons.Single(b => b.Id == id);
		Click(button);
		return button.MyText.text;
	}

	/// <summary>Opens the profile tab and waits until it shows the account data.</summary>
	private static ProfilePanelBehaviour OpenProfile(MelvotraRun run)
	{
		ProfilePanelBehaviour profile = BasicObjects.Instance.ScreenManager.Profile;
		BasicObjects.Instance.ScreenManager.OpenPanel(profile);
		// Waits for the account data request to succeed and the profile to finish loading, then
		// steps once more before returning.
		Assert.True(run.RunUntil(() => run.Requests.Any(r => r.Contains(" iGetAccountData -> 200")) && !profile.GettingDataInProgress));
		run.RunFor(1);
		return profile;
	}

	/// <summary>Melvotra's LANGUAGE_CODE.De (the launcher has an enum of that name too).</summary>
	private static int German => (int)Enum.Parse(typeof(ShopBehaviour).Assembly.GetType("LANGUAGE_CODE"), "De");

	/// <summary>A text of Melvotra's VOCABULARY (the launcher has a class of that name too).</summary>
	private static string Term(string name)
	{
		// Each VOCABULARY field holds an object whose parameterless Get returns its text, read by
		// reflection because the launcher has a class with the same name.
		object term = typeof(ShopBehaviour).Assembly.GetType("VOCABULARY").GetField(name).GetValue(null);
		return (string)term.GetType().GetMethod("Get", Type.EmptyTypes).Invoke(term, null);
	}

	private static AuthenticationPanelBehaviour Auth() => (AuthenticationPanelBehaviour)BasicObjects.Instance.Shop.LoginPanel;

	private static string Hash(string email, string secret) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant() + ":" + secret)));

	private static Account AddAccount(MelvotraRun run, Action<Account> setUp = null)
	{
		// The account has id 77, instrument 42, level 1 and no devices. setUp runs before the
		// account is added to the store, so callers can change any field or add devices.
		Account account = new Account { Id = 77, Email = Email, Name = "Ann", PasswordHash = Hash(Email, Password), InstrumentId = 42, LevelId = 1, Created = Store.Now };
		setUp?.Invoke(account);
		run.Store.Update(s => s.Accounts.Add(account));
		return account;
	}

	/// <summary>
	/// Expires 20 days ahead, written in the store's date format, so the subscription stays active
	/// for the whole run.
	/// </summary>
	private static Subscription MonthlySubscription() => new Subscription { Expires = DateTime.UtcNow.AddDays(20).ToString(Store.DateFormat), Platform = "web", Period = "monthly", BeenSubscribed = true };

	/// <summary>PlayerPrefs and server token of an app signed in to the account.</summary>
	private static void SignedInBefore(MelvotraRun run) => SignIn(run, run.Store.Read(s => s.Accounts.Single(a => a.Email == Email)), withProfile: true);
}
