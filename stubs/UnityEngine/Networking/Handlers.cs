/*
 * Imitates Unity's download and upload handlers. A request's worker gets a stream from OpenSink,
 * writes the response body into it, then calls CloseSink, which marks the handler done and runs
 * CompleteContent. Until it is done, the buffer handler copies its memory stream on every read;
 * after that, it caches one array. The file handler writes to disk instead, and the texture
 * handler decodes in CompleteContent. Upload handlers only hold a byte array and a content type.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Receives the response body (the worker writes into the stream from OpenSink).</summary>
    public class DownloadHandler : IDisposable
    {
        private MemoryStream m_Buffer;
        private byte[] m_Data;
        private volatile bool m_Done;
        internal bool m_Disposed;

        protected DownloadHandler() { }

        public bool isDone => m_Done;
        public virtual string error { get; protected set; }
        public byte[] data => GetData();
        public string text => GetText();
        public NativeArrayBytes nativeData => new NativeArrayBytes(GetData());

        internal virtual Stream OpenSink()
        {
            m_Buffer = new MemoryStream();
            m_Data = null;
            return m_Buffer;
        }

        internal virtual void CloseSink(bool success)
        {
            m_Done = true;
            CompleteContent();
        }

        protected virtual byte[] GetData()
        {
            if (m_Data != null) return m_Data;
            if (m_Buffer == null) return null;
            if (!m_Done) return m_Buffer.ToArray();
            m_Data = m_Buffer.ToArray();
            return m_Data;
        }

        protected virtual string GetText()
        {
            var d = GetData();
            if (d == null) return null;
            string s = Encoding.UTF8.GetString(d);
            if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
            return s;
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        [Obsolete("Use ReceiveContentLengthHeader")]
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => m_Done ? 1f : 0f;

        public virtual void Dispose() { m_Disposed = true; }

        /// <summary>Stand-in for NativeArray&lt;byte&gt;.ReadOnly: holds the bytes.</summary>
        public readonly struct NativeArrayBytes
        {
            private readonly byte[] m_Bytes;
            public NativeArrayBytes(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
            public int Length => m_Bytes.Length;
            public byte this[int i] => m_Bytes[i];
            public byte[] ToArray() => (byte[])m_Bytes.Clone();
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
        public static string GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerBuffer)?.text;
    }

    /// <summary>Writes the body to a file (folders are created); removeFileOnAbort deletes it when the request fails or is aborted.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_Path;
        private readonly bool m_Append;
        private FileStream m_File;

        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            m_Path = Path.GetFullPath(path);
            m_Append = append;
        }

        public bool removeFileOnAbort { get; set; }

        internal override Stream OpenSink()
        {
            string dir = Path.GetDirectoryName(m_Path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            m_File = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            return m_File;
        }

        internal override void CloseSink(bool success)
        {
            try { m_File?.Dispose(); } catch (Exception) { }
            m_File = null;
            if (!success && removeFileOnAbort)
            {
                try { if (File.Exists(m_Path)) File.Delete(m_Path); } catch (Exception) { }
            }
            base.CloseSink(success);
        }

        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
        protected override string GetText() => throw new NotSupportedException("String access is not supported");
    }

    /// <summary>Decodes the body into a Texture2D (PNG/JPG/... through ImageConversion) when done.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly bool m_Readable;
        private Texture2D m_Texture;
        private bool m_Decoded;

        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        public Texture2D texture
        {
            get
            {
                if (!isDone) return null;
                if (!m_Decoded)
                {
                    m_Decoded = true;
                    m_Texture = new Texture2D(2, 2);
                    var bytes = data;
                    if (bytes == null || bytes.Length == 0 || !ImageConversion.LoadImage(m_Texture, bytes, !m_Readable))
                    {
                        if (bytes != null && bytes.Length > 0) error = "Failed to decode image";
                    }
                }
                return m_Texture;
            }
        }

        protected override void CompleteContent() { var _ = texture; }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www == null) throw new ArgumentNullException(nameof(www));
            if (!(www.downloadHandler is DownloadHandlerTexture dh)) throw new InvalidOperationException("The UnityWebRequest has no DownloadHandlerTexture");
            return dh.texture;
        }
    }

    /// <summary>Keeps the bytes; no audio is decoded (the clip is silent, 1 s at 44.1 kHz).</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private AudioClip m_Clip;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) { }
        public bool streamAudio { get; set; }
        public bool compressed { get; set; }
        public AudioClip audioClip => isDone ? (m_Clip ??= AudioClip.Create("clip", 44100, 1, 44100, false)) : null;
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public class UploadHandler : IDisposable
    {
        protected byte[] m_Data;
        protected UploadHandler() { }
        public byte[] data => m_Data;
        public string contentType { get; set; }
        /// <summary>
        /// Always 1 in this stub, whatever has been sent; Unity reports the share of the body
        /// uploaded so far.
        /// </summary>
        public float progress => 1f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            if (data != null && data.Length == 0) data = null;
            m_Data = data;
            contentType = "application/octet-stream";
        }
    }

    public sealed class UploadHandlerFile : UploadHandler
    {
        public UploadHandlerFile(string filePath)
        {
            m_Data = File.ReadAllBytes(filePath);
            contentType = "application/octet-stream";
        }
    }

    /// <summary>Certificates are not checked by the stand-in's client; ValidateCertificate is kept for subclasses.</summary>
    public class CertificateHandler : IDisposable
    {
        protected CertificateHandler() { }
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }
}
