/*
 * Shows one numbered note placed over a score, with a details panel for its title and description.
 * The annotations manager calls SetData to fill the note, and each user edit, move, resize or
 * close is reported back to the manager through UpdateCommentBoxData, UpdateCommentBoxPosition or
 * RemoveCommentBoxFromSheet. Moves and deletes are also recorded as actions on the studio menu.
 * Pointer handling separates a tap, which opens or closes the panel, from a drag, which moves the
 * note. The static EditableCommentBoxes list, shared by all notes, holds the notes whose panel is
 * open.
 */
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;


public class CommentBoxBehaviour : MonoBehaviour
{
    /// <summary>
    /// Receives every data, position and removal update from this note; SetData itself reads the
    /// editable state from the singleton instance instead.
    /// </summary>
    public AnnotationsManagerBehaviour AnnotationManager;
    public Camera ScoresCamera;
    public bool IsOpen;
    public bool IsEditable;
    public GameObject Details;
    public RectTransform DetailsRect;
    public Text NumericTitle;
    public RawImage NumericTitleBorder;
    public InputField Title;
    public Text TitleText;
    public Text TitlePlaceholder;
    public InputField Description;
    public Text DescriptionText;
    public Text DescriptionPlaceholder;
    public Text EditDate;
    public bool NeedHighlight;
    public GameObject EditPanelButton;

    public HorizontalResizerBehaviour Resizer;
    public RectTransform ResizerRect;

    /// <summary>
    /// Notes are added in OpenDetails and removed in CloseDetails and OnDelete, so the list tracks
    /// open panels across all instances.
    /// </summary>
    public static List<CommentBoxBehaviour> EditableCommentBoxes = new List<CommentBoxBehaviour>();

    /// <summary>
    /// Bounds used by ResizeBy; the default width equals the minimum.
    /// </summary>
    public static int MinWidth = 498;
    public static int DefaultWidth = 498;
    public static int MaxWidth = 768;

    /// <summary>
    /// Added to every dragged position so the note sits offset from the finger or pointer.
    /// </summary>
    private Vector2 TouchOffset;
    public CanvasScaler MainCanvasScaler;

    public GameObject MiddleDivider;

    public GameObject CloseBackgroundButton;

    public ContentSizeFitter DescriptionCSF;
    public RectTransform Content;
    public RectTransform DescriptionRect;

    /// <summary>
    /// True only inside SetData, so that filling the fields from stored data is not pushed back to
    /// the manager as a user edit.
    /// </summary>
    private bool IgnoreTextChange;

    private void Awake()
    {
        TouchOffset = SETTINGS.ANNOTATION_DRAG_OFFSET;
    }

    /// <summary>
    /// Fills the note from stored values and always leaves the panel closed; font setters run with
    /// IgnoreTextChange set, so they do not call UpdateCommentBoxData.
    /// </summary>
    public void SetData(int numericTitle, string title, string description, int fontSize, Color textColor, int titleFontSize, Color titleFontColor, float width, bool needHighlight, string editDate)
    {
        NumericTitle.text = numericTitle.ToString();
        NeedHighlight = needHighlight;
        NumericTitle.color = NeedHighlight ? SETTINGS.MelvotraPink : SETTINGS.LightGrey;
        NumericTitleBorder.color = NeedHighlight ? SETTINGS.MelvotraPink : SETTINGS.LightGrey;

        IgnoreTextChange = true;

        Title.text = title;
        // Each "|||" in the stored description becomes a line break for display.
        Description.text = description.Replace("|||", Environment.NewLine);
        EditDate.text = editDate;
        IsEditable = SingletonMonoBehavior<AnnotationsManagerBehaviour>.Instance.CurrentCommentBoxEditableState;

        Details.SetActive(false);
        CloseBackgroundButton.SetActive(false);

        DetailsRect.sizeDelta = new Vector2(width, DetailsRect.sizeDelta.y);

        SetDescriptionFontData(fontSize, textColor);
        SetTitleFontData(titleFontSize, titleFontColor);
        IgnoreTextChange = false;

        // MaxPhoneYOffset starts at -1000 as a marker, so the panel's starting y and the resizer's
        // y are captured only on the first SetData in phone mode and later used as limits by
        // UpdateDetailsPlacement.
        if (SETTINGS.PhoneMode && MaxPhoneYOffset == -1000)
        {
            MaxPhoneYOffset = DetailsRect.anchoredPosition.y;
            PhoneResizerYPos = ResizerRect.anchoredPosition.y;
        }

        SetPlayMode(SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying);
    }

