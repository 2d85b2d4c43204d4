using System;
using System.Reflection;
using Assets.Farm.PrivateChat;
using Assets.Farm.Scripts.LeaderBoards;
using Assets.Farm.Scripts.PrivateChat;
using Assets.Farm.Scripts.Tools;
using JallaRio.Controllers;
using Language;
using UnityEngine;
using UnityEngine.UI;
using static Host.Hierarchy;

namespace Host
{
    /// <summary>
    /// The social screens: the visit loading screen, add a friend, the leaderboards, the private
    /// chat, and on the farm the visited farm's add/remove friend and home buttons.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The loading screen of a visit: its tip and download texts are language texts.
        /// </summary>
        private static void VisitorScene(GameObject root)
        {
            var c = root.GetComponent<VisitorLoadingSceneController>();
            c.LoadingTips = Child<Text>(root, "LoadingTips", typeof(Text), typeof(LanguageText));
            c.DownloadProgressText = Child<Text>(root, "Content/DownloadProgressText", typeof(Text), typeof(LanguageText));
        }

        /// <summary>
        /// Add a friend: the search result avatar is Content's first child; the id field with its
        /// add button, the close button, and the recommended players.
        /// </summary>
        private static void AddFriendScene(GameObject root)
        {
            root.AddComponent<Canvas>();
            var c = root.GetComponent<AddFriendSceneController>();
            Child(root, "Background/Content/SearchResultAvatar", typeof(Image));
            c.Content = Child(root, "Background/Content").transform;
            c.Background = Child(root, "Background").transform;
            c.InputFriendID = Child<InputField>(root, "Background/InputFriendID");
            Child<Button>(root, "Background/BtnAdd").onClick.AddListener(c.OnAddClick);
            Child<Button>(root, "Background/BtnClose").onClick.AddListener(c.OnCloseClick);
            c.RecommendContent = Child(root, "Background/Recommend/Viewport/Content").transform;
            c.RecommendPrefab = Resources.Load<RecommendController>(Prefabs.RecommendItemPath);
        }

        /// <summary>
        /// The leaderboards: a category tab on the left for each category, a mode tab on top for
        /// each mode the category keeps, the own row and the list of rows.
        /// </summary>
        private static void LeaderBoards_new(GameObject root)
        {
            root.AddComponent<Canvas>();
            Children(root,
                "BtnClose", typeof(Button),
                "Panel/Waiting",
                "Panel/WorldBoard/Page", typeof(VerticalLayoutGroup),
                "Panel/WorldBoard/LoopScroll/Content");
            Prefabs.LeaderboardItem(Child(root, "Panel/MySelf"));
            var scroll = Child<LoopVerticalScrollRect>(root, "Panel/WorldBoard/LoopScroll");
            scroll.content = (RectTransform)Child(root, "Panel/WorldBoard/LoopScroll/Content").transform;
            scroll.prefabSource.prefabName = Prefabs.LeaderboardItemPath;
            // The list's view holds four rows (Prefabs.LeaderboardItem).
            scroll.viewport = (RectTransform)scroll.transform;
            scroll.viewport.sizeDelta = new Vector2(1000, 560);
            var c = root.GetComponent<NewLeaderBoardSceneController>();
            Child<Button>(root, "BtnClose").onClick.AddListener(() => c.Close());
            // The tabs as the editor sets them, by the names of the categories and modes (the
            // server stand-in this project references declares the same enums).
            foreach (string category in new[] {"ShipOrder", "Level", "Charm"})
            {
                SetEnum(Child<LeaderBoardLeftButtonController>(root, "Panel/Left/" + category, typeof(Button)), "Category", category);
                foreach (string mode in category == "ShipOrder" ? new[] {"Global", "Weekly", "Daily", "Friend"} : new[] {"Global"})
                {
                    var top = Child<LeaderBoardTopButtonController>(root, "Panel/Top/" + category + "/" + mode, typeof(Button));
                    SetEnum(top, "Category", category);
                    SetEnum(top, "Mode", mode);
                }
            }
        }

