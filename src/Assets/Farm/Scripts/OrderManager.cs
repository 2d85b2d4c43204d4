/*
 * Generates and maintains the player's delivery orders from config tables. Init hooks level
 * changes so that ReCalculate runs at startup and after each level-up. ReCalculate rebuilds the
 * goods pool and the per-level limits in the static fields, renews discarded orders whose wait has
 * passed, and tops the list up to the level's count. RenewOrder depends on those fields, so
 * ReCalculate must run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Controllers;
using UnityEngine;
using UUNI.Utilities;

namespace Assets.Farm.Scripts
{
    public static class OrderManager
    {
        /// <summary>
        /// Eligible goods key mapped to its OrderLimit; RenewOrder draws goods only from these
        /// keys.
        /// </summary>
        public static Dictionary<int, int> GoodsList = new Dictionary<int, int>();

        /// <summary>
        /// Copied from the level's LevelExp row by ReCalculate: _order divides level exp when
        /// sizing quantities, _kind caps goods types per order, _orderCount is the target number of
        /// orders.
        /// </summary>
        private static int _order = 1;

        private static int _kind = 1;

        private static int _orderCount;

        /// <summary>
        /// Seconds a discarded order waits before renewal; OrderSynopsis reads it for its
        /// countdown.
        /// </summary>
        public static int RenewInterval = 2;


        public static void Init()
        {
            GameDataManager.LevelChanged += OnLevelUp;
            ReCalculate();
        }

        static void OnLevelUp(int level, float delay)
        {
            ReCalculate();
        }

        public static void ReCalculate()
        {
            GoodsList.Clear();
            foreach (var config in ConfigModel.GoodsConfigs)
            {
                // Only goods unlocked at the player's level with a non-zero OrderLimit enter the
                // pool.
                if (config.Value.Level <= GameDataManager.MyGameData.Level && config.Value.OrderLimit != 0)
                {
                    GoodsList[config.Key] = config.Value.OrderLimit;
                }
            }

            // Levels past the end of the table reuse the last row: with 30 rows, level 31 gives 30
            // <= 30.
            if (ConfigModel.LevelExp.Count <= GameDataManager.MyGameData.Level-1)
            {
                _order = ConfigModel.LevelExp[ConfigModel.LevelExp.Count - 1].Order;
                _kind = ConfigModel.LevelExp[ConfigModel.LevelExp.Count - 1].Kind;
                _orderCount = ConfigModel.LevelExp[ConfigModel.LevelExp.Count - 1].OrderCount;
                RenewInterval = ConfigModel.LevelExp[ConfigModel.LevelExp.Count - 1].Time;
            }
            else
            {
                _order = ConfigModel.LevelExp[GameDataManager.MyGameData.Level - 1].Order;
                _kind = ConfigModel.LevelExp[GameDataManager.MyGameData.Level - 1].Kind;
                _orderCount = ConfigModel.LevelExp[GameDataManager.MyGameData.Level - 1].OrderCount;
                RenewInterval = ConfigModel.LevelExp[GameDataManager.MyGameData.Level - 1].Time;
            }

            int index = 0;
            if (GameDataManager.MyGameData.OrderList.Count > 0)
            {
                // Walking in ascending Index leaves index at the highest existing Index, so new
                // orders continue after it.
                foreach (var order in GameDataManager.MyGameData.OrderList.OrderBy(o=>o.Index))
                {
                    index = order.Index;
                    if (order.Discard)
                    {
                        // An order discarded at time T with RenewInterval 2 is renewed in place
                        // once the server time reaches T+2s.
                        if (order.DiscardTime.AddSeconds(RenewInterval) <= GameDataManager.LoginServerTime)
                        {
                            RenewOrder(order);
                        }
                    }
                }
            }

            // Only adds orders: with 3 orders and _orderCount 5, indices max+1 and max+2 are
            // created.
            while (GameDataManager.MyGameData.OrderList.Count < _orderCount)
            {
               CreateNewOrder(++index);
            }
        }

        public static Order CreateNewOrder(int index)
        {
            Order order = new Order() { Index = index };
            RenewOrder(order);
            GameDataManager.MyGameData.OrderList.Add(order);
            return order;
        }

        public static void RenewOrder(Order order)
        {
            int exp = ValuesManager.GetLevelExp(GameDataManager.MyGameData.Level);
            int levelRow = Mathf.Min(GameDataManager.MyGameData.Level, ConfigModel.LevelExp.Count) - 1;
            // Integer Range excludes the max, so kind is 1.._kind inclusive.
            int kind = UnityEngine.Random.Range(1,_kind+1);
            List<int> keys = new List<int>(GoodsList.Keys);

            order.Goods.Clear();
            // If kind covers the whole pool, every eligible goods is included; otherwise distinct
            // random keys are added until there are kind of them.
            if (kind >= keys.Count)
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    int kindAndPrice = kind * ConfigModel.GoodsConfigs[keys[i]].Price;
                    Debugger.Debug("_order={0}, kindAndPrice={1}, goods={2}, kind={3}, price={4}",
                                    _order, kindAndPrice, ConfigModel.GoodsConfigs[keys[i]].Name, kind, ConfigModel.GoodsConfigs[keys[i]].Price);
                    // The quantity cap is the smaller of an exp budget (integer division) and a
                    // share of OrderLimit: exp 1000, _order 5, kind 2, price 10 gives 10;
                    // OrderLimit 8 with Percent 0.5 gives 4; Range(1, 4) then yields 1 to 3.
                    int max = Mathf.Min(exp/ _order / kindAndPrice, Mathf.CeilToInt(ConfigModel.GoodsConfigs[keys[i]].OrderLimit * ConfigModel.LevelExp[levelRow].Percent));
                    order.Goods[keys[i]] = UnityEngine.Random.Range(1, max);
                }
            }
            else
            {
                while (order.Goods.Count < kind)
                {
                    int key = keys[UnityEngine.Random.Range(0, keys.Count)];
                    int kindAndPrice = kind * ConfigModel.GoodsConfigs[key].Price;
                    Debugger.Debug("_order={0}, kindAndPrice={1}, goods={2}, kind={3}, price={4}",
                                    _order, kindAndPrice, ConfigModel.GoodsConfigs[key].Name, kind,ConfigModel.GoodsConfigs[key].Price);
                    int max = Mathf.Min(exp / _order / kindAndPrice, Mathf.CeilToInt(ConfigModel.GoodsConfigs[key].OrderLimit * ConfigModel.LevelExp[levelRow].Percent));
                    order.Goods[key] = UnityEngine.Random.Range(1, max);
                    keys.Remove(key);
                }
            }

            //计算订单基础值
            float orderBaseExp = 0;
            float orderBaseMoney = 0;
            foreach (var good in order.Goods)
            {
                orderBaseExp += ConfigModel.GoodsConfigs[good.Key].Exp * good.Value;
                orderBaseMoney += ConfigModel.GoodsConfigs[good.Key].Price * good.Value;
            }
            Debugger.Debug("订单基础经验：{0}, 订单基础金币：{1}", orderBaseExp, orderBaseMoney);

            // Splits the reward between exp and money, which together make twice the base total:
            // base exp 20 plus base money 30 with random 0.4 gives exp 40 and money 60.
            float random = UnityEngine.Random.Range(0.3f, 0.7f);

            Debugger.Debug("随机值：{0}", random);

            int exps = Mathf.RoundToInt((orderBaseExp + orderBaseMoney) * random * 2);
            int money = Mathf.RoundToInt((orderBaseExp + orderBaseMoney) * (1 - random) * 2);

            Debugger.Debug("加入随机值计算后经验：{0}, 金币：{1}", exps, money);

            order.Exp = exps;
            order.Money = money;
            order.Discard = false;
            order.Ok = false;
        }

        public static Dictionary<int,int> RefreshOrderState(Order order)
        {
            // Shortfall per goods key: needing 5 with 2 in stock records 3 and clears Ok; an empty
            // result means the order can be completed.
            bool ok = true;
            Dictionary<int, int> needBuyGoods = new Dictionary<int, int>();
            foreach (var good in order.Goods)
            {
                if (GameDataManager.MyGameData.GoodsStock[good.Key] < good.Value)
                {
                    ok = false;
                    needBuyGoods[good.Key] = good.Value - GameDataManager.MyGameData.GoodsStock[good.Key];
                }
                
            }

            order.Ok = ok;

            return needBuyGoods;
        }
    }
}
