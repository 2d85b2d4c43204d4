/*
 * Drives a sliding friends panel that lists the player's friends on two pages: page 0 holds
 * friends whose SocialId appears in the static FacebookFriendDatas list, and page 1 holds everyone
 * else. Friend data comes from Gateway.GetFriends at Start and again each time the panel opens.
 * FriendsSort splits the shared FriendDatas list into the two page lists, and Refresh reuses,
 * creates or hides rows under Content to match the selected page. Static members reach the single
 * Instance set in Awake. Adds and removes go to the server first, and the local list changes only
 * when the reply's ErrorCode is 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Manager;
using Facebook.Unity;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using Language;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

namespace JallaRio.Controllers
{
    public class FriendsUiController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so a later Awake replaces it. The static methods other than Toggle
        /// dereference it without a null check.
        /// </summary>
        [HideInInspector]
        public static FriendsUiController Instance;
        /// <summary>
        /// True from Open until Hide. Toggle reads it to decide which way to go, and Hide reads it
        /// to send the closing analytics event only once.
        /// </summary>
        public static bool IsExpand;

        /// <summary>
        /// When true, the next Refresh clears it and fetches from the server instead of drawing
        /// rows. Open sets it, so every opening reloads the list.
        /// </summary>
        public static bool FriendsDataChanged;

        /// <summary>
        /// Prefab that Refresh clones when Content has fewer rows than the page needs.
        /// </summary>
        public FriendButtonController FriendButton;

        /// <summary>
        /// Only the SocialId values are read here, by FriendsSort, to decide which Facebook friends
        /// go on page 0.
        /// </summary>
        public static List<FriendData> FacebookFriendDatas = new List<FriendData>();
        /// <summary>
        /// Stays null until a fetch succeeds. Refresh treats null as not loaded and shows the
        /// refresh text instead of rows.
        /// </summary>
        [HideInInspector]
        public List<FriendData> FriendDatas;
        /// <summary>
        /// Its children are the friend rows in display order. The Facebook buttons are parented in
        /// after them while page 0 is shown.
        /// </summary>
        public RectTransform Content;

        public RectTransform FacebookInviteButton, FirstBindFacebookTip, FacebookLoginButton;

        private GameObject _panel;

        private Text _refreshText;
        private Text _refreshButtonText;

        /// <summary>
        /// Rebuilt by FriendsSort. Refresh draws from these list objects directly.
        /// </summary>
        private List<FriendData> _facebookFriendsDatas = new List<FriendData>();
        private List<FriendData> _inGameFriendsDatas = new List<FriendData>();

        /// <summary>
        /// 0 selects the Facebook page and 1 selects the in-game page. Refresh and the page buttons
        /// switch on it.
        /// </summary>
        private int _pageIndex;
		private Button _facebookFriendsButtonOn, _facebookFriendsButtonOff, _inGameFriendsButtonOn, _inGameFriendsButtonOff;

        private void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            _panel = transform.FindChild("Panel").gameObject;
            // The panel stays hidden until Show activates it.
            _panel.SetActive(false);

            _refreshText = transform.Find("Panel/RefreshText").GetComponent<Text>();
            _refreshText.GetComponent<LanguageText>().SetText("UI", "AcquireFailed", "获取好友信息失败");

            _refreshButtonText = transform.Find("Panel/RefreshText/Button/Text").GetComponent<Text>();
            _refreshButtonText.GetComponent<LanguageText>().SetText("UI", "Refresh", "Refresh");

			_facebookFriendsButtonOn = transform.FindChild("Panel/FacebookFriendsButtonOn").GetComponent<Button>();
			_facebookFriendsButtonOff = transform.FindChild("Panel/FacebookFriendsButtonOff").GetComponent<Button>();
			_inGameFriendsButtonOn = transform.FindChild("Panel/InGameFriendsButtonOn").GetComponent<Button>();
			_inGameFriendsButtonOff = transform.FindChild("Panel/InGameFriendsButtonOff").GetComponent<Button>();

			// Initial load. On success the lists are sorted, but nothing is drawn until Refresh
			// runs.
			Gateway.GetFriends(or =>
			{
				if (or.ErrorCode == 1)
				{
					FriendDatas = or.State;

                    FriendsSort();
                    // Without a stored socialId, FriendsSort puts every friend on page 1, so that
                    // page is chosen; with one, the Facebook page opens first.
                    _pageIndex = string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")) ? 1 : 0;
				}
				else
				{
					Debug.Log("get friends failed by " + or.ErrorCode);
				}
			});
        }

        /// <summary>
        /// Example with a socialId stored: a Facebook friend whose SocialId is in
        /// FacebookFriendDatas goes to page 0, while a Facebook friend not in it, or a friend on
        /// any other platform, goes to page 1. Without a socialId, every friend goes to page 1.
        /// Both lists are cleared first, so repeated calls don't duplicate entries.
        /// </summary>
        void FriendsSort()
        {
            _facebookFriendsDatas.Clear();
            _inGameFriendsDatas.Clear();
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
            {
                for (int i = 0; i < FriendDatas.Count; i++)
                {
                    _inGameFriendsDatas.Add(FriendDatas[i]);
                }
            }
            else
            {
                for (int i = 0; i < FriendDatas.Count; i++)
                {
                    if (FriendDatas[i].SocialPlatform == SocialPlatform.Facebook)
                    {
                        if (FacebookFriendDatas.Any(f => f.SocialId == FriendDatas[i].SocialId))
                        {
                            _facebookFriendsDatas.Add(FriendDatas[i]);
                        }
                        else
                        {
                            _inGameFriendsDatas.Add(FriendDatas[i]);
                        }
                    }
                    else
                    {
                        _inGameFriendsDatas.Add(FriendDatas[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by Guid and returns false while the list is not yet loaded.
        /// </summary>
        public static bool IsFriend(string guid)
        {
            return Instance.FriendDatas != null && Instance.FriendDatas.Any(f => f.Guid == guid);
        }

        /// <summary>
        /// Returns false when the list is not loaded or the Guid is not found. Otherwise it returns
        /// the friend's NeedHelp flag.
        /// </summary>
        public static bool NeedHelp(string guid)
        {
            if(Instance.FriendDatas == null)
                return false;
            var friend = Instance.FriendDatas.Find(f => f.Guid == guid);
            if(friend == null)
                return false;
            return friend.NeedHelp;
        }

        private void Show()
        {
            if (!_panel.activeInHierarchy)
            {
                _panel.SetActive(true);
            }
            // Slides to x = -213 over 0.3 s while scaling up to 1.1. The second scale tween starts
            // after the 0.3 s delay and returns to 1 in 0.1 s, so the bounce ends at 0.4 s.
            transform.rectTransform().DOAnchorPosX(-213f, 0.3f);
            transform.DOScale(new Vector3(1.1f, 1.1f, 1), 0.3f);
            transform.DOScale(Vector3.one, 0.1f).SetDelay(0.3f);
        }

        private void Hide(bool moveOut = false)
        {
            if (IsExpand)
            {
                AnalyticsManager.SceneEvent(false, "FriendScene");        
            }
            IsExpand = false;
            // x = 218 is the collapsed resting position and 368 pushes the panel further out. The
            // panel is deactivated only when the slide completes.
            transform.rectTransform().DOAnchorPosX(moveOut ? 368 : 218, 0.3f).OnComplete(() =>
                    {
                        _panel.SetActive(false);
                    });
        }

        /// <summary>
        /// Returns the new expanded state, or false when no instance exists yet.
        /// </summary>
        public static bool Toggle()
        {
            if (Instance == null) return false;

            if (IsExpand)
            {
                Instance.Hide();
                PlaySceneController.RightUiMoveBackEffect();
                PlaySceneController.OnFriendsSceneCollapsed();
            }
            else
            {
                Instance.Open();
                PlaySceneController.RightUiMoveOutEffect();
            }

            return IsExpand;
        }

        /// <summary>
        /// Hides to the farther x = 368 rather than the collapsed 218.
        /// </summary>
        public static void MoveOut()
        {
            Instance.Hide(true);
            PlaySceneController.OnFriendsSceneCollapsed(true);
        }

        /// <summary>
        /// Slides back to the collapsed x = 218 without opening the panel, so IsExpand is
        /// unchanged.
        /// </summary>
        public static void MoveIn()
        {
            Instance.transform.rectTransform().DOAnchorPosX(218, 0.3f);
            PlaySceneController.OnFriendsSceneMoveIn();
        }

        /// <summary>
        /// IsExpand is set before Show, and FriendsDataChanged is set just before Refresh, so the
        /// opening always triggers a server fetch before rows are drawn.
        /// </summary>
        void Open()
        {
            AnalyticsManager.SceneEvent(true, "FriendScene");
            TouchController.Fasten();
            IsExpand = true;
            Show();
            FriendsDataChanged = true;
            Refresh();
        }

        /// <summary>
        /// The callback fires before the lists are re-sorted, the rows redrawn and the success
        /// message shown. On failure only callback(false) runs.
        /// </summary>
        public static void RemoveFriend(string[] guid, Action<bool> callback = null)
        {

            Gateway.DeleteFriends(guid,or =>
            {
                if (or.ErrorCode == 1)
                {
                    // Matches are copied into a separate list first, because removing from
                    // FriendDatas while enumerating the Where query over it would throw.
                    var friendDatas = Instance.FriendDatas.Where(f => f.Guid.In(guid)).ToList();
                    for (int i = 0; i < friendDatas.Count; i++)
                    {
                        Instance.FriendDatas.Remove(friendDatas[i]);
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                    Instance.FriendsSort();
                    Instance.Refresh();
                    MessageBox.Show(LanguageService.GetFromFile("UI", "DeleteSuccess", "删除好友成功"));
                }
                else
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                }
            });
        }

        public void OnBtnFriendsClick()
        {
            Toggle();
        }
		public void OnFacebookInviteButtonClick()
		{
			FacebookController.Instance.Invite ();
		}

		public void OnFacebookLoginButtonClick()
		{
			// Toggle runs before the login call, so the panel state flips first.
			Toggle ();
			FacebookController.Instance.FacebookLogin ();
		}

		public void OnAddButtonClick()
		{
			PlaySceneController.PopupAddFrirndScene ();
		}
		public void OnFacebookFriendsButtonClick()
		{
            // Clicking the page that is already shown does nothing. Otherwise Refresh redraws with
            // the other list.
            if (_pageIndex == 0) return;
            _pageIndex = 0;
            Refresh();
		}
		public void OnCommonFriendsButtonClick()
        {
            if (_pageIndex == 1) return;
			_pageIndex = 1;
            Refresh();
		}

        public void OnRefreshButtonClick()
        {
        }

        /// <summary>
        /// Outcomes: a server error gives callback(false) with no message; an empty result gives an
        /// invalid-ID message and false; a duplicate gives the repeat message but still true; a new
        /// friend gives the success message and true. Only the first returned entry is used.
        /// </summary>
        private static void OnAddFriend(OperationResult<List<FriendData>> or, Action<bool> callback = null)
        {
            if (or.ErrorCode == 1)
            {
                if (or.State == null || or.State.Count == 0)
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "IDNotExist", "Invalid ID, please try a valid ID"));
                    if (callback != null)
                    {
                        callback(false);
                    }
                    return;
                }
                var friendData = or.State.FirstOrDefault();
                if (friendData != null)
                {
                    if (!AddFriendToList(friendData))
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "RepeatID", "You have alreay add this friend, try to get new friends!"));
                    }
                    else
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "AddSuccess", "Successfully Added!"));
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                    MessageBox.Show(LanguageService.GetFromFile("UI", "IDNotExist", "Invalid ID, please try a valid ID"));
                    Debugger.Debug("Do not get frienddata");
                }
            }
            else
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// isShortId only selects the Gateway endpoint. The array is passed on unchanged either
        /// way.
        /// </summary>
        public static void AddFriend(string[] shortId, bool isShortId = false, Action<bool> callback = null)
        {
            if (isShortId)
            {
                Gateway.AddFriendsByShortId(shortId, (or) =>
                {
                    OnAddFriend(or, callback);
                });
            }
            else
            {
                Gateway.AddFriends(shortId, (or) =>
                {
                    OnAddFriend(or, callback);
                });
            }
        }

        private static bool AddFriendToList(FriendData friendData)
        {
            // Duplicates are detected by Guid. A new friend is also removed from the
            // recommendations, and both page lists and the rows are rebuilt. With the list not
            // fetched yet, the server has the friend and the next fetch brings it in.
            if (Instance.FriendDatas == null)
            {
                RecommendManager.Remove(friendData.Guid);
                return true;
            }
            if (Instance.FriendDatas.FirstOrDefault(friend => friend.Guid == friendData.Guid) == null)
            {
                Instance.FriendDatas.Add(friendData);
                Instance.FriendsSort();
                Instance.Refresh();
                RecommendManager.Remove(friendData.Guid);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Three paths: a pending change fetches and returns; a missing list shows the refresh text
        /// and fetches; otherwise rows are drawn. Each successful fetch calls Refresh again, which
        /// now takes the drawing path because the flag was cleared. A failed fetch leaves the panel
        /// as it was.
        /// </summary>
        void Refresh()
        {
            if (FriendsDataChanged)
            {
                FriendsDataChanged = false;
                Gateway.GetFriends(new Action<OperationResult<List<FriendData>>>(or =>
                {
                    if (or.ErrorCode == 1)
                    {
                        FriendDatas = or.State;
                        FriendsSort();
                        Refresh();
                    }
                }));
                return;
            }

            if (FriendDatas == null)
            {
                // Shown only while the list is not loaded; the drawing path hides it.
                Instance._refreshText.gameObject.SetActive(true);

                Gateway.GetFriends(new Action<OperationResult<List<FriendData>>>(or =>
                {
                    if (or.ErrorCode == 1)
                    {
                        FriendDatas = or.State;
                        FriendsSort();
                        Refresh();
                    }
                }));
            }
            else
            {
                Instance._refreshText.gameObject.SetActive(false);

                List<FriendData> friendDatas = new List<FriendData>();

                if (_pageIndex == 0)
                {
					_facebookFriendsButtonOn.gameObject.SetActive (true);
					_inGameFriendsButtonOn.gameObject.SetActive (false);
                    friendDatas = _facebookFriendsDatas; 
                    // The social-network buttons placed after the rows last time are taken out
                    // first, so they are not reused as friend rows.
                    FacebookInviteButton.SetParent(this.transform);
                    FacebookLoginButton.SetParent(this.transform);
                    FirstBindFacebookTip.SetParent(this.transform);
                }
                else if (_pageIndex == 1)
                {
					_facebookFriendsButtonOn.gameObject.SetActive (false);
					_inGameFriendsButtonOn.gameObject.SetActive (true);

					friendDatas = _inGameFriendsDatas;

                    // The in-game page never shows the Facebook controls, so all three are hidden
                    // and taken out of Content.
                    FacebookInviteButton.gameObject.SetActive(false);
                    FacebookInviteButton.SetParent(this.transform);
                    FacebookLoginButton.gameObject.SetActive(false);
                    FacebookLoginButton.SetParent(this.transform);
                    FirstBindFacebookTip.gameObject.SetActive(false);
                    FirstBindFacebookTip.SetParent(this.transform);
                }

                // Read after the Facebook controls have been moved out, so it counts friend rows
                // only.
                int childCount = Content.childCount;

                // Existing rows are reused first. Example: with 5 children and 3 friends, rows 0–2
                // are re-initialized and rows 3–4 are hidden by the last loop. With 2 children and
                // 4 friends, rows 0–1 are reused and two rows are cloned.
                for (int i = 0; i < Math.Min(childCount, friendDatas.Count); i++)
                {
                    Debugger.Debug(friendDatas[i].SocialId + friendDatas[i].SocialPlatform);
                    var controller = Content.GetChild(i).GetComponent<FriendButtonController>();
                    controller.Initialize(friendDatas[i], _pageIndex);
                    if (!controller.gameObject.activeInHierarchy)
                    {
                        controller.gameObject.SetActive(true);
                    }
                }

                for (int i = childCount; i < friendDatas.Count; i++)
                {
                    // New rows are not explicitly activated, so they take their active state from
                    // the prefab.
                    FriendButtonController controller = Instantiate(FriendButton);
                    controller.transform.SetParent(Content, false);
                    controller.Initialize(friendDatas[i], _pageIndex);
                }

                for (int i = friendDatas.Count; i < childCount; i++)
                {
                    Content.GetChild(i).gameObject.SetActive(false);
                }

                if (_pageIndex == 0)
                {
                    if(FacebookController.Instance.IsLoggedIn)
                    {
                        FacebookInviteButton.gameObject.SetActive(true);
                        // The invite button is parented into Content after the row loops, so it
                        // sits after the friend rows.
                        FacebookInviteButton.SetParent(Content);
                        FacebookInviteButton.SetAsLastSibling();
                        FacebookLoginButton.gameObject.SetActive(false);
                        FirstBindFacebookTip.gameObject.SetActive(false);
                    }
                    else
                    {
                        FacebookInviteButton.gameObject.SetActive(false);
                        FacebookLoginButton.gameObject.SetActive(true);
                        FacebookLoginButton.SetParent(Content);
                        FacebookLoginButton.SetAsLastSibling();
                        FirstBindFacebookTip.gameObject.SetActive(true);
                        FirstBindFacebookTip.SetParent(Content);
                        FirstBindFacebookTip.SetAsLastSibling();
                    }
                    // Each row is 138 units tall, plus one extra slot for the Facebook controls
                    // after them and 20 units of padding. Example: 3 friends give 138 × 4 + 20 =
                    // 572.
                    Content.sizeDelta = new Vector2(Content.sizeDelta.x, (138 * (friendDatas.Count + 1)) + 20);
                }
                else if (_pageIndex == 1)
                {
                    // There is no extra slot on this page. Example: 3 friends give 138 × 3 + 20 =
                    // 434.
                    Content.sizeDelta = new Vector2(Content.sizeDelta.x, (138 * friendDatas.Count) + 20);
                }
            }

        }
    }
}
