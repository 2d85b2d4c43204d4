namespace Assets.Farm.Scripts.Core
{
    /// <summary>
    /// Fruit tree states (FruitTreeController.State): 1 to 3 grow, 4 is ripe for the harvest tool,
    /// 5 is spent after its last harvest and waits to be cleared.
    /// </summary>
    public static class DecorationState
    {
        public const int FruitTreeGrowing = 4;
        public const int FruitTreeHavest = 5;
    }
}
