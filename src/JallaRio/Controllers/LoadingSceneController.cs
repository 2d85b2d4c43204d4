/*
 * Drives the loading screen from login to the play scene, running a chain of asynchronous server
 * steps while asset downloads run alongside. Login leads to HandleLoggedIn, which stores the
 * response and starts both the log upload and the asset download. The finished upload triggers
 * LoadConfig, whose data load reports to OnDataIdChanged; that fetches map data, and the map
 * handler routes to the chat server and then the stall server before NavigateToPlayScene. Each
 * step moves the progress bar to a fixed mark (0.2, 0.4, 0.5, 0.7, 0.8, 0.9), and any server
 * failure ends in a retry dialog that restarts the game. Navigation waits on
 * _assetBundleDownloadFinish, and scene-load progress then fills the bar from 0.9 to 1 before
 * activation is released.
 */
using BarnStory.Protobuf;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using JallaRio.ServiceClient.ChatService;
using ProtoCoder.Protodata;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Config;
using JallaRio.AssetFrameWork;
using JallaRio.Components;
using JallaRio.Framework;
using JallaRio.Framework.Controller;
using JallaRio.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using Language;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;
using AssetBundle = JallaRio.AssetFrameWork.AssetBundle;
using Debugger = UUNI.Utilities.Debugger;
using PackageManager = UUNI.Utilities.PackageManager;

namespace JallaRio.Controllers
{
    public class LoadingSceneController : BaseSceneController
    {
        /// <summary>
        /// Seconds between tip changes, and also the delay before the waiting message may appear.
        /// </summary>
        private const float LongTimeWaiting = 5f;

        /// <summary>
        /// Number of tip entries, read from the keys Tips_0 through Tips_60.
        /// </summary>
        public const int TipsQuantity = 61;

        /// <summary>
        /// Keeps the ellipsis loop in DelayLongTimeWaitingTips running; the first download progress
        /// event clears it.
        /// </summary>
        private bool _longTimeWaiting = true;
        /// <summary>
        /// Gate polled by NavigateToPlayScene and set only by OnDownLoadFinish, so navigation waits
        /// for assets even when every server step is done.
        /// </summary>
        private bool _assetBundleDownloadFinish = false;

        public GameObject GlobalGameObject;
        public MessageBox MessageBoxGo;
        public Text LoadingTips;

        public Text LongTimeWaitingTips;
        public Text LongTimeWaitingEllipsis;

        public Text DownloadProgressText;
        public Text DownloadProgressTextNum;
        public Text VersionText;
        public HorizontalLayoutGroup Content;
        public ProgressBar LoadingProgress;
        public Sprite ProgressBarBackground;
        public Sprite ProgressBarBar;
        public AudioSource AudioSource;

        /// <summary>
        /// Set once the server demands an update, so the update dialog is shown again each time the
        /// app resumes.
        /// </summary>
        private bool _forceUpdate;
        /// <summary>
        /// Config version from the login response, kept until the log upload finishes and
        /// LoadConfig runs.
        /// </summary>
        private int _configVersionOnServer;
        /// <summary>
        /// Scene activation callback from the scene loader, held until the progress bar raises
        /// Completed.
        /// </summary>
        private Action<bool> _allowActivation = null;

        /// <summary>
        /// Pool of tip indices not yet shown; RandomTips removes each one it uses.
        /// </summary>
        private List<int> _availableTips;

        protected override void Start()
        {
            VersionText.text = string.Format("Version: {0}", Application.version);
            base.Start();
        }

