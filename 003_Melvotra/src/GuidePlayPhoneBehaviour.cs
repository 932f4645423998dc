/*
 * Runs a paged, swipeable guide popup whose content depends on platform, phone versus tablet
 * layout, language, and whether a default pitch or a visual instrument exists. Start shapes the
 * layout once, and ResetGuide returns to page 0 each time the guide opens. Pages change through
 * NavigateToPage, called by swipes tracked in Update or from outside, which moves the pin
 * indicators and tweens the slider. On a tablet without a default pitch or visual instrument,
 * TabletExtraStuff is hidden and every navigation method returns early.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuidePlayPhoneBehaviour : MonoBehaviour {
    public Image[] Pins;

    public Sprite InactivePin;
    public Sprite ActivePin;

    public RectTransform Slider;

    public PopUpCanvasBackgroundButton ExitButton;

    public VisualInstrumentsManagerBehaviour VisualInstrumentsManager;
    public RawImage VIImage;
    public Text VITitle;
    public Text VIDescription;

    /// <summary>
    /// True from the start of a single touch until one swipe is recognised or the gesture is
    /// cancelled, so each touch can change the page at most once.
    /// </summary>
    bool trackingNow = false;
    Vector2 touchStart;
    int CurrentPage = 0;

    public GameObject[] VisualPianoItems;
    public GameObject[] TransposeItems;
    public GameObject MTBackButton;
    public GameObject TabletExtraStuff;

    /// <summary>
    /// Vertical shift applied to the transpose items when the visual piano items are hidden; Start
    /// raises it to 253 in tablet mode.
    /// </summary>
    private float TransposeToVisualPianoPosYDifference = 234f;
    /// <summary>
    /// Filled once in Start and indexed in step with TransposeItems by ResetGuide, so both arrays
    /// must keep the same order and length.
    /// </summary>
    List<Vector2> TransposeItemsOriginalPoss = new List<Vector2>();
    /// <summary>
    /// Slider tween duration in seconds; tablet mode divides it by 1.5, giving 0.2.
    /// </summary>
    float SliderScrollTiming = 0.3f;

    public RawImage[] AirPlayBlockers;
    public Text SettingsPhone;

    /// <summary>
    /// Set in Start on iOS in phone mode and cleared on first use, so the AirPlay line is appended
    /// to SettingsPhone only once.
    /// </summary>
    bool NeedToAddAirPlayText;

    public RectTransform RecordingAudioOnlyIcon;

    void Start() {
        //1. MT stuff
        if (StudioDataHolderBehaviour.Instance.MusicTheoryRythmsType == MT_SONG_TYPE.None && StudioDataHolderBehaviour.Instance.InstrumentId != InstrumentDataConverter.DrumsID) {
            // The back button is destroyed only when there is no rhythm type and the instrument is
            // not drums.
            if (MTBackButton != null)
                Destroy(MTBackButton);
        }

        //1.5.
        if (MyPlatform.IOS) {
            RecordingAudioOnlyIcon.gameObject.SetActive(false);
        }
        else {
            RecordingAudioOnlyIcon.gameObject.SetActive(true);
            if (!SETTINGS.PhoneMode) {
                //moving it up because there are no extra text blocks
                switch (VOCABULARY.GetCurrentLangCode()) {
                    case LANGUAGE_CODE.En:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -72.7f);
                        break;
                    case LANGUAGE_CODE.Fr:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -102.4f);
                        break;
                    case LANGUAGE_CODE.De:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -102.4f);
                        break;
                    case LANGUAGE_CODE.Ja:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -123.4f);
                        break;
                    case LANGUAGE_CODE.Zh:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -72.7f);
                        break;
                    case LANGUAGE_CODE.Es:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -107.3f);
                        break;
                    case LANGUAGE_CODE.Pt:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -73.3f);
                        break;
                    case LANGUAGE_CODE.It:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -72.7f);
                        break;
                    default:
                        RecordingAudioOnlyIcon.anchoredPosition = new Vector2(RecordingAudioOnlyIcon.anchoredPosition.x, -72.7f);
                        break;
                }
            }
        }

        //1.6.
        if (!SETTINGS.PhoneMode && !MyPlatform.IOS) {
            // The language code's integer value indexes the blocker array; languages past the end
            // of the array get no blocker enabled.
            int id = (int)VOCABULARY.GetCurrentLangCode();
            if (AirPlayBlockers.Length > id) {
                AirPlayBlockers[id].enabled = true;
            }
        }

        //1.7.
        if (SETTINGS.PhoneMode && MyPlatform.IOS) {
            NeedToAddAirPlayText = true;
        }

        //2. Tablet mode
        if (!SETTINGS.PhoneMode) {
            TransposeToVisualPianoPosYDifference = 253f;
            SliderScrollTiming /= 1.5f;
            //if no default key & no custom VI on iPad - let's disable default transpose and visual piano icons - fits better
            if (string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.DefaultPitch) && !VisualInstrumentsManager.VisualInstrumentAvailable()) {
                TabletExtraStuff.SetActive(false);
                return;
            }
        }

        //3. Both Tablet & Phone
        //3.1.
        for (int i = 0; i < TransposeItems.Length; i++) {
            // The positions are recorded before ResetGuide moves any items, so they stay the base
            // for both layouts.
            TransposeItemsOriginalPoss.Add(TransposeItems[i].GetComponent<RectTransform>().anchoredPosition);
        }

        //3.2.
        if (VisualInstrumentsManager.VisualInstrumentAvailable()) {
            VIImage.texture = VisualInstrumentsManager.GetVisualInstrumentTexture();
            VITitle.text = VisualInstrumentsManager.GetVisualInstrumentSettingsTitle();
            VIDescription.text = VisualInstrumentsManager.GetVisualInstrumentSettingsDescription();
        }

        //4. Phone mode stuff
        ResetGuide();
    }

    public void OnOpened() {
        // Every opening resets the guide to page 0 before the one-time AirPlay text is added.
        ResetGuide();
        if (NeedToAddAirPlayText) {
            NeedToAddAirPlayText = false;
            StartCoroutine(UpdateAirBlockTextCoroutine());
        }
    }

    System.Collections.IEnumerator UpdateAirBlockTextCoroutine() {
        // Waits one frame, so the append runs after OnOpened has returned.
        yield return null;
        SettingsPhone.text += "\n" + VOCABULARY.AirPlaySettings.Get();
    }

    public void OnClosed() {
        // Sends an analytics event on every close.
        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.PlayGuideNavigation,
            new System.Collections.Generic.Dictionary<string, string> {
                {"Action","Closed"}
            });
    }

    public void NavigateToPage(int index) {
        if (!SETTINGS.PhoneMode && TabletExtraStuff != null && !TabletExtraStuff.activeSelf) {
            return;
        }

        // Negative indexes clamp to page 0; an index at or past the last pin resets the guide and
        // exits through the close button.
        index = index < 0 ? 0 : index;
        if (index < Pins.Length) {
            // The From value is read before CurrentPage changes, so it records the page being
            // left.
            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.PlayGuideNavigation,
                new System.Collections.Generic.Dictionary<string, string> {
                    {"From", CurrentPage.ToString(CultureInfo.InvariantCulture)},
                    {"To", index.ToString(CultureInfo.InvariantCulture)}
                });

            CurrentPage = index;

            for (int i = 0; i < Pins.Length; i++) {
                Pins[i].sprite = i == index ? ActivePin : InactivePin;
            }

            // Each page is one slider width to the left; with a width of 800, page 2 moves the
            // slider's x to -1600.
            Slider.DOAnchorPos(new Vector2(-Slider.sizeDelta.x * CurrentPage, Slider.localPosition.y), SliderScrollTiming);
            // Rendering is kept active for the tween plus 0.1 seconds so the whole scroll is
            // drawn.
            BasicObjects.Instance.FrameRateManager.RequestRender(SliderScrollTiming + 0.1f);
        }
        else {
            ResetGuide();
            ExitButton.OnClick();
        }
    }

    public void ResetGuide() {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
        if (!SETTINGS.PhoneMode && TabletExtraStuff != null && !TabletExtraStuff.activeSelf) {
            return;
        }

        // CurrentPage is reset here without an analytics event.
        CurrentPage = 0;
        for (int i = 0; i < Pins.Length; i++) {
            Pins[i].sprite = i == 0 ? ActivePin : InactivePin;
        }

        // The position is set directly instead of tweened, so the reset takes effect immediately.
        Slider.localPosition = new Vector2(0, Slider.localPosition.y);

        for (int i = 0; i < TransposeItems.Length; i++) {
            // Transpose items are shown only when a default pitch exists.
            TransposeItems[i].SetActive(!string.IsNullOrEmpty(StudioDataHolderBehaviour.Instance.DefaultPitch));
        }
        for (int i = 0; i < VisualPianoItems.Length; i++) {
            VisualPianoItems[i].SetActive(VisualInstrumentsManager.VisualInstrumentAvailable());
        }

        if (VisualInstrumentsManager.VisualInstrumentAvailable()) {
            for (int i = 0; i < TransposeItems.Length; i++) {
                TransposeItems[i].GetComponent<RectTransform>().anchoredPosition = TransposeItemsOriginalPoss[i];
            }
        }
        else {
            for (int i = 0; i < TransposeItems.Length; i++) {
                // Without a visual instrument, each transpose item moves up by the difference; an
                // original y of -500 becomes -266 on phone with 234.
                TransposeItems[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(TransposeItemsOriginalPoss[i].x, TransposeItemsOriginalPoss[i].y + TransposeToVisualPianoPosYDifference);
            }
        }
    }

    void TrackSwipe(Touch touch) {
        switch (touch.phase) {
            case TouchPhase.Began:
                trackingNow = true;
                touchStart = touch.position;
                break;
            case TouchPhase.Moved:
                if (trackingNow) {
                    // A move counts as a swipe once its distance passes one thirtieth of the
                    // screen width; at 1080 pixels that is 36 pixels.
                    if ((touch.position - touchStart).magnitude > Screen.width / 30f) {
                        trackingNow = false;
                        float dx = (touch.position.x - touchStart.x);
                        float dy = (touch.position.y - touchStart.y);
                        // A mainly horizontal move changes the page; a mainly vertical one cancels
                        // tracking for the rest of the touch.
                        if (Mathf.Abs(dx) > Mathf.Abs(dy)) {
                            // dx divided by its magnitude is ±1, so a leftward swipe (negative dx)
                            // advances one page and a rightward swipe goes back one.
                            var NewPage = CurrentPage - Mathf.RoundToInt(dx / Mathf.Abs(dx));
                            NavigateToPage(NewPage);
                        } else {
                            trackingNow = false;
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    private void Update() {
        if (!SETTINGS.PhoneMode && TabletExtraStuff != null && !TabletExtraStuff.activeSelf) {
            return;
        }

        // Only single-finger gestures are tracked; zero or several touches cancel any swipe in
        // progress.
        if (Input.touches.Length == 1) {
            TrackSwipe(Input.GetTouch(0));
        }
        else {
            trackingNow = false;
        }
    }
}
