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
	/// A downloaded score in My Scores as ProductDownloaderBehaviour keeps it: its record in Cabinet.xml and, under the root folder,
	/// &lt;songId&gt;/StudioData.xml with one score per level (score ids songId*10 + level), each with its timing file (made from the catalogue's MusicXML) and an accompaniment;
	/// its measures on the given number of line images, with a table of contents entry for each line after the first; its part shown on the visual piano or not; a music-theory score's first levels (rhythms) are rhythm exercises.
	/// </summary>
	public static void StoreScore(MelvotraRun run, int songId, int levels = 1, bool bySubscription = false, string pitchScore = "", int lines = 1, bool visualPiano = false, int rhythms = -1)
	{
		Score score = run.Store.Read(s => s.Scores.Single(x => x.Id == songId));
		string root = FileUtils.GetRootAddress(), folder = Path.Combine(root, songId.ToString(CultureInfo.InvariantCulture));
		Directory.CreateDirectory(folder);
		string timing = TimingXml(File.ReadAllText(Path.Combine(run.ServerData, score.DataFile)), lines);
		XElement data = new XElement("XMLStudioData", Term("SongName", score.Title), Term("ComposerName", score.Composer));
		for (int level = 0; level < levels; level++)
		{
			string scoreId = (songId * 10 + level).ToString(CultureInfo.InvariantCulture), file = songId + "/" + scoreId;
			File.WriteAllText(Path.Combine(root, file + ".xml"), timing);
			File.WriteAllBytes(Path.Combine(root, file + ".mp3"), new byte[16000 * 8]); // 8 s at 128 kbit/s
			data.Add(new XElement("Scores", new XElement("ScoreId", scoreId), Term("Name", pitchScore == "" ? "Level " + (level + 1) : level + "|0|" + pitchScore + "|Level " + (level + 1)),
				new XElement("NumberOfBeatsPerMeasure", 4), new XElement("PreMeasureTimeInBeats", 0), new XElement("NumberOfMeasuresBeforeStart", 1),
				new XElement("TimingXML", file + ".xml"), new XElement("ScoreOnScreenWidth", 1024), Enumerable.Range(0, lines).Select(l => new XElement("ScoreOnScreenHeight", 300)),
				Enumerable.Range(0, lines).Select(l => new XElement("ScoreLineName", file + "_" + l + ".png")),
				new XElement("Accompaniments", Term("Name", score.Accompaniment), new XElement("Audio100Address", file + ".mp3"), new XElement("TimingXMLAddress", file + ".xml"),
					new XElement("DefaultVolume", 1)),
				new XElement("MultiTrack", 0), new XElement("ScoreParts", new XElement("Part", new XAttribute("id", 1), new XAttribute("name", "Part 1"), new XAttribute("showVisualPiano", visualPiano ? 1 : 0))),
				new XElement("NumberOfMeasuresBeforeStartNormal", 1), new XElement("NumberOfMeasuresBeforeStartFast", 1),
				new XElement("TableOfContents", Enumerable.Range(1, lines - 1).Select(l => new XElement("Content", new XAttribute("name", "Line " + (l + 1)), new XAttribute("measure", l * 4 / lines))))));
		}
		data.Add(new XElement("PitchScore", pitchScore), new XElement("MusicTheoryRythmsNumber", rhythms));
		data.Save(Path.Combine(folder, "StudioData.xml"));

		string cabinet = Path.Combine(root, "Cabinet.xml");
		XElement cabinetData = File.Exists(cabinet) ? XElement.Load(cabinet) : new XElement("XMLCabinetData");
		cabinetData.Add(new XElement("ShoppingItems", new XElement("SongId", songId), new XElement("ProductId", ""), new XElement("ImageAddress", songId + ".png"),
			Term("SongName", score.Title), Term("ComposerName", score.Composer), Term("AccompanimentName", score.Accompaniment), Term("AccompanimentNameShort", score.Accompaniment),
			Term("MusicStyle", score.Style), Term("DifficultyLevel", "Beginner"), Term("DifficultyLevelShort", "Beg"), Term("Credits", ""),
			new XElement("IsProductDownloaded", "true"), new XElement("IsDownloadingNow", "false"), new XElement("DownloadDate", DateTime.Now.ToString(SETTINGS.DATE_FORMAT, CultureInfo.InvariantCulture)),
			Term("Instrument", score.InstrumentId == 43 ? "Violin" : "Piano"), new XElement("IsTrial", "false"), new XElement("Partnership", "0"),
			new XElement("BySubscription", bySubscription ? "true" : "false"), new XElement("IsPrintingBlocked", "false"), new XElement("ProtectionState", 0),
			new XElement("Folders", new XElement("FolderName", ""), new XElement("PositionInFolder", 0))));
		cabinetData.Save(cabinet);
	}

	/// <summary>The studio's timing file for a MusicXML score played through four times (the catalogue's scores are one measure long): at 120 beats a minute,
	/// the measures one after the other on the given number of lines, their notes timed and placed.</summary>
	public static string TimingXml(string musicXml, int lines = 1)
	{
		XElement part = XDocument.Parse(musicXml).Root.Element("part");
		const float secondsPerBeat = 0.5f, width = 200;
		XElement timing = new XElement("score", new XAttribute("tempo", "120"), new XElement("parts", new XElement("score-part", new XAttribute("id", 1), new XAttribute("name", "Part 1"))));
		float time = 0, x = 0;
		int divisions = 1;
		string[] steps = { "C", "D", "E", "F", "G", "A", "B" };
		int[] semitones = { 0, 2, 4, 5, 7, 9, 11 };
		foreach (XElement measure in Enumerable.Repeat(part.Elements("measure"), 4).SelectMany(m => m))
		{
			divisions = (int?)measure.Element("attributes")?.Element("divisions") ?? divisions;
			XElement m = new XElement("measure");
			float begin = time, noteX = x;
			foreach (XElement note in measure.Elements("note"))
			{
				float seconds = (float)(int)note.Element("duration") / divisions * secondsPerBeat;
				if (note.Element("pitch") is XElement pitch)
				{
					string step = (string)pitch.Element("step");
					int octave = (int)pitch.Element("octave"), key = 12 * (octave + 1) + semitones[Array.IndexOf(steps, step)] - 21; // the app's key codes start at A0
					m.Add(new XElement("note", new XAttribute("timing", F(time)), new XAttribute("pos", F(noteX + 10))));
					m.Add(new XElement("visualNote", new XAttribute("part", 1), new XAttribute("staff", 1), new XAttribute("keyCode", key), new XAttribute("step", step),
						new XAttribute("octave", octave), new XAttribute("pos", F(noteX + 10)), new XAttribute("timing", F(time)), new XAttribute("duration", F(seconds)),
						new XAttribute("voice", 1), new XAttribute("tied", 0)));
				}
				time += seconds;
				noteX += 40;
			}
			m.Add(new XAttribute("begin", F(begin)), new XAttribute("end", F(time)), new XAttribute("beginX", F(x)), new XAttribute("width", F(width)));
			m.AddFirst(new XElement("attributes", new XAttribute("part", 1), new XAttribute("beats", 4), new XAttribute("beatType", 4)));
			timing.Add(m);
			x = timing.Elements("measure").Count() % (4 / lines) == 0 ? 0 : x + width; // a new line starts at the left
		}
		return timing.ToString();
	}

	private static XElement Term(string name, string english) => new XElement(name, new XElement("English", english));

	private static string F(float v) => v.ToString(CultureInfo.InvariantCulture);
}
