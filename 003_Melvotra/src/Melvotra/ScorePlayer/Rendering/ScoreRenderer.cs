/*
 * Lays out a score's lines as pooled line objects, stacked downward inside a container, showing
 * either every line or only the current page. ShowScore and SetPageNumber store the view settings
 * in properties and then call RenderScoreSheet. That method cancels any render still running and
 * returns the previously shown lines to the pool. In baked mode it waits for baking, then sets up
 * and displays each line in turn at a growing offset. The container's height is set to the summed
 * height of the rendered lines, and Scale relates the container width to the score's width.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Pooling;
using UnityEngine;

namespace Melvotra.ScorePlayer.Rendering
{
    public class ScoreRenderer : MonoBehaviour, IScaleProvider
    {
        [SerializeField] private RectTransform _scoresContainer;
        [field: SerializeField] public Camera ScoreRenderingCamera { get; private set; }
        public Score Score { get; private set; }
        public int AnnotationIndex { get; private set; }
        public AnnotationTypeFlags AnnotationTypeFlags { get; private set; }
        public DisplayMode DisplayMode { get; private set; }
        public PageLayoutType PageLayoutType { get; private set; }
        public int CurrentPage { get; private set; }
        
        public RectTransform ContainerRectTransform => _scoresContainer;

        /// <summary>
        /// Ratio of container width to score width; e.g. a width of 1080 over a score width of 540
        /// gives 2. It reads Score, so ShowScore must have run first.
        /// </summary>
        public float Scale => ContainerRectTransform.rect.width / Score.ScoreOnScreenWidth;

        /// <summary>
        /// Holds the lines taken from the pool by the latest render; ReleaseAllObjects hands them
        /// back and empties the list.
        /// </summary>
        private readonly List<SingleScoreLineBehaviour> _activeScoreLines = new();
        /// <summary>
        /// Linked to the caller's token, so either a newer render or the caller can cancel the
        /// current one.
        /// </summary>
        private CancellationTokenSource _renderCts;

        public async UniTask ShowScore(Score score, int annotationIndex, int startPage, AnnotationTypeFlags annotationTypeFlags, DisplayMode displayMode, PageLayoutType pageLayoutType, CancellationToken cancellationToken)
        {
            Score = score;
            AnnotationIndex = annotationIndex;
            AnnotationTypeFlags = annotationTypeFlags;
            DisplayMode = displayMode;
            PageLayoutType = pageLayoutType;
            CurrentPage = startPage;
            await RenderScoreSheet(cancellationToken);
        }

        private int[] GetScoreLinesToRender()
        {
            if (PageLayoutType == PageLayoutType.PageByPage)
            {
                return new[] { CurrentPage };
            }
            // Otherwise every line index from 0 to Count-1 is rendered in order.
            var result = new int[Score.ScoreLines.Count];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = i;
            }
            return result;
        }
        
        private async UniTask RenderScoreSheet(CancellationToken cancellationToken)
        {
            // Cancel any existing rendering BEFORE creating new CancellationTokenSource
            _renderCts?.Cancel();
            _renderCts?.Dispose();
            // Create new CancellationTokenSource for this render
            _renderCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // The old lines go back to the pool before new ones are fetched, so the list only ever
            // holds this render's lines.
            ReleaseAllObjects();
            
            if (DisplayMode == DisplayMode.BakedMode)
            {
                // Baked images must exist before lines display; the render token also cancels this
                // wait.
                await PersistentSingletonPrefab<ScorePlayer.Baking.ScoreBakingManager>.Instance.EnsureScoreIsBaked(Score, AnnotationIndex, _renderCts.Token);
            }
            
            float linePosition = 0;

            var linesToRender = GetScoreLinesToRender();
            foreach (var lineNumber in linesToRender)
            {
                SingleScoreLineBehaviour scoreLineBehaviour = PersistentSingletonPrefab<StudioPoolingManager>.Instance.LinePooler.GetSingleScoreLine();
                _activeScoreLines.Add(scoreLineBehaviour);
                // Each line sits at the negative running offset; e.g. with heights 100 and 120,
                // lines are placed at 0 and -100, and the total is 220.
                scoreLineBehaviour.SetupRectPosition(ContainerRectTransform, -linePosition);
                // Each line is awaited before the next starts; the score passed here comes from
                // the data holder's CurrentScore, not from the Score property.
                await scoreLineBehaviour.DisplayLine(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore, lineNumber, AnnotationIndex, AnnotationTypeFlags, DisplayMode, _renderCts.Token);
                linePosition += Score.ScoreOnScreenHeight[lineNumber];
            }
            
            ContainerRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, linePosition);
        }

        public async UniTask SetPageNumber(int pageNumber, CancellationToken cancellationToken)
        {
            // Only the page changes; the other settings from ShowScore are kept.
            CurrentPage = pageNumber;
            await RenderScoreSheet(cancellationToken);
        }

        private void ReleaseAllObjects()
        {
            foreach (SingleScoreLineBehaviour scoreLineBehaviour in _activeScoreLines)
            {
                PersistentSingletonPrefab<StudioPoolingManager>.Instance.LinePooler.ReleaseSingleScoreLine(scoreLineBehaviour);
            }
            _activeScoreLines.Clear();
        }
    }
}
