/*
 * End-to-end xUnit tests that drive the running game through its trading screens and check the
 * results in the save, the UI and the test server. Each test builds a farm with the TestGame
 * helpers (new install, returning farm, or a level reached by adding exp), then opens scenes
 * through the scene manager, taps world objects through the main camera or clicks UI paths. It
 * then asserts on GameDataManager.MyGameData, on visible texts and on TestGame.Server.State, which
 * is read only under its SyncRoot lock. The stall tests add other players as StallClient objects
 * that talk to the stall server by command byte and wait for the answer. A scene must be
 * activated, and a few frames run, before its controller's fields are read, which Opened ensures.
 */
extern alias ServerSide;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using JallaRio.Controllers;
using BarnStory.ProtoData;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.ChatService;
using JallaRio.ServiceClient.StallService;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using StallItem = JallaRio.ServiceClient.StallService.StallItem;

namespace Game.Tests
{
    /// <summary>
    /// Trade on the open farm: truck orders and the fire balloon, the wharf's ships, the stall,
    /// the newspaper and the goods tooltip.
    /// </summary>
    public class TradeTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test and disposes it afterwards, so the server is
        /// stopped at the end of each test, whether it passed or failed.
        /// </summary>
        public void Dispose()
        {
            TestGame.StopServer();
        }

        private static SceneManager Scenes
        {
            // Read again on every use, so it always follows the game that is current at that
            // moment.
            get { return JallaRio.Framework.Game.Current.SceneManager; }
        }

        /// <summary>
        /// The start of a new install: the game's save in memory is that of a new process, not
        /// the one an earlier test left.
        /// </summary>
        private static void StartNewFarm()
        {
            // Used by the tests that need a farm whose guide has not yet ended; the stall tests
            // set the guide to GuideOver themselves after this call.
            TestGame.StartToFarm();
        }

        /// <summary>
        /// The farm of a returning player past the tutorial, levelled up to the given level as
        /// the game does it (exp added).
        /// </summary>
        private static void FarmAtLevel(int level)
        {
            TestGame.ReturningFarm();
            // The exp to reach a level is the sum of the first level-1 table entries; for level 4
            // that is entries 0, 1 and 2. When level-1 equals the table's count, Take returns
            // every entry.
            int exp = ConfigModel.LevelExp.Take(level - 1).Sum(l => l.Exp);
            GameDataManager.AddExp(exp);
            // Guards the sum: if the table's entries did not add up to exactly this level, every
            // later assert about level-gated content would be meaningless.
            Assert.Equal(level, GameDataManager.MyGameData.Level);
            // A condition that is already true lets the game loop take its turn once after the exp
            // is added, before the test goes on.
            TestGame.RunUntil(() => true, 1);
        }

        /// <summary>
        /// Popup then wait; the cast in Opened throws if the scene's controller is not of type T.
        /// </summary>
        private static T Open<T>(string scene) where T : JallaRio.Framework.Controller.BaseSceneController
        {
            Scenes.Popup(scene);
            return Opened<T>(scene);
        }

        /// <summary>
        /// The scene once open and activated (its OnActivated runs after a fixed update).
        /// </summary>
        private static T Opened<T>(string scene) where T : JallaRio.Framework.Controller.BaseSceneController
        {
            // The scene name doubles as the text reported if activation does not come within the
            // limit of 20.
            TestGame.RunUntil(() => Scenes.IsActivate(scene), 20, scene);
            int frames = 0;
            // The counter grows inside the condition, so it only becomes true on the fourth check,
            // which gives the scene extra frames after activation.
            TestGame.RunUntil(() => ++frames > 3, 1);
            return (T)Scenes.GetScene(scene);
        }

        /// <summary>
        /// The texts of the tips and dialog the message box shows.
        /// </summary>
        private static bool Shown(string text)
        {
            var box = GameObject.Find("[MessageBox]");
            // Inactive children are searched too (true), and Contains matches part of a text, so a
            // tip only needs to include the expected words.
            return box != null && box.GetComponentsInChildren<Text>(true).Any(t => t.text != null && t.text.Contains(text));
        }

        /// <summary>
        /// Adds each value to the stock of its goods id; negative values take goods away, which is
        /// how one test empties the barn of an order's goods.
        /// </summary>
        private static void Stock(Dictionary<int, int> goods)
        {
            foreach (var g in goods)
            {
                GameDataManager.ChangeInventory(g.Key, g.Value);
            }
        }

        /// <summary>A finger taps the screen over what stands at a world point.</summary>
        private static void Tap(Vector3 world)
        {
            // Asserts the point is on screen first, because a tap outside the view would silently
            // hit nothing.
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Assert.InRange(screen.x, 0, Screen.width);
            Assert.InRange(screen.y, 0, Screen.height);
            // Press in one frame and release in the next, then one more frame so the handlers of
            // the release have run before the caller asserts.
            Input.SetMouse(screen, true);
            Player.Frame(1f / 30f);
            Input.SetMouse(screen, false);
            Player.Frame(1f / 30f);
            Player.Frame(1f / 30f);
        }

