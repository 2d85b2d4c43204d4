/*
 * Keeps the pools of goods that map treasure chests can hold and decides which chests are shown
 * and where. On start, the per-slot flags in GameData.MapChestActiveOrNot are sized to
 * MapChestMaxCount. The goods configs are then sorted into per-type lists and trimmed to the
 * player's level, and RefreshChest runs. RefreshChest splits the child chest objects into active
 * and inactive lists by those flags. It turns on one inactive chest per refresh interval elapsed
 * since the last refresh time, and places the active chests on distinct spots from a fixed table.
 * The static RandomChestContent rolls a chest's reward from MapChestConfigs and picks a goods id
 * from the singleton's lists, so an instance must have run Awake first.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;
using Debug = UUNI.Utilities.Debugger;

namespace Assets.Farm.Scripts.Manager
{
    public class MapChestManager : MonoBehaviour
    {
        /// <summary>
        /// Working copy of GameData.LastRefreshMapChesTime; both are always written together so the
        /// elapsed-interval count in RefreshChest stays in step with the saved value.
        /// </summary>
        private DateTime _lastRefeshTime;
        /// <summary>
        /// Goods pools by type, filled by SortGoodsIds and read by the GetRandom methods and
        /// RandomChestContent; Barry goods share FruitIds.
        /// </summary>
        public List<GoodsConfig> CropIds;
        public List<GoodsConfig> FruitIds;
        public List<GoodsConfig> ProductIds;
        public List<GoodsConfig> BarrierTools;
        public List<GoodsConfig> UpgradeTools;
        public List<GoodsConfig> ReclaimTools;
        /// <summary>
        /// Set in Awake; RandomChestContent reads the lists through it, so calling that before any
        /// instance wakes fails.
        /// </summary>
        private static MapChestManager _instance;

        /// <summary>
        /// Rebuilt on every RefreshChest and HideChests call; the index in these lists is not the
        /// child index, since newly activated chests are appended in random order.
        /// </summary>
        public List<MapTreasureChestController> ActiveMapTreasureChestControllers =
            new List<MapTreasureChestController>();

        public List<MapTreasureChestController> DeactiveMapTreasureChestControllers =
            new List<MapTreasureChestController>();

        public static MapChestManager Instance => _instance;
        /// <summary>
        /// Set when the app is paused outside visitor mode; it makes the next RefreshChest keep the
        /// spots of chests that were already out and place only new ones.
        /// </summary>
        public bool IsPauseBack { get; set; }

        /// <summary>
        /// Ten fixed spawn spots; the same index selects the matching rotation in _rotationY and is
        /// passed to the chest as its position index, so both arrays must keep the same length and
        /// order.
        /// </summary>
        private static Vector3[] _mapWorldPositions = new Vector3[]
        {
            new Vector3(536, 11.22f, 505.94f),
            new Vector3(618.1f, 11.53f, 571.79f),
            new Vector3(560.55f, 11.04f, 603.35f),
            new Vector3(608.36f, 10.97f, 536.07f),
            new Vector3(599.27f, 11.38f, 500.80f),
            new Vector3(594.56f, 11.13f, 461.30f),
            new Vector3(480.18f, 11.77f, 522.08f),
            new Vector3(466.57f, 11.83f, 559.06f),
            new Vector3(466.80f, 11.80f, 586.90f),
            new Vector3(484.17f, 11.84f, 578.27f),
        };

        /// <summary>
        /// Y rotation for each spot in _mapWorldPositions, matched by index.
        /// </summary>
        private static int[] _rotationY = {0, 90, 90, 90, 90, 90, 90, 90, 90, 90};

        /// <summary>
        /// Creates empty lists; must run before SortGoodsIds, which only appends and would
        /// otherwise add duplicates or hit null lists.
        /// </summary>
        public void Initialize()
        {
            CropIds = new List<GoodsConfig>();
            FruitIds = new List<GoodsConfig>();
            ProductIds = new List<GoodsConfig>();
            BarrierTools = new List<GoodsConfig>();
            UpgradeTools = new List<GoodsConfig>();
            ReclaimTools = new List<GoodsConfig>();
        }

        /// <summary>
        /// Routes every goods config into its type list; tool lists are filled only here, while
        /// OnLevelUp rebuilds only crops, fruits and products.
        /// </summary>
        public void SortGoodsIds()
        {
            foreach (var keyValuePair in ConfigModel.GoodsConfigs)
            {
                switch (keyValuePair.Value.Type)
                {
                    case TypeId.Default:
                        break;
                    case TypeId.Crop:
                        CropIds.Add(keyValuePair.Value);
                        break;
                    case TypeId.Fruit:
                        FruitIds.Add(keyValuePair.Value);
                        break;
                    case TypeId.Barry:
                        FruitIds.Add(keyValuePair.Value);
                        break;
                    case TypeId.Product:
                        ProductIds.Add(keyValuePair.Value);
                        break;
                    case TypeId.BarrierTool:
                        BarrierTools.Add(keyValuePair.Value);
                        break;
                    case TypeId.UpgradeTool:
                        UpgradeTools.Add(keyValuePair.Value);
                        break;
                    case TypeId.ReclaimTool:
                        ReclaimTools.Add(keyValuePair.Value);
                        break;
                    default:
                        // A type with no case here stops sorting with an exception, so any new
                        // TypeId must be handled before it appears in the goods configs.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Drops crops, fruits and products above the current level; tool lists are left
        /// unfiltered.
        /// </summary>
        public void CurrentLevelGoodsIdsFilter()
        {
            // Walks each list from the end so removing an entry does not shift the ones still to
            // be checked.
            for (int i = CropIds.Count - 1; i > -1; i--)
            {
                if (CropIds[i].Level > GameDataManager.MyGameData.Level)
                {
                    CropIds.Remove(CropIds[i]);
                }
            }

            for (int i = FruitIds.Count - 1; i > -1; i--)
            {
                if (FruitIds[i].Level > GameDataManager.MyGameData.Level)
                {
                    FruitIds.Remove(FruitIds[i]);
                }
            }

            for (int i = ProductIds.Count - 1; i > -1; i--)
            {
                if (ProductIds[i].Level > GameDataManager.MyGameData.Level)
                {
                    ProductIds.Remove(ProductIds[i]);
                }
            }
        }

        /// <summary>
        /// Runs on GameDataManager.LevelChanged; it rebuilds the level-dependent pools from the
        /// full config and refilters them, so goods unlocked by the new level become available.
        /// </summary>
        public void OnLevelUp(int value, float delay)
        {
            // The wharf order lists are emptied here along with the chest pools.
            WharfOrderSceneController.FilteredLowDegreeGoodsIds = new List<int>();
            WharfOrderSceneController.FilteredMiddleDegreeGoodsIds = new List<int>();
            WharfOrderSceneController.FilteredHighDegreeGoodsIds = new List<int>();
            CropIds = new List<GoodsConfig>();
            FruitIds = new List<GoodsConfig>();
            ProductIds = new List<GoodsConfig>();

            foreach (var config in ConfigModel.GoodsConfigs)
            {
                switch (config.Value.Type)
                {
                    case TypeId.Default:
                        break;
                    case TypeId.Crop:
                        CropIds.Add(config.Value);
                        break;
                    case TypeId.Fruit:
                        FruitIds.Add(config.Value);
                        break;
                    case TypeId.Barry:
                        FruitIds.Add(config.Value);
                        break;
                    case TypeId.Product:
                        ProductIds.Add(config.Value);
                        break;
                }
            }

            // Without this filter the rebuilt lists would hold goods of every level.
            CurrentLevelGoodsIdsFilter();
        }

        /// <summary>
        /// Must run after the flags list has been sized, since child i is read for every flag and
        /// the child count must be at least the flag count.
        /// </summary>
        public void RefreshChest()
        {
            // Visitors see no chests: every child is hidden and no lists or times change.
            if (GameDataManager.VisitorMode)
            {
                if (transform == null) return;
                for (var i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
                return;
            }
            // The lists are rebuilt from the saved flags each time, so repeated calls do not pile
            // up controllers.
            ActiveMapTreasureChestControllers.Clear();
            DeactiveMapTreasureChestControllers.Clear();
            for (int i = 0; i < GameDataManager.GameData.MapChestActiveOrNot.Count; i++)
            {
                var mapTreasureChestController = transform.GetChild(i).GetComponent<MapTreasureChestController>();
                if (GameDataManager.GameData.MapChestActiveOrNot[i])
                {
                    ActiveMapTreasureChestControllers.Add(mapTreasureChestController);
                }
                else
                {
                    mapTreasureChestController.gameObject.SetActive(false);
                    DeactiveMapTreasureChestControllers.Add(mapTreasureChestController);
                }
            }

            int currentCount = 0;
            //目前可用数量
            if (IsPauseBack)
            {
                if (ActiveMapTreasureChestControllers.Count > 0)
                {
                    for (int i = 0; i < ActiveMapTreasureChestControllers.Count; i++)
                    {
                        // Chests already out are reinitialized with no spot and index -1 before
                        // new spots are drawn.
                        ActiveMapTreasureChestControllers[i].Initialize(Vector3.zero, 0, -1);
                    }

                    // With every chest already active there is nothing to add or place.
                    if (ActiveMapTreasureChestControllers.Count ==
                        ConfigModel.OtherConfig.MapChestMaxCount)
                    {
                        return;
                    }
                }

                // Remembers how many chests were active before this refresh; the pause-back
                // placement below starts at this index.
                currentCount = ActiveMapTreasureChestControllers.Count;
            }

            // Time only counts toward new chests while some chest is still hidden.
            if (DeactiveMapTreasureChestControllers.Count > 0)
            {
                // The gap is taken from the last refresh time to the server login time, in
                // minutes.
                var totalSeconds =
                    (GameDataManager.LoginServerTime - _lastRefeshTime)
                    .TotalMinutes;
                var mapChestRefreshInterval =
                    ConfigModel.OtherConfig.MapChestRefreshInterval;
                Debug.Debug("TotalSeconds" + totalSeconds);
                if (totalSeconds >= mapChestRefreshInterval)
                {
                    // One chest is activated per whole interval elapsed, and the saved time
                    // advances by that many intervals rather than jumping to the login time.
                    var count = (int) totalSeconds / mapChestRefreshInterval;
                    GameDataManager.GameData.LastRefreshMapChesTime =
                        _lastRefeshTime.AddMinutes(count * mapChestRefreshInterval);
                    _lastRefeshTime =
                        _lastRefeshTime.AddMinutes(count * mapChestRefreshInterval);
                    Debug.Debug("count__________" + count);

                    // Each pass moves a random hidden chest to the end of the active list; the
                    // loop stops early once none are hidden, so a long absence cannot overdraw.
                    for (int i = 0; i < count; i++)
                    {
                        var randomId =
                            Random.Range(0,
                                DeactiveMapTreasureChestControllers.Count);
                        ActiveMapTreasureChestControllers.Add(
                            DeactiveMapTreasureChestControllers[randomId]);
                        DeactiveMapTreasureChestControllers.RemoveAt(randomId);
                        if (DeactiveMapTreasureChestControllers.Count < 1)
                        {
                            break;
                        }
                    }

                    // Once all chests are out, the clock restarts from the login time, so no time
                    // banks up while nothing can spawn.
                    if (ActiveMapTreasureChestControllers.Count ==
                        ConfigModel.OtherConfig.MapChestMaxCount)
                    {
                        GameDataManager.GameData.LastRefreshMapChesTime =
                            GameDataManager.LoginServerTime;
                        _lastRefeshTime = GameDataManager.GameData.LastRefreshMapChesTime;
                    }
                }
            }
            else
            {
                // With no hidden chest the refresh clock is kept at the login time.
                GameDataManager.GameData.LastRefreshMapChesTime =
                    GameDataManager.LoginServerTime;
                _lastRefeshTime = GameDataManager.GameData.LastRefreshMapChesTime;
            }

            // After a pause, only the newly activated chests get spots. Each spot is drawn again
            // until it differs from the PositionIndex of every chest that already has a spot.
            if (IsPauseBack && currentCount <= ActiveMapTreasureChestControllers.Count && currentCount != 0)
            {
                // Only indices from currentCount onward are the chests activated in this call.
                for (int i = currentCount; i < ActiveMapTreasureChestControllers.Count; i++)
                {
                    var isSameLocation = false;
                    var randomIndex = 0;
                    do
                    {
                        isSameLocation = false;
                        // Spot indices 0 to 9, since the int Random.Range upper bound is
                        // exclusive; the loop can end only while fewer than ten spots are taken.
                        randomIndex = Random.Range(0, 10);

                        for (int j = 0; j < i; j++)
                        {
                            if (randomIndex == ActiveMapTreasureChestControllers[j].PositionIndex)
                            {
                                isSameLocation = true;
                                break;
                            }
                        }
                    } while (isSameLocation);

                    ActiveMapTreasureChestControllers[i].Initialize(_mapWorldPositions[randomIndex],
                        _rotationY[randomIndex],
                        randomIndex);
                }

                // The general placement below is skipped so older chests are not moved; with
                // currentCount 0 the code falls through to it instead.
                return;
            }

            // Normal path: every active chest gets a spot drawn together by RandomMFromN over the
            // spot table.
            if (ActiveMapTreasureChestControllers.Count > 0)
            {
                var randomIndexlist =
                    ArithmeticHelper.RandomMFromN(
                        _mapWorldPositions.Length,
                        ActiveMapTreasureChestControllers.Count);
                // Chests are placed only when one index per active chest came back, so the i-th
                // index always goes with the i-th chest.
                if (randomIndexlist.Count == ActiveMapTreasureChestControllers.Count)
                {
                    for (int i = 0; i < randomIndexlist.Count; i++)
                    {
                        ActiveMapTreasureChestControllers[i].Initialize(_mapWorldPositions[randomIndexlist[i]],
                            _rotationY[randomIndexlist[i]],
                            randomIndexlist[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the lists the same way as RefreshChest, then hides the active chests too, so
        /// every flagged child ends up hidden while the flags themselves stay untouched.
        /// </summary>
        public void HideChests()
        {
            ActiveMapTreasureChestControllers.Clear();
            DeactiveMapTreasureChestControllers.Clear();
            for (int i = 0; i < GameDataManager.GameData.MapChestActiveOrNot.Count; i++)
            {
                var mapTreasureChestController = transform.GetChild(i).GetComponent<MapTreasureChestController>();
                if (GameDataManager.GameData.MapChestActiveOrNot[i])
                {
                    ActiveMapTreasureChestControllers.Add(mapTreasureChestController);
                }
                else
                {
                    mapTreasureChestController.gameObject.SetActive(false);
                    DeactiveMapTreasureChestControllers.Add(mapTreasureChestController);
                }
            }

            if (ActiveMapTreasureChestControllers.Count > 0)
            {
                for (var i = 0; i < ActiveMapTreasureChestControllers.Count; i++)
                {
                    ActiveMapTreasureChestControllers[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The singleton is the last instance to wake.
        /// </summary>
        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// OnEnable and OnDisable pair the LevelChanged subscription so a disabled manager does not
        /// react to level changes.
        /// </summary>
        private void OnEnable()
        {
            GameDataManager.LevelChanged += OnLevelUp;
        }

        /// <summary>
        /// Start order matters: the flags list is fixed first, then lists are created, filled and
        /// filtered, and only then are chests placed.
        /// </summary>
        private void Start()
        {
            _lastRefeshTime = GameDataManager.GameData.LastRefreshMapChesTime;
            IsPauseBack = false;
            // A missing list or one whose size differs from MapChestMaxCount is replaced by all
            // false, so every chest starts hidden.
            if (GameDataManager.GameData.MapChestActiveOrNot == null ||
                GameDataManager.GameData.MapChestActiveOrNot.Count != ConfigModel.OtherConfig.MapChestMaxCount)
            {
                GameDataManager.GameData.MapChestActiveOrNot = new List<bool>();
                for (var i = 0; i < ConfigModel.OtherConfig.MapChestMaxCount; i++)
                {
                    GameDataManager.GameData.MapChestActiveOrNot.Add(false);
                }
            }

            Initialize();
            SortGoodsIds();
            CurrentLevelGoodsIdsFilter();
            RefreshChest();
        }

        private void OnDisable()
        {
            GameDataManager.LevelChanged -= OnLevelUp;
        }

        /// <summary>
        /// On pause, RefreshChest is queued for the next server time sync instead of running now;
        /// removing before adding keeps a single subscription across repeated pauses.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause && !GameDataManager.VisitorMode)
            {
                IsPauseBack = true;
                GameDataManager.OnServerTimeSyncCompleted -= RefreshChest;
                GameDataManager.OnServerTimeSyncCompleted += RefreshChest;
            }
        }

        /// <summary>
        /// Drops the sync subscription added on pause.
        /// </summary>
        private void OnDestroy()
        {
            GameDataManager.OnServerTimeSyncCompleted -= RefreshChest;
        }

        /// <summary>
        /// Draws count ids from crops and fruits as one combined range: an index below
        /// CropIds.Count picks a crop, a higher one picks fruit at the index minus the crop count,
        /// so with 4 crops and 3 fruits index 5 gives FruitIds[1].
        /// </summary>
        public List<int> GetRandomRawGoods(int count)
        {
            var listCapacity = CropIds.Count + FruitIds.Count;
            var randomGoodList = new List<int>();
            if (listCapacity >= count)
            {
                var listRandomNumbers =
                    ArithmeticHelper.RandomMFromN(listCapacity, count);

                for (var i = 0; i < listRandomNumbers.Count; i++)
                {
                    if (listRandomNumbers[i] < CropIds.Count)
                    {
                        randomGoodList.Add(
                            CropIds[listRandomNumbers[i]].Id);
                    }
                    else
                    {
                        randomGoodList.Add(
                            FruitIds[listRandomNumbers[i] - CropIds.Count].Id);
                    }
                }
            }
            else
            {
                // When the pools are too small, ids are drawn from crops only and may repeat.
                for (var i = 0; i < count; i++)
                {
                    var randomIndex = Random.Range(0, CropIds.Count);
                    randomGoodList.Add(CropIds[randomIndex].Id);
                }
            }

            return randomGoodList;
        }

        /// <summary>
        /// Draws count product ids through RandomMFromN when enough products exist; otherwise it
        /// draws with repetition from the whole list.
        /// </summary>
        public List<int> GetRandomProductGoods(int count)
        {
            var randomGoodList = new List<int>();
            if (ProductIds.Count >= count)
            {
                var listRandomNumbers =
                    ArithmeticHelper.RandomMFromN(ProductIds.Count, count);

                for (var i = 0; i < listRandomNumbers.Count; i++)
                {
                    randomGoodList.Add(
                        ProductIds[listRandomNumbers[i]].Id);
                }
            }
            else
            {
                for (var i = 0; i < count; i++)
                {
                    var randomIndex = Random.Range(0, ProductIds.Count);
                    randomGoodList.Add(ProductIds[randomIndex].Id);
                }
            }

            return randomGoodList;
        }

        /// <summary>
        /// From level 20 on, barrier and reclaim tools share one combined index range as in
        /// GetRandomRawGoods; below level 20 only barrier tools are used. If the pool is smaller
        /// than count, an error is logged and the returned list is empty.
        /// </summary>
        public List<int> GetRandomToolGoodsWithoutUpgrade(int count)
        {
            var randomGoodList = new List<int>();
            if (GameDataManager.GameData.Level >= 20)
            {
                var listCapacity = BarrierTools.Count + ReclaimTools.Count;
                if (listCapacity >= count)
                {
                    var listRandomNumbers =
                        ArithmeticHelper.RandomMFromN(listCapacity, count);

                    for (var i = 0; i < listRandomNumbers.Count; i++)
                    {
                        if (listRandomNumbers[i] < BarrierTools.Count)
                        {
                            randomGoodList.Add(
                                BarrierTools[listRandomNumbers[i]].Id);
                        }
                        else
                        {
                            randomGoodList.Add(
                                ReclaimTools[listRandomNumbers[i] - BarrierTools.Count].Id);
                        }
                    }
                }
                else
                {
                    Debug.Error("BarrierTools.Count < " + count);
                }
            }
            else
            {
                var listCapacity = BarrierTools.Count;
                if (listCapacity >= count)
                {
                    var listRandomNumbers =
                        ArithmeticHelper.RandomMFromN(listCapacity, count);

                    for (var i = 0; i < listRandomNumbers.Count; i++)
                    {
                        randomGoodList.Add(
                            BarrierTools[listRandomNumbers[i]].Id);
                    }
                }
                else
                {
                    Debug.Error("BarrierTools.Count < " + count);
                }
            }

            return randomGoodList;
        }

        /// <summary>
        /// Returns the rolled reward type, with goodsId -1 for types without a goods id and -2 when
        /// the matching pool is empty.
        /// </summary>
        public static TypeId RandomChestContent(out int goodsId, out int amount)
        {
            TypeId type = TypeId.Default;
            int min = 0;
            int max = 0;
            // Roll 0 to 99, compared with running sums of the config probabilities.
            var randomContent = Random.Range(0, 100);
            for (var i = 0; i < ConfigModel.MapChestConfigs.Count; i++)
            {
                var items = 0;
                // Sums the probabilities of entries 0 to i; with 50, 30 and 20 a roll of 65 fails
                // 50, passes 80 and picks the second entry.
                for (int j = 0; j < i + 1; j++)
                {
                    items += ConfigModel.MapChestConfigs[j].Probability;
                }

                // A roll at or above the full sum leaves type Default with min and max 0, so
                // amount becomes 0 and goodsId -1.
                if (randomContent < items)
                {
                    type = ConfigModel.MapChestConfigs[i].TypeId;
                    min = ConfigModel.MapChestConfigs[i].Min;
                    max = ConfigModel.MapChestConfigs[i].Max;
                    break;
                }
            }

            // Coin amounts ignore the config Min and Max.
            if (type == TypeId.Coin)
            {
                var rand = ArithmeticHelper.Rand(0, 1);
                amount = (int) (rand * 50);
            }
            else
            {
                // The int Random.Range excludes its upper bound, so max + 1 makes Max itself
                // possible.
                amount = Random.Range(min, max + 1);
            }

            switch (type)
            {
                case TypeId.Default:
                    goodsId = -1;
                    break;
                case TypeId.Crop:
                    if (_instance.CropIds.Count > 0)
                    {
                        var index = Random.Range(0, _instance.CropIds.Count);
                        goodsId = _instance.CropIds[index].Id;
                    }
                    else
                    {
                        goodsId = -2;
                    }

                    break;
                case TypeId.Fruit:
                    if (_instance.FruitIds.Count > 0)
                    {
                        var index = Random.Range(0, _instance.FruitIds.Count);
                        goodsId = _instance.FruitIds[index].Id;
                    }
                    else
                    {
                        goodsId = -2;
                    }

                    break;
                // Barry rewards are drawn from FruitIds, where SortGoodsIds puts them.
                case TypeId.Barry:
                    if (_instance.FruitIds.Count > 0)
                    {
                        var index = Random.Range(0, _instance.FruitIds.Count);
                        goodsId = _instance.FruitIds[index].Id;
                    }
                    else
                    {
                        goodsId = -2;
                    }

                    break;
                case TypeId.Product:
                    if (_instance.ProductIds.Count > 0)
                    {
                        var index = Random.Range(0, _instance.ProductIds.Count);
                        goodsId = _instance.ProductIds[index].Id;
                    }
                    else
                    {
                        goodsId = -2;
                    }

                    break;
                case TypeId.BarrierTool:
                    if (_instance.BarrierTools.Count > 0)
                    {
                        var index = Random.Range(0, _instance.BarrierTools.Count);
                        goodsId = _instance.BarrierTools[index].Id;
                    }
                    else
                    {
                        goodsId = -2;
                    }

                    break;
                case TypeId.UpgradeTool:
                    if (_instance.UpgradeTools.Count > 0)
                    {
                        var index = Random.Range(0, _instance.UpgradeTools.Count);
                        goodsId = _instance.UpgradeTools[index].Id;
                    }
                    else
                    {
                        goodsId = -2;
                    }

                    break;
                case TypeId.ReclaimTool:
                    if (_instance.ReclaimTools.Count > 0)
                    {
                        var index = Random.Range(0, _instance.ReclaimTools.Count);
                        goodsId = _instance.ReclaimTools[index].Id;
                    }
                    else
                    {
                        goodsId = -2;
                    }

                    break;
                case TypeId.Exp:
                    goodsId = -1;
                    break;
                case TypeId.Coin:
                    goodsId = -1;
                    break;
                case TypeId.Diamond:
                    goodsId = -1;
                    break;
                // Any type without a case here throws.
                default:
                    goodsId = -1;
                    throw new ArgumentOutOfRangeException();
            }

            return type;
        }
    }
}
