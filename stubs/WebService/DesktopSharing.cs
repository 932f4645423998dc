// Stand-in web service: teachers, students and colleagues (connections, invitations) and what they share with each other (recordings, annotation sheets, folders).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace WebService
{
	public partial class DesktopService
	{
		void RegisterSharingActions()
		{
			On("iGetInvitations", SharingStudents);
			On("iGetMyTeachers", SharingTeachers);
			On("iGetFriends", SharingFriends);
			OnWrite("iSendInvitation", (s, r) => SharingInvite(s, r, Find(s, r["teacherEmail"]), r["studentEmail"], r["studentName"], "student"));
			OnWrite("iSendFriendRequest", (s, r) => SharingInvite(s, r, User(s, r), r["friendEmail"], r["friendName"], "friend"));
			OnWrite("iRenameStudent", (s, r) => SharingRename(s, r, r["studentEmail"], r["studentName"], "student"));
			OnWrite("iRenameFriend", (s, r) => SharingRename(s, r, r["friendEmail"], r["friendName"], "friend"));
			OnWrite("iRemoveStudent", (s, r) => SharingRemove(s, r, r["studentEmail"], "student"));
			OnWrite("iRemoveFriend", (s, r) => SharingRemove(s, r, r["friendEmail"], "friend"));
			On("iGetTeacherSharedData", (s, r) => SharedData(s, r, r["teacherEmail"]));
			On("iGetStudentSharedData", (s, r) => SharedData(s, r, r["studentEmail"]));
			On("iGetFriendSharedData", (s, r) => SharedData(s, r, r["friendEmail"]));
			OnWrite("iShareRecording", ShareRecording);
			OnWrite("iShareAnnotationSheet", ShareAnnotationSheet);
			OnWrite("iShareFolder", ShareFolder);
			On("iGetSharedRecordings", SharedRecordingsForScore);
			OnWrite("iDeleteSharedRecording", DeleteSharedRecording);
		}

		static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

		// Shares between the two accounts (either way), newest first.
		static IEnumerable<Share> SharesBetween(State s, string a, string b) =>
			s.Shares.Where(x => !x.Deleted && (Same(x.From, a) && Same(x.To, b) || Same(x.From, b) && Same(x.To, a))).OrderByDescending(x => Store.ParseDate(x.Date));

		static string LastShare(State s, string a, string b) => SharesBetween(s, a, b).FirstOrDefault()?.Date ?? "";

		// The teachers who invited this account: their student connection names it.
		static IEnumerable<Account> TeachersOf(State s, string email) =>
			s.Accounts.Where(t => t.Connections.Any(c => c.Kind == "student" && Same(c.Email, email)));

		// Colleagues: the account's own friend connections, and the accounts whose friend connection names it.
		static IEnumerable<(string email, string name)> FriendsOf(State s, Account a) =>
			a.Connections.Where(c => c.Kind == "friend").Select(c => (c.Email, c.Name))
				.Concat(s.Accounts.Where(o => o != a && o.Connections.Any(c => c.Kind == "friend" && Same(c.Email, a.Email))).Select(o => (o.Email, o.Name)))
				.GroupBy(x => x.Item1.ToLowerInvariant()).Select(g => g.First());

		static int Registered(State s, string email) => Find(s, email) == null ? 0 : 1;

		// Manage panels (they send includeAnnotationSheetsSharedByMe): [1, [[email, active, name, last share date]]];
		// the share panel: [1, [[email, name, last share date]]].
		JsonNode SharingStudents(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			bool manage = r["includeAnnotationSheetsSharedByMe"] != "";
			return A(1, L(a.Connections.Where(c => c.Kind == "student").Select(c => manage
				? A(c.Email, Registered(s, c.Email), c.Name, LastShare(s, a.Email, c.Email))
				: A(c.Email, c.Name, LastShare(s, a.Email, c.Email)))));
		}

		// [1, [[email, name, last share date]]]
		JsonNode SharingTeachers(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			return A(1, L(TeachersOf(s, a.Email).Select(t => A(t.Email, t.Name, LastShare(s, a.Email, t.Email)))));
		}

		// [1, [[email, active, name, last share date]]]
		JsonNode SharingFriends(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			return A(1, L(FriendsOf(s, a).Select(f => A(f.email, Registered(s, f.email), f.name, LastShare(s, a.Email, f.email)))));
		}

		// A new (or resent) invitation: [1] for a student, [1, the colleague's account id or 0] for a colleague; [0] for an invalid one.
		JsonNode SharingInvite(State s, Req r, Account inviter, string email, string name, string kind)
		{
			email = email.Trim();
			if (inviter == null || User(s, r) != inviter || !email.Contains('@') || Same(email, inviter.Email)) return A(0);
			if (kind == "student" && !inviter.VerifiedTeacher) return A(0);
			var c = inviter.Connections.FirstOrDefault(x => x.Kind == kind && Same(x.Email, email));
			if (c == null) inviter.Connections.Add(c = new Connection { Email = email, Kind = kind });
			if (name.Trim() != "") c.Name = name.Trim();
			var invited = Find(s, email);
			if (invited != null && invited.InvitedBy == "") invited.InvitedBy = inviter.Email;
			return kind == "student" ? A(1) : A(1, invited?.Id ?? 0);
		}

		JsonNode SharingRename(State s, Req r, string email, string name, string kind)
		{
			var a = User(s, r);
			var c = a?.Connections.FirstOrDefault(x => x.Kind == kind && Same(x.Email, email));
			if (c == null) return A(0);
			c.Name = name.Trim();
			return A(1);
		}

		// A teacher removes a student, a student its teacher (sent as iRemoveStudent too), a colleague either side of the friendship.
		JsonNode SharingRemove(State s, Req r, string email, string kind)
		{
			var a = User(s, r);
			if (a == null) return A(0);
			int removed = a.Connections.RemoveAll(x => x.Kind == kind && Same(x.Email, email));
			var other = Find(s, email);
			if (other != null) removed += other.Connections.RemoveAll(x => x.Kind == kind && Same(x.Email, a.Email));
			return A(removed > 0 ? 1 : 0);
		}

		// [1, recordings, annotation sheets, folders]:
		// recording [id, name, url, date, composer, song name, song id, score id, instrument id];
		// sheet [id, name, date, song id, composer, song name, instrument id, score id, sharing status (1 shared by me, 2 shared with me)];
		// folder [id of the receiver's copy, its name, date, number of its scores] while the copy is not deleted.
		JsonNode SharedData(State s, Req r, string other)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			bool byMe = r.Bool("includeAnnotationSheetsSharedByMe");
			var shares = SharesBetween(s, a.Email, other).Where(x => Same(x.To, a.Email) || byMe && x.Kind == "annotation").ToList();
			Score ScoreOf(int songId) => s.Scores.FirstOrDefault(x => x.Id == songId);
			var recordings = shares.Where(x => x.Kind == "recording").Select(x => A(Str(x.Id), x.Name, x.Url, x.Date, ScoreOf(x.SongId)?.Composer ?? "", ScoreOf(x.SongId)?.Title ?? "",
				Str(x.SongId), Str(x.ScoreId), Str(ScoreOf(x.SongId)?.InstrumentId ?? Find(s, x.From)?.InstrumentId ?? 0)));
			var sheets = shares.Where(x => x.Kind == "annotation").Select(x => A(Str(x.ItemId), x.Name, x.Date, Str(x.SongId), ScoreOf(x.SongId)?.Composer ?? "", ScoreOf(x.SongId)?.Title ?? "",
				Str(ScoreOf(x.SongId)?.InstrumentId ?? Find(s, x.From)?.InstrumentId ?? 0), Str(x.ScoreId), Same(x.From, a.Email) ? 1 : 2));
			var folders = shares.Where(x => x.Kind == "folder").Select(x => (x, f: s.Folders.FirstOrDefault(f => f.Id == x.ItemId && !f.Deleted))).Where(t => t.f != null)
				.Select(t => A(Str(t.f.Id), t.f.Name, t.x.Date, Str(t.f.ScoreIds.Count)));
			return A(1, L(recordings), L(sheets), L(folders));
		}

		static IEnumerable<string> Recipients(Req r) => r["emailsTo"].Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

		// One share per recipient of the recording's stored URL; [1].
		JsonNode ShareRecording(State s, Req r)
		{
			var a = User(s, r);
			if (a == null || r["recordingURL"] == "" || !Recipients(r).Any()) return A(0);
			foreach (string to in Recipients(r))
			{
				int id = NextId(s);
				s.Shares.Add(new Share { Id = id, Kind = "recording", From = a.Email, To = to, Sender = r["sender"], ItemId = id, Name = r["recordingName"], Url = r["recordingURL"],
					Date = Store.Now, SongId = r.Int("postId"), ScoreId = r.Int("scoreId") });
			}
			return A(1);
		}

		// One share per recipient of the owner's sheet; [1, [the sheet as shared by me, one per recipient]] in iGetAnnotationSheet's row shape.
		JsonNode ShareAnnotationSheet(State s, Req r)
		{
			var a = User(s, r);
			var sheet = a == null ? null : s.AnnotationSheets.FirstOrDefault(x => x.Id == r.Int("sheetId") && !x.Deleted && Same(x.Owner, a.Email));
			if (sheet == null || !Recipients(r).Any()) return A(0);
			var rows = new JsonArray();
			foreach (string to in Recipients(r))
			{
				s.Shares.Add(new Share { Id = NextId(s), Kind = "annotation", From = a.Email, To = to, Sender = r["sender"], ItemId = sheet.Id, Name = r["sheetName"] != "" ? r["sheetName"] : sheet.Name,
					Date = Store.Now, ScoreId = sheet.ScoreId });
				var row = GetAnnotationSheet(s, r) is JsonArray reply && reply.Count > 1 ? reply[1].DeepClone().AsArray() : null;
				if (row == null) continue;
				row[7] = to;
				row[8] = Find(s, to)?.Name ?? "";
				rows.Add(row);
			}
			return A(1, rows);
		}

		// {folderId, emailsTo "a|b", sender}: each registered receiver gets a copy of the owner's folder (with its subfolders) among its root folders
		// and a share naming that copy; [1], or [0] for an unknown folder or no receiver.
		JsonNode ShareFolder(State s, Req r)
		{
			var a = User(s, r);
			var f = MyFolder(s, r, r.Int("folderId"));
			if (f == null || !Recipients(r).Any()) return A(0);
			foreach (var to in Recipients(r).Select(e => Find(s, e)).Where(x => x != null && x != a))
				s.Shares.Add(new Share { Id = NextId(s), Kind = "folder", From = a.Email, To = to.Email, Sender = r["sender"], ItemId = CopyTree(s, f, to.Email, 0).Id, Name = f.Name, Date = Store.Now });
			return A(1);
		}

		// The recordings shared with the account for this score (or its pitch set): [1, [[id, name, url, date, sharer email, sharer name]]].
		JsonNode SharedRecordingsForScore(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			return A(1, L(s.Shares.Where(x => x.Kind == "recording" && !x.Deleted && Same(x.To, a.Email) && x.SongId == r.Int("songId") && x.ScoreId == r.Int("scoreId"))
				.Select(x => A(Str(x.Id), x.Name, x.Url, x.Date, x.From, Find(s, x.From)?.Name ?? ""))));
		}

		// The receiver or the sharer withdraws one shared recording.
		JsonNode DeleteSharedRecording(State s, Req r)
		{
			var a = User(s, r);
			var share = a == null ? null : s.Shares.FirstOrDefault(x => x.Kind == "recording" && !x.Deleted && x.Id == r.Int("recordingId") && (Same(x.To, a.Email) || Same(x.From, a.Email)));
			if (share == null) return A(0);
			share.Deleted = true;
			return A(1);
		}
	}
}
