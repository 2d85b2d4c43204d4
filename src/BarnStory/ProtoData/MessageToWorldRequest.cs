namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat command 2: a text message to everyone.
    /// </summary>
    public class MessageToWorldRequest : Transferable
    {
        public string Message { get; set; }
    }
}
