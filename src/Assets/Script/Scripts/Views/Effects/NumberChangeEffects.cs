/*
 * Shows a number on the attached Text and, when the target is larger, counts it up from origNumber
 * while a DOTween color tween blends the text from origColor to targetColor. The three-argument
 * SetNumber just shows a fixed value: it passes the same number and color as both start and
 * target, so no tween starts and the particle is hidden. The tween's OnUpdate callback writes each
 * in-between value, and OnComplete snaps to the exact target. Each value is shown either as plain
 * digits or through TimeFormatter when isTime is set.
 */
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Effects
{
    [RequireComponent(typeof(Text))]
    public class NumberChangeEffects : MonoBehaviour
    {
        private Text _numberText;

        public GameObject Particle;

        private float _duration;

        private float _durationTimer;

        private int _curNumber;

        private int _tarNumber;

        private int _origNumber;

        private bool _isTime;

        void Awake()
        {
            _numberText = GetComponent<Text>();
        }

        public void SetNumber(int origNumber,Color origColor,bool isTime=false)
        {
            SetNumber(origNumber,origColor,origNumber,origColor,0,0,isTime);
        }
        /// <summary>
        /// Set Input NumberChange Public MEthod
        /// </summary>
        /// <param name="origColor">Color</param>
        /// <param name="targetColor">Target Color</param>
        /// <param name="origNumber">Origin Number</param>
        /// <param name="targetNumber">Target Number</param>
        /// <param name="duration">Delay to Complete</param>
        public void SetNumber(int origNumber,Color origColor ,int targetNumber,Color targetColor,float delay = 0,float duration = 0, bool isTime = false)
        {
            // The state is reset here because the OnUpdate and OnComplete callbacks read these
            // fields later.
            _origNumber = _curNumber =  origNumber;
            _tarNumber = targetNumber;
            _duration = duration;
            _durationTimer = 0;
            _isTime = isTime;
            if (isTime)
            {
                _numberText.text = TimeFormatter.FormatLongTimeWithoutUnit(_curNumber);
            }
            else
            {
                _numberText.text = _curNumber.ToString();
            }
            // Killing the previous tween stops its OnUpdate and OnComplete from writing an old
            // count over the new value.
            _numberText.DOKill();
            _numberText.color = origColor;
            // Only an increase plays the animation and particle. An equal or smaller target leaves
            // origNumber showing and hides the particle.
            if (targetNumber > origNumber)
            {
                if (Particle != null && !Particle.activeInHierarchy)
                {
                    Particle.SetActive(true);
                }

                _numberText.DOKill();
                // The tween starts after a fixed 0.2 second delay with an InQuart ease, and the
                // count is driven from its update and complete callbacks.
                _numberText.DOColor(targetColor,duration).SetDelay(0.2f).SetEase(Ease.InQuart).OnUpdate(OnUpdate).OnComplete(OnComplete);
            }
            else if (Particle != null && Particle.activeInHierarchy)
            {
                Particle.SetActive(false);
            }
        }

        private void OnUpdate()
        {
            _durationTimer += Time.deltaTime;
            // The fraction timer/duration is passed to SmoothStep, which clamps it to 0..1. For
            // example, from 100 to 200 with a duration of 1, at 0.5 seconds SmoothStep gives 150.
            _curNumber = Mathf.RoundToInt(Mathf.SmoothStep(_origNumber,_tarNumber,_durationTimer / _duration));
            if (_isTime)
            {
                _numberText.text = TimeFormatter.FormatLongTimeWithoutUnit(_curNumber);
            }
            else
            {
                _numberText.text = _curNumber.ToString();
            }
        }

        private void OnComplete()
        {
            // Rounding and frame timing can leave the count just short, so on completion it is set
            // to exactly the target.
            _curNumber = _tarNumber;
            if (_isTime)
            {
                _numberText.text = TimeFormatter.FormatLongTimeWithoutUnit(_curNumber);
            }
            else
            {
                _numberText.text = _curNumber.ToString();
            }
        }
        
    }   
}
