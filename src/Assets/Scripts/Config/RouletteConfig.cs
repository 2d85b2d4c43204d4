namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 转盘配置
    /// </summary>

    public class RouletteConfig
    {
        /// <summary>
        /// One wheel slot: the reward currency, the currency used to pay, an amount and a float
        /// probability.
        /// </summary>
        public RouletteConfig()
        {

        }

        public int Id { get; set; }

        /// <summary>
        /// 奖励货币类型
        /// </summary>
        public TypeId TypeId { get; set; }

        /// <summary>
        /// 支付货币类型
        /// </summary>
        public TypeId PayTypeId { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int Amount { get; set; }

        /// <summary>
        /// 概率
        /// </summary>
        public float Probability { get; set; }
    }
}
