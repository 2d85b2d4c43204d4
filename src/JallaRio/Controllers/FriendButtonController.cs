/*
 * Fills one entry of the friends list from a FriendData record and handles its remove and chat
 * buttons. Initialize stores the record and page index and redraws; Start redraws again, which
 * does nothing until a record is set. LoadData picks the avatar from whether a social id is saved
 * in PlayerPrefs and from the page. On page 0 it shows the social avatar and hides the remove
 * button; other pages show the built-in avatar and allow removal.
 */
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;

namespace JallaRio.Controllers
{
    public class FriendButtonController : MonoBehaviour
    {

        public Text FriendNameText;
        public Text LevelText;
        public Image FriendAvatar;
        public Image FacebookAvatar;

        public GameObject Light;
        public GameObject RemoveButton;
        public GameObject NeedHelpTag;


        private FriendData _friendData;
        /// <summary>
        /// Index of the list page this entry belongs to; only 0 is treated specially.
        /// </summary>
        private int _pageIndex;

        void Start()
        {
            LoadData();
        }

        public void Initialize(FriendData friendData, int index)
        {
            _friendData = friendData;
            _pageIndex = index;
            LoadData();
        }

        /// <summary>
        /// 加载好友的数据
        /// </summary>
        private void LoadData()
        {
            // Start can run before Initialize, so an entry with no record stays untouched.
            if (_friendData == null) return;
            FriendNameText.text = _friendData.Name;
            LevelText.text = _friendData.Level.ToString();
            // With no saved social id, the built-in avatar is always shown, and the remove button
            // is left as it was.
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
            {
                FriendAvatar.sprite = Global.GetAvatar(_friendData.Avatar);
                FriendAvatar.transform.parent.gameObject.SetActive(true);
                FacebookAvatar.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                if (_pageIndex == 0)
                {
                    RemoveButton.SetActive(false);
                    FriendAvatar.transform.parent.gameObject.SetActive(false);
                    FacebookAvatar.transform.parent.gameObject.SetActive(true);
                    // Fetched only while no sprite is set, so redrawing the same entry does not
                    // request it again.
                    if (FacebookAvatar.sprite == null)
                    {
                        FacebookController.Instance.GetFacebookAvatar(_friendData.SocialId, FacebookAvatar);
                    }
                }
                else
                {
                    RemoveButton.SetActive(true);
                    FriendAvatar.sprite = Global.GetAvatar(_friendData.Avatar);
                    FriendAvatar.transform.parent.gameObject.SetActive(true);
                    FacebookAvatar.transform.parent.gameObject.SetActive(false);
                }
            }
            // The need-help tag and highlight are set both ways on every redraw, so a reused entry
            // does not keep an earlier friend's markers.
            if (_friendData.NeedHelp)
            {
                NeedHelpTag.SetActive(true);
            }
            else
            {
                NeedHelpTag.SetActive(false);
            }
            // Highlights the entry whose Guid matches the id of the game data now loaded.
            if (GameDataManager.GameData.DataId == _friendData.Guid)
            {
                Light.SetActive(true);
            }
            else
            {
                Light.SetActive(false);
            }
        }

        /// <summary>
        /// 删除好友
        /// </summary>
        public void RemoveFriend()
        {
            string[] ids = { _friendData.Guid };
            // The result callback ignores its argument, so this entry does not remove itself from
            // the list here.
            FriendsUiController.RemoveFriend(ids, (secc) => { return; });
        }

        /// <summary>
        /// 进入与好友的私聊
        /// </summary>
        public void ClickEnterFriendsFarm()
        {
            // Closes the friends UI first, then makes this friend the current chat contact, copies
            // the display name onto the contact entry and opens the private chat.
            FriendsUiController.Toggle();

            Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().SetCurrentContactId(_friendData.Guid);
            Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().ContactList.getValue(_friendData.Guid).Name = _friendData.Name;
            Assets.Farm.Scripts.PrivateChat.ContactController.GetInstance().GotoPrivateChat(false);
        }
    }
}
