/*
 * Plays a looping pulse. Every Interval seconds a DOTween Sequence scales the object up to
 * ScaleMax and then down to ScaleMin, one after the other.
 */
using UnityEngine;
using DG.Tweening;

namespace Assets.Farm.Scripts.Effects
{
    public class UISimpleJumpEffects : MonoBehaviour
    {
        public float Interval = 1.2f;
        public float TimeScaleToBig = 0.3f;
        public float TimeScaleToSmall = 0.5f;
        public float ScaleMax = 1.1f;
        public float ScaleMin = 0.9f;
        private float _timer;
        private Transform _bgTransform;
        private Sequence _bgSequence;

        void Start()
        {
            // A full interval passes before the first pulse, and OnEnable resets it again, so
            // re-enabling delays the next pulse by Interval.
            _timer = Interval;
            _bgTransform = transform;
        }

        void OnEnable()
        {
            _timer = Interval;
        }

        void OnDestroy()
        {
            if (_bgSequence != null)
            {
                // Only the most recent sequence is kept, so only that one is killed when the
                // object is destroyed.
                _bgSequence.Kill();
            }

        }
        void Update()
        {
            //計算下一次的時間差
            if (_timer > 0)
            {
                // The interval runs from the time the pulse is started, not from when it ends.
                // With the defaults (1.2 s against 0.3 + 0.5 s of tweens) a new pulse starts 0.4 s
                // after the last one finishes.
                _timer -= Time.deltaTime;
            }
            else
            {
                if (_bgTransform.gameObject.activeInHierarchy)
                {
                    //開始計算動畫
                    _bgSequence = DOTween.Sequence();
                    _bgSequence.Append(_bgTransform.DOScale(new Vector3(ScaleMax, ScaleMax, 1), TimeScaleToBig));
                    // The pulse ends at ScaleMin, not 1, so the next pulse starts from the reduced
                    // size.
                    _bgSequence.Append(_bgTransform.DOScale(new Vector3(ScaleMin, ScaleMin, 1), TimeScaleToSmall));
                }
                //時間歸零
                _timer = Interval;
            }
        }
    }
}
