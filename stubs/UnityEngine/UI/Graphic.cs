// Stand-in for uGUI's Graphic and MaskableGraphic (UnityEngine.UI); plain: holds colour, material and the raycast flag; nothing is drawn, so the dirty calls and OnPopulateMesh do nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material
        {
            get => m_Material != null ? m_Material : s_DefaultUI ??= Canvas.GetDefaultCanvasMaterial();
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetNativeSize() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }

        /// <summary>
        /// Only clears the helper. uGUI's Graphic adds a quad covering the rect in the graphic's
        /// colour.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class VertexHelper
    {
        public void Clear() { }
    }
}
