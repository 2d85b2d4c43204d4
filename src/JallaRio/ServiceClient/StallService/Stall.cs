/*
 * Data model for a stall: id, owner, cell count, help flag, post expiry in minutes, its StallItem
 * list, and the owner's level and avatar.
 */
using System.Collections.Generic;

namespace JallaRio.ServiceClient.StallService {
    /// <summary>
    /// 市场数据
    /// </summary>
    public class Stall {
        public Stall() {
        }

        public string Guid { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// StallItem.Verify takes a cell count as the highest valid position.
        /// </summary>
        public ushort CellCount { get; set; }
        public bool NeedHelp { get; set; }
        public int PostExpiredAfterMinutes { get; set; }
        public List<StallItem> Items { get; set; }

        //owner info
        public int Level { get; set; }

        public int Avatar { get; set; }
        public string CustomAvatar { get; set; }
    }
}
