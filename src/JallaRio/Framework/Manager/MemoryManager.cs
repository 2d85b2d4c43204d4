/*
 * Handles a low-memory message by logging it and calling the shared SceneManager's UnloadScene
 * with null.
 */
using UnityEngine;
using JallaRio.Framework;

namespace JallaRio.Framework.Manager
{
    public class MemoryManager : MonoBehaviour
    {
        public void ReceivedMemoryWarning (string message) {
            Debug.Log("Memory Manager RECEIVED LOW MEMORY WARNING!");
            Game.Current.SceneManager.UnloadScene(null);
        }
    }
}
