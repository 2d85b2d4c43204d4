/// <summary>
/// Reasons currency was gained, with fixed values; CDKey has no explicit value and takes 11 after
/// Mine = 10.
/// </summary>
public enum IncomeReason
{
    DebugCommand = 0,
    IAP = 1,
    Order = 2,
    Train = 3,
    Stall = 4,
    Gift = 5,
    TreasureBox = 6,
    Achievement = 7,
    Reissue = 8,
    Notice = 9,
    Mine = 10,
    CDKey,
    BindFacebook = 12,
    Roulette = 13,
    VideoAd = 14,
    Rate = 15,
    Shipping = 16, //跑商行为导致货币增加
}
