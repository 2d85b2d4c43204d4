/*
 * Fires a three-second burst of star objects that fly to three fixed local positions, making the
 * matching UI element jump when each star arrives. Spawn only arms a countdown. Update then does
 * the work, firing one star at each of the three targets whenever the accumulated interval passes
 * 0.15 s. Each star is parented under this transform and tweened with DOTween over 0.2 s. Its
 * completion callback triggers that target's JumpOnce and destroys the star.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Assets.Farm.Scripts.Controller
{
    public class EffectsSpawnController : MonoBehaviour
    {
        public GameObject StarPrefabe;
        public Effects.UIJumpEffects ExpImageTransform;
        public Effects.UIJumpEffects CoinImageTransform;
        public Effects.UIJumpEffects ScoreIamgeTransform;

        public enum StarTarget
        {
            Exp = 0,
            Coin = 1,
            ShippingScore = 2
        }

        private float _countDown;
        private float _spawnInterval;
        private bool _spawn;
        private readonly Vector3 _localExpTarget = new Vector3(-14.2f, -189.4f, 0f);
        private readonly Vector3 _localCoinTarget = new Vector3(124.5f, -189.4f, 0f);
        private readonly Vector3 _localScoreTarget = new Vector3(122.7f, -251.7f, 0f);

        private void Start()
        {
            _spawn = false;
            // Destroy is deferred to the end of the frame, so childCount stays the same during the
            // loop and the index reaches every child.
            if (transform.childCount > 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
            }
        }

        public void Spawn()
        {
            _countDown = 3f;
            // Starting at 0.1 rather than 0 makes the first burst fire once just over 0.05 s has
            // passed, instead of waiting the full 0.15 s.
            _spawnInterval = 0.1f;
            _spawn = true;
        }

        private void Update()
        {

            if (_spawn)
            {
                if (_countDown > 0)
                {
                    // Unscaled time keeps the countdown and the bursts running even when
                    // Time.timeScale is 0.
                    _countDown -= Time.unscaledDeltaTime;
                    _spawnInterval += Time.unscaledDeltaTime;
                    if (_spawnInterval > 0.15f)
                    {
                        ShootOneStar(StarTarget.Exp);
                        ShootOneStar(StarTarget.Coin);
                        ShootOneStar(StarTarget.ShippingScore);
                        // The interval is reset to zero, not reduced by 0.15, so leftover time is
                        // dropped. Bursts therefore come about every 0.15 s plus one frame, giving
                        // roughly 20 bursts of 3 stars over the 3 s.
                        _spawnInterval = 0f;
                    }
                }
                else
                {
                    _spawn = false;
                }
            }
        }



        private void ShootOneStar(StarTarget target)
        {
            var star = Instantiate(StarPrefabe);
            // With worldPositionStays false the star keeps its prefab local position under this
            // transform, so the local targets below are measured in this transform's space.
            star.transform.SetParent(this.transform,false);
            switch (target)
            {
                case StarTarget.Exp:
                    star.transform.DOLocalMove(_localExpTarget, 0.2f).OnComplete(() =>
                    {
                        ExpImageTransform.JumpOnce(0.1f, 1.05f);
                        // The lambda captures this star, so each tween destroys only the object it
                        // moved.
                        Destroy(star);
                    });
                    break;
                case StarTarget.Coin:
                    star.transform.DOLocalMove(_localCoinTarget, 0.2f).OnComplete(() =>
                    {
                        CoinImageTransform.JumpOnce(0.1f, 1.05f);
                        Destroy(star);
                    });
                    break;
                case StarTarget.ShippingScore:
                    star.transform.DOLocalMove(_localScoreTarget, 0.2f).OnComplete(() =>
                    {
                        ScoreIamgeTransform.JumpOnce(0.1f, 1.05f);
                        Destroy(star);
                    });
                    break;
                default:
                    // Reached only for a value cast from outside the three defined members.
                    throw new ArgumentOutOfRangeException("target", target, null);
            }


        }

    }
}
