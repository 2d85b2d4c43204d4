using System;
using Assets.Farm.Scripts.Controller;
using JallaRio.Components;
using JallaRio.Controllers;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The prefabs of the social screens: a private chat contact, a leaderboard row, a friend's
    /// row, a recommended player, a world chat line and the name of the friend who helped with a
    /// tree.
    /// </summary>
    public static partial class Prefabs
    {
        public const string LeaderboardItemPath = "Prefabs/LeaderBoards/LeaderboardItem";

        public const string RecentContactPath = "Prefabs/PrivateChat/Recent";

        public const string FriendButtonPath = "Prefabs/FriendButton";

        /// <summary>
        /// One row of the friends panel: name, level, the game avatar and the Facebook picture
        /// each in its own group, the highlight, the remove button and the need-help badge.
        /// </summary>
        private static void FriendButton(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var row = go.AddComponent<FriendButtonController>();
            row.FriendNameText = Child<Text>(go, "Name");
            row.LevelText = Child<Text>(go, "Level");
            row.FriendAvatar = Child<Image>(go, "AvatarGroup/Avatar");
            row.FacebookAvatar = Child<Image>(go, "FacebookAvatarGroup/Avatar");
            row.Light = Child(go, "Light");
            row.RemoveButton = Child(go, "RemoveButton", typeof(Button));
            row.NeedHelpTag = Child(go, "NeedHelpTag");
            // The row opens the private chat with the friend; its remove button deletes the friend.
            go.AddComponent<Button>().onClick.AddListener(row.ClickEnterFriendsFarm);
            row.RemoveButton.GetComponent<Button>().onClick.AddListener(row.RemoveFriend);
        }

        public const string RecommendItemPath = "Prefabs/AddFriend/RecommendItem";

        /// <summary>
        /// A recommended player on the add friend screen: name, avatar and level; a tap visits it.
        /// </summary>
        private static void RecommendItem(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var item = go.AddComponent<RecommendController>();
            item.Name = Child<Text>(go, "Name");
            item.Avatar = Child<Image>(go, "Avatar");
            item.GoLevel = Child(go, "GoLevel");
            item.Level = Child<Text>(go, "GoLevel/Level");
            go.AddComponent<Button>().onClick.AddListener(item.OnClick);
        }

        public const string ChatLinePath = "Prefabs/Chat/ChatLine";

        /// <summary>
        /// One line of the world chat: its text, the voice button with its states, the loading
        /// mark, the retry button of a line that failed to send, and the sender name's underline.
        /// </summary>
        private static void ChatLinePrefab(GameObject go)
        {
            var rect = go.AddComponent<RectTransform>();
            // The line spans its container's width from the top-left, as tall as its wrapped text.
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0, 1);
            rect.sizeDelta = Vector2.zero;
            go.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var line = go.AddComponent<ChatLine>();
            line.Rect = rect;
            line.TextComponent = go.AddComponent<Text>();
            line.AudioSource = go.GetComponent<AudioSource>();
            line.BtnPlayVoice = Child<Button>(go, "BtnPlayVoice", typeof(Image));
            line.NormalState = Child<Image>(go, "BtnPlayVoice/NormalState");
            line.PlayingState = Child(go, "BtnPlayVoice/PlayingState");
            line.LoadingState = Child(go, "LoadingState");
            line.BtnFailed = Child<Button>(go, "BtnFailed", typeof(Image));
            line.BtnFailed.onClick.AddListener(line.OnFailedClick);
            Child(go, "Underline", typeof(Image));
        }

        /// <summary>As bundle/asset: FruitTreeController loads it so.</summary>
        public const string HelperInfoPath = "Prefabs/HelperInfo/HelperInfo";

        /// <summary>
        /// The helper's name over a tree a friend helped with (FruitTreeController.SetHelperUi).
        /// </summary>
        private static void HelperInfo(GameObject go)
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<UIFollowController>();
            Child<Text>(go, "Name");
        }

        /// <summary>
        /// One contact of the private chat lists: avatar, level, name, the open-contact mark and
        /// the unread count.
        /// </summary>
        private static void RecentContact(GameObject go)
        {
            go.AddComponent<ContactItemController>();
            go.GetComponent<Button>().onClick.AddListener(go.GetComponent<ContactItemController>().OnClick);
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
            // The board's width; four rows fill the list's view.
            ((RectTransform)go.transform).sizeDelta = new Vector2(1000, 140);
            var item = go.AddComponent<LeaderboardItemController>();
            Children(go, "RankChange/down", "RankChange/up", "RankChange/stand", "RankChange/New");
            item.RankChange = Child(go, "RankChange");
            item.IconSprite = new[] {new Sprite(), new Sprite(), new Sprite()};
        }
    }
}
