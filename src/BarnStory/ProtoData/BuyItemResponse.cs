namespace BarnStory.ProtoData
{
    /// <summary>
    /// The reply to stall command 6: the item bought.
    /// </summary>
    public class BuyItemResponse : Response
    {
        public ushort Position { get; set; }
        public ushort ItemId { get; set; }
        public byte Quantity { get; set; }
        public ushort Price { get; set; }
    }
}
