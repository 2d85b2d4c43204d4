/*
 * Shows one storage building's stored goods and its upgrade cost, switching between a silo mode
 * and a barn mode by stock id, and performs the upgrade. Show picks the mode, has ShowUpgrade fill
 * the table of required goods, then updates the fill bar and a pooled list of goods views.
 * TryUpgrade compares stock with that table. A shortfall opens a purchase popup whose confirmation
 * reruns TryUpgrade. Otherwise it spends the goods, raises the level, redraws and plays an effect.
 */
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using System.Collections.Generic;
using System.Linq;
using System;
using Assets.Farm.Scripts.Config;
using JallaRio.Framework.Controller;
using JallaRio.Manager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Language;

namespace JallaRio.Controllers
{
    public class StorageSceneController : BaseSceneController
    {
        public Transform ScollViewContent;
        public GoodsItem GoodsItemPrefab;

        public Transform UpgradeContent;
        public Text Capacity;
        public Text CapacityNextLevel;
        public Text TitleBg, TitleFront;
        public Image Bar;
        public Text CapacityText;

        public GameObject BarnIcon, WarehouseIcon;

        public GameObject UpgradeEffectUI;

        #region SceneController

        /// <summary>
        /// Pool of goods views reused across Show calls; views beyond the current goods count are
        /// deactivated, not destroyed.
        /// </summary>
        private readonly List<GoodsItem> _goodsList = new List<GoodsItem>();

        /// <summary>
        /// Goods id to quantity required for the next level; each material needs the next level
        /// number, e.g. at level 3 every material needs 4.
        /// </summary>
        private readonly Dictionary<int, int> _material = new Dictionary<int, int>();
        /// <summary>
        /// True when the shown stock id is 31; selects the level, capacity, icon and title used
        /// throughout.
        /// </summary>
        private bool _silo;
        /// <summary>
        /// Global.StockId must be set before the scene is activated.
        /// </summary>
        protected override void OnActivated()
        {
            Show(Global.StockId);
            base.OnActivated();
        }
        #endregion SceneController

        #region UIEvent

        public void OnUpgradeClick()
        {
            AudioManager.ButtonClick();
            TryUpgrade();
        }

        public void OnCloseClick()
        {
            PlaySceneController.UiMoveBackEffect();
            Close();
        }

        #endregion UIEvent

        #region Method

        void ShowUpgrade(int stockId)
        {
            // Cleared first because Add throws on keys left over from the previous call.
            _material.Clear();
            Global.StockId = stockId;
            int nextLevel;
            if (_silo)
            {
                BarnIcon.SetActive(true);
                WarehouseIcon.SetActive(false);
                TitleBg.text = LanguageService.GetFromFile("UI", "Silo", "Silo");
                TitleFront.text = LanguageService.GetFromFile("UI", "Silo", "Silo");
                nextLevel = GameDataManager.GameData.SiloLevel + 1;
                Capacity.text = ValuesManager.GetCapacity(true).ToString();
                // The next-level capacity is shown as the current capacity plus 25.
                CapacityNextLevel.text = (ValuesManager.GetCapacity(true) + 25).ToString();
            }
            else
            {
                BarnIcon.SetActive(false);
                WarehouseIcon.SetActive(true);
                TitleBg.text = LanguageService.GetFromFile("UI", "Barn", "Barn");
                TitleFront.text = LanguageService.GetFromFile("UI", "Barn", "Barn");
                nextLevel = GameDataManager.GameData.BarnLevel + 1;
                Capacity.text = ValuesManager.GetCapacity(false).ToString();
                CapacityNextLevel.text = (ValuesManager.GetCapacity(false) + 25).ToString();
            }

            // set material
            for (int i = 0; i < ConfigModel.StorageUpgrade[stockId].Count; i++)
            {
                int id = ConfigModel.StorageUpgrade[stockId][i];
                // Reuses the existing child view at this position and instantiates only when there
                // are fewer children than materials.
                if (UpgradeContent.childCount > i)
                {
                    GoodsItem item = UpgradeContent.GetChild(i).GetComponent<GoodsItem>();
                    item.SetNeedGoods(id, nextLevel);
                    _material.Add(id, nextLevel);
                }
                else
                {
                    GoodsItem item = Instantiate(GoodsItemPrefab);
                    item.transform.SetParent(UpgradeContent, false);
                    item.SetNeedGoods(id, nextLevel);
                    _material.Add(id, nextLevel);
                }
            }
        }

