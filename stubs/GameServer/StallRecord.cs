// Stand-in for the stall server's record of one player's stall: its cells and their items.
using System.Collections.Generic;
using BarnStory.ProtoData;

namespace GameServer
{
    public class StallRecord
    {
        public string OwnerId { get; set; }
        public ushort CellCount { get; set; }
        public List<StallItem> Items { get; set; } = new List<StallItem>();
    }
}
