/*
 * Builds the achievements screen. Start passes the player's Field count to the SuperFarm
 * achievement and creates one item row per entry in ConfigModel.AchievementConfigs under the
 * scroll content, giving each row its id and the panel its reward icons fly across. Each
 * activation refreshes every row, scrolls to the first row with a claim waiting and replays the
 * panel's slide-and-scale entrance.
 */
using System.Collections.Generic;

using JallaRio.Controllers;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;

using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 成就界面
/// </summary>
public class AchievementSceneController : BaseSceneController
{
    /// <summary>
    /// 成就项目列表
    /// </summary>
    List<AchievementItemController> ItemList;

    Transform _content;

    public Transform OrderPanelTransform;

    protected override void Start()
    {
        // The Field count is passed only when BuildingCount has a Field key, so a missing entry is
        // skipped instead of throwing.
        if (GameDataManager.GameData.BuildingCount.ContainsKey(ItemIds.Building.Field))
        {
            AchievementManager.Add(AchievementId.SuperFarm, GameDataManager.GameData.BuildingCount[ItemIds.Building.Field]);
        }

        _content = transform.Find("Mask/Panel/ScrollView/Viewport/Content");

        ItemList = new List<AchievementItemController>();
        foreach (var config in ConfigModel.AchievementConfigs)
        {
            // Each row's own Start later looks up its widgets and runs its first Refresh.
            GameObject obj = PrefabManager.AbInstantiate<GameObject>("Prefabs/AchieveItem", "AchieveItem", "Prefabs/AchieveItem");
            var con = obj.GetComponent<AchievementItemController>();
            con.AchievementId = config.Value.Id;
            con.Panel = transform.FindChild("Mask/Panel");
            con.transform.SetParent(_content, false);
            ItemList.Add(con);
        }
    }

    /// <summary>
    /// 按一致方向恢复所有UI到初始化
    /// </summary>
    private void ResetUiPosition()
    {
        OrderPanelTransform.localPosition = new Vector3(0f, -920f, 0f);
        OrderPanelTransform.localScale = new Vector3(0.35f, 0.75f, 1f);
    }

    /// <summary>
    /// 所有UI的出现动画效果 
    /// </summary>
    private void UiShowEffects()
    {
        var slideSequence = DOTween.Sequence();
        slideSequence.Append(OrderPanelTransform.DOLocalMoveY(0f, 0.3f));
        slideSequence.Append(OrderPanelTransform.DOLocalMoveY(37f, 0.1f));
        slideSequence.Append(OrderPanelTransform.DOLocalMoveY(0f, 0.1f));

        var scaleSequence = DOTween.Sequence();
        scaleSequence.Append(OrderPanelTransform.DOScale(Vector3.one, 0.3f));
        scaleSequence.Append(OrderPanelTransform.DOScale(new Vector3(1.05f, 1.05f, 1f), 0.1f));
        scaleSequence.Append(OrderPanelTransform.DOScale(Vector3.one, 0.1f));
    }

    protected override void OnActivated()
    {
        // Rows are refreshed before the scan because WaitToGetReword reads the button that Refresh
        // toggles. The first pending row sets the scroll: index 3 gives a content y of 525, and no
        // pending row leaves it at 0.
        var index = 0;
        if (ItemList != null)
        {
            for (var i = 0; i < ItemList.Count; i++)
            {
                ItemList[i].Refresh();
            }
            for (var i = 0; i < ItemList.Count; i++)
            {
                if (ItemList[i].WaitToGetReword)
                {
                    index = i;
                    break;
                }
            }
        }
        _content.transform.localPosition = new Vector3(_content.transform.localPosition.x,
            175*index, 0);
        PlaySceneController.AchievementTipSetFalse();

        // The reset must come first, because both sequences start from y -920 and scale (0.35,
        // 0.75, 1). They then run in parallel for 0.5 s, overshooting to y 37 and scale 1.05
        // before settling at 0 and 1.
        ResetUiPosition();
        UiShowEffects();

        base.OnActivated();
    }

    public void OnClose()
    {
        Close(false);
    }
}
