/*
 * Runs the main farm scene, both for the player's own farm and for visits to another farm. Awake
 * sets up shared root objects and stores the static instance, which most static helpers here reach
 * through. Start finds child objects and wires buttons and GameDataManager events. Each activation
 * switches between owner and visitor UI, reloads buildings and starts a one-second loop that
 * refreshes the order boards. The static helpers lay out placement tiles and colour them from
 * GameDataManager.Mapdata. They also drive music, DOTween slides of UI buttons, the stall flag and
 * the video-ad entry.
 */
using UnityEngine.UI;
using System.Linq;

namespace JallaRio.Controllers
{
    using Assets.Farm.Scripts;
    using Assets.Farm.Scripts.Config;
    using Assets.Farm.Scripts.Controller;
    using Assets.Farm.Scripts.Data;
    using Assets.Farm.Scripts.Effects;
    using Assets.Farm.Scripts.Helper;
    using DG.Tweening;
    using JallaRio.AssetFrameWork;
    using JallaRio.Components;
    using JallaRio.Framework;
    using JallaRio.Framework.Controller;
    using Notice = Assets.Farm.Scripts.Notice;
    using JallaRio.Framework.Manager;
    using JallaRio.Manager;
    using System.Collections;
    using System.Collections.Generic;
    using JallaRio.ServiceClient;
    using JallaRio.ServiceClient.Models;
    using UnityEngine;
    using UUNI.Utilities;
    using Language;
    using Array = System.Array;
    using Random = System.Random;
    using System;

    public class PlaySceneController : BaseSceneController
    {
        /// <summary>
        /// Assigned only in Awake, and only outside visitor mode. Some static helpers below check
        /// it for null and others dereference it directly, so those need Awake to have run on an
        /// owner scene first.
        /// </summary>
        private static PlaySceneController _instance;
        public GameObject TileCamera;
        public Canvas PlaySceneUi;

        public TopUIEffects TopUiEffects;
        public Color AuthorColor = Color.green;
        public Color MessageColor = Color.white;
        public AudioSource BackgroundAudioSource;
        public Transform[] Orders;
        public GameObject AchievementTip;
        /// <summary>
        /// Map bounds in tile units: 125 by 125 from the origin. A placement passes only when its
        /// anchor tile and its anchor plus footprint size both fall inside this rect.
        /// </summary>
        private static Rect _mapRect = new Rect(0, 0, 125, 125);
        /// <summary>
        /// Pool of tile renderers reused across ShowTile calls and indexed row-major as j + i *
        /// width. Entries are only ever added, never removed. Hidden tiles are deactivated rather
        /// than destroyed.
        /// </summary>
        private List<MeshRenderer> _tileList;
        private Transform _tileParent;
        private GameObject _fps;
        private Transform _fireBalloon;
        private Transform _stallSellFlag;  
        public static Action RefreshPlaySceneUi;
        private Animation _videoPlayableAnimation;
        private Button _btnVideoEntry;
        /// <summary>
        /// Filled in Start. ShowTile and RefreshTile use index 0 for a free cell and index 1 for an
        /// occupied one, so the order of the two entries matters.
        /// </summary>
        public static Material[] TileMaterials;

        private Transform _terrainHigh;
        private Transform _terrainLow;
        private Transform _staticWater;
        private Transform _dynamicWaterWithDetails;
        private Camera _dynamicWaterWithDetailsCamera;
        private Transform _wharfs;
        private Transform _ships;
        private Button _editBtn;
        private Button _chatSwitchBtn;
        private Button _storeSwitchBtn;
        private Button _friendSwitchBtn;
        private ChatLine _singleChatLine;
        public Camera MainCamera;
        [HideInInspector]
        public static bool ShowTiles = false;

        public static PlaySceneController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// When a caller sets this to true, the next RefreshTile rebuilds the tile grid through
        /// ShowTile and then clears the flag.
        /// </summary>
        public static bool ChangeRotation
        {
            get;
            set;
        }

        /// <summary>
        /// In visitor mode this returns before creating the shared objects, setting _instance or
        /// calling base.Awake. Otherwise it makes sure the "[Global]" and "[IAPManager]" objects
        /// exist and survive scene loads.
        /// </summary>
        protected override void Awake()
        {
            if (GameDataManager.VisitorMode)
            {
                return;
            }

            // Looked up by exact name. A later load of this scene finds the object kept by
            // DontDestroyOnLoad and does not make a second copy.
            if (GameObject.Find("[Global]") == null)
            {
                var global = Instantiate(Resources.Load<GameObject>("Prefabs/Global"));
                global.name = "[Global]";
                DontDestroyOnLoad(global);
            }
            if (GameObject.Find("[IAPManager]") == null)
            {
                var iap = Instantiate(Resources.Load<GameObject>("Prefabs/IAPManager"));
                iap.name = "[IAPManager]";
                DontDestroyOnLoad(iap);
            }

            AnalyticsManager.Initialize();
            
            // Set before base.Awake runs, so any code that base.Awake reaches already sees the
            // instance.
            _instance = this;
            base.Awake();
        }

