/*
 * Opens and closes popup canvases for the scene and treats ChooseAccompanimentPopup differently.
 * That popup stays active and is shown by toggling its Canvas component, while every other popup
 * keeps its Canvas enabled and is shown by activating its GameObject. Start puts all registered
 * canvases into the closed form, and AllPopUpsClosed checks the same per-popup flag. Opening and
 * closing notify the popup through OnOpened and OnClosed messages and ask the frame rate manager
 * for a render.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PopupInitializerBehaviour : MonoBehaviour {

    public Camera[] Cameras;
    public Canvas[] Canvases;

    public Canvas DefaultStudioPopup;
    public Canvas SettingsStudioPopup;
    public Canvas ChooseAccompanimentPopup;

    /// <summary>
    /// One-shot flag: when it is set before Start, the settings popup opens once and the flag is
    /// cleared.
    /// </summary>
    public static bool AutoStartSettings = false;

    private bool FullScreenModeOn = true;

    // Use this for initialization
    void Start ()
    {
        FullScreenModeOn = Screen.fullScreen;

        for (int i = 0; i < Canvases.Length; i++)
        {
            if (Canvases[i] == null)
            {
                continue;
            }

            if (Canvases[i] != ChooseAccompanimentPopup)
            {
                Canvases[i].enabled = true;
                Canvases[i].gameObject.SetActive(false);
            }
            else
            {
                Canvases[i].enabled = false;
            }
        }
        for (int i = 0; i < Cameras.Length; i++)
        {
            Cameras[i].enabled = true;
        }

        if (AutoStartSettings)
        {
            OpenPopup(SettingsStudioPopup);
            AutoStartSettings = false;
        }
    }

    public void OpenPopup(Canvas popup)
    {
        // The render request comes before the null check, so even a null popup triggers it.
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        if (popup == null)
        {
            return;
        }

        if (popup != ChooseAccompanimentPopup)
        {    
            popup.gameObject.SetActive(true);
        }
        else
        {
            popup.enabled = true;
        }

        // Sent after the popup is shown; no receiver is required.
        popup.SendMessage("OnOpened", SendMessageOptions.DontRequireReceiver);
    }

    public void ClosePopup(Canvas popup)
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        if (popup == null)
        {
            return;
        }

        // OnClosed goes out while the popup is still shown, before it is hidden.
        popup.SendMessage("OnClosed", SendMessageOptions.DontRequireReceiver);

        if (popup != ChooseAccompanimentPopup)
        {
            popup.gameObject.SetActive(false);
        }
        else
        {
            popup.enabled = false;
        }
    }

    public void CloseAllPopups()
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        // ClosePopup returns early for null entries. Every other canvas is closed and receives
        // OnClosed, even if it was already closed.
        for (int i = 0; i < Canvases.Length; i++)
        {
            ClosePopup(Canvases[i]);
        }
    }

    /// <summary>
    /// Uses the same open test that OpenPopup sets: the GameObject's active state for ordinary
    /// popups and Canvas.enabled for ChooseAccompanimentPopup. Null entries are skipped.
    /// </summary>
    public bool AllPopUpsClosed()
    {
        for (int i = 0; i < Canvases.Length; i++)
        {
            if (Canvases[i] == null)
            {
                continue;
            }

            if (Canvases[i] != ChooseAccompanimentPopup)
            {
                if (Canvases[i].gameObject.activeSelf)
                {
                    return false;
                }
            }
            else
            {
                if (Canvases[i].enabled)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
