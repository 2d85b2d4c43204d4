// Stand-in for Unity's QualitySettings (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>
        /// The list is fixed here, while Unity reads the level names from the project's Quality
        /// settings.
        /// </summary>
        private static readonly string[] _names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int _level;

        public static string[] names
        {
            get { return (string[])_names.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return _level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            _level = Mathf.Clamp(index, 0, _names.Length - 1);
        }
    }
}
