using Assets.Farm.Scripts.Config;

namespace JallaRio.Data
{
    /// <summary>
    /// The Type of a reward entry, the same numbers as the ItemIds categories: a building (1),
    /// goods (2) or a currency (100).
    /// </summary>
    public enum RewardType
    {
        BuildingModel = ItemIds.Building.TypeId,
        GoodsModel = ItemIds.Goods.TypeId,
        Currency = ItemIds.Token.TypeId
    }
}
