/*
 * Starts a local game server when LOGIN_SERVER_URL is unset, then boots the game and drives it
 * frame by frame until it quits or the time limit passes. The server's login and tracking URLs go
 * into environment variables before GameStart.Register and Boot run. While looping, it prints the
 * scene list whenever the scene count changes, and prints the player's farm summary once. A server
 * is stopped at the end only if this process started it.
 */
using System;
using System.Globalization;
using System.IO;
using Assets.Farm.Scripts.Data;
using GameServer;
using UnityEngine;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Host
{
    /// <summary>
    /// The start: `dotnet run --project host [seconds]`. Starts the game-server stand-in unless
    /// LOGIN_SERVER_URL points at a running one, does Unity's part and runs frames until the game
    /// quits or the seconds pass.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The argument is parsed with the invariant culture, so "2.5" means 2.5 seconds in any
            // locale. An unparsable argument throws, and no argument means run until the game
            // quits.
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : float.MaxValue;
            StandInServer server = null;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LOGIN_SERVER_URL")))
            {
                // The server's folder is "server", a sibling of the persistent data folder.
                server = StandInServer.Start(Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "server"));
                Environment.SetEnvironmentVariable("LOGIN_SERVER_URL", server.LoginUrl);
                Environment.SetEnvironmentVariable("TRACKING_SERVER_URL", server.TrackingUrl);
            }
            Console.WriteLine("Data folder: {0}", Path.GetDirectoryName(Application.persistentDataPath));
            GameStart.Register();
            GameStart.Boot();

            int scenes = 0;
            bool shown = false;
            float end = Time.unscaledTime + seconds;
            while (!Player.IsQuitting && Time.unscaledTime < end)
            {
                // Each frame advances a fixed 1/30 s, however long it really took. The 1 ms sleep
                // keeps the loop from spinning the CPU.
                Player.Frame(1f / 30f);
                System.Threading.Thread.Sleep(1);
                // Only the count is compared, so swapping one scene for another is not printed.
                if (SceneManager.sceneCount != scenes)
                {
                    scenes = SceneManager.sceneCount;
                    Console.WriteLine("Scenes: {0}", string.Join(", ", SceneNames()));
                }
                // The summary waits for PlayScene and for both data objects, which may arrive in
                // later frames.
                if (!shown && SceneManager.GetSceneByName("PlayScene").isLoaded && GameDataManager.MyPlayerData != null && GameDataManager.GameData != null)
                {
                    shown = true;
                    Console.WriteLine("Farm open: player {0} (short id {1}), level {2}, coins {3}, diamonds {4}",
                        GameDataManager.MyPlayerData.Guid, GameDataManager.MyPlayerData.ShortId,
                        GameDataManager.GameData.Level, GameDataManager.GameData.Money, GameDataManager.GameData.Diamond);
                }
            }
            if (server != null)
            {
                server.Stop();
            }
            return 0;
        }

        private static string[] SceneNames()
        {
            var names = new string[SceneManager.sceneCount];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = SceneManager.GetSceneAt(i).name;
            }
            return names;
        }
    }
}
