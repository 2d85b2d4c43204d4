using System.Collections;
using System.Globalization;
using System.Linq;
using Assets.Farm.PrivateChat;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.PrivateChat;
using JallaRio.Controllers;
using JallaRio.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Button))]
public class ContactItemController : MonoBehaviour
{
    ContactData _contact;
    private Image _avatar;

	public string ContactGuid
	{
		get { return this._contactGuid; }
	}
    private Text _level;
    private Text _name;
    private Action<ContactData> _clickAction;
    [HideInInspector]
    public Image FacebookAvatar;
    private GameObject _privateChatOwnItem;
    private GameObject _privateChatOtherPlayerItem;
    private Transform _chatListTrans;
    private Image _currentContactFlag;
    /// <summary>
    /// 400 is the content height of about four items; the content must be taller than this before
    /// new chats stop auto-scrolling.
    /// </summary>
    private float _chatListContentLength = 400f; //当前接近底部的高度//为什么是400，因为item显示的高度是4个item的高度//注意：总高度必须大于设置
    private ScrollRect _scrollRect;
    private string _contactGuid;
    private Text _timeFlag;
    private Text _notReadChatCount;
    private GameObject _privateChatSystemMsg;
    private static PrivateChatSceneController _chatSceneController;

    public void SetScrollRectValue(float value = 0)
    {
        StartCoroutine(SetScrollValue(value));
    }
    private IEnumerator SetScrollValue(float value = 0)
    {
        // The ScrollRect only knows the new content height after layout, so setting the position
        // earlier would be undone.
        yield return new WaitForEndOfFrame();
        this._scrollRect.verticalNormalizedPosition = value;
    }

    private void InitFixedParam()
    {
        this._avatar = this.transform.FindChild<Image>("AvatarGroup/Avatar");
        this._level = this.transform.FindChild<Text>("Level/Text");
        this._name = this.transform.FindChild<Text>("Name");
        FacebookAvatar = this.transform.FindChild<Image>("FacebookAvatarGroup/Avatar");

        _privateChatOwnItem = GameObject.Find("PrivateChatCanvas/Panel/ChatBox/MessageGroup/liaotianneirong/Me");

        _privateChatOtherPlayerItem =
            GameObject.Find("PrivateChatCanvas/Panel/ChatBox/MessageGroup/liaotianneirong/You");

        _timeFlag = GameObject.Find("PrivateChatCanvas/Panel/ChatBox/MessageGroup/liaotianneirong/shijian").GetComponent<Text>();

		this._chatListTrans =
            GameObject.Find("PrivateChatCanvas/Panel/ChatBox/MessageGroup/Viewport/Content").transform;

        this._currentContactFlag = this.transform.FindChild<Image>("CurrentContactFlag");
        this._notReadChatCount = this.transform.FindChild<Text>("NotReadChat/NewNumber");
        this._scrollRect = GameObject.Find("PrivateChatCanvas/Panel/ChatBox/MessageGroup").GetComponent<ScrollRect>();
        this._privateChatSystemMsg = GameObject.Find("PrivateChatCanvas/Panel/ChatBox/MessageGroup/liaotianneirong/SystemMsg");
        // The scene controller is static, so it is looked up once and shared by every item.
        if (_chatSceneController == null)
        {
            _chatSceneController = GameObject.Find("PrivateChatCanvas").GetComponent<PrivateChatSceneController>();
        }
    }
    public void SetContact(ContactData contact, Action<ContactData> clickAction = null)
    {
        InitFixedParam();
        if (clickAction != null)
        {
            _clickAction = clickAction;
        }

        _contact = contact;

        this._contactGuid = contact.Guid;
        if (string.IsNullOrEmpty(contact.SocialId))
        {
            SetAvatar(contact);
        }
        else
        {
            SetFacebookAvatar(contact);
        }
        if (this._level != null)
        {
            // Level 0 hides the whole level badge instead of showing "0".
            if (contact.Level == 0)
            {
                this._level.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                this._level.text = contact.Level.ToString();
                this._level.transform.parent.gameObject.SetActive(true);
            }
        }
        if (this._name != null)
        {
            this._name.text = contact.Name;
        }

        if (ContactController.GetInstance().CurrentContactId == contact.Guid)
        {
            // The selected contact shows the marker and leaves its unread badge as is.
            this._currentContactFlag.gameObject.SetActive(true);
        }
        else
        {
            this._currentContactFlag.gameObject.SetActive(false);
            SetNewMsgWarm();
        }
    }

