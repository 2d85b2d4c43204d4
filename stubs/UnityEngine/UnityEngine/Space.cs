// Stand-in for Unity's Space enum (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }
}
