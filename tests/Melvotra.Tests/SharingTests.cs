using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using WebService;
using Xunit;
using static MelvotraRun;
using static StoredScores;

public class SharingTests
{
	[Fact]
	public void TeacherListsStudentsOpensOneAndRenamesIt() => FreshApp.Run(GetType(), nameof(ManageConnections));

	[Fact]
	public void TeacherInvitesAStudentWhoThenAppearsInTheList() => FreshApp.Run(GetType(), nameof(InviteStudent));

	[Fact]
	public void ATeacherIsToldOfNewContentAtStartAndManagesTheStudentsFromThere() => FreshApp.RunAfter(GetType(), nameof(LeaveMyScoresOpen), nameof(NewSharedContent));

	[Fact]
	public void StudentSeesWhatTheTeacherSharedAndWithdrawsARecording() => FreshApp.Run(GetType(), nameof(SharedWithMe));

	[Fact]
	public void InvitationsThatCannotBeSentAreRefusedWithAnAlert() => FreshApp.Run(GetType(), nameof(RefusedInvitations));

	[Fact]
	public void TeacherSharesALocalRecordingWhichIsUploadedToTheBucketFirst() => FreshApp.Run(GetType(), nameof(ShareRecording));

	[Fact]
	public void AFailedUploadSharesNothing() => FreshApp.Run(GetType(), nameof(FailedUpload));

	[Fact]
	public void RecordingATakeAndSavingItKeepsItsWavWithTheScore() => FreshApp.Run(GetType(), nameof(RecordAndSave));

	[Fact]
	public void WithTheMicrophoneRefusedNothingIsRecorded() => FreshApp.Run(GetType(), nameof(MicrophoneDenied));

	[Fact]
	public void TeacherSharesAnAnnotationSheetFromTheStudio() => FreshApp.Run(GetType(), nameof(ShareSheet));

	[Fact]
	public void OpeningAScoreShowsTheRecordingsSharedForIt() => FreshApp.Run(GetType(), nameof(SharedInStudio));

	private const string TeacherEmail = "tom@example.com", StudentEmail = "ann@example.com";

	// My Students lists the teacher's students by name; a student opens with what was shared, and renaming it is stored.
	private static void ManageConnections()
	{
		using MelvotraRun run = new MelvotraRun();
		StartSignedIn(run, Teacher(), s =>
		{
			Account tom = s.Accounts.Single(a => a.Email == TeacherEmail);
			tom.Connections.Add(new Connection { Email = StudentEmail, Name = "Ann", Kind = "student" });
			tom.Connections.Add(new Connection { Email = "bob@example.com", Name = "Bob", Kind = "student" });
			tom.Connections.Add(new Connection { Email = "cara@example.com", Name = "Cara", Kind = "friend" });
			s.Accounts.Add(Student());
			s.Shares.Add(new Share { Id = 5001, Kind = "recording", From = StudentEmail, To = TeacherEmail, Sender = "student", Name = "My_take", Url = "https://x.example/rec.wav", Date = Store.Now, SongId = 76489, ScoreId = 764890 });
		});
		MyConnectionsPanelBehaviour connections = BasicObjects.Instance.ScreenManager.Profile.MyConnectionsPanel;

		BasicObjects.Instance.ScreenManager.Profile.OnMyStudentsClick();
		Until(run, () => Lines(connections).Length == 2);
		Assert.Equal(new[] { "Ann", "Bob" }, Lines(connections).Select(l => l.ButtonText.text).OrderBy(t => t));
		Assert.True(connections.IsOpened);

		Lines(connections).Single(l => l.ButtonText.text == "Ann").GetComponent<Button>().onClick.Invoke();
		ConnectionDetailsPanelBehaviour details = connections.ConnectionDetailsPanel;
		Until(run, () => details.SharedRecordingLines.Count == 1);
		Assert.True(details.IsOpened);
		Assert.Equal("My take", details.SharedRecordingLines[0].RecordingNameText.text);

		details.OnEditModeClick();
		details.EditNameIF.Input.text = "Annie";
		details.OnRenameIFEndEdit();
		Until(run, () => details.NameText.text == "Annie");
		Assert.Equal("Annie", run.Store.Read(s => s.Accounts.Single(a => a.Email == TeacherEmail).Connections.Single(c => c.Email == StudentEmail).Name));
		Assert.Contains(Lines(connections), l => l.ButtonText.text == "Annie");
		NoExceptions(run);
	}

