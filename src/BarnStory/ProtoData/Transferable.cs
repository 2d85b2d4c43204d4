using System;
using System.Text;
using Newtonsoft.Json;
using UUNI.Utilities;

namespace BarnStory.ProtoData
{
    /// <summary>
    /// Gives every message its wire form: the body is the UTF-8 JSON of its public properties,
    /// and a frame puts the command byte and the request id before the encrypted body.
    /// </summary>
    public abstract class Transferable : ITransferable
    {
        public byte[] GetPayload()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
        }

        public byte[] GetPayload(byte cmd, int requestId)
        {
            byte[] body = Cryptography.Encrypt(GetPayload());
            byte[] frame = new byte[5 + body.Length];
            frame[0] = cmd;
            Array.Copy(BitConverter.GetBytes(requestId), 0, frame, 1, 4);
            Array.Copy(body, 0, frame, 5, body.Length);
            return frame;
        }
    }
}
