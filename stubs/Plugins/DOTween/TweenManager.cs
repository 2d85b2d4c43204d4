// Stand-in for DOTween's tween manager (DG.Tweening plug-in replaced by a small working copy).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Holds the playing tweens (those not inside a sequence) and advances them once a frame from
    /// the hidden DOTweenComponent, made on first use like DOTween's own "[DOTween]" object.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> _active = new List<Tween>();
        private static DOTweenComponent _component;

        internal static void Add(Tween tween)
        {
            EnsureComponent();
            _active.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            _active.Remove(tween);
        }

        internal static void Update(float deltaTime)
        {
            // Callbacks may add or kill tweens, so the frame works on a copy.
            Tween[] tweens = _active.ToArray();
            foreach (Tween tween in tweens)
            {
                if (tween.IsFinished || tween.IsSequenced)
                {
                    continue;
                }
                try
                {
                    tween.Advance(deltaTime);
                }
                catch (Exception e)
                {
                    // As in Unity, a failing callback is logged and the other tweens go on.
                    Debug.LogException(e);
                    tween.Kill();
                }
            }
            _active.RemoveAll(t => t.IsFinished || t.IsSequenced);
        }

        /// <summary>Kills the playing tweens of the target; returns how many.</summary>
        internal static int KillByTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in _active.ToArray())
            {
                if (!tween.IsFinished && !tween.IsSequenced && ReferenceEquals(tween.Target, target))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            _active.RemoveAll(t => t.IsFinished);
            return count;
        }

        internal static void OnComponentDestroyed(DOTweenComponent component)
        {
            // The engine was reset (or the object destroyed): the tweens die with their player.
            if (ReferenceEquals(_component, component))
            {
                _component = null;
                _active.Clear();
            }
        }

        private static void EnsureComponent()
        {
            if (_component == null)
            {
                var go = new GameObject("[DOTween]");
                _component = go.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
        }
    }
}
