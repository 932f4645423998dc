// Stand-in web service: the studio's score-open log (royalty sessions) and song ratings (1 to 5 in half stars; iCheckSongRating answers 1 when the account has rated the song, else 0).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace WebService
{
	public class ScoreOpen
	{
		public int Id { get; set; }
		public string Email { get; set; } = "";
		public int SongId { get; set; }
		public bool BySubscription { get; set; }
		public bool FromFolder { get; set; }
		public string Date { get; set; } = "";
		public double Duration { get; set; }
		public double PlayTime { get; set; }
	}

	public partial class DesktopService
	{
		void RegisterStudioActions()
		{
			OnWrite("iLogScoreOpen", (s, r) => LogScoreOpen(s, r, false));
			OnWrite("iLogSubscriptionScoreOpen", (s, r) => LogScoreOpen(s, r, true));
			OnWrite("iLogOpenSession", LogOpenSession);
			On("iCheckSongRating", (s, r) => User(s, r) is Account a && s.Ratings.Any(x => x.SongId == r.Int("songId") && x.Email == a.Email) ? 1 : 0);
			OnWrite("iSetScoreRating", SetScoreRating);
		}

		// [status]: the account's rating of the song (1 to 5 in half stars, as the rating popup offers them), replacing an earlier one.
		static JsonNode SetScoreRating(State s, Req r)
		{
			var a = User(s, r);
			double value = r.Number("selectedRating");
			if (a == null) return Error("Unknown user");
			if (value < 1 || value > 5 || value * 2 != Math.Floor(value * 2) || !s.Scores.Any(x => x.Id == r.Int("songId"))) return Error("Invalid rating");
			s.Ratings.RemoveAll(x => x.SongId == r.Int("songId") && x.Email == a.Email);
			s.Ratings.Add(new Rating { Email = a.Email, SongId = r.Int("songId"), Value = value, Date = Store.Now });
			return A(1);
		}

		// [status, session id as a string]: one stored open per call.
		static JsonNode LogScoreOpen(State s, Req r, bool bySubscription)
		{
			var open = new ScoreOpen { Id = NextId(s), Email = User(s, r)?.Email ?? r["email"], SongId = r.Int("songId"), BySubscription = bySubscription, FromFolder = r.Bool("openFromFolder"), Date = Store.Now };
			s.ScoreOpens.Add(open);
			return A(1, Str(open.Id));
		}

		// [status]: the session's duration and play time stored on its open. A report can come twice (the app resends its last backup at the next
		// start, which may be older than the report that ended the session): the longer figures stay.
		static JsonNode LogOpenSession(State s, Req r)
		{
			var open = s.ScoreOpens.FirstOrDefault(o => o.Id == r.Int("openId"));
			if (open == null) return Error("Unknown session");
			open.Duration = Math.Max(open.Duration, r.Number("sessionDuration"));
			open.PlayTime = Math.Max(open.PlayTime, r.Number("sessionPlayTime"));
			return A(1);
		}
	}
}
