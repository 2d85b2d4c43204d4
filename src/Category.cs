/// <summary>
/// Top-level item kinds: building, goods or animal, numbered 0 to 2.
/// </summary>
public enum Category
{
    Building,
    Goods,
    Animal
}
