// Stand-in for Unity's WaitForFixedUpdate (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
