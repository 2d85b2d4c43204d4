/// <summary>
/// Animal stages with fixed values: Hunger 0, Full 1, Product 2.
/// </summary>
public enum AnimalState
{
    Hunger = 0,
    Full = 1,
    Product = 2
}
