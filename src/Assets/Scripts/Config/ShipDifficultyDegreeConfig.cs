/*
 * Carries a single float Coefficient per entry, which stays 0 until set.
 */
namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 订单难度对应系数
    /// </summary>
    public class ShipDifficultyDegreeConfig
    {
        public ShipDifficultyDegreeConfig()
        {

        }

        public float Coefficient { get; set; }
    }
}
