// Stand-in for uGUI's ScrollRect (UnityEngine.UI); plain: the normalized positions are computed from the content and viewport rects and move content.anchoredPosition; a drag moves the content by its delta; no inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get; set; }

        private RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { if (Move(value.x, 0) | Move(value.y, 1)) m_OnValueChanged.Invoke(normalizedPosition); }
        }

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set { if (Move(value, 0)) m_OnValueChanged.Invoke(normalizedPosition); } }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set { if (Move(value, 1)) m_OnValueChanged.Invoke(normalizedPosition); } }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null || !IsActive()) return;
            var d = eventData.delta;
            m_Content.anchoredPosition += new Vector2(m_Horizontal ? d.x : 0f, m_Vertical ? d.y : 0f);
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        // Content bounds (min, size) along an axis, in the viewport's space.
        private void Bounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            var view = viewRect;
            Rect vr = view.rect, cr = m_Content.rect;
            Vector3 a = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMin, cr.yMin, 0f)));
            Vector3 b = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(cr.xMax, cr.yMax, 0f)));
            contentMin = Mathf.Min(a[axis], b[axis]);
            contentSize = Mathf.Abs(b[axis] - a[axis]);
            viewMin = axis == 0 ? vr.xMin : vr.yMin;
            viewSize = axis == 0 ? vr.width : vr.height;
            // Content smaller than the viewport is taken as filling it, grown from its pivot (so content at the top stays there).
            if (contentSize < viewSize)
            {
                contentMin -= (viewSize - contentSize) * m_Content.pivot[axis];
                contentSize = viewSize;
            }
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            Bounds(axis, out float cMin, out float cSize, out float vMin, out float vSize);
            if (cSize <= vSize || Mathf.Approximately(cSize, vSize)) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        // Moves the content so the hidden part before the viewport is value × (content size − viewport size); tells whether it moved.
        private bool Move(float value, int axis)
        {
            if (m_Content == null) return false;
            Bounds(axis, out float cMin, out float cSize, out float vMin, out float vSize);
            float offset = vMin - value * (cSize - vSize) - cMin;
            if (!(Mathf.Abs(offset) > 0.01f)) return false; // as uGUI: moves only when the difference is more than 0.01, which NaN never is
            var p = m_Content.anchoredPosition;
            p[axis] += offset;
            m_Content.anchoredPosition = p;
            return true;
        }
    }
}
