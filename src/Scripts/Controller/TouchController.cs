/*
 * Turns EasyTouch gestures on the farm scene into camera motion and object interaction. A tap
 * raycasts into the scene and, by the hit object's tag, records the target in SelectedBuilding,
 * SelectedAnimal and _currentSelected. The sweep methods then sow, harvest, feed or clear that
 * target against inventory, opening a purchase dialog when stock runs short. A long tap, or a tap
 * in edit mode, starts moving a building; later drags carry it and MoveBuildingEndCallback settles
 * the state afterwards. The camera orbits Focus at Distance, panning stays inside Rect, pinch
 * zooms with a springback to the limits, and Update runs kinetic scrolling and auto-focus each
 * frame.
 */
namespace Assets.Farm.Scripts.Controller
{
    using Assets.Farm.Scripts.Config;
    using Assets.Farm.Scripts.Data;
    using Assets.Farm.Scripts.Helper;
    using DG.Tweening;
    using JallaRio.Components;
    using JallaRio.Controllers;
    using JallaRio.Framework.Manager;
    using JallaRio.Interface;
    using JallaRio.Manager;
    using HedgehogTeam.EasyTouch;
    using Language;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UUNI.Utilities;

    /// <summary>
    /// Only one instance is expected, reachable through the static Init. Most handlers first check
    /// State, so the same gesture means different things in Sweep, Removal and the other modes.
    /// </summary>
    public class TouchController : MonoBehaviour
    {
        /// <summary>
        /// 卸载后调用改方法，防止EasyTouch报错
        /// </summary>
        private void OnDestroy()
        {
            // The EasyTouch events are static, so without this removal they would keep delegates
            // bound to this destroyed component and keep calling them.
            TouchDisable();
        }

        /// <summary>
        /// Assigned in Awake. Static helpers such as Fasten reach the live controller through it.
        /// </summary>
        public static TouchController Init;

        /// <summary>
        /// 是否锁定相机
        /// </summary>
        public static bool LockAngle = true;

        /// <summary>
        /// Current interaction mode. Sweep makes taps, drags and touch starts ignored, and Removal
        /// routes one-finger drags to the building being moved.
        /// </summary>
        public UIState State;

        /// <summary>
        /// Set up in Start and handed to StartMove by a long tap; edit-mode moves pass null
        /// instead.
        /// </summary>
        public ProgressBar MoveConfirmBar;

        /// <summary>
        /// Cleared by RemoveBarrier after a barrier is taken away.
        /// </summary>
        public static bool SweepValid;

        /// <summary>
        /// Finger distance in the current pinch event; its difference from _olddis drives the zoom.
        /// </summary>
        private float _newdis;

        private float _olddis;

        /// <summary>
        /// Counts pinch events since the last touch up or two-finger drag start. At zero, a pinch
        /// only records a baseline distance and does not zoom.
        /// </summary>
        private int _touchFrame;

        /// <summary>
        /// Reused by each long tap to gather every moveable building under the ray before one is
        /// chosen.
        /// </summary>
        private List<BuildingProperty> _hitMoveableBuildings = new List<BuildingProperty>();

        /// <summary>
        /// In visitor mode, taps on objects whose tag is outside this list are ignored.
        /// </summary>
        private readonly string[] _visitTag = new[] { "building", "ChristmasTree" };

        /// <summary>
        /// How far Focus overshot Rect in the last Move, on x and z; it is pushed back by this
        /// amount.
        /// </summary>
        private Vector3 _offset = Vector3.zero;

        [HideInInspector]
        public BuildingProperty SelectedBuilding;

        [HideInInspector]
        private BoxCollider _selectedBuildingCollider;

        [HideInInspector]
        public AnimalController SelectedAnimal;

        /// <summary>
        /// The single object currently showing a selection. Every new selection unselects the
        /// previous one first, and its TForm is the target AutoFocusCamera eases toward.
        /// </summary>
        private ISelectable _currentSelected;

        public CollectionUIAnimationController UiAnimationController;

        [HideInInspector]
        public float HorizontalDirection = -296;

        [HideInInspector]
        public float VerticalDirection = 40;

        [HideInInspector]
        public float Distance = 56;

        [HideInInspector]
        public float MaxDistance = 150;

        [HideInInspector]
        public float MinDistance = 30;

        [HideInInspector]
        public Vector3 Focus = new Vector3(506, 12, 542);

        /// <summary>
        /// The width and height of farm
        /// </summary>
        [HideInInspector]
        public Rect Rect = new Rect(240, 240, 490, 490);

        /// <summary>
        /// Time of the last storage-full message. It limits that message to one per half second
        /// while sweeping over many fields.
        /// </summary>
        private float _fatigueTime;

        /// <summary>
        /// While true, AutoFocusCamera eases Focus toward the current selection every frame, until
        /// close enough or a touch starts.
        /// </summary>
        private bool _focusCamera;

        /// <summary>
        /// Set true by a tap on a building or an animal, and cleared at the end of a sweep call.
        /// The purchase dialog for missing goods is therefore offered only on the first object of a
        /// sweep.
        /// </summary>
        private bool _firstSweep;

        /// <summary>
        /// Helper object whose local x is tweened from the zoom overshoot to 0;
        /// CameraSpringbackUpdate reads that x to animate Distance.
        /// </summary>
        private GameObject _cameraSpringbackGo;

        /// <summary>
        /// Central 80% by 75% of the screen. Dragging a building outside it scrolls the camera
        /// toward that edge.
        /// </summary>
        private Rect _screenCenterRect;

        private Vector2 _screenCenter;

        private bool _isSelectedFarmLand;

        /// <summary>
        /// Set by CloseStore. When true, placing a newly bought building reopens the store on the
        /// matching tab.
        /// </summary>
        private bool _reopenStore;

        /// <summary>
        /// Twist degrees summed since the last touch up; rotation only starts once the sum exceeds
        /// 15 degrees.
        /// </summary>
        private float _twistAngle;

        private bool _kineticScolling;

        /// <summary>
        /// Last pan displacement passed to Move. Touch up turns it into kinetic scrolling, and
        /// KineticScroll decays it.
        /// </summary>
        private Vector3 _moveSpeed;

        /// <summary>
        /// Blocks a second springback tween from starting while one is still running.
        /// </summary>
        private bool _doingCameraSpringback;

        /// <summary>
        /// Records which limit the running springback returns to, so CameraSpringbackUpdate knows
        /// whether to add to MinDistance or to MaxDistance.
        /// </summary>
        private bool _scaleToMin;

        /// <summary>
        /// Finger position at the last two-finger drag event; each event tilts the camera by the
        /// vertical difference from it.
        /// </summary>
        private Vector2 _drag2FingersPosi;

        private float time;

        private void Awake()
        {
            // Set in Awake rather than Start, so other components can use Init from their own
            // Start.
            Init = this;
        }

        private void Start()
        {
            ResetWorldCamera();
            // Screen centre and the central rect are computed once from the screen size at start.
            _screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            _screenCenterRect = new Rect(Screen.width * 0.1f, Screen.height * 0.125f, Screen.width * 0.8f, Screen.height * 0.75f);
            Sprite progressSprite = PrefabManager.AbInstantiate<Sprite>("Menu", "jiazai", "Icons/Menu/jiazai");

            // The bar uses the same sprite twice: a semi-transparent black background and a white
            // fill that grows from bottom to top.
            MoveConfirmBar.Setup(progressSprite, new Color(0, 0, 0, .533333337f), progressSprite, Color.white, ProgressBar.ProgressBarStyle.BottomToUp);
            // Parented under this object so it is destroyed along with the controller.
            _cameraSpringbackGo = new GameObject("[CameraSpringbackEffect]");
            _cameraSpringbackGo.transform.SetParent(transform);
            MoveCamera();
            // Gestures are subscribed only after the camera, bar and springback object exist,
            // because the handlers use all three.
            TouchEnable();
        }

        /// <summary>
        /// Restores the default orbit and bounds and stops any kinetic scroll. During the guide,
        /// MoveCamera may refuse, so the transform can stay where it was until movement is allowed.
        /// </summary>
        public void ResetWorldCamera()
        {
            HorizontalDirection = -296;
            VerticalDirection = 40;
            Distance = 56;
            MaxDistance = 150;
            MinDistance = 30;
            Focus = new Vector3(506, 12, 542);
            MoveCamera();
            _moveSpeed = Vector3.zero;
            _kineticScolling = false;
        }

        public void SweepEnd()
        {
            // Returning to Idle ends the Sweep state, which makes taps and drags active again.
            ChangeState(UIState.Idle);
        }

