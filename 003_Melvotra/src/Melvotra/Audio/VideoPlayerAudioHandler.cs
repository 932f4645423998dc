/*
 * Routes a Unity VideoPlayer's audio track through the native engine and makes the video follow
 * the engine's clock. The constructor takes the track's AudioSampleProvider, forwards its
 * frame-available events to a SampleProviderPlayer, switches the video to external time and starts
 * engine IO. Update or SyncVideoPlayerTime then has to run regularly to copy the engine frame time
 * into the video. Dispose undoes these steps and nulls the fields; Play, Pause, Stop and Seek must
 * not be called afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Experimental.Video;
using UnityEngine.Experimental.Audio;

namespace Melvotra.Audio
{
    public class VideoPlayerAudioHandler
    {
        public ushort AudioTrack { get; }
        private AudioEngineBehaviour _audioEngine;

        private VideoPlayer _videoPlayer;
        private AudioSampleProvider _audioSampleProvider;
        private SampleProviderPlayer _audioPlayer;

        public VideoPlayerAudioHandler(VideoPlayer videoPlayer, ushort audioTrack = 0)
        {
            _videoPlayer = videoPlayer;
            AudioTrack = audioTrack;
            _audioSampleProvider = _videoPlayer.GetAudioSampleProvider(AudioTrack);
            // Events are switched on before subscribing, otherwise sampleFramesAvailable is not
            // raised.
            _audioSampleProvider.enableSampleFramesAvailableEvents = true;
            _audioSampleProvider.sampleFramesAvailable += SampleFramesAvailable;
            _audioPlayer = new SampleProviderPlayer(_audioSampleProvider, _videoPlayer.length);
            // With ExternalTime, the video advances only when externalReferenceTime is set, which
            // Update does from the engine clock.
            _videoPlayer.timeReference = VideoTimeReference.ExternalTime;
            AudioEngineBehaviour.Instance.StartIO();
        }

        public void Update()
        {
            // A null player means Dispose has already run.
            if (_videoPlayer == null) return;
            _videoPlayer.externalReferenceTime = AudioEngineBehaviour.Instance.frameTime;
        }

        public void Dispose()
        {
            // Runs first, while _audioPlayer is still set.
            Stop();
            _audioPlayer?.Disconnect();
            _audioPlayer = null;
            _videoPlayer = null;
            AudioEngineBehaviour.Instance?.StopIO();
            if (_audioSampleProvider != null)
            {
                _audioSampleProvider.sampleFramesAvailable -= SampleFramesAvailable;
                _audioSampleProvider.Dispose();
                _audioSampleProvider = null;
                GC.Collect();
            }
        }

        public void SyncVideoPlayerTime()
        {
            if (_videoPlayer == null) return;
            _videoPlayer.externalReferenceTime = AudioEngineBehaviour.Instance.frameTime;
        }

        public void Play()
        {
            _audioPlayer.Play();
        }

        public void Pause()
        {
            _audioPlayer.Pause();
        }

        public void Stop()
        {
            // Seek(0) rewinds the player before it is paused.
            _audioPlayer.Seek(0);
            _audioPlayer.Pause();
        }

        private void SampleFramesAvailable(AudioSampleProvider provider, uint frameCount)
        {
            // Ignores events coming from any other provider.
            if (provider.id != _audioSampleProvider.id) return;
            _audioPlayer.SampleFramesAvailable(frameCount);
        }

        // This method exists to decouple the VideoPlayerAudioHandler interface from SampleProviderPlayer, for future flexibility of input from a conventional AudioClip.
        public void Seek(double timeInSeconds)
        {
            // Converts seconds to milliseconds; for example, 2.5 s becomes 2500.
            _audioPlayer.Seek(timeInSeconds * 1000);
        }
    }
}
