/*
 * An item's folder name and its position in that folder, stored as XML elements.
 */
using System.Xml.Serialization;
using UnityEngine;


public class ItemFolderData
{
    [XmlElement("FolderName")]
    public string FolderName;


    [XmlElement("PositionInFolder")]
    public int PositionInFolder;


    /// <summary>
    /// Parameterless constructor for XmlSerializer; it gives an empty name and position 0.
    /// </summary>
    public ItemFolderData()
    {
        FolderName = "";
        PositionInFolder = 0;
    }
    public ItemFolderData(string name, int pos)
    {
        FolderName = name;
        PositionInFolder = pos;
    }
}
