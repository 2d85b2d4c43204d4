namespace BarnStory.ProtoData
{
    /// <summary>
    /// The reply to a socket request; ErrorCode 1 is success (ServerError.None).
    /// </summary>
    public class Response : Transferable
    {
        public int ErrorCode { get; set; }
    }
}
