/*
 * Keeps a small list of recommended players, loaded lazily from a JSON file in persistentDataPath
 * whose name is the MD5 of "Recommends". The list is shared static state: Recommends and Add load
 * it on first use, Add saves after each change, and Remove edits only the list already in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JallaRio.ServiceClient.Models;
using Newtonsoft.Json;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.Controllers
{
    public class RecommendData
    {
        public String Guid;
        public int Avatar { get; set; }
        public String CustomAvatar { get; set; }
        public String Name;
        public int Level;
    }

    public class RecommendManager
    {
        private static List<RecommendData> _recommends;
        private const string FileName = "Recommends";

        public static List<RecommendData> Recommends
        {
            get
            {
                if (_recommends == null)
                    LoadData();
                return _recommends;
            }
        }

        /// <summary>
        /// Does nothing if the list was never loaded and does not write the file; the removal is
        /// persisted by the next Add.
        /// </summary>
        public static void Remove(String guid)
        {
            if (_recommends != null)
            {
                var rd = _recommends.Where(r => r.Guid == guid).FirstOrDefault();
                if (rd != null) _recommends.Remove(rd);
            }
        }

        public static void Add(RecommendData rd)
        {
            if (_recommends == null)
                LoadData();

            // Entries whose Guid is already listed, or that belong to a friend, are ignored.
            if (_recommends.Any(r => r.Guid == rd.Guid))
                return;

            if (FriendsUiController.IsFriend(rd.Guid))
                return;

            _recommends.Add(rd);
            // Keeps at most four entries by dropping the oldest from the front, e.g. a fifth Add
            // removes the entry at index 0.
            while (_recommends.Count > 4)
            {
                _recommends.RemoveAt(0);
            }
            SaveData();
        }

        private static void LoadData()
        {
            var path = Path.Combine(Application.persistentDataPath,
                Cryptography.Md5(FileName));
            // A missing file yields an empty list, which is not written until the first Add.
            if (!File.Exists(path))
            {
                _recommends = new List<RecommendData>();
                return;
            }

            var source = File.ReadAllText(path);
            _recommends = JsonConvert.DeserializeObject<List<RecommendData>>(source);
        }

        private static void SaveData()
        {
            var path = Path.Combine(Application.persistentDataPath,
                Cryptography.Md5(FileName));
            var data = JsonConvert.SerializeObject(_recommends);
            File.WriteAllText(path, data);
        }
    }
}
