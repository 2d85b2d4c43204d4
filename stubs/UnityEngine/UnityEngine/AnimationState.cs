// Stand-in for Unity's AnimationState (engine replaced by a plain .NET stand-in): one clip's play state, time taken from Time.time.
namespace UnityEngine
{
    public class AnimationState
    {
        private AnimationClip _clip;
        private bool _playing;
        private float _startTime;
        private float _startOffset;

        /// <summary>For Instantiate, which copies an Animation's states field by field.</summary>
        private AnimationState()
        {
        }

        internal AnimationState(AnimationClip clip, string name, WrapMode wrapMode)
        {
            _clip = clip;
            this.name = name;
            this.wrapMode = wrapMode;
        }

        public string name { get; set; }
        public AnimationClip clip { get { return _clip; } }
        public float length { get { return _clip != null ? _clip.length : 0f; } }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }

        /// <summary>Seconds into the clip; a clip that plays once stops at its end and goes back to 0.</summary>
        public float time
        {
            get
            {
                if (!_playing)
                {
                    return _startOffset;
                }
                float t = _startOffset + (Time.time - _startTime) * speed;
                if (PlaysOnce && (speed >= 0f ? t >= length : t <= 0f))
                {
                    _playing = false;
                    _startOffset = 0f;
                    return 0f;
                }
                return t;
            }
            set
            {
                _startOffset = value;
                _startTime = Time.time;
            }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        public bool enabled
        {
            get
            {
                float unused = time;
                return _playing;
            }
            set
            {
                if (value && !_playing)
                {
                    _startTime = Time.time;
                }
                else if (!value && _playing)
                {
                    _startOffset = time;
                }
                _playing = value;
            }
        }

        private bool PlaysOnce
        {
            get { return wrapMode == WrapMode.Default || wrapMode == WrapMode.Once; }
        }

        /// <summary>Starts the state, from the beginning unless it is already running.</summary>
        internal void Play()
        {
            if (!enabled)
            {
                _startOffset = speed >= 0f ? 0f : length;
                _startTime = Time.time;
                _playing = true;
            }
        }

        internal void Stop()
        {
            _playing = false;
            _startOffset = 0f;
        }
    }
}
