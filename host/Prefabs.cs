using System;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Manager;
using JallaRio.Components;
using JallaRio.Controllers;
using UnityEngine;
using Utilities;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The prefabs the start path loads through Resources (directly, or as "bundle/asset" through
    /// the game's AssetBundle), with the components the game's code expects on them. The farm's
    /// prefabs (buildings, animals, barriers, blocks) follow the config workbook's tables.
    /// </summary>
    public static partial class Prefabs
    {
        public static readonly Dictionary<string, Action<GameObject>> Content = new Dictionary<string, Action<GameObject>>
        {
            // The shared state object PlayScene makes once and keeps across scenes.
            {"Prefabs/Global", go => Components(go, typeof(Global), typeof(TrackingManager), typeof(AudioSource), typeof(AudioManager), typeof(FacebookController), typeof(AchievementManager), typeof(AppsFlyerController), typeof(GameDataManager), typeof(StallManager))},
            {"Prefabs/IAPManager", go => Components(go, typeof(MyIAPManager))},
            // The social screens' rows (Prefabs.Social.cs).
            {LeaderboardItemPath, LeaderboardItem}, {RecentContactPath, RecentContact}, {RecentContactPath + "/Recent", RecentContact}, {HelperInfoPath, HelperInfo}, {FriendButtonPath, FriendButton}, {RecommendItemPath, RecommendItem}, {ChatLinePath, ChatLinePrefab},
            // The scene manager Game keeps for its life; the phone's low-memory message goes to its object.
            {"Framework/SceneManager", go => Components(go, typeof(JallaRio.Framework.Manager.SceneManager), typeof(JallaRio.Framework.Manager.MemoryManager))},
            // The message box the loading scene instantiates once (LoadingSceneController.MessageBoxGo).
            {"Prefabs/MessageBox", MessageBoxPrefab}, {"Prefabs/MessageBoxTipLine", MessageBoxTipLinePrefab}, {"Prefabs/AvatarItem/AvatarItem", AvatarItem},
            // The trade screens' cells and cards (Prefabs.Trade.cs).
            {OrderSynopsisPath, OrderSynopsisPrefab}, {GoodsItemPath, GoodsItemPrefab}, {FlyCoinPath, FlyCoinPrefab}, {PaperPath, PaperPrefab},
            {StallItemPath, go => Components(go, typeof(JallaRio.ServiceClient.StallService.StallItemController))},
            {PaperItemPath, go => Components(go, typeof(JallaRio.ServiceClient.StallService.PaperItemController))},
            // The shop's rows and the placement grid's cell (Prefabs.Buildings.cs).
            {StoreButtonPath, StoreButtonPrefab}, {AnimalRowPath, AnimalRowPrefab}, {ClipboardButtonPath, ClipboardButtonPrefab}, {TilePath + "/Tile", go => Components(go, typeof(MeshRenderer))},
            // The reward screens' rows and cards (Prefabs.Rewards.cs).
            // The finished-product icon and the finished construction site (Prefabs.Production.cs).
            {ProductIconPath, ProductIcon}, {BuiltSitePath, BuiltSite},
            {AchieveItemPath, AchieveItem}, {AchieveItemPath + "/AchieveItem", AchieveItem}, {GiftBoxPath, GiftBox}, {GiftBoxItemPath, GiftBoxItem}, {BonusItemPath, BonusItem}, {BonusGiftItemPath, BonusGiftItem},
        };

        /// <summary>
        /// What a building prefab holds besides BuildingProperty, BoxCollider, Animator and its
        /// HighlightObject, by the building's MenuStyle: components, then child paths.
        /// </summary>
        private static readonly Dictionary<MenuStyle, object[]> BuildingContent = new Dictionary<MenuStyle, object[]>
        {
            {MenuStyle.Field, new object[] {typeof(FieldController)}},
            {MenuStyle.Animal, new object[] {typeof(AnimalAIManager), typeof(AutoAudioPlayer), "AnimalContent", (Action<GameObject>)PenSounds}},
            {MenuStyle.FruitTree, new object[] {typeof(FruitTreeController), "Models/State_1", "Models/State_2", "Models/State_3",
                "Models/State_4/hua", (Action<GameObject>)Fruits,
                "Models/State_5/shu", "Models/State_5/Smoke", "Models/State_5/shuye"}},
            {MenuStyle.Factory, new object[] {typeof(ProducingListController), "Particles"}},
            {MenuStyle.Mine, new object[] {typeof(MineController), "Particles"}},
            {MenuStyle.Decoration, new object[] {typeof(CommonDecorationController)}},
            {MenuStyle.ChristmasTree, new object[] {typeof(ChristmasTreesController)}},
        };

        /// <summary>
        /// The fence is the one decoration that joins its neighbours (building id 38).
        /// </summary>
        private static readonly object[] Fence =
        {
            typeof(FenceController), "MainPart/Corner", "MainPart/Middle", "MiddlePart/ConnectPartUp",
            "MiddlePart/ConnectPartDown", "MiddlePart/ConnectPartLeft", "MiddlePart/ConnectPartRight"
        };

        /// <summary>
        /// The parts of a barrier, by the kind its prefab name says (BarrierController.Start).
        /// </summary>
        private static readonly Dictionary<string, string[]> BarrierParts = new Dictionary<string, string[]>
        {
            {"shu", new[] {"shu", "Smoke", "shuye"}},
            {"shi", new[] {"Rock", "zha"}},
            {"cao", new[] {"kaikencao", "shuye"}},
        };

        public static void Register()
        {
            foreach (KeyValuePair<string, Action<GameObject>> prefab in Content)
            {
                Resources.Register(prefab.Key, prefab.Value);
            }
            ExcelBook book = ExcelManager.LoadExcel(Resources.Load<TextAsset>("Config").text);
            foreach (ExcelRow row in book.Sheets["Building"].Rows)
            {
                int id = row.GetInt("ID");
                var style = (MenuStyle)row.GetInt("MenuStyle");
                object[] content = id == 38 ? Fence : BuildingContent.ContainsKey(style) ? BuildingContent[style] : new object[0];
                Action<GameObject> build = go =>
                {
                    Components(go, typeof(BuildingProperty), typeof(BoxCollider), typeof(Animator));
                    Body(go, "building", 11, row);
                    // ConstructionController shows Models and ProducingList once the site is collected.
                    Children(go, "HighlightObject", "Models", "ProducingList");
                    Fill(go, content);
                };
                // BuildingManager takes the level1 or level20 folder by the unlock level, or the
                // workbook's AssetBundle.
                string bundle = row.GetString("AssetBundle");
                foreach (string folder in string.IsNullOrEmpty(bundle) ? new[] {"level1/BuildingPrefabs/building_" + id, "level20/BuildingPrefabs/building_" + id} : new[] {bundle})
                {
                    Resources.Register(folder + "/building_" + id, build);
                }
            }
            // An animal is given its pen's AI when it is bought or loaded.
            Placeholders.LeaveEmpty(typeof(AnimalController), "AnimalAiManager");
            foreach (ExcelRow row in book.Sheets["Livestock"].Rows)
            {
                int id = row.GetInt("ID");
                foreach (string level in new[] {"level1", "level20"})
                {
                    Resources.Register(level + "/animalsprefabs/animal_" + id + "/animal_" + id,
                        go =>
                        {
                            Components(go, typeof(AnimalController), typeof(Animator), typeof(BoxCollider));
                            Body(go, "animal", 0, null);
                            // It stands on its pen's floor, so its body rises above the pen's.
                            go.GetComponent<BoxCollider>().center = new Vector3(0, 3, 0);
                        });
                }
            }
            foreach (ExcelRow row in book.Sheets["Barrier"].Rows)
            {
                string name = row.GetString("Prefab");
                foreach (KeyValuePair<string, string[]> kind in BarrierParts)
                {
                    if (name.Contains(kind.Key))
                    {
                        string[] parts = kind.Value;
                        Resources.Register("Barrier/" + name, go =>
                        {
                            Components(go, typeof(BarrierController), typeof(BoxCollider));
                            Body(go, "barrier", 13, row);
                            Fill(go, parts);
                        });
                        break;
                    }
                }
            }
            foreach (ExcelRow row in book.Sheets["Block"].Rows)
            {
                Resources.Register("Barrier/" + row.GetString("Prefab"), go =>
                {
                    Components(go, typeof(BlockController), typeof(BoxCollider));
                    Body(go, "block", 0, row);
                    Children(go, "HighlightObject", "BarrierList");
                });
            }
        }

        private static void Components(GameObject go, params Type[] components)
        {
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
        }

        /// <summary>
        /// Adds the components of the list to go, makes its child paths and runs its builders.
        /// </summary>
        private static void Fill(GameObject go, object[] content)
        {
            foreach (object item in content)
            {
                if (item is Type)
                {
                    go.AddComponent((Type)item);
                }
                else if (item is Action<GameObject>)
                {
                    ((Action<GameObject>)item)(go);
                }
                else
                {
                    Child(go, (string)item);
                }
            }
        }
    }
}
