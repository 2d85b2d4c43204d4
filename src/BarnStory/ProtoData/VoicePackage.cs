namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat push 4 (world) or 5 (private): a voice message; VoiceName is the blob to download.
    /// </summary>
    public class VoicePackage : Transferable
    {
        public string FromPlayerId { get; set; }
        public string FromPlayerName { get; set; }
        public string Message { get; set; }
        public long Timestamp { get; set; }
        public string VoiceName { get; set; }
    }
}
