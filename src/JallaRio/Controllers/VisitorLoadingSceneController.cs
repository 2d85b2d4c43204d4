/*
 * Shows the loading screen for visiting another player's map and navigates to PlayScene when
 * loading is done. Activation starts the progress bar and rotating tips, then requests the visited
 * player's map data and, when needed, the asset download. Each source adds 0.35 to a 0.3 start, so
 * both together make 1.0. Three flags gate navigation (bar completed, game data ready, assets
 * ready), and the NavigateToPlayScene coroutine polls them. Visiting one's own id skips the
 * download and returns home. A cancel button appears after three seconds if data is still pending,
 * and failures offer only a way back home.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JallaRio.Components;
using JallaRio.Framework.Controller;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using Language;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;
using Random = UnityEngine.Random;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Manager;
using JallaRio.AssetFrameWork;


namespace JallaRio.Controllers
{
    public class VisitorLoadingSceneController : BaseSceneController
    {

        public Text LoadingTips;
        public ProgressBar LoadingProgress;

        public Sprite ProgressBarBackground;
        public Sprite ProgressBarBar;
        private string _vid;
        public HorizontalLayoutGroup Content;
        public Text DownloadProgressText;
        public Text DownloadProgressTextNum;

        public Button btnCancel;

        /// <summary>
        /// Running bar target: 0.3 at request time, then +0.35 from each of the game data and asset
        /// completions.
        /// </summary>
        private float _progress;
        private bool _gamedataReady=false;
        private bool _unloadCache = false;
        private bool _assetsReady=false;
        private bool _progressCompleted = false;

        private List<int> _availableTips;
        private bool _cancel;

        #region Unity Events


        /// <summary>
        /// The flags are reset here because the controller can be activated again after a previous
        /// visit.
        /// </summary>
        protected override void OnActivated()
        {
            Content.gameObject.SetActive(false);            
            _progressCompleted = false;
            _cancel = false;
            _gamedataReady = false;
            _assetsReady = false;

            LoadingProgress.Setup(ProgressBarBackground, ProgressBarBar, ProgressBar.ProgressBarStyle.LeftToRight, 0);
            LoadingProgress.Completed += LoadingProgress_Completed;
            _availableTips = new List<int>();
            // Fills the pool with tip keys Tips_0 through Tips_60, which RandomTips draws from
            // without repetition.
            for (int i = 0; i < 61; i++)
            {
                _availableTips.Add(i);
            }

            StartCoroutine(RandomTips());


            _unloadCache = false;
            _vid = GetParam("VisitID", default(string));

            if (!string.IsNullOrEmpty(_vid))
            {
                Debugger.Debug("[VisitorScene.Start()] _vid = {0}",
                    GameDataManager.GameData.DataId);

                if (_vid == GameDataManager.MyPlayerData.Guid)
                {
                    LoadingProgress.ProgressTo(1, 0.5f);
                    StartCoroutine(BackToHome());
                    Content.gameObject.SetActive(false);
                }
                else
                {
                    _progress = 0.3f;
                    LoadingProgress.ProgressTo(_progress, 0.5f);
                    StartCoroutine(NavigateToPlayScene());

                    Gateway.DownloadMapData(
                        (or, data) =>
                        {
                            // Any ErrorCode other than 1 is treated as failure, and the retry
                            // box's only action is cancelling back home.
                            if (or.ErrorCode != 1)
                            {
                                ShowRetryAfterLoginFailed(or.Error);
                                return;
                            }

                            GameDataManager.GameMode = GameMode.Visit;
                            // Resolves to the friend-list entry for the visited id, or null when
                            // there is no controller instance or the friend list is empty.
                            var fd=FriendsUiController.Instance!=null&& FriendsUiController.Instance.FriendDatas!=null&&FriendsUiController.Instance.FriendDatas.Count>0?FriendsUiController.Instance.FriendDatas.FirstOrDefault(f => f.Guid==_vid):null;
                            if (fd != null)
                            {
                                if (string.IsNullOrEmpty(data.NickName))
                                {
                                    data.NickName = GetParam("VisitName", fd.Name);
                                }
                                // The cached friend entry is refreshed and sent through
                                // UpdateFriends only when one of the four shown fields differs
                                // from the downloaded data.
                                if (data.NickName != fd.Name || data.Level != fd.Level || data.Avatar != fd.Avatar || data.CustomAvatar!=fd.CustomAvatar)
                                {
                                    fd.Name = data.NickName;
                                    fd.Level = data.Level;
                                    fd.Avatar = data.Avatar;
                                    fd.CustomAvatar = data.CustomAvatar;
                                    Gateway.UpdateFriends(new List<FriendData> { fd });
                                }
                            }
                            GameDataManager.SetGameData(GameDataManager.FilterGameData(data));
                            _progress += 0.35f;
                            LoadingProgress.ProgressTo(_progress, 0.2f);
                            _gamedataReady = true;
                        }, _vid
                        );
                }
            }

            btnCancel.gameObject.gameObject.SetActive(false);
            StartCoroutine(ShowCancel());

            // When there is nothing to download, the asset share of the progress is credited at
            // once and the asset flag is set.
            if (SingletonMono<AssetsDownloader>.Instance.BoostLagDownload())
            {
                SingletonMono<AssetsDownloader>.Instance.OnDownLoadFinish += OnDownLoadFinish;
                SingletonMono<AssetsDownloader>.Instance.OnFaild += ShowRetryAfterLoginFailed;
                SingletonMono<AssetsDownloader>.Instance.ProgressChanged += OnProgressChanged;
            }
            else
            {
                _progress += 0.35f;
                LoadingProgress.ProgressTo(_progress, 0.2f);
                _assetsReady = true;
            }

            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            // Mirrors the three subscriptions made in OnActivated. Removing a handler that was
            // never added leaves a C# event unchanged.
            SingletonMono<AssetsDownloader>.Instance.OnDownLoadFinish -= OnDownLoadFinish;
            SingletonMono<AssetsDownloader>.Instance.OnFaild -= ShowRetryAfterLoginFailed;
            SingletonMono<AssetsDownloader>.Instance.ProgressChanged -= OnProgressChanged;
            base.OnDeactivated();
        }

        void OnDownLoadFinish(bool reloadMenfest)
        {
            _assetsReady = true;
            _progress += 0.35f;
            LoadingProgress.ProgressTo(_progress, 0.2f);
        }

        void OnProgressChanged(int p, int total)
        {
            // The download panel stays hidden until the first progress report arrives.
            if (!Content.gameObject.activeSelf)
            {
                Content.gameObject.SetActive(true);
            }
            DownloadProgressTextNum.text = String.Format("{0}/{1}", p, total);
            if (p < total)
            {
                DownloadProgressText.GetComponent<LanguageText>().SetText("UI",
                                                            "DownloadProgress",
                                                            "Download Assets:");
                //强制立刻刷新字符串
                Content.enabled = false;
                DownloadProgressTextNum.gameObject.SetActive(true);
                Content.enabled = true;
            }
            if (p == total)
            {
                DownloadProgressText.GetComponent<LanguageText>().SetText("UI",
                                                            "DownloadComplete",
                                                            "Download Complete!");
                // Same layout-group toggle as in the branch above, applied after the completion
                // label changes.
                Content.enabled = false;
                DownloadProgressTextNum.gameObject.SetActive(true);
                Content.enabled = true;
            }
        }

#endregion

        /// <summary>
        /// Home path: waits only for the bar. Setting _gamedataReady keeps the delayed ShowCancel
        /// from showing the cancel button on this path.
        /// </summary>
        IEnumerator BackToHome()
        {
            while (!_progressCompleted)
            {
                yield return null;
            }
            btnCancel.gameObject.gameObject.SetActive(true);
            GameDataManager.GameMode = GameMode.Normal;
            _gamedataReady = true;
            yield return new WaitForEndOfFrame();
            MapChestManager.Instance.IsPauseBack = true;
            MapChestManager.Instance.RefreshChest();
            NavigateTo("PlayScene", new Dictionary<string, object>
            {
                {"Navigate", true}
            });
        }

        IEnumerator NavigateToPlayScene()
        {
            while (!_progressCompleted || !_gamedataReady || !_assetsReady)
            {
                yield return new WaitForEndOfFrame();
            }
            btnCancel.gameObject.SetActive(false);
            yield return new WaitForEndOfFrame();
            // Cancelling has already navigated home, so this check stops a second navigation.
            if (!_cancel)
            {
                NavigateTo("PlayScene", new Dictionary<string, object>
            {
                {"VisitName", GetParam("VisitName", "Player")},
                {"Navigate", true}
            });
            }
        }

        private void LoadingProgress_Completed()
        {
            Game.Loaded = true;
            // Polled by both BackToHome and NavigateToPlayScene.
            _progressCompleted = true;
        }

        IEnumerator ShowCancel()
        {
            yield return new WaitForSeconds(3);
            btnCancel.gameObject.SetActive(!_gamedataReady);
        }

        /// <summary>
        /// Each run shows one random unused tip, removes it, and then starts a fresh copy of itself
        /// five seconds later. The chain stops once the pool is empty. Random.Range with integers
        /// excludes the upper bound.
        /// </summary>
        IEnumerator RandomTips()
        {
            if (_availableTips.Count <= 0)
                yield break;
            var index = Random.Range(0, _availableTips.Count);
            LoadingTips.GetComponent<LanguageText>().SetText("Tips", "Tips_" + _availableTips[index], string.Empty);
            _availableTips.RemoveAt(index);
            yield return new WaitForSeconds(5);
            StartCoroutine(RandomTips());
        }

        public void OnBtnCancelClick()
        {
            _cancel = true;
            GameDataManager.GameMode = GameMode.Normal;
            NavigateTo("PlayScene", new Dictionary<string, object>
            {
                {"VisitName", GameDataManager.MyPlayerData.Guid},
                {"Navigate", true}
            });
        }

        /// <summary>
        /// Handles both a failed map download and the asset downloader's OnFaild event.
        /// </summary>
        void ShowRetryAfterLoginFailed(Exception error)
        {
            MessageBox.Show(LanguageService.GetFromFile("UI", "DownloadFriendsMapFailed", "Download Friends Map Data Failed"),
                new MessageBox.MessageBoxOption
                {
                    Title = LanguageService.GetFromFile("UI", "OK", "OK"),
                    Action = () => OnBtnCancelClick()
                });
            Debugger.Error(error);
        }

    }
}
