/*
 * The window size and mode are held in static fields, while other display facts are fixed, such as
 * dpi at 96 and msaaSamples at 1. ResetState puts the changed fields back to their startup values.
 */
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
    }

    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct RefreshRate : IEquatable<RefreshRate>, IComparable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
        public bool Equals(RefreshRate other) => value == other.value;
        public int CompareTo(RefreshRate other) => value.CompareTo(other.value);
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private RefreshRate m_RefreshRate;

        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }
        public RefreshRate refreshRateRatio { get => m_RefreshRate; set => m_RefreshRate = value; }

        [Obsolete("Resolution.refreshRate is obsolete. Use refreshRateRatio instead.")]
        public int refreshRate { get => (int)Math.Round(m_RefreshRate.value); set => m_RefreshRate = new RefreshRate { numerator = (uint)value, denominator = 1 }; }

        internal static Resolution Make(int w, int h, uint hz) => new Resolution { m_Width = w, m_Height = h, m_RefreshRate = new RefreshRate { numerator = hz, denominator = 1 } };

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} x {1} @ {2}Hz", m_Width, m_Height, m_RefreshRate.value);
    }

    /// <summary>The window/display: 1920x1080 by default; SetResolution changes width/height (not currentResolution, the display's).</summary>
    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;
        private static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;
        private static ScreenOrientation s_Orientation = ScreenOrientation.LandscapeLeft;

        public static int width => s_Width;
        public static int height => s_Height;
        public static float dpi => 96f;
        public static Resolution currentResolution => Resolution.Make(1920, 1080, 60);
        public static Resolution[] resolutions => new[]
        {
            Resolution.Make(1280, 720, 60), Resolution.Make(1366, 768, 60), Resolution.Make(1600, 900, 60), Resolution.Make(1920, 1080, 60),
        };
        public static Rect safeArea => new Rect(0f, 0f, s_Width, s_Height);
        public static Rect[] cutouts => new Rect[0];
        public static bool fullScreen
        {
            get => s_Mode != FullScreenMode.Windowed;
            set => s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static FullScreenMode fullScreenMode { get => s_Mode; set => s_Mode = value; }
        public static ScreenOrientation orientation
        {
            get => s_Orientation;
            // Setting AutoRotation or Unknown is ignored here, whereas Unity treats AutoRotation
            // as a request to rotate according to the autorotateTo flags.
            set { if (value != ScreenOrientation.AutoRotation && value != ScreenOrientation.Unknown) s_Orientation = value; }
        }
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static float brightness { get; set; } = 1f;
        public static int msaaSamples => 1;

        public static void SetResolution(int width, int height, bool fullscreen)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        /// <summary>
        /// Every overload ignores the preferred refresh rate.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
            => SetResolution(width, height, fullscreen);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width > 0) s_Width = width;
            if (height > 0) s_Height = height;
            s_Mode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
            => SetResolution(width, height, fullscreenMode);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
            => SetResolution(width, height, fullscreenMode);

        internal static void ResetState()
        {
            s_Width = 1920;
            s_Height = 1080;
            s_Mode = FullScreenMode.FullScreenWindow;
            s_Orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}
