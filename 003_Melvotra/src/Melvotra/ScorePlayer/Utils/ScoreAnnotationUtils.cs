/*
 * Static helpers for drawing annotations on a score made of stacked line images. The vertical
 * position of any line is the running sum of ScoreOnScreenHeight, unscaled.
 * CreateAnnotationDrawingData scales those sums and packs them, with the caller's context, into a
 * ScoreLineData. Annotation lines get a z depth from their index in the sheet's Lines list. A pair
 * of conversions maps between a container's centred anchored position and score space, whose y is
 * measured up from the sheet bottom. New comment boxes get the smallest free positive number.
 */
using System;
using System.Linq;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Rendering;
using UnityEngine;

namespace Melvotra.ScorePlayer.Utils
{
  /// <summary>
  /// Handles some calculations needed for the score annotation systems
  /// </summary>
  public static class ScoreAnnotationUtils
  {
    private const float DefaultHighlighterZPos = -22.0f;
    private const float DefaultMarkerZPos = -2.0f;
    private const float PerMarkerZPosOffset = 0.001f;

    #region PositionAndAnchoring

    public static bool BelongsToPage(int lineNumber, AnnotationDataBase commentData)
    {
      // A match is only an equality test between the annotation's LineId and the given line
      // number.
      return commentData.LineId == lineNumber;
    }

    public static float GetTopYPosOfScoreLine(Score score, int lineNumber)
    {
      var height = 0.0f;
      for (var i = 0; i < lineNumber; i++)
      {
        height += score.ScoreOnScreenHeight[i];
      }

      return height;
    }

    public static float GetWholeSheetHeight(Score score)
    {
      // This is the top of the last line plus its height, which is the full total. The heights
      // above give 220 + 80 = 300. The indexing from the end needs at least one height.
      var bottomYOfLine = GetTopYPosOfScoreLine(score, score.ScoreOnScreenHeight.Count - 1);
      return bottomYOfLine + score.ScoreOnScreenHeight[^1];
    }

    public static ScoreLineData CreateAnnotationDrawingData(Score score,
      int lineNumber,
      int annotationIndex,
      IScaleProvider scaleProvider,
      RectTransform container,
      AnnotationTypeFlags annotationTypeFlags,
      DisplayMode displayMode,
      SingleScoreLineBehaviour lineParent = null)
    {
      // LineStart and LineEnd are multiplied by the scale, but WholeSheetHeight stays unscaled,
      // matching what the conversion methods expect.
      var lineStartYOffset = GetTopYPosOfScoreLine(score, lineNumber) * scaleProvider.Scale;
      var lineEndYOffset = lineStartYOffset + score.ScoreOnScreenHeight[lineNumber] * scaleProvider.Scale;
      var wholeSheetHeight = GetWholeSheetHeight(score);

      return new ScoreLineData
      {
        LineStart = lineStartYOffset, LineEnd = lineEndYOffset,
        Score = score, AnnotationIndex = annotationIndex, ScaleProvider = scaleProvider, Container = container,
        LineParent = lineParent, WholeSheetHeight = wholeSheetHeight, LineNumber = lineNumber,
        AnnotationTypeFlags = annotationTypeFlags, DisplayMode = displayMode
      };
    }

    #endregion PositionAndAnchoring

    #region ZPosition

    public static float GetLineZPositionBasedOnIndex(int lineIndex, bool isMarker)
    {
      // Markers stack near -2 and highlighters near -22, and each later index moves 0.001 toward
      // zero. Marker index 5 gets -1.995.
      return (isMarker ? DefaultMarkerZPos : DefaultHighlighterZPos) + lineIndex * PerMarkerZPosOffset;
    }

    public static int GetLineZIndex(ScoreLineData scoreLineData, Line lineData)
    {
      return GetLineZIndex(scoreLineData?.GetCurrentAnnotationSheet(), lineData);
    }

    public static int GetLineZIndex(AnnotationSheet annotationSheet, Line lineData)
    {
      if (annotationSheet?.Lines == null) return 0;
      var idx = annotationSheet.Lines.IndexOf(lineData);
      // A line not yet in the sheet gets the next free index, Count. A missing sheet or Lines list
      // gives 0.
      return idx > -1 ? idx : annotationSheet.Lines.Count;
    }

    #endregion

    #region CoordinateConversionWithinPage

    /// <summary>
    /// Converts the screen position of mouse to position in local score image
    /// </summary>
    /// <param name="anchoredPosition">Mouse Position in screen space</param>
    /// <param name="lineStart">Top of the score line on screen space</param>
    /// <param name="wholeSheetHeight">Height of the the current sheet music, from top of the very first line
    /// to bottom of the very last one</param>
    /// <returns>Position in relation to image with screen size</returns>
    public static Vector2 ConvertAnchoredPositionToPositionInScore(Vector2 anchoredPosition, float scale,
      Vector2 containerRectSize, float lineStart, float wholeSheetHeight)
    {
      // The anchored position is relative to the container centre, so half the size is added to
      // measure from the left and top edges.
      float mouseX = anchoredPosition.x + containerRectSize.x / 2;
      var mouseYOffsetToTopOfTheLine = containerRectSize.y / 2 - anchoredPosition.y + lineStart * scale;
      // The scaled distance from the sheet top is divided by the scale and subtracted from the
      // sheet height, giving y up from the bottom. With container 800x600, scale 2, lineStart 100,
      // sheet height 1000 and anchored (0,0), the offset is 300 + 200 = 500, which unscaled is
      // 250, giving (200, 750).
      var mouseY = wholeSheetHeight - (mouseYOffsetToTopOfTheLine / scale);

      return new Vector2(mouseX / scale, mouseY);
    }

    /// <summary>
    /// Converts the position of local sheet mesh to global score image space
    /// </summary>
    public static Vector2 ConvertPositionInScoreToAnchoredPosition(Vector2 positionInScore, float scale,
      Vector2 containerRectSize, float lineStart, float wholeSheetHeight)
    {
      // This is the exact inverse of the conversion above: (200, 750) with the same inputs gives
      // an offset of (1000 - 750) * 2 = 500, and then anchored (0, 0).
      var mouseYOffsetToScoreTop = (wholeSheetHeight - positionInScore.y) * scale;
      var mouseX = positionInScore.x * scale - containerRectSize.x / 2;
      var mouseY = containerRectSize.y / 2 - (mouseYOffsetToScoreTop - lineStart * scale);
      return new Vector2(mouseX, mouseY);
    }

    #endregion

    #region Comments

    public static int GetNewCommentBoxNumber(AnnotationSheet annotationSheet)
    {
      // An empty or missing list starts numbering at 1.
      if (annotationSheet.CommentBoxes == null || annotationSheet.CommentBoxes.Count == 0) return 1;
      var maxBoxNum = annotationSheet.CommentBoxes.Max(commentBox => commentBox.NumericTitle);
      // This finds the first gap in the used numbers: {1, 2, 4} gives 3, {1, 2, 3} gives 4. If no
      // title is positive, the loop does not run and the result is max + 1.
      for (var commentNumber = 1; commentNumber <= maxBoxNum; ++commentNumber)
      {
        if (annotationSheet.CommentBoxes.All(commentBox => commentBox.NumericTitle != commentNumber))
        {
          return commentNumber;
        }
      }

      return maxBoxNum + 1;
    }

    #endregion
  }
}
