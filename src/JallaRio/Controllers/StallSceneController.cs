/*
 * Runs the popup that shows a player's stall grid, either the player's own or another player's. On
 * first activation it lays out placeholder cells, subscribes to StallManager events and asks to
 * enter the stall. OnStallEntered then rebuilds the grid from the server's items and cell count,
 * and OnStallItemChanged updates single cells by their 1-based position. A cell click on your own
 * stall opens selling or editing or collects income; on another stall it buys if coins and storage
 * allow. Your own stall also gets an expand cell after the last usable one. Closing or visiting
 * unsubscribes and resets _shown, so the next activation sets everything up again.
 */
using System;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using JallaRio.Components;
using UnityEngine;
using UnityEngine.UI;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient.StallService;
using JallaRio.Manager;
using Language;
using System.Collections.Generic;
using System.Linq;
using UUNI.Utilities;

namespace JallaRio.Controllers
{
    [RequireComponent(typeof(Canvas))]
    public class StallSceneController : BaseSceneController
    {
        // 口袋盛放位置
        public Transform BasketParenTransform;
        // 路边摊栅格
        public StallItemController StallItemPrefab;

        //买卖双方弹出金额的酷炫效果
        public GameObject FlyCoinPrefab;
        /// <summary>
        /// Overlay shown while a stall request is pending; cell clicks are ignored while it is
        /// active.
        /// </summary>
        public GameObject Waiting;

        /// <summary>
        /// End point in canvas-local coordinates for the flying coin and item icons.
        /// </summary>
        public static readonly Vector3 TopRight = new Vector3(640, 360);

        private Image _avatar;
        /// <summary>
        /// Static, so the stall to open can be set before the popup appears; null or empty is
        /// treated as your own stall on first activation.
        /// </summary>
        public static string StallId;

        public Text Title;
        // 路边摊动画
        private GameObject _scrollDotweenGo;
        /// <summary>
        /// Guards the one-time setup in OnActivated. OnCloseClick and the visit button reset it.
        /// </summary>
        private bool _shown;
        private Canvas _root;
        /// <summary>
        /// Number of usable cells. On your own stall the expand cell sits at this index, right
        /// after them.
        /// </summary>
        private int _cellCount;
        public static bool MyStall
        {
            get { return StallId == GameDataManager.MyPlayerData.Guid; }
        }

        private List<StallItemController> _stallItemList;

        private AddOrRemoveFriendBtnController btn_addFriend;

        private GameObject btn_Visit;


        protected override void Start()
        {
            _root = GetComponent<Canvas>();
            Waiting.SetActive(false);
            _stallItemList = new List<StallItemController>();
            // Children are found by fixed paths, so a renamed child breaks these lookups.
            btn_addFriend = transform.Find("mask/bg/FriendButton").GetComponent<AddOrRemoveFriendBtnController>();
            btn_Visit = transform.Find ("mask/bg/btn_Visit").gameObject;
            _avatar = transform.FindChild<Image>("mask/bg/AvatarGroup/Avatar");

            base.Start();
        }

        /// <summary>
        /// Coming back from pause while the scene is active fetches the stall again.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (!pause && Activated)
            {
                Waiting.SetActive(true);
                StallManager.EnterStall(StallId);
            }
        }

