/*
 * Data model for a promotion: id, tag, text, start and end time, a bonus rate and a list of
 * RewardItem gifts.
 */
using System;
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    public class PromotionItem {
        public string Id { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public float BounesRate { get; set; }

        /// <summary>
        /// 也可以当作付费战令解锁物品
        /// </summary>
        public List<RewardItem> Gift { get; set; }
    }
}
