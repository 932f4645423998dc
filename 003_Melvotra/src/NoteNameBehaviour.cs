/*
 * Places and sizes one note-name label above a measure of the score. SetData stores the note's
 * key, its alteration, its horizontal position and the measure's geometry, and it picks a vertical
 * fraction for the instrument. SetMinNeighbourDistance stores the gap to the nearest label and
 * calls UpdateMyself, which sets the text, the scale and the position. SetData must run first,
 * because UpdateMyself reads the fields that it fills. The static GetMinNeighbourDistance helpers
 * compute the gap that callers pass in.
 */
using System.Collections.Generic;
using DG.Tweening;
using Melvotra;
using Melvotra.Framework;
using Melvotra.Model;
using Melvotra.Model.Studio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NoteNameBehaviour : MonoBehaviour
{
    public RectTransform MyRect;
    public TMP_Text MyText;
    public RawImage MyBackground;
    
    /// <summary>
    /// These are passed to NoteNameUtils.GetNoteName to build the label text.
    /// </summary>
    public int KeyCode, Alter;

    private float PosX, MeasurePosY, MeasureHeight;
    
    public float MyScale = 1;
    
    /// <summary>
    /// This is the neighbour distance that would give scale 1. UpdateMyself divides the distance by
    /// it, so a distance of 20 gives a scale of 0.4.
    /// </summary>
    private float MyDiameter = 50;
    private Color PinkBackground = new Color(0.9882353f, 0.87058824f, 0.91764706f),
        GreyText = new Color(0.4f, 0.4f, 0.4f),
        GreyBackground = new Color(0.96862745f, 0.95686275f, 0.9607843f);
    private float VerticalOffset = 3.5f;
    
    public float MinNeighbourDistance;
    bool IsVertical;
    
    private const float OriginalFontSize = 48;
    /// <summary>
    /// This caps the scale in UpdateMyself. Any distance above about 35.7 (0.71428 × 50) gives the
    /// same capped size.
    /// </summary>
    private float NoteNameMaxScale = 0.71428f;

    private float UpperPosY = 1.11f;
    private float LowerPosY = 3.25f;
    
    /// <summary>
    /// Each value is a fraction of the measure height, added to the measure's Y. SetData picks one
    /// per instrument, and any other instrument gets the default.
    /// </summary>
    private float VerticalPosInMeasureDefault = 0.17f;
    private float VerticalPosInMeasureClarinet = 0.107f;
    private float VerticalPosInMeasureCello = 0.12f;
    private float VerticalPosInMeasureTrumpet = 0.107f;
    private float MyVerticalPosInMeasure;

    public void SetData(int keyCode, int alter, float posX, float measurePosY, float measureHeight, int instrumentId)
    {
        KeyCode = keyCode;
        Alter = alter;
        PosX = posX;
        MeasurePosY = measurePosY;
        MeasureHeight = measureHeight;

        MyVerticalPosInMeasure = VerticalPosInMeasureDefault;
        
        if (instrumentId == InstrumentDataConverter.ClarinetID)
        {
            MyVerticalPosInMeasure = VerticalPosInMeasureClarinet;
        }
        else if (instrumentId == InstrumentDataConverter.CelloID)
        {
            MyVerticalPosInMeasure = VerticalPosInMeasureCello;
        }
        else if (instrumentId == InstrumentDataConverter.TrumpetID)
        {
            MyVerticalPosInMeasure = VerticalPosInMeasureTrumpet;
        }
    }

    public void SetMinNeighbourDistance(float minNeighbourDistance)
    {
        MinNeighbourDistance = minNeighbourDistance;
        UpdateMyself();
    }

    /// <summary>
    /// Without saveThisValue, only the transform changes, so GetScale still returns the last stored
    /// value. The next UpdateMyself overwrites both.
    /// </summary>
    public void SetScale(float k, bool saveThisValue = false)
    {
        if (saveThisValue) MyScale = k;
        MyRect.localScale = Vector3.one * k;
    }

    public float GetScale()
    {
        return MyScale;
    }

    public void UpdateMyself()
    {
        MyText.text = NoteNameUtils.GetNoteName(KeyCode, Alter);
        // The text's Y moves between two offsets, depending on whether note names are currently
        // shown in upper case.
        MyText.rectTransform().anchoredPosition = new Vector2(MyText.rectTransform().anchoredPosition.x, NoteNameUtils.IsNoteNameUpperCase() ? UpperPosY : LowerPosY);

        // Centres the label on the note highlighter: the note's X, plus the highlighter offset,
        // plus half its width.
        float PosXFixed = PosX + VisualInstrumentsManagerBehaviour.NoteHighlighterOffset + VisualInstrumentsManagerBehaviour.NoteHighlighterWidth / 2f;
        // Near-coincident notes get a fixed half scale instead of one from the distance. They are
        // also pushed along Y in proportion to the distance: 0.05 × 50 × 0.4 = 1 unit.
        if (MinNeighbourDistance < 0.1f)
        {
            MyScale = 0.5f;
            MyRect.localScale = Vector3.one * MyScale;
            MyRect.anchoredPosition = new Vector2(PosXFixed, MeasurePosY + MeasureHeight * MyVerticalPosInMeasure + MinNeighbourDistance * MyDiameter * 0.4f);
        }
        else
        {
            float scale = 1;
            // Example: a distance of 30 gives 30 / 50 = 0.6, and a distance of 40 gives 0.8, which
            // is capped to 0.71428.
            scale = Mathf.Min(MinNeighbourDistance / MyDiameter, NoteNameMaxScale);
            MyScale = scale;
            MyRect.localScale = Vector3.one * MyScale;
            MyRect.anchoredPosition = new Vector2(PosXFixed, MeasurePosY + MeasureHeight * MyVerticalPosInMeasure);
        }
    }

    /// <summary>
    /// Returns the X gap to the nearest list neighbour, taking the smaller of the left and right
    /// gaps when both exist. For PosX values 10, 25 and 31 at index 1, the gaps are 15 and 6, so it
    /// returns 6. A list with fewer than two entries returns the score image width.
    /// </summary>
    public static float GetMinNeighbourDistance(List<NoteName> currentLineNames, int index)
    {
        if (currentLineNames.Count < 2) return SETTINGS.SCORE_IMAGE_WIDTH;
        if (index == 0) return Mathf.Abs(currentLineNames[index + 1].PosX - currentLineNames[index].PosX);
        if (index == currentLineNames.Count - 1) return Mathf.Abs(currentLineNames[index - 1].PosX - currentLineNames[index].PosX);

        float distRight = Mathf.Abs(currentLineNames[index + 1].PosX - currentLineNames[index].PosX);
        float distLeft = Mathf.Abs(currentLineNames[index - 1].PosX - currentLineNames[index].PosX);
        return Mathf.Min(distRight, distLeft);
    }

    /// <summary>
    /// Uses the same rule over live behaviours and reads their private PosX fields directly.
    /// </summary>
    public static float GetMinNeighbourDistance(List<NoteNameBehaviour> currentLineNames, int index)
    {
        if (currentLineNames.Count < 2) return SETTINGS.SCORE_IMAGE_WIDTH;
        if (index == 0) return Mathf.Abs(currentLineNames[index + 1].PosX - currentLineNames[index].PosX);
        if (index == currentLineNames.Count - 1) return Mathf.Abs(currentLineNames[index - 1].PosX - currentLineNames[index].PosX);

        float distRight = Mathf.Abs(currentLineNames[index + 1].PosX - currentLineNames[index].PosX);
        float distLeft = Mathf.Abs(currentLineNames[index - 1].PosX - currentLineNames[index].PosX);
        return Mathf.Min(distRight, distLeft);
    }
}
