/*
 * Holds the data for a comment box on the score: a numbered title, a description, font sizes and
 * colors for both, a width, a highlight flag, an edit date and the line it belongs to. Of its
 * three constructors, one takes Unity colors, one converts XMLColor values, and one copies another
 * box. When no edit date is given, the current time is stamped; a negative line id is looked up
 * from the y position. IsEqualTo compares every field, and GetHash folds the fields into one
 * integer on top of the base hash.
 */
using System;
using UnityEngine;

namespace Melvotra.Model.Studio {
    public class CommentBox : AnnotationDataBase {
        public static readonly Color DefaultTitleColor = Color.black;
        public const int DefaultTitleFontSize = 30;

        public int NumericTitle;
        public string Title;
        public string Description;
        public int FontSize;
        public Color TextColor;
        public int TitleFontSize;
        public Color TitleTextColor;
        public float Width;
        public string EditDate;
        public bool NeedHighlight;

        /// <summary>
        /// Any negative lineId, not only the default -1, makes the line id be looked up; an
        /// editDate that is empty, as by default, is replaced with the current time.
        /// </summary>
        public CommentBox(Vector2 position, int numericTitle, string title, string description, int fontSize, Color textColor, int titleFontSize, Color titleTextColor, float width, bool needHighlight,
            string editDate = "", int lineId = -1) {
            Position = position;
            NumericTitle = numericTitle;
            Title = title;
            Description = description;
            FontSize = fontSize;
            TextColor = textColor;
            TitleFontSize = titleFontSize;
            TitleTextColor = titleTextColor;
            Width = width;
            NeedHighlight = needHighlight;
            EditDate = editDate == "" ? GetCurrentDate() : editDate;
            LineId = lineId >= 0 ? lineId : SETTINGS.GetLineId(position.y); //LineId==-1 die enthaltende Zeile des Kommentars nicht gefunden wurde
        }

        public CommentBox(Vector2 position, int numericTitle, string title, string description, int fontSize, XMLColor textColor, int titleFontSize, XMLColor titleTextColor, float width, bool needHighlight,
            string editDate = "", int lineId = -1) {
            Position = position;
            NumericTitle = numericTitle;
            Title = title;
            Description = description;
            FontSize = fontSize;
            // The XMLColor channels are copied into a Unity Color in R, G, B, A order; the title
            // color below is converted the same way.
            TextColor = new Color(textColor.R, textColor.G, textColor.B, textColor.A);
            TitleFontSize = titleFontSize;
            TitleTextColor = new Color(titleTextColor.R, titleTextColor.G, titleTextColor.B, titleTextColor.A);
            Width = width;
            NeedHighlight = needHighlight;
            EditDate = editDate == "" ? GetCurrentDate() : editDate;
            LineId = lineId >= 0 ? lineId : SETTINGS.GetLineId(position.y);
        }

        /// <summary>
        /// Every copied field is a struct or a string, so the copy shares nothing that can be
        /// changed through the source.
        /// </summary>
        public CommentBox(CommentBox commentBox) {
            Position = commentBox.Position;
            NumericTitle = commentBox.NumericTitle;
            Title = commentBox.Title;
            Description = commentBox.Description;
            FontSize = commentBox.FontSize;
            TextColor = commentBox.TextColor;
            TitleFontSize = commentBox.TitleFontSize;
            TitleTextColor = commentBox.TitleTextColor;
            Width = commentBox.Width;
            NeedHighlight = commentBox.NeedHighlight;
            EditDate = commentBox.EditDate;
            LineId = commentBox.LineId;
        }

        /// <summary>
        /// Formats the local time with SETTINGS.CB_DATE_FORMAT; the constructors call it when no
        /// edit date is given.
        /// </summary>
        public static string GetCurrentDate() {
            return DateTime.Now.ToString(SETTINGS.CB_DATE_FORMAT);
        }

        /// <summary>
        /// The argument must not be null. Unity's == on Vector2 and Color allows a small tolerance,
        /// and Width uses Mathf.Approximately, so tiny float differences still count as equal; the
        /// other fields must match exactly.
        /// </summary>
        public bool IsEqualTo(CommentBox commentBox) {
            var compareResult = Position == commentBox.Position;
            compareResult &= NumericTitle == commentBox.NumericTitle;
            compareResult &= Title == commentBox.Title;
            compareResult &= Description == commentBox.Description;
            compareResult &= FontSize == commentBox.FontSize;
            compareResult &= TextColor == commentBox.TextColor;
            compareResult &= TitleFontSize == commentBox.TitleFontSize;
            compareResult &= TitleTextColor == commentBox.TitleTextColor;
            compareResult &= Mathf.Approximately(Width, commentBox.Width);
            compareResult &= NeedHighlight == commentBox.NeedHighlight;
            compareResult &= EditDate == commentBox.EditDate;
            compareResult &= LineId == commentBox.LineId;

            return compareResult;
        }

        /// <summary>
        /// Each step multiplies by a prime and adds one field's hash; int arithmetic wraps on
        /// overflow. Title, Description and EditDate must be non-null. Example: a base hash of 7
        /// and NumericTitle 2 give 7 * 1181 + 2 = 8269 after the first step.
        /// </summary>
        public override int GetHash() {
            var result = base.GetHash();
            result = result * 1181 + NumericTitle.GetHashCode();
            result = result * 1187 + Title.GetHashCode();
            result = result * 659  + Description.GetHashCode();
            result = result * 647  + FontSize.GetHashCode();
            result = result * 521  + TextColor.GetHashCode();
            result = result * 523  + TitleFontSize.GetHashCode();
            result = result * 541  + TitleTextColor.GetHashCode();
            result = result * 419  + Width.GetHashCode();
            result = result * 421  + NeedHighlight.GetHashCode();
            result = result * 431  + EditDate.GetHashCode();

            return result;
        }
    }
}