    public void SetTitleFontData(int textFontSize, Color c)
    {
        TitleText.resizeTextMaxSize = textFontSize;
        TitlePlaceholder.resizeTextMaxSize = textFontSize;

        TitleText.color = c;
        if (!IgnoreTextChange) AnnotationManager.UpdateCommentBoxData(this);
    }

    public void SetDescriptionFontData(int textFontSize, Color c)
    {
        DescriptionText.fontSize = textFontSize;
        DescriptionPlaceholder.fontSize = textFontSize;

        DescriptionText.color = c;

        // Font size changes the description height, so the content height is refreshed over two
        // frames.
        StartCoroutine(UpdateContentSizeCoroutine());

        if (!IgnoreTextChange) AnnotationManager.UpdateCommentBoxData(this);
    }

    private bool isPointerDown = false;
    private bool isDragging = false;

    private Vector3 mousePositionOnStartDrag;
    private Vector3 localPositionOnStartDrag;
    private Vector2 anchoredPositionOnStartDrag;

    /// <summary>
    /// Saves the pointer and both position forms at press time; OnDrag measures every move from
    /// these values, not from the previous frame.
    /// </summary>
    public void OnPointerDown()
    {
        if (StudioMenuBehaviour.EraseModeOn)
        {
            OnPointerEnter();
            return;
        }
        isPointerDown = true;
        isDragging = false;

        mousePositionOnStartDrag = Input.mousePosition;
        localPositionOnStartDrag = GetComponent<RectTransform>().localPosition;
        anchoredPositionOnStartDrag = GetComponent<RectTransform>().anchoredPosition;
    }

