/*
 * Start makes a Transfer and runs RunAsync on the thread pool, and the caller polls Done, Started,
 * Progress and the other Transfer fields. RunAsync sends each hop, sets status, reason and
 * headers, then streams the body into the sink. Every failure becomes a connection-error text, and
 * Aborted tells a user abort apart from the linked timeout token firing. The finally block always
 * calls CloseSink with the success flag and only then sets Done, so a poller that sees Done can
 * rely on Error, Status and the sink being final.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The one HTTP path of the stand-in (WWW and UnityWebRequest both use it): a shared HttpClient,
    /// asynchronous, observed by polling. With MELVOTRA_SERVER set (e.g. http://127.0.0.1:5080), every
    /// http/https request goes to that scheme+host+port instead, keeping path and query, with the header
    /// X-Original-Host: &lt;original host&gt;. Redirects are followed here, each hop rewritten the same way.
    /// </summary>
    internal static class WebRequestCore
    {
        internal const string ServerVariable = "MELVOTRA_SERVER";

        private static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            AutomaticDecompression = DecompressionMethods.All,
            UseCookies = false,
            PooledConnectionLifetime = TimeSpan.FromMinutes(2),
            ConnectTimeout = TimeSpan.FromSeconds(30),
        })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        };

        /// <summary>Applies MELVOTRA_SERVER to an http/https URL; originalHost is null when nothing was rewritten.</summary>
        internal static Uri Rewrite(Uri uri, out string originalHost)
        {
            originalHost = null;
            if (uri == null || !uri.IsAbsoluteUri) return uri;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return uri;
            string server = Environment.GetEnvironmentVariable(ServerVariable);
            if (string.IsNullOrWhiteSpace(server)) return uri;
            if (!Uri.TryCreate(server.Trim(), UriKind.Absolute, out Uri serverUri)) return uri;
            originalHost = uri.Authority;
            return new Uri(serverUri.GetLeftPart(UriPartial.Authority) + uri.PathAndQuery);
        }

        internal static Uri ParseUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeFile))
                return u;
            if (url.StartsWith("/") && File.Exists(url)) return new Uri(url);
            if (Uri.TryCreate("http://" + url, UriKind.Absolute, out u)) return u;
            return null;
        }

        /// <summary>The state of one transfer, written by the worker and read by the loop.</summary>
        internal sealed class Transfer
        {
            public volatile bool Done;
            public volatile bool Started;
            public long Downloaded;
            public long ContentLength = -1;
            public long Uploaded;
            public long UploadLength;
            public int Status;
            public string Reason = "";
            public string HttpVersion = "1.1";
            public string Error;              // connection-level error text (Unity's wording), null if none
            public bool IsConnectionError;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string FinalUrl;
            public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            public volatile bool Aborted;
            public Task Task;

            public void Abort()
            {
                if (Done) return;
                Aborted = true;
                try { Cancel.Cancel(); } catch (ObjectDisposedException) { }
            }
        }

        internal sealed class Request
        {
            public string Method = "GET";
            public string Url;
            public byte[] Body;
            public string ContentType;
            public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
            public int TimeoutSeconds;
            public int RedirectLimit = 32;
            /// <summary>Where the body goes; opened by the worker when the response starts.</summary>
            public Func<Stream> OpenSink;
            public Action<bool> CloseSink; // argument: success
        }

        internal static Transfer Start(Request r)
        {
            var t = new Transfer { UploadLength = r.Body?.Length ?? 0, FinalUrl = r.Url };
            t.Task = Task.Run(() => RunAsync(r, t));
            return t;
        }

        private static readonly HashSet<string> s_ContentHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Content-Type", "Content-Length", "Content-Encoding", "Content-Language", "Content-Location", "Content-MD5",
            "Content-Range", "Content-Disposition", "Expires", "Last-Modified", "Allow",
        };

        private static async Task RunAsync(Request r, Transfer t)
        {
            Stream sink = null;
            bool success = false;
            CancellationTokenSource timeoutCts = null;
            try
            {
                CancellationToken token = t.Cancel.Token;
                if (r.TimeoutSeconds > 0)
                {
                    timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(token);
                    timeoutCts.CancelAfter(TimeSpan.FromSeconds(r.TimeoutSeconds));
                    token = timeoutCts.Token;
                }
                Uri current = ParseUrl(r.Url);
                if (current == null)
                {
                    t.Error = "Cannot resolve destination host";
                    t.IsConnectionError = true;
                    return;
                }
                if (current.Scheme == Uri.UriSchemeFile)
                {
                    await ReadFileAsync(current, r, t, token).ConfigureAwait(false);
                    success = t.Error == null;
                    return;
                }
                string method = r.Method ?? "GET";
                byte[] body = r.Body;
                for (int hop = 0; ; hop++)
                {
                    Uri target = Rewrite(current, out string originalHost);
                    using var req = new HttpRequestMessage(new HttpMethod(method), target);
                    if (originalHost != null) req.Headers.TryAddWithoutValidation("X-Original-Host", originalHost);
                    if (body != null)
                    {
                        req.Content = new ByteArrayContent(body);
                        if (!string.IsNullOrEmpty(r.ContentType)) req.Content.Headers.TryAddWithoutValidation("Content-Type", r.ContentType);
                    }
                    foreach (var h in r.Headers)
                    {
                        if (s_ContentHeaders.Contains(h.Key))
                        {
                            if (req.Content == null) continue;
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else
                        {
                            req.Headers.Remove(h.Key);
                            req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    t.Started = true;
                    using var resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
                    Interlocked.Exchange(ref t.Uploaded, t.UploadLength);
                    int code = (int)resp.StatusCode;
                    if ((code == 301 || code == 302 || code == 303 || code == 307 || code == 308) && resp.Headers.Location != null && hop < r.RedirectLimit)
                    {
                        current = resp.Headers.Location.IsAbsoluteUri ? resp.Headers.Location : new Uri(current, resp.Headers.Location);
                        if (code == 303 || ((code == 301 || code == 302) && method == "POST"))
                        {
                            method = "GET";
                            body = null;
                        }
                        t.FinalUrl = current.ToString();
                        continue;
                    }
                    t.Status = code;
                    t.Reason = resp.ReasonPhrase ?? "";
                    t.HttpVersion = resp.Version.ToString(2);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    t.Headers = headers;
                    t.ContentLength = resp.Content.Headers.ContentLength ?? -1;
                    sink = r.OpenSink?.Invoke();
                    using (var stream = await resp.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                    {
                        var buffer = new byte[81920];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                        {
                            sink?.Write(buffer, 0, n);
                            Interlocked.Add(ref t.Downloaded, n);
                        }
                    }
                    success = true;
                    break;
                }
            }
            catch (OperationCanceledException)
            {
                t.Error = t.Aborted ? "Request aborted" : "Request timeout";
                t.IsConnectionError = true;
            }
            catch (HttpRequestException e)
            {
                t.Error = Describe(e);
                t.IsConnectionError = true;
            }
            catch (Exception e)
            {
                t.Error = e.Message;
                t.IsConnectionError = true;
            }
            finally
            {
                try { r.CloseSink?.Invoke(success && t.Error == null); }
                catch (Exception e) { if (t.Error == null) { t.Error = e.Message; t.IsConnectionError = true; } }
                timeoutCts?.Dispose();
                t.Done = true;
            }
        }

        private static async Task ReadFileAsync(Uri uri, Request r, Transfer t, CancellationToken token)
        {
            string path = uri.LocalPath;
            if (!File.Exists(path))
            {
                t.Error = "Cannot connect to destination host";
                t.IsConnectionError = true;
                return;
            }
            t.Started = true;
            t.Status = 0;
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 81920, true);
            t.ContentLength = fs.Length;
            var sink = r.OpenSink?.Invoke();
            var buffer = new byte[81920];
            int n;
            while ((n = await fs.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
            {
                sink?.Write(buffer, 0, n);
                Interlocked.Add(ref t.Downloaded, n);
            }
        }

        /// <summary>Unity's wording for connection failures.</summary>
        private static string Describe(HttpRequestException e)
        {
            for (Exception x = e; x != null; x = x.InnerException)
            {
                if (x is AuthenticationException) return "Unable to complete SSL connection";
                if (x is SocketException se)
                {
                    switch (se.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                        case SocketError.NoData:
                        case SocketError.TryAgain:
                            return "Cannot resolve destination host";
                        case SocketError.TimedOut:
                            return "Request timeout";
                        default:
                            return "Cannot connect to destination host";
                    }
                }
            }
            switch (e.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError: return "Cannot resolve destination host";
                case HttpRequestError.SecureConnectionError: return "Unable to complete SSL connection";
                case HttpRequestError.ConnectionError: return "Cannot connect to destination host";
                case HttpRequestError.ResponseEnded:
                case HttpRequestError.InvalidResponse: return "Received no data in response";
            }
            return string.IsNullOrEmpty(e.Message) ? "Unknown Error" : e.Message;
        }

        internal static float Progress(Transfer t)
        {
            if (t == null) return 0f;
            if (t.Done) return 1f;
            long len = Interlocked.Read(ref t.ContentLength);
            if (len <= 0) return 0f;
            return Math.Min(1f, (float)Interlocked.Read(ref t.Downloaded) / len);
        }

        internal static string StatusText(long code)
        {
            switch (code)
            {
                case 100: return "Continue";
                case 101: return "Switching Protocols";
                case 200: return "OK";
                case 201: return "Created";
                case 202: return "Accepted";
                case 203: return "Non-Authoritative Information";
                case 204: return "No Content";
                case 205: return "Reset Content";
                case 206: return "Partial Content";
                case 300: return "Multiple Choices";
                case 301: return "Moved Permanently";
                case 302: return "Found";
                case 303: return "See Other";
                case 304: return "Not Modified";
                case 305: return "Use Proxy";
                case 307: return "Temporary Redirect";
                case 308: return "Permanent Redirect";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 402: return "Payment Required";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 406: return "Not Acceptable";
                case 407: return "Proxy Authentication Required";
                case 408: return "Request Timeout";
                case 409: return "Conflict";
                case 410: return "Gone";
                case 411: return "Length Required";
                case 412: return "Precondition Failed";
                case 413: return "Request Entity Too Large";
                case 414: return "Request-URI Too Long";
                case 415: return "Unsupported Media Type";
                case 416: return "Requested Range Not Satisfiable";
                case 417: return "Expectation Failed";
                case 429: return "Too Many Requests";
                case 500: return "Internal Server Error";
                case 501: return "Not Implemented";
                case 502: return "Bad Gateway";
                case 503: return "Service Unavailable";
                case 504: return "Gateway Timeout";
                case 505: return "HTTP Version Not Supported";
                default: return "";
            }
        }
    }
}
