// Stand-in for Unity's ParticleSystem (engine replaced by a plain .NET stand-in): playing state and time, no particles.
namespace UnityEngine
{
    // A particle system always comes with its renderer, as in Unity.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private bool _playing;
        private float _startTime;
        private float _startOffset;
        private float _duration = 5f;
        private bool _loop = true;
        private float _simulationSpeed = 1f;

        /// <summary>Unity's main module: a view onto the system's own settings.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration
            {
                get { return _system._duration; }
                set { _system._duration = value; }
            }

            public bool loop
            {
                get { return _system._loop; }
                set { _system._loop = value; }
            }

            public float simulationSpeed
            {
                get { return _system._simulationSpeed; }
                set
                {
                    float now = _system.time;
                    _system._simulationSpeed = value;
                    _system.time = now;
                }
            }
        }

        public MainModule main { get { return new MainModule(this); } }

        /// <summary>Playing until stopped; a system that does not loop stops after its duration.</summary>
        public bool isPlaying
        {
            get
            {
                float unused = time;
                return _playing;
            }
        }

        /// <summary>Seconds into the current cycle.</summary>
        public float time
        {
            get
            {
                if (!_playing)
                {
                    return _startOffset;
                }
                float t = _startOffset + (Time.time - _startTime) * _simulationSpeed;
                if (t >= _duration)
                {
                    if (!_loop)
                    {
                        _playing = false;
                        _startOffset = 0f;
                        return 0f;
                    }
                    t = _duration > 0f ? t % _duration : 0f;
                }
                return t;
            }
            set
            {
                _startOffset = value;
                _startTime = Time.time;
            }
        }

        public void Play()
        {
            Play(true);
        }

        /// <summary>Starts this system (and those below it), from where it stands.</summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (!system.isPlaying)
                {
                    system._startTime = Time.time;
                    system._playing = true;
                }
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system._playing = false;
                system._startOffset = 0f;
            }
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
