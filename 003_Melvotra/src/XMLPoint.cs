/*
 * XML-serializable 2D point whose PosX and PosY fields are written as PositionX and PositionY
 * elements.
 */
using System.Xml.Serialization;

[System.Serializable]
public class XMLPoint
{
    [XmlElement("PositionX")]
    public float PosX;
    [XmlElement("PositionY")]
    public float PosY;

    public XMLPoint()
    {
    }

    public XMLPoint(float posX, float posY)
    {
        this.PosX = posX;
        this.PosY = posY;
    }

    public XMLPoint(XMLPoint point)
    {
        this.PosX = point.PosX;
        this.PosY = point.PosY;
    }

}
