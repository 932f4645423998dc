// Stand-in for the NatSuite recorder and reader plug-ins (NatCorder/NatReader): MP4Recorder writes frames and audio to a plain file of its own format (not MP4) under Application.temporaryCachePath, and MP4Reader reads that file back; only the members the code calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace NatSuite.Recorders.Clocks
{
    /// <summary>
    /// The recorder writes a header with a zero frame count and duration, then appends one tagged
    /// record for each committed frame or block of samples. FinishWriting seeks back to fill in the
    /// count and duration. The reader checks the magic and reads the size, rate and duration. Read
    /// yields only the video records and skips the audio ones.
    /// </summary>
    public interface IClock
    {
        long timestamp { get; }
    }

    // Nanoseconds since the clock was created.
    public sealed class RealtimeClock : IClock
    {
        readonly Stopwatch stopwatch = Stopwatch.StartNew();
        public long timestamp => stopwatch.Elapsed.Ticks * 100;
    }

    // Nanoseconds of a fixed interval (seconds) per tick; with autoTick each read advances one tick.
    public sealed class FixedIntervalClock : IClock
    {
        readonly double interval;
        readonly bool autoTick;
        long ticks;

        public FixedIntervalClock(double interval, bool autoTick = true) { this.interval = interval; this.autoTick = autoTick; }

        public long timestamp
        {
            get
            {
                long time = (long)(ticks * interval * 1e9);
                if (autoTick) ticks++;
                return time;
            }
        }
    }
}

namespace NatSuite.Recorders
{
    // File layout: "NSRC", width, height, frameRate, sampleRate, channelCount, frameCount, duration (seconds),
    // then records: 'V' timestamp byteCount pixels | 'A' timestamp sampleCount samples.
    public sealed class MP4Recorder
    {
        internal static readonly byte[] Magic = Encoding.ASCII.GetBytes("NSRC");
        internal const long CountsOffset = 24;

        readonly string path;
        readonly BinaryWriter writer;
        int frameCount;
        long firstFrameTime, lastFrameTime;
        readonly float frameRate;

        /// <summary>
        /// videoBitRate and keyframeInterval are ignored; frames are stored as raw, uncompressed
        /// bytes.
        /// </summary>
        public MP4Recorder(int width, int height, float frameRate, int sampleRate, int channelCount, int videoBitRate, int keyframeInterval)
        {
            this.frameRate = frameRate;
            path = Path.Combine(Application.temporaryCachePath, "recording_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".mp4");
            writer = new BinaryWriter(File.Create(path));
            writer.Write(Magic);
            writer.Write(width);
            writer.Write(height);
            writer.Write(frameRate);
            writer.Write(sampleRate);
            writer.Write(channelCount);
            writer.Write(0);
            writer.Write(0f);
        }

        public void CommitFrame<T>(T[] pixelBuffer, long timestamp) where T : unmanaged
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(pixelBuffer.AsSpan());
            writer.Write((byte)'V');
            writer.Write(timestamp);
            writer.Write(bytes.Length);
            writer.Write(bytes);
            if (frameCount++ == 0) firstFrameTime = timestamp;
            lastFrameTime = timestamp;
        }

        public void CommitSamples(float[] sampleBuffer, long timestamp)
        {
            writer.Write((byte)'A');
            writer.Write(timestamp);
            writer.Write(sampleBuffer.Length);
            writer.Write(MemoryMarshal.AsBytes(sampleBuffer.AsSpan()));
        }

        public Task<string> FinishWriting()
        {
            writer.Seek((int)CountsOffset, SeekOrigin.Begin);
            writer.Write(frameCount);
            writer.Write(frameCount == 0 ? 0f : (float)((lastFrameTime - firstFrameTime) / 1e9 + 1.0 / frameRate));
            writer.Dispose();
            return Task.FromResult(path);
        }
    }
}

namespace NatSuite.Readers
{
    // Reads the video frames of a file written by the MP4Recorder stand-in.
    public sealed class MP4Reader
    {
        readonly string path;
        public (int width, int height) frameSize { get; }
        public float frameRate { get; }
        public float duration { get; }

        public MP4Reader(string path)
        {
            this.path = path;
            using var reader = new BinaryReader(File.OpenRead(path));
            if (!reader.ReadBytes(4).AsSpan().SequenceEqual(Recorders.MP4Recorder.Magic)) throw new InvalidDataException("Not a recording: " + path);
            frameSize = (reader.ReadInt32(), reader.ReadInt32());
            frameRate = reader.ReadSingle();
            reader.BaseStream.Position = Recorders.MP4Recorder.CountsOffset + 4;
            duration = reader.ReadSingle();
        }

        public IEnumerable<(byte[] pixelBuffer, long timestamp)> Read()
        {
            using var reader = new BinaryReader(File.OpenRead(path));
            reader.BaseStream.Position = Recorders.MP4Recorder.CountsOffset + 8;
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                byte kind = reader.ReadByte();
                long timestamp = reader.ReadInt64();
                int length = reader.ReadInt32();
                if (kind == 'V') yield return (reader.ReadBytes(length), timestamp);
                else reader.BaseStream.Position += (long)length * sizeof(float);
            }
        }
    }
}
