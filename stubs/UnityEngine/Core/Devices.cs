using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WebCamKind { WideAngle = 1, Telephoto = 2, ColorAndDepth = 3, UltraWideAngle = 4 }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
        public WebCamKind kind { get; internal set; }
        public string depthCameraName { get; internal set; }
        public bool isAutoFocusPointSupported => false;
        public Resolution[] availableResolutions => null;
    }

    /// <summary>No camera is attached: devices is empty; a texture played anyway stays blank.</summary>
    public sealed class WebCamTexture : Texture
    {
        private bool m_Playing;
        private readonly Color32[] m_Blank = new Color32[16 * 16];

        public WebCamTexture() : this("", 640, 480, 30) { }
        public WebCamTexture(string deviceName) : this(deviceName, 640, 480, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) : this("", requestedWidth, requestedHeight, requestedFPS) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName, requestedWidth, requestedHeight, 30) { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
            m_Width = 16;
            m_Height = 16;
        }

        public static WebCamDevice[] devices => new WebCamDevice[0];
        public string deviceName { get; set; }
        public float requestedFPS { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying => m_Playing;
        public bool didUpdateThisFrame => false;
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;
        public Vector2? autoFocusPoint { get; set; }
        public bool isDepth => false;

        public void Play()
        {
            if (devices.Length == 0)
            {
                Debug.LogError("Cannot start webcam: no device found");
                return;
            }
            m_Playing = true;
        }
        public void Pause() => m_Playing = false;
        public void Stop() => m_Playing = false;
        public Color GetPixel(int x, int y) => new Color(0, 0, 0, 0);
        public Color[] GetPixels() => new Color[m_Width * m_Height];
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) => new Color[blockWidth * blockHeight];
        public Color32[] GetPixels32() => (Color32[])m_Blank.Clone();
        public Color32[] GetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_Blank.Length) return GetPixels32();
            Array.Clear(colors, 0, colors.Length);
            return colors;
        }
    }

    /// <summary>An ICMP ping stand-in: done after a frame with a time of 1 ms (no packet is sent); with MELVOTRA_SERVER set,
    /// where every request goes, only once that server accepts a connection (a ping that gets no reply is never done).</summary>
    public sealed class Ping
    {
        private readonly int m_Frame;
        private bool m_Destroyed;
        private readonly System.Threading.Tasks.Task<bool> m_Reached;

        public Ping(string address)
        {
            ip = address;
            m_Frame = Time.frameCount;
            string server = Environment.GetEnvironmentVariable("MELVOTRA_SERVER");
            m_Reached = !Uri.TryCreate(server?.Trim() ?? "", UriKind.Absolute, out Uri uri) ? System.Threading.Tasks.Task.FromResult(true)
                : System.Threading.Tasks.Task.Run(async () => { try { using var tcp = new System.Net.Sockets.TcpClient(); await tcp.ConnectAsync(uri.Host, uri.Port); return true; } catch (Exception) { return false; } });
        }

        public string ip { get; }
        public bool isDone => !m_Destroyed && Time.frameCount > m_Frame && m_Reached.IsCompleted && m_Reached.Result;
        public int time => isDone ? 1 : -1;
        public void DestroyPing() => m_Destroyed = true;
    }

    public class GUIUtility
    {
        private static string s_CopyBuffer = "";
        /// <summary>The clipboard (kept in memory).</summary>
        public static string systemCopyBuffer { get => s_CopyBuffer; set => s_CopyBuffer = value ?? ""; }
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => guiPoint;
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) => screenPoint;
        public static void ExitGUI() { }
        internal static void ResetState() { s_CopyBuffer = ""; hotControl = 0; keyboardControl = 0; }
    }

    /// <summary>
    /// Immediate-mode GUI: nothing is drawn; a button (OnGUI runs once a frame) is pressed in the frame when the mouse's left button is released
    /// over its rect, in GUI coordinates (from the screen's top left).
    /// </summary>
    public class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static bool changed { get; set; }
        public static bool Button(Rect position, string text) => Released(position);
        public static bool Button(Rect position, Texture image) => Released(position);
        public static bool Button(Rect position, GUIContent content) => Released(position);
        public static bool Button(Rect position, string text, GUIStyle style) => Released(position);
        private static bool Released(Rect position) => Input.GetMouseButtonUp(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text) { }
        /// <summary>
        /// Returns the text unchanged because no typing reaches the field here, whereas Unity
        /// returns the edited string.
        /// </summary>
        public static string TextField(Rect position, string text) => text;
        /// <summary>
        /// Returns the value unchanged and never flips on a click as a Unity toggle does.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text) => value;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Always false here, unlike Unity, which returns true in the frame the button is clicked,
        /// and unlike GUI.Button in this stub, which checks the mouse.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    public sealed class GUILayoutOption { }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only fontSize, alignment, fontStyle and wordWrap, so richText, font and normal
        /// keep their defaults, unlike Unity, which copies the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; alignment = other.alignment; fontStyle = other.fontStyle; wordWrap = other.wordWrap; } }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public Font font { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public static GUIStyle none => new GUIStyle();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(Texture image) { this.image = image; }
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public static GUIContent none => new GUIContent("");
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    /// <summary>Java interop exists only on Android; constructing one here throws, as Unity does off Android.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new PlatformNotSupportedException("AndroidJavaObject is only available on Android (" + className + ")");
        }
        protected AndroidJavaObject() { }
        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => default;
        public FieldType Get<FieldType>(string fieldName) => default;
        public void Set<FieldType>(string fieldName, FieldType val) { }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public FieldType GetStatic<FieldType>(string fieldName) => default;
        public void SetStatic<FieldType>(string fieldName, FieldType val) { }
        public IntPtr GetRawObject() => IntPtr.Zero;
        public IntPtr GetRawClass() => IntPtr.Zero;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterfaceName;
        public AndroidJavaProxy(string javaInterface) { javaInterfaceName = javaInterface; }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }
}

