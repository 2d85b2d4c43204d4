// Stand-in for Unity's UI LayoutElement (engine replaced by a plain .NET stand-in; values only).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        private float _minHeight = -1f;

        /// <summary>
        /// The least height a layout group gives this element; -1 means not set.
        /// </summary>
        public virtual float minHeight
        {
            get { return _minHeight; }
            set { _minHeight = value; }
        }
    }
}
