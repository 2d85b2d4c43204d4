/*
 * Collects gameplay analytics in static collections, turns them into one flat key-value session
 * record whenever a session ends, and uploads those records one at a time. Initialize loads
 * earlier unsent records from a cache file and creates the single manager object, whose Start
 * opens a session and starts the upload loop. Game code calls the static event methods, which
 * either add into per-key totals, overwrite a per-key entry, or append to a list. On pause or
 * quit, UpdateSession writes everything into the session dictionary, serializes it as one line
 * into the shared _lines list and rewrites the cache file; the upload loop sends the oldest line
 * and drops it only on an HTTP OK reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Farm.Scripts.Data;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.Purchasing;
using UUNI.Utilities;

namespace JallaRio.Manager
{
    /// <summary>
    /// Unity component used as a single persistent instance; all state is static, so the event
    /// methods can be called from anywhere without a reference to the instance.
    /// </summary>
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Folder under Application.persistentDataPath that holds the session cache file.
        /// </summary>
        private const string DirectoryName = "analytics";
        /// <summary>
        /// File name of the cache that stores one serialized session record per line.
        /// </summary>
        private const string SessionCache = "session";
        private const string IapCache = "iap";

        /// <summary>
        /// Full path of the session cache file; set by Initialize and used by InteralFlush, so a
        /// flush needs Initialize to have run first.
        /// </summary>
        private static string _cachePath;
        /// <summary>
        /// The one manager instance; a non-null value makes Initialize return early and lets
        /// UpdateSession run.
        /// </summary>
        private static AnalyticsManager _manager;
        /// <summary>
        /// Serialized session records waiting for upload, oldest first. The upload loop, its
        /// callback and InteralFlush all touch its items under a lock on the list itself.
        /// </summary>
        private static List<string> _lines;
        /// <summary>
        /// True while an upload request is in flight, so the loop sends at most one record at a
        /// time; the upload callback clears it.
        /// </summary>
        private static bool _uploading;

        // 临时session数据
        private static Dictionary<string, SceneEventObject> SceneEventObjects = new Dictionary<string, SceneEventObject>();
        /// <summary>
        /// Per-session totals keyed by goods id: amount produced and experience gained. Like the
        /// other collections declared without readonly, StartSession swaps it for a new empty one.
        /// </summary>
        private static Dictionary<int, ProduceEventObject> ProduceEventObjects = new Dictionary<int, ProduceEventObject>();
        /// <summary>
        /// Per goods id: amount bought from the stall and coins spent.
        /// </summary>
        private static Dictionary<int, BuyFromStallEventObject> BuyFromStallEventObjects = new Dictionary<int, BuyFromStallEventObject>();
        /// <summary>
        /// Keyed by the string typeId_goodsId built in BuyFromStoreEvent, holding amount and coins
        /// spent.
        /// </summary>
        private static Dictionary<string, BuyFromStallEventObject> BuyFromStoreEventObjects = new Dictionary<string, BuyFromStallEventObject>();
        /// <summary>
        /// Per goods id: amount sold in the stall and coins received, reusing the buy-from-stall
        /// shape.
        /// </summary>
        private static Dictionary<int, BuyFromStallEventObject> SellInStallEventObjects = new Dictionary<int,BuyFromStallEventObject>();
        /// <summary>
        /// Per goods id: total amount used.
        /// </summary>
        private static Dictionary<int, int> UseEventObjects = new Dictionary<int, int>();
        /// <summary>
        /// Session totals of completed orders: count, coins and experience.
        /// </summary>
        private static OrderEventObject OrderEventObjects = new OrderEventObject();

        /// <summary>
        /// Record for the current session; StartSession fills its identity fields and UpdateSession
        /// adds all counters before it is serialized. It stays null until the first StartSession,
        /// which makes UpdateSession return without doing anything.
        /// </summary>
        private static Dictionary<string, string> _currentSession;
        /// <summary>
        /// Time.realtimeSinceStartup when the session began, used to compute the session length
        /// written as k1.
        /// </summary>
        private static float _currentSessionStartTime;
        /// <summary>
        /// Per-session sums written as k16 to k19 and reset to zero by StartSession.
        /// </summary>
        private static int _expInBuild, _expClean, _expOther, _diamondsOther;

        /// <summary>
        /// From here on the collections are readonly and never replaced; UpdateSession empties each
        /// one right after writing it, so an event lands in the next record written and not in
        /// later ones. Keyed by order id, so a repeated order id overwrites the earlier entry.
        /// </summary>
        private static readonly Dictionary<string, BuyIapEventObject> BuyIapEventObjects = new Dictionary<string, BuyIapEventObject>();
        /// <summary>
        /// Keyed by the amount argument of ReclaimEvent, so two calls with the same amount in one
        /// session keep only the later one.
        /// </summary>
        private static readonly Dictionary<int, ReclaimEventObject> ReclaimEventObjects = new Dictionary<int, ReclaimEventObject>();
        /// <summary>
        /// Keyed by storage level; barn and silo share StorageUpgradeEventObject but keep separate
        /// dictionaries.
        /// </summary>
        private static readonly Dictionary<int, StorageUpgradeEventObject> BarnUpgradeEventObjects = new Dictionary<int, StorageUpgradeEventObject>();
        private static readonly Dictionary<int, StorageUpgradeEventObject> SiloUpgradeEventObjects = new Dictionary<int, StorageUpgradeEventObject>();
        /// <summary>
        /// Keyed by feature name; the last unlock of a name in a session wins.
        /// </summary>
        private static readonly Dictionary<string, FeatureEventObject> FeatureEventObjects = new Dictionary<string, FeatureEventObject>();
        /// <summary>
        /// Keyed by chest id; the last open of a chest id wins.
        /// </summary>
        private static readonly Dictionary<int, ChestEventObject> ChestEventObjects = new Dictionary<int, ChestEventObject>();
        private static readonly Dictionary<int, AchievementEventObject> AchievementEventObjects = new Dictionary<int, AchievementEventObject>();
        /// <summary>
        /// Maps player level to the time it was reached, filled by LevelUpEvent.
        /// </summary>
        private static readonly Dictionary<int, DateTime> LevelUpEventObjects = new Dictionary<int, DateTime>();
        /// <summary>
        /// Keyed by speed-up type; only the last speed-up of each type in a session is kept.
        /// </summary>
        private static readonly Dictionary<string, SpeedUpEventObject> SpeedUpEventObjects = new Dictionary<string, SpeedUpEventObject>();
        /// <summary>
        /// The lists keep every event in call order instead of merging them by key.
        /// </summary>
        private static readonly List<ExpandSlotsEventObject> ExpandSlotsEventObjects = new List<ExpandSlotsEventObject>();
        private static readonly List<InstantOrderEventObject> InstantOrderEventObjects = new List<InstantOrderEventObject>();
        /// <summary>
        /// Reuses InstantOrderEventObject for stall goods deletions; written as e13.
        /// </summary>
        private static readonly List<InstantOrderEventObject> DeleteStallGoodsEventObjects = new List<InstantOrderEventObject>();
        private static readonly List<ExchangeEventObject> ExchangeEventObjects = new List<ExchangeEventObject>();
        private static readonly List<ExchangeCodeEventObject> ExchangeCodeEventObjects = new List<ExchangeCodeEventObject>();
        /// <summary>
        /// Keyed by guid; unlike most keyed events here, SignEvent accumulates into the entry
        /// instead of replacing it.
        /// </summary>
        private static readonly Dictionary<string, SignEventObject> SignEventObjects = new Dictionary<string, SignEventObject>();
        private static readonly List<PointsToGiftPackageEventObject> PointsToGiftPackageEventObjects = new List<PointsToGiftPackageEventObject>();
        private static readonly List<OpenGiftPackageEventObject> OpenGiftPackageEventObjects = new List<OpenGiftPackageEventObject>();
        private static readonly List<LotteryEventObject> LotteryEventObjects = new List<LotteryEventObject>();

        /// <summary>
        /// Per-scene statistics: how often it was entered, total seconds spent, the
        /// realtimeSinceStartup of the last entry and whether the scene is currently entered.
        /// </summary>
        private class SceneEventObject
        {
            public int OpenCount;

            public float TotalStayTime;

            /// <summary>
            /// Only meaningful while HasEnter is true.
            /// </summary>
            public float EnterTime;

            public bool HasEnter;
        }

        private class ProduceEventObject
        {
            public int Amount;

            public int Exp;
        }

        /// <summary>
        /// Amount and coins pair shared by stall purchases, store purchases and stall sales.
        /// </summary>
        private class BuyFromStallEventObject
        {
            public int Amount;

            public int Coins;
        }

        /// <summary>
        /// Single running total for the whole session rather than a keyed collection.
        /// </summary>
        private class OrderEventObject
        {
            public int Amount;

            public int Coins;

            public int Exp;

            public void Clear()
            {
                Amount = 0;
                Coins = 0;
                Exp = 0;
            }
        }

        /// <summary>
        /// One in-app purchase, keyed by order id in BuyIapEventObjects; Level and OrderTime are
        /// captured when BuyIapEvent runs.
        /// </summary>
        private class BuyIapEventObject
        {
            public int Level;

            public DateTime OrderTime;

            public string IapGoodsId;

            public string Tag;

            public int Coins;

            public int Diamonds;

            public string Extra;
        }

        private class ReclaimEventObject
        {
            public int Level;

            public DateTime UnlockTime;

            public int Diamonds;
        }

        /// <summary>
        /// Shared shape for barn and silo upgrades.
        /// </summary>
        private class StorageUpgradeEventObject
        {
            public int Level;

            public DateTime UpgradeTime;

            public int Diamonds;
        }

        private class FeatureEventObject
        {
            public int Level;

            public DateTime UnlockTime;

            public int Coins;
        }

        /// <summary>
        /// Rewards from one map chest; the chest id is the dictionary key, not a field.
        /// </summary>
        private class ChestEventObject
        {
            public int Exp;

            public DateTime OpenTime;

            public int Coins;

            public int Diamonds;

            public int ToolId;
        }

        private class AchievementEventObject
        {
            public int Level;

            public DateTime AchieveTime;

            public int Star;
        }

        private class SpeedUpEventObject
        {
            public DateTime SpeedUpTime;

            public int Diamonds;
        }

        /// <summary>
        /// One slot expansion; Level and ExpandTime are taken from GameDataManager when it is
        /// recorded.
        /// </summary>
        private class ExpandSlotsEventObject
        {
            public int BuildingId;

            public int SlotsCount;

            public int Level;

            public DateTime ExpandTime;

            public int Diamonds;
        }

        /// <summary>
        /// Used for both instant orders and stall goods deletions.
        /// </summary>
        private class InstantOrderEventObject
        {
            public int Level;

            public DateTime OrderTime;

            public int Diamonds;
        }

        private class ExchangeEventObject
        {
            public int Level;

            public DateTime ExchangeTime;

            public int Diamonds;

            public string Extra;
        }

        /// <summary>
        /// Redeemed code with the coins and diamonds received and caller-supplied Extra text.
        /// </summary>
        private class ExchangeCodeEventObject
        {
            public int Coins;

            public DateTime ExchangeTime;

            public int Diamonds;

            public string Code;

            public string Extra;
        }

        /// <summary>
        /// Running sign totals per guid: StartTime is set on the first call, while Count, Points
        /// and Exp grow with each call.
        /// </summary>
        private class SignEventObject
        {
            public string Guid;

            public DateTime StartTime;

            public int Count;

            public int Points;

            public int Exp;
        }

        /// <summary>
        /// One conversion of points into a gift package.
        /// </summary>
        private class PointsToGiftPackageEventObject
        {
            public string Guid;

            public DateTime ExchangeTime;

            public int CostPoints;

            public int RemainingPoints;
        }

        /// <summary>
        /// Extra holds the rewards as type-id-amount entries joined by '|', or stays null when
        /// there were none.
        /// </summary>
        private class OpenGiftPackageEventObject
        {
            public string Guid;

            public DateTime OpenTime;

            public string Extra;
        }

        /// <summary>
        /// One lottery draw with its costs and the reward's type, id and amount copied from a
        /// RewardItem.
        /// </summary>
        private class LotteryEventObject
        {
            public DateTime LotteryTime;

            public int DiamondCost;

            public int RefreshCount;

            public int CoinCost;

            public int RewardTypeId;

            public int RewardItemId;

            public int RewardAmount;
        }

        /// <summary>
        /// Sets up storage and the manager once; later calls return at the first check. It must run
        /// before any session is flushed, because it creates _lines and sets _cachePath. Records
        /// left in the cache file by an earlier run are loaded so they get uploaded too. Unity then
        /// calls Start on the new instance, which opens the first session.
        /// </summary>
        public static void Initialize()
        {
            if (_manager != null)
            {
                return;
            }

            _lines = new List<string>();

            // Creates persistentDataPath/analytics if it is missing, so the later file write has a
            // folder.
            var directoryPath = Path.Combine(Application.persistentDataPath, DirectoryName);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            _cachePath = Path.Combine(directoryPath, SessionCache);
            if (File.Exists(_cachePath))
            {
                // Each line of the file is one serialized session record.
                _lines.AddRange(File.ReadAllLines(_cachePath, Encoding.UTF8));
            }

            _manager = PrefabManager.Instantiate<AnalyticsManager>("Prefabs/AnalyticsManager");
            _manager.name = "[AnalyticsManager]";
            // Keeps the object, and with it the upload coroutine and the pause and quit callbacks,
            // alive across scene loads.
            DontDestroyOnLoad(_manager.gameObject);
        }

        /// <summary>
        /// Starts the first session and the upload loop once the instance is live.
        /// </summary>
        private void Start()
        {
            StartSession();
            StartCoroutine(UploadCoroutine());
        }

        /// <summary>
        /// Pausing closes the current session and writes its record; resuming opens a fresh one
        /// with counters reset, so each foreground stretch becomes its own record.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                EndSession();
            }
            else
            {
                StartSession();
            }
        }

        /// <summary>
        /// Writes the record of the open session before exit.
        /// </summary>
        private void OnApplicationQuit()
        {
            EndSession();
        }

        /// <summary>
        /// Polls once per second and sends the oldest cached record. The in-flight flag, the
        /// Gateway check and the empty-list check each make the loop wait for the next tick. A
        /// record leaves _lines only after the server answers OK; any other status leaves it at the
        /// head, so it is sent again on a later tick.
        /// </summary>
        private IEnumerator UploadCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(1);

                if (_uploading || !Gateway.CanUploadAnalytics() || _lines.Count == 0)
                {
                    continue;
                }

                _uploading = true;

                string session;
                // The head is read under the same lock that InteralFlush and the upload callback
                // use.
                lock (_lines)
                {
                    session = _lines[0];
                }
                if (string.IsNullOrEmpty(session))
                {
                    continue;
                }

                // The stored line is turned back into the key-value dictionary before sending.
                Gateway.UploadSession(Deserialize(session), (error, data, code) =>
                {
                    // Cleared for every reply, whether or not it succeeded, so the next tick can
                    // send again.
                    _uploading = false;
                    if (code != System.Net.HttpStatusCode.OK)
                    {
                        return;
                    }

                    // 上传结算成功，将文件中该条数据移除
                    lock (_lines)
                    {
                        // This only changes the in-memory list; the cache file keeps the line
                        // until the next InteralFlush rewrites it from _lines.
                        _lines.RemoveAt(0);
                    }
                });
            }
        }

        /// <summary>
        /// Begins a new record: resets the per-session sums and replaces the non-readonly
        /// collections with empty ones, so anything recorded into them before this call is dropped.
        /// The readonly collections are not touched here; they are emptied when UpdateSession
        /// writes them. The base fields come from GameDataManager, so MyPlayerData and
        /// LoginServerTime must be available when this runs.
        /// </summary>
        private static void StartSession()
        {
            _currentSessionStartTime = Time.realtimeSinceStartup;

            _expInBuild = 0;
            _expClean = 0;
            _expOther = 0;
            _diamondsOther = 0;
            SceneEventObjects = new Dictionary<string, SceneEventObject>();
            ProduceEventObjects = new Dictionary<int, ProduceEventObject>();
            BuyFromStallEventObjects = new Dictionary<int, BuyFromStallEventObject>();
            BuyFromStoreEventObjects = new Dictionary<string, BuyFromStallEventObject>();
            SellInStallEventObjects = new Dictionary<int, BuyFromStallEventObject>();
            UseEventObjects = new Dictionary<int, int>();
            OrderEventObjects = new OrderEventObject();
            // PartitionKey is LoginServerTime cut to the hour as ten digits (yyyyMMddHH); RowKey
            // joins minutes, seconds and five fractional-second digits with the player guid using
            // three underscores.
            _currentSession = new Dictionary<string, string>
                {
                    {"PartitionKey", GameDataManager.LoginServerTime.ToString("yyyyMMddHH", DateTimeFormatInfo.InvariantInfo)},
                    {"RowKey", string.Format("{0}___{1}", GameDataManager.LoginServerTime.ToString("mmssfffff", DateTimeFormatInfo.InvariantInfo), GameDataManager.MyPlayerData.Guid)},
                    {"tv", "2"},
                    {"gp", GameDataManager.MyPlayerData.Group},
                    {"co", CountryCodeHelper.GetIsoCountry()},
                    {"pf", PackageManager.GetPlatform()},
                    {"ov", PackageManager.GetOSVersion()},
                    {"av", PackageManager.GetAppVersion()},
                    {"ch", "Official"},
                };
        }

        /// <summary>
        /// Ending a session only writes its record; the counters stay until StartSession resets
        /// them.
        /// </summary>
        private static void EndSession()
        {
            UpdateSession();
        }

        /// <summary>
        /// Fills the open record with current game state and the session's event data, then appends
        /// it to the cache through InteralFlush. It does nothing before Initialize has created the
        /// manager or before the first StartSession. Each collection becomes one value: fields of
        /// an entry joined by '_', entries joined by '&amp;', and an empty collection gives an
        /// empty string, so every key is written each time. Each call appends another line, so two
        /// calls in one session give two records.
        /// </summary>
        private static void UpdateSession()
        {
            if (_manager == null || _currentSession == null)
            {
                return;
            }

            List<string> objs = new List<string>();
            // Session length in seconds with three decimals, e.g. 125.5 becomes 125.500.
            var time = Time.realtimeSinceStartup - _currentSessionStartTime;
            _currentSession["k1"] = time.ToString("F3", CultureInfo.InvariantCulture);
            _currentSession["k2"] = GameDataManager.MyGameData.Level.ToString();
            _currentSession["k4"] = GameDataManager.MyGameData.SiloLevel.ToString();
            _currentSession["k5"] = GameDataManager.MyGameData.SiloUsed.ToString();
            _currentSession["k6"] = GameDataManager.MyGameData.BarnLevel.ToString();
            _currentSession["k7"] = GameDataManager.MyGameData.BarnUsed.ToString();
            _currentSession["k8"] = GameDataManager.MyGameData.StallBasketCount.ToString();
            // Number of true entries in NewBlockList.
            _currentSession["k9"] = GameDataManager.MyGameData.NewBlockList.Count(b => b).ToString();
            _currentSession["k16"] = _expInBuild.ToString();
            _currentSession["k17"] = _expClean.ToString();
            _currentSession["k18"] = _expOther.ToString();
            _currentSession["k19"] = _diamondsOther.ToString();
            _currentSession["k20"] = GameDataManager.MyGameData.Money.ToString();
            _currentSession["k21"] = GameDataManager.MyGameData.Diamond.ToString();
            _currentSession["k22"] = GameDataManager.MyGameData.Exp.ToString();

            // Scenes still entered get the time since their last entry added, so an open scene
            // counts up to this moment.
            foreach (KeyValuePair<string, SceneEventObject> keyValuePair in SceneEventObjects)
            {
                if (keyValuePair.Value.HasEnter)
                {
                    keyValuePair.Value.TotalStayTime += (Time.realtimeSinceStartup - keyValuePair.Value.EnterTime);
                }
                objs.Add(CombineMetas("_", keyValuePair.Key, keyValuePair.Value.OpenCount.ToString(), keyValuePair.Value.TotalStayTime.ToString("F3", CultureInfo.InvariantCulture)));
            }

            // k3 gets the scene entries name_openCount_stayTime joined by '&', e.g.
            // Farm_3_40.250&Shop_1_5.000.
            _currentSession["k3"] = CombineRecord(objs.ToArray());
            objs.Clear();
            // Produce entries are goodsId_amount_exp; goods 5 with amount 3 and exp 6 plus goods 8
            // with 1 and 2 give 5_3_6&8_1_2 under e21.
            foreach (KeyValuePair<int, ProduceEventObject> keyValuePair in ProduceEventObjects)
            {
                objs.Add(CombineMetas("_", keyValuePair.Key.ToString(), keyValuePair.Value.Amount.ToString(), keyValuePair.Value.Exp.ToString()));
            }
            _currentSession["e21"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<int, BuyFromStallEventObject> keyValuePair in BuyFromStallEventObjects)
            {
                objs.Add(CombineMetas("_", keyValuePair.Key.ToString(), keyValuePair.Value.Amount.ToString(), keyValuePair.Value.Coins.ToString()));
            }
            _currentSession["e22"] = CombineRecord(objs.ToArray());
            objs.Clear();

            // The key already holds typeId_goodsId, so each entry has four '_' fields, e.g.
            // 2_15_4_80 for type 2, goods 15, amount 4 and coins 80.
            foreach (KeyValuePair<string, BuyFromStallEventObject> keyValuePair in BuyFromStoreEventObjects)
            {
                objs.Add(CombineMetas("_", keyValuePair.Key, keyValuePair.Value.Amount.ToString(), keyValuePair.Value.Coins.ToString()));
            }
            _currentSession["e23"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<int, BuyFromStallEventObject> keyValuePair in SellInStallEventObjects)
            {
                objs.Add(CombineMetas("_", keyValuePair.Key.ToString(), keyValuePair.Value.Amount.ToString(), keyValuePair.Value.Coins.ToString()));
            }
            _currentSession["e24"] = CombineRecord(objs.ToArray());
            objs.Clear();

            // Use entries are goodsId_amount.
            foreach (KeyValuePair<int, int> keyValuePair in UseEventObjects)
            {
                objs.Add(CombineMetas("_", keyValuePair.Key.ToString(), keyValuePair.Value.ToString()));
            }
            _currentSession["e25"] = CombineRecord(objs.ToArray());

            // Order totals form a single entry amount_coins_exp, not a list.
            _currentSession["k15"] = CombineMetas("_", OrderEventObjects.Amount.ToString(), OrderEventObjects.Coins.ToString(), OrderEventObjects.Exp.ToString());
            objs.Clear();

            // The collections above are only read here; from this point each readonly collection
            // is cleared right after it is read, so its events are not written again by the next
            // call.
            foreach (KeyValuePair<string, BuyIapEventObject> keyValuePair in BuyIapEventObjects)
            {
                // Entry fields: orderId, level, order time in round-trip 'O' format, product id,
                // coins, diamonds, Extra, Tag; a null Extra or Tag becomes an empty field.
                objs.Add(CombineMetas("_",
                    keyValuePair.Key, // orderId
                    keyValuePair.Value.Level.ToString(),
                    keyValuePair.Value.OrderTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.IapGoodsId,
                    keyValuePair.Value.Coins.ToString(),
                    keyValuePair.Value.Diamonds.ToString(),
                    keyValuePair.Value.Extra,
                    keyValuePair.Value.Tag
                    ));
            }
            BuyIapEventObjects.Clear();
            _currentSession["e1"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<int, ReclaimEventObject> keyValuePair in ReclaimEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key.ToString(),
                    keyValuePair.Value.Level.ToString(),
                    keyValuePair.Value.UnlockTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.Diamonds.ToString()
                    ));
            }
            ReclaimEventObjects.Clear();
            _currentSession["e2"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<int, StorageUpgradeEventObject> keyValuePair in BarnUpgradeEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key.ToString(),
                    keyValuePair.Value.Level.ToString(),
                    keyValuePair.Value.UpgradeTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.Diamonds.ToString()
                    ));
            }
            BarnUpgradeEventObjects.Clear();
            _currentSession["e3"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<int, StorageUpgradeEventObject> keyValuePair in SiloUpgradeEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key.ToString(),
                    keyValuePair.Value.Level.ToString(),
                    keyValuePair.Value.UpgradeTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.Diamonds.ToString()
                    ));
            }
            SiloUpgradeEventObjects.Clear();
            _currentSession["e4"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<string, FeatureEventObject> keyValuePair in FeatureEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key,
                    keyValuePair.Value.Level.ToString(),
                    keyValuePair.Value.UnlockTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.Coins.ToString()
                    ));
            }
            FeatureEventObjects.Clear();
            _currentSession["e5"] = CombineRecord(objs.ToArray());
            objs.Clear();

            // Chest entries have no level field and put coins before exp.
            foreach (KeyValuePair<int, ChestEventObject> keyValuePair in ChestEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key.ToString(),
                    keyValuePair.Value.OpenTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.Coins.ToString(),
                    keyValuePair.Value.Exp.ToString(),
                    keyValuePair.Value.Diamonds.ToString(),
                    keyValuePair.Value.ToolId.ToString()
                    ));
            }
            ChestEventObjects.Clear();
            _currentSession["e6"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<int, AchievementEventObject> keyValuePair in AchievementEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key.ToString(),
                    keyValuePair.Value.Level.ToString(),
                    keyValuePair.Value.AchieveTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.Star.ToString()
                    ));
            }
            AchievementEventObjects.Clear();
            _currentSession["e7"] = CombineRecord(objs.ToArray());
            objs.Clear();

            // Level-up entries are level_time.
            foreach (KeyValuePair<int, DateTime> keyValuePair in LevelUpEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key.ToString(),
                    keyValuePair.Value.ToString("O", CultureInfo.InvariantCulture)
                    ));
            }
            LevelUpEventObjects.Clear();
            _currentSession["e8"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (KeyValuePair<string, SpeedUpEventObject> keyValuePair in SpeedUpEventObjects)
            {
                objs.Add(CombineMetas("_",
                    keyValuePair.Key,
                    keyValuePair.Value.SpeedUpTime.ToString("O", CultureInfo.InvariantCulture),
                    keyValuePair.Value.Diamonds.ToString()
                    ));
            }
            SpeedUpEventObjects.Clear();
            _currentSession["e9"] = CombineRecord(objs.ToArray());
            objs.Clear();

            // The list-based events below emit one entry per call, in call order.
            foreach (ExpandSlotsEventObject expandSlotsEvent in ExpandSlotsEventObjects)
            {
                objs.Add(CombineMetas("_",
                    expandSlotsEvent.BuildingId.ToString(),
                    expandSlotsEvent.SlotsCount.ToString(),
                    expandSlotsEvent.ExpandTime.ToString("O", CultureInfo.InvariantCulture),
                    expandSlotsEvent.Level.ToString(),
                    expandSlotsEvent.Diamonds.ToString()
                    ));
            }
            ExpandSlotsEventObjects.Clear();
            _currentSession["e10"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (InstantOrderEventObject instantOrderEvent in InstantOrderEventObjects)
            {
                objs.Add(CombineMetas("_",
                    instantOrderEvent.Level.ToString(),
                    instantOrderEvent.OrderTime.ToString("O", CultureInfo.InvariantCulture),
                    instantOrderEvent.Diamonds.ToString()
                    ));
            }
            InstantOrderEventObjects.Clear();
            _currentSession["e11"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (ExchangeEventObject exchangeEvent in ExchangeEventObjects)
            {
                objs.Add(CombineMetas("_",
                    exchangeEvent.Level.ToString(),
                    exchangeEvent.ExchangeTime.ToString("O", CultureInfo.InvariantCulture),
                    exchangeEvent.Diamonds.ToString(),
                    exchangeEvent.Extra
                    ));
            }
            ExchangeEventObjects.Clear();
            _currentSession["e12"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (InstantOrderEventObject instantOrderEvent in DeleteStallGoodsEventObjects)
            {
                objs.Add(CombineMetas("_",
                    instantOrderEvent.Level.ToString(),
                    instantOrderEvent.OrderTime.ToString("O", CultureInfo.InvariantCulture),
                    instantOrderEvent.Diamonds.ToString()
                    ));
            }
            DeleteStallGoodsEventObjects.Clear();
            _currentSession["e13"] = CombineRecord(objs.ToArray());
            objs.Clear();

            // The code text and Extra are written as given, so any '_', '&' or '#' inside them
            // becomes part of the record text.
            foreach (ExchangeCodeEventObject exchangeCodeEvent in ExchangeCodeEventObjects)
            {
                objs.Add(CombineMetas("_",
                    exchangeCodeEvent.ExchangeTime.ToString("O", CultureInfo.InvariantCulture),
                    exchangeCodeEvent.Code,
                    exchangeCodeEvent.Coins.ToString(),
                    exchangeCodeEvent.Diamonds.ToString(),
                    exchangeCodeEvent.Extra
                    ));
            }
            ExchangeCodeEventObjects.Clear();
            _currentSession["e14"] = CombineRecord(objs.ToArray());
            objs.Clear();

            // Only the value's fields are written; the dictionary key is the same guid.
            foreach (KeyValuePair<string, SignEventObject> pair in SignEventObjects)
            {
                objs.Add(CombineMetas("_",
                    pair.Value.Guid,
                    pair.Value.StartTime.ToString("O", CultureInfo.InvariantCulture),
                    pair.Value.Count.ToString(),
                    pair.Value.Points.ToString(),
                    pair.Value.Exp.ToString()
                    ));
            }
            SignEventObjects.Clear();
            _currentSession["e15"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (PointsToGiftPackageEventObject pointsToGiftPackageEvent in PointsToGiftPackageEventObjects)
            {
                objs.Add(CombineMetas("_",
                    pointsToGiftPackageEvent.Guid,
                    pointsToGiftPackageEvent.ExchangeTime.ToString("O", CultureInfo.InvariantCulture),
                    pointsToGiftPackageEvent.CostPoints.ToString(),
                    pointsToGiftPackageEvent.RemainingPoints.ToString()
                    ));
            }
            PointsToGiftPackageEventObjects.Clear();
            _currentSession["e16"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (OpenGiftPackageEventObject openGiftPackageEvent in OpenGiftPackageEventObjects)
            {
                objs.Add(CombineMetas("_",
                    openGiftPackageEvent.Guid,
                    openGiftPackageEvent.OpenTime.ToString("O", CultureInfo.InvariantCulture),
                    openGiftPackageEvent.Extra
                    ));
            }
            OpenGiftPackageEventObjects.Clear();
            _currentSession["e17"] = CombineRecord(objs.ToArray());
            objs.Clear();

            foreach (LotteryEventObject lotteryEvent in LotteryEventObjects)
            {
                objs.Add(CombineMetas("_",
                    lotteryEvent.LotteryTime.ToString("O", CultureInfo.InvariantCulture),
                    lotteryEvent.DiamondCost.ToString(),
                    lotteryEvent.RefreshCount.ToString(),
                    lotteryEvent.CoinCost.ToString(),
                    lotteryEvent.RewardTypeId.ToString(),
                    lotteryEvent.RewardItemId.ToString(),
                    lotteryEvent.RewardAmount.ToString()
                    ));
            }
            LotteryEventObjects.Clear();
            _currentSession["e18"] = CombineRecord(objs.ToArray());

            // Appends the finished record to _lines and rewrites the cache file.
            InteralFlush();
        }

        #region FOR DEVELOPERS
        /// <summary>
        /// Tracks scene visits by name. Entering adds one to OpenCount and stamps EnterTime;
        /// leaving adds the time since EnterTime to TotalStayTime. A second enter without a leave
        /// first banks the time of the earlier visit, so that time is kept; a leave without an
        /// enter does nothing. Example: entering at 10 s and leaving at 25 s gives OpenCount 1 and
        /// 15 s of stay.
        /// </summary>
        public static void SceneEvent(bool enter, string sceneName)
        {
            if (!SceneEventObjects.ContainsKey(sceneName))
            {
                SceneEventObjects[sceneName] = new SceneEventObject();
            }

            if (enter)
            {
                if (SceneEventObjects[sceneName].HasEnter)
                {
                    SceneEventObjects[sceneName].TotalStayTime += (Time.realtimeSinceStartup - SceneEventObjects[sceneName].EnterTime);
                }
                SceneEventObjects[sceneName].HasEnter = true;
                SceneEventObjects[sceneName].OpenCount++;
                SceneEventObjects[sceneName].EnterTime = Time.realtimeSinceStartup;
            }
            else
            {
                if (SceneEventObjects[sceneName].HasEnter)
                {
                    SceneEventObjects[sceneName].HasEnter = false;
                    SceneEventObjects[sceneName].TotalStayTime += (Time.realtimeSinceStartup - SceneEventObjects[sceneName].EnterTime);
                }
            }
        }
        #endregion

        #region FOR FarmManager
        /// <summary>
        /// Adds to the goods' running produce totals; the first call for an id creates the entry at
        /// zero.
        /// </summary>
        public static void ProduceEvent(int goodsId, int amount, int exp)
        {
            if (!ProduceEventObjects.ContainsKey(goodsId))
            {
                ProduceEventObjects[goodsId] = new ProduceEventObject();
            }

            ProduceEventObjects[goodsId].Amount += amount;
            ProduceEventObjects[goodsId].Exp += exp;
        }
        #endregion

        #region FOR OrderManager
        /// <summary>
        /// Running totals per goods id of stall purchases.
        /// </summary>
        public static void BuyFromStallEvent(int goodsId, int amount, int outCoins)
        {
            if (!BuyFromStallEventObjects.ContainsKey(goodsId))
            {
                BuyFromStallEventObjects[goodsId] = new BuyFromStallEventObject();
            }

            BuyFromStallEventObjects[goodsId].Amount += amount;
            BuyFromStallEventObjects[goodsId].Coins += outCoins;
        }

        /// <summary>
        /// Combines type and goods id into one key, e.g. typeId 2 and goodsId 15 become 2_15.
        /// </summary>
        public static void BuyFromStoreEvent(int typeId, int goodsId, int amount, int outCoins)
        {
            string key = CombineMetas("_", typeId.ToString(), goodsId.ToString());
            if (!BuyFromStoreEventObjects.ContainsKey(key))
            {
                BuyFromStoreEventObjects[key] = new BuyFromStallEventObject();
            }

            BuyFromStoreEventObjects[key].Amount += amount;
            BuyFromStoreEventObjects[key].Coins += outCoins;
        }

        /// <summary>
        /// Running totals per goods id of stall sales.
        /// </summary>
        public static void SellInStallEvent(int goodsId, int amount, int inCoins)
        {
            if (!SellInStallEventObjects.ContainsKey(goodsId))
            {
                SellInStallEventObjects[goodsId] = new BuyFromStallEventObject();
            }

            SellInStallEventObjects[goodsId].Amount += amount;
            SellInStallEventObjects[goodsId].Coins += inCoins;
        }

        /// <summary>
        /// The first call for an id stores the amount; later calls add to it.
        /// </summary>
        public static void UseEvent(int goodsId, int amount)
        {
            if (!UseEventObjects.ContainsKey(goodsId))
            {
                UseEventObjects[goodsId] = amount;
            }
            else
            {
                UseEventObjects[goodsId] += amount;
            }
        }

        /// <summary>
        /// Each call counts one completed order.
        /// </summary>
        public static void CompleteOrderEvent(int inCoins, int exp)
        {
            OrderEventObjects.Amount++;
            OrderEventObjects.Coins += inCoins;
            OrderEventObjects.Exp += exp;
        }

        /// <summary>
        /// Summed into k16.
        /// </summary>
        public static void CompleteBuildEvent(int exp)
        {
            _expInBuild += exp;
        }

        /// <summary>
        /// Summed into k17.
        /// </summary>
        public static void CleanBarrierEvent(int exp)
        {
            _expClean += exp;
        }
        #endregion

        #region FOR PayManager
        /// <summary>
        /// Records one purchase per order id, overwriting every field if the same id is reported
        /// again in the session. Level and OrderTime come from GameDataManager at call time; tag
        /// and extra default to empty strings.
        /// </summary>
        public static void BuyIapEvent(string orderId, string iapGoodsId, int inCoins, int inDiamonds, string tag = "", string extra = "")
        {
            if (!BuyIapEventObjects.ContainsKey(orderId))
            {
                BuyIapEventObjects[orderId] = new BuyIapEventObject();
            }

            BuyIapEventObjects[orderId].Level = GameDataManager.MyGameData.Level;
            BuyIapEventObjects[orderId].OrderTime = GameDataManager.LoginServerTime;
            BuyIapEventObjects[orderId].IapGoodsId = iapGoodsId;
            BuyIapEventObjects[orderId].Coins = inCoins;
            BuyIapEventObjects[orderId].Diamonds = inDiamonds;
            BuyIapEventObjects[orderId].Tag = tag;
            BuyIapEventObjects[orderId].Extra = extra;
        }
        #endregion

        #region FOR BuildManager
        /// <summary>
        /// Keyed by amount; the entry is overwritten, not summed, when the same amount is reported
        /// again.
        /// </summary>
        public static void ReclaimEvent(int amount, int outDiamonds)
        {
            if (!ReclaimEventObjects.ContainsKey(amount))
            {
                ReclaimEventObjects[amount] = new ReclaimEventObject();
            }

            ReclaimEventObjects[amount].Level = GameDataManager.MyGameData.Level;
            ReclaimEventObjects[amount].UnlockTime = GameDataManager.LoginServerTime;
            ReclaimEventObjects[amount].Diamonds = outDiamonds;
        }

        /// <summary>
        /// One entry per storage level with the player level and diamonds spent; a repeat of the
        /// same storage level overwrites it.
        /// </summary>
        public static void BarnUpgradeEvent(int storageLevel, int outDiamonds)
        {
            if (!BarnUpgradeEventObjects.ContainsKey(storageLevel))
            {
                BarnUpgradeEventObjects[storageLevel] = new StorageUpgradeEventObject();
            }

            BarnUpgradeEventObjects[storageLevel].Level = GameDataManager.MyGameData.Level;
            BarnUpgradeEventObjects[storageLevel].UpgradeTime = GameDataManager.LoginServerTime;
            BarnUpgradeEventObjects[storageLevel].Diamonds = outDiamonds;
        }

        /// <summary>
        /// Same as BarnUpgradeEvent but stored in the silo dictionary and written as e4.
        /// </summary>
        public static void SiloUpgradeEvent(int storageLevel, int outDiamonds)
        {
            if (!SiloUpgradeEventObjects.ContainsKey(storageLevel))
            {
                SiloUpgradeEventObjects[storageLevel] = new StorageUpgradeEventObject();
            }

            SiloUpgradeEventObjects[storageLevel].Level = GameDataManager.MyGameData.Level;
            SiloUpgradeEventObjects[storageLevel].UpgradeTime = GameDataManager.LoginServerTime;
            SiloUpgradeEventObjects[storageLevel].Diamonds = outDiamonds;
        }

        /// <summary>
        /// One entry per feature name with the coins spent.
        /// </summary>
        public static void FeatureUnlockEvent(string feature, int outCoins)
        {
            if (!FeatureEventObjects.ContainsKey(feature))
            {
                FeatureEventObjects[feature] = new FeatureEventObject();
            }

            FeatureEventObjects[feature].Level = GameDataManager.MyGameData.Level;
            FeatureEventObjects[feature].UnlockTime = GameDataManager.LoginServerTime;
            FeatureEventObjects[feature].Coins = outCoins;
        }
        #endregion

        /// <summary>
        /// One entry per chest id; every field is overwritten on a repeat, so rewards are not
        /// summed.
        /// </summary>
        public static void MapChestEvent(int chestId, int inCoins, int exp, int inDiamonds, int toolId)
        {
            if (!ChestEventObjects.ContainsKey(chestId))
            {
                ChestEventObjects[chestId] = new ChestEventObject();
            }

            ChestEventObjects[chestId].Exp = exp;
            ChestEventObjects[chestId].OpenTime = GameDataManager.LoginServerTime;
            ChestEventObjects[chestId].Coins = inCoins;
            ChestEventObjects[chestId].Diamonds = inDiamonds;
            ChestEventObjects[chestId].ToolId = toolId;
        }

        /// <summary>
        /// Mine diamonds join achievement reward diamonds in the k19 sum.
        /// </summary>
        public static void GetDiamondFromMine(int diamond)
        {
            _diamondsOther += diamond;
        }

        /// <summary>
        /// Stores level, time and star for the achievement; a later call for the same id in a
        /// session replaces them.
        /// </summary>
        public static void AchievementEvent(int achieveId, int star)
        {
            if (!AchievementEventObjects.ContainsKey(achieveId))
            {
                AchievementEventObjects[achieveId] = new AchievementEventObject();
            }

            AchievementEventObjects[achieveId].Level = GameDataManager.MyGameData.Level;
            AchievementEventObjects[achieveId].AchieveTime = GameDataManager.LoginServerTime;
            AchievementEventObjects[achieveId].Star = star;
        }

        /// <summary>
        /// Experience goes to the k18 sum and diamonds to k19.
        /// </summary>
        public static void AchievementRewardEvent(int exp, int diamonds)
        {
            _expOther += exp;
            _diamondsOther += diamonds;
        }

        /// <summary>
        /// The key is whatever MyGameData.Level holds at call time; a repeat for the same level
        /// overwrites the time.
        /// </summary>
        public static void LevelUpEvent()
        {
            LevelUpEventObjects[GameDataManager.MyGameData.Level] = GameDataManager.LoginServerTime;
        }

        /// <summary>
        /// One entry per speed-up type, keeping only the latest time and diamonds.
        /// </summary>
        public static void SpeedUpEvent(string type, int outDiamonds)
        {
            if (!SpeedUpEventObjects.ContainsKey(type))
            {
                SpeedUpEventObjects[type] = new SpeedUpEventObject();
            }

            SpeedUpEventObjects[type].SpeedUpTime = GameDataManager.LoginServerTime;
            SpeedUpEventObjects[type].Diamonds = outDiamonds;
        }

        /// <summary>
        /// Appends an entry per call; nothing is merged.
        /// </summary>
        public static void ExpandSlotsEvent(int buildingId, int slotsCount, int outDiamonds)
        {
            ExpandSlotsEventObjects.Add(new ExpandSlotsEventObject
                {
                    BuildingId = buildingId,
                    SlotsCount = slotsCount,
                    Level = GameDataManager.MyGameData.Level,
                    ExpandTime = GameDataManager.LoginServerTime,
                    Diamonds = outDiamonds
                });
        }

        /// <summary>
        /// Appends one instant-order entry per call.
        /// </summary>
        public static void InstantOrderEvent(int outDiamonds)
        {
            InstantOrderEventObjects.Add(new InstantOrderEventObject
                {
                    Level = GameDataManager.MyGameData.Level,
                    OrderTime = GameDataManager.LoginServerTime,
                    Diamonds = outDiamonds
                });
        }

        /// <summary>
        /// Appends one deletion entry, reusing the instant-order shape.
        /// </summary>
        public static void DeleteStallGoodsEvent(int outDiamonds)
        {
            DeleteStallGoodsEventObjects.Add(new InstantOrderEventObject
                {
                    Level = GameDataManager.MyGameData.Level,
                    OrderTime = GameDataManager.LoginServerTime,
                    Diamonds = outDiamonds
                });
        }

        /// <summary>
        /// Encodes the goods map as id-count pairs joined by '|', e.g. {3:5, 7:2} gives 3-5|7-2.
        /// goods must not be null, as the loop enumerates it directly.
        /// </summary>
        public static void ExchangeMaterialsEvent(int outDiamonds, Dictionary<int, int> goods)
        {
            ExchangeEventObject exchangeEvent = new ExchangeEventObject
                {
                    Level = GameDataManager.MyGameData.Level,
                    ExchangeTime = GameDataManager.LoginServerTime,
                    Diamonds = outDiamonds
                };

            List<string> extraInfo = new List<string>();
            foreach (KeyValuePair<int, int> keyValuePair in goods)
            {
                extraInfo.Add(string.Format("{0}-{1}", keyValuePair.Key, keyValuePair.Value));
            }
            exchangeEvent.Extra = CombineMetas("|", extraInfo.ToArray());
            ExchangeEventObjects.Add(exchangeEvent);
        }

        /// <summary>
        /// Appends the redemption as given, with the time from GameDataManager.
        /// </summary>
        public static void ExchangeCodeEvent(string code, int inCoins, int inDiamonds, string extra)
        {
            ExchangeCodeEventObject exchangeCodeEvent = new ExchangeCodeEventObject
                {
                    Code = code,
                    ExchangeTime = GameDataManager.LoginServerTime,
                    Coins = inCoins,
                    Diamonds = inDiamonds,
                    Extra = extra
                };
            ExchangeCodeEventObjects.Add(exchangeCodeEvent);
        }

        /// <summary>
        /// The first call for a guid creates the entry with its start time; each call then adds one
        /// to Count and adds points and exp. Example: two calls with 10 points and 5 exp give Count
        /// 2, Points 20, Exp 10.
        /// </summary>
        public static void SignEvent(string guid, int points, int exp)
        {
            if (!SignEventObjects.ContainsKey(guid))
            {
                SignEventObjects[guid] = new SignEventObject
                    {
                        StartTime = GameDataManager.LoginServerTime,
                        Guid = guid
                    };
            }

            SignEventObjects[guid].Count++;
            SignEventObjects[guid].Points += points;
            SignEventObjects[guid].Exp += exp;
        }

        /// <summary>
        /// Appends one entry per exchange with the points spent and left.
        /// </summary>
        public static void PointsToGiftPackageEvent(string guid, int costPoints, int remainingPoints)
        {
            PointsToGiftPackageEventObjects.Add(new PointsToGiftPackageEventObject
                {
                    Guid = guid,
                    ExchangeTime = GameDataManager.LoginServerTime,
                    CostPoints = costPoints,
                    RemainingPoints = remainingPoints
                });
        }

        /// <summary>
        /// The entry is added to the list first and Extra is filled in afterwards on the same
        /// object, so the listed entry sees it. With no rewards Extra stays null and is written as
        /// an empty field. Each reward becomes type-id-amount, joined by '|', e.g. rewards (1,10,5)
        /// and (2,3,1) give 1-10-5|2-3-1.
        /// </summary>
        public static void OpenGiftPackageEvent(string guid, IList<RewardItem> gotRewardItems)
        {
            OpenGiftPackageEventObject openGiftPackageEvent = new OpenGiftPackageEventObject
                {
                    Guid = guid,
                    OpenTime = GameDataManager.LoginServerTime,
                };
            OpenGiftPackageEventObjects.Add(openGiftPackageEvent);

            if (gotRewardItems == null || gotRewardItems.Count == 0)
            {
                return;
            }

            string[] extraInfo = new string[gotRewardItems.Count];
            for (int i = 0; i < extraInfo.Length; i++)
            {
                extraInfo[i] = CombineMetas("-", gotRewardItems[i].Type.ToString(), gotRewardItems[i].Id.ToString(), gotRewardItems[i].Amount.ToString());
            }
            openGiftPackageEvent.Extra = CombineMetas("|", extraInfo);
        }

        /// <summary>
        /// Copies the reward's type, id and amount, so rewardItem must not be null.
        /// </summary>
        public static void LotteryEvent(int diamondCost, int refreshCount, int coinCost, RewardItem rewardItem)
        {
            LotteryEventObject lotteryEvent = new LotteryEventObject
                {
                    LotteryTime = GameDataManager.LoginServerTime,
                    DiamondCost = diamondCost,
                    RefreshCount = refreshCount,
                    CoinCost = coinCost,
                    RewardTypeId = rewardItem.Type,
                    RewardItemId = rewardItem.Id,
                    RewardAmount = rewardItem.Amount
                };
            LotteryEventObjects.Add(lotteryEvent);
        }

        /// <summary>
        /// Appends the record and snapshots the list under the lock, then writes the snapshot
        /// outside it. The file is replaced with every pending record rather than appended to, so
        /// records removed by successful uploads since the last flush disappear from it here.
        /// </summary>
        private static void InteralFlush()
        {
            string[] temp;
            lock (_lines)
            {
                _lines.Add(Serialize(_currentSession));
                temp = _lines.ToArray();
            }
            File.WriteAllLines(_cachePath, temp, Encoding.UTF8);
        }

        #region UTILITY
        /// <summary>
        /// string.Join treats a null element as empty, so a null field keeps its position as an
        /// empty slot.
        /// </summary>
        private static string CombineMetas(string separator, params string[] metas)
        {
            return string.Join(separator, metas);
        }

        /// <summary>
        /// Joins entries with '&amp;'; no entries give an empty string.
        /// </summary>
        private static string CombineRecord(params string[] records)
        {
            return string.Join("&", records);
        }

        /// <summary>
        /// Parses the Serialize format back: a key runs up to the next '__', its value up to the
        /// next '#' or the end. Trace for a__1#b__2: key a, value 1, continue after '#'; key b, no
        /// '#' so the value runs to the end and the loop stops. Only the first '__' after a key's
        /// start splits, so a value may contain '__' or '___' as RowKey does, but a key may not.
        /// </summary>
        private static Dictionary<string, string> Deserialize(string session)
        {
            var dict = new Dictionary<string, string>();

            int index = 0, index2;
            do
            {
                // When no further '__' exists, the remaining text is ignored and parsing stops.
                index2 = session.IndexOf("__", index, StringComparison.CurrentCulture);
                if (index2 == -1)
                {
                    break;
                }
                var key = session.Substring(index, (index2 - index));
                index = (index2 + 2);
                
                index2 = session.IndexOf("#", index, StringComparison.CurrentCulture);
                if(index2 == -1)
                {
                    index2 = session.Length;
                }
                var value = session.Substring(index,(index2 - index));

                // Skips the '#' so the next key starts right after it.
                index = (index2 + 1);

                dict[key] = value;
            }
            while (index2 < session.Length);

            return dict;
        }

        /// <summary>
        /// Writes key__value pairs joined by '#' with no trailing '#', e.g. a:1 and b:2 give
        /// a__1#b__2; the counter spots the last pair. Values must not contain '#' or line breaks,
        /// since Deserialize splits on '#' and the cache stores one record per line.
        /// </summary>
        private static string Serialize(Dictionary<string, string> session)
        {
            var sb = new StringBuilder();
            
            int counter = 1;
            foreach (var kvp in session)
            {
                sb.Append(string.Format("{0}__{1}{2}", kvp.Key, kvp.Value, counter == session.Count ? string.Empty : "#"));
                
                counter++;
            }

            return sb.ToString();
        }
        #endregion
    }
}
