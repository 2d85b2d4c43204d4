/*
 * Records one pending socket request, holding its id, command byte, start time and the callback
 * that receives the reply bytes.
 */
using Assets.Farm.Scripts.Helper;
using BarnStory.ProtoData;
using System;
using UUNI.Utilities;

namespace JallaRio.ServiceClient {
    public class RequestEntity {
        readonly Action<byte[]> _callback;

        public RequestEntity(int id, byte cmd, float startTime, Action<byte[]> callback = null) {
            RequestId = id;
            Command = cmd;
            StartTime = startTime;
            _callback = callback;
        }

        public int RequestId { get; private set; }

        public byte Command { get; private set; }

        public float StartTime { get; private set; }

        /// <summary>
        /// Serializes the transfer and passes the bytes on; errors from serializing or from the
        /// callback are logged, not thrown.
        /// </summary>
        public void InvokeCallback(ITransferable transfer) {
            if (_callback == null) return;

            try {
                _callback(transfer.GetPayload());
            } catch (Exception ex) {
                Debugger.Debug("InvokeCallback at RequestEntity failed by {0}", ex.Message);
            }
        }

        /// <summary>
        /// Passes raw bytes straight to the callback; unlike the other overload, exceptions reach
        /// the caller.
        /// </summary>
        public void InvokeCallback(byte[] payload) {
            if (_callback == null) return;
            _callback(payload);
        }
    }
}
