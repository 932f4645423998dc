/*
 * Shows or fades an edit-bar button by switching its CanvasGroup: while the group is enabled the
 * button is faded and not interactive, and while it is disabled the button is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditBarButtonBehaviour : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;

    public Text MyText;

    public void Show(bool state=true)
    {
        if (canvasGroup.enabled == state) // reversed condition, canvasGroup.enabled means "is faded"
        {
            canvasGroup.interactable = state;
            canvasGroup.enabled = !state;
        }
    }

    public void Fade()
    {
        Show(false);
    }
}
