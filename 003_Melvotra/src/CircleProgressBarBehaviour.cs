/*
 * Shows progress as a radial image fill and, if a text is assigned, as a whole percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class CircleProgressBarBehaviour : ProgressBarAbstract
{
    [FormerlySerializedAs("image")]
    public Image fillImage;
    public Text text;

    protected override void SetValue(float value)
    {
        fillImage.fillAmount = value;
        if (text != null)
        {
            // Rounds down, so 0.756 shows 75 and 0.999 shows 99.
            text.text = Mathf.FloorToInt(value * 100).ToString();
        }
    }
}