        /// <summary>
        /// The diamond amount is used only for the analytics event.
        /// </summary>
        void TryUpgrade(int diamonds=0)
        {
            Dictionary<int, int> dict = new Dictionary<int, int>();
            foreach (var item in _material)
            {
                if (GameDataManager.GameData.GoodsStock[item.Key] < item.Value)
                {
                    // Records only the shortfall, e.g. 4 needed with 1 in stock puts 3 in the
                    // dictionary.
                    dict.Add(item.Key,item.Value-GameDataManager.GameData.GoodsStock[item.Key]);
                }
            }
            if (dict.Count > 0)
            {
                //窗口弹出，自动购买规定的材料
                Action<bool, Dictionary<int, int>, int> callback = delegate(bool isOk, Dictionary<int, int> neededResources, int costDiamonds)
                {
                    if (isOk)
                    {
                        TryUpgrade(costDiamonds);
                    }
                };
                BuySthSceneController.Activate(dict, callback);
                return;
            }
            for (var index = 0; index < _material.Count; index++)
            {
                var item = _material.ElementAt(index);
                GameDataManager.ChangeInventory(item.Key, -item.Value);
            }
            if (_silo)
            {
                int silo;
                // The level rises, with its MD5 stored next to it, only when CheckCheating returns
                // false; the materials are spent either way.
                if (!GameDataManager.CheckCheating(GameDataManager.Cheating.SiloLevel))
                {
                    GameDataManager.MyGameData.SiloLevel++;
                    GameDataManager.MyGameData.SiloLevelMd5 = MD5.Compute(BitConverter.GetBytes(GameDataManager.MyGameData.SiloLevel));
                }

                silo = GameDataManager.GameData.SiloUsed;
                int capacity = ValuesManager.GetCapacity(true);
                Capacity.text = capacity.ToString();
                CapacityNextLevel.text = (capacity + 25).ToString();
                CapacityText.text = silo + "/" + capacity;
                AnalyticsManager.SiloUpgradeEvent(GameDataManager.GameData.SiloLevel, diamonds);
            }
            else
            {
                int barn;
                if (!GameDataManager.CheckCheating(GameDataManager.Cheating.BarnLevel))
                {
                    GameDataManager.MyGameData.BarnLevel++;
                    GameDataManager.MyGameData.BarnLevelMd5 = MD5.Compute(BitConverter.GetBytes(GameDataManager.MyGameData.BarnLevel));
                }

                barn = GameDataManager.GameData.BarnUsed;
                int capacity = ValuesManager.GetCapacity(false);
                Capacity.text = capacity.ToString();
                CapacityNextLevel.text = (capacity + 25).ToString();
                CapacityText.text = barn + "/" + capacity;
                AnalyticsManager.BarnUpgradeEvent(GameDataManager.GameData.BarnLevel, diamonds);
            }
            // Show rebuilds the requirements for the new level and deactivates the effect, so the
            // effect must be started after it.
            Show(Global.StockId);
            PlayUpgradeEffect();
        }

        /// <summary>
        /// Shows the effect child that matches the current mode and starts the effect's Animator.
        /// </summary>
        private void PlayUpgradeEffect()
        {
            if (_silo)
            {
                UpgradeEffectUI.transform.FindChild("liangcang").gameObject.SetActive(true);
                UpgradeEffectUI.transform.FindChild("cangku").gameObject.SetActive(false);
            }
            else
            {
                UpgradeEffectUI.transform.FindChild("liangcang").gameObject.SetActive(false);
                UpgradeEffectUI.transform.FindChild("cangku").gameObject.SetActive(true);
            }
            UpgradeEffectUI.SetActive(true);
            UpgradeEffectUI.GetComponent<Animator>().Play(0);
        }

        void Show(int stockId)
        {
            _silo = (stockId == 31);
            // ShowUpgrade reads Global.StockId, which equals stockId for the calls made from
            // OnActivated and TryUpgrade.
            ShowUpgrade(Global.StockId);

            int capacity = ValuesManager.GetCapacity(_silo);
            int used = _silo ? GameDataManager.GameData.SiloUsed : GameDataManager.GameData.BarnUsed;
            CapacityText.text = used + "/"+ capacity;
            // Casting before dividing avoids integer division, e.g. 30 used of 50 gives a 0.6
            // fill.
            Bar.fillAmount = (float) used/capacity;

            int index = 0;
            foreach (var item in GameDataManager.GameData.GoodsStock)
            {
                // Lists only goods with positive stock whose configured Stock matches this
                // storage, in dictionary order.
                if (item.Value > 0 
                    && ConfigModel.GoodsConfigs[item.Key].Stock == stockId)
                {
                    if (_goodsList.Count <= index)
                    {
                        GoodsItem goodsItem = Instantiate(GoodsItemPrefab);
                        goodsItem.transform.SetParent(ScollViewContent, false);
                        _goodsList.Add(goodsItem);
                        // The ExtendButton is added only when a view is created, so reused views
                        // keep theirs.
                        goodsItem.gameObject.AddComponent<ExtendButton>();
                    }

                    _goodsList[index].SetStockGoods(item.Key);
                    _goodsList[index].gameObject.SetActive(true);
                    // A local copy gives each listener its own goods id instead of the loop
                    // variable.
                    int id = item.Key;
                    var exBtn = _goodsList[index].GetComponent<ExtendButton>();
                    // Old listeners are removed so a reused view does not also fire handlers for
                    // the goods it showed before.
                    if (exBtn.Pressed == null)
                        exBtn.Pressed = new UnityEvent();
                    else
                        exBtn.Pressed.RemoveAllListeners();
                    if (exBtn.Released == null)
                        exBtn.Released = new UnityEvent();
                    else
                        exBtn.Released.RemoveAllListeners();
                    // Pressing shows the goods details at the item's position, and releasing hides
                    // them.
                    exBtn.Pressed.AddListener(() =>
                    {
                        GoodsDetailPanel.Init.ShowDescription(id, exBtn.transform.position, Category.Goods);
                    });
                    exBtn.Released.AddListener(() =>
                    {
                        GoodsDetailPanel.Init.Hide();
                    });
                    index++;
                }
            }

            // Deactivates pooled views left over from a longer list.
            for (int i = index; i < _goodsList.Count; i++)
            {
                _goodsList[i].gameObject.SetActive(false);
            }
            
            if (UpgradeEffectUI.activeInHierarchy) UpgradeEffectUI.SetActive(false);
        }

        #endregion Method
    }
}
