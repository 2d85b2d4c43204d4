using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Manager;
using JallaRio.Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The farm's production, from the open farm: the player's taps come in through Input and
    /// EasyTouch to TouchController, the ring menu's icons are dragged over the farm.
    /// </summary>
    public class ProductionTests : IDisposable
    {
        public void Dispose()
        {
            Input.Reset();
            TestGame.StopServer();
        }

        /// <summary>
        /// The farm open for a returning player past the tutorial: the first start saves the
        /// finished tutorial, the second loads that save.
        /// </summary>
        private static void OpenFarm(Action<GameData> prepare = null)
        {
            TestGame.ReturningFarm(prepare);
            Player.Run(0.2f);
        }

        /// <summary>A finger taps the screen over a world point.</summary>
        private static void Tap(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Input.SetMouse(screen, true);
            Player.Frame(1f / 30f);
            Input.SetMouse(screen, false);
            Player.Frame(1f / 30f);
            Player.Frame(1f / 30f);
        }

        /// <summary>The ring menu's shown icon for goods or tool id.</summary>
        private static SectorButtonController Icon(int id)
        {
            return SectorMenuController.Instance.Icons.First(i => i.gameObject.activeSelf && i.Id == id);
        }

        /// <summary>A finger presses a ring icon and drags it over the world points, then lifts.</summary>
        private static void Drag(SectorButtonController icon, params Vector3[] over)
        {
            TestGame.DragIcon(icon, over);
        }

        private static List<FieldController> Fields()
        {
            return BuildingManager.BuildingDict.Values.Select(b => b.GetComponent<FieldController>()).Where(f => f != null).ToList();
        }

        [Fact]
        public void CropsAreHarvestedWithTheSickleIntoTheSiloThenSownAndGrow()
        {
            OpenFarm();
            List<FieldController> fields = Fields();
            Vector3[] at = fields.Select(f => f.transform.position).ToArray();
            // The new farm's wheat has long been ripe.
            Assert.All(fields, f => Assert.Equal(3, f.State));
            int wheat = GameDataManager.GameData.GoodsStock[0];
            int exp = TestGame.TotalExp();

            // The sickle swept over the three fields: two wheat each, one exp each.
            Tap(at[0]);
            Drag(Icon(1), at);
            Assert.Equal(wheat + 6, GameDataManager.GameData.GoodsStock[0]);
            Assert.Equal(exp + 3, TestGame.TotalExp());
            Assert.Empty(GameDataManager.GameData.Crops);
            // The exp flies to the HUD, which then shows it.
            Player.Run(2f);
            Assert.Equal(GameDataManager.GameData.Exp.ToString(), HudText("PlaySceneUi/OwnerUi/Top/ExpUi/text_Exp").Split('/')[0]);

            // Once the harvest is over, a seed of wheat swept over each field.
            Tap(at[0]);
            Drag(Icon(0), at);
            Assert.Equal(wheat + 3, GameDataManager.GameData.GoodsStock[0]);
            Assert.Equal(3, GameDataManager.GameData.Crops.Count);
            Assert.All(fields, f => Assert.Equal(1, f.State));
            // Wheat takes two minutes: half grown after one, ripe after two.
            Player.Run(61f, 0.5f);
            Assert.All(fields, f => Assert.Equal(2, f.State));
            Player.Run(60f, 0.5f);
            Assert.All(fields, f => Assert.Equal(3, f.State));
        }

        [Fact]
        public void AMissingSeedIsBoughtWithDiamondsAGrowingCropIsSpedUpAndAFullSiloRefusesTheHarvest()
        {
            OpenFarm();
            List<FieldController> fields = Fields();
            Vector3[] at = fields.Select(f => f.transform.position).ToArray();
            Tap(at[0]);
            Drag(Icon(1), at);
            Player.Run(2f);

            // One seed of corn sows one field; with none left the next field swept opens the
            // shop for one seed.
            GameDataManager.ChangeInventory(1, 1 - GameDataManager.GameData.GoodsStock[1]);
            Tap(at[0]);
            Drag(Icon(1), at);
            Assert.Equal(new[] {1, 0, 0}, fields.Select(f => f.State));
            int diamonds = GameDataManager.GameData.Diamond;
            Tap(at[1]);
            Drag(Icon(1), at[1]);
            var buy = Popup<BuySthSceneController>("BuySomethingScene");
            TestGame.Click(buy.BtnOk.gameObject);
            Player.Run(0.5f);
            Assert.Equal(1, fields[1].State);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[1]);
            Assert.Equal(diamonds - 1, GameDataManager.GameData.Diamond);

            // A growing field shows its timer; the speed-up asks once, then spends a diamond.
            Tap(at[0]);
            TestGame.Click(Ring("Bar/SpeedUpButton"));
            Assert.Equal(1, fields[0].State);
            Assert.Contains("Tap again to confirm", Tips());
            TestGame.Click(Ring("Bar/SpeedUpButton"));
            Assert.Equal(3, fields[0].State);
            Assert.Equal(diamonds - 2, GameDataManager.GameData.Diamond);

            // A full silo: the sickle takes nothing and says so.
            GameDataManager.ChangeInventory(0, GameDataManager.GetAvailableCapacity(0));
            int corn = GameDataManager.GameData.GoodsStock[1];
            Tap(at[0]);
            Drag(Icon(1), at[0]);
            Assert.Equal(3, fields[0].State);
            Assert.Equal(corn, GameDataManager.GameData.GoodsStock[1]);
            Assert.Contains("You need upgrade your silo.", Tips());
        }

        [Fact]
        public void ALevelUpGivesItsGiftsAndShowsTheLevelUpScreenACoinShortageOffersTheStoreAndATamperedValueIsCaught()
        {
            OpenFarm();
            int soybean = GameDataManager.GameData.GoodsStock[2];
            // The exp of levels 1 and 2 reach level 3, which brings three soybeans.
            GameDataManager.AddExp(ValuesManager.GetLevelExp(1) + ValuesManager.GetLevelExp(2));
            Assert.Equal(3, GameDataManager.GameData.Level);
            Assert.Equal(0, GameDataManager.GameData.Exp);
            Assert.Equal(soybean + 3, GameDataManager.GameData.GoodsStock[2]);
            Assert.Equal(3, PlayerPrefs.GetInt("Level"));
            var up = Popup<LevelUpController>("LevelUpScene");
            Assert.Equal("3", up.Text_Level.text);
            Assert.Equal("3", HudText("PlaySceneUi/OwnerUi/Top/ExpUi/text_Level"));
            TestGame.Click("LevelUpScene", "Bg/BtnClose");

            // Paying more coins than the player has spends nothing and offers the store.
            int money = GameDataManager.GameData.Money;
            Assert.False(GameDataManager.Consume(CurrencyType.Money, money + 50, ExchangeType.BuyBuilding));
            Assert.Equal(money, GameDataManager.GameData.Money);
            var buy = Popup<BuySthSceneController>("BuySomethingScene");
            Assert.Equal("Need More Coins", buy.Title.text);
            Assert.True(buy.BtnGoStore.gameObject.activeSelf);
            Assert.False(buy.BtnOk.gameObject.activeSelf);
            TestGame.Click("BuySomethingScene", "Bg/BtnClose");
            TestGame.RunUntil(() => !JallaRio.Framework.Game.Current.SceneManager.IsActivate("BuySomethingScene"), 10, "the prompt to close");

            // Coins changed behind the ledger's back: the next income finds the hash wrong.
            GameDataManager.GameData.Money += 1000;
            GameDataManager.Income(CurrencyType.Money, 10, IncomeReason.Gift);
            Assert.Equal(0, GameDataManager.GameData.Money);
            Assert.True(GameDataManager.GameData.Cheating);
            Assert.Equal("Caught You", Dialog());
        }

        [Fact]
        public void TheSiloIsUpgradedWithItsMaterialsBoughtWithDiamondsAndHolds25More()
        {
            OpenFarm();
            int capacity = ValuesManager.GetCapacity(true);
            int diamonds = GameDataManager.GameData.Diamond;
            Tap(GameObject.Find("PlayScene").transform.Find("StaticBuildings/building_31").position + Vector3.up * 4);
            var storage = Popup<StorageSceneController>("StorageScene");
            Assert.Equal(capacity.ToString(), storage.Capacity.text);
            Assert.Equal((capacity + 25).ToString(), storage.CapacityNextLevel.text);

            // Level 1 takes one plank, bolt and adhesive, none in the barn: buy them (5 diamonds each).
            TestGame.Click(storage.transform.Find("Bg/Upgrade/BtnUpgrade").gameObject);
            var buy = Popup<BuySthSceneController>("BuySomethingScene");
            Assert.Equal("15", buy.Price.text);
            TestGame.Click(buy.BtnOk.gameObject);
            Player.Run(0.2f);
            Assert.Equal(1, GameDataManager.GameData.SiloLevel);
            Assert.Equal(capacity + 25, ValuesManager.GetCapacity(true));
            Assert.Equal(diamonds - 15, GameDataManager.GameData.Diamond);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[114]);
            Assert.Equal((capacity + 25).ToString(), storage.Capacity.text);
            // Level 2 takes two of each.
            Assert.Equal(new[] {"/2", "/2", "/2"}, storage.UpgradeContent.Cast<Transform>().Select(t => t.GetComponent<GoodsItem>().Amount1.text));
        }

        [Fact]
        public void ABarrierIsClearedWithItsToolAndALockedBlockIsReclaimedFromLevel8()
        {
            OpenFarm();
            var barrier = GameObject.Find("BarrierParent").GetComponentsInChildren<BarrierController>().First();
            int tool = barrier.FellGoodsID;
            GameDataManager.ChangeInventory(tool, 1);
            int exp = TestGame.TotalExp();
            LookAt(barrier.transform.position);
            Tap(barrier.transform.position + Vector3.up);
            Drag(Icon(tool), barrier.transform.position + Vector3.up);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[tool]);
            Assert.True(GameDataManager.GameData.StaticBarrierList[barrier.Index]);
            Assert.Equal(exp + ConfigModel.GoodsConfigs[tool].Exp, TestGame.TotalExp());
            Player.Run(3f);
            Assert.True(barrier == null);

            // A block stays locked below level 8; from level 8 its tools reclaim it.
            var block = GameObject.Find("BlockParent").GetComponentsInChildren<BlockController>().First();
            LookAt(block.transform.position);
            Tap(block.transform.position + Vector3.up);
            Assert.Contains("Block Unlock on Level 8", Tips());
            GameDataManager.AddExp(Enumerable.Range(1, 7).Sum(l => ValuesManager.GetLevelExp(l)));
            Player.Run(1f);
            int amount = ValuesManager.GetReclaimToolsAmount();
            foreach (int t in ConfigModel.OtherConfig.ExpandMaterial)
            {
                GameDataManager.ChangeInventory(t, amount);
            }
            LookAt(block.transform.position);
            Tap(block.transform.position + Vector3.up);
            var reclaim = Popup<ReclaimBlockSceneController>("ReclaimBlockScene");
            TestGame.Click(reclaim.transform.Find("Bg/BtnOk").gameObject);
            Player.Run(0.5f);
            Assert.True(GameDataManager.GameData.NewBlockList[block.Index]);
            Assert.All(ConfigModel.OtherConfig.ExpandMaterial, t => Assert.Equal(0, GameDataManager.GameData.GoodsStock[t]));
            Assert.True(block == null);
        }

        [Fact]
        public void AChickBoughtOntoItsCoopIsFedLaysAnEggAfterItsTimeAndTheEggIsCollectedIntoTheBarn()
        {
            OpenFarm(gd => gd.Buildings.Add(new BuildingData {Id = 1, Gid = GuidHelper.New, TPos = FreeTile(3)}));
            BuildingProperty coop = BuildingManager.GetBuildings(1)[0];
            Vector3 at = coop.transform.position;
            LookAt(at);
            int money = GameDataManager.GameData.Money;

            // The empty coop opens the shop at its animal; the chick's icon is dropped onto it.
            Tap(at);
            Assert.True(StoreController.IsExpand);
            var icon = GameObject.Find("PlayScene").GetComponentsInChildren<AnimalIconController>(true).First(i => i.AnimalID == 0);
            Vector2 screen = Camera.main.WorldToScreenPoint(at);
            icon.OnPointerDown(new PointerEventData(EventSystem.current) {position = icon.transform.position});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = screen});
            icon.OnPointerUp(new PointerEventData(EventSystem.current) {position = screen});
            Assert.Equal(money - ConfigModel.LivestockConfigs[0].Fee1, GameDataManager.GameData.Money);
            AnimalData chick = GameDataManager.GameData.Animals.Single();
            Assert.Equal(coop.BGid, chick.BGid);
            Assert.Equal(AnimalState.Hunger, chick.State);
            Player.Run(3f);
            var animal = coop.transform.Find("AnimalContent").GetComponentInChildren<AnimalController>();

            // Its feed swept over it: one eaten, and it is full.
            GameDataManager.ChangeInventory(26, 1);
            Tap(at);
            Drag(Icon(26, ButtonType.Goods), animal.transform.position);
            Assert.Equal(AnimalState.Full, chick.State);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[26]);

            // Twenty minutes later it has laid; the basket swept over it takes the egg to the barn.
            Player.Run(20 * 60f, 1f);
            Assert.Equal(AnimalState.Product, chick.State);
            int exp = TestGame.TotalExp();
            Tap(at);
            Drag(Icon(26, ButtonType.Tools), animal.transform.position);
            Assert.Equal(1, GameDataManager.GameData.GoodsStock[21]);
            Assert.Equal(AnimalState.Hunger, chick.State);
            Assert.Equal(exp + ConfigModel.GoodsConfigs[21].Exp, TestGame.TotalExp());
        }

        [Fact]
        public void AFullCoopRefusesAChickTheSixthChickCostsTheSecondFeeAndOnlyAPenTakesOne()
        {
            string full = GuidHelper.New, empty = GuidHelper.New;
            OpenFarm(gd =>
            {
                gd.Buildings.Add(new BuildingData {Id = 1, Gid = full, TPos = FreeTile(3)});
                gd.Buildings.Add(new BuildingData {Id = 1, Gid = empty, TPos = FreeTile(3) + new Vector2(6, 0)});
                for (int i = 0; i < 5; i++)
                {
                    gd.Animals.Add(new AnimalData {Id = 0, BGid = full, State = AnimalState.Hunger, WPos = new Vector3(i - 2, 0, 0)});
                }
            });
            GameDataManager.Income(CurrencyType.Money, 1000, IncomeReason.Gift);
            Player.Run(3f);
            int money = GameDataManager.GameData.Money;
            // Five chicks fill a coop.
            DropChick(BuildingManager.BuildingDict[full].transform.position);
            Assert.Contains("This pen is full of animals.", Tips());
            Assert.Equal(money, GameDataManager.GameData.Money);
            // The sixth goes to the other coop, at the second price.
            DropChick(BuildingManager.BuildingDict[empty].transform.position);
            Assert.Equal(money - ConfigModel.LivestockConfigs[0].Fee2, GameDataManager.GameData.Money);
            Assert.Equal(6, GameDataManager.GameData.Animals.Count);
            Assert.Equal(empty, GameDataManager.GameData.Animals.Last().BGid);
            // A field is no place for a chick.
            DropChick(Fields()[0].transform.position);
            Assert.Contains("Please put the animal in the right place.", Tips());
            Assert.Equal(6, GameDataManager.GameData.Animals.Count);
        }

        /// <summary>The shop's chick dragged out of the shop and dropped on a world point.</summary>
        private static void DropChick(Vector3 world)
        {
            LookAt(world);
            TouchController.Init.OpenStore(1, 0);
            Player.Run(0.5f);
            var icon = GameObject.Find("PlayScene").GetComponentsInChildren<AnimalIconController>(true).First(i => i.AnimalID == 0);
            Vector2 screen = Camera.main.WorldToScreenPoint(world);
            icon.OnPointerDown(new PointerEventData(EventSystem.current) {position = icon.transform.position});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = screen});
            icon.OnPointerUp(new PointerEventData(EventSystem.current) {position = screen});
            Player.Frame(1f / 30f);
        }

        [Fact]
        public void ADeadTreeIsTaggedForAFriendsHelpAndClearingItWithdrawsTheRequest()
        {
            string gid = GuidHelper.New;
            OpenFarm(gd =>
            {
                gd.Buildings.Add(new BuildingData {Id = 6, Gid = gid, TPos = FreeTile(1)});
                gd.FruitTrees.Add(new FruitData {Id = 13, BGid = gid, State = 5, HavestTimes = 3, FruitCounts = new List<int> {0, 0, 0}});
            });
            var tree = BuildingManager.BuildingDict[gid].GetComponent<FruitTreeController>();
            LookAt(tree.transform.position);
            // The help tool swept over the dead tree asks the player's friends for help.
            Tap(tree.transform.position);
            Drag(Icon(3, ButtonType.Tools), tree.transform.position);
            TestGame.RunUntil(() => tree.NeedHelp, 10, "the help request");
            Assert.Equal(new[] {gid}, HelpRequests());

            // Cleared with its axe instead: the request is withdrawn first.
            GameDataManager.ChangeInventory(109, 1);
            Tap(tree.transform.position);
            Drag(Icon(109, ButtonType.Goods), tree.transform.position);
            TestGame.RunUntil(() => GameDataManager.GameData.FruitTrees.Count == 0, 10, "the tree cleared");
            Assert.Empty(HelpRequests());
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[109]);
        }

        /// <summary>The trees the player asks help for, as the server holds them.</summary>
        private static string[] HelpRequests()
        {
            lock (TestGame.Server.State.SyncRoot)
            {
                return TestGame.Server.State.Players.Values.Single().HelpItems.Select(h => h.Guid).ToArray();
            }
        }

        [Fact]
        public void AFeedMillCatchesUpOnItsQueueMakesWhatIsDraggedOntoItExpandsItsSlotsAndItsFeedIsCollected()
        {
            string gid = GuidHelper.New;
            OpenFarm(gd =>
            {
                gd.Buildings.Add(new BuildingData {Id = 14, Gid = gid, TPos = FreeTile(3)});
                // Two chicken feeds (five minutes each) queued eight minutes before the farm opens.
                var queue = FactoryData.New(gid);
                queue.PIDs.AddRange(new[] {26, 26});
                queue.STime = GameDataManager.LoginServerTime.AddMinutes(-8);
                gd.Factories[gid] = queue;
            });
            FactoryData data = GameDataManager.GameData.Factories[gid];
            var mill = BuildingManager.BuildingDict[gid].GetComponent<ProducingListController>();
            Vector3 at = mill.transform.position;
            LookAt(at);
            // The first was made while the player was away; its icon waits over the mill.
            Assert.Equal(new[] {26}, data.CIDs);
            Assert.Equal(new[] {26}, data.PIDs);
            int feed = GameDataManager.GameData.GoodsStock[26];
            int exp = TestGame.TotalExp();
            TestGame.Click(mill.ProductCompletedList[0].gameObject);
            Player.Run(3f);
            Assert.Equal(feed + 3, GameDataManager.GameData.GoodsStock[26]);
            Assert.Equal(exp + ConfigModel.GoodsConfigs[26].Exp, TestGame.TotalExp());
            Assert.Empty(data.CIDs);
            Assert.Empty(GameObject.Find("PlayScene").GetComponentsInChildren<ProductUIFollowController>());

            // Chicken feed dragged onto the mill takes two wheat and a corn and fills the second slot.
            GameDataManager.ChangeInventory(0, 2 - GameDataManager.GameData.GoodsStock[0]);
            GameDataManager.ChangeInventory(1, 1 - GameDataManager.GameData.GoodsStock[1]);
            Tap(at);
            Drag(Icon(26, ButtonType.Formula), at);
            Assert.Equal(new[] {26, 26}, data.PIDs);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[0]);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[1]);
            // Both slots busy: a third asks for more slots; two taps on expand buy one for 5 diamonds.
            Drag(Icon(26, ButtonType.Formula), at);
            Assert.Contains("You need more slots, try expand them by diamonds.", Tips());
            int diamonds = GameDataManager.GameData.Diamond;
            TestGame.Click(Ring("ListBoundPanel/ExpandFactory"));
            TestGame.Click(Ring("ListBoundPanel/ExpandFactory"));
            Assert.Equal(3, data.MaxSlots);
            Assert.Equal(diamonds - 5, GameDataManager.GameData.Diamond);
            // Now the missing wheat and corn are bought with diamonds.
            Drag(Icon(26, ButtonType.Formula), at);
            TestGame.Click(Popup<BuySthSceneController>("BuySomethingScene").BtnOk.gameObject);
            Player.Run(0.5f);
            Assert.Equal(new[] {26, 26, 26}, data.PIDs);

            // Two minutes on, the one started before the player left is done.
            Player.Run(125f, 1f);
            Assert.Equal(new[] {26}, data.CIDs);
            Assert.Equal(2, data.PIDs.Count);
            Assert.Single(mill.ProductCompletedList);
        }

        [Fact]
        public void ABoughtFeedMillIsASiteThatCountsDownIsSpedUpWithDiamondsAndIsCollectedForItsExp()
        {
            OpenFarm();
            Vector2 tile = FreeTile(3);
            int money = GameDataManager.GameData.Money;
            BuildingProperty mill = Buy(2, 14, tile);
            Assert.Equal(money - ValuesManager.GetBuildingPrice(14, 0), GameDataManager.GameData.Money);
            CreatingBuldingData site = GameDataManager.GameData.CreatingBuildings.Single();
            Assert.Equal(mill.BGid, site.BGid);
            Assert.Equal(120, (site.CTime - site.STime).TotalSeconds, 3);

            // A tap on the site shows its countdown; the speed-up asks once, then spends diamonds.
            Player.Run(30f, 0.5f);
            Vector3 at = mill.transform.position;
            Tap(at);
            Assert.True(SectorMenuController.Instance.Bar.activeSelf);
            int diamonds = GameDataManager.GameData.Diamond;
            int price = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.BuildingInShop);
            TestGame.Click(Ring("Bar/SpeedUpButton"));
            Assert.Contains("Tap again to confirm", Tips());
            TestGame.Click(Ring("Bar/SpeedUpButton"));
            Player.Run(0.5f);
            Assert.Equal(diamonds - price, GameDataManager.GameData.Diamond);
            Assert.True(mill.GetComponent<ConstructionController>().IsComplete());

            // The finished site tapped: the mill stands and its exp is earned.
            int exp = TestGame.TotalExp();
            Tap(at);
            Player.Run(3f);
            Assert.Null(mill.GetComponent<ConstructionController>());
            Assert.Empty(GameDataManager.GameData.CreatingBuildings);
            Assert.True(mill.transform.Find("Models").gameObject.activeSelf);
            Assert.Equal(exp + ConfigModel.BuildingConfigs[14].Exp, TestGame.TotalExp());
        }

        [Fact]
        public void AnAppleTreeFromTheShopGrowsIsPickedThreeTimesAndTheDeadTreeIsClearedWithTheAxe()
        {
            OpenFarm();
            GameDataManager.AddExp(Enumerable.Range(1, 3).Sum(l => ValuesManager.GetLevelExp(l)));
            Player.Run(1f);
            int exp = TestGame.TotalExp();
            BuildingProperty tree = Buy(3, 6, FreeTile(1));
            var apple = tree.GetComponent<FruitTreeController>();
            FruitData data = GameDataManager.GameData.FruitTrees.Single();
            // Planted at once, for its exp.
            Assert.Equal(1, apple.State);
            Assert.Empty(GameDataManager.GameData.CreatingBuildings);
            Player.Run(3f);
            Assert.Equal(exp + ConfigModel.BuildingConfigs[6].Exp, TestGame.TotalExp());

            // An hour to ripen: a quarter, half and all of it.
            Player.Run(15 * 60f + 1, 1f);
            Assert.Equal(2, apple.State);
            Player.Run(45 * 60f, 1f);
            Assert.Equal(4, apple.State);
            // Two apples, then two, then three, each picked by sweeping the basket over them.
            int[] yield = {2, 2, 3};
            for (int pick = 0; pick < 3; pick++)
            {
                int apples = GameDataManager.GameData.GoodsStock[13];
                Tap(tree.transform.position);
                Drag(Icon(13, ButtonType.Tools), apple.Fruits.Where(f => f.activeSelf).Select(f => f.transform.position).ToArray());
                Assert.Equal(apples + yield[pick], GameDataManager.GameData.GoodsStock[13]);
                Assert.Equal(pick + 1, data.HavestTimes);
                if (pick < 2)
                {
                    // It grows again from half way, or at once for diamonds.
                    Assert.Equal(2, apple.State);
                    int diamonds = GameDataManager.GameData.Diamond;
                    Tap(tree.transform.position);
                    int price = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.Product);
                    TestGame.Click(Ring("Bar/SpeedUpButton"));
                    TestGame.Click(Ring("Bar/SpeedUpButton"));
                    Player.Run(3f);
                    Assert.Equal(4, apple.State);
                    Assert.Equal(diamonds - price, GameDataManager.GameData.Diamond);
                }
            }
            Assert.Equal(5, apple.State);

            // The dead tree: its axe swept over it clears it, for the axe's exp.
            GameDataManager.ChangeInventory(109, 1);
            exp = TestGame.TotalExp();
            Tap(tree.transform.position);
            Drag(Icon(109, ButtonType.Goods), tree.transform.position);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[109]);
            Assert.Equal(exp + ConfigModel.GoodsConfigs[109].Exp, TestGame.TotalExp());
            Assert.Empty(GameDataManager.GameData.FruitTrees);
            Assert.DoesNotContain(GameDataManager.GameData.Buildings, b => b.Id == 6);
            Player.Run(3f);
            Assert.True(tree == null);
        }

        [Fact]
        public void TheMineIsUnlockedAtLevel10BuiltBlastedWithDynamiteAndItsFindsCollected()
        {
            OpenFarm();
            var mine = GameObject.Find("PlayScene").GetComponentInChildren<MineController>();
            Vector3 at = mine.transform.position;
            LookAt(at);
            Tap(at);
            Assert.Contains("Mine Unlock on Level 10", Tips());
            GameDataManager.AddExp(Enumerable.Range(1, 9).Sum(l => ValuesManager.GetLevelExp(l)));
            GameDataManager.Income(CurrencyType.Money, 2000, IncomeReason.Gift);
            Player.Run(3f);
            Popup<LevelUpController>("LevelUpScene");
            TestGame.Click("LevelUpScene", "Bg/BtnClose");
            Player.Run(0.5f);

            // Unlocked for its price, it is built in an hour, or at once for diamonds.
            int money = GameDataManager.GameData.Money;
            Tap(at);
            var unlock = Popup<UnlockNewModSceneController>("UnlockNewModScene");
            Assert.Equal("2000", unlock.Cost.text);
            TestGame.Click(unlock.transform.Find("Panel/BtnUnlock").gameObject);
            Assert.Equal(money - 2000, GameDataManager.GameData.Money);
            Assert.Equal(MineState.UnderConstruction, GameDataManager.GameData.MineralsData.State);
            Player.Run(1f);
            Tap(at);
            TestGame.Click(Ring("Bar/SpeedUpButton"));
            TestGame.Click(Ring("Bar/SpeedUpButton"));
            Player.Run(0.5f);
            Assert.Equal(MineState.Idle, mine.State);
            Assert.True(GameDataManager.GameData.HasOpenMine);

            // Dynamite swept over it blasts for four seconds and turns up two finds.
            GameDataManager.ChangeInventory(112, 1);
            Tap(at);
            Drag(Icon(112, ButtonType.Goods), at);
            Assert.Equal(0, GameDataManager.GameData.GoodsStock[112]);
            Assert.Equal(MineState.Mining, mine.State);
            Player.Run(4.5f);
            List<int> finds = GameDataManager.GameData.MineralsData.GoodsIds.ToList();
            Assert.Equal(2, finds.Count);
            Assert.Equal(2, mine.ProductCompletedList.Count);

            // Each find's icon tapped: a diamond for id 0, else the ore into the barn.
            int diamonds = GameDataManager.GameData.Diamond;
            var ores = finds.Where(id => id != 0).Distinct().ToDictionary(id => id, id => GameDataManager.GameData.GoodsStock[id]);
            for (int i = 0; i < 2; i++)
            {
                TestGame.Click(mine.ProductCompletedList[0].gameObject);
                Player.Run(3f);
            }
            Assert.Empty(GameDataManager.GameData.MineralsData.GoodsIds);
            Assert.Equal(diamonds + finds.Count(id => id == 0), GameDataManager.GameData.Diamond);
            Assert.All(ores, o => Assert.Equal(o.Value + finds.Count(id => id == o.Key), GameDataManager.GameData.GoodsStock[o.Key]));
        }

        [Fact]
        public void ChestsAppearOnTheMapOverTimeAndATappedChestPaysItsRollAndTheTreasureBarOpensItsAward()
        {
            OpenFarm(gd =>
            {
                gd.LastRefreshMapChesTime = GameDataManager.LoginServerTime.AddMinutes(-65);
                gd.TreasureIDs.Add(1);
            });
            // A chest queued before the restart opens with its table's amount (3 of goods 1).
            var treasure = GameObject.Find("PlayScene").GetComponentInChildren<TreasureCollector>();
            int corn = GameDataManager.GameData.GoodsStock[1];
            TestGame.Click(treasure.btn_fullbox.gameObject);
            Assert.Equal(corn + 3, GameDataManager.GameData.GoodsStock[1]);
            TestGame.Click(treasure.Open.gameObject);

            // Sixty-five minutes at one chest each half hour: two chests.
            Assert.Equal(2, GameDataManager.GameData.MapChestActiveOrNot.Count(a => a));
            List<MapTreasureChestController> chests = MapChestManager.Instance.GetComponentsInChildren<MapTreasureChestController>().ToList();
            Assert.Equal(2, chests.Count);
            foreach (MapTreasureChestController chest in chests)
            {
                long wealth = Wealth();
                // A coin chest's roll may come to 0 coins.
                var amount = (int)typeof(MapTreasureChestController).GetField("_amount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(chest);
                LookAt(chest.transform.position);
                Tap(chest.transform.position);
                Assert.False(GameDataManager.GameData.MapChestActiveOrNot[chest.Index]);
                Player.Run(3f);
                Assert.False(chest.gameObject.activeSelf);
                Assert.True(Wealth() > wealth || amount == 0);
            }

            // Harvests fill the treasure bar (50 at level 1); each full bar rolls an award, and
            // goods awards wait in the full box until it is opened.
            for (int i = 0; i < 30 && GameDataManager.GameData.TreasureIDs.Count == 0; i++)
            {
                GameDataManager.ChangeInventory(0, 50, true, true);
            }
            int award = GameDataManager.GameData.TreasureIDs.Single();
            int stock = GameDataManager.GameData.GoodsStock[award];
            Assert.True(treasure.btn_fullbox.activeSelf);
            TestGame.Click(treasure.btn_fullbox.gameObject);
            Assert.Equal(stock + 3, GameDataManager.GameData.GoodsStock[award]);
            Assert.Empty(GameDataManager.GameData.TreasureIDs);
            Assert.True(treasure.Open.gameObject.activeSelf);
            TestGame.Click(treasure.Open.gameObject);
            Assert.False(treasure.Open.gameObject.activeSelf);
            Assert.True(treasure.btn_box.activeSelf);
        }

        /// <summary>All the player holds: coins, diamonds, exp and goods.</summary>
        private static long Wealth()
        {
            GameData gd = GameDataManager.GameData;
            return gd.Money + gd.Diamond + gd.Level * 100000L + gd.Exp + gd.GoodsStock.Values.Sum();
        }

        /// <summary>
        /// The shop opened on the tab, and the building's icon dragged out of it and dropped on the
        /// tile; the new building.
        /// </summary>
        private static BuildingProperty Buy(int tab, int id, Vector2 tile)
        {
            LookAt(TileHelper.TileToPosition(tile, new Point(1, 1), false, 0));
            TestGame.Click(GameObject.Find("PlayScene").transform.Find("PlaySceneUi/BtnStore").gameObject);
            Player.Run(0.5f);
            TestGame.Click(StoreController.Init.Tabs[tab].gameObject);
            Player.Run(0.5f);
            var icon = GameObject.Find("PlayScene").GetComponentsInChildren<StoreButton>(true).First(b => b.ID == id).icon;
            Vector2 target = Camera.main.WorldToScreenPoint(TileHelper.TileToPosition(tile, new Point(1, 1), false, 0));
            icon.OnPointerDown(new PointerEventData(EventSystem.current) {position = new Vector2(640, 360)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = new Vector2(1200, 300)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = target});
            Player.Frame(1f / 30f);
            icon.OnPointerUp(new PointerEventData(EventSystem.current) {position = target});
            Player.Run(0.5f);
            return BuildingManager.BuildingDict[GameDataManager.GameData.Buildings.Last().Gid];
        }

        /// <summary>A free tile for a building of the size, with a free tile around it.</summary>
        private static Vector2 FreeTile(int size)
        {
            for (int y = 60; y < 88; y++)
            {
                for (int x = 50; x < 88; x++)
                {
                    if (Enumerable.Range(0, (size + 2) * (size + 2)).All(i => GameDataManager.Mapdata[y + i / (size + 2) - 1, x + i % (size + 2) - 1] == -1))
                    {
                        return new Vector2(x, y);
                    }
                }
            }
            throw new InvalidOperationException("no free tile");
        }

        /// <summary>The ring menu's shown icon for goods or tool id of the type.</summary>
        private static SectorButtonController Icon(int id, ButtonType type)
        {
            return SectorMenuController.Instance.Icons.First(i => i.gameObject.activeSelf && i.Id == id && i.Type == type);
        }

        /// <summary>The camera turned to look at a world point, as the player pans it there.</summary>
        private static void LookAt(Vector3 world)
        {
            TouchController.Init.Focus = world;
            TouchController.Init.MoveCamera();
            Player.Frame(1f / 30f);
        }

        /// <summary>The ring menu's object at the path.</summary>
        private static GameObject Ring(string path)
        {
            return SectorMenuController.Instance.transform.Find(path).gameObject;
        }

        /// <summary>The dialog's message, while it is open.</summary>
        private static string Dialog()
        {
            var box = GameObject.Find("[MessageBox]");
            return box != null && box.transform.Find("Box").gameObject.activeSelf ? box.transform.Find("Box/Message").GetComponent<Text>().text : null;
        }

        private static string HudText(string path)
        {
            return GameObject.Find("PlayScene").transform.Find(path).GetComponent<Text>().text;
        }

        /// <summary>The toasts on screen.</summary>
        private static List<string> Tips()
        {
            return UnityEngine.Object.FindObjectsOfType<MessageBoxTipLine>().Select(t => t.GetComponent<Text>().text).ToList();
        }

        private static T Popup<T>(string scene) where T : BaseSceneController
        {
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            TestGame.RunUntil(() => scenes.IsActivate(scene), 10, scene);
            Player.Run(0.2f);
            return (T)scenes.GetScene(scene);
        }
    }
}
