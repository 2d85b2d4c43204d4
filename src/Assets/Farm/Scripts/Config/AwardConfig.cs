/*
 * Kinds of reward: goods, experience, gold or diamonds, numbered 0 to 3.
 */
namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 奖励种类
    /// </summary>
    public enum AwardType
    {
        Goods,
        Exp,
        Gold,
        Diamond
    }    

}
