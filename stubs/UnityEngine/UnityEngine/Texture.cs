// Stand-in for Unity's Texture (engine replaced by a plain .NET stand-in): size only, nothing is drawn.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }

        public virtual int height { get; protected set; }
    }
}
