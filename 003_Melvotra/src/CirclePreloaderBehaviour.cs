using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Circular upload progress. The drawn value eases toward the last percentage set; the finish
/// animation runs it to full.
/// </summary>
public class CirclePreloaderBehaviour : MonoBehaviour
{
    public Image FillImage;
    public Text PercentText;
    /// <summary>
    /// Share of the remaining distance covered per second.
    /// </summary>
    public float Speed = 4f;

    /// <summary>
    /// Drawn progress in percent, 0 to 100.
    /// </summary>
    public float VisualProgress { get; private set; }
    public bool IsFinishingAnimation { get; private set; }

    private float targetProgress;

    /// <summary>
    /// Percentage as a fraction, 0 to 1. Ignored while the finish animation runs.
    /// </summary>
    public void SetPercentage(float percentage)
    {
        if (IsFinishingAnimation)
            return;

        targetProgress = Mathf.Clamp01(percentage) * 100f;
        // Starting again from 0 resets the drawn value instead of easing backwards.
        if (targetProgress == 0)
            VisualProgress = 0;
    }

    public void PlayFinishAnimation()
    {
        IsFinishingAnimation = true;
        targetProgress = 100f;
    }

    void OnEnable()
    {
        IsFinishingAnimation = false;
        VisualProgress = targetProgress = 0;
        Draw();
    }

    void Update()
    {
        if (VisualProgress < targetProgress)
        {
            // Eases in, and snaps the last half percent so 100 is reached.
            VisualProgress = Mathf.Lerp(VisualProgress, targetProgress, Mathf.Clamp01(Speed * Time.deltaTime));
            if (targetProgress - VisualProgress < 0.5f)
                VisualProgress = targetProgress;
            Draw();
            BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
        }
    }

    private void Draw()
    {
        FillImage.fillAmount = VisualProgress / 100f;
        if (PercentText != null)
            PercentText.text = Mathf.FloorToInt(VisualProgress) + "%";
    }
}