        /// <summary>
        /// The video-ad button, and an Animation on it with at least one clip, must exist or Start
        /// throws. The chat, friend, store and edit buttons and the chat line are optional and
        /// null-checked. Event subscriptions happen only outside visitor mode. Tile materials are
        /// loaded and DelayStart is started before base.Start runs last.
        /// </summary>
        protected override void Start()
        {
           _fireBalloon = transform.FindChild("StaticBuildings/FireBalloonBox");

            var v = transform.FindChild("PlaySceneUi/ButtonContent/btn_videoAd");
            if(v == null)
            {
                throw new Exception("Can't find video entry button");
            }

            this._btnVideoEntry = v.GetComponent<Button>();
            if(this._btnVideoEntry == null)
            {
                throw new Exception("Can't find video entry button");
            }
            this._videoPlayableAnimation = v.GetComponent<Animation>();
            if(this._videoPlayableAnimation == null || this._videoPlayableAnimation.GetClipCount() == 0)
            {
                throw new Exception("Can't find playable animation on video entry button");
            }

            this._btnVideoEntry.onClick.AddListener(() =>
            {
                this.Popup("VideoScene");
            });

            // The water and terrain objects must be found before WaterStateUpdate runs just below,
            // because it switches between them.
            _terrainHigh = transform.FindChild("TerrainHigh");
            _terrainLow = transform.FindChild("TerrainLow");
            _staticWater = transform.FindChild("StaticWater");
            _dynamicWaterWithDetails = transform.FindChild("DynamicWaterWithDetails");
            _dynamicWaterWithDetailsCamera = transform.FindChild<Camera>("WorldCamera/DynamicWateWithDetailsCamera");
            _wharfs = transform.FindChild("StaticBuildings/Wharfs");
            _ships = transform.FindChild("StaticBuildings/Ships");
            WaterStateUpdate();

            _editBtn = transform.FindChild<Button>("PlaySceneUi/BtnEdit");
            _chatSwitchBtn = transform.FindChild<Button>("PlaySceneUi/ChatSwitch");
            _storeSwitchBtn = transform.FindChild<Button>("PlaySceneUi/BtnStore");
            _friendSwitchBtn = transform.FindChild<Button>("PlaySceneUi/BtnFriends");
            _singleChatLine = transform.FindChild<ChatLine>("PlaySceneUi/SingleChatLine/SingleLine");
            if (_singleChatLine != null)
            {
                _singleChatLine.Setup(null, 36, MessageColor, AuthorColor, true);
                // Puts the chat line's parent at y = -30, the hidden position
                // ToggleSingleLine(false) uses. The x value is taken from the chat line itself.
                _singleChatLine.transform.parent.rectTransform().anchoredPosition = new Vector2(_singleChatLine.rectTransform().anchoredPosition.x, -30);
            }
            if (_chatSwitchBtn != null)
            {
                // Clears listeners added at runtime before adding this one, so a second run of
                // Start does not register the handler twice. The same pattern is used for the
                // friend, store and edit buttons.
                _chatSwitchBtn.onClick.RemoveAllListeners();
                _chatSwitchBtn.onClick.AddListener(OnChatSwitchClick);
                // The chat toggle button is shown only when the player's ChatEnable flag is set.
                _chatSwitchBtn.gameObject.SetActive(GameDataManager.MyGameData.ChatEnable);
            }
            if (_friendSwitchBtn != null)
            {
                _friendSwitchBtn.onClick.RemoveAllListeners();
                _friendSwitchBtn.onClick.AddListener(OnFriendSwitchClick);
            }
            if (_storeSwitchBtn != null)
            {
                _storeSwitchBtn.onClick.RemoveAllListeners();
                _storeSwitchBtn.onClick.AddListener(OnBtnStoreClick);
            }
            if (_editBtn != null)
            {
                _editBtn.onClick.RemoveAllListeners();
                _editBtn.onClick.AddListener(OnBtnEditClick);
            }

            // Applies the saved music setting now. The same method is also hooked to the settings
            // toggle further down.
            ToggleGameMusic();
           
            // Overrides any inspector value with the camera under the root named "PlayScene". The
            // canvas then renders through it, and Update keeps it active.
            this.MainCamera = GameObject.Find("PlayScene").transform.FindChild("MainCamera").GetComponent<Camera>();
            this.PlaySceneUi.worldCamera = this.MainCamera;
            _fps = PlaySceneUi.transform.FindChild("FPS").gameObject;
            // The FPS counter is visible only in development builds.
            _fps.SetActive(Game.DevelopmentBuild);
            _fireBalloon.gameObject.SetActive(true);
            // Fills the order boards once now, so they show before the one-second refresh loop
            // that OnActivated starts.
            SyncOrderState();

            // Parent objects for buildings, barriers and blocks are reused if any object in the
            // scene already has that name. Otherwise they are created as first children of this
            // controller.
            GameObject go = GameObject.Find("BuildingParent");
            if (go == null)
            {
                go = new GameObject("BuildingParent");
                go.transform.SetParent(transform);
                go.transform.SetAsFirstSibling();
            }
            GameObject barrierParent = GameObject.Find("BarrierParent");
            if (barrierParent == null)
            {
                barrierParent = new GameObject("BarrierParent");
                barrierParent.transform.SetParent(transform);
                barrierParent.transform.SetAsFirstSibling();
            }
            GameObject terrainBuildRoadBlockParent = GameObject.Find("BlockParent");
            if (terrainBuildRoadBlockParent == null)
            {
                terrainBuildRoadBlockParent = new GameObject("BlockParent");
                terrainBuildRoadBlockParent.transform.SetParent(transform);
                terrainBuildRoadBlockParent.transform.SetAsFirstSibling();
            }

            // May be null if the child is missing; SyncStallState checks for that before using it.
            _stallSellFlag = transform.FindChild("lubiantan/wuping");

            // The visitor branch is empty, so only the owner scene subscribes to data, music and
            // achievement events. OnDestroy unsubscribes without condition, and removing a handler
            // that was never added does nothing in C#.
            if (GameDataManager.VisitorMode)
            {
            
            }
            else
            {
            
                GameDataManager.LevelChanged += LevelUp;
                GameDataManager.InventoryChanged += InventoryChanged;
                GameDataManager.ExpChanged += ExpChanged;
                GameDataManager.MoneyChanged += MoneyChanged;
                GameDataManager.DiamondChanged += DiamondChanged;

                SettingsSceneController.BgMusicToggle += ToggleGameMusic;


                AchievementManager.Achieve += Achieve;

                LoginTrack();

                // With remote asset bundles, the lag download starts 3 seconds after Start through
                // Delay.
                if (Game.ResourcesFile == JallaRio.Framework.Game.ResourcesFiles.RemoteAsset)
                {
                   this.Delay(() => { SingletonMono<AssetsDownloader>.Instance.StartLagDownload(); }, 3f);
                }
            }
            // Order matters: entry 0 is the free-cell material and entry 1 the occupied-cell
            // material.
            TileMaterials = new Material[]{
                    PrefabManager.AbInstantiate<Material>("dynamaterials", "AvailableTile",  "Materials/AvailableTile"),
                    PrefabManager.AbInstantiate<Material>("dynamaterials", "NotAvailableTile",  "Materials/NotAvailableTile")};
            ShowTiles = true;
            StartCoroutine(DelayStart());

            base.Start();
        }

        /// <summary>
        /// Every frame, if the main camera is not active in the hierarchy, its own GameObject is
        /// switched back on.
        /// </summary>
        void Update()
        {

            if(!MainCamera.gameObject.activeInHierarchy)
            {
                this.MainCamera.gameObject.SetActive(true);
            }

        }
        /// <summary>
        /// When the app resumes (pause is false) and the player has rated, CheckRateReward may show
        /// the one-time diamond reward.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (!pause && GameDataManager.MyGameData.IsRateUs)
            {
                this.CheckRateReward();
            }
        }

        /// <summary>
        /// ChatSceneController.Toggle returns whether the chat panel is now shown. The button
        /// slides to x = 585 when it opens and back to 33 when it closes, over 0.3 s.
        /// OnChatSceneCollapsed uses the same closed position of 33.
        /// </summary>
        public void OnChatSwitchClick()
        {
            var displayed = ChatSceneController.Toggle();
            if (displayed)
            {
                if (_chatSwitchBtn != null)
                {
                    _chatSwitchBtn.rectTransform().DOAnchorPosX(585, 0.3f);
                }
            }
            else
            {
                if (_chatSwitchBtn != null)
                {
                    _chatSwitchBtn.rectTransform().DOAnchorPosX(33, 0.3f);
                }
            }
        }

