// Stand-in for Unity's UI ContentSizeFitter (engine replaced by a plain .NET stand-in): fits its rect's height
// to the preferred height of the Text beside it, once a frame after the scripts' updates, where Unity's layout
// pass runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode verticalFit { get; set; }

        private void LateUpdate()
        {
            Text text = GetComponent<Text>();
            if (text != null && verticalFit == FitMode.PreferredSize)
            {
                ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, text.preferredHeight);
            }
        }
    }
}
