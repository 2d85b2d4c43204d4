/*
 * Runs the order-delivery balloon through an Animator state machine and DOTween moves of its
 * parent transform. Load starts a trip. LateUpdate reacts to the FlyTo and FlyBack states by
 * tweening out to a random point and back home, and the tween callbacks Trade and Porting advance
 * the animator. Exp and coins from a finished order stay aboard until Unload pays them out and
 * clears the saved last-order amounts. The static Instance and _animator, which the static members
 * share, are set in Start and cleared in OnDestroy. After a pause, the balloon is placed again
 * from the saved order completion time.
 */
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Interface;
using JallaRio.Manager;
using System;
using UnityEngine;
using UUNI.Utilities;
using Language;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;

namespace JallaRio.Controllers
{
    /// <summary>
    /// Relies on animator bool parameters Load, Trade, Porting and Unload and on states named Idle,
    /// Porting, FlyTo and FlyBack; every lookup below is by these strings.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class FireBalloonController : MonoBehaviour, ISelectable
    {
        public static FireBalloonController Instance;

        private static Animator _animator;
        /// <summary>
        /// Home position in the parent's local space; trips go to points on a circle around it, 10
        /// units higher.
        /// </summary>
        private static readonly Vector3 OriginalPosition = new Vector3(486.61f, 32f, 530.64f);

        private bool _idle;
        /// <summary>
        /// _flyingTo and _flyingBack mark a running tween, so LateUpdate starts each leg only once.
        /// _needUnload marks cargo waiting to be paid out and also keeps new flights from starting.
        /// </summary>
        private bool _flyingTo;
        private bool _flyingBack;
        private bool _needUnload;

        private int _exp;
        private int _coins;
        /// <summary>
        /// Summed length of the porting and load clips, read in Start. It is taken off the order
        /// interval, and the remainder is split between the two flight legs.
        /// </summary>
        private float _totalAnimationTime = 0f;
        private float _portingAnimationTime = 0f;
        /// <summary>
        /// False from a pause until the server time syncs again, which keeps LateUpdate from
        /// starting flights on stale time.
        /// </summary>
        private bool _timeSynced = false;

        /// <summary>
        /// Set by OnDisable, so that OnEnable rebuilds the state only after a real disable and not
        /// on the first enable.
        /// </summary>
        private bool _disabled;

        [HideInInspector]
        public static bool Flying
        {
            get { return Instance != null && (Instance._flyingTo || Instance._flyingBack); }
        }

        [HideInInspector]
        public static bool NeedUnload
        {
            get { return Instance != null && Instance._needUnload; }
        }

        public static bool Enabled
        {
            // Taps act on the balloon only while it is at home, either idle or waiting to unload.
            get { return IsState("Idle") || IsState("Porting"); }
        }

        private void Start()
        {
            Instance = this;
            _timeSynced = true;
            _animator = GetComponent<Animator>();
            // Only the clips named FireBalloonPorting and FireBalloonLoad count toward the total;
            // the porting clip's length is also kept on its own for RestoreState.
            AnimationClip[] clips = _animator.runtimeAnimatorController.animationClips;
            foreach(AnimationClip clip in clips)
            {
                if(clip.name == "FireBalloonPorting")
                {
                    _portingAnimationTime = clip.length;
                    _totalAnimationTime += clip.length;
                }
                else if (clip.name == "FireBalloonLoad")
                {
                    _totalAnimationTime += clip.length;
                }
            }

            if (_animator == null)
            {
                throw new Exception("Fireballoon need animator");
            }
            RestoreState();
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                // Removing before adding keeps repeated pauses from subscribing RestoreState more
                // than once.
                GameDataManager.OnServerTimeSyncCompleted -= RestoreState;
                GameDataManager.OnServerTimeSyncCompleted += RestoreState;
                // Kills the running tween without completing it, so Trade or Porting will not
                // fire; RestoreState then places the balloon again.
                transform.parent.DOKill(false);
                _timeSynced = false;
                Debugger.Debug("暂停时撤消所有dotween动画");
            }
        }

