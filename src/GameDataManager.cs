using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 每块土地信息
/// </summary>
public class BuildingData
{
    /// <summary>
    /// 建筑物ID
    /// </summary>
    public int Id;
    /// <summary>
    /// Gid is the text id the other save records point to through BGid.
    /// </summary>
    public string Gid;
    /// <summary>
    /// 旋转
    /// </summary>
    public int Ro;
    /// <summary>
    /// 位置信息
    /// </summary>
    public Vector2 TPos;

    /// <summary>
    /// 编辑时使用
    /// </summary>
    [JsonIgnore]
    public Vector2 EditPos;

    /// <summary>
    /// 编辑时使用
    /// </summary>
    [JsonIgnore]
    public int EditRo;

    [JsonIgnore]
    public bool Intrinsic;

    [JsonIgnore]
    public bool CanReset;

    /// <summary>
    /// Call before editing so Restore can return the position and rotation; these fields are not
    /// serialized.
    /// </summary>
    public void CreateBackup()
    {
        EditPos = TPos;
        EditRo = Ro;
        Intrinsic = true;
        CanReset = true;
    }

    public void Restore()
    {
        TPos = EditPos;
        Ro = EditRo;
    }
}

/// <summary>
/// 正在建造的建筑信息
/// </summary>
public class CreatingBuldingData
{
    public string BGid;
    public DateTime STime;

    public DateTime CTime;
}

/// <summary>
/// 每块土地信息
/// </summary>
public class CropData
{
    /// <summary>
    /// 建筑物ID
    /// </summary>
    public int Id;
    public string BGid;
    public DateTime STime;

    public DateTime CTime;
}

/// <summary>
/// 果树状态
/// </summary>
public class FruitData
{
    public int Id;
    public string BGid;
    public int HavestTimes;
    public int State;

    public System.Collections.Generic.List<int> FruitCounts;
    public System.DateTime STime;
    public System.DateTime CTime;
}


/// <summary>
/// 牲畜数据
/// </summary>
public class AnimalData
{
    public int Id;
    public string BGid;
    public AnimalState State;
    public Vector3 WPos;
    public Vector3 Angle;
    public DateTime STime;
}

/// <summary>
/// 加工房数据
/// </summary>
public class FactoryData
{
    public string BGid;
    public List<int> PIDs;
    public List<int> CIDs;
    /// <summary>
    /// 生产槽数
    /// </summary>    
    public int MaxSlots;
    public DateTime STime;
    public DateTime CTime;

    public static FactoryData New(string bGid)
    {
        // MaxValue times mark an idle factory with no production running; it starts with two
        // slots.
        return new FactoryData()
        {
            BGid = bGid,
            CIDs = new List<int>(),
            PIDs = new List<int>(),
            CTime = DateTime.MaxValue,
            STime = DateTime.MaxValue,
            MaxSlots = 2
        };
    }
}

/// <summary>
/// 单个障碍物信息
/// </summary>
public class BarrierData
{
    public String PrefabName;
    public Vector2 TilePosition;

    /// <summary>
    /// 缩放比例
    /// </summary>
    public Vector3 Scale;

    /// <summary>
    /// 角度
    /// </summary>
    public Vector3 Angle;

    /// <summary>
    /// 海拔
    /// </summary>
    public float Y;
}

/// <summary>
/// 障碍物列表
/// </summary>
public class BarrierList
{
    public List<BarrierData> List;
}

/// <summary>
/// 障碍物克隆池
/// </summary>
public class BlockData
{
    public String PrefabName;
    public Vector2 TilePosition;

    /// <summary>
    /// 角度
    /// </summary>
    public Vector3 Angle;

    /// <summary>
    /// 海拔
    /// </summary>
    public float Y;
}

/// <summary>
/// 障碍物列表
/// </summary>
public class BlockList
{
    public List<BlockData> List;
}

/// <summary>
/// 单个成就的数据
/// </summary>
public class AchievementData
{
    public int ID;//成就id
    public int Num;//成就数
    public int ReachedLevel;//达成的成绩等级
    public int RewardLevel;//奖励的成绩等级
    /// <summary>
    /// Key is the minute of the server day, value is the count added in that minute.
    /// </summary>
    public Dictionary<int, int> MinCounter;//用于计时器的需要具体到分钟
    public DateTime LastCounterTime;//最后计数的时间
    public AchievementData()
    {
        this.MinCounter = new Dictionary<int, int>();
    }

}


