// Stand-in for the Nobi UiRoundedCorners plug-in: ImageWithRoundedCorners finds its Image and refreshes the corner properties when enabled; only the members the code calls.
using UnityEngine;
using UnityEngine.UI;

namespace Nobi.UiRoundedCorners
{
    public class ImageWithRoundedCorners : MonoBehaviour
    {
        // Shader property that holds width, height, radius and border thickness.
        protected static readonly string Props = "_WidthHeightRadius";

        public float radius = 40f;
        public Image image;

        protected virtual void OnEnable()
        {
            if (image == null) image = GetComponent<Image>();
            if (image != null) Refresh();
        }

        public virtual void Refresh()
        {
            var rect = ((RectTransform)transform).rect;
            image.materialForRendering.SetVector(Props, new Vector4(rect.width, rect.height, radius * 2, 0));
        }
    }
}
