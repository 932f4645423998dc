/*
 * Stores one editing action on the annotation sheet: its type, references to the affected element
 * in whichever of the four element fields applies, and a saved Vector2 position; the constructor
 * keeps the references as given.
 */
using UnityEngine;

namespace Melvotra.Model.Studio
{
    public class APAction
    {
        public AP_ACTION_TYPE Type;
        public Annotation annotation;
        public Line line;
        public TextAnnotation textAnnotation;
        public CommentBox commentBox;
        public Vector2 oldPos;

        public APAction(AP_ACTION_TYPE type, Annotation a, Line l, TextAnnotation ta, CommentBox cb, Vector2 op)
        {
            Type = type;
            annotation = a;
            line = l;
            textAnnotation = ta;
            commentBox = cb;
            oldPos = op;
        }
    }
}
