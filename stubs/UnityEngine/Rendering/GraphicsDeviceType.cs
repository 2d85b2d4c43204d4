// Stand-in for Unity's Rendering.GraphicsDeviceType (engine replaced by a plain .NET stand-in).
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
