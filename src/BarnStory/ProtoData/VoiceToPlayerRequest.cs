namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat command 5: a voice message to one player; VoiceName is the blob the voice was uploaded
    /// to.
    /// </summary>
    public class VoiceToPlayerRequest : Transferable
    {
        public string ToPlayerId { get; set; }
        public string VoiceName { get; set; }
        public string Message { get; set; }
    }
}
