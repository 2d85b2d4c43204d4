/*
 * Static client for the game's online services. Each public method builds a request and sends it
 * one of three ways: over HTTP, to storage through shared-access URIs, or over one of two socket
 * clients. It then reports back through a callback or one of the static events. Login must succeed
 * first, because its response fills the root URLs and SAS URIs that nearly every other method
 * reads. HTTP calls share one shape: a string dictionary with platform, version and player id is
 * serialized to JSON, run through Encrypt, and URL-escaped into the p parameter; the reply is an
 * ApiResponse whose ErrorCode must be 1 before its Data is decrypted and deserialized. Chat and
 * stall traffic goes through clients registered with SetupChatClient and SetupStallClient, whose
 * incoming commands are decoded here and raised as events. Map saves are stored as a 20-character
 * plain version header followed by encrypted JSON, written by UploadMapData and read back by
 * DownloadMapData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using BarnStory.ProtoData;
using JallaRio.Components;
using JallaRio.Framework;
using JallaRio.ServiceClient.ChatService;
using JallaRio.ServiceClient.Models;
using JetBrains.Annotations;
using Language;
using Newtonsoft.Json;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.ServiceClient
{
    /// <summary>
    /// Holds no instance state: every field and member is static, so the whole process shares one
    /// set of service URLs and one chat and one stall client. Failure codes passed to
    /// OperationResult follow one scheme. 400 means the transport reported an error. The server's
    /// own ErrorCode is used when it isn't 1. 0 means decoding or decrypting threw. 10001, 10003 or
    /// 10005 come from a local precondition that fails before any request is sent.
    /// </summary>
    public class Gateway
    {
        /// <summary>
        /// Chosen on each login from the development flag. The other URL and SAS fields stay null
        /// until a Login response fills them, and each later successful login overwrites them.
        /// </summary>
        private static string _loginRootUrl;
        private static string _accountRootUrl;
        private static string _helpRootUrl;
        private static string _loadBalanceServerRootUrl;
        private static string _syncTimeRootUrl;
        /// <summary>
        /// Name from the latest ChangeName call. That call's response handler reads it back to
        /// rename the player on the chat server.
        /// </summary>
        private static string _currentName;

        /// <summary>
        /// Storage shared-access URIs from the login response: config blob, asset bundle container,
        /// map data read and write, and the error-report table. The download and upload methods
        /// fail locally with 10003 while theirs is empty; UploadLog relies on callers checking
        /// CanUploadLog.
        /// </summary>
        private static string _downloadConfigSas;
        private static string _downloadAbUri;
        private static string _downloadMapDataSas;
        private static string _uploadMapDataSas;
        private static string _logSasUri;

        /// <summary>
        /// The analytics endpoint split by ParseAnalyticsUri into a root ending in '/' and the
        /// query string without '?'. Keeping them apart lets UploadSession and UploadEvent put a
        /// table name and entity key between them.
        /// </summary>
        private static string _analyticsRoot;
        private static string _analyticsSas;

        /// <summary>
        /// Voice container URI, used both to upload recorded clips and to download them by name.
        /// _chatClient is the socket client registered by SetupChatClient and stays null until
        /// then.
        /// </summary>
        private static string _voiceSasUri;
        private static ChatClient _chatClient;
        private static string _postServerRootUrl;

        /// <summary>
        /// Stall owner id from the latest EnterStall call. _stallClient is registered by
        /// SetupStallClient.
        /// </summary>
        private static string _currentMasterId;
        private static StallClient _stallClient;

        private static string _exchangeRootUrl;

        /// <summary>
        /// Holds the ship-order leaderboard root, or the general leaderboard root when the login
        /// response leaves that empty. LeaderboardList and LeaderboardUpdate both use it.
        /// </summary>
        private static string _leaderboardRootUrl;

        /// <summary>
        /// Every event starts with an empty handler, so the raising code can invoke it without a
        /// null check even when nobody subscribed. The int given to ChatErrorOccurred is always 0
        /// in this class. The byte on the message and voice events is the incoming command number,
        /// so subscribers can tell 2 from 3 and 4 from 5.
        /// </summary>
        public static event Action<int> ChatErrorOccurred = (a) => { };
        public static event Action<byte, MessagePackage> ChatMessageReceived = (a, b) => { };
        public static event Action<byte, VoicePackage> ChatVoiceReceived = (a, b) => { };
        public static event Action<PlayerInfo> ChatPlayerInfoReceived = a => { };

        /// <summary>
        /// Raised from the stall socket handlers. StallItemChanged carries an item whose Status was
        /// set from the command number, and StallConnected passes the reconnect flag through.
        /// </summary>
        public static event Action<StallService.StallItem> StallItemChanged = a => { };
        public static event Action StallDisconnected = () => { };
        public static event Action<bool> StallConnected = a => { };

        /// <summary>
        /// Empty constructor; an instance carries nothing, since all members are static.
        /// </summary>
        public Gateway()
        {
        }

        /// <summary>
        /// Forwards to Login with a social id. Login sends SocialId and SocialPlatform only when
        /// socialId is non-empty, so an empty id produces the same request as LoginAsGuest.
        /// </summary>
        public static void LoginAsSocial(string socialId, SocialPlatform socialPlatform, [NotNull] Action<OperationResult<LoginResponse>> callback, bool development = false, string utmSource = null, string utmCampaign = null)
        {
            Login(callback, socialId, socialPlatform, development, utmSource, utmCampaign);
        }

        /// <summary>
        /// Logs in with only the device fields. The Guest platform value is never sent, because
        /// Login adds platform keys only together with a social id.
        /// </summary>
        public static void LoginAsGuest([NotNull] Action<OperationResult<LoginResponse>> callback, bool development = false, string utmSource = null, string utmCampaign = null)
        {
            Login(callback, socialPlatform: SocialPlatform.Guest, development: development, utmSource: utmSource, utmCampaign: utmCampaign);
        }

        /// <summary>
        /// Performs the login request and, on success, stores every service URL and SAS URI the
        /// rest of the class depends on, so it must complete before other calls. The callback
        /// receives 400 on transport errors, the server code on a rejected login, and 0 when
        /// decoding fails. Otherwise it receives Success with the decoded LoginResponse.
        /// </summary>
        private static void Login([NotNull] Action<OperationResult<LoginResponse>> callback, string socialId = null, SocialPlatform socialPlatform = SocialPlatform.Guest, bool development = false, string utmSource = null, string utmCampaign = null)
        {
            // The device id is cached encrypted in PlayerPrefs. When the stored value can't be
            // decrypted or comes back empty, a fresh id is taken from PackageManager and written
            // back encrypted, so later logins reuse it.
            var deviceId = string.Empty;
            if (PlayerPrefs.HasKey("DeviceId"))
            {
                try
                {
                    deviceId = PlayerPrefs.GetString("DeviceId").Decrypt();
                }
                catch (Exception) { deviceId = string.Empty; }
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = UUNI.Utilities.PackageManager.GetDeviceId();
                // Saved right away so the new id is on disk even if the app ends before
                // PlayerPrefs would otherwise be written.
                PlayerPrefs.SetString("DeviceId", deviceId.Encrypt());
                PlayerPrefs.Save();
            }

            // Checked after the device id step, so a null callback still leaves a generated id
            // stored before the exception.
            if (callback == null) throw new ArgumentNullException("callback");
			// Cleared at the start of every attempt, before the request goes out, so it starts
			// false for each login whatever an earlier session set.
			GameDataManager.DownloadedGameDataFromServer = false;

            Debugger.Debug("Login： deviceId = {0}", deviceId);
            
            // Device and hardware profile sent with every login. Numeric SystemInfo values use
            // ToString with the current culture, and HardwareFeatures packs further capabilities
            // into one pipe-separated string.
            var lData = new Dictionary<string, string>
						        {
							        {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
							        {"AppVersion", UUNI.Utilities.PackageManager.GetAppVersion()},
							        {"Channel", "Official"},
							        {"DeviceId", deviceId},
							        {"Country", CountryCodeHelper.GetIsoCountry()},
							        {"Lang", LanguageService.LanguageToIso(LanguageService.GetCurrentLanguage().Name)},
							        {"OS", SystemInfo.operatingSystem },
							        {"CpuType", SystemInfo.processorType },
							        {"CpuFrequency", SystemInfo.processorFrequency.ToString() },
							        {"CpuCount", SystemInfo.processorCount.ToString() },
							        {"MemorySize", SystemInfo.systemMemorySize.ToString() },
							        {"GraphicsMemorySize", SystemInfo.graphicsMemorySize.ToString() },
							        {"GraphicsDeviceName", SystemInfo.graphicsDeviceName },
							        {"GraphicsDeviceType", SystemInfo.graphicsDeviceType.ToString() },
							        {"GraphicsDeviceVersion", SystemInfo.graphicsDeviceVersion },
							        {"MaxTextureSize", SystemInfo.maxTextureSize.ToString() },
							        {"DeviceModel", SystemInfo.deviceModel },
							        {"HardwareFeatures", HardwareFeaturesSerialize() },
						        };
            // Social fields are added only as a pair and only with a non-empty id. Empty or null
            // UTM values are left out rather than sent blank.
            if (!string.IsNullOrEmpty(socialId))
            {
                lData.Add("SocialId", socialId);
                lData.Add("SocialPlatform", socialPlatform.ToString());
            }
            if (!string.IsNullOrEmpty(utmSource))
            {
                lData.Add("UtmSource", utmSource);
            }
            if (!string.IsNullOrEmpty(utmCampaign))
            {
                lData.Add("UtmCampaign", utmCampaign);
            }
            // Stored in a field rather than a local, so the session keeps which login server it
            // used.
            _loginRootUrl = development
                              ? ServiceConfig.LoginServerDevelopmentRootUrl
                              : ServiceConfig.LoginServerRootUrl;
            // The whole dictionary becomes one JSON object, and Encrypt turns it into the single
            // string placed in p; no request field travels as a plain query parameter.
            var param = Newtonsoft.Json.JsonConvert.SerializeObject(lData).Encrypt();

            // EscapeURL encodes characters of the encrypted text that would break the query
            // string. The rand parameter is the current UTC tick count, so the URL differs on
            // every call.
            Http.Get(
                string.Format("{0}/{1}?p={2}&rand={3}", _loginRootUrl, "login", WWW.EscapeURL(param), DateTime.UtcNow.Ticks),
                (error, data, statusCode) =>
                    {
                        // A transport error becomes code 400. The exception object is dropped and
                        // only its message is logged.
                        if (error != null)
                        {
                            Debugger.Debug("Gateway.Login failed by {0}", error.Message);
                            callback(OperationResult<LoginResponse>.Failed(400, null));
                            return;
                        }
                        try
                        {
                            var json = Encoding.UTF8.GetString(data, 0, data.Length);
                            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(json);
                            // Only ErrorCode 1 counts as success; any other value ends the request
                            // here.
                            if (response.ErrorCode != 1)
                            {
                                Debugger.Debug("Gateway.Login failed by {0}", ServerError.Translate(response.ErrorCode));
                                // For code 20001 the callback still gets a LoginResponse: its
                                // PlayerData.ShortId is response.Data taken as is, without the
                                // Decrypt used on success. All other error codes carry no response
                                // object.
                                if (response.ErrorCode == 20001)
                                {
                                    callback(OperationResult<LoginResponse>.Failed(response.ErrorCode,
                                                                                null,
                                                                                new LoginResponse { PlayerData = new PlayerData { ShortId = response.Data } }));
                                }
                                else
                                {
                                    callback(OperationResult<LoginResponse>.Failed(response.ErrorCode, null));
                                }
                                return;
                            }
                            // On success, Data is encrypted text whose decrypted form is the
                            // LoginResponse JSON.
                            var jsonData = response.Data.Decrypt();
                            var loginResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginResponse>(jsonData);
                            
                            // These assignments publish the session endpoints that the other
                            // methods read. Before them, string.Format would render a null root as
                            // an empty string in those methods' URLs.
                            _downloadMapDataSas = loginResponse.DownloadMapDataSasUri;
                            _uploadMapDataSas = loginResponse.UploadMapDataSasUri;
                            _voiceSasUri = loginResponse.VoiceSasUri;
                            _logSasUri = loginResponse.ErrorReportSasUri;
                            _postServerRootUrl = loginResponse.PostServerRootUrl;
                            _loadBalanceServerRootUrl = loginResponse.LoadBalanceRootUrl;
                            _downloadConfigSas = loginResponse.ConfigSasUri;
                            // ParseAnalyticsUri throws on a null or malformed URI. The catch below
                            // then reports code 0, even though the fields above have already been
                            // updated.
                            ParseAnalyticsUri(loginResponse.AnalyticsSasUri, out _analyticsRoot, out _analyticsSas);
                            _downloadAbUri = loginResponse.AssetsBundleSasUri;
                            _exchangeRootUrl = loginResponse.ExchangeRootUrl;
                            _syncTimeRootUrl = loginResponse.SyncTimeRootUrl;
                            _accountRootUrl = loginResponse.AccountRootUrl;
                            
                            _helpRootUrl = loginResponse.HelpRootUrl;
                            
                            // Example: with ShipOrderLeaderboardRootUrl empty, LeaderboardRootUrl
                            // is used; with both set, the ship-order root wins.
                            _leaderboardRootUrl = string.IsNullOrEmpty(loginResponse.ShipOrderLeaderboardRootUrl) ? loginResponse.LeaderboardRootUrl : loginResponse.ShipOrderLeaderboardRootUrl;

                            Debugger.Debug("Login success, playerId={0}", loginResponse.PlayerData.Guid);
                            callback(OperationResult<LoginResponse>.Success(loginResponse));
                        }
                        catch (Exception e)
                        {
                            // Any exception from decoding, decrypting or the assignments above
                            // ends here as failure code 0.
                            Debugger.Error("Gateway.Login failed by {0}", e);
                            callback(OperationResult<LoginResponse>.Failed(0, null));
                        }
                    }
                );
        }

        /// <summary>
        /// Joins 17 SystemInfo capability values with '|'. Each value's meaning comes from its
        /// position, so reordering or inserting entries changes the format for whoever splits the
        /// string. Bools render as True or False, enums by name and numbers as digits, e.g. a
        /// string starting "50|True|True|" for shader level 50.
        /// </summary>
        private static string HardwareFeaturesSerialize()
        {
            string[] features = new[]
            {
                SystemInfo.graphicsShaderLevel.ToString(),
                SystemInfo.graphicsMultiThreaded.ToString(),
                SystemInfo.supportsShadows.ToString(),
                SystemInfo.supportsRawShadowDepthSampling.ToString(),
                SystemInfo.supportsRenderTextures.ToString(),
                SystemInfo.supportsMotionVectors.ToString(),
                SystemInfo.supportsRenderToCubemap.ToString(),
                SystemInfo.supportsImageEffects.ToString(),
                SystemInfo.supports3DTextures.ToString(),
                SystemInfo.supports2DArrayTextures.ToString(),
                SystemInfo.copyTextureSupport.ToString(),
                SystemInfo.supportsComputeShaders.ToString(),
                SystemInfo.supportsInstancing.ToString(),
                SystemInfo.supportsSparseTextures.ToString(),
                SystemInfo.supportedRenderTargetCount.ToString(),
                SystemInfo.supportsStencil.ToString(),
                SystemInfo.npotSupport.ToString()
            };
            return string.Join("|", features);
        }

        /// <summary>
        /// Asks the account server to recover a player by id. An empty id fails locally with 10001
        /// and sends nothing; on success the decrypted Data is deserialized as
        /// AutoRecoveryResponse. It builds its URL from _accountRootUrl, so it belongs after a
        /// successful Login.
        /// </summary>
        public static void AutoRecovery(string playerId, [NotNull] Action<OperationResult<AutoRecoveryResponse>> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (string.IsNullOrEmpty(playerId))
            {
                callback(OperationResult<AutoRecoveryResponse>.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", playerId},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "autorecovery", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.AutoRecovery failed by {0}", error.Message);
                        callback(OperationResult<AutoRecoveryResponse>.Failed(400, null));
                        return;
                    }
                    try
                    {
                        // The reply body is UTF-8 JSON wrapping an ErrorCode and a Data string,
                        // which is decrypted only on success.
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.AutoRecovery failed by {0}", ServerError.Translate(response.ErrorCode));                            
                            callback(OperationResult<AutoRecoveryResponse>.Failed(response.ErrorCode, null));
                            return;
                        }
                        var jsonData = response.Data.Decrypt();
                        var autoRecoveryResponse = JsonConvert.DeserializeObject<AutoRecoveryResponse>(jsonData);
                        callback(OperationResult<AutoRecoveryResponse>.Success(autoRecoveryResponse));
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.AutoRecovery failed by {0}", e.Message);
                        callback(OperationResult<AutoRecoveryResponse>.Failed(0, null));
                    }
                });
        }

        #region help

        /// <summary>
        /// Posts help requests for the current player. The guids are joined with '|' into one Guid
        /// value, e.g. {"a","b"} becomes "a|b". A null or empty array, or a player without a Guid,
        /// fails with 10001 before any request. The success reply carries nothing, so Data is not
        /// read.
        /// </summary>
        public static void NeedHelp(string[] guids, [NotNull] Action<OperationResult> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (string.IsNullOrEmpty(GameDataManager.MyPlayerData.Guid) || guids == null || guids.Length == 0)
            {
                callback(OperationResult.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                { "Guid", string.Join("|", guids)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _helpRootUrl, "needhelp", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.NeedHelp failed by {0}", error.Message);
                        callback(OperationResult.Failed(400, null));
                        return;
                    }
                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.NeedHelp failed by {0}",
                                           ServerError.Translate(response.ErrorCode));
                            callback(OperationResult.Failed(response.ErrorCode, null));
                            return;
                        }
                        callback(OperationResult.Success());
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.NeedHelp failed by {0}", e.Message);
                        callback(OperationResult.Failed(0, null));
                    }
                });
        }

        /// <summary>
        /// Same request shape as NeedHelp, sent to the deletehelp endpoint. On success the reply's
        /// Data is decrypted and deserialized into DeleteHelpResponse.
        /// </summary>
        public static void DeleteHelp(string[] guids, [NotNull] Action<OperationResult<DeleteHelpResponse>> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (string.IsNullOrEmpty(GameDataManager.MyPlayerData.Guid) || guids == null || guids.Length == 0)
            {
                callback(OperationResult<DeleteHelpResponse>.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                { "Guid", string.Join("|", guids)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _helpRootUrl, "deletehelp", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.NeedHelp failed by {0}", error.Message);
                        callback(OperationResult<DeleteHelpResponse>.Failed(400, null));
                        return;
                    }
                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.NeedHelp failed by {0}",
                                           ServerError.Translate(response.ErrorCode));
                            callback(OperationResult<DeleteHelpResponse>.Failed(response.ErrorCode, null));
                            return;
                        }
                        var jsonData = response.Data.Decrypt();
                        var deleteHelpResponse = JsonConvert.DeserializeObject<DeleteHelpResponse>(jsonData);
                        callback(OperationResult<DeleteHelpResponse>.Success(deleteHelpResponse));
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.NeedHelp failed by {0}", e.Message);
                        callback(OperationResult<DeleteHelpResponse>.Failed(0, null));
                    }
                });
        }

        /// <summary>
        /// Sends help from the current player to receiverId for the '|'-joined guids, along with
        /// the player's display name. An empty player Guid, empty receiverId or empty guids array
        /// fails with 10001 locally.
        /// </summary>
        public static void GiveHelp(string receiverId, string[] guids, [NotNull] Action<OperationResult> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (string.IsNullOrEmpty(GameDataManager.MyPlayerData.Guid) || string.IsNullOrEmpty(receiverId) || guids == null || guids.Length == 0)
            {
                callback(OperationResult.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"PlayerName", GameDataManager.MyPlayerData.Name},
                                {"ReceiverId", receiverId},
                                { "Guid", string.Join("|", guids)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _helpRootUrl, "givehelp", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.GiveHelp failed by {0}", error.Message);
                        callback(OperationResult.Failed(400, null));
                        return;
                    }
                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.GiveHelp failed by {0}",
                                           ServerError.Translate(response.ErrorCode));
                            callback(OperationResult.Failed(response.ErrorCode, null));
                            return;
                        }
                        callback(OperationResult.Success());
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.GiveHelp failed by {0}", e.Message);
                        callback(OperationResult.Failed(0, null));
                    }
                });
        }

        /// <summary>
        /// Fetches the help items that receiverId has requested and returns them as
        /// NeedHelpItemsResponse. Only receiverId is validated before sending.
        /// </summary>
        public static void NeedHelpItemList(string receiverId, [NotNull] Action<OperationResult<NeedHelpItemsResponse>> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (string.IsNullOrEmpty(receiverId))
            {
                callback(OperationResult<NeedHelpItemsResponse>.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                { "ReceiverId", receiverId},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _helpRootUrl, "needhelpitems", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.NeedHelpItemList failed by {0}", error.Message);
                        callback(OperationResult<NeedHelpItemsResponse>.Failed(400, null));
                        return;
                    }
                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.NeedHelpItemList failed by {0}",
                                           ServerError.Translate(response.ErrorCode));
                            callback(OperationResult<NeedHelpItemsResponse>.Failed(response.ErrorCode, null));
                            return;
                        }
                        var jsonData = response.Data.Decrypt();
                        var needHelpItemsResponse = JsonConvert.DeserializeObject<NeedHelpItemsResponse>(jsonData);
                        callback(OperationResult<NeedHelpItemsResponse>.Success(needHelpItemsResponse));
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.NeedHelpItemList failed by {0}", e.Message);
                        callback(OperationResult<NeedHelpItemsResponse>.Failed(0, null));
                    }
                });
        }

        #endregion

        #region login

        /// <summary>
        /// Asks the load-balance server where to connect. serverType becomes the path segment after
        /// _loadBalanceServerRootUrl, and the player's Group is sent with the id. A missing player
        /// fails with 10001 before any request.
        /// </summary>
        public static void RouteToServer(string serverType, Action<OperationResult<LoadBalanceResponse>> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<LoadBalanceResponse>.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Group", GameDataManager.MyPlayerData.Group},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _loadBalanceServerRootUrl, serverType, WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<LoadBalanceResponse>.Failed(400, null));
                        return;
                    }
                    // Decoding here is not inside a try block, so an exception from it leaves the
                    // handler before the callback runs.
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<LoadBalanceResponse>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var regionResponse = JsonConvert.DeserializeObject<LoadBalanceResponse>(jsonData);
                    callback(OperationResult<LoadBalanceResponse>.Success(regionResponse));
                    return;

                });
        }

        #endregion

        #region Sync Time
        /// <summary>
        /// Requests server time from _syncTimeRootUrl and returns the decrypted SyncTimeResponse.
        /// Without a logged-in player it fails with 10001 and sends no request.
        /// </summary>
        public static void SyncTime([NotNull] Action<OperationResult<SyncTimeResponse>> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<SyncTimeResponse>.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _syncTimeRootUrl, "synctime", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<SyncTimeResponse>.Failed(400, null));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<SyncTimeResponse>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var syncTimeResponse = JsonConvert.DeserializeObject<SyncTimeResponse>(jsonData);
                    callback(OperationResult<SyncTimeResponse>.Success(syncTimeResponse));
                    return;
                });
        }
        #endregion
        
        /// <summary>
        /// Links a social account to the current player. A missing player, an empty socialId or the
        /// Guest platform fails locally with 10001. Transport and decoding failures put the
        /// exception object into the result, where most methods here pass null.
        /// </summary>
        public static void Bind(string socialId, SocialPlatform socialPlatform, [NotNull] Action<OperationResult> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null || string.IsNullOrEmpty(socialId) ||
                socialPlatform == SocialPlatform.Guest)
            {
                callback(OperationResult.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"SocialId", socialId},
                                {"SocialPlatform", socialPlatform.ToString()}
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "socialbinding", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.Bind() failed by {0}", error.Message);
                        callback(OperationResult.Failed(400, error));
                        return;
                    }
                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.Bind() failed by {0}", ServerError.Translate(response.ErrorCode));
                            callback(OperationResult.Failed(response.ErrorCode, null));
                            return;
                        }
                        callback(OperationResult.Success());
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.Bind() failed by {0}", e.Message);
                        callback(OperationResult.Failed(0, e));
                    }
                });
        }


        #region config, account and map data

        /// <summary>
        /// Renames the player and sets the avatar on the account server, then renames on the chat
        /// server. Local checks run in order: a missing playerId gives 10001, a name failing
        /// ValidateName gives 10005, and an unchanged name and avatar succeeds at once without a
        /// request. This method never writes the new name or avatar into MyPlayerData.
        /// </summary>
        public static void ChangeName(string playerId, string newName, int avatar, [NotNull] Action<OperationResult> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (string.IsNullOrEmpty(playerId))
            {
                callback(OperationResult.Failed(10001, null));
                return;
            }

            if (!ValidateName(newName))
            {
                callback(OperationResult.Failed(10005, null));
                return;
            }

            if (GameDataManager.MyPlayerData.Name == newName && GameDataManager.MyPlayerData.Avatar == avatar)
            {
                callback(OperationResult.Success());
                return;
            }
            // Kept in the static field for the response handler below, which passes this field,
            // not newName, to ChatChangeName.
            _currentName = newName;

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", playerId},
                                {"Name", newName},
                                {"Avatar", avatar.ToString()},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "changename", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.ChangeName failed by {0}", error.Message);
                        callback(OperationResult.Failed(400, null));
                        return;
                    }
                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.ChangeName failed by {0}", ServerError.Translate(response.ErrorCode));
                            callback(OperationResult.Failed(response.ErrorCode, null));
                            return;
                        }
                        
                        // Runs only after the account server returned ErrorCode 1. It needs
                        // _chatClient to be set up, and no reply from the chat server is awaited.
                        ChatChangeName(_currentName);// 聊天服务器改名
                                                   
                        callback(OperationResult.Success());
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.ChangeName failed by {0}", e.Message);
                        callback(OperationResult.Failed(0, null));
                    }
                });
        }

        /// <summary>
        /// Accepts names whose trimmed length is 1 to 29 characters. The trim affects only the
        /// check: "  Bob  " passes as length 3, but ChangeName sends the untrimmed string. A
        /// whitespace-only name trims to length 0 and is rejected.
        /// </summary>
        private static bool ValidateName(string name)
        {
            name = name.Trim();
            if (name.Length <= 0 || name.Length >= 30)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends only the fields that differ from the cached MyPlayerData, then copies them into
        /// the cache once the server accepts. Example: cached Coins 100 and Level 5 against new
        /// Coins 150 and Level 5 gives a request with Coins "150" and no Level. Numbers use
        /// InvariantCulture, so their text doesn't depend on the device locale.
        /// </summary>
        public static void UpdatePlayerData(PlayerData playerData, [NotNull] Action<OperationResult> callback, string utmSource = null, string utmCampaign = null)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null || playerData == null || string.IsNullOrEmpty(playerData.Guid))
            {
                callback(OperationResult.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", playerData.Guid},
                            };
            if (!string.IsNullOrEmpty(utmSource))
            {
                lData.Add("UtmSource", utmSource);
            }
            if (!string.IsNullOrEmpty(utmCampaign))
            {
                lData.Add("UtmCampaign", utmCampaign);
            }
            if (playerData.Level != GameDataManager.MyPlayerData.Level)
            {
                lData.Add("Level", playerData.Level.ToString(CultureInfo.InvariantCulture));
            }
            if (playerData.Coins != GameDataManager.MyPlayerData.Coins)
            {
                lData.Add("Coins", playerData.Coins.ToString(CultureInfo.InvariantCulture));
            }
            if (playerData.Diamonds != GameDataManager.MyPlayerData.Diamonds)
            {
                lData.Add("Diamonds", playerData.Diamonds.ToString(CultureInfo.InvariantCulture));
            }
            // Inventory goes as one whole JSON object, not a diff, whenever any entry differs.
            if (InventoryChanged(GameDataManager.MyPlayerData.Inventory, playerData.Inventory))
            {
                lData.Add("Inventory", JsonConvert.SerializeObject(playerData.Inventory));
            }

            if (lData.Count == 0)
            {
                callback(OperationResult.Success());
                return;
            }

            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "updateplayerdata", WWW.EscapeURL(param)),
                (error, data, statusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.UpdatePlayerData failed by {0}", error.Message);
                        callback(OperationResult.Failed(400, null));
                        return;
                    }
                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                        if (response.ErrorCode != 1)
                        {
                            Debugger.Debug("Gateway.UpdatePlayerData failed by {0}", ServerError.Translate(response.ErrorCode));
                            callback(OperationResult.Failed(response.ErrorCode, null));
                            return;
                        }
                        // After success the three scalars are copied unconditionally. Inventory is
                        // merged key by key, so an item absent from playerData.Inventory keeps its
                        // cached count. Example: cache {1:5, 2:3} and new {1:7} give cache {1:7,
                        // 2:3}.
                        GameDataManager.MyPlayerData.Level = playerData.Level;
                        GameDataManager.MyPlayerData.Coins = playerData.Coins;
                        GameDataManager.MyPlayerData.Diamonds = playerData.Diamonds;
                        foreach (var keyValuePair in playerData.Inventory)
                        {
                            // The cache dictionary is created on first use when it was null.
                            if (GameDataManager.MyPlayerData.Inventory == null)
                            {
                                GameDataManager.MyPlayerData.Inventory = new Dictionary<int, int>();
                            }
                            GameDataManager.MyPlayerData.Inventory[keyValuePair.Key] = keyValuePair.Value;
                        }
                        callback(OperationResult.Success());
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.UpdatePlayerData failed by {0}", e.Message);
                        callback(OperationResult.Failed(0, e));
                    }
                });
        }

        /// <summary>
        /// Compares two item-count maps. Both null means unchanged, and exactly one null means
        /// changed. With equal counts, every current key must exist in the old map with the same
        /// value; since keys are unique, that proves equality. Example: {1:5, 2:3} against {1:5,
        /// 2:4} returns true at key 2, and {1:5} against {2:5} returns true because key 2 is
        /// absent.
        /// </summary>
        private static bool InventoryChanged(Dictionary<int, int> lastInventory, Dictionary<int, int> currentInventory)
        {
            if (lastInventory == null && currentInventory == null)
            {
                return false;
            }
            if (currentInventory == null)
            {
                return true;
            }
            if (lastInventory == null)
            {
                return true;
            }
            if (lastInventory.Count != currentInventory.Count)
            {
                return true;
            }
            foreach (var keyValuePair in currentInventory)
            {
                if (!lastInventory.ContainsKey(keyValuePair.Key) || lastInventory[keyValuePair.Key] != keyValuePair.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Downloads the config blob and hands back its text. A 404 or any transport error gives
        /// 400 with null content. Otherwise the raw bytes are decrypted first and only then decoded
        /// as UTF-8. Without a player or the config SAS from Login it fails with 10003.
        /// </summary>
        public static void DownloadConfig([NotNull] Action<OperationResult, string> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null || string.IsNullOrEmpty(_downloadConfigSas))
            {
                callback(OperationResult.Failed(10003, null), null);
                return;
            }

            UUNI.Azure.AzureStorage.DownloadBlobBySas(_downloadConfigSas, 
                (error, data, statusCode) =>
                {
                    Debugger.Debug("Config download compleated");
                    if (error != null || statusCode == HttpStatusCode.NotFound)
                    {
                        Debugger.Debug("Gateway.DownloadConfig failed by {0}",
                                       error == null ? statusCode.ToString() : error.Message);
                        callback(OperationResult.Failed(400, null), null);
                        return;
                    }
                    try
                    {
                        data = data.Decrypt();
                        var content = Encoding.UTF8.GetString(data, 0, data.Length);
                        callback(OperationResult.Success(), content);
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.DownloadConfig failed by {0}", e.Message);
                        callback(OperationResult.Failed(0, e), null);
                    }
                });
        }

        /// <summary>
        /// Downloads one named blob from the asset bundle container and returns its bytes
        /// unchanged, with no decryption, unlike DownloadConfig. A transport error passes its
        /// exception with code 400. A 404 builds an exception naming the file, also with 400.
        /// </summary>
        public static void DownloadFile(string file, [NotNull] Action<OperationResult, byte[]> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null || string.IsNullOrEmpty(_downloadAbUri))
            {
                callback(OperationResult.Failed(10003, null), null);
                return;
            }

            UUNI.Azure.AzureStorage.DownloadBlobBySas(_downloadAbUri, file,
                (error, data, statusCode) =>
                    {
                        if (error != null)
                        {
                            callback(OperationResult.Failed(400, error), null);
                            return;
                        }
                        if (statusCode == HttpStatusCode.NotFound)
                        {
                            callback(OperationResult.Failed(400, new Exception(string.Format("Blob file {0} not found.", file))), null);
                            return;
                        }
                        callback(OperationResult.Success(), data);
                    });
        }

        /// <summary>
        /// Loads saved map data for guid, or for the current player when guid is null. A blob that
        /// doesn't exist comes back as Success with null GameData, not as a failure.
        /// </summary>
        public static void DownloadMapData([NotNull] Action<OperationResult, GameData> callback, string guid = null)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null || string.IsNullOrEmpty(_downloadMapDataSas) || string.IsNullOrEmpty(GameDataManager.MyPlayerData.Guid))
            {
                callback(OperationResult.Failed(10003, null), null);
                return;
            }

            UUNI.Azure.AzureStorage.DownloadBlobBySas(_downloadMapDataSas, guid ?? GameDataManager.MyPlayerData.Guid, 
                (error, data, statusCode) =>
                {
                    // Checked before the error test, so a 404 counts as success even when the
                    // transport also reported an error.
                    if (statusCode == HttpStatusCode.NotFound)
                    {
                        callback(OperationResult.Success(), null);
                        return;
                    }
                    if (error != null)
                    {
                        Debugger.Debug("Gateway.DownloadMapData failed by {0}", error.Message);
                        callback(OperationResult.Failed(400, error), null);
                        return;
                    }
                    Debugger.Debug("Map data download compleated, prepare to parse map data.");

                    try
                    {
                        var json = Encoding.UTF8.GetString(data, 0, data.Length);
                        // Storage error bodies are XML text; finding the BlobNotFound code in it
                        // is treated the same as a 404.
                        if (json.Contains("<Code>BlobNotFound</Code>"))
                        {
                            // Restrict the bug that sometimes statusCode != 404
                            callback(OperationResult.Success(), null);
                            return;
                        }

                        // Saves written by UploadMapData start with a 20-character header: 4
                        // characters of structure version, then 16 of data version, each
                        // left-padded with '='. Example: the header "===3==============42" parses
                        // to structure 3 and version 42, and the encrypted JSON starts at index
                        // 20. A body without a leading '=' is decrypted whole.
                        if (json.StartsWith("="))
                        {
                            var versionString = json.Substring(0, 4 + 16);

                            int structureVersion, version;
                            ParseVersion(versionString, out structureVersion, out version);
                            // Structure versions below 3 skip the body entirely;
                            // GameData.RestoreFromOldStructure gets only the structure version
                            // number.
                            if (structureVersion < 3)
                            {
                                var oldGameData = GameData.RestoreFromOldStructure(structureVersion);
                                callback(OperationResult.Success(), oldGameData);
                                return;
                            }

                            json = json.Substring(4 + 16);
                        }

                        // A body that decrypts to JSON null yields a null object and is reported
                        // as failure code 0. A decrypt or parse exception is caught below with the
                        // same code.
                        var gameData = JsonConvert.DeserializeObject<GameData>(json.Decrypt());
                        if (gameData != null)
                        {
                            // A save without its own DataId takes the guid argument as passed,
                            // which is null when the caller asked for its own data.
                            if (string.IsNullOrEmpty(gameData.DataId))
                            {
                                gameData.DataId = guid;
                            }

                            callback(OperationResult.Success(), gameData);
                        }
                        else
                        {
                            callback(OperationResult.Failed(0, null), null);
                        }
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.DownloadMapData failed by {0}", e.Message);
                        callback(OperationResult.Failed(0, e), null);
                    }
                });
        }
        
        /// <summary>
        /// Saves map data as the version header plus encrypted JSON. The header always uses
        /// structure version 3, the lowest value DownloadMapData parses as JSON rather than passing
        /// to RestoreFromOldStructure. callback must not be null, since it is invoked without a
        /// check. Exceptions before the upload starts, such as from serialization, are reported as
        /// code 0; upload errors give 400.
        /// </summary>
        public static void UploadMapData(GameData mapData, Action<OperationResult> callback)
        {
            if (GameDataManager.MyPlayerData == null || string.IsNullOrEmpty(_uploadMapDataSas))
            {
                callback(OperationResult.Failed(10003, null));
                return;
            }
            try
            {
                var json = JsonConvert.SerializeObject(mapData);
                json = json.Encrypt();
                json = PaddingVersion(3, mapData.Version) + json; // 在加密后的字符串前面添加版本号，生成方式 ("Structure.Version").PaddingCount('=', 4).Extend('=', 16);
                UUNI.Azure.AzureStorage.UploadBlobBySas(_uploadMapDataSas, json, 
                    (error, data, httpStatusCode) =>
                    {
                        if (error != null)
                        {
                            Debugger.Debug("Gateway.UploadMapData failed by {0}", error.Message);
                            callback(OperationResult.Failed(400, null));
                            return;
                        }
                        callback(OperationResult.Success());
                    });
            }
            catch (Exception e)
            {
                Debugger.Debug("Gateway.UploadMapData failed by {0}", e.Message);
                callback(OperationResult.Failed(0, e));
            }
        }

        #endregion

        #region log

        /// <summary>
        /// True once a login supplied the error-report SAS. UploadLog itself doesn't check, so
        /// callers gate on this.
        /// </summary>
        public static bool CanUploadLog()
        {
            return !string.IsNullOrEmpty(_logSasUri);
        }

        /// <summary>
        /// Inserts one log record as a table entity. PartitionKey is the first-seen day as
        /// yyyyMMdd. RowKey combines the time as HHmmss plus five fractional-second digits with the
        /// player Guid; 13:05:07.1234567 gives "13050712345" before combining. Times are sent as
        /// round-trip "O" strings and Count as text. MyPlayerData must be set.
        /// </summary>
        public static void UploadLog(LogData log, HttpOperationCompleted callback)
        {
            var table = new Dictionary<string, string>
                            {
                                {"PartitionKey", log.FirstTime.ToString("yyyyMMdd")},
                                {
                                    "RowKey",
                                    new[] {log.FirstTime.ToString("HHmmssfffff", CultureInfo.InvariantCulture), GameDataManager.MyPlayerData.Guid}
                                        .CombinePartitionOrRowKey()
                                },
                                {"Type", log.Type},
                                {"Message", log.Message},
                                {"StackTrace", log.StackTrace},
                                {"Platform", log.Platform},
                                {"OSVersion", log.OSVersion},
                                {"AppVersion", log.AppVersion},
                                {"FirstTime", log.FirstTime.ToString("O", CultureInfo.InvariantCulture)},
                                {"LastTime", log.LastTime.ToString("O", CultureInfo.InvariantCulture)},
                                {"Count", log.Count.ToString()}
                            };
            var content = JsonConvert.SerializeObject(table);
            UUNI.Azure.AzureStorage.InsertTableBySas(_logSasUri, content, callback);
        }

        #endregion

        #region analytics
        /// <summary>
        /// Both parts from ParseAnalyticsUri must be present. A login URI without a query leaves
        /// sas null, and this returns false.
        /// </summary>
        public static bool CanUploadAnalytics()
        {
            return !string.IsNullOrEmpty(_analyticsRoot) && !string.IsNullOrEmpty(_analyticsSas);
        }

        /// <summary>
        /// Inserts or merges a row in the Session table. The entity is addressed in the URI between
        /// the root and the SAS query: keys A and B give
        /// {root}Session(PartitionKey='A',RowKey='B')?{sas}. A missing or empty key throws before
        /// any request. The keys also stay inside the JSON body.
        /// </summary>
        public static void UploadSession(Dictionary<string, string> session, HttpOperationCompleted callback)
        {
            if (!session.ContainsKey("PartitionKey") || !session.ContainsKey("RowKey"))
            {
                throw new Exception("Must contains \"PartitionKey\" and \"RowKey\" in session");
            }
            var partitionKey = session["PartitionKey"];
            var rowKey = session["RowKey"];
            if (string.IsNullOrEmpty(partitionKey) || string.IsNullOrEmpty(rowKey))
            {
                throw new Exception("\"PartitionKey\" and \"RowKey\" can't be null or empty");
            }
            var uri = string.Format("{0}Session{1}?{2}",
                                     _analyticsRoot,
                                     Uri.EscapeUriString(string.Format("(PartitionKey='{0}',RowKey='{1}')", partitionKey, rowKey)),
                                     _analyticsSas);
            var content = JsonConvert.SerializeObject(session);
            UUNI.Azure.AzureStorage.InsertOrMergeTableBySas(uri, content, callback);
        }

        /// <summary>
        /// Same as UploadSession, but the table name is eventName itself, so each event name writes
        /// to its own table. eventName is put into the URI unescaped, ahead of the escaped key
        /// part.
        /// </summary>
        public static void UploadEvent(string eventName, Dictionary<string, string> parameters, HttpOperationCompleted callback)
        {
            if (!parameters.ContainsKey("PartitionKey") || !parameters.ContainsKey("RowKey"))
            {
                throw new Exception("Must contains \"PartitionKey\" and \"RowKey\" in parameters");
            }
            var partitionKey = parameters["PartitionKey"];
            var rowKey = parameters["RowKey"];
            if (string.IsNullOrEmpty(partitionKey) || string.IsNullOrEmpty(rowKey))
            {
                throw new Exception("\"PartitionKey\" and \"RowKey\" can't be null or empty");
            }
            var uri = string.Format("{0}{1}?{2}",
                                     _analyticsRoot,
                                     eventName + Uri.EscapeUriString(string.Format("(PartitionKey='{0}',RowKey='{1}')", partitionKey, rowKey)),
                                     _analyticsSas);
            var content = JsonConvert.SerializeObject(parameters);
            UUNI.Azure.AzureStorage.InsertOrMergeTableBySas(uri, content, callback);
        }

        private static void ParseAnalyticsUri(string uri, out string root, out string sas)
        {
            var uriBuilder = new UriBuilder(uri);
            root = string.Format("{0}://{1}/", uriBuilder.Scheme, uriBuilder.Uri.Authority);
            if (!string.IsNullOrEmpty(uriBuilder.Query) && uriBuilder.Query.StartsWith("?"))
            {
                sas = uriBuilder.Query.Remove(0, 1);
            }
            else
            {
                sas = null;
            }
        }
        #endregion

        #region friends

        /// <summary>
        /// Lists the player's friends by sending Action "list" to the friends endpoint. The same
        /// endpoint handles add, adds, addf, delete and update, chosen by the Action value. The
        /// result is the Friends list of the decrypted FriendsResponse; callback must not be null,
        /// since it is invoked without a check.
        /// </summary>
        public static void GetFriends(Action<OperationResult<List<FriendData>>> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<List<FriendData>>.Failed(10001, null));
                return;
            }
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "list"},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "friends", WWW.EscapeURL(param)),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(400, error));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var friendsResponse = JsonConvert.DeserializeObject<FriendsResponse>(jsonData);
                    callback(OperationResult<List<FriendData>>.Success(friendsResponse.Friends));
                });
        }

        /// <summary>
        /// Adds friends by Guid. The ids travel '|'-joined in F, e.g. {"a","b"} becomes "a|b", and
        /// the reply carries the resulting friend list.
        /// </summary>
        public static void AddFriends(string[] guid, Action<OperationResult<List<FriendData>>> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<List<FriendData>>.Failed(10001, null));
                return;
            }
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "add"},
                                {"F", string.Join("|", guid)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "friends", WWW.EscapeURL(param)),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(400, error));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var friendsResponse = JsonConvert.DeserializeObject<FriendsResponse>(jsonData);
                    callback(OperationResult<List<FriendData>>.Success(friendsResponse.Friends));
                });
        }

        /// <summary>
        /// Same as AddFriends with Action "adds" and short ids in F. Both branches of the final
        /// conditional produce Success, so a reply without Friends arrives as Success holding null.
        /// </summary>
        public static void AddFriendsByShortId(string[] shortIds, Action<OperationResult<List<FriendData>>> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<List<FriendData>>.Failed(10001, null));
                return;
            }
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "adds"},
                                {"F", string.Join("|", shortIds)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "friends", WWW.EscapeURL(param)),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(400, error));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var friendsResponse = JsonConvert.DeserializeObject<FriendsResponse>(jsonData);
                    callback(friendsResponse.Friends != null ? OperationResult<List<FriendData>>.Success(friendsResponse.Friends) : OperationResult<List<FriendData>>.Success(null));
                });
        }

        /// <summary>
        /// Adds friends by social account ids on one platform. It sends Action "addf", the
        /// platform's enum name in P and the '|'-joined ids in F.
        /// </summary>
        public static void AddFriendsBySocialId(SocialPlatform socialPlatform, string[] socialIds, Action<OperationResult<List<FriendData>>> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<List<FriendData>>.Failed(10001, null));
                return;
            }
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "addf"},
                                {"P", socialPlatform.ToString()},
                                {"F", string.Join("|", socialIds)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "friends", WWW.EscapeURL(param)),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(400, error));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<List<FriendData>>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var friendsResponse = JsonConvert.DeserializeObject<FriendsResponse>(jsonData);
                    callback(friendsResponse.Friends != null ? OperationResult<List<FriendData>>.Success(friendsResponse.Friends) : OperationResult<List<FriendData>>.Success(null));
                });
        }

        /// <summary>
        /// Removes friends by Guid. On a server error the response Data is also decrypted and
        /// logged as text before the failure is reported.
        /// </summary>
        public static void DeleteFriends(string[] guid, Action<OperationResult> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult.Failed(10001, null));
                return;
            }
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "delete"},
                                {"F", string.Join("|", guid)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();
            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "friends", WWW.EscapeURL(param)),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult.Failed(400, error));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        var msg = response.Data.Decrypt();
                        Debugger.Debug(msg);
                        callback(OperationResult.Failed(response.ErrorCode, null));
                        return;
                    }
                    callback(OperationResult.Success());
                });
        }

        /// <summary>
        /// Pushes cached profile data for friends. callback is optional here, and every use of it
        /// is guarded. Each friend becomes five '_'-separated fields: Guid, Name through ToBase64,
        /// Level, Avatar, and CustomAvatar through ToBase64. Friends are then joined with '|'.
        /// Example: Guid g1, Level 12, Avatar 3 gives "g1_&lt;name&gt;_12_3_&lt;custom&gt;".
        /// </summary>
        public static void UpdateFriends(List<FriendData> friendDatas, Action<OperationResult> callback = null)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                if (callback != null)
                {
                    callback(OperationResult.Failed(10001, null));
                }
                return;
            }
            // GUID_Base64Name_Level_Avatar
            var guid = new string[friendDatas.Count];
            for (var i = 0; i < friendDatas.Count; i++)
            {
                guid[i] = string.Format("{0}_{1}_{2}_{3}_{4}",
                                          friendDatas[i].Guid,
                                          friendDatas[i].Name.ToBase64(),
                                          friendDatas[i].Level,
                                          friendDatas[i].Avatar,
                                          friendDatas[i].CustomAvatar.ToBase64());
            }
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "update"},
                                {"F", string.Join("|", guid)},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}", _accountRootUrl, "friends", WWW.EscapeURL(param)),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        if (callback != null)
                        {
                            callback(OperationResult.Failed(400, error));
                        }
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        if (callback != null)
                        {
                            // The error Data is decrypted and logged only when a callback exists.
                            var msg = response.Data.Decrypt();
                            Debugger.Debug(msg);
                            callback(OperationResult.Failed(response.ErrorCode, null));
                        }
                        return;
                    }
                    if (callback != null)
                    {
                        callback(OperationResult.Success());
                    }
                });
        }

        #endregion

        #region chat

        /// <summary>
        /// True only when a chat client is registered and reports a live connection.
        /// </summary>
        public static bool ChatServerIsConnected
        {
            get { return _chatClient != null && _chatClient.IsConnected; }
        }

        /// <summary>
        /// Handler for the chat client's Disconnected event. An unexpected drop saves game data and
        /// offers a retry that restarts the game; a disconnect flagged manual does neither.
        /// </summary>
        private static void ChatClient_Disconnected(bool manual)
        {
            if (!manual)
            {
                GameDataManager.SaveData(false, null, true, true);
                ShowRetryAfterConnectionLost();
            }
        }

        /// <summary>
        /// Shows a message box whose button restarts the game through Game.Current. The texts come
        /// from the UI language file, with English fallbacks.
        /// </summary>
        public static void ShowRetryAfterConnectionLost()
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "ConnectionLost", "Connection Lost"), new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "Retry", "Retry"),
                Action = () => Game.Current.Restart()
            });
        }

        private static void ShowRetryAfterLoginFailed()
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "ConnectionFailed", "Connection failed"), new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "Retry", "Retry"),
                Action = () => Game.Current.Restart()
            });
        }

        /// <summary>
        /// On a reconnect after the game has loaded, logs back into chat with Launch false and the
        /// stored last-read timestamp. The first connection does nothing here, so LoginToChat must
        /// be called separately.
        /// </summary>
        private static void ChatClient_Connected(bool reconnect)
        {
            if (reconnect)
            {
                if (Game.Current.Loaded)
                {
                    LoginToChat(false, GameDataManager.MyGameData.LastReadMessageTimeStamp, null);
                }
            }
        }

        /// <summary>
        /// Dispatches incoming chat commands. Command numbers that fail Verify, and null payloads,
        /// are dropped. 2 and 3 decode MessagePackage and 4 and 5 decode VoicePackage, the same
        /// numbers the send methods below use; 255 decodes KickPlayerPackage and 7 decodes
        /// PlayerInfo. Other numbers are ignored. Decoding errors raise ChatErrorOccurred(0)
        /// instead of propagating, except for 255.
        /// </summary>
        private static void ChatClient_ReceiveData(byte cmd, byte[] payload)
        {
            if (!ChatCommandKeys.Verify(cmd) || payload == null)
            {
                return;
            }
            switch (cmd)
            {
                case 2:
                case 3:
                    {
                        try
                        {
                            var messagePackage = payload.Deserialize<MessagePackage>();
                            if (messagePackage != null)
                            {
                                ChatMessageReceived(cmd, messagePackage);
                            }
                        }
                        catch (Exception e)
                        {
                            Debugger.Debug("Gateway.ChatMessageReceived failed by {0}", e.Message);
                            ChatErrorOccurred(0);
                        }
                        break;
                    }
                case 4:
                case 5:
                    {
                        try
                        {
                            var voicePackage = payload.Deserialize<VoicePackage>();
                            if (voicePackage != null)
                            {
                                ChatVoiceReceived(cmd, voicePackage);
                            }
                        }
                        catch (Exception e)
                        {
                            Debugger.Debug("Gateway.ChatVoiceReceived failed by {0}", e.Message);
                            ChatErrorOccurred(0);
                        }
                        break;
                    }
                // Once a kick is decoded, with or without ResetData, the retry box is shown. If
                // decoding throws, the error event is raised and the exception rethrown, so the
                // box is skipped.
                case 255:
                    {
                        try
                        {
                            var kickPlayerPackage = payload.Deserialize<KickPlayerPackage>();
                            if (kickPlayerPackage != null)
                            {
                                // When no GameData is loaded, one is created with the current
                                // DataId first, so Initialize and the save that follows always
                                // have an object to work on.
                                if (kickPlayerPackage.ResetData)
                                {// 直接清除数据
                                    if (GameDataManager.GameData == null)
                                    {
                                        var gameData = new GameData { DataId = GameDataManager.DataId };
                                        GameDataManager.SetGameData(gameData);
                                    }
                                    GameDataManager.GameData.Initialize();
                                    GameDataManager.SaveData(false, null, false, true);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debugger.Debug("Gateway.ChatKickReceived failed by {0}", e.Message);
                            ChatErrorOccurred(0);
                            throw;
                        }
                        ShowRetryAfterConnectionLost();
                        break;
                    }
                // Command 7, the same number ChatPlayerInfo sends with; decoded profiles reach
                // subscribers through ChatPlayerInfoReceived.
                case 7:
                    try
                    {
                        PlayerInfo playerInfo = payload.Deserialize<PlayerInfo>();
                        if (playerInfo != null)
                        {
                            ChatPlayerInfoReceived(playerInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        Debugger.Debug("Gateway.ChatPlayerInfoReceived failed by {0}", e.Message);
                        ChatErrorOccurred(0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Registers the chat socket client and subscribes this class's handlers. Call it once per
        /// client: each call adds the handlers again, so repeating it would run them twice per
        /// event. No connection is opened here; ChatClientConnect does that.
        /// </summary>
        public static void SetupChatClient(ChatClient client, string host, int port)
        {
            _chatClient = client;
            _chatClient.ClientName = client.name;
            _chatClient.Setup(host, port, 30, 15, 300);
            _chatClient.DataReceived += ChatClient_ReceiveData;
            _chatClient.Disconnected += ChatClient_Disconnected;
            _chatClient.Connected += ChatClient_Connected;
        }

        /// <summary>
        /// Does nothing until SetupChatClient has run.
        /// </summary>
        public static void ChatClientConnect()
        {
            if (_chatClient == null)
            {
                return;
            }
            _chatClient.Connect();
        }

        /// <summary>
        /// Passes an IP literal straight through; otherwise does a blocking DNS lookup and returns
        /// the first address as text.
        /// </summary>
        private static void ResolveHost(string host, Action<bool, string> callback)
        {
            IPAddress ip;
            if (IPAddress.TryParse(host, out ip))
            {
                callback(true, host);
                return;
            }
            var addresses = Dns.GetHostAddresses(host);
            if (addresses.Length < 0)
            {
                callback(false, null);
                return;
            }
            callback(true, addresses[0].ToString());
        }

        /// <summary>
        /// Identifies the player to the chat server with command 1, sending service version 2 and
        /// the last-read timestamp. The client is marked ready only on ErrorCode 1, the response is
        /// passed on either way, and callback may be null. It throws without a logged-in player and
        /// needs a client from SetupChatClient.
        /// </summary>
        public static void LoginToChat(bool launch, long lastReadTimestamp, Action<Response> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                throw new Exception("Login first before enter stall");
            }
            var loginRequest = new LoginToChatRequest
            {
                ServiceVersion = 2,
                Platform = UUNI.Utilities.PackageManager.GetPlatform(),
                AppVersion = Application.version,
                Channel = "Official",
                PlayerId = GameDataManager.MyPlayerData.Guid,
                PlayerName = GameDataManager.MyPlayerData.Name,
                Launch = launch,
                LastReadTimestamp = lastReadTimestamp
            };
            _chatClient.Send(1, loginRequest, resData =>
                {
                    var loginToChatResponse = resData.Deserialize<Response>();
                    if (loginToChatResponse.ErrorCode == 1)
                    {
                        _chatClient.IsReady = true;
                    }
                    if (callback != null)
                    {
                        callback(loginToChatResponse);
                    }
                });
        }

        /// <summary>
        /// Renames the player on the chat server with command 6; no reply is handled.
        /// </summary>
        public static void ChatChangeName(string name)
        {
            var changeNameRequest = new ChangeNameRequest { PlayerName = name };
            _chatClient.Send(6, changeNameRequest, null);
        }

        /// <summary>
        /// Requests profiles for the given players with command 7. Null or empty input sends
        /// nothing. The direct reply only logs its error code; PlayerInfo payloads reach
        /// subscribers through ChatPlayerInfoReceived.
        /// </summary>
        public static void ChatPlayerInfo(string[] playerGuids)
        {
            if (playerGuids == null || playerGuids.Length == 0)
            {
                return;
            }
            var playerInfoRequest = new PlayerInfoRequest { Guids = playerGuids };
            _chatClient.Send(7, playerInfoRequest, data =>
                {
                    var response = data.Deserialize<Response>();
                    Debugger.Debug("ChatPlayerInfo: error code {0}", response.ErrorCode);
                });
        }

        /// <summary>
        /// Sends a world chat message with command 2 and forwards the decoded ChatResponse when a
        /// callback is given.
        /// </summary>
        public static void ChatMessageToWorld(string message, Action<ChatResponse> callback)
        {
            var messageRequest = new MessageToWorldRequest { Message = message };
            _chatClient.Send(2, messageRequest, resData =>
                {
                    var messageResponse = resData.Deserialize<ChatResponse>();
                    if (callback != null)
                    {
                        callback(messageResponse);
                    }
                });
        }

        public static void ChatMessageToPlayer(string playerId, string message, Action<ChatResponse> callback)
        {
            var messageRequest = new MessageToPlayerRequest { ToPlayerId = playerId, Message = message };
            _chatClient.Send(3, messageRequest, resData =>
                {
                    // Logs the raw reply as hyphen-separated hex bytes, such as "0A-1B".
                    Debugger.Debug(BitConverter.ToString(resData));
                    var messageResponse = resData.Deserialize<ChatResponse>();
                    if (callback != null)
                    {
                        callback(messageResponse);
                    }
                });
        }

        /// <summary>
        /// Sends a voice clip to world chat in two steps. The clip is encrypted, Base64-encoded and
        /// uploaded as a blob named by the MD5 of the player Guid and the current file time. Only
        /// after the upload succeeds does command 4 give the chat server that name. A failed upload
        /// reports ErrorCode 0 to the callback and raises ChatErrorOccurred(0). An exception before
        /// the upload calls back with ErrorCode 0 when a callback exists, and raises the event only
        /// when none does.
        /// </summary>
        public static void ChatVoiceToWorld(byte[] voice, Action<ChatResponse> callback, string message = null)
        {
            try
            {
                // Including the UTC file time makes each clip name differ between recordings by
                // the same player.
                var voiceName = Cryptography.Md5(string.Format("{0}{1}", GameDataManager.MyPlayerData.Guid, DateTime.UtcNow.ToFileTime()));
                var content = Convert.ToBase64String(voice.Encrypt());
                UUNI.Azure.AzureStorage.UploadBlobBySas(_voiceSasUri, voiceName, content,
                    (error, data, httpStatusCode) =>
                    {
                        if (error != null)
                        {
                            Debugger.Debug("Gateway.ChatVoiceToWorld failed by {0}", error.Message);
                            if (callback != null)
                            {
                                callback(new ChatResponse { ErrorCode = 0 });
                            }
                            ChatErrorOccurred(0);
                            return;
                        }
                        var voiceRequest = new VoiceToWorldRequest { VoiceName = voiceName, Message = message };
                        _chatClient.Send(4, voiceRequest, resData =>
                            {
                                var voiceResponse = resData.Deserialize<ChatResponse>();
                                if (callback != null)
                                {
                                    callback(voiceResponse);
                                }
                            });
                    });
            }
            catch (Exception e)
            {
                Debugger.Debug("Gateway.ChatVoiceToWorld failed by {0}", e.Message);
                if (callback != null)
                {
                    callback(new ChatResponse { ErrorCode = 0 });
                    return;
                }
                ChatErrorOccurred(0);
            }
        }

        /// <summary>
        /// Same flow as ChatVoiceToWorld, using command 5. The recipient id goes both into the
        /// hashed blob name and into the request as ToPlayerId.
        /// </summary>
        public static void ChatVoiceToPlayer(string playerId, byte[] voice, Action<ChatResponse> callback, string message = null)
        {
            try
            {
                var voiceName = Cryptography.Md5(string.Format("{0}{1}{2}", GameDataManager.MyPlayerData.Guid, playerId, DateTime.UtcNow.ToFileTime()));
                var content = Convert.ToBase64String(voice.Encrypt());
                UUNI.Azure.AzureStorage.UploadBlobBySas(_voiceSasUri, voiceName, content,
                    (error, data, httpStatusCode) =>
                    {
                        if (error != null)
                        {
                            Debugger.Debug("Gateway.ChatVoiceToPlayer failed by {0}", error.Message);
                            if (callback != null)
                            {
                                callback(new ChatResponse { ErrorCode = 0 });
                            }
                            ChatErrorOccurred(0);
                            return;
                        }
                        var voiceRequest = new VoiceToPlayerRequest { ToPlayerId = playerId, VoiceName = voiceName, Message = message };
                        _chatClient.Send(5, voiceRequest, resData =>
                            {
                                var voiceResponse = resData.Deserialize<ChatResponse>();
                                if (callback != null)
                                {
                                    callback(voiceResponse);
                                }
                            });
                    });
            }
            catch (Exception e)
            {
                Debugger.Debug("Gateway.ChatVoiceToPlayer failed by {0}", e.Message);
                if (callback != null)
                {
                    callback(new ChatResponse { ErrorCode = 0 });
                    return;
                }
                ChatErrorOccurred(0);
            }
        }

        /// <summary>
        /// Reverses the voice upload: the blob text is Base64-decoded and then decrypted into the
        /// raw clip bytes. A transport error gives failure code 0, and callback must not be null.
        /// </summary>
        public static void DownloadVoice(string voiceName, Action<OperationResult<byte[]>> callback)
        {
            UUNI.Azure.AzureStorage.DownloadBlobBySas(_voiceSasUri, voiceName,
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        Debugger.Debug(string.Format("Download voice {{{0}}} failed by {1}", voiceName, error.Message));
                        callback(OperationResult<byte[]>.Failed(0, null));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var decryptedData = Convert.FromBase64String(json).Decrypt();
                    Debugger.Debug(string.Format("Downloaded voice {{{0}}}, length={1}", voiceName, decryptedData.Length));
                    callback(OperationResult<byte[]>.Success(decryptedData));
                });
        }

        #endregion

        #region stall

        /// <summary>
        /// Fetches posted stall items for a player and level from the post server. Transport errors
        /// and non-1 codes return false with an empty list rather than null; success returns true
        /// and the decoded Items.
        /// </summary>
        public static void GetPosts(string playerId, int level, Action<bool, List<StallService.PostItem>> callback)
        {
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", playerId},
                                {"Level", level.ToString()},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}&rand={3}", _postServerRootUrl, "list", WWW.EscapeURL(param), DateTime.UtcNow.Ticks),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(false, new List<StallService.PostItem>());
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(false, new List<StallService.PostItem>());
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var postResponse = JsonConvert.DeserializeObject<StallService.Responses.PostResponse>(jsonData);
                    callback(true, postResponse.Items);
                });
        }

        /// <summary>
        /// Looks up a player's status on the account server. Transport errors and non-1 codes hand
        /// the callback a new, default PlayerStatusResponse.
        /// </summary>
        public static void PlayerStatus(string playerId, Action<PlayerStatusResponse> callback)
        {
            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", playerId},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}&rand={3}", _accountRootUrl, "playerstatus", WWW.EscapeURL(param), DateTime.UtcNow.Ticks),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(new PlayerStatusResponse());
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(new PlayerStatusResponse());
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var postResponse = JsonConvert.DeserializeObject<PlayerStatusResponse>(jsonData);
                    callback(postResponse);
                });
        }

        #region socket service
        /// <summary>
        /// True only when a stall client is registered and connected.
        /// </summary>
        public static bool StallServerIsConnected
        {
            get { return _stallClient != null && _stallClient.IsConnected; }
        }

        /// <summary>
        /// Forwards socket events to the public stall events. Unlike chat, a stall disconnect
        /// triggers no save or retry here.
        /// </summary>
        private static void StallClient_Disconnected(bool manual)
        {
            StallDisconnected();
        }

        private static void StallClient_Connected(bool reconnect)
        {
            StallConnected(reconnect);
        }

        /// <summary>
        /// Every stall push is decoded as a StallItem and converted before the command is examined.
        /// The numbers match the outgoing requests: 3 passes the status ToStallItem gives it, 5 is
        /// marked Deleted, 4 PriceChanged, and 6 Sold with BuyerIsMe forced false. Any other
        /// command is dropped after decoding.
        /// </summary>
        private static void StallClient_ReceiveData(byte cmd, byte[] payload)
        {
            if (payload == null)
            {
                return;
            }
            var packageItem = payload.Deserialize<StallItem>();
            // A payload that decodes to null is ignored for every command.
            if (packageItem == null)
            {
                return;
            }
            var item = packageItem.ToStallItem();
            switch (cmd)
            {
                case 3:
                    StallItemChanged(item);
                    break;
                case 5:
                    item.Status = StallService.StallItem.StallItemStatus.Deleted;
                    StallItemChanged(item);
                    break;
                case 4:
                    item.Status = StallService.StallItem.StallItemStatus.PriceChanged;
                    StallItemChanged(item);
                    break;
                case 6:
                    item.Status = StallService.StallItem.StallItemStatus.Sold;
                    item.BuyerIsMe = false;
                    StallItemChanged(item);
                    break;
            }
        }

        /// <summary>
        /// Registers the stall socket client the same way SetupChatClient does, with different
        /// numbers passed to Setup. Call it once per client, since each call adds the handlers
        /// again.
        /// </summary>
        public static void SetupStallClient(StallClient client, string host, int port)
        {
            _stallClient = client;
            _stallClient.ClientName = client.name;
            _stallClient.Setup(host, port, 30, 5, 15);
            _stallClient.DataReceived += StallClient_ReceiveData;
            _stallClient.Disconnected += StallClient_Disconnected;
            _stallClient.Connected += StallClient_Connected;
        }

        /// <summary>
        /// Does nothing until SetupStallClient has run; StallClientDisconnect below follows the
        /// same rule.
        /// </summary>
        public static void StallClientConnect()
        {
            if (_stallClient == null)
            {
                return;
            }
            _stallClient.Connect();
        }

        public static void StallClientDisconnect()
        {
            if (_stallClient == null)
            {
                return;
            }
            _stallClient.Disconnect();
        }

        /// <summary>
        /// Enters the stall of masterId as a guest with command 1, sending the player's basket
        /// count as CellCount. The client becomes ready only on ErrorCode 1. The count is cast to
        /// ushort, so 65536 would wrap to 0. Throws when no player is logged in.
        /// </summary>
        public static void EnterStall(string masterId, Action<StallService.Responses.EnterStallSocketResponse> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                throw new Exception("Login first before enter stall");
            }
            _currentMasterId = masterId;

            var enterStallRequest = new EnterStallRequest
            {
                Platform = UUNI.Utilities.PackageManager.GetPlatform(),
                AppVersion = Application.version,
                Channel = "Official",
                GuestId = GameDataManager.MyPlayerData.Guid,
                GuestName = GameDataManager.MyPlayerData.Name,
                MasterId = _currentMasterId,
                CellCount = (ushort)GameDataManager.MyGameData.StallBasketCount
            };
            _stallClient.Send(1, enterStallRequest, resData =>
                {
                    var enterStallResponse = resData.Deserialize<EnterStallResponse>();
                    if (enterStallResponse.ErrorCode == 1)
                    {
                        _stallClient.IsReady = true;
                    }
                    if (callback != null)
                        callback(enterStallResponse.ToEnterStallSocketResponse());
                });
        }

        /// <summary>
        /// Leaves the current stall with command 2 and an empty body. callback is invoked without a
        /// null check, so it is required.
        /// </summary>
        public static void LeaveStall(Action<Response> callback)
        {
            _stallClient.Send(2, new EmptyTransfer(),
                              resData =>
                              {
                                  var response = resData.Deserialize<Response>();
                                  callback(response);
                              });
        }

        /// <summary>
        /// Places an item at its Position with command 3. PostTime goes out as UTC ticks: a local
        /// time is converted first, and a UTC time is used as is.
        /// </summary>
        public static void AddItemToStall(StallService.StallItem item, Action<Response> callback)
        {
            var request = new AddItemRequest
            {
                Position = item.Position,
                ItemId = item.ItemId,
                Quantity = item.Quantity,
                Price = item.Price,
                MinLevel = item.MinLevel,
                IsPost = item.IsPost,
                PostTime = item.PostTime.ToUniversalTime().Ticks
            };
            _stallClient.Send(3, request, resData =>
                {
                    var response = resData.Deserialize<Response>();
                    if (callback != null) callback(response);
                });
        }

        /// <summary>
        /// Builds the same AddItemRequest as AddItemToStall; only command 4 sets an edit apart from
        /// an add.
        /// </summary>
        public static void ModifyItemFromStall(StallService.StallItem item, Action<Response> callback)
        {
            var request = new AddItemRequest
            {
                Position = item.Position,
                ItemId = item.ItemId,
                Quantity = item.Quantity,
                Price = item.Price,
                MinLevel = item.MinLevel,
                IsPost = item.IsPost,
                PostTime = item.PostTime.ToUniversalTime().Ticks
            };
            _stallClient.Send(4, request, resData =>
                {
                    var response = resData.Deserialize<Response>();
                    if (callback != null) callback(response);
                });
        }

        /// <summary>
        /// Removes the item at Position with command 5; nothing else about the item is sent.
        /// </summary>
        public static void DeleteItemFromStall(StallService.StallItem item, Action<Response> callback)
        {
            var request = new DeleteItemRequest
            {
                Position = item.Position
            };
            _stallClient.Send(5, request, resData =>
                {
                    var response = resData.Deserialize<Response>();
                    if (callback != null) callback(response);
                });
        }

        /// <summary>
        /// Buys the item at Position with command 6, sending the item's Price along with it.
        /// </summary>
        public static void BuyItemFromStall(StallService.StallItem item, Action<BuyItemResponse> callback)
        {
            var buyItemRequest = new BuyItemRequest { Position = item.Position, Price = item.Price};
            _stallClient.Send(6,
                              buyItemRequest,
                              resData =>
                              {
                                  var buyItemResponse = resData.Deserialize<BuyItemResponse>();
                                  if (callback != null)
                                      callback(buyItemResponse);
                              });
        }

        /// <summary>
        /// Sends command 254 with the player's Guid; throws when no player is logged in.
        /// </summary>
        public static void ResetStall(Action<Response> callback)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                throw new Exception("Login first before enter stall");
            }
            var resetStallRequest = new ResetStallRequest { Guid = GameDataManager.MyPlayerData.Guid };
            _stallClient.Send(254, resetStallRequest,
                              resData =>
                              {
                                  var leaveResponse = resData.Deserialize<Response>();
                                  if (callback != null) callback(leaveResponse);
                              });
        }
        #endregion
        #endregion

        #region exchange

        /// <summary>
        /// Redeems a code through the exchange server and returns the decrypted ExchangeResponse.
        /// The code is sent as given, with no local check.
        /// </summary>
        public static void Exchange(string code, Action<OperationResult<ExchangeResponse>> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<ExchangeResponse>.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Code", code},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}&rand={3}", _exchangeRootUrl, "exchange", WWW.EscapeURL(param), DateTime.UtcNow.Ticks),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<ExchangeResponse>.Failed(400, error));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<ExchangeResponse>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var exchangeResponse = JsonConvert.DeserializeObject<ExchangeResponse>(jsonData);
                    callback(OperationResult<ExchangeResponse>.Success(exchangeResponse));
                });
        }

        #endregion

        #region leaderboard

        /// <summary>
        /// Fetches one leaderboard with Action "l", sending category and mode as their enum names.
        /// It uses the root chosen at login, which may be the ship-order leaderboard.
        /// </summary>
        public static void LeaderboardList(LeaderboardCategory category, LeaderboardMode mode,
                                           Action<OperationResult<LeaderboardResponse>> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (GameDataManager.MyPlayerData == null)
            {
                callback(OperationResult<LeaderboardResponse>.Failed(10001, null));
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "l"},
                                {"Category", category.ToString()},
                                {"Mode", mode.ToString()}
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}&rand={3}", _leaderboardRootUrl, "leaderboard", WWW.EscapeURL(param), DateTime.UtcNow.Ticks),
                (error, data, httpStatusCode) =>
                {
                    if (error != null)
                    {
                        callback(OperationResult<LeaderboardResponse>.Failed(400, error));
                        return;
                    }
                    var json = Encoding.UTF8.GetString(data, 0, data.Length);
                    var response = JsonConvert.DeserializeObject<ApiResponse>(json);
                    if (response.ErrorCode != 1)
                    {
                        callback(OperationResult<LeaderboardResponse>.Failed(response.ErrorCode, null));
                        return;
                    }
                    var jsonData = response.Data.Decrypt();
                    var exchangeResponse = JsonConvert.DeserializeObject<LeaderboardResponse>(jsonData);
                    callback(OperationResult<LeaderboardResponse>.Success(exchangeResponse));
                });
        }

        /// <summary>
        /// Reports a score with Action "u", together with the player's display profile and country.
        /// Returns without sending when no player is logged in. The Level sent comes from
        /// MyGameData rather than MyPlayerData. No response handler is passed, so the outcome is
        /// not observed here.
        /// </summary>
        public static void LeaderboardUpdate(LeaderboardCategory category, long score, long timestamp)
        {
            if (GameDataManager.MyPlayerData == null)
            {
                return;
            }

            var lData = new Dictionary<string, string>
                            {
                                {"Platform", UUNI.Utilities.PackageManager.GetPlatform()},
                                {"AppVersion", Application.version},
                                {"Channel", "Official"},
                                {"PlayerId", GameDataManager.MyPlayerData.Guid},
                                {"Action", "u"},
                                {"Category", category.ToString()},
                                {"Score", score.ToString()},
                                {"TS", timestamp.ToString()},
                                {"Name", GameDataManager.MyPlayerData.Name},
                                {"Level", GameDataManager.MyGameData.Level.ToString()},
                                {"Country", CountryCodeHelper.GetIsoCountry()},
                                {"SocialPlatform", GameDataManager.MyPlayerData.SocialPlatform.ToString()},
                                {"SocialId", GameDataManager.MyPlayerData.SocialId},
                                {"Avatar", GameDataManager.MyPlayerData.Avatar.ToString()},
                                {"CustomAvatar", GameDataManager.MyPlayerData.CustomAvatar},
                            };
            var param = JsonConvert.SerializeObject(lData).Encrypt();

            Http.Get(
                string.Format("{0}/{1}?p={2}&rand={3}", _leaderboardRootUrl, "leaderboard", WWW.EscapeURL(param), DateTime.UtcNow.Ticks), null);
        }

        #endregion

        /// <summary>
        /// Disconnects the stall client and then the chat client, skipping any that were never set
        /// up.
        /// </summary>
        public static void Disconnect()
        {
            if (_stallClient != null)
            {
                _stallClient.Disconnect();
            }
            if (_chatClient != null)
            {
                _chatClient.Disconnect();
            }
        }

        /// <summary>
        /// Builds the 20-character map-data header: structureVersion left-padded with '=' to 4
        /// characters, and version to 16. Example: (3, 42) gives "===3" + "==============42".
        /// DownloadMapData detects the header by its leading '=', so structureVersion must stay at
        /// three digits or fewer.
        /// </summary>
        public static string PaddingVersion(int structureVersion, int version)
        {
            // 生成方式 ("Structure.Version").PaddingCount('=', 4).Extend('=', 16);
            return structureVersion.ToString().PadLeft(4, '=') + version.ToString().PadLeft(16, '=');
        }

        /// <summary>
        /// Reverses PaddingVersion by removing every '=' from each slice and parsing the digits. A
        /// slice that isn't a number leaves its output at 0, since the TryParse result isn't
        /// checked. versionString must hold at least 20 characters or Substring throws.
        /// </summary>
        public static void ParseVersion(string versionString, out int structureVersion, out int version)
        {
            int.TryParse(versionString.Substring(0, 4).Replace("=", string.Empty), out structureVersion);
            int.TryParse(versionString.Substring(4, 16).Replace("=", string.Empty), out version);
        }
    }
}
