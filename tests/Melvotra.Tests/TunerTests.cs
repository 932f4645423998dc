using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melvotra.Framework;
using Melvotra.ScorePlayer.Tuner;
using Melvotra.ScorePlayer.WaitMode;
using UnityEngine;
using UnityEngine.UI;
using WebService;
using Xunit;
using static MelvotraRun;
using static StoredScores;

// The tuner and wait mode hearing the microphone: a WAV file made here, named by MELVOTRA_MICROPHONE.
public class TunerTests
{
	[Fact]
	public void TheTunerShowsTheNoteTheMicrophoneHearsAndHowFarItIsFromTheReference() => FreshApp.Run(GetType(), nameof(Tuner));

	[Fact]
	public void WithTheMicrophoneRefusedTheTunerClosesAndAsksForIt() => FreshApp.Run(GetType(), nameof(TunerDenied));

	[Fact]
	public void WaitModeFollowsTheScoreAsItsNotesArePlayedAndWaitsOnAWrongNote() => FreshApp.Run(GetType(), nameof(WaitMode));

	// My Scores' tuner button; the microphone plays A4 in tune, then 47.5 cents sharp (nearly a quarter-tone), looping.
	private static void Tuner()
	{
		using MelvotraRun run = new MelvotraRun();
		using Microphone mic = new Microphone(run, (440, 6), (440 * Math.Pow(2, 47.5 / 1200), 6));
		StartInShop(run);
		BasicObjects.Instance.ScreenManager.Scores.OnTunerClick();
		TunerControllerBehaviour panel = BasicObjects.Instance.ScreenManager.TunerPanel;
		TunerBehaviour gauge = panel.Tuner;
		// The lines lit right of the centre (sharp) and left of it (flat), as many as the deviation's cents.
		int Sharp() => gauge.ScaleLines.Skip(1).Take(50).Count(l => l.color != SETTINGS.RedesignBlack);
		int Flat() => gauge.ScaleLines.Skip(51).Count(l => l.color != SETTINGS.RedesignBlack);
		string a4 = $"A<size={gauge.OctaveFontSize}><size={gauge.SpaceFontSize}> </size>4</size>";

		// In tune: A in octave 4, green, no line lit.
		Until(run, () => gauge.NearestNote.text == a4 && gauge.NearestNote.color == SETTINGS.RedesignGreen && Sharp() == 0 && Flat() == 0, 15);
		Assert.False(gauge.PlayANoteGO.activeSelf);

		// 47.5 cents sharp: still A4, red, 47 lines lit on the sharp side.
		Until(run, () => Sharp() == 47, 15);
		Assert.Equal((a4, SETTINGS.RedesignRed, 0), (gauge.NearestNote.text, gauge.NearestNote.color, Flat()));

		// Reference 441 Hz: the same tone is 3.9 cents less sharp.
		panel.OnTuningReferenceAdjustmentClick(true);
		Assert.Equal("441 HZ", panel.ReferenceTuningText.text);
		Until(run, () => Sharp() == 43, 15);
		NoExceptions(run);
	}

	// Rule: with the microphone refused, the tuner closes and the permission popup asks for it.
	private static void TunerDenied()
	{
		using MelvotraRun run = new MelvotraRun();
		using Microphone mic = new Microphone("denied");
		StartInShop(run);
		BasicObjects.Instance.ScreenManager.Scores.OnTunerClick();
		UniversalPopupBehaviour popup = BasicObjects.Instance.ScreenManager.UniversalPopup;
		Until(run, () => popup.IsOpened, 10);
		TunerControllerBehaviour panel = BasicObjects.Instance.ScreenManager.TunerPanel;
		Assert.False(panel.IsOpened || panel.ShouldProcessAnalysis);
		Assert.Equal(((dynamic)typeof(ShopBehaviour).Assembly.GetType("VOCABULARY").GetField("MicorphoneAccessRequired").GetValue(null)).Get(), popup.Title.text);
		NoExceptions(run);
	}

