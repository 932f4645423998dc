/*
 * Lets the user drag one loop bracket, the start or the end of a playback loop, across the score
 * and drop it on a measure boundary or a note. A pointer-down claims the shared static drag slot.
 * Each drag event moves the bracket, turns pages or sets an edge-scroll state that Update applies
 * every frame, and moves a highlighter to the current snap target. Pointer-up snaps the bracket to
 * that target and writes the loop start or end into the player, pulling the partner bracket along
 * when the two would cross. Paged and continuous layouts run separate branches throughout, chosen
 * by StudioInitializerBehaviour.PPagingOn.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LoopBracketBehaviour : MonoBehaviour {

    public Camera ScoresCamera;
    public StudioPlayerBehaviour StudioPlayer;
    public RectTransform AnotherBracket;
    public RectTransform Me;
    /// <summary>
    /// The bracket being dragged, shared by all instances; while it is set, pointer-downs on any
    /// other bracket are ignored.
    /// </summary>
    public static LoopBracketBehaviour DraggingLoopBorder;
    Vector3 LoopBracketPointerDownPos;
    /// <summary>
    /// Pointer position in the bracket's local space at pointer-down, with x negated for the open
    /// bracket; added to the bracket's position later to recover the pointer's place in the score.
    /// </summary>
    Vector2 LoopPosToMouseStartOffset;
    public bool IsOpenBracket = true;
    /// <summary>
    /// -1 means the bracket sits on the measure's start or end edge rather than on a note.
    /// </summary>
    public int MyVisualNoteId = -1;

    Vector2 MousePosOnStartDrag = Vector2.zero;
    float MinScrollSpeed = 1;
    float MaxScrollSpeed = 20;
    float ScrollMarginPercent = 0.1f;

    public PScrollerBehaviour PScroller;
    public int MyMeasureId;
    public int MyPageId;
    /// <summary>
    /// Page-flip state for paged mode: 0 means a flip may be triggered, 1 means a flip happened and
    /// waits for the pointer to move back inside the scroll margins.
    /// </summary>
    int PageSwitchState;
    /// <summary>
    /// Edge-scroll speed factor for the continuous layout: 0 is still, 0..1 scrolls one way near
    /// the bottom, 0..-1 the other way near the top.
    /// </summary>
    public float ScrollState;
    public PPageBehaviour IsInsidePage;
    /// <summary>
    /// Set when the bracket's page did not exist when it was positioned; Update or AddToPage
    /// positions it again later.
    /// </summary>
    public bool PositionNotSetAfterReset = false;
    /// <summary>
    /// Transform values cached by SetPos in paged mode so RemoveFromPage can restore them.
    /// </summary>
    Vector3 lastLocalScale=Vector3.one;
    Vector2 lastAnPos=Vector2.zero;
    Vector2 lastSizeDelta=Vector2.one;
    public RectTransform VisualHighlighter;
    float lastSelectetedNoteHighlightTime = 0;

    // Use this for initialization
    void Start() {
        Me = GetComponent<RectTransform>();

        // In phone mode the top speed becomes 20 / 1.25 = 16 and the edge band grows from 10% to
        // 15% of the height.
        if(SETTINGS.PhoneMode) {
            MaxScrollSpeed /= 1.25f;
            ScrollMarginPercent *= 1.5f;
        }
    }

    /// <summary>
    /// Packs the measure index into x and the visual note index into y.
    /// </summary>
    public Vector2 GetMeasureIdNoteId() {
        return new Vector2(MyMeasureId, MyVisualNoteId);
    }

    public void OnLoopBracketPointerDown() {

        // Only one bracket can be dragged at a time.
        if(DraggingLoopBorder != null) return;
        DraggingLoopBorder = this;

        SetTransparency(false);
        // Stops the bracket from catching raycasts during the drag, so pointer events reach what
        // lies under it.
        Me.GetComponent<CanvasGroup>().blocksRaycasts = false;

        LoopBracketPointerDownPos = Input.mousePosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Me, Input.mousePosition, ScoresCamera, out LoopPosToMouseStartOffset);
        // The open bracket is drawn mirrored (local x scale -1 in paged mode), so its offset is
        // flipped to match the other bracket.
        if(IsOpenBracket) LoopPosToMouseStartOffset = new Vector2(-LoopPosToMouseStartOffset.x, LoopPosToMouseStartOffset.y);

        if(StudioInitializerBehaviour.PPagingOn) {
            // In paged mode the bracket leaves its page during the drag and is drawn on top of the
            // scroller; SetBorderToMeasure on pointer-up puts it back.
            Me.SetParent(PScroller.GetComponent<RectTransform>());
            Me.SetAsLastSibling();
            PageSwitchState = 0;
            MousePosOnStartDrag = Input.mousePosition;
        } else {
            ScrollState = 0;
        }
    }

    public void OnLoopBracketDrag() {

        if(DraggingLoopBorder != this) return;
        // Multi-touch gestures are left to other handlers.
        if(Input.touchCount > 1) return;

        Vector3 loopMove = ((Vector3)Input.mousePosition) - LoopBracketPointerDownPos;
        // Moves smaller than one pixel are not applied and do not reset the reference point.
        if(loopMove.magnitude > 1) {

            // Converts the pixel delta to camera units and then to container units. Example: 54 px
            // on a 1080 px screen is 5% of CAMERA_SCREEN_WIDTH, divided by the container's x
            // scale.
            Me.localPosition = Me.localPosition + ((loopMove / (float)Screen.width) * SETTINGS.CAMERA_SCREEN_WIDTH) / StudioPlayer.ScoresContainer.localScale.x;
            LoopBracketPointerDownPos = Input.mousePosition;
        }

        if(StudioInitializerBehaviour.PPagingOn) {
            float margin = 76;
            float marginScroll = 90;
            float locScale = StudioPlayer.PScroller.GetScale();
            float screenWidth = SETTINGS.CAMERA_SCREEN_WIDTH;
            // With scale 1 these give the flip lines W-76 and 76 and the re-arm lines W-90 and 90,
            // where W is CAMERA_SCREEN_WIDTH. The wider re-arm band stops repeated flips at one
            // edge.
            float x_left_flip = (screenWidth - (screenWidth - (screenWidth * locScale))/2) - (margin * locScale);
            float x_right_flip = (screenWidth - (screenWidth * locScale)) / 2 + (margin * locScale);
            float x_left_scroll = (screenWidth - (screenWidth - (screenWidth * locScale)) / 2) - (marginScroll * locScale);
            float x_right_scroll = (screenWidth - (screenWidth * locScale)) / 2 + (marginScroll * locScale);

            switch(PageSwitchState) {
                case 0:
                    // Flips to the next page only if the pointer is past the right flip line and
                    // has moved right by more than a small fraction of the screen width since the
                    // drag began. The left case mirrors this.
                    if(Input.mousePosition.x / (float)Screen.width > x_left_flip / screenWidth && Input.mousePosition.x / (float)Screen.width > (MousePosOnStartDrag.x / (float)Screen.width) + 0.008463542f) {
                        PageSwitchState = 1;
                        PScroller.SetPage(PScroller.CurPage.PageId + 1, 0.25f);
                    } else if(Input.mousePosition.x / (float)Screen.width < x_right_flip / screenWidth && Input.mousePosition.x / (float)Screen.width < (MousePosOnStartDrag.x / (float)Screen.width) - 0.008463542f) {
                        PageSwitchState = 1;
                        PScroller.SetPage(PScroller.CurPage.PageId - 1, 0.25f);
                    }
                    break;
                case 1:
                    // Re-arms only after the pointer is back between both scroll lines.
                    if(Input.mousePosition.x / (float)Screen.width < x_left_scroll / screenWidth && Input.mousePosition.x / (float)Screen.width > x_right_scroll / screenWidth) {
                        PageSwitchState = 0;
                    }
                    break;
            }
        } else {
            // Visible camera height in camera units, derived from the screen's aspect ratio.
            float camH = SETTINGS.CAMERA_SCREEN_WIDTH / (float)Screen.width * Screen.height;

            float diffOfScroller = StudioPlayer.ScoresScroller.GetComponent<RectTransform>().rect.yMax;
            float vsMousePos = Mathf.Max(0, Input.mousePosition.y / (float)Screen.height);
            // Pointer height as a fraction of the screen, clamped to 0 at the bottom and to the
            // scroller's top edge as a fraction of camera height.
            vsMousePos = Mathf.Min(((diffOfScroller) / (camH)), (vsMousePos));

            if(ScrollState == 0) {
                // Inside the bottom band the factor rises toward the edge. Example: band 0.1 and
                // pointer at 0.05 gives 1 - 0.5 = 0.5.
                if(vsMousePos < ScrollMarginPercent) {
                    ScrollState = 1 - (vsMousePos / ScrollMarginPercent);
                } else if(vsMousePos > ((diffOfScroller / camH))-ScrollMarginPercent) {
                    // Inside the top band the factor is negative and grows with depth into the
                    // band; at the very top it reaches -1.
                    ScrollState = -((vsMousePos - ((diffOfScroller / camH)-ScrollMarginPercent)) / ScrollMarginPercent);
                }
            } else if(ScrollState > 0) {
                // An active scroll stops as soon as the pointer leaves its band; otherwise only
                // its speed is updated.
                if(vsMousePos >= ScrollMarginPercent) {
                    ScrollState = 0;
                } else {
                    ScrollState = 1 - (vsMousePos / ScrollMarginPercent);
                }
            } else {
                if(vsMousePos < ((diffOfScroller / camH)-ScrollMarginPercent)) {
                    ScrollState = 0;
                } else {
                    ScrollState = -((vsMousePos - ((diffOfScroller / camH)-ScrollMarginPercent)) / ScrollMarginPercent);
                }
            }
        }

        int destinationMeasureId = -1, destinationLineId = -1, destinationVisualNoteId = -1;
        Vector3 dest = GetLineMeasureAndVisualNoteOfMouse();
        // The helper returns (line, measure, note), so the local named destinationMeasureId gets
        // the line and destinationLineId gets the measure index, which is used below to index
        // Measures.
        destinationMeasureId = Mathf.RoundToInt(dest.x);
        destinationLineId = Mathf.RoundToInt(dest.y);
        destinationVisualNoteId = Mathf.RoundToInt(dest.z);

        bool supportsVisualNotes = StudioDataHolderBehaviour.Instance.SupportsVisualNotes;

        // Hides the highlighter when no line or measure is under the pointer.
        if(destinationMeasureId == -1 || destinationLineId == -1) {
            VisualHighlighter.gameObject.SetActive(false);
        }
        else {
            VisualHighlighter.gameObject.SetActive(true);
            float resultLineHeight = StudioPlayer.CurrentPartitionData.Measures[destinationLineId].Height;
            float PosX = 0;
            float PosY = 0;

            if(destinationVisualNoteId == -1) {
                PosX = IsOpenBracket ? StudioPlayer.CurrentPartitionData.Measures[destinationLineId].PosStartX : StudioPlayer.CurrentPartitionData.Measures[destinationLineId].PosEndX;
                // A highlighter on a measure edge is shifted left by half its width so it is
                // centered on that edge.
                PosX -= VisualInstrumentsManagerBehaviour.NoteHighlighterWidth/2f;
                PosY = StudioPlayer.CurrentPartitionData.Measures[destinationLineId].PosY;
            } else {
                PosX = supportsVisualNotes ? StudioPlayer.CurrentPartitionData.Measures[destinationLineId].SelectedVisualNotes[destinationVisualNoteId].PosX : StudioPlayer.CurrentPartitionData.Measures[destinationLineId].Notes[destinationVisualNoteId].PosX;
                PosY = StudioPlayer.CurrentPartitionData.Measures[destinationLineId].PosY;
            }

            if(!StudioInitializerBehaviour.PPagingOn) {
                VisualHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, resultLineHeight);
                VisualHighlighter.localPosition = new Vector3(PosX+ VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, PosY, 0);
            } else {
                // In paged mode the size is scaled by the page's container scale and the position
                // goes through the cursor's page translation, so it lines up with the scaled page.
                VisualHighlighter.sizeDelta = new Vector2(VisualInstrumentsManagerBehaviour.NoteHighlighterWidth, resultLineHeight) * PScroller.CurPage.ContainerScale;
                VisualHighlighter.anchoredPosition = PScroller.PCursor.GetComponent<PCursorBehaviour>().TranslateCursorAnchoredPosToPages(new Vector2(PosX+ VisualInstrumentsManagerBehaviour.NoteHighlighterOffset, PosY));
            }
        }
    }

    /// <summary>
    /// Finds the snap target under the pointer and returns (line, measure, note), with -1 for any
    /// part not found. It first picks a line, then scans that line's measures for the nearest edge
    /// or note by x.
    /// </summary>
    Vector3 GetLineMeasureAndVisualNoteOfMouse() {
        float yPos = 0;
        Vector2 mousePosInPage = Vector2.zero;
        int destinationLineId = -1, destinationMeasureId = -1, destinationVisualNoteId = -1;
        PPageBehaviour targetPage = null;

        if(!StudioInitializerBehaviour.PPagingOn) {
            for(int i = SETTINGS.SCORE_IMAGE_HEIGHTS.Count - 1; i >= 0; i--) {
                if(Me.localPosition.y + LoopPosToMouseStartOffset.y < (yPos + SETTINGS.SCORE_IMAGE_HEIGHTS[i])) {
                    destinationLineId = i;
                    break;
                } else yPos += SETTINGS.SCORE_IMAGE_HEIGHTS[i];
            }
        } else {
            targetPage = PScroller.CurPage;
            // While the scroller is moving on its own, the page it is heading to is used instead
            // of the current one.
            if(PScroller.AutoMovement != 0) {
                targetPage = (PScroller.AutoMovement > 0) ? PScroller.NextPage : PScroller.PrevPage;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(targetPage.ScalableContainer, Input.mousePosition, ScoresCamera, out mousePosInPage);
            // Clamps x to the image width so a pointer beside the page still targets the nearest
            // measure on the line.
            mousePosInPage = new Vector2(Mathf.Clamp(mousePosInPage.x, -SETTINGS.SCORE_IMAGE_WIDTH / 2f, SETTINGS.SCORE_IMAGE_WIDTH / 2f), mousePosInPage.y);

            int destPage = targetPage.PageId;
            // The pointer must lie inside the page container's height and the page index must be
            // in range; otherwise there is no target.
            if(destPage >= 0 && destPage < PScroller.NumberOfLinesInPages.Count && mousePosInPage.y < targetPage.ScalableContainer.sizeDelta.y / 2 && mousePosInPage.y > -targetPage.ScalableContainer.sizeDelta.y / 2) {
                int startLine = 0;
                // Counts the lines on all earlier pages to get the global index of this page's
                // first line.
                for(int i = 0; i < destPage; i++) {
                    for(int j = 0; j < PScroller.NumberOfLinesInPages[i]; j++) {
                        startLine++;
                    }
                }

                // Moves the y origin from the container's center to its top, so y is 0 at the top
                // and negative below.
                Vector2 mousePosInPageAnchor = mousePosInPage - new Vector2(0, targetPage.ScalableContainer.sizeDelta.y / 2);
                float yPosInPage = 0;
                for(int i = 0; i < PScroller.NumberOfLinesInPages[destPage]; i++) {
                    // Example with line heights 100 and pointer y -150: the first line's bottom at
                    // -100 is not below -150, and the second line's bottom at -200 is, so the
                    // second line is chosen.
                    if (yPosInPage - SETTINGS.SCORE_IMAGE_HEIGHTS[startLine + i] < mousePosInPageAnchor.y) {
                        destinationLineId = startLine + i;
                        break;
                    } else yPosInPage -= SETTINGS.SCORE_IMAGE_HEIGHTS[startLine + i];
                }
                // A pointer below all lines of the page targets the page's last line.
                if (destinationLineId == -1) destinationLineId = startLine + PScroller.NumberOfLinesInPages[destPage]-1;
            } else return new Vector3(-1, -1, -1);
        }

        // In paged mode the container's center-origin x is shifted to a left-edge origin to match
        // the measures' x positions.
        float mousePosX = StudioInitializerBehaviour.PPagingOn ? mousePosInPage.x + targetPage.ScalableContainer.sizeDelta.x/2 : Me.localPosition.x + LoopPosToMouseStartOffset.x;
        int closestMeasureId = -1;
        int closestVisualNoteId = -1;
        // Starting at the camera width means nothing farther away than that can be chosen.
        float minMeasureDiff = SETTINGS.CAMERA_SCREEN_WIDTH;
        for(int i = 0; i < StudioPlayer.CurrentPartitionData.Measures.Count; i++) {
            if(StudioPlayer.CurrentPartitionData.Measures[i].LineId == destinationLineId) {
                // The open bracket snaps to measure starts and the close bracket to measure ends.
                float posRef = IsOpenBracket ? StudioPlayer.CurrentPartitionData.Measures[i].PosStartX : StudioPlayer.CurrentPartitionData.Measures[i].PosEndX;
                if(Mathf.Abs(posRef-mousePosX) < minMeasureDiff) {
                    closestMeasureId = i;
                    closestVisualNoteId = -1;
                    minMeasureDiff = Mathf.Abs(posRef - mousePosX);
                }

                bool supportsVisualNotes = StudioDataHolderBehaviour.Instance.SupportsVisualNotes;
                for(int j = 0; j < (supportsVisualNotes ? StudioPlayer.CurrentPartitionData.Measures[i].SelectedVisualNotes.Count : StudioPlayer.CurrentPartitionData.Measures[i].Notes.Count); j++) {
                    // Notes compete with the edge by the same distance test. Ties keep the earlier
                    // candidate because the test is strict.
                    if(Mathf.Abs((supportsVisualNotes ? StudioPlayer.CurrentPartitionData.Measures[i].SelectedVisualNotes[j].PosX : StudioPlayer.CurrentPartitionData.Measures[i].Notes[j].PosX)-mousePosX) < minMeasureDiff)
                    {
                        bool isSnapTarget = true;
                        if(supportsVisualNotes) {
                            float vnTime = StudioPlayer.CurrentPartitionData.Measures[i].SelectedVisualNotes[j].Timing * StudioPlayerBehaviour.Instance.CurrentTempoInPercent;
                            float msTime = StudioPlayer.CurrentPartitionData.Measures[i].TimeStart * StudioPlayerBehaviour.Instance.CurrentTempoInPercent;
                            float diff = (vnTime - 0.1f);
                            // A visual note timed 0.1 after its measure's start, within 0.02 after
                            // tempo scaling, is skipped. Example: start 2.0, note 2.1, tempo 1
                            // gives |2.0 - 2.0| < 0.02, so the note is not a target.
                            if(Mathf.Abs(msTime - diff) < 0.02f) {
                                isSnapTarget = false;
                            }
                        }

                        if(isSnapTarget) {
                            closestMeasureId = i;
                            closestVisualNoteId = j;
                            minMeasureDiff = Mathf.Abs((supportsVisualNotes ? StudioPlayer.CurrentPartitionData.Measures[i].SelectedVisualNotes[j].PosX : StudioPlayer.CurrentPartitionData.Measures[i].Notes[j].PosX) - mousePosX);
                        }
                    } 
                }
            } else if(StudioPlayer.CurrentPartitionData.Measures[i].LineId > destinationLineId) {
                // Measures are expected in ascending LineId order; the scan stops once it passes
                // the target line.
                break;
            }
        }

        destinationMeasureId = closestMeasureId;
        destinationVisualNoteId = closestVisualNoteId;
        return new Vector3(destinationLineId, destinationMeasureId, destinationVisualNoteId);
    }

    public void OnLoopBracketPointerUp() {
        // The scroll state and the highlighter are reset on every pointer-up, even for a bracket
        // that is not the one being dragged.
        ScrollState = 0;
        VisualHighlighter.gameObject.SetActive(false);
        if(DraggingLoopBorder != this) return;

        SetTransparency(true);
        Me.GetComponent<CanvasGroup>().blocksRaycasts = true;

        int destinationMeasureId = -1, destinationLineId = -1, destinationVisualNoteId = -1;
        // As in the drag handler, destinationLineId receives the measure index and
        // destinationMeasureId the line.
        Vector3 dest = GetLineMeasureAndVisualNoteOfMouse();
        destinationMeasureId = Mathf.RoundToInt(dest.x);
        destinationLineId = Mathf.RoundToInt(dest.y);
        destinationVisualNoteId = Mathf.RoundToInt(dest.z);

        if(destinationMeasureId == -1 || destinationLineId == -1) {
            // With no target, the bracket returns to the measure and note it had before the drag.
            SetBorderToMeasure(MyMeasureId, MyVisualNoteId);
            DraggingLoopBorder = null;
        } else if(IsOpenBracket) {
            // Moving the loop start also moves the playback cursor there and clears any selected
            // measure or note.
            StudioPlayer.loopStartMeasureId = destinationLineId;
            SetBorderToMeasure(destinationLineId, destinationVisualNoteId);
            StudioPlayer.CurrentMeasureId = destinationLineId;
            StudioPlayer.SelectedMeasureId = -1;
            StudioPlayer.SelectedVisualNoteIndex = -1;
            StudioPlayer.SetCursorToMeasure(destinationLineId);
            StudioPlayer.ScrollScoresScrollerToCursor();
            // If the start now lies past the end, the end bracket is moved to the same measure.
            // Passing -2 lets it keep its note only if it was already on that measure.
            if (StudioPlayer.loopStartMeasureId > StudioPlayer.loopEndMeasureId) {
                StudioPlayer.loopEndMeasureId = destinationLineId;
                AnotherBracket.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(destinationLineId, -2);
            } else if (StudioPlayer.loopStartMeasureId == StudioPlayer.loopEndMeasureId) {
                int endVNote = MyVisualNoteId;
                int startVNote = AnotherBracket.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
                // When both brackets share a measure, the other bracket is reset to the measure
                // edge if its note index is not negative and is at or below this bracket's note.
                if (startVNote >= 0 && startVNote <= endVNote) {
                    StudioPlayer.loopEndMeasureId = destinationLineId;
                    AnotherBracket.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(destinationLineId, -1);
                }
            }
            
            StudioPlayer.UpdateNativeAudioState();
        } else {
            StudioPlayer.loopEndMeasureId = destinationLineId;
            SetBorderToMeasure(destinationLineId, destinationVisualNoteId);
            // If the end now lies before the start, the start bracket and the cursor follow it to
            // the same measure.
            if(StudioPlayer.loopStartMeasureId > StudioPlayer.loopEndMeasureId) {
                StudioPlayer.loopStartMeasureId = destinationLineId;
                AnotherBracket.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(destinationLineId, -2);
                StudioPlayer.CurrentMeasureId = destinationLineId;
                StudioPlayer.SelectedMeasureId = -1;
                StudioPlayer.SelectedVisualNoteIndex = -1;
                StudioPlayer.SetCursorToMeasure(destinationLineId);
                StudioPlayer.ScrollScoresScrollerToCursor();
            } else if(StudioPlayer.loopStartMeasureId == StudioPlayer.loopEndMeasureId) {
                int startVNote = AnotherBracket.GetComponent<LoopBracketBehaviour>().MyVisualNoteId;
                int endVNote = MyVisualNoteId;
                if(endVNote >= 0 && endVNote <= startVNote) {
                    StudioPlayer.loopStartMeasureId = destinationLineId;
                    AnotherBracket.GetComponent<LoopBracketBehaviour>().SetBorderToMeasure(destinationLineId, -1);
                    StudioPlayer.CurrentMeasureId = destinationLineId;
                    StudioPlayer.SetCursorToMeasure(destinationLineId);
                    StudioPlayer.ScrollScoresScrollerToCursor();
                }
            } else {
                // When the end moves before the cursor's measure, or onto it while a visual note
                // is selected, the cursor jumps back to the loop start.
                if(StudioPlayer.loopEndMeasureId < StudioPlayer.CurrentMeasureId || (StudioPlayer.loopEndMeasureId == StudioPlayer.CurrentMeasureId && StudioPlayer.SelectedVisualNoteIndex != -1)) {
                    StudioPlayer.CurrentMeasureId = StudioPlayer.loopStartMeasureId;
                    StudioPlayer.SelectedMeasureId = -1;
                    StudioPlayer.SelectedVisualNoteIndex = -1;
                    StudioPlayer.SetCursorToMeasure(StudioPlayer.loopStartMeasureId);
                }
            }

            StudioPlayer.UpdateNativeAudioState();
        }
        DraggingLoopBorder = null;
    }

    /// <summary>
    /// Hides or shows all child Images and turns raycasts on or off for both Images and RawImages;
    /// RawImages stay drawn either way.
    /// </summary>
    public void SetVisibility(bool visible) {
        Image[] images = GetComponentsInChildren<Image>();
        foreach(Image image in images) {
            image.enabled = visible;
            image.raycastTarget = visible;
        }
        RawImage[] rawImages = GetComponentsInChildren<RawImage>();
        foreach(RawImage rawImage in rawImages) {
            rawImage.raycastTarget = visible;
        }
    }

    /// <summary>
    /// Sets each child Image to opaque white or to white at 40% alpha, replacing any other tint.
    /// </summary>
    public void SetTransparency(bool fullVisibility) {
        Image[] images = GetComponentsInChildren<Image>();
        foreach(Image image in images) {
            if(fullVisibility) {
                image.color = new Color(1, 1, 1, 1);
            } else {
                image.color = new Color(1, 1, 1, 0.4f);
            }
        }
    }

    /// <summary>
    /// Places the bracket in score space. Measure and page ids must already be set, since paged
    /// placement reads them.
    /// </summary>
    void SetPos(Vector2 pos, Vector2 size) {

        if(!StudioInitializerBehaviour.PPagingOn) {
            Me.localPosition = pos;
            Me.sizeDelta = size;
        } else {
            // If the bracket's page is not available, it is parked three image widths away on both
            // axes and flagged for a later retry.
            if(PScroller.GetPage(MyPageId) == null) {
                PositionNotSetAfterReset = true;
                Me.anchoredPosition = Vector2.one * SETTINGS.SCORE_IMAGE_WIDTH * 3;
                return;
            }
            
            // The bracket is placed in the page's container, mirrored if it is the open bracket,
            // and then moved to the shared pages container. SetParent keeps its world placement by
            // default, so it stays where the page put it.
            Me.SetParent(PScroller.GetPage(MyPageId).ScalableContainer);
            Me.localScale = new Vector3(IsOpenBracket ? -1 : 1, 1, 1);
            Me.anchoredPosition = TranslateLoopBorderPosition(pos);
            Me.sizeDelta = size;
            Me.SetParent(PScroller.PagesContainerTransform);

            lastLocalScale = Me.localScale;
            lastAnPos = Me.anchoredPosition;
            lastSizeDelta = Me.sizeDelta;
        }
    }

    /// <summary>
    /// Turns a score-space position into the page container's space by subtracting the page's
    /// vertical offset and the container's unscaled height entry for MyPageId.
    /// </summary>
    public Vector2 TranslateLoopBorderPosition(Vector2 pos) {
        float yOffsetPage = PagingImageLoaderBehaviour.GetPosOfPage(PScroller.GetPageOfMeasure(MyMeasureId), PScroller.NumberOfLinesInPages);
        float yOffsetContainer = PScroller.PageContainerUnscaledHeight[MyPageId];
        return new Vector2(pos.x, (pos.y - yOffsetPage) - yOffsetContainer);
    }

    /// <summary>
    /// A visualNoteId of -2 keeps the current note if the measure is unchanged and otherwise means
    /// the measure edge; -1 means the edge.
    /// </summary>
    public void SetBorderToMeasure(int measureId, int visualNoteId = -2) {
        if(visualNoteId == -2) {
            if(measureId == MyMeasureId) {
                visualNoteId = MyVisualNoteId;
            } else {
                visualNoteId = -1;
            }
        }
        MyMeasureId = measureId;
        MyVisualNoteId = visualNoteId;
        if(PScroller != null) MyPageId = PScroller.GetPageOfMeasure(MyMeasureId);

        if(visualNoteId == -1) {
            float PosX = IsOpenBracket ? StudioPlayer.CurrentPartitionData.Measures[measureId].PosStartX : StudioPlayer.CurrentPartitionData.Measures[measureId].PosEndX;
            SetPos(new Vector2(PosX, StudioPlayer.CurrentPartitionData.Measures[measureId].PosY), new Vector2(Me.sizeDelta.x, StudioPlayer.CurrentPartitionData.Measures[measureId].Height));
        } else {
            bool supportsVisualNotes = StudioDataHolderBehaviour.Instance.SupportsVisualNotes;
            SetPos(new Vector2(supportsVisualNotes ? StudioPlayer.CurrentPartitionData.Measures[measureId].SelectedVisualNotes[visualNoteId].PosX : StudioPlayer.CurrentPartitionData.Measures[measureId].Notes[visualNoteId].PosX, StudioPlayer.CurrentPartitionData.Measures[measureId].PosY), new Vector2(Me.sizeDelta.x, StudioPlayer.CurrentPartitionData.Measures[measureId].Height));
        }

        //Support paging
        if(IsInsidePage != null) {
            // A bracket that was inside a page is put back under that page's container after
            // repositioning.
            AddToPage(IsInsidePage);
        }
    }

    public void RemoveFromPage() {
        if(IsInsidePage != null) {
            IsInsidePage = null;

            // Returns the bracket to the shared container with the transform cached by SetPos.
            Me.SetParent(PScroller.PagesContainerTransform);
            Me.localScale = lastLocalScale;
            Me.anchoredPosition = lastAnPos;
            Me.sizeDelta = lastSizeDelta;
        }
    }

    public void AddToPage(PPageBehaviour page) {
        if(PositionNotSetAfterReset) {
            PositionNotSetAfterReset = false;
            // IsInsidePage is cleared first so that SetBorderToMeasure does not call AddToPage
            // again.
            IsInsidePage = null;
            SetBorderToMeasure(MyMeasureId, -2);
        }
        Me.SetParent(page.ScalableContainer);
        IsInsidePage = page;
    }

    void Update() {
        if(!StudioInitializerBehaviour.PPagingOn) {
            if(ScrollState > 0) {
                // Speed runs from 1 to 20 in step with the factor. Example: factor 0.5 gives 1 +
                // 19 * 0.5 = 10.5. The move is cut so the content's anchored y does not go above
                // 0.
                float move = MinScrollSpeed + ((MaxScrollSpeed - MinScrollSpeed) * ScrollState);
                if(StudioPlayer.ScoresScroller.content.anchoredPosition.y + move > 0)
                    move = -StudioPlayer.ScoresScroller.content.anchoredPosition.y;
                StudioPlayer.ScoresScroller.content.localPosition = StudioPlayer.ScoresScroller.content.localPosition + new Vector3(0, move, 0);
                // Moves the bracket by the opposite amount, in content units, to offset the
                // content's scroll.
                Me.localPosition = Me.localPosition - new Vector3(0, move / StudioPlayer.ScoresScroller.content.localScale.y, 0);
            } else if(ScrollState < 0) {
                // With a negative factor the same formula moves down. Example: -0.5 gives 1 - 9.5
                // = -8.5, limited so the content does not pass its lowest position minY.
                float move = MinScrollSpeed + ((MaxScrollSpeed - MinScrollSpeed) * ScrollState);
                float posY = StudioPlayer.ScoresScroller.content.anchoredPosition.y;
                float areaY = StudioPlayer.ScoresScroller.GetComponent<RectTransform>().rect.yMax;
                float minY = -(StudioPlayer.ScoresContainer.rect.height * StudioPlayer.ScoresContainer.localScale.y) + areaY;
                if(StudioPlayer.ScoresScroller.content.anchoredPosition.y + move < minY)
                    move = minY - StudioPlayer.ScoresScroller.content.anchoredPosition.y;
                StudioPlayer.ScoresScroller.content.localPosition = StudioPlayer.ScoresScroller.content.localPosition + new Vector3(0, move, 0);
                Me.localPosition = Me.localPosition - new Vector3(0, move / StudioPlayer.ScoresScroller.content.localScale.y, 0);
            }
        }

        // Once a missing page is available again, the bracket that was parked is positioned at its
        // stored measure and note.
        if(PositionNotSetAfterReset && PScroller.GetPage(MyPageId) != null) {
            SetBorderToMeasure(MyMeasureId, -2);
            PositionNotSetAfterReset = false;
        }

    }
}
