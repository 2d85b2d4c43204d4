/*
 * Drives the whole game start in-process against a local test server, whose state type comes from
 * the ServerSide alias, and checks what the start leaves behind: boot and restart, login routes,
 * the cached config, local and server saves, error logs and their upload, downloaded assets,
 * analytics and tracking, and memory warnings. Each test goes through Boot, which resets the
 * game's static state by reflection, starts the server, and then hands control to the host's boot.
 * An optional callback runs in between, so a test can seed server state or stored preferences that
 * the start will then read. The server's state is shared with the server's own work, so the tests
 * read and write it only through Locked, under its SyncRoot. Most checks advance the game with
 * TestGame.RunUntil or Player.Run and then assert on scenes, stored values or server rows.
 */
extern alias ServerSide;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Facebook.Unity;
using JallaRio.Controllers;
using JallaRio.Data;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using Newtonsoft.Json;
using UUNI.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ServerState = ServerSide::GameServer.ServerState;

namespace Game.Tests
{
    /// <summary>
    /// The start and its background work: boot and restart, login, the config, the save, logs,
    /// assets, analytics and tracking, memory warnings.
    /// </summary>
    public class LoadingTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the instance after each test. Stopping the server and clearing the two
        /// variables keeps one test's server, tracking URL and asset folder out of the next.
        /// </summary>
        public void Dispose()
        {
            TestGame.StopServer();
            Environment.SetEnvironmentVariable("TRACKING_SERVER_URL", null);
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", null);
        }

