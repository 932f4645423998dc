/*
 * XML-serializable text annotation: text, position, font size and color. The copy constructor
 * shares the color object with its source. XMLAnnotationSheet does not call this copy constructor;
 * it stores text annotations as the caller's objects.
 */
using System.Xml.Serialization;

[System.Serializable]
public class XMLTextAnnotation
{
    [XmlElement("Text")]
    public string Text;
    [XmlElement("PositionX")]
    public float PositionX;
    [XmlElement("PositionY")]
    public float PositionY;
    [XmlElement("FontSize")]
    public int FontSize;
    [XmlElement("Color")]
    public XMLColor TextColor;


    /// <summary>
    /// Leaves TextColor null unless the XML has a Color element.
    /// </summary>
    public XMLTextAnnotation()
    {

    }

    public XMLTextAnnotation(string text, float posX, float posY, int fontSize, XMLColor textColor)
    {
        this.Text = text;
        this.PositionX = posX;
        this.PositionY = posY;
        this.FontSize = fontSize;
        this.TextColor = textColor;
    }

    public XMLTextAnnotation(XMLTextAnnotation textAnnotation)
    {
        this.Text = textAnnotation.Text;
        this.PositionX = textAnnotation.PositionX;
        this.PositionY = textAnnotation.PositionY;
        this.FontSize = textAnnotation.FontSize;
        // The XMLColor object is shared, so changing a channel on one annotation's color also
        // changes it on the source.
        this.TextColor = textAnnotation.TextColor;
    }

}
