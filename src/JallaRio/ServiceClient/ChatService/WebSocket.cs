using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace JallaRio.ServiceClient.ChatService
{
    /// <summary>
    /// A binary WebSocket for the chat and stall clients, over .NET's ClientWebSocket. The client's
    /// main loop drives it: it yields on Connect(), polls IsConnected and Error, and takes one
    /// received message a frame with ReceiveNext(). Each Connect opens a fresh socket.
    /// </summary>
    public class WebSocket
    {
        private readonly Uri _uri;
        private readonly object _lock = new object();
        private readonly Queue<byte[]> _received = new Queue<byte[]>();
        private ClientWebSocket _socket;
        private CancellationTokenSource _cancellation;
        private Task _sending = Task.CompletedTask;
        private volatile Exception _error;
        private volatile bool _closed;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
        }

        /// <summary>
        /// The failure of the last connect, receive or send; cleared by Connect.
        /// </summary>
        public Exception Error
        {
            get { return _error; }
        }

        public bool IsConnected
        {
            get
            {
                ClientWebSocket socket = _socket;
                return !_closed && socket != null && socket.State == WebSocketState.Open;
            }
        }

        public bool IsConnecting
        {
            get
            {
                ClientWebSocket socket = _socket;
                return !_closed && socket != null && socket.State == WebSocketState.Connecting;
            }
        }

        /// <summary>
        /// Opens a new connection; the enumerator ends when it is open or has failed (Error set).
        /// </summary>
        public IEnumerator Connect()
        {
            Drop();
            lock (_lock)
            {
                _received.Clear();
            }
            _error = null;
            _closed = false;
            var socket = new ClientWebSocket();
            var cancellation = new CancellationTokenSource();
            _socket = socket;
            _cancellation = cancellation;
            _sending = Task.CompletedTask;
            Task connecting = socket.ConnectAsync(_uri, cancellation.Token);
            while (!connecting.IsCompleted)
            {
                yield return null;
            }
            if (connecting.IsFaulted || connecting.IsCanceled)
            {
                _error = connecting.IsFaulted ? connecting.Exception.GetBaseException() : new OperationCanceledException("Connect cancelled");
                yield break;
            }
            Task.Run(() => ReceiveLoop(socket, cancellation.Token));
        }

        /// <summary>
        /// Sends the bytes as one binary message; sends go out one after another in call order.
        /// </summary>
        public void Send(byte[] data)
        {
            ClientWebSocket socket = _socket;
            if (socket == null)
            {
                return;
            }
            CancellationToken token = _cancellation.Token;
            lock (_lock)
            {
                _sending = _sending.ContinueWith(async previous =>
                {
                    try
                    {
                        await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, token).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        if (!_closed)
                        {
                            _error = e;
                        }
                    }
                }, TaskScheduler.Default).Unwrap();
            }
        }

        /// <summary>
        /// The oldest received message not yet taken, or null.
        /// </summary>
        public byte[] ReceiveNext()
        {
            lock (_lock)
            {
                return _received.Count > 0 ? _received.Dequeue() : null;
            }
        }

        /// <summary>
        /// Closes the connection (a close handshake in the background); IsConnected is false at
        /// once.
        /// </summary>
        public void Close()
        {
            Drop();
        }

        private void Drop()
        {
            _closed = true;
            ClientWebSocket socket = _socket;
            CancellationTokenSource cancellation = _cancellation;
            _socket = null;
            _cancellation = null;
            if (socket == null)
            {
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                    {
                        using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, timeout.Token).ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception)
                {
                    // The socket is given up either way.
                }
                cancellation.Cancel();
                socket.Dispose();
                cancellation.Dispose();
            });
        }

        private async Task ReceiveLoop(ClientWebSocket socket, CancellationToken token)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        lock (_lock)
                        {
                            if (socket == _socket)
                            {
                                _received.Enqueue(message.ToArray());
                            }
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e)
            {
                if (socket == _socket && !_closed)
                {
                    _error = e;
                }
            }
        }
    }
}
