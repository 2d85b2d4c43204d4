/*
 * Keeps one persistent scene object and a set of static services used across the game: goods stock
 * setup, avatar sprites, a wildcard profanity filter, an ignore list, contacts and per-day chat
 * history. Start fills in any missing stock entries and hashes the stock. It then loads avatars,
 * filter words, the ignore list and contacts, so the static getters return empty or default
 * results until it has run. Chat history is cached in two dictionaries keyed by contact guid, one
 * holding every loaded record in timestamp order and one holding a single day. Each day is
 * persisted under a Chat/<guid> directory, keyed by its UTC midnight ticks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Data;
using JallaRio.Framework.Manager;
using Newtonsoft.Json;

namespace Assets.Farm.Scripts
{
    public class Global : MonoBehaviour
    {
        public static int StockId;
        /// <summary>
        /// Singleton instance set by the first Awake.
        /// </summary>
        public static Global Init;

        /// <summary>
        /// Avatar sprites keyed by sprite name; it stays null when loading finds none, which
        /// GetAvatar treats as having no avatars.
        /// </summary>
        public static Dictionary<string, Sprite> Avatars;

        public Material GreyableMaterial;

        /// <summary>
        /// Maps each compiled wildcard pattern to an asterisk mask as long as its source line;
        /// Regex keys compare by reference, so repeated lines give separate entries.
        /// </summary>
        private static Dictionary<Regex, string> _dirtyWords;
        private static List<string> _ignoreList;
        /// <summary>
        /// Contacts keyed by guid; UpdateContact stores by contact.Guid, so a second contact with
        /// the same guid replaces the first.
        /// </summary>
        private static Dictionary<string, ContactData> _contacts;
        /// <summary>
        /// Every chat record loaded or added so far for each guid, kept in ascending timestamp
        /// order by the insert helpers.
        /// </summary>
        private static Dictionary<string, List<ChatData>> _chatRecords = new Dictionary<string, List<ChatData>>();
        /// <summary>
        /// For each guid, the records of one day only; LoadCurrentDayChatRecords swaps this list
        /// when another day is requested, and UpdateChatRecord writes it back to storage.
        /// </summary>
        private static Dictionary<string, List<ChatData>> _curretDayChatRecords = new Dictionary<string, List<ChatData>>();

        private void Awake()
        {
            // The first instance survives scene loads; any later copy is destroyed, so one Global
            // remains.
            if(Init == null)
            {
                GameObject.DontDestroyOnLoad(gameObject);
                Init = this;
            }
            else if(Init != this)
            {
                GameObject.Destroy(gameObject);
            }
        }

        private void Start()
        {            
            OrderManager.Init();

            // Every configured goods id gets a stock entry starting at zero, so lookups such as
            // GoodsStock[id] in the UI find a key.
            foreach(KeyValuePair<int,GoodsConfig> item in Assets.Farm.Scripts.Config.ConfigModel.GoodsConfigs)
            {
                if (!GameDataManager.GameData.GoodsStock.ContainsKey(item.Key)) {
                    GameDataManager.GameData.GoodsStock.Add (item.Key, 0);
                }
            }
            // The hash is taken after the fill, so it covers the added zero entries.
            GameDataManager.GameData.GoodsStockMd5 = MD5.ComputeString (JsonConvert.SerializeObject (GameDataManager.GameData.GoodsStock));

            LoadAvatar();
            LoadDirtyWords();
            LoadIgnoreList();
            LoadContacts();
        }

        public static bool IsIgnoredMessageFrom(string guid)
        {
            // A null or empty guid, or a list that is not yet loaded, counts as not ignored.
            if(string.IsNullOrEmpty(guid)) return false;
            
            return _ignoreList != null && _ignoreList.Contains(guid);
        }

        public static void IgnoreMessageFrom(string guid)
        {
            if(string.IsNullOrEmpty(guid)) return;

            if(_ignoreList == null) _ignoreList = new List<string>();
            // Duplicates are skipped, and storage is written only when the list actually changes.
            if(!_ignoreList.Contains(guid))
            {
                _ignoreList.Add(guid);
                LocalStorage.SaveObject("IgnoreList", _ignoreList, true);
            }
        }

        public static void UnignoreMessageFrom(string guid)
        {
            if(string.IsNullOrEmpty(guid)) return;
            
            // With no list loaded there is nothing to remove, so an empty list is created and
            // nothing is saved.
            if(_ignoreList == null)
            {
                _ignoreList = new List<string>();
                return;
            }

            if(_ignoreList.Contains(guid))
            {
                _ignoreList.Remove(guid);
                LocalStorage.SaveObject("IgnoreList", _ignoreList, true);
            }
        }

        public static string[] GetIgnoreMessageList(string guid)
        {
            // Returns a new array, so callers cannot change the stored list through it.
            return _ignoreList != null ? _ignoreList.ToArray() : new string[0];
        }

        private static void LoadIgnoreList()
        {
            // A missing stored list becomes an empty one, so later checks need not handle null.
            _ignoreList = LocalStorage.LoadObject<List<string>>("IgnoreList", true) ?? new List<string>();
        }

        public static ContactData[] GetContacts()
        {
            // Newest contact first by LastContactTime; returns an empty array before loading.
            return _contacts != null ? _contacts.Values.OrderByDescending(p => p.LastContactTime).ToArray() : new ContactData[0];
        }

        public static void UpdateContact(ContactData contact)
        {
            // Ignored until LoadContacts has run; after that the contact is added or replaced by
            // Guid and the whole dictionary is written back.
            if(_contacts == null) return;

            _contacts[contact.Guid] = contact;
            LocalStorage.SaveObject("ContactList", _contacts, true);
        }

        private static void LoadContacts()
        {
            _contacts = LocalStorage.LoadObject<Dictionary<string, ContactData>>("ContactList", true)
                        ?? new Dictionary<string, ContactData>();
        }

        public static bool HasEarlyChatRecords(string guid, long timestamp)
        {
            // Normalises to UTC midnight so the comparison is against day keys; for example, a
            // timestamp at 15:30 becomes the ticks of 00:00 on that day.
            long day = UtcTimestampToDayLong(timestamp);
            string directoryPath = Path.Combine("Chat", guid);
            string[] keys = LocalStorage.AllKeys(directoryPath)
                                .OrderBy(p => p)
                                .ToArray();

            for(int i = keys.Length - 1; i >= 0; i--)
            {
                long d;
                // Keys that do not parse as long are skipped; the method returns true as soon as
                // any stored day is strictly earlier than the given day.
                if(long.TryParse(keys[i], out d) && d < day)
                {
                    return true;
                }
            }                                

            return false;
        }

        public static ChatData[] GetChatRecords(string guid, long day)
        {
            string directoryPath = Path.Combine("Chat", guid);
            // Keys are sorted as strings; day ticks with the same digit count sort the same way as
            // numbers, so walking from the end visits the newest day first.
            string[] keys = LocalStorage.AllKeys(directoryPath)
                                .OrderBy(p => p)
                                .ToArray();

            if(keys.Length == 0) return new ChatData[0];
            
            for(int i = keys.Length - 1; i >= 0; i--)
            {
                long d;
                if(long.TryParse(keys[i], out d))
                {
                    // The first stored day at or before the requested one that loads wins, so a
                    // day with no history falls back to the nearest earlier day. Example: with
                    // stored days D1 < D3, a request for D2 returns the D1 records.
                    if(d <= day && LoadCurrentDayChatRecords(guid, d))
                    {
                        // Copies the cached list into a new array.
                        return _curretDayChatRecords[guid].ToArray();
                    }
                }
            }
            
            return new ChatData[0];
        }

        public static void UpdateChatRecord(string targetGuid, ChatData chatData)
        {
            long day = UtcTimestampToDayLong(chatData.Timestamp);
            // Finds or loads the message's day into the current-day cache; when no record of that
            // day exists anywhere, it starts a new empty list.
            if(!LoadCurrentDayChatRecords(targetGuid, day)) _curretDayChatRecords[targetGuid] = new List<ChatData>();
            if(!_curretDayChatRecords.ContainsKey(targetGuid)) _curretDayChatRecords[targetGuid] = new List<ChatData>();
            // Adds the message in timestamp order to both caches; LoadCurrentDayChatRecords has
            // already created the all-records list for this guid.
            InsertChatRecord(chatData, _curretDayChatRecords[targetGuid]);
            InsertChatRecord(chatData, _chatRecords[targetGuid]);
            // Only the current day's list is written, under the day's tick string.
            LocalStorage.SaveObject(Path.Combine("Chat", targetGuid), day.ToString(), _curretDayChatRecords[targetGuid], false);
        }

        private static bool LoadCurrentDayChatRecords(string guid, long day)
        {
            // Reuses the cached day when it already holds a record in [day, day + one day); this
            // expects day to be a UTC midnight value from UtcTimestampToDayLong.
            if(_curretDayChatRecords.ContainsKey(guid) && _curretDayChatRecords[guid].Any(p => p.Timestamp >= day && p.Timestamp < day + TimeSpan.TicksPerDay))
            {
                return true;
            }

            // Next it checks memory: any already loaded records for that day replace the cached
            // day.
            if(_chatRecords.ContainsKey(guid))
            {
                var records = _chatRecords[guid].Where(p => p.Timestamp >= day && p.Timestamp < day + TimeSpan.TicksPerDay).ToList();
                if(records.Count > 0)
                {
                    _curretDayChatRecords[guid] = records;
                    return true;
                }
            }
            else
            {
                // Makes sure the all-records list exists before the disk merge below and before
                // callers insert into it.
                _chatRecords[guid] = new List<ChatData>();
            }

            string directoryPath = Path.Combine("Chat", guid);
            // Last, it reads the day file; a missing file returns false and leaves the day cache
            // unchanged.
            var diskRecords = LocalStorage.LoadObject<List<ChatData>>(directoryPath, day.ToString(), false);
            if(diskRecords == null) return false;

            // Sorted first because InsertChatRecords expects its batch in ascending order.
            diskRecords = diskRecords.OrderBy(p => p.Timestamp).ToList();
            _curretDayChatRecords[guid] = diskRecords;
            InsertChatRecords(diskRecords, _chatRecords[guid]);
            return true;
        }

        /// <summary>
        /// Inserts before the first record with a strictly larger timestamp, so equal timestamps
        /// keep arrival order. Example: inserting 20 into [10, 20, 30] places it at index 2, after
        /// the existing 20.
        /// </summary>
        private static void InsertChatRecord(ChatData record, List<ChatData> destRecords)
        {
            if(destRecords.Count == 0)
            {
                destRecords.Add(record);
                return;
            }
            
            for(int i = 0; i < destRecords.Count; i++)
            {
                if(destRecords[i].Timestamp > record.Timestamp)
                {
                    destRecords.Insert(i, record);
                    return;
                }
            }
            
            destRecords.Add(record);
        }

        /// <summary>
        /// Merges an ascending batch into an ascending list, and startIndex moves past each
        /// insertion so the next item scans only the later part. Example: dest [5, 15] with batch
        /// [10, 20, 25] inserts 10 at index 1. Then 20 reaches the last element 15, which sets
        /// checkCompleted, and 20 is appended. Then 25 is appended, giving [5, 10, 15, 20, 25].
        /// </summary>
        private static void InsertChatRecords(IList<ChatData> ascendingRecords, List<ChatData> destRecords)
        {
            if(destRecords.Count == 0)
            {
                destRecords.AddRange(ascendingRecords);
                return;
            }

            bool checkCompleted = false;
            int startIndex = 0;
            for(int i = 0; i < ascendingRecords.Count; i++)
            {
                if(!checkCompleted)
                {
                    bool inserted = false;
                    for(int j = startIndex; j < destRecords.Count; j++)
                    {
                        // Once the scan passes the last element without inserting, all remaining
                        // batch items are appended without comparing.
                        if(j == destRecords.Count - 1 && destRecords[j].Timestamp <= ascendingRecords[i].Timestamp) checkCompleted = true;
                        if(destRecords[j].Timestamp > ascendingRecords[i].Timestamp)
                        {
                            destRecords.Insert(j, ascendingRecords[i]);
                            startIndex = j + 1;
                            inserted = true;
                            break;
                        }
                    }
                    if(!inserted) destRecords.Add(ascendingRecords[i]);
                }
                else
                {
                    destRecords.Add(ascendingRecords[i]);
                }
            }
        }

        /// <summary>
        /// Looks up the sprite named by the index and falls back to the sprite named default;
        /// returns null when neither exists or no avatars were loaded.
        /// </summary>
        public static Sprite GetAvatar(int index)
        {
            if(Avatars == null) return null;

            if(Avatars.ContainsKey(index.ToString()))
            {
                return Avatars[index.ToString()];
            }

            return Avatars.ContainsKey("default") ? Avatars["default"] : null;
        }

        private static void LoadAvatar()
        {
            Sprite[] images = PrefabManager.LoadAll<Sprite>("avatar","Avatar");
            if(images == null) return;

            Avatars = new Dictionary<string, Sprite>();
            foreach(var image in images)
            {
                // A later sprite with the same name replaces the earlier one.
                Avatars[image.name] = image;
            }
        }

        public static string ProfanityFilter(string input)
        {
            // Null input, or input when no words are loaded, comes back unchanged and untrimmed.
            if(_dirtyWords == null || _dirtyWords.Count == 0 || input == null) return input;

            var result = input.Trim();
            if(string.IsNullOrEmpty(result)) return result;

            // Each pattern replaces its matches with its fixed mask, whose length follows the
            // word-list line and not the matched text. Example: the line ab* turns the word abcdef
            // into ***.
            foreach(var dirtyWord in _dirtyWords)
            {
                result = dirtyWord.Key.Replace(result, dirtyWord.Value);
            }

            return result;
        }

        public static bool ProfanityCheck(string input)
        {
            // Matches against the untrimmed input and stops at the first pattern that matches.
            if(_dirtyWords == null || _dirtyWords.Count == 0 || string.IsNullOrEmpty(input)) return false;
            
            foreach(var dirtyWord in _dirtyWords)
            {
                if(dirtyWord.Key.IsMatch(input)) return true;
            }
            
            return false;
        }

        private static void LoadDirtyWords()
        {
            _dirtyWords = new Dictionary<Regex, string>();

            // One wildcard pattern per non-empty line of the DirtyWords text asset.
            var textAsset = Resources.Load<TextAsset>("DirtyWords");
            using(var stream = new MemoryStream(textAsset.bytes))
            {
                using(var reader = new StreamReader(stream))
                {
                    while(!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        if(string.IsNullOrEmpty(line)) continue;

                        var regex = ToRegexPattern(line);

                        _dirtyWords[regex] = new string('*', line.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a wildcard line into a word-bounded regex. After escaping, * becomes the lazy .*?
        /// and ? becomes any single character, so a?c becomes \ba.c\b. A leading * is removed and
        /// replaced by the group (^\b)*?, so *ab becomes \b(^\b)*?ab\b. Matching ignores case and
        /// culture.
        /// </summary>
        private static Regex ToRegexPattern(string wildcardSearch)
        {
            string pattern = Regex.Escape(wildcardSearch);
            pattern = pattern.Replace("\\*", ".*?");
            pattern = pattern.Replace("\\?", ".");
            if(pattern.StartsWith(".*?"))
            {
                pattern = pattern.Substring(3);
                pattern = @"(^\b)*?" + pattern;
            }
            pattern = @"\b" + pattern + @"\b";
            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
        /// <summary>
        /// Cuts a tick count to midnight of the same UTC date; for example, ticks for 13:45 become
        /// the ticks for 00:00 that day, so every moment of a day maps to the same key.
        /// </summary>
        public static long UtcTimestampToDayLong(long ticks)
        {
            return new DateTime(ticks, DateTimeKind.Utc).Date.Ticks;
        }
    }
}
