using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using Language;
using Assets.Farm.Scripts.Controller;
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
        public void Dispose()
        {
            TestGame.StopServer();
        }

        /// <summary>
        /// A returning player past the tutorial: the first start saves the finished guide, the
        /// second start loads it.
        /// </summary>
        private static string StartPastTheGuide()
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            StartNew(data);
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            Save();
            TestGame.StartToFarm(data);
            // The farm then opens its friends and chat overlays.
            TestGame.RunUntil(() => IsOpen("ChatScene"), 20, "the chat overlay");
            return data;
        }

        /// <summary>
        /// A new player's start. The message box's memory of its last toast belongs to the previous
        /// player's engine (its clock starts again), so it is forgotten as a new player would have it.
        /// </summary>
        private static void StartNew(string data = null)
        {
            typeof(MessageBox).GetField("_lastMsg", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            TestGame.StartToFarm(data);
        }

        private static void Save()
        {
            GuideController.CanSaveData = true;
            bool? saved = null;
            GameDataManager.SaveData(true, ok => saved = ok, true);
            TestGame.RunUntil(() => saved.HasValue, 20, "the save");
            Assert.True(saved.Value);
        }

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
            return scene.transform.Find(path).gameObject;
        }

        /// <summary>
        /// The player's name and avatar as the server holds them.
        /// </summary>
        private static (string Name, int Avatar) ServerPlayer()
        {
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
            Player.Run(0.2f);
            return MessageBoxObject.transform.Find("TipLines").GetComponentsInChildren<Text>()
                .Where(t => t.color.a > 0).Select(t => t.text).ToList();
        }

        private static string Dialog()
        {
            GameObject box = MessageBoxObject.transform.Find("Box").gameObject;
            return box.activeSelf ? box.transform.Find("Message").GetComponent<Text>().text : null;
        }

        private static void ClickDialog(string button)
        {
            MessageBoxObject.transform.Find("Box/" + button).GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// A finger down and up over the world point, as the farm's touch reads it.
        /// </summary>
        private static void Tap(Vector3 world)
        {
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
            Assert.Equal(Color.green, settings.SoundFlag.color);

            settings.OnSoundToggle();
            settings.OnMusicToggle();
            settings.OnChatSwitchClick();

            Assert.False(GameDataManager.MyGameData.Sound);
            Assert.False(GameDataManager.MyGameData.Music);
            Assert.False(GameDataManager.MyGameData.ChatEnable);
            Assert.Equal(Color.red, settings.SoundFlag.color);
            Assert.Equal(Color.red, settings.MusicFlag.color);
            Assert.True(Find(settings, "Mask/ParentalControlBox/Panel/Content/Chat/Off").activeSelf);
            Assert.False(Find(settings, "Mask/ParentalControlBox/Panel/Content/Chat/On").activeSelf);
            Assert.False(ChatSceneController.Current.ChatPanel.parent.gameObject.activeSelf);

            settings.OnChatSwitchClick();
            Assert.True(GameDataManager.MyGameData.ChatEnable);
            Assert.True(ChatSceneController.Current.ChatPanel.parent.gameObject.activeSelf);
        }

        [Fact]
        public void SwitchingTheLanguageChangesTheShownTextsAtOnceAndIsKept()
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            StartNew(data);
            var settings = Open<SettingsSceneController>("SettingsScene");
            Text close = Find(settings, "Mask/Panel/BtnClose/Text").GetComponent<Text>();
            // From English.json, in the font of the Latin languages; the ID in the digits font.
            Assert.Equal("Close", close.text);
            Assert.Equal("tongyong_b", close.font.name);
            Assert.Equal("LuckiestGuy", settings.TxtShortId.font.name);

            int changed = 0;
            Action onChanged = () => changed++;
            LanguageService.Changed += onChanged;
            try
            {
                // The country button calls OnLanguageClick with itself.
                Find(settings, "Mask/LanguageBox/LanguageGroup/Country/zh").GetComponent<Button>().onClick.Invoke();
            }
            finally
            {
                LanguageService.Changed -= onChanged;
            }

            Assert.Equal(1, changed);
            Assert.Equal("Chinese", LanguageService.GetCurrentLanguage().Name);
            Assert.Equal("关闭", close.text);
            Assert.Equal("China", close.font.name);
            Assert.Equal("LuckiestGuy", settings.TxtShortId.font.name);
            Assert.True(Find(settings, "Mask/LanguageBox/LanguageGroup/Country/zh/Selected").activeSelf);
            Assert.False(Find(settings, "Mask/LanguageBox/LanguageGroup/Country/en/Selected").activeSelf);

            // The choice is kept on the device: the next start speaks Chinese.
            TestGame.StartToFarm(data);
            Assert.Equal("Chinese", LanguageService.GetCurrentLanguage().Name);
            Assert.Equal("是", LanguageService.GetFromFile("UI", "Yes"));
        }

        [Fact]
        public void RenameAndNewAvatarFromSettingsReachTheServerAndTheSave()
        {
            StartPastTheGuide();
            var settings = Open<SettingsSceneController>("SettingsScene");
            string oldName = GameDataManager.MyPlayerData.Name;

            settings.OnEditClick();
            Assert.True(settings.InputName.gameObject.activeSelf);
            Assert.Equal(oldName, settings.InputName.text);
            settings.InputName.text = "Farmer Joe";
            settings.InputName.onEndEdit.Invoke(settings.InputName.text);
            TestGame.RunUntil(() => GameDataManager.MyPlayerData.Name == "Farmer Joe", 20, "the new name");
            Assert.Equal("Farmer Joe", GameDataManager.MyGameData.NickName);
            Assert.Equal("Farmer Joe", settings.TxtName.text);
            Assert.Equal("Farmer Joe", ServerPlayer().Name);

            // A name the rules refuse goes nowhere and says why.
            settings.OnEditClick();
            settings.InputName.text = "Player";
            settings.InputName.onEndEdit.Invoke(settings.InputName.text);
            Assert.Contains("Please enter a valid name, between 3 and 20 length.", Toasts());
            Assert.Equal("Farmer Joe", GameDataManager.MyPlayerData.Name);

            // The avatar frame opens the choices; a pick is shown and sent with the name.
            Find(settings, "Mask/Panel/AvatarGroup/Frame").GetComponent<Button>().onClick.Invoke();
            Assert.True(Find(settings, "Mask/Panel/AvatarGroup/AvatarSelector").activeSelf);
            PickAvatar(settings, "Mask/Panel/AvatarGroup/AvatarSelector", "2");
            Assert.False(Find(settings, "Mask/Panel/AvatarGroup/AvatarSelector").activeSelf);
            Assert.Equal("2", Find(settings, "Mask/Panel/AvatarGroup/Avatar").GetComponent<Image>().sprite.name);
            Assert.Equal(2, GameDataManager.MyGameData.Avatar);
            TestGame.RunUntil(() => ServerPlayer().Avatar == 2, 20, "the avatar on the server");
            Assert.Equal("Farmer Joe", ServerPlayer().Name);
        }

        private static void PickAvatar(Component scene, string selector, string avatar)
        {
            AvatarItemController item = Find(scene, selector + "/Viewport/Content").GetComponentsInChildren<AvatarItemController>()
                .Single(i => i.transform.Find("Avatar").GetComponent<Image>().sprite.name == avatar);
            item.GetComponent<Button>().onClick.Invoke();
        }

        [Fact]
        public void SupportPrivacyRateAndThePackageNameOnTheTenthTap()
        {
            StartPastTheGuide();
            var settings = Open<SettingsSceneController>("SettingsScene");

            settings.OnHelpClick();
            Assert.StartsWith("mailto:" + GameDataManager.Email + "?subject=", Application.LastOpenedUrl);
            Assert.Contains(Uri.EscapeDataString("Barn Story Support - " + GameDataManager.MyPlayerData.ShortId + "-"), Application.LastOpenedUrl);
            settings.OnPrivacyClick();
            Assert.Equal("http://www.game-site.example/privacy.html", Application.LastOpenedUrl);

            for (int i = 0; i < 9; i++)
            {
                settings.OnPackageNameClick();
            }
            Assert.DoesNotContain(Application.identifier, Toasts());
            settings.OnPackageNameClick();
            Assert.Contains(Application.identifier, Toasts());

            settings.OnRateClick();
            TestGame.RunUntil(() => IsOpen("RateUs"), 20, "the rate screen");
        }

        [Fact]
        public void ResetTheFarmAfterConfirmingStartsAgainOnAFreshSave()
        {
            StartPastTheGuide();
            GameDataManager.Income(CurrencyType.Money, 500, IncomeReason.Gift);
            var settings = Open<SettingsSceneController>("SettingsScene");

            settings.OnResetClick();
            Assert.Equal("Are you sure to reset your farm data?", Dialog());
            ClickDialog("BtnYes");
            Assert.Null(Dialog());
            // The server wipes the stall, the game saves a fresh farm and starts again.
            TestGame.RunUntil(() => !TestGame.FarmOpen(), 20, "the restart");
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
            var settings = Open<SettingsSceneController>("SettingsScene");
            lock (TestGame.Server.State.SyncRoot)
            {
                TestGame.Server.State.Players.Remove(GameDataManager.MyPlayerData.Guid);
            }

            settings.OnResetClick();
            ClickDialog("BtnYes");
            TestGame.RunUntil(() => Toasts().Contains("Reset your farm data failed, please try again later."), 20, "the failure");
            Assert.True(TestGame.FarmOpen());
            Assert.Equal(800, GameDataManager.GameData.Money);
        }

        // ---- Name and avatar ----

        [Fact]
        public void RenameScreenSendsTheNameWithThePickedAvatar()
        {
            StartPastTheGuide();
            var rename = Open<ChangeNameSceneController>("ChangeNameTipScene", new Dictionary<string, object> {{"State", "Guide"}});
            Assert.Equal("Congratulations for upgrading to 1 level, name your farm and legend will start here!",
                Find(rename, "Mask/Content/Horse/Dialog").GetComponent<Text>().text);

            const string box = "Mask/Content/NameBox";
            Find(rename, box + "/AvatarGroup/Frame").GetComponent<Button>().onClick.Invoke();
            PickAvatar(rename, box + "/AvatarGroup/AvatarSelector", "3");
            Assert.Equal("3", Find(rename, box + "/AvatarGroup/Avatar").GetComponent<Image>().sprite.name);
            // Picking alone sends nothing.
            Assert.NotEqual(3, ServerPlayer().Avatar);

            var input = Find(rename, box + "/InputName").GetComponent<InputField>();
            input.text = "ab";
            Find(rename, box + "/ConfirmButton").GetComponent<Button>().onClick.Invoke();
            Assert.Contains("Please enter a valid name, between 3 and 20 length.", Toasts());

            input.text = "Meadow Farm";
            Find(rename, box + "/ConfirmButton").GetComponent<Button>().onClick.Invoke();
            TestGame.RunUntil(() => !IsOpen("ChangeNameTipScene"), 20, "the screen to close");
            Assert.Equal("Meadow Farm", GameDataManager.MyPlayerData.Name);
            Assert.Equal(3, GameDataManager.MyGameData.Avatar);
            Assert.Equal("Meadow Farm", ServerPlayer().Name);
            Assert.Equal(3, ServerPlayer().Avatar);
        }

        [Fact]
        public void NameRules()
        {
            StartNew();
            Assert.True(ChangeNameSceneController.ValidateName("Bob"));
            Assert.True(ChangeNameSceneController.ValidateName("  Bob  "));
            Assert.True(ChangeNameSceneController.ValidateName(new string('a', 20)));
            Assert.False(ChangeNameSceneController.ValidateName(null));
            Assert.False(ChangeNameSceneController.ValidateName(" ab "));
            Assert.False(ChangeNameSceneController.ValidateName(new string('a', 21)));
            Assert.False(ChangeNameSceneController.ValidateName("PLAYER"));
            Assert.False(ChangeNameSceneController.ValidateName("big bastard"));
        }

        // ---- The tutorial ----

        private static GameObject PlayObject(string path)
        {
            return GameObject.Find("PlayScene").transform.Find(path).gameObject;
        }

        private static string PonySays()
        {
            GameObject pony = PlayObject("PlaySceneUi/GuidePony");
            Text text = pony.activeInHierarchy ? pony.GetComponentsInChildren<Text>().FirstOrDefault() : null;
            return text != null ? text.text : null;
        }

        [Fact]
        public void NewPlayerTutorialWelcomesPointsAtTheRipeWheatAndSavesTheStep()
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            StartNew(data);
            TestGame.RunUntil(() => PonySays() != null, 10, "Pony");
            Assert.Equal("Welcome to the farm! I'm Pony, your assistant. I'll show you everything about farming!", PonySays());
            // Pony takes taps once its bubble has opened.
            Player.Run(1.5f);

            PlayObject("PlaySceneUi/GuidePony").GetComponent<Button>().onClick.Invoke();
            TestGame.RunUntil(() => GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.HarvestThreeWheatPony, 10, "the wheat step");
            Assert.Equal("The wheat is ripe! Tap a field to harvest it!", PonySays());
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
            Assert.True(PlayObject("PlaySceneUi/GuideFingerAnimDesc").activeInHierarchy);

            // The finished step was saved: the next start resumes there.
            TestGame.StartToFarm(data);
            TestGame.RunUntil(() => PonySays() != null, 10, "Pony");
            Assert.Equal("The wheat is ripe! Tap a field to harvest it!", PonySays());
        }

        [Fact]
        public void TheTutorialLocksTheCameraWhilePlacingAGuidedPurchase()
        {
            StartNew();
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
            var play = PlaySceneController.Instance;
            var scenes = JallaRio.Framework.Game.Current.SceneManager;
            var buttons = new List<KeyValuePair<Action, string>>
            {
                new KeyValuePair<Action, string>(play.OnBtnSettingsClick, "SettingsScene"),
                new KeyValuePair<Action, string>(play.OnBtnAddCoinClick, "IAPScene"),
                new KeyValuePair<Action, string>(play.OnBtnSaleClick, "BonusScene"),
                new KeyValuePair<Action, string>(play.OnBtnRouletteClick, "RouletteScene"),
                new KeyValuePair<Action, string>(play.OnBtnNoticeClick, "NoticeScene"),
                new KeyValuePair<Action, string>(PlaySceneController.PopupWharfOrderScene, "WharfOrder"),
                new KeyValuePair<Action, string>(PlaySceneController.PopupAddFrirndScene, "AddFriendScene"),
                new KeyValuePair<Action, string>(PlayObject("PlaySceneUi/BtnEdit").GetComponent<Button>().onClick.Invoke, "EditScene"),
            };
            foreach (KeyValuePair<Action, string> button in buttons)
            {
                button.Key();
                TestGame.RunUntil(() => IsOpen(button.Value), 20, button.Value);
                if (button.Value == "IAPScene")
                {
                    Assert.Equal(CurrencyType.Money, scenes.GetScene("IAPScene").GetParam<CurrencyType>("Currency"));
                }
                scenes.GetScene(button.Value).Close(true);
                TestGame.RunUntil(() => scenes.GetScene(button.Value) == null, 20, button.Value + " to close");
            }
        }

        [Fact]
        public void AProfaneNameAsksForARenameAtStartUnlessTheRatePromptTakesTheStart()
        {
            string data = StartPastTheGuide();
            lock (TestGame.Server.State.SyncRoot)
            {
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
            Save();
            TestGame.StartToFarm(data);
            TestGame.RunUntil(() => IsOpen("RateUs"), 10, "the rate prompt");
            Player.Run(1f);
            Assert.False(IsOpen("ChangeNameTipScene"));
        }

        // ---- Messages and sound ----

        [Fact]
        public void ToastsDropTheSameTextWithinOneAndAHalfSecondsAndDialogsRunTheChosenOption()
        {
            StartNew();
            MessageBox.Show("Barn full");
            MessageBox.Show("Barn full");
            MessageBox.Show("Silo full");
            Assert.Equal(new[] {"Barn full", "Silo full"}, Toasts());
            Player.Run(1.5f);
            MessageBox.Show("Barn full");
            Assert.Equal(2, Toasts().Count(t => t == "Barn full"));

            string chosen = null;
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
            AudioSource source = GameObject.Find("[Global]").GetComponent<AudioSource>();
            AudioManager.PlayOnShoot("coins");
            Assert.Equal("coins", source.LastOneShot.name);

            GameDataManager.MyGameData.Sound = false;
            PlaySceneController.Instance.OnBtnSettingsClick();
            Assert.Equal("coins", source.LastOneShot.name);

            GameDataManager.MyGameData.Sound = true;
            PlaySceneController.Instance.OnBtnSettingsClick();
            Assert.Equal("click", source.LastOneShot.name);
        }

        // ---- The developer panel ----

        [Fact]
        public void TheDeveloperPanelStaysClosedInAReleaseBuild()
        {
            StartPastTheGuide();
            Player.Run(2f);
            Assert.False(JallaRio.Framework.Game.Current.DevelopmentBuild);
            Assert.Null(JallaRio.Framework.Game.Current.SceneManager.GetScene("DebugScene"));
        }

        [Fact]
        public void TheDeveloperPanelEditsTheLocalSave()
        {
            StartPastTheGuide();
            var debug = Open<DebugSceneController>("DebugScene");
            var data = GameDataManager.GameData;
            int goods = Assets.Farm.Scripts.Config.ConfigModel.GoodsConfigs.First().Key;

            debug.OnAddCoinsClick();
            debug.OnAddDiamondClick();
            Assert.Equal(10300, data.Money);
            Assert.Equal(1035, data.Diamond);
            debug.OnSubCoinsClick();
            debug.OnSubCoinsClick();
            Assert.Equal(0, data.Money);

            debug.OnAddGoodsClick();
            debug.OnAddGoodsClick();
            Assert.Equal(2, data.GoodsStock[goods]);
            debug.OnCleanGoodsClick();
            Assert.Equal(0, data.GoodsStock[goods]);
        }

        // ---- scratch walk ----
        private static void Log(string s)
        {
            File.AppendAllText("/tmp/walk.log", s + "\n");
        }
        private static GuideState Step()
        {
            return GameDataManager.MyGameData.CurrentGuideStateNew;
        }

        private static void Until(GuideState state)
        {
            TestGame.RunUntil(() => Step() == state, 20, state.ToString());
        }

        private static void ClickPony()
        {
            Player.Run(2f);
            PlayObject("PlaySceneUi/GuidePony").GetComponent<Button>().onClick.Invoke();
        }

        private static SectorButtonController RingIcon(int id, ButtonType type)
        {
            return SectorMenuController.Instance.Icons.First(i => i.gameObject.activeSelf && i.Id == id && i.Type == type);
        }

        private static void Sweep(SectorButtonController icon, params Vector3[] over)
        {
            var e = new PointerEventData(EventSystem.current) {position = icon.transform.position};
            ExecuteEvents.Execute(icon.gameObject, e, ExecuteEvents.pointerDownHandler);
            foreach (Vector3 world in over)
            {
                Vector2 screen = Camera.main.WorldToScreenPoint(world);
                e.delta = screen - e.position;
                e.position = screen;
                ExecuteEvents.Execute(icon.gameObject, e, ExecuteEvents.dragHandler);
                Player.Frame(1f / 30f);
            }
            ExecuteEvents.Execute(icon.gameObject, e, ExecuteEvents.pointerUpHandler);
            Player.Frame(1f / 30f);
        }

        private static void DropGuided(string spotName)
        {
            Transform guideUi = PlayObject("PlaySceneUi/CanvasGuideUi").transform;
            var icon = guideUi.Find("Icon").GetComponent<BuildingIconController>();
            Vector3 spot = GuideController.GetInstance().GuideGreenModel.transform.Find(spotName).position;
            Vector3 target = Camera.main.WorldToScreenPoint(new Vector3(spot.x, 0, spot.z));
            icon.OnPointerDown(new PointerEventData(EventSystem.current) {position = new Vector2(640, 360)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = new Vector2(1200, 300)});
            icon.OnDrag(new PointerEventData(EventSystem.current) {position = target});
            Player.Frame(1f / 30f);
            icon.OnPointerUp(new PointerEventData(EventSystem.current) {position = target});
            Player.Run(1f);
        }

        [Fact]
        public void TutorialWalk()
        {
            UUNI.Utilities.Debugger.ForceAllOutput();
            StartNew();
            TestGame.RunUntil(() => PonySays() != null, 10, "Pony");
            for (int y = 60; y < 85; y++)
            {
                var sb = new System.Text.StringBuilder();
                for (int x = 55; x < 80; x++) sb.Append(GameDataManager.Mapdata[y, x] == -1 ? '.' : GameDataManager.Mapdata[y, x] == -2 ? 'x' : 'B');
                Log(y + " " + sb);
            }
            ClickPony();
            Until(GuideState.HarvestThreeWheatPony);
            Player.Run(2f);
            var fields = JallaRio.Manager.BuildingManager.GetBuildings(0);
            Tap(fields[0].transform.position);
            Until(GuideState.HarvestThreeWheatFingerAnim);
            Player.Run(1f);
            Log("menu shown " + SectorMenuController.Shown + " " + GuideController.GetInstance().GuideGreenModel.transform.Find("di/1").localPosition + " " + string.Join(",", StoreController.Init.transform.Find("Background").Cast<Transform>().Select(t => t.name)));
            Sweep(RingIcon(1, ButtonType.Tools), fields.Select(f => f.transform.position).ToArray());
            Until(GuideState.LevelUpToTwo);
            Log("exp " + GameDataManager.GameData.Level + " " + GameDataManager.GameData.Exp);
            GameDataManager.AddExp(17);
            TestGame.RunUntil(() => IsOpen("LevelUpScene"), 20, "level up");
            Player.Run(1f);
            ((LevelUpController)JallaRio.Framework.Game.Current.SceneManager.GetScene("LevelUpScene")).OnCloseClick();
            Until(GuideState.BuyThreeFieldPony);
            ClickPony();
            Until(GuideState.BuyThreeFieldArrow);
            GuideController.GetInstance().BtnStore.GetComponent<Button>().onClick.Invoke();
            Player.Run(0.5f);
            Log("store " + string.Join(",", StoreController.Init.transform.Find("Background").Cast<Transform>().Select(t => t.name + ":" + t.gameObject.activeSelf)));
            Log("rows " + StoreController.Init.transform.Find("Background/BuildingPage/Viewport/Content").childCount);
            Until(GuideState.BuyThreeFieldFingerAnim);
            Player.Run(1f);
            Transform guideUi = PlayObject("PlaySceneUi/CanvasGuideUi").transform;
            Log("guide canvas " + guideUi.childCount);
            var green = GuideController.GetInstance().GuideGreenModel.transform.Find("di");
            for (int i = 0; i < 3; i++)
            {
                var icon = guideUi.Find("Icon").GetComponent<BuildingIconController>();
                Vector3 spot = green.GetChild(i).position;
                Vector3 target = Camera.main.WorldToScreenPoint(new Vector3(spot.x, 0, spot.z));
                icon.OnPointerDown(new PointerEventData(EventSystem.current) {position = new Vector2(640, 360)});
                icon.OnDrag(new PointerEventData(EventSystem.current) {position = new Vector2(1200, 300)});
                icon.OnDrag(new PointerEventData(EventSystem.current) {position = target});
                Player.Frame(1f / 30f);
                var sel = TouchController.Init.SelectedBuilding;
                Log("sel " + (sel == null ? "null" : sel.name + " " + sel.transform.localPosition + " field0 " + fields[0].transform.localPosition + " can " + GuideController.CanBuildingHere));
                icon.OnPointerUp(new PointerEventData(EventSystem.current) {position = target});
                Player.Run(1f);
                Log("fields " + JallaRio.Manager.BuildingManager.GetBuildings(0).Length + " " + Step());
            }
            Log("at " + Step() + " cam " + Camera.main.transform.position + " " + string.Join(" ", JallaRio.Manager.BuildingManager.GetBuildings(0).Select(f => f.transform.position.ToString())));
            fields = JallaRio.Manager.BuildingManager.GetBuildings(0);
            Vector3[] three = fields.Take(3).Select(f => f.transform.position + new Vector3(-1.5f, 4f, -1.5f)).ToArray();
            Player.Run(2f);
            Tap(three[0]);
            Log("target " + (GuideController.TouchTarget == null ? "null" : GuideController.TouchTarget.name) + " f0 " + fields[0].name + " state " + fields[0].GetComponent<FieldController>().State + " toasts " + string.Join("|", Toasts()) + " layer " + fields[0].gameObject.layer);
            Until(GuideState.PlanThreeCornFingerAnim);
            Player.Run(1f);
            Log("corn stock " + GameDataManager.GameData.GoodsStock[1]);
            Sweep(RingIcon(1, ButtonType.Goods), three);
            Until(GuideState.DiamondSpeedUpThreeCornPony);
            Player.Run(2f);
            Tap(three[0]);
            Until(GuideState.DiamondSpeedUpThreeCornFingerAnim);
            Player.Run(1f);
            for (int i = 0; i < 3; i++)
            {
                Tap(three[i]);
                SectorMenuController.Instance.OnBtnSpeedUpClick();
                Player.Run(0.5f);
                Log("speed " + i + " " + fields[i].GetComponent<FieldController>().State + " " + Step());
            }
            Until(GuideState.HarvestThreeCornPony);
            Player.Run(2f);
            Tap(three[0]);
            Until(GuideState.HarvestThreeCornFingerAnim);
            Player.Run(1f);
            Sweep(RingIcon(1, ButtonType.Tools), three);
            Until(GuideState.BuyAChickenHousePony);
            Log("exp " + GameDataManager.GameData.Level + " " + GameDataManager.GameData.Exp);
            ClickPony();
            Until(GuideState.BuyAChickenHouseArrow);
            Player.Run(1f);
            GuideController.GetInstance().BtnStore.GetComponent<Button>().onClick.Invoke();
            Until(GuideState.BuyAChickenHouseFingerAnim);
            Player.Run(1f);
            DropGuided("jishe");
            Until(GuideState.BuyThreeChicksPony);
            Log("exp " + GameDataManager.GameData.Level + " " + GameDataManager.GameData.Exp);
            Log("done " + Step());
        }
    }
}
