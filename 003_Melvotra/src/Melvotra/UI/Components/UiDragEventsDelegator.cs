/*
 * Forwards the begin-drag, drag and end-drag callbacks the EventSystem sends to this object on to
 * UnityEvents. Other components can listen to them without implementing the handler interfaces,
 * and an unassigned event is skipped by the null-conditional invoke.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Melvotra.UI.Components
{
    public class UiDragEventsDelegator : MonoBehaviour,
        IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [HideInInspector] //Hide for works with serializable class Event.<UnitEvent.<PointerEventData>> ..
        public UnityEvent<PointerEventData> Drag;
        [HideInInspector]
        public UnityEvent<PointerEventData> BeginDrag;
        [HideInInspector]
        public UnityEvent<PointerEventData> EndDrag;

        public void OnDrag(PointerEventData eventData) => Drag?.Invoke(eventData);
        public void OnBeginDrag(PointerEventData eventData) => BeginDrag?.Invoke(eventData);
        public void OnEndDrag(PointerEventData eventData) => EndDrag?.Invoke(eventData);
    }
}
