/*
 * Describes a score part with an id, a name and an int ShowVisualPiano value, all stored as given.
 */
namespace Melvotra.Model.Studio {
    public class VisualPart {
        public int Id;
        public string Name;
        public int ShowVisualPiano;

        public VisualPart(int id, string name, int showVisualPiano) {
            Id = id;
            Name = name;
            ShowVisualPiano = showVisualPiano;
        }
    }
}
