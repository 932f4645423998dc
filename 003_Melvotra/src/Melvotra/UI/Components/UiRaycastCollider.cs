using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.UI.Components
{
    /// <summary>
    /// An invisible Graphic: it takes raycasts for touches but draws an empty mesh.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class UiRaycastCollider : Graphic
    {
        /// <summary>
        /// make it do nothing as it is reason of async render meshes
        /// </summary>
        public override void SetMaterialDirty()
        {
            return;
        }

        /// <summary>
        /// make it do nothing as it is reason of async render meshes
        /// </summary>
        public override void SetVerticesDirty()
        {
            return;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // No vertices are produced, so nothing is drawn, yet the rect still receives raycasts.
            vh.Clear();
        }
    }
}
