/*
 * Shows a recorded video in a popup with play, pause and share controls. Opening the panel shows a
 * preloader; while the webcam video is transcoding, a coroutine mirrors the transcoding progress
 * into the preloader's fill each frame. `InitPopUp` stops that coroutine, switches to the finished
 * view, sizes the tablet canvas for the video's orientation and loads the video. On phones,
 * sharing forces portrait orientation for the share sheet and restores landscape rotation after
 * `StudioShareCoroutineOn` is cleared.
 */
using System.Collections;
using Cloud;
using JetBrains.Annotations;
using Melvotra.Framework;
using Melvotra.UI.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Melvotra.Studio.StudioPanels
{
    public class ShareVideoStudioPanelBehaviour : SingletonMonoBehavior<ShareVideoStudioPanelBehaviour>
    {
        /// <summary>
        /// Canvas scaler heights for tablets, chosen in `InitPopUp` by whether the video is wider
        /// than tall.
        /// </summary>
        private const float TabletPortraitScalerHeight = 1738.3f;
        private const float TabletLandscapeScalerHeight = 1200f;

        [SerializeField] private GameObject _videoPreloader;
        [SerializeField] private Image _videoPreloaderPercentage;
        [SerializeField] private MelvotraVideoPlayer _myVideoPlayer;
        [SerializeField] private Button _playButton;
        [SerializeField] private GameObject _playVideoIcon;
        [SerializeField] private Button _shareButton;
        [SerializeField] private GameObject _topNotes;
        [SerializeField] private GameObject _bottomNotes;
        [SerializeField] private GameObject _topTexts;
        [SerializeField] private RectTransform _canvasScaler;

        private string _currentVideo;

        /// <summary>
        /// Non-null only while the transcoding progress coroutine runs; `InitPopUp` uses it to tell
        /// whether the video came through the webcam preloader.
        /// </summary>
        private Coroutine _webCamPreloaderCoroutine;

        /// <summary>
        /// Set true by the phone share coroutine, which stays in its waiting loop until this flag
        /// is set false from outside the class.
        /// </summary>
        public bool StudioShareCoroutineOn;

        protected override void CustomAwake()
        {
            base.CustomAwake();
            _playButton.onClick.AddListener(OnPlayClick);
            _shareButton.onClick.AddListener(OnShareClick);
        }

        //called from external animator
        #region PANEL_EVENTS

        [UsedImplicitly]
        protected void OnOpened()
        {
            // Puts the panel back into its loading state: preloader at zero, share button, texts
            // and notes hidden until `InitPopUp` runs.
            _videoPreloader.SetActive(true);
            _videoPreloaderPercentage.fillAmount = 0;
            _topTexts.SetActive(false);
            _shareButton.gameObject.SetActive(false);
            _topNotes.SetActive(false);
            _bottomNotes.SetActive(false);
        }

        #endregion

        public void InitPopUp(string videoAddress, Vector2 videoResolution)
        {
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
            _shareButton.gameObject.SetActive(true);
            _bottomNotes.SetActive(true);

            _videoPreloader.SetActive(false);

            // A running preloader means this video came from webcam transcoding, so the top texts
            // are shown; otherwise the top notes are shown.
            if (_webCamPreloaderCoroutine != null)
            {
                StopCoroutine(_webCamPreloaderCoroutine);
                _webCamPreloaderCoroutine = null;

                _topNotes.SetActive(false);
                _topTexts.SetActive(true);
            }
            else
            {
                _topNotes.SetActive(true);
                _topTexts.SetActive(false);
            }

            _currentVideo = videoAddress;

            if (!SETTINGS.PhoneMode)
            {
                // A 1920 by 1080 video is landscape and gets a height of 1200; a portrait one gets
                // 1738.3.
                _canvasScaler.sizeDelta = new Vector2(20,
                    videoResolution.x > videoResolution.y ? TabletLandscapeScalerHeight : TabletPortraitScalerHeight);
            }

            _myVideoPlayer.Initialize(_currentVideo, videoResolution);
        }

        public void InitWebCamManagerPreloader()
        {
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
            _videoPreloader.SetActive(true);
            _videoPreloaderPercentage.fillAmount = 0f;
            _webCamPreloaderCoroutine = StartCoroutine(WebCamManagerPreloaderCoroutine());
        }

        private IEnumerator WebCamManagerPreloaderCoroutine()
        {
            // Runs each frame until `InitPopUp` stops it; this loop has no exit condition of its
            // own.
            while (true)
            {
                _videoPreloaderPercentage.fillAmount = BasicObjects.Instance.WebCamManager.TranscodingProgress;
                BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
                yield return null;
            }
        }

        public void OnShareClick()
        {
            if (SETTINGS.PhoneMode)
            {
                // Skips a second share while the previous phone share is still waiting.
                if (!StudioShareCoroutineOn)
                {
                    StartCoroutine(PhoneStudioShareCoroutine());
                }
            }
            else
            {
                NativeWrapper.ShareVideo(_currentVideo);
            }
        }

        //The phone version of this panel is broken because of a weird android behaviour that I don't understand, so I made some adjustments

        #region PHONE_SHARE

        public IEnumerator PhoneStudioShareCoroutine()
        {
            // Android gets a fixed portrait orientation; other platforms allow only upright
            // portrait under autorotation.
            StudioShareCoroutineOn = true;
            if (MyPlatform.ANDROID)
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
            else
            {
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.autorotateToPortraitUpsideDown = false;
                Screen.autorotateToPortrait = true;
                Screen.orientation = ScreenOrientation.AutoRotation;
            }

            // Three frames pass between the orientation change and the share call.
            yield return null;
            yield return null;
            yield return null;
            NativeWrapper.ShareVideo(_currentVideo);

            // Waits for `StudioShareCoroutineOn` to turn false; nothing in this class clears it.
            while (StudioShareCoroutineOn)
            {
                yield return null;
            }

            // On Android, landscape is forced first and autorotation is turned back on only after
            // the landscape-only rotation flags are set.
            if (MyPlatform.ANDROID)
            {
                Screen.orientation = ScreenOrientation.Landscape;
            }

            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToPortrait = false;


            if (MyPlatform.ANDROID)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
        }

        #endregion


        public void OnCloseClick()
        {
            BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
        }

        public void OnPlayClick()
        {
            // Toggles playback; a video that is not yet prepared ignores the click.
            if (_myVideoPlayer.IsPlaying)
            {
                _myVideoPlayer.Pause();
            }
            else if (_myVideoPlayer.IsPrepared)
            {
                _myVideoPlayer.Play();
            }
        }

        private void Update()
        {
            if (_myVideoPlayer == null)
            {
                return;
            }

            // The play icon shows whenever the video is not playing, including before it is
            // prepared.
            _playVideoIcon.SetActive(!_myVideoPlayer.IsPlaying);
        }
    }
}
