/*
 * Turns the assigned RawImage on or off through two public parameterless handlers, such as UI
 * event targets.
 */
using UnityEngine;
using UnityEngine.UI;

public class BottomMenuSafeZoneEnablerBehaviour : MonoBehaviour
{
    public RawImage CorrespondingElement;

    public void OnToggleEnabled() {
        CorrespondingElement.enabled = true;
    }

    public void OnToggleDisabled() {
        CorrespondingElement.enabled = false;
    }
}
