/*
 * Scales a popup so that its height fits the main canvas, never above 1, and grows it back toward
 * 1 when there is room again. The first Update sets the scale from the height ratio. Later updates
 * change it only when the scaled popup is taller than the canvas, or when it is shrunk and a
 * larger scale would now fit.
 */
using UnityEngine;

public class StudioPopupScalerBehaviour : MonoBehaviour
{
    public RectTransform PopupContainer;
    public RectTransform MainCanvas;

    private float currentScaleKoef = 1f;
    private bool firstUpdate = true;

    void OnEnable()
    {
        // Calling Update here corrects the scale as soon as the popup is shown, not one frame
        // later.
        Update();
    }

    public void UpdateScale(float newScale)
    {
        currentScaleKoef = newScale;
        PopupContainer.localScale = new Vector3(currentScaleKoef, currentScaleKoef);
    }

    public void InitialScale()
    {
        float mainH = MainCanvas.sizeDelta.y;
        float koef = mainH / PopupContainer.sizeDelta.y;
        UpdateScale(Mathf.Min(koef, 1f));
    }

    // Update is called once per frame
    void Update()
    {
        if(firstUpdate)
        {
            firstUpdate = false;
            InitialScale();
            return;
        }

        float mainH = MainCanvas.sizeDelta.y;
        float currH = Mathf.Max(PopupContainer.sizeDelta.y * currentScaleKoef, 0);
        float koef = mainH / PopupContainer.sizeDelta.y;

        // Example: a 900-high canvas and a 1200-high popup give a scale of 0.75. If the canvas
        // grows to 1080, koef becomes 0.9, which is above 0.75, so the scale rises to 0.9.
        if(currH > mainH || (currentScaleKoef < 1f && koef > currentScaleKoef))
        {
            UpdateScale(Mathf.Min(koef, 1f));
        }
    }
}
