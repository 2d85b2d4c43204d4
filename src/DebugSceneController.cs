/*
 * A hidden debug dashboard that changes game data directly: it adds, subtracts or clears one goods
 * item chosen in a dropdown, and it adds sign points, coins, diamonds and a level's worth of
 * experience. It also sets the debugger's log filters. Start fills the dropdown from
 * ConfigModel.GoodsConfigs. Each goods button maps the dropdown's selected index back to a config
 * key by position, so the option list and GoodsConfigs must stay in the same order.
 */
using System;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using JallaRio.Framework.Controller;
using Language;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;

public class DebugSceneController : BaseSceneController
{
    public RectTransform Dashboard;
    public GameObject CloseMask;
    public Dropdown GoodsSelecter;
    public Text TxtAddGoods;
    public Text TxtSubGoods;
    public Text TxtCleanGoods;
    public InputField IptFilterMessage;

    /// <summary>
    /// True while the dashboard is slid in. It flips after the tween starts, so each click
    /// alternates between Expand and Collapse.
    /// </summary>
    private bool _expanded;

    protected override void Start()
    {
        CloseMask.SetActive(false);
        LoadGoodsConfig();
        base.Start();
    }

    public void OnSwitchClick()
    {
        if (_expanded)
        {
            Collapse();
        }
        else
        {
            Expand();
        }
        _expanded = !_expanded;
    }
    private void Collapse()
    {
        CloseMask.SetActive(false);
        // Moves the dashboard left by its own width over 0.5 s, which takes it off-screen. The
        // close mask is hidden first so it stops catching clicks.
        Dashboard.DOAnchorPosX(-Dashboard.sizeDelta.x, 0.5f).OnComplete(() => { });
    }
    private void Expand()
    {
        CloseMask.SetActive(true);
        // Brings the dashboard back to an anchored X of -1, almost flush with its anchor, and
        // shows the mask behind it.
        Dashboard.DOAnchorPosX(-1, 0.5f).OnComplete(() => { });
    }

    private void LoadGoodsConfig()
    {
        GoodsSelecter.ClearOptions();
        // Options are built in the enumeration order of GoodsConfigs, with each name looked up
        // under the key "goods_" plus the config key. The ElementAt(GoodsSelecter.value) calls
        // below depend on this order.
        GoodsSelecter.AddOptions(ConfigModel.GoodsConfigs.Select(nv => LanguageService.GetFromFile("Name", "goods_" + nv.Key)).ToList());
        // Called once here so the three button labels name the first option before the user picks
        // anything.
        OnGoodsSelected();
    }

    public void OnGoodsSelected()
    {
        TxtAddGoods.text = string.Format("Add {0}", GoodsSelecter.captionText.text);
        TxtSubGoods.text = string.Format("Sub {0}", GoodsSelecter.captionText.text);
        TxtCleanGoods.text = string.Format("Clean {0}", GoodsSelecter.captionText.text);
    }

    public void OnAddGoodsClick()
    {
        // ElementAt walks the config collection to the dropdown index. For example, index 2 gives
        // the key of the third config entry.
        var index = ConfigModel.GoodsConfigs.ElementAt(GoodsSelecter.value).Key;
        GameDataManager.ChangeInventory(index, 1);
    }

    public void OnSubGoodsClick()
    {
        var index = ConfigModel.GoodsConfigs.ElementAt(GoodsSelecter.value).Key;
        GameDataManager.ChangeInventory(index, -1);
    }

    public void OnAddSignPointsClick()
    {
        GameDataManager.MyGameData.SignPoint++;
        GameDataManager.DataChanged("SignPoints");
    }

    public void OnCleanGoodsClick()
    {
        var index = ConfigModel.GoodsConfigs.ElementAt(GoodsSelecter.value).Key;
        // Does nothing when the item has no stock entry or a zero count, so ChangeInventory is
        // never called with 0.
        if (!GameDataManager.GameData.GoodsStock.ContainsKey(index))
            return;

        var count = GameDataManager.GameData.GoodsStock[index];
        if (count == 0)
            return;

        // Subtracts exactly the current count. For example, 7 in stock becomes a change of -7.
        GameDataManager.ChangeInventory(index, -count);
    }

    public void OnAddCoinsClick()
    {
        GameDataManager.Income(CurrencyType.Money, 10000, IncomeReason.DebugCommand);
    }

    public void OnAddDiamondClick()
    {
        GameDataManager.Income(CurrencyType.Diamond, 1000, IncomeReason.DebugCommand);
    }

    public void OnSubCoinsClick()
    {
        // Takes at most the current balance. With 3500 money the call consumes 3500, not 10000,
        // and with 0 money it consumes 0. The diamond button below works the same way with a cap
        // of 1000.
        GameDataManager.Consume(CurrencyType.Money, Math.Min(10000, GameDataManager.GameData.Money), ExchangeType.DebugCommand);
    }

    public void OnSubDiamondClick()
    {
        GameDataManager.Consume(CurrencyType.Diamond, Math.Min(1000, GameDataManager.GameData.Diamond), ExchangeType.DebugCommand);
    }

    public void OnLevelUpClick()
    {
        // Adds the experience amount ValuesManager returns for the current level, then hides the
        // store.
        GameDataManager.AddExp(ValuesManager.GetLevelExp(GameDataManager.GameData.Level));
        StoreController.Hide();
    }

    public void OnFilterClick()
    {
        // An empty input is ignored, so an empty filter is never registered.
        if (string.IsNullOrEmpty(IptFilterMessage.text))
            return;

        Debugger.AddFilter(IptFilterMessage.text);
    }

    public void OnClearFilterClick()
    {
        Debugger.ClearFilter();
    }
}
