/*
 * Keeps a Button's interactable flag and a subclass-drawn look in step. Setting IsInteractable
 * stores the value, pushes it to MyButton and calls UpdateView, so MyButton must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class ButtonDisableBehaviour : MonoBehaviour
{
    public Button MyButton;

    [SerializeField] private bool _isInteractable;
    public bool IsInteractable
    {
        get => _isInteractable;
        set
        {
            _isInteractable = value;
            MyButton.interactable = value;
            UpdateView();
        }
    }

    protected abstract void UpdateView();

    public void Awake()
    {
        OnValidate();
    }

    /// <summary>
    /// Runs on inspector edits as well as from Awake, reapplying the stored flag through the
    /// setter.
    /// </summary>
    public void OnValidate()
    {
        IsInteractable = _isInteractable;
    }
}
