/*
 * XML-serializable store of shopping items keyed by song id, with an add method that refuses a
 * second item for a song already present.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class XMLCabinetData
{
    [XmlElement("ShoppingItems")]
    public List<XMLShoppingItem> ShoppingItems;

    public XMLCabinetData()
    {
        ShoppingItems = new List<XMLShoppingItem>();
    }

    public XMLCabinetData(List<XMLShoppingItem> shoppingItems)
    {
        // Keeps the caller's list itself, so later changes made through either reference affect
        // both.
        this.ShoppingItems = shoppingItems;
    }

    public void AddXMLShoppingItem(XMLShoppingItem xmlShoppingItem)
    {
        // Linear scan; for example, if an item with SongId 7 is already stored, adding another
        // with SongId 7 returns early and the first one stays.
        foreach (XMLShoppingItem shoppingItem in this.ShoppingItems)
        {
            if (shoppingItem.SongId == xmlShoppingItem.SongId)
            {
                return;
            }
        }
        ShoppingItems.Add(xmlShoppingItem);
    }    
}