namespace UnityEngine.Experimental.Audio
{
    /// <summary>
    /// Provides a video's audio samples to native code. The stand-in decodes nothing: the native consume
    /// function hands out silence, and no sampleFramesAvailable event is raised.
    /// </summary>
    public class AudioSampleProvider : IDisposable
    {
        public delegate void SampleFramesHandler(AudioSampleProvider provider, uint sampleFrameCount);
        public delegate uint ConsumeSampleFramesNativeFunction(uint providerId, IntPtr interleavedSampleFrames, uint sampleFrameCount);

        private static readonly Dictionary<uint, AudioSampleProvider> s_Providers = new Dictionary<uint, AudioSampleProvider>();
        private static uint s_NextId = 1;

        /// <summary>Kept alive for the lifetime of the process, as native code holds its pointer.</summary>
        public static readonly ConsumeSampleFramesNativeFunction consumeSampleFramesNativeFunction = ConsumeSilence;

        private static uint ConsumeSilence(uint providerId, IntPtr interleavedSampleFrames, uint sampleFrameCount)
        {
            ushort channels = 2;
            lock (s_Providers) if (s_Providers.TryGetValue(providerId, out var p)) channels = p.channelCount;
            if (interleavedSampleFrames != IntPtr.Zero && sampleFrameCount > 0)
            {
                var zeros = new float[sampleFrameCount * channels];
                System.Runtime.InteropServices.Marshal.Copy(zeros, 0, interleavedSampleFrames, zeros.Length);
            }
            return sampleFrameCount;
        }

        public event SampleFramesHandler sampleFramesAvailable;
        public event SampleFramesHandler sampleFramesOverflow;

        internal AudioSampleProvider(Object owner, ushort trackIndex, ushort channelCount, uint sampleRate)
        {
            lock (s_Providers)
            {
                id = s_NextId++;
                s_Providers[id] = this;
            }
            this.owner = owner;
            this.trackIndex = trackIndex;
            this.channelCount = channelCount;
            this.sampleRate = sampleRate;
            maxSampleFrameCount = sampleRate;
        }

        public uint id { get; }
        public ushort trackIndex { get; }
        public Object owner { get; }
        public bool valid => s_Providers.ContainsKey(id);
        public ushort channelCount { get; }
        public uint sampleRate { get; }
        public uint maxSampleFrameCount { get; }
        public uint availableSampleFrameCount => 0;
        public uint freeSampleFrameCount => maxSampleFrameCount;
        public uint freeSampleFrameCountLowThreshold { get; set; }
        public bool enableSampleFramesAvailableEvents { get; set; }
        public bool enableSilencePadding { get; set; } = true;
        public uint sampleFramesAvailableEventThreshold { get; set; }

        public uint ConsumeSampleFrames(Unity.Collections.NativeArray<float> sampleFrames)
        {
            for (int i = 0; i < sampleFrames.Length; i++) sampleFrames[i] = 0f;
            return (uint)(sampleFrames.Length / Math.Max(1, (int)channelCount));
        }

        public void Dispose()
        {
            lock (s_Providers) s_Providers.Remove(id);
            sampleFramesAvailable = null;
            sampleFramesOverflow = null;
        }
    }
}

namespace UnityEngine.Experimental.Video
{
    public static class VideoPlayerExtensions
    {
        public static UnityEngine.Experimental.Audio.AudioSampleProvider GetAudioSampleProvider(this UnityEngine.Video.VideoPlayer vp, ushort trackIndex)
        {
            ushort count = vp.controlledAudioTrackCount;
            if (trackIndex >= count && count > 0)
                throw new ArgumentOutOfRangeException(nameof(trackIndex), trackIndex, "VideoPlayer is currently configured with " + count + " tracks.");
            return new UnityEngine.Experimental.Audio.AudioSampleProvider(vp, trackIndex, vp.GetAudioChannelCount(trackIndex), vp.GetAudioSampleRate(trackIndex));
        }
    }
}
