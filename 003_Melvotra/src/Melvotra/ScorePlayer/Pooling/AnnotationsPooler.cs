/*
 * Keeps reusable instances of four annotation prefab types, each in its own Unity ObjectPool, and
 * tracks every instance currently handed out in a per-type list. A Get takes an instance from its
 * pool, instantiating one under the default container when the pool is empty, then activates it
 * and records it. A release returns the instance, which deactivates it and moves it back under the
 * container. ReleaseAllActiveAnnotations returns everything at once from the tracking lists, so
 * releases must go through this class to keep lists and pools in step.
 */
using System;
using System.Collections.Generic;
using Melvotra.ScorePlayer.Drawing.Annotations;
using UnityEngine;
using UnityEngine.Pool;

namespace Melvotra.ScorePlayer.Pooling
{
    public class AnnotationsPooler : IDisposable
    {
        private readonly ObjectPool<BasicAnnotationBehaviour> _basicAnnotationPool;
        private readonly ObjectPool<CommentAnnotationBehaviour> _commentAnnotationPool;
        private readonly Transform _defaultContainer;
        private readonly ObjectPool<MarkerAnnotationBehaviour> _markerAnnotationPool;
        private readonly ObjectPool<TextFieldAnnotationBehaviour> _textAnnotationPool;

        /// <summary>
        /// Instances handed out and not yet released, one list per pool. ObjectPool counts its
        /// active items but does not list them, so ReleaseAllActiveAnnotations walks these lists
        /// instead.
        /// </summary>
        private readonly List<BasicAnnotationBehaviour> _activeBasicAnnotations = new();
        private readonly List<CommentAnnotationBehaviour> _activeCommentAnnotations = new();
        private readonly List<MarkerAnnotationBehaviour> _activeMarkerAnnotations = new();
        private readonly List<TextFieldAnnotationBehaviour> _activeTextAnnotations = new();

        public AnnotationsPooler(Transform defaultContainer, BasicAnnotationBehaviour basicAnnotationPrefab,
            MarkerAnnotationBehaviour markerAnnotationPrefab, CommentAnnotationBehaviour commentAnnotationPrefab,
            TextFieldAnnotationBehaviour textFieldAnnotationPrefab)
        {
            _defaultContainer = defaultContainer;
            // collectionCheck is false, so the pool does not detect the same instance being
            // released twice. The basic pool starts with capacity 100 and keeps at most 50000
            // inactive instances; a release beyond that destroys the instance through
            // DestroyBehavior. The marker pool uses 10 and 5000, the comment and text pools 10 and
            // 500.
            _basicAnnotationPool = new ObjectPool<BasicAnnotationBehaviour>(() =>
            {
                return UnityEngine.Object.Instantiate(basicAnnotationPrefab, _defaultContainer);
            }, GetBehavior, ReleaseBehavior, DestroyBehavior, false, 100, 50000);

            _markerAnnotationPool = new ObjectPool<MarkerAnnotationBehaviour>(() =>
            {
                return UnityEngine.Object.Instantiate(markerAnnotationPrefab, _defaultContainer);
            }, GetBehavior, ReleaseBehavior, DestroyBehavior, false, 10, 5000);

            _commentAnnotationPool = new ObjectPool<CommentAnnotationBehaviour>(() =>
            {
                return UnityEngine.Object.Instantiate(commentAnnotationPrefab, _defaultContainer);
            }, GetBehavior, ReleaseBehavior, DestroyBehavior, false, 10, 500);

            _textAnnotationPool = new ObjectPool<TextFieldAnnotationBehaviour>(() =>
            {
                return UnityEngine.Object.Instantiate(textFieldAnnotationPrefab, _defaultContainer);
            }, GetBehavior, ReleaseBehavior, DestroyBehavior, false, 10, 500);
        }

        /// <summary>
        /// Disposing a pool clears it, destroying only the inactive instances it holds; instances
        /// still handed out stay in the scene.
        /// </summary>
        public void Dispose()
        {
            _basicAnnotationPool.Dispose();
            _markerAnnotationPool.Dispose();
            _commentAnnotationPool.Dispose();
            _textAnnotationPool.Dispose();
        }

        public BasicAnnotationBehaviour GetBasicAnnotation()
        {
            BasicAnnotationBehaviour behaviour = _basicAnnotationPool.Get();
            _activeBasicAnnotations.Add(behaviour);
            return behaviour;
        }

