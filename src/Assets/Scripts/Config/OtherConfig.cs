using System.Collections.Generic;

namespace Assets.Farm.Scripts.Config
{
    /// <summary>
    /// 其他配置
    /// </summary>

    public class OtherConfig
    {

        /// <summary>
        /// Holds global tuning values; times are in seconds except ShipTimeMin and ShipTimeMax,
        /// which are in minutes.
        /// </summary>
        public OtherConfig()
        {

        }

        /// <summary>
        /// 每类订单每日订单完成重置的时间间隔（单位：秒）
        /// </summary>
        public int OrderCompleteIntervalSecond { get; set; }

        /// <summary>
        /// 城镇每日刷新的时间间隔（单位：秒）
        /// </summary>
        public int PostRefreshIntervalSecond { get; set; }

        /// <summary>
        /// 市集上架运送货物时间（单位：秒）
        /// </summary>
        public int PostIntervalSecond { get; set; }

        /// <summary>
        /// 市集加速所需钻石
        /// </summary>
        public int PostSpeedUpCost { get; set; }

        /// <summary>
        /// 市集删除物品所需钻石
        /// </summary>
        public int DeleteStallItemCost { get; set; }

        /// <summary>
        /// 定时保存游戏数据的时间间隔（单位：秒）
        /// </summary>
        public int ScheduleSaveGameDataInterval { get; set; }

        /// <summary>
        /// 市集每次扩充槽位（普通模式）所需的钻石
        /// </summary>
        public List<int> StallExpandDiamonds { get; set; }

        /// <summary>
        /// 市集每次扩充槽位（普通模式）所需的普通好友数
        /// </summary>
        public List<int> StallExpandNormalFriends { get; set; }

        /// <summary>
        /// 市集每次扩充槽位（普通模式）所需的Facebook好友数
        /// </summary>
        public List<int> StallExpandFacebookFriends { get; set; }

        /// <summary>
        /// 工厂升级（普通模式）所需的钻石
        /// </summary>
        public List<int> FactoryExpandDiamonds { get; set; }

        /// <summary>
        /// 工厂升级材料
        /// </summary>
        public List<int> ExpandMaterial { get; set; }

        /// <summary>
        /// 使用钻石升级工厂解锁的等级
        /// </summary>
        public int ExpandLevel { get; set; }

        /// <summary>
        /// 绿钻石可解锁商品的等级
        /// </summary>
        public int GreenJewelUnlockLevel { get; set; }

        /// <summary>
        /// 会话时最小时间，小于该值F会重新计算会话次数
        /// </summary>
        public float MinSessionLength { get; set; }

        /// <summary>
        /// 大宝箱刷新时间
        /// </summary>
        public int MapChestRefreshInterval { get; set; }

        /// <summary>
        /// 地图大宝箱最大数量
        /// </summary>
        public int MapChestMaxCount { get; set; }

        /// <summary>
        /// 货船波次花费总货与奖励比例
        /// </summary>
        public float ShipRewardRatio { get; set; }

        /// <summary>
        /// 货船订单钻石奖励
        /// </summary>
        public int ShipDiamondsRewards { get; set; }

        /// <summary>
        /// 货船订单完成率对应奖励
        /// </summary>
        public int RateReward { get; set; }

        /// <summary>
        /// 直接删除物品需要的钻石
        /// </summary>
        public int DeleteShipOrderCost { get; set; }

        /// <summary>
        /// 货船订单出现间隔时间上限（分钟）
        /// </summary>
        public int ShipTimeMax { get; set; }

        /// <summary>
        /// 货船订单出现间隔时间下限（分钟）
        /// </summary>
        public int ShipTimeMin { get; set; }

        /// <summary>
        /// 时间计算公式中x与X的比例
        /// </summary>
        public float TimeXRate { get; set; }

        /// <summary>
        /// 时间计算公式中y与X的比例
        /// </summary>
        public float TimeYRate { get; set; }
    }
}
