/*
 * Holds a drawn line annotation: its points, stroke width and color, and how far it reaches above
 * and below its position. Both creating constructors set TopHeight to the largest point y and
 * BottomHeight to the size of the smallest point y. Each of these is floored at 0 and then has the
 * stroke width added. GetCopy gives the copy its own point list, but the copy constructor shares
 * the list with its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melvotra.Model.Studio {
    public class Line : AnnotationDataBase {
        public float TopHeight;
        public float BottomHeight;
        public float LineWidth;
        public Color LineColor;
        public List<Vector2> Points;

        // The list might get serialized and deserialized, which results in a new List, so we need to copy it too.
        public override AnnotationDataBase GetCopy() {
            var copy = (Line)base.GetCopy();
            if (Points != null) {
                // Vector2 is a struct, so the new list shares no elements with the original.
                copy.Points = new List<Vector2>(Points);
            }

            return copy;
        }

        //used for create from drawing
        public Line(Vector2 position, float lineWidth, Color lineColor, List<Vector2> points, int lineId = -1) {
            Position = position;
            LineWidth = lineWidth;
            LineColor = lineColor;
            Points = points;
            TopHeight = 0;
            BottomHeight = 0;
            foreach (var point in points) {
                TopHeight = Mathf.Max(point.y, TopHeight);
                BottomHeight = Mathf.Min(point.y, BottomHeight);
            }

            // The minimum is at most 0 because it starts at 0, so negating it gives the distance
            // below as a value of zero or more.
            BottomHeight = -BottomHeight;
            TopHeight += lineWidth;
            BottomHeight += lineWidth;

            LineId = lineId >= 0 ? lineId : SETTINGS.GetLineId(position.y); //LineId==-1 die enthaltende Zeile der Linie nicht gefunden wurde
        }

        /// <summary>
        /// Builds a new list, converting each XMLPoint's PosX and PosY, and computes the extents in
        /// the same pass.
        /// </summary>
        public Line(Vector2 position, float lineWidth, XMLColor lineColor, List<XMLPoint> points, int lineId = -1) {
            Position = position;
            LineWidth = lineWidth;
            LineColor = new Color(lineColor.R, lineColor.G, lineColor.B, lineColor.A);
            TopHeight = 0;
            BottomHeight = 0;
            Points = new List<Vector2>();
            foreach (var point in points) {
                Points.Add(new Vector2(point.PosX, point.PosY));
                TopHeight = Mathf.Max(point.PosY, TopHeight);
                BottomHeight = Mathf.Min(point.PosY, BottomHeight);
            }

            BottomHeight = -BottomHeight;
            TopHeight += lineWidth;
            BottomHeight += lineWidth;

            LineId = lineId >= 0 ? lineId : SETTINGS.GetLineId(position.y); //LineId==-1 die enthaltende Zeile der Linie nicht gefunden wurde
        }

        public Line(Line line) {
            Position = line.Position;
            TopHeight = line.TopHeight;
            BottomHeight = line.BottomHeight;
            LineWidth = line.LineWidth;
            LineColor = line.LineColor;
            // The source and the new line share the same list object, unlike GetCopy.
            Points = line.Points;
            LineId = line.LineId;
        }

        /// <summary>
        /// Returns false for null. Floats are compared exactly with Equals, and the points are
        /// compared in order only after all other fields match.
        /// </summary>
        public bool IsEqualTo(Line other) {
            if (other == null) {
                return false;
            }

            var compareResult = Position.Equals(other.Position);
            compareResult &= TopHeight.Equals(other.TopHeight);
            compareResult &= BottomHeight.Equals(other.BottomHeight);
            compareResult &= LineWidth.Equals(other.LineWidth);
            compareResult &= LineColor.Equals(other.LineColor);
            compareResult &= LineId == other.LineId;
            compareResult = compareResult && Points.SequenceEqual(other.Points);

            return compareResult;
        }

        /// <summary>
        /// Mixes the extents, width, color and every point in order into the base hash, so
        /// reversing the points changes the result.
        /// </summary>
        public override int GetHash() {
            var result = base.GetHash();
            result = result * 113 + TopHeight.GetHashCode();
            result = result * 79  + BottomHeight.GetHashCode();
            result = result * 73  + LineWidth.GetHashCode();
            result = result * 11  + LineColor.GetHashCode();
            foreach (var point in Points) {
                result = result * 661 + point.GetHashCode();
            }

            return result;
        }
    }
}
