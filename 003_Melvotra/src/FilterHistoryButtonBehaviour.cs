/*
 * Shows one filter line's Value as a button title. ClosedHandler raises onClosed with the line
 * last passed to SetData, or with null if SetData was never called.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FilterHistoryButtonBehaviour : MonoBehaviour
{
    [Serializable]
    public class UnityFilterLineEvent: UnityEvent<FilterLineData>{}
    
    public TextWrapperBehaviour Title;
    private FilterLineData filterLineData;
    public UnityFilterLineEvent onClosed;
    
    public void SetData(FilterLineData filterLineData)
    {
        Title.SetText(filterLineData.Value);
        this.filterLineData = filterLineData;
    }

    public void ClosedHandler()
    {
        onClosed?.Invoke(filterLineData);
    }
}
