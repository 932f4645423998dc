/*
 * XML-serializable drawn line: an origin position, a width, a color and a list of points written
 * as repeated Points elements. The copy constructor shares the point list and color object with
 * its source.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class XMLLine
{
    [XmlElement("PositionX")]
    public float PositionX;
    [XmlElement("PositionY")]
    public float PositionY;
    /// <summary>
    /// The field is LineWidth but the element is Width; the element name is what existing XML files
    /// depend on.
    /// </summary>
    [XmlElement("Width")]
    public float LineWidth;
    [XmlElement("Color")]
    public XMLColor LineColor;

    [XmlElement("Points")]
    public List<XMLPoint> Points;

    public XMLLine()
    {

    }

    public XMLLine(float posX, float posY, float lineWidth, XMLColor lineColor, List<XMLPoint> points)
    {
        this.PositionX = posX;
        this.PositionY = posY;
        this.LineWidth = lineWidth;
        this.LineColor = lineColor;
        this.Points = points;
    }

    public XMLLine(XMLLine line)
    {
        this.PositionX = line.PositionX;
        this.PositionY = line.PositionY;
        this.LineWidth = line.LineWidth;
        this.LineColor = line.LineColor;
        // Points and LineColor are shared with the source line, so adding a point to either line's
        // list adds it to both.
        this.Points = line.Points;
    }

}
