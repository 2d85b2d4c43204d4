// Stand-in for Unity's UILineInfo (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    /// <summary>
    /// One line of a laid-out text.
    /// </summary>
    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
        public float leading;
    }
}
