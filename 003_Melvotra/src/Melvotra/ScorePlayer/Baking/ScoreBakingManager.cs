using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Rendering;
using Melvotra.ScorePlayer.Storage;
using Unity.Collections;
using UnityEngine;

namespace Melvotra.ScorePlayer.Baking
{
    /// <summary>
    /// Writes the baked copy of a score for one annotation sheet: one image per line in the sheet's
    /// annotation folder, plus the metadata (annotations hash and line files) that ScoreStorage
    /// reads to load baked lines. No renderer draws the annotations here, so a baked line carries
    /// the pixels of the original line image at its size.
    /// </summary>
    public class ScoreBakingManager : PersistentSingletonPrefab<ScoreBakingManager>
    {
        /// <summary>
        /// Bakes again unless the stored bake was made from the sheet's current bakeable
        /// annotations and all its line files exist. A score shown without a sheet needs no bake.
        /// </summary>
        public async UniTask EnsureScoreIsBaked(Score score, int annotationIndex, CancellationToken cancellationToken)
        {
            var annotationSheet = score.GetAnnotationSheet(annotationIndex);
            if (annotationSheet == null)
                return;

            var metadata = await ScoreStorage.LoadBakedAnnotationsMetadata(score, annotationIndex, cancellationToken);
            if (metadata != null &&
                metadata.AnnotationsHash == annotationSheet.GetAnnotationsHash(AnnotationTypeFlags.Bakeable) &&
                ScoreStorage.IsBakedAnnotationsMetadataValid(score, annotationIndex, metadata))
                return;

            await BakeScore(score, annotationIndex, AnnotationTypeFlags.Bakeable, DisplayMode.NormalMode, cancellationToken);
        }

        /// <summary>
        /// The display mode is the one the source lines are read in; NormalMode reads the original
        /// images. The metadata is written last, so an interrupted bake leaves no valid metadata.
        /// </summary>
        public async UniTask BakeScore(Score score, int annotationIndex, AnnotationTypeFlags annotationTypeFlags,
            DisplayMode displayMode, CancellationToken cancellationToken)
        {
            ScoreStorage.DeleteAnnotationsFolder(score, annotationIndex);

            var metadata = new BakedAnnotationsMetadata
            {
                AnnotationsHash = score.GetAnnotationSheet(annotationIndex).GetAnnotationsHash(annotationTypeFlags)
            };

            for (int lineNumber = 0; lineNumber < score.ScoreLines.Count; lineNumber++)
            {
                var lineData = new ScoreLineData
                {
                    Score = score,
                    LineNumber = lineNumber,
                    AnnotationIndex = annotationIndex,
                    AnnotationTypeFlags = annotationTypeFlags,
                    DisplayMode = displayMode
                };
                var (_, lineTexture) = await ScoreStorage.LoadScoreLineTexture(lineData, cancellationToken);

                var pixels = new NativeArray<Color32>(lineTexture.GetPixels32(), Allocator.Persistent);
                var textureSize = new Vector2Int(lineTexture.width, lineTexture.height);
                Destroy(lineTexture);
                try
                {
                    string bakedLinePath = await ScoreStorage.SaveLocalAnnotatedScoreLine(pixels, textureSize, score,
                        annotationIndex, lineNumber, cancellationToken);
                    metadata.ContainedAnnotations.Add(Path.GetFileName(bakedLinePath));
                }
                finally
                {
                    pixels.Dispose();
                }

                await SmoothFrameRateEnsurer.EnsureSmoothFps(cancellationToken);
            }

            await ScoreStorage.SaveBakedAnnotationsMetadata(metadata, score, annotationIndex, cancellationToken);
        }
    }
}
