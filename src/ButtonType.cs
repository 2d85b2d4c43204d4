/// <summary>
/// Formula is 0, Goods 1 and Tools 2 by position, and inserting a member shifts those numbers.
/// </summary>
public enum ButtonType
{
    Formula,   // 3键图鉴
    Goods,     // 5键图鉴
    Tools      // 商店里的工具
}
