// Stand-in for Unity's LoadSceneMode (engine replaced by a plain .NET stand-in).
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }
}
