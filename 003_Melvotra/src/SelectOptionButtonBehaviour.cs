/*
 * An option button that a selection controller fills with an id, label and icon, and that reports
 * its clicks back to that controller.
 */
using UnityEngine;

public class SelectOptionButtonBehaviour : VisualButtonBehaviour
{
    public int Id = -1;

    protected ISelectButtonController controller;

    /// <summary>
    /// Empty overrides keep the base class from applying its stored state on start and on inspector
    /// changes; SetData sets the state instead.
    /// </summary>
    public override void Start()
    {
    }

    public override void OnValidate()
    {
    }

    public virtual void SetData(int id, string name, Texture2D texture, ISelectButtonController controller)
    {
        MyState = State.Default;

        this.controller = controller;
        Id = id;
        SetText(name);
        SetIcon(texture);
    }

    private void SetText(string instrumentName)
    {
        MyText.text = instrumentName;
    }

    private void SetIcon(Texture2D instrumentIcon)
    {
        Icon.texture = instrumentIcon;
    }

    public void OnClick()
    {
        // SetData must run first so that controller is set.
        controller.OnButtonSelected(this);
    }
}
