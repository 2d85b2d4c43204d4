// Stand-in for Unity's UI MaskableGraphic (engine replaced by a plain .NET stand-in; nothing is drawn or masked).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
