/*
 * Drives the world chat panel. It keeps a fixed-size ring of ChatLine objects, created on demand
 * and reused in order so the newest message is always the last child. While activated it shows
 * chat and voice packages arriving through Gateway, and it sends the player's own messages after
 * name, profanity, spacing and repeat checks. Start sets the static Current, sizes the pool by
 * device type and launches a coroutine that waits for the chat server connection before logging
 * in. Expand and Collapse slide the panel, and Update times out the single-line popup shown while
 * collapsed.
 */
namespace JallaRio.Controllers
{
    #region using

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Farm.Scripts;
    using Assets.Farm.Scripts.Controller;
    using Assets.Farm.Scripts.Data;
    using Assets.Farm.Scripts.Helper;
    using Assets.Farm.Scripts.PrivateChat;

    using DG.Tweening;

    using JallaRio.Components;
    using JallaRio.Framework.Controller;
    using JallaRio.Manager;
    using JallaRio.ServiceClient;

    using Language;

    using UnityEngine;
    using UnityEngine.UI;


    using UUNI.Utilities;

    #endregion

    public class ChatSceneController : BaseSceneController
    {
        #region Constants

        private const int ChatLineMax = 500; // buffer 500 lines of messages.

        private const int ChatLineMobileMax = 100; // buffer 100 lines of messages for ios, for they can't recover memory.

        private const int VoiceSampleRate = 44100;

        /// <summary>
        /// Seconds the single-line popup stays up after the latest message; Update counts it down.
        /// </summary>
        private const float HideSingleLineTimeSpan = 6f;

        #endregion
        #region Public fields

        /// <summary>
        /// Set in Start; the static Show, Hide and Toggle act through it and skip their panel work
        /// while it is still null.
        /// </summary>
        public static ChatSceneController Current;

        public ChatLine ChatLinePrefab;

        public RectTransform ChatPanel;

        public RectTransform Background;

        public RectTransform ChatPanelMessageContainer;
        
        public ScrollRect ScrollView;

        public ScrollViewExtension ScrollViewExtension; 
        
        public GameObject CloseMask;

        public Button BtnVoice;

        public InputField IptMessage;

        public Button BtnSend;

        public Color AuthorColor = Color.green;

        public Color MessageColor = Color.white;

        #endregion
        #region Fields

        private Button _popupCheckBtn;
        private Transform _popupChecked;

        private Canvas _chatCanvas;

        /// <summary>
        /// Whether the panel is slid open; Toggle flips it and OnCloseClick clears it.
        /// </summary>
        private bool _expanded = false;

        /// <summary>
        /// Ring buffer of reusable lines; a slot stays null until CreateChatLine fills it.
        /// </summary>
        private ChatLine[] _chatLinePool;
         
        /// <summary>
        /// Index of the slot used most recently; GetChatLineFromPool advances it before use.
        /// </summary>
        private int _poolIndex;

        /// <summary>
        /// True while the user has scrolled away from the bottom, which stops OnContentSizeChanged
        /// from snapping back down.
        /// </summary>
        private bool _manualScroll;

        private int _availableSampleRate;

        /// <summary>
        /// Gates StartRecordVoice and EndRecordVoice; Start sets it false.
        /// </summary>
        private bool _microphoneEnabled;

        /// <summary>
        /// Countdown that restarts at HideSingleLineTimeSpan each time the single line is shown.
        /// </summary>
        private float _hideSingleLineAfterSeconds;

        private bool _singleChatLineShown;

        #endregion

        // this is for anti-annoying, ban the users who send messages repeatedly
        #region For banning robots
        private const int MessageToWorldInterval = 5;
        /// <summary>
        /// Window in seconds during which the same filtered text is refused a second time.
        /// </summary>
        const int MessageToWorldRepeatInterval = 1 * 60;
        private float _lastMessageToWorldTime;
        /// <summary>
        /// Maps filtered message text to the time it was sent; SendMsg prunes entries older than
        /// the repeat window.
        /// </summary>
        private Dictionary<string, float> _messageToWorldInOneMinute = new Dictionary<string, float>();
        #endregion

        #region Module Lifecycle