	// At a signed-in start the teacher is told of what a student shared (once: the date is kept); the notice opens the managed students,
	// where one is renamed and another removed.
	// The teacher's earlier start, left on My Scores, where the next start's check runs.
	private static void LeaveMyScoresOpen(string root)
	{
		using MelvotraRun run = new MelvotraRun(root) { NextStart = true };
		StartSignedIn(run, Teacher(), ConnectedTeacher);
		UnityEngine.Object.FindObjectOfType<NavigationBarBehaviour>().OnScoresClick();
		run.RunFor(1);
		Assert.Equal(nameof(UILocation.MyScores), PlayerPrefs.GetString("LastOpenedTab"));
	}

	private static void NewSharedContent(string root)
	{
		using MelvotraRun run = new MelvotraRun(root);
		// Since then Bob became a student, Ann shared a take and a new poster is out.
		StartSignedIn(run, Teacher(), s =>
		{
			s.Posters.Add(new Poster { Id = 2, Title = "New term", Image = s.Posters[0].Image, Background = s.Posters[0].Background });
			s.Accounts.Single(a => a.Email == TeacherEmail).Connections.Add(new Connection { Email = "bob@example.com", Name = "Bob", Kind = "student" });
			s.Shares.Add(new Share { Id = 5001, Kind = "recording", From = StudentEmail, To = TeacherEmail, Sender = "student", Name = "My_take", Url = "https://x.example/rec.wav", Date = Store.Now, SongId = 76489, ScoreId = 764890 });
		});
		MyCabinetMenuBehaviour cabinet = BasicObjects.Instance.ScreenManager.Scores;
		// The notice waits while the start's poster is open.
		Until(run, () => BasicObjects.Instance.ScreenManager.PosterPanel.IsOpened && run.Requests.Any(r => r.EndsWith("iGetLastShareDate -> 200")));
		run.RunFor(1);
		Assert.False(cabinet.NewSharedContentPopUp.gameObject.activeSelf);
		BasicObjects.Instance.ScreenManager.PosterPanel.OnCloseClick();
		Until(run, () => cabinet.NewSharedContentPopUp.gameObject.activeSelf);
		Assert.Equal(run.Store.Read(s => s.Shares.Single().Date), PlayerPrefs.GetString(PlayerPrefsKeys.LastShareDate));
		Assert.Equal(Text("StudentsSharedContent"), cabinet.NewSharedContentPopUp.GetComponent<NewSharedConentPopUpBehaviour>().MainText.text);

		cabinet.NewSharedContentPopUp.GetComponent<NewSharedConentPopUpBehaviour>().OnClick();
		ManageSharedContentPanelBehaviour managed = cabinet.ManageSharedContentPopUP.GetComponent<ManageSharedContentPanelBehaviour>();
		ManagedUserLineBehaviour[] Lines() => managed.Content.GetComponentsInChildren<ManagedUserLineBehaviour>(true).Where(l => l != null).OrderBy(l => l.Name).ToArray();
		Until(run, () => Lines().Length == 2);
		Assert.Equal(new[] { "Ann", "Bob" }, Lines().Select(l => l.NameText.text));
		ManagedUserLineBehaviour ann = Lines()[0], bob = Lines()[1];
		// Edit mode shows each line's rename field and delete button.
		managed.OnOpenEditModeClick();
		Assert.True(ann.EditNameGO.activeSelf && bob.DeleteButtonGO.activeSelf);
		ann.EditNameIF.text = "Annie";
		ann.OnRenameIFEndEdit();
		bob.OnDeleteClick();
		Until(run, () => ann.NameText.text == "Annie" && Lines().Length == 1);
		Assert.Equal(new[] { (StudentEmail, "Annie") }, run.Store.Read(s => s.Accounts.Single(a => a.Email == TeacherEmail).Connections.Where(c => c.Kind == "student").Select(c => (c.Email, c.Name)).ToArray()));

		// The popup's invitation popup invites a student.
		managed.OnSendStudentInvitationsClick();
		SendInvitationPanelBehaviour invite = managed.SendInvitationsPanel;
		(invite.StudentNameIF.text, invite.EmailIF.text) = ("Dan", "dan@example.com");
		invite.OnSendInvitationButtonClick();
		Until(run, () => run.Store.Read(s => s.Accounts.Single(a => a.Email == TeacherEmail).Connections.Any(c => (c.Email, c.Name, c.Kind) == ("dan@example.com", "Dan", "student"))));

		// The colleagues, in edit mode: Cara is removed.
		invite.CloseMyself();
		cabinet.ManageSharedContent(true);
		Until(run, () => Lines().Length == 1);
		managed.OnOpenEditModeClick();
		Assert.True(Lines()[0].DeleteButtonGO.activeSelf);
		Lines()[0].OnDeleteClick();
		Until(run, () => Lines().Length == 0);
		Assert.DoesNotContain(run.Store.Read(s => s.Accounts.Single(a => a.Email == TeacherEmail).Connections), c => c.Kind == "friend");
		NoExceptions(run);
	}

