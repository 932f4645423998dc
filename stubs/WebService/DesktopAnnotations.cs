// Stand-in web service: annotation sheets (save, list, fetch, delete) and the printing allowance of subscription scores.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace WebService
{
	public class Printing
	{
		public string Email { get; set; } = "";
		public int ScoreId { get; set; }
		public int PostId { get; set; }
		public bool Paid { get; set; }
		public string Date { get; set; } = "";
	}

	public partial class DesktopService
	{
		void RegisterAnnotationsActions()
		{
			OnWrite("iSetAnnotationSheet", SetAnnotationSheet);
			On("iGetQuickAnnotationSheets", GetQuickAnnotationSheets);
			On("iGetAnnotationSheet", GetAnnotationSheet);
			OnWrite("iDeleteAnnotationSheet", (s, r) => DeleteSheet(s, r, shared: false));
			OnWrite("iDeleteSharedAnnotationSheet", (s, r) => DeleteSheet(s, r, shared: true));
			OnWrite("iCheckPrintings", CheckPrintings);
			OnWrite("iCanPrint", CanPrint);
		}

		// Sheets the account owns, or (includeShared) that were shared with it and not withdrawn.
		static bool CanSee(State s, Account a, AnnotationSheet sheet, bool includeShared) => !sheet.Deleted &&
			(sheet.Owner == a.Email || includeShared && s.Shares.Any(x => x.Kind == "annotation" && !x.Deleted && x.ItemId == sheet.Id && string.Equals(x.To, a.Email, StringComparison.OrdinalIgnoreCase)));

		// data is base64 of the sheet's JSON ({name, annotations, lines, texts, commentBoxes}); reply [sheet id, name, sync date] as strings.
		JsonNode SetAnnotationSheet(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			string json;
			try { json = Encoding.UTF8.GetString(Convert.FromBase64String(r["data"])); JsonNode.Parse(json); }
			catch (Exception) { return Error("Bad sheet data"); }
			int id = r.Int("sheetId");
			var sheet = id > 0 ? s.AnnotationSheets.FirstOrDefault(x => x.Id == id && CanSee(s, a, x, true)) : null;
			if (id > 0 && sheet == null) return Error("Unknown sheet");
			if (sheet == null)
			{
				sheet = new AnnotationSheet { Id = NextId(s), Owner = a.Email, ScoreId = r.Int("scoreId"), SetId = r["setId"] };
				s.AnnotationSheets.Add(sheet);
			}
			sheet.Data = json;
			sheet.Name = JsonNode.Parse(json)?["name"]?.ToString() ?? "";
			sheet.LastSynchDate = Store.Now;
			return A(Str(sheet.Id), sheet.Name, sheet.LastSynchDate);
		}

		// [status, [[sheet id, last sync date]]] for the score (or its pitch set).
		JsonNode GetQuickAnnotationSheets(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			int scoreId = r.Int("scoreId");
			string setId = r["setId"];
			return A(1, L(s.AnnotationSheets.Where(x => (x.ScoreId == scoreId || setId != "" && x.SetId == setId) && CanSee(s, a, x, r.Bool("includeShared")))
				.Select(x => A(Str(x.Id), x.LastSynchDate))));
		}

		// [status, sheet]: sheet read by index: 0 id, 1 name, 2 [[image id, x, y]], 3 official, 4 [[x, y, width, [r, g, b, a], [[x, y]]]],
		// 5 [[text, x, y, size, [r, g, b, a]]], 6 sync date, 7 share email, 8 share name, 9 comment boxes, 10 sharing status (0 own, 1 shared by me, 2 shared with me).
		JsonNode GetAnnotationSheet(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			var sheet = s.AnnotationSheets.FirstOrDefault(x => x.Id == r.Int("sheetId") && CanSee(s, a, x, r.Bool("includeShared")));
			if (sheet == null) return Error("Unknown sheet");
			var d = JsonNode.Parse(sheet.Data) ?? new JsonObject();
			string V(JsonNode n, string k) => n?[k]?.ToString() ?? "0";
			JsonArray Rgba(JsonNode n, string p = "") => A(V(n, p + "r"), V(n, p + "g"), V(n, p + "b"), V(n, p + "a"));
			IEnumerable<JsonNode> Items(string k) => d[k] is JsonArray arr ? arr : new JsonArray();
			var share = s.Shares.FirstOrDefault(x => x.Kind == "annotation" && !x.Deleted && x.ItemId == sheet.Id && (x.From == a.Email || string.Equals(x.To, a.Email, StringComparison.OrdinalIgnoreCase)));
			int status = share == null ? 0 : share.From == a.Email ? 1 : 2;
			string other = share == null ? "" : status == 1 ? share.To : share.From;
			return A(1, A(Str(sheet.Id), sheet.Name,
				L(Items("annotations").Select(n => A(V(n, "i"), V(n, "x"), V(n, "y")))),
				false,
				L(Items("lines").Select(n => A(V(n, "x"), V(n, "y"), V(n, "w"), Rgba(n), L(n["points"] is JsonArray p ? p.Select(q => A(V(q, "x"), V(q, "y"))) : new JsonArray[0])))),
				L(Items("texts").Select(n => A(V(n, "t"), V(n, "x"), V(n, "y"), V(n, "s"), Rgba(n)))),
				sheet.LastSynchDate, other, Find(s, other)?.Name ?? "",
				L(Items("commentBoxes").Select(n => A(V(n, "x"), V(n, "y"), V(n, "n"), V(n, "t"), V(n, "d"), V(n, "e"), V(n, "s"), Rgba(n), V(n, "ts"), Rgba(n, "t"), V(n, "w")))),
				status));
		}

		// The owner deletes the sheet; a receiver (shared) withdraws only its share.
		JsonNode DeleteSheet(State s, Req r, bool shared)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			int id = r.Int("sheetId");
			var sheet = s.AnnotationSheets.FirstOrDefault(x => x.Id == id && !x.Deleted);
			if (sheet == null) return Error("Unknown sheet");
			if (sheet.Owner == a.Email) sheet.Deleted = true;
			else if (shared)
			{
				var share = s.Shares.FirstOrDefault(x => x.Kind == "annotation" && !x.Deleted && x.ItemId == id && string.Equals(x.To, a.Email, StringComparison.OrdinalIgnoreCase));
				if (share == null) return Error("Unknown sheet");
				share.Deleted = true;
			}
			else return Error("Not your sheet");
			return A(1);
		}

		// Subscription prints this calendar month (UTC) and the account's extra prints bought, less those used beyond the month's allowance.
		static int PrintsLeft(State s, Account a)
		{
			var months = s.Printings.Where(p => p.Email == a.Email && !p.Paid).GroupBy(p => (Store.ParseDate(p.Date) ?? DateTime.MinValue).ToString("yyyy-MM")).ToDictionary(g => g.Key, g => g.Count());
			int extraUsed = months.Values.Sum(n => Math.Max(0, n - s.MonthlyPrintings));
			months.TryGetValue(DateTime.UtcNow.ToString("yyyy-MM"), out int used);
			s.ExtraPrintings.TryGetValue(a.Email, out int extra);
			return Math.Max(0, s.MonthlyPrintings - used) + Math.Max(0, extra - extraUsed);
		}

		static void RecordPrint(State s, Account a, Req r, bool paid) =>
			s.Printings.Add(new Printing { Email = a.Email, ScoreId = r.Int("scoreId"), PostId = r.Int("postId"), Paid = paid, Date = Store.Now });

		// isPaid=1: a bought score, printed freely; only recorded. isPaid=0 (subscription score): [status, has access, extra offered, printed before,
		// title, text, web price, trial platform, redirect]. A first print of the score takes one print at once; a score printed before asks
		// for confirmation (iCanPrint takes the print).
		JsonNode CheckPrintings(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			if (r.Bool("isPaid"))
			{
				if (!Owned(a).Contains(r.Int("postId"))) return Error("Not purchased");
				RecordPrint(s, a, r, true);
				return A(1);
			}
			var sub = a.Subscription;
			if (!PaidActive(sub))
				return A(1, 0, 0, 0, "Printing", "Printing needs an active subscription.", "", "", "");
			if (sub.FreeTrial)
				return A(1, 0, 0, 0, "Printing", "Printing is not part of the free trial.", "", sub.Platform, r.BaseUrl + "/cart/skip-trial");
			bool printedBefore = s.Printings.Any(p => p.Email == a.Email && !p.Paid && p.ScoreId == r.Int("scoreId"));
			int left = PrintsLeft(s, a);
			if (left <= 0)
				return A(1, 0, 1, printedBefore ? 1 : 0, "Printing", "You have used all your printings.", s.ExtraPrintingsPrice, "", "");
			if (printedBefore)
				return A(1, 1, 0, 1, "Printing", "You printed this score before. Printing it again uses one of your " + left + " printings left.", "", "", "");
			RecordPrint(s, a, r, false);
			return A(1, 1, 0, 0, "", "", "", "", "");
		}

		// [status, has access, extra offered, title, text, web price]: takes one print when one is left.
		JsonNode CanPrint(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(0);
			if (!PaidActive(a.Subscription) || a.Subscription.FreeTrial)
				return A(1, 0, 0, "Printing", "Printing needs an active subscription.", "");
			if (PrintsLeft(s, a) <= 0)
				return A(1, 0, 1, "Printing", "You have used all your printings.", s.ExtraPrintingsPrice);
			RecordPrint(s, a, r, false);
			return A(1, 1, 0, "", "", "");
		}
	}
}