        private void RestoreState()
        {
            _timeSynced = true;
            _flyingTo = _flyingBack = _needUnload = false;

            // With no unpaid order amounts, only the Porting flag is cleared.
            if (GameDataManager.GameData.LastOrderExp <= 0 && GameDataManager.GameData.LastOrderMoney <= 0)
            {
                _animator.SetBool("Porting", false);
                return;
            }
            // Seconds still left of the order interval since the last order was completed; it is
            // negative once the interval is over.
            float time1 = ConfigModel.OtherConfig.OrderCompleteIntervalSecond -
                          (float)GameDataManager.LoginServerTime.Subtract(
                              GameDataManager.GameData.LastOrderCompletedTime).TotalSeconds;

            // Example: with an interval of 600 s and the order completed 100 s ago, time1 is 500.
            // With a 5 s porting clip the balloon is placed (500 - 5) / 600 * 200 = 165 units out
            // and flies back over 500 s.
            if (time1 > _portingAnimationTime)
            {
                float distance = (time1 - _portingAnimationTime) / ConfigModel.OtherConfig.OrderCompleteIntervalSecond * 200;
                Vector3 des = RandomDestination(distance);
                transform.parent.localPosition = des;
                _exp = GameDataManager.GameData.LastOrderExp;
                _coins = GameDataManager.GameData.LastOrderMoney;
                FlyBack(time1);
                Debugger.Debug("等待时间没到, 装着从外面飞回来,{0}|{1}", time1, GameDataManager.GameData.LastOrderCompletedTime);
            }
            else
            {
                // Interval over or nearly over: the balloon waits at home in the porting state
                // with its cargo ready to unload.
                transform.parent.localPosition = OriginalPosition;
                _exp = GameDataManager.GameData.LastOrderExp;
                _coins = GameDataManager.GameData.LastOrderMoney;
                _needUnload = true;
                _animator.SetBool("Porting", true);
                _animator.SetBool("Load", false);
                Debugger.Debug("等待时间已到, 直接在家里等着,{0}|{1}", time1, GameDataManager.GameData.LastOrderCompletedTime);
            }
        }

        private void OnEnable()
        {
            if (_disabled)
            {
                _disabled = false;
                RestoreState();
            }
        }

        private void OnDisable()
        {
            _disabled = true;
        }

        private void LateUpdate()
        {
            if (!_timeSynced)
            {
                return;
            }
            AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
            // A flight starts only if none is running and no cargo is waiting, so each pass
            // through the FlyTo or FlyBack state starts at most one tween.
            if (state.IsName("FlyTo") && !_flyingTo && !_needUnload && !_flyingBack)
            {
                FlyToRandomDestination();
                Debugger.Debug("FlyToRandomDestination in LateUpdate()");
            }
            if (state.IsName("FlyBack") && !_flyingBack && !_needUnload)
            {
                FlyBack();
                Debugger.Debug("FlyBack in LateUpdate()");
            }
            // Once the unload animation has returned to Idle, the Unload flag is cleared so it
            // does not play again.
            if (_animator.GetBool("Unload") && state.IsName("Idle"))
            {
                _needUnload = false;
                _animator.SetBool("Unload", false);
            }
        }

        private void OnDestroy()
        {
            GameDataManager.OnServerTimeSyncCompleted -= RestoreState;
            Instance = null;
            _animator = null;
        }

        /// <summary>
        /// Returns false when no balloon exists. Any cargo still waiting is paid out first, so the
        /// new amounts do not overwrite it.
        /// </summary>
        public static bool Load(int exp, int coins)
        {
            if (_animator == null)
            {
                return false;
            }

            Unload();

            Instance._exp = exp;
            Instance._coins = coins;
            _animator.SetBool("Load", true);
            _animator.SetBool("Trade", false);
            _animator.SetBool("Porting", false);
            _animator.SetBool("Unload", false);
            Instance._flyingTo = false;
            Instance._flyingBack = false;
            Instance._needUnload = false;
            return true;
        }

        public static void Unload()
        {
            if (_animator == null || !Instance._needUnload)
            {
                return;
            }
            Instance._needUnload = false;
            // The unload animation is triggered only from the porting state; the payout below
            // happens in either case.
            if (IsState("Porting"))
            {
                _animator.SetBool("Porting", false);
                _animator.SetBool("Unload", true);
            }
            // The reward animations start at the Coins child. Their durations are passed on so exp
            // and money are credited in step with them, and the saved amounts are zeroed so
            // RestoreState will not pay them again.
            Vector3 vec3 = Instance.transform.FindChild("Coins").position;

            float duration = CollectionUIAnimationController.PlayAddExpAnimation(vec3, Instance._exp);
            GameDataManager.AddExp(Instance._exp, duration);
            GameDataManager.GameData.LastOrderExp = 0;

            duration = CollectionUIAnimationController.PlayAddCoinsAnimation(vec3, Instance._coins);
            GameDataManager.Income(CurrencyType.Money, Instance._coins, IncomeReason.Order, null, duration);
            GameDataManager.GameData.LastOrderMoney = 0;
            AnalyticsManager.CompleteOrderEvent(Instance._coins, Instance._exp);
        }

