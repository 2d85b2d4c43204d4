/*
 * Tests that build the game's UI components on a fresh engine, then drive them frame by frame
 * through Player.Frame or Player.Run, or until a condition holds through TestGame.RunUntil, and
 * check positions, texts and colours. Some state is static and shared between tests:
 * GameDataManager's mode and farm, and the stored prefs and settings. Tests that change this state
 * put it back with try/finally or by clearing it afterwards. The save tests work on a data folder:
 * the first start writes to it, and a second start on the same folder must read back what the
 * first one stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Effects;
using Assets.Farm.Scripts.Ui;
using JallaRio.Components;
using JallaRio.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's UI components built as a scene holds them, run in the engine loop; and the rules
    /// of the game's utilities that they and the game's saves rest on.
    /// </summary>
    public class ComponentTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so
        /// TestGame.StopServer runs after every test, whether the test passed or failed.
        /// </summary>
        public void Dispose()
        {
            TestGame.StopServer();
        }

        /// <summary>
        /// The RectTransform comes first in the component list. Passing false to SetParent keeps
        /// the child's local position and scale instead of its world position, so the sizes set
        /// later are relative to the parent.
        /// </summary>
        private static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, new[] {typeof(RectTransform)}.Concat(components).ToArray());
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        /// <summary>
        /// Each frame lasts 1/30 s, so Frames(30) advances the engine by one second.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Player.Frame(1f / 30f);
            }
        }

        [Fact]
        public void ProgressBarEasesTowardItsTargetOnlyForwardThenFillsAndReportsCompleted()
        {
            TestGame.FreshEngine();
            var go = Ui("ProgressBar", null);
            var bar = go.AddComponent<ProgressBar>();
            bar.Background = Ui("Background", go.transform, typeof(Image)).GetComponent<Image>();
            bar.Bar = Ui("Bar", go.transform, typeof(Image)).GetComponent<Image>();
            // With the BottomToUp style, the bar is expected to fill vertically, which the last
            // assertion checks.
            bar.Setup(null, null, ProgressBar.ProgressBarStyle.BottomToUp);
            bool completed = false;
            bar.Completed += () => completed = true;
            // The bar is hidden first so that the check below shows that ProgressTo makes it
            // active again.
            bar.Hide();

            bar.ProgressTo(0.5f, 1f);
            Assert.True(go.activeSelf);
            Frames(30);
            // It eases toward 0.5 without reaching it; a lower target does not move it back.
            Assert.InRange(bar.Bar.fillAmount, 0.3f, 0.49f);
            // The target 0.2 is below the current fill of about 0.3 to 0.49, so the fill must keep
            // rising toward 0.5 and not drop.
            bar.ProgressTo(0.2f, 1f);
            Frames(30);
            Assert.InRange(bar.Bar.fillAmount, 0.4f, 0.49f);
            Assert.False(completed);

            // The end fills at a fixed rate in 0.2 s: six frames of 1/30 s, whatever float rounding leaves.
            bar.ProgressTo(1f);
            Frames(5);
            Assert.False(completed);
            Frames(1);
            Assert.True(completed);
            // The fill ends at exactly 1 and Completed is raised once it gets there, not before.
            Assert.Equal(1f, bar.Bar.fillAmount);
            Assert.Equal(Image.FillMethod.Vertical, bar.Bar.fillMethod);
        }

        [Fact]
        public void WrapContainerMakesRowsForTheViewportAndWrapsTheTopRowWhenScrolledUp()
        {
            TestGame.FreshEngine();
            var scroll = Ui("Scroll", null, typeof(ScrollRect));
            scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 800);
            var content = Ui("Content", scroll.transform);
            // Each row is 100 high and the layout spacing is 10, so one row takes 110 of the
            // 800-high viewport.
            var line = GameObject.CreateAsset("LeaderboardItem");
            line.AddComponent(typeof(RectTransform));
            line.AddComponent<LayoutElement>().minHeight = 100;
            var wrap = content.AddComponent<UIWrapContainer>();
            wrap.LinePrefab = line.AddComponent<LeaderboardItemController>();
            content.GetComponent<VerticalLayoutGroup>().spacing = 10;
            Frames(1);
            // 800 / 110 rounds up to 8 rows, plus 3 spare.
            Assert.Equal(11, content.transform.childCount);
            var rect = content.GetComponent<RectTransform>();
            // The content is made 11 × 110 = 1210 high so that it can scroll.
            rect.sizeDelta = new Vector2(0, 11 * 110);
            Transform top = content.transform.GetChild(0);

            // Scrolling 300 up moves past the top row. That row is moved to the end as the last
            // child, and the content steps back by one row: 300 − 110 = 190.
            rect.anchoredPosition = new Vector2(0, 300);
            Frames(1);
            Assert.Equal(top, content.transform.GetChild(10));
            Assert.Equal("No0", top.name);
            Assert.Equal(190f, rect.anchoredPosition.y, 3);
        }

        [Fact]
        public void NumberChangeCountsUpToTheTargetWithItsParticle()
        {
            TestGame.FreshEngine();
            var go = Ui("Coins", null);
            var effect = go.AddComponent<NumberChangeEffects>();
            effect.Particle = Ui("Particle", go.transform);
            effect.Particle.SetActive(false);
            var text = go.GetComponent<Text>();

            // The start value shows at once and the particle is turned on. After 0.7 s the count
            // must lie strictly between 100 and 200.
            effect.SetNumber(100, Color.white, 200, Color.yellow, 0, 1f);
            Assert.Equal("100", text.text);
            Assert.True(effect.Particle.activeSelf);
            Player.Run(0.7f, 1f / 30f);
            Assert.InRange(int.Parse(text.text), 101, 199);
            // Once the text reads 200, another 0.2 s must leave it unchanged, and the text must
            // have taken the target colour.
            TestGame.RunUntil(() => text.text == "200", 2, "the count to reach 200");
            Player.Run(0.2f, 1f / 30f);
            Assert.Equal("200", text.text);
            Assert.True(text.color == Color.yellow);
        }

        [Fact]
        public void TimeCountShowsHoursMinutesSecondsAndALowerTargetStaysPut()
        {
            TestGame.FreshEngine();
            var go = Ui("Timer", null);
            var effect = go.AddComponent<NumberChangeEffects>();
            effect.Particle = Ui("Particle", go.transform);
            var text = go.GetComponent<Text>();

            // With the last argument true, the value is shown as hours:minutes:seconds. The target
            // 93605 s is 26 × 3600 + 5.
            effect.SetNumber(59, Color.white, 93605, Color.white, 0, 0.5f, true);
            Assert.Equal("00:00:59", text.text);
            // Hours run past a day: 26 h 0 min 5 s.
            TestGame.RunUntil(() => text.text == "26:00:05", 2, "the time to reach its target");
            Player.Run(0.2f, 1f / 30f);

            // The target 10 is below the start 300, so the text stays at 300 s, shown as 00:05:00,
            // and the particle stays off.
            effect.SetNumber(300, Color.white, 10, Color.white, 0, 0.5f, true);
            Player.Run(1f, 1f / 30f);
            Assert.Equal("00:05:00", text.text);
            Assert.False(effect.Particle.activeSelf);
        }

        [Fact]
        public void SimpleJumpPulsesAfterItsIntervalAndSettlesSmall()
        {
            TestGame.FreshEngine();
            var go = Ui("Badge", null);
            go.AddComponent<UISimpleJumpEffects>();
            // For the first second the scale stays at one, so the first pulse starts only after a
            // delay.
            Player.Run(1f, 1f / 30f);
            Assert.Equal(Vector3.one, go.transform.localScale);
            TestGame.RunUntil(() => go.transform.localScale.x > 1.09f, 1, "the pulse to grow");
            // Grown in 0.3 s, shrunk to 0.9 in 0.5 s, and the next pulse waits 1.2 s.
            Player.Run(0.7f, 1f / 30f);
            // After the pulse, x settles at 0.9 while z stays at 1.
            Assert.Equal(0.9f, go.transform.localScale.x, 3);
            Assert.Equal(1f, go.transform.localScale.z, 3);
        }

        [Fact]
        public void TopUiMovesItsPanelsOutAndBackAndHidesTheOwnerPanelsFromVisitors()
        {
            TestGame.FreshEngine();
            var top = Ui("Top", null).AddComponent<TopUIEffects>();
            var panels = new Dictionary<string, RectTransform>();
            foreach (string name in new[] {"Exp", "Setting", "Money", "Diamond", "Charm", "Treasure", "TreasureJumpy"})
            {
                panels[name] = Ui(name, top.transform).GetComponent<RectTransform>();
            }
            top.ExpUi = panels["Exp"];
            top.SettingUi = panels["Setting"];
            top.MoneyUi = panels["Money"];
            top.DiamondUi = panels["Diamond"];
            top.CharmUi = panels["Charm"];
            top.TreasureCollectorUi = panels["Treasure"];
            top.TreasureCollectorJumpyUi = panels["TreasureJumpy"];
            // GameMode is static, so it is saved here and restored in finally; later tests then
            // see the mode they expect.
            GameMode mode = GameDataManager.GameMode;
            try
            {
                GameDataManager.GameMode = GameMode.Normal;
                // In Normal mode, 0.6 s is long enough for every panel to reach its moved-out
                // position.
                top.AllMoveOut();
                Player.Run(0.6f, 1f / 30f);
                Assert.Equal(48.4f, panels["Exp"].anchoredPosition.y, 3);
                Assert.Equal(-42f, panels["Setting"].anchoredPosition.x, 3);
                Assert.Equal(42f, panels["Money"].anchoredPosition.y, 3);
                Assert.Equal(367f, panels["Treasure"].anchoredPosition.x, 3);

                // In Visit mode, Trigger deactivates the Setting and Money panels.
                GameDataManager.GameMode = GameMode.Visit;
                top.Trigger();
                Player.Run(0.6f, 1f / 30f);
                Assert.False(panels["Setting"].gameObject.activeSelf);
                Assert.False(panels["Money"].gameObject.activeSelf);
                // Hidden panels stay where they were; the right side moves back regardless.
                Assert.Equal(48.4f, panels["Exp"].anchoredPosition.y, 3);
                Assert.Equal(-40f, panels["Money"].anchoredPosition.y, 3);
                Assert.Equal(-58f, panels["Treasure"].anchoredPosition.x, 3);
            }
            finally
            {
                GameDataManager.GameMode = mode;
            }
        }

        [Fact]
        public void ExtendButtonReportsPressAndReleaseOnlyWhileInteractable()
        {
            TestGame.FreshEngine();
            var item = Ui("GoodsItem", null, typeof(Image));
            var button = item.AddComponent<ExtendButton>();
            var log = new List<string>();
            button.Pressed = new UnityEvent();
            button.Released = new UnityEvent();
            button.Pressed.AddListener(() => log.Add("pressed"));
            button.Released.AddListener(() => log.Add("released"));
            // The same pointer event is reused for all four calls. Only the first press and
            // release reach the listeners.
            var pointer = new PointerEventData(EventSystem.current);

            ExecuteEvents.Execute(item, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(item, pointer, ExecuteEvents.pointerUpHandler);
            button.Interactable = false;
            ExecuteEvents.Execute(item, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(item, pointer, ExecuteEvents.pointerUpHandler);
            Assert.Equal(new[] {"pressed", "released"}, log);
        }

        [Fact]
        public void GradientColoursTheMeshFromBottomToTop()
        {
            TestGame.FreshEngine();
            var label = Ui("Title", null, typeof(Text));
            var gradient = label.AddComponent<Gradient>();
            var mesh = new VertexHelper();
            // The quad spans y from −10 at the bottom to 30 at the top. The extra vertex at y = 10
            // lies halfway: (10 + 10) / 40 = 0.5, which gives a grey of about 127.
            foreach (float y in new[] {-10f, 30f, 30f, -10f})
            {
                UIVertex v = UIVertex.simpleVert;
                v.position = new Vector3(0, y, 0);
                mesh.AddVert(v);
            }
            mesh.AddTriangle(0, 1, 2);
            mesh.AddTriangle(2, 3, 0);
            UIVertex middle = UIVertex.simpleVert;
            middle.position = new Vector3(5, 10, 0);
            mesh.AddVert(middle);
            // The third triangle (0, 4, 1) fills stream entries 6 to 8, so entry 7 is the middle
            // vertex. The three triangles give 9 entries.
            mesh.AddTriangle(0, 4, 1);

            gradient.ModifyMesh(mesh);
            var stream = new List<UIVertex>();
            mesh.GetUIVertexStream(stream);
            // Each triangle once, in the same order: bottom black, top white, halfway grey.
            Assert.Equal(9, stream.Count);
            Assert.Equal(new Color32(0, 0, 0, 255), stream[0].color);
            Assert.Equal(new Color32(255, 255, 255, 255), stream[1].color);
            Assert.InRange(stream[7].color.r, (byte)126, (byte)128);
        }

        /// <summary>
        /// A restarted player process holds no farm in memory: the next start must read it from storage.
        /// </summary>
        private static void ForgetFarmInMemory()
        {
            // Clearing the farm together with the two flags makes the next StartToFarm act as the
            // first start of a process, so the farm it shows must come from storage.
            typeof(GameDataManager).GetField("_gameData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameDataManager.Initialized = false;
            GameDataManager.DownloadedGameDataFromServer = false;
        }

        [Fact]
        public void SavedFarmIsStoredEncryptedAndReadBackOnTheNextStart()
        {
            // A new temp folder for each run keeps saves from other runs out of this test.
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            TestGame.StartToFarm(data);
            int money = GameDataManager.GameData.Money + 11;
            GameDataManager.Income(CurrencyType.Money, 11, IncomeReason.Gift);
            GuideController.CanSaveData = true;
            bool? saved = null;
            // The save reports back through the callback. RunUntil keeps the engine running until
            // saved has a value, and fails after its limit.
            GameDataManager.SaveData(false, ok => saved = ok, true);
            TestGame.RunUntil(() => saved.HasValue, 10, "the local save");
            Assert.True(saved.Value);

            // Neither the key nor the farm is readable in the prefs file.
            PlayerPrefs.Save();
            // The prefs file must not hold the farm as plain JSON, and no plain "Data" key may
            // exist. Read through CryptoPrefs, the stored farm shows the money including the 11
            // just given.
            string prefs = File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"));
            Assert.DoesNotContain("\"Money\"", prefs);
            Assert.False(PlayerPrefs.HasKey("Data"));
            Assert.Contains("\"Money\":" + money + ",", CryptoPrefs.GetString("Data"));

            ForgetFarmInMemory();
            TestGame.StartToFarm(data);
            // The second start on the same folder reads the money back from storage.
            Assert.Equal(money, GameDataManager.GameData.Money);
            // The farm is cleared again so that later tests do not start with this one.
            ForgetFarmInMemory();
        }

        [Fact]
        public void DisplaySettingsAreStoredOnFirstStartAndKeptAcrossRestarts()
        {
            // FreshEngine returns the data folder. The same folder is passed again further down to
            // act as a restart with the same storage.
            string data = TestGame.FreshEngine();
            Host.GameStart.Register();
            var game = Host.GameStart.Boot();
            // A phone: water effects off, lowest quality; stored at once.
            Assert.False(game.WaterEffectEnable);
            Assert.Equal(0, game.QualityLevel);
            // The first start writes the phone defaults to storage right away instead of waiting
            // for the settings to change.
            Assert.True(JallaRio.Framework.Manager.LocalStorage.Exists("WaterEffectEnable"));
            // The settings' water switch stores its choice the same way.
            JallaRio.Framework.Manager.LocalStorage.SaveObject("WaterEffectEnable", true);
            JallaRio.Framework.Manager.LocalStorage.SaveObject("QualityLevel", 2);

            // After the restart, the stored values win over the phone defaults, and the stored
            // quality level is also applied to QualitySettings.
            TestGame.FreshEngine(data);
            Host.GameStart.Register();
            game = Host.GameStart.Boot();
            Assert.True(game.WaterEffectEnable);
            Assert.Equal(2, game.QualityLevel);
            Assert.Equal(2, QualitySettings.GetQualityLevel());
        }
    }
}
