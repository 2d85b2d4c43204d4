// Stand-in for Unity's RenderTexture (engine replaced by a plain .NET stand-in): a size only, nothing is rendered.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }
}
