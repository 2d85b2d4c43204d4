/*
 * Shows and grants the rewards from a redeemed code or an opened gift package. On activation it
 * clears the previous tiles under Content and reads the reward list and tracking values from the
 * scene parameters. It merges the list through RewardHelper.Calculate, then for each entry adds a
 * GoodsItem tile and credits the player through GameDataManager. Afterwards it sends the analytics
 * that match whichever of the code or sign guid was supplied. A missing reward list closes the
 * scene at once.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using JallaRio.Manager;
using JallaRio.ServiceClient.Models;
using UnityEngine;

namespace Assets.Farm.Scripts.Controller
{
    public class ExchangeSceneController : BaseSceneController
    {
        public GoodsItem GoodsItemPrefab;

        private Transform _content;

        protected override void Start()
        {
            // OnActivated iterates _content, so it must be found here before activation uses it.
            _content = transform.Find("Mask/Panel/Content");

            base.Start();
        }

        protected override void OnActivated()
        {
            // Destroy is deferred, so childCount is stable and every old tile is removed.
            for (int i = 0; i < _content.childCount; i++)
            {
                Destroy(_content.GetChild(i).gameObject);
            }
            var rewardList = GetParam<List<RewardItem>>("RewardList", null);
            var exchangeCode = GetParam<string>("Code", null);
            var signGuid = GetParam<string>("SignGuid", null);
            var points = GetParam<int>("Points", 0);

            // Only null closes the scene; an empty list falls through, shows nothing and still
            // sends analytics.
            if (rewardList == null)
            {
                Close(true);
                return;
            }
            var exchangedItems = RewardHelper.Calculate(rewardList); //组合处理奖励
            int count = 0;
            int diamondcount = 0;
            int expcount = 0;
            List<string> giftPackageItemIds = new List<string>();

            for (int i = 0; i < exchangedItems.Count; i++)
            {
                switch (exchangedItems[i].Type)
                {
                    // Type 100 entries are currencies chosen by Id: 2 gives diamonds, 1 gives
                    // coins (Money) and 3 gives experience. Amounts of zero or less are skipped.
                    // Each counter holds the last matching amount, so a repeated Id would credit
                    // each amount but report only the last.
                    case 100:
                        if (exchangedItems[i].Id == 2 && exchangedItems[i].Amount > 0)
                        {
                            diamondcount = exchangedItems[i].Amount;
                            var goodsItem = Instantiate(GoodsItemPrefab);
                            goodsItem.SetIcon("GeneralIcon", "Diamond", "Icons/GeneralIcon/Diamond", diamondcount.ToString());
                            goodsItem.transform.SetParent(_content, false);
                            GameDataManager.Income(CurrencyType.Diamond, diamondcount, IncomeReason.CDKey);
                        }
                        if (exchangedItems[i].Id == 1 && exchangedItems[i].Amount > 0)
                        {
                            count = exchangedItems[i].Amount;
                            var goodsItem = Instantiate(GoodsItemPrefab);
                            goodsItem.SetIcon("GeneralIcon", "Coin", "Icons/GeneralIcon/Coin", count.ToString());
                            goodsItem.transform.SetParent(_content, false);
                            GameDataManager.Income(CurrencyType.Money, count, IncomeReason.CDKey);
                        }
                        if (exchangedItems[i].Id == 3 && exchangedItems[i].Amount > 0)
                        {
                            expcount = exchangedItems[i].Amount;
                            var goodsItem = Instantiate(GoodsItemPrefab);
                            goodsItem.SetIcon("GeneralIcon", "Exp", "Icons/GeneralIcon/Exp", expcount.ToString());
                            goodsItem.transform.SetParent(_content, false);
                            GameDataManager.AddExp(expcount);
                        }
                        break;
                    case 1:
                        // Only Barn-group buildings get a tile, an inventory change and a
                        // decoration record. Every type 1 entry is still logged below.
                        if (ConfigModel.BuildingConfigs[exchangedItems[i].Id].Group == BuildingGroup.Barn)
                        {
                            var goodsItem = Instantiate(GoodsItemPrefab);
                            goodsItem.SetIcon("buildingicon", "buildingicon_" + exchangedItems[i].Id,
                              "Icons/BuildingIcon/buildingicon_" + exchangedItems[i].Id, exchangedItems[i].Amount.ToString());
                            goodsItem.transform.SetParent(_content, false);
                            GameDataManager.ChangeInventory(exchangedItems[i].Id, exchangedItems[i].Amount);

                            // Find runs synchronously, so capturing i in the lambda reads the
                            // current entry.
                            var temp = GameDataManager.GameData.DecorationStorage.Find(d => d.ID == exchangedItems[i].Id);
                            if (temp == null)
                            {
                                temp = new DecorationStorageData
                                {
                                    ID = exchangedItems[i].Id,
                                    StorageCount = 1,
                                    TotalCount = 1
                                };
                                GameDataManager.GameData.DecorationStorage.Add(temp);
                            }
                            else
                            {
                                // Storage counts rise by one per entry whatever the Amount. For
                                // example, Amount 3 adds 3 to inventory but only 1 to
                                // StorageCount.
                                temp.StorageCount++;
                                temp.TotalCount++;
                            }
                        }
                        // Example log entry: Type 1, Id 5, Amount 2 becomes "1-5-2".
                        giftPackageItemIds.Add(string.Format("{0}-{1}-{2}", exchangedItems[i].Type, exchangedItems[i].Id,
                        exchangedItems[i].Amount)); //礼品code日志统计
                        break;

                    case 2:
                        var goodsItemObj = Instantiate(GoodsItemPrefab);
                        goodsItemObj.SetIcon("GoodsIcon", "goods_" + exchangedItems[i].Id, "Icons/GoodsIcon/goods_" + exchangedItems[i].Id, exchangedItems[i].Amount.ToString());
                        goodsItemObj.transform.SetParent(_content, false);

                        GameDataManager.ChangeInventory(exchangedItems[i].Id, exchangedItems[i].Amount);

                        giftPackageItemIds.Add(string.Format("{0}-{1}-{2}", exchangedItems[i].Type, exchangedItems[i].Id,
                        exchangedItems[i].Amount)); //礼品code日志统计
                        break;

                    default:
                        // continue skips unknown types entirely, with no tile, no grant and no log
                        // entry.
                        continue;
                }
            }
            if (!string.IsNullOrEmpty(exchangeCode))
            {
                // The entries are joined with "|", or an empty string is sent when there are none.
                // Coin and diamond totals are passed, but experience is not.
                AnalyticsManager.ExchangeCodeEvent(exchangeCode, count, diamondcount, giftPackageItemIds.Count > 0 ? string.Join("|", giftPackageItemIds.ToArray()) : string.Empty); //人为补偿礼品Code 日志统计
            }
            if (!string.IsNullOrEmpty(signGuid))
            {
                // SignPoint is read here, after all rewards have been granted.
                AnalyticsManager.PointsToGiftPackageEvent(signGuid, points, GameDataManager.MyGameData.SignPoint); //用points兑换奖励后的日志
                AnalyticsManager.OpenGiftPackageEvent(signGuid, exchangedItems); //礼包打开日志
            }
            // The base activation runs only after every tile has been built and every reward
            // credited.
            base.OnActivated();
        }

        public void OnClose()
        {
            // The move-back effect starts before the scene closes.
            PlaySceneController.UiMoveBackEffect();
            Close(true);
        }
    }
}
