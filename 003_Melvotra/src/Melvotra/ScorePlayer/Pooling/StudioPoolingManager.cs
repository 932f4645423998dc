/*
 * Scene-wide holder that builds the annotation pooler and the line pooler from prefabs assigned in
 * the inspector. Both poolers share one container transform as the parent for pooled instances.
 * The poolers are created in CustomAwake after the base setup and disposed in CustomOnDestroy
 * before the base teardown.
 */
using Melvotra.Framework;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Drawing.Annotations;
using UnityEngine;

namespace Melvotra.ScorePlayer.Pooling
{
    /// <summary>
    /// This class manages the pooling of the annotation and score line prefabs.
    /// </summary>
    public class StudioPoolingManager : PersistentSingletonPrefab<StudioPoolingManager>
    {
        [SerializeField] private Transform _container;
        [SerializeField] private BasicAnnotationBehaviour _basicAnnotationPrefab;
        [SerializeField] private MarkerAnnotationBehaviour _markerAnnotationPrefab;
        [SerializeField] private TextFieldAnnotationBehaviour _textFieldAnnotationPrefab;
        [SerializeField] private CommentAnnotationBehaviour _commentAnnotationPrefab;

        [SerializeField] private SingleScoreLineBehaviour _singleScoreLinePrefab;

        public AnnotationsPooler AnnotationsPooler { get; private set; }
        public LinePoolerBehaviour LinePooler { get; private set; }

        protected override void CustomAwake()
        {
            base.CustomAwake();
            Initialize();
        }

        protected override void CustomOnDestroy()
        {
            // The null-conditional calls cover the case where Initialize never ran and both
            // properties are still null.
            AnnotationsPooler?.Dispose();
            LinePooler?.Dispose();
            base.CustomOnDestroy();
        }

        /// <summary>
        /// Public, and each call builds new poolers over the same container and replaces both
        /// properties.
        /// </summary>
        public void Initialize()
        {
            AnnotationsPooler = new AnnotationsPooler(_container, _basicAnnotationPrefab, _markerAnnotationPrefab,
                _commentAnnotationPrefab, _textFieldAnnotationPrefab);
            LinePooler = new LinePoolerBehaviour(_container, _singleScoreLinePrefab);
        }
    }
}
