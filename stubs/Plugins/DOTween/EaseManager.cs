// Stand-in for DOTween's ease curves (DG.Tweening plug-in replaced by a small working copy).
namespace DG.Tweening
{
    internal static class EaseManager
    {
        // DOTween's default overshoot for the Back eases.
        private const float Overshoot = 1.70158f;

        /// <summary>Maps a linear progress 0..1 to the eased progress (Back eases go outside 0..1).</summary>
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.InBack:
                    return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
                default:
                    return t;
            }
        }
    }
}
