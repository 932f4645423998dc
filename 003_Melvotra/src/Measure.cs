/*
 * Holds one measure's time span, its position and height on the score, its attributes and its
 * notes, and can copy itself. The copy constructor makes a new Note or VisualNote for every list
 * entry, while both attribute objects are shared by reference with the source measure.
 */
using System.Collections.Generic;
using UnityEngine;


public class Measure
{
	public int Id;
	public float TimeStart;
	public float TimeEnd;
	public float PosStartX;
	public float PosEndX;
	public float PosY;
	public float Height;
	public int LineId;

	/// <summary>
	/// The first constructor leaves this null until it is assigned; TempoMap and TimeSignatureMap
	/// read TimeSignatureIsValid from it for every measure.
	/// </summary>
	public MeasureAttributes MusicalAttributes;
	/// <summary>
	/// Also left null by the first constructor; TempoMap reads MeasureDuration from it for every
	/// measure.
	/// </summary>
	public TempoAttributes TempoAttributes;

	public List<Note> Notes;
	public List<VisualNote> VisualNotes;
	public List<VisualNote> SelectedVisualNotes;
	

	public Measure(int id,
	               float timeStart,
	               float timeEnd,
	               float posStartX,
	               float posEndX,
	               float posY,
	               float height,
				   int lineId)
	{
		this.Id = id;
		this.TimeStart = timeStart;
		this.TimeEnd = timeEnd;
		this.PosStartX = posStartX;
		this.PosEndX = posEndX;
		this.PosY = posY;
		this.Height = height;
		this.LineId = lineId;

		this.Notes = new List<Note>();
		this.VisualNotes = new List<VisualNote>();
		this.SelectedVisualNotes = new List<VisualNote>();
	}

	public Measure(Measure m)
	{
		this.Id = m.Id;
		this.TimeStart = m.TimeStart;
		this.TimeEnd = m.TimeEnd;
		this.PosStartX = m.PosStartX;
		this.PosEndX = m.PosEndX;
		this.PosY = m.PosY;
		this.Height = m.Height;
		this.LineId = m.LineId;

		// Both attribute types are classes, so the copy and the source point at the same objects,
		// and a change made through one is seen by the other.
		this.MusicalAttributes = m.MusicalAttributes;
		this.TempoAttributes = m.TempoAttributes;

		this.Notes = new List<Note>();
		for (int i = 0; i < m.Notes.Count; i++) {
			this.Notes.Add(new Note(m.Notes[i]));
		}

		this.VisualNotes = new List<VisualNote>();
		for (int i = 0; i < m.VisualNotes.Count; i++) {
			this.VisualNotes.Add(new VisualNote(m.VisualNotes[i]));
		}

		// Selected notes get their own new copies, so they are not the same instances as the
		// entries copied into VisualNotes above.
		this.SelectedVisualNotes = new List<VisualNote>();
		for (int i = 0; i < m.SelectedVisualNotes.Count; i++) {
			this.SelectedVisualNotes.Add(new VisualNote(m.SelectedVisualNotes[i]));
		}
	}
}


public class MeasureAttributes
{
	public int ScorePartId;
	public int Beats;
	public int BeatType;
	public bool TimeSignatureIsValid;
	

	public MeasureAttributes(int id, int beats, int beatType, bool timeSignatureIsValid)
	{
		this.ScorePartId = id;
		this.Beats = beats;
		this.BeatType = beatType;
		this.TimeSignatureIsValid = timeSignatureIsValid;
	}

	public MeasureAttributes(MeasureAttributes ma)
	{
		this.ScorePartId = ma.ScorePartId;
		this.Beats = ma.Beats;
		this.BeatType = ma.BeatType;
		this.TimeSignatureIsValid = ma.TimeSignatureIsValid;
	}
}