        private static void SetEnum(Component c, string field, string value)
        {
            FieldInfo f = c.GetType().GetField(field);
            f.SetValue(c, Enum.Parse(f.FieldType, value));
        }

        /// <summary>
        /// The private chat: its root is the canvas the list items look up by name; the contact
        /// and blocked lists with their tabs (the contact tab styled as selected), the open
        /// conversation with its buttons, and the message templates the conversation copies.
        /// </summary>
        private static void PrivateChat(GameObject root)
        {
            root.name = "PrivateChatCanvas";
            root.AddComponent<Canvas>();
            const string box = "Panel/ChatBox/";
            const string group = box + "MessageGroup/";
            Children(root,
                "Panel", typeof(RectTransform),
                "Panel/BtnClose", typeof(Button),
                "Panel/Contact/ContactList/Viewport/Content",
                "Panel/Contact/IgnoreList/Viewport/Content",
                "Panel/Contact/Title/ContactListBg", typeof(Image),
                "Panel/Contact/Title/ContactListBg/ContactListBtn", typeof(Image),
                "Panel/Contact/Title/IgnoreListBg", typeof(Image),
                "Panel/Contact/Title/IgnoreListBg/IgnoreListBtn", typeof(Image),
                box + "Bg",
                box + "Name/Text", typeof(Text),
                box + "Buttons/VisitBtn", typeof(Button),
                box + "Buttons/VisitBtn/Text", typeof(Text), typeof(LanguageText),
                box + "Buttons/AddFriendBtn", typeof(Button),
                box + "Buttons/AddFriendBtn/Text", typeof(Text),
                box + "Buttons/AddFriendBtn/AddFriend", typeof(Image),
                box + "Buttons/AddFriendBtn/RemoveFriend", typeof(Image),
                box + "Buttons/IgnoreBtn", typeof(Button),
                box + "Buttons/IgnoreBtn/Text", typeof(Text),
                box + "Buttons/IgnoreBtn/ImgIgnore", typeof(Image),
                box + "Buttons/IgnoreBtn/ImgCancelIgnore", typeof(Image),
                box + "Buttons/ReportBtn", typeof(Button),
                box + "Buttons/ReportBtn/Text", typeof(Text), typeof(LanguageText),
                box + "InputBox", typeof(InputField),
                box + "InputBox/Placeholder", typeof(Text), typeof(LanguageText),
                box + "SendBtn", typeof(Button),
                box + "SendBtn/Text", typeof(Text), typeof(LanguageText),
                box + "NewChat/Content/TextNewChat", typeof(Text),
                box + "NewChat/TextNewChatMore", typeof(Text),
                box + "NewChat/BtnNewChat", typeof(Button),
                group.TrimEnd('/'), typeof(ScrollRect),
                group + "Viewport/Content",
                group + "Scrollbar/TopBtn", typeof(Button),
                group + "Scrollbar/BottomBtn", typeof(Button),
                group + "liaotianneirong/shijian", typeof(Text),
                group + "liaotianneirong/SystemMsg", typeof(Text), typeof(LayoutElement), typeof(PrivateChatSystemItemController));
            Child<InputField>(root, box + "InputBox").placeholder = Child<Text>(root, box + "InputBox/Placeholder");
            Child<Image>(root, "Panel/Contact/Title/ContactListBg").sprite = new Sprite();
            Child<Image>(root, "Panel/Contact/Title/IgnoreListBg").sprite = new Sprite();
            var c = root.GetComponent<PrivateChatSceneController>();
            Child<Button>(root, "Panel/Contact/Title/ContactListBg").onClick.AddListener(c.BtnRecentOnClick);
            Child<Button>(root, "Panel/Contact/Title/IgnoreListBg").onClick.AddListener(c.BtnIgnoreOnClick);
            foreach (string side in new[] {"Me", "You"})
            {
                Child(root, group + "liaotianneirong/" + side, typeof(PrivateChatOwnAndYourItemController));
            }
            // The templates are hidden; their copies are shown (ContactItemController).
            foreach (Transform template in Child(root, group + "liaotianneirong").transform)
            {
                template.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The friends panel copies its row prefab for each friend into its list. Its buttons: the
        /// panel's own toggle, add, refresh, and the Facebook and in-game tabs (each shown on or
        /// off); the Facebook invite and login buttons and the first-bind tip wait hidden beside
        /// the panel until a Facebook page puts them after the rows.
        /// </summary>
        private static void FriendSceneSocial(GameObject root)
        {
            var c = Child<FriendsUiController>(root, "FriendsUi");
            c.FriendButton = Resources.Load<FriendButtonController>(Prefabs.FriendButtonPath);
            c.Content = Child<RectTransform>(root, "FriendsUi/Panel/FriendList/Viewport/Content");
            Child<Button>(root, "FriendsUi/Panel/BtnFriends").onClick.AddListener(c.OnBtnFriendsClick);
            Child<Button>(root, "FriendsUi/Panel/AddButton").onClick.AddListener(c.OnAddButtonClick);
            Child<Button>(root, "FriendsUi/Panel/RefreshText/Button").onClick.AddListener(c.OnRefreshButtonClick);
            Child<Button>(root, "FriendsUi/Panel/FacebookFriendsButtonOn").onClick.AddListener(c.OnFacebookFriendsButtonClick);
            Child<Button>(root, "FriendsUi/Panel/FacebookFriendsButtonOff").onClick.AddListener(c.OnFacebookFriendsButtonClick);
            Child<Button>(root, "FriendsUi/Panel/InGameFriendsButtonOn").onClick.AddListener(c.OnCommonFriendsButtonClick);
            Child<Button>(root, "FriendsUi/Panel/InGameFriendsButtonOff").onClick.AddListener(c.OnCommonFriendsButtonClick);
            c.FacebookInviteButton = Child<RectTransform>(root, "FriendsUi/FacebookInviteButton", typeof(Button));
            c.FacebookInviteButton.GetComponent<Button>().onClick.AddListener(c.OnFacebookInviteButtonClick);
            c.FacebookLoginButton = Child<RectTransform>(root, "FriendsUi/FacebookLoginButton", typeof(Button));
            c.FacebookLoginButton.GetComponent<Button>().onClick.AddListener(c.OnFacebookLoginButtonClick);
            c.FirstBindFacebookTip = Child<RectTransform>(root, "FriendsUi/FirstBindFacebookTip");
            foreach (RectTransform parked in new[] {c.FacebookInviteButton, c.FacebookLoginButton, c.FirstBindFacebookTip})
            {
                parked.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Another player's add/remove friend button (a visited farm's, a stall's): its two buttons
        /// joined, and its help tag.
        /// </summary>
        private static void AddOrRemoveFriend(GameObject root, string path)
        {
            Children(root, path + "/btn_addFriend", typeof(Image), typeof(Button), path + "/btn_removeFriend", typeof(Image), typeof(Button), path + "/NeedHelpTag");
            var friend = Child<AddOrRemoveFriendBtnController>(root, path);
            Child<Button>(root, path + "/btn_addFriend").onClick.AddListener(friend.OnAddClick);
            Child<Button>(root, path + "/btn_removeFriend").onClick.AddListener(friend.OnRemoveClick);
        }

        private static void PlaySceneSocial(GameObject root)
        {
            AddOrRemoveFriend(root, "PlaySceneUi/VisitUi/Top/FriendButton");
            // The way back from a visited farm to the player's own.
            var c = root.GetComponent<PlaySceneController>();
            Child<Button>(root, "PlaySceneUi/VisitUi/BtnHome", typeof(Image)).onClick.AddListener(c.OnBtnHomeClick);
        }
    }
}
