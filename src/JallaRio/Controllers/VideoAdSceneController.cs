/*
 * Popup that offers a rewarded video ad and pays out its reward. Start finds child objects by path
 * and throws if the root animation, the play button's animation, either button, or Info is
 * missing; the rest are optional and null-checked. While active, the popup listens to AdManager
 * events, and RefreshUi picks one of three states in order: an unclaimed stored reward, the daily
 * view limit reached, or an offer to watch. Each state rebinds both buttons. Playing first runs a
 * transition animation in a coroutine; a completed view stores a reward in
 * GameDataManager.MyGameData.VideoAdReward, which GetReward pays out and clears.
 */
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Controllers;
using JallaRio.Framework;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Helper;
using System.Collections;
using Language;

namespace JallaRio.Controllers
{
    /// <summary>
    /// Start needs an Animation here with at least one clip; its default clip is the transition
    /// played before the ad.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class VideoAdSceneController : BaseSceneController
    {
        private Transform _root;
        private Button _btnClose;
        private Animation _playAnimation;
        private string _playAnimationName;
        private Button _btnPlay;
        private Animation _playableAnimation;
        private string _playableAnimationName;
        private Image _playMask;
        private Image _pingMuGuang;
        private Transform _btnPlayPlay;
        private Transform _btnPlayOk;
        private Text _infoMessage;
        private Transform _infoWillGetRewards;
        private Transform _infoGotRewards;
        /// <summary>
        /// Captured in Start so Reset can undo what the transition animation moves, scales or
        /// recolours.
        /// </summary>
        private Vector3 _rootOriginalPosition;
        private Vector3 _rootOriginalScale;
        private Color _playMaskOriginalColor;
        private Color _pingMuGuangOriginalColor;

        protected override void Start()
        {
            _root = transform.FindChild("Root");
            _rootOriginalPosition = _root.localPosition;
            _rootOriginalScale = _root.localScale;

            _playAnimation = GetComponent<Animation>();
            // Missing required parts throw, so the popup fails at Start rather than on a later
            // click.
            if (_playAnimation == null || _playAnimation.GetClipCount() == 0)
            {
                throw new System.Exception("Can't find play animation");
            }
            // Only the default clip is used, by name, for every later play and playing check.
            _playAnimationName = _playAnimation.clip.name;

            _playMask = transform.FindChild<Image>("Root/PlayMask");
            if (_playMask != null)
            {
                _playMaskOriginalColor = _playMask.color;
            }
            _pingMuGuang = transform.FindChild<Image>("Root/pingmuguang");
            if (_pingMuGuang != null)
            {
                _pingMuGuangOriginalColor = _pingMuGuang.color;
            }

            _btnClose = transform.FindChild<Button>("Root/BtnClose");
            if (_btnClose == null)
            {
                throw new System.Exception("Can't find close button");
            }

            _btnPlay = transform.FindChild<Button>("Root/BtnPlay");
            if (_btnPlay == null)
            {
                throw new System.Exception("Can't find play button");
            }

            _playableAnimation = _btnPlay.GetComponent<Animation>();
            if (_playableAnimation == null || _playableAnimation.GetClipCount() == 0)
            {
                throw new System.Exception("Can't find playable animation on play button");
            }
            _playableAnimationName = _playableAnimation.clip.name;

            _btnPlayPlay = _btnPlay.transform.FindChild("Play");
            _btnPlayOk = _btnPlay.transform.FindChild("OK");

            var info = transform.FindChild("Root/Info");
            if (info == null)
            {
                throw new System.Exception("Can't find info GameObject");
            }
            _infoMessage = info.FindChild<Text>("Message");
            _infoWillGetRewards = info.FindChild("WillGetRewards");
            if (_infoWillGetRewards != null)
            {
                // Both labels get the same localised text once, at start-up.
                var text = _infoWillGetRewards.FindChild<Text>("Or1");
                if (text != null)
                {
                    text.GetComponent<LanguageText>().SetText("UI", "Or", "Or");
                }
                text = _infoWillGetRewards.FindChild<Text>("Or2");
                if (text != null)
                {
                    text.GetComponent<LanguageText>().SetText("UI", "Or", "Or");
                }
            }
            _infoGotRewards = info.FindChild("GotRewards");

            base.Start();
        }

        protected override void OnActivated()
        {
            RefreshUi();

            // Each activation adds one handler per event and OnDeactivated removes it, so handlers
            // don't pile up over repeated popups.
            AdManager.OnVideoAdPlayable += OnVideoAdPlayable;
            AdManager.OnVideoAdPlayed += OnVideoAdPlayed;
            AdManager.OnVideoAdFinished += OnVideoAdFinished;

            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            AdManager.OnVideoAdPlayable -= OnVideoAdPlayable;
            AdManager.OnVideoAdPlayed -= OnVideoAdPlayed;
            AdManager.OnVideoAdFinished -= OnVideoAdFinished;

            base.OnDeactivated();
        }

        private void OnVideoAdPlayable(bool playable)
        {
            if (playable)
            {
                // Repeated true notifications don't restart the pulse; RefreshUi runs only when
                // playability actually begins.
                if (!_playableAnimation.IsPlaying(_playableAnimationName))
                {
                    RefreshUi();
                    _playableAnimation.Play(_playableAnimationName);
                }
            }
            else
            {
                // A false notification stops the pulse but leaves texts and button bindings until
                // the next RefreshUi.
                _playableAnimation.Stop(_playableAnimationName);
            }
        }

        private void OnVideoAdPlayed()
        {
            // Restores layout and colours the transition changed before the ad took over.
            Reset();
            PlaySceneController.RefreshVideoAdState(true);
        }

        private void OnVideoAdFinished(AdFinishedEventArgs args)
        {
            if (args.IsCompletedView)
            {
                // Only a fully watched ad stores a reward; RefreshUi then switches to the claim
                // state if one was stored.
                RecordCompletedView();
            }
            RefreshUi();
        }

        private IEnumerator PlayVideoAdWithTransition()
        {
            _playAnimation.enabled = true;
            _playAnimation.Play(_playAnimationName);
            // Waits frame by frame until the clip stops or reaches its length, so the ad starts
            // only after the transition finishes.
            while (_playAnimation.IsPlaying(_playAnimationName) && _playAnimation[_playAnimationName].time < _playAnimation[_playAnimationName].length)
            {
                yield return new WaitForEndOfFrame();
            }
            AdManager.PlayVideoAd();
        }

        private void Reset()
        {
            _root.localPosition = _rootOriginalPosition;
            _root.localScale = _rootOriginalScale;
            if (_playMask != null)
            {
                _playMask.color = _playMaskOriginalColor;
            }
            if (_pingMuGuang != null)
            {
                _pingMuGuang.color = _pingMuGuangOriginalColor;
            }
            // Disabling the animation keeps it from driving the values just restored.
            _playAnimation.enabled = false;
        }

        private void RecordCompletedView()
        {
            // Only the first item of the computed list is kept; an empty list or an amount of 0
            // stores nothing, so the popup returns to the watch state.
            var rewardItems = RewardHelper.CalculateVideoReward(GameDataManager.MyGameData.VideoViewCountToday);
            var rewardItem = rewardItems.FirstOrDefault();
            if (rewardItem != null)
            {
                if (rewardItem.Amount > 0)
                {
                    GameDataManager.MyGameData.VideoAdReward = rewardItem;
                }
            }

        }

        private void RefreshUi()
        {
            // The mask switched on by the play click stays visible until the next refresh hides it
            // here.
            if (_playMask != null)
            {
                _playMask.gameObject.SetActive(false);
            }

            // A stored reward takes priority over the daily limit, so it can still be claimed
            // after the last allowed view.
            if (GameDataManager.MyGameData.VideoAdReward != null)
            {
                var reward = GameDataManager.MyGameData.VideoAdReward;

                if (_infoMessage != null)
                {
                    _infoMessage.gameObject.SetActive(false);
                }
                if (_infoWillGetRewards != null)
                {
                    _infoWillGetRewards.gameObject.SetActive(false);
                }
                if (_infoGotRewards != null)
                {
                    _infoGotRewards.gameObject.SetActive(true);
                    var icon = _infoGotRewards.FindChild<Image>("Icon");
                    if (icon != null)
                    {
                        icon.sprite = IconHelper.LoadIconSprite(reward.Type, reward.Id);
                        var amount = icon.transform.FindChild<Text>("Amount");
                        if (amount != null)
                        {
                            amount.text = string.Format("x{0}", reward.Amount);
                        }
                    }
                    var text = _infoGotRewards.FindChild<Text>("Text");
                    if (text != null)
                    {
                        text.GetComponent<LanguageText>().SetText("UI", "Rewards", "Rewards");
                    }
                }
                if (_btnPlayPlay != null)
                {
                    _btnPlayPlay.gameObject.SetActive(false);
                }
                if (_btnPlayOk != null)
                {
                    _btnPlayOk.gameObject.SetActive(true);
                }

                // RemoveAllListeners before each AddListener keeps one handler per button however
                // often RefreshUi runs.
                _btnPlay.onClick.RemoveAllListeners();
                _btnPlay.onClick.AddListener(() =>
                {
                    // Play pays out and refreshes into the next state; Close pays out too before
                    // closing, so closing with the button never leaves the reward unclaimed.
                    GetReward();

                    RefreshUi();
                });
                _btnClose.onClick.RemoveAllListeners();
                _btnClose.onClick.AddListener(() =>
                {
                    GetReward();

                    Close(false);
                });
                return;
            }

            // With a maximum of 5, a count of 5 already shows the come-back-tomorrow message and
            // both buttons just close.
            if (GameDataManager.MyGameData.VideoViewCountToday >= ConfigModel.VideoAdsMaxViewCount)
            {
                if (_infoMessage != null)
                {
                    _infoMessage.GetComponent<LanguageText>().SetText("UI", "WatchTomorrow", "Protect your eyesight! Watch it tomorrow!");
                    _infoMessage.gameObject.SetActive(true);
                }
                if (_infoWillGetRewards != null)
                {
                    _infoWillGetRewards.gameObject.SetActive(false);
                }
                if (_infoGotRewards != null)
                {
                    _infoGotRewards.gameObject.SetActive(false);
                }
                if (_btnPlayPlay != null)
                {
                    _btnPlayPlay.gameObject.SetActive(false);
                }
                if (_btnPlayOk != null)
                {
                    _btnPlayOk.gameObject.SetActive(true);
                }
                _btnPlay.onClick.RemoveAllListeners();
                _btnPlay.onClick.AddListener(() =>
                {
                    Close(false);
                });
                _btnClose.onClick.RemoveAllListeners();
                _btnClose.onClick.AddListener(() =>
                {
                    Close(false);
                });
                return;
            }

            // Watch state: message, reward preview, play icon and pulse all follow
            // AdManager.VideoAdPlayable; when unplayable the button shows OK and only closes.
            if (_infoMessage != null)
            {
                _infoMessage.gameObject.SetActive(true);
                if (AdManager.VideoAdPlayable)
                {
                    _infoMessage.GetComponent<LanguageText>().SetText("UI", "WatchAds", "Watch Video Ads to get random rewards!");
                }
                else
                {
                    _infoMessage.GetComponent<LanguageText>().SetText("UI", "FailGetAds", "Unable to get video information now, back later!");
                }
            }

            if (_infoWillGetRewards != null)
            {
                _infoWillGetRewards.gameObject.SetActive(AdManager.VideoAdPlayable);
            }
            if (_infoGotRewards != null)
            {
                _infoGotRewards.gameObject.SetActive(false);
            }
            if (_btnPlayPlay != null)
            {
                _btnPlayPlay.gameObject.SetActive(AdManager.VideoAdPlayable);
            }
            if (_btnPlayOk != null)
            {
                _btnPlayOk.gameObject.SetActive(!AdManager.VideoAdPlayable);
            }

            if (AdManager.VideoAdPlayable)
            {
                _playableAnimation.enabled = true;
                _playableAnimation.Play(_playableAnimationName);
            }
            else
            {
                _playableAnimation.Stop(_playableAnimationName);
                _playableAnimation.enabled = false;
            }

            _btnPlay.onClick.RemoveAllListeners();
            if (AdManager.VideoAdPlayable)
            {
                _btnPlay.onClick.AddListener(() =>
                {
                    if (_playMask != null)
                    {
                        _playMask.gameObject.SetActive(true);
                    }
                    // The ad itself starts from the coroutine, after the transition clip ends.
                    StartCoroutine(PlayVideoAdWithTransition());
                });
            }
            else
            {
                _btnPlay.onClick.AddListener(() =>
                {
                    Close(false);
                });
            }
            _btnClose.onClick.RemoveAllListeners();
            _btnClose.onClick.AddListener(() =>
            {
                Close(false);
            });
        }

        private void GetReward()
        {
            if (GameDataManager.MyGameData.VideoAdReward != null)
            {
                var reward = GameDataManager.MyGameData.VideoAdReward;
                // Type 100 pays currency, with id 1 as money and id 2 as diamonds; type 2 adds
                // goods of id to the inventory; any other pair pays nothing.
                switch (reward.Type)
                {
                    case 100:
                        switch (reward.Id)
                        {
                            case 1:
                                // The animation's returned time is passed on to Income together
                                // with the amount.
                                float time = CollectionUIAnimationController.PlayAddCoinsAnimationOnPopPage(transform, Vector3.zero, new Vector3(0, 80, 0), reward.Amount);
                                GameDataManager.Income(CurrencyType.Money, reward.Amount, IncomeReason.VideoAd, null, time);
                                break;
                            case 2:
                                time = CollectionUIAnimationController.PlayAddDiamondAnimationOnPopPage(transform, Vector3.zero, new Vector3(0, 80, 0), reward.Amount);
                                GameDataManager.Income(CurrencyType.Diamond, reward.Amount, IncomeReason.VideoAd, null, time);
                                break;
                        }
                        break;
                    case 2:
                        CollectionUIAnimationController.PlayAddGoodsAnimationOnPopPage(transform, Vector3.zero, new Vector3(0, 80, 0), reward.Id, reward.Amount);
                        GameDataManager.ChangeInventory(reward.Id, reward.Amount, true, true);
                        break;
                }
                // Cleared in every case, so one stored reward is paid out once.
                GameDataManager.MyGameData.VideoAdReward = null;
            }
        }
    }
}
