using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Effects;
using JallaRio.Controllers;
using JallaRio.ServiceClient.StallService;
using Language;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The trade screens: truck orders, the wharf's ship orders, the stall with its sell and modify
    /// screens, and the newspaper; and on the farm the fire balloon, the wharf with its ship and
    /// the goods tooltip.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The farm's balloon (it flies by moving its parent box) and first wharf with its ship,
        /// and the goods tooltip over the HUD; called from PlayScene.
        /// </summary>
        private static void PlaySceneTrade(GameObject root)
        {
            // The box stands at the balloon's home (FireBalloonController.OriginalPosition), where
            // its flights start and end; the balloon's collider is the size of the balloon.
            Child(root, "StaticBuildings/FireBalloonBox").transform.localPosition = new Vector3(486.61f, 32f, 530.64f);
            GameObject balloon = Child(root, "StaticBuildings/FireBalloonBox/FireBalloon", typeof(Animator), typeof(BoxCollider), typeof(FireBalloonController));
            balloon.tag = "FireBalloon";
            balloon.GetComponent<BoxCollider>().size = new Vector3(6, 8, 6);
            balloon.GetComponent<BoxCollider>().center = new Vector3(0, 4, 0);
            Child(balloon, "Coins");
            // The balloon's state machine: loaded at home, out to trade, back to port, unloaded.
            balloon.GetComponent<Animator>().runtimeAnimatorController = Controller("FireBalloon", "Idle",
                new[] { "FireBalloonLoad", "2", "FireBalloonPorting", "2" },
                "Idle", "FireBalloonLoad", "Load",
                "FireBalloonLoad", "FlyTo", null,
                "FlyTo", "FlyBack", "Trade",
                "Idle", "FlyBack", "Trade",
                "FlyBack", "Porting", "Porting",
                "Idle", "Porting", "Porting",
                "Porting", "FireBalloonLoad", "Load",
                "Porting", "Unload", "Unload",
                "Unload", "Idle", null);

            // The first wharf (building 201): its state models follow WharfState's order.
            GameObject ship = Child(root, "StaticBuildings/Ships/Ship1", typeof(Animator), typeof(BoxCollider), typeof(ShipController));
            ship.tag = "Ship";
            Children(ship, "Body/huowu", "ShipBubble", "ShipBubble/Icon", typeof(MeshRenderer));
            var shipController = ship.GetComponent<ShipController>();
            shipController.ShipBubble = Child(ship, "ShipBubble");
            shipController.IconMesh = Child<MeshRenderer>(ship, "ShipBubble/Icon");
            shipController.IconMesh.material = new Material();
            ship.GetComponent<Animator>().runtimeAnimatorController = Controller("Ship1", "Idle_1",
                new[] { "Leaving_1", "20", "Coming_1", "20" },
                "Leaving_1", "Coming_1", null,
                "Coming_1", "Idle_1", null);
            GameObject wharf = Child(root, "StaticBuildings/Wharfs/Wharf1", typeof(BuildingProperty), typeof(BoxCollider), typeof(WharfController));
            // It stands on the shore beside the farm's fixed buildings and is tapped as one.
            FixedBuilding(wharf, 201, 38, 89, 4);
            Children(wharf, "matou/BeforeConstruction", "matou/UnderConstruction", "matou/CompleteConstructionConfirm", "matou/Completed");
            wharf.GetComponent<WharfController>().Ship = ship.transform;
            // The ship lies off the wharf's front corner, in sight of the farm's camera and
            // clear of the farm's ground (TileHelper's free tiles), at the waterline of its own
            // reset position (ShipController); its collider is the size of the ship.
            ship.transform.position = wharf.transform.position + new Vector3(-8, 2.03f, -14);
            ship.GetComponent<BoxCollider>().size = new Vector3(16, 8, 6);
            ship.GetComponent<BoxCollider>().center = new Vector3(0, 2, 0);

            // The HUD's reward flights: an icon with its amount, as the stall's flying coin.
            var collection = Child<CollectionUIAnimationController>(root, "PlaySceneUi/OwnerUi/CollectionUI");
            collection.UIPrefab = Resources.Load<GameObject>(Prefabs.FlyCoinPath);
            Child(root, "PlaySceneUi/VisitUi/CollectionUIAnimationParent");

            Children(root,
                "PlaySceneUi/GoodsDetailPanel", typeof(GoodsDetailPanel),
                "PlaySceneUi/GoodsDetailPanel/Goods", typeof(GridLayoutGroup));
            var detail = Child<GoodsDetailPanel>(root, "PlaySceneUi/GoodsDetailPanel");
            detail.GoodsItemPrefab = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
            detail.GoodsContainer = Child<GridLayoutGroup>(root, "PlaySceneUi/GoodsDetailPanel/Goods");
        }

        private static void OrderScene(GameObject root)
        {
            var c = root.GetComponent<OrderSceneController>();
            // The panel under the path the tutorial looks it up by (GuideController.SetTheFirstOrder),
            // with the tutorial's own overlay and caption over the orders.
            const string panel = "OrderCanvas/Mask/Orders/Panel";
            Children(root,
                "OrderCanvas", typeof(Canvas),
                panel + "/LeftBoard/OrderContainer",
                panel + "/Details", typeof(Image), typeof(Animator),
                panel + "/Details/Goods",
                panel + "/Details/DiscardTips", typeof(Text), typeof(LanguageText),
                panel + "/BtnSend", typeof(Image), typeof(Button),
                panel + "/BtnSend/Icon", typeof(Image),
                panel + "/BtnDiscard", typeof(Image), typeof(Button),
                panel + "/FingerAnimDesc", typeof(Image), typeof(Button),
                panel + "/FingerAnimDesc/miaosu", typeof(Text));
            Child(root, panel + "/FingerAnimDesc").SetActive(false);
            Child<Button>(root, panel + "/FingerAnimDesc").onClick.AddListener(c.BtnGuideMengBanOnClick);
            c.OrderCanvas = Child<Canvas>(root, "OrderCanvas");
            c.OrderPanelTransform = Child(root, panel).transform;
            c.ListContainer = Child(root, panel + "/LeftBoard/OrderContainer").transform;
            c.DetailsContainer = Child(root, panel + "/Details/Goods").transform;
            c.DiscardTips = Child<Text>(root, panel + "/Details/DiscardTips");
            c.BtnSend = Child<Button>(root, panel + "/BtnSend");
            c.BtnSend.onClick.AddListener(c.OnSendClick);
            c.BtnDiscard = Child(root, panel + "/BtnDiscard");
            c.BtnDiscard.GetComponent<Button>().onClick.AddListener(c.OnDiscardClick);
            Child<Button>(root, panel + "/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
            c.OrderSynopsisPrefabs = Resources.Load<OrderSynopsis>(Prefabs.OrderSynopsisPath);
            c.GoodsItemPrefabs = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
        }

        private static void WharfOrder(GameObject root)
        {
            var c = root.GetComponent<WharfOrderSceneController>();
            root.AddComponent<Canvas>();
            GameObject reward = Child(root, "Panel/RewardPanel", typeof(Animation));
            Children(reward,
                "Coin/AmountGroup/OriginalAmount", typeof(Text), "Coin/AmountGroup/Arrow",
                "Coin/AmountGroup/CoinAmountText", typeof(Text), typeof(NumberChangeEffects),
                "Exp/AmountGroup/OriginalAmount", typeof(Text), "Exp/AmountGroup/Arrow",
                "Exp/AmountGroup/ExpAmountText", typeof(Text), typeof(NumberChangeEffects),
                "Score/AmountGroup/OriginalAmount", typeof(Text), "Score/AmountGroup/Arrow",
                "Score/AmountGroup/ShipScoreText", typeof(Text), typeof(NumberChangeEffects),
                "tisheng/RateText", typeof(Text),
                "ExtraReward", typeof(Image),
                "ExtraReward/Text", typeof(Text),
                "BtnOk", typeof(Image), typeof(Button),
                "BtnOk/Text", typeof(Text), typeof(LanguageText));
            c.RewardPanel = reward;
            c.BtnOkText = Child<Text>(reward, "BtnOk/Text");
            Child<Button>(reward, "BtnOk").onClick.AddListener(c.OnConfirmRewardClick);
            c.PanelTransform = Child(root, "Panel/Main").transform;
            c.MainPanel = Child(root, "Panel/Main");
            c.NpcWordsText = Child<Text>(root, "Panel/Main/NpcWords", typeof(Text), typeof(LanguageText));
            c.TradeButton = Child<Button>(root, "Panel/Main/TradeButton", typeof(Image));
            c.TradeButton.onClick.AddListener(c.OnSendButtonClick);
            c.DeleteButton = Child<Button>(root, "Panel/Main/DeleteButton", typeof(Image));
            c.DeleteButton.onClick.AddListener(c.OnDeleteButtonClick);
            c.CloseButton = Child<Button>(root, "Panel/Main/CloseButton", typeof(Image));
            c.CloseButton.onClick.AddListener(c.OnCloseClick);
            // The needed goods' icon shows their description while held, as the order board's cells.
            var icon = Child<ExtendButton>(root, "Panel/Main/NeedGoodsIcon", typeof(Image));
            c.NeedGoodsIconImage = icon.GetComponent<Image>();
            icon.Pressed = new UnityEngine.Events.UnityEvent();
            icon.Pressed.AddListener(c.ShowGoodsDetail);
            icon.Released = new UnityEngine.Events.UnityEvent();
            icon.Released.AddListener(c.CloseGoodsDetail);
        }

        private static void StallScene(GameObject root)
        {
            var c = root.GetComponent<StallSceneController>();
            // The stall owner's add/remove friend button, as on a visited farm.
            AddOrRemoveFriend(root, "mask/bg/FriendButton");
            Children(root,
                "mask/bg/btn_Visit", typeof(Button),
                "mask/bg/AvatarGroup/Avatar", typeof(Image),
                "mask/bg/Title", typeof(Text), typeof(LanguageText),
                "mask/bg/Scroll", typeof(ScrollRect),
                "mask/bg/Scroll/Viewport/Baskets", typeof(RectTransform));
            c.Title = Child<Text>(root, "mask/bg/Title");
            c.BasketParenTransform = Child(root, "mask/bg/Scroll/Viewport/Baskets").transform;
            c.StallItemPrefab = Resources.Load<StallItemController>(Prefabs.StallItemPath);
            c.FlyCoinPrefab = Resources.Load<GameObject>(Prefabs.FlyCoinPath);
            Child<Button>(root, "mask/bg/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
            Child<Button>(root, "Top/MoneyUi", typeof(Image)).onClick.AddListener(c.OnMoneyClick);
            Child<Button>(root, "Top/DiamondUi", typeof(Image)).onClick.AddListener(c.OnDiamondClick);
            // The buttons OnButtonClick tells apart by their names.
            foreach (string name in new[] { "mask/bg/FriendButton/btn_addFriend", "mask/bg/btn_Visit" })
            {
                GameObject go = Child(root, name);
                go.GetComponent<Button>().onClick.AddListener(() => c.OnButtonClick(go.name));
            }
            // The opening animation, whose last frame hands the screen back to the script.
            var open = Controller("StallScene", "Open", new[] {"Open", "0.5"});
            open.animationClips[0].events = new[] {new AnimationEvent {functionName = "AnimatorEnd", time = 0.5f}};
            root.AddComponent<Animator>().runtimeAnimatorController = open;
        }

        private static void SellScene(GameObject root)
        {
            var c = root.GetComponent<SellSceneController>();
            root.AddComponent<Canvas>();
            // The hold-to-repeat buttons tell the screen which of them is held by their names.
            foreach (string name in new[] { "btn_sub_price", "btn_add_price", "btn_sub_amount", "btn_add_amount" })
            {
                GameObject go = Child(root, "Sell/" + name, typeof(Image), typeof(ExtendButton));
                var button = go.GetComponent<ExtendButton>();
                button.Pressed = new UnityEngine.Events.UnityEvent();
                button.Pressed.AddListener(() => c.Pressed(go));
                button.Released = new UnityEngine.Events.UnityEvent();
                button.Released.AddListener(() => c.Released(go));
            }
            c.BtnSubPrice = Child<ExtendButton>(root, "Sell/btn_sub_price");
            c.BtnAddPrice = Child<ExtendButton>(root, "Sell/btn_add_price");
            c.BtnSubAmount = Child<ExtendButton>(root, "Sell/btn_sub_amount");
            c.BtnAddAmount = Child<ExtendButton>(root, "Sell/btn_add_amount");
            Children(root,
                "Main/TitleBg", typeof(Text), typeof(LanguageText),
                "Main/TitleFront", typeof(Text), typeof(LanguageText),
                "Main/BarnButton", typeof(Image), "Main/BarnButton/Icon", typeof(Image),
                "Main/WarehouseButton", typeof(Image), "Main/WarehouseButton/Icon", typeof(Image));
            c.TitleBg = Child<Text>(root, "Main/TitleBg");
            c.TitleFront = Child<Text>(root, "Main/TitleFront");
            c.BarnButton = Child(root, "Main/BarnButton").transform;
            c.WarehouseButton = Child(root, "Main/WarehouseButton").transform;
            c.GoodsItemPrefab = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
            // The tabs: the silo (BarnButton, as the screen greys them) and the barn, by their building ids.
            Child<Button>(root, "Main/BarnButton").onClick.AddListener(() => c.SelectStock(ItemIds.Building.Silo));
            Child<Button>(root, "Main/WarehouseButton").onClick.AddListener(() => c.SelectStock(ItemIds.Building.Barn));
            Child<Button>(root, "Main/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
            Child<Button>(root, "Sell/btn_sell", typeof(Image)).onClick.AddListener(c.Sell);
            // The advert toggle with its tick, or in the advert's cooldown the button that skips it.
            c.PostGroup = Child(root, "Sell/PostGroup", typeof(Image), typeof(Button));
            c.PostSelected = Child(root, "Sell/PostGroup/PostSelected", typeof(Image));
            c.PostGroup.GetComponent<Button>().onClick.AddListener(c.OnPostToggle);
            c.SpeedUpPostGroup = Child(root, "Sell/SpeedUpPostGroup");
            Child<Button>(root, "Sell/SpeedUpPostGroup/BtnSpeedUp", typeof(Image)).onClick.AddListener(c.OnSpeedUpClick);
        }

        private static void BuySomethingScene(GameObject root)
        {
            var c = root.GetComponent<BuySthSceneController>();
            Children(root,
                "Bg/Title", typeof(Text), typeof(LanguageText),
                "Bg/Content", typeof(GridLayoutGroup),
                "Bg/IapTips", typeof(Text), typeof(LanguageText),
                "Bg/BtnOk", typeof(Image), typeof(Button),
                "Bg/BtnOk/Text", typeof(Text), typeof(LanguageText),
                "Bg/BtnGoStore", typeof(Image), typeof(Button),
                "Bg/BtnGoStore/Text", typeof(Text), typeof(LanguageText));
            c.BgTransform = Child(root, "Bg").transform;
            c.Title = Child<Text>(root, "Bg/Title");
            c.Content = Child(root, "Bg/Content").transform;
            c.IapTips = Child<Text>(root, "Bg/IapTips");
            c.BtnOk = Child<Button>(root, "Bg/BtnOk");
            c.BtnOk.onClick.AddListener(c.OnBtnOkClick);
            c.BtnGoStore = Child<Button>(root, "Bg/BtnGoStore");
            c.BtnGoStore.onClick.AddListener(c.OnBtnGoStoreClick);
            Child<Button>(root, "Bg/BtnClose", typeof(Image)).onClick.AddListener(c.OnBtnCloseClick);
            c.GoodsItemPrefab = Resources.Load<GoodsItem>(Prefabs.GoodsItemPath);
        }

        /// <summary>
        /// The price, advert and take-back of an unsold item of the own stall.
        /// </summary>
        private static void StallModifyScene(GameObject root)
        {
            var c = root.GetComponent<StallModifySceneController>();
            c.BtnSubPrice = Child<Button>(root, "Bg/BtnSubPrice", typeof(Image));
            c.BtnSubPrice.onClick.AddListener(c.OnSubPriceClick);
            c.BtnAddPrice = Child<Button>(root, "Bg/BtnAddPrice", typeof(Image));
            c.BtnAddPrice.onClick.AddListener(c.OnAddPriceClick);
            c.PostGroup = Child(root, "Bg/PostGroup", typeof(Image), typeof(Button));
            c.PostSelected = Child(root, "Bg/PostGroup/PostSelected", typeof(Image));
            c.PostGroup.GetComponent<Button>().onClick.AddListener(c.OnPostToggle);
            Child<Button>(root, "Bg/BtnConfirm", typeof(Image)).onClick.AddListener(c.OnConfirmClick);
            Child<Button>(root, "Bg/BtnDelete", typeof(Image)).onClick.AddListener(c.OnDeleteClick);
            Child<Button>(root, "Bg/BtnClose", typeof(Image)).onClick.AddListener(c.OnCloseClick);
        }

        private static void PaperScene(GameObject root)
        {
            var c = root.GetComponent<PaperSceneController>();
            c.PaperPrefab = Resources.Load<PaperController>(Prefabs.PaperPath);
            Child<Button>(root, "BtnClose", typeof(Image)).onClick.AddListener(c.OnBtnCloseClick);
        }

        /// <summary>
        /// An animator controller: its default state, clips as (name, length) pairs, and transitions
        /// as (from, to, bool parameter or null for the end of the state) triples.
        /// </summary>
        private static RuntimeAnimatorController Controller(string name, string defaultState, string[] clips, params string[] transitions)
        {
            var controller = new RuntimeAnimatorController { name = name, defaultState = defaultState };
            var list = new AnimationClip[clips.Length / 2];
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = new AnimationClip { name = clips[2 * i], length = float.Parse(clips[2 * i + 1]) };
            }
            controller.animationClips = list;
            for (int i = 0; i + 2 < transitions.Length; i += 3)
            {
                controller.AddTransition(transitions[i], transitions[i + 1], transitions[i + 2]);
            }
            return controller;
        }
    }
}
