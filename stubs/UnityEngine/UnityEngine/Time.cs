// Stand-in for Unity's Time (engine replaced by a plain .NET stand-in).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static float _timeScale = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float smoothDeltaTime { get; private set; }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float timeSinceLevelLoad
        {
            get { return time - LevelLoadTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        /// <summary>
        /// Counts from the first use of this class, when the static stopwatch starts, while Unity
        /// counts from application start.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)_clock.Elapsed.TotalSeconds; }
        }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }

        internal static float LevelLoadTime;

        internal static void BeginFrame(float realDelta)
        {
            frameCount++;
            unscaledDeltaTime = realDelta;
            unscaledTime += realDelta;
            deltaTime = realDelta * _timeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            smoothDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            _timeScale = 1f;
            LevelLoadTime = 0f;
        }
    }
}
