/*
 * Reads a timing XML string whose root holds measure elements and turns it into playback and
 * display data. GetPartitionWithXMLData builds a Partition of measures, notes, visual notes, score
 * lines and piano groups. GetMeasureListAndProcessNoteNames wraps it and also sets the note-name
 * flag on the studio data holder. The other public methods each parse the same string again on
 * their own: GetCapoFret reads a capo direction, GetVisualInstrumentStates reads time spans such
 * as open hi-hat, barre or key-signature periods, and GetTempoDirectives reads tempo words and
 * metronome marks. Measure, note and directive positions go through
 * SETTINGS.WEB_TO_IPAD_SCALE_KOEF, except metronome directives.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;

public static class XMLParser
{
    /// <summary>
    /// Returns the measures of the parsed partition. As a side effect it writes SupportsNoteNames
    /// on the StudioDataHolderBehaviour singleton, so callers reading that flag must call this
    /// first.
    /// </summary>
    public static List<Measure> GetMeasureListAndProcessNoteNames(
        string xmlString,
        List<VisualPart> allVisualParts,
        int numberOfBeatsPerMeasure,
        int instrumentId
    )
    {
        Partition partition = GetPartitionWithXMLData(xmlString, allVisualParts, numberOfBeatsPerMeasure, instrumentId);

        // Note names need exactly one score part and exactly one visual part, and that part must
        // have ShowVisualPiano equal to 1. A null list or a count other than 1 fails this check.
        bool scorePartitionCanHaveNoteNames = partition.ScoreParts != null && partition.ScoreParts.Count == 1 &&
                                              allVisualParts != null && allVisualParts.Count == 1 &&
                                              allVisualParts[0].ShowVisualPiano == 1;

        List<int> instrumentIdsWithNoteNames = new()
        {
            97,
            44,
            46,
            198,
            220,
            233,
            43,
            100,
            295,
            45,
        };

        // Even when the part checks pass, an instrument id outside the list above forces the flag
        // to false.
        if (!instrumentIdsWithNoteNames.Contains(instrumentId)) scorePartitionCanHaveNoteNames = false;

        PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SupportsNoteNames = scorePartitionCanHaveNoteNames;
        Debug.Log("SupportsNoteNames = " + PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SupportsNoteNames);

        return partition.Measures;
    }

    /// <summary>
    /// Parses the XML and scans direction words for the first text containing "Capo Fret ". It
    /// returns the number that follows, or 0 when nothing is found or the number cannot be parsed,
    /// so 0 means both "no capo" and "bad capo text".
    /// </summary>
    public static int GetCapoFret(string xmlString)
    {
        XmlDocument doc = new();
        doc.LoadXml(xmlString);
        int maxVisualNoteCount = 64; // First 64 notes should be enough to find Capo Fret direction. Typically, it should be the first element in XML.
        int noteCounter = 0;
        // Iterate over XML looking for Capo Fret definition. Find first instance of "Capo Fret n" in directions.
        XmlNodeList measures = doc.DocumentElement.SelectNodes("measure");
        // The note limit is checked only when a new measure starts, so the measure in which the
        // 64th visual note falls is still scanned to its end.
        for (int i = 0; i < measures.Count && noteCounter < maxVisualNoteCount; i++)
        {
            XmlNodeList visualNotes = measures[i].SelectNodes("visualNote");
            for (int j = 0; j < visualNotes.Count; j++)
            {
                XmlNodeList directions = visualNotes[j].SelectNodes("direction");
                for (int k = 0; k < directions.Count; k++)
                {
                    XmlNodeList directionTypes = directions[k].SelectNodes("direction-type");
                    for (int l = 0; l < directionTypes.Count; l++)
                    {
                        XmlNodeList words = directionTypes[l].SelectNodes("words");
                        for (int m = 0; m < words.Count; m++)
                        {
                            if (words[m].InnerText.Contains("Capo Fret "))
                            {
                                // Example: "Capo Fret 3" becomes "3", which parses to 3. Text like
                                // "Capo Fret III" fails to parse, and the method returns 0 at once
                                // without looking further.
                                if (int.TryParse(words[m].InnerText.Replace("Capo Fret ", "").Trim(), out int capoFret))
                                {
                                    return capoFret;
                                }
                                Debug.LogError("Cannot detect CAPO in " + words[m].InnerText);
                                return 0;
                            }
                        }
                    }
                }
                // The counter rises for each visual note scanned, whether or not it had
                // directions.
                noteCounter++;
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns null for any instrument other than drums, guitar, flute or ukulele. For those four
    /// it returns a list, which may be empty. Each instrument pairs a start marker with a later end
    /// marker and keeps one open start at a time. A new start before an end overwrites the earlier
    /// one.
    /// </summary>
    public static List<VisualInstrumentState> GetVisualInstrumentStates(
        string xmlString,
        int instrumentId
    )
    {
        if (instrumentId != InstrumentDataConverter.DrumsID && instrumentId != InstrumentDataConverter.GuitarID && instrumentId != InstrumentDataConverter.FluteID && instrumentId != InstrumentDataConverter.UkuleleID)
        {
            // Logic is not implemented for other instrument types at the moment
            return null;
        }

        List<VisualInstrumentState> visualInstrumentStates = new();

        XmlDocument doc = new();
        doc.LoadXml(xmlString);
        XmlNodeList measures = doc.DocumentElement.SelectNodes("measure");

        if (instrumentId == InstrumentDataConverter.DrumsID)
        {
            float startTime = -1;
            for (int i = 0; i < measures.Count; i++)
            {
                XmlNodeList visualNotes = measures[i].SelectNodes("visualNote");
                for (int j = 0; j < visualNotes.Count; j++)
                {
                    XmlNodeList notations = visualNotes[j].SelectNodes("notations");
                    if (notations == null)
                    {
                        continue;
                    }
                    for (int n = 0; n < notations.Count; n++)
                    {
                        XmlNode technicalNode = notations[n].SelectSingleNode("technical");
                        if (technicalNode == null)
                        {
                            continue;
                        }

                        // An open-string marking starts an open hi-hat span 0.01 before the note
                        // timing. If the same technical node also has stopped, the span closes
                        // right away below.
                        if (technicalNode.SelectSingleNode("open-string") != null)
                        {
                            startTime = float.Parse(visualNotes[j].Attributes["timing"].InnerText, System.Globalization.CultureInfo.InvariantCulture) - 0.01f;
                            Debug.Log("Found Open Hi Hat Start at measure " + i + " timing: " + startTime);
                        }

                        if (technicalNode.SelectSingleNode("stopped") != null)
                        {
                            float endTime = float.Parse(visualNotes[j].Attributes["timing"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                            Debug.Log("Found Close Hi Hat End at measure" + i + " timing: " + endTime);

                            // A stopped marking with no open start is only logged and produces no
                            // state.
                            if (startTime < 0)
                            {
                                Debug.Log("CANNOT SEE HI HAT OPENED BEFORE CLOSING");
                            }
                            else
                            {
                                // Example: open at 2.50 and stopped at 3.00 give a state with
                                // values 1 and 0 from 2.49 to 2.99.
                                VisualInstrumentState visualInstrumentState = new(1, 0, startTime, endTime - 0.01f);
                                visualInstrumentStates.Add(visualInstrumentState);
                            }
                            // The start is reset so that the next span needs its own open-string
                            // marking.
                            startTime = -1;
                        }
                    }
                }
            }
        }
        else if (instrumentId == InstrumentDataConverter.GuitarID || instrumentId == InstrumentDataConverter.UkuleleID)
        {
            // Barre spans keep the fret and height from the start marker until the matching end
            // marker.
            float startTime = -1;
            int fret = 0;
            float height = 0;
            for (int i = 0; i < measures.Count; i++)
            {
                float.Parse(measures[i].Attributes["beginX"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                XmlNodeList visualNotes = measures[i].SelectNodes("visualNote");
                for (int j = 0; j < visualNotes.Count; j++)
                {
                    XmlNodeList directions = visualNotes[j].SelectNodes("direction");
                    if (directions == null)
                    {
                        continue;
                    }
                    for (int n = 0; n < directions.Count; n++)
                    {
                        XmlNode directionTypeNode = directions[n].SelectSingleNode("direction-type");
                        if (directionTypeNode == null)
                        {
                            continue;
                        }

                        XmlNode wordsNode = directionTypeNode.SelectSingleNode("words");
                        if (wordsNode == null)
                        {
                            continue;
                        }

                        // A start needs text that yields both a fret and a height, such as "BVII",
                        // which gives fret 7 and height 1. Text with only one of them is not a
                        // start.
                        if (GetBareFret(wordsNode.InnerText) > 0 && GetBareHeight(wordsNode.InnerText) > 0)
                        {
                            float barreStart = float.Parse(visualNotes[j].Attributes["timing"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                            Debug.Log("Found Bare Start at measure" + i + " timing: " + barreStart);
                            startTime = barreStart - 0.01f;
                            fret = GetBareFret(wordsNode.InnerText);
                            height = GetBareHeight(wordsNode.InnerText);
                        }
                        else if (wordsNode.InnerText.Contains("¬"))
                        {
                            // Any words text with the "¬" character ends the open barre.
                            float barreEnd = float.Parse(visualNotes[j].Attributes["timing"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                            Debug.Log("Found Bare End at measure" + i + " timing: " + barreEnd);
                            if (startTime < 0)
                            {
                                Debug.LogError("CANNOT SEE Bare Start");
                            }
                            else
                            {
                                // Example: a start note at 4.00 and an end note at 5.00 give fret
                                // 7, height 1, from 3.99 to 5.01. The span is widened on both
                                // sides.
                                VisualInstrumentState visualInstrumentState = new(fret, height, startTime, barreEnd + 0.01f);
                                visualInstrumentStates.Add(visualInstrumentState);
                            }
                            // Fret and height are cleared together with the start time, so a stray
                            // end marker cannot reuse the old values.
                            startTime = -1;
                            fret = 0;
                            height = 0;
                        }
                    }
                }
            }
        }
        else if (instrumentId == InstrumentDataConverter.FluteID)
        {
            // Key-signature spans run from the begin time of a measure whose fifths value is
            // nonzero and in range, to the begin time of a later measure whose fifths value is
            // zero or out of range.
            float startNumberOfSharpsOrFlatsExistTime = -1;
            float endNumberOfSharpsOrFlatsExistTime = -1;
            for (int i = 0; i < measures.Count; i++)
            {
                XmlNodeList attributesNodesList = measures[i].SelectNodes("attributes");
                for (int j = 0; j < attributesNodesList.Count; j++)
                {
                    // Attributes nodes without a fifths attribute, or with one that is not an
                    // integer, are skipped and neither open nor close a span.
                    if (
                        attributesNodesList[j].Attributes["fifths"] != null &&
                        int.TryParse(attributesNodesList[j].Attributes["fifths"].InnerText, out int numberOfSharpsOrFlats)
                    )
                    {
                        if (numberOfSharpsOrFlats != 0 && numberOfSharpsOrFlats >= -6 && numberOfSharpsOrFlats <= 6) // 0 is a default for the piano and it doesn't show any sharps or flats. Range -6...6 is a valid range for Number of Sharps or Flats
                        {
                            // A second nonzero signature while a span is open moves the start to
                            // this later measure.
                            startNumberOfSharpsOrFlatsExistTime = float.Parse(measures[i].Attributes["begin"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (startNumberOfSharpsOrFlatsExistTime >= 0)
                        {
                            // Example: fifths 2 at a measure beginning at 10.0, then fifths 0 at a
                            // measure beginning at 30.0, give a state with values 0 and 0 from
                            // 10.0 to 30.0.
                            endNumberOfSharpsOrFlatsExistTime = float.Parse(measures[i].Attributes["begin"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                            VisualInstrumentState visualInstrumentState = new(0, 0, startNumberOfSharpsOrFlatsExistTime, endNumberOfSharpsOrFlatsExistTime);
                            visualInstrumentStates.Add(visualInstrumentState);

                            startNumberOfSharpsOrFlatsExistTime = -1;
                            endNumberOfSharpsOrFlatsExistTime = -1;
                        }
                    }
                }
            }

            // A span still open after the last measure is closed at that measure's end time.
            if (startNumberOfSharpsOrFlatsExistTime >= 0)
            {
                endNumberOfSharpsOrFlatsExistTime = float.Parse(measures[measures.Count - 1].Attributes["end"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                VisualInstrumentState visualInstrumentState = new(0, 0, startNumberOfSharpsOrFlatsExistTime, endNumberOfSharpsOrFlatsExistTime);
                visualInstrumentStates.Add(visualInstrumentState);

                startNumberOfSharpsOrFlatsExistTime = -1;
                endNumberOfSharpsOrFlatsExistTime = -1;
            }
        }
        return visualInstrumentStates;
    }

    /// <summary>
    /// Returns the barre height as a fraction of full, read from the leading characters of the
    /// trimmed text. Text without "B" gives 0.
    /// </summary>
    private static float GetBareHeight(string text)
    {
        text = text.Trim();
        if (!text.Contains("B"))
        {
            return 0;
        }

        // A leading "B" means a full barre (1), and a leading "½" means half (0.5).
        string firstChar = text[..1];
        if (firstChar == "B") return 1;
        if (firstChar == "½") return 0.5f;

        // The fractions use the single fraction-slash character, so "2⁄3BV" has "2⁄3" as its first
        // three characters and gives 2/3. Equal fractions such as "2⁄4" and "3⁄6" give the same
        // value.
        string first3Chars = text[..3];

        if (first3Chars == "1⁄2" || first3Chars == "2⁄4" || first3Chars == "3⁄6") return 0.5f;
        if (first3Chars == "1⁄3" || first3Chars == "2⁄6") return 1f / 3;
        if (first3Chars == "2⁄3" || first3Chars == "4⁄6") return 2f / 3;
        if (first3Chars == "5⁄6") return 5f / 6;
        return 0;
    }

    /// <summary>
    /// Maps a Roman numeral after "B" to a fret number from 1 to 20, or 0 if none is found.
    /// Contains matches substrings, so each longer numeral must be tested before any numeral it
    /// contains. For example, "BVIII" must come before "BVII", "BV" and "BX" would otherwise also
    /// match. "BVII" fails every earlier test and gives 7.
    /// </summary>
    private static int GetBareFret(string text)
    {
        if (text.Contains("BXX")) return 20;
        if (text.Contains("BXIX")) return 19;
        if (text.Contains("BXVIII")) return 18;
        if (text.Contains("BXVII")) return 17;
        if (text.Contains("BXVI")) return 16;
        if (text.Contains("BXV")) return 15;
        if (text.Contains("BXIV")) return 14;
        if (text.Contains("BIX")) return 9;
        if (text.Contains("BXIII")) return 13;
        if (text.Contains("BXII")) return 12;
        if (text.Contains("BXI")) return 11;
        if (text.Contains("BX")) return 10;
        if (text.Contains("BVIII")) return 8;
        if (text.Contains("BVII")) return 7;
        if (text.Contains("BVI")) return 6;
        if (text.Contains("BV")) return 5;
        if (text.Contains("BIV")) return 4;
        if (text.Contains("BIII")) return 3;
        if (text.Contains("BII")) return 2;
        if (text.Contains("BI")) return 1;
        return 0;
    }

    /// <summary>
    /// Parses the XML and collects tempo directives from every measure, tagged with the measure
    /// index. Within a measure, all visual notes are handled before all rests, so the list is
    /// ordered by measure but not by position inside a measure.
    /// </summary>
    public static List<TempoDirective> GetTempoDirectives(string xmlString)
    {
        List<TempoDirective> tempoDirectives = new();

        XmlDocument doc = new();
        doc.LoadXml(xmlString);
        XmlNodeList measures = doc.DocumentElement.SelectNodes("measure");
        for (int i = 0; i < measures.Count; i++)
        {
            XmlNodeList visualNotes = measures[i].SelectNodes("visualNote");
            for (int j = 0; j < visualNotes.Count; j++)
            {
                AddTempoDirectivesFromXmlNode(visualNotes[j], i, tempoDirectives);
            }
            XmlNodeList rests = measures[i].SelectNodes("rest");
            for (int j = 0; j < rests.Count; j++)
            {
                AddTempoDirectivesFromXmlNode(rests[j], i, tempoDirectives);
            }
        }
        return tempoDirectives;
    }

    /// <summary>
    /// Each direction-type can add one directive per qualifying words node and one per qualifying
    /// metronome node. A node without part, staff, voice and pos attributes adds nothing.
    /// </summary>
    private static void AddTempoDirectivesFromXmlNode(XmlNode node, int measureId, List<TempoDirective> tempoDirectives)
    {
        XmlNodeList directions = node.SelectNodes("direction");
        for (int n = 0; n < directions.Count; n++)
        {
            XmlNodeList directionTypes = directions[n].SelectNodes("direction-type");
            for (int k = 0; k < directionTypes.Count; k++)
            {
                XmlNode directionTypeNode = directionTypes[k];
                XmlNodeList wordsNodes = directionTypeNode.SelectNodes("words");
                for (int i = 0; i < wordsNodes.Count; i++)
                {
                    string tempoDescription = wordsNodes[i].InnerText;
                    // The location is read only after the text passes IsTempoDirective, so
                    // non-tempo words do not need location attributes.
                    if (
                        TempoDirective.IsTempoDirective(tempoDescription) &&
                        ExtractLocationOfNoteNodeFromXmlNode(node, out int part, out int staff, out int voice, out float posX)
                    )
                    {
                        // The words directive stores its position in display units, using the same
                        // scale factor as measures and notes.
                        TempoDirective tempoDirective = new(part, staff, voice, measureId, posX * SETTINGS.WEB_TO_IPAD_SCALE_KOEF, tempoDescription);
                        tempoDirectives.Add(tempoDirective);
                    }
                }
                XmlNodeList metronomeNodes = directionTypeNode.SelectNodes("metronome");
                for (int i = 0; i < metronomeNodes.Count; i++)
                {
                    XmlNode beatUnitNode = metronomeNodes[i].SelectSingleNode("beat-unit");
                    XmlNode perMinuteNode = metronomeNodes[i].SelectSingleNode("per-minute");
                    // Both beat-unit and per-minute must be present and non-empty before a
                    // metronome directive is made.
                    if (
                        perMinuteNode != null &&
                        perMinuteNode.InnerText != null &&
                        perMinuteNode.InnerText != "" &&
                        beatUnitNode != null &&
                        beatUnitNode.InnerText != null &&
                        beatUnitNode.InnerText != "" &&
                        ExtractLocationOfNoteNodeFromXmlNode(node, out int part, out int staff, out int voice, out float posX)
                    )
                    {
                        // per-minute must be an integer string, because int.Parse throws on text
                        // such as "120.5".
                        int newTempo = int.Parse(perMinuteNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        // Unlike the words branch, posX is passed here as read from the pos
                        // attribute.
                        TempoDirective tempoDirective = new(part, staff, voice, measureId, posX, newTempo, beatUnitNode.InnerText);
                        tempoDirectives.Add(tempoDirective);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads part, staff, voice and pos in that order and returns false at the first one that is
    /// missing. The out values may then be partly filled, so callers use them only when this
    /// returns true. A value present but not numeric makes Parse throw.
    /// </summary>
    private static bool ExtractLocationOfNoteNodeFromXmlNode(XmlNode noteNode, out int part, out int staff, out int voice, out float posX)
    {
        part = 0;
        staff = 0;
        voice = 0;
        posX = 0; // position of Left Border of Note, not of Note itself

        XmlAttribute partAttribute = noteNode.Attributes["part"];
        if (partAttribute == null)
        {
            return false;
        }
        part = int.Parse(partAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);

        XmlAttribute staffAttribute = noteNode.Attributes["staff"];
        if (staffAttribute == null)
        {
            return false;
        }
        staff = int.Parse(staffAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);

        XmlAttribute voiceAttribute = noteNode.Attributes["voice"];
        if (voiceAttribute == null)
        {
            return false;
        }
        voice = int.Parse(voiceAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);

        XmlAttribute posAttribute = noteNode.Attributes["pos"];
        if (posAttribute == null)
        {
            return false;
        }
        posX = float.Parse(posAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);

        return true;
    }

    /// <summary>
    /// Builds the whole Partition in several passes. First it reads score parts. Then, for each
    /// measure, it reads the time signature, notes, visual notes and the fermata flag. Next it
    /// assigns score lines and vertical positions by detecting line wraps. Last, when visual parts
    /// are given, it picks the visual notes and part/staff pairs for visual pianos. Missing
    /// required attributes make it throw.
    /// </summary>
    public static Partition GetPartitionWithXMLData(string xmlString, List<VisualPart> allVisualParts, int scoreNumberOfBeatsPerMeasure, int instrumentId)
    {
        XmlDocument doc = new();
        doc.LoadXml(xmlString);
        // The root must have a numeric tempo attribute. If the attribute is absent, GetAttribute
        // returns an empty string and float.Parse throws.
        float scoreTempo = float.Parse(doc.DocumentElement.GetAttribute("tempo"), System.Globalization.CultureInfo.InvariantCulture);
        Partition partition = new(0, scoreTempo);

        XmlNode partsNode = doc.DocumentElement.SelectSingleNode("parts");
        if (partsNode != null)
        {
            XmlNodeList partNodesList = partsNode.SelectNodes("score-part");
            foreach (XmlNode partNode in partNodesList)
            {
                XmlAttribute idAttribute = partNode.Attributes["id"];
                int id = 0;
                if (idAttribute != null) id = int.Parse(idAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                XmlAttribute nameAttribute = partNode.Attributes["name"];
                string name = "";
                if (nameAttribute != null) name = nameAttribute.InnerText;

                // A score part with a missing or zero id, or a missing or empty name, is logged
                // and left out.
                if (id != 0 && name != "")
                {
                    ScorePart scorePart = new(id, name);
                    partition.ScoreParts.Add(scorePart);
                }
                else
                {
                    Debug.Log("ScorePart with invalid id=" + id + " or name=" + name);
                }
            }
        }

        XmlNodeList measuresNodesList = doc.DocumentElement.SelectNodes("measure");
        // A time signature carries over from measure to measure. Measures before the first one use
        // the caller's beats per measure with the flag false, and later measures keep the last
        // signature seen until another one appears.
        MeasureAttributes measureAttributes = new(0, scoreNumberOfBeatsPerMeasure, 0, false);

        for (int i = 0; i < measuresNodesList.Count; i++)
        {
            // The begin, end, beginX and width attributes are required on every measure.
            float beginTime = float.Parse(measuresNodesList[i].Attributes["begin"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            float endTime = float.Parse(measuresNodesList[i].Attributes["end"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            // An end earlier than the begin is replaced with begin plus 0.1 so that each measure
            // has positive length.
            if (endTime < beginTime)
            {
                endTime = beginTime + 0.1f;
            }
            float posStartX = float.Parse(measuresNodesList[i].Attributes["beginX"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            float width = float.Parse(measuresNodesList[i].Attributes["width"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            // The horizontal bounds are converted to display units. PosY, Height and LineId are
            // set in the line pass after all measures are read.
            Measure measure = new(i, beginTime, endTime, posStartX * SETTINGS.WEB_TO_IPAD_SCALE_KOEF, (posStartX + width) * SETTINGS.WEB_TO_IPAD_SCALE_KOEF, -1, -1, -1);

            // FILL MUSICAL ATTRIBUTES

            XmlNodeList musicalAttributesNodes = measuresNodesList[i].SelectNodes("attributes");
            for (int j = 0; j < musicalAttributesNodes.Count; j++)
            {
                XmlNode musicalAttributesNode = musicalAttributesNodes[j];
                XmlAttribute partAttribute = musicalAttributesNode.Attributes["part"];
                XmlAttribute beatsAttribute = musicalAttributesNode.Attributes["beats"];
                XmlAttribute beatTypeAttribute = musicalAttributesNode.Attributes["beatType"];
                // Only attributes nodes with part, beats and beatType change the signature. If a
                // measure has several, the last one wins.
                if (partAttribute != null)
                {
                    int part = int.Parse(partAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    if (beatsAttribute != null && beatTypeAttribute != null)
                    {
                        int beats = int.Parse(beatsAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        int beatType = int.Parse(beatTypeAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        measureAttributes = new MeasureAttributes(part, beats, beatType, true);
                        partition.TimingXmlHasTimeSignature = true;
                    }
                }
            }
            measure.MusicalAttributes = measureAttributes;

            // ADD NOTES

            XmlNodeList notesNodes = measuresNodesList[i].SelectNodes("note");
            for (int j = 0; j < notesNodes.Count; j++)
            {
                XmlNode noteNode = notesNodes[j];
                float startTime = float.Parse(noteNode.Attributes["timing"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                // Note timings below 0.01 are raised to 0.01. For example, a timing of 0 becomes
                // 0.01.
                if (startTime < 0.01)
                {
                    startTime = 0.01f;
                }
                float posX = float.Parse(noteNode.Attributes["pos"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                Note note = new(j, posX * SETTINGS.WEB_TO_IPAD_SCALE_KOEF, startTime);
                measure.Notes.Add(note);
            }

            // CHECK IF WE SHOULD USE PER MEASURE DELAY

            bool checkIfWeShouldUsePerMeasureDelay = false;
            XmlNodeList visualNotesNodesList = measuresNodesList[i].SelectNodes("visualNote");
            for (int j = 0; j < visualNotesNodesList.Count; j++)
            {
                XmlNode visualNoteNode = visualNotesNodesList[j];

                // The part, staff, step, octave, alter, accidental and notehead attributes are
                // optional and have defaults. keyCode, pos, timing, duration, voice and tied are
                // required.
                XmlAttribute partAttribute = visualNoteNode.Attributes["part"];
                int part = 0;
                if (partAttribute != null)
                {
                    part = int.Parse(partAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                XmlAttribute stepAttribute = visualNoteNode.Attributes["staff"];
                int staff = 0;
                if (stepAttribute != null)
                {
                    staff = int.Parse(stepAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                int keyCode = int.Parse(visualNoteNode.Attributes["keyCode"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                XmlAttribute stepNameAttribute = visualNoteNode.Attributes["step"];
                string noteName = null;
                if (stepNameAttribute != null)
                {
                    noteName = stepNameAttribute.InnerText;
                }
                XmlAttribute noteOctaveAttribute = visualNoteNode.Attributes["octave"];
                int octave = 0;
                if (noteOctaveAttribute != null)
                {
                    octave = int.Parse(noteOctaveAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                XmlAttribute noteNoteAlterAttribute = visualNoteNode.Attributes["alter"];
                int noteAlter = 0;
                if (noteNoteAlterAttribute != null)
                {
                    noteAlter = int.Parse(noteNoteAlterAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }
                XmlAttribute accidentalAttribute = visualNoteNode.Attributes["accidental"];
                string accidental = null;
                if (accidentalAttribute != null)
                {
                    accidental = accidentalAttribute.InnerText;
                }
                XmlAttribute noteheadAttribute = visualNoteNode.Attributes["notehead"];
                string notehead = null;
                if (noteheadAttribute != null)
                {
                    notehead = noteheadAttribute.InnerText;
                }
                float posX = float.Parse(visualNoteNode.Attributes["pos"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                float timing = float.Parse(visualNoteNode.Attributes["timing"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                float duration = float.Parse(visualNoteNode.Attributes["duration"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                int voice = int.Parse(visualNoteNode.Attributes["voice"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
                // A note counts as tied if its tied attribute is 1 or if a notation has a tied
                // element of type "start".
                bool isTiedNote = int.Parse(visualNoteNode.Attributes["tied"].InnerText, System.Globalization.CultureInfo.InvariantCulture) == 1;

                XmlNodeList notations = visualNoteNode.SelectNodes("notations");
                if (notations != null)
                {
                    for (int k = 0; k < notations.Count; k++)
                    {
                        XmlNode tiedNode = notations[k].SelectSingleNode("tied");
                        if (tiedNode != null)
                        {
                            XmlAttribute tiedTypeAttribute = tiedNode.Attributes["type"];
                            if (tiedTypeAttribute != null && tiedTypeAttribute.InnerText == "start")
                            {
                                isTiedNote = true;
                                // The break leaves the notations loop. The fermata check below is
                                // then skipped for this notation and for any later notations of
                                // the same note.
                                break;
                            }
                        }
                        // A fermata sets the per-measure delay flag unless the note sits at the
                        // measure begin plus 0.1, within 0.01. Example: with begin 12.0, a fermata
                        // at 12.1 leaves the flag off, while one at 12.5 differs by 0.4 and sets
                        // it.
                        if (notations[k].SelectSingleNode("fermata") != null && Mathf.Abs(timing - beginTime - 0.1f) > 0.01f)
                        {
                            checkIfWeShouldUsePerMeasureDelay = true;
                        }
                    }
                }

                // -1 means no fret or string was found. Instruments not in the switch keep these
                // values.
                int fret = -1, stringId = -1;

                switch (instrumentId)
                {
                    case InstrumentDataConverter.GuitarID:
                    case InstrumentDataConverter.BassID:
                    case InstrumentDataConverter.UkuleleID:
                    {
                        if (notations != null)
                        {
                            for (int k = 0; k < notations.Count; k++)
                            {
                                XmlNode technicalNode = notations[k].SelectSingleNode("technical");
                                if (technicalNode != null)
                                {
                                    XmlNode fretNode = technicalNode.SelectSingleNode("fret");
                                    XmlNode stringNode = technicalNode.SelectSingleNode("string");
                                    // When several notations have valid fret and string values,
                                    // the last one wins.
                                    if (fretNode != null && stringNode != null && int.TryParse(fretNode.InnerText, out int f) && int.TryParse(stringNode.InnerText, out int s))
                                    {
                                        fret = f;
                                        stringId = s;
                                    }
                                }
                            }
                        }
                        break;
                    }
                    case InstrumentDataConverter.ViolinID:
                    case InstrumentDataConverter.CelloID:
                    case InstrumentDataConverter.ViolaID:
                    {
                        XmlNodeList directions = visualNoteNode.SelectNodes("direction");
                        for (int k = 0; k < directions.Count; k++)
                        {
                            XmlNodeList directionTypes = directions[k].SelectNodes("direction-type");
                            for (int l = 0; l < directionTypes.Count; l++)
                            {
                                XmlNodeList words = directionTypes[l].SelectNodes("words");
                                for (int m = 0; m < words.Count; m++)
                                {
                                    string innerText = words[m].InnerText;
                                    // Fingering words follow the form S<string>F<fret> with a
                                    // one-digit string. Only lengths 4 and 5 are accepted, which
                                    // limits the fret to one or two digits.
                                    if (innerText.Length == 4 || innerText.Length == 5)
                                    {
                                        if (innerText[0] == 's' || innerText[0] == 'S')
                                        {
                                            if (innerText[2] == 'f' || innerText[2] == 'F')
                                            {
                                                // Format: S4F0, S3F1, S3F14 - S<StringID>F<Fret>
                                                if (int.TryParse(innerText.Substring(1, 1), out int s) && int.TryParse(innerText.Substring(3), out int f))
                                                {
                                                    // The string number is reversed. Example: "S3F14"
                                                    // gives s=3, so stringId is 1 and fret is 14.
                                                    stringId = 4 - s;
                                                    fret = f;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // When no fingering text was found, string and fret come from the key code
                        // through VisualViolinBehaviour for this string instrument.
                        if (fret == -1)
                        {
                            Vector2 stringFret = VisualViolinBehaviour.GetStringFretByKeyCode(keyCode, VisualViolinBehaviour.GetViolinType(instrumentId));
                            stringId = Mathf.RoundToInt(stringFret.x);
                            fret = Mathf.RoundToInt(stringFret.y);
                        }
                        break;
                    }
                }

                // A fretted-instrument note with no string number is not added to the measure.
                if ((instrumentId == InstrumentDataConverter.GuitarID || instrumentId == InstrumentDataConverter.BassID || instrumentId == InstrumentDataConverter.UkuleleID) && stringId == -1)
                {
                    // For some reason Special Demo sometimes has extra notes in XML for these instruments
                    continue;
                }

                // The position is converted to display units here, like note and measure
                // positions.
                VisualNote visualNote = new(
                    keyCode,
                    posX * SETTINGS.WEB_TO_IPAD_SCALE_KOEF,
                    timing,
                    duration,
                    voice,
                    isTiedNote,
                    part,
                    staff,
                    noteName,
                    octave,
                    noteAlter,
                    accidental,
                    fret,
                    stringId,
                    notehead
                );
                measure.VisualNotes.Add(visualNote);
            }

            // ADD TEMPO ATTRIBUTES
            measure.TempoAttributes = new TempoAttributes(beginTime, endTime, checkIfWeShouldUsePerMeasureDelay);

            // Measures are added in XML order, so a measure's index in the list matches the number
            // given to its constructor.
            partition.Measures.Add(measure);
        } //measuresNodesList

        // The first score line starts at the position from GetPosOfScoreLine(0). Each wrap moves
        // down by the height of the new line.
        float posStartY = PagingImageLoaderBehaviour.GetPosOfScoreLine(0);
        float previousMeasureRightBorderX = -1;
        int lineIndex = 0;

        for (int i = 0; i < partition.Measures.Count; i++)
        {
            // A measure that starts left of the previous measure's right edge, less 1, begins a
            // new line. Example: the previous PosEndX is 500, so the edge is 499, and a next
            // PosStartX of 20 starts a new line. An overlap of less than 1 unit stays on the same
            // line.
            if (partition.Measures[i].PosStartX < previousMeasureRightBorderX)
            {
                lineIndex++;
                // A partition that needs more lines than SETTINGS.SCORE_IMAGE_HEIGHTS has entries
                // is reported through the analytics manager with the song id, score id and stored
                // user email. The user then sees an alert, and an exception ends parsing.
                if (lineIndex >= SETTINGS.SCORE_IMAGE_HEIGHTS.Count)
                {
                    MixPanelManagerBehaviour mixPanelManagerBehaviour = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
                    string eventName = MixPanelEvents.InconsistentTimingXML;
                    Dictionary<string, string> param = new(){
                        { "songId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString() },
                        { "scoreId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentScoreId.ToString() },
                        { "email", PlayerPrefs.GetString("UserEmail") }
                    };
                    mixPanelManagerBehaviour.TrackEvent(eventName, param);

                    NativeWrapper.ShowAlert(VOCABULARY.ErrorTitle.Get(), "Inconsistent timing file. Please contact Melvotra support.");
                    throw new Exception("Inconsistent XML");
                }

                // The offset uses the height of the line being entered, not the one being left.
                posStartY -= SETTINGS.SCORE_IMAGE_HEIGHTS[lineIndex];
            }
            partition.Measures[i].PosY = posStartY;
            partition.Measures[i].Height = SETTINGS.SCORE_IMAGE_HEIGHTS[lineIndex];
            partition.Measures[i].LineId = lineIndex;

            previousMeasureRightBorderX = partition.Measures[i].PosEndX - 1;
        }

        // Fill VisualPianoGroups and SelectedVisualNotes
        if (allVisualParts != null)
        {
            // Collect Part IDs for Visual Pianos from xml visual description
            List<int> partIdsForVisualPianos = new();
            // Only parts with ShowVisualPiano equal to 1 take part. If none do,
            // SelectedVisualNotes and VisualPianoGroups get nothing added.
            foreach (VisualPart visualPart in allVisualParts)
            {
                if (visualPart.ShowVisualPiano == 1)
                {
                    partIdsForVisualPianos.Add(visualPart.Id);
                }
            }
            // Fill partition groups and visual notes
            for (int i = 0; i < partition.Measures.Count; i++)
            {
                Measure measure = partition.Measures[i];
                for (int j = 0; j < measure.VisualNotes.Count; j++)
                {
                    VisualNote visualNote = measure.VisualNotes[j];
                    int part = visualNote.Part;
                    int staff = visualNote.Staff;
                    // Each visual note of a selected part is added to its measure's
                    // SelectedVisualNotes. Its part and staff pair is added to VisualPianoGroups
                    // once, in order of first appearance, and later notes of the same pair are
                    // skipped.
                    if (partIdsForVisualPianos.Contains(part))
                    {
                        measure.SelectedVisualNotes.Add(visualNote);
                        bool thisPairOfPartStaffIsInList = false;
                        foreach (int[] partStaffPair in partition.VisualPianoGroups)
                        {
                            if (partStaffPair[0] == part && partStaffPair[1] == staff)
                            {
                                thisPairOfPartStaffIsInList = true;
                                break;
                            }
                        }
                        if (!thisPairOfPartStaffIsInList)
                        {
                            partition.VisualPianoGroups.Add(new[] { part, staff });
                        }
                    }
                }
            }
        }

        // The partition has its measures, lines and piano groups filled. TimingXmlHasTimeSignature
        // is true only if some measure had a full time signature.
        return partition;
    }

}