	// The invite panel sends the invitation, the server keeps it, the automation hook hears of it and the list shows the new student.
	private static void InviteStudent()
	{
		using MelvotraRun run = new MelvotraRun();
		StartSignedIn(run, Teacher());
		MyConnectionsPanelBehaviour connections = BasicObjects.Instance.ScreenManager.Profile.MyConnectionsPanel;
		BasicObjects.Instance.ScreenManager.Profile.OnMyStudentsClick();
		Until(run, () => connections.NoConnectionsView.activeSelf);

		connections.OnInviteClick();
		InvitationsPanelBehaviour invite = connections.InvitationsPanel;
		Assert.True(invite.IsOpened);
		invite.NameIF.Input.text = "Dan";
		invite.EmailIF.Input.text = "dan@example.com";
		invite.OnSendInvitationButtonClick();

		Until(run, () => Lines(connections).Length == 1 && !invite.IsOpened);
		Assert.Equal("Dan", Lines(connections)[0].ButtonText.text);
		Assert.Equal(("Dan", "student"), run.Store.Read(s => s.Accounts.Single(a => a.Email == TeacherEmail).Connections.Select(c => (c.Name, c.Kind)).Single()));
		Assert.Equal((Text("InvSuccessTitle"), Text("InvSuccessText")), Alert());
		Until(run, () => Hooks(run).Any(h => h.Contains("\"hook student-invitation\"") && h.Contains("dan@example.com")));
		Assert.Contains("POST api.mixpanel.com/track/ " + MixPanelEvents.StudentInvited + " -> 200", run.Requests);
		NoExceptions(run);
	}

