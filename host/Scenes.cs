/*
 * Maps each build scene's name to the method that fills its root object, and each method wires the
 * scene. It marks named children with the components the game's scripts look for, fills the scene
 * controller's serialized fields from those children and the loaded prefabs, and hooks buttons to
 * the controller's handlers. PlayScene sets up the cameras, the HUD and the order slots, then
 * hands the rest of the farm to the partial PlayScene* methods in order. Child returns a named
 * child or one of its components, and Children takes paths, each followed by the component types
 * that object carries.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts.Effects;
using JallaRio.Components;
using JallaRio.Controllers;
using Language;
using Assets.Farm.Scripts.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// What each build scene holds besides its controller: the named objects the game's code looks
    /// up by path or name, with the components it expects on them, and the serialized fields a
    /// blank placeholder would not stand for.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Keys are matched against scene names exactly as written, spelling included, so a renamed
        /// scene needs its key renamed too.
        /// </summary>
        public static readonly Dictionary<string, Action<GameObject>> Content = new Dictionary<string, Action<GameObject>>
        {
            {"LoadingSence", LoadingSence},
            {"EditScene", EditScene},
            {"PlayScene", PlayScene},
            {"LevelUpScene", LevelUpScene}, {"StorageScene", StorageScene}, {"ReclaimBlockScene", ReclaimBlockScene}, {"UnlockNewModScene", UnlockNewModScene},
            {"FriendScene", FriendScene},
            {"ChatScene", ChatScene},
            {"VisitorScene", VisitorScene}, {"AddFriendScene", AddFriendScene}, {"LeaderBoards_new", LeaderBoards_new}, {"PrivateChat", PrivateChat},
            {"OrderScene", OrderScene}, {"WharfOrder", WharfOrder}, {"StallScene", StallScene}, {"SellScene", SellScene}, {"StallModifyScene", StallModifyScene}, {"PaperScene", PaperScene}, {"BuySomethingScene", BuySomethingScene},
            {"SettingsScene", SettingsScene}, {"ChangeNameTipScene", ChangeNameTipScene}, {"DebugScene", DebugScene},
            {"AchievemenetScene", AchievemenetScene}, {"RouletteScene", RouletteScene}, {"NoticeScene", NoticeScene}, {"ExchangeScene", ExchangeScene}, {"GiftBoxScene", GiftBoxScene}, {"GiftBoxHelpScene", GiftBoxHelpScene}, {"VideoScene", VideoScene}, {"IAPScene", IAPScene}, {"BonusScene", BonusScene}, {"RateUs", RateUs},
        };

        private static void FriendScene(GameObject root)
        {
            // The friend screen's root carries its own Canvas; the friend list and its tab buttons
            // sit under FriendsUi.
            root.AddComponent<Canvas>();
            Children(root,
                "FriendsUi", typeof(FriendsUiController),
                "FriendsUi/Panel/RefreshText", typeof(Text), typeof(LanguageText),
                "FriendsUi/Panel/RefreshText/Button", typeof(Button),
                "FriendsUi/Panel/RefreshText/Button/Text", typeof(Text), typeof(LanguageText),
                "FriendsUi/Panel/FacebookFriendsButtonOn", typeof(Button),
                "FriendsUi/Panel/FacebookFriendsButtonOff", typeof(Button),
                "FriendsUi/Panel/InGameFriendsButtonOn", typeof(Button),
                "FriendsUi/Panel/InGameFriendsButtonOff", typeof(Button));
            // The rest of the friend screen comes from FriendSceneSocial, called once the
            // FriendsUi objects above are in place.
            FriendSceneSocial(root);
        }

        private static void ChatScene(GameObject root)
        {
            var c = root.GetComponent<ChatSceneController>();
            Children(root,
                "ChatCanvas", typeof(Canvas),
                "ChatCanvas/ChatPanel/Background/queren", typeof(Button),
                "ChatCanvas/ChatPanel/Background/queren/gou");
            // The panel sits in its canvas: hiding chat (ChatSceneController.Hide) hides the canvas.
            c.ChatPanel = Child<RectTransform>(root, "ChatCanvas/ChatPanel");
            c.Background = Child<RectTransform>(root, "ChatCanvas/ChatPanel/Background");
            // The lines stand in the scroll view's content, three levels below the ScrollRect
            // (ChatLine passes its taps and drags up to it).
            c.ScrollView = Child<ScrollRect>(root, "ChatCanvas/ChatPanel/ScrollView");
            // The content rect also carries ScrollViewExtension, which the controller reads from
            // it two lines down.
            c.ChatPanelMessageContainer = Child<RectTransform>(root, "ChatCanvas/ChatPanel/ScrollView/Viewport/Content", typeof(ScrollViewExtension));
            // The content starts 600 wide and 0 high, before any chat line is added to it.
            c.ChatPanelMessageContainer.sizeDelta = new Vector2(600, 0);
            // The ScrollRect scrolls whatever its content points at, so it is pointed at the
            // container the lines are added to.
            c.ScrollView.content = c.ChatPanelMessageContainer;
            c.ScrollViewExtension = c.ChatPanelMessageContainer.GetComponent<ScrollViewExtension>();
            c.ChatLinePrefab = Resources.Load<ChatLine>(Prefabs.ChatLinePath);
            // The send row, shown while the panel is expanded; the voice button records while held.
            const string row = "ChatCanvas/ChatPanel/SendGroup/";
            c.IptMessage = Child<InputField>(root, row + "IptMessage");
            c.BtnSend = Child<Button>(root, row + "BtnSend");
            c.BtnSend.onClick.AddListener(c.SendMsg);
            c.BtnVoice = Child<Button>(root, row + "BtnVoice");
            // The voice button's EventTrigger is on the same object as its Button, so the press
            // events go to that button.
            var voice = Child<EventTrigger>(root, row + "BtnVoice");
            var press = new EventTrigger.Entry {eventID = EventTriggerType.PointerDown};
            // The pointer event data is dropped: recording starts on pointer down and ends on
            // pointer up, with no arguments.
            press.callback.AddListener(e => c.StartRecordVoice());
            var release = new EventTrigger.Entry {eventID = EventTriggerType.PointerUp};
            release.callback.AddListener(e => c.EndRecordVoice());
            voice.triggers.Add(press);
            voice.triggers.Add(release);
            // TrimEnd removes the trailing slash, so the lookup gets
            // "ChatCanvas/ChatPanel/SendGroup"; the send row starts hidden.
            Child(root, row.TrimEnd('/')).SetActive(false);
        }

        private static void LoadingSence(GameObject root)
        {
            // The message box prefab is loaded from a literal resource path rather than through
            // Prefabs.
            root.GetComponent<LoadingSceneController>().MessageBoxGo = Resources.Load<MessageBox>("Prefabs/MessageBox");
            // The download part of the loading screen is filled by LoadingSenceDownload after the
            // message box is set.
            LoadingSenceDownload(root);
        }

        private static void PlayScene(GameObject root)
        {
            var c = root.GetComponent<PlaySceneController>();
            // Besides the cameras and the HUD, this list names the balloon box, wharfs, ships and
            // CollectionUI that PlaySceneTrade fills in later.
            Children(root,
                "MainCamera", typeof(Camera),
                "WorldCamera", typeof(Camera), typeof(TouchController),
                "WorldCamera/DynamicWateWithDetailsCamera", typeof(Camera),
                "TerrainHigh", typeof(Terrain),
                "TerrainLow",
                "StaticWater",
                "DynamicWaterWithDetails",
                "StaticBuildings/FireBalloonBox",
                "StaticBuildings/Wharfs",
                "StaticBuildings/Ships",
                "lubiantan/wuping",
                "PlaySceneUi", typeof(Canvas),
                "PlaySceneUi/FPS",
                "PlaySceneUi/BtnEdit", typeof(Button),
                "PlaySceneUi/ChatSwitch", typeof(Button),
                "PlaySceneUi/BtnStore", typeof(Button),
                "PlaySceneUi/BtnFriends", typeof(Button),
                "PlaySceneUi/ButtonContent/btn_videoAd", typeof(Button),
                "PlaySceneUi/ButtonContent/btn_notice", typeof(Button),
                "PlaySceneUi/ButtonContent/btn_roulette", typeof(Button),
                "PlaySceneUi/ButtonContent/TreasureCollector",
                "PlaySceneUi/OwnerUi/CollectionUI",
                "PlaySceneUi/VisitUi/FollowUi",
                "PlaySceneUi/VisitUi/Top/Level_bg/text_level", typeof(Text),
                "PlaySceneUi/VisitUi/Top/AvatarGroup/Avatar", typeof(Image),
                "PlaySceneUi/VisitUi/Top/Name", typeof(Text));
            Animated(Child(root, "PlaySceneUi/ButtonContent/btn_videoAd"), "btn_videoAd");
            c.PlaySceneUi = Child<Canvas>(root, "PlaySceneUi");
            c.MainCamera = Child<Camera>(root, "MainCamera");
            // The farm's music loops (a blank placeholder clip: the art and audio are not here).
            c.BackgroundAudioSource = Child<AudioSource>(root, "BackgroundMusic");
            c.BackgroundAudioSource.clip = Resources.Load<AudioClip>("Audios/BackgroundMusic");
            // The music loops instead of stopping after one play.
            c.BackgroundAudioSource.loop = true;

            // The HUD: level and exp, coins and diamonds, each following the game data.
            var hud = Child<TopUIEffects>(root, "PlaySceneUi/OwnerUi/Top");
            // The same TopUIEffects instance is handed to the controller and also has its ExpUi,
            // MoneyUi, DiamondUi and SettingUi rects filled below.
            c.TopUiEffects = hud;
            hud.ExpUi = Child<RectTransform>(root, "PlaySceneUi/OwnerUi/Top/ExpUi");
            var exp = Child<ExpPanel>(root, "PlaySceneUi/OwnerUi/Top/ExpUi");
            exp.text_Level = Child<Text>(root, "PlaySceneUi/OwnerUi/Top/ExpUi/text_Level");
            exp.text_Exp = Child<Text>(root, "PlaySceneUi/OwnerUi/Top/ExpUi/text_Exp");
            exp.Bar = Child<Image>(root, "PlaySceneUi/OwnerUi/Top/ExpUi/Bar");
            exp.BlueStar = Child<Image>(root, "PlaySceneUi/OwnerUi/Top/ExpUi/BlueStar");
            hud.MoneyUi = Child<RectTransform>(root, "PlaySceneUi/OwnerUi/Top/MoneyUi");
            // Each MoneyDigital shows the balance its currency selects: coins under MoneyUi and
            // diamonds under DiamondUi.
            Child<MoneyDigital>(root, "PlaySceneUi/OwnerUi/Top/MoneyUi/Text", typeof(Text)).currency = CurrencyType.Money;
            hud.DiamondUi = Child<RectTransform>(root, "PlaySceneUi/OwnerUi/Top/DiamondUi");
            Child<MoneyDigital>(root, "PlaySceneUi/OwnerUi/Top/DiamondUi/Text", typeof(Text)).currency = CurrencyType.Diamond;
            // The settings button, and the "+" beside the coins and diamonds that opens the shop.
            hud.SettingUi = Child<RectTransform>(root, "PlaySceneUi/OwnerUi/Top/SettingUi");
            Child<Button>(root, "PlaySceneUi/OwnerUi/Top/SettingUi", typeof(Image)).onClick.AddListener(c.OnBtnSettingsClick);
            Child<Button>(root, "PlaySceneUi/OwnerUi/Top/MoneyUi/BtnAdd", typeof(Image)).onClick.AddListener(c.OnBtnAddCoinClick);
            Child<Button>(root, "PlaySceneUi/OwnerUi/Top/DiamondUi/BtnAdd", typeof(Image)).onClick.AddListener(c.OnBtnAddDiamondClick);

            // One slot per order the level table allows at most, each showing one of its states.
            c.Orders = new Transform[9];
            // The slots are named from Order0 to Order8; for i = 3 the path is
            // "PlaySceneUi/OwnerUi/Orders/Order3", with Normal, Discard and Ok children.
            for (int i = 0; i < c.Orders.Length; i++)
            {
                string order = "PlaySceneUi/OwnerUi/Orders/Order" + i;
                Children(root, order + "/Normal", order + "/Discard", order + "/Ok");
                // The slot's transform goes into the controller's array at the same index as its
                // name.
                c.Orders[i] = Child(root, order).transform;
            }
            Children(root, "PlaySceneUi/AchievementTip", typeof(Animator), "PlaySceneUi/AchievementTip/trophy1", "PlaySceneUi/AchievementTip/trophy2");
            c.AchievementTip = Child(root, "PlaySceneUi/AchievementTip");
            // The partial methods fill their own parts of the farm in this sequence, after the
            // shared objects above exist.
            PlaySceneTrade(root);
            PlaySceneFarm(root);
            PlaySceneRewards(root);
            PlaySceneGuide(root);
            PlaySceneProduction(root);
            PlaySceneSocial(root);
        }
    }
}
