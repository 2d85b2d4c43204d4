// Stand-in for Unity's RuntimePlatform (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11
    }
}
