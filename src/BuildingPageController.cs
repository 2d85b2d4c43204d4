/*
 * Fills a scrolling content panel with one StoreButton per configured building in a chosen group.
 * Buildings are ordered by their first Unlock entry and then by price. The panel is sized at 162
 * units per row and moved to a given row; GetFocusIndex maps the scroll position back to a row
 * number.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using UnityEngine;

public class BuildingPageController : MonoBehaviour
{
    public RectTransform ContentRectTransform;
    public StoreButton BuildingsButtonPrefab, DecButtonPrefab;
    private int _group = -1;

    public void AddItem(int buildinggroup, int index)
    {
        if (_group == buildinggroup)
        {
            return;
        }

        RemoveItem();

        // Buildings with an empty Unlock list are left out, since sorting reads Unlock[0].
        List<BuildingConfig> buildingList = ConfigModel.BuildingConfigs
            .Where(building => building.Value.Group == buildinggroup && building.Value.Unlock.Count > 0)
                .OrderBy(building => building.Value.Unlock[0]).ThenBy(building => ValuesManager.GetBuildingPrice(building.Key))
                    .Select(building => building.Value)
                        .ToList();

        foreach (var tmp in buildingList)
        {
            StoreButton storeButton;
            // Group 4 uses the decoration button prefab.
            if (buildinggroup == 4)
            {
                storeButton = Instantiate(DecButtonPrefab);
            }
            else
            {
                storeButton = Instantiate(BuildingsButtonPrefab);
            }

            storeButton.transform.SetParent(ContentRectTransform, false);
            storeButton.ID = tmp.Id;
        }

        // Each row is 162 units tall, so 5 buildings give a content height of 810.
        ContentRectTransform.sizeDelta = new Vector2(ContentRectTransform.sizeDelta.x, 162 * buildingList.Count);
        // Index 2, for example, moves the content to local y 324.
        ContentRectTransform.transform.localPosition = new Vector3(ContentRectTransform.transform.localPosition.x, index * 162, 0);
    }

    public void RemoveItem()
    {
        _group = -1;
        for (int i = 0; i < ContentRectTransform.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays constant through
            // this loop. The old buttons are still present when AddItem adds the new ones.
            Destroy(ContentRectTransform.GetChild(i).gameObject);
        }
    }

    // 获取当前处于中心状态（y值为210）的类型
    public int GetFocusIndex()
    {
        // Integer division truncates toward zero: anchored y 534 gives (534 - 210) / 162 = 2, and
        // y 300 gives 0.
        return ((int)ContentRectTransform.anchoredPosition.y - 210) / 162;
    }
}