        private void OnApplicationPause(bool pause)
        {
            // Resuming while a forced update is pending reopens the dialog, so it reappears after
            // the player comes back without updating.
            if (!pause && _forceUpdate)
                ShowForceUpdateMessage();
        }
        protected override void OnActivated()
        {
            // Cleared on every activation so a true value left from an earlier run cannot let
            // navigation skip the asset wait.
            _assetBundleDownloadFinish = false;
            Debugger.Debug("DeviceID = {0}", PackageManager.GetDeviceId());

            UnityThreadHelper.EnsureHelper();

            // The message box is created once under a fixed name and kept across scene loads, so a
            // later activation finds it and does not make a second one.
            if (GameObject.Find("[MessageBox]") == null)
            {
                var messageBox = Instantiate(MessageBoxGo);
                messageBox.name = "[MessageBox]";
                DontDestroyOnLoad(messageBox);
            }
            LoadingProgress.Setup(ProgressBarBackground, ProgressBarBar, ProgressBar.ProgressBarStyle.LeftToRight);
            // Completed releases the stored scene activation once the bar reaches its target; see
            // LoadingProgress_Completed.
            LoadingProgress.Completed += LoadingProgress_Completed;

            // Fills the pool with 0..60 so each tip is shown at most once per activation.
            _availableTips = new List<int>();
            for (int i = 0; i < TipsQuantity; i++)
            {
                _availableTips.Add(i);
            }
            LoadingTips.gameObject.SetActive(true);
            StartCoroutine(RandomTips());

            // Download and waiting texts start hidden; the first progress event or the delayed
            // waiting coroutine decides which one becomes visible.
            LongTimeWaitingTips.gameObject.SetActive(false);
            LongTimeWaitingEllipsis.gameObject.SetActive(false);
            DownloadProgressTextNum.gameObject.SetActive(false);
            Content.gameObject.SetActive(false);
            StartCoroutine(DelayLongTimeWaitingTips());

            // The downloader is a shared instance, so these handlers are removed again in
            // OnDeactivated.
            AssetsDownloader.Instance.OnDownLoadFinish += OnDownLoadFinish;
            AssetsDownloader.Instance.OnFaild += ShowRetryAfterLoginFailed;
            AssetsDownloader.Instance.ProgressChanged += OnProgressChanged;

            // Download preparation is skipped for primary resources, where OnDownLoadFinish only
            // sets the gate.
            if (Game.Current.ResourcesFile != Game.ResourcesFiles.Primary) 
                AssetsDownloader.Instance.PrepareDownload();

            // The login chain starts after the download events are hooked, so progress from the
            // download that HandleLoggedIn starts later reaches this screen.
            BarnStoryLogin();
            base.OnActivated();    
        }

        private IEnumerator FbLogin()
        {
            // Waits one frame, then polls every frame until the Facebook SDK reports it is
            // initialized before trying the login.
            yield return null;
            while (!Facebook.Unity.FB.IsInitialized)
                yield return null;
            Debugger.Debug("LoadingSceneController.FbLogin()");
            FacebookController.Instance.FacebookLogin(delegate(bool secc)
            {
                Debugger.Debug("LoadingSceneController FbLoginCallback secc={0}", secc);
                // Success continues with the log upload; failure starts the whole coroutine again,
                // repeating until a login succeeds.
                if (secc)
                    UploadLog();
                else
                    StartCoroutine(FbLogin());
            });
        }

        private void BarnStoryLogin()
        {
            // Release builds log in at once; development builds wait for the warning dialog's OK
            // and pass development = true to the gateway.
            if (Game.DevelopmentBuild == false)
                Login();
            else
                MessageBox.Show("This is development version, please do checklist before publish.",
                    new MessageBox.MessageBoxOption { Action = () => Login(true), Title = "OK" }, null);
        }

