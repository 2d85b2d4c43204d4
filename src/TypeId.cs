/// <summary>
/// Default is 0, so an unset TypeId reads as Default.
/// </summary>
public enum TypeId
{
    Default,
    Crop, // 农田
    Fruit, // 果树
    Barry, // 灌木
    Product, // 机器产品
    BarrierTool, // 障碍物工具 铲子 镐子 获得小障碍物道具
    UpgradeTool, // 升级工具 浇水 农药 施肥 获得经验
    ReclaimTool, // 收割工具 收割工具 获得金钱 农副产品(农田 果树 灌木)
    Coin,  // 金币
    Exp,  // 经验值
    Diamond, // 钻石
}
