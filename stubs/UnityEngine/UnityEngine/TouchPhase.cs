// Stand-in for Unity's TouchPhase (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }
}
