namespace Assets.Farm.Scripts.PrivateChat
{
    /// <summary>
    /// One line of a private conversation, kept in ContactData.ChatList and saved with the contact.
    /// </summary>
    public class ChatContentData
    {
        public string ChatContent { get; set; }

        public ChatSender Sender { get; set; }

        /// <summary>
        /// UTC time of the line in .NET ticks, as the chat server stamps it.
        /// </summary>
        public long ChatTime { get; set; }

        /// <summary>
        /// False until the line has been in view; unread counts are the lines still false.
        /// </summary>
        public bool HaveShown { get; set; }
    }
}