        /// <summary>
        /// The friend button slides to x = -500 when the friends panel opens. On closing it returns
        /// to -80 over 0.5 s, while the other callers take 0.3 s.
        /// </summary>
        private void OnFriendSwitchClick()
        {
            var displayed = FriendsUiController.Toggle();
            if (displayed)
            {
                if (_friendSwitchBtn != null)
                {
                    _friendSwitchBtn.rectTransform().DOAnchorPosX(-500f, 0.3f);
                }
            }
            else
            {
                if (_friendSwitchBtn != null)
                {
                    _friendSwitchBtn.rectTransform().DOAnchorPosX(-80, 0.5f);
                }
            }
        }

        /// <summary>
        /// Returns true only when it showed the dialog. The diamonds and IsRateReward are set
        /// inside the dialog's button action. Until that action runs, the same check passes again
        /// on the next resume or DelayStart.
        /// </summary>
        private bool CheckRateReward()
        {
            if(!GameDataManager.VisitorMode && GameDataManager.MyGameData.IsRateUs && !GameDataManager.MyGameData.IsRateReward)
            {
                MessageBox.Show(
                        LanguageService.GetFromFile("UI", "RateReward", "Thanks,You got {0} Diamond",
                            ConfigModel.OtherConfig.RateReward),
                        new MessageBox.MessageBoxOption()
                        {
                            Title = LanguageService.GetFromFile("UI", "Yes", "Yes"),
                            Action = ()=>{
                                GameDataManager.Income(CurrencyType.Diamond, ConfigModel.OtherConfig.RateReward, IncomeReason.Rate);
                                GameDataManager.MyGameData.IsRateReward = true;
                            }
                        });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Subscribed only while the scene is active. When an ad is playable, the player is the
        /// owner and today's count is below the cap, the button is shown and its animation plays.
        /// Any other case hides the button and stops the animation, apart from the cap case below.
        /// </summary>
        private void AdManager_OnVideoAdPlayable(bool playable)
        {
            if (playable && !GameDataManager.VisitorMode)
            {

                // At the daily cap this returns without hiding the button, which stays as
                // RefreshVideoAdState last left it.
                if (GameDataManager.MyGameData.VideoViewCountToday >= ConfigModel.VideoAdsMaxViewCount)
                {
                    return;
                }
                if(!this._videoPlayableAnimation.isPlaying)
                {
                    this._videoPlayableAnimation.Play();
                }
                this._btnVideoEntry.gameObject.SetActive(true);
                this._videoPlayableAnimation.enabled = true;
                return;
            }

            if (this._videoPlayableAnimation.isPlaying)
            {
                this._videoPlayableAnimation.Stop();
            }
            this._btnVideoEntry.gameObject.SetActive(false);
            this._videoPlayableAnimation.enabled = false;
        }

        /// <summary>
        /// Runs only for the owner, one step per frame. The popup flag lets at most one of these
        /// show: the rate prompt, the rate reward, the name change or the notice. The debug scene
        /// popup in development builds is not counted.
        /// </summary>
        private IEnumerator DelayStart()
        {
            var popup = false;
           
            if (!GameDataManager.VisitorMode)
            {
               
                yield return null;
                yield return null;

                if (Game.DevelopmentBuild)
                {
                    Popup("DebugScene");
                }
                yield return null;

                // The Facebook token check runs only when a socialId is stored in PlayerPrefs.
                if (!string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
                {
                    FacebookController.Instance.CheckFacebookToken();
                }
                yield return null;

                // The first login records the server time. Later logins show RateUs once more than
                // 48 hours have passed, the player has not rated and PopupRateTime is still
                // MinValue. Example: first login at 10:00, next login two days later at 11:00 is
                // 49 hours, so RateUs pops.
                if (GameDataManager.GameData.FirstLoginTime == default(DateTime))
                {
                    GameDataManager.GameData.FirstLoginTime = GameDataManager.LoginServerTime;
                }
                else
                {
                   
                    if ((GameDataManager.LoginServerTime - GameDataManager.GameData.FirstLoginTime) >
                        TimeSpan.FromHours(48) && !GameDataManager.MyGameData.IsRateUs &&
                        GameDataManager.MyGameData.PopupRateTime == DateTime.MinValue)
                    {
                        popup = true;
                        Popup("RateUs");
                    }
                    else
                    {
                        popup = CheckRateReward();
                    }
                }

                yield return null;
            
                // The name is only checked for profanity when no rate dialog was shown in this
                // run.
                if (!popup && Global.ProfanityCheck(GameDataManager.MyPlayerData.Name))
                {
                    popup = true;
                    Popup("ChangeNameTipScene", new Dictionary<string, object>
                    {
                        { "State", "Profanity" }
                    });
                }

                yield return null;

                if (!popup)
                {
                    ShowNotice();
                }
            }
        }

        /// <summary>
        /// Started at the end of each Reset. It loads the tile map and buildings, waits a frame,
        /// pops the friend and chat scenes, then runs the toll breakdown. AccumAllCharm receives
        /// true for the owner and false for a visitor.
        /// </summary>
        private IEnumerator DelayOnFocus()
        {
            GameDataManager.LoadTilesMap();
            BuildingManager.Initialize();
            yield return null;
            Popup("FriendScene");
            Popup("ChatScene");
            yield return null;
            BuildingManager.TollBreakdown();
            
            ValuesManager.AccumAllCharm(!GameDataManager.VisitorMode);
        }

        /// <summary>
        /// Unity also calls a method with this name in the editor when the component is added or
        /// reset. At runtime it resets the world camera and clears buildings. It then fills either
        /// the visitor UI or the owner UI before starting DelayOnFocus.
        /// </summary>
        private void Reset()
        {
            
            if (TouchController.Init != null)
            {
                TouchController.Init.ResetWorldCamera();
            }

            BuildingManager.ClearUp();

            if (GameDataManager.VisitorMode)
            {
                Transform visitTransform = PlaySceneUi.transform.FindChild("VisitUi");
                visitTransform.gameObject.SetActive(true);
                PlaySceneUi.transform.FindChild("OwnerUi").gameObject.SetActive(false);

                visitTransform.Find("Top/Level_bg/text_level").GetComponent<Text>().text = GameDataManager.GameData.Level.ToString();
                
                var avatar = visitTransform.FindChild<Image>("Top/AvatarGroup/Avatar");
                if (avatar != null)
                {
                    avatar.sprite = Global.GetAvatar(GameDataManager.GameData.Avatar);
                }

                PlaySceneUi.transform.FindChild("VisitUi/Top/FriendButton").GetComponent<AddOrRemoveFriendBtnController>().SetGuid(GameDataManager.GameData.DataId);
                PlaySceneUi.transform.FindChild("VisitUi/FollowUi").gameObject.SetActive(true);
                // Read before OnActivated calls ClearParam. If "VisitName" is missing, "Player" is
                // shown, and the same name is stored in the RecommendManager entry.
                string visitName = GetParam("VisitName", "Player");
                PlaySceneUi.transform.Find("VisitUi/Top/Name").GetComponent<Text>().text = visitName;
                RecommendManager.Add(new RecommendData
                {
                    Guid = GameDataManager.GameData.DataId,
                    Name = visitName,
                    Level = GameDataManager.GameData.Level,
                    Avatar = GameDataManager.GameData.Avatar,
                    CustomAvatar = GameDataManager.GameData.CustomAvatar
                });

            }
            else
            {
                PlaySceneUi.transform.FindChild("VisitUi/FollowUi").gameObject.SetActive(false);
                PlaySceneUi.transform.FindChild("VisitUi").gameObject.SetActive(false);
                PlaySceneUi.transform.FindChild("OwnerUi").gameObject.SetActive(true);

                var t = PlaySceneUi.transform.FindChild("OwnerUi/CollectionUI");
                // Destroy is deferred to the end of the frame. The children stay in place during
                // this loop, so indexing up to childCount stays valid.
                for (var i = 0; i < t.childCount; i++)
                {
                    var child = t.GetChild(i);
                    if (child.name.Contains("HelperInfo"))
                    {
                        Destroy(child.gameObject);
                    }
                }

            }
            StartCoroutine(DelayOnFocus());
    }

        /// <summary>
        /// The order is needed: Reset reads scene params before ClearParam drops them. The video-ad
        /// handler is added here and removed in OnDeactivated, so only one copy stays subscribed.
        /// Visitor mode hides the treasure, roulette, edit and store buttons.
        /// </summary>
        protected override void OnActivated()
        {
            ToggleGameMusic();
            RefreshVideoAdState();
            AdManager.OnVideoAdPlayable += AdManager_OnVideoAdPlayable;

            Reset();
            ClearParam();

            if (GameDataManager.VisitorMode)
            {
                PlaySceneUi.transform.Find("ButtonContent/TreasureCollector").gameObject.SetActive(false);
                PlaySceneUi.transform.FindChild("ButtonContent/btn_roulette").gameObject.SetActive(false);
                _editBtn.gameObject.SetActive(false);
                _storeSwitchBtn.gameObject.SetActive(false);

                AnalyticsManager.SceneEvent(true, "VisitorPlayScene");
            }
            else
            {
                PlaySceneUi.transform.Find("ButtonContent/TreasureCollector").gameObject.SetActive(true);
                PlaySceneUi.transform.FindChild("ButtonContent/btn_roulette").gameObject.SetActive(true);
                _editBtn.gameObject.SetActive(true);
                _storeSwitchBtn.gameObject.SetActive(true);

                AnalyticsManager.SceneEvent(false, "VisitorPlayScene");
            }
            SyncStallState();
            TopUiEffects.Trigger();
            // Each activation starts another copy of this endless loop. Unity stops coroutines
            // only when this GameObject is deactivated or the component destroyed.
            StartCoroutine(UpdateOrderState());
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            AdManager.OnVideoAdPlayable -= AdManager_OnVideoAdPlayable;
            base.OnDeactivated();
        }

        /// <summary>
        /// Coming from the stall scene with an entered stall, the flag shows only when that stall
        /// has items. Otherwise the flag is hidden at once and shown later if the server's
        /// PlayerStatus reply reports HasSelling. The callback reads _instance when the reply
        /// arrives.
        /// </summary>
        public static void SyncStallState(bool fromStallScene = false)
        {
            if (_instance != null && _instance._stallSellFlag!=null)
            {
                if (fromStallScene && StallManager.EnteredStall != null)
                {
                    _instance._stallSellFlag.gameObject.SetActive(StallManager.EnteredStall.Items.Count > 0);
                    Debugger.Debug("SyncStallState by EnteredStall");
                }
                else
                {
                    _instance._stallSellFlag.gameObject.SetActive(false);
                    Gateway.PlayerStatus(GameDataManager.GameData.DataId, res =>
                    {
                        _instance._stallSellFlag.gameObject.SetActive(res.HasSelling);
                        Debugger.Debug("SyncStallState by HasSellingItems");
                    });
                }
            }
        }

        /// <summary>
        /// The gift box opens only when a sign event exists, and the model is passed to it as
        /// "SignEventData".
        /// </summary>
        public void OnSignPointsClick()
        {
            var model = GameDataManager.GetSignEvent();
            if (model != null)
            {
                JallaRio.Framework.Game.Current.SceneManager.Popup("GiftBoxScene", new Dictionary<string, object>
                {
                    {"SignEventData",model}
                });
            }
        }

        /// <summary>
        /// NoticePopup limits the automatic popup to once per session. EveryLaunch always pops.
        /// OnlyOnce pops only if the notice Id is not in NoticeMarkRead. NotPopup just shows the
        /// notice button and leaves the flag unset. Read marks are pruned afterwards in every case.
        /// </summary>
        private bool ShowNotice()
        {
            if (!GameDataManager.NoticePopup && GameDataManager.NoticeData != null &&
                !string.IsNullOrEmpty(GameDataManager.NoticeData.Id))
            {
                switch (GameDataManager.NoticeData.AutoPopUp)
                {
                    case Notice.AutoPopUp.EveryLaunch:
                        GameDataManager.NoticePopup = true;
                        Popup("NoticeScene");
                        break;
                    case Notice.AutoPopUp.OnlyOnce:
                        GameDataManager.NoticePopup = true;
                        if (!GameDataManager.GameData.NoticeMarkRead.ContainsKey(GameDataManager.NoticeData.Id))
                        {
                            Popup("NoticeScene");
                        }
                        break;
                    case Notice.AutoPopUp.NotPopup:
                        transform.Find("PlaySceneUi/ButtonContent/btn_notice").gameObject.SetActive(true);
                        break;
                }
            }
            // TimeSpan.Days counts whole days. A mark 31 days old is removed, while one 30 days
            // and 23 hours old is kept.
            var removeList = GameDataManager.GameData.NoticeMarkRead.Where(nmr => (GameDataManager.LoginServerTime - nmr.Value).Days > 30).Select(nmr=>nmr.Key).ToList();
            
            // Keys are collected into a list first because removing from a dictionary while
            // enumerating it throws.
            for (var i = 0; i < removeList.Count; i++)
            {
                GameDataManager.GameData.NoticeMarkRead.Remove(removeList[i]);
            }
            return GameDataManager.NoticePopup;
        }

        private void LoginTrack()
        {
            // The day key is year * 1000 + day of year, so day 36 of year Y becomes Y*1000 + 36.
            var dayNum = GameDataManager.LoginServerTime.Year * 1000 + GameDataManager.LoginServerTime.DayOfYear;
            if (!GameDataManager.GameData.DailyGameTime.ContainsKey(dayNum))
            {
                // Keys within 7 days are kept. Across a new year the difference jumps by 1000
                // minus the days in the year, so 635 to 642 covers gaps of 0 to 7 days. Example:
                // today is day 2 of Y+1 (…002) and a key is day 360 of Y (…360); the difference is
                // 642, so it is kept. Day 359 gives 643 and is removed.
                var removeList = GameDataManager.GameData.DailyGameTime.Keys.Where(p => dayNum - p > 642 || (dayNum - p > 7 && dayNum - p <= 634)).ToList();
                for (var i = 0; i < removeList.Count; i++)
                {
                    GameDataManager.GameData.DailyGameTime.Remove(removeList[i]);
                }
                // The sign-in is tracked and today's entry added at 0 only on the first login of a
                // day.
                TrackingManager.Init.DailySignIn();
                GameDataManager.GameData.DailyGameTime.Add(dayNum, 0);
            }
        }

        /// <summary>
        /// Reuses or creates the "MoveTiles" parent and attaches it at the selected object's local
        /// origin. It then places one tile per footprint cell, 4 units apart and centred. Pool
        /// entries beyond width * height are not touched here; HideTile deactivates every entry.
        /// </summary>
        public static void ShowTile(Transform parent, Point tileSize, int rotationY)
        {
            _instance.TileCamera.SetActive(true);
            var height = tileSize.y;
            var width = tileSize.x;
            if (_instance._tileParent == null)
            {
                _instance._tileParent = new GameObject().transform;
                _instance._tileParent.gameObject.name = "MoveTiles";
            }

            _instance._tileParent.SetParent(parent, false);
            _instance._tileParent.gameObject.SetActive(true);
            _instance._tileParent.localPosition = Vector3.zero;
            if (_instance._tileList == null)
            {
                _instance._tileList = new List<MeshRenderer>();
            }
           
            // A non-square footprint swaps width and height when rotationY % 180 is below 5, that
            // is near 0 or 180. It then lays row i along x and column j along -z. A square
            // footprint puts j on x and i on z.
            if (height != width)
            {
                if (rotationY%180 < 5)
                {
                    var t = height;
                    height = width;
                    width = t;
                }

                for (var i = 0; i < height; i++)
                {
                    for (var j = 0; j < width; j++)
                    {
                        // The pool grows only when this index is past its end; otherwise the
                        // existing tile is reactivated.
                        if (_instance._tileList.Count <= j + i * width)
                        {
                            var tile = PrefabManager.AbInstantiate<GameObject>("Prefabs/Tile", "Tile", "Prefabs/Tile");
                            tile.transform.SetParent(_instance._tileParent, false);
                            _instance._tileList.Add(tile.GetComponent<MeshRenderer>());
                        }
                        else
                        {
                            _instance._tileList[j + i * width].gameObject.SetActive(true);
                        }
                        _instance._tileList[j + i * width].material = TileMaterials[0];
                        // Example: tileSize (3,2) at rotation 0 swaps to height 3 and width 2. The
                        // x positions are 4i - 4, giving -4, 0 and 4. The z positions are -(4j -
                        // 2), giving 2 and -2.
                        _instance._tileList[j + i * width].transform.localPosition = new Vector3(4 * i - (height - 1) * 4 * 0.5f, 0, -(4 * j - (width - 1) * 4 * 0.5f));
                    }
                }
            }
            else
            {
                for (var i = 0; i < height; i++)
                {
                    for (var j = 0; j < width; j++)
                    {
                        if (_instance._tileList.Count <= j + i * width)
                        {
                            var tile = PrefabManager.AbInstantiate<GameObject>("Prefabs/Tile", "Tile", "Prefabs/Tile");
                            tile.transform.SetParent(_instance._tileParent, false);
                            _instance._tileList.Add(tile.GetComponent<MeshRenderer>());
                        }
                        else
                        {
                            _instance._tileList[j + i * width].gameObject.SetActive(true);
                        }
                        _instance._tileList[j + i * width].material = TileMaterials[0];
                        _instance._tileList[j + i * width].transform.localPosition = new Vector3(4 * j - (width - 1) * 4 * 0.5f, 0, 4 * i - (height - 1) * 4 * 0.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Needs ShowTile to have run first. It moves the tile parent back under this controller's
        /// root, then deactivates the parent and each active tile.
        /// </summary>
        public static void HideTile()
        {
            _instance.TileCamera.SetActive(false);
            _instance._tileParent.SetParent(_instance.transform.root, false);
           
            _instance._tileParent.gameObject.SetActive(false);

            for (var i = 0; i < _instance._tileList.Count; i++)
            {
                if (_instance._tileList[i].gameObject.activeSelf)
                {
                    _instance._tileList[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid through ShowTile when the pool or parent is missing, the parent is not
        /// the selected object, or ChangeRotation is set. It then checks each footprint cell
        /// against Mapdata and colours the tiles. The result is false if the anchor or far corner
        /// is off the map, or if any cell is occupied.
        /// </summary>
        public static bool RefreshTile(Transform selected, Vector2 tilePos, Point tileSize, int rotationY)
        {
            if (_instance._tileList == null || _instance._tileParent == null || _instance._tileParent.parent == null || (_instance._tileParent != null && _instance._tileParent.parent != null && _instance._tileParent.parent != selected || ChangeRotation))
            {
                ShowTile(selected, tileSize, rotationY);
            }
            ChangeRotation = false;
            var available = true;
           
            var width = tileSize.x;
            var height = tileSize.y;
            // The swap here applies when rotationY % 180 is above 5, the opposite test from
            // ShowTile.
            if (width != height && rotationY % 180 > 5)
            {
                width = tileSize.y;
                height = tileSize.x;
            }
            if (_mapRect.Contains(tilePos))
            {
                // Near 90 or 270 the size goes through ToVector2Anti, otherwise through ToVector2,
                // before it is added to the anchor for the far-corner test.
                if (_mapRect.Contains(rotationY %180 > 5?tileSize.ToVector2Anti() + tilePos : tileSize.ToVector2() + tilePos ))
                {
                    for (var i = 0; i < height; i++)
                    {
                        for (var j = 0; j < width; j++)
                        {
                            var index = j + i * width;
                            // Mapdata is indexed [row y, column x], and -1 marks a free cell.
                            if (GameDataManager.Mapdata[(int)tilePos.y + i, (int)tilePos.x + j] == -1)
                            {
                                _instance._tileList[index].material = TileMaterials[0];

                                // Runs only while the guide state is not GuideOver. For the three
                                // name suffixes checked, a free cell near the guide model's
                                // matching child returns true at once and sets CanBuildingHere.
                                // That early return skips the rest of the cells and the final
                                // rotation.
                                if (_instance._tileList != null && index < _instance._tileList.Count && GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
                                {
                                    Transform transform = null;
                                    if (selected.name.EndsWith("Tool_1|"))
                                    {
                                        transform = GuideController.GetInstance().GuideGreenModel.transform.FindChild("di");
                                        for (int k = 0; k < transform.childCount; k++)
                                        {
                                            // The squared distance is compared with
                                            // Vector3.one.sqrMagnitude, which is 3, so the marker
                                            // must be within about 1.73 units of the selected
                                            // object's local position.
                                            if ((transform.GetChild(k).transform.localPosition - selected.localPosition).sqrMagnitude <= Vector3.one.sqrMagnitude)
                                            {
                                                available = true;
                                                GuideController.CanBuildingHere = true;
                                                return true;
                                            }
                                        }
                                    }
                                    else if (selected.name.EndsWith("Tool_26|"))
                                    {
                                        transform = GuideController.GetInstance().GuideGreenModel.transform.FindChild("jishe");

                                        if ((transform.localPosition - selected.localPosition).sqrMagnitude <= Vector3.one.sqrMagnitude)
                                        {
                                            available = true;
                                            GuideController.CanBuildingHere = true;
                                            return true;

                                        }
                                    }
                                    else if (selected.name.EndsWith("ID_14|"))
                                    {
                                        transform = GuideController.GetInstance().GuideGreenModel.transform.FindChild("jiqi");

                                        if ((transform.localPosition - selected.localPosition).sqrMagnitude <= Vector3.one.sqrMagnitude)
                                        {
                                            available = true;
                                            GuideController.CanBuildingHere = true;
                                            return true;

                                        }
                                    }
                                    // Reached when no guide marker matched, including names with
                                    // none of the three suffixes.
                                    GuideController.CanBuildingHere = false;
                                }

                            }
                            else
                            {
                                // An occupied cell turns the result false, but the loop keeps
                                // colouring the remaining cells.
                                available = false;
                                if (_instance._tileList != null && index < _instance._tileList.Count)
                                {
                                    _instance._tileList[index].material = TileMaterials[1];
                                }
                            }
                        }
                    }
                }
                else
                {
                    available = false;
                }
            }
            else
            {
                available = false;
            }

            if (_instance._tileParent != null)
            {
                // Sets the local Y rotation to -rotationY. If the selected object is itself turned
                // by rotationY about Y, the grid ends up with no net Y rotation.
                _instance._tileParent.localEulerAngles = new Vector3(0, -rotationY, 0);
            }

            return available;
        }

        /// <summary>
        /// Slides the chat line's parent to y = 30 to show it or y = -30 to hide it, over 0.5 s.
        /// Does nothing without an instance or chat line.
        /// </summary>
        public static void ToggleSingleLine(bool show)
        {
            if (show)
            {
                if (Instance != null && Instance._singleChatLine != null)
                {
                    Instance._singleChatLine.transform.parent.rectTransform().DOAnchorPosY(30, 0.5f);
                }
            }
            else
            {
                if (Instance != null && Instance._singleChatLine != null)
                {
                    Instance._singleChatLine.transform.parent.rectTransform().DOAnchorPosY(-30, 0.5f);
                }
            }
        }

        /// <summary>
        /// Passes the text and voice name to the chat line, and is ignored silently when either is
        /// missing. The overload below passes raw samples and a sample rate instead.
        /// </summary>
        public static void SingleLineOutput(string senderId, string senderName, string message, string voiceName)
        {
            if (_instance != null && _instance._singleChatLine != null)
            {
                _instance._singleChatLine.Output(senderId, senderName, message, voiceName);
            }
        }

        public static void SingleLineOutput(string senderId, string senderName, string message, int sampleRate, float[] originalAudio)
        {
            if (_instance != null && _instance._singleChatLine != null)
            {
                _instance._singleChatLine.Output(senderId, senderName, message, sampleRate, originalAudio);
            }
        }

        public static void OnChatSceneCollapsed()
        {
            if (_instance != null && _instance._chatSwitchBtn != null)
            {
                _instance._chatSwitchBtn.rectTransform().DOAnchorPosX(33, 0.3f);
            }
        }

        public static void OnChatSceneHide()
        {
            if (_instance != null && _instance._chatSwitchBtn != null)
            {
                _instance._chatSwitchBtn.gameObject.SetActive(false);
            }
        }

        public static void OnChatSceneShow()
        {
            if (_instance != null && _instance._chatSwitchBtn != null)
            {
                _instance._chatSwitchBtn.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// With moveOut the friend button goes to x = 70, otherwise to the usual closed position of
        /// -80.
        /// </summary>
        public static void OnFriendsSceneCollapsed(bool moveOut = false)
        {
            if (_instance != null && _instance._friendSwitchBtn != null)
            {
                _instance._friendSwitchBtn.rectTransform().DOAnchorPosX(moveOut ? 70 : -80, 0.3f);
            }
        }

        public static void OnFriendsSceneMoveIn()
        {
            if (_instance != null && _instance._friendSwitchBtn != null)
            {
                _instance._friendSwitchBtn.rectTransform().DOAnchorPosX(-80, 0.3f);
            }
        }
        /// <summary>
        /// Checks placement without touching the tiles. It uses ToVector2 when rotated past 5
        /// degrees mod 180 and ToVector2Anti otherwise, the reverse of RefreshTile. It returns
        /// false on the first occupied cell, or when the anchor or far corner is off the map.
        /// </summary>
        public static bool RotationJudge(Vector2 tilePos, Point tileSize, int rotationY)
        {
            var height = tileSize.y;
            var width = tileSize.x;
            if (width != height && rotationY % 180 > 5)
            {
               
                height = tileSize.x;
                width = tileSize.y;
            }
            
            if (_mapRect.Contains(tilePos))
            {
                if (_mapRect.Contains(rotationY % 180 > 5 ? tileSize.ToVector2() + tilePos : tileSize.ToVector2Anti() + tilePos))
                {
                    // After the swap the outer loop runs over width, adding i to the row (y). The
                    // inner loop runs over height, adding j to the column (x).
                    for (var i = 0; i < width; i++)
                    {
                        for (var j = 0; j < height; j++)
                        {
                            if (GameDataManager.Mapdata[(int)tilePos.y + i, (int)tilePos.x + j] != -1)
                            {
                                return false;
                            }
                        }
                    }
                }else
                {
                    return false;
                }
            }else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the highest terrain height under the given position and the active tiles around it
        /// </summary>
        public static float MaxTileHeight(Vector3 pos)
        {
            if (_instance == null)
            {
                return 0;
            }

            // Tile offsets are their local positions added straight to the world position, so the
            // parent's rotation is not applied. Needs an active Terrain and a pool already made by
            // ShowTile.
            float h = Terrain.activeTerrain.SampleHeight(pos);
            for (int i = 0; i < _instance._tileList.Count; i++)
            {
                if (!_instance._tileList[i].gameObject.activeSelf)
                {
                    continue;
                }

                h = Mathf.Max(h, Terrain.activeTerrain.SampleHeight(pos + _instance._tileList[i].transform.localPosition));
            }
            return h;
        }
        /// <summary>
        /// Removes the handlers that Start added for the owner scene, and unloads the buildings.
        /// </summary>
        protected override void OnDestroy()
        {
            GameDataManager.LevelChanged -= LevelUp;
            GameDataManager.InventoryChanged -= InventoryChanged;
            GameDataManager.ExpChanged -= ExpChanged;
            GameDataManager.MoneyChanged -= MoneyChanged;
            GameDataManager.DiamondChanged -= DiamondChanged;
            SettingsSceneController.BgMusicToggle -= ToggleGameMusic;
            AchievementManager.Achieve -= Achieve;
            BuildingManager.Unload();

            
        }

        /// <summary>
        /// Follows the saved Music setting. Like the helpers below, it needs _instance to be set.
        /// </summary>
        public static void ToggleGameMusic()
        {
            if (GameDataManager.MyGameData.Music)
            {
                ResumeGameMusic();
            }
            else
            {
                PauseGameMusic();
            }
        }
        public static void PauseGameMusic()
        {

            // The static UI and popup helpers below all dereference _instance directly.
            _instance.BackgroundAudioSource.Pause();
        }

        public static void ResumeGameMusic()
        {

            if (_instance.BackgroundAudioSource.isPlaying)
            {
                _instance.BackgroundAudioSource.UnPause();
            }
            else
            {
                _instance.BackgroundAudioSource.Play();
            }
        }

        public static void UiMoveOutEffect()
        {
            _instance.TopUiEffects.AllMoveOut();
        }

        public static void UiMoveBackEffect()
        {
            _instance.TopUiEffects.AllMoveBack();
        }

        public static void RightUiMoveOutEffect()
        {
            _instance.TopUiEffects.RightUiMoveOut();

        }

        public static void RightUiMoveBackEffect()
        {
            _instance.TopUiEffects.RightUiMoveBack();

        }

        public static void PopupAddFrirndScene()
        {
            _instance.Popup("AddFriendScene");
        }

        public static void PopupWharfOrderScene()
        {
            _instance.Popup("WharfOrder");
        }

        /// <summary>
        /// Orders are sorted by Index, and the first Orders.Length of them are mapped to board
        /// transforms. Each board shows exactly one of its Normal, Discard or Ok children. A
        /// discarded order shows Discard until DiscardTime plus RenewInterval seconds has passed at
        /// login time, then Normal again. With RenewInterval 600, that means Discard for ten
        /// minutes.
        /// </summary>
        public static void SyncOrderState()
        {
            if (_instance == null || _instance.Orders == null)
            {
                return;            
            }
            var orderList = GameDataManager.GameData.OrderList.OrderBy(o => o.Index).ToList();
            var i = 0;
            for (; i < orderList.Count; i++)
            {
                if (i >= _instance.Orders.Length)
                {
                    break;
                }
                // Called before the Discard and Ok flags are read, so the board reflects the
                // refreshed state.
                OrderManager.RefreshOrderState(orderList[i]);
                _instance.Orders[i].gameObject.SetActive(true);
                if (orderList[i].Discard)
                {
                    if (orderList[i].DiscardTime.AddSeconds(OrderManager.RenewInterval) <= GameDataManager.LoginServerTime)
                    {
                        _instance.Orders[i].FindChild("Normal").gameObject.SetActive(true);
                        _instance.Orders[i].FindChild("Discard").gameObject.SetActive(false);
                        _instance.Orders[i].FindChild("Ok").gameObject.SetActive(false);
                    }
                    else
                    {
                        _instance.Orders[i].FindChild("Normal").gameObject.SetActive(false);
                        _instance.Orders[i].FindChild("Discard").gameObject.SetActive(true);
                        _instance.Orders[i].FindChild("Ok").gameObject.SetActive(false);
                    }
                }
                else if (orderList[i].Ok)
                {
                    _instance.Orders[i].FindChild("Normal").gameObject.SetActive(false);
                    _instance.Orders[i].FindChild("Discard").gameObject.SetActive(false);
                    _instance.Orders[i].FindChild("Ok").gameObject.SetActive(true);
                }
                else
                {
                    _instance.Orders[i].FindChild("Normal").gameObject.SetActive(true);
                    _instance.Orders[i].FindChild("Discard").gameObject.SetActive(false);
                    _instance.Orders[i].FindChild("Ok").gameObject.SetActive(false);
                }
            }
            // While the guide runs, the board at GuideController.OrderIndex is forced to Ok. If
            // that board lies past the order count, the loop below still hides it.
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
            {
                _instance.Orders[GuideController.OrderIndex].FindChild("Normal").gameObject.SetActive(false);
                _instance.Orders[GuideController.OrderIndex].FindChild("Discard").gameObject.SetActive(false);
                _instance.Orders[GuideController.OrderIndex].FindChild("Ok").gameObject.SetActive(true);
            }
            // i is the number of boards filled, and every board from there to the end is hidden.
            for (var j = i; j < _instance.Orders.Length; j++)
            {
                _instance.Orders[j].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resets today's count when the last view fell on an earlier calendar day. Example: last
        /// view on day 365 of Y and now on day 1 of Y+1 gives a smaller year, so the count resets.
        /// With startPlay a view is recorded. The button then hides at the cap, plays when an ad is
        /// playable for the owner, and hides otherwise. It uses the fields Start resolved.
        /// </summary>
        public static void RefreshVideoAdState(bool startPlay = false)
        {
            if (GameDataManager.MyGameData.LastVideoViewTime.Year < GameDataManager.LoginServerTime.Year || 
                (GameDataManager.MyGameData.LastVideoViewTime.Year == GameDataManager.LoginServerTime.Year && GameDataManager.MyGameData.LastVideoViewTime.DayOfYear < GameDataManager.LoginServerTime.DayOfYear))
            {
                GameDataManager.MyGameData.VideoViewCountToday = 0;
            }

            if (startPlay)
            {
                GameDataManager.MyGameData.LastVideoViewTime = GameDataManager.LoginServerTime;
                GameDataManager.MyGameData.VideoViewCountToday++;
            }

            if (_instance != null)
            {
                if (GameDataManager.MyGameData.VideoViewCountToday >= ConfigModel.VideoAdsMaxViewCount)
                {
                    _instance._videoPlayableAnimation.Stop();
                    _instance._videoPlayableAnimation.enabled = false;
                    _instance._btnVideoEntry.gameObject.SetActive(false);
                }
                else if (AdManager.VideoAdPlayable && !GameDataManager.VisitorMode)
                {
                    _instance._btnVideoEntry.gameObject.SetActive(true);
                    _instance._videoPlayableAnimation.enabled = true;
                    _instance._videoPlayableAnimation.Play();
                }
                else
                {
                    _instance._videoPlayableAnimation.Stop();
                    _instance._videoPlayableAnimation.enabled = false;
                    _instance._btnVideoEntry.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Relies on the objects Start resolved. With the water effect on, the dynamic water and
        /// its camera show and the static water hides; with it off, the reverse. The two layers are
        /// passed to SetLayersRecursively in opposite order in each branch.
        /// </summary>
        public static void WaterStateUpdate()
        {
            if (_instance == null)
            {
                return;
            }
            var waterLayer = LayerMask.NameToLayer("River");
            var defaultLayer = LayerMask.NameToLayer("Default");

            if (JallaRio.Framework.Game.Current.WaterEffectEnable)
            {
                _instance._staticWater.gameObject.SetActive(false);
                _instance._dynamicWaterWithDetails.gameObject.SetActive(true);
                _instance._dynamicWaterWithDetailsCamera.gameObject.SetActive(true);
                _instance._terrainHigh.SetLayersRecursively(waterLayer, defaultLayer);
                _instance._terrainLow.SetLayersRecursively(waterLayer, defaultLayer);
                _instance._wharfs.SetLayersRecursively(waterLayer, defaultLayer);
                _instance._ships.SetLayersRecursively(waterLayer, defaultLayer);
            }
            else
            {
                _instance._staticWater.gameObject.SetActive(true);
                _instance._dynamicWaterWithDetails.gameObject.SetActive(false);
                _instance._dynamicWaterWithDetailsCamera.gameObject.SetActive(false);
                _instance._terrainHigh.SetLayersRecursively(defaultLayer, waterLayer);
                _instance._terrainLow.SetLayersRecursively(defaultLayer, waterLayer);
                _instance._wharfs.SetLayersRecursively(defaultLayer, waterLayer);
                _instance._ships.SetLayersRecursively(defaultLayer, waterLayer);
            }
        }

        private void OnBtnStoreClick()
        {
            TouchController.Fasten();
            SectorMenuController.Hide(false);
            StoreController.Toggle();
        }

        /// <summary>
        /// Going "home" navigates to VisitorScene with the player's own Guid as VisitID.
        /// </summary>
        public void OnBtnHomeClick()
        {
            JallaRio.Framework.Game.Current.SceneManager.NavigateTo("VisitorScene", true, new Dictionary<string, object>
            {
                {"VisitID", GameDataManager.MyPlayerData.Guid}
            });
        }

        public void OnBtnSettingsClick()
        {
            TouchController.Fasten();
            AudioManager.ButtonClick();
            Popup("SettingsScene");
            TopUiEffects.AllMoveOut();
        }

        public void OnBtnAddCoinClick()
        {
            TouchController.Fasten();
            Popup("IAPScene", new Dictionary<string, object>
            {
                {"Currency", CurrencyType.Money}
            });
        }

        public void OnBtnAddDiamondClick()
        {
            TouchController.Fasten();
            Popup("IAPScene", new Dictionary<string, object>
            {
                {"Currency", CurrencyType.Diamond}
            });
        }

        public void OnBtnSaleClick()
        {
            TouchController.Fasten();
            Popup("BonusScene");

        }

        public void OnBtnRouletteClick()
        {
            TouchController.Fasten();
            Popup("RouletteScene");
        }

        private void OnBtnEditClick()
        {
            Popup("EditScene");
        }
        public void OnBtnNoticeClick()
        {
            TouchController.Fasten();
            Popup("NoticeScene");
        }

        /// <summary>
        /// Stores the new level for LevelUpController, then waits the delay given by the event. If
        /// a building is selected in Removal state, it is reset and deselected before the level-up
        /// scene pops.
        /// </summary>
        private void LevelUp(int value, float delay)
        {
            TouchController.Fasten();
            LevelUpController.NewLevel = value;

            Delay(() =>
            {
                if (TouchController.Init.State == UIState.Removal && TouchController.Init.SelectedBuilding != null)
                {
                    TouchController.Init.SelectedBuilding.ResetBuilding();
                    TouchController.Init.SelectedBuilding = null;
                }
                Popup("LevelUpScene");
                TopUiEffects.AllMoveOut();
                AudioManager.PlayOnShoot("levelup");
            }, delay);
        }

        private void DiamondChanged(int value, float delay)
        {
            AudioManager.PlayOnShoot("huodezuanshi");
        }

        private void MoneyChanged(int value, float delay)
        {
            AudioManager.PlayOnShoot("huodejinbi");
        }

        private void ExpChanged(int value, float delay)
        {
            AudioManager.PlayOnShoot("huodejinyan");
        }

        /// <summary>
        /// The sound plays only for a positive value.
        /// </summary>
        private void InventoryChanged(int key, int value, bool barn, int used, int capacity)
        {
            if (value > 0)
            {
                AudioManager.PlayOnShoot("ruku");
            }
        }

        /// <summary>
        /// Refreshes the order boards once a second with no end condition.
        /// </summary>
        private IEnumerator UpdateOrderState()
        {
            while (true)
            {
                yield return new WaitForSeconds(1);
                SyncOrderState();
            }
        }

        /// <summary>
        /// A new tip shows only when none is already visible, so achievements arriving meanwhile
        /// show no tip. trophy1 and trophy2 are switched on only for level 1 or 2, so any other
        /// level shows neither.
        /// </summary>
        private void Achieve(AchievementManager.AchievementType type, int id, int level)
        {
            if (!AchievementTip.activeInHierarchy)
            {
                AchievementTip.SetActive(true);
                for (var i = 1; i < 3; i++)
                {
                    AchievementTip.transform.Find("trophy" + i).gameObject.SetActive(level == i);
                }
                AchievementTip.GetComponent<Animator>().Play(0);
            }
        }

        /// <summary>
        /// Hides the tip, so the next Achieve can show it again.
        /// </summary>
        public static void AchievementTipSetFalse()
        {
            if (_instance.AchievementTip.activeInHierarchy)
            {
                _instance.AchievementTip.SetActive(false);
            }
        }
    }
}
