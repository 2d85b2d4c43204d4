/*
 * Runs the private-chat screen. On activation it subscribes to gateway chat events and to named
 * EventController events, asks for player info on every stored contact, and opens the recent tab
 * or the ignore tab depending on whether the current contact is ignored. Contact rows are rebuilt
 * from ContactController's ContactList or IgnoreContactList on each tab switch.
 * ContactController's CurrentContactId is the shared selection that every button handler reads,
 * and _currentContact is the row whose chat history is shown. Sent text goes through the profanity
 * filter and the gateway, and is stored only on a success reply. OnDeactivated removes exactly the
 * subscriptions OnActivated adds, so the two must stay paired.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BarnStory.ProtoData;
using JallaRio.Controllers;
using JallaRio.Data;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient;
using Language;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.PrivateChat;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Components;
using JallaRio.Utility;
using DG.Tweening;

namespace Assets.Farm.PrivateChat
{
    /// <summary>
    /// Start caches UI references and wires the buttons. Setup for each opening lives in
    /// OnActivated and is undone in OnDeactivated.
    /// </summary>
    public class PrivateChatSceneController : BaseSceneController
    {
        /// <summary>
        /// Sizes for the selected tab (Big) and the unselected tab (Small). BtnRecentOnClick and
        /// BtnIgnoreOnClick swap these pairs between the contact tab and the ignore tab.
        /// </summary>
        private static readonly Vector2 BigBgSize = new Vector2(127.9f, 88.3f);
        private static readonly Vector2 BigListBtnSize = new Vector2(54f, 54f);
        private static readonly Vector2 SmallBgSize = new Vector2(89.3f, 66.8f);
        private static readonly Vector2 SmallListBtnSize = new Vector2(40f, 40f);
        private Transform _contactList;
        private Transform _contactListContent;
        private Transform _ignoreList;
        private Transform _ignoreListContent;
        private Transform _chatListContent;
        private RectTransform _panelRectTransform;
        private Text _name;
        private Button _btnClose;
        private Button _visitBtn;
        private Button _addFriendBtn;
        private Text _addFriendText;
        private Image _imageAddFriend;
        private Image _imageRemoveFriend;
        private Button _ignoreBtn;
        private Button _reportBtn;
        private Button _topBtn;
        private Button _bottomBtn;
        private InputField _inputBox;
        private Button _sendBtn;
        private Text _ignoreText;
        private Image _contactListBtn;
		private Image _contactListBg;
		private Image _ignoreListBtn;
	    private Image _ignoreListBg;
		/// <summary>
		/// Filled in Start from the two tab backgrounds' initial sprites. The contact tab's
		/// starting look is treated as "selected" and the ignore tab's as "unselected".
		/// </summary>
		private Sprite _bigListBgSpr;
		private Sprite _smallListBgSpr;

        private Button _btnNewChatWarn;
        private Text _textNewChatWarn;
        private Text _textNewChatMore;

        private Image _imgIgnore;
        private Image _imgCanIgnore;

        /// <summary>
        /// Static, so one copy is shared by every instance and is overwritten each time Start reads
        /// the button colours.
        /// </summary>
        private static Color _bigBtnColor;
        private static Color _smallBtnColor;

        /// <summary>
        /// Set from the "popGlobal" activation parameter, default false. When true, closing also
        /// calls PlaySceneController.OnChatSwitchClick.
        /// </summary>
        private bool _popGlobal;

        private Transform _chatBox;
        /// <summary>
        /// The contact row whose chat history is displayed. The scroll, new-chat and send handlers
        /// act on it. The list rebuilds, AddContactToList, RefreshOneContactCallBack and
        /// SetCurrentContact reassign it.
        /// </summary>
        private ContactItemController _currentContact;

        /// <summary>
        /// Guid that RefreshRecentContacts reselects after rebuilding the recent list. If it is
        /// null or names an ignored contact, the rebuild falls back to the first contact.
        /// </summary>
        [HideInInspector]
        public string CurrentContactGuidTemp = null;

        protected override void Start()
        {
            _panelRectTransform = transform.Find("Panel").rectTransform();
            _contactList = transform.FindChild("Panel/Contact/ContactList");
            _contactListContent = transform.FindChild("Panel/Contact/ContactList/Viewport/Content");
            _ignoreList = transform.FindChild("Panel/Contact/IgnoreList");
            _ignoreListContent = transform.FindChild("Panel/Contact/IgnoreList/Viewport/Content");
            _chatListContent = transform.FindChild("Panel/ChatBox/MessageGroup/Viewport/Content");

            _btnClose = transform.FindChild<Button>("Panel/BtnClose");
            _name = transform.FindChild<Text>("Panel/ChatBox/Name/Text");
            _visitBtn = transform.FindChild<Button>("Panel/ChatBox/Buttons/VisitBtn");
            _addFriendBtn = transform.FindChild<Button>("Panel/ChatBox/Buttons/AddFriendBtn");
            _addFriendText = transform.FindChild<Text>("Panel/ChatBox/Buttons/AddFriendBtn/Text");
            _imageAddFriend = transform.FindChild<Image>("Panel/ChatBox/Buttons/AddFriendBtn/AddFriend");
            _imageRemoveFriend = transform.FindChild<Image>("Panel/ChatBox/Buttons/AddFriendBtn/RemoveFriend");
            _ignoreBtn = transform.FindChild<Button>("Panel/ChatBox/Buttons/IgnoreBtn");
            _imgIgnore = transform.FindChild<Image>("Panel/ChatBox/Buttons/IgnoreBtn/ImgIgnore");
            _imgCanIgnore = transform.FindChild<Image>("Panel/ChatBox/Buttons/IgnoreBtn/ImgCancelIgnore");
            _reportBtn = transform.FindChild<Button>("Panel/ChatBox/Buttons/ReportBtn");
            _topBtn = transform.FindChild<Button>("Panel/ChatBox/MessageGroup/Scrollbar/TopBtn");
            _bottomBtn = transform.FindChild<Button>("Panel/ChatBox/MessageGroup/Scrollbar/BottomBtn");
            _inputBox = transform.FindChild<InputField>("Panel/ChatBox/InputBox");
            _sendBtn = transform.FindChild<Button>("Panel/ChatBox/SendBtn");
            _ignoreText = transform.FindChild<Text>("Panel/ChatBox/Buttons/IgnoreBtn/Text");
            _contactListBtn = transform.FindChild<Image>("Panel/Contact/Title/ContactListBg/ContactListBtn");
            _contactListBg = transform.FindChild<Image>("Panel/Contact/Title/ContactListBg");
            _ignoreListBtn = transform.FindChild<Image>("Panel/Contact/Title/IgnoreListBg/IgnoreListBtn");
            _ignoreListBg = transform.FindChild<Image>("Panel/Contact/Title/IgnoreListBg");
            _chatBox = transform.FindChild("Panel/ChatBox");

            _textNewChatWarn = transform.FindChild<Text>("Panel/ChatBox/NewChat/Content/TextNewChat");
            _textNewChatMore = transform.FindChild<Text>("Panel/ChatBox/NewChat/TextNewChatMore");

            // Throws so that a prefab with a missing node fails when the scene starts rather than
            // on the first click.
            if (_btnClose == null || _contactList == null || _name == null || _visitBtn == null ||
            _addFriendBtn == null || _ignoreBtn == null || _reportBtn == null || _topBtn == null ||
            _bottomBtn == null || _inputBox == null || _sendBtn == null || _addFriendText == null ||
            _ignoreText == null || _contactListBtn == null || _contactListBg == null || _ignoreListBtn == null
            || _ignoreListBg == null || _ignoreList == null || _chatBox == null || _textNewChatWarn == null)
            {
                throw new Exception("UI Components missing.");
            }

            // The tab look is sampled from the untouched initial state. Start must therefore run
            // before any tab switch restyles these images.
            _bigListBgSpr = _contactListBg.sprite;
            _smallListBgSpr = _ignoreListBg.sprite;
            _bigBtnColor = _contactListBtn.color;
            _smallBtnColor = _ignoreListBtn.color;
            if (_bigListBgSpr == null || _smallListBgSpr == null)
            {
                throw new Exception("UI Components missing");
            }

            _btnClose.onClick.AddListener(OnCloseClick);

            // A missing Text child only skips localisation. When the Text exists, it must carry a
            // LanguageText component.
            Text txt = _visitBtn.transform.FindChild<Text>("Text");
            if (txt != null)
            {
                txt.GetComponent<LanguageText>().SetText("UI", "Visit", "Visit");
            }
            _visitBtn.onClick.AddListener(OnVisitClick);

            _addFriendBtn.onClick.AddListener(OnAddFriendClick);
            _ignoreBtn.onClick.AddListener(OnIgnoreClick);
            txt = _reportBtn.transform.FindChild<Text>("Text");
            if (txt != null)
            {
                txt.GetComponent<LanguageText>().SetText("UI", "Report", "Report");
            }
            _reportBtn.onClick.AddListener(OnReportClick);

            txt = _sendBtn.transform.FindChild<Text>("Text");
            if (txt != null)
            {
                txt.GetComponent<LanguageText>().SetText("UI", "Send", "Send");
            }
            _sendBtn.onClick.AddListener(OnSendClick);

            // The cast requires the input field's placeholder graphic to be a Text.
            Text inputHold = (Text)_inputBox.placeholder;
            inputHold.GetComponent<LanguageText>().SetText("UI", "EnterMessage", "Enter message...");

            // This lookup comes after the null check above, so a missing NewChat button fails here
            // on AddListener instead.
            _btnNewChatWarn = transform.FindChild<Button>("Panel/ChatBox/NewChat/BtnNewChat");
            _btnNewChatWarn.onClick.AddListener(OnNewChatClick);

            _topBtn.onClick.AddListener(OnTopClick);
            _bottomBtn.onClick.AddListener(OnBottomClick);
            // Puts the panel in its off-screen, squashed start pose, so every entrance animation
            // starts from the same place.
            ResetUiPosition();
            base.Start();
        }

        protected override void OnActivated()
        {
            _popGlobal = GetParam("popGlobal", false);

            // The handler is attached before the request goes out, so replies are not missed. One
            // request carries all stored contact keys and is skipped when there are none.
            Gateway.ChatPlayerInfoReceived += ChatPlayerInfoReceived;
            if (ContactController.GetInstance().ContactList.Length() > 0)
            {
                Gateway.ChatPlayerInfo(ContactController.GetInstance().ContactList.keyList.ToArray());   
            }
            Gateway.ChatMessageReceived += HandleMessageReceived;
            ContactController.GetInstance().CurrentPrivateChatState = ContactController.PrivateChatState.PrivateChatIng;
            // ResetParam runs on every stored contact before either list is built for this
            // opening.
            foreach (KeyValuePair<string, ContactData> pair in ContactController.GetInstance().ContactList.dictionary)
            {
                pair.Value.ResetParam();
            }
            // The unread counter and the new-message banner are cleared on every opening.
            ContactController.GetInstance().ChatNeedShowCountCurrent = 0;
            _btnNewChatWarn.transform.parent.gameObject.SetActive(false);
            // A current contact that is ignored yields null, so the recent list will fall back to
            // its first entry. Otherwise the current id is remembered, and it is null when nothing
            // is selected.
            CurrentContactGuidTemp =
                ContactController.GetInstance().CurrentContactId != null &&
                ContactController.GetInstance().CurrentContact.IsIgnore
                    ? null
                    : ContactController.GetInstance().CurrentContactId;
            // Opens the tab that matches the current contact. With no current contact, neither tab
            // method runs here.
            if (ContactController.GetInstance().CurrentContact != null)
            {
                if (ContactController.GetInstance().CurrentContact.IsIgnore)
                {
                    BtnIgnoreOnClick();
                }
                else
                {
                    BtnRecentOnClick();
                }
            }

            AddEvent();
            // Reset must come before the tweens, otherwise the animation would start from wherever
            // the panel was left.
            ResetUiPosition();
            UiMoveOutEffects();
            base.OnActivated();
        }

        private void ResetUiPosition()
        {
            _panelRectTransform.localPosition = new Vector3(0, -920f, 0);
            _panelRectTransform.localScale = new Vector3(0.35f, 0.75f, 1f);
        }

        private void UiMoveOutEffects()
        {
            // Timeline from the moment of the call: 0 to 0.3 s rises from y=-920 to y=0 and grows
            // from (0.35, 0.75) to full scale. 0.3 to 0.4 s overshoots to y=30 and scale 1.05. 0.4
            // to 0.5 s settles back to y=0 and scale 1.
            _panelRectTransform.DOLocalMoveY(0f, 0.3f);
            _panelRectTransform.DOScale(Vector3.one, 0.3f);
            _panelRectTransform.DOLocalMoveY(30f, 0.1f).SetDelay(0.3f);
            _panelRectTransform.DOScale(new Vector3(1.05f, 1.05f, 1f), 0.1f).SetDelay(0.3f);
            _panelRectTransform.DOLocalMoveY(0f, 0.1f).SetDelay(0.4f);
            _panelRectTransform.DOScale(Vector3.one, 0.1f).SetDelay(0.4f);
        }

        /// <summary>
        /// Every reply is stored through UpdateContactInfo. Only a reply for the current contact
        /// also refreshes the chat header and the highlighted row.
        /// </summary>
        private void ChatPlayerInfoReceived(PlayerInfo info)
        {
            ContactController.GetInstance().UpdateContactInfo(info);
            if (info.Guid == ContactController.GetInstance().CurrentContactId)
            {
                RefreshContactUiInfo();
                if (_currentContact != null)
                {
                    _currentContact.SetContact(ContactController.GetInstance().CurrentContact);
                }
            }
        }

        private void AddEvent()
        {
            EventController.GetInstance().AddEvent("RefreshContactList", RefreshContactListCallBack);
            EventController.GetInstance().AddEvent("AddNewContact",AddANewChatCallBack);
            EventController.GetInstance().AddEvent("RefreshIgnoreList", RefreshIgnoreListCallBack);
            EventController.GetInstance().AddEvent("RefreshOneContactInfo", RefreshOneContactCallBack);
            EventController.GetInstance().AddEvent("GetFacebookAvatarSuccess", GetFacebookAvatarSuccessCallBack);
            EventController.GetInstance().AddEvent("RefreshNewChatWar", RefreshNewChatWarCallBack);
        }

        /// <summary>
        /// args is the preview text, and null hides the banner. The check reads the button's
        /// activeInHierarchy, but the code toggles the parent NewChat node. When the localised
        /// prefix plus args is wider than 430 preferred units, the overflow marker TextNewChatMore
        /// is shown as well. For example, a preview measuring 500 shows the marker and one
        /// measuring 300 hides it.
        /// </summary>
        private void RefreshNewChatWarCallBack(string strEvent, string args)
        {
            if (!_btnNewChatWarn.gameObject.activeInHierarchy)
            {
                _btnNewChatWarn.transform.parent.gameObject.SetActive(true);
            }
            if (args != null)
            {
                string newChatWarn = LanguageService.GetFromFile("UI", "NewMessage", "新消息：") + args;
                _textNewChatWarn.text = newChatWarn;
                if (_textNewChatWarn.preferredWidth > 430)
                {
                    _textNewChatMore.gameObject.SetActive(true);
                }
                else
                {
                    _textNewChatMore.gameObject.SetActive(false);
                }
            }
            else
            {
                HideNewChat();
            }
        }

        /// <summary>
        /// args is a contact guid. For the player's own guid, only bubbles sent by Me are updated
        /// and the method returns.
        /// </summary>
        private void GetFacebookAvatarSuccessCallBack(string strEvent, string args)
        {
            if (args == ContactController.GetInstance().ContactMe.Guid)
            {
                List<PrivateChatOwnAndYourItemController> list =
                    _chatListContent.GetComponentsInChildren<PrivateChatOwnAndYourItemController>().ToList();
                if (list.Count > 0)
                {
                    foreach (PrivateChatOwnAndYourItemController script in list.FindAll(p => p.Sender == ChatSender.Me))
                    {
                        script.SetFacebookAvatar(args);
                    }
                }
                return;
            }
            // For another contact, the row at GetGuidIndex in whichever list holds that contact is
            // updated. That index must match the sibling order of the rows currently built.
            ContactData data = ContactController.GetInstance().ContactList.getValue(args);
            if (data.IsIgnore)
            {
                _ignoreListContent.GetChild(ContactController.GetInstance().GetGuidIndex(args)).GetComponent<ContactItemController>().ShowFacebookAvatar();
            }
            else
            {
                _contactListContent.GetChild(ContactController.GetInstance().GetGuidIndex(args)).GetComponent<ContactItemController>().ShowFacebookAvatar();
            }
            // Bubbles from the other side are updated only when the avatar belongs to the contact
            // whose chat is open.
            if (args == ContactController.GetInstance().CurrentContactId)
            {
                List<PrivateChatOwnAndYourItemController> list =
                    _chatListContent.GetComponentsInChildren<PrivateChatOwnAndYourItemController>().ToList();
                if (list.Count > 0)
                {
                    foreach (PrivateChatOwnAndYourItemController script in list.FindAll(p => p.Sender != ChatSender.Me))
                    {
                        script.SetFacebookAvatar(args);
                    }
                }
            }
        }

        /// <summary>
        /// args has the form "guid,currentIndex,newIndex". A wrong field count logs and returns, an
        /// empty guid returns silently, and non-numeric indexes make int.Parse throw.
        /// </summary>
        private void RefreshOneContactCallBack(string strEvent, string args)
        {
            string[] array = args.Split(',');
            if (array.Length != 3)
            {
                Debugger.Debug("刷新单个联系人参数传递有误");
                return;
            }
            if (string.IsNullOrEmpty(array[0]))
            {
                return;
            }
            ContactData data = ContactController.GetInstance().ContactList.getValue(array[0]);
            RefreshContactUiInfo();
            // A contact without a row gets its model list re-sorted and a new row inserted at the
            // top by AddContactToList. That new row also becomes _currentContact.
            if (!data.IsShowing)
            {
                if (ContactController.GetInstance().ContactList.getValue(array[0]).IsIgnore)
                {
                    ContactController.GetInstance().SortIgnoreContactList();
                }
                else
                {
                    ContactController.GetInstance().SortContactList();
                }
                AddContactToList(data);
            }
            else
            {
                // A contact that already has a row gets that row updated in place and moved. For
                // example, "abc,3,0" refreshes child 3 and makes it child 0. Negative indexes are
                // rejected with a log.
                int currentIndex;
                int newIndex;
                if (data.IsIgnore)
                {
                    currentIndex = int.Parse(array[1]);
                    newIndex = int.Parse(array[2]);
                    if (currentIndex < 0 || newIndex < 0)
                    {
                        Debugger.Debug("联系人当前下标参数传递有误");
                        return;
                    }
                    _ignoreListContent.GetChild(currentIndex).GetComponent<ContactItemController>().SetContact(data);
                    if (data.Guid == ContactController.GetInstance().CurrentContactId)
                    {
                        // The row stays tracked as the open chat when the event concerns the
                        // selected contact.
                        _currentContact = _ignoreListContent.GetChild(currentIndex).GetComponent<ContactItemController>();
                    }
                    if (currentIndex != newIndex)
                    {
                        _ignoreListContent.GetChild(int.Parse(array[1])).SetSiblingIndex(newIndex);
                    }
                }
                else
                {
                    currentIndex = int.Parse(array[1]);
                    newIndex = int.Parse(array[2]);
                    if (currentIndex < 0 || newIndex < 0)
                    {
                        Debugger.Debug("联系人当前下标参数传递有误");
                        return;
                    }
                    _contactListContent.GetChild(currentIndex).GetComponent<ContactItemController>().SetContact(data);
                    if (data.Guid == ContactController.GetInstance().CurrentContactId)
                    {
                        _currentContact = _contactListContent.GetChild(currentIndex).GetComponent<ContactItemController>();
                    }
                    if (currentIndex != newIndex)
                    {
                        _contactListContent.GetChild(int.Parse(array[1])).SetSiblingIndex(newIndex);
                    }
                }
                // The model list is re-sorted after the row is moved, so GetGuidIndex reflects the
                // new order for later events.
                if (ContactController.GetInstance().ContactList.getValue(array[0]).IsIgnore)
                {
                    ContactController.GetInstance().SortIgnoreContactList();
                }
                else
                {
                    ContactController.GetInstance().SortContactList();
                }
            }
        }

        /// <summary>
        /// Any "RefreshContactList" event switches to the recent tab and rebuilds it, whatever args
        /// holds.
        /// </summary>
        private void RefreshContactListCallBack(string strEvent, string args)
        {
            BtnRecentOnClick();
        }

        /// <summary>
        /// args is an index into the current contact's ChatList. That message is appended to the
        /// open chat view. Empty or non-numeric args are ignored.
        /// </summary>
        private void AddANewChatCallBack(string strEvent, string args)
        {
            if (string.IsNullOrEmpty(args))
            {
                return;
            }
            int newChatIndex;
            if (int.TryParse(args, out newChatIndex))
            {
                _currentContact.AddAChatToChatList(ContactController.GetInstance().CurrentContact.ChatList[newChatIndex]);
            }
        }

        /// <summary>
        /// With no selection, every chat box child except NewChat is hidden and only the Bg
        /// background is shown again. Otherwise all children are shown, and the name, the ignore
        /// toggle and the friend toggle are set from the current contact.
        /// </summary>
        private void RefreshContactUiInfo()
        {
            if (ContactController.GetInstance().CurrentContactId == null)
            {
                SetAllChildVisible(_chatBox);
                _chatBox.FindChild("Bg").gameObject.SetActive(true);
                return;
            }
            SetAllChildVisible(_chatBox, true);
            _name.text = ContactController.GetInstance().CurrentContact.Name;
            if (ContactController.GetInstance().CurrentContact.IsIgnore)
            {
                _ignoreText.text = LanguageService.GetFromFile("UI", "Unignore", "取消屏蔽");
                _imgCanIgnore.gameObject.SetActive(true);
                _imgIgnore.gameObject.SetActive(false);
            }
            else
            {
                _ignoreText.text = LanguageService.GetFromFile("UI", "Ignore", "屏蔽");
                _imgCanIgnore.gameObject.SetActive(false);
                _imgIgnore.gameObject.SetActive(true);
            }

            // The friend icon and label show the action the button will take next.
            // OnAddFriendClick sets the same three elements.
            if (FriendsUiController.IsFriend(ContactController.GetInstance().CurrentContactId))
            {
                _imageRemoveFriend.gameObject.SetActive(true);
                _imageAddFriend.gameObject.SetActive(false);
                _addFriendText.text = LanguageService.GetFromFile("UI", "DeleteFriend", "删除好友");
            }
            else
            {
                _imageRemoveFriend.gameObject.SetActive(false);
                _imageAddFriend.gameObject.SetActive(true);
                _addFriendText.text = LanguageService.GetFromFile("UI", "AddFriend", "添加好友");
            }
        }

        /// <summary>
        /// Children named "NewChat" are skipped, so only the banner's own handlers change its
        /// visibility. The default hides the other children.
        /// </summary>
        private void SetAllChildVisible(Transform parent, bool visible = false)
        {
            if (parent == null)
            {
                return;
            }
            for (int i = 0; i < parent.childCount; i++)
            {
                if (parent.GetChild(i).name != "NewChat")
                {
                    parent.GetChild(i).gameObject.SetActive(visible);   
                }
            }
        }

        /// <summary>
        /// Any "RefreshIgnoreList" event switches to the ignore tab and rebuilds it.
        /// </summary>
        private void RefreshIgnoreListCallBack(string strEvent, string args)
        {
            BtnIgnoreOnClick();
        }

        private void RemoveEvent()
        {
            EventController.GetInstance().RemoveEvent("RefreshContactList", RefreshContactListCallBack);
            EventController.GetInstance().RemoveEvent("AddNewContact", AddANewChatCallBack);
            EventController.GetInstance().RemoveEvent("RefreshIgnoreList", RefreshIgnoreListCallBack);
            EventController.GetInstance().RemoveEvent("RefreshOneContactInfo", RefreshOneContactCallBack);
            EventController.GetInstance().RemoveEvent("GetFacebookAvatarSuccess", GetFacebookAvatarSuccessCallBack);
            EventController.GetInstance().RemoveEvent("RefreshNewChatWar", RefreshNewChatWarCallBack);
        }

        /// <summary>
        /// Only Private messages are handled here. LastReadMessageTimeStamp only moves forward: a
        /// message stamped older than the stored value leaves it unchanged. Storing the message is
        /// then handed to ContactController.
        /// </summary>
        private void HandleMessageReceived(byte cmd, MessagePackage messagePackage)
        {
            MessageType messageType = (MessageType)cmd;
            switch (messageType)
            {
                case MessageType.Private:
                    {
                        if (GameDataManager.MyGameData.LastReadMessageTimeStamp < messagePackage.Timestamp)
                        {
                            GameDataManager.MyGameData.LastReadMessageTimeStamp = messagePackage.Timestamp;
                        }
                        NewPrivateChatMessageDeal(messagePackage);
                        break;
                    }
                default:
                    break;
            }
        }

        private void NewPrivateChatMessageDeal(MessagePackage messagePackage)
        {
            ContactController.GetInstance().NewPrivateChatMessageDeal(messagePackage);
        }

        protected override void OnDeactivated()
        {
            Gateway.ChatPlayerInfoReceived -= ChatPlayerInfoReceived;
            Gateway.ChatMessageReceived -= HandleMessageReceived;
            RemoveEvent();
            base.OnDeactivated();
        }

        /// <summary>
        /// ExitPrivateChat runs first. When the screen was opened with popGlobal, the global chat
        /// switch is triggered before this screen closes.
        /// </summary>
        private void OnCloseClick()
        {
            ContactController.GetInstance().ExitPrivateChat();
            if (_popGlobal)
            {
                PlaySceneController.Instance.OnChatSwitchClick();
            }
            Close(false);
        }

        /// <summary>
        /// Choosing to visit the farm already being visited just closes chat instead of navigating
        /// to the same VisitorScene again.
        /// </summary>
        private void OnVisitClick()
        {
            if (ContactController.GetInstance().CurrentContactId == null)
            {
                return;
            }
            if (GameDataManager.VisitorMode && GameDataManager.GameData.DataId == ContactController.GetInstance().CurrentContactId)
            {
                OnCloseClick();
                return;
            }
            // VisitorScene receives the contact's id as VisitID and its display name as VisitName.
            NavigateTo("VisitorScene", new Dictionary<string, object>() { { "VisitID", ContactController.GetInstance().CurrentContactId },
                    { "VisitName", ContactController.GetInstance().CurrentContact.Name } });
        }


        private void OnAddFriendClick()
        {
            if (ContactController.GetInstance().CurrentContactId == null)
            {
                return;
            }
            // The friend toggle flips icons and text right after calling Add/RemoveFriend, without
            // waiting for any result from FriendsUiController.
            if (FriendsUiController.IsFriend(ContactController.GetInstance().CurrentContactId))
            {
                FriendsUiController.RemoveFriend(new[] { ContactController.GetInstance().CurrentContactId });
                _imageRemoveFriend.gameObject.SetActive(false);
                _imageAddFriend.gameObject.SetActive(true);
                _addFriendText.text = LanguageService.GetFromFile("UI", "AddFriend", "添加好友");
            }
            else
            {
                FriendsUiController.AddFriend(new[] { ContactController.GetInstance().CurrentContactId });
                _imageRemoveFriend.gameObject.SetActive(true);
                _imageAddFriend.gameObject.SetActive(false);
                _addFriendText.text = LanguageService.GetFromFile("UI", "DeleteFriend", "删除好友");
            }
        }

        private void OnIgnoreClick()
        {
            if (ContactController.GetInstance().CurrentContactId == null)
            {
                return;
            }
            // Un-ignoring clears the flag, drops the contact from IgnoreContactList and appends a
            // system notice stamped with UtcNow ticks. It also sets LastContactTime to that stamp
            // so the contact sorts with the newest, and stores the guid so the rebuilt recent list
            // reselects it.
            if (ContactController.GetInstance().CurrentContact.IsIgnore)
            {
                ContactController.GetInstance().CurrentContact.IsIgnore = false;
                ContactController.GetInstance().IgnoreContactList.Remove(
                    ContactController.GetInstance().CurrentContactId);
                ChatContentData newChatContentData = new ChatContentData
                {
                    ChatContent = LanguageService.GetFromFile("UI", "CancelIgnore", "已取消对该玩家的屏蔽，可正常进行聊天"),
                    HaveShown = true,
                    Sender = ChatSender.System,
                    ChatTime = DateTime.UtcNow.Ticks
                };
                ContactController.GetInstance().CurrentContact.ChatList.Add(
                    newChatContentData);
                ContactController.GetInstance().CurrentContact.LastContactTime = newChatContentData.ChatTime;
                CurrentContactGuidTemp = ContactController.GetInstance().CurrentContactId;
                BtnRecentOnClick();
            }
            else
            {
                // Ignoring marks every stored message as shown so nothing counts as unread, stamps
                // IgnoreTime with local-time ticks and adds the contact to IgnoreContactList.
                ContactController.GetInstance().CurrentContact.IsIgnore = true;
                foreach (ChatContentData data in ContactController.GetInstance().CurrentContact.ChatList)
                {
                    data.HaveShown = true;
                }
                ContactController.GetInstance().CurrentContact.IgnoreTime =
                    DateTime.Now.Ticks;
                ContactController.GetInstance().IgnoreContactList.Add(ContactController.GetInstance().CurrentContactId, ContactController.GetInstance().CurrentContact);
                // Another contact is then selected. If none remains, the recent tab is rebuilt and
                // shows no selection.
                ContactController.GetInstance().SelectCurrentContactWithIndex(0);
                if (ContactController.GetInstance().CurrentContactId == null)
                {
                    BtnRecentOnClick();
                    return;
                }
                // DestroyImmediate removes the ignored row now, while Destroy would only act at
                // the end of the frame. The index from GetGuidIndex sent in the event therefore
                // lines up with the remaining children. Current and new index are equal, so the
                // row is refreshed without moving.
                DestroyImmediate(_currentContact.gameObject);
                EventController.GetInstance().SendEvent("RefreshOneContactInfo",
                    ContactController.GetInstance().CurrentContactId + "," +
                    ContactController.GetInstance().GetGuidIndex(ContactController.GetInstance().CurrentContactId) + "," +
                    ContactController.GetInstance().GetGuidIndex(ContactController.GetInstance().CurrentContactId));
                RefreshContactUiInfo();
                // _currentContact here is the row reassigned by the RefreshOneContactInfo handler
                // for the newly selected contact.
                _currentContact.RefreshChatList();
            }
        }

        private void OnReportClick()
        {
            // Placeholder {3} comes first, so VIP players get a "[VIP]" prefix before the subject.
            // Short id, platform and app version follow. The body is left empty.
            string subject = string.Format("{3}Barn Story Report - {0}-{1}-{2}", GameDataManager.MyPlayerData.ShortId,
                PackageManager.GetPlatform(), Application.version, GameDataManager.Vip ? "[VIP]" : string.Empty);
            PackageManager.ContactUs(GameDataManager.Email, subject, string.Empty);
        }

        /// <summary>
        /// In a ScrollRect, a normalised position of 1 is the top and 0 is the bottom.
        /// </summary>
        private void OnTopClick()
        {
            if (_currentContact != null)
            {
                _currentContact.SetScrollRectValue(1f);
            }
        }

        private void OnBottomClick()
        {
            if (_currentContact != null)
            {
                _currentContact.SetScrollRectValue(0f);
            }
        }

        private void OnSendClick()
        {
			// Players with no name, or the default name "player" in any case with spaces around
			// it, get the rename popup with State "Chat" instead of sending. For example, " Player
			// " trims and lowercases to "player" and is blocked.
			if (string.IsNullOrEmpty(GameDataManager.MyPlayerData.Name) ||
					GameDataManager.MyPlayerData.Name.Trim().ToLower() == "player")
			{
                Popup("ChangeNameTipScene", new Dictionary<string, object> { { "State", "Chat" } });
                return;
            }

            string validMessage;
            // The check runs on the filtered text, so input that the filter reduces to empty is
            // rejected with the same message as empty input.
            if (!ValidateMessage(out validMessage))
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "MessageCantBeEmpty", "Can't send empty message."));
                return;
            }
           
			NewMessageSendToPlayer(ContactController.GetInstance().CurrentContactId, validMessage);
        }

        /// <summary>
        /// Scrolls the open chat to the newest message, marks the new messages read and hides the
        /// banner.
        /// </summary>
        private void OnNewChatClick()
        {
            _currentContact.SetScrollRectValue(0f);
            _currentContact.NewMsgIsRead();
            _btnNewChatWarn.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides the banner only when the button is active in the hierarchy, which needs the parent
        /// NewChat node to be active too.
        /// </summary>
        public void HideNewChat()
        {
            if (_btnNewChatWarn.gameObject.activeInHierarchy)
            {
                _btnNewChatWarn.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Goes through the event bus to RefreshNewChatWarCallBack, so passing null hides the
        /// banner instead of showing it.
        /// </summary>
        public void ShowNewChat(string newChatContent)
        {
            EventController.GetInstance().SendEvent("RefreshNewChatWar", newChatContent);
        }

        /// <summary>
        /// The message is stored only inside the gateway callback. Any ErrorCode other than 1
        /// returns early, adds nothing to the chat and leaves the input text in place.
        /// </summary>
        private void NewMessageSendToPlayer(string guid, string message)
        {
            Gateway.ChatMessageToPlayer(guid, message, (res) =>
            {
                if (res.ErrorCode != 1)
                {
                    return;
                }
                ChatContentData data = new ChatContentData();
                data.ChatContent = message;
                data.Sender = ChatSender.Me;
                // The server timestamp is used for ordering, and LastContactTime is moved to it so
                // the contact sorts as most recent.
                data.ChatTime = res.Timestamp;
                data.HaveShown = true;
                ContactController.GetInstance().ContactList.getValue(guid).ChatList.Add(data);
                ContactController.GetInstance().ContactList.getValue(guid).LastContactTime = res.Timestamp;
                _inputBox.text = string.Empty;
                // Writing to an ignored contact un-ignores them. The system notice gets Timestamp
                // + 1 so it sorts directly after the sent message.
                if (ContactController.GetInstance().CurrentContact.IsIgnore)
                {
                    ContactController.GetInstance().CurrentContact.IsIgnore = false;
                    ContactController.GetInstance().IgnoreContactList.Remove(
                        ContactController.GetInstance().CurrentContactId);
                    data = new ChatContentData
                    {
                        ChatContent = LanguageService.GetFromFile("UI", "CancelIgnore", "已取消对该玩家的屏蔽，可正常进行聊天"),
                        HaveShown = true,
                        Sender = ChatSender.System,
                        ChatTime = res.Timestamp + 1
                    };
                    ContactController.GetInstance().CurrentContact.ChatList.Add(
                        data);
                    ContactController.GetInstance().CurrentContact.LastContactTime = data.ChatTime;
                    CurrentContactGuidTemp = ContactController.GetInstance().CurrentContactId;
                    BtnRecentOnClick();
                }
                else
                {
                    // The recent list is forced visible, and the event moves the row from its
                    // current index to index 0. The new bubble is then appended to the open chat.
                    _contactList.gameObject.SetActive(true);
                    _ignoreList.gameObject.SetActive(false);
                    EventController.GetInstance().SendEvent("RefreshOneContactInfo",
                        ContactController.GetInstance().CurrentContactId + "," +
                        ContactController.GetInstance().GetGuidIndex(ContactController.GetInstance().CurrentContactId) + "," + 0);
                    _currentContact.AddAChatToChatList(data);
                }
            });
        }

        /// <summary>
        /// validMessage receives the filtered text. The check is only whether that result is
        /// non-empty.
        /// </summary>
        private bool ValidateMessage(out string validMessage)
        {
            validMessage = Global.ProfanityFilter(_inputBox.text);
            return !string.IsNullOrEmpty(validMessage);
        }

        public ContactItemController GetCurrentContact()
        {
            return _currentContact;
        }

        public void SetCurrentContact(ContactItemController contact)
        {
            _currentContact = contact;
        }

        /// <summary>
        /// Does nothing unless the recent list is active. Destroy is deferred to the end of the
        /// frame, so the loop over childCount still reaches every old row.
        /// </summary>
        private void RefreshRecentContacts(bool refreshChatList = true)
        {
            if (!_contactList.gameObject.activeInHierarchy)
            {
                return;
            }
            if (_contactListContent.childCount > 0)
            {
                for (int i = 0; i < _contactListContent.childCount; i++)
                {
                    Destroy(_contactListContent.GetChild(i).gameObject);
                }
            }
            ContactController.GetInstance().SortContactList();
            // Falls back to the first contact when nothing is remembered or the remembered contact
            // is now ignored. Otherwise the remembered guid becomes the current contact again.
            if (CurrentContactGuidTemp == null ||
                ContactController.GetInstance().ContactList.getValue(CurrentContactGuidTemp).IsIgnore)
            {
                ContactController.GetInstance().SelectCurrentContactWithIndex(0);
                CurrentContactGuidTemp = ContactController.GetInstance().CurrentContactId;
            }
            else
            {
                ContactController.GetInstance().CurrentContactId = CurrentContactGuidTemp;
            }
            // Ignored contacts get no row here. The first row built becomes _currentContact when
            // none is set, and the row for the current contact replaces it. Its chat history is
            // redrawn only when refreshChatList is true.
            for (int i = 0; i < ContactController.GetInstance().ContactList.Length(); i++)
            {
                ContactData data = ContactController.GetInstance().ContactList.getValueByIndex(i);
                if (ContactController.GetInstance().IgnoreContactList.ContainsKey(data.Guid))
                {
                    continue;
                }
                GameObject prefab = PrefabManager.AbInstantiate<GameObject>("Prefabs/PrivateChat/Recent", "Recent", "Prefabs/PrivateChat/Recent", _contactListContent);
                prefab.SetActive(true);
                var item = prefab.GetComponent<ContactItemController>();
                if (item != null)
                {
                    if (_currentContact == null)
                    {
                        _currentContact = item;
                    }
                    item.SetContact(data);
                    if (ContactController.GetInstance().CurrentContact != null &&
                        ContactController.GetInstance().CurrentContact == data)
                    {
                        _currentContact = item;
                        if (refreshChatList)
                        {
                            _currentContact.RefreshChatList();
                        }
                    }
                }
                // IsShowing is set for every contact walked in this loop except ignored ones,
                // which are skipped earlier. RefreshOneContactCallBack uses the flag to choose
                // between adding a row and moving one.
                data.IsShowing = true;
            }
            RefreshContactUiInfo();
        }

        /// <summary>
        /// Always instantiates under the recent list's content and makes the new row the open chat.
        /// The default index 0 puts it at the top, and a negative index leaves it last.
        /// </summary>
        public void AddContactToList(ContactData contact, int index = 0)
        {
            GameObject prefab = PrefabManager.AbInstantiate<GameObject>("Prefabs/PrivateChat/Recent", "Recent", "Prefabs/PrivateChat/Recent", _contactListContent);
            prefab.SetActive(true);
            var item = prefab.GetComponent<ContactItemController>();
            _currentContact = item;
            item.SetContact(contact);
            if (index >= 0)
            {
                item.transform.SetSiblingIndex(index);
            }
            contact.IsShowing = true;
        }

        /// <summary>
        /// Restyles both tabs to show the recent list as selected and leaves an ignored selection.
        /// It then clears the chat bubbles and marks every contact unshown before rebuilding with
        /// the chat history redrawn.
        /// </summary>
        public void BtnRecentOnClick()
        {
            _contactList.gameObject.SetActive(true);
            _ignoreList.gameObject.SetActive(false);
            _contactListBg.rectTransform.sizeDelta = BigBgSize;
            _contactListBtn.rectTransform.sizeDelta = BigListBtnSize;
            _ignoreListBg.rectTransform.sizeDelta = SmallBgSize;
            _ignoreListBtn.rectTransform.sizeDelta = SmallListBtnSize;
            _ignoreListBg.sprite = _smallListBgSpr;
            _contactListBg.sprite = _bigListBgSpr;
            _ignoreListBtn.color = _smallBtnColor;
            _contactListBtn.color = _bigBtnColor;
            if (ContactController.GetInstance().CurrentContactId != null && ContactController.GetInstance().CurrentContact.IsIgnore)
            {
                ContactController.GetInstance().SelectCurrentContactWithIndex(0);
            }
            for (int i = 0; i < _chatListContent.childCount; i++)
            {
                Destroy(_chatListContent.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, ContactData> pair in ContactController.GetInstance().ContactList.dictionary)
            {
                pair.Value.IsShowing = false;
            }
            RefreshRecentContacts(true);
        }

        /// <summary>
        /// Mirror of BtnRecentOnClick for the ignore list.
        /// </summary>
        public void BtnIgnoreOnClick()
        {
            _contactList.gameObject.SetActive(false);
            _ignoreList.gameObject.SetActive(true);
            _contactListBg.rectTransform.sizeDelta = SmallBgSize;
            _contactListBtn.rectTransform.sizeDelta = SmallListBtnSize;
            _ignoreListBg.rectTransform.sizeDelta = BigBgSize;
            _ignoreListBtn.rectTransform.sizeDelta = BigListBtnSize;
            _ignoreListBg.sprite = _bigListBgSpr;
            _contactListBg.sprite = _smallListBgSpr;
            _ignoreListBtn.color = _bigBtnColor;
            _contactListBtn.color = _smallBtnColor;
            // The condition amounts to "no current contact, or the current contact is not
            // ignored". Either way, the first ignored contact is selected.
            if ((ContactController.GetInstance().CurrentContactId != null && !ContactController.GetInstance().CurrentContact.IsIgnore) ||
                ContactController.GetInstance().CurrentContactId == null)
            {
                ContactController.GetInstance().SelectCurrentIgnoreWithIndex(0);
            }
            for (int i = 0; i < _chatListContent.childCount; i++)
            {
                Destroy(_chatListContent.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, ContactData> pair in ContactController.GetInstance().ContactList.dictionary)
            {
                pair.Value.IsShowing = false;
            }
            RefreshIgnoreContacts();
        }

        /// <summary>
        /// Mirror of RefreshRecentContacts over IgnoreContactList. Every entry gets a row, and the
        /// current contact's chat history is always redrawn.
        /// </summary>
        private void RefreshIgnoreContacts()
        {
            if (!_ignoreList.gameObject.activeInHierarchy)
            {
                return;
            }
            if (_ignoreListContent.childCount > 0)
            {
                for (int i = 0; i < _ignoreListContent.childCount; i++)
                {
                    Destroy(_ignoreListContent.GetChild(i).gameObject);
                }
            }
            ContactController.GetInstance().SortIgnoreContactList();
            if (ContactController.GetInstance().CurrentContactId != null && !ContactController.GetInstance().CurrentContact.IsIgnore)
            {
                ContactController.GetInstance().SelectCurrentIgnoreWithIndex(0);
            }
            for (int i = 0; i < ContactController.GetInstance().IgnoreContactList.Length(); i++)
            {
                ContactData data = ContactController.GetInstance().IgnoreContactList.getValueByIndex(i);
                GameObject prefab = PrefabManager.AbInstantiate<GameObject>("Prefabs/PrivateChat/Recent", "Recent", "Prefabs/PrivateChat/Recent", _ignoreListContent);
                prefab.SetActive(true);
                var item = prefab.GetComponent<ContactItemController>();
                if (item != null)
                {
                    if (_currentContact == null)
                    {
                        _currentContact = item;
                    }
                    item.SetContact(data);
                    if (ContactController.GetInstance().CurrentContact != null &&
                        ContactController.GetInstance().CurrentContact == data)
                    {
                        _currentContact = item;
                        _currentContact.RefreshChatList();
                    }
                }
                data.IsShowing = true;
            }
            RefreshContactUiInfo();
        }
    }
}
