// Stand-in for Unity's WaitForEndOfFrame (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