        protected override void Start()
        {
            Current = this;

            // If ChatCanvas is not found, the camera and popup-checkbox setup is skipped and the
            // rest of Start still runs.
            this._chatCanvas = this.transform.FindChild<Canvas>("ChatCanvas");
            if (this._chatCanvas != null)
            {
                this._chatCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                this._chatCanvas.worldCamera = Game.MainCamera;

                this._popupCheckBtn = this._chatCanvas.transform.FindChild<Button>("ChatPanel/Background/queren");
                if (this._popupCheckBtn != null)
                {
                    // The "gou" child is the checkmark and mirrors the ChatPopup preference.
                    this._popupChecked = this._popupCheckBtn.transform.FindChild("gou");
                    if (this._popupChecked != null)
                    {
                        this._popupChecked.gameObject.SetActive(GameDataManager.MyGameData.ChatPopup);
                    }

                    // Clearing the listeners first leaves exactly one OnPopupCheckClick handler on
                    // the button.
                    this._popupCheckBtn.onClick.RemoveAllListeners();
                    this._popupCheckBtn.onClick.AddListener(OnPopupCheckClick);
                }
            }

            this.CloseMask.SetActive(false);
            this.ScrollView.onValueChanged.AddListener(OnScrolled);

            // Starting at -1 makes the first GetChatLineFromPool call land on slot 0.
            this._poolIndex = -1;
            // Desktop gets 500 slots and every other device type gets 100, so a phone reuses its
            // oldest line after 100 messages.
            this._chatLinePool = new ChatLine[SystemInfo.deviceType == DeviceType.Desktop ? ChatLineMax : ChatLineMobileMax];
            // only create 20 lines in Start
            for (var i = 0; i < Mathf.Min(ChatLineMax, 20); i++)
            {
                // Only the first 20 slots are built here; GetChatLineFromPool builds the rest when
                // the ring first reaches them.
                this.CreateChatLine(i);
            }

            this.Background.gameObject.SetActive(false);

            this._microphoneEnabled = false;

            base.Start();

            // The coroutine is started by name so that it can stop itself with the same string.
            StartCoroutine("LoginToChatCoroutine");
        }

        /// <summary>
        /// Fills a slot only while it is null, so calling this again on a used slot keeps the
        /// existing line.
        /// </summary>
        private void CreateChatLine(int index)
        {
            if (this._chatLinePool[index] == null)
            {
                this._chatLinePool[index] = Instantiate(this.ChatLinePrefab);
                this._chatLinePool[index].Setup(null, 32, this.MessageColor, this.AuthorColor, false);
                this._chatLinePool[index].transform.SetParent(this.ChatPanelMessageContainer);
                this._chatLinePool[index].transform.SetAsLastSibling();
                this._chatLinePool[index].transform.localPosition = Vector3.zero;
                // SetParent keeps world placement by default, so local position and scale are
                // reset to sit cleanly in the container; the line stays hidden until it is given a
                // message.
                this._chatLinePool[index].transform.localScale = Vector3.one;
                this._chatLinePool[index].gameObject.SetActive(false);
            }
        }

        private void OnPopupCheckClick()
        {
            // Flips the stored preference and then mirrors it in the checkmark, if one was found.
            GameDataManager.MyGameData.ChatPopup = !GameDataManager.MyGameData.ChatPopup;

            if (this._popupChecked != null)
            {
                this._popupChecked.gameObject.SetActive(GameDataManager.MyGameData.ChatPopup);
            }
        }

        private void Update()
        {
            if (this._singleChatLineShown)
            {
                this._hideSingleLineAfterSeconds -= Time.deltaTime;
                // At about 60 frames per second (0.016 s each), the 6-second countdown runs out
                // after roughly 375 frames.
                if (this._hideSingleLineAfterSeconds.LessThanOrEquals(0))
                {
                    this._hideSingleLineAfterSeconds = HideSingleLineTimeSpan;
                    this.ToggleSingleLine(false);
                }
            }
        }

        /// <summary>
        /// Subscriptions are paired with the unsubscriptions in OnDeactivated, so repeated
        /// activation does not double the handlers.
        /// </summary>
        protected override void OnActivated()
        {
            Gateway.ChatMessageReceived += this.HandleMessageReceived;
            Gateway.ChatVoiceReceived += this.HandleVoiceReceived;

            this.ScrollViewExtension.OnContentSizeChanged += this.OnContentSizeChanged;

            if (!GameDataManager.MyGameData.ChatEnable)
            {
                Hide();
            }

            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            Gateway.ChatMessageReceived -= this.HandleMessageReceived;
            Gateway.ChatVoiceReceived -= this.HandleVoiceReceived;

            this.ScrollViewExtension.OnContentSizeChanged -= this.OnContentSizeChanged;

            base.OnDeactivated();
        }