        /// <summary>
        /// Clean up the debris
        /// </summary>
        public void FellSweep(GameObject barrier, int id)
        {
            // Acts only on the barrier whose collider was stored by the last tap, so sweeping over
            // other barriers does nothing.
            if (barrier == _selectedBuildingCollider.gameObject)
            {
                SectorMenuController.Hide(true);
                Init.ChangeState(UIState.Idle);
                // Stock of the tool id decides the path. With at least one tool the barrier is
                // removed at once; otherwise a purchase dialog for one unit is opened, and removal
                // runs only if the purchase reports success.
                if (GameDataManager.GameData.GoodsStock[id] > 0)
                {
                    RemoveBarrier(id, barrier);
                }
                else
                {
                    BuySthSceneController.Activate(new Dictionary<int, int> {
                        {id, 1}
                    }, (s, needBuyResources, costDiamonds) =>
                    {
                        if (s)
                        {
                            RemoveBarrier(id, barrier);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Shared by both FellSweep paths. It consumes one tool, marks the barrier cleared in save
        /// data, awards experience and starts the removal.
        /// </summary>
        private void RemoveBarrier(int toolId, GameObject barrier)
        {
            var barrierController = barrier.GetComponent<BarrierController>();
            // A barrier already being removed is left alone, so a repeated sweep cannot spend a
            // second tool.
            if (barrierController.Removing)
            {
                return;
            }

            var isChanged = GameDataManager.ChangeInventory(toolId, -1);
            // When the inventory change reports failure, nothing is marked or removed.
            if (!isChanged)
            {
                return;
            }

            // Static barriers are tracked by Index in StaticBarrierList; true here records this
            // one as cleared.
            GameDataManager.GameData.StaticBarrierList[barrierController.Index] = true;

            var exp = ConfigModel.GoodsConfigs[toolId].Exp;
            // The length of the experience animation is passed to AddExp together with the amount.
            var duration = CollectionUIAnimationController.PlayAddExpAnimation(barrier.transform.position, exp, false);
            GameDataManager.AddExp(exp, duration);
            AnalyticsManager.CleanBarrierEvent(exp);

            if (barrierController.Selected)
            {
                // _currentSelected is cleared before the barrier goes, so a later tap does not
                // call UnSelect on the removed object.
                _currentSelected = null;
                barrierController.UnSelect();
            }

            barrierController.DoRemove();
            SweepValid = false;
        }

        /// <summary>
        /// Purchase callback used by Sweep for seeds. Only the first key of goodsAmount is used,
        /// and it is sown into SelectedBuilding as it is when the callback runs. On success it also
        /// deducts the seed and plays the goods and diamond animations, with the diamond one offset
        /// 30 pixels sideways.
        /// </summary>
        public void BuySeedCompleted(bool secc, Dictionary<int, int> goodsAmount, int costDiamonds)
        {
            if (secc)
            {
                var field = SelectedBuilding.GetComponent<FieldController>();
                var goodsid = new List<int>(goodsAmount.Keys);
                field.Sow(goodsid[0]);
                GameDataManager.ChangeInventory(goodsid[0], -1);
                CollectionUIAnimationController.PlayConsumeGoodsAnimation(SelectedBuilding.transform.position, goodsid[0], 1);
                CollectionUIAnimationController.PlayConsumeDiamondsAnimation(SelectedBuilding.transform.position, costDiamonds, new Vector2(30, 0));
            }
        }

        public bool IsSelectedFarmLand
        {
            get
            {
                return _isSelectedFarmLand;
            }

            set
            {
                _isSelectedFarmLand = value;
            }
        }

        /// <summary>
        /// Farms Touch processing 
        /// </summary>
        /// <param name="building">Farms object</param>
        /// <param name="id">Crop types</param>
        /// <param name="amount">The number of possession crops</param>
        /// <param name="type">The clicked button type</param>
        public void Sweep(Collider building, int id, int amount, ButtonType type, Action refresh = null)
        {
            if (type == ButtonType.Tools || building == _selectedBuildingCollider)
            {
                SectorMenuController.HideContent(false);
                if (GoodsDetailPanel.Init.IsShowing)
                {
                    GoodsDetailPanel.Init.Hide();
                }
                _isSelectedFarmLand = true;
            }

            if (!_isSelectedFarmLand)
            {
                return;
            }

            switch (type)
            {
                case ButtonType.Goods:
                    // amount is the caller's stock count. A field in state 0 is sown and one unit
                    // is deducted; fields in any other state are skipped.
                    if (amount > 0)
                    {
                        var fieldController = building.GetComponent<FieldController>();
                        if (fieldController.State == 0)
                        {
                            fieldController.Sow(id);
                            GameDataManager.ChangeInventory(id, -1);
                            CollectionUIAnimationController.PlayConsumeGoodsAnimation(building.transform.position, id, 1);
                            if (refresh != null)
                            {
                                refresh();
                            }

                            Debugger.Debug(building.name);
                        }
                    }
                    else
                    {
                        // With no stock, a purchase is offered only for the first field of the
                        // sweep. BuySeedCompleted then sows SelectedBuilding, not necessarily this
                        // field.
                        if (_firstSweep)
                        {
                            BuySthSceneController.Activate(new Dictionary<int, int> { [id] = 1 }, BuySeedCompleted);
                        }
                    }
                    break;
                case ButtonType.Tools:
                    // A field with no child objects is skipped for tools.
                    if (building.transform.childCount > 0)
                    {
                        var fieldController = building.GetComponent<FieldController>();
                        if (!fieldController)
                        {
                            return;
                        }

                        if (fieldController.State == 3)
                        {
                            // Capacity is checked against the first harvest amount before Harvest
                            // is called, so a crop that would not fit stays in the field.
                            var amountInstead = ConfigModel.GoodsConfigs[fieldController.CropId].HarvestAmount[0];
                            if (GameDataManager.GetAvailableCapacity(fieldController.CropId) >= amountInstead)
                            {
                                var cropId = fieldController.Harvest();
                                // The same amount checked for capacity is added to inventory and
                                // to CropCounter. The exp comes from the crop id that Harvest
                                // returns.
                                GameDataManager.ChangeInventory(cropId, amountInstead, false, true);
                                GameDataManager.GameData.CropCounter += amountInstead;
                                AchievementManager.Add(AchievementId.BeBetter, 1);
                                AchievementManager.Add(AchievementId.Harvest, 1);
                                var exp = ConfigModel.GoodsConfigs[cropId].Exp;
                                AnalyticsManager.ProduceEvent(cropId, amountInstead, exp);
                                var duration = CollectionUIAnimationController.PlayAddExpAnimation(building.transform.position, exp, true);
                                GameDataManager.AddExp(exp, duration);

                                CollectionUIAnimationController.PlayAddGoodsAnimation(building.transform.position, cropId, 2);
                            }
                            else
                            {
                                // With storage full, sweeping across many fields within half a
                                // second shows the message once. For example, fields hit at 0.0 s
                                // and 0.3 s give one box, and one at 0.6 s gives another.
                                if (Time.time - _fatigueTime > 0.5f)
                                {
                                    _fatigueTime = Time.time;
                                    // Chooses between the silo and barn texts from the Stock value
                                    // of the button's goods id; 31 selects the silo text.
                                    var isSilo = ConfigModel.GoodsConfigs[id].Stock == 31;
                                    MessageBox.Show(isSilo ?
                                        LanguageService.GetFromFile("UI", "SiloFull", "You need upgrade your silo.") :
                                        LanguageService.GetFromFile("UI", "BarnFull", "You need upgrade your barn."));
                                }
                            }
                        }
                    }
                    break;
            }

            // Reached by every call that gets past the _isSelectedFarmLand check, so only the
            // first field of a sweep can open a purchase.
            _firstSweep = false;
        }

        /// <summary>
        /// Farms Touch processing 
        /// </summary>
        /// <param name="animal">Livestocks that have been swept</param>
        /// <param name="id">Livestocks types</param>
        /// <param name="type">The clicked button type</param>
        public void AnimalPenSweep(GameObject animal, int id, ButtonType type)
        {
            SectorMenuController.HideContent(false);
            ChangeState(UIState.Sweep);
            if (State != UIState.Sweep)
            {
                return;
            }
            var animalController = animal.GetComponent<AnimalController>();
            // After the guide is over, only the animal's own fodder id is accepted; during the
            // guide any id goes through.
            if (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver && id != animalController.FodderID)
            {
                return;
            }

            switch (type)
            {
                case ButtonType.Goods:
                    // Feeding needs at least one unit in stock. Otherwise the first animal of the
                    // sweep offers a one-unit purchase, and the animal is fed only if the purchase
                    // succeeds.
                    if (GameDataManager.GameData.GoodsStock[id] > 0)
                    {
                        animalController.Feed(id);
                        CollectionUIAnimationController.PlayConsumeGoodsAnimation(animal.transform.position, id, 1);
                    }
                    else
                    {
                        if (_firstSweep)
                        {
                            Dictionary<int, int> toBuyCollect = new Dictionary<int, int>();
                            toBuyCollect[id] = 1;
                            BuySthSceneController.Activate(toBuyCollect, (s, needBuyResources, costDiamonds) =>
                            {
                                if (!s)
                                {
                                    return;
                                }
                                animalController.Feed(id);
                            });
                        }
                    }
                    break;
                case ButtonType.Tools:
                    // A tool sweep calls Harvest on the animal with no stock or state check here.
                    animalController.Harvest();
                    break;
            }

            _firstSweep = false;
        }

        /// <summary>
        /// Farms Touch processing 
        /// </summary>
        /// <param name="fruit">Fruits that have been swept</param>
        /// <param name="id">Fruits types</param>
        /// <param name="type">The clicked button type</param>
        public void FruitTreeSweep(GameObject fruit, int id, ButtonType type)
        {
            SectorMenuController.HideContent(false);
            ChangeState(UIState.Sweep);
            if (State != UIState.Sweep)
            {
                return;
            }
            Debugger.Debug("sweepfruit");
            // The fruit is a child of the tree, so its controller is looked up in the parents.
            var removable = fruit.GetComponentInParent<FruitTreeController>();

            // Id is set to the building config id in CreateNewBuilding. A fruit therefore passes
            // when its tree is of the same kind as SelectedBuilding.
            if (removable != null && removable.GetComponent<BuildingProperty>().Id == SelectedBuilding.Id)
            {
                if (type == ButtonType.Tools)
                {
                    if (removable.State == 4)
                    {
                        // Each fruit adds one unit, so one free capacity slot is enough. The fruit
                        // object is hidden before the inventory and experience updates.
                        if (GameDataManager.GetAvailableCapacity(removable.FruitId) >= 1)
                        {
                            fruit.transform.gameObject.SetActive(false);
                            var fruitId = removable.FruitId;
                            GameDataManager.ChangeInventory(fruitId, 1, false, true);
                            GameDataManager.GameData.FruitCounter++;
                            AnalyticsManager.ProduceEvent(removable.FruitId, 1, ConfigModel.GoodsConfigs[removable.FruitId].Exp);

                            var duration = CollectionUIAnimationController.PlayAddExpAnimation(fruit.transform.position, ConfigModel.GoodsConfigs[removable.FruitId].Exp, true);
                            
                            CollectionUIAnimationController.PlayAddGoodsAnimation(fruit.transform.position, removable.FruitId, 1);
                            GameDataManager.AddExp(ConfigModel.GoodsConfigs[removable.FruitId].Exp, duration);
                            removable.Havest();
                            AchievementManager.AddGoods(removable.FruitId, 1);

                            // Beyond the generic goods achievement, the goods Type picks which
                            // fruit or berry achievement is counted.
                            if (ConfigModel.GoodsConfigs[removable.FruitId].Type == TypeId.Fruit)
                            {
                                AchievementManager.Add(AchievementId.ILoveFruit, 1);
                            }
                            else if (ConfigModel.GoodsConfigs[removable.FruitId].Type == TypeId.Barry)
                            {
                                AchievementManager.Add(AchievementId.ILoveBerry, 1);
                            }
                        }
                        else
                        {
                            // Shown whenever storage is full, with no throttle, unlike the field
                            // sweep.
                            MessageBox.Show(LanguageService.GetFromFile("UI", "SiloFull", "You need upgrade your silo."));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove fruit tree
        /// </summary>
        /// <param name="building">Fruit tree</param>
        /// <param name="id">Weeders for fruit trees</param>
        public void ClearTreeSweep(GameObject building, int id)
        {
            // The tree must be selected, in state 5 and not already being removed; otherwise the
            // sweep does nothing.
            var removeable = building.GetComponentInParent<FruitTreeController>();
            if (removeable == null || removeable.TreeBuildingProperty.Selected == false)
            {
                return;
            }

            SectorMenuController.HideContent(false);
            ChangeState(UIState.Sweep);
            if (State != UIState.Sweep)
            {
                return;
            }

            if (removeable.State == 5 && removeable.Removing == false)
            {
                // Same flow as FellSweep. Spend one tool from stock and remove, or buy one unit
                // and then spend it; the tree data is removed only when the inventory change
                // succeeds.
                if (GameDataManager.GameData.GoodsStock[id] > 0)
                {
                    var isChanged = GameDataManager.ChangeInventory(id, -1);
                    if (isChanged)
                    {
                        removeable.RemoveThisTreeData();
                        var duration = CollectionUIAnimationController.PlayAddExpAnimation(building.transform.position, ConfigModel.GoodsConfigs[id].Exp, false);
                        GameDataManager.AddExp(ConfigModel.GoodsConfigs[id].Exp, duration);
                        AnalyticsManager.CleanBarrierEvent(ConfigModel.GoodsConfigs[id].Exp);
                    }
                }
                else
                {
                    BuySthSceneController.Activate(new Dictionary<int, int>
                    {
                        {id, 1}
                    }, (s, needBuyResources, costDiamonds) =>
                    {
                        if (s)
                        {
                            var isChanged = GameDataManager.ChangeInventory(id, -1);
                            if (isChanged)
                            {
                                removeable.RemoveThisTreeData();
                                var duration = CollectionUIAnimationController.PlayAddExpAnimation(building.transform.position, ConfigModel.GoodsConfigs[id].Exp, false);
                                GameDataManager.AddExp(ConfigModel.GoodsConfigs[id].Exp, duration);
                                AnalyticsManager.CleanBarrierEvent(ConfigModel.GoodsConfigs[id].Exp);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts mining on a mine that is idle and has no finished products waiting. Another
        /// GameObject, or a mine in any other state, is ignored.
        /// </summary>
        public void BombToMining(GameObject building, int id)
        {
            Debugger.Debug("采矿走");
            var mineController = building.GetComponent<MineController>();

            if (mineController == null)
            {
                return;
            }

            SectorMenuController.HideContent(false);

            if (mineController.State == MineState.Idle && mineController.ProductCompletedList.Count == 0)
            {
                // The deduction is attempted first, and its failure opens the one-unit purchase.
                // After a successful purchase, the deduction is tried again before mining starts.
                if (GameDataManager.ChangeInventory(id, -1))
                {
                    mineController.Mining(id);
                }
                else
                {
                    BuySthSceneController.Activate(new Dictionary<int, int>
                    {
                        {id, 1}
                    }, (s, needBuyResources, costDiamonds) =>
                    {
                        if (s)
                        {
                            if (GameDataManager.ChangeInventory(id, -1))
                            {
                                mineController.Mining(id);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Sets the need help tag.
        /// </summary>
        /// <param name="building">building gameobject.</param>
        public void SetNeedHelpTag(GameObject building)
        {
            // The tag is set once, and only on a selected tree in state 5 whose HavestTimes equals
            // 3.
            var removeable = building.GetComponentInParent<FruitTreeController>();
            if (removeable != null && removeable.TreeBuildingProperty.Selected && removeable.State == 5 && removeable.HavestTimes == 3 && removeable.NeedHelp == false)
            {
                removeable.SetTagState();
            }
        }

        /// <summary>
        /// Decorative buildings to recover from damage
        /// </summary>
        /// <param name="building">Decorative buildings</param>
        public void RecoverDecoration(GameObject building)
        {
            Debugger.Debug("Recover");
            var decorate = building.GetComponent<CommonDecorationController>();

            if (decorate != null)
            {
                // Only a selected decoration recovers, so sweeping over others does nothing.
                if(decorate.BuildingProperty.Selected)
                decorate.Recover();
            }
        }

        /// <summary>
        /// Places the camera on a sphere around Focus and aims it there. With the defaults (pitch
        /// 40, radius 56) the camera sits 56 × sin 40 ≈ 36 above Focus, at height 12 + 36 = 48, and
        /// 56 × cos 40 ≈ 43 away horizontally, in the direction set by the yaw.
        /// </summary>
        public void MoveCamera()
        {
            // While the guide is running, the camera only moves when GuideController allows it.
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver && !GuideController.CanMoveCanera())
            {
                return;
            }

            transform.position = (Quaternion.Euler(-VerticalDirection, HorizontalDirection, 0) * Vector3.forward).normalized * Distance + Focus;
            transform.LookAt(Focus);
        }

        private void TouchEnable()
        {
            // EasyTouch.On_DragStart is also subscribed here.
            EasyTouch.On_TouchUp += EasyTouch_On_TouchUp;
            EasyTouch.On_TouchStart += EasyTouch_On_TouchStart;
            EasyTouch.On_Drag2Fingers += EasyTouch_On_Drag2Fingers;
            EasyTouch.On_DragStart2Fingers += EasyTouch_On_DragStart2Fingers;
            EasyTouch.On_Drag += EasyTouch_On_Drag;
            EasyTouch.On_Pinch += EasyTouch_On_Pinch;
            EasyTouch.On_DragStart += EasyTouch_On_DragStart;
            EasyTouch.On_Twist += EasyTouch_On_Twist;
            EasyTouch.On_SimpleTap += EasyTouch_On_SimpleTap;
            EasyTouch.On_LongTapStart += EasyTouch_On_LongTapStart;
            // A hold counts as a long tap, and starts a building move, after 0.3 seconds.
            EasyTouch.SetLongTapTime(0.3f);
        }

        private void TouchDisable()
        {
            EasyTouch.On_TouchUp -= EasyTouch_On_TouchUp;
            EasyTouch.On_TouchStart -= EasyTouch_On_TouchStart;
            EasyTouch.On_Drag2Fingers -= EasyTouch_On_Drag2Fingers;
            EasyTouch.On_DragStart2Fingers -= EasyTouch_On_DragStart2Fingers;
            EasyTouch.On_Drag -= EasyTouch_On_Drag;
            EasyTouch.On_Pinch -= EasyTouch_On_Pinch;
            EasyTouch.On_Twist -= EasyTouch_On_Twist;
            EasyTouch.On_SimpleTap -= EasyTouch_On_SimpleTap;
            EasyTouch.On_LongTapStart -= EasyTouch_On_LongTapStart;
        }

        /// <summary>
        /// Long tap picks a moveable building under the finger and starts moving it with the
        /// confirm bar. It is ignored during a sweep or an ongoing move.
        /// </summary>
        private void EasyTouch_On_LongTapStart(Gesture gesture)
        {
            if (State == UIState.Sweep || State == UIState.Removal)
            {
                return;
            }

            var ray = Camera.main.ScreenPointToRay(gesture.position);
            // RaycastAll is used because several buildings can overlap along the ray within 300
            // units.
            var hits = Physics.RaycastAll(ray, 300f);

            if (hits == null)
            {
                return;
            }

            _hitMoveableBuildings.Clear();

            foreach (var hit in hits)
            {
                if (hit.transform.tag != "building")
                {
                    continue;
                }
                var _building = hit.transform.GetComponentInParent<BuildingProperty>();
                if (_building == null || _building.Moveable == false)
                {
                    return;
                }

                _building.HitDistance = hit.distance;
                _hitMoveableBuildings.Add(_building);
            }

            if (_hitMoveableBuildings.Count == 0)
            {
                return;
            }

            // The highest MovePriority wins, and ties go to the nearest hit. For example,
            // priorities 2 at distance 80 and 1 at distance 20 select the first; two buildings of
            // priority 1 at 30 and 20 select the one at 20.
            SelectedBuilding = _hitMoveableBuildings.OrderByDescending(bp => bp.MovePriority).ThenBy(bp => bp.HitDistance).First();
            if (_currentSelected != null)
            {
                _currentSelected.UnSelect();
            }

            _currentSelected = SelectedBuilding;
            _currentSelected.TForm = SelectedBuilding.transform;
            SectorMenuController.Hide(false);

            // The previous selection is unselected and the sector menu hidden first, so only the
            // building being moved shows as selected.
            SelectedBuilding.StartMove(MoveConfirmBar, MoveBuildingEndCallback);
        }

        /// <summary>
        /// Edit-mode tap. With the eraser on, a moveable building is cut; otherwise it starts
        /// moving with no confirm bar. Null or fixed buildings are ignored.
        /// </summary>
        private void EditTapBuilding(BuildingProperty building)
        {
            if (building != null)
            {
                if (building.Moveable)
                {
                    if (EditSceneController.Eraser)
                    {
                        building.Cut(true);
                    }
                    else
                    {
                        SelectedBuilding = building;
                        SelectedBuilding.StartMove(null, false, MoveBuildingEndCallback);
                    }
                }
            }
        }

        private void EasyTouch_On_SimpleTap(Gesture gesture)
        {
            // Taps are ignored during a sweep.
            if (State == UIState.Sweep)
            {
                return;
            }

            // During a move, a tap that hits the moved building, or hits a collider without
            // BuildingProperty on layer mask 1024, keeps the move going. Any other tap fixes the
            // building in place. In edit mode it then tries to start moving a building under the
            // tap on layer mask 2048.
            if (State == UIState.Removal)
            {
                var ray = Camera.main.ScreenPointToRay(gesture.position);
                RaycastHit nextHit;
                if (Physics.Raycast(ray, out nextHit, 300f, 1024))
                {
                    var building = nextHit.collider.GetComponent<BuildingProperty>();
                    if (building != null)
                    {
                        if (building == SelectedBuilding)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                if (SelectedBuilding != null)
                {
                    Fasten();
                    SelectedBuilding = null;
                    if (GameDataManager.GameMode == GameMode.Edit)
                    {
                        RaycastHit nextHit2;

                        if (Physics.Raycast(ray, out nextHit2, 300f, 2048))
                        {
                            BuildingProperty building = nextHit2.collider.GetComponent<BuildingProperty>();
                            if (building != null && building.Moveable)
                            {
                                SelectedBuilding = building;
                                SelectedBuilding.StartMove(null, false, MoveBuildingEndCallback);
                                return;
                            }
                        }
                    }
                }
            }

            // General tap handling, also reached after a move ended above. The first hit within
            // 300 units decides the action by its tag.
            var ray1 = Camera.main.ScreenPointToRay(gesture.position);
            RaycastHit hit;

            if (Physics.Raycast(ray1, out hit, 300f))
            {
                var go = hit.collider.gameObject;
                GuideController.TouchTarget = go;
                // While the guide is running, GuideController can veto the tap after learning
                // which object was touched.
                if (!GuideController.IsResponseOnClickEvent())
                {
                    return;
                }
                if (GameDataManager.VisitorMode && !_visitTag.Contains(go.tag))
                {
                    return;
                }
                switch (go.tag)
                {
                    case "building":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            var building = go.transform.GetComponentInParent<BuildingProperty>();
                            EditTapBuilding(building);
                        }
                        else
                        {
                            // Prepares the next sweep to offer a purchase once.
                            _firstSweep = true;

                            // The tapped collider may sit on a child, so BuildingProperty is
                            // looked up in the parents. The collider itself is kept for the sweep
                            // comparison.
                            SelectedBuilding = go.transform.GetComponentInParent<BuildingProperty>();
                            _selectedBuildingCollider = go.GetComponent<BoxCollider>();
                            if (SelectedBuilding == null)
                            {
                                throw new Exception(string.Format("The selected building {0} doesn't have BuildingProperty, may be something wrong.", go.name));
                            }
                            var removeable = SelectedBuilding.GetComponent<FruitTreeController>();
                            // A fruit tree being removed cannot be selected.
                            if (removeable != null && removeable.Removing)
                            {
                                return;
                            }

                            if (SelectedAnimal != null)
                            {
                                SelectedAnimal.UnSelect();
                                SelectedAnimal = null;
                            }
                            if (_currentSelected != null)
                            {
                                _currentSelected.UnSelect();
                            }

                            _currentSelected = SelectedBuilding;
                            _currentSelected.TForm = SelectedBuilding.transform;

                            _currentSelected.Select();
                        }
                        break;
                    // The pen is selected on behalf of the animal. SelectedAnimal keeps the animal
                    // for feeding, but its own highlight is turned off at the end, so only the pen
                    // shows as selected.
                    case "animal":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            AnimalController animalController = go.GetComponent<AnimalController>();
                            EditTapBuilding(animalController.PenBuildingProperty);

                        }
                        else
                        {
                            _firstSweep = true;
                            AnimalController animalController = go.GetComponent<AnimalController>();
                            animalController.Select();
                            if (SelectedAnimal != null)
                            {
                                SelectedAnimal.UnSelect();
                            }
                            SelectedAnimal = animalController;

                            SelectedBuilding = animalController.PenBuildingProperty;
                            // The pen's collider is stored, so later sweep checks compare against
                            // the pen.
                            _selectedBuildingCollider = animalController.PenBuildingProperty.GetComponent<BoxCollider>();
                            if (SelectedBuilding == null)
                            {
                                throw new Exception(string.Format("The selected building {0} doesn't have BuildingProperty, may be something wrong.", go.transform.root.name));
                            }

                            if (_currentSelected != null)
                            {
                                _currentSelected.UnSelect();
                            }

                            _currentSelected = SelectedBuilding;
                            _currentSelected.TForm = SelectedBuilding.transform;

                            _currentSelected.Select();

                            SelectedAnimal.UnSelect();
                        }
                        break;
                    case "barrier":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            return;
                        }
                        // Barriers become _currentSelected and their collider is stored, so
                        // FellSweep can match the swept barrier. They are ignored in edit mode and
                        // while already being removed.
                        var barrierController = go.GetComponent<BarrierController>();
                        if (barrierController.Removing)
                        {
                            return;
                        }

                        if (_currentSelected != null)
                        {
                            _currentSelected.UnSelect();
                        }

                        _currentSelected = barrierController;
                        _currentSelected.TForm = barrierController.transform;
                        _currentSelected.Select();
                        _selectedBuildingCollider = go.GetComponent<BoxCollider>();
                        break;
                    case "block":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            return;
                        }
                        // Stored as _currentSelected so Reclaim can later cast it back to
                        // BlockController.
                        var blockController = go.GetComponent<BlockController>();
                        if (_currentSelected != null)
                        {
                            _currentSelected.UnSelect();
                        }

                        _currentSelected = blockController;
                        _currentSelected.TForm = blockController.transform;
                        _currentSelected.Select();
                        _selectedBuildingCollider = go.GetComponent<BoxCollider>();
                        break;
                    case "water":
                        // Water clears only the state and plays a particle at the hit point; the
                        // current selection is kept.
                        ChangeState(UIState.Idle);
                        TerrainManager.Init.PlayParticle(1, hit.point);
                        break;
                    case "FireBalloon":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            return;
                        }
                        if (_currentSelected != null)
                        {
                            _currentSelected.UnSelect();
                        }
                        // The balloon is a singleton, so its Instance is selected rather than a
                        // component from the hit object.
                        _currentSelected = FireBalloonController.Instance;
                        _currentSelected.TForm = FireBalloonController.Instance.transform;
                        _currentSelected.Select();
                        _selectedBuildingCollider = go.GetComponent<BoxCollider>();
                        break;
                    case "fruit":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            var building = go.transform.GetComponentInParent<BuildingProperty>();
                            EditTapBuilding(building);
                        }
                        else
                        {
                            // A fruit selects the tree that owns it, using the tree's own
                            // BoxCollider rather than the fruit's.
                            SelectedBuilding = go.transform.GetComponentInParent<BuildingProperty>();
                            if (SelectedBuilding == null)
                            {
                                throw new Exception(string.Format("The selected building {0} doesn't have BuildingProperty, may be something wrong.", go.name));
                            }

                            _selectedBuildingCollider = SelectedBuilding.GetComponent<BoxCollider>();
                            if (SelectedAnimal != null)
                            {
                                SelectedAnimal.UnSelect();
                                SelectedAnimal = null;
                            }

                            if (_currentSelected != null)
                            {
                                _currentSelected.UnSelect();
                            }

                            _currentSelected = SelectedBuilding;
                            _currentSelected.TForm = SelectedBuilding.transform;

                            _currentSelected.Select();
                        }
                        break;
                    case "MapTreasureBox":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            return;
                        }

                        // Chests collect immediately on tap and do not change the selection.
                        var treasureChest = go.GetComponent<MapTreasureChestController>();
                        if (treasureChest != null)
                        {
                            treasureChest.Collect();
                        }
                        break;
                    case "ChristmasTree":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            return;
                        }
                        Debugger.Debug("点圣诞树");
                        // Reads BuildingProperty from the hit object itself, not its parents. It
                        // replaces _currentSelected without unselecting the previous object.
                        SelectedBuilding = go.GetComponent<BuildingProperty>();
                        _selectedBuildingCollider = SelectedBuilding.GetComponent<BoxCollider>();
                        _currentSelected = SelectedBuilding;
                        _currentSelected.TForm = SelectedBuilding.transform;

                        _currentSelected.Select();
                        break;
                    case "Ship":
                        if (GameDataManager.GameMode == GameMode.Edit)
                        {
                            return;
                        }
                        // Ships handle their own selection, and _currentSelected is left
                        // unchanged.
                        var ship = go.GetComponent<ShipController>();
                        if (ship != null)
                        {
                            Debugger.Debug("点船  " + ship.WharfIndex);
                            ship.Selected();
                        }
                        break;
                    default:
                        // Any other tag clears the whole selection. A hit on layer 8 is also
                        // passed to TerrainManager as a click point.
                        ChangeState(UIState.Idle);
                        if (_currentSelected != null)
                        {
                            _currentSelected.UnSelect();
                            _currentSelected = null;
                            SelectedBuilding = null;
                            SelectedAnimal = null;
                        }
                        if (go.layer == 8)
                        {
                            TerrainManager.Init.Click(hit.point);
                        }
                        break;
                }
            }
            else
            {
                // A tap on empty space only returns to Idle.
                ChangeState(UIState.Idle);
            }
        }

        /// <summary>
        /// Unlocks the selected block. It frees the block's tiles and turns each child under
        /// BarrierList into a saved dynamic barrier with a new guid and a fresh instance under
        /// BarrierParent. It then destroys the block, counts the achievement and saves. Anything
        /// other than a block as the current selection makes it return.
        /// </summary>
        public void Reclaim()
        {
            var blockController = _currentSelected as BlockController;
            if (blockController == null)
            {
                return;
            }
            RemoveBlockFromTiles(blockController);

            //先把障碍物从block身上移出来，在删除block
            var barrierTransform = blockController.transform.FindChild("BarrierList");
            if (barrierTransform != null)
            {
                for (int i = 0; i < barrierTransform.childCount; i++)
                {
                    var prefabName = barrierTransform.GetChild(i).name;
                    var guid = GuidHelper.New;
                    var position = TileHelper.PositionToTile(barrierTransform.GetChild(i).position);
                    // The integer Random.Range excludes its upper bound, so barriers get a
                    // whole-degree yaw from 0 to 359.
                    var angle = new Vector3(0, UnityEngine.Random.Range(0, 360), 0);
                    var barrierY = barrierTransform.GetChild(i).position.y;

                    // barrier parent
                    var barrierParent = GameObject.Find("BarrierParent");
                    if (barrierParent == null)
                    {
                        throw new Exception("Need create BarrierParent in PlaySceneController first");
                    }

                    if (GameDataManager.GameData.DynamicBarrierList == null)
                    {
                        GameDataManager.GameData.DynamicBarrierList = new Dictionary<string, BarrierData>();
                    }

                    // The barrier is written to save data before it is instantiated, so the record
                    // remains even when the instantiate below fails and only logs a warning.
                    GameDataManager.GameData.DynamicBarrierList[guid] = new BarrierData
                    {
                        PrefabName = prefabName,
                        Angle = angle,
                        Scale = Vector3.one,
                        TilePosition = position,
                        Y = barrierY
                    };
                
                    try
                    {
                        var barrierGo = PrefabManager.AbInstantiate<GameObject>("Barrier", prefabName, "Barrier/" + prefabName);

                        var barrierController = barrierGo.GetComponent<BarrierController>();
                        barrierController.transform.SetParent(barrierParent.transform, false);
                        barrierController.name = prefabName;
                        // Barrier footprints are square: the config's Size.x is used for both
                        // sides when placing the instance.
                        barrierController.TileSize = ConfigModel.BarrierConfigs[prefabName].Size.x;
                        barrierController.FellGoodsID = ConfigModel.BarrierConfigs[prefabName].ToolID;
                        barrierController.transform.position = TileHelper.TileToPosition(position, new Point(barrierController.TileSize, barrierController.TileSize), false, barrierY);
                        barrierController.transform.localEulerAngles = angle;
                        barrierController.Gid = guid;
                        barrierController.TilePosition = position;
                    }
                    catch
                    {
                        Debugger.Warn("障碍物添加失败：{0}", prefabName);
                    }
                }
            }
            // Cleared before Destroy, so no later tap calls UnSelect on the destroyed block.
            _currentSelected = null;
            Destroy(blockController.gameObject);
            AchievementManager.Add(AchievementId.Manor, 1);
            // Saves right away, so the unlocked block and the new barriers are stored together.
            GameDataManager.SaveData(false, null, false, true);
        }

        /// <summary>
        /// Only PopupBuildingMenu has a side effect here: it turns on auto-focus toward the current
        /// selection.
        /// </summary>
        public void ChangeState(UIState state)
        {
            Debugger.Debug("Change State:{0}=>{1}", State, state);
            State = state;
            switch (state)
            {
                case UIState.PopupBuildingMenu:
                    Debugger.Debug("AutoFocus camera from ChangeState {0}=>{1}", State, state);
                    _focusCamera = true;
                    break;
            }
        }

        /// <summary>
        /// A new touch cancels everything transient. It stops kinetic scroll and auto-focus, hides
        /// the detail panel and sector menu, and clears the selection. During a move the building
        /// stays selected. During a sweep nothing happens at all.
        /// </summary>
        private void EasyTouch_On_TouchStart(Gesture gesture)
        {
            if (State == UIState.Sweep)
            {
                return;
            }

            if (State == UIState.Removal)
            {
            }
            else
            {
                _kineticScolling = false;
                _moveSpeed = Vector3.zero;
                _focusCamera = false;

                if (GoodsDetailPanel.Init.IsShowing)
                {
                    GoodsDetailPanel.Init.Hide();
                }

                SectorMenuController.Hide(false);

                if (_currentSelected != null)
                {
                    _currentSelected.UnSelect();
                    _currentSelected = null;
                    SelectedBuilding = null;
                    SelectedAnimal = null;
                }
            }

            // The store, the edit panel trigger and the friends list are still handled during a
            // move.
            if (StoreController.IsExpand)
            {
                ChangeState(UIState.Idle);
                CloseStore();
            }

            if (GameDataManager.GameMode == GameMode.Edit)
            {
                EditSceneController.PanelTrigger(true);
            }
            if (FriendsUiController.IsExpand)
            {
                FriendsUiController.Toggle();
            }
        }

        /// <summary>
        /// Edit the site block, the use of the tiles
        /// </summary>
        public void AddBlockToTiles(BlockController bc)
        {
            int sizeX = bc.TileSize.x;
            int sizeY = bc.TileSize.y;
            if (sizeX != sizeY)
            {
                // A non-square footprint is swapped when rotated 90 or 270 degrees; the remainder
                // is compared with 90 so float drift near 0 or 180 (such as 179.9) does not swap.
                if (Mathf.Abs(bc.transform.eulerAngles.y % 180 - 90) < 45)
                {
                    sizeX = bc.TileSize.y;
                    sizeY = bc.TileSize.x;
                }
            }
            for (int i = 0; i < sizeY; i++)
            {
                for (int k = 0; k < sizeX; k++)
                {
                    try
                    {
                        if (GameDataManager.Mapdata[(int)bc.TilePosi.y + i, (int)bc.TilePosi.x + k] == -1)
                        {
                            GameDataManager.Mapdata[(int)bc.TilePosi.y + i, (int)bc.TilePosi.x + k] = -5000 - bc.Index;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.Error((string.Format("记录区块占用格子异常，bc.TilePosi = {0}, bc.TileSize = {1}, 异常：{{0}}", bc.TilePosi, bc.TileSize)), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Edit the site block, removed block from tiles
        /// </summary>
        public void RemoveBlockFromTiles(BlockController bc)
        {
            Debugger.Debug("Block {0} was unlocked", bc.Index);
            GameDataManager.GameData.NewBlockList[bc.Index] = true;

            int sizeX = bc.TileSize.x;
            int sizeY = bc.TileSize.y;
            if (sizeX != sizeY)
            {
                // Same swap test as AddBlockToTiles. A yaw of 270 gives 270 % 180 = 90, a
                // difference of 0, so the sides swap; a yaw of 180 gives 0, a difference of 90, so
                // they do not.
                if (Mathf.Abs(bc.transform.eulerAngles.y % 180 - 90) < 45)
                {
                    sizeX = bc.TileSize.y;
                    sizeY = bc.TileSize.x;
                }
            }
            for (int i = 0; i < sizeY; i++)
            {
                for (int k = 0; k < sizeX; k++)
                {
                    try
                    {
                        if (GameDataManager.Mapdata[(int)bc.TilePosi.y + i, (int)bc.TilePosi.x + k] == -5000 - bc.Index)
                        {
                            GameDataManager.Mapdata[(int)bc.TilePosi.y + i, (int)bc.TilePosi.x + k] = -1;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.Error(string.Format("删除区块占用格子异常，bc.TilePosi = {0}, bc.TileSize = {1}, 异常：{{0}}", bc.TilePosi, bc.TileSize), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Edit the site barriers, the use of the tiles
        /// </summary>
        public void AddBarrierToTiles(BarrierController bc)
        {
            for (int i = 0; i < bc.TileSize; i++)
            {
                for (int k = 0; k < bc.TileSize; k++)
                {
                    try
                    {
                        if (GameDataManager.Mapdata[(int)bc.TilePosition.y + i, (int)bc.TilePosition.x + k] == -1)
                        {
                            GameDataManager.Mapdata[(int)bc.TilePosition.y + i, (int)bc.TilePosition.x + k] = -100 - bc.Index;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.Error((string.Format("记录障碍物占用格子异常，bc.TilePosi = {0}, bc.TileSize = {1}, 异常：{{0}}", bc.TilePosition, bc.TileSize)), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Edit the site barriers, removed barriers from a tiles
        /// </summary>
        public void RemoveBarrierFromTiles(BarrierController bc)
        {
            for (int i = 0; i < bc.TileSize; i++)
            {
                for (int k = 0; k < bc.TileSize; k++)
                {
                    try
                    {
                        if (GameDataManager.Mapdata[(int)bc.TilePosition.y + i, (int)bc.TilePosition.x + k] == -100 - bc.Index)
                        {
                            GameDataManager.Mapdata[(int)bc.TilePosition.y + i, (int)bc.TilePosition.x + k] = -1;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger.Error(string.Format("删除障碍物占用格子异常，bc.TilePosi = {0}, bc.TileSize = {1}, 异常：{{0}}", bc.TilePosition, bc.TileSize), ex);
                    }
                }
            }
        }

        /// <summary>
        /// reopen is remembered until MoveBuildingEndCallback or UnReopenStore reads or clears it,
        /// so placing a building bought from the store can bring the store back.
        /// </summary>
        public void CloseStore(bool reopen = false)
        {
            _reopenStore = reopen;
            Debugger.Debug("_reopenStore ==== {0}", _reopenStore);
            StoreController.Hide();
        }

        public void UnReopenStore()
        {
            _reopenStore = false;
        }

        public void OpenStore(int index = -1, int childIndex = -1)
        {
            // State is set before the store shows, so a drag in this state returns to Idle.
            ChangeState(UIState.OpenStore);
            StoreController.Show(index, childIndex);
        }

        /// <summary>
        /// Spawns a newly bought building at the current Focus tile, makes it the selection and
        /// starts a move at initPosition. When the config names no asset bundle, the path is built
        /// from the unlock level: Unlock[0] of 20 or less uses level1, above 20 uses level20. For
        /// example, building 12 unlocking at level 15 loads level1/BuildingPrefabs/building_12.
        /// </summary>
        public void CreateNewBuilding(int id, Vector2 initPosition)
        {
            _focusCamera = false;
            var building = PrefabManager.AbInstantiate<GameObject>(string.IsNullOrEmpty(ConfigModel.BuildingConfigs[id].AssetBundle) ?
                string.Format("level{0}/BuildingPrefabs/building_{1}", ConfigModel.BuildingConfigs[id].Unlock[0] <= 20 ? 1 : 20, id)
                : ConfigModel.BuildingConfigs[id].AssetBundle, "building_" + id, "BuildingPrefabs/building_" + id);

            var buildingProperty = building.GetComponent<BuildingProperty>();
            buildingProperty.transform.SetParent(GameObject.Find("BuildingParent").transform, false);
            if (_currentSelected != null)
            {
                _currentSelected.UnSelect();
            }

            _selectedBuildingCollider = buildingProperty.GetComponent<BoxCollider>();
            SelectedBuilding = buildingProperty;
            _currentSelected = buildingProperty;
            _currentSelected.TForm = buildingProperty.transform;

            string bgid = GuidHelper.New;
            var buildingConfigCache = ConfigModel.BuildingConfigs[id];
            // The name packs the new guid, the config id and, if present, the tool id between
            // separators, for example building_{guid}|ID_5|.
            buildingProperty.name = buildingConfigCache.Tool != 0 ?
                string.Format("building_{0}|ID_{1}|Tool_{2}|", bgid, buildingConfigCache.Id, buildingConfigCache.Tool) :
                string.Format("building_{0}|ID_{1}|", bgid, buildingConfigCache.Id);
            buildingProperty.Id = id;
            buildingProperty.BGid = bgid;
            buildingProperty.TilePosition = TileHelper.PositionToTile(Focus);
            buildingProperty.Init();

            // Fences must be registered with BuildingManager and given fresh data before
            // connecting, so that neighbouring fences can refresh their links.
            if (buildingConfigCache.MenuStyle == MenuStyle.Decoration)
            {
                var fence = building.GetComponent<FenceController>();
                if (fence != null)
                {
                    BuildingManager.AddBuilding(bgid, buildingProperty);
                    var fenceData = FenceData.New(bgid);
                    GameDataManager.GameData.Fences.Add(fenceData);
                    fence.Initialize(fenceData);
                    fence.SetFenceParts();
                    fence.ShowModelParts();
                    fence.RefreshConnectedFenceData();
                }
            }

            buildingProperty.StartMove(initPosition, MoveBuildingEndCallback);
        }

        /// <summary>
        /// Rotation starts only after 15 degrees of accumulated twist, to ignore small wobble. With
        /// events of 6° each, the first three only add up to 18°, and from the fourth event on each
        /// twist turns the yaw directly.
        /// </summary>
        private void EasyTouch_On_Twist(Gesture gesture)
        {
            if (LockAngle)
            {
                return;
            }

            ChangeState(UIState.Idle);
            if (Mathf.Abs(_twistAngle) > 15f)
            {
                HorizontalDirection += gesture.twistAngle;

                MoveCamera();
            }
            else
            {
                _twistAngle += gesture.twistAngle;
            }
        }

        /// <summary>
        /// Returns the terrain's slope at the point, in degrees from straight up. Dividing by the
        /// terrain size turns world x and z into the 0 to 1 coordinates GetInterpolatedNormal
        /// expects, which matches when the terrain starts at the world origin.
        /// </summary>
        public float GetNormal(Vector3 point)
        {

            return Vector3.Angle(Vector3.up,
                Terrain.activeTerrain.terrainData.GetInterpolatedNormal(
                       point.x / Terrain.activeTerrain.terrainData.size.x,
                       point.z / Terrain.activeTerrain.terrainData.size.z));
        }

        /// <summary>
        /// When a drag starts during a move, far from the building, the building is fixed where it
        /// is and deselected, so the drag pans the camera. Far means 10% of the screen width or
        /// more from its screen position (108 pixels on a 1080-wide screen) and not on the
        /// building.
        /// </summary>
        private void EasyTouch_On_DragStart(Gesture gesture)
        {
            if (State == UIState.Removal)
            {
                if (SelectedBuilding == null)
                {
                    ChangeState(UIState.Idle);
                }
                else
                {
                    if (Vector2.Distance(gesture.startPosition, Camera.main.WorldToScreenPoint(SelectedBuilding.transform.position).IgnoreZAxis()) < Screen.width * 0.1f)
                    {
                        return;
                    }
                    var ray = Camera.main.ScreenPointToRay(gesture.startPosition);
                    RaycastHit nextHit;
                    if (Physics.Raycast(ray, out nextHit, 300f, 1024))
                    {
                        var building = nextHit.collider.GetComponent<BuildingProperty>();
                        if (building != null && building == SelectedBuilding)
                        {
                            return;
                        }
                    }

                    SelectedBuilding.FastenBuildingToMap();
                    SelectedBuilding = null;
                }
            }
        }

        private void EasyTouch_On_Drag(Gesture gesture)
        {
            if (State == UIState.Sweep)
            {
                return;
            }

            // Dragging closes the building menu or store state, so the following taps act
            // normally.
            if (State == UIState.PopupBuildingMenu || State == UIState.OpenStore)
            {
                ChangeState(UIState.Idle);
            }

            // Only one-finger drags are handled here. They move the selected building during a
            // move and pan the camera otherwise.
            if (gesture.touchCount == 1)
            {
                if (State == UIState.Removal && SelectedBuilding)
                {
                    MoveBuilding(gesture.position);
                }
                else
                {
                    DragCamera(gesture.deltaPosition);
                }
            }
        }

        /// <summary>
        /// Pans the camera so the scene follows the finger. The ground direction toward Focus is
        /// rotated by the angle between the finger delta and screen up; Cross(...).z equals
        /// delta.x, so its sign picks the side. Length is Distance × pixels ÷ (0.72 × screen
        /// width), so on a 1000-pixel screen at Distance 56 a 72-pixel drag moves 5.6 units.
        /// </summary>
        private void DragCamera(Vector2 deltaPosition)
        {
            Vector3 move;
            if (Vector3.Cross(deltaPosition, Vector2.up).z < 0)
            {
                move = Quaternion.AngleAxis(-Vector2.Angle(deltaPosition, Vector2.up), Vector3.up) * (Focus.IgnoreYAxis() - Camera.main.transform.position.IgnoreYAxis()).AddYAxis(0);
            }
            else
            {
                move = Quaternion.AngleAxis(Vector2.Angle(deltaPosition, Vector2.up), Vector3.up) * (Focus.IgnoreYAxis() - Camera.main.transform.position.IgnoreYAxis()).AddYAxis(0);
            }

            Move(move.normalized * Distance * deltaPosition.magnitude / (Screen.width * 0.72f));
        }

        /// <summary>
        /// Moves the building under the finger. When the finger leaves the central rect, it also
        /// scrolls the camera at 45 units per second, toward the finger's offset from the screen
        /// centre, turned by 90 minus VerticalDirection about the vertical axis.
        /// </summary>
        public void MoveBuilding(Vector2 position)
        {
            if (SelectedBuilding != null)
            {
                if (!_screenCenterRect.Contains(position))
                {
                    Move(Quaternion.AngleAxis(90 - VerticalDirection, Vector3.up) * (position - _screenCenter).normalized.AddYAxis(0) * 45 * Time.deltaTime);
                }
                SelectedBuilding.MoveTo(position);
            }
        }

        public void MoveBuildingEnd()
        {
            if (SelectedBuilding != null)
            {
                SelectedBuilding.EndMove();
                // _moveSpeed is cleared so releasing a building does not start kinetic scrolling
                // from the edge scroll.
                _moveSpeed = Vector3.zero;
            }
        }

        /// <summary>
        /// Runs when a move finishes. A newly placed building gets its construction progress bar if
        /// it has a build time, opens the building menu with auto-focus and, if requested, reopens
        /// the store. Every other outcome returns to Idle.
        /// </summary>
        private void MoveBuildingEndCallback(bool moveSuccess)
        {
            var cfg = ConfigModel.BuildingConfigs[SelectedBuilding.Id];
            if (moveSuccess)
            {
                if (SelectedBuilding.IsNewBuilding)
                {
                    if (cfg.Time > 0)
                    {
                        //this is firstBuild
                        SectorMenuController.ShowProgressBar(cfg.Time, 0, SelectedBuilding.Id, 0, SpeedUpType.BuildingInShop, false, true);
                    }
                    ChangeState(UIState.PopupBuildingMenu);

                    Debugger.Debug("AutoFocus camera from MoveBuildingEndCallback {0}", SelectedBuilding.IsNewBuilding);
                    _focusCamera = SelectedBuilding.IsNewBuilding;
                    // Reopens the store on the tab matching the building. Animal pens select their
                    // livestock, and fruit trees use their id minus the id of the first fruit-tree
                    // config the dictionary lists; for example 302 - 300 gives entry 2.
                    if (_reopenStore)
                    {
                        switch (cfg.MenuStyle)
                        {
                            case MenuStyle.Animal:
                                var livestockConfig = ConfigModel.LivestockConfigs.FirstOrDefault(a => a.Value.Building == cfg.Id);
                                OpenStore(1, livestockConfig.Value.Id);
                                break;
                            case MenuStyle.Factory:
                                OpenStore(2);
                                break;
                            case MenuStyle.FruitTree:
                                var config = ConfigModel.BuildingConfigs.FirstOrDefault(a => a.Value.MenuStyle == MenuStyle.FruitTree);
                                if (config.Value != null)
                                {
                                    OpenStore(3, cfg.Id - config.Value.Id);
                                }
                                break;
                            case MenuStyle.Decoration:
                                OpenStore(4);
                                break;
                            default:
                                OpenStore(-1, -1);
                                break;
                        }
                    }
                }
                else
                {
                    ChangeState(UIState.Idle);
                }
            }
            else
            {
                ChangeState(UIState.Idle);
            }
        }

        /// <summary>
        /// Pans by subtracting move from both camera and Focus, on the ground plane only, then
        /// pushes both back by any overshoot past Rect. With Rect.x 240 and width 490, Focus.x of
        /// 235 gives an offset of -5 and returns to 240, and 735 returns to 730.
        /// </summary>
        private void Move(Vector3 move)
        {
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver && !GuideController.CanMoveCanera())
            {
                return;
            }

            move.y = 0;
            // Recorded before clamping, so kinetic scroll keeps the last requested speed even
            // against the edge.
            _moveSpeed = move;
            transform.position -= move;
            Focus -= move;

            _offset = Vector3.zero;

            if (Focus.x <= Rect.x)
            {
                _offset.x = Focus.x - Rect.x;
            }
            else if (Focus.x >= Rect.x + Rect.width)
            {
                _offset.x = Focus.x - Rect.x - Rect.width;
            }

            if (Focus.z <= Rect.y)
            {
                _offset.z = Focus.z - Rect.y;
            }
            else if (Focus.z >= Rect.y + Rect.height)
            {
                _offset.z = Focus.z - Rect.y - Rect.height;
            }

            if (_offset != Vector3.zero)
            {
                transform.position -= _offset;
                Focus -= _offset;
            }
        }

        /// <summary>
        /// Ends the gesture. It resets the twist and pinch counters, starts kinetic scrolling if
        /// the last pan moved, releases a building being dragged and springs the zoom back into
        /// range.
        /// </summary>
        private void EasyTouch_On_TouchUp(Gesture gesture)
        {
            _twistAngle = 0;
            _touchFrame = 0;
            if (_moveSpeed != Vector3.zero)
            {
                _kineticScolling = true;
            }
            MoveBuildingEnd();
            CameraSpringback();
        }

        /// <summary>
        /// Pinch cancels a building move by putting the building back, then zooms. Spreading the
        /// fingers 50 pixels lowers Distance by 5. The clamp allows overshoot to 14 to 182 with the
        /// default limits, which CameraSpringback corrects on release.
        /// </summary>
        private void EasyTouch_On_Pinch(Gesture gesture)
        {
            if (GoodsDetailPanel.Init.IsShowing)
            {
                GoodsDetailPanel.Init.Hide();
            }

            if (SelectedBuilding != null && SelectedBuilding.Moving)
            {
                Debug.Log("ResetBuilding");
                SelectedBuilding.ResetBuilding();
                SelectedBuilding = null;
                ChangeState(UIState.Idle);
                SectorMenuController.Hide(false);
            }

            _newdis = gesture.twoFingerDistance;
            // The first pinch event after a reset has no previous distance, so it only stores one.
            if (_touchFrame != 0)
            {
                Distance -= (_newdis - _olddis) * 0.1f;

                Distance = Mathf.Clamp(Distance, MinDistance - 16, MaxDistance + 32);

                MoveCamera();
            }
            _olddis = _newdis;

            _touchFrame++;

            _kineticScolling = false;
            _moveSpeed = Vector3.zero;
        }

        /// <summary>
        /// Starts a 0.3-second tween only when Distance is outside the limits and no tween is
        /// running. For Distance 170 with a maximum of 150, the helper starts at x = 20 and moves
        /// to 0, so Distance eases from 170 to 150.
        /// </summary>
        private void CameraSpringback()
        {
            if ((Distance.GreaterThanOrEquals(MinDistance) && Distance.LessThanOrEquals(MaxDistance)) || _doingCameraSpringback)
            {
                return;
            }
            Debugger.Debug("do camera springback");
            _doingCameraSpringback = true;

            _scaleToMin = Distance < MinDistance;
            _cameraSpringbackGo.transform.localPosition = _scaleToMin ? new Vector3(Distance - MinDistance, 0, 0) : new Vector3(Distance - MaxDistance, 0, 0);
            _cameraSpringbackGo.transform.DOLocalMoveX(0, 0.3f, false).OnUpdate(CameraSpringbackUpdate).OnComplete(() =>
            {
                _doingCameraSpringback = false;
            });
        }

        /// <summary>
        /// Static so other components can finish a move. It acts only during a move with a building
        /// selected, ends the move, fixes the building to the map and stops auto-focus.
        /// </summary>
        public static void Fasten()
        {
            if (Init.State == UIState.Removal && Init.SelectedBuilding != null)
            {
                Init.SelectedBuilding.EndMove();
                // SelectedBuilding is checked again after EndMove before it is fastened.
                if (Init.SelectedBuilding != null)
                {
                    Init.SelectedBuilding.FastenBuildingToMap();
                }
                Init._focusCamera = false;
                Init.SelectedBuilding = null;
            }
        }

        private void CameraSpringbackUpdate()
        {
            if (_scaleToMin)
            {
                Distance = MinDistance + _cameraSpringbackGo.transform.localPosition.x;
            }
            else
            {
                Distance = MaxDistance + _cameraSpringbackGo.transform.localPosition.x;
            }

            MoveCamera();
        }

        /// <summary>
        /// Starts a two-finger tilt from the current finger position. It stops kinetic scroll and
        /// resets the pinch baseline.
        /// </summary>
        private void EasyTouch_On_DragStart2Fingers(Gesture gesture)
        {
            if (LockAngle)
            {
                return;
            }

            ChangeState(UIState.Idle);
            _drag2FingersPosi = gesture.position;
            _kineticScolling = false;
            _moveSpeed = Vector3.zero;
            _touchFrame = 0;
        }

        private void EasyTouch_On_Drag2Fingers(Gesture gesture)
        {
            if (LockAngle)
            {
                return;
            }
            // The camera tilts 0.05 degrees per pixel of vertical finger travel, kept between 15
            // and 85; moving up 100 pixels lowers the pitch by 5 degrees. Yaw is wrapped so it
            // stays between -360 and 360.
            VerticalDirection -= (gesture.position.y - _drag2FingersPosi.y) * 0.05f;
            VerticalDirection = Mathf.Max(15f, Mathf.Min(VerticalDirection, 85));
            HorizontalDirection = HorizontalDirection % 360;
            MoveCamera();

            _drag2FingersPosi = gesture.position;
        }

        private void Update()
        {
            // During the guide, drag, pinch and long tap are unsubscribed every frame, and
            // removing a delegate that is not subscribed has no effect. After the guide, GuideNow
            // makes the resubscription happen only once.
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
            {
                GuideController.GuideNow = true;
                EasyTouch.On_Drag -= EasyTouch_On_Drag;
                EasyTouch.On_Pinch -= EasyTouch_On_Pinch;
                EasyTouch.On_LongTapStart -= EasyTouch_On_LongTapStart;
            }
            else if (GuideController.GuideNow == true)
            {
                EasyTouch.On_Drag += EasyTouch_On_Drag;
                EasyTouch.On_Pinch += EasyTouch_On_Pinch;
                EasyTouch.On_LongTapStart += EasyTouch_On_LongTapStart;
                GuideController.GuideNow = false;
            }

            // Auto-focus runs before kinetic scroll in each frame.
            AutoFocusCamera();
            KineticScroll();
        }

        /// <summary>
        /// Each frame moves by 95% of the last displacement, and Move stores that as the new speed,
        /// so the scroll decays geometrically. A speed of 1 falls below 0.1 after 45 frames, since
        /// 0.95^45 ≈ 0.099.
        /// </summary>
        private void KineticScroll()
        {
            if (_kineticScolling)
            {
                Move(_moveSpeed * 0.95f);
                if (_moveSpeed.magnitude < 0.1f)
                {
                    _moveSpeed = Vector3.zero;
                    _kineticScolling = false;
                }
            }
        }

        /// <summary>
        /// Turning it on makes SelectedBuilding the focus target, replacing _currentSelected.
        /// </summary>
        public void SetAutoFocus(bool move)
        {
            _focusCamera = move;

            if (move)
            {
                _currentSelected = SelectedBuilding;
                _currentSelected.TForm = SelectedBuilding.transform;
            }
        }

        /// <summary>
        /// Eases Focus 10% of the remaining ground distance toward the selection each frame, with
        /// height fixed at 12. A target 20 units away comes within the 0.25 stop distance after
        /// about 42 frames, since 20 × 0.9^42 ≈ 0.24.
        /// </summary>
        private void AutoFocusCamera()
        {
            if (_focusCamera && _currentSelected != null && _currentSelected.TForm != null)
            {
                Focus = _currentSelected.TForm.position.IgnoreYAxis() * 0.1f + Focus.IgnoreYAxis() * 0.9f;
                Focus = Focus.AddYAxis(12);
                MoveCamera();
                // Keeps the sector menu over the selection. It takes the object's screen point
                // relative to the screen centre and divides it by the canvas scale.
                SectorMenuController.Instance.rectTransform().anchoredPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, _currentSelected.TForm.position) + new Vector2(Screen.width, Screen.height) * -0.5f) / MainCanvas.Scale;
                if (Vector2.Distance(_currentSelected.TForm.position.IgnoreYAxis(), Focus.IgnoreYAxis()) < 0.25f)
                {
                    _focusCamera = false;
                }
            }
        }

        public void OnButtonClick(string btnName)
        {
            // The button name is not used; every button plays the same click.
            AudioManager.ButtonClick();
        }

        private void OnApplicationFocus(bool focus)
        {
            // On losing focus, a sweep is ended with its menus hidden, and a building being moved
            // is put back and deselected.
            if (!focus)
            {
                if (State == UIState.Sweep)
                {
                    SectorMenuController.Hide(false);
                    if (GoodsDetailPanel.Init.IsShowing)
                    {
                        GoodsDetailPanel.Init.Hide();
                    }
                    ChangeState(UIState.Idle);
                }
                else if (State == UIState.Removal && SelectedBuilding != null)
                {
                    Debug.Log("Resetbuilding");
                    SelectedBuilding.ResetBuilding();
                    SelectedBuilding = null;
                }
            }
        }

        private void OnDisable()
        {

        }

        /// <summary>
        /// Selects an animal through its pen, like a tap on the animal. The pen becomes
        /// _currentSelected and shows the selection, while SelectedAnimal keeps the animal for
        /// feeding with its own highlight turned off at the end.
        /// </summary>
        public void AnimalSelect(AnimalController animalController)
        {
            _firstSweep = true;
            AnimalController temp = animalController;
            temp.Select();
            if (SelectedAnimal != null)
            {
                SelectedAnimal.UnSelect();
            }
            SelectedAnimal = temp;

            SelectedBuilding = temp.PenBuildingProperty;
            _selectedBuildingCollider = temp.PenBuildingProperty.GetComponent<BoxCollider>();
            if (SelectedBuilding == null)
            {
                throw new Exception(string.Format("The selected building {0} doesn't have BuildingProperty, may be something wrong.", animalController.transform.root.name));
            }

            if (_currentSelected != null)
            {
                _currentSelected.UnSelect();
            }

            _currentSelected = SelectedBuilding;
            _currentSelected.TForm = SelectedBuilding.transform;

            _currentSelected.Select();

            SelectedAnimal.UnSelect();
        }

        public void SetSelectBoxCollider()
        {
            // Refreshes the stored collider from SelectedBuilding, which must be set, so later
            // sweep comparisons match it.
            _selectedBuildingCollider = SelectedBuilding.GetComponent<BoxCollider>();
        }
    }
}
