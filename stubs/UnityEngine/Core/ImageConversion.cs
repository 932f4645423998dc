/*
 * Converts between encoded image files and Texture2D pixels using StbImageSharp and
 * StbImageWriteSharp. Decoding flips stb's top-down RGBA rows into the bottom-up Color32 array.
 * Every encoder calls TopDownRgba to flip the rows back before writing. The raw-array encoders
 * first use ToPixels to turn 4-, 3- or 1-byte pixels into Color32.
 */
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    /// <summary>Real image decoding (StbImageSharp) and encoding (StbImageWriteSharp).</summary>
    public static class ImageConversion
    {
        public static bool EnableLegacyPngGammaRuntimeLoadBehavior { get; set; }

        /// <summary>Decodes PNG/JPG/BMP/TGA/GIF/PSD into tex (resized to the image); false when the data is not an image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (img == null || img.Data == null) return false;
            int w = img.Width, h = img.Height;
            tex.Allocate(w, h, default);
            var px = tex.m_Pixels;
            var d = img.Data;
            // stb gives the top row first; Unity's row 0 is the bottom row.
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4;
                int dst = y * w;
                for (int x = 0; x < w; x++, src += 4)
                    px[dst + x] = new Color32(d[src], d[src + 1], d[src + 2], d[src + 3]);
            }
            tex.Apply();
            return true;
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        private static byte[] TopDownRgba(Color32[] pixels, int w, int h)
        {
            var bytes = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w;
                int dst = y * w * 4;
                for (int x = 0; x < w; x++, dst += 4)
                {
                    var c = pixels[src + x];
                    bytes[dst] = c.r; bytes[dst + 1] = c.g; bytes[dst + 2] = c.b; bytes[dst + 3] = c.a;
                }
            }
            return bytes;
        }

        private static byte[] WritePng(byte[] topDownRgba, int w, int h)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(topDownRgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        private static byte[] WriteJpg(byte[] topDownRgba, int w, int h, int quality)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WriteJpg(topDownRgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, Math.Max(1, Math.Min(100, quality)));
            return ms.ToArray();
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (tex.width == 0 || tex.height == 0) return null;
            return WritePng(TopDownRgba(tex.m_Pixels, tex.width, tex.height), tex.width, tex.height);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (tex.width == 0 || tex.height == 0) return null;
            return WriteJpg(TopDownRgba(tex.m_Pixels, tex.width, tex.height), tex.width, tex.height, quality);
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        public static byte[] EncodeToTGA(this Texture2D tex)
        {
            using var ms = new MemoryStream();
            new ImageWriter().WriteTga(TopDownRgba(tex.m_Pixels, tex.width, tex.height), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Unity writes OpenEXR data here, but this stub returns the same PNG bytes as EncodeToPNG.
        /// </summary>
        public static byte[] EncodeToEXR(this Texture2D tex) => EncodeToPNG(tex);

        private static Color32[] ToPixels(byte[] raw, GraphicsFormat format, uint width, uint height)
        {
            int n = (int)(width * height);
            var px = new Color32[n];
            bool bgra = format == GraphicsFormat.B8G8R8A8_UNorm || format == GraphicsFormat.B8G8R8A8_SRGB;
            int bpp = raw.Length >= n * 4 ? 4 : (raw.Length >= n * 3 ? 3 : 1);
            for (int i = 0; i < n; i++)
            {
                int o = i * bpp;
                if (bpp == 4) px[i] = bgra ? new Color32(raw[o + 2], raw[o + 1], raw[o], raw[o + 3]) : new Color32(raw[o], raw[o + 1], raw[o + 2], raw[o + 3]);
                else if (bpp == 3) px[i] = new Color32(raw[o], raw[o + 1], raw[o + 2], 255);
                else px[i] = new Color32(raw[o], raw[o], raw[o], 255);
            }
            return px;
        }

        /// <summary>Encodes raw pixels (bottom row first, as texture data) as PNG.</summary>
        public static NativeArray<byte> EncodeNativeArrayToPNG<T>(NativeArray<T> input, GraphicsFormat format, uint width, uint height, uint rowBytes = 0) where T : struct
        {
            // rowBytes is ignored and rows are taken as tightly packed, whereas Unity uses it as
            // the row stride.
            byte[] raw = input.ToByteArray();
            var px = ToPixels(raw, format, width, height);
            return new NativeArray<byte>(WritePng(TopDownRgba(px, (int)width, (int)height), (int)width, (int)height), Allocator.Persistent);
        }

        public static NativeArray<byte> EncodeNativeArrayToJPG<T>(NativeArray<T> input, GraphicsFormat format, uint width, uint height, uint rowBytes = 0, int quality = 75) where T : struct
        {
            byte[] raw = input.ToByteArray();
            var px = ToPixels(raw, format, width, height);
            return new NativeArray<byte>(WriteJpg(TopDownRgba(px, (int)width, (int)height), (int)width, (int)height, quality), Allocator.Persistent);
        }

        public static byte[] EncodeArrayToPNG(Array array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0)
        {
            byte[] raw = array is byte[] b ? b : NativeArray<byte>.StructArrayToBytes(array);
            var px = ToPixels(raw, format, width, height);
            return WritePng(TopDownRgba(px, (int)width, (int)height), (int)width, (int)height);
        }
    }
}
