/*
 * Represents a tempo marking in one part, staff and voice of a measure, given either as words or
 * as a metronome value, and provides static helpers that filter such markings.
 * GetTempoDirectivesNotAtMeasureStart compares each directive's x position with its measure's
 * start and first note. GetUniquePosXTempoDirectives collapses directives that sit at nearly the
 * same x position. IsTempoDirective uses a case-insensitive substring match to decide whether a
 * text is a tempo word. Both position helpers use one 5-pixel tolerance, and the word check builds
 * an upper-case copy of its stem list on first use.
 */
using System.Collections.Generic;
using UnityEngine;


public class TempoDirective
{
	public int Part;
	public int Staff;
	public int Voice;
	public int MeasureId;
	public float PosX; // only used locally to sort out tempo directives not at the measure start
	public string Words;

	public int MetronomeBPM;
	public string MetronomeBeatUnit;


	/// <summary>
	/// This is the words form. The metronome fields are set to 0 and null, which is how the two
	/// forms can be told apart.
	/// </summary>
	public TempoDirective(int part, int staff, int voice, int measureId, float posX, string words)
	{
		this.Part = part;
		this.Staff = staff;
		this.Voice = voice;
		this.MeasureId = measureId;
	    this.PosX = posX;
        this.Words = words;

        this.MetronomeBPM = 0;
		this.MetronomeBeatUnit = null;
	}

	/// <summary>
	/// This is the metronome form. Words is null, so GetUniquePosXTempoDirectives lets a words
	/// directive at the same position replace this one.
	/// </summary>
	public TempoDirective(int part, int staff, int voice, int measureId, float posX, int metronomeBPM, string metronomeBeatUnit)
	{
		this.Part = part;
		this.Staff = staff;
		this.Voice = voice;
		this.MeasureId = measureId;
		this.PosX = posX;
        this.Words = null;

		this.MetronomeBPM = metronomeBPM;
		this.MetronomeBeatUnit = metronomeBeatUnit;
	}
	
	public TempoDirective(TempoDirective td)
	{
		this.Part = td.Part;
		this.Staff = td.Staff;
		this.Voice = td.Voice;
		this.MeasureId = td.MeasureId;
		this.PosX = td.PosX;
        this.Words = td.Words;

		this.MetronomeBPM = td.MetronomeBPM;
		this.MetronomeBeatUnit = td.MetronomeBeatUnit;
	}





    /// <summary>
    /// Two x positions count as equal when they differ by strictly less than the tolerance: 100 and
    /// 104.9 match, while 100 and 105 do not.
    /// </summary>
    private static bool IsPixelPositionXEqual(float posX1, float posX2)
    {
        float tolerance = 5f; // not exactly the same as Score.MeasuresToPixelsScale, hand-tested values

        if (posX1 - tolerance < posX2 && posX2 < posX1 + tolerance) { return true; }

        return false;
    }

    /// <summary>
    /// Returns the directives that are not at the start of their measure, using MeasureId as an
    /// index into measures. A directive counts as at the start if it lies within tolerance of the
    /// first note, or between the measure start and the first note with both ends included.
    /// Directives whose MeasureId is at or past the end of the list, or whose measure has no notes,
    /// are not returned.
    /// </summary>
    public static List<TempoDirective> GetTempoDirectivesNotAtMeasureStart(List<TempoDirective> tempoDirectives, List<Measure> measures)
    {
        List<TempoDirective> childNotesOfLinkOrGlissandoNotes = new List<TempoDirective>();

        foreach (TempoDirective td in tempoDirectives) {
            if (td.MeasureId < measures.Count) {
                Measure measure = measures[td.MeasureId];
                if (measure.Notes.Count > 0) {
                    bool positionIsOnFirstNote = IsPixelPositionXEqual(td.PosX, measure.Notes[0].PosX);
                    // For example, with PosStartX 200 and the first note at 230, x 210 counts as
                    // at the start and 233 matches the note, but 260 or 190 is returned.
                    bool positionIsBeforeFirstNote = measure.PosStartX <= td.PosX && td.PosX <= measure.Notes[0].PosX;

                    if (positionIsOnFirstNote || positionIsBeforeFirstNote) {
                        // this is OK, it's at the start
                    }
                    else {
                        // this is not at the start
                        childNotesOfLinkOrGlissandoNotes.Add(td);
                    }
                }
            }
        }

        return childNotesOfLinkOrGlissandoNotes;
    }

