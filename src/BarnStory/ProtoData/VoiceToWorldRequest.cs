namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat command 4: a voice message to everyone; VoiceName is the blob the voice was uploaded
    /// to.
    /// </summary>
    public class VoiceToWorldRequest : Transferable
    {
        public string VoiceName { get; set; }
        public string Message { get; set; }
    }
}
