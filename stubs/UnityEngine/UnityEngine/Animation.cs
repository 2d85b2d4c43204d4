// Stand-in for Unity's Animation (engine replaced by a plain .NET stand-in): which clips play and for how long, nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();
        private AnimationClip _clip;

        /// <summary>The default clip; setting it also adds it as a state, as assigning it in the scene does.</summary>
        public AnimationClip clip
        {
            get { return _clip; }
            set
            {
                _clip = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in _states)
                {
                    if (state.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState state in _states)
                {
                    if (state.name == name)
                    {
                        return state;
                    }
                }
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            _states.Add(new AnimationState(clip, newName, wrapMode));
        }

        public void RemoveClip(string clipName)
        {
            _states.RemoveAll(s => s.name == clipName);
        }

        public int GetClipCount()
        {
            return _states.Count;
        }

        public bool Play()
        {
            return _clip != null && Play(_clip.name);
        }

        /// <summary>Plays the named state and stops the others; false when there is no such state.</summary>
        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            if (target == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            // Every other state is stopped here, whatever its layer; Unity's default
            // PlayMode.StopSameLayer stops only the states in the same layer.
            foreach (AnimationState state in _states)
            {
                if (state != target)
                {
                    state.Stop();
                }
            }
            target.Play();
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        public void Stop()
        {
            foreach (AnimationState state in _states)
            {
                state.Stop();
            }
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.Stop();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _states.GetEnumerator();
        }
    }
}
