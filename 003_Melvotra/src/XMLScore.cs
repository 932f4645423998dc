/*
 * Holds the XML model of one score and of its list of visual parts. A score carries timing (beats
 * per measure, lead-in beats and measure counts), a timing XML address, on-screen size, score line
 * addresses, accompaniments, annotation sheets, a multitrack integer, parts and a table of
 * contents. The value constructor and the copy constructor build new lists of line addresses,
 * accompaniments and annotation sheets but reuse the element objects, the height list and the
 * parts object. XMLStudioData.AddScore goes through the copy constructor, so stored scores share
 * sheets and accompaniments with the score passed in.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Model.Studio;

[System.Serializable]
public class XMLScore
{
    [XmlElement("ScoreId")]
    public int ScoreId;
    [XmlElement("Name")]
    public VocabularyTerm Name;
    [XmlElement("NumberOfBeatsPerMeasure")]
    public int NumberOfBeatsPerMeasure;
    [XmlElement("PreMeasureTimeInBeats")]
    public float PreMeasureTimeInBeats;
    [XmlElement("NumberOfMeasuresBeforeStart")]
    public int NumberOfMeasuresBeforeStart;
    [XmlElement("TimingXML")]
    public string TimingXMLAddress;
    [XmlElement("ScoreOnScreenWidth")]
    public float ScoreOnScreenWidth;
    /// <summary>
    /// Despite the singular element name, this is a list written as repeated ScoreOnScreenHeight
    /// elements.
    /// </summary>
    [XmlElement("ScoreOnScreenHeight")]
    public List<float> ScoreOnScreenHeight;
    /// <summary>
    /// The field holds addresses but the element is named ScoreLineName; renaming either side
    /// changes what existing files map to.
    /// </summary>
    [XmlElement("ScoreLineName")]
    public List<string> ScoreLineAddresses;
    [XmlElement("Accompaniments")]
    public List<XMLAccompaniment> Accompaniments;
    [XmlElement("AnnotationSheets")]
    public List<XMLAnnotationSheet> AnnotationSheets;
    [XmlElement("MultiTrack")]
    public int MultiTrack;
    [XmlElement("ScoreParts")]
    public XMLScoreParts ScoreParts;
    [XmlElement("TableOfContents")]
    public XMLTableOfContent TableOfContents;
    /// <summary>
    /// The field initializers run before any constructor and before XmlSerializer fills fields, so
    /// a score whose XML lacks these two elements keeps -1.
    /// </summary>
    [XmlElement("NumberOfMeasuresBeforeStartNormal")]
    public int NumberOfMeasuresBeforeStartNormal = -1;
    [XmlElement("NumberOfMeasuresBeforeStartFast")]
    public int NumberOfMeasuresBeforeStartFast = -1;
     

    /// <summary>
    /// Leaves every list and object field null unless the XML provides it.
    /// </summary>
    public XMLScore()
    {
    }

    public XMLScore(int scoreId, VocabularyTerm name, int numberOfBeatsPerMeasure, float preMeasureTimeInBeats, int numberOfMeasuresBeforeStart, int numberOfMeasuresBeforeStartNormal, int numberOfMeasuresBeforeStartFast,  string timingXMLAddress, float scoreOnScreenWidth, List<float> scoreOnScreenHeight, List<string> scoreLineNames, List<XMLAccompaniment> accompaniments, List<XMLAnnotationSheet> annotationSheets, int multiTrack, XMLScoreParts scoreParts)
    {
        this.ScoreId = scoreId;
        this.Name = name;
        this.NumberOfBeatsPerMeasure = numberOfBeatsPerMeasure;
        this.PreMeasureTimeInBeats = preMeasureTimeInBeats;
        this.NumberOfMeasuresBeforeStart = numberOfMeasuresBeforeStart;
        this.NumberOfMeasuresBeforeStartNormal = numberOfMeasuresBeforeStartNormal;
        this.NumberOfMeasuresBeforeStartFast = numberOfMeasuresBeforeStartFast;

        this.TimingXMLAddress = timingXMLAddress;
        this.ScoreOnScreenWidth = scoreOnScreenWidth;
        // The height list is stored by reference, unlike the line address list below, which is
        // copied into a new list.
        this.ScoreOnScreenHeight = scoreOnScreenHeight;
        this.MultiTrack = multiTrack;
        this.ScoreLineAddresses = new List<string>();
        // Throws if scoreLineNames, accompaniments or annotationSheets is null.
        foreach (string line in scoreLineNames)
        {
            this.ScoreLineAddresses.Add(line);
        }
        this.Accompaniments = new List<XMLAccompaniment>();
        foreach (XMLAccompaniment accompaniment in accompaniments)
        {
            // New list, same accompaniment objects: editing an accompaniment through either score
            // affects both.
            this.Accompaniments.Add(accompaniment);
        }
        this.AnnotationSheets = new List<XMLAnnotationSheet>();
        foreach (XMLAnnotationSheet annotationSheet in annotationSheets)
        {
            this.AnnotationSheets.Add(annotationSheet);
        }
        this.ScoreParts = scoreParts;
    }

    public XMLScore(XMLScore score)
    {
        this.ScoreId = score.ScoreId;
        this.Name = score.Name;
        this.NumberOfBeatsPerMeasure = score.NumberOfBeatsPerMeasure;
        this.PreMeasureTimeInBeats = score.PreMeasureTimeInBeats;
        this.NumberOfMeasuresBeforeStart = score.NumberOfMeasuresBeforeStart;
        this.NumberOfMeasuresBeforeStartNormal = score.NumberOfMeasuresBeforeStartNormal;
        this.NumberOfMeasuresBeforeStartFast = score.NumberOfMeasuresBeforeStartFast;

        this.TimingXMLAddress = score.TimingXMLAddress;
        this.ScoreOnScreenWidth = score.ScoreOnScreenWidth;
        // The height list and ScoreParts are shared with the source score rather than copied.
        this.ScoreOnScreenHeight = score.ScoreOnScreenHeight;
        this.MultiTrack = score.MultiTrack;
        this.ScoreLineAddresses = new List<string>();
        // The source's ScoreLineAddresses, Accompaniments and AnnotationSheets must be non-null,
        // or the foreach throws.
        foreach (string line in score.ScoreLineAddresses)
        {
            this.ScoreLineAddresses.Add(line);
        }
        this.Accompaniments = new List<XMLAccompaniment>();
        foreach (XMLAccompaniment accompaniment in score.Accompaniments)
        {
            this.Accompaniments.Add(accompaniment);
        }
        this.AnnotationSheets = new List<XMLAnnotationSheet>();
        foreach (XMLAnnotationSheet annotationSheet in score.AnnotationSheets)
        {
            this.AnnotationSheets.Add(annotationSheet);
        }
        this.ScoreParts = score.ScoreParts;
    }
}


/// <summary>
/// Wrapper whose parts are written as repeated Part elements; both constructors leave Parts
/// non-null.
/// </summary>
[System.Serializable]
public class XMLScoreParts
{
    [XmlElement("Part")]
    public List<XMLVisualPart> Parts;

    public XMLScoreParts()
    {
        this.Parts = new List<XMLVisualPart>();
    }

    public XMLScoreParts(List< XMLVisualPart> parts)
    {
        this.Parts = new List<XMLVisualPart>();
        // The list is new but the XMLVisualPart objects are the caller's.
        foreach (XMLVisualPart part in parts)
        {
            this.Parts.Add(part); 
        }   
    }
 }
