// Stand-in for Unity's IBeginDragHandler (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
