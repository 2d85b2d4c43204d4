using System;
using System.Net;

namespace JallaRio.ServiceClient.ChatService
{
    /// <summary>
    /// The end of an HTTP request, on the main loop: error is set when no response came or its
    /// status was not a success; data is the response body; statusCode is 0 when no response came.
    /// </summary>
    public delegate void HttpOperationCompleted(Exception error, byte[] data, HttpStatusCode statusCode);
}
