// Stand-in for Unity's ParticleSystemRenderer (engine replaced by a plain .NET stand-in): the renderer every particle system carries.
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
    }
}