        /// <summary>
        /// Handles file-count progress from the asset downloader; for example p = 3 and total = 20
        /// shows "3/20" with the downloading label, and p = 20 switches to the completion label.
        /// </summary>
        void OnProgressChanged(int p, int total)
        {
            // The first progress event replaces the waiting message with the download counter and
            // ends the ellipsis loop.
            if (LongTimeWaitingTips.gameObject.activeSelf)
            {
                _longTimeWaiting = false;
                LongTimeWaitingTips.gameObject.SetActive(false);
                LongTimeWaitingEllipsis.gameObject.SetActive(false);
            }
            if (Content.gameObject.activeSelf == false) 
                Content.gameObject.SetActive(true);
            DownloadProgressTextNum.text = string.Format("{0}/{1}", p, total);
            if (p < total)
            {
                DownloadProgressText.GetComponent<LanguageText>()
                    .SetText("UI", "DownloadProgress", "Download Assets:");
                // Disabling and re-enabling the layout group around showing the counter marks its
                // layout for a rebuild, so the newly shown text is placed in the row.
                Content.enabled = false;
                DownloadProgressTextNum.gameObject.SetActive(true);
                Content.enabled = true;
            }

            // A p greater than total matches neither branch and only updates the counter text.
            if (p == total)
            {
                DownloadProgressText.GetComponent<LanguageText>()
                    .SetText("UI", "DownloadComplete", "Download Complete!");
                Content.enabled = false;
                DownloadProgressTextNum.gameObject.SetActive(true);
                Content.enabled = true;
            }
        }

        protected override void OnDeactivated()
        {
            // Detaches from the shared downloader so its events no longer reach this controller
            // after it leaves.
            AssetsDownloader.Instance.OnDownLoadFinish -= OnDownLoadFinish;
            AssetsDownloader.Instance.OnFaild -= ShowRetryAfterLoginFailed;
            AssetsDownloader.Instance.ProgressChanged -= OnProgressChanged;
            base.OnDeactivated();
        }

        public void Login(bool development = false)
        {
            Debugger.Debug("Start login...");
            // First milestone: the bar animates to 0.2 over two seconds.
            LoadingProgress.ProgressTo(0.2f, 2f);

            // A stored social id selects a Facebook login, and an empty or missing value falls
            // back to a guest login; both results go through the same success and failure
            // handling.
            var fbId = PlayerPrefs.GetString("socialId");
            Debugger.Debug("socialId = " + fbId);

            if (!string.IsNullOrEmpty(fbId))
                Gateway.LoginAsSocial(fbId, SocialPlatform.Facebook, @or =>
                {
                    if (@or.ErrorCode != (int)OperationErrors.Success)
                    {
                        HandleLoginFailed(@or);
                        return;
                    }
                    HandleLoggedIn(@or.State);
                }, development);
            else
            {
                Debugger.Debug("Guest");
                Gateway.LoginAsGuest(@or =>
                {
                    if (@or.ErrorCode != (int)OperationErrors.Success)
                    {
                        HandleLoginFailed(@or);
                        return;
                    }
                    HandleLoggedIn(@or.State);
                }, development);
            }

        }

        private void HandleLoggedIn(LoginResponse response)
        {
            GameDataManager.AllowSandbox = response.AllowSandbox;
            // A forced update stops the chain here: no player data is stored and no further step
            // is started.
            if (response.ForceUpdate)
            {
                _forceUpdate = true;
                ShowForceUpdateMessage();
                return;
            }

            // A destroyed Unity object compares equal to null, so a response that arrives after
            // the scene is gone does nothing more.
            if (LoadingProgress == null)
                return;

            GameDataManager.MyPlayerData = response.PlayerData;
            GameDataManager.DataId = response.PlayerData.Guid;
            GameDataManager.LoginServerTime = response.ServerTime;
            GameDataManager.LoginServerTimeSync = true;
            GameDataManager.NoticeData = response.Notice;
            GameDataManager.Promotions = response.Promotions;
            GameDataManager.SignEvents = response.SignEvents;
            // Must be stored before UploadLog, because the upload's completion calls LoadConfig
            // with this value.
            _configVersionOnServer = response.ConfigVersion;
            UploadLog();
            // The asset download runs in parallel with the server steps that follow UploadLog.
            LoadAsset(response.PlayerData.Level);
            AppsFlyerController.SetUserId(response.PlayerData.ShortId);
        }

