using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvotra.Utils;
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

	/// <summary>
	/// Kept only for PlatformTests.PreviousSession and StudioTests.RateSong/AlreadyRated until they are converted to OwnScore: a downloaded score written into
	/// My Scores' storage (its Cabinet.xml record, its catalogue folder's files, its StudioData.xml holding one score per level, score ids songId*10 + level).
	/// </summary>
	public static void StoreScore(MelvotraRun run, int songId, int levels)
	{
		Score score = run.Store.Read(s => s.Scores.Single(x => x.Id == songId));
		string root = FileUtils.GetRootAddress();
		StoreFiles(run, score, Path.Combine(root, songId.ToString(CultureInfo.InvariantCulture)), levels);
		string cabinet = Path.Combine(root, "Cabinet.xml");
		XElement cabinetData = File.Exists(cabinet) ? XElement.Load(cabinet) : new XElement("XMLCabinetData");
		cabinetData.Add(new XElement("ShoppingItems", new XElement("SongId", songId), new XElement("ProductId", ""), new XElement("ImageAddress", songId + ".png"),
			Term("SongName", score.Title), Term("ComposerName", score.Composer), Term("AccompanimentName", score.Accompaniment), Term("AccompanimentNameShort", score.Accompaniment),
			Term("MusicStyle", score.Style), Term("DifficultyLevel", "Beginner"), Term("DifficultyLevelShort", "Beg"), Term("Credits", ""),
			new XElement("IsProductDownloaded", "true"), new XElement("IsDownloadingNow", "false"), new XElement("DownloadDate", DateTime.Now.ToString(SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture)),
			Term("Instrument", score.InstrumentId == 43 ? "Violin" : "Piano"), new XElement("IsTrial", "false"), new XElement("Partnership", "0"),
			new XElement("BySubscription", "false"), new XElement("IsPrintingBlocked", "false"), new XElement("ProtectionState", 0),
			new XElement("Folders", new XElement("FolderName", ""), new XElement("PositionInFolder", 0))));
		cabinetData.Save(cabinet);
	}

	private static void StoreFiles(MelvotraRun run, Score score, string folder, int levels)
	{
		int songId = score.Id;
		Directory.CreateDirectory(folder);
		foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Path.Combine(run.ServerData, score.DataFile))))
			File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
		XElement data = XElement.Load(Path.Combine(folder, "StudioData.xml")), catalogued = data.Element("Scores");
		catalogued.Remove();
		for (int level = 0; level < levels; level++)
		{
			XElement scoreOfLevel = new XElement(catalogued);
			scoreOfLevel.Element("ScoreId").Value = (songId * 10 + level).ToString(CultureInfo.InvariantCulture);
			scoreOfLevel.Element("Name").ReplaceWith(Term("Name", "Level " + (level + 1)));
			data.Element("PitchScore").AddBeforeSelf(scoreOfLevel);
		}
		data.Save(Path.Combine(folder, "StudioData.xml"));
	}

	private static XElement Term(string name, string english) => new XElement(name, new XElement("English", english));
}
