/*
 * Drives the name and avatar screen. Start finds the UI parts by path, throws if any is missing,
 * wires the handlers and fills the selector with one AvatarItem per avatar except "default". Each
 * activation picks the helper dialog from the "State" parameter, resets the chosen avatar to the
 * player's current one and hides the selector; deactivation disables the animations. Confirming
 * validates the name and sends it with the chosen avatar. On error code 1, it updates and saves
 * both player and game data, then closes.
 */
using System;
using System.Globalization;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Framework.Controller;
using JallaRio.Components;
using JallaRio.Framework.Manager;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using Language;
using UnityEngine;
using UnityEngine.UI;

namespace JallaRio.Controllers
{
    public class ChangeNameSceneController : BaseSceneController
    {
        /// <summary>
        /// Starts at 1 and is set to the player's current avatar on each opening, so confirming
        /// without picking keeps it.
        /// </summary>
        private int _selectedAvatarIndex = 1;

        private Transform _horseGroup;

        private Text _dialog;

        private Transform _nameBox;

        private Image _avatar;

        private Button _frameBtn;

        private InputField _inputName;

        private Button _confirmBtn;

        private Animation _avatarSelectorAnimation;

        private Animation _availableAnimation;

        private RectTransform _avatarSelector;

        private RectTransform _avatarSelectorContent;

        protected override void Start()
        {
            _horseGroup = transform.FindChild("Mask/Content/Horse");
            if (_horseGroup != null)
                _dialog = _horseGroup.FindChild<Text>("Dialog");

            _nameBox = transform.FindChild("Mask/Content/NameBox");
            if (_nameBox != null)
            {
                _avatar = _nameBox.FindChild<Image>("AvatarGroup/Avatar");
                _inputName = _nameBox.FindChild<InputField>("InputName");
                _confirmBtn = _nameBox.FindChild<Button>("ConfirmButton");

                _frameBtn = _nameBox.FindChild<Button>("AvatarGroup/Frame");
                _avatarSelector = _nameBox.FindChild<RectTransform>("AvatarGroup/AvatarSelector");
                _avatarSelectorContent = _avatarSelector.transform.FindChild<RectTransform>("Viewport/Content");
            }

            // Failing here means the handlers below can use these fields without null checks.
            if (_horseGroup == null ||
                _dialog == null ||
                _nameBox == null ||
                _avatar == null ||
                _frameBtn == null ||
                _inputName == null ||
                _confirmBtn == null ||
                _avatarSelector == null ||
                _avatarSelectorContent == null)
            {
                throw new Exception("UI Components missing in ChangeNameScene");
            }

            // Either animation may be absent; every later use checks for null.
            _avatarSelectorAnimation = _avatarSelector.GetComponent<Animation>();
            _availableAnimation = _confirmBtn.GetComponent<Animation>();

            _confirmBtn.onClick.AddListener(OnConfirmButtonClick);
            _inputName.onEndEdit.AddListener(OnEditEnd);

            // The placeholder is localized only when it is a Text component.
            Text placeholder = _inputName.placeholder as Text;
            if (placeholder != null)
            {
                placeholder.GetComponent<LanguageText>().SetText("UI", "EnterName", "Enter your name here...");
            }

            _frameBtn.onClick.AddListener(OnFrameButtonClick);
            _avatar.sprite = Global.GetAvatar(GameDataManager.MyPlayerData.Avatar);

            // "default" is skipped because AvatarItemController uses it as the fallback sprite
            // rather than as a pickable avatar.
            foreach (var avatarItem in Global.Avatars)
            {
                if(avatarItem.Key == "default")
                    continue;

                var go = PrefabManager.AbInstantiate<GameObject>("Prefabs/AvatarItem", "AvatarItem", "Prefabs/AvatarItem");
                AvatarItemController ctrl = go.GetComponent<AvatarItemController>();
                if (ctrl != null)
                {
                    ctrl.transform.SetParent(_avatarSelectorContent);
                    // SetParent keeps world placement by default, which can change the local
                    // scale, so the scale is reset to one.
                    ctrl.transform.localScale = Vector3.one;
                    ctrl.SetAvatar(avatarItem.Key, OnAvatarSelected);
                }
            }




            base.Start();
        }

