/*
 * Forwards a pointer press on a measure to the assigned studio player with this button's measure
 * id, and does nothing when none is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MeasureButtonBehaviour : MonoBehaviour, IPointerDownHandler
{
    public int CorrespondingMeasureId = -1;
    public StudioPlayerBehaviour StudioPlayer;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (StudioPlayer != null)
        {
            StudioPlayer.OnMeasureButtonPointerDown(CorrespondingMeasureId);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }
}
