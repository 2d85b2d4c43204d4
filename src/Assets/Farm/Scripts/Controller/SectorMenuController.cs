/*
 * Drives one shared radial pop-up menu for the selected building or item: each static Show* entry
 * point picks one background ring, reuses or creates pooled SectorButtonController icons, places
 * them at fixed slot coordinates and plays a pop-in scale animation. Goods lists for crop and
 * factory menus are built on first use from config, sorted by unlock level, trimmed and cached per
 * building, with a preload flag that greys and locks the trailing entry. When State is 2, Update
 * ticks a progress bar, and its remaining time sets the diamond price that the double-tap speed-up
 * handler charges. Awake must set Instance before any static call, and level changes rebuild the
 * cached lists.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Controllers;
using Language;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Config;
using JallaRio.Framework.Manager;
using UUNI.Utilities;

#endregion

namespace Assets.Farm.Scripts.Controller
{
    /// <summary>
    /// Every static member reads the single Instance set in Awake, so only one menu exists at a
    /// time and all menus share the Icons pool, the bar timers and the click counters.
    /// </summary>
    public class SectorMenuController : MonoBehaviour
    {
        /// <summary>
        /// Five local slot positions on the crop ring; ShowCropPage puts page item k (0 to 4) in
        /// slot k, so a page never shows more than five crops.
        /// </summary>
        public static Vector2[] CropIconPosition = new Vector2[]
        {
            new Vector2(-160.0f, 32.2f),
            new Vector2(-138.3f, 132),
            new Vector2(-198.0f, 217.0f),
            new Vector2(-252.5f, 112.5f),
            new Vector2(-263.7f, 0),
        };

        /// <summary>
        /// Five local slot positions on the formula ring, used by ShowProductPage in the same way
        /// as the crop slots.
        /// </summary>
        public static Vector2[] FormulaIconPosition = new Vector2[]
        {
            new Vector2(-171, 65.5f),
            new Vector2(-142, 165.5f),
            new Vector2(-208.5f, 249.1f),
            new Vector2(-259.6f, 144.1f),
            new Vector2(-270.9f, 35.6f),
        };

        /// <summary>
        /// Indexed by the current queue length in ShowFactoryUi to place the expand-queue button
        /// under the first unused slot; five entries match the cap of five queue slots.
        /// </summary>
        public static Vector2[] ProducingListPosition =
        {
            new Vector2(3, -117),
            new Vector2(131, -75),
            new Vector2(131, -162),
            new Vector2(220, -75),
            new Vector2(220, -162)
        };

        /// <summary>
        /// Two slots: index 0 holds the tool or first goods button and index 1 the second button in
        /// the animal-pen, mine and tree-help menus.
        /// </summary>
        public static Vector2[] AnimalPenIconPosition = new Vector2[]
        {
            new Vector2(-154, 149), new Vector2(-185.2f, 43.7f),
        };

        /// <summary>
        /// Single slot used by the one-button tool and barrier menus; it always goes on Icons[0].
        /// </summary>
        public static Vector2 ToolPosition = new Vector2(-196, 120);
        /// <summary>
        /// Menu mode: Hide and HideProgressBar set 0, ShowCropIcon and ShowAnimalPenIcon set 1,
        /// ShowProgressBar sets 2 (the only value Update acts on), and the tool and barrier menus
        /// set 3.
        /// </summary>
        public int State = 0;

        public Camera UiCamera;

        /// <summary>
        /// Pooled buttons reused across every menu type; icons beyond the count a menu needs are
        /// deactivated, not destroyed, so the list only grows.
        /// </summary>
        public List<SectorButtonController> Icons = new List<SectorButtonController>();

        public SectorButtonController IconPrefab;

        public GameObject CropBg;
        public GameObject FormulaBg;
        public GameObject AnimalPenBg;
        public GameObject ToolBg;
        public GameObject RotationBg;
        public GameObject Edit;
        public GameObject Normal;
        public Button RotationButton;
        public Button EditRotationButton;
        public Image EditRotationImage;
        public GameObject Bar;
        public Image BarImage;
        public Text BarText;
        public Text ProductName;
        public Text DiamondConsumeText;
        public GameObject ProducingTimer;
        public Text ProducingText;
        public Text DiamondSpeedUpText;
        public GameObject DiamondAccelerateButton;
        public GameObject ListBoundPanel;
        public Text FactoryExpandCost;

        public GameObject ChangeCropIconPageButton;
        public GameObject ChangeFormulaIconPageButton;

        /// <summary>
        /// Id whose menu is open; crop and factory paging look up _buildingGoods and the preload
        /// flag by this id, and AnimalPenIconRestriction only acts when it is 1 to 5.
        /// </summary>
        [HideInInspector] public int BuildingId;

        /// <summary>
        /// Pricing mode that Update passes to GetSpeedUpDiamondCount to refresh the diamond labels
        /// while the bar runs.
        /// </summary>
        public SpeedUpType SpeedUpType;

        public static SectorMenuController Instance;

        /// <summary>
        /// Cache from building id to its sorted, trimmed goods id list; filled by
        /// RefreshBuildingGoods on first open and replaced by LevelUp.
        /// </summary>
        private readonly Dictionary<int, List<int>> _buildingGoods = new Dictionary<int, List<int>>();
        /// <summary>
        /// One preload flag per building that has been opened; GetPreload searches it linearly and
        /// LevelUp iterates it to know which buildings to rebuild.
        /// </summary>
        private readonly List<GoodsListBuildingId> _buildingGoodsBools = new List<GoodsListBuildingId>();
        /// <summary>
        /// Current page shown by the crop or formula pager; the Show methods reset it to 0 and the
        /// Change*Page methods advance it with wrap-around.
        /// </summary>
        private int _menuPage;
        /// <summary>
        /// Multiplies the anchored position of the rotation UI in SetChangeBgPos, pushing it
        /// outward from the screen centre by 10 percent.
        /// </summary>
        private float _uiFollowScaleFactor = 1.1f;
        /// <summary>
        /// Tap counters for the double-tap confirm: the first tap shows a prompt, the second acts;
        /// Show and Hide reset both so each opening starts at zero.
        /// </summary>
        private int _expandSlotClickCount = 0;
        private int _speedupClickCount = 0;

        /// <summary>
        /// Total and elapsed seconds of the running bar; the speed-up price is derived from their
        /// difference, so they must describe the item being sped up.
        /// </summary>
        private float _barTime;
        private float _barElapsedTime;

        /// <summary>
        /// False before Awake has run or while the menu object is inactive.
        /// </summary>
        public static bool Shown
        {
            get { return Instance != null && Instance.gameObject.activeSelf; }
        }

        private void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the static event never keeps a
            // reference to a destroyed menu.
            GameDataManager.LevelChanged += LevelUp;
        }

        private void OnDestroy()
        {

            GameDataManager.LevelChanged -= LevelUp;
        }

        #region hide all icons

        /// <summary>
        /// Clears the menu's visible content but leaves the menu object itself active; Hide also
        /// deactivates it.
        /// </summary>
        public static void HideContent(bool hideSelectedIcon = false)
        {
            Instance.CropBg.SetActive(false);
            Instance.FormulaBg.SetActive(false);
            Instance.AnimalPenBg.SetActive(false);
            Instance.ToolBg.SetActive(false);
            for (var i = 0; i < Instance.Icons.Count; i++)
            {
                // A selected icon stays visible unless hideSelectedIcon is true, in which case its
                // selection is cleared and it is hidden too.
                if (!Instance.Icons[i].Selected)
                    Instance.Icons[i].gameObject.SetActive(false);
                else
                    if (hideSelectedIcon)
                    {
                        Instance.Icons[i].Selected = false;
                        Instance.Icons[i].gameObject.SetActive(false);
                    }
            }
            Instance.ListBoundPanel.SetActive(false);
            Instance.RotationBg.SetActive(false);
            Instance.Bar.SetActive(false);
            Instance.ProducingTimer.SetActive(false);
        }

        public static void Hide(bool hideSelectedIcon = false)
        {
            // Resetting both counters means a later first tap shows the confirm prompt again
            // instead of acting at once.
            Instance.gameObject.SetActive(false);
            Instance.State = 0;
            Instance._speedupClickCount = 0;
            Instance._expandSlotClickCount = 0;
            HideContent(hideSelectedIcon);
        }

        #endregion

        #region show different circle

        /// <summary>
        /// Builds the one-button tool menu for a building: the button at ToolPosition shows the
        /// tool id from that building's config.
        /// </summary>
        public static void ShowToolsMenu(int buildingId)
        {
            // Shrinking to 0.01 before showing makes the closing ZoomOut call grow the menu from
            // almost nothing; every Show* menu uses this pair.
            Instance.SetLocalScale(0.01f);

            Instance.Show();

            Instance.BuildingId = buildingId;
            Instance.State = 3;

            if (Instance.CropBg.activeInHierarchy)
                Instance.CropBg.SetActive(false);
            if (Instance.FormulaBg.activeInHierarchy)
                Instance.FormulaBg.SetActive(false);
            if (Instance.AnimalPenBg.activeInHierarchy)
                Instance.AnimalPenBg.SetActive(false);
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            Instance.ToolBg.SetActive(true);
            // With an empty pool a new button is made at ToolPosition; otherwise Icons[0] is
            // reused, the rest are hidden, and its lock state and grey-out are cleared because a
            // previous menu may have locked it.
            if (Instance.Icons.Count <= 0)
            {
                var cropbutton = (SectorButtonController)Instantiate(Instance.IconPrefab);
                cropbutton.transform.SetParent(Instance.transform, false);
                cropbutton.transform.localPosition = ToolPosition;
                cropbutton.OriginalPosition = ToolPosition;
                Instance.Icons.Add(cropbutton);
            }
            else
            {
                for (int i = 0; i < Instance.Icons.Count; i++)
                {
                    if (i == 0)
                    {
                        Instance.Icons[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        Instance.Icons[i].gameObject.SetActive(false);
                    }
                }
                Instance.Icons[0].OriginalPosition = ToolPosition;
                Instance.Icons[0].transform.localPosition = ToolPosition;
                Instance.Icons[0].DoLock = false;
                Instance.Icons[0].Lock = false;
                Instance.Icons[0].Image.UnGreyOut();
            }
            Instance.Icons[0].Type = ButtonType.Tools;
            // Looks up the building's config by id, so buildingId must be a key of
            // ConfigModel.BuildingConfigs.
            Instance.Icons[0].Id = ConfigModel.BuildingConfigs[buildingId].Tool;
            Instance.Icons[0].Show();
            // The factory queue panel belongs only to the factory menu, so it is hidden here.
            Instance.HideListPanel();
            Instance.ZoomOut();

        }

        /// <summary>
        /// One-button menu like ShowToolsMenu, but the button is a goods button for goodsId; index
        /// is not read.
        /// </summary>
        public static void ShowBarrierMenu(int index, int goodsId)
        {
            Instance.SetLocalScale(0.01f);

            Instance.Show();

            Instance.State = 3;
            // BuildingId holds the goods id in this menu, so any later code that reads BuildingId
            // sees the goods id.
            Instance.BuildingId = goodsId;

            if (Instance.CropBg.activeInHierarchy)
                Instance.CropBg.SetActive(false);
            Instance.FormulaBg.SetActive(false);
            if (Instance.AnimalPenBg.activeInHierarchy)
                Instance.AnimalPenBg.SetActive(false);
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            Instance.ToolBg.SetActive(true);
            if (Instance.Icons.Count <= 0)
            {
                var barrierButton = (SectorButtonController)Instantiate(Instance.IconPrefab);
                barrierButton.transform.SetParent(Instance.transform, false);
                barrierButton.transform.localPosition = ToolPosition;
                barrierButton.OriginalPosition = ToolPosition;
                Instance.Icons.Add(barrierButton);
            }
            else
            {
                for (int i = 0; i < Instance.Icons.Count; i++)
                {
                    if (i == 0)
                    {
                        Instance.Icons[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        Instance.Icons[i].gameObject.SetActive(false);
                    }
                }
                Instance.Icons[0].OriginalPosition = ToolPosition;
                Instance.Icons[0].transform.localPosition = ToolPosition;
                Instance.Icons[0].DoLock = false;
                Instance.Icons[0].Lock = false;
                Instance.Icons[0].Image.UnGreyOut();
            }
            Instance.Icons[0].Type = ButtonType.Goods;
            Instance.Icons[0].Id = goodsId;
            Instance.Icons[0].Show();
            Instance.HideListPanel();
            Instance.ZoomOut();
        }

        /// <summary>
        /// Two-button goods menu on the animal-pen ring with fixed goods ids on both buttons; State
        /// is left as it was and buildingId is stored but not used to choose the buttons.
        /// </summary>
        public static void ShowMineMenu(int buildingId, int page = 0)
        {
            Instance.SetLocalScale(0.01f);

            Instance.BuildingId = buildingId;

            Instance.Show();

            if (Instance.CropBg.activeInHierarchy)
                Instance.CropBg.SetActive(false);
            Instance.FormulaBg.SetActive(false);
            if (Instance.ToolBg.activeInHierarchy)
                Instance.ToolBg.SetActive(false);
           if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            Instance.AnimalPenBg.SetActive(true); 

            // AddIcons creates only the missing buttons without a position, so the loop below sets
            // the position of both every time.
            if (Instance.Icons.Count < 2)
            {
                Instance.AddIcons(2);
            }
            else
            {
                if (Instance.Icons.Count > 2)
                {
                    for (int i = 2; i < Instance.Icons.Count; i++)
                    {
                        Instance.Icons[i].gameObject.SetActive(false);
                    }
                }
            }
            // Every state flag, including Sweep, is reset so a button reused from another menu
            // starts unlocked and ungreyed.
            for (var i = 0; i < 2; i++)
            {
                Instance.Icons[i].OriginalPosition = AnimalPenIconPosition[i];
                Instance.Icons[i].transform.localPosition = AnimalPenIconPosition[i];
                Instance.Icons[i].Lock = false;
                Instance.Icons[i].DoLock = false;
                Instance.Icons[i].Sweep = false;
                Instance.Icons[i].Image.UnGreyOut();
                Instance.Icons[i].Type = ButtonType.Goods;
                // Fixed goods ids for the two mine buttons.
                if(i==0 ) Instance.Icons[i].Id = 112;
                else if(i==1) Instance.Icons[i].Id = 113;
                Instance.Icons[i].Show();
            }
            Instance.HideListPanel();
            Instance.ZoomOut();

        }

        /// <summary>
        /// show anmial help tree up buttons
        /// </summary>
        public static void ShowTreeHelpMenu(int cleanToolId)
        {
            // Two-button menu on the animal-pen ring: slot 0 is a tool button with a fixed tool id
            // and slot 1 a goods button for cleanToolId; State and BuildingId are left unchanged.
            Instance.SetLocalScale(0.01f);

            Instance.Show();

            if (Instance.CropBg.activeInHierarchy)
                Instance.CropBg.SetActive(false);
            if (Instance.FormulaBg.activeInHierarchy)
                Instance.FormulaBg.SetActive(false);
            if (Instance.ToolBg.activeInHierarchy)
                Instance.ToolBg.SetActive(false);
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            Instance.AnimalPenBg.SetActive(true);

            if (Instance.Icons.Count < 2)
            {
                Instance.AddIcons(2);
            }
            else
            {
                if (Instance.Icons.Count > 2)
                {
                    for (int i = 2; i < Instance.Icons.Count; i++)
                    {
                        Instance.Icons[i].gameObject.SetActive(false);
                    }
                }
            }
            for (var i = 0; i < 2; i++)
            {
                Instance.Icons[i].OriginalPosition = AnimalPenIconPosition[i];
                Instance.Icons[i].transform.localPosition = AnimalPenIconPosition[i];
                Instance.Icons[i].Lock = false;
                Instance.Icons[i].DoLock = false;
                Instance.Icons[i].Sweep = false;
                Instance.Icons[i].Image.UnGreyOut();
                if (i == 0)
                {
                    Instance.Icons[i].Type = ButtonType.Tools;
                    Instance.Icons[i].Id = 3;
                }
                else if (i == 1)
                {
                    Instance.Icons[i].Type = ButtonType.Goods;
                    Instance.Icons[i].Id = cleanToolId;
                }
                Instance.Icons[i].Show();
            }
            Instance.HideListPanel();
            Instance.ZoomOut();
        }

        /// <summary>
        /// 动物饲料按钮显示
        /// </summary>
        /// <param name="buildingId"></param>
        /// <param name="page"></param>
        public static void ShowAnimalPenIcon(int buildingId, int page = 0)
        {
            // Animal-pen menu: slot 0 is the building's tool and slot 1 its fodder; the two
            // buttons are then enabled or locked by AnimalPenIconRestriction.
            Instance.SetLocalScale(0.01f);
            Instance.BuildingId = buildingId;

            Instance.Show();
            if (Instance.CropBg.activeInHierarchy)
                Instance.CropBg.SetActive(false);
            Instance.FormulaBg.SetActive(false);
            if (Instance.ToolBg.activeInHierarchy)
                Instance.ToolBg.SetActive(false);
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            Instance.AnimalPenBg.SetActive(true);

            // State 1 marks the menu as showing choices, not a progress bar, so Update does
            // nothing.
            Instance.State = 1;

            // The pool is brought to exactly two usable buttons: with none, both are made at their
            // slots; with one, it is reset and a second is added; with two or more, the first two
            // are shown and reset and the rest hidden.
            if (Instance.Icons.Count < 2)
            {
                if (Instance.Icons.Count == 0)
                {
                    var toolButton = (SectorButtonController)Instantiate(Instance.IconPrefab);
                    toolButton.transform.SetParent(Instance.transform, false);
                    toolButton.transform.localPosition = AnimalPenIconPosition[0];
                    toolButton.OriginalPosition = AnimalPenIconPosition[0];
                    Instance.Icons.Add(toolButton);

                    var animalCropButton = (SectorButtonController)Instantiate(Instance.IconPrefab);
                    animalCropButton.transform.SetParent(Instance.transform, false);
                    animalCropButton.transform.localPosition = AnimalPenIconPosition[1];
                    animalCropButton.OriginalPosition = AnimalPenIconPosition[1];
                    Instance.Icons.Add(animalCropButton);

                }
                else
                {
                    if (Instance.Icons.Count == 1)
                    {
                        Instance.Icons[0].OriginalPosition = AnimalPenIconPosition[0];
                        Instance.Icons[0].transform.localPosition = AnimalPenIconPosition[0];
                        Instance.Icons[0].Lock = false;
                        Instance.Icons[0].DoLock = false;
                        Instance.Icons[0].Sweep = false;
                        Instance.Icons[0].Image.UnGreyOut();
                        var animalCropButton = (SectorButtonController)Instantiate(Instance.IconPrefab);
                        animalCropButton.transform.SetParent(Instance.transform, false);
                        animalCropButton.transform.localPosition = AnimalPenIconPosition[1];
                        animalCropButton.OriginalPosition = AnimalPenIconPosition[1];
                        Instance.Icons.Add(animalCropButton);
                    }
                }


            }
            else
            {
                for (int i = 0; i < Instance.Icons.Count; i++)
                {
                    if (i < 2)
                    {
                        Instance.Icons[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        Instance.Icons[i].gameObject.SetActive(false);
                    }
                }
                Instance.Icons[0].OriginalPosition = AnimalPenIconPosition[0];
                Instance.Icons[0].transform.localPosition = AnimalPenIconPosition[0];
                Instance.Icons[0].Lock = false;
                Instance.Icons[0].DoLock = false;
                Instance.Icons[0].Sweep = false;
                Instance.Icons[0].Image.UnGreyOut();
                Instance.Icons[1].OriginalPosition = AnimalPenIconPosition[1];
                Instance.Icons[1].transform.localPosition = AnimalPenIconPosition[1];
                Instance.Icons[1].Lock = false;
                Instance.Icons[1].DoLock = false;
                Instance.Icons[1].Sweep = false;
                Instance.Icons[1].Image.UnGreyOut();
            }
            Instance.Icons[0].Type = ButtonType.Tools;
            Instance.Icons[0].Id = ConfigModel.BuildingConfigs[buildingId].Tool;
            Instance.Icons[0].Show();

            Instance.Icons[1].Type = ButtonType.Goods;
            // Livestock config is indexed by building id minus one: building 1 reads
            // LivestockConfigs[0], building 5 reads LivestockConfigs[4].
            Instance.Icons[1].Id = ConfigModel.LivestockConfigs[buildingId-1].Fodder;
            Instance.Icons[1].Show();
            Instance.HideListPanel();
            Instance.ZoomOut();
        }

        /// <summary>
        /// Enables or locks the two animal-pen buttons. While a button is being swept, only DoLock
        /// is set and its image and Lock stay as they are; otherwise it is greyed and locked at
        /// once.
        /// </summary>
        public static void AnimalPenIconRestriction(bool activeTool, bool activeForder)
        {
            // Returns quietly if the menu has not woken yet, so callers need not check Shown.
            if (Instance == null)
                return;
            // Only building ids 1 to 5 get this treatment, the same ids whose fodder
            // ShowAnimalPenIcon reads from LivestockConfigs[id - 1].
            if (Instance.BuildingId == 0 || Instance.BuildingId > 5)
                return;
            if (activeTool)
            {
                Instance.Icons[0].DoLock = false;
                Instance.Icons[0].Lock = false;
                Instance.Icons[0].GetComponent<Image>().UnGreyOut();
            }
            else
            {
                if (!Instance.Icons[0].Sweep)
                {
                    Instance.Icons[0].GetComponent<Image>().GreyOut();
                    Instance.Icons[0].Lock = true;
                }
                else
                {
                    Instance.Icons[0].DoLock = true;
                }
            }
            if (activeForder)
            {
                Instance.Icons[1].DoLock = false;
                Instance.Icons[1].Lock = false;
                Instance.Icons[1].GetComponent<Image>().UnGreyOut();
            }
            else
            {
                if (!Instance.Icons[1].Sweep)
                {
                    Instance.Icons[1].GetComponent<Image>().GreyOut();
                    Instance.Icons[1].Lock = true;
                }
                else
                {
                    Instance.Icons[1].DoLock = true;
                }
            }
        }

        /// <summary>
        /// Factory menu: formula buttons for the building's goods on the formula ring, plus the
        /// production queue panel with maxListCount open slots, icons for queued productIDs and an
        /// expand button priced from config.
        /// </summary>
        public static void ShowFactoryUi(int buildingId, int maxListCount, List<int> productIDs, int page = 0)
        {
            Instance.SetLocalScale(0.01f);
            Instance.BuildingId = buildingId;

            Instance.Show();

            if (Instance.AnimalPenBg.activeInHierarchy)
                Instance.AnimalPenBg.SetActive(false);
            if (Instance.ToolBg.activeInHierarchy)
                Instance.ToolBg.SetActive(false);
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            // CropBg is always hidden and FormulaBg always shown because a factory uses the
            // formula ring.
            Instance.CropBg.SetActive(false);
            Instance.FormulaBg.SetActive(true);

            // The goods list is built once per building and then reused; later level changes
            // update it through LevelUp.
            if (!Instance._buildingGoods.ContainsKey(buildingId))
            {
                Instance.RefreshBuildingGoods(buildingId);
            }

            //循环关闭所有任务列表中按钮
            for (int i = 0; i < Instance.Icons.Count; i++)
            {
                // All pooled icons are hidden first; ShowProductPage then shows only the ones the
                // chosen page needs.
                Instance.Icons[i].gameObject.SetActive(false);
            }
            //任务菜单
            if (Instance._buildingGoods[buildingId].Count > 5)
            {
                // The pager appears only when there are more than five goods; beyond ten its third
                // child is also activated.
                Instance.ChangeFormulaIconPageButton.SetActive(true);
                if (Instance._buildingGoods[buildingId].Count > 10)
                {
                    Instance.ChangeFormulaIconPageButton.transform.GetChild(2).gameObject.SetActive(true);
                }
            }
            else
            {
                Instance.ChangeFormulaIconPageButton.SetActive(false);
            }
            // _menuPage is reset to 0 while the page argument picks what is drawn, so with page 1
            // the next ChangeFormulaPage call draws page 1 again.
            Instance._menuPage = 0;
            Instance.ShowProductPage(page, Instance._buildingGoods[buildingId].Count);

            //生产列表的取消按钮
            if (!Instance.ListBoundPanel.activeInHierarchy)
                Instance.ListBoundPanel.SetActive(true);

            // Queue slots below maxListCount are the open ones; the slot at maxListCount is also
            // shown, and later ones are hidden. Example: maxListCount 3 shows children 0 to 3 and
            // hides child 4.
            for (int i = 0; i < 5; i++)
            {
                if (i < maxListCount)
                {
                    if (!Instance.ListBoundPanel.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        Instance.ListBoundPanel.transform.GetChild(i).gameObject.SetActive(true);
                    }
                }
                else if (i == maxListCount)
                {
                    if (!Instance.ListBoundPanel.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        Instance.ListBoundPanel.transform.GetChild(i).gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (Instance.ListBoundPanel.transform.GetChild(i).gameObject.activeInHierarchy)
                    {
                        Instance.ListBoundPanel.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
            //重新显示存在的按钮
            if (productIDs.Count <= maxListCount)
            {
                // Goods icons are filled only when the queued products fit the open slots; each
                // slot's first child gets the sprite loaded under the name goods_ plus the product
                // id, and slots past the last product lose their icon.
                for (int i = 0; i < productIDs.Count; i++)
                {
                    Instance.ListBoundPanel.transform.GetChild(i).GetChild(0).GetComponent<Image>().sprite = PrefabManager.AbInstantiate<Sprite>("GoodsIcon", "goods_" + productIDs[i], "Icons/GoodsIcon/goods_" + productIDs[i]);
                    Instance.ListBoundPanel.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
                }

                for (int i = productIDs.Count; i < 5; i++)
                {
                    if (Instance.ListBoundPanel.transform.GetChild(i).GetChild(0).gameObject.activeInHierarchy)
                    {
                        Instance.ListBoundPanel.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
                    }
                }
            }
            //处理队列拓展
            if (maxListCount < 5)
            {
                // The expand button exists only below the cap of five; it sits 20 units under the
                // first unused slot.
                if (!Instance.DiamondAccelerateButton.activeInHierarchy)
                {
                    Instance.DiamondAccelerateButton.SetActive(true);
                }
                Instance.DiamondAccelerateButton.transform.localPosition = ProducingListPosition[maxListCount] + new Vector2(0, -20);
                // Cost index is maxListCount minus 2, capped at the last entry. Example:
                // maxListCount 3 with four costs gives index min(3, 1) = 1.
                Instance.FactoryExpandCost.text = ConfigModel.OtherConfig.FactoryExpandDiamonds[System.Math.Min(ConfigModel.OtherConfig.FactoryExpandDiamonds.Count - 1, maxListCount - 2)].ToString();
            }
            else
            {
                if (Instance.DiamondAccelerateButton.activeInHierarchy)
                {
                    Instance.DiamondAccelerateButton.SetActive(false);
                }
            }
            Instance.ZoomOut();
        }

        /// <summary>
        /// Crop menu: the building's goods on the crop ring, paged five at a time, with a pager for
        /// longer lists.
        /// </summary>
        public static void ShowCropIcon(int buildingId, int page = 0)
        {
            Instance.SetLocalScale(0.01f);

            Instance.BuildingId = buildingId;

            Instance.Show();
            if (Instance.ToolBg.activeInHierarchy)
                Instance.ToolBg.SetActive(false);
            if (Instance.AnimalPenBg.activeInHierarchy)
                Instance.AnimalPenBg.SetActive(false);
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            Instance.FormulaBg.SetActive(false);
            Instance.CropBg.SetActive(true);
            Instance.State = 1;

            for (int i = 0; i < Instance.Icons.Count; i++)
            {
                Instance.Icons[i].gameObject.SetActive(false);
            }

            if (!Instance._buildingGoods.ContainsKey(buildingId))
            {
                Instance.RefreshBuildingGoods(buildingId);
            }

            // More than five crops shows the pager; more than ten also activates its third child,
            // the indicator for page 2.
            if (Instance._buildingGoods[buildingId].Count > 5)
            {
                Instance.ChangeCropIconPageButton.SetActive(true);
                Debugger.Debug("add clicklistener");
                if (Instance._buildingGoods[buildingId].Count > 10)
                {
                    Instance.ChangeCropIconPageButton.transform.GetChild(2).gameObject.SetActive(true);
                }
            }
            else
            {
                Instance.ChangeCropIconPageButton.SetActive(false);
            }
            Instance._menuPage = 0;
            // As in the factory menu, _menuPage becomes 0 whatever page is drawn.
            Instance.ShowCropPage(page, Instance._buildingGoods[buildingId].Count);

            Instance.HideListPanel();
            Instance.ZoomOut();
        }

        #endregion

        #region onclickdown
        /// <summary>
        /// Speeds up whatever the selected building is doing, paying diamonds for the time still
        /// shown on the bar; a second tap is needed to confirm.
        /// </summary>
        public void OnBtnSpeedUpClick()
        {
            _speedupClickCount++;
			// While the guide is not over the count jumps to 2, so one tap is enough and no prompt
			// appears.
			if(GameDataManager.MyGameData.CurrentGuideStateNew!=GuideState.GuideOver)
			{
				_speedupClickCount = 2;
			}
            if (_speedupClickCount < 2)
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "DoubleCheck", "Tap again to confirm"));
                return;
            }
            else
            {
                _speedupClickCount = 0;
                // The price for every case below comes from GetSpeedUpDiamondCount, which reads
                // the shared bar timers, so the bar must have been shown for this same item.
                var building = TouchController.Init.SelectedBuilding;
                switch (ConfigModel.BuildingConfigs[building.Id].MenuStyle)
                {
                    case MenuStyle.Field:
                        // 加速生长
                        var fc = building.GetComponent<FieldController>();
                        int diamondField =SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.Product);
                        // Consume returns whether the diamonds were paid; the field is sped up
                        // only then, but the menu is hidden either way.
                        if (GameDataManager.Consume(CurrencyType.Diamond, diamondField, ExchangeType.SpeedUp))
                        {
                            JallaRio.Manager.AnalyticsManager.SpeedUpEvent("Field", diamondField);
                            fc.SpeedUp();
                        }
                        Hide();
                        break;
                    case MenuStyle.Animal:
                        // 加速生产
                        var ac = TouchController.Init.SelectedAnimal;
                        //动物园
                        if (ac != null)
                        {
                            // Only a Full animal is sped up; with any other state nothing is
                            // charged and the menu stays open.
                            if (ac.State == AnimalState.Full)
                            {
                                int DiamondAnimal = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.Product);
                                if (GameDataManager.Consume(CurrencyType.Diamond, DiamondAnimal, ExchangeType.SpeedUp))
                                {
                                    JallaRio.Manager.AnalyticsManager.SpeedUpEvent("Animal", DiamondAnimal);
                                    ac.SpeedUp();
                                }
                                Hide();
                            }
                        }
                        //养殖场(本场景中畜圈与养殖场进行动物交互添加多交互动物...以下场景均同理)
                        else
                        {
                            // Without a selected animal, the first Full animal under the
                            // building's AnimalContent child is sped up, then the loop stops; the
                            // child must exist and every child must have an AnimalController.
                            var animalTransform = building.transform.FindChild("AnimalContent");
                            for(int i=0;i<animalTransform.childCount;i++)
                            {
                                ac = animalTransform.GetChild(i).gameObject.GetComponent<AnimalController>();
                                if (ac.State == AnimalState.Full)
                                {
                                    int DiamondAnimal = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.Product);
                                    if (GameDataManager.Consume(CurrencyType.Diamond, DiamondAnimal, ExchangeType.SpeedUp))
                                    {
                                        JallaRio.Manager.AnalyticsManager.SpeedUpEvent("Animal", DiamondAnimal);
                                        ac.SpeedUp();
                                    }
                                    Hide();
                                    break;
                                }
                            }
                        }
                        break;
                    case MenuStyle.FruitTree:
                        // 加速生产
                        var fc3 = building.GetComponent<FruitTreeController>();
                        int diamondFruit = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.Product);
                        if (GameDataManager.Consume(CurrencyType.Diamond, diamondFruit, ExchangeType.SpeedUp))
                        {
                            JallaRio.Manager.AnalyticsManager.SpeedUpEvent("Fruit", diamondFruit);
                            fc3.SpeedUp();
                        }
                        Hide();
                        break;
                    case MenuStyle.Factory:
                        // A ConstructionController on the building means it is still being built,
                        // which is charged at the shop-building rate; otherwise the first queued
                        // product is finished.
                        if (building.GetComponent<ConstructionController>() == null)
                        {
                            //加速生产
                            var tc = building.GetComponent<ProducingListController>();
                            // Nothing is charged when the queue is idle, and the menu stays open
                            // after a successful speed-up.
                            if (tc.IsProducing)
                            {
                                int diamondFormula = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.Product);
                                if (GameDataManager.Consume(CurrencyType.Diamond, diamondFormula, ExchangeType.SpeedUp))
                                {
                                    JallaRio.Manager.AnalyticsManager.SpeedUpEvent("Formula", diamondFormula);
                                    tc.CompleteFirst();
                                }
                            }

                        }
                        else
                        {
                            //及建建造肯定在建造队列里面
                            int diamondFactoryConstruct = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.BuildingInShop);
                            // The menu hides only after payment succeeds and construction
                            // completes.
                            if (GameDataManager.Consume(CurrencyType.Diamond, diamondFactoryConstruct, ExchangeType.SpeedUp))
                            {
                                building.GetComponent<ConstructionController>().Complete();
                                Hide();
                            }
                        }
                        break;
                    case MenuStyle.Mine:
                        // Mines and wharves are charged at the on-map building rate, and the menu
                        // hides only when the controller is found under construction.
                        int diamondMine = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.BuildingOnMap);
                        if (GameDataManager.Consume(CurrencyType.Diamond, diamondMine, ExchangeType.SpeedUp))
                        {
                            var mc = building.GetComponent<MineController>();
                            if (mc != null && mc.State == MineState.UnderConstruction)
                            {
                                JallaRio.Manager.AnalyticsManager.SpeedUpEvent("Build", diamondMine);
                                mc.SpeedUp();
                                Hide();
                            }
                        }
                        break;
                    case MenuStyle.Wharf:
                        int diamondWharfConstruct = SectorMenuController.GetSpeedUpDiamondCount(SpeedUpType.BuildingOnMap);
                        if (GameDataManager.Consume(CurrencyType.Diamond, diamondWharfConstruct, ExchangeType.SpeedUp))
                        {
                            var wc = building.GetComponent<WharfController>();
                            if (wc != null && wc.WharfState == WharfState.UnderConstruction)
                            {
                                JallaRio.Manager.AnalyticsManager.SpeedUpEvent("Build", diamondWharfConstruct);
                                wc.ConstructionSpeedUp();
                                Hide();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 动物饲料内按钮的逻辑处理
        /// </summary>
        public void OnBtnExpandSlotClick()
        {
			// The guide message is shown and the expand flow stops there.
			if(GameDataManager.MyGameData.CurrentGuideStateNew!=GuideState.GuideOver)
			{
                // The guide message is shown and the expand flow stops there.
                MessageBox.Show("新手指引期间本功能暂不开放");
                return;
			}
            // In visitor mode the tap is ignored without a message and the counter does not move.
            if (GameDataManager.VisitorMode)
                return;
            _expandSlotClickCount++;
            if (_expandSlotClickCount < 2)
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "DoubleCheck", "Tap again to confirm"));
                return;
            }
            else
            {
                _expandSlotClickCount = 0;
                // Adds a queue slot to the selected building through its ProducingListController;
                // the menu stays open with the old layout.
                var m = TouchController.Init.SelectedBuilding.GetComponent<ProducingListController>();
                m.AddSlot();
            }
        }

        #endregion

        /// <summary>
        /// Guarded so the panel is only deactivated when it is currently visible.
        /// </summary>
        private void HideListPanel()
        {
            if (ListBoundPanel.activeInHierarchy)
            {
                ListBoundPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Grows the pool to at least count buttons and never shrinks it; new buttons are parented
        /// to the menu with an unset position, and Num records each one's index in Icons.
        /// </summary>
        void AddIcons(int count)
        {
            int countOfNewIcons = count - Icons.Count;

            // countOfNewIcons is negative or zero in this case, so the early return keeps the loop
            // from running.
            if (Icons.Count >= count) return;

            for (int i = 0; i < countOfNewIcons; i++)
            {
                var icon = (SectorButtonController)Instantiate(IconPrefab);
                icon.transform.SetParent(transform, false);
                icon.Num = Icons.Count;
                Icons.Add(icon);
            }
        }

        /// <summary>
        /// Returns the preload flag recorded for the building, or false for a building that has
        /// never been opened.
        /// </summary>
        bool GetPreload(int id)
        {
            for (int i = 0; i < _buildingGoodsBools.Count; i++)
            {
                if (_buildingGoodsBools[i].BuildingId == id)
                {
                    return _buildingGoodsBools[i].Preload;
                }
            }
            return false;
        }

        /// <summary>
        /// Every menu opens through here: counters are reset so the first tap asks to confirm, and
        /// the sweep flag on the touch controller is set before the object is activated.
        /// </summary>
        private void Show()
        {
            Instance._speedupClickCount = 0;
            Instance._expandSlotClickCount = 0;
            TouchController.SweepValid = true;
            gameObject.SetActive(true);
        }

        #region zoom

        /// <summary>
        /// Only x and y are scaled; z stays 1.
        /// </summary>
        private void SetLocalScale(float scaleFactor)
        {
            transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
        }

        /// <summary>
        /// Pop-in animation: the scale grows to 1.2 over 0.3 s, then settles to 1.0 over 0.15 s,
        /// 0.45 s in all, starting from whatever scale was set before.
        /// </summary>
        private void ZoomOut()
        {
            var mySequence = DOTween.Sequence();      // 声明一个变量mySequence,使它等于用于设置Sequence的代码
            mySequence.Append(transform.DOScale(new Vector3(1.2f, 1.2f, 1), 0.3f));
            mySequence.Append(transform.DOScale(new Vector3(1f, 1f, 1), 0.15f));
        }


        #endregion

        /// <summary>
        /// Toggles the formula pager between pages 0 and 1; lists of five or fewer have one page
        /// and are left as they are.
        /// </summary>
        private void ChangeFormulaPage()
        {
            if (_buildingGoods[BuildingId].Count <= 5)
            {
                return;
            }
            else
            {
                _menuPage += 1;
                if (_menuPage > 1)
                {
                    // Wraps so the sequence is 0, 1, 0, 1; there is no third formula page even for
                    // lists longer than ten.
                    _menuPage = _menuPage % 2;
                }
                //前置放缩
                SetLocalScale(0.01f);
                ShowProductPage(_menuPage, _buildingGoods[BuildingId].Count);
                //后置缩放并显示
                ZoomOut();
            }
        }

        /// <summary>
        /// Draws one page of formula buttons: page 0 shows items 0 to 4 and page 1 items 5 to 9 in
        /// the same five slots; AddIcons(5) makes sure the slots exist.
        /// </summary>
        private void ShowProductPage(int page, int count)
        {
            AddIcons(5);
            switch (page)
            {
                case 0:
                    // isFull means items continue past this page, so the preload item is not here
                    // and the last-slot lock check is skipped.
                    bool isFull = false;
                    if (count > 5)
                    {
                        count = 5;
                        isFull = true;
                    }
                    //显示一页
                    for (int i = 0; i < count; i++)
                    {
                        // The last item of a short page is greyed and locked when the building has
                        // a preload item. Example: four goods with preload set shows items 0 to 3
                        // with item 3 locked, and slot 4 is hidden.
                        Icons[i].transform.localPosition = FormulaIconPosition[i];
                        Icons[i].OriginalPosition = FormulaIconPosition[i];
                        Icons[i].Type = ButtonType.Formula;
                        Icons[i].Id = _buildingGoods[BuildingId][i];
                        Icons[i].Image.UnGreyOut();

                        Icons[i].DoLock = false;
                        Icons[i].Lock = false;
                        if (!isFull)
                        {
                            if ((i == count - 1))
                            {
                                if (GetPreload(BuildingId))
                                {
                                    Icons[i].DoLock = true;
                                    Icons[i].Lock = true;
                                    Icons[i].Image.GreyOut();
                                    Debugger.Debug("grey");
                                }
                                Debugger.Debug("Ungrey");
                            }
                        }
                        Icons[i].Show();
                    }

                    //隐藏多余位置
                    if (!isFull && count < 5)
                    {
                        for (int i = count; i < 5; i++)
                        {
                            Icons[i].gameObject.SetActive(false);
                        }
                    }

                    // Pager child 0 gets its highlight child shown and child 1 its highlight
                    // hidden, marking page 0.
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            ChangeFormulaIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
                        }
                        else
                        {
                            ChangeFormulaIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
                        }
                    }
                    break;
                case 1:
                    // With five or fewer goods there is no page 1 and the icons are left as they
                    // were.
                    if (count < 6)
                    {
                        return;
                    }
                    bool isFull1 = false;
                    if (count > 10)
                    {
                        count = 10;
                        isFull1 = true;
                    }
                    //显示第二页
                    for (int i = 5; i < count; i++)
                    {
                        // Item i goes to slot i minus 5. Example: eight goods draws items 5 to 7
                        // in slots 0 to 2 and hides slots 3 and 4.
                        Icons[i - 5].transform.localPosition = FormulaIconPosition[i - 5];
                        Icons[i - 5].OriginalPosition = FormulaIconPosition[i - 5];
                        Icons[i - 5].Type = ButtonType.Formula;
                        Icons[i - 5].Id = _buildingGoods[BuildingId][i];
                        Icons[i - 5].Image.UnGreyOut();

                        Icons[i - 5].DoLock = false;
                        Icons[i - 5].Lock = false;
                        if (!isFull1)
                        {
                            if (i == count - 1)
                            {
                                if (GetPreload(BuildingId))
                                {
                                    Icons[i - 5].DoLock = true;
                                    Icons[i - 5].Lock = true;
                                    Icons[i - 5].Image.GreyOut();

                                }

                            }
                        }
                        Icons[i - 5].Show();
                    }

                    // Loop bounds run from count to 9, so slots count minus 5 to 4 are hidden.
                    if (!isFull1 && count < 10)
                    {
                        for (int i = count; i < 10; i++)
                        {
                            Icons[i - 5].gameObject.SetActive(false);
                        }
                    }
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 1)
                        {
                            ChangeFormulaIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
                        }
                        else
                        {
                            ChangeFormulaIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Advances the crop pager: lists of six to ten items cycle through two pages, eleven to
        /// thirteen through three; other sizes do nothing.
        /// </summary>
        private void ChangeCropPage()
        {
            //农田有五种作物，没次点击显示第一页，第二页或第三页
            if (_buildingGoods[BuildingId].Count <= 5 || _buildingGoods[BuildingId].Count > 13)
            {
                return;
            }
            _menuPage += 1;
            // Example: twelve crops step through pages 1, 2, 0, 1; seven crops step through 1, 0,
            // 1.
            if (_buildingGoods[BuildingId].Count > 5 && _buildingGoods[BuildingId].Count < 11)
            {
                if (_menuPage > 1)
                {
                    _menuPage = _menuPage % 2;
                }
            }
            else if (_buildingGoods[BuildingId].Count > 10)
            {
                if (_menuPage > 2)
                {
                    _menuPage = _menuPage % 3;
                }
            }

            // Each page change replays the shrink-and-pop animation.
            SetLocalScale(0.01f);

            ShowCropPage(_menuPage, _buildingGoods[BuildingId].Count);

            ZoomOut();
        }

        /// <summary>
        /// Counts the crop entries in the saved game data whose id matches, that is, how many of
        /// that crop are planted.
        /// </summary>
        private int GetCropAmountOnField(int id)
        {
            var amount = 0;
            foreach (KeyValuePair<string, CropData> crop in GameDataManager.GameData.Crops)
            {
                if (crop.Value.Id == id) amount++;
            }
            return amount;
        }

        /// <summary>
        /// Crop version of ShowProductPage with up to three pages (items 0 to 4, 5 to 9, 10 onward)
        /// and a number shown on each button.
        /// </summary>
        private void ShowCropPage(int page, int count)
        {


            AddIcons(5);
            switch (page)
            {
                case 0:
                    bool isFull = false;
                    if (count > 5)
                    {
                        count = 5;
                        isFull = true;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        Icons[i].transform.localPosition = CropIconPosition[i];
                        Icons[i].OriginalPosition = CropIconPosition[i];
                        Icons[i].Type = ButtonType.Goods;
                        Icons[i].Id = _buildingGoods[BuildingId][i];
                        Icons[i].Image.UnGreyOut();
                        Icons[i].DoLock = false;
                        Icons[i].Lock = false;
                        if (!isFull)
                        {
                            if ((i == count - 1))
                            {
                                if (GetPreload(BuildingId))
                                {
                                    Icons[i].DoLock = true;
                                    Icons[i].Lock = true;
                                    Icons[i].Image.GreyOut();
                                }
                            }
                        }

                        // The number shown is the stock, but at least 1 when none of this crop is
                        // planted. Example: stock 0 and nothing planted shows 1; stock 0 with some
                        // planted shows 0; stock 4 shows 4.
                        Icons[i].Show(false, Mathf.Max(GetCropAmountOnField(_buildingGoods[BuildingId][i]) > 0 ? 0 : 1, GameDataManager.GameData.GoodsStock[_buildingGoods[BuildingId][i]]));


                    }
                    if (!isFull && count < 5)
                    {
                        for (int i = count; i < 5; i++)
                        {
                            Icons[i].gameObject.SetActive(false);
                        }
                    }
                    // The crop pager has three indicator children; only the one for the current
                    // page is highlighted.
                    for (int i = 0; i < 3; i++)
                    {
                        if (i == 0)
                        {
                            ChangeCropIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
                        }
                        else
                        {
                            ChangeCropIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
                        }
                    }
                    break;
                case 1:
                    if (count < 6)
                    {
                        return;
                    }
                    bool isFull1 = false;
                    if (count > 10)
                    {
                        count = 10;
                        isFull1 = true;
                    }
                    for (int i = 5; i < count; i++)
                    {
                        Icons[i - 5].transform.localPosition = CropIconPosition[i - 5];
                        Icons[i - 5].OriginalPosition = CropIconPosition[i - 5];
                        Icons[i - 5].Type = ButtonType.Goods;
                        Icons[i - 5].Id = _buildingGoods[BuildingId][i];
                        Icons[i - 5].Image.UnGreyOut();
                        Icons[i - 5].DoLock = false;
                        Icons[i - 5].Lock = false;
                        if (!isFull1)
                        {
                            if ((i == count - 1))
                            {
                                if (GetPreload(BuildingId))
                                {
                                    Icons[i - 5].DoLock = true;
                                    Icons[i - 5].Lock = true;
                                    Icons[i - 5].Image.GreyOut();
                                }
                            }
                        }
                        Icons[i - 5].Show(false, Mathf.Max(GetCropAmountOnField(_buildingGoods[BuildingId][i]) > 0 ? 0 : 1, GameDataManager.GameData.GoodsStock[_buildingGoods[BuildingId][i]]));
                    }
                    if (!isFull1 && count < 10)
                    {
                        for (int i = count; i < 10; i++)
                        {
                            Icons[i - 5].gameObject.SetActive(false);
                        }
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        if (i == 1)
                        {
                            ChangeCropIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
                        }
                        else
                        {
                            ChangeCropIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
                        }
                    }
                    break;
                case 2:
                    // Page 2 needs at least eleven goods; the preload check has no isFull guard
                    // here, so the last item drawn is always checked.
                    if (count < 11)
                    {
                        return;
                    }
                    else
                    {
                        for (int i = 10; i < count; i++)
                        {
                            // Item i goes to slot i minus 10. Example: twelve crops fill slots 0
                            // and 1, and the loop below hides slots 2 to 4.
                            Icons[i - 10].transform.localPosition = CropIconPosition[i - 10];
                            Icons[i - 10].OriginalPosition = CropIconPosition[i - 10];
                            Icons[i - 10].Type = ButtonType.Goods;
                            Icons[i - 10].Id = _buildingGoods[BuildingId][i];
                            Icons[i - 10].Image.UnGreyOut();
                            Icons[i - 10].DoLock = false;
                            Icons[i - 10].Lock = false;
                            if ((i == count - 1))
                            {
                                if (GetPreload(BuildingId))
                                {
                                    Icons[i - 10].DoLock = true;
                                    Icons[i - 10].Lock = true;
                                    Icons[i - 10].Image.GreyOut();
                                }
                            }
                            Icons[i - 10].Show(false, Mathf.Max(GetCropAmountOnField(_buildingGoods[BuildingId][i]) > 0 ? 0 : 1, GameDataManager.GameData.GoodsStock[_buildingGoods[BuildingId][i]]));
                        }
                        for (int i = count; i < 15; i++)
                        {
                            Icons[i - 10].gameObject.SetActive(false);
                        }
                        for (int i = 0; i < 3; i++)
                        {
                            if (i == 2)
                            {
                                ChangeCropIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(true);
                            }
                            else
                            {
                                ChangeCropIconPageButton.transform.GetChild(i).GetChild(0).gameObject.SetActive(false);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the cached goods list and preload flag of every building opened so far, so a
        /// level-up can unlock items without reopening the menu; the arguments are not used.
        /// </summary>
        private void LevelUp(int value, float delay)
        {
            // Nothing has been cached yet, so nothing needs rebuilding.
            if (_buildingGoods.Count < 1) return;
            for (int j = 0; j < _buildingGoodsBools.Count; j++)
            {
                var goodsIds = new List<int>();
                //筛选出当前设备所有产品的id
                foreach (KeyValuePair<int, GoodsConfig> g in ConfigModel.GoodsConfigs)
                {
                    // Collects every goods id whose config names this building as its producer, in
                    // dictionary order.
                    if (_buildingGoodsBools[j].BuildingId == g.Value.ProductionBuilding)
                    {
                        goodsIds.Add(g.Key);
                    }
                }
                //升序排列
                for (int i = 0; i < goodsIds.Count - 1; i++)
                {
                    // Bubble sort by unlock level, ascending, so every still-locked item ends up
                    // after all unlocked ones.
                    for (int k = 0; k < goodsIds.Count - 1 - i; k++)
                    {
                        if (ConfigModel.GoodsConfigs[goodsIds[k]].Level >
                            ConfigModel.GoodsConfigs[goodsIds[k + 1]].Level)
                        {
                            int temp = goodsIds[k];
                            goodsIds[k] = goodsIds[k + 1];
                            goodsIds[k + 1] = temp;
                        }
                    }
                }

                // count keeps the length before removal, so the check below only compares against
                // the list's last item.
                var count = goodsIds.Count;
                for (var i = goodsIds.Count - 1; i > -1; i--)
                {
                    //如果当前菜单的最后一个产品就是解锁的最后一个产品，说明这个建筑无法预解锁
                    if (i == count - 1)
                    {
                        // If even the highest-level item is unlocked, the full list is kept and
                        // nothing is greyed.
                        if (ConfigModel.GoodsConfigs[goodsIds[i]].Level <=
                            GameDataManager.GameData.Level)
                        {
                            _buildingGoodsBools[j].Preload = false;
                            break;
                        }
                    }
                    // Walking down from the end, a locked item is removed whenever the item before
                    // it is also locked, so only the first locked item stays, and preload is set.
                    // Example: levels 1, 3, 5, 7 at player level 4 keeps 1, 3, 5 with preload on.
                    if (ConfigModel.GoodsConfigs[goodsIds[i]].Level >
                        GameDataManager.GameData.Level && i >= 1)
                    {
                        if (ConfigModel.GoodsConfigs[goodsIds[i - 1]].Level >
                            GameDataManager.GameData.Level)
                        {
                            goodsIds.RemoveAt(i);
                        }
                        else _buildingGoodsBools[j].Preload = true;
                    }
                }
                // The rebuilt list replaces the cached one for that building id.
                _buildingGoods[_buildingGoodsBools[j].BuildingId] = goodsIds;
            }
        }

        /// <summary>
        /// Builds the goods list for a newly opened building and appends its preload entry, so
        /// calling this twice for one id would add two entries; callers check the cache first.
        /// </summary>
        private void RefreshBuildingGoods(int buildingId)
        {
            var goodsListBuidingId = new GoodsListBuildingId {BuildingId = buildingId};
            _buildingGoodsBools.Add(goodsListBuidingId);
            var goodsIds = new List<int>();
            //筛选出当前设备所有产品的id
            foreach (KeyValuePair<int, GoodsConfig> g in ConfigModel.GoodsConfigs)
            {
                // Same producer filter and level sort as in LevelUp.
                if (g.Value.ProductionBuilding == buildingId)
                {
                    goodsIds.Add(g.Key);
                }
            }
            //升序排列
            for (int i = 0; i < goodsIds.Count - 1; i++)
            {
                for (int j = 0; j < goodsIds.Count - 1 - i; j++)
                {
                    if (ConfigModel.GoodsConfigs[goodsIds[j]].Level >
                        ConfigModel.GoodsConfigs[goodsIds[j + 1]].Level)
                    {
                        int temp = goodsIds[j];
                        goodsIds[j] = goodsIds[j + 1];
                        goodsIds[j + 1] = temp;
                    }
                }
            }

            int allCount = goodsIds.Count;
            Debugger.Debug("所有数量   " + allCount.ToString());
            // Locked items collapse to the first locked one as in LevelUp, and the preload flag
            // goes on the entry just added. If the item at index 0 is locked, it stays and preload
            // is not set.
            for (var i = goodsIds.Count - 1; i > -1; i--)
            {
                if (ConfigModel.GoodsConfigs[goodsIds[i]].Level >
                    GameDataManager.GameData.Level)
                {
                    if (i == allCount - 1)
                    {
                        if (ConfigModel.GoodsConfigs[goodsIds[i]].Level <=
                            GameDataManager.GameData.Level)
                        {
                            _buildingGoodsBools[i].Preload = false;
                            break;
                        }
                    }
                    if (i >= 1)
                    {
                        if (ConfigModel.GoodsConfigs[goodsIds[i - 1]].Level >
                            GameDataManager.GameData.Level)
                        {
                            goodsIds.RemoveAt(i);
                        }
                        else _buildingGoodsBools.Last().Preload = true;
                    }
                }
            }

            Debugger.Debug("当前数量" + goodsIds.Count);
            _buildingGoods[buildingId] = goodsIds;
        }

        /// <summary>
        /// Shows remaining time for a production or construction and stores the timers that Update
        /// ticks and that the speed-up price uses. A producing factory keeps its formula ring and
        /// shows the timer; anything else shows the plain bar.
        /// </summary>
        public static void ShowProgressBar(float time, float elapsedTime, int buildingId, int gooodsId, SpeedUpType speedUpType, bool isProducing = false, bool isBuilding = false)
        {
            if (!isProducing)
                Instance.FormulaBg.SetActive(false);
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);
            Instance.CropBg.SetActive(false);
           
            // SpeedUpType is stored so Update prices the labels with the same rate that the
            // speed-up handler will charge.
            Instance.BuildingId = buildingId;
            Instance.SpeedUpType = speedUpType;
            Instance.Show();
            Instance._barTime = time;
            Instance._barElapsedTime = elapsedTime;
            Instance.State = 2;
            // For a building under construction the name key uses the building id and the menu's
            // other content is cleared; otherwise the name key uses the goods id.
            if (isBuilding)
            {
                Instance.ProductName.GetComponent<LanguageText>().SetText("Name", "building_" + buildingId, string.Empty);
                HideContent();
            }
            else
            {
                Instance.ProductName.GetComponent<LanguageText>().SetText("Name", "goods_" + gooodsId, string.Empty);
                Debugger.Debug(gooodsId.ToString());
            }

            if (isProducing)
            {
                if (Instance.Bar.activeInHierarchy)
                    Instance.Bar.SetActive(false);
                Instance.ProducingTimer.SetActive(true);
            }
            else
            {
                if (Instance.ProducingTimer.activeInHierarchy)
                {
                    Instance.ProducingTimer.SetActive(false);
                }
                Instance.Bar.SetActive(true);
                Instance.HideListPanel();
            }


        }

        /// <summary>
        /// Clears the timers, so GetSpeedUpDiamondCount then prices zero remaining time.
        /// </summary>
        public static void HideProgressBar()
        {
            Instance._barTime = 0;
            Instance._barElapsedTime = 0;
            Instance.State = 0;
            Instance.Bar.SetActive(false);
            Instance.ProducingTimer.SetActive(false);
        }

        private void Update()
        {
            // Only the progress-bar mode needs per-frame work.
            if (State == 2)
            {
				// Time advances only after the guide is over and uses unscaled time, so the bar
				// keeps moving even when Time.timeScale is 0.
				if (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver)
				{
					_barElapsedTime += Time.unscaledDeltaTime;  
				}
               

                // Example: a 60 s bar with 15 s elapsed fills to 0.25 and shows 45 s remaining;
                // prices are recomputed each frame, so they fall as time passes.
                BarImage.fillAmount = _barElapsedTime / _barTime;
                var restTime = _barTime - _barElapsedTime;

                BarText.text = TimeFormatter.FormatWithUnit(restTime);
                ProducingText.text = TimeFormatter.FormatWithUnit(restTime);
                DiamondConsumeText.text = GetSpeedUpDiamondCount(this.SpeedUpType).ToString();
                DiamondSpeedUpText.text = GetSpeedUpDiamondCount(this.SpeedUpType).ToString();
                // Once elapsed reaches the total, the bar and timer hide.
                if (_barElapsedTime >= _barTime)
                {

                    Bar.SetActive(false);
                    ProducingTimer.SetActive(false);

                    if (!gameObject.activeInHierarchy) 
                    {
                        ShowToolsMenu(BuildingId);
                    }
                   
                }
            }
        }

        /// <summary>
        /// 加速途中去取最新的时间，太烧脑了
        /// </summary>
        /// <param name="speedUpType"></param>
        /// <returns></returns>
        public static int GetSpeedUpDiamondCount(SpeedUpType speedUpType)
        {
            //加速需要的花费是剩余生产时间＊倍率
            var restTime = Instance._barTime - Instance._barElapsedTime;
            // Prices the remaining bar time with the helper for the given mode, using the shared
            // timers and not any argument's own time; an unknown mode returns -1.
            switch (speedUpType)
            {
                case SpeedUpType.Product:
                    return TimeToDiamondHelper.ProducingTimeToDiamond(restTime);
                case SpeedUpType.BuildingInShop:
                    return TimeToDiamondHelper.BuildingFromShopTimeToDiamond(restTime);
                case SpeedUpType.BuildingOnMap:
                    return TimeToDiamondHelper.BuildingOnMapTimeToDiamond(restTime);
                default:
                    return -1;
            }
        }
        #region changerotationUi

        /// <summary>
        /// Opens the rotation and recover controls for the selected building at worldPos. Edit mode
        /// and normal mode have separate button sets, and rotationEnable greys and disables
        /// whichever set is current.
        /// </summary>
        public static void ShowChangeRotationBg(Vector3 worldPos, bool rotationEnable, bool showRotation)
        {
            if (TouchController.Init.SelectedBuilding == null)
            {
                Debugger.Error("doesn't select a building");
                return;
            }
            if (rotationEnable)
            {
                if (GameDataManager.GameMode == GameMode.Edit)
                {
                    Instance.EditRotationImage.UnGreyOut();
                    Instance.EditRotationButton.enabled = true;
                }
                else
                {
                    Instance.RotationButton.GetComponent<Image>().UnGreyOut();
                    Instance.RotationButton.enabled = true;
                }

            }
            else
            {
                if (GameDataManager.GameMode == GameMode.Edit)
                {
                    Instance.EditRotationImage.GreyOut();
                    Instance.EditRotationButton.enabled = false;
                }
                else
                {
                    Instance.RotationButton.GetComponent<Image>().GreyOut();
                    Instance.RotationButton.enabled = false;
                }
            }

            if (GameDataManager.GameMode == GameMode.Edit)
            {
                Instance.Edit.SetActive(true);
                Instance.Normal.SetActive(false);
            }
            else
            {
                Instance.Edit.SetActive(false);
                Instance.Normal.SetActive(true);
            }
            // This menu opens straight at 0.9 scale with no pop-in animation.
            Instance.SetLocalScale(0.9f);

            // Icons from any earlier menu are hidden so only the rotation controls show.
            for (int i = 0; i < Instance.Icons.Count; i++)
            {
                Instance.Icons[i].gameObject.SetActive(false);
            }

            Instance.Show();

            if (!Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(true);
            // RotationBg must be active before this call because SetChangeBgPos does nothing while
            // it is hidden.
            SetChangeBgPos(worldPos);
        }

        public static void HideChangeRotationBg()
        {
            if (Instance.RotationBg.activeInHierarchy)
                Instance.RotationBg.SetActive(false);

        }

        /// <summary>
        /// 地块菜单的Change Ui跟随逻辑
        /// </summary>
        public static void SetChangeBgPos(Vector3 worldPos)
        {
            // Re-anchors the rotation UI over a world point. It does nothing without a selected
            // building or while RotationBg is hidden.
            if (TouchController.Init.SelectedBuilding == null)
            {
                Debugger.Error("doesn't select a building");
                return;
            }
            if (!Instance.RotationBg.activeInHierarchy)
            {
                return;
            }
            // The screen point is made relative to the screen centre and divided by the canvas
            // scale. Example: a 1920x1080 screen, point at (1160, 640), scale 1 gives (200, 100),
            // and the factor below makes it (220, 110).
            Vector2 anchorPos = (RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos) - new Vector2(Screen.width, Screen.height) * 0.5f) / MainCanvas.Scale;
            anchorPos *= Instance._uiFollowScaleFactor;
            Instance.RotationBg.transform.rectTransform().anchoredPosition = anchorPos;
        }

        /// <summary>
        /// Takes back the selected building: a decoration is recovered through its own controller,
        /// any other building is cut. Then the tile overlay hides, input returns to idle, and the
        /// selection is cleared.
        /// </summary>
        public void OnRecoverClick()
        {
            // 获取正在操作的UI状态，并把状态置为0
            if (TouchController.Init.SelectedBuilding)
            {
                PlaySceneController.HideTile();
                TouchController.Init.ChangeState(UIState.Idle);

                var pc = TouchController.Init.SelectedBuilding.GetComponent<CommonDecorationController>();
                if (pc != null)
                {
                    pc.Recover();
                }
                else
                {
                    // commondecoration不直接使用Cut
                    var building = TouchController.Init.SelectedBuilding;
                    // Cut(true) is used only for buildings that are not decorations.
                    building.Cut(true);
                    TouchController.Init.SelectedBuilding = null;
                    Hide();
                }

                // Runs after both branches, so the cut path clears the selection and hides the
                // menu a second time.
                TouchController.Init.SelectedBuilding = null;
                Hide();
            }
        }

        /// <summary>
        /// Turns the selected building a quarter turn and refreshes its transform and rotation UI.
        /// </summary>
        public void ChangeBuildingRotation()
        {
            if (TouchController.Init.SelectedBuilding == null)
            {
                Debugger.Error("doesn't select a building");
                return;
            }
            PlaySceneController.ChangeRotation = true;
            TouchController.Init.SelectedBuilding.RotationY += 90;
            // Keeps the angle between 0 and 359. Example: 270 plus 90 gives 360, which wraps to 0.
            TouchController.Init.SelectedBuilding.RotationY = TouchController.Init.SelectedBuilding.RotationY % 360;
            TouchController.Init.SelectedBuilding.SetTransform();
            TouchController.Init.SelectedBuilding.JudgeToShowRotationUi(true);
        }

        #endregion

        /// <summary>
        /// True if any of the first eight children of the menu, by hierarchy order, is active;
        /// later children are looked at but never counted.
        /// </summary>
        public bool IsMenuBgShow()
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeInHierarchy && i <= 7)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
