/// <summary>
/// Currencies: money, diamonds and sign points, numbered 0 to 2.
/// </summary>
public enum CurrencyType
{
    Money,
    Diamond,
    SignPoint
}
