/*
 * Runs one wharf building through its construction states and ties it to its ship. Awake caches
 * the state models and ship controller, then Initialize (own farm) or VisitModeInitialize
 * (visiting) finds or creates this building's persisted WharfData and ShipOrderData entries. From
 * there the state moves forward: a tap in Selected starts construction, Update switches to the
 * confirm state once the completion time is reached, and another tap completes it. Every state
 * change writes both the WharfState field and _data.State, and MatchState then shows the matching
 * child model. Level-change events re-show the unlock tip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JallaRio.Components;
using JallaRio.Framework;
using Language;
using UnityEngine;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;

namespace Assets.Farm.Scripts.Controller
{
    public class WharfController : MonoBehaviour
    {
        public GameObject UiTip;
        public WharfState WharfState;

        /// <summary>
        /// Its Id keys both the persisted entries and the ConfigModel.BuildingConfigs lookups.
        /// </summary>
        private BuildingProperty _buildingProperty;

        private WharfData _data;
        /// <summary>
        /// In-memory copy of _data.CTime, the moment construction finishes, compared against
        /// GameDataManager.LoginServerTime.
        /// </summary>
        private DateTime _completeTime;

        private Transform _wharf;
        private ShipOrderData _shipData;

        public Transform Ship;
        private ShipController _shipController;

        /// <summary>
        /// Children of the "matou" transform in sibling order, where index i is the model shown for
        /// the state whose numeric value is i.
        /// </summary>
        private List<GameObject> _StateModels=new List<GameObject>();

        /// <summary>
        /// Init must not run before this, because SetWharfData, MatchState and the ship calls all
        /// use what is cached here.
        /// </summary>
        private void Awake()
        {

            _buildingProperty = this.GetComponent<BuildingProperty>();
            _wharf= transform.FindChild("matou");
            for (int i = 0; i < _wharf.childCount; i++)
            {
                _StateModels.Add(_wharf.GetChild(i).gameObject);
            }
            _shipController = Ship.GetComponent<ShipController>();
        }

        private void Start()
        {
            // Runs after every Awake, so _shipController is already set.
            _shipController.WharfIndex = _buildingProperty.Id;
        }

        public void Initialize(float dalay)
        {
            SetWharfData();
            WharfState = _data.State;
            _completeTime = _data.CTime;
            MatchState();
            SetShipData();
            SetShipAnimation(dalay);
            // The tip appears only for an unbuilt wharf whose first unlock level the player has
            // reached, for example Unlock[0] = 5 at level 7.
            if (_data.State == WharfState.BeforeConstruction&&GameDataManager.GameData.Level>=ConfigModel.BuildingConfigs[_buildingProperty.Id].Unlock[0])
            {
               UiTip.SetActive(true);
            }
        }

        /// <summary>
        /// Visiting counterpart of Initialize: it restores the wharf's state and model but skips
        /// ship order data, ship animation and the unlock tip, and it only resets the ship's
        /// position.
        /// </summary>
        public void VisitModeInitialize()
        {
            SetWharfData();
            WharfState = _data.State;
            _completeTime = _data.CTime;
            MatchState();
            _shipController.ResetPosition();
        }

        /// <summary>
        /// Every branch ends with _data pointing at the GameData.WharfDatas entry for this Id. A
        /// null list is created, and a missing Id (including an empty list) gets a new entry
        /// appended. With duplicate Ids the first match wins.
        /// </summary>
        private void SetWharfData()
        {
            if (GameDataManager.GameData.WharfDatas == null)
            {
                GameDataManager.GameData.WharfDatas = new List<WharfData>();
                var data=new WharfData{Id = _buildingProperty.Id};
                GameDataManager.GameData.WharfDatas.Add(data);
                _data = data;
            }
            else if (GameDataManager.GameData.WharfDatas.Count > 0)
            {
                _data = null;
                foreach (var wharfData in GameDataManager.GameData.WharfDatas)
                {
                    if (wharfData.Id == _buildingProperty.Id)
                    {
                        _data = wharfData;
                        break;
                    }
                }
                if (_data == null)
                {
                    var data = new WharfData { Id = _buildingProperty.Id };
                    GameDataManager.GameData.WharfDatas.Add(data);
                    _data = data;
                }
            }
            else
            {
                var data = new WharfData { Id = _buildingProperty.Id };
                GameDataManager.GameData.WharfDatas.Add(data);
                _data = data;
            }
        }

        /// <summary>
        /// Same find-or-create pattern as SetWharfData, keyed on WharfBuildingId in
        /// GameData.ShipOrderDatas.
        /// </summary>
        private void SetShipData()
        {
            if (GameDataManager.GameData.ShipOrderDatas == null)
            {
                GameDataManager.GameData.ShipOrderDatas = new List<ShipOrderData>();
                var data = new ShipOrderData { WharfBuildingId = _buildingProperty.Id };
                GameDataManager.GameData.ShipOrderDatas.Add(data);
                _shipData = data;
            }
            else if (GameDataManager.GameData.ShipOrderDatas.Count > 0)
            {
                _shipData = null;
                foreach (var shipOrderData in GameDataManager.GameData.ShipOrderDatas)
                {
                    if (shipOrderData.WharfBuildingId == _buildingProperty.Id)
                    {
                        _shipData = shipOrderData;
                        break;
                    }
                }
                if (_shipData == null)
                {
                    var data = new ShipOrderData { WharfBuildingId = _buildingProperty.Id };
                    GameDataManager.GameData.ShipOrderDatas.Add(data);
                    _shipData = data;
                }
            }
            else
            {
                var data = new ShipOrderData { WharfBuildingId = _buildingProperty.Id };
                GameDataManager.GameData.ShipOrderDatas.Add(data);
                _shipData = data;
            }
        }

        public void Selected()
        {
            switch (WharfState)
            {
                case WharfState.BeforeConstruction:
                    if (UiTip.activeInHierarchy)
                    {
                        UiTip.SetActive(false);
                    }
                    // GoToConstruction runs as the callback, so the state only changes when that
                    // flow calls it back.
                    UnlockNewModSceneController.Activate(_buildingProperty.Id, GoToConstruction);
                    break;
                case WharfState.UnderConstruction:
                    // Once the completion time has passed, a tap does nothing here and Update
                    // moves the state on.
                    if (_completeTime>GameDataManager.LoginServerTime)
                    {
                        var totalUseTime =(_completeTime-GameDataManager.LoginServerTime).TotalSeconds;
                        // The elapsed time is the configured duration minus the remaining seconds.
                        // With Time = 600 and completion 200 s away, the bar shows 400 of 600.
                        var pastTime = ConfigModel.BuildingConfigs[_buildingProperty.Id].Time - float.Parse(totalUseTime.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        SectorMenuController.ShowProgressBar(ConfigModel.BuildingConfigs[_buildingProperty.Id].Time,pastTime,
                            _buildingProperty.Id,0,SpeedUpType.BuildingOnMap, false);
                        TouchController.Init.ChangeState(UIState.PopupBuildingMenu);
                    }
                    break;
                case WharfState.CompleteConstructionConfirm:
                    WharfState = WharfState.Completed;
                    _data.State = WharfState.Completed;
                    MatchState();
                    // The delay returned by the exp animation is passed to AddExp so the exp is
                    // added after that delay.
                    var delay = CollectionUIAnimationController.PlayAddExpAnimation(transform.position,
                        ConfigModel.BuildingConfigs[_buildingProperty.Id].Exp, false);
                    GameDataManager.AddExp(ConfigModel.BuildingConfigs[_buildingProperty.Id].Exp, delay);
                    _shipController.ComeBack();
                    break;
                case WharfState.Completed:
                    // Configs 202, 203 and 204 are checked in order, and the message names the
                    // first unlock level the player hasn't reached. At level 10 with unlocks 8 and
                    // 15, it names 15. At or above all three, no message shows.
                    if (GameDataManager.GameData.Level < ConfigModel.BuildingConfigs[202].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "NextPort", "Next Port wiil unlock on level {0}!",
                                ConfigModel.BuildingConfigs[202].Unlock[0]));
                    }
                    else if (GameDataManager.GameData.Level < ConfigModel.BuildingConfigs[203].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "NextPort", "Next Port wiil unlock on level {0}!",
                                ConfigModel.BuildingConfigs[203].Unlock[0]));
                    }
                    else if (GameDataManager.GameData.Level < ConfigModel.BuildingConfigs[204].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "NextPort", "Next Port wiil unlock on level {0}!",
                                ConfigModel.BuildingConfigs[204].Unlock[0]));
                    }
                    break;
                default:
                    // Reached by any state value not handled above.
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Only moves the in-memory completion time to now, so the next Update switches to
        /// CompleteConstructionConfirm.
        /// </summary>
        public void ConstructionSpeedUp()
        {
            _completeTime = GameDataManager.LoginServerTime;
        }

        /// <summary>
        /// Turns on exactly the model at the index equal to the state's numeric value. A value of 2
        /// shows the third child and hides the rest.
        /// </summary>
        private void MatchState()
        {
            for (int i = 0; i < _StateModels.Count; i++)
            {
                if (i==(int)WharfState)
                {
                    _StateModels[i].SetActive(true);
                }
                else
                {
                    _StateModels[i].SetActive(false);
                }
            }
        }

        private void SetShipAnimation(float dalay)
        {

            // Below the wharf's unlock level the ship is left as it is.
            if (GameDataManager.GameData.Level < ConfigModel.BuildingConfigs[_buildingProperty.Id].Unlock[0])
            {
                return;
            }
            if (WharfState ==WharfState.Completed)
            {
                // If the ship order's CTime has passed, the ship returns after dalay seconds via
                // Game.Current.Delay. Otherwise it idles.
                if (GameDataManager.LoginServerTime >= _shipData.CTime)
                {
                    Game.Current.Delay(() =>
                    {
                        _shipController.ComeBack();
                    }, dalay);
                }
                else
                {
                    _shipController.PlayIdle();
                }
            }
        }

        private void GoToConstruction()
        {
            WharfState = WharfState.UnderConstruction;
            _data.State = WharfState.UnderConstruction;
            // Completion time is now plus the configured Time in seconds, for example now + 600 s,
            // and it is persisted to _data.CTime.
            _completeTime = GameDataManager.LoginServerTime.AddSeconds(ConfigModel.BuildingConfigs[_buildingProperty.Id].Time);
            _data.CTime = _completeTime;
            MatchState();
        }

        private void Update()
        {
            if (WharfState == WharfState.UnderConstruction)
            {
                if (_completeTime <= GameDataManager.LoginServerTime)
                {
                    WharfState = WharfState.CompleteConstructionConfirm;
                    _data.State = WharfState.CompleteConstructionConfirm;
                    MatchState();
                }
            }
        }

        private void LevelUp(int value, float delay)
        {
            // Reads the level from GameData and shows the tip only when it equals the unlock level
            // exactly and the tip isn't already shown.
            if (GameDataManager.GameData.Level == ConfigModel.BuildingConfigs[_buildingProperty.Id].Unlock[0]&&!UiTip.activeInHierarchy)
            {
                UiTip.SetActive(true);
            }
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so a disabled wharf receives no level events.
            GameDataManager.LevelChanged += LevelUp;
        }

        private void OnDisable()
        {
            GameDataManager.LevelChanged -= LevelUp;
        }
    }
}
