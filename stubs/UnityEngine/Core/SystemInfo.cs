/*
 * Reports host values: device model and id come from Linux system files, falling back to the
 * machine name, and are cached after the first read; most graphics and hardware values are fixed
 * constants, not queried.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum BatteryStatus { Unknown = 0, Charging = 1, Discharging = 2, NotCharging = 3, Full = 4 }

    /// <summary>Values of this machine where they are cheap to read.</summary>
    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        private static string s_DeviceModel;
        private static string s_UniqueId;

        private static string ReadFirstLine(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; }
            catch (Exception) { return null; }
        }

        public static string deviceModel
        {
            get
            {
                if (s_DeviceModel != null) return s_DeviceModel;
                string product = ReadFirstLine("/sys/class/dmi/id/product_name");
                string vendor = ReadFirstLine("/sys/class/dmi/id/sys_vendor");
                if (string.IsNullOrEmpty(product)) s_DeviceModel = "PC";
                else s_DeviceModel = string.IsNullOrEmpty(vendor) ? product : product + " (" + vendor + ")";
                return s_DeviceModel;
            }
        }

        public static string deviceName => Environment.MachineName;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_UniqueId != null) return s_UniqueId;
                string seed = ReadFirstLine("/etc/machine-id") ?? ReadFirstLine("/var/lib/dbus/machine-id") ?? Environment.MachineName;
                using var sha = SHA1.Create();
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(seed));
                var sb = new StringBuilder();
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                s_UniqueId = sb.ToString();
                return s_UniqueId;
            }
        }

        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return OperatingSystemFamily.Windows;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return OperatingSystemFamily.MacOSX;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return OperatingSystemFamily.Linux;
                return OperatingSystemFamily.Other;
            }
        }

        /// <summary>Megabytes of memory available to this process's runtime.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Reports 0, where Unity gives the graphics card's memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsShaderLevel => 50;
        public static bool graphicsMultiThreaded => false;
        public static int maxTextureSize => 16384;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
        public static bool supportsGyroscope => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsLocationService => false;
        public static bool supportsVibration => false;
        public static bool supportsAudio => true;
        public static bool supportsInstancing => false;
        public static bool supportsComputeShaders => false;
        public static bool supportsAsyncGPUReadback => false;
        public static float batteryLevel => -1f;
        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
        /// <summary>
        /// Always true, unlike Unity, which returns false for formats the device cannot sample.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }
}
