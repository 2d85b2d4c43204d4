// Stand-in for Unity's EventTriggerType (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The events an EventTrigger entry can answer (the ones used here, with Unity's values).
    /// </summary>
    public enum EventTriggerType
    {
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        BeginDrag = 13,
        EndDrag = 14
    }
}
