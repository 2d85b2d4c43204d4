/// <summary>
/// Product is 0 and so the default, and the numbers follow declaration order.
/// </summary>
public enum SpeedUpType
{
    Product,        // 产品生产中加速
    BuildingInShop, // 商店里的建筑，用于展示加速现金
    BuildingOnMap,  // 地图上的正在建造的建筑物
}
