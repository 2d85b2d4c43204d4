/*
 * Builds a promotions panel with one card per live offer. Start keeps only the promotions active
 * at login time that have an IAP config, and closes the scene if none remain or the promotion or
 * store data is missing. Each card shows the base amount, the total with the bonus added, a tier
 * icon, the store price and the gift items. The countdown runs to the earliest promotion end.
 * Under one day, a coroutine redraws it every second and then clears _valid, after which
 * OnItemClick shows an ended message instead of starting a purchase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Manager;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient.Models;
using Language;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using JallaRio.Components;
using UUNI.Utilities;

namespace Assets.Farm.Scripts.Controller
{
    public class BonusSceneController : BaseSceneController
    {
        public Transform BonusContent;

        public GameObject BonusItemPrefab;

        public GameObject BonusGiftItemPrefab;

        private Text _textCountdown;

        /// <summary>
        /// Earliest EndTime among the kept promotions; both the first countdown value and each
        /// coroutine refresh measure to it.
        /// </summary>
        private DateTime _endTime;

        /// <summary>
        /// Tier sprites indexed by the position Start computes from the same-currency packs sorted
        /// by ascending amount.
        /// </summary>
        public Sprite[] DiamondIcon;

        public Sprite[] CoinIcon;

        /// <summary>
        /// Set true in Start and cleared only when CountDownTimer finishes; OnItemClick reads it to
        /// allow or refuse purchases.
        /// </summary>
        private bool _valid = true;
        public List<PromotionItem> Promotions { get; set; }

        /// <summary>
        /// Remaining seconds; CountDownTimer loops while this is positive.
        /// </summary>
        private float _countdown;

        protected override void Start()
        {
            // Both collections are read below, so the scene closes before touching them if either
            // is not loaded yet.
            if (GameDataManager.Promotions == null || MyIAPManager.Init.Products == null)
            {
                Close(true);
                return;
            }

            // Keeps promotions whose window strictly contains the login time and whose Id exists
            // in IapConfigs, because the config lookup in the loop indexes by Id without checking.
            List<PromotionItem> promList = GameDataManager.Promotions
                        .Where(p => p.EndTime > GameDataManager.LoginServerTime && p.StartTime < GameDataManager.LoginServerTime && ConfigModel.IapConfigs.ContainsKey(p.Id))
                        .ToList();
            if (promList.Count == 0)
            {
                Close(true);
                return;
            }

            // With ends at 10:00 and 12:00, the countdown targets 10:00.
            _endTime = promList.Min(p => p.EndTime);
            var offlare = _endTime - GameDataManager.LoginServerTime;
            if (offlare.TotalSeconds < 0)
            {
                Close(true);
                return;
            }

            _textCountdown = transform.Find("Mask/Countdown/Text_Countdown").GetComponent<Text>();

            _countdown = (float) offlare.TotalSeconds;

            // At one day or more, the text is set once with units and never ticks. For example,
            // 90000 s stays static, while 3600 s uses the clock format and starts the coroutine.
            if (offlare.TotalDays >= 1)
            {
                _textCountdown.text = TimeFormatter.FormatWithUnit((float) offlare.TotalSeconds);
            }
            else
            {
                _textCountdown.text = TimeFormatter.FormatLongTimeWithoutUnit((float)offlare.TotalSeconds);
                StartCoroutine(CountDownTimer());
            }


            _valid = true;
            // Logs each store product's store id, id and localized price.
            for (int i = 0; i < MyIAPManager.Init.Products.Length; i++)
            {
                Debugger.Debug("Products[{0}]:{1},{2},{3}", i, MyIAPManager.Init.Products[i].definition.storeSpecificId, MyIAPManager.Init.Products[i].definition.id, MyIAPManager.Init.Products[i].metadata.localizedPriceString);    
            }

            for (int j = 0; j < promList.Count; j++)
            {
                var promItem = promList[j];
                var cfg = ConfigModel.IapConfigs[promItem.Id];
                Debugger.Debug("promItem:{0}", promItem.Id);   
                
                GameObject newBoardBonus = Instantiate(BonusItemPrefab);
                newBoardBonus.transform.SetParent(BonusContent, false);
                // Both the buy button and the whole card start the purchase; promItem is declared
                // inside the loop, so each lambda captures its own promotion.
                newBoardBonus.transform.Find("btn_buy").GetComponent<Button>().onClick.AddListener(()=>OnItemClick(promItem.Id));
                newBoardBonus.GetComponent<Button>().onClick.AddListener(() => OnItemClick(promItem.Id));
                
                // Tiers are the IAP configs with the same currency whose key contains the currency
                // name, sorted by ascending amount.
                var currencies = ConfigModel.IapConfigs.Where(
                            p =>
                                p.Value.Currency == cfg.Currency &&
                                p.Key.Contains(cfg.Currency.ToString()))
                                .OrderBy(p => p.Value.Amount)
                                .Select(p => p.Value).ToList();
                // iconIndex ends at the last tier whose amount is below this pack's, limited by
                // the icon array length. For tiers 100, 500 and 1200 with this pack at 1200, the
                // loop gives 0, then 1, then breaks, so the index is 1; the smallest pack stays at
                // 0.
                int iconIndex = 0;
                for (int i = 0; i < Mathf.Min(currencies.Count, cfg.Currency == CurrencyType.Diamond ? DiamondIcon.Length : CoinIcon.Length); i++)
                {
                    if (currencies[i].Amount < cfg.Amount)
                        iconIndex = i;
                    else 
                        break;
                }
                // Only Diamond and Money set sprites; any other currency keeps the prefab's
                // images.
                switch (cfg.Currency)
                {
                    case CurrencyType.Diamond:
                        newBoardBonus.transform.Find("Icon/Image").GetComponent<Image>().sprite = DiamondIcon[iconIndex];
                        newBoardBonus.transform.Find("Original/Original_Icon").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                        newBoardBonus.transform.Find("Total/Total_Icon").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                        break;
                    case CurrencyType.Money:
                        newBoardBonus.transform.Find("Icon/Image").GetComponent<Image>().sprite = CoinIcon[iconIndex];
                        newBoardBonus.transform.Find("Original/Original_Icon").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
                        newBoardBonus.transform.Find("Total/Total_Icon").GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
                        break;
                }
                newBoardBonus.transform.Find("Original/Original_Quantity").GetComponent<Text>().text = cfg.Amount.ToString();
                // The total is rounded from amount × (1 + rate). For 500 at rate 0.2, this gives
                // 600, a bonus of +100 and a "+20%" label.
                int total = Mathf.RoundToInt(cfg.Amount*(1 + promItem.BounesRate));
                newBoardBonus.transform.Find("Total/Total_Quantity").GetComponent<Text>().text = total.ToString();
                // The same value also goes to the nested Text of the same name.
                newBoardBonus.transform.Find("Total/Total_Quantity/Total_Quantity").GetComponent<Text>().text = total.ToString();
                newBoardBonus.transform.Find("Bonus_Rate/Text").GetComponent<Text>().text = String.Format("+{0}%", Mathf.RoundToInt(promItem.BounesRate * 100));
                int bonus = total - cfg.Amount;
                newBoardBonus.transform.Find("Bonus_Quantity").GetComponent<Text>().text = String.Format("+{0}", bonus);
                newBoardBonus.transform.Find("Bonus_Quantity/Bonus_Quantity").GetComponent<Text>().text = String.Format("+{0}", bonus);
                // The price is the localized string of the store product whose definition id
                // equals the promotion Id; the fixed fallback is used when no product matches.
                var product =
                    MyIAPManager.Init.Products.Where(p => p.definition.id == promItem.Id)
                        .Select(p => p.metadata.localizedPriceString)
                        .FirstOrDefault();
                newBoardBonus.transform.Find("btn_buy/Text_Price").GetComponent<Text>().text = product ?? "$9.99";

                var itemsContent = newBoardBonus.transform.Find("itemsContent");

                // One gift icon is created per reward. Type 1 loads a building icon and type 2 a
                // goods icon; other types keep the prefab sprite. Every gift shows its MaxAmount.
                for (int k = 0; k < promItem.Gift.Count; k++)
                {
                    RewardItem rewardItem = promItem.Gift[k];
                    GameObject newBonusGiftItem = Instantiate(BonusGiftItemPrefab);
                    newBonusGiftItem.transform.SetParent(itemsContent.transform, false);
                    switch (rewardItem.Type)
                    {
                        case 1: //建筑
                            {
                                newBonusGiftItem.GetComponent<Image>().sprite =
                                    PrefabManager.AbInstantiate<Sprite>("BuildingIcon", "buildingIcon_" + rewardItem.Id,
                                        "Icons/BuildingIcon/buildingIcon_" + rewardItem.Id);
                                break;
                            }
                        case 2: //货物
                            {
                                newBonusGiftItem.GetComponent<Image>().sprite =
                                    PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + rewardItem.Id,
                                        "Icons/GoodsIcon/goods_" + rewardItem.Id);
                                break;
                            }
                    }
                    newBonusGiftItem.transform.Find("Text").GetComponent<Text>().text =
                        rewardItem.MaxAmount.ToString();
                }
            }
        }

        /// <summary>
        /// While the promotion is valid, the purchase is passed to the IAP manager by product id;
        /// after expiry, a localized ended message is shown instead.
        /// </summary>
        private void OnItemClick(string id)
        {
            if (_valid)
                MyIAPManager.Init.OnPurchaseClicked(id);
            else
                MessageBox.Show(LanguageService.GetFromFile("UI", "PromotionAbortMsg", "活动截止"));
        }

        /// <summary>
        /// Each pass recomputes the seconds left from _endTime and redraws the text, so the last
        /// shown value can be zero or negative before the loop exits. It then swaps in the
        /// localized ended text and disables purchases.
        /// </summary>
        private IEnumerator CountDownTimer()
        {
            while (_countdown > 0)
            {
                _countdown = (float)(_endTime - GameDataManager.LoginServerTime).TotalSeconds;
                _textCountdown.text = TimeFormatter.FormatLongTimeWithoutUnit(_countdown);
                yield return new WaitForSeconds(1);
            }
            _textCountdown.GetComponent<LanguageText>().SetText("UI", "PromotionAbort", "活动截止");
            _valid = false;                
        }
    }
}