	// A student's teacher list opens the teacher with the recording and sheet shared; withdrawing the recording is stored.
	private static void SharedWithMe()
	{
		using MelvotraRun run = new MelvotraRun();
		StartSignedIn(run, Student(), s =>
		{
			Account tom = Teacher();
			tom.Connections.Add(new Connection { Email = StudentEmail, Name = "Ann", Kind = "student" });
			s.Accounts.Add(tom);
			s.AnnotationSheets.Add(new AnnotationSheet { Id = 6001, Owner = TeacherEmail, ScoreId = 764890, Name = "Fingering", Data = "{\"name\":\"Fingering\"}", LastSynchDate = Store.Now });
			s.Shares.Add(new Share { Id = 6002, Kind = "annotation", From = TeacherEmail, To = StudentEmail, Sender = "teacher", ItemId = 6001, Name = "Fingering", Date = Store.Now, SongId = 76489, ScoreId = 764890 });
			s.Shares.Add(new Share { Id = 6003, Kind = "recording", From = TeacherEmail, To = StudentEmail, Sender = "teacher", ItemId = 6003, Name = "Listen", Url = "https://x.example/l.wav", Date = Store.Now, SongId = 76489, ScoreId = 764890 });
		});
		MyConnectionsPanelBehaviour connections = BasicObjects.Instance.ScreenManager.Profile.MyConnectionsPanel;

		BasicObjects.Instance.ScreenManager.Profile.OnMyTeachersClick();
		Until(run, () => Lines(connections).Length == 1);
		Assert.Equal("Tom", Lines(connections)[0].ButtonText.text);
		Assert.False(connections.InviteButton.activeSelf);
		Lines(connections)[0].GetComponent<Button>().onClick.Invoke();

		ConnectionDetailsPanelBehaviour details = connections.ConnectionDetailsPanel;
		Until(run, () => details.SharedRecordingLines.Count == 1 && details.SharedAnnotationSheetLines.Count == 1);
		Assert.Equal("Tom", details.NameText.text);
		Assert.Equal(6001, details.SharedAnnotationSheets.Single().SheetId);
		Assert.NotEqual("", PlayerPrefs.GetString("LastShareLoadWith" + TeacherEmail.Replace("@", "_")));

		details.SharedRecordingLines[0].OnDeleteClick();
		Until(run, () => details.SharedRecordings.Count == 0);
		Assert.True(run.Store.Read(s => s.Shares.Single(x => x.Id == 6003).Deleted));
		Assert.False(run.Store.Read(s => s.Shares.Single(x => x.Id == 6002).Deleted));
		NoExceptions(run);
	}

	// Rules: a malformed email or one's own is refused before any request; a colleague request the server refuses ends in the failure alert.
	private static void RefusedInvitations()
	{
		using MelvotraRun run = new MelvotraRun();
		StartSignedIn(run, Teacher());
		MyConnectionsPanelBehaviour connections = BasicObjects.Instance.ScreenManager.Profile.MyConnectionsPanel;
		BasicObjects.Instance.ScreenManager.Profile.OnMyColleaguesClick();
		Until(run, () => connections.NoConnectionsView.activeSelf);
		connections.OnInviteClick();
		InvitationsPanelBehaviour invite = connections.InvitationsPanel;

		foreach (string email in new[] { "dan.example.com", TeacherEmail })
		{
			invite.NameIF.Input.text = "Dan";
			invite.EmailIF.Input.text = email;
			invite.OnSendInvitationButtonClick();
			Assert.Equal((Text("IncorrectData"), Text("EnterValidEmail")), Alert());
		}
		invite.NameIF.Input.text = "  ";
		invite.EmailIF.Input.text = "dan@example.com";
		invite.OnSendInvitationButtonClick();
		Assert.Equal((Text("IncorrectData"), Text("EnterValidName")), Alert());
		run.RunFor(1);
		Assert.DoesNotContain(run.Requests, r => r.Contains("iSendFriendRequest"));

		// The server refuses a request whose token it no longer holds (signed out everywhere).
		run.Store.Update(s => s.Tokens.Clear());
		invite.NameIF.Input.text = "Dan";
		invite.EmailIF.Input.text = "dan@example.com";
		invite.OnSendInvitationButtonClick();
		Until(run, () => !invite.IsOpened);
		Assert.Equal((Text("NoInternetConnection"), Text("CannotPerformAction")), Alert());
		Assert.Empty(run.Store.Read(s => s.Accounts.Single(a => a.Email == TeacherEmail).Connections));
		Assert.DoesNotContain(Hooks(run), h => h.Contains("colleague-invitation"));
		NoExceptions(run);
	}

