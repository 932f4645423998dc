/*
 * Holds a text annotation: the text, position, font size, color and line. Its constructors take a
 * Unity Color, convert an XMLColor channel by channel, or copy another annotation, and a negative
 * lineId is looked up from the y position.
 */
using System.Dynamic;
using UnityEngine;

namespace Melvotra.Model.Studio {
    public class TextAnnotation : AnnotationDataBase {
        public string Text;
        public int FontSize;
        public Color TextColor;

        public TextAnnotation(string text, Vector2 position, int fontSize, Color textColor, int lineId = -1) {
            Text = text;
            Position = position;
            FontSize = fontSize;
            TextColor = textColor;
            LineId = lineId >= 0 ? lineId : SETTINGS.GetLineId(position.y); //LineId==-1 die enthaltende Zeile des Textes nicht gefunden wurde
        }

        public TextAnnotation(string text, Vector2 position, int fontSize, XMLColor textColor, int lineId = -1) {
            Text = text;
            Position = position;
            FontSize = fontSize;
            TextColor = new Color(textColor.R, textColor.G, textColor.B, textColor.A);
            LineId = lineId >= 0 ? lineId : SETTINGS.GetLineId(position.y); //LineId==-1 die enthaltende Zeile des Textes nicht gefunden wurde
        }

        public TextAnnotation(TextAnnotation textAnnotation) {
            Text = textAnnotation.Text;
            Position = textAnnotation.Position;
            FontSize = textAnnotation.FontSize;
            TextColor = textAnnotation.TextColor;
            LineId = textAnnotation.LineId;
        }

        /// <summary>
        /// The argument must not be null. Position and TextColor use Unity's tolerance-based ==,
        /// while Text, FontSize and LineId must match exactly.
        /// </summary>
        public bool IsEqualTo(TextAnnotation other) {
            var compareResult = Text == other.Text;
            compareResult &= Position == other.Position;
            compareResult &= FontSize == other.FontSize;
            compareResult &= TextColor == other.TextColor;
            compareResult &= LineId == other.LineId;

            return compareResult;
        }

        /// <summary>
        /// Adds text, font size and color to the base hash with a multiply-by-prime step for each;
        /// Text must be non-null, and int overflow wraps.
        /// </summary>
        public override int GetHash() {
            var result = base.GetHash();
            result = result * 853 + Text.GetHashCode();
            result = result * 797 + FontSize.GetHashCode();
            result = result * 809 + TextColor.GetHashCode();

            return result;
        }
    }
}
