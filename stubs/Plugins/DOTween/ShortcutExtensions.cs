// Stand-in for DOTween's ShortcutExtensions on Transform and Component (DG.Tweening plug-in replaced by a small working copy).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 start = default(Vector3);
            return Play(new Tweener(target, duration,
                () => start = target.localPosition,
                t => target.localPosition = Snap(Lerp(start, endValue, t), snapping)));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return Play(new Tweener(target, duration,
                () => start = target.localPosition.x,
                t =>
                {
                    Vector3 p = target.localPosition;
                    target.localPosition = new Vector3(Snap(Lerp(start, endValue, t), snapping), p.y, p.z);
                }));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return Play(new Tweener(target, duration,
                () => start = target.localPosition.y,
                t =>
                {
                    Vector3 p = target.localPosition;
                    target.localPosition = new Vector3(p.x, Snap(Lerp(start, endValue, t), snapping), p.z);
                }));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return Play(new Tweener(target, duration,
                () => start = target.position.y,
                t =>
                {
                    Vector3 p = target.position;
                    target.position = new Vector3(p.x, Snap(Lerp(start, endValue, t), snapping), p.z);
                }));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = default(Vector3);
            return Play(new Tweener(target, duration,
                () => start = target.localScale,
                t => target.localScale = Lerp(start, endValue, t)));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return Play(new Tweener(target, duration,
                () => start = target.localScale.x,
                t =>
                {
                    Vector3 s = target.localScale;
                    target.localScale = new Vector3(Lerp(start, endValue, t), s.y, s.z);
                }));
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return Play(new Tweener(target, duration,
                () => start = target.localScale.y,
                t =>
                {
                    Vector3 s = target.localScale;
                    target.localScale = new Vector3(s.x, Lerp(start, endValue, t), s.z);
                }));
        }

        /// <summary>Turns the local euler angles to endValue.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = default(Vector3);
            Vector3 end = default(Vector3);
            return Play(new Tweener(target, duration,
                () =>
                {
                    start = target.localEulerAngles;
                    end = RotationEnd(start, endValue, mode);
                },
                t => target.localEulerAngles = Lerp(start, end, t)));
        }

        /// <summary>Turns the world euler angles to endValue.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = default(Vector3);
            Vector3 end = default(Vector3);
            return Play(new Tweener(target, duration,
                () =>
                {
                    start = target.eulerAngles;
                    end = RotationEnd(start, endValue, mode);
                },
                t => target.eulerAngles = Lerp(start, end, t)));
        }

        /// <summary>Kills the playing tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }

        internal static Tweener Play(Tweener tweener)
        {
            TweenManager.Add(tweener);
            return tweener;
        }

        internal static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
        }

        internal static float Snap(float value, bool snapping)
        {
            return snapping ? (float)System.Math.Round(value) : value;
        }

        internal static Vector2 Snap(Vector2 value, bool snapping)
        {
            return snapping ? new Vector2(Snap(value.x, true), Snap(value.y, true)) : value;
        }

        internal static Vector3 Snap(Vector3 value, bool snapping)
        {
            return snapping ? new Vector3(Snap(value.x, true), Snap(value.y, true), Snap(value.z, true)) : value;
        }

        /// <summary>
        /// Fast: each axis takes the short way (at most 180 degrees). FastBeyond360: the angles as
        /// given, so -216000 from 0 makes 600 turns.
        /// </summary>
        private static Vector3 RotationEnd(Vector3 start, Vector3 end, RotateMode mode)
        {
            if (mode == RotateMode.FastBeyond360)
            {
                return end;
            }
            return new Vector3(ShortEnd(start.x, end.x), ShortEnd(start.y, end.y), ShortEnd(start.z, end.z));
        }

        private static float ShortEnd(float start, float end)
        {
            if (end > 360f)
            {
                end %= 360f;
            }
            float diff = end - start;
            if (diff > 180f)
            {
                end -= 360f;
            }
            else if (diff < -180f)
            {
                end += 360f;
            }
            return end;
        }
    }
}
