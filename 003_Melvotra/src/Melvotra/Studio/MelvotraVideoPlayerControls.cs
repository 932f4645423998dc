/*
 * Drives a MelvotraVideoPlayer from UI controls. Awake wires the play, pause and fullscreen
 * buttons and adds press and release triggers to the timeline slider. Update polls the player
 * every frame to move the slider and to swap which buttons are shown. Fullscreen resizes the
 * video's RectTransform and gives it its own sorting Canvas. A slider drag pauses playback, seeks
 * while the pointer moves and resumes on release, and IsDraggingSlider stops the per-frame slider
 * update from fighting the drag. Disabling the object leaves fullscreen and stops the video.
 */
using Melvotra.UI.Basic;
using Melvotra.UI.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Melvotra.Studio
{
    /// <summary>
    /// Connects the play, pause, timeline slider and fullscreen buttons to a MelvotraVideoPlayer.
    /// </summary>
    public class MelvotraVideoPlayerControls : MonoBehaviour
    {
        [SerializeField] private MelvotraVideoPlayer _vid;
        [SerializeField] GameObject _videoBackground;
        [SerializeField] Slider _timelineSlider;
        [SerializeField] Button _playButton;
        [SerializeField] Button _pauseButton;
        [SerializeField] Button _fullscreenEnableButton;
        [SerializeField] Button _fullscreenDisableButton;
        /// <summary>
        /// Sorting order within the fullscreen sorting layer, given to the temporary Canvas in
        /// OpenFullScreen.
        /// </summary>
        [SerializeField] int _fullscreenSortingLayerNumber = 9999;

        [Header("Fullscreen mode")]
        [SerializeField] SortingLayerPicker _fullscreenSortingLayer;

        /// <summary>
        /// Raised through UpdateFullScreenMode, with true from OpenFullScreen and false from
        /// CloseFullScreen.
        /// </summary>
        [HideInInspector]
        public UnityEvent <bool> FullScreenModeChanged = new UnityEvent<bool>();
        /// <summary>
        /// True from pointer down on the slider until pointer up or ResetVideoPlayback; it gates
        /// both seeking and the per-frame slider update.
        /// </summary>
        public bool IsDraggingSlider { get; private set; }

        /// <summary>
        /// Size and anchored position of the video rect, captured once in Awake and put back by
        /// CloseFullScreen.
        /// </summary>
        Vector2 _originalSize;
        Vector2 _originalAnPos;
        RectTransform _vidRect;
        EventTrigger _timeSliderEventTrigger;

        /// <summary>
        /// Both components exist on the video object only while it is in fullscreen.
        /// </summary>
        Canvas _fullscreenCanvas;
        GraphicRaycaster _fullscreenGraphicRaycaster;

        bool _isInFullScreen;

        protected void Awake()
        {
            _videoBackground.SetActive(false);
            _vidRect = _vid.GetComponent<RectTransform>();
            _originalSize = _vidRect.sizeDelta;
            _originalAnPos = _vidRect.anchoredPosition;

            _playButton.onClick.AddListener(OnPlayButtonClicked);
            _pauseButton.onClick.AddListener(OnPauseButtonClicked);
            _fullscreenDisableButton.onClick.AddListener(CloseFullScreen);
            _fullscreenEnableButton.onClick.AddListener(OpenFullScreen);

            //Timeline slider stuff
            _timelineSlider.onValueChanged.AddListener(OnSliderValueChanged);

            // The Slider only reports value changes, so an EventTrigger supplies the press and
            // release that bracket a drag.
            _timeSliderEventTrigger = _timelineSlider.gameObject.AddComponent<EventTrigger>();

            var pointerDown = new EventTrigger.TriggerEvent();
            pointerDown.AddListener((BaseEventData _) => OnSliderPointerDown());
            _timeSliderEventTrigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerDown, callback = pointerDown });

            var pointerUp = new EventTrigger.TriggerEvent();
            pointerUp.AddListener((BaseEventData _) => OnSliderPointerUp());
            _timeSliderEventTrigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerUp, callback = pointerUp });
        }

        protected void OnDisable()
        {
            ResetVideoPlayback();
        }

        public void ResetVideoPlayback()
        {
            // Leaving fullscreen here restores the rect and removes the extra Canvas, so the next
            // enable starts in the normal layout.
            if (_isInFullScreen)
            {
                CloseFullScreen();
            }
            _vid.Stop();
            IsDraggingSlider = false;
        }

        void OnPlayButtonClicked()
        {
            _vid.Play();
        }

        void OnPauseButtonClicked()
        {
            _vid.Pause();
        }

        void CloseFullScreen()
        {
            _vidRect.sizeDelta = _originalSize;
            _vidRect.anchoredPosition = _originalAnPos;
            // The checks let this run even when OpenFullScreen never added the components.
            if (_fullscreenGraphicRaycaster != null)
            {
                Destroy(_fullscreenGraphicRaycaster);
            }
            if (_fullscreenCanvas != null)
            {
                Destroy(_fullscreenCanvas);
            }
            UpdateFullScreenMode(false);
        }

        void UpdateFullScreenMode(bool enable)
        {
            _videoBackground.SetActive(enable);
            _isInFullScreen = enable;
            FullScreenModeChanged.Invoke(enable);
        }

        void OpenFullScreen()
        {
            _vidRect.anchoredPosition = Vector2.zero;
            // Dividing by the parent's x scale makes the rect span SETTINGS.RETINA_SCREEN_WIDTH
            // once the parent scales it. Height keeps the screen's aspect, so on a 2048×1536
            // screen it is width × 0.75.
            var originalScaleX = _vidRect.parent.localScale.x;

            float width = SETTINGS.RETINA_SCREEN_WIDTH / originalScaleX;
            float height = (width / Screen.width) * Screen.height;
            
            _vidRect.sizeDelta = new Vector2(width, height);
            // A Canvas with overrideSorting draws the video and its children above other UI. A
            // nested Canvas also needs its own GraphicRaycaster for its graphics to receive
            // clicks.
            _fullscreenCanvas = _vidRect.gameObject.AddComponent<Canvas>();
            _fullscreenCanvas.overrideSorting = true;
            _fullscreenCanvas.sortingLayerID = _fullscreenSortingLayer.id;
            _fullscreenCanvas.sortingOrder = _fullscreenSortingLayerNumber;
            _fullscreenGraphicRaycaster = _vidRect.gameObject.AddComponent<GraphicRaycaster>();
            UpdateFullScreenMode(true);
        }

        public void StopVideo()
        {
            _vid.Stop();
        }

        void OnSliderPointerDown()
        {
            IsDraggingSlider = true;
            _vid.Pause();
        }

        void OnSliderValueChanged(float value)
        {
            // Only user drags seek, because UpdateTimeline sets the value without notification. A
            // value of 0.25 on a 120 s video seeks to 30 s.
            if (!IsDraggingSlider) return;
            _vid.Time = value * _vid.Length;
        }

        void OnSliderPointerUp()
        {
            IsDraggingSlider = false;
            // Seeks once more to the final slider value, then resumes. Play does nothing until the
            // player reports ready.
            _vid.Time = _timelineSlider.value * _vid.Length;
            _vid.Play();
        }

        void UpdateTimeline()
        {
            // Skipped while dragging, so the slider follows the pointer rather than the playback
            // position.
            if (!IsDraggingSlider)
            {
                var video_length = (float)_vid.Length;
                float currentValue = (float)(_vid.Time / video_length);
                // Time 30 over Length 120 gives 0.25. A zero length gives NaN or infinity, which
                // is shown as 0.
                if (Mathf.Approximately(video_length, 0) || !float.IsFinite(currentValue))
                {
                    currentValue = 0f;
                }
                _timelineSlider.SetValueWithoutNotify(currentValue);
            }
        }

        void Update()
        {
            UpdateTimeline();

            // Button visibility follows the player's real state each frame, so changes made
            // elsewhere show up too.
            _playButton.gameObject.SetActive(!_vid.IsPlaying);
            _pauseButton.gameObject.SetActive(_vid.IsPlaying);

            _fullscreenEnableButton.gameObject.SetActive(!_isInFullScreen);
            _fullscreenDisableButton.gameObject.SetActive(_isInFullScreen);
        }
    }
}
