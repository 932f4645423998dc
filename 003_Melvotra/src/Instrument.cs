using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class Instrument
{
    public int Id;
    public string ImageUrl;
    public string Name;


    public Instrument(int id, string image, string name)
    {
        Id = id;

        ImageUrl = image;
        Name = name;
    }
}
