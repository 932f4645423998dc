/*
 * Stores and finds score line images on disk, keeping baked annotated copies in a per-sheet folder
 * beside the original line images. Each path starts from the directory of a line's relative path
 * under the root address. When the annotation index is zero or more, a folder named from the
 * prefix and the sheet's server id is added; a negative index gives the original folder. A
 * metadata XML file in the annotation folder lists the line file names that have baked images.
 * That list is used to check validity and to decide, for each line, whether the baked or the
 * original image is loaded into a texture.
 */
using System;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Rendering;
using Melvotra.Utils;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Debug = UnityEngine.Debug;

namespace Melvotra.ScorePlayer.Storage
{
    using Debug = UnityEngine.Debug;

    // ReSharper disable once InconsistentNaming
    public static class ScoreStorage
    {
        /// <summary>
        /// The sheet's server id is appended to this prefix to form the folder name.
        /// </summary>
        private const string AnnotationFolderPrefix = "annotation_";
        private const string BakedAnnotationsMetadataFileName = "baked_annotations_metadata.xml";
        private const int MaxIterations = 100;
        
        #region Actions
        public static async UniTask<string> SaveLocalAnnotatedScoreLine(
            NativeArray<Color32> textureArray,
            Vector2Int textureSize,
            Model.Studio.Score score,
            int annotationIndex,
            int lineNumber,
            CancellationToken cancellationToken)
        {
            // The folder is derived from this line's own directory, so lines in different
            // directories get different annotation folders.
            string folderPath = GetScoreLineAnnotationsFolderPath(score, annotationIndex, lineNumber);
            FileUtils.EnsureFolderExists(folderPath);
            // Encodes the raw RGBA pixels at the given size as PNG; the native buffer is disposed
            // when the method ends.
            using var rawImageData = ImageConversion.EncodeNativeArrayToPNG(textureArray, GraphicsFormat.R8G8B8A8_UNorm, (uint)textureSize.x, (uint)textureSize.y);
            // The baked file keeps the original line's file name, which is the name the metadata
            // lists and LoadScoreLineTexture looks up.
            string fileName = GetScoreLineAnnotationsFileName(score, lineNumber);
            string lineFullPath = System.IO.Path.Combine(folderPath, fileName);
            await File.WriteAllBytesAsync(lineFullPath, rawImageData.ToArray(), cancellationToken);
            
            return lineFullPath;
        }
        
        /// <summary>
        /// This checks the existence of the metadata for the baked annotation and returns it.
        /// </summary>
        /// <returns>
        /// Returns null when the baked metadata file does not exist
        /// </returns>
        public static async UniTask<BakedAnnotationsMetadata> LoadBakedAnnotationsMetadata(Model.Studio.Score score, int annotationIndex, CancellationToken cancellationToken)
        {
            string folderPath = GetScoreLineAnnotationsFolderPath(score, annotationIndex);
            string bakedAnnotationsMetadataPath = Path.Combine(folderPath, BakedAnnotationsMetadataFileName);
            
            // A missing file yields null rather than an error; LoadScoreLineTexture treats null as
            // no baked lines.
            if (!File.Exists(bakedAnnotationsMetadataPath))
            {
                return null;
            }

            return await FileUtils.LoadXmlFile<BakedAnnotationsMetadata>(bakedAnnotationsMetadataPath, cancellationToken);
        }
        
        /// <summary>
        /// This checks the existence of the metadata for the baked annotation and returns it.
        /// </summary>
        /// <returns>
        /// Returns null when the baked metadata file does not exist
        /// </returns>
        public static BakedAnnotationsMetadata LoadBakedAnnotationsMetadata(Model.Studio.Score score, int annotationIndex)
        {
            // Same lookup as the async overload, but the XML is read synchronously.
            string folderPath = GetScoreLineAnnotationsFolderPath(score, annotationIndex);
            string bakedAnnotationsMetadataPath = System.IO.Path.Combine(folderPath, BakedAnnotationsMetadataFileName);
            
            if (!File.Exists(bakedAnnotationsMetadataPath))
            {
                return null;
            }

            return FileUtils.LoadXmlFile<BakedAnnotationsMetadata>(bakedAnnotationsMetadataPath);
        }

        public static async UniTask SaveBakedAnnotationsMetadata(BakedAnnotationsMetadata bakedAnnotationsMetadata, Model.Studio.Score score, int annotationIndex, CancellationToken cancellationToken)
        {
            string folderPath = GetScoreLineAnnotationsFolderPath(score, annotationIndex);
            // The folder is created first, because metadata may be saved before any line image has
            // been written there.
            FileUtils.EnsureFolderExists(folderPath);

            string metadataFile = System.IO.Path.Combine(folderPath, BakedAnnotationsMetadataFileName);

            await FileUtils.SaveXmlFile(bakedAnnotationsMetadata, metadataFile, cancellationToken);
        }
        
        public static void DeleteAnnotationsFolder(Model.Studio.Score score, int annotationIndex)
        {
            string folderPath = GetScoreLineAnnotationsFolderPath(score, annotationIndex);
            FileUtils.DeleteFolderIfExists(folderPath);
        }
        
