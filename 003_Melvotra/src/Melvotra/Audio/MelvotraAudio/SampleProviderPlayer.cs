/*
 * P/Invoke bindings that let a native player node pull audio from a Unity AudioSampleProvider.
 * Create takes the provider id, format details and the provider's native consume-frames callback.
 * SampleFramesAvailable then reports how many new frames the provider holds, and the remaining
 * calls control playback. Position and seek values are in milliseconds. As with the other nodes,
 * the typed handle returned by Create releases itself through the Destroy export.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine.Experimental.Audio;

namespace Melvotra.Audio.MelvotraAudio
{
    internal class SampleProviderPlayer : NodeInterface
    {
        /// <summary>
        /// Cleanup passes the inherited raw handle to the native Destroy export.
        /// </summary>
        public class SampleProviderPlayerHandle : NodeHandle
        {
            protected override void Destroy()
            {
                SampleProviderPlayer.Destroy(handle);
            }
        }

        /// <summary>
        /// The consumeFrames delegate is marshalled as a function pointer, which stays valid only
        /// while the delegate object is still reachable from managed code.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Create", CallingConvention = CallingConvention.Cdecl)]
        public static extern SampleProviderPlayerHandle Create(uint providerId, uint sampleRate, uint channelCount, uint maxFrameCount, double length, AudioSampleProvider.ConsumeSampleFramesNativeFunction consumeFrames, double preloadTime);
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Destroy", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Destroy(IntPtr handle);
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Connect(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(NodeHandle handle);
        /// <summary>
        /// Reports a frame count to the native player; the frames themselves are obtained through
        /// the consume callback given to Create.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_SampleFramesAvailable", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SampleFramesAvailable(NodeHandle handle, uint frameCount);
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Reset", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Reset(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Play", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Play(NodeHandle handle);
        /// <summary>
        /// Returns the playback position in milliseconds as a double.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_GetPositionMs", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetPositionMs(NodeHandle handle);
        /// <summary>
        /// timeMs uses the same millisecond scale that GetPositionMs returns.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Seek", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Seek(NodeHandle handle, double timeMs);
        [DllImport("MelvotraAudio", EntryPoint = "SampleProviderPlayer_Pause", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Pause(NodeHandle handle);
    }
}