        protected override void OnActivated()
        {
            // 首先判断自己的摊位情况 如果是自己的路边摊那么更新自己的摊位
            // 在刚进入小铺子的时候或者从签证界面返回
            if (MyStall)
            {
                // Your own stall shows neither the friend button nor the visit button.
                btn_addFriend.gameObject.SetActive(false);
                btn_Visit.SetActive(false);
                if (_avatar != null)
                    _avatar.sprite = Global.GetAvatar(GameDataManager.MyGameData.Avatar);
            }
            else
            {
                // 设置不是自己的摊位的时候的图标
                if (StallId == GameDataManager.GameData.DataId)
                {
                    // When StallId equals GameData.DataId, the friend button is set up but the
                    // visit button stays hidden.
                    btn_Visit.SetActive(false);
                    btn_addFriend.SetGuid(StallId);
                    btn_addFriend.gameObject.SetActive(true);
                }
                else
                {
                    btn_addFriend.SetGuid(StallId);
                    btn_addFriend.gameObject.SetActive(true);
                    btn_Visit.SetActive(true);
                }
            }

            if (!_shown)
            {
                _shown = true;
                Debugger.Debug("Enter stall");

                // An empty StallId is replaced with your own Guid, so later MyStall checks are
                // true.
                if (string.IsNullOrEmpty(StallId) || MyStall)
                {
                    StallId = GameDataManager.MyPlayerData.Guid;
                    Title.GetComponent<LanguageText>().SetText("UI", "MyShopTitle", "My Shop");
                   // First layout has no items: your own stall uses the locally stored basket
                   // count, and another stall gets 6 placeholder cells until the server replies.
                   LayoutStall(null, GameDataManager.MyGameData.StallBasketCount);
                }
                else
                {
                    Title.GetComponent<LanguageText>().SetText("UI", "Shop", "Shop");
                    LayoutStall(null, 6);
                }
                
                // Handlers are attached before EnterStall so its reply is not missed.
                StallManager.OnStallEntered += OnStallEntered;
                StallManager.OnStallItemChanged += OnStallItemChanged;
                Waiting.SetActive(true);
                StallManager.EnterStall(StallId);
            }
            
            base.OnActivated();
        }

        private void OnStallItemChanged(StallItem item)
        {
            // Positions are 1-based. With 12 children, position 13 is dropped and position 12 maps
            // to child 11.
            if (BasketParenTransform.childCount < item.Position) return;
            switch (item.Status)
            {
                case StallItem.StallItemStatus.New:
                    BasketParenTransform.GetChild(item.Position - 1).GetComponent<StallItemController>().SetItem(item);
                    break;
                case StallItem.StallItemStatus.Deleted:
                    BasketParenTransform.GetChild(item.Position - 1).GetComponent<StallItemController>().SetItem();
                    break;
                case StallItem.StallItemStatus.PriceChanged:
                    BasketParenTransform.GetChild(item.Position - 1).GetComponent<StallItemController>().SetItem(item);
                    break;
                case StallItem.StallItemStatus.Sold:
                    // A sold item stays visible on your own stall so its money can be collected;
                    // on other stalls the cell is emptied.
                    BasketParenTransform.GetChild(item.Position - 1).GetComponent<StallItemController>().SetItem(MyStall ? item : null);
                    if (item.BuyerIsMe)
                    {
                        var itemControllerTransform = BasketParenTransform.GetChild(item.Position - 1);
                        // Converts the cell's world position into the root canvas space that the
                        // fly animation uses.
                        PlayBuyAnimation(itemControllerTransform.root.InverseTransformPoint(itemControllerTransform.position), item.Price, item.ItemId, item.Quantity);
                    }
                    else
                    {
                        // 挑选奖励
                    }
                    break;
                default:
                    Debugger.Error("Unsupported Status");
                    break;
            }
            
        }

        /// <summary>
        /// Time of the last failure message; used to throttle repeats.
        /// </summary>
        private float _lastErrorShowTime;

