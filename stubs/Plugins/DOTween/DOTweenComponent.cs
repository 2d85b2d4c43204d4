// Stand-in for DOTween's DOTweenComponent (DG.Tweening plug-in replaced by a small working copy).
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>The hidden per-frame driver of the tweens.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }

        private void OnDestroy()
        {
            TweenManager.OnComponentDestroyed(this);
        }
    }
}
