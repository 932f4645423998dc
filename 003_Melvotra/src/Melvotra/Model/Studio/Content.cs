/*
 * Entry in a table of contents: a name and a measure id, with "" and -1 from the parameterless
 * constructor.
 */
namespace Melvotra.Model.Studio {
    public class Content {
        public string Name;
        public int MeasureId;

        public Content() {
            Name = "";
            MeasureId = -1;
        }

        public Content(string name, int measureId) {
            Name = name;
            MeasureId = measureId;
        }
    }
}
