/*
 * P/Invoke bindings to the native MelvotraAudio library for a note-recognizer node. Create returns
 * a typed handle, and the other calls take that handle to connect or disconnect the node, start or
 * stop it, load a score event sequence and poll the latest analysis result. Every entry point uses
 * the Cdecl convention and an explicit export name.
 */
using System;
using System.Runtime.InteropServices;

namespace Melvotra.Audio.MelvotraAudio
{
    internal class NoteRecognizer : NodeInterface
    {
        /// <summary>
        /// The handle subclass routes cleanup to the native Destroy export, passing it the raw
        /// pointer held in the inherited handle field.
        /// </summary>
        public class NoteRecognizerHandle : NodeHandle
        {
            protected override void Destroy()
            {
                NoteRecognizer.Destroy(handle);
            }
        }

        /// <summary>
        /// The configuration struct is marshalled by value into the native constructor.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_Create", CallingConvention = CallingConvention.Cdecl)]
        public static extern NoteRecognizerHandle Create(Melvotra.Audio.NoteRecognizer.Configuration configuration);
        /// <summary>
        /// Destroy takes a raw IntPtr rather than a NodeHandle because it is called from inside the
        /// handle's own cleanup.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_Destroy", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Destroy(IntPtr handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_Connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Connect(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_Disconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_Start", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Start(NodeHandle handle);
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_Stop", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Stop(NodeHandle handle);
        /// <summary>
        /// [In, Out] copies the array to native code and back, so changes the native side makes to
        /// the elements become visible to the caller; the element count is passed separately from
        /// the array.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_SetScoreEventSequence", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetScoreEventSequence(NodeHandle handle, [In, Out] EventSequence.Event[] events, uint eventsCount);
        /// <summary>
        /// With no MarshalAs, both the bool return and the ref bool are marshalled as 4-byte Win32
        /// BOOL values; the ref parameters carry the result, an input flag and an overflow count
        /// back to the caller.
        /// </summary>
        [DllImport("MelvotraAudio", EntryPoint = "MelvotraAudio_NoteRecognizer_GetLastResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetLastResult(NodeHandle handle, ref Melvotra.Audio.NoteRecognizer.AnalysisResult analysisResult, ref bool receivedInput, ref uint overflowCount);
    }
}
