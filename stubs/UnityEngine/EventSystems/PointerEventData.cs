// Stand-in for Unity's PointerEventData (engine replaced by a plain .NET stand-in).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// A touch or mouse event. Nothing raycasts here, so the cameras are set by whoever makes the event
    /// (null means a screen-space overlay canvas, as in Unity).
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }

        /// <summary>
        /// Current pointer position in screen pixels.
        /// </summary>
        public Vector2 position { get; set; }

        /// <summary>
        /// Pointer movement since the last event, in screen pixels.
        /// </summary>
        public Vector2 delta { get; set; }

        public Vector2 pressPosition { get; set; }

        public Camera enterEventCamera { get; set; }

        public Camera pressEventCamera { get; set; }
    }
}
