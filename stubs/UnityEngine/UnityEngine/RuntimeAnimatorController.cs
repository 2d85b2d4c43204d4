// Stand-in for Unity's RuntimeAnimatorController (engine replaced by a plain .NET stand-in): the clips it holds.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] _animationClips = new AnimationClip[0];

        /// <summary>Settable in the stand-in so the host can say which clips a controller holds; each clip stands for a state of the same name.</summary>
        public AnimationClip[] animationClips
        {
            get { return _animationClips; }
            set { _animationClips = value ?? new AnimationClip[0]; }
        }
    }
}
