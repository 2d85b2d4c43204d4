/*
 * Data model for a gift package: id, text, asset bundle name, limit count, points and a RewardItem
 * list, all plain settable properties.
 */
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    public class GiftPackage {
        public GiftPackage() {
        }

        //礼包Guid
        public string Guid { get; set; }

        //描述
        public string Description { get; set; }

        //AssetBundle
        public string AssetBundle { get; set; }

        //LimitCount
        public int LimitCount { get; set; }

        //Points
        public int Points { get; set; }

        //奖励物品
        public List<RewardItem> Rewards { get; set; }
    }
}
