/*
 * Fits a popup to the height of the cabinet or shop canvas. OnOpened turns on per-frame checks,
 * and Update shrinks the scale when the scaled container is taller than the canvas, then grows it
 * back toward 1 as room returns. OnClosed stops the checks and restores scale 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupScalerBehaviour : MonoBehaviour
{
    public RectTransform PopupContainer;
    public List<RectTransform> MultipleContainers = new();
    float currentScaleKoef = 1;
    private bool IsOn = false;
    public bool PopUpInCabinet = true;

    public void OnOpened()
    {
        IsOn = true;
        UpdateScale(1);
        Update();
    }
    public void OnClosed()
    {
        IsOn = false;
        UpdateScale(1);
    }

    private void UpdateScale(float newScale)
    {
        currentScaleKoef = newScale;
        if (MultipleContainers.Count == 0)
        {
            PopupContainer.localScale = new Vector3(currentScaleKoef, currentScaleKoef);
        }
        else
        {
            foreach (RectTransform container in MultipleContainers)
            {
                container.localScale = new Vector3(currentScaleKoef, currentScaleKoef);
            }
        }
    }

    void Update()
    {
        if (!IsOn) return;
        float parentHeight = (PopUpInCabinet ? BasicObjects.Instance.CabinetCanvas : BasicObjects.Instance.ShopCanvas).sizeDelta.y; // iPad: x768, y1024
        float childHeight = Mathf.Max(PopupContainer.sizeDelta.y * currentScaleKoef, 0);

        // Example: a canvas of 1024 and a container of 1200 give 0.853. The Min below caps the
        // scale at 1 once the canvas is taller than the container.
        float optimalScale = parentHeight / PopupContainer.sizeDelta.y;
        if (childHeight > parentHeight || (currentScaleKoef < 1 && optimalScale > currentScaleKoef))
        {
            Debug.Log("Updating Scale to " + optimalScale);
            UpdateScale(Mathf.Min(optimalScale, 1));
        }
    }
}
