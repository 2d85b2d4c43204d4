namespace Assets.Farm.Scripts.Manager
{
    /// <summary>
    /// The Type of a promotion gift: a building (decoration) or goods for the storage, numbered as
    /// the reward types.
    /// </summary>
    public enum PromotionActionType
    {
        BuildingMaterial = 1,
        Purse = 2
    }
}
