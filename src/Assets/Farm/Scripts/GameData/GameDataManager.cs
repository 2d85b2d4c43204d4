/*
 * Holds the player's own farm and any farm being visited as static data, and routes every
 * currency, experience and inventory change through methods that keep stored MD5 fingerprints of
 * those values in step. Each mutation recomputes the matching fingerprint. CheckCheating
 * recomputes a fingerprint from the current value and flags the data as cheating on a mismatch,
 * and SaveData checks that flag before writing. SaveData serializes the own farm into encrypted
 * prefs and, once server data has been downloaded, uploads it along with a trimmed player record.
 * Unity lifecycle hooks drive periodic saves, saves on pause or quit, and session timing, while
 * delegates and events tell listeners about value changes. LoadData has to run first, because most
 * members read _gameData without a null check.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Notice;
using JallaRio;
using JallaRio.Components;
using JallaRio.Data;
using JallaRio.Framework;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using JallaRio.ServiceClient.StallService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UUNI.Utilities;
using Assets.Farm.Scripts.MapHelper;

namespace Assets.Farm.Scripts.Data
{
    /// <summary>
    /// All data lives in static fields, so it outlives this component. An instance in the scene is
    /// still needed to run the save coroutine and the lifecycle hooks.
    /// </summary>
    public class GameDataManager : MonoBehaviour
    {
        /// <summary>
        /// Identifier of the current account. LoadData compares it with the DataId in saved data to
        /// decide whether that local data belongs to this account.
        /// </summary>
        public static string DataId;
        /// <summary>
        /// Every mutator and SaveData in this class works on this own-farm object. _visitData is
        /// only filled by SetGameData and read through GameData.
        /// </summary>
        private static GameData _gameData;
        private static GameData _visitData;

        public static GameMode GameMode;
        public static PlayerData MyPlayerData;

        public static bool VisitorMode { get { return GameMode == GameMode.Visit; } }
        /// <summary>
        /// Reads through this property show the visited farm in visit mode, while mutations in this
        /// class always go to _gameData whatever the mode.
        /// </summary>
        public static GameData GameData { get { return VisitorMode ? _visitData : _gameData; } }

        /// <summary>
        /// Routes incoming data by owner: data whose DataId matches the player's Guid replaces the
        /// own farm, and anything else becomes visit data. It throws if MyPlayerData is null.
        /// </summary>
        public static void SetGameData(GameData data)
        {
            if (data.DataId == MyPlayerData.Guid)
            {
                _gameData = data;
            }
            else
            {
                _visitData = data;
            }
        }

        /// <summary>
        /// True only when own data is loaded and its Pay flag is set, so a missing save counts as
        /// not paying.
        /// </summary>
        public static bool Vip
        {
            get
            {
                if (_gameData != null && _gameData.Pay)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Chooses between two support addresses using the same Pay test as Vip.
        /// </summary>
        public static string Email
        {
            get
            {
                if (_gameData != null && _gameData.Pay)
                {
                    return "vip.android@farmgame.example";
                }
                return "support.android@farmgame.example";
            }
        }

        /// <summary>
        /// Throws a NullReferenceException if read before LoadData has created _gameData.
        /// </summary>
        public static int MyLevel
        {
            get
            {
                return _gameData.Level;
            }
        }

        public static GameData MyGameData
        {
            get
            {
                return _gameData;
            }
        }

        public static bool LoginServerTimeSync;
        /// <summary>
        /// Starts at the local UTC clock and is replaced by server time after a successful sync. It
        /// is the reference time for ExitTime, LastLevelUpRealTime and the sign-event windows.
        /// </summary>
        public static DateTime LoginServerTime = DateTime.UtcNow;

        /// <summary>
        /// Set by LoadData once _gameData exists. Update only advances GameTime after this is true.
        /// </summary>
        public static bool Initialized;

        /// <summary>
        /// Gates uploads in SaveData: until this is true, saves stay local.
        /// </summary>
        public static bool DownloadedGameDataFromServer;

        /// <summary>
        /// Key under which the serialized own farm is stored in CryptoPrefs.
        /// </summary>
        private const string FileName = "Data";
        public static NoticeData NoticeData;

        public static List<PromotionItem> Promotions;

        public static List<SignEventData> SignEvents;

        public static bool NoticePopup;

        public static bool AllowSandbox;

        public const int DataVersionId = 1;

        /// <summary>
        /// Tile grid filled by LoadTilesMap with -1 where the map file byte is 1 and -2 otherwise.
        /// </summary>
        public static int[,] Mapdata = new int[125, 125];

        /// <summary>
        /// Starts with an empty handler, so Invoke never hits a null delegate even with no
        /// subscribers.
        /// </summary>
        public static event Action<string> OnDataChanged = p => { };

        /// <summary>
        /// Any exception from a subscriber is swallowed. A multicast invoke stops at the first
        /// throwing handler, so the subscribers after it are skipped.
        /// </summary>
        public static void DataChanged(string propertyName)
        {
            try
            {
                OnDataChanged.Invoke(propertyName);
            }
            catch { }
        }

        public static event Action OnServerTimeSyncCompleted = () => { };

        void Start()
        {
            // The save loop runs for as long as this component is alive.
            StartCoroutine(ScheduleSave());
        }

        void Update()
        {
            if (Initialized)
            {
                // GameTime adds up seconds of running frames. Session lengths and level-up times
                // are differences of this value.
                _gameData.GameTime += Time.deltaTime;
            }
        }

        void OnApplicationQuit()
        {
            // _gameData がnullの場合にエラーになる→下の_gameData.ExitTimeでエラー
            if (_gameData == null)
            {
                return;
            }
            // Stamps the exit time before saving. forceSave writes even when nothing changed, and
            // syncToServer false keeps the write local.
            _gameData.ExitTime = LoginServerTime;
            SaveData(false, null, true);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Resume branch: it may resync server time, starts a new session by recording GameTime
            // as the login point, and snapshots the production counters.
            if (!pauseStatus)
            {
                if (LoginServerTimeSync)
                    JallaRio.ServiceClient.Gateway.SyncTime((result) =>
                    {
                        // ErrorCode 1 is the success code for every gateway result handled in this
                        // class.
                        if (result.ErrorCode == 1)
                        {
                            LoginServerTime = result.State.ServerTime;
                            LoginServerTimeSync = true;
                            // The event fires once: it is set to null after invoking, so later
                            // successful syncs skip it.
                            if (OnServerTimeSyncCompleted != null)
                            {
                                OnServerTimeSyncCompleted();
                                OnServerTimeSyncCompleted = null;
                            }
                            Debugger.Debug("Server time sync success, server time is {0}", LoginServerTime);
                        }
                        else
                        {
                            // On failure the player gets a retry box whose button restarts the
                            // game.
                            ShowRetryAfterSyncTimeFailed(result.Error);
                            Debugger.Debug("Server time sync failed by {0}", ServerError.Translate(result.ErrorCode));
                        }
                    });

                // Session start marker. The pause branch subtracts it from GameTime to report the
                // session length.
                _gameData.LastLoginGameTime = _gameData.GameTime;

                TrackingManager.Init.Login();

                // Copies the current counters into their Tmp fields, so the values as of this
                // resume are kept.
                _gameData.AnimalProductsCounterTmp = _gameData.AnimalProductsCounter;
                _gameData.FruitCounterTmp = _gameData.FruitCounter;
                _gameData.CropCounterTmp = _gameData.CropCounter;
                _gameData.ProduceCounterTmp = _gameData.ProduceCounter;
            }
            else
            {
                // Reports session length in whole seconds. For example, GameTime 1530.7 and
                // LastLoginGameTime 1200.2 give 330.5, which the cast truncates to 330.
                TrackingManager.Init.Logout((int)(_gameData.GameTime - _gameData.LastLoginGameTime));

                _gameData.ExitTime = LoginServerTime;
                SaveData(false, null, true);
            }
        }

        /// <summary>
        /// Prunes entries whose ids are missing from the loaded config, so later lookups such as
        /// ConfigModel.GoodsConfigs[id] do not throw. It then pads the map flag lists to the config
        /// lengths and calls InitializeMd5 last. It mutates and returns the same object.
        /// </summary>
        public static GameData FilterGameData(GameData data)
        {
            if (data.Buildings != null)
            {
                // Unknown buildings are collected with ToArray first, so removing them from
                // data.Buildings inside the loop is allowed. Each one also drops its construction
                // entries and factory by Gid, and its count by Id.
                var buildings = data.Buildings.Where(b => !ConfigModel.BuildingConfigs.ContainsKey(b.Id)).ToArray();
                foreach (var building in buildings)
                {
                    if (data.CreatingBuildings != null)
                    {
                        data.CreatingBuildings.RemoveAll(b => b.BGid == building.Gid);
                    }

                    if (data.Factories != null && data.Factories.ContainsKey(building.Gid))
                    {
                        data.Factories.Remove(building.Gid);
                    }

                    if (data.BuildingCount != null && data.BuildingCount.ContainsKey(building.Id))
                    {
                        data.BuildingCount.Remove(building.Id);
                    }
                    data.Buildings.Remove(building);
                }
            }

            if (data.GoodsStock != null)
            {
                // Keys are copied into a list before removal, so the dictionary is not modified
                // while it is being enumerated.
                var goods = data.GoodsStock.Keys.Where(k => !ConfigModel.GoodsConfigs.ContainsKey(k)).ToList();

                foreach (var key in goods)
                {
                    data.GoodsStock.Remove(key);
                }
            }

            if (data.Animals != null)
            {
                data.Animals.RemoveAll(a => !ConfigModel.LivestockConfigs.ContainsKey(a.Id));
            }

            if (data.FruitTrees != null)
            {
                // Fruit trees are checked against the goods config.
                data.FruitTrees.RemoveAll(f => !ConfigModel.GoodsConfigs.ContainsKey(f.Id));
            }

            if (data.Crops != null)
            {
                // The crop's Value.Id is what gets validated, but the entry is removed by its
                // dictionary Key.
                var crops = data.Crops.Where(nv => !ConfigModel.GoodsConfigs.ContainsKey(nv.Value.Id)).ToList();
                foreach (var crop in crops)
                {
                    data.Crops.Remove(crop.Key);
                }
            }

            if (data.OrderList != null)
            {
                // An order is dropped entirely if any one of its goods is unknown.
                data.OrderList.RemoveAll(o => o.Goods.Any(g => !ConfigModel.GoodsConfigs.ContainsKey(g.Key)));
            }

            // Pads each flag list with false until it has at least one entry per config item;
            // longer lists are left as they are. StaticBarrierList and NewBlockList are used
            // without a null check, while BlockList is created if it is missing.
            while (data.StaticBarrierList.Count < ConfigModel.StaticBarrierDatas.Count)
            {
                data.StaticBarrierList.Add(false);
            }
            while (data.NewBlockList.Count < ConfigModel.StaticBlockDatas.Count)
            {
                data.NewBlockList.Add(false);
            }
            if (data.BlockList == null)
            {
                data.BlockList = new List<bool>();
            }
            while (data.BlockList.Count < ConfigModel.PreviousBlockDatas.Count)
            {
                data.BlockList.Add(false);
            }

            if (data.MyStallItemList != null && data.MyStallItemList.Count > 0)
            {
                // Iterates over a copy so entries can be removed. An item is dropped when Verify
                // fails against the current basket count.
                foreach (var i in data.MyStallItemList.ToList())
                {
                    if (!i.Value.Verify(data.StallBasketCount))
                    {
                        data.MyStallItemList.Remove(i.Key);
                    }
                }
            }

            if (data.StaticBarrierList != null && data.StaticBarrierList.Count > 23)
            {
                // Forces index 23 to true whenever the list is long enough to contain it.
                data.StaticBarrierList[23] = true;
            }

            // Runs after all pruning and padding, so it sees the final data.
            data.InitializeMd5();
            return data;
        }

        public static SignEventData GetSignEvent()
        {
            if (SignEvents == null)
            {
                return null;
            }
            // Returns the first event whose window strictly contains LoginServerTime, so an event
            // starting or ending exactly at that instant does not match. It returns null when
            // nothing matches.
            var data = SignEvents.Where(s => s.EndTime > LoginServerTime && s.StartTime < LoginServerTime).FirstOrDefault();
            return data;
        }

        private void ShowRetryAfterSyncTimeFailed(Exception error)
        {
            MessageBox.Show(Language.LanguageService.GetFromFile("UI", "ConnectionLost", "Connection Lost"), new MessageBox.MessageBoxOption()
            {
                Title = Language.LanguageService.GetFromFile("UI", "Retry", "Retry"),
                Action = () => { Game.Current.Restart(); }
            });
            Debugger.Error(error);
        }

        /// <summary>
        /// Outputs the daily completion count of the active event, how many own Sign entries fall
        /// on the current day, and whether the given guid is among them; GameData.DataId is used
        /// when guid is null or empty. With no active event the outputs are 0, 0 and false.
        /// </summary>
        public static void GetSignState(out int total, out int attained, out bool alreadySigned, string guid = null)
        {
            var evt = GetSignEvent();
            if (evt == null)
            {
                total = 0; attained = 0; alreadySigned = false;
                return;
            }

            total = evt.CompletionTimesPerDay;
            // Matching compares DayOfYear only, without the year.
            var list = MyGameData.Sign.Where(s => s.Value.DayOfYear == LoginServerTime.DayOfYear).Select(s => s.Key).ToList();
            attained = list.Count();
            // GameData resolves to the visited farm in visit mode, while the sign list always
            // comes from MyGameData.
            alreadySigned = list.Contains(String.IsNullOrEmpty(guid) ? GameData.DataId : guid);
        }

        IEnumerator ScheduleSave()
        {
            while (true)
            {
                // The configured interval is clamped to at least 10 seconds, so a configured 5
                // waits 10 and a configured 30 waits 30. Each tick calls SaveData with its
                // defaults, which skips unchanged data.
                yield return new WaitForSeconds(Math.Max(10, ConfigModel.OtherConfig.ScheduleSaveGameDataInterval));
                SaveData();
            }
        }

        static void AddTreasureProgress(int value)
        {
            // Passes the new total and a delay of zero to TreasureProgressChanged.
            _gameData.TreasureProgress += value;
            if (TreasureProgressChanged != null)
            {
                TreasureProgressChanged(_gameData.TreasureProgress, 0);
            }
        }

        /// <summary>
        /// Rebuilds SiloUsed and BarnUsed from scratch by summing positive stock per storage type.
        /// For example, {1:5 in silo, 2:3 in barn, 3:-1 in barn} gives silo 5 and barn 3. It does
        /// nothing until config is loaded.
        /// </summary>
        public static void ReCalcStorageUsed()
        {
            if (!ConfigModel.IsLoaded) return;
            int barnUsed = 0, siloUsed = 0;
            foreach (var item in _gameData.GoodsStock.ToArray())
            {
                if (ConfigModel.GoodsConfigs.ContainsKey(item.Key))
                {
                    bool isSilo = ConfigModel.GoodsConfigs[item.Key].Stock == (int)StorageType.Silo;
                    if (item.Value <= 0) continue;
                    if (isSilo)
                        siloUsed += item.Value;
                    else
                        barnUsed += item.Value;
                }
                else
                {
                    // Stock for ids missing from config is deleted. The loop runs over a ToArray
                    // copy, so this removal is allowed.
                    _gameData.GoodsStock.Remove(item.Key);
                }
            }

            _gameData.SiloUsed = siloUsed;
            _gameData.BarnUsed = barnUsed;
        }

        /// <summary>
        /// 取得コイン以外のリソースの空き容量を取得する
        /// </summary>
        public static int GetAvailableCapacity(int id)
        {
            // Can return a negative value when forced additions pushed usage past capacity. Throws
            // a KeyNotFoundException for ids not in the goods config.
            bool isSilo = ConfigModel.GoodsConfigs[id].Stock == (int)StorageType.Silo;
            if (isSilo)
            {
                return ValuesManager.GetCapacity(true) - _gameData.SiloUsed;
            }

            return ValuesManager.GetCapacity(false) - _gameData.BarnUsed;
        }

        public static int GetAnimalAmount(int animalId)
        {
            int num = 0;

            // Counts own-farm animals with this config id by a linear scan.
            for (int i = 0; i < _gameData.Animals.Count; i++)
            {
                if (_gameData.Animals[i].Id == animalId)
                {
                    num += 1;
                }
            }

            return num;
        }

        /// <summary>
        /// The delay is forwarded unchanged from the caller to the listener.
        /// </summary>
        public delegate void IntValueChangedDelegate(int value, float delay);

        /// <summary>
        /// Arguments are the good id, the signed change, whether the good is stored in the silo,
        /// the new used total and that storage's capacity.
        /// </summary>
        public delegate void InventoryDelegate(int key, int value, bool barn, int used, int capacity);

        /// <summary>
        /// These are plain delegate fields, not events: an assignment replaces every listener. Each
        /// one is null-checked before it is called.
        /// </summary>
        public static IntValueChangedDelegate MoneyChanged;
        public static IntValueChangedDelegate DiamondChanged;
        public static IntValueChangedDelegate ExpChanged;
        public static IntValueChangedDelegate LevelChanged;
        public static InventoryDelegate InventoryChanged;
        public static IntValueChangedDelegate TreasureProgressChanged;

        /// <summary>
        /// Adds or removes stock of a good and keeps the silo or barn usage and the stock
        /// fingerprint in step. It returns false and leaves stock unchanged when the id has no
        /// stock entry, the fingerprint mismatches, an addition would exceed capacity without
        /// forcible, or a removal would go below zero.
        /// </summary>
        public static bool ChangeInventory(int id, int amount, bool forcible = false, bool treasure = false)
        {
            // Only ids already present in GoodsStock can change; this never creates an entry.
            if (!_gameData.GoodsStock.ContainsKey(id)) return false;

            // A mismatch also marks the data as cheating and shows the restart box, because reset
            // is true.
            if (CheckCheating(GameDataManager.Cheating.GoodsStock, true)) return false;

            var good = ConfigModel.GoodsConfigs[id];

            if (treasure && amount > 0)
            {
                // Adds the good's Treasure times amount, so Treasure 2 and amount 5 add 10. This
                // runs before the capacity check, so progress is added even if the stock change
                // then fails.
                AddTreasureProgress(good.Treasure * amount);
            }
            
            bool isSilo = good.Stock == (int)StorageType.Silo;

            if (amount > 0)
            {
                if (isSilo)
                {
                    // With SiloUsed 95 and capacity 100, adding 5 passes and adding 6 fails unless
                    // forcible is set.
                    if (forcible || ((_gameData.SiloUsed + amount) <= ValuesManager.GetCapacity(true)))
                    {
                        _gameData.GoodsStock[id] += amount;
                        
                        _gameData.SiloUsed += amount;

                        if (InventoryChanged != null)
                        {
                            InventoryChanged(id, amount, true, _gameData.SiloUsed, ValuesManager.GetCapacity(true));
                        }
                        // The fingerprint is the MD5 of the JSON of the whole stock dictionary,
                        // recomputed after each change so the next CheckCheating matches.
                        _gameData.GoodsStockMd5= MD5.ComputeString(Newtonsoft.Json.JsonConvert.SerializeObject(_gameData.GoodsStock));
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Same capacity rule as the silo branch, written as an early return.
                    if (!forcible && ((_gameData.BarnUsed + amount) > ValuesManager.GetCapacity(false)))
                    {
                        return false;
                    }
                    _gameData.GoodsStock[id] += amount;
                    _gameData.BarnUsed += amount;
                    if (InventoryChanged != null)
                    {
                        InventoryChanged(id, amount, false, _gameData.BarnUsed, ValuesManager.GetCapacity(false));
                    }
                    _gameData.GoodsStockMd5= MD5.ComputeString(Newtonsoft.Json.JsonConvert.SerializeObject(_gameData.GoodsStock));
                    
                    return true;
                }
            }

            // Zero and negative amounts reach this point. A removal that would leave negative
            // stock is refused, so stock 3 with amount -4 returns false. Capacity is not checked
            // here because usage only drops.
            if ((_gameData.GoodsStock[id] + amount) < 0)
            {
                return false;
            }

            _gameData.GoodsStock[id] += amount;

            if (isSilo)
            {
                _gameData.SiloUsed += amount;

                if (InventoryChanged != null)
                {
                    InventoryChanged(id, amount, true, _gameData.SiloUsed, ValuesManager.GetCapacity(true));
                }
            }
            else
            {
                _gameData.BarnUsed += amount;

                if (InventoryChanged != null)
                {
                    InventoryChanged(id, amount, false, _gameData.BarnUsed, ValuesManager.GetCapacity(false));
                }
            }
            _gameData.GoodsStockMd5 = MD5.ComputeString(Newtonsoft.Json.JsonConvert.SerializeObject(_gameData.GoodsStock));

            // Only removals and zero changes reach analytics, since additions returned earlier.
            AnalyticsManager.UseEvent(id, amount);
            return true;
        }

        /// <summary>
        /// Rebuilds the per-id building count from scratch for the own farm or, when myself is
        /// false, the visit farm. Charm totals are only recomputed for the own farm.
        /// </summary>
        public static void CountBuilding(bool myself = true)
        {
            GameData data = myself ? _gameData : _visitData;
            data.BuildingCount = new Dictionary<int, int>();
            foreach (var b in data.Buildings)
            {
                if (!data.BuildingCount.ContainsKey(b.Id))
                {
                    data.BuildingCount.Add(b.Id, 1);
                }
                else
                {
                    data.BuildingCount[b.Id]++;
                }
            }
            if (myself)
            {
                ValuesManager.AccumAllCharm(true);
            }
        }

        public static void LoadTilesMap()
        {
            // Bytes are read with index i * MapSize.x + j. If the asset is missing, Mapdata keeps
            // whatever it already held.
            TextAsset mapFiles = PrefabManager.AbInstantiate<TextAsset>("mapfile", "tiles", "mapfile/tiles");
            if (mapFiles != null)
            {
                byte[] mMapBytes = mapFiles.bytes;
                for (int i = 0; i < TileHelper.MapSize.x; i++)
                {
                    for (int j = 0; j < TileHelper.MapSize.y; j++)
                    {
                        Mapdata[i, j] = mMapBytes[i * TileHelper.MapSize.x + j] == 1 ? -1 : -2;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the own farm from encrypted prefs, decides which account it belongs to, and
        /// reports through callback. The bool is true only in the two paths where saved data with
        /// another id is taken over by the current DataId. It is false when the ids match, on the
        /// Facebook platform, when a stored guest id is reported, and for newly created data.
        /// </summary>
        public static void LoadData(Action<bool, string> callback)
        {
            // A read or parse failure is logged, and the checks below then run on whatever
            // _gameData already held.
            try
            {
                if (CryptoPrefs.HasKey(FileName))
                {
                    string data = CryptoPrefs.GetString(FileName, string.Empty);
                    GameData gd = Newtonsoft.Json.JsonConvert.DeserializeObject<GameData>(data);
                    // A Structure below 3 is rebuilt through RestoreFromOldStructure; otherwise
                    // the parsed object is used directly.
                    if (gd.Structure < 3)
                    {
                        _gameData = GameData.RestoreFromOldStructure(gd.Structure);
                    }
                    else
                    {
                        _gameData = gd;
                    }

                    // Pads the flag lists to the config lengths, then recomputes storage usage
                    // from the loaded stock.
                    while (_gameData.StaticBarrierList.Count < ConfigModel.StaticBarrierDatas.Count)
                    {
                        _gameData.StaticBarrierList.Add(false);
                    }
                    while (_gameData.NewBlockList.Count < ConfigModel.StaticBlockDatas.Count)
                    {
                        _gameData.NewBlockList.Add(false);
                    }
                    ReCalcStorageUsed();
                }
            }
            catch (Exception ex)
            {
                Debugger.Error(ex);
            }

            if (_gameData != null)
            {
                // The saved data already belongs to this account, so it is used as is.
                if (_gameData.DataId == DataId)
                {
                    if (callback != null)
                    {
                        callback(false, _gameData.DataId);
                    }
                    Initialized = true;
                    return;
                }

                // For Facebook-platform players the saved data keeps its own DataId, and that id
                // is reported.
                if (MyPlayerData.SocialPlatform == SocialPlatform.Facebook)
                {
                    if (callback != null)
                    {
                        callback(false, _gameData.DataId);
                    }
                    Initialized = true;
                    return;
                }
                
                // With the flag at 0, the callback gets the saved data's previous id, and the data
                // is then reassigned to the current DataId.
                if (PlayerPrefs.HasKey("IsFacebookLogin") )
                {
                    if (PlayerPrefs.GetInt("IsFacebookLogin") == 0)
                    {
                        if (callback != null)
                        {
                            callback(true, _gameData.DataId);
                        }
                        _gameData.DataId = DataId;
                        Initialized = true;
                        return;
                    }
                    else if(PlayerPrefs.GetInt("IsFacebookLogin") == 1)
                    {
                        // The flag is reset to 0 first, so this path runs once. If no guest id was
                        // stored, control falls through and fresh data is created.
                        PlayerPrefs.SetInt("IsFacebookLogin", 0);
                        PlayerPrefs.Save();
                        string dataId = PlayerPrefs.GetString("GuestDataId");
                        if (!string.IsNullOrEmpty(dataId))
                        {
                            Debugger.Debug("saved guestId = " + dataId);
                            if (callback != null)
                            {
                                callback(false, dataId);
                            }
                            _gameData.DataId = DataId;
                            Initialized = true;
                            return;
                        }
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(true, _gameData.DataId);
                    }
                    _gameData.DataId = DataId;
                    Initialized = true;
                    return;
                }
            }

            // Reached when nothing was loaded or no guest id was stored. Creates fresh data for
            // DataId and records that id under GuestDataId.
            _gameData = new GameData();
            _gameData.Initialize();
            _gameData.DataId = DataId;

            PlayerPrefs.SetString("GuestDataId", DataId);
            PlayerPrefs.Save();
            ReCalcStorageUsed();

            Initialized = true;
            if (callback != null)
            {
                callback(false, _gameData.DataId);
            }
        }

        /// <summary>
        /// Adds experience and levels up as many times as the total allows, carrying the remainder
        /// forward. For example, Exp 80 plus 50 with 100 needed gives one level-up and Exp 30,
        /// which is then checked against the next level's requirement.
        /// </summary>
        public static void AddExp(int amount, float delay = 0)
        {
            // A fingerprint mismatch sets Exp to zero instead of adding, and shows the restart
            // box.
            if (CheckCheating(GameDataManager.Cheating.Exp, true))
            {
                _gameData.Exp = 0;
            }
            else
            {
                _gameData.Exp += amount;
                _gameData.ExpMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Exp));
            }

            // The requirement is refreshed after each level-up, so a multi-level jump uses each
            // level's own threshold.
            int exp = ValuesManager.GetLevelExp(_gameData.Level);
            while (_gameData.Exp >= exp)
            {
                if (CheckCheating(GameDataManager.Cheating.Exp, true))
                {
                    _gameData.Exp = 0;
                }
                else
                {
                    _gameData.Exp -= exp;
                    _gameData.ExpMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Exp));
                }

                if (CheckCheating(GameDataManager.Cheating.Level, true))
                {
                    _gameData.Level++;
                }
                else
                {
                    _gameData.Level++;
                    _gameData.LevelMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Level));
                }
                // Grants every good with a positive Gift whose Level equals the new level. The
                // grant is forcible, so it ignores capacity, and it gives no treasure progress.
                foreach (var kvp in ConfigModel.GoodsConfigs)
                {
                    if (kvp.Value.Gift > 0 && kvp.Value.Level == _gameData.Level)
                    {
                        ChangeInventory(kvp.Key, kvp.Value.Gift, true, false);
                    }
                }

                // The level is also stored in plain PlayerPrefs under "Level".
                PlayerPrefs.SetInt("Level", _gameData.Level);
                PlayerPrefs.Save();

                if (LevelChanged != null)
                {
                    LevelChanged(_gameData.Level, delay);
                }

                JallaRio.Manager.AnalyticsManager.LevelUpEvent();
                _gameData.LastLevelUpRealTime = LoginServerTime;
                exp = ValuesManager.GetLevelExp(_gameData.Level);

                TrackingManager.Init.LevelUp();

                _gameData.LastLevelUpGameTime = _gameData.GameTime;

            }

            // Fires once after all level-ups, with the final remainder.
            if (ExpChanged != null)
            {
                ExpChanged(_gameData.Exp, delay);
            }
        }

        /// <summary>
        /// Credits Money or Diamond. Zero and negative amounts, and other currencies, are ignored.
        /// </summary>
        public static void Income(CurrencyType currency, int amount, IncomeReason reason, string notes = null, float delay = 0)
        {
            if (amount > 0)
            {
                switch (currency)
                {
                    case CurrencyType.Money:
                        {
                            if (CheckCheating(GameDataManager.Cheating.Money, true))
                            {
                                _gameData.Money = 0;
                            }
                            else
                            {
                                _gameData.Money += amount;
                                _gameData.MoneyMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Money));
                                TrackingManager.Init.CoinItem2(null, null, null, null, currency + ":" + amount + ":" + _gameData.Money, reason.ToString());
                                // Money from IAP is saved and uploaded at once, forced even if
                                // nothing else changed.
                                if (reason == IncomeReason.IAP)
                                {
                                    SaveData(true, p => { }, true);
                                }
                            }
                            // Listeners are notified even when the cheat check set the balance to
                            // zero.
                            if (MoneyChanged != null)
                            {
                                MoneyChanged(_gameData.Money, delay);
                            }
                        }
                        break;
                    case CurrencyType.Diamond:
                        {
                            if (CheckCheating(GameDataManager.Cheating.Diamond, true))
                            {
                                _gameData.Diamond = 0;
                            }
                            else
                            {
                                _gameData.Diamond += amount;
                                _gameData.DiamondMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Diamond));
                                
                                // Every diamond gain is saved locally at once, and it is uploaded
                                // too only when the reason is IAP.
                                SaveData(reason == IncomeReason.IAP, null, true);

                                TrackingManager.Init.CoinItem2(null, null, null, null, currency + ":" + amount + ":" + _gameData.Diamond, reason.ToString());
                                TrackingManager.Init.Diamond(true, amount, reason.ToString());
                            }
                            if (DiamondChanged != null)
                            {
                                DiamondChanged(_gameData.Diamond, delay);
                            }
                        }
                        break;
                }
            }
        }

        public static void CheatRestart()
        {
            // Shows a message whose button restarts the game.
            MessageBox.Show("Caught You", new MessageBox.MessageBoxOption()
            {
                Action = () =>
                {
                    Game.Current.Restart();
                },
                Title = "OK"
            });
        }

        /// <summary>
        /// Sets only the Cheating flag on own data; c is not used. With reset the restart box shows
        /// at once; otherwise SaveData sees the flag later and restarts.
        /// </summary>
        public static void CaughtCheating(Cheating c, bool reset = false)
        {
            _gameData.Cheating = true;
            if (reset)
            {
                CheatRestart();
            }
        }

        public enum Cheating
        {
            Money, Diamond, Level, Exp, BarnLevel, SiloLevel, GoodsStock
        }

        /// <summary>
        /// Recomputes the MD5 of the current value and compares it with the stored fingerprint.
        /// Numeric fields are hashed from their BitConverter bytes and the stock from its JSON. A
        /// mismatch flags cheating and returns true.
        /// </summary>
        public static bool CheckCheating(Cheating c, bool reset = false)
        {
            switch (c)
            {
                case Cheating.Money:
                    string moneyMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Money));
                    if (moneyMd5 != _gameData.MoneyMd5)
                    {
                        CaughtCheating(c, reset);
                        return true;
                    }
                    break;

                case Cheating.Diamond:
                    string diamondMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Diamond));
                    if (diamondMd5 != _gameData.DiamondMd5)
                    {
                        CaughtCheating(c, reset);
                        return true;
                    }
                    break;

                case Cheating.Level:
                    string levelMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Level));
                    if (levelMd5 != _gameData.LevelMd5)
                    {
                        CaughtCheating(c, reset);
                        return true;
                    }
                    break;

                case Cheating.Exp:
                    string expMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Exp));
                    if (expMd5 != _gameData.ExpMd5)
                    {
                        CaughtCheating(c, reset);
                        return true;
                    }
                    break;

                case Cheating.BarnLevel:
                    string barnLevelMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.BarnLevel));
                    if (barnLevelMd5 != _gameData.BarnLevelMd5)
                    {
                        CaughtCheating(c, reset);
                        return true;
                    }
                    break;

                case Cheating.SiloLevel:
                    string siloLevelMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.SiloLevel));
                    if (siloLevelMd5 != _gameData.SiloLevelMd5)
                    {
                        CaughtCheating(c, reset);
                        return true;
                    }
                    break;

                case Cheating.GoodsStock:
                    string goodsStockMd5 = MD5.ComputeString(Newtonsoft.Json.JsonConvert.SerializeObject(_gameData.GoodsStock));
                    Debugger.Debug("GoodsStock : {0},{1}", goodsStockMd5, _gameData.GoodsStockMd5);
                    if (goodsStockMd5 != _gameData.GoodsStockMd5)
                    {
                        CaughtCheating(c, reset);
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Spends currency; a zero amount always succeeds. If Money or Diamond is short, the
        /// purchase screen opens for the difference and the method returns false; for example, cost
        /// 150 with 100 held asks for 50. A SignPoint shortfall returns false without a screen.
        /// </summary>
        public static bool Consume(CurrencyType currency, int outAmount, ExchangeType inType = ExchangeType.Null, float delay = 0)
        {
            if (outAmount == 0)
            {
                return true;
            }

            switch (currency)
            {
                case CurrencyType.Money:
                    {
                        if (_gameData.Money < outAmount)
                        {
                            BuySthSceneController.Activate(CurrencyType.Money, outAmount - _gameData.Money);
                            return false;
                        }
                        // A mismatch sets the balance to zero, yet the method still returns true
                        // at the end.
                        if (CheckCheating(GameDataManager.Cheating.Money, true))
                        {
                            _gameData.Money = 0;
                        }
                        else
                        {
                            _gameData.Money -= outAmount;
                            _gameData.MoneyMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Money));
                            TrackingManager.Init.CoinItem2(null, currency + ":" + outAmount + ":" + _gameData.Money, inType.ToString(), null, null, null);
                        }
                        if (MoneyChanged != null)
                        {
                            MoneyChanged(_gameData.Money, delay);
                        }
                    }
                    break;
                case CurrencyType.Diamond:
                    {
                        if (_gameData.Diamond < outAmount)
                        {
                            BuySthSceneController.Activate(CurrencyType.Diamond, outAmount - _gameData.Diamond);
                            return false;
                        }
                        if (CheckCheating(GameDataManager.Cheating.Diamond, true))
                        {
                            _gameData.Diamond = 0;
                        }
                        else
                        {
                            _gameData.Diamond -= outAmount;
                            _gameData.DiamondMd5 = MD5.Compute(BitConverter.GetBytes(_gameData.Diamond));
                            TrackingManager.Init.CoinItem2(null, currency + ":" + outAmount + ":" + _gameData.Diamond, inType.ToString(), null, null, null);
                            TrackingManager.Init.Diamond(false, outAmount, inType.ToString());
                        }
                        if (DiamondChanged != null)
                        {
                            DiamondChanged(_gameData.Diamond, delay);
                        }

                        // Every diamond spend is saved locally at once, forced even without other
                        // changes.
                        SaveData(false, null, true);
                        break;
                    }
                case CurrencyType.SignPoint:
                    {
                        if (_gameData.SignPoint < outAmount)
                        {
                            return false;
                        }
                        else
                        {
                            _gameData.SignPoint -= outAmount;
                            // SignPoint changes go through the generic DataChanged event and have
                            // no fingerprint.
                            DataChanged("SignPoints");
                        }
                    }
                    break;
            }
            // Currencies without a case return true with nothing spent.
            return true;
        }

        /// <summary>
        /// Checks every material of the recipe for id first and records each shortfall, so needing
        /// 4 with 1 in stock records 3. Materials are deducted only when nothing is short and the
        /// stock fingerprint matches, so a partial deduction cannot happen. Throws if a material
        /// has no GoodsStock entry.
        /// </summary>
        public static bool FormulaConsume(int id, out Dictionary<int, int> shortage)
        {
            shortage = new Dictionary<int, int>();
            bool canCraft = true;
            for (int i = 0; i < ConfigModel.GoodsConfigs[id].Materials.Count; i++)
            {
                var m = ConfigModel.GoodsConfigs[id].Materials[i];
                if (_gameData.GoodsStock[m.Id] < m.Amount)
                {
                    shortage.Add(m.Id, m.Amount - _gameData.GoodsStock[m.Id]);
                    canCraft = false;
                }
            }

            if (!canCraft) return false;

            if (CheckCheating(Cheating.GoodsStock, true)) return false;
            for (int i = 0; i < ConfigModel.GoodsConfigs[id].Materials.Count; i++)
            {
                var m = ConfigModel.GoodsConfigs[id].Materials[i];
                bool isSilo = ConfigModel.GoodsConfigs[m.Id].Stock == (int)StorageType.Silo;
                if (isSilo)
                {
                    // Usage totals are lowered directly, not through ChangeInventory, so no
                    // InventoryChanged or analytics call is made.
                    _gameData.SiloUsed -= m.Amount;
                }
                else
                {
                    _gameData.BarnUsed -= m.Amount;
                }
                _gameData.GoodsStock[m.Id] -= m.Amount;
            }
            // The fingerprint is recomputed once, after all deductions.
            _gameData.GoodsStockMd5 = MD5.ComputeString(Newtonsoft.Json.JsonConvert.SerializeObject(_gameData.GoodsStock));
            return true;
        }

        /// <summary>
        /// Writes own data to encrypted prefs and may upload it. The steps run in a fixed order:
        /// tutorial gate, cheat checks, change test, local write, then upload.
        /// </summary>
        public static void SaveData(bool syncToServer = true, Action<bool> callback = null, bool forceSave = false, bool checkCheating = true)
        {
            // During the tutorial a save proceeds only if GuideController allowed it, and every
            // save clears that permission. A blocked save never calls the callback.
            if (MyGameData.CurrentGuideStateNew != GuideState.GuideOver && !GuideController.CanSaveData)
            {
                return;
            }
            GuideController.CanSaveData = false;

            if (checkCheating)
            {
                // All checks pass reset false, so each can flag without its own box. If any of
                // them flagged, one restart box follows and nothing is written.
                CheckCheating(Cheating.Money, false);
                CheckCheating(Cheating.Diamond, false);
                CheckCheating(Cheating.Level, false);
                CheckCheating(Cheating.Exp, false);
                CheckCheating(Cheating.BarnLevel, false);
                CheckCheating(Cheating.SiloLevel, false);
                CheckCheating(Cheating.GoodsStock, false);

                if (_gameData.Cheating)
                {
                    Debugger.Debug("Cheating");
                    if (callback != null)
                    {
                        callback(false);
                    }
                    CheatRestart();
                    return;
                }
            }

            // Unchanged data is skipped unless forced, and the callback still reports success.
            if (!_gameData.IsChanged && !forceSave)
            {
                // この条件になると、ゲームデータがセーブされない
                Debugger.Debug("Map data save ignored");
                if (callback != null)
                {
                    callback(true);
                }
                return;
            }

            try
            {
                // Version is incremented before serializing, so the stored and uploaded copies
                // carry the new number.
                _gameData.Version++;

                string data = Newtonsoft.Json.JsonConvert.SerializeObject(_gameData);
                CryptoPrefs.SetString(FileName, data);
                CryptoPrefs.Save();
                // IsChanged is cleared only after the local write returns. If an exception is
                // thrown before this, the flag stays set and the next save retries.
                _gameData.IsChanged = false;
                Debugger.Debug("Save map data to local success");

                // The save stays local when syncing was not requested or server data has not been
                // downloaded yet, and the callback reports the local success.
                if (!syncToServer || !DownloadedGameDataFromServer)
                {
                    if (callback != null)
                    {
                        callback(true);
                    }
                    return;
                }

                // The upload result goes to the callback, and the local write has already happened
                // whatever that result is.
                Gateway.UploadMapData(_gameData, (or) =>
                {
                    if (or.ErrorCode != 1)
                    {
                        if (callback != null)
                        {
                            callback(false);
                        }
                        Debugger.Warn("Save map data to server failed by {0}", ServerError.Translate(or.ErrorCode));
                        return;
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                    Debugger.Debug("Save map data to server success");
                });

                if (MyPlayerData != null)
                {
                    // A trimmed record is sent separately and its result never reaches the
                    // callback. On success the cached MyPlayerData takes the values in _gameData
                    // at response time, and its Inventory is always set empty.
                    var playerData = new PlayerData()
                    {
                        Platform = PackageManager.GetPlatform(),
                        Guid = MyPlayerData.Guid,
                        Coins = _gameData.Money,
                        Diamonds = _gameData.Diamond,
                        Inventory = new Dictionary<int, int>(),
                        Level = _gameData.Level,
                    };

                    Gateway.UpdatePlayerData(playerData, (res) =>
                    {
                        if (res.ErrorCode == 1)
                        {
                            if (MyPlayerData == null) return;
                            MyPlayerData.Coins = _gameData.Money;
                            MyPlayerData.Diamonds = _gameData.Diamond;
                            MyPlayerData.Level = _gameData.Level;
                            MyPlayerData.Inventory = new Dictionary<int, int>();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception from serializing, storing or starting the uploads reports failure.
                if (callback != null)
                {
                    callback(false);
                }
                Debugger.Error("Save map data to local failed by {0}", ex);
            }
        }
    }
}
