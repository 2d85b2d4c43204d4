// Stand-in for Unity's CameraClearFlags (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }
}