        [Fact]
        public void OrderIsSentWithTheBalloonWhichPaysItsRewardWhenTappedBackInPort()
        {
            FarmAtLevel(4);
            // Level 4 opens four orders made from the goods unlocked so far.
            Assert.Equal(4, GameDataManager.MyGameData.OrderList.Count);
            // The card with the smallest Index is the one the board selects on opening, as the
            // Assert.Same below checks.
            Order order = GameDataManager.MyGameData.OrderList.OrderBy(o => o.Index).First();
            // A copy, so the expected goods stay fixed even if the order object changes when its
            // card is renewed.
            var goods = new Dictionary<int, int>(order.Goods);
            Assert.All(goods.Keys, id => Assert.True(ConfigModel.GoodsConfigs[id].Level <= 4));
            // Read before sending, because the card is given a new order afterwards.
            int exp = order.Exp, coins = order.Money;
            Stock(goods);
            // Snapshot taken after stocking, so the expected fall is exactly the order's amounts.
            var before = goods.ToDictionary(g => g.Key, g => GameDataManager.MyGameData.GoodsStock[g.Key]);

            var scene = Open<OrderSceneController>("OrderScene");
            OrderSynopsis card = scene.SelectedOrderSynopsis;
            Assert.Same(order, card.Order);
            TestGame.Click(scene.BtnSend.gameObject);

            // The goods leave the barn, the balloon takes the reward, the board closes and the card
            // gets a new order.
            Assert.All(goods, g => Assert.Equal(before[g.Key] - g.Value, GameDataManager.MyGameData.GoodsStock[g.Key]));
            // The reward is held in LastOrderExp and LastOrderMoney until the balloon is unloaded.
            Assert.Equal(exp, GameDataManager.MyGameData.LastOrderExp);
            Assert.Equal(coins, GameDataManager.MyGameData.LastOrderMoney);
            // The board closes by itself after a send; WaitForRenew turning false marks the card's
            // new order.
            TestGame.RunUntil(() => !Scenes.IsActivate("OrderScene") && !card.WaitForRenew, 5, "the card renewed");

            // The balloon loads, flies out to trade and back home in the order interval.
            Assert.False(FireBalloonController.Enabled);
            // Enabled turned false right after sending, so its return to true means the balloon is
            // back; the wait allows up to 700 at a 0.5 step.
            Assert.True(Player.RunUntil(() => FireBalloonController.Enabled, 700, 0.5f), "the balloon back in port");
            Assert.True(FireBalloonController.NeedUnload);
            int money = GameDataManager.MyGameData.Money;
            Tap(FireBalloonController.Instance.transform.position);
            // Only coins are checked against Money; after unloading, both held values are back to
            // zero.
            Assert.Equal(money + coins, GameDataManager.MyGameData.Money);
            Assert.Equal(0, GameDataManager.MyGameData.LastOrderExp);
            Assert.Equal(0, GameDataManager.MyGameData.LastOrderMoney);
        }

        [Fact]
        public void PastTheLastLevelOfTheTableTheBalloonOpensTheBoardAndASentOrderIsRenewed()
        {
            // The config is loaded before LevelExp.Count is read to pick the level.
            TestGame.LoadConfig();
            // One past the table's count: the exp sum then takes every entry of the table.
            FarmAtLevel(ConfigModel.LevelExp.Count + 1);
            Order order = GameDataManager.MyGameData.OrderList.OrderBy(o => o.Index).First();
            Stock(new Dictionary<int, int>(order.Goods));
            // At this level a tap on the balloon opens the board, so Opened waits for it instead
            // of calling Popup.
            Tap(FireBalloonController.Instance.transform.position);
            var scene = Opened<OrderSceneController>("OrderScene");
            OrderSynopsis card = scene.SelectedOrderSynopsis;
            Assert.Same(order, card.Order);
            TestGame.Click(scene.BtnSend.gameObject);
            TestGame.RunUntil(() => !Scenes.IsActivate("OrderScene") && !card.WaitForRenew, 5, "the card renewed");
        }

        [Fact]
        public void OrderRulesLockedBoardShortageBoughtWithDiamondsCooldownDiscardAndSpeedUp()
        {
            TestGame.ReturningFarm();
            // Below level 4 the board has no orders and the balloon only says when it opens.
            Tap(FireBalloonController.Instance.transform.position);
            Assert.True(Shown("Order Unlock on Level 4"));

            // The same sum FarmAtLevel(4) uses on a returning farm, so this brings the farm to
            // level 4 and opens orders.
            GameDataManager.AddExp(ConfigModel.LevelExp.Take(3).Sum(l => l.Exp));
            var scene = Open<OrderSceneController>("OrderScene");
            Order order = scene.SelectedOrderSynopsis.Order;
            var goods = new Dictionary<int, int>(order.Goods);
            int coins = order.Money;
            // Short of goods (the level gifts may cover a small order, so the barn is emptied of
            // them): they are bought with diamonds, then the order leaves.
            Stock(goods.ToDictionary(g => g.Key, g => -GameDataManager.MyGameData.GoodsStock[g.Key]));
            TestGame.Click(scene.BtnSend.gameObject);
            // A send without enough goods opens the buy screen instead of sending.
            var buy = Opened<BuySthSceneController>("BuySomethingScene");
            // Cost is the Diamond price of each goods times the units missing, summed and rounded
            // up; with stock at zero, 2 units at 3 diamonds cost 6.
            int cost = Mathf.CeilToInt(goods.Sum(g => ConfigModel.GoodsConfigs[g.Key].Diamond * (g.Value - GameDataManager.MyGameData.GoodsStock[g.Key])));
            int diamonds = GameDataManager.MyGameData.Diamond;
            TestGame.Click(buy.BtnOk.gameObject);
            Assert.Equal(diamonds - cost, GameDataManager.MyGameData.Diamond);
            // After buying, the order is sent as usual and its coins are held.
            Assert.Equal(coins, GameDataManager.MyGameData.LastOrderMoney);
            TestGame.RunUntil(() => !Scenes.IsActivate("OrderScene") && !scene.SelectedOrderSynopsis.WaitForRenew, 5, "the board to close and the card renewed");

            // While the balloon is away no other order leaves.
            scene = Open<OrderSceneController>("OrderScene");
            // The balloon is still away from the first send, so this send is refused with a tip.
            TestGame.Click(scene.BtnSend.gameObject);
            Assert.True(Shown("Fire balloon is not ready yet."));

            // A discarded card counts down to its renewal, or is renewed at once for a diamond
            // on the second tap.
            OrderSynopsis card = scene.SelectedOrderSynopsis;
            // The game's server clock at the moment of the discard, which the order must store as
            // its DiscardTime.
            DateTime discarded = GameDataManager.LoginServerTime;
            TestGame.Click(scene.BtnDiscard.gameObject);
            Assert.True(card.Order.Discard);
            Assert.Equal(discarded, card.Order.DiscardTime);
            // The countdown starts at the full RenewInterval as mm:ss; 300 seconds shows "05:00".
            Assert.Equal(TimeSpan.FromSeconds(OrderManager.RenewInterval).ToString("mm\\:ss"), card.Time.text);
            // A change in the text shows the countdown is running.
            TestGame.RunUntil(() => card.Time.text != TimeSpan.FromSeconds(OrderManager.RenewInterval).ToString("mm\\:ss"), 3, "the countdown");
            diamonds = GameDataManager.MyGameData.Diamond;
            // The first tap on speed-up charges nothing and leaves the card discarded; only the
            // second tap pays one diamond and renews it.
            TestGame.Click(card.CountDownUi.transform.Find("BtnSpeedUp").gameObject);
            Assert.True(card.Order.Discard);
            Assert.Equal(diamonds, GameDataManager.MyGameData.Diamond);
            TestGame.Click(card.CountDownUi.transform.Find("BtnSpeedUp").gameObject);
            Assert.False(card.Order.Discard);
            Assert.Equal(diamonds - 1, GameDataManager.MyGameData.Diamond);

            // Discarded again and left alone: the card is renewed by time, within RenewInterval
            // plus 5.
            TestGame.Click(scene.BtnDiscard.gameObject);
            Assert.True(Player.RunUntil(() => !card.Order.Discard, OrderManager.RenewInterval + 5, 0.5f), "the renewal");

            // The board's close puts it away.
            TestGame.Click("OrderScene", "OrderCanvas/Mask/Orders/Panel/BtnClose");
            TestGame.RunUntil(() => !Scenes.IsActivate("OrderScene"), 5, "the board closed");
        }