    private void SetNewMsgWarm()
    {
        // The badge and HaveNewChat are driven from the stored unread count rather than from the
        // badge text.
        if (
            ContactController.GetInstance().ContactList.getValue(this._contactGuid).GetNotReadChatCount() == 0)
        {
            this._notReadChatCount.text = "0";
            this._notReadChatCount.transform.parent.gameObject.SetActive(false);
            HaveNewChat = false;
        }
        else
        {
            this._notReadChatCount.transform.parent.gameObject.SetActive(true);
            this._notReadChatCount.text =
                ContactController.GetInstance().ContactList.getValue(this._contactGuid).GetNotReadChatCount() + string.Empty;
            HaveNewChat = true;
        }
    }
    private void SetFacebookAvatar(ContactData contact)
    {
        // A key mapped to null means the picture is still loading, so the built-in avatar is shown
        // until the request fills it in.
        if (ContactController.GetInstance().FacebookAvatarBuffer.ContainsKey(_contactGuid) &&
            ContactController.GetInstance().FacebookAvatarBuffer.getValue(_contactGuid) == null)
        {
            SetAvatar(contact);
            FacebookController.Instance.GetFacebookAvatar(contact.SocialId, FacebookAvatar, this._contactGuid);
        }
        else
        {
            FacebookAvatar.transform.parent.gameObject.SetActive(true);
            FacebookAvatar.UnGreyOut();
            this._avatar.transform.parent.gameObject.SetActive(false);
            FacebookAvatar.sprite = ContactController.GetInstance().FacebookAvatarBuffer.getValue(this._contactGuid);
        }
    }

