/*
 * Builds the farm's reward screens by attaching named child objects with the listed components to
 * each screen's root GameObject, filling the controller's fields, and binding its buttons' onClick
 * events to the controller's handlers. Every screen except VideoScene first gets a Canvas on its
 * root and then reads its controller with GetComponent, so that controller must already sit on the
 * root when the method runs. PlaySceneRewards does the same on the farm's own root through
 * PlaySceneController, and adds the map chests only when none exist yet. DefaultClip backs
 * VideoScene's two animations.
 */
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Effects;
using Assets.Farm.Scripts.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The reward screens: achievements, roulette, notice, gift code and gift box, video ads,
    /// the shop and its promotions, and rating; and their buttons on the farm.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The roulette's prize slots, one per Roulette row of the config workbook.
        /// </summary>
        private const int RouletteSlots = 12;

        /// <summary>
        /// The shop's product slots on each page ("jinbi1".."jinbiN"), one per product of a currency.
        /// </summary>
        private const int ShopSlots = 3;

        /// <summary>
        /// Chest count: the loop below names them Chest0 to Chest9 and gives each its number as
        /// Index.
        /// </summary>
        private const int MapChestSpots = 10;

        /// <summary>
        /// The farm's reward buttons and the map chest manager the roulette draws its goods from.
        /// </summary>
        private static void PlaySceneRewards(GameObject root)
        {
            // One path shared by the roulette button's animator, its two countdown texts, its
            // controller and its click listener, so they all land on the same node.
            const string roulette = "PlaySceneUi/ButtonContent/btn_roulette";
            // Children takes a flat list: each path string is followed by the component types for
            // that path. A path followed directly by another path gets none.
            Children(root,
                roulette + "/Button", typeof(Animator),
                roulette + "/MoreThanOneMinute", typeof(Text),
                roulette + "/LessThanOneMinute", typeof(Text),
                "PlaySceneUi/ButtonContent/btn_sale/countdown/Time", typeof(Text));
            Child(root, roulette, typeof(RouletteUiButtonController));
            Child(root, "PlaySceneUi/ButtonContent/btn_sale", typeof(Button), typeof(SaleButtonController));
            // Every farm button below is bound to this controller, so it must already be on the
            // root. If it is missing, c is null and the first AddListener throws.
            var c = root.GetComponent<JallaRio.Controllers.PlaySceneController>();
            Child<Button>(root, "PlaySceneUi/ButtonContent/btn_notice").onClick.AddListener(c.OnBtnNoticeClick);
            Child<Button>(root, roulette).onClick.AddListener(c.OnBtnRouletteClick);
            Child<Button>(root, "PlaySceneUi/ButtonContent/btn_sale").onClick.AddListener(c.OnBtnSaleClick);
            // The sign-points button is the only one here outside ButtonContent; it sits under
            // OwnerUi and is given an Image.
            Child<Button>(root, "PlaySceneUi/OwnerUi/BtnSignPoints", typeof(Image)).onClick.AddListener(c.OnSignPointsClick);
            // The map's chests, one on each of MapChestManager's ten spots (the farm's part, made
            // here only if the farm's content has not made it).
            if (root.GetComponentInChildren<MapChestManager>(true) == null)
            {
                // Runs for i from 0 to 9, once for each chest spot.
                for (int i = 0; i < MapChestSpots; i++)
                {
                    // For example, i = 3 gives the node "MapChestManager/Chest3", whose controller
                    // then gets Index 3.
                    GameObject chest = Child(root, "MapChestManager/Chest" + i, typeof(Animation), typeof(MapTreasureChestController));
                    // Each chest gets a bare child named baoxianggai, with no components.
                    Child(chest, "baoxianggai");
                    chest.GetComponent<MapTreasureChestController>().Index = i;
                }
                // The manager component is added to the parent only after all ten chests are under
                // it.
                Child(root, "MapChestManager", typeof(MapChestManager));
            }
        }

        /// <summary>
        /// Besides the Canvas, only one controller field is set here, the panel transform. The
        /// scroll content is a bare node.
        /// </summary>
        private static void AchievemenetScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<AchievementSceneController>();
            // With no types after it, this path only gets the node itself.
            Children(root, "Mask/Panel/ScrollView/Viewport/Content");
            c.OrderPanelTransform = Child(root, "Mask/Panel").transform;
            Child<Button>(root, "Mask/Panel/BtnClose", typeof(Image)).onClick.AddListener(c.OnClose);
        }

        private static void RouletteScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<RouletteSceneController>();
            // Twelve wheel slots, Circle/0 to Circle/11.
            for (int i = 0; i < RouletteSlots; i++)
            {
                // For i = 5 this gives "Circle/5/jiangpin" with an Image and "Circle/5/shuliang"
                // with a Text.
                Children(root, "Circle/" + i + "/jiangpin", typeof(Image), "Circle/" + i + "/shuliang", typeof(Text));
            }
            // Light, RunTimeLights, Cost/free and Cost/cost are bare nodes; the four close to the
            // end are buttons with their Image or Text.
            Children(root,
                "Light", "RunTimeLights",
                "SpinBar", typeof(Image), typeof(JoystickDragController),
                "RewardMask", typeof(Image), typeof(Button),
                "RewardMask/Icon", typeof(Image),
                "RewardMask/Amount", typeof(Text),
                "Cost", typeof(Image), typeof(Button), typeof(UISimpleJumpEffects),
                "Cost/free", "Cost/cost",
                "TimeText", typeof(Text), typeof(LanguageText),
                "RefreshButton", typeof(Button),
                "IapButton", typeof(Image), typeof(Button),
                "CloseButton", typeof(Image), typeof(Button));
            // The controller holds transforms, not GameObjects, so each node's transform is
            // stored.
            c.CirclePanel = Child(root, "Circle").transform;
            c.Light = Child(root, "Light").transform;
            c.RunTimeLights = Child(root, "RunTimeLights").transform;
            c.SpinBar = Child(root, "SpinBar").transform;
            // The lever rests where JoystickDragController lets it go back to: a release there is
            // no pull.
            ((RectTransform)c.SpinBar).anchoredPosition = new Vector2(292, 80.5f);
            // The prize shows once the wheel stops.
            c.RewardMask = Child(root, "RewardMask").transform;
            c.RewardMask.gameObject.SetActive(false);
            c.Cost = Child(root, "Cost").transform;
            c.TimeText = Child<Text>(root, "TimeText");
            // RefreshButton is kept as a GameObject, unlike the transforms above.
            c.RefreshButton = Child(root, "RefreshButton");
            // The star spins, the shown prize is claimed by a tap.
            Child<Button>(root, "Cost").onClick.AddListener(c.OnMidStarClick);
            Child<Button>(root, "RefreshButton").onClick.AddListener(c.RefreshPayReward);
            Child<Button>(root, "RewardMask").onClick.AddListener(c.GetReward);
            Child<Button>(root, "IapButton").onClick.AddListener(c.OnIapButtonClick);
            Child<Button>(root, "CloseButton").onClick.AddListener(c.OnCloseClick);
        }

        /// <summary>
        /// The notice body scrolls: a ScrollRect panel holding the Text, with a bare Scrollbar node
        /// beside it.
        /// </summary>
        private static void NoticeScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<NoticeSceneController>();
            Children(root,
                "Mask/Notice/Body/Panel", typeof(ScrollRect),
                "Mask/Notice/Body/Panel/Text", typeof(Text),
                "Mask/Notice/Body/Scrollbar",
                "Mask/Notice/btn_reward", typeof(Button),
                "Mask/Notice/btn_reward/Diamond", typeof(Image),
                "Mask/Notice/btn_reward/Diamond/Amount", typeof(Text),
                "Mask/Notice/btn_ok", typeof(Button));
            // The reward button passes itself: its Diamond flies off.
            GameObject reward = Child(root, "Mask/Notice/btn_reward");
            // The lambda captures the local reward, so OnReward receives the button's own
            // GameObject.
            reward.GetComponent<Button>().onClick.AddListener(() => c.OnReward(reward));
            Child<Button>(root, "Mask/Notice/btn_ok").onClick.AddListener(c.OnClose);
        }

        /// <summary>
        /// Three buttons, each given an Image and bound to its handler. No other nodes are made.
        /// </summary>
        private static void RateUs(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<RateSceneController>();
            Child<Button>(root, "Mask/Panel/BtnRate", typeof(Image)).onClick.AddListener(c.OnRateClick);
            Child<Button>(root, "Mask/Panel/BtnContact", typeof(Image)).onClick.AddListener(c.OnContactClick);
            Child<Button>(root, "Mask/Panel/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
        }

        /// <summary>
        /// The goods rows are built from a prefab loaded from Resources; Resources.Load returns
        /// null if nothing is found at that path.
        /// </summary>
        private static void ExchangeScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<ExchangeSceneController>();
            Child(root, "Mask/Panel/Content");
            c.GoodsItemPrefab = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
            Child<Button>(root, "Mask/Panel/BtnClose", typeof(Image)).onClick.AddListener(c.OnClose);
        }

        /// <summary>
        /// Two prefabs are loaded, one for a box and one for an item, and the countdown text is
        /// stored.
        /// </summary>
        private static void GiftBoxScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<GiftBoxSceneController>();
            Child(root, "Mask/BoxContent");
            c.TimeText = Child<Text>(root, "Mask/Time");
            c.GiftBoxPrefab = Resources.Load<GameObject>(Prefabs.GiftBoxPath);
            c.GiftBoxItemPrefab = Resources.Load<GameObject>(Prefabs.GiftBoxItemPath);
            // No close handler of its own: the button calls the base scene's Close; help shows the rules again.
            Child<Button>(root, "Mask/BtnClose", typeof(Image)).onClick.AddListener(() => c.Close());
            Child<Button>(root, "Mask/BtnHelp", typeof(Image)).onClick.AddListener(c.OnHelpClick);
        }

        /// <summary>
        /// The bubble gets an Animator and two separate content texts, both stored on the
        /// controller.
        /// </summary>
        private static void GiftBoxHelpScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<GiftBoxHelpSceneController>();
            Child(root, "Mask/Bubble", typeof(Animator));
            c.ContentText1 = Child<Text>(root, "Mask/Bubble/Content1");
            c.ContentText2 = Child<Text>(root, "Mask/Bubble/Content2");
            // A tap anywhere on the mask closes the rules.
            Child<Button>(root, "Mask", typeof(Image)).onClick.AddListener(c.OnCloseClick);
        }

        /// <summary>
        /// No controller is read here; the screen only gets its nodes and two default animation
        /// clips.
        /// </summary>
        private static void VideoScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            // The root's default clip is "VideoPlay".
            DefaultClip(root, "VideoPlay");
            // Prefix shared by the message, the two reward-choice texts and the received-reward
            // icon, amount and text.
            const string info = "Root/Info";
            Children(root,
                "Root/PlayMask", typeof(Image),
                "Root/pingmuguang", typeof(Image),
                "Root/BtnClose", typeof(Image), typeof(Button),
                "Root/BtnPlay", typeof(Image), typeof(Button),
                "Root/BtnPlay/Play", "Root/BtnPlay/OK",
                info + "/Message", typeof(Text), typeof(LanguageText),
                info + "/WillGetRewards/Or1", typeof(Text), typeof(LanguageText),
                info + "/WillGetRewards/Or2", typeof(Text), typeof(LanguageText),
                info + "/GotRewards/Icon", typeof(Image),
                info + "/GotRewards/Icon/Amount", typeof(Text),
                info + "/GotRewards/Text", typeof(Text), typeof(LanguageText));
            // The play button gets its own Animation, whose default clip is "Playable".
            DefaultClip(Child(root, "Root/BtnPlay"), "Playable");
        }

        /// <summary>
        /// Two shop pages with three product slots each, and a tab button for each page.
        /// </summary>
        private static void IAPScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<IAPSceneController>();
            Children(root, "Mask/wait", "Mask/IAP/Title", typeof(Text), typeof(LanguageText));
            // Both pages name their slots with the jinbi prefix, e.g. "Mask/IAP/zuanshi/jinbi2".
            foreach (string page in new[] {"Mask/IAP/jinbi", "Mask/IAP/zuanshi"})
            {
                // Slots are numbered from 1, so i runs 1, 2, 3.
                for (int i = 1; i <= ShopSlots; i++)
                {
                    string slot = page + "/jinbi" + i;
                    // Text_Quantity holds a second Text of the same name below it.
                    Children(root, slot + "/Text_Price", typeof(Text), slot + "/Text_Quantity", typeof(Text), slot + "/Text_Quantity/Text_Quantity", typeof(Text));
                }
            }
            // Each page's tab, lit (BtnCoinsOn, BtnDiamondsOn) while its page shows; a tap on the
            // tab or its light opens the page.
            c.BtnCoinsOn = Child(root, "Mask/BtnCoins/BtnCoinsOn", typeof(Image)).transform;
            c.BtnDiamondsOn = Child(root, "Mask/BtnDiamonds/BtnDiamondsOn", typeof(Image)).transform;
            // The tab passes its currency as an int page index: CurrencyType.Money for coins,
            // CurrencyType.Diamond on the next line.
            Child<Button>(root, "Mask/BtnCoins", typeof(Image)).onClick.AddListener(() => c.OnPageClick((int)CurrencyType.Money));
            Child<Button>(root, "Mask/BtnDiamonds", typeof(Image)).onClick.AddListener(() => c.OnPageClick((int)CurrencyType.Diamond));
            Child<Button>(root, "Mask/BtnClose", typeof(Image)).onClick.AddListener(c.OnClose);
        }

        /// <summary>
        /// The countdown text is translated through LanguageText; the bonus rows are built from two
        /// loaded prefabs under BonusContent.
        /// </summary>
        private static void BonusScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<BonusSceneController>();
            Children(root, "Mask/Countdown/Text_Countdown", typeof(Text), typeof(LanguageText));
            c.BonusContent = Child(root, "Mask/BonusContent").transform;
            c.BonusItemPrefab = Resources.Load<GameObject>(Prefabs.BonusItemPath);
            c.BonusGiftItemPrefab = Resources.Load<GameObject>(Prefabs.BonusGiftItemPath);
            // One icon per size of bundle, smallest first.
            c.DiamondIcon = new[] {Resources.Load<Sprite>("Icons/Bonus/Diamond1"), Resources.Load<Sprite>("Icons/Bonus/Diamond2"), Resources.Load<Sprite>("Icons/Bonus/Diamond3")};
            // Same order as DiamondIcon: index 0 is Coin1, index 2 is Coin3.
            c.CoinIcon = new[] {Resources.Load<Sprite>("Icons/Bonus/Coin1"), Resources.Load<Sprite>("Icons/Bonus/Coin2"), Resources.Load<Sprite>("Icons/Bonus/Coin3")};
        }

        /// <summary>
        /// An Animation whose one clip is also its default clip.
        /// </summary>
        private static void DefaultClip(GameObject go, string clip)
        {
            // The Animation's indexer looks up a state by clip name, so this needs Animated to
            // have put a clip of that name on the object. If there is none, the lookup returns
            // null and the next line throws.
            Animation animation = Animated(go, clip);
            // Setting clip makes this clip the one Animation plays by default.
            animation.clip = animation[clip].clip;
        }
    }
}