    /// <summary>
    /// In erase mode a drag across the note deletes it, as long as the left button is held (see
    /// OnPointerEnter).
    /// </summary>
    public void OnDrag()
    {
        if (StudioMenuBehaviour.EraseModeOn)
        {
            OnPointerEnter();
            isPointerDown = false;
            isDragging = false;
            return;
        }

        // Runs once, on the first drag event of an editable note, to record the position from
        // before the move as a Move action.
        if (!isDragging && IsEditable)
        {
            if (StudioInitializerBehaviour.PPagingOn)
            {
                float offset = 0;
                // With paging on, the recorded y adds the heights of every page from the last down
                // to the current one. Example: heights [1000, 1200, 900] and current PageId 1 give
                // offset 900 + 1200 = 2100.
                for (int i = AnnotationManager.PScroller.PageContainerUnscaledHeight.Count - 1; i >= AnnotationManager.PScroller.CurPage.PageId; i--)
                {
                    offset += AnnotationManager.PScroller.PageContainerUnscaledHeight[i];
                }
                BasicObjects.Instance.StudioMenu.AddAction(new Melvotra.Model.Studio.APAction(Melvotra.Model.Studio.AP_ACTION_TYPE.Move, null, null, null, AnnotationManager.GetCommentBoxByBehaviour(this), new Vector2(GetComponent<RectTransform>().anchoredPosition.x, GetComponent<RectTransform>().anchoredPosition.y + offset)));
            }
            else BasicObjects.Instance.StudioMenu.AddAction(new Melvotra.Model.Studio.APAction(Melvotra.Model.Studio.AP_ACTION_TYPE.Move, null, null, null, AnnotationManager.GetCommentBoxByBehaviour(this), localPositionOnStartDrag));
        }
        // Set even for read-only notes, so that OnPointerUp treats the gesture as a drag and does
        // not toggle the panel.
        isDragging = true;
        if (!IsEditable)
        {
            return;
        }

        Vector3 posOffset = Input.mousePosition - mousePositionOnStartDrag;

        float w = GetComponent<RectTransform>().rect.width / 2;
        float h = GetComponent<RectTransform>().rect.height / 2;

        // Turns screen pixels into canvas units; dividing by the parent's scale then gives
        // parent-local units. Example: reference width 2048 on a 1024-pixel screen gives 2, so a
        // 50-pixel move at scale 1 moves the note 100 units.
        float canvasRatio = MainCanvasScaler.referenceResolution.x / Screen.width;

        if (StudioInitializerBehaviour.PPagingOn)
        {
            // Paged layout uses a top anchor, so y runs negative: x is kept in [w,
            // SCORE_IMAGE_WIDTH - w] and y in [-(parent height) + h, -h], keeping the whole note
            // on the page.
            Vector2 newPos = new Vector2(
                        Mathf.Clamp(anchoredPositionOnStartDrag.x + posOffset.x / transform.parent.GetComponent<RectTransform>().localScale.x * canvasRatio + TouchOffset.x, w, SETTINGS.SCORE_IMAGE_WIDTH - w),
                        Mathf.Clamp(anchoredPositionOnStartDrag.y + posOffset.y / transform.parent.GetComponent<RectTransform>().localScale.y * canvasRatio + TouchOffset.y, -transform.parent.GetComponent<RectTransform>().sizeDelta.y + h, -h)
                        );
            GetComponent<RectTransform>().anchoredPosition = newPos;
        }
        else
        {
            // Without paging, the upper limits subtract three half-sizes. Example: a note 60 wide
            // (w = 30) in a 1000-wide parent keeps x in [30, 910].
            Vector3 newPos = new Vector3(
                        Mathf.Clamp(localPositionOnStartDrag.x + posOffset.x / transform.parent.GetComponent<RectTransform>().localScale.x * canvasRatio + TouchOffset.x, w, transform.parent.GetComponent<RectTransform>().rect.width - (w * 3)),
                        Mathf.Clamp(localPositionOnStartDrag.y + posOffset.y / transform.parent.GetComponent<RectTransform>().localScale.y * canvasRatio + TouchOffset.y, h, transform.parent.GetComponent<RectTransform>().rect.height - (h * 3)),
                        localPositionOnStartDrag.z
                        );
            GetComponent<RectTransform>().localPosition = newPos;
        }
    }

    /// <summary>
    /// A press with no drag toggles the panel; after a drag the new position is saved and an open
    /// panel is placed again for the note's new spot.
    /// </summary>
    public void OnPointerUp()
    {
        if (isPointerDown)
        {
            if (!isDragging)
            {
                // The pending-open index is cleared first, so the manager does not reopen a note
                // the user just closed.
                if (IsOpen) { AnnotationManager.CommentBoxIndexToOpen = -1; CloseDetails(); }
                else OpenDetails();
            }
            else
            {
                AnnotationManager.UpdateCommentBoxPosition(this);
                if (IsOpen)
                    UpdateDetailsPlacement();
            }
        }
        isPointerDown = false;
        isDragging = false;
    }

    public void OnPointerEnter()
    {
        if (StudioMenuBehaviour.EraseModeOn && Input.GetMouseButton(0))
        {
            OnDelete();
        }
    }

    /// <summary>
    /// Records the note as a Delete action with position zero, then takes it out of the open-panel
    /// list, the current page's list and the sheet, in that order.
    /// </summary>
    public void OnDelete()
    {
        BasicObjects.Instance.StudioMenu.AddAction(new Melvotra.Model.Studio.APAction(Melvotra.Model.Studio.AP_ACTION_TYPE.Delete, null, null, null, new CommentBox(AnnotationManager.GetCommentBoxByBehaviour(this)), Vector2.zero));

        if(EditableCommentBoxes.Contains(this))
            EditableCommentBoxes.Remove(this);

        if (StudioInitializerBehaviour.PPagingOn && AnnotationManager.PScroller.CurPage.CommentBoxesInside.Contains(this))
        {
            AnnotationManager.PScroller.CurPage.CommentBoxesInside.Remove(this);
        }

        AnnotationManager.RemoveCommentBoxFromSheet(this);

        if (StudioMenuBehaviour.EraseModeOn)
        {
            // In erase mode the comment box panel's font holders are placed again after the
            // removal.
            AnnotationManager.StudioMenu.CommentBoxPanel.GetComponent<CommentBoxPanelBehaviour>().UpdateFontHoldersPlacement();
        }
    }

