// Entry of the stand-in for the game's servers: dotnet run --project stubs/GameServer [port] [dataDir].
using System;
using System.IO;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            string portSetting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            if (!int.TryParse(portSetting, out port))
            {
                port = 5443;
            }
            string dataDir = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
            if (string.IsNullOrEmpty(dataDir))
            {
                dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-server-data");
            }
            StandInServer server;
            try
            {
                server = StandInServer.Start(dataDir, port);
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Console.WriteLine("Game servers on 127.0.0.1: LOGIN_SERVER_URL={0} (chat port {1}, stall port {2}, data {3})",
                server.LoginUrl, server.Addresses.ChatPort, server.Addresses.StallPort, dataDir);
            server.WaitForShutdown();
            return 0;
        }
    }
}
