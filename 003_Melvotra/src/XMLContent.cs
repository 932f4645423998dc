/*
 * XML-serializable table-of-contents entry with a name and a measure number as attributes; a
 * missing attribute leaves the default empty name or measure -1.
 */
using System.Xml.Serialization;

[System.Serializable]
public class XMLContent
{
    [XmlAttribute("name")]
    public string Name;
    [XmlAttribute("measure")]
    public int MeasureId;

    public XMLContent()
    {
        this.Name = "";
        this.MeasureId = -1;
    }

    public XMLContent(string name, int measureId)
    {
        this.Name = name;
        this.MeasureId = measureId;
    }
 }
