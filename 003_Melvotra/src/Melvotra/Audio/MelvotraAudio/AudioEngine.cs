/*
 * Declares static P/Invoke bindings to engine-wide native functions in the library named by
 * MelvotraAudioLib, all using the Cdecl calling convention. The class holds no state of its own,
 * and each method calls its native export directly.
 */
using System;
using System.Runtime.InteropServices;

namespace Melvotra.Audio.MelvotraAudio
{
    class AudioEngine : NodeInterface
    {
        [DllImport(MelvotraAudioLib, EntryPoint = "AudioEngine_Start", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Start();

        [DllImport(MelvotraAudioLib, EntryPoint = "AudioEngine_Stop", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Stop();

        /// <summary>
        /// With default DllImport marshalling, the bool is passed as a four-byte integer.
        /// </summary>
        [DllImport(MelvotraAudioLib, EntryPoint = "AudioEngine_EnableInput", CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnableInput(bool enable);

        [DllImport(MelvotraAudioLib, EntryPoint = "AudioEngine_UiTick", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UiTick();

        [DllImport(MelvotraAudioLib, EntryPoint = "AudioEngine_GetFrameTime", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetFrameTime();
        /// <summary>
        /// The native side receives only a raw pointer, so any managed delegate behind it must stay
        /// alive for as long as native code may call it.
        /// </summary>
        [DllImport(MelvotraAudioLib, EntryPoint = "SetDebugFunction", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDebugFunction(IntPtr fp);
    }
}
