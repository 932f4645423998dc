/*
 * XML-serializable visual part of a score, stored as id, name and showVisualPiano attributes on a
 * Part element, where missing attributes keep 0, "" and 0.
 */
using System.Xml.Serialization;

[System.Serializable]
public class XMLVisualPart
{
    [XmlAttribute("id")]
    public int Id;

    [XmlAttribute("name")]
    public string Name;

    [XmlAttribute("showVisualPiano")]
    public int ShowVisualPiano;

    public XMLVisualPart()
    {
        this.Id = 0;
        this.Name = "";
        this.ShowVisualPiano = 0;
    }

    public XMLVisualPart(int id, string name, int showVisualPiano)
    {
        this.Id = id;
        this.Name = name;
        this.ShowVisualPiano = showVisualPiano;
    }
}
