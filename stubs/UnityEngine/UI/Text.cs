// Stand-in for uGUI's Text (UnityEngine.UI); plain: holds the string and font settings; preferred sizes are estimated from text length and font size, wrapped to the rect's width.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private int m_MaxSize = 40;

        public virtual string text { get => m_Text; set { value ??= string.Empty; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }

        public virtual float preferredWidth => TextMeasure.Size(m_Text, m_FontSize, 1.15f * m_LineSpacing, 0f).x;
        public virtual float preferredHeight => TextMeasure.Size(m_Text, m_FontSize, 1.15f * m_LineSpacing, rectTransform.rect.width).y;
    }

    // Plain estimate of laid-out text: each character is half the font size wide; a line is the font size times the line height.
    internal static class TextMeasure
    {
        public static Vector2 Size(string text, float fontSize, float lineHeight, float wrapWidth)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            float charWidth = fontSize * 0.5f;
            int perLine = wrapWidth > 0f ? Mathf.Max(1, (int)(wrapWidth / charWidth)) : int.MaxValue;
            int lines = 0, longest = 0;
            foreach (var line in text.Split('\n'))
            {
                lines += line.Length == 0 ? 1 : (line.Length - 1) / perLine + 1;
                longest = Mathf.Max(longest, Mathf.Min(line.Length, perLine));
            }
            return new Vector2(longest * charWidth, lines * fontSize * lineHeight);
        }
    }
}
