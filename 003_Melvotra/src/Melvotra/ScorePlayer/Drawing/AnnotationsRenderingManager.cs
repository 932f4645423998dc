/*
 * Draws the annotations of one score line. DrawAnnotations first checks that the line has a
 * current annotation sheet holding annotations of the requested types, then runs one setup pass
 * per kind (basic, marker, text field, comment), each gated by the line's type flags. Each pass
 * walks its list on the sheet and keeps items that belong to the line's page, or all items when
 * the flags ask for drawing across lines. It creates a pooled instance per kept item and yields
 * between items. The public static Create methods map sheet positions to scaled line coordinates
 * and create only instances that overlap LineStart to LineEnd, unless forceCreate is set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Pooling;
using Melvotra.ScorePlayer.Rendering;
using Melvotra.ScorePlayer.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Melvotra.ScorePlayer.Drawing
{
    public class AnnotationsRenderingManager : PersistentSingletonPrefab<AnnotationsRenderingManager>
    {
        /// <summary>
        /// Sprite lookup for basic annotations; the sprite height also sets the vertical extent
        /// used in their visibility test.
        /// </summary>
        [SerializeField] private BasicAnnotationsSpritesHolder _basicAnnotationsSpritesHolder;

        public async UniTask DrawAnnotations(
            ScoreLineData scoreLineData,
            SingleScoreLineBehaviour scoreLineBehaviour,
            CancellationToken cancellationToken
        )
        {
            // A line with no current sheet draws nothing.
            var currentAnnotationSheet = scoreLineData.GetCurrentAnnotationSheet();
            if (currentAnnotationSheet == null)
                return;

            // Both the score and the sheet must report annotations, and the sheet must report a
            // type matching the line's flags, or the method returns before any pass starts.
            var hasAnnotationToDraw = scoreLineData.Score.HasAnnotations && currentAnnotationSheet.HasAnnotations;
            var hasAnnotationOfTypeToDraw =
                currentAnnotationSheet.HasAnnotationType(scoreLineData.AnnotationTypeFlags);
            if (!hasAnnotationToDraw || !hasAnnotationOfTypeToDraw)
                return;

            // Passes are wrapped in lambdas so that only flagged kinds start, and they are awaited
            // one after another, so basic annotations are created before markers, text fields and
            // comments.
            var feedPagesTasks = new List<(AnnotationTypeFlags, Func<UniTask>)>
            {
                (AnnotationTypeFlags.Basic, () => SetupBasicAnnotations(scoreLineData, cancellationToken)),
                (AnnotationTypeFlags.Marker, () => SetupMarkers(scoreLineData, cancellationToken)),
                (AnnotationTypeFlags.TextField,
                    () => SetupTextFields(scoreLineData, scoreLineBehaviour, cancellationToken)),
                (AnnotationTypeFlags.Comment, () => SetupComments(scoreLineData, cancellationToken)),
            };

            foreach (var (annotationTypeFlag, setupAnnotationTask) in feedPagesTasks)
            {
                // HasFlag tests each kind on its own, so a combined flags value runs several
                // passes.
                if (!scoreLineData.AnnotationTypeFlags.HasFlag(annotationTypeFlag))
                    continue;
                await setupAnnotationTask();
            }
        }

        private async UniTask SetupBasicAnnotations(ScoreLineData lineData, CancellationToken cancellationToken)
        {
            // Indexes the sheet list with AnnotationIndex; the loop index i is passed on as the
            // instance label.
            var currentAnnotations = lineData.Score.AnnotationSheets[lineData.AnnotationIndex].Annotations;
            for (var i = 0; i < currentAnnotations.Count; i++)
            {
                var annotation = currentAnnotations[i];
                if (ScoreAnnotationUtils.BelongsToPage(lineData.LineNumber, annotation) || MustBeDrawnAcrossSeveralLines(lineData.AnnotationTypeFlags))
                {
                    CreateBasicAnnotation(lineData, annotation, i);
                    // The frame yield comes only after an item passes the page filter, so filtered
                    // items cost no wait.
                    await SmoothFrameRateEnsurer.EnsureSmoothFps(cancellationToken);
                }
            }
        }

        public static void CreateBasicAnnotation(
            ScoreLineData lineData,
            Annotation annotationData,
            int annotationIndex,
            bool forceCreate = false
        )
        {
            // Half of the scaled sprite height, because the annotation position is its vertical
            // centre; for example, a 40-pixel sprite at scale 0.5 gives 10.
            var spriteHalfHeight = Instance.GetSpriteForAnnotation(annotationData.ImageId).rect.height / 2 * lineData.ScaleProvider.Scale;
            // Flips the sheet y against WholeSheetHeight, then scales it; for example, height
            // 1000, y 300 and scale 0.5 give 350.
            var annotationScaledY = (lineData.WholeSheetHeight - annotationData.Position.y) * lineData.ScaleProvider.Scale;
            var topY = annotationScaledY - spriteHalfHeight;
            var bottomY = annotationScaledY + spriteHalfHeight;
            // Overlap test: with centre 350 and half-height 10 the span is 340 to 360, which is
            // visible for LineStart 300 and LineEnd 345, but hidden for LineStart 365.
            var isVisible = (topY < lineData.LineEnd && bottomY >= lineData.LineStart) || forceCreate;
            if (!isVisible)
                return;

            var basicAnnotationInstance = StudioPoolingManager.Instance.AnnotationsPooler.GetBasicAnnotation();
            basicAnnotationInstance.Setup(lineData, annotationData);
            basicAnnotationInstance.UpdatePositionAndScale();
            basicAnnotationInstance.SetLabel(annotationIndex);
        }

        public Sprite GetSpriteForAnnotation(int spriteId)
        {
            return _basicAnnotationsSpritesHolder.GetSpriteForAnnotation(spriteId);
        }

        private static async UniTask SetupMarkers(ScoreLineData lineData, CancellationToken cancellationToken)
        {
            // Markers come from the sheet's Lines list.
            var markers = lineData.Score.AnnotationSheets[lineData.AnnotationIndex].Lines;
            for (var i = 0; i < markers.Count; i++)
            {
                var marker = markers[i];
                // Do not draw the markers if they belong to an other page
                if (ScoreAnnotationUtils.BelongsToPage(lineData.LineNumber, marker) || MustBeDrawnAcrossSeveralLines(lineData.AnnotationTypeFlags))
                {
                    CreateMarkerAnnotation(lineData, marker, i);
                    await SmoothFrameRateEnsurer.EnsureSmoothFps(cancellationToken);
                }
            }
        }

        public static void CreateMarkerAnnotation(ScoreLineData lineData, Line markerData, int index, bool forceCreate = false)
        {
            // Scaled position
            var annotationScaledY = (lineData.WholeSheetHeight - markerData.Position.y) * lineData.ScaleProvider.Scale;
            // Markers have a center position, so we can deduce the top position
            var scaledTopY = annotationScaledY - (markerData.TopHeight - markerData.LineWidth / 2) * lineData.ScaleProvider.Scale;
            // Markers have a center position, so we can deduce the bottom position
            var scaledBottomY = annotationScaledY + (markerData.BottomHeight + markerData.LineWidth / 2) * lineData.ScaleProvider.Scale;
            // Example: centre 350, TopHeight 20, BottomHeight 10, LineWidth 4, scale 0.5 give top
            // 350 − 18×0.5 = 341 and bottom 350 + 12×0.5 = 356, tested against the line range like
            // basic annotations.
            var isVisible = (scaledTopY < lineData.LineEnd && scaledBottomY >= lineData.LineStart) || forceCreate;
            // Create marker only if needed
            if (!isVisible)
                return;
            
            var markerInstance = StudioPoolingManager.Instance.AnnotationsPooler.GetMarkerAnnotation();
            markerInstance.Setup(lineData, markerData);
            markerInstance.UpdatePositionAndScale();
            markerInstance.SetLabel(index);
        }

        private static async UniTask SetupTextFields(
            ScoreLineData lineData,
            SingleScoreLineBehaviour scoreLineBehaviour,
            CancellationToken cancellationToken
        )
        {
            var textFields = lineData.Score.AnnotationSheets[lineData.AnnotationIndex].TextAnnotations;
            for (var i = 0; i < textFields.Count; i++)
            {
                var textField = textFields[i];
                // Do not draw the text fields if they belong to an other page
                if (ScoreAnnotationUtils.BelongsToPage(lineData.LineNumber, textField) || MustBeDrawnAcrossSeveralLines(lineData.AnnotationTypeFlags))
                {
                    CreateTextAnnotation(lineData, scoreLineBehaviour, textField, i);
                    await SmoothFrameRateEnsurer.EnsureSmoothFps(cancellationToken);
                }
            }
        }

        public static void CreateTextAnnotation(
            ScoreLineData lineData,
            SingleScoreLineBehaviour scoreLineBehaviour,
            TextAnnotation textFieldData,
            int index,
            bool forceCreate = false
        )
        {
            // Unlike the other kinds, the text field is taken from the pool and laid out before
            // the visibility check, since its height is read from the laid-out RectTransform.
            var textFieldInstance = StudioPoolingManager.Instance.AnnotationsPooler.GetTextAnnotation();
            textFieldInstance.Setup(lineData, textFieldData);
            textFieldInstance.UpdatePositionAndScale();
            textFieldInstance.SetLabel(index);
            // Check visibility on view with computed height
            var textHeight = textFieldInstance.RectTransform.rect.height;
            var annotationScaledY = (lineData.WholeSheetHeight - textFieldData.Position.y) * lineData.ScaleProvider.Scale;
            // The flipped position is the text's bottom edge and the box extends upward by its
            // height; the height is used as read, without multiplying by Scale.
            var scaledTopY = annotationScaledY - textHeight;
            var scaledBottomY = annotationScaledY;
            var isVisible = (scaledTopY < lineData.LineEnd && scaledBottomY >= lineData.LineStart) || forceCreate;
            // Release text field if not needed
            if (!isVisible)
            {
                // Hidden text fields go back through the line behaviour rather than staying alive.
                scoreLineBehaviour.ReleaseAnnotation(textFieldInstance);
                return;
            }
        }

        /// <summary>
        /// True only when the flags equal Bakeable or Printable exactly; a value combining other
        /// bits gives false, and the page filter then applies.
        /// </summary>
        private static bool MustBeDrawnAcrossSeveralLines(AnnotationTypeFlags annotationTypeFlags)
        {
            // When this is true, every pass skips the page filter, and each item is then limited
            // only by its visibility test.
            return annotationTypeFlags == AnnotationTypeFlags.Bakeable || annotationTypeFlags == AnnotationTypeFlags.Printable;
        }

        private static async UniTask SetupComments(ScoreLineData lineData, CancellationToken cancellationToken)
        {
            // Comments come from the sheet's CommentBoxes list.
            var comments = lineData.Score.AnnotationSheets[lineData.AnnotationIndex].CommentBoxes;
            for (var i = 0; i < comments.Count; i++)
            {
                var comment = comments[i];
                if (ScoreAnnotationUtils.BelongsToPage(lineData.LineNumber, comment) || MustBeDrawnAcrossSeveralLines(lineData.AnnotationTypeFlags))
                {
                    CreateCommentAnnotation(lineData, comment, i);
                    await SmoothFrameRateEnsurer.EnsureSmoothFps(cancellationToken);
                }
            }
        }

        /// <summary>
        /// lineIndex receives the position in CommentBoxes and becomes the instance label.
        /// </summary>
        public static void CreateCommentAnnotation(ScoreLineData lineData, CommentBox commentData, int lineIndex, bool forceCreate = false)
        {
            var scaledCommentY = (lineData.WholeSheetHeight - commentData.Position.y) * lineData.ScaleProvider.Scale;
            // A comment is tested as a single point, so it counts as visible only when its
            // flipped, scaled anchor lies in the half-open range from LineStart to LineEnd.
            var isVisible = (scaledCommentY < lineData.LineEnd && scaledCommentY >= lineData.LineStart) || forceCreate;
            if (!isVisible)
                return;
            
            var commentInstance = StudioPoolingManager.Instance.AnnotationsPooler.GetCommentAnnotation();
            commentInstance.Setup(lineData, commentData);
            commentInstance.UpdatePositionAndScale();
            // The label is set last, after position and scale are updated, matching the other
            // Create methods.
            commentInstance.SetLabel(lineIndex);
        }
    }
}
