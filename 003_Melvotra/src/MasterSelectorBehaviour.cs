/*
 * One selectable entry in a list: a toggle with a text label, optionally with an icon, plus the
 * set of song ids the entry stands for. When its toggle turns on, it raises onSelected with
 * itself, and a group listens to that event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MasterSelectorBehaviour : MonoBehaviour
{
    [Header("UI")] public TextWrapperBehaviour TextWrapper;
    public AdvancedToggleBehaviour AdvancedToggle;
    
    public string Text
    {
        get => TextWrapper.ButtonText.text;
        set => TextWrapper.SetText(value);
    }

    public HashSet<int> SongIds = new HashSet<int>();

    public void SetMaxWidth(float width)
    {
        TextWrapper.MaxWidth = width;
    }

    public void SetData(string text, float maxWidth, Texture2D texture = null)
    {
        // Wrappers that can show an icon also get the texture; plain wrappers never see it.
        if (TextWrapper is IconTextWrapperBehaviour iconTextWrapper)
        {
            (TextWrapper as IconTextWrapperBehaviour).SetTextAndIcon(text, texture, maxWidth);
        }
        else
        {
            TextWrapper.SetText(text, maxWidth);
        }
    }

    [Space] public int Index = 0;

    

    public void SetToggleGroup(ToggleGroup group)
    {
        AdvancedToggle.NativeToggle.group = group;
    }

    /// <summary>
    /// OnDestroy removes the listener added here. Only a change to on raises onSelected; turning
    /// off raises nothing.
    /// </summary>
    public void Awake()
    {
        AdvancedToggle.NativeToggle.onValueChanged.AddListener(OnToggled);
    }

    public void OnToggled(bool state)
    {
        if (state)
        {
            onSelected?.Invoke(this);
        }
    }

    [System.Serializable]
    public class UnitySelectorEvent : UnityEvent<MasterSelectorBehaviour> { };
    public UnitySelectorEvent onSelected;

    private void OnDestroy()
    {
        AdvancedToggle.NativeToggle.onValueChanged.RemoveListener(OnToggled);
    }
}
