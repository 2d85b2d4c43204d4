/*
 * Drives one draggable button of a sector menu whose Type is Formula, Goods or Tools. Show fills
 * its icon and its amount or lock text. Pressing it puts TouchController into the Sweep state and
 * shows goods details. Dragging moves the button with the pointer and, at several sampled points,
 * raycasts into the scene, picking the layer and the TouchController action from Type, Id and the
 * goods' ProductionBuilding config. Releasing it returns TouchController to Idle, starts
 * production for a Formula button, may hide the sector menu, and puts the button back in place.
 */
namespace Assets.Farm.Scripts.Controller
{
    using System;

    using Assets.Farm.Scripts.Config;
    using Assets.Farm.Scripts.Data;
    using Assets.Farm.Scripts.Helper;

    using JallaRio.Components;
    using JallaRio.Controllers;
    using JallaRio.Framework.Manager;
    using JallaRio.Framework.Models;

    using Language;

    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    using Debugger = UUNI.Utilities.Debugger;

    public class SectorButtonController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// Bit 11 set, so 1 &lt;&lt; 11 equals 2048: raycasts with this mask test only layer 11.
        /// The Formula drop in OnPointerUp uses the literal 2048, which is the same mask.
        /// </summary>
        private const int ToolLayer = 1 << 11;

        public ButtonType Type;

        private RectTransform _rt;

        private Ray _ray;

        private RaycastHit _hit;

        public Image Image;

        public Text AmountText;

        /// <summary>
        /// Stock count shown for a Goods button; it comes from Show or RefreshText and is passed to
        /// TouchController.Sweep.
        /// </summary>
        private int _amount;

        public Text LockText;

        public int Id;

        public Vector2 OriginalPosition;

        public bool Selected;

        public bool Sweep;

        public bool Lock;

        /// <summary>
        /// When set, the button becomes locked and greyed at the end of the next release, after
        /// that release has already acted.
        /// </summary>
        public bool DoLock;

        [HideInInspector]
        public int Num;

        private Canvas _canvas;

        private readonly Vector3 _dragScale = new Vector3(1.2f, 1.2f, 1.2f);

        /// <summary>
        /// Cleared on each press and set whenever a drag sample triggers a TouchController action;
        /// OnPointerUp reads it to decide whether to hide the sector menu.
        /// </summary>
        private bool _hasSweepSth;

        #region Functions
        private void Start()
        {
            this._rt = this.GetComponent<RectTransform>();
            this._canvas = this.transform.GetComponentInParent<Canvas>();
        }

        /// <summary>
        /// With autoAmount a Goods button reads its count from GoodsStock[Id]; otherwise it shows
        /// the amount passed in. A locked Goods button shows the unlock level from GoodsConfigs
        /// instead, and Tools buttons show neither text.
        /// </summary>
        public void Show(bool autoAmount = true, int amount = 0)
        {
            this.gameObject.SetActive(true);
            switch (this.Type)
            {
                case ButtonType.Formula:
                    this.Image.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + this.Id, "Icons/GoodsIcon/goods_" + this.Id);
                    if (this.Lock)
                    {
                        this.LockText.GetComponent<LanguageText>().SetText("UI", "UnlockTemplate", "{0}Unlock on level {1}", string.Empty, ConfigModel.GoodsConfigs[this.Id].Level);
                        this.LockText.gameObject.SetActive(true);
                    }
                    else
                    {
                        this.LockText.gameObject.SetActive(false);
                    }

                    this.AmountText.gameObject.SetActive(false);
                    break;
                case ButtonType.Goods:
                    this.Image.sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + this.Id, "Icons/GoodsIcon/goods_" + this.Id);
                    if (this.Lock)
                    {
                        this.LockText.text = "UnLock Level" + ConfigModel.GoodsConfigs[this.Id].Level;
                        this.LockText.gameObject.SetActive(true);
                        this.AmountText.gameObject.SetActive(false);
                    }
                    else
                    {
                        if (autoAmount)
                        {
                            this._amount = GameDataManager.GameData.GoodsStock[this.Id];
                        }
                        else
                        {
                            this._amount = amount;
                        }

                        this.AmountText.text = this._amount.ToString();
                        this.AmountText.gameObject.SetActive(true);
                        this.LockText.gameObject.SetActive(false);
                    }

