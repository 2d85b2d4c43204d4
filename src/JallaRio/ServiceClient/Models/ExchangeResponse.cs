/*
 * Response model whose Items list holds RewardItem records; GiftPackage and PromotionItem reuse
 * the same RewardItem type.
 */
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    
    public class ExchangeResponse {

        public List<RewardItem> Items { get; set; }
    }

    /// <summary>
    /// Settable fields with no checks; MinAmount, MaxAmount and Amount are not validated against
    /// each other.
    /// </summary>
    public class RewardItem {
        public RewardItem() {
        }

        public int Type { get; set; }
        public int Id { get; set; }
        
        public int MinAmount { get; set; }
        public int MaxAmount { get; set; }
        public float Probability { get; set; }
        public bool ShareProbability { get; set; }
        public int ShowWeight { get; set; }
        public int Amount { get; set; }
    }
}
