using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Pooling;
using Melvotra.ScorePlayer.Rendering;
using Melvotra.ScorePlayer.Utils;
using UnityEngine;

namespace Melvotra.ScorePlayer.Drawing
{
    /// <summary>
    /// One pooled score line: the line's image plus the annotations drawn over it. The line keeps
    /// track of its annotations so that they go back to their pools together with it.
    /// </summary>
    public class SingleScoreLineBehaviour : MonoBehaviour
    {
        [SerializeField] private ScoreLineImageRenderingBehaviour _lineImage;

        /// <summary>
        /// Parent of the annotations; it covers the whole line.
        /// </summary>
        [SerializeField] private RectTransform _annotationsContainer;

        private readonly List<AnnotationBaseBehaviour> _annotations = new();

        public RectTransform RectTransform => (RectTransform)transform;
        public ScoreLineData ScoreLineData { get; private set; }

        /// <summary>
        /// Hangs the line from the container's top edge at the given offset, stretched over the
        /// container's width; negative offsets go down.
        /// </summary>
        public void SetupRectPosition(RectTransform container, float yPosition)
        {
            RectTransform.SetParent(container, false);
            RectTransform.anchorMin = new Vector2(0, 1);
            RectTransform.anchorMax = Vector2.one;
            RectTransform.pivot = new Vector2(0.5f, 1);
            RectTransform.sizeDelta = new Vector2(0, RectTransform.sizeDelta.y);
            RectTransform.anchoredPosition = new Vector2(0, yPosition);
        }

        public async UniTask DisplayLine(Score score, int lineNumber, int annotationIndex,
            AnnotationTypeFlags annotationTypeFlags, DisplayMode displayMode, CancellationToken cancellationToken)
        {
            ReleaseAnnotations();
            _lineImage.Reset();

            ScoreLineData = ScoreAnnotationUtils.CreateAnnotationDrawingData(score, lineNumber, annotationIndex,
                ScorePlayerManager.Instance.ScoreRenderer, _annotationsContainer, annotationTypeFlags, displayMode, this);
            // The same height the renderer advances by, so consecutive lines meet.
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, score.ScoreOnScreenHeight[lineNumber]);

            await _lineImage.DisplayLine(ScoreLineData, cancellationToken);
            await PersistentSingletonPrefab<AnnotationsRenderingManager>.Instance.DrawAnnotations(ScoreLineData, this,
                cancellationToken);
        }

        /// <summary>
        /// Places an annotation on this line where the screen position falls: its data gets the
        /// position in score units and this line's id, and the annotation joins the line.
        /// </summary>
        public void AddNewAnnotation(AnnotationBaseBehaviour annotation, Vector2 screenPosition, Camera camera)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_annotationsContainer, screenPosition, camera,
                out Vector2 localPosition);
            float scale = ScoreLineData.ScaleProvider.Scale;
            AnnotationDataBase annotationData = annotation.AnnotationData;
            // The conversion measures from the container's centre, and it expects the line top in
            // score units while LineStart is scaled.
            annotationData.Position = ScoreAnnotationUtils.ConvertAnchoredPositionToPositionInScore(
                localPosition - _annotationsContainer.rect.center, scale, _annotationsContainer.rect.size,
                ScoreLineData.LineStart / scale, ScoreLineData.WholeSheetHeight);
            annotationData.LineId = ScoreLineData.LineNumber;

            annotation.Setup(ScoreLineData, annotationData);
            annotation.UpdatePositionAndScale();
        }

        /// <summary>
        /// Draws an annotation from its data on this line whatever its position, as when an undo
        /// restores a deleted one.
        /// </summary>
        public void CreateAnnotation(AnnotationDataBase annotationData)
        {
            var annotationSheet = ScoreLineData.GetCurrentAnnotationSheet();
            switch (annotationData)
            {
                case Annotation annotation:
                    AnnotationsRenderingManager.CreateBasicAnnotation(ScoreLineData, annotation,
                        annotationSheet.GetAnnotationIndex(annotation), true);
                    break;
                case Line line:
                    AnnotationsRenderingManager.CreateMarkerAnnotation(ScoreLineData, line,
                        annotationSheet.GetAnnotationIndex(line), true);
                    break;
                case TextAnnotation textAnnotation:
                    AnnotationsRenderingManager.CreateTextAnnotation(ScoreLineData, this, textAnnotation,
                        annotationSheet.GetAnnotationIndex(textAnnotation), true);
                    break;
                case CommentBox commentBox:
                    AnnotationsRenderingManager.CreateCommentAnnotation(ScoreLineData, commentBox,
                        annotationSheet.GetAnnotationIndex(commentBox), true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(annotationData));
            }
        }

        /// <summary>
        /// Copies of annotation data keep the UniqueId, so an undo diff finds the live annotation.
        /// </summary>
        public AnnotationBaseBehaviour GetAnnotationByAnnotationData(AnnotationDataBase annotationData)
        {
            return _annotations.Find(annotation => annotation.AnnotationData.UniqueId == annotationData.UniqueId);
        }

        public void TrackAnnotation(AnnotationBaseBehaviour annotation)
        {
            if (!_annotations.Contains(annotation))
                _annotations.Add(annotation);
        }

        public void StopTrackingAnnotation(AnnotationBaseBehaviour annotation)
        {
            _annotations.Remove(annotation);
        }

        public void ReleaseAnnotation(AnnotationBaseBehaviour annotation)
        {
            StopTrackingAnnotation(annotation);
            PersistentSingletonPrefab<StudioPoolingManager>.Instance.AnnotationsPooler.ReleaseAnnotation(annotation);
        }

        public void ReleaseAnnotations()
        {
            foreach (var annotation in _annotations)
                PersistentSingletonPrefab<StudioPoolingManager>.Instance.AnnotationsPooler.ReleaseAnnotation(annotation);
            _annotations.Clear();
        }
    }
}
