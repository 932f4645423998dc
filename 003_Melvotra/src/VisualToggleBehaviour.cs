using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Two-state switch drawn with an on and an off object. Setting IsOn to a new value redraws it
/// and raises onValueChanged, as a click does.
/// </summary>
public class VisualToggleBehaviour : MonoBehaviour
{
    public GameObject StateOn;
    public GameObject StateOff;

    [SerializeField] private bool _isOn;

    public UnityEvent onValueChanged = new UnityEvent();

    public bool IsOn
    {
        get => _isOn;
        set
        {
            if (_isOn == value)
                return;

            _isOn = value;
            UpdateView();
            onValueChanged?.Invoke();
        }
    }

    void Awake()
    {
        UpdateView();
    }

    public void OnClick()
    {
        IsOn = !IsOn;
    }

    private void UpdateView()
    {
        if (StateOn != null)
            StateOn.SetActive(_isOn);
        if (StateOff != null)
            StateOff.SetActive(!_isOn);
    }
}
