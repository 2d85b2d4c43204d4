/*
 * Shows a countdown on a button until 23:59:59 of the day in LastGetFreeRouletteTime, and hides
 * the button below level 4. Awake caches the child Animator and two Text objects and listens for
 * level changes for the component's whole lifetime, so LevelUp can reactivate the object while it
 * is inactive. While enabled, the component also listens for scene refreshes, which rerun
 * RefreshTimeUi. That method sets the countdown and picks which text shows, and Update then ticks
 * the countdown down each frame and swaps the texts.
 */
namespace Assets.Farm.Scripts.Controller
{
    using Assets.Farm.Scripts.Data;
    using Assets.Farm.Scripts.Helper;
    using JallaRio.Controllers;

    using UnityEngine;
    using UnityEngine.UI;

    public class RouletteUiButtonController : MonoBehaviour
    {
        private Transform _transform;

        private Animator _buttonAnimator;

        private Text _moreThanOneMinute;

        private Text _lessThanOneMinute;

        private float _countDown;

        private bool _isCountDown;

        private float _rotatingInterval;

        private void Awake()
        {
            this._transform = this.transform;
            this._buttonAnimator = this._transform.FindChild("Button").GetComponent<Animator>();

            this._moreThanOneMinute = this._transform.FindChild("MoreThanOneMinute").GetComponent<Text>();
            this._lessThanOneMinute = this._transform.FindChild("LessThanOneMinute").GetComponent<Text>();

            GameDataManager.LevelChanged += this.LevelUp;
        }

        private void OnEnable()
        {
            PlaySceneController.RefreshPlaySceneUi += this.RefreshTimeUi;

            // Deactivating here also runs OnDisable, which drops the refresh subscription just
            // added; LevelUp reactivates the object only when the level becomes exactly 4.
            if (GameDataManager.GameData.Level < 4)
            {
                this.gameObject.SetActive(false);
            }
        }

        private void OnDisable()
        {
            PlaySceneController.RefreshPlaySceneUi -= this.RefreshTimeUi;
        }

        private void OnDestroy()
        {
            GameDataManager.LevelChanged -= this.LevelUp;
        }

        private void Start()
        {
            this.RefreshTimeUi();
        }

        private void LevelUp(int value, float delay)
        {
            if (GameDataManager.GameData.Level == 4)
            {
                this.gameObject.SetActive(true);
            }
        }

        private void RefreshTimeUi()
        {
            // Only the day-of-year numbers are compared. On a different day there is no countdown:
            // both texts hide and the button animation plays.
            if (GameDataManager.LoginServerTime.DayOfYear != GameDataManager.GameData.LastGetFreeRouletteTime.DayOfYear)
            {
                this._isCountDown = false;

                this._moreThanOneMinute.gameObject.SetActive(false);
                this._lessThanOneMinute.gameObject.SetActive(false);
                if (this._buttonAnimator != null && !this._buttonAnimator.enabled)
                {
                    this._buttonAnimator.enabled = true;
                }
            }
            else
            {
                var time = GameDataManager.GameData.LastGetFreeRouletteTime;
                // Example: LastGetFreeRouletteTime at 10:00 and LoginServerTime at 23:58:30 on the
                // same day give 89 seconds, so the over-a-minute text shows. A zero or negative
                // result leaves the texts and the animator as they were.
                var endTime = new System.DateTime(time.Year, time.Month, time.Day, 23, 59, 59);
                this._countDown = (float)(endTime - GameDataManager.LoginServerTime).TotalSeconds;

                if (this._countDown > 0)
                {
                    this._isCountDown = true;
                    if (this._countDown >= 60)
                    {
                        this._moreThanOneMinute.gameObject.SetActive(true);
                        this._lessThanOneMinute.gameObject.SetActive(false);
                    }
                    else
                    {
                        this._moreThanOneMinute.gameObject.SetActive(false);
                        this._lessThanOneMinute.gameObject.SetActive(true);
                    }

                    if (this._buttonAnimator != null && this._buttonAnimator.enabled)
                    {
                        this._buttonAnimator.enabled = false;
                    }
                }
            }
        }

        private void Update()
        {
            if (this._isCountDown)
            {
                if (this._countDown > 0)
                {
                    // At exactly 60 seconds RefreshTimeUi picks the over-a-minute text (>= 60),
                    // but this test (> 60) switches to the under-a-minute text on the next frame.
                    if (this._countDown > 60)
                    {
                        this._moreThanOneMinute.text = this._countDown.FormatLongTimeWithoutUnit().Substring(0, 5);
                    }
                    else
                    {
                        if (this._moreThanOneMinute.gameObject.activeInHierarchy)
                        {
                            this._moreThanOneMinute.gameObject.SetActive(false);
                            this._lessThanOneMinute.gameObject.SetActive(true);
                        }

                        this._lessThanOneMinute.text = ((int)this._countDown).ToString();
                    }

                    // Unscaled delta time keeps the countdown at real speed whatever
                    // Time.timeScale is.
                    this._countDown -= Time.unscaledDeltaTime;
                }
                else
                {
                    // Once the count reaches zero, both texts hide. Nothing in this component
                    // re-enables the animator until RefreshTimeUi runs on a different day.
                    this._isCountDown = false;

                    this._moreThanOneMinute.gameObject.SetActive(false);
                    this._lessThanOneMinute.gameObject.SetActive(false);
                }
            }
        }
    }
}
