namespace BarnStory.ProtoData
{
    /// <summary>
    /// A message of the chat and stall sockets. GetPayload() is the plain body (UTF-8 JSON);
    /// GetPayload(cmd, requestId) is the whole frame: [cmd: 1 byte][requestId: Int32, BitConverter
    /// byte order][Cryptography.Encrypt(body)].
    /// </summary>
    public interface ITransferable
    {
        byte[] GetPayload();

        byte[] GetPayload(byte cmd, int requestId);
    }
}
