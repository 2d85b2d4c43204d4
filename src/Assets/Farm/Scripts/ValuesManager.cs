using System;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;

namespace Assets.Farm.Scripts
{
    /// <summary>
    /// The game's rules that are worked out from the config tables: storage capacity, the
    /// experience a level needs, building and animal prices and limits, decoration charm, reclaim
    /// costs and the treasure chest.
    /// </summary>
    public static class ValuesManager
    {
        /// <summary>
        /// Raised by AccumAllCharm(true) with the player's new charm total and a delay of 0.
        /// </summary>
        public static event Action<int, float> CharmRefreshed;

        /// <summary>
        /// The player's silo (true) or barn (false) capacity: 50 plus 25 per upgrade level, e.g.
        /// silo level 2 holds 100.
        /// </summary>
        public static int GetCapacity(bool silo)
        {
            var data = GameDataManager.MyGameData;
            int level = silo ? data.SiloLevel : data.BarnLevel;
            return ConfigModel.DefaultCapacity + ConfigModel.CapacityStep * level;
        }

        /// <summary>
        /// The experience needed to go from this level to the next: row level - 1 of the Level
        /// sheet. Levels past the end of the table use its last row.
        /// </summary>
        public static int GetLevelExp(int level)
        {
            return LevelRow(level).Exp;
        }

        /// <summary>
        /// The coin (or, for a decoration, its own currency) price of one more copy of a building
        /// when count are already owned. Decorations follow DecorationsConfig.GetPrice; other
        /// buildings take the count-th of their Fee_1..Fee_3, and the last fee once past the list.
        /// </summary>
        public static int GetBuildingPrice(int id, int count = 0)
        {
            DecorationsConfig decoration;
            if (ConfigModel.DecorationsConfigs.TryGetValue(id, out decoration))
            {
                return decoration.GetPrice(count);
            }

            var prices = ConfigModel.BuildingConfigs[id].Price;
            if (prices.Count == 0)
            {
                return 0;
            }
            return prices[Math.Min(Math.Max(count, 0), prices.Count - 1)];
        }

        /// <summary>
        /// How many copies of a building may be owned at a level, and the level that allows the
        /// next copy (0 when no later level does).
        /// Fields follow the Level sheet's farmland column. A decoration unlocked at its first
        /// Unlock level allows MaxQuantity copies. Any other building allows one copy per Unlock
        /// level reached, e.g. Unlock [1, 5, 10] at level 6 gives 2 and next level 10.
        /// </summary>
        public static void GetBuildingLimit(int id, int level, out int amount, out int unlockLevel)
        {
            if (id == ItemIds.Building.Field)
            {
                amount = LevelRow(level).Farmland;
                unlockLevel = 0;
                for (int l = Math.Max(level, 0) + 1; l <= ConfigModel.LevelExp.Count; l++)
                {
                    if (ConfigModel.LevelExp[l - 1].Farmland > amount)
                    {
                        unlockLevel = l;
                        break;
                    }
                }
                return;
            }

            var unlock = ConfigModel.BuildingConfigs[id].Unlock;
            DecorationsConfig decoration;
            if (ConfigModel.DecorationsConfigs.TryGetValue(id, out decoration))
            {
                bool unlocked = unlock.Count == 0 || unlock[0] <= level;
                amount = unlocked ? decoration.MaxQuantity : 0;
                unlockLevel = unlocked ? 0 : unlock[0];
                return;
            }

            amount = unlock.Count(u => u <= level);
            var next = unlock.Where(u => u > level).ToList();
            unlockLevel = next.Count > 0 ? next.Min() : 0;
        }

        /// <summary>
        /// The coin price of one more animal when owned are already kept. The fee rises with the
        /// pen capacity: with capacity 5, animals 1-5 cost 1stFee, 6-10 2ndFee and 11 on 3rdFee.
        /// </summary>
        public static int GetAnimalPrice(int animalId, int owned)
        {
            var livestock = ConfigModel.LivestockConfigs[animalId];
            int capacity = ConfigModel.BuildingConfigs[livestock.Building].Capacity;
            int number = owned + 1;
            if (number > capacity * 2)
            {
                return livestock.Fee3;
            }
            if (number > capacity)
            {
                return livestock.Fee2;
            }
            return livestock.Fee1;
        }

