namespace BarnStory.ProtoData
{
    /// <summary>
    /// Stall command 5: empties one cell.
    /// </summary>
    public class DeleteItemRequest : Transferable
    {
        public ushort Position { get; set; }
    }
}
