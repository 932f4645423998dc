/*
 * Playback is imitated by a timeline on the game clock. Play records a start time, and time, frame
 * and isPlaying are worked out from Time, or from externalReferenceTime, each time they are read.
 * Prepare, Play and setting time only raise flags, and EngineTick fires prepareCompleted, started
 * and seekCompleted on the next engine tick. It then fires frameReady and loopPointReached from
 * the elapsed time, so none of these events comes from inside the call that caused it. Unity
 * instead opens and decodes the media and finishes Prepare asynchronously.
 */
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoTimeSource { AudioDSPTimeSource = 0, GameTimeSource = 1 }
    public enum VideoTimeReference { Freerun = 0, InternalTime = 1, ExternalTime = 2 }
    public enum VideoTimeUpdateMode { DSPTime = 0, GameTime = 1, UnscaledGameTime = 2 }
    public enum Video3DLayout { No3D = 0, SideBySide3D = 1, OverUnder3D = 2 }

    /// <summary>A clip: a name with a length, size and frame rate (no media is decoded).</summary>
    public sealed class VideoClip : Object
    {
        public VideoClip() { }
        public VideoClip(string name, double length, uint width = 1920, uint height = 1080, double frameRate = 30)
        {
            this.name = name; this.length = length; this.width = width; this.height = height; this.frameRate = frameRate;
        }
        public string originalPath { get; set; } = "";
        public double length { get; set; }
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
        public double frameRate { get; set; } = 30;
        public uint width { get; set; } = 1920;
        public uint height { get; set; } = 1080;
        public ushort audioTrackCount { get; set; }
        public uint pixelAspectRatioNumerator => 1;
        public uint pixelAspectRatioDenominator => 1;
        public bool sRGB => true;
    }

    /// <summary>
    /// Plays nothing visible: a timeline over game time. After Play, isPlaying stays true for `length`
    /// seconds of Time (the clip's length, or the stand-in-settable length for URL sources), then the
    /// loop point is reached.
    /// </summary>
    [RequireComponent(typeof(Transform))]
    public sealed class VideoPlayer : Behaviour, IEngineTick
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler started;
        public event EventHandler frameDropped;
        public event ErrorEventHandler errorReceived;
        public event EventHandler seekCompleted;
        public event TimeEventHandler clockResyncOccurred;
        public event FrameReadyEventHandler frameReady;

        private bool m_Playing;
        private bool m_Paused;
        private bool m_Prepared;
        private double m_Time;
        private double m_StartGameTime;
        private double m_Length = -1;
        private bool m_PendingPrepared, m_PendingStarted, m_PendingSeek;
        private long m_LastFrame = -1;
        private string m_Url = "";
        private VideoClip m_Clip;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get => m_Url; set { m_Url = value ?? ""; source = VideoSource.Url; m_Prepared = false; } }
        public VideoClip clip { get => m_Clip; set { m_Clip = value; source = VideoSource.VideoClip; m_Prepared = false; } }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public Camera targetCamera { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Renderer targetMaterialRenderer { get; set; }
        public string targetMaterialProperty { get; set; } = "_MainTex";
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public float targetCameraAlpha { get; set; } = 1f;
        public Video3DLayout targetCamera3DLayout { get; set; }
        /// <summary>
        /// Only the target render texture is returned, so this is null in the other render modes.
        /// Unity gives the texture that holds the current frame.
        /// </summary>
        public Texture texture => targetTexture;
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public bool isLooping { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool canSetTime => true;
        public bool canSetSkipOnDrop => true;
        public bool canSetPlaybackSpeed => true;
        public bool canSetTimeSource => true;
        public bool canStep => true;
        public VideoTimeSource timeSource { get; set; } = VideoTimeSource.GameTimeSource;
        public VideoTimeReference timeReference { get; set; } = VideoTimeReference.Freerun;
        public VideoTimeUpdateMode timeUpdateMode { get; set; } = VideoTimeUpdateMode.GameTime;
        public double externalReferenceTime { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public ushort audioTrackCount => m_Clip != null ? m_Clip.audioTrackCount : (ushort)0;
        public ushort controlledAudioTrackCount { get; set; }
        public static ushort controlledAudioTrackMaxCount => 64;
        public bool isPrepared => m_Prepared;
        public bool isPaused => m_Paused;

        /// <summary>Seconds of media: the clip's length, else the value set here (stand-in), else 0.</summary>
        public double length
        {
            get => m_Length >= 0 ? m_Length : (m_Clip != null ? m_Clip.length : 0);
            set => m_Length = value;
        }

        public double frameRate => m_Clip != null ? m_Clip.frameRate : 30.0;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
        public uint width => m_Clip != null ? m_Clip.width : 0u;
        public uint height => m_Clip != null ? m_Clip.height : 0u;
        public uint pixelAspectRatioNumerator => 1;
        public uint pixelAspectRatioDenominator => 1;
        public double clockTime => Time.timeAsDouble;

        private double Now => timeUpdateMode == VideoTimeUpdateMode.UnscaledGameTime ? Time.unscaledTimeAsDouble : Time.timeAsDouble;

        /// <summary>Seconds played since Play: game time, or externalReferenceTime with VideoTimeReference.ExternalTime.</summary>
        private double Elapsed => timeReference == VideoTimeReference.ExternalTime
            ? externalReferenceTime
            : (Now - m_StartGameTime) * playbackSpeed;

        public double time
        {
            get => m_Playing ? Math.Min(Elapsed, isLooping || length <= 0 ? double.MaxValue : length) : m_Time;
            set
            {
                m_Time = Math.Max(0, value);
                if (m_Playing) m_StartGameTime = Now - m_Time / Math.Max(1e-6, playbackSpeed);
                m_PendingSeek = true;
            }
        }

        public long frame
        {
            get => (long)Math.Floor(time * frameRate);
            set => time = value / frameRate;
        }

        public bool isPlaying => m_Playing && (isLooping || Elapsed < length);

        public void Prepare()
        {
            if (m_Prepared) return;
            m_Prepared = true;
            m_PendingPrepared = true;
        }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            if (m_Playing) return;
            if (!m_Prepared) Prepare();
            if (!m_Paused && m_Time >= length && length > 0) m_Time = 0;
            m_Playing = true;
            m_Paused = false;
            m_StartGameTime = Now - m_Time / Math.Max(1e-6, playbackSpeed);
            m_PendingStarted = true;
        }

        public void Pause()
        {
            if (!m_Prepared) Prepare();
            if (m_Playing) m_Time = time;
            m_Playing = false;
            m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Prepared = false;
            m_Time = 0;
            m_LastFrame = -1;
        }

        public void StepForward()
        {
            if (m_Playing) Pause();
            m_Time = Math.Min(length, m_Time + 1.0 / frameRate);
        }

        /// <summary>
        /// These are fixed values or do nothing, because no media is opened. Unity reports each
        /// track's own language, channel count and sample rate, and enables tracks separately.
        /// </summary>
        public string GetAudioLanguageCode(ushort trackIndex) => "";
        public ushort GetAudioChannelCount(ushort trackIndex) => 2;
        public uint GetAudioSampleRate(ushort trackIndex) => 48000;
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public bool IsAudioTrackEnabled(ushort trackIndex) => true;
        private float m_Volume = 1f;
        private bool m_Mute;
        /// <summary>
        /// The track index is ignored. One volume and one mute flag are shared by all tracks, while
        /// Unity keeps them per track.
        /// </summary>
        public float GetDirectAudioVolume(ushort trackIndex) => m_Volume;
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_Volume = volume;
        public bool GetDirectAudioMute(ushort trackIndex) => m_Mute;
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_Mute = mute;
        public AudioSource GetTargetAudioSource(ushort trackIndex) => m_AudioSource;
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_AudioSource = source;
        private AudioSource m_AudioSource;

        internal override void Internal_OnEnable()
        {
            if (playOnAwake && (m_Clip != null || !string.IsNullOrEmpty(m_Url))) Play();
        }

        internal override void Internal_OnDisable()
        {
            if (m_Playing) Stop();
        }

        void IEngineTick.EngineTick()
        {
            if (m_PendingPrepared) { m_PendingPrepared = false; prepareCompleted?.Invoke(this); }
            if (m_PendingStarted) { m_PendingStarted = false; started?.Invoke(this); }
            if (m_PendingSeek) { m_PendingSeek = false; seekCompleted?.Invoke(this); }
            if (!m_Playing) return;
            double elapsed = Elapsed;
            if (sendFrameReadyEvents)
            {
                long f = (long)Math.Floor(Math.Min(elapsed, Math.Max(0, length)) * frameRate);
                if (f != m_LastFrame) { m_LastFrame = f; frameReady?.Invoke(this, f); }
            }
            if (length > 0 && elapsed >= length)
            {
                if (isLooping)
                {
                    if (timeReference != VideoTimeReference.ExternalTime) m_StartGameTime += length / Math.Max(1e-6, playbackSpeed);
                    loopPointReached?.Invoke(this);
                }
                else
                {
                    m_Playing = false;
                    m_Time = length;
                    loopPointReached?.Invoke(this);
                }
            }
            else if (length <= 0 && !isLooping)
            {
                m_Playing = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
