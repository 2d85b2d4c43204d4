// Stand-in for Unity's UICharInfo (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    /// <summary>
    /// Where one character of a laid-out text sits: the top-left of its cell and its advance.
    /// </summary>
    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }
}
