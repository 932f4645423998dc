/*
 * Carries everything annotations on one rendered score line need: the score, the annotation sheet
 * index, scale, container, line range and display settings. GetCopy gives a shallow copy that
 * shares the same score, provider, container and parent references.
 */
using JetBrains.Annotations;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Rendering;
using UnityEngine;

namespace Melvotra.ScorePlayer.Drawing
{
    public class ScoreLineData
    {
        public float LineStart;
        public float LineEnd;
        public Score Score;
        public int AnnotationIndex;
        public IScaleProvider ScaleProvider;
        public RectTransform Container;
        public float WholeSheetHeight;
        public int LineNumber;
        public AnnotationTypeFlags AnnotationTypeFlags;
        public DisplayMode DisplayMode;
        [CanBeNull] public SingleScoreLineBehaviour LineParent;

        /// <summary>
        /// Null when Score is null.
        /// </summary>
        public AnnotationSheet GetCurrentAnnotationSheet() => Score?.GetAnnotationSheet(AnnotationIndex);

        public ScoreLineData GetCopy()
        {
            return (ScoreLineData)MemberwiseClone();
        }
    } 
}
