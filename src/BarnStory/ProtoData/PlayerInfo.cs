namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat push 7: one player's info, sent for each guid of a PlayerInfoRequest.
    /// </summary>
    public class PlayerInfo : Transferable
    {
        public string Guid { get; set; }
        public int Level { get; set; }
        public bool IsOnline { get; set; }
        public int Avatar { get; set; }
        public string CustomAvatar { get; set; }
        public string SocialId { get; set; }
    }
}
