/*
 * Drives the whole game through the TestGame harness with simulated time: Player runs frames,
 * Input feeds the mouse, and an in-process server keeps its state behind SyncRoot. Each test
 * starts a farm, either on a fresh temp save folder or as a returning player, then opens scenes
 * through the framework's SceneManager. It clicks UI objects by hierarchy path or calls their
 * handlers, and checks GameDataManager, the UI components and the server state. Scene changes and
 * server replies finish only as simulated time passes, so the helpers poll with RunUntil instead
 * of counting frames. Restarting on the same folder with StartToFarm(data) is how the tests check
 * what was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using Language;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Settings, name and avatar, the tutorial, the farm screen's startup and shortcuts, messages,
    /// sound, localised labels and the developer panel.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test's
        /// server is stopped before the next one starts.
        /// </summary>
        public void Dispose()
        {
            TestGame.StopServer();
        }

        /// <summary>
        /// A returning player past the tutorial: the first start saves the finished guide, the
        /// second start loads it.
        /// </summary>
        private static string StartPastTheGuide(Action<GameData> prepare = null)
        {
            // The returned string is the save folder, which a test can pass back to
            // TestGame.StartToFarm to restart on the same data.
            string data = TestGame.ReturningFarm(prepare);
            // The farm then opens its friends and chat overlays.
            TestGame.RunUntil(() => IsOpen("ChatScene"), 20, "the chat overlay");
            return data;
        }

        /// <summary>
        /// Popup opens the scene on top of the farm. The helper waits for the manager to report it
        /// active, with 20 as the limit and the scene name as the failure description. It runs 0.1
        /// seconds more so the scene's start-up has run before the test reads it. The cast throws
        /// InvalidCastException if the caller names the wrong controller type.
        /// </summary>
        private static T Open<T>(string scene, Dictionary<string, object> parameters = null) where T : BaseSceneController
        {
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            scenes.Popup(scene, parameters);
            TestGame.RunUntil(() => scenes.IsActivate(scene), 20, scene);
            Player.Run(0.1f);
            return (T)scenes.GetScene(scene);
        }

        private static bool IsOpen(string scene)
        {
            return JallaRio.Framework.Game.Current.SceneManager.IsActivate(scene);
        }

        private static GameObject Find(Component scene, string path)
        {
            // Transform.Find takes a slash-separated path below the scene and returns null for a
            // wrong path, so a renamed object fails here with a NullReferenceException.
            return scene.transform.Find(path).gameObject;
        }

        /// <summary>
        /// The player's name and avatar as the server holds them.
        /// </summary>
        private static (string Name, int Avatar) ServerPlayer()
        {
            // Server state is read and written under SyncRoot throughout these tests; both values
            // are copied out inside the lock so the pair comes from one moment.
            lock (TestGame.Server.State.SyncRoot)
            {
                var data = TestGame.Server.State.FindPlayer(GameDataManager.MyPlayerData.Guid).Data;
                return (data.Name, data.Avatar);
            }
        }

        private static GameObject MessageBoxObject
        {
            get { return GameObject.Find("[MessageBox]"); }
        }

        /// <summary>
        /// The toasts showing now, oldest first.
        /// </summary>
        private static List<string> Toasts()
        {
            // Runs 0.2 seconds first so toasts shown just before are laid out, then keeps only
            // lines with non-zero alpha, so faded lines don't count; inactive lines are skipped by
            // GetComponentsInChildren's default.
            Player.Run(0.2f);
            return MessageBoxObject.transform.Find("TipLines").GetComponentsInChildren<Text>()
                .Where(t => t.color.a > 0).Select(t => t.text).ToList();
        }

        private static string Dialog()
        {
            GameObject box = MessageBoxObject.transform.Find("Box").gameObject;
            // Null means no dialog is up, which the tests assert after a button has closed one.
            return box.activeSelf ? box.transform.Find("Message").GetComponent<Text>().text : null;
        }

        private static void ClickDialog(string button)
        {
            // The button name is a child of Box such as BtnYes or BtnNo.
            TestGame.Click(MessageBoxObject.transform.Find("Box/" + button).gameObject);
        }

        /// <summary>
        /// A finger down and up over the world point, as the farm's touch reads it.
        /// </summary>
        private static void Tap(Vector3 world)
        {
            // The world point is projected through the main camera; the press and the release each
            // get their own 1/30-second frame at the same screen spot.
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Input.SetMouse(screen, true);
            Player.Frame(1f / 30f);
            Input.SetMouse(screen, false);
            Player.Frame(1f / 30f);
        }

        // ---- Settings ----

        [Fact]
        public void SettingsSwitchSoundMusicAndChat()
        {
            StartPastTheGuide();
            var settings = Open<SettingsSceneController>("SettingsScene");
            // Going by the asserts below, green marks a switch that is on and red one that is off.
            Assert.Equal(Color.green, settings.SoundFlag.color);
            // The music source belongs to the play scene, so switching music off in settings must
            // stop playback outside the settings scene.
            AudioSource music = PlaySceneController.Instance.BackgroundAudioSource;
            Assert.True(music.isPlaying);

            TestGame.Click("SettingsScene", "Mask/Panel/BtnSound");
            TestGame.Click("SettingsScene", "Mask/Panel/BtnMusic");
            // The chat switch is in the parental control box.
            TestGame.Click("SettingsScene", "Mask/Panel/BtnParentalControl");
            TestGame.Click("SettingsScene", "Mask/ParentalControlBox/Panel/Content/Chat");

            // One click each turns the three save flags off, and turning chat off also hides the
            // parent of the chat overlay's panel.
            Assert.False(GameDataManager.MyGameData.Sound);
            Assert.False(GameDataManager.MyGameData.Music);
            Assert.False(GameDataManager.MyGameData.ChatEnable);
            Assert.Equal(Color.red, settings.SoundFlag.color);
            Assert.Equal(Color.red, settings.MusicFlag.color);
            Assert.False(music.isPlaying);
            Assert.True(Find(settings, "Mask/ParentalControlBox/Panel/Content/Chat/Off").activeSelf);
            Assert.False(Find(settings, "Mask/ParentalControlBox/Panel/Content/Chat/On").activeSelf);
            Assert.False(ChatSceneController.Current.ChatPanel.parent.gameObject.activeSelf);

            // A second click on music and chat turns them back on, restarting playback and showing
            // the chat panel again; sound stays off.
            TestGame.Click("SettingsScene", "Mask/Panel/BtnMusic");
            Assert.True(music.isPlaying);
            TestGame.Click("SettingsScene", "Mask/ParentalControlBox/Panel/Content/Chat");
            Assert.True(GameDataManager.MyGameData.ChatEnable);
            Assert.True(ChatSceneController.Current.ChatPanel.parent.gameObject.activeSelf);
        }

        [Fact]
        public void SwitchingTheLanguageChangesTheShownTextsAtOnceAndIsKept()
        {
            // A new folder under the temp path gives the test its own save, so the language choice
            // can't carry over from other tests, and the same folder is reused for the restart
            // below.
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            TestGame.StartToFarm(data);
            var settings = Open<SettingsSceneController>("SettingsScene");
            Text close = Find(settings, "Mask/Panel/BtnClose/Text").GetComponent<Text>();
            // From English.json, in the font of the Latin languages; the ID in the digits font.
            Assert.Equal("Close", close.text);
            Assert.Equal("tongyong_b", close.font.name);
            Assert.Equal("LuckiestGuy", settings.TxtShortId.font.name);

            // Counting the event checks that the switch raises it exactly once; the handler is
            // removed in finally so a failing click can't leave it attached to the static event
            // for later tests.
            int changed = 0;
            Action onChanged = () => changed++;
            LanguageService.Changed += onChanged;
            try
            {
                // The flag opens the language box; the country button calls OnLanguageClick with itself.
                TestGame.Click("SettingsScene", "Mask/Panel/ChangeLanguage/national");
                TestGame.Click("SettingsScene", "Mask/LanguageBox/LanguageGroup/Country/zh");
            }
            finally
            {
                LanguageService.Changed -= onChanged;
            }

            // The label that was already on screen changed its text and its font with no
            // reopening, while the short ID kept its digits font.
            Assert.Equal(1, changed);
            Assert.Equal("Chinese", LanguageService.GetCurrentLanguage().Name);
            Assert.Equal("关闭", close.text);
            Assert.Equal("China", close.font.name);
            Assert.Equal("LuckiestGuy", settings.TxtShortId.font.name);
            // The selected marker moves from the English button to the Chinese one.
            Assert.True(Find(settings, "Mask/LanguageBox/LanguageGroup/Country/zh/Selected").activeSelf);
            Assert.False(Find(settings, "Mask/LanguageBox/LanguageGroup/Country/en/Selected").activeSelf);

            // The choice is kept on the device: the next start speaks Chinese.
            TestGame.StartToFarm(data);
            // A new start on the same folder reads the choice back, and GetFromFile answers from
            // the Chinese table.
            Assert.Equal("Chinese", LanguageService.GetCurrentLanguage().Name);
            Assert.Equal("是", LanguageService.GetFromFile("UI", "Yes"));
        }

        [Fact]
        public void RenameAndNewAvatarFromSettingsReachTheServerAndTheSave()
        {
            StartPastTheGuide();
            var settings = Open<SettingsSceneController>("SettingsScene");
            string oldName = GameDataManager.MyPlayerData.Name;

            // Edit shows the input field filled with the current name.
            TestGame.Click(settings.BtnEdit.gameObject);
            Assert.True(settings.InputName.gameObject.activeSelf);
            Assert.Equal(oldName, settings.InputName.text);
            settings.InputName.text = "Farmer Joe";
            // Setting text does not raise onEndEdit, so the test invokes it by hand as ending the
            // edit would.
            settings.InputName.onEndEdit.Invoke(settings.InputName.text);
            // The name goes through the server, so the test waits until the local player data
            // shows it before checking the save, the label and the server copy.
            TestGame.RunUntil(() => GameDataManager.MyPlayerData.Name == "Farmer Joe", 20, "the new name");
            Assert.Equal("Farmer Joe", GameDataManager.MyGameData.NickName);
            Assert.Equal("Farmer Joe", settings.TxtName.text);
            Assert.Equal("Farmer Joe", ServerPlayer().Name);

            // A name the rules refuse goes nowhere and says why.
            TestGame.Click(settings.BtnEdit.gameObject);
            // "Player" is refused although it is six characters long, so the rules also turn away
            // certain words, as NameRules shows with "PLAYER".
            settings.InputName.text = "Player";
            settings.InputName.onEndEdit.Invoke(settings.InputName.text);
            Assert.Contains("Please enter a valid name, between 3 and 20 length.", Toasts());
            Assert.Equal("Farmer Joe", GameDataManager.MyPlayerData.Name);

            // The avatar frame opens the choices; a pick is shown and sent with the name.
            TestGame.Click("SettingsScene", "Mask/Panel/AvatarGroup/Frame");
            Assert.True(Find(settings, "Mask/Panel/AvatarGroup/AvatarSelector").activeSelf);
            PickAvatar(settings, "Mask/Panel/AvatarGroup/AvatarSelector", "2");
            Assert.False(Find(settings, "Mask/Panel/AvatarGroup/AvatarSelector").activeSelf);
            Assert.Equal("2", Find(settings, "Mask/Panel/AvatarGroup/Avatar").GetComponent<Image>().sprite.name);
            Assert.Equal(2, GameDataManager.MyGameData.Avatar);
            // The avatar reaches the server later, so the test waits for it, and the name stored
            // with it is still the new one.
            TestGame.RunUntil(() => ServerPlayer().Avatar == 2, 20, "the avatar on the server");
            Assert.Equal("Farmer Joe", ServerPlayer().Name);
        }

        private static void PickAvatar(Component scene, string selector, string avatar)
        {
            // Picks the choice by the sprite name on its Avatar child; Single throws if no item,
            // or more than one, shows that sprite.
            AvatarItemController item = Find(scene, selector + "/Viewport/Content").GetComponentsInChildren<AvatarItemController>()
                .Single(i => i.transform.Find("Avatar").GetComponent<Image>().sprite.name == avatar);
            TestGame.Click(item.gameObject);
        }

        [Fact]
        public void SupportPrivacyRateAndThePackageNameOnTheTenthTap()
        {
            StartPastTheGuide();
            Open<SettingsSceneController>("SettingsScene");

            TestGame.Click("SettingsScene", "Mask/Panel/BtnSupport");
            // LastOpenedUrl holds the last URL the game asked to open. The subject is URL-escaped,
            // so the expected text is escaped the same way before it is searched for.
            Assert.StartsWith("mailto:" + GameDataManager.Email + "?subject=", Application.LastOpenedUrl);
            Assert.Contains(Uri.EscapeDataString("Barn Story Support - " + GameDataManager.MyPlayerData.ShortId + "-"), Application.LastOpenedUrl);
            TestGame.Click("SettingsScene", "Mask/Panel/BtnPolicy");
            Assert.Equal("http://www.game-site.example/privacy.html", Application.LastOpenedUrl);

            // Nine taps show nothing and the tenth shows the package identifier as a toast, so the
            // count of taps is exact.
            for (int i = 0; i < 9; i++)
            {
                TestGame.Click("SettingsScene", "Mask/Panel/PackageName");
            }
            Assert.DoesNotContain(Application.identifier, Toasts());
            TestGame.Click("SettingsScene", "Mask/Panel/PackageName");
            Assert.Contains(Application.identifier, Toasts());

            TestGame.Click("SettingsScene", "Mask/Panel/BtnRate");
            TestGame.RunUntil(() => IsOpen("RateUs"), 20, "the rate screen");
        }

        [Fact]
        public void ResetTheFarmAfterConfirmingStartsAgainOnAFreshSave()
        {
            StartPastTheGuide();
            // The 500 gift makes the reset visible: a fresh save must fall back to 300.
            GameDataManager.Income(CurrencyType.Money, 500, IncomeReason.Gift);
            Open<SettingsSceneController>("SettingsScene");

            TestGame.Click("SettingsScene", "Mask/Panel/BtnReset");
            Assert.Equal("Are you sure to reset your farm data?", Dialog());
            // Yes closes the dialog at once, before the reset has finished.
            ClickDialog("BtnYes");
            Assert.Null(Dialog());
            // The server wipes the stall, the game saves a fresh farm and starts again.
            TestGame.RunUntil(() => !TestGame.FarmOpen(), 20, "the restart");
            // The farm first closes and then opens again; waiting for both steps keeps the check
            // from passing on the old farm while it is still open.
            TestGame.RunUntil(TestGame.FarmOpen, 60, "the farm to open again");
            Assert.Equal(300, GameDataManager.GameData.Money);
            // The tutorial starts again.
            Assert.NotEqual(GuideState.GuideOver, GameDataManager.MyGameData.CurrentGuideStateNew);
        }

        [Fact]
        public void AResetTheServerRefusesKeepsTheFarmAndSaysSo()
        {
            StartPastTheGuide();
            GameDataManager.Income(CurrencyType.Money, 500, IncomeReason.Gift);
            Open<SettingsSceneController>("SettingsScene");
            // With the player removed from the server, the reset the server runs fails.
            lock (TestGame.Server.State.SyncRoot)
            {
                TestGame.Server.State.Players.Remove(GameDataManager.MyPlayerData.Guid);
            }

            TestGame.Click("SettingsScene", "Mask/Panel/BtnReset");
            ClickDialog("BtnYes");
            // Each Toasts call runs 0.2 seconds, so polling it also moves the game forward until
            // the failure toast appears.
            TestGame.RunUntil(() => Toasts().Contains("Reset your farm data failed, please try again later."), 20, "the failure");
            Assert.True(TestGame.FarmOpen());
            // 800 means the 500 gift is still there, so the refused reset changed nothing locally.
            Assert.Equal(800, GameDataManager.GameData.Money);
        }

        // ---- Name and avatar ----

        [Fact]
        public void RenameScreenSendsTheNameWithThePickedAvatar()
        {
            StartPastTheGuide();
            // The State parameter chooses the prompt: "Guide" gives the level-up greeting, and
            // "Profanity", set by the game at start, gives the rename request.
            var rename = Open<ChangeNameSceneController>("ChangeNameTipScene", new Dictionary<string, object> {{"State", "Guide"}});
            Assert.Equal("Congratulations for upgrading to 1 level, name your farm and legend will start here!",
                Find(rename, "Mask/Content/Horse/Dialog").GetComponent<Text>().text);

            const string box = "Mask/Content/NameBox";
            TestGame.Click(Find(rename, box + "/AvatarGroup/Frame").gameObject);
            PickAvatar(rename, box + "/AvatarGroup/AvatarSelector", "3");
            Assert.Equal("3", Find(rename, box + "/AvatarGroup/Avatar").GetComponent<Image>().sprite.name);
            // Picking alone sends nothing.
            Assert.NotEqual(3, ServerPlayer().Avatar);

            var input = Find(rename, box + "/InputName").GetComponent<InputField>();
            // Two characters are below the three-character minimum, so confirm shows the rule and
            // stays open.
            input.text = "ab";
            TestGame.Click(Find(rename, box + "/ConfirmButton").gameObject);
            Assert.Contains("Please enter a valid name, between 3 and 20 length.", Toasts());

            input.text = "Meadow Farm";
            // A valid name sends the name and the picked avatar together, and the screen closes
            // once that is done.
            TestGame.Click(Find(rename, box + "/ConfirmButton").gameObject);
            TestGame.RunUntil(() => !IsOpen("ChangeNameTipScene"), 20, "the screen to close");
            Assert.Equal("Meadow Farm", GameDataManager.MyPlayerData.Name);
            Assert.Equal(3, GameDataManager.MyGameData.Avatar);
            Assert.Equal("Meadow Farm", ServerPlayer().Name);
            Assert.Equal(3, ServerPlayer().Avatar);
        }

        [Fact]
        public void NameRules()
        {
            // A farm is started first, and ValidateName is only called after that.
            TestGame.StartToFarm();
            Assert.True(ChangeNameSceneController.ValidateName("Bob"));
            // Surrounding spaces don't count: "  Bob  " passes and " ab " fails, so the length is
            // measured after trimming; 20 characters pass and 21 fail.
            Assert.True(ChangeNameSceneController.ValidateName("  Bob  "));
            Assert.True(ChangeNameSceneController.ValidateName(new string('a', 20)));
            Assert.False(ChangeNameSceneController.ValidateName(null));
            Assert.False(ChangeNameSceneController.ValidateName(" ab "));
            Assert.False(ChangeNameSceneController.ValidateName(new string('a', 21)));
            // Refused words are caught in any case and also inside a longer name.
            Assert.False(ChangeNameSceneController.ValidateName("PLAYER"));
            Assert.False(ChangeNameSceneController.ValidateName("big bastard"));
        }

        // ---- The tutorial ----

        private static GameObject PlayObject(string path)
        {
            // GameObject.Find only returns active objects, but Transform.Find also reaches
            // inactive children, so the path may point at hidden UI.
            return GameObject.Find("PlayScene").transform.Find(path).gameObject;
        }

        private static string PonySays()
        {
            GameObject pony = PlayObject("PlaySceneUi/GuidePony");
            // Null when Pony is hidden or has no Text; the tests poll for a non-null value to know
            // that Pony is speaking.
            Text text = pony.activeInHierarchy ? pony.GetComponentsInChildren<Text>().FirstOrDefault() : null;
            return text != null ? text.text : null;
        }

        [Fact]
        public void NewPlayerTutorialWelcomesPointsAtTheRipeWheatAndSavesTheStep()
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            TestGame.StartToFarm(data);
            TestGame.RunUntil(() => PonySays() != null, 10, "Pony");
            Assert.Equal("Welcome to the farm! I'm Pony, your assistant. I'll show you everything about farming!", PonySays());
            // Pony takes taps once its bubble has opened.
            Player.Run(1.5f);

            TestGame.Click(PlayObject("PlaySceneUi/GuidePony").gameObject);
            TestGame.RunUntil(() => GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.HarvestThreeWheatPony, 10, "the wheat step");
            Assert.Equal("The wheat is ripe! Tap a field to harvest it!", PonySays());
            // The arrow over the fields shows which target the step expects.
            Assert.True(PlayObject("PlaySceneUi/GuideUi/Arrow/Field").activeInHierarchy);
            // The step moves only the camera, not the guided purchases' locked view.
            Assert.True(GuideController.CanMoveCanera());

            // Only the field the arrow points at answers; another tap says to follow the guide.
            var fields = JallaRio.Manager.BuildingManager.GetBuildings(0);
            Tap(fields[1].transform.position);
            Assert.Contains("During the tutorial, please follow the animation.", Toasts());
            Assert.Equal(GuideState.HarvestThreeWheatPony, GameDataManager.MyGameData.CurrentGuideStateNew);
            Tap(fields[0].transform.position);
            TestGame.RunUntil(() => GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.HarvestThreeWheatFingerAnim, 10, "the harvest step");
            // The harvest step shows its finger animation description.
            Assert.True(PlayObject("PlaySceneUi/GuideFingerAnimDesc").activeInHierarchy);

            // The finished step was saved: the next start resumes there.
            TestGame.StartToFarm(data);
            TestGame.RunUntil(() => PonySays() != null, 10, "Pony");
            // The restart shows the wheat step's Pony tip, so the saved point is the Pony step
            // rather than the finger step reached before.
            Assert.Equal("The wheat is ripe! Tap a field to harvest it!", PonySays());
        }

        [Fact]
        public void TheTutorialLocksTheCameraWhilePlacingAGuidedPurchase()
        {
            TestGame.StartToFarm();
            // Each of the four guided-purchase finger steps stops the camera, and the corn finger
            // step frees it again; the state is set directly without running the guide.
            foreach (GuideState state in new[] {GuideState.BuyThreeFieldFingerAnim, GuideState.BuyAChickenHouseFingerAnim, GuideState.BuyThreeChicksFingerAnim, GuideState.BuyAFeedFactoryFingerAnim})
            {
                GameDataManager.MyGameData.CurrentGuideStateNew = state;
                Assert.False(GuideController.CanMoveCanera());
            }
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.PlanThreeCornFingerAnim;
            Assert.True(GuideController.CanMoveCanera());
        }

        // ---- The farm screen ----

        [Fact]
        public void HudButtonsOpenTheirScreens()
        {
            StartPastTheGuide();
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // The sale shows only with a promotion, and its test taps it.
            var buttons = new List<KeyValuePair<Action, string>>
            {
                new KeyValuePair<Action, string>(() => TestGame.Click(PlayObject("PlaySceneUi/OwnerUi/Top/SettingUi")), "SettingsScene"),
                new KeyValuePair<Action, string>(() => TestGame.Click(PlayObject("PlaySceneUi/OwnerUi/Top/MoneyUi/BtnAdd")), "IAPScene"),
                new KeyValuePair<Action, string>(() => TestGame.Click(PlayObject("PlaySceneUi/ButtonContent/btn_notice")), "NoticeScene"),
                new KeyValuePair<Action, string>(PlaySceneController.PopupAddFrirndScene, "AddFriendScene"),
                new KeyValuePair<Action, string>(() => TestGame.Click(PlayObject("PlaySceneUi/BtnEdit")), "EditScene"),
            };
            // Each screen is opened, waited for, closed with Close(true) and waited for until it
            // is gone before the next one, so only one is open at a time.
            foreach (KeyValuePair<Action, string> button in buttons)
            {
                button.Key();
                TestGame.RunUntil(() => IsOpen(button.Value), 20, button.Value);
                if (button.Value == "IAPScene")
                {
                    // The money add button must open the shop on the money currency.
                    Assert.Equal(CurrencyType.Money, scenes.GetScene("IAPScene").GetParam<CurrencyType>("Currency"));
                }
                scenes.GetScene(button.Value).Close(true);
                TestGame.RunUntil(() => scenes.GetScene(button.Value) == null, 20, button.Value + " to close");
            }
        }

        /// <summary>
        /// Goes to a farm through the visitor loading screen, as the friends list's visit does.
        /// </summary>
        private static void Visit(string id)
        {
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // The visitor loading scene receives the farm to load in VisitID and a display name in
            // VisitName.
            scenes.NavigateTo("VisitorScene", new Dictionary<string, object> {{"VisitID", id}, {"VisitName", "Neighbour"}});
            Arrive();
        }

        /// <summary>
        /// Waits through the visitor loading screen to the farm.
        /// </summary>
        private static void Arrive()
        {
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            // Waits first for the loading screen to show and then for it to go with the farm open;
            // without the first wait, the second could pass at once on the farm being left.
            TestGame.RunUntil(() => scenes.IsActivate("VisitorScene"), 20, "the visitor scene");
            TestGame.RunUntil(() => !scenes.IsActivate("VisitorScene") && TestGame.FarmOpen(), 30, "the farm");
            Player.Run(0.5f);
        }

        [Fact]
        public void AVisitSwapsTheOwnersHudForTheVisitorsAndGoingHomeSwapsItBack()
        {
            StartPastTheGuide();
            string me = GameDataManager.MyPlayerData.Guid;
            // A friend's farm on the server: this farm's save with the friend's id and avatar.
            string friend = TestGame.NewPlayer("friend-device");
            // Serialising and deserialising with JSON gives a deep copy of the save, which then
            // takes the friend's id and avatar.
            var farm = Newtonsoft.Json.JsonConvert.DeserializeObject<GameData>(Newtonsoft.Json.JsonConvert.SerializeObject(GameDataManager.MyGameData));
            farm.DataId = friend;
            farm.Avatar = 4;
            // The upload replaces this player's own map, so the current blob is kept aside, the
            // uploaded map is copied to the friend's key, and the player's own blob is put back.
            byte[] mine;
            lock (TestGame.Server.State.SyncRoot)
            {
                mine = TestGame.Server.State.Blobs["maps/" + me];
            }
            JallaRio.ServiceClient.OperationResult uploaded = null;
            JallaRio.ServiceClient.Gateway.UploadMapData(farm, r => uploaded = r);
            TestGame.RunUntil(() => uploaded != null, 20, "the upload");
            lock (TestGame.Server.State.SyncRoot)
            {
                TestGame.Server.State.Blobs["maps/" + friend] = TestGame.Server.State.Blobs["maps/" + me];
                TestGame.Server.State.Blobs["maps/" + me] = mine;
            }

            Visit(friend);
            Assert.True(GameDataManager.VisitorMode);
            Transform ui = PlayObject("PlaySceneUi").transform;
            string[] owners = {"OwnerUi", "ButtonContent/TreasureCollector", "ButtonContent/btn_roulette", "BtnEdit", "BtnStore"};
            // Every owner-only control is hidden on the friend's farm, and the visit bar shows the
            // friend's avatar 4 from the uploaded save.
            Assert.All(owners, o => Assert.False(ui.Find(o).gameObject.activeSelf, o));
            Assert.Equal("4", ui.Find("VisitUi/Top/AvatarGroup/Avatar").GetComponent<Image>().sprite.name);

            TestGame.Click(PlayObject("PlaySceneUi/VisitUi/BtnHome"));
            Arrive();
            // Home goes back through the same loading screen and leaves visitor mode.
            Assert.False(GameDataManager.VisitorMode);
            // The roulette button stays hidden below its unlock level.
            Assert.All(owners.Where(o => !o.EndsWith("btn_roulette")), o => Assert.True(ui.Find(o).gameObject.activeSelf, o));
            // The visit bar is hidden again at home.
            Assert.False(ui.Find("VisitUi").gameObject.activeSelf);
        }

        [Fact]
        public void AProfaneNameAsksForARenameAtStartUnlessTheRatePromptTakesTheStart()
        {
            string data = StartPastTheGuide();
            lock (TestGame.Server.State.SyncRoot)
            {
                // The name is changed on the server and the server state saved, so the next start
                // fetches the flagged name.
                TestGame.Server.State.FindPlayer(GameDataManager.MyPlayerData.Guid).Data.Name = "shit farmer";
                TestGame.Server.State.Save();
            }
            TestGame.StartToFarm(data);
            TestGame.RunUntil(() => IsOpen("ChangeNameTipScene"), 10, "the rename prompt");
            var rename = (ChangeNameSceneController)JallaRio.Framework.Game.Current.SceneManager.GetScene("ChangeNameTipScene");
            Assert.Equal("Your name contains sensitive words so give your farm a new name.",
                Find(rename, "Mask/Content/Horse/Dialog").GetComponent<Text>().text);
            Assert.Equal("Profanity", rename.GetParam<string>("State"));

            // Two days after the first start the rate prompt is due: it is this start's one prompt.
            GameDataManager.GameData.FirstLoginTime = GameDataManager.LoginServerTime.AddHours(-49);
            TestGame.Save();
            TestGame.StartToFarm(data);
            TestGame.RunUntil(() => IsOpen("RateUs"), 10, "the rate prompt");
            // A further second makes sure the rename prompt doesn't open late behind the rate
            // screen.
            Player.Run(1f);
            Assert.False(IsOpen("ChangeNameTipScene"));
        }

        // ---- Messages and sound ----

        [Fact]
        public void ToastsDropTheSameTextWithinOneAndAHalfSecondsAndDialogsRunTheChosenOption()
        {
            TestGame.StartToFarm();
            MessageBox.Show("Barn full");
            MessageBox.Show("Barn full");
            MessageBox.Show("Silo full");
            // The second "Barn full" falls inside the window and is dropped, while "Silo full"
            // differs and shows.
            Assert.Equal(new[] {"Barn full", "Silo full"}, Toasts());
            Player.Run(1.5f);
            MessageBox.Show("Barn full");
            // After 1.5 seconds the same text shows again, and the first copy is still on screen,
            // so there are two.
            Assert.Equal(2, Toasts().Count(t => t == "Barn full"));

            string chosen = null;
            // The first option goes on BtnYes and the second on BtnNo; clicking one runs its
            // Action and closes the dialog.
            MessageBox.Show("Sell it?",
                new MessageBox.MessageBoxOption {Title = "Yes", Action = () => chosen = "yes"},
                new MessageBox.MessageBoxOption {Title = "No", Action = () => chosen = "no"});
            Assert.Equal("Sell it?", Dialog());
            Assert.Equal("Yes", MessageBoxObject.transform.Find("Box/BtnYes/Text").GetComponent<Text>().text);
            ClickDialog("BtnNo");
            Assert.Equal("no", chosen);
            Assert.Null(Dialog());

            // A dialog with one option shows one button.
            MessageBox.Show("Saved.", new MessageBox.MessageBoxOption {Title = "OK"});
            Assert.True(MessageBoxObject.transform.Find("Box/BtnYes").gameObject.activeSelf);
            Assert.False(MessageBoxObject.transform.Find("Box/BtnNo").gameObject.activeSelf);
        }

        [Fact]
        public void ButtonClicksSoundOnlyWhenSoundIsOn()
        {
            StartPastTheGuide();
            // [Global] holds the audio source the click sounds play through, and LastOneShot names
            // its last one-shot clip.
            AudioSource source = GameObject.Find("[Global]").GetComponent<AudioSource>();
            // Playing "coins" first gives a known last clip, so a click made with sound off must
            // leave it unchanged.
            AudioManager.PlayOnShoot("coins");
            Assert.Equal("coins", source.LastOneShot.name);

            GameDataManager.MyGameData.Sound = false;
            TestGame.Click(PlayObject("PlaySceneUi/OwnerUi/Top/SettingUi"));
            Assert.Equal("coins", source.LastOneShot.name);

            GameDataManager.MyGameData.Sound = true;
            TestGame.Click(PlayObject("PlaySceneUi/OwnerUi/Top/SettingUi"));
            Assert.Equal("click", source.LastOneShot.name);
        }

        [Fact]
        public void APenCallsEveryFewSecondsWhileItHasAnimalsAndSoundIsOn()
        {
            // Two coops in the save, a chick in the first.
            StartPastTheGuide(d =>
            {
                // Two coops at x 60 and 69 on row 70; the chick goes only into the first.
                foreach (int x in new[] {60, 69})
                {
                    // The new Gid is what links the chick to its coop through BGid.
                    var coop = new BuildingData {Id = 1, Gid = Assets.Farm.Scripts.Helper.GuidHelper.New, TPos = new Vector2(x, 70)};
                    GameDataManager.GameData.Buildings.Add(coop);
                    if (x == 60)
                    {
                        GameDataManager.GameData.Animals.Add(new AnimalData
                        {
                            Id = 0, BGid = coop.Gid, State = AnimalState.Hunger,
                            WPos = TileHelper.TileToPosition(coop.TPos, new Point(3, 3), false, 0)
                        });
                    }
                }
            });
            // GetBuildings(1) returns the two coops, and the full one is told apart by having
            // children under AnimalContent.
            AutoAudioPlayer[] pens = JallaRio.Manager.BuildingManager.GetBuildings(1).Select(b => b.GetComponent<AutoAudioPlayer>()).ToArray();
            AutoAudioPlayer full = pens.Single(p => p.transform.Find("AnimalContent").childCount > 0);
            AutoAudioPlayer empty = pens.Single(p => p != full);

            // Within the longest interval the pen with a chick calls, the empty one stays silent.
            TestGame.RunUntil(() => full.AudioSource.isPlaying, 15, "the chick's call");
            Assert.Contains(full.AudioSource.LastOneShot, full.Audio);
            // A null LastOneShot means the empty pen never played anything.
            Assert.Null(empty.AudioSource.LastOneShot);

            // With sound off the pen keeps quiet.
            GameDataManager.MyGameData.Sound = false;
            // The 1.5 seconds give any call already under way time to end before silence is
            // required; Player.RunUntil returns false when the condition never held within its
            // limit, stepping 1/30 at a time.
            Player.Run(1.5f);
            Assert.False(Player.RunUntil(() => full.AudioSource.isPlaying, 30, 1f / 30f));
        }

        // ---- The developer panel ----

        [Fact]
        public void TheDeveloperPanelStaysClosedInAReleaseBuild()
        {
            StartPastTheGuide();
            Player.Run(2f);
            // After two seconds the build is not a development build and no debug scene exists.
            Assert.False(JallaRio.Framework.Game.Current.DevelopmentBuild);
            Assert.Null(JallaRio.Framework.Game.Current.SceneManager.GetScene("DebugScene"));
        }

        [Fact]
        public void TheDeveloperPanelEditsTheLocalSave()
        {
            StartPastTheGuide();
            // Opened directly, the panel works even though a release build never opens it on its
            // own.
            var debug = Open<DebugSceneController>("DebugScene");
            var data = GameDataManager.GameData;
            // The first configured goods id is the one the goods buttons change.
            int goods = Assets.Farm.Scripts.Config.ConfigModel.GoodsConfigs.First().Key;
            Action<string> tap = button => TestGame.Click("DebugScene", "Dashboard/" + button);

            // The switch slides the dashboard in.
            tap("BtnSwitch");
            Player.Run(0.6f);
            // After 0.6 seconds the dashboard has slid to x = -1.
            Assert.Equal(-1, debug.Dashboard.anchoredPosition.x);

            tap("AddCoins");
            tap("AddDiamond");
            // The totals are checked right after the taps, so these buttons change the save at
            // once; the next two subtractions bring money to exactly 0.
            Assert.Equal(10300, data.Money);
            Assert.Equal(1035, data.Diamond);
            tap("SubCoins");
            tap("SubCoins");
            Assert.Equal(0, data.Money);
            tap("SubDiamond");
            Assert.Equal(35, data.Diamond);

            tap("AddGoods");
            tap("AddGoods");
            tap("AddGoods");
            tap("SubGoods");
            // Three adds and one subtract leave 2, and CleanGoods empties the stock.
            Assert.Equal(2, data.GoodsStock[goods]);
            tap("CleanGoods");
            Assert.Equal(0, data.GoodsStock[goods]);

            // Sign points and level are checked against their values just before, since the test
            // does not fix them.
            int points = data.SignPoint;
            tap("AddSignPoints");
            Assert.Equal(points + 1, data.SignPoint);
            int level = data.Level;
            tap("LevelUp");
            Assert.Equal(level + 1, data.Level);
        }

        /// <summary>
        /// A player who left the tutorial at the step: the first start saves the farm there, the
        /// second resumes it.
        /// </summary>
        private static string StartInGuide(GuideState step, Action prepare = null)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            TestGame.StartToFarm(data);
            // The step is set after the first start and then saved, so the second start runs the
            // guide from that step; prepare shapes the farm before the save.
            GameDataManager.MyGameData.CurrentGuideStateNew = step;
            if (prepare != null)
            {
                prepare();
            }
            TestGame.Save();
            TestGame.StartToFarm(data);
            Player.Run(0.5f);
            return data;
        }

        private static void Until(GuideState step)
        {
            // The step name serves as the failure description.
            TestGame.RunUntil(() => GameDataManager.MyGameData.CurrentGuideStateNew == step, 20, step.ToString());
        }

        /// <summary>
        /// Taps Pony once its bubble takes taps.
        /// </summary>
        private static void ClickPony()
        {
            // Two seconds let the bubble open before the tap, as the wheat test waits 1.5 seconds.
            Player.Run(2f);
            TestGame.Click(PlayObject("PlaySceneUi/GuidePony").gameObject);
        }

        /// <summary>
        /// Drags the shop icon the tutorial lifts above its mask onto the ground under a green spot.
        /// </summary>
        private static void DropOnSpot(string spot)
        {
            // The spot is a child of the guide's green model, and its point is projected to ground
            // height 0 before the drop.
            Vector3 at = GuideController.GetInstance().GuideGreenModel.transform.Find(spot).position;
            DropGuideIcon(new Vector3(at.x, 0, at.z));
        }

        private static void DropGuideIcon(Vector3 ground)
        {
            // The icon's pointer handlers are called directly: down at (640, 360), a drag to
            // (1200, 300), then to the target, one frame, up at the target, and one second to let
            // the placement finish.
            var icon = PlayObject("PlaySceneUi/CanvasGuideUi/Icon").GetComponent<BuildingIconController>();
            Vector2 target = Camera.main.WorldToScreenPoint(ground);
            icon.OnPointerDown(new PointerEventData(EventSystem.current) {position = new Vector2(640, 360)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = new Vector2(1200, 300)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = target});
            Player.Frame(1f / 30f);
            icon.OnPointerUp(new PointerEventData(EventSystem.current) {position = target});
            Player.Run(1f);
        }

        [Fact]
        public void TheTutorialHoldsTheShopOpenUntilThreeFieldsStandOnTheGreenSpots()
        {
            // The farm as the wheat step leaves it: the wheat harvested, level 2 reached.
            string data = StartInGuide(GuideState.BuyThreeFieldPony, () =>
            {
                GameDataManager.GameData.Crops.Clear();
                GameDataManager.ChangeInventory(0, 6);
                GameDataManager.AddExp(ValuesManager.GetLevelExp(1));
            });
            TestGame.RunUntil(() => PonySays() != null, 10, "Pony");
            Assert.Equal("You leveled up! Let's grow more. Tap the button at the bottom left to open the shop and buy 3 new fields!", PonySays());
            ClickPony();
            Until(GuideState.BuyThreeFieldArrow);
            // The shop button rises above the mask, the arrow on it.
            GameObject store = GuideController.GetInstance().BtnStore;
            // While the arrow step runs, the shop button is moved under CanvasGuideUi.
            Assert.Equal("CanvasGuideUi", store.transform.parent.name);
            Assert.True(PlayObject("PlaySceneUi/GuideUi/Arrow/Buy").activeInHierarchy);
            TestGame.Click(store.gameObject);
            Until(GuideState.BuyThreeFieldFingerAnim);
            Player.Run(1f);

            // The shop stays open and the camera still while the fields are placed.
            StoreController.Hide();
            // Hide is ignored while the guide holds the shop, and the camera stays still.
            Assert.True(StoreController.IsExpand);
            Assert.False(GuideController.CanMoveCanera());
            int money = GameDataManager.GameData.Money;
            // A field dropped off the green spots is not bought.
            DropGuideIcon(TileHelper.TileToPosition(new Vector2(70, 76), new Point(1, 1), false, 0));
            // A field dropped off the spots is neither built nor paid for: still three fields and
            // the same money.
            Assert.Equal(3, JallaRio.Manager.BuildingManager.GetBuildings(0).Length);
            Assert.Equal(money, GameDataManager.GameData.Money);

            foreach (string spot in new[] {"di/0", "di/1", "di/2"})
            {
                DropOnSpot(spot);
            }
            Until(GuideState.PlanThreeCornPony);
            // Three fields on the spots end the step: six fields, money spent, the shop closed,
            // the button back under OwnerUi and the camera free.
            Assert.Equal(6, JallaRio.Manager.BuildingManager.GetBuildings(0).Length);
            Assert.True(GameDataManager.GameData.Money < money);
            Assert.False(StoreController.IsExpand);
            Assert.Equal("OwnerUi", store.transform.parent.name);
            Assert.True(GuideController.CanMoveCanera());

            // The step is saved once the next one begins, with Pony's corn tip tapped through to
            // the first field: the next start has the six fields.
            money = GameDataManager.GameData.Money;
            Player.Run(2f);
            Tap(JallaRio.Manager.BuildingManager.GetBuildings(0)[0].transform.position);
            Until(GuideState.PlanThreeCornFingerAnim);
            TestGame.StartToFarm(data);
            // The restart resumes at the corn step's Pony tip, with six fields and the money left
            // after the purchase.
            Assert.Equal(GuideState.PlanThreeCornPony, GameDataManager.MyGameData.CurrentGuideStateNew);
            Assert.Equal(6, GameDataManager.GameData.Buildings.Count(b => b.Id == 0));
            Assert.Equal(money, GameDataManager.GameData.Money);
        }

        /// <summary>
        /// A finger presses a ring icon of the open menu and drags it over the world points.
        /// </summary>
        private static void Sweep(int icon, params Vector3[] over)
        {
            // Icon index 0 is used below to harvest, and 1 to sow and to feed.
            TestGame.DragIcon(SectorMenuController.Instance.Icons[icon], over);
            Player.Run(0.5f);
        }

        /// <summary>
        /// Where the finger finds the farm objects: the middle of their bodies.
        /// </summary>
        private static Vector3[] At(IEnumerable<Component> items)
        {
            // The centre of each BoxCollider; an item without one throws here.
            return items.Select(c => c.GetComponent<BoxCollider>().bounds.center).ToArray();
        }

        private static void CloseLevelUp()
        {
            TestGame.RunUntil(() => IsOpen("LevelUpScene"), 10, "the level-up screen");
            Player.Run(0.5f);
            TestGame.Click("LevelUpScene", "Bg/BtnClose");
        }

        /// <summary>
        /// Taps the ring's speed-up: on the bar of a crop, animal or site, or on a factory's timer.
        /// </summary>
        private static void SpeedUp()
        {
            Player.Run(0.5f);
            GameObject bar = PlayObject("PlaySceneUi/SectorMenu/Bar/SpeedUpButton");
            // Uses the bar's button when it shows, otherwise the factory timer's.
            TestGame.Click(bar.activeInHierarchy ? bar : PlayObject("PlaySceneUi/SectorMenu/ProducingTimer/SpeedUpButton"));
        }

        /// <summary>
        /// Pony's tip tapped through to the step's target, once the tip takes taps.
        /// </summary>
        private static void TapAfterPony(GuideState step, Vector3 world)
        {
            Until(step);
            Player.Run(2f);
            Tap(world);
        }

        private static void BuyOnSpot(GuideState pony, string spot)
        {
            // The guide numbers each purchase's arrow step as the Pony step plus 10 and its finger
            // step plus 20, which these sums rely on; only the first spot is dropped here, and
            // tests drop the others with DropOnSpot.
            Until(pony);
            ClickPony();
            Until(pony + 10);
            TestGame.Click(GuideController.GetInstance().BtnStore.gameObject);
            Until(pony + 20);
            Player.Run(1f);
            DropOnSpot(spot);
        }

        [Fact]
        public void ANewPlayerIsGuidedFromTheFirstWheatToTheFirstOrderAndOfferedFacebook()
        {
            TestGame.StartToFarm();
            // The farm starts with the three fields the wheat step harvests.
            BuildingProperty[] fields = JallaRio.Manager.BuildingManager.GetBuildings(0);
            ClickPony();
            // The wheat: three fields harvested with the sickle reach level 2, which brings the
            // corn seeds and the chicken feed the next steps use.
            TapAfterPony(GuideState.HarvestThreeWheatPony, fields[0].transform.position);
            Until(GuideState.HarvestThreeWheatFingerAnim);
            Player.Run(0.5f);
            Sweep(0, At(fields));
            CloseLevelUp();
            // Select keeps the order of the ids, so goods 0, 1 and 26 are compared with 6, 3 and 3
            // in that order.
            Assert.Equal(new[] {6, 3, 3}, new[] {0, 1, 26}.Select(g => GameDataManager.GameData.GoodsStock[g]));
            BuyOnSpot(GuideState.BuyThreeFieldPony, "di/0");
            DropOnSpot("di/1");
            DropOnSpot("di/2");

            // The corn: sown on three fields, sped up with diamonds and harvested.
            fields = JallaRio.Manager.BuildingManager.GetBuildings(0);
            TapAfterPony(GuideState.PlanThreeCornPony, fields[0].transform.position);
            Until(GuideState.PlanThreeCornFingerAnim);
            Player.Run(0.5f);
            Sweep(1, At(fields.Take(3)));
            TapAfterPony(GuideState.DiamondSpeedUpThreeCornPony, fields[0].transform.position);
            Until(GuideState.DiamondSpeedUpThreeCornFingerAnim);
            // One speed-up for each of the three sown fields.
            SpeedUp();
            SpeedUp();
            SpeedUp();
            TapAfterPony(GuideState.HarvestThreeCornPony, fields[0].transform.position);
            Until(GuideState.HarvestThreeCornFingerAnim);
            Player.Run(0.5f);
            Sweep(0, At(fields.Take(3)));
            // Harvesting the three sped-up fields leaves 6 of goods 1.
            Assert.Equal(6, GameDataManager.GameData.GoodsStock[1]);

            // The coop and three chicks from the shop, fed, sped up and their eggs collected:
            // level 3.
            BuyOnSpot(GuideState.BuyAChickenHousePony, "jishe");
            // The new coop is the first building from GetBuildings(1).
            BuildingProperty coop = JallaRio.Manager.BuildingManager.GetBuildings(1)[0];
            TapAfterPony(GuideState.BuyThreeChicksPony, coop.transform.position);
            Until(GuideState.BuyThreeChicksFingerAnim);
            Player.Run(1f);
            Vector2 onCoop = Camera.main.WorldToScreenPoint(coop.transform.position);
            // Three chicks: each drag takes the icon the guide lifts and drops it on the coop's
            // screen point.
            for (int i = 0; i < 3; i++)
            {
                var chick = PlayObject("PlaySceneUi/CanvasGuideUi/Icon").GetComponent<AnimalIconController>();
                chick.OnPointerDown(new PointerEventData(EventSystem.current) {position = new Vector2(640, 360)});
                chick.OnDrag(new PointerEventData(EventSystem.current) {position = onCoop});
                chick.OnPointerUp(new PointerEventData(EventSystem.current) {position = onCoop});
                Player.Run(1f);
            }
            TapAfterPony(GuideState.FeedThreeChicksPony, coop.transform.position);
            Until(GuideState.FeedThreeChicksFingerAnim);
            Player.Run(1f);
            // The chicks are found as children of the coop, ready for feeding and for collecting
            // eggs.
            AnimalController[] chicks = coop.GetComponentsInChildren<AnimalController>();
            Sweep(1, At(chicks));
            TapAfterPony(GuideState.DiamondSpeedUpThreeChicksProductionPony, coop.transform.position);
            Until(GuideState.DiamondSpeedUpThreeChicksProductionFingerAnim);
            SpeedUp();
            SpeedUp();
            SpeedUp();
            TapAfterPony(GuideState.HarvestEggsPony, coop.transform.position);
            Until(GuideState.HarvestEggsFingerAnim);
            Player.Run(1f);
            Sweep(0, At(chicks));
            // Three eggs, one per chick, are stocked as goods 21.
            Assert.Equal(3, GameDataManager.GameData.GoodsStock[21]);
            CloseLevelUp();

            // The feed mill: bought, built at once with diamonds, opened, then a chicken feed made,
            // sped up and collected: level 4.
            BuyOnSpot(GuideState.BuyAFeedFactoryPony, "jiqi");
            BuildingProperty mill = JallaRio.Manager.BuildingManager.GetBuildings(14)[0];
            TapAfterPony(GuideState.DiamondSpeedUpFeedFactoryPony, mill.transform.position);
            Until(GuideState.DiamondSpeedUpFeedFactoryFingerAnim);
            // A single speed-up finishes building the mill, and the guide moves to the gift finger
            // step, which a tap on the mill answers.
            SpeedUp();
            Until(GuideState.FeedFactoryGiftModelFingerAnim);
            Player.Run(1f);
            Tap(mill.transform.position);
            TapAfterPony(GuideState.ProductionAChickenFeedPony, mill.transform.position);
            Until(GuideState.ProductionAChickenFeedFingerAnim);
            Player.Run(0.5f);
            // Index 0 here is dragged onto the mill to start a chicken feed.
            Sweep(0, mill.transform.position);
            Until(GuideState.DiamondSpeedUpAChickenFeedFingerAnim);
            SpeedUp();
            TapAfterPony(GuideState.HarvestAChickenFeedPony, mill.transform.position);
            // Tapping the finished feed reaches level 4 straight away.
            Until(GuideState.LevelUpToFour);
            CloseLevelUp();
            Assert.Equal(4, GameDataManager.GameData.Level);

            // The first order: the board, the lifted order, its details, then sent with two wheat.
            TapAfterPony(GuideState.OpenOrderSystemPony, GameObject.Find("gonggaopai").transform.position);
            Until(GuideState.OpenOrderSystemArrow);
            Player.Run(1f);
            var orders = (OrderSceneController)JallaRio.Framework.Game.Current.SceneManager.GetScene("OrderScene");
            Transform panel = orders.OrderPanelTransform;
            Assert.Equal("One order can be sent right now! Tap it to see it!", panel.Find("FingerAnimDesc/miaosu").GetComponent<Text>().text);
            // The order the guide lifts is the OrderSynopsis sitting directly under the panel;
            // Single fails unless there is exactly one.
            TestGame.Click(panel.GetComponentsInChildren<OrderSynopsis>().Single(o => o.transform.parent == panel).gameObject);
            Until(GuideState.OpenOrderSystemShowOrderDetail);
            Player.Run(1f);
            TestGame.Click(panel.Find("FingerAnimDesc").gameObject);
            Until(GuideState.OpenOrderSystemSendOrder);
            Player.Run(1f);
            int wheat = GameDataManager.GameData.GoodsStock[0];
            TestGame.Click(orders.BtnSend.gameObject);
            // Sending takes the order's two wheat from stock.
            Assert.Equal(wheat - 2, GameDataManager.GameData.GoodsStock[0]);

            // Pony's closing tip, then the tutorial is over and offers Facebook.
            Until(GuideState.GuideOverPony);
            Assert.Equal("Now you know the basics of the farm. Let's grow it together with Pony!", PonySays());
            ClickPony();
            Until(GuideState.GuideOver);
            Player.Run(1f);
            // Once the guide is over, the sign-in offer appears as a dialog.
            Assert.Equal("Connect to FB to get 20 diamonds!", Dialog());
        }

        [Fact]
        public void AtTheOrderStepOnlyTheOrderBoardTakesATap()
        {
            // Adding the experience of the first three levels brings the farm up to the order
            // step's level.
            StartInGuide(GuideState.OpenOrderSystemPony, () => GameDataManager.AddExp(ConfigModel.LevelExp.Take(3).Sum(l => l.Exp)));
            TestGame.RunUntil(() => PonySays() != null, 10, "Pony");
            Assert.True(PlayObject("PlaySceneUi/GuideUi/Arrow/Order").activeInHierarchy);
            Player.Run(2f);

            // A field tap is refused, and the order board stays closed until the board itself is
            // tapped.
            Tap(JallaRio.Manager.BuildingManager.GetBuildings(0)[0].transform.position);
            Assert.Contains("During the tutorial, please follow the animation.", Toasts());
            Assert.False(IsOpen("OrderScene"));
            Tap(GameObject.Find("gonggaopai").transform.position);
            TestGame.RunUntil(() => IsOpen("OrderScene"), 10, "the order board");
            // The tutorial's order asks for two wheat.
            Assert.Equal(new Dictionary<int, int> {{0, 2}}, GameDataManager.MyGameData.OrderList[GuideController.OrderIndex].Goods);
        }

        [Fact]
        public void TheLastTipEndsTheTutorialAndOffersFacebook()
        {
            // A player who left on Pony's closing tip finds the tutorial over at the next start.
            StartInGuide(GuideState.GuideOverPony);
            // The restart turns the closing tip into a finished guide at once, Pony is gone, and
            // taps are answered normally again.
            Assert.Equal(GuideState.GuideOver, GameDataManager.MyGameData.CurrentGuideStateNew);
            Assert.Equal("Connect to FB to get 20 diamonds!", Dialog());
            Assert.True(GuideController.IsResponseOnClickEvent());
            Assert.Null(PonySays());

            // Yes starts the sign-in, which ends when a socialId has been stored in PlayerPrefs.
            ClickDialog("BtnYes");
            TestGame.RunUntil(() => !string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")), 20, "the Facebook sign-in");
        }
    }
}
