// Stand-in for Unity's IPointerClickHandler (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
