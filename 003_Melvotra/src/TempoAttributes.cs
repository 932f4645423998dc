/*
 * Keeps only a measure's duration, which is end minus start (2.5 to 4.5 gives 2.0), and whether a
 * fermata falls after the measure start. TempoMap divides the duration by the number of beats.
 */
using UnityEngine;


public class TempoAttributes
{
	public float MeasureDuration;
	public bool MeasureHasFermataNotOnMeasureStart;
	

	public TempoAttributes(float timingStart, float timingEnd, bool measureHasFermataNotOnMeasureStart)
	{
		this.MeasureDuration = timingEnd - timingStart;
		this.MeasureHasFermataNotOnMeasureStart = measureHasFermataNotOnMeasureStart;
	}

	public TempoAttributes(TempoAttributes ta)
	{
		this.MeasureDuration = ta.MeasureDuration;
		this.MeasureHasFermataNotOnMeasureStart = ta.MeasureHasFermataNotOnMeasureStart;
	}
}
