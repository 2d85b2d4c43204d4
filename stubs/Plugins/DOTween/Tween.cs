// Stand-in for DOTween's Tween (DG.Tweening plug-in replaced by a small working copy).
namespace DG.Tweening
{
    /// <summary>
    /// A timed change: after its delay it runs for its duration, calling OnUpdate after each step
    /// and OnComplete once at the end. Played by TweenManager, or by the Sequence it was put in.
    /// </summary>
    public abstract class Tween
    {
        internal float Delay;
        internal Ease EaseType = Ease.OutQuad;
        internal TweenCallback OnUpdateCallback;
        internal TweenCallback OnCompleteCallback;
        internal bool IsSequenced;

        private float _position;
        private bool _started;
        private bool _completed;
        private bool _killed;

        /// <summary>The object the tween changes (for DOKill and for stopping when it is destroyed).</summary>
        internal object Target { get; set; }

        /// <summary>Length without the delay.</summary>
        internal abstract float Duration { get; }

        internal bool IsFinished
        {
            get { return _completed || _killed; }
        }

        /// <summary>Stops the tween; with complete, it first jumps to its end (OnComplete is called).</summary>
        public void Kill(bool complete = false)
        {
            if (_killed)
            {
                return;
            }
            if (complete && !_completed)
            {
                Goto(Delay + Duration);
            }
            _killed = true;
            OnKill();
        }

        internal void Advance(float deltaTime)
        {
            Goto(_position + deltaTime);
        }

        /// <summary>Moves the tween to a time counted from its start, delay included.</summary>
        internal void Goto(float position)
        {
            if (IsFinished)
            {
                return;
            }
            _position = position;
            if (_position < Delay)
            {
                return;
            }
            if (IsTargetDestroyed())
            {
                Kill();
                return;
            }
            if (!_started)
            {
                // Start values are taken when the tween really starts, after its delay.
                _started = true;
                Startup();
            }
            float elapsed = _position - Delay;
            bool done = elapsed >= Duration;
            Apply(done ? Duration : elapsed);
            if (_killed)
            {
                return;
            }
            if (OnUpdateCallback != null)
            {
                OnUpdateCallback();
            }
            if (done && !_killed)
            {
                _completed = true;
                if (OnCompleteCallback != null)
                {
                    OnCompleteCallback();
                }
            }
        }

        /// <summary>Takes the start values.</summary>
        protected abstract void Startup();

        /// <summary>Sets the target to the state at elapsed seconds (0..Duration) after the delay.</summary>
        protected abstract void Apply(float elapsed);

        protected virtual void OnKill()
        {
        }

        private bool IsTargetDestroyed()
        {
            var unityObject = Target as UnityEngine.Object;
            return Target != null && !unityObject;
        }
    }
}
