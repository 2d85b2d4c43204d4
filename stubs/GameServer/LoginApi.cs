// Stand-in for the game's login server and the small servers beside it: guest and social login
// (a player made or found again by device id or social id), the load-balance answers that point
// the chat and stall clients at this server's socket ports, and the time sync.
using System;
using System.Collections.Generic;
using JallaRio.ServiceClient.Models;

namespace GameServer
{
    public class LoginApi
    {
        private readonly ServerState _state;
        private readonly ServerAddresses _addresses;
        private readonly StorageApi _storage;
        private readonly ChatServer _chat;

        public LoginApi(ServerState state, ServerAddresses addresses, StorageApi storage, ChatServer chat)
        {
            _state = state;
            _addresses = addresses;
            _storage = storage;
            _chat = chat;
        }

        public ApiResponse Login(ApiRequest request)
        {
            string deviceId = request["DeviceId"];
            if (string.IsNullOrEmpty(deviceId))
            {
                return ApiResults.Fail(ErrorCodes.InvalidParameter, "DeviceId missing");
            }
            string socialId = request["SocialId"];
            SocialPlatform platform = request.GetEnum("SocialPlatform", SocialPlatform.Guest);
            DateTime now = DateTime.UtcNow;
            lock (_state.SyncRoot)
            {
                PlayerRecord player;
                if (!string.IsNullOrEmpty(socialId) && platform != SocialPlatform.Guest)
                {
                    player = _state.FindBySocial(socialId, platform);
                    if (player == null)
                    {
                        // A social id seen for the first time takes over this device's guest
                        // player, or starts a new one when that player is bound already.
                        player = _state.FindByDevice(deviceId);
                        if (player == null || !string.IsNullOrEmpty(player.Data.SocialId))
                        {
                            player = _state.CreatePlayer(deviceId);
                        }
                        player.Data.SocialId = socialId;
                        player.Data.SocialPlatform = platform;
                        player.Data.BindingTime = now;
                    }
                }
                else
                {
                    player = _state.FindByDevice(deviceId) ?? _state.CreatePlayer(deviceId);
                }
                if (player.Data.Disabled)
                {
                    _state.Save();
                    return new ApiResponse { ErrorCode = ErrorCodes.Disabled, Data = player.Data.ShortId };
                }
                player.Data.DeviceId = deviceId;
                player.Data.LastLoginTime = now;
                player.Data.Country = request["Country"] ?? player.Data.Country;
                player.Data.Platform = request["Platform"] ?? player.Data.Platform;
                player.Data.Version = request["AppVersion"] ?? player.Data.Version;
                player.UtmSource = request["UtmSource"] ?? player.UtmSource;
                player.UtmCampaign = request["UtmCampaign"] ?? player.UtmCampaign;
                _state.Save();

                return ApiResults.Ok(new LoginResponse
                {
                    ServerTime = now,
                    UploadMapDataSasUri = _addresses.Blob("maps/" + player.Data.Guid),
                    DownloadMapDataSasUri = _addresses.Blob("maps"),
                    VoiceSasUri = _addresses.Blob("voice"),
                    ErrorReportSasUri = _addresses.Table("ErrorReport"),
                    AnalyticsSasUri = _addresses.Table("Analytics"),
                    PostServerRootUrl = _addresses.Root("post"),
                    LoadBalanceRootUrl = _addresses.Root("loadbalance"),
                    SyncTimeRootUrl = _addresses.Root("synctime"),
                    ExchangeRootUrl = _addresses.Root("exchange"),
                    AccountRootUrl = _addresses.Root("account"),
                    HelpRootUrl = _addresses.Root("help"),
                    LeaderboardRootUrl = _addresses.Root("leaderboard"),
                    ConfigSasUri = _addresses.Blob("config/Config.txt"),
                    ConfigVersion = _storage.ConfigVersion,
                    AssetsBundleSasUri = _addresses.Blob("assets"),
                    ForceUpdate = IsOlder(request["AppVersion"], _state.MinimumAppVersion),
                    PlayerData = PlayerViews.Own(_state, player, _chat.IsOnline(player.Data.Guid)),
                    Notice = _state.Notice,
                    Promotions = _state.Promotions,
                    SignEvents = _state.SignEvents
                });
            }
        }

        /// <summary>
        /// True when both versions read and the app's is below the minimum.
        /// </summary>
        private static bool IsOlder(string appVersion, string minimum)
        {
            Version app, min;
            return Version.TryParse(appVersion, out app) && Version.TryParse(minimum, out min) && app < min;
        }

        /// <summary>
        /// chatserver and stallserver: where the socket client of that kind connects.
        /// </summary>
        public ApiResponse RouteToServer(string serverType, ApiRequest request)
        {
            lock (_state.SyncRoot)
            {
                if (_state.FindPlayer(request["PlayerId"]) == null)
                {
                    return ApiResults.Fail(ErrorCodes.PlayerDataMissing, "unknown player");
                }
            }
            switch (serverType)
            {
                case "chatserver":
                    return ApiResults.Ok(new LoadBalanceResponse { Host = ServerAddresses.Host, Port = _addresses.ChatPort });
                case "stallserver":
                    return ApiResults.Ok(new LoadBalanceResponse { Host = ServerAddresses.Host, Port = _addresses.StallPort });
                default:
                    return null;
            }
        }

        public ApiResponse SyncTime(ApiRequest request)
        {
            return ApiResults.Ok(new SyncTimeResponse { ServerTime = DateTime.UtcNow });
        }
    }
}
