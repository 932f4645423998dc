/*
 * Wraps a native tone node created from a frequency; Connect and Disconnect pass the handle kept
 * by AudioNode to native calls.
 */
using Melvotra.Audio.MelvotraAudio;

namespace Melvotra.Audio
{
    internal class Tone : AudioNode
    {
        public Tone(float frequency) : base(MelvotraAudio.Tone.Create(frequency))
        {
        }

        public void Connect()
        {
            MelvotraAudio.Tone.Connect(Handle);
        }

        public void Disconnect()
        {
            MelvotraAudio.Tone.Disconnect(Handle);
        }
    }
}
