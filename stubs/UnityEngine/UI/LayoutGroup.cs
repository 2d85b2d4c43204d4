// Stand-in for Unity's UI LayoutGroup (engine replaced by a plain .NET stand-in; the settings are kept as values, children are not moved).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
    }
}
