using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Farm.Scripts.Data;
using JallaRio.Controllers;
using JallaRio.Framework;
using JallaRio.Framework.Controller;
using JallaRio.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start, as the host runs it: Game → LoadingSence → login and loading → PlayScene.
    /// </summary>
    public class StartTests : IDisposable
    {
        public void Dispose()
        {
            TestGame.StopServer();
        }

        /// <summary>
        /// Resolves the path below the PlayScene root and reads its Text. A missing scene, child or
        /// component throws, which fails the test.
        /// </summary>
        private static string HudText(string path)
        {
            return GameObject.Find("PlayScene").transform.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void NewGuestReachesTheOpenFarm()
        {
            TestGame.StartToFarm();
            var player = GameDataManager.MyPlayerData;
            Assert.False(string.IsNullOrEmpty(player.Guid));
            // A new farm: level 1, 300 coins, 35 diamonds, shown on the HUD.
            Assert.Equal(1, GameDataManager.GameData.Level);
            Assert.Equal(300, GameDataManager.GameData.Money);
            Assert.Equal(35, GameDataManager.GameData.Diamond);
            Assert.Equal("300", HudText("PlaySceneUi/OwnerUi/Top/MoneyUi/Text"));
            Assert.Equal("35", HudText("PlaySceneUi/OwnerUi/Top/DiamondUi/Text"));
            // BuildingManager rebuilt the save's buildings under the scene.
            Assert.True(GameObject.Find("BuildingParent").transform.childCount >= GameDataManager.GameData.Buildings.Count);
            Assert.NotEmpty(GameDataManager.GameData.Buildings);
            // Reads of the server state take its SyncRoot lock, as TestGame.NewPlayer does.
            lock (TestGame.Server.State.SyncRoot)
            {
                Assert.NotNull(TestGame.Server.State.FindPlayer(player.Guid));
            }
        }

        [Fact]
        public void SecondStartOnTheSameDataLogsInAsTheSamePlayerAndLoadsTheSavedFarm()
        {
            // One fixed folder for both starts, so the second start finds the client data and the
            // server state (kept under "server") left by the first.
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            TestGame.StartToFarm(data);
            string guid = GameDataManager.MyPlayerData.Guid;
            // Adds 7 to the 300 coins of a new farm. A loaded 307 then shows the change came
            // through the save.
            GameDataManager.Income(CurrencyType.Money, 7, IncomeReason.Gift);
            // The tutorial lets the game save at its steps; here the save runs as one of them would.
            GuideController.CanSaveData = true;
            bool? saved = null;
            // SaveData answers through the callback. saved stays null until it runs, so the wait
            // polls HasValue and the assert then checks the result.
            GameDataManager.SaveData(true, ok => saved = ok, true);
            TestGame.RunUntil(() => saved.HasValue, 20, "the save");
            Assert.True(saved.Value);

            // The engine and in-memory farm are wiped again; only the folder keeps the first
            // start's data.
            TestGame.StartToFarm(data);
            Assert.Equal(guid, GameDataManager.MyPlayerData.Guid);
            Assert.Equal(307, GameDataManager.GameData.Money);
        }

        [Fact]
        public void PopupsStackOnTheFarmAndCloseWithTheirParameters()
        {
            TestGame.StartToFarm();
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            scenes.Popup("SettingsScene", new Dictionary<string, object> {{"From", "test"}});
            TestGame.RunUntil(() => scenes.IsActivate("SettingsScene"), 20, "the popup");
            // A popup stacks over the farm instead of closing it.
            Assert.True(scenes.IsActivate("PlayScene"));
            BaseSceneController settings = scenes.GetScene("SettingsScene");
            Assert.True(settings.IsPopup);
            Assert.Equal("test", settings.GetParam<string>("From"));
            // A key that was never passed falls back to the given default.
            Assert.Equal("none", settings.GetParam("Missing", "none"));

            // Closed and opened again before the close is handled, it stays shown.
            settings.Close();
            scenes.Popup("SettingsScene");
            // Half a second of frames lets the close and the reopen both be handled before the
            // check.
            Player.Run(0.5f);
            Assert.True(scenes.IsActivate("SettingsScene") && settings.gameObject.activeSelf);

            settings.Close(true);
            TestGame.RunUntil(() => scenes.GetScene("SettingsScene") == null, 20, "the popup to unload");
            Assert.False(scenes.IsActivate("SettingsScene"));
            Assert.True(scenes.IsActivate("PlayScene"));

            // A restart while a popup loads: the popup is unloaded once it lands.
            scenes.Popup("SettingsScene");
            // Three frames at 30 per second, so the restart below comes while the popup is still
            // loading.
            for (int i = 0; i < 3; i++)
            {
                Player.Frame(1f / 30f);
            }
            JallaRio.Framework.Game.Current.Restart();
            TestGame.RunUntil(() => scenes.IsActivate("LoadingSence"), 20, "the restart");
            Player.Run(0.5f);
            // Asks Unity's own scene list rather than the scene manager, so the loaded scene
            // itself must be gone.
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("SettingsScene").IsValid());

            // With no scene shown, a scene navigated to without auto activation still opens.
            scenes.UnloadAll();
            scenes.NavigateTo("LoadingSence");
            TestGame.RunUntil(() => scenes.IsActivate("LoadingSence"), 20, "the loading scene");
        }

        /// <summary>
        /// Adds its name to the shared log on every Update, so the log shows the order in which
        /// Game updated the managers.
        /// </summary>
        private class Manager : IManager
        {
            private readonly List<string> _log;

            public Manager(string name, int order, List<string> log)
            {
                Name = name;
                SortOrder = order;
                _log = log;
                Enabled = true;
            }

            public string Name { get; private set; }
            public bool Initialized { get; private set; }
            public bool Enabled { get; set; }
            public int SortOrder { get; private set; }
            public void Initialize() { Initialized = true; }
            public void Update() { _log.Add(Name); }
            public void Activated() { }
            public void Deactivated(bool quit) { }
        }

        [Fact]
        public void GameUpdatesItsManagersInSortOrderAndRunsDelayedActions()
        {
            TestGame.StartToFarm();
            var log = new List<string>();
            // late and tie share order 5 and early has 1. The expected log early, late, tie means
            // lower orders run first and equal orders keep their attach order.
            var late = new Manager("late", 5, log);
            var early = new Manager("early", 1, log);
            var tie = new Manager("tie", 5, log);
            JallaRio.Framework.Game.Current.AttachManager(late);
            JallaRio.Framework.Game.Current.AttachManager(early);
            JallaRio.Framework.Game.Current.AttachManager(tie);
            Assert.True(late.Initialized && early.Initialized && tie.Initialized);
            Player.Frame(0.02f);
            Assert.Equal(new[] {"early", "late", "tie"}, log);

            bool ran = false;
            JallaRio.Framework.Game.Current.Delay(() => ran = true, 0.5f);
            // 0.3 seconds is short of the 0.5-second delay, so the action must not have run.
            // RunUntil then allows one more second.
            Player.Run(0.3f);
            Assert.False(ran);
            TestGame.RunUntil(() => ran, 1, "the delayed action");
            // Detached so these managers are no longer updated for the rest of this Game.
            JallaRio.Framework.Game.Current.DettachManager(early);
            JallaRio.Framework.Game.Current.DettachManager(late);
            JallaRio.Framework.Game.Current.DettachManager(tie);
        }
    }
}
