/*
 * When the UI element this sits on is selected, it calls OnRenameIFSelected on UserLine.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RenameIFFocusTriggerBehaviour : MonoBehaviour,ISelectHandler
{
    public ManagedUserLineBehaviour UserLine;
    public void OnSelect(BaseEventData eventData)
    {
        UserLine.OnRenameIFSelected();
    }

}
