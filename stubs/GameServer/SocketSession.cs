// Stand-in for one player's connection to the game's chat or stall server: the game's socket
// frames ([cmd][Int32 id][encrypted JSON]) over a WebSocket.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using BarnStory.ProtoData;
using UUNI.Utilities;

namespace GameServer
{
    public class SocketSession
    {
        private readonly WebSocket _socket;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private int _lastPushId;

        public SocketSession(WebSocket socket)
        {
            _socket = socket;
        }

        /// <summary>
        /// The player signed in on this connection (chat login or stall entry), or null.
        /// </summary>
        public string PlayerId { get; set; }

        public string PlayerName { get; set; }

        /// <summary>
        /// The stall this connection has entered (its owner's guid), or null.
        /// </summary>
        public string StallId { get; set; }

        public bool IsOpen
        {
            get { return _socket.State == WebSocketState.Open; }
        }

        /// <summary>
        /// Reads frames until the connection closes; each frame goes to handler(cmd, id, decrypted body).
        /// Frames that are too short or do not decrypt are dropped.
        /// </summary>
        public async Task RunAsync(Func<SocketSession, byte, int, byte[], Task> handler, CancellationToken token)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (_socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result;
                try
                {
                    result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                }
                catch (Exception)
                {
                    return;
                }
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await CloseAsync();
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }
                byte[] frame = message.ToArray();
                message.SetLength(0);
                if (frame.Length <= 5)
                {
                    continue;
                }
                byte[] body = new byte[frame.Length - 5];
                Array.Copy(frame, 5, body, 0, body.Length);
                try
                {
                    body = Cryptography.Decrypt(body);
                }
                catch (Exception)
                {
                    continue;
                }
                await handler(this, frame[0], BitConverter.ToInt32(frame, 1), body);
            }
        }

        /// <summary>
        /// Answers request id with the message.
        /// </summary>
        public async Task ReplyAsync(byte cmd, int id, ITransferable message)
        {
            await _sendLock.WaitAsync();
            try
            {
                await SendAsync(message.GetPayload(cmd, id));
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Sends a push: ids -1, -2, ... in the order they go out.
        /// </summary>
        public async Task PushAsync(byte cmd, ITransferable message)
        {
            await _sendLock.WaitAsync();
            try
            {
                _lastPushId--;
                await SendAsync(message.GetPayload(cmd, _lastPushId));
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public async Task CloseAsync()
        {
            try
            {
                if (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseReceived)
                {
                    await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // Closed either way.
            }
        }

        private async Task SendAsync(byte[] frame)
        {
            if (_socket.State != WebSocketState.Open)
            {
                return;
            }
            try
            {
                await _socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            catch (Exception)
            {
                // A connection that went away misses the message.
            }
        }
    }
}
