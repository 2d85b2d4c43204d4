/*
 * Scales the object up to maxScale over the given time, then sets it straight back to unit scale
 * when done.
 */
using UnityEngine;
using DG.Tweening;

namespace Assets.Farm.Scripts.Effects
{
    // UI scale 效果

    public class UIJumpEffects : MonoBehaviour
    {
        public void JumpOnce(float time, float maxScale)
        {
            transform.DOScale(new Vector3(maxScale, maxScale, 1), time).OnComplete(() => { transform.localScale = Vector3.one; });
        }
    }
}
