/*
 * XML-serializable comment box placed on a score: position, numeric and text title, description,
 * edit date, body and title font sizes and colors, width and a highlight flag. The parameterless
 * constructor, also used by XmlSerializer, sets title and layout defaults from CommentBox and
 * CommentBoxBehaviour; these stay in place when older XML lacks those elements. The field-by-field
 * constructor and the copy constructor store color objects by reference.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Model.Studio;

[System.Serializable]
public class XMLCommentBox
{
    [XmlElement("PositionX")]
    public float PositionX;
    [XmlElement("PositionY")]
    public float PositionY;
    [XmlElement("NumericTitle")]
    public int NumericTitle;
    [XmlElement("Title")]
    public string Title;
    [XmlElement("Description")]
    public string Description;
    [XmlElement("EditDate")]
    public string EditDate;
    [XmlElement("FontSize")]
    public int FontSize;
    /// <summary>
    /// Stored under the element name Color, and the title color under TitleColor, so these strings
    /// rather than the field names fix the XML format.
    /// </summary>
    [XmlElement("Color")]
    public XMLColor TextColor;

    [XmlElement("TitleFontSize")]
    public int TitleFontSize;
    [XmlElement("TitleColor")]
    public XMLColor TitleTextColor;
    [XmlElement("Width")]
    public float Width;
    [XmlElement("NeedHighlight")]
    public bool NeedHighlight;


    public XMLCommentBox()
    {
        // TextColor is not set here, so a deserialized box without a Color element keeps it null.
        this.TitleFontSize = 30;
        // Builds a separate XMLColor from the four channels of CommentBox.DefaultTitleColor, so
        // editing one box's title color leaves other boxes and the default unchanged.
        this.TitleTextColor = new XMLColor(CommentBox.DefaultTitleColor.r, CommentBox.DefaultTitleColor.g, CommentBox.DefaultTitleColor.b, CommentBox.DefaultTitleColor.a);
        this.Width = CommentBoxBehaviour.DefaultWidth;
        this.NeedHighlight = false;
    }

    public XMLCommentBox(float posX, float posY, int numericTitle, string title, string description, int fontSize, XMLColor textColor, int titleFontSize, XMLColor titleTextColor, float width, bool needHighlight, string editDate)
    {
        this.PositionX = posX;
        this.PositionY = posY;
        this.NumericTitle = numericTitle;
        this.Title = title;
        this.Description = description;
        this.EditDate = editDate; 
        this.FontSize = fontSize;
        // Both color arguments are stored as given, so a caller passing one XMLColor to several
        // boxes shares it among them.
        this.TextColor = textColor;

        this.TitleFontSize = titleFontSize;
        this.TitleTextColor = titleTextColor;
        this.Width = width;
        this.NeedHighlight = needHighlight;
    }

    public XMLCommentBox(XMLCommentBox commentBox)
    {
        this.PositionX = commentBox.PositionX;
        this.PositionY = commentBox.PositionY;
        this.NumericTitle = commentBox.NumericTitle;
        this.Title = commentBox.Title;
        this.Description = commentBox.Description;
        this.EditDate = commentBox.EditDate;
        this.FontSize = commentBox.FontSize;
        // TextColor and TitleTextColor refer to the same XMLColor objects as the source, so
        // changing R on one box's color changes it for both boxes.
        this.TextColor = commentBox.TextColor;

        this.TitleFontSize = commentBox.TitleFontSize;
        this.TitleTextColor = commentBox.TitleTextColor;
        this.Width = commentBox.Width;
        this.NeedHighlight = commentBox.NeedHighlight;
    }

}
