/*
 * Removes its own game object at startup when GameDataManager reports no sign event.
 */
using UnityEngine;
using Assets.Farm.Scripts.Data;

public class ChristmasTreesController : MonoBehaviour {

    void Start()
    {
        if (GameDataManager.GetSignEvent() == null)
        {
            Destroy(this.gameObject);
        }
    }
}
