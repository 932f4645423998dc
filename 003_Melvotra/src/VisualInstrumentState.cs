/*
 * Holds one instrument state value with the start and end time it applies to. The second
 * constructor copies all four fields from another instance.
 */
using UnityEngine;


public class VisualInstrumentState
{
	public int StateId;
    public float TimeStart;
    public float TimeEnd;
    public float StateValue;

    /// <summary>
    /// The parameter order here, value before the times, differs from the field declaration order.
    /// </summary>
    public VisualInstrumentState(int stateId, float stateValue, float timeStart, float timeEnd)
    {
		StateId = stateId;
		StateValue = stateValue;
		TimeStart = timeStart;
		TimeEnd = timeEnd;
	}

    public VisualInstrumentState(VisualInstrumentState vis)
    {
        StateId = vis.StateId;
        StateValue = vis.StateValue;
        TimeStart = vis.TimeStart;
        TimeEnd = vis.TimeEnd;
    }
}
