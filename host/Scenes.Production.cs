using Assets.Farm.Scripts.Controller;
using JallaRio.Controllers;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The farm's production on the HUD: the silo and barn gauges the harvest flights land on.
    /// </summary>
    public static partial class Scenes
    {
        private static void PlaySceneProduction(GameObject root)
        {
            const string collection = "PlaySceneUi/OwnerUi/CollectionUI";
            var c = Child<CollectionUIAnimationController>(root, collection);
            // Each gauge shows "used/capacity" in its first child.
            c.CropStorageTransform = Child(root, collection + "/CropStorage").transform;
            c.CropStorageAmountText = Child<Text>(root, collection + "/CropStorage/Text");
            c.OtherStorageTransform = Child(root, collection + "/OtherStorage").transform;
            c.OtherStorageAmountText = Child<Text>(root, collection + "/OtherStorage/Text");
        }

        /// <summary>
        /// The silo or barn: its goods, the materials of the next level and the upgrade button,
        /// with the effect that plays on the silo (liangcang) or barn (cangku).
        /// </summary>
        private static void StorageScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<StorageSceneController>();
            c.GoodsItemPrefab = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
            c.UpgradeEffectUI = Child(root, "UpgradeEffect", typeof(Animator));
            Children(c.UpgradeEffectUI, "liangcang", "cangku");
            c.UpgradeEffectUI.SetActive(false);
            Child<Button>(root, "Bg/Upgrade/BtnUpgrade", typeof(Image)).onClick.AddListener(c.OnUpgradeClick);
            Child<Button>(root, "Bg/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
        }

        /// <summary>
        /// Reclaiming a block: a row for each tool it takes, and the button that spends them.
        /// </summary>
        private static void ReclaimBlockScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<ReclaimBlockSceneController>();
            c.Content = Child(root, "Bg/Content").transform;
            Child<Button>(root, "Bg/BtnOk", typeof(Image)).onClick.AddListener(c.OnBtnOkClick);
            Child<Button>(root, "Bg/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
        }

        /// <summary>
        /// The level-up screen: the new level and a card for each thing it unlocks.
        /// </summary>
        private static void LevelUpScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<LevelUpController>();
            c.Text_Level = Child<Text>(root, "Bg/Level");
            c.ItemContent = Child(root, "Bg/Items", typeof(GridLayoutGroup)).transform;
            c.BombPrefab = new[] {Resources.Load<ParticleSystem>("Prefabs/LevelUp/Fireworks")};
            c.GoodsItemPrefab = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
        }
    }
}