        private static void Trade()
        {
            _animator.SetBool("Load", false);
            _animator.SetBool("Trade", true);
        }

        private static void Porting()
        {
            // Porting is applied only if the animator is still in FlyBack when the return tween
            // ends.
            if (!IsState("FlyBack"))
            {
                return;
            }
            _animator.SetBool("Trade", false);
            _animator.SetBool("Porting", true);
            Instance._flyingTo = false;
            Instance._flyingBack = false;
        }

        private static void FlyToRandomDestination()
        {
            Instance._flyingTo = true;
            Instance._flyingBack = false;
            Instance._needUnload = false;
            _animator.SetBool("Load", false);
            Vector3 vec3 = RandomDestination(200);
            // Each leg gets half of what is left of the interval after the clips. Example: 600 s
            // with clips totalling 20 s gives 290 s per leg.
            float random = (ConfigModel.OtherConfig.OrderCompleteIntervalSecond - Instance._totalAnimationTime) / 2f;
            Instance.transform.parent.DOLocalMove(vec3, random).OnComplete(Trade);

        }

        private static Vector3 RandomDestination(float distance)
        {
            // Turns a random whole-number angle from 0 to 359 into radians for Sin and Cos.
            float radian = 0.017453292f * UnityEngine.Random.Range(0, 360);
            return new Vector3(OriginalPosition.x + distance * Mathf.Sin(radian),
                OriginalPosition.y + 10,
                OriginalPosition.z + distance * Mathf.Cos(radian));
        }

        private static void FlyBack(float duration = 0)
        {
            Instance._flyingTo = false;
            Instance._flyingBack = true;
            Instance._needUnload = true;
            // Trade stays set only for a flight restored with an explicit duration; a normal
            // return clears it.
            _animator.SetBool("Trade", !duration.Equals(0));
            _animator.SetBool("Load", false);
            float random = (ConfigModel.OtherConfig.OrderCompleteIntervalSecond - Instance._totalAnimationTime) / 2f;
            Instance.transform.parent.DOLocalMove(OriginalPosition, duration != 0 ? duration : random).OnComplete(Porting);
        }

        private static bool IsState(string stateName)
        {
            // False when no balloon exists, so the static checks are harmless before Start or
            // after OnDestroy.
            return _animator != null && _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }

        #region ISelectable implement

        public Transform TForm { get; set; }
        public bool Selected { get; set; }

        /// <summary>
        /// Taps while the balloon is away only return the touch controller to idle.
        /// </summary>
        public void Select()
        {
            Selected = true;
            if (Enabled)
            {
                TouchOrder();
            }
            else
            {
                Assets.Farm.Scripts.Controller.TouchController.Init.ChangeState(UIState.Idle);
            }
        }

        public void UnSelect()
        {
            Selected = false;
        }

        #endregion

        private void TouchOrder()
        {
            // Orders are open when the level table row for the player's level, capped at the table
            // size, has a positive OrderCount; level 1 reads row 0.
            if (Assets.Farm.Scripts.Config.ConfigModel.LevelExp[Mathf.Min(Assets.Farm.Scripts.Data.GameDataManager.GameData.Level, Assets.Farm.Scripts.Config.ConfigModel.LevelExp.Count) - 1].OrderCount >0)
            {
                if (Enabled && NeedUnload)
                {
                    Unload();
                }
                else
                {
                    Assets.Farm.Scripts.AudioManager.ButtonClick();
                    JallaRio.Framework.Game.Current.SceneManager.Popup("OrderScene");
                    Assets.Farm.Scripts.Controller.TouchController.Init.ChangeState(UIState.PopupBuildingMenu);
                    
                    PlaySceneController.UiMoveOutEffect();
                }
            }
            else
            {
                // Otherwise a localized unlock message is shown, with the level filled in as the
                // fixed value 4.
                const string text = "{0} Unlock on Level {1}";
                string order = LanguageService.GetFromFile("UI", "Order", "Order");

                MessageBox.Show(LanguageService.GetFromFile("UI", "UnlockTemplate", text,
                    new object[] { order, 4 }));
            }
        }
    }
}
