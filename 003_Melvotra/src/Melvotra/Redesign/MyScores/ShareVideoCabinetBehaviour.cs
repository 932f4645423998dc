/*
 * InitPopUp remembers the video path and initialises the player with it and the given resolution.
 * The play button toggles between pause and play, and Update shows the play icon whenever the
 * player is not playing. Sharing passes the same path to NativeWrapper.ShareVideo and reports it
 * to MixPanel with the scene "Cabinet". Closing the panel stops the player in OnClosed.
 */
using System.Collections.Generic;
using Melvotra.Framework;
using Melvotra.UI.Components;
using UnityEngine;

namespace Melvotra.Redesign.MyScores
{
    /// <summary>
    /// Plays a saved video from My Scores' recordings panel and shares the file.
    /// </summary>
    public class ShareVideoCabinetBehaviour : PanelBase
    {
        public MelvotraVideoPlayer VideoPlayer;
        public GameObject PlayIcon;

        private string currentVideo;

        public void InitPopUp(string videoAddress, Vector2 videoResolution)
        {
            currentVideo = videoAddress;
            VideoPlayer.Initialize(currentVideo, videoResolution);
            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        }

        public void OnPlayClick()
        {
            // A tap before the player is prepared does nothing and is not queued.
            if (VideoPlayer.IsPlaying)
                VideoPlayer.Pause();
            else if (VideoPlayer.IsPrepared)
                VideoPlayer.Play();
        }

        public void OnShareClick()
        {
            NativeWrapper.ShareVideo(currentVideo);
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.VideoRecordingShared, new Dictionary<string, string>
            {
                { "Path", currentVideo },
                { "Scene", "Cabinet" }
            });
        }

        public override void OnClosed()
        {
            base.OnClosed();
            // Runs after the base close handling, whichever way the panel was closed, not only
            // from OnCloseClick.
            VideoPlayer.Stop();
        }

        public void OnCloseClick()
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(this);
        }

        void Update()
        {
            PlayIcon.SetActive(!VideoPlayer.IsPlaying);
        }
    }
}
