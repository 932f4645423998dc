/*
 * A sheet of annotations of four kinds, held in four lists: image annotations, lines, text
 * annotations and comment boxes, plus server and sharing details. There are two kinds of copy:
 * GetCopy calls GetCopy on every element, while the copy constructor and the full constructor pass
 * annotations and lines through their copy constructors but reuse the text annotation and comment
 * box instances. AnnotationTypeFlags select which lists HasAnnotationType, AreAnnotationsEqual and
 * GetAnnotationsHash look at: Basic for Annotations, Marker for Lines, TextField for
 * TextAnnotations and Comment for CommentBoxes. Equality and hashing both depend on element order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Melvotra.Model.Studio
{
    [Serializable]
    public class AnnotationSheet
    {
        public int ServerId;
        public VocabularyTerm Name;
        public bool IsOfficial;
        public string ShareEmail;
        public string ShareName;
        public string LastEditDate;
        /// <summary>
        /// The full constructor stores 2 instead of 0 when a share email is given.
        /// </summary>
        public int SharingStatus;
        public List<Annotation> Annotations;
        public List<Line> Lines;
        public List<TextAnnotation> TextAnnotations;
        public List<CommentBox> CommentBoxes;

        /// <summary>
        /// MemberwiseClone copies ids and strings; Name and all four lists are then replaced so the
        /// copy shares no list or element with the source. A null list becomes an empty list in the
        /// copy.
        /// </summary>
        public AnnotationSheet GetCopy()
        {
            AnnotationSheet copy = (AnnotationSheet)this.MemberwiseClone();
            copy.Name = this.Name?.GetCopy();
            // The cast is valid because the base GetCopy uses MemberwiseClone, which keeps the
            // runtime type.
            copy.Annotations = this.Annotations == null ? new List<Annotation>() : this.Annotations.Select(a => (Annotation)a.GetCopy()).ToList();
            copy.Lines = this.Lines == null ? new List<Line>() : this.Lines.Select(l => (Line)l.GetCopy()).ToList();
            copy.TextAnnotations = this.TextAnnotations == null ? new List<TextAnnotation>()
                : this.TextAnnotations.Select(ta => (TextAnnotation)ta.GetCopy()).ToList();
            copy.CommentBoxes = this.CommentBoxes == null ? new List<CommentBox>()
                : this.CommentBoxes.Select(cb => (CommentBox)cb.GetCopy()).ToList();
            return copy;
        }

        /// <summary>
        /// Creates an empty sheet with all four lists allocated, so the Add methods and count
        /// checks can run at once.
        /// </summary>
        public AnnotationSheet(int id, VocabularyTerm name, bool isOfficial, string shareEmail, string shareName, int sharingStatus, string lastEditDate, int parentAnnotationSheetId = -1)
        {
            ServerId = id;
            Name = name;
            IsOfficial = isOfficial;
            ShareEmail = shareEmail;
            ShareName = shareName;
            SharingStatus = sharingStatus;
            LastEditDate = lastEditDate;
            Annotations = new List<Annotation>();
            Lines = new List<Line>();
            TextAnnotations = new List<TextAnnotation>();
            CommentBoxes = new List<CommentBox>();
        }
        
        /// <summary>
        /// Every list argument must be non-null, since each is walked with foreach.
        /// </summary>
        public AnnotationSheet(int id, VocabularyTerm name, bool isOfficial, string shareEmail, string shareName, int sharingStatus, string lastSynchDate, List<Annotation> annotations, List<Line> lines, List<TextAnnotation> textAnnotations, List<CommentBox> commentBoxes, int parentAnnotationSheetId = -1)
        {
            // For example, status 0 with email "a" becomes 2, while status 0 with "" stays 0; a
            // null email also differs from "", so it too turns 0 into 2.
            if (sharingStatus == 0 && shareEmail != "")
            {
                sharingStatus = 2;
            }
            
            ServerId = id;
            Name = name;
            IsOfficial = isOfficial;
            ShareEmail = shareEmail;
            ShareName = shareName;
            SharingStatus = sharingStatus;
            LastEditDate = lastSynchDate;
            Annotations = new List<Annotation>();
            foreach (Annotation annotationData in annotations)
            {
                Annotations.Add(new Annotation(annotationData));
            }

            Lines = new List<Line>();
            foreach (var line in lines)
            {
                Lines.Add(new Line(line));
            }

            TextAnnotations = new List<TextAnnotation>();
            foreach (var textAnnotation in textAnnotations)
            {
                // Text annotations and comment boxes are added as the same instances the caller
                // passed, so edits through either list affect both.
                TextAnnotations.Add(textAnnotation);
            }

            CommentBoxes = new List<CommentBox>();
            foreach (CommentBox cb in commentBoxes)
            {
                CommentBoxes.Add(cb);
            }
        }

        /// <summary>
        /// Unlike the full constructor, this keeps SharingStatus as it is, with no 0-to-2 rewrite;
        /// all four source lists must be non-null.
        /// </summary>
        public AnnotationSheet(AnnotationSheet annotationSheet)
        {
            ServerId = annotationSheet.ServerId;
            Name = annotationSheet.Name;
            IsOfficial = annotationSheet.IsOfficial;
            ShareEmail = annotationSheet.ShareEmail;
            ShareName = annotationSheet.ShareName;
            SharingStatus = annotationSheet.SharingStatus;
            LastEditDate = annotationSheet.LastEditDate;

            Annotations = new List<Annotation>();
            foreach (Annotation annotationData in annotationSheet.Annotations)
            {
                Annotations.Add(new Annotation(annotationData));
            }

            Lines = new List<Line>();
            foreach (var line in annotationSheet.Lines)
            {
                Lines.Add(new Line(line));
            }

            TextAnnotations = new List<TextAnnotation>();
            foreach (var textAnnotation in annotationSheet.TextAnnotations)
            {
                TextAnnotations.Add(textAnnotation);
            }

            CommentBoxes = new List<CommentBox>();
            foreach (CommentBox cb in annotationSheet.CommentBoxes)
            {
                CommentBoxes.Add(cb);
            }
        }

        /// <summary>
        /// Stores a new instance, so GetAnnotationIndex on the argument itself will not find it and
        /// returns Annotations.Count.
        /// </summary>
        public void AddAnnotation(Annotation a) => Annotations.Add(new Annotation(a));

        public void AddLine(Line l) => Lines.Add(new Line(l));

        /// <summary>
        /// Text annotations and comment boxes are stored by reference, so GetAnnotationIndex finds
        /// the instance passed here.
        /// </summary>
        public void AddTextAnnotation(TextAnnotation ta) => TextAnnotations.Add(ta);

        public void AddCommentBox(CommentBox cb)
        {
            CommentBoxes.Add(cb);
        }

        /// <summary>
        /// New lists are assigned rather than the old ones cleared, so a list reference taken
        /// earlier still holds the old elements.
        /// </summary>
        public void RemoveEverything()
        {
            Annotations = new List<Annotation>();
            Lines = new List<Line>();
            TextAnnotations = new List<TextAnnotation>();
            CommentBoxes = new List<CommentBox>();
        }

        public bool HasAnnotations => Annotations.Count > 0 || Lines.Count > 0 || TextAnnotations.Count > 0 || CommentBoxes.Count > 0;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each flag is paired with its own list. For example,
        /// Marker|Comment with no lines and two comment boxes gives true; flags of 0 always give
        /// false.
        /// </summary>
        public bool HasAnnotationType(AnnotationTypeFlags annotationTypeFlags) =>
            ((annotationTypeFlags & AnnotationTypeFlags.Basic) != 0) && Annotations.Count > 0 ||
            ((annotationTypeFlags & AnnotationTypeFlags.Marker) != 0) && Lines.Count > 0 ||
            ((annotationTypeFlags & AnnotationTypeFlags.TextField) != 0) && TextAnnotations.Count > 0 ||
            ((annotationTypeFlags & AnnotationTypeFlags.Comment) != 0) && CommentBoxes.Count > 0;
        
        /// <summary>
        /// Compares by index, so the same annotations in a different order are not equal; a null
        /// argument throws here, and only AreAnnotationsEqual checks for null.
        /// </summary>
        public bool AreBasicAnnotationsEqual(AnnotationSheet otherAnnotationSheet)
        {
            if (Annotations.Count != otherAnnotationSheet.Annotations.Count)
            {
                return false;
            }

            for (int i = 0; i < Annotations.Count; i++)
            {
                if (!Annotations[i].IsEqualTo(otherAnnotationSheet.Annotations[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public bool AreLineAnnotationsEqual(AnnotationSheet otherAnnotationSheet)
        {
            if (Lines.Count != otherAnnotationSheet.Lines.Count)
            {
                return false;
            }

            for (int i = 0; i < Lines.Count; i++)
            {
                if (!Lines[i].IsEqualTo(otherAnnotationSheet.Lines[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public bool AreTextAnnotationsEqual(AnnotationSheet otherAnnotationSheet)
        {
            if (TextAnnotations.Count != otherAnnotationSheet.TextAnnotations.Count)
            {
                return false;
            }

            for (int i = 0; i < TextAnnotations.Count; i++)
            {
                if (!TextAnnotations[i].IsEqualTo(otherAnnotationSheet.TextAnnotations[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public bool AreCommentAnnotationsEqual(AnnotationSheet otherAnnotationSheet)
        {
            if (CommentBoxes.Count != otherAnnotationSheet.CommentBoxes.Count)
            {
                return false;
            }

            for (int i = 0; i < CommentBoxes.Count; i++)
            {
                if (!CommentBoxes[i].IsEqualTo(otherAnnotationSheet.CommentBoxes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only the flagged kinds are compared, and the first mismatch returns. With flags of 0,
        /// any non-null sheet counts as equal.
        /// </summary>
        public bool AreAnnotationsEqual(AnnotationSheet otherAnnotationSheet, AnnotationTypeFlags annotationTypeFlags)
        {
            if (otherAnnotationSheet == null)
            {
                return false;
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.Basic) != 0 && !AreBasicAnnotationsEqual(otherAnnotationSheet))
            {
                return false;
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.Marker) != 0 && !AreLineAnnotationsEqual(otherAnnotationSheet))
            {
                return false;
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.TextField) != 0 && !AreTextAnnotationsEqual(otherAnnotationSheet))
            {
                return false;
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.Comment) != 0 && !AreCommentAnnotationsEqual(otherAnnotationSheet))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts at 4297 and folds in each element hash of the flagged kinds, with one multiplier
        /// per kind, so order and kind both change the result. For example, one annotation with
        /// hash h gives 4297 * 31 + h = 133207 + h. An empty sheet, or flags of 0, gives 4297.
        /// Overflow wraps in the default unchecked context.
        /// </summary>
        public int GetAnnotationsHash(AnnotationTypeFlags annotationTypeFlags)
        {
            int hash = 4297;

            if ((annotationTypeFlags & AnnotationTypeFlags.Basic) != 0)
            {
                foreach (Annotation annotation in Annotations)
                {
                    hash = hash * 31 + annotation.GetHash();
                }
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.Marker) != 0)
            {
                foreach (Line line in Lines)
                {
                    hash = hash * 37 + line.GetHash();
                }
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.TextField) != 0)
            {
                foreach (TextAnnotation textField in TextAnnotations)
                {                    
                    hash = hash * 41 + textField.GetHash();
                }
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.Comment) != 0)
            {
                foreach (CommentBox commentBox in CommentBoxes)
                {
                    hash = hash * 43 + commentBox.GetHash();
                }
            }

            return hash;
        }

        /// <summary>
        /// Picks a list by the runtime type (Line, TextAnnotation or CommentBox, and Annotations
        /// for anything else) and finds the element by reference, not by IsEqualTo. If it is not
        /// found, that list's Count is returned, the index it would get if appended; for example,
        /// an unknown line with 3 lines present gives 3. A found element is searched for twice.
        /// </summary>
        public int GetAnnotationIndex<T>(T annotation) where T : AnnotationDataBase
        {
            return 
                (annotation is Line
                    ? Lines.FindIndex(l => l == (object)annotation)
                    : annotation is TextAnnotation
                        ? TextAnnotations.FindIndex(ta => ta == (object)annotation)
                        : annotation is CommentBox
                            ? CommentBoxes.FindIndex(cb => cb == (object)annotation)
                            : Annotations.FindIndex(a => a == (object)annotation)) 
                == -1
                    ? annotation is Line
                        ? Lines.Count
                        : annotation is TextAnnotation
                            ? TextAnnotations.Count
                            : annotation is CommentBox
                                ? CommentBoxes.Count
                                : Annotations.Count
                    : (annotation is Line
                        ? Lines.FindIndex(l => l == (object)annotation)
                        : annotation is TextAnnotation
                            ? TextAnnotations.FindIndex(ta => ta == (object)annotation)
                            : annotation is CommentBox
                                ? CommentBoxes.FindIndex(cb => cb == (object)annotation)
                                : Annotations.FindIndex(a => a == (object)annotation));
        }
    }
}
