using System;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Helper;
using JallaRio.Controllers;
using Language;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The settings, rename and developer screens, and the tutorial's overlay on the farm.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The languages the settings screen offers, each a country button named by its ISO code.
        /// </summary>
        private static readonly string[] LanguageCodes = {"en", "zh", "ru"};

        private static void SettingsScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<SettingsSceneController>();
            const string selector = "Mask/Panel/AvatarGroup/AvatarSelector";
            const string quality = "Mask/QualitySettingsBox";
            Children(root,
                "Mask", typeof(Image), typeof(Button),
                "Mask/Panel", typeof(Image),
                "Mask/Panel/AvatarGroup/Avatar", typeof(Image),
                "Mask/Panel/AvatarGroup/Frame", typeof(Image), typeof(Button),
                selector + "/Viewport/Content",
                "Mask/Panel/ChangeLanguage/national", typeof(Image),
                "Mask/Panel/Exchange", typeof(InputField),
                "Mask/Panel/Exchange/btn_exchange", typeof(Image), typeof(Button),
                "Mask/Panel/QualitySettings", typeof(Button),
                "Mask/ParentalControlBox/Panel/Content/Chat/Off",
                "Mask/ParentalControlBox/Panel/Content/Chat/On",
                quality + "/BtnClose", typeof(Button),
                quality + "/Panel/Content/Water", typeof(Button),
                quality + "/Panel/Content/Water/Switch/Off",
                quality + "/Panel/Content/Water/Switch/On",
                quality + "/Panel/Content/Quality/Dropdown", typeof(Dropdown),
                "Mask/Panel/Name", typeof(Text),
                "Mask/Panel/InputName", typeof(InputField),
                "Mask/Panel/BtnEdit", typeof(Image), typeof(Button));
            Clip(Child(root, selector), "AvatarSelector");
            foreach (string iso in LanguageCodes)
            {
                string country = "Mask/LanguageBox/LanguageGroup/Country/" + iso;
                Children(root, country + "/Selected", country + "/Flag", typeof(Image));
                var button = Child<Button>(root, country);
                button.onClick.AddListener(() => c.OnLanguageClick(button));
            }
            c.PanelTransform = Child(root, "Mask/Panel").transform;
            c.TxtName = Child<Text>(root, "Mask/Panel/Name");
            c.InputName = Child<InputField>(root, "Mask/Panel/InputName");
            c.BtnEdit = Child<Button>(root, "Mask/Panel/BtnEdit");
            c.BtnEdit.onClick.AddListener(c.OnEditClick);
            c.InputName.onEndEdit.AddListener(c.OnNameChanged);
            SettingsSceneButtons(root, c);
            // Labels translated by LanguageText: the close button's caption, and the ID in the
            // digits font every language shares.
            Child<Button>(root, "Mask/Panel/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
            Label(root, "Mask/Panel/BtnClose/Text", "UI", "Close", "Close", Style.TextStyle.Body1);
            c.TxtShortId = Label(root, "Mask/Panel/ShortId", null, null, "ID", Style.TextStyle.Digital);
        }

        /// <summary>
        /// The settings panel's switches and buttons: sound and music each lit by its flag, the
        /// parental box's chat switch showing On or Off, language, support, privacy, rate, the
        /// package name line, reset, the gift code field with its button, and Facebook.
        /// </summary>
        private static void SettingsSceneButtons(GameObject root, SettingsSceneController c)
        {
            Children(root,
                "Mask/Panel/BtnSound", typeof(Image), typeof(Button),
                "Mask/Panel/BtnSound/SoundFlag", typeof(Image),
                "Mask/Panel/BtnMusic", typeof(Image), typeof(Button),
                "Mask/Panel/BtnMusic/MusicFlag", typeof(Image));
            c.SoundFlag = Child<Image>(root, "Mask/Panel/BtnSound/SoundFlag");
            c.MusicFlag = Child<Image>(root, "Mask/Panel/BtnMusic/MusicFlag");
            Child<Button>(root, "Mask/Panel/BtnSound").onClick.AddListener(c.OnSoundToggle);
            Child<Button>(root, "Mask/Panel/BtnMusic").onClick.AddListener(c.OnMusicToggle);
            Child<Button>(root, "Mask/Panel/BtnParentalControl", typeof(Image)).onClick.AddListener(c.OnParentalControlClick);
            Child<Button>(root, "Mask/ParentalControlBox/Panel/Content/Chat", typeof(Image)).onClick.AddListener(c.OnChatSwitchClick);
            Child<Button>(root, "Mask/Panel/ChangeLanguage", typeof(Image)).onClick.AddListener(c.OnChangeLanguageClick);
            c.BtnSupport = Child<Button>(root, "Mask/Panel/BtnSupport", typeof(Image));
            c.BtnSupport.onClick.AddListener(c.OnHelpClick);
            c.BtnPolicy = Child<Button>(root, "Mask/Panel/BtnPolicy", typeof(Image));
            c.BtnPolicy.onClick.AddListener(c.OnPrivacyClick);
            Child<Button>(root, "Mask/Panel/BtnRate", typeof(Image)).onClick.AddListener(c.OnRateClick);
            Child<Button>(root, "Mask/Panel/PackageName", typeof(Text)).onClick.AddListener(c.OnPackageNameClick);
            c.BtnReset = Child<Button>(root, "Mask/Panel/BtnReset", typeof(Image));
            c.BtnReset.onClick.AddListener(c.OnResetClick);
            Child<Button>(root, "Mask/Panel/Exchange/btn_exchange").onClick.AddListener(c.OnExchangeClick);
            Child<InputField>(root, "Mask/Panel/Exchange").onEndEdit.AddListener(c.OnCDkeyChanged);
            c.BtnFacebooklogin = Child<Button>(root, "Mask/Panel/BtnFacebooklogin", typeof(Image));
            c.BtnFacebooklogin.onClick.AddListener(c.FacebookLogin);
            c.BtnFacebookLogOut = Child<Button>(root, "Mask/Panel/BtnFacebookLogOut", typeof(Image));
            c.BtnFacebookLogOut.onClick.AddListener(c.FacebookLogOut);
            Child<Button>(root, "Mask/Panel/BtnFacebookShare", typeof(Image)).onClick.AddListener(c.FacebookShareLink);
        }

        /// <summary>
        /// An Animation whose default clip is the named one.
        /// </summary>
        private static void Clip(GameObject go, string clip)
        {
            (go.GetComponent<Animation>() ?? go.AddComponent<Animation>()).clip = new AnimationClip {name = clip};
        }

        /// <summary>
        /// A Text with its LanguageText, as the editor saves a translated label.
        /// </summary>
        private static Text Label(GameObject root, string path, string file, string key, string text, Style.TextStyle style)
        {
            var label = Child<Text>(root, path, typeof(LanguageText));
            label.text = text;
            var language = label.GetComponent<LanguageText>();
            language.File = file;
            language.Key = key;
            language.Style = style;
            return label;
        }

        private static void ChangeNameTipScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            const string box = "Mask/Content/NameBox";
            Children(root,
                "Mask/Content/Horse/Dialog", typeof(Text), typeof(LanguageText),
                box + "/AvatarGroup/Avatar", typeof(Image),
                box + "/AvatarGroup/Frame", typeof(Image), typeof(Button),
                box + "/AvatarGroup/AvatarSelector/Viewport/Content",
                box + "/InputName", typeof(InputField),
                box + "/InputName/Placeholder", typeof(Text), typeof(LanguageText),
                box + "/ConfirmButton", typeof(Image), typeof(Button));
            Clip(Child(root, box + "/AvatarGroup/AvatarSelector"), "AvatarSelector");
            Clip(Child(root, box + "/ConfirmButton"), "Available");
            Child<InputField>(root, box + "/InputName").placeholder = Child<Text>(root, box + "/InputName/Placeholder");
        }

        /// <summary>
        /// The tutorial's overlay on the farm (GuideController): the pointing arrows, one node a
        /// finger-animation step (named after the step, e.g. "HarvestThreeWheat") holding its hand,
        /// Pony's speech bubbles, the mask, the description box and the canvas the store button
        /// rises to; and in the world the green spots where the guided buildings go.
        /// </summary>
        private static void PlaySceneGuide(GameObject root)
        {
            const string ui = "PlaySceneUi/GuideUi";
            var guide = Child<GuideController>(root, ui);
            foreach (string arrow in new[] {"Field", "Buy", "Chicken", "Machine", "Order", "Page"})
            {
                Child(root, ui + "/Arrow/" + arrow, typeof(Image), typeof(Animator));
            }
            foreach (string state in Enum.GetNames(typeof(GuideState)))
            {
                if (state.EndsWith("FingerAnim", StringComparison.Ordinal))
                {
                    Child(root, ui + "/" + state.Substring(0, state.Length - "FingerAnim".Length) + "/FingerAnim/Hand", typeof(Image), typeof(Animator));
                }
            }
            const string pony = "PlaySceneUi/GuidePony";
            Children(root, pony, typeof(Image), typeof(Button), pony + "/Image1", typeof(Image), pony + "/Image2", typeof(Image));
            for (int i = 1; i <= 5; i++)
            {
                Children(root, pony + "/Pony" + i, typeof(Image), pony + "/Pony" + i + "/Text", typeof(Text), pony + "/Pony" + i + "/Text/go", typeof(Image));
            }
            guide.Pony = Child(root, pony).transform;
            Child<Button>(root, pony).onClick.AddListener(guide.BtnPonyOnClick);
            guide.FingerAnimDesc = Child(root, "PlaySceneUi/GuideFingerAnimDesc", typeof(Image), typeof(Button));
            Child(root, "PlaySceneUi/GuideFingerAnimDesc/miaosu", typeof(Text));
            Child<Button>(root, "PlaySceneUi/GuideFingerAnimDesc").onClick.AddListener(guide.BtnFingerAnimDescOnClick);
            guide.GuideMengBan = Child(root, "PlaySceneUi/GuideMengBan", typeof(Image));
            guide.CanvasGuideUiParent = Child(root, "PlaySceneUi/CanvasGuideUi");
            guide.OwnerUi = Child(root, "PlaySceneUi/OwnerUi");
            guide.BtnStore = Child(root, "PlaySceneUi/BtnStore");
            guide.CollectionUIAnimation = Child(root, "PlaySceneUi/OwnerUi/CollectionUI").transform;
            guide.GuideGreenModel = Child(root, "GuideGreenModel");
            foreach (object[] spot in GuideSpots)
            {
                int[] tile = (int[])spot[1];
                Child(guide.GuideGreenModel, (string)spot[0]).transform.localPosition =
                    TileHelper.TileToPosition(new Vector2(tile[0], tile[1]), new Point(tile[2], tile[2]), false, 4);
            }
            // The ring menu's timer with its speed-up button, and the factory queue's expand
            // button, where the tutorial locks them.
            const string menu = "PlaySceneUi/SectorMenu";
            var sector = Child<SectorMenuController>(root, menu);
            sector.ProducingTimer = Child(root, menu + "/ProducingTimer");
            Child<Button>(root, menu + "/ProducingTimer/SpeedUpButton", typeof(Image)).onClick.AddListener(sector.OnBtnSpeedUpClick);
            Child<Button>(root, menu + "/ListBoundPanel/ExpandFactory", typeof(Image)).onClick.AddListener(sector.OnBtnExpandSlotClick);
            // The expand button shows on the first locked slot, with its price.
            sector.DiamondAccelerateButton = Child(root, menu + "/ListBoundPanel/ExpandFactory");
            sector.FactoryExpandCost = Child<Text>(root, menu + "/ListBoundPanel/ExpandFactory/Cost");
            // The order board, and the shop's two pages, under the names the tutorial looks them up by.
            Child(root, "StaticBuildings/building_33").name = "gonggaopai";
            Child(root, "PlaySceneUi/Store/Background/Buildings").name = "BuildingPage";
            Child(root, "PlaySceneUi/Store/Background/Animals").name = "AnimalPage";
        }

        /// <summary>
        /// The green spots where the tutorial's purchases go, beside the first three fields: three
        /// fields ("di"), the chicken coop ("jishe") and the feed mill ("jiqi"); tile x, y and size.
        /// They stand at the height a building is lifted to while it is placed (4), where the drop
        /// is compared with them.
        /// </summary>
        private static readonly object[][] GuideSpots =
        {
            new object[] {"di/0", new[] {64, 72, 1}}, new object[] {"di/1", new[] {64, 73, 1}}, new object[] {"di/2", new[] {64, 74, 1}},
            new object[] {"jishe", new[] {60, 70, 3}}, new object[] {"jiqi", new[] {69, 70, 3}},
        };

        private static void DebugScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<DebugSceneController>();
            c.GoodsSelecter = Child<Dropdown>(root, "Dashboard/Goods", typeof(Image));
            c.GoodsSelecter.captionText = Child<Text>(root, "Dashboard/Goods/Label");
            // The dashboard slides in and out by its switch; one button for each command, those
            // for the selected goods captioned with its name.
            c.Dashboard = Child<RectTransform>(root, "Dashboard");
            DebugButton(root, "BtnSwitch", c.OnSwitchClick);
            c.TxtAddGoods = DebugButton(root, "AddGoods", c.OnAddGoodsClick);
            c.TxtSubGoods = DebugButton(root, "SubGoods", c.OnSubGoodsClick);
            c.TxtCleanGoods = DebugButton(root, "CleanGoods", c.OnCleanGoodsClick);
            DebugButton(root, "AddSignPoints", c.OnAddSignPointsClick);
            DebugButton(root, "AddCoins", c.OnAddCoinsClick);
            DebugButton(root, "AddDiamond", c.OnAddDiamondClick);
            DebugButton(root, "SubCoins", c.OnSubCoinsClick);
            DebugButton(root, "SubDiamond", c.OnSubDiamondClick);
            DebugButton(root, "LevelUp", c.OnLevelUpClick);
            c.IptFilterMessage = Child<InputField>(root, "Dashboard/FilterMessage", typeof(Image));
            DebugButton(root, "Filter", c.OnFilterClick);
            DebugButton(root, "ClearFilter", c.OnClearFilterClick);
        }

        /// <summary>
        /// A button of the developer panel's dashboard joined to its command; its caption.
        /// </summary>
        private static Text DebugButton(GameObject root, string name, UnityEngine.Events.UnityAction command)
        {
            Child<Button>(root, "Dashboard/" + name, typeof(Image)).onClick.AddListener(command);
            return Child<Text>(root, "Dashboard/" + name + "/Text");
        }
    }
}