/// <summary>
/// 围墙信息
/// </summary>
public class FenceData
{
    public string BGid;
    /// <summary>
    /// 是不是拐角
    /// </summary>
    public bool IsCorner;

    /// <summary>
    /// 连接到的其他围墙
    /// </summary>
    public int[] Conects;

    public static FenceData New(string bGid)
    {
        return new FenceData()
        {
            BGid = bGid,
            IsCorner = false,
            Conects = new int[4]
        };
    }
}

/// <summary>
/// 装饰物仓库信息
/// </summary>
public class DecorationStorageData
{
    public int ID; //装饰物ID
    public int StorageCount;//仓库内的数量
    public int TotalCount; //放置在场景内的数量
}

/// <summary>
/// 采矿车数据
/// </summary>
public class MineData
{
    /// <summary>    
    /// 状态
    /// </summary>
    public Assets.Farm.Scripts.Controller.MineState State;
    /// <summary>
    /// 损坏的工具ID
    /// </summary>
    public int ToolId;
    /// <summary>
    /// 矿车采集到的东西（商品ID）
    /// </summary>
    public List<int> GoodsIds = new List<int>();
    /// <summary>
    /// 状态变化时间点
    /// </summary>
    public DateTime CTime;
}

/// <summary>
/// 永久码头数据
/// </summary>
public class WharfData
{
    public int Id;
    public Assets.Farm.Scripts.Controller.WharfState State;
    public DateTime CTime;
}

/// <summary>
/// 船上货物数据
/// </summary>
public class ShipOrderData
{
    /// <summary>
    /// 码头建筑物ID
    /// </summary>
    public int WharfBuildingId;
    public int NpcId;
    public int NpcWoadId;
    public DateTime CTime;
    public int NeededGoodsId;
    public int NeededGoodsAmount;
    public int NeededHours;
    public int ExpAmount;
    public int CoinAmount;
    public int SpecialRewardId;
    public int SpecialRewardAmount;
    public int RewardShipTradeScore;

    /// <summary>
    /// 为了防止在收获时出现网络延迟而重复领取
    /// </summary>
    public bool GettingReward = false;

    public int ExtraRate = 0;
}

/// <summary>
/// 每局排行榜奖励历史记录
/// </summary>
public class HistoryRank
{
    public int Rank;
    public DateTime Time;

    /// <summary>
    /// Returns a separate copy so edits to it leave the history entry unchanged.
    /// </summary>
    public HistoryRank Clone()
    {
        return new HistoryRank {Rank = Rank, Time = Time};
    }
}

/// <summary>
/// 轮盘数据
/// </summary>
public class RouletteData
{
    /// <summary>
    ///  一天玩了多少次
    /// </summary>
    public int PlayRouletteTimesOneDay;

    /// <summary>
    /// 之前通过广告转盘的奖励
    /// </summary>
    public int RewardIndex = 0;

    /// <summary>
    /// 上一次需要的工具数量
    /// </summary>
    public int LastNeededToolAmount = 0;

    public bool UnGetReward = false;

    /// <summary>
    /// 内容ID列表
    /// </summary>
    public List<int> Ids;

    /// <summary>
    /// 刷新次数列表
    /// </summary>
    public List<int> WashedIndex;

    /// <summary>
    /// 要兑换的货物数量
    /// </summary>
    public List<int> Amounts;

    /// <summary>
    /// 使用钻石刷新次数
    /// </summary>
    public int CoinRefreshCount;

    /// <summary>
    /// 使用钻石刷新消耗的钻石数量
    /// </summary>
    public int CoinCost;

    /// <summary>
    /// Lists start empty, never null, so callers can add without checks.
    /// </summary>
    public RouletteData()
    {
        PlayRouletteTimesOneDay = 0;
        Ids = new List<int>();
        WashedIndex = new List<int>();
        Amounts = new List<int>();
    }
}