        #endregion

        #region Public methods

        public static void Hide()
        {
            if (Current != null)
            {
                // Hides the parent of ChatPanel, which also hides its siblings.
                Current.ChatPanel.parent.gameObject.SetActive(false);
            }

            // PlaySceneController is notified even when Current is null.
            PlaySceneController.OnChatSceneHide();
        }

        public static void Show()
        {
            // When chat is disabled, Show returns before PlaySceneController is notified.
            if (!GameDataManager.MyGameData.ChatEnable)
            {
                return;
            }

            if (Current != null)
            {
                Current.ChatPanel.parent.gameObject.SetActive(true);
            }

            PlaySceneController.OnChatSceneShow();
        }

        public void StartRecordVoice()
        {
            if (!this._microphoneEnabled)
            {
                // Without a microphone the user gets a message and game music keeps playing;
                // EndRecordVoice returns silently in the same case.
                MessageBox.Show(LanguageService.GetFromFile("UI", "NoMicrophoneDevice", "There is no valid microphone device, voice chat is disabled."));
                return;
            }

            PlaySceneController.PauseGameMusic();

            Debugger.Debug("Start recording voice");
        }

        public void EndRecordVoice()
        {
            if (!this._microphoneEnabled)
            {
                return;
            }

            PlaySceneController.ResumeGameMusic();

            Debugger.Debug("End recording voice");
        }

