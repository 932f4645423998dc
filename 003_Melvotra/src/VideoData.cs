/*
 * XML-serializable record of one video: its id, owning score, name, relative local address, server
 * URL and pixel resolution, with the same path resolver and copy helper as the recording record.
 */
using System.Xml.Serialization;
using Melvotra.Utils;
using UnityEngine;
using System.IO;

[System.Serializable]
public class VideoData
{
    [XmlElement("Id")]
    public int Id;
    [XmlElement("ScoreId")]
    public int ScoreId;
    [XmlElement("Name")]
    public string Name;
    [XmlElement("Address")]
    public string Address;
    [XmlElement("ServerURL")]
    public string ServerURL;
    [XmlElement("Resolution")]
    public Vector2 Resolution;

    public string GetAbsoluteLocalAddress()
    {
        // Path.Combine returns Address alone if it is already rooted; otherwise the result is the
        // FileUtils root joined with the relative address.
        return Path.Combine(FileUtils.GetRootAddress(), Address);
    }

    public VideoData()
    {
        this.ScoreId = 0;
        this.ServerURL = "";
    }

    public VideoData(int id, string name, string address, int scoreId, Vector2 resolution, string serverURL)
    {
        this.Id = id;
        this.Name = name;
        this.Address = address;
        this.ScoreId = scoreId;
        this.Resolution = resolution;
        this.ServerURL = serverURL;
    }

    public VideoData Clone()
    {
        // Resolution is a Vector2 struct, so it is copied by value and the clone shares no state
        // with the original.
        return new VideoData(this.Id, this.Name, this.Address, this.ScoreId, this.Resolution, this.ServerURL);
    }

}
