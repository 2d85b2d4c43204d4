using Assets.Farm.Scripts.LeaderBoards;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Tools
{
    /// <summary>
    /// A category tab on the left of the leaderboard; a tap selects its category.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class LeaderBoardLeftButtonController : MonoBehaviour
    {
        public LeaderboardCategory Category;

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
            NewLeaderBoardSceneController.OnCategorySelected(this);
        }

        public void Select(bool selected)
        {
            Selected.SetActive(selected);
            Normal.SetActive(!selected);
        }
    }
}
