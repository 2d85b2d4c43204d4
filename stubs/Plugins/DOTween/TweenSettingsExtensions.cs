// Stand-in for DOTween's TweenSettingsExtensions (DG.Tweening plug-in replaced by a small working copy).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>Waits this many seconds before starting (start values are taken after the wait).</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        /// <summary>Called once when the tween reaches its end.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnCompleteCallback = action;
            return t;
        }

        /// <summary>Called after every step of the tween.</summary>
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnUpdateCallback = action;
            return t;
        }
    }
}
