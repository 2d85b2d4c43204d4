// Stand-in for Unity's UnityAction delegates (engine replaced by a plain .NET stand-in).
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
