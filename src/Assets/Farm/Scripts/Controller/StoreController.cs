/*
 * Runs a store panel that slides in and out of view, switches between an animal page and building
 * pages, and keeps "can be bought" badges per tab plus a total badge. The static entry points act
 * on the one instance that Start registers, and Show, Hide and Toggle do nothing before that.
 * Every tab switch first recounts buildings and badges, then picks the page and the item to focus.
 * The focus index read when the panel collapses is reused as the default item when it reopens.
 * Badge counts are also refreshed when the data manager reports an "Exp" change while the
 * component is enabled.
 */
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using Assets.Farm.Scripts.Helper;
using JallaRio.Manager;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
    public class StoreController : MonoBehaviour
    {
        private static readonly Color SelectedColor = Color.white;
        /// <summary>
        /// Tint for unselected tabs; Color takes 0–1 floats, so each byte value is divided by 255.
        /// </summary>
        private static readonly Color NormalColor = new Color(180f / 255f, 155f / 255f, 155f / 255f);

        #region Init

        /// <summary>
        /// Set only in Start and never in visitor mode, where it stays null and the null-checking
        /// statics return early.
        /// </summary>
        private static StoreController _instance;

        public static StoreController Init
        {
            get { return _instance; }
        }

        public AnimalPageController AnimalPageController;
        public BuildingPageController BuildingPageController;

        public Button[] Tabs;
        public Image[] NewImages;
        public Image NewImage;  // total new items to buy tag

        private RectTransform _rt;
        private GameObject _content;

        private RectTransform _editBtn;
        private RectTransform _chatSwitchBtn;
        private RectTransform _storeSwitchBtn;

        /// <summary>
        /// Static open/closed flag that Toggle reads to choose between collapsing and expanding.
        /// </summary>
        public static bool IsExpand;

        /// <summary>
        /// Stays -1 until the first SwitchTab; Start selects tab 0.
        /// </summary>
        int _selectedTab = -1;
        /// <summary>
        /// Focus index captured by Collapse and used by SwitchTab when no item is given; one value
        /// is shared by all tabs.
        /// </summary>
        int _lastIndex = -1;
        /// <summary>
        /// One slot per tab: slot 1 counts animals, the others count buildings whose Group equals
        /// the slot number; the counting loop assumes five slots and at least five NewImages.
        /// </summary>
        public int[] CanBeBoughtNumbers = new int[5];
        /// <summary>
        /// First purchasable entry per tab, or 0 when none: a livestock config key for slot 1, a
        /// position in the level-sorted list for building slots.
        /// </summary>
        public int[] CanbeBounghtIndex = new int[5];
        [HideInInspector]
        public int SelectedTab { get { return _selectedTab; } }

        #endregion Init

        #region Method

        /// <summary>
        /// Collapses further left than a normal collapse (-469 instead of -298) and pushes the edit
        /// and store buttons off as well.
        /// </summary>
        public static void MoveOut()
        {
            _instance.Collapse(true);
        }
        /// <summary>
        /// Puts the panel and buttons back at the collapsed positions without touching IsExpand or
        /// the content object.
        /// </summary>
        public static void MoveIn()
        {
            _instance._rt.DOAnchorPos(new Vector2(-298f, 0f),0.3f);
            if (_instance._editBtn != null)
            {
                _instance._editBtn.DOKill();
                _instance._editBtn.DOAnchorPos(new Vector2(50f, 190f),0.3f);
            }

            if (_instance._storeSwitchBtn != null)
            {
                _instance._storeSwitchBtn.DOKill();
                _instance._storeSwitchBtn.DOAnchorPos(new Vector2(80f, 83f), 0.3f);
            }
        }
        /// <summary>
        /// Tab and item that the next Toggle opens on; both reset to -1 once used.
        /// </summary>
        public static int GuideIndex=-1;
        public static int GuideChildIndex=-1;
        /// <summary>
        /// A tab of -1 is mapped to tab 0 here, whereas Toggle passes -1 through to keep the
        /// current tab.
        /// </summary>
        public static void Show(int index = -1,int childIndex=-1)
        {
            if (_instance == null) return;
            _instance.Expand(index == -1 ? 0 : index, childIndex);
        }

        public static void Hide()
        {
            // While the guide is not over, Hide is ignored unless GuideController allows closing.
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver && !GuideController.CanCloseStore) return;

            if (_instance == null) return;
            _instance.Collapse();
        }
        public static void Toggle()
        {
            if (_instance == null) return;
            if (IsExpand)
            {
                _instance.Collapse();
            }
            else if (GuideIndex != -1)
            {
                _instance.CalculateCanBeBoughtCounts();
                _instance.Expand(GuideIndex, GuideChildIndex);
                GuideIndex = GuideChildIndex = -1;
            }
            else
            {
                _instance.CalculateCanBeBoughtCounts();
                // -1 keeps the current tab, and SwitchTab falls back to _lastIndex for the item.
                _instance.Expand(-1,-1);    
            }
        }
        public static void RefreshCanBeBoughtCounts()
        {
            _instance.CalculateCanBeBoughtCounts();
            _instance.CalculateTotalCanBeBoughtCounts();
        }
        /// <summary>
        /// Activates the content before switching tabs so the chosen page is built while visible,
        /// then slides the panel to x=270 in 0.3s and hides the chat switch while open.
        /// </summary>
        void Expand(int selectedTab = -1,int childIndex=-1)
        {
            AnalyticsManager.SceneEvent(true, "StoreScene");
            IsExpand = true;

            if (!_content.activeInHierarchy) _content.SetActive(true);//可能会重复激活

            SwitchTab(selectedTab == -1 ? _selectedTab : selectedTab, childIndex);

            // Killing without completing stops a running collapse tween before its OnComplete can
            // deactivate the content just activated.
            _rt.DOKill();
            _rt.DOAnchorPos(new Vector2(270f, 0f), 0.3f);
            if (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver)
            {
                _rt.DOScale(new Vector3(1.1f,1.1f,1f),0.3f);
                
                // The 0.3s delay lets this shrink back run after the 1.1x pop, so the two scale
                // tweens play in sequence.
                _rt.DOScale(Vector3.one,0.1f).SetDelay(0.3f);
                
            }
            if (_editBtn != null)
            {
                _editBtn.DOKill();
                _editBtn.DOAnchorPos(new Vector2(610f, 190f),0.3f);
            }
            if (_storeSwitchBtn != null)
            {
                _storeSwitchBtn.DOKill();
                _storeSwitchBtn.DOAnchorPos(new Vector2(640f, 83f), 0.3f);
            }
            if (_chatSwitchBtn != null) _chatSwitchBtn.gameObject.SetActive(false);

        }
        void Collapse(bool moveOut = false)
        {
            // The close event is logged only when the panel was open, so repeated collapses do not
            // log twice.
            if (IsExpand) AnalyticsManager.SceneEvent(false, "StoreScene");
            IsExpand = false;
            // Tab 1 is the animal page; every other tab uses the building page, so the focus is
            // read from whichever page was showing.
            switch (_selectedTab)
            {
                case 1:
                    _lastIndex = AnimalPageController.GetFocusIndex();
                    break;
                default:
                    _lastIndex = BuildingPageController.GetFocusIndex();
                    break;
            }

            // Deactivating the content and restoring the chat switch wait until the slide
            // finishes, so the page stays visible while it moves.
            _rt.DOAnchorPos(new Vector2(moveOut ? -469 : -298, 0f), 0.3f).OnComplete(() =>
            {
                _content.SetActive(false);//可能会重复不激活
                if (_chatSwitchBtn != null) _chatSwitchBtn.gameObject.SetActive(true);
            });
            if (_editBtn != null)
            {
                _editBtn.DOKill();
                _editBtn.DOAnchorPos(new Vector2(moveOut ? -148 : 50, 190f), 0.3f);
            }
            if (_storeSwitchBtn != null)
            {
                _storeSwitchBtn.DOKill();
                _storeSwitchBtn.DOAnchorPos(new Vector2(moveOut ? -118 : 80, 83f), 0.3f);
            }
            
        }

        /// <summary>
        /// Tab clicks always open at item 0, not at the remembered focus.
        /// </summary>
        public void OnTabClick(int tab)
        {
            SwitchTab(tab, 0);
        }

        void AnimalStoreShow(int index)
        {
            AnimalPageController.AddItem(index);
            AnimalPageController.gameObject.SetActive(true);
            BuildingPageController.gameObject.SetActive(false);
        }
        void BuildingStoreShow(int index)
        {
            // The building page receives the tab number as the building group to list.
            BuildingPageController.AddItem(_selectedTab, index);
            BuildingPageController.gameObject.SetActive(true);
            AnimalPageController.gameObject.SetActive(false);
        }

        //动物店或建筑店的（可以购买但还没买的）
        void CalculateCanBeBoughtCounts()
        {
            for (int i = 0; i < 5; i++) //1是动物，其余是建筑的类型
            {
                if (i == 1) //动物
                {
                    CanBeBoughtNumbers[i] = 0;
                    CanbeBounghtIndex[i] = -1;
                    // For each livestock type, the limit is owned housing buildings times their
                    // Capacity; e.g. 2 buildings of capacity 5 give 10, with 7 such animals the
                    // rest is 3, and the type adds 1 to the count, not 3.
                    foreach (var item in ConfigModel.LivestockConfigs)
                    {
                        int maxNum = 0;
                        int building = item.Value.Building;
                        if (GameDataManager.GameData.BuildingCount.ContainsKey(building))//is owned
                        {
                            maxNum = GameDataManager.GameData.BuildingCount[building] * ConfigModel.BuildingConfigs[building].Capacity;
                        }
                        int currentNum = 0;
                        for (int j = 0; j < GameDataManager.GameData.Animals.Count; j++)
                        {
                            if (GameDataManager.GameData.Animals[j].Id == item.Key) currentNum++;
                        }

                        int restNum = maxNum - currentNum;
                        if (restNum > 0)
                        {
                            // The first livestock type with room, in dictionary order, becomes the
                            // default item.
                            if (CanbeBounghtIndex[i] == -1)
                            {
                                CanbeBounghtIndex[i] = item.Key;
                            }
                            CanBeBoughtNumbers[i]++;
                        }
                    }
                    if (CanbeBounghtIndex[i] == -1)  //没有可购买的
                    {
                        CanbeBounghtIndex[i] = 0;
                    }
                    if (CanBeBoughtNumbers[i] > 0)
                    {
                        NewImages[i].gameObject.SetActive(true);
                        (NewImages[i].transform.GetChild(0)).GetComponent<Text>().text = CanBeBoughtNumbers[i].ToString();
                    }
                    else
                    {
                        NewImages[i].gameObject.SetActive(false);
                    }
                }
                else   //建筑
                {
                    CanBeBoughtNumbers[i] = 0;
                    CanbeBounghtIndex[i] = -1;
                    List<int> list = new List<int>();
                    foreach (var item in ConfigModel.BuildingConfigs)
                    {
                        if (item.Value.Group == i) list.Add(item.Value.Id);
                    }
                    //排序 按等级排序
                    for (int k = 0; k < list.Count - 1; k++)
                    {
                        // Swaps only when the left unlock level is strictly greater, so buildings
                        // with equal unlock levels keep their dictionary order.
                        for (int j = 0; j < list.Count - 1 - k; j++)
                        {
                            if (ConfigModel.BuildingConfigs[list[j]].Unlock[0] > ConfigModel.BuildingConfigs[list[j + 1]].Unlock[0])
                            {
                                var temp = list[j];
                                list[j] = list[j + 1];
                                list[j + 1] = temp;
                            }
                        }
                    }
                    for (int l = 0; l < list.Count; l++)
                    {
                        int maxNum;
                        int levelNumber;
                        // maxNum is the building limit at the player's current level.
                        ValuesManager.GetBuildingLimit(list[l], GameDataManager.GameData.Level, out maxNum, out levelNumber);
                        // Groups 3 and 4 count unlocked buildings flagged IsNew regardless of how
                        // many are owned and never set a default index, so theirs falls back to 0.
                        if (i == 3 || i == 4)  //特殊的特权区域
                        {
                            if (ConfigModel.BuildingConfigs[list[l]].Unlock[0] <= GameDataManager.GameData.Level
                                 && ConfigModel.BuildingConfigs[list[l]].IsNew)
                            { 
                                CanBeBoughtNumbers[i]++;
                            }
                            continue;
                        }
                        int currentNum = 0;
                        if (GameDataManager.GameData.BuildingCount.ContainsKey(list[l]))//is owned
                        {
                            currentNum=GameDataManager.GameData.BuildingCount[list[l]];
                        }
                        // E.g. a limit of 3 with 1 owned gives 2 left, adding 1 to the tab's
                        // count.
                        int restNum = maxNum - currentNum;
                        if (restNum > 0)
                        {
                            if (CanbeBounghtIndex[i] == -1)
                            {
                                // Stores the position in the sorted list, which is what the
                                // building page receives as its item index.
                                CanbeBounghtIndex[i] = l;
                            }
                            CanBeBoughtNumbers[i]++;
                        }
                    }
                    if (CanbeBounghtIndex[i] == -1)  //没有可购买的
                    {
                        CanbeBounghtIndex[i] = 0;
                    }
                    if (CanBeBoughtNumbers[i] > 0)
                    {
                        NewImages[i].gameObject.SetActive(true);
                        (NewImages[i].transform.GetChild(0)).GetComponent<Text>().text = CanBeBoughtNumbers[i].ToString();
                    }
                    else
                    {
                        NewImages[i].gameObject.SetActive(false);
                    }
                }
               
            }
        }
        /// <summary>
        /// Sums all tab counts into the total badge, so it must run after
        /// CalculateCanBeBoughtCounts to show current numbers.
        /// </summary>
        public void CalculateTotalCanBeBoughtCounts()
        {
            int total = 0;
            for (int i = 0; i < CanBeBoughtNumbers.Length;i++)
            {
                total += CanBeBoughtNumbers[i];
            }
            if (total > 0)
            {
                NewImage.gameObject.SetActive(true);
                (NewImage.transform.GetChild(0)).GetComponent<Text>().text = total.ToString();
            }
            else
            {
                NewImage.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Returns the first tab with a positive count, or 0 when no tab has one.
        /// </summary>
        public int GetHasNewIndex()
        {
            int index = 0;
            for (int i = 0; i < CanBeBoughtNumbers.Length;i++)
            {
                if (CanBeBoughtNumbers[i] > 0)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        void SwitchTab(int selectedTab, int index = -1)
        {
            // Buildings are recounted first so the BuildingCount read by the badge counts is
            // current.
            GameDataManager.CountBuilding();
            CalculateCanBeBoughtCounts();
            CalculateTotalCanBeBoughtCounts();

            _selectedTab = selectedTab;
            for (int i = 0; i < Tabs.Length; i++)
            {
                bool selected = _selectedTab == i;
                Tabs[i].image.color = selected ? SelectedColor : NormalColor;
                // Each tab button needs child objects named "Normal" and "Selected", toggled
                // opposite to each other.
                Tabs[i].transform.FindChild("Normal").gameObject.SetActive(!selected);
                Tabs[i].transform.FindChild("Selected").gameObject.SetActive(selected);
            }
            if (index == -1)
            {
                // E.g. if the panel collapsed while item 4 had focus, reopening with -1 focuses
                // item 4, even on a different tab.
                index = _lastIndex != -1 ? _lastIndex : 0;
            }
            switch (_selectedTab)
            {
                case 1:
                    AnimalStoreShow(index);    //动物                
                    break;
                default:
                    BuildingStoreShow(index);  //建筑
                    break;
            }

        }
        /// <summary>
        /// Reacts only to the "Exp" property name; other data changes leave the badges as they are.
        /// </summary>
        void OnLevelChanged(string propertyName)
        {
            //用于人物升级之后店中小红点数字动态改变

            if (propertyName == "Exp")
            {
                CalculateCanBeBoughtCounts();
                CalculateTotalCanBeBoughtCounts();
            }
        }
        public void RefreshUnlockTag()
        {
            //用于保存建筑之后解锁状态的改变
            CalculateCanBeBoughtCounts();
            CalculateTotalCanBeBoughtCounts();
        }

        #endregion Method

        void Start()
        {
            // Returning here leaves _instance null, so the static entry points stay inert in
            // visitor mode.
            if (GameDataManager.VisitorMode)
            {
                return;
            }

            _instance = this;
            _rt = GetComponent<RectTransform>();
            _content = transform.FindChild("Background").gameObject;

            for (int i = 0; i < Tabs.Length; i++)
            {
                Tabs[i].interactable = true;
            }
            // Builds the initial page on tab 0 while the content is still active, then hides the
            // content.
            SwitchTab(0, -1);
            CalculateCanBeBoughtCounts();
            CalculateTotalCanBeBoughtCounts();
            _content.SetActive(false);

            var parent = transform.parent;
            // The buttons are looked up among siblings by name; if there is no parent they stay
            // null and every tween on them is skipped.
            if (parent != null)
            {
                _chatSwitchBtn = parent.FindChild<RectTransform>("ChatSwitch");
                _editBtn = parent.FindChild<RectTransform>("BtnEdit");
                _storeSwitchBtn = parent.FindChild<RectTransform>("BtnStore");
            }


        }
        /// <summary>
        /// The data-change handler is tied to the enabled state, so badges do not update while the
        /// component is disabled.
        /// </summary>
        void OnEnable()
        {
            GameDataManager.OnDataChanged += OnLevelChanged;
        }

        void OnDisable()
        {
            GameDataManager.OnDataChanged -= OnLevelChanged;
        }
    }
}