    public void ShowFacebookAvatar()
    {
        FacebookAvatar.transform.parent.gameObject.SetActive(true);
        FacebookAvatar.UnGreyOut();
        this._avatar.transform.parent.gameObject.SetActive(false);
        ContactController.GetInstance().FacebookAvatarBuffer.Add(_contactGuid, FacebookAvatar.sprite);
    }
    public void SetAvatar(ContactData contact)
    {
        this.FacebookAvatar.transform.parent.gameObject.SetActive(false);
        this._avatar.transform.parent.gameObject.SetActive(true);
        this._avatar.UnGreyOut();
        this._avatar.sprite = Global.GetAvatar(contact.Avatar);

        if (!contact.IsOnLine)
        {
            this._avatar.GreyOut();
        }

    }
    public void OnClick()
    {
        // Clicking the already selected contact only clears its badge and reloads nothing.
        if (ContactController.GetInstance().CurrentContactId == this._contactGuid)
        {
            if (this._notReadChatCount.gameObject.activeInHierarchy)
            {
                this._notReadChatCount.text = "0";
                this._notReadChatCount.transform.parent.gameObject.SetActive(false);
            }
            return;
        }
        // The scroll position of the contact being left is saved before the selection changes, so
        // it can be restored when that contact is shown again.
        ContactController.GetInstance().ContactList.getValue(_chatSceneController.GetCurrentContact()._contactGuid).ChatScrollValue = this._scrollRect.verticalNormalizedPosition;
        _chatSceneController.CurrentContactGuidTemp = this._contactGuid;
        // A count not above one page is reset to 0, which ShowChatList reads as "show one page"; a
        // larger count keeps the extra history the user loaded.
        ContactController.GetInstance().CurrentContact.ChatCountInTheShow =
    ContactController.GetInstance().CurrentContact.ChatCountInTheShow >
    ContactController.GetInstance().ChatShowCountOnce
        ? ContactController.GetInstance().CurrentContact.ChatCountInTheShow
        : 0;
        // The previous id is kept so both the old and new entries can be told to redraw their
        // selected state.
        string contactTemp = ContactController.GetInstance().CurrentContactId;
        ContactController.GetInstance().CurrentContactId = this._contactGuid;
        _chatSceneController.SetCurrentContact(this);
        EventController.GetInstance()
            .SendEvent("RefreshOneContactInfo",
				       (contactTemp + "," +
				       ContactController.GetInstance().GetGuidIndex(contactTemp) + "," +
				       ContactController.GetInstance().GetGuidIndex(contactTemp)));
        EventController.GetInstance()
            .SendEvent("RefreshOneContactInfo",
            (ContactController.GetInstance().CurrentContactId +
                                   "," + ContactController.GetInstance().GetGuidIndex(ContactController.GetInstance().CurrentContactId) + "," +
                                   ContactController.GetInstance().GetGuidIndex(ContactController.GetInstance().CurrentContactId)));

        var temp = ContactController.GetInstance().ContactList.getValue(_contactGuid);
        // Unread chats while the saved position is off the bottom get a notice with the last
        // chat's text, since they would not be in view.
        if (temp.GetNotReadChatCount() > 0 && Math.Abs(temp.ChatScrollValue) > 0.01f)
        {
            EventController.GetInstance().SendEvent("RefreshNewChatWar", temp.ChatList[temp.ChatList.Count-1].ChatContent);
        }
        else
        {
            EventController.GetInstance().SendEvent("RefreshNewChatWar", null);
        }
            
        ShowChatList();
    }
    private long _lastShowTime;
    public void RefreshChatList()
    {
        ContactController.GetInstance().CurrentContact.ChatCountInTheShow =
            ContactController.GetInstance().CurrentContact.ChatCountInTheShow >
            ContactController.GetInstance().ChatShowCountOnce
                ? ContactController.GetInstance().CurrentContact.ChatCountInTheShow
                : 0;
        ShowChatList();
    }
    public void ShowChatList()
    {
        if (_clickAction != null)
        {
            _clickAction(this._contact);
        }
        else
        {
            if (this._contact == null)
            {
                this._contact = new ContactData();
            }
            // Only active children are destroyed, so inactive template objects under the content
            // are kept.
            if (_chatListTrans.childCount > 0)
            {
                for (var i = 0; i < _chatListTrans.childCount; i++)
                {
                    if (_chatListTrans.GetChild(i).gameObject.activeInHierarchy)
                    {
                        Destroy(_chatListTrans.GetChild(i).gameObject);
                    }
                }
            }

            // Chats are sorted by time before slicing, so the last page is always the newest.
            ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatList = ContactController.GetInstance()
                    .ContactList.getValue(_contactGuid).ChatList.OrderBy(p => p.ChatTime).ToList();
            var chats = ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatList;

            // GetRange takes the last N chats, or all of them when there are fewer than N.
            ContactController.GetInstance().ChatNeedShowCountCurrent = ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatCountInTheShow == 0 ? ContactController.GetInstance().ChatShowCountOnce : ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatCountInTheShow;
            //在这个时候才初始化从第几个聊天开始显示
            StartCoroutine(RefreshChatList(chats.GetRange(chats.Count > ContactController.GetInstance().ChatNeedShowCountCurrent ? chats.Count - ContactController.GetInstance().ChatNeedShowCountCurrent : 0, chats.Count > ContactController.GetInstance().ChatNeedShowCountCurrent ? ContactController.GetInstance().ChatNeedShowCountCurrent : chats.Count)));
            //保存当前显示列表的第一个聊天的时间
             ContactController.GetInstance().ContactList.getValue(_contactGuid).FirstChatTimeInTheShow =chats.Count> ContactController.GetInstance().ChatNeedShowCountCurrent? chats[chats.Count - ContactController.GetInstance().ChatNeedShowCountCurrent].ChatTime : (chats.Count > 0? chats[chats.Count-1].ChatTime:0);
        }
        _chatListContentLength = 400f; //当前接近底部的高度//为什么是400，因为item显示的高度是4个item的高度//注意：总高度必须大于设置
    }

