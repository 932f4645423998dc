/*
 * XML-serializable table of contents, written as repeated Content elements; both constructors
 * leave Contents non-null, and the list constructor copies into a new list that shares the
 * XMLContent objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Melvotra.Model.Studio;
using UnityEngine;

    [System.Serializable]
    public class XMLTableOfContent
    {
        [XmlElement("Content")]
        public List<XMLContent> Contents;

        public XMLTableOfContent()
        {
            Contents = new List<XMLContent>();
        }

        public XMLTableOfContent(List<XMLContent> contents)
        {
            Contents = new List<XMLContent>();
            foreach(XMLContent content in contents)
            {
                Contents.Add(content);
            }
        }
    }
