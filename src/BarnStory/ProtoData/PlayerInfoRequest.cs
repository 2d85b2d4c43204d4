namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat command 7: asks for the info of these players; each comes back as a PlayerInfo push.
    /// </summary>
    public class PlayerInfoRequest : Transferable
    {
        public string[] Guids { get; set; }
    }
}
