namespace BarnStory.ProtoData
{
    /// <summary>
    /// The reply to a chat message: the server's timestamp of the message.
    /// </summary>
    public class ChatResponse : Response
    {
        public long Timestamp { get; set; }
    }
}
