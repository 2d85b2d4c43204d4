/*
 * Fills one leaderboard row, either from an entry or, for the player's own row with no entry, from
 * a placeholder built from local game data. Entries belonging to the local player get current
 * name, level and avatar from local data. The method then sets the trend indicator, rank text or
 * top-three badge, category icon, visit button and background. SetDataIndex, called by the loop
 * scroll, takes entry `index` from NewLeaderBoardSceneController.Instance.Data.TopPlayers and
 * passes the controller's category and ShowTrend flag.
 */
using System.Collections.Generic;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.LeaderBoards;
using JallaRio.Framework;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Farm.Scripts.Controller
{
    public class LeaderboardItemController : MonoBehaviour, ILoopScrollItem
    {
        public Text Rank;
        public Text Level;
        public Text Name;
        public Text Score;
        public Button BtnVisit;
        public Image Background;
        public Color MyBackgroundColor;
        public Color TopPlayerBackgroundColor;
        public Image PlayerAvatar;
        public GameObject RankChange;
        public Image Icon;
        public Sprite[] IconSprite;
        public Text RankTrend;

        //top3
        public GameObject Rank1;
        public GameObject Rank2;
        public GameObject Rank3;


        /// <summary>
        /// Shows the one child of RankChange named like the state and hides the other three; an
        /// unknown state hides all four.
        /// </summary>
        private void RefreshTrend(string state)
        {
            RankChange.transform.Find("down").gameObject.SetActive(state.Equals("down"));
            RankChange.transform.Find("up").gameObject.SetActive(state.Equals("up"));
            RankChange.transform.Find("stand").gameObject.SetActive(state.Equals("stand"));
            RankChange.transform.Find("New").gameObject.SetActive(state.Equals("New"));
        }

        public void SetLeaderboardItem(LeaderboardData data, LeaderboardCategory category, bool myself = false,bool showRankTrend = false)
        {
            if (data == null)
            {
                // For other players a null entry returns at once, so the row keeps whatever it
                // showed before.
                if (!myself)
                {
                    return;
                }
                data = new LeaderboardData()
                {
                    Name = GameDataManager.MyGameData.NickName,
                    Level = GameDataManager.MyGameData.Level,
                    Guid = GameDataManager.MyGameData.DataId,
                    Avatar = GameDataManager.MyGameData.Avatar,
                    Rank = -1
                };
                // Rank -1 makes the rank column show "-" for the own row, and the placeholder
                // never shows a trend.
                showRankTrend = false;
            }

            // Local values replace the server copy so the own entry reflects the current name,
            // level and avatar.
            if (data.Guid == GameDataManager.MyGameData.DataId)
            {
                data.Name = GameDataManager.MyGameData.NickName;
                data.Level = GameDataManager.MyGameData.Level;
                data.Avatar = GameDataManager.MyGameData.Avatar;
            }

            if (RankChange != null)
            {
                RankChange.SetActive(showRankTrend);
                if (showRankTrend)
                {
                    // RankTrend sentinels: int.MaxValue shows "New", and int.MinValue hides the
                    // indicator. Otherwise the sign selects up, down or stand. For example, -3
                    // shows the down arrow with the number 3.
                    if (data.RankTrend == int.MaxValue)
                    {
                        RefreshTrend("New");
                    }
                    else if (data.RankTrend == int.MinValue)
                    {
                        RankChange.SetActive(false);
                        
                    }
                    else if (data.RankTrend > 0)
                    {
                        RefreshTrend("up");
                    }
                    else if (data.RankTrend < 0)
                    {
                        RefreshTrend("down");
                    }
                    else if (data.RankTrend == 0)
                    {
                        RefreshTrend("stand");
                    }

                    if (RankTrend != null)
                    {
                        // The number is shown only for real, non-zero changes; sentinels and zero
                        // hide it.
                        if (data.RankTrend != int.MaxValue && data.RankTrend != int.MinValue && data.RankTrend != 0)
                        {
                            RankTrend.text = Mathf.Abs(data.RankTrend).ToString();
                            RankTrend.gameObject.SetActive(true);
                        }
                        else
                        {
                            RankTrend.gameObject.SetActive(false);
                        }
                    }
                }
            }
            // All three badges and the rank text are hidden first, so a recycled row does not keep
            // an earlier badge.
            if (Rank1 != null)
            {
                Rank1.SetActive(false);
            }
            if (Rank2 != null)
            {
                Rank2.SetActive(false);
            }
            if (Rank3 != null)
            {
                Rank3.SetActive(false);
            }
            Rank.gameObject.SetActive(false);

            if (data.Rank == 1 && Rank1 != null)
            {
                Rank1.SetActive(true);
                // A top-three badge replaces the trend indicator even when showRankTrend is set.
                RankChange.SetActive(false);
            }
            else if (data.Rank == 2 && Rank2 != null)
            {
                Rank2.SetActive(true);
                RankChange.SetActive(false);
            }
            else if (data.Rank == 3 && Rank3 != null)
            {
                Rank3.SetActive(true);
                RankChange.SetActive(false);
            }
            else if (Rank != null)
            {
                Rank.gameObject.SetActive(true);
                // On the own row a rank of 0 or less, or int.MaxValue, shows "-". Other rows print
                // the number as is.
                Rank.text = myself && (data.Rank <= 0 || data.Rank == int.MaxValue) ? "-" : data.Rank.ToString();
            }
            if (Level != null)
            {
                Level.text = data.Level.ToString();
            }
            if (Name != null)
            {
                Name.text = data.Name;
            }
            if (Score != null)
            {
                // A negative score shows "....".
                if (data.Score >= 0)
                {
                    Score.text = data.Score.ToString();
                }
                else
                {
                    Score.text = "....";
                }
            }

            if (PlayerAvatar != null)
            {
                PlayerAvatar.sprite = Global.GetAvatar(data.Avatar);
            }
            if (Icon != null)
            {
                // IconSprite holds ShipOrder at index 0, Level at 1 and Charm at 2. Other
                // categories keep the current sprite.
                switch (category)
                {
                    case LeaderboardCategory.Charm:
                        Icon.sprite = IconSprite[2];
                        break;
                    case LeaderboardCategory.Level:
                        Icon.sprite = IconSprite[1];
                        break;
                    case LeaderboardCategory.ShipOrder:
                        Icon.sprite = IconSprite[0];
                        break;
                }
            }

            if (BtnVisit != null)
            {
                if (myself)
                {
                    BtnVisit.gameObject.SetActive(false);
                }
                else
                {
                    // Rows are reused, so old listeners are cleared before binding this entry's id
                    // and name for the visit.
                    BtnVisit.onClick.RemoveAllListeners();
                    BtnVisit.onClick.AddListener(
                        () =>
                        {
                            Game.Current.SceneManager.NavigateTo("VisitorScene",
                                new Dictionary<string, object> { { "VisitID", data.Guid }, { "VisitName", data.Name } });
                            
                        }
                        );
                    BtnVisit.gameObject.SetActive(true);
                }
            }
            if (Background != null)
            {
                // Any row that is not the player's own gets TopPlayerBackgroundColor.
                Background.color = myself ? MyBackgroundColor : TopPlayerBackgroundColor;
            }

        }

        void ILoopScrollItem.SetDataIndex(int index)
        {
            // Indexes outside TopPlayers, or missing data, leave the row untouched.
            if (index>=0
                && NewLeaderBoardSceneController.Instance.Data != null
                && index < NewLeaderBoardSceneController.Instance.Data.TopPlayers.Length)
            {
                bool isMe = NewLeaderBoardSceneController.Instance.Data.TopPlayers[index].Guid ==
                            GameDataManager.MyGameData.DataId;
                var data = NewLeaderBoardSceneController.Instance.Data.TopPlayers[index];
                SetLeaderboardItem(data,
                    NewLeaderBoardSceneController.Instance.CurrentCategory, isMe,
                    NewLeaderBoardSceneController.ShowTrend);
            }
        }
    }
}
