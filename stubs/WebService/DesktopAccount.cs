// Stand-in web service: account, token and device actions.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace WebService
{
	public partial class DesktopService
	{
		void RegisterAccountActions()
		{
			OnWrite("RefreshToken", RefreshToken);
			On("iGetAppSettings", (s, r) => O("status", 1, "enablePromocodes", s.Settings.EnablePromocodes));
			OnWrite("iPlatformRegister", Register);
			OnWrite("iRegister", Register);
			OnWrite("iLogin", Login);
			OnWrite("iCheckSocialLogin", CheckSocialLogin);
			OnWrite("iLogout", (s, r) => s.Tokens.Remove(r["token"]) ? A(1) : A(0));
			On("iGetUserInfo", GetUserInfo);
			OnWrite("iCheckDeviceLimitationWithMessage", CheckDeviceLimitation);
			OnWrite("iRemoveUserDevice", RemoveUserDevice);
			On("iGetAccountData", GetAccountData);
		}

		static string NewToken(State s, Account a)
		{
			foreach (var old in s.Tokens.Where(kv => !(Store.ParseDate(kv.Value.Expires) > DateTime.UtcNow)).Select(kv => kv.Key).ToList()) s.Tokens.Remove(old);
			string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
			s.Tokens[token] = new Token { Email = a.Email, Expires = DateTime.UtcNow.AddDays(s.Settings.TokenDays).ToString(Store.DateFormat) };
			return token;
		}

		// [status, new token]: status 0 when the token is unknown or expired (the app logs out). The old token stays valid until its own expiry.
		JsonNode RefreshToken(State s, Req r)
		{
			var a = s.Tokens.TryGetValue(r["token"], out var t) && Store.ParseDate(t.Expires) > DateTime.UtcNow ? Find(s, t.Email) : null;
			return a == null || a.Blocked ? A(0, "") : A(1, NewToken(s, a));
		}

		// data = Enc("email password"); {status, success, token}, or the login reply when a social sign-up meets its existing account.
		JsonNode Register(State s, Req r)
		{
			var (email, secret) = Pair(r["data"]);
			string platform = r["platform"] == "" ? "melvotra" : r["platform"];
			if (email == null) return Error("Invalid request");
			email = email.Trim().ToLowerInvariant();
			if (!email.Contains('@')) return Error("Please enter a valid email address");
			if (secret == "") return Error("Please enter a password");
			var a = Find(s, email);
			if (a != null)
			{
				if (platform == "melvotra") return Error("This email is already registered");
				if (a.SocialIds.TryGetValue(platform, out var id) && id != Hash(email, secret)) return Error("This account is linked to another " + platform + " user");
				a.SocialIds[platform] = Hash(email, secret);
				return LoginReply(s, r, a, false);
			}
			a = new Account { Id = NextId(s), Email = email, Platform = platform, Created = Store.Now, LangCode = r["langCode"] == "" ? "en" : r["langCode"] };
			if (platform == "melvotra") a.PasswordHash = Hash(email, secret); else a.SocialIds[platform] = Hash(email, secret);
			s.Accounts.Add(a);
			SeenDevice(s, a, r);
			return O("status", 1, "success", true, "token", NewToken(s, a));
		}

		JsonNode Login(State s, Req r)
		{
			var (email, secret) = Pair(r["data"]);
			string platform = r["platform"] == "" ? "melvotra" : r["platform"];
			var a = email == null ? null : Find(s, email);
			bool ok = a != null && (platform == "melvotra" ? a.PasswordHash != "" && a.PasswordHash == Hash(a.Email, secret)
				: a.SocialIds.TryGetValue(platform, out var id) && id == Hash(a.Email, secret));
			if (!ok) return Error("Wrong email or password");
			return LoginReply(s, r, a, false);
		}

		// data = the guid the app stored before opening the web sign-in; the web side records guid -> email in state.webLogins.
		JsonNode CheckSocialLogin(State s, Req r)
		{
			if (!s.WebLogins.TryGetValue(r["data"], out var email) || Find(s, email) is not Account a) return Error("Sign-in not completed");
			var reply = LoginReply(s, r, a, false);
			if (reply["token"] != null) s.WebLogins.Remove(r["data"]); // used up only by a login that goes through
			return reply;
		}

		// Read by index: [0] status, [1] instrument, [2] level, [4] device allowed, [7] token (or the email when refused), [8] account configured (or the devices), [9] email, [10] new account.
		JsonNode LoginReply(State s, Req r, Account a, bool isNew)
		{
			if (a.Blocked) return Error(a.BlockedMessage == "" ? "This account is blocked" : a.BlockedMessage);
			bool allowed = SeenDevice(s, a, r);
			var reply = O("status", 1, "instrumentId", Str(a.InstrumentId), "userLevelId", Str(a.LevelId), "name", a.Name, "canConnectDevice", allowed,
				"isVerifiedTeacher", a.VerifiedTeacher, "isVerifiedStudent", a.VerifiedStudent);
			if (!allowed)
			{
				reply["email"] = a.Email;
				reply["devices"] = Devices(a);
				return reply;
			}
			reply["token"] = NewToken(s, a);
			reply["accountConfigured"] = Configured(a);
			reply["email"] = a.Email;
			reply["isNewAccount"] = isNew;
			reply["subInstrumentId"] = Str(a.SubInstrumentId);
			return reply;
		}

		static bool Configured(Account a) => a.InstrumentId > 0 && a.LevelId != -2;

		// Registers the request's device on the account when it is known or a slot is free; false when the device limit is reached.
		static bool SeenDevice(State s, Account a, Req r)
		{
			string uid = r["deviceUniqueIdentifier"];
			var d = a.Devices.FirstOrDefault(x => x.UniqueId == uid);
			if (d == null)
			{
				if (a.Devices.Count >= s.Settings.MaxDevices) return false;
				d = new Device { Id = NextId(s), UniqueId = uid };
				a.Devices.Add(d);
			}
			if (r["deviceName"] != "") d.Name = r["deviceName"];
			if (r["deviceModel"] != "") d.Model = r["deviceModel"];
			d.LastSeen = Store.Now;
			return true;
		}

		// { serverId: [deviceUniqueIdentifier, deviceName] }
		static JsonObject Devices(Account a)
		{
			var o = new JsonObject();
			foreach (var d in a.Devices) o[Str(d.Id)] = A(d.UniqueId, d.Name);
			return o;
		}

		// Read by index: [0] status, [1] instrument, [2] level, [5] verified teacher, [6] verified student, [7] cheater flag, [8] sub-instrument.
		JsonNode GetUserInfo(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			return O("status", 1, "instrumentId", Str(a.InstrumentId), "userLevelId", Str(a.LevelId), "name", a.Name, "email", a.Email,
				"isVerifiedTeacher", a.VerifiedTeacher, "isVerifiedStudent", a.VerifiedStudent, "cheater", a.Cheater, "subInstrumentId", Str(a.SubInstrumentId));
		}

		// [status, allowed | "title|message", max devices, device count, message, devices]: status 0 logs the app out.
		JsonNode CheckDeviceLimitation(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return A(0, "Signed out|Please sign in again.");
			if (a.Blocked) return A(0, "Account blocked|" + (a.BlockedMessage == "" ? "Please contact support." : a.BlockedMessage));
			bool allowed = SeenDevice(s, a, r);
			return A(1, allowed, s.Settings.MaxDevices, a.Devices.Count,
				allowed ? "" : "You can use Melvotra on " + s.Settings.MaxDevices + " devices. Remove one to continue.", Devices(a));
		}

		// data = Enc("email serverId"): the encrypted email names the account (at the device limit of a sign-in the app still sends the token of the
		// account it signed out of).
		JsonNode RemoveUserDevice(State s, Req r)
		{
			var (email, id) = Pair(r["data"]);
			var a = email == null ? null : Find(s, email);
			if (a == null) return Error("Unknown user");
			int removed = a.Devices.RemoveAll(d => Str(d.Id) == id.Trim());
			return removed > 0 ? A(1) : Error("Unknown device");
		}

		// [status, [user type, invited by, name, level, instrument, monthly price, "yyyy-M", devices, "", sub-instrument, students, teachers, colleagues], subscription by provider]
		JsonNode GetAccountData(State s, Req r)
		{
			var a = User(s, r);
			if (a == null) return Error("Unknown user");
			int userType = a.LevelId == -1 ? (a.VerifiedTeacher ? 3 : 2) : a.VerifiedStudent ? 1 : 0;
			var created = Store.ParseDate(a.Created) ?? DateTime.UtcNow;
			var data = A(userType, a.InvitedBy, a.Name, Str(a.LevelId), Str(a.InstrumentId), s.Settings.MonthlyPrice, created.ToString("yyyy-M"), Devices(a), "",
				Str(a.SubInstrumentId), a.Connections.Count(c => c.Kind == "student"), a.Connections.Count(c => c.Kind == "teacher"), a.Connections.Count(c => c.Kind == "friend"));
			var sub = a.Subscription;
			JsonNode subs = new JsonArray();
			if (PaidActive(sub))
			{
				string prov = new[] { "web", "fictive", "school", "partner" }.Contains(sub.Platform) ? sub.Platform : "web";
				subs = O(prov, O("next_bill", sub.AutoRenew ? sub.Expires : "", "ends_at", sub.AutoRenew ? "" : sub.Expires, "past_due", false, "is_trial", sub.FreeTrial, "period", sub.Period));
			}
			return A(1, data, subs);
		}
	}
}
