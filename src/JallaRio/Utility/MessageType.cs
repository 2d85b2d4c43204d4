namespace JallaRio.Utility
{
    /// <summary>
    /// Chat push commands as they arrive with a MessagePackage; the values are the chat server's
    /// command bytes (ChatCommandKeys).
    /// </summary>
    public enum MessageType : byte
    {
        Private = 3
    }
}
