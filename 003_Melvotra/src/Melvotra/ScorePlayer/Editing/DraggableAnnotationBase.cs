/*
 * Base class for palette items dragged onto the score. It implements Unity's drag handler
 * interfaces, hides its own image while a drag is in progress and relays begin, drag and end as
 * events; the begin event carries the item itself. If no image is assigned, it falls back to the
 * first child Image, both in Awake and on editor validation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Editing
{
    public abstract class DraggableAnnotationBase : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] private Image _annotationImage;

        [HideInInspector]
        public UnityEvent<DraggableAnnotationBase> AnnotationDragStarted = new UnityEvent<DraggableAnnotationBase>();
        [HideInInspector]
        public UnityEvent AnnotationDragEnded = new UnityEvent();
        [HideInInspector]
        public UnityEvent AnnotationDrag = new UnityEvent();

        public Sprite AnnotationSprite => _annotationImage.sprite;
        public RectTransform RectTransform { get; private set; }

        #region Unity Methods
        protected virtual void Awake()
        {
            // The cast throws if the object has a plain Transform, so subclasses must sit on UI
            // objects.
            RectTransform = (RectTransform) transform;
            Setup();
        }

        protected virtual void OnValidate()
        {
            Setup();
        }

        protected virtual void Setup()
        {
            if (_annotationImage == null)
            {
                // GetComponentInChildren also searches this object itself, so an Image on the
                // item's own object is found first.
                _annotationImage = GetComponentInChildren<Image>();
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            AnnotationDrag.Invoke();
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // The palette image is hidden for the whole drag and is shown again in OnEndDrag.
            ToggleVisibility(false);
            AnnotationDragStarted.Invoke(this);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            ToggleVisibility(true);
            AnnotationDragEnded.Invoke();
        }
        #endregion

        protected virtual void ToggleVisibility(bool isVisible)
        {
            _annotationImage.enabled = isVisible;
        }
    }
}
