/*
 * Runs a treasure progress bar and a queue of earned chest goods. Start reads the progress target
 * (accum) and table ID (TId) for the current level. It then copies any saved queue from
 * GameData.TreasureIDs into _ids, and shows either a full bar or the progress ratio.
 * TreasureProgressChanged rolls a reward each time progress reaches accum and carries over the
 * excess. OnClick grants and removes the first saved ID, then plays the opening. PlayAnimationEnd,
 * run after 4.2 s or on OnPlayClick, drops the matching _ids entry and picks which box button to
 * show.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Language;
using UUNI.Utilities;
using System.Collections.Generic;
using System.Linq;

public class TreasureCollector : MonoBehaviour
{
    public Image Bar;
    float fillAmount;
    /// <summary>
    /// This is true while a full chest waits; during that time, progress events stop moving the
    /// bar.
    /// </summary>
    private bool _playChestShaking;
    /// <summary>
    /// This is true from OnClick until PlayAnimationEnd.
    /// </summary>
    private bool _playChestPopup;
    public Animator Open;
    public GameObject btn_box;
    public Image Icon;
    public GameObject btn_fullbox;

    int accum;
    int TId;
	int _amount;
	/// <summary>
	/// The results of the latest RandomBox roll are kept here.
	/// </summary>
	Assets.Farm.Scripts.Config.AwardType _at;
	int _goodsID;
    /// <summary>
    /// _ids mirrors GameData.TreasureIDs, but its head is removed only at the end of the animation,
    /// so while a box is opening it is one entry longer.
    /// </summary>
    List<int> _ids=new List<int>();
    void Start()
    {
        Assets.Farm.Scripts.ValuesManager.GetTreasureAccum(Assets.Farm.Scripts.Data.GameDataManager.GameData.Level, out accum, out TId);
        Assets.Farm.Scripts.Data.GameDataManager.LevelChanged += LevelUp;
        Assets.Farm.Scripts.Data.GameDataManager.TreasureProgressChanged += TreasureProgressChanged;
        
        if (Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Count > 0)
        {
            for (int i = 0; i < Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Count; i++)
            {
                _ids.Add(Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs[i]);
            }
            Bar.fillAmount = 1f;
            btn_fullbox.SetActive(true);
            btn_box.SetActive(false);
            _playChestShaking = true;
        }
        else
        {
            // Ratios below 0.001 show empty, and ratios up to 0.1 show 0.1 so small progress stays
            // visible. For example, 5/100 shows 0.1 and 30/100 shows 0.3.
            float num = (float)Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureProgress / (float)accum;
            if (num < 0.1f)
            {
                if (num < 0.001f)
                    Bar.fillAmount = 0;
                else
                    Bar.fillAmount = 0.1f;
            }
            else
                Bar.fillAmount = num;
            btn_fullbox.SetActive(false);
            btn_box.SetActive(true);
        }
    }

    void OnDestroy()
    {
        Assets.Farm.Scripts.Data.GameDataManager.LevelChanged -= LevelUp;
        Assets.Farm.Scripts.Data.GameDataManager.TreasureProgressChanged -= TreasureProgressChanged;

    }
    void LevelUp(int value, float delay)
    {
        // Only the target and table change on level-up; the bar is redrawn at the next progress
        // event.
        Assets.Farm.Scripts.ValuesManager.GetTreasureAccum(value, out accum, out TId);
    }

    public void OnClick()
    {
        // The method does nothing with an empty queue or one longer than three.
        if (Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Count == 0||Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Count > 3)
            return;
        // An opening still playing is ended first, so _ids drops its ID before the next opens.
        if (_playChestPopup)
        {
            // Stopping by name works because the coroutine was started by name.
            StopCoroutine("OpenBox");
            PlayAnimationEnd();
        }
        // Only the ID is queued and saved, so the amount is the one its treasure table gives it.
        Assets.Farm.Scripts.Data.GameDataManager.ChangeInventory(Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs[0],
            Assets.Farm.Scripts.Config.ConfigModel.TreasureConfigs.Values.SelectMany(t => t.List)
                .First(t => t.AwardType == Assets.Farm.Scripts.Config.AwardType.Goods && t.AwardId == Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs[0]).Amount, true, false);
		Icon.sprite=JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Sprite> ("GoodsIcon", "goods_"+(Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs[0]), "Icons/GoodsIcon/goods_"+(Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs[0]));
		// The ID is removed only after both the inventory change and the icon have read it.
		Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.RemoveAt(0);
        Open.gameObject.SetActive(true);

        // After opening, the bar shows the carried-over progress instead of staying full.
        float num = (float)Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureProgress / (float)accum;
        if (num < 0.1f)
        {
            if (num < 0.001f)
                Bar.fillAmount = 0;
            else
                Bar.fillAmount = 0.1f;
        }
        else
            Bar.fillAmount = num;
        btn_fullbox.SetActive(false);
        _playChestPopup = true;
        Open.Play(0);
        StartCoroutine("OpenBox");
    }

    public void OnPlayClick()
    {
        // Skipping only works while an opening is in progress and its animator is visible.
        if (_playChestPopup && Open.gameObject.activeInHierarchy)
        {
            StopCoroutine("OpenBox");
            PlayAnimationEnd();
        }
    }

    IEnumerator OpenBox()
    {
        yield return new WaitForSeconds(4.2f);
        PlayAnimationEnd();
    }

    void PlayAnimationEnd()
    {
        // The reward animation starts at Vector2.zero with a count of 1, using the ID this opening
        // granted.
        Assets.Farm.Scripts.Controller.CollectionUIAnimationController.PlayAddTreasureAnimation2D(Vector2.zero, _ids[0], 1, 0);
        _ids.RemoveAt(0);
        // If the lengths differ, an error is logged and the panel is left as it is. Otherwise an
        // empty queue restores the normal box and clears the full state, while a non-empty one
        // shows the full box for the next click.
        if (_ids.Count != Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Count)
        {
            Debugger.Error("something wrong with treasureData");
        }
        else if (_ids.Count == 0)
        {
            Open.gameObject.SetActive(false);
            btn_box.SetActive(true);
            _playChestShaking = false;
        }
        else
        {
            Open.gameObject.SetActive(false);
            btn_fullbox.SetActive(true);
        }
        _playChestPopup = false;
    }

    private void TreasureProgressChanged(int value, float delay)
    {
        if (!_playChestShaking)
        {
            float num = (float)value / (float)accum;
            if (num < 0.1f)
            {
                if (num < 0.001f)
                    Bar.fillAmount = 0;
                else
                    Bar.fillAmount = 0.1f;
            }
            else
                Bar.fillAmount = num;
            // With accum 100 and value 130, the bar fills, 30 is saved as progress, and one box is
            // rolled. Only Goods awards are queued.
            if (value >= accum)
            {
                Bar.fillAmount = 1f;
                _playChestShaking = true;
                btn_fullbox.SetActive(true);
                btn_box.SetActive(false);

                // Only one accum is subtracted, even when the value covers several.
                Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureProgress = value - accum;
                Assets.Farm.Scripts.ValuesManager.RandomBox(out _amount, out _at, out _goodsID, TId);
                
                
                if (_at==Assets.Farm.Scripts.Config.AwardType.Goods)
                {
                    Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Add(_goodsID);
                    _ids.Add(_goodsID);
                    
                }
                // Reaching three or more queued IDs opens the first one immediately.
                if (Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Count > 2)
                    OnClick();
            }
        }
        else
        {
            // While full, the bar stays at 1 but each time the target is reached another reward is
            // rolled.
            if (value >= accum)
            {
                Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureProgress = value - accum;
                Assets.Farm.Scripts.ValuesManager.RandomBox(out _amount, out _at, out _goodsID, TId);
                
                if (_at == Assets.Farm.Scripts.Config.AwardType.Goods)
                {
                    Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Add(_goodsID);
                    _ids.Add(_goodsID);
                }
                if (Assets.Farm.Scripts.Data.GameDataManager.GameData.TreasureIDs.Count > 2)
                    OnClick();
            }
        }
    }
}
