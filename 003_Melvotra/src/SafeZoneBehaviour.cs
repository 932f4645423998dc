/*
 * Measures how far Screen.safeArea is inset from each screen edge and converts those pixel insets
 * to the canvas's local units. It publishes them as LocalSafeZonePaddings and raises
 * onSafeZoneChanged when the stored value differs from the previous one. Updates run at Awake, one
 * frame later and three frames after that, and UpdateSafeZone is public for other callers. The
 * canvas is taken from this object or a parent when none is assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SafeZoneBehaviour : MonoBehaviour
{
    public Canvas MyCanvas;
    public RectOffset LocalSafeZonePaddings { get; private set; } = new RectOffset();
    public UnityEvent onSafeZoneChanged;
    
    void Awake()
    {
        StartCoroutine(UpdateSafeZoneCoroutineMult());
    }

    private IEnumerator UpdateSafeZoneCoroutineMult()
    {
        UpdateSafeZone();

        yield return null;
        UpdateSafeZone();
        
        yield return null;
        yield return null;
        yield return null;
        UpdateSafeZone();
    }

    public void UpdateSafeZone()
    {
        if (MyCanvas == null)
        {
            MyCanvas = GetComponent<Canvas>();
        }
        if (MyCanvas == null)
        {
            MyCanvas = GetComponentInParent<Canvas>();
        }

        Rect screenRect = new Rect(Vector2.zero, new Vector2(Screen.width, Screen.height));
        Rect safeRect = ScreenToUI(Screen.safeArea);
        int statusBarHeight = GetAndroidStatusBarHeight();
        
        RectTransform canvasRect = MyCanvas.transform as RectTransform;
        // For example, a canvas 1080 wide on a 2160 pixel screen gives 0.5, so a 100 pixel inset
        // becomes 50.
        Vector2 scale = new Vector2(canvasRect.rect.width / Screen.width, canvasRect.rect.height / Screen.height);

        RectOffset paddings = GetRectOffset(screenRect, safeRect);
        // The top padding never drops below the status bar height, which is 0 here.
        paddings.top = Mathf.Max(paddings.top, statusBarHeight);
        var lastPaddings = LocalSafeZonePaddings;
        LocalSafeZonePaddings = MultiplyPadding(paddings, scale);
        
        if (LocalSafeZonePaddings != lastPaddings)
        {
            onSafeZoneChanged?.Invoke();
        }
    }

    /// <summary>
    /// RectOffset takes left, right, top, bottom; with the flipped y, top is the gap from the
    /// screen's top edge.
    /// </summary>
    private RectOffset GetRectOffset(Rect outerRect, Rect innerRect)
    {
        return new RectOffset(
            Mathf.RoundToInt(innerRect.xMin - outerRect.xMin),
            Mathf.RoundToInt(outerRect.xMax - innerRect.xMax),
            Mathf.RoundToInt(innerRect.yMin - outerRect.yMin),
            Mathf.RoundToInt(outerRect.yMax - innerRect.yMax));
    }

    private RectOffset MultiplyPadding(RectOffset paddings, Vector2 scale)
    {
        return new RectOffset(
            Mathf.RoundToInt(paddings.left * scale.x),
            Mathf.RoundToInt(paddings.right * scale.x),
            Mathf.RoundToInt(paddings.top * scale.y),
            Mathf.RoundToInt(paddings.bottom * scale.y));
    }

    /// <summary>
    /// Flips y so yMin counts from the top. For example, on a 2400 high screen a safe area at y 0
    /// with height 2300 becomes y 100, giving a top padding of 100.
    /// </summary>
    private Rect ScreenToUI(Rect rect)
    {
        float flippedY = (Screen.height - rect.yMin - rect.height);
        rect.position = new Vector2(rect.xMin, flippedY);
        return rect;
    }

    public static int GetAndroidStatusBarHeight()
    {
        return 0;
    }
}
