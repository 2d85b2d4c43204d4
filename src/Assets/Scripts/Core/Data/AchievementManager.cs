/*
 * Tracks achievement progress in the saved game data against per-achievement level configs. Start
 * makes sure each config has a data entry, prunes stale minute buckets, and starts a coroutine
 * that every six real seconds totals the rolling minute window of timing counters. Add and
 * AddGoods feed progress in, and Check advances levels and raises the Achieve callback. Reward
 * lets claims trail reached levels, and GetAchievement reads both back for display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Config;
using JallaRio.Data;
using UnityEngine;
using static Assets.Farm.Scripts.Config.ConfigModel;
using static Assets.Farm.Scripts.Data.GameDataManager;

namespace Assets.Farm.Scripts.Data
{
	/// <summary>
	/// 成就系统
	/// </summary>
	public class AchievementManager:MonoBehaviour
	{
        /// <summary>
        /// Invoked with the type, the achievement id and the newly reached level each time a level
        /// is reached, from both Check and MinuteUpdate.
        /// </summary>
        public static Action<AchievementType,int,int> Achieve;

        
		/// <summary>
		/// Counter accumulates quantities, TimingCounter sums quantities over the last 20 minutes
		/// of server time, and Statistics replaces the value with the latest quantity.
		/// </summary>
		public enum AchievementType
        {
            Counter, //计数器
            TimingCounter,//计时器
            Statistics,//统计器

        }

        #region 成就初始化

        void Start()
		{ 
			foreach (var config in AchievementConfigs)
			{
				// New entries start with nothing reached or claimed, so an achievement added to
				// the config after a save still gets data.
				if(!MyGameData.AchievementData.ContainsKey(config.Key))
				    MyGameData.AchievementData.Add(config.Key,new AchievementData{ID= config.Key,ReachedLevel= 0,RewardLevel=0,Num=0});
				//清除无用分钟数据
				if (config.Value.Type == AchievementType.TimingCounter && config.Value.AchiLevel.Count>=MyGameData.AchievementData[config.Key].ReachedLevel)
				{
					clearUp(config.Value);
				}
            }
			StartCoroutine(MinuteUpdate());
		}
		private static void clearUp(AchievementConfig item)
		{
			if (MyGameData.AchievementData[item.Id].MinCounter == null)
			{
				MyGameData.AchievementData[item.Id].MinCounter = new Dictionary<int,int>();
			}
			int mins = (int)LoginServerTime.TimeOfDay.TotalMinutes;
            // Keeps only buckets from the last 20 minutes up to now: at 600 minutes past midnight,
            // keys 580 to 600 survive. After midnight a key like 1430 gives a negative difference
            // and is dropped. The keys are copied to a list first because removing from a
            // dictionary while enumerating it throws.
            var clear =  MyGameData.AchievementData[item.Id].MinCounter.Where(adm => mins - adm.Key < 0 || mins - adm.Key > 20).Select(adm => adm.Key).ToList();
			for (int i = 0; i < clear.Count; i++)
			{
				MyGameData.AchievementData[item.Id].MinCounter.Remove(clear[i]);
			}
		}

        #endregion

        #region 添加成就

        /// <summary>
        /// 根据商品添加成就
        /// </summary>
        public static void AddGoods(int goodsID, int quantiy)
		{
			foreach (var config in AchievementConfigs)
			{
				if (config.Value.Goods == goodsID)
				{
					// Only the first achievement whose Goods matches is credited, because the loop
					// stops after it.
					Add((AchievementId)config.Value.Id,quantiy);
					break;
				}
			}
		}
        /// <summary>
        /// 添加成就
        /// </summary>
        /// <param name="id">成就ID</param>
        /// <param name="quantity">增加数量，仅对计数器和计时器有效。统计器数量就是数量。</param>
        public static void Add(AchievementId id, int quantity)
        {
            // Both the config and the data dictionaries are looked up by the enum's integer value,
            // so id must be a key in each.
            switch (AchievementConfigs[(int)id].Type)
            {
                case AchievementType.Counter:
                    MyGameData.AchievementData[(int)id].Num += quantity;
                    Check(AchievementConfigs[(int)id]);
                    break;

                case AchievementType.TimingCounter:
                    if (MyGameData.AchievementData[(int)id].MinCounter == null)
                    {
                        MyGameData.AchievementData[(int)id].MinCounter = new Dictionary<int,int>();
                    }
                    int mins = (int)LoginServerTime.TimeOfDay.TotalMinutes;
					if (MyGameData.AchievementData[(int)id].MinCounter.ContainsKey(mins))
					{
						// Quantities land in the bucket for the current minute of the day. Num is
						// not updated here, so the Check below compares the Num last computed by
						// MinuteUpdate.
						MyGameData.AchievementData[(int)id].MinCounter[mins] += quantity;
					}
					else
						MyGameData.AchievementData[(int)id].MinCounter[mins] = quantity;
                    Check(AchievementConfigs[(int)id]);
                    break;

                case AchievementType.Statistics:
                    // Statistics overwrite rather than add, so a lower report can lower Num.
                    MyGameData.AchievementData[(int)id].Num = quantity;
                    Check(AchievementConfigs[(int)id]);
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// 检查成就达成情况
        /// </summary>
        /// <param name="item"></param>
		static void Check(AchievementConfig item)
		{
            // At most one level is gained per call. Take ReachedLevel 1, level 2 needing 50, level
            // 3 needing 100 and Num 120: this call reaches 2 and the next reaches 3. Once no next
            // level exists, nothing happens.
            if (MyGameData.AchievementData.ContainsKey(item.Id) 
                && item.AchiLevel.ContainsKey(MyGameData.AchievementData[item.Id].ReachedLevel + 1) 
                && MyGameData.AchievementData[item.Id].Num >= item.AchiLevel[MyGameData.AchievementData[item.Id].ReachedLevel+1].Num)
			{
                MyGameData.AchievementData[item.Id].ReachedLevel++;
                JallaRio.Manager.AnalyticsManager.AchievementEvent(item.Id, MyGameData.AchievementData[item.Id].ReachedLevel);
                Achieve(item.Type, item.Id, MyGameData.AchievementData[item.Id].ReachedLevel);
            }
        }
        IEnumerator MinuteUpdate()
        {
            while (true)
            {
                var mins = (int)LoginServerTime.TimeOfDay.TotalMinutes;
                foreach (var val in AchievementConfigs)
                {
                    // Only timing counters that still have levels to reach are recomputed.
                    if (val.Value.Type == AchievementType.TimingCounter && val.Value.AchiLevel.Count > MyGameData.AchievementData[val.Key].ReachedLevel)
                    {
                        clearUp(val.Value);
                        int totalcout = 0;
                        foreach (var v in MyGameData.AchievementData[val.Value.Id].MinCounter)
                        {
                            totalcout += v.Value;

                        }
                        // Num keeps the highest window total seen, while the level check below
                        // uses the current window total.
                        MyGameData.AchievementData[val.Value.Id].Num = Mathf.Max(totalcout, MyGameData.AchievementData[val.Value.Id].Num);
                        if (val.Value.AchiLevel.ContainsKey(MyGameData.AchievementData[val.Value.Id].ReachedLevel + 1)
                            && totalcout >= val.Value.AchiLevel[MyGameData.AchievementData[val.Value.Id].ReachedLevel + 1].Num)
                        {
                            MyGameData.AchievementData[val.Value.Id].ReachedLevel++;
                            Achieve(val.Value.Type, val.Value.Id, MyGameData.AchievementData[val.Value.Id].ReachedLevel);
                            TrackingManager.Init.Achieve(val.Value.Id, MyGameData.AchievementData[val.Value.Id].ReachedLevel);
                        }
                    }
                }

                // Records the time of this pass in the save data after all counters are updated.
                MyGameData.AchievementRecordingTime = LoginServerTime;

                // A realtime wait, so the loop follows wall-clock seconds whatever the time scale.
                yield return new WaitForSecondsRealtime(6);
            }
        }

        #endregion

        #region 领取成就奖励

        /// <summary>
        /// 领取成就奖励
        /// </summary>
        public static bool Reward(int id)
        {
            // Claims advance one level per call and never past the reached level. With 3 reached
            // and 1 rewarded, this makes it 2 rewarded and returns true.
            if (MyGameData.AchievementData[id].RewardLevel < MyGameData.AchievementData[id].ReachedLevel)
            {
                MyGameData.AchievementData[id].RewardLevel++;
                return true;
            }
            return false;
        }
        #endregion
        #region 获取成就数据
        /// <summary>
        /// 获取成就数据
        /// </summary>
        public static void GetAchievement(int id, out AchievementType type, out int num, out int reachedLevel, out int rewardLevel, out int totalNum, out int time, out int diamond, out int exp, out int rewardDiamond, out int rewardExp)
        {
            var speciData = MyGameData.AchievementData[id];
            var config = AchievementConfigs[id];

            reachedLevel = speciData.ReachedLevel;
            rewardLevel = speciData.RewardLevel;
            type = config.Type;
            num = speciData.Num;

            if (config.AchiLevel.ContainsKey(speciData.ReachedLevel + 1))
            {
                totalNum = config.AchiLevel[speciData.ReachedLevel + 1].Num;
                time = config.AchiLevel[speciData.ReachedLevel + 1].Time;
                diamond = config.AchiLevel[speciData.ReachedLevel + 1].Diamond;
                exp = config.AchiLevel[speciData.ReachedLevel + 1].Exp;
            }
            else
            {
                // With every level reached there is no next target, so the goal is int.MaxValue
                // and the rewards are zero.
                totalNum = int.MaxValue;
                time = 0;
                diamond = 0;
                exp = 0;
            }

            // Reward figures come from the next unclaimed level, which can be below the next level
            // to reach.
            if (config.AchiLevel.ContainsKey(rewardLevel + 1))
            {
                rewardDiamond = config.AchiLevel[rewardLevel + 1].Diamond;
                rewardExp = config.AchiLevel[rewardLevel + 1].Exp;
            }
            else
            {
                rewardDiamond = 0;
                rewardExp = 0;
            }
        }
        #endregion
    }
}