        /// <summary>
        /// The charm the player's next copy of a decoration adds.
        /// </summary>
        public static int GetDesCharm(int id)
        {
            int owned;
            var counts = GameDataManager.MyGameData.BuildingCount;
            if (counts == null || !counts.TryGetValue(id, out owned))
            {
                owned = 0;
            }
            var decoration = ConfigModel.DecorationsConfigs[id];
            return CopyCharm(decoration.BasicCharm, decoration.AscendingCharm, decoration.MaxCharm, owned);
        }

        /// <summary>
        /// The total charm of the decorations placed on the player's farm (myself) or on the farm
        /// being visited. The player's own total is also sent to CharmRefreshed.
        /// </summary>
        public static int AccumAllCharm(bool myself)
        {
            var data = myself ? GameDataManager.MyGameData : GameDataManager.GameData;
            int total = 0;
            if (data != null && data.BuildingCount != null)
            {
                foreach (var pair in data.BuildingCount)
                {
                    DecorationsConfig decoration;
                    if (!ConfigModel.DecorationsConfigs.TryGetValue(pair.Key, out decoration))
                    {
                        continue;
                    }
                    for (int k = 0; k < pair.Value; k++)
                    {
                        total += CopyCharm(decoration.BasicCharm, decoration.AscendingCharm, decoration.MaxCharm, k);
                    }
                }
            }

            if (myself && CharmRefreshed != null)
            {
                CharmRefreshed(total, 0);
            }
            return total;
        }

        /// <summary>
        /// How many of each ExpandMaterial tool the next land reclaim takes: the BlockTools row for
        /// the number of blocks already reclaimed, and the last row once past the table.
        /// </summary>
        public static int GetReclaimToolsAmount()
        {
            var amounts = ConfigModel.ReclaimConfigs;
            if (amounts == null || amounts.Count == 0)
            {
                return 0;
            }
            var reclaimed = GameDataManager.MyGameData.NewBlockList;
            int done = reclaimed == null ? 0 : reclaimed.Count(b => b);
            return amounts[Math.Min(done, amounts.Count - 1)];
        }

        /// <summary>
        /// The treasure progress a chest needs at this level and the treasure table it rolls: the
        /// TreasureAccum row with the highest Level not above level (the first row below them all).
        /// </summary>
        public static void GetTreasureAccum(int level, out int accum, out int treasureId)
        {
            TreasureAccum found = null;
            foreach (var row in ConfigModel.TreasureAccum)
            {
                if (row.Level <= level && (found == null || row.Level > found.Level))
                {
                    found = row;
                }
            }
            if (found == null)
            {
                found = ConfigModel.TreasureAccum.OrderBy(row => row.Level).FirstOrDefault();
            }

            accum = found == null ? 0 : found.Accum;
            treasureId = found == null ? 0 : found.TreasureId;
        }

        /// <summary>
        /// Rolls one award of a treasure table, each row weighted by its Probability out of the
        /// table's ProbSum.
        /// </summary>
        public static void RandomBox(out int amount, out AwardType awardType, out int goodsId, int treasureId)
        {
            var table = ConfigModel.TreasureConfigs[treasureId];
            int roll = UnityEngine.Random.Range(0, table.ProbSum);
            Treasure picked = table.List[table.List.Count - 1];
            int sum = 0;
            foreach (var treasure in table.List)
            {
                sum += treasure.Prob;
                if (roll < sum)
                {
                    picked = treasure;
                    break;
                }
            }

            amount = picked.Amount;
            awardType = picked.AwardType;
            goodsId = picked.AwardId;
        }

        private static LevelConfig LevelRow(int level)
        {
            var levels = ConfigModel.LevelExp;
            return levels[Math.Min(Math.Max(level, 1), levels.Count) - 1];
        }

        /// <summary>
        /// The charm of a decoration's copy number k (0 for the first): BasicCharm plus
        /// AscendingCharm per copy before it, capped by MaxCharm when that is above 0; e.g. base 2,
        /// step 1, cap 3 gives 2, 3, 3.
        /// </summary>
        private static int CopyCharm(int basicCharm, int ascendingCharm, int maxCharm, int k)
        {
            int charm = basicCharm + k * ascendingCharm;
            return maxCharm > 0 ? Math.Min(maxCharm, charm) : charm;
        }
    }
}
