/*
 * Fills the store's animal list with one AnimalUIController per livestock config and scrolls it to
 * a given row, where each row is 162 units tall.
 */
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using System.Collections.Generic;
using UnityEngine;

public class AnimalPageController : MonoBehaviour {
    public AnimalUIController ItemPrefab;
    public RectTransform ContentRectTransform;

    void Start () {
	    
	}

    public void Refresh()
    {
    }
    public void AddItem(int index)
    {
        RemoveItem();
        foreach (KeyValuePair<int, LivestockConfig> livestock in ConfigModel.LivestockConfigs)
        {
            AnimalUIController item = Instantiate(ItemPrefab);
            item.AnimalID = livestock.Value.Id;
            item.transform.SetParent(ContentRectTransform, false);
        }
        // Content height is the row count times 162, and index scrolls down by that many whole
        // rows.
        ContentRectTransform.sizeDelta = new Vector2(ContentRectTransform.sizeDelta.x, 162 * ConfigModel.LivestockConfigs.Count);
        ContentRectTransform.transform.localPosition = new Vector3(ContentRectTransform.transform.localPosition.x, index * 162f, 0);
    }

    public void RemoveItem()//关闭商品清空
    {
        for (int i = 0; i < ContentRectTransform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays fixed while this
            // loop runs.
            Destroy(ContentRectTransform.GetChild(i).gameObject);
        }
    }

    public int GetFocusIndex()
    {
        // Turns the scroll offset back into a row after subtracting 210; for example, y = 534
        // gives (534 - 210) / 162 = 2.
        return ((int)ContentRectTransform.anchoredPosition.y - 210) / 162;
    }
}
