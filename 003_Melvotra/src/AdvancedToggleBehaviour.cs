using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode as well, so the listener is added in the editor too.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(Toggle))]
public abstract class AdvancedToggleBehaviour : MonoBehaviour
{

    protected Toggle _toggle;

    public Toggle NativeToggle
    {
        get
        {
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }
            return _toggle;
        }
    }
    void Awake()
    {
        // Keeps the visuals in step with every notified change of the toggle.
        NativeToggle.onValueChanged.AddListener(UpdateView);
    }

    public virtual void UpdateView(bool state)
    {
        UpdateView();

    }
    public abstract void UpdateView();

    /// <summary>
    /// Do not use the toggle directly, Use instead the method on this script since sprites 
    /// are not updated when the toggle state is changed without notify
    /// </summary>
    /// <param name="state"></param>
    public void SetIsOnWithoutNotify(bool state)
    {
        // The native method skips the change event, so the view is refreshed here by hand.
        NativeToggle.SetIsOnWithoutNotify(state);
        UpdateView();
    }

    public virtual void OnDestroy()
    {
        // The accessor may call GetComponent during teardown; removing the listener stops
        // callbacks to a destroyed component.
        if (NativeToggle != null)
        {
            NativeToggle.onValueChanged.RemoveListener(UpdateView);
        }
    }


}
