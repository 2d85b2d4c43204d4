/*
 * Spins its object about its own Z axis every frame while Enable is set, at Speed degrees per
 * real-time second.
 */
using UnityEngine;

namespace Assets.Farm.Scripts.Effects
{
    public class AutoRotatingEffects : MonoBehaviour
    {
        private float _timeInterval;
        public float Speed = 20;
        public bool Enable = true;

        private void OnEnable()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            if (Enable)
            {
                // Unscaled delta time keeps the spin running when Time.timeScale is zero, such as
                // during a pause.
                transform.Rotate(0, 0, Speed * Time.unscaledDeltaTime);
            }
        }
    }
}