        private void LoadAsset(int level)
        {
            Debugger.Debug("GameDataManager.MyPlayerData.NeedHelp.ToString()" + GameDataManager.MyPlayerData.NeedHelp);

            // Only remote assets need downloading; otherwise the finish handler runs at once with
            // a manifest reload.
            if (Game.Current.ResourcesFile != Game.ResourcesFiles.RemoteAsset)
            {
                OnDownLoadFinish(true);
                return;
            }

            // Requests content up to the highest of 10, the saved game level, the login level plus
            // 5 and the stored level plus 1; for example login level 3, saved level 8 and stored
            // level 12 give max(10, 8, 8, 13) = 13.
            if (GameDataManager.GameData != null)
                AssetsDownloader.Instance.StartRequiredDownload(Mathf.Max(10,
                    GameDataManager.GameData.Level, level + 5, PlayerPrefs.GetInt("Level") + 1));
            else
                AssetsDownloader.Instance.StartRequiredDownload(Mathf.Max(10, level + 5));
        }

        /// <summary>
        /// Static so OnApplicationPause can call it too; the dialog's single button calls RateUs.
        /// </summary>
        private static void ShowForceUpdateMessage()
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "ForceUpdate",
                "亲爱的农场主，您需要更新才能继续游戏。"), new MessageBox.MessageBoxOption
                {
                    Title = LanguageService.GetFromFile("UI", "Update", "Update"),
                    Action = () =>
                    {
                        PackageManager.RateUs("<APP_STORE_ID>");
                    }
                });
        }

        private void HandleLoginFailed(OperationResult<LoginResponse> or)
        {
            // A ReLogin code means the account is barred from login: OK opens a support message
            // and then quits the app. Any other code shows the retry dialog with the returned
            // exception, or with one built from the translated error code when none was given.
            if (or.ErrorCode == (int)OperationErrors.ReLogin)
            {
                MessageBox.Show(
                    LanguageService.GetFromFile("UI", "DisabledForLogin",
                        "Disabled for login, please contact us for support."), new MessageBox.MessageBoxOption
                        {
                            Title = LanguageService.GetFromFile("UI", "OK", "OK"),
                            Action = () =>
                            {
                                // The format puts argument 3 first, so the subject starts with
                                // "[VIP]" for VIP players, followed by the short id, the platform
                                // and the app version.
                                PackageManager.ContactUs(GameDataManager.Email, string.Format("{3}Barn Story Disabled Complaint - {0}-{1}-{2}",
                           or.State.PlayerData.ShortId,
                           PackageManager.GetPlatform(),Application.version, 
                           GameDataManager.Vip ? "[VIP]" : string.Empty), String.Empty);
                                Application.Quit();
                            }
                        });
            }
            else
                ShowRetryAfterLoginFailed(or.Error ?? new Exception(ServerError.Translate(or.ErrorCode)));
        }

        /// <summary>
        /// Only a completed upload, with progress approximately equal to 1, moves the chain on to
        /// LoadConfig; intermediate values are ignored.
        /// </summary>
        void LogUploadProgress(float progress)
        {
            if (progress.ApproximateEquals(1))
            {
                Debugger.Debug("Upload log completed");
                LoadConfig(_configVersionOnServer);
            }
        }

        void UploadLog()
        {
            Debugger.Debug("Start upload log");
            LogManager.StartUpload(LogUploadProgress);
            // Second milestone: 0.4 over three seconds while the upload runs.
            LoadingProgress.ProgressTo(0.4f, 3f);
        }

        private void LoadConfig(int configVersionOnServer)
        {
            // Development builds without remote assets read the Config text asset from Resources
            // and skip both the version check and the download.
            if (Game.Current.DevelopmentBuild && Game.Current.ResourcesFile != Game.ResourcesFiles.RemoteAsset)
            {
                TextAsset ta = Resources.Load<TextAsset>("Config");
                ConfigModel.LoadConfig(ta.text);

                GameDataManager.LoadData(OnDataIdChanged);
            }
            else
            {
                // The cache file is named by Cryptography.Md5 of "Config" inside the persistent
                // data folder; its content is a 10-character version header followed by the config
                // text.
                var md5 = Cryptography.Md5("Config");
                var path = System.IO.Path.Combine(Application.persistentDataPath, md5);
                var version = 0;
                string oldConfig = String.Empty;

                if (System.IO.File.Exists(path))
                {
                    var content = System.IO.File.ReadAllText(path);

                    // The header is the version left-padded with '='; for example "========37"
                    // loses its '=' characters and parses as 37, and everything after character 10
                    // is the cached config. A file of 10 characters or fewer, or an unparsable
                    // header, leaves version 0 and oldConfig empty.
                    if (content.Length > 10 && int.TryParse(content.Substring(0, 10).Replace("=", string.Empty), out version))
                    {
                        oldConfig = content.Substring(10);
                    }
                }

                // A cached copy at least as new as the server version is used if it loads;
                // otherwise the config is downloaded.
                if (version >= configVersionOnServer && ConfigModel.LoadConfig(oldConfig))
                {
                    GameDataManager.LoadData(OnDataIdChanged);
                    return;
                }
                Gateway.DownloadConfig((or, content) =>
                {
                    if (or.ErrorCode != (int)OperationErrors.Success)
                    {
                        ShowRetryAfterLoginFailed(or.Error ?? new Exception(ServerError.Translate(or.ErrorCode)));
                        return;
                    }
                    // A downloaded config that loads is written back with its header, so version
                    // 37 becomes "========37" followed by the content. If it fails to load, the
                    // cached copy is tried, and only when both fail does the retry dialog appear.
                    if (ConfigModel.LoadConfig(content))
                    {
                        System.IO.File.WriteAllText(path, configVersionOnServer.ToString().PadLeft(10, '=') + content);
                        GameDataManager.LoadData(OnDataIdChanged);
                        return;
                    }
                    else if (ConfigModel.LoadConfig(oldConfig))
                    {
                        GameDataManager.LoadData(OnDataIdChanged);
                        return;
                    }
                    ShowRetryAfterLoginFailed(new Exception("No config available"));
                });
            }
        }

        /// <summary>
        /// Continuation of GameDataManager.LoadData: change tells whether the data id differs from
        /// before, and oldid is the previous id.
        /// </summary>
        void OnDataIdChanged(bool change, string oldid)
        {
            if (change)
            {
                Gateway.AutoRecovery(oldid, (or) =>
                {
                    string myDeviceId;
                    try
                    {
                        // The stored device id is kept encrypted; if decryption throws, the
                        // platform device id is used instead.
                        myDeviceId = Cryptography.Decrypt(PlayerPrefs.GetString("DeviceId"));
                    }
                    catch (Exception)
                    {
                        myDeviceId = PackageManager.GetDeviceId();
                    }

                    // When the server reports a non-empty device id that differs from this one,
                    // that id is stored encrypted and login runs again from the start. Any other
                    // result, errors included, continues to the map data download.
                    if (or.Error == null && or.ErrorCode == (int)OperationErrors.Success && !string.IsNullOrEmpty(or.State.DeviceId) && or.State.DeviceId != myDeviceId)
                    {
                        UUNI.Utilities.Debugger.Debug("OnDataIdChanged = {0}", or.State.DeviceId);
                        PlayerPrefs.SetString("DeviceId", Cryptography.Encrypt(or.State.DeviceId));
                        PlayerPrefs.Save();

                        Login(Game.DevelopmentBuild);
                    }
                    else
                    {
                        if (LoadingProgress == null)
                        {
                            return;
                        }
                        DownloadMapData();
                        LoadingProgress.ProgressTo(0.5f, 1f);
                    }
                });
            }
            else
            {
                if (LoadingProgress == null)
                {
                    return;
                }
                DownloadMapData();
                LoadingProgress.ProgressTo(0.5f, 1f);
            }
        }

        void RouteToChatServer()
        {
            Debugger.Debug("Route to chat server");
            // Continues only on success; a destroyed controller stops the chain without showing
            // anything.
            Gateway.RouteToServer("chatserver", @or =>
            {
                if (@or.ErrorCode != (int)OperationErrors.Success)
                {
                    ShowRetryAfterLoginFailed(@or.Error ?? new Exception(ServerError.Translate(@or.ErrorCode)));
                    return;
                }

                if (LoadingProgress == null)
                    return;

                // The chat client object is created once by name and survives scene loads, so a
                // repeated run of the chain reuses the existing one.
                if (GameObject.Find("[ChatClient]") == null)
                {
                    var go = new GameObject("[ChatClient]");
                    var chatClient = go.AddComponent<ChatClient>();
                    DontDestroyOnLoad(go);
                    Gateway.SetupChatClient(chatClient, @or.State.Host, @or.State.Port);
                }
                LoadingProgress.ProgressTo(0.8f, 1f);
                RouteToStallServer();
            });
        }

        void RouteToStallServer()
        {
            Debugger.Debug("Route to stall server");
            Gateway.RouteToServer("stallserver", @or =>
            {
                if (@or.ErrorCode != (int)OperationErrors.Success)
                {
                    ShowRetryAfterLoginFailed(@or.Error ?? new Exception(ServerError.Translate(@or.ErrorCode)));
                    return;
                }

                // Same single persistent instance rule as the chat client.
                if (GameObject.Find("[StallClient]") == null)
                {
                    var go = new GameObject("[StallClient]");
                    var stallClient = go.AddComponent<StallClient>();
                    DontDestroyOnLoad(go);
                    Gateway.SetupStallClient(stallClient, @or.State.Host, @or.State.Port);
                }
                LoadingProgress.ProgressTo(0.9f, 1f);

                Debugger.Debug("All network job ware done!");
                // Last server step; the navigation coroutine still waits for the asset gate.
                StartCoroutine(NavigateToPlayScene());
            });
        }

        /// <summary>
        /// Called by the downloader event and directly by LoadAsset. For non-primary resources it
        /// preloads the play scene and opens the gate in the callback, whatever the success flag.
        /// </summary>
        private void OnDownLoadFinish(bool reloadMenfest)
        {
            UUNI.Utilities.Debugger.Debug("OnDownLoadFinish");
            if (Game.Current.ResourcesFile == Game.ResourcesFiles.Primary)
            {
                _assetBundleDownloadFinish = true;
                return;
            }
            if (reloadMenfest)
            {
                AssetManager.Instance.LoadManifest();
            }

            PreLoadScene("PlayScene", (secc) =>
                {
                    _assetBundleDownloadFinish = true;
                });
        }

        

        public void DownloadMapData()
        {
            // The current game data is filtered and set again before the server copy is requested.
            GameDataManager.SetGameData(GameDataManager.FilterGameData(GameDataManager.GameData));
            Gateway.DownloadMapData((or, data) =>
            {
                // Marked as downloaded even when the request failed.
                GameDataManager.DownloadedGameDataFromServer = true;
                if (or.ErrorCode != (int)OperationErrors.Success)
                {
                    HandleDownloadMapDataFailed(or.ErrorCode,or.Error);
                    return;
                }
                HandleMapDataDownloaded(data);
            });
        }

        /// <summary>
        /// Merges the server copy into local game data, then advances the chain; a null data skips
        /// the merge.
        /// </summary>
        private void HandleMapDataDownloaded(GameData data = null)
        {
            Debugger.Debug("Map data has been downloaded");
            if (CheatingExists())
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "Cheating", "You are considered have cheating behavior, please contact us for clarification."), new MessageBox.MessageBoxOption
                {
                    Title = LanguageService.GetFromFile("UI", "OK", "OK"),
                    Action = () =>
                    {
                        PackageManager.ContactUs(GameDataManager.Email, string.Format("{3}Barn Story Cheating Complaint - {0}-{1}-{2}",
                            GameDataManager.MyPlayerData.ShortId,
                            PackageManager.GetPlatform(),Application.version, GameDataManager.Vip ? "[VIP]" : string.Empty), String.Empty);
                        Application.Quit();
                    }
                });
            }
            else
            {
                if (data != null)
                {
                    // For Facebook players, a resetData flag of 1 is reset to 0 and the server
                    // copy is not applied this time. With the flag absent or not 1, the server
                    // copy replaces local data unless both share a data id and the local version
                    // is higher; for example local 12 against server 10 keeps local.
                    if (GameDataManager.MyPlayerData.SocialPlatform == SocialPlatform.Facebook)
                    {
                        if (PlayerPrefs.HasKey("resetData"))
                        {
                            if (PlayerPrefs.GetInt("resetData") == 1)
                            {
                                PlayerPrefs.SetInt("resetData", 0);
                                PlayerPrefs.Save();
                            }
                            else
                            {
                                if (GameDataManager.GameData != null)
                                {
                                    if (data.DataId == GameDataManager.GameData.DataId &&
                                        GameDataManager.GameData.Version > data.Version)
                                    {
                                        //Do not load data from meta when server data's version is lower.
                                    }
                                    else
                                    {
                                        GameDataManager.SetGameData(GameDataManager.FilterGameData(data));
                                        GameDataManager.SaveData(false, null, true);
                                    }
                                }
                                else
                                {
                                    GameDataManager.SetGameData(GameDataManager.FilterGameData(data));
                                    GameDataManager.SaveData(false, null, true);
                                }
                            }
                        }
                        else
                        {
                            if (GameDataManager.GameData != null)
                            {
                                if (data.DataId == GameDataManager.GameData.DataId &&
                                    GameDataManager.GameData.Version > data.Version)
                                {
                                    //Do not load data from meta when server data's version is lower.
                                }
                                else
                                {
                                    GameDataManager.SetGameData(GameDataManager.FilterGameData(data));
                                    GameDataManager.SaveData(false, null, true);
                                }
                            }
                            else
                            {
                                GameDataManager.SetGameData(GameDataManager.FilterGameData(data));
                                GameDataManager.SaveData(false, null, true);
                            }
                        }
                    }
                    else
                    {
                        // For other players, local data is kept when its version is higher and its
                        // Facebook token is not "0"; otherwise the server copy replaces it and is
                        // saved.
                        if (GameDataManager.GameData != null && GameDataManager.GameData.Version > data.Version &&
                            (GameDataManager.GameData.FacebookToken == null || !GameDataManager.GameData.FacebookToken.Equals("0")))
                        {
                            //Do not load data from meta when server data's version is lower.
                            if (GameDataManager.MyPlayerData.DeviceId == "00000000000000000000000000000000")
                            {
                                GameDataManager.SetGameData(GameDataManager.FilterGameData(data));
                                GameDataManager.SaveData(false, null, true);
                            }
                        }
                        else
                        {
                            GameDataManager.SetGameData(GameDataManager.FilterGameData(data));
                            GameDataManager.SaveData(false, null, true);
                        }
                    }
                }

                // Whichever data wins, its level is stored for the next LoadAsset, storage use is
                // recalculated and the launch count goes up.
                if (GameDataManager.GameData != null)
                {
                    PlayerPrefs.SetInt("Level", GameDataManager.GameData.Level);
                    GameDataManager.ReCalcStorageUsed();
                    ++GameDataManager.GameData.LaunchCount;
                }

                if (LoadingProgress == null)
                {
                    return;
                }

                LoadingProgress.ProgressTo(0.7f, 1f);
                RouteToChatServer();
            }
        }

        private void HandleDownloadMapDataFailed(int errorCode, Exception error)
        {
            Debugger.Debug("Download map data failed by {0}", ServerError.Translate(errorCode));
            ShowRetryAfterLoginFailed(error ?? new Exception(ServerError.Translate(errorCode)));
        }

        static bool CheatingExists()
        {
            return false;
        }

        /// <summary>
        /// Primary resources navigate at once; otherwise the coroutine checks the gate at the end
        /// of every frame.
        /// </summary>
        IEnumerator NavigateToPlayScene()
        {
            if (Game.Current.ResourcesFile == Game.ResourcesFiles.Primary)
            {
                GameDataManager.GameMode = GameMode.Normal;
                NavigateTo("PlayScene", new Dictionary<string, object>() {{"Navigate", true}});
                yield break;
            }
            while (_assetBundleDownloadFinish == false)
            {
                yield return new WaitForEndOfFrame();
            }
            GameDataManager.GameMode = GameMode.Normal;
            NavigateTo("PlayScene", new Dictionary<string, object>() {{"Navigate", true}});
        }

        /// <summary>
        /// Runs when the bar raises Completed. The scene activation is released only if
        /// OnProgressChanged has already stored it, and Game.Loaded is set either way.
        /// </summary>
        private void LoadingProgress_Completed()
        {
            if (_allowActivation != null)
            {
                _allowActivation(true);
            }

            _allowActivation = null;
            Game.Loaded = true;
        }

        /// <summary>
        /// Scene-load progress fills the last tenth of the bar; for example progress 0.5 targets
        /// 0.95. When loading is done, the bar animates to 1 and the activation callback waits for
        /// Completed.
        /// </summary>
        public override void OnProgressChanged(string sceneName, bool isDone, float progress, Action<bool> allowActivation)
        {
            if (isDone)
            {
                LoadingProgress.ProgressTo(1, 0.5f);
                _allowActivation = allowActivation;
            }
            else
            {
                LoadingProgress.ProgressTo(0.9f + 0.1f * progress, 0.2f);
            }
        }

        /// <summary>
        /// Shows a random unused tip, removes it from the pool and starts itself again after
        /// LongTimeWaiting seconds; it stops once all 61 tips have been shown.
        /// </summary>
        private IEnumerator RandomTips()
        {
            if (_availableTips.Count == 0)
            {
                yield break;
            }

            var n = UnityEngine.Random.Range(0, _availableTips.Count);

            LoadingTips.text = LanguageService.GetFromFile("Tips", "Tips_" + _availableTips[n], string.Empty);

            _availableTips.RemoveAt(n);

            yield return new WaitForSeconds(LongTimeWaiting);

            StartCoroutine(RandomTips());
        }

        private IEnumerator DelayLongTimeWaitingTips()
        {
            yield return new WaitForSeconds(LongTimeWaiting);
            if (LongTimeWaitingTips == null)
            {
                yield break; //means it's not necessary to run the coroutine (because LongTimeWaitingTips has been destroyed)
            }

            // The waiting message appears only if the download counter has not been shown within
            // the delay.
            if (Content.gameObject.activeInHierarchy == false)
            {
                LongTimeWaitingTips.gameObject.SetActive(true);
                LongTimeWaitingEllipsis.gameObject.SetActive(true);
            }

            var n = 0;
            while (_longTimeWaiting)
            {
                // n cycles through 1, 2, 3, 0, giving one to three dots and then none, changing
                // every 0.8 seconds.
                n = ++n % 4;

                var ellipsis = new string('.', n);

                // Guards against the text being destroyed while the loop is still running.
                if (LongTimeWaitingTips != null)
                {
                    LongTimeWaitingTips.text = LanguageService.GetFromFile("UI", "LongTimeWaitingTips", "We are cleaning farm, please waiting");
                    LongTimeWaitingEllipsis.text = ellipsis;
                }

                yield return new WaitForSeconds(0.8f);
            }
        }

        /// <summary>
        /// Used for every failure in the chain and for downloader failures; Retry restarts the
        /// whole game through Game.Restart, and the error is logged.
        /// </summary>
        private void ShowRetryAfterLoginFailed(Exception error)
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "ConnectionFailed", "Connection failed"),
                new MessageBox.MessageBoxOption {Title = LanguageService.GetFromFile("UI", "Retry", "Retry"), Action = Game.Restart}, null);
            Debugger.Error(error);
        }
    }
}
