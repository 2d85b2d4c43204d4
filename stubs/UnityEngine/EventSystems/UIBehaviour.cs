// Stand-in for Unity's UIBehaviour (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The base of the UI components. Adding one to a GameObject gives it a RectTransform.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
