// Stand-in for Unity's Material (engine replaced by a plain .NET stand-in): values kept, nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }
}
