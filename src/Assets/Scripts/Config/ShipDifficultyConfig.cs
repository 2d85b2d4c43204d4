namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 订单难度系数表
    /// </summary>

    public class ShipDifficultyConfig
    {
        /// <summary>
        /// Four integer weights, one for each order tier from 1 to 4.
        /// </summary>
        public ShipDifficultyConfig()
        {

        }

        /// <summary>
        /// 第一级订单概率
        /// </summary>
        public int Probability1 { get; set; }

        /// <summary>
        /// 第二级订单概率
        /// </summary>
        public int Probability2 { get; set; }

        /// <summary>
        /// 第三级订单概率
        /// </summary>
        public int Probability3 { get; set; }

        /// <summary>
        /// 第四级订单概率
        /// </summary>
        public int Probability4 { get; set; }
    }
}
