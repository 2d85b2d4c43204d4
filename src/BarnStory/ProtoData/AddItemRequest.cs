namespace BarnStory.ProtoData
{
    /// <summary>
    /// Stall commands 3 (add) and 4 (modify): one cell of the entered stall. PostTime is UTC
    /// ticks.
    /// </summary>
    public class AddItemRequest : Transferable
    {
        public ushort Position { get; set; }
        public ushort ItemId { get; set; }
        public byte Quantity { get; set; }
        public ushort Price { get; set; }
        public byte MinLevel { get; set; }
        public bool IsPost { get; set; }
        public long PostTime { get; set; }
    }
}
