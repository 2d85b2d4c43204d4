using Assets.Farm.Scripts.Config;
using JallaRio.Framework.Manager;
using UnityEngine;

namespace JallaRio.Framework.Controller
{
    /// <summary>
    /// Loads the icon of a reward by its (type, id) pair, from the same icon bundles the scenes use.
    /// </summary>
    public static class IconHelper
    {
        /// <summary>
        /// Type 100 is a currency (id 1 coins, 2 diamonds, 3 experience), 1 a building, 2 goods and
        /// 3 an animal. Any other pair has no icon and gives null.
        /// </summary>
        public static Sprite LoadIconSprite(int type, int id)
        {
            switch (type)
            {
                case ItemIds.Token.TypeId:
                    switch (id)
                    {
                        case ItemIds.Token.Coin:
                            return PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
                        case ItemIds.Token.Diamonds:
                            return PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                        case ItemIds.Token.Exp:
                            return PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp");
                    }
                    return null;
                case ItemIds.Building.TypeId:
                    return PrefabManager.AbInstantiate<Sprite>("BuildingIcon", "buildingIcon_" + id, "Icons/BuildingIcon/buildingIcon_" + id);
                case ItemIds.Goods.TypeId:
                    return PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + id, "Icons/GoodsIcon/goods_" + id);
                case ItemIds.Animal.TypeId:
                    return PrefabManager.AbInstantiate<Sprite>("AnimalsIcon", "animals_" + id, "Icons/AnimalsIcon/animals_" + id);
            }
            return null;
        }
    }
}
