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
	/// Not downloaded: only its record, as an import that was not downloaded yet leaves it. The studio's jobs shape it further (see Shape).
	/// </summary>
	public static void StoreScore(MelvotraRun run, int songId, int levels = 1, bool bySubscription = false, string pitchScore = "", bool downloaded = true,
		int lines = 1, bool? visualPiano = false, int rhythms = -1)
	{
		Score score = run.Store.Read(s => s.Scores.Single(x => x.Id == songId));
		string root = FileUtils.GetRootAddress();
		if (downloaded) StoreFiles(run, score, Path.Combine(root, songId.ToString(CultureInfo.InvariantCulture)), levels, pitchScore);
		if (downloaded) Shape(root, songId, lines, visualPiano, rhythms);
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

	/// <summary>
	/// The stored score's measures on the given number of line images (each line after the first an entry of its table of contents), its part shown on
	/// the visual piano or not (null: as the catalogue marks it, the part the instrument plays), and (rhythms at least 0) a music-theory score whose first levels are rhythm exercises.
	/// </summary>
	private static void Shape(string root, int songId, int lines, bool? visualPiano, int rhythms)
	{
		string file = Path.Combine(root, songId.ToString(CultureInfo.InvariantCulture), "StudioData.xml");
		XElement data = XElement.Load(file);
		data.Element("MusicTheoryRythmsNumber").Value = rhythms.ToString(CultureInfo.InvariantCulture);
		foreach (XElement score in data.Elements("Scores"))
		{
			if (visualPiano != null) score.Element("ScoreParts").Element("Part").SetAttributeValue("showVisualPiano", visualPiano.Value ? 1 : 0);
			if (lines == 1) continue;
			string line = (string)score.Element("ScoreLineName");
			score.Element("ScoreOnScreenHeight").AddAfterSelf(Enumerable.Range(1, lines - 1).Select(l => new XElement("ScoreOnScreenHeight", 300)));
			score.Element("ScoreLineName").AddAfterSelf(Enumerable.Range(1, lines - 1).Select(l => new XElement("ScoreLineName", line.Replace("_0.png", "_" + l + ".png"))));
			XElement timing = XElement.Load(Path.Combine(root, (string)score.Element("TimingXML")));
			XElement[] measures = timing.Elements("measure").ToArray();
			score.Add(new XElement("TableOfContents", Enumerable.Range(1, lines - 1).Select(l => new XElement("Content", new XAttribute("name", "Line " + (l + 1)), new XAttribute("measure", l * measures.Length / lines)))));
			for (int m = 0; m < measures.Length; m++)
			{
				// A line starts at the left: the measure and its notes move by the difference.
				float shift = m % (measures.Length / lines) * (float)measures[m].Attribute("width") - (float)measures[m].Attribute("beginX");
				measures[m].SetAttributeValue("beginX", (float)measures[m].Attribute("beginX") + shift);
				foreach (XAttribute pos in measures[m].Elements().Attributes("pos"))
					pos.Value = ((float)pos + shift).ToString(CultureInfo.InvariantCulture);
			}
			timing.Save(Path.Combine(root, (string)score.Element("TimingXML")));
		}
		data.Save(file);
	}

	private static XElement Term(string name, string english) => new XElement(name, new XElement("English", english));
}
