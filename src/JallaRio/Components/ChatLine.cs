/*
 * Shows one chat line with a bold author prefix, an optional voice clip and a send-status
 * indicator. Setup builds a rich-text author template with a placeholder, which Output fills in
 * for received lines or local playback and SendToWorld fills with the localized "Me" while posting
 * the text or voice through Gateway. Sending moves the line through Loading to
 * NormalMessage/NormalVoice or Failed via ChangeState, and OnFailedClick resends the payload kept
 * from the failed attempt. Outside single mode, size changes recompute a clickable rectangle over
 * the sender's name; clicking inside it opens a private chat with that sender. Every click and
 * drag is also passed on to the ancestor three levels up. Setup must run before Output or
 * SendToWorld, which read the template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.PrivateChat;
using BarnStory.ProtoData;
using DG.Tweening;
using JallaRio.Controllers;
using JallaRio.ServiceClient;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace JallaRio.Components
{
    [RequireComponent(typeof(AudioSource))]
    public class ChatLine : MonoBehaviour
    {
        public RectTransform Rect;
        public Text TextComponent;
        public Button BtnPlayVoice;
        public GameObject PlayingState;
        public Image NormalState;
        public GameObject LoadingState;
        public Button BtnFailed;
        public AudioSource AudioSource;

        /// <summary>
        /// Shared across all lines, keyed by colour, so each author colour is converted to hex
        /// once.
        /// </summary>
        private static readonly Dictionary<Color, string> ColorHexStringCache = new Dictionary<Color, string>();
        private const string AuthorPlaceholder = "#senderName";
        private string _authorTemplate;
        private string _playerId;
        private string _playerName;
        /// <summary>
        /// Number of characters, counted from the first visible one, that the clickable rectangle
        /// covers; 0 turns the rectangle and underline off.
        /// </summary>
        private int _clickableLength;
        private string _voiceName;
        /// <summary>
        /// In single mode, Output leaves activation to the caller and size changes don't recompute
        /// the clickable rectangle.
        /// </summary>
        private bool _singleMode;
        private bool _downloadingVoice;
        /// <summary>
        /// Payload kept for a resend from OnFailedClick; cleared once the server accepts it.
        /// </summary>
        private string _message;
        private byte[] _compressedAudio;
        private float _underlineLength;
        /// <summary>
        /// Lies in the text's local space with y growing downward, matching the flipped point in
        /// OnClick.
        /// </summary>
        private Rect _clickableRect;
        private Image _underline;
        private Color _underlineColor;

        /// <summary>
        /// These overloads default the author's size and colour to the message's own.
        /// </summary>
        public ChatLine Setup(int messageFontSize, Color messageColor, bool singleMode = false)
        {
            return Setup(null, messageFontSize, messageColor, messageFontSize, messageColor, singleMode);
        }

        public ChatLine Setup(Font font, int messageFontSize, Color messageColor, bool singleMode = false)
        {
            return Setup(font, messageFontSize, messageColor, messageFontSize, messageColor, singleMode);
        }

        public ChatLine Setup(Font font, int messageFontSize, Color messageColor, Color authorColor, bool singleMode = false)
        {
            return Setup(font, messageFontSize, messageColor, messageFontSize, authorColor, singleMode);
        }

        /// <summary>
        /// Size and colour tags are opened only when they differ and closed in reverse order.
        /// Example: message size 20, author size 24 and red produce
        /// "&lt;b&gt;&lt;size=24&gt;&lt;color=#FF0000FF&gt;#senderName:
        /// &lt;/color&gt;&lt;/size&gt;&lt;/b&gt;".
        /// </summary>
        public ChatLine Setup(Font font, int messageFontSize, Color messageColor, int authorFontSize, Color authorColor, bool singleMode)
        {
            // Kept because the underline is found later, in Start, where this colour is applied.
            _underlineColor = authorColor;
            if (font != null)
            {
                TextComponent.font = font;
            }

            TextComponent.fontSize = messageFontSize;
            TextComponent.color = messageColor;

            var author = new System.Text.StringBuilder();
            author.Append("<b>");
            if (authorFontSize != messageFontSize)
                author.Append(string.Format("<size={0}>", authorFontSize));
            if (authorColor != messageColor)
                author.Append(string.Format("<color={0}>", ColorToHexString(authorColor)));

            author.Append(string.Format("{0}: ", AuthorPlaceholder));
            if (authorColor != messageColor)
                author.Append("</color>");
            if (authorFontSize != messageFontSize)
                author.Append("</size>");
            author.Append("</b>");

            _authorTemplate = author.ToString();
            _singleMode = singleMode;

            return this;
        }

        /// <summary>
        /// 非自己发言
        /// </summary>
        /// <param name="senderName">发言者名字</param>
        public void Output(string senderId, string senderName, string message, string voiceName = null)
        {
            _playerId = senderId;
            _playerName = senderName;
            // The +1 covers the colon after the name, so "Ann" gives 4.
            _clickableLength = senderName.Length + 1;
            _voiceName = voiceName;
            var author = _authorTemplate.Replace(AuthorPlaceholder, senderName);
            TextComponent.text = string.Format("{0}{1}", author, message);
            if (!string.IsNullOrEmpty(voiceName))
            {
                ChangeState(State.NormalVoice);
            }
            else
            {
                ChangeState(State.NormalMessage);
            }
            // Cleared so a reused line doesn't play a previous clip; received voices are referred
            // to by voiceName instead.
            AudioSource.clip = null;
            // Outside single mode the line shows itself when given content.
            if (!_singleMode)
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// 自己的回放
        /// </summary>
        /// <param name="senderName">发言者名字</param>
        public void Output(string senderId, string senderName, string message, int sampleRate = 0, float[] originalAudio = null)
        {
            _playerId = senderId;
            _playerName = senderName;
            _clickableLength = senderName.Length + 1;
            _voiceName = null;
            var author = _authorTemplate.Replace(AuthorPlaceholder, senderName);
            TextComponent.text = string.Format("{0}{1}", author, message);
            if (originalAudio != null)
            {
                AudioSource.Stop();
                // Builds a mono clip of originalAudio.Length samples at sampleRate; the source is
                // stopped first so the old clip is not playing when replaced.
                AudioSource.clip = AudioClip.Create("playback", originalAudio.Length, 1, sampleRate, false);
                AudioSource.clip.SetData(originalAudio, 0);
                ChangeState(State.NormalVoice);
            }
            else
            {
                AudioSource.clip = null;
                ChangeState(State.NormalMessage);
            }
            if (!_singleMode)
            {
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        public void SendToPlayer(string receiverId, string receiverName, string message, string voiceName = null)
        {
            AudioSource.clip = null;
        }

        /// <summary>
        /// Posts the local player's line; with _clickableLength set to 0 the line has no clickable
        /// name or underline.
        /// </summary>
        public void SendToWorld(string message, int sampleRate = 0, float[] originalAudio = null, byte[] compressedAudio = null)
        {
            _message = message;
            _clickableLength = 0;
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            var author = _authorTemplate.Replace(AuthorPlaceholder, Language.LanguageService.GetFromFile("UI", "Me", "Me"));
            TextComponent.text = string.Format("{0}{1}", author, message);
            // Voice is sent only when both arrays are given: the raw samples play locally and the
            // compressed bytes are uploaded.
            if (originalAudio != null && compressedAudio != null)
            {
                ChangeState(State.Loading);

                _compressedAudio = compressedAudio;
                AudioSource.Stop();
                AudioSource.clip = AudioClip.Create("playback", originalAudio.Length, 1, sampleRate, false);
                AudioSource.clip.SetData(originalAudio, 0);
                Gateway.ChatVoiceToWorld(compressedAudio, res =>
                {
                    // Any error code other than 1 marks the line Failed and keeps _message and
                    // _compressedAudio for a resend.
                    if (res.ErrorCode != 1)
                    {
                        ChangeState(State.Failed);
                        return;
                    }
                    // Server timestamp of the accepted message is stored as the last-read time.
                    GameDataManager.MyGameData.LastReadMessageTimeStamp = res.Timestamp;
                    ChangeState(State.NormalVoice);
                    _message = null;
                    _compressedAudio = null;
                }, message);
            }
            else
            {
                _compressedAudio = null;
                AudioSource.clip = null;
                ChangeState(State.Loading);
                Gateway.ChatMessageToWorld(message, res =>
                {
                    if (res.ErrorCode != 1)
                    {
                        ChangeState(State.Failed);
                        return;
                    }
                    GameDataManager.MyGameData.LastReadMessageTimeStamp = res.Timestamp;
                    ChangeState(State.NormalMessage);
                    _message = null;
                });
            }
        }

        /// <summary>
        /// Resends as voice while compressed audio is still held, otherwise as text from _message.
        /// </summary>
        public void OnFailedClick()
        {
            if (_compressedAudio != null)
            {
                ChangeState(State.Loading);
                Gateway.ChatVoiceToWorld(_compressedAudio, res =>
                {
                    if (res.ErrorCode != 1)
                    {
                        ChangeState(State.Failed);
                        return;
                    }

                    GameDataManager.MyGameData.LastReadMessageTimeStamp = res.Timestamp;
                    ChangeState(State.NormalVoice);
                    _message = null;
                    _compressedAudio = null;
                }, _message);
            }
            else
            {
                ChangeState(State.Loading);
                Gateway.ChatMessageToWorld(_message, res =>
                {
                    if (res.ErrorCode != 1)
                    {
                        ChangeState(State.Failed);
                        return;
                    }

                    GameDataManager.MyGameData.LastReadMessageTimeStamp = res.Timestamp;
                    ChangeState(State.NormalMessage);
                    _message = null;
                });
            }
        }

        /// <summary>
        /// An EventTrigger on this object takes its pointer events, so each handler forwards them
        /// up the hierarchy to keep the parent list scrolling and clickable.
        /// </summary>
        void Start()
        {
            var eventTrigger = gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            entry.callback.AddListener(OnClick);
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Drag;
            entry.callback.AddListener(OnDrag);
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.BeginDrag;
            entry.callback.AddListener(OnBeginDrag);
            eventTrigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.EndDrag;
            entry.callback.AddListener(OnEndDrag);
            eventTrigger.triggers.Add(entry);
            // The underline is an optional child named "Underline"; when absent, all underline
            // updates are skipped.
            _underline = transform.FindChild<Image>("Underline");
            if (_underline != null)
            {
                _underline.color = _underlineColor;
            }
        }

        void OnEnable()
        {
        }

        void Update()
        {
            // Repositions the underline only when the clickable width changed since the last
            // frame.
            if (_underline != null && !_underlineLength.Equals(_clickableRect.width))
            {
                _underlineLength = _clickableRect.width;
                // y of -height + 2 places the 2-pixel line at the bottom of the first text line.
                _underline.rectTransform.localPosition = new Vector3(_clickableRect.x, -_clickableRect.height + 2, 0);
                _underline.rectTransform.sizeDelta = new Vector2(_clickableRect.width, 2);
            }
        }

        void OnRectTransformDimensionsChange()
        {
            // Layout changes move the characters, so the clickable rectangle is recomputed here.
            if (!_singleMode)
                CalcClickableRectCoroutine();
        }

        private bool ValidateVoiceBytes(byte[] voiceBytes)
        {
            // Byte arrays shorter than 164 are rejected.
            if (voiceBytes.Length < 164)
            {
                return false;
            }
            return true;
        }

        private void OnClick(BaseEventData eventData)
        {
            Vector2 localPoint;
            PointerEventData pointerData = (PointerEventData) eventData;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Rect, pointerData.position,
                 pointerData.pressEventCamera, out localPoint))
            {
                // y is negated so points below the top of the rect become positive and can fall
                // inside a rectangle spanning 0 to the line height.
                localPoint = new Vector2(localPoint.x, -localPoint.y);
                // Passing true lets Contains accept a rectangle with negative width or height.
                if (_clickableRect.Contains(localPoint, true))
                {
                    ContactController.GetInstance().SetCurrentContactId(_playerId);
                    // The sender's name is copied into the contact entry before switching to the
                    // private chat.
                    ContactController.GetInstance().ContactList.getValue(_playerId).Name = _playerName;
                    ChatSceneController.Current.OnCloseClick();
                    ContactController.GetInstance().GotoPrivateChat(true);
                }
                // Forwarded even after a name hit, so the parent still sees every click.
                ExecuteEvents.ExecuteHierarchy(transform.parent.parent.parent.gameObject, eventData,
                    ExecuteEvents.pointerClickHandler);
            }
        }

        private void OnDrag(BaseEventData eventData)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.parent.parent.gameObject, eventData,
                   ExecuteEvents.dragHandler);
        }
        private void OnBeginDrag(BaseEventData eventData)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.parent.parent.gameObject, eventData,
                   ExecuteEvents.beginDragHandler);
        }
        private void OnEndDrag(BaseEventData eventData)
        {
            ExecuteEvents.ExecuteHierarchy(transform.parent.parent.parent.gameObject, eventData,
                   ExecuteEvents.endDragHandler);
        }

        private static string ColorToHexString(Color color)
        {
            // Cache hit avoids rebuilding the string for a known colour.
            if (ColorHexStringCache.ContainsKey(color))
            {
                return ColorHexStringCache[color];
            }
            byte[] bytes = new byte[4];
            // Convert.ToByte rounds to the nearest integer and throws OverflowException outside 0
            // to 255, so components must stay within 0 to 1.
            bytes[0] = Convert.ToByte(color[0] * 255);
            bytes[1] = Convert.ToByte(color[1] * 255);
            bytes[2] = Convert.ToByte(color[2] * 255);
            bytes[3] = Convert.ToByte(color[3] * 255);
            // BitConverter yields "FF-00-00-FF"; dropping dashes gives the #RRGGBBAA form that
            // rich-text colour tags take.
            var hexString = "#" + BitConverter.ToString(bytes).Replace("-", string.Empty);
            ColorHexStringCache[color] = hexString;
            return hexString;
        }

        private void ToggleLoadingEffect(bool active)
        {
            if (active)
            {
                LoadingState.SetActive(true);
                // -216000 degrees over 600 seconds is 600 turns, one clockwise turn per second;
                // FastBeyond360 keeps the full rotation instead of the shortest one.
                LoadingState.transform.DOLocalRotate(new Vector3(0, 0, -216000), 10 * 60, RotateMode.FastBeyond360);
            }
            else
            {
                // DOKill(false) stops the spin where it is without completing it.
                LoadingState.transform.DOKill(false);
                LoadingState.SetActive(false);
            }
        }

        /// <summary>
        /// Toggles the playing icon every half second and restarts itself by name, so the
        /// name-based StopCoroutine in TogglePlayingEffect can end the loop.
        /// </summary>
        private IEnumerator PlayingEffectCoroutine()
        {
            PlayingState.SetActive(!PlayingState.activeSelf);
            yield return new WaitForSeconds(0.5f);
            if (this.gameObject.activeSelf)
            {
                StartCoroutine("PlayingEffectCoroutine");
            }
        }

        private void TogglePlayingEffect(bool active)
        {
            if (active)
            {
                if (this.gameObject.activeSelf)
                {
                    StartCoroutine("PlayingEffectCoroutine");
                }
            }
            else
            {
                StopCoroutine("PlayingEffectCoroutine");
                PlayingState.SetActive(false);
            }
        }

        private IEnumerator PlayVoiceCoroutine()
        {
            TogglePlayingEffect(true);
            AudioSource.Play();
            // Waits out the clip's duration in seconds before the blinking stops.
            yield return new WaitForSeconds(AudioSource.clip.length);
            TogglePlayingEffect(false);
        }

        private enum State
        {
            NormalMessage,
            NormalVoice,
            Loading,
            Failed
        }

        /// <summary>
        /// NormalMessage falls into the default branch, which hides every voice control; Failed
        /// leaves NormalState and PlayingState as they were.
        /// </summary>
        private void ChangeState(State state)
        {
            switch (state)
            {
                case State.NormalVoice:
                    ToggleLoadingEffect(false);
                    BtnPlayVoice.gameObject.SetActive(true);
                    NormalState.enabled = true;
                    PlayingState.SetActive(false);
                    BtnFailed.gameObject.SetActive(false);
                    break;
                case State.Loading:
                    BtnPlayVoice.gameObject.SetActive(true);
                    NormalState.enabled = false;
                    PlayingState.SetActive(false);
                    BtnFailed.gameObject.SetActive(false);
                    ToggleLoadingEffect(true);
                    break;
                case State.Failed:
                    ToggleLoadingEffect(false);
                    BtnPlayVoice.gameObject.SetActive(false);
                    BtnFailed.gameObject.SetActive(true);
                    break;
                default:
                    ToggleLoadingEffect(false);
                    BtnPlayVoice.gameObject.SetActive(false);
                    NormalState.enabled = false;
                    PlayingState.SetActive(false);
                    BtnFailed.gameObject.SetActive(false);
                    break;
            }
        }

        private void CalcClickableRectCoroutine()
        {
            // Character positions come from the layout text generator, which holds the last
            // laid-out text.
            var textGen = TextComponent.cachedTextGeneratorForLayout;
            var charCount = textGen.characterCountVisible;
            if (charCount <= 0 || _clickableLength == 0)
            {
                if (_underline != null)
                    _underline.gameObject.SetActive(false);
                return;
            }
            if (_underline != null)
                _underline.gameObject.SetActive(true);
            int idx = 0;
            // Finds the first character with positive width, skipping leading zero-width entries.
            for (int i = 0; i < charCount; i++)
            {
                if (textGen.characters[i].charWidth > 0)
                {
                    idx = i;
                    break;
                }
            }
            // When idx is the name's first letter, "Ann" gives idxEnd 4, whose cursor sits after
            // the colon, so the rectangle spans "Ann:".
            int idxEnd = idx + _clickableLength;

            // The local player's own lines get an empty rectangle, so clicking one's own name
            // opens nothing.
            if (_playerId == GameDataManager.MyPlayerData.Guid)
            {
                _clickableRect = new Rect(0, 0, 0, 0);
            }
            else
            {
	            // Converts generator pixels to a 1280-wide reference; on a 640-pixel-wide screen
	            // the scale is 2.
	            var scale = 1280f / Screen.width;
		        // Height is taken from the first text line only.
		        _clickableRect = new Rect(textGen.characters[idx].cursorPos.x * scale, 0f,
		            Mathf.Abs(textGen.characters[idx].cursorPos.x - textGen.characters[idxEnd].cursorPos.x) * scale,
		            textGen.lines[0].height * scale);
		        if (_underline != null)
		        {
		            _underline.rectTransform.localPosition = new Vector3(_clickableRect.x, -_clickableRect.height + 2, 0);
		            _underline.rectTransform.sizeDelta = new Vector2(_clickableRect.width, 2);
		        }
            }
        }
    }
}
