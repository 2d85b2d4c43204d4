/*
 * Handles a locked land block on the farm grid. On Start it registers with TouchController's tiles
 * when TileSize is set, and hides its HighlightObject child. Selecting it opens the reclaim popup,
 * or below the expansion level shows a localized unlock message; in both cases it highlights and
 * bounces. UnSelect hides the highlight again.
 */
using System;
using UnityEngine;
using DG.Tweening;
using JallaRio.Interface;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using JallaRio.Components;
using JallaRio.Framework;
using Language;


public class BlockController : MonoBehaviour, ISelectable
{
    public Point TileSize;
    public Vector2 TilePosi;
    private Transform _ho;


    public int Index;

    private void Start()
    {
        // Blocks without a TileSize are not added to the tile grid.
        if (TileSize != null)
            TouchController.Init.AddBlockToTiles(this);
        _ho = transform.FindChild("HighlightObject");
        if (_ho != null)
        {
            _ho.gameObject.SetActive(false);
        }
    }

    public Transform TForm { get; set; }

    public bool Selected { get; set; }

    public void Select()
    {
        Selected = true;
        // Expansion opens at ConfigModel.OtherConfig.ExpandLevel; with 10 required, a level 9
        // player gets the message instead.
        if (GameDataManager.GameData.Level >= ConfigModel.OtherConfig.ExpandLevel)
        {
            Game.Current.SceneManager.Popup("ReclaimBlockScene");
            TouchController.Init.ChangeState(UIState.PopupBuildingMenu);
        }
        else
        {
            // The template's {0} gets the localized word for Block and {1} the required level; the
            // fallback text then reads "Block Unlock on Level 10".
            MessageBox.Show(
                LanguageService.GetFromFile("UI", "UnlockTemplate", "{0} Unlock on Level {1}",
                    LanguageService.GetFromFile("UI", "Block", "Block"), ConfigModel.OtherConfig.ExpandLevel));
        }
        if (_ho != null)
        {
            _ho.gameObject.SetActive(true);
        }

        SelectedJumpEffects();
    }

    public void UnSelect()
    {
        Selected = false;
        if (_ho != null)
        {
            _ho.gameObject.SetActive(false);
        }
    }

    private void SelectedJumpEffects()
    {
        // A 0.6 s squash-and-stretch on the root scale that ends at 1.
        var sew = DOTween.Sequence();
        sew.Append(transform.DOScale(new Vector3(1.0f, 0.8f, 1.0f), 0.2f));
        sew.Append(transform.DOScale(new Vector3(1.0f, 1.2f, 1.0f), 0.1f));
        sew.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f));
    }
}
