/*
 * Drives a leaderboard screen that has category tabs on the left and mode tabs along the top. It
 * loads ranked player lists through Gateway and shows them in a looping scroll list, plus a row
 * for the local player. Start gathers the UI parts and tab buttons into static maps, marks every
 * board stale and empties the response cache. OnActivated and the tab handlers then call
 * RefreshBoard, which either requests the board or replays a cached response through
 * OnLeaderboardLoaded. The static ScoreChanged methods move refresh deadlines back so that the
 * next view fetches again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Manager;
using Assets.Farm.Scripts.Tools;
using JallaRio.Framework.Controller;
using JallaRio.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.LeaderBoards
{
    public class NewLeaderBoardSceneController : BaseSceneController
    {
        /// <summary>
        /// Mode tab buttons grouped by category, then mode, filled in Start from child components.
        /// RefreshTopTabState only touches the group of the clicked button's category.
        /// </summary>
        private static readonly Dictionary<LeaderboardCategory, Dictionary<LeaderboardMode, LeaderBoardTopButtonController>> ModeTabs =
            new Dictionary<LeaderboardCategory, Dictionary<LeaderboardMode, LeaderBoardTopButtonController>>();
        private static readonly Dictionary<LeaderboardCategory, LeaderBoardLeftButtonController> LeftTabs =
            new Dictionary<LeaderboardCategory, LeaderBoardLeftButtonController>();
        /// <summary>
        /// Per board, the time after which it must be fetched again. A board counts as stale when
        /// its value is at or before GameDataManager.LoginServerTime, so writing LoginServerTime
        /// forces a reload, and LoginServerTime plus five minutes keeps the cached copy for five
        /// minutes.
        /// </summary>
        private static readonly Dictionary<LeaderboardCategory, Dictionary<LeaderboardMode, DateTime>> NeedRefresh = new Dictionary<LeaderboardCategory, Dictionary<LeaderboardMode, DateTime>>();


        /// <summary>
        /// Assigned in Start; the static tab handlers and RefreshBoard all go through it, so they
        /// depend on Start having run.
        /// </summary>
        public static NewLeaderBoardSceneController Instance;

        private bool _globalBoardRefreshing;
        private bool _friendBoardRefreshing;

        private Transform _waiting;
        private Button _btnClose;
        private LeaderboardItemController _myself;
        
        private LoopVerticalScrollRect loopScroll;

        /// <summary>
        /// Responses by category and mode. Start replaces it with an empty map, so cached boards
        /// are dropped on each Start while NeedRefresh keeps its inner maps.
        /// </summary>
        private static Dictionary<LeaderboardCategory, Dictionary<LeaderboardMode, LeaderboardResponse>> DataCache;

        /// <summary>
        /// Returns null unless a response is cached for the current category and mode.
        /// </summary>
        public LeaderboardResponse Data
        {
            get
            {
                if (DataCache != null && DataCache.ContainsKey(CurrentCategory) && DataCache[CurrentCategory] != null && DataCache[CurrentCategory].ContainsKey(CurrentMode))
                {
                    return DataCache[CurrentCategory][CurrentMode];
                }
                return null;
            }
        }
        public LeaderboardCategory CurrentCategory;
        public LeaderboardMode CurrentMode;
        private List<LeaderboardItemController> screwList;
        protected override void Start()
        {
            Instance = this;

         
            _btnClose = transform.FindChild<Button>("BtnClose");
            _waiting = transform.FindChild("Panel/Waiting");
            _myself = transform.FindChild<LeaderboardItemController>("Panel/MySelf");

      
            loopScroll = transform.Find("Panel/WorldBoard/LoopScroll").GetComponent<LoopVerticalScrollRect>();
            _vlg = transform.Find("Panel/WorldBoard/Page").GetComponent<VerticalLayoutGroup>();
     

            // An inner map is created only when it is missing. The lines after it then mark each
            // listed board stale. Only ShipOrder gets Weekly, Daily and Friend entries; Charm and
            // Level get only Global, and RefreshShipBoard indexes this map directly by the current
            // pair.
            if (!NeedRefresh.ContainsKey(LeaderboardCategory.ShipOrder) || NeedRefresh[LeaderboardCategory.ShipOrder] == null)
            {
                NeedRefresh[LeaderboardCategory.ShipOrder] = new Dictionary<LeaderboardMode, DateTime>();
            }

            if (!NeedRefresh.ContainsKey(LeaderboardCategory.Charm) || NeedRefresh[LeaderboardCategory.Charm] == null)
            {
                NeedRefresh[LeaderboardCategory.Charm] = new Dictionary<LeaderboardMode, DateTime>();
            }

            if (!NeedRefresh.ContainsKey(LeaderboardCategory.Level) || NeedRefresh[LeaderboardCategory.Level] == null)
            {
                NeedRefresh[LeaderboardCategory.Level] = new Dictionary<LeaderboardMode, DateTime>();
            }

            NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Global] = GameDataManager.LoginServerTime;
            NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Weekly] = GameDataManager.LoginServerTime;
            NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Daily] = GameDataManager.LoginServerTime;
            NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Friend] = GameDataManager.LoginServerTime;

            NeedRefresh[LeaderboardCategory.Charm][LeaderboardMode.Global] = GameDataManager.LoginServerTime;

            NeedRefresh[LeaderboardCategory.Level][LeaderboardMode.Global] = GameDataManager.LoginServerTime;

            DataCache = new Dictionary<LeaderboardCategory, Dictionary<LeaderboardMode, LeaderboardResponse>>();

            // The check runs after the caches are set up; throwing here stops Start before the tab
            // maps are filled and before base.Start.
            if (_btnClose == null ||  _waiting == null || _myself == null)
            {
                throw new Exception("UI Components missing in LeaderboardScene");
            }

            // The list stays hidden until OnLeaderboardLoaded receives a result for the board on
            // screen.
            loopScroll.gameObject.SetActive(false);

            // Keyed by each button's Category and Mode; a later button with the same pair replaces
            // an earlier one.
            var topButtons = transform.GetComponentsInChildren<LeaderBoardTopButtonController>();
            for (int i = 0; i < topButtons.Length; i++)
            {
                if (!ModeTabs.ContainsKey(topButtons[i].Category))
                {
                    ModeTabs[topButtons[i].Category] = new Dictionary<LeaderboardMode, LeaderBoardTopButtonController>();
                }
                ModeTabs[topButtons[i].Category][topButtons[i].Mode] = topButtons[i];
            }
            var leftButtons = transform.GetComponentsInChildren<LeaderBoardLeftButtonController>();
            for (int i = 0; i < leftButtons.Length; i++)
            {
                LeftTabs[leftButtons[i].Category] = leftButtons[i];
            }
            Instance.StartCoroutine(Instance.CalculateLayoutInputVertical());


            base.Start();
        }

        /// <summary>
        /// Marks all four ShipOrder boards stale; it does nothing until Start has created the
        /// category entry.
        /// </summary>
        public static void ShippingScoreChanged()
        {
            if (NeedRefresh.ContainsKey(LeaderboardCategory.ShipOrder))
            {
                NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Global] = GameDataManager.LoginServerTime;
                NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Friend] = GameDataManager.LoginServerTime;
                NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Daily] = GameDataManager.LoginServerTime;
                NeedRefresh[LeaderboardCategory.ShipOrder][LeaderboardMode.Weekly] = GameDataManager.LoginServerTime;
            }
        }

        public static void LevelScoreChanged()
        {
            if (NeedRefresh.ContainsKey(LeaderboardCategory.Level))
            {
                NeedRefresh[LeaderboardCategory.Level][LeaderboardMode.Global] = GameDataManager.LoginServerTime;
            }
        }

        public static void CharmScoreChanged()
        {
            if (NeedRefresh.ContainsKey(LeaderboardCategory.Charm))
            {
                NeedRefresh[LeaderboardCategory.Charm][LeaderboardMode.Global] = GameDataManager.LoginServerTime;
            }
        }

        /// <summary>
        /// Selects only the given button within its category's mode tabs and deselects the others.
        /// </summary>
        private void RefreshTopTabState(LeaderBoardTopButtonController btn)
        {
            foreach (LeaderBoardTopButtonController tb in ModeTabs[btn.Category].Values)
            {
                tb.Select(tb == btn);
            }
        }

        /// <summary>
        /// Reloads only when the mode actually changes; clicking the active tab again only reruns
        /// the layout pass.
        /// </summary>
        public static void OnModeSelected(LeaderBoardTopButtonController btn)
        {
            LeaderboardMode currentMode = btn.Mode;

            if (Instance.CurrentMode != currentMode)
            {
                Instance.RefreshTopTabState(btn);
                Instance.CurrentMode = currentMode;

                RefreshBoard();
            }

            Instance.StartCoroutine(Instance.CalculateLayoutInputVertical());
        }

        private VerticalLayoutGroup _vlg;
        /// <summary>
        /// Disabling the VerticalLayoutGroup for one frame and enabling it again makes the layout
        /// rebuild after the content has changed.
        /// </summary>
        private IEnumerator CalculateLayoutInputVertical()
        {
            _vlg.enabled = false;
            yield return null;
            _vlg.enabled = true;
        }
        /// <summary>
        /// On a category change, it updates the left tab selection, resets the mode to Global
        /// through RefreshTopTab and reloads.
        /// </summary>
        public static void OnCategorySelected(LeaderBoardLeftButtonController btn)
        {
            LeaderboardCategory currentCategory = btn.Category;

            if (Instance.CurrentCategory != currentCategory)
            {
                foreach (LeaderBoardLeftButtonController tb in LeftTabs.Values)
                {
                    tb.Select(tb == btn);
                }

                

                Instance.CurrentCategory = currentCategory;
                  Instance.RefreshTopTab();
                RefreshBoard();
            }

            Instance.StartCoroutine(Instance.CalculateLayoutInputVertical());
        }

        public static bool ShowTrend
        {
            get; private set;
        }
        /// <summary>
        /// Each category switch falls back to Global. ModeTabs must hold a Global button for the
        /// current category, or the lookup throws.
        /// </summary>
        private void RefreshTopTab()
        {
            

            CurrentMode = LeaderboardMode.Global;

            Instance.RefreshTopTabState(ModeTabs[CurrentCategory][LeaderboardMode.Global]);

           
               
            
        }

        /// <summary>
        /// After activation, the board shown is always the Global board of the current category.
        /// </summary>
        protected override void OnActivated()
        {
            RefreshTopTab();
            RefreshBoard();
        }

        /// <summary>
        /// The self row is filled from local values first, then the list is cleared, then data is
        /// requested. OnLeaderboardLoaded later overwrites the self row with the server's entry.
        /// </summary>
        private static void RefreshBoard()
        {
            Instance.InitMyself();
            Instance.loopScroll.ClearCells();
            Instance.RefreshShipBoard();
        }

        
        /// <summary>
        /// Only Global mode uses a local score; in other modes the score stays -1. Rank -1 stands
        /// until the server reply arrives. Example: for Level in Global mode, MyGameData.Level is
        /// shown as both the level and the score.
        /// </summary>
        private void InitMyself()
        {
            int score = -1;
            if (CurrentMode == LeaderboardMode.Global)
            {
                switch (CurrentCategory)
                {
                    case LeaderboardCategory.Level:
                        score = GameDataManager.MyGameData.Level;
                        break;
                    case LeaderboardCategory.Charm:
                        score = BuildingManager.GetCharm();
                        break;
                    case LeaderboardCategory.ShipOrder:
                        score = GameDataManager.MyGameData.ShippingScore;
                        break;
                }
            }
           
            

            LeaderboardData lb = new LeaderboardData
            {
                Rank = -1,
                Guid = GameDataManager.MyPlayerData.Guid,
                Level = GameDataManager.MyGameData.Level,
                Name = GameDataManager.MyPlayerData.Name,
                Score = score,
                Avatar = GameDataManager.MyPlayerData.Avatar,
            };
            _myself.SetLeaderboardItem(lb, CurrentCategory, true, false);
        }

        /// <summary>
        /// The trend column is turned off only for the Global mode.
        /// </summary>
        private void RefreshShipBoard()
        {
            switch (CurrentMode)
            {
                case LeaderboardMode.Global:
                    ShowTrend = false;

                    break;
                default:
                    ShowTrend = true;
                    break;
            }
            // It fetches when the deadline has passed or no response is cached. Otherwise it
            // replays the cached response synchronously with ErrorCode 2, which
            // OnLeaderboardLoaded accepts but uses to skip score syncing, history rotation,
            // deadline renewal and cache writes.
            if (NeedRefresh[CurrentCategory][CurrentMode] <= GameDataManager.LoginServerTime || !DataCache.ContainsKey(CurrentCategory) || !DataCache[CurrentCategory].ContainsKey(CurrentMode) || DataCache[CurrentCategory][CurrentMode] == null)
            {
                _globalBoardRefreshing = true;
                if (_waiting != null)
                {
                    _waiting.gameObject.SetActive(true);
                }
                // The reply arrives later through the OnLeaderboardLoaded callback.
                Gateway.LeaderboardList(CurrentCategory, CurrentMode, OnLeaderboardLoaded);

            }
            else
            {

                _globalBoardRefreshing = true;
                if (_waiting != null)
                {
                    _waiting.gameObject.SetActive(true);
                }

               
                OperationResult<LeaderboardResponse> result = new OperationResult<LeaderboardResponse>
                {
                    Error = null,
                    ErrorCode = 2,
                    State = DataCache[CurrentCategory][CurrentMode],
                };
                OnLeaderboardLoaded(result);
            }

        }

        /// <summary>
        /// Compares the server score in remote with the local value. On a mismatch, it pushes the
        /// local value with LeaderboardUpdate and marks that category's boards stale. Example:
        /// remote 120 and ShippingScore 150 send 150 with the stored ShippingTimestamp. Level sends
        /// LoginServerTime ticks instead, and Charm has no case, so nothing is pushed for it.
        /// </summary>
        private void Rdata(LeaderboardCategory category, long remote)
        {
             switch (category)
            {
                case LeaderboardCategory.ShipOrder:

                    if (remote != GameDataManager.MyGameData.ShippingScore)
                    {
                        Gateway.LeaderboardUpdate(
                            LeaderboardCategory.ShipOrder,
                            GameDataManager.MyGameData.ShippingScore,
                            GameDataManager.MyGameData.ShippingTimestamp);

                        ShippingScoreChanged();
                    }

                    break;

                case LeaderboardCategory.Level:

                    if (remote != GameDataManager.MyGameData.Level)
                    {
                        Gateway.LeaderboardUpdate(
                            LeaderboardCategory.Level,
                            GameDataManager.MyGameData.Level,
                            GameDataManager.LoginServerTime.Ticks);
                        LevelScoreChanged();
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles both fresh server replies and cached replays from RefreshShipBoard.
        /// </summary>
        private void OnLeaderboardLoaded(OperationResult<LeaderboardResponse> result)
        {
            bool haveCache = false;
            haveCache = true;

                _globalBoardRefreshing = false;
            
                _myself.gameObject.SetActive(true);

            // Only ErrorCode 1 or 2 with no Error is accepted; anything else hides the spinner and
            // leaves the list as it was.
            if (result.Error != null || (result.ErrorCode != 1 && result.ErrorCode != 2))
            {
                if (_waiting != null) _waiting.gameObject.SetActive(false);
                return;
            }
        
            //服务器出错
            if (result.State == null)
            {
                if (_waiting != null) _waiting.gameObject.SetActive(false);
                return;
            }

            // Category and mode come from the response text, not from the current selection, so a
            // late reply for a board the user has left is still cached; the list itself is only
            // filled when they match.
            LeaderboardCategory category = (LeaderboardCategory)Enum.Parse(typeof(LeaderboardCategory), result.State.LeaderboardCategory);
            LeaderboardMode mode = (LeaderboardMode)Enum.Parse(typeof(LeaderboardMode), result.State.LeaderboardMode);
            if (result.ErrorCode != 2)
            {
              
                // In Global mode, it syncs the local score and then rotates the daily rank
                // history. If the Day0 snapshot is from an earlier date, it is copied to Day1
                // before Day0 takes today's rank. Example: Day0 holds rank 40 from yesterday and
                // today's rank is 35, so Day1 becomes 40 and Day0 becomes 35.
                if (Instance.CurrentMode == LeaderboardMode.Global)
                {
                    Rdata(category, result.State.MySelf != null ? result.State.MySelf.Score : 0);

                    if (GameDataManager.MyGameData.HistoryRanksDay0.ContainsKey(category) &&
                        GameDataManager.LoginServerTime.Date != GameDataManager.MyGameData.HistoryRanksDay0[category].Time)
                    {
                        GameDataManager.MyGameData.HistoryRanksDay1[category] = GameDataManager.MyGameData.HistoryRanksDay0[category].Clone();
                    }

                    GameDataManager.MyGameData.HistoryRanksDay0[category] = new HistoryRank()
                    {
                        Rank = result.State.MySelf != null ? result.State.MySelf.Rank : 0,
                        Time = GameDataManager.LoginServerTime.Date
                    };
                }
                NeedRefresh[category][mode] = GameDataManager.LoginServerTime + TimeSpan.FromMinutes(5);

                if (!DataCache.ContainsKey(category))
                {
                    DataCache.Add(category, new Dictionary<LeaderboardMode, LeaderboardResponse>());
                }
                DataCache[category][mode] = result.State;
            }
           
            // Trend rules: a ranked player with no Day1 snapshot gets int.MaxValue. A Rank of
            // int.MaxValue gets int.MinValue. Otherwise the trend is yesterday's rank minus
            // today's, so a positive value means the player climbed (Day1 rank 40, now 35, gives
            // 5). A rank below 1 gets -1.
            if (Instance.CurrentMode == LeaderboardMode.Global && result.State.MySelf != null)
            {

                if (!GameDataManager.MyGameData.HistoryRanksDay1.ContainsKey(category) &&
                    result.State.MySelf.Rank >= 1)
                {
                    result.State.MySelf.RankTrend = int.MaxValue;
                }
                    
                else if (GameDataManager.MyGameData.HistoryRanksDay1.ContainsKey(category) && result.State.MySelf.Rank >= 1)
                {
                    if (result.State.MySelf.Rank == int.MaxValue)
                    {
                        result.State.MySelf.RankTrend = int.MinValue;
                    }
                    else
                    {
                        result.State.MySelf.RankTrend = GameDataManager.MyGameData.HistoryRanksDay1[category].Rank - result.State.MySelf.Rank;
                    }
                }
                    
                else 
                    result.State.MySelf.RankTrend = -1;
            }

            // When the local player appears in TopPlayers, matched by Guid against
            // MyGameData.DataId, the self row copies that entry's RankTrend and is set with the
            // last argument true; otherwise it is set with false.
            var mydata = result.State.TopPlayers.FirstOrDefault(p => p.Guid == GameDataManager.MyGameData.DataId);
            if (mydata != null)
            {
                result.State.MySelf.RankTrend = mydata.RankTrend;
                _myself.SetLeaderboardItem(result.State.MySelf, CurrentCategory, true, true);

            }
            else
            {
                _myself.SetLeaderboardItem(result.State.MySelf, CurrentCategory, true, false);
            }

            // The list is rebuilt only for the board on screen: totalCount is set to the number of
            // rows, the list is shown, and RefreshCells redraws it.
            if (category == CurrentCategory && mode == CurrentMode)
            {

                if (_waiting != null)
                {
                    _waiting.gameObject.SetActive(!haveCache);
                }

                loopScroll.totalCount = result.State.TopPlayers.Length;

                if (!loopScroll.gameObject.activeSelf)
                {
                    loopScroll.gameObject.SetActive(true);
                }

                loopScroll.RefreshCells();
            }
        }

    }
}