        private void OnStallEntered(bool success, Stall stall)
        {
            if (Waiting != null)
            {
                Waiting.SetActive(false);
            }

            if (!success)
            {
                // Shows at most one failure box per 1.5 seconds and only while active; two
                // failures 1 second apart show a single box.
                if (Activated && (Time.realtimeSinceStartup - _lastErrorShowTime).GreaterThan(1.5F))
                {
                    _lastErrorShowTime = Time.realtimeSinceStartup;
                    MessageBox.Show(LanguageService.GetFromFile("UI", "ConnectToPostAndStallFailed", "Connect server failed, please check your network and try again later."));
                }
            }
            else
                PlaySceneController.SyncStallState(true);

            if (!MyStall)
            {
                // On another player's stall the title becomes the owner's name when one is known.
                if (!string.IsNullOrEmpty(StallManager.EnteredStall.Owner))
                {
                    Title.text = StallManager.EnteredStall.Owner;
                }

                if (!GameDataManager.VisitorMode)
                {
                    if (btn_addFriend.gameObject.activeInHierarchy)
                    {
                        AddOrRemoveFriendBtnController.NeedHelpTag = stall.NeedHelp;
                    }

                    if (_avatar != null)
                    {
                        _avatar.sprite = Global.GetAvatar(StallManager.EnteredStall.Avatar);
                    }
                }
                else if(_avatar !=null)
                    _avatar.sprite = Global.GetAvatar(GameDataManager.GameData.Avatar);
            }
            // Server items are keyed by position; an empty list passes null, so the grid is just
            // cleared and resized. Duplicate positions would make ToDictionary throw.
            LayoutStall((stall.Items == null || stall.Items.Count == 0) ? null : stall.Items.ToDictionary(p => p.Position), stall.CellCount);
        }

        public void AnimatorEnd()
        {
            // Turns off this object's Animator, leaving its current pose.
            GetComponent<Animator>().enabled = false;
        }

        /// <summary>
        /// Closes the click.
        /// </summary>
        public void OnCloseClick()
        {
            // Resets and unsubscribes so handlers don't fire for a closed scene and the next open
            // runs the setup again.
            _shown = false;
            StallManager.OnStallEntered -= OnStallEntered;
            StallManager.OnStallItemChanged -= OnStallItemChanged;
            StallManager.LeaveStall();
            // 从ShortCutFromPostScene进来的时候都会把Post的LastScene设置为ShortCutFromPostScene, 因此判断Popup路边摊的前一个界面是否为纸条界面, 确定是否从纸条界面弹出则诶玩你界面
            if (GetParam("FromPost", false))
            {
                Popup("PaperScene", null);   
            }
            else
                PlaySceneController.UiMoveBackEffect();
            Close(false);
        }
        /// <summary>
        /// 点击购买钻石按钮，访问iap
        /// </summary>
        public void OnDiamondClick()
        {
            Popup("IAPScene", new Dictionary<string, object> { { "Currency", CurrencyType.Diamond } });
        }

        public void OnMoneyClick()
        {
            Popup("IAPScene", new Dictionary<string, object> { { "Currency", CurrencyType.Money } });
        }

        // 布置路边摊 包括两种情况 自己的和别人的 自己的可能会有一个额外的扩展位
        void LayoutStall(Dictionary<ushort, StallItem> stallItems = null, int cellCount = 6)
        {
            // Stored first because CreateStallItemIfNeeded sizes the pool from it.
            _cellCount = cellCount;

            // Every pooled cell is emptied and hidden, so cells from an earlier, larger layout
            // don't stay visible.
            for (int i = 0; i < _stallItemList.Count; i++)
            {
                _stallItemList[i].SetItem();
                _stallItemList[i].gameObject.SetActive(false);
            }

            CreateStallItemIfNeeded();
            if (stallItems != null && stallItems.Count > 0)
            {
                foreach (var pair in stallItems)
                {
                    // Items that fail Verify for this cell count are skipped; the rest go to index
                    // Key - 1.
                    if (!pair.Value.Verify(cellCount)) continue;
                    _stallItemList[pair.Key - 1].SetItem(pair.Value);
                }
            }

            // Only the usable cells are shown here; ShowExpand shows the expand cell.
            for (int i = 0; i < _cellCount; i++)
            {
                _stallItemList[i].gameObject.SetActive(true);
            }
            ShowExpand();
            ResizeStall();
        }

