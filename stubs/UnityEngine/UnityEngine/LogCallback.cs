// Stand-in for Unity's Application.LogCallback delegate (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
}
