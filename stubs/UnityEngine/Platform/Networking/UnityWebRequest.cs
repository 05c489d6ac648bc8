// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// An HTTP request done for real through one shared <see cref="HttpClient"/>.
    /// <see cref="SendWebRequest"/> starts it on the thread pool and returns at once; the worker
    /// fills the download handler, then the response fields, and sets <see cref="isDone"/> last,
    /// so the main loop (or a thread that waits) may poll <see cref="isDone"/> and then read
    /// everything. file:// addresses (and plain paths) are read from disk.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4,
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All,
        })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> responseHeaders;
        private string requestUrl;
        private string requestMethod = kHttpVerbGET;
        private volatile bool done;
        private volatile bool sent;
        private volatile bool aborted;
        private long code;
        private string errorText;
        private Result outcome = Result.InProgress;
        private long bytesReceived;
        private long bytesExpected = -1;
        private volatile bool uploadDone;
        private CancellationTokenSource cancellation;

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url)
        {
            requestUrl = url;
        }

        public UnityWebRequest(string url, string method)
        {
            requestUrl = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url
        {
            get { return requestUrl; }
            set
            {
                CheckModifiable();
                requestUrl = value;
            }
        }

        public string method
        {
            get { return requestMethod; }
            set
            {
                CheckModifiable();
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
                }
                requestMethod = value.ToUpperInvariant();
            }
        }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>Seconds before the request is given up; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public bool isDone
        {
            get { return done; }
        }

        public long responseCode
        {
            get { return Interlocked.Read(ref code); }
        }

        /// <summary>Null unless the request failed (a connection error, or an HTTP status of 400 or more).</summary>
        public string error
        {
            get { return done ? errorText : null; }
        }

        public Result result
        {
            get { return done ? outcome : Result.InProgress; }
        }

        [Obsolete("UnityWebRequest.isNetworkError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ConnectionError) instead.", false)]
        public bool isNetworkError
        {
            get { return result == Result.ConnectionError; }
        }

        [Obsolete("UnityWebRequest.isHttpError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ProtocolError) instead.", false)]
        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        /// <summary>-1 before the request is sent; the share of the body received so far; 1 when done.</summary>
        public float downloadProgress
        {
            get
            {
                if (!sent)
                {
                    return -1f;
                }
                if (done)
                {
                    return 1f;
                }
                long expected = Interlocked.Read(ref bytesExpected);
                return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref bytesReceived) / expected) : 0f;
            }
        }

        /// <summary>-1 before the request is sent; 1 once the body has gone.</summary>
        public float uploadProgress
        {
            get
            {
                if (!sent)
                {
                    return -1f;
                }
                return done || uploadDone ? 1f : 0f;
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>Posts the string, UTF-8, as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = "application/x-www-form-urlencoded" };
            }
            return request;
        }

        /// <summary>Posts the form's body with its Content-Type (and any other header it sets).</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] body = formData.data;
                if (body != null && body.Length > 0)
                {
                    request.uploadHandler = new UploadHandlerRaw(body);
                }
                foreach (KeyValuePair<string, string> header in formData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            return request;
        }

        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        /// <summary>Form-style escaping: a space becomes '+', other reserved bytes %XX.</summary>
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.Length == 0)
            {
                return "";
            }
            byte[] bytes = (e ?? Encoding.UTF8).GetBytes(s);
            return Encoding.ASCII.GetString(WebUtility.UrlEncodeToBytes(bytes, 0, bytes.Length));
        }

        public static string UnEscapeURL(string s)
        {
            return UnEscapeURL(s, Encoding.UTF8);
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.Length == 0)
            {
                return "";
            }
            byte[] ascii = Encoding.ASCII.GetBytes(s);
            return (e ?? Encoding.UTF8).GetString(WebUtility.UrlDecodeToBytes(ascii, 0, ascii.Length));
        }

        public void SetRequestHeader(string name, string value)
        {
            CheckModifiable();
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (value == null)
            {
                throw new ArgumentException("Cannot set a Request header with a null");
            }
            requestHeaders[name] = value;
        }

        private string GetRequestHeader(string name)
        {
            string value;
            return name != null && requestHeaders.TryGetValue(name, out value) ? value : null;
        }

        public string GetResponseHeader(string name)
        {
            Dictionary<string, string> headers = responseHeaders;
            string value;
            return name != null && headers != null && headers.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            Dictionary<string, string> headers = responseHeaders;
            return headers == null ? null : new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Starts the request on the thread pool; the operation completes when it is done.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            sent = true;
            var operation = new UnityWebRequestAsyncOperation(this);
            cancellation = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            CancellationToken token = cancellation.Token;
            Task.Run(() => RunAsync(token));
            return operation;
        }

        /// <summary>Stops a request in flight: it ends with the error "Request aborted".</summary>
        public void Abort()
        {
            if (sent && !done)
            {
                aborted = true;
                try
                {
                    cancellation?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        private void CheckModifiable()
        {
            if (sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its properties cannot be changed");
            }
        }

        /// <summary>An absolute address: a rooted path becomes file://, a bare host name http://.</summary>
        private static Uri ResolveUri(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            Uri result;
            if (Uri.TryCreate(address, UriKind.Absolute, out result) && (result.Scheme != Uri.UriSchemeFile || address.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || Path.IsPathRooted(address)))
            {
                return result;
            }
            if (Path.IsPathRooted(address))
            {
                return new Uri(Path.GetFullPath(address));
            }
            return Uri.TryCreate("http://" + address, UriKind.Absolute, out result) ? result : null;
        }

        private async Task RunAsync(CancellationToken token)
        {
            DownloadHandler handler = downloadHandler;
            string failure = null;
            Result state = Result.Success;
            try
            {
                Uri target = ResolveUri(requestUrl);
                if (target == null)
                {
                    throw new UriFormatException();
                }
                if (target.IsFile)
                {
                    ReadFile(target, handler);
                }
                else if (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                {
                    state = await SendHttpAsync(target, handler, token).ConfigureAwait(false);
                    if (state == Result.ProtocolError)
                    {
                        failure = "HTTP/1.1 " + responseCode + " " + ReasonPhrase(responseCode);
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch (OperationCanceledException)
            {
                state = Result.ConnectionError;
                failure = aborted ? "Request aborted" : "Request timeout";
            }
            catch (UriFormatException)
            {
                state = Result.ConnectionError;
                failure = "Malformed URL";
            }
            catch (NotSupportedException)
            {
                state = Result.ConnectionError;
                failure = "Unsupported Protocol";
            }
            catch (HttpRequestException e)
            {
                state = Result.ConnectionError;
                failure = ConnectionMessage(e);
            }
            catch (IOException)
            {
                state = Result.ConnectionError;
                failure = aborted ? "Request aborted" : "Cannot connect to destination host";
            }
            catch (UnauthorizedAccessException)
            {
                state = Result.ConnectionError;
                failure = "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                state = Result.ConnectionError;
                failure = e.Message;
            }

            if (state == Result.ConnectionError)
            {
                Interlocked.Exchange(ref code, 0L);
                try
                {
                    handler?.Fail();
                }
                catch (Exception)
                {
                }
            }
            errorText = failure;
            outcome = state;
            cancellation?.Dispose();
            done = true;
        }

        private void ReadFile(Uri target, DownloadHandler handler)
        {
            byte[] bytes = File.ReadAllBytes(target.LocalPath);
            Interlocked.Exchange(ref bytesExpected, bytes.Length);
            uploadDone = true;
            Interlocked.Exchange(ref code, 200L);
            responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Content-Length", bytes.Length.ToString() },
            };
            if (handler != null)
            {
                handler.Begin(bytes.Length, null);
                handler.Receive(bytes, bytes.Length);
            }
            Interlocked.Exchange(ref bytesReceived, bytes.Length);
            handler?.Complete();
        }

        private async Task<Result> SendHttpAsync(Uri target, DownloadHandler handler, CancellationToken token)
        {
            using (var message = new HttpRequestMessage(new HttpMethod(requestMethod), target))
            {
                byte[] body = uploadHandler?.data;
                if (body != null)
                {
                    var content = new ByteArrayContent(body);
                    string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                    content.Headers.TryAddWithoutValidation("Content-Type", type);
                    message.Content = content;
                }
                foreach (KeyValuePair<string, string> header in requestHeaders)
                {
                    if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (message.Content != null && !string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    else
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                using (HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    uploadDone = true;
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    responseHeaders = headers;
                    Interlocked.Exchange(ref code, (long)response.StatusCode);

                    long length = response.Content.Headers.ContentLength ?? -1;
                    Interlocked.Exchange(ref bytesExpected, length);
                    string mediaType = response.Content.Headers.ContentType?.ToString();
                    handler?.Begin(length, mediaType);
                    if (requestMethod != kHttpVerbHEAD)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                        {
                            var chunk = new byte[16384];
                            int read;
                            while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, token).ConfigureAwait(false)) > 0)
                            {
                                handler?.Receive(chunk, read);
                                Interlocked.Add(ref bytesReceived, read);
                            }
                        }
                    }
                    handler?.Complete();
                    return (int)response.StatusCode >= 400 ? Result.ProtocolError : Result.Success;
                }
            }
        }

        private static string ConnectionMessage(HttpRequestException e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                var socket = inner as SocketException;
                if (socket != null)
                {
                    switch (socket.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                        case SocketError.TryAgain:
                        case SocketError.NoData:
                            return "Cannot resolve destination host";
                        default:
                            return "Cannot connect to destination host";
                    }
                }
            }
            return "Cannot connect to destination host";
        }

        internal static string ReasonPhrase(long status)
        {
            switch (status)
            {
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 408: return "Request Timeout";
                case 409: return "Conflict";
                case 410: return "Gone";
                case 413: return "Payload Too Large";
                case 415: return "Unsupported Media Type";
                case 429: return "Too Many Requests";
                case 500: return "Internal Server Error";
                case 501: return "Not Implemented";
                case 502: return "Bad Gateway";
                case 503: return "Service Unavailable";
                case 504: return "Gateway Timeout";
                default: return ((HttpStatusCode)status).ToString();
            }
        }
    }
}
