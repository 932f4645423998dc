/*
 * Runs the wait-mode practice screen. Start needs a current score, or it returns to the studio
 * scene. It then lays out the score line images in StageContainer and parses the timing XML into a
 * Partition. From that it builds the NoteRecognizer's event sequence and, alongside it,
 * WaitModeMap with one screen position per event. Indicators are created only after that map
 * exists. A button toggles recognition. While it runs, Update polls the recognizer every frame and
 * passes each result to the tuner. It also moves the cursor to the expected note, scrolls the
 * stage and colours the note indicators. Leaving the scene stops recognition first.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Model.Studio;
using Melvotra.Framework;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Net.NetworkInformation;
using UnityEngine.UIElements;
using System;
using Newtonsoft.Json.Converters;
using Melvotra.ScorePlayer.Tuner;

namespace Melvotra.ScorePlayer.WaitMode
{
    using Debug = UnityEngine.Debug;

  public class WaitModeControllerBehaviour : MonoBehaviour
  {
    public TMP_Text TitleText = null;
    public TMP_Text ButtonLabel = null;
    public TMP_Text ExpectedNote = null;
    public TMP_Text ExpectedOctave = null;
    public TunerBehaviour Tuner = null;

    public StudioDataHolderBehaviour StudioDataHolder;

    public Score CurrentScore = null;
    public InstrumentInfo.InstrumentID InstrumentId;

    public RectTransform ScoreLinePrefab;
    public List<RectTransform> ScoreLines = new List<RectTransform>();

    public RectTransform Stage;
    public RectTransform StageContainer;

    public List<WaitModeNoteData> WaitModeMap = new List<WaitModeNoteData>();

    /// <summary>
    /// Only this many line images are created, though every line's height still counts toward the
    /// stage height.
    /// </summary>
    private const int MaxNumberOfScoreLines = 25;

    public RectTransform NoteVisualIndicatorPrefab;
    public List<RectTransform> VisualNoteInticators = new List<RectTransform>();

    /// <summary>
    /// The order matters: SetupNoteRecognizer fills WaitModeMap, which SetupNoteIndicators then
    /// reads.
    /// </summary>
    void Start()
    {
      if (StudioDataHolderBehaviour.Instance.CurrentScore == null)
      {
        SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.StudioPhoneNew : SCENE_NAMES.Studio).ToString(CultureInfo.InvariantCulture));
        return;
      }
      CurrentScore = StudioDataHolder.CurrentScore;
      SetupTopPanel();
      SetupScoreLines();
      SetupNoteRecognizer();
      SetupNoteIndicators();
    }

    private void SetupNoteIndicators()
    {
      for (int i = 0; i < WaitModeMap.Count; ++i)
      {
        var indicator = Instantiate(NoteVisualIndicatorPrefab, StageContainer);
        // Each label is raised by a tenth of its measure height above the note's position.
        indicator.anchoredPosition = new Vector2(WaitModeMap[i].Position.x, WaitModeMap[i].Position.y + WaitModeMap[i].Height * 0.1f);
        var name = TunerBehaviour.GetDebugNoteName(WaitModeMap[i].KeyCode, 1);
        indicator.GetComponentInChildren<TMP_Text>().text = name;
        VisualNoteInticators.Add(indicator);
      }
    }

    private void SetupTopPanel()
    {
      TitleText.text = CurrentScore.Name.Get();
    }

    private void SetupScoreLines()
    {
      // This keeps a running offset so each line sits directly below the one before. With heights
      // 100 and 120, the lines go at y 0 and -100, and the stage becomes 220 tall.
      float scoreLineHeight = 0;
      for (int i = 0; i < CurrentScore.ScoreLines.Count; i++)
      {
        if (i < MaxNumberOfScoreLines)
        {
          RectTransform scoreLine = Instantiate(ScoreLinePrefab, StageContainer);
          scoreLine.GetComponent<RawImage>().texture = ProductDownloaderBehaviour.Instance.LoadLocalTexture2D(CurrentScore.ScoreLines[i]);
          scoreLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CurrentScore.ScoreOnScreenWidth);
          scoreLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CurrentScore.ScoreOnScreenHeight[i]);
          scoreLine.anchoredPosition = new Vector2(0, -scoreLineHeight);
        }
        scoreLineHeight += CurrentScore.ScoreOnScreenHeight[i];
      }
      StageContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scoreLineHeight);
    }

    private void SetupNoteRecognizer()
    {
      // The first sub-instrument id is used if there is one, otherwise 0.
      int subInstrumentId =
        StudioDataHolder.SubInstrumentIds != null && StudioDataHolder.SubInstrumentIds.Count > 0
          ? StudioDataHolder.SubInstrumentIds[0]
          : 0;
      Debug.Log("SetupNoteRecognizer instrument " + InstrumentInfo.GetAudioRecognitionInstumentIDfromMelvotraInstrumentId(StudioDataHolder.InstrumentId, subInstrumentId));
      InstrumentId = InstrumentInfo.GetAudioRecognitionInstumentIDfromMelvotraInstrumentId(StudioDataHolder.InstrumentId, subInstrumentId);
      NoteRecognizer = new NoteRecognizer(InstrumentId);

      // The partition is kept in MyPartition, and its note order sets the event order the
      // recognizer reports indices against.
      MyPartition = XMLParser.GetPartitionWithXMLData(CurrentScore.TimingXML, CurrentScore.ScoreParts, CurrentScore.NumberOfBeatsPerMeasure, StudioDataHolder.InstrumentId);
      NoteRecognizer.SetScoreEventSequence(GetEventSequence(MyPartition));
    }

    private EventSequence GetEventSequence(Partition partition)
    {
      EventSequence eventSequence = new EventSequence();
      WaitModeMap.Clear();
      // Holds the key code of the last note if that note was tied, otherwise -1.
      int tiedNote = -1;
      for (var measureIndex = 0; measureIndex < partition.Measures.Count; measureIndex++)
      {
        for (var noteIndex = 0; noteIndex < partition.Measures[measureIndex].SelectedVisualNotes.Count; noteIndex++)
        {
          var visualNote = partition.Measures[measureIndex].SelectedVisualNotes[noteIndex];
          // For piano, only notes on staff 1 are kept.
          if (StudioDataHolder.InstrumentId == InstrumentDataConverter.PianoID && partition.Measures[measureIndex].SelectedVisualNotes[noteIndex].Staff > 1) continue;

          var tied = visualNote.Tied;
          // A note with the same key code as a tied predecessor replaces the last event with one
          // that keeps the old start and adds the durations: 1 plus 0.5 gives 1.5. No map entry is
          // added, so WaitModeMap indices stay in step with event indices.
          if (tiedNote != -1 && tiedNote == visualNote.KeyCode)
          {
            //skip creating a new event and extend the duration of the previous one instead
            Debug.Log("FOUND TIED NOTE");
            // A tie chain continues while each merged note is itself tied.
            tiedNote = tied ? visualNote.KeyCode : -1;
            EventSequence.Event eventDetails = new EventSequence.Event
            {
              Type = EventSequence.EventType.Note,
              Pitch = InstrumentInfo.ConvertMelvotraKeyCodeToNoteNumberInWrittenPitch(visualNote.KeyCode),
              StartTime = eventSequence.Events[eventSequence.Events.Count - 1].StartTime,
              Duration = eventSequence.Events[eventSequence.Events.Count - 1].Duration + visualNote.Duration
            };
            eventSequence.Events.RemoveAt(eventSequence.Events.Count - 1);
            eventSequence.Events.Add(eventDetails);
          }
          else
          {
            Debug.Log("WaitModeMap " + visualNote.KeyCode.ToString() + ", X: " + visualNote.PosX.ToString() + ", name: " + TunerBehaviour.GetDebugNoteName(visualNote.KeyCode, 1) + TunerBehaviour.GetDebugNoteOctave(visualNote.KeyCode));
            tiedNote = tied ? visualNote.KeyCode : -1;
            EventSequence.Event eventDetails = new EventSequence.Event
            {
              Type = EventSequence.EventType.Note,
              Pitch = InstrumentInfo.ConvertMelvotraKeyCodeToNoteNumberInWrittenPitch(visualNote.KeyCode),
              StartTime = visualNote.Timing,
              Duration = visualNote.Duration
            };
            eventSequence.Events.Add(eventDetails);
            // The map entry takes the note's x but the measure's y and height, so the cursor spans
            // the whole measure.
            WaitModeMap.Add(new WaitModeNoteData(new Vector2(visualNote.PosX, partition.Measures[measureIndex].PosY), partition.Measures[measureIndex].Height, visualNote.KeyCode));
          }
        }
      }

      Debug.Log(eventSequence.SerializeToString());

      return eventSequence;
    }

    #region ANALYSIS
    private NoteRecognizer NoteRecognizer;
    private bool NoteAnalysisRunning = false;

    public Partition MyPartition;

    public void OnStartStopAnalysisClick()
    {
      Debug.Log("OnStartStopAnalysisClick");
      if (!NoteAnalysisRunning)
      {
        StartAnalysis();
      }
      else
      {
        StopAnalysis();
      }
    }

    void StartAnalysis()
    {
      // The running flag takes the reported success, so Update polls only after a successful
      // start. The cursor moves to the first map entry, which must exist.
      NoteRecognizer.Start((success) =>
      {
        NoteAnalysisRunning = success;
        ButtonLabel.text = "Stop Analysis";
        SetCursorToPosition(WaitModeMap[0]);
        SetExpectecdNote(WaitModeMap[0]);
      });
    }

    void StopAnalysis()
    {
      NoteAnalysisRunning = false;
      NoteRecognizer.Stop();
      ButtonLabel.text = "Start Analysis";
    }

    public NoteRecognizer.AnalysisResult GetLastResult(out bool receivedInput_out, out uint overflowCount_out)
    {
      NoteRecognizer.AnalysisResult result;
      bool receivedInput;
      uint overflowCount;
      NoteRecognizer.GetLastResult(out result, out receivedInput, out overflowCount);
      receivedInput_out = receivedInput;
      overflowCount_out = overflowCount;
      return result;
    }

    public RectTransform Cursor;

    public void SetCursorToPosition(WaitModeNoteData noteData, bool alignToPageTop = true)
    {
      Cursor.anchoredPosition = new Vector2(noteData.Position.x, noteData.Position.y);
      Cursor.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, noteData.Height);
      if (alignToPageTop)
      {
        // The stage is shifted by its height minus the cursor's top edge. With a height of 2000,
        // cursor y 500 and cursor height 100, the shift is 1400.
        float containerShift = StageContainer.rect.height - (Cursor.anchoredPosition.y + Cursor.rect.height);
        StageContainer.anchoredPosition = new Vector2(0, containerShift);
      }
    }

    public void ProcessAnalysisResult(NoteRecognizer.AnalysisResult analysisResult, bool receivedInput, uint overflowCount)
    {
      if (analysisResult.noteDetected)
      {
        // The tuner is updated only when a note was detected. The concert-pitch note number is
        // converted to a key code for the caption.
        Tuner.SetData(new TunerData(analysisResult.nearestNoteString, InstrumentInfo.ConvertNoteNumberInConcertPitchToMelvotraKeyCode(analysisResult.nearestNoteNumber, InstrumentId), (float)analysisResult.deviationFromNearestNote), 1);
      }

      // newEventIndex is preferred while it is inside the map, else eventIndex is used. If both
      // are past the end, the end-of-score branch runs.
      int newCursorIndex = analysisResult.newEventIndex < WaitModeMap.Count ? analysisResult.newEventIndex : analysisResult.eventIndex;
      if (newCursorIndex < WaitModeMap.Count)
      {
        SetCursorToPosition(WaitModeMap[newCursorIndex]);
        SetExpectecdNote(WaitModeMap[newCursorIndex]);

        // The heard note is taken from concert to written pitch and then to a key code, so it can
        // be compared with the expected note's key code.
        int keyCode = InstrumentInfo.ConvertNoteNumberInWrittenPitchToMelvotraKeyCode(
            InstrumentInfo.ConvertNoteNumberFromConcertToWrittenPitch(
                analysisResult.nearestNoteNumber, 
                InstrumentId
                )
            );
        
        UpdateNoteIndicators(newCursorIndex, WaitModeMap[newCursorIndex].KeyCode == keyCode);
      }
      else
      {
        // at the end of music
        Debug.Log("TODO: End of score");
      }
    }

    private void UpdateNoteIndicators(int index, bool isCorrect = false)
    {
      for (int i = 0; i < VisualNoteInticators.Count; ++i)
      {
        // Indicators before the current index are hidden. The current one is coloured green or
        // pink by correctness, and later ones are shown with their existing colour.
        if (i >= index) {
          VisualNoteInticators[i].gameObject.SetActive(true);
          if (i == index)
          {
            VisualNoteInticators[i].GetComponent<RawImage>().color = isCorrect ? SETTINGS.MelvotraPhoneGreen : SETTINGS.RedesignMelvotraPink;
          }
        }
        else
        {
          VisualNoteInticators[i].gameObject.SetActive(false);
        }
      }
    }

    public void SetExpectecdNote(WaitModeNoteData note)
    {
      ExpectedNote.text = TunerBehaviour.GetDebugNoteName(note.KeyCode, 1);
      ExpectedOctave.text = TunerBehaviour.GetDebugNoteOctave(note.KeyCode).ToString();
    }

    public void OnTunerClick()
    {
      if (NoteAnalysisRunning)
      {
        // Toggling here stops the recognizer before the scene is unloaded.
        OnStartStopAnalysisClick();
      }
      SceneManager.LoadScene(SCENE_NAMES.Tuner.ToString(CultureInfo.InvariantCulture));
    }

    public void OnBackClick()
    {
      if (NoteAnalysisRunning)
      {
        OnStartStopAnalysisClick();
      }
      SceneManager.LoadScene((SETTINGS.PhoneMode ? SCENE_NAMES.StudioPhoneNew : SCENE_NAMES.Studio).ToString(CultureInfo.InvariantCulture));
    }

    private void Update()
    {
      // This polls once per frame, only while analysis is running.
      if (NoteAnalysisRunning)
      {
        var analysisResult = GetLastResult(out bool receivedInput, out uint overflowCount);
        ProcessAnalysisResult(analysisResult, receivedInput, overflowCount);
      }
    }
    #endregion ANALYSIS
  }
  /// <summary>
  /// Pairs a wait-mode event with its cursor position: the note's x, its measure's y and height,
  /// and the expected key code.
  /// </summary>
  public class WaitModeNoteData
  {
    public Vector2 Position;
    public float Height;
    public int KeyCode;

    public WaitModeNoteData(Vector2 position, float height, int keyCode)
    {
      Position = position;
      Height = height;
      KeyCode = keyCode;
    }
  }
}
