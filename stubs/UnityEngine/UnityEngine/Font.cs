// Stand-in for Unity's Font (engine replaced by a plain .NET stand-in): a named asset, nothing is drawn.
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
