// Stand-in for the chat server's message log: one world or private message, text or voice.
namespace GameServer
{
    public class ChatRecord
    {
        /// <summary>
        /// The chat command it came with: 2 world text, 3 private text, 4 world voice, 5 private voice.
        /// </summary>
        public byte Cmd { get; set; }
        public string ToPlayerId { get; set; }
        public string FromPlayerId { get; set; }
        public string FromPlayerName { get; set; }
        public string Message { get; set; }
        public string VoiceName { get; set; }

        /// <summary>
        /// UTC ticks, unique and rising.
        /// </summary>
        public long Timestamp { get; set; }
    }
}
