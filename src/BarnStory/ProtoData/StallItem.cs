using System;

namespace BarnStory.ProtoData
{
    /// <summary>
    /// One stall cell on the wire: the items of an EnterStallResponse, and the stall pushes
    /// 3 (added), 4 (price changed), 5 (deleted) and 6 (sold). PostTime is UTC ticks.
    /// </summary>
    public class StallItem : Transferable
    {
        public ushort Position { get; set; }
        public ushort ItemId { get; set; }
        public byte Quantity { get; set; }
        public ushort Price { get; set; }
        public byte MinLevel { get; set; }
        public bool IsPost { get; set; }
        public string Buyer { get; set; }
        public long PostTime { get; set; }
        public JallaRio.ServiceClient.StallService.StallItem.StallItemStatus Status { get; set; }

        public JallaRio.ServiceClient.StallService.StallItem ToStallItem()
        {
            return new JallaRio.ServiceClient.StallService.StallItem
            {
                Position = Position,
                ItemId = ItemId,
                Quantity = Quantity,
                Price = Price,
                MinLevel = MinLevel,
                IsPost = IsPost,
                Buyer = Buyer,
                PostTime = new DateTime(PostTime, DateTimeKind.Utc),
                Status = Status
            };
        }
    }
}
