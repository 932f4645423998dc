/*
 * Shows one of two objects according to the native toggle's isOn state; either may be unassigned.
 */
using UnityEngine;

public class GameObjectToggleBehaviour : AdvancedToggleBehaviour
{
    public GameObject StateOn;
    public GameObject StateOff;

    public override void UpdateView()
    {
        if (StateOn != null)
        {
            StateOn.SetActive(NativeToggle.isOn);
        }

        if (StateOff != null)
        {
            StateOff.SetActive(!NativeToggle.isOn);
        }
    }
}
