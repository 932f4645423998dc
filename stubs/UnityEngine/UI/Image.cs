// Stand-in for uGUI's Image and RawImage (UnityEngine.UI); plain: hold the sprite or texture; SetNativeSize sizes the rect from it.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : null;

        public override void SetNativeSize()
        {
            if (m_Sprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Uses the sprite's pixel rect as it is. uGUI divides it by the sprite's pixels per
            // unit over the canvas's reference pixels per unit.
            rectTransform.sizeDelta = m_Sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }
}
