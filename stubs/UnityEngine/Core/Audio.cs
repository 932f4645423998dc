/*
 * Imitates Unity's audio types with no sound output. AudioSettings keeps one configuration that
 * Reset replaces before raising its change event. AudioClip keeps its samples in one flat
 * interleaved float array. AudioSource works out its position and isPlaying from game time, and
 * its engine tick ends non-looping playback once the clip's length has passed.
 */
using System;

namespace UnityEngine
{
    public enum AudioSpeakerMode { Raw = 0, Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    /// <summary>Audio settings of a silent device (48 kHz stereo, 1024-sample buffers).</summary>
    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);
        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        private static AudioConfiguration s_Config = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512,
        };

        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode speakerMode { get => s_Config.speakerMode; set => s_Config.speakerMode = value; }
        public static int outputSampleRate { get => s_Config.sampleRate; set => s_Config.sampleRate = value; }
        public static double dspTime => Time.realtimeSinceStartupAsDouble;
        public static AudioConfiguration GetConfiguration() => s_Config;

        public static bool Reset(AudioConfiguration config)
        {
            s_Config = config;
            try { OnAudioConfigurationChanged?.Invoke(false); } catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = s_Config.dspBufferSize; numBuffers = 4; }
        public static string GetSpatializerPluginName() => "";
        public static void SetSpatializerPluginName(string pluginName) { }
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        private float[] m_Data;

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => Create(name, lengthSamples, channels, frequency, stream, null, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
            => Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples <= 0) throw new ArgumentException("AudioClip.Create: invalid arguments");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public bool isReadyToPlay => true;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData => true;
        public bool ambisonic => false;
        public bool loadInBackground => false;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data == null) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = start + i < m_Data.Length ? m_Data[start + i] : 0f;
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data == null) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && start + i < m_Data.Length; i++) m_Data[start + i] = data[i];
            return true;
        }
    }

    /// <summary>A silent source: its state (clip, playing, time, volume) is kept over game time.</summary>
    public sealed class AudioSource : Behaviour, IEngineTick
    {
        private bool m_Playing;
        private bool m_Paused;
        private double m_Start;
        private float m_Time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool bypassEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isVirtual => false;

        public bool isPlaying => m_Playing && clip != null && (loop || (Time.timeAsDouble - m_Start) * pitch < clip.length);

        public float time
        {
            get => m_Playing ? (float)((Time.timeAsDouble - m_Start) * pitch) : m_Time;
            set { m_Time = value; if (m_Playing) m_Start = Time.timeAsDouble - value / Math.Max(1e-6f, pitch); }
        }

        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (!m_Paused) m_Time = 0f;
            m_Playing = true;
            m_Paused = false;
            m_Start = Time.timeAsDouble - m_Time / Math.Max(1e-6f, pitch);
        }
        /// <summary>
        /// These overloads ignore their delay or scheduled time and start playback at once, unlike
        /// Unity, which holds the start back until then.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayScheduled(double time) => Play();
        public void SetScheduledStartTime(double time) { }
        public void SetScheduledEndTime(double time) { }
        /// <summary>
        /// Does nothing in this stub, whereas Unity plays the given clip once on this source
        /// alongside its current clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
        public void Pause() { if (m_Playing) { m_Time = time; m_Playing = false; m_Paused = true; } }
        public void UnPause() { if (m_Paused) { m_Paused = false; m_Playing = true; m_Start = Time.timeAsDouble - m_Time / Math.Max(1e-6f, pitch); } }
        public void Stop() { m_Playing = false; m_Paused = false; m_Time = 0f; }
        public void Stop(bool stopOneShots) => Stop();
        /// <summary>
        /// Only zeroes the buffer because nothing is mixed here, whereas Unity fills it with the
        /// samples the source is currently outputting.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }

        internal override void Internal_OnEnable() { if (playOnAwake && clip != null) Play(); }
        internal override void Internal_OnDisable() { if (m_Playing) Pause(); }

        void IEngineTick.EngineTick()
        {
            if (m_Playing && clip != null && !loop && (Time.timeAsDouble - m_Start) * pitch >= clip.length) { m_Playing = false; m_Time = 0f; }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public static void GetOutputData(float[] samples, int channel) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
    }
}