        public void SendMsg()
        {
            // A missing name, or one equal to "player" after trimming and lowercasing, sends the
            // user to the rename popup instead of sending.
            if (string.IsNullOrEmpty(GameDataManager.MyPlayerData.Name) || GameDataManager.MyPlayerData.Name.Trim().ToLower() == "player")
            {
                Popup("ChangeNameTipScene", new Dictionary<string, object>{ { "State", "Chat" } });
                return;
            }

            if (Global.ProfanityCheck(GameDataManager.MyPlayerData.Name))
            {
                Popup("ChangeNameTipScene", new Dictionary<string, object>{ { "State", "Profanity" } });
                return;
            }

            var validMessage = string.Empty;
            // ValidateMessage filters profanity first, so both the empty check and the repeat key
            // use the filtered text.
            if (!this.ValidateMessage(out validMessage))
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "MessageCantBeEmpty", "Can't send empty message."));
                return;
            }

            // Example: with a last send at 100.0 s, a send at 104.9 s is refused (4.9 ≤ 5) and one
            // at 105.1 s passes.
            if (Time.realtimeSinceStartup - this._lastMessageToWorldTime <= MessageToWorldInterval)
            {
                MessageBox.Show(string.Format(LanguageService.GetFromFile("UI", "MessageToWorldTimeLimit", "Please don't send twice in {0} seconds."), MessageToWorldInterval));
                return;
            }

            // judge whether this message can be sent or not
            foreach (var msg in this._messageToWorldInOneMinute.Keys.ToArray())
            {
                if (Time.realtimeSinceStartup - this._messageToWorldInOneMinute[msg] > MessageToWorldRepeatInterval)
                {
                    this._messageToWorldInOneMinute.Remove(msg);
                }
            }

            if (this._messageToWorldInOneMinute.ContainsKey(validMessage))
            {
                MessageBox.Show(string.Format(LanguageService.GetFromFile("UI", "MessageToWorldRepeat", "Please don't send repeat message in {0} minute."),
                    Mathf.CeilToInt((float)MessageToWorldRepeatInterval / 60)));
                return;
            }
            // The timestamps are recorded only after every check passes, so refused attempts do
            // not restart either window.
            this._lastMessageToWorldTime = Time.realtimeSinceStartup;
            this._messageToWorldInOneMinute[validMessage] = this._lastMessageToWorldTime;

            // if the message can be sent, show it to self
            this.IptMessage.text = string.Empty;
            // Clears the input and echoes the text on the panel through a pooled line.
            this.NewMessageSendToWorld(validMessage);
        }

        public static bool Toggle()
        {
            if (Current == null)
            {
                return false;
            }

            // Returns the new expanded state, or false when there is no Current.
            if (Current._expanded)
            {
                Current.Collapse();
            }
            else
            {
                // TouchController.Fasten is called only on the expanding path, before the panel
                // slides in.
                TouchController.Fasten();
                Current.Expand();
            }

            Current._expanded = !Current._expanded;

            return Current._expanded;
        }

        public void OnCloseClick()
        {
            if (this._expanded)
            {
                this.Collapse();
                PlaySceneController.OnChatSceneCollapsed();
                this._expanded = false;
            }
        }

        public void NewMessageReceive(byte command, string senderId, string senderName, string message, long timestamp, string voiceName = null)
        {
            // Keeps the largest timestamp seen, and this happens even when chat is disabled,
            // before the ChatEnable check returns.
            if (GameDataManager.MyGameData.LastReadMessageTimeStamp < timestamp)
            {
                GameDataManager.MyGameData.LastReadMessageTimeStamp = timestamp;
            }

            if (!GameDataManager.MyGameData.ChatEnable)
            {
                return;
            }

            if (senderId == GameDataManager.MyPlayerData.Guid)
            {
                // Messages whose sender Guid matches the local player are labelled with the
                // localized "Me".
                senderName = LanguageService.GetFromFile("UI", "Me", "Me");
            }
            this.GetChatLineFromPool().Output(senderId, senderName, message, voiceName);

            if (GameDataManager.MyGameData.ChatPopup)
            {
                PlaySceneController.SingleLineOutput(senderId, senderName, message, voiceName);
            }

            // While the panel is collapsed, each new message shows the single line and restarts
            // its 6-second countdown.
            if (!this._expanded)
            {
                this.ToggleSingleLine(true);
            }
        }

        public void NewMessageSendToWorld(string message, int sampleRate = 0, float[] originalAudio = null, byte[] compressedAudio = null)
        {
            this.GetChatLineFromPool().SendToWorld(message, sampleRate, originalAudio, compressedAudio);

            if (GameDataManager.MyGameData.ChatPopup)
            {
                // The popup copy uses the local Guid and "Me" as the sender.
                PlaySceneController.SingleLineOutput(GameDataManager.MyPlayerData.Guid, LanguageService.GetFromFile("UI", "Me", "Me"), message, sampleRate, originalAudio);
            }
        }

        #endregion

        #region Private methods

        private ChatLine GetChatLineFromPool()
        {
            this._poolIndex++;

            // Wraps around the ring: with 100 slots, the call after slot 99 returns slot 0,
            // reusing the oldest line.
            if (this._poolIndex == this._chatLinePool.Length)
            {
                this._poolIndex = 0;
            }

            this.CreateChatLine(this._poolIndex);
            // Moving the reused line to the end keeps the container in chronological order.
            this._chatLinePool[this._poolIndex].transform.SetAsLastSibling();

            return this._chatLinePool[this._poolIndex];
        }

        private void Collapse()
        {
            AnalyticsManager.SceneEvent(false, this.Name);

            this.CloseMask.SetActive(false);
            // Slides the panel left by its own width over 0.3 s; the send row and background are
            // hidden only when the tween completes, so they stay visible during the slide.
            this.ChatPanel.DOAnchorPosX(-this.ChatPanel.sizeDelta.x, 0.3f).OnComplete(() =>
            {
                this.BtnSend.transform.parent.gameObject.SetActive(false);
                this.Background.gameObject.SetActive(false);
            });
        }

        private void Expand()
        {
            AnalyticsManager.SceneEvent(true, this.Name);

            this.CloseMask.SetActive(true);

            if (!this.Background.gameObject.activeInHierarchy)
            {
                this.Background.gameObject.SetActive(true);
            }

            // Expanding hides the single-line popup, since the full panel now shows the messages.
            this.ToggleSingleLine(false);

            this.BtnSend.transform.parent.gameObject.SetActive(true);
            // A vertical normalized position of 0 is the bottom of a ScrollRect, where the newest
            // line sits.
            this.ScrollView.verticalNormalizedPosition = 0;
            this.ChatPanel.DOAnchorPosX(0, 0.3f).OnComplete(() =>
            {
            });
        }

        private void OnContentSizeChanged()
        {
            if (this._manualScroll)
            {
                return;
            }

            // Pins the view to the newest line whenever content grows, unless the user has
            // scrolled up.
            this.ScrollView.verticalNormalizedPosition = 0;
        }

        private void OnScrolled(Vector2 scrollPosition)
        {
            // Any position above the bottom counts as manual scrolling.
            this._manualScroll = scrollPosition.y.GreaterThan(0);
        }

        private bool ValidateMessage(out string validMessage)
        {
            validMessage = Global.ProfanityFilter(this.IptMessage.text);
            return !string.IsNullOrEmpty(validMessage);
        }

        private void HandleMessageReceived(byte cmd, BarnStory.ProtoData.MessagePackage messagePackage)
        {
            // Only commands 2 and 3 are handled; any other value is dropped.
            switch (cmd)
            {
                case 3:
                    if (GameDataManager.MyGameData.LastReadMessageTimeStamp < messagePackage.Timestamp)
                    {
                        GameDataManager.MyGameData.LastReadMessageTimeStamp = messagePackage.Timestamp;
                    }

                    // Command 3 is passed to ContactController only when its
                    // CurrentPrivateChatState is PrivateChatClose or None, after which the count
                    // refresh event fires.
                    if (ContactController.GetInstance().CurrentPrivateChatState == ContactController.PrivateChatState.PrivateChatClose || ContactController.GetInstance().CurrentPrivateChatState == ContactController.PrivateChatState.None)
                    {
                        ContactController.GetInstance().NewPrivateChatMessageDeal(messagePackage);
                        EventController.GetInstance().SendEvent("RefreshNewPrivateChatCount");
                    }
                    break;

                case 2:
                    // Command 2 is shown in this panel unless the sender's id is in
                    // IgnoreContactList.
                    if (!ContactController.GetInstance().IgnoreContactList.ContainsKey(messagePackage.FromPlayerId))
                    {
                        NewMessageReceive(cmd, messagePackage.FromPlayerId, messagePackage.FromPlayerName, messagePackage.Message, messagePackage.Timestamp);
                    }

                    break;
            }
        }

        private void HandleVoiceReceived(byte cmd, BarnStory.ProtoData.VoicePackage voicePackage)
        {
            // Voice packages are forwarded whatever their command, carrying VoiceName so the line
            // can reference the clip.
            this.NewMessageReceive(
                cmd, 
                voicePackage.FromPlayerId, 
                voicePackage.FromPlayerName, 
                voicePackage.Message,
                voicePackage.Timestamp,
                voicePackage.VoiceName);
        }

        private void ToggleSingleLine(bool show)
        {
            // Does nothing while the popup preference is off, which leaves _singleChatLineShown
            // unchanged.
            if (!GameDataManager.MyGameData.ChatPopup)
            {
                return;
            }

            if (show)
            {
                if (!this._singleChatLineShown)
                {
                    // PlaySceneController is told only on a change of state, but the timer
                    // restarts on every show.
                    PlaySceneController.ToggleSingleLine(true);
                    this._singleChatLineShown = true;
                }

                this._hideSingleLineAfterSeconds = HideSingleLineTimeSpan;
            }
            else
            {
                if (this._singleChatLineShown)
                {
                    this._singleChatLineShown = false;

                    PlaySceneController.ToggleSingleLine(false);
                }
            }
        }

        private void LoginToChat()
        {
            // Passes the stored read mark so the login request carries the last message time seen.
            Gateway.LoginToChat(true, GameDataManager.MyGameData.LastReadMessageTimeStamp, res =>
            {
                // An ErrorCode of 1 returns quietly; any other code is logged and brings up the
                // retry prompt.
                if (res.ErrorCode == 1)
                {
                    return;
                }

                Debugger.Debug("Login to chat server failed by {0}", res.ErrorCode);
                Gateway.ShowRetryAfterConnectionLost();
            });
        }

        private IEnumerator LoginToChatCoroutine()
        {
            yield return new WaitForEndOfFrame();
            // Connects after one end of frame, then polls once per frame end until the chat server
            // reports a connection.
            Gateway.ChatClientConnect();

            while (true)
            {
                yield return new WaitForEndOfFrame();

                if (!Gateway.ChatServerIsConnected)
                {
                    continue;
                }
                this.LoginToChat();
                // Stopping by name ends the coroutine at its next yield, so LoginToChat runs once.
                StopCoroutine("LoginToChatCoroutine");
            }
        }

        #endregion
    }
}
