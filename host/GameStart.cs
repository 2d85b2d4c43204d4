using System;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.LeaderBoards;
using Assets.Farm.PrivateChat;
using JallaRio.Controllers;
using JallaRio.Framework;
using JallaRio.Framework.Controller;
using JallaRio.ServiceClient.StallService;
using UnityEngine;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Host
{
    /// <summary>
    /// Unity's part of the start: the build scenes by name with their controllers (and what
    /// Scenes.Content says they hold), the prefabs of Prefabs, and the boot camera carrying Game.
    /// Tests: Register(), start the server and set LOGIN_SERVER_URL, Boot(), then run frames.
    /// </summary>
    public static class GameStart
    {
        public static readonly Dictionary<string, Type> Scenes = new Dictionary<string, Type>
        {
            {"LoadingSence", typeof(LoadingSceneController)},
            {"PlayScene", typeof(PlaySceneController)},
            {"VisitorScene", typeof(VisitorLoadingSceneController)},
            {"IAPScene", typeof(IAPSceneController)},
            {"RateUs", typeof(RateSceneController)},
            {"ChangeNameTipScene", typeof(ChangeNameSceneController)},
            {"NoticeScene", typeof(NoticeSceneController)},
            {"StallScene", typeof(StallSceneController)},
            {"PaperScene", typeof(PaperSceneController)},
            {"OrderScene", typeof(OrderSceneController)},
            {"GiftBoxScene", typeof(GiftBoxSceneController)},
            {"ExchangeScene", typeof(ExchangeSceneController)},
            {"EditScene", typeof(EditSceneController)},
            {"BuySomethingScene", typeof(BuySthSceneController)},
            {"WharfOrder", typeof(WharfOrderSceneController)},
            {"VideoScene", typeof(VideoAdSceneController)},
            {"UnlockNewModScene", typeof(UnlockNewModSceneController)},
            {"StorageScene", typeof(StorageSceneController)},
            {"StallModifyScene", typeof(StallModifySceneController)},
            {"SettingsScene", typeof(SettingsSceneController)},
            {"SellScene", typeof(SellSceneController)},
            {"ReclaimBlockScene", typeof(ReclaimBlockSceneController)},
            {"RouletteScene", typeof(RouletteSceneController)},
            {"LevelUpScene", typeof(LevelUpController)},
            {"GiftBoxHelpScene", typeof(GiftBoxHelpSceneController)},
            {"FriendScene", typeof(FriendsSceneController)},
            {"ChatScene", typeof(ChatSceneController)},
            {"BonusScene", typeof(BonusSceneController)},
            {"AddFriendScene", typeof(AddFriendSceneController)},
            {"AchievemenetScene", typeof(AchievementSceneController)},
            {"DebugScene", typeof(DebugSceneController)},
            {"LeaderBoards_new", typeof(NewLeaderBoardSceneController)},
            {"PrivateChat", typeof(PrivateChatSceneController)},
        };

        /// <summary>
        /// Registers the scenes and prefabs with the engine stand-in (again after Player.Reset).
        /// </summary>
        public static void Register()
        {
            Prefabs.Register();
            foreach (KeyValuePair<string, Type> scene in Scenes)
            {
                string name = scene.Key;
                Type controller = scene.Value;
                SceneManager.Register(name, root =>
                {
                    var c = (BaseSceneController)root.AddComponent(controller);
                    c.Name = name;
                    Action<GameObject> content;
                    if (Host.Scenes.Content.TryGetValue(name, out content))
                    {
                        content(root);
                    }
                });
            }
        }

        /// <summary>
        /// Creates the boot object, as the first scene of the build holds it. It is the UI camera
        /// (SceneManager copies each scene's UICamera onto it); Camera.main is the farm's world
        /// camera (PlayScene's WorldCamera), where TouchController casts its rays.
        /// </summary>
        public static Game Boot()
        {
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            return camera.AddComponent<Game>();
        }
    }
}
