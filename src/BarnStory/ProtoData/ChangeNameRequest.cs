namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat command 6: the player's new name.
    /// </summary>
    public class ChangeNameRequest : Transferable
    {
        public string PlayerName { get; set; }
    }
}
