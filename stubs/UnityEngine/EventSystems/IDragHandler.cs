// Stand-in for Unity's IDragHandler (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
