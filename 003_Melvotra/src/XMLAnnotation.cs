/*
 * XML-serializable placement of one image annotation: an image id and an X/Y position, with value
 * and copy constructors.
 */
using System.Xml.Serialization;

[System.Serializable]
public class XMLAnnotation
{
    [XmlElement("ImageId")]
    public int ImageId;
    [XmlElement("PositionX")]
    public float PositionX;
    [XmlElement("PositionY")]
    public float PositionY;

    public XMLAnnotation()
    {
    }

    public XMLAnnotation(int imageId, float positionX, float positionY)
    {
        this.ImageId = imageId;
        this.PositionX = positionX;
        this.PositionY = positionY;
    }

    public XMLAnnotation(XMLAnnotation annotation)
    {
        // All three fields are value types, so the copy is independent of the source.
        this.ImageId = annotation.ImageId;
        this.PositionX = annotation.PositionX;
        this.PositionY = annotation.PositionY;
    }

}
