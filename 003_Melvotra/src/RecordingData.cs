/*
 * XML-serializable record of one recording: its id, the score it belongs to, a display name, a
 * relative local address and a server URL, with a resolver for the full local path and a copy
 * helper.
 */
using System.Xml.Serialization;
using Melvotra.Utils;
using System.IO;

[System.Serializable]
public class RecordingData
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

    public string GetAbsoluteLocalAddress()
    {
        // Joins the address onto the root from FileUtils.GetRootAddress; by Path.Combine's rules,
        // a rooted Address is returned unchanged and the root is dropped.
        return Path.Combine(FileUtils.GetRootAddress(), Address);
    }

    public RecordingData()
    {
        this.ScoreId = 0;
        this.ServerURL = "";
    }

    public RecordingData(int id, string name, string address, int scoreId, string serverURL)
    {
        this.Id = id;
        this.Name = name;
        this.Address = address;
        this.ScoreId = scoreId;
        this.ServerURL = serverURL;

    }

    public RecordingData Clone()
    {
        // Copies every field; all are ints or immutable strings, so the clone is fully
        // independent.
        return new RecordingData(this.Id, this.Name, this.Address, this.ScoreId, this.ServerURL);
    }

}
