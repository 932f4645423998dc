/*
 * Builds a JSON string by hand from an AnnotationSheet and returns it Base64-encoded. The JSON
 * holds the sheet name and four arrays in fixed order: image annotations, lines with their points,
 * text annotations and comment boxes. Positions, widths and font sizes are divided by
 * SETTINGS.WEB_TO_IPAD_SCALE_KOEF. Every value is written as a quoted string, with numbers
 * formatted in the invariant culture.
 */
using Melvotra.Model.Studio;
using UnityEngine;
using System;
using System.Globalization;
using System.Text;

namespace Melvotra.Utils
{
    public static class AnnotationSheetUtils
    {
        /// <summary>
        /// An empty sheet named A yields
        /// {"name":"A","annotations":[],"lines":[],"texts":[],"commentBoxes":[]} before encoding.
        /// </summary>
        public static string GetEncodedAnnotationSheetData(this AnnotationSheet ans)
        {
            // The sheet name has its quotes and backslashes escaped before it goes into the JSON.
            var result = "{\"name\":\"" + EscapeJsonString(ans.Name.Get()) + "\",\"annotations\":[";
            for (int i = 0; i < ans.Annotations.Count; i++)
            {
                // Scaled by the same factor as every other coordinate and size. The invariant
                // culture keeps the decimal separator a period whatever the device locale.
                var x = ans.Annotations[i].Position.x / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                var y = ans.Annotations[i].Position.y / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                result += "{\"i\":\"" + ans.Annotations[i].ImageId.ToString(CultureInfo.InvariantCulture) + "\",\"x\":\"" + x.ToString(CultureInfo.InvariantCulture)+ "\",\"y\":\"" + y.ToString(CultureInfo.InvariantCulture) + "\"}";
                // Commas go between items only, so none follows the last and an empty list stays
                // [].
                if (i < ans.Annotations.Count - 1)
                {
                    result += ",";
                }
            }
            result += "],\"lines\":[";
            for (int i = 0; i < ans.Lines.Count; i++)
            {
                var x = ans.Lines[i].Position.x / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                var y = ans.Lines[i].Position.y / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                var w = ans.Lines[i].LineWidth / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                var r = ans.Lines[i].LineColor.r;
                var g = ans.Lines[i].LineColor.g;
                var b = ans.Lines[i].LineColor.b;
                var a = ans.Lines[i].LineColor.a;
                result += "{\"x\":\"" + x.ToString(CultureInfo.InvariantCulture) + "\",\"y\":\"" + y.ToString(CultureInfo.InvariantCulture) + "\",\"w\":\"" + w.ToString(CultureInfo.InvariantCulture) + "\",\"r\":\"" + r.ToString(CultureInfo.InvariantCulture) + "\",\"g\":\"" + g.ToString(CultureInfo.InvariantCulture) + "\",\"b\":\"" + b.ToString(CultureInfo.InvariantCulture) + "\",\"a\":\"" + a.ToString(CultureInfo.InvariantCulture) + "\",\"points\":[";
                // Points are nested inside their line object, scaled the same way.
                for (int j = 0; j < ans.Lines[i].Points.Count; j++)
                {
                    result += "{\"x\":\"" + (ans.Lines[i].Points[j].x / SETTINGS.WEB_TO_IPAD_SCALE_KOEF).ToString(CultureInfo.InvariantCulture) + "\",\"y\":\"" + (ans.Lines[i].Points[j].y / SETTINGS.WEB_TO_IPAD_SCALE_KOEF).ToString(CultureInfo.InvariantCulture) + "\"}";
                    if (j < ans.Lines[i].Points.Count - 1)
                    {
                        result += ",";
                    }
                }
                // Closes the points array and then the line object.
                result += "]}";
                if (i < ans.Lines.Count - 1)
                {
                    result += ",";
                }
            }
            result += "],\"texts\":[";
            for (int i = 0; i < ans.TextAnnotations.Count; i++)
            {
                // Line breaks become the marker ||| so the value stays on one line; escaping is
                // applied after the replacements.
                var t = EscapeJsonString(ans.TextAnnotations[i].Text.Replace(Environment.NewLine, "|||").Replace("\n\r", "|||").Replace("\n", "|||").Replace("\r", "|||").Replace("\r?\n", "|||").Replace("\n", "|||"));
                var x = ans.TextAnnotations[i].Position.x / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                var y = ans.TextAnnotations[i].Position.y / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                // Font sizes are rounded to whole numbers after scaling.
                var s = Mathf.RoundToInt(ans.TextAnnotations[i].FontSize / SETTINGS.WEB_TO_IPAD_SCALE_KOEF);
                var r = ans.TextAnnotations[i].TextColor.r;
                var g = ans.TextAnnotations[i].TextColor.g;
                var b = ans.TextAnnotations[i].TextColor.b;
                var a = ans.TextAnnotations[i].TextColor.a;
                result += "{\"t\":\"" + t + "\",\"x\":\"" + x.ToString(CultureInfo.InvariantCulture) + "\",\"y\":\"" + y.ToString(CultureInfo.InvariantCulture) + "\",\"s\":\"" + s.ToString(CultureInfo.InvariantCulture) + "\",\"r\":\"" + r.ToString(CultureInfo.InvariantCulture) + "\",\"g\":\"" + g.ToString(CultureInfo.InvariantCulture) + "\",\"b\":\"" + b.ToString(CultureInfo.InvariantCulture) + "\",\"a\":\"" + a.ToString(CultureInfo.InvariantCulture) + "\"}";
                if (i < ans.TextAnnotations.Count - 1)
                {
                    result += ",";
                }
            }
            result += "],\"commentBoxes\":[";
            for (int i = 0; i < ans.CommentBoxes.Count; i++)
            {
                var x = ans.CommentBoxes[i].Position.x / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                var y = ans.CommentBoxes[i].Position.y / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                var n = ans.CommentBoxes[i].NumericTitle;
                // Title and description get the same ||| replacement and then pass through
                // DownloadManager.ProcessCBDescription.
                var t = ans.CommentBoxes[i].Title.Replace(Environment.NewLine, "|||").Replace("\n\r", "|||").Replace("\n", "|||").Replace("\r", "|||").Replace("\r?\n", "|||").Replace("\n", "|||");
                t = DownloadManager.ProcessCBDescription(t);
                var d = ans.CommentBoxes[i].Description.Replace(Environment.NewLine, "|||").Replace("\n\r", "|||").Replace("\n", "|||").Replace("\r", "|||").Replace("\r?\n", "|||").Replace("\n", "|||");
                d = DownloadManager.ProcessCBDescription(d);
                // The edit date is written as stored, with no culture formatting.
                var editDate = ans.CommentBoxes[i].EditDate;
                var dfs = Mathf.RoundToInt(ans.CommentBoxes[i].FontSize / SETTINGS.WEB_TO_IPAD_SCALE_KOEF);
                var r = ans.CommentBoxes[i].TextColor.r;
                var g = ans.CommentBoxes[i].TextColor.g;
                var b = ans.CommentBoxes[i].TextColor.b;
                var a = ans.CommentBoxes[i].TextColor.a;
                var dts = Mathf.RoundToInt(ans.CommentBoxes[i].TitleFontSize / SETTINGS.WEB_TO_IPAD_SCALE_KOEF);
                var tr = ans.CommentBoxes[i].TitleTextColor.r;
                var tg = ans.CommentBoxes[i].TitleTextColor.g;
                var tb = ans.CommentBoxes[i].TitleTextColor.b;
                var ta = ans.CommentBoxes[i].TitleTextColor.a;
                var w = ans.CommentBoxes[i].Width / SETTINGS.WEB_TO_IPAD_SCALE_KOEF;
                result += "{\"x\":\"" + x.ToString(CultureInfo.InvariantCulture) + "\",\"y\":\"" + y.ToString(CultureInfo.InvariantCulture) + "\",\"n\":\"" + n.ToString(CultureInfo.InvariantCulture) + "\",\"t\":\"" + t + "\",\"d\":\"" + d + "\",\"e\":\"" + editDate + "\",\"s\":\"" + dfs.ToString(CultureInfo.InvariantCulture) + "\",\"r\":\"" + r.ToString(CultureInfo.InvariantCulture) + "\",\"g\":\"" + g.ToString(CultureInfo.InvariantCulture) + "\",\"b\":\"" + b.ToString(CultureInfo.InvariantCulture) + "\",\"a\":\"" + a.ToString(CultureInfo.InvariantCulture) + "\",\"ts\":\"" + dts.ToString(CultureInfo.InvariantCulture) + "\",\"tr\":\"" + tr.ToString(CultureInfo.InvariantCulture) + "\",\"tg\":\"" + tg.ToString(CultureInfo.InvariantCulture) + "\",\"tb\":\"" + tb.ToString(CultureInfo.InvariantCulture) + "\",\"ta\":\"" + ta.ToString(CultureInfo.InvariantCulture) + "\",\"w\":\"" + w.ToString(CultureInfo.InvariantCulture) + "\"}";
                if (i < ans.CommentBoxes.Count - 1)
                {
                    result += ",";
                }
            }
            // Closes the commentBoxes array and the root object.
            result += "]}";
            // Returned as Base64 of the UTF-8 bytes, not as JSON text.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(result));
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again: a"b\ becomes a\"b\\. Null is returned unchanged.
        /// </summary>
        private static string EscapeJsonString(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
