/// <summary>
/// Kinds of map obstacle: tree, stone or grass, numbered 0 to 2.
/// </summary>
public enum Barrier
{
    Tree,
    Stone,
    Grass
}
