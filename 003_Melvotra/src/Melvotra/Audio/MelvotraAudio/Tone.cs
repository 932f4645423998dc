/*
 * P/Invoke bindings for a native tone node. The node is created from a single frequency, connected
 * or disconnected through its handle, and destroyed when that handle releases its raw pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Melvotra.Audio.MelvotraAudio
{
    internal class Tone : NodeInterface
    {
        /// <summary>
        /// Cleanup passes the inherited raw handle to the native Tone_Destroy export.
        /// </summary>
        public class ToneHandle : NodeHandle
        {
            protected override void Destroy()
            {
                Tone.Destroy(handle);
            }
        }

        /// <summary>
        /// The frequency is a single-precision float and is fixed at creation, since no setter is
        /// exposed.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "Tone_Create", CallingConvention = CallingConvention.Cdecl)]
        public static extern ToneHandle Create(float frequency);
        [DllImport("MelvotraAudio", EntryPoint = "Tone_Connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Connect(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "Tone_Disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "Tone_Destroy", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Destroy(IntPtr handle);
    }
}