	// A take kept only on this device is shared from its line: uploaded to the recordings bucket, then shared with a student and a colleague.
	private static void ShareRecording()
	{
		using MelvotraRun run = new MelvotraRun();
		RecordingBehaviour line = RecordTake(run, InStudio(run, ConnectedTeacher), "Evening take", out string wav);
		ShareInStudioPanelBehaviour panel = SharePanel();
		WithBucket(Environment.GetEnvironmentVariable("MELVOTRA_SERVER"), () =>
		{
			line.OnShareClick();
			Until(run, () => panel.UserLines.Count == 2);
			Assert.Equal(new[] { "Ann", "Cara" }, panel.UserLines.Select(l => l.NameText.text));
			panel.UserLines.ForEach(l => l.OnCheckboxClick());
			panel.OnShareClick();
			Until(run, () => !panel.gameObject.activeSelf);
		});

		Share[] shares = run.Store.Read(s => s.Shares.Where(x => x.Kind == "recording").ToArray());
		Assert.Equal(new[] { (StudentEmail, "teacher"), ("cara@example.com", "friend") }, shares.Select(x => (x.To, x.Sender)));
		Assert.All(shares, x => Assert.Equal(("Evening_take", 76489, 764890, TeacherEmail), (x.Name, x.SongId, x.ScoreId, x.From)));
		string url = shares[0].Url;
		Assert.Matches(@"^https://s3\.eu-central-1\.amazonaws\.com/melvotra-recordings/shared-recordings/(\d+)/rec-\1-76489-\d+\.wav$", url);
		Assert.Equal(url, shares[1].Url);
		Assert.Equal(File.ReadAllBytes(wav), File.ReadAllBytes(Path.Combine(run.ServerData, "hosts", "s3.eu-central-1.amazonaws.com", new Uri(url).AbsolutePath.TrimStart('/'))));
		Assert.Equal(url, panel.RecServerURL);
		Assert.Equal((Text("UploadSuccessfulTitle"), Text("RecordingUploadSuccessfulText")), StudioAlert());
		Assert.Contains("POST api.mixpanel.com/track/ " + MixPanelEvents.RecordingShared + " -> 200", run.Requests);
		NoExceptions(run);
	}

	// Error path: when the bucket cannot be reached the take is not shared, and the user is told.
	private static void FailedUpload()
	{
		using MelvotraRun run = new MelvotraRun();
		RecordingBehaviour line = RecordTake(run, InStudio(run, ConnectedTeacher), "Evening take", out _);
		ShareInStudioPanelBehaviour panel = SharePanel();
		WithBucket("http://127.0.0.1:9", () =>
		{
			line.OnShareClick();
			Until(run, () => panel.UserLines.Count == 2);
			panel.UserLines[0].OnCheckboxClick();
			panel.OnShareClick();
			Until(run, () => !panel.gameObject.activeSelf);
		});

		Assert.Equal((Text("NetworkError"), Text("NoInternetConnection")), StudioAlert());
		Assert.Equal("", panel.RecServerURL);
		Assert.DoesNotContain(run.Requests, r => r.Contains("iShareRecording"));
		Assert.Empty(run.Store.Read(s => s.Shares));
		NoExceptions(run);
	}

	private static ShareInStudioPanelBehaviour SharePanel() =>
		UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().ShareInStudioPopUpCanvas.GetComponent<ShareInStudioPanelBehaviour>();

