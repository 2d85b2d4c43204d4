// Stand-in for Unity's KeyCode (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }
}
