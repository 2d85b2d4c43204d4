/*
 * Turns the stall-enter reply into the service client's EnterStallSocketResponse. ErrorCode and
 * the stall fields are copied as they are, and each wire StallItem is turned into a client
 * StallItem by its ToStallItem.
 */
using System.Collections.Generic;
using JallaRio.ServiceClient.StallService;
using JallaRio.ServiceClient.StallService.Responses;

namespace BarnStory.ProtoData
{
    /// <summary>
    /// The reply to stall command 1: the entered stall, its owner and its items.
    /// </summary>
    public class EnterStallResponse : Response
    {
        public string Guid { get; set; }
        public string Owner { get; set; }
        public ushort CellCount { get; set; }
        public bool NeedHelp { get; set; }
        public int PostExpiredAfterMinutes { get; set; }
        public List<StallItem> Items { get; set; }
        public int Level { get; set; }
        public int Avatar { get; set; }
        public string CustomAvatar { get; set; }

        public EnterStallSocketResponse ToEnterStallSocketResponse()
        {
            // Inside this namespace a bare StallItem is the wire class, so the client type needs
            // its full name. A null Items list gives an empty list, never null.
            var items = new List<JallaRio.ServiceClient.StallService.StallItem>();
            if (Items != null)
            {
                foreach (StallItem item in Items)
                {
                    // ToStallItem reads PostTime as UTC ticks and turns it into a UTC DateTime.
                    items.Add(item.ToStallItem());
                }
            }
            return new EnterStallSocketResponse
            {
                ErrorCode = ErrorCode,
                Stall = new Stall
                {
                    Guid = Guid,
                    Owner = Owner,
                    CellCount = CellCount,
                    NeedHelp = NeedHelp,
                    PostExpiredAfterMinutes = PostExpiredAfterMinutes,
                    Items = items,
                    Level = Level,
                    Avatar = Avatar,
                    CustomAvatar = CustomAvatar
                }
            };
        }
    }
}
