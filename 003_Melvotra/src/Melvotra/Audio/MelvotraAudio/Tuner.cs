/*
 * P/Invoke bindings for a native tuner node. Create takes a configuration struct, and the other
 * calls use the returned handle to connect, start and stop the node, change its reference tuning
 * frequency and read the latest analysis. The typed handle releases the node by passing its raw
 * pointer to the Destroy export.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Melvotra.Audio.MelvotraAudio
{
    internal class Tuner : NodeInterface
    {
        /// <summary>
        /// Cleanup passes the inherited raw handle to the native Destroy export.
        /// </summary>
        public class TunerHandle : NodeHandle
        {
            protected override void Destroy()
            {
                Tuner.Destroy(handle);
            }
        }

        /// <summary>
        /// The configuration struct is marshalled by value.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_Create", CallingConvention = CallingConvention.Cdecl)]
        public static extern TunerHandle Create(Melvotra.Audio.Tuner.Configuration configuration);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_Destroy", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Destroy(IntPtr handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_Connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Connect(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_Disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_Start", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Start(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_Stop", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Stop(NodeHandle handle);
        /// <summary>
        /// The reference frequency is passed as a double, unlike the float used by Tone.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_SetReferenceTuningFrequency", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetReferenceTuningFrequency(NodeHandle handle, double referenceTuningFrequency);
        /// <summary>
        /// The call returns nothing, so all of its data comes back through three out parameters
        /// that the caller need not initialize; the bool is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_Tuner_GetLastResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetLastResult(NodeHandle handle, out Melvotra.Audio.Tuner.AnalysisResultInternal analysisResult, out bool receivedInput, out uint overflowCount);
    }
}
