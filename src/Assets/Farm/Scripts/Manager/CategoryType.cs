using Assets.Farm.Scripts.Config;

namespace Assets.Farm.Scripts.Manager
{
    /// <summary>
    /// A building's shop category, the value of BuildingConfig.Group.
    /// </summary>
    public enum CategoryType
    {
        Decoration = BuildingGroup.Barn
    }
}