                    break;
                case ButtonType.Tools:
                    this.Image.sprite = PrefabManager.AbInstantiate<Sprite>("Tools", "tools_" + this.Id, "Icons/Tools/tools_" + this.Id);
                    this.AmountText.gameObject.SetActive(false);
                    this.LockText.gameObject.SetActive(false);
                    break;
            }
        }

        public void RefreshText()
        {
            this._amount = GameDataManager.GameData.GoodsStock[this.Id];
            this.AmountText.text = this._amount.ToString();
        }

        /// <summary>
        /// Moving the button to the last sibling draws it above the other menu buttons while it is
        /// dragged. Sweep and _hasSweepSth are reset for the new gesture here.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            this.Selected = true;
            TouchController.Init.ChangeState(UIState.Sweep);
            this.transform.SetAsLastSibling();
            this.Sweep = true;
            this._hasSweepSth = false;
            switch (this.Type)
            {
                case ButtonType.Tools:
                    break;
                case ButtonType.Formula:
                    if (!this.Lock)
                    {
                        GoodsDetailPanel.Init.ShowBigDetail(this.Id, this.Num);
                    }

                    break;
                case ButtonType.Goods:
                    // Goods with Id below 21 show the small detail panel when unlocked. Higher Ids
                    // show no panel, and when locked they show a message instead.
                    if (this.Id < 21)
                    {
                        if (!this.Lock)
                        {
                            GoodsDetailPanel.Init.ShowSmallDetail(this.Id, this.Num);
                        }
                    }
                    else
                    {
                        if (this.Lock)
                        {
                            MessageBox.Show(LanguageService.GetFromFile("UI", "WithoutHungerAnimal", "Don't have hungry animal at the time being"));
                        }
                    }

                    Debugger.Debug("OnPointerDown");

                    break;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (GuideController.CurrentStepTrans != null && GuideController.CurrentStepTrans.gameObject.activeInHierarchy && GuideController.CurrentGuideEventArgs.CurrentOperationStepName == "FingerAnim")
            {
                GuideController.CurrentStepTrans.gameObject.SetActive(false);
            }

            // The four samples lie a quarter, a half and three quarters of this frame's delta back
            // from the pointer, plus the pointer itself, so a fast drag can still hit colliders
            // between two events. Example: position (100,100) and delta (40,0) give (90,100),
            // (80,100), (70,100) and (100,100), and each sample runs the full sweep logic.
            this.InterpolationDrag(eventData.position - eventData.delta * 0.25f);
            this.InterpolationDrag(eventData.position - eventData.delta * 0.5f);
            this.InterpolationDrag(eventData.position - eventData.delta * 0.75f);
            this.InterpolationDrag(eventData.position);
        }

        private void InterpolationDrag(Vector2 position)
        {
            // A locked button neither follows the pointer nor sweeps.
            if (this.Lock)
            {
                return;
            }

            this.transform.localScale = this._dragScale;
            // Converts the screen position to canvas units measured from the screen centre, then
            // shifts it by (-25, 25). Example: a 1080x1920 screen, scale factor 2 and pointer
            // (740, 960) give (200, 0) / 2 + (-25, 25) = (75, 25).
            this._rt.anchoredPosition = (position + new Vector2(-Screen.width * 0.5f, -Screen.height * 0.5f)) / this._canvas.scaleFactor + new Vector2(-25, 25);
            GoodsDetailPanel.Init.SetPosition(position);

            // Sweeping needs both this button's press flag and TouchController.SweepValid. Every
            // raycast below has a maximum distance of 300.
            if (this.Sweep && TouchController.SweepValid)
            {
                this._ray = Camera.main.ScreenPointToRay(position);

                // Tools with Id 2 act only on a layer-11 collider whose name contains "|Tool_2".
                // Tools with Id 3 act on any layer-11 hit. Every other Id, tools included, is
                // looked up in GoodsConfigs.
                if (this.Type == ButtonType.Tools && this.Id == 2)
                {
                    if (Physics.Raycast(this._ray, out this._hit, 300, ToolLayer) && this._hit.collider.name.Contains("|Tool_" + this.Id))
                    {
                        this._hasSweepSth = true;
                        TouchController.Init.RecoverDecoration(this._hit.collider.gameObject);
                    }
                }
                else if (this.Type == ButtonType.Tools && this.Id == 3)
                {
                    if (Physics.Raycast(this._ray, out this._hit, 300, ToolLayer))
                    {
                        this._hasSweepSth = true;
                        TouchController.Init.SetNeedHelpTag(this._hit.collider.gameObject);
                    }
                }
                else
                {
                    if (ConfigModel.GoodsConfigs[this.Id].ProductionBuilding == 0)
                    {
                        // While the guide is not over, the mask is layer 19 instead of layer 11.
                        // Example: ProductionBuilding 0 makes a Goods button look for a collider
                        // name containing "|ID_0|".
                        if (Physics.Raycast(this._ray, out this._hit, 300, 1 << (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver ? 11 : 19)))
                        {
                            if (this.Type == ButtonType.Goods && this._hit.collider.name.Contains("|ID_" + ConfigModel.GoodsConfigs[this.Id].ProductionBuilding + "|"))
                            {
                                this._hasSweepSth = true;
                                // Only the Goods sweep passes a callback, so its count refreshes
                                // after TouchController finishes. The Tools sweep below passes
                                // none.
                                TouchController.Init.Sweep(this._hit.collider, this.Id, this._amount, this.Type, () =>
                                    {
                                        this.RefreshText();
                                    });
                            }
                            else if (this.Type == ButtonType.Tools && this._hit.collider.name.Contains("|Tool_" + this.Id))
                            {
                                this._hasSweepSth = true;
                                TouchController.Init.Sweep(this._hit.collider, this.Id, this._amount, this.Type);
                            }
                        }
                    }
                    else if (ConfigModel.GoodsConfigs[this.Id].ProductionBuilding == 14)
                    {
                        if (this.Type == ButtonType.Goods)
                        {
                            if (Physics.Raycast(
                                this._ray,
                                out this._hit,
                                300,
                                1 << (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver ? 14 : 19)))
                            {
                                // During the guide, any layer-19 hit not tagged "animal" ends this
                                // whole drag sample, skipping the Tools check below as well.
                                if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver && this._hit.collider.gameObject.tag != "animal")
                                {
                                    return;
                                }

                                TouchController.Init.AnimalPenSweep(this._hit.collider.gameObject, this.Id, this.Type);
                                this.RefreshText();
                                this._hasSweepSth = true;
                            }
                        }

                        if (this.Type == ButtonType.Tools)
                        {
                            if (Physics.Raycast(this._ray, out this._hit, 300, 1 << (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver ? 15 : 19)))
                            {
                                if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver && this._hit.collider.gameObject.tag != "animal")
                                {
                                    return;
                                }

                                this._hasSweepSth = true;
                                TouchController.Init.AnimalPenSweep(this._hit.collider.gameObject, this.Id, this.Type);
                                this.RefreshText();
                            }
                        }
                    }
                    else if (ConfigModel.GoodsConfigs[this.Id].ProductionBuilding == -1)
                    {
                        // Layer 13 is tried first. Only if it misses does a layer-11 hit count,
                        // where a name containing "Mine" goes to BombToMining and anything else to
                        // ClearTreeSweep.
                        if (Physics.Raycast(this._ray, out this._hit, 300, 1 << 13))
                        {
                            this._hasSweepSth = true;
                            TouchController.Init.FellSweep(this._hit.collider.gameObject, this.Id);
                            this.RefreshText();
                        }
                        else if (Physics.Raycast(this._ray, out this._hit, 300, ToolLayer))
                        {
                            if (this._hit.collider.name.Contains("Mine"))
                            {
                                this._hasSweepSth = true;
                                TouchController.Init.BombToMining(this._hit.collider.gameObject, this.Id);
                                this.RefreshText();
                            }
                            else
                            {
                                this._hasSweepSth = true;
                                TouchController.Init.ClearTreeSweep(this._hit.collider.gameObject, this.Id);
                                this.RefreshText();
                            }
                        }
                    }
                    else if (ConfigModel.BuildingConfigs[ConfigModel.GoodsConfigs[this.Id].ProductionBuilding].MenuStyle == MenuStyle.FruitTree)
                    {
                        if (Physics.Raycast(this._ray, out this._hit, 300, 1 << 16))
                        {
                            this._hasSweepSth = true;
                            TouchController.Init.FruitTreeSweep(this._hit.collider.gameObject, this.Id, this.Type);
                        }
                    }
                }
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            TouchController.Init.ChangeState(UIState.Idle);
            this.Selected = false;
            // A locked button skips the switch entirely, so it neither fabricates nor hides any
            // panel.
            if (!this.Lock)
            {
                switch (this.Type)
                {
                    case ButtonType.Formula:
                        bool b = false;
                        this._ray = Camera.main.ScreenPointToRay(eventData.position);
                        if (Physics.Raycast(this._ray, out this._hit, 300, 2048))
                        {
                            if (this._hit.collider.CompareTag("building"))
                            {
                                // b is true only when the release lands on a collider tagged
                                // "building" whose parent BuildingProperty Id equals the goods'
                                // ProductionBuilding.
                                b = ConfigModel.GoodsConfigs[this.Id].ProductionBuilding == this._hit.transform.GetComponentInParent<BuildingProperty>().Id;
                            }
                        }

                        // Fabrication targets TouchController's selected building even when the
                        // drop missed it; b tells Fabricate whether the drop matched. A building
                        // whose CompletedProductsCheck is true only gets a message quoting
                        // MaxSlots * 2.
                        if (TouchController.Init.SelectedBuilding != null)
                        {
                            var producingListController = TouchController.Init.SelectedBuilding.GetComponent<ProducingListController>();
                            if (producingListController != null)
                            {
                                if (producingListController.CompletedProductsCheck())
                                {
                                    MessageBox.Show(LanguageService.GetFromFile("UI", "ProductsFull", "You have {0} Products in factroy,please pick them first.", producingListController.MaxSlots * 2));
                                }
                                else
                                {
                                    producingListController.Fabricate(this._rt.localPosition, this.Id, b);
                                }
                            }
                        }

                        GoodsDetailPanel.Init.Hide();
                        break;
                    case ButtonType.Goods:
                    case ButtonType.Tools:
                        GoodsDetailPanel.Init.Hide();
                        if (this._hasSweepSth)
                        {
                            // The sector menu closes only when the drag actually swept something;
                            // a press and release with no hits leaves it open.
                            SectorMenuController.Hide(false);
                        }
                        break;
                }
            }

            // Restores the rest position and undoes the 1.2 drag scale. DoLock is applied only
            // after this release has already been handled.
            this.transform.localPosition = this.OriginalPosition;
            this.transform.localScale = Vector3.one;
            if (this.DoLock)
            {
                this.Lock = true;
                this.GetComponent<Image>().GreyOut();
            }

            this.Sweep = false;
            TouchController.Init.IsSelectedFarmLand = false;
        }
        #endregion
    }
}
