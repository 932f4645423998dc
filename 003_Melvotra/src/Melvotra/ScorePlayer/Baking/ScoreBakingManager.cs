using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Rendering;
using Melvotra.ScorePlayer.Storage;
using Melvotra.ScorePlayer.Utils;
using Unity.Collections;
using UnityEngine;

namespace Melvotra.ScorePlayer.Baking
{
    /// <summary>
    /// Writes the baked copy of a score for one annotation sheet: one image per line in the sheet's
    /// annotation folder, plus the metadata (annotations hash and line files) that ScoreStorage
    /// reads to load baked lines. The sheet's stamps and drawn lines of the baked kinds are composed
    /// into each line image at their places, as the player shows them over the line.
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

                var textureSize = new Vector2Int(lineTexture.width, lineTexture.height);
                var pixels = new NativeArray<Color32>(ComposeAnnotations(lineTexture.GetPixels32(), textureSize, score,
                    annotationIndex, lineNumber, annotationTypeFlags), Allocator.Persistent);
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

        /// <summary>
        /// Draws the sheet's stamps (their sprites, centred on their positions) and drawn lines
        /// (round strokes through their points) into one line's pixels. Score units run from the
        /// left edge and up from the sheet's bottom; the image holds the score's on-screen width, and
        /// its rows count from the bottom.
        /// </summary>
        private static Color32[] ComposeAnnotations(Color32[] pixels, Vector2Int size, Score score, int annotationIndex,
            int lineNumber, AnnotationTypeFlags annotationTypeFlags)
        {
            var sheet = score.GetAnnotationSheet(annotationIndex);
            float scale = size.x / (float)score.ScoreOnScreenWidth;
            float fromTop = ScoreAnnotationUtils.GetWholeSheetHeight(score) - ScoreAnnotationUtils.GetTopYPosOfScoreLine(score, lineNumber);
            Vector2 ToPixel(Vector2 p) => new Vector2(p.x * scale, size.y - (fromTop - p.y) * scale);

            void Blend(int x, int y, Color32 colour)
            {
                if (x < 0 || y < 0 || x >= size.x || y >= size.y || colour.a == 0)
                    return;
                pixels[y * size.x + x] = Color32.Lerp(pixels[y * size.x + x], new Color32(colour.r, colour.g, colour.b, 255), colour.a / 255f);
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.Basic) != 0)
            {
                foreach (var stamp in sheet.Annotations)
                {
                    var sprite = AnnotationsRenderingManager.Instance.GetSpriteForAnnotation(stamp.ImageId);
                    Vector2 extent = sprite.rect.size * scale, corner = ToPixel(stamp.Position) - extent / 2;
                    for (int x = 0; x < extent.x; x++)
                        for (int y = 0; y < extent.y; y++)
                            Blend(Mathf.RoundToInt(corner.x) + x, Mathf.RoundToInt(corner.y) + y, sprite.texture.GetPixel(
                                (int)(sprite.rect.x + x / scale), (int)(sprite.rect.y + y / scale)));
                }
            }

            if ((annotationTypeFlags & AnnotationTypeFlags.Marker) != 0)
            {
                foreach (var line in sheet.Lines)
                {
                    // Each covered pixel takes the line's colour once, so a highlighter's overlaps do not darken.
                    var covered = new System.Collections.Generic.HashSet<Vector2Int>();
                    float radius = Mathf.Max(0.5f, line.LineWidth * scale / 2);
                    for (int i = 0; i < line.Points.Count; i++)
                    {
                        Vector2 from = ToPixel(line.Position + line.Points[Mathf.Max(0, i - 1)]), to = ToPixel(line.Position + line.Points[i]);
                        int steps = Mathf.CeilToInt(Vector2.Distance(from, to)) + 1;
                        for (int step = 0; step <= steps; step++)
                        {
                            Vector2 centre = Vector2.Lerp(from, to, (float)step / steps);
                            for (int x = Mathf.FloorToInt(centre.x - radius); x <= centre.x + radius; x++)
                                for (int y = Mathf.FloorToInt(centre.y - radius); y <= centre.y + radius; y++)
                                    if ((new Vector2(x, y) - centre).sqrMagnitude <= radius * radius)
                                        covered.Add(new Vector2Int(x, y));
                        }
                    }
                    foreach (var pixel in covered)
                        Blend(pixel.x, pixel.y, line.LineColor);
                }
            }

            return pixels;
        }
    }
}
