/// <summary>
/// Numbers the player achievements from 1 to 20 with explicit values, so each identifier keeps a
/// fixed integer whatever the member order.
/// </summary>
public enum AchievementId
{
    SuperFarm = 1,
    BeBetter = 2,
    Harvest = 3,
    ILoveFruit = 4,
    ILoveBerry = 5,
    EggHead = 6,
    SmellsGood = 7,
    BaconHero = 8,
    SheepShearer = 9,
    GotMilk = 10,
    GreatPasture = 11,
    Logistics = 12,
    BestExpress = 13,
    FortuneCat = 14,
    BusySeller = 15,
    AdsCrazy = 16,
    Predator = 17,
    Manor = 18,
    StarFarm = 19,
    YourDream = 20,
}
