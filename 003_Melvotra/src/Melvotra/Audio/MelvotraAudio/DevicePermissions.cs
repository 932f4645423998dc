/*
 * Binds two native calls for microphone access: one starts the permission request, and the other
 * reports its progress as a MicrophoneCaptureResult.
 */
using System.Runtime.InteropServices;
using UnityEngine.Android;

namespace Melvotra.Audio.MelvotraAudio
{
    class DevicePermissions : NodeInterface
    {
        [DllImport(MelvotraAudioLib, EntryPoint = "DevicePermissions_RequestMicrophoneCapture", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RequestMicrophoneCapture();

        [DllImport(MelvotraAudioLib, EntryPoint = "DevicePermissions_GetMicrophoneCaptureStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern MicrophoneCaptureResult GetMicrophoneCaptureStatus();

        /// <summary>
        /// Values must match the native integers: Idle 0, Pending 1, Authorized 10, Denied 11,
        /// DeniedDontAskAgain 12 and Restricted 13.
        /// </summary>
        public enum MicrophoneCaptureResult { Idle, Pending, Authorized = 10, Denied, DeniedDontAskAgain, Restricted };
    }
}
