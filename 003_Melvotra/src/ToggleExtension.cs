using UnityEngine.UI;

public static class ToggleExtension
{

    /// <summary>
    /// Overriding the toggle to make sure sprites are also updated.
    /// </summary>
    /// <param name="toggle"></param>
    /// <param name="value"></param>
    public static void SetIsOnWithoutNotifyButUpdateSprite(this Toggle toggle, bool value)
    {
        toggle.SetIsOnWithoutNotify(value);
        if (toggle.gameObject.TryGetComponent(out AdvancedToggleBehaviour advancedToggle))
        {
            advancedToggle.UpdateView();
        }

    }
}
