/*
 * Toggles a pair of add/remove friend buttons for one friend GUID and shows a need-help tag.
 * SetGuid stores the GUID and refreshes: the remove button shows when FriendsUiController reports
 * the GUID as a friend, and the add button shows otherwise. A click disables the pressed button
 * until the friend call's callback restores it and refreshes. Update re-reads the static
 * NeedHelpTag flag about once a second.
 */
using Assets.Farm.Scripts.Helper;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.Controllers
{
    public class AddOrRemoveFriendBtnController : MonoBehaviour
    {
        private GameObject _btnAddFriend;
        private GameObject _btnRemoveFriend;
        private GameObject _needHelpTag;
        private string _friendGuid;
        private float _updateInterval = 1;

        /// <summary>
        /// This field is static, so every instance shares one value; each instance picks it up on
        /// its next periodic refresh.
        /// </summary>
        public static bool NeedHelpTag;

        private void Awake()
        {
            _btnAddFriend = transform.FindChild("btn_addFriend").gameObject;
            _btnRemoveFriend = transform.FindChild("btn_removeFriend").gameObject;
            _needHelpTag = transform.FindChild("NeedHelpTag").gameObject;
        }

        public void SetGuid(string guid)
        {
            _friendGuid = guid;
            Refresh();
        }

        public void Refresh()
        {
            // Refresh can run before Awake has resolved the children, so the button references are
            // looked up again when they are missing.
            if (_btnAddFriend == null || _btnRemoveFriend == null)
            {
                _btnAddFriend = transform.Find("btn_addFriend").gameObject;
                _btnRemoveFriend = transform.Find("btn_removeFriend").gameObject;
            }
            
            if (FriendsUiController.IsFriend(_friendGuid))
            {
                _btnRemoveFriend.SetActive(true);
                _btnAddFriend.SetActive(false);
            }
            else
            {
                _btnRemoveFriend.SetActive(false);
                _btnAddFriend.SetActive(true);
            }
            RefreshNeedHelpTag();
        }

        public void RefreshNeedHelpTag()
        {
            if (_needHelpTag == null)
            {
                _needHelpTag = transform.FindChild("NeedHelpTag").gameObject;
            }
            _needHelpTag.SetActive(NeedHelpTag);
        }

        /// <summary>
        /// A value set here lasts only until the next periodic tick in Update, which resets the tag
        /// from the static flag.
        /// </summary>
        public void RefreshNeedHelpTag(bool needHelp)
        {
            if (_needHelpTag == null)
            {
                _needHelpTag = transform.FindChild("NeedHelpTag").gameObject;
            }
            _needHelpTag.SetActive(needHelp);
        }

        public void OnAddClick()
        {
            // Greying and disabling the button before the call keeps it from being pressed again
            // while the request is pending.
            _btnAddFriend.GetComponent<UnityEngine.UI.Image>().GreyOut();
            _btnAddFriend.GetComponent<UnityEngine.UI.Button>().enabled = false;
            FriendsUiController.AddFriend(new []{_friendGuid}, false, secc =>
            {
                _btnAddFriend.GetComponent<UnityEngine.UI.Image>().UnGreyOut();
                _btnAddFriend.GetComponent<UnityEngine.UI.Button>().enabled = true;
                Refresh();
            });
        }
        public void OnRemoveClick()
        {

            _btnRemoveFriend.GetComponent<UnityEngine.UI.Image>().GreyOut();
            _btnRemoveFriend.GetComponent<UnityEngine.UI.Button>().enabled = false;
            FriendsUiController.RemoveFriend(new []{_friendGuid}, secc =>
            {
                _btnRemoveFriend.GetComponent<UnityEngine.UI.Image>().UnGreyOut();
                _btnRemoveFriend.GetComponent<UnityEngine.UI.Button>().enabled = true;
                Refresh();
            });
        }

        void Update()
        {
            // The counter runs down by frame time. Once it is at or below zero, the next frame
            // resets it to 1 second and refreshes the tag.
            if (_updateInterval > 0)
            {
                _updateInterval -= Time.deltaTime;
            }
            else
            {
                _updateInterval = 1;
                RefreshNeedHelpTag();
            }
        }
    }
}
