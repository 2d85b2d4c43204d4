// Stand-in for Unity's IEndDragHandler (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