    /// <summary>
    /// Keeps one directive per x position, in the order they first appear. Each directive is
    /// compared with the entries kept so far, and the first match within tolerance decides what
    /// happens. A directive is added only if nothing matched.
    /// </summary>
    public static List<TempoDirective> GetUniquePosXTempoDirectives(List<TempoDirective> tempoDirectives)
    {
        List<TempoDirective> uniqueTempoDirectives = new List<TempoDirective>();
    
        foreach (TempoDirective td in tempoDirectives) {
            bool isUniquePosX = true;
    
            for (int i = 0; i < uniqueTempoDirectives.Count; i++) {
                TempoDirective uniqueTempoDirective = uniqueTempoDirectives[i];
    
                // The match is against the kept entry's current position. With positions 0, 4 and
                // 8, 4 joins 0 and 8 is kept, since it differs from 0 by more than 5. If 4 had
                // replaced the entry at 0, 8 would match 4 instead.
                if (IsPixelPositionXEqual(td.PosX, uniqueTempoDirective.PosX)) {
                    isUniquePosX = false;
    
                    // Replace only if the existing directive has no Words and the new one has Words
                    if (uniqueTempoDirective.Words != null || td.Words == null) {
                        break;
                    }
    
                    // The replacement takes the old entry's slot, so the list keeps the order in
                    // which each position first appeared.
                    uniqueTempoDirectives[i] = td;
                    break;
                }
            }
    
            if (isUniquePosX) {
                uniqueTempoDirectives.Add(td);
            }
        }
    
        return uniqueTempoDirectives;
    }

    /// <summary>
    /// This is checked before the stem list. Without it, Allargando would be accepted, because its
    /// upper-case form contains LARG.
    /// </summary>
    private static string[] ExcludedTempoDirectives = { "Allarg" };

    /// <summary>
    /// IsTempoDirective fills this once with upper-case forms of ExistingTempoDirectives, and every
    /// later call reuses it.
    /// </summary>
    private static string[] ExistingTempoDirectivesUpper = null;

    /// <summary>
    /// Each entry is a stem matched anywhere inside the directive text, so one stem covers several
    /// endings.
    /// </summary>
    private static string[] ExistingTempoDirectives = {
                                            "Adagi",    // adagio, -o, -etto
                                            "Allegr",   // allegro, -etto; allargando; allegretto; allegherggero but NOT allargando!
                                            "Amoroso",
                                            "Andant",   // andante, -e, andantino 
                                            "Anim",     // animato, -ated
                                            "Assai",
                                            "Au mouvement",
                                            "Belebt",   // belebt, -er
                                            "Bewegt",   // bewegt, sehr bewegt
                                            "Bien",
                                            "Breit",
                                            "Brio",
                                            "Cantabile",
                                            "Calando",
                                            "Comodo",
                                            "Dolore",
                                            "Doppio",
                                            "Espress",  // espressivo, -amente
                                            "Furi",     // furioso, -o, -amente
                                            "Fuoco",
                                            "Giocoso",
                                            "Giusto",
                                            "Grande",
                                            "Grave",    // grave, gravement
                                            "Grazi",    // grazioso, grazioso-animé
                                            "Impens",
                                            "Kräftig",
                                            "Lamentoso",
                                            "Langsam",
                                            "Larg",     // larghissimo etc.
                                            "Lebhaft",
                                            "Lent",
                                            "Lesto",
                                            "Lib",
                                            "Lugubre",
                                            "Maestoso",
                                            "Marcato",
                                            "Marcia",
                                            "Mässig",
                                            "Mäßig",
                                            "Medium",
                                            "Meno",
                                            "Moderato", // moderato, moderé
                                            "Modéré",
                                            "Moins",
                                            "Morendo",
                                            "Mosso",
                                            "Moto",
                                            "Peu",
                                            "Piacere",
                                            "Prèsque",  // presque, preque
                                            "Prest",
                                            "Primo",
                                            "Quasi",
                                            "Rapid",
                                            "Rasch",    // rasch, rascher
                                            "Risoluto",
                                            "Rubato",
                                            "Scherzando",
                                            "Schnell",
                                            "Semplice",
                                            "Slow",
                                            "Smorz",
                                            "Spirito",
                                            "Stesso",
                                            "Stretto",
                                            "String",
                                            "Subito",
                                            "Tanto",
                                            "Tempo",
                                            "Teneramente",
                                            "Tenuto",
                                            "Tranquillo",
                                            "Très",
                                            "Troppo",
                                            "Up",
                                            "Veloce",
                                            "Vif",
                                            "Vite",
                                            "Vivac",
                                            "Vivo"
                                        };

    public static bool IsTempoDirective(string directive)
    {
        // The cache is built on the first call and, being static, is shared by all later calls.
        if (ExistingTempoDirectivesUpper == null) {
            ExistingTempoDirectivesUpper = new string[ExistingTempoDirectives.Length];
            for (int i = 0; i < ExistingTempoDirectives.Length; i++) {
                ExistingTempoDirectivesUpper[i] = ExistingTempoDirectives[i].ToUpper();
            }
        }

        foreach (string excludedTempoDirective in ExcludedTempoDirectives) {
            string directiveUpper = directive.ToUpper();
            string excludedTempoDirectiveUpper = excludedTempoDirective.ToUpper();
            if (directiveUpper.Contains(excludedTempoDirectiveUpper)) {
                return false;
            }
        }

        foreach (string existingTempoDirective in ExistingTempoDirectivesUpper) {
            if (directive.ToUpper().Contains(existingTempoDirective)) {
                return true;
            }
        }

        return false;
    }
}
