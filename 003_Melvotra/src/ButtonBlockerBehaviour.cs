/*
 * Stretches this rect over BlockingObject, enlarged by the RectOffset margins, each time it is
 * enabled or when run from the context menu, while keeping its own parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonBlockerBehaviour : MonoBehaviour
{
    public RectTransform BlockingObject;
    public RectOffset offset;

    RectTransform _myRectTransform;
    RectTransform MyRectTransform
    {
        get
        {
            if (_myRectTransform == null)
            {
                _myRectTransform = gameObject.GetComponent<RectTransform>();
            }
            return _myRectTransform;
        }
    }

    public void OnEnable()
    {
        SnapToObject();
    }

    [ContextMenu("SnapToObject")]
    void SnapToObject()
    {

        if (BlockingObject != null)
        {
            var oldCanvasParent = MyRectTransform.parent;
            // The parent setter keeps world position, so stretching under the target and then
            // restoring the old parent leaves the rect covering the target in world space.
            MyRectTransform.parent = BlockingObject;
            MyRectTransform.anchorMin = Vector2.zero;
            MyRectTransform.anchorMax = Vector2.one;
            MyRectTransform.pivot = Vector2.one * 0.5f;
            MyRectTransform.offsetMin = new Vector2(-offset.left, -offset.bottom);
            MyRectTransform.offsetMax = new Vector2(offset.right, offset.top);
            MyRectTransform.parent = oldCanvasParent;
        }
    }

    public static Vector2 GetCenterPosition(RectTransform rectTransform)
    {
        // Pivot (0, 0) and size (100, 50) give off_center (-50, -25), so the center is
        // anchoredPosition + (50, 25).
        var off_center = (rectTransform.pivot - Vector2.one * 0.5f) * rectTransform.rect.size;
        return rectTransform.anchoredPosition - off_center;
    }
}
