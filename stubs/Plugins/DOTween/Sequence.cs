// Stand-in for DOTween's Sequence (DG.Tweening plug-in replaced by a small working copy).
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>Tweens and callbacks placed on one timeline and played in order.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Part> _parts = new List<Part>();
        private float _duration;

        internal Sequence()
        {
            EaseType = Ease.Linear;
        }

        internal override float Duration
        {
            get { return _duration; }
        }

        /// <summary>Adds the tween at the end of the sequence.</summary>
        public Sequence Append(Tween tween)
        {
            return Insert(_duration, tween);
        }

        /// <summary>Adds a callback at the end of the sequence.</summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            _parts.Add(new Part { At = _duration, Callback = callback });
            return this;
        }

        /// <summary>Places the tween at the given time of the sequence; it runs alongside the others.</summary>
        public Sequence Insert(float atPosition, Tween tween)
        {
            // The sequence plays the tween from now on, not the tween manager.
            tween.IsSequenced = true;
            TweenManager.Remove(tween);
            _parts.Add(new Part { At = atPosition, Tween = tween });
            float end = atPosition + tween.Delay + tween.Duration;
            if (end > _duration)
            {
                _duration = end;
            }
            return this;
        }

        protected override void Startup()
        {
        }

        protected override void Apply(float elapsed)
        {
            for (int i = 0; i < _parts.Count && !IsFinished; i++)
            {
                Part part = _parts[i];
                if (elapsed < part.At)
                {
                    continue;
                }
                if (part.Tween != null)
                {
                    part.Tween.Goto(elapsed - part.At);
                }
                else if (!part.Called)
                {
                    part.Called = true;
                    if (part.Callback != null)
                    {
                        part.Callback();
                    }
                }
            }
        }

        protected override void OnKill()
        {
            foreach (Part part in _parts)
            {
                if (part.Tween != null)
                {
                    part.Tween.Kill();
                }
            }
        }

        private sealed class Part
        {
            public float At;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Called;
        }
    }
}