        [Fact]
        public void GuideForcesItsOrderToTwoWheatOnTheBoard()
        {
            StartNewFarm();
            GameDataManager.AddExp(ConfigModel.LevelExp.Take(3).Sum(l => l.Exp));
            // The guide must still be running for its forced order to apply.
            Assert.NotEqual(GuideState.GuideOver, GameDataManager.MyGameData.CurrentGuideStateNew);
            Open<OrderSceneController>("OrderScene");
            // GuideController.OrderIndex picks the slot whose order the guide replaces.
            Order order = GameDataManager.MyGameData.OrderList[GuideController.OrderIndex];
            // xUnit compares the dictionaries by content: exactly 2 of goods 0 and nothing else.
            Assert.Equal(new Dictionary<int, int> {{0, 2}}, order.Goods);
            Assert.Equal(2, order.Exp);
            Assert.Equal(2, order.Money);
        }

        [Fact]
        public void GoodsTooltipShowsNameDescriptionTimeAndIngredients()
        {
            FarmAtLevel(4);
            var scene = Open<OrderSceneController>("OrderScene");
            // Holding a goods cell of the order shows that good's description.
            int id = scene.SelectedOrderSynopsis.Order.Goods.Keys.First();
            // The first cell of the details is taken as the cell of the first key of the order's
            // goods.
            var cell = scene.DetailsContainer.GetChild(0).GetComponent<Assets.Farm.Scripts.ExtendButton>();
            // The handlers are called directly with null event data; the real-event path is tested
            // on the wharf's icon.
            cell.OnPointerDown(null);
            GoodsDetailPanel panel = GoodsDetailPanel.Init;
            Assert.True(panel.IsShowing);
            // Name and description come from the language files under keys built from the goods
            // id.
            Assert.Equal(Language.LanguageService.GetFromFile("Name", "goods_" + id), panel.DescriptionName.text);
            Assert.Equal(Language.LanguageService.GetFromFile("Description", "desc_goods_" + id), panel.DescriptionDetail.text);
            Assert.Equal(Assets.Farm.Scripts.Helper.TimeFormatter.FormatWithUnit(ConfigModel.GoodsConfigs[id].Time), panel.DescriptionTime.text);
            cell.OnPointerUp(null);
            Assert.False(panel.IsShowing);
            // Releasing hides the panel and also turns its description panel off.
            Assert.False(panel.DescriptionPanel.activeSelf);

            // A recipe's card lists its ingredients: cookie takes wheat, egg and brown sugar.
            panel.ShowBigDetail(34, 0);
            // The name text is compared to the literal "Cookie", so it depends on the language in
            // use.
            Assert.Equal("Cookie", panel.BigName.text);
            var cells = panel.GoodsContainer.GetComponentsInChildren<GoodsItem>(true);
            // Only the active ingredient cells count; inactive ones may remain in the container.
            Assert.Equal(3, cells.Count(c => c.gameObject.activeSelf));
            // The first ingredient cell shows a need of 2.
            Assert.Equal("/2", cells[0].Amount1.text);
        }

