// Stand-in for Unity's BaseEventData (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The data passed with an event to its handlers.
    /// </summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}
