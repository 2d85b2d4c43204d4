/*
 * Keeps one secure WebSocket connection alive from a Unity coroutine, matching replies to requests
 * and forwarding server pushes. Setup builds the socket and Reset clears state. Connect only
 * raises a flag; MainLoop, started in OnEnable, does the connecting on later frames, spaces out
 * and gives up on retries, expires pending requests, reads one message per frame and sends
 * heartbeats. Send stamps each outgoing message with a fresh request id and parks its callback in
 * _requestDict, which MainLoop and the receive handler drain under a lock. Incoming messages carry
 * a one-byte command and a four-byte id before an encrypted body; non-negative ids answer requests
 * and negative ids are pushes raised through DataReceived.
 */
namespace JallaRio.ServiceClient.ChatService
{
    using Assets.Farm.Scripts.Helper;
    using BarnStory.ProtoData;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using UUNI.Utilities;
    using UnityEngine;

    public class ChatClient : MonoBehaviour
    {
        private const float InitReconnectInterval = 5f;
        private const float ReconnectIntervalAdd = 5f;
        private const float MaxReconnectInterval = 30f;
        /// <summary>
        /// Cached copy of Time.realtimeSinceStartup, refreshed in Update and on resume; every
        /// timeout, throttle and heartbeat check in this class measures against it.
        /// </summary>
        private float _realtimeSinceStartup;
        /// <summary>
        /// Seconds between heartbeats, clamped to 0..60 by Setup; 0 turns heartbeats off.
        /// </summary>
        private int _heartbeatInterval;
        private float _lastHeartbeatTime;
        private WebSocket _internalClient;
        /// <summary>
        /// Last id handed out by Send; Reset does not clear it, so ids stay unique across
        /// reconnects and the first message goes out with id 1.
        /// </summary>
        private int _requestId;
        public string ClientName = "SocketClient";
        /// <summary>
        /// Pending requests keyed by request id, each waiting for a reply or for _requestTimeout to
        /// pass.
        /// </summary>
        private readonly Dictionary<int, RequestEntity> _requestDict = new Dictionary<int, RequestEntity>();
        /// <summary>
        /// -1 after Reset means no connection has opened yet, and a failed attempt in that state
        /// stops connecting; each successful open adds one, so a value above 0 at open time marks a
        /// reconnect.
        /// </summary>
        private int _reconnectTimes;
        private float _reconnectInterval;
        private float _lastReconnectTime;
        private bool _manualDisconnect;
        private bool _startConnect;
        private bool _connectedEver;
        /// <summary>
        /// Start of the window checked against _reconnectTimeout; Connect, Reset, each open and
        /// each received message move it forward.
        /// </summary>
        private float _lastConnectedTime;
        private float _requestTimeout;
        /// <summary>
        /// Watermark for negative push ids, reset to 0 on each open; see
        /// _internalClient_NewDataReceived.
        /// </summary>
        private int _handledServerPush;
        private float _reconnectTimeout;

        public event Action<byte, byte[]> DataReceived = (a, b) => { };

        public event Action<bool> Disconnected = a => { };

        public event Action<bool> Connected = a => { };

        public bool IsConnected
        {
            get
            {
                return (((this._internalClient != null) && this._internalClient.IsConnected) && (this._internalClient.Error == null));
            }
        }

        public bool IsConnecting
        {
            get
            {
                return (((this._internalClient != null) && this._internalClient.IsConnecting) && (this._internalClient.Error == null));
            }
        }

        public bool IsReady { get; set; }

