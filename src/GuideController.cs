/*
 * Runs a step-by-step tutorial as a per-frame state machine over the GuideState enum. Update
 * enters a state through SetCurrentState. That call runs CurrentStateEnter for camera, layer and
 * UI setup, SetCurrentGuideArgs to pick which child of this object to show from the state's name
 * suffix, and SetNextState to take the enum's next value. Update then polls IsCurrentStateEnd
 * every frame, and when it returns true runs CurrentStateExit and advances. WaitSecond pauses the
 * whole loop through the shared static _isUpdateCanDo flag, which also makes
 * IsResponseOnClickEvent refuse clicks and BtnPonyOnClick ignore them. TouchTarget,
 * IsCloseLevepUpUi and the order click flags are only read or reset here, so their set values come
 * from other code, and progress is persisted in GameDataManager.MyGameData.CurrentGuideStateNew.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using JallaRio;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Manager;
using Language;
using UnityEngine;
using UnityEngine.UI;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Text = UnityEngine.UI.Text;

public class GuideController : MonoBehaviour
{
    /// <summary>
    /// Shared description of the step on screen. CurrentStateEnter writes IsShowArrow, ArrowName
    /// and IsShowFingerAnimDesc first, and SetCurrentGuideArgs fills the rest afterwards. Any flag
    /// a state does not write keeps the value left by an earlier state, so IsShowFingerAnimDesc in
    /// particular is cleared by exit handlers rather than by the next entry. InitParam replaces the
    /// whole object on every Start.
    /// </summary>
    [HideInInspector]
    public static GuideEventArgs CurrentGuideEventArgs;
    /// <summary>
    /// State that has been entered, or is about to be entered. Update compares it with
    /// _nextGuideState to decide between entering it and polling it for completion.
    /// IsCurrentStateEnd rewrites it directly in the Idle and BuyThreeChicksPony branches, which
    /// changes what Update does next in that same frame.
    /// </summary>
    private GuideState _currentGuideState;
    /// <summary>
    /// Set by SetNextState to the enum value following _currentGuideState. When Update copies it
    /// into _currentGuideState the two become equal, and that equality is the signal to enter the
    /// new state on the following frame.
    /// </summary>
    private GuideState _nextGuideState;

    /// <summary>
    /// Root of the speech panel. SetCurrentPony shows one of its children, named Pony1 to Pony5,
    /// and writes the localized line into that child's Text.
    /// </summary>
    public Transform Pony;
    private Animator _currentAnimator;
    /// <summary>
    /// Read and reset to false by the LevelUpToTwo, LevelUpToThree and LevelUpToFour polls when
    /// they complete. Nothing in this class sets it to true.
    /// </summary>
    [HideInInspector]
    public static bool IsCloseLevepUpUi;

    /// <summary>
    /// Transform of the scene object named WorldCamera, found in InitParam. The store-drag steps
    /// save its localPosition in _vecWorldCamera on entry and write it back on every poll.
    /// </summary>
    private Transform _worldCamera;
    /// <summary>
    /// Container whose children "di", "jishe" and "jiqi" are shown one at a time on GuideLayer
    /// during the store-drag steps. Each of those steps hides all of them again and deactivates the
    /// container on exit.
    /// </summary>
    public GameObject GuideGreenModel = null;
    /// <summary>
    /// Overlay turned on by SetCurrentMengBan for arrow steps with no pony text. Every
    /// SetCurrentGuideArgs call turns it off before the new step is built.
    /// </summary>
    public GameObject GuideMengBan;
    /// <summary>
    /// Regular parent of the store button between arrow steps. After the tutorial it is also the
    /// parent of the sector menu and of CollectionUIAnimation, as set up by GuideIsEnd.
    /// </summary>
    public GameObject OwnerUi;
    /// <summary>
    /// Temporary parent for objects lifted out of the normal UI during a step: the store button in
    /// the arrow steps, a completed product in the chicken-feed harvest step, and the Icon and
    /// Arrow copies made by MoveImageToBtnStoreParent. Its child count of 0 or 2 is how that method
    /// tells whether the copies already exist.
    /// </summary>
    public GameObject CanvasGuideUiParent;
    public GameObject BtnStore;
    /// <summary>
    /// Scene object named "gonggaopai". The order steps focus the camera on it and move it to
    /// GuideLayer, and the later order steps move it back to the Building layer.
    /// </summary>
    private GameObject _gongGaoPai;

    /// <summary>
    /// Static so that InitParam can arm it on each Start. The first unpaused Update enters the
    /// restored state and then clears it.
    /// </summary>
    private static bool _isFirstEnter = false;
    /// <summary>
    /// Global pause switch. WaitSecond clears it and the WaitForSecond coroutine sets it back to
    /// true. While it is false, Update does nothing, IsResponseOnClickEvent refuses every click and
    /// BtnPonyOnClick does not record clicks.
    /// </summary>
    private static bool _isUpdateCanDo = true;

    /// <summary>
    /// Child index of the order that SetTheFirstOrder lifts out of OrderContainer;
    /// SetFirstOrderBack puts the order back at the same sibling index. It also shifts the lifted
    /// order's x position by 250 per index step.
    /// </summary>
    public static readonly int OrderIndex = 2;

    /// <summary>
    /// Cleared on entry to each store-drag step and set back to true in that step's exit handler.
    /// InitParam resets it to true on every Start.
    /// </summary>
    public static bool CanCloseStore = true;

    /// <summary>
    /// Last instance whose Awake ran. GetInstance returns it, and nothing in this class clears it.
    /// </summary>
    private static GuideController _instance = null;
    /// <summary>
    /// Child of this object that shows the current step, looked up by name in SetGuideState. It
    /// becomes null when no child has that name. Many polls and exit handlers dereference it, so
    /// each state that reaches them needs a matching child.
    /// </summary>
    public static Transform CurrentStepTrans;

    /// <summary>
    /// Awake runs before any Start in the scene, so the singleton is registered before other
    /// components' Start methods call GetInstance.
    /// </summary>
    private void Awake()
    {
        _instance = this;
    }

    public static GuideController GetInstance()
    {
        return _instance;
    }

    /// <summary>
    /// InitPrefab runs first so every child of this object starts hidden before InitParam decides
    /// whether the tutorial continues or is switched off.
    /// </summary>
    private void Start()
    {
        InitPrefab();
        InitParam();
    }

    private void InitParam()
    {
        // GameObject.Find only returns active objects, so the board and WorldCamera must be active
        // in the scene when Start runs.
        _gongGaoPai = GameObject.Find("gonggaopai");

        _worldCamera = GameObject.Find("WorldCamera").transform;
        CanCloseStore = true;
        _isFirstEnter = true;
        _isUpdateCanDo = true;

        Pony.gameObject.SetActive(false);
        FingerAnimDesc.gameObject.SetActive(false);
        // A fresh args object per Start drops any flags left over from an earlier session.
        CurrentGuideEventArgs = new GuideEventArgs();

        // Any saved expired state ends the tutorial at once. The state is forced to GuideOver,
        // saved, the menu and collection UI are reparented by GuideIsEnd, and Update is switched
        // off. The following GuideOver check then matches as well, so on this path the save and
        // GuideIsEnd run a second time.
        if (GameDataManager.MyGameData.ExpiredGuideState.Count > 0)
        {
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
            SaveDataAtGuide();
            GuideIsEnd();

            // Disabling the component only stops later Update calls; the rest of InitParam still
            // runs in this call.
            GetComponent<GuideController>().enabled = false;
        }

        if (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOver)
        {
            SaveDataAtGuide();
            GuideIsEnd();
            GetComponent<GuideController>().enabled = false;
        }

        // A save made at the last pony step resumes as GuideOver. The component stays enabled on
        // this path, so on the first frame Update enters GuideOver and then its GuideOver branch
        // saves, offers the Facebook prompt, calls GuideIsEnd and disables the component.
        if (GameDataManager.MyGameData.CurrentGuideStateNew == GuideState.GuideOverPony)
        {
            GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
        }
        // Whatever state survives the checks above is the one Update enters on its first unpaused
        // frame.
        _currentGuideState = GameDataManager.MyGameData.CurrentGuideStateNew;
    }

    /// <summary>
    /// Makes sure the guide root is active and hides all of its direct children. Each step later
    /// turns on only the child it needs.
    /// </summary>
    private void InitPrefab()
    {
        gameObject.SetActive(true);
        //给GuideUi的每个子节点初始化默认状态信息
        SetAllChildVisible(transform);
    }

    // Update is called once per frame
    private void Update()
    {
        // Nothing below runs during a WaitSecond pause. Entering, polling and advancing are all
        // held until the coroutine ends.
        if (_isUpdateCanDo)
        {
            // The first unpaused frame enters the restored state. SetCurrentState also sets
            // _nextGuideState, so the if-chain below runs in the same frame and normally polls the
            // state for completion straight away.
            if (_isFirstEnter)
            {
                SetCurrentState(_currentGuideState);
                _isFirstEnter = false;
            }

            // Idle completes on its first poll. IsCurrentStateEnd copies _nextGuideState into
            // _currentGuideState and saves it, and on the next frame the equality branch enters
            // that state. No exit handler runs for Idle on this path.
            if (_currentGuideState == GuideState.Idle)
            {
                IsCurrentStateEnd(_currentGuideState);
            }
            else if (_currentGuideState == GuideState.GuideOver)
            {
                GameDataManager.MyGameData.CurrentGuideStateNew = GuideState.GuideOver;
                CanSaveData = true;
                GameDataManager.SaveData();

                BindingFacebook();
                GuideIsEnd();
                this.GetComponent<GuideController>().enabled = false;
            }
            else if (_currentGuideState == _nextGuideState)
            {
                GameDataManager.MyGameData.CurrentGuideStateNew = _currentGuideState;
                SetCurrentState(_currentGuideState);
            }
            else if (IsCurrentStateEnd(_currentGuideState))
            {
                // The exit handler that runs is chosen from _currentGuideState as it stands after
                // the poll. A poll that rewrites that field therefore changes which exit handler
                // runs.
                CurrentStateExit();
                //特殊处理,因为喂饲料状态和生产时间都有手指动画,喂饲料的流程必须通过
                if (_currentGuideState == GuideState.ProductionAChickenFeedFingerAnim)
                {
                    // Both fields are set to the same value, so the next frame enters
                    // DiamondSpeedUpAChickenFeedFingerAnim directly through the equality branch.
                    // Any states that lie between ProductionAChickenFeedFingerAnim and it in enum
                    // order are skipped, and their enter and exit code never runs.
                    _currentGuideState = GuideState.DiamondSpeedUpAChickenFeedFingerAnim;
                    _nextGuideState = GuideState.DiamondSpeedUpAChickenFeedFingerAnim;
                }
                else
                {
                    _currentGuideState = _nextGuideState;
                }
            }
        }
    }

    /// <summary>
    /// Runs once at the end of the tutorial, and only when PlayerPrefs holds no non-empty
    /// "socialId". GetString returns an empty string for a missing key, so a player who has never
    /// connected is prompted. The yes option calls FacebookController.Instance.FacebookLogin; the
    /// no option has no action.
    /// </summary>
    private void BindingFacebook()
    {
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
        {
            string tipsMsg = LanguageService.GetFromFile("UI", "ConnectTips", "Connect to FB to get 20 diamonds!");

            MessageBox.MessageBoxOption okCallback = new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "Yes", "Yes"),
                Action = () => FacebookController.Instance.FacebookLogin()
            };

            MessageBox.MessageBoxOption cancelCallback = new MessageBox.MessageBoxOption
            {
                Title = LanguageService.GetFromFile("UI", "No", "No"),
                Action = null
            };
            MessageBox.Show(tipsMsg, okCallback, cancelCallback);
        }
    }

    /// <summary>
    /// The order of the three calls matters. CurrentStateEnter sets IsShowArrow and ArrowName,
    /// SetCurrentGuideArgs and SetGuideState read them to build the visible step, and SetNextState
    /// runs last. The state argument only reaches SetCurrentGuideArgs; the other two calls read
    /// _currentGuideState, and every caller passes that same field.
    /// </summary>
    private void SetCurrentState(GuideState state)
    {
        CurrentStateEnter();
        SetCurrentGuideArgs(state);
        SetNextState();
    }

    /// <summary>
    /// Enum.GetValues returns the values ordered by their underlying numbers, so the successor is
    /// the next higher value rather than the next one written in source. Example: if
    /// _currentGuideState sits at position 5 of that array, _nextGuideState becomes the value at
    /// position 6. For the last value the successor is the state itself, which makes Update's
    /// equality branch enter it again on every frame unless the Idle or GuideOver branch catches it
    /// first.
    /// </summary>
    private void SetNextState()
    {
        var array = Enum.GetValues(typeof(GuideState));
        for (var i = 0; i < array.Length; i++)
        {
            if ((GuideState)array.GetValue(i) == _currentGuideState)
            {
                if (i == array.Length - 1)
                {
                    _nextGuideState = _currentGuideState;
                }
                else
                {
                    _nextGuideState = (GuideState)array.GetValue(i + 1);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Per-state setup, run once on entry: camera focus, moving the objects the player must touch
    /// onto GuideLayer, and setting the arrow and description flags. The final line shows or hides
    /// the description panel from IsShowFingerAnimDesc, which many cases leave as an earlier state
    /// or exit handler set it.
    /// </summary>
    private void CurrentStateEnter()
    {
        switch (_currentGuideState)
        {
            case GuideState.Idle:
                CurrentGuideEventArgs.IsShowArrow = false;
                break;
            case GuideState.WelcomePony:
                CurrentGuideEventArgs.IsShowArrow = false;
                break;
            case GuideState.HarvestThreeWheatPony:
                // Selects the field at index 0 among the id-0 buildings and lifts every Ripe field
                // (FieldState value 3) onto GuideLayer. It then centers the camera on the first
                // Ripe field, and the arrow's "Field" child points at it.
                SelectIndexBuilding(0, 0);

                FieldMoveToOtherLayerDeal(0, "GuideLayer", new[] { 3 });
                SetWorldCameraFocusAssignField(3);
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            //加了这一步的原因是需要指引箭头，由于触发此状态需要入场动画结束才执行，所以入场的时候手没指向就不会指出箭头.但是又希望只有手动画位置执行完成再执行，所以再加了指引箭头这一步来执行箭头指向
            case GuideState.HarvestThreeWheatArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            // Centers the camera on the first Ripe field again and turns the description panel on.
            // The exit handler for this state is what turns the panel off.
            case GuideState.HarvestThreeWheatFingerAnim:
                SetWorldCameraFocusAssignField(3);
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;
            case GuideState.LevelUpToTwo:
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            case GuideState.BuyThreeFieldPony:
                CurrentGuideEventArgs.IsShowArrow = false;
                break;
            //加一步的原因同上
            case GuideState.BuyThreeFieldArrow:
                // Both arrow steps that lead to the store move BtnStore under CanvasGuideUiParent
                // on entry and back under OwnerUi on exit, keeping its local position and scale
                // each time.
                SetWorldCamera(BuildingManager.GetBuildings(0)[0].GetComponent<BuildingProperty>());
                SetAssignTransformInTarget(CanvasGuideUiParent);
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Buy";
                break;
            // Shows only the "di" child of GuideGreenModel and puts it on GuideLayer. It turns the
            // description on and blocks store closing and tab switching until the exit handler
            // restores them. The completion poll then keeps the store open and the icon copies in
            // place on every frame.
            case GuideState.BuyThreeFieldFingerAnim:
                SetWorldCamera(BuildingManager.GetBuildings(0)[0].GetComponent<BuildingProperty>());
                GuideGreenModel.SetActive(true);
                SetAllChildVisible(GuideGreenModel.transform, false);
                var tempTrans = GuideGreenModel.transform.FindChild("di");
                tempTrans.gameObject.SetActive(true);
                MoveAssignTransformToAssignLayer(tempTrans, "GuideLayer");
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                CanCloseStore = false;
                SetStoreTabResponse(false);
                break;

            case GuideState.PlanThreeCornPony:
                //打开遮罩，将农田层移动到其他层上，默认选中农田，将当前第一块农田状态为空地状态的农田拖动到遮罩层，选中该农田
                SelectIndexBuilding(0, 0);
                SetWorldCamera(BuildingManager.GetBuildings(0)[0].GetComponent<BuildingProperty>());
                // Moves the first three id-0 buildings to GuideLayer by index, so at least three
                // must exist here; an index past the end of the array throws.
                MoveAssignBuildingToAssignLayer(0, "GuideLayer", new[] { 0, 1, 2 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            case GuideState.PlanThreeCornArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            case GuideState.PlanThreeCornFingerAnim:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            // Passes the building directly, because GetBuildings already returns BuildingProperty
            // objects. Fields in GrowUpOne or GrowUpTwo (values 1 and 2) are lifted to GuideLayer.
            case GuideState.DiamondSpeedUpThreeCornPony:
                SelectIndexBuilding(0, 0);

                SetWorldCamera(BuildingManager.GetBuildings(0)[0]);
                FieldMoveToOtherLayerDeal(0, "GuideLayer", new[] { 1, 2 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            case GuideState.DiamondSpeedUpThreeCornArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            case GuideState.DiamondSpeedUpThreeCornFingerAnim:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            case GuideState.HarvestThreeCornPony:
                //打开遮罩，拖动图层到高图层，将图层摆在遮罩之上，获取当前选中的农田状态为已经成熟状态之后将手指动画摆在该农田位置之上
                SelectIndexBuilding(0, 0);

                // Same setup as the wheat harvest: Ripe fields go to GuideLayer and the camera
                // goes to the first Ripe field.
                FieldMoveToOtherLayerDeal(0, "GuideLayer", new[] { 3 });
                SetWorldCameraFocusAssignField(3);
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            case GuideState.HarvestThreeCornArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Field";
                break;
            case GuideState.HarvestThreeCornFingerAnim:
                SetWorldCameraFocusAssignField(3);
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            case GuideState.BuyAChickenHousePony:
                CurrentGuideEventArgs.IsShowArrow = false;
                break;
            //加一步的原因同上
            case GuideState.BuyAChickenHouseArrow:
                SetAssignTransformInTarget(CanvasGuideUiParent);
                SetWorldCamera(BuildingManager.GetBuildings(0)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Buy";
                break;

            case GuideState.BuyAChickenHouseFingerAnim:
                // Saves the camera's local position. The completion poll writes this value back on
                // every frame, which holds the camera in place while the player drags from the
                // store.
                _vecWorldCamera = _worldCamera.localPosition;
                SetWorldCamera(BuildingManager.GetBuildings(0)[0].GetComponent<BuildingProperty>());
                GuideGreenModel.SetActive(true);
                SetAllChildVisible(GuideGreenModel.transform, false);
                var tempTrans2 = GuideGreenModel.transform.FindChild("jishe");
                tempTrans2.gameObject.SetActive(true);
                MoveAssignTransformToAssignLayer(tempTrans2, "GuideLayer");
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                // This second capture overwrites the first, so the saved position is the one read
                // after SetWorldCamera returns.
                _vecWorldCamera = _worldCamera.localPosition;
                CanCloseStore = false;
                SetStoreTabResponse(false);
                break;

            // Targets building id 1 at index 0 for both the camera and GuideLayer. The arrow name
            // "Chicken" selects which child of the Arrow node is shown.
            case GuideState.BuyThreeChicksPony:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(1, "GuideLayer", new[] { 0 });
                break;
            case GuideState.BuyThreeChicksArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                break;
            case GuideState.BuyThreeChicksFingerAnim:
                _vecWorldCamera = _worldCamera.localPosition;
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                _vecWorldCamera = _worldCamera.localPosition;
                CanCloseStore = false;
                SetStoreTabResponse(false);
                break;

            // Same targeting as the chick-buying pony step. The arrow points at building id 1
            // again for the feeding stage.
            case GuideState.FeedThreeChicksPony:
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(1, "GuideLayer", new[] { 0 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                break;
            case GuideState.FeedThreeChicksArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                break;
            // Repeats the GuideLayer move from the pony step before focusing, so building id 1 is
            // on GuideLayer whatever happened between the two steps.
            case GuideState.FeedThreeChicksFingerAnim:
                MoveAssignBuildingToAssignLayer(1, "GuideLayer", new[] { 0 });
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            case GuideState.DiamondSpeedUpThreeChicksProductionPony:
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(1, "GuideLayer", new[] { 0 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionFingerAnim:
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            case GuideState.HarvestEggsPony:
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(1, "GuideLayer", new[] { 0 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                break;
            case GuideState.HarvestEggsArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Chicken";
                break;
            case GuideState.HarvestEggsFingerAnim:
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            // Level-up step with no target. The description panel is turned on, but
            // SetCurrentFingerAnimDesc has no text for this state, so the panel shows with its
            // "miaosu" child hidden.
            case GuideState.LevelUpToThree:
                CurrentGuideEventArgs.IsShowArrow = false;
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                break;

            case GuideState.BuyAFeedFactoryPony:
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowArrow = false;
                break;
            //加一步的原因同上
            case GuideState.BuyAFeedFactoryArrow:
                SetAssignTransformInTarget(CanvasGuideUiParent);
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Buy";
                break;
            case GuideState.BuyAFeedFactoryFingerAnim:
                _vecWorldCamera = _worldCamera.localPosition;
                SetWorldCamera(BuildingManager.GetBuildings(1)[0].GetComponent<BuildingProperty>());
                GuideGreenModel.SetActive(true);
                SetAllChildVisible(GuideGreenModel.transform, false);
                var tempTrans3 = GuideGreenModel.transform.FindChild("jiqi");
                tempTrans3.gameObject.SetActive(true);
                MoveAssignTransformToAssignLayer(tempTrans3, "GuideLayer");
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                _vecWorldCamera = _worldCamera.localPosition;
                CanCloseStore = false;
                SetStoreTabResponse(false);
                break;

            // From here on, building id 14 is the target in place of building id 1, and the arrow
            // child used is "Machine".
            case GuideState.DiamondSpeedUpFeedFactoryPony:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(14, "GuideLayer", new[] { 0 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Machine";
                break;

            case GuideState.DiamondSpeedUpFeedFactoryArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Machine";
                break;

            case GuideState.DiamondSpeedUpFeedFactoryFingerAnim:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            // Uses both the arrow and the description. Because IsShowArrow is true, SetGuideState
            // shows the Arrow node instead of a finger animation, and SetCurrentFingerAnimDesc
            // makes the description background fully transparent for this state. Clearing
            // TouchTarget discards any touch recorded before this state.
            case GuideState.FeedFactoryGiftModelFingerAnim:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(14, "GuideLayer", new[] { 0 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = true;
                TouchTarget = null;
                CurrentGuideEventArgs.ArrowName = "Machine";
                break;

            case GuideState.ProductionAChickenFeedPony:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(14, "GuideLayer", new[] { 0 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Machine";
                //强制隐藏面板
                if (SectorMenuController.Shown)
                {
                    SectorMenuController.Hide();
                }
                TouchTarget = null;
                break;

            case GuideState.ProductionAChickenFeedArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Machine";
                break;

            case GuideState.ProductionAChickenFeedFingerAnim:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                // The speed-up button in the sector menu is disabled for the production step and
                // enabled again in this state's exit handler.
                SectorMenuController.Instance.transform.FindChild("ProducingTimer/SpeedUpButton").GetComponent<Button>().enabled = false;
                break;

            case GuideState.DiamondSpeedUpAChickenFeedPony:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(14, "GuideLayer", new[] { 0 });
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Machine";
                break;

            case GuideState.DiamondSpeedUpAChickenFeedArrow:
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Machine";
                break;

            case GuideState.DiamondSpeedUpAChickenFeedFingerAnim:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            case GuideState.HarvestAChickenFeedPony:
                SetWorldCamera(BuildingManager.GetBuildings(14)[0].GetComponent<BuildingProperty>());
                MoveAssignBuildingToAssignLayer(14, "GuideLayer", new[] { 0 });
                // Only when exactly one id-14 building exists and it holds exactly one completed
                // product is that product's transform moved under CanvasGuideUiParent. With any
                // other count it stays where it is.
                var factorys = BuildingManager.GetBuildings(14);
                if (factorys.Length == 1)
                {
                    var plc = factorys[0].GetComponent<ProducingListController>();
                    if (plc != null && plc.ProductCompletedList.Count == 1)
                    {
                        SetAssignTransformInTarget(CanvasGuideUiParent, plc.ProductCompletedList[0].transform);
                    }
                }
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Machine";
                break;

            // Unlike the other arrow steps, this one hides the arrow and turns the description on
            // instead.
            case GuideState.HarvestAChickenFeedArrow:
                CurrentGuideEventArgs.IsShowArrow = false;
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                break;
            case GuideState.HarvestAChickenFeedFingerAnim:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = true;
                CurrentGuideEventArgs.IsShowArrow = false;
                //强制隐藏面板
                if (SectorMenuController.Shown)
                {
                    SectorMenuController.Hide();
                }
                break;
            case GuideState.LevelUpToFour:
                CurrentGuideEventArgs.IsShowArrow = false;
                break;

            // Focuses the board and moves it to GuideLayer, and the arrow's "Order" child points
            // at it. TouchTarget is cleared, so only a touch made after entry can complete the
            // step.
            case GuideState.OpenOrderSystemPony:
                SetWorldCamera(_gongGaoPai.GetComponent<BuildingProperty>());
                MoveAssignTransformToAssignLayer(_gongGaoPai.transform, "GuideLayer");

                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Order";
                TouchTarget = null;
                break;
            //加一步的原因同上
            case GuideState.OpenOrderSystemArrow:
                // The arrow switches to its "Page" child for the order panel.
                CurrentGuideEventArgs.IsShowArrow = true;
                CurrentGuideEventArgs.ArrowName = "Page";
                break;
            // SetOrderDetail raises the order Details panel above its siblings and turns off its
            // raycasts. The exit handler restores both through SetOrderDetailBack.
            case GuideState.OpenOrderSystemShowOrderDetail:
                SetWorldCamera(_gongGaoPai.GetComponent<BuildingProperty>());
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                CurrentGuideEventArgs.IsShowArrow = false;
                SetOrderDetail();
                break;
            // SetOrderSend raises BtnSend to sibling index 6 inside the order panel.
            case GuideState.OpenOrderSystemSendOrder:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                CurrentGuideEventArgs.IsShowArrow = false;
                SetOrderSend();
                break;
            // Returns the board to the Building layer. The completion poll repeats this on every
            // frame.
            case GuideState.GuideOverPony:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                CurrentGuideEventArgs.IsShowArrow = false;
                MoveAssignTransformToAssignLayer(_gongGaoPai.transform, "Building");
                break;
            case GuideState.GuideOver:
                break;
        }
        // Runs after the switch so the value each case left in IsShowFingerAnimDesc decides the
        // panel. A false value hides FingerAnimDesc without picking any text.
        SetCurrentFingerAnimDesc(CurrentGuideEventArgs.IsShowFingerAnimDesc);
    }

    /// <summary>
    /// Per-state cleanup, run once just before Update advances. Most pony steps save progress here,
    /// and finger steps return objects to the Building layer, clear IsShowFingerAnimDesc and undo
    /// the store locks. Some cases call WaitSecond, which does not stop this method but holds the
    /// next Update, so the next state is entered after the delay.
    /// </summary>
    private void CurrentStateExit()
    {
        switch (_currentGuideState)
        {
            case GuideState.Idle:
                break;
            case GuideState.WelcomePony:
                break;
            case GuideState.HarvestThreeWheatPony:
                // Saves while CurrentGuideStateNew still holds this pony step, because Update
                // writes the next state only when entering it. A restart therefore resumes at this
                // pony step.
                SaveDataAtGuide();
                break;
            case GuideState.HarvestThreeWheatArrow:
                break;
            case GuideState.HarvestThreeWheatFingerAnim:
                // Index -1 matches no building, so this call deselects every id-0 building.
                SelectIndexBuilding(0, -1);
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                break;
            case GuideState.LevelUpToTwo:
                // Holds the next step back for 0.3 s.
                WaitSecond(0.3f);
                break;

            case GuideState.BuyThreeFieldPony:
                SaveDataAtGuide();
                break;
            case GuideState.BuyThreeFieldArrow:
                // Returns BtnStore under OwnerUi, reversing the move made when this arrow step was
                // entered.
                SetAssignTransformInTarget(OwnerUi);
                break;
            case GuideState.BuyThreeFieldFingerAnim:
                // Undoes the store-drag setup: hides and deactivates the green model, clears the
                // description, allows the store to close again, closes it and re-enables its tabs.
                SetAllChildVisible(GuideGreenModel.transform, false);
                GuideGreenModel.SetActive(false);
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                CanCloseStore = true;
                StoreController.Hide();
                SetStoreTabResponse(true);
                break;

            case GuideState.PlanThreeCornPony:
                SaveDataAtGuide();
                break;
            case GuideState.PlanThreeCornArrow:
                break;
            case GuideState.PlanThreeCornFingerAnim:
                SelectIndexBuilding(0, -1);
                //关闭遮罩，图层复位，相机复位
                MoveAssignBuildingToAssignLayer(0, "Building", new[] { 0, 1, 2 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                // The step child is hidden here because the next state's SetCurrentGuideArgs,
                // which hides all children, runs only after the one-second pause.
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    CurrentStepTrans.gameObject.SetActive(false);
                }
                // Default one-second pause before the next state is entered.
                WaitSecond();
                break;

            case GuideState.DiamondSpeedUpThreeCornPony:
                break;
            case GuideState.DiamondSpeedUpThreeCornArrow:
                break;
            case GuideState.DiamondSpeedUpThreeCornFingerAnim:
                //关闭遮罩，图层复位，相机复位
                SelectIndexBuilding(0, -1);
                // The poll completed only when exactly three fields were Ripe, so this call
                // returns those Ripe fields (value 3) to the Building layer.
                FieldMoveToOtherLayerDeal(0, "Building", new[] { 3 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                break;

            case GuideState.HarvestThreeCornPony:
                SaveDataAtGuide();
                break;
            case GuideState.HarvestThreeCornArrow:
                break;
            case GuideState.HarvestThreeCornFingerAnim:
                //关闭遮罩，图层复位，相机复位
                SelectIndexBuilding(0, -1);
                // The poll completed only when six fields were Idel, so moving Idel fields (value
                // 0) back returns all six to the Building layer.
                FieldMoveToOtherLayerDeal(0, "Building", new[] { 0 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                break;

            case GuideState.BuyAChickenHousePony:
                SaveDataAtGuide();
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                break;
            case GuideState.BuyAChickenHouseArrow:
                SetAssignTransformInTarget(OwnerUi);
                break;
            case GuideState.BuyAChickenHouseFingerAnim:
                SetAllChildVisible(GuideGreenModel.transform, false);
                GuideGreenModel.SetActive(false);
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                CanCloseStore = true;
                StoreController.Hide();
                SetStoreTabResponse(true);
                break;

            case GuideState.BuyThreeChicksPony:
                SaveDataAtGuide();
                break;
            case GuideState.BuyThreeChicksArrow:
                break;
            case GuideState.BuyThreeChicksFingerAnim:
                //关闭遮罩，图层复位，相机复位
                MoveAssignBuildingToAssignLayer(1, "Building", new int[] { });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                CanCloseStore = true;
                StoreController.Hide();
                SetStoreTabResponse(true);
                break;

            case GuideState.FeedThreeChicksPony:
                SaveDataAtGuide();
                break;
            case GuideState.FeedThreeChicksArrow:
                break;
            case GuideState.FeedThreeChicksFingerAnim:
                //关闭遮罩，图层复位，相机复位
                MoveAssignBuildingToAssignLayer(1, "Building", new[] { 0 });
                // Moves id-0 animals in any of the three states to the "AnimalsFull" layer.
                // WaitSecond below only blocks the next Update, so both layer moves in this case
                // take effect immediately in this frame.
                AnimalMoveToOtherLayerDeal(1, 0, "AnimalsFull", new[] { AnimalState.Hunger, AnimalState.Full, AnimalState.Product });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    CurrentStepTrans.gameObject.SetActive(false);
                }
                WaitSecond();
                AnimalMoveToOtherLayerDeal(1, 0, "AnimalsFull", new[] { AnimalState.Full });
                break;

            case GuideState.DiamondSpeedUpThreeChicksProductionPony:
                SaveDataAtGuide();
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionArrow:
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionFingerAnim:
                //关闭遮罩，图层复位，相机复位
                MoveAssignBuildingToAssignLayer(1, "Building", new[] { 0 });
                AnimalMoveToOtherLayerDeal(1, 0, string.Empty, new[] { AnimalState.Product });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                // LayerMask.LayerToName(15) turns layer index 15 into its name from the project's
                // layer settings; animals in Product state are moved to that layer.
                AnimalMoveToOtherLayerDeal(1, 0, LayerMask.LayerToName(15), new[] { AnimalState.Product });
                break;

            case GuideState.HarvestEggsPony:
                SaveDataAtGuide();
                break;
            case GuideState.HarvestEggsArrow:
                break;
            case GuideState.HarvestEggsFingerAnim:
                //关闭遮罩，图层复位，相机复位
                MoveAssignBuildingToAssignLayer(1, "Building", new[] { 0 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                // Same pattern using layer index 14: hungry animals are moved to the layer with
                // that index.
                AnimalMoveToOtherLayerDeal(1, 0, LayerMask.LayerToName(14), new[] { AnimalState.Hunger });
                break;

            case GuideState.LevelUpToThree:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                break;

            case GuideState.BuyAFeedFactoryPony:
                SaveDataAtGuide();
                break;
            case GuideState.BuyAFeedFactoryArrow:
                SetAssignTransformInTarget(OwnerUi);
                break;
            case GuideState.BuyAFeedFactoryFingerAnim:
                SetAllChildVisible(GuideGreenModel.transform, false);
                GuideGreenModel.SetActive(false);
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                CanCloseStore = true;
                StoreController.Hide();
                SetStoreTabResponse(true);
                break;

            case GuideState.DiamondSpeedUpFeedFactoryPony:
                SaveDataAtGuide();
                break;

            case GuideState.DiamondSpeedUpFeedFactoryArrow:
                break;

            case GuideState.DiamondSpeedUpFeedFactoryFingerAnim:
                MoveAssignBuildingToAssignLayer(14, "Building", new[] { 0 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                break;

            case GuideState.FeedFactoryGiftModelFingerAnim:
                MoveAssignBuildingToAssignLayer(14, "Building", new[] { 0 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                // Restores the description background to black with alpha 160/255 (about 0.63),
                // after SetCurrentFingerAnimDesc made it transparent for this state.
                FingerAnimDesc.GetComponent<Image>().color = new Color(0, 0, 0, 160 / 255.0f);
                break;

            case GuideState.ProductionAChickenFeedPony:
                SaveDataAtGuide();
                break;
            case GuideState.ProductionAChickenFeedArrow:
                break;

            case GuideState.ProductionAChickenFeedFingerAnim:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                // Re-enables the speed-up button that was disabled on entry to this state.
                SectorMenuController.Instance.transform.FindChild("ProducingTimer/SpeedUpButton").GetComponent<Button>().enabled = true;
                break;

            case GuideState.DiamondSpeedUpAChickenFeedPony:
                break;

            case GuideState.DiamondSpeedUpAChickenFeedArrow:
                break;

            case GuideState.DiamondSpeedUpAChickenFeedFingerAnim:
                MoveAssignBuildingToAssignLayer(14, "Building", new[] { 0 });
                // Restores the ExpandFactory entry, which the production and speed-up polls greyed
                // out and disabled on every frame.
                SectorMenuController.Instance.ListBoundPanel.transform.FindChild("ExpandFactory").GetComponent<Image>().UnGreyOut();
                SectorMenuController.Instance.ListBoundPanel.transform.FindChild("ExpandFactory").GetComponent<Button>().enabled = true;
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                break;

            case GuideState.HarvestAChickenFeedPony:
                break;

            case GuideState.HarvestAChickenFeedArrow:
                break;
            case GuideState.HarvestAChickenFeedFingerAnim:
                MoveAssignBuildingToAssignLayer(14, "Building", new[] { 0 });
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                //强制隐藏面板
                if (SectorMenuController.Shown)
                {
                    SectorMenuController.Hide();
                }
                break;

            case GuideState.OpenOrderSystemPony:
                SaveDataAtGuide();
                break;
            case GuideState.OpenOrderSystemArrow:
                break;
            case GuideState.OpenOrderSystemShowOrderDetail:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                // SetOrderDetailBack puts Details back at sibling index 3, restores its raycasts
                // and hides the description's "miaosu" child.
                SetOrderDetailBack();
                break;
            case GuideState.OpenOrderSystemSendOrder:
                CurrentGuideEventArgs.IsShowFingerAnimDesc = false;
                // Returns the board to Building, hides the order panel's description through
                // SetOrderSendBack, and pauses for 0.5 s.
                MoveAssignTransformToAssignLayer(_gongGaoPai.transform, "Building");
                SetOrderSendBack();
                WaitSecond(0.5f);
                break;
            case GuideState.GuideOverPony:
                // Hides the pony and saves while CurrentGuideStateNew is still GuideOverPony,
                // which InitParam maps to GuideOver on the next load. It then pauses before
                // GuideOver is entered.
                Pony.gameObject.SetActive(false);
                SaveDataAtGuide();
                WaitSecond(0.5f);
                break;
            case GuideState.GuideOver:
                break;
        }
    }

    /// <summary>
    /// Pauses the whole guide loop. Overlapping calls each start their own coroutine, and whichever
    /// finishes first sets _isUpdateCanDo back to true. Example: WaitSecond(1.5f) followed in the
    /// same frame by WaitSecond(0.3f) resumes after about 0.3 s.
    /// </summary>
    private void WaitSecond(float time = 1.0f)
    {
        _isUpdateCanDo = false;

        StartCoroutine(WaitForSecond(time));
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so a Time.timeScale of 0 keeps the guide paused.
    /// </summary>
    private IEnumerator WaitForSecond(float waitTime = 1.0f)
    {
        yield return new WaitForSeconds(waitTime);
        _isUpdateCanDo = true;
    }

    /// <summary>
    /// Derives what to show from the state's name. The suffix Pony, Arrow or FingerAnim becomes the
    /// step name, and the part before it becomes the object name that SetGuideState looks up as a
    /// child. Example: HarvestThreeWheatFingerAnim gives object HarvestThreeWheat, step FingerAnim
    /// and IsShowFingerAnim true, while LevelUpToTwo has no suffix and keeps its full name with an
    /// empty step. Several polls also call this to rebuild the current step after its child was
    /// hidden.
    /// </summary>
    private void SetCurrentGuideArgs(GuideState state)
    {
        CurrentGuideEventArgs.State = state;
        var stateString = state.ToString();
        if (stateString.EndsWith("Pony", StringComparison.CurrentCultureIgnoreCase))
        {
            // IndexOf finds the first occurrence, so the name is cut at the first "Pony" anywhere
            // in it, not only at the suffix. A state whose name contains the suffix word earlier
            // would look up a different child.
            CurrentGuideEventArgs.CurrentOperationObjectName = stateString.Substring(0, stateString.IndexOf("Pony", StringComparison.CurrentCultureIgnoreCase));
            CurrentGuideEventArgs.CurrentOperationStepName = "Pony";
            CurrentGuideEventArgs.IsShowPony = true;
            CurrentGuideEventArgs.IsShowFingerAnim = false;
        }
        else if (stateString.EndsWith("Arrow", StringComparison.CurrentCultureIgnoreCase))
        {
            CurrentGuideEventArgs.CurrentOperationObjectName = stateString.Substring(0, stateString.IndexOf("Arrow", StringComparison.CurrentCultureIgnoreCase));
            CurrentGuideEventArgs.CurrentOperationStepName = "Arrow";
            CurrentGuideEventArgs.IsShowPony = false;
            CurrentGuideEventArgs.IsShowFingerAnim = false;
        }
        else if (stateString.EndsWith("FingerAnim", StringComparison.CurrentCultureIgnoreCase))
        {
            CurrentGuideEventArgs.CurrentOperationObjectName = stateString.Substring(0,
            stateString.IndexOf("FingerAnim", StringComparison.CurrentCultureIgnoreCase));
            CurrentGuideEventArgs.CurrentOperationStepName = "FingerAnim";
            CurrentGuideEventArgs.IsShowPony = false;
            CurrentGuideEventArgs.IsShowFingerAnim = true;
        }
        else
        {
            CurrentGuideEventArgs.CurrentOperationObjectName = stateString;
            CurrentGuideEventArgs.CurrentOperationStepName = string.Empty;
            CurrentGuideEventArgs.IsShowPony = false;
            CurrentGuideEventArgs.IsShowFingerAnim = false;
        }

        //所有节点隐藏掉，关闭光圈遮罩，重组节点
        SetAllChildVisible(transform);
        Pony.gameObject.SetActive(false);
        GuideMengBan.SetActive(false);

        //设置当前节点
        SetGuideState(CurrentGuideEventArgs);
    }

    /// <summary>
    /// Shows the node for the step. Pony steps first run SetCurrentPony, and any step with
    /// IsShowArrow then uses the child named "Arrow" in place of the object name. When no child
    /// matches, CurrentStepTrans becomes null and nothing more is shown. The arrow takes
    /// precedence, so a step with both IsShowArrow and IsShowFingerAnim shows the arrow and skips
    /// the finger animation.
    /// </summary>
    private void SetGuideState(GuideEventArgs currentGuideEventArgs)
    {
        if (currentGuideEventArgs.CurrentOperationStepName == "Pony")
        {
            SetCurrentPony();
        }
        if (currentGuideEventArgs.IsShowArrow)
        {
            currentGuideEventArgs.CurrentOperationObjectName = "Arrow";
        }
        CurrentStepTrans = transform.FindChild(currentGuideEventArgs.CurrentOperationObjectName);
        if (CurrentStepTrans == null)
        {
            return;
        }
        CurrentStepTrans.gameObject.SetActive(true);
        // Hides the node's own children so that only the arrow or finger animation chosen below is
        // turned on.
        SetAllChildVisible(CurrentStepTrans);

        if (currentGuideEventArgs.IsShowArrow)
        {
            SetCurrentArrow();
        }
        //因为之前已经全cloase掉了，所以直接打开就可以
        else if (currentGuideEventArgs.IsShowFingerAnim)
        {
            SetCurrentFingerAnim();
        }
    }

    /// <summary>
    /// Fills the pony panel for _currentGuideState and then pauses the loop, so the state cannot
    /// complete until the text has been on screen for a while. The pause is 1.5 s when clicking the
    /// pony advances the step, and the cached clip length when an arrow is shown.
    /// </summary>
    private void SetCurrentPony()
    {
        Pony.gameObject.SetActive(true);
        SetAllChildVisible(Pony, false);
        // Image1 and Image2 are turned back on only when both exist.
        if (Pony.FindChild("Image1") != null && Pony.FindChild("Image2") != null)
        {
            Pony.FindChild("Image1").gameObject.SetActive(true);
            Pony.FindChild("Image2").gameObject.SetActive(true);
        }
        // Next(1, 6) excludes 6, so one of Pony1 to Pony5 is picked.
        var randomIndex = new System.Random().Next(1, 6);
        //随机选择pony1-5中的某个pony
        var poinName = "Pony" + randomIndex;
        Pony.FindChild(poinName).gameObject.SetActive(true);

        string strMsg;
        switch (_currentGuideState)
        {
            case GuideState.WelcomePony:
                strMsg = LanguageService.GetFromFile("Guide", "Step1_Welcome", "欢迎来到农场物语！我是你的私人秘书Pony。我将帮助您了解关于农场的一切！");
                break;
            case GuideState.HarvestThreeWheatPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step2_HarvestWheat1", "小麦成熟了！点击农田来收获它们吧！");
                break;
            case GuideState.BuyThreeFieldPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step3_BuyFields1", "恭喜您升级了！赶紧来扩大生产规模吧！点击左下角的按钮打开商店页面去购买3块新的农田！");
                break;
            case GuideState.PlanThreeCornPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step4_PlantCorn1", "恭喜您获得了三块新农田！现在点击农田让我们来种植一些玉米！");
                break;
            case GuideState.DiamondSpeedUpThreeCornPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step5_SpeedCorn1", "等的不耐烦了么？使用钻石加速生产吧！");
                break;
            case GuideState.HarvestThreeCornPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step6_HarvestCorn", "玉米大丰收啦！快来收获这些玉米！");
                break;
            case GuideState.BuyAChickenHousePony:
                strMsg = LanguageService.GetFromFile("Guide", "Step7_BuildCoop1", "下面让我们开始建造一个鸡舍！点击左下角的按钮打开商店页面就可以看到鸡舍啦！");
                break;
            case GuideState.BuyThreeChicksPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step8_BuyChicken1", "鸡舍已经建好啦，真厉害！我们还需要三只鸡宝宝，点击鸡舍区域打开商店页面就可以购买可爱的鸡宝宝啦！");
                break;
            case GuideState.FeedThreeChicksPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step9_FeedChicken1", "这些鸡宝宝看起来很饿，赶紧用饲料喂饱它们吧！点击鸡舍区域打开喂养面板进行操作！");
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step10_SpeedChicken", "同样，使用钻石可以帮您迅速获得鸡宝宝们生产的鸡蛋哦！");
                break;
            case GuideState.HarvestEggsPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step11_HarvestEgg", "鸡蛋已经可以收获了，鸡宝宝们辛苦啦！拖动竹篮图标在鸡宝宝的位置滑动就可以收获这些鸡蛋啦！");
                break;
            case GuideState.BuyAFeedFactoryPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step12_BuildMill1", "恭喜您升级到3级！速度真快！现在我们需要一个饲料厂为鸡宝宝们生产饲料！点击左下角的按钮打开商店页面就可以看到饲料厂啦！");
                break;
            case GuideState.DiamondSpeedUpFeedFactoryPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step12_BuildMill3", "钻石也可以用来加速建筑物的建造哦，使用钻石来加速饲料厂的建造吧！");
                break;
            case GuideState.ProductionAChickenFeedPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step13_ProduceFeed1", "现在我们可以生产鸡饲料啦！点击饲料厂打开生产面板！");
                break;
            case GuideState.DiamondSpeedUpAChickenFeedPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step14_SpeedFeed", "鸡饲料的生产同样可以使用钻石进行加速哦！");
                break;
            case GuideState.HarvestAChickenFeedPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step15_HarvestFeed", "点击饲料厂收获这些鸡饲料吧！");
                break;
            case GuideState.OpenOrderSystemPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step16_Order1", "哇！升级到4级了！您的农场已经收到了新的订单，通过完成订单可以获得大量经验和金币哦，快来看看吧！");
                break;
            case GuideState.GuideOverPony:
                strMsg = LanguageService.GetFromFile("Guide", "Step16_Final", "现在您已经对农场有了一个初步的了解，以后的日子里请和Pony一起努力发展您的农场吧！");
                break;
            default:
                strMsg = string.Empty;
                break;
        }

        if (!string.IsNullOrEmpty(strMsg))
        {
            SetAllChildVisible(Pony.FindChild(poinName), true);
            Pony.FindChild(poinName).GetComponentInChildren<Text>().text = strMsg;
            var animator = Pony.FindChild(poinName).GetComponent<Animator>();
            if (animator != null)
            {
                // Pony1 and Pony3 play the left-side animation, and the other three play the
                // right-side one.
                if (randomIndex == 1 || randomIndex == 3)
                {
                    animator.Play("xszy_liaotiankuang_l");
                }
                else
                {
                    animator.Play("xszy_liaotiankuang_r");
                }
                // The clip length is read once, from the first pony shown that has an animator,
                // and reused for every later arrow-type pony step. If no animator is ever found it
                // stays 0, and the pause lasts only until the coroutine resumes.
                if (_ponyResponseWaitTime <= 0f)
                {
                    _ponyResponseWaitTime = animator.runtimeAnimatorController.animationClips[0].length;
                }
            }

        }

        //如果是需要指引箭头类型就让pony不能点击，反之就能点击
        Pony.GetComponent<Image>().raycastTarget = !CurrentGuideEventArgs.IsShowArrow;

        _currentAnimator = null;
        // The "go" child under the text is shown only when clicking the pony can advance the step,
        // matching the raycastTarget setting above.
        var tempTrans = Pony.FindChild(poinName + "/Text/go");
        if (tempTrans != null)
        {
            tempTrans.gameObject.SetActive(!CurrentGuideEventArgs.IsShowArrow);
        }
        if (CurrentGuideEventArgs.IsShowArrow)
        {
            WaitSecond(_ponyResponseWaitTime);
        }
        else
        {
            WaitSecond(1.5f);
        }
    }

    /// <summary>
    /// Turns on the child named by ArrowName inside the Arrow node; an empty name shows nothing.
    /// GuideMengBan is shown only when no pony is on screen, so pony steps that carry an arrow do
    /// not get it.
    /// </summary>
    private void SetCurrentArrow()
    {
        if (string.IsNullOrEmpty(CurrentGuideEventArgs.ArrowName))
        {
            return;
        }
        CurrentStepTrans.FindChild(CurrentGuideEventArgs.ArrowName).gameObject.SetActive(true);
        _currentAnimator = CurrentStepTrans.FindChild(CurrentGuideEventArgs.ArrowName).GetComponent<Animator>();

        //这里是留给UI编辑器使用的，现在直接关闭
        _currentAnimator = null;
        if (!CurrentGuideEventArgs.IsShowPony)
        {
            SetCurrentMengBan();
        }
    }

    /// <summary>
    /// Shows every child of the step node, then plays, on the Animator under its "FingerAnim"
    /// child, the animator state named after the object part of the guide state. For example,
    /// PlanThreeCornFingerAnim plays "PlanThreeCorn", so the animator controller needs a state with
    /// that exact name.
    /// </summary>
    private void SetCurrentFingerAnim()
    {
        SetAllChildVisible(CurrentStepTrans, true);

        _currentAnimator = CurrentStepTrans.FindChild("FingerAnim").GetComponentInChildren<Animator>();

        if (CurrentStepTrans != null)
        {
            _currentAnimator.Play(CurrentGuideEventArgs.CurrentOperationObjectName);
        }
    }
    //外界调用有点击操作调用的设置指引动画描述
    //如果外界有引导操作，就关闭描述
    //如果不是相应的操作就做出相应反馈
    public void BtnFingerAnimDescOnClick()
    {
        // While the step node is visible, most cases give the same reminder text. After the node
        // has been hidden, they report the work left instead. Example: with four id-0 buildings in
        // BuyThreeFieldFingerAnim, the count shown is 6 - 4 = 2. States without a case ignore the
        // click.
        switch (_currentGuideState)
        {
            case GuideState.HarvestThreeWheatFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    // The wheat count is the number of crop-0 fields that are still Ripe.
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreHarvest", "您还有{0}个{1}未收割，请拖动镰刀图标在{1}位置滑动进行收割")
                            .Replace("{0}", GetCountAboutAssignStateCrop(0, new[] { 3 }).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 0)));
                }
                break;
            case GuideState.BuyThreeFieldFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    // The count shown is six minus the current number of id-0 buildings, which
                    // matches the poll's completion test of exactly six.
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreBuilding", "您还有{0}个{1}未购买，请将{1}图标拖动至绿色区域进行购买")
                            .Replace("{0}", (6 - BuildingManager.GetBuildings(0).Length).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 0)));
                }
                break;
            case GuideState.PlanThreeCornFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    // The remaining plantings are 3 minus the crop-1 fields already in state 1, 2
                    // or 3. Example: one planted field gives 2.
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MorePlant", "您还有{0}个{1}未种植，请拖动{1}图标在农田位置滑动进行种植")
                            .Replace("{0}", (3 - GetCountAboutAssignStateCrop(1, new[] { 1, 2, 3 })).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 1)));
                }
                break;
            case GuideState.DiamondSpeedUpThreeCornFingerAnim:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.HarvestThreeCornFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreHarvest", "您还有{0}个{1}未收割，请拖动镰刀图标在{1}位置滑动进行收割")
                            .Replace("{0}", GetCountAboutAssignStateCrop(1, new[] { 3 }).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 1)));
                }
                break;
            case GuideState.BuyAChickenHouseFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreBuilding", "您还有{0}个{1}未购买，请将{1}图标拖动至绿色区域进行购买")
                            .Replace("{0}", "1")
                            .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 1)));
                }
                break;
            case GuideState.BuyThreeChicksFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    // The number shown is the count of id-0 animals in Hunger inside the first
                    // id-1 building.
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreChick", "您还有{0}个母鸡未购买，请将母鸡图标拖动至鸡舍区域进行购买")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Hunger }, 1, 0).ToString()));
                }
                break;
            case GuideState.FeedThreeChicksFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreFeed", "您还有{0}个母鸡未喂养，请将饲料图标拖动至鸡舍区域进行喂养")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Hunger }, 1, 0).ToString()));
                }
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreSpeed", "您还有{0}个{1}需要加速操作，请点击手指指引位置进行加速")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Full }, 1, 0).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "Livestock_" + 0)));
                }
                break;
            case GuideState.HarvestEggsFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreEgg", "您还有{0}个鸡蛋未收获，请拖动竹篮图标在鸡舍区域滑动进行收获")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Product }, 1, 0).ToString()));
                }
                break;

            case GuideState.BuyAFeedFactoryFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreBuilding", "您还有{0}个{1}未购买，请将{1}图标拖动至绿色区域进行购买")
                            .Replace("{0}", "1")
                            .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 14)));
                }
                break;

            case GuideState.DiamondSpeedUpFeedFactoryFingerAnim:
                if (CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                }
                else
                {
                    MessageBox.Show(
                        LanguageService
                            .GetFromFile("Guide", "MoreSpeed", "您还有{0}个{1}需要加速操作，请点击手指指引位置进行加速")
                            .Replace("{0}", "1")
                            .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 14)));
                }
                break;

            case GuideState.FeedFactoryGiftModelFingerAnim:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;

            case GuideState.ProductionAChickenFeedFingerAnim:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;

            case GuideState.DiamondSpeedUpAChickenFeedFingerAnim:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;

            case GuideState.HarvestAChickenFeedFingerAnim:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
        }
    }

    /// <summary>
    /// Shows the description panel with the text for _currentGuideState. When the state has no
    /// text, only the panel's "miaosu" child is hidden and the panel itself stays active.
    /// </summary>
    private void SetCurrentFingerAnimDesc(bool visible = true)
    {
        if (!visible)
        {
            FingerAnimDesc.gameObject.SetActive(false);
            return;
        }
        FingerAnimDesc.SetActive(true);
        string strMsg = string.Empty;
        switch (_currentGuideState)
        {
            case GuideState.HarvestThreeWheatFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step2_HarvestWheat2", "拖动镰刀图标在小麦位置滑动就可以收获它们啦！");
                break;
            case GuideState.BuyThreeFieldFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step3_BuyFields2", "将农田图标拖动至绿色区域就可以购买农田啦！");
                break;
            case GuideState.PlanThreeCornFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step4_PlantCorn2", "将玉米图标拖动至农田位置就可以种下玉米啦！种下一颗植物种子，可以获得2个对应的植物果实哦！");
                break;
            case GuideState.BuyAChickenHouseFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step7_BuildCoop2", "将鸡舍图标拖动至绿色区域，您就可以拥有一个鸡舍啦！");
                break;
            case GuideState.BuyThreeChicksFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step8_BuyChicken2", "将小鸡图标拖动至鸡舍位置就可以获得这些鸡宝宝啦！赶快把可爱的鸡宝宝拖入鸡舍吧！");
                break;
            case GuideState.FeedThreeChicksFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step9_FeedChicken2", "将饲料图标拖动至鸡宝宝的位置就可以喂饱它们啦！");
                break;
            case GuideState.BuyAFeedFactoryFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step12_BuildMill2", "将饲料厂图标拖动至绿色区域就可以成功拥有一个饲料厂！");
                break;
            case GuideState.FeedFactoryGiftModelFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step12_BuildMill4", "真是太棒了！饲料厂已经完工啦！");
                // Alpha 0 hides the panel background for this state only. This state's exit
                // handler sets the alpha back to 160/255.
                FingerAnimDesc.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                break;
            case GuideState.ProductionAChickenFeedFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step13_ProduceFeed2", "将鸡饲料图标拖动至空位上就可以开始生产鸡饲料啦！");
                break;
            case GuideState.DiamondSpeedUpAChickenFeedFingerAnim:
                strMsg = LanguageService.GetFromFile("Guide", "Step14_SpeedFeed", "鸡饲料的生产同样可以使用钻石进行加速哦！");
                break;
            // OpenOrderSystemSendOrder keeps strMsg empty, so it ends up on the same path as the
            // default case.
            case GuideState.OpenOrderSystemSendOrder:
                break;
            default:
                strMsg = string.Empty;
                break;
        }
        if (strMsg == string.Empty)
        {
            FingerAnimDesc.transform.FindChild("miaosu").gameObject.SetActive(false);
        }
        else
        {
            SetAllChildVisible(FingerAnimDesc.transform, true);
            var textCom = FingerAnimDesc.GetComponentInChildren<Text>();
            textCom.text = strMsg;
            // Each time text is set, the description's animator plays "xszy_miaoshukuang" from the
            // start again.
            var animator = FingerAnimDesc.GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("xszy_miaoshukuang");
            }
        }
    }

    /// <summary>
    /// Last touched scene object as the guide sees it. Polls check its tag ("building" or "animal")
    /// and its components, and clear it once it has been used; this class only ever assigns null to
    /// it.
    /// </summary>
    [HideInInspector]
    public static GameObject TouchTarget;

    private void SetCurrentMengBan()
    {
        GuideMengBan.SetActive(true);
    }

    /// <summary>
    /// Changes only the direct children, not deeper descendants, and hides them by default. An
    /// object with no children is left unchanged.
    /// </summary>
    private void SetAllChildVisible(Transform trans, bool visiable = false)
    {
        for (var i = 0; i < trans.childCount; i++)
        {
            trans.GetChild(i).gameObject.SetActive(visiable);
        }
    }

    /// <summary>
    /// Returns whether the given state is finished. For many states it also does the per-frame
    /// upkeep that holds the scene in shape: reselecting the target, lifting layers, relocking menu
    /// icons, reopening the store or rebuilding the step node. Pony steps mostly end on a pony
    /// click or a touch of the right object, Arrow steps end on their first poll, and finger steps
    /// end when the game data reaches an exact target count. GuideOver returns false, and any value
    /// without a case throws.
    /// </summary>
    private bool IsCurrentStateEnd(GuideState currentGuideState)
    {
        switch (currentGuideState)
        {
            case GuideState.Idle:
                // Idle advances itself here instead of going through Update's exit path, and saves
                // the next state as progress at once.
                _currentGuideState = _nextGuideState;
                GameDataManager.MyGameData.CurrentGuideStateNew = _currentGuideState;
                return true;
            case GuideState.WelcomePony:
                // _isPonyOnClick is set by BtnPonyOnClick and cleared only by the branches that
                // read it.
                if (_isPonyOnClick)
                {
                    _isPonyOnClick = false;
                    return true;
                }
                break;
            case GuideState.HarvestThreeWheatPony:
                // Selects the first Ripe field that is already on GuideLayer, without opening its
                // menu. The step completes when TouchTarget is the Ripe field at index 0.
                SetSelectBuilding(0, new[] { 3 }, "GuideLayer", false, true);
                if (IsTouchBuildingAtAssignState(0, new[] { 3 }, 0, string.Empty, true))
                {
                    return true;
                }
                break;
            case GuideState.HarvestThreeWheatArrow:
                // Arrow steps end on their first poll, so unless a pause is active they last one
                // frame after entry.
                return true;
            case GuideState.HarvestThreeWheatFingerAnim:
                // On every frame this keeps the Ripe field selected with its menu open, keeps Ripe
                // and Harvest fields (3, 4) on GuideLayer and returns Idel fields to Building. A
                // touch on a Ripe field other than index 0 shows the remaining-count message. The
                // step ends when exactly three id-0 fields are Idel.
                SetSelectBuilding(0, new[] { 3 }, "GuideLayer", true, true);
                FieldMoveToOtherLayerDeal(0, "GuideLayer", new[] { 3, 4 });
                FieldMoveToOtherLayerDeal(0, "Building", new[] { 0 });
                IsTouchBuildingAtAssignState(0, new[] { 3 }, 0,
                    LanguageService
                        .GetFromFile("Guide", "MoreHarvest", "您还有{0}个{1}未收割，请拖动镰刀图标在{1}位置滑动进行收割")
                        .Replace("{0}", GetCountAboutAssignStateCrop(0, new[] { 3 }).ToString())
                        .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 0)), true);
                if (AssignCountFieldIsAssignState(3, 0, 0))
                {
                    return true;
                }
                break;
            case GuideState.LevelUpToTwo:
                // Needs both a level of 2 or higher and the closed-UI flag, and the flag is
                // consumed on success.
                if (GameDataManager.MyGameData.Level >= 2 && IsCloseLevepUpUi)
                {
                    IsCloseLevepUpUi = false;
                    return true;
                }
                break;

            case GuideState.BuyThreeFieldPony:
                if (_isPonyOnClick)
                {
                    _isPonyOnClick = false;
                    return true;
                }
                break;
            // Ends as soon as the store is open.
            case GuideState.BuyThreeFieldArrow:
                if (StoreController.IsExpand)
                {
                    return true;
                }
                break;
            // On every frame this copies the icon and arrow of item 0 on BuildingPage into the
            // guide canvas and reopens the store with StoreController.Show(0, 0) if it was closed.
            // When exactly six id-0 buildings exist, it closes the store, destroys the copies and
            // ends.
            case GuideState.BuyThreeFieldFingerAnim:
                _addGoodsName = "ChickenCoop";
                MoveImageToBtnStoreParent("BuildingPage", 0, -260.0f, 64.0f);
                if (!StoreController.IsExpand)
                {
                    StoreController.Show(0, 0);
                }
                if (BuildingManager.GetBuildings(0).Length == 6)
                {
                    if (StoreController.IsExpand)
                    {
                        StoreController.Hide();
                    }
                    DestoryIconAndArrow();
                    return true;
                }
                break;

            case GuideState.PlanThreeCornPony:
                // Selects the first Idel field on GuideLayer, without opening its menu or moving
                // the camera. The step completes on a touch of the Idel field at index 0.
                SetSelectBuilding(0, new[] { 0 }, "GuideLayer", false, false);
                if (IsTouchBuildingAtAssignState(0, new[] { 0 }, 0, string.Empty, true))
                {
                    return true;
                }
                break;
            case GuideState.PlanThreeCornArrow:
                return true;
            case GuideState.PlanThreeCornFingerAnim:
                // Keeps the Idel field selected with its menu open, leaves only menu icon 1 usable
                // and returns planted fields (1, 2, 3) to Building. It ends when exactly three
                // fields are not Idel and icon 1 reports no Sweep, and it hides the menu if it is
                // shown.
                SetSelectBuilding(0, new[] { 0 }, "GuideLayer", true, true);
                SetLockMenu(new[] { 1 });
                FieldMoveToOtherLayerDeal(0, "Building", new[] { 1, 2, 3 });
                if (AssignCountFieldIsNotAssignState(3, 0, 0) && !SectorMenuController.Instance.Icons[1].GetComponent<SectorButtonController>().Sweep)
                {
                    if (SectorMenuController.Shown)
                    {
                        SectorMenuController.Hide();
                    }
                    return true;
                }
                break;

            case GuideState.DiamondSpeedUpThreeCornPony:
                // Selects and focuses the first growing field (1 or 2) on GuideLayer. A touch on a
                // growing field other than index 0 shows the tip string passed here.
                SetSelectBuilding(0, new[] { 1, 2 }, "GuideLayer", false, true);
                if (IsTouchBuildingAtAssignState(0, new[] { 1, 2 }, 0, "请按箭头指示操作", true))
                {
                    return true;
                }
                break;
            case GuideState.DiamondSpeedUpThreeCornArrow:
                return true;
            case GuideState.DiamondSpeedUpThreeCornFingerAnim:
                // Consumes touches on the growing field at index 0 and shows the remaining count
                // for touches on other growing fields. It rebuilds the step node when the menu is
                // open but the node is hidden, and returns Ripe fields to Building. With exactly
                // three Ripe fields it deselects TouchController's selected building and ends.
                IsTouchBuildingAtAssignState(0, new[] { 1, 2 }, 0,
                    LanguageService
                        .GetFromFile("Guide", "MoreSpeed", "您还有{0}个{1}需要加速操作，请点击手指指引位置进行加速")
                        .Replace("{0}", GetCountAboutAssignStateCrop(1, new[] { 1, 2 }).ToString())
                        .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 1)), true);
                SetSelectBuilding(0, new[] { 1, 2 }, "GuideLayer", true, true);
                if (SectorMenuController.Shown && !CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    SetCurrentGuideArgs(_currentGuideState);
                }
                FieldMoveToOtherLayerDeal(0, "Building", new[] { 3 });
                if (AssignCountFieldIsAssignState(3, 0, 3))
                {
                    if (TouchController.Init.SelectedBuilding != null)
                    {
                        TouchController.Init.SelectedBuilding.UnSelect();
                    }
                    return true;
                }
                break;

            case GuideState.HarvestThreeCornPony:
                SetSelectBuilding(0, new[] { 3 }, "GuideLayer", false, true);
                if (IsTouchBuildingAtAssignState(0, new[] { 3 }, 0, string.Empty, true))
                {
                    return true;
                }
                break;
            case GuideState.HarvestThreeCornArrow:
                return true;
            case GuideState.HarvestThreeCornFingerAnim:
                IsTouchBuildingAtAssignState(0, new[] { 3 }, 0,
                    LanguageService
                        .GetFromFile("Guide", "MoreHarvest", "您还有{0}个{1}未收割，请拖动镰刀图标在{1}位置滑动进行收割")
                        .Replace("{0}", GetCountAboutAssignStateCrop(1, new[] { 3 }).ToString())
                        .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 1)), true);
                SetSelectBuilding(0, new[] { 3 }, "GuideLayer", true, true);
                FieldMoveToOtherLayerDeal(0, "GuideLayer", new[] { 3, 4 });
                FieldMoveToOtherLayerDeal(0, "Building", new[] { 0 });
                // Ends when six fields are Idel and menu icon 0 is no longer active in the
                // hierarchy.
                if (AssignCountFieldIsAssignState(6, 0, 0) && !SectorMenuController.Instance.Icons[0].gameObject.activeInHierarchy)
                {
                    return true;
                }
                break;

            case GuideState.BuyAChickenHousePony:
                if (_isPonyOnClick)
                {
                    _isPonyOnClick = false;
                    return true;
                }
                break;
            case GuideState.BuyAChickenHouseArrow:
                if (StoreController.IsExpand)
                {
                    // Once the store is open, StoreController.Show(0, 1) is called and the step
                    // ends. The following finger step drags item 1 of BuildingPage.
                    StoreController.Show(0, 1);
                    return true;
                }
                break;
            case GuideState.BuyAChickenHouseFingerAnim:
                // Writes back the camera position saved on entry, on every frame, which holds the
                // camera still during the drag.
                _worldCamera.localPosition = _vecWorldCamera;
                _addGoodsName = "ChickenCoop";
                MoveImageToBtnStoreParent("BuildingPage", 1, -264.0f, 64.0f);
                if (!StoreController.IsExpand)
                {
                    StoreController.Show(0, 1);
                }
                // Ends when exactly one id-1 building exists.
                if (BuildingManager.GetBuildings(1).Length == 1)
                {
                    if (StoreController.IsExpand)
                    {
                        StoreController.Hide();
                    }
                    DestoryIconAndArrow();
                    return true;
                }
                break;

            case GuideState.BuyThreeChicksPony:
                if (StoreController.IsExpand)
                {
                    // Sets _currentGuideState to the finger step before returning true. Update
                    // therefore runs that step's exit handler, which closes the store and restores
                    // the tabs, instead of this pony's exit handler with its save. _nextGuideState
                    // still holds the successor computed when this pony step was entered, and
                    // Update advances to it as usual.
                    _currentGuideState = GuideState.BuyThreeChicksFingerAnim;
                    return true;
                }
                break;
            case GuideState.BuyThreeChicksArrow:
                return true;
            case GuideState.BuyThreeChicksFingerAnim:
                _worldCamera.localPosition = _vecWorldCamera;
                _addGoodsName = "Chick";
                MoveImageToBtnStoreParent("AnimalPage", 0, -259.0f, 72.0f);
                if (!StoreController.IsExpand)
                {
                    StoreController.Show(1, 0);
                }
                // Ends when exactly three id-0 animals in the first id-1 building are in Hunger. A
                // fourth such animal would keep the step open.
                if (AssignCountAnimalIsAssignState(1, 3, 0, new[] { AnimalState.Hunger }))
                {
                    if (StoreController.IsExpand)
                    {
                        StoreController.Hide();
                    }
                    DestoryIconAndArrow();
                    TouchTarget = null;
                    return true;
                }
                break;

            case GuideState.FeedThreeChicksPony:
                // Completes on a touch of a building whose Id is 1 or of any animal. TouchTarget
                // is cleared whatever was touched, so an unmatched touch does not carry over to
                // the next frame.
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        TouchTarget = null;
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null)
                    {
                        TouchTarget = null;
                        return true;
                    }
                }
                TouchTarget = null;
                break;
            case GuideState.FeedThreeChicksArrow:
                return true;
            case GuideState.FeedThreeChicksFingerAnim:
                // Animals in Full or Product go to "AnimalsFull" and animals in Hunger go to
                // GuideLayer, on every frame, so the layer always tracks each animal's current
                // state.
                AnimalMoveToOtherLayerDeal(1, 0, "AnimalsFull", new[] { AnimalState.Full, AnimalState.Product });
                AnimalMoveToOtherLayerDeal(1, 0, "GuideLayer", new[] { AnimalState.Hunger });
                // While the menu is open, its Bar is hidden and only icon 1 is left usable. The
                // step node is rebuilt if it has been hidden and icon 1 reports no Sweep.
                if (SectorMenuController.Shown)
                {
                    SectorMenuController.Instance.Bar.SetActive(false);
                    SetLockMenu(new[] { 1 });
                    if (!CurrentStepTrans.gameObject.activeInHierarchy && !SectorMenuController.Instance.Icons[1].GetComponent<SectorButtonController>().Sweep)
                    {
                        SetCurrentGuideArgs(_currentGuideState);
                    }
                }
                // Ends when exactly three id-0 animals are Full or Product and icon 1 reports no
                // Sweep.
                if (AssignCountAnimalIsAssignState(1, 3, 0, new[] { AnimalState.Full, AnimalState.Product }) && !SectorMenuController.Instance.Icons[1].GetComponent<SectorButtonController>().Sweep)
                {
                    if (CurrentStepTrans.gameObject.activeInHierarchy)
                    {
                        CurrentStepTrans.gameObject.SetActive(false);
                    }
                    return true;
                }
                // Whenever the menu is closed, building id 1 is selected again so that its menu
                // reopens.
                if (!SectorMenuController.Shown)
                {
                    TouchController.Init.SelectedBuilding = BuildingManager.GetBuildings(1)[0];
                    TouchController.Init.SetSelectBoxCollider();
                    TouchController.Init.SelectedBuilding.Select();
                }
                break;

            case GuideState.DiamondSpeedUpThreeChicksProductionPony:
                // Completes on a touch of a Full animal or of a building whose Id is 1.
                // TouchTarget is not cleared in this branch.
                if (TouchTarget != null)
                {
                    if (TouchTarget.tag == "animal")
                    {
                        var animal = TouchTarget.GetComponent<AnimalController>();
                        if (animal.State == AnimalState.Full)
                        {
                            return true;
                        }
                    }
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionArrow:
                return true;
            case GuideState.DiamondSpeedUpThreeChicksProductionFingerAnim:
                // -1 matches no icon index, so every sector menu icon is greyed out and locked.
                SetLockMenu(new[] { -1 });
                if (!CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    SetCurrentGuideArgs(_currentGuideState);
                }
                // A touch on an animal that is not yet in Product rebuilds the step node, and the
                // touch is then discarded.
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (animal != null && animal.State != AnimalState.Product)
                    {
                        SetCurrentGuideArgs(_currentGuideState);
                    }
                    TouchTarget = null;
                }
                // Ends once exactly three id-0 animals are in Product, and hides the menu if it is
                // shown.
                AnimalMoveToOtherLayerDeal(1, 0, "AnimalsFull", new[] { AnimalState.Product });
                if (AssignCountAnimalIsAssignState(1, 3, 0, new[] { AnimalState.Product }))
                {
                    if (SectorMenuController.Shown)
                    {
                        SectorMenuController.Hide();
                    }
                    return true;
                }
                // If the menu's Bar is inactive, the menu is hidden. If no menu background shows,
                // the first Full animal is passed to TouchController.Init.AnimalSelect.
                if (!SectorMenuController.Instance.Bar.activeInHierarchy)
                {
                    SectorMenuController.Hide();
                }
                if (!SectorMenuController.Instance.IsMenuBgShow())
                {
                    var animals = BuildingManager.GetBuildings(1)[0].GetComponentsInChildren<AnimalController>();
                    foreach (var animal in animals)
                    {
                        if (animal.State != AnimalState.Full)
                        {
                            continue;
                        }
                        TouchController.Init.AnimalSelect(animal);
                        break;
                    }
                }
                break;

            case GuideState.HarvestEggsPony:
                // Completes on a touch of a building whose Id is 1 or of an animal in Product. The
                // touch is kept.
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null && animal.State == AnimalState.Product)
                    {
                        return true;
                    }
                }
                break;
            case GuideState.HarvestEggsArrow:
                return true;
            case GuideState.HarvestEggsFingerAnim:
                // Rebuilds the step node when it is hidden while the menu is open, or when an
                // animal in Product is touched. Only icon 0 stays usable, the enclosure menu is
                // reopened when closed, and animals in Hunger go to "AnimalsHunger". Ends with
                // exactly three id-0 animals back in Hunger.
                if (SectorMenuController.Shown && !CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    SetCurrentGuideArgs(_currentGuideState);
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (animal != null && animal.State == AnimalState.Product)
                    {
                        SetCurrentGuideArgs(_currentGuideState);
                    }
                    TouchTarget = null;
                }
                SetLockMenu(new[] { 0 });
                if (!SectorMenuController.Shown)
                {
                    TouchController.Init.SelectedBuilding = BuildingManager.GetBuildings(1)[0];
                    TouchController.Init.SetSelectBoxCollider();
                    TouchController.Init.SelectedBuilding.Select();
                }
                AnimalMoveToOtherLayerDeal(1, 0, "AnimalsHunger", new[] { AnimalState.Hunger });
                if (AssignCountAnimalIsAssignState(1, 3, 0, new[] { AnimalState.Hunger }))
                {
                    return true;
                }
                break;

            case GuideState.LevelUpToThree:
                // Same pattern as LevelUpToTwo, with level 3 as the threshold.
                if (GameDataManager.MyGameData.Level >= 3 && IsCloseLevepUpUi)
                {
                    IsCloseLevepUpUi = false;
                    return true;
                }
                break;

            case GuideState.BuyAFeedFactoryPony:
                if (_isPonyOnClick)
                {
                    _isPonyOnClick = false;
                    return true;
                }
                break;
            case GuideState.BuyAFeedFactoryArrow:
                // Once the store is open, StoreController.Show(2, 0) is called and the step ends.
                if (StoreController.IsExpand)
                {
                    StoreController.Show(2, 0);
                    return true;
                }
                break;
            case GuideState.BuyAFeedFactoryFingerAnim:
                // Same drag pattern, using item 0 of BuildingPage and StoreController.Show(2, 0).
                // It ends when exactly one id-14 building exists, and also hides the sector menu.
                _worldCamera.localPosition = _vecWorldCamera;
                _addGoodsName = "FeedMill";
                MoveImageToBtnStoreParent("BuildingPage", 0, -264.0f, 64.0f);
                if (!StoreController.IsExpand)
                {
                    StoreController.Show(2, 0);
                }
                if (BuildingManager.GetBuildings(14).Length == 1)
                {
                    if (StoreController.IsExpand)
                    {
                        StoreController.Hide();
                    }
                    if (SectorMenuController.Shown)
                    {
                        SectorMenuController.Hide();
                    }
                    DestoryIconAndArrow();
                    return true;
                }
                break;

            case GuideState.DiamondSpeedUpFeedFactoryPony:
                // Completes on a touch of a building whose Id is 14, after setting the sector
                // menu's scale back to 1. Any other touch is dropped.
                if (TouchTarget != null)
                {
                    if (TouchTarget.tag == "building")
                    {
                        var build = TouchTarget.GetComponent<BuildingProperty>();
                        if (build != null && build.Id == 14)
                        {
                            TouchTarget = null;
                            SectorMenuController.Instance.transform.localScale = new Vector3(1, 1, 1);
                            return true;
                        }
                    }
                    TouchTarget = null;
                }
                break;
            case GuideState.DiamondSpeedUpFeedFactoryArrow:
                return true;
            case GuideState.DiamondSpeedUpFeedFactoryFingerAnim:
                // Reopens the menu of the id-14 building when it is closed and hides the step node
                // while no menu background shows. It ends when the single id-14 building has a
                // ConstructionController whose IsComplete returns true.
                if (!SectorMenuController.Shown)
                {
                    TouchController.Init.SelectedBuilding = BuildingManager.GetBuildings(14)[0];
                    TouchController.Init.SelectedBuilding.Select();
                }
                if (!SectorMenuController.Instance.IsMenuBgShow() && CurrentStepTrans != null)
                {
                    CurrentStepTrans.gameObject.SetActive(false);
                }
                if (BuildingManager.GetBuildings(14).Length == 1
                    && BuildingManager.GetBuildings(14)[0].GetComponent<ConstructionController>() != null
                    && BuildingManager.GetBuildings(14)[0].GetComponent<ConstructionController>().IsComplete())
                {
                    if (SectorMenuController.Shown)
                    {
                        SectorMenuController.Hide();
                    }
                    return true;
                }
                break;

            case GuideState.FeedFactoryGiftModelFingerAnim:
                // Ends once the first id-14 building no longer has a ConstructionController
                // component, so at least one id-14 building must exist here.
                if (BuildingManager.GetBuildings(14)[0].GetComponent<ConstructionController>() == null)
                {
                    if (SectorMenuController.Shown)
                    {
                        SectorMenuController.Hide();
                    }
                    return true;
                }
                break;

            case GuideState.ProductionAChickenFeedPony:
                // Completes on a touch of a building whose Id is 14, and keeps the touch.
                if (TouchTarget != null && TouchTarget.tag == "building")
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (build != null && build.Id == 14)
                    {
                        return true;
                    }
                }
                break;
            case GuideState.ProductionAChickenFeedArrow:
                return true;
            case GuideState.ProductionAChickenFeedFingerAnim:
                // While the building is not producing, the step node is rebuilt if hidden and
                // ExpandFactory is greyed out and disabled. Once IsProducing is true, every icon
                // is locked, the step node is hidden and the step ends when CollectionUIAnimation
                // has exactly two children.
                if (!SectorMenuController.Shown)
                {
                    TouchController.Init.SelectedBuilding = BuildingManager.GetBuildings(14)[0];
                    TouchController.Init.SetSelectBoxCollider();
                    TouchController.Init.SelectedBuilding.Select();
                }
                if (SectorMenuController.Shown && !CurrentStepTrans.gameObject.activeInHierarchy
                    && !BuildingManager.GetBuildings(14)[0].GetComponent<ProducingListController>().IsProducing)
                {
                    SetCurrentGuideArgs(_currentGuideState);
                }
                if (BuildingManager.GetBuildings(14)[0].GetComponent<ProducingListController>().IsProducing)
                {
                    SetLockMenu(new[] { -1 });
                    if (CurrentStepTrans.gameObject.activeInHierarchy)
                    {
                        CurrentStepTrans.gameObject.SetActive(false);
                    }
                    if (CollectionUIAnimation.childCount == 2)
                    {
                        return true;
                    }
                }
                else
                {
                    SectorMenuController.Instance.ListBoundPanel.transform.FindChild("ExpandFactory").GetComponent<Image>().GreyOut();
                    SectorMenuController.Instance.ListBoundPanel.transform.FindChild("ExpandFactory").GetComponent<Button>().enabled = false;
                }
                break;

            case GuideState.DiamondSpeedUpAChickenFeedPony:
                // Completes on a touch of a building whose Id is 14. Any touch is cleared whether
                // or not it matched.
                if (TouchTarget != null)
                {
                    if (TouchTarget.tag == "building")
                    {
                        var build = TouchTarget.GetComponent<BuildingProperty>();
                        if (build != null && build.Id == 14)
                        {
                            TouchTarget = null;
                            return true;
                        }
                    }
                    TouchTarget = null;
                }
                break;
            case GuideState.DiamondSpeedUpAChickenFeedArrow:
                return true;
            case GuideState.DiamondSpeedUpAChickenFeedFingerAnim:
                // Keeps the menu open, locks every icon and rebuilds the step node when it is
                // hidden or when building Id 14 is touched. It ends when the single id-14 building
                // has exactly one completed product; until then ExpandFactory stays greyed out and
                // disabled.
                if (!SectorMenuController.Shown)
                {
                    TouchController.Init.SelectedBuilding = BuildingManager.GetBuildings(14)[0];
                    TouchController.Init.SetSelectBoxCollider();
                    TouchController.Init.SelectedBuilding.Select();
                }
                SetLockMenu(new[] { -1 });
                if (SectorMenuController.Shown && !CurrentStepTrans.gameObject.activeInHierarchy)
                {
                    SetCurrentGuideArgs(_currentGuideState);
                }
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (build != null && build.Id == 14)
                    {
                        SetCurrentGuideArgs(_currentGuideState);
                    }
                    TouchTarget = null;
                }
                var speedUpFactorys = BuildingManager.GetBuildings(14);
                if (speedUpFactorys.Length == 1)
                {
                    var plc = speedUpFactorys[0].GetComponent<ProducingListController>();
                    if (plc != null && plc.ProductCompletedList.Count == 1)
                    {
                        if (SectorMenuController.Shown)
                        {
                            SectorMenuController.Hide();
                        }
                        return true;
                    }
                    SectorMenuController.Instance.ListBoundPanel.transform.FindChild("ExpandFactory").GetComponent<Image>().GreyOut();
                    SectorMenuController.Instance.ListBoundPanel.transform.FindChild("ExpandFactory").GetComponent<Button>().enabled = false;
                }
                break;

            case GuideState.HarvestAChickenFeedPony:
                // Ends on a touch of building Id 14 or, with no such touch, when no completed
                // products remain and CollectionUIAnimation has more than two children.
                if (TouchTarget != null)
                {
                    if (TouchTarget.tag == "building")
                    {
                        var build = TouchTarget.GetComponent<BuildingProperty>();
                        if (build != null && build.Id == 14)
                        {
                            TouchTarget = null;
                            return true;
                        }
                    }
                    TouchTarget = null;
                }
                var harvestFactorys = BuildingManager.GetBuildings(14);
                if (harvestFactorys.Length == 1)
                {
                    var plc = harvestFactorys[0].GetComponent<ProducingListController>();
                    if (plc != null && plc.ProductCompletedList.Count == 0 && CollectionUIAnimation.transform.childCount > 2)
                    {
                        return true;
                    }
                }
                break;
            case GuideState.HarvestAChickenFeedArrow:
                return true;
            case GuideState.HarvestAChickenFeedFingerAnim:
                // Touches are discarded here. The step ends when no completed products remain and
                // CollectionUIAnimation is back to exactly two children.
                TouchTarget = null;
                var harvestedFactorys = BuildingManager.GetBuildings(14);
                if (harvestedFactorys.Length == 1)
                {
                    var plc = harvestedFactorys[0].GetComponent<ProducingListController>();
                    if (plc != null && plc.ProductCompletedList.Count == 0 && CollectionUIAnimation.transform.childCount == 2)
                    {
                        return true;
                    }
                }
                break;
            case GuideState.LevelUpToFour:
                // Unlike the other level-up steps, no level is checked; the closed-UI flag alone
                // completes this step.
                if (IsCloseLevepUpUi)
                {
                    IsCloseLevepUpUi = false;
                    return true;
                }
                break;

            case GuideState.OpenOrderSystemPony:
                // Focuses the board on every frame. SetTheFirstOrder runs only after a touch on
                // building Id 33, because it moves an order out of its container. When the order
                // canvas is not found it returns false, and because the touch is kept, it is tried
                // again on later frames.
                SetWorldCamera(_gongGaoPai.GetComponent<BuildingProperty>());
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 33 && SetTheFirstOrder())
                    {
                        return true;
                    }
                }
                break;
            case GuideState.OpenOrderSystemArrow:
                // Needs the order click flag and a successful return of the order to its
                // container, and the flag is reset only on success.
                if (IsOrderOnClick && SetFirstOrderBack())
                {
                    IsOrderOnClick = false;
                    return true;
                }
                break;
            case GuideState.OpenOrderSystemShowOrderDetail:
                // Completes while IsOrderDetailOnCick is true, and clears IsOrderSendOnClick so
                // that the send step starts with that flag false.
                if (IsOrderDetailOnCick)
                {
                    IsOrderSendOnClick = false;
                    return true;
                }
                break;
            case GuideState.OpenOrderSystemSendOrder:
                if (IsOrderSendOnClick)
                {
                    IsOrderSendOnClick = false;
                    return true;
                }
                break;
            case GuideState.GuideOverPony:
                // Returns the board to Building on every frame and completes on a pony click.
                MoveAssignTransformToAssignLayer(_gongGaoPai.transform, "Building");
                if (_isPonyOnClick)
                {
                    _isPonyOnClick = false;
                    return true;
                }
                break;
            case GuideState.GuideOver:
                break;
            default:
                // Every GuideState value needs a case, because an unlisted one throws on its first
                // poll.
                throw new ArgumentOutOfRangeException();
        }
        return false;
    }

    /// <summary>
    /// 外界用按键点击情况调用
    /// 背景跳跳下标现实之后，未点击背景，直接点击按钮反馈
    /// </summary>
    /// <returns></returns>
    public static bool IsResponseOnClickEvent()
    {
        // Lets other code ask whether a click on TouchTarget is allowed. It switches on the saved
        // CurrentGuideStateNew rather than the instance field, so it works without a
        // GuideController reference. During a pause every click is refused. A refused click
        // usually shows a reminder or the remaining count, GuideOver allows everything, and an
        // unlisted state throws.
        if (!(_isUpdateCanDo))
        {
            return false;
        }

        switch (GameDataManager.MyGameData.CurrentGuideStateNew)
        {
            case GuideState.Idle:
                break;
            case GuideState.WelcomePony:
                break;
            case GuideState.HarvestThreeWheatPony:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    if (TouchTarget.tag == "building" && fieldCtl != null && fieldCtl.State == (int)FieldState.Ripe)
                    {
                        // Only the Ripe field at index 0 of the id-0 buildings is accepted,
                        // compared by GameObject name.
                        var factoryBuildings = BuildingManager.GetBuildings(0);
                        if (TouchTarget.name == factoryBuildings[0].name)
                        {
                            return true;
                        }
                    }
                }

                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.HarvestThreeWheatArrow:
                break;
            case GuideState.HarvestThreeWheatFingerAnim:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    if (TouchTarget.tag == "building" && fieldCtl != null && fieldCtl.State == (int)FieldState.Ripe)
                    {
                        return true;
                    }
                }

                MessageBox.Show(
                    LanguageService
                        .GetFromFile("Guide", "MoreHarvest", "您还有{0}个{1}未收割，请拖动镰刀图标在{1}位置滑动进行收割")
                        .Replace("{0}", GetCountAboutAssignStateCrop(0, new int[] { 3 }).ToString())
                        .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 0)));
                break;


            case GuideState.LevelUpToTwo:
                break;

            case GuideState.BuyThreeFieldPony:
                break;
            case GuideState.BuyThreeFieldArrow:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            // Clicks are always refused here, and the message gives six minus the current id-0
            // building count.
            case GuideState.BuyThreeFieldFingerAnim:
                MessageBox.Show(
                    LanguageService
                        .GetFromFile("Guide", "MoreBuilding", "您还有{0}个{1}未购买，请将{1}图标拖动至绿色区域进行购买")
                        .Replace("{0}", (6 - BuildingManager.GetBuildings(0).Length).ToString())
                        .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 0)));
                break;

            case GuideState.PlanThreeCornPony:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    if (TouchTarget.tag == "building" && fieldCtl != null && fieldCtl.State == (int)FieldState.Idel)
                    {
                        var farmBuildings = BuildingManager.GetBuildings(0);
                        if (TouchTarget.name == farmBuildings[0].name)
                        {
                            return true;
                        }
                    }
                }

                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.PlanThreeCornArrow:
                break;
            case GuideState.PlanThreeCornFingerAnim:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    // Also requires the field's BuildingProperty to be Selected, which the poll
                    // keeps true for the chosen Idel field.
                    if (TouchTarget.tag == "building" && fieldCtl != null && fieldCtl.State == (int)FieldState.Idel && build != null && build.Selected)
                    {
                        return true;
                    }
                }

                MessageBox.Show(
                    LanguageService
                        .GetFromFile("Guide", "MorePlant", "您还有{0}个{1}未种植，请拖动{1}图标在农田位置滑动进行种植")
                        .Replace("{0}", (3 - GetCountAboutAssignStateCrop(1, new[] { 1, 2, 3 })).ToString())
                        .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 1)));
                break;

            case GuideState.DiamondSpeedUpThreeCornPony:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    if (TouchTarget.tag == "building" && fieldCtl != null)
                    {
                        if (fieldCtl.State == (int)FieldState.GrowUpOne || fieldCtl.State == (int)FieldState.GrowUpTwo)
                        {
                            var factoryBuildings = BuildingManager.GetBuildings(0);
                            if (TouchTarget.name == factoryBuildings[0].name)
                            {
                                return true;
                            }
                        }
                    }
                }

                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.DiamondSpeedUpThreeCornArrow:
                break;
            case GuideState.DiamondSpeedUpThreeCornFingerAnim:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    if (TouchTarget.tag == "building" && fieldCtl != null)
                    {
                        if (fieldCtl.State == (int)FieldState.GrowUpOne ||
                            fieldCtl.State == (int)FieldState.GrowUpTwo)
                        {
                            return true;
                        }
                    }
                }

                MessageBox.Show(LanguageService
                            .GetFromFile("Guide", "MoreSpeed", "您还有{0}个{1}需要加速操作，请点击手指指引位置进行加速")
                            .Replace("{0}", GetCountAboutAssignStateCrop(1, new int[] { 1, 2 }).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 1)));
                break;

            case GuideState.HarvestThreeCornPony:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    if (TouchTarget.tag == "building" && fieldCtl != null && fieldCtl.State == (int)FieldState.Ripe)
                    {
                        var factoryBuildings = BuildingManager.GetBuildings(0);
                        if (TouchTarget.name == factoryBuildings[0].name)
                        {
                            return true;
                        }
                    }
                }

                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.HarvestThreeCornArrow:
                break;
            case GuideState.HarvestThreeCornFingerAnim:
                if (TouchTarget != null)
                {
                    var fieldCtl = TouchTarget.GetComponent<FieldController>();
                    if (TouchTarget.tag == "building" && fieldCtl != null && fieldCtl.State == (int)FieldState.Ripe)
                    {
                        return true;
                    }
                }

                MessageBox.Show(LanguageService
                            .GetFromFile("Guide", "MoreHarvest", "您还有{0}个{1}未收割，请拖动镰刀图标在{1}位置滑动进行收割")
                            .Replace("{0}", GetCountAboutAssignStateCrop(1, new int[] { 3 }).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "goods_" + 1)));
                break;

            case GuideState.BuyAChickenHousePony:
                break;
            case GuideState.BuyAChickenHouseArrow:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.BuyAChickenHouseFingerAnim:
                // The reminder appears while the step node is visible, and the remaining-count
                // text once the node has been hidden.
                MessageBox.Show(CurrentStepTrans.gameObject.activeInHierarchy ?
                    LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作") :
                    LanguageService
                            .GetFromFile("Guide", "MoreBuilding", "您还有{0}个{1}未购买，请将{1}图标拖动至绿色区域进行购买")
                            .Replace("{0}", "1")
                            .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 1)));
                break;

            case GuideState.BuyThreeChicksPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }

                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.BuyThreeChicksArrow:
                break;
            case GuideState.BuyThreeChicksFingerAnim:
                MessageBox.Show(CurrentStepTrans.gameObject.activeInHierarchy ?
                    LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作") :
                    LanguageService
                            .GetFromFile("Guide", "MoreChick", "您还有{0}个母鸡未购买，请将母鸡图标拖动至鸡舍区域进行购买")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Hunger }, 1, 0).ToString()));
                break;

            case GuideState.FeedThreeChicksPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null)
                    {
                        return true;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.FeedThreeChicksArrow:
                break;
            case GuideState.FeedThreeChicksFingerAnim:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null && animal.State == AnimalState.Hunger)
                    {
                        return true;
                    }
                }
                MessageBox.Show(CurrentStepTrans.gameObject.activeInHierarchy ?
                    LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作") :
                    LanguageService
                            .GetFromFile("Guide", "MoreFeed", "您还有{0}个母鸡未喂养，请将饲料图标拖动至鸡舍区域进行喂养")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Hunger }, 1, 0).ToString()));
                break;

            case GuideState.DiamondSpeedUpThreeChicksProductionPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null && animal.State == AnimalState.Full)
                    {
                        return true;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.DiamondSpeedUpThreeChicksProductionArrow:
                break;

            case GuideState.DiamondSpeedUpThreeChicksProductionFingerAnim:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null && animal.State == AnimalState.Full)
                    {
                        return true;
                    }
                }
                MessageBox.Show(CurrentStepTrans.gameObject.activeInHierarchy ?
                    LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作") :
                    LanguageService
                            .GetFromFile("Guide", "MoreSpeed", "您还有{0}个{1}需要加速操作，请点击手指指引位置进行加速")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Full }, 1, 0).ToString())
                            .Replace("{1}", LanguageService.GetFromFile("Name", "Livestock_" + 0)));
                break;
            case GuideState.HarvestEggsPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null && animal.State == AnimalState.Product)
                    {
                        return true;
                    }
                }

                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.HarvestEggsArrow:
                break;
            case GuideState.HarvestEggsFingerAnim:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 1)
                    {
                        return true;
                    }
                }
                if (TouchTarget != null)
                {
                    var animal = TouchTarget.GetComponent<AnimalController>();
                    if (TouchTarget.tag == "animal" && animal != null && animal.State == AnimalState.Product)
                    {
                        return true;
                    }
                }
                MessageBox.Show(CurrentStepTrans.gameObject.activeInHierarchy ?
                    LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作") :
                    LanguageService
                            .GetFromFile("Guide", "MoreEgg", "您还有{0}个鸡蛋未收获，请拖动竹篮图标在鸡舍区域滑动进行收获")
                            .Replace("{0}", GetCountAboutAssignStateAnimal(0, new[] { AnimalState.Product }, 1, 0).ToString()));
                break;

            case GuideState.LevelUpToThree:
                break;

            case GuideState.BuyAFeedFactoryPony:
                break;
            case GuideState.BuyAFeedFactoryArrow:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.BuyAFeedFactoryFingerAnim:
                MessageBox.Show(CurrentStepTrans.gameObject.activeInHierarchy ?
                    LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作") :
                    LanguageService
                            .GetFromFile("Guide", "MoreBuilding", "您还有{0}个{1}未购买，请将{1}图标拖动至绿色区域进行购买")
                            .Replace("{0}", "1")
                            .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 14)));
                break;

            case GuideState.DiamondSpeedUpFeedFactoryPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 14)
                    {
                        return true;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;

            case GuideState.DiamondSpeedUpFeedFactoryArrow:
                break;

            case GuideState.DiamondSpeedUpFeedFactoryFingerAnim:
                MessageBox.Show(CurrentStepTrans.gameObject.activeInHierarchy ?
                    LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作") :
                    LanguageService
                            .GetFromFile("Guide", "MoreSpeed", "您还有{0}个{1}需要加速操作，请点击手指指引位置进行加速")
                            .Replace("{0}", "1")
                            .Replace("{1}", LanguageService.GetFromFile("Name", "building_" + 14)));
                break;

            case GuideState.FeedFactoryGiftModelFingerAnim:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 14)
                    {
                        return true;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;

            case GuideState.ProductionAChickenFeedPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 14)
                    {
                        return true;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.ProductionAChickenFeedArrow:
                break;

            case GuideState.ProductionAChickenFeedFingerAnim:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 14)
                    {
                        return true;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;

            case GuideState.DiamondSpeedUpAChickenFeedPony:
                break;

            case GuideState.DiamondSpeedUpAChickenFeedArrow:
                break;

            // A refused click shows no message in this state.
            case GuideState.DiamondSpeedUpAChickenFeedFingerAnim:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 14)
                    {
                        return true;
                    }
                }
                break;

            case GuideState.HarvestAChickenFeedPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 14)
                    {
                        // A touch on building Id 14 without exactly one completed product is
                        // refused without a message.
                        var plc = TouchTarget.GetComponent<ProducingListController>();
                        if (plc != null && plc.ProductCompletedList.Count == 1)
                        {
                            return true;
                        }
                        return false;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;

            case GuideState.HarvestAChickenFeedArrow:
                break;
            case GuideState.HarvestAChickenFeedFingerAnim:
                break;
            case GuideState.LevelUpToFour:
                break;
            case GuideState.OpenOrderSystemPony:
                if (TouchTarget != null)
                {
                    var build = TouchTarget.GetComponent<BuildingProperty>();
                    if (TouchTarget.tag == "building" && build != null && build.Id == 33)
                    {
                        return true;
                    }
                }
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.OpenOrderSystemArrow:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
            case GuideState.OpenOrderSystemShowOrderDetail:
                break;
            case GuideState.OpenOrderSystemSendOrder:
                break;
            case GuideState.GuideOverPony:
                break;
            case GuideState.GuideOver:
                // After the tutorial, every click is allowed.
                return true;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return false;
    }

    /// <summary>
    /// 外界调用Pony的点击事件返回
    /// 如果当前状态不是Pony可点击状态就做出相应的反馈
    /// </summary>
    public void BtnPonyOnClick()
    {
        // A pony click is recorded only outside a pause, so clicks during a pony's opening delay
        // are lost. In pony steps that end through another touch, the reminder is also shown, but
        // the flag is still set and stays set until a state that reads it clears it.
        if (_isUpdateCanDo)
        {
            _isPonyOnClick = true;
        }
        switch (_currentGuideState)
        {
            case GuideState.HarvestThreeWheatPony:
            case GuideState.PlanThreeCornPony:
            case GuideState.DiamondSpeedUpThreeCornPony:
            case GuideState.HarvestThreeCornPony:
            case GuideState.BuyThreeChicksPony:
            case GuideState.FeedThreeChicksPony:
            case GuideState.DiamondSpeedUpThreeChicksProductionPony:
            case GuideState.HarvestEggsPony:
            case GuideState.DiamondSpeedUpFeedFactoryPony:
            case GuideState.ProductionAChickenFeedPony:
            case GuideState.DiamondSpeedUpAChickenFeedPony:
            case GuideState.HarvestAChickenFeedPony:
            case GuideState.OpenOrderSystemPony:
                MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongAnimation", "新手指引期间，请按照指引动画进行操作"));
                break;
        }
    }

    /// <summary>
    /// Click flags for the order steps. This class only reads and resets them.
    /// </summary>
    [HideInInspector]
    public static bool IsOrderOnClick;
    public static bool IsOrderDetailOnCick;
    /// <summary>
    /// Raised before every save made by this class and never lowered here.
    /// </summary>
    [HideInInspector]
    public static bool CanSaveData;
    [HideInInspector]
    public static bool CanBuildingHere;

    //点击发送这些玉米
    public static bool IsOrderSendOnClick { get; internal set; }

    /// <summary>
    /// 外界调用点击相机操作
    /// 如果当前指引有图层上交互操作，就无法移动相机
    /// </summary>
    /// <returns></returns>
    public static bool CanMoveCanera()
    {
        // Camera dragging is refused only in the four store-drag finger steps, judged from the
        // saved progress state.
        switch (GameDataManager.MyGameData.CurrentGuideStateNew)
        {
            case GuideState.BuyThreeFieldFingerAnim:
                return false;
            case GuideState.BuyThreeChicksFingerAnim:
                return false;
            case GuideState.BuyAChickenHouseFingerAnim:
                return false;
            case GuideState.BuyAFeedFactoryFingerAnim:
                return false;
            default:
                return true;
        }
    }
    /// <summary>
    /// 设置指定建筑id的指定索引数据为选中状态
    /// </summary>
    /// <param name="buildingID"></param>
    /// <param name="index"></param>
    /// <param name="targetLayerName"></param>
    private void SelectIndexBuilding(int buildingID, int index, string targetLayerName = "")
    {
        // Selects the building at index and deselects all others with that id; an index outside
        // the array, such as -1, deselects all of them. Only the selected building is passed
        // targetLayerName.
        var buildings = BuildingManager.GetBuildings(buildingID);
        for (var i = 0; i < buildings.Length; i++)
        {
            if (i == index)
            {
                buildings[i].SelectBuiding(true);
                buildings[i].MoveHoToAssignLayer(targetLayerName);
            }
            else
            {
                buildings[i].SelectBuiding(false);
            }
        }
    }

    /// <summary>
    /// Picks the first building of the id whose FieldController state is in stateList and whose
    /// layer is targetLayerName's layer, so the fields must already have been lifted to that layer.
    /// It selects that building through SelectIndexBuilding and TouchController, focuses the camera
    /// if asked, and opens its menu when showMenu is set and no menu is shown. With no match, the
    /// selection stays as it was.
    /// </summary>
    private void SetSelectBuilding(int buildingID, int[] stateList, string targetLayerName = "", bool showMenu = false, bool needFocusCamera = true)
    {
        var buildings = BuildingManager.GetBuildings(buildingID);
        for (var i = 0; i < buildings.Length; i++)
        {
            var fieldCtl = buildings[i].GetComponent<FieldController>();
            //找到第一个index为0的农田，默认选中
            if (fieldCtl != null && stateList.Contains(fieldCtl.State) && buildings[i].gameObject.layer == LayerMask.NameToLayer(targetLayerName))
            {
                SelectIndexBuilding(buildingID, i, targetLayerName);
                TouchController.Init.SelectedBuilding = buildings[i];
                TouchController.Init.SetSelectBoxCollider();
                if (needFocusCamera)
                {
                    SetWorldCamera(buildings[i]);
                }
                if (showMenu && !SectorMenuController.Shown)
                {
                    TouchController.Init.SelectedBuilding.Select();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Reparents assignTrans, or BtnStore by default, under target. It then restores the local
    /// position and scale the transform had under its old parent, so it keeps the same local
    /// placement in the new one.
    /// </summary>
    private void SetAssignTransformInTarget(GameObject target, Transform assignTrans = null)
    {
        if (assignTrans == null)
        {
            assignTrans = BtnStore.transform;
        }
        var temporaryPosition = assignTrans.localPosition;
        var temporaryScale = assignTrans.localScale;
        //重组店铺按钮，将店铺按钮父级节点更换到农场中按钮的父级节点下
        assignTrans.SetParent(target.transform, false);
        assignTrans.localPosition = temporaryPosition;
        assignTrans.localScale = temporaryScale;


    }

    /// <summary>
    /// Sets the layer of each listed building and of its active descendants;
    /// GetComponentsInChildren skips inactive objects by default. A null or empty building array
    /// returns at once, an empty indexList changes nothing, and an index past the end of the array
    /// throws.
    /// </summary>
    private void MoveAssignBuildingToAssignLayer(int buildingId, string layerName, int[] indexList)
    {
        var buildings = BuildingManager.GetBuildings(buildingId);
        if (buildings == null || buildings.Length == 0)
            return;
        foreach (var index in indexList)
        {
            var trans = buildings[index].GetComponentsInChildren<Transform>();
            foreach (var tempTrans in trans)
            {
                if (tempTrans.gameObject.layer != LayerMask.NameToLayer(layerName))
                {
                    tempTrans.gameObject.layer = LayerMask.NameToLayer(layerName);
                }
            }
        }
    }

    /// <summary>
    /// 地块特殊处理
    /// 若是地块处于指定状态，将该地块层级值放在指定的图层值上
    /// 否则将地块的层级值放到building图层值上
    /// </summary>
    /// <param name="buildingId">地块id</param>
    /// <param name="layerName">指定图层值</param>
    /// <param name="stateList">指定地块状态</param>
    private void FieldMoveToOtherLayerDeal(int buildingId, string layerName, int[] stateList)
    {
        // Moves every field of the id whose state is in stateList to layerName. Fields in other
        // states keep their current layer, so moving them back takes a separate call, as the polls
        // make with the Building layer. Example: {3, 4} lifts Ripe and Harvest fields.
        var buildings = BuildingManager.GetBuildings(buildingId);
        for (var i = 0; i < buildings.Length; i++)
        {
            var fieldCtl = buildings[i].GetComponent<FieldController>();
            if ((fieldCtl != null) && (stateList.Contains(fieldCtl.State)))
            {
                MoveAssignBuildingToAssignLayer(buildingId, layerName, new[] { i });
            }
        }
    }

    /// <summary>
    /// Focusing works by making the building TouchController's selected building and turning on its
    /// auto focus. A null building is ignored, which covers GetComponent&lt;BuildingProperty&gt;()
    /// finding nothing.
    /// </summary>
    private void SetWorldCamera(BuildingProperty building)
    {
        if (building == null)
        {
            return;
        }
        TouchController.Init.SelectedBuilding = building;
        TouchController.Init.SetAutoFocus(true);
    }

    /// <summary>
    /// Focuses the first id-0 field in fieldState, and also matches cropId unless it is -1. If no
    /// field matches, the camera is not moved.
    /// </summary>
    private void SetWorldCameraFocusAssignField(int fieldState, int cropId = -1)
    {
        {
            var buildings = BuildingManager.GetBuildings(0);
            if (buildings == null || buildings.Length == 0)
                return;
            foreach (var t in buildings)
            {
                var fieldBase = t.GetComponent<FieldController>();
                if (fieldBase == null || fieldBase.State != fieldState)
                {
                    continue;
                }
                if (cropId != -1 && fieldBase.CropId != cropId)
                {
                    continue;
                }
                SetWorldCamera(t.GetComponent<BuildingProperty>());

                break;
            }
        }
    }

    /// <summary>
    /// Sets targetTrans and its active descendants to the layer, skipping any that are already on
    /// it.
    /// </summary>
    private void MoveAssignTransformToAssignLayer(Transform targetTrans, string layerName)
    {
        var trans = targetTrans.GetComponentsInChildren<Transform>();
        foreach (var tempTrans in trans)
        {
            if (tempTrans.gameObject.layer != LayerMask.NameToLayer(layerName))
            {
                tempTrans.gameObject.layer = LayerMask.NameToLayer(layerName);
            }
        }
    }

    /// <summary>
    /// 指定动物建筑指定数量的指定索引动物是指定状态
    /// </summary>
    /// <param name="buildingId">动物建筑id</param>
    /// <param name="animalCount">动物数</param>
    /// <param name="animalId">动物id</param>
    /// <param name="animalStates">动物指定状态</param>
    /// <param name="buildingIndex">动物建筑索引</param>
    /// <returns></returns>
    private bool AssignCountAnimalIsAssignState(int buildingId, int animalCount, int animalId, AnimalState[] animalStates, int buildingIndex = 0)
    {
        // Counts animals of animalId whose state is in animalStates inside the building at
        // buildingIndex, and requires an exact match. Example: three Hunger chicks against
        // animalCount 3 gives true, while four gives false. No buildings gives false.
        var buildings = BuildingManager.GetBuildings(buildingId);
        if (buildings != null && buildings.Length >= 1)
        {
            var animals = buildings[buildingIndex].GetComponentsInChildren<AnimalController>();
            var count = 0;
            foreach (var animal in animals)
            {
                if ((animal.AnimalID == animalId) && animalStates.Contains(animal.State))
                {
                    count++;
                }
            }
            if (count == animalCount)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 动物层级特殊处理
    /// 若是动物处于指定状态，将该动物层级值放在指定的图层值上
    /// </summary>
    /// <param name="buildingId">动物的建筑id</param>
    /// <param name="animalId">动物id</param>
    /// <param name="layerName">指定的图层值</param>
    /// <param name="animalStateList">指定动物状态</param>
    /// <param name="buildingIndex">动物建筑索引</param>
    private void AnimalMoveToOtherLayerDeal(int buildingId, int animalId, string layerName, AnimalState[] animalStateList, int buildingIndex = 0)
    {
        // With no buildings nothing moves. buildingIndex must be within the array.
        var buildings = BuildingManager.GetBuildings(buildingId);
        if (buildings != null && buildings.Length >= 1)
        {
            var animals = buildings[buildingIndex].GetComponentsInChildren<AnimalController>();
            foreach (var animal in animals)
            {
                if ((animal.AnimalID == animalId) && animalStateList.Contains(animal.State))
                {
                    MoveAssignTransformToAssignLayer(animal.transform, layerName);
                }
            }
        }
    }

    /// <summary>
    /// 点击UI判断是否是点击了指定建筑id,指定索引，指定地块状态的地块
    /// 是的话，返回true
    /// 不是的话，返回false
    /// </summary>
    /// <param name="buildingId"></param>
    /// <param name="stateList"></param>
    /// <param name="buildingIndex"></param>
    /// <returns></returns>
    private static bool IsTouchBuildingAtAssignState(int buildingId, int[] stateList, int buildingIndex = -1, string tipsMsg = "", bool needClearTarget = true)
    {
        // A touch counts only if it is a building-tagged field in one of the listed states, its
        // BuildingProperty Id equals buildingId, and its name matches the building at
        // buildingIndex. A matching field at another index shows tipsMsg and clears the touch, and
        // any other touch stays in TouchTarget. With the default index of -1 the result is always
        // false.
        if (TouchTarget == null)
        {
            return false;
        }
        if (TouchTarget.tag == "building")
        {
            var fieldCtl = TouchTarget.GetComponent<FieldController>();
            var buildCtl = TouchTarget.GetComponent<BuildingProperty>();
            if (fieldCtl != null && stateList.Contains(fieldCtl.State) && buildCtl.Id == buildingId)
            {
                var buildings = BuildingManager.GetBuildings(buildingId);
                if (buildings != null && buildingIndex != -1)
                {
                    if (buildings[buildingIndex].gameObject.name == TouchTarget.name)
                    {
                        if (needClearTarget)
                        {
                            TouchTarget = null;
                        }
                        return true;
                    }
                    if (!string.IsNullOrEmpty(tipsMsg))
                    {
                        MessageBox.Show(tipsMsg);
                    }
                    if (needClearTarget)
                    {
                        TouchTarget = null;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Called on every frame of the store-drag steps, and hides the store item's own Icon and Arrow
    /// each time. CanvasGuideUiParent's child count picks the path: 0 creates the copies, 2 keeps
    /// them positioned and refreshed, and any other count does only the hiding.
    /// </summary>
    private void MoveImageToBtnStoreParent(string page, int index, float offsetX = -264.0f, float offsetY = 64.0f)
    {
        {
            var targetTrans = StoreController.Init.transform.FindChild("Background/" + page + "/Viewport/Content").GetChild(index);
            targetTrans.FindChild("Icon").gameObject.SetActive(false);
            targetTrans.FindChild("Arrow").gameObject.SetActive(false);
            if (CanvasGuideUiParent.transform.childCount == 2)
            {
                var arrowTrans = CanvasGuideUiParent.transform.FindChild("Arrow").GetComponent<Image>();
                arrowTrans.gameObject.SetActive(true);
                var iconTrans = CanvasGuideUiParent.transform.FindChild("Icon").GetComponent<Image>();
                iconTrans.enabled = true;
                iconTrans.transform.localPosition = new Vector3(offsetX, offsetY, 0);
                // The step node is rebuilt when it has been hidden and the copied icon's
                // BuildingIconController is not Selected.
                if (!CurrentStepTrans.gameObject.activeInHierarchy && !storeIcon.GetComponent<BuildingIconController>().Selected)
                {
                    SetCurrentGuideArgs(_currentGuideState);
                }
                var parentTrans = StoreController.Init.transform.FindChild("Background/" + page + "/Viewport/Content");
                // Disables the BuildingIconController of every other item on the page, so only the
                // guided item keeps an enabled controller.
                for (var i = 0; i < parentTrans.transform.childCount; i++)
                {
                    if (i != index && parentTrans.transform.GetChild(i).GetComponentInChildren<BuildingIconController>() != null)
                    {
                        parentTrans.transform.GetChild(i).GetComponentInChildren<BuildingIconController>().enabled = false;
                    }
                }
            }
            //防止微乱uiCanvas下有了图标，再次移动又生成一个出来
            else if (CanvasGuideUiParent.transform.childCount == 0)
            {
                var trans = StoreController.Init.transform.FindChild("Background/" + page + "/Viewport/Content").GetChild(index);
                // Instantiate appends "(Clone)" to the copies' names, so they are renamed to Icon
                // and Arrow below for the FindChild lookups here and in DestoryIconAndArrow.
                storeIcon = Instantiate(trans.FindChild("Icon"));
                var storeArrow = Instantiate(trans.FindChild("Arrow"));
                storeIcon.gameObject.SetActive(true);
                storeArrow.gameObject.SetActive(true);
                storeIcon.parent = CanvasGuideUiParent.transform;
                storeArrow.parent = CanvasGuideUiParent.transform;
                storeIcon.transform.localScale = new Vector3(1, 1, 1);
                storeArrow.transform.localScale = new Vector3(1, 1, 1);
                storeIcon.transform.localPosition = new Vector3(offsetX, offsetY, 0);
                // The arrow copy sits at a fixed local position of (-150, 32), whatever offsets
                // are passed.
                storeArrow.transform.localPosition = new Vector3(-150, 32, 0);
                storeIcon.name = "Icon";
                storeArrow.name = "Arrow";
                var scrollViewCtr = StoreController.Init.transform.FindChild("Background/" + page).GetComponent<ScrollRect>();
                // Remembers the page so that SetStoreTabResponse can find its ScrollRect, which is
                // disabled here while the copies are shown.
                this.page = page;
                if (scrollViewCtr != null)
                {
                    scrollViewCtr.enabled = false;
                }
                var parentTrans = StoreController.Init.transform.FindChild("Background/" + page + "/Viewport/Content");
                for (var i = 0; i < parentTrans.transform.childCount; i++)
                {
                    if (i != index && parentTrans.transform.GetChild(i).GetComponentInChildren<BuildingIconController>() != null)
                    {
                        parentTrans.transform.GetChild(i).GetComponentInChildren<BuildingIconController>().enabled = false;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Store page name last recorded by MoveImageToBtnStoreParent and read by SetStoreTabResponse.
    /// </summary>
    string page = string.Empty;
    /// <summary>
    /// Removes both copies with DestroyImmediate, so the canvas is back to zero children within the
    /// same frame and the next drag step creates fresh copies.
    /// </summary>
    private void DestoryIconAndArrow()
    {
        while (true)
        {
            if (CanvasGuideUiParent.transform.childCount == 2)
            {
                DestroyImmediate(CanvasGuideUiParent.transform.FindChild("Arrow").gameObject);
                DestroyImmediate(CanvasGuideUiParent.transform.FindChild("Icon").gameObject);
                break;
            }
        }
    }

    /// <summary>
    /// Runs on every frame in several polls. Icons whose index is in indexList are un-greyed, given
    /// a BoxCollider and have any text longer than three characters blanked. All other icons are
    /// greyed out and flagged Lock and DoLock, with an active Lock text blanked. {-1} matches no
    /// index and locks every icon, and icon 0's Amount is hidden and its Lock child shown in every
    /// case.
    /// </summary>
    private void SetLockMenu(int[] indexList)
    {
        for (var i = 0; i < SectorMenuController.Instance.Icons.Count; i++)
        {
            if (indexList.Contains(i))
            {
                var img = SectorMenuController.Instance.Icons[i].GetComponent<Image>();
                img.UnGreyOut();
                img.gameObject.AddComponent<BoxCollider>();
                var textCom = SectorMenuController.Instance.Icons[i].GetComponentsInChildren<Text>();
                if (textCom != null)
                {
                    foreach (var tempTextCom in textCom)
                    {
                        if (tempTextCom.text.Length > 3)
                        {
                            tempTextCom.text = string.Empty;
                        }
                    }
                }
            }
            else
            {
                var img = SectorMenuController.Instance.Icons[i].GetComponent<Image>();
                img.GreyOut();
                SectorMenuController.Instance.Icons[i].GetComponent<SectorButtonController>().Lock = true;
                SectorMenuController.Instance.Icons[i].GetComponent<SectorButtonController>().DoLock = true;
                var lockTrans = SectorMenuController.Instance.Icons[i].transform.FindChild("Lock");
                if (lockTrans.gameObject.activeInHierarchy)
                {
                    lockTrans.GetComponent<Text>().text = string.Empty;
                }
            }
        }

        //特殊处理种子的显示隐藏
        SectorMenuController.Instance.Icons[0].transform.FindChild("Amount").gameObject.SetActive(false);
        SectorMenuController.Instance.Icons[0].transform.FindChild("Lock").gameObject.SetActive(true);
    }

    /// <summary>
    /// Lifts the order at child index OrderIndex out of OrderContainer into the panel and positions
    /// it with anchoredPosition3D, where x = 171 + OrderIndex * 250 = 671 for OrderIndex 2 and y =
    /// 446. It also shows the panel's FingerAnimDesc with its text. Returns false when OrderCanvas
    /// or the panel cannot be found.
    /// </summary>
    private bool SetTheFirstOrder()
    {
        if (GameObject.Find("OrderCanvas") == null)
        {
            return false;
        }
        _orderSystem = GameObject.Find("OrderCanvas").transform.FindChild("Mask/Orders/Panel");

        if (_orderSystem == null)
        {
            return false;
        }
        var fingerAnim = _orderSystem.FindChild("FingerAnimDesc");
        fingerAnim.gameObject.SetActive(true);
        _theFirstOrder = _orderSystem.FindChild("LeftBoard/OrderContainer").GetChild(OrderIndex);

        if (_theFirstOrder == null)
        {
            return false;
        }

        _theFirstOrder.parent = _orderSystem;
        _theFirstOrder.localScale = new Vector3(1, 1, 1);
        var rectTransForm = _theFirstOrder.GetComponent<RectTransform>();
        rectTransForm.anchoredPosition = new Vector2(0, 1);
        rectTransForm.anchoredPosition3D = new Vector3(171 + OrderIndex * 250, 446, 0);
        var textCom = fingerAnim.GetComponentInChildren<Text>();
        if (textCom != null)
        {
            textCom.text = LanguageService.GetFromFile("Guide", "Step16_Order12", "已经有一个订单可以马上发送啦！点击就可以查看这个订单啦！");
        }


        return true;
    }

    /// <summary>
    /// Reverses SetTheFirstOrder: the order goes back into OrderContainer at sibling index
    /// OrderIndex, at position (0, 6, 0). Returns false if the panel or the order was never found.
    /// </summary>
    private bool SetFirstOrderBack()
    {
        if (_orderSystem == null)
        {
            return false;
        }

        _orderSystem.FindChild("FingerAnimDesc").gameObject.SetActive(true);
        if (_theFirstOrder == null)
        {
            return false;
        }
        _theFirstOrder.parent = _orderSystem.FindChild("LeftBoard/OrderContainer");
        _theFirstOrder.localScale = new Vector3(1, 1, 1);
        var rectTransForm = _theFirstOrder.GetComponent<RectTransform>();
        rectTransForm.anchoredPosition = new Vector2(0, 1);
        rectTransForm.anchoredPosition3D = new Vector3(0, 6, 0);
        rectTransForm.transform.SetSiblingIndex(OrderIndex);
        return true;
    }

    /// <summary>
    /// Moves Details to sibling index 6, so it draws after its earlier siblings, and turns off its
    /// raycasts. SetOrderDetailBack restores index 3 and the raycasts.
    /// </summary>
    private void SetOrderDetail()
    {
        if (_orderSystem == null)
        {
            return;
        }

        _orderSystem.FindChild("Details").SetSiblingIndex(6);
        if (_orderSystem.FindChild("Details").GetComponent<Image>() != null)
        {
            _orderSystem.FindChild("Details").GetComponent<Image>().raycastTarget = false;
        }
        var fingerAnim = _orderSystem.FindChild("FingerAnimDesc");
        var textCom = fingerAnim.GetComponentInChildren<Text>();
        if (textCom != null)
        {
            textCom.text = LanguageService.GetFromFile("Guide", "Step16_Order13", "这个订单只需要2个小麦哦~赶快点击该按钮完成订单获取奖励吧！~");
        }
    }

    /// <summary>
    /// Besides restoring Details, it moves FingerAnimDesc to index 6 and hides that panel's
    /// "miaosu" child.
    /// </summary>
    private void SetOrderDetailBack()
    {
        if (_orderSystem == null)
        {
            return;
        }

        _orderSystem.FindChild("FingerAnimDesc").SetSiblingIndex(6);

        _orderSystem.FindChild("Details").SetSiblingIndex(3);
        if (_orderSystem.FindChild("Details").GetComponent<Image>() != null)
        {
            _orderSystem.FindChild("Details").GetComponent<Image>().raycastTarget = true;
        }
        _orderSystem.FindChild("FingerAnimDesc").FindChild("miaosu").gameObject.SetActive(false);
    }

    private void SetOrderSend()
    {
        if (_orderSystem == null)
        {
            return;
        }

        _orderSystem.FindChild("BtnSend").SetSiblingIndex(6);

    }

    /// <summary>
    /// Moves the panel's FingerAnimDesc to index 6 and hides it, which closes the order part of the
    /// tutorial.
    /// </summary>
    private void SetOrderSendBack()
    {
        if (_orderSystem == null)
        {
            return;
        }

        _orderSystem.FindChild("FingerAnimDesc").SetSiblingIndex(6);
        _orderSystem.FindChild("FingerAnimDesc").gameObject.SetActive(false);

    }
    /// <summary>
    /// 获取对应状态下的农田是否已经对应数量
    /// </summary>
    /// <param name="fieldCount"></param>
    /// <param name="fieldId"></param>
    /// <param name="fieldState"></param>
    /// <returns></returns>
    private bool AssignCountFieldIsAssignState(int fieldCount, int fieldId, int fieldState)
    {
        // Exact count of buildings with id fieldId whose FieldController state equals fieldState.
        // Example: (6, 0, 0) is true only when exactly six fields are Idel.
        int tempCount = 0;
        var buildings = BuildingManager.GetBuildings(fieldId);
        foreach (var tempBuilding in buildings)
        {
            var fieldCom = tempBuilding.GetComponent<FieldController>();
            if (fieldCom != null && fieldCom.State == fieldState)
            {
                tempCount++;
            }
        }
        return tempCount == fieldCount;
    }

    private bool AssignCountFieldIsNotAssignState(int fieldCount, int fieldId, int fieldState)
    {
        // Counterpart that counts fields not in fieldState; buildings without a FieldController
        // are not counted. Example: (3, 0, 0) with three planted fields and three Idel fields
        // gives true.
        int tempCount = 0;
        var buildings = BuildingManager.GetBuildings(fieldId);
        foreach (var tempBuilding in buildings)
        {
            var fieldCom = tempBuilding.GetComponent<FieldController>();
            if (fieldCom != null && fieldCom.State != fieldState)
            {
                tempCount++;
            }
        }
        return tempCount == fieldCount;
    }

    /// <summary>
    /// 获取对应农作物id数目
    /// </summary>
    /// <param name="cropID"></param>
    /// <returns></returns>
    private static int GetCountAboutAssignStateCrop(int cropID, int[] stateList)
    {
        // Counts id-0 fields holding cropID whose state is in stateList. The message builders
        // subtract it from a target, for example 3 - 1 = 2 fields left to plant.
        var buildings = BuildingManager.GetBuildings(0);
        FieldController fieldCtl = null;
        var tempCount = 0;
        for (var i = 0; i < buildings.Length; i++)
        {
            fieldCtl = buildings[i].GetComponent<FieldController>();
            if ((fieldCtl != null) && fieldCtl.CropId == cropID && stateList.Contains(fieldCtl.State))
            {
                tempCount++;
            }
        }

        return tempCount;
    }
    private static int GetCountAboutAssignStateAnimal(int animalID, AnimalState[] stateList, int buildingID, int buildingIndex = 0)
    {
        var buildings = BuildingManager.GetBuildings(buildingID);
        var tempCount = 0;
        // The bounds check makes an out-of-range buildingIndex return 0 instead of throwing.
        if (buildings != null && buildings.Length >= buildingIndex + 1)
        {
            var animals = buildings[buildingIndex].GetComponentsInChildren<AnimalController>();

            foreach (var animal in animals)
            {
                if ((animal.AnimalID == animalID) && stateList.Contains(animal.State))
                {
                    tempCount++;
                }
            }
        }
        return tempCount;
    }

    /// <summary>
    /// Raises CanSaveData and then calls GameDataManager.SaveData, leaving the flag raised.
    /// </summary>
    private void SaveDataAtGuide()
    {
        CanSaveData = true;
        GameDataManager.SaveData();
    }

    private void SetStoreTabResponse(bool isResponse)
    {
        // Enables or disables every tab Button under Background/Tabs. The ScrollRect of the
        // recorded page is re-enabled whichever value is passed. During a drag step,
        // MoveImageToBtnStoreParent disables it again when it creates the copies.
        var parentTrans = StoreController.Init.transform.FindChild("Background/Tabs");
        for (var i = 0; i < parentTrans.childCount; i++)
        {
            if (parentTrans.GetChild(i).GetComponent<Button>() != null)
            {
                parentTrans.GetChild(i).GetComponent<Button>().enabled = isResponse;
            }
        }
        var scrollViewCtr = StoreController.Init.transform.FindChild("Background/" + page).GetComponent<ScrollRect>();
        if (scrollViewCtr != null)
        {
            scrollViewCtr.enabled = true;
        }
    }

    private void GuideIsEnd()
    {
        //调整生产面板位置
        var trans = SectorMenuController.Instance.transform;
        trans.SetParent(OwnerUi.transform, false);
        trans.localPosition = Vector3.zero;
        trans.localScale = Vector3.one;
        CollectionUIAnimation.SetParent(OwnerUi.transform, false);
        CollectionUIAnimation.localPosition = Vector3.zero;
        CollectionUIAnimation.localScale = Vector3.one;
        CollectionUIAnimation.SetSiblingIndex(3);
        trans.SetSiblingIndex(5);
    }


    /// <summary>
    /// Plain data holder shared through the static CurrentGuideEventArgs.
    /// CurrentOperationObjectName is the child name looked up under the guide root, and
    /// CurrentOperationStepName is Pony, Arrow, FingerAnim or empty.
    /// </summary>
    public class GuideEventArgs
    {
        public GuideState State;
        public bool IsShowPony;
        public bool IsShowArrow;
        public bool IsShowFingerAnim;
        public bool IsShowMengBan;
        public bool IsShowFingerAnimDesc;
        public string CurrentOperationObjectName;
        public string CurrentOperationStepName;
        public Vector2 ShaderPositionVec2;
        public float ShaderSize;
        public string ArrowName;
    }

    /// <summary>
    /// Integer values compared against FieldController.State through casts. The numeric arrays
    /// passed to the field helpers use the same values, for example {3} for Ripe and {1, 2} for the
    /// two growth stages.
    /// </summary>
    private enum FieldState
    {
        Idel = 0,
        GrowUpOne = 1,
        GrowUpTwo = 2,
        Ripe = 3,
        Harvest = 4
    }

    [HideInInspector]
    private string _addGoodsName = string.Empty;
    /// <summary>
    /// Stays 0 until the first pony animator is read. SetCurrentPony fills it only while it is
    /// still 0 or below.
    /// </summary>
    private float _ponyResponseWaitTime = 0;
    /// <summary>
    /// Description panel toggled by SetCurrentFingerAnimDesc. Its Image color is made transparent
    /// for the gift step and restored in that step's exit handler.
    /// </summary>
    public GameObject FingerAnimDesc;
    private bool _isPonyOnClick = false;
    /// <summary>
    /// Last icon copy made by MoveImageToBtnStoreParent. Its BuildingIconController.Selected value
    /// decides whether the step node is rebuilt.
    /// </summary>
    private Transform storeIcon;

    /// <summary>
    /// Its child count serves as a completion signal in the chicken-feed production and harvest
    /// polls. GuideIsEnd moves it under OwnerUi.
    /// </summary>
    public Transform CollectionUIAnimation;

    private Vector3 _vecWorldCamera;
    /// <summary>
    /// Order panel found by SetTheFirstOrder. The other order helpers return without doing anything
    /// while it is null.
    /// </summary>
    private Transform _orderSystem;
    /// <summary>
    /// The order lifted out of its container, kept so that SetFirstOrderBack can return it to the
    /// same index.
    /// </summary>
    private Transform _theFirstOrder;

    //引导开关
    public static bool GuideNow = false;
}
