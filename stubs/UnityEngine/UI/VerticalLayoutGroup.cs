// Stand-in for Unity's UI VerticalLayoutGroup (engine replaced by a plain .NET stand-in; values only).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
