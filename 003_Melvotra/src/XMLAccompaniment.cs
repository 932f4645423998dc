/*
 * XML-serializable settings for one accompaniment track of a score: its localized name, an audio
 * address, a timing XML address, a default volume and two pitch-shift integers. The parameterless
 * constructor supplies defaults that stay in place for any element missing from the XML. The copy
 * constructor lets score-building code duplicate an entry field by field.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Model.Studio;

[System.Serializable]
public class XMLAccompaniment
{
    [XmlElement("Name")]
    public VocabularyTerm Name;
    [XmlElement("Audio100Address")]
    public string Audio100Address;
    [XmlElement("TimingXMLAddress")]
    public string TimingXMLAddress;
    [XmlElement("DefaultVolume")]
    public float DefaultVolume;
    [XmlElement("PitchShiftBlocked")]
    public int PitchShiftBlocked;
    [XmlElement("BasePitchShift")]
    public int BasePitchShift;
       

    public XMLAccompaniment()
    {
        // Full volume, with both pitch values at 0, is what a deserialized accompaniment keeps
        // when those elements are absent.
        this.DefaultVolume = 1f;
        this.PitchShiftBlocked = 0;
        this.BasePitchShift = 0;
    }

    public XMLAccompaniment(VocabularyTerm name, string audio100Address, string timingXMLaddress, float defalultVolume, int pitchShiftBlocked, int basePitchShift)
    {
        this.Name = name;
        this.Audio100Address = audio100Address;
        this.TimingXMLAddress = timingXMLaddress; 
        this.DefaultVolume = defalultVolume;
        this.PitchShiftBlocked = pitchShiftBlocked;
        this.BasePitchShift = basePitchShift;

    }

    public XMLAccompaniment(XMLAccompaniment accompaniment)
    {
        // Name is assigned directly rather than rebuilt; every other field is a value type or an
        // immutable string.
        this.Name = accompaniment.Name;
        this.Audio100Address = accompaniment.Audio100Address;
        this.TimingXMLAddress = accompaniment.TimingXMLAddress;
        this.DefaultVolume = accompaniment.DefaultVolume;
        this.PitchShiftBlocked = accompaniment.PitchShiftBlocked;
        this.BasePitchShift = accompaniment.BasePitchShift;
    }
}
