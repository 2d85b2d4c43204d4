/*
 * Swings the object's X scale between about 1 and -1 and back, using real time, so the object
 * narrows, mirrors horizontally and widens again. _isUp records which way the sweep is heading,
 * and Reset puts the cycle back at its start.
 */
using UnityEngine;

namespace Assets.Farm.Scripts.Effects
{
    public class AutoScalingEffects : MonoBehaviour
    {
        public float Speed = 1;
        private bool _isUp;
        private float _xScale = 1;

        /// <summary>
        /// Unity also calls a method named Reset when the component is added or reset in the
        /// editor. It restores full scale and a shrinking first sweep.
        /// </summary>
        public void Reset()
        {
            _xScale = 1;
            _isUp = false;
            transform.localScale = Vector3.one;
        }
        void Update()
        {
            if (!_isUp)
            {
                // With Speed 1, going from 1 to below -0.99 takes about 1.99 real seconds. The
                // last step can overshoot -1 slightly before the direction flips.
                if (_xScale > -0.99f)
                {
                    _xScale -= Speed*Time.unscaledDeltaTime;
                    transform.localScale = new Vector3(_xScale, 1, 1);
                }
                else
                {
                    _isUp = true;
                }
            }
            else
            {
                if (_xScale < 0.99f)
                {
                    _xScale += Speed * Time.unscaledDeltaTime;
                    transform.localScale = new Vector3(_xScale, 1, 1);
                }
                else
                {
                    _isUp = false;
                }
            }
        }
    }
}
