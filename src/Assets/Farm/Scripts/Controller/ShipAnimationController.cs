/*
 * Unity component for a ship that looks up the Animator on its own GameObject when it wakes and
 * exposes SetSail and ComeBack as public calls for other code.
 */
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using JallaRio.ServiceClient;
using UnityEngine;

namespace Assets.Farm.Scripts.Controller
{
    public class ShipAnimationController : MonoBehaviour
    {
        private Animator _animator;
        private int _wharfIndex;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void Start() {
        }
        

        public void SetSail()
        {
            
        }

        public void ComeBack()
        {
            
        }
    }
}
