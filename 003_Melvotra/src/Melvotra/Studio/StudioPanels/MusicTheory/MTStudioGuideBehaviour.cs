/*
 * Runs a swipeable music theory guide: one slide per recap text plus one more, then a final recap
 * slide, each with a page pin. `SetupMTGuide` fills the slides once for the current rhythm type
 * and song, hides unused slides and pins, and positions the recap slide right after the content
 * slides. `NavigateToPage` and one-finger swipes in `Update` move the slider, reset the videos and
 * report the navigation; going past the last page resets the guide and signals the studio player.
 * On tablets the slide containers are rescaled whenever the screen size changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra.Studio.StudioPanels.MusicTheory
{
    public class MTStudioGuideBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Duration of the slider tween; the stop-videos coroutine waits the same time so videos
        /// stop once the slide has finished moving.
        /// </summary>
        private const float SliderScrollTiming = 0.4f;
        public Image[] Pins;
        public MTStudioGuideSlideBehaviour[] AllSlides;
        public RectTransform[] AllSlideTabletContainers;
        public Sprite InactivePin;
        public Sprite ActivePin;
        public RectTransform Slider;
        public RectTransform PinsContainer;
        public PopUpCanvasBackgroundButton ExitButton;
        public MTStudioGuideDataBehaviour MTDataHolder;

        private bool _trackingNow;
        private Vector2 _touchStart;
        /// <summary>
        /// Index of the shown page; pages run from 0 to `_numberOfRecaps + 1`, the last being the
        /// recap slide.
        /// </summary>
        private int _currentPage;

        private MelvotraVideoPlayerControls[] _allVideoPlayerControls;
        private MTTutorialImageBehaviour[] _allTutorialImageControls;
        
        /// <summary>
        /// Count of recap texts for the current rhythm type; it sets how many content slides and
        /// pins are used.
        /// </summary>
        private int _numberOfRecaps;

        /// <summary>
        /// Set only at the end of a full setup; while false, setup is retried on each open and
        /// orientation handling is skipped.
        /// </summary>
        private bool _guideIsSetUp;

        private float _pinsOriginalPosY;

        /// <summary>
        /// Screen size at the last rescale, compared every frame to detect rotation or resizing.
        /// </summary>
        private Vector2 _adjustedScreenSize;

        private void Start()
        {
            SetupMTGuide();
            // Runs even when setup returned early, so the slider and pins always start at page 0.
            ResetGuide();
        }

        [UsedImplicitly]
        public void OnOpened()
        {
            SetupMTGuide();
            ResetGuide();
            // Fetched again on each open, replacing the arrays that setup may have filled earlier.
            _allVideoPlayerControls = GetComponentsInChildren<MelvotraVideoPlayerControls>();
            _allTutorialImageControls = GetComponentsInChildren<MTTutorialImageBehaviour>();
        }

        [UsedImplicitly]
        public void OnClosed()
        {
            // Reports that the guide was closed, tagged with the current rhythm type.
            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.PlayGuideNavigation,
                new Dictionary<string, string>
                {
                    {"Action", "Closed"},
                    {"Type", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MusicTheoryRythmsType.ToString() }
                });
        }

        private void SetupMTGuide()
        {
            if (_guideIsSetUp)
            {
                return;
            }

            // With no rhythm type there is no content to show; the guide stays unset and is
            // retried on the next open.
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MusicTheoryRythmsType == MT_SONG_TYPE.None)
            {
                return;
            }

            if (_allVideoPlayerControls == null) //Preserved tutorial will call this method before OnOpened()
            {
                _allVideoPlayerControls = GetComponentsInChildren<MelvotraVideoPlayerControls>();
            }

            if (_allTutorialImageControls == null)
            {
                _allTutorialImageControls = GetComponentsInChildren<MTTutorialImageBehaviour>();
            }

            // Recorded before any rescale so later rescales scale from the original height, not
            // from an already scaled one.
            _pinsOriginalPosY = PinsContainer.anchoredPosition.y;

            _numberOfRecaps =
                MTDataHolder.GetRecapTexts(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance
                    .MusicTheoryRythmsType).Count;
            // Fills `_numberOfRecaps + 1` content slides, indices 0 through `_numberOfRecaps`;
            // `AllSlides` must have at least `_numberOfRecaps + 2` entries.
            for (var i = 0; i < _numberOfRecaps + 1; i++)
            {
                var rhythmType = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MusicTheoryRythmsType;
                var songId = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId;
                var text = MTDataHolder.GetSlideText(rhythmType, i, songId).Get();
                var tex = MTDataHolder.GetSlideTexture(rhythmType, i, songId);
                AllSlides[i].TrySetImageAndText(text, tex);

                // A slide with a texture gets an overlaid texts container; a slide without one
                // gets a video instead.
                if (tex != null)
                {
                    var prefab = MTDataHolder.GetSlideTextsContainerPrefab(rhythmType, i, songId);
                    AllSlides[i].SetTextsContainer(prefab);
                }
                else
                {
                    var videoAddress = MTDataHolder.GetSlideVideoAddress(rhythmType, i, songId);
                    AllSlides[i].SetVideo(videoAddress);
                }
            }

            // Hides the content slides that were not filled, leaving the last slide, which holds
            // the recaps.
            for (var i = _numberOfRecaps + 1; i < AllSlides.Length - 1; i++)
            {
                AllSlides[i].gameObject.SetActive(false);
            }

            AllSlides[AllSlides.Length - 1].SetRecaps(MTDataHolder.GetRecapTexts(
                PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MusicTheoryRythmsType));

            // Keeps one pin per page, `_numberOfRecaps + 2` in all, and hides the rest.
            for (var i = _numberOfRecaps + 2; i < Pins.Length; i++)
            {
                Pins[i].gameObject.SetActive(false);
            }

            PinsContainer.anchoredPosition = new Vector2(-15 * (_numberOfRecaps + 1),
                PinsContainer.anchoredPosition.y);

            // Moves the recap slide one screen width past the last content slide, so it becomes
            // page `_numberOfRecaps + 1` even though the hidden slides lie in between.
            AllSlides[AllSlides.Length - 1].GetComponent<RectTransform>().localPosition =
                new Vector3(SETTINGS.RETINA_SCREEN_WIDTH * (_numberOfRecaps + 1), 0, 0);

            RescaleTabletContainerIfNeeded();


            _guideIsSetUp = true;
        }

        private void RescaleTabletContainerIfNeeded()
        {
            // Checks whether the container, scaled to the screen width, would be taller than the
            // screen; the first container's proportions stand for all of them.
            if (AllSlideTabletContainers[0].sizeDelta.y / AllSlideTabletContainers[0].sizeDelta.x * Screen.width >
                Screen.height)
            {
                // A 1000 by 1500 container on a 1024 by 768 screen would be 1536 tall, so the
                // scale is 768 / 1536 = 0.5.
                var parentScaleWeRequire = Screen.height /
                                           (AllSlideTabletContainers[0].sizeDelta.y /
                                            AllSlideTabletContainers[0].sizeDelta.x *
                                            Screen.width);
                foreach (var slideTabletContainer in AllSlideTabletContainers)
                {
                    slideTabletContainer.localScale = new Vector3(parentScaleWeRequire, parentScaleWeRequire,
                        parentScaleWeRequire);
                }

                // The pins' height is scaled along with the containers, reduced slightly further.
                PinsContainer.anchoredPosition = new Vector2(PinsContainer.anchoredPosition.x,
                    _pinsOriginalPosY * parentScaleWeRequire * 0.98f);
            }
            else
            {
                foreach (var slideTabletContainer in AllSlideTabletContainers)
                {
                    slideTabletContainer.localScale = Vector3.one;
                }

                PinsContainer.anchoredPosition = new Vector2(PinsContainer.anchoredPosition.x,
                    _pinsOriginalPosY);
            }

            // Saved so `HandeDeviceOrientation` rescales only after the next change in screen
            // size.
            _adjustedScreenSize = new Vector2(Screen.width, Screen.height);

            //Zooms out from tutorial images
            foreach (var tutorialImageBehaviour in _allTutorialImageControls)
            {
                if (tutorialImageBehaviour.IsFullScreen)
                {
                    tutorialImageBehaviour.OnFullScreenClick();
                }
            }
        }

        public void NavigateToPage(int index)
        {
            // No navigation while a video's slider is being dragged, so a drag cannot also count
            // as a page swipe.
            if (_allVideoPlayerControls.Any(vidControls => vidControls.IsDraggingSlider))
            {
                return;
            }

            //Resets the playback of all contained videos
            foreach (var melvotraVideoPlayerControls in _allVideoPlayerControls)
            {
                melvotraVideoPlayerControls.ResetVideoPlayback();
            }

            //Zooms out from tutorial images
            foreach (var tutorialImageBehaviour in _allTutorialImageControls)
            {
                if (tutorialImageBehaviour.IsFullScreen)
                {
                    tutorialImageBehaviour.OnFullScreenClick();
                }
            }

            // Negative indices clamp to the first page; an index past the last page finishes the
            // guide below.
            index = index < 0 ? 0 : index;

            if (index < _numberOfRecaps + 2)
            {
                // Reports the move with the previous page before `_currentPage` is overwritten.
                MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.PlayGuideNavigation,
                    new Dictionary<string, string>
                    {
                        {"From", _currentPage.ToString(CultureInfo.InvariantCulture)},
                        {"To", index.ToString(CultureInfo.InvariantCulture)},
                        {"Type", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.MusicTheoryRythmsType.ToString(CultureInfo.InvariantCulture) }
                    });

                _currentPage = index;

                for (var i = 0; i < Pins.Length; i++)
                {
                    Pins[i].sprite = i == index ? ActivePin : InactivePin;
                }

                // Each page is one slider width, so page 2 tweens the slider to x = -2 × width.
                Slider.DOAnchorPos(new Vector2(-Slider.sizeDelta.x * _currentPage, Slider.localPosition.y),
                    SliderScrollTiming);

                BasicObjects.Instance.FrameRateManager.RequestRender(0.5f);

                // Videos are reset right away but stopped only after the tween, so the slide being
                // left is not stopped mid-move.
                StartCoroutine(StopVideosAfterSwipeCoroutine());
            }
            else
            {
                ResetGuide();
                // Finding the studio player by type searches the scene on each finish.
                FindObjectOfType<StudioPlayerBehaviour>().OnMTGuideFinished();
            }
        }

        private IEnumerator StopVideosAfterSwipeCoroutine()
        {
            yield return new WaitForSeconds(SliderScrollTiming);
            foreach (var melvotraVideoPlayerControls in _allVideoPlayerControls)
            {
                melvotraVideoPlayerControls.StopVideo();
            }
        }

        private void ResetGuide()
        {
            BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
            _currentPage = 0;

            for (var i = 0; i < Pins.Length; i++)
            {
                Pins[i].sprite = i == 0 ? ActivePin : InactivePin;
            }

            // Set directly with no tween, so the reset shows at once.
            Slider.localPosition = new Vector2(0, Slider.localPosition.y);
        }

        private void TrackSwipe(Touch touch)
        {
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    _trackingNow = true;
                    _touchStart = touch.position;
                    break;
                case TouchPhase.Moved:
                    if (_trackingNow)
                    {
                        // Movement must exceed a thirtieth of the screen width, about 36 pixels on
                        // a 1080-wide screen, before it counts as a swipe.
                        if ((touch.position - _touchStart).magnitude > Screen.width / 30f)
                        {
                            // Tracking ends here so one gesture changes the page at most once.
                            _trackingNow = false;
                            var changeInHorizontalPosition = touch.position.x - _touchStart.x;
                            var changeInVerticalPosition = touch.position.y - _touchStart.y;
                            if (Mathf.Abs(changeInHorizontalPosition) > Mathf.Abs(changeInVerticalPosition))
                            {
                                // The sign of the horizontal move picks the direction: a leftward
                                // move of -120 gives -120 / 120 = -1, so the page becomes
                                // `_currentPage + 1`.
                                var newPage = _currentPage -
                                              Mathf.RoundToInt(changeInHorizontalPosition /
                                                               Mathf.Abs(changeInHorizontalPosition));
                                NavigateToPage(newPage);
                            }
                            else
                            {
                                _trackingNow = false;
                            }
                        }
                    }

                    break;
            }
        }

        private void Update()
        {
            // Only single-finger touches count as swipes; any other touch count cancels the
            // gesture in progress.
            if (Input.touches.Length == 1)
            {
                TrackSwipe(Input.GetTouch(0));
            }
            else
            {
                _trackingNow = false;
            }

            HandeDeviceOrientation();
        }

        private void HandeDeviceOrientation()
        {
            // Phone mode never rescales, and before setup there is nothing to rescale.
            if (SETTINGS.PhoneMode || !_guideIsSetUp)
            {
                return;
            }

            if (!Mathf.Approximately(Screen.width, _adjustedScreenSize.x) ||
                !Mathf.Approximately(Screen.height, _adjustedScreenSize.y))
                RescaleTabletContainerIfNeeded();
        }
    }
}
