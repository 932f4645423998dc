// Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI) and their enums; plain: holds the string and settings; sizes are estimated from text length and font size; links are read from <link> tags.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }

    public class TMP_FontAsset : Object { }

    public struct TMP_LinkInfo
    {
        internal string m_Id, m_Text;
        public string GetLinkID() => m_Id;
        public string GetLinkText() => m_Text;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Link = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);
        private static readonly Regex s_Tag = new Regex("<[^>]*>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;

        public virtual string text { get => m_text; set { value ??= string.Empty; if (m_text == value) return; m_text = value; SetVerticesDirty(); } }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>
        /// Built fresh on every read by parsing the link tags, so it never goes stale. TextMesh Pro
        /// fills textInfo only when the mesh is generated, which is why callers there run
        /// ForceMeshUpdate before reading it.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                foreach (Match m in s_Link.Matches(m_text ?? ""))
                    links.Add(new TMP_LinkInfo { m_Id = m.Groups[1].Value, m_Text = s_Tag.Replace(m.Groups[2].Value, "") });
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }

        private Vector2 Measure(float wrapWidth) => TextMeasure.Size(s_Tag.Replace(m_text ?? "", ""), m_fontSize, 1.2f, wrapWidth);

        private float WrapWidth => rectTransform.rect.width;

        public float preferredWidth => Measure(0f).x;
        public float preferredHeight => Measure(WrapWidth).y;

        public Vector2 GetRenderedValues(bool onlyVisibleCharacters) => Measure(WrapWidth);
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_SelectionCaret : MaskableGraphic { }

    public static class TMP_TextUtilities
    {
        // Nothing is rendered, so no link is ever under the point.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
