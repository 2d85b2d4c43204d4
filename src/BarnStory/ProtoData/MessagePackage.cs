namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat push 2 (world) or 3 (private): a text message from another player.
    /// </summary>
    public class MessagePackage : Transferable
    {
        public string FromPlayerId { get; set; }
        public string FromPlayerName { get; set; }
        public string Message { get; set; }
        public long Timestamp { get; set; }
    }
}
