using Assets.Farm.Scripts.Config;

namespace Assets.Farm.Scripts.MapHelper
{
    /// <summary>
    /// The storage a good is kept in (GoodsConfig.Stock), numbered by its building id.
    /// </summary>
    public enum StorageType
    {
        Silo = ItemIds.Building.Silo
    }
}
