// Stand-in for the storage behind the game's servers: players, saves and other blobs, stalls,
// scores, gift codes, table rows and chat messages, kept in memory and, given a data folder, in
// its state.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JallaRio.ServiceClient.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class ServerState
    {
        private const string FileName = "state.json";
        private readonly object _syncRoot = new object();
        private string _file;

        /// <summary>
        /// Players by guid.
        /// </summary>
        public Dictionary<string, PlayerRecord> Players { get; set; } = new Dictionary<string, PlayerRecord>();

        public int NextShortId { get; set; } = 100001;

        /// <summary>
        /// Stalls by owner guid.
        /// </summary>
        public Dictionary<string, StallRecord> Stalls { get; set; } = new Dictionary<string, StallRecord>();

        public List<LeaderboardEntry> Leaderboard { get; set; } = new List<LeaderboardEntry>();

        /// <summary>
        /// Gift codes and what each gives; a player redeems each code once.
        /// </summary>
        public Dictionary<string, List<RewardItem>> GiftCodes { get; set; } = new Dictionary<string, List<RewardItem>>();

        /// <summary>
        /// What every login is told: the notice (or none), the running promotions and sign events.
        /// </summary>
        public Assets.Farm.Scripts.Notice.NoticeData Notice { get; set; }

        public List<PromotionItem> Promotions { get; set; } = new List<PromotionItem>();

        public List<SignEventData> SignEvents { get; set; } = new List<SignEventData>();

        /// <summary>
        /// Blobs by "container/name": saves ("maps/{guid}") and voices ("voice/{md5}").
        /// </summary>
        public Dictionary<string, byte[]> Blobs { get; set; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// Table rows: table name, then "PartitionKey|RowKey", then the entity.
        /// </summary>
        public Dictionary<string, Dictionary<string, JObject>> Tables { get; set; } = new Dictionary<string, Dictionary<string, JObject>>();

        public List<ChatRecord> ChatLog { get; set; } = new List<ChatRecord>();

        /// <summary>
        /// Tracking events: table ("Login", "UserInfo", "Pay", "CoinItem"), then each event's form fields.
        /// </summary>
        public Dictionary<string, List<Dictionary<string, string>>> Tracking { get; set; } = new Dictionary<string, List<Dictionary<string, string>>>();

        /// <summary>
        /// The oldest app version that may play; a login from an older one is told to update.
        /// </summary>
        public string MinimumAppVersion { get; set; }

        public long LastChatTimestamp { get; set; }

        /// <summary>
        /// Every reader and writer of the state holds this lock.
        /// </summary>
        [JsonIgnore]
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        /// <summary>
        /// The state saved in dataDir, or a new one; null dataDir keeps it in memory only.
        /// Gift codes of the GAME_GIFT_CODES setting ("CODE=[rewards json];CODE2=...") are added.
        /// </summary>
        public static ServerState Load(string dataDir)
        {
            ServerState state = null;
            string file = null;
            if (!string.IsNullOrEmpty(dataDir))
            {
                Directory.CreateDirectory(dataDir);
                file = Path.Combine(dataDir, FileName);
                if (File.Exists(file))
                {
                    state = JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(file));
                }
            }
            state = state ?? new ServerState();
            state._file = file;
            state.AddGiftCodes(Environment.GetEnvironmentVariable("GAME_GIFT_CODES"));
            return state;
        }

        public void AddGiftCodes(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                return;
            }
            lock (_syncRoot)
            {
                foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = entry.IndexOf('=');
                    if (equals <= 0)
                    {
                        continue;
                    }
                    string code = entry.Substring(0, equals).Trim();
                    GiftCodes[code] = JsonConvert.DeserializeObject<List<RewardItem>>(entry.Substring(equals + 1));
                }
                Save();
            }
        }

        /// <summary>
        /// Writes the state to its file, if it has one. Callers hold SyncRoot.
        /// </summary>
        public void Save()
        {
            if (_file == null)
            {
                return;
            }
            string temp = _file + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(this));
            File.Move(temp, _file, true);
        }

        public PlayerRecord FindPlayer(string guid)
        {
            PlayerRecord player;
            return guid != null && Players.TryGetValue(guid, out player) ? player : null;
        }

        /// <summary>
        /// The player last signed in on this device.
        /// </summary>
        public PlayerRecord FindByDevice(string deviceId)
        {
            return Players.Values.Where(p => p.Data.DeviceId == deviceId)
                .OrderByDescending(p => p.Data.LastLoginTime)
                .FirstOrDefault();
        }

        public PlayerRecord FindBySocial(string socialId, SocialPlatform platform)
        {
            return Players.Values.FirstOrDefault(p => p.Data.SocialId == socialId && p.Data.SocialPlatform == platform);
        }

        public PlayerRecord FindByShortId(string shortId)
        {
            return Players.Values.FirstOrDefault(p => p.Data.ShortId == shortId);
        }

        public PlayerRecord CreatePlayer(string deviceId)
        {
            DateTime now = DateTime.UtcNow;
            var player = new PlayerRecord
            {
                Data = new PlayerData
                {
                    Group = "D",
                    Guid = Guid.NewGuid().ToString("N"),
                    ShortId = (NextShortId++).ToString(),
                    DeviceId = deviceId,
                    SocialPlatform = SocialPlatform.Guest,
                    Name = "Player",
                    Level = 1,
                    Inventory = new Dictionary<int, int>(),
                    RegisterTime = now,
                    LastLoginTime = now
                }
            };
            Players[player.Data.Guid] = player;
            return player;
        }

        /// <summary>
        /// True while the player has a help request nobody has answered.
        /// </summary>
        public bool NeedsHelp(PlayerRecord player)
        {
            return player.HelpItems.Any(h => string.IsNullOrEmpty(h.GiverId));
        }

        /// <summary>
        /// A unique, rising chat timestamp (UTC ticks).
        /// </summary>
        public long NextChatTimestamp()
        {
            LastChatTimestamp = Math.Max(LastChatTimestamp + 1, DateTime.UtcNow.Ticks);
            return LastChatTimestamp;
        }
    }
}
