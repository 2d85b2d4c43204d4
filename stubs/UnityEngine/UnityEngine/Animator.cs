// Stand-in for Unity's Animator (engine replaced by a plain .NET stand-in): parameters, the current state and the controller's transitions, nothing is animated.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>Length given to a state whose clip is unknown or empty (Unity's empty state lasts one second).</summary>
        private const float DefaultStateLength = 1f;

        // Lists rather than sets, so that Instantiate gives a copy its own.
        private readonly List<string> _trueBools = new List<string>();
        private readonly List<string> _playedStates = new List<string>();
        private RuntimeAnimatorController _controller;
        private string _stateName;
        private float _stateStartTime;
        private float _stateStartNormalizedTime;
        // The state whose clip events have been raised up to _eventTime (seconds into it).
        private string _eventState;
        private float _eventTime;

        /// <summary>A blank controller until one is set, as if the scene had assigned one.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get
            {
                if (ReferenceEquals(_controller, null))
                {
                    _controller = new RuntimeAnimatorController();
                    _controller.name = gameObject.name;
                }
                return _controller;
            }
            set { _controller = value; }
        }

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value)
        {
            _trueBools.Remove(name);
            if (value)
            {
                _trueBools.Add(name);
            }
        }

        public bool GetBool(string name)
        {
            return _trueBools.Contains(name);
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer)
        {
            Play(stateName, layer, float.NegativeInfinity);
        }

        /// <summary>Enters the state; normalizedTime sets where in it (negative infinity: from the start, or the current time when it is the current state).</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                normalizedTime = stateName == _stateName ? CurrentNormalizedTime() : 0f;
            }
            _stateName = stateName;
            _eventState = null;
            if (!_playedStates.Contains(stateName))
            {
                _playedStates.Add(stateName);
            }
            _stateStartTime = Time.time;
            _stateStartNormalizedTime = normalizedTime;
        }

        public void Play(int stateNameHash)
        {
            Play(stateNameHash, -1, float.NegativeInfinity);
        }

        public void Play(int stateNameHash, int layer)
        {
            Play(stateNameHash, layer, float.NegativeInfinity);
        }

        /// <summary>Hash 0 stands for the current state, as in Unity.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            string stateName = stateNameHash == 0 ? _stateName : FindState(stateNameHash);
            if (stateName == null)
            {
                if (stateNameHash != 0)
                {
                    Debug.LogWarning("Animator.GotoState: State could not be found");
                }
                _stateStartTime = Time.time;
                _stateStartNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
                return;
            }
            Play(stateName, layer, normalizedTime);
        }

        /// <summary>The stand-in knows the states the controller's clips name, and those played so far.</summary>
        public bool HasState(int layerIndex, string stateName)
        {
            return _playedStates.Contains(stateName) || FindClip(stateName) != null;
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return FindState(stateID) != null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            FollowTransitions();
            return new AnimatorStateInfo(_stateName, CurrentNormalizedTime(), StateLength(_stateName), speed);
        }

        /// <summary>Unity's name hash (a CRC-32 of the UTF-8 name).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        /// <summary>
        /// Each frame, the current clip's events that the state has passed since the last frame call
        /// their methods on the object's scripts, as Unity's animation events do.
        /// </summary>
        private void Update()
        {
            FollowTransitions();
            AnimationClip clip = _stateName != null ? FindClip(_stateName) : null;
            if (clip == null)
            {
                return;
            }
            float time = CurrentNormalizedTime() * StateLength(_stateName);
            float from = _stateName == _eventState ? _eventTime : float.NegativeInfinity;
            _eventState = _stateName;
            _eventTime = time;
            foreach (AnimationEvent e in clip.events)
            {
                if (e.time > from && e.time <= time)
                {
                    foreach (Component component in GetComponents<Component>())
                    {
                        Messages.Send(component, e.functionName);
                    }
                }
            }
        }

        /// <summary>
        /// Enters the controller's default state, then takes the transitions whose condition holds, as the frames since
        /// the state was last read would have; a state left at its end hands its remaining time to the next.
        /// </summary>
        private void FollowTransitions()
        {
            if (!enabled)
            {
                return;
            }
            if (_stateName == null && runtimeAnimatorController.defaultState != null)
            {
                Play(runtimeAnimatorController.defaultState);
            }
            // A bound, so a loop of transitions that all hold cannot spin forever.
            for (int i = 0; i < 16 && _stateName != null; i++)
            {
                bool exitTime;
                string next = runtimeAnimatorController.NextState(_stateName, GetBool, CurrentNormalizedTime() >= 1f, out exitTime);
                if (next == null)
                {
                    return;
                }
                float endTime = _stateStartTime + (1f - _stateStartNormalizedTime) * StateLength(_stateName) / speed;
                Play(next, -1, 0f);
                if (exitTime)
                {
                    _stateStartTime = endTime;
                }
            }
        }

        private float CurrentNormalizedTime()
        {
            if (_stateName == null)
            {
                return 0f;
            }
            return _stateStartNormalizedTime + (Time.time - _stateStartTime) * speed / StateLength(_stateName);
        }

        private float StateLength(string stateName)
        {
            AnimationClip clip = stateName != null ? FindClip(stateName) : null;
            return clip != null && clip.length > 0f ? clip.length : DefaultStateLength;
        }

        private AnimationClip FindClip(string stateName)
        {
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
            {
                if (clip != null && clip.name == stateName)
                {
                    return clip;
                }
            }
            return null;
        }

        private string FindState(int hash)
        {
            foreach (string played in _playedStates)
            {
                if (StringToHash(played) == hash)
                {
                    return played;
                }
            }
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
            {
                if (clip != null && StringToHash(clip.name) == hash)
                {
                    return clip.name;
                }
            }
            return null;
        }
    }
}
