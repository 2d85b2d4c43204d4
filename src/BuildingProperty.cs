/*
 * Keeps one placed object of the farm map in step with the shared tile grid, the saved building
 * list and the UI while the player selects, moves, buys, cuts, pastes or restores it. A move runs
 * StartMove, then MoveConfirmed (right away, or when the confirm bar completes), then MoveTo once
 * per pointer position, then EndMove. It finishes with Buy for a new object or FastenBuildingToMap
 * for an existing one, and ResetBuilding cancels it. Throughout, the object's cells in
 * GameDataManager.Mapdata are freed while it moves and claimed again when it settles. Select sends
 * a click to the menu, scene or controller that matches the configured MenuStyle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Core;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using JallaRio.Components;
using JallaRio.Controllers;
using JallaRio.Framework;
using JallaRio.Interface;
using Language;
using JallaRio.Manager;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using Debug = UUNI.Utilities.Debugger;
using UnityEngine.SceneManagement;

/// <summary>
/// Added to every movable map object. TilePosition holds grid coordinates and transform holds the
/// world position, and SetTransform, MoveTo and Reset keep the two in step.
/// </summary>
public class BuildingProperty : MonoBehaviour, ISelectable, IMoveable
{
    [HideInInspector]
    public bool Moving { get; set; }
    [HideInInspector]
    public Transform TForm { get; set; }
    /// <summary>
    /// When true, Start skips Init, so whoever creates the object must call Init before tile sizes
    /// or MenuStyle are used.
    /// </summary>
    [HideInInspector]
    public bool UserCreate;
    [HideInInspector]
    public int MovePriority;
    [HideInInspector]
    public float HitDistance;
    public int TileSizeX;
    public int TileSizeY;
    /// <summary>
    /// Footprint in tiles before rotation. Init fills it from the config size, or from the collider
    /// when the config gives a zero dimension; SetTransform and MoveTo swap its axes for 90 and 270
    /// degree turns.
    /// </summary>
    public Point TileSize;
    public int Id;
    /// <summary>
    /// Key of this object's record in GameData.Buildings; Save, Cut and EndMove look the record up
    /// by it.
    /// </summary>
    [HideInInspector]
    public string BGid;
    public bool Moveable = true;
    /// <summary>
    /// Grid origin of the footprint. x picks the column and y the row of Mapdata, as
    /// AddBuildingToTiles shows.
    /// </summary>
    public Vector2 TilePosition;
    [HideInInspector]
    public int RotationY;
    [HideInInspector]
    public Vector2 TilePositionOriginal;
    [HideInInspector]
    public Vector3 PositionOriginal;
    [HideInInspector]
    public int RotationYOriginal;
    /// <summary>
    /// Optional bar that delays the start of a move. MoveConfirmed is subscribed to its Completed
    /// event and unsubscribed again in MoveConfirmed, EndMove and ResetBuilding.
    /// </summary>
    private ProgressBar _confirmBar;
    /// <summary>
    /// Result of the last PlaySceneController.RefreshTile check for the current spot, forced to
    /// false while the guide's CanBuildingHere flag is off.
    /// </summary>
    private bool _canBuildHere;
    /// <summary>
    /// Set by StartMove. A new object is bought when a move succeeds and destroyed when it fails,
    /// while an existing one is saved or put back.
    /// </summary>
    private bool _isNewBuilding;
    /// <summary>
    /// Child named "HighlightObject", shown only while selected. It may be missing, so every use
    /// checks for null.
    /// </summary>
    private Transform _ho;
    private BoxCollider _collider;
    private Animator _animator;
    /// <summary>
    /// Shared by all instances: objects hidden by Cut and waiting for Paste or Restore.
    /// </summary>
    public static List<BuildingProperty> GoClipboardList;
    /// <summary>
    /// Shared by all instances: building Id mapped to how many objects of that Id are on the
    /// clipboard, kept in step with GoClipboardList by Cut, Paste and Restore.
    /// </summary>
    public static Dictionary<int, int> Clipboard;
    /// <summary>
    /// Set by StartMove, called once with true or false when the move ends, then cleared to null.
    /// </summary>
    private Action<bool> _moveCallback;
    [HideInInspector]
    public bool Selected { get; set; }
    [HideInInspector]
    public bool IsNewBuilding
    {
        get
        {
            return _isNewBuilding;
        }
    }
    [HideInInspector]
    public MenuStyle MenuStyle { get; set; }
    /// <summary>
    /// The static clipboard collections are created by the first instance to wake, so every later
    /// instance shares them.
    /// </summary>
    private void Awake()
    {
        if (GoClipboardList == null)
        {
            GoClipboardList = new List<BuildingProperty>();
        }
        if (Clipboard == null)
        {
            Clipboard = new Dictionary<int, int>();
        }
        if (_collider == null)
        {
            _collider = GetComponent<BoxCollider>();
        }
        _animator = GetComponent<Animator>();
        // The highlight starts hidden and is turned on only by Select or SelectBuiding.
        _ho = transform.FindChild("HighlightObject");
        if (_ho != null)
            _ho.gameObject.SetActive(false);
    }
    // Use this for initialization
    private void Start()
    {
        if (!UserCreate)
        {
            Init();
        }
    }
    /// <summary>
    /// Turns the object to RotationY and places it on the terrain at TilePosition. For a non-square
    /// footprint turned by 90 or 270 degrees the axes are swapped first: TileSize (2,3) with
    /// RotationY 90 gives 90 % 180 = 90 &gt; 5, so the footprint used is (3,2).
    /// </summary>
    public void SetTransform()
    {
        transform.eulerAngles = new Vector3(0, (RotationY), 0);
        int d1 = TileSize.x, d2 = TileSize.y;

        if (d2 != d1)
        {
            if (RotationY % 180 > 5)
            {
                d1 = TileSize.y;
                d2 = TileSize.x;
            }
        }
        Vector3 v = Assets.Farm.Scripts.Helper.TileHelper.TileToPosition(TilePosition, new Point(d1, d2), false, 3f);
        // The height comes from the active terrain at the computed point, so the object rests on
        // the ground rather than at the helper's y.
        var y = Terrain.activeTerrain.SampleHeight(v);
        v.y = y;
        transform.position = v;
        // Only Id 0 gets highlight offsets, one per rotation. Any rotation other than 90, 180 or
        // 270 uses the default case.
        if (_ho != null)
        {
            switch (RotationY)
            {
                case 90:
                    if (Id == 0)
                    {
                        _ho.transform.localPosition = new Vector3(0.2f, -0.46f, -0.2f);
                        _ho.transform.localScale = new Vector3(1, 1, 0.9f);
                    }
                    break;
                case 180:
                    if (Id == 0)
                    {
                        _ho.transform.localPosition = new Vector3(0.3f, -0.46f, 0.06f);
                        _ho.transform.localScale = new Vector3(1, 1, 0.9f);
                    }
                    break;
                case 270:
                    if (Id == 0)
                    {
                        _ho.transform.localPosition = new Vector3(-0.16f, -0.46f, 0.27f);
                        _ho.transform.localScale = new Vector3(1, 1, 0.9f);
                    }
                    break;
                default:
                    if (Id == 0)
                    {
                        _ho.transform.localPosition = new Vector3(-0.4f, -0.46f, -0.2f);
                        _ho.transform.localScale = new Vector3(1, 1, 0.9f);
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Must run before the object is moved, since Reset copies these values straight back.
    /// </summary>
    public void RecordOriginal()
    {
        TilePositionOriginal = TilePosition;
        PositionOriginal = transform.position;
        RotationYOriginal = RotationY;
        this.transform.eulerAngles = new Vector3(0, RotationY, 0);
    }
    /// <summary>
    /// Undoes a move by restoring the snapshot. Tiles are not touched here, so callers claim them
    /// again with AddBuildingToTiles.
    /// </summary>
    public void Reset()
    {
        TilePosition = TilePositionOriginal;
        transform.position = PositionOriginal;
        RotationY = RotationYOriginal;
        this.transform.eulerAngles = new Vector3(0, RotationY, 0);
    }
    /// <summary>
    /// Sends the object to the clipboard. The record is marked CanReset = false first, which
    /// EndMove and MoveConfirmed read in Edit mode. Decorations only hide fence parts and call
    /// Recover, and stay active; every other style is hidden, listed and counted. Pass removeTiles
    /// = false when the tiles were freed already, as EndMove does.
    /// </summary>
    public void Cut(bool removeTiles = true)
    {
        var building = GameDataManager.GameData.Buildings.Find(b => b.Gid == BGid);
        building.CanReset = false;
        if (MenuStyle == MenuStyle.Decoration)
        {
            var fc = GetComponent<FenceController>();
            if (fc != null)
            {
                fc.HideMiddleParts();
            }
            var dc = GetComponent<CommonDecorationController>();
            if (dc != null)
            {
                dc.Recover();
            }
        }
        else
        {
            if (removeTiles)
            {
                RemoveBuildingFromTiles();
            }
            gameObject.SetActive(false);
            GoClipboardList.Add(this);
            // Counts per Id: cutting two Id 5 objects gives Clipboard[5] == 2, and each Paste
            // lowers it by one.
            if (Clipboard.ContainsKey(Id))
            {
                Clipboard[Id]++;
            }
            else
            {
                Clipboard[Id] = 1;
            }
            CollectionUIAnimationController.PlayDecorationRecoverAnimation(transform.position, Id);
        }
    }
    /// <summary>
    /// Takes this object off the clipboard and starts a move for it as an existing building with no
    /// confirm bar, so MoveConfirmed runs at once. Cut already freed its tiles, so the move places
    /// it from scratch.
    /// </summary>
    public void Paste()
    {
        GoClipboardList.Remove(this);
        Clipboard[Id]--;
        gameObject.SetActive(true);
        // StartMove's confirm step checks that this is the selected building, so selection must be
        // set before the call.
        TouchController.Init.SelectedBuilding = this;
        StartMove(null, false, MoveBuildingEndCallback, Vector3.zero);
        // Animals under the object catch their state up after being inactive.
        var ac = transform.GetComponentsInChildren<AnimalController>();
        for (int i = 0; i < ac.Length; i++)
        {
            ac[i].MatchState();
        }
    }
    /// <summary>
    /// Puts the object back at a saved position and rotation, taking it off the clipboard if it was
    /// there.
    /// </summary>
    public void Restore(BuildingData data)
    {
        // A hidden (cut) building already freed its tiles, and they may now belong to another
        // building.
        if (gameObject.activeSelf)
        {
            RemoveBuildingFromTiles();
        }
        // The new rotation is set before SetTransform and AddBuildingToTiles, which both read the
        // rotation to choose the footprint axes.
        RotationY = data.Ro;
        TilePosition = data.TPos;
        SetTransform();
        AddBuildingToTiles();
        if (GoClipboardList.Contains(this))
        {
            GoClipboardList.Remove(this);
        }
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            // Lowers the count only when this object was hidden, matching the increment in Cut.
            if (Clipboard.ContainsKey(Id))
            {
                Clipboard[Id]--;
            }
        }
        var pc = transform.GetComponent<ProducingListController>();
        if (pc != null)
        {
            // A production list, if any, resumes after the object was inactive.
            pc.OnPauseComeBack();
        }
        var animals = transform.GetComponentsInChildren<AnimalController>();
        if (animals != null)
        {
            foreach (var item in animals)
            {
                item.MatchState();
            }
        }
    }
    /// <summary>
    /// End callback used by Paste: whatever the outcome, input returns to Idle.
    /// </summary>
    private void MoveBuildingEndCallback(bool moveSuccess)
    {
        TouchController.Init.ChangeState(UIState.Idle);
    }
    /// <summary>
    /// Reads the config for Id. When a config size is zero, each axis comes from the collider at
    /// two world units per tile, rounded up: a collider 5 wide gives (int)2.5 = 2 plus 1 for the
    /// remainder, so 3 tiles, and a width of 4 gives 2.
    /// </summary>
    public void Init()
    {
        BuildingConfig bs = ConfigModel.BuildingConfigs[Id];
        this.MenuStyle = bs.MenuStyle;
        TileSizeX = bs.Size.x;
        TileSizeY = bs.Size.y;
        if (TileSizeX == 0 || TileSizeY == 0)
        {
            TileSize = new Point(1, 1);
            if (_collider == null)
            {
                _collider = GetComponent<BoxCollider>();
            }
            TileSize.x = ((int)(_collider.size.x / 2)) + ((_collider.size.x % 2) > 0 ? 1 : 0);
            TileSize.y = ((int)(_collider.size.z / 2)) + ((_collider.size.z % 2) > 0 ? 1 : 0);
        }
        else
        {
            TileSize = new Point(TileSizeX, TileSizeY);
        }
        // Animal pens start their AI manager here, so Init must run before animals are used.
        if (ConfigModel.BuildingConfigs[Id].MenuStyle == MenuStyle.Animal)
        {
            GetComponent<AnimalAIManager>().Initialize();
        }
    }
    /// <summary>
    /// Starts a move for a new object with no confirm bar, placed at once under the given screen
    /// position.
    /// </summary>
    public void StartMove(Vector2 initPosition, Action<bool> callback)
    {
        StartMove(null, true, callback, initPosition);
    }
    /// <summary>
    /// Without a bar the object is treated as new. Passing a bar marks it existing and delays the
    /// move until the bar completes.
    /// </summary>
    public void StartMove(ProgressBar confirmBar, Action<bool> callback)
    {
        StartMove(confirmBar: confirmBar, newBuilding: confirmBar == null, callback: callback, initPosition: Vector2.zero);
    }
    /// <summary>
    /// Every path through a move calls the callback or drops it, so a null callback is rejected
    /// before any state changes.
    /// </summary>
    public void StartMove(ProgressBar confirmBar, bool newBuilding, Action<bool> callback, Vector2 initPosition = default(Vector2))
    {
        if (callback == null)
        {
            // A callback should not be null.
            throw new ArgumentNullException("callback");
        }
        _moveCallback = callback;

        _confirmBar = confirmBar;
        // Removal is the UI state that MoveConfirmed requires. If something changes the state
        // before the bar completes, the move never starts.
        TouchController.Init.ChangeState(UIState.Removal);
        _isNewBuilding = newBuilding;
        if (_confirmBar != null)
        {
            //在新建物体时没有确认条，必须让玩家手动移动
            _confirmBar.Completed += MoveConfirmed;
            // Puts the bar at the object's screen point, measured from the screen centre with the
            // height reduced by 200 pixels, then divided by the canvas scale into canvas units. It
            // then fills to 1 over 0.5 seconds, and completion calls MoveConfirmed.
            _confirmBar.transform.rectTransform().anchoredPosition = (RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position) + new Vector2(Screen.width, Screen.height - 200) * -0.5f) / MainCanvas.Scale;
            _confirmBar.Reset();
            _confirmBar.ProgressTo(1, 0.5f);
        }
        else
        {
            if (_collider == null)
            {
                _collider = GetComponent<BoxCollider>();
            }
            MoveConfirmed();
        }
        // A new object has no valid TilePosition yet, so it is moved under initPosition at once.
        if (_isNewBuilding)
        {
            MoveTo(initPosition);
        }
    }
    /// <summary>
    /// Starts the actual move. It does nothing unless the UI is still in Removal and this is still
    /// the selected building, so a bar that completes after the player clicked elsewhere has no
    /// effect.
    /// </summary>
    private void MoveConfirmed()
    {
        if (_confirmBar != null)
        {
            _confirmBar.Completed -= MoveConfirmed;
            _confirmBar.Hide();
        }
        if (TouchController.Init.State == UIState.Removal
                   && TouchController.Init.SelectedBuilding == this)
        {
            PlaySceneController.ShowTile(transform, TileSize, RotationY);
            // Layer 10 is used while moving and layer 11 once the object settles; the failure, buy
            // and fasten paths set it back to 11.
            gameObject.layer = 10;
            Moving = true;

            // Snapshot is taken before any tiles change, so Reset can return to this exact spot.
            RecordOriginal();
            if (!_isNewBuilding)
            {
                // An existing object's own cells are freed so the validity check does not count
                // them as blocked. In Edit mode this happens only when the saved record allows a
                // reset.
                if (GameDataManager.GameMode == GameMode.Edit)
                {
                    var building = GameDataManager.MyGameData.Buildings.Find(b => b.Gid == BGid);
                    if (building != null && building.CanReset)
                    {
                        RemoveBuildingFromTiles();
                    }
                }
                else
                {
                    RemoveBuildingFromTiles();

                }
                var fence = GetComponent<FenceController>();
                if (fence != null)
                {
                    fence.HideMiddleParts();
                }
                // The rotation control is offered only to objects with no construction, no fence
                // and no fruit tree style.
                JudgeToShowRotationUi(GetComponent<ConstructionController>() == null && fence == null && ConfigModel.BuildingConfigs[Id].MenuStyle != MenuStyle.FruitTree);
            }

            // First validity check at the starting spot, which also draws the tile grid.
            _canBuildHere = PlaySceneController.RefreshTile(transform, TilePosition, TileSize, RotationY);
            // 新手引导期：无论是否有空间都不交互，要绿方格
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
            {
                if (!GuideController.CanBuildingHere)
                {
                    GuideController.CanBuildingHere = true;
                    _canBuildHere = false;
                }
            }
        }
    }
    /// <summary>
    /// 正在移动
    /// </summary>
    /// <param name="position"></param>
    public void MoveTo(Vector2 position)
    {
        if (!Moving)
        {
            EndMove();
            return;
        }
        if (_collider == null)
        {
            throw new Exception("Movable building need a BoxCollider.");
        }
        Ray ray = Camera.main.ScreenPointToRay(position);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 300, 1 << 8))
        {
            Vector3 aligningPos;
            // When the object is turned close to 90 or 270 degrees, the collider's x and z are
            // swapped so snapping uses the rotated footprint.
            if (Mathf.Abs(transform.eulerAngles.y % 180 - 90) < 1)
            {
                aligningPos = Aligning(hitInfo.point, new Vector3(_collider.size.z, _collider.size.y, _collider.size.x));
            }
            else
            {
                aligningPos = Aligning(hitInfo.point, _collider.size);
            }
            Vector2 t = Assets.Farm.Scripts.Helper.TileHelper.PositionToTile(aligningPos, TileSize, RotationY % 180 != 0);
            // Skips all work while the pointer stays on the same tile, so RefreshTile and the
            // fence updates run only once per tile change.
            if (t != TilePosition)
            {
                _canBuildHere = true;
                TilePosition = t;
                _canBuildHere = PlaySceneController.RefreshTile(transform, TilePosition, TileSize,
                    RotationY);
                //新手引导的优先级：新手引导没有完成的时候 明确提示哪里可以放置
                if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
                {
                    if (!GuideController.CanBuildingHere)
                    {
                        GuideController.CanBuildingHere = true;
                        _canBuildHere = false;
                    }
                }

                // The object sits at the tile centre rather than at the raw hit point. Its height
                // is the tallest tile height under it, but never below 4.
                aligningPos = Assets.Farm.Scripts.Helper.TileHelper.TileToPosition(t, TileSize, RotationY % 180 != 0, 0);
                var maxHeight = PlaySceneController.MaxTileHeight(aligningPos);

                aligningPos.y = Mathf.Max(4, maxHeight);
                transform.position = aligningPos;
                SectorMenuController.Hide(false);
                //fence
                if (GetComponent<FenceController>() != null)
                {
                    var fc = GetComponent<FenceController>();
                    fc.RefreshConnectedFenceData();
                    fc.HideMiddleParts();
                    fc.SetFenceParts();
                    fc.ShowModelParts();
                    fc.RefreshConnectedFenceData();
                }
            }
        }
    }
    /// <summary>
    /// 移动结束
    /// </summary>
    public void EndMove()
    {
        // A move that never started, such as a bar still filling, only has its bar and UI state
        // cleaned up.
        if (!Moving)
        {
            if (_confirmBar != null)
            {
                _confirmBar.Completed -= MoveConfirmed;
                _confirmBar.Hide();
                TouchController.Init.ChangeState(UIState.Idle);
            }
            return;
        }
        // Rechecks the spot, since a move may end without MoveTo having run for it.
        _canBuildHere = PlaySceneController.RefreshTile(transform, TilePosition, TileSize, RotationY);
        if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver && !GuideController.CanBuildingHere)
        {
            _canBuildHere = false;
        }
        if (!_canBuildHere)
        {
            Moving = false;
            gameObject.layer = 11;
            PlaySceneController.HideTile();
            // A new object that cannot be placed is dropped. Its fence data and manager entry are
            // removed, and the player is sent back to the store at this item.
            if (_isNewBuilding)
            {
                var fence = GetComponent<FenceController>();
                if (fence != null)
                {
                    fence.HideMiddleParts();
                    GameDataManager.GameData.Fences.Remove(fence.FenceData);
                    BuildingManager.RemoveBuilding(BGid);
                }
                // Store tab per style: Field and Animal use 0, Factory 2, FruitTree 3, Decoration
                // 4, and any other style stays 0.
                int storeType = 0;
                switch (ConfigModel.BuildingConfigs[Id].MenuStyle)
                {
                    case MenuStyle.Field:
                        storeType = 0;
                        break;
                    case MenuStyle.Animal:
                        storeType = 0;
                        break;
                    case MenuStyle.Factory:
                        storeType = 2;
                        break;
                    case MenuStyle.FruitTree:
                        storeType = 3;
                        break;
                    case MenuStyle.Decoration:
                        storeType = 4;
                        break;
                }
                // Lists every config in that tab's Group and bubble-sorts it by the first Unlock
                // value. For example, Ids 5, 7 and 9 with unlock values 3, 1 and 2 become 7, 9, 5,
                // so Id 9 gets store index 1. Equal values keep their enumeration order, and an Id
                // not found gives index 0.
                var sameTypeBuildings = new List<int>();
                foreach (var item in ConfigModel.BuildingConfigs)
                {
                    if (item.Value.Group == storeType)
                    {
                        sameTypeBuildings.Add(item.Value.Id);
                    }
                }
                for (int i = 0; i < sameTypeBuildings.Count - 1; i++)
                {
                    for (int j = 0; j < sameTypeBuildings.Count - 1 - i; j++)
                    {
                        if (ConfigModel.BuildingConfigs[sameTypeBuildings[j]].Unlock[0] > ConfigModel.BuildingConfigs[sameTypeBuildings[j + 1]].Unlock[0])
                        {
                            var num = sameTypeBuildings[j];
                            sameTypeBuildings[j] = sameTypeBuildings[j + 1];
                            sameTypeBuildings[j + 1] = num;
                        }
                    }
                }
                int storeIndex = 0;
                for (int i = 0; i < sameTypeBuildings.Count; ++i)
                {
                    if (Id == sameTypeBuildings[i])
                    {
                        storeIndex = i;
                        break;
                    }
                }

                if (GameDataManager.GameMode == GameMode.Edit)
                {
                    EditSceneController.PanelTrigger(false);
                }
                else
                {
                    TouchController.Init.OpenStore(storeType, storeIndex);
                }

                // Unity destroys the object at the end of the frame, so the code after this line
                // still runs on it.
                Destroy(gameObject);
            }
            else
            {
                var building = GameDataManager.MyGameData.Buildings.Find(b => b.Gid == BGid);
                // In Edit mode, a record that is not intrinsic, or not marked resettable, goes to
                // the clipboard. Its tiles were already freed in MoveConfirmed or never claimed,
                // so Cut does not free them again.
                if (GameDataManager.GameMode == GameMode.Edit && building != null
                    && (!building.Intrinsic || !building.CanReset))
                {
                    Cut(false);
                }
                else
                {
                    // Any other existing object goes back to its recorded spot and claims its
                    // cells again.
                    Reset();
                    gameObject.layer = 11;
                    AddBuildingToTiles();
                    var fence = GetComponent<FenceController>();
                    if (fence != null)
                    {
                        fence.RefreshConnectedFenceData();
                        fence.HideMiddleParts();
                        fence.SetFenceParts();
                        fence.ShowModelParts();
                        fence.RefreshConnectedFenceData();
                    }
                }
            }
            SectorMenuController.HideChangeRotationBg();
            // 新手引导期：无论是否有空间都不交互，要绿方格
            if (GameDataManager.MyGameData.CurrentGuideStateNew != GuideState.GuideOver)
            {
                if (!GuideController.CanBuildingHere)
                {
                    GuideController.CanBuildingHere = true;
                    string img = "{0}";
                    switch (GuideController.CurrentGuideEventArgs.State)
                    {
                        case GuideState.BuyThreeFieldFingerAnim:
                            img = LanguageService.GetFromFile("Name", "building_0");
                            break;
                        case GuideState.BuyAChickenHouseFingerAnim:
                            img = LanguageService.GetFromFile("Name", "building_1");
                            break;
                        case GuideState.BuyAFeedFactoryFingerAnim:
                            img = LanguageService.GetFromFile("Name", "building_14");
                            break;
                    }
                    MessageBox.Show(LanguageService.GetFromFile("Guide", "WrongArea", "新手指引期间，请在绿色区域放置{0}").Replace("{0}", img));
                }
                else
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "InvalidPosition", "You can't build here."));
                }
            }
            else
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "InvalidPosition", "You can't build here."));
            }

            // The failure callback runs before the callback field is cleared, so it fires only
            // once.
            _moveCallback(false);
            Moving = false;
            _moveCallback = null;
        }
        else
        {
            // After a valid move in Edit mode, the record is marked resettable, which allows
            // MoveConfirmed to free its tiles on the next move.
            if (GameDataManager.GameMode == GameMode.Edit)
            {
                var building = GameDataManager.MyGameData.Buildings.Find(b => b.Gid == BGid);
                if (building != null)
                {
                    building.CanReset = true;                    
                }
            }
            // A new object settles and is paid for; Buy calls the callback with the result.
            if (_isNewBuilding)
            {
                gameObject.layer = 11;
                PlaySceneController.HideTile();
                Moving = false;
                Buy();
            }
            else
            {
                // An existing object stays in the move and shows the rotation control again at its
                // new spot.
                JudgeToShowRotationUi(GetComponent<ConstructionController>() == null
                    && GetComponent<FenceController>() == null
                    && ConfigModel.BuildingConfigs[Id].MenuStyle != MenuStyle.FruitTree);
            }
        }
    }

    /// <summary>
    /// Shows the rotation background when rotation is allowed, or in Edit mode. The second argument
    /// is true only when rotation is allowed and RotationJudge accepts the turn at this spot.
    /// </summary>
    public void JudgeToShowRotationUi(bool showRotation)
    {
        if (showRotation || GameDataManager.GameMode == GameMode.Edit)
        {
            if (showRotation && PlaySceneController.RotationJudge(TilePosition, TileSize, RotationY))
            {
                SectorMenuController.ShowChangeRotationBg(transform.position, true, showRotation);
            }
            else
            {
                SectorMenuController.ShowChangeRotationBg(transform.position, false, showRotation);
            }
        }
    }
    /// <summary>
    /// 对Map,BuildingDataLiat产生影响
    /// </summary>
    public void FastenBuildingToMap()
    {
        if (_isNewBuilding)
        {
            return;
        }
        PlaySceneController.HideTile();
        gameObject.layer = 11;
        Moving = false;
        AddBuildingToTiles();
        Save();
        if (GetComponent<FenceController>() != null)
        {
            GetComponent<FenceController>().SetFenceParts();
            GetComponent<FenceController>().ShowModelParts();
            GetComponent<FenceController>().RefreshConnectedFenceData();
        }
        if (_moveCallback != null)
        {
            _moveCallback(true);
        }
        _moveCallback = null;
        SectorMenuController.HideChangeRotationBg();
    }
    /// <summary>
    /// Cancels a move. A new object is removed and the store reopened, as in the failure path of
    /// EndMove. An existing object goes back to its snapshot, claims its cells and saves that
    /// position. Both end in Idle with the callback dropped rather than called.
    /// </summary>
    public void ResetBuilding()
    {
        if (_isNewBuilding)
        {
            Moving = false;
            gameObject.layer = 11;
            PlaySceneController.HideTile();
            var fence = GetComponent<FenceController>();
            if (fence != null)
            {
                fence.HideMiddleParts();
                GameDataManager.GameData.Fences.Remove(fence.FenceData);
                BuildingManager.RemoveBuilding(BGid);
            }

            int storeType = 0;
            switch (ConfigModel.BuildingConfigs[Id].MenuStyle)
            {
                case MenuStyle.Field:
                    storeType = 0;
                    break;
                case MenuStyle.Animal:
                    storeType = 0;
                    break;
                case MenuStyle.Factory:
                    storeType = 2;
                    break;
                case MenuStyle.FruitTree:
                    storeType = 3;
                    break;
                case MenuStyle.Decoration:
                    storeType = 4;
                    break;
            }
            var sameTypeBuildings = new List<int>();
            foreach (var item in ConfigModel.BuildingConfigs)
            {
                if (item.Value.Group == storeType)
                {
                    sameTypeBuildings.Add(item.Value.Id);
                }
            }
            for (int i = 0; i < sameTypeBuildings.Count - 1; i++)
            {
                for (int j = 0; j < sameTypeBuildings.Count - 1 - i; j++)
                {
                    if (ConfigModel.BuildingConfigs[sameTypeBuildings[j]].Unlock[0] > ConfigModel.BuildingConfigs[sameTypeBuildings[j + 1]].Unlock[0])
                    {
                        var num = sameTypeBuildings[j];
                        sameTypeBuildings[j] = sameTypeBuildings[j + 1];
                        sameTypeBuildings[j + 1] = num;
                    }
                }
            }
            int storeIndex = 0;
            for (int i = 0; i < sameTypeBuildings.Count; ++i)
            {
                if (Id == sameTypeBuildings[i])
                {
                    storeIndex = i;
                    break;
                }
            }

            if (GameDataManager.GameMode == GameMode.Edit)
            {
                EditSceneController.PanelTrigger(false);
            }
            else
            {
                TouchController.Init.OpenStore(storeType, storeIndex);
            }
            SectorMenuController.HideChangeRotationBg();
            TouchController.Init.ChangeState(UIState.Idle);
            _moveCallback = null;
            Destroy(gameObject);
        }
        else
        {
            // A move that never started only has its pending confirm bar cleaned up.
            if (!Moving)
            {
                if (_confirmBar != null)
                {
                    _confirmBar.Completed -= MoveConfirmed;
                    _confirmBar.Hide();
                    TouchController.Init.ChangeState(UIState.Idle);
                }
                return;
            }
            Reset();
            Moving = false;
            gameObject.layer = 11;
            PlaySceneController.HideTile();
            AddBuildingToTiles();
            var fence = GetComponent<FenceController>();
            if (fence != null)
            {
                fence.RefreshConnectedFenceData();
                fence.HideMiddleParts();
                fence.SetFenceParts();
                fence.ShowModelParts();
                fence.RefreshConnectedFenceData();
            }
            // Save writes the restored spot back to the record.
            Save();
            SectorMenuController.HideChangeRotationBg();
            TouchController.Init.ChangeState(UIState.Idle);
            _moveCallback = null;
        }
    }
    /// <summary>
    /// Handles a click: highlights the object, plays the "Jump" animator state or a scale tween,
    /// then opens what the MenuStyle calls for. Most branches do nothing in visitor mode. Every
    /// path except the fruit tree's help-confirm return ends in the PopupBuildingMenu state.
    /// </summary>
    public void Select()
    {
        Selected = true;
        if (_ho != null)
            _ho.gameObject.SetActive(true);
        // HasState checks layer 0 only. Objects without that state get the tween from
        // PlayBuildingJumpEffects instead.
        if (_animator != null && _animator.HasState(0, "Jump"))
            _animator.Play("Jump");
        else
        {
            // click anim                
            Debug.Debug("NotAnimator");
            PlayBuildingJumpEffects();
        }
        switch (MenuStyle)
        {
            case MenuStyle.Storage:
                if (!GameDataManager.VisitorMode)
                {
                    AudioManager.ButtonClick();
                    // The scene being opened reads the storage Id from Global.StockId, so it is
                    // set before the popup.
                    Global.StockId = Id;
                    JallaRio.Framework.Game.Current.SceneManager.Popup("StorageScene", false);
                    PlaySceneController.UiMoveOutEffect();
                }
                break;
            case MenuStyle.Field:
                if (!GameDataManager.VisitorMode)
                {
                    FieldController field = transform.GetComponent<FieldController>();
                    field.Select();
                }
                break;
            case MenuStyle.Animal:
                if (!GameDataManager.VisitorMode)
                {
                    // A pen with animals shows its menu. An empty pen opens store tab 1 at the
                    // livestock whose Building matches this Id.
                    Transform petFolder = transform.FindChild("AnimalContent");
                    if (petFolder.childCount > 0)
                    {
                        SectorMenuController.ShowAnimalPenIcon(Id, 0);
                        var autoAudio = transform.GetComponent<AutoAudioPlayer>();
                        if (autoAudio != null) autoAudio.PlayClickAudio();
                        List<AnimalController> animals = new List<AnimalController>();
                        for (int i = 0; i < petFolder.childCount; i++)
                        {
                            var animalController = petFolder.GetChild(i).GetComponent<AnimalController>();
                            if (animalController != null)
                            {
                                animals.Add(animalController);
                            }
                        }
                        #region
                        // The menu shows whether any animal is hungry or has produce ready,
                        // regardless of which animal is chosen below.
                        bool isHungry = animals.Any(a => a.State == AnimalState.Hunger);
                        bool isFull = animals.Any(a => a.State == AnimalState.Product);
                        SectorMenuController.AnimalPenIconRestriction(isFull, isHungry);
                        // Chooses which animal's timer to show: first a selected hungry or
                        // producing animal, then a selected full one, then the full animal with
                        // the largest ElapsedTime. A progress bar appears only when the chosen
                        // animal is Full.
                        var animal = animals.FirstOrDefault(a => (a.State == AnimalState.Hunger || a.State == AnimalState.Product) && a.Selected);
                        if (animal == null)
                        {
                            animal = animals.FirstOrDefault(a => a.State == AnimalState.Full && a.Selected);
                            if (animal == null)
                            {
                                animal = animals.Where(a => a.State == AnimalState.Full).OrderByDescending(a => a.ElapsedTime).FirstOrDefault();
                            }
                        }
                        if (animal != null)
                        {
                            if (animal.State == AnimalState.Full)
                            {
                                SectorMenuController.ShowProgressBar(animal.Timer, animal.ElapsedTime, Id, animal.ProductID, SpeedUpType.Product, false, false);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        var pair = ConfigModel.LivestockConfigs.FirstOrDefault(a => a.Value.Building == Id);
                        TouchController.Init.OpenStore(1, pair.Value.Id);
                    }
                }
                break;
            case MenuStyle.FruitTree:
                {
                    AudioManager.PlayOnShoot("dianguoshu", 1f);
                    var fruitTreeController = transform.GetComponent<FruitTreeController>();
                    if (!GameDataManager.VisitorMode)
                    {
                        // Growing trees show the tools menu and harvestable ones a help or barrier
                        // menu. Any other state hides the menu and shows the fruit progress bar.
                        // Visitors get HelpPlantTree instead.
                        switch (fruitTreeController.State)
                        {
                            case DecorationState.FruitTreeGrowing:
                                SectorMenuController.ShowToolsMenu(Id);
                                break;
                            case DecorationState.FruitTreeHavest:
                                // Only at HavestTimes == 3 does the help flow apply, and
                                // confirming help returns at once, skipping the state change at
                                // the end of Select.
                                if (fruitTreeController.HavestTimes == 3)
                                {
                                    //我帮过好友设置造树了
                                    if (fruitTreeController.HelpConfirm)
                                    {
                                        fruitTreeController.ConfirmHelp();
                                        return;
                                    }
                                    //有用别人帮助
                                    else if (fruitTreeController.NeedHelp)
                                    {
                                        //显示陷阱
                                        SectorMenuController.ShowBarrierMenu(0, ConfigModel.BuildingConfigs[Id].CleanTool);
                                    }
                                    //自己没有，别人也没有帮助
                                    else
                                    {
                                        //显示更多菜单
                                        SectorMenuController.ShowTreeHelpMenu(ConfigModel.BuildingConfigs[Id].CleanTool);
                                    }
                                }
                                else
                                {
                                    //显示陷阱
                                    SectorMenuController.ShowBarrierMenu(0, ConfigModel.BuildingConfigs[Id].CleanTool);
                                }

                                break;
                            default:
                                SectorMenuController.Hide(false);
                                SectorMenuController.ShowProgressBar(fruitTreeController.Time,
                                    fruitTreeController.ElapsedTime, Id,
                                    fruitTreeController.FruitId, SpeedUpType.Product, false, false);
                                break;
                        }
                    }
                    else
                    {
                        fruitTreeController.HelpPlantTree();
                    }

                    break;
                }
            case MenuStyle.Factory:
                {
                    if (!GameDataManager.VisitorMode)
                    {

                        AudioManager.PlayOnShoot("dianjiqi", 1f);
                        // A factory still being built handles its own click, while a finished one
                        // opens its production list.
                        var construction = transform.GetComponent<ConstructionController>();
                        if (construction != null)
                        {
                            construction.Click();
                        }

                        else
                        {
                            var producingList = transform.GetComponent<ProducingListController>();
                            producingList.Select();
                        }
                    }
                    break;
                }
            case MenuStyle.Order:
                if (!GameDataManager.VisitorMode)
                {
                    // Level is 1-based and LevelExp is 0-based, so this reads the entry for the
                    // current level, or the last entry past the table.
                    if (ConfigModel.LevelExp[Mathf.Min(GameDataManager.GameData.Level, ConfigModel.LevelExp.Count) - 1].OrderCount > 0)
                    {
                        AudioManager.ButtonClick();
                        JallaRio.Framework.Game.Current.SceneManager.Popup("OrderScene");
                        PlaySceneController.UiMoveOutEffect();
                    }
                    else
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "UnlockTemplate", "{0} Unlock on Level {1}", LanguageService.GetFromFile("UI", "Order", "Order"), 4));
                    }
                }
                break;
            case MenuStyle.Post:
                // The post and stall open for visitors too, gated only on the player's own level
                // against the first Unlock value.
                if (GameDataManager.MyLevel >= ConfigModel.BuildingConfigs[Id].Unlock[0])
                {
                    AudioManager.PlayOnShoot("open-mailbox", 1f);
                    JallaRio.Framework.Game.Current.SceneManager.Popup("PaperScene");
                    PlaySceneController.UiMoveOutEffect();
                }
                else
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "UnlockTemplate", "{0} Unlock on Level {1}", LanguageService.GetFromFile("UI", "Post", "Post"), ConfigModel.BuildingConfigs[Id].Unlock[0]));
                }
                break;
            case MenuStyle.Stall:
                if (GameDataManager.MyLevel >= ConfigModel.BuildingConfigs[Id].Unlock[0])
                {
                    AudioManager.ButtonClick();
                    // Visitors open the visited farm's stall; otherwise the player's own stall is
                    // opened.
                    StallSceneController.StallId = GameDataManager.VisitorMode ? GameDataManager.GameData.DataId : GameDataManager.MyPlayerData.Guid;
                    JallaRio.Framework.Game.Current.SceneManager.Popup("StallScene");
                    PlaySceneController.UiMoveOutEffect();
                }
                else
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "UnlockTemplate", "{0} Unlock on Level {1}", LanguageService.GetFromFile("UI", "Stall", "Stall"), ConfigModel.BuildingConfigs[Id].Unlock[0]));
                }
                break;
            case MenuStyle.House:
                AudioManager.ButtonClick();
                if (!GameDataManager.VisitorMode)
                {
                    JallaRio.Framework.Game.Current.SceneManager.Popup("AchievemenetScene");
                }
                break;
            case MenuStyle.Decoration:
                if (!GameDataManager.VisitorMode)
                {
                    AudioManager.ButtonClick();
                    SectorMenuController.ShowToolsMenu(Id);
                }
                break;
            case MenuStyle.Mine:
                if (!GameDataManager.VisitorMode)
                {
                    AudioManager.ButtonClick();
                    // Below the unlock level only a message is shown. Above it, an opened mine
                    // selects its controller, an idle mine opens the unlock scene with
                    // GoToConstruction as the follow-up, and a mine under construction gets its
                    // own click handler.
                    if (GameDataManager.GameData.Level < ConfigModel.BuildingConfigs[Id].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "UnlockTemplate", "{0} Unlock on Level {1}", LanguageService.GetFromFile("Name", "building_200", "Mine"), ConfigModel.BuildingConfigs[Id].Unlock[0]));
                    }
                    else
                    {
                        var m = transform.GetComponent<MineController>();
                        if (GameDataManager.GameData.HasOpenMine)
                        {
                            if (m != null)
                            {
                                m.Selected();
                            }
                        }
                        else
                        {
                            if (m != null)
                            {
                                if (m.State == MineState.Idle)
                                {
                                    if (m.TipUi.activeInHierarchy)
                                    {
                                        m.TipUi.SetActive(false);
                                    }
                                    UnlockNewModSceneController.Activate(Id, m.GoToConstruction);
                                }
                                else if (m.State == MineState.UnderConstruction)
                                {
                                    m.UnderConstructionClick();
                                }
                            }
                        }
                    }
                }
                break;
            case MenuStyle.ChristmasTree:
                //2016 Christmas
                {
                    ClickChristmasTree();
                    break;
                }
            case MenuStyle.Wharf:
                if (!GameDataManager.VisitorMode)
                {
                    AudioManager.ButtonClick();
                    // Config entries 201 to 204 are checked in order. Below 201's unlock level a
                    // first-port message is shown; at or above this object's own level its
                    // controller is selected; otherwise the message names the unlock level of the
                    // first of 202 to 204 not yet reached.
                    if (GameDataManager.MyGameData.Level < ConfigModel.BuildingConfigs[201].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "FirstPort", "Shipping System will unlock on level 17"));
                    }
                    else if (GameDataManager.MyGameData.Level >= ConfigModel.BuildingConfigs[Id].Unlock[0])
                    {
                        var w = transform.GetComponent<WharfController>();
                        if (w != null)
                        {
                            w.Selected();
                        }
                    }
                    else if (GameDataManager.MyGameData.Level < ConfigModel.BuildingConfigs[202].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "NextPort", "Next Port wiil unlock on level {0}!", ConfigModel.BuildingConfigs[202].Unlock[0]));
                    }
                    else if (GameDataManager.MyGameData.Level < ConfigModel.BuildingConfigs[203].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "NextPort", "Next Port wiil unlock on level {0}!", ConfigModel.BuildingConfigs[203].Unlock[0]));
                    }
                    else if (GameDataManager.MyGameData.Level < ConfigModel.BuildingConfigs[204].Unlock[0])
                    {
                        MessageBox.Show(LanguageService.GetFromFile("UI", "NextPort", "Next Port wiil unlock on level {0}!", ConfigModel.BuildingConfigs[204].Unlock[0]));
                    }
                }
                break;
            case MenuStyle.RankingBillboard:
                AudioManager.ButtonClick();
                if (GameDataManager.MyGameData.Level < ConfigModel.BuildingConfigs[Id].Unlock[0])
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "UnlockTemplate", "{0} Unlock on Level {1}", LanguageService.GetFromFile("Name", "building_" + Id, "LeaderBoard"), ConfigModel.BuildingConfigs[Id].Unlock[0]));
                }
                else
                {
                    JallaRio.Framework.Game.Current.SceneManager.Popup("LeaderBoards_new");
                }
                break;
            default:
                break;
        }
        TouchController.Init.ChangeState(UIState.PopupBuildingMenu);
    }

    /// <summary>
    /// Handles a click on the sign-event object. On the player's own farm it opens the gift box
    /// scene with the event data. On a visited farm the player must follow its owner, must have
    /// signs left for the day, and gets FirstPoint on the first sign at that farm or NormalPoint on
    /// a later day.
    /// </summary>
    public void ClickChristmasTree()
    {
        var hd = GameDataManager.GetSignEvent();
        // With no active sign event the click does nothing.
        if (hd == null)
        {
            return;
        }
        if (GameDataManager.VisitorMode)
        {
            //is focused ?
            if (FriendsUiController.IsFriend(GameDataManager.GameData.DataId))
            {
                int signNumber, haveSignNumber;
                bool isMax;
                // signNumber is the daily limit and haveSignNumber the signs used; a limit of 0
                // lets signing go ahead without the limit check.
                GameDataManager.GetSignState(out signNumber, out haveSignNumber, out isMax);
                //是否达到一天签到的最高次数
                if (signNumber == 0 || haveSignNumber < signNumber)
                {
                    if (GameDataManager.MyGameData.Sign.ContainsKey(GameDataManager.GameData.DataId))
                    {
                        // Only the day of the year of the last sign at this farm is compared with
                        // the login server time, so one sign per farm per day is awarded.
                        if (GameDataManager.LoginServerTime.DayOfYear != GameDataManager.MyGameData.Sign[GameDataManager.GameData.DataId].DayOfYear)
                        {
                            GameDataManager.MyGameData.SignPoint += hd.NormalPoint;
                            GameDataManager.AddExp(hd.Exp, 0);
                            AnalyticsManager.SignEvent(hd.Guid, hd.NormalPoint, hd.Exp);
                            GameDataManager.MyGameData.Sign[GameDataManager.GameData.DataId] = GameDataManager.LoginServerTime;
                            CollectionUIAnimationController.PlayGiftCollectionExpAnimation(transform.position, hd.Exp);
                            CollectionUIAnimationController.PlayGiftCollectionAnimation(transform.position, hd.NormalPoint);
                            VisitChristmasFollowUiController.ClickChange();
                        }
                        else
                        {
                            int signNumber2, signNumber3;
                            bool isMax2;
                            GameDataManager.GetSignState(out signNumber2, out signNumber3, out isMax2);
                            // Same day: the message depends on whether the daily limit is used up
                            // or whether other farms can still be signed.
                            if (signNumber3 >= signNumber2)
                            {
                                MessageBox.Show(LanguageService.GetFromFile("UI", "RepeatSign", "明天再来"));
                            }
                            else
                            {
                                MessageBox.Show(LanguageService.GetFromFile("UI", "RepeatSign2", "去别的好友那里试试吧！"));
                            }
                        }
                    }
                    else
                    {
                        // First sign at this farm: the date is stored first, so a second click the
                        // same day takes the repeat path above.
                        GameDataManager.MyGameData.Sign[GameDataManager.GameData.DataId] = GameDataManager.LoginServerTime;
                        GameDataManager.MyGameData.SignPoint += hd.FirstPoint;
                        GameDataManager.AddExp(hd.Exp, 0);
                        AnalyticsManager.SignEvent(hd.Guid, hd.FirstPoint, hd.Exp);
                        CollectionUIAnimationController.PlayGiftCollectionExpAnimation(transform.position, hd.Exp);
                        CollectionUIAnimationController.PlayGiftCollectionAnimation(transform.position, hd.FirstPoint);
                        VisitChristmasFollowUiController.ClickChange();
                    }
                }
                else
                {
                    MessageBox.Show(LanguageService.GetFromFile("UI", "CompleteAllTheSign", "签到已满{0}次，明天再来", signNumber));
                }
            }
            else
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "NeedFocus", "Need to focus on his farm"));
            }
        }
        else
        {
            JallaRio.Framework.Game.Current.SceneManager.Popup("GiftBoxScene", new Dictionary<string, object>() { { "SignEventData", hd } });
        }
    }

    /// <summary>
    /// Clears the selection flag and highlight only; the UI state is left to the caller.
    /// </summary>
    public void UnSelect()
    {
        Selected = false;
        if (_ho != null)
            _ho.gameObject.SetActive(false);
    }
    /// <summary>
    /// 购买建筑
    /// </summary>
    private void Buy()
    {

        BuildingConfig bs = ConfigModel.BuildingConfigs[Id];

        if (bs.MenuStyle == MenuStyle.Decoration)
        {
            // The storage path skips payment, construction, experience and achievements, but Save
            // still raises BuildingCount because the object is new.
            DecorationStorageData decoration = GameDataManager.GameData.DecorationStorage.Find(d => d.ID == Id);
            if (decoration != null && decoration.StorageCount > 0)
            {
                gameObject.layer = 11;
                AddBuildingToTiles();
                Save();
                var fence = GetComponent<FenceController>(); // 栏杆不议処理
                if (fence == null)
                {
                    BuildingManager.AddBuilding(BGid, this);
                }
                //直接从库存中减掉对应数量
                StoreController.RefreshCanBeBoughtCounts();
                decoration.StorageCount--;
                _moveCallback(true);
                Moving = false;
                _moveCallback = null;
                return;
            }
        }
        // The count is read before Save raises it, so the first purchase is priced at count 0, the
        // second at count 1, and so on.
        int count = 0;
        if (GameDataManager.GameData.BuildingCount.ContainsKey(bs.Id))
        {
            count = GameDataManager.GameData.BuildingCount[bs.Id];
        }
        int coinCount = ValuesManager.GetBuildingPrice(bs.Id, count);
        CurrencyType type = bs.MenuStyle == MenuStyle.Decoration ? ConfigModel.DecorationsConfigs[bs.Id].Currency : CurrencyType.Money;
        if (GameDataManager.Consume(type, coinCount, ExchangeType.BuyBuilding))
        {
            if (type == CurrencyType.Diamond)
            {
                CollectionUIAnimationController.PlayConsumeDiamondsAnimation(transform.position, coinCount);
            }
            else
            {
                CollectionUIAnimationController.PlayConsumeCoinsAnimation(transform.position, coinCount);
            }
            AnalyticsManager.BuyFromStoreEvent(1, bs.Id, 1, coinCount);

            gameObject.layer = 11;
            // Objects with a build time go into construction: the children are hidden, a
            // construction model is parented under the object, and a record finishing bs.Time
            // seconds after the login server time is added. Experience is then not given here.
            // Factories also get fresh production data at once.
            if (bs.Time > 0)
            {
                if (MenuStyle == MenuStyle.Factory)
                {
                    var data = FactoryData.New(BGid);
                    var pc = GetComponent<ProducingListController>();
                    pc.Initialzie(data);
                    GameDataManager.GameData.Factories[BGid] = data;
                }
                GameObject road = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<GameObject>("level1/buildingconstruct", "jianzhao3", "BuildingConstruct/jianzhao3", null, false);
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
                road.transform.SetParent(transform, false);
                road.transform.localPosition = Vector3.zero;
                road.name = "Construction";

                GameDataManager.GameData.CreatingBuildings.Add(new CreatingBuldingData()
                {
                    BGid = BGid,
                    STime = GameDataManager.LoginServerTime,
                    CTime = GameDataManager.LoginServerTime.AddSeconds(bs.Time)
                });
                gameObject.AddComponent<ConstructionController>();
                TouchController.Init.UnReopenStore();
            }
            else if (bs.Exp > 0)
            {
                float time = CollectionUIAnimationController.PlayAddExpAnimation(transform.position, bs.Exp);
                GameDataManager.AddExp(bs.Exp, time);
                AnalyticsManager.CompleteBuildEvent(bs.Exp);
            }
            // A fruit tree uses the first goods config whose ProductionBuilding is this Id. With
            // no match nothing is planted and only an error is logged.
            if (bs.MenuStyle == MenuStyle.FruitTree)
            {
                var fruitTree = GetComponent<FruitTreeController>();

                int fruitId = 0;
                foreach (var kvp in ConfigModel.GoodsConfigs)
                {
                    if (kvp.Value.ProductionBuilding == Id)
                    {
                        fruitId = kvp.Value.Id;
                        break;
                    }
                }
                Debug.Debug("fruitId" + fruitId);
                if (fruitId > 0)
                {
                    FruitData tree = new FruitData
                    {
                        Id = fruitId,
                        BGid = BGid,
                        State = 0,
                        HavestTimes = 0,
                        FruitCounts = new List<int>()
                    };
                    fruitTree.Initialzie(tree);
                    fruitTree.Plant();
                    GameDataManager.GameData.FruitTrees.Add(tree);
                }
                else
                {
                    Debug.Error("Don't have matched fruit");
                }
            }
            // The cells are claimed and the record saved only after payment succeeds, so a failed
            // purchase leaves the grid and data untouched.
            AddBuildingToTiles();
            Save();
            // Fences are not registered with BuildingManager, matching the fence-only removal
            // paths above.
            var fence = GetComponent<FenceController>(); // 栏杆不议処理
            if (fence == null)
            {
                BuildingManager.AddBuilding(BGid, this);
            }
            if (bs.MenuStyle == MenuStyle.Decoration)
            {
                AchievementManager.Add(AchievementId.StarFarm, coinCount);
                // YourDream counts the decoration Ids owned at least once. StarFarm adds the price
                // just paid.
                var decorationCounts =
                    GameDataManager.GameData.BuildingCount
                        .Where(bc => ConfigModel.BuildingConfigs
                            .Where(b => b.Value.MenuStyle == MenuStyle.Decoration).Select(b => b.Key)
                            .Contains(bc.Key));
                var comletedDecourationCounts = decorationCounts.Where(bc => bc.Value > 0);
                AchievementManager.Add(AchievementId.YourDream, comletedDecourationCounts.Count());
            }

            StoreController.RefreshCanBeBoughtCounts();
            //成就：SuperFarm(超级农场)
            if (bs.Id == 0 && GameDataManager.GameData.BuildingCount.ContainsKey(0))
            {
                AchievementManager.Add(AchievementId.SuperFarm, GameDataManager.GameData.BuildingCount[0]);
            }
            _moveCallback(true);
            Moving = false;
            _moveCallback = null;
        }
        else
        {
            // On a failed payment, fence data is removed before the object is destroyed, so no
            // orphaned fence record is left.
            var fence = GetComponent<FenceController>();
            if (fence != null)
            {
                fence.HideMiddleParts();
                GameDataManager.GameData.Fences.Remove(fence.FenceData);
                BuildingManager.RemoveBuilding(BGid);
            }

            Destroy(gameObject);
            _moveCallback(false);
            Moving = false;
            _moveCallback = null;
        }
    }
    /// <summary>
    /// Writes Id, rotation and tile position to the record matching BGid. A missing record is
    /// created; for an existing object that is reported first, as an exception in debug builds or a
    /// logged error otherwise. For a new object, the owned count for its Id is raised and charm is
    /// recalculated.
    /// </summary>
    private void Save()
    {
        var buildingData = GameDataManager.GameData.Buildings.FirstOrDefault(b => b.Gid == BGid);
        if (buildingData != null)
        {
            buildingData.Id = Id;
            buildingData.Ro = RotationY;
            buildingData.TPos = TilePosition;
        }
        else
        {
            if (!_isNewBuilding)
            {
                if (UnityEngine.Debug.isDebugBuild)
                {
                    throw new Exception(string.Format("Building_{0}_{1}_{2} lost from GameData.Buildings.", BGid, Id, TilePosition));
                }
                else
                {
                    Debug.Error("Building_{0}_{1}_{2} lost from GameData.Buildings.", BGid, Id, TilePosition);
                }
            }
            buildingData = new BuildingData { Id = Id, Ro = RotationY, TPos = TilePosition, Gid = BGid };
            GameDataManager.GameData.Buildings.Add(buildingData);
        }
        if (_isNewBuilding)
        {
            if (!GameDataManager.GameData.BuildingCount.ContainsKey(Id))
            {
                GameDataManager.GameData.BuildingCount.Add(Id, 1);
            }
            else
            {
                GameDataManager.GameData.BuildingCount[Id]++;
            }
            ValuesManager.AccumAllCharm(true);
        }
    }
    /// <summary>
    /// Claims one cell if it is free (-1) by setting it to 1. The caller passes the row first,
    /// since Mapdata is indexed [row, column].
    /// </summary>
    public bool Occupy(int x, int y)
    {
        if (GameDataManager.Mapdata[x, y] == -1)
        {
            GameDataManager.Mapdata[x, y] = 1;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Claims every cell of the configured footprint, turned with the transform. A yaw within 45
    /// degrees of 90 or 270 swaps the axes. With Size (2,3), no rotation and TilePosition (10,4),
    /// rows 4 to 6 by columns 10 and 11 are claimed. Returns false if any cell was already taken,
    /// though the free cells are still claimed.
    /// </summary>
    public bool AddBuildingToTiles()
    {
        var b = ConfigModel.BuildingConfigs[Id];
        int w = b.Size.x;
        int h = b.Size.y;

        if (h != w)
        {
            // Reads the transform's yaw rather than RotationY, so the transform must already be
            // turned when this runs.
            if (Mathf.Abs(transform.eulerAngles.y % 180 - 90) < 45)
            {
                w = b.Size.y;
                h = b.Size.x;
            }
        }
        bool success = true;
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                if (!Occupy((int)TilePosition.y + j, (int)TilePosition.x + i))
                {
                    success = false;
                }
            }
        }
        return success;
    }
    /// <summary>
    /// Frees the same footprint AddBuildingToTiles claims. Only cells holding 1 are reset to -1;
    /// any other value is left as it is.
    /// </summary>
    public void RemoveBuildingFromTiles()
    {
        var b = ConfigModel.BuildingConfigs[Id];
        int w = b.Size.x;
        int h = b.Size.y;
        if (h != w)
        {
            if (Mathf.Abs(transform.eulerAngles.y % 180 - 90) < 45)
            {
                w = b.Size.y;
                h = b.Size.x;
            }
        }
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                var value = GameDataManager.Mapdata[(int)TilePosition.y + j, (int)TilePosition.x + i];
                if (value == 1)
                {
                    GameDataManager.Mapdata[(int)TilePosition.y + j, (int)TilePosition.x + i] = -1;
                }
            }
        }
    }
    /// <summary>
    /// Snaps a ground point to the grid used by footprints. x and z are truncated toward zero, then
    /// made odd when that size axis mod 4 lies in (0,2], or even otherwise. Size x 2 with hit x
    /// 10.7 gives 10, bumped to 11; size x 4 with hit x 11.3 gives 11, bumped to 12.
    /// </summary>
    private static Vector3 Aligning(Vector3 me, Vector3 size)
    {
        var ret = new Vector3((int)me.x, me.y, (int)me.z);
        if (size.x % 4 <= 2 && size.x % 4 > 0)
        {
            if (Mathf.Abs(ret.x % 2) < 0.1f)
            {
                ret.x++;
            }
        }
        else
        {
            if (Mathf.Abs(ret.x % 2 - 1) < 0.1f)
            {
                ret.x++;
            }
        }
        if (size.z % 4 <= 2 && size.z % 4 > 0)
        {
            if (Mathf.Abs(ret.z % 2) < 0.1f)
            {
                ret.z++;
            }
        }
        else
        {
            if (Mathf.Abs(ret.z % 2 - 1) < 0.1f)
            {
                ret.z++;
            }
        }
        return ret;
    }
    /// <summary>
    /// Squash-and-stretch tween for objects without a "Jump" animator state. Fields also scale on x
    /// and z, other objects only on y, and both sequences end at scale 1.
    /// </summary>
    public void PlayBuildingJumpEffects()
    {
        if (ConfigModel.BuildingConfigs[Id].MenuStyle == MenuStyle.Field)
        {
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(transform.DOScale(new Vector3(0.8f, 0.9f, 0.8f), 0.2f));
            mySequence.Append(transform.DOScale(new Vector3(1.08f, 1.2f, 1.08f), 0.1f));
            mySequence.Append(transform.DOScale(new Vector3(1f, 1f, 1f), 0.2f));
        }
        else
        {
            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(transform.DOScale(new Vector3(1f, 0.8f, 1f), 0.2f));
            mySequence.Append(transform.DOScale(new Vector3(1f, 1.2f, 1f), 0.1f));
            mySequence.Append(transform.DOScale(new Vector3(1f, 1f, 1f), 0.3f));
        }
    }

    /// <summary>
    /// Shows or hides the highlight without changing the Selected flag.
    /// </summary>
    public void SelectBuiding(bool visible)
    {
        if (_ho != null)
            _ho.gameObject.SetActive(visible);
    }


    /// <summary>
    /// Moves the highlight to a named layer; an empty name or a missing highlight does nothing.
    /// </summary>
    public void MoveHoToAssignLayer(string layerName)
    {
        if (string.IsNullOrEmpty(layerName) || _ho == null)
        {
            return;
        }
        _ho.gameObject.layer = LayerMask.NameToLayer(layerName);
    }
}
