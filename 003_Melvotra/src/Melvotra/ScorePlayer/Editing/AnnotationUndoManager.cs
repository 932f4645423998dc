/*
 * Keeps linear undo and redo stacks of AnnotationEditDiff snapshots. An edit is recorded in two
 * steps: StartAnnotationEdit copies an annotation's data and score line before the change, and
 * FinalizeAnnotationEdit copies them afterwards, pushes the diff and clears redo. A creation is a
 * diff with no before data and a deletion is one with no after data. Undo and redo move the newest
 * diff between the two lists and return it for the caller to apply; this class does not change
 * annotations itself.
 */
using System.Collections.Generic;
using DG.Tweening;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing.Annotations;
using UnityEngine;

namespace Melvotra.ScorePlayer.Editing
{
    using Debug = UnityEngine.Debug;

    public class AnnotationUndoManager : LazySingleton<AnnotationUndoManager>
    {
        private readonly List<AnnotationEditDiff> _annotationUndoDiffs = new List<AnnotationEditDiff>();
        private readonly List<AnnotationEditDiff> _annotationRedoDiffs = new List<AnnotationEditDiff>();
        
        public int AmountOfUndoDiffs => _annotationUndoDiffs.Count;
        public int AmountOfRedoDiffs => _annotationRedoDiffs.Count;

        public AnnotationEditDiff StartAnnotationEdit(AnnotationBaseBehaviour annotationBehaviour = null)
        {
            // A temporary annotation is treated as absent, so its before data stays null and a
            // later finalize records it as a creation.
            if (annotationBehaviour != null && annotationBehaviour.IsTemporary) annotationBehaviour = null;

            AnnotationEditDiff partialDiff = new AnnotationEditDiff();
            partialDiff.AnnotationDataBefore = annotationBehaviour?.AnnotationData?.GetCopy();
            partialDiff.ScoreLineDataBefore = annotationBehaviour?.ScoreLineData?.GetCopy();
            return partialDiff;
        }

        /// <summary>
        /// A null diff is only logged. With no behaviour the after data stays null, which records a
        /// deletion.
        /// </summary>
        public void FinalizeAnnotationEdit(AnnotationEditDiff partialDiff,
            AnnotationBaseBehaviour annotationBehaviour = null)
        {
            if (partialDiff == null)
            {
                Debug.LogError("Cannot finalize an annotation editing while there is no editing in progress.");
                return;
            }

            // When before data exists and the hash is unchanged, nothing is recorded and the redo
            // history is kept.
            if (annotationBehaviour != null &&
                partialDiff.AnnotationDataBefore != null &&
                annotationBehaviour.AnnotationData.GetHash() ==
                partialDiff.AnnotationDataBefore.GetHash())
            {
                return;
            }

            partialDiff.AnnotationDataAfter = annotationBehaviour?.AnnotationData?.GetCopy();
            partialDiff.ScoreLineDataAfter = annotationBehaviour?.ScoreLineData?.GetCopy();
            // A recorded edit invalidates the redo history, as in a usual linear undo model.
            _annotationRedoDiffs.Clear();
            _annotationUndoDiffs.Add(partialDiff);
        }

        public void RegisterAnnotationCreation(AnnotationBaseBehaviour annotationBehaviour)
        {
            if (annotationBehaviour == null)
            {
                Debug.LogError("Cannot register annotation creation without AnnotationBaseBehaviour.");
                return;
            }

            if (annotationBehaviour.ScoreLineData == null)
            {
                Debug.LogError("Cannot register annotation creation without ScoreLineData.");
                return;
            }

            // Diff has null before data; finalizing with the annotation records it as a creation.
            AnnotationEditDiff diff = new AnnotationEditDiff();

            FinalizeAnnotationEdit(diff, annotationBehaviour);
        }

        public void RegisterAnnotationDeletion(AnnotationBaseBehaviour annotationBehaviour)
        {
            if (annotationBehaviour == null)
            {
                Debug.LogError("Cannot register annotation deletion without AnnotationBaseBehaviour.");
                return;
            }

            if (annotationBehaviour.ScoreLineData == null)
            {
                Debug.LogError("Cannot register annotation deletion without ScoreLineData.");
                return;
            }


            // Finalizing without the behaviour leaves the after data null, so the diff records a
            // deletion; this must run while the annotation still holds its data.
            var diff = StartAnnotationEdit(annotationBehaviour);
            FinalizeAnnotationEdit(diff);
        }

        public void ResetHistory()
        {
            _annotationUndoDiffs.Clear();
            _annotationRedoDiffs.Clear();
        }

        /// <summary>
        /// Moves the newest undo diff onto the redo list; with undo [A, B] and empty redo, it
        /// returns B and leaves undo [A] and redo [B].
        /// </summary>
        public AnnotationEditDiff PerformAndGetSingleUndoDiff()
        {
            // If no edits to undo, we skip
            if (_annotationUndoDiffs.Count == 0) return null;

            int index = _annotationUndoDiffs.Count - 1;
            var lastEdit = _annotationUndoDiffs[index];
            _annotationUndoDiffs.RemoveAt(index); // Remove the last
            
            _annotationRedoDiffs.Add(lastEdit);
            
            return lastEdit;
        }
        
        /// <summary>
        /// Returns null when there is nothing to redo; otherwise the most recently undone diff goes
        /// back to the end of the undo list.
        /// </summary>
        public AnnotationEditDiff PerformAndGetSingleRedoDiff()
        {
            // If no edits to redo, we skip
            if (_annotationRedoDiffs.Count == 0) return null;

            int index = _annotationRedoDiffs.Count - 1;
            var lastEdit = _annotationRedoDiffs[index];
            _annotationRedoDiffs.RemoveAt(index); // Remove the last
            
            _annotationUndoDiffs.Add(lastEdit);
            
            return lastEdit;
        }

        /// <summary>
        /// Replays the undo list oldest first onto the given sheet, changing that sheet; diffs on
        /// the redo list are not applied.
        /// </summary>
        public void ApplyAllEditsToAnnotationSheet(AnnotationSheet annotationSheetBeforeEdit)
        {
            foreach (var annotationEdit in _annotationUndoDiffs)
            {
                if (annotationEdit == null)
                {
                    Debug.LogError("Cannot apply null diff to annotation sheet.");
                    continue;
                }

                annotationEdit.ApplyToAnnotationSheet(annotationSheetBeforeEdit);
            }
        }
    }
}
