// Stand-in for Unity's RenderMode (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }
}
