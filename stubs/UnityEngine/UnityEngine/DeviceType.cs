// Stand-in for Unity's DeviceType (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }
}
