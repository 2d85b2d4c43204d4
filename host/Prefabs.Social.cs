using System;
using Assets.Farm.Scripts.Controller;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The prefabs of the social screens: a private chat contact and a leaderboard row.
    /// </summary>
    public static partial class Prefabs
    {
        public const string LeaderboardItemPath = "Prefabs/LeaderBoards/LeaderboardItem";

        public const string RecentContactPath = "Prefabs/PrivateChat/Recent";

        /// <summary>
        /// One contact of the private chat lists: avatar, level, name, the open-contact mark and
        /// the unread count.
        /// </summary>
        private static void RecentContact(GameObject go)
        {
            go.AddComponent<ContactItemController>();
            Children(go,
                "AvatarGroup/Avatar", typeof(Image),
                "FacebookAvatarGroup/Avatar", typeof(Image),
                "Level/Text", typeof(Text),
                "Name", typeof(Text),
                "CurrentContactFlag", typeof(Image),
                "NotReadChat/NewNumber", typeof(Text));
        }

        /// <summary>
        /// One leaderboard row: its trend arrows by name and an icon per category.
        /// </summary>
        public static void LeaderboardItem(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var item = go.AddComponent<LeaderboardItemController>();
            Children(go, "RankChange/down", "RankChange/up", "RankChange/stand", "RankChange/New");
            item.RankChange = Child(go, "RankChange");
            item.IconSprite = new[] {new Sprite(), new Sprite(), new Sprite()};
        }
    }
}
