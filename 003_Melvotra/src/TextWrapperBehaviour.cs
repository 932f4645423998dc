/*
 * Sizes a TextMeshPro label and its wrapper to the text's preferred width plus side offsets,
 * capping both at MaxWidth when it is positive. Setting the text or MaxWidth recalculates the
 * width at once, and OnEnable repeats this at the end of the frame.
 */
using TMPro;
using System.Collections;
using UnityEngine;

public class TextWrapperBehaviour : MonoBehaviour
{
    public TextMeshProUGUI ButtonText;
    [SerializeField] protected float maxWidth;
    [UnityEngine.Serialization.FormerlySerializedAs("leftOffset")] public float LeftOffset;
    [UnityEngine.Serialization.FormerlySerializedAs("rightOffset")] public float RightOffset;

    public float MaxWidth
    {
        get
        {
            return maxWidth;
        }

        set
        {
            maxWidth = value;
            UpdateWidth();
        }
    }

    public void Start()
    {
        UpdateWidth();
        // A positive maximum shows overflowing text with an ellipsis.
        if (MaxWidth > 0)
        {
            ButtonText.overflowMode = TextOverflowModes.Ellipsis;
        }
    }

    /// <summary>
    /// Writes the field rather than MaxWidth, so the width is updated once, after the text changes.
    /// </summary>
    public void SetText(string text, float maxWidth)
    {
        ButtonText.text = text;
        this.maxWidth = maxWidth;
        UpdateWidth();
    }

    public void SetText(string text)
    {
        ButtonText.text = text;
        UpdateWidth();
    }

    [ContextMenu("UpdateWidthInspector")]
    public virtual void UpdateWidthInspector()
    {
        UpdateWidth();
    }

    public virtual void UpdateWidth()
    {
        UpdateWidthWithOffsets(LeftOffset, RightOffset);
    }

    /// <summary>
    /// Centers the label with x anchors and pivot at 0.5, shifted by half the offset difference.
    /// With maxWidth 200 and offsets 20 left and 10 right, the shift is 5. Text wider than 170 is
    /// clamped to 170 and the wrapper to 200, while 100-wide text gives a 130-wide wrapper.
    /// </summary>
    protected void UpdateWidthWithOffsets(float leftOffset, float rightOffset)
    {
        var width = ButtonText.preferredWidth;
        var wrapper = transform as RectTransform;

        var anchoredOffset = (leftOffset - rightOffset) / 2;
        ButtonText.rectTransform.anchorMin = new Vector2(0.5f, ButtonText.rectTransform.anchorMin.y);
        ButtonText.rectTransform.anchorMax = new Vector2(0.5f, ButtonText.rectTransform.anchorMax.y);
        ButtonText.rectTransform.pivot = new Vector2(0.5f, ButtonText.rectTransform.pivot.y);
        ButtonText.rectTransform.anchoredPosition = new Vector2(anchoredOffset, ButtonText.rectTransform.anchoredPosition.y);
        var usedMaxWidth = maxWidth - rightOffset - leftOffset;

        if (maxWidth > 0 && width > usedMaxWidth)
        {
            ButtonText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, usedMaxWidth);
            wrapper.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth);
        }
        else
        {
            ButtonText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            transform.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, leftOffset + rightOffset + width);
        }
    }

    /// <summary>
    /// Measures again at the end of the frame after each enable.
    /// </summary>
    protected virtual void OnEnable()
    {	
        StartCoroutine(UpdateWidthCoroutine());
    }

    private IEnumerator UpdateWidthCoroutine()
    {
        yield return new WaitForEndOfFrame();
        UpdateWidth();
    }
}