        public MarkerAnnotationBehaviour GetMarkerAnnotation()
        {
            MarkerAnnotationBehaviour behaviour = _markerAnnotationPool.Get();
            _activeMarkerAnnotations.Add(behaviour);
            return behaviour;
        }

        public CommentAnnotationBehaviour GetCommentAnnotation()
        {
            CommentAnnotationBehaviour behaviour = _commentAnnotationPool.Get();
            _activeCommentAnnotations.Add(behaviour);
            return behaviour;
        }

        public TextFieldAnnotationBehaviour GetTextAnnotation()
        {
            TextFieldAnnotationBehaviour textFieldAnnotationBehaviour = _textAnnotationPool.Get();
            _activeTextAnnotations.Add(textFieldAnnotationBehaviour);
            return textFieldAnnotationBehaviour;
        }

        public void ReleaseTextAnnotation(TextFieldAnnotationBehaviour textFieldBehaviour)
        {
            _textAnnotationPool.Release(textFieldBehaviour);
            _activeTextAnnotations.Remove(textFieldBehaviour);
        }

        /// <summary>
        /// Each list is cleared after its loop rather than trimmed inside it, because removing from
        /// a List while enumerating it throws.
        /// </summary>
        public void ReleaseAllActiveAnnotations()
        {
            foreach (BasicAnnotationBehaviour behaviour in _activeBasicAnnotations)
            {
                _basicAnnotationPool.Release(behaviour);
            }

            _activeBasicAnnotations.Clear();

            foreach (MarkerAnnotationBehaviour behaviour in _activeMarkerAnnotations)
            {
                _markerAnnotationPool.Release(behaviour);
            }

            _activeMarkerAnnotations.Clear();

            foreach (CommentAnnotationBehaviour behaviour in _activeCommentAnnotations)
            {
                _commentAnnotationPool.Release(behaviour);
            }

            _activeCommentAnnotations.Clear();

            foreach (TextFieldAnnotationBehaviour textFieldAnnotationBehaviour in _activeTextAnnotations)
            {
                _textAnnotationPool.Release(textFieldAnnotationBehaviour);
            }

            _activeTextAnnotations.Clear();
        }

        private static void GetBehavior(AnnotationBaseBehaviour annotationBaseBehaviour)
        {
            annotationBaseBehaviour.GameObject.SetActive(true);
        }

        /// <summary>
        /// Reparenting to the default container detaches a released instance from wherever it was
        /// placed, so the next Get hands it out under the same parent as a freshly made one.
        /// </summary>
        private void ReleaseBehavior(AnnotationBaseBehaviour annotationBaseBehaviour)
        {
            annotationBaseBehaviour.GameObject.SetActive(false);
            annotationBaseBehaviour.Transform.SetParent(_defaultContainer);
        }

        /// <summary>
        /// The null check uses Unity's overloaded equality, so an instance already destroyed
        /// elsewhere is skipped instead of throwing when its gameObject is read.
        /// </summary>
        private static void DestroyBehavior(MonoBehaviour monoBehaviour)
        {
            if (monoBehaviour == null) return;

            UnityEngine.Object.Destroy(monoBehaviour.gameObject);
        }

        /// <summary>
        /// Dispatches on the runtime type to the matching pool and tracking list. An instance of
        /// any other AnnotationBaseBehaviour subtype matches no case and is neither released nor
        /// untracked.
        /// </summary>
        public void ReleaseAnnotation(AnnotationBaseBehaviour annotation)
        {
            switch (annotation)
            {
                case BasicAnnotationBehaviour basicAnnotation:
                    _basicAnnotationPool.Release(basicAnnotation);
                    _activeBasicAnnotations.Remove(basicAnnotation);
                    break;
                case MarkerAnnotationBehaviour markerAnnotation:
                    _markerAnnotationPool.Release(markerAnnotation);
                    _activeMarkerAnnotations.Remove(markerAnnotation);
                    break;
                case CommentAnnotationBehaviour commentAnnotation:
                    _commentAnnotationPool.Release(commentAnnotation);
                    _activeCommentAnnotations.Remove(commentAnnotation);
                    break;
                case TextFieldAnnotationBehaviour textAnnotation:
                    _textAnnotationPool.Release(textAnnotation);
                    _activeTextAnnotations.Remove(textAnnotation);
                    break;
            }
        }
    }
}
