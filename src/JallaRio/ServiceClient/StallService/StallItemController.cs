using System;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Controllers;
using JallaRio.Framework.Manager;
using UnityEngine;
using UnityEngine.UI;

namespace JallaRio.ServiceClient.StallService
{
    /// <summary>
    /// One cell of a roadside stall: empty, an item for sale (sold ones keep showing until the
    /// owner collects the coins), or the owner's extra cell that buys one more cell.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class StallItemController : MonoBehaviour
    {
        /// <summary>
        /// A stall starts with this many cells; each expansion step adds one.
        /// </summary>
        private const int FirstCellCount = 6;

        public GameObject ItemGroup;
        public Image Icon;
        public Text Quantity;
        public Text Price;
        public GameObject Sold;
        public GameObject Post;
        public GameObject Empty;
        public GameObject ExpandGroup;
        public Text ExpandCost;
        public Button ExpandButton;

        /// <summary>
        /// 1-based cell number, the StallItem.Position of what it shows.
        /// </summary>
        [HideInInspector]
        public int Position;

        public StallItem StallItem { get; private set; }

        public bool IsExpand { get; private set; }

        private bool _friendExpand;
        private Action _onExpand;

        private void Awake()
        {
            ExpandButton.onClick.AddListener(OnExpandClick);
        }

        /// <summary>
        /// Shows the item, or an empty cell for null; with isExpand the cell becomes the expansion
        /// cell, paid with diamonds, or with friends for friendExpand, and onExpand runs after a
        /// cell was added.
        /// </summary>
        public void SetItem(StallItem item = null, bool isExpand = false, bool friendExpand = false, Action onExpand = null)
        {
            StallItem = isExpand ? null : item;
            IsExpand = isExpand;
            _friendExpand = friendExpand;
            _onExpand = onExpand;

            ExpandGroup.SetActive(isExpand);
            ItemGroup.SetActive(StallItem != null);
            Empty.SetActive(!isExpand && StallItem == null);
            if (isExpand)
            {
                int step = ExpandStep();
                // With every expansion step bought there is no extra cell left to show.
                if (step >= ConfigModel.OtherConfig.StallExpandDiamonds.Count)
                {
                    gameObject.SetActive(false);
                    return;
                }
                ExpandCost.text = friendExpand
                    ? ConfigModel.OtherConfig.StallExpandNormalFriends[step].ToString()
                    : ConfigModel.OtherConfig.StallExpandDiamonds[step].ToString();
                return;
            }
            if (StallItem == null)
            {
                return;
            }
            Icon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + StallItem.ItemId, "Icons/GoodsIcon/goods_" + StallItem.ItemId);
            Quantity.text = "X" + StallItem.Quantity;
            Price.text = StallItem.Price.ToString();
            Sold.SetActive(!string.IsNullOrEmpty(StallItem.Buyer));
            Post.SetActive(StallItem.IsPost);
        }

        private static int ExpandStep()
        {
            return GameDataManager.MyGameData.StallBasketCount - FirstCellCount;
        }

        private void OnExpandClick()
        {
            if (!IsExpand)
            {
                return;
            }
            int step = ExpandStep();
            if (step < 0 || step >= ConfigModel.OtherConfig.StallExpandDiamonds.Count)
            {
                return;
            }
            if (_friendExpand)
            {
                // Enough in-game friends, or enough Facebook friends, opens the cell for free.
                int friends = FriendsUiController.Instance != null && FriendsUiController.Instance.FriendDatas != null
                    ? FriendsUiController.Instance.FriendDatas.Count
                    : 0;
                if (friends < ConfigModel.OtherConfig.StallExpandNormalFriends[step] &&
                    FriendsUiController.FacebookFriendDatas.Count < ConfigModel.OtherConfig.StallExpandFacebookFriends[step])
                {
                    return;
                }
            }
            else if (!GameDataManager.Consume(CurrencyType.Diamond, ConfigModel.OtherConfig.StallExpandDiamonds[step], ExchangeType.ExpandStall))
            {
                return;
            }
            GameDataManager.MyGameData.StallBasketCount++;
            // This cell's position is the new cell's, so it turns into an empty cell; the stall
            // then puts the extra cell after it.
            Action onExpand = _onExpand;
            SetItem();
            if (onExpand != null)
            {
                onExpand();
            }
        }
    }
}