        private static string GetScoreLineAnnotationsFolderPath(Model.Studio.Score score, int annotationIndex, int lineNumber = 0)
        {
            // An invalid lineNumber makes the indexer throw; a null directory part becomes an
            // empty segment.
            string scoreLineFilePath = Path.GetDirectoryName(score.ScoreLines[lineNumber]) ?? string.Empty;
            string annotationFolderString = "";
            
            // A negative index such as -1 leaves the last segment empty, so Path.Combine returns
            // the line's original folder; index 2 gives annotation_ followed by sheet 2's server
            // id.
            if (annotationIndex >= 0)
            {
                annotationFolderString = AnnotationFolderPrefix + score.AnnotationSheets[annotationIndex].ServerId; 
            }
            
            return Path.Combine(FileUtils.GetRootAddress(), scoreLineFilePath, annotationFolderString);
        }

        private static string GetScoreLineAnnotationsFileName(Model.Studio.Score score, int scoreLine = 0)
        {
            // Only the file name part of the stored line path is kept; e.g. dir/line3.png gives
            // line3.png.
            return Path.GetFileName(score.ScoreLines[scoreLine]);
        }

        #endregion

        #region Queries
        
        public static bool IsBakedAnnotationsMetadataValid(Model.Studio.Score score, int annotationIndex, BakedAnnotationsMetadata existingBakedAnnotationsMetadata)
        {
            // A missing sheet is raised as a caller error, not reported as invalid metadata.
            if (score.GetAnnotationSheet(annotationIndex) == null)
            {
                throw new InvalidOperationException("Baked annotations metadata is not suppose to exist without an annotation sheet.");
            }

            // First check: every line of the score must be listed by its file name.
            for (int i = 0; i < score.ScoreLines.Count; i++)
            {
                string lineFileName = GetScoreLineAnnotationsFileName(score, i);
                if (!existingBakedAnnotationsMetadata.ContainedAnnotations.Contains(lineFileName))
                {
                    Debug.LogError("Invalid metadata file detected. Metadata does not contain all the lines.");
                    return false;
                }
            }
            
            string folderPath = GetScoreLineAnnotationsFolderPath(score, annotationIndex);
            // Second check: every listed name, including any extra ones, must exist as a file in
            // the annotation folder.
            foreach (string bakedFile in existingBakedAnnotationsMetadata.ContainedAnnotations)
            {
                string bakedFilePath = Path.Combine(folderPath, bakedFile);
                if (!File.Exists(bakedFilePath))
                {
                    Debug.LogError("Invalid metadata file detected. Not all lines have a corresponding baked file.");
                    return false;
                }
            }

            return true;
        }
        
        public static async UniTask<(bool baked, Texture2D texture)> LoadScoreLineTexture(ScoreLineData scoreLineData, CancellationToken cancellationToken)
        {
            string lineFileName = GetScoreLineAnnotationsFileName(scoreLineData.Score, scoreLineData.LineNumber);
            string lineFullPath = "";
            int annotationIndex = scoreLineData.AnnotationIndex;
            // Outside baked mode the index becomes -1, so both the metadata lookup and the baked
            // path point at the original folder.
            if (scoreLineData.DisplayMode != DisplayMode.BakedMode)
            {
                annotationIndex = -1;
            }

            //check annotation metadata exists, validity will be checked inside the baking system later after current download phase succeeds.
            bool baked = false;
            var bakedAnnotationsMetadata = await LoadBakedAnnotationsMetadata(scoreLineData.Score, annotationIndex, cancellationToken);
            // When no metadata exists, or it does not list this line, the original is loaded from the
            // original line folder.
            if (bakedAnnotationsMetadata == null || !bakedAnnotationsMetadata.ContainedAnnotations.Contains(lineFileName))
            {
                // we will load the original
                string folderPath = GetScoreLineAnnotationsFolderPath(scoreLineData.Score, -1, scoreLineData.LineNumber);
                lineFullPath = System.IO.Path.Combine(folderPath, lineFileName);
                baked = false;
            }
            else
            {
                // we will load the baked
                string folderPath = GetScoreLineAnnotationsFolderPath(scoreLineData.Score, annotationIndex, scoreLineData.LineNumber);
                // Baked and original images share a file name and differ only by folder.
                lineFullPath = System.IO.Path.Combine(folderPath, lineFileName);
                baked = true;
            }
            
            if (string.IsNullOrWhiteSpace(lineFullPath))
            {
                throw new FileNotFoundException($"Texture for line {lineFileName} not found.");
            }

            // A missing file surfaces as the exception thrown by File.ReadAllBytesAsync.
            var existingByteArray = await File.ReadAllBytesAsync(lineFullPath, cancellationToken);

            // LoadImage replaces the 2x2 size with the decoded image's size; point filtering
            // avoids smoothing pixels when the image is scaled.
            Texture2D texture = new(2, 2, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point
            };

            texture.LoadImage(existingByteArray);
            
            // baked tells the caller which of the two images was loaded.
            return (baked, texture);
        }
        
        #endregion
    }
}