    #region Details Actions
    /// <summary>
    /// Editability decides which controls appear: editable notes show the divider, the resizer and
    /// active input fields, while read-only notes show the edit date and the edit-panel button.
    /// </summary>
    public void OpenDetails()
    {
        Debug.Log("CommentBoxBehaviour OpenDetails");

        IsOpen = true;

        EditableCommentBoxes.Add(this);

        Details.SetActive(true);
        CloseBackgroundButton.SetActive(true);
        MiddleDivider.SetActive(IsEditable);

        EditDate.gameObject.SetActive(!IsEditable);

        Title.interactable = IsEditable;
        Description.interactable = IsEditable;

        Resizer.gameObject.SetActive(IsEditable);
        EditPanelButton.SetActive(!IsEditable);

        // For a read-only note an empty field would still show its placeholder, so the placeholder
        // is made fully transparent; CloseDetails brings it back to half opacity.
        if (String.IsNullOrEmpty(Description.text) && !IsEditable)
            DescriptionPlaceholder.color = new Color(DescriptionPlaceholder.color.r, DescriptionPlaceholder.color.g, DescriptionPlaceholder.color.b, 0);
        if (String.IsNullOrEmpty(Title.text) && !IsEditable)
            TitlePlaceholder.color = new Color(TitlePlaceholder.color.r, TitlePlaceholder.color.g, TitlePlaceholder.color.b, 0);

        StartCoroutine(SafeSetAsLastSyblingCoroutine());

        FocusOnTitle();
        UpdateDetailsPlacement();
    }

    /// <summary>
    /// Brings the note to the front now and again six frames later, so it ends on top even if
    /// sibling order changes in between; the second call is skipped if the panel has been closed by
    /// then.
    /// </summary>
    IEnumerator SafeSetAsLastSyblingCoroutine()
    {
        GetComponent<RectTransform>().SetAsLastSibling();
        
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        if (IsOpen)
            GetComponent<RectTransform>().SetAsLastSibling();
    }

