/*
 * Points are converted through the camera and the rect's own transform. The containment test
 * widens the local rect by the offset, with x on the left, y at the bottom, z on the right and w
 * at the top.
 */
namespace UnityEngine
{
    /// <summary>
    /// Screen/rect conversions. With an overlay canvas (or no camera), world space is screen pixels, so a
    /// screen point maps through the rect's own transform.
    /// </summary>
    public static class RectTransformUtility
    {
        private static Vector3 ScreenToWorld(Camera cam, Vector2 screenPoint, RectTransform rect)
        {
            if (cam == null) return new Vector3(screenPoint.x, screenPoint.y, rect != null ? rect.position.z : 0f);
            // With a camera, the screen point is placed at a depth equal to the rect's world z.
            // Unity instead intersects the camera ray with the rectangle's plane and returns false
            // when the ray misses; here any non-null rect gives true.
            return cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect != null ? rect.position.z : 0f));
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            if (rect == null) return false;
            worldPoint = ScreenToWorld(cam, screenPoint, rect);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => RectangleContainsScreenPoint(rect, screenPoint, cam, Vector4.zero);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            r.xMin -= offset.x; r.yMin -= offset.y; r.xMax += offset.z; r.yMax += offset.w;
            return r.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>
        /// Both pixel-adjust methods return their input unchanged, while Unity snaps to whole
        /// pixels on a pixel-perfect canvas.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform != null ? rectTransform.rect : default;

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rects = child != null ? child.GetComponentsInChildren<RectTransform>(false) : new RectTransform[0];
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var corners = new Vector3[4];
            foreach (var r in rects)
            {
                r.GetWorldCorners(corners);
                foreach (var c in corners)
                {
                    var p = root.InverseTransformPoint(c);
                    min = Vector3.Min(p, min);
                    max = Vector3.Max(p, max);
                }
            }
            var b = new Bounds(min, Vector3.zero);
            b.Encapsulate(max);
            return b;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                for (int i = 0; i < rect.childCount; i++)
                    if (rect.GetChild(i) is RectTransform c) FlipLayoutOnAxis(c, axis, false, true);
            Vector2 pivot = rect.pivot; pivot[axis] = 1f - pivot[axis]; rect.pivot = pivot;
            if (keepPositioning) return;
            Vector2 ap = rect.anchoredPosition; ap[axis] = -ap[axis]; rect.anchoredPosition = ap;
            Vector2 amin = rect.anchorMin, amax = rect.anchorMax;
            float t = amin[axis]; amin[axis] = 1f - amax[axis]; amax[axis] = 1f - t;
            rect.anchorMin = amin; rect.anchorMax = amax;
        }

        public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                for (int i = 0; i < rect.childCount; i++)
                    if (rect.GetChild(i) is RectTransform c) FlipLayoutAxes(c, false, true);
            rect.pivot = new Vector2(rect.pivot.y, rect.pivot.x);
            rect.sizeDelta = new Vector2(rect.sizeDelta.y, rect.sizeDelta.x);
            if (keepPositioning) return;
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.y, rect.anchoredPosition.x);
            rect.anchorMin = new Vector2(rect.anchorMin.y, rect.anchorMin.x);
            rect.anchorMax = new Vector2(rect.anchorMax.y, rect.anchorMax.x);
        }
    }
}
