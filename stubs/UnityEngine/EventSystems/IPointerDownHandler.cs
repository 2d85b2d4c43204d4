// Stand-in for Unity's IPointerDownHandler (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
