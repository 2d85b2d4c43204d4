/*
 * Runs a twelve-slot prize wheel that gives one free spin per server day and then paid diamond
 * spins. On activation it either restores the saved wheel, prizes, shuffle order and any unclaimed
 * result from GameData.RouletteData, or builds a fresh free wheel. After each claimed prize it
 * builds a new paid wheel. A spin picks the prize slot first, weighted by config for the free spin
 * and uniform for paid ones, then rotates the wheel with DOTween to an angle set by that slot's
 * shuffled position. The prize waits on a reward panel until GetReward pays it out, while Update
 * drives the idle light blink, the moving lights during a spin and the countdown to the next free
 * spin.
 */
namespace Assets.Farm.Scripts.Controller {
    using Assets.Farm.Scripts.Effects;
    using DG.Tweening;
    using JallaRio.Controllers;
    using JallaRio.Framework.Controller;
    using JallaRio.Framework.Manager;
    using JallaRio.Manager;
    using JallaRio.ServiceClient.Models;
    using Language;
    using System;
    
    using UnityEngine;
    using UnityEngine.UI;
    
    
    /// <summary>
    /// Prize data lives in three lists indexed by config slot. _reward holds an item id, -1 for
    /// coins or -2 for diamonds. _rewardAmount holds the count for the same slot.
    /// _washedRewardIndex maps each wheel position to a slot. _award is a slot index, or -1 when no
    /// result is pending. _spinTime is 0 while the next spin is the free one.
    /// </summary>
    public class RouletteSceneController : BaseSceneController {
        
        // 刷新金币花费
        private const int RefreshCoinCost = 30;
        
        // 转盘钻石花费
        private const int SpinDiamondCost = 5;
        
        // 转盘
        public Transform CirclePanel;
        
        // 转盘奖品灯光
        public Transform Light;
        
        // 转盘转动灯光
        public Transform RunTimeLights;
        
        // 转盘控制条
        public Transform SpinBar;
        
        // 奖品
        public Transform RewardMask;
        
        // 转盘花费按钮
        public Transform Cost;
        
        // 转盘倒计时文本
        public Text TimeText;
        
        // 刷新按钮
        public GameObject RefreshButton;
        
        // 灯光高亮间隔
        private float _twinkleInterval = 1f;
        
        // 不转动灯光运行时间
        private float _runAfterInterval;
        
        // 空闲
        private bool _idle;
        
        // 灯光慢速运动
        private bool _rotating;
        
        // 是否开启倒计时
        private bool _isCountDown;
        
        // 转盘转动总角度
        private float _totalAngle;
        
        // 转盘转动总时间
        private float _totalTime;
        
        // 角速度
        private float _angleSpeed;
        
        // 奖品类型
        private int _award;
        
        // 距离下次免费倒计时
        private float _countDown;
        
        // 转动累计次数
        private int _spinTime;
        
        // 转动后物品名称列表
        private System.Collections.Generic.List<int> _reward = new System.Collections.Generic.List<int>();
        
        // 转动后物品数量列表
        private System.Collections.Generic.List<int> _rewardAmount = new System.Collections.Generic.List<int>();
        
        // 洗牌后物品位置列表
        private System.Collections.Generic.List<int> _washedRewardIndex = new System.Collections.Generic.List<int>();
        
        /// <summary>
        /// True while no spin is running. It is set false when a spin starts and back to true only
        /// in GetReward or OnActivated, so it also stays false while a won prize waits to be
        /// claimed.
        /// </summary>
        public bool Idle {
            get {
                return this._idle;
            }
        }
        
