/*
 * Holds everything the studio knows about one score: beat and lead-in counts, timing XML, screen
 * width and line heights, measures, score lines, accompaniments, annotation sheets, parts, table
 * of contents and tempo directives. Both constructors put measures, score lines, accompaniments
 * and annotation sheets into new lists; the elements themselves are shared, not cloned. The
 * remaining lists are stored by reference. GetAnnotationSheet turns a nullable index into a sheet
 * or null.
 */
using System;
using System.Collections.Generic;

namespace Melvotra.Model.Studio {
    public class Score {
        public int ScoreId;
        public VocabularyTerm Name;
        public int NumberOfBeatsPerMeasure;
        public float PreMeasureTimeInBeats; //der Auftakt der Melodie in Taktschlägen
        public int NumberOfMeasuresBeforeStart; // Anzahl der Takte die vor dem ersten Notentakt ablaufen (musikalisch)
        public int NumberOfMeasuresBeforeStartNormal; // Anzahl der Takte die vor dem ersten Notentakt ablaufen (visuell). Tempo normal
        public int NumberOfMeasuresBeforeStartFast; // Anzahl der Takte die vor dem ersten Notentakt ablaufen (visuell). Tempo schnell
        public string TimingXML;
        public List<Measure> Measures;
        public float ScoreOnScreenWidth; // gesamte Breite im UI-Koordinatensystem
        public List<string> ScoreLines;
        public List<float> ScoreOnScreenHeight; // Liste mit Zeilenhoehen
        public int NumberOfCreditLines; // Anzahl der Leerzeilen am Anfang des Pitchscore-XML
        public List<Accompaniment> Accompaniments;
        public List<AnnotationSheet> AnnotationSheets;
        public int MultiTrack; // gibt wieder ob die Partituren aufgeteilt werden sollen
        public List<VisualPart> ScoreParts;
        public List<Content> TableOfContents;
        public List<TempoDirective> TempoDirectives;

        /// <summary>
        /// measures, scoreLines, accompaniments and annotationSheets must not be null because they
        /// are enumerated. scoreParts, tableOfContents, tempoDirectives and scoreOnScreenHeight are
        /// only assigned, so they may be null. Adding to or removing from the four copied lists
        /// later does not change this score.
        /// </summary>
        public Score(int scoreId, VocabularyTerm name, int numberOfBeatsPerMeasure, float preMeasureTimeInBeats, int numberOfMeasuresBeforeStart, int numberOfMeasuresBeforeStartNormal,
            int numberOfMeasuresBeforeStartFast, string timingXML, float scoreOnScreenWidth, List<string> scoreLines, List<float> scoreOnScreenHeight, int numberOfCreditLines, List<Measure> measures,
            List<Accompaniment> accompaniments, List<AnnotationSheet> annotationSheets, int multiTrack, List<VisualPart> scoreParts, List<Content> tableOfContents,
            List<TempoDirective> tempoDirectives) {
            ScoreId = scoreId;
            Name = name;
            NumberOfBeatsPerMeasure = numberOfBeatsPerMeasure;
            PreMeasureTimeInBeats = preMeasureTimeInBeats;
            NumberOfMeasuresBeforeStart = numberOfMeasuresBeforeStart;
            NumberOfMeasuresBeforeStartNormal = numberOfMeasuresBeforeStartNormal;
            NumberOfMeasuresBeforeStartFast = numberOfMeasuresBeforeStartFast;
            TimingXML = timingXML;
            NumberOfCreditLines = numberOfCreditLines;
            ScoreOnScreenWidth = scoreOnScreenWidth;
            // Unlike the four lists copied below, this list of line heights is kept by reference
            // and shared with the caller.
            ScoreOnScreenHeight = scoreOnScreenHeight;
            MultiTrack = multiTrack;

            Measures = new List<Measure>();
            foreach (var measure in measures) {
                Measures.Add(measure);
            }

            ScoreLines = new List<string>();
            foreach (var scoreLine in scoreLines) {
                ScoreLines.Add(scoreLine);
            }

            Accompaniments = new List<Accompaniment>();
            foreach (var accompaniment in accompaniments) {
                Accompaniments.Add(accompaniment);
            }

            AnnotationSheets = new List<AnnotationSheet>();
            foreach (var annotationSheet in annotationSheets) {
                AnnotationSheets.Add(annotationSheet);
            }

            // These three lists are kept by reference, so changes made through the caller's lists
            // show up here.
            ScoreParts = scoreParts;
            TableOfContents = tableOfContents;
            TempoDirectives = tempoDirectives;
        }

        /// <summary>
        /// Measures, ScoreLines, Accompaniments and AnnotationSheets get new lists. ScoreParts,
        /// TableOfContents, TempoDirectives and ScoreOnScreenHeight remain shared with the source.
        /// </summary>
        public Score(Score score) {
            ScoreId = score.ScoreId;
            Name = score.Name;
            NumberOfBeatsPerMeasure = score.NumberOfBeatsPerMeasure;
            PreMeasureTimeInBeats = score.PreMeasureTimeInBeats;
            NumberOfMeasuresBeforeStart = score.NumberOfMeasuresBeforeStart;
            NumberOfMeasuresBeforeStartNormal = score.NumberOfMeasuresBeforeStartNormal;
            NumberOfMeasuresBeforeStartFast = score.NumberOfMeasuresBeforeStartFast;
            TimingXML = score.TimingXML;
            NumberOfCreditLines = score.NumberOfCreditLines;
            ScoreOnScreenWidth = score.ScoreOnScreenWidth;
            ScoreOnScreenHeight = score.ScoreOnScreenHeight;
            MultiTrack = score.MultiTrack;

            Measures = new List<Measure>();
            foreach (var measure in score.Measures) {
                Measures.Add(measure);
            }

            ScoreLines = new List<string>();
            foreach (var scoreLine in score.ScoreLines) {
                ScoreLines.Add(scoreLine);
            }

            Accompaniments = new List<Accompaniment>();
            foreach (var accompaniment in score.Accompaniments) {
                Accompaniments.Add(accompaniment);
            }

            AnnotationSheets = new List<AnnotationSheet>();
            foreach (var annotationSheet in score.AnnotationSheets) {
                AnnotationSheets.Add(annotationSheet);
            }

            ScoreParts = score.ScoreParts;
            TableOfContents = score.TableOfContents;
            TempoDirectives = score.TempoDirectives;
        }

        /// <summary>
        /// True once at least one annotation sheet exists; throws if AnnotationSheets is null.
        /// </summary>
        public bool HasAnnotations => AnnotationSheets.Count > 0;

        /// <summary>
        /// Returns null for a missing index, for the -1 marker, or for an index past the end.
        /// Example: with 2 sheets, index 1 returns the second sheet and index 2 returns null.
        /// </summary>
        public AnnotationSheet GetAnnotationSheet(int? index) {
            if (!index.HasValue) {
                return null;
            }

            if (index == -1) {
                return null;
            }

            // The lifted comparison on int? is safe here because null has already returned.
            if (index >= AnnotationSheets.Count) {
                return null;
            }

            return AnnotationSheets[index.Value];
        }
    }
}
