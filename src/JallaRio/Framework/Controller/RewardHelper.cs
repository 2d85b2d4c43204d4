using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Config;
using JallaRio.ServiceClient.Models;

namespace JallaRio.Framework.Controller
{
    /// <summary>
    /// Turns reward descriptions into the rewards actually granted.
    /// </summary>
    public static class RewardHelper
    {
        /// <summary>
        /// Rolls a reward list (a redeemed code or a gift package). Entries marked ShareProbability
        /// share one roll, so at most one of them is granted, each with its Probability (0 to 1).
        /// Every other entry is granted on its own roll with its Probability. A granted entry gets
        /// an Amount from MinAmount to MaxAmount inclusive; entries with the same Type and Id are
        /// combined into one, in the order they first appear, and zero amounts are left out.
        /// </summary>
        public static List<RewardItem> Calculate(List<RewardItem> rewards)
        {
            RewardItem sharedWinner = null;
            float roll = UnityEngine.Random.value;
            float sum = 0;
            foreach (var reward in rewards.Where(r => r.ShareProbability))
            {
                sum += reward.Probability;
                if (roll < sum || sum >= 1f)
                {
                    sharedWinner = reward;
                    break;
                }
            }

            var granted = new List<RewardItem>();
            foreach (var reward in rewards)
            {
                bool won = reward.ShareProbability
                    ? reward == sharedWinner
                    : reward.Probability >= 1f || UnityEngine.Random.value < reward.Probability;
                if (!won)
                {
                    continue;
                }

                int amount = UnityEngine.Random.Range(reward.MinAmount, Math.Max(reward.MinAmount, reward.MaxAmount) + 1);
                if (amount <= 0)
                {
                    continue;
                }

                var same = granted.FirstOrDefault(g => g.Type == reward.Type && g.Id == reward.Id);
                if (same != null)
                {
                    same.Amount += amount;
                }
                else
                {
                    granted.Add(new RewardItem
                    {
                        Type = reward.Type,
                        Id = reward.Id,
                        MinAmount = reward.MinAmount,
                        MaxAmount = reward.MaxAmount,
                        Probability = reward.Probability,
                        ShareProbability = reward.ShareProbability,
                        ShowWeight = reward.ShowWeight,
                        Amount = amount
                    });
                }
            }
            return granted;
        }

        /// <summary>
        /// Rolls the reward for today's viewCount-th video (from 1): one VideoAds row, weighted by
        /// its viewCount-th Probability column (the last column past the end). The row's Type is the
        /// currency id (1 coins, 2 diamonds) and is paid as a currency reward (Type 100). The list is
        /// empty when every weight is 0.
        /// </summary>
        public static List<RewardItem> CalculateVideoReward(int viewCount)
        {
            var rewards = new List<RewardItem>();
            var rows = ConfigModel.VideoAdsConfigs.Where(c => c.Probabilities != null && c.Probabilities.Count > 0).ToList();
            var weights = rows.Select(c => c.Probabilities[Math.Min(Math.Max(viewCount - 1, 0), c.Probabilities.Count - 1)]).ToList();
            int total = weights.Sum();
            if (total <= 0)
            {
                return rewards;
            }

            int roll = UnityEngine.Random.Range(0, total);
            for (int i = 0; i < rows.Count; i++)
            {
                roll -= weights[i];
                if (roll < 0)
                {
                    rewards.Add(new RewardItem
                    {
                        Type = ItemIds.Token.TypeId,
                        Id = rows[i].Type,
                        MinAmount = rows[i].Amount,
                        MaxAmount = rows[i].Amount,
                        Probability = 1f,
                        Amount = rows[i].Amount
                    });
                    break;
                }
            }
            return rewards;
        }
    }
}
