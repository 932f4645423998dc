using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>
    /// The old web class: real HTTP through the shared client (see WebRequestCore). A yield instruction that
    /// waits until done. error is null on success, "404 Not Found" for HTTP errors, or the connection error
    /// text ("Cannot connect to destination host", ...).
    /// </summary>
    [Obsolete("Use UnityWebRequest, a fully featured replacement which is more efficient and has additional features")]
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string m_Url;
        private readonly WebRequestCore.Transfer m_Transfer;
        private readonly MemoryStream m_Buffer = new MemoryStream();
        private byte[] m_Bytes;
        private Texture2D m_Texture;
        private bool m_Disposed;

        public WWW(string url) : this(url, null, null, null) { }

        public WWW(string url, WWWForm form)
            : this(url, form?.data, form?.ContentType, null) { }

        public WWW(string url, byte[] postData)
            : this(url, postData, "application/x-www-form-urlencoded", null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
            : this(url, postData, "application/x-www-form-urlencoded", headers) { }

        private WWW(string url, byte[] postData, string contentType, Dictionary<string, string> headers)
        {
            m_Url = url;
            var r = new WebRequestCore.Request
            {
                Method = postData != null ? "POST" : "GET",
                Url = url,
                Body = postData,
                ContentType = contentType,
                OpenSink = () => m_Buffer,
                CloseSink = _ => { },
            };
            if (headers != null)
                foreach (var kv in headers)
                {
                    if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) r.ContentType = kv.Value;
                    else r.Headers.Add(kv);
                }
            m_Transfer = WebRequestCore.Start(r);
        }

        /// <summary>
        /// Version and crc are ignored, so this always starts a fresh download; Unity caches the
        /// download under the given version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);

        public string url => m_Url;
        public bool isDone => m_Transfer.Done;
        public float progress => WebRequestCore.Progress(m_Transfer);
        public float uploadProgress => m_Transfer.Done || m_Transfer.UploadLength == 0 ? 1f : (float)m_Transfer.Uploaded / m_Transfer.UploadLength;
        public int bytesDownloaded => (int)System.Threading.Interlocked.Read(ref m_Transfer.Downloaded);
        public override bool keepWaiting => !m_Transfer.Done;
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>null (or empty) on success; else "code Reason" for HTTP errors, or the connection error.</summary>
        public string error
        {
            get
            {
                if (!m_Transfer.Done) return null;
                if (m_Transfer.IsConnectionError) return m_Transfer.Error;
                if (m_Transfer.Status >= 400)
                {
                    string reason = WebRequestCore.StatusText(m_Transfer.Status);
                    if (string.IsNullOrEmpty(reason)) reason = m_Transfer.Reason;
                    return m_Transfer.Status + " " + reason;
                }
                return null;
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var h = new Dictionary<string, string>();
                if (!m_Transfer.Done || m_Transfer.IsConnectionError) return h;
                foreach (var kv in m_Transfer.Headers) h[kv.Key.ToUpperInvariant()] = kv.Value;
                h["STATUS"] = "HTTP/" + m_Transfer.HttpVersion + " " + m_Transfer.Status + " " + m_Transfer.Reason;
                return h;
            }
        }

        public byte[] bytes
        {
            get
            {
                if (!m_Transfer.Done) return new byte[0];
                return m_Bytes ??= m_Buffer.ToArray();
            }
        }

        public string text
        {
            get
            {
                if (!m_Transfer.Done) return "";
                var b = bytes;
                Encoding enc = Encoding.UTF8;
                if (m_Transfer.Headers.TryGetValue("Content-Type", out var ct))
                {
                    int i = ct.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                    if (i >= 0)
                    {
                        string cs = ct.Substring(i + 8).Trim().Trim('"', '\'');
                        int semi = cs.IndexOf(';');
                        if (semi >= 0) cs = cs.Substring(0, semi);
                        try { enc = Encoding.GetEncoding(cs); } catch (Exception) { }
                    }
                }
                string s = enc.GetString(b);
                if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
                return s;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                m_Texture = new Texture2D(2, 2);
                if (m_Transfer.Done && bytes.Length > 0) ImageConversion.LoadImage(m_Texture, bytes);
                return m_Texture;
            }
        }

        public Texture2D textureNonReadable => texture;

        /// <summary>
        /// Always null in this stub; Unity returns an AudioClip built from the downloaded data.
        /// </summary>
        public AudioClip GetAudioClip() => null;
        public AudioClip GetAudioClip(bool threeD) => null;
        public AudioClip GetAudioClip(bool threeD, bool stream) => null;

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (texture != null && bytes.Length > 0) ImageConversion.LoadImage(texture, bytes);
        }

        public static string EscapeURL(string s) => UnityWebRequest.EscapeURL(s);
        public static string EscapeURL(string s, Encoding e) => UnityWebRequest.EscapeURL(s, e);
        public static string UnEscapeURL(string s) => UnityWebRequest.UnEscapeURL(s);
        public static string UnEscapeURL(string s, Encoding e) => UnityWebRequest.UnEscapeURL(s, e);

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            m_Transfer.Abort();
        }
    }
}
