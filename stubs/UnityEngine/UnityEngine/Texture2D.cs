// Stand-in for Unity's Texture2D (engine replaced by a plain .NET stand-in): size only, nothing is drawn.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        /// <summary>Stand-in only: a blank texture (placeholders and Resources).</summary>
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
