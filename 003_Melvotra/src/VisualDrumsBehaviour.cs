/*
 * Lights pieces of an on-screen drum kit in time with playback and can mark the current note in
 * the score. DisplayNote starts one coroutine per note. The coroutine maps the key code to a kit
 * piece, waits, raises that piece's counter in KeyStates, shows the piece, waits the adjusted
 * length, then lowers the counter and hides the piece once it reaches zero. Counting lets
 * overlapping notes keep a piece lit. The closed hi-hat is shown as an open hi-hat when the note
 * time falls inside a VisualInstrumentState interval. SetupVisualDrums must run before any note,
 * because it builds KeyStates. A hand mode stored in PlayerPrefs mirrors the kit horizontally.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class VisualDrumsBehaviour : MonoBehaviour
{
  private Vector2 PhoneOffset = new Vector2(10, -30);
  private const float PhoneHeight = 236;
  private float LandscapeScale = 0.75f;
  public float InstrumentHeight;

  public RectTransform MyRect;
  public RectTransform MyBackground;
  public Canvas VisualDrumsSettingsCanvas;
  public int DisplayMode = 0; // 0<-> by key code, 1<-> by keys
  public PScrollerBehaviour PScroller;
  public RectTransform VisualDrumsHighlighter;

  public CanvasScaler MenuCanvasScaler;

  public List<DefaultVisualInstrumentKeyBehaviour> Keys;
  public List<int> KeyStates;

  public GameObject OpenHiHat;

  public void SetupVisualDrums(int mode, CanvasScaler menuCanvasScaler, Canvas vdSettings, PScrollerBehaviour pScroller, RectTransform vdHighlighter, List<VisualInstrumentState> visualInstrumentStates)
  {
    DisplayMode = mode;

    MenuCanvasScaler = menuCanvasScaler;

    VisualDrumsSettingsCanvas = vdSettings;
    PScroller = pScroller;
    VisualDrumsHighlighter = vdHighlighter;
    VisualInstrumentStates = visualInstrumentStates;

    if (SETTINGS.PhoneMode)
    {
      // Phone mode uses a fixed height, a half-size background and a fixed offset.
      MyRect.sizeDelta = new Vector2(MyRect.sizeDelta.x, PhoneHeight);
      MyBackground.localScale = new Vector3(0.5f, 0.5f, 0.5f);
      MyBackground.anchoredPosition = PhoneOffset;
    }

    // One counter per key, all starting at zero; each key also receives its own index as its id.
    KeyStates = new List<int>();
    for (int i = 0; i < Keys.Count; i++)
    {
      Keys[i].SetKeyId(i);
      KeyStates.Add(0);
    }

    OpenHiHat.SetActive(false);

    ResetNotes();
    Debug.Log("VisualInstrumentStates.Count = " + VisualInstrumentStates.Count.ToString());
  }
  public List<VisualInstrumentState> VisualInstrumentStates;

  public void Stop()
  {
    if (gameObject == null || !gameObject.activeSelf)
      return;

    // Stopping the coroutines cancels every pending decrement, so ResetNotes must follow to clear
    // the counters and hide the keys.
    StopAllCoroutines();
    ResetNotes();
  }

  public void UpdateScale()
  {
    if (!SETTINGS.PhoneMode)
    {
      // Landscape uses 0.75. On desktop, the background height is capped at a third of the
      // reference height adjusted to the screen's aspect. Example: reference width 1920 on a
      // 1920x1080 screen gives 1080, a cap of 360; a 600-high background at 0.75 would be 450, so
      // the scale drops to 0.6.
      float _scale = Screen.width > Screen.height ? LandscapeScale : 1.0f;

      if (MyPlatform.EDITOR || MyPlatform.PC || MyPlatform.MAC)
      {
        float _adjustedRefH = ((float)Screen.height / ((float)Screen.width)) * MenuCanvasScaler.referenceResolution.x;

        if (_scale * MyBackground.sizeDelta.y > _adjustedRefH / 3.0f)
        {
          _scale = _adjustedRefH / 3.0f / MyBackground.sizeDelta.y;
        }
      }

      int _handSide = PlayerPrefs.GetInt("VisualDrumsHandMode", 0);
      // Any hand mode other than 0 negates the x scale, which mirrors the kit.
      MyBackground.localScale = new Vector3(_handSide == 0 ? _scale : -1 * _scale, _scale, 1);

      MyRect.sizeDelta = new Vector2(MyRect.sizeDelta.x, MyBackground.sizeDelta.y * MyBackground.localScale.y);
    }
  }

  public void ResetNotes()
  {
    for (int i = 0; i < KeyStates.Count; i++)
    {
      Keys[i].ResetKey();
      KeyStates[i] = 0;
    }

    if (VisualDrumsHighlighter != null)
      VisualDrumsHighlighter.gameObject.SetActive(false);

    int _handSide = PlayerPrefs.GetInt("VisualDrumsHandMode", 0);
    // Keeps the current magnitude of the x scale and reapplies only its sign from the hand mode,
    // so a changed setting takes effect on reset.
    float _absXScale = Mathf.Abs(MyBackground.localScale.x);
    MyBackground.localScale = new Vector3(_handSide == 0 ? _absXScale : -1 * _absXScale, MyBackground.localScale.y);
  }

  public void DisplayNote(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore)
  {
    if (!gameObject.activeSelf)
      return;

    StartCoroutine(DisplayNoteCoroutine(startingDelay, keyCode, displayTime, tied, part, staff, noteHead, alter, highlightInScore, posX, posY, measureHeight, noteTimeInScore));
  }

  private float AdjustVisualNoteLength(float displayTime, bool tied = false)
  {
    float _adjustedLen = 0;

    // Tied notes last 0.06 s longer than written. Other notes last max(displayTime - BlinkTime,
    // 0.4 * displayTime). Example: with a BlinkTime of 0.1, a 0.5 s note lasts max(0.4, 0.2) = 0.4
    // s.
    if (tied)
    {
      _adjustedLen = displayTime + 0.06f;
    }
    else
    {
      float _one = displayTime - VisualInstrumentsManagerBehaviour.BlinkTime;
      float _two = 0.4f * displayTime;
      _adjustedLen = Mathf.Max(_one, _two);
    }

    return _adjustedLen;
  }

  private int GetKeyId(int keyCode, string noteHead)
  {
    // Codes 56 and 51 also depend on the notehead: on 56, a notehead containing "diamond" selects
    // 9; on 51, any non-empty notehead selects 8.
    if (keyCode == 41)
      return 10; // crach high
    else if (keyCode == 58)
      return 0; // hihat closed
    else if (keyCode == 60)
      return 1; // ride cymbal
    else if (keyCode == 56)
    {
      if (!string.IsNullOrEmpty(noteHead) && noteHead.Contains("diamond"))
        return 9; //snare side (rimshot)
      else
        return 2; // snare center 

    }
    else if (keyCode == 51)
    {
      if (string.IsNullOrEmpty(noteHead))
        return 3; //rack right
      else
        return 8; // rack right - rimshot
    }
    else if (keyCode == 55)
      return 4; //rack left
    else if (keyCode == 53)
      return 5; //floor right
    else if (keyCode == 48)
      return 6; //floor left
    else if (keyCode == 44)
      return 7; // kick

    // An unknown code returns int.MaxValue, which fails the Keys.Count check in the coroutine and
    // logs an error instead of indexing.
    return int.MaxValue;
  }

  private IEnumerator DisplayNoteCoroutine(float startingDelay, int keyCode, float displayTime, bool tied, int part, int staff, string noteHead, int alter, bool highlightInScore, float posX, float posY, float measureHeight, float noteTimeInScore)
  {
    int _keyId = GetKeyId(keyCode, noteHead);

    if (Keys.Count > _keyId)
    {
      yield return new WaitForSeconds(startingDelay);

      KeyStates[_keyId]++;

      UpdateNote(_keyId, alter, noteTimeInScore);

      if (highlightInScore)
      {
        VisualDrumsHighlighter.gameObject.SetActive(true);

        if (!StudioInitializerBehaviour.PPagingOn)
        {
          VisualDrumsHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight);
          VisualDrumsHighlighter.localPosition = new Vector3(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY, 0);
        }
        else
        {
          // In paged mode the highlighter is scaled by the page zoom, and its position goes
          // through the cursor's translation into page coordinates.
          VisualDrumsHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, measureHeight) * PScroller.CurPage.ContainerScale;
          VisualDrumsHighlighter.anchoredPosition = PScroller.PCursor.GetComponent<PCursorBehaviour>().TranslateCursorAnchoredPosToPages(new Vector2(posX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, posY));
        }
      }

      float _displayTime = AdjustVisualNoteLength(displayTime, tied);

      yield return new WaitForSeconds(_displayTime);

      KeyStates[_keyId]--;

      // The end time is passed so the open hi-hat check applies to the moment the note ends.
      UpdateNote(_keyId, alter, noteTimeInScore + displayTime);
      VisualDrumsHighlighter.gameObject.SetActive(false);
    }
    else
      Debug.LogError("CANNOT DISPLAY DRUM NOTE WITH KEY CODE " + keyCode.ToString());
  }

  private void UpdateNote(int keyId, int alter, float noteTimeInScore)
  {
    if (Keys[keyId] != null)
    {
      bool _openHiHatOn = false;
      for (int i = 0; i < VisualInstrumentStates.Count; i++)
      {
        // The interval check is strict at both ends, so a time exactly on TimeStart or TimeEnd
        // does not count as open.
        if (noteTimeInScore > VisualInstrumentStates[i].TimeStart && noteTimeInScore < VisualInstrumentStates[i].TimeEnd)
        {
          _openHiHatOn = true;
        }
      }

      // The open hi-hat object changes only while the key is still sounding.
      if (KeyStates[keyId] > 0)
        OpenHiHat.SetActive(_openHiHatOn);

      // Key 0 is drawn with Keys[11] when the hi-hat is open, so Keys must hold at least twelve
      // entries; both are hidden once the counter reaches zero.
      if (keyId == 0)
      {
        if (KeyStates[keyId] > 0)
        {
          if (_openHiHatOn)
            Keys[11].Display();
          else
            Keys[0].Display();
        }
        else
        {
          Keys[0].Hide();
          Keys[11].Hide();
        }
      }
      else
      {
        if (KeyStates[keyId] > 0)
          Keys[keyId].Display();
        else
          Keys[keyId].Hide();
      }
    }
    else
      Debug.LogError("Cannot find Keys[" + keyId.ToString());
  }

  public void OpenSettings()
  {
    // The settings popup opens only while the studio player is not playing.
    if (!SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
      BasicObjects.Instance.PopupInitializer.OpenPopup(VisualDrumsSettingsCanvas);
  }
}
