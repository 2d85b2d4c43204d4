/*
 * Shows the materials needed to reclaim a block and consumes them when the player confirms.
 * OnActivated rebuilds one RequisitionController row per material, each needing the amount from
 * ValuesManager.GetReclaimToolsAmount, and records what is missing in _shortage. OnBtnOkClick
 * either consumes the materials right away or opens the buy scene for the shortfall and continues
 * in BuySthCompleted.
 */
using System.Collections.Generic;
using System.Linq;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using JallaRio.Manager;
using UnityEngine;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Controller;
using static Assets.Farm.Scripts.Config.ConfigModel;
using Assets.Farm.Scripts;

public class ReclaimBlockSceneController : BaseSceneController
{
    public RequisitionController RequisitionPrefab;
    public Transform Content;
    private Dictionary<int, int> _shortage;
    private Dictionary<int, int> _material;

    protected override void OnActivated()
    {
        _material = new Dictionary<int, int>();
        var toolsAmount=ValuesManager.GetReclaimToolsAmount();
        // A material listed twice in ExpandMaterial ends up as a single entry.
        for (int i = 0; i < OtherConfig.ExpandMaterial.Count; i++)
        {
            _material[OtherConfig.ExpandMaterial[i]] = toolsAmount;
        }

        _shortage=new Dictionary<int, int>();
        // Destroy takes effect at the end of the frame, so childCount stays fixed while the old
        // rows are removed.
        for (int i = 0; i < Content.childCount; i++)
        {
            Destroy(Content.GetChild(i).gameObject);
        }

        foreach (var element in _material)
        {
            var r=Instantiate(RequisitionPrefab);
            r.transform.SetParent(Content,false);
            r.SetID(element.Key,element.Value,GameDataManager.GameData.GoodsStock[element.Key]);

            if (GameDataManager.GameData.GoodsStock[element.Key]<element.Value)
            {
                // Example: 3 required with 1 in stock records a shortage of 2.
                _shortage[element.Key] = element.Value - GameDataManager.GameData.GoodsStock[element.Key];
            }
        }

        base.OnActivated();
    }

    /// <summary>
    /// On success the full requirement of each material is deducted and the diamonds spent are
    /// reported; either way the scene closes.
    /// </summary>
    public void BuySthCompleted(bool secc,Dictionary<int, int> goodsAmount,int costDiamonds)
    {
        if (secc)
        {
            ConsumeMaterial();
            var newCount = GameDataManager.GameData.NewBlockList.Count(b => b);
            AnalyticsManager.ReclaimEvent(newCount, costDiamonds);
        }
        Close();
    }

    void ConsumeMaterial()
    {
        foreach (var element in _material)
        {
            // Deducts the whole requirement, not just the part that was bought.
            GameDataManager.ChangeInventory(element.Key,-element.Value);
        }

        TouchController.Init.Reclaim();
    }

    public void OnBtnOkClick()
    {
        AudioManager.ButtonClick();
        if (_shortage.Count!=0)
        {
            BuySthSceneController.Activate(_shortage,BuySthCompleted);
        }
        else
        {
            ConsumeMaterial();
            var newCount = GameDataManager.GameData.NewBlockList.Count(b => b);
            AnalyticsManager.ReclaimEvent(newCount, 0);
            Close();
        }
    }

    public void OnCloseClick()
    {
        AudioManager.ButtonClick();
        Close();
    }
}