        protected override void OnActivated()
        {
            // "Guide", "Chat" and "Profanity" each show the horse with its own tip, and the Guide
            // tip inserts the player's level. Any other value, including none, hides the horse.
            string state = GetParam<string>("State");
            if (state == "Guide" )
            {
                if(_dialog != null)
                    _dialog.GetComponent<LanguageText>().SetText("UI", "ChangeNameTip1",
                        "Congratulations for upgrading to {0} level, name your farm and legend will start here!",
                        GameDataManager.MyGameData.Level);

                _horseGroup.gameObject.SetActive(true);
            }
            else if (state == "Chat")
            {
                if (_dialog != null)
                    _dialog.GetComponent<LanguageText>().SetText("UI", "ChangeNameTip2",
                        "Choose a farm name in order to speak on chat channel.");

                _horseGroup.gameObject.SetActive(true);
            }
            else if (state == "Profanity")
            {
                if (_dialog != null)
                    _dialog.GetComponent<LanguageText>().SetText("UI", "ChangeNameTip3",
                        "Your name contains sensitive words so give your farm a new name.");

                _horseGroup.gameObject.SetActive(true);
            }
            else
            {
                _horseGroup.gameObject.SetActive(false);
            }

            // Re-enables the animations that OnDeactivated switched off.
            if (_avatarSelectorAnimation != null)
                _avatarSelectorAnimation.enabled = true;

            if (_availableAnimation != null)
                _availableAnimation.enabled = true;

            // Resetting on each opening drops an avatar picked but not confirmed during a previous
            // visit.
            _selectedAvatarIndex = GameDataManager.MyPlayerData.Avatar;
            _avatar.sprite = Global.GetAvatar(_selectedAvatarIndex);
            _avatarSelector.gameObject.SetActive(false);

            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            if (_avatarSelectorAnimation != null)
                _avatarSelectorAnimation.enabled = false;

            if (_availableAnimation != null)
                _availableAnimation.enabled = false;

            _avatarSelector.gameObject.SetActive(false);

            base.OnDeactivated();
        }

        /// <summary>
        /// Plays the confirm button's animation when the typed name is valid and stops it
        /// otherwise; the isPlaying checks avoid restarting or stopping it twice.
        /// </summary>
        public void OnEditEnd(string inputName)
        {
            if (ValidateName(inputName))
            {
                if (_availableAnimation != null)
                {
                    if (!_availableAnimation.isPlaying)
                        _availableAnimation.Play(_availableAnimation.clip.name);
                }
            }
            else
            {

                if (_availableAnimation != null)
                {
                    if (_availableAnimation.isPlaying)
                        _availableAnimation.Stop(_availableAnimation.clip.name);
                }
            }
        }

        /// <summary>
        /// Null or empty input fails. After trimming, the name must not equal "player" in any case,
        /// must be 3 to 20 characters long and must pass the profanity check. For example, " Ab "
        /// trims to length 2 and fails. The trimmed copy is used only for checking; the untrimmed
        /// input is what gets sent.
        /// </summary>
        public static bool ValidateName(string playerName)
        {
            if (string.IsNullOrEmpty(playerName))
            {
                return false;
            }

            playerName = playerName.Trim();
            return playerName.ToLower(CultureInfo.InvariantCulture) != "player" &&
                   playerName.Length >= 3 && playerName.Length <= 20 &&
                   !Global.ProfanityCheck(playerName);
        }
        private void OnConfirmButtonClick()
        {
            if (ValidateName(_inputName.text))
            {
                // ErrorCode 1 means success; any other code shows a failure message and leaves the
                // screen open for another try.
                Gateway.ChangeName(GameDataManager.MyPlayerData.Guid, _inputName.text, _selectedAvatarIndex,
                @or =>
                {
                    if (@or.ErrorCode != 1)
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "ChangeNameFailed", "Change name failed, please try again later."));
                        return;
                    }

                    // Name and avatar are written to both player data and game data before saving,
                    // so the two stay consistent.
                    GameDataManager.MyPlayerData.Name = _inputName.text;
                    GameDataManager.MyPlayerData.Avatar = _selectedAvatarIndex;

                    GameDataManager.MyGameData.NickName = _inputName.text;
                    GameDataManager.MyGameData.Avatar = _selectedAvatarIndex;

                    GameDataManager.SaveData();

                    Close();
                });
            }
            else
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "InvalidName", "Please enter a valid name, between 3 and 20 length."));
            }
        }

        /// <summary>
        /// Opens the avatar list and plays its opening animation when present.
        /// </summary>
        private void OnFrameButtonClick()
        {

            _avatarSelector.gameObject.SetActive(true);
            if (_avatarSelectorAnimation != null)
                _avatarSelectorAnimation.Play(_avatarSelectorAnimation.clip.name);
        }

        /// <summary>
        /// Called by each AvatarItemController; it only records the choice and updates the preview,
        /// and nothing is sent until confirm.
        /// </summary>
        private void OnAvatarSelected(int index, Sprite sprite)
        {
            _avatar.sprite = sprite;
            _selectedAvatarIndex = index;

            _avatarSelector.gameObject.SetActive(false);
        }

    }
}
