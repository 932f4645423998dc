/*
 * Keeps each node's local position, rotation and scale plus a list of children, and works out
 * world values by walking up the parent chain, applying each ancestor's scale, rotation and offset
 * in turn. Setters for world values convert back through the parent's inverse. SetParent rebuilds
 * both children lists, can keep the world pose, and then starts or stops activation of the subtree
 * when its active state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    /// <summary>Position, rotation, scale and the parent/child hierarchy, with real (affine) world math.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; } = true;
        public int hierarchyCapacity { get; set; } = 1024;
        public int hierarchyCount => CountHierarchy(this);
        private static int CountHierarchy(Transform t) { int n = 1; foreach (var c in t.m_Children) n += CountHierarchy(c); return n; }

        // ---- local values (RectTransform derives localPosition/localScale for driven canvases) ----

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 v) => m_LocalPosition = v;
        internal virtual Vector3 GetLocalScale() => m_LocalScale;

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set { SetLocalPosition(value); hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get => GetLocalScale();
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set { m_LocalRotation = Quaternion.Euler(value); hasChanged = true; }
        }

        // ---- world values ----

        public Vector3 position
        {
            get => ReferenceEquals(m_Parent, null) ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// This multiplies parent and local scales axis by axis and ignores rotation, so under a
        /// rotated parent with non-uniform scale it differs from Unity, which derives lossyScale
        /// from the world matrix.
        /// </summary>
        public Vector3 lossyScale => ReferenceEquals(m_Parent, null) ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { this.localPosition = localPosition; this.localRotation = localRotation; }
        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation) { position = this.position; rotation = this.rotation; }

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = localPosition + m_LocalRotation * Vector3.Scale(localScale, position);
            return ReferenceEquals(m_Parent, null) ? p : m_Parent.TransformPoint(p);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = ReferenceEquals(m_Parent, null) ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
            return DivideSafe(p, localScale);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(localScale, vector);
            return ReferenceEquals(m_Parent, null) ? v : m_Parent.TransformVector(v);
        }
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = ReferenceEquals(m_Parent, null) ? vector : m_Parent.InverseTransformVector(vector);
            return DivideSafe(Quaternion.Inverse(m_LocalRotation) * v, localScale);
        }

        private static Vector3 DivideSafe(Vector3 v, Vector3 s)
            => new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if (relativeTo != null) position += relativeTo.TransformDirection(translation);
            else position += translation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);

        /// <summary>
        /// This is rebuilt from the world position, rotation and lossyScale, so under a rotated
        /// parent with non-uniform scale it drops the skew that Unity's chained parent matrices
        /// keep.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        // ---- hierarchy ----

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }


        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.m_Parent, null)) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_Destroyed) return;
            if (!ReferenceEquals(parent, null) && parent.m_Destroyed) parent = null;
            if (ReferenceEquals(parent, m_Parent)) return;
            for (Transform t = parent; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot set the parent of the GameObject '" + name + "' to one of its children.");
                    return;
                }
            }
            Vector3 worldPos = default, worldScale = default;
            Quaternion worldRot = default;
            if (worldPositionStays)
            {
                worldPos = position;
                worldRot = rotation;
                worldScale = lossyScale;
            }
            bool wasActive = m_GameObject.activeInHierarchy;
            if (!ReferenceEquals(m_Parent, null)) m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (!ReferenceEquals(parent, null))
            {
                parent.m_Children.Add(this);
                m_GameObject.m_DontDestroyOnLoad = false;
            }
            if (worldPositionStays)
            {
                rotation = worldRot;
                Vector3 ps = ReferenceEquals(parent, null) ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(ps.x != 0 ? worldScale.x / ps.x : worldScale.x, ps.y != 0 ? worldScale.y / ps.y : worldScale.y, ps.z != 0 ? worldScale.z / ps.z : worldScale.z);
                position = worldPos;
            }
            hasChanged = true;
            OnParentChanged();
            bool nowActive = m_GameObject.activeInHierarchy;
            if (!wasActive && nowActive) Engine.ActivateTree(m_GameObject);
            else if (wasActive && !nowActive) Engine.DeactivateTree(m_GameObject);
        }

        internal virtual void OnParentChanged() { }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        [Obsolete("use Transform.childCount instead.")]
        public int GetChildCount() => m_Children.Count;

        public int GetSiblingIndex()
        {
            // A root transform always gives 0 in this stub, unlike Unity, where root objects
            // report their order among the scene's roots.
            if (ReferenceEquals(m_Parent, null)) return 0;
            return m_Parent.m_Children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // On a root transform this stub does nothing, while Unity reorders the object among
            // the scene's roots.
            if (ReferenceEquals(m_Parent, null)) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() { if (!ReferenceEquals(m_Parent, null)) SetSiblingIndex(m_Parent.m_Children.Count); }

        public void DetachChildren()
        {
            foreach (var c in m_Children.ToArray()) c.SetParent(null, true);
        }

        /// <summary>Finds a child by name, or by a path "a/b/c" of names; inactive children are found too.</summary>
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { current = current.m_Parent; if (ReferenceEquals(current, null)) return null; continue; }
                Transform found = null;
                foreach (var c in current.m_Children)
                    if (!c.m_Destroyed && c.m_GameObject.m_Name == part) { found = c; break; }
                if (found == null) return null;
                current = found;
            }
            return current;
        }

        [Obsolete("FindChild has been deprecated. Use Find instead (UnityUpgradable) -> Find([mscorlib] System.String)", false)]
        public Transform FindChild(string n) => Find(n);

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !ReferenceEquals(t, null); t = t.m_Parent)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }
}
