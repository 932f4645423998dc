// Stand-in web service: My Scores — a score's files for download, folders (create, rename, update, copy, move, delete, refresh), hiding purchases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace WebService
{
	public partial class DesktopService
	{
		void RegisterMyScoresActions()
		{
			On("iGetSongFiles", GetSongFiles);
			OnWrite("iCreateFolder", CreateFolder);
			OnWrite("iRenameFolder", (s, r) => MyFolder(s, r, r.Int("folderId")) is Folder f ? Touch(f, () => f.Name = Unique(s, f.Owner, f.ParentId, r["newFolderName"], f.Id), () => A(1, f.Name)) : A(0, "Unknown folder"));
			OnWrite("iUpdateFolder", (s, r) => MyFolder(s, r, r.Int("folderId")) is Folder f ? Touch(f, () => f.ScoreIds = r.Ids("ids"), () => A(1)) : A(0, "Unknown folder"));
			OnWrite("iMoveFolder", (s, r) => MyFolder(s, r, r.Int("folderId")) is Folder f ? Touch(f, () => f.ParentId = r.Int("destFolderId"), () => A(1, f.Name)) : A(0, "Unknown folder"));
			OnWrite("iCopyFolder", CopyFolder);
			OnWrite("iMarkAsDeleted", MarkAsDeleted);
			On("iGetUpdatedFolder", GetUpdatedFolder);
			// {folderName "parent>child", parentFolderId}: [1, id as text] of the owner's folder of that name under the parent, [0, message] when there is none.
			On("iGetFolderIdByName", (s, r) => User(s, r) is Account a && s.Folders.FirstOrDefault(f => f.Owner == a.Email && !f.Deleted && f.ParentId == r.Int("parentFolderId")
				&& f.Name == r["folderName"].Split('>')[^1]) is Folder f ? A(1, Str(f.Id)) : A(0, "Unknown folder"));
			On("iGetAllPurchases", GetAllPurchases);
		}

		static Folder MyFolder(State s, Req r, int id) => User(s, r) is Account a ? s.Folders.FirstOrDefault(f => f.Id == id && f.Owner == a.Email && !f.Deleted) : null;

		static JsonNode Touch(Folder f, Action change, Func<JsonNode> reply)
		{
			change();
			f.EditDate = Store.Now;
			return reply();
		}

		// A name not yet taken among the owner's folders under the parent: "name", else "name_1", "name_2"…
		static string Unique(State s, string owner, int parentId, string name, int self = 0)
		{
			bool Taken(string n) => s.Folders.Any(f => f.Owner == owner && f.ParentId == parentId && !f.Deleted && f.Id != self && f.Name == n);
			string result = name;
			for (int i = 1; Taken(result); i++) result = name + "_" + i;
			return result;
		}

		static bool SubscriptionActive(Account a) => PaidActive(a.Subscription) || PromoActive(a.Subscription);

		// The subscription covers the score: Premium covers every score, the music theory subscription the music theory scores (instrument 291).
		static bool Covered(Account a, Score score) => SubscriptionActive(a) || score.InstrumentId == 291 && Store.ParseDate(a.Subscription.MusicTheoryExpires) > DateTime.UtcNow;

		// [1, [[path under the app's root folder, URL]]]: the files of the score's catalogue folder, for a score the account owns, gets free
		// or has by an active subscription that covers it; [0, message] otherwise.
		JsonNode GetSongFiles(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(0, "Unknown user");
			var score = s.Scores.FirstOrDefault(x => x.Id == r.Int("songId", -1));
			if (score == null || score.DataFile == "") return A(0, "Unknown song");
			if (!score.Free && !Owned(a).Contains(score.Id) && !Covered(a, score)) return A(0, "This score is not in your account");
			string folder = Path.GetDirectoryName(score.DataFile.TrimStart('/')).Replace('\\', '/');
			string dir = store.FilePath(folder);
			var files = dir != null && Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal) : Enumerable.Empty<string>();
			return A(1, L(files.Select(n => A(Str(score.Id) + "/" + n, FileUrl(r, folder + "/" + n)))));
		}

		// folderName is the full local name ("parent>child"): the folder goes under the owner's folder named by the path before it.
		// [1, full name given, id]
		JsonNode CreateFolder(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(0, "Unknown user");
			string[] path = r["folderName"].Split('>');
			int parentId = 0;
			foreach (string part in path.Take(path.Length - 1))
				parentId = s.Folders.FirstOrDefault(f => f.Owner == a.Email && !f.Deleted && f.ParentId == parentId && f.Name == part)?.Id ?? 0;
			var folder = new Folder { Id = NextId(s), Owner = a.Email, ParentId = parentId, Name = Unique(s, a.Email, parentId, path[^1]), Created = Store.Now, EditDate = Store.Now };
			s.Folders.Add(folder);
			return A(1, string.Join(">", path.Take(path.Length - 1).Append(folder.Name)), folder.Id);
		}

		// [1, new id as text, name, [[song id]], [subfolders as iGetFullFolders gives them]]: the folder and its subfolders copied under destFolderId.
		JsonNode CopyFolder(State s, Req r)
		{
			var source = MyFolder(s, r, r.Int("folderId"));
			if (source == null) return A(0, "Unknown folder");
			var copy = CopyTree(s, source, source.Owner, r.Int("destFolderId"));
			var tree = FolderTree(s, copy);
			return A(1, Str(copy.Id), copy.Name, tree[2], tree[3]);
		}

		// A copy of the folder and its subfolders for owner, under parentId.
		static Folder CopyTree(State s, Folder f, string owner, int parentId)
		{
			var c = new Folder { Id = NextId(s), Owner = owner, ParentId = parentId, Name = Unique(s, owner, parentId, f.Name), ScoreIds = f.ScoreIds.ToList(), Created = Store.Now, EditDate = Store.Now };
			s.Folders.Add(c);
			foreach (var child in s.Folders.Where(x => x.ParentId == f.Id && !x.Deleted).ToList()) CopyTree(s, child, owner, c.Id);
			return c;
		}

		// Hides the account's purchases of songIds and deletes its folders among folderIds (with their subfolders).
		JsonNode MarkAsDeleted(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(0, "Unknown user");
			var songs = r.Ids("songIds");
			foreach (var p in a.Purchases.Where(p => songs.Contains(p.SongId))) p.Deleted = true;
			void Delete(Folder f)
			{
				f.Deleted = true;
				f.EditDate = Store.Now;
				foreach (var child in s.Folders.Where(x => x.ParentId == f.Id && !x.Deleted).ToList()) Delete(child);
			}
			foreach (int id in r.Ids("folderIds")) if (MyFolder(s, r, id) is Folder f) Delete(f);
			return A(1);
		}

		// [1, [[id, composer, song name, instrument id, "1" bought / "0" by subscription, date, "1" hidden / "0"]], [[root folder name, id, hidden]]]:
		// every purchase (those taken by subscription with includeSubscribed, hidden ones with includeDeleted) and root folder of the account.
		JsonNode GetAllPurchases(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(0, "Unknown user");
			var songs = a.Purchases.Where(p => (r.Bool("includeSubscribed") || !p.BySubscription) && (r.Bool("includeDeleted") || !p.Deleted))
				.Select(p => (p, x: s.Scores.FirstOrDefault(x => x.Id == p.SongId))).Where(t => t.x != null)
				.Select(t => A(Str(t.x.Id), t.x.Composer, t.x.Title, Str(t.x.InstrumentId), t.p.BySubscription ? "0" : "1", t.p.Date, t.p.Deleted ? "1" : "0"));
			var folders = r.Bool("includeFolders")
				? s.Folders.Where(f => f.Owner == a.Email && f.ParentId == 0 && (r.Bool("includeDeleted") || !f.Deleted)).Select(f => A(f.Name, f.Id, f.Deleted))
				: Enumerable.Empty<JsonArray>();
			return A(1, L(songs), L(folders));
		}

		// [0] when the folder has not changed since editDate (dates are to the second: an edit in that second counts as a change); else [1, name, [[song id, "1" owned or free / "0" by subscription]], [[subfolder id, name]]].
		JsonNode GetUpdatedFolder(State s, Req r)
		{
			var a = User(s, r);
			var f = MyFolder(s, r, r.Int("folderId"));
			if (f == null) return A(0, "Unknown folder");
			if (Store.ParseDate(r["editDate"]) is DateTime since && (Store.ParseDate(f.EditDate) ?? DateTime.MinValue) < since) return A(0);
			var owned = Owned(a).ToHashSet();
			return A(1, f.Name, L(f.ScoreIds.Select(id => A(Str(id), owned.Contains(id) || s.Scores.Any(x => x.Id == id && x.Free) ? "1" : "0"))),
				L(s.Folders.Where(c => c.ParentId == f.Id && !c.Deleted).Select(c => A(Str(c.Id), c.Name))));
		}
	}
}