	// The studio's wait mode button on Ode to Joy, then (back in the studio, from it to the shop) on Minuet in G, both owned by Ann and downloaded from My Scores,
	// both starting E4 E4 F4 G4, their parts as the catalogue marks them; the microphone plays E4, E4, F4 with short rests, then a wrong C5, looping.
	private static void WaitMode()
	{
		using MelvotraRun run = new MelvotraRun();
		using Microphone mic = new Microphone(run, (0, 0.4), (329.63, 0.5), (0, 0.4), (329.63, 0.5), (0, 0.4), (349.23, 0.5), (0, 0.4), (523.25, 3));
		SignIn(run, new Account { Id = 77, Email = "ann@example.com", Name = "Ann", InstrumentId = 42, LevelId = 1, Created = Store.Now }, s =>
		{
			OwnScore(s, "ann@example.com", 76489);
			OwnScore(s, "ann@example.com", 80101);
		});
		StartInShop(run);
		foreach (int song in new[] { 76489, 80101 })
		{
			DownloadScore(run, song);
			BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(song);
			InStudio(run);
			UnityEngine.Object.FindObjectOfType<StudioMenuBehaviour>().transform.Find(nameof(SCENE_NAMES.WaitMode)).GetComponent<Button>().onClick.Invoke();
			WaitModeControllerBehaviour wait = null;
			Until(run, () => (wait = UnityEngine.Object.FindObjectOfType<WaitModeControllerBehaviour>()) != null && wait.VisualNoteInticators.Count > 0);
			Assert.Equal(song * 10, wait.CurrentScore.ScoreId);
			Assert.Equal(new[] { 43, 43, 44, 46 }, wait.WaitModeMap.Take(4).Select(n => n.KeyCode)); // E4 E4 F4 G4 as key codes from A0

			// Start: the cursor is on the first note and moves one note on each note played, in order.
			wait.OnStartStopAnalysisClick();
			int At() => wait.WaitModeMap.FindIndex(n => n.Position == wait.Cursor.anchoredPosition);
			List<int> seen = new List<int>();
			Until(run, () => { if (seen.LastOrDefault(-1) != At()) seen.Add(At()); return At() == 3; }, 20);
			Assert.Equal(new[] { 0, 1, 2, 3 }, seen);
			Assert.Equal(("G", "4"), (wait.ExpectedNote.text, wait.ExpectedOctave.text));

			// The wrong note (C5) is heard, shown on the tuner's gauge, the cursor stays on G4 and its marker turns pink.
			Until(run, () => wait.Tuner.NearestNote.text == $"C<size={wait.Tuner.OctaveFontSize}><size={wait.Tuner.SpaceFontSize}> </size>5</size>", 15);
			run.RunFor(1);
			Assert.Equal(3, At());
			Assert.Equal(SETTINGS.RedesignMelvotraPink, wait.VisualNoteInticators[3].GetComponent<RawImage>().color);

			// The second's tuner button: the Tuner scene's tuner listens and shows the note played (C5) with its cents (in tune: green, no line lit).
			if (song == 80101)
			{
				wait.OnTunerClick();
				TunerControllerBehaviour tuner = null;
				Until(run, () => (tuner = UnityEngine.Object.FindObjectOfType<TunerControllerBehaviour>()) != null && tuner.ShouldProcessAnalysis, 10);
				Until(run, () => tuner.Tuner.NearestNote.text == $"C<size={tuner.Tuner.OctaveFontSize}><size={tuner.Tuner.SpaceFontSize}> </size>5</size>"
					&& tuner.Tuner.NearestNote.color == SETTINGS.RedesignGreen && tuner.Tuner.ScaleLines.Skip(1).All(l => l.color == SETTINGS.RedesignBlack), 15);
				break;
			}

			// Back: the studio, and from it the shop.
			wait.OnBackClick();
			InStudio(run);
			UnityEngine.Object.FindObjectOfType<StudioInitializerBehaviour>().OnReturnToShopButtonClick();
			Until(run, () => run.ShopIsUp && run.Log.Last(l => l.StartsWith("Scene loaded: ")) == "Scene loaded: ShopRedesign", 40);
			run.RunFor(1);
		}
		NoExceptions(run);
	}

	/// <summary>Runs until a studio scene is the last one loaded and its player is up.</summary>
	private static void InStudio(MelvotraRun run)
	{
		Until(run, () => StudioPlayerBehaviour.Instance != null && run.Log.Last(l => l.StartsWith("Scene loaded: ")).StartsWith("Scene loaded: Studio"), 40);
		run.RunFor(2);
	}

	/// <summary>The microphone of the native audio stand-in for one run (MELVOTRA_MICROPHONE).</summary>
	private sealed class Microphone : IDisposable
	{
		/// <summary>The native library reads the process environment, which Environment.SetEnvironmentVariable does not change on Linux.</summary>
		public Microphone(string setting) => setenv("MELVOTRA_MICROPHONE", setting, 1);

		/// <summary>A 16-bit mono WAV file of sine tones (frequency 0: silence), each for its seconds.</summary>
		public Microphone(MelvotraRun run, params (double hz, double seconds)[] tones) : this(Wav(Path.Combine(run.Root, "microphone.wav"), tones)) { }

		private static string Wav(string path, (double hz, double seconds)[] tones)
		{
			const int rate = 44100;
			short[] samples = tones.SelectMany(t => Enumerable.Range(0, (int)(t.seconds * rate)).Select(i => (short)(12000 * Math.Sin(2 * Math.PI * t.hz * i / rate)))).ToArray();
			using BinaryWriter w = new BinaryWriter(File.Create(path));
			w.Write("RIFF"u8); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
			w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(samples.Length * 2);
			foreach (short s in samples) w.Write(s);
			return path;
		}

		public void Dispose() => unsetenv("MELVOTRA_MICROPHONE");

		[System.Runtime.InteropServices.DllImport("libc")] private static extern int setenv(string name, string value, int overwrite);
		[System.Runtime.InteropServices.DllImport("libc")] private static extern int unsetenv(string name);
	}
}
