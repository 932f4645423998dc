/*
 * Runs a fresh app against a fake store holding a verified teacher with one purchase, a student
 * listed among the teacher's connections, and a teacher-owned folder "Lessons" that holds the
 * purchased score. The test then drives the clicks a user would make: auto-sync, open the folder,
 * open its share menu, tick the only listed student and share. Finally it reads the store for the
 * student's folder copy and the folder share that points at it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebService;
using Xunit;
using static MelvotraRun;

// Web service actions that a click reaches and that no other job's test takes: sharing a folder of My Scores.
public class ServerActionsTests
{
	[Fact] public void ATeacherSharesAFolderAndTheStudentGetsItsCopy() => FreshApp.Run(GetType(), nameof(ShareFolder));

	const string Teacher = "tom@example.com", Student = "ann@example.com";

	static void ShareFolder()
	{
		using MelvotraRun run = new MelvotraRun();
		// The purchase of song 80101, dated an hour back, is the same id the folder holds, so the
		// shared copy carries a score the teacher has bought.
		var tom = new Account { Id = 71, Email = Teacher, Name = "Tom", InstrumentId = 42, LevelId = -1, VerifiedTeacher = true, Created = Store.Now,
			Connections = { new Connection { Email = Student, Name = "Ann", Kind = "student" } },
			Purchases = { new Purchase { SongId = 80101, Date = DateTime.UtcNow.AddHours(-1).ToString(Store.DateFormat), Price = "499", Store = "web" } } };
		SignIn(run, tom, s =>
		{
			s.Accounts.Add(new Account { Id = 72, Email = Student, Name = "Ann", InstrumentId = 42, LevelId = 1, VerifiedStudent = true, Created = Store.Now });
			// The folder id comes from s.NextId, which is advanced after use.
			s.Folders.Add(new Folder { Id = s.NextId++, Owner = Teacher, Name = "Lessons", ScoreIds = new List<int> { 80101 }, Created = Store.Now, EditDate = Store.Now });
		});
		// The user type reaching TeacherVerified shows that the account's VerifiedTeacher flag has
		// arrived in the app.
		StartInShop(run, () => run.ShopIsUp && AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified);
		// The auto-sync brings the account's folder into My Scores; the teacher opens it and shares it with the student.
		BasicObjects.Instance.AutoSynchManager.AutoSynch();
		FoldersManagerBehaviour folders = BasicObjects.Instance.FoldersManager;
		Until(run, () => folders.CheckIfThisFolderIsInCabinet("Lessons"));
		folders.OpenFolder("Lessons");
		Until(run, () => folders.ViewFolderMenu.IsOpened);
		folders.ViewFolderMenu.OnShareFolderClick();
		ShareInCabinetPanelBehaviour panel = folders.ViewFolderMenu.ShareFolderPopUp;
		// Exactly one line is expected because Tom has a single connection; passing true also
		// counts inactive children.
		Until(run, () => panel.Content.GetComponentsInChildren<UserToShareLineBehaviour>(true).Length == 1);
		UserToShareLineBehaviour line = panel.Content.GetComponentsInChildren<UserToShareLineBehaviour>(true)[0];
		Assert.Equal(Student, line.Email);
		line.OnCheckboxClick();
		panel.OnShareClick();
		// The wait for a folder share comes first, so the Single below throws if the student owns
		// no folder copy or more than one.
		Until(run, () => run.Store.Read(s => s.Shares.Any(x => x.Kind == "folder")));
		Folder copy = run.Store.Read(s => s.Folders.Single(f => f.Owner == Student));
		// The copy must keep the name, sit at ParentId 0 and hold only 80101, since ids are joined
		// with "|".
		Assert.Equal(("Lessons", 0, "80101"), (copy.Name, copy.ParentId, string.Join("|", copy.ScoreIds)));
		// The share's ItemId names the student's copy rather than the teacher's original folder.
		Assert.Equal(copy.Id, run.Store.Read(s => s.Shares.Single(x => x.Kind == "folder" && x.From == Teacher && x.To == Student).ItemId));
		NoExceptions(run);
	}
}
