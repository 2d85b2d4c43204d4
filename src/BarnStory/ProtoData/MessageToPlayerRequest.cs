namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat command 3: a text message to one player.
    /// </summary>
    public class MessageToPlayerRequest : Transferable
    {
        public string ToPlayerId { get; set; }
        public string Message { get; set; }
    }
}