        /// <summary>
        /// Drops the connection when the app goes to the background and, on resume, reconnects if
        /// Connect was ever called.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                this.Disconnect();
            }
            else
            {
                // Update may not have run since the pause, so the cached clock is refreshed here
                // before Connect stores it as _lastConnectedTime.
                this._realtimeSinceStartup = Time.realtimeSinceStartup;
                if (this._connectedEver)
                {
                    // Disconnect's Reset left this at -1; setting 0 makes the next open count as a
                    // reconnect and keeps a failed attempt from stopping the retries.
                    this._reconnectTimes = 0;
                    this.Connect();
                }
            }
        }

        private void OnApplicationQuit()
        {
            this.Disconnect();
        }

        private void OnDisable()
        {
            // Stopping by name works because OnEnable starts the coroutine by the same string
            // name.
            base.StopCoroutine("MainLoop");
        }

        private void OnEnable()
        {
            base.StartCoroutine("MainLoop");
        }

        public void Setup(string host, int port, int heartbeatInterval = 1, float requestTimeout = 15f, float reconnectTimeout = 300f)
        {
            // Example: 90 becomes 60 and -3 becomes 0.
            this._heartbeatInterval = Math.Max(0, Math.Min(heartbeatInterval, 60));
            this._requestTimeout = requestTimeout;
            this._reconnectTimeout = reconnectTimeout;
            this._internalClient = new WebSocket(string.Format("wss://{0}:{1}", host, port));
            Debugger.Debug("{0} socket client setup", new object[] { this.ClientName });
            // Reset leaves _startConnect false, so nothing connects until Connect is called.
            this.Reset();
        }

        private void Start()
        {
        }

        private void Update()
        {
            this._realtimeSinceStartup = Time.realtimeSinceStartup;
        }

        public void Connect()
        {
            // MainLoop performs the attempt on a later frame; moving _lastConnectedTime starts a
            // fresh _reconnectTimeout window.
            this._startConnect = true;
            this._lastConnectedTime = this._realtimeSinceStartup;
            if (!this._connectedEver)
            {
                this._connectedEver = true;
            }
        }

        public void Disconnect()
        {
            this._manualDisconnect = true;
            if (this._internalClient != null)
            {
                // When a socket exists, Disconnected is not raised here; the timeout path in
                // MainLoop raises it itself after calling this.
                this._internalClient.Close();
            }
            else
            {
                this.Disconnected(true);
            }
            // Reset clears pending requests without running their callbacks and stops MainLoop
            // from reconnecting.
            this.Reset();
        }

        public void Send(byte cmd, ITransferable transfer, Action<byte[]> callback = null)
        {
            // While offline, a request with a callback fails at once with a Response whose
            // ErrorCode is 400; one without a callback is dropped.
            if (!this.IsConnected)
            {
                if (callback != null)
                {
                    Debugger.Debug("Connection lost", new object[0]);
                    callback(new Response { ErrorCode = 400 }.GetPayload());
                }
            }
            else
            {
                // The id advances even when no callback is stored, so heartbeats and
                // fire-and-forget messages also use up ids.
                this._requestId++;
                if (callback != null)
                {
                    Dictionary<int, RequestEntity> requestDict;
                    // MainLoop and the receive handler also touch this dictionary, so every access
                    // locks it.
                    Monitor.Enter(requestDict = this._requestDict);
                    try
                    {
                        this._requestDict[this._requestId] = new RequestEntity(this._requestId, cmd, this._realtimeSinceStartup, callback);
                    }
                    finally
                    {
                        Monitor.Exit(requestDict);
                    }
                }
                this._internalClient.Send(transfer.GetPayload(cmd, this._requestId));
            }
        }

        public void Reset()
        {
            this._reconnectTimes = -1;
            this._reconnectInterval = 0f;
            this._lastReconnectTime = 0f;
            Dictionary<int, RequestEntity> requestDict;
            Monitor.Enter(requestDict = this._requestDict);
            try
            {
                this._requestDict.Clear();
            }
            finally
            {
                Monitor.Exit(requestDict);
            }
            this.IsReady = false;
            this._startConnect = false;
            // Restarts the _reconnectTimeout window from now.
            this._lastConnectedTime = this._realtimeSinceStartup;
            Debugger.Debug("{0} Web socket client reset", new object[] { this.ClientName });
        }

        /// <summary>
        /// Each pass expires old requests, then handles at most one connect attempt or one received
        /// message before yielding a frame.
        /// </summary>
        private IEnumerator MainLoop()
        {
            while (true)
            {
                Dictionary<int, RequestEntity> requestDict;
                Monitor.Enter(requestDict = this._requestDict);
                try
                {
                    // A copy is iterated because expired entries are removed during the loop.
                    // Example: with the default 15 second timeout, a request sent at 100.0 fails
                    // with ErrorCode 400 on the first frame at or after 115.0.
                    foreach (RequestEntity entity in new List<RequestEntity>(this._requestDict.Values))
                    {
                        if ((this._realtimeSinceStartup - entity.StartTime) >= this._requestTimeout)
                        {
                            this._requestDict.Remove(entity.RequestId);
                            Debugger.Debug("{0} RequestId={1}, Cmd={2} timeout.", new object[] { this.ClientName, entity.RequestId, entity.Command });
                            entity.InvokeCallback(new Response { ErrorCode = 400 });
                        }
                    }
                }
                catch (Exception exception3)
                {
                    Debugger.Warn("{0} 出错了 {1}.", new object[] { this.ClientName, exception3.Message });
                    this._internalClient_Error(exception3);
                    continue;
                }
                finally
                {
                    Monitor.Exit(requestDict);
                }
                if (!this._startConnect)
                {
                    yield return 0;
                    continue;
                }
                if (!this.IsConnected)
                {
                    // Attempts are throttled by _reconnectInterval measured from the last open or
                    // failed attempt; each failed attempt adds 5 up to 30, and each open sets it to 5.
                    if ((this._realtimeSinceStartup - this._lastReconnectTime).LessThan(this._reconnectInterval))
                    {
                        yield return 0;
                        continue;
                    }
                    // While the socket is still connecting nothing more is done, so a second
                    // attempt is not started.
                    if (!this.IsConnecting)
                    {
                        // Gives up once no Connect call, open or received message has happened for
                        // _reconnectTimeout seconds (300 by default); Disconnect resets state, so
                        // the loop then idles.
                        if ((this._realtimeSinceStartup - this._lastConnectedTime) >= this._reconnectTimeout)
                        {
                            Debugger.Debug("{0} 连接超时，Timeout={1}.", new object[] { this.ClientName, this._reconnectTimeout });
                            try
                            {
                                this.Disconnect();
                                this.Disconnected(false);
                            }
                            catch (Exception exception2)
                            {
                                Debugger.Warn("{0} 连接超时后断开连接失败，ex={1}.", new object[] { this.ClientName, exception2.Message });
                            }
                            yield return 0;
                            continue;
                        }
                        IEnumerator connectComponent = this._internalClient.Connect();
                        // Waits for the socket's own connect coroutine and reads the outcome from
                        // Error afterwards.
                        yield return StartCoroutine(connectComponent);
                        Exception connectError = this._internalClient.Error;
                        if (connectError != null)
                        {
                            Debugger.Debug("{0} 连接失败了 {1}.", new object[] { this.ClientName, connectError.Message });
                            // Example: an open sets the interval to 5, so after a lost connection
                            // consecutive failures make the waits 10, 15, 20, 25 and then 30
                            // seconds.
                            this._lastReconnectTime = this._realtimeSinceStartup;
                            this._reconnectInterval = Math.Min(this._reconnectInterval + ReconnectIntervalAdd, MaxReconnectInterval);
                            // While _reconnectTimes is still -1 this stops connecting and raises
                            // Disconnected(false); otherwise the loop keeps retrying.
                            this._internalClient_Error(connectError);
                            yield return 0;
                            continue;
                        }
                        Debugger.Debug("{0} 连接完成.", new object[] { this.ClientName });
                        // Goes from -1 to 0 on the first open after Reset, or from 0 to 1 on a
                        // later one, which _internalClient_Opened reads as a reconnect.
                        this._reconnectTimes++;
                        this._reconnectInterval = Math.Min(this._reconnectInterval + ReconnectIntervalAdd, MaxReconnectInterval);
                        if (this._reconnectTimes == 0)
                        {
                            Debugger.Debug("{0} 首次连接.", new object[] { this.ClientName });
                        }
                        try
                        {
                            this._internalClient_Opened(this, null);
                        }
                        catch (Exception exception)
                        {
                            Debugger.Warn("{0} 调用连接完成事件失败， ex={1}.", new object[] { this.ClientName, exception.Message });
                        }
                    }
                    yield return 0;
                    continue;
                }
                Exception error = this._internalClient.Error;
                if (error != null)
                {
                    Debugger.Debug("{0} 出错了 {1}.", new object[] { this.ClientName, error.Message });
                    this._internalClient_Error(error);
                    yield return 0;
                    continue;
                }
                // At most one message is handled per frame; a null result is skipped.
                byte[] receiveData = this._internalClient.ReceiveNext();
                if (receiveData != null)
                {
                    // A message of 5 bytes or fewer has no body after the 1-byte command and
                    // 4-byte request id.
                    if (receiveData.Length <= 5)
                    {
                        Debugger.Debug("{0} 收到无效的消息.", new object[] { this.ClientName });
                        yield return 0;
                        continue;
                    }
                    try
                    {
                        this._internalClient_NewDataReceived(receiveData);
                    }
                    catch (Exception exception)
                    {
                        Debugger.Warn("{0} 调用消息处理事件失败， ex={1}.", new object[] { this.ClientName, exception.Message });
                    }
                }
                // _lastHeartbeatTime starts at 0, so the first heartbeat goes out on the first
                // connected frame; it is command 0 with no callback, so no reply is tracked.
                if ((this._heartbeatInterval > 0) && ((this._realtimeSinceStartup - this._lastHeartbeatTime).GreaterThanOrEquals(this._heartbeatInterval)))
                {
                    this._lastHeartbeatTime = this._realtimeSinceStartup;
                    this.Send(0, new EmptyTransfer(), null);
                }
                yield return 0;
            }
        }

        /// <summary>
        /// Logs every socket error, but stops connecting and raises Disconnected(false) only when
        /// no connection has opened since the last Reset.
        /// </summary>
        private void _internalClient_Error(Exception ex)
        {
            if (this._reconnectTimes == -1)
            {
                this._startConnect = false;
                try
                {
                    this.Disconnected(false);
                }
                catch (Exception exception)
                {
                    Debugger.Warn("{0} Call Disconnected event at _internalClient_Error failed by {1}", new object[] { this.ClientName, exception.Message });
                }
            }
            Debugger.Warn("{0} Web socket client error, {1}=>{2}", new object[] { this.ClientName, ex.Message, ex.StackTrace });
        }

        /// <summary>
        /// Splits a message into a command byte, a 4-byte request id read by BitConverter in the
        /// machine's byte order, and an encrypted body, then routes it.
        /// </summary>
        private void _internalClient_NewDataReceived(byte[] data)
        {
            // Any message, heartbeats included, extends the _reconnectTimeout window.
            this._lastConnectedTime = this._realtimeSinceStartup;
            byte cmd = data[0];
            int requestId = BitConverter.ToInt32(data, 1);
            byte[] source = new byte[data.Length - 5];
            Array.Copy(data, 5, source, 0, source.Length);
            byte[] payload = Cryptography.Decrypt(source);
            // Heartbeat messages (command 0) are decrypted but otherwise dropped.
            if (cmd == 0)
            {
                Debugger.Debug("{0} 收到心跳了.", new object[] { this.ClientName });
                return;
            }
            // A reply whose request has no pending entry, for example one already failed by a
            // timeout, is ignored.
            if (requestId >= 0)
            {
                Debugger.Debug("{2} Web socket receive response from server, Id={0}, Cmd={1}", new object[] { requestId, cmd, this.ClientName });
                Dictionary<int, RequestEntity> requestDict;
                Monitor.Enter(requestDict = this._requestDict);
                try
                {
                    if (this._requestDict.ContainsKey(requestId))
                    {
                        RequestEntity requestEntity = this._requestDict[requestId];
                        this._requestDict.Remove(requestId);
                        // The callback runs while the lock is held.
                        requestEntity.InvokeCallback(payload);
                    }
                }
                finally
                {
                    Monitor.Exit(requestDict);
                }
            }
            else
            {
                Debugger.Debug("{2} Web socket receive push from server, Id={0}, Cmd={1}", new object[] { requestId, cmd, this.ClientName });
                // Pushes are expected with falling negative ids, and the mark stays one below the
                // last delivered id. Example: after an open, id -1 is delivered (0 < -1 is false)
                // and the mark becomes -2; id -2 is delivered and the mark becomes -3; a repeated
                // -1 then passes the check (-3 < -1) and is skipped.
                if (this._handledServerPush < requestId)
                {
                    Debugger.Debug("{2} Web socket Id={0}, Cmd={1} push was handled", new object[] { requestId, cmd, this.ClientName });
                }
                else
                {
                    this._handledServerPush = requestId - 1;
                    this.DataReceived(cmd, payload);
                }
            }
        }

        /// <summary>
        /// Called by MainLoop after a successful connect; resets the retry state so the next loss
        /// starts from a 5 second wait, and raises Connected with true when this was a reconnect.
        /// </summary>
        private void _internalClient_Opened(object sender, EventArgs e)
        {
            this._handledServerPush = 0;
            bool reconnected = this._reconnectTimes > 0;
            this._manualDisconnect = false;
            this._reconnectTimes = 0;
            this._reconnectInterval = InitReconnectInterval;
            this._lastReconnectTime = this._realtimeSinceStartup;
            this._lastConnectedTime = this._realtimeSinceStartup;
            Debugger.Debug("{0} Web socket {1}", new object[] { this.ClientName, reconnected ? "reconnected" : "connected" });
            this.Connected(reconnected);
        }
    }
}
