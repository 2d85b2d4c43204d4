/// <summary>
/// Exchange reasons numbered from 0; RefreshRoulette is 12, so Null = 13 follows it directly.
/// </summary>
public enum ExchangeType
{
    DebugCommand,
    SpeedUp,
    Order,
    BuyGoods,
    BuyFromStall,
    ExpandStall,
    DeleteStallItem,
    BuyBuilding,
    BuyAnimal,
    ExpandFactory,
    UnlockNewMod,
    RouletteCost,
    RefreshRoulette,
    Null = 13
}
