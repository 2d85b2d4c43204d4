namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat command 1: signs the player in to the chat server; messages after LastReadTimestamp
    /// are pushed again.
    /// </summary>
    public class LoginToChatRequest : Transferable
    {
        public ushort ServiceVersion { get; set; }
        public string Platform { get; set; }
        public string AppVersion { get; set; }
        public string Channel { get; set; }
        public string PlayerId { get; set; }
        public string PlayerName { get; set; }
        public bool Launch { get; set; }
        public long LastReadTimestamp { get; set; }
    }
}
