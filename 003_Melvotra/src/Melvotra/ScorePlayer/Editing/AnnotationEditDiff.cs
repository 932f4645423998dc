/*
 * Records one change to a score annotation as a before/after pair of annotation data and score
 * line data. It can play that change onto live score lines or into a saved AnnotationSheet. The
 * kind of change comes only from which side is null: no before data means creation, no after data
 * means deletion, and both present means an edit. ApplyToAnnotationSheet picks the matching
 * private writer, while the three Revert methods act on line objects reached through LineParent.
 * Each path first runs a guard that logs and returns instead of throwing. GetInvertedVersion swaps
 * the two sides, so the same methods can describe the opposite change.
 */
using System;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Drawing.Annotations;
using UnityEngine;

namespace Melvotra.ScorePlayer.Editing
{
    using Debug = UnityEngine.Debug;

    public class AnnotationEditDiff
    {
        /// <summary>
        /// Score line the annotation sat on before the change; null for a creation.
        /// RevertAnnotationDeletion and RevertAnnotationEdit use its parent as the target.
        /// </summary>
        public ScoreLineData ScoreLineDataBefore { get; set; }

        public AnnotationDataBase AnnotationDataBefore { get; set; }

        /// <summary>
        /// Annotation state after the change; null for a deletion. Its runtime type (Annotation,
        /// CommentBox, Line or TextAnnotation) picks the sheet list that creation and edit write
        /// to.
        /// </summary>
        public AnnotationDataBase AnnotationDataAfter { get; set; }

        public ScoreLineData ScoreLineDataAfter { get; set; }

        /// <summary>
        /// Taken from the before data when present, otherwise from the after data; null only when
        /// both sides are null.
        /// </summary>
        public Type AnnotationType => AnnotationDataBefore?.GetType() ?? AnnotationDataAfter?.GetType();

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when at least one side is complete. A
        /// creation with only the after pair set is valid, and so is a deletion with only the
        /// before pair. Annotation data without a score line on the same side does not count.
        /// </summary>
        public bool IsValid => AnnotationDataBefore != null && ScoreLineDataBefore != null ||
                               AnnotationDataAfter != null && ScoreLineDataAfter != null;

        /// <summary>
        /// Returns a new diff with before and after swapped. Inverting a creation gives a diff with
        /// only before data, which ApplyToAnnotationSheet then treats as a deletion.
        /// </summary>
        public AnnotationEditDiff GetInvertedVersion()
        {
            return new AnnotationEditDiff
            {
                AnnotationDataBefore = AnnotationDataAfter,
                ScoreLineDataBefore = ScoreLineDataAfter,
                AnnotationDataAfter = AnnotationDataBefore,
                ScoreLineDataAfter = ScoreLineDataBefore
            };
        }

        /// <summary>
        /// Undoes a creation by finding the live annotation for the after data on the after line's
        /// parent and deleting it.
        /// </summary>
        public void RevertAnnotationCreation()
        {
            if (IsDataForCreationMissing()) return;

            var annotation = ScoreLineDataAfter.LineParent.GetAnnotationByAnnotationData(AnnotationDataAfter);
            if (annotation == null)
            {
                Debug.LogError("Cannot revert annotation edit because the annotation is null");
                return;
            }

            annotation.Delete(false);
        }

        /// <summary>
        /// Undoes a deletion by asking the before line's parent to create an annotation from the
        /// saved before data; no existing annotation is looked up here.
        /// </summary>
        public void RevertAnnotationDeletion()
        {
            if (IsDataForDeletionMissing()) return;

            ScoreLineDataBefore.LineParent.CreateAnnotation(AnnotationDataBefore);
        }

        /// <summary>
        /// Undoes an edit in place: the existing annotation is found, the before parent stops
        /// tracking it, and it is set up again with the before line and data. Setup runs before
        /// UpdatePositionAndScale so the position is computed from the restored data rather than
        /// the edited one.
        /// </summary>
        public void RevertAnnotationEdit()
        {
            if (IsDataForEditMissing()) return;

            var annotation = ScoreLineDataAfter.LineParent.GetAnnotationByAnnotationData(AnnotationDataBefore);
            if (annotation == null)
            {
                Debug.LogError("Cannot revert annotation edit because the annotation is null");
                return;
            }

            ScoreLineDataBefore.LineParent.StopTrackingAnnotation(annotation);
            annotation.Setup(ScoreLineDataBefore, AnnotationDataBefore);
            annotation.UpdatePositionAndScale();
        }

