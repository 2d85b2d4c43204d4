// Stand-in for Unity's MeshRenderer (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
