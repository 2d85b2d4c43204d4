// Stand-in for the game's servers as a whole: one ASP.NET Core program on 127.0.0.1 with TLS,
// one port for the HTTP servers and storage, one for the chat socket and one for the stall socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using JallaRio.ServiceClient.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GameServer
{
    public class StandInServer
    {
        private readonly WebApplication _app;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();
        private LoginApi _login;
        private AccountApi _account;
        private HelpApi _help;
        private PostApi _post;
        private ExchangeApi _exchange;
        private LeaderboardApi _leaderboard;
        private StorageApi _storage;

        private StandInServer(WebApplication app, ServerState state)
        {
            _app = app;
            State = state;
            Chat = new ChatServer(state);
            Stall = new StallServer(state);
        }

        /// <summary>
        /// Everything the servers keep (lock State.SyncRoot to read it while the server runs).
        /// </summary>
        public ServerState State { get; private set; }

        public ChatServer Chat { get; private set; }

        public StallServer Stall { get; private set; }

        public ServerAddresses Addresses { get; private set; }

        /// <summary>
        /// The login root, the value of the game's LOGIN_SERVER_URL setting.
        /// </summary>
        public string LoginUrl
        {
            get { return Addresses.LoginUrl; }
        }

        /// <summary>
        /// The tracking root, the value of the game's TRACKING_SERVER_URL setting.
        /// </summary>
        public string TrackingUrl
        {
            get { return Addresses.Root("tracking"); }
        }

        public int Port
        {
            get { return Addresses.Port; }
        }

        /// <summary>
        /// The folder of localhost.pfx: GAME_CERT_DIR, or ~/.game-server-cert (trust-cert.sh makes it).
        /// </summary>
        public static string CertificateDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_CERT_DIR");
                return string.IsNullOrEmpty(dir)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-server-cert")
                    : dir;
            }
        }

        /// <summary>
        /// Starts the servers. dataDir keeps the state across starts (null: memory only); port 0
        /// takes free ports, another port p serves HTTP on p, chat on p + 1 and stall on p + 2.
        /// configPath defaults to GAME_CONFIG_PATH or src/Resources/Config.txt found above the
        /// program; assetsDir (bundle files) to GAME_ASSETS_DIR.
        /// </summary>
        public static StandInServer Start(string dataDir = null, int port = 0, string configPath = null, string assetsDir = null)
        {
            X509Certificate2 certificate = LoadCertificate();
            ServerState state = ServerState.Load(dataDir);

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(5));
            var listeners = new List<ListenOptions>();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                for (int i = 0; i < 3; i++)
                {
                    kestrel.Listen(IPAddress.Loopback, port == 0 ? 0 : port + i, listen =>
                    {
                        listen.Protocols = HttpProtocols.Http1;
                        listen.UseHttps(certificate);
                        listeners.Add(listen);
                    });
                }
            });
            WebApplication app = builder.Build();
            var server = new StandInServer(app, state);
            app.UseWebSockets();
            app.Run(server.HandleAsync);
            app.StartAsync().GetAwaiter().GetResult();

            server.Addresses = new ServerAddresses(listeners[0].IPEndPoint.Port, listeners[1].IPEndPoint.Port, listeners[2].IPEndPoint.Port);
            server._storage = new StorageApi(state, configPath ?? FindConfig(), assetsDir ?? Environment.GetEnvironmentVariable("GAME_ASSETS_DIR"));
            server._login = new LoginApi(state, server.Addresses, server._storage, server.Chat);
            server._account = new AccountApi(state);
            server._help = new HelpApi(state);
            server._post = new PostApi(state);
            server._exchange = new ExchangeApi(state);
            server._leaderboard = new LeaderboardApi(state);
            return server;
        }

        /// <summary>
        /// Sends the kick push to the player's chat connection; false when not connected.
        /// </summary>
        public bool Kick(string playerId, bool resetData)
        {
            return Chat.KickAsync(playerId, resetData).GetAwaiter().GetResult();
        }

        public void Stop()
        {
            _stopping.Cancel();
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }

        /// <summary>
        /// Blocks until the program is told to stop (Ctrl+C, SIGTERM).
        /// </summary>
        public void WaitForShutdown()
        {
            _app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        private static X509Certificate2 LoadCertificate()
        {
            string file = Path.Combine(CertificateDirectory, "localhost.pfx");
            if (!File.Exists(file))
            {
                throw new InvalidOperationException(string.Format(
                    "No certificate at {0}: run stubs/GameServer/trust-cert.sh first (it makes a localhost certificate and makes this machine trust it).",
                    file));
            }
            return X509CertificateLoader.LoadPkcs12FromFile(file, string.Empty);
        }

        /// <summary>
        /// GAME_CONFIG_PATH, or src/Resources/Config.txt in a folder above the program or the
        /// current folder.
        /// </summary>
        private static string FindConfig()
        {
            string setting = Environment.GetEnvironmentVariable("GAME_CONFIG_PATH");
            if (!string.IsNullOrEmpty(setting))
            {
                return setting;
            }
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "src", "Resources", "Config.txt");
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        private async Task HandleAsync(HttpContext context)
        {
            try
            {
                int localPort = context.Connection.LocalPort;
                if (localPort == Addresses.ChatPort || localPort == Addresses.StallPort)
                {
                    await HandleSocketAsync(context, localPort == Addresses.ChatPort);
                    return;
                }
                await HandleHttpAsync(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: {0} {1} failed: {2}", context.Request.Method, context.Request.Path, e);
                if (!context.Response.HasStarted)
                {
                    context.Response.StatusCode = 500;
                }
            }
        }

        private async Task HandleSocketAsync(HttpContext context, bool chat)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            var session = new SocketSession(socket);
            Func<SocketSession, byte, int, byte[], Task> handler = chat ? Chat.HandleAsync : Stall.HandleAsync;
            if (!chat)
            {
                Stall.Connected(session);
            }
            using (CancellationTokenSource token = CancellationTokenSource.CreateLinkedTokenSource(_stopping.Token, context.RequestAborted))
            {
                try
                {
                    await session.RunAsync(async (s, cmd, id, body) =>
                    {
                        try
                        {
                            await handler(s, cmd, id, body);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("GameServer: {0} command {1} failed: {2}", chat ? "chat" : "stall", cmd, e);
                        }
                    }, token.Token);
                }
                finally
                {
                    if (chat)
                    {
                        Chat.Disconnected(session);
                    }
                    else
                    {
                        Stall.Disconnected(session);
                    }
                }
            }
        }

        private async Task HandleHttpAsync(HttpContext context)
        {
            string path = context.Request.Path.Value ?? string.Empty;
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string method = context.Request.Method;
            if (segments.Length >= 3 && segments[0] == "blob")
            {
                string name = Uri.UnescapeDataString(string.Join("/", segments.Skip(2)));
                await _storage.HandleBlobAsync(context, segments[1], name);
                return;
            }
            if (segments.Length == 2 && segments[0] == "table" && method == "POST")
            {
                await _storage.HandleTableInsertAsync(context, segments[1]);
                return;
            }
            if (segments.Length == 2 && segments[0] == "tracking" && method == "POST")
            {
                await HandleTrackingAsync(context, segments[1]);
                return;
            }
            if (method == "MERGE" && StorageApi.IsEntityPath(path))
            {
                await _storage.HandleEntityMergeAsync(context);
                return;
            }
            if (segments.Length != 2 || method != "GET")
            {
                context.Response.StatusCode = 404;
                return;
            }
            ApiRequest request = ApiRequest.Parse(context.Request.Query["p"]);
            ApiResponse response = request == null
                ? ApiResults.Fail(ErrorCodes.InvalidParameter, "p missing or unreadable")
                : Answer(segments[0], segments[1], request);
            if (response == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// POST of a form to /tracking/{table} (the tracking server): keeps the event's fields.
        /// </summary>
        private async Task HandleTrackingAsync(HttpContext context, string table)
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            lock (State.SyncRoot)
            {
                List<Dictionary<string, string>> events;
                if (!State.Tracking.TryGetValue(table, out events))
                {
                    events = new List<Dictionary<string, string>>();
                    State.Tracking[table] = events;
                }
                events.Add(form.ToDictionary(f => f.Key, f => f.Value.ToString()));
                State.Save();
            }
            context.Response.StatusCode = 200;
        }

        /// <summary>
        /// The answer of {root}/{name}, or null for a name the root does not know.
        /// </summary>
        private ApiResponse Answer(string root, string name, ApiRequest request)
        {
            switch (root)
            {
                case "api":
                    return name == "login" ? _login.Login(request) : null;
                case "loadbalance":
                    return _login.RouteToServer(name, request);
                case "synctime":
                    return name == "synctime" ? _login.SyncTime(request) : null;
                case "account":
                    return _account.Handle(name, request);
                case "help":
                    return _help.Handle(name, request);
                case "post":
                    return name == "list" ? _post.List(request) : null;
                case "exchange":
                    return name == "exchange" ? _exchange.Exchange(request) : null;
                case "leaderboard":
                    return name == "leaderboard" ? _leaderboard.Handle(request) : null;
                default:
                    return null;
            }
        }
    }
}
