using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melvotra.Utils;
using WebService;

// Downloaded scores in My Scores as ProductDownloaderBehaviour keeps them, made from the web service stand-in's catalogue.
public static class StoredScores
{
	/// <summary>
	/// A downloaded score in My Scores as ProductDownloaderBehaviour keeps it: its record in Cabinet.xml and, under the root folder, the files of its
	/// catalogue folder (as iGetSongFiles lists them), its StudioData.xml holding one score per level (score ids songId*10 + level) on the catalogue's files.
	/// Not downloaded: only its record, as an import that was not downloaded yet leaves it.
	/// </summary>
	public static void StoreScore(MelvotraRun run, int songId, int levels = 1, bool bySubscription = false, string pitchScore = "", bool downloaded = true)
	{
		Score score = run.Store.Read(s => s.Scores.Single(x => x.Id == songId));
		string root = FileUtils.GetRootAddress();
		if (downloaded) StoreFiles(run, score, Path.Combine(root, songId.ToString(CultureInfo.InvariantCulture)), levels, pitchScore);
		string cabinet = Path.Combine(root, "Cabinet.xml");
		XElement cabinetData = File.Exists(cabinet) ? XElement.Load(cabinet) : new XElement("XMLCabinetData");
		cabinetData.Add(new XElement("ShoppingItems", new XElement("SongId", songId), new XElement("ProductId", ""), new XElement("ImageAddress", songId + ".png"),
			Term("SongName", score.Title), Term("ComposerName", score.Composer), Term("AccompanimentName", score.Accompaniment), Term("AccompanimentNameShort", score.Accompaniment),
			Term("MusicStyle", score.Style), Term("DifficultyLevel", "Beginner"), Term("DifficultyLevelShort", "Beg"), Term("Credits", ""),
			new XElement("IsProductDownloaded", downloaded ? "true" : "false"), new XElement("IsDownloadingNow", "false"), new XElement("DownloadDate", DateTime.Now.ToString(SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture)),
			Term("Instrument", score.InstrumentId == 43 ? "Violin" : "Piano"), new XElement("IsTrial", "false"), new XElement("Partnership", "0"),
			new XElement("BySubscription", bySubscription ? "true" : "false"), new XElement("IsPrintingBlocked", "false"), new XElement("ProtectionState", 0),
			new XElement("Folders", new XElement("FolderName", ""), new XElement("PositionInFolder", 0))));
		cabinetData.Save(cabinet);
	}

	private static void StoreFiles(MelvotraRun run, Score score, string folder, int levels, string pitchScore)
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
			scoreOfLevel.Element("Name").ReplaceWith(Term("Name", pitchScore == "" ? "Level " + (level + 1) : level + "|0|" + pitchScore + "|Level " + (level + 1)));
			data.Element("PitchScore").AddBeforeSelf(scoreOfLevel);
		}
		data.Element("PitchScore").Value = pitchScore;
		data.Save(Path.Combine(folder, "StudioData.xml"));
	}

	private static XElement Term(string name, string english) => new XElement(name, new XElement("English", english));
}
