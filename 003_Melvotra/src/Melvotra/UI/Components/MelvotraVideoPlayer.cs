/*
 * Wraps a VideoPlayer component that is added at runtime, with optional audio through
 * VideoPlayerAudioHandler. Initialize disposes any earlier player and starts preparing the url.
 * OnPreparedCompleted then sets up audio and the render texture and plays until the first frame
 * arrives, and OnFrameReady pauses on that frame, marks the player ready and raises
 * VideoReadyToBePlayed. Play, Pause and Stop are ignored until then. While playing, Update
 * requests rendering, updates the audio handler and checks for the end. Disable, quit and destroy
 * all dispose.
 */
using System;
using Melvotra.Audio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Melvotra.UI.Components
{
    public class MelvotraVideoPlayer : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Audio track index handed to VideoPlayerAudioHandler.
        /// </summary>
        private const ushort TrackIndex = 0;
        private VideoPlayerAudioHandler _audioHandler;

        [SerializeField] private AspectRatioFitter _videoAspectRatioFitter;
        [SerializeField] private RawImage _videoPlaybackImage;
        /// <summary>
        /// Created by SetupDisplay and released by CleanUpRenderTexture.
        /// </summary>
        private RenderTexture _videoRenderTexture;

        private VideoPlayer _videoPlayer;
        /// <summary>
        /// Kept after Dispose, so OnEnable can call Initialize again with the same url.
        /// </summary>
        private string _currentUrl;
        /// <summary>
        /// Set by Play and cleared by Pause, Stop and the end check; while it is false, Update does
        /// nothing.
        /// </summary>
        private bool _playing;

        [HideInInspector] public UnityEvent VideoReadyToBePlayed = new UnityEvent();
        [HideInInspector] public UnityEvent VideoEnded = new UnityEvent();

        public RawImage VideoPlaybackImage => _videoPlaybackImage;

        /// <summary>
        /// True only from the first decoded frame in OnFrameReady until the next Dispose.
        /// </summary>
        private bool _isPlayerReady;

        #endregion

        protected void Awake()
        {
        }

        private void OnApplicationQuit()
        {
            Dispose();
        }

        private void OnEnable()
        {
            // OnDisable disposes and nulls the player, so one exists here only when Initialize ran
            // while the object was disabled. It is prepared again, or, if preparation finished but
            // the first frame was still awaited, played to reach that frame.
            if (_videoPlayer != null)
            {
                if (!_videoPlayer.isPrepared)
                {
                    _videoPlayer.Prepare();
                    return;
                }

                if (_videoPlayer.waitForFirstFrame && !_videoPlayer.isPlaying)
                {
                    _videoPlayer.Play();
                }

                return;
            }

            // Otherwise the player is rebuilt from the last url after a disable.
            if (!string.IsNullOrWhiteSpace(_currentUrl))
            {
                Initialize(_currentUrl);
            }
        }

        private void OnDisable()
        {
            Dispose();
        }

        protected void Update()
        {
            if (!_playing)
            {
              return;
            }

            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
            _audioHandler?.Update();
            DetectVideoPlayerEnding();
        }

        protected void OnDestroy()
        {
            Dispose(false);
        }

        public void Initialize(string url, Vector2? resolution = null)
        {
            // Disposing first releases a previous player, texture and audio handler before new
            // ones are made.
            Dispose();

            SetupVideoPlayer();

            // Without a resolution, the display is set up later from the video's own size in
            // OnPreparedCompleted.
            if (resolution.HasValue)
            {
                SetupDisplay(resolution.Value);
            }

            _currentUrl = url;
            _videoPlayer.url = url;
            _videoPlayer.prepareCompleted += OnPreparedCompleted;
            _videoPlayer.Prepare();
        }

        public void Play()
        {
            if (!_isPlayerReady)
            {
                return;
            }

            _audioHandler?.SyncVideoPlayerTime();
            _videoPlayer.Play();
            _audioHandler?.Play();
            _playing = true;
        }

        public void Pause()
        {
            if (!_isPlayerReady)
            {
                return;
            }

            _videoPlayer.Pause();
            _audioHandler?.Pause();
            _playing = false;
        }

        public void Stop()
        {
            if (!_isPlayerReady)
            {
                return;
            }

            // Rewinds and pauses instead of calling VideoPlayer.Stop, so _isPlayerReady stays true
            // and Play works again without Initialize.
            if (_videoPlayer != null)
            {
                _videoPlayer.time = 0;
                _videoPlayer.Pause();
            }

            _audioHandler?.Stop();
            _playing = false;
        }

        public bool IsPlaying => _videoPlayer != null && _videoPlayer.isPlaying;
        public bool IsPrepared => _videoPlayer != null && _videoPlayer.isPrepared;
        public double Length => _videoPlayer != null ? _videoPlayer.length : 0;

        public double Time
        {
            get => _videoPlayer != null ? _videoPlayer.time : 0;
            set
            {
                if (_videoPlayer != null)
                {
                    _videoPlayer.time = value;
                }
                // The audio handler seeks as well, so sound stays in step with the picture.
                _audioHandler?.Seek(value);
            }
        }

        public void Dispose(bool destroyVideoPlayer = true)
        {
            _isPlayerReady = false;
            CleanUpRenderTexture();

            if (_videoPlayer != null)
            {
                _videoPlayer.Stop();
            }

            // With destroyVideoPlayer false, as OnDestroy calls it, the handlers stay attached and
            // only the reference is dropped.
            if (destroyVideoPlayer && _videoPlayer != null)
            {
                _videoPlayer.prepareCompleted -= OnPreparedCompleted;
                _videoPlayer.frameReady -= OnFrameReady;
                Destroy(_videoPlayer);
            }

            _videoPlayer = null;
            _audioHandler?.Dispose();
            _audioHandler = null;
        }

        #region Private

        private void DetectVideoPlayerEnding()
        {
            if (_videoPlayer == null)
            {
                return;
            }

            // The video counts as ended within its last two frames: a 300-frame video is finished
            // from frame 298.
            if (!_playing || _videoPlayer.frame < (long)(_videoPlayer.frameCount - 2))
            {
                return;
            }

            // Runs once per playback, because _playing is cleared below.
            _audioHandler?.Stop();

            DisableAudioTrackAfterFinishingPlaying();

            _playing = false;
            VideoEnded.Invoke();
        }

        private void DisableAudioTrackAfterFinishingPlaying()
        {
            // Resting at time 0 makes the next Play start from the beginning.
            _videoPlayer.Pause();
            _videoPlayer.time = 0;
            _audioHandler?.Seek(0);
        }

        private void SetupDisplay(Vector2 resolution)
        {
            // An existing texture is reused when its size already matches.
            if (_videoRenderTexture == null || !Mathf.Approximately(_videoRenderTexture.width, resolution.x) ||
                !Mathf.Approximately(_videoRenderTexture.height, resolution.y))
            {
                CleanUpRenderTexture();

                _videoRenderTexture =
                    new RenderTexture(Mathf.RoundToInt(resolution.x), Mathf.RoundToInt(resolution.y), 30);
            }

            _videoPlaybackImage.texture = _videoRenderTexture;
            _videoPlayer.targetTexture = _videoRenderTexture;

            _videoAspectRatioFitter.aspectRatio = resolution.x / resolution.y;
            _videoAspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        }

        private void SetupVideoPlayer()
        {
            _videoPlayer = gameObject.AddComponent<VideoPlayer>();
            _videoPlayer.playOnAwake = false;
            _videoPlayer.waitForFirstFrame = false;
            _videoPlayer.Stop();

            _videoPlayer.aspectRatio = VideoAspectRatio.FitInside;
            // APIOnly sends audio to the sample provider API instead of playing it directly;
            // VideoPlayerAudioHandler takes it from there.
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.APIOnly;
        }

        private void OnPreparedCompleted(VideoPlayer player)
        {
            // Unsubscribed first so this runs once per Prepare. The next three settings last only
            // until OnFrameReady reverts them.
            _videoPlayer.prepareCompleted -= OnPreparedCompleted;
            _videoPlayer.waitForFirstFrame = true;
            _videoPlayer.skipOnDrop = false;
            _videoPlayer.sendFrameReadyEvents = true;

            if (_videoPlayer.audioTrackCount > 0)
            {
                try
                {
                    _audioHandler = new VideoPlayerAudioHandler(_videoPlayer, TrackIndex);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error creating AudioSampleProvider: " + e.Message);
                    // With no audio handler, the player keeps time with its InternalTime clock.
                    _videoPlayer.timeReference = VideoTimeReference.InternalTime;
                    _audioHandler = null;
                }
            }
            else
            {
                _videoPlayer.timeReference = VideoTimeReference.InternalTime;
                _audioHandler = null;
            }

            _videoPlayer.frameReady += OnFrameReady;
            // Playing here produces the first frame, and OnFrameReady then pauses on it.
            _videoPlayer.Play();

            var resolution = new Vector2(_videoPlayer.width, _videoPlayer.height);
            SetupDisplay(resolution);
        }

        private void OnFrameReady(VideoPlayer sender, long frame)
        {
            // One-shot: only the first frame is needed to mark the player ready.
            _videoPlayer.frameReady -= OnFrameReady;
            _videoPlayer.Pause();
            _videoPlayer.sendFrameReadyEvents = false;
            _videoPlayer.skipOnDrop = true;
            _videoPlayer.waitForFirstFrame = false;
            _isPlayerReady = true;

            VideoReadyToBePlayed.Invoke();
        }

        private void CleanUpRenderTexture()
        {
            if (_videoRenderTexture == null)
            {
                return;
            }

            _videoRenderTexture.Release();
            // The field is not cleared, but a destroyed Unity object compares equal to null, so
            // SetupDisplay treats it as missing.
            DestroyImmediate(_videoRenderTexture);
        }

        #endregion
    }
}
