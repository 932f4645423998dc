using System.Linq;
using Melvotra.Framework;
using WebService;
using static MelvotraRun;

// Scores in My Scores as a user gets them: the account owns them on the server, a signed-in start's auto-sync imports them, a click downloads their files.
public static class StoredScores
{
	/// <summary>
	/// The account owns the catalogue score on the server: bought (a free one taken at price 0) or (bySubscription) taken by its subscription.
	/// A signed-in start's auto-sync imports it into My Scores, not downloaded yet. For the server's state before the start (SignIn's seed, run.Store.Update).
	/// </summary>
	public static void OwnScore(State s, string email, int songId, bool bySubscription = false) =>
		s.Accounts.Single(a => a.Email == email).Purchases.Add(new Purchase { SongId = songId, Date = Store.Now, Price = s.Scores.Single(x => x.Id == songId).Price, Currency = "USD",
			Store = "web", BySubscription = bySubscription });

	/// <summary>Runs the started app until its auto-sync has imported the score, then clicks it in My Scores: its files are downloaded from the server.</summary>
	public static void DownloadScore(MelvotraRun run, int songId)
	{
		ProductDownloaderBehaviour downloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;
		Until(run, () => downloader.CheckIfThisItemIsStored(songId));
		BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(songId);
		Until(run, () => downloader.CanPlaySong(songId));
	}
}
