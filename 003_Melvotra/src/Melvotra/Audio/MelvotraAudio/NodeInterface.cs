/*
 * Base class that gives native binding classes one shared DllImport library name.
 */
namespace Melvotra.Audio.MelvotraAudio
{
    public abstract class NodeInterface
    {
        protected const string MelvotraAudioLib = "MelvotraAudio";
    }
}
