using UnityEngine;

/// <summary>
/// A progress display from 0 to 1; setting Value shows it.
/// </summary>
public abstract class ProgressBarAbstract : MonoBehaviour
{
    private float value;

    public float Value
    {
        get => value;
        set
        {
            this.value = value;
            SetValue(value);
        }
    }

    protected abstract void SetValue(float value);
}
