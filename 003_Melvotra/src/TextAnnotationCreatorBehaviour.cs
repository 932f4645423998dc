/*
 * Routes pointer input over the score area to an existing comment box, to pinch zoom, or to
 * placing a new text annotation. It also builds new comment boxes and text annotations into the
 * sheet. StartCreating shows the overlay and sets the mode. OnPointerDown, OnDrag and OnPointerUp
 * then decide for each gesture whether events go to CommentBoxForEvents, to PScroller when
 * StudioInitializerBehaviour.PPagingOn is set, or to CreateTextAnnotationCreation. One in-progress
 * editor, currentTAC, is created on pointer up and is later committed by OnSaveButtonClick or
 * discarded by OnCancelButtonClick, and EndCreating saves any pending one. In paged mode, stored
 * positions add up page heights counted from the last page index down to the current one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Melvotra.Model.Studio;

public class TextAnnotationCreatorBehaviour : MonoBehaviour
{
    public AnnotationsManagerBehaviour AnnotationsManager;
    public CommentBoxPanelBehaviour CommentBoxPanel;
    public TextAnnotationCreationBehaviour TextAnnotationCreationPrefab;
    public CommentBoxBehaviour CommentBoxPrefab;
    public RectTransform ScoresContainer;
    /// <summary>
    /// At most one text annotation editor is in progress; null means none, and
    /// CreateTextAnnotationCreation will not start another while this is set.
    /// </summary>
    private TextAnnotationCreationBehaviour currentTAC;
    public StudioMenuBehaviour StudioMenu;
    public Camera ScoresCamera;
    /// <summary>
    /// Set when a second touch arrives. While set, pointer events go to PScroller instead of
    /// comment boxes, and it clears once no touch or mouse button remains.
    /// </summary>
    public bool PinchZoomOn;
    public GameObject ClickToAddCommentBox;
    public bool IsOn;
    /// <summary>
    /// True means pointer up places text annotations; false means single touches are hit-tested
    /// against existing comment boxes instead.
    /// </summary>
    public bool CreatingTextAnnotation = true;
    /// <summary>
    /// The comment box that took the current pointer down; drag and up events go to it until
    /// pointer up or a second touch clears it.
    /// </summary>
    private CommentBoxBehaviour CommentBoxForEvents;
    void Start()
    {
        ClickToAddCommentBox.SetActive(false);
    }
    public void StartCreating(bool isTextAnnotation)
    {
        IsOn = true;
        var player = Object.FindObjectOfType<StudioPlayerBehaviour>();
        // A negative bottom offset extends the overlay down by the visual instruments height, so
        // it covers that strip too.
        GetComponent<RectTransform>().offsetMin = new Vector2(0f, -player.VisualInstrumentsManager.GetVisualInstrumentHeight());
        GetComponent<UnityEngine.UI.RawImage>().enabled = true;
        CreatingTextAnnotation = isTextAnnotation;
        if (CreatingTextAnnotation)
        {
            // The bottom panel blocker is used only while placing text annotations, matching
            // EndCreating, which turns the same blocker off.
            if (StudioInitializerBehaviour.PPagingOn)
            {
                AnnotationsManager.PScroller.BottomPanelBlocker.SetActive(true);
            }
            else
            {
                StudioMenu.ScrollModeBottomPanelBlocker.SetActive(true);
            }
        }
    }
    public void EndCreating()
    {
        if (CreatingTextAnnotation)
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                AnnotationsManager.PScroller.BottomPanelBlocker.SetActive(false);
            }
            else
            {
                StudioMenu.ScrollModeBottomPanelBlocker.SetActive(false);
            }
        }
        IsOn = false;
        // Commits any text annotation still being edited before hiding the overlay;
        // OnSaveButtonClick discards it if its text is empty.
        OnSaveButtonClick();
        GetComponent<UnityEngine.UI.RawImage>().enabled = false;
    }
    /// <summary>
    /// Forwards one pointer event to PScroller: 0 is down, 1 is drag, 2 is up. Up waits one frame,
    /// then clears PinchZoomOn only if no touch or mouse button remains.
    /// </summary>
    IEnumerator SendEventToPScrollerCoroutine(int myEvent)
    {
        if (myEvent == 0)
        {
            AnnotationsManager.StudioInitializer.StudioPlayer.PScroller.OnPointerDown();
        }
        else if (myEvent == 1)
        {
            AnnotationsManager.StudioInitializer.StudioPlayer.PScroller.OnDrag();
        }
        else if (myEvent == 2)
        {
            yield return null;
            AnnotationsManager.StudioInitializer.StudioPlayer.PScroller.OnPointerUp();
            if (GetTouchCount() == 0)
            {
                PinchZoomOn = false;
            }
        }
    }
    IEnumerator CheckPinchZoomEndCoroutine()
    {
        // Touches are counted one frame after pointer up rather than during the event itself.
        yield return null;
        if (GetTouchCount() == 0)
        {
            PinchZoomOn = false;
        }
    }
    public void OnPointerDown()
    {
        // During a pinch, pointer downs reach PScroller in paged mode and are otherwise ignored.
        if (PinchZoomOn)
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                StartCoroutine(SendEventToPScrollerCoroutine(0));
            }
            return;
        }
        // For a single touch in comment box mode, candidates come from the current page in paged
        // mode, or from every non-null current comment box in scroll mode.
        if (GetTouchCount() == 1 && !CreatingTextAnnotation)
        {
            List<CommentBoxBehaviour> cbbsAtThisTouch = new List<CommentBoxBehaviour>();
            if (StudioInitializerBehaviour.PPagingOn)
            {                
                foreach (CommentBoxBehaviour cbb in AnnotationsManager.PScroller.CurPage.CommentBoxesInside)
                {
                    cbbsAtThisTouch.Add(cbb);
                }
            }
            else
            {
                for (int i = 0; i < AnnotationsManager.currentCommentBoxBehaviours.Count; i++)
                {
                    if (AnnotationsManager.currentCommentBoxBehaviours[i] != null)
                    {
                        cbbsAtThisTouch.Add(AnnotationsManager.currentCommentBoxBehaviours[i]);
                    }
                }
            }
            if (cbbsAtThisTouch.Count > 0)
            {
                CommentBoxBehaviour cbb0 = cbbsAtThisTouch[0];
                 // Getting touch (or mouse only in editor) coordinates on the GetComponent<RectTransform>() of the CommentBox
                 Vector2 localTouchpadPosition;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(cbb0.GetComponent<RectTransform>(), Input.mousePosition, ScoresCamera, out localTouchpadPosition);
                RectTransform cbbRectTransform = cbb0.GetComponent<RectTransform>();
                // A box counts as hit when the local point lies within its size widened by 10
                // units on every side, with strict bounds; a 200 by 100 box accepts x between -10
                // and 210 and y between -10 and 110.
                if (localTouchpadPosition.x > -10 && localTouchpadPosition.x < cbbRectTransform.sizeDelta.x + 10
                        && localTouchpadPosition.y > -10 && localTouchpadPosition.y < cbbRectTransform.sizeDelta.y + 10)
                {
                    CommentBoxForEvents = cbb0;
                    CommentBoxForEvents.OnPointerDown();
                }
                else
                {
                    for (int i = 1; i < cbbsAtThisTouch.Count; i++)
                    {
                        // Moves the point into box i's frame by subtracting the anchored position
                        // difference between box i and the first box, with no second screen
                        // conversion. The first box containing the shifted point wins.
                        Vector2 otherCBBLocalTouchpadPosition = localTouchpadPosition - (cbbsAtThisTouch[i].GetComponent<RectTransform>().anchoredPosition - cbbRectTransform.anchoredPosition);
                        if (otherCBBLocalTouchpadPosition.x > -10 && otherCBBLocalTouchpadPosition.x < cbbsAtThisTouch[i].GetComponent<RectTransform>().sizeDelta.x + 10
                            && otherCBBLocalTouchpadPosition.y > -10 && otherCBBLocalTouchpadPosition.y < cbbsAtThisTouch[i].GetComponent<RectTransform>().sizeDelta.y + 10)
                        {
                            CommentBoxForEvents = cbbsAtThisTouch[i];
                            CommentBoxForEvents.OnPointerDown();
                            break;
                        }
                    }
                }
                // Returns whether or not any box was hit, so the touch never goes on to create
                // anything.
                return;
            }
        }
        // A second finger ends any comment box drag by sending it pointer up, switches to pinch
        // mode and discards an unsaved text annotation editor.
        if (GetTouchCount() > 1)
        {
            if (CommentBoxForEvents != null)
            {
                CommentBoxForEvents.OnPointerUp();
                CommentBoxForEvents = null;
            }
            PinchZoomOn = true;
            if (currentTAC != null)
            {
                OnCancelButtonClick();
            }
            if (StudioInitializerBehaviour.PPagingOn)
            {
                StartCoroutine(SendEventToPScrollerCoroutine(0));
            }
            return;
        }
    }
    public void OnDrag()
    {
        if (PinchZoomOn)
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                StartCoroutine(SendEventToPScrollerCoroutine(1));
            }
            return;
        }
        // Drag reaches a comment box only if that box took the pointer down.
        if (CommentBoxForEvents != null)
        {
            CommentBoxForEvents.OnDrag();
        }
    }
    public void OnPointerUp()
    {
        // A comment box gesture takes priority. Otherwise, with the overlay on, pointer up either
        // finishes a pinch or places a new text annotation.
        if (CommentBoxForEvents != null)
        {
            CommentBoxForEvents.OnPointerUp();
            CommentBoxForEvents = null;
        }
        else if (IsOn)
        {
            if (PinchZoomOn)
            {
                if (StudioInitializerBehaviour.PPagingOn)
                {
                    StartCoroutine(SendEventToPScrollerCoroutine(2));
                }
                else
                {
                    StartCoroutine(CheckPinchZoomEndCoroutine());
                }
            }
            else if (CreatingTextAnnotation)
            {
                CreateTextAnnotationCreation();
            }
        }
    }
    public bool CreateCommentBox()
    {
        CommentBoxPanel.ResetFontsToDefault();
        if (!StudioInitializerBehaviour.PPagingOn)
        {
            Vector2 cBlocalRectPos;
            float curScoresContainerScale = ScoresContainer.localScale.x;
            // The default spot is one seventh of screen width divided by the container's x scale,
            // and half the screen height on phone or 2.7/4 of it otherwise. That point is then
            // converted into ScoresContainer local space; on a 1400-wide screen at scale 2, x is
            // 100.
            Vector2 cBscreenPos = new Vector2(Screen.width / 7f / curScoresContainerScale, SETTINGS.PhoneMode ? Screen.height / 2f : Screen.height * 2.7f / 4f);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ScoresContainer, cBscreenPos, ScoresCamera, out cBlocalRectPos);

            CommentBox cb = new CommentBox(cBlocalRectPos, 
                                            AnnotationsManager.GetNewCommentBoxNumericTitle(), "", "",
                                            CommentBoxPanel.GetDescriptionFS(), CommentBoxPanel.GetDescriptionColor(),
                                            CommentBoxPanel.GetTitleFS(), CommentBoxPanel.GetTitleColor(),
                                            CommentBoxBehaviour.DefaultWidth, false);
            // The index is read before the add here, while the paged branch reads Count - 1 after
            // the add.
            AnnotationsManager.CommentBoxIndexToOpen = AnnotationsManager.currentCommentBoxes.Count;
            AnnotationsManager.AddNewCommentBoxToSheet(cb);
            // Records the creation in StudioMenu's action list, passing the box in the comment box
            // slot.
            BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Create, null, null, null, cb, Vector2.zero));
        }
        else
        {
            float offsetFromTop = 0f;
            // Sums the heights of pages from the last index down to just past the current page,
            // then adds seven eighths of the current page's height. With three pages of 1000 and
            // current page 0 this gives 2000 + 875 = 2875. The box x is an eighth of
            // SCORE_IMAGE_WIDTH, and its y is that offset minus half the prefab's height.
            for (int i = AnnotationsManager.PScroller.PageContainerUnscaledHeight.Count - 1; i > AnnotationsManager.PScroller.CurPage.PageId; i--)
            {
                offsetFromTop += AnnotationsManager.PScroller.PageContainerUnscaledHeight[i];
            }
            offsetFromTop += (AnnotationsManager.PScroller.PageContainerUnscaledHeight[AnnotationsManager.PScroller.CurPage.PageId] / 8f) * 7f;
            var cb = new CommentBox(
                    new Vector2(SETTINGS.SCORE_IMAGE_WIDTH / 8f, offsetFromTop - CommentBoxPrefab.GetComponent<RectTransform>().sizeDelta.y / 2f),
                    AnnotationsManager.GetNewCommentBoxNumericTitle(),
                    "",
                    "",
                    CommentBoxPanel.GetDescriptionFS(), CommentBoxPanel.GetDescriptionColor(),
                    CommentBoxPanel.GetTitleFS(), CommentBoxPanel.GetTitleColor(),
                    CommentBoxBehaviour.DefaultWidth, false);
            AnnotationsManager.AddNewCommentBoxToSheet(cb);
            AnnotationsManager.CommentBoxIndexToOpen = AnnotationsManager.currentCommentBoxes.Count - 1;
            // Refreshes the current page so the new box appears on it.
            AnnotationsManager.PScroller.CurPage.UpdatePageAnnotations();
            BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Create, null, null, null, cb, Vector2.zero));
        }

        // Reports the Add Note press to analytics along with the score and song ids.
        MixPanelManagerBehaviour mixpanelmanager = Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
        string eventName = MixPanelEvents.ScoreButton;
        Dictionary<string, string> propeties = new Dictionary<string, string>();
        propeties.Add("Button Name", "Add Note");
        propeties.Add("Score Id", Melvotra.Framework.PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString());
        propeties.Add("Song Id", Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString());
        mixpanelmanager.TrackEvent(eventName, propeties);

        // comment box created successfully
        return true;
    }
    public void CreateTextAnnotationCreation()
    {
        // Only one editor can exist at a time, so a pointer up while one is open does nothing.
        if (currentTAC != null)
        {
            return;
        }
        if (StudioInitializerBehaviour.PPagingOn)
        {            
            Vector2 cMclickPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(AnnotationsManager.PScroller.CurPage.ScalableContainer, (Vector2)Input.mousePosition, ScoresCamera, out cMclickPos);
            // In paged mode, a click outside the current page's centered container
            // (SCORE_IMAGE_WIDTH wide, sizeDelta.y tall) blinks the active zone and creates
            // nothing.
            if (!(cMclickPos.x > -SETTINGS.SCORE_IMAGE_WIDTH / 2 && cMclickPos.x < SETTINGS.SCORE_IMAGE_WIDTH / 2
                && cMclickPos.y > -AnnotationsManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2 && cMclickPos.y < AnnotationsManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2))
            {
                AnnotationsManager.PScroller.GetComponent<ImageBlinkerBehaviour>().BlickActiveZone();
                return;
            }
        }

        currentTAC = Instantiate<TextAnnotationCreationBehaviour>(TextAnnotationCreationPrefab);
        RectTransform rt = currentTAC.GetComponent<RectTransform>();
        rt.SetParent(GetComponent<RectTransform>());

            // The editor's scale follows the score zoom: ScoresContainer's x scale, or the current
            // page's ContainerScale in paged mode.
            float scale = ScoresContainer.localScale.x;
            if (StudioInitializerBehaviour.PPagingOn)
            {
                scale = AnnotationsManager.PScroller.CurPage.ContainerScale;
                currentTAC.ScoresCamera = ScoresCamera;
                currentTAC.PScroller = AnnotationsManager.PScroller;
            }
        rt.localScale = Vector3.one * scale;
        // Places the editor at the mouse in GetMouse units. The vertical value is clamped between
        // 100 and overlay height minus 140, and the horizontal one keeps the editor's right edge
        // inside the overlay. curX holds the vertical value and curY the horizontal one.
        float curX = Mathf.Max(100, Mathf.Min(GetMouse().y, GetComponent<RectTransform>().rect.size.y - 140));
        float curY = Mathf.Min(GetMouse().x, GetComponent<RectTransform>().rect.size.x - rt.sizeDelta.x);
        rt.anchoredPosition = new Vector2(curY, curX);
        if (StudioInitializerBehaviour.PPagingOn)
        {
            // Re-anchors to the top-left corner while restoring the world position, so the editor
            // stays where it is but its anchoredPosition is now measured from that corner.
            Vector3 prevPos = currentTAC.GetComponent<RectTransform>().position;

            currentTAC.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
            currentTAC.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);

            currentTAC.GetComponent<RectTransform>().position = prevPos;
        }
        currentTAC.Creator = this;
        // Applies the current font size, colour and overlay size to the new editor.
        OnTextDataChanged();
        // Selecting and clicking the input field makes it ready to take typing at once.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(currentTAC.MyInputField.gameObject);
        currentTAC.MyInputField.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
    }

    public void OnCancelButtonClick()
    {
        if (currentTAC == null)
        {
            return;
        }
        Destroy(currentTAC.gameObject);
        currentTAC = null;
    }

    public void OnSaveButtonClick()
    {
        if (currentTAC == null)
        {
            return;
        }
        // Saving empty text discards the editor instead of storing an empty annotation.
        if (string.IsNullOrEmpty(currentTAC.MyVisibleText.text))
        {
            OnCancelButtonClick();
            return;
        }

        if (!StudioInitializerBehaviour.PPagingOn)
        {
            // SetParent keeps the world position, so the anchoredPosition read next is already in
            // ScoresContainer's space.
            currentTAC.GetComponent<RectTransform>().SetParent(ScoresContainer);
            TextAnnotation ta = new TextAnnotation(currentTAC.MyVisibleText.text, 
                                                   currentTAC.GetComponent<RectTransform>().anchoredPosition,
                                                   currentTAC.MyVisibleText.fontSize,
                                                   currentTAC.MyVisibleText.color);
            AnnotationsManager.AddNewTextAnnotationToSheet(ta);
            BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Create, null, null, ta, null, Vector2.zero));
            // The annotation now lives as data in the sheet, so the editor object is destroyed.
            OnCancelButtonClick();
        }
        else
        {
            float offsetFromTop = 0f;
            // Unlike CreateCommentBox, this sum includes the current page. With three pages of
            // 1000 and current page 1 it gives 2000, which is added to the editor's y in the page
            // container's space.
            for (int i = AnnotationsManager.PScroller.PageContainerUnscaledHeight.Count - 1; i >= AnnotationsManager.PScroller.CurPage.PageId; i--)
            {
                offsetFromTop += AnnotationsManager.PScroller.PageContainerUnscaledHeight[i];
            }            
            
            currentTAC.GetComponent<RectTransform>().SetParent(AnnotationsManager.PScroller.CurPage.ScalableContainer);

            Vector2 touchPos = new Vector2(currentTAC.GetComponent<RectTransform>().anchoredPosition.x,
                                           currentTAC.GetComponent<RectTransform>().anchoredPosition.y + offsetFromTop);
            TextAnnotation ta = new TextAnnotation(currentTAC.MyVisibleText.text,
                                                   touchPos,
                                                   currentTAC.MyVisibleText.fontSize,
                                                   currentTAC.MyVisibleText.color);
            AnnotationsManager.AddNewTextAnnotationToSheet(ta);
            AnnotationsManager.PScroller.CurPage.UpdatePageAnnotations();

            BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Create, null, null, ta, null, Vector2.zero));

            OnCancelButtonClick();
        }
    }

    public void OnTextDataChanged()
    {
        if (currentTAC != null)
        {
            // Passes the overlay's width and height along with StudioMenu's current font size and
            // colour.
            currentTAC.SetInfo(StudioMenu.GetTextFontSize(), StudioMenu.GetTextColor(), GetComponent<RectTransform>().rect.size.x, GetComponent<RectTransform>().rect.size.y);
        }
    }

    Vector2 GetMouse()
    {
        // Maps mouse pixels to a space CAMERA_SCREEN_WIDTH units wide, with its height scaled by
        // the screen aspect. On a 2000x1000 screen with width 1000, the mouse at (1000, 500) maps
        // to (500, 250).
        return new Vector2(
            Input.mousePosition.x / Screen.width * SETTINGS.CAMERA_SCREEN_WIDTH,
            Input.mousePosition.y / Screen.height * (SETTINGS.CAMERA_SCREEN_WIDTH * Screen.height / Screen.width)
            );
    }

    int GetTouchCount()
    {
        // Real touches take priority; otherwise a held left mouse button counts as one touch, so
        // mouse and touch follow the same paths.
        if (Input.touchCount > 0)
        {
            return Input.touchCount;
        }
        if (Input.GetMouseButton(0)) 
        {
            return 1;
        }
        return 0;
    }
}