        void ShowExpand(bool friendExpand = false)
        {
            if (MyStall)
            {
                CreateStallItemIfNeeded();
                // The expand cell follows the last usable one: with 6 cells it is index 6, the
                // seventh child.
                var sic = _stallItemList[_cellCount];
                sic.gameObject.SetActive(true);
                sic.SetItem(null, true, false, OnStallItemExpand);
            }
        }

        void CreateStallItemIfNeeded()
        {
            // The pool grows to at least _cellCount + 2 children and never shrinks; 6 cells gives
            // 8 children.
            while (BasketParenTransform.childCount < _cellCount + 2)
            {
                var sic = Instantiate(StallItemPrefab);
                sic.transform.SetParent(BasketParenTransform, false);
                // Read after parenting, so positions are 1-based and the first cell gets 1.
                sic.Position = BasketParenTransform.childCount;
                // sic is declared inside the loop, so each listener reports its own cell.
                sic.GetComponent<Button>().onClick.AddListener(() =>{ OnStallItemClick(sic); });
                sic.SetItem();
                sic.gameObject.SetActive(false);
                _stallItemList.Add(sic);
            }
        }

        private float _oldScrollRectX, _newScrollRectX;
        void ResizeStall(bool autoScrollToEnd = false)
        {
            // Your own stall also counts the expand cell.
            var count = MyStall ? _cellCount + 1 : _cellCount;
            var rectTransform = BasketParenTransform.rectTransform();
            // Width is one 220-unit column per two cells, rounded up, plus 20. A count of 7 gives
            // 4 columns and 900; a count of 6 gives 680.
            var x = (count % 2 == 0 ? (count / 2) * 220f + 20 : (count / 2 + 1) * 220f + 20);
            // When scrolling to the end, the old width is the size before this resize; otherwise
            // both widths match.
            _oldScrollRectX = autoScrollToEnd ? rectTransform.sizeDelta.x : x;
            _newScrollRectX = x;
            Debugger.Debug("count={0}, x={1}", count, x);

            rectTransform.sizeDelta = new Vector2(x, rectTransform.sizeDelta.y);
            // The ScrollRect is expected two levels above the basket parent.
            var scrollRect = BasketParenTransform.parent.parent.GetComponent<ScrollRect>();
            if (scrollRect == null)
            {
                Debugger.Error("没有检测到ScrollRect, 肯定出错了");
                return;
            }

            if (!autoScrollToEnd)
            {
                Debugger.Debug("路边摊归位");
                // Normalized 0 is the left edge, the start of the stall.
                scrollRect.horizontalNormalizedPosition = 0;
                return;
            }

            // Scrolls only when the content got wider.
            if (_oldScrollRectX < _newScrollRectX)
            {
                if (_scrollDotweenGo == null)
                {
                    _scrollDotweenGo = new GameObject("[ScrollDotweenGo]");
                    _scrollDotweenGo.transform.SetParent(scrollRect.transform);
                }

                Debugger.Debug("路边摊归移动到最后");
                // The helper's x scale serves as a tweened number: it runs from old/new width to
                // 1, and each step is copied into the scroll position. Going from 680 to 900
                // starts near 0.76 and reaches the right end in 0.2 seconds.
                _scrollDotweenGo.transform.localScale = new Vector3(_oldScrollRectX / _newScrollRectX, 1, 1);
                _scrollDotweenGo.transform.DOScaleX(1, 0.2F).OnUpdate(() =>
                {
                    scrollRect.horizontalNormalizedPosition = _scrollDotweenGo.transform.localScale.x;
                });
            }
        }

