// Stand-in for Unity's YieldInstruction (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
