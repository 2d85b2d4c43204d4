namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// Values of BuildingConfig.Group (the shop tab a building is sold under). Barn is the group of
    /// the decorations, which go to the decoration storage when granted.
    /// </summary>
    public static class BuildingGroup
    {
        public const int Barn = 4;
    }
}
