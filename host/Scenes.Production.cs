using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Manager;
using JallaRio.Controllers;
using Language;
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
            Mine(root);
            Treasure(root);
        }

        /// <summary>
        /// The mine among the fixed buildings: named so that a bomb swept over it knows it
        /// (SectorButtonController), with its dust and the tip that shows once it can be opened.
        /// </summary>
        private static void Mine(GameObject root)
        {
            GameObject mine = Child(root, "StaticBuildings/building_200", typeof(Animator));
            mine.name = "Mine";
            Child(mine, "Particles");
            GameObject tip = Child(mine, "TipUi");
            tip.SetActive(false);
            mine.AddComponent<MineController>().TipUi = tip;
        }

        /// <summary>
        /// The map's chests under MapChestManager, one for each of the Other sheet's
        /// MapChestMaxCount (child i is chest i), each tapped through its collider, with its lid
        /// and the burst it plays when opened.
        /// </summary>
        private static void MapChests(GameObject root)
        {
            for (int i = 0; i < Assets.Farm.Scripts.Config.ConfigModel.OtherConfig.MapChestMaxCount; i++)
            {
                GameObject chest = Child(root, "MapChestManager/Chest" + i, typeof(Animation), typeof(BoxCollider), typeof(MapTreasureChestController));
                Child(chest, "baoxianggai");
                chest.GetComponent<BoxCollider>().size = new Vector3(3, 3, 3);
                var c = chest.GetComponent<MapTreasureChestController>();
                c.Index = i;
                c.Paticles = Child<ParticleSystem>(chest, "Particles");
            }
            Child(root, "MapChestManager", typeof(MapChestManager));
        }

        /// <summary>
        /// The treasure bar on the HUD: the bar, the plain and the full box (tapped to open), and
        /// the opened box with the award's icon (tapped to close it).
        /// </summary>
        private static void Treasure(GameObject root)
        {
            const string path = "PlaySceneUi/ButtonContent/TreasureCollector";
            GameObject go = Child(root, path);
            Children(go, "Bar", typeof(Image), "btn_box", typeof(Image), "btn_fullbox", typeof(Image), typeof(Button),
                "Open", typeof(Animator), typeof(Image), typeof(Button), "Open/Icon", typeof(Image));
            Child(go, "Open").SetActive(false);
            var c = go.AddComponent<TreasureCollector>();
            c.Bar = Child<Image>(go, "Bar");
            c.btn_box = Child(go, "btn_box");
            c.btn_fullbox = Child(go, "btn_fullbox");
            c.Open = Child<Animator>(go, "Open");
            c.Icon = Child<Image>(go, "Open/Icon");
            c.btn_fullbox.GetComponent<Button>().onClick.AddListener(c.OnClick);
            Child<Button>(go, "Open").onClick.AddListener(c.OnPlayClick);
        }

        /// <summary>
        /// Unlocking the mine or a wharf: its name, picture and price, and the button that pays.
        /// </summary>
        private static void UnlockNewModScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<UnlockNewModSceneController>();
            c.PanelTransform = Child(root, "Panel").transform;
            c.Title = Child<Text>(root, "Panel/Title", typeof(LanguageText));
            c.Cost = Child<Text>(root, "Panel/Cost");
            c.BuildingImage = Child<Image>(root, "Panel/BuildingImage");
            Child<Button>(root, "Panel/BtnUnlock", typeof(Image)).onClick.AddListener(c.OnUnlockClick);
            Child<Button>(root, "Panel/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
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
        /// The level-up screen: the new level, a card for each thing it unlocks, and its close.
        /// </summary>
        private static void LevelUpScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<LevelUpController>();
            c.Text_Level = Child<Text>(root, "Bg/Level");
            c.ItemContent = Child(root, "Bg/Items", typeof(GridLayoutGroup)).transform;
            c.BombPrefab = new[] {Resources.Load<ParticleSystem>("Prefabs/LevelUp/Fireworks")};
            c.GoodsItemPrefab = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
            Child<Button>(root, "Bg/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
        }
    }
}
