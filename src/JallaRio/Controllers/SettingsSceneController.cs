/*
 * Drives the settings screen. On Start it finds its UI children by path, throws if any checked one
 * is missing, builds the avatar picker from Global.Avatars, and restores the name, ID, sound,
 * music and language state. Each activation replays the panel's rise-in tween and refreshes the
 * Facebook, chat and avatar state, while deactivation stops the avatar picker animation. Button
 * handlers flip settings in GameDataManager.MyGameData and send name, avatar and code-exchange
 * requests through Gateway. They also open the language, parental-control and quality boxes, which
 * a click on the background mask closes together. A static instance lets SetAvatar push a Facebook
 * avatar onto the open screen.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.PrivateChat;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Data;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient;
using Language;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

namespace JallaRio.Controllers
{
    public class SettingsSceneController : BaseSceneController
    {
        /// <summary>
        /// Panel that ResetUiPosition parks below the screen and UiMoveOutEffects tweens into
        /// place.
        /// </summary>
        public Transform PanelTransform;
        public Text TxtName;
        public InputField InputName;
        public Text TxtShortId;
        public Button BtnEdit;
        public GameObject WaitEffect;
        public Image SuccessEffect;
        public Image MusicFlag;
        public Image SoundFlag;
        public Button BtnFacebooklogin;
        public Button BtnFacebookLogOut;
        public Button BtnSupport;
        public Button BtnReset;
        public Button BtnTerms;
        public Button BtnPolicy;

        public Sprite MusicOn;
        public Sprite MusicOff;
        public Sprite SoundOn;
        public Sprite SoundOff;

        private Image _avatar;
        private Button _avatarBtn;
        private Transform _avatarSelector;
        private Animation _avatarSelectorAnimation;
        private RectTransform _avatarSelectorContent;
        /// <summary>
        /// Index from the last avatar pick, compared with MyPlayerData.Avatar to decide whether a
        /// server request is needed.
        /// </summary>
        private int _selectedAvatarIndex;

        private Transform _languageBox;
        private Image _language;

        private Transform _parentalControlBox;

        private Button _qualitySettingsBtn;
        private Transform _qualitySettingsBox;
        private Button _qualityCloseBtn;
        private Button _waterBtn;
        private Transform _waterOff;
        private Transform _waterOn;
        /// <summary>
        /// Dropdown whose index is used directly as the quality level.
        /// </summary>
        private Dropdown _qualityDropdown;

        private Button _maskBtn;
        private InputField _inputCdkey;
        private Button _btnExchange;
        private GameObject _chatEnable;
        private GameObject _chatDisable;
        /// <summary>
        /// ISO code of the language now shown, which is also the name of the matching language
        /// button and country entry.
        /// </summary>
        private string _currentIsoCode;

        /// <summary>
        /// Set in Awake so the static SetAvatar can reach the current screen; it stays null until a
        /// screen has woken.
        /// </summary>
        private static SettingsSceneController _instance;

        /// <summary>
        /// Counts package-name clicks since the last activation; OnActivated resets it to zero.
        /// </summary>
        private int _packageNameClicked;
        /// <summary>
        /// Time.time of the last accepted Facebook login click, used for a two-second debounce; it
        /// starts at zero.
        /// </summary>
        private float _facebookClickTime;
        /// <summary>
        /// Starts with an empty handler, so OnMusicToggle can raise it without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public static event System.Action BgMusicToggle = delegate { };

        /// <summary>
        /// Static, so the latest Facebook avatar is kept apart from any one screen instance.
        /// </summary>
        private static Sprite _facebookAvatar;

        protected override void Awake()
        {
            _instance = this;
            base.Awake();
        }

        protected override void Start()
        {
            // Paths are relative to this object; the overlays live under Mask, whose button closes
            // them.
            _maskBtn = transform.FindChild<Button>("Mask");
            _avatar = transform.FindChild<Image>("Mask/Panel/AvatarGroup/Avatar");
            _avatarBtn = transform.FindChild<Button>("Mask/Panel/AvatarGroup/Frame");
            _avatarSelector = transform.FindChild("Mask/Panel/AvatarGroup/AvatarSelector");
            _avatarSelectorAnimation = _avatarSelector.GetComponent<Animation>();
            _avatarSelectorContent = _avatarSelector.FindChild<RectTransform>("Viewport/Content");
            _languageBox = transform.Find("Mask/LanguageBox");
            _language = transform.FindChild<Image>("Mask/Panel/ChangeLanguage/national");
            _inputCdkey = transform.FindChild<InputField>("Mask/Panel/Exchange");
            _btnExchange = transform.FindChild<Button>("Mask/Panel/Exchange/btn_exchange");

            _parentalControlBox = transform.Find("Mask/ParentalControlBox");
            _chatDisable = transform.Find("Mask/ParentalControlBox/Panel/Content/Chat/Off").gameObject;
            _chatEnable = transform.Find("Mask/ParentalControlBox/Panel/Content/Chat/On").gameObject;

            _qualitySettingsBtn = transform.FindChild<Button>("Mask/Panel/QualitySettings");
            _qualitySettingsBox = transform.FindChild("Mask/QualitySettingsBox");
            // The box's children are looked up only when the box exists; otherwise they stay null
            // and the check below throws.
            if (_qualitySettingsBox != null)
            {
                _qualityCloseBtn = _qualitySettingsBox.FindChild<Button>("BtnClose");
                _waterBtn = _qualitySettingsBox.FindChild<Button>("Panel/Content/Water");
                _waterOff = _qualitySettingsBox.FindChild("Panel/Content/Water/Switch/Off");
                _waterOn = _qualitySettingsBox.FindChild("Panel/Content/Water/Switch/On");
                _qualityDropdown = _qualitySettingsBox.FindChild<Dropdown>("Panel/Content/Quality/Dropdown");
            }

            // A missing checked element throws here, before any listener is attached and before
            // base.Start runs.
            if (_avatar == null || _avatarBtn == null || _avatarSelector == null || _avatarSelectorContent == null ||
                _languageBox == null || _language == null || _parentalControlBox == null || _chatDisable == null ||
                _chatEnable == null || _qualitySettingsBtn == null || _qualitySettingsBox == null ||
                _qualityCloseBtn == null || _waterBtn == null || _waterOff == null || _waterOn == null ||
                _qualityDropdown == null)
            {
                throw new Exception("UI Components missing in ChangeNameScene");
            }

            _maskBtn.onClick.AddListener(OnMaskClicked);
            _avatarBtn.onClick.AddListener(OnFrameButtonClick);
            // Shows the stored avatar; SetAvatar can later replace it with a Facebook picture.
            _avatar.sprite = Global.GetAvatar(GameDataManager.MyPlayerData.Avatar);

            //初始化头像列表
            foreach (var avatarItem in Global.Avatars)
            {
                // The "default" entry is skipped, so it is never offered as a choice in the
                // picker.
                if (avatarItem.Key == "default")
                    continue;

                var avatarItemAvatar =
                    PrefabManager.AbInstantiate<GameObject>("Prefabs/AvatarItem", "AvatarItem", "Prefabs/AvatarItem");
                var avatarItemAvatarController = avatarItemAvatar.GetComponent<AvatarItemController>();
                if (avatarItemAvatarController != null)
                {
                    // SetParent keeps the world transform by default, so the local scale is reset
                    // to one after parenting to the scroll content.
                    avatarItemAvatarController.transform.SetParent(_avatarSelectorContent);
                    avatarItemAvatarController.transform.localScale = Vector3.one;
                    // Each item is given OnAvatarSelected as its callback for picks.
                    avatarItemAvatarController.SetAvatar(avatarItem.Key, OnAvatarSelected);
                }
            }

            // The name starts in display mode; OnEditClick swaps in the input field.
            TxtName.text = GameDataManager.MyPlayerData.Name;
            TxtName.gameObject.SetActive(true);
            InputName.gameObject.SetActive(false);
            TxtShortId.text = string.Format("ID: {0}", GameDataManager.MyPlayerData.ShortId);

            // The flag colours show state: green for on, red for off.
            SwitchOnOff(MusicFlag, GameDataManager.MyGameData.Music ? Color.green : Color.red);
            SwitchOnOff(SoundFlag, GameDataManager.MyGameData.Sound ? Color.green : Color.red);

            WaitEffect.SetActive(false);
            SuccessEffect.gameObject.SetActive(false);

            // The default comes from the running language service, and a code saved by
            // OnLanguageClick under the same hashed key overrides it.
            _currentIsoCode = LanguageService.LanguageToIso(LanguageService.GetCurrentLanguage().Name);
            string key = Cryptography.Md5("__language");
            if (CryptoPrefs.HasKey(key))
            {
                _currentIsoCode = CryptoPrefs.GetString(key, string.Empty);
            }

            // Marks the matching country and copies its flag before the box is hidden.
            UpdateLanguageSelected(_currentIsoCode);
            _languageBox.gameObject.SetActive(false);
            _parentalControlBox.gameObject.SetActive(false);
            _qualitySettingsBtn.gameObject.SetActive(false);
            _qualitySettingsBox.gameObject.SetActive(false);

            // Parks the panel off screen so the first activation can tween it in.
            ResetUiPosition();
            base.Start();
        }

        protected override void OnActivated()
        {
            TxtName.text = GameDataManager.MyPlayerData.Name;
            // Re-enables the picker animation that OnDeactivated turned off.
            if (_avatarSelectorAnimation != null)
            {
                _avatarSelectorAnimation.enabled = true;
            }

            _avatarSelector.gameObject.SetActive(false);
            // The reset must come before the tween so every opening starts from the same
            // off-screen pose.
            ResetUiPosition();
            UiMoveOutEffects();
            // The hidden package-name counter starts again on each opening.
            _packageNameClicked = 0;
            RefreshFacebookButton();
            UpdateChatButton();
            // Asks FacebookController for the player's Facebook avatar each time the screen opens.
            GetFacebookAvatar();
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            if (_avatarSelectorAnimation != null)
            {
                _avatarSelectorAnimation.enabled = false;
            }

            _avatarSelector.gameObject.SetActive(false);
            base.OnDeactivated();
        }

        private void OnFrameButtonClick()
        {
            _avatarSelector.gameObject.SetActive(true);
            if (_avatarSelectorAnimation != null)
            {
                // Plays the selector's default clip by its name.
                _avatarSelectorAnimation.Play(_avatarSelectorAnimation.clip.name);
            }
        }

        /// <summary>
        /// A pick is sent to the server only when it differs from the stored avatar. The request
        /// goes out before the local value changes (the gateway skips a call that changes
        /// nothing), and the server result is ignored.
        /// </summary>
        private void OnAvatarSelected(int avatarIndex, Sprite sprite)
        {
            _avatar.sprite = sprite;
            _selectedAvatarIndex = avatarIndex;
            _avatarSelector.gameObject.SetActive(false);
            if (_selectedAvatarIndex != GameDataManager.MyPlayerData.Avatar)
            {
                Gateway.ChangeName(GameDataManager.MyPlayerData.Guid, GameDataManager.MyGameData.NickName,
                    _selectedAvatarIndex, or => { });
                GameDataManager.MyPlayerData.Avatar = _selectedAvatarIndex;
                GameDataManager.MyGameData.Avatar = _selectedAvatarIndex;
            }
        }

        private void OnMaskClicked()
        {
            if (_avatarSelector.gameObject.activeSelf)
            {
                _avatarSelector.gameObject.SetActive(false);
            }
            // Each close call only deactivates its box, so the mask hides every overlay whichever
            // one is open.
            OnLanguageBoxClose();
            OnParentalControlBoxClose();
            OnQualitySettingsClose();
        }

        public void OnSoundToggle()
        {
            // Flips the stored flag and recolours its indicator.
            GameDataManager.MyGameData.Sound = !GameDataManager.MyGameData.Sound;
            SwitchOnOff(SoundFlag, GameDataManager.MyGameData.Sound ? Color.green : Color.red);
        }

        public void OnMusicToggle()
        {
            GameDataManager.MyGameData.Music = !GameDataManager.MyGameData.Music;
            SwitchOnOff(MusicFlag, GameDataManager.MyGameData.Music ? Color.green : Color.red);
            // Unlike sound, music also raises BgMusicToggle so that subscribers learn of the
            // change.
            BgMusicToggle();
        }

        public void OnChatSwitchClick()
        {
            GameDataManager.MyGameData.ChatEnable = !GameDataManager.MyGameData.ChatEnable;
            UpdateChatButton();
            // The chat overlay follows the new value at once.
            if (GameDataManager.MyGameData.ChatEnable)
            {
                ChatSceneController.Show();
            }
            else
            {
                ChatSceneController.Hide();
            }
        }

        private void UpdateChatButton()
        {
            _chatDisable.SetActive(!GameDataManager.MyGameData.ChatEnable);
            _chatEnable.SetActive(GameDataManager.MyGameData.ChatEnable);
        }

        public void OnExchangeClick()
        {
            string cdkey = _inputCdkey.text;
            // Empty codes and codes under six characters are rejected here without a request. For
            // example, "abc12" (5 characters) shows the format message, while "abc123" is sent.
            if (!string.IsNullOrEmpty(cdkey) && cdkey.Length >= 6)
            {
                // The button stays disabled and greyed until the callback, which blocks repeat
                // taps while the request is out.
                _btnExchange.enabled = false;
                _btnExchange.GetComponent<Image>().GreyOut();
                Gateway.Exchange(cdkey, er =>
                {
                    // The button is restored and the input cleared whatever the result.
                    _btnExchange.enabled = true;
                    _btnExchange.GetComponent<Image>().UnGreyOut();
                    _inputCdkey.text = string.Empty;
                    // ErrorCode 1 means success; any other value is reported as an invalid code.
                    if (er.ErrorCode != 1)
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "InvalidCode", "兑换码无效,请查正后再试"));
                    }
                    else
                    {
                        // This screen closes before ExchangeScene opens with the code and the
                        // reward items from the response state.
                        Close(false);
                        Popup("ExchangeScene",
                            new Dictionary<string, object>
                            {
                                {"Code", cdkey},
                                {"RewardList", er.State.Items}
                            });
                    }
                });
            }
            else
            {
                // Bad input is cleared too, so the player starts the next attempt from an empty
                // field.
                _inputCdkey.text = string.Empty;
                MessageBox.Show(LanguageService.GetFromFile("UI", "InvalidCode", "兑换码格式不正确"));
            }
        }

        public void OnCDkeyChanged(string cdkey)
        {
        }

        private static void SwitchOnOff(Image btn, Color color)
        {
            btn.color = color;
        }

        public void OnNameChanged(string newName)
        {
            // The check reads InputName.text, not the newName argument.
            if (ChangeNameSceneController.ValidateName(InputName.text))
            {
                TxtName.gameObject.SetActive(true);
                InputName.gameObject.SetActive(false);

                // An unchanged name skips the request and only restores the edit button.
                if (InputName.text != TxtName.text)
                {
                    // The label shows the new name before the server answers, while stored data
                    // changes only on success.
                    TxtName.text = InputName.text;
                    WaitEffect.SetActive(true);
                    Gateway.ChangeName(GameDataManager.MyPlayerData.Guid, InputName.text,
                        GameDataManager.MyPlayerData.Avatar,
                        or =>
                        {
                            // Any ErrorCode other than 1 is a failure: the spinner stops and the
                            // edit button returns.
                            if (or.ErrorCode != 1)
                            {
                                BtnEdit.gameObject.SetActive(true);
                                WaitEffect.SetActive(false);
                                MessageBox.Show(LanguageService.GetFromFile("UI", "ChangeNameFailed",
                                    "Change name failed, please try again later."));
                            }
                            else
                            {
                                // On success the name goes into both player and game data and is
                                // saved before the success effect plays.
                                GameDataManager.MyPlayerData.Name = InputName.text;
                                GameDataManager.MyGameData.NickName = InputName.text;
                                GameDataManager.SaveData();
                                PlayChangeNameSuccessEffect();
                            }
                        });
                }
                else
                {
                    BtnEdit.gameObject.SetActive(true);
                }
            }
            else
            {
                // Invalid input returns to display mode with the old label, because TxtName was
                // not touched.
                TxtName.gameObject.SetActive(true);
                InputName.gameObject.SetActive(false);
                BtnEdit.gameObject.SetActive(true);
                MessageBox.Show(LanguageService.GetFromFile("UI", "InvalidName",
                    "Please enter a valid name, between 3 and 20 length."));
            }
        }

        public void OnEditClick()
        {
            TxtName.gameObject.SetActive(false);
            // The input is seeded with the current label and focused, so the player edits the
            // existing name.
            InputName.text = TxtName.text;
            InputName.gameObject.SetActive(true);
            InputName.ActivateInputField();
            // Hidden while editing; every path of OnNameChanged shows it again, the success path
            // through PlayChangeNameSuccessEffect.
            BtnEdit.gameObject.SetActive(false);
        }

        public void OnResetClick()
        {
            string msg = LanguageService.GetFromFile("UI", "ResetDataConfirm",
                "Are you sure to reset your farm data?");
            // Only the Yes option has an action; No just dismisses the box.
            var yes = new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "Yes", "Yes"),
                Action = () =>
                {
					GuideController.CanSaveData = true;
                    ContactController.GetInstance().Clear();
                    StallManager.ResetStall();
                }
            };
            var no = new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "No", "No")
            };
            MessageBox.Show(msg, yes, no);
        }

        public void OnRateClick()
        {
            Popup("RateUs");
        }

        public void OnCloseClick()
        {
            // Returns the play scene's UI to place before this screen closes.
            PlaySceneController.UiMoveBackEffect();
            Close();
        }

        public void OnPrivacyClick()
        {
            Application.OpenURL("http://www.game-site.example/privacy.html");
        }

        public void OnHelpClick()
        {
            // Placeholder {3} comes first, so the subject opens with "[VIP]" for VIP players and
            // with nothing otherwise. ShortId, platform and app version follow, joined by dashes:
            // ShortId 1234, platform Android and version 1.0 end the subject with
            // "1234-Android-1.0". The body is empty.
            PackageManager.ContactUs(GameDataManager.Email,
                string.Format("{3}Barn Story Support - {0}-{1}-{2}",
                    GameDataManager.MyPlayerData.ShortId,
                    PackageManager.GetPlatform(),
                    Application.version, GameDataManager.Vip ? "[VIP]" : string.Empty), string.Empty);
        }

        public void OnChangeLanguageClick()
        {
            _languageBox.gameObject.SetActive(true);
        }

        public void OnParentalControlBoxClose()
        {
            _parentalControlBox.gameObject.SetActive(false);
        }

        public void OnLanguageBoxClose()
        {
            _languageBox.gameObject.SetActive(false);
        }

        public void OnLanguageClick(Button button)
        {
            // Picking the language already in use closes the box without saving or reloading.
            if (_currentIsoCode == button.name)
            {
                _languageBox.gameObject.SetActive(false);
                return;
            }
            UpdateLanguageSelected(button.name);
            // Game data is saved before the new code is stored and content reloads; the box stays
            // open afterwards.
            GameDataManager.SaveData(false);
            // This is the same hashed key that Start reads, so the choice is restored on the next
            // start.
            string key = Cryptography.Md5("__language");
            CryptoPrefs.SetString(key, button.name);
            CryptoPrefs.Save();
            _currentIsoCode = button.name;
            LanguageService.Instance.LoadContent();
        }

        public void OnPackageNameClick()
        {
            _packageNameClicked ++;
            // The package name appears on the tenth click and on every click after it, until the
            // next activation resets the counter.
            if (_packageNameClicked >= 10)
            {
                MessageBox.Show(PackageManager.GetPackageName());
            }
        }

        public void OnParentalControlClick()
        {
            _parentalControlBox.gameObject.SetActive(true);
        }

        private void UpdateLanguageSelected(string isoCode)
        {
            // Country children are named by ISO code. The one equal to isoCode gets its Selected
            // mark and lends its flag to the language button. If none match, every mark is cleared
            // and the flag is left as it was.
            Transform countries = transform.FindChild("Mask/LanguageBox/LanguageGroup/Country");
            foreach (Transform country in countries)
            {
                if (country.name == isoCode)
                {
                    country.FindChild("Selected").gameObject.SetActive(true);
                    _language.sprite = country.Find("Flag").GetComponent<Image>().sprite;
                }
                else
                {
                    country.FindChild("Selected").gameObject.SetActive(false);
                }
            }
        }

        private void OnQualitySettingsClose()
        {
            _qualitySettingsBox.gameObject.SetActive(false);
        }

        private void OnQualitySettingsOpen()
        {
            _qualitySettingsBox.gameObject.SetActive(true);
        }

        private void OnWaterSwitchClick()
        {
            // Flips the global water flag, stores it under "WaterEffectEnable", refreshes the
            // switch and tells the play scene to apply it.
            Game.WaterEffectEnable = !Game.WaterEffectEnable;
            LocalStorage.SaveObject("WaterEffectEnable", Game.WaterEffectEnable);
            UpdateWaterButton();
            PlaySceneController.WaterStateUpdate();
        }

        private void UpdateWaterButton()
        {
            _waterOff.gameObject.SetActive(!Game.WaterEffectEnable);
            _waterOn.gameObject.SetActive(Game.WaterEffectEnable);
        }

        private void OnQualityChanged(int value)
        {
            GameDataManager.MyGameData.QualityLevel = value;
            LocalStorage.SaveObject("QualityLevel", value);
            // The level is stored in game data and where Game reads it at the start, and applied
            // immediately. The second argument allows the expensive changes to be applied.
            QualitySettings.SetQualityLevel(value, true);
        }

        private void UpdateQualityLevel()
        {
            // The dropdown index equals the stored quality level, the same value OnQualityChanged
            // writes.
            _qualityDropdown.value = GameDataManager.MyGameData.QualityLevel;
        }

        public void FacebookLogin()
        {
            // Two-second debounce: if the last accepted click was at 10.0 s, a click at 11.5 s is
            // ignored and one at 12.5 s starts a login. Contacts are cleared on every click,
            // accepted or not.
            if (Mathf.Abs(Time.time - _facebookClickTime) > 2)
            {
                FacebookController.Instance.FacebookLogin(null, true);
                _facebookClickTime = Time.time;
            }
            ContactController.GetInstance().Clear();
        }

        public void FacebookLogOut()
        {
            string msg = LanguageService.GetFromFile("UI", "FackbookLogOut",
                "Log out successfully will restart game. Are you sure to log out?");
            var yes = new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "Yes", "Yes"),
                Action = () =>
                {
                    // Data is saved before the logout call, then contacts are cleared.
                    GameDataManager.SaveData(false);
                    FacebookController.Instance.FacebookLogout();
                    ContactController.GetInstance().Clear();
                }
            };
            var no = new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "No", "No")
            };
            MessageBox.Show(msg, yes, no);
        }

        private void RefreshFacebookButton()
        {
            // A missing or empty socialId in PlayerPrefs shows only the login button; any stored
            // value shows only the logout button.
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
            {
                BtnFacebooklogin.gameObject.SetActive(true);
                BtnFacebooklogin.enabled = true;
                BtnFacebookLogOut.gameObject.SetActive(false);
            }
            else
            {
                BtnFacebooklogin.gameObject.SetActive(false);
                BtnFacebookLogOut.gameObject.SetActive(true);
            }
        }

        public static void SetAvatar(Sprite facebookAvatar)
        {
            _facebookAvatar = facebookAvatar;
            // The sprite is always stored, but it is applied only when a screen with an avatar
            // image exists and the sprite is not null.
            if (_instance != null && _instance._avatar != null && facebookAvatar != null)
            {
                _instance._avatar.sprite = facebookAvatar;
            }
        }

        public void FacebookShareLink()
        {
            FacebookController.Instance.Share();
        }

        private void GetFacebookAvatar()
        {
            FacebookController.Instance.GetFacebookAvatar();
        }

        private void ResetUiPosition()
        {

            // Start pose for the entry tween: 920 units below centre, squashed to 35% width and
            // 75% height.
            PanelTransform.localPosition = new Vector3(0, -920, 0);
            PanelTransform.localScale = new Vector3(0.35f, 0.75f, 1);
        }

        private void UiMoveOutEffects()
        {
            // Timeline: from 0 to 0.3 s the panel rises to y 0 at full size, from 0.3 to 0.4 s it
            // overshoots to y 30 at scale 1.05, and from 0.4 to 0.5 s it settles back. All six
            // tweens start at once and rely on SetDelay for their order.
            PanelTransform.DOLocalMoveY(0, 0.3f);
            PanelTransform.DOScale(Vector3.one, 0.3f);
            PanelTransform.DOLocalMoveY(30, 0.1f).SetDelay(0.3f);
            PanelTransform.DOScale(new Vector3(1.05f, 1.05f, 1f), 0.1f).SetDelay(0.3f);
            PanelTransform.DOLocalMoveY(0f, 0.1f).SetDelay(0.4f);
            PanelTransform.DOScale(Vector3.one, 0.1f).SetDelay(0.4f);
        }

        private void PlayChangeNameSuccessEffect()
        {
            WaitEffect.SetActive(false);
            SuccessEffect.gameObject.SetActive(true);
            // The fill sweeps from 0 to 1 in 0.3 s, and the fade starts at 0.35 s, takes 0.2 s and
            // then hides the effect.
            SuccessEffect.fillAmount = 0;
            SuccessEffect.color = Color.white;
            SuccessEffect.DOFillAmount(1, 0.3f);
            SuccessEffect.DOFade(0, 0.2f).SetDelay(0.35f)
                .OnComplete(() => SuccessEffect.gameObject.SetActive(false));
            // The edit button starts transparent and fades in over the same 0.35 to 0.55 s window
            // in which the effect fades out.
            BtnEdit.image.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0);
            BtnEdit.gameObject.SetActive(true);
            BtnEdit.image.DOFade(1, 0.2f).SetDelay(0.35f);
        }
    }
}
