/*
 * XML-serializable RGBA color with four float channels, built from raw values, from another
 * XMLColor or from a UnityEngine Color.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class XMLColor
{
    [XmlElement("R")]
    public float R;
    [XmlElement("G")]
    public float G;
    [XmlElement("B")]
    public float B;
    [XmlElement("A")]
    public float A;

    public XMLColor()
    {

    }

    public XMLColor(float r, float g, float b, float a)
    {
        this.R = r;
        this.G = g;
        this.B = b;
        this.A = a;
    }

    public XMLColor(XMLColor col)
    {
        this.R = col.R;
        this.G = col.G;
        this.B = col.B;
        this.A = col.A;
    }

    /// <summary>
    /// Copies Unity's r, g, b and a channels unchanged, with no conversion or clamping.
    /// </summary>
    public XMLColor(Color col)
    {
        this.R = col.r;
        this.G = col.g;
        this.B = col.b;
        this.A = col.a;
    }
}
