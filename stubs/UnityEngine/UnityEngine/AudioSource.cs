// Stand-in for Unity's AudioSource (engine replaced by a plain .NET stand-in): what plays and for how long, no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _startTime;
        private float _position;
        private float _oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }

        /// <summary>Stand-in only: the clip of the last PlayOneShot, or null.</summary>
        public AudioClip LastOneShot { get; private set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }

        /// <summary>True while the clip (or a one-shot) is sounding: not when paused, and not after a clip that does not loop has ended. Audio runs on the real clock.</summary>
        public bool isPlaying
        {
            get
            {
                if (_playing && !loop && (clip == null || Position() >= clip.length))
                {
                    _playing = false;
                    _position = 0f;
                }
                return _playing || Time.unscaledTime < _oneShotEnd;
            }
        }

        public void Play()
        {
            _paused = false;
            _position = 0f;
            _startTime = Time.unscaledTime;
            _playing = clip != null;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0f;
            _oneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (_playing)
            {
                _position = Position();
                _playing = false;
                _paused = true;
            }
        }

        public void UnPause()
        {
            if (_paused)
            {
                _paused = false;
                _startTime = Time.unscaledTime - _position;
                _playing = true;
            }
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        /// <summary>Sounds the clip once over whatever plays; it does not change clip.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                return;
            }
            LastOneShot = clip;
            float end = Time.unscaledTime + clip.length;
            if (end > _oneShotEnd)
            {
                _oneShotEnd = end;
            }
        }

        private float Position()
        {
            return _playing ? Time.unscaledTime - _startTime : _position;
        }
    }
}
