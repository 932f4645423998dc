/*
 * Shows a 0 to 1 progress value on a slider and, when a Text is set, as a whole percentage.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarBehaviour : ProgressBarAbstract
{
    [SerializeField] private Slider slider;
    public Text text;
    protected override void SetValue(float value)
    {
        slider.value = value;
        if (text != null)
        {
            // Floored, so 0.756 shows 75.
            text.text = Mathf.FloorToInt(value * 100).ToString();
        }
    }
}
