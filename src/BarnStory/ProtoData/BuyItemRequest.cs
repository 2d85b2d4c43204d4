namespace BarnStory.ProtoData
{
    /// <summary>
    /// Stall command 6: buys the item in one cell at the price the buyer saw.
    /// </summary>
    public class BuyItemRequest : Transferable
    {
        public ushort Position { get; set; }
        public ushort Price { get; set; }
    }
}
