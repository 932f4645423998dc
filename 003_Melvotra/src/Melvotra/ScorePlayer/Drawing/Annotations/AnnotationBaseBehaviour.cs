using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Editing;
using Melvotra.ScorePlayer.Pooling;
using Melvotra.ScorePlayer.Utils;
using Melvotra.UI.Components;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Melvotra.ScorePlayer.Drawing.Annotations
{
    /// <summary>
    /// One pooled annotation on a score line. It is placed from its data (position in unscaled score
    /// units) and the line it belongs to, follows the editor's mode for interactability, and lets
    /// the editor drag it; drags it does not take go on to the score behind it.
    /// </summary>
    public abstract class AnnotationBaseBehaviour : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField]
        protected UiRaycastCollider _raycastCollider;

        protected RectTransform _raycastColliderRectTransform;
        protected AnnotationDataBase _annotationData;

        private bool _isDragged;
        private float _appliedScale;

        public AnnotationDataBase AnnotationData => _annotationData;
        public ScoreLineData ScoreLineData { get; private set; }
        public RectTransform RectTransform { get; private set; }
        public Transform Transform { get; private set; }
        public GameObject GameObject { get; private set; }

        public float Scale => ScoreLineData.ScaleProvider.Scale;

        /// <summary>
        /// An annotation the editor has just created is not on a score line yet; its line data has
        /// no parent line until the drop or the first stroke places it.
        /// </summary>
        public bool IsTemporary => ScoreLineData == null || ScoreLineData.LineParent == null;

        /// <summary>
        /// The point of the annotation that its data position refers to.
        /// </summary>
        public abstract Vector2 AnnotationPivot { get; }
        protected abstract bool IsDraggable { get; }
        protected virtual bool PropagateDragEvents => true;
        protected abstract AnnotationTypeFlags AnnotationType { get; }

        private bool IsEditable
        {
            get
            {
                var editor = SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance;
                return editor != null && editor.EditableAnnotations.HasFlag(AnnotationType);
            }
        }

        protected virtual void Awake()
        {
            Transform = transform;
            RectTransform = (RectTransform)transform;
            GameObject = gameObject;
            _raycastColliderRectTransform = _raycastCollider.rectTransform;

            // Anchored at the container's centre, which is the origin of the score conversions.
            RectTransform.anchorMin = RectTransform.anchorMax = Vector2.one * 0.5f;
            RectTransform.pivot = AnnotationPivot;
        }

        protected virtual void OnEnable()
        {
            var editor = SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance;
            if (editor != null)
                editor.EditingModeChanged.AddListener(OnEditingModeChanged);
            SetInteractability(IsEditable);
        }

        protected virtual void OnDisable()
        {
            var editor = SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance;
            if (editor != null)
                editor.EditingModeChanged.RemoveListener(OnEditingModeChanged);
            _isDragged = false;
        }

        /// <summary>
        /// Placed annotations are laid out again when the scale changes, e.g. after the window was
        /// resized.
        /// </summary>
        protected virtual void Update()
        {
            if (IsTemporary || Mathf.Approximately(_appliedScale, Scale))
                return;
            UpdatePositionAndScale();
        }

        /// <summary>
        /// Binds the annotation to a line and its data. The annotation moves under the line's
        /// container and the line's parent tracks it, so releasing the line releases it too.
        /// </summary>
        public void Setup(ScoreLineData scoreLineData, AnnotationDataBase annotationData)
        {
            if (!IsTemporary)
                ScoreLineData.LineParent.StopTrackingAnnotation(this);

            ScoreLineData = scoreLineData;
            _annotationData = annotationData;
            Transform.SetParent(scoreLineData.Container, false);

            if (!IsTemporary)
                ScoreLineData.LineParent.TrackAnnotation(this);

            Setup();
        }

        /// <summary>
        /// Applies the data to the subclass's own components.
        /// </summary>
        protected virtual void Setup()
        {
        }

        public virtual void UpdatePositionAndScale()
        {
            _appliedScale = Scale;
            // LineStart is already scaled, while the conversion expects the line top in score
            // units.
            RectTransform.anchoredPosition = ScoreAnnotationUtils.ConvertPositionInScoreToAnchoredPosition(
                _annotationData.Position, Scale, ScoreLineData.Container.rect.size,
                ScoreLineData.LineStart / Scale, ScoreLineData.WholeSheetHeight);
        }

        public abstract bool IsEqualTo(AnnotationBaseBehaviour other);

        protected virtual void SetInteractability(bool interactable)
        {
            _raycastCollider.raycastTarget = interactable;
        }

        /// <summary>
        /// The label is the annotation's index in its sheet list; it names the object in the
        /// hierarchy.
        /// </summary>
        public void SetLabel(int label)
        {
            GameObject.name = $"{AnnotationType} {label}";
        }

        /// <summary>
        /// The edited annotation is drawn above its neighbours while it is dragged or painted.
        /// </summary>
        public void StartEditing()
        {
            Transform.SetAsLastSibling();
        }

        /// <summary>
        /// A new annotation that never reached a score line goes back to the pool; a placed one
        /// returns to the position its data holds, which undoes a drag that found no line.
        /// </summary>
        public void StopEditing()
        {
            if (IsTemporary)
            {
                Release();
                return;
            }

            UpdatePositionAndScale();
        }

        public void Delete(bool registerUndo)
        {
            // The eraser can hit one annotation through several children in one sweep; once
            // released the annotation is inactive and later calls are ignored.
            if (!GameObject.activeSelf)
                return;

            if (registerUndo)
                LazySingleton<AnnotationUndoManager>.Instance.RegisterAnnotationDeletion(this);

            Release();
        }

        private void Release()
        {
            if (IsTemporary)
                PersistentSingletonPrefab<StudioPoolingManager>.Instance.AnnotationsPooler.ReleaseAnnotation(this);
            else
                ScoreLineData.LineParent.ReleaseAnnotation(this);
        }

        /// <summary>
        /// Returns the point relative to the annotation's pivot in unscaled score units, the way
        /// annotation data stores its points.
        /// </summary>
        protected Vector2 TransformScreenPointToLocalPosition(Vector2 screenPoint)
        {
            var camera = GetComponentInParent<Canvas>().rootCanvas.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, screenPoint, camera, out Vector2 localPosition);
            return localPosition / Scale;
        }

        private void OnEditingModeChanged(EditingMode editingMode)
        {
            SetInteractability(IsEditable);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDragged = IsDraggable && IsEditable &&
                         SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance.BeginDraggingExistingAnnotation(this);
            if (!_isDragged && PropagateDragEvents)
                ExecuteEvents.ExecuteHierarchy(Transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_isDragged)
                SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance.DragAnnotation();
            else if (PropagateDragEvents)
                ExecuteEvents.ExecuteHierarchy(Transform.parent.gameObject, eventData, ExecuteEvents.dragHandler);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_isDragged)
            {
                _isDragged = false;
                SingletonMonoBehavior<ScoreAnnotationsEditor>.Instance.EndDraggingAnnotation();
            }
            else if (PropagateDragEvents)
            {
                ExecuteEvents.ExecuteHierarchy(Transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
            }
        }
    }
}
