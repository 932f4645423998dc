/*
 * Drives a tuner display: a note caption and a horizontal scale of coloured tick lines. SetData
 * gets a note key code and a deviation, then sets the caption and lights the ticks. Reset clears
 * both. UpdateScaleVisual lays out the ticks and their labels from the Scale rect. It runs from
 * the context menu. The ScaleLines list is read by index up to 2 * LinesPerSide, so it needs at
 * least 101 entries. Index 0 is the centre tick, 1..50 run to the right and 51..100 run to the
 * left.
 */
using System;
using System.Collections.Generic;
using Melvotra.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Tuner
{
  public class TunerBehaviour : MonoBehaviour
  {
    public RectTransform Scale;
    public TMP_Text NearestNote;
    public GameObject PlayANoteGO;
    public List<Image> ScaleLines;
    public List<TMP_Text> ScaleTexts;

    private Color GoodTuning;
    private Color BadTuning;
    private Color NoTuning;

    [Range(1f, 15f)]
    public int DeviationLimit = 5;
    public int OctaveFontSize = 32;
    public int SpaceFontSize = 12;

    /// <summary>
    /// Nothing in this class assigns this, so it stays 0, which makes ScaleLines[0] the full-height
    /// centre tick.
    /// </summary>
    private int MidLineIndex;
    /// <summary>
    /// These are the indices of the taller ticks: 10..50 on the right side and 60..100 on the left.
    /// In that order they also give the anchor ticks for ScaleTexts[1..10].
    /// </summary>
    private List<int> BigLineIndexes = new List<int> { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

    [Range(0f, 1f)]
    public float BigLineScale = 0.84375f;
    [Range(0f, 1f)]
    public float SmallLineScale = 0.65625f;

    private float BigLineIndicatorOffset = 0.1554f;
    private float MidLineIndicatorOffset = 0.04664273f;
    private float MidLineWidthKoef = 0.00547412f;
    private float BigLineWidthKoef = 0.00464075f;
    private float SmallLineWidthKoef = 0.00232038f;

    [Range(-25f, 25f)]
    public float ScaleTextsOffset = -5f;

    /// <summary>
    /// This is the number of ticks on each side of the centre, so the whole scale uses 2 * 50 + 1 =
    /// 101 lines.
    /// </summary>
    private const int LinesPerSide = 50;

    /// <summary>
    /// Maps a pitch class (keyCode % 12) to a column of VisualGuitarBehaviour.AllKeyTexts.
    /// </summary>
    private static readonly int[] KeyTextIndexes = { 0, 4, 3, 5, 8, 7, 11, 10, 12, 15, 14, 1 };

    private void Awake()
    {
      NoTuning = SETTINGS.RedesignBlack;
      GoodTuning = SETTINGS.RedesignGreen;
      BadTuning = SETTINGS.RedesignRed;
    }

    public void SetData(TunerData tunerData, int captionMode)
    {
      string noteName = GetDebugNoteName(tunerData.KeyCode, captionMode);
      string noteOctave = GetDebugNoteOctave(tunerData.KeyCode).ToString();
      // The strict comparison matters: with DeviationLimit 5, a deviation of 4.9 shows the good
      // colour, but 5 or -5 shows the bad colour.
      Color selectedColor = Mathf.Abs(tunerData.Deviation) < DeviationLimit ? GoodTuning : BadTuning;
      SetNearestNote(noteName, noteOctave, selectedColor);
      SetDeviation(tunerData.Deviation, selectedColor);
    }

    public void Reset()
    {
      SetNearestNote("", "", NoTuning);
      SetDeviation(0f, NoTuning);
    }

    private void SetNearestNote(string noteName, string noteOctave, Color selectedColor)
    {
      // The octave is wrapped in OctaveFontSize, and the separating space is set in a nested
      // SpaceFontSize, so the gap can be sized apart from the digits.
      NearestNote.text = $"{noteName}<size={OctaveFontSize}><size={SpaceFontSize}> </size>{noteOctave}</size>";
      NearestNote.color = selectedColor;
      // The prompt object shows only when there is no note name, as after Reset.
      PlayANoteGO.SetActive(noteName == "");
    }

    public static int GetDebugNoteOctave(int keyCode)
    {
      if (keyCode < 3) return 0;
      // Octave 1 starts at key code 3, and the result is capped at 8. For example, 14 gives (11 /
      // 12) + 1 = 1, 15 gives 2, and 200 gives 8.
      return Math.Min((keyCode - 3) / 12 + 1, 8);
    }

    public static string GetDebugNoteName(int keyCode, int captionMode)
    {
      // A negative key code gives a negative remainder here, and the check below then returns an
      // empty name.
      int noteInOctave = keyCode % 12;
      string noteName = "";
      if (noteInOctave >= 0)
      {
        noteName = VisualGuitarBehaviour.AllKeyTexts[captionMode][KeyTextIndexes[noteInOctave]];
      }
      if (noteName.Length > 1)
      {
        // The first character is kept as it is and the rest is lowercased, so "XYZ" becomes "Xyz".
        noteName = noteName.Substring(0, 1) + noteName.Substring(1).ToLower();
      }
      return noteName;
    }

    [ContextMenu("UpdateScaleVisual")]
    public void UpdateScaleVisual()
    {
      float scaleWidth = Scale.rect.width;
      float scaleHeight = Scale.rect.height;
      // Half the width is split across 50 ticks, so a 1000-wide scale puts ticks 10 units apart.
      float lineSpacing = scaleWidth / 2f / LinesPerSide;

      for (int i = 0; i < ScaleLines.Count; i++)
      {
        float lineHeight;
        float lineWidth;
        if (i == MidLineIndex)
        {
          lineHeight = scaleHeight;
          lineWidth = scaleWidth * MidLineWidthKoef;
        }
        else if (BigLineIndexes.Contains(i))
        {
          lineHeight = scaleHeight * BigLineScale;
          lineWidth = scaleWidth * BigLineWidthKoef;
        }
        else
        {
          lineHeight = scaleHeight * SmallLineScale;
          lineWidth = scaleWidth * SmallLineWidthKoef;
        }

        RectTransform lineTransform = TransformUtils.GetRectTransform(ScaleLines[i]);
        lineTransform.sizeDelta = new Vector2(lineWidth, lineHeight);
        // Right-side index i sits at +spacing * i. Left-side index i sits at spacing * (50 - i).
        // With spacing 10, index 30 lands at 300 and index 60 lands at -100.
        float posX = i <= LinesPerSide ? lineSpacing * i : lineSpacing * (LinesPerSide - i);
        lineTransform.anchoredPosition = new Vector2(posX, 0f);
      }

      // ScaleTexts[0] sits above the centre tick. Each later text sits below the big tick
      // BigLineIndexes[i - 1], shifted sideways by ScaleTextsOffset. This allows at most 11 texts.
      TransformUtils.GetRectTransform(ScaleTexts[0]).anchoredPosition = new Vector2(0f, scaleHeight * MidLineIndicatorOffset);
      for (int i = 1; i < ScaleTexts.Count; i++)
      {
        float lineX = TransformUtils.GetRectTransform(ScaleLines[BigLineIndexes[i - 1]]).anchoredPosition.x;
        TransformUtils.GetRectTransform(ScaleTexts[i]).anchoredPosition = new Vector2(lineX + ScaleTextsOffset, -scaleHeight * BigLineIndicatorOffset);
      }
    }

    private void SetDeviation(float deviation, Color selectedColor)
    {
      // The centre tick always takes the state colour, even when the deviation is 0.
      ScaleLines[0].color = selectedColor;
      // A positive deviation lights right ticks with i < deviation, so 12.5 lights ticks 1..12.
      // The left side is cleared first so no ticks stay lit from an earlier reading.
      if (deviation > 0f)
      {
        for (int i = LinesPerSide + 1; i <= 2 * LinesPerSide; i++)
        {
          ScaleLines[i].color = NoTuning;
        }
        for (int i = 1; i <= LinesPerSide; i++)
        {
          ScaleLines[i].color = i < deviation ? selectedColor : NoTuning;
        }
        return;
      }

      for (int i = 1; i <= LinesPerSide; i++)
      {
        ScaleLines[i].color = NoTuning;
      }
      for (int i = LinesPerSide + 1; i <= 2 * LinesPerSide; i++)
      {
        // A zero or negative deviation lights left ticks with i - 50 < -deviation, so -3 lights 51
        // and 52. Zero lights none.
        ScaleLines[i].color = i - LinesPerSide < -deviation ? selectedColor : NoTuning;
      }
    }
  }

  /// <summary>
  /// Holds one tuner reading. SetData reads only KeyCode and Deviation.
  /// </summary>
  public class TunerData
  {
    public string NearestNoteName;
    public int KeyCode;
    public float Deviation;

    public TunerData(string nearestNoteName, int keyCode, float deviation)
    {
      NearestNoteName = nearestNoteName;
      KeyCode = keyCode;
      Deviation = deviation;
    }
  }
}
