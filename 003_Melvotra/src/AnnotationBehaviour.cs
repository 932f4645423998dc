/*
 * Lets the user drag or erase one annotation image on a score sheet. OnPointerDown stores the
 * start positions and queues a Move action on the studio menu. OnObjectDrag turns the mouse offset
 * since then into a clamped position, and OnPointerUp hands the final position to the annotation
 * manager. In erase mode, pressing, dragging or entering with the left button held queues a Delete
 * action and removes the annotation. With paging on, positions are anchored positions inside the
 * current page, where y is negative going down; otherwise they are local positions.
 */
using System.Collections.Generic;
using TMPro;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AnnotationBehaviour : MonoBehaviour
{
    // Transform
    private Vector3 localPositionOnStartDrag;
    /// <summary>
    /// Used as the drag origin only when paging is on; localPositionOnStartDrag is used otherwise.
    /// </summary>
    private Vector2 anchoredPositionOnStartDrag;
    private Vector3 mousePositionOnStartDrag;
    private float lastClickTime;

    // Annotation
    public AnnotationsManagerBehaviour AnnotationManager;
    /// <summary>
    /// Starts true, so a new annotation ignores pointer-down, drag and pointer-up until
    /// SetFrozen(false).
    /// </summary>
    public bool Frozen = true;
    public int ImageId = -1;

    // Editor class
    private Vector2 TouchOffset;

    // Canvas
    // Parent element to compute scale
    public UnityEngine.UI.CanvasScaler MainCanvasScaler;

    void Awake()
    {
        // Added to every computed drag position below.
        TouchOffset = SETTINGS.ANNOTATION_DRAG_OFFSET;
    }

    public void SetFrozen(bool fr)
    {
        Frozen = fr;
    }

    // TOUCH HANDLING ///////////////

    public void OnPointerDown()
    {
        if (Frozen) return;

        // Erasing replaces dragging: no start state is recorded, and deletion happens only if the
        // left button is held.
        if (StudioMenuBehaviour.EraseModeOn)
        {
            OnPointerEnter();
            return;
        }

        localPositionOnStartDrag = GetComponent<RectTransform>().localPosition;
        anchoredPositionOnStartDrag = GetComponent<RectTransform>().anchoredPosition;
        mousePositionOnStartDrag = Input.mousePosition;

        if (StudioInitializerBehaviour.PPagingOn)
        {
            float pagesHeightOffset = 0f;
            // Sums page heights from the last page down to the current page, inclusive. With
            // heights [1000, 1200, 900] and current page 1, it adds 900 + 1200 = 2100 to the
            // recorded y.
            for (int pageIndex = AnnotationManager.PScroller.PageContainerUnscaledHeight.Count - 1; pageIndex >= AnnotationManager.PScroller.CurPage.PageId; pageIndex--)
            {
                pagesHeightOffset += AnnotationManager.PScroller.PageContainerUnscaledHeight[pageIndex];
            }

            Vector2 anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
            BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Move, AnnotationManager.GetAnnotationByBehaviour(this), null, null, null, new Vector2(anchoredPosition.x, anchoredPosition.y + pagesHeightOffset)));
            return;
        }

        // The cast to Vector2 drops the z of the stored local position.
        BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Move, AnnotationManager.GetAnnotationByBehaviour(this), null, null, null, (Vector2)localPositionOnStartDrag));
    }
    public void OnPointerEnter()
    {
        if (StudioMenuBehaviour.EraseModeOn && Input.GetMouseButton(0))
        {
            OnDeletionSequenceComplete();
        }
    }
    public void OnObjectDrag()
    {
        if (Frozen) return;

        if (StudioMenuBehaviour.EraseModeOn)
        {
            OnPointerEnter();
            return;
        }

        Vector3 mouseDelta = Input.mousePosition - mousePositionOnStartDrag;
        float halfWidth = GetComponent<RectTransform>().rect.width / 2f;
        float halfHeight = GetComponent<RectTransform>().rect.height / 2f;
        // Converts screen pixels to canvas reference units; dividing by the parent scale then
        // gives parent-local units. Example: reference width 1080 on a 2160-pixel screen gives
        // 0.5, so a 200-pixel move at scale 1 becomes 100.
        float resolutionRatio = MainCanvasScaler.referenceResolution.x / Screen.width;
        RectTransform parentRectTransform = transform.parent.GetComponent<RectTransform>();

        if (StudioInitializerBehaviour.PPagingOn)
        {
            // Keeps the whole image inside the page: x lies in [halfWidth, SCORE_IMAGE_WIDTH -
            // halfWidth], and y lies between minus the page height plus halfHeight and
            // -halfHeight.
            GetComponent<RectTransform>().anchoredPosition = new Vector2(
                Mathf.Clamp(anchoredPositionOnStartDrag.x + mouseDelta.x / parentRectTransform.localScale.x * resolutionRatio + TouchOffset.x, halfWidth, SETTINGS.SCORE_IMAGE_WIDTH - halfWidth),
                Mathf.Clamp(anchoredPositionOnStartDrag.y + mouseDelta.y / parentRectTransform.localScale.y * resolutionRatio + TouchOffset.y, -parentRectTransform.sizeDelta.y + halfHeight, -halfHeight));
            return;
        }

        GetComponent<RectTransform>().localPosition = new Vector3(
            Mathf.Clamp(localPositionOnStartDrag.x + mouseDelta.x / parentRectTransform.localScale.x * resolutionRatio + TouchOffset.x, halfWidth, parentRectTransform.rect.width - halfWidth),
            Mathf.Clamp(localPositionOnStartDrag.y + mouseDelta.y / parentRectTransform.localScale.y * resolutionRatio + TouchOffset.y, halfHeight, parentRectTransform.rect.height - halfHeight),
            localPositionOnStartDrag.z);
    }

    public void OnPointerUp()
    {
        if (Frozen) return;

        AnnotationManager.UpdateAnnotationPosition(this);
    }

    public void SetImage(Sprite image, int imageId)
    {
        GetComponent<Image>().sprite = image;
        GetComponent<Image>().SetNativeSize();
        ImageId = imageId;

        // Index 0 is this object's own RectTransform, so index 1 is the first child. That child is
        // sized to the native image size times the multiplier, and at least one child must exist.
        GetComponentsInChildren<RectTransform>()[1].sizeDelta = GetComponent<RectTransform>().sizeDelta * AnnotationManager.AnnotationTouchZoneMultiplier;
    }

    public void OnDeletionSequenceComplete()
    {
        // Queued before removal so GetAnnotationByBehaviour can still find this annotation.
        BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Delete, new Annotation(AnnotationManager.GetAnnotationByBehaviour(this)), null, null, null, Vector2.zero));

        // Paged mode also tracks the annotation in the current page's list, so it is removed there
        // before leaving the sheet.
        if (StudioInitializerBehaviour.PPagingOn && AnnotationManager.PScroller.CurPage.AnnotationsInside.Contains(this))
        {
            AnnotationManager.PScroller.CurPage.AnnotationsInside.Remove(this);
        }

        AnnotationManager.RemoveAnnotationFromSheet(this);
    }

}
