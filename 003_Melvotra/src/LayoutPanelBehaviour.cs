/*
 * Runs a zoom panel for the score view. Opening it saves the cursor measure and any loop range,
 * hides the cursor and loop brackets, and sets the slider to the current zoom. Slider events
 * rescale either through StudioInitializer or, when PPagingOn is set, through PScroller's saved
 * scale and resize. Closing restores the loop or the saved measure, and a change in screen size
 * closes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class LayoutPanelBehaviour : MonoBehaviour {
    public Slider ZoomSlider;
    public StudioInitializerBehaviour StudioInitializer;
    public Text ZoomValueText;
    public RectTransform BottomMenuPanel;
    public RectTransform Content;
    Vector2 OriginalAnchoredPosition;
    public StudioPlayerBehaviour StudioPlayer;
    public PScrollerBehaviour PScroller;
    Vector2 lastScreenSize;
    bool ResetButtonPressed = false;

    /// <summary>
    /// Static flags set around PScroller resizes, visible to other code without a reference to this
    /// panel.
    /// </summary>
    public static bool SlidingZoomSliderNow;
    public static bool ZoomSliderFinalUpdate;

    /// <summary>
    /// Time of the last applied zoom change, used to drop value changes that arrive within 0.1
    /// seconds of it.
    /// </summary>
    float lastResizeTime;

    /// <summary>
    /// Makes sure Content's original position is captured only once, so repeated openings do not
    /// add the bottom panel offset again.
    /// </summary>
    bool firstOpen = true;

    public void OnOpened() {
        lastScreenSize = new Vector2(Screen.width, Screen.height);
        MeasureIdOnOpened = StudioPlayer.CurrentMeasureId;

        if (StudioInitializerBehaviour.PPagingOn) {
            PScroller.PCursor.GetComponent<Image>().enabled = false;
        }

        if (StudioPlayer.LoopIsOn) {
            // The loop is remembered as measure and note coordinates so OnClosed can restore it
            // after the zoom changes the layout.
            LoopStartMeasureIdNoteId = StudioPlayer.LoopBracketOpen.GetComponent<LoopBracketBehaviour>().GetMeasureIdNoteId();
            LoopEndMeasureIdNoteId = StudioPlayer.LoopBracketClose.GetComponent<LoopBracketBehaviour>().GetMeasureIdNoteId();
            StudioPlayer.StudioInitializer.LoopBracketOpen.GetComponent<Canvas>().enabled = false;
            StudioPlayer.StudioInitializer.LoopBracketClose.GetComponent<Canvas>().enabled = false;
        }

        if (firstOpen) {
            OriginalAnchoredPosition = Content.anchoredPosition;
            firstOpen = false;
        }

        // Content is shifted by the bottom menu panel's lower offset, always measured from the
        // first-open position.
        Content.anchoredPosition = new Vector2(OriginalAnchoredPosition.x, OriginalAnchoredPosition.y + BottomMenuPanel.offsetMin.y);
        // The minimum is 0.5 in both modes; the maximum is 1 with paging, otherwise the smaller of
        // the initializer's maximum zoom and 2.
        ZoomSlider.minValue = StudioInitializerBehaviour.PPagingOn ? 0.5f : 0.5f;
        ZoomSlider.maxValue = StudioInitializerBehaviour.PPagingOn ? 1
            : Mathf.Min(StudioInitializer.GetMaxZoomValue(), 2f);

        ZoomSlider.value = StudioInitializer.GetCurrentZoomValue();
        // With paging, the view moves to the first measure on the current page.
        if (StudioInitializerBehaviour.PPagingOn && PScroller.GetFirstMeasureButtonOnCurPage() != null) {
            PScroller.StudioPlayer.OnMeasureButtonClick(PScroller.GetFirstMeasureButtonOnCurPage());
        }
    }

    public void OnClosed() {
        if (StudioInitializerBehaviour.PPagingOn) {
            PScroller.PCursor.GetComponent<Image>().enabled = true;
        }
        // A non-zero end position is the only sign that a loop was saved in OnOpened; both vectors
        // are zeroed afterwards so the next close does not restore it again.
        if (LoopEndMeasureIdNoteId != Vector2.zero) {
            StudioPlayer.StudioInitializer.LoopBracketOpen.GetComponent<Canvas>().enabled = true;
            StudioPlayer.StudioInitializer.LoopBracketClose.GetComponent<Canvas>().enabled = true;
            StudioPlayer.SetLoopBordersToMeasureIdNoteId(LoopStartMeasureIdNoteId, LoopEndMeasureIdNoteId);
            // The x component holds the measure id, so the cursor returns to the loop's start
            // measure.
            StudioPlayer.CurrentMeasureId = Mathf.RoundToInt(LoopStartMeasureIdNoteId.x);
            StudioPlayer.SetCursorToMeasure(StudioPlayer.CurrentMeasureId);
            StudioPlayer.ScrollScoresScrollerToCursor();
            StudioPlayer.UpdateNativeAudioState();
            if (StudioInitializerBehaviour.PPagingOn) {
                StudioPlayer.PScroller.SetPageInAFrame(StudioPlayer.StudioInitializer.LoopBracketOpen.GetComponent<LoopBracketBehaviour>().MyPageId);
            }
            LoopStartMeasureIdNoteId = Vector2.zero;
            LoopEndMeasureIdNoteId = Vector2.zero;
        }
        else {
            // Without a loop, the cursor returns to the measure that was current when the panel
            // opened.
            StudioPlayer.CurrentMeasureId = MeasureIdOnOpened;
            StudioPlayer.SetCursorToMeasure(MeasureIdOnOpened);
            StudioPlayer.ScrollScoresScrollerToCursor();
            StudioPlayer.UpdateNativeAudioState();
            if (StudioInitializerBehaviour.PPagingOn) {
                StudioPlayer.PScroller.SetPageInAFrame(StudioPlayer.PScroller.GetPageOfMeasure(MeasureIdOnOpened));
            }
        }
    }

    public void OnResetButtonClick() {
        ZoomSlider.value = 1;
        // The flag makes OnZoomSliderPointerUp pass -1 to SaveScale instead of the slider value,
        // and is cleared straight after that call.
        ResetButtonPressed = true;
        OnZoomSliderPointerUp();
        ResetButtonPressed = false;
        if (StudioInitializerBehaviour.PPagingOn) {
            // With paging the slider is read back from PScroller two frames later, so it shows the
            // scale that was actually applied.
            StartCoroutine(UpdateSliderInAFrameCoroutine());
        }
    }

    public void OnZoomSliderValueChanged() {
        // Changes within 0.1 seconds of the last applied one are dropped unless IOS_DEVICE_NEW is
        // set; the final value is still applied by OnZoomSliderPointerUp.
        if (Time.time - lastResizeTime < 0.1f && !SETTINGS.IOS_DEVICE_NEW) {
            return;
        }
        // A value of 0.75 is shown as "75%".
        ZoomValueText.text = Mathf.RoundToInt(ZoomSlider.value * 100f).ToString(CultureInfo.InvariantCulture) + "%";

        // Without paging the zoom is applied at once; with paging it is applied only while the
        // slider is being dragged.
        if (!StudioInitializerBehaviour.PPagingOn) {
            if (ZoomSlider.value != StudioInitializer.GetCurrentZoomValue()) {
                StudioInitializer.ScaleTo(ZoomSlider.value);
            }
        }
        else if (SlidingZoomSliderNow) {
            PScroller.SaveScale(ZoomSlider.value);
            PScroller.OnResize(true);
        }
        lastResizeTime = Time.time;
    }

    public void OnZoomSliderPointerDown() {
        SlidingZoomSliderNow = true;
        OnZoomSliderValueChanged();
    }

    public void OnZoomSliderPointerUp() {
        // Dragging ends before the final resize, so OnZoomSliderValueChanged stops resizing in
        // paging mode.
        SlidingZoomSliderNow = false;
        if (StudioInitializerBehaviour.PPagingOn) {
            // ZoomSliderFinalUpdate is true only for the duration of this save and resize.
            ZoomSliderFinalUpdate = true;
            PScroller.SaveScale(ResetButtonPressed ? -1 : ZoomSlider.value);
            PScroller.OnResize(true);
            ZoomSliderFinalUpdate = false;
        }
        else {
            ZoomValueText.text = Mathf.RoundToInt(ZoomSlider.value * 100f).ToString(CultureInfo.InvariantCulture) + "%";
            if (ZoomSlider.value != StudioInitializer.GetCurrentZoomValue()) {
                StudioInitializer.ScaleTo(ZoomSlider.value);
            }
        }
    }

    IEnumerator UpdateSliderInAFrameCoroutine() {
        yield return null;
        yield return null;
        ZoomSlider.value = PScroller.GetScale();
    }

    void ClosePopUp() {
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }

    Vector2 LoopStartMeasureIdNoteId = Vector2.zero;
    Vector2 LoopEndMeasureIdNoteId = Vector2.zero;

    int MeasureIdOnOpened;

    void Update() {
        // Any change of screen size closes the panel, which runs the closing restore logic.
        if (Screen.width != lastScreenSize.x || Screen.height != lastScreenSize.y) {
            lastScreenSize = new Vector2(Screen.width, Screen.height);
            ClosePopUp();
        }
    }
}
