// Stand-in for Unity's WWW (engine replaced by a plain .NET stand-in): real HTTP through HttpClient in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WWW also exposes texture, uploadProgress and bytesDownloaded, among others. This
    /// stub has only the members declared here, and it sends the request on a thread-pool task.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();

        private readonly object _lock = new object();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly string _url;
        private bool _isDone;
        private float _progress;
        private byte[] _bytes = new byte[0];
        private string _error;
        private Dictionary<string, string> _responseHeaders = new Dictionary<string, string>();

        public WWW(string url)
            : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form)
            : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData)
            : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _url = url;
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            Task.Run(() => SendAsync(request));
        }

        public string url
        {
            get { return _url; }
        }

        public bool isDone
        {
            get
            {
                lock (_lock)
                {
                    return _isDone;
                }
            }
        }

        public float progress
        {
            get
            {
                lock (_lock)
                {
                    return _progress;
                }
            }
        }

        public string error
        {
            get
            {
                lock (_lock)
                {
                    return _error;
                }
            }
        }

        public byte[] bytes
        {
            get
            {
                lock (_lock)
                {
                    return _bytes;
                }
            }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                lock (_lock)
                {
                    return _responseHeaders;
                }
            }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void Dispose()
        {
            if (!isDone)
            {
                _cancel.Cancel();
            }
        }

        private async Task SendAsync(HttpRequestMessage request)
        {
            string error = null;
            byte[] body = new byte[0];
            Dictionary<string, string> headers = new Dictionary<string, string>();
            try
            {
                using (request)
                using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
                {
                    // Like Unity: upper-case names, and the status line under STATUS.
                    headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                    {
                        headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                    {
                        headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                    }
                    body = await ReadBodyAsync(response);
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                error = "Request aborted";
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message;
            }
            lock (_lock)
            {
                _bytes = body;
                _error = error;
                _responseHeaders = headers;
                _progress = 1f;
                _isDone = true;
            }
        }

        private async Task<byte[]> ReadBodyAsync(HttpResponseMessage response)
        {
            long? total = response.Content.Headers.ContentLength;
            using (Stream stream = await response.Content.ReadAsStreamAsync(_cancel.Token))
            using (MemoryStream buffer = new MemoryStream())
            {
                byte[] chunk = new byte[16384];
                int read;
                while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, _cancel.Token)) > 0)
                {
                    buffer.Write(chunk, 0, read);
                    if (total.HasValue && total.Value > 0)
                    {
                        lock (_lock)
                        {
                            _progress = Math.Min(1f, (float)buffer.Length / total.Value);
                        }
                    }
                }
                return buffer.ToArray();
            }
        }
    }
}
