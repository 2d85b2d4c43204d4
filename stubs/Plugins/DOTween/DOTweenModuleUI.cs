// Stand-in for DOTween's UI shortcuts, DOTweenModuleUI (DG.Tweening plug-in replaced by a small working copy).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = default(Vector2);
            return ShortcutExtensions.Play(new Tweener(target, duration,
                () => start = target.anchoredPosition,
                t => target.anchoredPosition = ShortcutExtensions.Snap(ShortcutExtensions.Lerp(start, endValue, t), snapping)));
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return ShortcutExtensions.Play(new Tweener(target, duration,
                () => start = target.anchoredPosition.x,
                t => target.anchoredPosition = new Vector2(
                    ShortcutExtensions.Snap(ShortcutExtensions.Lerp(start, endValue, t), snapping), target.anchoredPosition.y)));
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return ShortcutExtensions.Play(new Tweener(target, duration,
                () => start = target.anchoredPosition.y,
                t => target.anchoredPosition = new Vector2(
                    target.anchoredPosition.x, ShortcutExtensions.Snap(ShortcutExtensions.Lerp(start, endValue, t), snapping))));
        }

        /// <summary>Fades the alpha of an Image or Text.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float start = 0f;
            return ShortcutExtensions.Play(new Tweener(target, duration,
                () => start = target.color.a,
                t =>
                {
                    Color c = target.color;
                    target.color = new Color(c.r, c.g, c.b, ShortcutExtensions.Lerp(start, endValue, t));
                }));
        }

        // Fades the effect colour of an Outline or Shadow.
        public static Tweener DOFade(this Shadow target, float endValue, float duration)
        {
            float start = 0f;
            return ShortcutExtensions.Play(new Tweener(target, duration,
                () => start = target.effectColor.a,
                t =>
                {
                    Color c = target.effectColor;
                    target.effectColor = new Color(c.r, c.g, c.b, ShortcutExtensions.Lerp(start, endValue, t));
                }));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color start = default(Color);
            return ShortcutExtensions.Play(new Tweener(target, duration,
                () => start = target.color,
                t => target.color = new Color(
                    ShortcutExtensions.Lerp(start.r, endValue.r, t),
                    ShortcutExtensions.Lerp(start.g, endValue.g, t),
                    ShortcutExtensions.Lerp(start.b, endValue.b, t),
                    ShortcutExtensions.Lerp(start.a, endValue.a, t))));
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            float start = 0f;
            // endValue is used as given, while DOTween's DOFillAmount clamps it to 0..1 before
            // tweening.
            return ShortcutExtensions.Play(new Tweener(target, duration,
                () => start = target.fillAmount,
                t => target.fillAmount = ShortcutExtensions.Lerp(start, endValue, t)));
        }
    }
}
