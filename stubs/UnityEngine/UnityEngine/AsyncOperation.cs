// Stand-in for Unity's AsyncOperation (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        public float progress { get; private set; }

        public bool allowSceneActivation { get; set; } = true;

        internal void SetProgress(float value)
        {
            progress = value;
        }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}
