using System.Runtime.InteropServices;
using Melvotra.Audio.MelvotraAudio;
using UnityEngine.Experimental.Audio;

namespace Melvotra.Audio
{
    /// <summary>
    /// Plays the audio of a video, supplied by Unity's AudioSampleProvider, through the native
    /// engine. The node is connected as soon as it is constructed.
    /// </summary>
    public class SampleProviderPlayer:AudioNode
    {
        /// <summary>
        /// Seconds of audio the native player buffers in advance.
        /// </summary>
        private const double preloadTime = 0.1; // in seconds

        public SampleProviderPlayer(AudioSampleProvider audioSampleProvider, double videoLength) : base(
            MelvotraAudio.SampleProviderPlayer.Create(audioSampleProvider.id, audioSampleProvider.sampleRate, audioSampleProvider.channelCount,
                audioSampleProvider.maxSampleFrameCount, videoLength,
                AudioSampleProvider.consumeSampleFramesNativeFunction, preloadTime))
        {
            /*
             * The following line sets a threshold that is used to call the delegate
             * set with sampleFramesAvailable. In this case the threshold is 3/4 of 
             * the total available sample frame count in the buffer. This is done 
             * to minimize multiple calls back to the player, but may require more
             * memory if the threshold is configured too high.
             */
            audioSampleProvider.freeSampleFrameCountLowThreshold = audioSampleProvider.maxSampleFrameCount * 3 / 4;
            // Connected only after the threshold has been set.
            Connect();
        }

        public void Connect()
        {
            MelvotraAudio.SampleProviderPlayer.Connect(Handle);
        }

        public void Disconnect()
        {
            MelvotraAudio.SampleProviderPlayer.Disconnect(Handle);
        }

        public void Play()
        {
            MelvotraAudio.SampleProviderPlayer.Play(Handle);
        }

        /// <summary>
        /// Only resets the native player. timeMs is not passed on.
        /// </summary>
        public void Seek(double timeMs)
        {
            MelvotraAudio.SampleProviderPlayer.Reset(Handle);
        }

        public void Pause()
        {
            MelvotraAudio.SampleProviderPlayer.Pause(Handle);
        }

        public void SampleFramesAvailable(uint frameCount)
        {
            MelvotraAudio.SampleProviderPlayer.SampleFramesAvailable(Handle, frameCount);
        }

        /// <summary>
        /// The native playback position, in milliseconds.
        /// </summary>
        public double position => MelvotraAudio.SampleProviderPlayer.GetPositionMs(Handle);
    }
}
