/*
 * Imitates Unity's request object. Url, method and headers can change only until SendWebRequest
 * creates the transfer; after that, CheckModifiable throws. SendWebRequest takes the body from the
 * upload handler. It moves any Content-Type header into the request's own content type, falling
 * back to the upload handler's, and passes the download handler's OpenSink and CloseSink to the
 * transfer. Result, error, progress and response headers are then all read from that transfer. The
 * static factories pair each verb with suitable handlers, and form bodies are encoded through
 * EscapeURL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Real HTTP through the shared client of WebRequestCore (which applies MELVOTRA_SERVER). Asynchronous:
    /// SendWebRequest returns at once and the loop polls isDone.
    /// </summary>
    public partial class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        private WebRequestCore.Transfer m_Transfer;
        private UnityWebRequestAsyncOperation m_Operation;
        private bool m_Disposed;
        private string m_Url = "";
        private string m_Method = kHttpVerbGET;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri?.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        // ---- configuration ----

        public string url
        {
            get => m_Url;
            set { CheckModifiable(); m_Url = value ?? ""; }
        }

        public Uri uri
        {
            get => Uri.TryCreate(m_Url, UriKind.Absolute, out var u) ? u : null;
            set { CheckModifiable(); m_Url = value?.AbsoluteUri ?? ""; }
        }

        public string method
        {
            get => m_Method;
            set { CheckModifiable(); m_Method = string.IsNullOrEmpty(value) ? kHttpVerbGET : value.ToUpperInvariant(); }
        }

        /// <summary>
        /// Unlike url and method, these handler setters skip CheckModifiable, so they can still
        /// change after sending; Unity throws in that case. A download handler swapped in after
        /// sending does not receive the body, because SendWebRequest captured the earlier one.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// Stored only: SendWebRequest never passes it on, so it has no effect here. In Unity, it
        /// decides whether an Expect: 100-Continue header is sent.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;
        [Obsolete("HTTP/2 and many HTTP/1.1 servers don't support this; we recommend leaving it set to false (default).", false)]
        public bool chunkedTransfer { get; set; }
        public bool isModifiable => m_Transfer == null;

        private void CheckModifiable()
        {
            if (m_Transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its properties cannot be altered");
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            CheckModifiable();
            m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetRequestHeader(string name)
        {
            foreach (var h in m_Headers) if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            return "";
        }

        // ---- sending ----

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            m_Operation = new UnityWebRequestAsyncOperation(this);
            byte[] body = uploadHandler?.data;
            string contentType = null;
            foreach (var h in m_Headers) if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
            if (contentType == null && uploadHandler != null) contentType = uploadHandler.contentType ?? "application/octet-stream";
            var headers = new List<KeyValuePair<string, string>>();
            foreach (var h in m_Headers) if (!string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) headers.Add(h);
            var dh = downloadHandler;
            var r = new WebRequestCore.Request
            {
                Method = m_Method,
                Url = m_Url,
                Body = body,
                ContentType = body != null ? contentType : null,
                Headers = headers,
                TimeoutSeconds = timeout,
                RedirectLimit = redirectLimit,
                OpenSink = () => dh?.OpenSink(),
                CloseSink = ok => dh?.CloseSink(ok),
            };
            m_Transfer = WebRequestCore.Start(r);
            return m_Operation;
        }

        [Obsolete("Use SendWebRequest.  It returns a UnityWebRequestAsyncOperation which contains a reference to the WebRequest object.", false)]
        public AsyncOperation Send() => SendWebRequest();

        public void Abort() => m_Transfer?.Abort();

        // ---- state ----

        public bool isDone => m_Transfer != null && m_Transfer.Done;

        public Result result
        {
            get
            {
                if (m_Transfer == null || !m_Transfer.Done) return Result.InProgress;
                if (m_Transfer.IsConnectionError) return Result.ConnectionError;
                if (m_Transfer.Status >= 400) return Result.ProtocolError;
                if (downloadHandler != null && !string.IsNullOrEmpty(downloadHandler.error)) return Result.DataProcessingError;
                return Result.Success;
            }
        }

        [Obsolete("UnityWebRequest.isNetworkError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ConnectionError) instead.", false)]
        public bool isNetworkError => result == Result.ConnectionError;

        [Obsolete("UnityWebRequest.isHttpError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ProtocolError) instead.", false)]
        public bool isHttpError => result == Result.ProtocolError;

        public string error
        {
            get
            {
                switch (result)
                {
                    case Result.ConnectionError: return m_Transfer.Error;
                    case Result.ProtocolError:
                        string reason = WebRequestCore.StatusText(m_Transfer.Status);
                        if (string.IsNullOrEmpty(reason)) reason = m_Transfer.Reason;
                        return "HTTP/1.1 " + m_Transfer.Status + " " + reason;
                    case Result.DataProcessingError: return downloadHandler?.error;
                    default: return null;
                }
            }
        }

        public long responseCode => m_Transfer == null || m_Transfer.IsConnectionError ? 0 : m_Transfer.Status;

        public float downloadProgress
        {
            get
            {
                if (m_Transfer == null) return -1f;
                return WebRequestCore.Progress(m_Transfer);
            }
        }

        public float uploadProgress
        {
            get
            {
                if (m_Transfer == null) return -1f;
                if (m_Transfer.Done || m_Transfer.UploadLength == 0) return 1f;
                return (float)System.Threading.Interlocked.Read(ref m_Transfer.Uploaded) / m_Transfer.UploadLength;
            }
        }

        public ulong downloadedBytes => m_Transfer == null ? 0 : (ulong)System.Threading.Interlocked.Read(ref m_Transfer.Downloaded);
        public ulong uploadedBytes => m_Transfer == null ? 0 : (ulong)System.Threading.Interlocked.Read(ref m_Transfer.Uploaded);

        public string GetResponseHeader(string name)
        {
            if (m_Transfer == null || !m_Transfer.Done) return null;
            return m_Transfer.Headers.TryGetValue(name, out var v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            if (m_Transfer == null || !m_Transfer.Done || m_Transfer.IsConnectionError) return null;
            return new Dictionary<string, string>(m_Transfer.Headers, StringComparer.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (m_Transfer != null && !m_Transfer.Done) m_Transfer.Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        // ---- factories ----

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => Delete(uri.AbsoluteUri);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Head(Uri uri) => Head(uri.AbsoluteUri);

        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) => Put(uri.AbsoluteUri, bodyData);
        public static UnityWebRequest Put(string uri, string bodyData)
            => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));
        public static UnityWebRequest Put(Uri uri, string bodyData) => Put(uri.AbsoluteUri, bodyData);

        /// <summary>As Unity: the whole string is URL-encoded and sent as application/x-www-form-urlencoded.</summary>
        [Obsolete("UnityWebRequest.Post with only a string data is obsolete. Use UnityWebRequest.Post with content type argument or UnityWebRequest.PostWwwForm instead (UnityUpgradable) -> [UnityEngine] UnityEngine.Networking.UnityWebRequest.PostWwwForm(*)", false)]
        public static UnityWebRequest Post(string uri, string postData) => PostWwwForm(uri, postData);
        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] payload = null;
            if (!string.IsNullOrEmpty(form)) payload = Encoding.UTF8.GetBytes(EscapeURL(form));
            r.uploadHandler = new UploadHandlerRaw(payload) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }
        public static UnityWebRequest PostWwwForm(Uri uri, string form) => PostWwwForm(uri.AbsoluteUri, form);

        /// <summary>Sends the string as it is, with the given content type.</summary>
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            r.uploadHandler = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData)) { contentType = contentType };
            return r;
        }
        public static UnityWebRequest Post(Uri uri, string postData, string contentType) => Post(uri.AbsoluteUri, postData, contentType);

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] data = formData?.data;
            if (data != null && data.Length == 0) data = null;
            r.uploadHandler = new UploadHandlerRaw(data);
            if (formData != null)
                foreach (var kv in formData.headers) r.SetRequestHeader(kv.Key, kv.Value);
            return r;
        }
        public static UnityWebRequest Post(Uri uri, WWWForm formData) => Post(uri.AbsoluteUri, formData);

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] data = SerializeSimpleForm(formFields);
            r.uploadHandler = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }
        public static UnityWebRequest Post(Uri uri, Dictionary<string, string> formFields) => Post(uri.AbsoluteUri, formFields);

        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
        {
            var sb = new StringBuilder();
            if (formFields != null)
                foreach (var kv in formFields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(EscapeURL(kv.Key)).Append('=').Append(EscapeURL(kv.Value ?? ""));
                }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        public static byte[] GenerateBoundary()
        {
            var b = new byte[40];
            var rng = new System.Random();
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[rng.Next(chars.Length)];
            return b;
        }

        // ---- escaping ----

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            var bytes = (e ?? Encoding.UTF8).GetBytes(s);
            var sb = new StringBuilder(bytes.Length * 3);
            foreach (byte b in bytes)
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0) return s;
            var bytes = WebUtility.UrlDecodeToBytes(Encoding.ASCII.GetBytes(s), 0, Encoding.ASCII.GetByteCount(s));
            return (e ?? Encoding.UTF8).GetString(bytes);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            m_IsDone = () => request.isDone;
            m_GetProgress = () => Math.Max(0f, request.downloadProgress);
        }

        public UnityWebRequest webRequest { get; internal set; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri.AbsoluteUri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) => GetTexture(uri.AbsoluteUri, nonReadable);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
            => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }

    /// <summary>
    /// Empty in this stub; Unity's class provides the GetAssetBundle request factories.
    /// </summary>
    public static class UnityWebRequestAssetBundle { }
}
