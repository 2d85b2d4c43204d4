/*
 * Holds one player's saved farm state as a JSON-serializable object, alongside session-only values
 * marked JsonIgnore that are never written out. Most scalar properties wrap a private field in a
 * setter that returns early when the value is unchanged and otherwise raises IsChanged. Some
 * setters also call GameDataManager.DataChanged with a name so listeners can react. Initialize
 * resets gameplay state to a new-game layout whose lists are sized from ConfigModel tables, then
 * calls InitializeMd5 to snapshot hashes of currency, level, experience, storage levels and stock.
 * Auto-properties and changes made inside collections never touch IsChanged.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Data;
using JallaRio.ServiceClient.Models;
using JallaRio.ServiceClient.StallService;
using Newtonsoft.Json;
using UnityEngine;

public class GameData
{
    /// <summary>
    /// Initialize copies this value into Structure, so every freshly initialized state carries the
    /// current layout number.
    /// </summary>
    public const int StructureVersion = 3;

    /// <summary>
    /// _siloUsed and _barnUsed back runtime counters. Their properties are JsonIgnore, so they are
    /// never saved, and their setters notify GameDataManager without setting IsChanged.
    /// </summary>
    private int _siloUsed;
    private int _barnUsed;

    /// <summary>
    /// The backing fields start false, so both assignments pass the setters' guards. Every new
    /// instance therefore starts with IsChanged true, even before Initialize runs.
    /// </summary>
    public GameData()
    {
        Music = true;
        Sound = true;
    }

    [JsonIgnore]
    public int SiloUsed
    {
        get { return _siloUsed; }
        set
        {
            // An equal value returns early, so assigning the same count again sends no
            // notification.
            if (_siloUsed != value)
            {
                _siloUsed = value;
                GameDataManager.DataChanged("BarnUsed");
            }
        }
    }

    [JsonIgnore]
    public int BarnUsed
    {
        get { return _barnUsed; }
        set
        {
            if (_barnUsed != value)
            {
                _barnUsed = value;
                GameDataManager.DataChanged("WarehouseUsed");
            }
        }
    }

    /// <summary>
    /// Plain auto-property, so assigning it does not raise IsChanged; Initialize sets it to
    /// StructureVersion.
    /// </summary>
    public int Structure { get; set; }

    public int Version { get; set; }

    /// <summary>
    /// Dirty flag set by the guarded setters and by Initialize. Nothing in this class clears it,
    /// and JsonIgnore keeps it out of the saved JSON.
    /// </summary>
    [JsonIgnore]
    public bool IsChanged;

    /// <summary>
    /// Not saved and not created by the constructor or Initialize, so it is null until something
    /// assigns it.
    /// </summary>
    [JsonIgnore]
    public Dictionary<int, int> BuildingCount;

    private int _exp;

    public int Exp
    {
        get { return _exp; }
        set
        {
            // Same-value guard used by every setter of this pattern: assigning the current value
            // returns before IsChanged is touched.
            if (_exp == value)
            {
                return;
            }

            _exp = value;
            IsChanged = true;
        }
    }

    /// <summary>
    /// Starts at 3 from this initializer. Initialize writes 3 to the field directly, bypassing the
    /// setter, and raises IsChanged itself later.
    /// </summary>
    private int _signPoint = 3;

    public int SignPoint
    {
        get { return _signPoint; }
        set
        {
            if (_signPoint == value)
            {
                return;
            }

            _signPoint = value;
            IsChanged = true;
        }
    }

    private bool _pay;

    public bool Pay
    {
        get { return _pay; }
        set
        {
            if (_pay == value)
            {
                return;
            }

            _pay = value;
            IsChanged = true;
        }
    }

    public List<string> PayOrderId { get; set; } = new List<string>();

    //补单记录单条记录字符串是 “orderId,,,的格式”
    public List<string> ReissueId { get; set; } = new List<string>();

    public Dictionary<string, DateTime> NoticeMarkRead { get; set; } = new Dictionary<string, DateTime>();

    private int _treasure;

    public int TreasureProgress
    {
        get { return _treasure; }
        set
        {
            if (_treasure == value)
            {
                return;
            }

            _treasure = value;
            IsChanged = true;
        }
    }

    private int _level;

    public int Level
    {
        get { return _level; }
        set
        {
            // Unlike Exp, a level change also calls GameDataManager.DataChanged after raising
            // IsChanged. Initialize's Level = 1 therefore notifies listeners whenever the level
            // was different.
            if (_level == value)
            {
                return;
            }

            _level = value;
            IsChanged = true;
            GameDataManager.DataChanged("Exp");
        }
    }

    /// <summary>
    /// LevelMd5 and ExpMd5 are hashes written by InitializeMd5. They are JsonIgnore, so after
    /// loading they are null until InitializeMd5 runs.
    /// </summary>
    [JsonIgnore]
    public string LevelMd5 { get; set; }

    [JsonIgnore]
    public string ExpMd5 { get; set; }

    private string _nickName;

    public string NickName
    {
        get { return _nickName; }
        set
        {
            if (_nickName == value)
            {
                return;
            }

            _nickName = value;
            IsChanged = true;

            GameDataManager.DataChanged("NickName");
        }
    }

    public int CropCounter { get; set; } //一共收获农产品数量

    public int ProduceCounter { get; set; } //一共生产生产数量

    public int AnimalProductsCounter { get; set; } //一共生产动物农产品数量

    public int FruitCounter { get; set; } //一共采摘果实数量
    /// <summary>
    /// The four Tmp counters are session-only companions to the saved counters above; JsonIgnore
    /// keeps them out of the save, and Initialize does not reset them.
    /// </summary>
    [JsonIgnore]
    public int CropCounterTmp { get; set; }

    [JsonIgnore]
    public int ProduceCounterTmp { get; set; }

    [JsonIgnore]
    public int AnimalProductsCounterTmp { get; set; }

    [JsonIgnore]
    public int FruitCounterTmp { get; set; }

    public DateTime LastLevelUpRealTime { get; set; }

    public double LastLevelUpGameTime { get; set; }

    public double GameTime { get; set; } = 0;

    /// <summary>
    /// Not saved, so after loading it reads 0 until assigned; Initialize also sets it to 0.
    /// </summary>
    [JsonIgnore]
    public double LastLoginGameTime { get; set; } = 0;

    /// <summary>
    /// Initialize adds one entry with count 0 for every key in ConfigModel.GoodsConfigs, so each
    /// configured goods id has an entry. Changing a count in place does not raise IsChanged.
    /// </summary>
    public Dictionary<int, int> GoodsStock { get; set; } = new Dictionary<int, int>();

    /// <summary>
    /// Hash of the JSON text of GoodsStock, so it depends both on the counts and on the order in
    /// which the dictionary enumerates its entries.
    /// </summary>
    [JsonIgnore]
    public string GoodsStockMd5 { get; set; }

    public List<BuildingData> Buildings { get; set; } = new List<BuildingData>();

    public List<CreatingBuldingData> CreatingBuildings { get; set; } = new List<CreatingBuldingData>();

    /// <summary>
    /// Keyed by the Gid of the building the crop stands on; in Initialize's starter plots,
    /// CropData.BGid equals that key.
    /// </summary>
    public Dictionary<string, CropData> Crops { get; set; } = new Dictionary<string, CropData>();

    public List<FruitData> FruitTrees { get; set; } = new List<FruitData>();

    public List<AnimalData> Animals { get; set; } = new List<AnimalData>();

    public Dictionary<string, FactoryData> Factories { get; set; } = new Dictionary<string, FactoryData>();

    public List<FenceData> Fences { get; set; } = new List<FenceData>();

    public List<DecorationStorageData> DecorationStorage { get; set; } = new List<DecorationStorageData>();

    public Dictionary<int, int> DailyGameTime { get; set; } = new Dictionary<int, int>();

    public MineData MineralsData { get; set; } = new MineData();
    public bool HasOpenMine { get; set; }

    /// <summary>
    /// One flag per map chest slot; Initialize sizes it to
    /// ConfigModel.OtherConfig.MapChestMaxCount, all false.
    /// </summary>
    public List<bool> MapChestActiveOrNot { get; set; } = new List<bool>();

    public DateTime FirstLoginTime { get; set; }
    public DateTime LastRefreshMapChesTime { get; set; }

    private int _money;

    public int Money
    {
        get { return _money; }
        set
        {
            if (_money == value)
            {
                return;
            }

            _money = value;
            IsChanged = true;
        }
    }
    /// <summary>
    /// Not saved. InitializeMd5 resets it to false, and nothing in this class sets it to true.
    /// </summary>
    [JsonIgnore]
    public bool Cheating { get; set; }
    [JsonIgnore]
    public string MoneyMd5 { get; set; }
    [JsonIgnore]
    public string DiamondMd5 { get; set; }

    private int _diamond;

    public int Diamond
    {
        get { return _diamond; }
        set
        {
            if (_diamond == value)
            {
                return;
            }

            _diamond = value;
            IsChanged = true;
        }
    }

    private int _siloLevel;

    /// <summary>
    /// Serialized under the JSON key "BarnLevel" rather than the property name. Changing the
    /// attribute would stop existing saves from filling this property.
    /// </summary>
    [JsonProperty("BarnLevel")]
    public int SiloLevel
    {
        get { return _siloLevel; }
        set
        {
            if (_siloLevel == value)
            {
                return;
            }

            _siloLevel = value;
            IsChanged = true;

            GameDataManager.DataChanged("SiloLevel");
        }
    }

    private int _barnLevel;

    /// <summary>
    /// Serialized under the JSON key "WarehouseLevel"; the same caution about existing saves
    /// applies.
    /// </summary>
    [JsonProperty("WarehouseLevel")]
    public int BarnLevel
    {
        get { return _barnLevel; }
        set
        {
            if (_barnLevel == value)
            {
                return;
            }

            _barnLevel = value;
            IsChanged = true;

            GameDataManager.DataChanged("BarnLevel");
        }
    }

    /// <summary>
    /// Like the other Md5 properties, these are JsonIgnore and are filled only by InitializeMd5.
    /// </summary>
    [JsonIgnore]
    public string BarnLevelMd5 { get; set; }

    [JsonIgnore]
    public string SiloLevelMd5 { get; set; }

    private int _stallBasketCount;

    /// <summary>
    /// Initialize sets this to 6.
    /// </summary>
    public int StallBasketCount
    {
        get { return _stallBasketCount; }
        set
        {
            if (_stallBasketCount == value)
            {
                return;
            }

            _stallBasketCount = value;
            IsChanged = true;
        }
    }

    /// <summary>
    /// Initialize adds one false per ConfigModel.StaticBarrierDatas entry, so the list length
    /// matches that table.
    /// </summary>
    public List<bool> StaticBarrierList { get; set; } = new List<bool>(); //为true的示被清除掉了

    /// <summary>
    /// Has no initializer, so it is null on a new instance until Initialize runs or saved data
    /// fills it.
    /// </summary>
    public Dictionary<string, BarrierData> DynamicBarrierList { get; set; }

    public List<int> TreasureIDs { get; set; } = new List<int>();

    /// <summary>
    /// Initialize creates one entry per ConfigModel.AchievementConfigs key, with ID equal to that
    /// key.
    /// </summary>
    public Dictionary<int, AchievementData> AchievementData { get; set; } = new Dictionary<int, AchievementData>();

    public DateTime AchievementRecordingTime { get; set; }

    /// <summary>
    /// BlockList is sized from ConfigModel.PreviousBlockDatas and NewBlockList from
    /// StaticBlockDatas. Initialize fills both with false.
    /// </summary>
    public List<bool> BlockList { get; set; } = new List<bool>();

    public bool PlanningNewMap { get; set; }

    public List<bool> NewBlockList { get; set; } = new List<bool>();

    /// <summary>
    /// Public field, so it is serialized like the properties. Initialize replaces it with an empty
    /// list and sets CurrentGuideStateNew to Idle, but leaves CurrentGuideState as it was.
    /// </summary>
    public List<GuideState> ExpiredGuideState = new List<GuideState>();

    public GuideState CurrentGuideState;

    public GuideState CurrentGuideStateNew;

    private bool _music;

    public bool Music
    {
        get { return _music; }
        set
        {
            if (_music == value)
            {
                return;
            }

            _music = value;
            IsChanged = true;
        }
    }

    private bool _sound;

    public bool Sound
    {
        get { return _sound; }
        set
        {
            if (_sound == value)
            {
                return;
            }

            _sound = value;
            IsChanged = true;
        }
    }

    /// <summary>
    /// Among the private fields from here down, Initialize resets only exit time, last post time
    /// and the last-order fields. Account ids, rating flags, country, launch count, the refresh
    /// time and the Facebook data keep their values.
    /// </summary>
    private bool _cancelRateUs;

    private bool _isRateUs;
    private bool _isRateReward;
    private string _country;
    private DateTime _popupRateTime;
    private DateTime _vungleTime;

    private int _launchCount;

    private string _guestId; //游客Id

    private string _socialId; //第三方社交平台id

    private string _socialPlatform; //第三方id类型 Facebook,Google

    private string _dataId; //服务器唯一id，无法修改

    private string _uId; //账号id，可以更改

    private DateTime _exitTime;

    private DateTime _lastOrderCompletedTime;

    private int _lastOrderExp;

    private int _lastOrderMoney;

    public Dictionary<string, DateTime> Sign = new Dictionary<string, DateTime>();

    public List<Order> OrderList = new List<Order>();

    private DateTime _lastPostTime;

    private DateTime _lastRefreshPostTime;

    /// <summary>
    /// 日志报告级别
    /// </summary>
    private int _logLevel;

    public Dictionary<int, StallItem> MyStallItemList = new Dictionary<int, StallItem>();

    public UserHabit UserHabit { get; set; }

    /// <summary>
    /// Neither ranking dictionary is reset by Initialize, so both survive a reset on an existing
    /// instance.
    /// </summary>
    public Dictionary<LeaderboardCategory, HistoryRank> HistoryRanksDay0 = new Dictionary<LeaderboardCategory, HistoryRank>();

    public Dictionary<LeaderboardCategory, HistoryRank> HistoryRanksDay1 = new Dictionary<LeaderboardCategory, HistoryRank>();

    public string DataId
    {
        get { return _dataId; }
        set
        {
            if (_dataId == value)
            {
                return;
            }

            _dataId = value;
            IsChanged = true;
        }
    }

    public string UId
    {
        get { return _uId; }
        set
        {
            if (_uId == value)
            {
                return;
            }

            _uId = value;
            IsChanged = true;
        }
    }

    public string SocialPlatform
    {
        get { return _socialPlatform; }
        set
        {
            if (_socialPlatform == value)
            {
                return;
            }

            _socialPlatform = value;
            IsChanged = true;
        }
    }

    public string GuestId
    {
        get { return _guestId; }
        set
        {
            if (_guestId == value)
            {
                return;
            }

            _guestId = value;
            IsChanged = true;
        }
    }

    public string SocialId
    {
        get { return _socialId; }
        set
        {
            if (_socialId == value)
            {
                return;
            }

            _socialId = value;
            IsChanged = true;
        }
    }

    public int LaunchCount
    {
        get { return _launchCount; }
        set
        {
            if (_launchCount == value)
            {
                return;
            }

            _launchCount = value;
            IsChanged = true;
        }
    }

    public DateTime VungleTime
    {
        get { return _vungleTime; }
        set
        {
            if (_vungleTime == value)
            {
                return;
            }

            _vungleTime = value;
            IsChanged = true;
        }
    }

    public DateTime PopupRateTime
    {
        get { return _popupRateTime; }
        set
        {
            if (_popupRateTime == value)
            {
                return;
            }

            _popupRateTime = value;
            IsChanged = true;
        }
    }

    public string Country
    {
        get { return _country; }
        set
        {
            if (_country == value)
            {
                return;
            }

            _country = value;
            IsChanged = true;
        }
    }

    public bool IsRateUs
    {
        get { return _isRateUs; }
        set
        {
            if (_isRateUs == value)
            {
                return;
            }

            _isRateUs = value;
            IsChanged = true;
        }
    }

    public bool IsRateReward
    {
        get { return _isRateReward; }
        set
        {
            if (_isRateReward == value)
            {
                return;
            }

            _isRateReward = value;
            IsChanged = true;
        }
    }

    public bool CancelRateUs
    {
        get { return _cancelRateUs; }
        set
        {
            if (_cancelRateUs == value)
            {
                return;
            }

            _cancelRateUs = value;
            IsChanged = true;
        }
    }

    public DateTime ExitTime
    {
        get { return _exitTime; }
        set
        {
            if (_exitTime == value)
            {
                return;
            }

            _exitTime = value;
            IsChanged = true;
        }
    }

    public DateTime LastOrderCompletedTime
    {
        get { return _lastOrderCompletedTime; }
        set
        {
            if (_lastOrderCompletedTime == value)
            {
                return;
            }

            _lastOrderCompletedTime = value;
            IsChanged = true;
        }
    }

    public int LastOrderExp
    {
        get { return _lastOrderExp; }
        set
        {
            if (_lastOrderExp == value)
            {
                return;
            }

            _lastOrderExp = value;
            IsChanged = true;
        }
    }

    public int LastOrderMoney
    {
        get { return _lastOrderMoney; }
        set
        {
            if (_lastOrderMoney == value)
            {
                return;
            }

            _lastOrderMoney = value;
            IsChanged = true;
        }
    }

    public DateTime LastPostTime
    {
        get { return _lastPostTime; }
        set
        {
            if (_lastPostTime == value)
            {
                return;
            }

            _lastPostTime = value;
            IsChanged = true;
        }
    }

    public DateTime LastRefreshPostTime
    {
        get { return _lastRefreshPostTime; }
        set
        {
            if (_lastRefreshPostTime == value)
            {
                return;
            }

            _lastRefreshPostTime = value;
            IsChanged = true;
        }
    }

    private string _facebookToken;

    /// <summary>
    /// Facebook登录token
    /// </summary>
    public string FacebookToken
    {
        get { return _facebookToken; }
        set
        {
            if (_facebookToken == value)
            {
                return;
            }

            _facebookToken = value;
            IsChanged = true;
        }
    }

    private double _facebookTokenExpirationDateTime;

    /// <summary>
    /// FacebookToken失效时间
    /// </summary>
    public double FacebookTokenExpirationDateTime
    {
        get { return _facebookTokenExpirationDateTime; }
        set
        {
            // Changes smaller than 0.01 are ignored. For example, going from 1000.000 to 1000.005
            // keeps the old value and leaves IsChanged alone, while 1000.02 is stored.
            if (Math.Abs(_facebookTokenExpirationDateTime - value) < 0.01)
            {
                return;
            }

            _facebookTokenExpirationDateTime = value;
            IsChanged = true;
        }
    }

    private DateTime _lastGetFreeRouletteTime;

    /// <summary>
    /// 上次领取免费转盘的时间
    /// </summary>
    public DateTime LastGetFreeRouletteTime
    {
        get { return _lastGetFreeRouletteTime; }
        set
        {
            if (_lastGetFreeRouletteTime == value)
            {
                return;
            }

            _lastGetFreeRouletteTime = value;
            IsChanged = true;
        }
    }

    public RouletteData RouletteData { get; set; } = new RouletteData();

    public RewardItem VideoAdReward { get; set; }

    public DateTime LastVideoViewTime { get; set; }

    public int VideoViewCountToday { get; set; }

    public List<WharfData> WharfDatas { get; set; } = new List<WharfData>();

    public List<ShipOrderData> ShipOrderDatas { get; set; } = new List<ShipOrderData>();

    private int _shippingScore;

    public int ShippingScore
    {
        get { return _shippingScore; }
        set
        {
            if (_shippingScore == value)
            {
                return;
            }

            _shippingScore = value;
            // The change time is taken from GameDataManager.LoginServerTime converted to UTC
            // ticks. The timestamp moves only when the score actually differs.
            ShippingTimestamp = GameDataManager.LoginServerTime.ToUniversalTime().Ticks;
            IsChanged = true;

            GameDataManager.DataChanged("ShippingScore");
        }
    }

    /// <summary>
    /// The setter is private, so within this class only the ShippingScore setter changes it.
    /// </summary>
    public long ShippingTimestamp { get; private set; }

    public long LastReadMessageTimeStamp { get; set; }

    public bool ChatEnable { get; set; } = true;

    public bool ChatPopup { get; set; } = true;

    public int Avatar { get; set; }

    public string CustomAvatar { get; set; }
    [JsonIgnore]
    public bool WaterEffectEnable { get; set; }

    [JsonIgnore]
    public int QualityLevel { get; set; }

    /// <summary>
    /// Public field, so it is serialized; Initialize replaces it with a new empty instance.
    /// </summary>
    public DictionaryList<string, JallaRio.Data.ContactData> contactList = new DictionaryList<string, JallaRio.Data.ContactData>();

    /// <summary>
    /// Snapshots hashes of the current protected values and clears Cheating. Each int is hashed
    /// from BitConverter.GetBytes, its four bytes in the machine's byte order, and GoodsStock is
    /// hashed from its JSON text. Call it only after those values hold their intended state; hashes
    /// taken earlier describe the old values.
    /// </summary>
    public void InitializeMd5()
    {
        MoneyMd5 = MD5.Compute(BitConverter.GetBytes(Money));
        DiamondMd5 = MD5.Compute(BitConverter.GetBytes(Diamond));
        LevelMd5 = MD5.Compute(BitConverter.GetBytes(Level));
        ExpMd5 = MD5.Compute(BitConverter.GetBytes(Exp));
        BarnLevelMd5 = MD5.Compute(BitConverter.GetBytes(BarnLevel));
        SiloLevelMd5 = MD5.Compute(BitConverter.GetBytes(SiloLevel));
        GoodsStockMd5 = MD5.ComputeString(JsonConvert.SerializeObject(GoodsStock));
        Cheating = false;
    }

    /// <summary>
    /// Resets gameplay state to a new game: starting money and diamonds, level 1, empty stock and
    /// buildings, and flag lists sized from ConfigModel. Assignments go through the guarded
    /// setters, so changed values raise IsChanged, and Level, NickName and the storage levels also
    /// notify GameDataManager. ConfigModel's tables must be available, because their counts size
    /// the lists.
    /// </summary>
    public void Initialize()
    {
        // Written to the field, so the setter and its IsChanged update are bypassed.
        _signPoint = 3;
        Structure = StructureVersion;
        Version = 0;
        Exp = 0;
        TreasureProgress = 0;
        Level = 1;
        NickName = "Player";
        Money = 300;
        Diamond = 35;
        SiloLevel = 0;
        BarnLevel = 0;
        StallBasketCount = 6;
        DailyGameTime = new Dictionary<int, int>();
        PayOrderId = new List<string>();
        ReissueId = new List<string>();
        Pay = false;
        CropCounter = 0;
        ProduceCounter = 0;
        AnimalProductsCounter = 0;
        FruitCounter = 0;
        NoticeMarkRead = new Dictionary<string, DateTime>();
        ChatEnable = true;
        ChatPopup = true;
        ExpiredGuideState = new List<GuideState>();

        StaticBarrierList = new List<bool>();
        for (int i = 0; i < ConfigModel.StaticBarrierDatas.Count; i++)
        {
            StaticBarrierList.Add(false);
        }

        DynamicBarrierList = new Dictionary<string, BarrierData>();

        AchievementData = new Dictionary<int, AchievementData>();

        // AchievementData was just recreated empty and the config keys are dictionary keys, so Add
        // cannot meet a duplicate key here.
        foreach (KeyValuePair<int, AchievementConfig> its in ConfigModel.AchievementConfigs)
        {
            AchievementData.Add(its.Key, new AchievementData()
            {
                ID = its.Key,
            });
        }

        AchievementRecordingTime = new DateTime();

        BlockList = new List<bool>();
        for (int i = 0; i < ConfigModel.PreviousBlockDatas.Count; i++)
        {
            BlockList.Add(false);
        }

        NewBlockList = new List<bool>();
        for (int i = 0; i < ConfigModel.StaticBlockDatas.Count; i++)
        {
            NewBlockList.Add(false);
        }

        GoodsStock = new Dictionary<int, int>();
        foreach (KeyValuePair<int, GoodsConfig> goodsDataPair in ConfigModel.GoodsConfigs)
        {
            // GoodsStock is also rebuilt empty first, so each config key is added exactly once.
            GoodsStock.Add(goodsDataPair.Key, 0);
        }

        Buildings = new List<BuildingData>();
        CreatingBuildings = new List<CreatingBuldingData>();
        Crops = new Dictionary<string, CropData>();

        // With r running 0 to 2 and c only 0, this creates three starter plots with building Id 0.
        // TPos is (65,72), (65,73) and (65,74). Since dir takes 1, 2, 3, Ro is 90, 0, 90.
        int dir = 1;
        for (int r = 0; r < 3; r++)
        {
            for (int c = 0; c < 1; c++)
            {
                // Each plot gets a new Gid that links its BuildingData to its CropData entry in
                // Crops.
                string id = GuidHelper.New;
                Buildings.Add(new BuildingData
                {
                    Id = 0,
                    Gid = id,
                    Ro = (dir % 2) * 90,
                    TPos = new Vector2(65 - c, 72 + r)
                });

                Crops.Add(id, new CropData
                {
                    BGid = id,
                    Id = 0,
                    STime = new DateTime(2000, 1, 1)
                });
                dir++;
            }
        }

        MapChestActiveOrNot = new List<bool>();
        for (int i = 0; i < ConfigModel.OtherConfig.MapChestMaxCount; i++)
        {
            MapChestActiveOrNot.Add(false);
        }

        HasOpenMine = false;
        MineralsData = new MineData();
        TreasureIDs = new List<int>();

        FruitTrees = new List<FruitData>();
        Animals = new List<AnimalData>();
        Factories = new Dictionary<string, FactoryData>();
        Fences = new List<FenceData>();

        DecorationStorage = new List<DecorationStorageData>();

        OrderList = new List<Order>();

        MyStallItemList = new Dictionary<int, StallItem>();

        // The exit, last-order and last-post values go through their setters, so each one raises
        // IsChanged only if it held something else.
        ExitTime = default(DateTime);
        LastOrderCompletedTime = default(DateTime);
        LastOrderExp = 0;
        LastOrderMoney = 0;
        LastPostTime = default(DateTime);

        CurrentGuideStateNew = GuideState.Idle;

        UserHabit = null;

        // Set explicitly, because direct field writes and setters given a value they already hold
        // would otherwise leave the flag unchanged.
        IsChanged = true;

        GameTime = 0;
        LastLoginGameTime = 0;

        LastLevelUpGameTime = 0;
        // Both times take GameDataManager.LoginServerTime as it stands at the moment Initialize
        // runs.
        LastLevelUpRealTime = GameDataManager.LoginServerTime;

        //最后一次刷新刷新地图箱子时间
        LastRefreshMapChesTime = GameDataManager.LoginServerTime;

        Sign = new Dictionary<string, DateTime>();
        RouletteData = new RouletteData();

        WharfDatas = new List<WharfData>();
        ShipOrderDatas = new List<ShipOrderData>();
        VideoAdReward = null;
        VideoViewCountToday = 0;
        LastVideoViewTime = DateTime.MinValue;
        contactList = new DictionaryList<string, JallaRio.Data.ContactData>();
        // Runs last, so the hashes describe the starting values just assigned.
        InitializeMd5();
    }

    /// <summary>
    /// Returns a new-game state built by the constructor and Initialize, with Structure equal to
    /// StructureVersion.
    /// </summary>
    public static GameData RestoreFromOldStructure(int oldStructureVersion)
    {
        GameData gd = new GameData();
        gd.Initialize();
        return gd;
    }
}
