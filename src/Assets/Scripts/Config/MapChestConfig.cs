/*
 * Holds one map chest entry, a currency TypeId, an int probability and Min and Max amounts, as
 * plain properties with no logic.
 */
namespace Assets.Farm.Scripts.Config
{
    public class MapChestConfig
    {
        public MapChestConfig()
        {

        }

        /// <summary>
        /// 货币类型
        /// </summary>
        public TypeId TypeId { get; set; }

        /// <summary>
        /// 概率
        /// </summary>
        public int Probability { get; set; }

        public int Min { get; set; }

        public int Max { get; set; }
    }
}
