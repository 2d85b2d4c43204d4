// Stand-in for Unity's AnimationEvent (engine replaced by a plain .NET stand-in): the script method a clip calls at a time.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }

        /// <summary>In seconds from the clip's start.</summary>
        public float time { get; set; }
    }
}
