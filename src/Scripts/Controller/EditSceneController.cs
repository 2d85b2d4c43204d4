/*
 * Runs the farm's edit mode. On enable it moves the normal UI out, sets GameMode.Edit, hides the
 * product bubbles, drops any building selection and backs up every building. If BuildingManager
 * reports buildings that had to be cut, it forces the clipboard panel open. The panel lists cut
 * buildings from BuildingProperty.Clipboard by group tab, plus a decoration tab fed from
 * DecorationStorage, and shows a count badge on each tab. Save is refused while the first three
 * tab groups still hold clipboard items. Cancel restores the backups and cuts placed non-intrinsic
 * decorations. ExitEdit undoes the enable steps and empties both clipboards. A static instance
 * lets other components toggle the panel.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Framework.Controller;
using JallaRio.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using JallaRio.Controllers;

namespace Assets.Farm.Scripts.Controller
{
    public class EditSceneController : BaseSceneController
    {
        /// <summary>
        /// Set in Awake. Until then the static PanelTrigger does nothing.
        /// </summary>
        private static EditSceneController _instance;
        private Transform _panel;
        private Transform _btnOut;
        private Transform _btnIn;
        private Transform _content;
        private Transform _btnInMenu;
        private ScrollRect _scrollRect;

        public BuildingClipboardButton BuildingIconPrefab;
        private Text _textEraser;

        private List<BuildingClipboardButton> _icons;
        public Button[] Tabs;
        /// <summary>
        /// Result of BuildingManager.CutTollBreakdownBuilding on enable. While it is true, cancel
        /// is blocked and the panel is opened on entry.
        /// </summary>
        private bool _irrevocable;
        /// <summary>
        /// Maps tab index to building group: indexes 0–2 are clipboard groups 0, 2 and 3, and index
        /// 3 is decoration group 4. Tabs, _groupNum and SetGroupNum use the same tab index.
        /// </summary>
        private static readonly int[] TabGroup = { 0, 2, 3, 4 };
        private static readonly Color SelectedColor = Color.white;
        private static readonly Color NormalColor = new Color(180 / 255f, 155 / 255f, 155 / 255f, 1);

        private Transform _collectionUiParent;

        private bool _show;

        /// <summary>
        /// Clipboard item totals for tab indexes 0–2. The decoration tab is not stored here.
        /// </summary>
        private int[] _groupNum = new[] { 0, 0, 0 };

        /// <summary>
        /// Both fields hold group numbers, not tab indexes. -1 in _selectedTab means no tab is
        /// chosen, so the next panel opening falls back to defaultTab.
        /// </summary>
        private int defaultTab = 0;
        private int _selectedTab = -1;

        private bool _unfold;
        /// <summary>
        /// Static so other edit-mode code can read whether the eraser is on. It is turned off on
        /// every entry into edit mode.
        /// </summary>
        public static bool Eraser;

        protected override void Awake()
        {
            _instance = this;
            base.Awake();
        }

        protected override void OnEnable()
        {
            // Child lookups run only once. OnEnable runs on every entry into edit mode.
            if (_panel == null)
            {
                _panel = transform.Find("Clipboard");
                _btnOut = transform.Find("Bottom/BtnOut");
                _btnIn = transform.Find("Bottom/BtnIn");
                _content = _panel.Find("ScrollView/Viewport/Content");
                _btnInMenu = transform.Find("Bottom/BtnInMenu");
                _textEraser = transform.Find("Bottom/BtnErase/Text").GetComponent<Text>();
                _scrollRect = _panel.Find("ScrollView").GetComponent<ScrollRect>();
            }
            if (_icons == null)
            {
                _icons = new List<BuildingClipboardButton>();
            }

            PlaySceneController.UiMoveOutEffect();
            StoreController.MoveOut();
            FriendsUiController.MoveOut();
            GameDataManager.GameMode = GameMode.Edit;
            HideBubble();

            SectorMenuController.Hide(false);

            // A building that is still being moved in removal state is fastened to the map before
            // the state is reset to Idle.
            if (TouchController.Init.State == UIState.Removal
                && TouchController.Init.SelectedBuilding != null)
            {
                TouchController.Init.SelectedBuilding.FastenBuildingToMap();
            }
            TouchController.Init.ChangeState(UIState.Idle);
            if (TouchController.Init.SelectedBuilding != null)
            {
                TouchController.Init.SelectedBuilding.UnSelect();
                TouchController.Init.SelectedBuilding = null;
            }

            // Every building gets a backup here, which ExitEdit(false) restores from.
            foreach (var b in GameDataManager.GameData.Buildings)
            {
                b.CreateBackup();
            }

            _irrevocable = BuildingManager.CutTollBreakdownBuilding();

            // When buildings were force-cut, the panel is opened so the player can place them
            // again.
            if (_irrevocable && !_show)
            {
                _panelTrigger();
            }

            TriggerEraser(false);

            base.OnEnable();
        }

        private void GetBubbleParent()
        {
            // Looked up again on every call, because the play scene UI may change between calls.
            _collectionUiParent =
                    PlaySceneController.Instance.PlaySceneUi.transform.Find("OwnerUi/CollectionUI");
        }

        public void HideBubble()
        {
            GetBubbleParent();
            if (_collectionUiParent != null)
            {
                _collectionUiParent.gameObject.SetActive(false);
            }
        }

        public void ShowBubble()
        {
            GetBubbleParent();
            if (_collectionUiParent != null)
            {
                _collectionUiParent.gameObject.SetActive(true);
                var productUiList = _collectionUiParent.GetComponentsInChildren<ProductUIFollowController>();
                foreach (var p in productUiList)
                {
                    // Only the first product UI of each group restarts its bobbing animation.
                    if (p.IsFirstOne)
                    {
                        if (p.UiAnimator != null)
                        {
                            p.UiAnimator.Play("UpDownMove");
                        }
                    }
                }
            }
        }

        public static void PanelTrigger(bool close = false)
        {
            if (_instance != null)
            {
                _instance._panelTrigger(close);
            }
        }

        /// <summary>
        /// A true close argument always closes the panel. Otherwise the panel toggles. Closing
        /// moves the panel to x = 220, BtnOut to x = -65 and BtnIn to y = 116. Opening moves them
        /// to -190, -328 and -116, and also refreshes the tab contents.
        /// </summary>
        private void _panelTrigger(bool close = false)
        {
            if (_show || close)
            {
                _panel.GetComponent<RectTransform>().DOAnchorPosX(220, 0.35f).SetEase(Ease.OutBack);
                _btnOut.GetComponent<RectTransform>().DOAnchorPosX(-65, 0.35f).SetEase(Ease.OutBack);
                _btnIn.GetComponent<RectTransform>().DOAnchorPosY(116, 0.35f).SetEase(Ease.OutBack);
                _show = false;
            }
            else if (!_show)
            {
                _panel.GetComponent<RectTransform>().DOAnchorPosX(-190, 0.35f).SetEase(Ease.OutBack);
                _btnOut.GetComponent<RectTransform>().DOAnchorPosX(-328, 0.35f).SetEase(Ease.OutBack);
                _btnIn.GetComponent<RectTransform>().DOAnchorPosY(-116, 0.35f).SetEase(Ease.OutBack);

                // Refresh runs first, so an empty selected tab is already cleared to -1 and
                // defaultTab is current when the tab is chosen below.
                RefreshGroupNum();

                if (_selectedTab == -1)
                {
                    _selectedTab = defaultTab;
                }

                SwitchTab(_selectedTab);

                _show = true;
                _scrollRect.movementType = ScrollRect.MovementType.Clamped;

                // If this object has a direct child named Icon, its EditBuildingIcon is reset to
                // its home position.
                var iconTrans = transform.Find("Icon");
                if (iconTrans != null)
                {
                    var editBuildingIcon = iconTrans.GetComponent<EditBuildingIcon>();
                    editBuildingIcon.Reset();
                }
            }
        }

        /// <summary>
        /// The loop runs from index 2 down to 0, so the lowest non-empty clipboard tab is set last.
        /// A non-empty decoration storage then overrides it. For example, with items in groups 2
        /// and 3 and no decorations, defaultTab becomes 3 and then 2. When everything is empty,
        /// defaultTab keeps its previous value. A selected tab that has become empty is cleared to
        /// -1.
        /// </summary>
        private void RefreshGroupNum()
        {
            for (var i = 2; i >= 0; --i)
            {
                // Adds up the clipboard counts of every building whose config group matches this
                // tab.
                _groupNum[i] = BuildingProperty.Clipboard
                        .Where(c => ConfigModel.BuildingConfigs[c.Key].Group == TabGroup[i])
                        .Select(c => c.Value).Sum();

                SetGroupNum(i, _groupNum[i]);

                if (_groupNum[i] > 0)
                {
                    defaultTab = TabGroup[i];
                }
                if (_selectedTab == TabGroup[i] && _groupNum[i] == 0)
                {
                    _selectedTab = -1;
                }
            }

            // Counts storage entries with stock, that is, kinds of decoration rather than total
            // pieces.
            var myDecorationCount = GameDataManager.MyGameData.DecorationStorage.Where(c => c.StorageCount > 0).Count();

            SetGroupNum(3, myDecorationCount);

            if (myDecorationCount > 0)
            {
                defaultTab = TabGroup[3];
            }
            if (_selectedTab == TabGroup[3] && myDecorationCount == 0)
            {
                _selectedTab = -1;
            }
        }

        /// <summary>
        /// The New badge shows the number only when it is positive. Otherwise the badge is hidden.
        /// </summary>
        private void SetGroupNum(int index, int num)
        {
            if (num > 0)
            {
                Tabs[index].transform.Find("New/NewNumber").GetComponent<Text>().text = num.ToString();
                Tabs[index].transform.Find("New").gameObject.SetActive(true);
            }
            else
            {
                Tabs[index].transform.Find("New").gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// With save set, the current layout is kept. Without it, non-intrinsic decorations are
        /// cut, every other building is restored from its backup, and any MyGameData building whose
        /// live rotation, tile or active state differs is restored from its data.
        /// </summary>
        private void ExitEdit(bool save)
        {
            // Fastens whatever building is being moved before anything is restored or saved.
            TouchController.Fasten();

            if (!save)
            {
                var decorations = new List<string>();
                foreach (var b in GameDataManager.GameData.Buildings)
                {
                    if (ConfigModel.BuildingConfigs[b.Id].MenuStyle == MenuStyle.Decoration && !b.Intrinsic)
                    {
                        decorations.Add(b.Gid);
                    }
                    else
                    {
                        b.Restore();
                    }
                }
                foreach (var d in decorations)
                {
                    BuildingManager.BuildingDict[d].Cut(true);
                }

                for (var i = 0; i < GameDataManager.MyGameData.Buildings.Count; ++i)
                {
                    var data = GameDataManager.MyGameData.Buildings[i];
                    var b = BuildingManager.BuildingDict[data.Gid];
                    if (b.RotationY != data.Ro || b.TilePosition != data.TPos || !b.gameObject.activeSelf)
                    {
                        b.Restore(data);
                    }
                }
            }

            // Forces the panel closed whatever its state, then leaves edit mode and brings the
            // normal UI back.
            _panelTrigger(true);

            BuildingManager.ClearTollBreakdownList();
            GameDataManager.GameMode = GameMode.Normal;
            ShowBubble();
            Close(false);

            PlaySceneController.UiMoveBackEffect();
            StoreController.MoveIn();
            FriendsUiController.MoveIn();

            // Both clipboards are emptied last, after the panel and scene have been restored.
            BuildingProperty.Clipboard.Clear();
            BuildingProperty.GoClipboardList.Clear();
        }

        /// <summary>
        /// Badges are refreshed after the switch. If the clicked tab is empty, RefreshGroupNum
        /// clears _selectedTab to -1 while the empty list stays shown.
        /// </summary>
        public void OnTabClick(int tab)
        {
            SwitchTab(tab);
            RefreshGroupNum();
        }

        /// <summary>
        /// Takes a group number and highlights the tab whose TabGroup entry matches it. Group 4
        /// lists DecorationStorage entries with stock. Any other group lists clipboard entries of
        /// that group with a positive count.
        /// </summary>
        private void SwitchTab(int selectedTab)
        {
            _selectedTab = selectedTab;

            for (var i = 0; i < Tabs.Length; ++i)
            {
                var selected = selectedTab == TabGroup[i];
                Tabs[i].image.color = selected ? SelectedColor : NormalColor;
                Tabs[i].transform.Find("Normal").gameObject.SetActive(!selected);
                Tabs[i].transform.Find("Selected").gameObject.SetActive(selected);
            }

            var datas = selectedTab != 4 ?
                BuildingProperty.Clipboard.Where(c => ConfigModel.BuildingConfigs[c.Key].Group == selectedTab && c.Value > 0).ToList() :
                GameDataManager.MyGameData.DecorationStorage.Where(d => ConfigModel.BuildingConfigs[d.ID].Group == selectedTab && d.StorageCount > 0)
                              .Select(d => new KeyValuePair<int, int>(d.ID, d.StorageCount)).ToList();

            // The icon pool is reused: existing buttons are refilled, missing ones are created
            // under _content, and any left over are hidden.
            for (var i = 0; i < Mathf.Min(_icons.Count, datas.Count); ++i)
            {
                _icons[i].SetData(datas[i].Key, datas[i].Value);
                _icons[i].gameObject.SetActive(true);
            }
            for (var i = _icons.Count; i < datas.Count; ++i)
            {
                var t = Instantiate<BuildingClipboardButton>(BuildingIconPrefab);
                t.transform.SetParent(_content, false);
                t.transform.SetAsLastSibling();
                t.SetData(datas[i].Key, datas[i].Value);
                _icons.Add(t);
            }

            for (var i = datas.Count; i < _icons.Count; ++i)
            {
                _icons[i].gameObject.SetActive(false);
            }

            // Content height is 50 plus 175 per item, with a minimum of 690. For example, 3 items
            // give 575, which is raised to 690, and 5 items give 925.
            _content.rectTransform().sizeDelta = new Vector2(408, Mathf.Max(690, 50 + 175 * datas.Count));
        }

        #region 按鈕回調

        public void OnBtnSaveClick()
        {
            TriggerMenu(false);
            // When anything is left on the clipboard, the first of tabs 0–2 with items is
            // selected, the panel is opened if it is hidden, and a message explains that
            // everything must be placed. Otherwise the player is asked to confirm.
            if (BuildingProperty.Clipboard.Count(c => c.Value > 0) > 0)
            {
                RefreshGroupNum();
                for (var i = 0; i < 3; ++i)
                {
                    if (_groupNum[i] > 0)
                    {
                        TriggerMenu(false);
                        // Setting the tab before PanelTrigger makes the opening panel show that
                        // group, because _panelTrigger uses _selectedTab unless it is -1.
                        _selectedTab = TabGroup[i];
                        if (!_show)
                        {
                            PanelTrigger();
                        }

                        MessageBox.Show(LanguageService.GetFromFile("UI", "EditNotYetCompleted", "您需要将所有的工厂和农田都布置在农场里"));
                        return;
                    }
                }
            }
            else
            {
                var msg = LanguageService.GetFromFile("UI", "EditSaveAffirm", "确定这样布置农场吗");
                var buttonYes = new MessageBox.MessageBoxOption
                {
                    Title = LanguageService.GetFromFile("UI", "OK", "OK"),
                    Action = delegate
                    {
                        TriggerMenu(false);
                        ExitEdit(true);
                    }
                };
                MessageBox.Show(msg, buttonYes, new MessageBox.MessageBoxOption
                {
                    Title = LanguageService.GetFromFile("UI", "No", "Cancel")
                });
            }
        }

        public void OnBtnCancelClick()
        {
            // While buildings are force-cut, cancel only explains that the farm must be arranged
            // first. Its OK button reopens the panel.
            if (_irrevocable)
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "ForceEditNotYetCompleted", "必须先布置好农场"),
                    new MessageBox.MessageBoxOption
                    {
                        Title = LanguageService.GetFromFile("UI", "OK", "OK"),
                        Action = delegate
                        {
                            if (!_show)
                            {
                                _panelTrigger();
                            }
                        }
                    }, null);
            }
            else
            {
                TriggerMenu(false);

                var msg = LanguageService.GetFromFile("UI", "EditSaveCancel", "确定撤销所有的改动吗？");
                var buttonYes = new MessageBox.MessageBoxOption
                {
                    Title = LanguageService.GetFromFile("UI", "OK", "OK"),
                    Action = delegate { ExitEdit(false); }
                };
                MessageBox.Show(msg, buttonYes, new MessageBox.MessageBoxOption
                {
                    Title = LanguageService.GetFromFile("UI", "No", "Cancel")
                });
            }
        }

        public void OnBtnInUnfoldClick()
        {
            TouchController.Fasten();
            TriggerMenu(!_unfold);
        }

        /// <summary>
        /// Does nothing if the menu is already in the requested state. DOKill stops a running scale
        /// tween so the new one does not fight it.
        /// </summary>
        private void TriggerMenu(bool unfold)
        {
            if (_unfold == unfold)
                return;

            _btnInMenu.DOKill();
            _unfold = unfold;
            if (unfold)
            {
                // Each of the four group buttons shows how many buildings of that group are
                // placed, in labels named BtnInGroup plus the group number.
                for (var i = 0; i < 4; ++i)
                {
                    _btnInMenu.Find(string.Format("BtnInGroup{0}/Text", TabGroup[i])).GetComponent<Text>().text =
                            BuildingManager.GetBuildingsCountByGroup(TabGroup[i]).ToString();
                }


                _btnInMenu.DOScaleY(1, 0.3f).SetEase(Ease.OutBack);
            }
            else
            {
                _btnInMenu.DOScaleY(0, 0.3f).SetEase(Ease.InBack);
            }
        }

        /// <summary>
        /// Cuts every placed building of the group, which puts them back into the clipboard list.
        /// </summary>
        public void OnBtnInClick(int buildingGroup)
        {
            TouchController.Fasten();
            var buildings = BuildingManager.GetBuildingsByGroup(buildingGroup);
            for (var i = 0; i < buildings.Length; ++i)
            {
                buildings[i].Cut(true);
            }
            TriggerMenu(false);
        }

        public void OnBtnEraserClick()
        {
            TriggerMenu(false);
            TriggerEraser(!Eraser);
        }

        /// <summary>
        /// Only the label changes here. The static Eraser flag is what other code reads.
        /// </summary>
        private void TriggerEraser(bool eraser)
        {
            Eraser = eraser;
            if (Eraser)
            {
                _textEraser.GetComponent<LanguageText>().SetText("UI", "EditEraserOn", "橡皮擦 开");
            }
            else
            {
                _textEraser.GetComponent<LanguageText>().SetText("UI", "EditEraserOff", "橡皮擦 关");
            }
        }

        /// <summary>
        /// BtnOut toggles the clipboard panel after closing the group menu and fastening any moving
        /// building.
        /// </summary>
        public void OnBtnOutClick()
        {
            TriggerMenu(false);
            TouchController.Fasten();
            PanelTrigger();
        }

        #endregion
    }
}
