// Stand-in for Unity's AnimationClip (engine replaced by a plain .NET stand-in): a name and a length, no curves.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>In seconds; settable in the stand-in so the host can give a clip its length (0 for a blank clip).</summary>
        public float length { get; set; }

        /// <summary>The script methods the clip calls as it plays.</summary>
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }
}