	// In the studio the record button records a take after the count-in; the review popup saves it as a WAV with the score,
	// the take is listed, and deleting it removes the file.
	private static void RecordAndSave()
	{
		using MelvotraRun run = new MelvotraRun();
		StudioPlayerBehaviour player = InStudio(run);
		RecordingBehaviour line = RecordTake(run, player, "First take", out string wav);
		Assert.False(RecordingSettingsBehaviour.VideoRecordingOn);
		Assert.False(player.RecordingManager.IsRecording);
		Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(wav), 0, 4));
		StudioInitializerBehaviour studio = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
		RecordingData saved = studio.LocalRecordings.Single();
		Assert.Equal(("First_take", 764890), (saved.Name, saved.ScoreId));
		Assert.Equal("First take", line.Name.text);
		Assert.Contains("First_take", File.ReadAllText(Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Cabinet.xml")));
		Assert.Contains("POST api.mixpanel.com/track/ " + MixPanelEvents.RecordingSaved + " -> 200", run.Requests);

		line.OnPlayClick();
		Until(run, () => line.MyPlayingState == global::PlayingState.Playing);
		line.OnDeleteClick();
		run.RunFor(1);
		Assert.False(File.Exists(wav));
		Assert.Empty(studio.LocalRecordings);
		Assert.DoesNotContain("First_take", File.ReadAllText(Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Cabinet.xml")));

		// A second take, its review popup closed without saving: the recording is unloaded.
		RecordingManagerBehaviour recorder = player.RecordingManager;
		player.OnRecordButtonClick();
		Until(run, () => recorder.RecordingSettings.AudioIsInitialized == 1);
		recorder.RecordingSettings.OnStartRecordingClick();
		Until(run, () => recorder.IsRecording);
		run.RunFor(3);
		player.OnRecordButtonClick();
		Until(run, () => recorder.RecordFinishPopup.gameObject.activeSelf);
		recorder.RecordFinishPopup.OnCrossClick();
		recorder.RecordFinishPopup.OnCloseConfirmationClose();
		Assert.Equal(0f, NativeWrapper.NativeAudioRecordingGetRecordingDurationMs());
		Assert.Empty(studio.LocalRecordings);
		NoExceptions(run);
	}

	/// <summary>
	/// The record button opens the recording settings, which ask for the microphone; after the count-in a take of a few seconds is recorded,
	/// the record button stops it and the review popup saves it under the given name. Returns the take's line in the studio and its file.
	/// </summary>
	private static RecordingBehaviour RecordTake(MelvotraRun run, StudioPlayerBehaviour player, string name, out string wav)
	{
		RecordingManagerBehaviour recorder = player.RecordingManager;
		player.OnRecordButtonClick();
		RecordingSettingsBehaviour settings = recorder.RecordingSettings;
		Until(run, () => settings.AudioIsInitialized == 1 && settings.VideoIsInitialized == -1);
		settings.OnStartRecordingClick();
		Until(run, () => recorder.IsRecording);
		run.RunFor(3);
		player.OnRecordButtonClick();
		Until(run, () => recorder.RecordFinishPopup.gameObject.activeSelf);
		recorder.RecordFinishPopup.Name.text = name;
		recorder.RecordFinishPopup.OnSaveButtonClick();
		string file = wav = Path.Combine(Melvotra.Utils.FileUtils.GetRootAddress(), "Recordings", "76489_764890_1.wav");
		StudioInitializerBehaviour studio = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
		Until(run, () => File.Exists(file) && studio.LocalRecBehaviours.Count == 1);
		return studio.LocalRecBehaviours[0];
	}

	// The teacher shares a sheet of the open score with a student; the server keeps the share and the studio lists the sheet as shared.
	private static void ShareSheet()
	{
		using MelvotraRun run = new MelvotraRun();
		// The sheet made on this score and kept on the server, which the studio syncs.
		InStudio(run, s =>
		{
			ConnectedTeacher(s);
			s.AnnotationSheets.Add(new AnnotationSheet { Id = 6001, Owner = TeacherEmail, ScoreId = 764890, Name = "Fingering", Data = "{\"name\":\"Fingering\"}", LastSynchDate = Store.Now });
		});
		StudioInitializerBehaviour studio = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
		ChooseInPopUpButtonBehaviour Row() => studio.ChooseAnnotationsContainer.GetComponentsInChildren<ChooseInPopUpButtonBehaviour>(true).SingleOrDefault(r => r != null && r.NameTxt.text == "Fingering");
		Until(run, () => Row() != null);
		int sheets = StudioDataHolderBehaviour.Instance.CurrentScore.AnnotationSheets.Count;

		studio.ChooseAnnotationsButton.GetComponent<Button>().onClick.Invoke(); // the sheet list, where the row is
		Row().ShareButton.GetComponent<Button>().onClick.Invoke();
		ShareInStudioPanelBehaviour panel = SharePanel();
		Until(run, () => panel.UserLines.Count == 2);
		panel.UserLines.Single(l => l.Email == StudentEmail).OnCheckboxClick();
		panel.OnShareClick();
		Until(run, () => !panel.gameObject.activeSelf);

		Share share = run.Store.Read(s => s.Shares.Single());
		Assert.Equal(("annotation", 6001, TeacherEmail, StudentEmail, "teacher"), (share.Kind, share.ItemId, share.From, share.To, share.Sender));
		var added = StudioDataHolderBehaviour.Instance.CurrentScore.AnnotationSheets.Last();
		Assert.Equal(sheets + 1, StudioDataHolderBehaviour.Instance.CurrentScore.AnnotationSheets.Count);
		Assert.Equal((6001, "Fingering", 1), (added.ServerId, added.Name.Get(), added.SharingStatus));
		Assert.Equal((Text("UploadSuccessfulTitle"), Text("AnnotationSheetUploadSuccessfulText")), StudioAlert());
		NoExceptions(run);
	}

	// In the studio: the score opens with the recording the teacher shared for it, marked as fetched; one for another score is not listed.
	private static void SharedInStudio()
	{
		using MelvotraRun run = new MelvotraRun();
		InStudio(run, s =>
		{
			Account tom = Teacher();
			tom.Connections.Add(new Connection { Email = StudentEmail, Name = "Ann", Kind = "student" });
			s.Accounts.Add(tom);
			s.Shares.Add(new Share { Id = 6003, Kind = "recording", From = TeacherEmail, To = StudentEmail, Sender = "teacher", ItemId = 6003, Name = "Listen", Url = "https://x.example/l.wav", Date = Store.Now, SongId = 76489, ScoreId = 764890 });
			s.Shares.Add(new Share { Id = 6004, Kind = "recording", From = TeacherEmail, To = StudentEmail, Sender = "teacher", ItemId = 6004, Name = "Other", Url = "https://x.example/o.wav", Date = Store.Now, SongId = 80101, ScoreId = 801010 });
		}, Student());
		StudioInitializerBehaviour studio = UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>();
		Until(run, () => studio.SharedRecordings.Count == 1);
		SharedRecordingData shared = studio.SharedRecordings[0];
		Assert.Equal((6003, "Listen", "https://x.example/l.wav", TeacherEmail, 764890), (shared.RecordingId, shared.RecordingTitle, shared.StreamURL, shared.ShareEmail, shared.ScoreId));
		Assert.Equal(1, PlayerPrefs.GetInt("RecordingFetchedWithId6003"));
		Assert.True(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.gameObject.activeSelf);
		Assert.Equal(Text("NewRecTitle"), StudioAlert().Item1);
		Assert.Contains(TeacherEmail + Text("NewRecText1") + "Listen", StudioAlert().Item2);
		NoExceptions(run);
	}

	// Rule: with the microphone refused, the record button leads to the permission popup and records nothing.
	private static void MicrophoneDenied()
	{
		using MelvotraRun run = new MelvotraRun();
		setenv("MELVOTRA_MICROPHONE", "denied", 1);
		try
		{
			StudioPlayerBehaviour player = InStudio(run);
			RecordingManagerBehaviour recorder = player.RecordingManager;
			player.OnRecordButtonClick();
			Until(run, () => BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.gameObject.activeSelf && !recorder.RecordingSettings.gameObject.activeSelf);
			Assert.Equal((Text("MicorphoneAccessRequired"), Text("AllowMicrophoneInSettings")), StudioAlert());
			run.RunFor(2);
			Assert.False(recorder.IsRecording || player.IsPlaying);
			Assert.Equal(0f, NativeWrapper.NativeAudioRecordingGetRecordingDurationMs());
			Assert.Contains(run.Requests, r => r.StartsWith("POST api.mixpanel.com/track/ " + MixPanelEvents.PermissionRequired));
			NoExceptions(run);
		}
		finally { unsetenv("MELVOTRA_MICROPHONE"); }
	}

	// ---- helpers ----

	// The native audio stand-in reads its settings from the process environment, which Environment.SetEnvironmentVariable does not change on Linux.
	[System.Runtime.InteropServices.DllImport("libc")] private static extern int setenv(string name, string value, int overwrite);
	[System.Runtime.InteropServices.DllImport("libc")] private static extern int unsetenv(string name);

	/// <summary>A signed-in teacher's (or the given user's) score 76489, owned on the server, imported by the start's auto-sync and downloaded, opened in the studio from My Scores.</summary>
	private static StudioPlayerBehaviour InStudio(MelvotraRun run, Action<State> seed = null, Account user = null)
	{
		user ??= Teacher();
		StartSignedIn(run, user, s =>
		{
			seed?.Invoke(s);
			OwnScore(s, user.Email, 76489);
		});
		DownloadScore(run, 76489);
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(76489);
		Until(run, () => StudioPlayerBehaviour.Instance != null && run.Log.Any(l => l.StartsWith("Scene loaded: Studio")), 60);
		run.RunFor(2);
		NoExceptions(run);
		return StudioPlayerBehaviour.Instance;
	}

	/// <summary>Tom teaches Ann and works with Cara (both registered).</summary>
	private static void ConnectedTeacher(State s)
	{
		Account tom = s.Accounts.Single(a => a.Email == TeacherEmail);
		tom.Connections.Add(new Connection { Email = StudentEmail, Name = "Ann", Kind = "student" });
		tom.Connections.Add(new Connection { Email = "cara@example.com", Name = "Cara", Kind = "friend" });
		s.Accounts.Add(Student());
		s.Accounts.Add(new Account { Id = 73, Email = "cara@example.com", Name = "Cara", LevelId = -1, VerifiedTeacher = true, Created = Store.Now });
	}

	/// <summary>Runs body with the AWS SDK's S3 endpoint set to the given address.</summary>
	private static void WithBucket(string endpoint, Action body)
	{
		string old = Environment.GetEnvironmentVariable("MELVOTRA_S3_ENDPOINT");
		Environment.SetEnvironmentVariable("MELVOTRA_S3_ENDPOINT", endpoint);
		try { body(); }
		finally { Environment.SetEnvironmentVariable("MELVOTRA_S3_ENDPOINT", old); }
	}

	private static (string, string) StudioAlert()
	{
		DefaultStudioPopupBehaviour popup = BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>();
		return (popup.Title.text, popup.MainText.text);
	}

	private static Account Teacher() => new Account { Id = 71, Email = TeacherEmail, Name = "Tom", InstrumentId = 43, LevelId = -1, VerifiedTeacher = true, Created = Store.Now };

	private static Account Student() => new Account { Id = 72, Email = StudentEmail, Name = "Ann", InstrumentId = 43, LevelId = 1, VerifiedStudent = true, Created = Store.Now };

	/// <summary>Starts the app signed in as the account (with the server's state set by seed) and runs it until the shop knows the user type.</summary>
	private static void StartSignedIn(MelvotraRun run, Account account, Action<State> seed = null)
	{
		SignIn(run, account, seed);
		AccessManager.UserTypes type = account.VerifiedTeacher ? AccessManager.UserTypes.TeacherVerified : AccessManager.UserTypes.Student;
		StartInShop(run, () => run.Requests.Any(r => r.EndsWith("iGetUserInfo -> 200")) && AccessManager.Instance.UserType == type && BasicObjects.Instance?.ScreenManager?.Profile != null, settle: 3);
	}

	private static TextWrapperBehaviour[] Lines(MyConnectionsPanelBehaviour connections) =>
		connections.Content.GetComponentsInChildren<TextWrapperBehaviour>(true).Where(l => l != null && l.gameObject != null).ToArray();

	private static (string, string) Alert()
	{
		UniversalPopupBehaviour popup = BasicObjects.Instance.ScreenManager.UniversalPopup;
		return (popup.Title.text, popup.Message.text);
	}

	/// <summary>The app's text of a VOCABULARY term (the launcher holds a class of the same name).</summary>
	private static string Text(string term) => (string)((dynamic)typeof(ShopBehaviour).Assembly.GetType("VOCABULARY").GetField(term).GetValue(null)).Get();

	private static string[] Hooks(MelvotraRun run)
	{
		string file = Path.Combine(run.Store.DataDir, "analytics.jsonl");
		return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Contains("\"hook ")).ToArray() : new string[0];
	}
}
