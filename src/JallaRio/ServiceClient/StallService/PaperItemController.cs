using Assets.Farm.Scripts;
using JallaRio.Framework.Manager;
using UnityEngine;
using UnityEngine.UI;

namespace JallaRio.ServiceClient.StallService
{
    /// <summary>
    /// One post on a newspaper page: the seller with avatar and level, and the goods offered with
    /// amount and price. Read marks a post whose stall has been opened.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class PaperItemController : MonoBehaviour
    {
        public Text PlayerName;
        public Text PlayerLevel;
        public Image Avatar;
        public Image Icon;
        public Text Quantity;
        public Text Price;
        public GameObject NeedHelp;
        public GameObject Read;

        public PostItem PostItem { get; private set; }

        public void SetItem(PostItem post)
        {
            PostItem = post;
            PlayerName.text = post.PlayerName;
            PlayerLevel.text = post.PlayerLevel.ToString();
            // The avatar is sent as the number of a built-in avatar; anything else shows the
            // default one.
            int avatar;
            int.TryParse(post.PlayerAvatar, out avatar);
            Avatar.sprite = Global.GetAvatar(avatar);
            Icon.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + post.ItemId, "Icons/GoodsIcon/goods_" + post.ItemId);
            Quantity.text = "X" + post.Quantity;
            Price.text = post.Price.ToString();
            NeedHelp.SetActive(post.NeedHelp);
            Read.SetActive(false);
        }
    }
}
