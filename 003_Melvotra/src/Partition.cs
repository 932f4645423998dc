/*
 * Holds a score's measures, score parts and piano groups, along with the tempo read from the
 * timing file. The copy constructor makes a deep copy in which every measure, score part and group
 * array is a new object.
 */
using System.Collections.Generic;
using UnityEngine;


public class Partition
{
	public int Id;
	public float TimingXmlTempo;
	public bool TimingXmlHasTimeSignature;
	public List<Measure> Measures;
	public List<ScorePart> ScoreParts;

	/// <summary>
	/// The copy constructor reads each entry as a pair, so every array needs indices 0 and 1, and
	/// anything past index 1 is not copied.
	/// </summary>
	public List<int[]> VisualPianoGroups;


	/// <summary>
	/// TimingXmlHasTimeSignature starts as false here.
	/// </summary>
	public Partition(int id, float timingXmlTempo)
	{
		this.Id = id;
		this.TimingXmlTempo = timingXmlTempo;
		this.Measures = new List<Measure>();
		this.ScoreParts = new List<ScorePart>();
		this.VisualPianoGroups = new List<int[]>();
	}

	public Partition(Partition p)
	{
		this.Id = p.Id;
		this.TimingXmlTempo = p.TimingXmlTempo;
		this.TimingXmlHasTimeSignature = p.TimingXmlHasTimeSignature;
		this.Measures = new List<Measure>();
		for (int i = 0; i < p.Measures.Count; i++) {
			this.Measures.Add(new Measure(p.Measures[i]));
		}
		this.ScoreParts = new List<ScorePart>();
		for (int i = 0; i < p.ScoreParts.Count; i++) {
			this.ScoreParts.Add(new ScorePart(p.ScoreParts[i]));
		}
		this.VisualPianoGroups = new List<int[]>();
		for (int i = 0; i < p.VisualPianoGroups.Count; i++) {
			int[] visualPianoGroup = new int[2];
			visualPianoGroup[0] = p.VisualPianoGroups[i][0];
			visualPianoGroup[1] = p.VisualPianoGroups[i][1];
			this.VisualPianoGroups.Add(visualPianoGroup);
		}
	}
}


public class ScorePart
{
	public int Id;
	public string Name;


	public ScorePart(int id, string name)
	{
		this.Id = id;
		this.Name = name;
	}

	public ScorePart(ScorePart s)
	{
		this.Id = s.Id;
		this.Name = s.Name;
	}
}
