namespace BarnStory.ProtoData
{
    /// <summary>
    /// Stall command 254: clears the stall of the player Guid.
    /// </summary>
    public class ResetStallRequest : Transferable
    {
        public string Guid { get; set; }
    }
}