    /// <summary>
    /// Puts the panel on the side of the note that faces the middle of the view, then refreshes the
    /// content height.
    /// </summary>
    void UpdateDetailsPlacement()
    {
        if (SETTINGS.PhoneMode)
        {
            float scoreHeight = AnnotationManager.ScoresScroller.rect.height;
            float canvasHeight = AnnotationManager.ScoresScroller.transform.parent.GetComponent<RectTransform>().rect.height;
            Vector2 commentBoxPosition;
            RectTransform detailsPanelRT = GetComponent<RectTransform>();
            // Phone mode converts a fixed screen height (Screen.height / 2.2, scaled by the
            // score-to-canvas height ratio) into the note's local space and uses its y, kept
            // within ±MaxPhoneYOffset.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(detailsPanelRT, new Vector2(0, Screen.height / 2.2f / canvasHeight * scoreHeight), ScoresCamera, out commentBoxPosition);

            float xSign = (detailsPanelRT.localPosition.x >= SETTINGS.SCORE_IMAGE_WIDTH / 2f) ? -1 : 1;
            // The x offset is half the panel width plus 11. Example: width 498 gives 260, negated
            // when the note is on the right half of the score image.
            DetailsRect.anchoredPosition = new Vector2(Mathf.Abs(DetailsRect.sizeDelta.x / 2 + 11) * xSign, Mathf.Clamp(commentBoxPosition.y, -MaxPhoneYOffset, MaxPhoneYOffset));
            ResizerRect.anchoredPosition = new Vector2(ResizerRect.anchoredPosition.x, PhoneResizerYPos);
            // When the panel opens to the left and sits close to the note vertically, the resizer
            // is moved by a sixth of the panel height, up or down to match the side of the offset.
            if (xSign < 0 && Mathf.Abs(commentBoxPosition.y) < detailsPanelRT.sizeDelta.y * 1.2f)
            {
                if (commentBoxPosition.y > 0)
                    ResizerRect.anchoredPosition = new Vector2(ResizerRect.anchoredPosition.x, PhoneResizerYPos + (DetailsRect.sizeDelta.y / 6f));
                else
                    ResizerRect.anchoredPosition = new Vector2(ResizerRect.anchoredPosition.x, PhoneResizerYPos - (DetailsRect.sizeDelta.y / 6f));
            }

            Debug.Log("DetailsRect.anchoredPosition.y = " + DetailsRect.anchoredPosition.y);
        }
        else
        {
            float xSign = 1, ySign = 1;
            if (StudioInitializerBehaviour.PPagingOn)
            {
                // With paging, the signs come from the note's local position: x ≥ 0 puts the panel
                // on the left, and a y at or above minus the note's height puts it below.
                xSign = (transform.GetComponent<RectTransform>().localPosition.x >= 0) ? -1 : 1;
                ySign = (transform.GetComponent<RectTransform>().localPosition.y >= -GetComponent<RectTransform>().sizeDelta.y) ? -1 : 1;
            }
            else
            {
                float scoreHeight = AnnotationManager.ScoresScroller.rect.height;
                float canvasHeight = AnnotationManager.ScoresScroller.transform.parent.GetComponent<RectTransform>().rect.height;

                Vector3 pos = ScoresCamera.WorldToScreenPoint(transform.position);

                xSign = (pos.x >= ScoresCamera.pixelWidth / 2f) ? -1 : 1;
                // Without paging, the note's screen position is compared with the camera centre.
                // The vertical centre is scaled by score height over canvas height, because the
                // scroller is not as tall as the canvas.
                ySign = (pos.y >= ScoresCamera.pixelHeight / 2f / canvasHeight * scoreHeight) ? -1 : 1;
            }

            DetailsRect.anchoredPosition = new Vector2(Mathf.Abs(DetailsRect.sizeDelta.x / 2 + 11) * xSign, Mathf.Abs(DetailsRect.anchoredPosition.y) * ySign);
        }

        StartCoroutine(UpdateContentSizeCoroutine());
    }