    private IEnumerator RefreshChatList(System.Collections.Generic.List<ChatContentData> chatList)
    {
        if (chatList.Count > 0)
        {
            // ChatTime is in .NET ticks (100 ns), so 864000000000 ticks is one day; starting a day
            // before the first chat forces a time stamp above it.
            _lastShowTime = chatList[0].ChatTime - 864000000000; //1天之前
        }
        else
        {
            yield break;
        }
        foreach (var chat in chatList)
        {
            // Dividing ticks by 10000000 gives seconds, and the interval is in minutes, so with an
            // interval of 5 a stamp is added when more than 300 seconds passed since the previous
            // chat.
            if (((chat.ChatTime - _lastShowTime) / 10000000) > (60 * (ContactController.GetInstance().ChatTimeShowInterval)))
            {
                AddTimeFlag(chat.ChatTime);
            }
            _lastShowTime = chat.ChatTime;
            CreateAChatContentItem(chat);
        }
        ContactController.GetInstance().ContactList.getValue(_contactGuid).LastChatTimeInTheShow = _lastShowTime;
        // Only when the saved position is at the bottom are all chats marked as seen, since the
        // newest ones are then visible.
        if (Math.Abs(ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatScrollValue) < 0.001f)
        {
            foreach (var chat in ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatList)
            {
                chat.HaveShown = true;
            }
        }
        EventController.GetInstance().SendEvent("RefreshNewPrivateChatCount", null);
        SetNewMsgWarm();
        SetScrollRectValue(ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatScrollValue);



    }
    private void AddTimeFlag(long chatTime, int index = -1)
    {
        Text timeFlagItem = Instantiate(_timeFlag).GetComponent<Text>();
        timeFlagItem.GetComponent<Text>().gameObject.SetActive(true);
        // Ticks are read as UTC and shown in the device's local time.
        timeFlagItem.GetComponent<Text>().text = new DateTime(chatTime, DateTimeKind.Utc).ToLocalTime().ToString(CultureInfo.InvariantCulture);

        timeFlagItem.transform.SetParent(_chatListTrans, false);
        timeFlagItem.transform.localScale = Vector3.one;
        if (index != -1)
        {
            timeFlagItem.transform.SetSiblingIndex(index);
        }
    }
    public IEnumerator AddRangeChatToChatList(System.Collections.Generic.List<ChatContentData> chats, int index = 0)
    {
        // Items are inserted at sibling index 0, so they are walked newest first; each one lands
        // above the previous and the list ends up in ascending order.
        var chatsTemp = chats.OrderByDescending(p => p.ChatTime).ToList();
        if (chatsTemp.Count > 0)
        {
            _lastShowTime = chatsTemp[0].ChatTime;
        }
        else
        {
            yield break;
        }
        // Height must be read before the new items are laid out so the scroll can be restored
        // after the frame.
        var currentLength = _chatListTrans.rectTransform().sizeDelta.y;
        foreach (var chat in chatsTemp)
        {
            // This runs newest to oldest, so the gap is previous minus current, keeping it
            // positive like in the forward pass.
            if (((_lastShowTime - chat.ChatTime) / 10000000) > (60 * ContactController.GetInstance().ChatTimeShowInterval))
            {
                AddTimeFlag(chat.ChatTime, 0);
            }
            _lastShowTime = chat.ChatTime;
            CreateAChatContentItem(chat, 0);
        }
        ContactController.GetInstance().ContactList.getValue(_contactGuid).LastChatTimeInTheShow = _lastShowTime;
        ContactController.GetInstance().ContactList.getValue(_contactGuid).FirstChatTimeInTheShow = chatsTemp[chatsTemp.Count-1].ChatTime;
        // Layout only updates the content height by the end of the frame.
        yield return new WaitForEndOfFrame();
        // Older chats grow the content above the viewport; keeping the old height as a fraction of
        // the new one holds the view on what was shown before, e.g. 800 / 1200 gives about 0.67.
        if (this._chatListTrans.rectTransform().sizeDelta.y>currentLength)
        {
            SetScrollRectValue(currentLength / this._chatListTrans.rectTransform().sizeDelta.y);
        }
    }
    public void AddAChatToChatList(ChatContentData chat, int index = -1)
    {
        if (((chat.ChatTime - ContactController.GetInstance().ContactList.getValue(_contactGuid).LastChatTimeInTheShow) / 10000000) > (60 * (ContactController.GetInstance().ChatTimeShowInterval)))
        {
            AddTimeFlag(chat.ChatTime);
        }
        _lastShowTime = chat.ChatTime;
        CreateAChatContentItem(chat);
        ContactController.GetInstance().ContactList.getValue(_contactGuid).LastChatTimeInTheShow = chat.ChatTime;
        if (index == -1&& (chat.Sender != ChatSender.Me))
        {
            // Normalized position 0 is the bottom; position times height under 100 means the user
            // is within about 100 units of the bottom, or the list is still shorter than the
            // threshold, so the new chat counts as seen and the view follows it.
            if (_scrollRect.verticalNormalizedPosition * this._chatListTrans.rectTransform().sizeDelta.y < 100 || this._chatListTrans.rectTransform().sizeDelta.y < _chatListContentLength)
            {
                chat.HaveShown = true;
                SetScrollRectValue();
            }
            else
            {
                this._notReadChatCount.transform.parent.gameObject.SetActive(true);
                // The badge text doubles as the unread counter, so it must always hold an integer;
                // every path that hides it writes "0".
                int msgCount = int.Parse(this._notReadChatCount.text);
                // On the first unread chat, the current height is remembered so
                // GetNoNewChatScrollValue can later scroll back to where unread chats begin.
                if (msgCount == 0)
                {
                    this._chatListContentLength = this._chatListTrans.rectTransform().sizeDelta.y;
                }
                this._notReadChatCount.text = msgCount + 1 + string.Empty;
                HaveNewChat = true;
                EventController.GetInstance().SendEvent("RefreshNewChatWar", chat.ChatContent);
            }

        }

        if (index == -1&&chat.Sender==ChatSender.Me)
        {
            SetScrollRectValue(0);
        }
    }
    public float GetNoNewChatScrollValue()
    {
        if (Math.Abs(_chatListContentLength) < 0.01f)
        {
            return 0;
        }
        // Returns the height at the first unread chat as a fraction of the current height, e.g.
        // 600 / 1500 gives 0.4.
        return this._chatListContentLength / this._chatListTrans.rectTransform().sizeDelta.y;
    }

