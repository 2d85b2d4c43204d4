// Stand-in for the LoopScrollRect plug-in's LoopVerticalScrollRect (replaced by a small working copy).
namespace UnityEngine.UI
{
    /// <summary>A LoopScrollRect whose rows stack from top to bottom.</summary>
    public class LoopVerticalScrollRect : LoopScrollRect
    {
        protected override float GetSize(RectTransform item)
        {
            return item != null ? item.rect.height : 0f;
        }

        // Content moving up shows the rows further down.
        protected override float GetDimension(Vector2 vector)
        {
            return vector.y;
        }

        protected override Vector2 GetVector(float value)
        {
            return new Vector2(0f, value);
        }
    }
}
