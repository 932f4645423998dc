/*
 * Collects every UI raycast hit at a screen position by building a pointer event for the current
 * EventSystem and running all its raycasters; EventSystem.current must be set, since both steps
 * use it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melvotra.NewStudio.Utils
{
    public class UiUtils
    {
        public static List<RaycastResult> GetAllRaycastHitsAtScreenPosition(Vector2 screenPosition)
        {
            var data = new PointerEventData(EventSystem.current);
            data.position = screenPosition;
            var hitUIElementList = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, hitUIElementList);
            return hitUIElementList;
        }
    }
}
