/*
 * Keeps one secure WebSocket connection alive from a Unity component, sends numbered requests and
 * routes replies back to their callbacks. Setup builds the socket and calls Reset. Connect only
 * raises a flag. The MainLoop coroutine does the work once per frame: it expires timed-out
 * requests, opens the socket with a growing backoff, reads one message and sends heartbeats. Each
 * incoming frame is a command byte, a 4-byte id and an encrypted body; ids of zero or more answer
 * a pending request, and negative ids are server pushes raised through DataReceived.
 */
using Assets.Farm.Scripts.Helper;
using BarnStory.ProtoData;
using JallaRio.ServiceClient.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.ServiceClient.ChatService {
    public class StallClient : MonoBehaviour {

        /// <summary>
        /// Events start with empty handlers so they can be raised without a null check.
        /// </summary>
        public event Action<byte, byte[]> DataReceived = (a, b) => { };
        public event Action<bool> Disconnected = a => { };
        public event Action<bool> Connected = a => { };

        public string ClientName = "SocketClient";

        /// <summary>
        /// Reconnect backoff: the wait grows by 5 s per failed connect attempt up to 30 s, e.g. 5, 10,
        /// 15 … 30.
        /// </summary>
        const float InitReconnectInterval = 5f;
        const float ReconnectIntervalAdd = 5f;
        const float MaxReconnectInterval = 30f;

        /// <summary>
        /// Pending requests by id. Send adds them, MainLoop removes expired ones and replies remove
        /// answered ones, each under a lock on the dictionary.
        /// </summary>
        readonly Dictionary<int, RequestEntity> _requestDict = new Dictionary<int, RequestEntity>();
        /// <summary>
        /// Copied from Time.realtimeSinceStartup in Update and on resume; every timer in this class
        /// compares against it.
        /// </summary>
        float _realtimeSinceStartup;

        int _heartbeatInterval;
        float _lastHeartbeatTime;
        WebSocket _internalClient;
        int _requestId;

        /// <summary>
        /// Set to -1 by Reset until a connection opens. While it is -1, a connect error stops
        /// connecting and raises Disconnected; after that, errors are only logged.
        /// </summary>
        int _reconnectTimes;
        float _reconnectInterval;
        float _lastReconnectTime;
        bool _manualDisconnect;

        bool _startConnect;
        bool _connectedEver;
        /// <summary>
        /// Set on Connect, on open and on every received message; the reconnect timeout is measured
        /// from it.
        /// </summary>
        float _lastConnectedTime;

        float _requestTimeout;
        int _handledServerPush;
        float _reconnectTimeout;

        public bool IsConnected {
            get { return (_internalClient != null) && (_internalClient.IsConnected && (_internalClient.Error == null)); }
        }

        public bool IsConnecting {
            get { return (_internalClient != null) && (_internalClient.IsConnecting && (_internalClient.Error == null)); }
        }

        public bool IsReady { get; set; }

        void Start() {
            
        }

        /// <summary>
        /// Started by name so OnDisable can stop it by the same name.
        /// </summary>
        void OnEnable() {
            StartCoroutine("MainLoop");
        }

        void OnDisable() {
            StopCoroutine("MainLoop");
        }

        void Update() {
            _realtimeSinceStartup = Time.realtimeSinceStartup;
        }

        void OnApplicationQuit() {
            Disconnect();
        }

        void OnApplicationPause(bool pause) {
            // Pausing drops the socket and all pending requests; resuming reconnects only if
            // Connect was ever called.
            if (pause) {
                Disconnect();
            } else {
                _realtimeSinceStartup = Time.realtimeSinceStartup;
                if (_connectedEver) {
                    // Setting 0 instead of Reset's -1 keeps a failed attempt after resume from
                    // stopping the retries.
                    _reconnectTimes = 0;
                    Connect();
                }
            }
        }

        /// <summary>
        /// 设置客户端
        /// </summary>
        public void Setup(string host, int port, int heartbeatInterval = 1, float requestTimeout = 15f, float reconnectTimeout = 300f) {
            // Clamped to 0..60 seconds, e.g. 90 becomes 60 and -2 becomes 0, which turns
            // heartbeats off.
            _heartbeatInterval = Math.Max(0, Math.Min(heartbeatInterval, 60));
            _requestTimeout = requestTimeout;
            _reconnectTimeout = reconnectTimeout;

            _internalClient = new WebSocket(string.Format("wss://{0}:{1}", host, port));
            Debugger.Debug("{0} socket client setup", ClientName);
            Reset();
        }

        /// <summary>
        /// 开始连接到 WebSocket
        /// </summary>
        public void Connect() {
            Debugger.Debug("{0} 启动连接", ClientName);
            // Only sets a flag; MainLoop makes the actual attempt on a later frame.
            _startConnect = true;
            _lastConnectedTime = _realtimeSinceStartup;

            if (!_connectedEver) {
                _connectedEver = true;
            }
        }

        /// <summary>
        /// 客户端的断开连接
        /// </summary>
        public void Disconnect() {
            _manualDisconnect = true;
            if (_internalClient != null) {
                _internalClient.Close();
            } else {
                // With no socket there is nothing to close, so Disconnected is raised here
                // directly.
                Disconnected(true);
            }

            // Reset drops pending requests without calling their callbacks.
            Reset();
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        public void Send(byte cmd, ITransferable transfer, Action<byte[]> callback = null) {
            // Offline sends fail at once: the callback gets a NetworkError payload, nothing is
            // sent and no id is used.
            if (!IsConnected) {
                if (callback != null) {
                    callback(new Response {ErrorCode = ServerError.NetworkError}.GetPayload());
                }
                return;
            }

            // Ids rise by one for every sent message, heartbeats included; a message with no
            // callback is sent but not tracked.
            _requestId++;

            if (callback != null) {
                lock (_requestDict) {
                    // Stored before sending so a reply read on a later frame finds it.
                    _requestDict[_requestId] = new RequestEntity(_requestId, cmd, _realtimeSinceStartup, callback);
                }
            }

            _internalClient.Send(transfer.GetPayload(cmd, _requestId));
        }

        public void Reset() {
            // Interval 0 lets the first attempt after a reset start without waiting.
            _reconnectTimes = -1;
            _reconnectInterval = 0f;
            _lastReconnectTime = 0f;

            lock (_requestDict) {
                _requestDict.Clear();
            }

            IsReady = false;
            _startConnect = false;
            _lastConnectedTime = _realtimeSinceStartup;

            Debugger.Debug("{0} Web socket client reset", ClientName);
        }

        IEnumerator MainLoop() {
            while (true) {
                lock (_requestDict) {
                    try {
                        // Iterates a copy so entries can be removed inside the loop. E.g. with a
                        // 15 s timeout, a request sent at 100 s fails at 115 s with a NetworkError
                        // response.
                        foreach (var entity in new List<RequestEntity>(_requestDict.Values)) {
                            if (_realtimeSinceStartup - entity.StartTime < _requestTimeout) {
                                continue;
                            }

                            _requestDict.Remove(entity.RequestId);
                            Debugger.Debug("{0} RequestId={1}, Cmd={2} timeout.", ClientName, entity.RequestId, entity.Command);

                            entity.InvokeCallback(new Response {ErrorCode = ServerError.NetworkError});
                        }
                    } catch (Exception ex) {
                        Debugger.Warn("{0} 出错了 {1}.", ClientName, ex.Message);
                        _internalClient_Error(ex);
                        continue;
                    }
                }

                if (!_startConnect) {
                    yield return 0;
                    continue;
                }

                if (!IsConnected) {
                    // Backoff: skip connect attempts until the interval since the last connect or
                    // failed attempt has passed.
                    if ((_realtimeSinceStartup - _lastReconnectTime) < _reconnectInterval) {
                        yield return 0;
                        continue;
                    }

                    if (!IsConnecting) {
                        // With the default 300 s: if no connection opened and nothing arrived for
                        // 300 s since the last Connect, open or message, the client disconnects,
                        // resets and reports Disconnected(true).
                        if (_realtimeSinceStartup - _lastConnectedTime >= _reconnectTimeout) {
                            Debugger.Debug("{0} 连接超时，Timeout={1}.", ClientName, _reconnectTimeout);

                            try {
                                Disconnect();
                                if (_internalClient != null) {
                                    Disconnected(true);
                                }
                            } catch (Exception ex) {
                                Debugger.Warn("{0} 连接超时后断开连接失败，ex={1}.", ClientName, ex.Message);
                            }
                            yield return 0;
                            continue;
                        }

                        yield return StartCoroutine(_internalClient.Connect());

                        var connectError = _internalClient.Error;

                        if (connectError != null) {
                            Debugger.Debug("{0} 连接失败了 {1}.", ClientName, connectError.Message);
                            _lastReconnectTime = _realtimeSinceStartup;
                            // Each failure adds 5 s to the wait before the next attempt, capped at
                            // 30.
                            _reconnectInterval = Math.Min(_reconnectInterval + ReconnectIntervalAdd, MaxReconnectInterval);
                            _internalClient_Error(connectError);
                            yield return 0;
                            continue;
                        }

                        Debugger.Debug("{0} 连接完成.", ClientName);
                        // Goes from Reset's -1 to 0 on the first open; the Opened handler then
                        // sets it to 0 and the interval to 5 s.
                        _reconnectTimes++;
                        _reconnectInterval = Math.Min(_reconnectInterval + ReconnectIntervalAdd, MaxReconnectInterval);

                        if (_reconnectTimes == 0) {
                            Debugger.Debug("{0} 首次连接.", ClientName);
                        }

                        try {
                            _internalClient_Opened(this, null);
                        } catch (Exception ex) {
                            Debugger.Warn("{0} 调用连接完成事件失败， ex={1}.", ClientName, ex.Message);
                        }
                    }

                    yield return 0;
                    continue;
                }

                var error = _internalClient.Error;

                if (error != null) {
                    Debugger.Debug("{0} 出错了 {1}.", ClientName, error.Message);
                    _internalClient_Error(error);
                    yield return 0;
                    continue;
                }

                var receiveData = _internalClient.ReceiveNext();

                if (receiveData != null) {
                    // A valid frame needs the 5-byte header plus at least one body byte; shorter
                    // frames are dropped.
                    if (receiveData.Length <= 5) {
                        Debugger.Debug("{0} 收到无效的消息.", ClientName);
                        yield return 0;
                        continue;
                    }

                    try {
                        _internalClient_NewDataReceived(receiveData);
                    } catch (Exception ex) {
                        Debugger.Warn("{0} 调用消息处理事件失败， ex={1}.", ClientName, ex.Message);
                    }
                }

                // Sends an untracked command 0 with an empty body each interval, e.g. about once a
                // second for interval 1.
                if ((_heartbeatInterval > 0) && (_realtimeSinceStartup - _lastHeartbeatTime >= _heartbeatInterval)) {
                    _lastHeartbeatTime = _realtimeSinceStartup;
                    Send(0, new EmptyTransfer());
                }

                yield return 0;
            }
        }

        void _internalClient_NewDataReceived(byte[] data) {
            // Any frame, heartbeats included, counts as activity for the reconnect timeout.
            _lastConnectedTime = _realtimeSinceStartup;

            var cmd = data[0];
            // Bytes 1 to 4 hold the id, read by BitConverter in the machine's byte order.
            var id = BitConverter.ToInt32(data, 1);

            var content = new byte[data.Length - 5];
            Array.Copy(data, 5, content, 0, content.Length);
            var content2 = Cryptography.Decrypt(content);

            if (cmd == 0) {
                Debugger.Debug("{0} 收到心跳了.", ClientName);
                return;
            }

            if (id >= 0) {
                Debugger.Debug("{2} Web socket receive response from server, Id={0}, Cmd={1}", id, cmd, ClientName);

                lock (_requestDict) {
                    // Unknown ids, e.g. ones already timed out, are ignored; the entry is removed
                    // before its callback runs.
                    if (_requestDict.ContainsKey(id)) {
                        var entity = _requestDict[id];
                        _requestDict.Remove(id);
                        entity.InvokeCallback(content2);
                    }
                }
            } else {
                Debugger.Debug("{2} Web socket receive push from server, Id={0}, Cmd={1}", id, cmd, ClientName);

                // Pushes count -1, -2, -3… per connection, and the field holds the next expected
                // id. Starting at 0, push -1 passes (0 < -1 is false) and moves the field to -2. A
                // repeated -1 then has -2 < -1 true, so it is skipped.
                if (_handledServerPush < id) {
                    Debugger.Debug("{2} Web socket Id={0}, Cmd={1} push was handled", id, cmd, ClientName);
                    return;
                }

                _handledServerPush = id - 1;

                DataReceived(cmd, content2);
            }
        }

        void _internalClient_Error(Exception ex) {
            // Only before the first successful open does an error end connecting; afterwards
            // MainLoop keeps retrying until the reconnect timeout.
            if (_reconnectTimes == -1) {
                _startConnect = false;

                try {
                    Disconnected(true);
                } catch (Exception ex2) {
                    Debugger.Warn("{0} Call Disconnected event at _internalClient_Error failed by {1}", ClientName, ex2.Message);
                }
            }

            Debugger.Warn("{0} Web socket client error, {1}=>{2}", ClientName, ex.Message, ex.StackTrace);
        }

        void _internalClient_Opened(object sender, EventArgs e) {
            // Each new connection restarts the push sequence, so -1 is expected next.
            _handledServerPush = 0;
            _manualDisconnect = false;

            _reconnectTimes = 0;
            _reconnectInterval = InitReconnectInterval;
            _lastReconnectTime = _realtimeSinceStartup;
            _lastConnectedTime = _realtimeSinceStartup;

            Debugger.Debug("{0} Web socket {1}", ClientName, "connected");
            Connected(false);
        }
    }
}
