/*
 * Lets an annotation icon be dragged from a menu panel onto a score and, if it is dropped inside
 * the accepted area, creates an Annotation at the drop point. OnPointerDown stores the drag start,
 * adds an override Canvas and a GraphicRaycaster, and tweens the icon to the score's scale.
 * OnObjectDrag moves it with the pointer. OnPointerUp either tweens it back or starts the
 * coroutine that records the annotation. StudioInitializerBehaviour.PPagingOn switches every step
 * between a single ScoresContainer and the current page of AnnotationManager.PScroller. Calls must
 * come as down, drag, up, because drag reads the start values stored on down and up removes the
 * components that down added.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.UI;
 
 
/// <summary>
/// AnnotationImage reads this Image without a null check, so the attribute keeps it present.
/// </summary>
[RequireComponent(typeof(Image))]
public class AnnotationCreationBehaviour : MonoBehaviour 
{
    public Transform MenuCamera;
    public Transform ScoresCamera;
    public RectTransform HitZoneImage;
    public RectTransform ScoresContainer;
    public AnnotationsManagerBehaviour AnnotationManager;
    public int ImageId;
 
    /// <summary>
    /// The base that OnObjectDrag adds pointer movement to; in paged mode it is stored without
    /// TouchOffset.
    /// </summary>
    private Vector3 localPositionOnStartDrag;
    private Vector3 mousePositionOnStartDrag;
    /// <summary>
    /// The panel scale captured in Awake and restored whenever the icon returns to the panel.
    /// </summary>
    private float OnPanelScale = 1.0f;
    private Vector3 recoveryPosition;
 
    /// <summary>
    /// Added to the icon's position while dragging and subtracted again when testing a paged drop.
    /// </summary>
    private Vector2 TouchOffset;
    public CanvasScaler MainCanvasScaler;
 
    public Image AnnotationImage
    {
        get { return GetComponent<Image>(); }
    }
 
    public RectTransform AnnotationPanelRectTransform;
 
    private void Awake()
    {
        // Awake captures the resting scale and position before any drag or tween changes them.
        OnPanelScale = GetComponent<RectTransform>().localScale.x;
        TouchOffset = SETTINGS.ANNOTATION_DRAG_OFFSET;
        recoveryPosition = GetComponent<RectTransform>().localPosition;
    }

 
    public void OnPointerDown()
    {
 
       
        if(StudioInitializerBehaviour.PPagingOn)
        {
            Vector2 p;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(HitZoneImage, Input.mousePosition, MenuCamera.GetComponent<Camera>(), out p);
            // In paged mode the icon first jumps to the pointer: p is the pointer in HitZoneImage
            // space, added to the current position together with the touch offset.
            GetComponent<RectTransform>().localPosition = GetComponent<RectTransform>().localPosition + (Vector3) p + (Vector3) TouchOffset;
            // The offset is subtracted here because OnObjectDrag adds TouchOffset again, so the
            // first drag frame lands where the jump put the icon.
            localPositionOnStartDrag = GetComponent<RectTransform>().localPosition - (Vector3) TouchOffset;
        }
        else
        {
            localPositionOnStartDrag = GetComponent<RectTransform>().localPosition;
        }


        mousePositionOnStartDrag = Input.mousePosition;

        // The override Canvas with sorting order 2 draws the icon above sibling UI, and the
        // raycaster lets it keep receiving pointer events under its own canvas.
        var canvas = gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingOrder = 2;
        var g = gameObject.AddComponent<GraphicRaycaster>();
        float scale = StudioInitializerBehaviour.PPagingOn ? AnnotationManager.PScroller.CurPage.ContainerScale : ScoresContainer.localScale.x;
        GetComponent<RectTransform>().DOScale(scale, 0.1f);

    }

 
    public void OnObjectDrag()
    {

        Vector2 refRes = MainCanvasScaler.referenceResolution;
        Vector3 offsetToMouse = Input.mousePosition - mousePositionOnStartDrag;

        float halfWidth = GetComponent<RectTransform>().rect.width / 2.0f;
        float halfHeight = GetComponent<RectTransform>().rect.height / 2.0f;

        float parentWidth = transform.parent.GetComponent<RectTransform>().rect.width;

        // Converts screen pixels to reference-resolution units; for example, a reference width of
        // 1920 on a 960-pixel screen gives k1 = 2, so a 10-pixel move shifts the icon by 20 units.
        float k1 = MainCanvasScaler.referenceResolution.x / Screen.width;
        Vector3 dest = localPositionOnStartDrag + offsetToMouse * k1 + (Vector3)TouchOffset;
        float xoffset = 110.0f;

        float x=0f, y=0f;
        if (StudioInitializerBehaviour.PPagingOn)
        {
            x = dest.x;
            y = dest.y;

            Vector2 p;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent.GetComponent<RectTransform>(), Input.mousePosition, ScoresCamera.GetComponent<Camera>(), out p);
        }
        else
        {
            //clamp the x
            x = Mathf.Clamp(dest.x, (-ScoresContainer.sizeDelta.x / 2.0f + halfWidth + xoffset), (ScoresContainer.sizeDelta.x / 2.0f - halfWidth + xoffset));

            //clamp the Y
            y = Mathf.Min(dest.y, 0);
            
        }
        GetComponent<RectTransform>().localPosition = new Vector2(x, y);
    }
    

 
    public void OnPointerUp()
    {
        // Pauses the scale tween from OnPointerDown so it does not fight the snap-back tweens.
        GetComponent<RectTransform>().DOPause();
        
        if (!StudioInitializerBehaviour.PPagingOn)
        {
            // The drop counts only once y is below minus half the icon's height; for example, with
            // a height of 80 the icon must be below -40.
            if( GetComponent<RectTransform>().localPosition.y < -GetComponent<RectTransform>().sizeDelta.y / 2.0f ) StartCoroutine(OnPointerUpCoroutine());
            else
            {
                GetComponent<RectTransform>().DOLocalMove(recoveryPosition, 0.1f);
                GetComponent<RectTransform>().DOScale(Vector3.one * OnPanelScale, 0.1f);
            }
        }
        else
        {
            Vector2 p;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(AnnotationManager.PScroller.CurPage.ScalableContainer, Input.mousePosition, ScoresCamera.GetComponent<Camera>(), out p);
            // Dividing by ContainerScale puts the offset into the container's local units; an
            // offset of 60 at scale 2 adds 30.
            p += TouchOffset / AnnotationManager.PScroller.CurPage.ContainerScale;
            // A drop is accepted only inside SCORE_IMAGE_WIDTH horizontally and the container
            // height vertically, both centred on the origin.
            if (p.x > -SETTINGS.SCORE_IMAGE_WIDTH / 2.0f && p.x < SETTINGS.SCORE_IMAGE_WIDTH / 2.0f
                                                         && p.y > -AnnotationManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2.0f && p.y < AnnotationManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2.0f)
            {
                StartCoroutine(OnPointerUpCoroutine());
            }
            else
            {
                GetComponent<RectTransform>().DOLocalMove(recoveryPosition, 0.1f);
                GetComponent<RectTransform>().DOScale(Vector3.one * OnPanelScale, 0.1f);
                AnnotationManager.PScroller.GetComponent<ImageBlinkerBehaviour>().BlickActiveZone();
            }
            
            
        } 

       
        // GraphicRaycaster requires a Canvas, so the raycaster is removed at once before the
        // Canvas is destroyed at the end of the frame.
        DestroyImmediate(GetComponent<GraphicRaycaster>());
        Destroy(GetComponent<Canvas>());
    }

    /// <summary>
    /// Both branches briefly give MenuCamera the ScoresCamera's position and viewport and render
    /// once. They then reparent the icon into the score space to read its position and restore the
    /// parent, position, scale and camera. The camera viewport is reset to full screen, not to its
    /// earlier value.
    /// </summary>
    private IEnumerator OnPointerUpCoroutine()
    {
        Annotation newAnn = null;
        if (!StudioInitializerBehaviour.PPagingOn)
        {
            var backupCamPoosition = MenuCamera.position;
            MenuCamera.position = ScoresCamera.position;
            var rect = ScoresCamera.GetComponent<Camera>().rect;
            MenuCamera.GetComponent<Camera>().rect = rect;
            MenuCamera.GetComponent<Camera>().Render();
            var backupParent = transform.parent;
            // SetParent keeps the world position, so the local position read next is relative to
            // ScoresContainer.
            transform.SetParent(ScoresContainer);
            newAnn = new Annotation(ImageId, new Vector2(GetComponent<RectTransform>().localPosition.x, GetComponent<RectTransform>().localPosition.y),-1);
            AnnotationManager.AddNewAnnotationToSheet(newAnn);
            transform.SetParent(backupParent);
            GetComponent<RectTransform>().localPosition = recoveryPosition;
            GetComponent<RectTransform>().localScale = Vector3.one * OnPanelScale;
            MenuCamera.position = backupCamPoosition;
            MenuCamera.GetComponent<Camera>().rect = new Rect(0, 0, 1, 1);
        }
        else
        {
            var backupCamPoosition = MenuCamera.position;
            MenuCamera.position = ScoresCamera.position;
            var rect = ScoresCamera.GetComponent<Camera>().rect;
            MenuCamera.GetComponent<Camera>().rect = rect;
            MenuCamera.GetComponent<Camera>().Render();
            var backupParent = transform.parent;
            transform.SetParent(AnnotationManager.PScroller.CurPage.ScalableContainer);
            
            var yOffset = 0f;
            // Sums the unscaled heights from the last page down to the current page, inclusive;
            // with heights [100, 200, 300] and PageId 1, yOffset is 500.
            for (int i =  AnnotationManager.PScroller.PageContainerUnscaledHeight.Count - 1; i >= AnnotationManager.PScroller.CurPage.PageId; i--)
            {
                yOffset += AnnotationManager.PScroller.PageContainerUnscaledHeight[i];
            }
            
            newAnn = new Annotation(ImageId, new Vector2(GetComponent<RectTransform>().anchoredPosition.x, GetComponent<RectTransform>().anchoredPosition.y + yOffset),-1);
            AnnotationManager.AddNewAnnotationToSheet(newAnn);
            transform.SetParent(backupParent);
            GetComponent<RectTransform>().localPosition = recoveryPosition;
            GetComponent<RectTransform>().localScale = Vector3.one * OnPanelScale;
            MenuCamera.position = backupCamPoosition;
            MenuCamera.GetComponent<Camera>().rect = new Rect(0, 0, 1, 1);
            // Refreshes the current page so the new annotation shows at once.
            AnnotationManager.PScroller.CurPage.UpdatePageAnnotations();
        }
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton,
            new Dictionary<string, string>()
            {
                {"Button Name", "Add Annotation"},
                {"Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString()},
                {"Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString()}
            });
        // Records a Create action for the new annotation with the studio menu.
        BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Create, newAnn, null, null, null, Vector2.zero));
        // All work above runs synchronously when StartCoroutine is called; only this final wait is
        // deferred.
        yield return new WaitForEndOfFrame();

    }
    
}
