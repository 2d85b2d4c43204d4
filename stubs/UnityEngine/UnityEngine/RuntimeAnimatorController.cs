// Stand-in for Unity's RuntimeAnimatorController (engine replaced by a plain .NET stand-in): the clips it holds, and its state machine's transitions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] _animationClips = new AnimationClip[0];
        // Each transition: from state, to state, and the bool parameter it waits for (null: the end of the from state's clip).
        private readonly List<string[]> _transitions = new List<string[]>();

        /// <summary>Settable in the stand-in so the host can say which clips a controller holds; each clip stands for a state of the same name.</summary>
        public AnimationClip[] animationClips
        {
            get { return _animationClips; }
            set { _animationClips = value ?? new AnimationClip[0]; }
        }

        /// <summary>Stand-in only: the state an animator with this controller starts in (null: none), as the editor sets it.</summary>
        public string defaultState { get; set; }

        /// <summary>Stand-in only: a transition of the state machine, taken when the bool parameter is true, or, for a null parameter, once the from state has played through.</summary>
        public void AddTransition(string from, string to, string whenTrue)
        {
            _transitions.Add(new[] { from, to, whenTrue });
        }

        /// <summary>The first transition out of the state that holds, or null; exitTime says whether it was the end of the state.</summary>
        internal string NextState(string state, Func<string, bool> getBool, bool stateEnded, out bool exitTime)
        {
            foreach (string[] transition in _transitions)
            {
                if (transition[0] != state)
                {
                    continue;
                }
                exitTime = transition[2] == null;
                if (exitTime ? stateEnded : getBool(transition[2]))
                {
                    return transition[1];
                }
            }
            exitTime = false;
            return null;
        }
    }
}
