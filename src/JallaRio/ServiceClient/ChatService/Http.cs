using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ProtoCoder.Protodata;

namespace JallaRio.ServiceClient.ChatService
{
    /// <summary>
    /// HTTP requests of the game's services: sent on a worker task, answered on the main loop.
    /// </summary>
    public static class Http
    {
        private static readonly HttpClient _client = new HttpClient();

        public static void Get(string url, HttpOperationCompleted callback)
        {
            Send(new HttpRequestMessage(HttpMethod.Get, url), callback);
        }

        /// <summary>
        /// Sends the request and posts (error, body, status) to the main loop; a status other than
        /// 2xx is an error. A null callback sends without waiting for the answer.
        /// </summary>
        internal static void Send(HttpRequestMessage request, HttpOperationCompleted callback)
        {
            if (callback != null)
            {
                UnityThreadHelper.EnsureHelper();
            }
            Task.Run(async () =>
            {
                Exception error = null;
                byte[] data = null;
                HttpStatusCode statusCode = 0;
                try
                {
                    using (request)
                    using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
                    {
                        statusCode = response.StatusCode;
                        data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                        {
                            error = new HttpRequestException(string.Format("{0} {1} answered {2} {3}",
                                request.Method, request.RequestUri, (int)statusCode, response.ReasonPhrase));
                        }
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                if (callback != null)
                {
                    UnityThreadHelper.Post(() => callback(error, data, statusCode));
                }
            });
        }
    }
}
