/*
 * Shared constants for scene object tags and layer numbers, plus a small mutable integer point
 * type.
 */
using UnityEngine;

public class CustomerTag
{
    public const string building = "building";
    public const string barrier = "barrier";
    public const string animal = "animal";
    public const string soldiers = "soldiers";
    public const string block = "block";
    public const string water = "water";
    public const string FireBalloon = "FireBalloon";
    public const string fruit = "fruit";
    public const string MapTreasureBox = "MapTreasureBox";
    public const string ChristmasTree = "ChristmasTree";
    public const string Untagged = "Untagged";
    public const string Ship = "Ship";
}

public class CustomerLayer
{
    /// <summary>
    /// Values are layer indices, so a layer mask uses 1 &lt;&lt; value: Terrain 8 gives 256 and
    /// Building 11 gives 2048.
    /// </summary>
    public const int Terrain = 8;
    public const int Removal = 10;
    public const int UI = 5;
    public const int Building = 11;
    public const int AnimalsFull = 12;

    public const int Barrier = 13;

    public const int AnimalsHunger = 14;

    public const int AnimalsProduct = 15;

    public const int Fruit = 16;
    public const int GuideLayer = 19;
}

public class Point
{
    public int x, y;

    public Point(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// One and zero are single shared instances with public fields, so writing x or y on them
    /// changes the value every other user sees.
    /// </summary>
    public static Point one = new Point(1, 1);
    public static Point zero = new Point(0, 0);

    public override string ToString()
    {
        return $"Point[x={x},y={y}]";
    }
}
