/*
 * Small file helpers: a root folder under Application.persistentDataPath made on demand, folder
 * creation and recursive deletion, and XML save and load of any type through XmlSerializer. Saving
 * serializes into a string in memory before the single async write, so a serialization error
 * leaves an existing file untouched. Loading reads the whole text first, then deserializes it. The
 * cancellation token reaches only the file call, not the serializer.
 */
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Melvotra.Utils
{
    public static class FileUtils
    {
        private const string RootFolderName = "LocalStorage";

        /// <summary>
        /// Root of the app's local files (scores, covers, recordings, videos, prints), under
        /// persistentDataPath; created when missing.
        /// </summary>
        public static string GetRootAddress()
        {
            string root = Path.Combine(Application.persistentDataPath, RootFolderName);
            // CreateDirectory does nothing when the folder already exists, so each call simply
            // guarantees the path is there.
            Directory.CreateDirectory(root);
            return root;
        }

        public static void EnsureFolderExists(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        public static void DeleteFolderIfExists(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                // recursive is true, so everything inside goes too. Without it, a non-empty folder
                // would throw an IOException.
                Directory.Delete(folderPath, true);
            }
        }

        public static async UniTask SaveXmlFile<T>(T data, string filePath, CancellationToken cancellationToken)
        {
            // XmlSerializer requires T to be public with a parameterless constructor, and only its
            // public members are written.
            var serializer = new XmlSerializer(typeof(T));
            using var writer = new StringWriter();
            serializer.Serialize(writer, data);
            await File.WriteAllTextAsync(filePath, writer.ToString(), cancellationToken);
        }

        /// <summary>
        /// A file that does not parse as T throws.
        /// </summary>
        public static async UniTask<T> LoadXmlFile<T>(string filePath, CancellationToken cancellationToken)
        {
            string xml = await File.ReadAllTextAsync(filePath, cancellationToken);
            return Deserialize<T>(xml);
        }

        public static T LoadXmlFile<T>(string filePath)
        {
            return Deserialize<T>(File.ReadAllText(filePath));
        }

        private static T Deserialize<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using var reader = new StringReader(xml);
            return (T)serializer.Deserialize(reader);
        }
    }
}
