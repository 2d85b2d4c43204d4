// Stand-in for Unity's NPOTSupport (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum NPOTSupport
    {
        None = 0,
        Restricted = 1,
        Full = 2
    }
}
