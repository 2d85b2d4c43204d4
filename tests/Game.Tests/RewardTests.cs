/*
 * Runs the reward features from an open farm through their real scenes and buttons against the
 * in-process server, checking the coins, diamonds, goods and flags each one changes. Every test
 * starts with TestGame.StartToFarm; tests that need a relaunch keep one data root, change the
 * server's model with ServerSet, and call Save so that the next StartFresh reads both the game and
 * the server from disk. Open and WaitFor return a scene's controller once it is active; Part and
 * TextOf reach into its hierarchy by path; Tips reads the lines a message box shows. Purchases
 * pass only after StandInStore.ApproveNextPurchase, and AppsFlyer records the calls the game makes
 * to it. Dispose resets the store and stops the server after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Manager;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using JallaRio.ServiceClient.Models;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Achievements, the roulette, notices, gift codes and sign points, video ads, in-app purchases,
    /// rating and attribution, from the open farm.
    /// </summary>
    public class RewardTests : IDisposable
    {
        /// <summary>
        /// Runs after every test, so a purchase approval or a server from one test does not carry
        /// into the next.
        /// </summary>
        public void Dispose()
        {
            StandInStore.Reset();
            TestGame.StopServer();
        }

        /// <summary>
        /// The open farm of a player past the tutorial.
        /// </summary>
        private static void StartPastTutorial(string dataRoot = null)
        {
            StartFresh(dataRoot);
            // The tutorial is marked over in memory only; it reaches disk only when a test calls
            // Save.
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
        }

        /// <summary>
        /// The start on a new install: a new player has no game data in memory from an earlier one.
        /// </summary>
        private static void StartFresh(string dataRoot = null)
        {
            // Given the same data root, this is a relaunch of the same install; given null, it is
            // a new one.
            TestGame.StartToFarm(dataRoot);
        }

        /// <summary>
        /// Sets what the server tells at login (its state holds the server's own copy of the model).
        /// </summary>
        private static void ServerSet(string property, object value)
        {
            // Server threads read the same state, so the write holds SyncRoot.
            lock (TestGame.Server.State.SyncRoot)
            {
                // The property is looked up by name; a name the state lacks gives null and the
                // next line throws.
                System.Reflection.PropertyInfo p = TestGame.Server.State.GetType().GetProperty(property);
                // The value goes through JSON into the property's own type, so a client model such
                // as NoticeData becomes the server's copy as long as their field names match.
                p.SetValue(TestGame.Server.State, JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value), p.PropertyType));
            }
        }

        private static string NewDataRoot()
        {
            // Only builds a unique path under the temp folder; nothing is created here.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Saves the game, as one of the game's save points does, and the server's state.
        /// </summary>
        private static void Save()
        {
            // Both the game save and the server state are written, because the next StartFresh
            // reads both from disk.
            TestGame.Save();
            lock (TestGame.Server.State.SyncRoot)
            {
                TestGame.Server.State.Save();
            }
        }

        private static T Open<T>(string scene) where T : BaseSceneController
        {
            JallaRio.Framework.Game.Current.SceneManager.Popup(scene);
            // Popup only starts opening the scene; WaitFor waits until it is active.
            return WaitFor<T>(scene);
        }

        /// <summary>
        /// The scene once it is open and activated.
        /// </summary>
        private static T WaitFor<T>(string scene) where T : BaseSceneController
        {
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            TestGame.RunUntil(() => scenes.IsActivate(scene), 20, scene);
            // A short run after activation lets the scene's setup finish before a test reads its
            // parts.
            Player.Run(0.2f);
            // The cast throws when the scene's controller is not of type T.
            return (T)scenes.GetScene(scene);
        }

        private static bool IsOpen(string scene)
        {
            return JallaRio.Framework.Game.Current.SceneManager.IsActivate(scene);
        }

        private static Transform Part(Component scene, string path)
        {
            // Transform.Find takes a slash-separated path below the scene and returns null when it
            // is missing, so TextOf throws on a wrong path.
            return scene.transform.Find(path);
        }

        private static string TextOf(Component scene, string path)
        {
            return Part(scene, path).GetComponent<Text>().text;
        }

        /// <summary>
        /// The lines the message box shows.
        /// </summary>
        private static List<string> Tips()
        {
            // Reads every active tip line in the scene, so an assertion checks whether a message
            // is among them, not the order.
            return UnityEngine.Object.FindObjectsOfType<MessageBoxTipLine>().Select(t => t.GetComponent<Text>().text).ToList();
        }

        // ---- Achievements ----

        [Fact]
        public void AchievementReachedShowsTheTipAndIsClaimedFromTheListForDiamondsAndExp()
        {
            StartPastTutorial();
            // Diamonds and total exp are read first because the starting amounts come from the
            // game's config.
            int diamonds = GameDataManager.MyGameData.Diamond;
            int exp = TestGame.TotalExp();

            // Five level-ups make BeBetter's first level: 1 diamond and 10 exp.
            AchievementManager.Add(AchievementId.BeBetter, 5);
            // Five added level-ups reach the first level at once, with no tick needed.
            Assert.Equal(1, GameDataManager.MyGameData.AchievementData[(int)AchievementId.BeBetter].ReachedLevel);
            Transform tip = PlaySceneController.Instance.AchievementTip.transform;
            Assert.True(tip.gameObject.activeSelf);
            Assert.True(tip.Find("trophy1").gameObject.activeSelf);
            var popup = UnityEngine.Object.FindObjectOfType<ObtainedAchievementMsgController>();
            Assert.True(popup.gameObject.activeSelf);
            Assert.True(popup.transform.Find("Trophy/Trophy1").gameObject.activeSelf);
            Assert.False(popup.transform.Find("Trophy/Trophy2").gameObject.activeSelf);
            // A tap puts the popup away.
            TestGame.Click(popup.gameObject);
            Assert.False(popup.gameObject.activeSelf);

            // The scene name is used as the game spells it; opening the list hides the tip on the
            // farm.
            var list = Open<AchievementSceneController>("AchievemenetScene");
            Assert.False(tip.gameObject.activeSelf);
            Transform content = Part(list, "Mask/Panel/ScrollView/Viewport/Content");
            var rows = content.GetComponentsInChildren<AchievementItemController>().ToList();
            int row = rows.FindIndex(r => r.AchievementId == (int)AchievementId.BeBetter);
            // The list shows one row per configured achievement.
            Assert.Equal(Assets.Farm.Scripts.Config.ConfigModel.AchievementConfigs.Count, rows.Count);
            Assert.True(rows[row].WaitToGetReword);
            // BeBetter is the only row waiting for its reward, and the list scrolls to it.
            Assert.Equal(row, rows.FindIndex(r => r.WaitToGetReword));
            // Rows sit 175 apart, so the row at index 3 puts the content at 525.
            Assert.Equal(175f * row, content.localPosition.y);

            TestGame.Click(rows[row].transform.Find("btn_Reward").gameObject);
            // The reward lands after the claim's animation, covered by 2.5 seconds.
            Player.Run(2.5f);
            Assert.Equal(diamonds + 1, GameDataManager.MyGameData.Diamond);
            Assert.Equal(exp + 10, TestGame.TotalExp());
            Assert.False(rows[row].WaitToGetReword);
            // After the claim the bar counts toward the next level: 5 of 20.
            Assert.Equal("5/20", rows[row].transform.Find("BarBtn/Text").GetComponent<Text>().text);
            TestGame.Click("AchievemenetScene", "Mask/Panel/BtnClose");
            TestGame.RunUntil(() => !IsOpen("AchievemenetScene"), 5, "the list to close");
        }

        [Fact]
        public void AchievementsCountGoodsOnceSetStatisticsTimeTheBusySellerAndPayEachLevelOnce()
        {
            StartPastTutorial();
            var data = GameDataManager.MyGameData.AchievementData;

            // Eggs count for EggHead, the achievement whose Goods is 21.
            AchievementManager.AddGoods(21, 20);
            // AddGoods takes goods id 21 and an amount; 20 of them reach EggHead's first level.
            Assert.Equal(20, data[(int)AchievementId.EggHead].Num);
            Assert.Equal(1, data[(int)AchievementId.EggHead].ReachedLevel);

            // A statistic takes the latest value; its level, once reached, stays.
            AchievementManager.Add(AchievementId.Predator, 2);
            AchievementManager.Add(AchievementId.Predator, 1);
            // Predator shows 1, not 3, so a statistic is replaced rather than summed.
            Assert.Equal(1, data[(int)AchievementId.Predator].Num);
            Assert.Equal(1, data[(int)AchievementId.Predator].ReachedLevel);

            // Sales within 20 minutes count when the minute tick sums them.
            AchievementManager.Add(AchievementId.BusySeller, 5);
            // The sale is recorded, but BusySeller counts it only at the next tick.
            Assert.Equal(0, data[(int)AchievementId.BusySeller].ReachedLevel);
            // The tick comes every six seconds of real time.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Both a real-time wait and stepped frames are used: each loop steps 0.1 seconds of
            // game time and sleeps 100 ms, so both clocks pass the six-second tick.
            while (clock.Elapsed.TotalSeconds < 6.5)
            {
                Player.Frame(0.1f);
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal(5, data[(int)AchievementId.BusySeller].Num);
            Assert.Equal(1, data[(int)AchievementId.BusySeller].ReachedLevel);

            // A reached level pays once.
            Assert.True(AchievementManager.Reward((int)AchievementId.EggHead));
            Assert.False(AchievementManager.Reward((int)AchievementId.EggHead));
            Assert.False(AchievementManager.Reward((int)AchievementId.Harvest));
        }

        // ---- Roulette ----

        private static void ReachLevel(int level)
        {
            // Adds 50 exp at a time until the level is reached; the loop stops at the first step
            // that gets there.
            while (GameDataManager.MyGameData.Level < level)
            {
                GameDataManager.AddExp(50);
            }
            // A second of play lets the level-up update the farm's buttons.
            Player.Run(1f);
        }

        /// <summary>
        /// Pulls the wheel's lever all the way down and lets go.
        /// </summary>
        private static void PullLever(RouletteSceneController roulette)
        {
            var lever = roulette.SpinBar.GetComponent<JoystickDragController>();
            // The pointer sits far below the lever so the drag counts as a full pull; down, drag
            // and up arrive in the order a finger gives them.
            var pointer = new PointerEventData(EventSystem.current) { position = new Vector2(0, -100000) };
            lever.OnPointerDown(pointer);
            lever.OnDrag(pointer);
            lever.OnPointerUp(pointer);
        }

        [Fact]
        public void FreeDailySpinFromLevelFourPaysItsPrizeAndStartsTheCountdown()
        {
            StartPastTutorial();
            Transform button = PlaySceneController.Instance.transform.Find("PlaySceneUi/ButtonContent/btn_roulette");
            // The wheel's button is hidden below level 4.
            Assert.False(button.gameObject.activeSelf);
            ReachLevel(4);
            Assert.True(button.gameObject.activeSelf);
            // The running animator marks a free spin that is still available.
            Assert.True(button.Find("Button").GetComponent<Animator>().enabled);

            TestGame.Click(button.gameObject);
            var roulette = WaitFor<RouletteSceneController>("RouletteScene");
            Assert.True(roulette.Cost.Find("free").gameObject.activeSelf);
            RouletteData wheel = GameDataManager.MyGameData.RouletteData;
            // The wheel always has twelve slots.
            Assert.Equal(12, wheel.Ids.Count);

            // A tap on the lever without a pull does not spin.
            var lever = roulette.SpinBar.GetComponent<JoystickDragController>();
            // A press and release with no drag leaves the wheel idle.
            lever.OnPointerDown(new PointerEventData(EventSystem.current));
            lever.OnPointerUp(new PointerEventData(EventSystem.current));
            Assert.True(roulette.Idle);
            PullLever(roulette);
            Assert.False(roulette.Idle);
            TestGame.RunUntil(() => roulette.RewardMask.gameObject.activeSelf, 20, "the wheel to stop");
            // The prize is read from the stopped slot: id -1 pays coins, -2 pays diamonds, and any
            // other value is a goods id in the stock.
            int prize = wheel.Ids[wheel.RewardIndex];
            int amount = wheel.Amounts[wheel.RewardIndex];
            Assert.Equal(amount.ToString(), roulette.RewardMask.Find("Amount").GetComponent<Text>().text);
            int money = GameDataManager.MyGameData.Money;
            int diamonds = GameDataManager.MyGameData.Diamond;
            // The goods stock is indexed only for a goods prize, since negative ids are
            // currencies.
            int stock = prize >= 0 ? GameDataManager.MyGameData.GoodsStock[prize] : 0;

            TestGame.Click(roulette.RewardMask.gameObject);
            // The prize arrives after the payout's animation, covered by three seconds.
            Player.Run(3f);
            if (prize == -1)
            {
                Assert.Equal(money + amount, GameDataManager.MyGameData.Money);
            }
            else if (prize == -2)
            {
                Assert.Equal(diamonds + amount, GameDataManager.MyGameData.Diamond);
            }
            else
            {
                Assert.Equal(stock + amount, GameDataManager.MyGameData.GoodsStock[prize]);
            }
            // The free spin is stamped with the server's date of the login, not the device's date.
            Assert.Equal(GameDataManager.LoginServerTime.Date, GameDataManager.MyGameData.LastGetFreeRouletteTime.Date);
            // Today's free spin is used: the next costs diamonds, and both the wheel and its
            // button count down to midnight.
            Assert.True(roulette.Cost.Find("cost").gameObject.activeSelf);
            Assert.True(roulette.RefreshButton.activeSelf);
            Assert.Matches(@"^\d\d:\d\d:\d\d$", roulette.TimeText.text);
            Assert.False(button.Find("Button").GetComponent<Animator>().enabled);
            TestGame.Click("RouletteScene", "CloseButton");
            TestGame.RunUntil(() => !IsOpen("RouletteScene"), 5, "the wheel to close");
        }

        [Fact]
        public void PaidSpinTakesFiveDiamondsOrIsRefusedAndTheRefreshTakesThirtyCoins()
        {
            StartPastTutorial();
            ReachLevel(4);
            var roulette = Open<RouletteSceneController>("RouletteScene");
            // Today's free spin, by a tap on the wheel's star.
            TestGame.Click(roulette.Cost.gameObject);
            TestGame.RunUntil(() => roulette.RewardMask.gameObject.activeSelf, 20, "the wheel to stop");
            TestGame.Click(roulette.RewardMask.gameObject);
            Assert.True(roulette.Cost.Find("cost").gameObject.activeSelf);

            int money = GameDataManager.MyGameData.Money;
            TestGame.Click(roulette.RefreshButton);
            // The refresh takes 30 coins and counts one coin refresh.
            Assert.Equal(money - 30, GameDataManager.MyGameData.Money);
            Assert.Equal(1, GameDataManager.MyGameData.RouletteData.CoinRefreshCount);

            // Spending down to exactly 4 diamonds leaves one fewer than a paid spin costs.
            GameDataManager.Consume(CurrencyType.Diamond, GameDataManager.MyGameData.Diamond - 4);
            TestGame.Click(roulette.Cost.gameObject);
            Player.Run(1f);
            Assert.True(roulette.Idle);
            // The spin is refused: the wheel stays idle and the 4 diamonds are kept.
            Assert.Equal(4, GameDataManager.MyGameData.Diamond);

            GameDataManager.Income(CurrencyType.Diamond, 16, IncomeReason.Gift);
            // A second tap before the first spin starts neither spins nor charges again.
            TestGame.Click(roulette.Cost.gameObject);
            TestGame.Click(roulette.Cost.gameObject);
            Player.Run(1f);
            Assert.False(roulette.Idle);
            // With 20 diamonds, two quick taps charge only once: 20 minus 5 leaves 15.
            Assert.Equal(15, GameDataManager.MyGameData.Diamond);
            // The shop button offers diamonds.
            TestGame.Click("RouletteScene", "IapButton");
            // The shop opens with Diamond as its Currency parameter.
            Assert.Equal(CurrencyType.Diamond, WaitFor<IAPSceneController>("IAPScene").GetParam<CurrencyType>("Currency"));
        }

        // ---- Notice ----

        private static void ServerNotice(string id, int reward, Assets.Farm.Scripts.Notice.AutoPopUp popUp)
        {
            // Sends the notice through ServerSet, so the server gives it with the next login.
            ServerSet("Notice", new Assets.Farm.Scripts.Notice.NoticeData { Id = id, Body = "Harvest week", Reward = reward, AutoPopUp = popUp });
        }

        [Fact]
        public void NoticeOfEveryLaunchPaysItsDiamondsOnceAndShowsAgainNextLaunch()
        {
            string data = NewDataRoot();
            StartPastTutorial(data);
            ServerNotice("n1", 3, Assets.Farm.Scripts.Notice.AutoPopUp.EveryLaunch);
            // The notice is saved on the server so the next launch picks it up.
            Save();

            StartFresh(data);
            var notice = WaitFor<NoticeSceneController>("NoticeScene");
            Assert.Equal("Harvest week", TextOf(notice, "Mask/Notice/Body/Panel/Text"));
            Assert.Equal("3", TextOf(notice, "Mask/Notice/btn_reward/Diamond/Amount"));
            int diamonds = GameDataManager.MyGameData.Diamond;
            TestGame.Click("NoticeScene", "Mask/Notice/btn_reward");
            // A second tap on the reward button does not pay again: the diamonds rise by 3 only.
            TestGame.Click("NoticeScene", "Mask/Notice/btn_reward");
            TestGame.RunUntil(() => !IsOpen("NoticeScene"), 5, "the notice to close");
            Assert.Equal(diamonds + 3, GameDataManager.MyGameData.Diamond);
            Save();

            StartFresh(data);
            notice = WaitFor<NoticeSceneController>("NoticeScene");
            // On the next launch the paid notice shows again, but with the plain OK button in
            // place of the reward.
            Assert.False(Part(notice, "Mask/Notice/btn_reward").gameObject.activeSelf);
            Assert.True(Part(notice, "Mask/Notice/btn_ok").gameObject.activeSelf);
        }

        [Fact]
        public void NoticeShownOnlyOnceStaysClosedNextLaunch()
        {
            string data = NewDataRoot();
            StartPastTutorial(data);
            ServerNotice("n2", 0, Assets.Farm.Scripts.Notice.AutoPopUp.OnlyOnce);
            Save();

            StartFresh(data);
            WaitFor<NoticeSceneController>("NoticeScene");
            TestGame.Click("NoticeScene", "Mask/Notice/btn_ok");
            TestGame.RunUntil(() => !IsOpen("NoticeScene"), 5, "the notice to close");
            Save();

            StartFresh(data);
            // Three seconds of play give the notice time to appear if it were going to.
            Player.Run(3f);
            Assert.False(IsOpen("NoticeScene"));
        }

        // ---- Gift code ----

        private static void EnterCode(SettingsSceneController settings, string code)
        {
            var input = Part(settings, "Mask/Panel/Exchange").GetComponent<InputField>();
            // Sets the text and fires the end-of-edit event as typing would, so the screen takes
            // the code before the exchange button is tapped.
            input.text = code;
            input.onEndEdit.Invoke(code);
            TestGame.Click("SettingsScene", "Mask/Panel/Exchange/btn_exchange");
        }

        [Fact]
        public void GiftCodeFromSettingsCreditsCurrenciesDecorationsAndGoods()
        {
            StartPastTutorial();
            // The code's rewards are JSON reward items with fixed amounts and certain odds: 10
            // diamonds, 200 coins, one decoration 42 and 4 of goods 0, as the assertions below
            // read them.
            TestGame.Server.State.AddGiftCodes("SPRING24=[{\"Type\":100,\"Id\":2,\"MinAmount\":10,\"MaxAmount\":10,\"Probability\":1},"
                + "{\"Type\":100,\"Id\":1,\"MinAmount\":200,\"MaxAmount\":200,\"Probability\":1},"
                + "{\"Type\":1,\"Id\":42,\"MinAmount\":1,\"MaxAmount\":1,\"Probability\":1},"
                + "{\"Type\":2,\"Id\":0,\"MinAmount\":4,\"MaxAmount\":4,\"Probability\":1}]");
            int diamonds = GameDataManager.MyGameData.Diamond;
            int money = GameDataManager.MyGameData.Money;
            int wheat = GameDataManager.MyGameData.GoodsStock[0];

            var settings = Open<SettingsSceneController>("SettingsScene");
            EnterCode(settings, "SPRING24");
            var exchange = WaitFor<ExchangeSceneController>("ExchangeScene");
            // The exchange scene replaces the settings screen.
            Assert.False(IsOpen("SettingsScene"));
            Assert.Equal(diamonds + 10, GameDataManager.MyGameData.Diamond);
            Assert.Equal(money + 200, GameDataManager.MyGameData.Money);
            Assert.Equal(wheat + 4, GameDataManager.MyGameData.GoodsStock[0]);
            Assert.Equal(1, GameDataManager.MyGameData.DecorationStorage.Single(d => d.ID == 42).StorageCount);
            // One row per reward: four in all.
            Assert.Equal(4, Part(exchange, "Mask/Panel/Content").childCount);
        }

        [Fact]
        public void ShortUnknownOrUsedGiftCodesAreRefused()
        {
            StartPastTutorial();
            TestGame.Server.State.AddGiftCodes("ONCE24=[{\"Type\":100,\"Id\":2,\"MinAmount\":1,\"MaxAmount\":1,\"Probability\":1}]");
            int diamonds = GameDataManager.MyGameData.Diamond;
            var settings = Open<SettingsSceneController>("SettingsScene");

            EnterCode(settings, "ABC");
            // The three-letter code is refused on the device with a tip.
            Assert.Contains("Invalid code, please check it and try again.", Tips());
            EnterCode(settings, "NOSUCHCODE");
            var button = Part(settings, "Mask/Panel/Exchange/btn_exchange").GetComponent<Button>();
            // An unknown code goes to the server; the button stays disabled until the answer comes
            // back, and no exchange scene opens.
            Assert.False(button.enabled);
            TestGame.RunUntil(() => button.enabled, 10, "the server's answer");
            Assert.False(IsOpen("ExchangeScene"));
            EnterCode(settings, "ONCE24");
            WaitFor<ExchangeSceneController>("ExchangeScene");
            TestGame.Click("ExchangeScene", "Mask/Panel/BtnClose");
            Player.Run(1f);

            settings = Open<SettingsSceneController>("SettingsScene");
            EnterCode(settings, "ONCE24");
            Player.Run(3f);
            // A used code keeps the settings open and pays nothing more: diamonds stay one above
            // the start.
            Assert.True(IsOpen("SettingsScene"));
            Assert.Equal(diamonds + 1, GameDataManager.MyGameData.Diamond);
        }

        // ---- Sign points ----

        [Fact]
        public void SignPointsBuyAGiftPackageWithTwoTapsAfterTheRulesShowOnce()
        {
            string data = NewDataRoot();
            StartPastTutorial(data);
            // The package costs 10 sign points and pays exactly 7 diamonds.
            var package = new GiftPackage
            {
                Guid = "pkg1",
                Points = 10,
                Rewards = new List<RewardItem> { new RewardItem { Type = 100, Id = 2, MinAmount = 7, MaxAmount = 7, Probability = 1, ShowWeight = 1 } }
            };
            ServerSet("SignEvents", new List<SignEventData>
            {
                new SignEventData
                {
                    Guid = "ev1", Description = "Christmas", HowToPlay = "Visit friends' trees",
                    StartTime = GameDataManager.LoginServerTime.AddDays(-1), EndTime = GameDataManager.LoginServerTime.AddDays(3),
                    GiftPackages = new List<GiftPackage> { package }
                }
            });
            Save();

            // The next launch shows the sign points button.
            StartFresh(data);
            int diamonds = GameDataManager.MyGameData.Diamond;
            GameObject points = PlaySceneController.Instance.transform.Find("PlaySceneUi/OwnerUi/BtnSignPoints").gameObject;
            TestGame.Click(points);
            var help = WaitFor<GiftBoxHelpSceneController>("GiftBoxHelpScene");
            Assert.Equal("Christmas", help.ContentText1.text);
            Assert.Equal("Visit friends' trees", help.ContentText2.text);
            TestGame.Click("GiftBoxHelpScene", "Mask");
            var box = WaitFor<GiftBoxSceneController>("GiftBoxScene");
            Transform card = Part(box, "Mask/BoxContent").GetChild(0);
            Assert.Equal("X10", card.Find("Icon/Amount").GetComponent<Text>().text);
            var exchange = card.Find("btn_exchange").GetComponent<Button>();

            // Short of points: two taps, then the refusal.
            TestGame.Click(exchange.gameObject);
            // The first tap only asks for confirmation; the second one refuses for lack of points.
            Assert.Contains("Tap again to confirm", Tips());
            TestGame.Click(exchange.gameObject);
            Assert.Contains("Not enough balance.", Tips());
            Assert.False(IsOpen("ExchangeScene"));

            // Signing at friends' trees adds points as BuildingProperty does.
            GameDataManager.MyGameData.SignPoint += 9;
            TestGame.Click(exchange.gameObject);
            TestGame.Click(exchange.gameObject);
            WaitFor<ExchangeSceneController>("ExchangeScene");
            Assert.Equal(2, GameDataManager.MyGameData.SignPoint);
            Assert.Equal(diamonds + 7, GameDataManager.MyGameData.Diamond);

            // The help button shows the rules again; the close button leaves the box.
            TestGame.Click("ExchangeScene", "Mask/Panel/BtnClose");
            TestGame.Click("GiftBoxScene", "Mask/BtnHelp");
            WaitFor<GiftBoxHelpSceneController>("GiftBoxHelpScene");
            TestGame.Click("GiftBoxHelpScene", "Mask");
            TestGame.Click("GiftBoxScene", "Mask/BtnClose");
            TestGame.RunUntil(() => !IsOpen("GiftBoxScene") && !IsOpen("GiftBoxHelpScene"), 10, "the box to close");

            // The rules open by themselves only the first time.
            TestGame.Click(points);
            WaitFor<GiftBoxSceneController>("GiftBoxScene");
            Assert.False(IsOpen("GiftBoxHelpScene"));
        }

        // ---- Video ads ----

        [Fact]
        public void VideoAdEarnsAByCountRewardPaidOnOk()
        {
            StartPastTutorial();
            // Three seconds of play let the video button appear.
            Player.Run(3f);
            Transform entry = PlaySceneController.Instance.transform.Find("PlaySceneUi/ButtonContent/btn_videoAd");
            Assert.True(entry.gameObject.activeSelf);
            TestGame.Click(entry.gameObject);
            var video = WaitFor<VideoAdSceneController>("VideoScene");
            Assert.True(Part(video, "Root/Info/WillGetRewards").gameObject.activeSelf);

            TestGame.Click(Part(video, "Root/BtnPlay").gameObject);
            // Finishing the ad stores its reward on the game data; it stays there until it is
            // paid.
            TestGame.RunUntil(() => GameDataManager.MyGameData.VideoAdReward != null, 10, "the ad to finish");
            Player.Run(0.2f);
            RewardItem reward = GameDataManager.MyGameData.VideoAdReward;
            Assert.Equal(1, GameDataManager.MyGameData.VideoViewCountToday);
            Assert.True(Part(video, "Root/Info/GotRewards").gameObject.activeSelf);
            // The amount shown is an x followed by the reward's amount.
            Assert.Equal("x" + reward.Amount, TextOf(video, "Root/Info/GotRewards/Icon/Amount"));
            int money = GameDataManager.MyGameData.Money;
            int diamonds = GameDataManager.MyGameData.Diamond;

            // The same button now accepts the reward: it pays and clears VideoAdReward.
            TestGame.Click(Part(video, "Root/BtnPlay").gameObject);
            Player.Run(3f);
            Assert.Null(GameDataManager.MyGameData.VideoAdReward);
            // Reward id 1 pays coins and id 2 diamonds; the other currency must stay the same.
            Assert.Equal(money + (reward.Id == 1 ? reward.Amount : 0), GameDataManager.MyGameData.Money);
            Assert.Equal(diamonds + (reward.Id == 2 ? reward.Amount : 0), GameDataManager.MyGameData.Diamond);
        }

        [Fact]
        public void VideoAdRewardIsPaidOnCloseAndTheDailyCapStopsViews()
        {
            StartPastTutorial();
            // A reward pending from an earlier view is paid when the scene is closed.
            GameDataManager.MyGameData.VideoAdReward = new RewardItem { Type = 100, Id = 2, Amount = 3 };
            int diamonds = GameDataManager.MyGameData.Diamond;
            var video = Open<VideoAdSceneController>("VideoScene");
            TestGame.Click(Part(video, "Root/BtnClose").gameObject);
            Player.Run(3f);
            Assert.Equal(diamonds + 3, GameDataManager.MyGameData.Diamond);
            Assert.False(IsOpen("VideoScene"));

            // With today's view time and the count at the configured maximum, the daily cap is
            // reached.
            GameDataManager.MyGameData.LastVideoViewTime = GameDataManager.LoginServerTime;
            GameDataManager.MyGameData.VideoViewCountToday = Assets.Farm.Scripts.Config.ConfigModel.VideoAdsMaxViewCount;
            // The cap hides the button only when the video state is refreshed.
            PlaySceneController.RefreshVideoAdState();
            Assert.False(PlaySceneController.Instance.transform.Find("PlaySceneUi/ButtonContent/btn_videoAd").gameObject.activeSelf);
            video = Open<VideoAdSceneController>("VideoScene");
            Assert.True(Part(video, "Root/Info/Message").gameObject.activeSelf);
            Assert.False(Part(video, "Root/BtnPlay/Play").gameObject.activeSelf);
            // At the cap the scene shows its message, and the button only closes the scene without
            // a new reward.
            TestGame.Click(Part(video, "Root/BtnPlay").gameObject);
            Player.Run(1f);
            Assert.False(IsOpen("VideoScene"));
            Assert.Null(GameDataManager.MyGameData.VideoAdReward);
        }

        // ---- In-app purchases ----

        [Fact]
        public void DiamondShopRefusesTheUnpaidPurchaseAndCreditsThePaidOne()
        {
            StartPastTutorial();
            // Earlier recorded calls are dropped so that Single below sees only this purchase.
            AppsFlyer.ClearCalls();
            TestGame.Click(PlaySceneController.Instance.transform.Find("PlaySceneUi/OwnerUi/Top/DiamondUi/BtnAdd").gameObject);
            var shop = WaitFor<IAPSceneController>("IAPScene");
            Transform slot = Part(shop, "Mask/IAP/zuanshi/jinbi1");
            Assert.True(slot.parent.gameObject.activeSelf);
            // The diamond button opens the diamond tab with the coin tab hidden.
            Assert.False(Part(shop, "Mask/IAP/jinbi").gameObject.activeSelf);
            Assert.Equal("20", slot.Find("Text_Quantity").GetComponent<Text>().text);
            Assert.Equal("150", TextOf(shop, "Mask/IAP/zuanshi/jinbi3/Text_Quantity"));
            int diamonds = GameDataManager.MyGameData.Diamond;

            TestGame.Click(slot.gameObject);
            // An unapproved purchase pays nothing.
            Assert.Equal(diamonds, GameDataManager.MyGameData.Diamond);

            StandInStore.ApproveNextPurchase();
            TestGame.Click(slot.gameObject);
            Assert.Equal(diamonds + 20, GameDataManager.MyGameData.Diamond);
            Assert.Contains("Diamond +20", Tips());
            Assert.False(GameDataManager.Vip);
            AppsFlyerCall purchase = AppsFlyer.Calls.Single(c => c.Method == "trackRichEvent");
            Assert.Equal("af_purchase", purchase.Arguments[0]);
            // The purchase is reported once with the slot's revenue as text.
            Assert.Equal("0.99", ((Dictionary<string, string>)purchase.Arguments[1])["af_revenue"]);
            // The first purchase asks for a rating.
            WaitFor<RateSceneController>("RateUs");
        }

        [Fact]
        public void CoinPurchaseMakesThePlayerVipAndRecordsItsOrder()
        {
            StartPastTutorial();
            var shop = Open<IAPSceneController>("IAPScene");
            TestGame.Click("IAPScene", "Mask/BtnCoins");
            Assert.True(Part(shop, "Mask/IAP/jinbi").gameObject.activeSelf);
            Assert.True(shop.BtnCoinsOn.gameObject.activeSelf);
            int money = GameDataManager.MyGameData.Money;
            StandInStore.ApproveNextPurchase();
            TestGame.Click("IAPScene", "Mask/IAP/jinbi/jinbi2");
            // The coin slot pays 1200 coins and makes the player VIP.
            Assert.Equal(money + 1200, GameDataManager.MyGameData.Money);
            Assert.True(GameDataManager.Vip);
            // The purchase records exactly one order id, starting with GPA.
            Assert.StartsWith("GPA.", GameDataManager.MyGameData.PayOrderId.Single());
            // After the purchase the contact address switches to the VIP one.
            Assert.Equal("vip.android@farmgame.example", GameDataManager.Email);
            TestGame.Click("IAPScene", "Mask/BtnDiamonds");
            Assert.True(Part(shop, "Mask/IAP/zuanshi").gameObject.activeSelf);
            TestGame.Click("IAPScene", "Mask/BtnClose");
            TestGame.RunUntil(() => !IsOpen("IAPScene"), 5, "the shop to close");
        }

        [Fact]
        public void PromotionShowsItsBonusAndCountdownAndItsPurchaseBringsTheGifts()
        {
            string data = NewDataRoot();
            StartPastTutorial(data);
            ServerSet("Promotions", new List<PromotionItem>
            {
                new PromotionItem
                {
                    // A bonus rate of 0.5 adds half; the end time lies five hours and a second
                    // after the login, so the countdown reads 04 or 05 hours.
                    Id = "Gift1", Tag = "spring", BounesRate = 0.5f,
                    StartTime = GameDataManager.LoginServerTime.AddDays(-1), EndTime = GameDataManager.LoginServerTime.AddHours(5).AddSeconds(1),
                    Gift = new List<RewardItem>
                    {
                        new RewardItem { Type = 1, Id = 42, MaxAmount = 2 },
                        new RewardItem { Type = 2, Id = 0, MaxAmount = 5 }
                    }
                }
            });
            Save();

            // The next launch shows the sale with its countdown.
            StartFresh(data);
            // Two seconds of play let the sale button and its countdown appear.
            Player.Run(2f);
            Transform sale = PlaySceneController.Instance.transform.Find("PlaySceneUi/ButtonContent/btn_sale");
            Assert.True(sale.gameObject.activeSelf);
            Assert.Matches(@"^0[45]:\d\d:\d\d$", sale.Find("countdown/Time").GetComponent<Text>().text);
            TestGame.Click(sale.gameObject);
            var bonus = WaitFor<BonusSceneController>("BonusScene");
            Transform card = bonus.BonusContent.GetChild(0);
            Assert.Equal("100", card.Find("Original/Original_Quantity").GetComponent<Text>().text);
            // The total is the original times one plus the rate: 100 times 1.5 gives 150, shown as
            // +50%.
            Assert.Equal("150", card.Find("Total/Total_Quantity").GetComponent<Text>().text);
            Assert.Equal("+50%", card.Find("Bonus_Rate/Text").GetComponent<Text>().text);
            Assert.Equal("$0.01", card.Find("btn_buy/Text_Price").GetComponent<Text>().text);
            // One child per gift item: two.
            Assert.Equal(2, card.Find("itemsContent").childCount);
            Assert.Matches(@"^0[45]:\d\d:\d\d$", TextOf(bonus, "Mask/Countdown/Text_Countdown"));
            int diamonds = GameDataManager.MyGameData.Diamond;
            int wheat = GameDataManager.MyGameData.GoodsStock[0];

            var buy = card.Find("btn_buy").GetComponent<Button>();
            TestGame.Click(buy.gameObject);
            // An unapproved tap pays nothing.
            Assert.Equal(diamonds, GameDataManager.MyGameData.Diamond);
            StandInStore.ApproveNextPurchase();
            TestGame.Click(buy.gameObject);
            // The approved purchase pays the 150 diamonds together with both gifts.
            Assert.Equal(diamonds + 150, GameDataManager.MyGameData.Diamond);
            Assert.Equal(wheat + 5, GameDataManager.MyGameData.GoodsStock[0]);
            Assert.Equal(2, GameDataManager.MyGameData.DecorationStorage.Single(d => d.ID == 42).StorageCount);
        }

        // ---- Rating and attribution ----

        [Fact]
        public void RatePromptAfterTwoDaysThenTheRatingPaysDiamondsOnce()
        {
            string data = NewDataRoot();
            StartPastTutorial(data);
            // A first login 49 hours back is more than two days before this login, so the next
            // launch shows the prompt.
            GameDataManager.MyGameData.FirstLoginTime = GameDataManager.LoginServerTime.AddHours(-49);
            Save();

            StartFresh(data);
            WaitFor<RateSceneController>("RateUs");
            // Showing the prompt stamps PopupRateTime.
            Assert.NotEqual(DateTime.MinValue, GameDataManager.MyGameData.PopupRateTime);
            TestGame.Click("RateUs", "Mask/Panel/BtnRate");
            Assert.True(GameDataManager.MyGameData.IsRateUs);
            // Rating opens the store page and sets IsRateUs.
            Assert.NotNull(Application.LastOpenedUrl);
            int diamonds = GameDataManager.MyGameData.Diamond;

            // Back from the store page, the game thanks with the rate reward.
            Player.Pause(true);
            Player.Pause(false);
            var box = UnityEngine.Object.FindObjectOfType<MessageBox>();
            TestGame.Click(box.BtnYes.gameObject);
            Assert.Equal(diamonds + 5, GameDataManager.MyGameData.Diamond);
            Assert.True(GameDataManager.MyGameData.IsRateReward);
            // A later resume does not show the box again, since IsRateReward is set.
            Player.Pause(true);
            Player.Pause(false);
            Assert.False(box.Box.activeSelf);
        }

        [Fact]
        public void SupportMailFromTheRatePromptTagsVipPlayers()
        {
            StartPastTutorial();
            Open<RateSceneController>("RateUs");
            TestGame.Click("RateUs", "Mask/Panel/BtnContact");
            // Without payment the subject has no VIP tag; %5B and %5D are the URL-encoded square
            // brackets.
            Assert.StartsWith("mailto:support.android@farmgame.example", Application.LastOpenedUrl);
            Assert.DoesNotContain("%5BVIP%5D", Application.LastOpenedUrl);
            // A paying player counts as VIP, so the next mail goes to the VIP address with the
            // tag.
            GameDataManager.MyGameData.Pay = true;
            TestGame.Click("RateUs", "Mask/Panel/BtnContact");
            Assert.StartsWith("mailto:vip.android@farmgame.example?subject=%5BVIP%5D", Application.LastOpenedUrl);
            // Contacting support sets CancelRateUs.
            Assert.True(GameDataManager.MyGameData.CancelRateUs);
            TestGame.Click("RateUs", "Mask/Panel/BtnClose");
            TestGame.RunUntil(() => !IsOpen("RateUs"), 5, "the prompt to close");
        }

        [Fact]
        public void AttributionKnowsThePlayerFromTheLogin()
        {
            // Calls are cleared before the start so every recorded call comes from this login.
            AppsFlyer.ClearCalls();
            StartPastTutorial();
            // The attribution library gets the player's ShortId as its customer id, and its init
            // call is recorded.
            Assert.Contains(AppsFlyer.Calls, c => c.Method == "setCustomerUserID" && (string)c.Arguments[0] == GameDataManager.MyPlayerData.ShortId);
            Assert.Contains(AppsFlyer.Calls, c => c.Method == "init");
        }
    }
}
