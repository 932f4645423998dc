/*
 * Turns horizontal pointer drags into resize messages sent to GoForMessage. OnPointerDown sends
 * ResizingStart, Update sends ResizeBy with the change in ScalableRect's local x, and OnPointerUp
 * sends ResizingEnd. Each message uses DontRequireReceiver, so a missing handler is not an error.
 */
using Melvotra.Framework;
using UnityEngine;

public class HorizontalResizerBehaviour : MonoBehaviour
{
    public GameObject GoForMessage;
    public RectTransform ScalableRect;
    public bool IsResizing = false;
    float PrevMouseX;
    float PrevLocalX;

    public void OnPointerDown()
    {
        // A multi-touch press starts no drag and ends any drag in progress.
        if (Input.touchCount > 1)
        {
            if (IsResizing)
            {
                OnPointerUp();
            }
            return;
        }
        GoForMessage.SendMessage("ResizingStart", SendMessageOptions.DontRequireReceiver);

        PrevMouseX = Input.mousePosition.x;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ScalableRect, Input.mousePosition, BasicObjects.Instance.ScoresCamera, out Vector2 localPos);
        PrevLocalX = localPos.x;
        IsResizing = true;
    }

    public void OnPointerUp()
    {

        if (IsResizing)
        {
            GoForMessage.SendMessage("ResizingEnd", SendMessageOptions.DontRequireReceiver);
            IsResizing = false;
        }
    }

    void Update()
    {
        // Movements of a thousandth of the screen width or less are ignored (about 1.92 px on a
        // 1920-wide screen). PrevMouseX is not updated in that case, so small moves add up until
        // they cross the threshold.
        if (IsResizing && Mathf.Abs(Input.mousePosition.x - PrevMouseX) > Screen.width / 1000f)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ScalableRect, Input.mousePosition,BasicObjects.Instance.ScoresCamera, out Vector2 localPos);
            // The change is measured in ScalableRect's local units through ScoresCamera, not in
            // screen pixels.
            float widthChange = localPos.x - PrevLocalX;
            GoForMessage.SendMessage("ResizeBy", widthChange, SendMessageOptions.DontRequireReceiver);

            PrevLocalX = localPos.x;
            PrevMouseX = Input.mousePosition.x;
        }
    }
}
