// Stand-in for Unity's UI HorizontalLayoutGroup (engine replaced by a plain .NET stand-in; values only).
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