	[HideInInspector]
	public bool HaveNewChat;
    public void NewMsgIsRead()
    {
        this._notReadChatCount.text = "0";
        this._notReadChatCount.transform.parent.gameObject.SetActive(false);
        HaveNewChat = false;
        foreach (var chat in ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatList)
        {
            chat.HaveShown = true;
        }
    }

    /// <summary>
    /// 赋值聊天内容
    /// </summary>
    /// <param name="chat">聊天内容</param>
    /// <param name="index">在ChatTransform的位置</param>
    private void CreateAChatContentItem(ChatContentData chat, int index = -1)
    {
        
       PrivateChatOwnAndYourItemController chatContenTitem;
            if (chat.Sender==ChatSender.Me)
            {
                chatContenTitem =
            ((GameObject) Instantiate(_privateChatOwnItem)).GetComponent<PrivateChatOwnAndYourItemController>();
            }
            else 
            {
                if (chat.Sender==ChatSender.System)
                {
                    AddSystemMsg(chat.ChatContent,index);
                    return;
                }
                 chatContenTitem =
            ((GameObject) Instantiate(_privateChatOtherPlayerItem)).GetComponent<PrivateChatOwnAndYourItemController>();
            }

        chatContenTitem.gameObject.SetActive(true);
        ContactData otherContact;
        if (chat.Sender==ChatSender.Me)
        {
            // The own contact is filled in lazily from game data the first time one of the
            // player's chats is drawn.
            if (string.IsNullOrEmpty(ContactController.GetInstance().ContactMe.Guid))
            {
                ContactController.GetInstance().ContactMe.Guid = GameDataManager.DataId;
                ContactController.GetInstance().ContactMe.SocialId = GameDataManager.MyGameData.SocialId;
                ContactController.GetInstance().ContactMe.Avatar = GameDataManager.MyGameData.Avatar;
                ContactController.GetInstance().ContactMe.IsOnLine = true;
            }
            otherContact = ContactController.GetInstance().ContactMe;
        }
        else
        {
            otherContact = new ContactData()
            {
                Guid = _contactGuid,
                SocialId = _contact.SocialId,
                Avatar = _contact.Avatar,
                IsOnLine = true
            };
        }
        chatContenTitem.SetContent(chat, otherContact);

        chatContenTitem.gameObject.transform.SetParent(_chatListTrans, false);
        chatContenTitem.gameObject.transform.localScale = Vector3.one;
        // Every item added, new or older, raises the shown count that later decides how many chats
        // a reload keeps.
        ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatCountInTheShow++;
        if (index != -1)
        {
            chatContenTitem.gameObject.transform.SetSiblingIndex(index);
        }
    }

    private void AddSystemMsg(string msg, int index = -1)
    {
        PrivateChatSystemItemController systemMsgItem =
            ((GameObject)Instantiate(this._privateChatSystemMsg)).GetComponent<PrivateChatSystemItemController>();

        systemMsgItem.gameObject.SetActive(true);
        systemMsgItem.SetContent(msg);
        systemMsgItem.gameObject.transform.parent = this._chatListTrans;
        systemMsgItem.gameObject.transform.localScale = Vector3.one;
        if (index != -1)
        {
            systemMsgItem.gameObject.transform.SetSiblingIndex(index);
        }
        // System notices count toward the shown total just like chat items.
        ContactController.GetInstance().ContactList.getValue(_contactGuid).ChatCountInTheShow++;
    }

    /// <summary>
    /// 设置当前项机首位置
    /// </summary>
    /// <param name="index"></param>
    public void SetIndex(int index = 0)
    {
        this.gameObject.transform.SetSiblingIndex(index);
    }
}
