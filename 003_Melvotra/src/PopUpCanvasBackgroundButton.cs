/*
 * Closes the popup that owns the nearest parent Canvas through the shared popup initializer.
 */
using UnityEngine;

public class PopUpCanvasBackgroundButton : MonoBehaviour {

    public void OnClick()
    {
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponentInParent<Canvas>());
    }

}
