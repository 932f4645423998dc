/*
 * Opens or closes an animated popup through the shared screen manager. Opening first closes any
 * current popup, and the button's image turns fully opaque on open and fully transparent on close
 * when ChangeButtonColor is set. A null animator only logs.
 */
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class PopUpOpenButtonBehaviour : MonoBehaviour
{

    public Animator AnimatorToOpen;
    public bool ChangeButtonColor = true;

    void Start()
    {

    }

    void Update()
    {

    }

    public void OpenPopUp()
    {
        if (AnimatorToOpen != null)
        {
            // Closing first keeps at most one popup open.
            BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
            BasicObjects.Instance.ScreenManager.OpenPopup(AnimatorToOpen);

            if (ChangeButtonColor && GetComponent<Image>() != null)
            {
                var col = GetComponent<Image>().color;
                // Only alpha changes; the colour's RGB is kept.
                col.a = 1f;
                GetComponent<Image>().color = col;
            }
        }
        else
        {
            Debug.Log("Animator that you want to open is null");
        }
    }

    public void ClosePopup()
    {
        if (AnimatorToOpen != null)
        {
            BasicObjects.Instance.ScreenManager.CloseCurrentPopup();

            if (ChangeButtonColor && GetComponent<Image>() != null)
            {
                var col = GetComponent<Image>().color;
                col.a = 0f;
                GetComponent<Image>().color = col;
            }
        }
        else
        {
            Debug.Log("Animator that you want to open is null");
        }
    }


}
