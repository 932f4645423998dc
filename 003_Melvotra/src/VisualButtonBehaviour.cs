/*
 * Applies one of three styles (Default, Selected, NotSelected) to a button's text, icon and
 * background objects. Setting MyState stores the value and applies it; Start and OnValidate
 * reapply the serialized state, so inspector edits show at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class VisualButtonBehaviour : MonoBehaviour
{
    public RawImage Icon;

    public Text MyText;

    public enum State
    {
        Default,
        Selected,
        NotSelected,
    }

    [System.Serializable]
    public struct ButtonVisualState
    {
        public Font Font;
        public Color FontColor;
        public Color IconColor;
        public GameObject Background;
    }

    [SerializeField] private State _myState;

    public State MyState {
        get
        {
            return _myState;
        }
        set
        {
            _myState = value;
            SetState(value);
        }
    }

    /// <summary>
    /// Indexed by the State value, so the entries must follow the enum's order.
    /// </summary>
    [Tooltip("Keep order! Default, Selected, NotSelected")]
    public  List<ButtonVisualState> VisualStates;

    public virtual void Start()
    {
        OnValidate();
    }

    public virtual void OnValidate()
    {
        MyState = _myState;
    }

    /// <summary>
    /// Needs at least three styles, one per state, otherwise nothing changes. Every other state's
    /// background is hidden and the current one shown. The font, text color and icon color then
    /// come from the chosen style.
    /// </summary>
    protected virtual void SetState(State state)
    {
        if (VisualStates.Count < 3)
        {
            return;
        }

        var usedStyles = VisualStates[0];
        if (VisualStates.Count > (int)MyState)
        {
            usedStyles = VisualStates[(int)state];
        }
        
        for (int i = 0; i < VisualStates.Count; i++)
        {
            if (i != (int)MyState && VisualStates[i].Background.activeSelf)
            {
                VisualStates[i].Background.SetActive(false);
            }
        }
        
        VisualStates[(int)MyState].Background.SetActive(true);

        if (MyText != null)
        {
            MyText.font = usedStyles.Font;
            MyText.color = usedStyles.FontColor;
        }

        if (Icon != null)
        {
            Icon.color = usedStyles.IconColor;
        }
    }
}
