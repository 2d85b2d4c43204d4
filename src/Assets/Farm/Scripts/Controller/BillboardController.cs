/*
 * Keeps the object turned toward the main camera each frame, using the camera transform cached
 * once in Start.
 */
using UnityEngine;

namespace Assets.Farm.Scripts.Controller
{
    public class BillboardController : MonoBehaviour
    {
        public Transform mainCamera;
        
        private void Start()
        {
            mainCamera = Camera.main.transform;
        }

        private void Update ()
        {
            transform.LookAt(mainCamera);
        }
    }
}
