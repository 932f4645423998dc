// Stand-in web service: profile settings, onboarding, teacher verification and account deletion (a social sign-in's too).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace WebService
{
	public partial class DesktopService
	{
		void RegisterAccount2Actions()
		{
			OnWrite("iSetUserInstrument", SetUserInstrument);
			OnWrite("iSetUserLevel", SetUserLevel);
			OnWrite("iSetUserLevelInstrument", SetUserLevelInstrument);
			OnWrite("iSetUserPreferredStyles", SetUserPreferredStyles);
			OnWrite("iVerifyTeacherStatus", VerifyTeacherStatus);
			OnWrite("iDeleteUser", DeleteUser);
			OnWrite("zRemoveSocialUser", RemoveSocialUser);
		}

		// The account an encrypted "email …" field names, when the request's token (if any) is that account's.
		static (Account a, string[] rest) Owner(State s, Req r)
		{
			var (email, rest) = Pair(r["data"]);
			var a = email == null ? null : Find(s, email);
			if (a == null || (r["token"] != "" && User(s, r) != a)) return (null, null);
			return (a, rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}

		static int UserType(Account a) => a.LevelId == -1 ? (a.VerifiedTeacher ? 3 : 2) : a.VerifiedStudent ? 1 : 0;

		// The catalogue's styles, numbered from 1 in name order.
		static List<string> StyleNames(State s) => s.Scores.Where(x => !x.Hidden && x.Style != "").Select(x => x.Style).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToList();

		// data = Enc("email instrument [sub-instrument]")
		JsonNode SetUserInstrument(State s, Req r)
		{
			var (a, rest) = Owner(s, r);
			if (a == null || rest.Length < 1 || !int.TryParse(rest[0], out int instrument)) return Error("Unknown user");
			a.InstrumentId = instrument;
			a.SubInstrumentId = rest.Length > 1 && int.TryParse(rest[1], out int sub) ? sub : 0;
			return A(1);
		}

		// data = Enc("email level"); [status, message, level, user type]
		JsonNode SetUserLevel(State s, Req r)
		{
			var (a, rest) = Owner(s, r);
			if (a == null || rest.Length < 1 || !int.TryParse(rest[0], out int level)) return Error("Unknown user");
			a.LevelId = level;
			return A(1, "", Str(level), UserType(a));
		}

		// data = Enc("email instrument level sub-instrument"); [status, instrument, level, sub-instrument, {styleId: name}]
		JsonNode SetUserLevelInstrument(State s, Req r)
		{
			var (a, rest) = Owner(s, r);
			if (a == null || rest.Length < 2 || !int.TryParse(rest[0], out int instrument) || !int.TryParse(rest[1], out int level)) return Error("Unknown user");
			a.InstrumentId = instrument;
			a.LevelId = level;
			a.SubInstrumentId = rest.Length > 2 && int.TryParse(rest[2], out int sub) ? sub : 0;
			if (r["langCode"] != "") a.LangCode = r["langCode"];
			var styles = new JsonObject();
			var names = StyleNames(s);
			for (int i = 0; i < names.Count; i++) styles[Str(i + 1)] = names[i];
			return A(1, Str(a.InstrumentId), Str(a.LevelId), Str(a.SubInstrumentId), styles);
		}

		// {email, instrument, subInstrument, styles = "id|id…"}
		JsonNode SetUserPreferredStyles(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			var names = StyleNames(s);
			a.Styles = r.Ids("styles").Where(id => id >= 1 && id <= names.Count).Select(id => names[id - 1]).ToList();
			return A(1);
		}

		// {email, firstName, lastName, description}: a teacher's request is stored for a person to review; [2] while it waits, [1] once the server's
		// data marks the account verified, [0] for a request that is not a teacher's or lacks a field.
		JsonNode VerifyTeacherStatus(State s, Req r)
		{
			var a = User(s, r);
			if (a == null || a.LevelId != -1 || r["firstName"] == "" || r["lastName"] == "" || r["description"] == "") return A(0);
			a.Name = (r["firstName"] + " " + r["lastName"]).Replace('_', ' ');
			a.TeacherRequest = new TeacherRequest { FirstName = r["firstName"], LastName = r["lastName"], Description = r["description"], Date = Store.Now };
			return A(a.VerifiedTeacher ? 1 : 2);
		}

		// data = Enc(email): the account and its tokens go.
		JsonNode DeleteUser(State s, Req r)
		{
			var (a, _) = Owner(s, r);
			return a == null ? Error("Unknown user") : Remove(s, a);
		}

		// data = Enc("Platform email") (the test build's delete buttons of social sign-in): the account that signs in with that platform goes, as iDeleteUser.
		JsonNode RemoveSocialUser(State s, Req r)
		{
			var (platform, email) = Pair(r["data"]);
			var a = email == null ? null : Find(s, email);
			return a == null || !a.SocialIds.ContainsKey(platform.ToLowerInvariant()) ? Error("Unknown user") : Remove(s, a);
		}

		static JsonNode Remove(State s, Account a)
		{
			s.Accounts.Remove(a);
			foreach (var t in s.Tokens.Where(kv => string.Equals(kv.Value.Email, a.Email, StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Key).ToList()) s.Tokens.Remove(t);
			return A(1);
		}
	}
}
