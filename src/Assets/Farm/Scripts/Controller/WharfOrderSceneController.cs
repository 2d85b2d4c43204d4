/*
 * Runs the wharf ship-order panel for the ship held in the static CurrentShipController. On
 * activation it finds the ShipOrderData whose WharfBuildingId matches that ship's WharfIndex and
 * builds a fresh order when the old deadline has passed. It then shows either the order with a
 * live countdown or the pending reward screen. A new order is built by a fixed chain (level
 * parameters, cached goods lists, a weighted difficulty roll, goods, amount, reward, time), whose
 * results sit in private fields until they are copied into the order. Sending deducts the goods
 * and flags GettingReward; confirming pays the reward with a time bonus, sets the deadline to now
 * and sends the ship off. Closing clears CurrentShipController, so it must be set again before
 * each activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Effects;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Manager;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;
using Color = UnityEngine.Color;

namespace Assets.Farm.Scripts.Controller
{
    /// <summary>
    /// The Canvas is required because Awake reads it without a null check to switch it to
    /// screen-space-camera mode on the main camera.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class WharfOrderSceneController : BaseSceneController
    {
        /// <summary>
        /// Colour of the stored amount when stock covers the order; NotEnoughColor below is used
        /// when it falls short.
        /// </summary>
        private static readonly Color EnoughColor = new Color(120/255f, 55/255f, 40/255f);
        private static readonly Color NotEnoughColor = new Color(229 / 255f, 0 / 255f, 0 / 255f);
        /// <summary>
        /// Colour that NumberChangeEffects gets for the boosted value when a bonus rate applies.
        /// </summary>
        private static readonly Color BonusColor = new Color(1f, 0.98f, 0.285f, 1f);

        /// <summary>
        /// Key into BuildingCount that SetTime reads as the number of fields able to grow crops.
        /// </summary>
        private const int FieldID = 0;

        public Text CountDownText;
        public Text NpcWordsText;

        public Image NpaAvator;
        public Image NeedGoodsIconImage;
        public Text NeedGoodsTotalAmountText;
        public Text NeedGoodsStoredAmountText;
        public Text RewardExpAmountText;
        public Text RewardCoinAmountText;
        public Image SpecialRewardIcon;
        /// <summary>
        /// Found by path under RewardPanel in Awake; it is the reward-screen counterpart of
        /// SpecialRewardIcon.
        /// </summary>
        private Image _specialRewardIconInRewardPanel;
        public Text SpecialRewardAmountText;
        private Text _specialRewardAmountTextInRewardPanel;
        public Text ShipScoreText;
        public Text DeleteOrderCostText;
        public Button DeleteButton;
        public Button TradeButton;
        public Button CloseButton;

        public GameObject Detail;
        public GameObject MainPanel;

        public GameObject RewardPanel;
        public Text BtnOkText;
        private NumberChangeEffects _coinNumberChangeEffects;
        private NumberChangeEffects _expNumberChangeEffects;
        private NumberChangeEffects _scoreNumberChangeEffects;
        /// <summary>
        /// A plain Text despite its name; GetRewardEffect writes the bonus rate into it as "N%".
        /// </summary>
        private Text _rateNumberChangeEffects; 
        private Text _coinOriginalAmountText;
        private Text _expOriginalAmountText;
        private Text _scoreOriginalAmountText;

        private Transform _coinArrow;
        private Transform _expArrow;
        private Transform _scoreArrow;
        /// <summary>
        /// The "tisheng" child of RewardPanel, which holds the rate text; it is shown only when the
        /// rate is above zero, after a half-second delay.
        /// </summary>
        private Transform _tisheng;

        private Animation _tishengAnimation;

        /// <summary>
        /// Must be set before activation, because OnActivated dereferences it with no null check;
        /// OnCloseClick sets it back to null.
        /// </summary>
        public static ShipController CurrentShipController { get; set; }

        /// <summary>
        /// Points at the entry inside MyGameData.ShipOrderDatas, so every write to it changes the
        /// saved order directly.
        /// </summary>
        private ShipOrderData _shipData;
        /// <summary>
        /// Seconds left on the order, counted down by Update with unscaled time so pausing the time
        /// scale does not stop it.
        /// </summary>
        private float _countDown;
        private bool _isCountingDown;
        public Transform PanelTransform;
        /// <summary>
        /// Taps on the delete button since this panel opened; a second tap is needed before
        /// diamonds are spent.
        /// </summary>
        private int _deleteOrderClickCount;

        /// <summary>
        /// Caches the reward-panel children by their path under RewardPanel; these paths must match
        /// the prefab hierarchy or the lookups will not find the objects.
        /// </summary>
        protected override void Awake()
        {
            var canvas = GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = Game.MainCamera;
            _coinOriginalAmountText = RewardPanel.transform.FindChild<Text>("Coin/AmountGroup/OriginalAmount");
            _coinArrow = RewardPanel.transform.FindChild("Coin/AmountGroup/Arrow");
            _coinNumberChangeEffects = RewardPanel.transform.FindChild<NumberChangeEffects>("Coin/AmountGroup/CoinAmountText");
            _expOriginalAmountText = RewardPanel.transform.FindChild<Text>("Exp/AmountGroup/OriginalAmount");
            _expArrow = RewardPanel.transform.FindChild("Exp/AmountGroup/Arrow");
            _expNumberChangeEffects = RewardPanel.transform.FindChild<NumberChangeEffects>("Exp/AmountGroup/ExpAmountText");
            _scoreOriginalAmountText = RewardPanel.transform.FindChild<Text>("Score/AmountGroup/OriginalAmount");
            _scoreArrow = RewardPanel.transform.FindChild("Score/AmountGroup/Arrow");
            _scoreNumberChangeEffects = RewardPanel.transform.FindChild<NumberChangeEffects>("Score/AmountGroup/ShipScoreText");
            _rateNumberChangeEffects = RewardPanel.transform.FindChild<Text>("tisheng/RateText");
            _specialRewardIconInRewardPanel = RewardPanel.transform.FindChild<Image>("ExtraReward");
            _specialRewardAmountTextInRewardPanel = RewardPanel.transform.FindChild<Text>("ExtraReward/Text");
            _tisheng = RewardPanel.transform.FindChild("tisheng");
            _tishengAnimation = RewardPanel.GetComponent<Animation>();
            // Puts the tisheng group at a fixed local spot before anything animates it.
            _tisheng.localPosition = new Vector3(255, 150);
            base.Awake();
        }

        /// <summary>
        /// Repeats the Awake camera setup, here guarded by a null check on the Canvas.
        /// </summary>
        protected override void Start()
        {
            var canvas = GetComponent<Canvas>();
            if(canvas != null)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = Game.MainCamera;
            }
            base.Start();
        }

        /// <summary>
        /// UiShowEffects must come first: it hides RewardPanel, and InitialzieOrderData may show it
        /// again through GetRewardEffect when a reward is pending. Swapping the two calls would
        /// hide that reward screen.
        /// </summary>
        protected override void OnActivated()
        {
            UiShowEffects();
            InitialzieOrderData();
            CurrentShipController.UpdateBubble(true);
            // Resetting here means a single tap from an earlier opening does not count toward the
            // delete confirmation.
            _deleteOrderClickCount = 0;
            base.OnActivated();
        }

        /// <summary>
        /// Loads the order for the current wharf, rebuilding it if expired, then routes to either
        /// the reward screen or the countdown view.
        /// </summary>
        private void InitialzieOrderData()
        {
            // If no order matches the wharf, the method logs and returns; _shipData then keeps
            // whatever it held before and no countdown starts.
            var shipData = GameDataManager.MyGameData.ShipOrderDatas.FirstOrDefault(data => data.WharfBuildingId == CurrentShipController.WharfIndex);

            if(shipData == null)
            {
                Debugger.Debug("有问题，为什么没有数据");
                return;
            }
            
            // The order is rebuilt when its deadline has passed and no delivered reward is
            // waiting, which covers both timed-out orders and ones that set sail. SetNewOrderData
            // must run before ResetNewShipData, because it fills the fields that method copies. The
            // new deadline is LoginServerTime plus the needed time, in seconds.
            if(GameDataManager.LoginServerTime >= shipData.CTime && !shipData.GettingReward)
            {
                SetNewOrderData();
                ResetNewShipData(shipData);
                shipData.CTime = GameDataManager.LoginServerTime.AddSeconds(_neededTime);
            }

            // From here on _shipData is the same object as the list entry, so later writes such as
            // GettingReward and CTime are stored in the game data.
            _shipData = shipData;
            
            // A reward still waiting from an earlier send is shown again with its stored
            // ExtraRate, so the bonus stays what it was at send time. If that stored rate is 0,
            // GetRewardEffect recomputes it from the current time.
            if(_shipData.GettingReward)
            {
                GetRewardEffect(_shipData.ExtraRate);
            }
            else
            {
                //重新计算倒计时            
                _countDown = (float)(_shipData.CTime - GameDataManager.LoginServerTime).TotalSeconds;
                // Update only ticks while this flag is set; the ship controller gets the same
                // remaining seconds for its own display.
                _isCountingDown = true;
                if(CurrentShipController != null)
                {
                    CurrentShipController.SetTimeData(_countDown, _isCountingDown);
                }
                Refresh();
            }  
        }

        /// <summary>
        /// Switches to the main order view and fills it from _shipData. The panel switch happens
        /// even when there is no order data.
        /// </summary>
        private void Refresh()
        {
            if(!MainPanel.activeInHierarchy)
            {
                MainPanel.SetActive(true);
            }
            if(RewardPanel.activeInHierarchy)
            {
                RewardPanel.SetActive(false);
            }
            if(_shipData == null)
            {
                return;
            }

            // NpcId runs 0 to 4 (from ResetNewShipData), so the avatar sprite is one of "Npc_0" to
            // "Npc_4".
            NpaAvator.sprite = PrefabManager.AbInstantiate<Sprite>("NpcAvatar", "Npc_" + _shipData.NpcId, "Icons/NpcAvatar/Npc_" + _shipData.NpcId);

            // Builds the sentence key from the NPC and word ids; for example NpcId 3 and NpcWoadId
            // 7 give "Npc3Sentence_7" in the "Tips" table.
            NpcWordsText.GetComponent<LanguageText>().SetText("Tips",
                                                              string.Format("Npc{0}Sentence_{1}",_shipData.NpcId.ToString(),_shipData.NpcWoadId),
                                                              string.Empty);
            
            NeedGoodsIconImage.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + _shipData.NeededGoodsId, "Icons/GoodsIcon/goods_" + _shipData.NeededGoodsId);

            NeedGoodsTotalAmountText.text = "/" + _shipData.NeededGoodsAmount;

            // Adds a zero entry so the indexer reads below, and later in OnSendButtonClick, do not
            // throw KeyNotFoundException for goods never held.
            if(!GameDataManager.MyGameData.GoodsStock.ContainsKey(_shipData.NeededGoodsId))
            {
                GameDataManager.MyGameData.GoodsStock.Add(_shipData.NeededGoodsId,0);
            }
            NeedGoodsStoredAmountText.text = GameDataManager.MyGameData.GoodsStock[_shipData.NeededGoodsId].ToString();
            // Red when stock is below the needed amount; for example 6 held against 10 needed
            // shows red.
            NeedGoodsStoredAmountText.color = GameDataManager.MyGameData.GoodsStock[_shipData.NeededGoodsId] < _shipData.NeededGoodsAmount? NotEnoughColor: EnoughColor;
            RewardExpAmountText.text = _shipData.ExpAmount.ToString();
            RewardCoinAmountText.text = _shipData.CoinAmount.ToString();

            // SpecialRewardId follows the convention set in SetReward: a positive value is a goods
            // id, -2 means diamonds, and anything else (0) means no special reward, which hides
            // the icon.
            if(_shipData.SpecialRewardId > 0)
            {
                SpecialRewardIcon.gameObject.SetActive(true);
                SpecialRewardIcon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + _shipData.SpecialRewardId, "Icons/GoodsIcon/goods_" + _shipData.SpecialRewardId);
            } 
            else if(_shipData.SpecialRewardId == -2)
            {
                SpecialRewardIcon.gameObject.SetActive(true);
                SpecialRewardIcon.sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
            }
            else
            {
                SpecialRewardIcon.gameObject.SetActive(false);
            }
            // The amount text is written even when the icon is hidden; with no special reward it
            // reads "x0".
            SpecialRewardAmountText.text = string.Format("x{0}", _shipData.SpecialRewardAmount);

            ShipScoreText.text = _shipData.RewardShipTradeScore.ToString();

            // Shows the diamond price taken by OnDeleteButtonClick.
            DeleteOrderCostText.text = ConfigModel.OtherConfig.DeleteShipOrderCost.ToString();

            if(!_shipData.GettingReward)
            {
                
            }
        }

        /// <summary>
        /// Requires two taps: the first only shows a confirm message. The second spends diamonds,
        /// expires the order and sends the ship off.
        /// </summary>
        public void OnDeleteButtonClick()
        {
            _deleteOrderClickCount++;
            if (_deleteOrderClickCount < 2)
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "DoubleCheck", "Tap again to confirm"));
                return;
            }

            // The counter is reset before the purchase, so if Consume fails the next tap starts
            // the confirmation over.
            _deleteOrderClickCount = 0;
            // When Consume returns false nothing else changes and the panel stays open.
            if(GameDataManager.Consume(CurrencyType.Diamond, ConfigModel.OtherConfig.DeleteShipOrderCost,ExchangeType.SpeedUp))
            {
                CollectionUIAnimationController.PlayConsumeDiamondsAnimation(DeleteButton.transform, new Vector3(0f, 80f, 0f), Vector3.zero, ConfigModel.OtherConfig.DeleteShipOrderCost);
                // Setting the deadline to now makes the LoginServerTime >= CTime check in
                // InitialzieOrderData pass next time, so a new order is built.
                _shipData.CTime = GameDataManager.LoginServerTime;
                if(CurrentShipController != null)
                {
                    CurrentShipController.SetTimeData(0f, false);
                    CurrentShipController.LoadGoodsEffect();
                    CurrentShipController.SetSail();
                }
                // Closing also clears CurrentShipController, so all ship calls must happen before
                // this line.
                OnCloseClick();
            }
        }

        /// <summary>
        /// Delivers the order when stock covers it; otherwise it offers to buy the missing goods
        /// and retries.
        /// </summary>
        public void OnSendButtonClick()
        {
            if(GameDataManager.MyGameData.GoodsStock[_shipData.NeededGoodsId] < _shipData.NeededGoodsAmount)
            {
                // Asks to buy only the shortfall; for example 10 needed and 6 held requests 4. On
                // success the callback records the diamonds spent and calls this method again,
                // which should then take the delivery branch.
                BuySthSceneController.Activate(new Dictionary<int, int>() { { _shipData.NeededGoodsId, _shipData.NeededGoodsAmount - GameDataManager.MyGameData.GoodsStock[_shipData.NeededGoodsId] } },
                                              (s, needBuyResources, costDiamonds) =>
                                              {
                                                  if(!s)
                                                  {
                                                      return;
                                                  }
                                                  JallaRio.Manager.AnalyticsManager.InstantOrderEvent(costDiamonds);
                                                  OnSendButtonClick();
                                              });
            }
            else
            {
                // Takes the needed goods out of stock before showing the reward, then refreshes
                // the stored amount and its colour.
                GameDataManager.ChangeInventory(_shipData.NeededGoodsId, -_shipData.NeededGoodsAmount, false,false);
                NeedGoodsStoredAmountText.text = GameDataManager.MyGameData.GoodsStock[_shipData.NeededGoodsId].ToString();
                NeedGoodsStoredAmountText.color = GameDataManager.MyGameData.GoodsStock[_shipData.NeededGoodsId] < _shipData.NeededGoodsAmount ? NotEnoughColor : EnoughColor;
                // GetRewardEffect computes and stores ExtraRate. GettingReward is then saved, so
                // reopening the panel before confirming shows the same reward screen again.
                GetRewardEffect();
                _shipData.GettingReward = true;
            }
        }

        /// <summary>
        /// Shows the reward screen. It uses the given rate when it is above 0 and otherwise
        /// computes one from the time left. The rate is stored in ExtraRate so that
        /// AddRewardToGameData pays exactly what is shown here.
        /// </summary>
        private void GetRewardEffect(int extraRate = 0)
        {
            int rate = 0;
            if(extraRate > 0)
            {
                rate = extraRate;
            }
            else
            {
                rate = CalculateExtraRate();
            }
            _shipData.ExtraRate = rate;
            MainPanel.SetActive(false);
            RewardPanel.SetActive(true);
            BtnOkText.GetComponent<LanguageText>().SetText("UI","OK", "OK");
            if(_shipData.SpecialRewardId > 0)
            {
                _specialRewardIconInRewardPanel.gameObject.SetActive(true);
                _specialRewardIconInRewardPanel.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + _shipData.SpecialRewardId, "Icons/GoodsIcon/goods_" + _shipData.SpecialRewardId);
                _specialRewardAmountTextInRewardPanel.text = string.Format("x{0}", _shipData.SpecialRewardAmount);
            }
            else if(_shipData.SpecialRewardId == -2)
            {
                _specialRewardIconInRewardPanel.gameObject.SetActive(true);
                _specialRewardIconInRewardPanel.sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                _specialRewardAmountTextInRewardPanel.text = string.Format("x{0}", _shipData.SpecialRewardAmount);

            }
            else
            {
                _specialRewardIconInRewardPanel.gameObject.SetActive(false);
            }
            // The rate is shown as a whole percent, for example "25%".
            _rateNumberChangeEffects.text = string.Format("{0}%", rate);
            _coinOriginalAmountText.text = _shipData.CoinAmount.ToString();
            _expOriginalAmountText.text = _shipData.ExpAmount.ToString();
            _scoreOriginalAmountText.text = _shipData.RewardShipTradeScore.ToString();
            // Hides the order panel so that only the reward screen is visible.
            PanelTransform.gameObject.SetActive(false);
            if(rate > 0)
            {
                _expOriginalAmountText.gameObject.SetActive(true);
                _expArrow.gameObject.SetActive(true);
                _coinOriginalAmountText.gameObject.SetActive(true);
                _coinArrow.gameObject.SetActive(true);
                _scoreOriginalAmountText.gameObject.SetActive(true);
                _scoreArrow.gameObject.SetActive(true);
                _tisheng.gameObject.SetActive(false);
                // These are the same formulas AddRewardToGameData uses. For example, rate 25 gives
                // 0.25, and an ExpAmount of 130 becomes (int)(130 * 1.25) = 162, the .5 being
                // truncated.
                float realExtraRate = rate * 0.01f;
                int expRewards = (int)(_shipData.ExpAmount * (1f + realExtraRate));
                int coinRewards = (int)(_shipData.CoinAmount * (1f + realExtraRate));
                int score = (int)(_shipData.RewardShipTradeScore * (1f + realExtraRate));
                // Each counter gets the base value in white and the boosted value in BonusColor,
                // while the original amounts and arrows stay visible beside it.
                _coinNumberChangeEffects.SetNumber(_shipData.CoinAmount, Color.white, coinRewards, BonusColor);
                _expNumberChangeEffects.SetNumber(_shipData.ExpAmount,Color.white, expRewards, BonusColor);
                _scoreNumberChangeEffects.SetNumber(_shipData.RewardShipTradeScore, Color.white, score, BonusColor);

                // After half a second the RewardPanel animation plays and the tisheng rate badge
                // appears.
                JallaRio.Framework.Game.Current.Delay(() => {
                    RewardPanel.GetComponent<Animation>().Play();
                    _tisheng.gameObject.SetActive(true);
                    if(_tishengAnimation != null && !_tishengAnimation.isPlaying)
                    {
                        _tishengAnimation.Play();
                    }
                },0.5f);               
            }
            else
            {
                // With no bonus the original amounts, arrows and rate badge are hidden, any
                // running tisheng animation is stopped, and only the base values are shown.
                _expOriginalAmountText.gameObject.SetActive(false);
                _expArrow.gameObject.SetActive(false);
                _coinOriginalAmountText.gameObject.SetActive(false);
                _coinArrow.gameObject.SetActive(false);
                _scoreOriginalAmountText.gameObject.SetActive(false);
                _scoreArrow.gameObject.SetActive(false);
                if(_tishengAnimation != null && _tishengAnimation.isPlaying)
                {
                    _tishengAnimation.Stop();
                }
                _tisheng.gameObject.SetActive(false);
                _coinNumberChangeEffects.SetNumber(_shipData.CoinAmount,Color.white);
                _expNumberChangeEffects.SetNumber(_shipData.ExpAmount, Color.white);
                _scoreNumberChangeEffects.SetNumber(_shipData.RewardShipTradeScore, Color.white);
            }
        }

        /// <summary>
        /// Gives 5 percent for each full 30 minutes still left before the deadline, capped at 10
        /// steps (50 percent), and 0 once the deadline has passed. For example, 95 minutes left is
        /// 5700 / 1800 = 3.17, which truncates to 3 and gives 15.
        /// </summary>
        private int CalculateExtraRate()
        {
            int extraRate = 0;
            if(_shipData.CTime > GameDataManager.LoginServerTime)
            {
                double value = (_shipData.CTime - GameDataManager.LoginServerTime).TotalSeconds;
                int timeBase = (int)(value / 1800.0);
                if(timeBase > 10)
                {
                    timeBase = 10;
                }
                extraRate = timeBase * 5;
            }              
            return extraRate;
        }
        
        /// <summary>
        /// Pays the stored reward, scaled by ExtraRate with the same truncation as the reward
        /// screen. It also updates the shipping score and leaderboard and grants any special
        /// reward.
        /// </summary>
        private void AddRewardToGameData()
        {
            int extraRate = _shipData.ExtraRate;
            float realExtraRate = extraRate * 0.01f;
            int expRewards = (int)(_shipData.ExpAmount * (1f + realExtraRate));
            int coinRewards = (int)(_shipData.CoinAmount * (1f + realExtraRate));
            int score = (int)(_shipData.RewardShipTradeScore * (1f + realExtraRate));

            // Each fly-in animation returns its duration, which is handed on to the matching
            // AddExp or Income call.
            float duration1 = CollectionUIAnimationController.PlayAddExpAnimationMiddle(Vector2.zero, expRewards);
            float duration2 = CollectionUIAnimationController.PlayAddCoinsAnimation(Vector2.zero, coinRewards);
            GameDataManager.AddExp(expRewards , duration1);
            GameDataManager.Income(CurrencyType.Money, coinRewards, IncomeReason.Shipping,null, duration2);
            // The score accumulates across orders, and the new total is sent to the ShipOrder
            // leaderboard together with ShippingTimestamp.
            GameDataManager.MyGameData.ShippingScore += score;
            JallaRio.ServiceClient.Gateway.LeaderboardUpdate(
                JallaRio.ServiceClient.Models.LeaderboardCategory.ShipOrder,
                GameDataManager.MyGameData.ShippingScore,
                GameDataManager.MyGameData.ShippingTimestamp);
            LeaderBoards.NewLeaderBoardSceneController.ShippingScoreChanged();
            // Goods rewards go into inventory; diamonds (-2) are paid as income, animated from the
            // reward icon's position.
            if(_shipData.SpecialRewardId > 0)
            {
                GameDataManager.ChangeInventory(_shipData.SpecialRewardId,_shipData.SpecialRewardAmount);
                CollectionUIAnimationController.PlayAddTreasureAnimation2D(Vector3.zero, _shipData.SpecialRewardId, _shipData.SpecialRewardAmount);
            }
            else if(_shipData.SpecialRewardId == -2)
            {
                float duration = CollectionUIAnimationController.PlayAddDiamondAnimation2D(_specialRewardIconInRewardPanel.transform.position, _shipData.SpecialRewardAmount);
                GameDataManager.Income(CurrencyType.Diamond, _shipData.SpecialRewardAmount, IncomeReason.Shipping,null, duration);
            }
        }

        /// <summary>
        /// Clears GettingReward before paying, so that a reopened panel does not show the same
        /// reward again. Setting the deadline to now makes the next activation build a new order.
        /// </summary>
        public void OnConfirmRewardClick()
        {
            _shipData.GettingReward = false;
            AddRewardToGameData();
            _shipData.CTime =GameDataManager.LoginServerTime;
            if(CurrentShipController != null)
            {
                CurrentShipController.SetTimeData(0f, false);
                CurrentShipController.SetSail();
                CurrentShipController.LoadGoodsEffect();
                // Drops the ship to y = -0.4 over 0.1 seconds.
                CurrentShipController.transform.DOMoveY(-0.4f, 0.1f);
            }
            OnCloseClick();
        }

        /// <summary>
        /// Clears the static ship reference before closing, so the next activation needs a new ship
        /// controller assigned.
        /// </summary>
        public void OnCloseClick()
        {
            CurrentShipController = null;
            Close();
        }

        /// <summary>
        /// Shows and decrements the countdown; when it reaches zero the flag is cleared and the
        /// panel closes itself.
        /// </summary>
        private void Update()
        {
            if(_isCountingDown)
            {
                if(_countDown > 0)
                {
                    // The text is written before the decrement, so it shows the value at the start
                    // of the frame.
                    CountDownText.text = TimeFormatter.FormatLongTimeWithoutUnit(_countDown);
                    _countDown -= Time.unscaledDeltaTime;
                }
                else
                {
                    _isCountingDown = false;
                    OnCloseClick();
                }
            }
        }

        /// <summary>
        /// Converts the goods icon's world position to a screen point so the detail panel opens
        /// next to it.
        /// </summary>
        public void ShowGoodsDetail()
        {
            var screenPos = RectTransformUtility.WorldToScreenPoint(Game.MainCamera, NeedGoodsIconImage.transform.position);
            JallaRio.Controllers.GoodsDetailPanel.Init.ShowDescription(_shipData.NeededGoodsId, screenPos, Category.Goods);
        }

        public void CloseGoodsDetail()
        {
            JallaRio.Controllers.GoodsDetailPanel.Init.Hide();
        }

        /// <summary>
        /// Starts the panel at 0.35 scale so the scale sequence in UiShowEffects can grow it to
        /// full size.
        /// </summary>
        private void ResetUiPosition()
        {
            PanelTransform.localScale = new Vector3(0.35f, 0.35f, 1f);
        }

        /// <summary>
        /// Runs two parallel 0.35-second DOTween sequences on the panel: one moves it in y to 0,
        /// then 7, then back to 0; the other scales it from 0.35 to 1, then 1.05, then back to 1.
        /// </summary>
        private void UiShowEffects()
        {
            PanelTransform.gameObject.SetActive(true);
            RewardPanel.gameObject.SetActive(false);
            ResetUiPosition();
            var bounceSequence = DOTween.Sequence();
            bounceSequence.Append(PanelTransform.DOLocalMoveY(0f, 0.15f));
            bounceSequence.Append(PanelTransform.DOLocalMoveY(7f, 0.1f));
            bounceSequence.Append(PanelTransform.DOLocalMoveY(0f, 0.1f));

            var scaleSequence = DOTween.Sequence();
            scaleSequence.Append(PanelTransform.DOScale(Vector3.one, 0.15f));
            scaleSequence.Append(PanelTransform.DOScale(new Vector3(1.05f, 1.05f, 1f), 0.1f));
            scaleSequence.Append(PanelTransform.DOScale(Vector3.one, 0.1f));
        }
        
        /// <summary>
        /// The four level parameters below are filled by SetOrderParameter and read by the goods
        /// filter and the amount step.
        /// </summary>
        private int _exp;
        private int _order;
        private float _percent1;
        private float _percent2;

        /// <summary>
        /// Must run before SetNeededGoodsLists and SetNeededGoodsAmount, because both read these
        /// fields.
        /// </summary>
        private void SetOrderParameter()
        {
            // Level is 1-based and LevelExp is 0-based; a level past the table reads its last row.
            int levelRow = Mathf.Min(GameDataManager.MyGameData.Level, ConfigModel.LevelExp.Count) - 1;
            _exp = ConfigModel.LevelExp[levelRow].Exp;            
            _order = ConfigModel.LevelExp[levelRow].Order;
            _percent1 = ConfigModel.LevelExp[levelRow].Percent1;
            _percent2 = ConfigModel.LevelExp[levelRow].Percent2;
        }

        /// <summary>
        /// These static lists are shared by all instances. They are filled only when all three are
        /// empty and emptied only by ClearNeededGoodsLists, so they keep reflecting the level at
        /// fill time until cleared.
        /// </summary>
        public static List<int> FilteredLowDegreeGoodsIds = new List<int>();
        public static List<int> FilteredMiddleDegreeGoodsIds = new List<int>();
        public static List<int> FilteredHighDegreeGoodsIds = new List<int>();

        /// <summary>
        /// Gathers crop ids above 4, all fruit ids and all product ids, then files each id under
        /// every difficulty whose value band it overlaps; one id can fall into several lists or
        /// into none.
        /// </summary>
        private void SetNeededGoodsLists()
        {
            var goodsIDs = new List<int>();
            foreach(var goodsConfig in MapChestManager.Instance.CropIds)
            {
                if(goodsConfig.Id > 4)
                    goodsIDs.Add(goodsConfig.Id);
            }

            foreach(var goodsConfig in MapChestManager.Instance.FruitIds)
            {
                goodsIDs.Add(goodsConfig.Id);
            }

            foreach(var goodsConfig in MapChestManager.Instance.ProductIds)
            {
                goodsIDs.Add(goodsConfig.Id);
            }
            
            for (int i = 0; i < goodsIDs.Count; i++)
            {
                if(DifficultyDegreeGoodsIdsFilter(0, goodsIDs[i]))
                {
                    FilteredLowDegreeGoodsIds.Add(goodsIDs[i]);
                }
                if(DifficultyDegreeGoodsIdsFilter(1, goodsIDs[i]))
                {
                    FilteredMiddleDegreeGoodsIds.Add(goodsIDs[i]);
                }
                if(DifficultyDegreeGoodsIdsFilter(2, goodsIDs[i]))
                {
                    FilteredHighDegreeGoodsIds.Add(goodsIDs[i]);
                }
            }
            Debugger.Debug("_filteredLowDegreeGoodsIds.count " + FilteredLowDegreeGoodsIds.Count);
            Debugger.Debug("_filteredMiddleDegreeGoodsIds.count " + FilteredMiddleDegreeGoodsIds.Count);
            Debugger.Debug("_filteredHighDegreeGoodsIds.count" + FilteredHighDegreeGoodsIds.Count);
        }

        public static void ClearNeededGoodsLists()
        {
            FilteredLowDegreeGoodsIds.Clear();
            FilteredMiddleDegreeGoodsIds.Clear();
            FilteredHighDegreeGoodsIds.Clear();
        }

        /// <summary>
        /// A goods id fits a degree when its band price * OrderLimit * [percent1, percent2]
        /// overlaps the degree band Coefficient[degree] to Coefficient[degree + 1] scaled by exp /
        /// order. For example, price 10, limit 20, percents 0.2 and 0.6 give 40 to 120; with
        /// exp/order 50 and coefficients 1 and 2 the band is 50 to 100, so it fits. Degree 2 reads
        /// entry 3, so the config needs four entries.
        /// </summary>
        private bool DifficultyDegreeGoodsIdsFilter(int degree, int goodsId)
        {
            int price = ConfigModel.GoodsConfigs[goodsId].Price;
            int orderLimit = ConfigModel.GoodsConfigs[goodsId].OrderLimit;

            if(price * orderLimit * _percent2 < ConfigModel.ShipDifficultyDegreeConfigs[degree].Coefficient * _exp/_order 
                || price * orderLimit * _percent1 > ConfigModel.ShipDifficultyDegreeConfigs[degree+1].Coefficient * _exp/_order)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 0, 1 or 2; selects the goods list, the amount band and the reward probability column.
        /// </summary>
        private int _difficultyDegree;

        /// <summary>
        /// Counts completed wharfs to choose one of four probability columns, then rolls 0 to 99
        /// against the cumulative sums. If the count is 0 or above 4, or no entry is reached,
        /// _difficultyDegree keeps its previous value.
        /// </summary>
        private void SetDifficultyDegree()
        {
            int availableShipCount = 0;
            for (int i = 0; i < GameDataManager.MyGameData.WharfDatas.Count; i++)
            {
                if(GameDataManager.MyGameData.WharfDatas[i].State == WharfState.Completed)
                {
                    availableShipCount ++;
                }
            }
            Debugger.Debug("availableShipCount == " + availableShipCount);
            
            if(availableShipCount > 0)
            {
                // The integer overload of Random.Range excludes the upper bound, so the roll is 0
                // to 99. For example, weights 50, 30, 20 with a roll of 62 pass 50 and stop at 80,
                // giving degree 1.
                int randomNum = UnityEngine.Random.Range(0, 100);
                Debugger.Debug("probability  " + randomNum);
                int index = 0;
                switch (availableShipCount)
                {
                    case 1:
                        for (int i = 0; i < ConfigModel.ShipDifficultyConfigs.Count; i++)
                        {
                            index += ConfigModel.ShipDifficultyConfigs[i].Probability1;
                            if(randomNum < index)
                            {
                                _difficultyDegree = i;
                                Debugger.Debug("_difficultyDegree" +_difficultyDegree);
                                break;
                            }
                        }
                        break;
                                      
                    case 2:
                        for (int i = 0; i < ConfigModel.ShipDifficultyConfigs.Count; i++)
                        {
                            index += ConfigModel.ShipDifficultyConfigs[i].Probability2;
                            if(randomNum < index)
                            {
                                _difficultyDegree = i;
                                Debugger.Debug("_difficultyDegree" +_difficultyDegree);
                                break;
                            }
                        }
                        break;
                    case 3:
                        for (int i = 0; i < ConfigModel.ShipDifficultyConfigs.Count; i++)
                        {
                            index += ConfigModel.ShipDifficultyConfigs[i].Probability3;
                            if(randomNum < index)
                            {
                                _difficultyDegree = i;
                                Debugger.Debug("_difficultyDegree" +_difficultyDegree);
                                break;
                            }
                        }
                        break;
                    case 4:
                        for (int i = 0; i < ConfigModel.ShipDifficultyConfigs.Count; i++)
                        {
                            index += ConfigModel.ShipDifficultyConfigs[i].Probability4;
                            if(randomNum < index)
                            {
                                _difficultyDegree = i;
                                Debugger.Debug("_difficultyDegree" +_difficultyDegree);
                                break;
                            }
                        }
                        break;
                }
            }
            else
            {
                Debugger.Error("No ship Available !");
            }
        }

        private int _neededGoodsId;
        private int _neededGoodsAmount;

        /// <summary>
        /// Picks an id uniformly from the list for the rolled degree; the int overload of
        /// Random.Range never returns the list's Count.
        /// </summary>
        private void SetNeededGoodsId()
        {            
            switch (_difficultyDegree)
            {
                    case 0:
                    int index = UnityEngine.Random.Range(0, FilteredLowDegreeGoodsIds.Count);
                    _neededGoodsId = FilteredLowDegreeGoodsIds[index];
                    break;
                    case 1:
                    index = UnityEngine.Random.Range(0, FilteredMiddleDegreeGoodsIds.Count);
                    _neededGoodsId = FilteredMiddleDegreeGoodsIds[index];
                    break;
                    case 2:
                    index = UnityEngine.Random.Range(0, FilteredHighDegreeGoodsIds.Count);
                    _neededGoodsId = FilteredHighDegreeGoodsIds[index];
                    break;
            }
            Debugger.Debug("_neededGoodsId" + _neededGoodsId);
        }

        private float _percentShip;
        private float _p1,_p2;
        
        /// <summary>
        /// Converts the degree band into fractions of the goods' OrderLimit by dividing by price *
        /// limit, narrows the level's percent range to it, and rolls a fraction inside that range.
        /// The amount is OrderLimit times that fraction, truncated; for example a limit of 20 and a
        /// fraction of 0.45 give 9.
        /// </summary>
        private void SetNeededGoodsAmount()
        {
            int price = ConfigModel.GoodsConfigs[_neededGoodsId].Price;
            int orderLimit = ConfigModel.GoodsConfigs[_neededGoodsId].OrderLimit;
            _p1 = _percent1;
            _p2 = _percent1;
            switch (_difficultyDegree)
            {
                case 0:
                {
                    float lowP1 = ConfigModel.ShipDifficultyDegreeConfigs[0].Coefficient * _exp/_order / (price *orderLimit);
                    Debugger.Debug("lowP1 " + lowP1);
                    float lowP2 = ConfigModel.ShipDifficultyDegreeConfigs[1].Coefficient * _exp/_order / (price * orderLimit);
                    Debugger.Debug("lowP2 " + lowP2);
                    _p1 = (_percent1 > lowP1) ? _percent1 : lowP1;
                    _p2 = (_percent2 < lowP2) ? _percent2 : lowP2;
                }
                    break;
                case 1:
                {
                    float middleP1 = ConfigModel.ShipDifficultyDegreeConfigs[1].Coefficient * _exp/_order / (price*orderLimit); 
                    Debugger.Debug("middleP1 " + middleP1);
                    float middleP2 = ConfigModel.ShipDifficultyDegreeConfigs[2].Coefficient * _exp/_order / (price * orderLimit);
                    Debugger.Debug("middleP2 " + middleP2);
                    _p1 = (_percent1 > middleP1) ? _percent1 : middleP1;
                    _p2 = (_percent2 < middleP2) ? _percent2 : middleP2;
                }
                    break;
                case 2:
                {
                    float highP1 = ConfigModel.ShipDifficultyDegreeConfigs[2].Coefficient * _exp/_order / (price * orderLimit);
                    Debugger.Debug("highP1 " + highP1);
                    float highP2 = ConfigModel.ShipDifficultyDegreeConfigs[3].Coefficient * _exp/_order / ( price * orderLimit);
                    Debugger.Debug("highP2 " + highP2);
                    _p1 = (_percent1 > highP1)? _percent1:highP1;
                    _p2 = (_percent2 < highP2)? _percent2:highP2;

                }
                    break;
            }
            Debugger.Debug("_p1" + _p1);
            Debugger.Debug("_p2" + _p2);
            // The float overload of Random.Range includes both ends. _percentShip is kept because
            // SetTime measures where it fell inside the range.
            _percentShip = UnityEngine.Random.Range(_p1 ,_p2);
            _neededGoodsAmount = (int)(ConfigModel.GoodsConfigs[_neededGoodsId].OrderLimit * _percentShip);
            Debugger.Debug("_neededGoodsAmount" + _neededGoodsAmount);
            Debugger.Debug("_percentShip" + _percentShip);
        }

        private int _rewardId;
        private int _rewardAmount;
        private int _coinAmount;
        private int _expAmount;
        private int _rewardShippingScore;
        
        /// <summary>
        /// Picks a reward type by rolling 0 to 99 against the cumulative probability column for the
        /// difficulty. Index 0 gives a random barrier tool (plus reclaim tools from level 20),
        /// index 1 an upgrade tool, and index 2 diamonds under id -2; no hit or any other index
        /// gives no special reward.
        /// </summary>
        private void SetReward()
        {
            int rewardIndex = -1;
            int randomNum = UnityEngine.Random.Range(0, 100);
            int index = 0;
            for (int i = 0; i < ConfigModel.ShipOrderRewardConfigs.Count; i++)
            {
                switch (_difficultyDegree)
                {
                    case 0:
                        index += ConfigModel.ShipOrderRewardConfigs[i].LowProbability;
                        break;
                    case 1:
                        index += ConfigModel.ShipOrderRewardConfigs[i].MiddleProbability;
                        break;
                    case 2:
                        index += ConfigModel.ShipOrderRewardConfigs[i].HighProbability;
                        break;
                }
                if(randomNum < index)
                {
                    rewardIndex = i;
                    Debugger.Debug("rewardIndex  " + rewardIndex);
                    break;
                }
            }

            switch (rewardIndex)
            {
                case 0:// barrier tools
                {
                    var goodsIds = new List<int>();
                    foreach (var barrierToolConfig in MapChestManager.Instance.BarrierTools)
                    {
                        goodsIds.Add(barrierToolConfig.Id);
                    }

                    if(GameDataManager.MyGameData.Level >= 20)
                    {
                        foreach (var reclaimToolConfig in MapChestManager.Instance.ReclaimTools)
                        {
                            goodsIds.Add(reclaimToolConfig.Id);
                        }
                    }
                    _rewardId = goodsIds[UnityEngine.Random.Range(0,goodsIds.Count)];
                    _rewardAmount = 1;
                }
                break;
                case 1:// upgrade tools
                {
                    var goodsIds = new List<int>();
                    foreach (var upgradeToolConfig in MapChestManager.Instance.UpgradeTools)
                    {
                        goodsIds.Add(upgradeToolConfig.Id);
                    }
                    _rewardId = goodsIds[UnityEngine.Random.Range(0,goodsIds.Count)];
                    _rewardAmount = 1;
                }
                break;
                case 2:// diamond
                _rewardId = -2;
                _rewardAmount = ConfigModel.OtherConfig.ShipDiamondsRewards;
                break;
                default:
                _rewardId = 0;
                _rewardAmount = 0;
                break;
            }
            // The total is ShipRewardRatio * (price + goods exp) * amount, split into an exp share
            // of 30 to 70 percent with coins taking the rest. For example, ratio 1.5, price 10,
            // exp 4 and amount 9 give 189; a split of 0.5 gives exp 94, coins 95 and score
            // (int)18.9 = 18.
            float rewardTotal = ConfigModel.OtherConfig.ShipRewardRatio * (ConfigModel.GoodsConfigs[_neededGoodsId].Price +  ConfigModel.GoodsConfigs[_neededGoodsId].Exp )* _neededGoodsAmount;
            float random = UnityEngine.Random.Range(0.3f, 0.7f);
            _expAmount = (int)(rewardTotal * random);
            _coinAmount = (int)(rewardTotal - _expAmount);
            _rewardShippingScore = (int)(rewardTotal / 10f);
            Debugger.Debug("_rewardId  " + _rewardId);
            Debugger.Debug("RewardTotal" + rewardTotal + "   经验比例 = " + random);
        }

        private int _neededTime;

        /// <summary>
        /// Works out the order time in seconds from two parts. timeX grows with how far
        /// _percentShip sits inside the range, up to ShipTimeMax minutes. timeY estimates how long
        /// producing the goods would take. It blends the two by TimeXRate and TimeYRate and clamps
        /// the result between ShipTimeMin and ShipTimeMax minutes.
        /// </summary>
        private void SetTime()
        {
            float proportion = (_percentShip - _p1) / (_p2 - _p1);
            Debugger.Debug("proportion" + proportion);
            int timeX = (int) (proportion * (ConfigModel.OtherConfig.ShipTimeMax) * 60);
            int timeY = 0;
            // Estimated time for the whole amount: the per-item Time divided by 60, times the
            // needed amount.
            float goodsTime = ConfigModel.GoodsConfigs[_neededGoodsId].Time/60 * _neededGoodsAmount;
            if(ConfigModel.GoodsConfigs[_neededGoodsId].Type == TypeId.Crop)
            {
                // Crops are modelled in rounds of planting on the available fields. For example,
                // with no stock, 6 fields and 9 needed, the rounds are 9 / 12 + log2(6), about
                // 3.33.
                int fieldAmount = GameDataManager.MyGameData.BuildingCount[FieldID];
                int goodsInStock = GameDataManager.MyGameData.GoodsStock[_neededGoodsId];
                float round = 0;
                if(goodsInStock == 0)
                {
                    if(fieldAmount >= _neededGoodsAmount)
                    {
                        round = Mathf.Log(_neededGoodsAmount, 2);
                    }
                    else
                    {
                        round = (float)_neededGoodsAmount / (2 * fieldAmount) + Mathf.Log(fieldAmount, 2);
                    }
                }
                else
                {
                    if(goodsInStock >= _neededGoodsAmount)
                    {
                        round = 0;
                    }
                    else if(_neededGoodsAmount <= fieldAmount)
                    {
                        round = Mathf.Log(_neededGoodsAmount / (float)goodsInStock, 2);
                    }
                    else if(fieldAmount <= goodsInStock)
                    {
                        round = (float)(_neededGoodsAmount - goodsInStock) / (2 * fieldAmount);
                    }
                    else
                    {
                        round = (float)_neededGoodsAmount /(2 * fieldAmount) + Mathf.Log(fieldAmount / (float)goodsInStock, 2);
                    }
                }
                // The per-item time times the rounds is truncated before being multiplied by 60.
                timeY = (int)(goodsTime/_neededGoodsAmount * round)*60;

            }
            else if(ConfigModel.GoodsConfigs[_neededGoodsId].Type == TypeId.Product)
            {
                // For products, the first livestock whose Product matches is found, and the time
                // is divided by how many of that animal the player owns; with none owned, or no
                // matching animal, the full time is used.
                bool canPass = false;
                int animalId = 0;
                foreach (var livestockConfig in ConfigModel.LivestockConfigs)
                {
                    if(livestockConfig.Value.Product == _neededGoodsId)
                    {
                        canPass = true;
                        animalId = livestockConfig.Value.Id;
                        break;
                    }
                }
                if(canPass)
                {
                    int amount = GameDataManager.GetAnimalAmount(animalId);
                    if(amount > 0)
                    {
                        timeY = (int)(goodsTime/amount) * 60;
                    }
                    else
                    {
                        timeY = (int)(goodsTime) * 60;
                    }
                }
                else
                {
                    timeY = (int)(goodsTime) * 60;
                }
            }
            else
            {
                timeY = (int)(goodsTime) * 60;
            }           
            // timeY is capped at ShipTimeMax minutes before blending; the blend is clamped again
            // below.
            if(timeY > ConfigModel.OtherConfig.ShipTimeMax * 60)
            {
                timeY = ConfigModel.OtherConfig.ShipTimeMax * 60;
            }
            // For example, rates of 0.5 each with timeX 1200 and timeY 600 give 900 seconds, which
            // is then held between the minimum and maximum.
            float tempTime = (float)timeX * ConfigModel.OtherConfig.TimeXRate + timeY * ConfigModel.OtherConfig.TimeYRate;

            if(tempTime > ConfigModel.OtherConfig.ShipTimeMax * 60)
            {
                _neededTime = ConfigModel.OtherConfig.ShipTimeMax * 60;
            }
            else if(tempTime < ConfigModel.OtherConfig.ShipTimeMin * 60)
            {
                _neededTime = ConfigModel.OtherConfig.ShipTimeMin * 60;
            }
            else
            {
                _neededTime = (int)tempTime;
            }
            Debugger.Debug("timeX" + timeX);
            Debugger.Debug("timeY" + timeY);
            Debugger.Debug("_neededTime" + _neededTime);
        }

        /// <summary>
        /// Each step reads fields that the previous steps wrote, so this order must be kept:
        /// parameters, lists, degree, goods, amount, reward, time.
        /// </summary>
        private void SetNewOrderData()
        {
            SetOrderParameter();
            // The lists are rebuilt only when all three are empty, so a non-empty cache from an
            // earlier level is reused as it is.
            if(FilteredLowDegreeGoodsIds.Count == 0 && FilteredMiddleDegreeGoodsIds.Count == 0 && FilteredHighDegreeGoodsIds.Count == 0)
            {
                SetNeededGoodsLists();
            }
            SetDifficultyDegree();
            SetNeededGoodsId();
            SetNeededGoodsAmount();
            SetReward();
            SetTime();
        }

        /// <summary>
        /// Copies the generated order into the saved entry along with a random NPC (0 to 4) and
        /// sentence (0 to 9). NeededHours receives _neededTime, which is in seconds; the caller
        /// sets the new deadline CTime afterwards.
        /// </summary>
        private void ResetNewShipData(ShipOrderData shipData)
        {
            //have to initiate new order
            int randomNpc = UnityEngine.Random.Range(0,5);
            Debugger.Debug("randomNpc  " + randomNpc);
            int randomWord = UnityEngine.Random.Range(0,10);
            Debugger.Debug("randomWord" + randomWord);

            shipData.NpcId = randomNpc;
            shipData.NpcWoadId = randomWord;
            shipData.NeededGoodsId = _neededGoodsId;
            shipData.NeededGoodsAmount = _neededGoodsAmount;
            shipData.NeededHours = _neededTime;
            shipData.ExpAmount = _expAmount;
            shipData.CoinAmount = _coinAmount;
            shipData.SpecialRewardId = _rewardId;
            shipData.SpecialRewardAmount = _rewardAmount;
            shipData.RewardShipTradeScore = _rewardShippingScore;
        }
    }
}