        /// <summary>
        /// 路边摊商品点击
        /// 购买分支 如果是自己的摊位必须判断金币数量是否大于道具价格
        /// 出售分支 如果是自己的商品则需要判断是否能够进行下架操作
        /// </summary>
        /// <param name="sic"></param>
        void OnStallItemClick(StallItemController sic)
        {
            // Ignores clicks before stall data arrives, while waiting, and on cells beyond the
            // server's cell count.
            if (StallManager.EnteredStall == null
                || Waiting.activeSelf
                || sic.Position > StallManager.EnteredStall.CellCount)
            {
                return;
            }

            AudioManager.ButtonClick();
            if (MyStall)
            {
                // 如果是扩展类型
                if (sic.IsExpand)
                {
                    
                }
                else
                {
                    // 空的栅格
                    if (sic.StallItem == null)
                    {
                        // Position is passed through a static before the popup opens;
                        // StallModifyScene below works the same way.
                        SellSceneController.Postion = sic.Position;
                        Popup("SellScene", null);     
                    }
                    // 出售的东西未被购买
                    else if (string.IsNullOrEmpty(sic.StallItem.Buyer))
                    {
                        StallModifySceneController.Position = sic.Position;
                        Popup("StallModifyScene", null);
                    }
                    // 出售的东西已经被购买
                    else
                    {
                        // The ushort price is used alike for income, the coin animation, analytics
                        // and the achievement.
                        var incomeMoney = (ushort) sic.StallItem.Price;
                        GameDataManager.Income(CurrencyType.Money, incomeMoney, IncomeReason.Stall);
                        PlayCollectCoinsAnimation(sic.transform.root.InverseTransformPoint(sic.transform.position), incomeMoney);

                        AnalyticsManager.SellInStallEvent(sic.StallItem.ItemId, sic.StallItem.Quantity, incomeMoney);
                        // 完成一次出售
                        StallManager.DeleteItemFromStall((ushort) sic.Position);
                        AchievementManager.Add(AchievementId.FortuneCat, incomeMoney);
                    }
                }
            }
            else
            {
                // 空的栅格 不处理
                if (sic.StallItem == null) return;
                //其他人的商品  必须有足够的金币数量才能购买
                if (GameDataManager.MyGameData.Money >= (int) sic.StallItem.Price)
                {
                    // Items whose configured Stock value is 31 are checked against SiloUsed and
                    // GetCapacity(true), the rest against BarnUsed and GetCapacity(false). With 48
                    // used, quantity 5 and capacity 50, the purchase is refused.
                    bool siloOrBarn = (ConfigModel.GoodsConfigs[sic.StallItem.ItemId].Stock == 31);
                    if ((siloOrBarn && GameDataManager.MyGameData.SiloUsed + sic.StallItem.Quantity <= ValuesManager.GetCapacity(true)) ||
                        (!siloOrBarn && GameDataManager.MyGameData.BarnUsed + sic.StallItem.Quantity <= ValuesManager.GetCapacity(false))
                    )
                    {
                        StallManager.BuyItemFromStall(sic.StallItem.Position, sic.StallItem.Price);
                        // The seller is recorded as soon as the buy request is sent.
                        RecommendManager.Add(new RecommendData
                        {
                            Guid = StallId,
                            Name = StallManager.EnteredStall.Owner,
                            Level = StallManager.EnteredStall.Level,
                            Avatar = StallManager.EnteredStall.Avatar,
                            CustomAvatar = StallManager.EnteredStall.CustomAvatar
                        });
                    }
                    else
                    {
                        MessageBox.Show(siloOrBarn
                            ? LanguageService.GetFromFile("UI", "SiloFull", "You need upgrade your silo.")
                            : LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
                    }
                }
                else
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "NotEnoughCoins", "Not enough coins"));
                }
            }
        }

        void OnStallItemExpand()
        {
            // The cell count is re-read after an expansion; the expand cell moves to the new end
            // and the view scrolls to show it.
            _cellCount = GameDataManager.GameData.StallBasketCount;
            ShowExpand();
            ResizeStall(true);
        }


        /// <summary>
        /// 打开访问界面
        /// </summary>
        /// <param name="btnName"></param>
        public void OnButtonClick(string btnName)
        {
            switch (btnName)
            {
                case "btn_addFriend":
                    break;
                case "btn_Visit":
                    // Same teardown as closing, but the scene is left through NavigateTo.
                    _shown = false;
                    StallManager.OnStallEntered -= OnStallEntered;
                    StallManager.OnStallItemChanged -= OnStallItemChanged;
                    NavigateTo("VisitorScene", new Dictionary<string, object>()
                {
                    { "VisitID",StallId},
                    { "VisitName",StallManager.EnteredStall != null ? StallManager.EnteredStall.Owner : string.Empty},
                });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The coin rises to (+20, +40) from its start, then drops to (0, -40) from the start over
        /// 1.2 seconds. It then shrinks to 0.6 and flies to TopRight over 1.5 seconds, and is
        /// destroyed when it arrives.
        /// </summary>
        private void PlayCollectCoinsAnimation(Vector3 pos, int amount)
        {
            GameObject flyCoin = Instantiate(FlyCoinPrefab);
            flyCoin.transform.SetParent(transform, false);
            flyCoin.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
            flyCoin.transform.GetChild(0).GetComponent<Text>().text = "+" + amount;
            flyCoin.transform.rectTransform().anchoredPosition = pos;
            flyCoin.transform.DOLocalMove(new Vector3(flyCoin.transform.localPosition.x + 20, flyCoin.transform.localPosition.y + 40), 0.6F);
            flyCoin.transform.DOLocalMove(new Vector3(flyCoin.transform.localPosition.x,flyCoin.transform.localPosition.y-40), 0.6F).SetDelay(0.6f);
            flyCoin.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1.5f).SetDelay(1.2F);
            flyCoin.transform.DOLocalMove(TopRight, 1.5f).SetDelay(1.2F).OnComplete(() => { Destroy(flyCoin); });
        }

        /// <summary>
        /// The spent coin starts 300 above the cell and falls to it while fading out. The bought
        /// item repeats the collect-style path toward TopRight.
        /// </summary>
        private void PlayBuyAnimation(Vector3 pos, int coinAmount, int itemId, int itemAmount)
        {
            GameObject flyCoin = Instantiate(FlyCoinPrefab);
            flyCoin.transform.SetParent(transform, false);
            Image image = flyCoin.GetComponent<Image>();
            image.sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
            flyCoin.transform.GetChild(0).GetComponent<Text>().text = "-" + coinAmount;
            flyCoin.transform.rectTransform().anchoredPosition = pos + new Vector3(0, 300, 0);
            image.DOFade(0, 1.5f);
            flyCoin.transform.DOLocalMove(pos, 1.5f).OnComplete(() => { Destroy(flyCoin); });

            GameObject flyItem = Instantiate(FlyCoinPrefab);
            flyItem.transform.SetParent(transform, false);
            flyItem.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + itemId, "Icons/GoodsIcon/goods_" + itemId);
            flyItem.transform.GetChild(0).GetComponent<Text>().text = "+" + itemAmount;
            flyItem.transform.rectTransform().anchoredPosition = pos;
            flyItem.transform.DOLocalMove(new Vector3(flyItem.transform.localPosition.x + 20, flyItem.transform.localPosition.y + 40), 0.6F);
            flyItem.transform.DOLocalMove(new Vector3(flyItem.transform.localPosition.x, flyItem.transform.localPosition.y - 40), 0.6F).SetDelay(0.6f);
            flyItem.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 1.5f).SetDelay(1.2F);
            flyItem.transform.DOLocalMove(TopRight, 1.5f).SetDelay(1.2F).OnComplete(() => { Destroy(flyItem); });
        }

        public void PlayDeleteConsumeAnimation(ushort position, int amount)
        {
            // Passes a point 150 units above the given cell and the cell itself, both in root
            // canvas space, along with PostSpeedUpCost from OtherConfig.
            var o = _root.transform.InverseTransformPoint(BasketParenTransform.GetChild(position - 1).transform.position);
            var n = o + new Vector3(0, 150);
            CollectionUIAnimationController.PlayConsumeDiamondsAnimation(_root.transform, n, o, ConfigModel.OtherConfig.PostSpeedUpCost);
        }
    }
}
