namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 货物协奏曲奖励配置
    /// </summary>
    public class ShipOrderRewardConfig
    {
        /// <summary>
        /// Three integer weights for the low, middle and high reward tiers.
        /// </summary>
        public ShipOrderRewardConfig()
        {

        }

        /// <summary>
        /// 低级奖励概率
        /// </summary>
        public int LowProbability { get; set; }

        /// <summary>
        /// 中级奖励概率
        /// </summary>
        public int MiddleProbability { get; set; }

        /// <summary>
        /// 高级奖励概率
        /// </summary>
        public int HighProbability { get; set; }
    }
}
