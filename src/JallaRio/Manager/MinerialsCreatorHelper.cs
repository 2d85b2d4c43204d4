using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;

namespace JallaRio.Manager
{
    /// <summary>
    /// Rolls what a blast in the mine turns up, from the Mine sheet.
    /// </summary>
    public static class MinerialsCreatorHelper
    {
        /// <summary>
        /// Draws count finds. Find number n (from 1) weighs each Mine row by its Pro_n, the last
        /// loaded Pro column once n passes them. A row whose GoodsID is 0 stands for one diamond.
        /// Emerald ore stays out until the player reaches the Other sheet's MineLevel.
        /// </summary>
        public static List<int> RandomGetMinerials(int count)
        {
            var rows = ConfigModel.MinerialsConfigs.Values
                .Where(m => m.Probability.Count > 0)
                .Where(m => m.GoodsId != ItemIds.Goods.EmeraldOre
                            || GameDataManager.MyGameData.Level >= ConfigModel.OtherConfig.GreenJewelUnlockLevel)
                .OrderBy(m => m.Id)
                .ToList();

            var finds = new List<int>();
            for (int n = 0; n < count; n++)
            {
                var weights = rows.Select(m => m.Probability[Math.Min(n, m.Probability.Count - 1)]).ToList();
                int sum = weights.Sum();
                if (sum <= 0)
                {
                    break;
                }

                int roll = UnityEngine.Random.Range(0, sum);
                for (int i = 0; i < rows.Count; i++)
                {
                    roll -= weights[i];
                    if (roll < 0)
                    {
                        finds.Add(rows[i].GoodsId);
                        break;
                    }
                }
            }
            return finds;
        }
    }
}
