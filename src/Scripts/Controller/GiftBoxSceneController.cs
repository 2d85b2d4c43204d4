/*
 * Builds the sign-point exchange screen from the SignEventData parameter: one box per gift package
 * showing its point cost, an exchange button and up to five reward icons, plus a countdown to the
 * event end. Content is built only on the first activation, and the help popup opens by itself
 * while a stored flag is unset. Exchanging takes two taps, then spends sign points through
 * GameDataManager and opens ExchangeScene with the package's rewards, guid and points.
 */
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Data;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient.Models;
using Language;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
    public class GiftBoxSceneController : BaseSceneController
    {
        public GameObject GiftBoxPrefab;
        public GameObject GiftBoxItemPrefab;
        public Text TimeText;

        private SignEventData _sign;
        /// <summary>
        /// Set on the first activation, so later ones keep the built boxes and start no second
        /// timer.
        /// </summary>
        private bool initialized;
        private float _countdown;
        /// <summary>
        /// Taps are counted across all packages and reset on deactivation and after each second
        /// tap, so tapping one box and then another confirms the second.
        /// </summary>
        private int _exchangeClicks = 0;

        protected override void OnActivated()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            _sign = GetParam<SignEventData>("SignEventData");

            var boxContent = transform.Find("Mask/BoxContent");
            if (_sign != null)
            {
                StartCoroutine(CountDownTimer());
                // The flag is written and saved before the popup opens, so it opens by itself only
                // while the stored value is 0.
                var shown = CryptoPrefs.GetInt("ShowSignHelp", 0);
                if (shown == 0)
                {
                    CryptoPrefs.SetInt("ShowSignHelp", 1);
                    CryptoPrefs.Save();
                    OnHelpClick();
                }

                for (int i = 0; i < _sign.GiftPackages.Count; i++)
                {
                    var g = Instantiate(GiftBoxPrefab) as GameObject;
                    g.transform.SetParent(boxContent, false);
                    var gp = _sign.GiftPackages[i];

                    g.transform.Find("Icon/Amount").GetComponent<Text>().text = string.Format("X{0}", gp.Points);
                    // gp is declared inside the loop, so each button's listener gets its own
                    // package.
                    g.transform.Find("btn_exchange").GetComponent<Button>().onClick.AddListener(() => OnExchangeClick(gp));

                    var itemContent = g.transform.Find("possible/Content");
                    // Rewards are sorted by ShowWeight, highest first, and only the first five are
                    // considered; entries with ShowWeight or MaxAmount of 0 or less are skipped.
                    // Example: weights 9,0,0,0,0,4 sort to 9,4,0,0,0,0, so two icons appear.
                    var orderedRewards = gp.Rewards.OrderByDescending(r => r.ShowWeight).ToList();
                    for (int j = 0; j < Mathf.Min(5, orderedRewards.Count); j++)
                    {
                        if (orderedRewards[j].ShowWeight > 0 && orderedRewards[j].MaxAmount > 0)
                        {
                            var go = Instantiate(GiftBoxItemPrefab) as GameObject;
                            go.transform.SetParent(itemContent, false);
                            // Other reward types keep the prefab's sprite but still get an amount.
                            switch (orderedRewards[j].Type)
                            {
                                case (int)RewardType.Currency:
                                    // Currency ids as ExchangeScene credits them: 1 coins, 2 diamonds, 3 exp.
                                    if (orderedRewards[j].Id == 2)
                                    {
                                        go.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond");
                                    }
                                    if (orderedRewards[j].Id == 1 && orderedRewards[j].MaxAmount > 0)
                                    {
                                        go.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin");
                                    }
                                    if (orderedRewards[j].Id == 3 && orderedRewards[j].MaxAmount > 0)
                                    {
                                        go.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp");
                                    }
                                    break;
                                case (int)RewardType.BuildingModel:
                                    go.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("BuildingIcon", "buildingIcon_" + orderedRewards[j].Id,
                                    "Icons/BuildingIcon/buildingIcon_" + orderedRewards[j].Id);
                                    break;

                                case (int)RewardType.GoodsModel:
                                    go.GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + orderedRewards[j].Id,
                                    "Icons/GoodsIcon/goods_" + orderedRewards[j].Id);
                                    break;
                            }
                            go.transform.Find("Amount").GetComponent<Text>().text = string.Format("X{0}", orderedRewards[j].MaxAmount);
                        }
                    }

                    // Keeps the unknownItems entry after the generated icons.
                    itemContent.Find("unknownItems").SetAsLastSibling();
                }
            }
            else
            {
                // Without event data the screen closes.
                Close(true);
            }
        }

        private IEnumerator CountDownTimer()
        {
            // TimeSpan.Days counts whole days, so the static text with units is used only with two
            // or more days left; 1 day 23 hours takes the ticking branch.
            if ((_sign.EndTime - GameDataManager.LoginServerTime).Days > 1)
            {
                _countdown = (float)(_sign.EndTime - GameDataManager.LoginServerTime).TotalSeconds;
                TimeText.text = TimeFormatter.FormatWithUnit(_countdown);
            }
            else
            {
                _countdown = (float)(_sign.EndTime - GameDataManager.LoginServerTime).TotalSeconds;
                // Recomputes the remaining seconds from the event end and
                // GameDataManager.LoginServerTime once a second, then hides this screen once they
                // reach zero.
                while (_countdown > 0)
                {
                    _countdown = (float)(_sign.EndTime - GameDataManager.LoginServerTime).TotalSeconds;
                    TimeText.text = TimeFormatter.FormatLongTimeWithoutUnit(_countdown);
                    yield return new WaitForSeconds(1);
                }
                gameObject.SetActive(false);
            }
        }

        protected override void OnDeactivated()
        {
            // A first tap is dropped when the screen deactivates.
            _exchangeClicks = 0;
            base.OnDeactivated();
        }

        public void OnExchangeClick(GiftPackage gp)
        {
            _exchangeClicks++;
            // The first tap only asks for confirmation.
            if (_exchangeClicks < 2)
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "DoubleCheck", "Tap again to confirm"));
            }
            else
            {
                _exchangeClicks = 0;
                // ExchangeScene opens only if GameDataManager.Consume returns true for gp.Points
                // sign points.
                if (GameDataManager.Consume(CurrencyType.SignPoint, gp.Points))
                {
                    Popup("ExchangeScene", new Dictionary<string, object> {
                        { "RewardList", gp.Rewards },
                        { "SignGuid", gp.Guid },
                        { "Points", gp.Points} });
                }
                else
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "NotSufficient", "余额不足"));
                }
            }
        }

        public void OnHelpClick()
        {
            // Passes the same event data under the key GiftBoxHelpSceneController reads.
            Popup("GiftBoxHelpScene", new Dictionary<string, object> { { "SignEventData", _sign } });
        }
    }
}