    /// <summary>
    /// Copies the description height to the content now and again one frame later, because the
    /// layout fitter may only resize the description after this frame's layout pass.
    /// </summary>
    IEnumerator UpdateContentSizeCoroutine()
    {
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, DescriptionRect.sizeDelta.y);
        yield return null;
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, DescriptionRect.sizeDelta.y);
    }

    /// <summary>
    /// Runs only when both the player and the manager are found. In studio menu state 0 it acts
    /// only if the edit-sheet button is active: it lowers a raised main panel, starts annotation
    /// editing and selects menu 6. In other states it selects menu 6 directly.
    /// </summary>
    public void OpenAnnotationsPanel()
    {
        StudioPlayerBehaviour player = FindObjectOfType<StudioPlayerBehaviour>();
        AnnotationsManagerBehaviour manager = FindObjectOfType<AnnotationsManagerBehaviour>();

        if (player != null && manager != null)
        { 
            if (player.StudioMenu.CurrentState == 0)
            {
                if (manager.EditAnnotationSheetButton.gameObject.activeSelf)
                {
                    if (player.StudioMainPanel.anchoredPosition.y > 1)
                    {
                        player.HideMainPanel(false, false);
                    }
                    manager.OnEditAnnotationButtonClick();
                    manager.StudioMenu.OnSelectMenu(6);
                }
            }
            else
            {
                manager.StudioMenu.OnSelectMenu(6);
            }
        }

        if (player != null && manager != null && manager.EditAnnotationSheetButton.gameObject.activeSelf)
        {
            if (player.StudioMainPanel.anchoredPosition.y > 1)
            {
                player.HideMainPanel(false, false);
            }
            manager.OnEditAnnotationButtonClick();
            manager.StudioMenu.OnSelectMenu(6);
        }
    }

    /// <summary>
    /// The shared EditingDescriptionNow flag is cleared even when the note is read-only;
    /// FocusOnDescription sets it the same way.
    /// </summary>
    public void FocusOnTitle()
    {
        if (IsEditable)
        {
            Title.Select();
            Title.ActivateInputField();
        }
        CommentBoxPanelBehaviour.EditingDescriptionNow = false;
    }

    public void FocusOnDescription()
    {
        if (IsEditable)
        {
            Description.Select();
            Description.ActivateInputField();
        }
        CommentBoxPanelBehaviour.EditingDescriptionNow = true;
    }

    public void OnDetailsCloseClick()
    {
        Debug.Log("OnDetailsCloseClick");

        AnnotationManager.CommentBoxIndexToOpen = -1;
        CloseDetails();
    }

    /// <summary>
    /// Returns false when the note was deleted because its title and description were both blank or
    /// whitespace; SetEditable relies on this so it does not reopen a deleted note.
    /// </summary>
    public bool CloseDetails()
    {
        Debug.Log("CommentBoxBehaviour CloseDetails");

        if (EditableCommentBoxes.Contains(this))
            EditableCommentBoxes.Remove(this);

        TitlePlaceholder.color = new Color(TitlePlaceholder.color.r, TitlePlaceholder.color.g, TitlePlaceholder.color.b, 0.5f);
        DescriptionPlaceholder.color = new Color(DescriptionPlaceholder.color.r, DescriptionPlaceholder.color.g, DescriptionPlaceholder.color.b, 0.5f);

        IsOpen = false;

        Details.SetActive(false);
        CloseBackgroundButton.SetActive(false);

        if (Title.text.Trim() == "" && Description.text.Trim() == "")
        {
            OnDelete();
            return false;
        }

        // On the first close of a highlighted note the highlight is dropped, the manager is
        // updated, and changes are saved at once if the studio menu is in state 0.
        if (NeedHighlight)
        {
            NeedHighlight = false;
            NumericTitle.color = NeedHighlight ? SETTINGS.MelvotraPink : SETTINGS.LightGrey;
            NumericTitleBorder.color = NeedHighlight ? SETTINGS.MelvotraPink : SETTINGS.LightGrey;
            AnnotationManager.UpdateCommentBoxData(this);

            StudioMenuBehaviour studioMenu = FindObjectOfType<StudioMenuBehaviour>();
            if (studioMenu != null && studioMenu.CurrentState == 0)
            {
                AnnotationManager.SaveAnnotationChanges();
            }
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Reopening rebuilds the panel's interactivity for the new mode. An open note that is empty is
    /// deleted by CloseDetails and is not reopened.
    /// </summary>
    public void SetEditable(bool isEditable)
    {
        IsEditable = isEditable;

        if (IsOpen)
        {
            if (CloseDetails())
                OpenDetails();
        }
    }

    #region Text data changed
    public void OnTitleIFChanged()
    {
        // Returns early while DescriptionCSF is unset; otherwise only user edits, not SetData,
        // reach the manager.
        if (DescriptionCSF == null) return;
        if (!IgnoreTextChange) AnnotationManager.UpdateCommentBoxData(this);
    }
    public void OnDescriptionIFChanged()
    {
        if (DescriptionCSF == null) return;          
        if (!IgnoreTextChange) AnnotationManager.UpdateCommentBoxData(this);
        // Forces the description to resize to the new text before its height is copied to the
        // content.
        DescriptionCSF.SetLayoutVertical();
        StartCoroutine(UpdateContentSizeCoroutine());
    }
    #endregion

    #region Resize
    /// <summary>
    /// Real touches count first; with no touches, a held left mouse button counts as one touch.
    /// </summary>
    int GetTouchCount()
    {
        if (Input.touchCount > 0)
        {
            return Input.touchCount;
        }
        else if (Input.GetMouseButton(0))
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Maps the mouse to a space CAMERA_SCREEN_WIDTH wide whose height follows the screen's aspect
    /// ratio. Example: with a width of 2000 on a 1920×1080 screen, (960, 540) becomes (1000,
    /// 562.5).
    /// </summary>
    Vector2 GetMouse()
    {
        return new Vector2(Input.mousePosition.x / Screen.width * SETTINGS.CAMERA_SCREEN_WIDTH, (Input.mousePosition.y / Screen.height) * ((SETTINGS.CAMERA_SCREEN_WIDTH * Screen.height) / Screen.width));
    }

    /// <summary>
    /// Moves the pivot to the left edge and shifts left by half the width, so the panel stays in
    /// place while ResizeBy grows it to the right only.
    /// </summary>
    public void ResizingStart()
    {
        DetailsRect.pivot = new Vector2(0f, 0.5f);
        DetailsRect.localPosition -= new Vector3(DetailsRect.sizeDelta.x / 2f, 0, 0);
    }

    public void ResizeBy(float localDelta)
    {
        // Clamped to [MinWidth, MaxWidth]. Example: 498 + 400 gives 768, and 498 - 50 stays 498.
        var width = Mathf.Max(Mathf.Min(MaxWidth, DetailsRect.sizeDelta.x + localDelta), MinWidth);
        DetailsRect.sizeDelta = new Vector2(width, DetailsRect.sizeDelta.y);
    }

    /// <summary>
    /// Undoes ResizingStart using the new width. Example: x 11 with width 600 returns to a centre
    /// pivot at x 311; the panel is then placed again and the width saved.
    /// </summary>
    public void ResizingEnd()
    {
        DetailsRect.pivot = new Vector2(0.5f, 0.5f);
        DetailsRect.localPosition += new Vector3(DetailsRect.sizeDelta.x / 2, 0, 0);        
        UpdateDetailsPlacement();
        AnnotationManager.UpdateCommentBoxData(this);
    }
    #endregion

    #region Play mode visual

    bool IsInPlayMode = false;
    /// <summary>
    /// -1000 marks "not yet captured" for the check in SetData.
    /// </summary>
    float MaxPhoneYOffset = -1000;
    public float PhoneResizerYPos;
    /// <summary>
    /// Play mode fades the number and its border to a third of full opacity, and leaving play mode
    /// restores full opacity.
    /// </summary>
    void SetPlayMode(bool IsPlaying)
    {
        IsInPlayMode = IsPlaying;
        Color c = GetComponent<RawImage>().color;
        c = new Color(c.r, c.g, c.b, IsInPlayMode ? 0.333f : 1);
        NumericTitle.color = new Color(NumericTitle.color.r, NumericTitle.color.g, NumericTitle.color.b, IsInPlayMode ? 0.333f : 1);
        NumericTitleBorder.color = new Color(NumericTitleBorder.color.r, NumericTitleBorder.color.g, NumericTitleBorder.color.b, IsInPlayMode ? 0.333f : 1);
    }

    void Update()
    {
        // Polls the player every frame and changes the fade only when its playing state differs
        // from the one last applied.
        if (IsInPlayMode != SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
        {
            SetPlayMode(SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying);
        }

        if (IsOpen)
        {
            if (Title.isFocused)
            {
                // Asks the frame-rate manager for rendering while a field has focus.
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                if (IsEditable == false) { Title.interactable = true; Title.interactable = false; }

                // Keeps the shared EditingDescriptionNow flag matched to whichever field has
                // focus, even if focus was gained by clicking rather than through the Focus
                // methods.
                if (CommentBoxPanelBehaviour.EditingDescriptionNow)
                {
                    CommentBoxPanelBehaviour.EditingDescriptionNow = false;
                }
            }
            else if (Description.isFocused)
            {
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

                if (CommentBoxPanelBehaviour.EditingDescriptionNow == false)
                {
                    CommentBoxPanelBehaviour.EditingDescriptionNow = true;
                }
            }
        }
    }
    #endregion
}
