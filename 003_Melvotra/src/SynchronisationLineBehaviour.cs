/*
 * Base class for one row in the purchases list. It holds a three-way selection state and mirrors
 * it onto two checkbox visuals. A click flips Selected and UnSelected, except on Imported rows,
 * and then lets the subclass rebuild the selection list.
 */
using UnityEngine;

public abstract class SynchronisationLineBehaviour : MonoBehaviour {

    public ImageCheckerBehaviour ImportedToggle;
	public ImageCheckerBehaviour SelectCheckBox;

    private SelectState _state;
    public SelectState State
    {
        get { return _state; }
        // Setting the state repaints both checkboxes, so only Imported ticks ImportedToggle and
        // only Selected ticks SelectCheckBox.
        set {
            _state = value;
            ImportedToggle.IsChecked = State == SelectState.Imported;
            SelectCheckBox.IsChecked = State == SelectState.Selected;
        }
    }

    protected AllPurchasesPanelBehaviour allPurchasesPanel;

    public abstract void UpdateSelectedList();

    public virtual void UnloadTextures()
    {
        
    }

    public virtual void ToggleSelectCheckbox()
    {
        State = State == SelectState.Selected ? SelectState.UnSelected : SelectState.Selected;
        UpdateSelectedList();
    }

    public virtual void OnMyButtonClick()
    {
        if(State != SelectState.Imported)
            ToggleSelectCheckbox();
    }

    public enum SelectState
    {
        UnSelected,
        Selected,
        Imported
    }
}
