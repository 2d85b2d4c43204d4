using Assets.Farm.Scripts.LeaderBoards;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Tools
{
    /// <summary>
    /// A mode tab (global, weekly, daily, friends) along the top of one category's leaderboard; a
    /// tap selects its mode.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class LeaderBoardTopButtonController : MonoBehaviour
    {
        public LeaderboardCategory Category;
        public LeaderboardMode Mode;

        /// <summary>
        /// Shown while the tab is selected; Normal is shown otherwise.
        /// </summary>
        public GameObject Selected;
        public GameObject Normal;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            NewLeaderBoardSceneController.OnModeSelected(this);
        }

        public void Select(bool selected)
        {
            Selected.SetActive(selected);
            Normal.SetActive(!selected);
        }
    }
}
