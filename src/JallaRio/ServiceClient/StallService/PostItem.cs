/*
 * Data model for one posted listing: the seller's id, name, avatar and level, a help flag, and
 * item id, quantity and unit price. PlayerAvatar is a string here, while Stall holds Avatar as an
 * int.
 */
namespace JallaRio.ServiceClient.StallService {
    public class PostItem {
        public PostItem() {
        }

        //玩家Guid
        public string PlayerId { get; set; }

        //玩家名称
        public string PlayerName { get; set; }

        //玩家头像
        public string PlayerAvatar { get; set; }

        //玩家等级
        public int PlayerLevel { get; set; }

        //是否可提供帮助
        public bool NeedHelp { get; set; }

        //物品Id
        public int ItemId { get; set; }

        //物品数量
        public int Quantity { get; set; }

        //物品单价
        public int Price { get; set; }
    }
}
