extern alias ServerSide;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Controllers;
using JallaRio.Framework;
using UnityEngine;
using Xunit;
using StandInServer = ServerSide::GameServer.StandInServer;

// The engine stand-in and the game keep static state, as one Unity player does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as the host does, on a fresh data folder and a fresh game-server stand-in.
    /// </summary>
    public static class TestGame
    {
        public static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Config.txt");

        public static StandInServer Server { get; private set; }

        /// <summary>
        /// A new engine with a new data folder: what a fresh install sees.
        /// </summary>
        public static string FreshEngine(string dataRoot = null)
        {
            StopServer();
            Player.Reset();
            // A Unity player has one Game for its life; a test that starts again begins a new player.
            typeof(JallaRio.Framework.Game).GetProperty("Current").SetValue(null, null);
            typeof(ConfigModel).GetField("_isLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // The farm a previous player held in memory is gone with its process.
            foreach (string name in new[] {"DataId", "_gameData", "_visitData", "GameMode", "MyPlayerData", "LoginServerTimeSync",
                         "Initialized", "DownloadedGameDataFromServer", "NoticeData", "Promotions", "SignEvents", "NoticePopup"})
            {
                FieldInfo field = typeof(GameDataManager).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            // And the gesture handlers that farms of that process subscribed and never took back.
            foreach (FieldInfo field in typeof(HedgehogTeam.EasyTouch.EasyTouch).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(null, null);
                }
            }
            // And the recommended players, loaded again from the new player's storage when asked for.
            typeof(RecommendManager).GetField("_recommends", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // And the log uploader's folder, cache and upload in flight (an upload cut off by the
            // old engine would hold every later one until its five seconds are up).
            foreach (string name in new[] {"_initialized", "_uploadingLog", "_instance"})
            {
                FieldInfo field = typeof(JallaRio.Manager.LogManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            // And the answers of the old process's requests still waiting for its main loop.
            ((System.Collections.Generic.Queue<Action>)typeof(ProtoCoder.Protodata.UnityThreadHelper)
                .GetField("_pending", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // And the buildings that did not fit the previous farm.
            typeof(JallaRio.Manager.BuildingManager).GetField("TollBreakdownList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // And the stall it had entered or meant to, and the handlers its scenes left on the
            // stall and network events, which start as empty handlers.
            foreach (Type type in new[] {typeof(StallManager), typeof(JallaRio.ServiceClient.Gateway)})
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && field.GetValue(null) != null)
                    {
                        var parameters = field.FieldType.GetMethod("Invoke").GetParameters()
                            .Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType)).ToArray();
                        field.SetValue(null, System.Linq.Expressions.Expression.Lambda(field.FieldType, System.Linq.Expressions.Expression.Empty(), parameters).Compile());
                    }
                }
            }
            foreach (string name in new[] {"StallId", "EnteredStall", "_stallShown", "_buyingPositions", "_willEnterStall", "_doingReset"})
            {
                FieldInfo field = typeof(StallManager).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            // And the tutorial's touch bookkeeping, the shop's and the friends panel's state and the clipboard.
            GuideController.GuideNow = false;
            Assets.Farm.Scripts.Controller.StoreController.IsExpand = false;
            FriendsUiController.IsExpand = false;
            BuildingProperty.Clipboard = null;
            BuildingProperty.GoClipboardList = null;
            // So does the last toast the message box remembers, timed by the old engine's clock.
            typeof(JallaRio.Components.MessageBox).GetField("_lastMsg", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            dataRoot = dataRoot ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Application.SetDataRoot(dataRoot);
            return dataRoot;
        }

        public static void StartServer(string dataDir = null)
        {
            Server = StandInServer.Start(dataDir, 0, ConfigPath);
            Environment.SetEnvironmentVariable("LOGIN_SERVER_URL", Server.LoginUrl);
        }

        public static void StopServer()
        {
            if (Server != null)
            {
                Server.Stop();
                Server = null;
            }
        }

        /// <summary>
        /// Another player, known to the servers as if it had logged in from its own device.
        /// </summary>
        public static string NewPlayer(string deviceId)
        {
            lock (Server.State.SyncRoot)
            {
                return Server.State.CreatePlayer(deviceId).Data.Guid;
            }
        }

        /// <summary>
        /// The start as the host does it: scenes and prefabs registered, the server up (its state
        /// kept under the data folder), the boot camera with Game, frames until the farm is open.
        /// </summary>
        public static void StartToFarm(string dataRoot = null)
        {
            dataRoot = FreshEngine(dataRoot);
            // Cached prefabs belong to the previous player's engine.
            ((System.Collections.IDictionary)typeof(JallaRio.Framework.Manager.PrefabManager)
                .GetField("CachedPrefab", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Host.GameStart.Register();
            StartServer(Path.Combine(dataRoot, "server"));
            Host.GameStart.Boot();
            RunUntil(FarmOpen, 60, "the farm to open");
        }

        /// <summary>
        /// The farm of a returning player past the tutorial: the first start saves it with the
        /// tutorial over (and what prepare sets), the second loads that save. Returns its data folder.
        /// </summary>
        public static string ReturningFarm(Action<GameData> prepare = null, string dataRoot = null)
        {
            dataRoot = dataRoot ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            StartToFarm(dataRoot);
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            if (prepare != null)
            {
                prepare(GameDataManager.MyGameData);
            }
            Save();
            StartToFarm(dataRoot);
            return dataRoot;
        }

        /// <summary>
        /// Saves the game as one of the tutorial's save points does.
        /// </summary>
        public static void Save()
        {
            GuideController.CanSaveData = true;
            bool? saved = null;
            GameDataManager.SaveData(true, ok => saved = ok, true);
            RunUntil(() => saved.HasValue, 20, "the save");
            Assert.True(saved.Value);
        }

        public static bool FarmOpen()
        {
            var game = JallaRio.Framework.Game.Current;
            return game != null && game.SceneManager != null && game.SceneManager.IsActivate("PlayScene")
                && Assets.Farm.Scripts.Data.GameDataManager.Initialized && JallaRio.Controllers.PlaySceneController.Instance != null;
        }

        /// <summary>
        /// All the exp the player has earned: the levels passed and the exp into the current one.
        /// </summary>
        public static int TotalExp()
        {
            var data = GameDataManager.MyGameData;
            int total = data.Exp;
            for (int level = 1; level < data.Level; level++)
            {
                total += Assets.Farm.Scripts.ValuesManager.GetLevelExp(level);
            }
            return total;
        }

        /// <summary>
        /// A finger presses a ring icon, drags it over the world points and lifts, one frame a step.
        /// </summary>
        public static void DragIcon(Assets.Farm.Scripts.Controller.SectorButtonController icon, params Vector3[] over)
        {
            var e = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) {position = icon.transform.position};
            UnityEngine.EventSystems.ExecuteEvents.Execute(icon.gameObject, e, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
            foreach (Vector3 world in over)
            {
                Vector2 screen = Camera.main.WorldToScreenPoint(world);
                e.delta = screen - e.position;
                e.position = screen;
                UnityEngine.EventSystems.ExecuteEvents.Execute(icon.gameObject, e, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
                Player.Frame(1f / 30f);
            }
            UnityEngine.EventSystems.ExecuteEvents.Execute(icon.gameObject, e, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
            Player.Frame(1f / 30f);
        }

        /// <summary>
        /// A finger taps what the screen shows: a pointer click through the EventSystem, taken by
        /// the object or the first parent that handles clicks, as Unity's input module sends it.
        /// </summary>
        public static void Click(GameObject go)
        {
            Assert.True(go.activeInHierarchy, go.name + " is not shown");
            var e = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) {position = go.transform.position};
            Assert.NotNull(UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(go, e, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler));
            Player.Frame(1f / 30f);
        }

        /// <summary>
        /// Taps the object at the path below the named scene's root.
        /// </summary>
        public static void Click(string scene, string path)
        {
            Transform t = JallaRio.Framework.Game.Current.SceneManager.GetScene(scene).transform.Find(path);
            Assert.True(t != null, scene + " has no " + path);
            Click(t.gameObject);
        }

        public static bool LoadConfig()
        {
            return ConfigModel.LoadConfig(File.ReadAllText(ConfigPath));
        }

        /// <summary>
        /// Runs frames until done holds, failing the test after the given seconds of game time.
        /// </summary>
        public static void RunUntil(Func<bool> done, float seconds = 30f, string what = "the condition")
        {
            // The servers answer in real time: on a busy machine the frames may outrun them, so the
            // wait also lasts at least as many real seconds.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            bool ok = Player.RunUntil(done, seconds, 1f / 30f);
            while (!ok && watch.Elapsed.TotalSeconds < seconds)
            {
                Player.Frame(1f / 30f);
                System.Threading.Thread.Sleep(5);
                ok = done();
            }
            Assert.True(ok, "timed out waiting for " + what);
        }
    }
}