        /// <summary>
        /// Guard for the creation path, which needs the after line, the after data and the after
        /// line's parent. Each failure logs its own message and returns true so the caller stops
        /// early.
        /// </summary>
        private bool IsDataForCreationMissing()
        {
            if (ScoreLineDataAfter == null)
            {
                Debug.LogError(
                    $"Cannot revert annotation creation because the score line data is null");
                return true;
            }

            if (AnnotationDataAfter == null)
            {
                Debug.LogError(
                    $"Cannot revert annotation creation because the annotation data is null");
                return true;
            }

            if (ScoreLineDataAfter.LineParent == null)
            {
                Debug.LogError(
                    $"The annotation has been edited but the parent is null");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same checks as the creation guard but on the before side; used by both the deletion
        /// revert and the sheet deletion.
        /// </summary>
        private bool IsDataForDeletionMissing()
        {
            if (ScoreLineDataBefore == null)
            {
                Debug.LogError(
                    $"Cannot revert annotation deletion because the score line data is null");
                return true;
            }

            if (AnnotationDataBefore == null)
            {
                Debug.LogError(
                    $"Cannot revert annotation deletion because the annotation data is null");
                return true;
            }

            if (ScoreLineDataBefore.LineParent == null)
            {
                Debug.LogError(
                    $"The annotation has been edited but the parent is null");
                return true;
            }

            return false;
        }

        /// <summary>
        /// An edit needs all four properties plus both parents. Checks run in order, so only the
        /// first missing item is logged.
        /// </summary>
        private bool IsDataForEditMissing()
        {
            if (ScoreLineDataBefore == null)
            {
                Debug.LogError(
                    "Cannot revert annotation edit because the score line data is null");
                return true;
            }

            if (AnnotationDataBefore == null)
            {
                Debug.LogError(
                    "Cannot revert annotation edit because the annotation data is null");
                return true;
            }

            if (ScoreLineDataAfter == null)
            {
                Debug.LogError(
                    "Cannot revert annotation edit because the score line data is null");
                return true;
            }

            if (AnnotationDataAfter == null)
            {
                Debug.LogError(
                    "Cannot revert annotation edit because the annotation data is null");
                return true;
            }

            if (ScoreLineDataBefore.LineParent == null)
            {
                Debug.LogError(
                    "The annotation has been edited but the parent before is null");
                return true;
            }

            if (ScoreLineDataAfter.LineParent == null)
            {
                Debug.LogError(
                    "The annotation has been edited but the parent after is null");
                return true;
            }

            return false;
        }

        /// <summary>
        /// This method is used to apply the edit to the annotation sheet
        /// </summary>
        public void ApplyToAnnotationSheet(AnnotationSheet annotationSheetBeforeEdit)
        {
            // Missing before data means creation. If both sides are null this branch is still
            // taken, and the creation guard then logs and returns without touching the sheet.
            if (AnnotationDataBefore == null)
            {
                SaveAnnotationCreation(annotationSheetBeforeEdit);
                return;
            }

            // Only reached with before data present, so missing after data here means deletion.
            if (AnnotationDataAfter == null)
            {
                SaveAnnotationDeletion(annotationSheetBeforeEdit);
                return;
            }

            ApplyAnnotationEdit(annotationSheetBeforeEdit);
        }


        /// <summary>
        /// Replaces the stored entry whose UniqueId matches the after data and keeps its position
        /// in the list. The runtime type of the after data selects which of the four sheet lists is
        /// searched. For example, editing a TextAnnotation with UniqueId 7 overwrites the
        /// TextAnnotations entry that has UniqueId 7. If no entry matches, an error is logged and
        /// the sheet stays unchanged.
        /// </summary>
        private void ApplyAnnotationEdit(AnnotationSheet annotationSheetBeforeEdit)
        {
            if (IsDataForEditMissing()) return;

            switch (AnnotationDataAfter)
            {
                case Annotation annotation:
                    {
                        var index = annotationSheetBeforeEdit.Annotations.FindIndex(ann =>
                            ann.UniqueId == annotation.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot edit annotation because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.Annotations[index] = annotation;
                        break;
                    }
                case CommentBox commentBox:
                    {
                        var index = annotationSheetBeforeEdit.CommentBoxes.FindIndex(cb =>
                            cb.UniqueId == commentBox.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot edit comment box because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.CommentBoxes[index] = commentBox;
                        break;
                    }
                case Line line:
                    {
                        var index = annotationSheetBeforeEdit.Lines.FindIndex(l => l.UniqueId == line.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot edit line because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.Lines[index] = line;
                        break;
                    }
                case TextAnnotation textAnnotation:
                    {
                        var index = annotationSheetBeforeEdit.TextAnnotations.FindIndex(ta =>
                            ta.UniqueId == textAnnotation.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot edit text annotation because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.TextAnnotations[index] = textAnnotation;
                        break;
                    }
                // Any other AnnotationDataBase subtype throws, unlike the missing-data and
                // not-found cases, which only log.
                default:
                    throw new ArgumentOutOfRangeException(nameof(AnnotationDataBefore));
            }
        }


        /// <summary>
        /// Removes the entry whose UniqueId matches the before data from the list for its runtime
        /// type. FindIndex returns the first match, so if the sheet holds several entries with that
        /// id, one call removes only one of them.
        /// </summary>
        private void SaveAnnotationDeletion(AnnotationSheet annotationSheetBeforeEdit)
        {
            if (IsDataForDeletionMissing()) return;

            switch (AnnotationDataBefore)
            {
                case Annotation annotation:
                    {
                        var index = annotationSheetBeforeEdit.Annotations.FindIndex(ann =>
                            ann.UniqueId == annotation.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot delete annotation because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.Annotations.RemoveAt(index);
                        break;
                    }
                case CommentBox commentBox:
                    {
                        var index = annotationSheetBeforeEdit.CommentBoxes.FindIndex(ann =>
                            ann.UniqueId == commentBox.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot delete comment box because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.CommentBoxes.RemoveAt(index);
                        break;
                    }
                case Line line:
                    {
                        var index = annotationSheetBeforeEdit.Lines.FindIndex(ann => ann.UniqueId == line.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot delete line because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.Lines.RemoveAt(index);
                        break;
                    }
                case TextAnnotation textAnnotation:
                    {
                        var index = annotationSheetBeforeEdit.TextAnnotations.FindIndex(ann =>
                            ann.UniqueId == textAnnotation.UniqueId);
                        if (index == -1)
                        {
                            Debug.LogError(
                                $"Cannot delete text annotation because it does not exist in the annotation sheet");
                            return;
                        }

                        annotationSheetBeforeEdit.TextAnnotations.RemoveAt(index);
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(AnnotationDataAfter));
            }
        }

        /// <summary>
        /// Appends the after data to the list for its runtime type without searching for an
        /// existing UniqueId, so applying the same creation twice stores two entries.
        /// </summary>
        private void SaveAnnotationCreation(AnnotationSheet annotationSheetBeforeEdit)
        {
            if (IsDataForCreationMissing()) return;
            switch (AnnotationDataAfter)
            {
                case Annotation annotation:
                    {
                        annotationSheetBeforeEdit.Annotations.Add(annotation);
                        break;
                    }
                case CommentBox commentBox:
                    {
                        annotationSheetBeforeEdit.CommentBoxes.Add(commentBox);
                        break;
                    }
                case Line line:
                    {
                        annotationSheetBeforeEdit.Lines.Add(line);
                        break;
                    }
                case TextAnnotation textAnnotation:
                    {
                        annotationSheetBeforeEdit.TextAnnotations.Add(textAnnotation);
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(AnnotationDataAfter));
            }
        }
    }
}
