// Stand-in for Unity's UI GridLayoutGroup (engine replaced by a plain .NET stand-in; values only).
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        private Vector2 _cellSize = new Vector2(100f, 100f);
        private Vector2 _spacing = Vector2.zero;
        private int _constraintCount = 2;

        public Vector2 cellSize
        {
            get { return _cellSize; }
            set { _cellSize = value; }
        }

        public Vector2 spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }

        /// <summary>
        /// The number of columns or rows the grid is held to; at least 1.
        /// </summary>
        public int constraintCount
        {
            get { return _constraintCount; }
            set { _constraintCount = Mathf.Max(1, value); }
        }
    }
}