        [Fact]
        public void ShipOrderIsDeliveredForItsRewardAndScoreThenTheShipSailsAndReturns()
        {
            // Level 17, with the wharf forced to built below, is the setup both ship tests share.
            FarmAtLevel(17);
            // The built wharf, as the farm opens it.
            WharfData data = GameDataManager.MyGameData.WharfDatas.Single(w => w.Id == 201);
            // The wharf with Id 201 is marked built before its controller is initialized, so the
            // ship starts coming in.
            data.State = WharfState.Completed;
            GameObject.Find("Wharf1").GetComponent<WharfController>().Initialize(0);
            var ship = GameObject.Find("Ship1").GetComponent<ShipController>();
            // The ship's state is read from layer 0 of its animator by state name.
            Func<string, bool> shipIs = state => ship.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
            TestGame.RunUntil(() => shipIs("Coming_1"), 2, "the ship coming");
            Tap(ship.transform.position);
            // A tap while the ship is still coming in only shows a tip.
            Assert.True(Shown("Your ship isn't ready!"));
            TestGame.RunUntil(() => shipIs("Idle_1"), 30, "the ship in port");

            // A tap on the ship opens its order, made from the level and difficulty tables.
            Tap(ship.transform.position);
            var scene = Opened<WharfOrderSceneController>("WharfOrder");
            ShipOrderData order = GameDataManager.MyGameData.ShipOrderDatas.Single(o => o.WharfBuildingId == 201);
            // The needed goods must already be unlocked at the farm's level.
            Assert.True(ConfigModel.GoodsConfigs[order.NeededGoodsId].Level <= 17);
            Assert.Equal("/" + order.NeededGoodsAmount, scene.NeedGoodsTotalAmountText.text);
            double seconds = (order.CTime - GameDataManager.LoginServerTime).TotalSeconds;
            // ShipTimeMin and ShipTimeMax are in minutes; the lower bound allows 1 second for time
            // passed since the order was made.
            Assert.InRange(seconds, ConfigModel.OtherConfig.ShipTimeMin * 60 - 1, ConfigModel.OtherConfig.ShipTimeMax * 60);
            GoodsConfig goods = ConfigModel.GoodsConfigs[order.NeededGoodsId];
            // Expected total is ratio × (price + exp) × amount, truncated; ratio 0.5, price 10,
            // exp 2 and 4 units give 24.
            int total = (int)(ConfigModel.OtherConfig.ShipRewardRatio * (goods.Price + goods.Exp) * order.NeededGoodsAmount);
            // Exp plus coins may come to one less than the truncated total.
            Assert.InRange(order.ExpAmount + order.CoinAmount, total - 1, total);
            // Held, the goods' icon tells what they are.
            GameObject icon = scene.NeedGoodsIconImage.gameObject;
            // Real pointer events are sent through ExecuteEvents here, unlike the direct handler
            // calls on the order board.
            var press = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            UnityEngine.EventSystems.ExecuteEvents.Execute(icon, press, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
            Assert.True(GoodsDetailPanel.Init.IsShowing);
            Assert.Equal(Language.LanguageService.GetFromFile("Name", "goods_" + order.NeededGoodsId), GoodsDetailPanel.Init.DescriptionName.text);
            UnityEngine.EventSystems.ExecuteEvents.Execute(icon, press, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
            Assert.False(GoodsDetailPanel.Init.IsShowing);
            // Closed, the order waits for the next tap on the ship.
            TestGame.Click("WharfOrder", "Panel/Main/CloseButton");
            TestGame.RunUntil(() => !Scenes.IsActivate("WharfOrder"), 5, "the order closed");
            Tap(ship.transform.position);
            Opened<WharfOrderSceneController>("WharfOrder");

            // Delivered early: the goods go, and the reward grows 5% for each full half hour left.
            GameDataManager.ChangeInventory(order.NeededGoodsId, order.NeededGoodsAmount);
            int stock = GameDataManager.MyGameData.GoodsStock[order.NeededGoodsId];
            TestGame.Click("WharfOrder", "Panel/Main/TradeButton");
            Assert.Equal(stock - order.NeededGoodsAmount, GameDataManager.MyGameData.GoodsStock[order.NeededGoodsId]);
            Assert.True(order.GettingReward);
            // 5 per full 1800 seconds left, measured when the order was opened; 4000 seconds gives
            // 2 full halves, so 10.
            Assert.Equal((int)(seconds / 1800) * 5, order.ExtraRate);
            // ExtraRate is a percent; 10 makes the rate 1.1.
            float rate = 1f + order.ExtraRate * 0.01f;
            int money = GameDataManager.MyGameData.Money;
            int diamonds = GameDataManager.MyGameData.Diamond;
            TestGame.Click("WharfOrder", "Panel/RewardPanel/BtnOk");
            // Coins times rate, truncated; 100 coins at 1.1 gives 110.
            Assert.Equal(money + (int)(order.CoinAmount * rate), GameDataManager.MyGameData.Money);
            int score = (int)(order.RewardShipTradeScore * rate);
            // The shipping score starts from zero on this farm, so it equals this one order's
            // score.
            Assert.Equal(score, GameDataManager.MyGameData.ShippingScore);
            // When the special reward id is -2, its amount is paid in diamonds.
            if (order.SpecialRewardId == -2)
            {
                Assert.Equal(diamonds + order.SpecialRewardAmount, GameDataManager.MyGameData.Diamond);
            }
            Func<bool> pushed = () =>
            {
                // The server's state is locked on SyncRoot while read, as everywhere else in these
                // tests.
                lock (TestGame.Server.State.SyncRoot)
                {
                    return TestGame.Server.State.Leaderboard.Any(e => e.Category == "ShipOrder" && e.Data.Score == score);
                }
            };
            // The score reaches the server's leaderboard under the category "ShipOrder", within
            // 120.
            TestGame.RunUntil(pushed, 120, "the shipping score on the leaderboard");

            // The ship sails and comes back; the next tap gives a new order.
            Assert.True(shipIs("Leaving_1"));
            Assert.False(Scenes.IsActivate("WharfOrder"));
            TestGame.RunUntil(() => shipIs("Idle_1"), 60, "the ship back");
        }

        [Fact]
        public void ShipOrderIsDeletedForDiamondsOnTheSecondTapOrSailsAwayWhenItsTimeRunsOut()
        {
            FarmAtLevel(17);
            GameDataManager.MyGameData.WharfDatas.Single(w => w.Id == 201).State = WharfState.Completed;
            GameObject.Find("Wharf1").GetComponent<WharfController>().Initialize(0);
            var ship = GameObject.Find("Ship1").GetComponent<ShipController>();
            Func<string, bool> shipIs = state => ship.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
            TestGame.RunUntil(() => shipIs("Coming_1"), 2, "the ship coming");
            TestGame.RunUntil(() => shipIs("Idle_1"), 30, "the ship in port");
            Tap(ship.transform.position);
            var scene = Opened<WharfOrderSceneController>("WharfOrder");
            ShipOrderData order = GameDataManager.MyGameData.ShipOrderDatas.Single(o => o.WharfBuildingId == 201);

            int diamonds = GameDataManager.MyGameData.Diamond;
            // The first tap on delete charges nothing; the second tap pays DeleteShipOrderCost.
            TestGame.Click("WharfOrder", "Panel/Main/DeleteButton");
            Assert.Equal(diamonds, GameDataManager.MyGameData.Diamond);
            TestGame.Click("WharfOrder", "Panel/Main/DeleteButton");
            Assert.Equal(diamonds - ConfigModel.OtherConfig.DeleteShipOrderCost, GameDataManager.MyGameData.Diamond);
            // Deleting sets the order's CTime to now, within a second of the clock.
            Assert.InRange((GameDataManager.LoginServerTime - order.CTime).TotalSeconds, 0, 1);
            Assert.True(shipIs("Leaving_1"));

            // Back with a new order, whose countdown sends the ship off unserved.
            TestGame.RunUntil(() => shipIs("Idle_1"), 60, "the ship back");
            Tap(ship.transform.position);
            scene = Opened<WharfOrderSceneController>("WharfOrder");
            Assert.True(order.CTime > GameDataManager.LoginServerTime);
            // The longest order time plus 5 seconds, run in steps of 1; when time runs out the
            // order screen closes by itself.
            Assert.True(Player.RunUntil(() => !Scenes.IsActivate("WharfOrder"), ConfigModel.OtherConfig.ShipTimeMax * 60 + 5, 1f), "the order's time out");
            Assert.True(GameDataManager.LoginServerTime >= order.CTime);
            Assert.True(shipIs("Leaving_1"));
        }

        /// <summary>
        /// Another player on the stall socket, in the stall of owner (its own when null).
        /// </summary>
        private static StallClient OtherPlayer(string device, out string guid, string owner = null)
        {
            // NewPlayer gives the guid of a new player on this device name.
            guid = TestGame.NewPlayer(device);
            OperationResult<JallaRio.ServiceClient.Models.LoadBalanceResponse> route = null;
            // The gateway answers through the callback, so the route stays null until the game
            // loop has run it.
            Gateway.RouteToServer("stallserver", r => route = r);
            TestGame.RunUntil(() => route != null, 120, "the route");
            var client = new GameObject(device).AddComponent<StallClient>();
            client.Setup(route.State.Host, route.State.Port, 30, 5, 15);
            // Its first frame sets the clock the connection's timeout counts from.
            Player.Frame(1f / 30);
            client.Connect();
            TestGame.RunUntil(() => client.IsConnected, 300, "the other player to connect");
            // EnterStallRequest is sent with command byte 1; with owner null, the player is both
            // guest and master, so it enters its own stall with 6 cells.
            Send<Response>(client, 1, new EnterStallRequest {GuestId = guid, MasterId = owner ?? guid, CellCount = 6});
            return client;
        }

        private static T Send<T>(StallClient client, byte cmd, ITransferable request) where T : Response
        {
            byte[] answer = null;
            // The callback stores the raw reply, and the loop runs until it has come, within 120.
            client.Send(cmd, request, d => answer = d);
            TestGame.RunUntil(() => answer != null, 120, "the stall server's answer");
            // The reply bytes are deserialized into the response type the caller names.
            return answer.Deserialize<T>();
        }

        private static StallSceneController EnterStall(string stallId)
        {
            // StallId is static and set before the scene opens; a newspaper post sets the same
            // field.
            StallSceneController.StallId = stallId;
            var stall = Open<StallSceneController>("StallScene");
            // Entered only once the manager holds the stall and the scene's waiting cover is gone.
            TestGame.RunUntil(() => StallManager.EnteredStall != null && !stall.Waiting.activeSelf, 120, "entering the stall");
            return stall;
        }

        private static StallItemController Cell(StallSceneController stall, int position)
        {
            // Positions are 1-based: position 1 is child 0 of the basket.
            return stall.BasketParenTransform.GetChild(position - 1).GetComponent<StallItemController>();
        }

        private static ServerSide::BarnStory.ProtoData.StallItem ServerItem(string owner, int position)
        {
            lock (TestGame.Server.State.SyncRoot)
            {
                // Null when the owner has no stall on the server, and then also null for the item.
                List<ServerSide::BarnStory.ProtoData.StallItem> items = TestGame.Server.State.Stalls.ContainsKey(owner) ? TestGame.Server.State.Stalls[owner].Items : null;
                return items == null ? null : items.FirstOrDefault(i => i.Position == position);
            }
        }

        [Fact]
        public void GoodsPutOnSaleInTheOwnStallAreBoughtByAnotherPlayerAndTheCoinsCollected()
        {
            StartNewFarm();
            // The guide is marked finished before the stall is entered.
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            string me = GameDataManager.MyPlayerData.Guid;
            GameDataManager.ChangeInventory(0, 6);
            // Includes any wheat the new farm already had, not only the 6 added.
            int wheat = GameDataManager.MyGameData.GoodsStock[0];
            var stall = EnterStall(me);
            // The opening animation's last frame turns the animator off.
            TestGame.RunUntil(() => !stall.GetComponent<Animator>().enabled, 5, "the opening animation to end");

            // The empty first cell opens the sell screen on the silo; picking wheat offers half
            // the stock at its worth.
            TestGame.Click(Cell(stall, 1).gameObject);
            var sell = Opened<SellSceneController>("SellScene");
            // Wheat's cell is found by its amount text matching the wheat stock.
            GoodsItem cell = sell.ScollViewContent.GetComponentsInChildren<GoodsItem>().First(g => g.Amount2.text == wheat.ToString());
            TestGame.Click(cell.gameObject);
            // The sell screen offers half the stock, kept between 1 and 10: stock 9 offers 4,
            // stock 30 offers 10 and stock 1 offers 1.
            int amount = Math.Max(1, Math.Min(wheat / 2, 10));
            Assert.Equal("X" + amount, sell.TextAmount.text);
            Assert.Equal((amount * ConfigModel.GoodsConfigs[0].Price).ToString(), sell.TextPrice.text);
            TestGame.Click("SellScene", "Sell/btn_sell");
            int price = amount * ConfigModel.GoodsConfigs[0].Price;
            Assert.Equal(wheat - amount, GameDataManager.MyGameData.GoodsStock[0]);
            Assert.Equal("X" + amount, Cell(stall, 1).Quantity.text);
            // The sale is first sent to the server, then the local item is marked Sync when the
            // server confirms it.
            TestGame.RunUntil(() => ServerItem(me, 1) != null, 120, "the item on the server");
            TestGame.RunUntil(() => GameDataManager.MyGameData.MyStallItemList[1].Sync == StallItem.SyncStatus.Sync, 120, "the item synced");

            // A visitor buys it: the open stall hears of it and shows the cell sold.
            string buyer;
            // The visitor enters this player's stall, since owner is given.
            StallClient visitor = OtherPlayer("buyer-device", out buyer, me);
            // The buy is command byte 6 with the listed price; the test expects ErrorCode 1.
            Assert.Equal(1, Send<BuyItemResponse>(visitor, 6, new BuyItemRequest {Position = 1, Price = (ushort)price}).ErrorCode);
            // The open stall is told of the sale by a push and shows its sold mark.
            TestGame.RunUntil(() => Cell(stall, 1).Sold.activeSelf, 120, "the sale pushed to the stall");

            // Tapping the sold cell collects its coins and empties it.
            int money = GameDataManager.MyGameData.Money;
            TestGame.Click(Cell(stall, 1).gameObject);
            Assert.Equal(money + price, GameDataManager.MyGameData.Money);
            Assert.Null(Cell(stall, 1).StallItem);
            // Collecting removes the cell's entry from the local list, and then from the server.
            Assert.False(GameDataManager.MyGameData.MyStallItemList.ContainsKey(1));
            TestGame.RunUntil(() => ServerItem(me, 1) == null, 120, "the item deleted on the server");
        }

        [Fact]
        public void SellScreenKeepsAmountAndPriceInTheirLimitsAndTheAdvertCooldownIsSkippedWithDiamonds()
        {
            StartNewFarm();
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            GameDataManager.ChangeInventory(0, 40);
            GameDataManager.ChangeInventory(21, 4);
            var stall = EnterStall(GameDataManager.MyPlayerData.Guid);
            TestGame.Click(Cell(stall, 1).gameObject);
            var sell = Opened<SellSceneController>("SellScene");
            TestGame.Click(sell.ScollViewContent.GetChild(0).gameObject);
            // 40 wheat offers 20 by half, capped at 10.
            Assert.Equal("X10", sell.TextAmount.text);

            // Holding a button repeats it faster and faster, up to the limit: 3.6 times the worth.
            int max = (int)Math.Round(ConfigModel.GoodsConfigs[0].Price * 3.6f * 10);
            sell.BtnAddPrice.OnPointerDown(null);
            TestGame.RunUntil(() => sell.TextPrice.text == max.ToString(), 10, "the price at its limit");
            // At the limit, the add-price button stops being interactable.
            TestGame.RunUntil(() => !sell.BtnAddPrice.Interactable, 1, "the button greyed");
            sell.BtnAddPrice.OnPointerUp(null);
            // Fewer units keep about the unit price, within the limit, down to one unit.
            sell.BtnSubAmount.OnPointerDown(null);
            TestGame.RunUntil(() => sell.TextAmount.text == "X1", 10, "one unit");
            sell.BtnSubAmount.OnPointerUp(null);
            // With one unit left, the price stays between 1 and the one-unit limit.
            Assert.InRange(int.Parse(sell.TextPrice.text), 1, (int)Math.Round(ConfigModel.GoodsConfigs[0].Price * 3.6f));

            // Advertised, the next sale waits for the cooldown, or pays diamonds to skip it.
            Assert.True(sell.PostGroup.activeSelf && sell.PostSelected.activeSelf);
            // Two clicks on the group turn the tick off and back on.
            TestGame.Click("SellScene", "Sell/PostGroup");
            Assert.False(sell.PostSelected.activeSelf);
            TestGame.Click("SellScene", "Sell/PostGroup");
            Assert.True(sell.PostSelected.activeSelf);
            TestGame.Click("SellScene", "Sell/btn_sell");
            // The first sale is advertised, which starts the cooldown for the next one.
            Assert.True(GameDataManager.MyGameData.MyStallItemList[1].IsPost);
            TestGame.Click(Cell(stall, 2).gameObject);
            sell = Opened<SellSceneController>("SellScene");
            TestGame.Click(sell.ScollViewContent.GetChild(0).gameObject);
            // During the cooldown the screen shows speed-up in place of the advertising group.
            Assert.True(sell.SpeedUpPostGroup.activeSelf);
            Assert.False(sell.PostGroup.activeSelf);
            int diamonds = GameDataManager.MyGameData.Diamond;
            // Speed-up also needs two taps; only the second one charges PostSpeedUpCost.
            TestGame.Click("SellScene", "Sell/SpeedUpPostGroup/BtnSpeedUp");
            Assert.Equal(diamonds, GameDataManager.MyGameData.Diamond);
            TestGame.Click("SellScene", "Sell/SpeedUpPostGroup/BtnSpeedUp");
            Assert.Equal(diamonds - ConfigModel.OtherConfig.PostSpeedUpCost, GameDataManager.MyGameData.Diamond);
            Assert.True(sell.PostGroup.activeSelf);
            Assert.False(sell.SpeedUpPostGroup.activeSelf);

            // The barn's tab lists the barn's goods: eggs go on sale too.
            TestGame.Click("SellScene", "Main/WarehouseButton");
            GoodsItem[] cells = sell.ScollViewContent.GetComponentsInChildren<GoodsItem>();
            // The tab lists one cell for each goods in stock whose config Stock is 32.
            Assert.Equal(GameDataManager.MyGameData.GoodsStock.Count(g => g.Value > 0 && ConfigModel.GoodsConfigs[g.Key].Stock == 32), cells.Length);
            // The egg cell is found by its icon's sprite name.
            TestGame.Click(cells.Single(g => g.Icon.sprite.name.EndsWith("goods_21")).gameObject);
            TestGame.Click("SellScene", "Sell/btn_sell");
            Assert.Equal(21, GameDataManager.MyGameData.MyStallItemList[2].ItemId);
            // 4 units offer half, 2, so 2 remain in the barn.
            Assert.Equal(2, GameDataManager.MyGameData.GoodsStock[21]);

            // The next cell's screen closes with nothing put on sale.
            TestGame.Click(Cell(stall, 3).gameObject);
            Opened<SellSceneController>("SellScene");
            TestGame.Click("SellScene", "Main/BtnClose");
            TestGame.RunUntil(() => !Scenes.IsActivate("SellScene"), 5, "the sell screen closed");
            // Closing without selling leaves cell 3 empty in the local list.
            Assert.False(GameDataManager.MyGameData.MyStallItemList.ContainsKey(3));
        }

        [Fact]
        public void OwnUnsoldItemGetsANewPriceOrIsTakenBackForADiamond()
        {
            StartNewFarm();
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            string me = GameDataManager.MyPlayerData.Guid;
            GameDataManager.ChangeInventory(0, 10);
            var stall = EnterStall(me);
            // Puts 4 of goods 0 in cell 1 at price 12, as the asserts that follow read it.
            StallManager.AddItemToStall(1, 0, 4, 12, 1, false);
            TestGame.RunUntil(() => ServerItem(me, 1) != null, 120, "the item on the server");

            TestGame.Click(Cell(stall, 1).gameObject);
            var modify = Opened<StallModifySceneController>("StallModifyScene");
            Assert.Equal("12", modify.TextPrice.text);
            // One step down, then two steps up: 12, 11, 13.
            TestGame.Click("StallModifyScene", "Bg/BtnSubPrice");
            Assert.Equal("11", modify.TextPrice.text);
            TestGame.Click("StallModifyScene", "Bg/BtnAddPrice");
            TestGame.Click("StallModifyScene", "Bg/BtnAddPrice");
            // Not advertised: the toggle's tick taken off.
            TestGame.Click("StallModifyScene", "Bg/PostGroup");
            Assert.False(modify.PostSelected.activeSelf);
            TestGame.Click("StallModifyScene", "Bg/BtnConfirm");
            Assert.Equal("13", Cell(stall, 1).Price.text);
            // The new price reaches the server too.
            TestGame.RunUntil(() => ServerItem(me, 1).Price == 13, 120, "the new price on the server");
            Assert.False(GameDataManager.MyGameData.MyStallItemList[1].IsPost);

            int stock = GameDataManager.MyGameData.GoodsStock[0];
            int diamonds = GameDataManager.MyGameData.Diamond;
            TestGame.Click(Cell(stall, 1).gameObject);
            modify = Opened<StallModifySceneController>("StallModifyScene");
            TestGame.Click("StallModifyScene", "Bg/BtnClose");
            TestGame.RunUntil(() => !Scenes.IsActivate("StallModifyScene"), 5, "the screen closed");
            // Closing the screen without deleting costs nothing.
            Assert.Equal(diamonds, GameDataManager.MyGameData.Diamond);
            TestGame.Click(Cell(stall, 1).gameObject);
            modify = Opened<StallModifySceneController>("StallModifyScene");
            TestGame.Click("StallModifyScene", "Bg/BtnDelete");
            // Deleting returns the 4 units to the barn and charges DeleteStallItemCost.
            Assert.Equal(stock + 4, GameDataManager.MyGameData.GoodsStock[0]);
            Assert.Equal(diamonds - ConfigModel.OtherConfig.DeleteStallItemCost, GameDataManager.MyGameData.Diamond);
            Assert.Null(Cell(stall, 1).StallItem);
            TestGame.RunUntil(() => ServerItem(me, 1) == null, 120, "the item deleted on the server");
        }

        [Fact]
        public void AnotherPlayersStallSellsWhenCoinsAndRoomAllow()
        {
            StartNewFarm();
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            string seller;
            // With no owner given, this player enters its own stall, so the items below are sold
            // by it.
            StallClient owner = OtherPlayer("seller-device", out seller);
            // Command byte 3 adds items: 3 eggs for 30 in cell 1, and 1 egg for 5000 in cell 2.
            Send<Response>(owner, 3, new AddItemRequest {Position = 1, ItemId = 21, Quantity = 3, Price = 30, MinLevel = 1});
            Send<Response>(owner, 3, new AddItemRequest {Position = 2, ItemId = 21, Quantity = 1, Price = 5000, MinLevel = 1});
            var pushes = new List<byte>();
            // Records the command byte of every push the seller gets.
            owner.DataReceived += (cmd, payload) => pushes.Add(cmd);

            var stall = EnterStall(seller);
            Assert.Equal("X3", Cell(stall, 1).Quantity.text);
            Assert.Equal("30", Cell(stall, 1).Price.text);
            int money = GameDataManager.MyGameData.Money;

            // Too dear for the purse, or no room in the barn: nothing is bought.
            TestGame.Click(Cell(stall, 2).gameObject);
            // The 5000-coin item is refused with a tip and nothing is bought.
            Assert.True(Shown("Not enough coins"));
            int room = ValuesManager.GetCapacity(false) - GameDataManager.MyGameData.BarnUsed;
            // Fills the barn up to 2 units of room, so the 3 eggs of cell 1 do not fit.
            GameDataManager.ChangeInventory(22, room - 2);
            TestGame.Click(Cell(stall, 1).gameObject);
            Assert.True(Shown("You need upgrade your barn."));
            // The filler is taken back out, restoring the barn's room.
            GameDataManager.ChangeInventory(22, -(room - 2));

            int eggs = GameDataManager.MyGameData.GoodsStock[21];
            TestGame.Click(Cell(stall, 1).gameObject);
            // The purchase goes through the server, so the stock is polled until it has risen by
            // 3.
            TestGame.RunUntil(() => GameDataManager.MyGameData.GoodsStock[21] == eggs + 3, 120, "the eggs bought");
            Assert.Equal(money - 30, GameDataManager.MyGameData.Money);
            Assert.Null(Cell(stall, 1).StallItem);
            // The seller gets a push with command byte 6, the same byte as the buy request.
            TestGame.RunUntil(() => pushes.Contains(6), 120, "the seller to hear of the sale");
            // The item stays on the server, marked Sold, read through the server-side enum.
            Assert.Equal(ServerSide::JallaRio.ServiceClient.StallService.StallItem.StallItemStatus.Sold, ServerItem(seller, 1).Status);

            // The purse opens the shop on its coins or diamonds.
            TestGame.Click("StallScene", "Top/MoneyUi");
            // Each purse opens the shop with its own currency as a scene parameter.
            Assert.Equal(CurrencyType.Money, Opened<IAPSceneController>("IAPScene").GetParam<CurrencyType>("Currency"));
            Scenes.Close("IAPScene");
            TestGame.RunUntil(() => !Scenes.IsActivate("IAPScene"), 5, "the shop closed");
            TestGame.Click("StallScene", "Top/DiamondUi");
            Assert.Equal(CurrencyType.Diamond, Opened<IAPSceneController>("IAPScene").GetParam<CurrencyType>("Currency"));
            Scenes.Close("IAPScene");
            TestGame.RunUntil(() => !Scenes.IsActivate("IAPScene"), 5, "the shop closed");

            // The visit button sets off for the seller's farm.
            TestGame.Click("StallScene", "mask/bg/btn_Visit");
            TestGame.RunUntil(() => Scenes.IsActivate("VisitorScene"), 20, "the visitor scene");
            // The visitor scene is given the seller's guid as its VisitID.
            Assert.Equal(seller, Scenes.GetScene("VisitorScene").GetParam<string>("VisitID"));
        }

        [Fact]
        public void NewspaperShowsPostsSixAPageFromItsCacheAndOpensTheSellersStall()
        {
            StartNewFarm();
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            string first, second;
            StallClient a = OtherPlayer("poster-a", out first);
            StallClient b = OtherPlayer("poster-b", out second);
            // Six advertised items fill exactly one page for the first player.
            for (ushort i = 1; i <= 6; i++)
            {
                Send<Response>(a, 3, new AddItemRequest {Position = i, ItemId = 0, Quantity = 1, Price = 3, MinLevel = 1, IsPost = true, PostTime = DateTime.UtcNow.Ticks});
            }
            Send<Response>(b, 3, new AddItemRequest {Position = 1, ItemId = 21, Quantity = 2, Price = 20, MinLevel = 1, IsPost = true, PostTime = DateTime.UtcNow.Ticks});

            var paper = Open<PaperSceneController>("PaperScene");
            // Seven posts take two pages.
            TestGame.RunUntil(() => !paper.Wait.activeSelf && paper.PaperParentTransform.childCount == 2, 120, "two pages");
            PaperController[] pages = paper.PaperParentTransform.GetComponentsInChildren<PaperController>();
            // Ordered by page number: the first page holds 6 posts and the second holds 1.
            Assert.Equal(new[] {6, 1}, pages.OrderBy(p => p.PageNo).Select(p => p.ItemParentContent.childCount));
            // Opening the board from the server records the refresh time.
            Assert.InRange((GameDataManager.LoginServerTime - GameDataManager.MyGameData.LastRefreshPostTime).TotalSeconds, 0, 5);

            // The top page is dragged aside, and comes back when tapped.
            PaperController top = pages.Single(p => p.PageNo == 0);
            // A condition that is never true runs the game for the whole limit before the drag
            // begins.
            Player.RunUntil(() => false, 1, 1f / 30);
            // Sixteen drag events, from 0 to 300 in steps of 20, move the page aside.
            for (int x = 0; x <= 300; x += 20)
            {
                top.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) {position = new Vector2(x, 0)});
            }
            TestGame.RunUntil(() => top.Status == PaperController.PaperStatus.Idle_Off, 2, "the page aside");
            top.OnPointerClick(null);
            TestGame.RunUntil(() => top.Status == PaperController.PaperStatus.Idle, 2, "the page back");

            // Within the refresh interval the board keeps its posts instead of asking the server.
            Send<Response>(b, 3, new AddItemRequest {Position = 2, ItemId = 21, Quantity = 1, Price = 10, MinLevel = 1, IsPost = true, PostTime = DateTime.UtcNow.Ticks});
            TestGame.Click("PaperScene", "BtnClose");
            TestGame.RunUntil(() => !paper.gameObject.activeSelf, 5, "the paper closed");
            paper = Open<PaperSceneController>("PaperScene");
            Assert.False(paper.Wait.activeSelf);
            // Reopened within the refresh interval, the board shows its 7 cached posts, not 8, and
            // no waiting cover.
            Assert.Equal(7, PaperSceneController.Posts.Count);
            Assert.Equal(7, paper.PaperParentTransform.GetComponentsInChildren<PaperItemController>().Length);

            // A post opens its seller's stall.
            PaperItemController post = paper.PaperParentTransform.GetComponentsInChildren<PaperItemController>().Single(p => p.PostItem.PlayerId == second);
            TestGame.Click(post.gameObject);
            var stall = Opened<StallSceneController>("StallScene");
            // Opening the stall from a post closes the newspaper and sets StallId to that post's
            // seller.
            Assert.False(Scenes.IsActivate("PaperScene"));
            Assert.Equal(second, StallSceneController.StallId);
            // The stall is given FromPost, which is what sends it back to the newspaper when
            // closed.
            Assert.True(stall.GetParam("FromPost", false));
            TestGame.RunUntil(() => StallManager.EnteredStall != null && !stall.Waiting.activeSelf, 120, "entering the stall");
            Assert.Equal("X2", Cell(stall, 1).Quantity.text);

            // Closed, the stall hands back to the newspaper it was opened from.
            TestGame.Click("StallScene", "mask/bg/BtnClose");
            // Closing the stall reopens the newspaper.
            TestGame.RunUntil(() => !Scenes.IsActivate("StallScene") && Scenes.IsActivate("PaperScene"), 5, "the newspaper back");
        }
    }
}
