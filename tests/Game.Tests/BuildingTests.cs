/*
 * These tests play the farm game end to end through simulated taps, drags and multi-finger
 * touches, advancing frames at a fixed 1/30 s, and check the results in the game's static managers
 * and scene objects. Each test opens a farm through the Farm helper or TestGame, then acts in one
 * of two ways: it sets mouse or touch state in Input and steps Player frames, or it calls UI
 * handlers directly. Every test runs on a fresh instance, and Dispose clears input and stops the
 * test server afterwards. In the map array, a tile where a building stands reads 1 and a free tile
 * reads -1. The ServerSide alias lets the server's own SignEventData type be named beside the
 * client's type of the same name.
 */
extern alias ServerSide;
using System;
using System.IO;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The farm's buildings, the map, the shop and edit mode, through taps and drags on the screen.
    /// </summary>
    public class BuildingTests : IDisposable
    {
        /// <summary>
        /// Frame time passed to every Player.Frame and Player.Run call, so each simulated frame
        /// advances the same 1/30 s (about 0.0333 s).
        /// </summary>
        private const float Step = 1f / 30f;

        /// <summary>
        /// xUnit calls this after each test. Resetting Input drops any mouse or touches a test left
        /// held, such as the long presses below, so the next test starts with no pointer down.
        /// </summary>
        public void Dispose()
        {
            Input.Reset();
            TestGame.StopServer();
        }

        /// <summary>
        /// The open farm of a player past the tutorial, as a returning player starts it: the
        /// first start saves the farm with the tutorial over, the second loads it.
        /// </summary>
        private static void Farm(string data = null, Action<GameData> prepare = null)
        {
            // The prepare callback and data folder go straight to TestGame. The 0.2 s that follows
            // runs about six frames of Step before the test acts.
            TestGame.ReturningFarm(prepare, data);
            Player.Run(0.2f, Step);
        }

        private static Vector3 Screen(Vector3 world)
        {
            // Adds Vector3.up before projecting, so every tap or drop target aims one unit above
            // the given world point. Drag takes screen coordinates instead, so callers convert
            // with this first.
            return Camera.main.WorldToScreenPoint(world + Vector3.up);
        }

        /// <summary>
        /// Press and release are one frame apart at the same point. Two frames stay well short of
        /// the 1 s hold the tests use for a long tap that lifts a building.
        /// </summary>
        private static void Tap(Vector3 world)
        {
            Vector3 screen = Screen(world);
            Input.SetMouse(screen, true);
            Player.Frame(Step);
            Input.SetMouse(screen, false);
            Player.Frame(Step);
        }

        /// <summary>
        /// Takes screen positions. It presses for one frame, then moves through `steps` points on
        /// the line to `to`, then releases there: steps + 2 frames in all, which is 12 for the
        /// default.
        /// </summary>
        private static void Drag(Vector3 from, Vector3 to, int steps = 10)
        {
            Input.SetMouse(from, true);
            Player.Frame(Step);
            for (int i = 1; i <= steps; i++)
            {
                // The float division makes the last move, i = steps, land exactly on `to`. With
                // the default of 10, i = 5 gives the midpoint. Integer division would leave every
                // step before the last at `from`.
                Input.SetMouse(Vector3.Lerp(from, to, (float)i / steps), true);
                Player.Frame(Step);
            }
            Input.SetMouse(to, false);
            Player.Frame(Step);
        }

        /// <summary>
        /// Paths are relative to the PlayScene root, e.g. "StaticBuildings/building_31" or
        /// "PlaySceneUi/BtnStore".
        /// </summary>
        private static Transform Scene(string path)
        {
            return GameObject.Find("PlayScene").transform.Find(path);
        }

        /// <summary>
        /// Whether the message box shows the text, in its dialog or as a tip line.
        /// </summary>
        private static bool Shown(string text)
        {
            var box = GameObject.Find("[MessageBox]");
            // Gives false when there is no [MessageBox] object. The true argument makes inactive
            // Text components count too, and a substring match is enough.
            return box != null && box.GetComponentsInChildren<Text>(true).Any(t => t.text != null && t.text.Contains(text));
        }

        [Fact]
        public void TheSavedFarmStandsOnItsTilesAndABuildingThatNoLongerFitsSendsThePlayerToEditMode()
        {
            // A new folder per run keeps this farm's saves apart from other tests, while both
            // starts below read and write the same place.
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Farm(data);
            // For each saved building, the live object must sit on the saved tile at the x that
            // TileToPosition gives, its map cell must read 1, and the crop record keyed by its Gid
            // must name it back.
            foreach (BuildingData saved in GameDataManager.GameData.Buildings)
            {
                BuildingProperty b = BuildingManager.GetBuilding(saved.Gid);
                Assert.Equal(saved.TPos, b.TilePosition);
                Assert.Equal(TileHelper.TileToPosition(saved.TPos, b.TileSize, false, 0).x, b.transform.position.x);
                Assert.Equal(1, GameDataManager.Mapdata[(int)saved.TPos.y, (int)saved.TPos.x]);
                Assert.Equal(saved.Gid, GameDataManager.GameData.Crops[saved.Gid].BGid);
            }
            // A field saved on a tile the map no longer leaves free.
            GameDataManager.GameData.Buildings.Add(new BuildingData {Id = 0, Gid = "misfit", TPos = new Vector2(10, 10)});
            // Saved before the second start, so the misfit is in the data that start loads.
            TestGame.Save();

            TestGame.StartToFarm(data);
            Player.Run(0.2f, Step);
            Assert.True(Shown("Your buildings were torn down, please arrange your farm again."));
            // Answers yes to the torn-down dialog. That answer is what leads on to edit mode.
            ClickYes();
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            TestGame.RunUntil(() => scenes.IsActivate("EditScene"), 20, "the edit scene");
            // Edit mode takes the misfit off the map onto the clipboard.
            Assert.False(BuildingManager.GetBuilding("misfit").gameObject.activeSelf);
            // The clipboard counts buildings per building Id. Id 0 is the field type, and only the
            // misfit is on it, so the count is 1.
            Assert.Equal(1, BuildingProperty.Clipboard[0]);
        }

        [Fact]
        public void ATapOpensWhatTheBuildingOrGroundHolds()
        {
            Farm();
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            Tap(Scene("StaticBuildings/building_31").position);
            // Building_31 opens storage: the scene comes up and Global.StockId records 31 as the
            // opened building.
            TestGame.RunUntil(() => scenes.IsActivate("StorageScene"), 10, "the silo's storage");
            Assert.Equal(31, Global.StockId);
            Assert.Equal(UIState.PopupBuildingMenu, TouchController.Init.State);
            // The storage scene is closed and 0.5 s run before the next tap, so the popup is not
            // left in the way.
            scenes.GetScene("StorageScene").Close(true);
            Player.Run(0.5f, Step);

            // The post opens at its unlock level only.
            Tap(Scene("StaticBuildings/building_34").position);
            Assert.True(Shown("Post Unlock on Level 5"));
            Assert.False(scenes.IsActivate("PaperScene"));

            // A tap on the ground drops the selection and raises the ground's dust.
            Tap(TileHelper.TileToPosition(FreeTile(), new Point(1, 1), false, 0));
            Assert.Equal(UIState.Idle, TouchController.Init.State);
            // The ground tap must clear the selection, putting the state back to Idle, and turn on
            // the first of the terrain's effect objects.
            Assert.True(TerrainManager.Init.PSList[0].gameObject.activeSelf);
        }

        [Fact]
        public void DragAndPinchMoveTheCameraWithinItsLimitsButNotDuringTheTutorial()
        {
            // A new player is in the tutorial: a drag leaves the camera where it is.
            TestGame.StartToFarm();
            Vector3 focus = TouchController.Init.Focus;
            Drag(new Vector3(600, 300), new Vector3(600, 500));
            Assert.Equal(focus, TouchController.Init.Focus);

            // Restarts as a returning player, so the same drag now has to move the focus.
            Farm();
            TouchController tc = TouchController.Init;
            focus = tc.Focus;
            Drag(new Vector3(600, 300), new Vector3(600, 500));
            Assert.NotEqual(focus, tc.Focus);
            Assert.Equal(12, tc.Focus.y);

            // Pinching in far past the nearest distance springs back to it on release.
            Touch(new Vector2(600, 360), new Vector2(700, 360));
            for (int i = 1; i <= 20; i++)
            {
                Touch(new Vector2(600 - i * 20, 360), new Vector2(700 + i * 20, 360));
            }
            Assert.True(tc.Distance < tc.MinDistance);
            // SetTouches with no points lifts every finger. The 0.5 s after it is what the camera
            // gets to return to MinDistance.
            Input.SetTouches();
            Player.Run(0.5f, Step);
            // Compared to one decimal place, since the return is checked after a fixed run time.
            Assert.Equal(tc.MinDistance, tc.Distance, 1);
        }

        /// <summary>
        /// The shop's row of a building, once the shop is open.
        /// </summary>
        private static StoreButton Row(int id)
        {
            // Searches inactive rows too. First throws when no row has that ID, so a wrong id
            // fails the test here.
            return Scene("PlaySceneUi/Store").GetComponentsInChildren<StoreButton>(true).First(b => b.ID == id);
        }

        /// <summary>
        /// A free tile near the middle of the farm, with free tiles around it.
        /// </summary>
        private static Vector2 FreeTile()
        {
            // Scans tiles 60 to 87 on both axes, row by row, and returns the first tile whose
            // whole 3×3 block reads -1. For i from 0 to 8, i / 3 - 1 gives the row offset and i %
            // 3 - 1 the column offset; for example, i = 5 checks (y, x + 1). The free neighbours
            // let callers place a fence on either side or tap a spare tile nearby. The result
            // depends only on the map, so it changes once a building is placed there.
            for (int y = 60; y < 88; y++)
            {
                for (int x = 60; x < 88; x++)
                {
                    if (Enumerable.Range(0, 9).All(i => GameDataManager.Mapdata[y + i / 3 - 1, x + i % 3 - 1] == -1))
                    {
                        return new Vector2(x, y);
                    }
                }
            }
            // Reached only when no 3×3 free block lies in that window.
            throw new InvalidOperationException("no free tile");
        }

        /// <summary>
        /// Drags a shop row's icon out of the shop and drops it on the tile.
        /// </summary>
        private static void DropFromShop(int id, Vector2 tile)
        {
            // The icon's pointer handlers are called directly instead of going through Input. The
            // press is at screen centre and a drag passes through (1200, 300) before the target. A
            // frame is run before and after the release so the drop is processed before the caller
            // checks it.
            BuildingIconController icon = Row(id).icon;
            Vector3 target = Screen(TileHelper.TileToPosition(tile, new Point(1, 1), false, 0));
            icon.OnPointerDown(new PointerEventData(EventSystem.current) {position = new Vector2(640, 360)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = new Vector2(1200, 300)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = target});
            Player.Frame(Step);
            icon.OnPointerUp(new PointerEventData(EventSystem.current) {position = target});
            Player.Frame(Step);
        }

        [Fact]
        public void TheShopShowsEachBuildingsPriceCountAndUnlockAndABuildingIsBoughtByDroppingItsIcon()
        {
            Farm();
            TestGame.Click(Scene("PlaySceneUi/BtnStore").gameObject);
            Player.Run(0.5f, Step);
            Assert.True(StoreController.IsExpand);
            int limit, level;
            // The building limit for row 0 is read from ValuesManager so the expected amount text
            // uses the same value.
            ValuesManager.GetBuildingLimit(0, 1, out limit, out level);
            // The starting farm has 3 fields, and the price is read for the same count of 3.
            Assert.Equal("3/" + limit, Row(0).Amount.text);
            Assert.Equal(ValuesManager.GetBuildingPrice(0, 3).ToString(), Row(0).Price.text);
            Assert.True(Row(2).Unlock.gameObject.activeSelf);
            // The unlock text begins with a space, and the assertion keeps it.
            Assert.Equal(" Unlock on Level 5", Row(2).Unlock.text);
            // Fields and the coop are to buy on the first tab: its badge counts them.
            Assert.Equal(StoreController.Init.CanBeBoughtNumbers[0].ToString(), StoreController.Init.NewImages[0].GetComponentInChildren<Text>().text);

            // A tap on a row (StoreButton.OnClick) buys nothing: a building is bought by its icon.
            int money = GameDataManager.GameData.Money;
            TestGame.Click(Row(0).gameObject);
            // Money is unchanged after a row tap, which shows a row click alone buys nothing.
            Assert.Equal(money, GameDataManager.GameData.Money);
            // Read before the drop: the price for 3 owned is what this purchase must cost.
            int price = ValuesManager.GetBuildingPrice(0, 3);
            Vector2 tile = FreeTile();
            DropFromShop(0, tile);
            Assert.Equal(money - price, GameDataManager.GameData.Money);
            // Three fields plus the one bought. The new entry is appended last, which the next
            // line relies on.
            Assert.Equal(4, GameDataManager.GameData.Buildings.Count(b => b.Id == 0));
            Assert.Equal(tile, GameDataManager.GameData.Buildings.Last().TPos);
            // Map rows are indexed by y and then columns by x, so the tile's y comes first.
            Assert.Equal(1, GameDataManager.Mapdata[(int)tile.y, (int)tile.x]);

            // A drop on a taken tile is undone: nothing paid, the shop opens again.
            Player.Run(0.5f, Step);
            // The shop is opened again for the second drop.
            TestGame.Click(Scene("PlaySceneUi/BtnStore").gameObject);
            Player.Run(0.5f, Step);
            // Same tile as the purchase, which is now taken.
            DropFromShop(0, tile);
            Assert.True(Shown("You can't build here."));
            // Money and field count stay as after the first purchase, and the shop is expanded
            // again.
            Assert.Equal(money - price, GameDataManager.GameData.Money);
            Assert.Equal(4, GameDataManager.GameData.Buildings.Count(b => b.Id == 0));
            Assert.True(StoreController.IsExpand);
        }

        private static void ClickYes()
        {
            // Presses the yes button under Box in the message box. It expects a dialog to be
            // showing.
            TestGame.Click(GameObject.Find("[MessageBox]").transform.Find("Box/BtnYes").gameObject);
        }

        [Fact]
        public void EditModeCutsBuildingsToTheClipboardRefusesToSaveWithoutThemAndCancelRestoresTheLayout()
        {
            Farm();
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // The farm's three fields. The same objects are checked after cancel to show they come
            // back.
            var fields = BuildingManager.GetBuildings(0);
            Vector2 tile = fields[0].TilePosition;
            TestGame.Click(Scene("PlaySceneUi/BtnEdit").gameObject);
            TestGame.RunUntil(() => scenes.IsActivate("EditScene"), 10, "edit mode");
            // Opening edit mode switches the game mode to Edit.
            Assert.Equal(GameMode.Edit, GameDataManager.GameMode);

            // A field tapped lifts with the rotate ring, whose store button puts it on the clipboard.
            Tap(fields[0].transform.position);
            Player.Run(0.5f, Step);
            TestGame.Click(SectorMenuController.Instance.Edit.transform.Find("RecoverButton").gameObject);
            // Only the tapped field is on the clipboard, so the count for Id 0 is 1 and that field
            // is hidden.
            Assert.Equal(1, BuildingProperty.Clipboard[0]);
            Assert.False(fields[0].gameObject.activeSelf);

            // The whole group of fields goes onto the clipboard; the panel lists them.
            TestGame.Click("EditScene", "Bottom/BtnInMenu/BtnInGroup0");
            // The group button adds the remaining fields: all 3 are off the map and the first
            // field's tile reads -1.
            Assert.Equal(3, BuildingProperty.Clipboard[0]);
            Assert.All(fields, f => Assert.False(f.gameObject.activeSelf));
            Assert.Equal(-1, GameDataManager.Mapdata[(int)tile.y, (int)tile.x]);
            TestGame.Click("EditScene", "Bottom/BtnSave");
            Player.Run(0.5f, Step);
            // Saving with fields still on the clipboard is refused with a message. The clipboard
            // button still shows 3, and edit mode stays open.
            Assert.True(Shown("You need to place all factories and fields on the farm."));
            Assert.Equal("3", scenes.GetScene("EditScene").GetComponentsInChildren<BuildingClipboardButton>().Single().Amount.text);
            Assert.True(scenes.IsActivate("EditScene"));

            // Cancel asks for confirmation first. After yes, the mode, each field's place and
            // tile, and the empty clipboard all match the layout from before edit mode.
            TestGame.Click("EditScene", "Bottom/BtnCancel");
            Player.Run(0.5f, Step);
            ClickYes();
            TestGame.RunUntil(() => !scenes.IsActivate("EditScene"), 10, "edit mode to close");
            Assert.Equal(GameMode.Normal, GameDataManager.GameMode);
            Assert.All(fields, f => Assert.True(f.gameObject.activeSelf));
            Assert.Equal(tile, fields[0].TilePosition);
            Assert.Equal(1, GameDataManager.Mapdata[(int)tile.y, (int)tile.x]);
            Assert.Empty(BuildingProperty.Clipboard);
        }

        [Fact]
        public void ALongTapPicksABuildingUpAndItIsPlacedWhereItIsDraggedOnlyOnFreeTiles()
        {
            Farm();
            BuildingProperty field = BuildingManager.GetBuildings(0)[0];
            Vector2 from = field.TilePosition;
            Vector2 to = FreeTile();
            Vector3 start = Screen(field.transform.position);
            Vector3 end = Screen(TileHelper.TileToPosition(to, new Point(1, 1), false, 0));
            // Held still: the long tap, then the confirm bar fills and the field lifts.
            Input.SetMouse(start, true);
            Player.Run(1f, Step);
            Assert.True(field.Moving);
            Assert.Equal(UIState.Removal, TouchController.Init.State);
            // Drag presses again at the same start point, then moves the lifted field. Its tile
            // follows the pointer even before it is fastened.
            Drag(start, end);
            Assert.Equal(to, field.TilePosition);
            // A tap elsewhere fastens it there: the tiles and the save follow.
            Tap(TileHelper.TileToPosition(FreeTile(), new Point(1, 1), false, 0));
            Assert.False(field.Moving);
            Assert.Equal(to, GameDataManager.GameData.Buildings.Single(b => b.Gid == field.BGid).TPos);
            Assert.Equal(1, GameDataManager.Mapdata[(int)to.y, (int)to.x]);
            Assert.Equal(-1, GameDataManager.Mapdata[(int)from.y, (int)from.x]);

            // Dropped on another field, it goes back where it stood.
            BuildingProperty other = BuildingManager.GetBuildings(0)[1];
            start = Screen(field.transform.position);
            Input.SetMouse(start, true);
            Player.Run(1f, Step);
            // Lifted again with a 1 s hold, then dragged onto the other field. The refusal message
            // shows, and the field and its tile stay at `to`.
            Drag(start, Screen(other.transform.position));
            Assert.True(Shown("You can't build here."));
            Assert.Equal(to, field.TilePosition);
            Assert.Equal(1, GameDataManager.Mapdata[(int)to.y, (int)to.x]);
        }

        [Fact]
        public void TheOwnerTapsTheChristmasTreeToOpenTheSignEventsGiftBox()
        {
            Farm();
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // No sign event running: the tree does nothing.
            Tap(GameObject.Find("PlayScene").transform.Find("ChristmasTree").position);
            Player.Run(0.5f, Step);
            Assert.False(scenes.IsActivate("GiftBoxScene"));

            var signEvent = new JallaRio.ServiceClient.Models.SignEventData
            {
                Guid = "xmas", StartTime = GameDataManager.LoginServerTime.AddDays(-1), EndTime = GameDataManager.LoginServerTime.AddDays(1),
                FirstPoint = 5, NormalPoint = 2, Exp = 3, CompletionTimesPerDay = 2,
                GiftPackages = new System.Collections.Generic.List<JallaRio.ServiceClient.Models.GiftPackage>()
            };
            // Replaces the client's event list directly, without the server.
            GameDataManager.SignEvents = new System.Collections.Generic.List<JallaRio.ServiceClient.Models.SignEventData> {signEvent};
            Tap(GameObject.Find("PlayScene").transform.Find("ChristmasTree").position);
            TestGame.RunUntil(() => scenes.IsActivate("GiftBoxScene"), 10, "the gift box");
            // Same, not Equal: the gift box must receive this very object as its SignEventData
            // parameter.
            Assert.Same(signEvent, scenes.GetScene("GiftBoxScene").GetParam<JallaRio.ServiceClient.Models.SignEventData>("SignEventData"));
        }

        [Fact]
        public void FencesBoughtSideBySideJoinIntoOneRun()
        {
            // The prepare callback adds 70 exp before the farm loads. Tab 4 of the shop is where
            // building 38, the fence, is dropped from.
            Farm(null, d => GameDataManager.AddExp(70, 0));
            TestGame.Click(Scene("PlaySceneUi/BtnStore").gameObject);
            Player.Run(0.3f, Step);
            TestGame.Click(StoreController.Init.Tabs[4].gameObject);
            Player.Run(0.3f, Step);
            int money = GameDataManager.GameData.Money;
            Vector2 middle = FreeTile();
            // Three tiles in a row on x: left of middle, middle, right of middle. FreeTile
            // guarantees both neighbours are free.
            foreach (Vector2 tile in new[] {middle - Vector2.right, middle, middle + Vector2.right})
            {
                DropFromShop(38, tile);
                Player.Run(0.3f, Step);
            }
            // Three fences at 20 coins each take 60 coins.
            Assert.Equal(money - 3 * 20, GameDataManager.GameData.Money);
            Assert.Equal(3, GameDataManager.GameData.Fences.Count);
            FenceController fence = BuildingManager.GetBuildings(38).Single(b => b.TilePosition == middle).GetComponent<FenceController>();
            // The middle fence has two set flags in Conects and is not a corner, so its Middle
            // part shows and its Corner part is hidden.
            Assert.Equal(new[] {1, 1, 0, 0}, fence.FenceData.Conects);
            Assert.False(fence.FenceData.IsCorner);
            Assert.True(fence.transform.Find("MainPart/Middle").gameObject.activeSelf);
            Assert.False(fence.transform.Find("MainPart/Corner").gameObject.activeSelf);
            // The right end has only one neighbour, and it counts as a corner.
            Assert.True(BuildingManager.GetBuildings(38).Single(b => b.TilePosition == middle + Vector2.right).GetComponent<FenceController>().FenceData.IsCorner);
        }

        /// <summary>
        /// Levels the player up to the level, as earned exp does.
        /// </summary>
        private static void LevelUpTo(int level)
        {
            // Each pass adds exactly the exp still missing for the current level,
            // GetLevelExp(Level) - Exp. For example, 120 exp held against a 500 threshold adds
            // 380. It repeats until Level reaches the target.
            while (GameDataManager.MyGameData.Level < level)
            {
                GameDataManager.AddExp(ValuesManager.GetLevelExp(GameDataManager.MyGameData.Level) - GameDataManager.MyGameData.Exp);
            }
        }

        [Fact]
        public void TheWharfUnlocksAtItsLevelIsBuiltForCoinsAndConfirmedForExpThenItsShipComesIn()
        {
            // Level 16 is one short of the wharf's unlock. The 2000 coins cover its 1000 cost.
            Farm(null, d =>
            {
                LevelUpTo(16);
                GameDataManager.Income(CurrencyType.Money, 2000, IncomeReason.DebugCommand);
            });
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            Transform wharf = Scene("StaticBuildings/Wharfs/Wharf1");
            var ship = Scene("StaticBuildings/Ships/Ship1").GetComponent<Animator>();
            Tap(wharf.position);
            // At level 16 a tap only shows the lock tip and opens no offer.
            Assert.True(Shown("Shipping System will unlock on level 17"));
            Assert.False(scenes.IsActivate("UnlockNewModScene"));

            // Level 17 raises the build tip; a tap offers the wharf for its price.
            LevelUpTo(17);
            Assert.True(wharf.GetComponent<WharfController>().UiTip.activeSelf);
            Tap(wharf.position);
            TestGame.RunUntil(() => scenes.IsActivate("UnlockNewModScene"), 10, "the unlock offer");
            Assert.Equal("1000", ((UnlockNewModSceneController)scenes.GetScene("UnlockNewModScene")).Cost.text);
            int money = GameDataManager.MyGameData.Money;
            // The build time comes from the config entry with id 201, the wharf's Id in the save.
            // The expected completion time is the login server time plus that many seconds.
            float time = ConfigModel.BuildingConfigs[201].Time;
            DateTime built = GameDataManager.LoginServerTime.AddSeconds(time);
            TestGame.Click("UnlockNewModScene", "Panel/BtnUnlock");
            // Money drops by 1000 on unlock, and the wharf enters UnderConstruction with that
            // completion time. The construction model is shown and the pre-build model hidden.
            Assert.Equal(money - 1000, GameDataManager.MyGameData.Money);
            WharfData data = GameDataManager.MyGameData.WharfDatas.Single(w => w.Id == 201);
            Assert.Equal(WharfState.UnderConstruction, data.State);
            Assert.Equal(built, data.CTime);
            Assert.True(wharf.Find("matou/UnderConstruction").gameObject.activeSelf);
            Assert.False(wharf.Find("matou/BeforeConstruction").gameObject.activeSelf);

            // Built after its time; the tap that confirms it gives its exp once and calls the ship in.
            Assert.True(Player.RunUntil(() => data.State == WharfState.CompleteConstructionConfirm, time + 5, 1f), "the wharf built");
            int exp = GameDataManager.MyGameData.Exp;
            Tap(wharf.position);
            Player.Run(3f, Step);
            Assert.Equal(WharfState.Completed, data.State);
            // The confirming tap gives 50 exp, and the ship's animator starts its Coming_1 state.
            Assert.Equal(exp + 50, GameDataManager.MyGameData.Exp);
            Assert.True(wharf.Find("matou/Completed").gameObject.activeSelf);
            Assert.True(ship.GetCurrentAnimatorStateInfo(0).IsName("Coming_1"));
            // A second tap on the completed wharf must give no more exp.
            Tap(wharf.position);
            Player.Run(1f, Step);
            Assert.Equal(exp + 50, GameDataManager.MyGameData.Exp);
            TestGame.RunUntil(() => ship.GetCurrentAnimatorStateInfo(0).IsName("Idle_1"), 30, "the ship in port");
        }

        [Fact]
        public void AFriendVisitingCollectsSignPointsAtTheChristmasTreeOnceADayUpToTheDaysLimit()
        {
            string friend = null;
            Farm(null, d =>
            {
                // Runs before the farm loads: it creates the friend's player, links the friend to
                // this player, and adds a current sign event. The server state is changed under
                // its SyncRoot lock and saved, and the sign event uses the server-side type
                // through the ServerSide alias.
                friend = TestGame.NewPlayer("friend-device");
                lock (TestGame.Server.State.SyncRoot)
                {
                    TestGame.Server.State.FindPlayer(GameDataManager.MyPlayerData.Guid).Friends.Add(friend);
                    TestGame.Server.State.SignEvents.Add(new ServerSide::JallaRio.ServiceClient.Models.SignEventData
                    {
                        Guid = "xmas", StartTime = DateTime.UtcNow.AddDays(-10), EndTime = DateTime.UtcNow.AddDays(10),
                        FirstPoint = 5, NormalPoint = 2, Exp = 1, CompletionTimesPerDay = 2
                    });
                    TestGame.Server.State.Save();
                }
            });
            int points = GameDataManager.MyGameData.SignPoint;
            // The sign points button shows "X" followed by the count.
            Assert.Equal("X" + points, Scene("PlaySceneUi/OwnerUi/BtnSignPoints/Amount").GetComponent<Text>().text);
            // The friend's farm on the server, as its owner saved it.
            var farm = Newtonsoft.Json.JsonConvert.DeserializeObject<GameData>(Newtonsoft.Json.JsonConvert.SerializeObject(GameDataManager.MyGameData));
            farm.DataId = friend;
            JallaRio.ServiceClient.OperationResult uploaded = null;
            JallaRio.ServiceClient.Gateway.UploadMapData(farm, r => uploaded = r);
            TestGame.RunUntil(() => uploaded != null, 20, "the upload");
            lock (TestGame.Server.State.SyncRoot)
            {
                // The map stored under the player's own Guid is copied to the friend's key, so the
                // visit loads it as the friend's farm.
                TestGame.Server.State.Blobs["maps/" + friend] = TestGame.Server.State.Blobs["maps/" + GameDataManager.MyPlayerData.Guid];
            }
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            scenes.NavigateTo("VisitorScene", new System.Collections.Generic.Dictionary<string, object> {{"VisitID", friend}, {"VisitName", "Friend"}});
            TestGame.RunUntil(() => scenes.IsActivate("VisitorScene"), 20, "the visitor scene");
            // The visitor scene closes once the friend's farm is open in visitor mode.
            TestGame.RunUntil(() => !scenes.IsActivate("VisitorScene") && TestGame.FarmOpen() && GameDataManager.VisitorMode, 30, "the friend's farm");
            Player.Run(0.5f, Step);
            Transform badge = Scene("PlaySceneUi/VisitUi/FollowUi");
            // 0 of the day's 2 sign-ins are made. The first-visit tag and the tree marker are
            // shown.
            Assert.Equal("0/2", badge.Find("ProgressText").GetComponent<Text>().text);
            Assert.True(badge.Find("FirstTag").gameObject.activeSelf);
            Assert.True(badge.Find("Marker").gameObject.activeSelf);
            Vector3 tree = GameObject.Find("PlayScene").transform.Find("ChristmasTree").position;
            var mine = GameDataManager.MyGameData;
            // The marker stays over the tree as the camera moves.
            var marker = (RectTransform)badge.Find("Marker");
            Vector2 at = marker.anchoredPosition;
            Vector3 screen = Camera.main.WorldToScreenPoint(tree);
            Drag(new Vector3(600, 300), new Vector3(500, 360));
            Player.Frame(Step);
            Vector3 moved = Camera.main.WorldToScreenPoint(tree) - screen;
            // Checks the camera really moved, so the marker comparison below is not trivially
            // true.
            Assert.NotEqual(0f, moved.x);
            // The marker's anchored position must move by the tree's screen movement times 1.05,
            // within one decimal place.
            Assert.Equal(at.x + moved.x * 1.05f, marker.anchoredPosition.x, 1);
            Assert.Equal(at.y + moved.y * 1.05f, marker.anchoredPosition.y, 1);

            // Today's sign-ins already made at other farms: the day's limit is reached.
            mine.Sign["elsewhere"] = mine.Sign["and-there"] = GameDataManager.LoginServerTime;
            Tap(tree);
            Assert.True(Shown("You signed in 2 times, come back tomorrow."));
            Assert.Equal(points, mine.SignPoint);

            // The first sign-in at this farm gives the first points and the exp.
            mine.Sign.Remove("elsewhere");
            mine.Sign.Remove("and-there");
            int exp = mine.Exp;
            Tap(tree);
            // With those entries gone, the first sign-in here gives FirstPoint (5) and Exp (1).
            // The badge shows 1/2, and the first-visit tag is hidden.
            Assert.Equal(points + 5, mine.SignPoint);
            Assert.Equal(exp + 1, mine.Exp);
            Assert.Equal("1/2", badge.Find("ProgressText").GetComponent<Text>().text);
            Assert.False(badge.Find("FirstTag").gameObject.activeSelf);
            // A second tap at the same farm on the same day gives nothing and shows the
            // visit-others tip.
            Tap(tree);
            Assert.True(Shown("Try visiting other friends!"));
            Assert.Equal(points + 5, mine.SignPoint);

            // Once a day at each farm: the next day gives the usual points.
            mine.Sign[friend] = GameDataManager.LoginServerTime.AddDays(-1);
            Tap(tree);
            Assert.Equal(points + 7, mine.SignPoint);
        }

        [Fact]
        public void TheRingsRotateButtonTurnsALiftedBuildingWhichIsSavedTurned()
        {
            Farm();
            BuildingProperty field = BuildingManager.GetBuildings(0)[0];
            Vector3 start = Screen(field.transform.position);
            Input.SetMouse(start, true);
            // A 1 s hold lifts the field before it is dragged to a free tile.
            Player.Run(1f, Step);
            Vector2 to = FreeTile();
            Drag(start, Screen(TileHelper.TileToPosition(to, new Point(1, 1), false, 0)));
            Button rotate = SectorMenuController.Instance.RotationButton;
            Assert.True(rotate.enabled);
            // The expected angle after two presses of the rotate button, wrapped into 0 to 359.
            // For example, 90 gives 270 and 270 gives 90.
            int turned = (field.RotationY + 180) % 360;
            TestGame.Click(rotate.gameObject);
            TestGame.Click(rotate.gameObject);
            Assert.Equal(turned, field.RotationY);
            Assert.Equal(turned, field.transform.eulerAngles.y, 1);
            // A tap beside it fastens it there.
            Tap(TileHelper.TileToPosition(to + new Vector2(3, 0), new Point(1, 1), false, 0));
            Assert.False(field.Moving);
            // The turned angle is saved in the building's Ro entry once it is fastened.
            Assert.Equal(turned, GameDataManager.GameData.Buildings.Single(b => b.Gid == field.BGid).Ro);
        }

        [Fact]
        public void ADecorationsToolSweptOverItStoresItOffTheMap()
        {
            Farm(null, d => GameDataManager.AddExp(70, 0));
            TestGame.Click(Scene("PlaySceneUi/BtnStore").gameObject);
            Player.Run(0.3f, Step);
            TestGame.Click(StoreController.Init.Tabs[4].gameObject);
            Player.Run(0.3f, Step);
            Vector2 tile = FreeTile();
            // Buys one fence, as in the fence test, so it is the only building with Id 38.
            DropFromShop(38, tile);
            Player.Run(0.5f, Step);
            BuildingProperty fence = BuildingManager.GetBuildings(38).Single();

            // A tap shows the decoration's tool; swept over the fence, it takes it off the map.
            Tap(fence.transform.position);
            Player.Run(0.3f, Step);
            // The first active sector icon is the tool shown for the decoration. It must have Id
            // 2.
            SectorButtonController tool = SectorMenuController.Instance.Icons.First(i => i.gameObject.activeSelf);
            Assert.Equal(2, tool.Id);
            // Pointer down, drag and up are sent straight to the tool through ExecuteEvents. The
            // drag and the release use the fence's screen point.
            var e = new PointerEventData(EventSystem.current) {position = tool.transform.position};
            ExecuteEvents.Execute(tool.gameObject, e, ExecuteEvents.pointerDownHandler);
            e.position = Screen(fence.transform.position);
            ExecuteEvents.Execute(tool.gameObject, e, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(tool.gameObject, e, ExecuteEvents.pointerUpHandler);
            Player.Run(0.5f, Step);
            // A destroyed Unity object converts to false, so this checks that the fence object is
            // gone.
            Assert.False(fence);
            Assert.DoesNotContain(GameDataManager.GameData.Buildings, b => b.Id == 38);
            Assert.Equal(-1, GameDataManager.Mapdata[(int)tile.y, (int)tile.x]);
            // The fence leaves the saved buildings and frees its tile. It lands in decoration
            // storage with a count of 1.
            Assert.Equal(1, GameDataManager.GameData.DecorationStorage.Single(d => d.ID == 38).StorageCount);
        }

        private static void Touch(params Vector2[] points)
        {
            // Each point becomes a Moved touch whose fingerId is its index, so successive calls
            // keep the same fingers. Each call runs one frame.
            Input.SetTouches(points.Select((p, i) => new Touch {fingerId = i, position = p, phase = TouchPhase.Moved}).ToArray());
            Player.Frame(Step);
        }
    }
}
