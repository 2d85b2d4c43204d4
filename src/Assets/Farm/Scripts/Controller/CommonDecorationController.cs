/*
 * Takes a placed decoration off the farm and returns it to decoration storage. Awake caches the
 * BuildingProperty from the same GameObject, and Recover reads it for both the placement id (BGid)
 * and the config id (Id). Recover deletes the saved building record, frees its tiles and adds one
 * to storage. It then refreshes the building count and charm totals, plays the recover animation
 * and destroys the object.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Farm.Scripts.Controller
{
    public class CommonDecorationController : MonoBehaviour
    {
        [HideInInspector]
        public BuildingProperty BuildingProperty;
        public CommonDecorationController()
        {
        }

        protected void Awake()
        {
            // Cached once here; Recover depends on a BuildingProperty being on this same
            // GameObject.
            BuildingProperty = GetComponent<BuildingProperty>();
        }

        public virtual void Recover()
        {
            UUNI.Utilities.Debugger.Debug("I am Common Decoration");
            BuildingManager.RemoveBuilding(BuildingProperty.BGid);
            var building = GameDataManager.GameData.Buildings.Find(b => b.Gid == BuildingProperty.BGid);
            // A missing save record is only logged; the tiles, storage and counters below are
            // still updated.
            if (building == null)
            {
                UUNI.Utilities.Debugger.Error("don't have this  building");
            }
            else
            {
                GameDataManager.GameData.Buildings.Remove(building);
            }

            BuildingProperty.RemoveBuildingFromTiles();
            gameObject.layer = 0;

            DecorationStorageData storage =
                GameDataManager.GameData.DecorationStorage.Find(d => d.ID == BuildingProperty.Id);
            // Storage is keyed by config Id, not placement Gid: recovering a second decoration of
            // the same Id raises StorageCount from 1 to 2, while the first one creates an entry
            // with both counts at 1.
            if (storage != null)
            {
                storage.StorageCount++;
            }
            else
            {
                storage = new DecorationStorageData
                {
                    ID = BuildingProperty.Id,
                    StorageCount = 1,
                    TotalCount = 1,
                };
                GameDataManager.GameData.DecorationStorage.Add(storage);
            }

            // Runs after the saved lists change so the totals reflect the removal.
            GameDataManager.CountBuilding(true);
            ValuesManager.AccumAllCharm(true);

            CollectionUIAnimationController.PlayDecorationRecoverAnimation(transform.position, BuildingProperty.Id);

            // Comes last because the animation call above still reads transform.position and
            // BuildingProperty.
            Destroy(gameObject);
        }
    }
}
