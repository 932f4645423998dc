/*
 * Controls the editable box used while creating a text annotation: it shows a processed copy of
 * the input, lets the box be dragged, keeps it inside the container and passes save and cancel on
 * to the creator. ContainerWidth and ContainerHeight stay zero until SetInfo supplies them, and
 * both the bounds clamp and the drag limits depend on them. In paged mode, saving is allowed only
 * when the box lies within the current page; otherwise the page area blinks.
 */
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;


public class TextAnnotationCreationBehaviour : MonoBehaviour
{
    public InputField MyInputField;
    public Text MyVisibleText;

    public TextAnnotationCreatorBehaviour Creator;

    bool Draggable = false;

    /// <summary>
    /// Gap between the pointer and the box position, captured at pointer down so the box keeps that
    /// gap while it is dragged.
    /// </summary>
    Vector2 DragOffset = Vector2.zero;

    RectTransform MyRectTransform;

    float ContainerHeight;
    float ContainerWidth;

    // for PPaging
    public Camera ScoresCamera;
    public PScrollerBehaviour PScroller;

    void Start()
    {
        MyRectTransform = GetComponent<RectTransform>();
        OnInputFieldValueChanged();
    }

    public void SetInfo(int textFontSize, Color c, float containerWidth, float containerHeight)
    {
        MyVisibleText.fontSize = textFontSize;
        MyVisibleText.color = c;
        ContainerHeight = containerHeight;
        ContainerWidth = containerWidth;

        // SetInfo can run before Start has cached the RectTransform.
        if (MyRectTransform == null)
        {
            MyRectTransform = GetComponent<RectTransform>();
        }

        MyRectTransform.sizeDelta = new Vector2(textFontSize * 10f, MyRectTransform.sizeDelta.y);

        OnInputFieldValueChanged();
    }

    public void OnInputFieldValueChanged()
    {
        MyVisibleText.text = DownloadManager.ProcessTextAnnotation(MyInputField.text);

        // The clamp waits one frame, so it reads the box size as it stands in the next frame.
        StartCoroutine(CheckPositionBoundsInAFrameCoroutine());
    }

    System.Collections.IEnumerator CheckPositionBoundsInAFrameCoroutine()
    {
        yield return null;
        // Only upper limits apply here: the right edge stays within the container width, and the
        // top stays 140 units below the container height; for example, a width of 1000 and a box
        // width of 240 cap x at 760.
        MyRectTransform.anchoredPosition = new Vector2(
            Mathf.Min(MyRectTransform.anchoredPosition.x, ContainerWidth - MyRectTransform.sizeDelta.x)
            , Mathf.Min(MyRectTransform.anchoredPosition.y, ContainerHeight - MyRectTransform.sizeDelta.y - 140f));
    }

    public void OnSaveButtonClick()
    {
        if (!StudioInitializerBehaviour.PPagingOn)
        {
            Creator.OnSaveButtonClick();
        }
        else
        {
            // The pointer is mapped both into the box and into the page container, and their
            // difference gives the box position in page coordinates, taken as its lower-left
            // corner.
            Vector2 crossMousePos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), Input.mousePosition, ScoresCamera, out crossMousePos);
            Vector2 localMousePos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(PScroller.CurPage.ScalableContainer, Input.mousePosition, ScoresCamera, out localMousePos);

            float pageHeight = PScroller.CurPage.ScalableContainer.sizeDelta.y;

            float xMin = localMousePos.x - crossMousePos.x;
            float xMax = xMin + MyRectTransform.sizeDelta.x;
            float yMin = localMousePos.y - crossMousePos.y;
            float yMax = yMin + MyRectTransform.sizeDelta.y;

            Debug.Log("xMim = " + xMin + ", xMax = " + xMax + ", yMin = " + yMin + ", yMax = " + yMax);

            // Page coordinates are centred on zero, so the box must fit within half the image
            // width and half the page height on each side.
            if (xMin < -SETTINGS.SCORE_IMAGE_WIDTH / 2 || xMax > SETTINGS.SCORE_IMAGE_WIDTH / 2 || yMin < -pageHeight / 2 || yMax > pageHeight / 2)
            {
                PScroller.GetComponent<ImageBlinkerBehaviour>().BlickActiveZone();
            }
            else
            {
                Creator.OnSaveButtonClick();
            }
        }

    }

    public void OnCancelButtonClick()
    {
        Creator.OnCancelButtonClick();
    }

    public void OnPointerDown()
    {
        DragOffset = MyRectTransform.anchoredPosition - GetMouse();
        Draggable = true;
    }

    public void OnPointerUp()
    {
        Draggable = false;
    }

    /// <summary>
    /// Scales both pointer axes by the same factor, camera width over screen width, so the drag
    /// offset and the new position share units.
    /// </summary>
    Vector2 GetMouse()
    {
        return new Vector2(Input.mousePosition.x * SETTINGS.CAMERA_SCREEN_WIDTH / Screen.width, Input.mousePosition.y * SETTINGS.CAMERA_SCREEN_WIDTH / Screen.width);
    }

    public void Update()
    {
        if (MyInputField.isFocused)
        {
            // Rendering is requested on every frame while the field has focus.
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        }

        if (Draggable)
        {
            // In paged mode the box moves freely, and the page bounds are checked only on save.
            if (StudioInitializerBehaviour.PPagingOn)
            {
                Vector2 newPos = GetMouse() + DragOffset;
                Debug.Log(newPos.x);
                MyRectTransform.anchoredPosition = newPos;
            }
            else
            {
                Vector2 newPos = GetMouse() + DragOffset;

                // Otherwise x stays between 0 and the container width minus 185, and y between 100
                // and the container height minus the box height minus 95; for example, a height of
                // 1500 and a box of 60 allow y from 100 to 1345.
                newPos = new Vector2(
                    Mathf.Max(0f, Mathf.Min(newPos.x, ContainerWidth - 185f)),
                    Mathf.Min(ContainerHeight - MyRectTransform.sizeDelta.y - 95f, Mathf.Max(100f, newPos.y)));

                MyRectTransform.anchoredPosition = newPos;
            }
        }
    }
}