        /// <summary>
        /// Chooses between free and paid mode by comparing the day of year of LoginServerTime with
        /// that of the last free claim, then restores or builds the wheel to match.
        /// </summary>
        protected override void OnActivated() {
            // When no roulette data is stored, an empty RouletteData is created so the reads below
            // have an object to work on.
            if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData == null)) {
                Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData = new RouletteData();
            }
            // Clears any pending result. It is set again below only when a saved spin was never
            // claimed.
            this._award = -1;
            this._idle = true;
            this.Cost.GetComponent<Button>().enabled = true;
            this.Cost.GetComponent<Button>().transition = Selectable.Transition.ColorTint;
            // 当天是否领取免费转盘
            if ((Assets.Farm.Scripts.Data.GameDataManager.LoginServerTime.DayOfYear != Assets.Farm.Scripts.Data.GameDataManager.GameData.LastGetFreeRouletteTime.DayOfYear)) {
                // Twelve saved ids with no plays today means a free wheel was already built on
                // this day, and its spin may still be waiting for a claim, so it is restored
                // instead of redrawn. Any other state gets a new empty RouletteData and a newly
                // drawn free wheel.
                if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Count == 12) 
                            && (Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.PlayRouletteTimesOneDay == 0)) {
                    // 转动后会历史保存奖品
                    this._spinTime = Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.PlayRouletteTimesOneDay;
                    // _spinTime is 0 here, so a restored result is still treated as the free spin
                    // when it is claimed.
                    this.SetHistoryReward();
                    // 当天转动后奖励未领取
                    if (Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.UnGetReward) {
                        // RewardIndex is the slot saved by the roll, so the reward panel reappears
                        // with the same prize.
                        this._award = Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.RewardIndex;
                        this.SetRewardUi();
                    }
                }
                else {
                    // 重新获取随机免费奖品
                    this._spinTime = 0;
                    Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData = new RouletteData();
                    this.SetFreeReward();
                }
                // Free mode shows the free label on the spin button, hides refreshing and puts the
                // localized Ready string in the timer text.
                this.Cost.FindChild("free").gameObject.SetActive(true);
                this.Cost.FindChild("cost").gameObject.SetActive(false);
                this.RefreshButton.SetActive(false);
                this.TimeText.GetComponent<LanguageText>().SetText("UI", "Ready", string.Empty);
            }
            else {
                // 当天转动过
                this._spinTime = Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.PlayRouletteTimesOneDay;
                this.SetHistoryReward();
                // 当天转动后奖励未领取
                if (Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.UnGetReward) {
                    this._award = Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.RewardIndex;
                    this.SetRewardUi();
                }
                this.Cost.FindChild("free").gameObject.SetActive(false);
                this.Cost.FindChild("cost").gameObject.SetActive(true);
                this.RefreshButton.SetActive(true);
                // The free spin was already used today, so the countdown runs to 23:59:59 of the
                // claim's date, measured from LoginServerTime. For example, a login at 21:30:00
                // gives 8999 seconds.
                DateTime serverTime = Assets.Farm.Scripts.Data.GameDataManager.GameData.LastGetFreeRouletteTime;
                DateTime midnight = new System.DateTime(serverTime.Year, serverTime.Month, serverTime.Day, 23, 59, 59);
                this._countDown = ((float)(midnight - Assets.Farm.Scripts.Data.GameDataManager.LoginServerTime).TotalSeconds);
                // Only a positive remainder starts the countdown that Update uses to switch back
                // to free mode.
                if ((this._countDown > 0)) {
                    this._isCountDown = true;
                }
            }
            // Spin's rotation target is absolute, so the landing angle does not depend on this
            // starting value. Resetting it keeps the displayed wheel consistent with position 0 at
            // the top of the layout.
            this.CirclePanel.localEulerAngles = Vector3.zero;
            this.RunTimeLights.localEulerAngles = new Vector3(0f, 0f, 30f);
            base.OnActivated();
        }
        
        /// <summary>
        /// Rebuilds the in-memory prize lists from the saved Ids and Amounts and shows them. It
        /// does nothing unless exactly 12 ids are saved, and Amounts must hold an entry for every
        /// id.
        /// </summary>
        private void SetHistoryReward() {
            if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Count != 12)) {
                return;
            }
            if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.WashedIndex == null)) {
                Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.WashedIndex = new System.Collections.Generic.List<int>();
            }
            // A missing or wrong-sized saved shuffle falls back to the identity order 0 to 11, so
            // wheel position i shows slot i.
            if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.WashedIndex.Count != 12)) {
                Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.WashedIndex.Clear();
                for (int index = 0; (index < 12); index++) {
                    Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.WashedIndex.Add(index);
                }
            }
            this._reward.Clear();
            this._rewardAmount.Clear();
            // Ids of -1 and above are kept as they are. Every value below -1 is read as diamonds
            // and stored as -2.
            for (int i = 0; (i < Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Count); i++) {
                int goodsId = Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids[i];
                // 索引大于-1是物品Id
                if ((goodsId > -1)) {
                    this._reward.Add(goodsId);
                }
                    // 索引等于-1是金币
                else if ((goodsId == -1)) {
                    this._reward.Add(-1);
                }
                else {
                    this._reward.Add(-2);
                }
                this._rewardAmount.Add(Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Amounts[i]);
            }
            // The controller now works on the same list object as the save. A later WashCard
            // clears and refills that saved order in place before assigning it back.
            this._washedRewardIndex = Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.WashedIndex;
            this.SetUi();
        }
        
        /// <summary>
        /// Builds a new free wheel from RouletteConfigs, writing each slot to both the controller
        /// lists and the save. It returns early and leaves the previous lists unless the config has
        /// exactly one entry per child of CirclePanel.
        /// </summary>
        private void SetFreeReward() {
            if ((Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs.Count != this.CirclePanel.childCount)) {
                return;
            }
            if ((this._reward.Count > 0)) {
                this._reward.Clear();
            }
            if ((this._rewardAmount.Count > 0)) {
                this._rewardAmount.Clear();
            }
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Clear();
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Amounts.Clear();
            // Draws 3 raw goods, 3 products and 2 tools. Each matching config slot takes the next
            // id from its list, so the config must not have more slots of a type than ids drawn
            // for it.
            System.Collections.Generic.List<int> randomRawGoodsList = Assets.Farm.Scripts.Manager.MapChestManager.Instance.GetRandomRawGoods(3);
            System.Collections.Generic.List<int> randomProductGoodsList = Assets.Farm.Scripts.Manager.MapChestManager.Instance.GetRandomProductGoods(3);
            System.Collections.Generic.List<int> randomToolGoodsIdList = Assets.Farm.Scripts.Manager.MapChestManager.Instance.GetRandomToolGoodsWithoutUpgrade(2);
            for (int i = 0; (i < Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs.Count); i++) {
                switch (Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[i].TypeId) {
                    // 原材料
                    case TypeId.Barry:
                        this._reward.Add(randomRawGoodsList[0]);
                        Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(randomRawGoodsList[0]);
                        randomRawGoodsList.RemoveAt(0);
                        break;
                    // 加工品
                    case TypeId.Product:
                        this._reward.Add(randomProductGoodsList[0]);
                        Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(randomProductGoodsList[0]);
                        randomProductGoodsList.RemoveAt(0);
                        break;
                    // 中古工具
                    case TypeId.ReclaimTool:
                        this._reward.Add(randomToolGoodsIdList[0]);
                        Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(randomToolGoodsIdList[0]);
                        randomToolGoodsIdList.RemoveAt(0);
                        break;
                    // 金币
                    case TypeId.Coin:
                        this._reward.Add(-1);
                        Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(-1);
                        break;
                    // 钻石
                    case TypeId.Diamond:
                        this._reward.Add(-2);
                        Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(-2);
                        break;
                }
                // The amount comes from the config slot for every type, including coins and
                // diamonds.
                this._rewardAmount.Add(Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[i].Amount);
                Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Amounts.Add(Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[i].Amount);
            }
            // Shuffling must follow the fill so that WashCard sees 12 entries. SetUi then paints
            // positions in the new order.
            this.WashCard();
            this.SetUi();
        }
        
        /// <summary>
        /// Picks the free prize slot by weight. A roll of 0 to 99 is compared with the running sum
        /// of Probability over slots 0 to i, and the first slot whose sum exceeds the roll wins.
        /// With weights 10, 20 and 30 and a roll of 25, the sums are 10 and then 30, so slot 1 is
        /// chosen. If no sum exceeds the roll, _award keeps its previous value.
        /// </summary>
        private void RandomFreeReward() {
            // 随机正整数
            int probability = UnityEngine.Random.Range(0, 100);
            UUNI.Utilities.Debugger.Debug(("probability" + probability));
            for (int i = 0; (i < Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs.Count); i++) {
                float randomProbability = 0;
                // The prefix sum is recomputed from slot 0 on each pass. With 12 slots that adds
                // up to at most 78 additions.
                for (int index = 0; (index < (i + 1)); index++) {
                    randomProbability = (randomProbability + Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[index].Probability);
                }
                if ((probability < randomProbability)) {
                    this._award = i;
                    // Saved immediately so the result survives reopening the screen before the
                    // reward is claimed.
                    Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.RewardIndex = i;
                    UUNI.Utilities.Debugger.Debug(("_award " + this._award));
                    UUNI.Utilities.Debugger.Debug(("goodsId" + this._reward[this._award]));
                    break;
                }
            }
        }
        
        /// <summary>
        /// Builds a paid wheel that mixes random products and tools with copies of one tool needed
        /// for a storage upgrade. isRefresh chooses how the copy count is set: a fresh roll after a
        /// claim, or a step of one from the previous count when the wheel is refreshed for coins.
        /// </summary>
        private void SetPayReward(bool isRefresh) {
            if ((Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs.Count != this.CirclePanel.childCount)) {
                return;
            }
            this._reward.Clear();
            this._rewardAmount.Clear();
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Clear();
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Amounts.Clear();
            // 储存数
            float siloRatio = ((float)(Assets.Farm.Scripts.Data.GameDataManager.GameData.SiloUsed) 
                        / ((float)(Assets.Farm.Scripts.ValuesManager.GetCapacity(true)))); // silo
            // Compares the fill ratios of silo and barn. The fuller one is the first candidate:
            // config id 31 for the silo and 32 for the barn, and a tie picks the barn.
            float storageRatio = ((float)(Assets.Farm.Scripts.Data.GameDataManager.GameData.BarnUsed) 
                        / ((float)(Assets.Farm.Scripts.ValuesManager.GetCapacity(false)))); // barn
            int storageConfigId = ((siloRatio > storageRatio) ? 31 : 32);
            // 可以解锁的
            if ((storageConfigId == 31)) {
                int NeedNum = (Assets.Farm.Scripts.Data.GameDataManager.GameData.SiloLevel + 1);
                // isEnough turns true as soon as one listed upgrade item is stocked below the next
                // level's requirement of level + 1. For a silo at level 3 the requirement is 4, so
                // a stock of 2 of any listed item sets it.
                bool isEnough = false;
                for (int serial = 0; (serial 
                            < Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId].Count); serial++) {
                    if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.GoodsStock[Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId][serial]] < NeedNum)) {
                        isEnough = true;
                        break;
                    }
                }
                // If every listed item already meets the requirement, the other storage is used
                // instead, without checking it.
                if (!isEnough) {
                    storageConfigId = 32;
                }
            }
            else {
                int NeedNum = (Assets.Farm.Scripts.Data.GameDataManager.GameData.BarnLevel + 1);
                bool isEnough = false;
                for (int serial = 0; (serial 
                            < Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId].Count); serial++) {
                    if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.GoodsStock[Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId][serial]] < NeedNum)) {
                        isEnough = true;
                        break;
                    }
                }
                if (!isEnough) {
                    storageConfigId = 31;
                }
            }
            // Finds the listed upgrade item with the lowest stock. Ties keep the earlier entry
            // because the comparison is strict, so stocks of 5, 2 and 2 pick the second item.
            int neededToolsMinCount = 0;
            int neededToolId = 0;
            for (int serial = 0; (serial < Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId].Count); serial++) {
                if ((serial == 0)) {
                    neededToolId = Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId][serial];
                    neededToolsMinCount = Assets.Farm.Scripts.Data.GameDataManager.GameData.GoodsStock[neededToolId];
                }
                else if ((neededToolsMinCount > Assets.Farm.Scripts.Data.GameDataManager.GameData.GoodsStock[Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId][serial]])) {
                    neededToolId = Assets.Farm.Scripts.Config.ConfigModel.StorageUpgrade[storageConfigId][serial];
                    neededToolsMinCount = Assets.Farm.Scripts.Data.GameDataManager.GameData.GoodsStock[neededToolId];
                }
            }
            int neededToolAmount = 0;
            // After a claim the copy count is drawn: 1 or 2 with 45% each, and 3 or 4 with 5%
            // each.
            if (!isRefresh) {
                int addOrSubstract = UnityEngine.Random.Range(0, 100);
                if ((addOrSubstract < 45)) {
                    neededToolAmount = 1;
                }
                else if ((addOrSubstract < 90)) {
                    neededToolAmount = 2;
                }
                else if ((addOrSubstract < 95)) {
                    neededToolAmount = 3;
                }
                else {
                    neededToolAmount = 4;
                }
            }
            else {
                // Random.Range with integer arguments excludes the upper bound, so this yields 1
                // to 4.
                if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.LastNeededToolAmount == 0)) {
                    neededToolAmount = UnityEngine.Random.Range(1, 5);
                }
                else {
                    // Otherwise the count moves one step from the last value. Rolls of 50 to 99
                    // add one, rolls of 0 to 49 subtract one, and the result is held within 1 to
                    // 4.
                    int addOrSubstract = UnityEngine.Random.Range(0, 100);
                    UUNI.Utilities.Debugger.Debug(("addOrSubstract" + addOrSubstract));
                    if ((addOrSubstract > 49)) {
                        if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.LastNeededToolAmount < 4)) {
                            neededToolAmount = (Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.LastNeededToolAmount + 1);
                        }
                        else {
                            neededToolAmount = 4;
                        }
                    }
                    else if ((Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.LastNeededToolAmount > 1)) {
                        neededToolAmount = (Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.LastNeededToolAmount - 1);
                    }
                    else {
                        neededToolAmount = 1;
                    }
                }
            }
            // Stored so the next refresh can step from it.
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.LastNeededToolAmount = neededToolAmount;
            // 转盘中工具的最大数量
            int toolsMaxCount = UnityEngine.Random.Range(2, 5);
            System.Collections.Generic.List<int> toolsIdList = new System.Collections.Generic.List<int>();
            // toolsMaxCount is 2 to 4, and only the part above the needed copies is filled with
            // random tools. Needed 2 and a maximum of 4 gives 2 random tools plus 2 copies. Needed
            // 4 and a maximum of 2 gives just the 4 copies.
            if ((toolsMaxCount > neededToolAmount)) {
                toolsIdList = Assets.Farm.Scripts.Manager.MapChestManager.Instance.GetRandomToolGoodsWithoutUpgrade((toolsMaxCount 
                                - neededToolAmount));
            }
            for (int index = 0; (index < neededToolAmount); index++) {
                toolsIdList.Add(neededToolId);
            }
            // Products fill the rest of eight item slots, so with 4 tools, 4 products are
            // requested.
            System.Collections.Generic.List<int> productIdList = Assets.Farm.Scripts.Manager.MapChestManager.Instance.GetRandomProductGoods((8 - toolsIdList.Count));
            UUNI.Utilities.Debugger.Debug(("toolsIdList.Count   " + toolsIdList.Count));
            // Slots are filled by PayTypeId. Item slots take products first and then tools in list
            // order, so tool prizes occupy the later item slots before shuffling.
            for (int i = 0; (i < Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs.Count); i++) {
                switch (Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[i].PayTypeId) {
                    // item
                    case TypeId.Default:
                        if ((productIdList.Count > 0)) {
                            this._reward.Add(productIdList[0]);
                            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(productIdList[0]);
                            productIdList.RemoveAt(0);
                        }
                        else if ((toolsIdList.Count > 0)) {
                            this._reward.Add(toolsIdList[0]);
                            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(toolsIdList[0]);
                            toolsIdList.RemoveAt(0);
                        }
                        break;
                    // 金币
                    case TypeId.Coin:
                        this._reward.Add(-1);
                        Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(-1);
                        break;
                    // 钻石
                    case TypeId.Diamond:
                        this._reward.Add(-2);
                        Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Ids.Add(-2);
                        break;
                }
                this._rewardAmount.Add(Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[i].Amount);
                Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.Amounts.Add(Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[i].Amount);
            }
            this.WashCard();
            this.SetUi();
        }
        
        /// <summary>
        /// Paid spins ignore config weights. An integer roll of 0 to 359 divided by 30 gives each
        /// of the 12 slots the same chance, so a roll of 95 selects slot 3.
        /// </summary>
        private void RandomPayReward() {
            // 随机正整数
            int probability = UnityEngine.Random.Range(0, 360);
            UUNI.Utilities.Debugger.Debug(("probability" + probability));
            this._award = (probability / 30);
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.RewardIndex = this._award;
            UUNI.Utilities.Debugger.Debug(("_award" + this._award));
        }
        
        /// <summary>
        /// Shuffles the 12 slot indices by repeatedly removing a random entry from a list of the
        /// remaining ones. The result is a permutation in which _washedRewardIndex[i] is the slot
        /// shown at wheel position i. It returns without change unless both prize lists have 12
        /// entries.
        /// </summary>
        private void WashCard() {
            if (((this._reward.Count != 12) 
                        || (this._rewardAmount.Count != 12))) {
                return;
            }
            // This may be the saved WashedIndex list itself, which is refilled here and then
            // stored again.
            this._washedRewardIndex.Clear();
            System.Collections.Generic.List<int> washTempIndex = new System.Collections.Generic.List<int>();
            for (int index = 0; (index < 12); index++) {
                washTempIndex.Add(index);
            }
            for (int i = washTempIndex.Count; (i > 0); i--) {
                int randomIndex = UnityEngine.Random.Range(0, washTempIndex.Count);
                this._washedRewardIndex.Add(washTempIndex[randomIndex]);
                washTempIndex.RemoveAt(randomIndex);
            }
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.WashedIndex = this._washedRewardIndex;
        }
        
        /// <summary>
        /// Paints each wheel child in order, so child i must be wheel position i. Icons come from
        /// PrefabManager.AbInstantiate by bundle, asset name and path. The shown count is read from
        /// the config Amount of the slot rather than from _rewardAmount. It does nothing if the
        /// shuffle and prize lists differ in length.
        /// </summary>
        private void SetUi() {
            if ((this._washedRewardIndex.Count != this._reward.Count)) {
                return;
            }
            for (int i = 0; (i < this._washedRewardIndex.Count); i++) {
                // 物品Id
                if ((this._reward[this._washedRewardIndex[i]] > -1)) {
                    this.CirclePanel.GetChild(i).FindChild("jiangpin").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", ("goods_" 
                                    + this._reward[this._washedRewardIndex[i]]), ("Icons/GoodsIcon/goods_" 
                                    + this._reward[this._washedRewardIndex[i]]));
                }
                else if ((this._reward[this._washedRewardIndex[i]] == -1)) {
                    this.CirclePanel.GetChild(i).FindChild("jiangpin").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coins", "Icons/GeneralIcon/Coins");
                }
                else {
                    this.CirclePanel.GetChild(i).FindChild("jiangpin").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                }
                this.CirclePanel.GetChild(i).FindChild("shuliang").GetComponent<Text>().text = ("X" 
                            + Assets.Farm.Scripts.Config.ConfigModel.RouletteConfigs[this._washedRewardIndex[i]].Amount);
            }
        }
        
        /// <summary>
        /// Shows the pending prize _award on the reward panel. _award must be a valid slot, which
        /// holds after a roll or a restored RewardIndex.
        /// </summary>
        private void SetRewardUi() {
            this.RewardMask.gameObject.SetActive(true);
            // 物品Id
            if ((this._reward[this._award] > -1)) {
                this.RewardMask.FindChild("Icon").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", ("goods_" 
                                + this._reward[this._award]), ("Icons/GoodsIcon/goods_" 
                                + this._reward[this._award]));
            }
            else if ((this._reward[this._award] == -1)) {
                this.RewardMask.FindChild("Icon").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coins", "Icons/GeneralIcon/Coins");
            }
            else {
                this.RewardMask.FindChild("Icon").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
            }
            this.RewardMask.FindChild("Amount").GetComponent<Text>().text = this._rewardAmount[this._award].ToString();
        }
        
        /// <summary>
        /// 刷新转盘奖品
        /// </summary>
        public void RefreshPayReward() {
            // 正在转动
            if ((!this._idle)) {
                return;
            }
            // Charges 30 coins. Only on success are the refresh count and coin total increased and
            // the wheel redrawn with the stepped tool count. Both counters are later reported to
            // analytics and tracking.
            if (Assets.Farm.Scripts.Data.GameDataManager.Consume(CurrencyType.Money, RefreshCoinCost, ExchangeType.RefreshRoulette, 0)) {
                Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinRefreshCount++;
                Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinCost = (Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinCost + RefreshCoinCost);
                CollectionUIAnimationController.PlayConsumeGoodsAnimation(this.RefreshButton.transform, new Vector3(0, 80, 0), Vector3.zero, -1, RefreshCoinCost);
                this.SetPayReward(true);
            }
        }
        
        /// <summary>
        /// 中心转动棒转动，点击会部分位移
        /// </summary>
        public void OnMidStarClick() {
            // 没转动时
            if ((!this._idle)) {
                return;
            }
            // Simulates a full pull. The bar drops 145 units in 0.25 s and then spins as if
            // dragged 90 percent, the fastest bracket of 4 rounds at time scale 0.7. Meanwhile the
            // bar springs back to 97 and its fill returns to full.
            this.SpinBar.DOLocalMoveY(-145f, 0.25f).OnComplete(() => {
                this.OnDragJoystickEnd(0.9f);
            });
            this.SpinBar.DOLocalMoveY(97f, 0.25f).SetDelay(0.25f);
            this.SpinBar.GetComponent<Image>().DOFillAmount(0.65f, 0.25f);
            this.SpinBar.GetComponent<Image>().DOFillAmount(1f, 0.25f).SetDelay(0.25f);
        }
        
        /// <summary>
        /// 增加钻石
        /// </summary>
        public void OnIapButtonClick() {
            // Delegates to the play scene's diamond purchase flow.
            PlaySceneController.Instance.OnBtnAddDiamondClick();
        }
        
        /// <summary>
        /// 滑动转盘手柄后的动画及消息
        /// </summary>
        public void OnDragJoystickEnd(float proportion) {
            // 没有转动的比例
            if ((proportion < 0.1f) || (!this._idle)) {
                // Pulls under 10 percent are ignored, as are pulls during a spin or before a
                // claim.
                return;
            }
            // 有付费次数
            if ((this._spinTime > 0)) {
                // 付费转盘
                this.RandomPayReward();
            }
            else {
                // 免费转盘
                this.RandomFreeReward();
            }
            // A free roll that matched no slot leaves _award at -1, and nothing happens.
            if ((this._award == -1)) {
                return;
            }
            // 关闭跳动动画
            this.Cost.GetComponent<UISimpleJumpEffects>().enabled = false;
            int spinDiamondCost = 0;
            if ((this._spinTime > 0)) {
                // Diamonds are charged only for paid spins, after the slot was rolled. If the
                // charge fails, the method returns before any animation starts.
                if (Assets.Farm.Scripts.Data.GameDataManager.Consume(CurrencyType.Diamond, SpinDiamondCost, ExchangeType.RouletteCost, 0)) {
                    spinDiamondCost = SpinDiamondCost;
                    CollectionUIAnimationController.PlayConsumeDiamondsAnimation(this.Cost, new Vector3(0, 80, 0), Vector3.zero, SpinDiamondCost);
                }
                else {
                    return;
                }
            }
            // From here the screen is locked, because refresh, close and new spins all check
            // _idle.
            this._idle = false;
            // 关闭奖品按钮
            this.Cost.GetComponent<Button>().enabled = false;
            // 灯光复位
            this.Light.localEulerAngles = Vector3.zero;
            this.RunTimeLights.gameObject.SetActive(true);
            int round = 0;
            float speed = 0;
            // 拖动指针小于30%，速度慢
            if ((proportion < 0.3f)) {
                // Pull strength sets the spin: below 30 percent gives 2 rounds at time scale 0.9,
                // below 60 percent gives 3 rounds at 0.8, and otherwise 4 rounds at 0.7. Weaker
                // pulls turn fewer times and more slowly, about 200 degrees per second at 0.9
                // against about 257 at 0.7.
                round = 2;
                speed = 0.9f;
            }
                // 拖动指针小于60%，速度中
            else if ((proportion < 0.6f)) {
                round = 3;
                speed = 0.8f;
            }
            else {
                round = 4;
                speed = 0.7f;
            }
            // Analytics encodes goods as type 2 with the item id. Currency is type 100, with id 1
            // for coins or 2 for diamonds.
            RewardItem award = new RewardItem();
            if ((this._reward[this._award] > -1)) {
                award.Type = 2;
                award.Id = this._reward[this._award];
                award.Amount = this._rewardAmount[this._award];
            }
            else if ((this._reward[this._award] == -1)) {
                award.Type = 100;
                award.Id = 1;
                award.Amount = this._rewardAmount[this._award];
            }
            else {
                award.Type = 100;
                award.Id = 2;
                award.Amount = this._rewardAmount[this._award];
            }
            // Reports the diamonds charged (0 for the free spin) together with the refresh count
            // and coins spent since the last claim.
            AnalyticsManager.LotteryEvent(spinDiamondCost, Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinRefreshCount, Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinCost, award);
            this.Spin(round, speed);
        }
        
        /// <summary>
        /// 转动开始
        /// </summary>
        private void Spin(int round, float timeScale = 1f) {
            // 免费转盘未领取
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.UnGetReward = true;
            // Marks the result as unclaimed in the save first, so a later activation restores the
            // reward panel. It then finds the wheel position that shows the chosen slot.
            int index = this._washedRewardIndex.FindIndex((int c) => {
                return (c == this._award);
            });
            UUNI.Utilities.Debugger.Debug(("index" + index));
            // Each of the 12 positions spans 30 degrees, taken from the constant equal to 30. A
            // random offset of 5 to 25 degrees keeps the stop inside the slot, so position 3 with
            // an offset of 15 gives 105 degrees.
            int baseAngle = ((RefreshCoinCost * index) 
                        + UnityEngine.Random.Range(5, 26));
            // Allows two seconds per revolution, scaled by timeScale. For example, 4 rounds plus
            // 105 degrees at 0.7 gives (4 + 0.2917) * 2 * 0.7, about 6.01 s.
            this._totalTime = (timeScale 
                        * ((round + (((float)(baseAngle)) / 360)) * 2));
            UUNI.Utilities.Debugger.Debug(("round count " 
                            + (round + (((float)(baseAngle)) / 360))));
            UUNI.Utilities.Debugger.Debug(("totalTime " + this._totalTime));
            // _totalAngle adds the current angle, mapped into -180 to 180, to the rotation
            // distance. It only feeds the light speed in Update, because the tween itself uses an
            // absolute target.
            if ((this.CirclePanel.localEulerAngles.z > 180)) {
                this._totalAngle = (((baseAngle + (round * 360)) + this.CirclePanel.localEulerAngles.z) - 360);
            }
            else {
                this._totalAngle = ((baseAngle + (round * 360)) + this.CirclePanel.localEulerAngles.z);
            }
            // _angleSpeed is degrees per frame at 30 frames per second and is only logged here.
            this._angleSpeed = ((this._totalAngle / this._totalTime) / 30);
            UUNI.Utilities.Debugger.Debug(("角速度 " + this._angleSpeed));
            this._rotating = true;
            // RotateMode.FastBeyond360 lets the tween turn through all the full rounds to the
            // negative, clockwise target. On completion the moving lights stop and the prize panel
            // appears, while _idle stays false until GetReward.
            this.CirclePanel.DOLocalRotate(new Vector3(0, 0, -(baseAngle + (round * 360))), this._totalTime, RotateMode.FastBeyond360).OnComplete(() => {
                this._rotating = false;
                this.RunTimeLights.gameObject.SetActive(false);
                this.SetRewardUi();
            });
        }
        
        /// <summary>
        /// Pays out the pending prize and then prepares the next paid spin. Goods go through
        /// ChangeInventory. Coins and diamonds go through Income, using the fly-in animation's
        /// duration as the delay.
        /// </summary>
        public void GetReward() {
            this.RewardMask.gameObject.SetActive(false);
            // 物品Id
            if ((this._reward[this._award] > -1)) {
                Assets.Farm.Scripts.Data.GameDataManager.ChangeInventory(this._reward[this._award], this._rewardAmount[this._award], true, true);
                CollectionUIAnimationController.PlayAddGoodsAnimationOnPopPage(this.Cost.parent, Vector3.zero, new Vector3(0, 80, 0), this._reward[this._award], this._rewardAmount[this._award]);
            }
            else if ((this._reward[this._award] == -1)) {
                float delay = CollectionUIAnimationController.PlayAddCoinsAnimationOnPopPage(this.Cost.parent, Vector3.zero, new Vector3(0, 80, 0), this._rewardAmount[this._award]);
                Assets.Farm.Scripts.Data.GameDataManager.Income(CurrencyType.Money, this._rewardAmount[this._award], IncomeReason.Roulette, null, delay);
            }
            else {
                float delay = CollectionUIAnimationController.PlayAddDiamondAnimationOnPopPage(this.Cost.parent, Vector3.zero, new Vector3(0, 80, 0), this._rewardAmount[this._award]);
                Assets.Farm.Scripts.Data.GameDataManager.Income(CurrencyType.Diamond, this._rewardAmount[this._award], IncomeReason.Roulette, null, delay);
            }
            // 免费转盘
            if ((this._spinTime == 0)) {
                // Claiming the free spin records LoginServerTime as the claim time. It then
                // switches to paid mode with the same countdown that OnActivated computes.
                Assets.Farm.Scripts.Data.GameDataManager.GameData.LastGetFreeRouletteTime = Assets.Farm.Scripts.Data.GameDataManager.LoginServerTime;
                this.Cost.FindChild("free").gameObject.SetActive(false);
                this.Cost.FindChild("cost").gameObject.SetActive(true);
                this.RefreshButton.SetActive(true);
                DateTime serverTime = Assets.Farm.Scripts.Data.GameDataManager.GameData.LastGetFreeRouletteTime;
                DateTime midnight = new System.DateTime(serverTime.Year, serverTime.Month, serverTime.Day, 23, 59, 59);
                this._countDown = ((float)(midnight - Assets.Farm.Scripts.Data.GameDataManager.LoginServerTime).TotalSeconds);
                if ((this._countDown > 0)) {
                    this._isCountDown = true;
                }
                // The play scene UI is refreshed through its static callback when one is set.
                if ((PlaySceneController.RefreshPlaySceneUi != null)) {
                    PlaySceneController.RefreshPlaySceneUi();
                }
            }
            // Tracking reads _spinTime before the increment, so a value of 0 marks the free spin.
            TrackingManager.Init.RouletteTrack(this._spinTime, this._reward[this._award], Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinRefreshCount);
            this._award = -1;
            this._idle = true;
            this.Cost.GetComponent<Button>().enabled = true;
            this.Cost.GetComponent<Button>().transition = Selectable.Transition.ColorTint;
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.UnGetReward = false;
            // Every claim advances both the session counter and the saved daily count. The nonzero
            // daily count stops OnActivated from restoring this wheel as a free one.
            this._spinTime++;
            // Refresh counters restart with each claimed spin, so analytics counts only the
            // refreshes made before the next spin.
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinRefreshCount = 0;
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.CoinCost = 0;
            Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.PlayRouletteTimesOneDay++;
            this.Cost.GetComponent<UISimpleJumpEffects>().enabled = true;
            // A new paid wheel is drawn right away with a fresh tool-copy roll.
            this.SetPayReward(false);
        }
        
        /// <summary>
        /// 关闭
        /// </summary>
        public void OnCloseClick() {
            // Closing is blocked during a spin and while a prize waits to be claimed, because
            // _idle is false in both cases.
            if ((!this._idle)) {
                return;
            }
            AudioManager.ButtonClick();
            this.Close(false);
        }
        
        /// <summary>
        /// Runs three independent timers each frame: the light blink while idle, the stepping
        /// lights while the wheel turns, and the countdown to the next free spin.
        /// </summary>
        private void Update() {
            if (this._idle) {
                if ((this._twinkleInterval > 0f)) {
                    this._twinkleInterval = (this._twinkleInterval - Time.deltaTime);
                }
                else {
                    // After an initial 1 second, the light toggles between 0 and 10 degrees every
                    // 0.5 s of scaled time.
                    this._twinkleInterval = 0.5f;
                    if ((this.Light.localEulerAngles.z > 5f)) {
                        this.Light.localEulerAngles = Vector3.zero;
                    }
                    else {
                        this.Light.localEulerAngles = new Vector3(0f, 0f, 10f);
                    }
                }
            }
            if (this._rotating) {
                if ((this._runAfterInterval > 0f)) {
                    this._runAfterInterval = (this._runAfterInterval - Time.unscaledDeltaTime);
                }
                else {
                    // The lights step 20 degrees backwards per interval. The interval is 20
                    // divided by the spin's degrees per 30 fps frame, times this frame's delta, so
                    // faster spins step more often. With 1545 degrees over 6.01 s (about 8.57 per
                    // frame) and a 1/60 s frame, the wait is about 0.039 s.
                    this._runAfterInterval = ((20f 
                                / (this._totalAngle / this._totalTime / 30f)) 
                                * Time.unscaledDeltaTime);
                    float nowAngle = this.RunTimeLights.localEulerAngles.z;
                    nowAngle = (nowAngle - 20f);
                    this.RunTimeLights.localEulerAngles = new Vector3(0f, 0f, nowAngle);
                }
            }
            // The countdown uses unscaled time, so it keeps pace with real seconds even when
            // Time.timeScale changes.
            if (this._isCountDown) {
                if ((this._countDown > 0)) {
                    this.TimeText.text = Assets.Farm.Scripts.Helper.TimeFormatter.FormatLongTimeWithoutUnit(this._countDown);
                    this._countDown = (this._countDown - Time.unscaledDeltaTime);
                }
                else if (this._idle && !Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData.UnGetReward) {
                    // At zero, the switch back to free mode waits until the wheel is idle and no
                    // prize is pending. It then mirrors the new-day branch of OnActivated, also
                    // resetting the wheel angle and refreshing the play scene.
                    this._isCountDown = false;
                    this._spinTime = 0;
                    // The fresh RouletteData drops the saved ids, shuffle, counters and last tool
                    // count. LastGetFreeRouletteTime lives on GameData and is kept.
                    Assets.Farm.Scripts.Data.GameDataManager.GameData.RouletteData = new RouletteData();
                    this.SetFreeReward();
                    this.Cost.FindChild("free").gameObject.SetActive(true);
                    this.Cost.FindChild("cost").gameObject.SetActive(false);
                    this.RefreshButton.SetActive(false);
                    this.TimeText.GetComponent<LanguageText>().SetText("UI", "Ready", string.Empty);
                    this.CirclePanel.localEulerAngles = Vector3.zero;
                    this.RunTimeLights.localEulerAngles = new Vector3(0f, 0f, 30f);
                    if ((PlaySceneController.RefreshPlaySceneUi != null)) {
                        PlaySceneController.RefreshPlaySceneUi();
                    }
                }
            }
        }
    }
}
