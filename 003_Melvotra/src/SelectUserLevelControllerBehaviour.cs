/*
 * Tracks which user-level button is chosen from an inspector-assigned list. Awake hands the
 * controller to each button, so every entry must be a LevelButtonRedesignBehaviour or the cast
 * throws. A click selects the level, marks the other buttons NotSelected and raises
 * onSelectedEvent with the id.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectUserLevelControllerBehaviour : MonoBehaviour, ISelectButtonController
{
    public GameObject NextButton;

    public List<SelectOptionButtonBehaviour> Buttons;

    public IntUnityEvent onSelectedEvent;

    /// <summary>
    /// -2 means no level is chosen, and ResetState restores it.
    /// </summary>
    public int SelectedUserLevelId { get; private set; } = -2;


    public void Awake()
    {
        foreach (SelectOptionButtonBehaviour button in Buttons)
        {
            ((LevelButtonRedesignBehaviour)button).SetController(this);
        }
    }

    public void ResetState()
    {
        SelectedUserLevelId = -2;
        foreach (SelectOptionButtonBehaviour button in Buttons)
        {
            button.MyState = VisualButtonBehaviour.State.Default;
        }
        if (NextButton != null)
        {
            NextButton.SetActive(false);
        }
    }

    /// <summary>
    /// With the default -2, no button matches, so every button becomes NotSelected while the next
    /// button is still shown.
    /// </summary>
    public void SelectLevel(int userLevelId = -2)
    {
        SelectedUserLevelId = userLevelId;
        foreach (SelectOptionButtonBehaviour button in Buttons)
        {
            button.MyState = ((button.Id != userLevelId) ? VisualButtonBehaviour.State.NotSelected : VisualButtonBehaviour.State.Selected);
        }
        if (NextButton != null)
        {
            NextButton.SetActive(true);
        }
    }

    public void OnButtonSelected(SelectOptionButtonBehaviour button)
    {
        OnButtonSelected(button.Id);
    }

    public void OnButtonSelected(int userLevelId)
    {
        SelectLevel(userLevelId);
        if (onSelectedEvent != null)
        {
            onSelectedEvent.Invoke(userLevelId);
        }
    }
}
