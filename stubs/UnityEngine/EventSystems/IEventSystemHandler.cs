// Stand-in for Unity's IEventSystemHandler (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The base of every event handler interface.
    /// </summary>
    public interface IEventSystemHandler
    {
    }
}
