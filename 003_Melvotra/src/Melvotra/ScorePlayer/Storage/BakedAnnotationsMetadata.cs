using System.Collections.Generic;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace Melvotra.ScorePlayer.Storage
{
    /// <summary>
    /// Metadata about the hash and which lines are included in the annotation, and which will require to load on the fly
    /// </summary>
    [System.Serializable]
    public class BakedAnnotationsMetadata
    {
        /// <summary>
        /// Hash of the annotations this bake was made from.
        /// </summary>
        [XmlElement("AnnotationsHash")]
        public int AnnotationsHash { get; set; }
        /// <summary>
        /// Line file names that have a baked image; lines not listed are loaded from the original
        /// file.
        /// </summary>
        [XmlElement("ContainedAnnotations")]
        public List<string> ContainedAnnotations { get; set; } = new();
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        [UsedImplicitly]
        public BakedAnnotationsMetadata()
        {
            // Required for deserialization
        }
    }
}
