using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Helper;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The farm's ground, fixed buildings and shop in PlayScene.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The farm's fixed buildings as the scene places them, outside the free ground of the
        /// tile map: building id, tile x and y, size in tiles. Their BuildingProperty initialises
        /// itself (not user-created).
        /// </summary>
        private static readonly int[][] FixedBuildings =
        {
            new[] {31, 44, 89, 3}, new[] {32, 48, 89, 3}, new[] {33, 52, 89, 2}, new[] {34, 56, 89, 2},
            new[] {35, 60, 89, 2}, new[] {36, 64, 89, 4}, new[] {300, 70, 89, 2}, new[] {200, 74, 89, 4},
            new[] {205, 78, 89, 2},
        };

        private static void PlaySceneBuildings(GameObject root)
        {
            Ground(root);
            foreach (int[] b in FixedBuildings)
            {
                // The Christmas tree stands at the scene's root under its own name, where the
                // visitor's marker finds it, with its own tag, which a visitor may tap too.
                string path = b[0] == 300 ? "ChristmasTree" : "StaticBuildings/building_" + b[0];
                GameObject go = Child(root, path, typeof(BuildingProperty), typeof(BoxCollider));
                FixedBuilding(go, b[0], b[1], b[2], b[3]);
                go.tag = b[0] == 300 ? "ChristmasTree" : "building";
            }
            // The HUD is the main canvas, whose scale the icons that follow buildings divide by.
            Child(root, "PlaySceneUi", typeof(Canvas), typeof(MainCanvas));
            // The visitor's sign-in badge: the marker over the tree (child 0), the day's progress
            // and the first-sign tag; and the owner's sign points button with its count.
            var badge = Child<VisitChristmasFollowUiController>(root, "PlaySceneUi/VisitUi/FollowUi");
            Child(root, "PlaySceneUi/VisitUi/FollowUi/Marker", typeof(RectTransform), typeof(GiftClickUiFollowController));
            badge.ProgessImage = Child<Image>(root, "PlaySceneUi/VisitUi/FollowUi/Progress");
            badge.ProgessText = Child<Text>(root, "PlaySceneUi/VisitUi/FollowUi/ProgressText");
            badge.FirstTag = Child(root, "PlaySceneUi/VisitUi/FollowUi/FirstTag");
            Children(root, "PlaySceneUi/OwnerUi/BtnSignPoints", typeof(BtnSignPointsController), "PlaySceneUi/OwnerUi/BtnSignPoints/Amount", typeof(Text));
            // The ring's rotate buttons, in its normal and edit layouts, turn the selected building.
            var sector = Child<SectorMenuController>(root, "PlaySceneUi/SectorMenu");
            foreach (string button in new[] {"RotationButton", "EditRotationButton"})
            {
                Child<Button>(root, "PlaySceneUi/SectorMenu/" + button, typeof(Image)).onClick.AddListener(sector.ChangeBuildingRotation);
            }
            Store(root);

            // The bar that fills while a long tap lifts a building.
            var bar = Child<JallaRio.Components.ProgressBar>(root, "PlaySceneUi/MoveConfirmBar", typeof(RectTransform));
            bar.Background = Child<Image>(root, "PlaySceneUi/MoveConfirmBar/Background");
            bar.Bar = Child<Image>(root, "PlaySceneUi/MoveConfirmBar/Bar");
            Child<TouchController>(root, "WorldCamera").MoveConfirmBar = bar;
        }

        /// <summary>
        /// A building the scene places (not user-created), with its BuildingProperty and
        /// BoxCollider, tapped as a building: layer 11, its highlight, the collider over its
        /// footprint of 4-unit tiles, standing on its tiles.
        /// </summary>
        private static void FixedBuilding(GameObject go, int id, int x, int y, int size)
        {
            go.tag = "building";
            go.layer = 11;
            Child(go, "HighlightObject");
            var box = go.GetComponent<BoxCollider>();
            box.size = new Vector3(size * 4, 4, size * 4);
            box.center = new Vector3(0, 2, 0);
            var bp = go.GetComponent<BuildingProperty>();
            bp.Id = id;
            bp.Moveable = false;
            bp.TilePosition = new Vector2(x, y);
            go.transform.position = TileHelper.TileToPosition(bp.TilePosition, new Point(size, size), false, 0);
        }

        /// <summary>
        /// The ground: the terrain's collider on layer 8 (BuildingProperty.MoveTo and the terrain
        /// tap cast on it), sand and grass layers, and the three tap effects (sand, water, grass).
        /// </summary>
        private static void Ground(GameObject root)
        {
            GameObject ground = Child(root, "TerrainHigh", typeof(BoxCollider), typeof(TerrainManager));
            ground.layer = 8;
            var box = ground.GetComponent<BoxCollider>();
            box.size = new Vector3(1000, 2, 1000);
            box.center = new Vector3(500, -1, 500);
            ground.GetComponent<Terrain>().terrainData.splatPrototypes = new[]
            {
                new SplatPrototype {texture = new Texture2D(1, 1) {name = "Ground Sand"}},
                new SplatPrototype {texture = new Texture2D(1, 1) {name = "Ground Grass"}}
            };
            var effects = new ParticleSystem[3];
            for (int i = 0; i < effects.Length; i++)
            {
                effects[i] = Child<ParticleSystem>(root, "TerrainHigh/ClickEffect" + i);
                effects[i].gameObject.SetActive(false);
            }
            ground.GetComponent<TerrainManager>().ClickEffectPrefab = effects;
        }

        /// <summary>
        /// The shop: five tabs (buildings, animals, factories, trees, decorations), each with its
        /// "can buy" badge, the total badge on the shop button, and the two pages whose rows sit
        /// in a scroll view's content.
        /// </summary>
        private static void Store(GameObject root)
        {
            var store = Child<StoreController>(root, "PlaySceneUi/Store", typeof(RectTransform));
            store.Tabs = new Button[5];
            store.NewImages = new Image[5];
            for (int i = 0; i < 5; i++)
            {
                string tab = "PlaySceneUi/Store/Background/Tabs/Tab" + i;
                Children(root, tab, typeof(Image), typeof(Button), tab + "/Normal", tab + "/Selected", tab + "/New", typeof(Image), tab + "/New/Text", typeof(Text));
                store.Tabs[i] = Child<Button>(root, tab);
                store.Tabs[i].image = Child<Image>(root, tab);
                int index = i;
                store.Tabs[i].onClick.AddListener(() => store.OnTabClick(index));
                store.NewImages[i] = Child<Image>(root, tab + "/New");
            }
            store.NewImage = Child<Image>(root, "PlaySceneUi/BtnStore/New");
            Child(root, "PlaySceneUi/BtnStore/New/Text", typeof(Text));

            var buildings = Child<BuildingPageController>(root, "PlaySceneUi/Store/Background/Buildings", typeof(ScrollRect));
            buildings.ContentRectTransform = Child<RectTransform>(root, "PlaySceneUi/Store/Background/Buildings/Viewport/Content");
            buildings.BuildingsButtonPrefab = Resources.Load<StoreButton>(Prefabs.StoreButtonPath);
            buildings.DecButtonPrefab = Resources.Load<StoreButton>(Prefabs.StoreButtonPath);
            store.BuildingPageController = buildings;
            var animals = Child<AnimalPageController>(root, "PlaySceneUi/Store/Background/Animals", typeof(ScrollRect));
            animals.ContentRectTransform = Child<RectTransform>(root, "PlaySceneUi/Store/Background/Animals/Viewport/Content");
            animals.ItemPrefab = Resources.Load<Assets.Farm.Scripts.AnimalUIController>(Prefabs.AnimalRowPath);
            store.AnimalPageController = animals;
        }

        /// <summary>
        /// Edit mode over the farm: the clipboard panel with its four tabs (fields and pens,
        /// factories, trees, decorations) and list, and the bottom bar: save, cancel, eraser, the
        /// panel's open button and the menu that cuts a whole group.
        /// </summary>
        private static void EditScene(GameObject root)
        {
            var edit = root.GetComponent<EditSceneController>();
            Children(root,
                "Clipboard", typeof(RectTransform),
                "Clipboard/ScrollView", typeof(RectTransform), typeof(ScrollRect),
                "Clipboard/ScrollView/Viewport/Content",
                "Bottom", typeof(RectTransform),
                "Bottom/BtnOut", typeof(Button),
                "Bottom/BtnIn", typeof(Button),
                "Bottom/BtnInMenu",
                "Bottom/BtnErase", typeof(Button),
                "Bottom/BtnErase/Text", typeof(Text), typeof(Language.LanguageText),
                "Bottom/BtnSave", typeof(Button),
                "Bottom/BtnCancel", typeof(Button));
            Child<Button>(root, "Bottom/BtnSave").onClick.AddListener(edit.OnBtnSaveClick);
            Child<Button>(root, "Bottom/BtnCancel").onClick.AddListener(edit.OnBtnCancelClick);
            Child<Button>(root, "Bottom/BtnErase").onClick.AddListener(edit.OnBtnEraserClick);
            Child<Button>(root, "Bottom/BtnOut").onClick.AddListener(edit.OnBtnOutClick);
            Child<Button>(root, "Bottom/BtnIn").onClick.AddListener(edit.OnBtnInUnfoldClick);
            edit.Tabs = new Button[4];
            int[] groups = {0, 2, 3, 4};
            for (int i = 0; i < 4; i++)
            {
                int group = groups[i];
                var button = Child<Button>(root, "Bottom/BtnInMenu/BtnInGroup" + group, typeof(Button));
                Child(root, "Bottom/BtnInMenu/BtnInGroup" + group + "/Text", typeof(Text));
                button.onClick.AddListener(() => edit.OnBtnInClick(group));
                string tab = "Clipboard/Tabs/Tab" + i;
                Children(root, tab, typeof(Image), typeof(Button), tab + "/Normal", tab + "/Selected", tab + "/New", tab + "/New/NewNumber", typeof(Text));
                edit.Tabs[i] = Child<Button>(root, tab);
                edit.Tabs[i].image = Child<Image>(root, tab);
                edit.Tabs[i].onClick.AddListener(() => edit.OnTabClick(group));
            }
            edit.BuildingIconPrefab = Resources.Load<BuildingClipboardButton>(Prefabs.ClipboardButtonPath);
        }
    }
}
