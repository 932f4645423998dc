/*
 * XML-serializable root for a song's studio data: localized song and composer names, a list of
 * scores, a pitch score string and a music theory rhythm count. The parameterless constructor
 * leaves no reference field null, and AddScore stores a copy made by XMLScore's copy constructor
 * rather than the caller's object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Model.Studio;

[System.Serializable]
public class XMLStudioData
{
    [XmlElement("SongName")]
    public VocabularyTerm SongName;
    [XmlElement("ComposerName")]
    public VocabularyTerm ComposerName;
    [XmlElement("Scores")]
    public List<XMLScore> Scores;
    [XmlElement("PitchScore")]
    public string PitchScore;
    [XmlElement("MusicTheoryRythmsNumber")]
    public int MusicTheoryRythmsNumber;


    public XMLStudioData()
    {
        this.SongName = new VocabularyTerm();
        this.ComposerName = new VocabularyTerm();
        this.Scores = new List<XMLScore>();
        this.PitchScore = "";
        // -1 and an empty PitchScore are what a deserialized root keeps when those elements are
        // missing.
        this.MusicTheoryRythmsNumber = -1;
    }

    public XMLStudioData(VocabularyTerm songName, VocabularyTerm composerName, string pitchScore, int musicTheoryRythmsNumber)
    {
        this.SongName = songName;
        this.ComposerName = composerName;
        this.Scores = new List<XMLScore>();
        this.PitchScore = pitchScore;
        this.MusicTheoryRythmsNumber = musicTheoryRythmsNumber;
    }

    public void AddScore(XMLScore score)
    {
        // The copy has its own lists but shares accompaniments, annotation sheets, parts and the
        // height list with the score passed in. The score's line, accompaniment and sheet lists
        // must be non-null.
        this.Scores.Add(new XMLScore(score));
    }
   
}
