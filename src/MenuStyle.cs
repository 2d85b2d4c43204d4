/// <summary>
/// Building menu kinds with fixed values 1 to 13, and ChristmasTree set apart at 20.
/// </summary>
public enum MenuStyle
{
    Storage      = 1,
    Field        = 2,
    Animal       = 3,
    FruitTree    = 4,
    Factory      = 5,
    Order        = 6,
    Post         = 7,
    Stall        = 8,
    House        = 9,
    Decoration   = 10,
    Mine         = 11,
    Wharf        = 12,
    RankingBillboard = 13,
    ChristmasTree = 20,
}
