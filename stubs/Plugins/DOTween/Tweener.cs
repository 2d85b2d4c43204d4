// Stand-in for DOTween's Tweener (DG.Tweening plug-in replaced by a small working copy).
using System;

namespace DG.Tweening
{
    /// <summary>A tween of one value: takes its start value when it starts, then sets the eased value each step.</summary>
    public class Tweener : Tween
    {
        private readonly float _duration;
        private readonly Action _startup;
        private readonly Action<float> _apply;

        /// <param name="startup">takes the start value</param>
        /// <param name="apply">sets the value for an eased progress (0 at start, 1 at end)</param>
        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            Target = target;
            _duration = duration;
            _startup = startup;
            _apply = apply;
        }

        internal override float Duration
        {
            get { return _duration; }
        }

        protected override void Startup()
        {
            _startup();
        }

        protected override void Apply(float elapsed)
        {
            float progress = _duration > 0f ? elapsed / _duration : 1f;
            _apply(EaseManager.Evaluate(EaseType, progress));
        }
    }
}
