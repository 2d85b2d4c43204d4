// Stand-in for Unity's UI HorizontalOrVerticalLayoutGroup (engine replaced by a plain .NET stand-in; values only).
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        private float _spacing;

        /// <summary>
        /// The gap between neighbouring children.
        /// </summary>
        public float spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }
    }
}
