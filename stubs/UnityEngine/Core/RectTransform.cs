/*
 * Only anchorMin, anchorMax, anchoredPosition, sizeDelta and pivot are stored. The rect, the local
 * position and the corners are recomputed from these and the parent's size on every read.
 */
using System;

namespace UnityEngine
{
    /// <summary>
    /// UI transform. Stores anchors, pivot, anchoredPosition and sizeDelta as Unity does; rect and
    /// localPosition are computed from them and the parent's rect. A root RectTransform holding a
    /// screen-space Canvas is driven by the screen size, as Unity drives it.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public delegate void ReapplyDrivenProperties(RectTransform driven);
        public static event ReapplyDrivenProperties reapplyDrivenProperties;

        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition = Vector2.zero;
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 anchorMin
        {
            get => IsDrivenCanvas ? Vector2.zero : m_AnchorMin;
            set { m_AnchorMin = value; Changed(); }
        }

        public Vector2 anchorMax
        {
            get => IsDrivenCanvas ? Vector2.zero : m_AnchorMax;
            set { m_AnchorMax = value; Changed(); }
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set { m_Pivot = value; Changed(); }
        }

        public Vector2 anchoredPosition
        {
            get => IsDrivenCanvas ? (Vector2)DrivenLocalPosition : m_AnchoredPosition;
            set { m_AnchoredPosition = value; Changed(); }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
            set { m_AnchoredPosition = new Vector2(value.x, value.y); m_LocalPosition.z = value.z; Changed(); }
        }

        public Vector2 sizeDelta
        {
            get => IsDrivenCanvas ? DrivenCanvasSize : m_SizeDelta;
            set { m_SizeDelta = value; Changed(); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition - Vector2.Scale(sizeDelta, pivot));
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - (anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot));
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = GetSize();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Object drivenByObject { get; set; }

        internal Vector2 GetSize()
        {
            if (IsDrivenCanvas) return DrivenCanvasSize;
            Vector2 parentSize = GetParentSize();
            return Vector2.Scale(parentSize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
        }

        internal Vector2 GetParentSize()
        {
            if (m_Parent is RectTransform prt) return prt.GetSize();
            return Vector2.zero;
        }

        // ---- driven root canvas ----

        private Canvas DrivingCanvas
        {
            get
            {
                if (!ReferenceEquals(m_Parent, null) || m_GameObject == null) return null;
                var c = m_GameObject.GetComponent<Canvas>();
                if (c == null || c.renderMode == RenderMode.WorldSpace) return null;
                return c;
            }
        }

        internal bool IsDrivenCanvas => DrivingCanvas != null;

        private Vector2 DrivenCanvasSize
        {
            get
            {
                var c = DrivingCanvas;
                float sf = c != null && c.scaleFactor > 0f ? c.scaleFactor : 1f;
                return new Vector2(Screen.width / sf, Screen.height / sf);
            }
        }

        private Vector3 DrivenLocalPosition => new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);

        internal override Vector3 GetLocalScale()
        {
            var c = DrivingCanvas;
            if (c != null) { float sf = c.scaleFactor > 0f ? c.scaleFactor : 1f; return new Vector3(sf, sf, sf); }
            return m_LocalScale;
        }

        // ---- localPosition from anchoredPosition ----

        private Vector2 AnchorReference()
        {
            if (!(m_Parent is RectTransform prt)) return Vector2.zero;
            Rect pr = prt.rect;
            Vector2 anchor = new Vector2(
                Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return pr.min + Vector2.Scale(pr.size, anchor);
        }

        internal override Vector3 GetLocalPosition()
        {
            if (IsDrivenCanvas) return DrivenLocalPosition;
            Vector2 p = AnchorReference() + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            m_LocalPosition.z = v.z;
            m_AnchoredPosition = new Vector2(v.x, v.y) - AnchorReference();
            Changed();
        }

        private void Changed()
        {
            // A change only sets hasChanged here. Unity also sends OnRectTransformDimensionsChange
            // to components when the size changes, which this stub never does.
            hasChanged = true;
        }

        // ---- helpers ----

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            Vector2 a = m_AnchorMin; a[axis] = anchorValue; m_AnchorMin = a;
            a = m_AnchorMax; a[axis] = anchorValue; m_AnchorMax = a;
            Vector2 sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            Vector2 ap = m_AnchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            m_AnchoredPosition = ap;
            Changed();
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            sd[i] = size - GetParentSize()[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = sd;
            Changed();
        }

        /// <summary>
        /// Empty in this stub because every derived value is computed on read; in Unity this call
        /// forces the cached layout data to be recalculated.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        internal static void SendReapplyDrivenProperties(RectTransform driven) => reapplyDrivenProperties?.Invoke(driven);
    }

    public enum DrivenTransformProperties
    {
        None = 0,
        All = -1,
        AnchoredPositionX = 2,
        AnchoredPositionY = 4,
        AnchoredPositionZ = 8,
        Rotation = 16,
        ScaleX = 32,
        ScaleY = 64,
        ScaleZ = 128,
        AnchorMinX = 256,
        AnchorMinY = 512,
        AnchorMaxX = 1024,
        AnchorMaxY = 2048,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192,
        PivotX = 16384,
        PivotY = 32768,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
        AnchoredPosition3D = AnchoredPosition | AnchoredPositionZ,
        Scale = ScaleX | ScaleY | ScaleZ,
        AnchorMin = AnchorMinX | AnchorMinY,
        AnchorMax = AnchorMaxX | AnchorMaxY,
        Anchors = AnchorMin | AnchorMax,
        SizeDelta = SizeDeltaX | SizeDeltaY,
        Pivot = PivotX | PivotY,
    }

    /// <summary>Records which RectTransform properties a layout component drives (no effect here).</summary>
    public struct DrivenRectTransformTracker
    {
        public static bool CanRecordModifications() => true;
        public static void StopRecordingUndo() { }
        public static void StartRecordingUndo() { }
        /// <summary>
        /// Add and both Clear overloads do nothing, so no property is marked as driven and
        /// Clear(true) reverts nothing, unlike Unity, where driven properties are tracked and can
        /// be reverted.
        /// </summary>
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
        public void Clear(bool revertValues) { }
    }
}