        /// <summary>
        /// A fresh install started as the host starts it; before runs with the server up, ahead of
        /// the boot object. The game's static state is that of a new process.
        /// </summary>
        private static string Boot(string dataRoot = null, Action<string> before = null)
        {
            // The returned root also holds the server's folder below. Passing the same root to a
            // later Boot keeps the earlier start's stored files, which the quality and config
            // cache tests depend on.
            dataRoot = TestGame.FreshEngine(dataRoot);
            ((IDictionary)typeof(PrefabManager).GetField("CachedPrefab", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // Both fields are private statics set to null by reflection. Together with the next
            // lines this makes GameDataManager look as it does in a new process: no game or visit
            // data, no player, not initialized and no server time.
            foreach (string field in new[] {"_gameData", "_visitData"})
            {
                typeof(GameDataManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            GameDataManager.MyPlayerData = null;
            GameDataManager.Initialized = false;
            GameDataManager.LoginServerTimeSync = false;
            // With this flag back at false, the log manager sets itself up again on this boot
            // instead of keeping the previous start's state.
            typeof(LogManager).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Host.GameStart.Register();
            TestGame.StartServer(Path.Combine(dataRoot, "server"));
            // Set only after StartServer, because the URL is taken from the running server.
            Environment.SetEnvironmentVariable("TRACKING_SERVER_URL", TestGame.Server.TrackingUrl);
            // The callback runs with the server already up, so it can seed server state through
            // Locked. It also runs before GameStart.Boot, so whatever it writes to PlayerPrefs,
            // CryptoPrefs or LocalStorage is what the start reads.
            if (before != null)
            {
                before(dataRoot);
            }
            // Boot returns once the start is kicked off. Callers do their own waiting, either for
            // the farm or for a dialog's text.
            Host.GameStart.Boot();
            return dataRoot;
        }

        private static void BootToFarm(string dataRoot = null, Action<string> before = null)
        {
            Boot(dataRoot, before);
            // Gives the farm up to 60 seconds. The last argument names what was awaited for
            // RunUntil's report.
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open");
        }

        private static JallaRio.Components.MessageBox MessageBox
        {
            get
            {
                // The box is found by name on every call. When no "[MessageBox]" object exists the
                // property yields null.
                var box = GameObject.Find("[MessageBox]");
                return box == null ? null : box.GetComponent<JallaRio.Components.MessageBox>();
            }
        }

        /// <summary>
        /// The text of the open dialog, or null when none is open.
        /// </summary>
        private static string Dialog()
        {
            var box = MessageBox;
            // A box that exists but is hidden counts as no dialog. That is why waiting for
            // Dialog() to equal a text also waits for the box to show.
            return box != null && box.Box.activeSelf ? box.Message.text : null;
        }

        private static void ClickYes()
        {
            // Expects an open box. With no "[MessageBox]" object the property is null and this
            // call throws.
            TestGame.Click(MessageBox.BtnYes.gameObject);
        }

        /// <summary>
        /// The open farm of a player past the tutorial, as a returning player starts it: the
        /// first start saves the farm with the tutorial over, the restart loads it.
        /// </summary>
        private static void BootPastTheGuide()
        {
            BootToFarm();
            // Marks the tutorial as finished, and allows the guide's save, before saving.
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            GuideController.CanSaveData = true;
            // The false first argument keeps this save on the device. Restart then loads it, so
            // the farm opens as it would for a returning player.
            GameDataManager.SaveData(false, null, true);
            Restart();
        }

        private static GameData LocalSave()
        {
            // An empty stored value deserializes to null, so this returns null when no local save
            // exists.
            return JsonConvert.DeserializeObject<GameData>(CryptoPrefs.GetString("Data", string.Empty));
        }

        private static GameData ServerSave()
        {
            GameData save = null;
            bool done = false;
            // The download answers through a callback. The first callback argument is ignored, and
            // a server with no save hands back null, which the upload test below waits past.
            Gateway.DownloadMapData((or, data) =>
            {
                save = data;
                done = true;
            });
            // The game is advanced until the callback sets done. Without this wait, save would
            // still be null here.
            TestGame.RunUntil(() => done, 20, "the server's save");
            return save;
        }

        private static void Restart()
        {
            JallaRio.Framework.Game.Current.Restart();
            // Waiting for the farm to close first keeps the next wait from passing at once on the
            // farm that is still open.
            TestGame.RunUntil(() => !TestGame.FarmOpen(), 10, "the restart");
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open again");
        }

        private static string[] LogFiles()
        {
            // Log files live in "___logs" under the game's persistent data path. The count is
            // taken fresh on every call.
            return Directory.GetFiles(Path.Combine(Application.persistentDataPath, "___logs"));
        }

        private static T Locked<T>(Func<ServerState, T> read)
        {
            // The server works on its own threads, so every read and write of its state takes
            // SyncRoot. Writes pass a lambda that assigns, and return the assigned value.
            lock (TestGame.Server.State.SyncRoot)
            {
                return read(TestGame.Server.State);
            }
        }

        [Fact]
        public void BootStoresTheDeviceDefaultsAndRestartGoesBackToTheLoadingScene()
        {
            BootToFarm();
            // A phone: no water effect, quality 0, both stored at once.
            Assert.False(LocalStorage.LoadObject<bool>("WaterEffectEnable"));
            // The quality key must exist after the first start, even though nothing was chosen:
            // the device default is stored at once.
            Assert.True(LocalStorage.Exists("QualityLevel"));
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.NotNull(GameObject.Find("[SceneManager]"));
            Assert.True(FB.IsInitialized);
            Assert.NotNull(GameObject.Find("[Global]"));

            var game = JallaRio.Framework.Game.Current;
            game.Restart();
            // Restart tears down "[Global]" and clears Loaded right away, before any frame runs.
            // The loading scene then comes back while PlayScene stays inactive.
            Assert.Null(GameObject.Find("[Global]"));
            Assert.False(game.Loaded);
            TestGame.RunUntil(() => game.SceneManager.IsActivate("LoadingSence"), 10, "the loading scene");
            Assert.False(game.SceneManager.IsActivate("PlayScene"));
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open again");
        }

        [Fact]
        public void AQualityChosenInTheSettingsIsTheQualityOfTheNextStart()
        {
            // A root of its own, so the second Boot below finds the quality stored by the first.
            string dataRoot = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            BootToFarm(dataRoot);
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            scenes.Popup("SettingsScene", null);
            TestGame.RunUntil(() => scenes.IsActivate("SettingsScene"), 20, "the settings");
            // The screen keeps its quality box hidden: the choice is made through its own handler.
            typeof(SettingsSceneController).GetMethod("OnQualityChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(scenes.GetScene("SettingsScene"), new object[] {2});
            // The handler applies the chosen level at once, not only at the next start.
            Assert.Equal(2, QualitySettings.GetQualityLevel());

            // Boot alone is enough here, without waiting for the farm: the stored quality is
            // applied during the start itself.
            Boot(dataRoot);
            Assert.Equal(2, JallaRio.Framework.Game.Current.QualityLevel);
            Assert.Equal(2, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void StoredQualitySettingsWinOverTheDeviceDefaults()
        {
            // The values are written before the boot reads them. They beat the phone defaults of
            // the first test, which are no water effect and quality 0.
            Boot(before: data =>
            {
                LocalStorage.SaveObject("WaterEffectEnable", true);
                LocalStorage.SaveObject("QualityLevel", 2);
            });
            Assert.True(JallaRio.Framework.Game.Current.WaterEffectEnable);
            Assert.Equal(2, JallaRio.Framework.Game.Current.QualityLevel);
            Assert.Equal(2, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void GuestLoginFillsTheGameDataAndRoutesToChatAndStallBeforeTheFarm()
        {
            BootToFarm();
            string guid = GameDataManager.MyPlayerData.Guid;
            Assert.Equal(guid, GameDataManager.DataId);
            Assert.Equal(guid, GameDataManager.GameData.DataId);
            // The login sets the server time. The next line allows a minute either way between it
            // and the test's clock.
            Assert.True(GameDataManager.LoginServerTimeSync);
            Assert.InRange((DateTime.UtcNow - GameDataManager.LoginServerTime).TotalMinutes, -1, 1);
            Assert.NotNull(GameDataManager.Promotions);
            Assert.NotNull(GameDataManager.SignEvents);
            Assert.Equal(SocialPlatform.Guest, GameDataManager.MyPlayerData.SocialPlatform);
            // The server's device record maps this device's id to the same guid the game logged in
            // with.
            Assert.Equal(guid, Locked(s => s.FindByDevice(SystemInfo.deviceUniqueIdentifier).Data.Guid));
            // The socket clients the chat and stall routes made.
            Assert.NotNull(GameObject.Find("[ChatClient]"));
            Assert.NotNull(GameObject.Find("[StallClient]"));
            Assert.True(JallaRio.Framework.Game.Current.Loaded);
            Assert.Equal(GameMode.Normal, GameDataManager.GameMode);
        }

        [Fact]
        public void AStoredSocialIdLogsInAsThatSocialPlayer()
        {
            BootToFarm(before: data =>
            {
                // The stored social id is saved before the boot, so the login picks it up and the
                // player comes back with the Facebook platform.
                PlayerPrefs.SetString("socialId", "fb-42");
                PlayerPrefs.Save();
            });
            Assert.Equal(SocialPlatform.Facebook, GameDataManager.MyPlayerData.SocialPlatform);
            Assert.Equal(GameDataManager.MyPlayerData.Guid, Locked(s => s.Players.Values.Single(p => p.Data.SocialId == "fb-42").Data.Guid));
        }

        [Fact]
        public void ForcedUpdateBlocksPlayAndAsksAgainOnResume()
        {
            // Sets a minimum version above the app's own, so the start stops at the update prompt.
            Boot(before: data => Locked(s => s.MinimumAppVersion = "9.0"));
            const string prompt = "Dear farmer, please update the game to keep playing.";
            TestGame.RunUntil(() => Dialog() == prompt, 20, "the update prompt");
            // Three more seconds of play prove the start stays blocked: no PlayScene, and no
            // player data, because the login never finishes.
            Player.Run(3);
            Assert.False(JallaRio.Framework.Game.Current.SceneManager.IsActivate("PlayScene"));
            Assert.Null(GameDataManager.MyPlayerData);

            ClickYes();
            Assert.Null(Dialog());
            // Pausing and resuming checks the version again, so the prompt comes back after it was
            // dismissed.
            Player.Pause(true);
            Player.Pause(false);
            Assert.Equal(prompt, Dialog());
        }

        [Fact]
        public void DisabledAccountShowsItsMessageAndQuits()
        {
            // The server player for this device is made, and disabled, before the boot, so the
            // first login already finds it.
            Boot(before: data => Locked(s => s.CreatePlayer(SystemInfo.deviceUniqueIdentifier).Data.Disabled = true));
            TestGame.RunUntil(() => Dialog() == "Disabled for login, please contact us for support.", 20, "the message");
            ClickYes();
            Assert.True(Player.IsQuitting);
        }

        [Fact]
        public void FailedLoginOffersRetryWhichRestarts()
        {
            // Port 1 on localhost refuses the connection, so the login fails and the retry box
            // opens.
            Boot(before: data => Environment.SetEnvironmentVariable("LOGIN_SERVER_URL", "https://localhost:1/api"));
            TestGame.RunUntil(() => Dialog() == "Connection failed", 20, "the retry box");
            Assert.Equal("Retry", MessageBox.BtnYes.GetComponentInChildren<Text>().text);

            // The URL is put back before Retry. Retry restarts the start, which reads the variable
            // again, and the farm then opens.
            Environment.SetEnvironmentVariable("LOGIN_SERVER_URL", TestGame.Server.LoginUrl);
            ClickYes();
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open after the retry");
        }

        [Fact]
        public void ASaveOfAnotherDevicesPlayerRecoversThatPlayerOnThisDevice()
        {
            string other = null;
            BootToFarm(before: data =>
            {
                // Creates a server player for another device id and returns its guid.
                other = TestGame.NewPlayer("other-device");
                // This device holds that player's farm, as after a move from the other device.
                TestGame.LoadConfig();
                var save = new GameData();
                save.Initialize();
                save.DataId = other;
                // The 777 coins mark this save, so the assertions can tell it apart from a new
                // farm.
                save.Money = 777;
                CryptoPrefs.SetString("Data", JsonConvert.SerializeObject(save));
                CryptoPrefs.Save();
            });
            Assert.Equal(other, GameDataManager.MyPlayerData.Guid);
            // The device id is stored encrypted. It now holds the other device's id, taken over
            // along with its player.
            Assert.Equal("other-device", Cryptography.Decrypt(PlayerPrefs.GetString("DeviceId")));
            Assert.Equal(777, GameDataManager.GameData.Money);
        }

        [Fact]
        public void ErrorsAreKeptOnceEachAndUploadedWhenLoading()
        {
            BootToFarm();
            // Counted before the errors, because the farm's start may already have left files.
            int before = LogFiles().Length;
            // The same error at two times is one record; logs and warnings are not kept.
            foreach (string time in new[] {"2025-01-02 03:04:05.12345", "2025-01-02 03:04:06.54321"})
            {
                // Same message, different timestamps. They are kept as one record whose count ends
                // at 2, in one new file.
                Debug.LogError("#### [Error " + time + "] Pipe burst");
            }
            Debug.LogWarning("Pipe creaks");
            Assert.Equal(before + 1, LogFiles().Length);

            Restart();
            // After the restart the upload has sent the files and removed them. The server's
            // ErrorReport row holds the message once, with Count "2".
            Assert.Empty(LogFiles());
            var row = Locked(s => s.Tables["ErrorReport"].Values.Single(r => (string)r["Message"] == "Pipe burst"));
            Assert.Equal("2", (string)row["Count"]);
        }

        [Fact]
        public void LogUploadStopsAfterThreeFailuresAndKeepsTheFiles()
        {
            BootToFarm();
            // With the server gone, every upload attempt fails.
            TestGame.StopServer();
            for (int i = 0; i < 4; i++)
            {
                Debug.LogError("Leak " + i);
            }
            int files = LogFiles().Length;
            var reported = new List<float>();
            LogManager.StartUpload(reported.Add);
            TestGame.RunUntil(() => reported.Contains(1f), 20, "the upload to end");
            // The progress is reported after each failed file and then ends at 1 after the third
            // failure. With four files, for example, it reads 0.25, 0.5, then 1, and all four
            // files stay.
            Assert.Equal(new[] {1f / files, 2f / files, 1f}, reported);
            Assert.Equal(files, LogFiles().Length);
        }

        [Fact]
        public void LogUploadGivesUpAfterFiveSecondsWithoutAnAnswer()
        {
            BootToFarm();
            Debug.LogError("Hang");
            // Port 0 picks a free port. The listener is started but never accepts, so a connection
            // made to it gets no answer.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                int port = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
                // Points the log upload's private endpoint at the silent port.
                typeof(Gateway).GetField("_logSasUri", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, "https://localhost:" + port + "/table/ErrorReport?sv=2019-02-02");
                bool ended = false;
                var clock = System.Diagnostics.Stopwatch.StartNew();
                LogManager.StartUpload(p => ended = p == 1f);
                // The high limit leaves room for the timeout itself. The next line checks that the
                // upload gave up between 5 and 10 seconds of real time.
                TestGame.RunUntil(() => ended, 600, "the upload to give up");
                Assert.InRange(clock.Elapsed.TotalSeconds, 5, 10);
                Assert.NotEmpty(LogFiles());
            }
            finally
            {
                // Stops the listener even when an assertion above fails.
                silent.Stop();
            }
        }

        [Fact]
        public void CachedConfigIsUsedUnlessOlderThanTheServers()
        {
            // A root of its own, so all three boots share the same cached workbook.
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            string cache = null;
            // The workbook is tab-separated. Renaming row 0 from Field to Meadow gives a copy that
            // can be told apart from the server's.
            string meadow = File.ReadAllText(TestGame.ConfigPath).Replace("\n0\tField\t", "\n0\tMeadow\t");
            // The cache path is taken inside the callback, where the persistent data path already
            // belongs to this root. The cache's file name is the MD5 of "Config".
            BootToFarm(data, d => cache = Path.Combine(Application.persistentDataPath, Cryptography.Md5("Config")));
            // The first start downloads the workbook and caches it under its version.
            int version = ConfigVersionOfCache(cache);
            Assert.True(version > 0);
            Assert.Equal("Field", ConfigModel.BuildingConfigs[0].Name);

            // The cache layout is ten characters of version, left-padded with '=', then the
            // workbook text. Version 37, for example, is written as "========37" followed by the
            // workbook. At the server's version this cache is used, so Meadow appears.
            File.WriteAllText(cache, version.ToString().PadLeft(10, '=') + meadow);
            BootToFarm(data);
            Assert.Equal("Meadow", ConfigModel.BuildingConfigs[0].Name);

            // A cache one version older is replaced by the server's workbook: Field comes back,
            // and the cache is rewritten at the server's version.
            File.WriteAllText(cache, (version - 1).ToString().PadLeft(10, '=') + meadow);
            BootToFarm(data);
            Assert.Equal("Field", ConfigModel.BuildingConfigs[0].Name);
            Assert.Equal(version, ConfigVersionOfCache(cache));
        }

        private static int ConfigVersionOfCache(string cache)
        {
            // Reads the ten-character prefix and drops the padding, so "========37" parses to 37.
            return int.Parse(File.ReadAllText(cache).Substring(0, 10).Replace("=", string.Empty));
        }

        [Fact]
        public void SavesGoLocallyAndToTheServerOnRequestOnScheduleAndOnPause()
        {
            BootPastTheGuide();
            string guid = GameDataManager.MyPlayerData.Guid;
            // The farm past the guide holds 300 coins, so the 50 added here makes the 350 checked
            // below.
            GameDataManager.Income(CurrencyType.Money, 50, IncomeReason.Gift);
            bool? saved = null;
            // A true first argument saves on the device and also uploads. The callback reports
            // whether it worked.
            GameDataManager.SaveData(true, ok => saved = ok);
            TestGame.RunUntil(() => saved.HasValue, 20, "the save");
            Assert.True(saved.Value);
            Assert.Equal(350, LocalSave().Money);
            Assert.Equal(350, ServerSave().Money);
            // The player's record takes the changed coins.
            TestGame.RunUntil(() => Locked(s => s.FindPlayer(guid).Data.Coins) == 350, 20, "the player data");

            // Pausing saves on this device only.
            GameDataManager.Income(CurrencyType.Money, 5, IncomeReason.Gift);
            // Pausing writes the 355 coins locally only; the server still holds 350.
            Player.Pause(true);
            Assert.Equal(355, LocalSave().Money);
            Assert.Equal(350, ServerSave().Money);
            Player.Pause(false);

            // The schedule saves and uploads every ScheduleSaveGameDataInterval (60 s in the workbook).
            GameDataManager.Income(CurrencyType.Money, 1, IncomeReason.Gift);
            // A limit of 61 covers one full 60-second interval before the scheduled save must have
            // happened.
            TestGame.RunUntil(() => LocalSave().Money == 356, 61, "the scheduled save");
            TestGame.RunUntil(() => ServerSave().Money == 356, 20, "the scheduled upload");
        }

        [Fact]
        public void ANewerLocalSaveIsKeptAndANewerServerSaveIsTaken()
        {
            BootPastTheGuide();
            // Uploads first, so the server holds a copy older than the local-only save below.
            GameDataManager.SaveData(true, null, true);
            TestGame.RunUntil(() => ServerSave() != null, 20, "the upload");
            // A local save newer than the server's.
            GameDataManager.Income(CurrencyType.Money, 100, IncomeReason.Gift);
            // A local-only save: 300 plus 100 gives 400. The restart keeps it over the older
            // server copy.
            GameDataManager.SaveData(false, null, true);
            Restart();
            Assert.Equal(400, GameDataManager.GameData.Money);

            // The server's copy newer than this device's, as another device would leave it.
            GameData remote = ServerSave();
            // A version ten above this device's makes the server copy the newer one, so the next
            // start takes its 5000 coins and writes them locally.
            remote.Version = GameDataManager.GameData.Version + 10;
            remote.Money = 5000;
            bool uploaded = false;
            // An ErrorCode of 1 is taken as a successful upload.
            Gateway.UploadMapData(remote, or => uploaded = or.ErrorCode == 1);
            TestGame.RunUntil(() => uploaded, 20, "the other device's upload");
            Restart();
            Assert.Equal(5000, GameDataManager.GameData.Money);
            Assert.Equal(5000, LocalSave().Money);

            // A server copy that cannot be read is not taken for a new player's missing one: the
            // start offers a retry and the copy stays as it is.
            string key = "maps/" + GameDataManager.MyPlayerData.Guid;
            byte[] broken = System.Text.Encoding.UTF8.GetBytes("not a save");
            // Replaces the stored blob with bytes that are not a save.
            Locked(state => state.Blobs[key] = broken);
            JallaRio.Framework.Game.Current.Restart();
            TestGame.RunUntil(() => Dialog() == "Connection failed", 30, "the retry box");
            // Assert.Same checks that the start left the very same array in place, so the broken
            // copy was never overwritten.
            Assert.Same(broken, Locked(state => state.Blobs[key]));
        }

        [Fact]
        public void ResumeResyncsTheServerTimeAndAFailureRestarts()
        {
            BootToFarm();
            // Pushing the login time five hours back lets the next line see the resume's resync
            // bring it back within a minute.
            GameDataManager.LoginServerTime = DateTime.UtcNow.AddHours(-5);
            Player.Pause(true);
            Player.Pause(false);
            TestGame.RunUntil(() => (DateTime.UtcNow - GameDataManager.LoginServerTime).TotalMinutes < 1, 20, "the time sync");

            // The time server out of reach.
            typeof(Gateway).GetField("_syncTimeRootUrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "https://localhost:1/synctime");
            // With the time server's URL unreachable, the resync fails on resume and shows
            // "Connection Lost". Its confirm restarts into the loading scene.
            Player.Pause(true);
            Player.Pause(false);
            TestGame.RunUntil(() => Dialog() == "Connection Lost", 20, "the message");
            ClickYes();
            TestGame.RunUntil(() => JallaRio.Framework.Game.Current.SceneManager.IsActivate("LoadingSence"), 10, "the restart");
        }

        [Fact]
        public void AssetsMissingFromTheCacheAreFetchedVerifiedAndShown()
        {
            string assets = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(assets, "extra"));
            File.WriteAllText(Path.Combine(assets, "extra", "kept.bin"), "kept");
            File.WriteAllText(Path.Combine(assets, "extra", "new.bin"), "new");
            // The game takes its assets from this folder while the variable is set. Dispose clears
            // the variable again.
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", assets);
            string cache = null;
            Boot(before: data =>
            {
                // Cached files are named "name___md5". Here kept matches its source file and gone
                // has no source at all.
                cache = Path.Combine(Application.persistentDataPath, "cache", "extra");
                Directory.CreateDirectory(cache);
                File.WriteAllText(Path.Combine(cache, "kept.bin___" + Md5("kept")), "kept");
                File.WriteAllText(Path.Combine(cache, "gone.bin___" + Md5("gone")), "gone");
            });
            TestGame.RunUntil(() => UnityEngine.Object.FindObjectOfType<LoadingSceneController>() != null, 10, "the loading scene");
            var loading = UnityEngine.Object.FindObjectOfType<LoadingSceneController>();
            // Only the new file is fetched: the cached one matches, the stale one goes.
            TestGame.RunUntil(() => loading.DownloadProgressTextNum.text == "1/1", 30, "the progress");
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open");
            // Sorted ordinally, because Directory.GetFiles has no defined order.
            Assert.Equal(new[] {"kept.bin___" + Md5("kept"), "new.bin___" + Md5("new")},
                Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal("new", File.ReadAllText(Path.Combine(cache, "new.bin___" + Md5("new"))));
        }

        [Fact]
        public void BundlesAboveTheRequiredLevelAreFetchedInTheBackgroundAfterTheFarmOpens()
        {
            string assets = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            // A level-20 folder, above what a new player needs at the start.
            Directory.CreateDirectory(Path.Combine(assets, "level20"));
            File.WriteAllText(Path.Combine(assets, "level20", "late.bin"), "late");
            File.WriteAllText(Path.Combine(assets, "level20", "later.bin"), "later");
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", assets);
            BootToFarm();
            // A new player needs up to level 10 now; the level-20 bundles follow once the farm is
            // open, one at a time.
            string late = Path.Combine(Application.persistentDataPath, "cache", "level20", "late.bin___" + Md5("late"));
            string later = Path.Combine(Application.persistentDataPath, "cache", "level20", "later.bin___" + Md5("later"));
            Assert.False(File.Exists(late));
            var downloading = (IDictionary)typeof(JallaRio.AssetFrameWork.AssetsDownloader)
                .GetField("_downloadingBundleList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(JallaRio.AssetFrameWork.AssetsDownloader.Instance);
            // The servers' answers are held while the queue waits past its second for a free client.
            lock (typeof(ProtoCoder.Protodata.UnityThreadHelper).GetField("_lock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            {
                // While the helper's lock is held, the server's answers cannot be handed back. Two
                // seconds of play in half-second steps then show that the queue has only one
                // bundle in flight.
                TestGame.RunUntil(() => downloading.Count > 0, 10, "the background download to start");
                Player.Run(2f, 0.5f);
                Assert.Equal(1, downloading.Count);
            }
            // Once the lock is released, both bundles arrive, one after the other.
            TestGame.RunUntil(() => File.Exists(late) && File.Exists(later), 30, "the background download");
            Assert.Equal("late", File.ReadAllText(late));
        }

        private static string Md5(string text)
        {
            // A lowercase hex MD5 of the UTF-8 text, which is the form of the cache file names'
            // suffix.
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        [Fact]
        public void SessionsAndTrackingEventsReachTheServer()
        {
            BootToFarm();
            string guid = GameDataManager.MyPlayerData.Guid;
            string session = Path.Combine(Application.persistentDataPath, "analytics", "session");
            // The private queue of analytics lines waiting to be uploaded.
            var lines = (List<string>)typeof(AnalyticsManager).GetField("_lines", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Pausing closes the session into the cache file; the upload takes it off the queue.
            Player.Pause(true);
            // A pause closes the session into a file of one line.
            Assert.Single(File.ReadAllLines(session));
            // The upload empties the queue. The server's Session row key ends with the player's
            // guid.
            TestGame.RunUntil(() => lines.Count == 0, 5, "the session upload");
            Assert.Contains(Locked(s => s.Tables["Session"].Values.ToList()), r => ((string)r["RowKey"]).EndsWith(guid));
            Player.Pause(false);
            // A second pause leaves the file at one line again, not two.
            Player.Pause(true);
            Assert.Single(File.ReadAllLines(session));

            // The first login of the day posts the login and user info to the tracking server.
            string shortId = GameDataManager.MyPlayerData.ShortId;
            // The first login of the day posts both events. The Login event carries the player's
            // short id, and UserInfo carries level "1" for a new player.
            TestGame.RunUntil(() => Locked(s => s.Tracking.ContainsKey("Login") && s.Tracking.ContainsKey("UserInfo")), 20, "the tracking events");
            Assert.Equal(shortId, Locked(s => s.Tracking["Login"].Single()["UserId"]));
            Assert.Equal("1", Locked(s => s.Tracking["UserInfo"].Single()["Level"]));
        }

        [Fact]
        public void LowMemoryUnloadsTheInactiveCachedScenes()
        {
            BootToFarm();
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            scenes.Popup("SettingsScene", null);
            TestGame.RunUntil(() => scenes.IsActivate("SettingsScene"), 20, "the popup");
            // Closing the popup deactivates it, but the scene manager keeps it cached, as the next
            // assertion shows.
            scenes.GetScene("SettingsScene").Close(false);
            TestGame.RunUntil(() => !scenes.IsActivate("SettingsScene"), 20, "the popup to close");
            Assert.NotNull(scenes.GetScene("SettingsScene"));

            // The phone's warning arrives as a message to the scene manager's object.
            GameObject.Find("[SceneManager]").GetComponent<MemoryManager>().ReceivedMemoryWarning("low memory");
            Assert.Null(scenes.GetScene("SettingsScene"));
            TestGame.RunUntil(() => !UnityEngine.SceneManagement.SceneManager.GetSceneByName("SettingsScene").isLoaded, 5, "the unload");
            Assert.True(scenes.IsActivate("PlayScene"));
        }
    }
}
