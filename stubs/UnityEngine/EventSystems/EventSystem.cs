// Stand-in for uGUI's EventSystem; plain: holds the selection (sending OnSelect/OnDeselect) and casts rays at the graphics' rects (nothing is drawn).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        private GameObject m_CurrentSelected;

        // Every Unity scene holds one; a scene built without it gets one on first use.
        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = FindObjectOfType<EventSystem>();
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        protected override void OnEnable() { if (s_Current == null) s_Current = this; }
        protected override void OnDisable() { if (s_Current == this) s_Current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == m_CurrentSelected) return;
            var pointer = new BaseEventData(this);
            var old = m_CurrentSelected;
            m_CurrentSelected = selected;
            if (old != null) ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
            if (selected != null) ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
        }

        /// <summary>The shown graphics that take rays and whose rect holds the point, the one drawn last (the later root, then the later sibling) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(FindObjectsOfType<UI.Graphic>()
                .Where(g => g.raycastTarget && g.isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position))
                .OrderByDescending(g => DrawOrder(g.transform), Comparer<List<int>>.Create((a, b) => a.Zip(b, (x, y) => x.CompareTo(y)).FirstOrDefault(c => c != 0, a.Count.CompareTo(b.Count))))
                .Select(g => new RaycastResult { gameObject = g.gameObject, screenPosition = eventData.position }));
        }

        private static List<int> DrawOrder(Transform t) => t.parent == null ? new List<int> { t.gameObject.GetInstanceID() } : DrawOrder(t.parent).Append(t.GetSiblingIndex()).ToList();
    }
}
